/*
 * Backs a trigger and event debug view for the modules of one driver. The selected module's model
 * string decides which triggers and events are listed, and the selected trigger name is resolved
 * to a driver trigger object whose settings the bound properties read and write. Changing the
 * module or trigger name reruns SetTriggerName and the Update helpers, which then raise change
 * notifications for the dependent properties so bound controls reread from the driver. A thread
 * started by the constructor refreshes enabled event rows every PollInterval milliseconds, using
 * mEventItems as a lock shared with the rebuild and clear actions; Exit stops it.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Windows;
    using Agilent.ModularInstruments.Common.Sfp;

    public class TriggerDebugModel : AbstractInstrModel
    {
        #region Private Members

        private const string TRIGGER_TYPE_NONE = "NONE";
        private const string TRIGGER_TYPE_UNKNOWN = "UNKNOWN";
        /// <summary>
        /// TriggerType values. Analog and CardToCard decide which option rows are shown
        /// (termination, drive, PXI line, threshold), and they are matched case-insensitively.
        /// </summary>
        private const string TRIGGER_TYPE_ANALOG = "Analog";
        private const string TRIGGER_TYPE_BACKPLANE = "CardToCard";

        private readonly IDriverWrapper mDriver;
        /// <summary>
        /// Only controls whether the module selector is shown.
        /// </summary>
        private readonly bool mIsMultiModule;
        private readonly List<ModuleModel> mModuleItems = new List<ModuleModel>();
        private ModuleModel mModule;
        private string mTriggerName = string.Empty;
        /// <summary>
        /// Driver trigger for mTriggerName on the current model, or null when no trigger is
        /// selected; each trigger property falls back to a fixed default while it is null.
        /// </summary>
        private IDriverTriggerWrapper mTrigger;
        /// <summary>
        /// Also serves as the lock object shared by the poll thread, OnAction and
        /// UpdateEventDetails, since the poll thread enumerates it while the UI side may clear or
        /// rebuild it.
        /// </summary>
        private readonly ObservableCollection<EventModel> mEventItems = new ObservableCollection<EventModel>();
        /// <summary>
        /// Subsets of the supported events whose enum names contain USER or TIMER; they feed the
        /// two event pickers.
        /// </summary>
        private readonly List<ModuleEvent> mUserEventItems = new List<ModuleEvent>();
        private readonly List<ModuleEvent> mTimerEventItems = new List<ModuleEvent>();

        #endregion

        public TriggerDebugModel(IDriverWrapper driver, bool multiModule)
        {
            //
            // Save passed values.
            //
            mDriver = driver;
            mIsMultiModule = multiModule;
            //
            // Build item list.
            //
            foreach (var name in mDriver.ModuleNames)
            {
                mModuleItems.Add(new ModuleModel(name));
            }
            //
            // Make selection.
            //
            if (mModuleItems.Count > 0)
            {
                mModule = mModuleItems[0];
            }
            //
            // Prime controls.
            //
            UpdateEventDetails();
            // Events are built first, then triggers; both read Model from the module just
            // selected.
            UpdateTriggerDetails();
            //
            // Set polling for fresh data.
            //
            this.Delay = 0.001;

            // Delay is in seconds, since its limits run from 1 ns to 1000 s, so the 0.001 above is
            // a 1 ms timer delay. The poll settings are set before Start so the first wait already
            // uses 250 ms.
            this.PollInterval = 250;
            this.PollEnabled = true;
            this.mEventThread = new Thread(EventPoll) { Name = "EventPoll" };
            this.mEventThread.Start();
        }

        #region Public Handlers

        /// <summary>
        /// Returns true when the action is one of the three debug buttons handled here, and false
        /// otherwise so the caller can handle it.
        /// </summary>
        public override bool OnAction(object action, object args)
        {
            if (action is ActionItemTags)
            {
                switch ((ActionItemTags)action)
                {
                    case ActionItemTags.ButtonGenerateUserEvent:
                    {
                        // User events fire at once with zero delay, while the timer button below
                        // passes Delay.
                        mDriver.GenerateEvent(this.Model, this.UserEvent, 0.0);
                        return true;
                    }
                    case ActionItemTags.ButtonStartTimer:
                    {
                        mDriver.GenerateEvent(this.Model, this.TimerEvent, this.Delay);
                        return true;
                    }
                    case ActionItemTags.DebugClear:
                    {
                        // After every event is cleared on the driver, each row rereads its state
                        // so the list shows cleared values. The lock keeps the poll thread from
                        // enumerating the collection at the same time.
                        mDriver.ClearEvent(this.Model, ModuleEvent.All);
                        lock (mEventItems) foreach (var e in mEventItems) e.Refresh();
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Module Combo

        public Visibility ModuleVisibility
        {
            // Hidden rather than Collapsed, so the layout still reserves the selector's space.
            get { return mIsMultiModule ? Visibility.Visible : Visibility.Hidden; }
        }

        public List<ModuleModel> ModuleItems
        {
            get { return mModuleItems; }
        }

        public ModuleModel Module
        {
            get { return mModule; }
            set
            {
                // A new module means a different model, so both the event lists and the trigger
                // list are rebuilt for it.
                mModule = value;
                OnPropertyChanged("Module");
                this.UpdateEventDetails();
                this.UpdateTriggerDetails();
            }
        }

        public string Model
        {
            // The driver calls in this class are keyed by this model string of the selected
            // module.
            get { return mModule.Model; }
        }

        #endregion

        #region Trigger Name

        public List<string> TriggerNameItems
        {
            // Queried from the driver on every read, not cached.
            get { return mDriver.GetTriggerList(this.Model); }
        }

        public string TriggerName
        {
            get { return mTriggerName; }
            set
            {
                // SetTriggerName resolves the driver trigger. UpdateTriggerDetails then checks the
                // name against the model's list and raises the change notifications.
                this.SetTriggerName(value);
                this.UpdateTriggerDetails();
            }
        }

        public string TriggerType { get; private set; }

        #endregion

        #region Mode

        public List<TriggerMode> ModeItems
        {
            get { return new List<TriggerMode>() { TriggerMode.Pulsed, TriggerMode.Level }; }
        }

        public TriggerMode Mode
        {
            // Getters here and in the following regions return fixed defaults when no trigger is
            // selected, and setters do nothing then.
            get { return (mTrigger == null) ? TriggerMode.Pulsed : mTrigger.Mode; }

            set
            {
                if (mTrigger != null) mTrigger.Mode = value;
            }
        }

        public bool IsDurationEnabled
        {
            get { return true; }
        }

        public double DurationMinimum
        {
            get
            {
                // Without a trigger the duration range defaults to 0 to 1.
                if (mTrigger == null) return 0.0;
                double min, max;
                mTrigger.GetDurationLimits(out min, out max);
                return min;
            }
        }

        public double DurationMaximum
        {
            get
            {
                if (mTrigger == null) return 1.0;
                double min, max;
                mTrigger.GetDurationLimits(out min, out max);
                return max;
            }
        }

        public double Duration
        {
            get { return (mTrigger == null) ? 0.0 : mTrigger.Duration; }

            set
            {
                if (mTrigger != null) mTrigger.Duration = value;
            }
        }

        #endregion

        #region Enable

        public bool IsEnabled
        {
            get { return (mTrigger == null) ? false : mTrigger.Enabled; }

            set
            {
                if (mTrigger != null)
                {
                    try
                    {
                        mTrigger.Enabled = value;
                    }
                    catch (Exception e)
                    {
                        // A rejected enable is reported, not rethrown. The refresh that follows
                        // makes bound controls reread the driver, so a failed change shows the
                        // trigger's actual state.
                        ErrorReporter.ReportError(e);
                    }
                    this.UpdateTriggerDetails();
                }
            }
        }

        public bool IsInvert
        {
            get { return (mTrigger == null) ? false : mTrigger.Invert; }

            set
            {
                if (mTrigger != null) mTrigger.Invert = value;
            }
        }

        #endregion

        #region Polarity

        public List<TriggerPolarity> PolarityItems
        {
            get { return new List<TriggerPolarity>() { TriggerPolarity.Positive, TriggerPolarity.Negative }; }
        }

        public TriggerPolarity Polarity
        {
            get { return (mTrigger == null) ? TriggerPolarity.Positive : mTrigger.Polarity; }

            set
            {
                if (mTrigger != null) mTrigger.Polarity = value;
            }
        }

        #endregion

        #region Source

        public List<TriggerSource> SourceItems
        {
            get { return (mTrigger != null) ? mTrigger.GetSupportedSources() : new List<TriggerSource>(); }
        }

        public TriggerSource Source
        {
            get { return (mTrigger == null) ? TriggerSource.Off : mTrigger.Source; }

            set
            {
                if (mTrigger != null)
                {
                    mTrigger.Source = value;
                }
            }
        }

        #endregion

        #region Direction

        public List<TriggerDirection> DirectionItems
        {
            get { return new List<TriggerDirection>() { TriggerDirection.Input, TriggerDirection.Output }; }
        }

        public TriggerDirection Direction
        {
            get { return (mTrigger == null) ? TriggerDirection.Input : mTrigger.Direction; }

            set
            {
                if (mTrigger != null)
                {
                    mTrigger.Direction = value;
                }
            }
        }

        #endregion

        #region Termination (Analog)

        private bool IsTerminationSupported
        {
            // Termination applies only to triggers classified as Analog.
            get { return TRIGGER_TYPE_ANALOG.Equals(this.TriggerType, StringComparison.InvariantCultureIgnoreCase); }
        }

        public Visibility TerminationVisibility
        {
            get { return (IsTerminationSupported) ? Visibility.Visible : Visibility.Hidden; }
        }

        public List<TriggerTermination> TerminationItems
        {
            get { return new List<TriggerTermination>() { TriggerTermination.HighImpedance, TriggerTermination.LowImpedance }; }
        }

        public TriggerTermination Termination
        {
            get
            {
                // Reports HighImpedance for non-analog triggers whatever the driver holds, while
                // the setter still writes through to the trigger.
                return ((mTrigger == null) || !IsTerminationSupported) ? TriggerTermination.HighImpedance : mTrigger.InputTermination;
            }

            set
            {
                if (mTrigger != null)
                {
                    mTrigger.InputTermination = value;
                }
            }
        }

        #endregion

        #region Drive (PXI)

        private bool IsDriveSupported
        {
            get { return TRIGGER_TYPE_BACKPLANE.Equals(this.TriggerType, StringComparison.InvariantCultureIgnoreCase); }
        }

        public Visibility DriveVisibility
        {
            get { return (IsDriveSupported) ? Visibility.Visible : Visibility.Hidden; }
        }

        public bool IsDriveEnabled
        {
            // False unless the trigger is CardToCard and its driver flag is set.
            get { return (mTrigger == null) ? false : IsDriveSupported && mTrigger.OutputDriveEnabled; }

            set
            {
                if (mTrigger != null)
                {
                    mTrigger.OutputDriveEnabled = value;
                }
            }
        }

        #endregion

        #region Trigger Resource (IVI-C)

        private bool IsTrigResourceSupported
        {
            // Constant false, so the trigger resource row is never visible.
            get { return false; }
        }

        public Visibility TrigResourceVisibility
        {
            get { return (IsTrigResourceSupported) ? Visibility.Visible : Visibility.Hidden; }
        }

        public string TrigResourceBinding
        {
            // Empty string while no trigger is selected.
            get { return (mTrigger == null) ? "" : mTrigger.IntTrigger; }
        }

        #endregion

        #region PXI (PXI)

        private bool IsPxiSelectSupported
        {
            get { return TRIGGER_TYPE_BACKPLANE.Equals(this.TriggerType, StringComparison.InvariantCultureIgnoreCase); }
        }

        public Visibility PxiSelectVisibility
        {
            get { return (IsPxiSelectSupported) ? Visibility.Visible : Visibility.Hidden; }
        }

        public List<PxiTrigger> PxiSelectItems
        {
            get
            {
                // The eight PXI trigger lines offered, Trig0 to Trig7.
                return new List<PxiTrigger>(){
               PxiTrigger.Trig0,PxiTrigger.Trig1,PxiTrigger.Trig2,PxiTrigger.Trig3,PxiTrigger.Trig4,PxiTrigger.Trig5,PxiTrigger.Trig6,PxiTrigger.Trig7};
            }
        }

        public PxiTrigger PxiSelect
        {
            // Trig0 is reported for triggers that are not CardToCard.
            get { return (mTrigger == null || !IsPxiSelectSupported) ? PxiTrigger.Trig0 : mTrigger.PxiTrigger; }

            set
            {
                if (mTrigger != null) mTrigger.PxiTrigger = value;
            }
        }

        #endregion

        #region Threshold (Analog/PXI)

        private bool IsThresholdSupported
        {
            // Threshold applies to both Analog and CardToCard triggers.
            get { return TRIGGER_TYPE_ANALOG.Equals(this.TriggerType, StringComparison.InvariantCultureIgnoreCase) || TRIGGER_TYPE_BACKPLANE.Equals(this.TriggerType, StringComparison.InvariantCultureIgnoreCase); }
        }

        public Visibility ThresholdVisibility
        {
            get { return (IsThresholdSupported) ? Visibility.Visible : Visibility.Hidden; }
        }

        public double ThresholdMinimum
        {
            get
            {
                // With no trigger or an unsupported type, the range defaults to -3.5 to 3.5 and
                // the value to 0.
                if ((mTrigger == null) || !IsThresholdSupported) return -3.5;
                double min, max;
                mTrigger.GetThresholdLimits(out min, out max);
                return min;
            }
        }

        public double ThresholdMaximum
        {
            get
            {
                if ((mTrigger == null) || !IsThresholdSupported) return 3.5;
                double min, max;
                mTrigger.GetThresholdLimits(out min, out max);
                return max;
            }
        }

        public double Threshold
        {
            get { return ((mTrigger == null) || !IsThresholdSupported) ? 0.0 : mTrigger.Threshold; }

            set
            {
                if (mTrigger != null) mTrigger.Threshold = value;
            }
        }

        #endregion

        #region Event Debugging

        public ObservableCollection<EventModel> EventItems
        {
            get { return mEventItems; }
        }

        public bool IsUserEventEnabled
        {
            // The user-event controls are enabled only when the model supports at least one user
            // event.
            get { return this.UserEventItems.Count > 0; }
        }

        public List<ModuleEvent> UserEventItems
        {
            get { return mUserEventItems; }
        }

        public ModuleEvent UserEvent { get; set; }

        public bool IsTimerEventEnabled
        {
            get { return this.TimerEventItems.Count > 0; }
        }

        public List<ModuleEvent> TimerEventItems
        {
            get { return mTimerEventItems; }
        }
        public ModuleEvent TimerEvent { get; set; }

        #endregion

        #region Helpers

        private void SetTriggerName(string value)
        {
            //
            // Handle empty condition.
            //
            if (string.IsNullOrEmpty(value))
            {
                // A null or empty name clears the selection and sets type NONE, which hides every
                // type-specific row.
                mTrigger = null;
                mTriggerName = string.Empty;
                this.TriggerType = TRIGGER_TYPE_NONE;
                return;
            }
            //
            // Save locally.
            //
            mTrigger = mDriver.GetTrigger(this.Model, value);
            mTriggerName = value;
            //
            // Code to determine trigger type.
            //
            var type = mTrigger.Type.ToUpper();
            // A fresh trigger object is fetched from the driver on each call, even when the name
            // is unchanged. Classification uses substrings of the upper-cased driver type. For
            // example, CardToCard becomes CARDTOCARD and maps to the backplane value, and a type
            // containing ANALOG maps to Analog. Anything else is UNKNOWN, which shows none of the
            // termination, drive, PXI or threshold rows.
            if (type.Contains("ANALOG"))
            {
                this.TriggerType = TRIGGER_TYPE_ANALOG;
            }
            else if (type.Contains("CARDTOCARD"))
            {
                this.TriggerType = TRIGGER_TYPE_BACKPLANE;
            }
            else
            {
                //
                // Fallback.
                //
                this.TriggerType = TRIGGER_TYPE_UNKNOWN;
            }
        }

        private void UpdateTriggerDetails()
        {
            //
            // Refresh dependent controls.
            //
            OnPropertyChanged("TriggerNameItems");
            // Keeps the current name if the current model still offers it, and otherwise picks the
            // first offered name or none. For example, moving to a module listing A and B while X
            // was selected selects A.
            if (this.TriggerNameItems.Contains(this.TriggerName))
            {
                this.SetTriggerName(this.TriggerName);
            }
            else
            {
                this.SetTriggerName((this.TriggerNameItems.Count == 0) ? string.Empty : this.TriggerNameItems[0]);
            }
            //
            // Refresh all properties.
            //
            OnPropertyChanged("IsEnabled");
            OnPropertyChanged("TriggerName");
            OnPropertyChanged("ModeItems");
            OnPropertyChanged("Mode");
            OnPropertyChanged("IsDurationEnabled");
            OnPropertyChanged("DurationMinimum");
            OnPropertyChanged("DurationMaximum");
            OnPropertyChanged("Duration");
            OnPropertyChanged("IsInvert");
            OnPropertyChanged("EdgeItems");
            OnPropertyChanged("Polarity");
            OnPropertyChanged("SourceItems");
            OnPropertyChanged("Source");
            OnPropertyChanged("DirectionItems");
            OnPropertyChanged("Direction");
            OnPropertyChanged("TerminationVisibility");
            OnPropertyChanged("TerminationItems");
            OnPropertyChanged("Termination");
            OnPropertyChanged("PxiSelectVisibility");
            OnPropertyChanged("PxiSelectItems");
            OnPropertyChanged("PxiSelect");
            OnPropertyChanged("DriveVisibility");
            OnPropertyChanged("IsDriveEnabled");
            OnPropertyChanged("ThresholdVisibility");
            OnPropertyChanged("ThresholdMinimum");
            OnPropertyChanged("ThresholdMaximum");
            OnPropertyChanged("Threshold");
            OnPropertyChanged("TrigResourceVisibility");
            OnPropertyChanged("TrigResourceBinding");
        }

        private void UpdateEventDetails()
        {
            // Fetched outside the lock, so the poll thread is not held up during the driver call.
            var events = mDriver.GetSupportedEvents(this.Model);
            //
            // Build list.
            //
            lock (mEventItems)
            {
                // The rows are cleared and rebuilt under one lock, so the poll thread never
                // enumerates a half-built list.
                mEventItems.Clear();
                mUserEventItems.Clear();
                mTimerEventItems.Clear();

                foreach (var moduleEvent in events)
                {
                    // Enum.GetName returns null for values with no named member, and those events
                    // are skipped entirely.
                    var name = Enum.GetName(typeof(ModuleEvent), moduleEvent);
                    if (name != null)
                    {
                        var n = name.ToUpper();
                        // The checks are not exclusive. A name containing both USER and TIMER
                        // lands in both lists, and every named event gets a row.
                        if (n.Contains("USER")) this.mUserEventItems.Add(moduleEvent);
                        if (n.Contains("TIMER")) this.mTimerEventItems.Add(moduleEvent);
                        this.mEventItems.Add(new EventModel(moduleEvent, mDriver, this.Model));
                    }
                }
            }

            OnPropertyChanged("EventItems");
            OnPropertyChanged("UserEventItems");
            OnPropertyChanged("TimerEventItems");
            OnPropertyChanged("IsUserEventEnabled");
            OnPropertyChanged("IsTimerEventEnabled");
            //
            // Refresh selection (if required).
            //
            if (this.UserEventItems.Count > 0 && !this.UserEventItems.Contains(this.UserEvent))
            {
                // Reached only when the previous choice is no longer supported, so the first one
                // is selected. If the list is empty, the old value stays, but the controls are
                // disabled through IsUserEventEnabled.
                this.UserEvent = this.UserEventItems[0];
                OnPropertyChanged("UserEvent");
            }
            //
            // Refresh selection (if required).
            //
            if (this.TimerEventItems.Count > 0 && !this.TimerEventItems.Contains(this.TimerEvent))
            {
                this.TimerEvent = this.TimerEventItems[0];
                OnPropertyChanged("TimerEvent");
            }
        }

        #endregion

        #region Reset/Arm

        /// <summary>
        /// 1ns hardware.
        /// </summary>
        public double DelayMinimum
        {
            get { return 0.000000001/*1ns*/; }
        }

        /// <summary>
        /// 1000 second max.
        /// </summary>
        public double DelayMaximum
        {
            get { return 1000.0; }
        }

        public double Delay { get; set; }

        #endregion

        #region Thread Handler

        /// <summary>
        /// Polling interval in milliseconds.
        /// </summary>
        public int PollInterval { get; set; }

        public bool PollEnabled { get; set; }

        private readonly ManualResetEvent mExitEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent mFinishedEvent = new ManualResetEvent(false);
        private Thread mEventThread;

        public void Exit()
        {
            //
            // Signal describing thread to exit and wait for it to finish.
            //
            this.mExitEvent.Set();
            // Signals the poll thread, then pumps the calling thread's messages between 25 ms
            // waits until mFinishedEvent confirms the thread has left its loop.
            WaitHandle[] waits = { mFinishedEvent };
            do { System.Windows.Forms.Application.DoEvents(); }
            while (!WaitHandle.WaitAll(waits, 25));

            //
            // Reset thread.
            //
            mEventThread = null;
        }

        private void EventPoll()
        {
            try
            {
                //
                // Specify wait handles.
                //
                WaitHandle[] waits = { this.mExitEvent };

                //
                // Describing loop until thread is told to exit.
                //
                while (WaitHandle.WaitAny(waits, this.PollInterval) != 0)
                {
                    // Runs after each PollInterval timeout and stops once the exit event, at index
                    // 0, is signaled. PollInterval is reread on every wait.
                    try
                    {
                        if (this.PollEnabled)
                        {
                            // Only rows whose EventEnabled is true are refreshed.
                            lock (mEventItems) foreach (var e in mEventItems) if (e.EventEnabled) e.Refresh();
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are reported inside the loop, so one failed refresh does not stop
                        // polling.
                        ErrorReporter.ReportError(e);
                    }
                }
            }
            finally
            {
                //
                // Signal completion.
                //
                this.mFinishedEvent.Set();
            }
        }

        #endregion

    }
}
