/*
 * Base class for instrument driver wrappers. A subclass supplies the driver through CreateDriver
 * and the IviDriver property, and the IInstr Initialize builds a driver-setup string from the
 * simulation, simulated-model and option arguments, opens the driver, runs the subclass's
 * PostInitialize and reads one entry of the error queue. Identity getters fall back to fixed
 * strings when the driver fails, and Reset, SelfTest, GetErrors and Close do not throw: Reset
 * swallows failures and the others report them through ErrorReporter. The options string is also
 * split into a case-insensitive key/value map that IsDiagnosticGuiEnabled and GetAdvancedOption
 * read. Most hardware-service, register, event, licensing and firmware members throw
 * NotImplementedException until overridden, and WriteSerialNumber and ApplyHardwareOptionUpgrade
 * chain those overridable flash steps into fixed sequences.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Common.Sfp.Dialogs;

namespace Agilent.ModularInstruments.Core.SharedSfp
{
    public abstract class AbstractDriverWrapper : IDriverWrapper, IInstr, IHardwareServiceWrapper
    {
        #region Constructor

        /// <summary>
        /// The CommandHistory is kept for subclasses and for the Reset, SelfTest and GetErrors
        /// calls, which record each driver call name in it before making the call. IsOpen stays
        /// false until Initialize has opened the driver.
        /// </summary>
        protected AbstractDriverWrapper(CommandHistory history)
        {
            mCommandLog = history;
            IsOpen = false;
        }

        #endregion

        #region String Properties

        /// <summary>
        /// Always empty in this class, and not virtual, so subclasses cannot change it.
        /// </summary>
        public string SystemOptions => string.Empty;

        #endregion

        #region Event Definitions

        public delegate void DriverApplyHandler(object sender, EventArgs e);
        public delegate void DriverHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised only through NotifyApplyListeners and NotifyEventListeners, which subclasses
        /// call; each raise passes this wrapper as the sender.
        /// </summary>
        public event DriverApplyHandler ApplyEvent;
        public event DriverHandler DriverEvent;

        #endregion

        #region IInstr Members

        /// <summary>
        /// Does nothing and is not virtual.
        /// </summary>
        public void Start()
        {
        }

        public string Id
        {
            get
            {
                try
                {
                    // The identification is read from the driver on every get; any failure,
                    // including a null IviDriver before CreateDriver has run, yields the fallback
                    // below.
                    return IviDriver.IdentificationInformation;
                }
                catch
                {
                    //we cannot throw because the ConfigurationUserControl
                    //relies on this property.
                    return "Agxxx";
                }
            }
        }

        /// <summary>
        /// Same pattern as Id: the driver's firmware revision, or "Unknown" when reading it throws.
        /// </summary>
        public string DriverRev
        {
            get
            {
                try
                {
                    return IviDriver.FirmwareRevision;
                }
                catch
                {
                    return "Unknown";
                }
            }
        }

        public string HwRev
        {
            get {
                try
                {
                    return IviDriver.FirmwareRevision;
                }
                catch
                {
	                return "Unknown";
                }
            }
        }

        public string InstrumentModel
        {
            get
            {
                try
                {
                    return IviDriver.ModelNumber;
                }
                catch
                {
                    return "Unknown";
                }
            }
        }

        /// <summary>
        /// Virtual, unlike InstrumentModel; the base returns the driver's model number, or a fixed
        /// placeholder when reading it fails.
        /// </summary>
        public virtual string SupportedModels
        {
            get
            {
                try
                {
                    return IviDriver.ModelNumber;
                }
                catch
                {
                    return "M9XXXA";
                }
            }
        }

        /// <summary>
        /// Called by Initialize right after the driver opens and IsOpen is set to true. An override
        /// can clear IsOpen to skip the error-queue check that follows, and any exception it throws
        /// makes Initialize close the driver and rethrow.
        /// </summary>
        public abstract void PostInitialize();

        public void Reset()
        {
            try
            {
                // The call is logged before the driver is touched, so the history shows the
                // attempt even when the reset fails; every exception, whether from the log or from
                // the driver, is swallowed without a report.
                mCommandLog.AddComCall("Utility.Reset");
                IviDriver.Reset();
            }
            catch
            {
                // don't throw anything here
            }
        }

        public void SelfTest(ref int result, ref string message)
        {
            // Outputs are reset first, so the caller gets 0 and an empty message when the driver
            // call throws before writing them.
            result = 0;
            message = "";

            try
            {
                // The logged arguments are fixed labels, not the test results.
                mCommandLog.AddComCall("Utility.SelfTest", new object[] { "TestResult", "TestMessage" });
                IviDriver.SelfTest(out result, out message);
            }
            catch (Exception e)
            {
                // Failures are reported rather than thrown, so the caller sees only what the
                // outputs held at that point.
                ErrorReporter.ReportError(e);
            }
        } // SelfTest

        /// <summary>
        /// Drains the driver's error queue into caller-supplied arrays, which must hold at least
        /// MAX_ERRORS entries. count is reset but the arrays are not cleared, so only the first
        /// count entries are meaningful.
        /// </summary>
        public void GetErrors(ref int count, ref int[] errorCode, ref string[] errorMessage)
        {
            count = 0;
            int code = 0;
            string msg = string.Empty;

            try
            {
                mCommandLog.AddComCall("Utility.ErrorQuery", new object[] { "ErrorCode", "ErrorMessage" });
                // Reads at most MAX_ERRORS (20) entries and treats code 0 as the end of the queue.
                // Example: a queue holding codes 5 and 7 followed by 0 leaves count 2,
                // errorCode[0..1] = {5, 7} and the matching texts in errorMessage[0..1].
                for (int iPass = 0; iPass < MAX_ERRORS; iPass++)
                {
                    IviDriver.ErrorQuery(out code, out msg);
                    if (code == 0) break;
                    errorCode[count] = code;
                    errorMessage[count++] = msg;
                }
            }
            catch (Exception e)
            {
                // An exception ends the loop early; count keeps the number of entries already
                // stored, and the error is reported, not thrown.
                ErrorReporter.ReportError(e);
            }
        } // GetErrors

        /// <summary>
        /// Explicit interface implementation, so callers reach it only through an IInstr reference.
        /// It returns true once the driver is open and false if CreateDriver leaves IviDriver null.
        /// On any failure it closes the driver and throws.
        /// </summary>
        bool IInstr.Initialize(
            string resourceDescriptor,
            bool id,
            bool reset,
            bool simulation,
            string[] simModels,
            string optional)
        {
            bool success = false;
            //create driver setup string.
            StringBuilder driverSetup = new StringBuilder();
            // driverSetup collects the top-level setup entries; driverSetupOptions collects the
            // model and option entries that end up nested under DriverSetup=.
            StringBuilder driverSetupOptions = new StringBuilder();

            // The descriptor is stored and the options are parsed before the try, so both reflect
            // this attempt even if opening the driver then fails. A null optional makes
            // ParseOptions report an error, but initialization still continues.
            ResourceDescriptor = resourceDescriptor;

            //handle options string
            ParseOptions(optional);

            try
            {
                // Only the first simulated model is used, here and in the setup string; an empty
                // array passes an empty model.
                CreateDriver(resourceDescriptor, simModels.Length > 0 ? simModels[0] : string.Empty, simulation, optional);
                if (IviDriver != null)
                {
                    //handle simulation
                    if (simulation) driverSetup.Append("simulate=true");

                    //handle sim-models
                    if (simModels.Length > 0)
                    {
                        if (driverSetupOptions.Length > 0) driverSetupOptions.Append(", ");
                        driverSetupOptions.Append("Model=" + simModels[0]);
                    }
                    //handle options
                    if (!string.IsNullOrEmpty(optional))
                    {
                        if (driverSetupOptions.Length > 0) driverSetupOptions.Append(", ");
                        driverSetupOptions.Append(optional);
                    }

                    // Example: simulation true, simModels {"X1"} and optional "Mode=fast" give
                    // "simulate=true,DriverSetup=Model=X1, Mode=fast". Without simulation the
                    // comma is not added, giving "DriverSetup=Model=X1, Mode=fast".
                    if (driverSetupOptions.Length > 0)
                    {
                        if (driverSetup.Length > 0) driverSetup.Append(",");
                        driverSetup.Append("DriverSetup=");
                        driverSetup.Append(driverSetupOptions);
                    }

                    IviDriver.Initialize(resourceDescriptor, id, reset, driverSetup.ToString());

                    // Set before PostInitialize runs, so that code sees the wrapper as open.
                    IsOpen = true;

                    //for what used to be considered non-driver initializatoin
                    PostInitialize();

                    if (IsOpen)
                    {
                        //check error queue
                        try
                        {
                            int msgCount = 0;
                            string msg = string.Empty;
                            // Only one entry is read: a nonzero first value is reported with its
                            // message, and any further errors stay queued. A failure while reading
                            // is reported without failing initialization.
                            IviDriver.ErrorQuery(out msgCount, out msg);
                            if (msgCount != 0)
                            {
                                ErrorReporter.ReportError(string.Format("{0}, {1}", msgCount, msg));
                            } // if something in error queue
                        }
                        catch (Exception e)
                        {
                            ErrorReporter.ReportError("Problem checking the error queue.", e);
                        } // try/catch to check error queue
                        
                    }

                    // Set whether or not PostInitialize left IsOpen true.
                    success = true;
                }
            }
            catch (Exception e)
            {
                // Failures from CreateDriver, the driver open or PostInitialize land here. IsOpen
                // is cleared, the error is reported, and an existing driver is closed with any
                // close error ignored. A new exception wrapping the original is then thrown, so
                // the caller gets both a report and an exception.
                IsOpen = false;

                ErrorReporter.ReportError("Driver initialization failed. " + e.Message, e);
                try
                {
                    if (IviDriver != null)
                        IviDriver.Close();
                }
                catch { }
                throw new Exception("Driver initialization failed. " + e.Message, e);
            }

            return success;
        } // Initialization

        public void Close()
        {
            // Cleared before the driver call, so the wrapper counts as closed even when closing
            // throws; that failure, including a null IviDriver, is reported rather than thrown.
            IsOpen = false;
            try
            {
                IviDriver.Close();
            }
            catch (Exception e)
            {
                ErrorReporter.ReportError(e);
            }
        } // Close

        public string ResourceDescriptor { get; protected set; }


        #endregion

        #region Utility

        // parses both True/False and 1/0
        public static bool ParseBoolean(string value)
        {
            return ParseBoolean(value, false);
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case; failing that, any integer
        /// counts, with nonzero meaning true. Examples: "TRUE" gives true, "0" false and "-3" true,
        /// while "yes" or null fall through to defaultValue.
        /// </summary>
        public static bool ParseBoolean(string value, bool defaultValue)
        {
            bool res;
            if (bool.TryParse(value, out res))
                return res;

            int intValue;
            if (int.TryParse(value, out intValue))
                return (intValue != 0);

            return defaultValue;
        }

        protected virtual bool IsDiagnosticGuiEnabledDefault => true;
        public bool IsDiagnosticGuiEnabled
        {
            get
            {
                // A ModuleDiagnostics entry in the options overrides the virtual default, and the
                // key match ignores case. "1" or "true" enables the GUI, while "0" or any
                // unparseable value disables it, because ParseBoolean falls back to false here.
                bool retVal = IsDiagnosticGuiEnabledDefault;
                string dx;
                if (mOptionMap.TryGetValue("ModuleDiagnostics", out dx))
                    retVal = ParseBoolean(dx);
                
                return retVal;
            }
            
        }

        public string GetAdvancedOption(string key, string defaultValue)
        {
            // The key lookup ignores case; values come back exactly as split from the options
            // string, untrimmed.
            if (!mOptionMap.ContainsKey(key)) return defaultValue;
            return mOptionMap[key];
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// One EventArgs instance per event, reused for every raise.
        /// </summary>
        private readonly EventArgs mApplyEventArgs = new EventArgs();
        private readonly EventArgs mDriverEventArgs = new EventArgs();

        protected void NotifyApplyListeners()
        {
            // The null-conditional invoke skips the call when nothing is subscribed; a handler
            // that throws propagates to the subclass that raised the event.
            ApplyEvent?.Invoke(this, mApplyEventArgs);
        } // NotifyApplyListeners


        protected void NotifyEventListeners()
        {
            DriverEvent?.Invoke(this, mDriverEventArgs);
        } // NotifyEventListeners

        #endregion

        #region Options

        /// <summary>
        /// Splits the string on ',' or ';' into entries and each entry on '='. Only entries
        /// containing '=' are stored: the text before the first '=' is the key, and the text
        /// between the first and second '=' is the value. Nothing is trimmed, and a repeated key
        /// keeps its last value. Example: "ModuleDiagnostics=1; Foo=a=b" stores "ModuleDiagnostics"
        /// → "1" and " Foo" → "a", keeping the leading space.
        /// </summary>
        protected void ParseOptions(string options)
        {
            char[] delimiters = { ',', ';' };
            char[] setupsplitter = { '=' };

            try
            {
                string[] parts = options.Split(delimiters);
                foreach (string part in parts)
                {
                    string[] set = part.Split(setupsplitter);
                    if (set.Length > 1)
                    {
                        mOptionMap[set[0]] = set[1];
                    }
                } // foreach
            }
            catch (Exception e)
            {
                // A null options string throws on Split and is reported here; the map keeps
                // whatever it already held.
                ErrorReporter.ReportError(e);
            } // try/catch
        } // ParseOptions

        /// <summary>
        /// Case-insensitive and never cleared, so entries from earlier ParseOptions calls remain
        /// alongside new ones.
        /// </summary>
        private readonly Dictionary<string, string> mOptionMap = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        #endregion

        #region Capability

        /// <summary>
        /// Throws unless overridden, like most virtual members below. A few, such as
        /// OtherAboutInfo, ModuleEventType, GetSupportedEvents, GetABusLimits and GetTriggerList,
        /// return defaults instead.
        /// </summary>
        public virtual XmlDocument InstrumentCapability => throw new NotImplementedException("InstrumentCapability");

        public virtual string OtherAboutInfo => string.Empty;

        #endregion

        #region Hardware Service
        /// <summary>
        /// Sets the value of the flag in the Hardware Service
        /// </summary>
        public virtual void SetServiceFlag(string model, string name, string value)
        {
            throw new NotImplementedException("SetServiceFlag should be overridden");
        }

        /// <summary>
        /// Gets the value of the selected flag in the Hardware Service
        /// </summary>
        public virtual string GetServiceFlag(string model, string name)
        {
            throw new NotImplementedException("GetServiceFlag should be overridden");
        }

        /// <summary>
        /// The overloads without a model are separate virtuals and must be overridden on their own.
        /// </summary>
        public virtual void SetServiceFlag(string name, string value)
        {
            throw new NotImplementedException("SetServiceFlag should be overridden");
        }

        public virtual string GetServiceFlag(string name)
        {
            throw new NotImplementedException("GetServiceFlag should be overridden");
        }
        public virtual bool LoggingEnabled {
            get { throw new NotImplementedException("LoggingEnabled should be overridden");}
            set { throw new NotImplementedException("LoggingEnabled should be overridden");}
        }

        public virtual LogLevel LoggingLevel
        {
            get { throw new NotImplementedException("LoggingLevel should be overridden"); }
            set { throw new NotImplementedException("LoggingLevel should be overridden"); }
        }

        public virtual void LoggingPrint(string baseFilename)
        {
            throw new NotImplementedException("LoggingPrint should be overridden");
        }

        public virtual void DumpLatchValues(string baseFilename)
        {
            throw new NotImplementedException("DumpLatchValues should be overridden");
        }

        public virtual void SetForceWriteRegister(string model, bool value)
        {
            throw new NotImplementedException("SetForceWriteRegister should be overridden");
        }

        public virtual bool GetForceWriteRegister(string model)
        {
            throw new NotImplementedException("GetForceWriteRegister should be overridden");
        }
        #endregion

        #region Register Support
        /// <summary>
        /// Each register, field, lock-mask and register-recording member in this region throws
        /// until a subclass overrides it.
        /// </summary>
        public virtual void RegisterRefresh(string model)
        {
            throw new NotImplementedException("RegisterRefresh should be overridden");
        }

        public virtual long ReadRegister(string model, string groupName, string registerName)
        {
            throw new NotImplementedException("ReadRegister should be overridden");
        }

        public virtual long ReadField(string model, string groupName, string registerName, string fieldName)
        {
            throw new NotImplementedException("ReadField should be overridden");
        }

        public virtual long ReadRegisterLockMask(string model, string groupName, string registerName)
        {
            throw new NotImplementedException("Read Register Lock Mask should be overridden");
        }

        public virtual void WriteRegisterLockMask(string model, string groupName, string registerName, long value)
        {
            throw new NotImplementedException("WriteRegister LockMask should be overridden");
        }

        public virtual void WriteRegister(string model, string groupName, string registerName, long value)
        {
            throw new NotImplementedException("WriteRegister should be overridden");
        }

        public virtual void WriteField(string model, string groupName, string registerName, string fieldName, long value)
        {
            throw new NotImplementedException("WriteField should be overridden");
        }

        public virtual string GetRegisterGroups(string model)
        {
            throw new NotImplementedException("GetGroupNames should be overridden");
        }

        public virtual string GetRegisterNames(string model, string groupName)
        {
            throw new NotImplementedException("GetRegisterNames should be overridden");
        }

        public virtual List<string> GetFieldList(string model, string groupName, string registerName)
        {
            throw new NotImplementedException("GetFieldList should be overridden");
        }
        public virtual string GetRegisterDefinition(string model, string groupName, string registerName)
        {
            throw new NotImplementedException("GetRegisterDefinition should be overridden");
        }

        public virtual bool GetRegisterRecordingEnabled(string Model)
        {
            throw new NotImplementedException("GetRegisterRecordingEnabled should be overridden");
        }

        public virtual void SetRegisterRecordingEnabled(string Model, bool state)
        {
            throw new NotImplementedException("SetRegisterRecordingEnabled should be overridden");
        }

        public virtual void RegisterRecordingStall(string Model, double delay)
        {
            throw new NotImplementedException("RegisterRecordingStall should be overridden");
        }

        public virtual void RegisterRecordingWaitForEvent(string Model, ModuleEvent which, int timeout)
        {
            throw new NotImplementedException("RegisterRecordingWaitForEvent should be overridden");
        }

        public virtual string RegisterRecordingContents(string Model)
        {
            throw new NotImplementedException("RegisterRecordingContents should be overridden");
        }
        public virtual void RegisterRecordingClear(string Model)
        {
            throw new NotImplementedException("RegisterRecordingClear should be overridden");
        }

        public virtual void RegisterRecordingPrint(string Model, string Path)
        {
            throw new NotImplementedException("RegisterRecordingPrint should be overridden");
        }
        public virtual void RegisterRecordingSave(string Model, string path)
        {
            throw new NotImplementedException("RegisterRecordingSave should be overridden");
        }
        public virtual void RegisterRecordingLoad(string Model, string path)
        {
            throw new NotImplementedException("RegisterRecordingLoad should be overridden");
        }
        public virtual void RegisterRecordingStart(string Model, int iterations, int timeout)
        {
            throw new NotImplementedException("RegisterRecordingStart should be overridden");
        }
        public virtual void RegisterRecordingStop(string Model)
        {
            throw new NotImplementedException("RegisterRecordingStop should be overridden");
        }
        public virtual PlaybackStatus RegisterRecordingWait(string Model, int timeout, out int currentIteration)
        {
            throw new NotImplementedException("RegisterRecordingWait should be overridden");
        }
        public virtual void RegisterRecordingSynchronize(string Model)
        {
            throw new NotImplementedException("RegisterRecordingWait should be overridden");
        }
        #endregion

        #region Events Support
        /// <summary>
        /// Returns the base ModuleEvent type unless overridden.
        /// </summary>
        public virtual Type ModuleEventType(string model)
        {
            return typeof(ModuleEvent);
        }

        public virtual List<ModuleEvent> GetSupportedEvents(string model)
        {
            // A new empty list, so a caller enumerating events sees none rather than an exception.
            return new List<ModuleEvent>();
        }

        public virtual void GenerateEvent(string model, ModuleEvent which, double delay)
        {
            throw new NotImplementedException("GenerateEvent should be overridden");
        }
        public virtual void ClearEvent(string model, ModuleEvent which)
        {
            throw new NotImplementedException("ClearEvent should be overridden");
        }

        public virtual bool GetEventEnabled(string model, ModuleEvent which)
        {
            throw new NotImplementedException("GetEventEnabled should be overridden");
        }

        public virtual void SetEventEnabled(string model, ModuleEvent which, bool enabled)
        {
            throw new NotImplementedException("SetEventEnabled should be overridden");
        }

        public virtual bool GetEventStatus(string model, ModuleEvent which)
        {
            throw new NotImplementedException("GetEventStatus should be overridden");
        }

        public virtual bool WaitForEvent(string model, ModuleEvent which, int timeoutMillisec)
        {
            throw new NotImplementedException("WaitForEvent should be overridden");
        }
        #endregion

        #region Licensing Support

        public virtual string HostIdentifier => throw new NotImplementedException("HostIdentifier should be overridden");

        public virtual string CoreReplacementLicenses(string model)
        {
            throw new NotImplementedException("CoreReplacementLicenses should be overridden");
        }

        public virtual string UpgradeLicenses(string model)
        {
            throw new NotImplementedException("UpgradeLicenses should be overridden");
        }

        public virtual string ModuleAssignments(string model)
        {
            throw new NotImplementedException("ModuleAssignments should be overridden");
        }

        public virtual string InstalledLicenses => throw new NotImplementedException("InstalledLicenses should be overridden");

        public virtual void RestartLicensingService(string model)
        {
            throw new NotImplementedException("RestartLicensingService should be overridden");
        }

        #endregion

        #region Hardware Configuration

        public virtual void WriteSerialNumberToFlash(string model, string serialNumber)
        {
            throw new NotImplementedException("WriteSerialNumberToFlash should be overridden");
        }

        public virtual string ReadSerialNumberFromFlash(string model)
        {
            throw new NotImplementedException("ReadSerialNumberFromFlash should be overridden");
        }

        public virtual bool ValidateCoreReplacementLicense(string feature, string serialNumber, string replacementId)
        {
            throw new NotImplementedException("ValidateCoreReplacementLicense should be overridden");
        }

        public virtual string ReadManufacturingNumberFromFlash(string model)
        {
            throw new NotImplementedException("ReadManufacturingNumberFromFlash should be overridden");
        }

        public virtual bool RemoveSerialNumberFromFlash(string model, string serialNum, string id)
        {
            throw new NotImplementedException("RemoveSerialNumberFromFlash should be overridden");
        }

        /// <summary>
        /// Runs a fixed sequence on the overridable flash members. It clears the flash, writes the
        /// new serial and fetches the seed after that write. It writes the authorization computed
        /// from that seed, reads the serial back and requires an exact, case-sensitive match, then
        /// removes the old serial. A failed check is reported and returns false. In the base class
        /// ClearFlash throws at once, so a wrapper that overrides none of these steps always gets
        /// false.
        /// </summary>
        public virtual bool WriteSerialNumber(string model, string serialNumber, string oldSerialNumber)
        {
            try
            {
                ClearFlash(model);
                WriteSerialNumberToFlash(model, serialNumber);
                string authorization = ComputeAuthorization(GetSeed(model));
                WriteFlash(model, authorization);
                string serialNum = ReadSerialNumberFromFlash(model);
                if (string.IsNullOrEmpty(serialNum))
                {
                    ErrorReporter.ReportError(string.Format("Serial Number {0} was not read correctly", serialNumber));
                    return false;
                }
                if (!serialNum.Equals(serialNumber))
                {
                    ErrorReporter.ReportError(string.Format("Serial Number {0} was not read correctly", serialNumber));
                    return false;
                }
                // The old serial number is passed as the id argument.
                if (!RemoveSerialNumberFromFlash(model, serialNumber, oldSerialNumber))
                {
                    ErrorReporter.ReportError(String.Format("Serial Number {0} was not removed", serialNumber));
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception in the sequence produces only this generic report and false; the
                // exception itself is not reported.
                ErrorReporter.ReportError("A problem has occurred, please contact Keysight support for assistance");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keys of options are option names, and each value's ToString is passed as the serial
        /// number to RemoveOptionLicense. The flash is cleared and every option is added. One
        /// authorization is written for the whole set, and then each option is verified and
        /// removed. Verify and remove failures are only reported and still return true. False comes
        /// only from an exception, for example a non-string key or a null value.
        /// </summary>
        public virtual bool ApplyHardwareOptionUpgrade(string module, Hashtable options)
        {
            try
            {
                ClearFlash(module);
                foreach (string optionKey in options.Keys)
                {
                    AddOption(module, optionKey);
                }
                string authorization = ComputeAuthorization(GetSeed(module));
                WriteFlash(module, authorization);
                foreach (string optionKey in options.Keys)
                {
                    if (!VerifyOptionLicense(module, optionKey))
                    {
                        ErrorReporter.ReportError(String.Format("Option {0} was not installed", optionKey));
                    }
                    string serialNumber = options[optionKey].ToString();
                    if (!RemoveOptionLicense(module, optionKey, serialNumber))
                    {
                        ErrorReporter.ReportError(String.Format("Option {0} was not removed", optionKey));
                    }
                }
            }
            catch (Exception e)
            {
                ErrorReporter.ReportError(e);
                return false;
            }
            return true;
        }

        public virtual string GetSeed(string model)
        {
            throw new NotImplementedException("GetSeed should be overridden");
        }

        public virtual void AddOption(string model, string options)
        {
            throw new NotImplementedException("AddOption should be overridden");
        }

        public virtual string ReadOption(string model)
        {
            throw new NotImplementedException("ReadOption should be overridden");
        }

        public virtual bool VerifyOptionLicense(string moduleName, string feature)
        {
            throw new NotImplementedException("VerifyOptionLicense should be overridden");
        }

        protected virtual void ClearFlash(string model)
        {
            throw new NotImplementedException("ClearFlash should be overridden");
        }

        protected virtual void WriteFlash(string model, string authorization)
        {
            throw new NotImplementedException("WriteFlash should be overridden");
        }

        public virtual bool RemoveOptionLicense(string moduleName, string feature, string serialNum)
        {
            throw new NotImplementedException("RemoveOptionLicense should be overridden");
        }

        /// <summary>
        /// The numeric constant is built the same way on every call and appended, as decimal text,
        /// to the seed. The ASCII bytes of the combined string are hashed with MD5, and the 16-byte
        /// digest is returned as 32 lowercase hex characters. Non-ASCII characters in the seed
        /// encode as '?'.
        /// </summary>
        private static string ComputeAuthorization(string seed)
        {
            long param3 = 0x397;
            param3 *= 0x161;
            param3 *= 3;
            param3 *= 2;
            param3++;
            param3 *= 0x6d;
            param3 *= -2;
            string authString = param3.ToString();
            byte[] digest = Encoding.ASCII.GetBytes(seed + authString);
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            digest = md5.ComputeHash(digest);
            StringBuilder str = new StringBuilder();
            foreach (byte b in digest)
            {
                str.Append(b.ToString("x2"));
            }
            return str.ToString();
        }
        #endregion

        #region WMD
        public virtual List<string> GetABusNodeList(string model)
        {
            throw new NotImplementedException("GetABusNodeList should be overridden");
        }

        public virtual List<string> GetABusNodeList(string model, int category)
        {
            throw new NotImplementedException("GetABusNodeList should be overridden");
        }

        public virtual string GetABusNodeUnits(string model, string name)
        {
            throw new NotImplementedException("GetABusNodeUnits should be overridden");
        }

        public virtual double[] MeasureABus(string model, string name, int samplePeriod, int averages, int ignore, int points)
        {
            throw new NotImplementedException("MeasureABus should be overridden");
        }

        /// <summary>
        /// Fixed defaults that a subclass can override; unlike its neighbours, this member does not
        /// throw.
        /// </summary>
        public virtual void GetABusLimits(out double clockRate, out int minClockDivisor, out int maxClockDivisor, out int minSamples, out int maxSamples)
        {
            clockRate = 200000000;
            minClockDivisor = 800;
            maxClockDivisor = 65535;
            minSamples = 1;
            maxSamples = 2048;
        }
        #endregion

        #region Firmware Support

        public virtual IDictionary<string, string> CurrentFirmwareCatalog => throw new NotImplementedException("CurrentFirmwareCatalog should be overridden");

        public virtual IDictionary<string, string> AvailableFirmwareCatalog => throw new NotImplementedException("AvailableFirmwareCatalog should be overridden");


        public virtual void UpdateFirmware(string name, string version, bool validate, FpgaUpdateOptionEnum options)
        {
            throw new NotImplementedException("UpdateFirmware should be overridden");
        }

        public virtual UpdateProgramStatus WaitForUpdateFirmwareComplete(string name, int timeoutMs, out string status, out int progress)
        {
            throw new NotImplementedException("WaitForUpdateFirmwareComplete should be overridden");
        }

        public virtual string FileSystemGetCatalog(string model)
        {
            throw new NotImplementedException("FileSystemGetCatalog should be overridden");
        }

        public virtual void FileSystemDelete(string model, string name)
        {
            throw new NotImplementedException("FileSystemDelete should be overridden");
        }

        public virtual void FileSystemLoad(string model, string source, string destination)
        {
            throw new NotImplementedException("FileSystemLoad should be overridden");
        }

        public virtual void FileSystemSave(string model, string source, string destination)
        {
            throw new NotImplementedException("FileSystemSave should be overridden");
        }

        public virtual void FileSystemApply(string model)
        {
            throw new NotImplementedException("FileSystemApply should be overridden");
        }

        #endregion

        #region Get Value

        /// <summary>
        /// Returns a new empty list, so a wrapper without triggers can be enumerated without
        /// overriding; GetTrigger and the SetValue/GetValue overloads throw instead.
        /// </summary>
        public virtual List<string> GetTriggerList(string model)
        {
            return new List<string>();
        }

        public virtual IDriverTriggerWrapper GetTrigger(string model, string trigger)
        {
            throw new NotImplementedException();
        }

        public virtual void SetValue(string model, string key, string value)
        {
            throw new NotImplementedException();
        }

        public virtual string GetValue(string model, string key)
        {
            throw new NotImplementedException();
        }

        public virtual void SetValue(string key, string value)
        {
            throw new NotImplementedException();
        }

        public virtual string GetValue(string key)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Get Driver

        /// <summary>
        /// Filled by subclasses. ModuleNames returns this same list rather than a copy, and
        /// HasModule matches names case-sensitively.
        /// </summary>
        protected readonly List<string> mModuleNames = new List<string>();

        public bool IsOpen { get; protected set; }
        public List<string> ModuleNames => mModuleNames;

        public bool HasModule(string name)
        {
            return mModuleNames.Contains(name);
        }

        protected readonly CommandHistory mCommandLog;

        /// <summary>
        /// Upper bound on the entries GetErrors reads in one call, and so the minimum length of the
        /// arrays passed to it.
        /// </summary>
        protected const int MAX_ERRORS = 20;
        protected readonly object mSettingsLock = new object();

        /// <summary>
        /// Must be available once CreateDriver returns, since Initialize checks it right after that
        /// call; before that, the getters above fall back and Close reports the failure.
        /// </summary>
        public abstract IInstrument IviDriver { get; }

        #endregion

        #region Create Driver

        /// <summary>
        /// Called by Initialize with the resource descriptor, the first simulated model or an empty
        /// string, the simulation flag and the raw options string. It must leave IviDriver
        /// non-null, otherwise Initialize returns false without opening the driver.
        /// </summary>
        protected abstract void CreateDriver(
            string visaAddress,
            string model,
            bool simulate,
            string options);

        public abstract string SerialNumber { get; }

        #endregion
    }
}
