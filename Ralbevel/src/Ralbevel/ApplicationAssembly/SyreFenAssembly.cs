/*
 * Wraps one of two licensing back ends for a host application and drives the dialogs around it.
 * The constructor reads attributes from the entry assembly to pick the registration model, the
 * demo and trial limits, the video-sites version and which background workers to create. The
 * feature and registration calls then branch on that model and use either the version 4 object or
 * the legacy one, the other staying null. Dialogs get the WPF owner window when one was given and
 * otherwise the native window handle. The registration, license, subscription and e-mail dialogs
 * finish by raising RegistrationClosed. The background checks store their findings in fields that
 * their completion handlers read afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using System.ComponentModel;
using System.Management;
using Ralbevel.ApplicationUtils;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;
using System.Collections;
using System.Collections.Generic;
using Ralbevel.WebServices;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using SyreFen.ViewModels;

///////////////////////////////////////////////////////
//
// SyreFenAssembly -CLASS
//
///////////////////////////////////////////////////////
namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Holds one process-wide instance in _instance, which the constructors set and the Instance
    /// property creates on first read if none exists. Each instance also keeps its own observer
    /// list, which only ever holds itself, so RegistrationClosed fires on the instance whose dialog
    /// closed.
    /// </summary>
    public sealed class SyreFenAssembly
    {
        /////////////////////////////////////////////////
        /// DELEGATES
        /////////////////////////////////////////////////
        public delegate void SubscriptionOpenProjectEvent(string number);
        public delegate void SubscriptionCreateProjectEvent(string number);
        /// <summary>
        /// Carries no data, so listeners read the new state through the getters at the end of the
        /// class.
        /// </summary>
        public delegate void RegistrationClosedEvent();
        

        /////////////////////////////////////////////////
        // EVENTS
        /////////////////////////////////////////////////
        public event RegistrationClosedEvent RegistrationClosed;
        /// <summary>
        /// Invoked synchronously by ExecuteSubscriptionOpenProject; with no handler attached the
        /// call does nothing.
        /// </summary>
        public event SubscriptionOpenProjectEvent SubscriptionOpenProject;
        public event SubscriptionCreateProjectEvent SubscriptionCreateProject;

        /// <summary>
        /// Replaced by the Options of a SyreFenFeatures attribute on the entry assembly when
        /// present; its HideMessages and HideCompanyLogoInDialogHeader flags are applied to the
        /// shared view model during construction.
        /// </summary>
        private Options globalOptions = Options.Default;
        /// <summary>
        /// Dialog methods pass ownerWindow when it is set and otherwise ownerWindowPtr;
        /// CheckVideoSitesCompleted, CheckProfilesCompleted and ShowProfilesDialog pass ownerWindow
        /// in both cases.
        /// </summary>
        private System.Windows.Window ownerWindow = null;
        /// <summary>
        /// Set only by the IntPtr constructor; it stays IntPtr.Zero otherwise, and that zero handle
        /// is what dialogs receive when neither owner was given.
        /// </summary>
        private IntPtr ownerWindowPtr = IntPtr.Zero;
        /// <summary>
        /// The constructor fills exactly one of these two fields: assemblyRegSys4 for the version 4
        /// model, assemblyRegSys for any other model value.
        /// </summary>
        private Ralbevel.Registration.RegSys.RegSys assemblyRegSys = null;
        private Ralbevel.Registration.RegSys4.RegSys4 assemblyRegSys4 = null;
        /// <summary>
        /// Treat as fixed after construction: the branches and null checks elsewhere assume it
        /// matches which of the two registration fields is set, so changing it later can send a
        /// branch to the null one.
        /// </summary>
        public EMREGSYSMODEL emRegSysModel = EMREGSYSMODEL.NOEMREGSYSMODEL;

        /// <summary>
        /// Kept at 2 and 5 under the version 4 model; the legacy model overwrites both from the
        /// AssemblyEMRegSysFreeDemoDays and AssemblyEMRegSysRegisteredDemoDays attributes. Both go
        /// to the registration, subscription, update, about, video-sites and profiles dialogs.
        /// </summary>
        private int maxDemoDays = 2;
        private int maxTrialDays = 5;
        /// <summary>
        /// A value of exactly 0 blocks CheckUpdateAsync, CheckVideoSitesAsync and
        /// CheckProfilesAsync. The version 4 model keeps -1, while the legacy model copies
        /// RemainingUpdateDays once at construction, so later changes in the back end are not seen
        /// here.
        /// </summary>
        private int updateDays = -1;        // < 0: unbegrenzte Nutzung
        /// <summary>
        /// Always overwritten in the constructor: with the attribute value when
        /// AssemblyHDX4VideoSitesVersionAttribute is present, else with HDX4VideoSitesNotUsed,
        /// which also stops videositesUpdater from being created.
        /// </summary>
        private HDX4VIDEOSITESVERSION eHDX4VideoSitesVersion = HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion1;

        /// <summary>
        /// Each worker stays null unless its enabling attribute was found at construction, so every
        /// use checks for null first.
        /// </summary>
        private BackgroundWorker applicationUpdater;
        /// <summary>
        /// Holds the XML string fetched by the most recent CheckUpdateCompleted call and is only
        /// read inside that method.
        /// </summary>
        private string updateInfoXML;
        private BackgroundWorker videositesUpdater;
        /// <summary>
        /// Written on the worker thread by videositesUpdater_DoWork and read by the completion
        /// handler; null means no dialog is shown.
        /// </summary>
        private string videositesUpdateLink;
        private BackgroundWorker profilesUpdater;
        
        /// <summary>
        /// Raw FTP directory listing written by profilesUpdater_DoWork, null when the request
        /// failed. The completion handler rewrites it in place into a URL-prefixed, '|'-separated
        /// form.
        /// </summary>
        private string profilesUpdateList;
        /// <summary>
        /// Only ever contains this instance, added at the end of the constructor; the loops that
        /// raise RegistrationClosed iterate it.
        /// </summary>
        private IList<SyreFenAssembly> observerList = new List<SyreFenAssembly>();

        private static SyreFenAssembly _instance;
        public static SyreFenAssembly Instance
        {
            get
            {
                // On first read, creates an instance with no owner and zero day arguments. The
                // constructor itself already stores the new object in _instance, so this
                // assignment stores the same reference.
                if (_instance == null)
                {
                    _instance = new SyreFenAssembly(null, 0, 0);
                }

                return _instance;
            }
        }
        /// <summary>
        /// Non-null while a registration or license-overview dialog opened by this class is
        /// showing. ShowRegistrationDialog and ShowLicenseOverview return at once when it is set,
        /// and each dialog's Closed handler clears it.
        /// </summary>
        private EMRegistrationDialog _registerDialog;

        /// <summary>
        /// Null under the version 4 model, so callers must check before use.
        /// </summary>
        public Ralbevel.Registration.RegSys.RegSys GetRegSys()
        {
            return assemblyRegSys;
        }

        /// <summary>
        /// Null under any model other than version 4.
        /// </summary>
        public Ralbevel.Registration.RegSys4.RegSys4 GetRegSys4()
        {
            return assemblyRegSys4;
        }

        public HDX4VIDEOSITESVERSION HDX4VideoSitesVersion
        {
            get
            {
                return eHDX4VideoSitesVersion;
            }
        }


        /////////////////////////////////////////////////
        // Konstruktor
        /////////////////////////////////////////////////
        public SyreFenAssembly(System.Windows.Window owner, int demoDays, int trialDays)
        {
            // A second construction shuts the WPF application down, where there is one, but still
            // finishes initializing this object. Shutdown only queues the exit, so execution continues here.
            if (SyreFenAssembly._instance != null)
            {
                System.Windows.Application.Current?.Shutdown();
            }
            else
            {
                // Only the first instance becomes the singleton here; the IntPtr constructor later
                // overwrites _instance regardless.
                SyreFenAssembly._instance = this;
            }

            this.ownerWindow = owner;

            // GetEntryAssembly returns null when the process was not started from a managed
            // executable, and Attribute.GetCustomAttribute then throws ArgumentNullException.
            var assembly = Assembly.GetEntryAssembly();


            // The attribute is optional; without it globalOptions stays Options.Default and the
            // view model's visibilities are left untouched.
            var att = (SyreFenFeatures)Attribute.GetCustomAttribute(assembly, typeof(SyreFenFeatures));

            if (att != null)
            {
                this.globalOptions = att.Options;

                if (this.globalOptions.HasFlag(Options.HideMessages))
                {
                    // Writes to the shared SyreFenViewModel singleton, so the change is seen by
                    // every user of that view model, not only by this instance.
                    SyreFenViewModel.Instance.MessagesVisibility = System.Windows.Visibility.Hidden;
                }

                if (this.globalOptions.HasFlag(Options.HideCompanyLogoInDialogHeader))
                {
                    SyreFenViewModel.Instance.HeaderLogoVisibility = System.Windows.Visibility.Hidden;   
                }
            }

            // The attribute wins; without it, the XDesProc.exe host gets the version 4 model.
            // Otherwise a message box reports the missing attribute and shutdown is requested, but
            // emRegSysModel stays NOEMREGSYSMODEL and construction continues into the legacy
            // branch below.
            if (((AssemblyEMRegSysVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyEMRegSysVersionAttribute))) != null)
            {
                this.emRegSysModel = ((AssemblyEMRegSysVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyEMRegSysVersionAttribute))).EMRegSysVersion;
            }
            else if (AppDomain.CurrentDomain.FriendlyName == "XDesProc.exe")
            {
                this.emRegSysModel = EMREGSYSMODEL.EMRegSysModelVersion4;
            }
            else
            {
                System.Windows.MessageBox.Show("Please add AssemblyEMRegSysVersionAttribute to the AssemblyInfo.cs\n\nExample:\n[assembly: AssemblyEMRegSysVersionAttribute( EMREGSYSMODEL.EMRegSysModelVersion4)]", "Coding Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                System.Windows.Application.Current?.Shutdown();
            }

            // Any model other than version 4 takes the legacy path, which reads
            // RemainingUpdateDays and requires both day-limit attributes. A missing attribute
            // throws out of the constructor, and if this was the first instance, _instance already
            // points at the partly built object.
            if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                assemblyRegSys4 = Ralbevel.Registration.RegSys4.RegSys4.Instance;
            }
            else
            {
                assemblyRegSys = RegSys.Instance;
                updateDays = assemblyRegSys.RemainingUpdateDays;

                var att1 = (AssemblyEMRegSysFreeDemoDays)Attribute.GetCustomAttribute(assembly, typeof(AssemblyEMRegSysFreeDemoDays));
                if (att1 == null)
                {
                    throw new Exception("Missing ataEMRegSysFreeDemoDays attribute in AssemblyInfo.cs:[assembly: ataEMRegSysFreeDemoDays(2)]");
                }
                
                this.maxDemoDays = att1.EMRegSysFreeDemoDays;

                var att2 = (AssemblyEMRegSysRegisteredDemoDays)Attribute.GetCustomAttribute(assembly, typeof(AssemblyEMRegSysRegisteredDemoDays));
                if (att2 == null)
                {
                    throw new Exception("Missing AssemblyEMRegSysRegisteredDemoDays attribute in AssemblyInfo.cs:[assembly: AssemblyEMRegSysRegisteredDemoDays(2)]");
                }
                this.maxTrialDays = att2.EMRegSysRegisteredDemoDays;
            }

            if (((AssemblyHDX4VideoSitesVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyHDX4VideoSitesVersionAttribute))) != null)
            {
                this.eHDX4VideoSitesVersion = ((AssemblyHDX4VideoSitesVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyHDX4VideoSitesVersionAttribute))).HDX4VideoSitesVersion;
            }
            else
            {
                this.eHDX4VideoSitesVersion = HDX4VIDEOSITESVERSION.HDX4VideoSitesNotUsed;
            }

            // applicationUpdater is created and wired only when AssemblySearchForUpdateAttribute
            // is present with SearchForUpdate set to true.
            if ((((AssemblySearchForUpdateAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblySearchForUpdateAttribute))) != null) &&
                ((AssemblySearchForUpdateAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblySearchForUpdateAttribute))).SearchForUpdate)
            {
                applicationUpdater = new BackgroundWorker();
                applicationUpdater.DoWork += new DoWorkEventHandler(applicationUpdater_DoWork);
                applicationUpdater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(applicationUpdater_RunWorkerCompleted);
            }

            // videositesUpdater exists only when a video-sites version attribute was found;
            // without it, CheckVideoSitesAsync does nothing.
            if (this.eHDX4VideoSitesVersion != HDX4VIDEOSITESVERSION.HDX4VideoSitesNotUsed)
            {
                videositesUpdater = new BackgroundWorker();
                videositesUpdater.DoWork += new DoWorkEventHandler(videositesUpdater_DoWork);
                videositesUpdater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(videositesUpdater_RunWorkerCompleted);
            }

            // profilesUpdater exists only when AssemblyUpdateProfilesAttribute is present with
            // UpdateProfiles set to true.
            if ((((AssemblyUpdateProfilesAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyUpdateProfilesAttribute))) != null) &&
                ((AssemblyUpdateProfilesAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyUpdateProfilesAttribute))).UpdateProfiles)
            {
                profilesUpdater = new BackgroundWorker();
                profilesUpdater.DoWork += new DoWorkEventHandler(profilesUpdater_DoWork);
                profilesUpdater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(profilesUpdater_RunWorkerCompleted);
            }

            // The list is new for each instance, so this always adds; it makes the instance the
            // only receiver of its own RegistrationClosed broadcasts.
            if (!observerList.Contains(this))
            {
                observerList.Add(this);
            }
        }

        /// <summary>
        /// Runs the main constructor with no WPF owner, then makes this the singleton
        /// unconditionally, even when an earlier instance existed and the main constructor
        /// requested shutdown. Finally it stores the native handle that dialogs use as their owner.
        /// </summary>
        public SyreFenAssembly(IntPtr owner, int demoDays, int trialDay)
            :this(null, demoDays, trialDay)
        {
            SyreFenAssembly._instance = this;
            ownerWindowPtr = owner;
        }

        /////////////////////////////////////////////////
        // Destruktor
        /////////////////////////////////////////////////
        ~SyreFenAssembly()
        {
            // The finalizer runs on the GC finalizer thread, and only once nothing references the
            // object, which does not happen while _instance points here. CancelAsync throws
            // InvalidOperationException unless WorkerSupportsCancellation is true, so in that case
            // the worker is disposed instead.
            if (applicationUpdater != null && applicationUpdater.IsBusy)
            {
                if (applicationUpdater.WorkerSupportsCancellation == true)
                {
                    applicationUpdater.CancelAsync();
                }
                else
                {
                    applicationUpdater.Dispose();
                }
            }

            if (videositesUpdater != null && videositesUpdater.IsBusy)
            {
                if (videositesUpdater.WorkerSupportsCancellation == true)
                {
                    videositesUpdater.CancelAsync();
                }
                else
                {
                    videositesUpdater.Dispose();
                }
            }

            if (profilesUpdater != null && profilesUpdater.IsBusy)
            {
                if (profilesUpdater.WorkerSupportsCancellation == true)
                {
                    profilesUpdater.CancelAsync();
                }
                else
                {
                    profilesUpdater.Dispose();
                }
            }

            // Only the version 4 back end is disposed here; the legacy RegSys object is not
            // touched.
            if (this.assemblyRegSys4 != null)
            {
                this.assemblyRegSys4.Dispose();
            }
        }


        /// <summary>
        /// C# lets only the declaring class invoke an event, so this method and the next let
        /// outside code raise the two subscription events; the handlers run synchronously on the
        /// caller's thread.
        /// </summary>
        public void ExecuteSubscriptionOpenProject(string number)
        {
            if (SubscriptionOpenProject != null)
            {
                SubscriptionOpenProject(number);
            }
        }

        public void ExecuteSubscriptionCreateProject(string number)
        {
            if (SubscriptionCreateProject != null)
            {
                SubscriptionCreateProject(number);
            }
        }

        /// <summary>
        /// Each feature wrapper from here to DecrementFeatureRuns forwards to the version 4 back
        /// end and returns a neutral default (false, 0 or an empty string) under any other model.
        /// As a result, a legacy installation reports every feature as absent instead of failing.
        /// </summary>
        public bool IsFeatureAvailable(string sFeature)
        {
            bool bResult = false;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                bResult = assemblyRegSys4.IsFeatureAvailable(sFeature);
            }
            
            return bResult;
        }

        public int GetFeatureInfo(string sFeature)
        {
            int iResult = 0;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                iResult = assemblyRegSys4.GetFeatureInfo(sFeature);
            }

            return iResult;
        }


        public bool IsFeatureUIDRegistered(string sFeatureName, string sFeatureUID)
        {
            bool bResult = false;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                bResult = assemblyRegSys4.IsFeatureUIDRegistered(sFeatureName, sFeatureUID);
            }

            return bResult;
        }

        public bool RegisterFeatureUID(string sFeatureName, string sFeatureUID)
        {
            bool bResult = false;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                bResult = assemblyRegSys4.RegisterFeatureUID(sFeatureName, sFeatureUID);
            }

            return bResult;
        }

        public int GetNamedFeaturesAvailable(string sFeatureName)
        {
            int iCount = 0;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                iCount = assemblyRegSys4.GetNamedFeaturesAvailable(sFeatureName);
            }

            return iCount;
        }

        public string GetNamedFeatureValues(string sFeatureName, string sTagValue)
        {
            string value = "";

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                value = assemblyRegSys4.GetNamedFeatureValues(sFeatureName, sTagValue);
            }
            return value;
        }

        public int GetNamedFeaturesTotal(string sFeatureName)
        {
            int iCount = 0;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                iCount = assemblyRegSys4.GetNamedFeaturesTotal(sFeatureName);
            }

            return iCount;
        }
        
        public int GetFeatureCountTotal(string feature)
        {
            int iCount = 0;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                iCount = assemblyRegSys4.GetFeatureCountTotal(feature);
            }

            return iCount;
        }
       
        public int GetFeatureCountAvailable(string feature)
        {
            int iCount = 0;
            
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                iCount = assemblyRegSys4.GetFeatureCountAvailable(feature);
            }

            return iCount;
        }

        /// <summary>
        /// Under a non-version-4 model nothing is decremented and the result is 0, which callers
        /// cannot tell apart from a back end that returns 0.
        /// </summary>
        public int DecrementFeatureCount(string feature, int count)
        {
            int availaibleCount = 0;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                availaibleCount = assemblyRegSys4.DecrementFeatureCount(feature, count);
            }

            return availaibleCount;
        }

        public int GetFeatureRunsTotal(string feature)
        {
            int iCount = 0;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                iCount = assemblyRegSys4.GetFeatureRunsTotal(feature);
            }

            return iCount;
        }
      
        public int GetFeatureRunsAvailable(string feature)
        {
            int iCount = 0;
            
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                iCount = assemblyRegSys4.GetFeatureRunsAvailable(feature);
            }

            return iCount;
        }

        public int DecrementFeatureRuns(string feature, int count)
        {
            int availaibleCount = 0;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                availaibleCount = assemblyRegSys4.DecrementFeatureRuns(feature, count);
            }

            return availaibleCount;
        }



        /// <summary>
        /// Returns true when the application may run without asking, or when the dialog it shows
        /// closes with a true result; a cancelled or false dialog gives false. RegistrationClosed
        /// is raised after any dialog shown here, whatever its result.
        /// </summary>
        public bool CheckRegistration()
        {
            var bResult = false;
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                // An expired subscription gets the subscription dialog. An active one falls
                // through to the final else and passes, because the middle test excludes
                // SUBSCRIPTION. Example: FULL or PRESS returns true at once, while any other
                // state, such as UNREGISTERED, opens the registration dialog.
                if (this.assemblyRegSys4.GetApplicationState() == RegSys4.ApplicationState.SUBSCRIPTION &&
                    this.assemblyRegSys4.IsSubscriptionActive() == false)
                {
                    if (this.ownerWindow == null)
                    {
                        // Passing null as the last argument, unlike ShowSubscriptionDialog, gives
                        // the dialog no reference to this instance.
                        EMSubscriptionDialog dlg = new EMSubscriptionDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, null);
                        if (dlg.ShowDialog() == true)
                        {
                            bResult = true;
                        }
                        foreach (var observer in this.observerList)
                        {
                            if (observer.RegistrationClosed != null)
                            {
                                observer.RegistrationClosed.Invoke();
                            }
                        }
                    }
                    else
                    {
                        EMSubscriptionDialog dlg = new EMSubscriptionDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, null);
                        if (dlg.ShowDialog() == true)
                        {
                            bResult = true;
                        }
                        foreach (var observer in this.observerList)
                        {
                            if (observer.RegistrationClosed != null)
                            {
                                observer.RegistrationClosed.Invoke();
                            }
                        }
                    }
                }
                else if (this.assemblyRegSys4.GetApplicationState() != RegSys4.ApplicationState.FULL &&
                    this.assemblyRegSys4.GetApplicationState() != RegSys4.ApplicationState.PRESS &&
                    this.assemblyRegSys4.GetApplicationState() != RegSys4.ApplicationState.SUBSCRIPTION)
                {
                    if (this.ownerWindow == null)
                    {
                        EMRegistrationDialog dlg = new EMRegistrationDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, (string)null, true, false, "");
                        if (dlg.ShowDialog() == true)
                        {
                            bResult = true;
                        }
                        foreach (var observer in this.observerList)
                        {
                            if (observer.RegistrationClosed != null)
                            {
                                observer.RegistrationClosed.Invoke();
                            }
                        }
                    }
                    else
                    {
                        EMRegistrationDialog dlg = new EMRegistrationDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, null, true, false, "");
                        if (dlg.ShowDialog() == true)
                        {
                            bResult = true;
                        }
                        foreach (var observer in this.observerList)
                        {
                            if (observer.RegistrationClosed != null)
                            {
                                observer.RegistrationClosed.Invoke();
                            }
                        }
                    }
                }
                else
                {
                    bResult = true;
                }
            }
            else
            {
                // Legacy model: the dialog is shown when the product is not REGISTERED or when
                // RemainingUpdateDays is exactly 0, so a registered copy with no update days left
                // is also stopped; negative values pass.
                if ((assemblyRegSys.RegState != RegSys.RegStates.REGISTERED) || (assemblyRegSys.RemainingUpdateDays == 0))
                {
                    EMRegistrationDialog dlg = null;
                    if (this.ownerWindow == null)
                    {
                        dlg = new EMRegistrationDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, null, true, false, "");
                    }
                    else
                    {
                        dlg = new EMRegistrationDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, null, true, false, "");
                    }
                    
                    if (dlg.ShowDialog() == true)
                    {
                        bResult = true;
                    }

                    foreach (var observer in this.observerList)
                    {
                        if (observer.RegistrationClosed != null)
                        {
                            observer.RegistrationClosed.Invoke();
                        }
                    }
                }
                else
                {
                    bResult = true;
                }
            }
            return bResult;
        }

        public void CheckUpgradeNotifier()
        {
            // Init runs again before each check with the current limits and model, so each of the
            // three notifier methods works without an earlier setup call.
            ServiceManager.Instance.Init(this.maxDemoDays, this.maxTrialDays, this.emRegSysModel);
            ServiceManager.Instance.CheckForUpgrade();
        }

        public void CheckServiceNotifier()
        {
            ServiceManager.Instance.Init(this.maxDemoDays, this.maxTrialDays, this.emRegSysModel);
            ServiceManager.Instance.CheckForService();
        }

        public void CheckPluginNotifier()
        {
            ServiceManager.Instance.Init(this.maxDemoDays, this.maxTrialDays, this.emRegSysModel);
            ServiceManager.Instance.CheckForPlugin();
        }

        /// <summary>
        /// Builds a fresh LicenseOverviewViewModel on each call and returns either an empty list or
        /// exactly two entries, name then buy link, of one teaser chosen at random. Example: with
        /// three teasers, Next(3) yields 0, 1 or 2.
        /// </summary>
        public IList<string> GetTeaserData()
        {
            var model = new SyreFen.ViewModels.LicenseOverviewViewModel();
            var result = new List<string>();

            if (model.Teasers != null && model.Teasers.Count > 0)
            {
                Random random = new Random();
                var id = random.Next(model.Teasers.Count);
                var teaser = model.Teasers[id];
                result.Add(teaser.Name);
                result.Add(teaser.BuyLink);
            }

            return result;
        }

        /// <summary>
        /// Runs the check synchronously on the calling thread, blocking while any update dialog is
        /// open, and returns that dialog's result. When updateDays is 0 it returns false without
        /// checking.
        /// </summary>
        public bool CheckUpdateAsync()
        {
            if (updateDays != 0)
            {
                return CheckUpdateCompleted();
            }

            return false;
        }

        private void applicationUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            
        }

        private void applicationUpdater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
           
        }

        /// <summary>
        /// Compares the version reported by the active registration back end with the one in
        /// install.xml beside the executable. It shows the update dialog only when the server
        /// version is newer and its link starts with http or ftp; the dialog's true result is
        /// returned, and every other path returns false.
        /// </summary>
        private bool CheckUpdateCompleted()
        {
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                updateInfoXML = assemblyRegSys4.GetUpdateInfoXML();
            }
            else
            {
                updateInfoXML = assemblyRegSys.GetUpdateInfoXML();
            }

            string serverversion = null;
            string serverlink = null;
            string serverchangelog = null;
            string serverUpgradeCode = null;

            try
            {
                // The XPath is relative, so it finds UpdateInfo only as a direct child of the
                // parsed root element, never as the root itself. Any parse error ends in the empty
                // catch and leaves the values null, which later keeps the dialog from showing.
                XElement xmldocUpdateInfoXML = XElement.Parse(updateInfoXML);
                XElement xmlUpdateInfo = System.Xml.XPath.Extensions.XPathSelectElement(xmldocUpdateInfoXML, "UpdateInfo");
                if (xmlUpdateInfo != null)
                {
                    // A missing Version element becomes an empty string, which the IsNullOrEmpty
                    // test below treats the same as a failed lookup.
                    serverversion = xmlUpdateInfo.Element("Version") != null ? xmlUpdateInfo.Element("Version").Value : "";
                    serverlink = xmlUpdateInfo.Element("Url").Value != null ? xmlUpdateInfo.Element("Url").Value : "";
                    serverchangelog = xmlUpdateInfo.Element("ChangeLogUrl").Value != null ? xmlUpdateInfo.Element("ChangeLogUrl").Value : "";
                    serverUpgradeCode = xmlUpdateInfo.Element("UpgradeCode").Value != null ? xmlUpdateInfo.Element("UpgradeCode").Value : "";
                }
            }
            catch
            {
            }

            //***********************************************
            string currentVersion;
            // BaseDirectory is the application's base folder, so install.xml must sit next to the
            // executable. A missing file, bad XML or a missing SetupVersion/@Value all end in the
            // catch with currentVersion set to null.
            string xmlsetup = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "install.xml");
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlsetup);
                currentVersion = xmlDoc.DocumentElement.SelectSingleNode(@"/InstallData/SetupVersion/@Value").Value;
            }
            catch
            {
                currentVersion = null;
            }

            bool bNewVersion = false;

            // Both versions must be non-empty, otherwise bNewVersion stays false. VersionCheck is
            // called outside any try, so a part such as "2b" in "1.2b" throws FormatException to
            // the caller.
            if (!String.IsNullOrEmpty(serverversion) && !String.IsNullOrEmpty(currentVersion))
            {
                bNewVersion = VersionCheck(currentVersion, serverversion);
            }

            // The prefix test is case-sensitive and compares only the start, so https and ftps
            // links also pass.
            if (!String.IsNullOrEmpty(serverlink) && (serverlink.StartsWith("http") || serverlink.StartsWith("ftp")) && bNewVersion == true)
            {
                if (this.ownerWindow == null)
                {
                    EMUpdateDialog updateDlg = new EMUpdateDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, serverversion, serverlink, serverchangelog);
                    return (updateDlg.ShowDialog() == true) ? true : false;
                }
                else
                {
                    EMUpdateDialog updateDlg = new EMUpdateDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, serverversion, serverlink, serverchangelog);
                    return (updateDlg.ShowDialog() == true) ? true : false;
                }
            }

            return false;
        }

        internal bool VersionCheck(string currentversion, string serverversion)
        {
            bool result = false;

            string sInVersion = currentversion;
            string sOutVersion = serverversion;

            if (sInVersion == null || sOutVersion == null)
            {
                return false;
            }

            int currentMajor = 0;
            int currentMinor = 0;
            int currentYear = 0;
            int currentDate = 0;
            ConvertVersionToInt(sInVersion, out currentMajor, out currentMinor, out currentYear, out currentDate);

            int serverMajor = 0;
            int serverMinor = 0;
            int serverYear = 0;
            int serverDate = 0;
            ConvertVersionToInt(sOutVersion, out serverMajor, out serverMinor, out serverYear, out serverDate);

            if (currentMajor < serverMajor ||
                (currentMajor == serverMajor && currentMinor < serverMinor) ||
                (currentMajor == serverMajor && currentMinor == serverMinor && currentYear < serverYear) ||
                (currentMajor == serverMajor && currentMinor == serverMinor && currentYear == serverYear && currentDate < serverDate))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Splits on both ',' and '.' and reparses each part as its digits arrive. Missing parts
        /// stay 0 and parts after the fourth are ignored, so "3,10.4" yields 3, 10, 4, 0. Two
        /// separators in a row skip a stage, so "1..2" puts 2 in the third part. A part too large
        /// for int throws OverflowException.
        /// </summary>
        private void ConvertVersionToInt(string sVersion, out int iMajorVersion, out int iMinorVersion, out int iYearVersion, out int iDateVersion)
        {
            iMajorVersion = 0;
            iMinorVersion = 0;
            iYearVersion = 0;
            iDateVersion = 0;

            int iStage = 1;
            int iCount = 0;
            string sPartVersion = null;
            for (int i = 0; i < sVersion.Length; i++)
            {
                if ((sVersion[i] != ',') &&
                        (sVersion[i] != '.'))
                {
                    if (iStage == 1)
                    {
                        sPartVersion += sVersion[i].ToString();
                        // Because the part is reparsed after every digit, the stage value always
                        // reflects the digits read so far; a part written as "05" parses as 5.
                        iMajorVersion = Convert.ToInt32(sPartVersion, 10);
                    }
                    if (iStage == 2)
                    {
                        sPartVersion += sVersion[i].ToString();
                        iMinorVersion = Convert.ToInt32(sPartVersion, 10);
                    }
                    if (iStage == 3)
                    {
                        sPartVersion += sVersion[i].ToString();
                        iYearVersion = Convert.ToInt32(sPartVersion, 10);
                    }
                    if (iStage == 4)
                    {
                        sPartVersion += sVersion[i].ToString();
                        iDateVersion = Convert.ToInt32(sPartVersion, 10);
                    }

                    iCount++;
                }
                else
                {
                    iStage++;
                    iCount = 0;
                    sPartVersion = null;
                }
            }
        }

        /// <summary>
        /// Starts the video-sites check in the background with the configured version as its
        /// argument. The IsBusy guard avoids the InvalidOperationException that RunWorkerAsync
        /// throws on a busy worker, so a call during a running check is dropped rather than queued.
        /// </summary>
        public void CheckVideoSitesAsync()
        {
            if (updateDays != 0)
            {
                if (videositesUpdater != null && !videositesUpdater.IsBusy)
                {
                    videositesUpdater.RunWorkerAsync(this.HDX4VideoSitesVersion);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it only records a result in a field and never touches
        /// UI. The fallback to Version1 covers a null argument.
        /// </summary>
        private void videositesUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            HDX4VIDEOSITESVERSION videositesVersion = HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion1;
            if (e.Argument != null)
            {
                videositesVersion = (HDX4VIDEOSITESVERSION)e.Argument;
            }
            VideoSitesVersion versionChecker = new VideoSitesVersion(videositesVersion);
            // Whatever text the checker holds in sServerVersion is stored, and the completion
            // handler treats any non-null value as the signal to show the dialog.
            if (versionChecker.VersionCheck() == true)
            {
                videositesUpdateLink = versionChecker.sServerVersion;
            }
            else
            {
                videositesUpdateLink = null;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context of the thread that called
        /// RunWorkerAsync, when that thread has one, as a UI thread does. If DoWork threw, the
        /// field keeps its previous value, which is null on the first run, and
        /// CheckVideoSitesCompleted acts on that.
        /// </summary>
        private void videositesUpdater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled == true)
            {
                return;     // should never happen ...
            }
            CheckVideoSitesCompleted();
        }

        /// <summary>
        /// A non-null link, whatever its text, is the only trigger for the modal dialog.
        /// </summary>
        private void CheckVideoSitesCompleted()
        {
            if (videositesUpdateLink != null)
            {
                EMVideoSitesDialog videositeDlg = new EMVideoSitesDialog(this.ownerWindow, maxDemoDays, maxTrialDays, this.eHDX4VideoSitesVersion);
                videositeDlg.ShowDialog(); // No Result need
            }
        }

        /// <summary>
        /// Uses the same guards as CheckVideoSitesAsync; no argument is passed because the DoWork
        /// handler reads its settings from the registry itself.
        /// </summary>
        public void CheckProfilesAsync()
        {
            if (updateDays != 0)
            {
                if (profilesUpdater != null && !profilesUpdater.IsBusy)
                {
                    profilesUpdater.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Reads the profile location and credentials from the registry through AppHelper, trims
        /// trailing slashes and asks the FTP server for a name-only directory listing.
        /// </summary>
        private void profilesUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            string profileURL = "";
            string profileUser = "";
            string profilePW = "";
            profileURL = AppHelper.Instance.GetRegistryString("", "ProfileURL", null, Registry.LocalMachine, Registry.CurrentUser);
            profileUser = AppHelper.Instance.GetRegistryString("", "ProfileUSER", null, Registry.LocalMachine, Registry.CurrentUser);
            profilePW = AppHelper.Instance.GetRegistryString("", "ProfilePW", null, Registry.LocalMachine, Registry.CurrentUser);
            
            string text = profileURL;

            string returnvalue = null;

            // Strips every trailing slash, so "B//" becomes "B". If the lookup yields null,
            // EndsWith throws NullReferenceException, which BackgroundWorker passes to the
            // completion handler in e.Error.
            while (text.EndsWith("/"))
            {
                text = text.Remove(text.LastIndexOf("/"));
            }

            // The cast needs an ftp URL, because WebRequest.Create returns another request type
            // for other schemes; the cast then throws InvalidCastException, outside the try.
            System.Net.FtpWebRequest ftpRequest = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(text);
            ftpRequest.Credentials = new System.Net.NetworkCredential(profileUser, profilePW);
            ftpRequest.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;

            try
            {
                // ListDirectory returns file names separated by CRLF. Any network or login failure
                // is swallowed, leaving returnvalue null so that the completion handler does
                // nothing.
                returnvalue = new StreamReader(((System.Net.FtpWebResponse)ftpRequest.GetResponse()).GetResponseStream()).ReadToEnd();
            }
            catch
            {
            }
            this.profilesUpdateList = returnvalue;
        }

        /// <summary>
        /// Turns the raw listing into full URLs of the .xml entries. One leading and one trailing
        /// CRLF are removed; the base URL with a trailing slash is then put before the first name,
        /// and every remaining CRLF becomes '|' plus that base. Example: base B and the listing
        /// a.xml, b.txt, C.XML give "B/a.xml|B/b.txt|B/C.XML", and the case-insensitive filter
        /// keeps B/a.xml and B/C.XML.
        /// </summary>
        private void profilesUpdater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.profilesUpdateList != null && this.profilesUpdateList.Length >= 1)
            {
                if (this.profilesUpdateList.StartsWith("\r\n"))
                {
                    profilesUpdateList = profilesUpdateList.Remove(0, 2);
                }

                if (this.profilesUpdateList.EndsWith("\r\n"))
                {
                    profilesUpdateList = profilesUpdateList.Remove(profilesUpdateList.LastIndexOf("\r\n"), 2);
                }

                string profileURL = "";
                string profileUser = "";
                string profilePW = "";
                profileURL = AppHelper.Instance.GetRegistryString("", "ProfileURL", null, Registry.LocalMachine, Registry.CurrentUser);
                profileUser = AppHelper.Instance.GetRegistryString("", "ProfileUSER", null, Registry.LocalMachine, Registry.CurrentUser);
                profilePW = AppHelper.Instance.GetRegistryString("", "ProfilePW", null, Registry.LocalMachine, Registry.CurrentUser);

                try
                {
                    // All three values are decrypted together, and the assignments below run only
                    // after every call has succeeded. If any one call throws, the catch keeps all
                    // three values exactly as read.
                    string profileURL_D = Encryption.DecryptString(profileURL, "PROFILE_KEY_PLACEHOLDER");
                    string profileUser_D = Encryption.DecryptString(profileUser, "PROFILE_KEY_PLACEHOLDER");
                    string profilePW_D = Encryption.DecryptString(profilePW, "PROFILE_KEY_PLACEHOLDER");

                    profileURL = profileURL_D;
                    profileUser = profileUser_D;
                    profilePW = profilePW_D;
                }
                catch
                {
                }
                
                // Adding a slash only when it is missing keeps exactly one separator between the
                // base URL and each file name.
                string addedURL = profileURL;
                if (!profileURL.EndsWith("/"))
                {
                    addedURL = profileURL + "/";
                }

                string sep = "|" + addedURL;

                profilesUpdateList = addedURL + profilesUpdateList;

                string sync = profilesUpdateList.Replace("\r\n", sep);
                
                try
                {
                    string[] list = sync.Split('|');
                    ArrayList newlist = new ArrayList();
                    for (int i = 0; i < list.Length; i++)
                    {
                        if (list[i].ToLower().EndsWith(".xml"))
                        {
                            newlist.Add(list[i]);
                        }
                    }

                    string[] onlyXMLs = (string[])newlist.ToArray(typeof(string));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shows the profiles dialog whenever a listing string exists, even an empty one, and
        /// builds it with ownerWindow only.
        /// </summary>
        private void CheckProfilesCompleted()
        {
            if (this.profilesUpdateList != null)
            {
                EMProfilesDialog dialog = new EMProfilesDialog(this.ownerWindow, maxDemoDays, maxTrialDays);
                dialog.ShowDialog(); // No Result need
            }
        }



        /// <summary>
        /// The subscription methods from here to GetSubscriptionQuantityFeatureNumbers call the
        /// version 4 back end without checking the model, so they require that model. Under the
        /// legacy model assemblyRegSys4 is null and the call throws NullReferenceException.
        /// </summary>
        public int GetSubscriptionQuantityAvailable()
        {
            int iCount = 0;

            iCount = this.assemblyRegSys4.GetSubscriptionQuantityAvailable();

            return iCount;
        }

        public int GetSubscriptionQuantityTotal()
        {
            int iCount = 0;

            iCount = this.assemblyRegSys4.GetSubscriptionQuantityTotal();

            return iCount;
        }

        /// <summary>
        /// Forwards to RegisterSubscriptionQuantity and returns the back end's result unchanged.
        /// </summary>
        public bool RegisterSubscriptionFeature(string number, string name)
        {
            bool iCount = false;

            iCount = this.assemblyRegSys4.RegisterSubscriptionQuantity(number, name);

            return iCount;
        }

        public bool IsSubscriptionQuantityRemovable(string number)
        {
            bool iCount = false;

            iCount = this.assemblyRegSys4.IsSubscriptionQuantityRemovable(number);

            return iCount;
        }

        public bool IsSubscriptionQuantityExisting(string number)
        {
            bool iCount = false;

            iCount = this.assemblyRegSys4.IsSubscriptionQuantityExisting(number);

            return iCount;
        }

        public string GetSubscriptionQuantityFeatures()
        {
            
            return this.assemblyRegSys4.GetSubscriptionQuantityFeatures();
        }

        public string GetSubscriptionQuantityFeatureNumbers()
        {
            return this.assemblyRegSys4.GetSubscriptionQuantityNumbers();
        }

        //////////////////
        // Remote calls
        //////////////////
        public void ShowUpgradeDialog()
        {
            // The upgrade dialog takes only an owner, with no day limits or model.
            if (this.ownerWindow == null)
            {
                EMUpgradeDialog dialog = new EMUpgradeDialog(this.ownerWindowPtr);
                dialog.ShowDialog(); // No Result need
            }
            else
            {
                EMUpgradeDialog dialog = new EMUpgradeDialog(this.ownerWindow);
                dialog.ShowDialog(); // No Result need
            }
        }

        /// <summary>
        /// Re-entrant calls, including one from ShowLicenseOverview while this dialog is open,
        /// return immediately because _registerDialog is set before ShowDialog blocks. The Closed
        /// handler clears the field before ShowDialog returns, and RegistrationClosed is raised
        /// after that.
        /// </summary>
        public void ShowRegistrationDialog()
        {
            if (this._registerDialog != null)
            {
                return;
            }

            if (this.ownerWindow == null)
            {
                this._registerDialog = new EMRegistrationDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, null, true, false, "");
                // The handler has to be attached before ShowDialog, which blocks until the window
                // has closed.
                this._registerDialog.Closed += (senderNew, args) => this._registerDialog = null;
                this._registerDialog.ShowDialog(); // No Result need

                foreach (var observer in this.observerList)
                {
                    if (observer.RegistrationClosed != null)
                    {
                        observer.RegistrationClosed.Invoke();
                    }
                }
            }
            else
            {
                this._registerDialog = new EMRegistrationDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, null, true, false, "");
                this._registerDialog.Closed += (senderNew, args) => this._registerDialog = null;
                this._registerDialog.ShowDialog(); // No Result need

                foreach (var observer in this.observerList)
                {
                    if (observer.RegistrationClosed != null)
                    {
                        observer.RegistrationClosed.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Shares _registerDialog with ShowRegistrationDialog, so only one of the two can be open
        /// at a time. It differs by passing true as the seventh argument and by forwarding
        /// sAdditionalMessage, which may be null, where the registration dialog passes an empty
        /// string.
        /// </summary>
        public void ShowLicenseOverview(string sAdditionalMessage = null)
        {
            if (this._registerDialog != null)
            {
                return;
            }

            if (this.ownerWindow == null)
            {
                this._registerDialog = new EMRegistrationDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, null, true, true, sAdditionalMessage);
                this._registerDialog.Closed += (senderNew, args) => this._registerDialog = null;
                this._registerDialog.ShowDialog(); // No Result need

                foreach (var observer in this.observerList)
                {
                    if (observer.RegistrationClosed != null)
                    {
                        observer.RegistrationClosed.Invoke();
                    }
                }
            }
            else
            {
                this._registerDialog = new EMRegistrationDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, null, true, true, sAdditionalMessage);
                this._registerDialog.Closed += (senderNew, args) => this._registerDialog = null;
                this._registerDialog.ShowDialog(); // No Result need

                foreach (var observer in this.observerList)
                {
                    if (observer.RegistrationClosed != null)
                    {
                        observer.RegistrationClosed.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CheckRegistration, this passes the instance itself to the subscription dialog,
        /// and it raises RegistrationClosed after every close.
        /// </summary>
        public void ShowSubscriptionDialog()
        {
            if (this.ownerWindow == null)
            {
                EMSubscriptionDialog dialog = new EMSubscriptionDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, this);
                dialog.ShowDialog(); // No Result need
            }
            else
            {
                EMSubscriptionDialog dialog = new EMSubscriptionDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, this);
                dialog.ShowDialog(); // No Result need
            }

            foreach (var observer in this.observerList)
            {
                if (observer.RegistrationClosed != null)
                {
                    observer.RegistrationClosed.Invoke();
                }
            }
        }

        /// <summary>
        /// Two-step flow: the e-mail dialog runs first, and only a true result opens the
        /// registration dialog preloaded with the SERIAL it collected. RegistrationClosed fires
        /// once at the end, whether or not either dialog succeeded.
        /// </summary>
        public void ShowEmailRegistrationDialog(string message)
        {
            EMRegistrationEmailDialog emDlg;
            bool? dialogResult;

            if (this.ownerWindow == null)
            {
                emDlg = new EMRegistrationEmailDialog(this.ownerWindowPtr, emRegSysModel, message, true);
                dialogResult = emDlg.ShowDialog();

            }
            else
            {
                emDlg = new EMRegistrationEmailDialog(this.ownerWindow, emRegSysModel, message, true);
                dialogResult = emDlg.ShowDialog();
            }

            if (dialogResult.HasValue && dialogResult.HasValue == true && dialogResult.Value == true)
            {
                if (this.ownerWindow == null)
                {
                    EMRegistrationDialog regDlg = new EMRegistrationDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, emDlg.SERIAL, true, false, "");
                    regDlg.ShowDialog(); // No Result need
                }
                else
                {
                    EMRegistrationDialog regDlg = new EMRegistrationDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, emDlg.SERIAL, true, false, "");
                    regDlg.ShowDialog(); // No Result need
                }
            }

            foreach (var observer in this.observerList)
            {
                if (observer.RegistrationClosed != null)
                {
                    observer.RegistrationClosed.Invoke();
                }
            }
        }

        /// <summary>
        /// Expands placeholders of the form {Name(arg)} by calling the public method Name of the
        /// active registration back end with arg as its only string argument, then replaces the
        /// placeholder with the result's ToString; a null result leaves the placeholder in place.
        /// Example: "Left: {Foo("bar")}" calls Foo("bar"), and if that returns 3 the text becomes
        /// "Left: 3". Null input is returned unchanged.
        /// </summary>
        public Object CallEmRegSysReflection(string value)
        {
            if (value != null)
            {
                string ret = value;

                // Because of \S*, arguments cannot contain whitespace. Since \S* is also greedy,
                // two placeholders with no whitespace between them are taken as one match, so they
                // need a space between them.
                MatchCollection matches = Regex.Matches(ret, @"\{(\w*)\(\S*\)\}");
                if (matches != null)
                {
                    for (int i = 0; i < matches.Count; i++)
                    {
                        string sRootless = matches[i].Value.Replace("{", "").Replace("}", "");
                        string sMethod = Regex.Match(sRootless, @"\w*\(").Value.Replace("(", "");
                        // Quotes are removed and the rest is passed as one string, so {Foo()}
                        // passes an empty string and {Foo(a,b)} passes the single string a,b.
                        string sParameter = Regex.Match(sRootless, @"\(\S*\)").Value.Replace("(", "").Replace(")", "").Replace("\"", "");
                        Object retObj = null;
                        if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
                        {
                            // GetMethod returns null for an unknown name, which leads to
                            // NullReferenceException, and throws AmbiguousMatchException for an
                            // overloaded one. The method must accept exactly one string parameter,
                            // or Invoke throws.
                            retObj = this.assemblyRegSys4.GetType().GetMethod(sMethod).Invoke(this.assemblyRegSys4, new object[] { sParameter });

                        }
                        else
                        {
                            retObj = this.assemblyRegSys.GetType().GetMethod(sMethod).Invoke(this.assemblyRegSys, new object[] { sParameter });
                        }
                        
                        if (retObj != null)
                        {
                            ret = ret.Replace(matches[i].Value, retObj.ToString());
                        }
                    }
                }
                return ret;
            }
            else
            {
                return value;
            }
        }


        /// <summary>
        /// Opens the update dialog with no server version, link or change log, unlike the automatic
        /// check in CheckUpdateCompleted.
        /// </summary>
        public void ShowUpdateDialog()
        {
            if (this.ownerWindow == null)
            {
                EMUpdateDialog updateDlg = new EMUpdateDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, null, null, null);
                updateDlg.ShowDialog(); // No Result need
            }
            else
            {
                EMUpdateDialog updateDlg = new EMUpdateDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, null, null, null);
                updateDlg.ShowDialog(); // No Result need
            }
        }

        public void ShowAboutDialog()
        {
            if (this.ownerWindow == null)
            {
                EMAboutDialog dialog = new EMAboutDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, eHDX4VideoSitesVersion);
                dialog.ShowDialog(); // No Result need
            }
            else
            {
                EMAboutDialog dialog = new EMAboutDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, eHDX4VideoSitesVersion);
                dialog.ShowDialog(); // No Result need
            }
        }

        /// <summary>
        /// Each false flag sets its panel to Hidden, which in WPF keeps the panel's layout space,
        /// whereas Collapsed would remove it. Both owner branches apply the same three flags.
        /// </summary>
        public void ShowAboutDialogEx(bool showPortalParser, bool showLICENSEKey, bool showLICENSEDate)
        {
            EMAboutDialog dialog;
            if (this.ownerWindow == null)
            {
                dialog = new EMAboutDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, eHDX4VideoSitesVersion);
                if (showPortalParser == false)
                {
                    dialog.panelParser.Visibility = System.Windows.Visibility.Hidden;
                }
                if (showLICENSEKey == false)
                {
                    dialog.panelSerial.Visibility = System.Windows.Visibility.Hidden;
                }
                if (showLICENSEDate == false)
                {
                    dialog.panelDate.Visibility = System.Windows.Visibility.Hidden;
                }
                dialog.ShowDialog(); // No Result need
            }
            else
            {
                dialog = new EMAboutDialog(this.ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, this.eHDX4VideoSitesVersion);
                if (showPortalParser == false)
                {
                    dialog.panelParser.Visibility = System.Windows.Visibility.Hidden;
                }
                if (showLICENSEKey == false)
                {
                    dialog.panelSerial.Visibility = System.Windows.Visibility.Hidden;
                }
                if (showLICENSEDate == false)
                {
                    dialog.panelDate.Visibility = System.Windows.Visibility.Hidden;
                }
                dialog.ShowDialog(); // No Result need
            }
        }

        public void ShowVideoSitesDialog()
        {
            if (this.ownerWindow == null)
            {
                EMVideoSitesDialog dialog = new EMVideoSitesDialog(this.ownerWindowPtr, maxDemoDays, maxTrialDays, eHDX4VideoSitesVersion);
                dialog.ShowDialog(); // No Result need
            }
            else
            {
                EMVideoSitesDialog dialog = new EMVideoSitesDialog(this.ownerWindow, maxDemoDays, maxTrialDays, eHDX4VideoSitesVersion);
                dialog.ShowDialog(); // No Result need
            }
        }

        /// <summary>
        /// Uses ownerWindow only, so after the IntPtr constructor the dialog gets a null owner.
        /// </summary>
        public void ShowProfilesDialog()
        {
            EMProfilesDialog dialog = new EMProfilesDialog(this.ownerWindow, maxDemoDays, maxTrialDays);
            dialog.ShowDialog(); // No Result need
        }
        /// <summary>
        ///     Specifies the set of buttons that are displayed on a message box.
        /// </summary>
        [Flags]
        public enum EMMessageDialogButtons
        {
            /// <summary>
            /// None
            /// </summary>
            None = 0,
            /// <summary>
            ///     The message box displays a Yes button.
            /// </summary>
            ButtonYes = 1,
            /// <summary>
            ///     The message box displays a No button.
            /// </summary>
            ButtonNo = 2,
            /// <summary>
            ///     The message box displays an OK button.
            /// </summary>
            ButtonOk = 4,
            /// <summary>
            ///     The message box displays a Cancel button.
            /// </summary>
            ButtonCancel = 8,
            /// <summary>
            ///     The message box displays an Apply button.
            /// </summary>
            ButtonApply = 16,
        }

        /// <summary>
        ///     Specifies the icon that is displayed on a message box.
        /// </summary>
        [Flags]
        public enum EMMessageBoxImage
        {
            /// <summary>
            /// None
            /// </summary>
            None = 0,
            /// <summary>
            ///     The message box displays a symbol consisting of a white X in a circle with a red background.
            /// </summary>
            Error = 16,
            /// <summary>
            ///     The message box displays a symbol consisting of a white X in a circle with a red background.
            /// </summary>
            Hand = 16,
            /// <summary>
            ///     The message box displays a symbol consisting of a white X in a circle with a red background.
            /// </summary>
            Stop = 16,
            /// <summary>
            ///     The message box displays a symbol consisting of a question mark in a circle.
            /// </summary>
            Question = 32,
            /// <summary>
            ///     The message box displays a symbol consisting of an exclamation point in a triangle with a yellow background.
            /// </summary>
            Exclamation = 48,
            /// <summary>
            ///     The message box displays a symbol consisting of an exclamation point in a triangle with a yellow background.
            /// </summary>
            Warning = 48,
            /// <summary>
            ///     The message box displays a symbol consisting of a lowercase letter i in a circle.
            /// </summary>
            Asterisk = 64,
            /// <summary>
            ///     The message box displays a symbol consisting of a lowercase letter i in a circle.
            /// </summary>
            Information = 64
        }

        /// <summary>
        /// Returns the dialog's nullable result directly. Button flags can be combined, so
        /// ButtonYes | ButtonNo is 3, and the image values 16, 32, 48 and 64 match the numeric
        /// values of System.Windows.MessageBoxImage.
        /// </summary>
        public System.Nullable<bool> ShowMessageDialog(string message, EMMessageDialogButtons buttonflags, EMMessageBoxImage messageBoxImage = EMMessageBoxImage.Information)
        {
            if (this.ownerWindow == null)
            {
                EMMessageDialog dialog = new EMMessageDialog(this.ownerWindowPtr, message, buttonflags, messageBoxImage);
                return dialog.ShowDialog();
            }
            else
            {
                EMMessageDialog dialog = new EMMessageDialog(this.ownerWindow, message, buttonflags, messageBoxImage);
                return dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Returns without doing anything under the legacy model. Otherwise the scan runs on a
        /// thread-pool thread through Task.Run and its result is discarded. As an async void method
        /// it cannot be awaited, and an exception from the scan is rethrown on the caller's
        /// synchronization context instead of being returned.
        /// </summary>
        public async void ExecuteDriverScan()
        {
            if (this.assemblyRegSys4 == null)
            {
                return;
            }

            await
                 Task.Run(() =>
                 {
                     return this.assemblyRegSys4.GetLocalDriverInfoAsync();
                 });

        }


        /// <summary>
        /// Version 4 only: returns the int from GetFeatureInfo widened to double, or 0 when the
        /// back end is absent.
        /// </summary>
        public double GetFeature(string feature)
        {
            if (this.assemblyRegSys4 == null)
                return 0;

            return this.assemblyRegSys4.GetFeatureInfo(feature);
        }

        /// <summary>
        /// Legacy only: returns FeatureFlags as a double, or 0 under the version 4 model.
        /// </summary>
        public double GetFeatureFlags()
        {
            if (this.assemblyRegSys == null)
                return 0;

            return this.assemblyRegSys.FeatureFlags;
        }

        /// <summary>
        /// Under the version 4 model this always reports UNREGISTERED, because the legacy object is
        /// null; GetRegistrationAppState gives the state there.
        /// </summary>
        public RegSys.RegStates GetRegistrationState()
        {
            if (this.assemblyRegSys == null)
                return RegSys.RegStates.UNREGISTERED;

            return this.assemblyRegSys.RegState;
        }

        /// <summary>
        /// Mirrors the method above and reports UNREGISTERED under the legacy model.
        /// </summary>
        public RegSys4.ApplicationState GetRegistrationAppState()
        {
            if (this.assemblyRegSys4 == null)
                return Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.UNREGISTERED;

            return this.assemblyRegSys4.GetApplicationState();
        }
    }
}
