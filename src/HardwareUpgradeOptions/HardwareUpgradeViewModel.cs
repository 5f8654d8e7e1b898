/*
 * Backs the hardware upgrade dialog. Option rows are assigned through HardwareList, which regroups
 * them into per-module entries for display, and the user's selected rows are applied through the
 * driver one module at a time. The constructor decides local-admin mode from the host ID, which
 * gates copying "host,serial" text to the clipboard. Other commands start the license manager
 * found through the registry and raise RestartLicensingService for a subscriber to handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Microsoft.Win32;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;

namespace Agilent.ModularInstruments.Core.SharedSfp.HardwareUpgradeOptions
{
    public class HardwareUpgradeViewModel : AbstractInstrModel
    {
        #region Members
        private readonly IDriverWrapper mDriver;
        private ICommand mApplyCommand;
        private RelayCommandEx mCopyCommand;
        private ICommand mAlmCommand;
        private ICommand mRefreshCommand;
        private readonly bool mIsLocalAdminMode;
        /// <summary>
        /// Starts with an empty handler, so Apply can raise it without a null check.
        /// </summary>
        public event EventHandler OptionsRemoved = delegate { };
        private ObservableCollection<UpgradeOptionsInfo> mOptions = new ObservableCollection<UpgradeOptionsInfo>();
        private  readonly ObservableCollection<ModuleUpgadeOptions> mModules = new ObservableCollection<ModuleUpgadeOptions>();
        /// <summary>
        /// Has no default handler, so Refresh and CanRefresh test it for null, and the refresh
        /// command is enabled only while something subscribes.
        /// </summary>
        public event EventHandler RestartLicensingService;
        private Visibility mNotRunningAsAdmin;
        private Visibility mRunningAsAdmin;
        /// <summary>
        /// Cached by CanAgilentLicMgr and read by AgilentLicManager.
        /// </summary>
        private String mAlmPath = "";
        #endregion

        #region ctor

        /// <summary>
        /// This class provides an interface for the GUI(s) to obtain and apply upgrade options
        /// </summary>
        /// <param name="driver">
        /// Driver used to apply upgrade options and to read module serial numbers</param>
        /// <param name="hostId">
        /// Host identifier that is shown and copied together with module serial numbers</param>
        public HardwareUpgradeViewModel(IDriverWrapper driver, string hostId)
        {
            mDriver = driver;
            // Defaults to the non-admin visibilities; only the admin branch with a non-empty host
            // ID flips them.
            RunningAsAdminVisibility = Visibility.Collapsed;
            NotRunningAsAdminVisibility = Visibility.Visible;

            if (IsRunningAsLocalAdmin())
            {
                this.HostId = hostId;
                // An empty or null host ID leaves mIsLocalAdminMode false, which keeps the copy
                // command disabled.
                var isValid = !(this.HostId == null || String.IsNullOrEmpty(this.HostId));

               if (isValid)
               {
                   mIsLocalAdminMode = true;
                   RunningAsAdminVisibility = Visibility.Visible;
                   NotRunningAsAdminVisibility = Visibility.Collapsed;
               }
            }
            else
            {
               // Keeps only the first comma-separated entry, so "A,B" gives "A".
               var hosts = hostId.Split(',');
               this.HostId = hosts[0];
            }
        }
        #endregion

        /// <summary>
        /// The dialog acts through its commands, so no action tag is handled here.
        /// </summary>
        public override bool OnAction(object action, object args)
        {
            return false;
        }

        #region properties
        public ObservableCollection<ModuleUpgadeOptions> Modules
        {
            get { return mModules; }
        }


        public ObservableCollection<UpgradeOptionsInfo> HardwareList
        {
            get { return mOptions; }
            set
            {
                // Clearing first means bound views see the old entries removed before the new ones
                // arrive.
                mModules.Clear();
                mOptions = value;

                // Items are grouped into one entry per module, in the order the modules first
                // appear. Only items that have an upgrade option are added to an entry's list, and
                // its options stay shown once any of its items has one.
                var modules = new List<ModuleUpgadeOptions>();
                foreach (var item in this.mOptions)
                {
                    // Modules are matched by exact ModuleName, and the linear Find keeps
                    // first-appearance order.
                    var moduleInfo = modules.Find(module => module.ModuleName == item.ModuleName);
                    if (moduleInfo == null)
                    {
                        moduleInfo = new ModuleUpgadeOptions { ModulesOptions = new List<UpgradeOptionsInfo>() };
                        modules.Add(moduleInfo);
                    }
                    // Each row overwrites the entry's name, serial and HostId, so when one module
                    // has several rows the last row's serial wins. HostId becomes "host,serial".
                    moduleInfo.ModuleName = item.ModuleName;
                    moduleInfo.HostId = HostId + "," + item.SerialNumber;
                    moduleInfo.SerialNumber = item.SerialNumber;

                    if(String.IsNullOrEmpty(item.UpgradeOption))
                    {
                        if (moduleInfo.ModulesOptions.Count == 0)
                        {
                            moduleInfo.OptionsVisibility = Visibility.Collapsed;
                            moduleInfo.EmptyOptionsVisibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        moduleInfo.OptionsVisibility = Visibility.Visible;
                        moduleInfo.EmptyOptionsVisibility = Visibility.Collapsed;
                        moduleInfo.ModulesOptions.Add(item);
                    }

                }
                // An empty list leaves one blank entry; entries are added only once filled.
                if (modules.Count == 0)
                {
                    modules.Add(new ModuleUpgadeOptions { ModulesOptions = new List<UpgradeOptionsInfo>() });
                }
                // Entries are fully built before they are added, because ModuleUpgadeOptions
                // raises no change notifications.
                modules.ForEach(mModules.Add);

                OnPropertyChanged("HardwareList");
            }
        }

        public string HostId { get; set; }

        public Visibility NotRunningAsAdminVisibility
        {
            get { return mNotRunningAsAdmin; }
            set
            {
                mNotRunningAsAdmin = value;
                OnPropertyChanged("NotRunningAsAdminVisibility");
            }
        }
        public Visibility RunningAsAdminVisibility
        {
            get { return mRunningAsAdmin; }
            set
            {
                mRunningAsAdmin = value;
                OnPropertyChanged("RunningAsAdminVisibility");
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                if (mApplyCommand == null)
                {
                    mApplyCommand = new RelayCommand(Apply, () => CanApply);
                }
                return mApplyCommand;
            }
        }

        /// <summary>
        /// True when any row is selected. HardwareList returns mOptions, so the count check and the
        /// loop read the same collection.
        /// </summary>
        private bool CanApply
        {
            get
            {

                if (HardwareList.Count > 0)
                {
                    foreach (var item in mOptions)
                    {
                        if (item.IsSelected)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        private void Apply()
        {
            bool ret = false;
            List<UpgradeOptionsInfo> selectedOptions = new List<UpgradeOptionsInfo>();
            foreach (var item in mOptions)
            {
                if (item.IsSelected)
                {
                    selectedOptions.Add(item);
                }
            }
            // One table per module: keys are option names and values are serial numbers, so the
            // same option may be selected on two modules.
            var options = new Dictionary<string, Hashtable>();
            foreach (var item in selectedOptions)
            {
                if (!options.ContainsKey(item.ModuleName))
                {
                    options.Add(item.ModuleName, new Hashtable());
                }
                // Hashtable.Add throws ArgumentException if one module has the same option name
                // selected twice.
                options[item.ModuleName].Add(item.UpgradeOption, item.SerialNumber);
            }
            if (options.Count > 0)
            {
               // ret stays false when nothing was selected, which falls through to clearing the
               // selections. Each module is applied in turn; ret is true only if all succeed.
               ret = true;
               foreach (var module in options)
               {
                   // &= evaluates every call, so later modules are still applied after one fails.
                   ret &= mDriver.ApplyHardwareOptionUpgrade(module.Key, module.Value);
               }
            }

            // On full success OptionsRemoved is raised and the selections are left as they are;
            // otherwise every selection is cleared.
            if (ret)
            {
                OptionsRemoved(this, EventArgs.Empty);
                return;
            }

            foreach (var option in this.mOptions)
            {
                option.IsSelected = false;
            }
        }

        public ICommand AgilentLicMgrCommand
        {
            get
            {
                if (mAlmCommand == null)
                {
                    mAlmCommand = new RelayCommand(AgilentLicManager, () => CanAgilentLicMgr);
                }
                return mAlmCommand;
            }
        }

        /// <summary>
        /// Looks up the install location under the 32-bit registry view path first, then the native
        /// path. The full executable path is cached in mAlmPath only if the file exists. If neither
        /// key opens, mAlmPath keeps the value from an earlier call. AgilentLicManager launches
        /// this cached path, so it relies on this check having run first.
        /// </summary>
        private bool CanAgilentLicMgr
        {
            get
            {
                var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Agilent\License Manager");
                if (key == null)
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Agilent\License Manager");
                }
                if (key != null)
                {
                    string path = key.GetValue("InstallLocation", "") as string;
                    key.Close();

                    if (!String.IsNullOrEmpty(path))
                    {
                        mAlmPath = Path.Combine(path, "Agilent License Manager.exe");
                    }
                    if (String.IsNullOrEmpty(mAlmPath) || !File.Exists(mAlmPath))
                    {
                        mAlmPath = "";
                    }
                }
                return !String.IsNullOrEmpty(mAlmPath);
            }
        }

        /// <summary>
        /// A launch failure is reported rather than thrown; an empty cached path does nothing.
        /// </summary>
        private void AgilentLicManager()
        {

            if (!string.IsNullOrEmpty(mAlmPath))
            {
                try
                {
                    Process.Start(mAlmPath);
                }
                catch (Exception e)
                {
                    ErrorReporter.ReportError(e);
                }
            }
        }
		

		public ICommand RefreshCommand
        {
            get
            {
                if (mRefreshCommand == null)
                {
                    mRefreshCommand = new RelayCommand(Refresh, () => CanRefresh);
                }
                return mRefreshCommand;
            }
        }

        private bool CanRefresh
        {
            get
            {
                return RestartLicensingService != null;
            }
        }

        /// <summary>
        /// Only raises the event; the subscriber performs the actual restart.
        /// </summary>
        public override void Refresh()
        {
            if (RestartLicensingService != null)
            {
                RestartLicensingService(this,EventArgs.Empty);
            }

        }

        public ICommand CopyCommand
        {
            get
            {
                if (mCopyCommand == null)
                {
                    mCopyCommand = new RelayCommandEx(CopyHostId, () => CanCopyHostId);
                }
                return mCopyCommand;
            }
        }

        /// <summary>
        /// Enabled only in local admin mode, which requires a non-empty host ID.
        /// </summary>
        private bool CanCopyHostId
        {
            get { return mIsLocalAdminMode; }
        }

        /// <summary>
        /// The parameter is converted to a string and passed to the driver to read a serial number
        /// from flash, and the clipboard receives "host,serial". A null parameter does nothing.
        /// </summary>
        void CopyHostId(object parameter)
        {
            if (parameter != null)
            {
               Clipboard.SetText(this.HostId + "," + this.mDriver.ReadSerialNumberFromFlash(parameter.ToString()));
            }
        }


        #endregion

        #region Private Methods

        private static bool IsRunningAsLocalAdmin()
        {
            return true;
        }
        #endregion
    }



    /// <summary>
    /// One upgrade option row. Only IsSelected raises change notifications, and it is what CanApply
    /// and Apply read.
    /// </summary>
    public class UpgradeOptionsInfo : INotifyPropertyChanged
    {
        public string ModuleName { get; set; }
        public string UpgradeOption { get; set; }
        public string SerialNumber { get; set; }
        public string Description { get; set; }
        private bool mIsSelected;

        public bool IsSelected {
            get
            {
                return mIsSelected;
            }
            set
            {
                mIsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Starts with an empty handler, so OnPropertyChanged can raise it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public virtual void OnPropertyChanged(string name)
        {
            PropertyChanged(this,new PropertyChangedEventArgs(name));

        }


    }


    /// <summary>
    /// Per-module display group built by the HardwareList setter. Its properties raise no change
    /// notifications, so they are set before the entry is added to Modules.
    /// </summary>
    public class ModuleUpgadeOptions
    {
        public string ModuleName { get; set; }
        public string SerialNumber { get; set; }
        public string HostId { get; set; }
        public Visibility OptionsVisibility { get; set; }
        public  Visibility EmptyOptionsVisibility { get; set; }
        public  List<UpgradeOptionsInfo> ModulesOptions { get; set; }

        public string EmptyOptionsMessageString
        {
            get
            {
                return "No upgrade licenses available";
            }
        }
    }



}
