using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VisuPress.DataTransfer
{
    /// <summary>
    /// Compares the version strings the devices report ("2.8.0", "v2.8", ...).
    /// </summary>
    public static class VersionCheck
    {
        /// <summary>
        /// Whether the major number of <paramref name="version"/> is one of
        /// <paramref name="supportedMajorVersions"/>; false if the version can not be read.
        /// </summary>
        public static bool CheckMajorVersion(string version, List<int> supportedMajorVersions)
        {
            int[] arrParts = ParseVersion(version);
            return arrParts != null && supportedMajorVersions != null && supportedMajorVersions.Contains(arrParts[0]);
        }

        /// <summary>
        /// Whether <paramref name="version"/> is the same as or newer than
        /// <paramref name="referenceVersion"/>, comparing the numbers part by part (missing parts
        /// count as 0); false if a version can not be read.
        /// </summary>
        public static bool IsNewerOrEqualVersion(string version, string referenceVersion)
        {
            int[] arrVersion = ParseVersion(version);
            int[] arrReference = ParseVersion(referenceVersion);
            if (arrVersion == null || arrReference == null)
                return false;

            int count = Math.Max(arrVersion.Length, arrReference.Length);
            for (int i = 0; i < count; i++)
            {
                int part = (i < arrVersion.Length) ? arrVersion[i] : 0;
                int referencePart = (i < arrReference.Length) ? arrReference[i] : 0;
                if (part != referencePart)
                    return part > referencePart;
            }
            return true;
        }

        /// <summary>
        /// Returns the numbers of a version string (a leading "v" and anything after the first
        /// non-numeric part, e.g. a build suffix, are ignored); null if it has none.
        /// </summary>
        private static int[] ParseVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
                return null;

            string trimmed = version.Trim().TrimStart('v', 'V');
            List<int> lstParts = new List<int>();
            foreach (string part in trimmed.Split('.'))
            {
                string digits = new string(part.TakeWhile(char.IsDigit).ToArray());
                if (digits.Length == 0)
                    break;
                lstParts.Add(int.Parse(digits, CultureInfo.InvariantCulture));
                if (digits.Length != part.Length)
                    break;
            }
            return (lstParts.Count > 0) ? lstParts.ToArray() : null;
        }
    }
}
