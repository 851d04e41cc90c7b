/*
 * Builds a WPF control where the user picks what goes into a PDF report, holds record and display
 * values pushed in by the host application, and turns the chosen options into saved settings
 * before a report is written. The constructor registers an assembly-resolve handler, loads
 * build-specific settings, applies the UI culture, builds the XAML and binds it to the control
 * itself. InitializePluginGui points the embedded web view at an HTML template, loads or creates
 * PDFSettings, wires the header item handler, forces some options off, snapshots checkbox states
 * and then may disable the analysis or comparison groups. OptionSelectionFinished puts those
 * snapshots back, copies header items A and B into the settings and saves them, writes HTML
 * content and the report for Create, Send or Store, and raises the finish and hide-wait events on
 * every path. The "all" checkbox handlers switch groups of settings flags in one step.
 */
using Helpers;
using Helpers.BuildVariants;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Logging;
using VisuPressPlugins;
using VPP_CamExport;
using VPP_PdfReport.Properties;
using Color = System.Windows.Media.Color;

namespace VPP_PdfReport
{
    public partial class PdfOptionsScreen : UserControl, INotifyPropertyChanged, IVisuPressPlugin, IGeneralStatisticData2Plugin, IGeneralStatisticDataPlugin, IDataVisualizationPlugin, IVisuPressPluginMenuIntegration, IScreenPlugin, IRecordDataOperationPlugin, IMasterDataOperationPlugin, IRecordDataComparisionPlugin
    {
        /// <summary>
        /// event to get the full border image
        /// </summary>
        public event CalculateVisualizationBorderImage GetVisualizationBorderImage;



        /// <summary>
        /// count of visualizations for current record
        /// updates from main app
        /// </summary>
        public int VisualizationCount
        {
            // A plain pass-through to m_nVisCount with no range check; the setter raises no
            // PropertyChanged, so bindings do not refresh from this property.
            get { return m_nVisCount; }
            set { m_nVisCount = value; }
        }

        /// <summary>
        /// unit for pressure values
        /// updates from main app
        /// </summary>
        public string[] PressureUnitsText
        {
            // Only the array reference is stored, so later changes the host makes to the same
            // array show through here.
            get { return m_arrPressureUnitsText; }
            set { m_arrPressureUnitsText = value; }
        }

        /// <summary>
        /// color array with colors from main app
        /// updates from main app
        /// </summary>
        public Color[] DataVisualizationColor
        {
            // Same reference semantics as PressureUnitsText: the host's array itself is kept, not
            // a copy.
            get { return m_arrDataVisualizationColor; }
            set { m_arrDataVisualizationColor = value; }
        }


        /// <summary>
        /// scale minimum from main app
        /// updates from main app
        /// </summary>
        public float ScaleMinimum
        {
            // Nothing here checks that ScaleMinimum stays at or below ScaleMaximum; both values
            // are stored exactly as given.
            get { return m_fltScaleMinimum; }
            set { m_fltScaleMinimum = value; }
        }

        /// <summary>
        /// scale maximum from main app
        /// updates from main app
        /// </summary>
        public float ScaleMaximum
        {
            get { return m_fltScaleMaximum; }
            set { m_fltScaleMaximum = value; }
        }

        /// <summary>
        /// if the TARA-feature is selected - updates from main app
        /// </summary>
        public bool IsTaraSelected
        {
            // Stored without notification, like the other host-updated values in this file.
            get { return m_bIsTaraSelected; }
            set { m_bIsTaraSelected = value; }
        }



        /// <summary>
        /// the interface to request from the main-application for a referencemarker
        /// </summary>
        public event RequestForReferenceMarker GetReferenceMarkerFromReference;

        /// <summary>
        /// the interface to request the main application for the statisticframes
        /// </summary>
        public event CalculateStatisticFrames GetStatisticFramesFromReference;

        /// <summary>
        /// the interface to request the main application for the statisticframes with recordReferenceMarker
        /// </summary>
        public event CalculateStatisticFramesForReferenceMarker GetStatisticFramesForReferenceMarkerFromReference;

        /// <summary>
        /// interface to request the main-application for visualization-images
        /// </summary>
        public event CalculateVisualizationImages GetVisualizationImagesFromReference;

        /// <summary>
        /// interface to request the main-application for visualization-images with recordReferenceMarker
        /// </summary>
        public event CalculateVisualizationImagesWithReferenceMarker GetVisualizationImagesWithReferenceMarkerFromReference;

        /// <summary>
        /// interface to request the main-application for visualization-images for the maspoint history
        /// </summary>
        public event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistoryFromReference;

        /// <summary>
        /// the interface to request for visualization of the Center Of Pressure from the main application
        /// </summary>
        public event CalculateVisualizationCopImage GetVisualizationCopImageFromReference;

        /// <summary>
        /// the interface to request for visualization of the Scale from the main application
        /// </summary>
        public event CalculateVisualizationScaleImage GetVisualizationScaleImageFromReference;

        /// <summary>
        /// the interface to request for visualization of the full border image
        /// </summary>
        public event CalculateVisualizationBorderImage GetVisualizationBorderImageFromReference;

        /// <summary>
        /// the interface to request for compaire records from main-app
        /// </summary>
        public event RequestForCompareModels GetCompareModels;

        /// <summary>
        /// state of comparision mode
        /// </summary>
        public bool IsComparisionModeRunning
        {
            // The only property here whose setter raises PropertyChanged, so bindings to the
            // comparison state follow changes the host makes.
            get { return m_bIsComparisionModeRunning; }
            set
            {
                // The field is written before the notification so handlers reading the property
                // during the event already see the new value; the event fires even when the value
                // did not change.
                m_bIsComparisionModeRunning = value;
                NotifyPropertyChanged("IsComparisionModeRunning");

            }
        }

        /// <summary>
        /// used record Date and Description
        /// updates from main app
        /// </summary>
        private string m_strRecordDescriptionFromReference = "";
        /// <summary>
        /// Backed by a field that starts as an empty string, so reads before the host assigns a
        /// value return that string rather than null.
        /// </summary>
        public string RecordDescriptionAndDateFromReference
        {
            get { return m_strRecordDescriptionFromReference; }
            set { m_strRecordDescriptionFromReference = value; }
        }
        /// <summary>
        /// used record sensor count
        /// updates from main app
        /// </summary>
        private int m_nSensorCountFromReference = -1;
        /// <summary>
        /// The backing field starts at -1, below any real sensor count, until the host assigns a
        /// value.
        /// </summary>
        public int SensorCountFromReference
        {
            get { return m_nSensorCountFromReference; }
            set { m_nSensorCountFromReference = value; }
        }

        /// <summary>
        /// used pressure units
        /// updates from main app
        /// </summary>
        public string[] PressureUnitsTextFromReference
        {
            // Keeps the host's array reference; no copy is made.
            get { return m_arrPressureUnitsTextFromReference; }
            set { m_arrPressureUnitsTextFromReference = value; }
        }

        /// <summary>
        /// used sensor serianumbers
        /// updates from main app
        /// </summary>
        public String[] SerialNumberTextFromReference
        {
            // Keeps the host's array reference; no copy is made.
            get { return m_arrSerialNumberTextFromReference; }
            set { m_arrSerialNumberTextFromReference = value; }
        }

        /// <summary>
        /// used sensor type
        /// updates from main app
        /// </summary>
        public String[] SensorTypeTextFromReference
        {
            // Keeps the host's array reference; no copy is made.
            get { return m_arrSensorTypeTextFromReference; }
            set { m_arrSensorTypeTextFromReference = value; }
        }

        /// <summary>
        /// used sensor size
        /// updates from main app
        /// </summary>
        public String[] SensorSizeTextFromReference
        {
            // Keeps the host's array reference; no copy is made.
            get { return m_arrSensorSizeTextFromReference; }
            set { m_arrSensorSizeTextFromReference = value; }
        }

        /// <summary>
        /// scale minimum  from record
        /// updates from main app
        /// </summary>
        public float ScaleMinimumFromReference
        {
            // Stored as given; not checked against ScaleMaximumFromReference.
            get { return m_fltScaleMinimumFromReference; }
            set { m_fltScaleMinimumFromReference = value; }
        }

        /// <summary>
        /// scale maximum  from record
        /// updates from main app
        /// </summary>
        public float ScaleMaximumFromReference
        {
            // Stored as given; not checked against ScaleMinimumFromReference.
            get { return m_fltScaleMaximumFromReference; }
            set { m_fltScaleMaximumFromReference = value; }
        }

        /// <summary>
        /// tara is selected or not for record
        /// updates from main app
        /// </summary>
        public bool IsTaraSelectedInReference
        {
            // Plain pass-through; no notification is raised.
            get { return this.m_bIsTaraSelectedInReference; }
            set { m_bIsTaraSelectedInReference = value; }
        }

        #region PDF_Helpers

        /// <summary>
        /// used strings for left table view pdf output
        /// </summary>
        private string TableHeaderLeft = "";

        /// <summary>
        /// used strings for right table view pdf output
        /// </summary>
        private string TableHeaderRight = "";

        /// <summary>
        /// used strings for left table comparision view pdf output
        /// </summary>
        private string TableHeaderLeftForComparision = "";

        /// <summary>
        /// used strings for right table comparision view pdf output
        /// </summary>
        private string TableHeaderRightForComparision = "";

        /// <summary>
        /// used to handle with resource string
        /// </summary>
        protected readonly String AssemblyName = Assembly.GetCallingAssembly().GetName().Name;
                
        /// <summary>
        /// are added to current res manager
        /// </summary>
        private List<string> m_lstAddedTranslationDictionaries = new List<string>();

        /// <summary>
        /// initials from default-Logopicture A
        /// </summary>
        private String m_CompanyLogoAFile = Path.Combine("Assets", "Export_PDF", "DefaultCompanyLogo.png");

        /// <summary>
        /// initials from default-Logopicture B 
        /// </summary>
        private String m_CompanyLogoBFile = Path.Combine("Assets", "Export_PDF", "DefaultCompanyLogo.png");

        /// <summary>
        /// current language 
        /// </summary>
        public System.Globalization.CultureInfo m_CurrentSelectedLanguage = new System.Globalization.CultureInfo(Properties.Settings.Default.CurrentLanguage);

        #endregion PDF_Helpers

        #region FeatureStates

        /// <summary>
        /// if the butterfly feature can be used
        /// </summary>
        private bool m_bButterflyFeatureEnabled = true;

        /// <summary>
        /// checkbox states before the analyze features were disabled
        /// </summary>
        private bool m_bTmpOldStateLMFrames = true;
        /// <summary>
        /// Each of these is written by InitializePluginGui from PDFSettings and written back into
        /// PDFSettings by OptionSelectionFinished, but only when m_bAnalyzeFeaturesDisabled is set.
        /// </summary>
        private bool m_bTmpOldStateAMFrames = true;
        private bool m_bTmpOldStateMaxFrame = true;
        private bool m_bTmpOldStateAvgFrame = true;
        private bool m_bTmpOldStateDiffFrame = true;
        private bool m_bTmpOldStateMasspoints = true;
        private bool m_bTmpOldStateButterfly = true;
        private bool m_bTmpOldStateReferenceMarkerCheckBoxIsChecked = true;
        private bool m_bTmpOldStateReferenceMarkerTextCheckBoxIsChecked = true;

        /// <summary>
        /// checkbox states before the comparision features were disabled
        /// </summary>
        private bool m_bTmpOldStateCompareLeftFootCheckboxIsChecked = true;
        /// <summary>
        /// Written back by OptionSelectionFinished only when m_bComparisionFeaturesDisabled is set;
        /// on a fresh instance every one of them is true.
        /// </summary>
        private bool m_bTmpOldStateCompareRightFootCheckboxIsChecked = true;
        private bool m_bTmpOldStateCompareMaxFrameCheckBoxIsChecked = true;
        private bool m_bTmpOldStateCompareAvgFrameCheckBoxIsChecked = true;
        private bool m_bTmpOldStateCompareReferenceMarkerCheckBoxIsChecked = true;
        private bool m_bTmpOldStateCompareReferenceMarkerTextCheckBoxIsChecked = true;

        #endregion FeatureStates

        #region Initialization

        /// <summary>
        /// Setup order matters here: the resolve handler, the build settings and the culture are
        /// all in place before InitializeComponent builds the XAML.
        /// </summary>
        public PdfOptionsScreen()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Removing before adding keeps the same delegate from being attached twice to the
            // AppDomain-wide AssemblyResolve event.
            currentDomain.AssemblyResolve -= LoadFromMainAppFolderResolveEventHandler;
            // Registered before InitializeComponent, so assembly loads triggered while the XAML is
            // built can already reach this handler.
            currentDomain.AssemblyResolve += LoadFromMainAppFolderResolveEventHandler;

            // Read back later only through the read-only BuildSettings property.
            m_BuildSettings = new BuildSpecificSettings(Properties.Settings.Default, "VisuPressResX/RENNEVIA Build/BuildVariantSettings.json");
            // Runs before InitializeComponent, so any culture it sets is already in effect while
            // the XAML and its resources load.
            SetCurrentUICulture();
            InitializeComponent();
            ConnectLayoutEvents();
            // Bindings in the XAML resolve against this control's own properties, which is what
            // makes the NotifyPropertyChanged calls in this class reach the UI.
            this.DataContext = this;
            BuildVariant.AddResourceDictionaryToFrameworkElementResources(this, "VisuPressStyleDictionary.xaml");
            // Applied to ReportWebView right after it exists, before InitializePluginGui gives it
            // a template source.
            HideScriptErrors(ReportWebView, true);

            // Both flags start false, so InitializePluginGui leaves every analysis and comparison
            // checkbox enabled unless they are set to true before it runs.
            m_bAnalyzeFeaturesDisabled = false;
            m_bComparisionFeaturesDisabled = false;
        }

        private void ReportWebView_Navigated(object sender, NavigationEventArgs e)
        {
        }

        /// <summary>
        /// loads the report template, the pdf settings and the header items
        /// </summary>
        /// <returns>true if the gui could be initialized</returns>
        private async Task<bool> InitializePluginGui()
        {
            // Stays false unless every step in the try block completes; any exception leads to a
            // logged false result.
            bool result = false;
            // Detach-then-attach keeps the handler attached once even when InitializePluginGui is
            // called more than once.
            ReportWebView.Navigated -= ReportWebView_Navigated;
            ReportWebView.Navigated += ReportWebView_Navigated;
            try
            {
                // The template is located next to this plugin's assembly rather than relative to
                // the working directory, which keeps the path valid however the host was started.
                string pluginDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Path.Combine with the assembly's full directory yields a rooted path, which is
                // what UriKind.Absolute requires.
                ReportWebView.Source = new Uri(Path.Combine(pluginDirectory, "Resources/Export_PDF/PlantaPress_ExportPDF.html"), UriKind.Absolute);
                ButterflyCheckBox.Visibility = Visibility.Visible;

                VisuPressPluginSettings pluginSettings = new VisuPressPluginSettings();
                // Must finish before GetVisuPressPluginFolder is called on the same settings
                // object.
                await pluginSettings.InitializeSettings();
                string pdfHeaderFolder = pluginSettings.GetVisuPressPluginFolder("PdfHeader");

                // The store button is shown only when both settings are true; with either one
                // false it is collapsed.
                if (Properties.Settings.Default.UseDataBaseServer && Properties.Settings.Default.StoreReportButtonVisible)
                {
                    StoreReportButton.Visibility = Visibility.Visible;
                    StoreReportButton.Focus();
                }
                else
                {
                    StoreReportButton.Visibility = Visibility.Collapsed;
                }

                // A null result is the first-start case handled further down, where defaults are
                // built and saved.
                PDFSettings = await LoadPDFSettings();

                // Created before the null check because SaveHeaderItemsToPdfSettings, called on
                // the first-start path, reads from this handler.
                HeaderItemsHandler = new PdfHeaderItemHandler("PdfHeader", pdfHeaderFolder);
                // Each subscription is removed before being added so repeated initialization does
                // not stack handlers on the handler object.
                HeaderItemsHandler.PropertyChanged -= OnHeaderItemsHandler_NotifyPropertyChanged;
                HeaderItemsHandler.PropertyChanged += OnHeaderItemsHandler_NotifyPropertyChanged;
                HeaderItemsHandler.SelectionChanged -= HeaderItemsHandler_SelectionChanged;
                HeaderItemsHandler.SelectionChanged += HeaderItemsHandler_SelectionChanged;
                HeaderItemsHandler.SetPdfHeaderImageBrush(PdfHeaderImageBrush);
                UpdateHeaderHandlerDisplayElements();

                if (PDFSettings == null)
                {
                    // first start: use default settings
                    PDFSettings = new HumanPDFSettings();
                    // Header items are copied into the fresh settings first; the flag assignments
                    // that follow then set the first-start defaults.
                    SaveHeaderItemsToPdfSettings();
                    PDFSettings.PdfHeaderItemAImageIsChecked = true;
                    PDFSettings.PdfHeaderItemBImageIsChecked = true;
                    PDFSettings.PdfHeaderItemASignatureIsChecked = true;
                    PDFSettings.PdfHeaderItemBSignatureIsChecked = true;
                    PDFSettings.OtherInsuranceCheckBoxIsChecked = false;
                    PDFSettings.HealthInsuranceCheckBoxIsChecked = true;
                    PDFSettings.CareInsuranceCheckBoxIsChecked = false;
                    PDFSettings.PersonalDataRemarksIsChecked = false;
                    PDFSettings.PersonalDataImageIsChecked = false;
                    PDFSettings.ActualFrameCheckBoxIsChecked = false;
                    PDFSettings.AnalyseRemarksIsChecked = true;
                    PDFSettings.LiveMarkerFramesCheckBoxIsChecked = true;
                    PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked = true;
                    PDFSettings.MaxFrameCheckBoxIsChecked = true;
                    PDFSettings.AvgFrameCheckBoxIsChecked = true;
                    PDFSettings.DiffFrameCheckBoxIsChecked = false;
                    PDFSettings.MasspointCheckBoxIsChecked = true;
                    PDFSettings.ButterflyCheckBoxIsChecked = true;
                    PDFSettings.CompareLeftFootCheckboxIsChecked = true;
                    PDFSettings.CompareRightFootCheckboxIsChecked = true;
                    PDFSettings.CompareMaxFrameCheckBoxIsChecked = true;
                    PDFSettings.CompareAvgFrameCheckBoxIsChecked = true;
                    PDFSettings.CompareReferenceMarkerCheckBoxIsChecked = true;
                    PDFSettings.CompareReferenceMarkerTextCheckBoxIsChecked = true;

                    // Filled only when the fresh settings carry no entries; a list that already
                    // has at least one item is left as it is.
                    if (PDFSettings.PersonalInfosOptionsForReport == null || PDFSettings.PersonalInfosOptionsForReport.Count < 1)
                    {
                        // The default list has 21 entries, 9 of them passed true (from Name
                        // through HealthInsuranceId), and all start Visible.
                        PDFSettings.PersonalInfosOptionsForReport = new List<OptionItem>
                        {
                            new OptionItem("PatientImage", false, Visibility.Visible),
                            new OptionItem("FormOfAddress", false, Visibility.Visible),
                            new OptionItem("PersonTitle", false, Visibility.Visible),
                            new OptionItem("Name", true, Visibility.Visible),
                            new OptionItem("DateOfBirth", true, Visibility.Visible),
                            new OptionItem("Gender", false, Visibility.Visible),
                            new OptionItem("Address", true, Visibility.Visible),
                            new OptionItem("TelephoneNumber", false, Visibility.Visible),
                            new OptionItem("MobileNumber", false, Visibility.Visible),
                            new OptionItem("EmailAddress", false, Visibility.Visible),
                            new OptionItem("BodyHeight", true, Visibility.Visible),
                            new OptionItem("BodyWeight", true, Visibility.Visible),
                            new OptionItem("ShoeSize", true, Visibility.Visible),
                            new OptionItem("Insoles", true, Visibility.Visible),
                            new OptionItem("HealthInsurance", true, Visibility.Visible),
                            new OptionItem("HealthInsuranceId", true, Visibility.Visible),
                            new OptionItem("InsuredClassification", false, Visibility.Visible),
                            new OptionItem("ExtendedInsuredClassification", false, Visibility.Visible),
                            new OptionItem("ExtendedInsuranceCardId", false, Visibility.Visible),
                            new OptionItem("DateOfExpiryInsuranceCard", false, Visibility.Visible),
                            new OptionItem("RecordId", false, Visibility.Visible)
                        };
                    }
                    // Saving here means the next LoadPDFSettings call returns these defaults
                    // instead of null.
                    await SavePDFSettings();
                }

                // From here on the code runs for both stored and freshly created settings.
                RefreshPdfHeaderItems();
                // These six flags are forced false on every open and then saved, so a stored true
                // for any of them never carries over to the next session.
                PDFSettings.PersonalDataRemarksIsChecked = false;
                PDFSettings.ActualFrameCheckBoxIsChecked = false;
                PDFSettings.DiffFrameCheckBoxIsChecked = false;
                PDFSettings.PersonalDataImageIsChecked = false;
                PDFSettings.CareInsuranceCheckBoxIsChecked = false;
                PDFSettings.OtherInsuranceCheckBoxIsChecked = false;
                // The header selection is written back into PDFSettings before saving, then the
                // display is refreshed again from the updated settings.
                SaveHeaderItemsToPdfSettings();
                await SavePDFSettings();
                RefreshPdfHeaderItems();

                // remember the states to restore them when the dialog is closed
                m_bTmpOldStateLMFrames = PDFSettings.LiveMarkerFramesCheckBoxIsChecked;
                m_bTmpOldStateAMFrames = PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked;
                m_bTmpOldStateReferenceMarkerCheckBoxIsChecked = PDFSettings.ReferenceMarkerCheckBoxIsChecked;
                m_bTmpOldStateReferenceMarkerTextCheckBoxIsChecked = PDFSettings.ReferenceMarkerTextCheckBoxIsChecked;
                m_bTmpOldStateMaxFrame = PDFSettings.MaxFrameCheckBoxIsChecked;
                m_bTmpOldStateAvgFrame = PDFSettings.AvgFrameCheckBoxIsChecked;
                // Always captures false, because DiffFrameCheckBoxIsChecked was forced false a few
                // lines above.
                m_bTmpOldStateDiffFrame = PDFSettings.DiffFrameCheckBoxIsChecked;
                m_bTmpOldStateMasspoints = PDFSettings.MasspointCheckBoxIsChecked;

                // With the feature off, the flag is cleared and the checkbox locked; the butterfly
                // snapshot is refreshed only in the enabled branch, so in the disabled case it
                // keeps its prior value, which is true on a fresh instance.
                if (!m_bButterflyFeatureEnabled)
                {
                    PDFSettings.ButterflyCheckBoxIsChecked = false;
                    ButterflyCheckBox.IsEnabled = false;
                }
                else
                {
                    m_bTmpOldStateButterfly = PDFSettings.ButterflyCheckBoxIsChecked;
                    ButterflyCheckBox.IsEnabled = true;
                }

                // Comparison snapshots are taken whether or not comparison features end up
                // disabled.
                m_bTmpOldStateCompareLeftFootCheckboxIsChecked = PDFSettings.CompareLeftFootCheckboxIsChecked;
                m_bTmpOldStateCompareRightFootCheckboxIsChecked = PDFSettings.CompareRightFootCheckboxIsChecked;
                m_bTmpOldStateCompareMaxFrameCheckBoxIsChecked = PDFSettings.CompareMaxFrameCheckBoxIsChecked;
                m_bTmpOldStateCompareAvgFrameCheckBoxIsChecked = PDFSettings.CompareAvgFrameCheckBoxIsChecked;
                m_bTmpOldStateCompareReferenceMarkerCheckBoxIsChecked = PDFSettings.CompareReferenceMarkerCheckBoxIsChecked;
                m_bTmpOldStateCompareReferenceMarkerTextCheckBoxIsChecked = PDFSettings.CompareReferenceMarkerTextCheckBoxIsChecked;

                // This comes after the snapshots, so OptionSelectionFinished can give back the
                // values the user had before these flags were forced false.
                if (m_bAnalyzeFeaturesDisabled)
                {
                    PDFSettings.LiveMarkerFramesCheckBoxIsChecked = false;
                    PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked = false;
                    PDFSettings.MaxFrameCheckBoxIsChecked = false;
                    PDFSettings.AvgFrameCheckBoxIsChecked = false;
                    PDFSettings.DiffFrameCheckBoxIsChecked = false;
                    PDFSettings.MasspointCheckBoxIsChecked = false;
                    PDFSettings.ButterflyCheckBoxIsChecked = false;
                    // Five checkboxes are locked here; the live and analyse marker flags are
                    // cleared above but their checkboxes are not disabled in this block.
                    MaxFrameCheckBox.IsEnabled = false;
                    AvgFrameCheckBox.IsEnabled = false;
                    DiffFrameCheckBox.IsEnabled = false;
                    MasspointsCheckBox.IsEnabled = false;
                    ButterflyCheckBox.IsEnabled = false;
                }

                // Same pattern as the analysis block: clear the flags, then lock the six
                // comparison checkboxes, with the snapshots already taken.
                if (m_bComparisionFeaturesDisabled)
                {
                    PDFSettings.CompareLeftFootCheckboxIsChecked = false;
                    PDFSettings.CompareRightFootCheckboxIsChecked = false;
                    PDFSettings.CompareMaxFrameCheckBoxIsChecked = false;
                    PDFSettings.CompareAvgFrameCheckBoxIsChecked = false;
                    PDFSettings.CompareReferenceMarkerCheckBoxIsChecked = false;
                    PDFSettings.CompareReferenceMarkerTextCheckBoxIsChecked = false;
                    CompareLeftFootCheckbox.IsEnabled = false;
                    CompareRightFootCheckbox.IsEnabled = false;
                    CompareMaxFrameCheckBox.IsEnabled = false;
                    CompareAvgFrameCheckBox.IsEnabled = false;
                    CompareReferenceMarkerCheckBox.IsEnabled = false;
                    CompareReferenceMarkerTextCheckBox.IsEnabled = false;
                }

                // Runs last, once PDFSettings and its personal-info list are settled.
                InitPersonalInfoOptionsForReport();
                // Reached only when no step above threw.
                result = true;
            }
            catch (Exception exc)
            {
                // The exception is logged and not rethrown; the caller only sees the false result.
                await Logger.LogExceptionAsync(" Loading PDFOptions dialog failed!", exc);
            }
            return result;
        }

        /// <summary>
        /// An async void event handler has no task for the caller to observe, so the try/catch here
        /// is the only place its exceptions are handled.
        /// </summary>
        private async void ContentDialog_LoadedAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                // Culture and DataContext are applied again on each load, not only once in the
                // constructor.
                SetCurrentUICulture();
                this.DataContext = this;
                // These notifications make the bindings read the preview and report-availability
                // properties again now that the control is loaded.
                NotifyPropertyChanged("CanGeneratePdfReport");
                NotifyPropertyChanged("PdfPreviewHeadlineImageA");
                NotifyPropertyChanged("PdfPreviewHeadlineImageAWidth");
                NotifyPropertyChanged("PdfPreviewHeadlineImageB");
                NotifyPropertyChanged("PdfPreviewHeadlineImageBWidth");
                NotifyPropertyChanged("PdfPreviewExampleFoto");
                NotifyPropertyChanged("PdfPreviewExampleFotoHeight");
                NotifyPropertyChanged("PdfPreviewTalmevioFooterImage");
                NotifyPropertyChanged("PdfPreviewTalmevioFooterImageWidth");
                // High-quality scaling is set on the three preview image brushes so their scaled
                // images render at that quality.
                RenderOptions.SetBitmapScalingMode(PdfPreviewExampleFotoImageBrush, BitmapScalingMode.HighQuality);
                RenderOptions.SetBitmapScalingMode(PdfPreviewHeadlineImageAImageBrush, BitmapScalingMode.HighQuality);
                RenderOptions.SetBitmapScalingMode(PdfPreviewHeadlineImageBImageBrush, BitmapScalingMode.HighQuality);
                NotifyPropertyChanged("PersonalInfosOptionsForReport");
                // Called again here after the control has loaded, in addition to the call in
                // InitializePluginGui.
                UpdateHeaderHandlerDisplayElements();
            }
            catch (Exception exc)
            {
                // Logged only; the dialog stays open in whatever state the steps above reached.
                await Logger.LogExceptionAsync("ContentDialog_LoadedAsync(...) failed unexpected!", exc);
            }
        }

        /// <summary>
        /// enables or disables the butterfly feature
        /// </summary>
        /// <param name="isButterflyFeatureEnabled"></param>
        public void SetButterflyFeature(bool isButterflyFeatureEnabled)
        {
            // Only stores the flag; it affects InitializePluginGui and
            // AnalyseDataAllCheckBox_Checked when they run next, so it must be set before
            // initialization to change the butterfly checkbox state.
            m_bButterflyFeatureEnabled = isButterflyFeatureEnabled;
        }

        #endregion Initialization

        #region PDF_Usefull_Functions

        /// <summary>
        /// Set the pdf option page
        /// </summary>
        /// <param name="dialogResult"></param>
        /// <returns></returns>
        private async Task<bool> OptionSelectionFinished(PdfOptionsDialogResult dialogResult)
        {
            // Runs before the save below, so the settings that get stored hold the user's earlier
            // values rather than the false values forced while the analysis features were
            // disabled.
            if (m_bAnalyzeFeaturesDisabled)
            {
                PDFSettings.LiveMarkerFramesCheckBoxIsChecked = m_bTmpOldStateLMFrames;
                PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked = m_bTmpOldStateAMFrames;
                PDFSettings.MaxFrameCheckBoxIsChecked = m_bTmpOldStateMaxFrame;
                PDFSettings.AvgFrameCheckBoxIsChecked = m_bTmpOldStateAvgFrame;
                PDFSettings.DiffFrameCheckBoxIsChecked = m_bTmpOldStateDiffFrame;
                PDFSettings.MasspointCheckBoxIsChecked = m_bTmpOldStateMasspoints;
                PDFSettings.ButterflyCheckBoxIsChecked = m_bTmpOldStateButterfly;
                PDFSettings.ReferenceMarkerCheckBoxIsChecked = m_bTmpOldStateReferenceMarkerCheckBoxIsChecked;
                PDFSettings.ReferenceMarkerTextCheckBoxIsChecked = m_bTmpOldStateReferenceMarkerTextCheckBoxIsChecked;
            }

            // Same restore for comparison options, done only when they were forced off during
            // initialization.
            if (m_bComparisionFeaturesDisabled)
            {
                PDFSettings.CompareLeftFootCheckboxIsChecked = m_bTmpOldStateCompareLeftFootCheckboxIsChecked;
                PDFSettings.CompareRightFootCheckboxIsChecked = m_bTmpOldStateCompareRightFootCheckboxIsChecked;
                PDFSettings.CompareMaxFrameCheckBoxIsChecked = m_bTmpOldStateCompareMaxFrameCheckBoxIsChecked;
                PDFSettings.CompareAvgFrameCheckBoxIsChecked = m_bTmpOldStateCompareAvgFrameCheckBoxIsChecked;
                PDFSettings.CompareReferenceMarkerCheckBoxIsChecked = m_bTmpOldStateCompareReferenceMarkerCheckBoxIsChecked;
                PDFSettings.CompareReferenceMarkerTextCheckBoxIsChecked = m_bTmpOldStateCompareReferenceMarkerTextCheckBoxIsChecked;
            }

            // Each header item is copied only when present; a null item leaves its earlier image
            // file and signature in PDFSettings.
            if (PdfHeaderItemA != null)
            {
                PDFSettings.PdfHeaderItemAImageFile = PdfHeaderItemA.ImageFilename;
                PDFSettings.PdfHeaderItemASignature = PdfHeaderItemA.SignatureText;
            }
            if (PdfHeaderItemB != null)
            {
                PDFSettings.PdfHeaderItemBImageFile = PdfHeaderItemB.ImageFilename;
                PDFSettings.PdfHeaderItemBSignature = PdfHeaderItemB.SignatureText;
            }
            // Both PDFSettings and the application settings are saved before any report work, so
            // the options persist even if generation fails.
            await SavePDFSettings();
            Properties.Settings.Default.Save();

            // Failure by default; it stays the result for Cancel, for unlisted dialog results and
            // when an exception is thrown.
            PluginFinishedResult pluginFinishResult = new PluginFinishedResult(false, "");
            try
            {
                switch (dialogResult)
                {
                    case PdfOptionsDialogResult.Cancel:
                        {
                            pluginFinishResult = new PluginFinishedResult(false, "");
                            break;
                        }

                    // These three results share one path; dialogResult is passed on so
                    // GeneratePdfReport can tell them apart.
                    case PdfOptionsDialogResult.Create:
                    case PdfOptionsDialogResult.Send:
                    case PdfOptionsDialogResult.Store:
                        {
                            // The HTML content must be written successfully before the report is
                            // generated from it.
                            var contentWriteSucceded = await SetHtmlContent();
                            if (!contentWriteSucceded)
                            {
                                new ErrorMessageDialog(GetPluginStringResource("PDFCreationFailedDialogText"), GetPluginStringResource("PDFCreationFailedDialogTitle")).Show(false);
                                // Returning here still runs the finally block, so PluginFinished
                                // is raised with the default false result.
                                return false;
                            }

                            var fileWriteSucceeded = await GeneratePdfReport(dialogResult);
                            // The outcome of GeneratePdfReport becomes both the event payload and
                            // this method's return value.
                            pluginFinishResult = new PluginFinishedResult(fileWriteSucceeded, "");
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception exc)
            {
                // Logged synchronously inside the catch, followed by the same error dialog the
                // content-write failure path shows.
                Logger.LogException("Generating PDF report failed!", exc);
                new ErrorMessageDialog(GetPluginStringResource("PDFCreationFailedDialogText"), GetPluginStringResource("PDFCreationFailedDialogTitle")).Show(false);
            }
            finally
            {
                // Runs on every exit (success, cancel, early return and exception), so the host
                // always learns that the plugin finished and the wait screen is told to hide.
                PluginFinished?.Invoke(this, pluginFinishResult);
                PluginHideWaitScreen?.Invoke(this, false);
            }

            // True only on the Create, Send or Store path when GeneratePdfReport reported success.
            return pluginFinishResult.SuccessResult;
        }

        /// <summary>
        /// Read-only access to the settings built in the constructor; there is no setter.
        /// </summary>
        public BuildSpecificSettings BuildSettings
        {
            get
            {
                return m_BuildSettings;
            }
        }

        #endregion PDF_Usefull_Functions

        #region ToggleButtons

        #region PersonalData

        /// <summary>
        /// Sets just the health-insurance and personal-remarks flags, then relabels the box so it
        /// offers the opposite action.
        /// </summary>
        private void PersonalDataAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            bool val = true;
            PDFSettings.HealthInsuranceCheckBoxIsChecked = val;
            PDFSettings.PersonalDataRemarksIsChecked = val;
            PersonalDataAllCheckBox.Content = Properties.PDFOptionsScreen.NoneCheckBox_Content;
        }

        private void PersonalDataAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // m_bReCheckPersonalDataSubCheckbox tells a programmatic uncheck apart from a user
            // one; only an uncheck of the all box itself with the guard clear clears the flags.
            if (sender.Equals(PersonalDataAllCheckBox) && !m_bReCheckPersonalDataSubCheckbox)
            {
                bool val = false;
                PDFSettings.HealthInsuranceCheckBoxIsChecked = val;
                PDFSettings.PersonalDataRemarksIsChecked = val;
                PersonalDataAllCheckBox.Content = Properties.PDFOptionsScreen.AllCheckBox_Content;
            }
            else if (PersonalDataAllCheckBox.IsChecked == true)
            {
                // When raised for another sender while the all box is still checked, the guard is
                // set first; unchecking the all box then re-enters this handler, both branches are
                // skipped, and only the all box changes while the other flags stay as they are.
                m_bReCheckPersonalDataSubCheckbox = true;
                PersonalDataAllCheckBox.IsChecked = false;
                PersonalDataAllCheckBox.Content = Properties.PDFOptionsScreen.AllCheckBox_Content;
                // The guard is reset so the next user uncheck of the all box clears the flags
                // again.
                m_bReCheckPersonalDataSubCheckbox = false;
            }
        }
        #endregion PersonalData

        #region AnalyseData

        /// <summary>
        /// Switches all analysis and remark flags on in one step, eleven in every case plus the
        /// butterfly flag.
        /// </summary>
        private void AnalyseDataAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            bool val = true;
            PDFSettings.LiveMarkerFramesCheckBoxIsChecked = val;
            PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked = val;
            PDFSettings.ReferenceMarkerCheckBoxIsChecked = val;
            PDFSettings.ReferenceMarkerTextCheckBoxIsChecked = val;
            PDFSettings.ActualFrameCheckBoxIsChecked = val;
            PDFSettings.MaxFrameCheckBoxIsChecked = val;
            PDFSettings.AvgFrameCheckBoxIsChecked = val;
            PDFSettings.DiffFrameCheckBoxIsChecked = val;
            PDFSettings.MasspointCheckBoxIsChecked = val;
            // The butterfly flag is touched only while the feature is enabled, so this handler
            // does not switch on a feature that SetButterflyFeature turned off.
            if (m_bButterflyFeatureEnabled)
            {
                PDFSettings.ButterflyCheckBoxIsChecked = val;
            }
            PDFSettings.AnalyseRemarksIsChecked = val;
            PDFSettings.DiagnosisRemarkIsChecked = val;
            // After everything is switched on, the box is relabelled to offer the "none" action.
            AnalyseDataAllCheckBox.Content = Properties.PDFOptionsScreen.NoneCheckBox_Content;
        }
        #endregion AnalyseData
        #endregion ToggleButtons
    }
}
