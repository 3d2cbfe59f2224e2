/*
 * Runs the driver updater's main window. It puts an icon in the system tray, shows or hides a
 * no-internet overlay as network availability changes, and on load checks registration and program
 * updates before it starts a driver scan and the refresh timer. All modal content goes through one
 * modalPresenter: ShowModalOverlay keeps the view being shown in m_ucActiveView when a view of a
 * different type replaces it, and HideModalOverlay puts that view back when the matching type is
 * hidden. Message-box overlays attach one-shot ModalContentHidden handlers that run a callback
 * when the presenter's ModalResult matches an expected value. Closing either hides the window to
 * the tray or shuts the application down, depending on settings.
 */
using DriverUpdater.UserControls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Ralbevel.ApplicationAssembly;
using Ralbevel.TraceListener;
using Ralbevel.ApplicationUtils;
using System.Reflection;
using DriverUpdater.ViewModels;
using System.Threading.Tasks;
using Ralbevel.InternetUtils;
using System.Linq;
using Ralbevel.Localization;
using System.Diagnostics;
using Ralbevel.Controls;

namespace DriverUpdater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set only by getInstance; the constructor does not assign it, so a window built with new
        /// is not stored here.
        /// </summary>
        static volatile MainWindow instance = null;
        /// <summary>
        /// Shared by getInstance and by the ModalContentHidden handlers, which serialise their
        /// checks on it.
        /// </summary>
        static object m_lock = new object();
        /// <summary>
        /// Created once and reused for every no-internet overlay, so ShowModalOverlay's type
        /// comparison and HideModalOverlay(typeof(NoInternetView)) always refer to this same view.
        /// </summary>
        private static UserControl m_ucNoInternetView = new NoInternetView();
        /// <summary>
        /// registration and application services
        /// </summary>
        public SyreFenAssembly appAssembly;
        /// <summary>
        /// Holds the view pushed aside by an overlay of a different type until HideModalOverlay
        /// restores it and clears the field; it is static, so every MainWindow shares it.
        /// </summary>
        private static UserControl m_ucActiveView;
        /// <summary>
        /// Konstruktor
        /// </summary>
        public MainWindow()
        {
            // This runs before InitializeComponent and is later replaced by
            // SyreFenAssembly.Instance.
            appAssembly = new SyreFenAssembly(this, 0, 0);
         
            // Builds the XAML elements such as modalPresenter, MainFunctionListBox and the caption
            // buttons; the network check below calls ShowModalOverlay, which needs modalPresenter
            // to exist.
            InitializeComponent();
            
            /** **********************************************************
             * Neuen Icon und Tray Eintrag 
             * *
             * */
            System.Windows.Forms.NotifyIcon ni = new System.Windows.Forms.NotifyIcon();

            System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon((Assembly.GetExecutingAssembly().Location));
            // The tray icon is taken from the running executable's associated icon, so it matches
            // the program file.
            ni.Icon = System.Drawing.Icon.ExtractAssociatedIcon((Assembly.GetExecutingAssembly().Location));
            ni.Visible = true;
            // Double-clicking the tray icon is the way back once OnStateChanged has hidden the
            // minimized window because of MinimizeToTray.
            ni.DoubleClick += delegate (object sender, EventArgs args)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            };
            // Disposing the NotifyIcon at exit removes the icon from the tray instead of leaving
            // it there until the mouse passes over it.
            System.Windows.Application.Current.Exit += delegate { ni.Dispose(); };
            // Unsubscribed only in OnClosing on the path that really closes; hiding to the tray
            // keeps the subscription.
            NetworkStatus.AvailabilityChanged += NetworkAvailabilityChanged;
 
            // The event reports only changes, so the state at start-up is checked once here.
            if (!NetworkStatus.IsAvailable)
            {

                (System.Windows.Application.Current.MainWindow as MainWindow).ShowModalOverlay(m_ucNoInternetView);
            }

            // RegistrationClosed re-reads the registration state through
            // appAssembly_RegistrationClosed.
            appAssembly = SyreFenAssembly.Instance;
            appAssembly.RegistrationClosed += appAssembly_RegistrationClosed;
            var currentCult = TranslationManager.Instance.CurrentLanguage;


            // When the language changes, UpdateLayoutCommand re-lays the function list so
            // translated strings of new lengths are measured again.
            TranslationManager.Instance.LanguageChanged += UpdateLayoutCommand;

            if (Properties.Settings.Default.StartMaximized)
            {
                this.WindowState = WindowState.Maximized;
            }

            AppHelper.Instance.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Finished constructing MainWindow.");
        }

        #region << InternetAvalability >>
        /// <summary>
        /// Handle Network change. When network is available trigger reattempt to connect to internet.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkAvailabilityChanged(object sender, NetworkStatusChangedArgs e)
        {
            // BeginInvoke queues the overlay change on the window's dispatcher, because it touches
            // UI elements, and returns without waiting for it to run.
            if (e.IsAvailable)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (System.Windows.Application.Current.MainWindow as MainWindow).HideModalOverlay(typeof(NoInternetView));

                }), null);
                // The return keeps the available case from also reaching the show-overlay branch
                // below.
                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                (System.Windows.Application.Current.MainWindow as MainWindow).ShowModalOverlay(m_ucNoInternetView);
            }), null);
        }


        /// <summary>
        /// handles the connection check after connection to the network has become available
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InternetAvailabilityChanged(object sender, InternetStatusChangedArgs e)
        {
            // Same pattern as NetworkAvailabilityChanged, but keyed on
            // InternetStatusChangedArgs.IsConnected rather than network availability.
            if (e.IsConnected)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (System.Windows.Application.Current.MainWindow as MainWindow).HideModalOverlay(typeof(NoInternetView));

                }), null);
                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                (System.Windows.Application.Current.MainWindow as MainWindow).ShowModalOverlay(m_ucNoInternetView);
            }), null);
        }
        #endregion

        #region << Language and Language change >>
        private void UpdateLayoutCommand(object sender, EventArgs e)
        {
            // Invalidating visual and measure marks the list dirty, and UpdateLayout then runs the
            // layout pass at once rather than on the next dispatcher cycle.
            MainFunctionListBox.InvalidateVisual();
            MainFunctionListBox.InvalidateMeasure();
            MainFunctionListBox.UpdateLayout();
        }

        #endregion

        /// <summary>
        ///  Creates the window if it is null and returns the single instance.
        /// </summary>
        /// <param name="show"></param>
        /// <returns></returns>
        public static MainWindow getInstance(bool show = false)
        {
            // The lock stops two callers from both seeing null and each building a window.
            lock (m_lock)
            {
                if (instance == null)
                {
                    instance = new MainWindow();
                    // The window is shown only when this call created it; later calls with
                    // show=true return the existing window without showing it.
                    if (show)
                    {
                        instance.Show();
                    }
                }

                return instance;
            }
        }
        private void GetCmdArgs()
        {
            // Only the first argument after the executable path is examined; the prefix test is
            // case-insensitive, so "/HELP" or "/helpme" both open help.
            int iLenght = Environment.GetCommandLineArgs().Length;
            if (iLenght > 1)
            {

                // Any exception from reading the argument or opening help is swallowed, so a bad
                // argument cannot stop the window.
                try
                {
                    string s = Environment.GetCommandLineArgs()[1];
                    if (s.ToLower().StartsWith("/help"))
                    {
                        AppHelper.Instance.CallHelp(null, @"Help");
                    }
                }
                catch { }
            }


        }

        #region << Subscribeded Events >>
        void appAssembly_RegistrationClosed()
        {
            // Once the registration dialog closes, the registration state is queried again.
            appAssembly.GetRegistrationAppState();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // With MinimizeToTray on, minimizing hides the window, which is then reachable only
            // through the tray icon's double-click.
            if (WindowState == WindowState.Minimized && Properties.Settings.Default.MinimizeToTray)
            {
                Hide();
            }

            base.OnStateChanged(e);

        }

        //Hide grid in small UI an Set Visibility Viewmodel to collapsed
        protected override Size MeasureOverride(Size availableSize)
        {

            // The threshold is in device-independent units: a width of 900 collapses the small-UI
            // parts and 920 shows them. This runs on every measure pass, and it throws
            // InvalidCastException if DataContext is not a ViewModelLocator.
            if (availableSize.Width < 920)
            {
                ((ViewModelLocator)this.DataContext).MainViewModel.SmallUIVisibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ((ViewModelLocator)this.DataContext).MainViewModel.SmallUIVisibility = System.Windows.Visibility.Visible;
            }
            return base.MeasureOverride(availableSize);

        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!Properties.Settings.Default.CloseAppOnExit)
            {
                // Cancelling the close and hiding keeps the process and the tray icon alive.
                e.Cancel = true;
                this.Hide();
                base.OnClosing(e);
                return;
            }

            // Unsubscribe
            NetworkStatus.AvailabilityChanged -= NetworkAvailabilityChanged;
            base.OnClosing(e);

            // Shutdown ends the application whatever other windows are open.
            System.Windows.Application.Current.Shutdown();
        }

        protected override void OnClosed(EventArgs e)
        {
            // OnClosed runs only when the close was not cancelled; the view model's state is saved
            // before shutdown.
            base.OnClosed(e);
            ((ViewModelLocator)this.DataContext).MainViewModel.Save();
            System.Windows.Application.Current.Shutdown();
        }

        #endregion

        #region << Window Move and MainButton Click events >>
        private void CaptionBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the caption toggles between maximized and normal and swaps which
            // of btnMaximize and btnNormalize is visible; the return skips DragMove for that
            // click.
            if (e.ClickCount == 2)
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = WindowState.Normal;
                    btnMaximize.Visibility = Visibility.Visible;
                    btnNormalize.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    this.WindowState = WindowState.Maximized;
                    btnMaximize.Visibility = Visibility.Collapsed;
                    btnNormalize.Visibility = Visibility.Visible;
                    return;
                }
            }
            // DragMove throws InvalidOperationException when the left mouse button is no longer
            // pressed; that case is caught and ignored.
            try
            {
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // OnClosing decides by CloseAppOnExit whether the window closes or hides to the tray.
            Close();
        }

        private void btnNormalize_Click(object sender, RoutedEventArgs e)
        {
            // btnNormalize and btnMaximize are kept so that exactly one of them is visible,
            // matching the current window state.
            btnNormalize.Visibility = Visibility.Collapsed;
            btnMaximize.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Normal;
        }

        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            btnMaximize.Visibility = Visibility.Collapsed;
            btnNormalize.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Maximized;
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btn_Help_Click(object sender, RoutedEventArgs e)
        {
            AppHelper.Instance.CallHelp(null, @"Help");
        }

        private void btn_About_Click(object sender, RoutedEventArgs e)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            SyreFenAssembly.Instance.ShowAboutDialogEx(false, false, true);

        }
        private void btn_Register_Click(object sender, RoutedEventArgs e)
        {
            SyreFenAssembly.Instance.ShowRegistrationDialog();
        }

        private void btn_Update_Click(object sender, RoutedEventArgs e)
        {
            SyreFenAssembly.Instance.ShowUpdateDialog();
        }

        #endregion
        #region << Loaded and KeyDown >>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a valid registration the program ends before any scan starts, whatever
            // CloseAppOnExit says.
            if (!appAssembly.CheckRegistration())
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // Runs after the registration check succeeded, before any update search or scan.
            appAssembly.CheckUpgradeNotifier();

            if (Properties.Settings.Default.CheckForUpdates)
            {

                // Start the check for a program update. If an update is found, close the window.
                var result = appAssembly.CheckUpdateAsync();
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 0, $"Seach for program update returnd: {(result ? "true" : "false")}");
                if (result == true)
                {
                    // Close goes through OnClosing, so with CloseAppOnExit off the window only
                    // hides; in either case the return skips the driver scan.
                    this.Close();
                    return;
                }
            }

            // The scan is started first and the refresh timer afterwards; with no MainViewModel,
            // neither happens.
            MainViewModel mainViewModel = ((ViewModelLocator)this.DataContext).MainViewModel;
            if (mainViewModel != null)
            {
                mainViewModel.ScanDriversCommand.Execute(null);
                // start auto refresh timer for drivers
                mainViewModel.StartTimer();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 and F2 are not marked handled, so those key events keep routing; the result
                // of the F2 update check is not used.
                AppHelper.Instance.CallHelp(null, @"Help");
            }
            else if (e.Key == Key.F2)
            {
                SyreFenAssembly.Instance.CheckUpdateAsync();
            }
            if (e.Key == Key.F6) // call Logfile viewer
            {
                if (!string.IsNullOrEmpty(TextWriterTraceListenerWithTime.LastTraceFile))
                {
                    // Process.Start with a file path opens the last trace file in the program the
                    // shell associates with its extension.
                    System.Diagnostics.Process.Start(TextWriterTraceListenerWithTime.LastTraceFile);
                }
                else
                {
                    var msg = TranslationManager.Instance.GetString("IDS_MSG_E0_LOGFILE_NOT_FOUND");
                    UserControls.MessageBox.Show(msg,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }

            if (e.Key == Key.F12)
            {
                var commondData = AppHelper.Instance.GetCommonProgramDataFolder();
                // The /e switch opens Explorer with the folder tree at the common program data
                // folder.
                Process.Start("explorer.exe", $"/e,{commondData}");
            }
            if (e.Key == Key.Tab)
            {
                // Marking Tab as handled stops it from moving keyboard focus between controls in
                // this window.
                e.Handled = true;
            }
        }

        private void btnSystemMenu_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region << Modal Content >>
        private void MainFunctionListBox_CleanUpVirtualizedItem(object sender, CleanUpVirtualizedItemEventArgs e)
        {

        }

        /// <summary>
        /// Shows overlayControl on modalPresenter. If a different type of content is being shown,
        /// that content is first saved in m_ucActiveView so HideModalOverlay can bring it back.
        /// Each call also adds a one-shot handler for the next ModalContentHidden.
        /// </summary>
        public void ShowModalOverlay(object overlayControl)
        {
            try
            {
                // The handler captures this reference so that it unsubscribes from the same
                // presenter it subscribed to.
                var tempModalPresenter = modalPresenter;
                //Preserve active View
                if (modalPresenter.ModalContent != null && overlayControl.GetType() != modalPresenter.ModalContent.GetType())
                {
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 5510, "ShowModalOverlay: Changed type to = {0} from = {1}", overlayControl.GetType(), modalPresenter.ModalContent.GetType());
                    m_ucActiveView = modalPresenter.ModalContent as UserControl;
                    // IsModal is set to false before the content is swapped, so the presenter
                    // hides the old content before showing the new one.
                    modalPresenter.IsModal = false;

                }
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 5511, "ShowModalOverlay: type={0} ", overlayControl.GetType());

                modalPresenter.ModalContent = overlayControl;
                modalPresenter.IsModal = true;

                // Declared as null first so the lambda can refer to itself when it unsubscribes.
                RoutedEventHandler handlerModalContentHidden = null;
                handlerModalContentHidden = (sender, args) =>
                {
                    lock (m_lock)
                    {
                        AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 5511, "ModalContentHidden sender = {0}, args = {1}", sender.ToString(), args.ToString());

                        // When a MessageView is hidden and no view was saved, the content is
                        // cleared so that the message is not kept on the presenter.
                        if (sender != null && (sender as ModalContentPresenter).ModalContent.GetType() == typeof(MessageView))
                        {
                            if (m_ucActiveView == null)
                            {
                                (sender as ModalContentPresenter).ModalContent = null;
                                m_ucActiveView = null;   //NOTE: dont store old window 
                            }
                        }
                    }
                    // Removing itself makes the handler fire only for the first hide after this
                    // call.
                    tempModalPresenter.ModalContentHidden -= handlerModalContentHidden;

                };
                tempModalPresenter.ModalContentHidden += handlerModalContentHidden;
            }
            catch (Exception ex)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5500, ex.Message);
            }
        }
        // Hide the ModalContentPresenter
        public void HideModalOverlay(Type type)
        {
            // Acts only when the shown content is of the given type. Example: a MessageView is
            // showing and the network drops, so ShowModalOverlay saves the MessageView and shows
            // NoInternetView; when the network returns, HideModalOverlay(typeof(NoInternetView))
            // puts the MessageView back and clears the saved view. With nothing saved, the overlay
            // is hidden and its content stays assigned.
            if (modalPresenter.ModalContent != null)
                if (type == modalPresenter.ModalContent.GetType())
                {
                    modalPresenter.IsModal = false;
                    if (m_ucActiveView != null)
                    {
                        modalPresenter.ModalContent = m_ucActiveView;
                        modalPresenter.IsModal = true;
                        m_ucActiveView = null;  //NOTE: don't store old window 

                    }
                }
        }


        /// <summary>
        /// Shows a yes/no message box and returns true when the user answered yes.
        /// </summary>
        /// <param name="question"></param>
        /// <param name="caption"></param>
        /// <returns></returns>
        public async Task<bool> ShowMessageBoxAsync(string question, string caption)
        {
            // MessageBox.Show runs on a thread-pool thread, so the caller's thread is not blocked
            // while waiting; only a Yes answer gives true.
            return await Task<bool>.Factory.StartNew(() =>
            {
                var result = System.Windows.MessageBox.Show(question, caption, MessageBoxButton.YesNo);
                return (result == MessageBoxResult.Yes);
            });
        }

        public async Task<bool> ShowMvvmMessageBox(object overlayControl, MessageBoxResult expectedResult = MessageBoxResult.OK,
            Action delegateAction = null)
        {
            // Runs the setup on the window's dispatcher, so it can be called from any thread. The
            // returned task gives true once the overlay is set up, even if that failed, and says
            // nothing about the user's answer; the answer reaches the caller only through
            // delegateAction.
            return await this.Dispatcher.InvokeAsync(() =>
            {

                try
                {
                    // Assign the current modal presenter.
                    var tempModalPresenter = modalPresenter;
                    modalPresenter.ModalContent = overlayControl;
                    modalPresenter.IsModal = true;
                    if (delegateAction != null)//!= null
                                               //if the message box is hidden the method parameter Action is invoked
                    {
                        RoutedEventHandler handlerModalContentHidden = null;
                        handlerModalContentHidden = (sender, args) =>
                        {
                            lock (m_lock)
                            {
                                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 5711, "ModalContentHidden sender = {0}, args = {1}", sender.ToString(), args.ToString());
                                // expectedResult defaults to OK, so by default the action runs
                                // only when the overlay closes with OK; any other result hides the
                                // overlay without running it.
                                if (((ModalContentPresenter)sender).ModalResult == expectedResult)
                                {
                                    delegateAction.DynamicInvoke();
                                }
                            }
                            //Important unsubscribe from eventhendler
                            tempModalPresenter.ModalContentHidden -= handlerModalContentHidden;
                        };
                        tempModalPresenter.ModalContentHidden += handlerModalContentHidden;
                    }
                }
                catch (Exception ex)
                {
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5700, ex.Message);
                }
                return true;
            });
        }


        /// <summary>
        /// Does the same as ShowMvvmMessageBox, but synchronously on the calling thread, so it must
        /// be called on the UI thread. Unlike ShowModalOverlay, it does not save the content it
        /// replaces.
        /// </summary>
        public void ShowMessageBoxOverlay(object overlayControl, MessageBoxResult expectedResult = MessageBoxResult.OK,
            Action delegateAction = null)
        {
            try
            {
                var tempModalPresenter = modalPresenter;
                modalPresenter.ModalContent = overlayControl;
                modalPresenter.IsModal = true;
                if (delegateAction != null)//!= null
                {

                    RoutedEventHandler handlerModalContentHidden = null;
                    handlerModalContentHidden = (sender, args) =>
                    {
                        lock (m_lock)
                        {
                            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 5611, "ModalContentHidden sender = {0}, args = {1}", sender.ToString(), args.ToString());

                            // DynamicInvoke calls the parameterless action through reflection; an
                            // exception it throws is wrapped in TargetInvocationException and is
                            // not caught by the try around the subscription.
                            if (((ModalContentPresenter)sender).ModalResult == expectedResult)
                            {
                                delegateAction.DynamicInvoke();
                            }
                        }
                        tempModalPresenter.ModalContentHidden -= handlerModalContentHidden;
                    };
                    tempModalPresenter.ModalContentHidden += handlerModalContentHidden;
                }
            }
            catch (Exception ex)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5600, ex.Message);
            }
        }
        #endregion
    }
}
