/*
 * Runs a license registration window. It reads product URLs from the registry, picks which acquire
 * buttons to show, lets the user type or paste a five-part key, and registers it through either
 * the RegSys4 engine or the older RegSys engine, chosen by emRegSysModel. Window_Loaded must run
 * InitRegistrationType before RefreshRegistrationDialog: the first sets the baseline buttons from
 * configuration, and the second overrides them from the engine's current license state. Key
 * checks, email requests and the add-ons overview all lead back to RefreshRegistrationDialog or to
 * the start panel. Message and email dialogs are parented to the WPF Owner, or to native handles
 * when windowOwnerHelper is set.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;

namespace Ralbevel.ApplicationAssembly
{
  using Ralbevel.ApplicationUtils;
  using Ralbevel.Localization;
  using Ralbevel.Registration.RegSys;
  using Ralbevel.Registration.RegSys4;
  using System.Text.RegularExpressions;

  /// <summary>
  /// Interaction logic for EMRegistrationDialog
  /// </summary>
  public partial class EMRegistrationDialog : Window
  {
    /// <summary>
    /// Stays null unless the IntPtr constructor runs. Every message and email dialog below tests it
    /// to choose between the WPF Owner and native window handles as parent, so it doubles as the
    /// flag for native-owner mode.
    /// </summary>
    private System.Windows.Interop.WindowInteropHelper windowOwnerHelper = null;

    /// <summary>
    /// Resolved once in InitRegistrationType from whichever registry URLs exist. It only decides
    /// the initial set of acquire buttons: free alone, demo plus buy, or buy alone. e_NOT_DEFINED
    /// shows none of them.
    /// </summary>
    private enum RegistrationType
    {
      e_NOT_DEFINED = -1,
      e_FREE_VERSION = 0,
      e_FULL_WITH_DEMO = 1,
      e_FULL_WITHOUT_DEMO = 2
    }

    /// <summary>
    /// Probed once in the constructor and used only to decide whether Window_Loaded fetches news.
    /// The acquire buttons ignore it and probe the connection again when clicked, so a connection
    /// that drops after opening is still noticed there.
    /// </summary>
    private bool isConnected = false;

    /// <summary>
    /// When false, the bottom button stack is hidden on load, and btnClose_Click ends the dialog
    /// with a result that reflects the current registration state.
    /// </summary>
    private bool closeAble = false;
    /// <summary>
    /// When true, the dialog opens directly on the add-ons overview, and closing that overview
    /// closes the whole window if closeAble is also true.
    /// </summary>
    private bool showInitialLicenseOverview = false;

    private int demoDays = 2;
    private int trialDays = 5;
    private RegistrationType registerType = RegistrationType.e_NOT_DEFINED;

    /// <summary>
    /// Optional extra header text for the add-ons view; a null or empty value leaves the view's
    /// header untouched.
    /// </summary>
    private string sAdditionalMessage;
    /// <summary>
    /// Read from the registry in InitRegistrationType, where null means the entry is absent. Its
    /// text is compared against REGISTERED_DEMO, FREE_FULL and FULL to override the registration
    /// type, but only when the free-serial URL is also non-empty.
    /// </summary>
    private string sRegisterEmailForFreeSerialTypeKey;
    private string sRegisterEmailForFreeSerialKey;
    /// <summary>
    /// Read only when the RegSys4 state is FREE_APP_DEMO or PREACTIVATED. When non-empty, it shows
    /// the email field and switches btnCheckKey_Click to the pre-registration path, which requires
    /// an email address.
    /// </summary>
    private string sRegisterEmailForExistingSerialKey;
    private string sTrialKey;
    /// <summary>
    /// Set only for the RegSys4 model. When no BuyURL registry entry exists, it falls back to the
    /// vendor registry lookup further down.
    /// </summary>
    private string sBuyKey;
    private string sFreeKey;
    /// <summary>
    /// Selects the registration engine: Version4 uses the RegSys4 singleton, and any other value
    /// uses the RegSys singleton. SerialWithDuration additionally starts with the expiry date panel
    /// visible.
    /// </summary>
    private EMREGSYSMODEL emRegSysModel;

    /// <summary>
    /// Stores the settings, probes the connection and wires the add-ons view's buttons. When a
    /// serial is given, it prefills the key boxes, opens the key panel and locks the boxes for
    /// editing. A serial that fails the pattern simply returns; every field is already set by then,
    /// so the dialog still works with an empty key panel.
    /// </summary>
    public EMRegistrationDialog(Window owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, string serial = null, bool closeAble = true, bool showInitialLicenseOverview = false, string sAdditionalMessage = "")
    {
      this.InitializeComponent();

      this.showInitialLicenseOverview = showInitialLicenseOverview;
      this.sAdditionalMessage = sAdditionalMessage;

      this.closeAble = closeAble;
      this.Owner = owner;

      this.demoDays = demodays;
      this.trialDays = trialdays;
      this.emRegSysModel = emRegSysModel;

      // Update Product Name for Header
      this.txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
      // The key feedback row stays hidden until btnCheckKey_Click has a result to show in it.
      this.dockKeyInfo.Visibility = Visibility.Collapsed;

      // Check if internet connectio is established
      this.isConnected = HasInternetConnection();

      // The add-ons view is a separate child control, so its own Apply and Close buttons are
      // routed into this window's handlers, which switch the panels back.
      this.addonsView.btnApply.Click += this.btnApply_Addons_Click;
      this.addonsView.btnCloseLicense.Click += this.btnCloseLicense_Addons_Click;

      // Null and empty serials skip prefilling entirely and leave the start panel as the first
      // view.
      if (serial != null)
      {
        if (serial.Length > 0)
        {
          // Try to match the regexpres

          string sKey = Regex.Match(serial, "[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}", RegexOptions.IgnoreCase).Value.ToUpper();

          // Regex.Match yields an empty Value when nothing matches, so any text without a
          // five-group key returns here. Because of IgnoreCase, a lowercase key such as
          // ab12cd-ef34gh-... is accepted and then upper-cased. Only the matched substring is
          // kept, so labels or spaces around the key are dropped.
          if (string.IsNullOrEmpty(sKey))
          {
            // Key non valid
            return;
          }

          // Split the key and validate the content
          string[] split = sKey.Split('-');

          // Any match is 5 × 6 characters plus 4 hyphens, which is 34, and it splits into exactly
          // 5 parts, so every non-empty match passes both of these checks.
          if (sKey.Length != 34)
          {
            return;
          }

          if (split.Length != 5)
          {
            return;
          }

          // Each box receives one six-character group, in order from left to right.
          this.txtKey1.Text = split[0];
          this.txtKey2.Text = split[1];
          this.txtKey3.Text = split[2];
          this.txtKey4.Text = split[3];
          this.txtKey5.Text = split[4];

          // Reuses the Enter License Key handler to show the key panel and disable the start
          // panel; that handler does not read the event argument, so null is acceptable.
          btnEnterLicenseKey_Click(btnEnterLicenseKey, null);

          this.RegisterHeaderText.Text = TranslationManager.Instance.Translate("IDS_DLG_T0_YOUR_LICENSEKEY").ToString();
          // Disabling clipboard import and making the boxes read-only fixes the prefilled key, so
          // the user can only submit it. btnCheckKey_Click unlocks both again if RegSys4 throws.
          this.btnCopyFromClipboard.IsEnabled = false;

          this.txtKey1.IsReadOnly = true;
          this.txtKey2.IsReadOnly = true;
          this.txtKey3.IsReadOnly = true;
          this.txtKey4.IsReadOnly = true;
          this.txtKey5.IsReadOnly = true;
        }
      }
    }

    /// <summary>
    /// Serves hosts that supply a native window handle. The chained constructor runs with no WPF
    /// owner, and then the interop helper assigns the native owner. From then on, a non-null
    /// windowOwnerHelper is what the other methods test to pick native parenting.
    /// </summary>
    public EMRegistrationDialog(IntPtr owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, string serial = null, bool closeAble = true, bool showInitialLicenseOverview = false, string sAdditionalMessage = "")
      : this(null, demodays, trialdays, emRegSysModel, serial, closeAble, showInitialLicenseOverview, sAdditionalMessage)
    {
      this.windowOwnerHelper = new System.Windows.Interop.WindowInteropHelper(this);
      this.windowOwnerHelper.Owner = owner;
    }

    /// <summary>
    /// Order matters here. InitRegistrationType sets the configuration-based buttons, and
    /// RefreshRegistrationDialog then adjusts them for the license state. Only after both have run
    /// does btnGetFreeLicense.IsVisible reflect whether the automatic free-license prompt applies.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // The message button and grid start hidden; LoadNews shows them only when news can be
      // fetched.
      this.btnMessage.Visibility = Visibility.Hidden;
      this.gridMessages.Visibility = Visibility.Hidden;

      // In non-closable mode the start and acquire stack disappears; only the key panel and the
      // close path in btnClose_Click remain.
      if (this.closeAble == false)
      {
        this.stackButtons.Visibility = Visibility.Hidden;
      }

      this.InitRegistrationType();

      this.RefreshRegistrationDialog();

      // Load the News ( if internet connection is available )
      try
      {
        // News needs both the constructor's connection probe and the shared view model's message
        // setting. Any exception thrown while fetching or parsing is traced, and the dialog
        // carries on without news.
        if (isConnected && (SyreFen.ViewModels.SyreFenViewModel.Instance.MessagesVisibility == Visibility.Visible))
        {
          this.LoadNews();
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine(string.Format("Couldn't get the news: {0}", ex.Message), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
      }

      // When no registration email is stored, the RegSys4 model is active and the free-license
      // button is visible, the email registration flow opens automatically on first load.
      string strEmailRegistration = AppHelper.Instance.GetRegistryString("", "EmailRegistration_Email");
      if ((strEmailRegistration == null) || (strEmailRegistration.Length == 0))
      {
        if (btnGetFreeLicense.IsVisible && emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 && RegSys4.Instance != null)
        {
          this.btnGetFreeLicense_Click(sender, e);
        }
      }

      // Switching to the overview last means it hides a start panel that the steps above have
      // already filled in.
      if (this.showInitialLicenseOverview == true)
      {
        this.ShowLicenseOverview();
      }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
    }

    /// <summary>
    /// DragMove throws when the left mouse button is no longer down. The exception is swallowed, so
    /// in that case the window simply does not move.
    /// </summary>
    private void gridHeader_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      try
      {
        this.DragMove();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Minimizes the WPF owner as well, so the dialog and its owner go to the taskbar together.
    /// With only a native owner, Owner is null and nothing else is minimized.
    /// </summary>
    private void btnMinimize_Click(object sender, RoutedEventArgs e)
    {
      this.WindowState = WindowState.Minimized;

      if (this.Owner != null)
      {
        this.Owner.WindowState = WindowState.Minimized;
      }
    }

    /// <summary>
    /// Only the non-closable case is handled here. Setting DialogResult ends the modal dialog: true
    /// when RegSys4 reports FULL, or when the older engine reports REGISTERED, and false otherwise.
    /// The RegSys4 branch is taken only when that model is selected and its instance exists; in
    /// every other case the older engine's instance is consulted.
    /// </summary>
    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      if (this.closeAble == false)
      {
        if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 && RegSys4.Instance != null)
        {
          // Start the application if fully registered
          if (RegSys4.Instance.AppState == RegSys4.ApplicationState.FULL)
          {
            DialogResult = true;
            return;
          }

          DialogResult = false;
          return;
        }

        // Start the application if Registered
        if (Registration.RegSys.RegSys.Instance.RegState == Registration.RegSys.RegSys.RegStates.REGISTERED)
        {
          DialogResult = true;
          return;
        }

        DialogResult = false;
        return;
      }
    }

    /// <summary>
    /// Treats a successful DNS resolution of a fixed host as connectivity. Any exception, including
    /// a resolution failure, yields false. The lookup is synchronous, so a slow resolver delays the
    /// caller on the UI thread.
    /// </summary>
    private bool HasInternetConnection()
    {
      try
      {
        System.Net.Dns.GetHostEntry("www.ralbevel.example");
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Sets the baseline acquire buttons from configuration. Each later assignment to registerType
    /// overrides the earlier one: FreeURL gives free, BuyURL gives buy only, and TrialURL gives
    /// demo plus buy. A non-empty free-serial URL with a recognised type string overrides all
    /// three. For example, FreeURL and TrialURL both present with no email URL yield
    /// e_FULL_WITH_DEMO, so Get Demo and Buy show but Get Free does not.
    /// </summary>
    private void InitRegistrationType()
    {
      // Enter License Key is always offered. Every other button starts collapsed and is shown
      // either at the end of this method or by RefreshRegistrationDialog.
      this.btnEnterLicenseKey.Visibility = Visibility.Visible;
      this.btnStartDemoVersion.Visibility = Visibility.Collapsed;
      this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
      this.btnBuyFullVersion.Visibility = Visibility.Collapsed;
      this.btnGetFreeLicense.Visibility = Visibility.Collapsed;
      this.btnStartFullVersion.Visibility = Visibility.Collapsed;

      // Each lookup passes the machine hive and then the user hive. A missing entry comes back as
      // null, which the checks below treat as not configured.
      this.sFreeKey = AppHelper.Instance.GetRegistryString("", "FreeURL", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
      this.sTrialKey = AppHelper.Instance.GetRegistryString("", "TrialURL", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
      this.sRegisterEmailForFreeSerialKey = AppHelper.Instance.GetRegistryString("", "RegisterEmailForFreeSerialURL", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });

      // The buy URL, the free-serial type and the existing-serial URL are read only under RegSys4.
      // Under the older engine, registerType can therefore come only from the free, trial or
      // free-serial URLs.
      if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
      {
        if (RegSys4.Instance != null)
        {
          if (RegSys4.Instance.GetApplicationState() == RegSys4.ApplicationState.FREE_APP_DEMO ||
              RegSys4.Instance.GetApplicationState() == RegSys4.ApplicationState.PREACTIVATED)
          {
            // Read only in the two states where a serial can still be pre-registered against an
            // email address.
            this.sRegisterEmailForExistingSerialKey = AppHelper.Instance.GetRegistryString("", "RegisterEmailForExistingSerialURL", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
          }

          this.sRegisterEmailForFreeSerialTypeKey = AppHelper.Instance.GetRegistryString("", "RegisterEmailForFreeSerialType", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });

          this.sBuyKey = AppHelper.Instance.GetRegistryString("", "BuyURL", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
          // With no configured BuyURL, the vendor registry lookup is tried; if it returns null,
          // sBuyKey stays null and buy-only is not selected.
          if (this.sBuyKey == null)
          {
            string buyURL = this.CheckDigitalRiverBuyNow();
            if (buyURL != null)
            {
              this.sBuyKey = buyURL;
            }
          }
        }
      }

      if (this.sFreeKey != null)
      {
        this.registerType = RegistrationType.e_FREE_VERSION;
      }

      if (this.sBuyKey != null)
      {
        this.registerType = RegistrationType.e_FULL_WITHOUT_DEMO;
      }

      if (this.sTrialKey != null)
      {
        this.registerType = RegistrationType.e_FULL_WITH_DEMO;
      }

      // A missing or unrecognised type string leaves the value chosen above unchanged, even though
      // the free-serial URL itself is set.
      if (this.sRegisterEmailForFreeSerialKey != null && this.sRegisterEmailForFreeSerialKey.Length > 0)
      {
        if (this.sRegisterEmailForFreeSerialTypeKey != null && this.sRegisterEmailForFreeSerialTypeKey == "REGISTERED_DEMO")
        {
          this.registerType = RegistrationType.e_FULL_WITH_DEMO;
        }
        else if (this.sRegisterEmailForFreeSerialTypeKey != null && this.sRegisterEmailForFreeSerialTypeKey == "FREE_FULL")
        {
          this.registerType = RegistrationType.e_FREE_VERSION;
        }
        else if (this.sRegisterEmailForFreeSerialTypeKey != null && this.sRegisterEmailForFreeSerialTypeKey == "FULL")
        {
          this.registerType = RegistrationType.e_FULL_WITHOUT_DEMO;
        }
      }

      // The chosen type shows its buttons here. RefreshRegistrationDialog may hide some of them
      // again for the current license state.
      if (this.registerType == RegistrationType.e_FREE_VERSION)
      {
        this.btnGetFreeLicense.Visibility = Visibility.Visible;
      }
      else if (this.registerType == RegistrationType.e_FULL_WITHOUT_DEMO)
      {
        this.btnBuyFullVersion.Visibility = Visibility.Visible;
      }
      else if (this.registerType == RegistrationType.e_FULL_WITH_DEMO)
      {
        this.btnGetDemoLicense.Visibility = Visibility.Visible;
        this.btnBuyFullVersion.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Builds a relative key path under Software from fixed vendor segments, then ProductTitle,
    /// then a final 0 segment. Path.Combine joins them with backslashes, which match the registry's
    /// separators. The machine hive is tried before the user hive, and the first string-typed
    /// BuyURL wins. Returns null when neither hive has one.
    /// </summary>
    private string CheckDigitalRiverBuyNow()
    {
      string buyURL = null;
      string swpKey = System.IO.Path.Combine("Software", "Digital River", "SoftwarePassport", "Ralbevel Media GmbH");
      swpKey = System.IO.Path.Combine(swpKey, AppHelper.Instance.ProductTitle, "0");

      RegistryKey[] keys = { Registry.LocalMachine, Registry.CurrentUser };
      foreach (var key in keys)
      {
        try
        {
          // OpenSubKey returns null when the key is absent, and the using block releases the key
          // handle on each pass of the loop.
          using (RegistryKey swpSubKey = key.OpenSubKey(swpKey))
          {
            if (swpSubKey != null)
            {
              // GetValueKind throws when BuyURL does not exist under the key. The catch traces
              // that and the loop moves on to the next hive. A BuyURL of any non-string kind is
              // skipped without error.
              if (swpSubKey.GetValueKind("BuyURL") == RegistryValueKind.String)
              {
                buyURL = (string)swpSubKey.GetValue("BuyURL");
                break;
              }
            }
          }
        }
        catch (Exception ex)
        {
          Trace.WriteLine(ex.Message, "Ralbevel.ApplicationAssembly.EMRegistrationDialog " + System.IO.Path.Combine(swpKey, "BuyURL"));
        }
      }

      return buyURL;
    }

    /// <summary>
    /// Shows the key panel and disables the start panel behind it, so only key entry is usable.
    /// btnCloseLicense_Click reverses exactly these three settings.
    /// </summary>
    private void btnEnterLicenseKey_Click(object sender, RoutedEventArgs e)
    {
      this.borderLicense.Visibility = Visibility.Visible;
      this.borderStart.IsEnabled = false;
      this.btnMessage.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Under RegSys4 with a valid free-serial URL, this collects an email through
    /// EMRegistrationEmailDialog and prefills the serial it returns; it always returns after that
    /// branch. Otherwise it hands the configured free URL, or an existing file path, to the shell,
    /// and only traces when neither applies.
    /// </summary>
    private void btnGetFreeLicense_Click(object sender, RoutedEventArgs e)
    {
      if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
      {
        if (RegSys4.Instance != null && this.sRegisterEmailForFreeSerialKey != null && this.sRegisterEmailForFreeSerialKey.IsValidUrl())
        {
          // The offline check applies only in FREE_APP_DEMO; in other states the email dialog
          // opens even without a connection.
          if (this.HasInternetConnection() == false && RegSys4.Instance.GetApplicationState() == RegSys4.ApplicationState.FREE_APP_DEMO)
          {
            // Couldn't connect to Internet
            if (this.windowOwnerHelper == null)
            {
              // With a WPF owner, the error dialog uses that owner. With a native owner, it is
              // parented to this window's own handle instead.
              EMMessageDialog dlgMsg = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("IDS_MSG_T0_INTERNETCONNECTION_FAILED").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
              dlgMsg.ShowDialog();
            }
            else
            {
              EMMessageDialog dlgMsg = new EMMessageDialog(this.windowOwnerHelper.Handle, TranslationManager.Instance.Translate("IDS_MSG_T0_INTERNETCONNECTION_FAILED").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
              dlgMsg.ShowDialog();
            }
            return;
          }

          EMRegistrationEmailDialog emailDialog = null;
          bool? result = null;
          // Both branches build the same text and differ only in the owner handed to the email
          // dialog: the WPF Owner, or the native owner handle.
          if (this.windowOwnerHelper == null)
          {
            // FREE_APP_DEMO switches to the variant text for the no-default-license case. The
            // chosen text is then passed through CallEmRegSysReflection and converted to a string
            // before the dialog shows it.
            string registrationText = TranslationManager.Instance.GetString("IDS_DLG_RE_REGISTRATION_EMAIL_TEXT");
            if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
              if (RegSys4.Instance.GetApplicationState() == RegSys4.ApplicationState.FREE_APP_DEMO)
              {
                registrationText = TranslationManager.Instance.GetString("IDS_DLG_RE_REGISTRATION_EMAIL_TEXT_NODEFAULT_LICENSE");
              }
            }

            registrationText = SyreFenAssembly.Instance.CallEmRegSysReflection(registrationText).ToString();

            emailDialog = new EMRegistrationEmailDialog(this.Owner, this.emRegSysModel, registrationText, false);
            result = emailDialog.ShowDialog();
          }
          else
          {
            string registrationText = TranslationManager.Instance.GetString("IDS_DLG_RE_REGISTRATION_EMAIL_TEXT");
            if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
              if (RegSys4.Instance.GetApplicationState() == RegSys4.ApplicationState.FREE_APP_DEMO)
              {
                registrationText = TranslationManager.Instance.GetString("IDS_DLG_RE_REGISTRATION_EMAIL_TEXT_NODEFAULT_LICENSE");
              }
            }

            registrationText = SyreFenAssembly.Instance.CallEmRegSysReflection(registrationText).ToString();

            emailDialog = new EMRegistrationEmailDialog(this.windowOwnerHelper.Owner, this.emRegSysModel, registrationText, false);
            result = emailDialog.ShowDialog();
          }

          // ShowDialog returns false or null when the email dialog is cancelled, which leaves the
          // key boxes untouched.
          if (result.HasValue && result == true)
          {
            // Uses the same extraction and lock-down as the constructor. The first five-group key
            // in SERIAL is upper-cased and split into the boxes, the key panel is shown, and
            // editing is locked. A SERIAL without a match returns quietly.
            if ((emailDialog.SERIAL != null) && (emailDialog.SERIAL.Length > 0))
            {
              // Try to match the regexpres

              string sKey = Regex.Match(emailDialog.SERIAL, "[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}", RegexOptions.IgnoreCase).Value.ToUpper();

              if (string.IsNullOrEmpty(sKey))
              {
                // Key non valid
                return;
              }

              // Split the key and validate the content
              string[] split = sKey.Split('-');

              if (sKey.Length != 34)
              {
                return;
              }

              if (split.Length != 5)
              {
                return;
              }

              this.txtKey1.Text = split[0];
              this.txtKey2.Text = split[1];
              this.txtKey3.Text = split[2];
              this.txtKey4.Text = split[3];
              this.txtKey5.Text = split[4];

              btnEnterLicenseKey_Click(btnEnterLicenseKey, null);

              this.RegisterHeaderText.Text = TranslationManager.Instance.Translate("IDS_DLG_T0_YOUR_LICENSEKEY").ToString();
              this.btnCopyFromClipboard.IsEnabled = false;

              this.txtKey1.IsReadOnly = true;
              this.txtKey2.IsReadOnly = true;
              this.txtKey3.IsReadOnly = true;
              this.txtKey4.IsReadOnly = true;
              this.txtKey5.IsReadOnly = true;
            }
          }

          // In this mode the email flow takes the place of the shell fallback below, even when the
          // email dialog was cancelled.
          return;
        }
      }

      // A valid URL is preferred over a file path, and a path is started only if the file exists.
      // Process.Start hands the string to the shell, so a URL opens in the default browser.
      if (this.sFreeKey != null && this.sFreeKey.IsValidUrl())
      {
        Process.Start(this.sFreeKey);
      }
      else if (this.sFreeKey != null && this.sFreeKey.IsValidPath() && System.IO.File.Exists(this.sFreeKey))
      {
        Process.Start(this.sFreeKey);
      }
      else
      {
        Trace.WriteLine(string.Format("FreeKey URL '{0}' is not a valid URL!", this.sFreeKey), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
      }
    }

    /// <summary>
    /// Mirrors the free-license flow with two differences: the offline check applies in every
    /// RegSys4 state, and the registration text is built once before the owner is chosen. Without
    /// the RegSys4 email route, it opens TrialURL when that is valid and otherwise falls back to
    /// the free path.
    /// </summary>
    private void btnGetDemoLicense_Click(object sender, RoutedEventArgs e)
    {
      if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
      {
        if (RegSys4.Instance != null && this.sRegisterEmailForFreeSerialKey != null && this.sRegisterEmailForFreeSerialKey.IsValidUrl())
        {
          if (this.HasInternetConnection() == false)
          {
            // Couldn't connect to Internet
            if (this.windowOwnerHelper == null)
            {
              EMMessageDialog dlgMsg = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("IDS_MSG_T0_INTERNETCONNECTION_FAILED").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
              dlgMsg.ShowDialog();
            }
            else
            {
              EMMessageDialog dlgMsg = new EMMessageDialog(this.windowOwnerHelper.Handle, TranslationManager.Instance.Translate("IDS_MSG_T0_INTERNETCONNECTION_FAILED").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
              dlgMsg.ShowDialog();
            }
            return;
          }

          EMRegistrationEmailDialog emailDialog = null;
          bool? result = null;
          // The default text changes only in FREE_APP_DEMO. CallEmRegSysReflection then processes
          // whichever text was picked before it reaches the email dialog.
          string registrationText = TranslationManager.Instance.GetString("IDS_DLG_RE_REGISTRATION_EMAIL_TEXT");
          if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
          {
            if (RegSys4.Instance.GetApplicationState() == RegSys4.ApplicationState.FREE_APP_DEMO)
            {
              registrationText = TranslationManager.Instance.GetString("IDS_DLG_RE_REGISTRATION_EMAIL_TEXT_NODEFAULT_LICENSE");
            }
          }

          registrationText = SyreFenAssembly.Instance.CallEmRegSysReflection(registrationText).ToString();

          if (this.windowOwnerHelper == null)
          {
            emailDialog = new EMRegistrationEmailDialog(this.Owner, this.emRegSysModel, registrationText, false);

            result = emailDialog.ShowDialog();
          }
          else
          {
            emailDialog = new EMRegistrationEmailDialog(this.windowOwnerHelper.Owner, this.emRegSysModel, registrationText, false);

            result = emailDialog.ShowDialog();
          }

          // On success, the first key pattern found in SERIAL fills and locks the boxes, exactly
          // as in the free-license handler.
          if (result.HasValue && result == true)
          {
            if ((emailDialog.SERIAL != null) && (emailDialog.SERIAL.Length > 0))
            {
              // Try to match the regexpres

              string sKey = Regex.Match(emailDialog.SERIAL, "[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}", RegexOptions.IgnoreCase).Value.ToUpper();

              if (string.IsNullOrEmpty(sKey))
              {
                // Key non valid
                return;
              }

              // Split the key and validate the content
              string[] split = sKey.Split('-');

              if (sKey.Length != 34)
              {
                return;
              }

              if (split.Length != 5)
              {
                return;
              }

              this.txtKey1.Text = split[0];
              this.txtKey2.Text = split[1];
              this.txtKey3.Text = split[2];
              this.txtKey4.Text = split[3];
              this.txtKey5.Text = split[4];

              btnEnterLicenseKey_Click(btnEnterLicenseKey, null);

              this.RegisterHeaderText.Text = TranslationManager.Instance.Translate("IDS_DLG_T0_YOUR_LICENSEKEY").ToString();
              this.btnCopyFromClipboard.IsEnabled = false;

              this.txtKey1.IsReadOnly = true;
              this.txtKey2.IsReadOnly = true;
              this.txtKey3.IsReadOnly = true;
              this.txtKey4.IsReadOnly = true;
              this.txtKey5.IsReadOnly = true;
            }
          }

          // Returning here skips the trial URL fallback whenever the RegSys4 email route was
          // available.
          return;
        }
      }

      if (this.sTrialKey != null && this.sTrialKey.IsValidUrl())
      {
        Process.Start(this.sTrialKey);
      }
      else if (this.sFreeKey != null && this.sFreeKey.IsValidPath())
      {
        Process.Start(this.sFreeKey);
      }
      else
      {
        Trace.WriteLine(string.Format("Trial URL '{0}' is not a valid URL!", this.sTrialKey), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
      }
    }

    /// <summary>
    /// Opens the buy URL when it is valid and otherwise sFreeKey as a path; the trace records only
    /// the buy value.
    /// </summary>
    private void btnBuyFullVersion_Click(object sender, RoutedEventArgs e)
    {
      if (this.sBuyKey != null && this.sBuyKey.IsValidUrl())
      {
        Process.Start(this.sBuyKey);
      }
      else if (this.sFreeKey != null && this.sFreeKey.IsValidPath())
      {
        Process.Start(this.sFreeKey);
      }
      else
      {
        Trace.WriteLine(string.Format("Buy URL '{0}' is not a valid URL!", this.sBuyKey), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
      }
    }

    /// <summary>
    /// Both start buttons end the modal dialog with true, which tells the caller to run the
    /// application. Which of the two is visible is decided by RefreshRegistrationDialog.
    /// </summary>
    private void btnStartDemoVersion_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
    }

    private void btnStartFullVersion_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
    }

    /// <summary>
    /// Imports a key from clipboard text. Only the first five-group pattern is taken, so
    /// surrounding text such as a label or a line break is ignored. Unlike the prefill paths, the
    /// boxes stay editable and the key is not checked here.
    /// </summary>
    private void btnCopyFromClipboard_Click(object sender, RoutedEventArgs e)
    {
      // Clipboard content that is not text returns without changing anything.
      if (!Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
      {
        return;
      }

      // Try to match the regexpres

      string sKey = Regex.Match(Clipboard.GetDataObject().GetData(DataFormats.Text).ToString(), "[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}", RegexOptions.IgnoreCase).Value.ToUpper();

      if (string.IsNullOrEmpty(sKey))
      {
        // Key non valid
        return;
      }

      // Take the Key out of the clipboard and validate the content
      string[] split = sKey.Split('-');

      if (sKey.Length != 34)
      {
        return;
      }

      if (split.Length != 5)
      {
        return;
      }

      this.txtKey1.Text = split[0];
      this.txtKey2.Text = split[1];
      this.txtKey3.Text = split[2];
      this.txtKey4.Text = split[3];
      this.txtKey5.Text = split[4];
    }

    /// <summary>
    /// Sends the serial and email to the configured existing-serial URL as a GET request and
    /// reports the result. The parameters are appended, with a leading ampersand, to whatever URL
    /// is configured. Every outcome sets DialogResult to false and ends the modal dialog: a reply
    /// of 0, or any failure, shows an error; 1 shows a confirmation; any other reply closes
    /// silently.
    /// </summary>
    private void SendEmailRequestForExistingSerial(string sSerial, string sEmail)
    {
      string requestUrl = sRegisterEmailForExistingSerialKey;

      string eMailPara = "&email=" + sEmail + "&serial=" + sSerial;

      requestUrl += eMailPara;

      string response = "";

      StreamReader readerEmail;

      try
      {
        WebClient client = new WebClient();

        //-- Header of the sent info
        client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");

        // OpenRead performs the request, and the whole response body is then read as the result
        // code.
        readerEmail = new StreamReader(client.OpenRead(requestUrl));

        response = readerEmail.ReadToEnd();
      }
      catch (Exception e)
      {
        AppHelper.Instance.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, e.Message);
        // Any exception, such as a network failure or an HTTP error status, is handled like a
        // server reply of 0.
        response = "0";
      }

      // Clears the wait cursor set by btnCheckKey_Click before any message box appears.
      System.Windows.Input.Mouse.OverrideCursor = null;

      if (response == "0")
      {
        if (this.windowOwnerHelper == null)
        {
          EMMessageDialog dlgMsg = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_ERROR").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
          dlgMsg.ShowDialog();
        }
        else
        {
          EMMessageDialog dlgMsg = new EMMessageDialog(this.windowOwnerHelper.Handle, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_ERROR").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
          dlgMsg.ShowDialog();
        }

        this.DialogResult = false;
        return;
      }

      if (response == "1")
      {
        if (this.windowOwnerHelper == null)
        {
          EMMessageDialog dlgMsg = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_SEND").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Information);
          dlgMsg.ShowDialog();
        }
        else
        {
          EMMessageDialog dlgMsg = new EMMessageDialog(this.windowOwnerHelper.Handle, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_SEND").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Information);
          dlgMsg.ShowDialog();
        }

        this.DialogResult = false;
        return;
      }

      this.DialogResult = false;
    }

    /// <summary>
    /// Joins the five boxes with hyphens and checks the result against the key pattern before
    /// registering. For example, ab12cd and four more six-character groups are accepted and
    /// upper-cased, while a box holding five characters breaks the match and shows the invalid-key
    /// message. Registration then runs through RegSys4 or the older engine, feedback lands in the
    /// key info row, and RefreshRegistrationDialog updates the status panel. The wait cursor is
    /// cleared on every exit path.
    /// </summary>
    private void btnCheckKey_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
      string sKey = this.txtKey1.Text + "-" + this.txtKey2.Text + "-" + this.txtKey3.Text + "-" + this.txtKey4.Text + "-" + this.txtKey5.Text;

      // Try to match the regexpres

      string sValidatedKey = Regex.Match(sKey, "[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}", RegexOptions.IgnoreCase).Value.ToUpper();

      if (string.IsNullOrEmpty(sValidatedKey))
      {
        // Key non valid
        this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
        this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_INVALIDKEY");
        this.dockKeyInfo.Visibility = Visibility.Visible;
        System.Windows.Input.Mouse.OverrideCursor = null;
        return;
      }

      sKey = sValidatedKey;

      // Set when a RegSys4 error has already placed a specific message in the key info row, so the
      // generic invalid-key text further down does not overwrite it.
      bool errorMessageUpdated = false;
      if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 && RegSys4.Instance != null)
      {
        string retVal = string.Empty;
        bool isValid = false;
        try
        {
          // check for preactivation
          if (sRegisterEmailForExistingSerialKey != null && sRegisterEmailForExistingSerialKey.Length > 0)
          {
            // check if the email field is valid
            if (txtEmailForExistingSerialText.Text == null || txtEmailForExistingSerialText.Text.Length == 0 ||
                Regex.IsMatch(txtEmailForExistingSerialText.Text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase) == false)
            {
              // Email address is not valid
              System.Windows.Input.Mouse.OverrideCursor = null;
              // An empty email field, or an address that fails the anchored case-insensitive
              // pattern, stops here with an error dialog before any registration call, and the key
              // panel stays as it was.
              if (this.windowOwnerHelper == null)
              {
                EMMessageDialog dlgMsg = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_INVALID").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                dlgMsg.ShowDialog();
              }
              else
              {
                EMMessageDialog dlgMsg = new EMMessageDialog(this.windowOwnerHelper.Handle, TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_EMAIL_INVALID").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                dlgMsg.ShowDialog();
              }

              return;
            }

            // Pre-registration ties the key to the email. Only a non-empty reply without FAIL
            // triggers the email request, which ends the dialog with false through
            // SendEmailRequestForExistingSerial.
            retVal = RegSys4.Instance.PreRegisterSerial(sKey, txtEmailForExistingSerialText.Text);
            if (retVal != null && retVal.Length > 0 && !retVal.Contains("FAIL"))
            {
              this.SendEmailRequestForExistingSerial(sKey, txtEmailForExistingSerialText.Text.Replace(" ", ""));
            }
          }
          else
          {
            // Without an existing-serial URL, the key is registered directly and no email is
            // involved.
            retVal = RegSys4.Instance.RegisterSerial(sKey);
          }

          // Success is judged by the returned string alone: any non-empty text that does not
          // contain FAIL counts as valid.
          if (retVal != null && retVal.Length > 0 && !retVal.Contains("FAIL"))
          {
            isValid = true;
          }
        }
        catch (Registration.RegSys4.RegSys4Exception ex)
        {
          // A key that is already registered still triggers the email request and then counts as
          // valid, with the already-registered message. Only RegSys4Exception is caught here; any
          // other exception leaves this method.
          if (ex.Error == Registration.RegSys4.RegSys4Exception.REGSYS4_ERRORCODES.LICENSE_ALREADY_EXISTS)
          {
            this.SendEmailRequestForExistingSerial(sKey, txtEmailForExistingSerialText.Text.Replace(" ", ""));
          }

          // After an engine error, the key boxes and clipboard import are unlocked, so the user
          // can correct a key that was prefilled and locked.
          this.btnCopyFromClipboard.IsEnabled = true;

          this.txtKey1.IsReadOnly = false;
          this.txtKey2.IsReadOnly = false;
          this.txtKey3.IsReadOnly = false;
          this.txtKey4.IsReadOnly = false;
          this.txtKey5.IsReadOnly = false;

          // Error codes other than the three handled below leave errorMessageUpdated false, so the
          // generic invalid-key text is shown later.
          if (ex.Error == Registration.RegSys4.RegSys4Exception.REGSYS4_ERRORCODES.LICENSE_ALREADY_EXISTS)
          {
            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_KEY_REGISTERED");
            this.dockKeyInfo.Visibility = Visibility.Visible;
            this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
            errorMessageUpdated = true;
            // retVal is still empty after an exception, so the success block below skips its own
            // message and the already-registered text stays visible.
            isValid = true;
          }
          else if (ex.Error == Registration.RegSys4.RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
          {
            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_REGISTER_NO_INTERNET");
            this.dockKeyInfo.Visibility = Visibility.Visible;
            errorMessageUpdated = true;
          }
          else if (ex.Error == Registration.RegSys4.RegSys4Exception.REGSYS4_ERRORCODES.MAX_REGISTRATIONS_EXCEEDED)
          {
            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_MAX_REGISTRATIONS_EXCEEDED");
            this.dockKeyInfo.Visibility = Visibility.Visible;
            errorMessageUpdated = true;
          }
        }

        // Reached by every RegSys4 outcome except the invalid-email return, so the wait cursor is
        // cleared for errors as well.
        System.Windows.Input.Mouse.OverrideCursor = null;

        if (isValid)
        {
          if (retVal != null && retVal.Length > 0)
          {
            // The state is read after registration, so the message reflects what the key actually
            // unlocked. FULL or SUBSCRIPTION counts as a full key, PURE_FEATURE as a plug-in key,
            // and any other state except FREE_APP_DEMO as a demo key. FREE_APP_DEMO shows no
            // message at all.
            Registration.RegSys4.RegSys4.ApplicationState actualApplicationState = RegSys4.Instance.GetApplicationState();
            if (actualApplicationState == RegSys4.ApplicationState.FULL ||
                actualApplicationState == RegSys4.ApplicationState.SUBSCRIPTION)
            {
              this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
              this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_FULLKEY");
              this.dockKeyInfo.Visibility = Visibility.Visible;
              this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
            }
            else if (actualApplicationState == RegSys4.ApplicationState.PURE_FEATURE)
            {
              this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
              this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_PLUGINKEY");
              this.dockKeyInfo.Visibility = Visibility.Visible;
              this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
            }
            else if (actualApplicationState != RegSys4.ApplicationState.FREE_APP_DEMO)
            {
              this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
              this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_DEMOKEY");
              this.dockKeyInfo.Visibility = Visibility.Visible;
              this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
            }
          }
        }
        else
        {
          // A plain failure, with no specific message set above, falls back to the invalid-key
          // image and text.
          if (errorMessageUpdated == false)
          {
            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_INVALIDKEY");
            this.dockKeyInfo.Visibility = Visibility.Visible;
          }
        }
      }
      else
      {
        // The older engine reports a key type. Only DEMOKEY and FULLKEY store the key in the
        // registry value Key; PLUGINKEY is reported as valid without being stored here. A type not
        // listed in the switch leaves the info row unchanged.
        switch (RegSys.Instance.registerSerial(sKey))
        {
          case Registration.RegSys.RegSys.KeyType.UNKOWN_BECAUSE_OFFLINE:
            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_REGISTER_NO_INTERNET");
            this.dockKeyInfo.Visibility = Visibility.Visible;
            break;
          case Registration.RegSys.RegSys.KeyType.DEMOKEY:
            AppHelper.Instance.SetRegistryString(null, "Key", sKey);
            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_DEMOKEY");
            this.dockKeyInfo.Visibility = Visibility.Visible;
            this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
            break;
          case Registration.RegSys.RegSys.KeyType.ALREADYDEMO:
            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_ALREADY_DEMO");
            this.dockKeyInfo.Visibility = Visibility.Visible;
            break;
          case Registration.RegSys.RegSys.KeyType.FULLKEY:
            AppHelper.Instance.SetRegistryString(null, "Key", sKey);
            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_FULLKEY");
            this.dockKeyInfo.Visibility = Visibility.Visible;
            this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
            break;
          case Registration.RegSys.RegSys.KeyType.PLUGINKEY:
            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_PLUGINKEY");
            this.dockKeyInfo.Visibility = Visibility.Visible;
            this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
            break;
          case Registration.RegSys.RegSys.KeyType.INVALID:
            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_INVALIDKEY");
            this.dockKeyInfo.Visibility = Visibility.Visible;
            break;
        }
      }

      // Always refreshes the status panel, even after an invalid key, so the state text and
      // buttons match the engine afterwards.
      this.RefreshRegistrationDialog();
    }

    /// <summary>
    /// Hides the key panel and re-enables the start panel and message button, undoing
    /// btnEnterLicenseKey_Click.
    /// </summary>
    private void btnCloseLicense_Click(object sender, RoutedEventArgs e)
    {
      this.borderLicense.Visibility = Visibility.Collapsed;
      this.borderStart.IsEnabled = true;
      this.btnMessage.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Maps the engine's current license state to the status text, license type, expiry date, and
    /// start or acquire buttons. Each state only changes the controls it names, so buttons set by
    /// InitRegistrationType or by earlier calls stay as they were for states that leave them alone.
    /// Returns early when the selected engine has no instance.
    /// </summary>
    public void RefreshRegistrationDialog()
    {
      // The cursor is reset first, so callers that set a wait cursor get it cleared even when this
      // method returns early.
      System.Windows.Input.Mouse.OverrideCursor = null;
      this.txtLICENSETypeLabel.Visibility = Visibility.Visible;

      if ((this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4) && (RegSys4.Instance == null))
      {
        return;
      }

      if ((this.emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4) && (Registration.RegSys.RegSys.Instance == null))
      {
        return;
      }

      // The date panel starts visible only for the duration model. RegSys4 states below collapse
      // it again when they have no date to show.
      if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelSerialWithDuration)
      {
        this.panelDate.Visibility = Visibility.Visible;
      }
      else
      {
        this.panelDate.Visibility = Visibility.Collapsed;
      }

      if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
      {
        if (RegSys4.Instance != null)
        {
          // The add-ons button appears only when the overview's view model lists at least one
          // license; the cast throws if the DataContext is of another type.
          if (((SyreFen.ViewModels.LicenseOverviewViewModel)this.addonsView.DataContext).Licenses.Count > 0)
          {
            this.btnEnterAddons.Visibility = Visibility.Visible;
          }
          else
          {
            this.btnEnterAddons.Visibility = Visibility.Collapsed;
          }

          // This only ever shows the email field; nothing here hides it once it is visible.
          if (this.sRegisterEmailForExistingSerialKey != null && this.sRegisterEmailForExistingSerialKey.Length > 0)
          {
            this.txtEmailForExistingSerial.Visibility = Visibility.Visible;
          }

          // The state chain below has no branch for PREACTIVATED, so in that state only these
          // three settings apply.
          if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.PREACTIVATED)
          {
            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_PREACTIVATED");
            this.txtLICENSETypeLabel.Visibility = Visibility.Collapsed;
            this.RegisterHeaderText.Text = TranslationManager.Instance.Translate("IDS_DLG_T0_ENTER_LICENSEKEY_PREACTIVATED").ToString();
          }

          // FREE_APP_DEMO returns before any start button is shown, so without a key the user can
          // only acquire one or enter one.
          if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.FREE_APP_DEMO)
          {
            this.txtRegisterStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
            return;
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.FREE_DEMO)
          {
            // A null day count uses the T0 text, which has no placeholder. Otherwise the T1 text
            // receives the count; for example, 3 remaining days fills its single argument with 3.
            int? freeDays = RegSys4.Instance.GetRemainingRuntimeDays();
            if (freeDays == null)
            {
              this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED"));
            }
            else
            {
              this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_NOT_REGISTERED"), freeDays);
            }

            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");

            // The end date is shown only when the engine knows it; otherwise the date box keeps
            // its previous text.
            DateTime? endDate = RegSys4.Instance.GetLicenseEndDate();
            if (endDate != null)
            {
              this.txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
            }

            // A running free demo may be started, so Start Demo is shown alongside whatever
            // acquire buttons are already visible.
            this.btnStartDemoVersion.Visibility = Visibility.Visible;
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.FREE_DEMO_EXPIRED)
          {
            // Expired demo states pass 0 as the remaining day count and show no start button.
            this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_NOT_REGISTERED"), 0);
            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.REGISTERED_DEMO)
          {
            // A registered demo shows its remaining days and Start Demo, and hides Get Demo
            // because a demo is already in place.
            this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENSE"), RegSys4.Instance.GetRemainingRuntimeDays());
            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
            this.btnStartDemoVersion.Visibility = Visibility.Visible;
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.REGISTERED_DEMO_EXPIRED)
          {
            this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENSE"), 0);
            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
            // After a registered demo expires, both free and demo acquisition are hidden, leaving
            // Buy and key entry if they were visible.
            this.btnGetFreeLicense.Visibility = Visibility.Collapsed;
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.FREE_TRIAL)
          {
            // Both trial states report 0 days and hide Get Demo; the start buttons keep whatever
            // visibility they already had.
            this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENSE"), 0);
            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.FREE_TRIAL_EXPIRED)
          {
            this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENSE"), 0);
            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.FULL_EXPIRED)
          {
            // Expired paid states hide the start, demo and free buttons but leave Buy as
            // InitRegistrationType set it, so buying or entering a new key remain the ways
            // forward.
            this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_FULLVERSION"), 0);
            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");

            // When no end date is known, the date panel is collapsed rather than showing stale
            // text.
            DateTime? endDate = RegSys4.Instance.GetLicenseEndDate();
            if (endDate != null)
            {
              this.txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
            }
            else
            {
              this.panelDate.Visibility = Visibility.Collapsed;
            }

            this.btnStartDemoVersion.Visibility = Visibility.Collapsed;
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
            this.btnGetFreeLicense.Visibility = Visibility.Collapsed;
            this.btnStartFullVersion.Visibility = Visibility.Collapsed;
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.PRESS_EXPIRED)
          {
            // PRESS_EXPIRED is handled exactly like FULL_EXPIRED.
            this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_FULLVERSION"), 0);
            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");

            DateTime? endDate = RegSys4.Instance.GetLicenseEndDate();
            if (endDate != null)
            {
              this.txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
            }
            else
            {
              this.panelDate.Visibility = Visibility.Collapsed;
            }

            this.btnStartDemoVersion.Visibility = Visibility.Collapsed;
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
            this.btnGetFreeLicense.Visibility = Visibility.Collapsed;
            this.btnStartFullVersion.Visibility = Visibility.Collapsed;
          }
          else if ((RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.SUBSCRIPTION))
          {
            // The first GetRemainingRuntimeDays call only chooses between the T1 and T0 texts; a
            // second call supplies the value that is formatted.
            int? days = RegSys4.Instance.GetRemainingRuntimeDays();
            if (days != null)
            {
              this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_FULLVERSION"), RegSys4.Instance.GetRemainingRuntimeDays());
            }
            else
            {
              this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION"));
            }

            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");

            // Subscriptions show the subscription end date rather than the license end date; when
            // none is known, the date panel collapses.
            DateTime? subEndDate = RegSys4.Instance.GetSubscriptionEndDate();
            if (subEndDate != null)
            {
              this.txtKeyExpireDate.Text = subEndDate.Value.ToShortDateString();
            }
            else
            {
              this.panelDate.Visibility = Visibility.Collapsed;
            }

            this.btnStartDemoVersion.Visibility = Visibility.Collapsed;
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
            this.btnBuyFullVersion.Visibility = Visibility.Collapsed;
            this.btnGetFreeLicense.Visibility = Visibility.Collapsed;
            // An active subscription hides every acquire button and offers only Start Full
            // Version.
            this.btnStartFullVersion.Visibility = Visibility.Visible;
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.SUBSCRIPTION_EXPIRED)
          {
            this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_FULLVERSION"), 0);
            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");

            DateTime? endDate = RegSys4.Instance.GetLicenseEndDate();
            if (endDate != null)
            {
              this.txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
            }
            else
            {
              this.panelDate.Visibility = Visibility.Collapsed;
            }

            this.btnStartDemoVersion.Visibility = Visibility.Collapsed;
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
            this.btnGetFreeLicense.Visibility = Visibility.Collapsed;
            this.btnStartFullVersion.Visibility = Visibility.Collapsed;
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.PRESS)
          {
            // PRESS follows the same layout as FULL and SUBSCRIPTION, using the license end date.
            int? days = RegSys4.Instance.GetRemainingRuntimeDays();
            if (days != null)
            {
              this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_FULLVERSION"), RegSys4.Instance.GetRemainingRuntimeDays());
            }
            else
            {
              this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION"));
            }

            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");

            DateTime? endDate = RegSys4.Instance.GetLicenseEndDate();
            if (endDate != null)
            {
              this.txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
            }
            else
            {
              this.panelDate.Visibility = Visibility.Collapsed;
            }

            this.btnStartDemoVersion.Visibility = Visibility.Collapsed;
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
            this.btnBuyFullVersion.Visibility = Visibility.Collapsed;
            this.btnGetFreeLicense.Visibility = Visibility.Collapsed;
            this.btnStartFullVersion.Visibility = Visibility.Visible;
          }
          else if (RegSys4.Instance.GetApplicationState() == Registration.RegSys4.RegSys4.ApplicationState.FULL)
          {
            // FULL shows the remaining days when the engine reports any, and the undated
            // full-version text otherwise.
            int? days = RegSys4.Instance.GetRemainingRuntimeDays();
            if (days != null)
            {
              this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_FULLVERSION"), RegSys4.Instance.GetRemainingRuntimeDays());
            }
            else
            {
              this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION"));
            }

            this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");

            DateTime? endDate = RegSys4.Instance.GetLicenseEndDate();
            if (endDate != null)
            {
              this.txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
            }
            else
            {
              this.panelDate.Visibility = Visibility.Collapsed;
            }

            this.btnStartDemoVersion.Visibility = Visibility.Collapsed;
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
            this.btnBuyFullVersion.Visibility = Visibility.Collapsed;
            this.btnGetFreeLicense.Visibility = Visibility.Collapsed;
            // Only Start Full Version remains, so the dialog ends with true from here.
            this.btnStartFullVersion.Visibility = Visibility.Visible;
          }
        }
      }
      else
      {
        // The older engine's states are tested with independent if statements, each reading
        // RegState again; normally just one of them matches.
        if (Registration.RegSys.RegSys.Instance.RegState == RegSys.RegStates.UNREGISTERED)
        {
          this.txtRegisterStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
          this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
        }

        if (Registration.RegSys.RegSys.Instance.RegState == RegSys.RegStates.FREEDEMO)
        {
          // The remaining demo days come from RemainingDemoDays and fill the T1 placeholder.
          this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_NOT_REGISTERED"), Registration.RegSys.RegSys.Instance.RemainingDemoDays);
          this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
          this.btnStartDemoVersion.Visibility = Visibility.Visible;
        }

        if (Registration.RegSys.RegSys.Instance.RegState == RegSys.RegStates.FREEDEMO_EXPIRED)
        {
          this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_NOT_REGISTERED"), 0);
          this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
        }

        if (Registration.RegSys.RegSys.Instance.RegState == RegSys.RegStates.REGISTEREDDEMO)
        {
          this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENSE"), Registration.RegSys.RegSys.Instance.RemainingDemoDays);
          this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
          this.btnStartDemoVersion.Visibility = Visibility.Visible;
          this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
        }

        if (Registration.RegSys.RegSys.Instance.RegState == RegSys.RegStates.REGISTEREDDEMO_EXPIRED)
        {
          this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENSE"), 0);
          this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENSE");
          this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
        }

        if (Registration.RegSys.RegSys.Instance.RegState == RegSys.RegStates.REGISTERED)
        {
          // The expiry is today plus RemainingUpdateDays. More than 365 days shows the undated
          // registered text; otherwise the date is included, so 30 days shows the date 30 days
          // from now. The same date fills txtKeyExpireDate in both cases.
          int days = Registration.RegSys.RegSys.Instance.RemainingUpdateDays;
          DateTime expDate = DateTime.Now;
          expDate = expDate.AddDays(days);
          if (days > 365)
          {
            this.txtRegisterStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_REGISTERED");
          }
          else
          {
            this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_REGISTERED"), expDate.ToShortDateString());
          }

          this.txtLICENSEType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");
          this.txtKeyExpireDate.Text = expDate.ToShortDateString();
          this.btnStartDemoVersion.Visibility = Visibility.Collapsed;
          this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
          this.btnBuyFullVersion.Visibility = Visibility.Collapsed;
          this.btnGetFreeLicense.Visibility = Visibility.Collapsed;
          this.btnStartFullVersion.Visibility = Visibility.Visible;
        }
      }
    }

    /// <summary>
    /// Fetches a news XML string from the selected engine and fills up to three text-and-link
    /// slots. The message controls are shown first and hidden again when the fetch yields null or a
    /// reply containing E_FAIL.
    /// </summary>
    private void LoadNews()
    {
      this.btnMessage.Visibility = Visibility.Visible;
      this.gridMessages.Visibility = Visibility.Visible;

      string sNewsXML = null;

      if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 && RegSys4.Instance != null)
      {
        try
        {
          sNewsXML = RegSys4.Instance.GetNewsXML();
        }
        catch (Registration.RegSys4.RegSys4Exception ex)
        {
          // A RegSys4 error is traced and reported in a non-modal dialog owned by this window.
          // sNewsXML stays null, which hides the news controls further down.
          Trace.WriteLine(string.Format("Couldn't get RegSys: {0}", ex.Message), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");

          EMMessageDialog dlgMsg = new EMMessageDialog(this, TranslationManager.Instance.Translate("IDS_DLG_T0_ERROR").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
          dlgMsg.Show();
        }
      }
      else
      {
        sNewsXML = Registration.RegSys.RegSys.Instance.GetNewsXML();
      }

      // A reply containing E_FAIL hides the controls but, not being null, still passes through the
      // parser below.
      if (!sNewsXML.IsNullOrWhiteSpace() && sNewsXML.Contains("E_FAIL"))
      {
        this.btnMessage.Visibility = Visibility.Hidden;
        this.gridMessages.Visibility = Visibility.Hidden;
      }

      if (sNewsXML != null)
      {
        XmlTextReader reader = null;
        reader = new XmlTextReader(new StringReader(sNewsXML));
        // DTDs are ignored and no resolver is set, so parsing never loads external resources.
        reader.DtdProcessing = DtdProcessing.Ignore;
        reader.XmlResolver = null;

        int newsEntry = 0;
        string sText = null;
        string sURL = null;

        // Each News start tag raises the slot number, and TEXT and URL contents are read into
        // sText and sURL. ReadElementContentAsString moves past the element's end tag, so a URL
        // that directly follows a TEXT is caught by the third check in the same pass.
        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element)
          {
            if (reader.Name == "News")
            {
              newsEntry++;
            }
          }

          if (reader.NodeType == XmlNodeType.Element)
          {
            if (reader.Name == "TEXT")
            {
              sText = reader.ReadElementContentAsString();
            }
          }

          if (reader.NodeType == XmlNodeType.Element)
          {
            if (reader.Name == "URL")
            {
              sURL = reader.ReadElementContentAsString();
            }
          }

          // This assignment runs on every node, so slot N ends up with the last TEXT and URL read
          // while N entries had started. Values carry over to the next entry until replaced, and a
          // fourth or later News element fills no slot. Example:
          // <News><TEXT>a</TEXT><URL>u</URL></News> gives txtNews1 the text a and btnNews1 the Tag
          // u.
          if (newsEntry == 1)
          {
            this.txtNews1.Text = sText;
            this.btnNews1.Tag = sURL;
          }
          else if (newsEntry == 2)
          {
            this.txtNews2.Text = sText;
            this.btnNews2.Tag = sURL;
          }
          else if (newsEntry == 3)
          {
            this.txtNews3.Text = sText;
            this.btnNews3.Tag = sURL;
          }
        }

        // The reader is closed only on the normal path; an exception while parsing goes up to
        // Window_Loaded, which traces it.
        reader.Close();
      }
      else
      {
        this.btnMessage.Visibility = Visibility.Hidden;
        this.gridMessages.Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// LoadNews stores the link in the button's Tag. An empty or missing Tag does nothing, so slots
    /// without news stay inert.
    /// </summary>
    private void btnNews1_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrEmpty((string)this.btnNews1.Tag))
      {
        return;
      }

      this.OpenNewsUrl((string)this.btnNews1.Tag);
    }

    private void btnNews2_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrEmpty((string)this.btnNews2.Tag))
      {
        return;
      }

      this.OpenNewsUrl((string)this.btnNews2.Tag);
    }

    private void btnNews3_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrEmpty((string)this.btnNews3.Tag))
      {
        return;
      }

      this.OpenNewsUrl((string)this.btnNews3.Tag);
    }

    /// <summary>
    /// Only absolute http and https URIs are opened, through the shell. Anything else, including
    /// relative links and other schemes, is traced instead.
    /// </summary>
    private void OpenNewsUrl(string url)
    {
      Uri uri;
      if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
      {
        Process.Start(uri.AbsoluteUri);
      }
      else
      {
        Trace.WriteLine(string.Format("News URL '{0}' is not a valid URL!", url), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
      }
    }

    /// <summary>
    /// Only the left Ctrl key is checked. e.Handled stays false, so the keystroke still reaches the
    /// focused box after the clipboard import.
    /// </summary>
    private void borderLicense_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.V)
      {
        this.btnCopyFromClipboard_Click(this, new RoutedEventArgs());
      }
    }

    /// <summary>
    /// Moves focus between the five key boxes during typing. Backspace with the caret at the start
    /// of a box jumps to the end of the previous box, and any other key with the caret after the
    /// sixth character jumps to the start of the next box. Return in the last box or in the email
    /// box runs the key check.
    /// </summary>
    private void txtKey_KeyDown(object sender, KeyEventArgs e)
    {
      TextBox controlJumpTo = null;
      TextBox control = null;

      control = (TextBox)sender;

      if (e.Key == Key.Back)
      {
        if (control == this.txtKey5)
        {
          controlJumpTo = this.txtKey4;
        }
        else if (control == this.txtKey4)
        {
          controlJumpTo = this.txtKey3;
        }
        else if (control == this.txtKey3)
        {
          controlJumpTo = this.txtKey2;
        }
        else if (control == this.txtKey2)
        {
          controlJumpTo = this.txtKey1;
        }

        // txtKey1 and the email box have no previous box, so Backspace there stays in place.
        if (controlJumpTo != null)
        {
          if (control.SelectionStart == 0)
          {
            controlJumpTo.Focus();
            controlJumpTo.Select(controlJumpTo.Text.Length, 0);
          }
        }
      }
      else if (e.Key == Key.Return)
      {
        // The KeyEventArgs is passed on as the RoutedEventArgs that the click handler expects;
        // that handler does not read it.
        if (control == this.txtKey5 || control == this.txtEmailForExistingSerialText)
        {
          this.btnCheckKey_Click(sender, e);
        }
      }
      else
      {
        if (control == this.txtKey4)
        {
          controlJumpTo = this.txtKey5;
        }
        else if (control == this.txtKey3)
        {
          controlJumpTo = this.txtKey4;
        }
        else if (control == this.txtKey2)
        {
          controlJumpTo = this.txtKey3;
        }
        else if (control == this.txtKey1)
        {
          controlJumpTo = this.txtKey2;
        }

        // txtKey5 and the email box have no next box, so typing in them never moves focus.
        if (controlJumpTo != null)
        {
          if (control.SelectionStart == 6)
          {
            controlJumpTo.Focus();
            controlJumpTo.Select(0, 0);
          }
        }
      }
    }

    /// <summary>
    /// Public entry point for switching to the add-ons overview; Window_Loaded calls it when
    /// showInitialLicenseOverview is set.
    /// </summary>
    public void ShowLicenseOverview()
    {
      this.btnEnterAddons_Click(this, new RoutedEventArgs());
    }

    /// <summary>
    /// Swaps the start panel for the add-ons panel and changes the subheader. btnApply_Addons_Click
    /// and btnCloseLicense_Addons_Click restore the same five visibilities in reverse.
    /// </summary>
    private void btnEnterAddons_Click(object sender, RoutedEventArgs e)
    {
      this.btnMessage.Visibility = Visibility.Collapsed;
      this.btnKey.Visibility = Visibility.Collapsed;
      this.borderStart.Visibility = Visibility.Collapsed;
      this.btnKeyAddons.Visibility = Visibility.Visible;
      this.borderAddons.Visibility = Visibility.Visible;

      if (!string.IsNullOrEmpty(this.sAdditionalMessage))
      {
        this.addonsView.SetAdditionalHeader(this.sAdditionalMessage);
      }

      // Set Subheader
      this.txtHeaderInformation.Text = TranslationManager.Instance.Translate("IDS_DLG_T0_ADDONS").ToString();
      // Only the initial-overview case relabels btnCloseLicenseText; otherwise it keeps whatever
      // text it already has.
      if (this.showInitialLicenseOverview)
      {
        // Close is possible, because Initial License Page will be showed
        this.btnCloseLicenseText.Text = TranslationManager.Instance.GetString("IDS_BTN_T0_CLOSE");
      }
    }

    /// <summary>
    /// Returns to the start view and immediately opens the key panel, so applying from the overview
    /// leads straight to key entry.
    /// </summary>
    private void btnApply_Addons_Click(object sender, RoutedEventArgs e)
    {
      // Set Subheader
      this.txtHeaderInformation.Text = TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_AND_NEWS").ToString();
      this.btnMessage.Visibility = Visibility.Visible;
      this.btnKey.Visibility = Visibility.Visible;
      this.borderStart.Visibility = Visibility.Visible;
      this.btnKeyAddons.Visibility = Visibility.Collapsed;
      this.borderAddons.Visibility = Visibility.Collapsed;

      this.btnEnterLicenseKey_Click(sender, e);
    }

    /// <summary>
    /// In the initial-overview mode of a closable dialog, closing the overview closes the whole
    /// window without setting DialogResult, so ShowDialog reports false. Otherwise it returns to
    /// the start view without opening the key panel.
    /// </summary>
    private void btnCloseLicense_Addons_Click(object sender, RoutedEventArgs e)
    {
      if (this.showInitialLicenseOverview && this.closeAble)
      {
        this.Close();
        return;
      }

      // Set Subheader
      this.txtHeaderInformation.Text = TranslationManager.Instance.Translate("IDS_DLG_T0_REGISTRATION_AND_NEWS").ToString();
      this.btnMessage.Visibility = Visibility.Visible;
      this.btnKey.Visibility = Visibility.Visible;
      this.borderStart.Visibility = Visibility.Visible;
      this.btnKeyAddons.Visibility = Visibility.Collapsed;
      this.borderAddons.Visibility = Visibility.Collapsed;
    }
  }
}
