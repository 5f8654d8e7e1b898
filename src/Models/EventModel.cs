/*
 * Mirrors one module event's enable flag and status for display, reading both from the driver in
 * the constructor and again in Refresh. Setting EventEnabled writes the flag to the driver and
 * then reads both values back, and the text and background properties are derived from the two.
 */
using System;
using System.Windows.Media;

// ReSharper disable CheckNamespace

namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    public class EventModel : AbstractInstrModel
    {
        #region Private data

        private readonly ModuleEvent mId;
        private readonly IDriverWrapper mDriver;
        private readonly string mModel;
        private bool mEnabled;
        private bool mStatus;

        #endregion

        #region Construction

        public EventModel ( ModuleEvent id, IDriverWrapper driver, string model )
        {
            mId = id;
            mDriver = driver;
            mModel = model;
            // Fetch current state
            mEnabled = this.mDriver.GetEventEnabled(this.mModel, this.mId);
            mStatus = this.mDriver.GetEventStatus(this.mModel, this.mId);
        }

        #endregion

        #region Public properties for UI

        public bool EventEnabled
        {
            get { return mEnabled; }
            set
            {
                // Stored before the write, then replaced in Refresh by whatever the driver
                // reports.
                mEnabled = value;
                this.mDriver.SetEventEnabled(this.mModel, this.mId, value);
                Refresh(); // Read back
            }
        }

        public string EventName
        {
            // Enum.GetName returns null for an id that is not one of the enum's named values.
            get { return Enum.GetName(typeof(ModuleEvent), this.mId); }
        }

        public bool EventStatus
        {
            get { return mStatus; }
        }

        public string EventStatusDescription
        {
            get
            {
                // A disabled event shows blank text whatever its status.
                if ( EventEnabled == false ) return string.Empty;
                return EventStatus == true ? "Set" : "---";
            }
        }

        public Brush EventStatusBackground
        {
            get
            {
                // Green only when the event is both enabled and set; every other combination is
                // transparent.
                return EventEnabled && EventStatus ? Brushes.Green : Brushes.Transparent;
            }
        }
        #endregion

        #region AbstractInstrModel implementation

        public override bool OnAction ( object action, object args )
        {
            // Event rows handle no button actions.
            return false;
        }

        public override void Refresh ()
        {
            base.Refresh();
            // Refresh our data
            mEnabled = this.mDriver.GetEventEnabled(this.mModel, this.mId);
            mStatus = this.mDriver.GetEventStatus(this.mModel, this.mId);
            // Notify
            OnPropertyChanged("EventStatus");
            OnPropertyChanged("EventStatusDescription");
            OnPropertyChanged("EventStatusBackground");
        }
        #endregion
    }
}
