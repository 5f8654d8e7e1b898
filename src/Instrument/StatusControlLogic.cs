/*
 * Runs a background thread that calls DoRefresh every PollInterval milliseconds while PollEnabled
 * is true, and DoRefresh raises StatusEvent under mLock. The thread starts in the constructor and
 * loops until Exit sets mExitEvent. Exit then waits for mFinishedEvent, which the thread sets in a
 * finally block, so the wait ends even if the loop throws.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Instrument
{
    using System;
    using System.Threading;
    using System.Windows.Forms;
    using Agilent.ModularInstruments.Common.Sfp;

    public class StatusControlLogic
    {
        public delegate void StatusHandler(object sender, object args);

        private readonly ManualResetEvent mExitEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent mFinishedEvent = new ManualResetEvent(false);
        protected readonly object mLock = new object();
        private IDriverWrapper mDriver;
        private Thread mStatusThread;

        public StatusControlLogic(IDriverWrapper driver)
        {
            //
            // Save passed driver.
            //
            mDriver = driver;
            //
            // Set polling mode.
            //
            PollInterval = 1000;
            // Polling refreshes only if the driver is open at this point; PollEnabled can be
            // switched later.
            PollEnabled = driver.IsOpen;
            this.mStatusThread = new Thread(StatusControl) { Name = "Status" };
            // Settings are assigned before Start so the first wait already uses them. A new Thread
            // is foreground by default, so Exit must run before the process can end.
            this.mStatusThread.Start();
        }

        /// <summary>
        /// Status polling interval in milliseconds.
        /// </summary>
        public int PollInterval { get; set; }

        public bool PollEnabled { get; set; }

        public event StatusHandler StatusEvent;

        public void Exit()
        {
            //
            // Signal describing thread to exit and wait for it to finish.
            //
            this.mExitEvent.Set();
            // Waits in 25 ms slices and pumps the calling thread's messages between them, instead
            // of blocking that thread outright.
            WaitHandle[] waits = new WaitHandle[] { mFinishedEvent };
            do
            {
                Application.DoEvents();
            }
            while (!WaitHandle.WaitAll(waits, 25));
            //
            // Release driver.
            //
            mDriver = null;
            //
            // Reset thread.
            //
            mStatusThread = null;
        }

        /// <summary>
        /// User callable status refresh call.
        /// </summary>
        /// <returns>True if OK.</returns>
        public virtual bool DoRefresh()
        {
            // Serializes refreshes from the polling thread and from outside callers.
            lock (mLock)
            {
                try
                {
                    if (StatusEvent != null) StatusEvent(this, "TBD");
                }
                catch (Exception e)
                {
                    ErrorReporter.ReportError(e);
                }
            }
            return true;
        }

        private void StatusControl()
        {
            try
            {
                //
                // Specify wait handles.
                //
                WaitHandle[] waits = new WaitHandle[] { this.mExitEvent };

                //
                // Describing loop until thread is told to exit.
                //
                while (WaitHandle.WaitAny(waits, PollInterval) != 0)
                {
                    // WaitAny returns a nonzero timeout code after each interval, so with 1000 ms
                    // this runs about once a second. Only a false result from DoRefresh ends the
                    // loop early.
                    if (PollEnabled && !DoRefresh()) break;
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
    }
}
