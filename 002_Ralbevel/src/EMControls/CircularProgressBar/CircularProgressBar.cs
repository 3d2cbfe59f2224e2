using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Ralbevel.Controls.CircularProgressBar
{
    /// <summary>A progress indicator drawn as a turning ring.</summary>
    public class CircularProgressBar : ProgressBar
    {
        static CircularProgressBar()
        {
            var ring = new FrameworkElementFactory(typeof(Ellipse), "ring");
            ring.SetValue(Shape.StrokeProperty, new TemplateBindingExtension(ForegroundProperty));
            ring.SetValue(Shape.StrokeThicknessProperty, 4.0);
            ring.SetValue(Shape.StrokeDashArrayProperty, new DoubleCollection { 6, 3 });
            ring.SetValue(RenderTransformOriginProperty, new Point(0.5, 0.5));
            ring.SetValue(RenderTransformProperty, new RotateTransform());

            var turn = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.5)) { RepeatBehavior = RepeatBehavior.Forever };
            Storyboard.SetTargetName(turn, "ring");
            Storyboard.SetTargetProperty(turn, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            var storyboard = new Storyboard();
            storyboard.Children.Add(turn);

            var template = new ControlTemplate(typeof(CircularProgressBar)) { VisualTree = ring };
            var loaded = new EventTrigger(LoadedEvent);
            loaded.Actions.Add(new BeginStoryboard { Storyboard = storyboard });
            template.Triggers.Add(loaded);

            TemplateProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(template));
            WidthProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(48.0));
            HeightProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(48.0));
        }
    }
}
