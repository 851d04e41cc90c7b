// Small local replacement for the program's database server (which can't be had here): the customer
// (master data) calls store and return each customer's JSON and image in the server's local folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VisuPress.Logging;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// Customers on the database server: one folder per customer with its JSON and its image.
    /// </summary>
    public class CustomerWebAPIClient
    {
        #region Constants

        private const string CUSTOMER_FILENAME = "customer.json";
        private const string IMAGE_FILENAME = "customer.png";

        #endregion

        #region Fields

        private readonly string m_strCustomersFolder;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the client of the server at the given address and API prefix.
        /// </summary>
        public CustomerWebAPIClient(string serverHostAddress, string webApiPrefix)
        {
            m_strCustomersFolder = Path.Combine(WebAPIServerStorage.GetServerFolder(serverHostAddress, webApiPrefix), "customers");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the JSON of every customer; null if the server can't be read.
        /// </summary>
        public Task<List<string>> Http_GetCustomerListAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    if (!Directory.Exists(m_strCustomersFolder))
                    {
                        return new List<string>();
                    }

                    return Directory.GetDirectories(m_strCustomersFolder)
                        .Select(folder => Path.Combine(folder, CUSTOMER_FILENAME))
                        .Where(File.Exists)
                        .Select(file => File.ReadAllText(file, Encoding.UTF8))
                        .ToList();
                }
                catch (Exception e)
                {
                    Logger.LogException("Http_GetCustomerListAsync() failed!", e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Returns the JSON of the customer, or null if there is none.
        /// </summary>
        public Task<string> Http_GetCustomerAsync(string customerId)
        {
            return Task.Run(() =>
            {
                try
                {
                    string strFile = GetCustomerFile(customerId, CUSTOMER_FILENAME);
                    return (strFile != null && File.Exists(strFile)) ? File.ReadAllText(strFile, Encoding.UTF8) : null;
                }
                catch (Exception e)
                {
                    Logger.LogException("Http_GetCustomerAsync() failed!", e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Stores (adds or overwrites) the JSON of the customer. Returns true on success.
        /// </summary>
        public Task<bool> Http_PutCustomerAsync(string customerId, string json)
        {
            return Task.Run(() =>
            {
                try
                {
                    string strFile = GetCustomerFile(customerId, CUSTOMER_FILENAME);
                    if (strFile == null || json == null)
                    {
                        return false;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(strFile));
                    File.WriteAllText(strFile, json, Encoding.UTF8);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogException("Http_PutCustomerAsync() failed!", e);
                    return false;
                }
            });
        }

        /// <summary>
        /// Deletes the customer with its image. Returns true on success, false if there is no such
        /// customer.
        /// </summary>
        public Task<bool> Http_DeleteCustomerAsync(string customerId)
        {
            return Task.Run(() =>
            {
                try
                {
                    string strFile = GetCustomerFile(customerId, CUSTOMER_FILENAME);
                    if (strFile == null || !File.Exists(strFile))
                    {
                        return false;
                    }

                    Directory.Delete(Path.GetDirectoryName(strFile), true);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogException("Http_DeleteCustomerAsync() failed!", e);
                    return false;
                }
            });
        }

        /// <summary>
        /// Returns the image (PNG) of the customer, or null if there is none.
        /// </summary>
        public Task<byte[]> Http_GetCustomerImageAsync(string customerId)
        {
            return Task.Run(() =>
            {
                try
                {
                    string strFile = GetCustomerFile(customerId, IMAGE_FILENAME);
                    return (strFile != null && File.Exists(strFile)) ? File.ReadAllBytes(strFile) : null;
                }
                catch (Exception e)
                {
                    Logger.LogException("Http_GetCustomerImageAsync() failed!", e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Stores the image (PNG) of the customer; null deletes it. Returns true on success.
        /// </summary>
        public Task<bool> Http_PutCustomerImageAsync(string customerId, byte[] png)
        {
            return Task.Run(() =>
            {
                try
                {
                    string strFile = GetCustomerFile(customerId, IMAGE_FILENAME);
                    if (strFile == null)
                    {
                        return false;
                    }

                    if (png == null)
                    {
                        if (File.Exists(strFile))
                        {
                            File.Delete(strFile);
                        }
                        return true;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(strFile));
                    File.WriteAllBytes(strFile, png);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogException("Http_PutCustomerImageAsync() failed!", e);
                    return false;
                }
            });
        }

        /// <summary>
        /// Returns the path of a file of the customer, or null for an empty id.
        /// </summary>
        private string GetCustomerFile(string customerId, string fileName)
        {
            if (string.IsNullOrEmpty(customerId))
            {
                return null;
            }

            return Path.Combine(m_strCustomersFolder, WebAPIServerStorage.ToFileName(customerId), fileName);
        }

        #endregion
    }
}
