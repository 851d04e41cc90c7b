// Small local replacement for the program's database server (which can't be had here): the database
// maintenance calls, done on the server's local folder.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VisuPress.Logging;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// Maintenance of the database server.
    /// </summary>
    public class MasterDataWebAPIClient
    {
        #region Fields

        private readonly string m_strServerFolder;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the client of the server at the given address and API prefix.
        /// </summary>
        public MasterDataWebAPIClient(string serverHostAddress, string webApiPrefix)
        {
            m_strServerFolder = WebAPIServerStorage.GetServerFolder(serverHostAddress, webApiPrefix);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the server's clean-up state: -1 if the server can't be read, 1 if clean-up is
        /// switched off there. The local folder keeps no such switch, so it answers 0 (clean-up
        /// allowed) whenever it can be read.
        /// </summary>
        public Task<int> Http_GetDatabaseCleanUpSettingAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(m_strServerFolder);
                    return 0;
                }
                catch (Exception e)
                {
                    Logger.LogException("Http_GetDatabaseCleanUpSettingAsync() failed!", e);
                    return -1;
                }
            });
        }

        /// <summary>
        /// Cleans up the database: removes files left over from interrupted writes, record folders
        /// without their record file and empty folders. Returns true on success.
        /// </summary>
        public Task<bool> Http_CleanUpDatabaseAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    if (!Directory.Exists(m_strServerFolder))
                    {
                        return true;
                    }

                    foreach (string strFile in Directory.GetFiles(m_strServerFolder, "*.tmp", SearchOption.AllDirectories))
                    {
                        File.Delete(strFile);
                    }

                    RecordDataWebAPIClient.RemoveIncompleteRecords(m_strServerFolder);

                    // Deepest folders first, so that a folder emptied by its children goes as well.
                    foreach (string strFolder in Directory.GetDirectories(m_strServerFolder, "*", SearchOption.AllDirectories).OrderByDescending(it => it.Length))
                    {
                        if (!Directory.EnumerateFileSystemEntries(strFolder).Any())
                        {
                            Directory.Delete(strFolder);
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogException("Http_CleanUpDatabaseAsync() failed!", e);
                    return false;
                }
            });
        }

        #endregion
    }
}
