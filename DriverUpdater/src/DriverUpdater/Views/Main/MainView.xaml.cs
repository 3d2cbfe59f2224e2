/*
 * Code-behind of the main list of drivers. One CollectionViewSource shows drivers that are
 * outdated, or all drivers when ShowAllDrivers is set, and another shows drivers with an action.
 * The outdated list is refreshed whenever the view model's Drivers collection changes or the
 * show-all checkbox changes. The mouse wheel scrolls the list by ScrollSpeed lines per event.
 */
namespace DriverUpdater.Views {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    
    
    /// <summary>
    /// MainView
    /// </summary>
    public partial class MainView : System.Windows.Controls.UserControl {
        /// <summary>
        /// MainView
        /// </summary>
        public MainView() {
            this.InitializeComponent();
            // The DataContext read here is the one InitializeComponent sets, so this line must
            // follow that call.
            DriverUpdater.ViewModels.MainViewModel mainVm = this.DataContext as DriverUpdater.ViewModels.MainViewModel;
            mainVm.Drivers.CollectionChanged += Drivers_CollectionChanged;
        }
        
        /// <summary>
        /// Refresh runs CollectionViewSource_Filter_OutdatedDrivers again over every driver, so
        /// added and removed drivers are filtered at once.
        /// </summary>
        private void Drivers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            ((System.Windows.Data.CollectionViewSource)(this.Resources["OutdatedDrivers"])).View.Refresh();
        }
        
        private void ButtonClose_Click(object sender, System.Windows.RoutedEventArgs e) {
        }
        
        private void CollectionViewSource_Filter_OutdatedDrivers(object sender, System.Windows.Data.FilterEventArgs e) {
            DriverUpdater.Models.Driver driverToFilter = e.Item as DriverUpdater.Models.Driver;
            if ((driverToFilter != null)) {
                // A driver whose server date is one day after its installed date is shown, and one
                // with equal dates is hidden unless ShowAllDrivers is true. Items that are not
                // drivers keep the default, which accepts them.
                if ((DriverUpdater.Properties.Settings.Default.ShowAllDrivers || (driverToFilter.ServerDriverDate > driverToFilter.DriverDate))) {
                    e.Accepted = true;
                }
                else {
                    e.Accepted = false;
                }
            }
        }
        
        private void CollectionViewSource_Filter_UpdatingDrivers(object sender, System.Windows.Data.FilterEventArgs e) {
            DriverUpdater.Models.Driver driverToFilter = e.Item as DriverUpdater.Models.Driver;
            if ((driverToFilter != null)) {
                // Only Update lies above Undefined, so only drivers marked for update pass.
                if ((driverToFilter.Action > DriverUpdater.Models.Driver.evDriverAction.Undefined)) {
                    e.Accepted = true;
                }
                else {
                    e.Accepted = false;
                }
            }
        }
        
        /// <summary>
        /// The filter reads Settings.Default.ShowAllDrivers, which does not notify the view, so the
        /// list is refreshed by hand here.
        /// </summary>
        private void checkShowAllDrivers_CheckedChanged(object sender, System.Windows.RoutedEventArgs e) {
            ((System.Windows.Data.CollectionViewSource)(this.Resources["OutdatedDrivers"])).View.Refresh();
        }
        
        private void ListBox_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
            // A negative Delta means the wheel turned toward the user, so the list scrolls down.
            // With the default ScrollSpeed of 3, one event moves three lines.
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
