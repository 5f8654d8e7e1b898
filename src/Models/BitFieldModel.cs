using System;
using System.ComponentModel;
using System.Globalization;

namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    /// <summary>
    /// This class wraps individual bit fields. Bits (size = 1) are handled differently than other bit fields
    /// </summary>
    public class BitFieldModel : INotifyPropertyChanged
    {
        private readonly string mRegisterName;
        private long mValue;
        private string mDisplayValue = "0";

        public BitFieldModel ( string registerName, string fieldName, int start, int size )
        {
            mRegisterName = registerName;
            Name = fieldName;
            StartBit = start;
            Size = size;
        }

        public string Name { get; private set; }
        public int StartBit { get; private set; }
        public int Size { get; private set; }
        public long Value
        {
            get => mValue;
            private set
            {
                if ( value != mValue )
                {
                    mValue = value;
                    // Multi-bit fields are shown as 0x-prefixed hex, single bits as a bare 0 or 1.
                    DisplayValue = string.Format(Size > 1 ? "0x{0:x}" : "{0:x}", value);
                }
            }
        }
        public string DisplayValue
        {
            get => mDisplayValue;
            set
            {
                // Convert to decimal and store in field
                if ( value != mDisplayValue )
                {
                    try
                    {
                        // Accepts input with or without a 0x prefix; the text is always parsed as
                        // hex.
                        string text = value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase) ? value.Substring(2) : value;
                        // Stored before parsing, so invalid text stays on display while Value
                        // keeps its last good value.
                        mDisplayValue = value;
                        // Since it's in hex we will have to convert
                        Value = long.Parse(text, NumberStyles.HexNumber);
                    }
                    catch ( Exception )
                    {
                    }
                    OnPropertyChanged("DisplayValue");
                }
            }
        }

        /// <summary>
        /// Updates the bit field value
        /// </summary>
        /// <param name="driver"></param>
        /// <param name="model"></param>
        public virtual void Refresh ( IDriverWrapper driver, string model )
        {
            try
            {
                // The field is read by name; "*" is passed for the third argument as it stands.
                Value = driver.ReadField(model, "*", mRegisterName, Name);
            }
            catch ( Exception e )
            {
                // On failure, the error message replaces the hex value in the display.
                Value = 0;
                DisplayValue = e.Message;
            }
        }

        /// <summary>
        /// Updates the bit field value from the given register value
        /// </summary>
        /// <param name="registerValue">Value of the register holding individual bit fields</param>
        public virtual void Refresh ( long registerValue )
        {
            // Example: register 0xF0, start bit 4, size 2 gives (0xF0 >> 4) & 0x3 = 3. The mask is
            // skipped for size 64, because a shift by 64 wraps to 0 in C#.
            long value = registerValue >> StartBit;
            if ( Size < 64 )
            {
                long mask = (1L << Size) - 1;
                value &= mask;
            }
            Value = value;
        }

        #region PropertyChanged implementation

        // Declared event
        public event PropertyChangedEventHandler PropertyChanged;

        // Method is declared public to allow localization/globilazation
        public void OnPropertyChanged ( string propertyName )
        {
            var propertyChangedEventHandler = PropertyChanged;
            if ( propertyChangedEventHandler != null )
                propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
