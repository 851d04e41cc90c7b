/*
 * Points a test VisuPressMode at a fresh temporary document folder and builds a patient collection
 * there. Each import test writes a patient with an image and records, exports them through either
 * the record archive or the database export, deletes the patient, and checks that the import
 * restores every file byte for byte. A further test writes a record's CSV files and reads selected
 * lines back. Another scans the neutral resource sets for dialog filter strings. The constructor
 * switches the global mode before creating the collection, and Dispose restores the mode and
 * removes the folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor.Pressure;
using MasterDataComponents;
using VisuPress.Serializing;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// Exports and imports: the record archive of the measurement pages, the database
    /// export of the settings page, the import both go through (Settings import and "open with"
    /// call ImportCollectionAsync), the CSV files of a record, and the dialog filters of the
    /// resources.
    /// </summary>
    [Collection("Global program settings")]
    public class ExportImportTests : IDisposable
    {
        /// <summary>
        /// Dispose removes this key from the mode-specific settings again, so it must not name a
        /// mode the program uses.
        /// </summary>
        private const string TEST_MODE = "VisuPressExportTests";
        /// <summary>
        /// xUnit creates a new class instance for each test, so the Guid gives every test its own
        /// folder.
        /// </summary>
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "VisuPressExportTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the mode from before
        /// the test switched it.
        /// </summary>
        private readonly object m_PreviousMode = Properties.Settings.Default["VisuPressMode"];
        private readonly HumanPatientDataCollection m_Collection;

        public ExportImportTests()
        {
            Properties.Settings.Default.VisuPressModeSpecificSettings[TEST_MODE] = new Dictionary<string, string>
            {
                { "VisuPressDocumentFolder", m_strFolder },
                { "DatabaseFolder", "Database" }
            };
            // The mode is switched before the collection is created, so the collection is made
            // under the test mode's folders.
            Properties.Settings.Default["VisuPressMode"] = TEST_MODE;
            Directory.CreateDirectory(m_strFolder);
            m_Collection = new PatientDataCollection(ref Properties.Settings.VisuPressSettings).CurrentCollection;
        }

        public void Dispose()
        {
            Properties.Settings.Default["VisuPressMode"] = m_PreviousMode;
            Properties.Settings.Default.VisuPressModeSpecificSettings.Remove(TEST_MODE);
            // The recursive delete also removes the database and any archives written inside the
            // folder.
            Directory.Delete(m_strFolder, true);
        }

        /// <summary>
        /// A saved patient with an image, the record "Record 1.vprec" with one child record in the
        /// folder "Record 1", and "Record 2.vprec".
        /// </summary>
        private async Task<HumanPatientData> AddPatientWithRecordsAsync()
        {
            var patient = new HumanPatientData(ref Properties.Settings.VisuPressSettings) { GivenName = "Anna", FamilyName = "Berg" };
            patient.AccountNumber = m_Collection.GenerateAccountNumber("AN", "-");
            // Saving writes the master data, and recaching adds the patient to the collection, so
            // later lookups by id and deletes can find it.
            Assert.True(await patient.SaveMasterDataAsync());
            Assert.True(await m_Collection.RecacheDataAsync(patient));
            // The folder "Record 1" holds the child record that belongs to "Record 1.vprec".
            // "Record 2" has no such folder.
            Directory.CreateDirectory(Path.Combine(patient.DataFolderPath, "Record 1"));
            // Each file gets distinct one- or two-byte content, so the import check can tell every
            // file apart.
            File.WriteAllBytes(Path.Combine(patient.DataFolderPath, "masterdata_image.png"), new byte[] { 1, 2 });
            File.WriteAllBytes(Path.Combine(patient.DataFolderPath, "Record 1.vprec"), new byte[] { 3 });
            File.WriteAllBytes(Path.Combine(patient.DataFolderPath, "Record 1", "Child 1.vprec"), new byte[] { 4 });
            File.WriteAllBytes(Path.Combine(patient.DataFolderPath, "Record 2.vprec"), new byte[] { 5 });
            return patient;
        }

        /// <summary>Deletes the patient, imports the archive and checks that all its files are back.</summary>
        private async Task AssertImportBringsBackAsync(HumanPatientData patient, string archive)
        {
            Assert.True(await m_Collection.DeleteDataAsync(patient));
            // Deleting removes the whole patient folder, so every file read afterwards must have
            // come back from the archive.
            Assert.False(Directory.Exists(patient.DataFolderPath));

            Assert.True(await m_Collection.ImportCollectionAsync(archive, null));
            Assert.Equal("Berg", ((HumanPatientData)m_Collection.GetDataById(patient.Id)).FamilyName);
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(patient.DataFolderPath, "masterdata_image.png")));
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine(patient.DataFolderPath, "Record 1.vprec")));
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(patient.DataFolderPath, "Record 1", "Child 1.vprec")));
            Assert.Equal(new byte[] { 5 }, File.ReadAllBytes(Path.Combine(patient.DataFolderPath, "Record 2.vprec")));
        }

        [Fact]
        public async Task RecordArchiveOfTheMeasurementPageIsTakenBackByTheImport()
        {
            HumanPatientData patient = await AddPatientWithRecordsAsync();
            string archive = Path.Combine(m_strFolder, "VisuPress RecordData Export.vpzip");

            // As ExportRecordDataAsync adds the records the start view exports, one after the other.
            foreach (string record in new[] { "Record 1", "Record 2" })
            {
                // For "Record 2" no folder exists, so null is passed as its child folder.
                string childFolder = Path.Combine(patient.DataFolderPath, record);
                // Both calls write into the same archive path, and each call passes the master
                // data and image files again along with its record.
                VisuPressExportPackage.AddRecordData(archive, VisuPressExportType.Complete, patient.DataFolderPath,
                                                     Path.Combine(patient.DataFolderPath, "masterdata_info.vpdat"), Path.Combine(patient.DataFolderPath, "masterdata_image.png"),
                                                     Path.Combine(patient.DataFolderPath, record + ".vprec"), Directory.Exists(childFolder) ? childFolder : null);
            }

            await AssertImportBringsBackAsync(patient, archive);
        }

        [Fact]
        public async Task DatabaseExportOfTheSettingsPageImportsBackWithItsRecords()
        {
            HumanPatientData patient = await AddPatientWithRecordsAsync();

            // Settings.ExportDataBaseAsync without database server.
            string archive = await m_Collection.ExportCollectionAsync(null);
            // The export returns the archive's path, and finally deletes that file even when the
            // import check fails.
            try
            {
                await AssertImportBringsBackAsync(patient, archive);
            }
            finally
            {
                File.Delete(archive);
            }
        }

        [Fact]
        public async Task CsvExportWritesEveryFileWithTheFrameValuesAndReportsEachDevice()
        {
            // Made as the record loader makes it; the frames are set as the pages complement them.
            PlantaPressDataRecord record = await CustomSerializer.DeserializeJson<PlantaPressDataRecord>("{\"SensorDeviceCount\":2}", true);
            // Both streams share one threshold object with the value 1 for each of the two
            // sensors.
            var tara = new SensorThresholdParameters(2);
            tara.SetTaraThresholds(new[] { 1f, 1f });
            record.SensorThresholdParameters = new[] { tara, tara };
            // Each stream gets frames at 0 and 20 ms. Only the second value of the first frame
            // differs by stream: 4 for stream 0 and 5 for stream 1.
            for (int stream = 0; stream < 2; stream++)
            {
                Assert.True(record.SetCompleteFrames(stream, new SortedDictionary<TimeSpan, float[]>
                {
                    { TimeSpan.Zero, new[] { 1f, 4f + stream } },
                    { TimeSpan.FromMilliseconds(20), new[] { 3f, 8f } }
                }));
            }

            // The progress handlers of both pages (ShowCsvExportPercentParallel) read the message as
            // the device index.
            string exportFile = Path.Combine(m_strFolder, "export Berg.csv");
            // There are four slots but only two devices. The expected {100, 100, 0, 0} shows that
            // only indexes 0 and 1 are reported, each reaching 100.
            int[] arrPercent = new int[4];
            Assert.True(await record.ExportDataCSVExt(exportFile, true, true, true, true, true, false,
                (msg, percent) => { arrPercent[Convert.ToInt32(msg)] = percent; return Task.CompletedTask; }, false));
            Assert.Equal(new[] { 100, 100, 0, 0 }, arrPercent);

            List<string> lstFiles = record.GetSpecificExportDataFileNames(exportFile, false);
            // Only existing files are counted, since the name list may include names that these
            // options do not write.
            string[] arrWritten = lstFiles.Where(File.Exists).ToArray();
            Assert.Equal(9, arrWritten.Length);
            // Values are expected in the current culture with two decimals, matching what the
            // export writes.
            string F(float value) => value.ToString("F2", CultureInfo.CurrentCulture);
            // In the file at index 1, the fourth line is the 20 ms row with the raw values 3 and
            // 8.
            Assert.Equal("20;" + F(3f) + ";" + F(8f), File.ReadAllLines(lstFiles[1])[3]);
            // In the file at index 3, the third line is the 0 ms row, where the value written as 1
            // reads 0.
            Assert.Equal("0;" + F(0f) + ";" + F(4f), File.ReadAllLines(lstFiles[3])[2]);
            // The last name is a summary file with one line giving a frame count of 2 for Sensor1.
            Assert.Contains("Sensor1 Frames;2", File.ReadAllLines(lstFiles.Last()));
        }

        [Fact]
        public void EveryDialogFilterOfTheResourcesHasTheFilterForm()
        {
            ResourceManager[] managers =
            {
                Properties.CSVOptionsScreen.ResourceManager, Properties.FileExportDialog.ResourceManager, Properties.MasterDataDetailsPage.ResourceManager,
                Properties.MasterDataOverviewPage.ResourceManager, Properties.PlantaPressMeasurementPage.ResourceManager, Properties.Resources.ResourceManager,
                Properties.SeatMatMeasurementPage.ResourceManager, Properties.SelectionScreen.ResourceManager, Properties.SettingsPage.ResourceManager,
                Properties.VisuPressMainWindow.ResourceManager, VPP_PdfReport.Properties.PDFOptionsScreen.ResourceManager, VPP_CamExport.Properties.CamExportScreen.ResourceManager
            };

            List<string> lstFilters = new List<string>();
            foreach (ResourceManager manager in managers)
            {
                // The invariant culture with tryParents set reads the neutral resources, so each
                // key is seen once per manager.
                foreach (DictionaryEntry entry in manager.GetResourceSet(CultureInfo.InvariantCulture, true, true))
                {
                    // Key and value are joined so that a failing assert names the resource. The
                    // value is recovered later from after " = ".
                    if (((string)entry.Key).EndsWith("DialogFilter"))
                        lstFilters.Add(entry.Key + " = " + entry.Value);
                }
            }

            // FileDialog.Filter takes "description|patterns" pairs, each part non-empty.
            Assert.True(lstFilters.Count >= 14);
            Assert.All(lstFilters, filter =>
            {
                string[] arrParts = filter.Substring(filter.IndexOf(" = ") + 3).Split('|');
                // For example, "Text|*.txt|All|*.*" splits into four non-empty parts and passes,
                // while "Text|*.txt|" gives three parts and fails.
                Assert.True(arrParts.Length % 2 == 0 && arrParts.All(p => p.Trim().Length > 0), filter);
            });
        }
    }
}
