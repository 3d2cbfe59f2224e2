using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using Ralbevel.ApplicationUtils;
using System;

namespace Ralbevel.ApplicationAssembly
{
	public partial class EMAboutDialog : Window
	{
		#region private declarations

        /// <summary>
        /// This default holds only until the Window constructor overwrites it; the legacy
        /// expiry-date code reads it to decide whether the date panel is shown.
        /// </summary>
        private EMREGSYSMODEL emRegSysModel = EMREGSYSMODEL.EMRegSysModelSerialWithDuration;
        /// <summary>
        /// Set only by the IntPtr constructor, where it attaches the dialog to a native owner
        /// window; the field keeps the helper for the dialog's lifetime.
        /// </summary>
        private WindowInteropHelper helper;
        /// <summary>
        /// Built from the parser edition passed in; here only its assembly name is read, to look up
        /// the parser version.
        /// </summary>
        private VideoSitesVersion videoSitesVersion;
		
		#endregion

        /// <summary>
        /// Chains to the Window constructor with a null Owner, so every control is filled before
        /// the native owner is attached; Owner stays null afterwards, so btnMinimize_Click
        /// minimizes only the dialog.
        /// </summary>
        public EMAboutDialog(IntPtr owner, int demodays, int trialdays, Ralbevel.ApplicationUtils.EMREGSYSMODEL emRegSysModel, Ralbevel.ApplicationUtils.HDX4VIDEOSITESVERSION eHDX4VideoSitesVersion)
            :this(null, demodays, trialdays, emRegSysModel, eHDX4VideoSitesVersion)
        {
            this.helper = new WindowInteropHelper(this);
            this.helper.Owner = owner;
        }

        public EMAboutDialog(Window owner, int demodays, int trialdays, Ralbevel.ApplicationUtils.EMREGSYSMODEL emRegSysModel, Ralbevel.ApplicationUtils.HDX4VIDEOSITESVERSION eHDX4VideoSitesVersion)
		{
			// init dialog
			this.InitializeComponent();
            this.Owner = owner;
            this.emRegSysModel = emRegSysModel;

            //Product Title in Controls setzen
            this.txtHeaderProduct.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTitle;
            this.txtAboutProduct.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTitle;

            //Video Sites Version
            this.videoSitesVersion = new VideoSitesVersion(eHDX4VideoSitesVersion); 

            string sAppVersion = null;
            //1.XML mit Versionsnummer
            string sXmlPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "install.xml");
            // Any failure falls through to the next source instead of aborting the dialog: a
            // missing file, bad XML, or a missing node whose null result makes .Value throw.
            try
            {
                System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
                xd.Load(sXmlPath); 
                sAppVersion = xd.DocumentElement.SelectSingleNode("/InstallData/SetupVersion/@Value").Value;
            }
            catch
            {
                sAppVersion = null;
            }

            //2.Registry 
            if (string.IsNullOrEmpty(sAppVersion))
            {
                //SetupVersion Wert
                sAppVersion = AppHelper.Instance.GetRegistryString("", "InstallVersion", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            }

            //3.Entry Assembly Version
            if (string.IsNullOrEmpty(sAppVersion))
            {
                // Last resort; Version.ToString gives all four parts, e.g. 2.1.0.5.
                sAppVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }

            txtProductVersion.Text = sAppVersion;
            // Parser Version
            try
            {
                // If the lookup throws, for example because the parser assembly is absent, the
                // error is only traced and the field keeps its XAML text.
                txtPortalParserVersion.Text = Ralbevel.ApplicationUtils.AppHelper.GetGACVersion(this.videoSitesVersion.Assemblyname).ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Couldn't get HDX4VideoSites version from GAC: {0}", ex.Message), "Ralbevel.ApplicationAssembly.EMAboutDialog");
            }


            //Regsys  controls handling
            if (emRegSysModel == Ralbevel.ApplicationUtils.EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                // Maps each RegSys4 state to one of four labels, and expired states share the
                // label of their active state; a state not listed here leaves the text unchanged.
                switch (Ralbevel.Registration.RegSys4.RegSys4.Instance.AppState)
                {
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.UNREGISTERED:
                        txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
                        break;
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FREE_DEMO:
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FREE_DEMO_EXPIRED:
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.REGISTERED_DEMO:
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.REGISTERED_DEMO_EXPIRED:
                        txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
                        break;
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FREE_TRIAL:
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FREE_TRIAL_EXPIRED:
                        txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
                        break;
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FULL_EXPIRED:
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FULL:
                        txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");
                        break;
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.SUBSCRIPTION:
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.SUBSCRIPTION_EXPIRED:
                        txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_SUBSCRIPTION");
                        break;
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.PRESS:
                    case Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.PRESS_EXPIRED:
                        txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");
                        break;
                }
            }
            else
            {
                // Legacy path: six separate comparisons, each rereading RegState; a state not
                // among them leaves the text as defined in XAML.
                if (Ralbevel.Registration.RegSys.RegSys.Instance.RegState == Ralbevel.Registration.RegSys.RegSys.RegStates.UNREGISTERED)
                {
                    txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
                }
                if (Ralbevel.Registration.RegSys.RegSys.Instance.RegState == Ralbevel.Registration.RegSys.RegSys.RegStates.FREEDEMO)
                {
                    txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
                }
                if (Ralbevel.Registration.RegSys.RegSys.Instance.RegState == Ralbevel.Registration.RegSys.RegSys.RegStates.FREEDEMO_EXPIRED)
                {
                    txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
                }
                if (Ralbevel.Registration.RegSys.RegSys.Instance.RegState == Ralbevel.Registration.RegSys.RegSys.RegStates.REGISTEREDDEMO)
                {
                    txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
                }
                if (Ralbevel.Registration.RegSys.RegSys.Instance.RegState == Ralbevel.Registration.RegSys.RegSys.RegStates.REGISTEREDDEMO_EXPIRED)
                {
                    txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
                }
                if (Ralbevel.Registration.RegSys.RegSys.Instance.RegState == Ralbevel.Registration.RegSys.RegSys.RegStates.FULL)
                {
                    txtLICENSEType.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");
                }
            }

            //Copyright Controls setzen
            this.txtAboutCopyright.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductCopyright;
            this.txtAboutCompany.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTrademark;

            //gueltig bis
            if (emRegSysModel == Ralbevel.ApplicationUtils.EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                // enddate aus Regsys holen
                try
                {
                    // Called before GetLicenseEndDate. A RegSys4Exception shows a non-modal error
                    // box, and the code still goes on to read the end date.
                    Ralbevel.Registration.RegSys4.RegSys4.Instance.GetLicenseInfoXML();
                }
                catch (Ralbevel.Registration.RegSys4.RegSys4Exception exR4)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Error getting  license info: {0}", exR4.Message), "Ralbevel.ApplicationAssemblies.EMUpdateDialog");
                    EMMessageDialog msgDialog = new EMMessageDialog(this, Ralbevel.Localization.TranslationManager.Instance.Translate("IDS_DLG_T0_ERROR").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    msgDialog.Show();
                }

                DateTime? dtEndDate = Ralbevel.Registration.RegSys4.RegSys4.Instance.GetLicenseEndDate();

                // A null end date means no expiry: the unlimited-time text is shown and the date
                // panel is collapsed.
                if (!dtEndDate.HasValue)
                {
                    this.txtKeyExpireDate.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_LICENSE_VALID_UNLIMITED_TIME");
                    this.panelDate.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Formatted with the current culture's short date pattern.
                    this.txtKeyExpireDate.Text = dtEndDate.Value.ToShortDateString();
                }
            }
            else
            {
                //key expire date
                if (Ralbevel.Registration.RegSys.RegSys.Instance.RegState == Ralbevel.Registration.RegSys.RegSys.RegStates.FULL)
                {
                    // Legacy full license: the shown date is now plus RemainingUpdateDays, so 30
                    // remaining days gives the date 30 days from today, and a negative count gives
                    // a past date.
                    DateTime dt = DateTime.Now;
                    dt = dt.AddDays(Ralbevel.Registration.RegSys.RegSys.Instance.RemainingUpdateDays);
                    this.txtKeyExpireDate.Text = dt.ToShortDateString();

                    // The date panel shows only for the serial-with-duration model; this reads the
                    // field, which the constructor set from the parameter.
                    if (this.emRegSysModel == Ralbevel.ApplicationUtils.EMREGSYSMODEL.EMRegSysModelSerialWithDuration)
                    {
                        this.panelDate.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.panelDate.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // Any non-full state counts from RemainingDemoDays and leaves panelDate's
                    // visibility as it is.
                    DateTime dt = DateTime.Now;
                    dt = dt.AddDays(Ralbevel.Registration.RegSys.RegSys.Instance.RemainingDemoDays);
                    this.txtKeyExpireDate.Text = dt.ToShortDateString();
                }
            }
            

            //EULA Button
            if(string.IsNullOrEmpty(Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "LicenseURL", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })))
            {
                // An empty or missing LicenseURL lookup hides the button; btnEula_Click repeats
                // the same lookup when clicked.
                this.btnEula.Visibility = Visibility.Collapsed;
            }

            //Private Policy Button
            if (string.IsNullOrEmpty(Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "PrivacyPolicyURL", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })))
            {
                // Same rule as the EULA button, applied to PrivacyPolicyURL.
                this.btnPrivacyPolicy.Visibility = Visibility.Collapsed;
            }
		}

		~EMAboutDialog()
		{
		}

		private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// DragMove throws InvalidOperationException unless the left mouse button is down,
				// so the failure is swallowed to keep the header click harmless.
				DragMove();
			}
			catch (System.Exception) { } // Vorsichtsmaßnahme
		}

		private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog; the check keeps a
			// result that was already set from being overwritten.
			if(!this.DialogResult.HasValue)
			{
				this.DialogResult = false;
			}
		}

		private void btnMinimize_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.WindowState = System.Windows.WindowState.Minimized;
			// Also minimizes the WPF owner. With the IntPtr constructor Owner is null, so only the
			// dialog is minimized.
			if(this.Owner != null)
			{
				this.Owner.WindowState = System.Windows.WindowState.Minimized;
			}
		}

		private void btnEula_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// The URL is read again at click time rather than taken from the constructor;
			// Process.Start hands it to the shell, which opens it with the default handler.
			string sLink = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "LicenseURL", null, new RegistryKey[] {Registry.LocalMachine,Registry.CurrentUser} );
			if(sLink != null) { Process.Start(sLink); }			
		}

        private void btnPrivacyPolicy_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Same lookup-then-open pattern as btnEula_Click, using PrivacyPolicyURL.
			string sLink = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "PrivacyPolicyURL", null, new RegistryKey[] {Registry.LocalMachine,Registry.CurrentUser} );
			if(sLink != null) { Process.Start(sLink); }			
		}

		private void btnCloseAbout_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void txtAboutCompany_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The trademark text goes straight to Process.Start, so a click only does something
			// when that text is something the shell can open; null or empty does nothing.
			string ProductTrademark = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTrademark;
			
			if(ProductTrademark != null
				&& ProductTrademark.Length > 0)
			{
				Process.Start(ProductTrademark);	
			}
		}
	}
}
