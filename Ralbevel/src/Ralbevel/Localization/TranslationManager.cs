using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;

namespace Ralbevel.Localization
{
    /// <summary>
    /// Translates keys through the translation provider (a ResxTranslationProvider unless one is
    /// set) in the current language, which is always one of the provider's languages and is the
    /// UI culture.
    /// </summary>
    public class TranslationManager
    {
        private static readonly Lazy<TranslationManager> instance = new Lazy<TranslationManager>(() => new TranslationManager());

        private ITranslationProvider translationProvider;
        private CultureInfo currentLanguage;
        private bool? isInDesignMode;

        public static TranslationManager Instance => instance.Value;

        public event EventHandler LanguageChanged;

        public ITranslationProvider TranslationProvider
        {
            get
            {
                if (translationProvider == null)
                {
                    TranslationProvider = new ResxTranslationProvider();
                }
                return translationProvider;
            }
            set
            {
                translationProvider = value;
                CurrentLanguage = currentLanguage ?? Thread.CurrentThread.CurrentUICulture;
            }
        }

        /// <summary>
        /// Setting a language the provider does not offer selects its first language.
        /// LanguageChanged is raised when the language changes.
        /// </summary>
        public CultureInfo CurrentLanguage
        {
            get
            {
                return TranslationProvider != null ? currentLanguage : null;
            }
            set
            {
                var languages = TranslationProvider.Languages;
                CultureInfo language = languages.Contains(value) || languages.Count == 0 ? value : languages[0];
                bool changed = !language.Equals(currentLanguage);
                currentLanguage = language;
                Thread.CurrentThread.CurrentUICulture = language;
                CultureInfo.DefaultThreadCurrentUICulture = language;
                if (changed)
                {
                    LanguageChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsInDesignMode => (isInDesignMode ?? (isInDesignMode = ReadIsInDesignMode())).Value;

        // Kept apart so that only this method needs PresentationFramework.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ReadIsInDesignMode()
        {
            return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
        }

        /// <summary>The translation of key, "!key!" when there is none.</summary>
        public object Translate(string key)
        {
            return TranslationProvider.Translate(key) ?? $"!{key}!";
        }

        public string GetString(string key)
        {
            return Translate(key).ToString();
        }
    }
}
