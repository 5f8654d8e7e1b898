/*
 * Checks the firmware update view model built over the TestDriver's current and available firmware
 * catalogs. Open runs the IInstr initialize path with a given option string, so that diagnostics
 * are on or off before the model is constructed. UpdateAndWait starts the update command and then
 * polls IsBusy, because the update finishes off the calling thread. The tests then compare each
 * component's offered and selected versions, the driver's logged calls, and the resulting status
 * text and progress.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Core.SharedSfp.FirmwareUpdate;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class FirmwareUpdateViewModelTests
    {
        private readonly TestDriver mDriver = new TestDriver("M9000A");

        public FirmwareUpdateViewModelTests()
        {
            // The carrier starts at 1.9 and is offered 1.A and 1.10, while the plugin is offered
            // only its current version, so no newer plugin version exists to preselect.
            mDriver.CurrentFirmware["Carrier FPGA"] = "1.9";
            mDriver.CurrentFirmware["Plugin FPGA"] = "2.0";
            mDriver.AvailableFirmware["Carrier FPGA"] = "1.9,1.A,1.10";
            mDriver.AvailableFirmware["Plugin FPGA"] = "2.0";
        }

        private FirmwareUpdateViewModel Open(string options)
        {
            ((IInstr)mDriver).Initialize("PXI0::1", false, false, true, new[] { "M9000A" }, options);
            return new FirmwareUpdateViewModel(mDriver, null);
        }

        private static void UpdateAndWait(FirmwareUpdateViewModel model)
        {
            Assert.True(model.UpdateCommand.CanExecute(null));
            model.UpdateCommand.Execute(null);
            // Waits up to 20 seconds for the update to clear IsBusy; a false result means the
            // update never finished.
            Assert.True(SpinWait.SpinUntil(() => !model.IsBusy, 20000));
        }

        [Fact]
        public void ComponentsOfferVersionsNewestFirstAndPreselectANewerOne()
        {
            var model = Open("ModuleDiagnostics=1");
            var carrier = model.FirmwareItems[0];
            var plugin = model.FirmwareItems[1];

            // The expected order puts 1.10 above 1.A above 1.9, which a plain string sort would
            // not give. The "custom" choice is present because ModuleDiagnostics=1.
            Assert.Equal(new[] { "No change", "custom", "1.10", "1.A", "1.9" }, carrier.AvailableVersions);
            Assert.Equal("1.10", carrier.SelectedVersion);
            Assert.Equal("No change", plugin.SelectedVersion);
            // Only the carrier has a newer version preselected, so the count is one.
            Assert.Equal("Total Selected: 1 update(s) ", model.UpdatesCountMessage);
        }

        [Fact]
        public void WithoutDiagnosticsThereIsNoCustomChoice()
        {
            var model = Open("ModuleDiagnostics=0");

            // With diagnostics off, the plugin list holds only "No change" and its single catalog
            // version.
            Assert.Equal(new[] { "No change", "2.0" }, model.FirmwareItems[1].AvailableVersions);
        }

        [Fact]
        public void UpdateFlashesEachSelectedItemAndReportsTheCombinedStatus()
        {
            var model = Open("");
            var carrier = model.FirmwareItems[0];
            var plugin = model.FirmwareItems[1];
            var file = Path.GetTempFileName();
            // The carrier keeps its preselected catalog version 1.10 and the plugin flashes a
            // custom file, and JTag is requested for both.
            carrier.UseJTag = true;
            plugin.SelectedVersion = "custom";
            plugin.CustomPath = file;
            plugin.UseJTag = true;
            // The carrier's waits return InProgress and then RestartRequired before its queue
            // empties. The plugin has no queue, so its first wait returns Complete.
            mDriver.UpdateStates["Carrier FPGA"] = new Queue<UpdateProgramStatus>(new[] { UpdateProgramStatus.InProgress, UpdateProgramStatus.RestartRequired });

            UpdateAndWait(model);
            File.Delete(file);

            // Skip(3) passes over the first three logged calls. The carrier line shows validate
            // True and option Nothing despite UseJTag, while the custom plugin file goes with
            // validate False and JTag. Each Reset line records the command history's last entry at
            // that moment.
            Assert.Equal(new[]
            {
                "Reset after Utility.Reset",
                "UpdateFirmware Carrier FPGA 1.10 True Nothing",
                "UpdateFirmware Plugin FPGA " + file + " False JTag",
                "Reset after Utility.Reset",
            }, mDriver.Calls.Skip(3));
            // The carrier's RestartRequired state adds the restart request to the success message.
            Assert.Equal("Firmware update successful.  Please restart the instrument.", model.Status);
            // The driver records "custom build" for any unvalidated flash, so the plugin's current
            // version shows that instead of the file path.
            Assert.Equal(new[] { "1.10", "custom build" }, model.FirmwareItems.Select(item => item.CurrentVersion));
            Assert.Equal(100, model.Progress);
        }

        [Fact]
        public void AMissingCustomFileIsReportedAndSkipped()
        {
            var model = Open("");
            // Setting the carrier to "No change" leaves the missing plugin file as the only
            // candidate for flashing.
            model.FirmwareItems[0].SelectedVersion = "No change";
            model.FirmwareItems[1].SelectedVersion = "custom";
            model.FirmwareItems[1].CustomPath = "/nonexistent/plugin.bit";

            var reported = Reports.During(() => UpdateAndWait(model));

            // The missing file is reported by component name and skipped without any
            // UpdateFirmware call, yet the overall status still reads as success.
            Assert.Contains("FPGA bit file not found for Plugin FPGA", reported);
            Assert.DoesNotContain(mDriver.Calls, call => call.StartsWith("UpdateFirmware"));
            Assert.Equal("Firmware update successful.", model.Status);
        }
    }
}
