using System.Globalization;

namespace VisuPress
{
    public partial class Settings : VisuPressPageBase
    {
        #region Personalisation/Language

        /// <summary>
        /// Fills the list of translation languages from the languages the settings support.
        /// </summary>
        private void InitLanguageSelection()
        {
            m_lstTranslationLanguages.Clear();
            foreach (string language in GeneralSettings.SupportedLanguages)
            {
                m_lstTranslationLanguages.Add(new CultureInfo(language));
            }
        }

        #endregion // Personalisation/Language
    }
}
