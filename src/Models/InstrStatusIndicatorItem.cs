/*
 * Holds one status indicator's title, status text and colour, and raises PropertyChanged on each
 * of these changes so bound views update.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    using System.ComponentModel;
    using System.Windows.Media;

    public class InstrStatusIndicatorItem : INotifyPropertyChanged
    {
        private string mIndicatorTitle;

        private string mIndicatorStatus;

        /// <summary>
        /// Brush used for the status; null until a caller sets one.
        /// </summary>
        private Brush mStatusColor;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot leave it null.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string IndicatorTitle
        {
            get
            {
                return this.mIndicatorTitle;
            }
            set
            {
                this.mIndicatorTitle = value;
                this.OnPropertyChanged("IndicatorTitle");
            }
        }

        public string IndicatorStatus
        {
            get
            {
                return this.mIndicatorStatus;
            }
            set
            {
                this.mIndicatorStatus = value;
                this.OnPropertyChanged("IndicatorStatus");
            }
        }

        public Brush IndicatorStatusColor
        {
            get
            {
                return this.mStatusColor;
            }
            set
            {
                this.mStatusColor = value;
                this.OnPropertyChanged("IndicatorStatusColor");
            }
        }

        /// <summary>
        /// Unlike the other properties, setting IndicatorType raises no change notification, so
        /// bindings see only the value present when they read it.
        /// </summary>
        public IndicatorTypeEnum IndicatorType { get; set; }
    }
}
