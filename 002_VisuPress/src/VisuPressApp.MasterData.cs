using System;
using System.Threading.Tasks;
using MasterDataComponents;
using VisuPress.Logging;
using VisuPress.Serializing;
using WebAPIClientCommunication;

namespace VisuPress
{
    public partial class VisuPressApp
    {
        #region Fields

        private PatientDataCollection m_PatientDataCollection;
        private Helpers.BuildVariants.BuildSpecificSettings m_BuildSettings;

        #endregion

        #region Build settings

        /// <summary>
        /// Settings of this build variant, read from its BuildVariantSettings.json.
        /// </summary>
        public Helpers.BuildVariants.BuildSpecificSettings BuildSettings
        {
            get
            {
                if (m_BuildSettings == null)
                {
                    m_BuildSettings = new Helpers.BuildVariants.BuildSpecificSettings(VisuPress.Properties.Settings.Default,
                                                                                      "VisuPressResX/RENNEVIA Build/BuildVariantSettings.json");
                }
                return m_BuildSettings;
            }
        }

        #endregion

        #region Master data

        /// <summary>
        /// True when master data and records are kept by the database server instead of the local
        /// database folder.
        /// </summary>
        public bool UseDataBaseServer
        {
            get { return VisuPress.Properties.Settings.Default.UseDataBaseServer; }
        }

        /// <summary>
        /// True when the master data storage answers: always for the local database, for the
        /// database server once CheckDataBaseServer reached it.
        /// </summary>
        public bool IsDataBaseServerFound { get; private set; }

        /// <summary>
        /// All master data (patients / customers) of the current storage.
        /// </summary>
        public MasterDataCollectionBase CurrentMasterDataCollection { get; set; }

        /// <summary>
        /// The master data the user works with.
        /// </summary>
        public MasterDataBase CurrentMasterData { get; set; }

        /// <summary>
        /// Id of the active master data of the collection.
        /// </summary>
        public Guid CurrentMasterDataId
        {
            get { return CurrentMasterDataCollection.ActiveDataId; }
        }

        /// <summary>
        /// Creates the master data collection (local database or database server, after
        /// UseDataBaseServer) and loads it, reporting the progress in percent.
        /// </summary>
        public async Task<bool> InitMasterDataCollection(Func<int, Task> loadedPercentCallback)
        {
            try
            {
                if (UseDataBaseServer)
                {
                    string strHostAddress = BuildSettings.GetValue<string>("WebAPIServerHostAddress");
                    string strApiPrefix = VisuPress.Properties.Settings.Default.WebAPIServerApiPrefix;

                    m_PatientDataCollection = new PatientDataCollection(ref VisuPress.Properties.Settings.VisuPressSettings, strHostAddress, strApiPrefix);
                    IsDataBaseServerFound = false;
                }
                else
                {
                    m_PatientDataCollection = new PatientDataCollection(ref VisuPress.Properties.Settings.VisuPressSettings);
                    IsDataBaseServerFound = true;
                }

                CurrentMasterDataCollection = m_PatientDataCollection.CurrentCollection;
                return await CurrentMasterDataCollection.LoadCollectionAsync(percent => loadedPercentCallback(percent));
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("InitMasterDataCollection() failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Checks whether the database server answers and keeps the result in IsDataBaseServerFound.
        /// The local database is always found.
        /// </summary>
        public async Task<bool> CheckDataBaseServer()
        {
            if (UseDataBaseServer == false)
            {
                IsDataBaseServerFound = true;
            }
            else
            {
                try
                {
                    // Any answer of the server (-1 means none) shows that it is reachable
                    IsDataBaseServerFound = (await MasterDataWebAPIClient.Http_GetDatabaseCleanUpSettingAsync()) > -1;
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("CheckDataBaseServer() failed!", ex);
                    IsDataBaseServerFound = false;
                }
            }
            return IsDataBaseServerFound;
        }

        #endregion

        #region Database server clients

        /// <summary>
        /// Creates the clients of the database server (with UseDataBaseServer) and subscribes this
        /// instance to the server's function calls. Runs before the main window logic is created,
        /// which subscribes to the function calls of FunctionsWebAPIClient.
        /// </summary>
        private async Task InitDataBaseServerClients()
        {
            try
            {
                if (UseDataBaseServer)
                {
                    string strHostAddress = BuildSettings.GetValue<string>("WebAPIServerHostAddress");
                    string strApiPrefix = VisuPress.Properties.Settings.Default.WebAPIServerApiPrefix;

                    RecordDataWebAPIClient = new RecordDataWebAPIClient(strHostAddress, strApiPrefix);
                    MasterDataWebAPIClient = new MasterDataWebAPIClient(strHostAddress, strApiPrefix);
                    FunctionsWebAPIClient = new FunctionsWebAPIClient(strHostAddress, strApiPrefix);
                    await FunctionsWebAPIClient.SubscribeFunctionsAPI(VisuPress.Properties.Settings.Default.VisuPressInstanceId);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("InitDataBaseServerClients() failed!", ex);
            }
        }

        /// <summary>
        /// Records of the customers on the database server; null without UseDataBaseServer.
        /// </summary>
        public IRecordDataClient RecordDataWebAPIClient { get; private set; }

        /// <summary>
        /// Database maintenance on the database server; null without UseDataBaseServer.
        /// </summary>
        public MasterDataWebAPIClient MasterDataWebAPIClient { get; private set; }

        /// <summary>
        /// Function calls pushed by the database server; null without UseDataBaseServer.
        /// </summary>
        public FunctionsWebAPIClient FunctionsWebAPIClient { get; private set; }

        #endregion
    }
}
