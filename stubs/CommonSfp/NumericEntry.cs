// Stand-in for the common library's numeric entry: a label with FieldName and a text box that
// shows Value in DisplayUnits. Typed text (Enter or leaving the box) is read in DisplayUnits and
// stored in Value, kept within Min..Max; text that is not a number reports ErrorMessage, if any,
// and shows Value again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Agilent.ModularInstruments.Common.Sfp
{
    public class NumericEntry : UserControl
    {
        public static readonly DependencyProperty FieldNameProperty = Register("FieldName", typeof(string), string.Empty);
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(NumericEntry),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnShownChanged));
        public static readonly DependencyProperty MinProperty = Register("Min", typeof(double), double.MinValue);
        public static readonly DependencyProperty MaxProperty = Register("Max", typeof(double), double.MaxValue);
        public static readonly DependencyProperty DisplayUnitsProperty = Register("DisplayUnits", typeof(UnitMultiplier), UnitMultiplier.UNIT_NONE);
        public static readonly DependencyProperty DigitsProperty = Register("Digits", typeof(int), 6);
        public static readonly DependencyProperty UnitListProperty = Register("UnitList", typeof(List<UnitMultiplier>), null);
        public static readonly DependencyProperty ErrorMessageProperty = Register("ErrorMessage", typeof(string), string.Empty);

        private readonly TextBlock mLabel = new TextBlock { MinWidth = 120, VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBox mText = new TextBox { MinWidth = 100 };

        public NumericEntry()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(mLabel);
            panel.Children.Add(mText);
            Content = panel;
            mText.LostFocus += (sender, args) => Commit();
            mText.KeyDown += (sender, args) => { if (args.Key == Key.Enter) Commit(); };
            Show();
        }

        public string FieldName { get { return (string)GetValue(FieldNameProperty); } set { SetValue(FieldNameProperty, value); } }
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public double Min { get { return (double)GetValue(MinProperty); } set { SetValue(MinProperty, value); } }
        public double Max { get { return (double)GetValue(MaxProperty); } set { SetValue(MaxProperty, value); } }
        public UnitMultiplier DisplayUnits { get { return (UnitMultiplier)GetValue(DisplayUnitsProperty); } set { SetValue(DisplayUnitsProperty, value); } }
        public int Digits { get { return (int)GetValue(DigitsProperty); } set { SetValue(DigitsProperty, value); } }
        public List<UnitMultiplier> UnitList { get { return (List<UnitMultiplier>)GetValue(UnitListProperty); } set { SetValue(UnitListProperty, value); } }
        public string ErrorMessage { get { return (string)GetValue(ErrorMessageProperty); } set { SetValue(ErrorMessageProperty, value); } }

        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(NumericEntry), new PropertyMetadata(defaultValue, OnShownChanged));
        }

        private static void OnShownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericEntry)d).Show();
        }

        private UnitMultiplier Units => DisplayUnits ?? UnitMultiplier.UNIT_NONE;

        private void Show()
        {
            mLabel.Text = FieldName;
            mText.Text = string.Format(CultureInfo.CurrentCulture, "{0} {1}",
                (Value / Units.Scale).ToString("G" + Digits, CultureInfo.CurrentCulture), Units.DisplayUnits).Trim();
        }

        private void Commit()
        {
            var text = mText.Text.Trim();
            if (Units.DisplayUnits.Length > 0 && text.EndsWith(Units.DisplayUnits, StringComparison.Ordinal))
                text = text.Substring(0, text.Length - Units.DisplayUnits.Length);
            double typed;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out typed))
                Value = Math.Max(Min, Math.Min(Max, typed * Units.Scale));
            else if (!string.IsNullOrEmpty(ErrorMessage))
                ErrorReporter.ReportError(ErrorMessage);
            Show();
        }
    }
}
