using System;
using System.Diagnostics;
using System.Windows.Input;
using Ralbevel.Localization;
using Ralbevel.Mvvm;

namespace SyreFen.ViewModels
{
    /// <summary>
    /// The view model for a single license entry
    /// </summary>
    public class LicenseViewModel : ViewModelBase
    {
        #region Members

        private string _id;
        private string _price;
        private string _name;
        private bool _bought;
        private string _buyLink;
        private string _infoLink;
        private bool _visibility;
        private int _position;
        private bool _isFirstItem;
        private bool _isLastItem;
        private ICommand _buyCommand;
        private ICommand _infoCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// The default constructor places the license at the first position
        /// </summary>
        public LicenseViewModel()
        {
            // The default constructor marks the entry as first and not last. List entries use the
            // positional constructor instead.
            Position = 0;
            IsFirstItem = true;
            IsLastItem = false;
        }

        /// <summary>
        /// Creates a license entry at the given position of the list
        /// </summary>
        /// <param name="position">the index in the list</param>
        /// <param name="lastItem">true if the entry is the last one in the list</param>
        public LicenseViewModel(int position, bool lastItem = false)
        {
            Position = position;
            // Position 0 marks the first item. The entry cannot know the list length, so the
            // caller has to say whether it is the last one.
            IsFirstItem = (position == 0);
            IsLastItem = lastItem;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the license id
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Gets and sets the license price
        /// </summary>
        public string Price
        {
            get { return _price; }
            set
            {
                _price = value;
                OnPropertyChanged("Price");
            }
        }

        /// <summary>
        /// Gets and sets the license name; the given value is translated
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // The translation of the given key is stored, so reading Name back returns
                // whatever TranslationManager produced, not the key.
                _name = TranslationManager.Instance.GetString(value);
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets and sets whether the license is bought
        /// </summary>
        public bool Bought
        {
            get { return _bought; }
            set
            {
                _bought = value;
                OnPropertyChanged("Bought");
            }
        }

        /// <summary>
        /// Gets and sets the link to buy the license
        /// </summary>
        public string BuyLink
        {
            get { return _buyLink; }
            set
            {
                _buyLink = value;
                OnPropertyChanged("BuyLink");
            }
        }

        /// <summary>
        /// Gets and sets the link to the license information
        /// </summary>
        public string InfoLink
        {
            get { return _infoLink; }
            set
            {
                _infoLink = value;
                OnPropertyChanged("InfoLink");
                // InfoExists is derived from InfoLink, so bindings on it are refreshed here.
                OnPropertyChanged("InfoExists");
            }
        }

        /// <summary>
        /// Gets whether a usable information link exists
        /// </summary>
        public bool InfoExists
        {
            get
            {
                if (InfoLink != null && InfoLink.Length > 0)
                {
                    if (InfoLink.Contains("http") || InfoLink.Contains("www"))
                        return true;
                }
                return false;
            }
            // The value is ignored; the setter only raises a change notification.
            set
            {
                OnPropertyChanged("InfoExists");
            }
        }

        /// <summary>
        /// Gets and sets the visibility of the license
        /// </summary>
        public bool Visibilty
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibilty");
            }
        }

        /// <summary>
        /// Gets and sets the position in the list
        /// </summary>
        public int Position
        {
            get { return _position; }
            set
            {
                _position = value;
                OnPropertyChanged("Position");
                // IsEven depends on Position, so its binding is refreshed here as well.
                OnPropertyChanged("IsEven");
            }
        }

        /// <summary>
        /// Gets whether the position is even
        /// </summary>
        public bool IsEven
        {
            // Positions 0, 2 and 4 are even. A negative odd position gives -1 here, so it counts
            // as not even.
            get { return Position % 2 == 0; }
            set
            {
                OnPropertyChanged("IsEven");
            }
        }

        /// <summary>
        /// Gets and sets whether this is the first entry of the list
        /// </summary>
        public bool IsFirstItem
        {
            get { return _isFirstItem; }
            set
            {
                _isFirstItem = value;
                OnPropertyChanged("IsFirstItem");
            }
        }

        /// <summary>
        /// Gets and sets whether this is the last entry of the list
        /// </summary>
        public bool IsLastItem
        {
            get { return _isLastItem; }
            set
            {
                _isLastItem = value;
                OnPropertyChanged("IsLastItem");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Opens the buy link
        /// </summary>
        public virtual ICommand BuyCommand
        {
            get
            {
                if (_buyCommand == null)
                {
                    // Created once and reused; the predicate reads BuyLink on every query, so it
                    // follows later changes of the link.
                    _buyCommand = new RelayCommand(ExecuteBuyCommand, CanExecuteBuyCommand);
                }
                return _buyCommand;
            }
        }

        private void ExecuteBuyCommand(object parameter)
        {
            // replace the language placeholders of the link
            BuyLink = BuyLink.Replace("[CultureInfo]", TranslationManager.Instance.CurrentLanguage.ToString());
            // Each placeholder includes its closing bracket, so [CultureInfo] never matches inside
            // [CultureInfoL] and the order of these lines does not matter. For de-DE:
            // [CultureInfoU] gives DE-DE, [TwoLetterISOLanguageName] gives de,
            // [ThreeLetterISOLanguageName] gives deu, [LCID] gives 1031.
            BuyLink = BuyLink.Replace("[CultureInfoL]", TranslationManager.Instance.CurrentLanguage.ToString().ToLower());
            BuyLink = BuyLink.Replace("[CultureInfoU]", TranslationManager.Instance.CurrentLanguage.ToString().ToUpper());
            BuyLink = BuyLink.Replace("[ThreeLetterISOLanguageName]", TranslationManager.Instance.CurrentLanguage.ThreeLetterISOLanguageName);
            BuyLink = BuyLink.Replace("[ThreeLetterISOLanguageNameL]", TranslationManager.Instance.CurrentLanguage.ThreeLetterISOLanguageName.ToLower());
            BuyLink = BuyLink.Replace("[ThreeLetterISOLanguageNameU]", TranslationManager.Instance.CurrentLanguage.ThreeLetterISOLanguageName.ToUpper());
            BuyLink = BuyLink.Replace("[TwoLetterISOLanguageName]", TranslationManager.Instance.CurrentLanguage.TwoLetterISOLanguageName);
            BuyLink = BuyLink.Replace("[TwoLetterISOLanguageNameL]", TranslationManager.Instance.CurrentLanguage.TwoLetterISOLanguageName.ToLower());
            BuyLink = BuyLink.Replace("[TwoLetterISOLanguageNameU]", TranslationManager.Instance.CurrentLanguage.TwoLetterISOLanguageName.ToUpper());
            BuyLink = BuyLink.Replace("[LCID]", TranslationManager.Instance.CurrentLanguage.LCID.ToString());
            // The result is written back into BuyLink, so after the first click the link holds the
            // language that was current at that time. Process.Start opens it with the shell's
            // default handler.
            Process.Start(BuyLink);
        }

        /// <summary>
        /// Same rule as InfoExists: the link must be non-empty and contain "http" or "www".
        /// </summary>
        private bool CanExecuteBuyCommand(object parameter)
        {
            if (BuyLink != null && BuyLink.Length > 0)
            {
                if (BuyLink.Contains("http") || BuyLink.Contains("www"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the information link
        /// </summary>
        public virtual ICommand InfoCommand
        {
            get
            {
                if (_infoCommand == null)
                {
                    _infoCommand = new RelayCommand(ExecuteInfoCommand, CanExecuteInfoCommand);
                }
                return _infoCommand;
            }
        }

        /// <summary>
        /// Reached only when CanExecuteInfoCommand allows it, i.e. when InfoLink passes the same
        /// check as InfoExists.
        /// </summary>
        private void ExecuteInfoCommand(object parameter)
        {
            Process.Start(InfoLink);
        }

        private bool CanExecuteInfoCommand(object parameter)
        {
            if (InfoLink != null && InfoLink.Length > 0)
            {
                if (InfoLink.Contains("http") || InfoLink.Contains("www"))
                    return true;
            }
            return false;
        }

        #endregion
    }
}
