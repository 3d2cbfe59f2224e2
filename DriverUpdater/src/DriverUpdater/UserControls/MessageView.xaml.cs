/*
 * Builds the content of a message overlay: it translates the text and button captions, shows only
 * the buttons the requested MessageBoxButton set calls for, and shows a system icon for the image.
 * Clicking any button hands the result stored in that button's Tag to MainWindow's modal presenter
 * and closes the overlay.
 */
using Ralbevel.Controls;
using Ralbevel.Localization;
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace DriverUpdater.UserControls
{
    /// <summary>
    /// Message overlay for MainWindow's ModalContentPresenter: a button sets the presenter's
    /// ModalResult and hides the overlay.
    /// </summary>
    public partial class MessageView : UserControl
    {
        public MessageView(string text, MessageBoxButton buttons, MessageBoxImage image)
        {
            InitializeComponent();
            txtMessage.Text = WithLineBreaks(text);
            btnOk.Content = TranslationManager.Instance.GetString("IDS_DLG_T0_OK");
            btnCancel.Content = TranslationManager.Instance.GetString("IDS_DLG_T0_CANCEL");
            // OK appears for OK and OKCancel, Yes and No appear together for YesNo and
            // YesNoCancel, and Cancel appears for OKCancel and YesNoCancel. For example,
            // YesNoCancel shows Yes, No and Cancel and hides OK.
            btnOk.Visibility = buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel ? Visibility.Visible : Visibility.Collapsed;
            btnYes.Visibility = btnNo.Visibility = buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            btnCancel.Visibility = buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;

            // Hand and Stop share Error's value, Asterisk shares Information's and Exclamation
            // shares Warning's, so those aliases get the same icons. None gives null.
            Icon icon = image == MessageBoxImage.Error ? SystemIcons.Error
                : image == MessageBoxImage.Question ? SystemIcons.Question
                : image == MessageBoxImage.Warning ? SystemIcons.Warning
                : image == MessageBoxImage.Information ? SystemIcons.Information
                : null;
            if (icon != null)
            {
                // Converts the GDI icon handle into a WPF BitmapSource that the Image control can
                // display.
                imgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            else
            {
                // When there is no icon, the image is collapsed so it takes no space beside the
                // text.
                imgIcon.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>The text with each &lt;LineBreak/&gt; in it, in any of its spellings, as a line break.</summary>
        internal static string WithLineBreaks(string text) => Regex.Replace(text, @"\s*<LineBreak\s*/?>\s*", Environment.NewLine);

        /// <summary>
        /// Every button's Tag must hold a MessageBoxResult, or the cast fails.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ModalContentPresenter presenter = MainWindow.getInstance().modalPresenter;
            // ModalResult is set before IsModal is cleared, so the result is already in place when
            // the overlay closes.
            presenter.ModalResult = (MessageBoxResult)((Button)sender).Tag;
            presenter.IsModal = false;
        }
    }
}
