using Ralbevel.Localization;
using System.Windows;
using System.Windows.Controls;

namespace DriverUpdater.UserControls
{
    /// <summary>
    /// Overlay shown while the machine has no network connection. MainWindow creates it before
    /// anything else, so the texts are read only when it is shown.
    /// </summary>
    public partial class NoInternetView : UserControl
    {
        public NoInternetView()
        {
            InitializeComponent();
        }

        private void NoInternetView_Loaded(object sender, RoutedEventArgs e)
        {
            txtNoConnection.Text = MessageView.WithLineBreaks(TranslationManager.Instance.GetString("IDS_MSG_T0_WAITING_NO_INTERNET_CONNECTION"));
            txtWaiting.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_WAITING_FOR_INTERNET_CONNECTION");
        }
    }
}
