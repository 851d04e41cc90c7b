#region Using directives
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Resources;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Win32;
using FtdiCommunication;
using MeasuringComponents.Pressure.MatrixSensor;
using MeasuringComponents;
using MasterDataComponents;
using VisuPressPlugins;
using Helpers;
using System.ComponentModel;
using System.Windows.Controls;
using System.Diagnostics.Eventing.Reader;
using System.Security.Cryptography;
using Talmevio.AppConstructionKit;
using System.IO.Compression;
using Talmevio.AppConstructionKit.AppControls;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;
#endregion

namespace VPP_PdfReport
{
    #region Plugin Adaptation

    // MEF discovers this one instance under each of these contracts, so the host can call it as a
    // visualization, menu, screen, record-data and master-data plugin alike. An interface
    // implemented here without a matching Export is reachable only through a cast of an instance
    // found by one of the listed contracts.
    [Export(typeof(IVisuPressPlugin))]
    [Export(typeof(IGeneralStatisticDataPlugin))]
    [Export(typeof(IDataVisualizationPlugin))]
    [Export(typeof(IVisuPressPluginMenuIntegration))]
    [Export(typeof(IScreenPlugin))]
    [Export(typeof(IRecordDataOperationPlugin))]
    [Export(typeof(IMasterDataOperationPlugin))]
    #endregion
    public partial class PdfOptionsScreen : System.Windows.Controls.UserControl, INotifyPropertyChanged, IVisuPressPlugin, IGeneralStatisticData2Plugin, IGeneralStatisticDataPlugin, IDataVisualizationPlugin, IVisuPressPluginMenuIntegration, IScreenPlugin, IRecordDataOperationPlugin, IMasterDataOperationPlugin, IRecordDataComparisionPlugin
    {
        /// <summary>
        /// ResourceManager-Instanz, zum abholen von Ressourcen-Texten.
        /// </summary>
        protected ResourceManager m_RM;

        /// <summary>
        /// Report content choices chosen on this screen; the comparison view works on a separate
        /// copy restored from the serialized backup text below.
        /// </summary>
        private HumanPDFSettings m_PDFSettings;



        /// <summary>
        /// Gibt an, ob die Plugin-Initialisierung bereits vollzogen ist. Bevor diese Methode auf true gesetzt ist,
        /// werden Methodenaufrufe auf diesem Plugin nicht verarbeitet.
        /// </summary>
        private bool m_bIsPluginInitialized = false;

        /// <summary>
        /// Separate from the initialization flag: initialization happens once, while start marks
        /// that the plugin is actively running on screen.
        /// </summary>
        private bool m_bIsPluginStarted = false;



        /// <summary>
        /// meta-Version der Anwendung, die dieses Plugin nutzt
        /// </summary>
        private FileVersionInfo m_VPVersionInfo;



        /// <summary>
        /// Die aktuell ausgewählten Patientenstammdaten. Sind keine Stammdaten ausgewählt,
        /// ist diese Variable null.
        /// </summary>
        private HumanPatientData m_CurrentMasterData;

        /// <summary>
        /// Aktuell zur Anzeige ausgewählte Druckdatensammlung. Bei nicht gültigem bzw. nicht ausgewähltem Datensatz
        /// ist diese Variable 'null'.
        /// </summary>
        private MatrixSensorDataRecordBase m_CurrentRecordData;

        /// <summary>
        /// Anzahl der Druck-Sensoren an einer Ausgabeeinheit
        /// </summary>
        private int m_nSensorCount;

        /// <summary>
        /// Anzahl der parallel verwendeten Visus
        /// </summary>
        private int m_nVisCount;

        /// <summary>
        /// Quelle für Maßeinheiten-Texte, angefangen bei SensorsMeasuringUnit.grammForcePerSqCentimeter
        /// </summary>
        private string[] m_arrPressureUnitsText;



        /// <summary>
        /// Farb-Array zur Auswahl der Datenvisualisierung
        /// </summary>
        private System.Windows.Media.Color[] m_arrDataVisualizationColor = MatrixSensorDataRecordBase.Colors;



        /// <summary>
        /// Min-Grenzwert für die Skala der Datenvisualisierung
        /// </summary>
        private float m_fltScaleMinimum;

        /// <summary>
        /// Max-Grenzwert für die Skala der Datenvisualisierung
        /// </summary>
        private float m_fltScaleMaximum;



        /// <summary>
        /// Speichert Auszusgewählt-Status des Tara-Buttons (true = selektiert)
        /// </summary>
        private bool m_bIsTaraSelected;



        /// <summary>
        /// Ist das Plugin im Modus 'Comparision' (Vergleich zwischen zwei Datensätzen)
        /// </summary>
        private bool m_bIsComparisionModeRunning;



        #region Variablen für Vergleichsdaten-Kontrolle (Referenzdaten) - Vergleich von altem mit neuem Datensatz ----------------------------

        /// <summary>
        /// Quelle für Maßeinheiten-Texte, angefangen bei SensorsMeasuringUnit.grammForcePerSqCentimeter
        /// </summary>
        private string[] m_arrPressureUnitsTextFromReference;

        /// <summary>
        /// Serien-Nummer des Sensors (aus den Druckdaten-Anmerkungen gelesen)
        /// </summary>
        private string[] m_arrSerialNumberTextFromReference;


        /// <summary>
        /// Sensor-Typ (Druckmessmatte oder Sohle) des Sensors (aus den Druckdaten-Anmerkungen gelesen)
        /// </summary>
        private string[] m_arrSensorTypeTextFromReference;

        /// <summary>
        /// Sensorgröße des Sensors (aus den Druckdaten-Anmerkungen gelesen)
        /// </summary>
        private string[] m_arrSensorSizeTextFromReference;



        /// <summary>
        /// Min-Grenzwert für die Skala der Datenvisualisierung
        /// </summary>
        private float m_fltScaleMinimumFromReference;

        /// <summary>
        /// Max-Grenzwert für die Skala der Datenvisualisierung
        /// </summary>
        private float m_fltScaleMaximumFromReference;



        /// <summary>
        /// Speichert Auszusgewählt-Status des Tara-Buttons (true = selektiert)
        /// </summary>
        private bool m_bIsTaraSelectedInReference;


        #endregion



        #region Varibalen für Build-Settings (CheckBox-Einstellung) nach GitLab/Trunk -----------------------------------------------

        /// <summary>
        /// Build-variant settings that decide which checkbox groups are offered at all.
        /// </summary>
        private Helpers.BuildVariants.BuildSpecificSettings m_BuildSettings;
        /// <summary>
        /// When true, analysis options stay unavailable in this build variant regardless of the
        /// stored PDF settings.
        /// </summary>
        private bool m_bAnalyzeFeaturesDisabled;
        /// <summary>
        /// When true, comparison options stay unavailable in this build variant regardless of the
        /// stored PDF settings.
        /// </summary>
        private bool m_bComparisionFeaturesDisabled;
        #endregion



        #region Variablen für SubCheckBoxen (Master-Checkbox ausgewählt = welche SubCheckboxen beachten) für ReCheck bei Speicherbarkeit von PDF --------

        /// <summary>
        /// Set when the personal-data master checkbox is checked, so that its sub-checkboxes must
        /// be re-evaluated before the PDF is treated as storable; a master checked with no
        /// sub-option chosen would give an empty section.
        /// </summary>
        private bool m_bReCheckPersonalDataSubCheckbox;
        /// <summary>
        /// Same re-check rule for the analysis-results master checkbox and its sub-options.
        /// </summary>
        private bool m_bReCheckAnalyseDataSubCheckbox;
        /// <summary>
        /// Same re-check rule for the comparison master checkbox and its sub-options.
        /// </summary>
        private bool m_bReCheckComparisionDataSubCheckbox;

        #endregion



        #region Text für Backup PdfSettings (HumanPdfSettings) für Nutzung für ComparisionView (separat!) -----------------------------

        /// <summary>
        /// Serialized copy of the PDF settings kept apart for the comparison view, so choices made
        /// there do not overwrite the settings used for a single-measurement report and can be
        /// restored when comparison mode ends.
        /// </summary>
        private string m_strPDFSettingsBackupForComparisionDataOnly;

        #endregion



        #region Variablen online verfügbar!!

        /// <summary>
        /// Header entries for the two header positions; null means no logo or signature is set for
        /// that position.
        /// </summary>
        private PdfHeaderItem m_PdfHeaderItemA = null;
        private PdfHeaderItem m_PdfHeaderItemB = null;
        /// <summary>
        /// Tells later steps that the header list changed and the preview images and signatures
        /// must be rebuilt.
        /// </summary>
        private bool bPdfHeaderItemListWasChanged = false;
        private ObservableCollection<OptionItem> m_ocPersonalInfosOptionsForReport;
        /// <summary>
        /// Preview image and signature text shown for header A; both stay null until a header item
        /// supplies them.
        /// </summary>
        private ImageSource m_PdfPreviewHeadlineImageA = null;
        private string m_strPdfPreviewHeadlineSignatureA = null;
        /// <summary>
        /// Preview image and signature text shown for header B, handled the same way as header A.
        /// </summary>
        private ImageSource m_PdfPreviewHeadlineImageB = null;
        private string m_strPdfPreviewHeadlineSignatureB = null;

        #endregion
    }
}
