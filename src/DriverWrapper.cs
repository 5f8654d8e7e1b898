using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;

namespace Agilent.ModularInstruments.Core.SharedSfp
{
    /// <summary>
    /// Driver-level access used by the diagnostic panels; most members take a model name that
    /// selects one module among ModuleNames.
    /// </summary>
    public interface IDriverWrapper
    {
        void Reset();

        bool IsOpen { get; }
        List<string> ModuleNames { get; }
        bool HasModule(string name);
        List<String> GetTriggerList(string model);
        IDriverTriggerWrapper GetTrigger(string model, string trigger);
        XmlDocument InstrumentCapability { get; }
        bool IsDiagnosticGuiEnabled { get; }
        /// <summary>
        /// Returns defaultValue when the key has no setting, so callers always get a usable string.
        /// </summary>
        string GetAdvancedOption(string key, string defaultValue);

        /// <summary>
        /// The overloads without a model act on the driver as a whole rather than on one module.
        /// </summary>
        void SetServiceFlag(string model, string name, string value);
        string GetServiceFlag(string model, string name);
        void SetServiceFlag(string name, string value);
        string GetServiceFlag(string name);

        LogLevel LoggingLevel { get; set; }
        void LoggingPrint(String baseFilename);
        void DumpLatchValues(String baseFilename);

        /// <summary>
        /// Controls whether register writes on the module are forced through, as opposed to the
        /// normal write path.
        /// </summary>
        void SetForceWriteRegister(string model, bool value);
        bool GetForceWriteRegister(string model);
        void RegisterRefresh(string model);
        long ReadRegister(string model, string groupName, string registerName);
        long ReadField(string model, string groupName, string registerName, string fieldName);
        /// <summary>
        /// The lock mask is kept apart from the register value and has its own read and write
        /// calls.
        /// </summary>
        long ReadRegisterLockMask(string model, string groupName, string registerName);
        void WriteRegisterLockMask(string model, string groupName, string registerName, long value);
        void WriteRegister(string model, string groupName, string registerName, long value);
        void WriteField(string model, string groupName, string registerName, string fieldName, long value);
        String GetRegisterGroups(string model);
        String GetRegisterNames(string model, string groupName);
        List<string> GetFieldList(string model, string groupName, string registerName);
        String GetRegisterDefinition(string model, string groupName, string registerName);


        /// <summary>
        /// Register recording captures register access on one module so it can be saved, loaded and
        /// played back.
        /// </summary>
        bool GetRegisterRecordingEnabled(string Model);
        void SetRegisterRecordingEnabled(string Model, bool state);
        void RegisterRecordingStall(string Model, double delay);
        void RegisterRecordingWaitForEvent(string Model, ModuleEvent which, int timeout);
        string RegisterRecordingContents(string Model);
        void RegisterRecordingClear(string Model);
        void RegisterRecordingPrint(String Model, string Path);
        void RegisterRecordingSave(String Model, string Path);
        void RegisterRecordingLoad(String Model, string Path);
        /// <summary>
        /// Starts playback of the recording for the given number of iterations; the timeout is in
        /// the unit the driver uses for its other waits.
        /// </summary>
        void RegisterRecordingStart(String Model, int iterations, int timeout);
        void RegisterRecordingStop(String Model);
        /// <summary>
        /// Returns the playback state and reports how many iterations have run so far through
        /// currentIteration.
        /// </summary>
        PlaybackStatus RegisterRecordingWait(String Model, int timeout, out int currentIteration);
        void RegisterRecordingSynchronize(String Model);

        /// <summary>
        /// Gives the event enum type of the module, which may differ from ModuleEvent.
        /// </summary>
        Type ModuleEventType(string model);
        List<ModuleEvent> GetSupportedEvents(string model);

        void GenerateEvent(string model, ModuleEvent which, double delay);
        void ClearEvent(string model, ModuleEvent which);
        bool GetEventEnabled(string model, ModuleEvent which);
        void SetEventEnabled(string model, ModuleEvent which, bool enabled);
        bool GetEventStatus(string model, ModuleEvent which);
        /// <summary>
        /// Returns false when the timeout passes without the event occurring.
        /// </summary>
        bool WaitForEvent(string model, ModuleEvent which, int timeoutMillisec);

        string HostIdentifier { get; }
        string CoreReplacementLicenses(string model);
        string UpgradeLicenses(string model);
        string ModuleAssignments(string model);
        string InstalledLicenses { get; }
        void WriteSerialNumberToFlash(string model, string serialNumber);
        string ReadSerialNumberFromFlash(string model);
        /// <summary>
        /// Checks a core replacement license against the feature, module serial number and
        /// replacement id.
        /// </summary>
        Boolean ValidateCoreReplacementLicense(String Feature, String SerialNumber, String ReplacementId);
        void RestartLicensingService(string model);

        string ReadManufacturingNumberFromFlash(string model);

        /// <summary>
        /// Returns whether the serial number was removed.
        /// </summary>
        bool RemoveSerialNumberFromFlash(string model, string serialNum, string id);
        /// <summary>
        /// Takes the old serial number as well, and returns whether the write succeeded.
        /// </summary>
        bool WriteSerialNumber(string model, string serialNumber, string oldSerialNumber);
        bool ApplyHardwareOptionUpgrade(string module, Hashtable options);
        string GetSeed(string model);
        void AddOption(string model, string options);
        string ReadOption(string model);
        bool VerifyOptionLicense(string moduleName, string feature);
        bool RemoveOptionLicense(string moduleName, string feature, string serialNum);

        List<String> GetABusNodeList(string model);
        List<String> GetABusNodeList(string model, int category);
        String GetABusNodeUnits(string model, string name);
        /// <summary>
        /// Measures one analog bus node; samplePeriod, averages, ignore and points should stay
        /// inside the range from GetABusLimits.
        /// </summary>
        double[] MeasureABus(string model, string name, int samplePeriod, int averages, int ignore, int points);
        /// <summary>
        /// The sample rate is clockRate divided by a divisor between minClockDivisor and
        /// maxClockDivisor.
        /// </summary>
        void GetABusLimits(out double clockRate, out int minClockDivisor, out int maxClockDivisor, out int minSamples, out int maxSamples);

        IDictionary<string, string> CurrentFirmwareCatalog { get; }
        IDictionary<string, string> AvailableFirmwareCatalog { get; }
        /// <summary>
        /// Starts an update that runs on its own; poll WaitForUpdateFirmwareComplete until it
        /// leaves InProgress.
        /// </summary>
        void UpdateFirmware(string name, string version, bool validate, FpgaUpdateOptionEnum options);
        /// <summary>
        /// Reports progress and a status text through the out parameters while the update is still
        /// running.
        /// </summary>
        UpdateProgramStatus WaitForUpdateFirmwareComplete(string name, int timeoutMs, out string status, out int progress);

        string FileSystemGetCatalog(string model);
        void FileSystemDelete(string model, string name);
        void FileSystemLoad(string model, string source, string destination);
        void FileSystemSave(string model, string source, string destination);
        /// <summary>
        /// Applies the loaded file changes to the module after FileSystemLoad and FileSystemDelete.
        /// </summary>
        void FileSystemApply(string model);

        /// <summary>
        /// As with the service flags, the overloads without a model act on the driver as a whole.
        /// </summary>
        void SetValue(string model, string key, string value);
        string GetValue(string model, string key);
        void SetValue(string key, string value);
        string GetValue(string key);
    }

    /// <summary>
    /// Levels are ordered by severity: a higher number is more severe, so Off at 1000 is above
    /// Fatal and All at 0 lets every event through.
    /// </summary>
    public enum LogLevel
    {
        //
        // Summary:
        //     Indicates that the logging service is to be turned off.
        Off = 1000,
        //
        // Summary:
        //     Indicates that a fatal logging event has occurred. Fatal errors are likely
        //     to result in immediate program exit(s).
        Fatal = 100,
        //
        // Summary:
        //     Indicates that a severe logging event has occurred. Severe events include
        //     failures within the driver that will result in immediate failure of the driver
        //     to function properly with the related hardware.
        Severe = 80,
        //
        // Summary:
        //     Indicates that an error logging event has occurred. Error events may or may
        //     not halt core functionality. Any requested actions did not complete successfully.
        Error = 70,
        //
        // Summary:
        //     Indicates that a warning logging event has occurred. Warning events indicate
        //     a condition that should be corrected in order to function as expected.
        Warning = 60,
        //
        // Summary:
        //     Indicates that an informational logging event has occurred. Informational
        //     events include instrument I/O not included in the lower (higher logging level
        //     indexed) events.
        Info = 50,
        //
        // Summary:
        //     Indicates that a debugging logging event has occurred. Debugging events indicate
        //     actions that occurred within the driver.
        Debug = 40,
        //
        // Summary:
        //     Indicates that a fine logging event has occurred. Fine log events are those
        //     which are not included in the lower (higher logging level indexed) events.
        Fine = 30,
        //
        // Summary:
        //     Indicates that a finest logging event has occurred. Finest log events are
        //     those which are not included in the lower (higher logging level indexed) events.
        Finest = 20,
        //
        // Summary:
        //     Indicates that all states of the next greater logging event.
        All = 0,
    }

    /// <summary>
    /// All is zero and stands for every event together, not for a single event.
    /// </summary>
    public enum ModuleEvent
    {
        //
        // Summary:
        // All module events.
        All = 0,
        //
        // Summary:
        // The module's trigger 1 changed from low to high.
        Trigger1 = 1,
        //
        // Summary:
        // The module's trigger 2 changed from low to high.
        Trigger2 = 2,
        //
        // Summary:
        // The module's trigger 3 changed from low to high.
        Trigger3 = 3,
        //
        // Summary:
        // The module's trigger 4 changed from low to high.
        Trigger4 = 4,
        //
        // Summary:
        // The module's trigger 5 changed from low to high.
        Trigger5 = 5,
        //
        // Summary:
        // The module's trigger 6 changed from low to high.
        Trigger6 = 6,
        //
        // Summary:
        // The module's trigger 7 changed from low to high.
        Trigger7 = 7,
        //
        // Summary:
        // The module's trigger 8 changed from low to high.
        Trigger8 = 8,
        //
        // Summary:
        // The module's user event 1 changed from low to high.
        UserEvent1 = 101,
        //
        // Summary:
        // The module's user event 2 changed from low to high.
        UserEvent2 = 102,
        //
        // Summary:
        // The module's user event 3 changed from low to high.
        UserEvent3 = 103,
        //
        // Summary:
        // The module's user event 4 changed from low to high.
        UserEvent4 = 104,
        //
        // Summary:
        // The module's timer 1 expired.
        Timer1Expired = 201,
        //
        // Summary:
        // The module's timer 2 expired.
        Timer2Expired = 202,
        //
        // Summary:
        // The module's timer 3 expired.
        Timer3Expired = 203,
        //
        // Summary:
        // The module's timer 4 expired.
        Timer4Expired = 204,
    }

    /// <summary>
    /// Timeout is a wait result reported when the wait ran out, not a state of the recording
    /// itself.
    /// </summary>
    public enum PlaybackStatus
    {
        //
        // Summary:
        // Indicates that no recordings are in progress.
        Idle = 0,
        //
        // Summary:
        // Indicates that the module is acquiring data.
        Recording = 1,
        //
        // Summary:
        // Indicates that the module is stimulating data.
        Playing = 2,
        //
        // Summary:
        // Indicates that the recording session completed normally.
        Done = 3,
        //
        // Summary:
        // Indicates that the recording session was purposely stopped.
        Aborted = 4,
        //
        // Summary:
        // Indicates that a recording error occurred.
        Error = 5,
        //
        // Summary:
        // Indicates that the time out period elapsed without status change.
        Timeout = 6,
    }

    /// <summary>
    /// Value 4 is not used, so a cast from an int may give an undefined value.
    /// </summary>
    public enum UpdateProgramStatus
    {
        InProgress = 0,
        Complete = 1,
        RestartRequired = 2,
        PowerCycleRequired = 3,
        Failed = 5,
    }

    public enum FpgaUpdateOptionEnum
    {
        Nothing,
        JTag,
    }
}
