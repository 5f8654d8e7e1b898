// The caller's part, as an instrument's front panel plays it: its own driver wrapper, opened
// through IInstr, and two of the panel models on it.
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Common.Sfp.Dialogs;
using Agilent.ModularInstruments.Core.SharedSfp;
using Agilent.ModularInstruments.Core.SharedSfp.Models;

namespace Example
{
    /// <summary>
    /// Minimal IInstrument for the example: Initialize only keeps the option string, the self test
    /// always reports 0 and "Passed", and the error query always reports code 0, so the wrapper's
    /// error check after opening finds nothing.
    /// </summary>
    internal class Instrument : IInstrument
    {
        /// <summary>
        /// Holds the option string the wrapper passes to Initialize. Going by the format
        /// DriverWrapperTests checks, simulating with model M9000A and options "Trace=false" gives
        /// "simulate=true,DriverSetup=Model=M9000A, Trace=false".
        /// </summary>
        public string Options = "";
        public string IdentificationInformation => "Example instrument";
        public string FirmwareRevision => "1.0";
        public string ModelNumber => "M9000A";
        public void Initialize(string resourceName, bool idQuery, bool reset, string optionString) => Options = optionString;
        public void Reset() { }
        public void SelfTest(out int result, out string message) { result = 0; message = "Passed"; }
        public void ErrorQuery(out int code, out string message) { code = 0; message = "No error"; }
        public void Close() { }
    }

    /// <summary>
    /// Driver wrapper whose hardware is two dictionaries. Registers and service flags live only in
    /// memory, so a value written through a panel model is the one read back.
    /// </summary>
    internal class Driver : AbstractDriverWrapper
    {
        private Instrument mInstrument;
        /// <summary>
        /// Register values by name. ReadRegister uses the indexer, so a name not in this table
        /// throws KeyNotFoundException, while WriteRegister adds or replaces an entry.
        /// </summary>
        private readonly Dictionary<string, long> mRegisters = new Dictionary<string, long> { { "CTRL", 0x12 }, { "STATUS", 0x80000001 } };
        private readonly Dictionary<string, string> mFlags = new Dictionary<string, string>();

        public Driver(CommandHistory history) : base(history)
        {
            mModuleNames.Add("M9000A");
        }

        public override IInstrument IviDriver => mInstrument;
        public override string SerialNumber => "MY00000001";
        public string DriverOptions => mInstrument.Options;
        /// <summary>
        /// Ignores the address, model, simulation flag and options and only creates the instrument.
        /// The option string reaches the instrument later through its Initialize.
        /// </summary>
        protected override void CreateDriver(string visaAddress, string model, bool simulate, string options) => mInstrument = new Instrument();
        public override void PostInitialize() { }

        public override string GetRegisterGroups(string model) => "Control";
        /// <summary>
        /// Two registers, given as name and description pairs separated by semicolons.
        /// </summary>
        public override string GetRegisterNames(string model, string groupName) => "CTRL,Control word;STATUS,Status word";
        public override string GetRegisterDefinition(string model, string groupName, string registerName) => "32,RW,ENABLE,0,1,MODE,4,4";
        public override long ReadRegister(string model, string groupName, string registerName) => mRegisters[registerName];
        public override long ReadRegisterLockMask(string model, string groupName, string registerName) => 0;
        public override void SetForceWriteRegister(string model, bool value) { }
        public override void WriteRegister(string model, string groupName, string registerName, long value) => mRegisters[registerName] = value;

        /// <summary>
        /// A flag that was never set reads as an empty string instead of throwing.
        /// </summary>
        public override string GetServiceFlag(string model, string name) => mFlags.TryGetValue(name, out var value) ? value : "";
        public override void SetServiceFlag(string model, string name, string value) => mFlags[name] = value;
    }

    internal static class Program
    {
        private static void Main()
        {
            // One history shared with the wrapper, which appends the driver calls it makes. It is
            // printed at the end.
            var history = new CommandHistory();
            var driver = new Driver(history);
            ((IInstr)driver).Initialize("PXI0::15-0.0::INSTR", true, true, true, new[] { "M9000A" }, "Trace=false");
            Console.WriteLine("Opened {0} ({1}), driver options: {2}", driver.Id, driver.InstrumentModel, driver.DriverOptions);

            var registers = new RegisterModel(driver, false);
            Console.WriteLine("Register groups: {0}", string.Join(", ", registers.RegisterGroupItems));
            // Selecting the first listed register makes the model load it, so the next line can
            // print its size, type and current value.
            registers.RegisterNameDescription = registers.RegisterNameItems[0];
            Console.WriteLine("{0}: {1}-bit {2}, value {3}", registers.RegisterName, registers.RegisterSize, registers.RegisterType, registers.DisplayValue);
            // Editing a bit field only changes the model's copy. Nothing reaches the driver until
            // the write action.
            registers.BitFieldItems[1].DisplayValue = "0xa";
            // Write, then read back, so the value printed below is what the driver stored and not
            // just the edited text.
            registers.OnAction(ActionItemTags.ButtonWriteRegister, null);
            registers.OnAction(ActionItemTags.ButtonReadRegister, null);
            foreach (var field in registers.BitFieldItems)
                Console.WriteLine("  field {0} = {1}", field.Name, field.DisplayValue);
            Console.WriteLine("After writing MODE = 0xa: {0}", registers.DisplayValue);

            var service = new ServiceModel(driver, false) { ServiceFlagName = "Calibrated", ServiceFlagValue = "1" };
            service.OnAction(ActionItemTags.ButtonSetServiceFlag, null);
            // Clearing the value before the get action shows that "1" really came back from the
            // driver's flag table.
            service.ServiceFlagValue = "";
            service.OnAction(ActionItemTags.ButtonGetServiceFlag, null);
            Console.WriteLine("Service flag {0} = {1}", service.ServiceFlagName, service.ServiceFlagValue);

            int result = -1;
            string message = null;
            // The starting -1 and null are overwritten with the instrument's result, here 0 and
            // "Passed".
            driver.SelfTest(ref result, ref message);
            Console.WriteLine("Self test: {0} {1}", result, message);
            driver.Close();
            // Shows the calls the wrapper logged in the order they were made, such as the self
            // test entry.
            Console.WriteLine("Command history: {0}", string.Join("; ", history.Calls));
        }
    }
}
