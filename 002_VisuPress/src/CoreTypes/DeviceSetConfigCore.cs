using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Configuration of a device set (base station with its paired clients): id, label, LED
    /// colour, wireless network name and the MAC address of each client. It is stored in the
    /// master data and on the base station as a string dictionary ("key=value" pairs joined by a
    /// delimiter, values URI-escaped).
    /// </summary>
    public class DeviceSetConfigCore
    {
        #region Constants

        /// <summary>
        /// Format version of the configuration.
        /// </summary>
        private const double CurrentVersion = 1.0;

        private const string KeyVersion = "Version";
        private const string KeyGuid = "GUID";
        private const string KeyId = "Id";
        private const string KeyLabel = "Label";
        private const string KeySsid = "SSID";
        private const string KeyRed = "Red";
        private const string KeyGreen = "Green";
        private const string KeyBlue = "Blue";
        private const string KeyClientPrefix = "Client";

        #endregion Constants

        #region Fields
        private Dictionary<int, PhysicalAddress> m_dictClientMacAddresses = new Dictionary<int, PhysicalAddress>();

        #endregion Fields

        #region Ctor.

        /// <summary>
        /// Creates an empty, not initialized configuration.
        /// </summary>
        public DeviceSetConfigCore()
        {
            Version = CurrentVersion;
            GUID = "";
            Label = "";
            SSID = "";
        }

        /// <summary>
        /// Creates a deep copy of another configuration.
        /// </summary>
        public DeviceSetConfigCore(DeviceSetConfigCore other) : this()
        {
            if (other == null)
                return;

            Version = other.Version;
            GUID = other.GUID;
            Id = other.Id;
            Label = other.Label;
            SSID = other.SSID;
            Red = other.Red;
            Green = other.Green;
            Blue = other.Blue;
            m_dictClientMacAddresses = new Dictionary<int, PhysicalAddress>(other.m_dictClientMacAddresses);
        }

        /// <summary>
        /// Creates the configuration from its string dictionary form (see
        /// <see cref="SetFromStringDictionary"/>).
        /// </summary>
        public DeviceSetConfigCore(string stringDictionary) : this()
        {
            SetFromStringDictionary(stringDictionary);
        }

        #endregion Ctor.

        #region Properties

        /// <summary>
        /// Format version of the configuration.
        /// </summary>
        public double Version { get; private set; }

        /// <summary>
        /// Unique id of the configuration; empty while it is not initialized.
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// Number of the device set.
        /// </summary>
        public byte Id { get; set; }

        /// <summary>
        /// Name of the device set shown to the user.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Name of the wireless network of the device set.
        /// </summary>
        public string SSID { get; private set; }

        /// <summary>Red part of the LED colour.</summary>
        public byte Red { get; set; }
        /// <summary>Green part of the LED colour.</summary>
        public byte Green { get; set; }
        /// <summary>Blue part of the LED colour.</summary>
        public byte Blue { get; set; }

        /// <summary>
        /// True once the configuration has a GUID.
        /// </summary>
        public bool IsInitialized
        {
            get { return !string.IsNullOrEmpty(GUID); }
        }

        /// <summary>
        /// MAC address of each paired client, keyed by client address.
        /// </summary>
        public Dictionary<int, PhysicalAddress> ClientMacAddresses
        {
            get { return m_dictClientMacAddresses; }
        }

        #endregion Properties

        #region Clients

        /// <summary>
        /// Pairs the client with the given MAC address under the client address, replacing the
        /// client that had this address or this MAC address before; returns the client address, or
        /// -1 if the MAC address is null.
        /// </summary>
        public int AddClientMacAddress(int clientAddress, PhysicalAddress clientMacAddress)
        {
            if (clientMacAddress == null)
                return -1;

            RemoveClientMacAddress(clientMacAddress);
            m_dictClientMacAddresses[clientAddress] = clientMacAddress;
            return clientAddress;
        }

        /// <summary>
        /// Removes the client with the given MAC address; returns whether one was removed.
        /// </summary>
        public bool RemoveClientMacAddress(PhysicalAddress clientMacAddress)
        {
            if (clientMacAddress == null)
                return false;

            List<int> lstAddresses = m_dictClientMacAddresses.Where(it => it.Value.Equals(clientMacAddress)).Select(it => it.Key).ToList();
            foreach (int address in lstAddresses)
            {
                m_dictClientMacAddresses.Remove(address);
            }
            return lstAddresses.Count > 0;
        }

        #endregion Clients

        #region String dictionary

        /// <summary>
        /// Returns the configuration as "key=value" pairs joined by the delimiter; the values are
        /// URI-escaped, so they never contain the delimiter or "=".
        /// </summary>
        public string GetAsStringDictionary(string delimiter = ";")
        {
            List<string> lstPairs = new List<string>()
            {
                Pair(KeyVersion, Version.ToString(CultureInfo.InvariantCulture)),
                Pair(KeyGuid, GUID),
                Pair(KeyId, Id.ToString(CultureInfo.InvariantCulture)),
                Pair(KeyLabel, Label),
                Pair(KeySsid, SSID),
                Pair(KeyRed, Red.ToString(CultureInfo.InvariantCulture)),
                Pair(KeyGreen, Green.ToString(CultureInfo.InvariantCulture)),
                Pair(KeyBlue, Blue.ToString(CultureInfo.InvariantCulture))
            };
            foreach (KeyValuePair<int, PhysicalAddress> client in m_dictClientMacAddresses.OrderBy(it => it.Key))
            {
                lstPairs.Add(Pair(KeyClientPrefix + client.Key.ToString(CultureInfo.InvariantCulture), client.Value.ToString()));
            }
            return string.Join(delimiter, lstPairs);
        }

        /// <summary>
        /// Sets the configuration from its string dictionary form (pairs delimited by ";", "," or
        /// "|", as <see cref="GetAsStringDictionary"/> writes them); returns false, leaving the configuration unchanged, if the string can not be parsed.
        /// </summary>
        public bool SetFromStringDictionary(string stringDictionary)
        {
            if (string.IsNullOrEmpty(stringDictionary))
                return false;

            Dictionary<string, string> dictValues = new Dictionary<string, string>();
            foreach (string pair in stringDictionary.Split(new char[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int idx = pair.IndexOf('=');
                if (idx <= 0)
                    return false;
                dictValues[pair.Substring(0, idx)] = Uri.UnescapeDataString(pair.Substring(idx + 1));
            }

            try
            {
                DeviceSetConfigCore parsed = new DeviceSetConfigCore();
                string value;
                if (dictValues.TryGetValue(KeyVersion, out value)) parsed.Version = double.Parse(value, CultureInfo.InvariantCulture);
                if (dictValues.TryGetValue(KeyGuid, out value)) parsed.GUID = value;
                if (dictValues.TryGetValue(KeyId, out value)) parsed.Id = byte.Parse(value, CultureInfo.InvariantCulture);
                if (dictValues.TryGetValue(KeyLabel, out value)) parsed.Label = value;
                if (dictValues.TryGetValue(KeySsid, out value)) parsed.SSID = value;
                if (dictValues.TryGetValue(KeyRed, out value)) parsed.Red = byte.Parse(value, CultureInfo.InvariantCulture);
                if (dictValues.TryGetValue(KeyGreen, out value)) parsed.Green = byte.Parse(value, CultureInfo.InvariantCulture);
                if (dictValues.TryGetValue(KeyBlue, out value)) parsed.Blue = byte.Parse(value, CultureInfo.InvariantCulture);
                foreach (KeyValuePair<string, string> entry in dictValues.Where(it => it.Key.StartsWith(KeyClientPrefix, StringComparison.Ordinal)))
                {
                    int clientAddress = int.Parse(entry.Key.Substring(KeyClientPrefix.Length), CultureInfo.InvariantCulture);
                    parsed.m_dictClientMacAddresses[clientAddress] = PhysicalAddress.Parse(entry.Value.ToUpperInvariant());
                }

                Version = parsed.Version;
                GUID = parsed.GUID;
                Id = parsed.Id;
                Label = parsed.Label;
                SSID = parsed.SSID;
                Red = parsed.Red;
                Green = parsed.Green;
                Blue = parsed.Blue;
                m_dictClientMacAddresses = parsed.m_dictClientMacAddresses;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        private static string Pair(string key, string value)
        {
            return key + "=" + Uri.EscapeDataString(value ?? "");
        }

        #endregion String dictionary
    }
}
