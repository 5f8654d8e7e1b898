/*
 * Runs xUnit tests of TriggerDebugModel against a TestDriver that records calls and holds trigger
 * and event state for named modules. xUnit builds a fresh class instance per test, so each test
 * gets its own driver and model, and Dispose calls Exit afterwards. Tests set model properties and
 * read the results back from the driver, switch modules, fire button actions, and check that
 * background polling stops after Exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class TriggerDebugModelTests : IDisposable
    {
        private readonly TestDriver mDriver = new TestDriver("M9000A", "M9001A");
        private readonly TriggerDebugModel mModel;

        public TriggerDebugModelTests()
        {
            mModel = new TriggerDebugModel(mDriver, true);
        }

        public void Dispose()
        {
            // Runs after every test, so no poll outlives its test; the last test calls Exit itself
            // first, so there it runs twice.
            mModel.Exit();
        }

        [Fact]
        public void TheFirstTriggerIsSelectedAndSettingsReachIt()
        {
            var trigger = mDriver.GetTrigger("M9000A", "TRIG1");
            Assert.Equal("TRIG1", mModel.TriggerName);
            // Limits and default threshold are compared as one array, so a failure shows the whole
            // set.
            Assert.Equal(new[] { 1e-9, 10, -4, 4, 1.0 }, new[] { mModel.DurationMinimum, mModel.DurationMaximum, mModel.ThresholdMinimum, mModel.ThresholdMaximum, mModel.Threshold });

            mModel.IsEnabled = true;
            mModel.Mode = TriggerMode.Level;
            mModel.Duration = 2e-6;
            mModel.IsInvert = true;
            mModel.Polarity = TriggerPolarity.Negative;
            mModel.Source = TriggerSource.UserEvent1;
            mModel.Direction = TriggerDirection.Output;
            mModel.Termination = TriggerTermination.LowImpedance;
            mModel.Threshold = 0.5;

            // Values are read from the driver's trigger object rather than the model, proving each
            // setter reaches the driver; Termination lands in InputTermination.
            Assert.Equal(new object[] { true, TriggerMode.Level, 2e-6, true, TriggerPolarity.Negative, TriggerSource.UserEvent1, TriggerDirection.Output, TriggerTermination.LowImpedance, 0.5 },
                new object[] { trigger.Enabled, trigger.Mode, trigger.Duration, trigger.Invert, trigger.Polarity, trigger.Source, trigger.Direction, trigger.InputTermination, trigger.Threshold });
            Assert.Equal(TriggerTermination.LowImpedance, mModel.Termination);
        }

        [Fact]
        public void ABackplaneTriggerTakesItsLineAndDrive()
        {
            var trigger = mDriver.GetTrigger("M9000A", "PXI0");
            // The driver is set to LowImpedance before selection, yet the model must report
            // HighImpedance for this backplane trigger.
            trigger.InputTermination = TriggerTermination.LowImpedance;

            mModel.TriggerName = "PXI0";
            mModel.PxiSelect = PxiTrigger.Trig3;
            mModel.IsDriveEnabled = true;

            Assert.Equal("CardToCard", mModel.TriggerType);
            Assert.Equal(PxiTrigger.Trig3, trigger.PxiTrigger);
            Assert.True(mModel.IsDriveEnabled);
            Assert.Equal(TriggerTermination.HighImpedance, mModel.Termination);
        }

        [Fact]
        public void AModuleChangeResolvesTriggersAndEventsAgain()
        {
            mModel.TriggerName = "PXI0";
            // The driver lists are replaced before the module change so that reselection reads
            // them; PXI0 is not in the new list, so the name must fall to TRIG2.
            mDriver.TriggerNames = new List<string> { "TRIG2" };
            mDriver.Events = new List<ModuleEvent> { ModuleEvent.UserEvent3, ModuleEvent.Timer2Expired };

            mModel.Module = mModel.ModuleItems[1];

            Assert.Equal("TRIG2", mModel.TriggerName);
            Assert.Equal(new[] { "UserEvent3", "Timer2Expired" }, mModel.EventItems.Select(e => e.EventName));
            // Events are split by kind into user and timer lists, and the first of each becomes
            // the selection.
            Assert.Equal(new List<ModuleEvent> { ModuleEvent.UserEvent3 }, mModel.UserEventItems);
            Assert.Equal(new List<ModuleEvent> { ModuleEvent.Timer2Expired }, mModel.TimerEventItems);
            Assert.Equal(ModuleEvent.UserEvent3, mModel.UserEvent);
            Assert.Equal(ModuleEvent.Timer2Expired, mModel.TimerEvent);
        }

        [Fact]
        public void EventButtonsReachTheDriver()
        {
            mModel.Delay = 0.25;

            mModel.OnAction(ActionItemTags.ButtonGenerateUserEvent, null);
            mModel.OnAction(ActionItemTags.ButtonStartTimer, null);
            mModel.OnAction(ActionItemTags.DebugClear, null);

            // Calls are logged as strings: the user event carries delay 0 while the timer carries
            // the 0.25 set above.
            Assert.True(mDriver.Called("GenerateEvent M9000A UserEvent1 0"));
            Assert.True(mDriver.Called("GenerateEvent M9000A Timer1Expired 0.25"));
            Assert.True(mDriver.Called("ClearEvent M9000A All"));
        }

        [Fact]
        public void ThePollRefreshesEnabledEventsUntilExit()
        {
            var userEvent = mModel.EventItems[1];
            userEvent.EventEnabled = true;
            // A 10 ms interval lets the poll flip the status well within the 5 s spin limit.
            mModel.PollInterval = 10;
            mDriver.EventStatus = true;

            Assert.True(SpinWait.SpinUntil(() => userEvent.EventStatus, 5000));
            Assert.Equal("Set", userEvent.EventStatusDescription);
            // The driver reports true for every event, so item 0 staying false shows only enabled
            // items are refreshed.
            Assert.False(mModel.EventItems[0].EventStatus);

            mModel.Exit();
            int calls;
            // Locked because the poll thread may still be appending to Calls.
            lock (mDriver.Calls) calls = mDriver.Calls.Count;
            // About ten poll intervals pass; an unchanged count shows polling stopped.
            Thread.Sleep(100);
            Assert.Equal(calls, mDriver.Calls.Count);
        }
    }
}
