/*
 * Code-behind of the status view; its only work is loading the view's markup through
 * InitializeComponent when it is constructed.
 */
namespace DriverUpdater.Views {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    
    
    /// <summary>
    /// StatusView
    /// </summary>
    public partial class StatusView : System.Windows.Controls.UserControl {
        /// <summary>
        /// StatusView
        /// </summary>
        public StatusView() {
            this.InitializeComponent();
        }
    }
}
