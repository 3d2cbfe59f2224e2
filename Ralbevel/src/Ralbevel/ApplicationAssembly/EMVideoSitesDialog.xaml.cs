/*
 * Dialog that compares the installed video-sites component with the version on the update list and
 * tells the user the result. The constructor runs VideoSitesVersion.VersionCheck once and reads
 * the server version, current version and update URL that it leaves behind. The download button
 * appears only when a newer version exists and a URL is known, and clicking it opens that URL.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Checks the video-sites component against the update list (VideoSitesVersion) and offers the download
    /// of a newer one.
    /// </summary>
    public partial class EMVideoSitesDialog : Window
    {
        private WindowInteropHelper helper;
        private VideoSitesVersion videoSitesVersion;

        public EMVideoSitesDialog(IntPtr owner, int demodays, int trialdays, HDX4VIDEOSITESVERSION eHDX4VideoSitesVersion)
            : this(null, demodays, trialdays, eHDX4VideoSitesVersion)
        {
            this.helper = new WindowInteropHelper(this);
            this.helper.Owner = owner;
        }

        public EMVideoSitesDialog(Window owner, int demodays, int trialdays, HDX4VIDEOSITESVERSION eHDX4VideoSitesVersion)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            this.txtHeaderInformation.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_VIDEOSITES");

            this.videoSitesVersion = new VideoSitesVersion(eHDX4VideoSitesVersion);
            bool newer = this.videoSitesVersion.VersionCheck();

            // A null server version gives the missing-info message whatever VersionCheck returned,
            // so this case is tested first.
            if (this.videoSitesVersion.sServerVersion == null)
            {
                this.txtVideoSitesInfo.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_UPDATE_INFO_MISSING");
            }
            else if (newer)
            {
                // The server version is passed first and the current version second; the
                // translated text decides where each appears.
                this.txtVideoSitesInfo.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T2_VIDEOSITES_AVAILABLE"), this.videoSitesVersion.sServerVersion, this.videoSitesVersion.sCurrentVersion);
            }
            else
            {
                this.txtVideoSitesInfo.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_VIDEOSITES_NONE"), this.videoSitesVersion.sCurrentVersion);
            }

            // Needs both a newer version and a non-empty URL, so the button stays hidden when
            // there is nothing to open.
            this.btnDownload.Visibility = newer && !string.IsNullOrEmpty(this.videoSitesVersion.sUpdateUrl) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a URL opens it through the shell's default handler. Setting
            // DialogResult to true then closes the dialog.
            Process.Start(this.videoSitesVersion.sUpdateUrl);
            this.DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
