// Stand-in for the common library's IVI configuration store base. The host (the IVI
// configuration GUI) sets the logical name a driver session is opened under, and asks which
// logical names support the software module; subclasses keep their data under that name.
using Ivi.ConfigServer.Interop;

namespace Agilent.ModularInstruments.Common.Sfp.Ivi
{
    public abstract class AgilentIviConfigStore
    {
        protected IviLogicalName mLogicalName;

        private object mSessionDataComponent;

        public IviLogicalName LogicalName
        {
            get { return mLogicalName; }
            set { mLogicalName = value; }
        }

        public virtual object AgilentSessionDataComponent
        {
            get { return mSessionDataComponent; }
            set { mSessionDataComponent = value; }
        }

        public string RequiredSoftwareModule { get; set; }

        public bool IsLogicalNameSupported(IviLogicalName name)
        {
            return IsSupported(name);
        }

        protected virtual bool IsSupported(IviLogicalName name)
        {
            return true;
        }
    }
}
