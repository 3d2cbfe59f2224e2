/*
 * Collects a user's name and email, validates the address and sends it as query parameters to a
 * registry-configured URL, which answers with a status code or a serial key. Two constructors feed
 * one setup path: the handle-based one delegates to the Window-based one and then attaches a
 * native owner, and every later message dialog picks its owner from that choice. The registry also
 * chooses the header and content texts, and on success it stores the entered details so that
 * Window_Loaded can prefill them next time. The caller reads SERIAL only after ShowDialog returns
 * true.
 */
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using static Ralbevel.ApplicationAssembly.SyreFenAssembly;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Interaction logic for EMRegistrationEmailDialog.xaml
    /// </summary>
    public partial class EMRegistrationEmailDialog : Window
    {
        /// <summary>
        /// Set only by the handle-based constructor, so a non-null value means a native window owns
        /// this dialog and message boxes must be parented to its handle instead of to Owner.
        /// </summary>
        private WindowInteropHelper helper;
        private EMREGSYSMODEL emRegSysModel;

        /// <summary>
        /// Receives the server's reply when that reply is longer than five characters; stays empty
        /// on every other outcome.
        /// </summary>
        public String SERIAL = "";

        private string sRegisterEmailForFreeSerialKey;

        /// <summary>
        /// Runs the full Window-based setup with a null WPF owner first, then attaches the native
        /// owner through an interop helper.
        /// </summary>
        public EMRegistrationEmailDialog(IntPtr owner, EMREGSYSMODEL emRegSysModel, string message, bool bForceMessage = false) : this(null, emRegSysModel, message, bForceMessage)
        {
            helper = new WindowInteropHelper(this);
            helper.Owner = owner;
        }

        public EMRegistrationEmailDialog(Window owner, EMREGSYSMODEL emRegSysModel, string message, bool bForceMessage = false)
        {
            InitializeComponent();
            Owner = owner;
            this.emRegSysModel = emRegSysModel;

            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            MessageBoxImage.Visibility = Visibility.Visible;
            MessageBoxImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/btn_letter_blue.png"));

            // Looked up in LocalMachine first, then CurrentUser. When null or empty, the dialog
            // shows the caller's message and its request fails like a network error.
            sRegisterEmailForFreeSerialKey = AppHelper.Instance.GetRegistryString("", "RegisterEmailForFreeSerialURL", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            // EM_ADD: 20210202 - Hervorhebung um gratis Serial zu bekommen (17368)
            String sRegisterEmailForFreeSerialType = AppHelper.Instance.GetRegistryString("", "RegisterEmailForFreeSerialType", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            // The registry texts replace the header and content only for the two known type
            // values; any other type leaves the XAML defaults in place.
            if (sRegisterEmailForFreeSerialKey != null && sRegisterEmailForFreeSerialKey.Length > 0)
            {
                // Hervorhebung um gratis Serial zu bekommen
                if (sRegisterEmailForFreeSerialType != null && sRegisterEmailForFreeSerialType == "REGISTERED_DEMO")
                {
                    txtHeaderInformation.Text = TranslationManager.Instance.GetString("IDS_DLG_C0_REGISTRATION_EMAIL_GET_REGISTERED_DEMO");
                    txtContent.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_EMAIL_GET_REGISTERED_DEMO");
                }
                else if (sRegisterEmailForFreeSerialType != null && sRegisterEmailForFreeSerialType == "FREE_FULL")
                {
                    txtHeaderInformation.Text = TranslationManager.Instance.GetString("IDS_DLG_C0_REGISTRATION_EMAIL_GET_FREE_FULLVERSION");
                    txtContent.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_EMAIL_GET_FREE_FULLVERSION");
                }
            }
            else
            {
                txtContent.Text = message;
            }
            // A forced message overrides the registry-chosen text only when it has more than 10
            // characters and does not start with an apostrophe, for example an 11-character
            // sentence; a short message is ignored.
            if (bForceMessage && message.Length > 10 && !message.StartsWith("'"))
            {
                txtContent.Text = message;
            }
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            // Minimizing also minimizes the WPF owner. A native owner set through the helper
            // leaves Owner null and is not minimized.
            if (Owner != null)
            {
                Owner.WindowState = WindowState.Minimized;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        /// <summary>
        /// Treats a successful DNS resolution of a fixed host name as proof of connectivity; any
        /// exception, whatever its cause, counts as offline.
        /// </summary>
        private bool InternetConnection()
        {
            try
            {
                Dns.GetHostEntry("www.vendor.example");
                return true;
            }
            catch
            {
                return false;
            }
        }
        private void txtFirstname_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtLastname.Focus();
                txtLastname.Select(0, 0);
            }
        }
        private void txtLastname_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtEmail.Focus();
                txtEmail.Select(0, 0);
            }
        }
        /// <summary>
        /// Enter submits only when the newsletter box is both visible and checked; otherwise the
        /// user must press Apply.
        /// </summary>
        private void txtEmail_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return && chkNewsletter.IsVisible)
            {
                if (chkNewsletter.IsChecked == true)
                {
                    applyCheckEmailKey();
                }
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            applyCheckEmailKey();
        }

        private void applyCheckEmailKey()
        {
            // The wait cursor is global, so every return path below resets it before showing a
            // message.
            Mouse.OverrideCursor = Cursors.Wait;
            if (InternetConnection() == false)
            {
                Mouse.OverrideCursor = null;
                if (helper == null)
                {
                    EMMessageDialog dlg = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("IDS_DLG_T0_NO_INTERNET").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dlg.ShowDialog();
                }
                else
                {
                    EMMessageDialog dlg = new EMMessageDialog(helper.Handle, TranslationManager.Instance.Translate("IDS_DLG_T0_NO_INTERNET").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dlg.ShowDialog();
                }
                return;
            }
            
            string url = sRegisterEmailForFreeSerialKey ?? string.Empty;
            // Anchored with \A and \Z, so the whole text must be one address, matched
            // case-insensitively.
            Regex txtRegEx = new Regex(@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
            // checking email address correctness
            if (txtEmail.Text == null || txtEmail.Text.Length == 0 || txtRegEx.IsMatch(txtEmail.Text) == false)
            {
                Mouse.OverrideCursor = null;
                if (helper == null)
                {
                    EMMessageDialog dlg = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_INVALID").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dlg.ShowDialog();
                }
                else
                {
                    EMMessageDialog dlg = new EMMessageDialog(helper.Handle, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_INVALID").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dlg.ShowDialog();
                }
                return;
            }
            string lname = txtLastname.Text;
            string fname = txtFirstname.Text;
            string email = txtEmail.Text;
            Boolean include_newsletter = chkNewsletter.IsChecked == true;
            string post_values = "";
            // Each parameter is added with a leading ampersand and appended directly to the URL,
            // so the configured URL is expected to end inside a query string already.
            if (!fname.IsNullOrWhiteSpace())
            {
                post_values += "&firstname=" + Uri.EscapeDataString(fname);
            }
            if (!lname.IsNullOrWhiteSpace())
            {
                post_values += "&lastname=" + Uri.EscapeDataString(lname);
            }
            post_values += "&email=" + Uri.EscapeDataString(email);
            // EM_ADD: 20190528 - Set language param if available
            if (TranslationManager.Instance.CurrentLanguage != null)
            {
                // Culture names use an underscore here, for example de-DE is sent as de_DE.
                String lang = TranslationManager.Instance.CurrentLanguage.Name;
                lang = lang.Replace("-", "_");
                post_values += "&lang=" + lang;
            }
            // A use_abo flag already in the URL is rewritten to match the checkbox, for example
            // use_abo=1 becomes use_abo=0 when the box is unchecked. Only when the URL has no such
            // flag is it appended as a parameter.
            if (url.Contains("use_abo=1") == true)
            {
                if (include_newsletter == false)
                {
                    url = url.Replace("use_abo=1", "use_abo=0");
                }
            }
            else if (url.Contains("use_abo=0") == true)
            {
                if (include_newsletter == true)
                {
                    url = url.Replace("use_abo=0", "use_abo=1");
                }
            }
            else
            {
                post_values += "&use_abo=" + (include_newsletter ? "1" : "0");
            }
            url += post_values;
            string result = "";
            WebClient wc;
            Stream stream;
            StreamReader read;
            try
            {
                wc = new WebClient();
                wc.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                wc.Headers.Add("Cache-Control", "no-cache");
                wc.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                // The response body is read whole and compared as a plain string; the first
                // exception from building or reading the request is logged and turned into the
                // same "0" as a server-side failure.
                stream = wc.OpenRead(url);
                read = new StreamReader(stream);
                result = read.ReadToEnd();
            }
            catch (Exception ex)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, ex.Message);
                result = "0";
            }

            Mouse.OverrideCursor = null;
            // "0" means failure, "1" means the server sent something by email, and a reply of six
            // or more characters is taken as the serial. An empty reply or one of two to five
            // characters closes the dialog with no message.
            if (result == "0")
            {
                if (helper == null)
                {
                    EMMessageDialog dlg = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_ERROR").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dlg.ShowDialog();
                }
                else
                {
                    EMMessageDialog dlg = new EMMessageDialog(helper.Handle, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_ERROR").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dlg.ShowDialog();
                }
                // Setting DialogResult closes the dialog, so each branch below ends the dialog
                // after its message box.
                DialogResult = false;
            }
            else if (result == "1")
            {
                // Stored only on the two success replies, so a failed attempt does not overwrite
                // earlier saved details.
                AppHelper.Instance.SetRegistryString("", "EmailRegistration_Email", email);
                AppHelper.Instance.SetRegistryString("", "EmailRegistration_Name", lname);
                AppHelper.Instance.SetRegistryString("", "EmailRegistration_Firstname", fname);
                if (helper == null)
                {
                    EMMessageDialog dlg = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_SEND").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Information);
                    dlg.ShowDialog();
                }
                else
                {
                    EMMessageDialog dlg = new EMMessageDialog(helper.Handle, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_SEND").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Information);
                    dlg.ShowDialog();
                }
                DialogResult = false;
            }
            else if (result.Length > 5)
            {
                AppHelper.Instance.SetRegistryString("", "EmailRegistration_Email", email);
                AppHelper.Instance.SetRegistryString("", "EmailRegistration_Name", lname);
                AppHelper.Instance.SetRegistryString("", "EmailRegistration_Firstname", fname);
                SERIAL = result;
                DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefills the form only when an email is saved; empty saved names keep whatever the
            // name boxes already contain.
            string email = AppHelper.Instance.GetRegistryString("", "EmailRegistration_Email", null, null);
            if (email != null && email.Length > 0)
            {
                txtEmail.Text = email;
                string name = AppHelper.Instance.GetRegistryString("", "EmailRegistration_Name", null, null);
                txtLastname.Text = (name != null && name.Length > 0? name: txtLastname.Text);
                string firstname = AppHelper.Instance.GetRegistryString("", "EmailRegistration_Firstname", null, null);
                txtFirstname.Text = (firstname != null && firstname.Length > 0? firstname: txtFirstname.Text);
            }
        }
    }
}
