// Small local replacement for the program's database server (which can't be had here): maps the
// server address to a folder on this machine and names the files in it. No network connection is
// ever opened.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// The local folder that stands in for the database server.
    /// </summary>
    internal static class WebAPIServerStorage
    {
        #region Methods

        /// <summary>
        /// Returns the folder for the server: a <c>file:</c> URI or a rooted path is used as the folder
        /// itself; any other address (http://host/...) maps to a folder named after address and prefix
        /// under the user's local application data.
        /// </summary>
        internal static string GetServerFolder(string serverHostAddress, string webApiPrefix)
        {
            string strAddress = (serverHostAddress ?? "").Trim();
            if (Uri.TryCreate(strAddress, UriKind.Absolute, out Uri uri) && uri.IsFile)
            {
                return uri.LocalPath;
            }

            if (strAddress.Length > 0 && strAddress.IndexOf("://", StringComparison.Ordinal) < 0 && Path.IsPathRooted(strAddress))
            {
                return strAddress;
            }

            string strFolderName = Regex.Replace(strAddress + (webApiPrefix ?? ""), @"[^A-Za-z0-9._-]", "_");
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VisuPress", "WebAPIServer", strFolderName);
        }

        /// <summary>
        /// Turns an id into a file or folder name; <see cref="FromFileName"/> gives the id back.
        /// </summary>
        internal static string ToFileName(string id)
        {
            return Uri.EscapeDataString(id ?? "").Replace(".", "%2E");
        }

        /// <summary>
        /// Returns the id a file or folder name was made from.
        /// </summary>
        internal static string FromFileName(string fileName)
        {
            return Uri.UnescapeDataString(fileName);
        }

        #endregion
    }
}
