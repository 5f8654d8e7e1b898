/*
 * Builds a list of firmware items from the driver's current and available catalogs, lets the user
 * pick a target version or a custom bit file for each item, and runs the update on a worker
 * thread. Update sets the busy and progress state, then PerformUpdate calls PerformCustomUpdate.
 * That method resets the driver, starts each selected item's update and polls it until it leaves
 * InProgress, scaling each item's percent into the overall Progress. Afterwards Status is set from
 * the highest returned status, and current versions are re-read before IsBusy is cleared.
 */
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Core.SharedSfp.Models;

namespace Agilent.ModularInstruments.Core.SharedSfp.FirmwareUpdate
{
    public partial class FirmwareUpdateViewModel : AbstractInstrModel
    {
        #region Constants
        /// <summary>
        /// One catalog entry shown in the list. In manual mode its AvailableVersions begin with
        /// NOT_AVAILABLE, and Selected marks it for PerformCustomUpdate.
        /// </summary>
        public class FirmwareItem : INotifyPropertyChanged
        {
            public const string NOT_AVAILABLE = "No change";
            public const string CUSTOM = "custom";

            private readonly List<string> mAvailableVersions;

            public FirmwareItem(string name, string current, string available, bool isAutomatic, bool isDiagnostic)
            {
                this.Name = name;
                this.CurrentVersion = current;
                this.Selected = false;
                this.IsAutomatic = isAutomatic;
                this.IsPlugin = name.Contains("Plugin");
                // Available versions arrive as one comma-separated string with empty pieces
                // dropped, so an empty or all-comma string gives no versions.
                string[] versions = available.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // With no versions the list holds only NOT_AVAILABLE, plus CUSTOM in diagnostic
                // mode. Assigning NOT_AVAILABLE through SelectedVersion leaves Selected false.
                if (versions.Length == 0)
                {
                    this.mAvailableVersions = new List<string>() { NOT_AVAILABLE };
                    SelectedVersion = NOT_AVAILABLE;
                    if (isDiagnostic)
                    {
                        this.mAvailableVersions.Insert(1, CUSTOM);
                    }
                    return;
                }

                mAvailableVersions = new List<string>(versions);
                // VersionCompare sorts newest first. For example, "1.2,1.10" becomes "1.10","1.2",
                // because the fields are parsed as hex and 0x10 is greater than 0x2.
                mAvailableVersions.Sort(new VersionCompare());
                string bestAvailable = mAvailableVersions.Count > 0 ? mAvailableVersions[0] : null;

                // Automatic mode offers at most one version, the newest, and preselects it. If
                // that version equals the current one, the list is emptied and SelectedVersion
                // stays null, so the item stays unselected.
                if (isAutomatic)
                {
                    if (bestAvailable == null || bestAvailable == CurrentVersion)
                    {
                        mAvailableVersions.Clear();
                    }
                    else
                    {
                        mAvailableVersions.Clear();
                        mAvailableVersions.Add(bestAvailable);
                        SelectedVersion = bestAvailable;
                        Selected = true;
                    }
                    return;
                }

                mAvailableVersions.Insert(0, NOT_AVAILABLE);

                // NOT_AVAILABLE sits at index 0 and, in diagnostic mode, CUSTOM at index 1, so
                // firstInstalledIndex always points at the newest real version.
                var firstInstalledIndex = 1;
                if (isDiagnostic)
                {
                    mAvailableVersions.Insert(1, CUSTOM);
                    firstInstalledIndex = 2;
                }

                // The newest version is preselected only when its string differs exactly from the
                // current one. With current "1.2" and available "1.2,1.10", the list is [No
                // change, 1.10, 1.2] with 1.10 selected; with current "1.10", No change is
                // selected.
                if (bestAvailable == null || bestAvailable == CurrentVersion || bestAvailable == NOT_AVAILABLE)
                    SelectedVersion = mAvailableVersions[0];
                else
                {
                    SelectedVersion = mAvailableVersions[firstInstalledIndex];
                    Selected = true;
                }
            }
            #region INotifyPropertyChanged Members
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The handler is copied to a local first, so a concurrent unsubscribe can't null it
            /// between the check and the call.
            /// </summary>
            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler handler = this.PropertyChanged;

                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion

            #region Properties
            /// <summary>
            /// A plain property that raises no change event. The SelectedVersion setter sets it,
            /// and CanUpdate, UpdatesCountMessage and PerformCustomUpdate read it.
            /// </summary>
            public bool Selected { get; set; }

            public string Name { get; private set; }

            public bool IsPlugin { get; private set; }

            bool mUseJTag;
            /// <summary>
            /// Takes effect only for plugin items, since PerformCustomUpdate picks the JTag option
            /// only when IsPlugin is also true.
            /// </summary>
            public bool UseJTag
            {
                get { return mUseJTag; }
                set { mUseJTag = value; }
            }

            string mCurrentVersion;
            public string CurrentVersion
            {
                get { return mCurrentVersion; }
                set
                {
                    this.mCurrentVersion = value;
                    OnPropertyChanged("CurrentVersion");
                }
            }

            public IEnumerable<string> AvailableVersions
            {
                get { return mAvailableVersions; }
            }

            string mSelectedVersion;
            public string SelectedVersion
            {
                get { return mSelectedVersion; }
                set
                {
                    this.mSelectedVersion = value;
                    // Any value other than NOT_AVAILABLE, including CUSTOM, marks the item for
                    // update. CustomPath and CustomVisibility are raised because both depend on
                    // IsCustom.
                    this.Selected = !FirmwareItem.NOT_AVAILABLE.Equals(value);
                    OnPropertyChanged("CustomPath");
                    OnPropertyChanged("CustomVisibility");
                }
            }

            public bool IsAvailable
            {
                // True only when the list offers more than one entry. An automatic item holding
                // just its newest version has a count of 1 and reports false.
                get { return !string.IsNullOrEmpty(SelectedVersion) && mAvailableVersions.Count > 1; }
            }

            public bool IsAutomatic { get; set; }

            /// <summary>
            /// CUSTOM is matched case-insensitively.
            /// </summary>
            public bool IsCustom { get { return FirmwareItem.CUSTOM.Equals(SelectedVersion, StringComparison.InvariantCultureIgnoreCase); } }

            public Visibility CustomVisibility
            {
                get
                {
                    return IsCustom ? Visibility.Visible : Visibility.Hidden;
                }
            }

            string mCustomPath;
            public string CustomPath
            {
                get
                {
                    // The stored path is kept when the user switches away from CUSTOM, but it
                    // reads as null until CUSTOM is selected again.
                    return IsCustom ? mCustomPath : null;
                }
                set
                {
                    this.mCustomPath = value;
                    OnPropertyChanged("CustomPath");
                }
            }
            #endregion
        }

        class VersionCompare : IComparer<string>
        {
            /// <summary>
            /// Orders versions descending by dot-separated hex fields: returning 1 when x's field
            /// is smaller puts larger versions first, so "1.A" against "1.9" (10 &gt; 9) returns
            /// -1. Only fields present in both strings are compared, so "1.2" and "1.2.5" compare
            /// equal. A field that fails to parse, or a null argument, ends in 0 through the empty
            /// catch.
            /// </summary>
            public int Compare(string x, string y)
            {
                try
                {
                    var xflds = x.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
                    var yflds = y.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
                    for (var i = 0; i < xflds.Length; i++)
                    {
                        var xvalue = Int32.Parse(xflds[i], System.Globalization.NumberStyles.HexNumber);
                        if (yflds.Length > i)
                        {
                            var yvalue = Int32.Parse(yflds[i], System.Globalization.NumberStyles.HexNumber);
                            if (xvalue < yvalue) return 1;
                            if (xvalue > yvalue) return -1;
                        }
                    }
                }
                catch { }
                return 0;
            }
        }
        #endregion

        #region Members
        private readonly IDriverWrapper mDriver;

        private readonly ObservableCollection<FirmwareItem> mFirmwareCatalog =
            new ObservableCollection<FirmwareItem>();

        /// <summary>
        /// Set to false in the constructor, so the list stays editable and IsInProgress toggles
        /// IsUpdateListEnabled.
        /// </summary>
        private readonly bool mIsAutomatic;

        private bool mIsUpdateListEnabled;

        private bool mIsUpdateEnabled = true;
        private ICommand mUpdateCommand;
        
        #endregion

        #region Constructor
        public FirmwareUpdateViewModel(IDriverWrapper driver, Dispatcher dispatcher)
        {
            mDriver = driver;
            Dispatcher = dispatcher;
            mIsAutomatic = false; 
            IsUpdateListEnabled = !mIsAutomatic;
            // The driver's catalogs are read during construction, so the list is filled before the
            // view binds to it.
            BuildFirmwareCatalog(mIsAutomatic, driver.IsDiagnosticGuiEnabled);
        }
        #endregion

        #region Properties

        public ObservableCollection<FirmwareItem> FirmwareItems
        {
            get { return mFirmwareCatalog; }
        }

        public ICommand UpdateCommand
        {
            get
            {
                if (mUpdateCommand == null)
                {
                    // Created once on first access, with CanUpdate passed as the can-execute
                    // check.
                    mUpdateCommand = new RelayCommand(Update,
                                                      () => CanUpdate);
                }
                return mUpdateCommand;
            }
        }

        public bool IsUpdateListEnabled
        {
            get { return mIsUpdateListEnabled; }
            private set
            {
                mIsUpdateListEnabled = value;
                OnPropertyChanged("IsUpdateListEnabled");
            }
        }

        private int mProgress;
        public int Progress
        {
            get { return mProgress; }
            private set
            {
                mProgress = value;
                OnPropertyChanged("Progress");
                // Each progress value also rewrites the status text; 37 gives "Firmware Update:
                // 37% complete".
                ProgressStatusText = String.Format(@"Firmware Update: {0}% complete", value);
            }

        }

        public bool IsUpdateEnabled
        {
            get { return mIsUpdateEnabled; }
            private set
            {
                mIsUpdateEnabled = value;
                OnPropertyChanged("IsUpdateEnabled");
            }
        }

        private bool mIsInProgress;
        public bool IsInProgress
        {
            get { return mIsInProgress; }
            private set
            {
                mIsInProgress = value;
                // Update stays disabled for the whole run, and in manual mode the list is locked
                // too. ProgressVisibility is raised because it derives from this flag.
                IsUpdateEnabled = !value;
                OnPropertyChanged("IsInProgress");
                OnPropertyChanged("ProgressVisibility");

                if (!mIsAutomatic)
                {
                    IsUpdateListEnabled = !value;
                }
            }
        }

        public Visibility ProgressVisibility
        {
            get { return IsInProgress ? Visibility.Visible : Visibility.Hidden; }
        }

        private string mProgressStatusText;
        public string ProgressStatusText
        {
            get { return mProgressStatusText; }
            private set
            {
                mProgressStatusText = value;
                OnPropertyChanged("ProgressStatusText");
            }
        }


        private string mStatus;
        public string Status
        {
            get { return mStatus; }
            private set
            {
                mStatus = value;
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusVisibility");
            }
        }

        public Visibility StatusVisibility
        {
            // Visible only while Status is non-empty; Update clears Status so the previous message
            // hides when a run starts.
            get { return !string.IsNullOrEmpty(mStatus) ? Visibility.Visible : Visibility.Hidden; }
        }

        public string UpdatesCountMessage
        {
            get
            {
                // Counts the items with Selected set; an empty catalog reports 0.
                int len = 0;
                if (FirmwareItems.Count > 0)
                {
                    foreach (var item in FirmwareItems)
                    {
                        if (item.Selected)
                            len++;
                    }
                }
                 return string.Format("Total Selected: {0} update(s) ", len);
            }
        }

		#endregion

        #region Public Methods
        /// <summary>
        /// The dialog acts through its commands, so no action tag is handled here.
        /// </summary>
        public override bool OnAction(object action, object args)
        {
            return false;
        }

        /// <summary>
        /// Opens a file dialog for the first item whose name matches case-insensitively, starting
        /// from its current custom path. Only a confirmed choice replaces CustomPath, and a name
        /// with no match does nothing. Dialog errors are reported rather than thrown.
        /// </summary>
        public void Browse(string name)
        {
            foreach (var item in mFirmwareCatalog)
            {
                if (item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        var dialog = new Microsoft.Win32.OpenFileDialog()
                        {
                            FileName = item.CustomPath,
                            DefaultExt = ".bit",
                            Filter = "All Files (*.*)|*.*|Bit File (.bit)|*.bit",
                            CheckFileExists = true
                        };

                        var result = dialog.ShowDialog();
                        if (result == true)
                            item.CustomPath = dialog.FileName;
                    }
                    catch (Exception e)
                    {
                        ErrorReporter.ReportError(e);
                    }
                    return;
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Creates one item for each key of the current catalog. A key missing from the available
        /// catalog gets an empty string and so offers only No change. If reading a catalog or
        /// building an item throws, the error is reported and the items already added stay in the
        /// list.
        /// </summary>
        private void BuildFirmwareCatalog(bool isAutomatic, bool isDiagnostic)
        {
            string current = string.Empty;
            string available = string.Empty;
            try
            {
                var currentCatalog = mDriver.CurrentFirmwareCatalog;
                var availableCatalog = mDriver.AvailableFirmwareCatalog;

                foreach (var key in currentCatalog.Keys)
                {
                    current = currentCatalog[key];
                    available = availableCatalog.ContainsKey(key) ? availableCatalog[key] : string.Empty;

                    mFirmwareCatalog.Add(new FirmwareItem(key, current, available, isAutomatic, isDiagnostic));
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError(ex);
            }
        }



        /// <summary>
        /// Raising UpdatesCountMessage here refreshes the count label whenever the command
        /// re-checks whether it can run, since Selected raises no change event of its own.
        /// </summary>
        bool CanUpdate
        {
            get {
                OnPropertyChanged("UpdatesCountMessage");
                if (FirmwareItems.Count > 0)
                {
                    foreach (var item in FirmwareItems) {
                        if (item.Selected)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Sets busy state on the caller's thread before the worker starts. IsBusy is what makes
        /// the view cancel closing until PerformUpdate's finally block clears it.
        /// </summary>
        void Update()
        {
            Progress = 0;
            IsInProgress = true;
            IsBusy = true;
            Status = string.Empty;

            // PerformUpdate runs on a new thread, so the property setters it triggers fire off the
            // UI thread.
            Thread t = new Thread(PerformUpdate);
            t.Start();
        }

        void PerformUpdate()
        {
            try
            {
                var reboot = mIsAutomatic ? PerformAutomaticUpdate() : PerformCustomUpdate();

                // The default case covers Complete and any other value.
                switch (reboot)
                {
                    case UpdateProgramStatus.Failed:
                        Status = "Firmware update failed, please retry or seek assistance before turning the system off";
                        break;
                    case UpdateProgramStatus.RestartRequired:
                        Status = "Firmware update successful.  Please restart the instrument.";
                        break;
                    case UpdateProgramStatus.PowerCycleRequired:
                        Status = @"Firmware update successful. Please shut down the computer, cycle power on the chassis (REQUIRED), and restart.";
                        break;
                    default:
                        Status = @"Firmware update successful.";
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception message becomes the visible status.
                Status = ex.Message;
                ErrorReporter.ReportError(ex);
            }
            finally
            {
                try
                {
                    // Versions are re-read whether or not the update succeeded, so CurrentVersion
                    // reflects the hardware. Errors here are swallowed so the busy flags below are
                    // always cleared.
                    var currentCatalog = mDriver.CurrentFirmwareCatalog;
                    foreach (var item in mFirmwareCatalog)
                    {
                        if (currentCatalog.ContainsKey(item.Name))
                            item.CurrentVersion = currentCatalog[item.Name];
                    }
                }
                catch { }

                IsInProgress = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Automatic mode only preselects the newest catalog versions, so the selected items are
        /// updated as in manual mode.
        /// </summary>
        private UpdateProgramStatus PerformAutomaticUpdate()
        {
            return PerformCustomUpdate();
        }

        private UpdateProgramStatus PerformCustomUpdate()
        {
            // items counts the selected entries so each one takes an equal share of the 100%
            // range; value holds the share already finished.
            var items =0;
            var ret = UpdateProgramStatus.Complete;
            var value = 0.0;
          

            foreach (var item in mFirmwareCatalog)
            {
                if (item.Selected)
                {
                    items++;
                }
            }


            mDriver.Reset();
            foreach (var item in mFirmwareCatalog)
            {
                if (item.Selected)
                {
                    var option = FpgaUpdateOptionEnum.Nothing;

                    // JTag is used only for plugin items with UseJTag set; every other item uses
                    // Nothing.
                    if (item.IsPlugin && item.UseJTag)
                    {
                        option = FpgaUpdateOptionEnum.JTag;
                    }

                    if (item.IsCustom)
                    {
                        // A custom item whose file is missing is reported and skipped without
                        // starting an update, and value is not advanced for it.
                        if (!File.Exists(item.CustomPath))
                        {
                            ErrorReporter.ReportError(string.Format("FPGA bit file not found for {0}", item.Name));
                            continue;
                        }

                        // Custom items pass the file path with false; catalog items pass the
                        // chosen version string with true.
                        mDriver.UpdateFirmware(item.Name, item.CustomPath, false, option);
                    }
                    else
                    {
                        mDriver.UpdateFirmware(item.Name, item.SelectedVersion, true, option);
                    }

                    UpdateProgramStatus status;

                    do
                    {
                        // Polls every 500 ms until the driver stops reporting InProgress.
                        Thread.Sleep(500);

                        int percent;
                        string msg;
                        status = mDriver.WaitForUpdateFirmwareComplete(item.Name, 0, out msg, out percent);

                        // Per-item percent is scaled into that item's share. With 4 selected items
                        // and the second at 50%, value is 25 and Progress = (int)(25 + 50/4.0) =
                        // 37.
                        Progress = (int) (value + (percent/(double) items));
                    } while (status == UpdateProgramStatus.InProgress);

                    // Reaching here means at least one item was selected, so items is never zero
                    // in this division.
                    value += (100.0/items);

                    // ret keeps whichever status compares greatest in UpdateProgramStatus order,
                    // starting from Complete, and PerformUpdate maps it to a message.
                    if (status > ret)
                    {
                        ret = status;
                    }
                }
            }

             mDriver.Reset();
            return ret;
        }
        #endregion
    }
}
