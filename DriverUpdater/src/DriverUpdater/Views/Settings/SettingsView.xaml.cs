/*
 * Code-behind of the settings view that keeps the label showing the next scheduled scan date
 * current: it re-reads the label's Content binding and shows the label while a date is stored in
 * the settings, otherwise it collapses it. That refresh runs once after the markup is loaded,
 * again on each language change, and whenever a binding's target is updated through the
 * TargetUpdated handler.
 */
namespace DriverUpdater.Views {
    using Ralbevel.Controls;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    
    
    /// <summary>
    /// SettingsView
    /// </summary>
    public partial class SettingsView : System.Windows.Controls.UserControl {
        /// <summary>
        /// SettingsView
        /// </summary>
        public SettingsView() {
            this.InitializeComponent();

            // Runs only after InitializeComponent, which sets the label field the method reads;
            // the method ignores its sender argument.
            UpdateNextScheduledDateTime(labelNextScheduledScanDateTime, null);
            Ralbevel.Localization.TranslationManager.Instance.LanguageChanged += delegate (object s, EventArgs e) {
                UpdateNextScheduledDateTime(null, null);
            };
        }
        
        private void SelectCurrentItem(object sender, MouseButtonEventArgs e) {
            ListBoxItem item = (ListBoxItem)sender;
        }
        
        private void UpdateNextScheduledDateTime(object sender, RoutedEventArgs e) {
            if (labelNextScheduledScanDateTime != null) {
                var bindingExpression = BindingOperations.GetBindingExpression(labelNextScheduledScanDateTime, ContentControl.ContentProperty);
                if (bindingExpression != null) {
                    // DateTime.MinValue means no scan is scheduled, so the label is collapsed
                    // instead of showing that value.
                    if (Properties.Settings.NextScheduledScanDateTime > DateTime.MinValue) {
                        // Makes the label read its binding source again, so a changed date or
                        // language shows up.
                        bindingExpression.UpdateTarget();
                        labelNextScheduledScanDateTime.Visibility = Visibility.Visible;
                    }
                    else {
                        labelNextScheduledScanDateTime.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        
        private void TextBox_TargetUpdated(object sender, DataTransferEventArgs e) {
            UpdateNextScheduledDateTime(sender, null);
        }
    }
}
