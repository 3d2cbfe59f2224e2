/*
 * Tests helper classes the program builds on. These are AppHelper's data folder, file-name
 * cleaning, GAC version lookup and registry reads across hives, and a trace listener that stamps
 * each line with the time. They also cover the TranslationManager singleton, string encryption,
 * RelayCommand and a property notification of LicenseViewModel. Tests that touch the registry, the
 * manager's event or a log file remove their keys, handler or file before they end.
 */
using Microsoft.Win32;
using Ralbevel.ApplicationAssembly;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Ralbevel.Mvvm;
using Ralbevel.TraceListener;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DriverUpdater.Tests
{
    public class AppHelperTests
    {
        [Fact]
        public void DataPathAndProgramDataFolderAreTheSameFolder()
        {
            string folder = AppHelper.Instance.GetCommonProgramDataFolder(null, true);

            Assert.Equal(AppHelper.Instance.CommonApplicationDataPath, folder);
            Assert.True(Directory.Exists(folder));
        }

        [Fact]
        public void InvalidFileNameCharsAreRemoved()
        {
            string invalid = new string(Path.GetInvalidFileNameChars());

            // Every character of Path.GetInvalidFileNameChars, the slash included, is dropped with
            // nothing put in its place. So "Ven…dor_Na/me.zip" shrinks to "Vendor_Name.zip", while
            // underscores and dots stay.
            Assert.Equal("Vendor_Name.zip", AppHelper.Instance.RemoveInvalidFileNameChars($"Ven{invalid}dor_Na/me.zip"));
        }

        [Fact]
        public void GacVersionOfANameThatCannotBeLoadedIsZero()
        {
            Assert.Equal(new Version(0, 0, 0, 0), AppHelper.GetGACVersion(""));
            Assert.Equal(new Version(0, 0, 0, 0), AppHelper.GetGACVersion("No.Such.Assembly"));
        }

        [Fact]
        public void RegistryValueIsTakenFromTheFirstHiveHoldingIt()
        {
            // A fresh subkey name keeps the test clear of values left by other runs.
            string sub = "Test" + Guid.NewGuid().ToString("N");
            // The same value name is set to "user" through AppHelper and to "machine" directly
            // under LocalMachine. Each lookup below therefore shows which hive answered.
            AppHelper.Instance.SetRegistryString(sub, "Url", "user");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AppHelper.Instance.RegistryPath(sub)))
                key.SetValue("Url", "machine");
            try
            {
                // Without explicit hives, the current-user value wins. When hives are given, they
                // are searched in that order and the first holding the value answers. The default
                // comes back when none holds it.
                Assert.Equal("user", AppHelper.Instance.GetRegistryString(sub, "Url"));
                Assert.Equal("machine", AppHelper.Instance.GetRegistryString(sub, "Url", null, Registry.LocalMachine, Registry.CurrentUser));
                Assert.Equal("user", AppHelper.Instance.GetRegistryString(sub, "Url", null, Registry.CurrentUser, Registry.LocalMachine));
                Assert.Equal("none", AppHelper.Instance.GetRegistryString(sub, "Missing", "none", Registry.LocalMachine, Registry.CurrentUser));
            }
            finally
            {
                // Cleanup runs even when an assertion fails, so neither hive keeps the test key.
                Registry.CurrentUser.DeleteSubKeyTree(AppHelper.Instance.RegistryPath(sub));
                Registry.LocalMachine.DeleteSubKeyTree(AppHelper.Instance.RegistryPath(sub));
            }
        }

        [Fact]
        public void TraceFileLinesStartWithTheTime()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            var source = new TraceSource("SyreFenTest", SourceLevels.All);
            // Clearing the listeners drops the default one, so only the file listener gets the
            // events. SourceLevels.All lets the Verbose event through too.
            source.Listeners.Clear();
            var listener = new TextWriterTraceListenerWithTime(file);
            source.Listeners.Add(listener);

            // Creating the listener records its file in the static LastTraceFile.
            Assert.Equal(file, TextWriterTraceListenerWithTime.LastTraceFile);

            source.TraceEvent(TraceEventType.Error, 1, "first");
            source.TraceEvent(TraceEventType.Verbose, 2, "second");
            // Close flushes and releases the file so it can be read and deleted.
            listener.Close();

            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Equal(2, lines.Length);
            // Each event becomes one line that starts with a millisecond timestamp and the source
            // name and ends with the message.
            Assert.All(lines, l => Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} SyreFenTest", l));
            Assert.EndsWith("first", lines[0]);
            Assert.EndsWith("second", lines[1]);
        }
    }

    public class TranslationManagerTests
    {
        /// <summary>
        /// A provider that knows only IDS_OK and offers en-US and de-DE.
        /// </summary>
        private class DictionaryProvider : ITranslationProvider
        {
            public object Translate(string key) => key == "IDS_OK" ? "OK" : null;
            public object TranslateDebug(string key) => Translate(key);
            public bool HasKey(string key, CultureInfo culture) => Translate(key) != null;
            public IList<CultureInfo> Languages { get; } = new List<CultureInfo> { new CultureInfo("en-US"), new CultureInfo("de-DE") };
        }

        [Fact]
        public void MissingKeysAreVisibleAndLanguageChangesAreAnnounced()
        {
            var manager = TranslationManager.Instance;
            manager.TranslationProvider = new DictionaryProvider();
            // The language is set before the handler is attached, so this change is not counted.
            manager.CurrentLanguage = new CultureInfo("en-US");
            int changes = 0;
            EventHandler handler = (s, e) => changes++;
            manager.LanguageChanged += handler;
            try
            {
                Assert.Equal("OK", manager.GetString("IDS_OK"));
                // A missing key shows as the key between exclamation marks rather than as null or
                // empty.
                Assert.Equal("!IDS_MISSING!", manager.GetString("IDS_MISSING"));

                manager.CurrentLanguage = new CultureInfo("de-DE");
                Assert.Equal(1, changes);
                // Changing the language raises LanguageChanged once and also sets
                // CurrentUICulture.
                Assert.Equal("de-DE", CultureInfo.CurrentUICulture.Name);

                manager.CurrentLanguage = new CultureInfo("fr-FR");
                Assert.Equal(2, changes);
                // A language the provider does not offer still raises the event, but the manager
                // ends up on en-US.
                Assert.Equal("en-US", manager.CurrentLanguage.Name);
            }
            finally
            {
                // The manager is a singleton, so the handler is removed here; otherwise it would
                // keep counting during later tests.
                manager.LanguageChanged -= handler;
            }
        }
    }

    public class SyreFenMiscTests
    {
        [Fact]
        public void EncryptionRoundTrip()
        {
            // Encrypting with the class's own key gives text that differs from the input and
            // decrypts back to it.
            string cipher = Encryption.EncryptString("serial 12345", Encryption.c_sCryptKey);

            Assert.NotEqual("serial 12345", cipher);
            Assert.Equal("serial 12345", Encryption.DecryptString(cipher, Encryption.c_sCryptKey));
        }

        [Fact]
        public void RelayCommandAsksItsPredicate()
        {
            object executed = null;
            var command = new RelayCommand(p => executed = p, p => (string)p == "yes");

            // CanExecute passes its parameter to the predicate, and Execute passes it to the
            // action.
            Assert.True(command.CanExecute("yes"));
            Assert.False(command.CanExecute("no"));
            command.Execute("yes");
            Assert.Equal("yes", executed);
        }

        [Fact]
        public void LicenseVisibiltyRaisesItsOwnName()
        {
            var license = new SyreFen.ViewModels.LicenseViewModel();
            var raised = new List<string>();
            license.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            // Setting the property raises PropertyChanged with the name as spelled, Visibilty.
            license.Visibilty = true;
            Assert.Contains(nameof(license.Visibilty), raised);
        }
    }
}
