/*
 * Tests AbstractDriverWrapper through TestDriver, which records the calls the base class makes.
 * Initialize is checked for how it builds the driver's option string and orders its steps, and for
 * what it does when post-initialization fails or no driver is created. Other tests check identity
 * fallbacks, logging order, the error queue and advanced options. Further tests cover boolean
 * parsing, the flash sequences for serial numbers and option upgrades, the default ABus limits and
 * how the trigger model classifies trigger names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class DriverWrapperTests
    {
        /// <summary>
        /// Opens with ID query on, reset off and simulation off, for tests that need an open
        /// driver.
        /// </summary>
        private static TestDriver Open(string options = "")
        {
            var driver = new TestDriver("M9000A");
            ((IInstr)driver).Initialize("PXI0::1", true, false, false, new[] { "M9000A" }, options);
            return driver;
        }

        /// <summary>
        /// The option string gets "simulate=true" only when simulating. A model adds
        /// "DriverSetup=Model=X", with any options appended after ", ". Without a model, the
        /// options alone follow "DriverSetup=". With no model and no options, only "simulate=true"
        /// is left.
        /// </summary>
        [Theory]
        [InlineData(true, "M9420A", "Cal=1", "simulate=true,DriverSetup=Model=M9420A, Cal=1")]
        [InlineData(false, "M9420A", "", "DriverSetup=Model=M9420A")]
        [InlineData(true, null, "", "simulate=true")]
        [InlineData(false, null, "Cal=1", "DriverSetup=Cal=1")]
        public void InitializeHandsTheOptionStringIdAndResetToTheDriver(bool simulate, string model, string options, string expected)
        {
            var driver = new TestDriver();
            // No model gives an empty array, and CreateDriver then receives an empty model name.
            var models = model == null ? new string[0] : new[] { model };

            Assert.True(((IInstr)driver).Initialize("PXI0::1", true, false, simulate, models, options));

            // The order is fixed: create the driver, initialize it with the ID and reset flags,
            // then post-initialize.
            Assert.Equal(new[]
            {
                string.Format("CreateDriver PXI0::1 {0} {1} {2}", model ?? "", simulate, options),
                "Initialize PXI0::1 True False [" + expected + "]",
                "PostInitialize",
            }, driver.Calls);
            Assert.True(driver.IsOpen);
            Assert.Equal("PXI0::1", driver.ResourceDescriptor);
        }

        [Fact]
        public void AFailedPostInitializeClosesTheDriverAndRethrows()
        {
            // The exception from PostInitialize comes back wrapped in a plain Exception, after the
            // driver has been closed.
            var driver = new TestDriver { OnPostInitialize = () => throw new InvalidOperationException("no module") };

            var error = Assert.Throws<Exception>(() => ((IInstr)driver).Initialize("PXI0::1", false, false, true, new[] { "M9000A" }, ""));

            Assert.IsType<InvalidOperationException>(error.InnerException);
            Assert.False(driver.IsOpen);
            Assert.Equal("Close", driver.Calls.Last());
        }

        [Fact]
        public void ADriverLeftNullIsNotOpened()
        {
            // A wrapper whose CreateDriver leaves no driver makes Initialize return false instead
            // of throwing.
            var driver = new TestDriver { LeaveDriverNull = true };

            Assert.False(((IInstr)driver).Initialize("PXI0::1", false, false, true, new[] { "M9000A" }, ""));
            Assert.False(driver.IsOpen);
        }

        [Fact]
        public void IdentityComesFromTheDriverWithFallbacks()
        {
            var driver = Open();
            Assert.Equal(new[] { "Test Instrument", "1.2.3", "1.2.3", "M9000A", "M9000A" },
                new[] { driver.Id, driver.DriverRev, driver.HwRev, driver.InstrumentModel, driver.SupportedModels });

            // Once the instrument fails, each identity property returns fixed fallback text
            // instead of throwing.
            driver.Instrument.Fails = true;
            Assert.Equal(new[] { "Agxxx", "Unknown", "Unknown", "Unknown", "M9XXXA" },
                new[] { driver.Id, driver.DriverRev, driver.HwRev, driver.InstrumentModel, driver.SupportedModels });
        }

        [Fact]
        public void ResetAndSelfTestAreLoggedBeforeTheDriverIsCalled()
        {
            var driver = Open();
            int result = 1;
            string message = "old";

            driver.Reset();
            driver.SelfTest(ref result, ref message);
            driver.Close();

            // Skip(3) drops the three Initialize entries. The "after" entries show that Reset and
            // SelfTest were each logged to the history before the driver was called.
            Assert.Equal(new[] { "Reset after Utility.Reset", "SelfTest after Utility.SelfTest(TestResult, TestMessage)", "Close" }, driver.Calls.Skip(3));
            Assert.Equal(7, result);
            Assert.Equal("ok", message);
        }

        [Fact]
        public void AFailingSelfTestLeavesZeroAndAnEmptyMessage()
        {
            var driver = Open();
            driver.Instrument.Fails = true;
            int result = 1;
            string message = "old";

            driver.SelfTest(ref result, ref message);

            // A failing self test overwrites both arguments, leaving 0 and an empty message rather
            // than the old values.
            Assert.Equal(0, result);
            Assert.Equal("", message);
        }

        [Fact]
        public void GetErrorsReturnsTheQueueInOrderUpToCodeZero()
        {
            var driver = Open();
            driver.Instrument.Errors.Enqueue(new KeyValuePair<int, string>(-110, "Command header error"));
            driver.Instrument.Errors.Enqueue(new KeyValuePair<int, string>(-222, "Data out of range"));
            int count = 0;
            var codes = new int[20];
            var messages = new string[20];

            driver.GetErrors(ref count, ref codes, ref messages);

            Assert.Equal(2, count);
            // The third slot holds 0, which the fresh array already had. The count of 2 shows the
            // two queued errors were read in order.
            Assert.Equal(new[] { -110, -222, 0 }, codes.Take(3));
            Assert.Equal(new[] { "Command header error", "Data out of range" }, messages.Take(2));
            Assert.Contains("Utility.ErrorQuery(ErrorCode, ErrorMessage)", driver.History.Calls);
        }

        [Fact]
        public void AnErrorPendingAfterPostInitializeIsReported()
        {
            var driver = new TestDriver();
            // The error is queued during PostInitialize, so only the wrapper's check after it can
            // report it as "code, message". The driver stays open.
            driver.OnPostInitialize = () => driver.Instrument.Errors.Enqueue(new KeyValuePair<int, string>(-300, "Device error"));

            var reported = Reports.During(() => ((IInstr)driver).Initialize("PXI0::1", false, false, true, new[] { "M9000A" }, ""));

            Assert.Contains("-300, Device error", reported);
            Assert.True(driver.IsOpen);
        }

        [Fact]
        public void AdvancedOptionsIgnoreCaseAndFallBack()
        {
            // Options are key=value pairs separated by semicolons. Keys match in any case, and a
            // missing key gives the default. moduleDiagnostics=0 turns the diagnostic GUI off, and
            // leaving it out keeps the GUI on.
            var driver = Open("Cal=Fast;moduleDiagnostics=0");

            Assert.Equal("Fast", driver.GetAdvancedOption("CAL", "Slow"));
            Assert.Equal("Slow", driver.GetAdvancedOption("Speed", "Slow"));
            Assert.False(driver.IsDiagnosticGuiEnabled);
            Assert.True(Open("Cal=Fast").IsDiagnosticGuiEnabled);
        }

        /// <summary>
        /// Words parse as true or false in any case, and any nonzero integer counts as true. Other
        /// text, and null, give false.
        /// </summary>
        [Theory]
        [InlineData("True", true)]
        [InlineData("false", false)]
        [InlineData("1", true)]
        [InlineData("0", false)]
        [InlineData("-3", true)]
        [InlineData("yes", false)]
        [InlineData(null, false)]
        public void ParseBooleanTakesWordsAndNumbers(string text, bool expected)
        {
            Assert.Equal(expected, AbstractDriverWrapper.ParseBoolean(text));
        }

        [Fact]
        public void WriteSerialNumberAuthorizesTheFlashBeforeReadingBack()
        {
            var driver = new TestDriver { SerialInFlash = "MY123" };

            Assert.True(driver.WriteSerialNumber("M9000A", "MY123", "MY000"));

            // Flash writes are bracketed by clearing and WriteFlash. The read-back only comes
            // after that, then the old serial number is removed.
            Assert.Equal(new[]
            {
                "ClearFlash M9000A", "WriteSerialNumberToFlash MY123", "WriteFlash",
                "ReadSerialNumberFromFlash M9000A", "RemoveSerialNumberFromFlash MY000",
            }, driver.Calls);
        }

        [Fact]
        public void WriteSerialNumberFailsOnAWrongReadBackOrAFailedRemove()
        {
            // The read-back comparison is case sensitive, so "my123" fails. A failed removal of
            // the old number also gives false.
            Assert.False(new TestDriver { SerialInFlash = "my123" }.WriteSerialNumber("M9000A", "MY123", "MY000"));
            Assert.False(new TestDriver { SerialInFlash = "MY123", RemoveSucceeds = false }.WriteSerialNumber("M9000A", "MY123", "MY000"));
        }

        [Fact]
        public void HardwareOptionUpgradeAddsEachOptionAndAuthorizesOnce()
        {
            var driver = new TestDriver();
            // One option B40 paired with MY1. The expected calls show that MY1 is passed when that
            // option's license is removed.
            var options = new Hashtable { { "B40", "MY1" } };

            Assert.True(driver.ApplyHardwareOptionUpgrade("M9000A", options));

            Assert.Equal(new[] { "ClearFlash M9000A", "AddOption B40", "WriteFlash", "VerifyOptionLicense B40", "RemoveOptionLicense B40 MY1" }, driver.Calls);
        }

        [Fact]
        public void TheFlashAuthorizationFollowsTheModuleSeed()
        {
            // The same seed gives the same authorizations even across different operations, while
            // another seed gives different ones.
            var first = new TestDriver { Seed = "seed-1", SerialInFlash = "MY1" };
            var same = new TestDriver { Seed = "seed-1" };
            var other = new TestDriver { Seed = "seed-2" };

            first.WriteSerialNumber("M9000A", "MY1", "MY0");
            same.ApplyHardwareOptionUpgrade("M9000A", new Hashtable { { "B40", "MY1" } });
            other.ApplyHardwareOptionUpgrade("M9000A", new Hashtable { { "B40", "MY1" } });

            Assert.Equal(first.Authorizations, same.Authorizations);
            Assert.NotEqual(first.Authorizations, other.Authorizations);
        }

        [Fact]
        public void DefaultABusLimits()
        {
            double clockRate;
            int minDivisor, maxDivisor, minSamples, maxSamples;

            new TestDriver().GetABusLimits(out clockRate, out minDivisor, out maxDivisor, out minSamples, out maxSamples);

            // A TestDriver left at its defaults reports a 200e6 clock rate, divisors 800 to 65535
            // and 1 to 2048 samples.
            Assert.Equal(new[] { 200e6, 800, 65535, 1, 2048 }, new[] { clockRate, minDivisor, maxDivisor, minSamples, maxSamples });
        }

        [Theory]
        [InlineData("TRIG1", "Analog")]
        [InlineData("PXI0", "CardToCard")]
        public void MockTriggerTypeIsKnownByTheTriggerModel(string trigger, string type)
        {
            // The driver offers only the one trigger name, so the model's TriggerType is decided
            // by that name: TRIG1 is Analog, PXI0 is CardToCard.
            var driver = new TestDriver("M9000A") { TriggerNames = new List<string> { trigger } };
            var model = new TriggerDebugModel(driver, false);
            try
            {
                Assert.Equal(type, model.TriggerType);
            }
            finally
            {
                // Runs in finally so the model is exited even when the assertion fails.
                model.Exit();
            }
        }
    }
}
