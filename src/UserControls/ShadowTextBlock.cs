/*
 * Lookless WPF control exposing a Text string and a ShadowColor brush as dependency properties.
 * The static constructor keys its default style to this type, so its look comes from that style.
 * Both properties start null, since neither registration gives a default.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Agilent.ModularInstruments.Core.SharedSfp.UserControls
{
    public class ShadowTextBlock : Control
    {
        public static readonly DependencyProperty ShadowColorProperty =
            DependencyProperty.Register("ShadowColor", typeof(Brush), typeof(ShadowTextBlock));

        public Brush ShadowColor {
            get { return (Brush)GetValue(ShadowColorProperty); }
            set { SetValue(ShadowColorProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ShadowTextBlock));

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static ShadowTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShadowTextBlock), new FrameworkPropertyMetadata(typeof(ShadowTextBlock)));
        }
    }
}
