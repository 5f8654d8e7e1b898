/*
 * Serves as the base for instrument models bound to WPF views. It supplies change notification
 * that moves onto the owning Dispatcher's thread, a busy flag that also drives the cursor, an
 * error event, and overridable hooks for actions, refresh and child models. Derived models can
 * call OnPropertyChanged from any thread and handle button tags in OnAction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;
using Agilent.ModularInstruments.Common.Sfp;

namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    /// <summary>
    /// This is the base class for all instrument specific models
    /// </summary>
    public abstract class AbstractInstrModel : INotifyPropertyChanged
    {
        #region Private data

        private bool mIsBusy;

        #endregion

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Panels pass a button's Tag here and store the result in the routed event's Handled flag,
        /// so an override returns true only for actions it consumed.
        /// </summary>
        public abstract bool OnAction ( object action, object args );

        // Public event
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged ( string propertyName )
        {
            // A null Dispatcher means no marshaling, and the event is raised on the calling
            // thread.
            if ( Dispatcher == null || Dispatcher.CheckAccess() )
            {
                var pchanged = PropertyChanged;
                if ( pchanged != null )
                {
                    pchanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            else
            {
                GenericDelegates.NoOutputOneInput<string> call = OnPropertyChanged;
                // We are not running on main thread. Send it home for execution
                Dispatcher.Invoke(call, propertyName);
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Null until a derived model assigns it; OnPropertyChanged depends on it.
        /// </summary>
        protected Dispatcher Dispatcher { get; set; }

        public System.Windows.Input.Cursor ActiveCursor
        {
            get { return IsBusy ? Cursors.Wait : Cursors.Arrow; }
        }

        public bool IsBusy
        {
            get => mIsBusy;
            set
            {
                // ActiveCursor is computed from IsBusy, so it is announced together with it; true
                // shows the wait cursor.
                mIsBusy = value;
                OnPropertyChanged("IsBusy");
                OnPropertyChanged("ActiveCursor");
            }
        }

        #endregion

        #region Error handling code

        public delegate void ErrorEventHandler ( AbstractInstrModel source, System.IO.ErrorEventArgs args );

        public event ErrorEventHandler ErrorEvent;

        protected void OnErrorEvent ( ErrorEventArgs args )
        {
            // The event is raised only when it has subscribers.
            if ( ErrorEvent != null )
                ErrorEvent(this, args);
        }
        #endregion

        /// <summary>
        /// Calls to this method are dropped from builds compiled without the DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional( "DEBUG" )]
        [System.Diagnostics.DebuggerStepThrough]
        public void VerifyPropertyName ( string propertyName )
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if ( TypeDescriptor.GetProperties( this )[propertyName] == null )
            {
                string msg = "Invalid property name: " + propertyName;

                // With the default false, an invalid name is detected but nothing is thrown.
                if ( ThrowOnInvalidPropertyName )
                    throw new Exception( msg );
            }
        }
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        /// <summary>
        /// This varies according to hierarchy. Allow override at each level
        /// </summary>
        public virtual IEnumerable<AbstractInstrModel> InstrModels
        {
            get
            {
                // Returns a single-element array holding only this model.
                return new AbstractInstrModel[]
                {
                    this
                };
            }
        }

        /// <summary>
        /// Updates from instrument all properties of the model
        /// </summary>
        public virtual void Refresh ()
        {
        }
    }
}
