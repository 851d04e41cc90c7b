using System.Collections.Generic;
using System.Windows;
using VisuPress;

namespace VisuPressPlugins
{
    /// <summary>
    /// The pages a plug-in integrates into, as returned by
    /// <see cref="IVisuPressPlugin.InitializePlugin"/>.
    /// </summary>
    public class PluginIntegrationDefinition
    {
        /// <summary>
        /// How the plug-in integrates into each page, keyed by page type.
        /// </summary>
        public Dictionary<VisuPressPageType, PageIntegrationDefinition> IntegratePluginInPage { get; set; } = new Dictionary<VisuPressPageType, PageIntegrationDefinition>();
    }

    /// <summary>
    /// How a plug-in integrates into one page.
    /// </summary>
    public class PageIntegrationDefinition
    {
        /// <summary>
        /// Creates the definition.
        /// </summary>
        public PageIntegrationDefinition(MenuIntegrationType integrateInMenu)
        {
            IntegrateInMenu = integrateInMenu;
        }

        /// <summary>
        /// How the plug-in's button is integrated into the page menu.
        /// </summary>
        public MenuIntegrationType IntegrateInMenu { get; }
    }

    /// <summary>
    /// How a plug-in integrates into a measurement page, and in which visualization modes it can
    /// be used.
    /// </summary>
    public class MeasurementPageIntegrationDefinition : PageIntegrationDefinition
    {
        #region Fields

        private readonly bool m_bIsUsableWithoutRecord;
        private readonly bool m_bIsRequireRTSequenceCapable;
        private readonly bool m_bIsRequireRecordedSequence;

        #endregion Fields

        #region Ctor.

        /// <summary>
        /// Creates the definition.
        /// </summary>
        /// <param name="integrateInMenu">How the button is integrated.</param>
        /// <param name="isRequireAuthentification">Whether the plug-in needs a signed-in user; the program has no sign-in, so it changes nothing.</param>
        /// <param name="isUsableWithoutRecord">Usable on the page without a record (no mode, live view).</param>
        /// <param name="isRequireRTSequenceCapable">Works on the real-time data (live view and while recording).</param>
        /// <param name="isRequireRecordedSequence">Needs a recorded sequence (replay of a record).</param>
        /// <param name="isStatistics">The plug-in is a statistics tool (category only).</param>
        /// <param name="isExportCSV">The plug-in exports CSV (category only).</param>
        /// <param name="isExportAsImage">The plug-in exports images (category only).</param>
        /// <param name="isUtilitie">The plug-in is a utility (category only).</param>
        public MeasurementPageIntegrationDefinition(MenuIntegrationType integrateInMenu,
                                                    bool isRequireAuthentification,
                                                    bool isUsableWithoutRecord,
                                                    bool isRequireRTSequenceCapable,
                                                    bool isRequireRecordedSequence,
                                                    bool isStatistics,
                                                    bool isExportCSV,
                                                    bool isExportAsImage,
                                                    bool isUtilitie)
            : base(integrateInMenu)
        {
            m_bIsUsableWithoutRecord = isUsableWithoutRecord;
            m_bIsRequireRTSequenceCapable = isRequireRTSequenceCapable;
            m_bIsRequireRecordedSequence = isRequireRecordedSequence;
        }

        #endregion Ctor.

        #region Modes

        /// <summary>
        /// Whether the plug-in can be started in the given visualization mode: during the replay of
        /// a record always, in the live view and while recording only when it works on real-time
        /// data (or, in the live view, without a record), with no mode only when it needs no
        /// record.
        /// </summary>
        public bool GetPluginEnabledInMode(VisualizationMode mode)
        {
            switch (mode)
            {
                case VisualizationMode.Play:
                    return m_bIsRequireRecordedSequence || m_bIsUsableWithoutRecord || m_bIsRequireRTSequenceCapable;
                case VisualizationMode.Live:
                    return m_bIsRequireRTSequenceCapable || m_bIsUsableWithoutRecord;
                case VisualizationMode.Record:
                    return m_bIsRequireRTSequenceCapable;
                default:
                    return m_bIsUsableWithoutRecord;
            }
        }

        /// <summary>
        /// The plug-in's button is shown in the modes in which the plug-in can be started and
        /// collapsed in the others.
        /// </summary>
        public Visibility GetPluginVisibilityInMode(VisualizationMode mode)
        {
            return GetPluginEnabledInMode(mode) ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion Modes
    }

    /// <summary>
    /// How a plug-in integrates into the master data details page: it works on an existing entry,
    /// so it can be used while browsing or editing one, not while a new one is entered.
    /// </summary>
    public class MasterDataDetailsPageIntegrationDefinition : PageIntegrationDefinition
    {
        /// <summary>
        /// Creates the definition.
        /// </summary>
        public MasterDataDetailsPageIntegrationDefinition(MenuIntegrationType integrateInMenu)
            : base(integrateInMenu)
        {
        }

        /// <summary>
        /// Whether the plug-in can be started in the given master data mode.
        /// </summary>
        public bool GetPluginEnabledInMode(MasterDataMode mode)
        {
            return mode != MasterDataMode.AddData;
        }

        /// <summary>
        /// The plug-in's button is shown in the modes in which the plug-in can be started and
        /// collapsed in the others.
        /// </summary>
        public Visibility GetPluginVisibilityInMode(MasterDataMode mode)
        {
            return GetPluginEnabledInMode(mode) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
