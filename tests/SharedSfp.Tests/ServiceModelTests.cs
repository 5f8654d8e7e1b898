/*
 * Checks reading and writing service flags through the service model. With one module, the flag is
 * read and written under that module's model. With several modules, the first module entry
 * addresses the whole instrument, which the TestDriver keeps under a null model.
 */
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class ServiceModelTests
    {
        [Fact]
        public void WithOneModuleTheFlagIsOnThatModule()
        {
            var driver = new TestDriver("M9000A");
            var model = new ServiceModel(driver, false) { ServiceFlagName = "Calibrated", ServiceFlagValue = "1" };

            model.OnAction(ActionItemTags.ButtonSetServiceFlag, null);
            model.ServiceFlagValue = "";
            model.OnAction(ActionItemTags.ButtonGetServiceFlag, null);

            // The set went to the module, so the instrument-wide flag is still empty.
            Assert.Equal("1", driver.GetServiceFlag("M9000A", "Calibrated"));
            Assert.Equal("", driver.GetServiceFlag("Calibrated"));
            Assert.Equal("1", model.ServiceFlagValue);
        }

        [Fact]
        public void WithSeveralModulesTheFirstEntryIsTheWholeInstrument()
        {
            var driver = new TestDriver("M9000A", "M9001A");
            // The flag is set instrument-wide before the model exists, so the first read can only
            // find it there.
            driver.SetServiceFlag("Calibrated", "yes");
            var model = new ServiceModel(driver, true) { ServiceFlagName = "Calibrated" };

            model.OnAction(ActionItemTags.ButtonGetServiceFlag, null);
            Assert.Equal("yes", model.ServiceFlagValue);

            // Entry 0 is the whole instrument, so entry 2 is the second module, M9001A.
            model.Module = model.ModuleItems[2];
            model.ServiceFlagValue = "no";
            model.OnAction(ActionItemTags.ButtonSetServiceFlag, null);
            Assert.Equal("no", driver.GetServiceFlag("M9001A", "Calibrated"));
            // Writing to the module leaves the instrument-wide value unchanged.
            Assert.Equal("yes", driver.GetServiceFlag("Calibrated"));
        }
    }
}
