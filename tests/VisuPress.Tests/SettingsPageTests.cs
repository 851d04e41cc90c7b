using System;
using System.Globalization;
using System.IO;
using System.Linq;
using FtdiCommunication;
using VisuPress.Logging;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// The Setup tab of the settings page stores its choices through GeneralSettings, and the next start reads
    /// them: the log level and the language in App.OnStartup, the port settings in InitConnectionManagers
    /// (GeneralSettings.GetPortsSettings). The page and GeneralSettings need WPF, so the test writes the keys they
    /// write. Each start is an application domain of its own, with its own Settings.Default and, through
    /// XDG_DATA_HOME, a user.config in a temporary folder, so the user's stored settings stay untouched.
    /// </summary>
    [Collection("Global program settings")]
    public class SettingsPageTests
    {
        [Fact]
        public void SetupTabChoicesAreReadAtTheNextStart()
        {
            string strDataHome = Path.Combine(Path.GetTempPath(), "VisuPressSettings" + Guid.NewGuid().ToString("N"));
            string strPreviousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", strDataHome);
            try
            {
                RunAsStart(ChangeSetupTab);
                string[] arrRead = RunAsStart(ReadSetupTab).Split(';');

                Assert.Equal(new[] { "Exception", "115200", "Even", "OnePointFive", "7", "XOnXOff", "1500", "1600", "6000", "7000" }, arrRead.Take(10));
                // The start applies the language (VisuPressApp.CurrentSelectedLanguage) and, after a translation
                // change, activates the settings page's menu item.
                Assert.Equal(new[] { "en", "TranslationChanged", "Settings_MenuItem" }, arrRead.Skip(10));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", strPreviousDataHome);
                if (Directory.Exists(strDataHome))
                {
                    Directory.Delete(strDataHome, true);
                }
            }
        }

        [Fact]
        public void EveryLanguageOfferedIsACultureAndTheDefaultIsAmongThem()
        {
            // The page builds a CultureInfo of each supported language (InitLanguageSelection) in its constructor.
            string[] arrLanguages = ((string)Properties.Settings.Default.Properties["ListOfSupportedLanguages"].DefaultValue).Split(',');
            string strDefaultLanguage = (string)Properties.Settings.Default.Properties["CurrentLanguage"].DefaultValue;

            Assert.Contains(strDefaultLanguage, arrLanguages.Select(language => new CultureInfo(language).Name));
        }

        /// <summary>
        /// As the page stores them: log level index 4, baud rate index 0, parity and stop bits by list index
        /// ("Even", "OnePointFive"), the text boxes as numbers, the language with the restart indication.
        /// </summary>
        private static void ChangeSetupTab()
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings.LogLevel = 4;
            settings.ConnectionBaudRate = 115200;
            settings.ConnectionParity = 2;
            settings.ConnectionStopBits = 1;
            settings.ConnectionDataBits = 7;
            settings.ConnectionHandshakeMode = 1;
            settings.ConnectionSerialReadTimeoutInMS = 1500;
            settings.ConnectionSerialWriteTimeoutInMS = 1600;
            settings.ReadAccessTimeoutInMs = 6000;
            settings.WriteAccessTimeoutInMs = 7000;
            settings.AppRestartIndication = (int)AppRestartIndication.TranslationChanged;
            settings.CurrentLanguage = "en";
            settings.Save();
        }

        private static void ReadSetupTab()
        {
            Properties.Settings settings = Properties.Settings.Default;
            AppDomain.CurrentDomain.SetData("Read", string.Join(";", (LogLevel)settings.LogLevel, settings.ConnectionBaudRate, (Parity)settings.ConnectionParity,
                (StopBits)settings.ConnectionStopBits, settings.ConnectionDataBits, (Handshake)settings.ConnectionHandshakeMode, settings.ConnectionSerialReadTimeoutInMS,
                settings.ConnectionSerialWriteTimeoutInMS, settings.ReadAccessTimeoutInMs, settings.WriteAccessTimeoutInMs, new CultureInfo(settings.CurrentLanguage).Name,
                (AppRestartIndication)settings.AppRestartIndication, settings.OpenPageAfterRestartApplication));
        }

        /// <summary>
        /// Runs a step as one start of the program; returns what it read.
        /// </summary>
        private static string RunAsStart(CrossAppDomainDelegate step)
        {
            AppDomain domain = AppDomain.CreateDomain("VisuPress start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(step);
                return domain.GetData("Read") as string;
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
