using System;
using Agilent.ModularInstruments.Common.Sfp.Ivi;
using Ivi.ConfigServer.Interop;

namespace Agilent.ModularInstruments.Core.SharedSfp.Ivi
{
    /// <summary>
    /// Proxy class for storing persistent values.
    /// </summary>
    public class SharedIviConfigStore : AgilentIviConfigStore
    {
        #region PrivateMembers

        /// <summary>
        /// Name of the data component under the logical name's session, also used in its
        /// description.
        /// </summary>
        private readonly string mKey;

        #endregion

        #region Constructors

        public SharedIviConfigStore(string key)
        {
            mKey = key;
        }

        #endregion

        #region Overrides

        public override object AgilentSessionDataComponent
        {
            //
            // Intercept driver/shared internal access.
            //
            get
            {
                // No logical name or session yields null, while a missing, unreadable or
                // non-string component yields an empty string.
                if (this.mLogicalName == null || this.mLogicalName.Session == null) return null;
                try
                {
                    var dataComponent = this.mLogicalName.Session.DataComponents[mKey];
                    if (dataComponent.Type == "String") return ((IviString)dataComponent).Value;
                }
                catch
                {
                }
                return string.Empty;
            }

            set
            {
                //
                // Only accept valid logical name(s).
                //
                if (this.mLogicalName == null || this.mLogicalName.Session == null) return;

                //
                // Proceed to add/update saved string configuration data component.
                //
                try
                {
                    // A missing key makes the indexer throw, and the empty catch lets execution
                    // reach the Add below.
                    var dataComponent = this.mLogicalName.Session.DataComponents[mKey];
                    if (dataComponent.Type.Equals("String"))
                    {
                        var stringComponent = dataComponent as IviString;
                        if (stringComponent != null)
                        {
                            stringComponent.Description = string.Format("{0} configuration information", mKey);
                            stringComponent.Value = value.ToString();
                        }
                        // An existing string component is updated in place and nothing is added.
                        return;
                    }
                    // A component with this key but another type is removed so that a string one
                    // can be added in its place.
                    this.mLogicalName.Session.DataComponents.Remove(mKey);
                }
                catch (Exception)
                {
                }
                var iviStringClass = new IviStringClass { Name = mKey, Description = string.Format("{0} configuration information", mKey), Value = value.ToString() };
                this.mLogicalName.Session.DataComponents.Add(iviStringClass);
            }
        }

        /// <summary>
        /// The API to mark if a SW module is supported by this logical name. Used in GUI to determine which SW module can be associated with this logical name.
        /// </summary>
        /// <param name="name">The logical name instance object to check the support info.</param>
        /// <returns>True if a SW module is supported by this logical name, False otherwise.</returns>
        protected override bool IsSupported(IviLogicalName name)
        {
            // If the required SW module is not defined, then not check the logical name.
            if (string.IsNullOrEmpty(this.RequiredSoftwareModule)) return true;

            // Otherwise, only SW modules present in this logical name gets listed in the IVI-C configuration GUI.
            if (name != null && name.Session != null)
            {
                try
                {
                    var dataComponent = name.Session.DataComponents[mKey] as IviString;
                    if (dataComponent != null)
                    {
                        // A logical name counts as supported only when its string component's
                        // description mentions the key, as written by the setter above.
                        return dataComponent.Description.Contains(this.mKey);
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        #endregion

    }
}
