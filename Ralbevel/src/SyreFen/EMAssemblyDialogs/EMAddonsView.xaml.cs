using System.Windows;
using System.Windows.Controls;
using SyreFen.ViewModels;

namespace SyreFen.EMAssemblyDialogs
{
    /// <summary>
    /// The add-ons page of the registration dialog: the bought and the available licences of the licence
    /// overview. The dialog hooks btnApply (enter a key) and btnCloseLicense (back or close).
    /// </summary>
    public partial class EMAddonsView : UserControl
    {
        public EMAddonsView()
        {
            this.InitializeComponent();
            this.DataContext = new LicenseOverviewViewModel();
        }

        public void SetAdditionalHeader(string header)
        {
            this.txtAdditionalHeader.Text = header;
            this.txtAdditionalHeader.Visibility = Visibility.Visible;
        }
    }
}
