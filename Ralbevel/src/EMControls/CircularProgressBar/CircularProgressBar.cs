/*
 * Progress bar drawn as a single ellipse whose dashed stroke covers the part of the ring that
 * Value has reached. The static constructor builds the template in code, and the ring's dash
 * pattern is recomputed when the template is applied and when Value or Maximum changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ralbevel.Controls.CircularProgressBar
{
    /// <summary>A progress indicator drawn as a ring whose stroke covers the share that Value is of Maximum.</summary>
    public class CircularProgressBar : ProgressBar
    {
        private const double RingThickness = 4.0;

        static CircularProgressBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(typeof(CircularProgressBar)));
            // The name "ring" lets UpdateRing find the ellipse through GetTemplateChild.
            var ring = new FrameworkElementFactory(typeof(Ellipse), "ring");
            ring.SetValue(Shape.StrokeProperty, new TemplateBindingExtension(ForegroundProperty));
            ring.SetValue(Shape.StrokeThicknessProperty, RingThickness);
            ring.SetValue(RenderTransformOriginProperty, new Point(0.5, 0.5));
            ring.SetValue(RenderTransformProperty, new RotateTransform(-90));

            TemplateProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(new ControlTemplate(typeof(CircularProgressBar)) { VisualTree = ring }));
            WidthProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(48.0));
            HeightProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(48.0));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateRing();
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            UpdateRing();
        }

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);
            UpdateRing();
        }

        /// <summary>Sets the ring's dash (in stroke thicknesses) to the share of its circumference that Value reaches.</summary>
        private void UpdateRing()
        {
            // Before the template is applied there is no ring, and the update does nothing.
            if (GetTemplateChild("ring") is Ellipse ring)
            {
                // A range of zero or negative width draws an empty ring instead of dividing by
                // zero.
                double share = Maximum > Minimum ? (Value - Minimum) / (Maximum - Minimum) : 0;
                // StrokeDashArray counts in stroke thicknesses, so the centre-line circumference
                // is divided by RingThickness: with Width 48, π·(48−4)/4 ≈ 34.56.
                double circumference = Math.PI * (Width - RingThickness) / RingThickness;
                // Value 25 of 0..100 gives a dash of 0.25·34.56 ≈ 8.64 and a gap of the whole
                // circumference, so only one arc shows.
                ring.StrokeDashArray = new DoubleCollection { share * circumference, circumference };
            }
        }
    }
}
