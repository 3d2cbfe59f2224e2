/*
 * Main-window view model holding the header logo and the visibility of the header logo and of
 * messages. The first instance constructed registers itself as the shared one, and Instance
 * creates one under a lock when none exists. Outside design mode, the constructor loads
 * CompanyLogo.png from the entry assembly's resources. It falls back to a logo in the SyreFen
 * assembly when that yields nothing.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Ralbevel.Localization;
using Ralbevel.ApplicationUtils;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using Ralbevel.Mvvm;

namespace SyreFen.ViewModels
{
    /// <summary>
    /// The view model for the main window
    /// </summary>
    [Locator("SyreFenViewModel")]
    public class SyreFenViewModel : ViewModelBase
    {

        #region Members

        /// <summary>
        /// Shared instance; the first SyreFenViewModel constructed registers itself here.
        /// </summary>
        private static volatile SyreFenViewModel _SyreFenViewModel = null;
        private static object m_lock = new object();

        /// <summary>
        /// Plain auto-properties that raise no change notification; the constructor sets both to
        /// Visible.
        /// </summary>
        public Visibility HeaderLogoVisibility { get; set; }
        public Visibility MessagesVisibility { get; set; }

        public BitmapImage HeaderLogo { get; set; }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the singleton instance of SyreFenViewModel
        /// </summary>
        public static SyreFenViewModel Instance
        {
            get
            {
                if (_SyreFenViewModel == null)
                {
                    lock (m_lock) // thread safety
                    {
                        // Checked again inside the lock, so two threads racing past the first
                        // check create only one instance.
                        if (_SyreFenViewModel == null)
                            _SyreFenViewModel = new SyreFenViewModel();
                    }
                }
                return _SyreFenViewModel;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The default constructor.
        /// </summary>
        public SyreFenViewModel()
        {
            if (_SyreFenViewModel == null)
            {
                _SyreFenViewModel = this;
            }

            HeaderLogoVisibility = Visibility.Visible;
            MessagesVisibility = Visibility.Visible;
            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();

            // The entry assembly's logo is only tried when the default value of
            // IsInDesignModeProperty is false, that is, outside a designer.
            if (!((bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue))
            {
                try
                {
                    Uri uri = new Uri("pack://application:,,,/" + entryAssembly.GetName().Name + ";component/Resources/CompanyLogo.png");
                    HeaderLogo = new BitmapImage(uri);
                }
                catch (Exception e)
                {
                    // A failure is only traced at verbose level and to Trace, and HeaderLogo stays
                    // null for the fallback below.
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 0, e.Message);

                    Trace.WriteLine(e.Message);
                }                
            }
            // fallback
            if (HeaderLogo == null)
                HeaderLogo = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/header_logo_em.png"));

        }

        #endregion 
    }
}
