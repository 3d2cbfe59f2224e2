/*
 * Dialog that fetches the names of XML profiles from an FTP folder and downloads them all on
 * request. The constructor reads the address and credentials, lists the folder and shows the
 * count. The list, address and credentials stay in fields for the download handler. An empty
 * address or a failed listing leaves the list empty, which hides the download button.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Lists the profile files (*.xml) on the profile server (registry ProfileURL, ProfileUSER, ProfilePW, stored
    /// encrypted or plain as SyreFenAssembly reads them) and downloads them into the common program data folder "Profiles".
    /// </summary>
    public partial class EMProfilesDialog : Window
    {
        private WindowInteropHelper helper;
        private string profileURL;
        private NetworkCredential credentials;
        private List<string> profiles = new List<string>();

        public EMProfilesDialog(IntPtr owner, int demodays, int trialdays)
            : this(null, demodays, trialdays)
        {
            this.helper = new WindowInteropHelper(this);
            this.helper.Owner = owner;
        }

        public EMProfilesDialog(Window owner, int demodays, int trialdays)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            this.txtHeaderInformation.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_PROFILES");

            this.profileURL = ReadProfileSetting("ProfileURL");
            this.credentials = new NetworkCredential(ReadProfileSetting("ProfileUSER"), ReadProfileSetting("ProfilePW"));

            if (!string.IsNullOrEmpty(this.profileURL))
            {
                // All trailing slashes are cut and one is added, so file names can be appended
                // directly in the download.
                this.profileURL = this.profileURL.TrimEnd('/') + "/";
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(this.profileURL);
                ftpRequest.Credentials = this.credentials;
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                try
                {
                    using (StreamReader reader = new StreamReader(ftpRequest.GetResponse().GetResponseStream()))
                    {
                        // Splits on both Windows and Unix line breaks, drops empty lines and keeps
                        // only names ending in .xml in any letter case: "a.xml", "b.txt" and
                        // "C.XML" leave "a.xml" and "C.XML".
                        this.profiles = reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                            .Where(name => name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList();
                    }
                }
                catch (WebException ex)
                {
                    // Only WebException is caught here; the list then stays empty and the dialog
                    // still opens.
                    Trace.WriteLine(string.Format("Couldn't list the profiles: {0}", ex.Message), "Ralbevel.ApplicationAssembly.EMProfilesDialog");
                }
            }

            this.listProfiles.ItemsSource = this.profiles;
            // The translated text receives the number of profiles found as its one argument.
            this.txtProfilesInfo.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_PROFILES_AVAILABLE"), this.profiles.Count);
            this.btnDownload.Visibility = this.profiles.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private static string ReadProfileSetting(string name)
        {
            // Reads the named value through AppHelper, passing both the machine and the user hive.
            string value = AppHelper.Instance.GetRegistryString("", name, null, Registry.LocalMachine, Registry.CurrentUser);
            try
            {
                return Encryption.DecryptString(value, "PROFILE_KEY_PLACEHOLDER");
            }
            catch (Exception)
            {
                return value;
            }
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            string folder = AppHelper.Instance.GetCommonProgramDataFolder("Profiles", true);
            using (WebClient client = new WebClient())
            {
                client.Credentials = this.credentials;
                foreach (string profile in this.profiles)
                {
                    // GetFileName drops any directory part of a listed name, so each file lands
                    // directly in the Profiles folder.
                    client.DownloadFile(this.profileURL + profile, Path.Combine(folder, Path.GetFileName(profile)));
                }
            }
            // Reached only after every file in the list has been downloaded.
            this.txtProfilesInfo.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_PROFILES_DOWNLOADED"), this.profiles.Count);
            this.btnDownload.Visibility = Visibility.Collapsed;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false also closes the dialog.
            this.DialogResult = false;
        }
    }
}
