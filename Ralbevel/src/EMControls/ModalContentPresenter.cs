/*
 * Content control that can lay a dimmed, centred second piece of content over its normal content.
 * Its template, built in code, stacks the main presenter and an overlay holding ModalContent in
 * one grid cell, and a trigger on IsModal disables the main part and shows the overlay. Switching
 * IsModal off raises the bubbling ModalContentHidden event, so handlers can then read ModalResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralbevel.Controls
{
    /// <summary>Shows its content and, while IsModal is true, ModalContent over it, blocking the content.
    /// Showing it clears ModalResult to None.</summary>
    public class ModalContentPresenter : ContentControl
    {
        public static readonly DependencyProperty ModalContentProperty =
            DependencyProperty.Register(nameof(ModalContent), typeof(object), typeof(ModalContentPresenter));

        public static readonly DependencyProperty IsModalProperty =
            DependencyProperty.Register(nameof(IsModal), typeof(bool), typeof(ModalContentPresenter),
                new PropertyMetadata(false, (d, e) =>
                {
                    // The callback runs only when the value actually changes, so setting IsModal
                    // to its current value neither resets the result nor raises the event.
                    if ((bool)e.NewValue)
                        d.SetValue(ModalResultProperty, MessageBoxResult.None);
                    else
                        ((ModalContentPresenter)d).RaiseEvent(new RoutedEventArgs(ModalContentHiddenEvent, d));
                }));

        /// <summary>
        /// Defaults to MessageBoxResult.None, the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty ModalResultProperty =
            DependencyProperty.Register(nameof(ModalResult), typeof(MessageBoxResult), typeof(ModalContentPresenter));

        public static readonly RoutedEvent ModalContentHiddenEvent =
            EventManager.RegisterRoutedEvent(nameof(ModalContentHidden), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ModalContentPresenter));

        static ModalContentPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModalContentPresenter), new FrameworkPropertyMetadata(typeof(ModalContentPresenter)));
            // No content is set on this presenter. In a ContentControl template a ContentPresenter
            // takes the control's Content by default.
            var main = new FrameworkElementFactory(typeof(ContentPresenter), "main");
            var modal = new FrameworkElementFactory(typeof(ContentPresenter));
            modal.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ModalContentProperty));
            modal.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            modal.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            var overlay = new FrameworkElementFactory(typeof(Border), "overlay");
            // Alpha 0x80 out of 0xFF makes the black backdrop about half opaque. Having a
            // background also lets the overlay take mouse input over the main content.
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            overlay.SetValue(VisibilityProperty, Visibility.Collapsed);
            overlay.AppendChild(modal);
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(main);
            // The overlay is added after main, so it is drawn above it in the same grid cell.
            grid.AppendChild(overlay);

            var template = new ControlTemplate(typeof(ModalContentPresenter)) { VisualTree = grid };
            var modalTrigger = new Trigger { Property = IsModalProperty, Value = true };
            // Disabling main by name also keeps keyboard focus and input away from the content
            // while the overlay is up.
            modalTrigger.Setters.Add(new Setter(IsEnabledProperty, false, "main"));
            modalTrigger.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible, "overlay"));
            template.Triggers.Add(modalTrigger);
            TemplateProperty.OverrideMetadata(typeof(ModalContentPresenter), new FrameworkPropertyMetadata(template));
        }

        public object ModalContent
        {
            get => GetValue(ModalContentProperty);
            set => SetValue(ModalContentProperty, value);
        }

        public bool IsModal
        {
            get => (bool)GetValue(IsModalProperty);
            set => SetValue(IsModalProperty, value);
        }

        public MessageBoxResult ModalResult
        {
            get => (MessageBoxResult)GetValue(ModalResultProperty);
            set => SetValue(ModalResultProperty, value);
        }

        public event RoutedEventHandler ModalContentHidden
        {
            add => AddHandler(ModalContentHiddenEvent, value);
            remove => RemoveHandler(ModalContentHiddenEvent, value);
        }
    }
}
