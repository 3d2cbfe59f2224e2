/*
 * Answers translation lookups from a ResourceManager and lists the cultures the application
 * offers. The parameterless constructor uses ResXResourceManager over the entry assembly's
 * Properties.Resources base name, while the others use a standard ResourceManager. Every
 * constructor then builds the language list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;

namespace Ralbevel.Localization
{
    public class ResxTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager _resourceManager;

        private readonly List<CultureInfo> _languages = new List<CultureInfo>();

        public ResxTranslationProvider()
        {
            // For an entry assembly named App the base name becomes App.Properties.Resources.
            var defaultResourceSource = Assembly.GetEntryAssembly();
            var resourcesName = $"{defaultResourceSource.GetName().Name}.Properties.Resources";
            _resourceManager = new ResXResourceManager(resourcesName, defaultResourceSource ,typeof(ResXResourceSet));
            FillLanguages();
        }

        public ResxTranslationProvider(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
            FillLanguages();
        }

        public ResxTranslationProvider(Type resourceSource)
            : this(new ResourceManager(resourceSource))
        {
        }

        public ResxTranslationProvider(String baseName, Assembly assembly)
        {
            _resourceManager = new ResourceManager(baseName, assembly);
            FillLanguages();
        }

        private void FillLanguages()
        {
            // Clears and refills the list under a lock shared by all providers.
            lock (m_lock)
            {
                _languages.Clear();
                // In the designer only en-US is offered.
                if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                {
                    _languages.Add(new CultureInfo("en-US"));
                }
                else
                {
                    // The first language is the entry assembly's NeutralResourcesLanguage. If that
                    // attribute is missing, indexing [0] throws IndexOutOfRangeException.
                    // First add the default resources language
                    _languages.Add(CultureInfo.CreateSpecificCulture(((NeutralResourcesLanguageAttribute) Assembly.GetEntryAssembly().GetCustomAttributes(typeof (NeutralResourcesLanguageAttribute), false)[0]).CultureName));

                    // As available in generated resources file
                    using (var resourceReader = new System.Resources.ResourceReader(System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetEntryAssembly().GetName().Name + ".g.resources")))
                    foreach (System.Collections.DictionaryEntry s in resourceReader)
                    {
                        // Embedded resource keys such as properties/resources.de-de.resx match,
                        // and the first five characters of the match, de-de, become a culture;
                        // keys without a culture suffix are skipped.
                        Match match = Regex.Match((string)s.Key, @"[a-z]{2}-[A-Z]{2}.resx", RegexOptions.IgnoreCase);
                        if (match.Success == true)
                        {
                            _languages.Add(new CultureInfo(match.Value.Substring(0, 5)));
                        }
                    }
                }
            }
        }

        public object Translate(string key)
        {
            // Uses the thread's current UI culture.
            return _resourceManager.GetString(key);
        }

        public object TranslateDebug(string key)
        {
            // Identical to Translate.
            return _resourceManager.GetString(key);
        }

        public bool HasKey(string key, CultureInfo culture)
        {
            // A key counts as present only if its value for that culture is neither null nor
            // empty.
            return !string.IsNullOrEmpty(_resourceManager.GetString(key, culture));
        }

        /// <summary>
        /// Returns the live list, so callers see refills and can modify it.
        /// </summary>
        public IList<CultureInfo> Languages => _languages;

        private static Object m_lock = new Object();
    }
}
