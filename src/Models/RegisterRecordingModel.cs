/*
 * Drives the driver's register recording for the selected module. It enables recording, sends
 * stall, wait and synchronize steps, plays the recording back, and saves, loads or prints it. Most
 * actions end by raising RecordingContents, so the shown text is fetched again from the driver.
 * Starting playback sets IsPlaying and hands a sequence number to a pool-thread monitor, which
 * polls playback status until it ends and then clears IsPlaying unless a newer start has happened.
 * IsReady combines the driver's recording flag with IsPlaying, so it is raised whenever either
 * changes.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Agilent.ModularInstruments.Common.Sfp;

    using Microsoft.Win32;

    // Class that implements the GUI logic.
    public class RegisterRecordingModel : AbstractInstrModel
    {
        private readonly IDriverWrapper mDriver;

        /// <summary>
        /// Chooses between a scaled WaitTimeout and -1 for the wait step.
        /// </summary>
        private bool mUseWaitTimeout;

        private ModuleModel mModule;

        /// <summary>
        /// Event chosen by name through WaitEvent; it is passed to the wait step.
        /// </summary>
        private ModuleEvent mWaitEvent;

        private readonly List<ModuleModel> mModuleItems = new List<ModuleModel>();

        // Counts starts, so a monitor left from an earlier playback can tell it is stale.
        private volatile int mPlaybackCount;

        /// <summary>
        /// Defaults: StallDelay 1e-5, WaitTimeout 15, PlayTimeout 300 and one iteration; both
        /// timeouts are scaled by 1000 when passed to the driver.
        /// </summary>
        public RegisterRecordingModel(IDriverWrapper driver)
        {
            this.mDriver = driver;
            this.StallDelay = 1e-5;
            this.WaitTimeout = 15;
            this.PlayTimeout = 5 * 60;
            this.Iterations = 1;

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
            try
            {
                if (action is ActionItemTags)
                {
                    switch ((ActionItemTags)action)
                    {
                        case ActionItemTags.ButtonDeleteFile:
                            break;
                        case ActionItemTags.ButtonGenerateUserEvent:
                            break;

                        case ActionItemTags.DebugClear:
                            this.mDriver.RegisterRecordingClear(this.Model);
                            this.OnPropertyChanged("RecordingContents");
                            break;

                        case ActionItemTags.ButtonRefresh:
                            this.OnPropertyChanged("RecordingContents");
                            return true;

                        case ActionItemTags.ButtonStartTimer:
                            // Passes StallDelay to the driver's stall call and refreshes the
                            // contents.
                            this.mDriver.RegisterRecordingStall(this.Model, this.StallDelay);
                            this.OnPropertyChanged("RecordingContents");
                            return true;

                        case ActionItemTags.ButtonWait:
                            // With UseWaitTimeout on, WaitTimeout is scaled by 1000 and truncated,
                            // e.g. 15 gives 15000 and 0.0005 gives 0; with it off, -1 is passed.
                            this.mDriver.RegisterRecordingWaitForEvent(this.Model, this.mWaitEvent, this.UseWaitTimeout ? (int)(1000 * this.WaitTimeout) : -1);
                            this.OnPropertyChanged("RecordingContents");
                            return true;

                        case ActionItemTags.ButtonSynchronize:
                            this.mDriver.RegisterRecordingSynchronize(this.Model);
                            this.OnPropertyChanged("RecordingContents");
                            return true;

                        case ActionItemTags.ButtonStart:
                            // Any earlier playback is stopped before the new start.
                            this.mDriver.RegisterRecordingStop(this.Model);
                            // PlayTimeout is scaled by 1000, so the default 300 is passed as
                            // 300000.
                            this.mDriver.RegisterRecordingStart(this.Model, this.Iterations, (int)(1000 * this.PlayTimeout));
                            this.IsPlaying = true;
                            this.OnPropertyChanged("IsReady");
                            this.OnPropertyChanged("IsPlaying");
                            // The count is raised before queuing, and the new value is boxed as
                            // the monitor's argument; the monitor compares it with mPlaybackCount
                            // when it finishes.
                            ThreadPool.QueueUserWorkItem(this.MonitorRecording, ++this.mPlaybackCount);
                            return true;

                        case ActionItemTags.ButtonStop:
                            this.mDriver.RegisterRecordingStop(this.Model);
                            int index;
                            // A zero-timeout wait checks status without blocking; if it still
                            // reports Timeout, playback has not finished, and IsPlaying is left
                            // for the monitor to clear.
                            if (this.mDriver.RegisterRecordingWait(this.Model, 0, out index) != PlaybackStatus.Timeout)
                            {
                                this.IsPlaying = false;
                                this.OnPropertyChanged("IsPlaying");
                                this.OnPropertyChanged("IsReady");
                            }
                            return true;

                        case ActionItemTags.ButtonPrintFile:
                            this.PrintFile();
                            return true;

                        case ActionItemTags.ButtonSaveFile:
                            this.SaveFile();
                            return true;

                        case ActionItemTags.ButtonLoadFile:
                            this.LoadFile();
                            return true;
                    }
                }
            }
            catch (Exception error)
            {
                ErrorReporter.ReportError(error);
                // Unlike the other models, a failing action still returns true after the error is
                // shown.
                return true;
            }
            return false;
        }

        #region Actions

        // The file dialogs stay in methods of their own, as in FileSystemModel, so that OnAction
        // compiles and runs where WPF's dialogs cannot be loaded.
        private void PrintFile()
        {
            var dlg = new SaveFileDialog
            {
                DefaultExt = ".txt",
                Filter = "Text File (.txt)|*.txt",
            };

            if (dlg.ShowDialog() == true)
            {
                this.mDriver.RegisterRecordingPrint(this.Model, dlg.FileName);
            }
        }

        private void SaveFile()
        {
            var dlg = new SaveFileDialog
            {
                DefaultExt = ".crr",
                Filter = "Core Register Recording (.crr)|*.crr",
            };

            if (dlg.ShowDialog() == true)
            {
                this.mDriver.RegisterRecordingSave(this.Model, dlg.FileName);
            }
        }

        private void LoadFile()
        {
            var dlg = new OpenFileDialog
            {
                DefaultExt = ".crr",
                Filter = "Core Register Recording (.crr)|*.crr",
            };

            if (dlg.ShowDialog() == true)
            {
                // Loading replaces what RecordingContents shows, so it is raised after the driver
                // call.
                this.mDriver.RegisterRecordingLoad(this.Model, dlg.FileName);
                this.OnPropertyChanged("RecordingContents");
            }
        }

        public bool Recording
        {
            get
            {
                return this.mDriver.GetRegisterRecordingEnabled(this.Model);
            }
            set
            {
                // Toggling recording changes IsReady and the recording text, so their changes are
                // raised along with Recording.
                this.mDriver.SetRegisterRecordingEnabled(this.Model, value);
                this.OnPropertyChanged("Recording");
                this.OnPropertyChanged("IsReady");
                this.OnPropertyChanged("IsPlaying");
                this.OnPropertyChanged("RecordingContents");
            }
        }

        public double StallDelay { get; set; }

        public bool UseWaitTimeout
        {
            get
            {
                return this.mUseWaitTimeout;
            }
            set
            {
                this.mUseWaitTimeout = value;
                this.OnPropertyChanged("UseWaitTimeout");
            }
        }

        public double WaitTimeout { get; set; }

        public double PlayTimeout { get; set; }

        public List<string> WaitEventItems
        {
            get
            {
                var items = new List<String>();
                // A module the driver does not report has no event list, so an empty list is
                // returned.
                if (!this.mDriver.HasModule(this.mModule.Model))
                {
                    return items;
                }
                var type = this.mDriver.ModuleEventType(this.mModule.Model);
                var events = this.mDriver.GetSupportedEvents(this.mModule.Model);
                foreach (var e in events)
                {
                    // Each supported value is turned into its member name in the module's enum
                    // type, so the list shows names that WaitEvent's setter can parse back.
                    items.Add(Enum.GetName(type, e));
                }
                return items;
            }
        }

        public string WaitEvent
        {
            get
            {
                var type = this.mDriver.ModuleEventType(this.mModule.Model);
                return Enum.GetName(type, this.mWaitEvent);
            }
            set
            {
                var type = this.mDriver.ModuleEventType(this.mModule.Model);
                // Parsing uses the module's enum type and then casts to ModuleEvent; a name not in
                // that type throws from Enum.Parse.
                this.mWaitEvent = (ModuleEvent)Enum.Parse(type, value);
            }
        }

        public bool IsReady
        {
            get
            {
                // Ready means neither recording nor playing; Recording is read from the driver on
                // each call.
                return !(this.Recording || this.IsPlaying);
            }
        }

        public bool IsPlaying
        {
            get;
            // Set only by the start, stop and monitor paths; read by IsReady.
            private set;
        }

        #region Playback monitor

        private void MonitorRecording(object args)
        {
            try
            {
                while (true)
                {
                    int index;
                    // Polls with a zero wait every 250 ms; Playing and Timeout mean playback
                    // continues, and any other status ends the loop.
                    var status = this.mDriver.RegisterRecordingWait(this.Model, 0, out index);
                    if (status != PlaybackStatus.Playing && status != PlaybackStatus.Timeout)
                    {
                        break;
                    }
                    Thread.Sleep(250);
                }
            }
            catch (Exception error)
            {
                // Reported from the pool thread.
                ErrorReporter.ReportError(error);
            }

            // Change notifications are raised from the pool thread. A driver failure also ends
            // playback; a monitor from an earlier start leaves the newer playback's state alone.
            if ((int)args == this.mPlaybackCount)
            {
                this.IsPlaying = false;
                this.OnPropertyChanged("IsReady");
                this.OnPropertyChanged("IsPlaying");
            }
        }

        #endregion Playback monitor

        public string RecordingContents
        {
            get
            {
                return this.mDriver.RegisterRecordingContents(this.Model);
            }
        }

        public int Iterations { get; set; }

        #endregion Actions

        #region Module

        public string Model
        {
            get
            {
                return this.mModule.Model;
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
                // A different module has its own recording state, events and contents, so every
                // dependent property is raised.
                this.mModule = value;
                this.OnPropertyChanged("Module");
                this.OnPropertyChanged("Recording");
                this.OnPropertyChanged("IsReady");
                this.OnPropertyChanged("IsPlaying");
                this.OnPropertyChanged("RecordingContents");
                this.OnPropertyChanged("WaitEventItems");
            }
        }

        #endregion Module
    }
}
