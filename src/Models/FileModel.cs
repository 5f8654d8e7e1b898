/*
 * Holds one file entry's name, size and last-modified text for data binding, and each setter
 * raises a change notification for its own property.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    // This class represents a file contained in a file system
    public class FileModel : System.ComponentModel.INotifyPropertyChanged
    {
        private string mName;
        private int mSize;
        private string mLastModified;

        /// <summary>
        /// Assigns the fields directly, so constructing an entry raises no notifications.
        /// </summary>
        public FileModel ( string name, int size, string lastModified )
        {
            mName = name;
            mSize = size;
            mLastModified = lastModified;
        }

        #region Public properties for databinding in views

        public string Name
        {
            get => mName;
            set
            {
                mName = value;
                OnPropertyChanged("Name");
            }
        }

        public int Size
        {
            get => mSize;
            set
            {
                mSize = value;
                OnPropertyChanged("Size");
            }
        }

        /// <summary>
        /// Kept as text exactly as supplied; no date parsing happens here.
        /// </summary>
        public string LastModified
        {
            get => mLastModified;
            set
            {
                mLastModified = value;
                OnPropertyChanged("LastModified");
            }
        }
        #endregion

        #region PropertyChanged implementation

        // Declared event
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // Method is declared public to allow localization/globilazation
        public void OnPropertyChanged ( string propertyName )
        {
            // Copying the handler first means the event cannot become null between the check and
            // the call.
            var propertyChangedEventHandler = PropertyChanged;
            if ( propertyChangedEventHandler != null )
                propertyChangedEventHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
