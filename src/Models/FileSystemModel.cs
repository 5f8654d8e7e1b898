/*
 * Presents a module's on-instrument file catalog for binding and turns button actions into driver
 * file operations. Every driver call is keyed by the selected module's Model. Changing Module, or
 * finishing a save, load or delete, raises FileSystemItems, whose getter queries and parses the
 * catalog again. FileItem holds the bound selection that save and delete act on, and IsBusy is set
 * around the catalog query and the apply call. Errors thrown by the action handlers are reported,
 * and the action then counts as unhandled.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    using Agilent.ModularInstruments.Common.Sfp;

    using Microsoft.Win32;

    public class FileSystemModel : AbstractInstrModel
    {
        /// <summary>
        /// Driver facade used by every operation; each call passes the selected module's Model.
        /// </summary>
        private readonly IDriverWrapper mDriver;

        /// <summary>
        /// Built once from the driver's module names in the order given; the first entry becomes
        /// the default selection.
        /// </summary>
        private readonly List<ModuleModel> mModuleItems = new List<ModuleModel>();

        private readonly bool mIsMultiModule;

        private ModuleModel mModule;

        public FileSystemModel(IDriverWrapper driver, bool multiModule)
        {
            this.mDriver = driver;
            this.mIsMultiModule = multiModule;

            foreach (string name in this.mDriver.ModuleNames)
            {
                this.mModuleItems.Add(new ModuleModel(name));
            }

            // With no module names nothing is selected, and Model needs a selected module before
            // it can be read.
            if (this.mModuleItems.Count > 0)
            {
                this.mModule = this.mModuleItems[0];
            }
        }

        public override bool OnAction(object action, object args)
        {
            try
            {
                if (action is ActionItemTags)
                {
                    switch ((ActionItemTags)action)
                    {
                        case ActionItemTags.ButtonPrintFile:
                            break;
                        case ActionItemTags.ButtonStart:
                            break;
                        case ActionItemTags.ButtonStop:
                            break;

                        // Raising FileSystemItems makes bound views read the getter again, and
                        // that read fetches a fresh catalog from the driver.
                        case ActionItemTags.ButtonRefresh:
                            this.OnPropertyChanged("FileSystemItems");
                            return true;

                        case ActionItemTags.ButtonSaveFile:
                            this.SaveFile();
                            return true;

                        case ActionItemTags.ButtonLoadFile:
                            this.LoadFile();
                            return true;

                        case ActionItemTags.ButtonDeleteFile:
                            this.DeleteFile();
                            return true;

                        case ActionItemTags.ButtonApply:
                            // IsBusy is cleared in finally, so a failing apply does not leave the
                            // model busy; the exception still reaches the outer catch and is
                            // reported.
                            try
                            {
                                this.IsBusy = true;
                                this.mDriver.FileSystemApply(this.Model);
                            }
                            finally
                            {
                                this.IsBusy = false;
                            }
                            return true;
                    }
                }
            }
            catch (Exception error)
            {
                // Any handler failure is reported here, and the action then returns false, the
                // same as an unknown tag.
                ErrorReporter.ReportError(error);
            }
            return false;
        }

        private void SaveFile()
        {
            // FileItem is the selected catalog entry; without one there is no module-side name to
            // save from.
            if (this.FileItem == null)
            {
                ErrorReporter.ReportError("Save: No file selected.");
                return;
            }

            var dlg = new SaveFileDialog
            {
                Filter = "All Files (*.*)|*.*",
            };

            if (dlg.ShowDialog() == true)
            {
                // Copies the selected entry, named as in the catalog, to the chosen local path;
                // the catalog is then re-read.
                mDriver.FileSystemSave(this.Model, this.FileItem.Name, dlg.FileName);
                this.OnPropertyChanged("FileSystemItems");
            }
        }

        private void LoadFile()
        {
            var dlg = new OpenFileDialog
            {
                Filter = "All Files (*.*)|*.*",
                CheckFileExists = true
            };

            if (dlg.ShowDialog() == true)
            {
                // The driver gets the full local path as source and only its file name as the name
                // on the module, e.g. dir\cal.bin is stored as cal.bin.
                var filename = System.IO.Path.GetFileName(dlg.FileName);
                mDriver.FileSystemLoad(this.Model, dlg.FileName, filename);
                this.OnPropertyChanged("FileSystemItems");
            }
        }

        private void DeleteFile()
        {
            if (this.FileItem == null)
            {
                ErrorReporter.ReportError("Delete: No file selcted.");
                return;
            }

            // Deletes by catalog name and then raises FileSystemItems so the removed entry drops
            // out of the list.
            mDriver.FileSystemDelete(this.Model, this.FileItem.Name);
            this.OnPropertyChanged("FileSystemItems");
        }

        public Visibility ModuleVisibility
        {
            get
            {
                // Single-module drivers hide the module picker, since their one entry is already
                // selected.
                if (!this.mIsMultiModule)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public List<ModuleModel> ModuleItems
        {
            get
            {
                return this.mModuleItems;
            }
        }

        public ModuleModel Module
        {
            get
            {
                return this.mModule;
            }
            set
            {
                try
                {
                    // A new module has a different catalog, so FileSystemItems is raised and read
                    // again for the new Model.
                    this.IsBusy = true;
                    this.mModule = value;
                    this.OnPropertyChanged("Module");
                    this.OnPropertyChanged("FileSystemItems");
                }
                finally
                {
                    this.IsBusy = false;
                }
            }
        }

        public string Model
        {
            get
            {
                return this.mModule.Model;
            }
        }

        public List<FileModel> FileSystemItems
        {
            get
            {
                // Catalog text is split on commas and semicolons alike, with empty pieces dropped,
                // then read in triples of text, integer and text. For example
                // 'a.bin,10,x;b.bin,20,y;' gives two FileModel items. If fetching or parsing
                // throws, the items parsed so far are returned.
                var items = new List<FileModel>();
                try
                {
                    this.IsBusy = true;
                    var files = mDriver.FileSystemGetCatalog(this.Model);
                    char[] separators = { ',', ';' };
                    var values = files.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < values.Length; i += 3)
                    {
                        var model = new FileModel(values[i], int.Parse(values[i + 1]), values[i + 2]);
                        items.Add(model);
                    }
                }
                catch { }
                finally
                {
                    this.IsBusy = false;
                }
                return items;
            }
        }

        /// <summary>
        /// Bound selection; null until the view picks an entry.
        /// </summary>
        public FileModel FileItem { get; set; }
    }
}
