/*
 * Loads one culture's translations from XML into a name-to-text table and wraps it in a resource
 * set and a caching resource manager. The reader first takes entries from the component assembly's
 * embedded XML. It then layers a language file over them, taken from the Translation folder beside
 * the application, from an embedded fallback, or, in the designer, from paths in environment
 * variables. Later values replace earlier ones with the same element name. XmlResourceManager
 * builds one XmlResourceSet per five-character culture name.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Xml.Linq;
using System.Collections.Generic;
using Ralbevel.Exceptions;

namespace Ralbevel.Localization
{
    public sealed class XmlResourceReader : IResourceReader
    {
        private const string TRANSLATION_FILE_NAME = "Resources.xml";
        /// <summary>
        /// Element name to text; null after Dispose.
        /// </summary>
        private Hashtable resources;
        private CultureInfo culture;
        public XmlResourceReader(CultureInfo cultureInfo)
        {
            resources = new Hashtable();
            culture = cultureInfo;
            ReadResources(cultureInfo);
        }


        public IDictionaryEnumerator GetEnumerator()
        {
            return resources.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            resources = null;
            culture = null;
            GC.SuppressFinalize(this);
        }

        private string GetFullPath(XElement xElement)
        {
            if (xElement.Parent != null)
            {
                return GetFullPath(xElement.Parent) + "/" + xElement.Name.LocalName; // Recursive call
            }
            else
            {
                return "/" + xElement.Name.LocalName; // Root element
            }
        }

        private void ReadResources(CultureInfo cultureInfo)
        {
            var lang = cultureInfo.Name;

            // For entry assembly App and de-DE the file name is App_de-DE.xml.
            var languageFileName = string.Format("{0}_{1}.xml", Assembly.GetEntryAssembly().GetName().Name, lang);

            #region basic translation

            #region even more basic translation -> Resources.xml
            var filePath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Translation"), languageFileName);
            // Designer lookup order is VS_DESIGNER_TRANSLATION_FILE, then the language file, then
            // Resources.xml, both in TRANSLATIONDIR or C:\Translation; if none exists the reader
            // returns before reading anything, leaving the table empty.
            if (TranslationManager.Instance.IsInDesignMode == true)
            {
                // design-time resources do not contain the keys for strings translated in the XAML as they are not set via Translate extension
                filePath = Environment.GetEnvironmentVariable("VS_DESIGNER_TRANSLATION_FILE");
                if (File.Exists(filePath) == false)
                {
                    var path = Environment.GetEnvironmentVariable("TRANSLATIONDIR");
                    if (string.IsNullOrEmpty(path) == true)
                        path = @"C:\Translation";

                    filePath = Path.Combine(path, languageFileName);
                    if (File.Exists(filePath) == false)
                    {
                        filePath = Path.Combine(path, TRANSLATION_FILE_NAME);
                        if (File.Exists(filePath) == false)
                            return;
                    }
                }
            }

            // Holds names whose value starts with the "##### " marker; such values are kept out of
            // the table.
            Hashtable missingResources = new Hashtable();

            System.Xml.Linq.XDocument doc = null;
            var pkgPack = "pack";
            if (UriParser.IsKnownScheme(pkgPack) == false)
            {
                // Reading UriSchemePack runs PackUriHelper's static setup, which registers the
                // pack scheme so the Uri below can be parsed outside a running WPF application.
                var res = PackUriHelper.UriSchemePack;
            }
            // First layer is the component assembly's per-language XML; if it is absent only a
            // trace line is written and loading continues.
            var uri = new Uri("pack://application:,,,/SyreFen;component/translation/syrefen_" + lang + ".xml");
         
            var packStreamInfo = Application.GetResourceStream(uri);

            if (packStreamInfo != null)
            {
                using (var stream = packStreamInfo.Stream)
                {
                    StreamReader reader = new StreamReader(stream);
                    if (reader != null)
                        doc = System.Xml.Linq.XDocument.Parse(reader.ReadToEnd());
                }

                if (doc != null)
                {
                    // Descendants covers every nested element. Within this file the first element
                    // of a given name wins, and the name includes any XML namespace in braces.
                    foreach (var element in doc.Root.Descendants())
                    {
                        string elementName = element.Name.ToString();
                        if (resources.ContainsKey(elementName) == false)
                        {
                            if (element.Value.StartsWith("##### ") == true)
                                missingResources[elementName] = element.Value;
                            else
                                resources.Add(elementName, element.Value);
                        }
                    }
                }
            }
            else
                System.Diagnostics.Trace.WriteLine(string.Format("Couldn't get tranlations from {0}", uri.AbsolutePath));

            doc = null;
            // Second layer is the language file on disk, or else the same name in lower case as an
            // embedded resource; when neither exists, MissingComponentException carries the disk
            // path.
            if (!File.Exists(filePath))
            {
                var packStreamInfo2 = Application.GetResourceStream(new Uri("pack://application:,,,/translation/" + languageFileName.ToLower()));

                if (packStreamInfo2 == null)
                    throw new MissingComponentException(filePath);
                else
                    using (var stream = packStreamInfo2.Stream)
                    {
                        StreamReader reader = new StreamReader(stream);
                        if (reader != null)
                            doc = System.Xml.Linq.XDocument.Parse(reader.ReadToEnd());
                    }
            }
            else
                doc = System.Xml.Linq.XDocument.Load(filePath);

            if (doc == null)
                return;

            foreach (XElement element in doc.Root.Descendants())
            {
                // Values in this layer overwrite earlier ones. An element with attributes stores
                // each attribute value in turn, so its last attribute's value wins; otherwise the
                // element text is used.
                if (element.HasAttributes)
                {
                    foreach (var attribute in element.Attributes())
                    {
                        var elementName = element.Name.ToString();
                        if (resources.ContainsKey(elementName))
                            resources[elementName] = attribute.Value;
                        else
                            resources.Add(elementName, attribute.Value);
                    }
                }
                else
                {
                    string elementName = element.Name.ToString();
                    if (resources.ContainsKey(elementName))
                        resources[elementName] = element.Value;
                    else
                        resources.Add(elementName, element.Value);
                }
            }
            #endregion
            #endregion
        }
    }

    public class XmlResourceSet : ResourceSet
    {
        /// <summary>
        /// The ResourceSet base reads every entry of a new reader for this culture into its table.
        /// </summary>
        public XmlResourceSet(CultureInfo cultureInfo)
            : base(new XmlResourceReader(cultureInfo))
        {         
        }

        public override Type GetDefaultReader()
        {
            return typeof(XmlResourceReader);
        }
    }

    public sealed class XmlResourceManager : ResourceManager, IDisposable
    {
        private Hashtable resources;

        public XmlResourceManager()
            : base()
        {
            resources = new Hashtable();
        }

        public XmlResourceManager(string baseName, Assembly assembly, Type usingResourceSet)
            : base(baseName, assembly, usingResourceSet)
        {
            resources = new Hashtable();
        }

        /// <summary>
        /// Same caching rule as ResXResourceManager but without a lock or a fallback for short
        /// names: only five-character names create a set, and names of any other length get null.
        /// </summary>
        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            if (culture == null)
                throw new ArgumentNullException("culture");

            if (string.IsNullOrEmpty(culture.Name))
                culture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            if (culture.Name.Length == 5 && !resources.Contains(culture.Name) && createIfNotExists)
                resources.Add(culture.Name, new XmlResourceSet(culture));
            return resources[culture.Name] as XmlResourceSet;
        }

        /// <summary>
        /// Releases the sets cached by the ResourceManager base.
        /// </summary>
        public void Dispose()
        {
            #region II. like close extra Code
            ReleaseAllResources();
            #endregion

            GC.SuppressFinalize(this);      // Finalization is not needed.
        }
    }
}
