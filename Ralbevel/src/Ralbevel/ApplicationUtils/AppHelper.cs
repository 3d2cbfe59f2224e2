using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Ralbevel.TraceListener;

[assembly: InternalsVisibleTo("DriverUpdater.Tests")]

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Product data of the entry assembly, its tracing, data folder and registry values.
    /// </summary>
    public class AppHelper
    {
        private static readonly Lazy<AppHelper> instance = new Lazy<AppHelper>(() => new AppHelper());

        // Hosts without an entry assembly (designer, test runner domains) use this library.
        private readonly Assembly productAssembly = Assembly.GetEntryAssembly() ?? typeof(AppHelper).Assembly;

        private AppHelper()
        {
            Tracer = new TraceSource(productAssembly.GetName().Name);
        }

        public static AppHelper Instance => instance.Value;

        public TraceSource Tracer { get; }

        public string ProductTitle => productAssembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;

        public string ProductCopyright => productAssembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;

        public string ProductTrademark => productAssembly.GetCustomAttribute<AssemblyTrademarkAttribute>()?.Trademark;

        private string CompanyName => productAssembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company;

        private string ProductName => productAssembly.GetCustomAttribute<AssemblyProductAttribute>().Product;

        /// <summary>The product's folder below the common application data folder.</summary>
        public string CommonApplicationDataPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyName, ProductName);

        /// <summary>
        /// Sets the trace level; the first call adds a time-stamped trace file in the "Logs" data folder.
        /// </summary>
        public void SetTracing(SourceLevels level)
        {
            Tracer.Switch.Level = level;
            if (!Tracer.Listeners.OfType<TextWriterTraceListenerWithTime>().Any())
            {
                string file = Path.Combine(GetCommonProgramDataFolder("Logs", true), $"{ProductName}_{DateTime.Now:yyyyMMdd_HHmmss}.log");
                Tracer.Listeners.Add(new TextWriterTraceListenerWithTime(file));
            }
        }

        /// <summary>CommonApplicationDataPath, or the sub folder below it.</summary>
        public string GetCommonProgramDataFolder(string sub = null, bool ensureExists = false)
        {
            string folder = sub == null ? CommonApplicationDataPath : Path.Combine(CommonApplicationDataPath, sub);
            if (ensureExists)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public string RemoveInvalidFileNameChars(string fileName)
        {
            return string.Concat(fileName.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>The product's registry key path, "Software\Company\Product[\subKey]".</summary>
        internal string RegistryPath(string subKey)
        {
            string path = $@"Software\{CompanyName}\{ProductName}";
            return string.IsNullOrEmpty(subKey) ? path : path + @"\" + subKey;
        }

        /// <summary>
        /// Reads a value of the product's key from the hives in the order given (current user when
        /// none); the first hive holding it wins, defaultValue when none does.
        /// </summary>
        public string GetRegistryString(string subKey, string name, string defaultValue = null, params RegistryKey[] hives)
        {
            if (hives == null || hives.Length == 0)
            {
                hives = new[] { Registry.CurrentUser };
            }
            foreach (RegistryKey hive in hives)
            {
                using (RegistryKey key = hive.OpenSubKey(RegistryPath(subKey)))
                {
                    if (key?.GetValue(name) is string value)
                    {
                        return value;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>Writes a value into the product's key of the current user.</summary>
        public void SetRegistryString(string subKey, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath(subKey)))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>Version of the assembly the full name resolves to (GAC included), 0.0.0.0 when none.</summary>
        public static Version GetGACVersion(string assemblyName)
        {
            try
            {
                return Assembly.ReflectionOnlyLoad(assemblyName).GetName().Version;
            }
            catch (Exception)
            {
                return new Version(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Opens the help file "topic.html" beside the program; when localized, "topic.culture.html"
        /// is preferred if it is there.
        /// </summary>
        public void CallHelp(object owner, string topic, bool localized = true)
        {
            string folder = Path.GetDirectoryName(productAssembly.Location);
            string file = Path.Combine(folder, $"{topic}.{CultureInfo.CurrentUICulture.Name}.html");
            if (!localized || !File.Exists(file))
            {
                file = Path.Combine(folder, topic + ".html");
            }
            Tracer.TraceEvent(TraceEventType.Information, 0, $"Opening help {file}");
            Process.Start(file);
        }
    }
}
