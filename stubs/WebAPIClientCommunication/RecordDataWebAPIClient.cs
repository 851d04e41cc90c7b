// Small local replacement for the program's database server (which can't be had here): the record and
// child-record calls store each record as its record file's bytes with its info in the server's local
// folder and return them from there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Helpers.Extensions;
using MeasuringComponents.Pressure.MatrixSensor;
using Newtonsoft.Json;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Serializing;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// Records of the customers on the database server: a folder per record with the record file and
    /// its info, and the record's child records in its "children" folder.
    /// </summary>
    public class RecordDataWebAPIClient : IRecordDataClient
    {
        #region Constants

        private const string RECORD_FILENAME = "record.vprec";
        private const string INFO_FILENAME = "info.json";
        private const string CHILDREN_FOLDERNAME = "children";

        #endregion

        #region Nested types

        /// <summary>
        /// What the server keeps about a record next to its file.
        /// </summary>
        private class StoredRecordInfo
        {
            /// <summary>Time of the record's last change (UTC).</summary>
            public DateTime LastModified { get; set; }

            /// <summary>The info the server returns for the record.</summary>
            public RecordInfoCore Info { get; set; }
        }

        #endregion

        #region Fields

        private readonly string m_strRecordsFolder;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the client of the server at the given address and API prefix.
        /// </summary>
        public RecordDataWebAPIClient(string serverHostAddress, string webApiPrefix)
        {
            m_strRecordsFolder = GetRecordsFolder(WebAPIServerStorage.GetServerFolder(serverHostAddress, webApiPrefix));
        }

        #endregion

        #region Records

        /// <summary>
        /// Stores (adds or overwrites) a record of the customer under the record's own id.
        /// </summary>
        public Task<bool> Http_PutCustomerRecordAsync<T>(string customerId, T record) where T : MatrixSensorDataRecordBase
        {
            return PutRecordAsync(customerId, null, record);
        }

        /// <summary>
        /// Returns the record, or null if there is none.
        /// </summary>
        public Task<T> Http_GetCustomerRecordAsync<T>(string customerId, string recordId) where T : MatrixSensorDataRecordBase
        {
            return GetRecordAsync<T>(GetRecordFolder(customerId, null, recordId));
        }

        /// <summary>
        /// Returns the info of a record or child record (looked up by its own id), or null.
        /// </summary>
        public Task<RecordInfoCore> Http_GetCustomerRecordInfoAsync(string customerId, string recordId)
        {
            return Task.Run(() =>
            {
                string strFolder = GetRecordFolder(customerId, null, recordId);
                if (strFolder != null && !File.Exists(Path.Combine(strFolder, INFO_FILENAME)))
                {
                    // Not a record: looked up among the child records of every record.
                    strFolder = EnumerateRecordFolders(GetRecordFolder(customerId, null, null))
                        .Select(parentFolder => Path.Combine(parentFolder, CHILDREN_FOLDERNAME, WebAPIServerStorage.ToFileName(recordId)))
                        .FirstOrDefault(childFolder => File.Exists(Path.Combine(childFolder, INFO_FILENAME)));
                }
                return ReadInfo(strFolder)?.Info;
            });
        }

        /// <summary>
        /// Returns the short infos of the customer's records (not of their child records).
        /// </summary>
        public Task<List<RecordShortInfo>> Http_GetCustomerRecordListAsync(string customerId)
        {
            return Task.Run(() => GetShortInfos(GetRecordFolder(customerId, null, null)));
        }

        /// <summary>
        /// Deletes the record with its info and its child records. Returns true on success, false if
        /// there is no such record.
        /// </summary>
        public Task<bool> Http_DeleteCustomerRecordAsync(string customerId, string recordId)
        {
            return DeleteRecordFolderAsync(GetRecordFolder(customerId, null, recordId));
        }

        #endregion

        #region Child records

        /// <summary>
        /// Stores (adds or overwrites) a child record of the given parent record under the child's own
        /// id. Returns false if there is no such parent record.
        /// </summary>
        public Task<bool> Http_PutCustomerChildRecordAsync(string customerId, string parentRecordId, MatrixSensorDataRecordBase childRecord)
        {
            return PutRecordAsync(customerId, parentRecordId, childRecord);
        }

        /// <summary>
        /// Returns the child record of the given parent record, or null if there is none.
        /// </summary>
        public Task<T> Http_GetCustomerChildRecordAsync<T>(string customerId, string parentRecordId, string childRecordId) where T : MatrixSensorDataRecordBase
        {
            return GetRecordAsync<T>(GetRecordFolder(customerId, parentRecordId, childRecordId));
        }

        /// <summary>
        /// Returns the info of the child record of the given parent record, or null.
        /// </summary>
        public Task<RecordInfoCore> Http_GetCustomerChildRecordInfoAsync(string customerId, string parentRecordId, string childRecordId)
        {
            return Task.Run(() => ReadInfo(GetRecordFolder(customerId, parentRecordId, childRecordId))?.Info);
        }

        /// <summary>
        /// Returns the short infos of the child records of the given parent record.
        /// </summary>
        public Task<List<RecordShortInfo>> Http_GetCustomerChildRecordListAsync(string customerId, string parentRecordId)
        {
            return Task.Run(() => GetShortInfos(GetRecordFolder(customerId, parentRecordId, null)));
        }

        /// <summary>
        /// Deletes the child record of the given parent record. Returns true on success, false if there
        /// is no such child record.
        /// </summary>
        public Task<bool> Http_DeleteCustomerChildRecordAsync(string customerId, string parentRecordId, string childRecordId)
        {
            return DeleteRecordFolderAsync(GetRecordFolder(customerId, parentRecordId, childRecordId));
        }

        /// <summary>
        /// Deletes all child records of the given parent record; the parent stays. Returns true on
        /// success, false if there is no such parent record.
        /// </summary>
        public Task<bool> Http_DeleteAllCustomerChildRecordsAsync(string customerId, string parentRecordId)
        {
            return Task.Run(() =>
            {
                try
                {
                    string strParentFolder = GetRecordFolder(customerId, null, parentRecordId);
                    if (strParentFolder == null || !File.Exists(Path.Combine(strParentFolder, RECORD_FILENAME)))
                    {
                        return false;
                    }

                    string strChildrenFolder = Path.Combine(strParentFolder, CHILDREN_FOLDERNAME);
                    if (Directory.Exists(strChildrenFolder))
                    {
                        Directory.Delete(strChildrenFolder, true);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogException("Http_DeleteAllCustomerChildRecordsAsync() failed!", e);
                    return false;
                }
            });
        }

        #endregion

        #region Storage

        /// <summary>
        /// Removes the record folders below the server folder that miss their record file or info,
        /// as an interrupted write leaves them.
        /// </summary>
        internal static void RemoveIncompleteRecords(string serverFolder)
        {
            string strRecordsFolder = GetRecordsFolder(serverFolder);
            if (!Directory.Exists(strRecordsFolder))
            {
                return;
            }

            foreach (string strCustomerFolder in Directory.GetDirectories(strRecordsFolder))
            {
                foreach (string strRecordFolder in Directory.GetDirectories(strCustomerFolder))
                {
                    string strChildrenFolder = Path.Combine(strRecordFolder, CHILDREN_FOLDERNAME);
                    IEnumerable<string> childFolders = Directory.Exists(strChildrenFolder) ? Directory.GetDirectories(strChildrenFolder) : new string[0];
                    foreach (string strFolder in childFolders.Concat(new string[] { strRecordFolder }))
                    {
                        if (!File.Exists(Path.Combine(strFolder, RECORD_FILENAME)) || !File.Exists(Path.Combine(strFolder, INFO_FILENAME)))
                        {
                            Directory.Delete(strFolder, true);
                        }
                    }
                }
            }
        }

        private static string GetRecordsFolder(string serverFolder)
        {
            return Path.Combine(serverFolder, "records");
        }

        /// <summary>
        /// Returns the folder of a record (no parent), of a child record, of the customer's records (no
        /// record id) or of a record's child records (no child id); null if a given id is empty.
        /// </summary>
        private string GetRecordFolder(string customerId, string parentRecordId, string recordId)
        {
            if (string.IsNullOrEmpty(customerId) || (parentRecordId != null && parentRecordId.Length == 0) || (recordId != null && recordId.Length == 0))
            {
                return null;
            }

            string strFolder = Path.Combine(m_strRecordsFolder, WebAPIServerStorage.ToFileName(customerId));
            if (parentRecordId != null)
            {
                strFolder = Path.Combine(strFolder, WebAPIServerStorage.ToFileName(parentRecordId), CHILDREN_FOLDERNAME);
            }
            return (recordId != null) ? Path.Combine(strFolder, WebAPIServerStorage.ToFileName(recordId)) : strFolder;
        }

        /// <summary>
        /// Returns the complete record folders in the given folder.
        /// </summary>
        private static IEnumerable<string> EnumerateRecordFolders(string folder)
        {
            if (folder == null || !Directory.Exists(folder))
            {
                return new string[0];
            }
            return Directory.GetDirectories(folder).Where(it => File.Exists(Path.Combine(it, RECORD_FILENAME)) && File.Exists(Path.Combine(it, INFO_FILENAME)));
        }

        private async Task<bool> PutRecordAsync(string customerId, string parentRecordId, MatrixSensorDataRecordBase record)
        {
            try
            {
                if (record == null)
                {
                    return false;
                }

                if (parentRecordId != null)
                {
                    string strParentFolder = GetRecordFolder(customerId, null, parentRecordId);
                    if (strParentFolder == null || !File.Exists(Path.Combine(strParentFolder, RECORD_FILENAME)))
                    {
                        return false;
                    }
                }

                string strFolder = GetRecordFolder(customerId, parentRecordId, record.RecordId);
                if (strFolder == null)
                {
                    return false;
                }

                Directory.CreateDirectory(strFolder);
                await SensorDataRecordConverter.SaveRecordToBinaryFile(record, Path.Combine(strFolder, RECORD_FILENAME), true);

                // Whether the record is a child record on the server depends on where it is stored.
                StoredRecordInfo info = new StoredRecordInfo
                {
                    LastModified = record.LastModified.UtcDateTime,
                    Info = new RecordInfoCore
                    {
                        Id = record.RecordId,
                        RecordInfoTypeId = record.VisuPressSensorType.Stringified(),
                        RecordFile = record.RecordId,
                        AccountNumber = customerId,
                        ParentPatientId = record.OwnerId.ToString(),
                        ParentRecordId = parentRecordId ?? "",
                        ParentRecordFileName = (parentRecordId != null) ? record.ParentRecordFileName : "",
                        RecordStart = record.TimeStamp,
                        OriginalTimeStamp = record.OriginalTimeStamp
                    }
                };
                File.WriteAllText(Path.Combine(strFolder, INFO_FILENAME), JsonConvert.SerializeObject(info), Encoding.UTF8);
                return true;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("Storing a record on the database server failed!", e);
                return false;
            }
        }

        private static async Task<T> GetRecordAsync<T>(string folder) where T : MatrixSensorDataRecordBase
        {
            try
            {
                string strFile = (folder != null) ? Path.Combine(folder, RECORD_FILENAME) : null;
                if (strFile == null || !File.Exists(strFile))
                {
                    return null;
                }

                return (T)await LoadRecordAsync(strFile, typeof(T));
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("Reading a record from the database server failed!", e);
                return null;
            }
        }

        /// <summary>
        /// Reads the record file as a record of the given type. The interface's record type does not
        /// promise the parameterless constructor the record file reader needs, so the reader is called
        /// for the actual type.
        /// </summary>
        private static async Task<MatrixSensorDataRecordBase> LoadRecordAsync(string file, Type recordType)
        {
            Task task = (Task)typeof(SensorDataRecordConverter).GetMethod(nameof(SensorDataRecordConverter.LoadRecordFromBinaryFile))
                .MakeGenericMethod(recordType).Invoke(null, new object[] { file });
            await task;
            return (MatrixSensorDataRecordBase)task.GetType().GetProperty("Result").GetValue(task);
        }

        private static Task<bool> DeleteRecordFolderAsync(string folder)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (folder == null || !File.Exists(Path.Combine(folder, RECORD_FILENAME)))
                    {
                        return false;
                    }

                    Directory.Delete(folder, true);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogException("Deleting a record on the database server failed!", e);
                    return false;
                }
            });
        }

        private static StoredRecordInfo ReadInfo(string folder)
        {
            try
            {
                string strFile = (folder != null) ? Path.Combine(folder, INFO_FILENAME) : null;
                if (strFile == null || !File.Exists(strFile))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<StoredRecordInfo>(File.ReadAllText(strFile, Encoding.UTF8));
            }
            catch (Exception e)
            {
                Logger.LogException("Reading a record info from the database server failed!", e);
                return null;
            }
        }

        private static List<RecordShortInfo> GetShortInfos(string folder)
        {
            List<RecordShortInfo> lstResult = new List<RecordShortInfo>();
            foreach (string strRecordFolder in EnumerateRecordFolders(folder))
            {
                StoredRecordInfo info = ReadInfo(strRecordFolder);
                if (info != null)
                {
                    lstResult.Add(new RecordShortInfo
                    {
                        Id = WebAPIServerStorage.FromFileName(Path.GetFileName(strRecordFolder)),
                        AccountNumber = info.Info?.AccountNumber,
                        RecordInfoTypeId = info.Info?.RecordInfoTypeId,
                        LastModified = info.LastModified
                    });
                }
            }
            return lstResult;
        }

        #endregion
    }
}
