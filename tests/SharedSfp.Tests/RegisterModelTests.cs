/*
 * Checks how the register model parses the TestDriver's register strings and what it sends back to
 * the driver. Groups arrive as names split by both ',' and ';', names arrive as "name,description"
 * pairs, and a definition arrives as size and access type followed by field triples. Selecting
 * RegisterNameDescription loads the definition and reads the value and lock mask. After that,
 * bit-field edits, hex display text and button actions either change Value or log driver calls.
 */
using System.Linq;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class RegisterModelTests
    {
        /// <summary>
        /// ReadRegister returns 0x35 and ReadRegisterLockMask returns 0xF0 for every register until
        /// a test changes them.
        /// </summary>
        private readonly TestDriver mDriver = new TestDriver("M9000A") { RegisterValue = 0x35, LockMask = 0xF0 };
        private readonly RegisterModel mModel;

        public RegisterModelTests()
        {
            mModel = new RegisterModel(mDriver, false);
        }

        [Fact]
        public void GroupsAreSortedAfterTheAllGroupsEntry()
        {
            // "Zeta,Alpha;Mid" is split on both separators and sorted, with the all-groups entry
            // kept first.
            Assert.Equal(new[] { "* (All Groups)", "Alpha", "Mid", "Zeta" }, mModel.RegisterGroupItems);
        }

        [Fact]
        public void NamesAreShownWithTheirDescriptions()
        {
            // "CTRL,Control;ADDR,Address" becomes "name (description)" entries, listed in name
            // order.
            Assert.Equal(new[] { "ADDR (Address)", "CTRL (Control)" }, mModel.RegisterNameItems);
        }

        [Fact]
        public void ADefinitionGivesSizeTypeAndFieldsAndReadsValueAndLockMask()
        {
            mModel.RegisterNameDescription = "CTRL (Control)";

            Assert.Equal(new[] { "32", "RW" }, new[] { mModel.RegisterSize, mModel.RegisterType });
            // EN at bit 0, width 1, reads 0x35 & 1 = 1; MODE at bit 4, width 3, reads (0x35 >> 4)
            // & 7 = 3.
            Assert.Equal(new[] { "EN=1", "MODE=0x3" }, mModel.BitFieldItems.Select(f => f.Name + "=" + f.DisplayValue));
            Assert.Equal("0x35", mModel.DisplayValue);
            // The model shows hex in lower case, so the mask 0xF0 reads back as "0xf0".
            Assert.Equal("0xf0", mModel.LockMaskDisplayValue);
            Assert.True(mModel.IsRegisterWritable);

            // A definition with only size and type yields no bit fields, and RO makes the register
            // read-only.
            mDriver.RegisterDefinition = "16,RO";
            mModel.RegisterNameDescription = "ADDR (Address)";
            Assert.False(mModel.IsRegisterWritable);
            Assert.Empty(mModel.BitFieldItems);
        }

        [Fact]
        public void ReadWriteAndLockReachTheDriver()
        {
            mModel.RegisterNameDescription = "CTRL (Control)";
            mDriver.RegisterValue = 0x12;
            // Setting ForceWrite sends SetForceWriteRegister right away, which is why it heads the
            // call list ahead of the button actions.
            mModel.ForceWrite = true;
            mModel.LockMaskDisplayValue = "0x0F";

            mModel.OnAction(ActionItemTags.ButtonReadRegister, null);
            mModel.OnAction(ActionItemTags.ButtonWriteRegister, null);
            mModel.OnAction(ActionItemTags.ButtonLockRegister, null);

            Assert.Equal("0x12", mModel.DisplayValue);
            // The group argument is "*" because the all-groups entry is selected. The write sends
            // 0x12, the value the read just fetched, and the lock mask text "0x0F" goes out as
            // 0xf.
            Assert.Equal(new[] { "SetForceWriteRegister M9000A True", "WriteRegister M9000A * CTRL 0x12", "WriteRegisterLockMask M9000A * CTRL 0xf" }, mDriver.Calls);
        }

        [Fact]
        public void EditingABitFieldMergesIntoTheValue()
        {
            mModel.RegisterNameDescription = "CTRL (Control)";

            // Clearing MODE's bits 4 to 6 in 0x35 leaves 0x05, and 6 << 4 adds 0x60, giving 0x65.
            mModel.BitFieldItems[1].DisplayValue = "6";

            Assert.Equal(0x65, mModel.Value);
            Assert.Equal("0x65", mModel.DisplayValue);
        }

        [Fact]
        public void A32BitRegisterTruncatesAndBadHexKeepsTheValue()
        {
            mModel.RegisterNameDescription = "CTRL (Control)";

            // 0x1FFFFFFFF does not fit in 32 bits and is cut to its low 32 bits, 0xFFFFFFFF.
            mModel.DisplayValue = "0x1FFFFFFFF";
            Assert.Equal(0xFFFFFFFF, mModel.Value);

            // Unparsable hex leaves Value unchanged, and the display text is rewritten from it.
            mModel.DisplayValue = "0xZZ";
            Assert.Equal(0xFFFFFFFF, mModel.Value);
            Assert.Equal("0xffffffff", mModel.DisplayValue);
        }

        [Fact]
        public void LoggingRefreshWriteLogAndDumpLatchesReachTheDriver()
        {
            // LoggingLevel passes straight through to the driver, and each logging button sends
            // its own fixed base file name.
            mModel.LoggingLevel = LogLevel.Debug;
            mModel.OnAction(ActionItemTags.ButtonRefresh, null);
            mModel.OnAction(ActionItemTags.ButtonWriteLog, null);
            mModel.OnAction(ActionItemTags.ButtonDumpLatches, null);

            Assert.Equal(LogLevel.Debug, mDriver.LoggingLevel);
            Assert.Equal(new[] { "RegisterRefresh M9000A", "LoggingPrint CompassRegisterLog", "DumpLatchValues LatchDump" }, mDriver.Calls);
            Assert.False(mModel.IsBusy);
        }
    }
}
