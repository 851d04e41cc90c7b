// Stand-in for the maker's patient data library MasterDataComponents: all patients of the local
// database folder (one sub folder per patient), with search tags, delete, export to and import from
// archives (.vpzip, with the marker entry "VPExport_MasterData").
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VisuPress;
using VisuPress.Authentication;
using VisuPress.Logging;

namespace MasterDataComponents
{
    /// <summary>
    /// The patients of the local database folder. Derived collections keep the patients elsewhere
    /// by overriding the storage members.
    /// </summary>
    public class HumanPatientDataCollection : MasterDataCollectionBase
    {
        #region Members

        /// <summary>Name of the marker entry of a master data archive.</summary>
        protected const string EXPORT_MARKER_MASTERDATA = "VPExport_MasterData";

        /// <summary>Settings that name the database folder and the file names.</summary>
        protected IVisuPressSettings m_Settings;

        /// <summary>The loaded patients.</summary>
        protected List<HumanPatientData> m_lstData = new List<HumanPatientData>();

        private List<string> m_lstMasterDataTagList = new List<string>();

        #endregion Members

        #region c'tors

        /// <summary>Collection of the database folder the settings name.</summary>
        public HumanPatientDataCollection(ref IVisuPressSettings settings)
        {
            m_Settings = settings;
        }

        #endregion c'tors

        #region Properties

        /// <summary>The loaded patients.</summary>
        public List<HumanPatientData> Collection
        {
            get { return m_lstData; }
        }

        /// <summary>All tags of all patients (sorted, without duplicates).</summary>
        public List<string> MasterDataTagList
        {
            get { return m_lstMasterDataTagList; }
        }

        #endregion Properties

        #region Access

        /// <summary>The patient with the id, or null.</summary>
        public override MasterDataBase GetDataById(Guid id)
        {
            return m_lstData.FirstOrDefault(d => d.Id.Equals(id));
        }

        /// <summary>
        /// Leaves no patient selected. The collection keeps no selection of its own (the overview's
        /// items carry theirs). The active patient is no selection and stays: the overview calls
        /// this when it unloads, after it made the chosen patient active for the details page.
        /// </summary>
        public void DeselectAllData()
        {
        }

        /// <summary>Collects the tags of all patients anew.</summary>
        public void RefreshMasterDataTagList()
        {
            m_lstMasterDataTagList = m_lstData.Where(d => d.TagList != null).SelectMany(d => d.TagList).Where(t => !string.IsNullOrEmpty(t)).Distinct().OrderBy(t => t).ToList();
        }

        /// <summary>
        /// A new account number "&lt;prefix&gt;&lt;separator&gt;&lt;number&gt;" that no patient has yet.
        /// </summary>
        public string GenerateAccountNumber(string prefix, string separator)
        {
            HashSet<string> setUsed = new HashSet<string>(m_lstData.Select(d => d.AccountNumber ?? ""));
            long number = long.Parse(DateTime.Now.ToString("yyMMddHHmmss"));
            string accountNumber;
            do
            {
                accountNumber = prefix + separator + number.ToString();
                number++;
            }
            while (setUsed.Contains(accountNumber));
            return accountNumber;
        }

        #endregion Access

        #region Load and cache

        /// <summary>Loads all patients of the storage, reporting the progress in percent.</summary>
        public override async Task<bool> LoadCollectionAsync(PercentProgressCallback percentProgressedCallback)
        {
            try
            {
                List<HumanPatientData> lstLoaded = await LoadAllDataAsync(percentProgressedCallback);
                if (lstLoaded == null)
                    return false;
                m_lstData = lstLoaded;
                RefreshMasterDataTagList();
                return true;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("LoadCollectionAsync(...) failed!", e);
                return false;
            }
        }

        /// <summary>
        /// Loads the stored state of the patient into the collection (replacing the cached one, or
        /// adding a new patient).
        /// </summary>
        public async Task<bool> RecacheDataAsync(HumanPatientData data)
        {
            if (data == null)
                return false;
            HumanPatientData loaded = await LoadDataAsync(data.Id);
            if (loaded == null)
                return false;
            int idx = m_lstData.FindIndex(d => d.Id.Equals(data.Id));
            if (idx >= 0)
                m_lstData[idx] = loaded;
            else
                m_lstData.Add(loaded);
            RefreshMasterDataTagList();
            return true;
        }

        /// <summary>Drops unsaved changes of the patient by loading its stored state.</summary>
        public async Task ReloadOriginalData(Guid id)
        {
            HumanPatientData cached = (HumanPatientData)GetDataById(id);
            if (cached != null)
                await RecacheDataAsync(cached);
        }

        #endregion Load and cache

        #region Delete

        /// <summary>Deletes the patient with its files.</summary>
        public async Task<bool> DeleteDataAsync(HumanPatientData data)
        {
            if (data == null)
                return false;
            if (!await DeleteStoredDataAsync(data))
                return false;
            m_lstData.RemoveAll(d => d.Id.Equals(data.Id));
            if (ActiveDataId.Equals(data.Id))
                ActiveDataId = Guid.Empty;
            RefreshMasterDataTagList();
            return true;
        }

        /// <summary>Deletes the patients with the ids, reporting the progress in percent.</summary>
        public async Task<bool> DeleteDataAsync(List<Guid> lstIds, PercentProgressCallback percentProgressedCallback)
        {
            bool bResult = true;
            for (int i = 0; lstIds != null && i < lstIds.Count; i++)
            {
                HumanPatientData data = (HumanPatientData)GetDataById(lstIds[i]);
                if (data != null)
                    bResult &= await DeleteDataAsync(data);
                if (percentProgressedCallback != null)
                    await percentProgressedCallback(100 * (i + 1) / lstIds.Count);
            }
            return bResult;
        }

        /// <summary>Deletes the stored image of the patient.</summary>
        public async Task<bool> DeleteImageDataAsync(Guid id)
        {
            HumanPatientData data = (HumanPatientData)GetDataById(id);
            if (data == null)
                return false;
            bool bResult = await StoreImageAsync(data, null);
            if (bResult)
                data.MasterDataImageFile = null;
            return bResult;
        }

        #endregion Delete

        #region Export and import

        /// <summary>Exports all patients into an archive; returns its path in the temp folder, or null.</summary>
        public Task<string> ExportCollectionAsync(PercentProgressCallback percentProgressedCallback)
        {
            return ExportDataAsync(m_lstData.Select(d => d.Id).ToList(), percentProgressedCallback);
        }

        /// <summary>
        /// Exports the patients with the ids into an archive in "%TEMP%\VisuPress Export Tmp": the
        /// marker entry, then per patient the folder &lt;id&gt;/ with its files. Returns the archive
        /// path, or null.
        /// </summary>
        public async Task<string> ExportDataAsync(List<Guid> lstIds, PercentProgressCallback percentProgressedCallback = null)
        {
            try
            {
                string exportFolder = Path.Combine(Path.GetTempPath(), "VisuPress Export Tmp");
                Directory.CreateDirectory(exportFolder);
                string exportFilePath = Path.Combine(exportFolder, "VisuPress MasterData Export " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + VisuPressStorageNames.GetArchivDataFileExtension(m_Settings));

                using (FileStream zipStream = new FileStream(exportFilePath, FileMode.Create))
                using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(EXPORT_MARKER_MASTERDATA).Open()))
                        writer.WriteLine("This is a VisuPress MasterData Export");

                    for (int i = 0; lstIds != null && i < lstIds.Count; i++)
                    {
                        HumanPatientData data = (HumanPatientData)GetDataById(lstIds[i]);
                        if (data != null)
                            await WriteExportEntriesAsync(archive, data);
                        if (percentProgressedCallback != null)
                            await percentProgressedCallback(100 * (i + 1) / lstIds.Count);
                    }
                }
                return exportFilePath;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("ExportDataAsync(...) failed!", e);
                return null;
            }
        }

        /// <summary>Writes the files of the patient folder (records and child folders included) into the archive.</summary>
        protected virtual Task WriteExportEntriesAsync(ZipArchive archive, HumanPatientData data)
        {
            string folder = data.DataFolderPath;
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Replace('\\', '/');
                    archive.CreateEntryFromFile(file, data.Id.ToString() + "/" + relative, CompressionLevel.Optimal);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Imports the patients of an archive. Every entry below a folder named by a patient id is
        /// taken (master data file, image and records); other entries and entries that would leave
        /// the patient folder are skipped. The collection is loaded again afterwards.
        /// </summary>
        public override async Task<bool> ImportCollectionAsync(string archiveFilePath, PercentProgressCallback percentProgressedCallback)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(archiveFilePath))
                {
                    List<ZipArchiveEntry> lstEntries = archive.Entries.ToList();
                    if (!lstEntries.Exists(e => e.Name == EXPORT_MARKER_MASTERDATA || e.Name == "VPExport_RecordData"))
                        return false;

                    Dictionary<Guid, Dictionary<string, ZipArchiveEntry>> dictPatients = new Dictionary<Guid, Dictionary<string, ZipArchiveEntry>>();
                    foreach (ZipArchiveEntry entry in lstEntries)
                    {
                        if (string.IsNullOrEmpty(entry.Name))
                            continue;
                        string[] arrSegments = entry.FullName.Split('/', '\\');
                        if (arrSegments.Length < 2)
                            continue;
                        Guid id = Guid.Empty;
                        int idxId = Array.FindLastIndex(arrSegments, arrSegments.Length - 2, s => Guid.TryParse(s, out id));
                        if (idxId < 0 || arrSegments.Skip(idxId + 1).Any(s => s == ".." || s == "." || s.Length == 0))
                            continue;
                        Guid.TryParse(arrSegments[idxId], out id);
                        if (!dictPatients.ContainsKey(id))
                            dictPatients[id] = new Dictionary<string, ZipArchiveEntry>();
                        dictPatients[id][string.Join("/", arrSegments.Skip(idxId + 1))] = entry;
                    }

                    int count = 0;
                    foreach (KeyValuePair<Guid, Dictionary<string, ZipArchiveEntry>> patient in dictPatients)
                    {
                        await ImportEntriesAsync(patient.Key, patient.Value);
                        count++;
                        if (percentProgressedCallback != null)
                            await percentProgressedCallback(100 * count / dictPatients.Count);
                    }
                }
                return await LoadCollectionAsync(null);
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("ImportCollectionAsync(...) failed!", e);
                return false;
            }
        }

        /// <summary>Extracts the archive entries of a patient (relative path to entry) into its folder.</summary>
        protected virtual Task ImportEntriesAsync(Guid id, Dictionary<string, ZipArchiveEntry> dictEntries)
        {
            string folder = Path.Combine(VisuPressStorageNames.GetDatabaseFolder(m_Settings), id.ToString());
            foreach (KeyValuePair<string, ZipArchiveEntry> entry in dictEntries)
            {
                string target = Path.Combine(folder, entry.Key.Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.Value.ExtractToFile(target, true);
            }
            return Task.CompletedTask;
        }

        #endregion Export and import

        #region Storage (local database folder)

        /// <summary>Loads all patients of the database folder.</summary>
        protected virtual async Task<List<HumanPatientData>> LoadAllDataAsync(PercentProgressCallback percentProgressedCallback)
        {
            List<HumanPatientData> lstResult = new List<HumanPatientData>();
            string databaseFolder = VisuPressStorageNames.GetDatabaseFolder(m_Settings);
            if (!Directory.Exists(databaseFolder))
                return lstResult;
            string[] arrFolders = Directory.GetDirectories(databaseFolder);
            for (int i = 0; i < arrFolders.Length; i++)
            {
                Guid id;
                if (Guid.TryParse(Path.GetFileName(arrFolders[i]), out id))
                {
                    HumanPatientData data = await LoadDataAsync(id);
                    if (data != null)
                        lstResult.Add(data);
                }
                if (percentProgressedCallback != null)
                    await percentProgressedCallback(100 * (i + 1) / arrFolders.Length);
            }
            return lstResult;
        }

        /// <summary>Loads the stored patient with the id, or null.</summary>
        protected virtual async Task<HumanPatientData> LoadDataAsync(Guid id)
        {
            string file = Path.Combine(VisuPressStorageNames.GetDatabaseFolder(m_Settings), id.ToString(), VisuPressStorageNames.GetMasterDataFilename(m_Settings));
            if (!File.Exists(file))
                return null;
            string json;
            using (StreamReader reader = new StreamReader(file))
                json = await reader.ReadToEndAsync();
            return FromJson(json, id);
        }

        /// <summary>A patient of this collection from its master data JSON (its id is the folder/storage id).</summary>
        protected HumanPatientData FromJson(string json, Guid id)
        {
            HumanPatientData data = new HumanPatientData(ref m_Settings);
            data.PopulateFromJson(json);
            if (!id.Equals(Guid.Empty))
                data.Id = id;
            data.MasterDataBaseCollection = this;
            return data;
        }

        /// <summary>Stores the patient (master data file in its folder).</summary>
        internal protected virtual Task<bool> StoreDataAsync(HumanPatientData data)
        {
            return StoreDataInFolderAsync(data);
        }

        /// <summary>Writes the master data file of the patient into its folder.</summary>
        internal static async Task<bool> StoreDataInFolderAsync(HumanPatientData data)
        {
            Directory.CreateDirectory(data.DataFolderPath);
            string json = data.ToJson(Formatting.Indented);
            using (StreamWriter writer = new StreamWriter(data.MasterDataFilePath, false))
                await writer.WriteAsync(json);
            return true;
        }

        /// <summary>Deletes the stored patient (its folder with all records).</summary>
        protected virtual Task<bool> DeleteStoredDataAsync(HumanPatientData data)
        {
            if (Directory.Exists(data.DataFolderPath))
                Directory.Delete(data.DataFolderPath, true);
            return Task.FromResult(true);
        }

        /// <summary>The stored image (PNG) of the patient, or null.</summary>
        internal protected virtual Task<byte[]> LoadImageAsync(HumanPatientData data)
        {
            return Task.FromResult(LoadImageFromFolder(data));
        }

        /// <summary>Stores the image (PNG) of the patient; null deletes it.</summary>
        internal protected virtual Task<bool> StoreImageAsync(HumanPatientData data, byte[] arrPng)
        {
            return Task.FromResult(StoreImageInFolder(data, arrPng));
        }

        /// <summary>The image file (PNG) of the patient folder, or null.</summary>
        internal static byte[] LoadImageFromFolder(HumanPatientData data)
        {
            return File.Exists(data.DefaultImageFilePath) ? File.ReadAllBytes(data.DefaultImageFilePath) : null;
        }

        /// <summary>Writes (or, for null, deletes) the image file of the patient folder.</summary>
        internal static bool StoreImageInFolder(HumanPatientData data, byte[] arrPng)
        {
            if (arrPng == null)
            {
                if (File.Exists(data.DefaultImageFilePath))
                    File.Delete(data.DefaultImageFilePath);
                return true;
            }
            Directory.CreateDirectory(data.DataFolderPath);
            File.WriteAllBytes(data.DefaultImageFilePath, arrPng);
            return true;
        }

        #endregion Storage (local database folder)
    }
}
