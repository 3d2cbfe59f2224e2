/*
 * Builds a string table for one culture from .resx XML files embedded as WPF resources, for use as
 * the reader behind ResXResourceSet. At run time the constructor loads the component assembly's
 * resx first and then the application's own, so an application entry with the same name replaces
 * the component's. In the XAML designer process it loads no entries. Instead it gathers
 * directories from the registry and from running .vshost processes, then hooks AssemblyResolve so
 * satellite resource assemblies can be found there. Enumeration reads the live table, and Dispose
 * clears it so later enumeration throws ObjectDisposedException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.IO;
using System.Diagnostics.Contracts;
using System.Security.Permissions;
using System.Runtime.Versioning;
using System.Management;
using Microsoft.Win32;
using System.Windows.Resources;
using System.IO.Packaging;

namespace Ralbevel.Localization
{
    public sealed class ResXResourceReader : IResourceReader
    {
        // Returns an enumerator for this dictionary.
        public IDictionaryEnumerator GetEnumerator()
        {
            Contract.Ensures(Contract.Result<IDictionaryEnumerator>() != null);
            return this.GetEnumeratorHelper();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            Contract.Ensures(Contract.Result<IEnumerator>() != null);
            return this.GetEnumeratorHelper();
        }

        private CultureInfo culture;

        /// <summary>
        /// Name-to-value map filled once in the constructor; null after Dispose, which is how the
        /// enumerator detects disposal.
        /// </summary>
        private System.Collections.Hashtable Table;

        /// <summary>
        /// Directories searched by OnAssemblyResolve; static, so every reader and the single
        /// resolver share one list.
        /// </summary>
        private static List<string> _assemblyProbingPaths;

        public ResXResourceReader(CultureInfo cultureInfo)
        {
            this.culture = cultureInfo;

            // The table must exist before ReadResources adds entries to it.
            this.CommonInit();

            ReadResources(cultureInfo);
        }

        private void CommonInit()
        {
            this.Table = new Hashtable();
        }

        private IDictionaryEnumerator GetEnumeratorHelper()
        {
            Contract.Ensures(Contract.Result<IDictionaryEnumerator>() != null);
            Hashtable copyOfTable;
            // Reads the field once so the null check and the enumeration use the same reference.
            copyOfTable = this.Table;
            if (copyOfTable == null)
            {
                throw new ObjectDisposedException(null, "ObjectDisposed_ResourceSet");
            }
            return copyOfTable.GetEnumerator();
        }


        public void Close()
        {
            Dispose();
        }


        /// <summary>
        /// Nulls the table so GetEnumerator afterwards throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            this.Table = null;
            this.culture = null;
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

        private static string GetProcessFilepath(int processId)
        {
            // Asks WMI for the executable path of one process id; the first returned row wins, and
            // null comes back when the query returns no row.
            string query = "SELECT ProcessId, ExecutablePath FROM Win32_Process WHERE ProcessId = " + processId;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (var item in collection)
                        return (string)((ManagementObject)item)["ExecutablePath"];
                }
            }
            return null;
        }




        private void ReadResources(CultureInfo cultureInfo)
        {
            // Design mode is taken from either the translation manager or the default metadata of
            // the designer property; in design mode outside XDesProc.exe nothing is loaded and the
            // table stays empty.
            if (TranslationManager.Instance.IsInDesignMode || (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                if (AppDomain.CurrentDomain.FriendlyName == "XDesProc.exe")
                {
                    // resolve assemblies when needed
                    _assemblyProbingPaths = new List<string>();

                    // Optional per-user setting: a semicolon-separated AssemblyPath value, e.g.
                    // "C:\a; C:\b", becomes two trimmed entries.
                    string configurationPath = @"Software\ResxExtension";
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(configurationPath, false))
                    {
                        if (key != null)
                        {
                            string assemblyPath = key.GetValue("AssemblyPath") as string;
                            if (assemblyPath != null)
                            {
                                string[] paths = assemblyPath.Split(';');
                                foreach (string path in paths)
                                    _assemblyProbingPaths.Add(path.Trim());
                            }
                        }
                    }

                    // add output dirs of vshost processes in case configuration was not set
                    Process[] currentProcesses = Process.GetProcesses();
                    foreach (Process currentProcess in currentProcesses)
                    {
                        // Any exception from reading a process or querying WMI is swallowed, so
                        // the scan continues with the next process.
                        try
                        {
                            if (currentProcess.ProcessName.Contains(".vshost"))
                            {
                                string processPath = GetProcessFilepath(currentProcess.Id);
                                if (processPath != null)
                                    _assemblyProbingPaths.Add(Path.GetDirectoryName(processPath));
                            }
                        }
                        catch { }
                    }

                    // The probing list is static and replaced on every call, so the resolver uses
                    // the paths of the most recently built reader. It is subscribed once.
                    AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
                    AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                    // Design-time readers return here without adding any entries.
                    return;
                }
            }
            else
            {
                string lang = cultureInfo.Name;
                string filePath = string.Empty;
                // LCID 1033 uses the base file; any other culture uses its name, so de-DE reads
                // properties/resources.de-DE.resx.
                if (cultureInfo.LCID == 1033) // en-US
                    filePath = string.Format("properties/resources.resx");
                else
                    filePath = string.Format("properties/resources.{0}.resx", lang);

                // First source is the component assembly's embedded resx, and a missing stream
                // throws. ToDictionary throws if two data elements share a name, and each data
                // element needs a name attribute and a value child.
                using (Stream resxStream = Application.GetResourceStream(new Uri(@"pack://application:,,,/SyreFen;component/" + filePath))?.Stream)
                if (resxStream == null)
                    throw new Exception(string.Format("Missing culture {0} in SyreFen resources!", culture.Name));
                else
                    foreach (KeyValuePair<string, string> keyValue in (XDocument.Load(resxStream)).Root.Elements("data").ToDictionary(e => e.Attribute("name").Value, e => e.Element("value").Value))
                        Table.Add(keyValue.Key, keyValue.Value);

                // Second source is the application's own resx at the same relative path; its
                // values overwrite component entries with the same key and add new ones, so the
                // application wins.
                using (Stream resxStream2 = Application.GetResourceStream(new Uri(@"pack://application:,,,/" + filePath))?.Stream)
                if (resxStream2 == null)
                    throw new Exception(string.Format("Missing culture {0} in App resources!", culture.Name));
                else
                    foreach (KeyValuePair<string, string> keyValue in (XDocument.Load(resxStream2)).Root.Elements("data").ToDictionary(e => e.Attribute("name").Value, e => e.Element("value").Value))
                        if (Table.ContainsKey(keyValue.Key))
                            Table[keyValue.Key] = keyValue.Value;
                        else
                            Table.Add(keyValue.Key, keyValue.Value);
            }

        }

        /// <summary>
        /// Resolves only satellite resource assemblies other than this assembly's own, by picking
        /// the newest matching DLL under the probing directories.
        /// </summary>
        static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;

            string[] assemblyInfo = args.Name.Split(',');
            if (assemblyInfo.Length < 3)
                return null;
            string name = assemblyInfo[0];
            if (!name.EndsWith(".resources"))
                return null; // this resolver is usefull for resource assemblies only
                             // preventing the Visual Studio 2010 chrash

            string myName = Assembly.GetExecutingAssembly().GetName().Name;
            if (name == myName + ".resources")
                return null; // do not try to resolve own resources (they should be able to be loaded using default probing mechanism)

            // return already loaded assembly if already available
            Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            // An assembly already loaded with the exact full name is returned instead of loading
            // another copy; the scan starts from the end of the list.
            for (int i = loadedAssemblies.Length - 1; i >= 0; i--)
            {
                Assembly loadedAssembly = loadedAssemblies[i];
                if (loadedAssembly.FullName == args.Name)
                    return loadedAssembly;
            }

            // " Culture=de" splits on '=' to give "de", the subdirectory to search.
            string[] cultureInfo = assemblyInfo[2].Split('=');
            if (cultureInfo.Length < 2)
                return null;
            string cultureName = cultureInfo[1];
            string fileName = string.Format("{0}.dll", name);

            // search in directories
            string temporaryPath = null;
            DateTime latestWriteTime = DateTime.MinValue;
            // Each path contributes path\de\Foo.resources.dll if it exists; when several exist,
            // the one with the latest write time wins, and a file equal in time to the current
            // pick does not replace it.
            foreach (string path in _assemblyProbingPaths)
            {
                string currentPath = Path.Combine(Path.Combine(path, cultureName), fileName);
                if (File.Exists(currentPath) && File.GetLastWriteTime(currentPath) > latestWriteTime)
                {
                    temporaryPath = currentPath;
                    latestWriteTime = File.GetLastWriteTime(currentPath);
                }
            }

            // load the assembly if found
            if (temporaryPath != null)
            {
                // Loading from the bytes read by ReadAllBytes leaves no file handle open on the
                // DLL.
                assembly = Assembly.Load(File.ReadAllBytes(temporaryPath));
            }

            // Null when no probing directory held the file.
            return assembly;
        }

    }

}
