// Stand-in for the common library's instrument interfaces: IInstr is what the front panel calls
// on a driver wrapper, IInstrument the instrument driver a wrapper creates.
namespace Agilent.ModularInstruments.Common.Sfp
{
    public interface IInstr
    {
        bool Initialize(string resourceDescriptor, bool id, bool reset, bool simulation, string[] simModels, string optional);
    }

    public interface IHardwareServiceWrapper
    {
    }

    public interface IInstrument
    {
        string IdentificationInformation { get; }
        string FirmwareRevision { get; }
        string ModelNumber { get; }
        void Initialize(string resourceName, bool idQuery, bool reset, string optionString);
        void Reset();
        void SelfTest(out int result, out string message);
        void ErrorQuery(out int code, out string message);
        void Close();
    }
}
