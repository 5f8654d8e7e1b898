/*
 * WPF spinner control. When loaded, it draws twelve dots in the Color property, each more opaque
 * than the last, around a circle into the template's PART_Image. If the image has a
 * RotateTransform, that transform is centred on the image so turning it spins the ring in place.
 * OnApplyTemplate must find the image before Loaded fires. The drawing is built once from
 * ActualWidth at load time, so later size or Color changes are not redrawn.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Agilent.ModularInstruments.Core.SharedSfp.Support
{
    [TemplatePart(Name="PART_Image", Type = typeof(Image))]
    public class Rotator : Control
    {
        #region Data
        private const int CIRCLES = 12;
        private double mSize;
        private double mHalfsize;
        private double mRadius;
        private Image mImage;
        #endregion

        #region DependencyProperty
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(
                "Color",
                typeof (Color),
                typeof (Rotator),
                new PropertyMetadata(Colors.Black));

        public Color Color
        {
            get { return (Color) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        #endregion

        #region Constructor
        static Rotator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Rotator), new FrameworkPropertyMetadata(typeof(Rotator)));
        }

        public Rotator()
        {
            Loaded += RotatorLoaded;
        }
        #endregion

        #region Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            mImage = GetTemplateChild("PART_Image") as Image;

            // CreateVisual dereferences mImage, so a template without the part fails here instead.
            if (mImage == null)
            {
                throw new Exception("PART_Image not found in template!");
            }
        }

        private void CreateVisual()
        {
            mSize = ActualWidth;
            mHalfsize = mSize/2;
            // The dot radius is a twelfth of the width, and height is not read, so the control is
            // drawn as a square. Example: width 120 gives a half-size of 60, a radius of 10 and
            // dot centres 49 from the middle.
            mRadius = mSize / CIRCLES;

            DrawingGroup drawingGroup = new DrawingGroup();
            byte alpha = 0;

            for (int i = 1; i < CIRCLES + 1; i++)
            {
                // Opacity climbs by 15 per dot, from 15 for the first to 180 for the twelfth, so
                // the 255 cap is never reached.
                alpha = (byte)Math.Min(alpha + 15, 255);
                SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(alpha, Color.R, Color.G, Color.B));
                drawingGroup.Children.Add(
                    new GeometryDrawing(
                    brush,
                    null,
                    new EllipseGeometry(GetCenter(i * 30), mRadius, mRadius)));
            }

            DrawingImage image = new DrawingImage(drawingGroup);
            image.Freeze();
            mImage.Source = image;

            RotateTransform transform = mImage.RenderTransform as RotateTransform;
            if (transform != null)
            {
                transform.CenterX = mHalfsize;
                transform.CenterY = mHalfsize;
            }
        }

        private Point GetCenter(double angle)
        {
            double angleRelative = (angle)%360;
            double angleRel = angleRelative/360;
            double angleRad = angleRel*(Math.PI*2);

            // The Point is built as (y, x), so X = middle + r·sin and Y = middle − r·cos. Angle
            // 360 maps to the top centre, and angles grow clockwise: at width 120, angle 90 gives
            // (109, 60). The −1 keeps each dot one unit inside the edge.
            double y = mHalfsize + (mHalfsize - mRadius - 1) * Math.Sin(angleRad);
            double x = mHalfsize - (mHalfsize - mRadius - 1) * Math.Cos(angleRad);

            return new Point(y, x);
        }

        private void RotatorLoaded(object sender, RoutedEventArgs e)
        {
            CreateVisual();
        }
        #endregion   
    }
}
