/*
 * Code-behind of the backup restore list. Besides loading its XAML, it only turns each mouse-wheel
 * event into ScrollSpeed line steps of the list's scroll viewer.
 */
namespace DriverUpdater.Views {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    
    
    /// <summary>
    /// RestoreView
    /// </summary>
    public partial class RestoreView : System.Windows.Controls.UserControl {
        /// <summary>
        /// RestoreView
        /// </summary>
        public RestoreView() {
            this.InitializeComponent();
        }
        
        private void ListBox_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
            // A negative Delta scrolls down and any other value scrolls up, each by ScrollSpeed
            // lines. The setting is read on every pass, so a change applies at once.
            if ((e.Delta < 0)) {
                for (int i = 0; (i 
                            < DriverUpdater.Properties.Settings.Default.ScrollSpeed); i = (i + 1)) {
                    this.listBoxScrollViewer.LineDown();
                }
            }
            else {
                for (int i = 0; (i 
                            < DriverUpdater.Properties.Settings.Default.ScrollSpeed); i = (i + 1)) {
                    this.listBoxScrollViewer.LineUp();
                }
            }
        }
    }
}
