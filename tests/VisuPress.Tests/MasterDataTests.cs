/*
 * Registers a test VisuPressMode whose document folder is a fresh temporary folder, with file
 * names and extensions set explicitly, then builds a patient collection under that mode. Tests add
 * patients through a helper that saves and recaches each one. They then reload the collection from
 * disk and check lookup by id, the tag list, an export, delete and import round trip, and a stored
 * remark. Dispose restores the previous mode and removes the folder, so each test starts from an
 * empty database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// Patients of the local database as the master data pages create, find, export, delete and
    /// import them. The database folder is moved into a temporary folder through the program's
    /// own VisuPressMode settings (GeneralSettings.GetVisuPressModeSpecificSetting).
    /// </summary>
    [Collection("Global program settings")]
    public class MasterDataTests : IDisposable
    {
        private const string TEST_MODE = "VisuPressTests";
        private readonly string m_strDocumentFolder = Path.Combine(Path.GetTempPath(), "VisuPressMasterDataTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read by a field initializer before the constructor body switches the mode, so Dispose
        /// can restore the mode from before the test.
        /// </summary>
        private readonly object m_PreviousMode = Properties.Settings.Default["VisuPressMode"];
        private readonly HumanPatientDataCollection m_Collection;

        public MasterDataTests()
        {
            // Besides the folders, the file names and extensions of master data, records and
            // archives are set for the test mode.
            Properties.Settings.Default.VisuPressModeSpecificSettings[TEST_MODE] = new Dictionary<string, string>
            {
                { "VisuPressDocumentFolder", m_strDocumentFolder },
                { "DatabaseFolder", "VisuPress - Common Database" },
                { "MasterDataFilename", "masterdata_info.vpdat" },
                { "MasterDataFileExtension", ".vpdat" },
                { "MasterDataImageFilename", "masterdata_image" },
                { "RecordDataFileExtension", ".vprec" },
                { "RecordDataTmpInfoFileExtension", ".vprec~" },
                { "ArchivDataFileExtension", ".vpzip" }
            };
            Properties.Settings.Default["VisuPressMode"] = TEST_MODE;
            // As VisuPressApp.InitMasterDataCollection creates it without database server.
            m_Collection = new PatientDataCollection(ref Properties.Settings.VisuPressSettings).CurrentCollection;
        }

        public void Dispose()
        {
            Properties.Settings.Default["VisuPressMode"] = m_PreviousMode;
            Properties.Settings.Default.VisuPressModeSpecificSettings.Remove(TEST_MODE);
            // The constructor does not create the folder, so it exists only if a test saved
            // something; hence the check before deleting.
            if (Directory.Exists(m_strDocumentFolder))
                Directory.Delete(m_strDocumentFolder, true);
        }

        /// <summary>A new patient saved as MasterDataDetails saves one (SaveChangesButton_ClickAsync).</summary>
        private async Task<HumanPatientData> AddPatientAsync(string givenName, string familyName, string tag)
        {
            var patient = new HumanPatientData(ref Properties.Settings.VisuPressSettings);
            // The collection generates the account number from the prefix "AN" and the separator
            // "-".
            patient.AccountNumber = m_Collection.GenerateAccountNumber("AN", "-");
            patient.GivenName = givenName;
            patient.FamilyName = familyName;
            patient.TagList = new List<string> { tag };
            Assert.True(await patient.SaveMasterDataAsync());
            // Recaching makes the new patient known to the collection without a full reload.
            Assert.True(await m_Collection.RecacheDataAsync(patient));
            return patient;
        }

        [Fact]
        public async Task PatientIsFoundExportedDeletedAndImportedAgain()
        {
            Assert.True(await m_Collection.LoadCollectionAsync(null));
            HumanPatientData anna = await AddPatientAsync("Anna", "Berg", "Runner");
            await AddPatientAsync("Carl", "Dahl", "Diabetic");
            // The patient's data folder lies under the document folder joined with the database
            // folder name of the test mode.
            Assert.StartsWith(Path.Combine(m_strDocumentFolder, "VisuPress - Common Database"), anna.DataFolderPath);

            // Reloading from disk shows that both patients were written, not just cached.
            Assert.True(await m_Collection.LoadCollectionAsync(null));
            Assert.Equal(2, m_Collection.Collection.Count);
            HumanPatientData found = (HumanPatientData)m_Collection.GetDataById(anna.Id);
            Assert.Equal("Berg", found.FamilyName);
            Assert.Equal(anna.AccountNumber, found.AccountNumber);
            // The tags come back alphabetical ("Diabetic", then "Runner"), not in the order the
            // patients were added.
            Assert.Equal(new List<string> { "Diabetic", "Runner" }, m_Collection.MasterDataTagList);

            // Only the first patient goes into the archive.
            string archive = await m_Collection.ExportDataAsync(new List<Guid> { anna.Id });
            try
            {
                Assert.True(await m_Collection.DeleteDataAsync(new List<Guid> { anna.Id }, null));
                Assert.Null(m_Collection.GetDataById(anna.Id));
                // The delete removed the patient from the collection and its data folder from
                // disk.
                Assert.False(Directory.Exists(anna.DataFolderPath));

                // The count returns to 2, meaning the second patient plus the one restored from
                // the archive.
                Assert.True(await m_Collection.ImportCollectionAsync(archive, null));
                Assert.Equal(2, m_Collection.Collection.Count);
                Assert.Equal("Anna", ((HumanPatientData)m_Collection.GetDataById(anna.Id)).GivenName);
            }
            finally
            {
                // The archive's location comes from the export, so it is deleted here rather than
                // by Dispose.
                File.Delete(archive);
            }
        }

        /// <summary>
        /// A remark written on MasterDataDetails (UpdateRemarkItem, then Save) stays with the
        /// patient when the collection is loaded at the next start.
        /// </summary>
        [Fact]
        public async Task PatientWithRemarkIsLoadedAgain()
        {
            Assert.True(await m_Collection.LoadCollectionAsync(null));
            HumanPatientData anna = await AddPatientAsync("Anna", "Berg", "Runner");
            // The remark is built by copying another RemarkItem and is placed at the front of the
            // list.
            anna.RemarkList.Insert(0, new RemarkItem(new RemarkItem("", "Flat feet")));
            // Saved again so that the remark reaches the stored master data before the reload.
            Assert.True(await anna.SaveMasterDataAsync());

            Assert.True(await m_Collection.LoadCollectionAsync(null));
            // Single also checks that exactly one remark was stored.
            RemarkItem remark = ((HumanPatientData)m_Collection.GetDataById(anna.Id)).RemarkList.Single();
            Assert.Equal("Flat feet", remark.Text);
            // The reloaded remark keeps the Id of the one added in memory.
            Assert.Equal(anna.RemarkList[0].Id, remark.Id);
        }
    }
}
