/*
 * Exercises the file-system model against the in-memory TestDriver. Each test sets the driver's
 * catalog string or failure flag, drives the model through its properties or OnAction with a
 * button tag, and then checks what the model exposes and which calls the driver logged. xUnit
 * constructs the class again for every fact, so each test gets a fresh driver and model.
 */
using System.Linq;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class FileSystemModelTests
    {
        private readonly TestDriver mDriver = new TestDriver("M9000A");
        private readonly FileSystemModel mModel;

        public FileSystemModelTests()
        {
            mModel = new FileSystemModel(mDriver, false);
        }

        [Fact]
        public void TheCatalogIsParsedIntoFilesDroppingAPartialEntry()
        {
            // The third entry carries only a name and a size, so the expected list holds just the
            // two complete three-field entries.
            mDriver.Catalog = "a.bin,12,2026-01-01;b.bin,40,2026-02-01;c.bin,5";

            var files = mModel.FileSystemItems;

            Assert.Equal(new[] { "a.bin 12 2026-01-01", "b.bin 40 2026-02-01" }, files.Select(f => f.Name + " " + f.Size + " " + f.LastModified));
        }

        [Fact]
        public void RefreshRereadsTheCatalog()
        {
            string shown = null;
            // The handler captures the list at the moment the change notification fires, so the
            // test sees what the model published on refresh rather than a later reread.
            mModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "FileSystemItems") shown = string.Join(",", mModel.FileSystemItems.Select(f => f.Name));
            };
            mDriver.Catalog = "new.bin,1,today";

            Assert.True(mModel.OnAction(ActionItemTags.ButtonRefresh, null));

            Assert.Equal("new.bin", shown);
        }

        [Fact]
        public void DeleteRemovesTheSelectedFileAndReportsWhenNoneIsSelected()
        {
            // With no FileItem chosen, the model writes its report to standard error and must not
            // issue any delete call.
            Assert.Contains("No file selcted", Reports.During(() => mModel.OnAction(ActionItemTags.ButtonDeleteFile, null)));
            Assert.DoesNotContain(mDriver.Calls, call => call.StartsWith("FileSystemDelete"));

            // Index 1 is b.bin from the driver's default catalog, which the model has already read
            // by this point.
            mModel.FileItem = mModel.FileSystemItems[1];
            mModel.OnAction(ActionItemTags.ButtonDeleteFile, null);

            Assert.Contains("FileSystemDelete M9000A b.bin", mDriver.Calls);
        }

        [Fact]
        public void ApplyReachesTheDriverAndClearsBusyWhenItFails()
        {
            // With this set, FileSystemApply logs its call and then throws IOException.
            mDriver.ApplyFails = true;

            // The failed apply must make OnAction return false, and IsBusy must be cleared again
            // afterwards.
            Assert.False(mModel.OnAction(ActionItemTags.ButtonApply, null));

            Assert.Contains("FileSystemApply M9000A", mDriver.Calls);
            Assert.False(mModel.IsBusy);
        }
    }
}
