/*
 * Supplies the resource set and resource manager used with ResXResourceReader. ResXResourceSet
 * hands a reader for its culture to the ResourceSet base, which copies the reader's entries into
 * the inherited Table that the lookups here read. ResXResourceManager caches sets by culture name
 * in a dictionary guarded by a lock shared by all instances. Its GetString walks from the
 * requested culture through its parents until a set has the key.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Diagnostics.Contracts;
using System.Resources;
using System.Linq;
using System.Windows;
using System.Globalization;
using System.Threading;

namespace Ralbevel.Localization
{
    public class ResXResourceSet : ResourceSet
    {
        /// <summary>
        /// Built on the first case-insensitive miss from a copy of Table, then reused; it is not
        /// rebuilt later.
        /// </summary>
        private Hashtable _caseInsensitiveTable;

        public ResXResourceSet(CultureInfo cultureInfo)
            : base(new ResXResourceReader(cultureInfo))
        {
        }
        public override Type GetDefaultReader()
        {
            return typeof(ResXResourceReader);
        }

        public override string GetString(string name)
        {
            Contract.Ensures(this.Reader != null || Table == null);

            Object value = GetObjectInternal(name);
            try
            {
                // A missing key yields null, which casts to string without error; only a
                // non-string value throws.
                return (string)value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidOperationException("InvalidOperation_ResourceNotString_Name");
            }
        }

        public override String GetString(String name, bool ignoreCase)
        {
            Contract.Ensures(this.Reader != null || Table == null);

            Object value = GetObjectInternal(name);
            String s;
            // Cast to String explicitly to avoid confusion between indexers
            // (object vs. string parameter)
            try
            {
                s = (String)value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidOperationException("InvalidOperation_ResourceNotString_Name");
            }
            // The case-insensitive table is consulted only when the exact lookup found nothing and
            // ignoreCase is set.
            if (s != null || !ignoreCase)
                return s;
            value = GetCaseInsensitiveObjectInternal(name);
            try
            {
                return (String)value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidOperationException("InvalidOperation_ResourceNotString_Name");
            }
        }

        private Object GetObjectInternal(String name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Hashtable copyOfTable;
            copyOfTable = this.Table;
            if (copyOfTable == null)
            {
                throw new ObjectDisposedException(null, "ObjectDisposed_ResourceSet");
            }

            return copyOfTable[name];
        }

        private Object GetCaseInsensitiveObjectInternal(String name)
        {
            Hashtable table = this.Table;
            if (table == null)
            {
                throw new ObjectDisposedException(null, "ObjectDisposed_ResourceSet");
            }
            // Lazy init for our special hash table of case insensitive data.
            Hashtable caseInsensitiveTable = _caseInsensitiveTable;
            if (caseInsensitiveTable == null)
            {
                // OrdinalIgnoreCase makes "Title" and "TITLE" the same key.
                caseInsensitiveTable = new Hashtable(StringComparer.OrdinalIgnoreCase);
                IDictionaryEnumerator en = table.GetEnumerator();
                while (en.MoveNext())
                {
                    caseInsensitiveTable.Add(en.Key, en.Value);
                }
                _caseInsensitiveTable = caseInsensitiveTable;
            }

            return caseInsensitiveTable[name];
        }
    }

    public sealed class ResXResourceManager : ResourceManager, IDisposable
    {

        public ResXResourceManager(string baseName, Assembly assembly, Type usingResourceSet)
            : base(baseName, assembly, usingResourceSet)
        {
            resources = new Hashtable();
        }

        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            Contract.Ensures(Contract.Result<ResourceSet>() != null || !createIfNotExists);

            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            // The invariant culture has an empty name; it is replaced by the thread's current UI
            // culture so it maps to a cached set.
            if (string.IsNullOrEmpty(culture.Name))
            {
                culture = Thread.CurrentThread.CurrentUICulture;
            }

            lock (m_lock)
            {
                // Only names of exactly five characters such as de-DE create a set. Shorter names
                // such as de return the first set in the dictionary's enumeration order once any
                // exists. Other names, or calls without createIfNotExists, only find an existing
                // entry or get null.
                if (culture.Name.Length == 5 && !resources.Contains(culture.Name) && createIfNotExists)
                {
                    resources.Add(culture.Name, new ResXResourceSet(culture));
                }
                else if (culture.Name.Length < 5 && resources.Count > 0)
                {
                    return resources.Values.Cast<ResourceSet>().First();
                }

                return resources[culture.Name] as ResourceSet;
            }
        }


        public override String GetString(String name)
        {
            return base.GetString(name);
        }


        public override String GetString(String name, CultureInfo culture)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (culture == null)
                culture = CultureInfo.CurrentUICulture;

            // createIfNotExists is true, so a five-character culture gets its set built and cached
            // here on first use.
            ResourceSet largeStringSet = InternalGetResourceSet(culture, true, true);
            if (largeStringSet != null)
            {
                string value = largeStringSet.GetString(name);
                if (value != null)
                    return value;
            }

            // fall back along the parent cultures
            ResourceSet lastResourceSet = null;
            // The walk stops at the invariant culture or at LCID 1033. For de-AT, after its own
            // set misses, the parent de gives the first cached set and the invariant culture maps
            // to the current UI culture's set, then the loop ends.
            CultureInfo MainAssemblyNeutralLanguage = new CultureInfo(1033);
            while (!culture.Equals(CultureInfo.InvariantCulture) && !culture.Equals(MainAssemblyNeutralLanguage))
            {
                culture = culture.Parent;

                ResourceSet rs = InternalGetResourceSet(culture, true, true);
                if (rs == null)
                    break;

                // The same set met twice in a row is not searched again.
                if (rs != lastResourceSet)
                {
                    String s = rs.GetString(name, false);
                    if (s != null)
                        return s;

                    lastResourceSet = rs;
                }
            }

            // Null when neither the culture nor any visited parent set has the key.
            return null;
        }

        public void Dispose()
        {
            #region II. like close extra Code
            ReleaseAllResources();
            #endregion

            GC.SuppressFinalize(this);                          // Finalization is not needed.
        }

        private Hashtable resources;

        /// <summary>
        /// Static, so every manager instance serialises cache access on the same object.
        /// </summary>
        private static Object m_lock = new Object();
    }
}
