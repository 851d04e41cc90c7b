// Stand-in for the maker's patient data library MasterDataComponents: the patients (customers) kept
// by the database server. Each customer is stored there as its master data JSON and its image
// (PNG) under its id, through the client of the database server.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VisuPress;
using VisuPress.Authentication;
using WebAPIClientCommunication;

namespace MasterDataComponents
{
    /// <summary>
    /// The customers of the database server. Records stay the business of the record client; the
    /// customer folders on this machine only take exports and temporary files.
    /// </summary>
    public class CustomerDataCollection : HumanPatientDataCollection
    {
        #region Members

        private readonly CustomerWebAPIClient m_Client;
        private readonly RecordDataWebAPIClient m_RecordClient;

        #endregion Members

        #region c'tors

        /// <summary>Collection of the database server at the address, for the user (null: no user).</summary>
        public CustomerDataCollection(ref IVisuPressSettings settings, string serverHostAddress, string webApiPrefix, UserModel user)
            : base(ref settings)
        {
            m_Client = new CustomerWebAPIClient(serverHostAddress, webApiPrefix);
            m_RecordClient = new RecordDataWebAPIClient(serverHostAddress, webApiPrefix);
        }

        #endregion c'tors

        #region Storage (database server)

        /// <summary>Loads all customers of the server.</summary>
        protected override async Task<List<HumanPatientData>> LoadAllDataAsync(PercentProgressCallback percentProgressedCallback)
        {
            List<string> lstJson = await m_Client.Http_GetCustomerListAsync();
            if (lstJson == null)
                return null;
            List<HumanPatientData> lstResult = new List<HumanPatientData>();
            for (int i = 0; i < lstJson.Count; i++)
            {
                HumanPatientData data = FromJson(lstJson[i], Guid.Empty);
                if (!data.Id.Equals(Guid.Empty))
                    lstResult.Add(data);
                if (percentProgressedCallback != null)
                    await percentProgressedCallback(100 * (i + 1) / lstJson.Count);
            }
            return lstResult;
        }

        /// <summary>Loads the customer with the id from the server, or null.</summary>
        protected override async Task<HumanPatientData> LoadDataAsync(Guid id)
        {
            string json = await m_Client.Http_GetCustomerAsync(id.ToString());
            return (json == null) ? null : FromJson(json, id);
        }

        /// <summary>Stores the customer on the server.</summary>
        internal protected override Task<bool> StoreDataAsync(HumanPatientData data)
        {
            return m_Client.Http_PutCustomerAsync(data.Id.ToString(), data.ToJson(Formatting.None));
        }

        /// <summary>Deletes the customer on the server.</summary>
        protected override Task<bool> DeleteStoredDataAsync(HumanPatientData data)
        {
            return m_Client.Http_DeleteCustomerAsync(data.Id.ToString());
        }

        /// <summary>The image (PNG) of the customer on the server, or null.</summary>
        internal protected override Task<byte[]> LoadImageAsync(HumanPatientData data)
        {
            return m_Client.Http_GetCustomerImageAsync(data.Id.ToString());
        }

        /// <summary>Stores (or, for null, deletes) the image of the customer on the server.</summary>
        internal protected override Task<bool> StoreImageAsync(HumanPatientData data, byte[] arrPng)
        {
            return m_Client.Http_PutCustomerImageAsync(data.Id.ToString(), arrPng);
        }

        /// <summary>True when the server keeps records of the customer (under its account number).</summary>
        internal bool HasStoredRecords(HumanPatientData data)
        {
            List<VisuPress.CoreTypes.RecordShortInfo> lstRecords = m_RecordClient.Http_GetCustomerRecordListAsync(data.AccountNumber).GetAwaiter().GetResult();
            return lstRecords != null && lstRecords.Count > 0;
        }

        #endregion Storage (database server)

        #region Export and import

        /// <summary>Writes the master data file and image of the customer into the archive (records are exported by the record client).</summary>
        protected override async Task WriteExportEntriesAsync(ZipArchive archive, HumanPatientData data)
        {
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(data.Id.ToString() + "/" + VisuPressStorageNames.GetMasterDataFilename(m_Settings)).Open()))
                await writer.WriteAsync(data.ToJson(Formatting.Indented));
            byte[] arrPng = await LoadImageAsync(data);
            if (arrPng != null)
            {
                using (Stream stream = archive.CreateEntry(data.Id.ToString() + "/" + VisuPressStorageNames.GetMasterDataImageFilename(m_Settings) + ".png").Open())
                    await stream.WriteAsync(arrPng, 0, arrPng.Length);
            }
        }

        /// <summary>Stores the master data file and image of an archive on the server (records are imported by the record client).</summary>
        protected override async Task ImportEntriesAsync(Guid id, Dictionary<string, ZipArchiveEntry> dictEntries)
        {
            ZipArchiveEntry entry;
            if (dictEntries.TryGetValue(VisuPressStorageNames.GetMasterDataFilename(m_Settings), out entry))
            {
                using (StreamReader reader = new StreamReader(entry.Open()))
                {
                    HumanPatientData data = FromJson(await reader.ReadToEndAsync(), id);
                    await StoreDataAsync(data);
                    if (dictEntries.TryGetValue(VisuPressStorageNames.GetMasterDataImageFilename(m_Settings) + ".png", out entry))
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            using (Stream entryStream = entry.Open())
                                await entryStream.CopyToAsync(stream);
                            await StoreImageAsync(data, stream.ToArray());
                        }
                    }
                }
            }
        }

        #endregion Export and import
    }
}
