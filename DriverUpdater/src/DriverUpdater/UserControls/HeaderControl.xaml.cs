/*
 * Fills the header's title and subtitle from string resources whose keys end in the upper-cased
 * type name of the nearest enclosing UserControl. It does this when the control is loaded and
 * again on every language change while it stays loaded.
 */
using Ralbevel.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DriverUpdater.UserControls
{
    /// <summary>
    /// Title and subtitle of the view that holds the header, taken from the resources named after
    /// the view's type (IDS_TXT_T0_TITLE_MAINVIEW, IDS_TXT_T0_SUBTITLE_MAINVIEW, ...).
    /// </summary>
    public partial class HeaderControl : UserControl
    {
        public HeaderControl()
        {
            InitializeComponent();
            // Subscribes only while loaded and unsubscribes on Unloaded, so a header taken out of
            // the visual tree no longer reacts to language changes.
            Loaded += (s, e) =>
            {
                UpdateTexts(null, EventArgs.Empty);
                TranslationManager.Instance.LanguageChanged += UpdateTexts;
            };
            Unloaded += (s, e) => TranslationManager.Instance.LanguageChanged -= UpdateTexts;
        }

        private void UpdateTexts(object sender, EventArgs e)
        {
            // Walks up the visual tree to the first UserControl ancestor, which is the view that
            // hosts the header.
            DependencyObject view = VisualTreeHelper.GetParent(this);
            while (!(view is UserControl))
            {
                view = VisualTreeHelper.GetParent(view);
            }
            // For a MainView this gives "MAINVIEW", which yields the keys
            // IDS_TXT_T0_TITLE_MAINVIEW and IDS_TXT_T0_SUBTITLE_MAINVIEW.
            string name = view.GetType().Name.ToUpperInvariant();
            txtTitle.Text = TranslationManager.Instance.GetString("IDS_TXT_T0_TITLE_" + name);
            txtSubtitle.Text = TranslationManager.Instance.GetString("IDS_TXT_T0_SUBTITLE_" + name);
        }
    }
}
