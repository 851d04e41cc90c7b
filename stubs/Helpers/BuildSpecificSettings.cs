// Stand-in for the maker's utility library Helpers (namespace Helpers.BuildVariants): the
// settings of a build variant, read from its BuildVariantSettings.json.
using System;
using System.Configuration;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Helpers.BuildVariants
{
    /// <summary>
    /// The values of a build variant's JSON file (e.g. WebAPIServerHostAddress,
    /// VisuPressDefaultDatabaseFilename); a key the file does not have is taken from the
    /// application settings of the same name.
    /// </summary>
    public class BuildSpecificSettings
    {
        #region Fields
        private readonly ApplicationSettingsBase m_Settings;
        private readonly JObject m_Values;
        #endregion

        #region Constructor
        /// <summary>
        /// Reads the JSON file given relative to the program folder; a missing file gives no values.
        /// </summary>
        public BuildSpecificSettings(ApplicationSettingsBase settings, string relativeFilePath)
        {
            m_Settings = settings;
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativeFilePath);
            m_Values = File.Exists(filePath) ? JObject.Parse(File.ReadAllText(filePath)) : new JObject();
        }
        #endregion

        #region Methods
        /// <summary>
        /// The value of the key from the file, else the application setting of that name, else the
        /// type's default.
        /// </summary>
        public T GetValue<T>(string key)
        {
            JToken token;
            if (m_Values.TryGetValue(key, out token))
            {
                return token.ToObject<T>();
            }

            if (m_Settings != null && m_Settings.Properties[key] != null)
            {
                return (T)m_Settings[key];
            }

            return default(T);
        }
        #endregion
    }
}
