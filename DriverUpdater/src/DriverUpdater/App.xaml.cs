/*
 * Starts the WPF application by hand and prepares its settings. Main hooks settings loading and
 * domain-wide exception reporting, sets the trace level, shows a splash screen, then creates,
 * initializes and runs the App. When the settings first load, Default_SettingsLoaded carries
 * values over from an earlier install, fills in default folders and an archiver path, and saves
 * them. OnStartup reacts to a command-line switch, clears StartupUri, adds a dispatcher exception
 * handler and opens the main window. OnExit saves the settings again and logs the exit code.
 */
namespace DriverUpdater
{
    using Ralbevel.ApplicationUtils;
    using Ralbevel.Exceptions;
    using Ralbevel.Localization;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 
    public partial class App : Application
    {
        /// <summary>
        /// This code is used to trap exceptions which are NOT handled by the application.
        /// If any of our core code cases an exception it is not catched and thus transferred to the windows error reporting system.
        /// To avoid this end-user unfriendly behaviour we put in operation this CurrentDomain_UnhandledException catcher.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The cast gives null when the thrown object is not an Exception; the reporter is
            // created but not stored anywhere.
            new EMExceptionReporter(e.ExceptionObject as Exception);
        }

        [STAThread]
        public static void Main()
        {
            // Subscribed before anything reads Settings.Default, so the handler runs on the first
            // settings access, which is the LogLevel read just below at the latest.
            DriverUpdater.Properties.Settings.Default.SettingsLoaded += Default_SettingsLoaded;
            //Trap unhandled exceptions and give the user a chance to report this issue

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            AppHelper.Instance.SetTracing(DriverUpdater.Properties.Settings.Default.LogLevel);

            // create the SplashScreen instancce
            try
            {
                // Passing true closes the splash automatically once startup finishes; the catch
                // below swallows any failure here so a missing image cannot stop the program.
                var ss = new SplashScreen("splashscreen.png");
                ss.Show(true);

            }
            catch (Exception)
            {
                // Image files cannot be opened at design tile by EM code !!!
            }

            try
            {
                // Exceptions thrown on this thread while the app runs are caught below; exceptions
                // on other threads reach CurrentDomain_UnhandledException instead.
                App app = new App();
                app.InitializeComponent();
                app.Run();
            }
            catch (Exception ex)
            {
                new EMExceptionReporter(ex);
            }
        }
        /// <summary>
        /// see here for this event handler: http://msdn.microsoft.com/de-de/library/system.configuration.settingsbase.settingsloaded.aspx
        /// </summary>
        private static void Default_SettingsLoaded(object sender, System.Configuration.SettingsLoadedEventArgs e)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            System.Version version = assembly.GetName().Version;
            string value = version.ToString();

            DriverUpdater.Properties.Settings.Default.GetPreviousVersion("ApplicationVersion");
            // Fix Settings after new software install 
            if (DriverUpdater.Properties.Settings.Default.ApplicationVersion != version.ToString())
            {
                DriverUpdater.Properties.Settings.Default.Upgrade();
                DriverUpdater.Properties.Settings.Default.ApplicationVersion = value;
            }

            if (string.IsNullOrWhiteSpace(DriverUpdater.Properties.Settings.Default.DriversBackupFolder))
            {   // Default-Folder of Driverbackup 
                DriverUpdater.Properties.Settings.Default.DriversBackupFolder = AppHelper.Instance.GetCommonProgramDataFolder("Backups", ensureExists: true);
            }

            // CreateDirectory does nothing for an existing folder, so this also recreates a
            // user-chosen folder that has been deleted.
            Directory.CreateDirectory(DriverUpdater.Properties.Settings.Default.DriversBackupFolder);

            if (string.IsNullOrWhiteSpace(DriverUpdater.Properties.Settings.Default.DriversDownloadFolder))
            {   // Default-Folder of Driverdownloads 
                DriverUpdater.Properties.Settings.Default.DriversDownloadFolder = AppHelper.Instance.GetCommonProgramDataFolder("Downloads", ensureExists: true);
            }

            Directory.CreateDirectory(DriverUpdater.Properties.Settings.Default.DriversDownloadFolder);

            if (String.IsNullOrWhiteSpace(DriverUpdater.Properties.Settings.Default.ZipperExePath))
            {

                // Program Files is tried first; if the exe is not there and a ProgramFiles(x86)
                // variable exists, that location is stored without checking it, otherwise the
                // first path stays.
                DriverUpdater.Properties.Settings.Default.ZipperExePath = Path.Combine(System.Environment.GetEnvironmentVariable("ProgramFiles"), "7-zip", "7z.exe");
                if (!File.Exists(DriverUpdater.Properties.Settings.Default.ZipperExePath))
                {
                    string programFiles86 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    if (!String.IsNullOrWhiteSpace(programFiles86))
                    {
                        DriverUpdater.Properties.Settings.Default.ZipperExePath = Path.Combine(System.Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "7-zip", "7z.exe");
                    }
                }
            }

            // Persists every change made above, including the upgraded values and the new version
            // string.
            DriverUpdater.Properties.Settings.Default.Save();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Only the first argument is checked. With arguments present, the trace level set in
            // Main stays and is not reassigned from settings; unknown switches fall through to
            // normal startup.
            if (e.Args.Length > 0)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Information, 0, "Commandline: ", e.Args); ;
                // Check Help switch
                if (e.Args.GetValue(0).ToString() == "/help")
                {
                    var culture = TranslationManager.Instance.CurrentLanguage;
                    AppHelper.Instance.CallHelp(null, "Help", false);
                    Current.Shutdown();
                    return;
                }
                else if (e.Args.GetValue(0).ToString() == "/resetsettings")
                {
                    // Restores the default values and then continues the normal startup path.
                    DriverUpdater.Properties.Settings.Default.Reset();
                }
                else if (e.Args.GetValue(0).ToString() == "/removelicense")
                {
                    // The value returned by RemoveLicense becomes the process exit code.
                    int rval = Ralbevel.Registration.RegSys4.RegSys4.Instance.RemoveLicense();
                    Current.Shutdown(rval);  // hard exit without calling OnExit
                    return;
                }
            }
            else
            {
                AppHelper.Instance.Tracer.Switch.Level = DriverUpdater.Properties.Settings.Default.LogLevel;
            }

            // With StartupUri cleared, the main window comes only from the getInstance call at the
            // end of this method.
            blendStartupHack();
            // Update Texts

            string text = TranslationManager.Instance.GetString("IDS_BTN_T0_OK");

            var asm = AppDomain.CurrentDomain.GetAssemblies().Where(c => c.GetName().Name == "SyreFen").FirstOrDefault();
            if (asm != null)
            {
                var res = asm.GetManifestResourceNames();
                foreach (string rn in res)
                {
                }
            }
            // The handler only logs and does not mark the exception handled, so it still
            // propagates and can reach the catch around app.Run in Main.
            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            base.OnStartup(e);


            DriverUpdater.MainWindow.getInstance(true);
        }

        /// <summary>
        /// For blend use - if Application has a valid StartupUri, blend crashes.
        /// http://www.codeproject.com/Articles/493737/WPF-Silverlight-Blend-Successful-Application-of-D
        /// </summary>
        private void blendStartupHack()
        {
            Type typeApplication = typeof(Application);
            // Relies on the non-public field name of the framework Application class; GetField
            // returns null when no such field exists.
            FieldInfo startupUri = typeApplication.GetField("_startupUri", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            // Set StartupUri to null via Reflection.
            startupUri.SetValue(this, null);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Settings changed during the session are written here before exit.
            DriverUpdater.Properties.Settings.Default.Save();

            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Information, 0, $"{AppHelper.Instance.ProductTitle} exits with ExitCode {e.ApplicationExitCode}.");
            base.OnExit(e);
        }

        /// <summary>
        /// Creates the folder only when it is missing.
        /// </summary>
        protected static void ensureFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, e.Exception.Message);
        }
        /// <summary>
        /// The name must equal the full manifest resource name, since resources are matched
        /// exactly; ".dll" is added if absent, so "Foo" looks up "Foo.dll".
        /// </summary>
        private void LoadAssemblyFromResource(string assemblyName)
        {
            if (!assemblyName.EndsWith(".dll"))
            {
                assemblyName += ".dll";
            }

            var currentAssembly = Assembly.GetExecutingAssembly();

            using (var input = currentAssembly.GetManifestResourceStream(assemblyName))
            {
                if (input == null)
                {
                    // Thrown when the executing assembly holds no resource with that exact name.
                    throw new ArgumentException("Embedded assembly not found: " + assemblyName, "assemblyName");
                }

                // The whole resource is read into memory and the assembly is loaded from those
                // bytes into the current domain.
                var buffer = new byte[input.Length];
                input.Read(buffer, 0, buffer.Length);
                Assembly.Load(buffer);
            }
        }

        /// <summary>
        /// CallerLineNumber makes a call without an argument receive the line number of its call
        /// site; an explicitly passed value is returned unchanged.
        /// </summary>
        public static int GetLine([CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }
    }
}
