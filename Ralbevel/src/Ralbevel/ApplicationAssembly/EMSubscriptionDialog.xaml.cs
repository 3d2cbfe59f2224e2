/*
 * Dialog showing the licence subscription's state. For licence model version 4 it also shows the
 * places, the end date and a list of project numbers with open or create buttons.
 * RefreshSubscription fills all of this from RegSys4 and runs again after a licence key is
 * entered. The numbers array and the list items are rebuilt together, so each item's ID indexes
 * the number its buttons pass to SyreFenAssembly.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Ralbevel.Registration.RegSys4;
using SyreFen.ViewModels;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Shows the subscription of the licence system: state, places, end date and the registered projects
    /// (numbers and names as ';' lists), which open or are created through the SyreFenAssembly events when one
    /// is given. A licence key can be entered; the dialog closes with true only when the subscription is active.
    /// </summary>
    public partial class EMSubscriptionDialog : Window
    {
        private WindowInteropHelper helper;
        private int demodays;
        private int trialdays;
        private EMREGSYSMODEL emRegSysModel;
        private SyreFenAssembly assembly;
        private string[] numbers = new string[0];

        public EMSubscriptionDialog(IntPtr owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, SyreFenAssembly assembly)
            : this(null, demodays, trialdays, emRegSysModel, assembly)
        {
            this.helper = new WindowInteropHelper(this);
            this.helper.Owner = owner;
        }

        public EMSubscriptionDialog(Window owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, SyreFenAssembly assembly)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.demodays = demodays;
            this.trialdays = trialdays;
            this.emRegSysModel = emRegSysModel;
            this.assembly = assembly;
            this.txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            this.txtHeaderInformation.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_SUBSCRIPTION");
            this.DataContext = BuyNowViewModel.Instance;
            this.RefreshSubscription();
        }

        private bool IsSubscriptionActive
        {
            // Any other licence model counts as inactive.
            get { return this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 && RegSys4.Instance.IsSubscriptionActive(); }
        }

        private void RefreshSubscription()
        {
            this.txtSubscriptionState.Text = TranslationManager.Instance.GetString(this.IsSubscriptionActive ? "IDS_DLG_T0_SUBSCRIPTION_ACTIVE" : "IDS_DLG_T0_SUBSCRIPTION_INACTIVE");
            // Other models only get the state text; the remaining fields are left untouched.
            if (this.emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                return;
            }

            RegSys4 regSys4 = RegSys4.Instance;
            // The format receives the available places first, then the total.
            this.txtSubscriptionQuantity.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T2_SUBSCRIPTION_QUANTITY"), regSys4.GetSubscriptionQuantityAvailable(), regSys4.GetSubscriptionQuantityTotal());
            DateTime? endDate = regSys4.GetSubscriptionEndDate();
            this.txtSubscriptionEnd.Text = endDate.HasValue ? string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_SUBSCRIPTION_END"), endDate.Value.ToShortDateString()) : "";

            // Empty entries are dropped from the numbers but not from the names: numbers "A1;B2;"
            // with names "Alpha" give "A1  Alpha" and "B2", since B2 has no name at its index.
            this.numbers = regSys4.GetSubscriptionQuantityNumbers().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string[] names = regSys4.GetSubscriptionQuantityFeatures().Split(';');
            this.listSubscriptions.ItemsSource = this.numbers.Select((number, i) =>
            {
                bool existing = regSys4.IsSubscriptionQuantityExisting(number);
                // Numbers that RegSys4 reports as existing are black and get an Open button; the
                // others are grey and get a Create button. Without an assembly, neither button
                // shows.
                return new ListBoxSubscriptionItem
                {
                    ID = i,
                    Text = i < names.Length ? number + "  " + names[i] : number,
                    TextColor = existing ? Brushes.Black : Brushes.Gray,
                    IsButtonOpenVisible = this.assembly != null && existing,
                    IsButtonCreateVisible = this.assembly != null && !existing
                };
            }).ToList();
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds its list item, whose ID is the index into numbers.
            this.assembly.ExecuteSubscriptionOpenProject(this.numbers[((ListBoxSubscriptionItem)((Button)sender).Tag).ID]);
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            this.assembly.ExecuteSubscriptionCreateProject(this.numbers[((ListBoxSubscriptionItem)((Button)sender).Tag).ID]);
        }

        private void btnEnterLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            // Opens the registration dialog modally and re-reads the subscription once it closes.
            // An activation there closes this dialog with true.
            new EMRegistrationDialog(this, this.demodays, this.trialdays, this.emRegSysModel).ShowDialog();
            this.RefreshSubscription();
            if (this.IsSubscriptionActive)
            {
                this.DialogResult = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The close button still returns true when the subscription is active.
            this.DialogResult = this.IsSubscriptionActive;
        }
    }
}
