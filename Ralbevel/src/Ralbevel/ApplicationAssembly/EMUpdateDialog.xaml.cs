/*
 * Dialog that tells whether a program update is available and lets the user open its download or
 * change-log link. The constructor either uses the version and links it was given or reads them
 * from the licence system's update info XML. It then compares the result of GetCurrentVersion with
 * that version through SyreFenAssembly.VersionCheck. The message and the two buttons follow from
 * that comparison and from which links are present.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Offers the program update: Download opens the update link and closes with true (the caller then closes
    /// the program); What's new opens the change log. Without version and link (menu call) they are read from
    /// the update info of the licence system.
    /// </summary>
    public partial class EMUpdateDialog : Window
    {
        private WindowInteropHelper helper;
        private string link;
        private string changelog;

        public EMUpdateDialog(IntPtr owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, string version, string link, string changelog)
            : this(null, demodays, trialdays, emRegSysModel, version, link, changelog)
        {
            this.helper = new WindowInteropHelper(this);
            this.helper.Owner = owner;
        }

        public EMUpdateDialog(Window owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, string version, string link, string changelog)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            this.txtHeaderInformation.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_UPDATE");

            // The update info is read only when both version and link are null. A given changelog
            // is then replaced only if an UpdateInfo element is found.
            if (version == null && link == null)
            {
                // The licence model selects the RegSys4 or the RegSys singleton as the source.
                string updateInfoXML = emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4
                    ? Ralbevel.Registration.RegSys4.RegSys4.Instance.GetUpdateInfoXML()
                    : Ralbevel.Registration.RegSys.RegSys.Instance.GetUpdateInfoXML();
                try
                {
                    // UpdateInfo must be a direct child of the root element. A missing child
                    // element casts to null, which leaves that value unset.
                    XElement updateInfo = XElement.Parse(updateInfoXML).Element("UpdateInfo");
                    if (updateInfo != null)
                    {
                        version = (string)updateInfo.Element("Version");
                        link = (string)updateInfo.Element("Url");
                        changelog = (string)updateInfo.Element("ChangeLogUrl");
                    }
                }
                catch (XmlException ex)
                {
                    // Only malformed XML is caught; version and link then stay null, and the
                    // missing-info text is shown.
                    Trace.WriteLine(string.Format("Couldn't read the update info: {0}", ex.Message), "Ralbevel.ApplicationAssembly.EMUpdateDialog");
                }
            }

            this.link = link;
            this.changelog = changelog;

            string currentVersion = GetCurrentVersion();
            bool newer = SyreFenAssembly.Instance.VersionCheck(currentVersion, version);

            // An empty version wins over the comparison and shows the missing-info text.
            if (string.IsNullOrEmpty(version))
            {
                this.txtUpdateInfo.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_UPDATE_INFO_MISSING");
            }
            else if (newer)
            {
                this.txtUpdateInfo.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T2_UPDATE_AVAILABLE"), version, currentVersion);
            }
            else
            {
                this.txtUpdateInfo.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_UPDATE_NONE"), currentVersion);
            }

            // Download needs both a positive comparison and a link; the change-log button needs
            // only a change-log link.
            this.btnDownload.Visibility = newer && !string.IsNullOrEmpty(link) ? Visibility.Visible : Visibility.Collapsed;
            this.btnChangelog.Visibility = !string.IsNullOrEmpty(changelog) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>The installed version as the About dialog finds it: install.xml, the registry, the entry assembly.</summary>
        private static string GetCurrentVersion()
        {
            try
            {
                // Any failure here, such as a missing file or a missing SetupVersion attribute (a
                // null node), is traced and falls through to the registry.
                XmlDocument xd = new XmlDocument();
                xd.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.xml"));
                return xd.DocumentElement.SelectSingleNode("/InstallData/SetupVersion/@Value").Value;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Couldn't read install.xml: {0}", ex.Message), "Ralbevel.ApplicationAssembly.EMUpdateDialog");
            }

            string registryVersion = AppHelper.Instance.GetRegistryString("", "InstallVersion", null, Registry.LocalMachine, Registry.CurrentUser);
            // An empty or missing InstallVersion value falls back to the entry assembly's version,
            // whose ToString gives all four parts, such as 1.2.0.0.
            return string.IsNullOrEmpty(registryVersion) ? Assembly.GetEntryAssembly().GetName().Version.ToString() : registryVersion;
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start receives the link as its file name; setting DialogResult to true then
            // closes the dialog.
            Process.Start(this.link);
            this.DialogResult = true;
        }

        private void btnChangelog_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(this.changelog);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
