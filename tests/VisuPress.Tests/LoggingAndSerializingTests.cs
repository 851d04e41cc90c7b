using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VisuPress.Logging;
using Xunit;

// Mono reads its configuration sections lazily and not thread-safely ("Item has already been added.
// Key ... 'system.runtime.serialization'" was seen), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisuPress.Tests
{
    /// <summary>
    /// The log file and its level filter, and the settings serialization through CustomSerializer.
    /// The logger always writes into the user's documents folder, so the test puts the day's log
    /// file back as it found it.
    /// </summary>
    [Collection("Global program settings")]
    public class LoggingAndSerializingTests
    {
        [Fact]
        public async Task LogFileKeepsOnlyEntriesAtOrAboveTheDefinedLevel()
        {
            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VisuPress", "Log");
            string logFile = Path.Combine(logFolder, "VisuPress_" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log");
            bool folderExisted = Directory.Exists(logFolder);
            byte[] arrOriginal = File.Exists(logFile) ? File.ReadAllBytes(logFile) : null;
            Logger logger = Logger.GetInstance();
            LogLevel previousLevel = logger.UseLogLevel;
            string tag = Guid.NewGuid().ToString("N");
            try
            {
                // As the settings page applies the chosen level (Settings.xaml.cs:530; GeneralSettings,
                // which App.OnStartup reads it from, holds a WPF image field and does not load here).
                logger.UseLogLevel = LogLevel.Warning;

                Logger.LogInfo("info " + tag);
                Logger.LogWarning("warning {0} " + tag, 42);
                await Logger.LogErrorAsync("error " + tag);
                logger.UseLogLevel = LogLevel.None;
                Logger.LogException("exception " + tag, new InvalidOperationException());

                string[] arrLines = File.ReadAllLines(logFile).Where(l => l.Contains(tag)).ToArray();
                Assert.Equal(2, arrLines.Length);
                Assert.EndsWith("[WARNING] warning 42 " + tag, arrLines[0]);
                Assert.EndsWith("[ERROR] error " + tag, arrLines[1]);
            }
            finally
            {
                logger.UseLogLevel = previousLevel;
                if (arrOriginal != null)
                    File.WriteAllBytes(logFile, arrOriginal);
                else if (File.Exists(logFile))
                    File.Delete(logFile);
                if (!folderExisted && Directory.Exists(logFolder) && !Directory.EnumerateFileSystemEntries(logFolder).Any())
                    Directory.Delete(logFolder);
            }
        }
    }
}
