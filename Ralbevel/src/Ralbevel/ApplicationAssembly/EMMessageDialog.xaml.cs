/*
 * Library message box window. The constructor shows one button per set flag, picks a system icon
 * for the image kind and takes the product title. Every button handler ends in Finish, which sets
 * DialogResult when the window was opened through this class's ShowDialog and otherwise just
 * closes it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using static Ralbevel.ApplicationAssembly.SyreFenAssembly;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Message box of the library: the buttons the flags name; Yes, OK and Apply close with true, No, Cancel and X with false.
    /// </summary>
    public partial class EMMessageDialog : Window
    {
        private WindowInteropHelper helper;
        private bool isModal;

        /// <summary>
        /// For native owner windows: chains to the main constructor with no WPF owner, then sets
        /// the owner handle through WindowInteropHelper.
        /// </summary>
        public EMMessageDialog(IntPtr owner, string message, EMMessageDialogButtons buttons, EMMessageBoxImage image)
            : this(null, message, buttons, image)
        {
            this.helper = new WindowInteropHelper(this);
            this.helper.Owner = owner;
        }

        public EMMessageDialog(Window owner, string message, EMMessageDialogButtons buttons, EMMessageBoxImage image)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.Title = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTitle;
            this.txtHeaderProduct.Text = this.Title;
            this.txtMessage.Text = message;

            // HasFlag tests each button on its own, so a combined value shows several buttons.
            this.btnYes.Visibility = buttons.HasFlag(EMMessageDialogButtons.ButtonYes) ? Visibility.Visible : Visibility.Collapsed;
            this.btnNo.Visibility = buttons.HasFlag(EMMessageDialogButtons.ButtonNo) ? Visibility.Visible : Visibility.Collapsed;
            this.btnOk.Visibility = buttons.HasFlag(EMMessageDialogButtons.ButtonOk) ? Visibility.Visible : Visibility.Collapsed;
            this.btnApply.Visibility = buttons.HasFlag(EMMessageDialogButtons.ButtonApply) ? Visibility.Visible : Visibility.Collapsed;
            this.btnCancel.Visibility = buttons.HasFlag(EMMessageDialogButtons.ButtonCancel) ? Visibility.Visible : Visibility.Collapsed;

            System.Drawing.Icon icon = null;
            switch (image)
            {
                case EMMessageBoxImage.Error: icon = System.Drawing.SystemIcons.Error; break;
                case EMMessageBoxImage.Question: icon = System.Drawing.SystemIcons.Question; break;
                case EMMessageBoxImage.Warning: icon = System.Drawing.SystemIcons.Warning; break;
                case EMMessageBoxImage.Information: icon = System.Drawing.SystemIcons.Information; break;
            }
            // Any other image value leaves no icon, and the image element is collapsed.
            if (icon == null)
            {
                this.imgMessage.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Converts the whole System.Drawing icon into a WPF BitmapSource.
                this.imgMessage.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        /// <summary>The callers also show the dialog modeless (Show), where DialogResult cannot be set.</summary>
        public new bool? ShowDialog()
        {
            // Because it hides rather than overrides, this method runs only when called through an
            // EMMessageDialog reference; a call through Window leaves isModal false.
            this.isModal = true;
            return base.ShowDialog();
        }

        private void Finish(bool result)
        {
            if (this.isModal)
            {
                // Setting DialogResult on a modal window closes it, and the value becomes what
                // ShowDialog returns. On a window opened with Show it would throw.
                this.DialogResult = result;
            }
            else
            {
                this.Close();
            }
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which this MouseLeftButtonDown handler
            // guarantees.
            this.DragMove();
        }

        private void btnTrue_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(true);
        }

        private void btnFalse_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(false);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(false);
        }
    }
}
