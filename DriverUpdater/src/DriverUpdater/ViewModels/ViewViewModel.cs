/*
 * Describes one navigable view by its type name, which gives its translated title, and by the view
 * instance once it exists. TriggerTranslation lets bindings pick up a new title after the language
 * changes.
 */
using Ralbevel.Localization;
using Ralbevel.Mvvm;

namespace DriverUpdater.ViewModels
{
    /// <summary>
    /// One navigable view: its type name and, once navigated to, its instance.
    /// </summary>
    public class ViewViewModel : ViewModelBase
    {
        private object view;

        public string Name { get; set; }

        public string DisplayName
        {
            // A Name of "MainView" gives IDS_TXT_T0_TITLE_MAINVIEW, the same key that
            // HeaderControl uses for that view's title.
            get { return TranslationManager.Instance.GetString("IDS_TXT_T0_TITLE_" + Name.ToUpperInvariant()); }
        }

        public object View
        {
            get { return view; }
            set
            {
                view = value;
                OnPropertyChanged("View");
            }
        }

        /// <summary>
        /// DisplayName is computed and has no stored value to set, so only this notification makes
        /// bindings read it again.
        /// </summary>
        public void TriggerTranslation()
        {
            OnPropertyChanged("DisplayName");
        }
    }
}
