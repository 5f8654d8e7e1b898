/*
 * Reads and writes named service flags through the driver, either for one module or for the
 * instrument as a whole. When the driver reports more than one module, a pseudo entry named by
 * MULTI_MODULE_INSTRUMENT is placed first and selected by default. Choosing that entry routes the
 * get and set actions to the driver overloads that take no model. ServiceFlagName and
 * ServiceFlagValue are bound values that the actions read and fill.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    using Agilent.ModularInstruments.Common.Sfp;

    public class ServiceModel : AbstractInstrModel
    {
        private readonly IDriverWrapper mDriver;

        private readonly List<ModuleModel> mModuleItems = new List<ModuleModel>();
        
        private readonly bool mIsMultiModule;

        private ModuleModel mModule;

        private const string MULTI_MODULE_INSTRUMENT = "Multi-module Instrument";

        public ServiceModel(IDriverWrapper driver, bool multiModule)
        {
            this.mDriver = driver;
            this.mIsMultiModule = multiModule;

            var names = this.mDriver.ModuleNames;
            // Example: names A and B give the list [Multi-module Instrument, A, B]; a single name
            // gives just that module and no pseudo entry.
            if(names.Count > 1)
            {
                this.mModuleItems.Add(new ModuleModel(MULTI_MODULE_INSTRUMENT));
            }

            foreach (string name in names)
            {
                this.mModuleItems.Add(new ModuleModel(name));
            }

            // The first list entry becomes the default selection; whenever the pseudo entry
            // exists, that is the pseudo entry.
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
                    case ActionItemTags.ButtonGetServiceFlag:
                        // The pseudo entry's Model is its display text, so it is caught here
                        // before it could be passed to the driver as a module name.
                        if (IsMultiModuleInstrument(this.Model))
                        {
                            // The fetched text replaces ServiceFlagValue, which raises its change
                            // so the bound field shows it.
                            this.ServiceFlagValue = mDriver.GetServiceFlag(this.ServiceFlagName);
                        }
                        else
                        {
                            this.ServiceFlagValue = mDriver.GetServiceFlag(this.Model, this.ServiceFlagName);
                        }
                        return true;

                    // Writes whatever text ServiceFlagValue currently holds under ServiceFlagName.
                    case ActionItemTags.ButtonSetServiceFlag:
                        if (IsMultiModuleInstrument(this.Model))
                        {
                            mDriver.SetServiceFlag(this.ServiceFlagName, this.ServiceFlagValue);
                        }
                        else
                        {
                            mDriver.SetServiceFlag(this.Model, this.ServiceFlagName, this.ServiceFlagValue);
                        }
                        return true;
                }
            }
            return false;
        }

        public Visibility ModuleVisibility
        {
            get
            {
                // Single-module drivers hide the picker.
                if(!this.mIsMultiModule)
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
                this.mModule = value;
                this.OnPropertyChanged("Module");
            }
        }

        public string Model
        {
            get
            {
                return this.mModule.Model;
            }
        }

        private bool IsMultiModuleInstrument(string model)
        {
            // True only for text that compares equal to the pseudo entry's name.
            return model.CompareTo(MULTI_MODULE_INSTRUMENT) == 0;
        }

        /// <summary>
        /// Starting flag name shown in the view until the user types another.
        /// </summary>
        private string mServiceFlagName = "Test";
        public string ServiceFlagName
        {
            get
            {
                return this.mServiceFlagName;
            }
            set
            {
                this.mServiceFlagName = value;
                this.OnPropertyChanged("ServiceFlagName");
                // Raising ServiceFlagValue here makes bindings re-read the stored value; it is not
                // fetched again until the get action runs.
                this.OnPropertyChanged("ServiceFlagValue");
            }
        }

        private string mServiceFlagValue = String.Empty;
        public string ServiceFlagValue
        {
            get
            {
                return this.mServiceFlagValue;
            }
            set
            {
                this.mServiceFlagValue = value;
                this.OnPropertyChanged("ServiceFlagValue");
            }
        }
    }
}
