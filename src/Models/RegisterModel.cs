/*
 * Lets a user browse a module's registers by group and name, view and edit a register's value as
 * hex text or through its bit fields, and read, write or lock it through the driver. The driver
 * answers with comma- or semicolon-separated text, which the list getters and UpdateRegisterFields
 * parse. Selecting a module, group or register name leads to UpdateRegisterFields, which rebuilds
 * the bit-field models and reloads size, type, value and lock mask. Value is the single stored
 * register value: DisplayValue and bit-field edits write through it, and it pushes the result back
 * into every bit field.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Windows;

    using Agilent.ModularInstruments.Common.Sfp;

    // Class that implements the GUI logic.
    public class RegisterModel : AbstractInstrModel
    {
        /// <summary>
        /// Fixed choices for the logging picker, listed in this order; the current level itself
        /// lives in the driver.
        /// </summary>
        private readonly List<LogLevel> mLoggingLevelItems = new List<LogLevel>()
             {   
                 LogLevel.All,     
                 LogLevel.Fatal,   
                 LogLevel.Severe,  
                 LogLevel.Error,   
                 LogLevel.Warning, 
                 LogLevel.Info,    
                 LogLevel.Debug,   
                 LogLevel.Fine,    
                 LogLevel.Finest,  
                 LogLevel.Off,     
             };

        /// <summary>
        /// Rebuilt in place by UpdateRegisterFields, so bound views keep the same collection; each
        /// item is subscribed to OnBitFieldChanged while it is listed.
        /// </summary>
        private readonly ObservableCollection<BitFieldModel> mBitFieldItems = new ObservableCollection<BitFieldModel>();
        
        private readonly IDriverWrapper mDriver;
        
        private readonly bool mIsMultiModule;
        
        private readonly List<ModuleModel> mModuleItems = new List<ModuleModel>();
        
        /// <summary>
        /// Hex text last shown for Value; it starts as 0x0 to match mValue's default of zero.
        /// </summary>
        private string mDisplayValue = "0x0";
        
        private string mLockMaskDisplayValue = "0x0";
        
        private string mRegisterGroupDescription;
        
        private string mRegisterNameDescription;
        
        private long mValue;

        private long mLockMaskValue;

        private ModuleModel mModule;

        private const string WILDCARD = "*";

        public RegisterModel(IDriverWrapper driver, bool multiModule)
        {
            this.mDriver = driver;
            this.mIsMultiModule = multiModule;
            // Starts on the same text the group list puts first, so the wildcard entry is
            // selected.
            this.mRegisterGroupDescription = WILDCARD + " (All Groups)";
            this.mRegisterNameDescription = string.Empty;
            // RegisterSize is set before any Value or LockMaskValue write, since both setters call
            // Contains on it.
            this.RegisterSize = "n/a";
            this.RegisterType = "n/a";

            foreach (string name in this.mDriver.ModuleNames)
            {
                this.mModuleItems.Add(new ModuleModel(name));
            }

            if (this.mModuleItems.Count > 0)
            {
                this.mModule = this.mModuleItems[0];
            }
        }

        public override bool OnAction(object action, object args)
        {
            if (action is ActionItemTags)
            {
                switch ((ActionItemTags)action)
                {
                    case ActionItemTags.ButtonReadRegister:
                        this.ReadRegister();
                        return true;

                    case ActionItemTags.ButtonLockRegister:
                        this.LockRegister();
                        return true;

                    case ActionItemTags.ButtonWriteRegister:
                        this.WriteRegister();
                        return true;

                    case ActionItemTags.ButtonRefresh:
                        this.RegisterRefresh();
                        return true;

                    case ActionItemTags.ButtonWriteLog:
                        this.WriteLog();
                        return true;

                    case ActionItemTags.ButtonDumpLatches:
                        this.DumpLatchValues();
                        return true;
                }
            }
            return false;
        }

        #region Logging

        public List<LogLevel> LoggingLevelItems
        {
            get
            {
                return this.mLoggingLevelItems;
            }
        }

        /// <summary>
        /// The level is stored in the driver; this model keeps no copy of it.
        /// </summary>
        public LogLevel LoggingLevel
        {
            get
            {
                return this.mDriver.LoggingLevel;
            }
            set
            {
                this.mDriver.LoggingLevel = value;
                this.OnPropertyChanged("LoggingLevel");
            }
        }

        #endregion Logging

        #region Module

        public Visibility ModuleVisibility
        {
            get
            {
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
                // The new module's groups, names and fields are refreshed; the stored group and
                // name text is kept and looked up again for the new model.
                this.mModule = value;
                this.OnPropertyChanged("Module");
                this.OnPropertyChanged("RegisterNameItems");
                this.UpdateRegisterNames();
                this.UpdateRegisterFields();
            }
        }

        public string Model
        {
            get
            {
                return this.mModule.Model;
            }
        }

        #endregion Module

        #region Register Group

        public List<string> RegisterGroupItems
        {
            get
            {
                // Group text is split on commas and semicolons and sorted, then the wildcard entry
                // is put at the front so sorting cannot move it. Example: 'TX;RX,CAL' gives ['*
                // (All Groups)', 'CAL', 'RX', 'TX'].
                var groups = this.mDriver.GetRegisterGroups(this.Model);
                char[] separators = { ',', ';' };
                var values = groups.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                var list = new List<string>(values);
                list.Sort();
                list.Insert(0, string.Format("{0} (All Groups)", WILDCARD));
                return list;
            }
        }

        public string RegisterGroupName
        {
            get
            {
                // Drops a trailing parenthesised label and the spaces before it, e.g. '* (All
                // Groups)' becomes '*'; text without one is returned as is.
                var regex = new Regex(@" *\(.*\)$");
                return regex.Replace(this.mRegisterGroupDescription, "");
            }
        }

        public string RegisterGroupDescription
        {
            get 
            {
                return this.mRegisterGroupDescription;
            }
            set 
            {
                // A new group changes which names exist, so the name list and the fields are
                // refreshed; the stored register name is kept.
                this.mRegisterGroupDescription = value;
                this.OnPropertyChanged("RegisterGroupDescription");
                this.UpdateRegisterNames();
            }
        }

        private void UpdateRegisterNames()
        {
            this.OnPropertyChanged("RegisterGroupItems");
            this.OnPropertyChanged("RegisterNameItems");
            this.UpdateRegisterFields();
        }

        #endregion Register Group

        #region Register Name

        public List<string> RegisterNameItems
        {
            get
            {
                // Names come as pairs of name and description, which are shown as 'name
                // (description)' and sorted by that text. Example: 'CTRL,Control;STAT,Status'
                // gives ['CTRL (Control)', 'STAT (Status)'].
                var names = this.mDriver.GetRegisterNames(this.Model, this.RegisterGroupName);
                char[] separators = { ',', ';' };
                var values = names.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                var list = new List<string>();
                for (int i = 0; i < values.Length; i += 2)
                {
                    list.Add(string.Format("{0} ({1})", values[i], values[i + 1]));
                }
                list.Sort();
                return list;
            }
        }

        public string RegisterName
        {
            get
            {
                var regex = new Regex(@" *\(.*\)$");
                // Recovers the bare register name from the shown text, e.g. 'CTRL (Control)' gives
                // 'CTRL'.
                return regex.Replace(this.mRegisterNameDescription, "");
            }
        }

        public string RegisterNameDescription
        {
            get
            {
                return this.mRegisterNameDescription;
            }
            set
            {
                this.mRegisterNameDescription = value;
                // No change is raised before the reload; UpdateRegisterFields raises
                // RegisterNameDescription at its end.
                this.UpdateRegisterFields();
            }
        }

        private void UpdateRegisterFields()
        {
            // Handlers are removed before clearing, so discarded bit fields can no longer write
            // into Value.
            foreach (var model in this.mBitFieldItems)
            {
                model.PropertyChanged -= OnBitFieldChanged;
            }
            this.mBitFieldItems.Clear();

            // Empty, '0' and '0x' are treated as no register: size and type fall back to n/a and
            // no driver call is made.
            if (string.IsNullOrEmpty(this.mRegisterNameDescription) ||
                this.mRegisterNameDescription == "0" ||
                this.mRegisterNameDescription == "0x")
            {
                this.RegisterSize = "n/a";
                this.RegisterType = "n/a";
            }
            else
            {
                try
                {
                    // Definition text starts with size and type, followed by triples of a field
                    // name and two integers; each triple becomes a BitFieldModel. Example:
                    // '32,RW,EN,0,1,MODE,1,3' gives size '32', type 'RW' and two fields.
                    var fields = this.mDriver.GetRegisterDefinition(this.Model, this.RegisterGroupName, this.RegisterName);
                    char[] separators = { ',', ';' };
                    var values = fields.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    this.RegisterSize = values[0];
                    this.RegisterType = values[1];
                    for (int i = 2; i < values.Length; i += 3)
                    {
                        var model = new BitFieldModel(this.RegisterName, values[i], int.Parse(values[i + 1]), int.Parse(values[i + 2]));
                        model.PropertyChanged += OnBitFieldChanged;
                        this.mBitFieldItems.Add(model);
                    }
                }
                catch (Exception)
                {
                    // A failed lookup leaves size and type at n/a; any fields added before the
                    // failure stay listed.
                    this.RegisterSize = "n/a";
                    this.RegisterType = "n/a";
                }

                try
                {
                    // Value and lock mask are read only when a size is known; setting Value here
                    // also refreshes every new bit field.
                    if (this.RegisterSize != "n/a")
                    {
                        this.Value = this.mDriver.ReadRegister(this.Model, this.RegisterGroupName, this.RegisterName);
                        this.LockMaskValue = this.mDriver.ReadRegisterLockMask(this.Model, this.RegisterGroupName, this.RegisterName);
                    }
                    else
                    {
                        // Without a definition the mask is reset to zero, while Value keeps its
                        // earlier contents.
                        this.LockMaskValue = 0;
                    }
                }
                catch (Exception error)
                {
                    // Read failures are reported, and the notifications below still run.
                    ErrorReporter.ReportError(error);
                }
            }

            // All dependent properties are raised last, once the fields, size and type are
            // settled.
            this.OnPropertyChanged("RegisterNameDescription");
            this.OnPropertyChanged("RegisterSize");
            this.OnPropertyChanged("RegisterType");
            this.OnPropertyChanged("BitFieldItems");
            this.OnPropertyChanged("IsRegisterWritable");
        }

        #endregion Register Name

        #region Register Fields

        /// <summary>
        /// Driver text such as '32', or n/a when unknown; any text containing 32 limits Value and
        /// the lock mask to 32 bits.
        /// </summary>
        public string RegisterSize
        {
            get;
            set;
        }

        public string RegisterType
        {
            get;
            set;
        }

        public bool IsRegisterWritable
        {
            get
            {
                // Only the type text RO, in any case, makes a register read-only; n/a counts as
                // writable.
                return !"RO".Equals(RegisterType, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public long Value
        {
            get
            {
                return this.mValue;
            }
            set
            {
                this.mValue = value;
                // Register sizes containing 32 keep only the low 32 bits, e.g. -1 becomes
                // 0xffffffff.
                if (this.RegisterSize.Contains("32"))
                {
                    this.mValue &= 0xFFFFFFFF;
                }

                foreach (var model in this.mBitFieldItems)
                {
                    model.Refresh(value);
                }

                // DisplayValue is raised only when the formatted text differs from what is shown,
                // so setting the same value again raises nothing.
                string s = string.Format("0x{0:x}", this.mValue);
                if (s != this.mDisplayValue)
                {
                    this.mDisplayValue = s;
                    this.OnPropertyChanged("DisplayValue");
                }
            }
        }

        public long LockMaskValue
        {
            get
            {
                return this.mLockMaskValue;
            }
            set 
            {
                this.mLockMaskValue = value;
                if (this.RegisterSize.Contains("32"))
                {
                    this.mLockMaskValue &= 0xFFFFFFFF;
                }

                string s = string.Format("0x{0:x}", this.mLockMaskValue);
                if (s != this.mLockMaskDisplayValue)
                {
                    this.mLockMaskDisplayValue = s;
                    this.OnPropertyChanged("LockMaskDisplayValue");
                }
            }
        }

        public string LockMaskDisplayValue
        {
            get 
            {
                return this.mLockMaskDisplayValue;
            }
            set 
            {
                // A leading 0x in either case is stripped before the rest is parsed as hex.
                var text = value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase) ? value.Substring(2) : value;
                try
                {
                    var mask = long.Parse(text, NumberStyles.HexNumber);
                    this.LockMaskValue = mask;
                    // The typed text is kept as entered, e.g. "0X00FF" stays rather than becoming
                    // "0xff", unless the mask was cut to 32 bits; then the cut mask is shown.
                    if (this.LockMaskValue == mask)
                    {
                        this.mLockMaskDisplayValue = value;
                    }
                }
                catch (Exception)
                {
                    // Text that is not hex is replaced by the current mask's hex form.
                    this.mLockMaskDisplayValue = string.Format("0x{0:x}", this.LockMaskValue);
                }
                this.OnPropertyChanged("LockMaskDisplayValue");
            }
        }

        public string DisplayValue
        {
            get
            {
                return this.mDisplayValue;
            }
            set
            {
                // Uses the same hex parsing as the lock mask, an optional 0x prefix followed by
                // hex digits; e.g. '0X1F' sets Value to 31.
                var text = value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase) ? value.Substring(2) : value;
                try
                {
                    var typed = long.Parse(text, NumberStyles.HexNumber);
                    this.Value = typed;
                    // A value cut to 32 bits shows as the cut value, not as the typed text.
                    if (this.Value == typed)
                    {
                        this.mDisplayValue = value;
                    }
                }
                catch (Exception)
                {
                    // Unparsable text is dropped, and the current Value's hex form is shown again.
                    this.mDisplayValue = string.Format("0x{0:x}", this.Value);
                }

                // Bit fields are refreshed here as well, with Value as it stands after any cut to
                // 32 bits.
                foreach (var model in this.mBitFieldItems)
                {
                    model.Refresh(this.Value);
                }

                this.OnPropertyChanged("DisplayValue");
            }
        }

        public ObservableCollection<BitFieldModel> BitFieldItems
        {
            get
            {
                return this.mBitFieldItems;
            }
        }

        /// <summary>
        /// Merges an edited bit field into Value. The mask covers Size bits starting at StartBit,
        /// and Value is written only when the field's bits differ, so a field that already matches
        /// causes no write. Example: Size 4, StartBit 8 and field value 5 give mask 0xF00 and write
        /// 0x500 into bits 8 to 11. A field of 64 bits or more replaces Value whole.
        /// </summary>
        private void OnBitFieldChanged(object sender, EventArgs args)
        {
            var model = sender as BitFieldModel;
            if (model != null)
            {
                if (model.Size < 64)
                {
                    long mask = ((1L << model.Size) - 1) << model.StartBit;
                    long updatedValue = (model.Value << model.StartBit) & mask;
                    long currValue = this.Value & mask;
                    if (updatedValue != currValue)
                    {
                        this.Value = (this.Value & ~mask) | updatedValue;
                    }
                }
                else
                {
                    this.Value = model.Value;
                }
            }
        }

        #endregion Register Fields

        #region Actions

        /// <summary>
        /// Sent to the driver before every register write.
        /// </summary>
        public bool ForceWrite
        {
            get;
            set;
        }

        private void ReadRegister()
        {
            try
            {
                // Reading goes through Value, so the hex text and bit fields update too.
                this.Value = this.mDriver.ReadRegister(this.Model, this.RegisterGroupName, this.RegisterName);
            }
            catch (Exception error)
            {
                ErrorReporter.ReportError(error);
            }
        }

        private void LockRegister()
        {
            try
            {
                // Writes the mask currently held in LockMaskValue.
                this.mDriver.WriteRegisterLockMask(this.Model, this.RegisterGroupName, this.RegisterName, this.LockMaskValue);
            }
            catch (Exception error)
            {
                ErrorReporter.ReportError(error);
            }
        }

        private void WriteRegister()
        {
            try
            {
                // The force flag is sent first, so the following write uses the current setting.
                this.mDriver.SetForceWriteRegister(this.Model, this.ForceWrite);
                this.mDriver.WriteRegister(this.Model, this.RegisterGroupName, this.RegisterName, this.Value);
            }
            catch (Exception error)
            {
                ErrorReporter.ReportError(error);
            }
        }

        private void RegisterRefresh()
        {
            try
            {
                // Only the driver is told; no property here is re-read afterwards.
                this.mDriver.RegisterRefresh(this.Model);
            }
            catch (Exception error)
            {
                ErrorReporter.ReportError(error);
            }
        }

        private void WriteLog()
        {
            try
            {
                // IsBusy brackets the log print and is cleared even if the print fails.
                this.IsBusy = true;
                this.mDriver.LoggingPrint("CompassRegisterLog");
            }
            catch (Exception error)
            {
                ErrorReporter.ReportError(error);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        private void DumpLatchValues()
        {
            this.mDriver.DumpLatchValues("LatchDump");
        }

        #endregion Actions
    }
}
