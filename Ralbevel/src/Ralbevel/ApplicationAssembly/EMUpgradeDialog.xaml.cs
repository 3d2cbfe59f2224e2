/*
 * Dialog presenting the upgrade offer: the header shows the product title and a translated
 * heading, and its bindings read the shared BuyNowViewModel instance. Its owner is either a WPF
 * window or a native window handle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using SyreFen.ViewModels;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Shows the upgrade offer of the licence server (the teaser of BuyNowViewModel) with its info and buy links.
    /// </summary>
    public partial class EMUpgradeDialog : Window
    {
        private WindowInteropHelper helper;

        /// <summary>
        /// Native-owner variant: builds the window without a WPF owner, then hands the handle to
        /// WindowInteropHelper.
        /// </summary>
        public EMUpgradeDialog(IntPtr owner)
            : this(null)
        {
            this.helper = new WindowInteropHelper(this);
            this.helper.Owner = owner;
        }

        public EMUpgradeDialog(Window owner)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            this.txtHeaderInformation.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_UPGRADE");
            this.DataContext = BuyNowViewModel.Instance;
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window; this works only when it was opened with ShowDialog.
            this.DialogResult = false;
        }
    }
}
