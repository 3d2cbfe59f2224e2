namespace DriverUpdater.Views {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    
    
    /// <summary>
    /// RestoreView
    /// </summary>
    public class RestoreView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        internal System.Windows.Controls.Grid MainGrid;
        
        internal DriverUpdater.UserControls.HeaderControl HeaderControlRestoreView;
        
        internal System.Windows.Controls.StackPanel HeaderPanel;
        
        internal System.Windows.Controls.Label LabelSpacer;
        
        internal System.Windows.Controls.ScrollViewer listBoxScrollViewer;
        
        internal System.Windows.Controls.ListBox listboxBackupedDrivers;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// RestoreView
        /// </summary>
        public RestoreView() {
            this.InitializeComponent();
        }
        
        private void ListBox_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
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
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/DriverUpdater;component/views/restore/restoreview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Restore\RestoreView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.MainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.HeaderControlRestoreView = ((DriverUpdater.UserControls.HeaderControl)(target));
            return;
            case 3:
            this.HeaderPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 4:
            this.LabelSpacer = ((System.Windows.Controls.Label)(target));
            return;
            case 5:
            this.listBoxScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 6:
            this.listboxBackupedDrivers = ((System.Windows.Controls.ListBox)(target));
            
            #line 26 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Restore\RestoreView.xaml"
            this.listboxBackupedDrivers.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.ListBox_PreviewMouseWheel);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

namespace DriverUpdater.Views {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    
    
    /// <summary>
    /// MainView
    /// </summary>
    public class MainView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal MainView mainView;
        
        internal System.Windows.Controls.Grid MainGrid;
        
        internal System.Windows.Controls.Grid MainGridResult;
        
        internal DriverUpdater.UserControls.HeaderControl HeaderControl;
        
        internal System.Windows.Controls.DockPanel panelDriverCheckResult;
        
        internal System.Windows.Controls.StackPanel HeaderDriverCheckResultPanel;
        
        internal System.Windows.Controls.CheckBox checkShowAllDrivers;
        
        internal System.Windows.Controls.ScrollViewer listBoxScrollViewer;
        
        internal System.Windows.Controls.Grid MainGridScanning;
        
        internal System.Windows.Controls.DockPanel panelDriverCheckProgress;
        
        internal System.Windows.Controls.StackPanel HeaderPanel;
        
        internal System.Windows.Controls.Button btnCancelScanDrivers;
        
        internal Ralbevel.Controls.CircularProgressBar.CircularProgressBar CircularProgressBar;
        
        internal System.Windows.Controls.Grid MainGridUpdating;
        
        internal System.Windows.Controls.DockPanel panelDriverUpdating;
        
        internal System.Windows.Controls.ScrollViewer listBoxUpdatingScrollViewer;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// MainView
        /// </summary>
        public MainView() {
            this.InitializeComponent();
            DriverUpdater.ViewModels.MainViewModel mainVm = this.DataContext as DriverUpdater.ViewModels.MainViewModel;
            mainVm.Drivers.CollectionChanged += Drivers_CollectionChanged;
        }
        
        private void Drivers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            ((System.Windows.Data.CollectionViewSource)(this.Resources["OutdatedDrivers"])).View.Refresh();
        }
        
        private void ButtonClose_Click(object sender, System.Windows.RoutedEventArgs e) {
        }
        
        private void CollectionViewSource_Filter_OutdatedDrivers(object sender, System.Windows.Data.FilterEventArgs e) {
            DriverUpdater.Models.Driver driverToFilter = e.Item as DriverUpdater.Models.Driver;
            if ((driverToFilter != null)) {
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
                if ((driverToFilter.Action > 0)) {
                    e.Accepted = true;
                }
                else {
                    e.Accepted = false;
                }
            }
        }
        
        private void checkShowAllDrivers_CheckedChanged(object sender, System.Windows.RoutedEventArgs e) {
            ((System.Windows.Data.CollectionViewSource)(this.Resources["OutdatedDrivers"])).View.Refresh();
        }
        
        private void ListBox_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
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
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/DriverUpdater;component/views/main/mainview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Main\MainView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.mainView = ((MainView)(target));
            return;
            case 2:
            
            #line 3 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Main\MainView.xaml"
            ((System.Windows.Data.CollectionViewSource)(target)).Filter += new System.Windows.Data.FilterEventHandler(this.CollectionViewSource_Filter_OutdatedDrivers);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 4 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Main\MainView.xaml"
            ((System.Windows.Data.CollectionViewSource)(target)).Filter += new System.Windows.Data.FilterEventHandler(this.CollectionViewSource_Filter_UpdatingDrivers);
            
            #line default
            #line hidden
            return;
            case 4:
            this.MainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 5:
            this.MainGridResult = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.HeaderControl = ((DriverUpdater.UserControls.HeaderControl)(target));
            return;
            case 7:
            this.panelDriverCheckResult = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 8:
            this.HeaderDriverCheckResultPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 9:
            this.checkShowAllDrivers = ((System.Windows.Controls.CheckBox)(target));
            
            #line 62 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Main\MainView.xaml"
            this.checkShowAllDrivers.Checked += new System.Windows.RoutedEventHandler(this.checkShowAllDrivers_CheckedChanged);
            
            #line default
            #line hidden
            
            #line 63 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Main\MainView.xaml"
            this.checkShowAllDrivers.Unchecked += new System.Windows.RoutedEventHandler(this.checkShowAllDrivers_CheckedChanged);
            
            #line default
            #line hidden
            return;
            case 10:
            this.listBoxScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 11:
            
            #line 69 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Main\MainView.xaml"
            ((System.Windows.Controls.ListBox)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.ListBox_PreviewMouseWheel);
            
            #line default
            #line hidden
            return;
            case 12:
            this.MainGridScanning = ((System.Windows.Controls.Grid)(target));
            return;
            case 13:
            this.panelDriverCheckProgress = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 14:
            this.HeaderPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 15:
            this.btnCancelScanDrivers = ((System.Windows.Controls.Button)(target));
            return;
            case 16:
            this.CircularProgressBar = ((Ralbevel.Controls.CircularProgressBar.CircularProgressBar)(target));
            return;
            case 17:
            this.MainGridUpdating = ((System.Windows.Controls.Grid)(target));
            return;
            case 18:
            this.panelDriverUpdating = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 19:
            this.listBoxUpdatingScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 20:
            
            #line 148 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Main\MainView.xaml"
            ((System.Windows.Controls.ListBox)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.ListBox_PreviewMouseWheel);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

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
    public class SettingsView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        internal DriverUpdater.UserControls.HeaderControl HeaderControlSettingsView;
        
        internal System.Windows.Controls.CheckBox checkRunAtWindowsStartup;
        
        internal System.Windows.Controls.CheckBox checkAutoMaximize;
        
        internal System.Windows.Controls.CheckBox checkAutoUpdate;
        
        internal System.Windows.Controls.Grid SettingsExclusionListGrid;
        
        internal System.Windows.Controls.ListBox lstExcludedDrivers;
        
        internal System.Windows.Controls.CheckBox checkSchedulerDayMonday;
        
        internal System.Windows.Controls.CheckBox checkSchedulerDayTuesday;
        
        internal System.Windows.Controls.CheckBox checkSchedulerDayWednesday;
        
        internal System.Windows.Controls.CheckBox checkSchedulerDayThursday;
        
        internal System.Windows.Controls.CheckBox checkSchedulerDayFriday;
        
        internal System.Windows.Controls.CheckBox checkSchedulerDaySaturday;
        
        internal System.Windows.Controls.CheckBox checkSchedulerDaySunday;
        
        internal Ralbevel.Controls.MultiSelectComboBox comboMonthDays;
        
        internal System.Windows.Controls.StackPanel NextRun;
        
        internal System.Windows.Controls.Label labelNextScheduledScanDateTime;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// SettingsView
        /// </summary>
        public SettingsView() {
            this.InitializeComponent();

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
                    if (Properties.Settings.NextScheduledScanDateTime > DateTime.MinValue) {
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
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/DriverUpdater;component/views/settings/settingsview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.HeaderControlSettingsView = ((DriverUpdater.UserControls.HeaderControl)(target));
            return;
            case 2:
            this.checkRunAtWindowsStartup = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 3:
            this.checkAutoMaximize = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 4:
            this.checkAutoUpdate = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 5:
            this.SettingsExclusionListGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.lstExcludedDrivers = ((System.Windows.Controls.ListBox)(target));
            return;
            case 7:
            
            #line 86 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            ((System.Windows.Controls.RadioButton)(target)).Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 8:
            
            #line 87 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            ((System.Windows.Controls.RadioButton)(target)).Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 9:
            
            #line 88 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            ((System.Windows.Controls.RadioButton)(target)).Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 10:
            
            #line 89 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            ((System.Windows.Controls.RadioButton)(target)).Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 11:
            this.checkSchedulerDayMonday = ((System.Windows.Controls.CheckBox)(target));
            
            #line 103 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            this.checkSchedulerDayMonday.Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 12:
            this.checkSchedulerDayTuesday = ((System.Windows.Controls.CheckBox)(target));
            
            #line 108 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            this.checkSchedulerDayTuesday.Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 13:
            this.checkSchedulerDayWednesday = ((System.Windows.Controls.CheckBox)(target));
            
            #line 113 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            this.checkSchedulerDayWednesday.Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 14:
            this.checkSchedulerDayThursday = ((System.Windows.Controls.CheckBox)(target));
            
            #line 118 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            this.checkSchedulerDayThursday.Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 15:
            this.checkSchedulerDayFriday = ((System.Windows.Controls.CheckBox)(target));
            
            #line 123 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            this.checkSchedulerDayFriday.Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 16:
            this.checkSchedulerDaySaturday = ((System.Windows.Controls.CheckBox)(target));
            
            #line 128 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            this.checkSchedulerDaySaturday.Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 17:
            this.checkSchedulerDaySunday = ((System.Windows.Controls.CheckBox)(target));
            
            #line 133 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            this.checkSchedulerDaySunday.Click += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 18:
            this.comboMonthDays = ((Ralbevel.Controls.MultiSelectComboBox)(target));
            
            #line 146 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            this.comboMonthDays.SelectedItemsChanged += new System.Windows.RoutedEventHandler(this.UpdateNextScheduledDateTime);
            
            #line default
            #line hidden
            return;
            case 19:
            
            #line 215 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            ((System.Windows.Controls.TextBox)(target)).TargetUpdated += new System.EventHandler<System.Windows.Data.DataTransferEventArgs>(this.TextBox_TargetUpdated);
            
            #line default
            #line hidden
            
            #line 215 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Settings\SettingsView.xaml"
            ((System.Windows.Controls.TextBox)(target)).SourceUpdated += new System.EventHandler<System.Windows.Data.DataTransferEventArgs>(this.TextBox_TargetUpdated);
            
            #line default
            #line hidden
            return;
            case 20:
            this.NextRun = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 21:
            this.labelNextScheduledScanDateTime = ((System.Windows.Controls.Label)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

namespace DriverUpdater.Views {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    
    
    /// <summary>
    /// StatusView
    /// </summary>
    public class StatusView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        internal System.Windows.Controls.StackPanel panelResult;
        
        internal System.Windows.Controls.Slider slider;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// StatusView
        /// </summary>
        public StatusView() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/DriverUpdater;component/views/status/statusview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\..\Solution\DriverUpdater\DriverUpdater\Views\Status\StatusView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.panelResult = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 2:
            this.slider = ((System.Windows.Controls.Slider)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
