/*
 * Provides the in-memory driver the tests run against. TestDriver derives from
 * AbstractDriverWrapper and overrides its instrument calls. Most overrides append a formatted line
 * to Calls, and the answers come from public fields a test sets beforehand, such as catalog
 * strings, register values and queues of playback or update states. CreateDriver gives the driver
 * a TestInstrument, whose Reset and SelfTest log the command history's last entry so tests can
 * check order against the wrapper's history. Reports captures standard error during an action so
 * that reported errors can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Common.Sfp.Dialogs;
using Agilent.ModularInstruments.Core.SharedSfp.Wrappers;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public static class Reports
    {
        /// <summary>
        /// Console.Error is process-wide, so all captures share one lock; without it, overlapping
        /// captures would swap each other's writer.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// What ErrorReporter wrote to standard error while the action ran.
        /// </summary>
        public static string During(Action action)
        {
            lock (Lock)
            {
                // Restoring in finally keeps standard error intact when the action throws; the
                // exception then propagates and no captured text is returned.
                var saved = Console.Error;
                var writer = new StringWriter();
                Console.SetError(writer);
                try { action(); }
                finally { Console.SetError(saved); }
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// The instrument driver a caller's wrapper creates, in memory. Each call is logged, together
    /// with the command history's last entry at that moment.
    /// </summary>
    public class TestInstrument : IInstrument
    {
        private readonly TestDriver mOwner;
        /// <summary>
        /// Queued code and message pairs that ErrorQuery hands out one per call; when the queue is
        /// empty it answers 0 and "No error".
        /// </summary>
        public readonly Queue<KeyValuePair<int, string>> Errors = new Queue<KeyValuePair<int, string>>();
        /// <summary>
        /// When set, identification, firmware revision, model number and SelfTest throw
        /// InvalidOperationException.
        /// </summary>
        public bool Fails;

        public TestInstrument(TestDriver owner)
        {
            mOwner = owner;
        }

        private string Answer(string text)
        {
            if (Fails) throw new InvalidOperationException("instrument failed");
            return text;
        }

        public string IdentificationInformation => Answer("Test Instrument");
        public string FirmwareRevision => Answer("1.2.3");
        public string ModelNumber => Answer("M9000A");

        public void Initialize(string resourceName, bool idQuery, bool reset, string optionString)
        {
            mOwner.Log(string.Format("Initialize {0} {1} {2} [{3}]", resourceName, idQuery, reset, optionString));
        }

        public void Reset()
        {
            // Last throws on an empty sequence, so the command history must hold at least one
            // entry before Reset is called.
            mOwner.Log("Reset after " + mOwner.History.Calls.Last());
        }

        public void SelfTest(out int result, out string message)
        {
            mOwner.Log("SelfTest after " + mOwner.History.Calls.Last());
            // The call is logged first, so a failing self-test still shows in Calls; otherwise it
            // always answers 7 and "ok".
            Answer(null);
            result = 7;
            message = "ok";
        }

        public void ErrorQuery(out int code, out string message)
        {
            var error = Errors.Count > 0 ? Errors.Dequeue() : new KeyValuePair<int, string>(0, "No error");
            code = error.Key;
            message = error.Value;
        }

        public void Close()
        {
            mOwner.Log("Close");
        }
    }

    /// <summary>
    /// A caller's driver wrapper with in-memory modules: every driver call it gets is logged in
    /// Calls, and what it answers is set through its public fields.
    /// </summary>
    public class TestDriver : AbstractDriverWrapper
    {
        /// <summary>
        /// Stays null until CreateDriver runs, and also afterwards when LeaveDriverNull is set;
        /// IviDriver returns this field.
        /// </summary>
        private TestInstrument mInstrument;
        /// <summary>
        /// One wrapper is kept per "model/trigger" key, so repeated GetTrigger calls for the same
        /// pair return the same object.
        /// </summary>
        private readonly Dictionary<string, MockDriverTriggerWrapper> mTriggers = new Dictionary<string, MockDriverTriggerWrapper>();
        /// <summary>
        /// Keyed "model/name". A null model concatenates as nothing, so instrument-wide flags sit
        /// under "/name".
        /// </summary>
        private readonly Dictionary<string, string> mFlags = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by model and event name run together; an event never set reads as disabled.
        /// </summary>
        private readonly Dictionary<string, bool> mEventEnabled = new Dictionary<string, bool>();
        private LogLevel mLoggingLevel = LogLevel.Off;

        /// <summary>
        /// Log and Called lock this list, because models also log from the threads their background
        /// work runs on.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public readonly CommandHistory History;
        /// <summary>
        /// Runs after PostInitialize has logged, so a test can add behavior there. The empty
        /// default means it is never null.
        /// </summary>
        public Action OnPostInitialize = delegate { };
        public bool LeaveDriverNull;

        public TestDriver(params string[] modules) : this(new CommandHistory(), modules)
        {
        }

        /// <summary>
        /// The same history goes to the base class and to History, so Reset and SelfTest see the
        /// wrapper's own entries.
        /// </summary>
        public TestDriver(CommandHistory history, params string[] modules) : base(history)
        {
            History = history;
            // The given model names fill the base class's module list, in order.
            mModuleNames.AddRange(modules);
        }

        public void Log(string call)
        {
            lock (Calls) Calls.Add(call);
        }

        public bool Called(string call)
        {
            lock (Calls) return Calls.Contains(call);
        }

        public TestInstrument Instrument => mInstrument;
        public override IInstrument IviDriver => mInstrument;
        public override string SerialNumber => "SN1";

        protected override void CreateDriver(string visaAddress, string model, bool simulate, string options)
        {
            Log(string.Format("CreateDriver {0} {1} {2} {3}", visaAddress, model, simulate, options));
            if (!LeaveDriverNull) mInstrument = new TestInstrument(this);
        }

        public override void PostInitialize()
        {
            Log("PostInitialize");
            OnPostInitialize();
        }

        // Service flags: a null model stands for the whole instrument.
        public override string GetServiceFlag(string model, string name) => mFlags.TryGetValue(model + "/" + name, out var value) ? value : "";
        /// <summary>
        /// Writing again under the same key overwrites the value; reading a key that was never set
        /// gives an empty string.
        /// </summary>
        public override void SetServiceFlag(string model, string name, string value) => mFlags[model + "/" + name] = value;
        /// <summary>
        /// The one-argument forms use a null model, so they share entries with calls that pass null
        /// explicitly.
        /// </summary>
        public override string GetServiceFlag(string name) => GetServiceFlag(null, name);
        public override void SetServiceFlag(string name, string value) => SetServiceFlag(null, name, value);

        // Registers
        public string RegisterGroups = "Zeta,Alpha;Mid";
        /// <summary>
        /// Pairs of name and description, with ';' between registers.
        /// </summary>
        public string RegisterNames = "CTRL,Control;ADDR,Address";
        /// <summary>
        /// Size and access type, then name, start bit and width for each field: EN at bit 0 with
        /// width 1, MODE at bit 4 with width 3.
        /// </summary>
        public string RegisterDefinition = "32,RW,EN,0,1,MODE,4,3";
        /// <summary>
        /// Read for every register regardless of model, group or name.
        /// </summary>
        public long RegisterValue;
        public long LockMask;

        public override LogLevel LoggingLevel { get => mLoggingLevel; set => mLoggingLevel = value; }
        public override void LoggingPrint(string baseFilename) => Log("LoggingPrint " + baseFilename);
        public override void DumpLatchValues(string baseFilename) => Log("DumpLatchValues " + baseFilename);
        public override void SetForceWriteRegister(string model, bool value) => Log(string.Format("SetForceWriteRegister {0} {1}", model, value));
        public override void RegisterRefresh(string model) => Log("RegisterRefresh " + model);
        public override string GetRegisterGroups(string model) => RegisterGroups;
        public override string GetRegisterNames(string model, string groupName) => RegisterNames;
        public override string GetRegisterDefinition(string model, string groupName, string registerName) => RegisterDefinition;
        public override long ReadRegister(string model, string groupName, string registerName) => RegisterValue;
        public override long ReadRegisterLockMask(string model, string groupName, string registerName) => LockMask;
        /// <summary>
        /// Values are logged as lower-case hex without leading zeros, so 0x0F appears as 0xf.
        /// </summary>
        public override void WriteRegister(string model, string groupName, string registerName, long value) =>
            Log(string.Format("WriteRegister {0} {1} {2} 0x{3:x}", model, groupName, registerName, value));
        public override void WriteRegisterLockMask(string model, string groupName, string registerName, long value) =>
            Log(string.Format("WriteRegisterLockMask {0} {1} {2} 0x{3:x}", model, groupName, registerName, value));

        // Register recording
        public bool Recording;
        /// <summary>
        /// Locked by RegisterRecordingWait, and by tests when they change it, because the model's
        /// playback loop dequeues from another thread.
        /// </summary>
        public Queue<PlaybackStatus> PlaybackStates = new Queue<PlaybackStatus>();

        public override bool GetRegisterRecordingEnabled(string model) => Recording;
        public override void SetRegisterRecordingEnabled(string model, bool state) => Recording = state;
        public override void RegisterRecordingStall(string model, double delay) => Log(string.Format("Stall {0} {1}", model, delay));
        public override void RegisterRecordingWaitForEvent(string model, ModuleEvent which, int timeout) => Log(string.Format("WaitForEvent {0} {1} {2}", model, which, timeout));
        public override void RegisterRecordingSynchronize(string model) => Log("Synchronize " + model);
        public override void RegisterRecordingClear(string model) => Log("Clear " + model);
        public override void RegisterRecordingStart(string model, int iterations, int timeout) => Log(string.Format("Start {0} {1} {2}", model, iterations, timeout));
        public override void RegisterRecordingStop(string model) => Log("Stop " + model);

        public override PlaybackStatus RegisterRecordingWait(string model, int timeout, out int currentIteration)
        {
            currentIteration = 0;
            // Each wait returns the next queued state, or Done once the queue is empty;
            // currentIteration is always 0.
            lock (PlaybackStates) return PlaybackStates.Count > 0 ? PlaybackStates.Dequeue() : PlaybackStatus.Done;
        }

        // Triggers and events
        public List<string> TriggerNames = new List<string> { "TRIG1", "PXI0" };
        /// <summary>
        /// Order matters, because the recording model lists its wait events in this order.
        /// </summary>
        public List<ModuleEvent> Events = new List<ModuleEvent> { ModuleEvent.Trigger1, ModuleEvent.UserEvent1, ModuleEvent.UserEvent2, ModuleEvent.Timer1Expired };
        public bool EventStatus;

        /// <summary>
        /// Returns a copy, so callers cannot change TriggerNames through the result.
        /// </summary>
        public override List<string> GetTriggerList(string model) => new List<string>(TriggerNames);

        public override IDriverTriggerWrapper GetTrigger(string model, string trigger)
        {
            if (!mTriggers.TryGetValue(model + "/" + trigger, out var wrapper))
                mTriggers[model + "/" + trigger] = wrapper = new MockDriverTriggerWrapper(trigger);
            return wrapper;
        }

        public override List<ModuleEvent> GetSupportedEvents(string model) => new List<ModuleEvent>(Events);
        public override void GenerateEvent(string model, ModuleEvent which, double delay) => Log(string.Format("GenerateEvent {0} {1} {2}", model, which, delay));
        public override void ClearEvent(string model, ModuleEvent which) => Log(string.Format("ClearEvent {0} {1}", model, which));
        /// <summary>
        /// A pair with no entry reads as disabled.
        /// </summary>
        public override bool GetEventEnabled(string model, ModuleEvent which) => mEventEnabled.TryGetValue(model + which, out var on) && on;
        public override void SetEventEnabled(string model, ModuleEvent which, bool enabled) => mEventEnabled[model + which] = enabled;

        public override bool GetEventStatus(string model, ModuleEvent which)
        {
            Log(string.Format("GetEventStatus {0} {1}", model, which));
            return EventStatus;
        }

        // Serial number, options and flash
        public string Seed = "seed-1";
        /// <summary>
        /// Null until a test sets it, and ReadSerialNumberFromFlash returns it as it is.
        /// </summary>
        public string SerialInFlash;
        /// <summary>
        /// Answer for RemoveSerialNumberFromFlash, which logs the id before returning it.
        /// </summary>
        public bool RemoveSucceeds = true;
        /// <summary>
        /// Every authorization WriteFlash received, in call order.
        /// </summary>
        public readonly List<string> Authorizations = new List<string>();

        public override string GetSeed(string model) => Seed;
        protected override void ClearFlash(string model) => Log("ClearFlash " + model);
        public override void WriteSerialNumberToFlash(string model, string serialNumber) => Log("WriteSerialNumberToFlash " + serialNumber);
        public override string ReadSerialNumberFromFlash(string model) { Log("ReadSerialNumberFromFlash " + model); return SerialInFlash; }
        public override bool RemoveSerialNumberFromFlash(string model, string serialNum, string id) { Log("RemoveSerialNumberFromFlash " + id); return RemoveSucceeds; }
        public override void AddOption(string model, string options) => Log("AddOption " + options);
        public override bool VerifyOptionLicense(string moduleName, string feature) { Log("VerifyOptionLicense " + feature); return true; }
        public override bool RemoveOptionLicense(string moduleName, string feature, string serialNum) { Log(string.Format("RemoveOptionLicense {0} {1}", feature, serialNum)); return true; }

        protected override void WriteFlash(string model, string authorization)
        {
            Log("WriteFlash");
            Authorizations.Add(authorization);
        }

        // A-bus: a clock rate of 0 keeps the base class's limits.
        public double ABusClockRate;
        /// <summary>
        /// Every MeasureABus call returns this same array, whatever the requested point count.
        /// </summary>
        public double[] ABusData = { 0.5, 0.25, 0.125 };

        public override List<string> GetABusNodeList(string model, int category)
        {
            Log(string.Format("GetABusNodeList {0} {1}", model, category));
            // The same three node names come back for every model and category.
            return new List<string> { "Vcc", "Temp", "OcxoLvl" };
        }

        public override string GetABusNodeUnits(string model, string name) => "V";

        public override double[] MeasureABus(string model, string name, int samplePeriod, int averages, int ignore, int points)
        {
            Log(string.Format("MeasureABus {0} {1} {2} {3} {4} {5}", model, name, samplePeriod, averages, ignore, points));
            return ABusData;
        }

        public override void GetABusLimits(out double clockRate, out int minClockDivisor, out int maxClockDivisor, out int minSamples, out int maxSamples)
        {
            // The base limits are read first, so with a clock rate of 0 all five values stay the
            // base class's.
            base.GetABusLimits(out clockRate, out minClockDivisor, out maxClockDivisor, out minSamples, out maxSamples);
            if (ABusClockRate == 0) return;
            clockRate = ABusClockRate;
            minClockDivisor = 100;
            maxClockDivisor = 1000;
            // When the clock rate is overridden, minSamples still keeps the base value.
            maxSamples = 512;
        }

        // Firmware: each component reports the status queue's entries, then Complete.
        public Dictionary<string, string> CurrentFirmware = new Dictionary<string, string>();
        /// <summary>
        /// Maps component name to a comma-separated list of versions, returned as the live
        /// dictionary.
        /// </summary>
        public Dictionary<string, string> AvailableFirmware = new Dictionary<string, string>();
        /// <summary>
        /// Per-component queues of states that WaitForUpdateFirmwareComplete returns before
        /// Complete.
        /// </summary>
        public Dictionary<string, Queue<UpdateProgramStatus>> UpdateStates = new Dictionary<string, Queue<UpdateProgramStatus>>();

        /// <summary>
        /// Returns a copy, so a catalog read before an update keeps its old versions while
        /// UpdateFirmware changes the dictionary.
        /// </summary>
        public override IDictionary<string, string> CurrentFirmwareCatalog => new Dictionary<string, string>(CurrentFirmware);
        public override IDictionary<string, string> AvailableFirmwareCatalog => AvailableFirmware;

        public override void UpdateFirmware(string name, string version, bool validate, FpgaUpdateOptionEnum options)
        {
            Log(string.Format("UpdateFirmware {0} {1} {2} {3}", name, version, validate, options));
            // With validate true the catalog version is recorded; otherwise "custom build", which
            // is how a flash from a custom file shows up.
            CurrentFirmware[name] = validate ? version : "custom build";
        }

        public override UpdateProgramStatus WaitForUpdateFirmwareComplete(string name, int timeoutMs, out string status, out int progress)
        {
            status = "";
            // A component with no queue, or an empty one, reports Complete.
            var states = UpdateStates.TryGetValue(name, out var queue) && queue.Count > 0 ? queue : null;
            var state = states != null ? states.Dequeue() : UpdateProgramStatus.Complete;
            // InProgress reports 50 and every other state reports 100. A queue of InProgress and
            // RestartRequired gives 50, then 100, then Complete with 100.
            progress = state == UpdateProgramStatus.InProgress ? 50 : 100;
            return state;
        }

        // File system: "name,size,date" entries separated by ';'.
        public string Catalog = "a.bin,12,2026-01-01;b.bin,40,2026-02-01";
        /// <summary>
        /// When set, FileSystemApply logs its call and then throws IOException.
        /// </summary>
        public bool ApplyFails;

        public override string FileSystemGetCatalog(string model)
        {
            Log("FileSystemGetCatalog " + model);
            // Returned as it is; the model does the splitting on ';' and ','.
            return Catalog;
        }

        public override void FileSystemDelete(string model, string name) => Log(string.Format("FileSystemDelete {0} {1}", model, name));

        public override void FileSystemApply(string model)
        {
            Log("FileSystemApply " + model);
            if (ApplyFails) throw new IOException("apply failed");
        }
    }
}
