/*
 * Provides a WPF plugin screen that the host discovers through MEF exports and that turns a
 * recorded pressure measurement into a PDF export. The host fills its properties and subscribes
 * its rendering and statistics events; dialog buttons then go through OptionSelectionFinished.
 * That method calls SetHtmlContent to push variables, base64 images and page dictionaries into an
 * embedded HTML page via InvokeScript, then GeneratePdfReport, which has the page build the PDF
 * and writes, opens or mails it. InitializePlugin must run before OnStartPlugin, which loads the
 * page. Language and checkbox choices persist in application settings.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Extensions;
using VisuPressPlugins;

namespace VPP_CamExport
{
    [System.ComponentModel.Composition.Export(typeof(IVisuPressPlugin))]
    [System.ComponentModel.Composition.Export(typeof(IGeneralStatisticDataPlugin))]
    [System.ComponentModel.Composition.Export(typeof(IDataVisualization2Plugin))]
    [System.ComponentModel.Composition.Export(typeof(IVisuPressPluginMenuIntegration))]
    [System.ComponentModel.Composition.Export(typeof(IScreenPlugin))]
    [System.ComponentModel.Composition.Export(typeof(IRecordDataOperationPlugin))]
    [System.ComponentModel.Composition.Export(typeof(IMasterDataOperationPlugin))]
    public partial class CamExportScreen : UserControl,
                                           VisuPressPlugins.IVisuPressPlugin,
                                           VisuPressPlugins.IGeneralStatisticDataPlugin,
                                           VisuPressPlugins.IRecordDataOperationPlugin,
                                           VisuPressPlugins.IMasterDataOperationPlugin,
                                           VisuPressPlugins.IDataVisualization2Plugin,
                                           VisuPressPlugins.IVisuPressPluginMenuIntegration,
                                           VisuPressPlugins.IScreenPlugin,
                                           System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Signature for a handler that receives the option the user picked in the PDF options
        /// dialog.
        /// </summary>
        public delegate void NotifyHumanPDFOptionsDialogClosed(PdfOptionsDialogResult dialogResult);

        /// <summary>
        /// GetCallingAssembly looks one stack frame up from the constructor, so this holds the name
        /// of the assembly whose code created the instance, not necessarily the plugin's own
        /// assembly.
        /// </summary>
        protected readonly string AssemblyName = Assembly.GetCallingAssembly().GetName().Name;

        /// <summary>
        /// Translation resource manager, created lazily by InitResourceManager; SetCurrentUICulture
        /// sets it to null so that the next InitResourceManager call rebuilds it.
        /// </summary>
        protected System.Resources.ResourceManager m_RM;

        /// <summary>
        /// Culture names whose string tables were already merged into the application resources, so
        /// each language is merged only once per instance.
        /// </summary>
        private List<string> m_lstAddedTranslationDictionaries = new List<string>();
        /// <summary>
        /// Snapshot of the configured culture taken at construction; the CurrentSelectedLanguage
        /// property reads the setting afresh on every access instead of using this field.
        /// </summary>
        public CultureInfo m_CurrentSelectedLanguage = new CultureInfo(Properties.Settings.Default.CurrentLanguage);

        /// <summary>
        /// Backing field for IsPluginInitialized; set by InitializePlugin depending on whether host
        /// version info was supplied.
        /// </summary>
        private bool m_bIsPluginInitialized = false;
        /// <summary>
        /// Backing field for IsPluginStarted; set from the result of InitializePluginGui in
        /// OnStartPlugin.
        /// </summary>
        private bool m_bIsPluginStarted = false;

        /// <summary>
        /// Host version info handed over in InitializePlugin; when null the plugin counts as not
        /// initialized and the version text in the report is empty.
        /// </summary>
        FileVersionInfo m_VPVersionInfo = null;
        private MasterDataComponents.HumanPatientData m_CurrentMasterData = null;
        /// <summary>
        /// Backing field for CurrentRecordData, whose setter also refreshes every checkbox binding
        /// that depends on the record.
        /// </summary>
        private MeasuringComponents.Pressure.MatrixSensor.MatrixSensorDataRecordBase m_CurrentRecordData = null;
        /// <summary>
        /// Sensor type per visualization index, filled in ContentDialog_LoadedAsync; SetHtmlContent
        /// and GetSensorSizeText index it up to VisualizationCount, so it must be filled with at
        /// least that many entries before an export runs.
        /// </summary>
        private VisuPress.CoreTypes.VisuPressSensorType[] VisuPressSensorTypes { get; set; }

        /// <summary>
        /// Number of sensors reported by the host; it sizes the per-sensor value array built by
        /// GetValuesFromFrameStatistics.
        /// </summary>
        private int m_nSensorCount = 0;
        /// <summary>
        /// Number of visualizations reported by the host; it bounds every per-sensor loop in the
        /// export.
        /// </summary>
        private int m_nVisCount = 0;

        /// <summary>
        /// Pressure unit text per horizontal position, supplied by the host and read both for the
        /// scale label and for each page's value units.
        /// </summary>
        private string[] m_arrPressureUnitsText = null;
        /// <summary>
        /// Optional host colors; index 0 overrides the left table color and index 1 the right one.
        /// </summary>
        private Color[] m_arrDataVisualizationColor = null;
        /// <summary>
        /// Lower bound of the color scale, printed on the report next to the scale image.
        /// </summary>
        private float m_fltScaleMinimum = 0.0f;
        /// <summary>
        /// Upper bound of the color scale, printed on the report next to the scale image.
        /// </summary>
        private float m_fltScaleMaximum = 0.0f;

        /// <summary>
        /// Passed on to the host's statistic calculation in SetHtmlContent.
        /// </summary>
        private bool m_bIsTaraSelected = false;
        private bool m_bIsScpSelected = false;
        private bool m_bIsCopSelected = false;
        /// <summary>
        /// Starts at -1 until the host selects a frame; SetHtmlContent uses it to look up the time
        /// offset of the shown frame.
        /// </summary>
        private int m_CurrentFrameIndex = -1;
        /// <summary>
        /// Decides which statistic the report shows; SetHtmlContent handles SelectionArea, Maximum,
        /// Average and Difference and aborts the export for any other value.
        /// </summary>
        StatisticFrameType m_CurrentShownVisualization = StatisticFrameType.SelectionArea;

        Helpers.BuildVariants.BuildSpecificSettings m_BuildSettings = null;
        /// <summary>
        /// Defaults to PDF; ContentDialog_LoadedAsync replaces it with the persisted choice through
        /// the combo box.
        /// </summary>
        eCamType m_SelectedCamType = eCamType.PDF;

        public CamExportScreen()
        {
            // load resource assemblies from vp main folder ('install' and 'install/plugin' dir)
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Removing the handler before adding it keeps a single subscription even when several
            // instances are created, because delegates to the same static method compare equal.
            currentDomain.AssemblyResolve -= LoadFromMainAppFolderResolveEventHandler;
            currentDomain.AssemblyResolve += LoadFromMainAppFolderResolveEventHandler;

            // Build-variant settings are read from a JSON file relative to the plugin's settings;
            // BuildSettings exposes them afterwards.
            m_BuildSettings = new Helpers.BuildVariants.BuildSpecificSettings(Properties.Settings.Default,
                                                                              "VisuPressResX/RENNEVIA Build/BuildVariantSettings.json");

            // first set culture BEFORE InitializeComponent() is called
            // so we don't have to translate controls individually later on
            SetCurrentUICulture();
            // This call is required by the designer.
            InitializeComponent();

            // add style dictionary to resources
            BuildVariant.AddResourceDictionaryToFrameworkElementResources(this, "VisuPressStyleDictionary.xaml");

            // Add any initialization after the InitializeComponent() call.
            DataContext = this;

            // Turns on the browser's silent mode so that script errors inside the export page do
            // not pop up dialogs.
            HideScriptErrors(ExportWebView, true);
        }

#region 'helper api'

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no argument is given; most
        /// callers here pass the property name explicitly because they notify dependent properties
        /// too.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reaches the private COM browser object inside the WPF WebBrowser through reflection and
        /// sets its Silent property. If the private field does not exist the call does nothing; if
        /// the COM object is not created yet the call is repeated once the control has loaded.
        /// </summary>
        public void HideScriptErrors(WebBrowser wb, bool hide)
        {
            var fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2",
                                                              BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null) return;
            var objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null)
            {
                // The COM browser object only exists after the control is loaded, so the same call
                // is queued on the Loaded event and retried then.
                wb.Loaded += (o, s) => HideScriptErrors(wb, hide); //In case we are to early
                return;
            }
            // Late-bound property set on the COM object, since the WebBrowser control exposes no
            // managed property for silent mode.
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide });
        }

        /// <summary>
        /// Builds the translation resource manager once and merges the string table for the
        /// selected language into the application resources, so XAML lookups by key find the
        /// translated texts. A culture already in m_lstAddedTranslationDictionaries is not merged
        /// again.
        /// </summary>
        protected virtual void InitResourceManager()
        {
            if (m_RM == null)
            {
                //Look for the representative satellite assembly
                String shortName = "CamExportScreen";
                String ns = this.GetType().Namespace;
                String asmName = this.GetType().Assembly.FullName;
                // Prefers the generated resource class for the screen; if that type cannot be
                // found the manager is created from a manifest base name in this assembly instead.
                Type t = Type.GetType(ns + ".Properties." + shortName + "," + asmName);
                if (t == null)
                {
                    m_RM = new ResourceManager("VPP_CamExport.VisuPressResX.RENNEVIA_Build." + shortName, this.GetType().Assembly);
                }
                else
                {
                    m_RM = new ResourceManager(t);
                }

                // Created up front but added to the application resources only when the current
                // language has not been merged before.
                ResourceDictionary dict = new ResourceDictionary();
                if (!m_lstAddedTranslationDictionaries.Exists(it => it == CurrentSelectedLanguage.Name))
                {
                    // With tryParents set, a missing specific culture table falls back to its
                    // parent and finally to the neutral resources, so a regional culture name
                    // still gets texts.
                    foreach (System.Collections.DictionaryEntry entry in m_RM.GetResourceSet(CurrentSelectedLanguage, true, true))
                    {
                        string key = entry.Key as string;
                        // Entries with non-string keys or values, such as images, are skipped
                        // because only texts are merged.
                        if (key != null)
                        {
                            string value = entry.Value as string;
                            if (value != null)
                            {
                                dict.Add(key, value);
                            }
                        }
                    }
                    // Records the culture before merging so that a later call for the same
                    // language skips the merge.
                    m_lstAddedTranslationDictionaries.Add(CurrentSelectedLanguage.Name);
                    // WPF searches merged dictionaries from the last added to the first, so for
                    // duplicate keys the most recently merged language wins.
                    Application.Current.Resources.MergedDictionaries.Add(dict);
                }
            }
        }

        /// <summary>
        /// Reads through the generated resource class without passing a culture, so the text comes
        /// from the current thread's UI culture set in SetCurrentUICulture.
        /// </summary>
        public static string GetPluginStringResource(string resId)
        {
            return Properties.CamExportScreen.ResourceManager.GetString(resId);
        }

        /// <summary>
        /// Splits a comma-separated resource text into a list without trimming, so "start,
        /// registration" yields "start" and " registration" with its leading space. An empty
        /// resource text logs an error and returns an empty list.
        /// </summary>
        public static List<string> GetPluginStringListResource(string resId)
        {
            List<string> lstRes = new List<string>();
            // res example: "start, registration, selection, measure, export, stats"
            string strRes = GetPluginStringResource(resId);
            if (strRes.Length == 0)
            {
                VisuPress.Logging.Logger.LogError("Maybe there is no specific resource? ");
                return lstRes;
            }
            lstRes = strRes.Split(',').ToList();
            return lstRes;
        }

        /// <summary>
        /// Returns the item at listIdx of a comma-separated resource text, or "-" when the index is
        /// out of range or the lookup throws. For "x,y,z", index 1 gives "y" and index 3 gives "-".
        /// </summary>
        private static string GetPluginStringRessourceListValue(int listIdx, string ressourceId)
        {
            string text = GetPluginStringResource(ressourceId);
            String ressourcevalue = "-";
            // Any exception, such as calling Split on a null text, is swallowed so the caller
            // still gets the "-" placeholder.
            try
            {
                List<string> values = text.Split(',').ToList();

                if (listIdx >= 0 && listIdx < values.Count)
                {
                    ressourcevalue = values[listIdx];
                }
            }
            catch (Exception)
            {

            }

            return ressourcevalue;
        }

        /// <summary>
        /// Parses a resource text of comma-separated key:value pairs into a dictionary. Items that
        /// do not split into exactly two parts on ':' are skipped, so "a:1,b:2,c" gives {a:"1",
        /// b:"2"}; a repeated key makes Add throw.
        /// </summary>
        public static Dictionary<string, string> GetPluginStringStringDictResource(string resId)
        {
            Dictionary<string, string> lstRes = new Dictionary<string, string>();
            // res example: "start, registration, selection, measure, export, stats"
            string strRes = GetPluginStringResource(resId);
            if (strRes.Length == 0)
            {
                VisuPress.Logging.Logger.LogError("Maybe there is no specific resource? ");
                return lstRes;
            }

            List<string> resList = strRes.Split(',').ToList();
            foreach (string resListItem in resList)
            {
                List<string> dictPair = new List<string>();
                dictPair = resListItem.Split(':').ToList();
                if (dictPair.Count == 2)
                {
                    lstRes.Add(dictPair[0], dictPair[1]);
                }
            }

            return lstRes;
        }

        /// <summary>
        /// Same parsing as the string variant, but each value goes through Convert.ToInt32, which
        /// accepts surrounding spaces ("left: 0") but throws FormatException for non-numeric values
        /// and lets that exception reach the caller.
        /// </summary>
        public static Dictionary<string, int> GetPluginStringIntDictResource(string resId)
        {
            Dictionary<string, int> lstRes = new Dictionary<string, int>();
            // res example: "start, registration, selection, measure, export, stats"
            string strRes = GetPluginStringResource(resId);
            if (strRes.Length == 0)
            {
                VisuPress.Logging.Logger.LogError("Maybe there is no specific resource? ");
                return lstRes;
            }

            List<string> resList = strRes.Split(',').ToList();
            foreach (string resListItem in resList)
            {
                List<string> dictPair = new List<string>();
                dictPair = resListItem.Split(':').ToList();
                if (dictPair.Count == 2)
                {
                    lstRes.Add(dictPair[0], Convert.ToInt32(dictPair[1]));
                }
            }

            return lstRes;
        }


        /// <summary>
        /// Reverse lookup that returns the key of the first pair whose number equals key, or an
        /// empty string when nothing matches. For "left:0,right:1" and key 1 the result is "right".
        /// </summary>
        public static string GetPluginStringIntDictResourceValue(int key, string strResourceDictId)
        {
            string str = GetPluginStringResource(strResourceDictId);

            if (str.Length == 0)
            {
                return "";
            }

            List<string> resList = str.Split(',').ToList();
            foreach (string resListItem in resList)
            {
                List<string> dictPair = new List<string>();
                dictPair = resListItem.Split(':').ToList();
                if (dictPair.Count == 2)
                {
                    if (Convert.ToInt32(dictPair[1]) == key)
                    {
                        return dictPair[0];
                    }
                }
            }

            return "";
        }
#endregion
        /// <summary>
        /// Fills the export page with everything the PDF needs: date, version, footer logo, color
        /// scale, master data, checkbox states, statistics and one page per defined sensor. It
        /// returns false when the shown visualization type is not handled or when any step throws,
        /// and it requires the page to be loaded and the host's image and statistic events to be
        /// subscribed.
        /// </summary>
        private async Task<bool> SetHtmlContent()
        {
            try
            {
                // Awaits the host's wait-screen event directly, so it needs a subscriber; without
                // one the resulting exception lands in the catch and the method returns false.
                await PluginShowWaitScreen(this, GetPluginStringResource("WaitScreenMsg_ProvidingReport"), 0);

                string logoBase64 = "";
                Size logoSize = new Size(40, 20);

                string heatmapBase64 = "";
                ArrayHelper.CreateAndInitArray(VisualizationCount, String.Empty);

                for (int c = 0; c < VisualizationCount; ++c)
                {
                    // Publishes one variable per visualization, named SensorType_0, SensorType_1
                    // and so on.
                    SetDynJsVariable("SensorType_" + c + "", VisuPressSensorTypes[c]);
                }

                // Format "d" is the short date pattern of the current culture.
                string currentTimeStampString = DateTime.Now.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
                SetInnerHtmlById("datum", "Erstellt am " + currentTimeStampString);

                string appVersionString = "VisuPress v" + GetVisuPressVersionFromExecutingAssembly();
                ExportWebView.InvokeScript("eval", new object[] {
                    "setVisuPressVersion('" + appVersionString + "')" });

                String compression = Convert.ToString(2);
                ExportWebView.InvokeScript("eval", new object[] {
                    "setImageCompression('" + compression + "')" });

                // The logo comes from the application resources and is rotated counter-clockwise
                // before encoding; the footer size is taken after rotation, so a 200 by 100 logo
                // is reported as 100 by 200.
                var logoImageSrc = (BitmapSource)Helpers.ImageUtil.GetImageSourceFromResource("logoA.png");
                BitmapSource rotatedLogoImageSrc = RotateBitmapSourceBy90Degrees(ref logoImageSrc, false);
                logoSize.Width = rotatedLogoImageSrc.Width;
                logoSize.Height = rotatedLogoImageSrc.Height;
                logoBase64 = Helpers.ImageUtil.GetBase64FromImage(rotatedLogoImageSrc);
                ExportWebView.InvokeScript("eval", new object[] {
                    "setFooterImage('" + logoBase64 + "'," + (Int32)logoSize.Width + "," + (Int32)logoSize.Height + ",'"
                             + compression + "')" });

                // The scale image is requested from the host at 800 by 120 and rotated
                // counter-clockwise, so the page receives it upright as 120 by 800.
                BitmapSource heatmapImage = await GetVisualizationScaleImage(this, 800, 120, 4);
                heatmapBase64 = Helpers.ImageUtil.GetBase64FromImage(RotateBitmapSourceBy90Degrees(ref heatmapImage, false));
                ExportWebView.InvokeScript("eval", new object[] {
                    "setHeatmapImage('" + heatmapBase64 + "')" });

                // F2 uses the current culture's decimal separator, so a minimum of 12.5 becomes
                // "12.50 N/cm²" and, in cultures with a decimal comma, "12,50 N/cm²".
                string strMinMap = string.Format("{0:F2}", ScaleMinimum) + " N/cm²";
                string strMaxMap = string.Format("{0:F2}", ScaleMaximum) + " N/cm²";
                ExportWebView.InvokeScript("eval", new object[] {
                    "SetScaleValues('" + strMinMap + "','" + strMaxMap + "')" });

                // Border images are returned per horizontal position and indexed by that position
                // further down.
                BitmapSource[] borderImageSrc = await GetVisualizationBorderImage(this);

                // Account number and master data text are published only when master data is
                // present; the page keeps its previous values otherwise.
                if (CurrentMasterData != null)
                {
                    SetDynJsVariable("AccountNumber", CurrentMasterData.AccountNumber);
                    SetDynJsVariable("PrivateMasterData", CurrentMasterData.MasterDataFullDisplayString);
                }
                SetDynJsVariable("IsUsePrivateMasterDataCheckboxChecked", IsUsePrivateMasterDataCheckboxChecked);

                SetDynJsVariable("IsLeftSensorCheckboxChecked", IsLeftSensorCheckboxChecked);
                SetDynJsVariable("IsRightSensorCheckboxChecked", IsRightSensorCheckboxChecked);

                // get statistic data
                bool bIsCurrentSelectedFrameShown = false;
                string statisticFrameTypeText = "";

                FrameStatistic[] frameStatistics = null;
                // Each handled type asks the host for its statistic frames and a matching caption;
                // only SelectionArea marks the shown frame as the currently selected one.
                if (CurrentShownVisualization == StatisticFrameType.SelectionArea)
                {
                    frameStatistics = await GetStatisticFrames(this, StatisticFrameType.SelectionArea, IsTaraSelected);

                    bIsCurrentSelectedFrameShown = true;
                    statisticFrameTypeText = GetPluginStringResource("CurrentSelectedText");
                }
                else if (CurrentShownVisualization == StatisticFrameType.Maximum)
                {
                    frameStatistics = await GetStatisticFrames(this, StatisticFrameType.Maximum, IsTaraSelected);

                    bIsCurrentSelectedFrameShown = false;
                    statisticFrameTypeText = GetPluginStringResource("MaxPressureText");
                }
                else if (CurrentShownVisualization == StatisticFrameType.Average)
                {
                    frameStatistics = await GetStatisticFrames(this, StatisticFrameType.Average, IsTaraSelected);

                    bIsCurrentSelectedFrameShown = false;
                    statisticFrameTypeText = GetPluginStringResource("AveragePressureText");
                }
                else if (CurrentShownVisualization == StatisticFrameType.Difference)
                {
                    frameStatistics = await GetStatisticFrames(this, StatisticFrameType.Difference, IsTaraSelected);

                    bIsCurrentSelectedFrameShown = false;
                    statisticFrameTypeText = GetPluginStringResource("DifferencePressureText");
                }
                else
                {
                    // Any other visualization type ends the export here; the finally block still
                    // hides the wait screen.
                    return false;
                }

                SetDynJsVariable("IsCurrentSelectedFrameShown", bIsCurrentSelectedFrameShown);
                SetDynJsVariable("StatisticFrameTypeText", statisticFrameTypeText);

                // The host renders the visualization images from plain value arrays extracted from
                // the statistics.
                BitmapSource[] visualizationImages = await GetVisualizationImages(this,
                                                                                  GetValuesFromFrameStatistics(ref frameStatistics),
                                                                                  false);

                // determine page count
                int visCount = 0;
                // The page count equals the number of checked sensor checkboxes, so with both
                // sides checked the page receives 2.
                if (IsLeftSensorCheckboxChecked)
                    visCount++;
                if (IsRightSensorCheckboxChecked)
                    visCount++;
                SetDynJsVariable("PageCount", visCount);

                // -COMMON-
                string recordFrameTime = null;
                string pageText = GetPluginStringResource("PageText");
                string recordDateTimeText = GetPluginStringResource("RecordDateTimeText");
                string recordPositionText = GetPluginStringResource("RecordPositionText");
                SetDynJsVariable("PageText", pageText);
                SetDynJsVariable("RecordDateTimeText", recordDateTimeText);
                SetDynJsVariable("RecordPositionText", recordPositionText);

                // Page size, timestamps and sensor pages are sent only when the record carries
                // device set information.
                if (CurrentRecordData != null &&
                    CurrentRecordData.DeviceSetInfo != null)
                {
                    string recordTimeStamp = CurrentRecordData.TimeStamp.AsLocalTime().AsTimestampString();
                    // Starts at a4 and is switched to a3 by any sensor whose variant lies in one
                    // of the ranges below; no later sensor resets it, so a single match makes the
                    // whole report a3.
                    string pageSize = "a4";

                    for (int c = 0; c < VisualizationCount; ++c)
                    {
                        // GetSensorVariant returns 0 for undefined sensors or failed lookups,
                        // which skips the range checks.
                        ushort sensorVariant = GetSensorVariant(c);

                        //###--> Filter out unsupported page size -> set to 'A3'
                        if (sensorVariant != 0)
                        {
                            if (sensorVariant >= 47 && sensorVariant <= 56)
                            {
                                pageSize = "a3";
                            }
                            else if (sensorVariant >= 247 && sensorVariant <= 255)
                            {
                                pageSize = "a3";
                            }
                            else if (sensorVariant >= 1047 && sensorVariant <= 1056)
                            {
                                pageSize = "a3";
                            }
                            else if (sensorVariant >= 1247 && sensorVariant <= 1255)
                            {
                                pageSize = "a3";
                            }
                            else if (sensorVariant >= 2047 && sensorVariant <= 2056)
                            {
                                pageSize = "a3";
                            }
                            else if (sensorVariant >= 2247 && sensorVariant <= 2255)
                            {
                                pageSize = "a3";
                            }
                        }
                        //###<-- Filter out unsupported page size -> set to 'A3'

                        string pageHeadlineText = GetSensorTypeText(c) + " " + GetSensorSizeText(c);
                        string pageSerialNumber = GetSensorSerialNumberText(c);

                        // Sensors without defined data get no page.
                        if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(c))
                        {
                            // The frame time is computed once, from the first defined sensor:
                            // record start time plus that sensor's time offset for
                            // CurrentFrameIndex.
                            if (recordFrameTime == null)
                            {
                                TimeSpan timeStamp = CurrentRecordData.GetTimeKeyByFrameIndex(c, CurrentFrameIndex);
                                recordFrameTime = (CurrentRecordData.TimeStamp + timeStamp).AsLocalTime().AsExactTimestampString();
                            }

                            // The horizontal position chooses the side letter, the serial number
                            // variable and the array slot used for statistics and images.
                            HorizontalPosition horPosition = CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(c);
                            if (horPosition == HorizontalPosition.Left)
                            {
                                // Left-side headlines get the first letter of the localized "left"
                                // text, except for sensors of type RS100; right-side headlines
                                // always get their letter.
                                if (VisuPressSensorTypes[c] != VisuPress.CoreTypes.VisuPressSensorType.RS100)
                                {
                                    pageHeadlineText += " " + GetPluginStringResource("LeftText").Substring(0, 1);
                                }
                                SetDynJsVariable("SerialNumberSensorLeft", pageSerialNumber);
                            }
                            else if (horPosition == HorizontalPosition.Right)
                            {
                                pageHeadlineText += " " + GetPluginStringResource("RightText").Substring(0, 1);
                                SetDynJsVariable("SerialNumberSensorRight", pageSerialNumber);
                            }

                            // Statistics, visualization images and border images are taken by
                            // horizontal position, not by loop index, so the host arrays must be
                            // ordered by position.
                            SetVisualizationImage(c, pageHeadlineText,
                                                  ref frameStatistics[(int)horPosition],
                                                  ref visualizationImages[(int)horPosition],
                                                  ref borderImageSrc[(int)horPosition]);
                        }
                    }

                    SetDynJsVariable("PageSize", pageSize);

                    SetDynJsVariable("RecordTimeStamp", recordTimeStamp);
                    SetDynJsVariable("RecordFrameTime", recordFrameTime);
                }

            }
            catch (Exception ex)
            {
                // Every exception inside the build is logged and reported to the caller as false.
                await VisuPress.Logging.Logger.LogExceptionAsync("SetHtmlContent() failed!", ex);
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early return for an unhandled
                // visualization type.
                PluginHideWaitScreen?.Invoke(this, false);
            }

            return true;

        }

        /// <summary>
        /// Passes a named value to the page function SetDynamicVariableFromExternal. Strings are
        /// wrapped in single quotes before the call; other values are handed to InvokeScript
        /// unchanged. The value must not be null, since GetType is called on it.
        /// </summary>
        private bool SetDynJsVariable(string variableName, object variableValue)
        {
            object jsValue = variableValue;
            if (variableValue.GetType() == typeof(String))
            {
                jsValue = "'" + variableValue.ToString() + "'";
            }
            else if (variableValue.GetType() == typeof(Array))
            {
                jsValue = "'" + variableValue.ToString() + "'";
            }

            this.ExportWebView.InvokeScript("SetDynamicVariableFromExternal", new object[] { variableName, jsValue });

            return true;
        }

        /// <summary>
        /// Calls a page function named "Set" plus the variable name with the value's text, so true
        /// arrives as "True".
        /// </summary>
        private bool SetBoolVariable(string boolVariableName, bool boolVariableValue)
        {
            this.ExportWebView.InvokeScript("Set" + boolVariableName, new object[] { boolVariableValue.ToString() });

            return true;
        }

        /// <summary>
        /// Calls a page function named "Set" plus the given name with the text of the bool
        /// argument.
        /// </summary>
        private bool SetStringVariable(string stringVariableName, bool stringVariablValue)
        {
            this.ExportWebView.InvokeScript("Set" + stringVariableName, new object[] { stringVariablValue.ToString() });

            return true;
        }

        /// <summary>
        /// Wraps the source in a TransformedBitmap rotated by 90 degrees, clockwise by default or
        /// counter-clockwise when clockwise is false, and returns a clone of it. The ref parameter
        /// is only read, never reassigned.
        /// </summary>
        public BitmapSource RotateBitmapSourceBy90Degrees(ref BitmapSource input, bool clockwise = true)
        {
            var rotated = new TransformedBitmap();
            rotated.BeginInit();
            rotated.Source = input;
            if (clockwise)
            {
                rotated.Transform = new RotateTransform(90);
            }
            else
            {
                rotated.Transform = new RotateTransform(-90);
            }
            rotated.EndInit();
            return rotated.Clone();
        }

        /// <summary>
        /// Returns the display text of the sensor type at sensorIdx, or "unknown" when the record,
        /// device set info or sensor data is missing or the lookup throws.
        /// </summary>
        private string GetSensorTypeText(int sensorIdx)
        {
            String sensorTypeText = "unknown";
            try
            {
                if (CurrentRecordData != null &&
                    CurrentRecordData.DeviceSetInfo != null &&
                    CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx))
                {

                    // The numeric sensor type id is cast to the sensor type enum before being
                    // turned into text.
                    sensorTypeText = ((VisuPress.CoreTypes.VisuPressSensorType)CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorTypeId).Stringified();
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("GetSensorTypeText() failed!", ex);
            }

            return sensorTypeText;
        }

        /// <summary>
        /// Returns "SN: " followed by the sensor's serial number, or "SN: unknown" when the sensor
        /// data is missing or the lookup throws.
        /// </summary>
        private string GetSensorSerialNumberText(int sensorIdx)
        {
            String sensorSerialNumberText = "SN: unknown";
            try
            {
                if (CurrentRecordData != null &&
                    CurrentRecordData.DeviceSetInfo != null &&
                    CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx))
                {
                    sensorSerialNumberText = "SN: " + CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorSerialNumber;
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("GetSensorSerialNumberText() failed!", ex);
            }

            return sensorSerialNumberText;
        }

        /// <summary>
        /// Returns the size text of the sensor variant at sensorIdx, or "unknown". As a side effect
        /// it publishes PageSize0, PageSize1 and so on to the page, so it needs the page loaded and
        /// VisuPressSensorTypes filled.
        /// </summary>
        private string GetSensorSizeText(int sensorIdx)
        {
            String sensorSizeText = "unknown";
            try
            {
                if (CurrentRecordData != null &&
                    CurrentRecordData.DeviceSetInfo != null &&
                    CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx))
                {

                    sensorSizeText = ((VisuPress.CoreTypes.PlantaPressVariants)CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorVariantId).Stringified();
                    SetDynJsVariable("PageSize" + sensorIdx, VisuPressSensorTypes[sensorIdx]);
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("GetSensorSizeText() failed!", ex);
            }

            return sensorSizeText;
        }

        /// <summary>
        /// Returns the raw variant id of the sensor, with 0 standing for a missing sensor or a
        /// failed lookup.
        /// </summary>
        private ushort GetSensorVariant(int sensorIdx)
        {
            ushort sensorVariant = 0;
            try
            {
                if (CurrentRecordData != null &&
                    CurrentRecordData.DeviceSetInfo != null &&
                    CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx))
                {

                    sensorVariant = CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorVariantId;
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("GetSensorVariant() failed!", ex);
            }

            return sensorVariant;
        }

        /// <summary>
        /// Reads the sensor width in millimetres from the sensor's device properties. Every check
        /// in the condition must pass, including a successful property lookup; otherwise, or on an
        /// exception, the result is 0.
        /// </summary>
        private float GetSensorWidthInMMText(int sensorIdx)
        {
            float widthInMM = 0.0f;
            try
            {
                if (
                    (this.CurrentRecordData != null) &&
                    (this.CurrentRecordData.DeviceSetInfo != null) &&
                    (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx)) &&
                    (CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties != null) &&
                    (VisuPress.DataTransfer.TransferData.GetDeviceProperty<float>(
                                CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties,
                                VisuPress.CoreTypes.BaseConstants.PROP_SENSOR_WIDTH_IN_MM,
                                out widthInMM, false
                                )
                    )
                   )
                {
                    return widthInMM;
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("GetSensorWidthInMMText() failed!", ex);
            }

            return 0.0f;
        }


        /// <summary>
        /// Same lookup as the width, for the height property; 0 when any step fails.
        /// </summary>
        private float GetSensorHeightInMMText(int sensorIdx)
        {
            float heightInMM = 0.0f;
            try
            {
                if (
                    (this.CurrentRecordData != null) &&
                    (this.CurrentRecordData.DeviceSetInfo != null) &&
                    (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx)) &&
                    (CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties != null) &&
                    (VisuPress.DataTransfer.TransferData.GetDeviceProperty<float>(
                                CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties,
                                VisuPress.CoreTypes.BaseConstants.PROP_SENSOR_HEIGHT_IN_MM,
                                out heightInMM, false
                                )
                    )
                   )
                {
                    return heightInMM;
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("GetSensorHeightInMMText() failed!", ex);
            }

            return 0.0f;
        }


        /// <summary>
        /// Chooses the first part of the default report file name by the number of connected
        /// sensors: one uses the seat-mat text, two the standard text, and anything else or a
        /// missing record keeps the built-in default.
        /// </summary>
        private string ReportFilenameFirstPartText
        {
            get
            {                
                string name = "Sensor CAM Export ";
                if (this.CurrentRecordData != null &&
                    this.CurrentRecordData.DeviceSetInfo != null)
                {
                    if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
                    {
                        name = GetPluginStringResource("SeatMat_ReportFilenameFirstPartText");
                    }
                    else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
                    {
                        name = GetPluginStringResource("ReportFilenameFirstPartText");
                    }
                }
                
                return name;
            }
        }

        /// <summary>
        /// Runs SetInnerHtmlById in the page and converts its returned text with Convert.ToBoolean,
        /// which accepts "true" or "false" in any case and turns null into false.
        /// </summary>
        private bool SetInnerHtmlById(String elemId, String newValue)
        {
            return Convert.ToBoolean((string)this.ExportWebView.InvokeScript("eval", new object[] { "SetInnerHtmlById('" + elemId + "','" + newValue + "')" }));
        }

        /// <summary>
        /// Collects all fields of one sensor page into a dictionary and sends it to the page. Keys
        /// are added in a fixed order: headline, shared labels, statistic values and image data.
        /// The page id is the numeric horizontal position plus one.
        /// </summary>
        private bool SetVisualizationImage(int sensorIdx, string headlineText, ref FrameStatistic frameStatistic, ref BitmapSource visImageSrc, ref BitmapSource borderImageSrc)
        {
            HorizontalPosition horPosition = CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(sensorIdx);

            Dictionary<string, string> pageInfos = new Dictionary<string, string>();
            pageInfos.Add("headline", headlineText);
            int pageId = (int)horPosition + 1;

            SetAnalysePageDefaultLabels(ref pageInfos);

            string visImageWidth = "0";
            // Image sizes stay "0" when the host supplies no visualization image.
            string visImageHeight = "0";

            string sensorWidthInMM = GetSensorWidthInMMText(sensorIdx).ToString();

            string sensorHeightInMM = GetSensorHeightInMMText(sensorIdx).ToString();

            String strVisImageSrc = "";
            String strBorderImageSrc = "";

            float[] sensorValues = null;
            if (frameStatistic != null)
            {
                sensorValues = new float[frameStatistic.SensorValues.Length];
                frameStatistic.SensorValues.CopyTo(sensorValues, 0);
            }
            else
            {
                // Without statistics the unsuffixed keys get an empty image and dash placeholders;
                // SetAnalysePageValues still adds "0" values under its position-suffixed keys such
                // as "min_0", so the keys never collide.
                pageInfos.Add("img_data", strVisImageSrc);

                pageInfos.Add("min", "-");
                pageInfos.Add("max", "-");
                pageInfos.Add("avg", "-");
                pageInfos.Add("avgarea", "-");
            }

            if (visImageSrc != null)
            {
                visImageWidth = visImageSrc.PixelWidth.ToString();
                visImageHeight = visImageSrc.PixelHeight.ToString();
                // Transparent pixels are flattened to white before encoding, so empty sensor areas
                // appear white in the PDF.
                strVisImageSrc = Helpers.ImageUtil.GetBase64FromImage(Helpers.ImageUtil.AlphaToColor(visImageSrc, Colors.White));
            }
            if (borderImageSrc != null)
            {
                strBorderImageSrc = Helpers.ImageUtil.GetBase64FromImage(borderImageSrc);
            }

            // The unit comes from PressureUnitsText at the horizontal position, so that array must
            // be set and long enough for every shown side.
            SetAnalysePageValues(ref pageInfos, (int)horPosition, frameStatistic, PressureUnitsText[(int)horPosition]);

            // strVisImageSrc starts as an empty string, so the image keys are always sent, with
            // empty data and "0" sizes when there is no image.
            if (strVisImageSrc != null)
            {
                pageInfos.Add("img_vis_data", strVisImageSrc);
                pageInfos.Add("img_border_data", strBorderImageSrc);
                pageInfos.Add("img_px_width", visImageWidth);
                pageInfos.Add("img_px_height", visImageHeight);
                pageInfos.Add("img_mm_width", sensorWidthInMM);
                pageInfos.Add("img_mm_height", sensorHeightInMM);
            }

            return SetPageInfos(pageId, pageInfos);
        }

        /// <summary>
        /// Flattens the page dictionary into one argument list for the page function: the id first,
        /// then alternating keys and values. Id 1 with {headline: "X"} becomes ["1", "headline",
        /// "X"]. The page function must return a boolean, because the result is cast directly.
        /// </summary>
        private bool SetPageInfos(int pageId, Dictionary<string, string> dictPageInfos)
        {
            // add id parameter
            List<string> lstInfo = new List<string>();
            lstInfo.Add(pageId.ToString());

            foreach (KeyValuePair<string, string> info in dictPageInfos)
            {
                lstInfo.Add(info.Key);
                lstInfo.Add(info.Value);
            }

            return (Boolean)this.ExportWebView.InvokeScript("SetPageInfos", lstInfo.ToArray());
        }

        /// <summary>
        /// Same flattening as the numeric overload, for callers that already hold the page id as
        /// text.
        /// </summary>
        private bool SetPageInfos(string pageId, Dictionary<string, string> dictPageInfos)
        {
            // add id parameter
            List<string> lstInfo = new List<string>();
            lstInfo.Add(pageId);

            foreach (KeyValuePair<string, string> info in dictPageInfos)
            {
                lstInfo.Add(info.Key);
                lstInfo.Add(info.Value);
            }

            return (Boolean)this.ExportWebView.InvokeScript("SetPageInfos", lstInfo.ToArray());
        }

        /// <summary>
        /// Adds the labels shared by every page. The scale label uses the default unit text when no
        /// units are set, the single unit when all sensors agree, and otherwise all units joined
        /// with "/", so units "N/cm²" and "kPa" give "N/cm²/kPa". Table colors come from the chart
        /// resources unless the host supplies colors.
        /// </summary>
        private void SetAnalysePageDefaultLabels(ref Dictionary<string, string> dictPageInfos)
        {
            string scaleUnitInText = GetPluginStringResource("PDFReportScaleInText") + " ";
            string scaleUnit = GetPluginStringResource("PDFReportScaleUnitDefaultText");
            if (this.PressureUnitsText == null)
            {
                dictPageInfos.Add("label_scale", scaleUnitInText + scaleUnit);
            }
            else if (this.PressureUnitsText != null && this.PressureUnitsText.Length == 1)
            {
                dictPageInfos.Add("label_scale", scaleUnitInText + PressureUnitsText[0]);
            }
            else if (ArrayHelper.IfAll(PressureUnitsText, PressureUnitsText[0]))
            {
                dictPageInfos.Add("label_scale", scaleUnitInText + PressureUnitsText[0]);
            }
            else
            {
                string units = "";
                for (int s = 0; s < PressureUnitsText.Length; ++s)
                {
                    units += PressureUnitsText[s];
                    if (s < PressureUnitsText.Length - 1)
                    {
                        units += "/";
                    }
                }
                dictPageInfos.Add("label_scale", scaleUnitInText + units);
            }
            // FindResource throws when the chart color resources are missing; the exception
            // reaches SetHtmlContent's catch.
            var c1 = ((SolidColorBrush)FindResource("GaitProfileChart.LeftDataColor")).Color;
            var c2 = ((SolidColorBrush)FindResource("GaitProfileChart.RightDataColor")).Color;
            if (DataVisualizationColor != null && DataVisualizationColor.Length >= 1)
                c1 = DataVisualizationColor[0];
            if (DataVisualizationColor != null && DataVisualizationColor.Length >= 2)
                c2 = DataVisualizationColor[1];

            dictPageInfos.Add("table_col_left", GetPluginStringResource("PDFReportTableHeaderLeft"));
            dictPageInfos.Add("table_col_right", GetPluginStringResource("PDFReportTableHeaderRight"));
            dictPageInfos.Add("table_color_left_R", c1.R.ToString());
            dictPageInfos.Add("table_color_left_G", c1.G.ToString());
            dictPageInfos.Add("table_color_left_B", c1.B.ToString());
            dictPageInfos.Add("table_color_right_R", c2.R.ToString());
            dictPageInfos.Add("table_color_right_G", c2.G.ToString());
            dictPageInfos.Add("table_color_right_B", c2.B.ToString());

            dictPageInfos.Add("label_min", GetPluginStringResource("PDFReportTableLabelMinPressure"));
            dictPageInfos.Add("label_max", GetPluginStringResource("PDFReportTableLabelMaxPressure"));
            dictPageInfos.Add("label_avg", GetPluginStringResource("PDFReportTableLabelAvgPressure"));
            dictPageInfos.Add("label_avgarea", GetPluginStringResource("PDFReportTableLabelPressureAreaPrc"));
            dictPageInfos.Add("label_avgareacm2", GetPluginStringResource("PDFReportTableLabelPressureArea"));
        }

        /// <summary>
        /// Adds the statistic values of one page, each formatted with two decimals and suffixed
        /// with the position index, such as "min_0". Without a statistic every value is "0" with
        /// its unit.
        /// </summary>
        private void SetAnalysePageValues(ref Dictionary<string, string> dictPageInfos, int visIdx, FrameStatistic statistic, string sensorUnit)
        {
            string pageId = visIdx.ToString();

            string unit = " " + sensorUnit;
            string unitp = " %";
            string unitm = " cm²";

            string minValue = "0";
            string maxValue = "0";
            string avgValue = "0";
            string avgareaValue = "0";
            string avgareacm2Value = "0";

            if (statistic != null)
            {
                minValue = string.Format("{0:F2}", statistic.MinPressure);
                maxValue = string.Format("{0:F2}", statistic.MaxPressure);
                avgValue = string.Format("{0:F2}", statistic.AvgPressure);
                avgareaValue = string.Format("{0:F2}", statistic.PercPressureArea);
                // The area arrives in square millimetres and is divided by 100 for square
                // centimetres, so 2345 mm² is shown as "23.45 cm²".
                avgareacm2Value = string.Format("{0:F2}", statistic.PressureAreaMM2 / 100.0f);
            }

            dictPageInfos.Add("min_" + pageId, minValue + unit);
            dictPageInfos.Add("max_" + pageId, maxValue + unit);
            dictPageInfos.Add("avg_" + pageId, avgValue + unit);
            dictPageInfos.Add("avgarea_" + pageId, avgareaValue + unitp);
            dictPageInfos.Add("avgareacm2_" + pageId, avgareacm2Value + unitm);
        }

        /// <summary>
        /// Saves the built PDF and then opens it or mails it. Create shows a save dialog until
        /// saving succeeds or the user cancels; Send writes into the Documents folder under a free
        /// name and opens a mail window; any other choice returns false. The wait screen is hidden
        /// on every exit path.
        /// </summary>
        private async Task<bool> GeneratePdfReport(PdfOptionsDialogResult userChoice = PdfOptionsDialogResult.Create)
        {
            // just to be sure
            if (CurrentRecordData == null)
            {
                return false;
            }

            //---- PDF SAVE/SEND DIALOG
            Microsoft.Win32.SaveFileDialog SavePdfReportDialog = new Microsoft.Win32.SaveFileDialog();
            string docFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            SavePdfReportDialog.InitialDirectory = docFolder;
            SavePdfReportDialog.Title = GetPluginStringResource("SaveCamExportDialogTitle");
            SavePdfReportDialog.Filter = GetPluginStringResource("SavePdfExportDialogFilter");

            string reportTimeStampString = DateTime.Now.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);

            string reportFilename = ReportFilenameFirstPartText;
            // CurrentMasterData must be set here, since this line runs before the try block.
            reportFilename += " " + CurrentMasterData.AccountNumber;
            reportFilename += " " + reportTimeStampString;
            // Characters not allowed in file names are removed, so slashes in a short date
            // disappear from the suggested name.
            reportFilename = Helpers.RegexUtil.RgxFilterInvalidFileName.Replace(reportFilename, "");

            SavePdfReportDialog.FileName = reportFilename;

            try
            {
                await PluginShowWaitScreen(this, GetPluginStringResource("WaitScreenMsg_CreatingReport"), 0);

                bool bRes = false;
                // displaying of the 'save as' dialog
                bool bSaving = false;
                if (userChoice == PdfOptionsDialogResult.Create)
                {
                    // Repeats the dialog until an attempt succeeds; a locked file or a failed
                    // write or open shows the dialog again.
                    while (!bSaving)
                    {
                        // DISPLAY DIALOG
                        if (SavePdfReportDialog.ShowDialog() == true)
                        {
                            // SAVE AS REPORT
                            string reportFilenameToSave = SavePdfReportDialog.FileName;

                            // Check if document is still open, do not save over it then
                            // otherwise the app would crash!
                            if (Helpers.FileAndFolderHelper.IsFileLocked(reportFilenameToSave))
                            {
                                Talmevio.AppConstructionKit.AppControls.MessageDialog msgDlg =
                                    new Talmevio.AppConstructionKit.AppControls.MessageDialog(
                                        String.Format(GetPluginStringResource("SaveCamExportWarningFileInUseDialogText"), Path.GetFileName(reportFilenameToSave)),
                                        GetPluginStringResource("SaveCamReportWarningFileInUseDialogTitle"),
                                        System.Windows.MessageBoxButton.OK,
                                        System.Windows.MessageBoxImage.Exclamation,
                                        System.Windows.MessageBoxResult.None);
                                msgDlg.Show(false);
                                // continue skips the assignment to bSaving, so the loop shows the
                                // save dialog again for another name.
                                continue;
                            }
                            else
                            {
                                // ###--------- DO CREATE THE REPORT AND OPEN IT ------------###
                                bRes = await CreateAndWritePdfReport(reportFilenameToSave);
                                if (bRes)
                                {
                                    bRes = await OpenPdfReport(reportFilenameToSave);
                                }

                            }
                        }
                        else
                        {
                            // Cancelling counts as success so that the loop ends; the caller then
                            // reports a finished export.
                            bRes = true;
                            await VisuPress.Logging.Logger.LogDebugAsync("GeneratePdfReport(): Operation cancelled.");
                        }
                        // A failed write or open leaves bSaving false, so the user is asked for a
                        // file name again.
                        bSaving = bRes;
                    }
                }
                else if (userChoice == PdfOptionsDialogResult.Send)
                {
                    // Check if document is still open, do not save over it then
                    // otherwise the app would crash!
                    int tmpNumber = 1;
                    // The first attempt uses no suffix, and each locked file moves on to "_2",
                    // "_3" and so on, so a locked "Report.pdf" leads to "Report_2.pdf".
                    string tmpNumStr = "";
                    string reportFilenameToSave = "";
                    while (!bSaving)
                    {
                        // reportFilename has no extension, so ".pdf" is added after the suffix.
                        reportFilenameToSave = Path.Combine(docFolder, Path.GetFileName(reportFilename) + tmpNumStr + ".pdf");
                        if (Helpers.FileAndFolderHelper.IsFileLocked(reportFilenameToSave))
                        {
                            tmpNumber++;
                            tmpNumStr = "_" + tmpNumber.ToString();
                        }
                        else
                        {
                            bSaving = true;
                        }
                    }

                    // ###--------- DO CREATE THE REPORT AND SEND IT ------------###
                    bRes = await CreateAndWritePdfReport(reportFilenameToSave);
                    if (bRes)
                    {
                        bRes = await SendPdfReport(CurrentMasterData, reportFilenameToSave, reportTimeStampString);
                    }
                }
                return bRes;
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("GeneratePdfReport() failed! Could not create pdf file!", ex);
                return false;
            }
            finally
            {
                PluginHideWaitScreen?.Invoke(this, false);
            }

        }
        /// <summary>
        /// Asks the page to build the PDF with buildAllNew, which must return a base64 data URI.
        /// The prefix is stripped, the data decoded and written to the given path, and success is
        /// confirmed by checking the file exists. Empty results, empty data and exceptions,
        /// including invalid base64, show an error dialog and return false.
        /// </summary>
        private async Task<bool> CreateAndWritePdfReport(string reportFilenameToSave)
        {
            bool bRes = false;
            try
            {

                string res = (string)this.ExportWebView.InvokeScript("eval", new object[] {
                            "buildAllNew()" });

                if (res == null || res == "")
                {
                    MessageDialog msgDlg =
                  new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"),
                                         GetPluginStringResource("CAMCreationFailedDialogTitle"));
                    msgDlg.Show(false);
                    return false;
                }

                // create file
                byte[] data = Convert.FromBase64String(res.Replace("data:application/pdf;base64,", ""));

                // A data URI with no payload decodes to zero bytes and is treated as a failed
                // build.
                if (data.Length == 0)
                {
                    await VisuPress.Logging.Logger.LogErrorAsync("GeneratePdfReport() failed! Result from pdf generation is corrupt!");
                    // SHOW FAILED MESSAGE
                    MessageDialog msgDlg =
                  new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"),
                                         GetPluginStringResource("CAMCreationFailedDialogTitle"));
                    msgDlg.Show(false);
                    return false;
                }

                // WriteAllBytes overwrites an existing file; GeneratePdfReport checks beforehand
                // that the target is not locked.
                File.WriteAllBytes(reportFilenameToSave, data);

                if (File.Exists(reportFilenameToSave))
                {
                    bRes = true;
                }

            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("CreateAndWritePdfReport() failed! Could not create pdf file!", ex);
                // SHOW FAILED MESSAGE
                MessageDialog msgDlg =
              new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"),
                                     GetPluginStringResource("CAMCreationFailedDialogTitle"));
                msgDlg.Show(false);
                return false;
            }
            return bRes;
        }

        /// <summary>
        /// Opens the saved file with Process.Start, which hands the path to the shell so the
        /// associated PDF viewer opens it.
        /// </summary>
        private async Task<bool> OpenPdfReport(string reportFilenameToOpen)
        {
            bool bRes = false;
            try
            {
                // open file
                if (File.Exists(reportFilenameToOpen))
                {
                    Process.Start(reportFilenameToOpen);
                    bRes = true;
                }
                else
                {
                    await VisuPress.Logging.Logger.LogErrorAsync("OpenPdfReport() failed! Could not open file!");
                    // SHOW FAILED MESSAGE
                    MessageDialog msgDlg =
                  new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"),
                                         GetPluginStringResource("CAMCreationFailedDialogTitle"));
                    msgDlg.Show(false);
                    // A missing file shows an error but still returns true, which ends the save
                    // dialog loop in GeneratePdfReport.
                    bRes = true;
                }

            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("OpenPdfReport() failed! Could not open pdf file!", ex);
                return false;
            }
            return bRes;
        }

        /// <summary>
        /// Attaches the written PDF and opens a mail window with a subject built from the patient's
        /// names and the report date, and a body made of the localized text, blank lines and a hint
        /// naming the attachment.
        /// </summary>
        private async Task<bool> SendPdfReport(HumanPatientData currentPatientData, string reportFilenameToSave, string reportTimeStampString)
        {
            bool bRes = false;
            try
            {
                MAPI32Wrapper wrapper = new MAPI32Wrapper();

                wrapper.AddAttachment(reportFilenameToSave);

                string subject = GetPluginStringResource("SendReportSubject") + currentPatientData.GivenName + " " + currentPatientData.FamilyName + "(" + reportTimeStampString + ")";

                string reportText = GetPluginStringResource("SendReportText");
                reportText += Environment.NewLine;
                reportText += Environment.NewLine;
                reportText += Environment.NewLine;
                reportText += Environment.NewLine;
                reportText += GetPluginStringResource("SendReportAttachmentHint") + "'" + Path.GetFileName(reportFilenameToSave) + "'";
                reportText += Environment.NewLine;

                wrapper.SendMailPopup(subject, reportText);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("CreateAndWritePdfReport() failed! Could not create pdf file!", ex);
                return false;
            }
            return bRes;
        }

        /// <summary>
        /// Copies the sensor values of each statistic frame into a new array of SensorCount
        /// entries; slots without a frame stay null. frameStatistics must not be longer than
        /// SensorCount, since its indexes are used directly.
        /// </summary>
        private float[][] GetValuesFromFrameStatistics(ref FrameStatistic[] frameStatistics)
        {
            float[][] sensorValueArr = ArrayHelper.CreateAndInitArray<float[]>(SensorCount, null);
            if (frameStatistics != null)
            {
                for (int c = 0; c < frameStatistics.Length; ++c)
                {
                    if (frameStatistics[c] != null)
                    {
                        sensorValueArr[c] = new float[frameStatistics[c].SensorValues.Length];
                        frameStatistics[c].SensorValues.CopyTo(sensorValueArr[c], 0);
                    }
                }
            }
            return sensorValueArr;
        }


        /// <summary>
        /// Returns the host's file version, or an empty string before InitializePlugin has supplied
        /// version info.
        /// </summary>
        private string GetVisuPressVersionFromExecutingAssembly()
        {
            if (this.m_VPVersionInfo != null)
            {
                return this.m_VPVersionInfo.FileVersion;
            }
            return "";
        }
        
        // Event Handler which can find and load assemblies missing on demand
        private static Assembly LoadFromMainAppFolderResolveEventHandler(object sender, ResolveEventArgs args)
        {
            string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The fallback main folder is two levels above the plugin folder, so for
            // X\install\plugin it is X; it is replaced by the AppDomain's base directory when the
            // event comes from an AppDomain.
            string mainActDir = Directory.GetParent(pluginDir).Parent.FullName;
            if (sender.GetType() == typeof(AppDomain))
            {
                mainActDir = ((AppDomain)sender).BaseDirectory;
            }
            string[] assemblyData = args.Name.Split(',');
            string assemblyName = assemblyData[0];
            string assemblyLanguage = null;
            if (assemblyData.Length >= 3)
                assemblyLanguage = assemblyData[2].Substring(assemblyData[2].IndexOf('=') + 1);
            //-> e.g.: 'Helpers.resources, Version=1.1.0.0, Culture=de-DE, PublicKeyToken=null'

            string currentAssemblyFilename = assemblyName + ".dll";

            String assemblyFilename1;
            String assemblyFilename2;
            if (!assemblyName.EndsWith(".resources")) // normal dll or main app folder as resolve target
            {
                assemblyFilename1 = Path.Combine(pluginDir, currentAssemblyFilename);
                assemblyFilename2 = Path.Combine(mainActDir, currentAssemblyFilename);
            }
            else //in other cultures, try the culture subfolder
            {
                string subFolderPath1 = Path.Combine(pluginDir, assemblyLanguage);
                string subFolderPath2 = Path.Combine(mainActDir, assemblyLanguage);
                assemblyFilename1 = Path.Combine(subFolderPath1, currentAssemblyFilename);
                assemblyFilename2 = Path.Combine(subFolderPath2, currentAssemblyFilename);
            }

            // The plugin folder takes precedence over the main folder when both contain the file.
            if (File.Exists(assemblyFilename1))
            {
                return Assembly.LoadFrom(assemblyFilename1);
            }
            else if (File.Exists(assemblyFilename2))
            {
                return Assembly.LoadFrom(assemblyFilename2);
            }
            return null;
        }

        

#region 'IVisuPressPlugin'

        /// <summary>
        /// Also notifies CanGeneratePdfExport, because the export button's enabled state depends on
        /// this flag.
        /// </summary>
        public bool IsPluginInitialized
        {
            get { return m_bIsPluginInitialized; }
            set { m_bIsPluginInitialized = value; NotifyPropertyChanged("IsPluginInitialized"); NotifyPropertyChanged("CanGeneratePdfExport"); }
        }

        /// <summary>
        /// Records the host version and, when it is present, registers the plugin as a custom
        /// button on the measurement page that needs a recorded sequence. Without version info the
        /// plugin stays uninitialized and null is returned. The resource manager is then built if
        /// it does not exist yet.
        /// </summary>
        public PluginIntegrationDefinition InitializePlugin(FileVersionInfo visuPressFileVersionInfo)
        {
            PluginIntegrationDefinition pluginIntegrationDefinition = null;

            this.m_VPVersionInfo = visuPressFileVersionInfo;
            if (this.m_VPVersionInfo != null)
            {
                IsPluginInitialized = true;

                // build IntegratePluginInPage dictionary of defined page integrations and its integration types
                Dictionary<VisuPressPageType, PageIntegrationDefinition> integratePluginInPage = new Dictionary<VisuPressPageType, PageIntegrationDefinition>();
                MeasurementPageIntegrationDefinition measurementPageIntegrationDefinition =
                    new MeasurementPageIntegrationDefinition(
                        MenuIntegrationType.CustomPluginButton,
                        isRequireAuthentification: false,
                        isUsableWithoutRecord: false,
                        isRequireRTSequenceCapable: false,
                        isRequireRecordedSequence: true,
                        isStatistics: false,
                        isExportCSV: false,
                        isExportAsImage: false,
                        isUtilitie: true
                        );
                integratePluginInPage.Add(VisuPressPageType.MeasurementPage, measurementPageIntegrationDefinition);
                pluginIntegrationDefinition = new PluginIntegrationDefinition();
                pluginIntegrationDefinition.IntegratePluginInPage = integratePluginInPage;
            }
            else
            {
                IsPluginInitialized = false;
            }

            // The constructor has already built the resource manager, so this call only creates it
            // when it is null at this point.
            InitResourceManager();

            return pluginIntegrationDefinition;
        }

        public bool IsPluginStarted
        {
            get { return m_bIsPluginStarted; }
            // Also notifies CanGeneratePdfExport, because an unstarted plugin cannot export.
            set { m_bIsPluginStarted = value; NotifyPropertyChanged("IsPluginStarted"); NotifyPropertyChanged("CanGeneratePdfExport"); }
        }

        /// <summary>
        /// Reapplies the language, loads the export page and awaits the host's PluginStarted
        /// handlers with the result. An uninitialized plugin is marked as not started and nothing
        /// is loaded.
        /// </summary>
        public async Task<bool> OnStartPlugin()
        {
            if (IsPluginInitialized)
            {
                SetCurrentUICulture();
                IsPluginStarted = await InitializePluginGui();
                if (PluginStarted != null)
                {
                    await PluginStarted(this, IsPluginStarted);
                }
            }
            else
            {
                IsPluginStarted = false;
            }
            return IsPluginStarted;
        }
        public string PluginId
        {
            get { return "VPP_CamExport"; }
        }

        public string PluginInformations
        {
            get { return "CAM Export Plugin by Example Vendor."; }
        }

        public event NotifyPluginStarted PluginStarted;
        public event NotifyPluginFinished PluginFinished;
        public event NotifyPluginShowWaitScreen PluginShowWaitScreen;
        public event NotifyPluginChangeWaitScreenMessage PluginChangeWaitScreenMessage;
        public event NotifyPluginHideWaitScreen PluginHideWaitScreen;

#endregion

#region 'IMasterDataOperationPlugin'

        public MasterDataComponents.HumanPatientData CurrentMasterData
        {
            get { return m_CurrentMasterData; }
            // Only CurrentMasterData is notified here; other bound values that read master data
            // are re-read on their own notifications.
            set { m_CurrentMasterData = value; NotifyPropertyChanged("CurrentMasterData"); }
        }
#endregion

#region 'IRecordDataOperationPlugin'
        
        public MeasuringComponents.Pressure.MatrixSensor.MatrixSensorDataRecordBase CurrentRecordData
        {
            get { return m_CurrentRecordData; }
            // Besides the record itself, the four sensor checkbox properties are notified because
            // their values are derived from the record.
            set
            {
                m_CurrentRecordData = value;
                NotifyPropertyChanged("CurrentRecordData");

                NotifyPropertyChanged("IsLeftSensorDefined");
                NotifyPropertyChanged("IsRightSensorDefined");
                NotifyPropertyChanged("IsLeftSensorCheckboxChecked");
                NotifyPropertyChanged("IsRightSensorCheckboxChecked");
            }
        }

#endregion

#region 'IGeneralStatisticDataPlugin'
        /// <summary>
        /// Each get builds a new CultureInfo from the stored name; each set stores the culture name
        /// and saves the settings immediately.
        /// </summary>
        public CultureInfo CurrentSelectedLanguage
        {
            get
            {
                return new CultureInfo(Properties.Settings.Default.CurrentLanguage);
            }
            set
            {
                Properties.Settings.Default.CurrentLanguage = value.Name;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Applies the stored language to the current thread and rebuilds the resource manager,
        /// which merges that language's texts into the application resources the first time it is
        /// used.
        /// </summary>
        public void SetCurrentUICulture()
        {
            // apply selected language to current thread
            System.Threading.Thread.CurrentThread.CurrentUICulture = CurrentSelectedLanguage;

            // set translation resource manager
            m_RM = null;
            InitResourceManager();
        }

        public event NotifyPluginTranslationChanged PluginTranslationChanged;
        /// <summary>
        /// Switches to the given language code, persists it, rebuilds translations and informs the
        /// host. An unknown code makes CultureInfo throw; the exception is logged and no event is
        /// raised.
        /// </summary>
        public void OnTranslationChange(string langCode)
        {
            try
            {
                CultureInfo newLanguage = new CultureInfo(langCode);
                System.Threading.Thread.CurrentThread.CurrentUICulture = newLanguage;
                CurrentSelectedLanguage = newLanguage;
                SetCurrentUICulture();
                PluginTranslationChanged?.Invoke(this, langCode);
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("OnTranslationChange(...): failed!", ex);
            }
        }
#endregion
#region 'IVisuPressPluginMenuIntegration'

        public int ButtonMenuIndex { get { return 6; } }
        public ImageSource ButtonIconImage
        {
            get
            {
                // A new image is created from the plugin's embedded resource on every read.
                return new BitmapImage(new Uri("pack://application:,,,/VPP_CamExport;component/Resources/camexport.png", UriKind.Absolute));
            }
        }
        public string ButtonLabel
        {
            get
            {
                return GetPluginStringResource("GenerateExportButtonLabel_Text");
            }
        }
        public string ButtonTooltip
        {
            get
            {
                return GetPluginStringResource("GenerateExportButtonToolTip_Content");
            }
        }
#endregion

#region 'IScreenPlugin'
        /// <summary>
        /// Re-raises the checkbox notifications so that bindings re-read the persisted settings
        /// whenever the screen is shown.
        /// </summary>
        public void OnShow() {
            // assure checkboxes are updated
            NotifyPropertyChanged("IsLeftSensorDefined");
            NotifyPropertyChanged("IsRightSensorDefined");
            NotifyPropertyChanged("IsLeftSensorCheckboxChecked");
            NotifyPropertyChanged("IsRightSensorCheckboxChecked");
        }

        public void OnHide() { }

        /// <summary>
        /// Returns an empty size with zero width and height.
        /// </summary>
        public Size ScreenSize { get { return new Size(); } }
#endregion

#region 'IGeneralStatisticDataPlugin'

        /// <summary>
        /// SetHtmlContent awaits this event directly, so the host must subscribe before an export
        /// runs.
        /// </summary>
        public event CalculateStatisticFrames GetStatisticFrames;

        public int SensorCount
        {
            get { return m_nSensorCount; }
            set { m_nSensorCount = value; }
        }

#endregion

#region 'IDataVisualization2Plugin'

        /// <summary>
        /// GetVisualizationImages, GetVisualizationScaleImage and GetVisualizationBorderImage are
        /// awaited directly during the export and must have subscribers.
        /// </summary>
        public event CalculateVisualizationImages GetVisualizationImages;
        public event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistory;
        public event CalculateVisualizationCopImage GetVisualizationCopImage;
        public event CalculateVisualizationScaleImage GetVisualizationScaleImage;
        public event CalculateVisualizationBorderImage GetVisualizationBorderImage;
        public event CalculateVisualizationImagesWithReferenceMarker GetVisualizationImagesWithReferenceMarker;

        /// <summary>
        /// Bounds the per-sensor loops in SetHtmlContent and the size of VisuPressSensorTypes.
        /// </summary>
        public int VisualizationCount
        {
            get { return m_nVisCount; }
            set { m_nVisCount = value; }
        }

        /// <summary>
        /// Indexed by horizontal position in SetVisualizationImage and read as a whole for the
        /// scale label.
        /// </summary>
        public string[] PressureUnitsText
        {
            get { return m_arrPressureUnitsText; }
            set { m_arrPressureUnitsText = value; }
        }

        /// <summary>
        /// Entries override the chart resource colors: index 0 for the left column, index 1 for the
        /// right.
        /// </summary>
        public Color[] DataVisualizationColor
        {
            get { return m_arrDataVisualizationColor; }
            set { m_arrDataVisualizationColor = value; }
        }

        public float ScaleMinimum
        {
            get { return m_fltScaleMinimum; }
            set { m_fltScaleMinimum = value; }
        }
        public float ScaleMaximum
        {
            get { return m_fltScaleMaximum; }
            set { m_fltScaleMaximum = value; }
        }

        /// <summary>
        /// Forwarded to the host when statistic frames are requested.
        /// </summary>
        public bool IsTaraSelected
        {
            get { return m_bIsTaraSelected; }
            set { m_bIsTaraSelected = value; }
        }
        public bool IsScpSelected
        {
            get { return m_bIsScpSelected; }
            set { m_bIsScpSelected = value; }
        }
        public bool IsCopSelected
        {
            get { return m_bIsCopSelected; }
            set { m_bIsCopSelected = value; }
        }
        /// <summary>
        /// Notified so that bindings follow frame changes; SetHtmlContent uses it for the frame
        /// time.
        /// </summary>
        public int CurrentFrameIndex
        {
            get { return m_CurrentFrameIndex; }
            set { m_CurrentFrameIndex = value; NotifyPropertyChanged("CurrentFrameIndex"); }
        }
        public StatisticFrameType CurrentShownVisualization
        {
            get { return m_CurrentShownVisualization; }
            // Notified so that bindings follow changes; SetHtmlContent selects the statistic type
            // from it.
            set { m_CurrentShownVisualization = value; NotifyPropertyChanged("CurrentShownVisualization"); }
        }
#endregion

        /// <summary>
        /// Handles a dialog choice: Cancel and None finish without success; Create, Send and Store
        /// build the page content and then the PDF. A failed content build shows an error and
        /// returns false early. The finally block always raises PluginFinished with the last
        /// assigned result and then hides the wait screen.
        /// </summary>
        private async Task<bool> OptionSelectionFinished(PdfOptionsDialogResult dialogResult)
        {
            // save gui properties
            Properties.Settings.Default.Save();

            var pluginFinishResult = new PluginFinishedResult(false, string.Empty);
            try
            {
                switch (dialogResult)
                {
                    case PdfOptionsDialogResult.Cancel:
                        {
                            // user cancelled action
                            pluginFinishResult = new PluginFinishedResult(false, string.Empty);
                            break;
                        }
                    case PdfOptionsDialogResult.Create:
                    case PdfOptionsDialogResult.Send:
                    case PdfOptionsDialogResult.Store:
                        {
                            // generate html content
                            bool bRes = false;

                            bRes = await this.SetHtmlContent();
                            if (bRes == false)
                            {
                                // PDF_GENERATION FAILED
                                MessageDialog msgDlg =
                                new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"), GetPluginStringResource("CAMCreationFailedDialogTitle"));
                                msgDlg.Show(false);
                                return false;
                            }

                            // start pdf generation
                            bRes = await this.GeneratePdfReport(dialogResult);

                            // The host receives whether generation succeeded, with an empty
                            // message.
                            pluginFinishResult = new PluginFinishedResult(bRes, string.Empty);

                            break;
                        }
                    case PdfOptionsDialogResult.None:
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("Generating PDF report failed!", ex);
                // PDF_GENERATION FAILED
                MessageDialog msgDlg =
                 new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"), GetPluginStringResource("CAMCreationFailedDialogTitle"));
                msgDlg.Show(false);
            }
            finally
            {
                // Raised before the wait screen is hidden; after an early return it still carries
                // the initial unsuccessful result.
                PluginFinished?.Invoke(this, pluginFinishResult);
                PluginHideWaitScreen?.Invoke(this, false);
            }

            return pluginFinishResult.SuccessResult;
        }

#region 'BuildVariants'

        public Helpers.BuildVariants.BuildSpecificSettings BuildSettings { get { return m_BuildSettings; } }

#endregion


        /// <summary>
        /// This is the handler for the Navigated event for the start html.
        /// </summary>
        private void ReportWebView_Navigated(object sender, NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Points the browser at the export HTML page next to the plugin assembly and shows the
        /// store button only when both the database server and the store button settings are
        /// enabled. Setting Source starts navigation asynchronously, so the page may still be
        /// loading when this returns.
        /// </summary>
        private async Task<bool> InitializePluginGui()
        {
            bool bRes = false;
            // Removing before adding keeps a single Navigated subscription across repeated starts.
            ExportWebView.Navigated -= new NavigatedEventHandler(ReportWebView_Navigated);
            ExportWebView.Navigated += new NavigatedEventHandler(ReportWebView_Navigated);
            try
            {
                Uri myReportUri = new System.Uri(
                                        Path.Combine(
                                            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                            "Resources/Export_PDF/CamExportPDF.html"),
                                        UriKind.Absolute);


                this.ExportWebView.Source = myReportUri;


                // get settings
                VisuPressPluginSettings tempSettings = new VisuPressPluginSettings();
                await tempSettings.InitializeSettings();

                if (Properties.Settings.Default.UseDataBaseServer && Properties.Settings.Default.StoreReportButtonVisible)
                {
                    // Focus is moved to the store button only when it is shown.
                    this.StoreExportButton.Visibility = Visibility.Visible;
                    this.StoreExportButton.Focus();
                }
                else
                {
                    this.StoreExportButton.Visibility = Visibility.Collapsed;
                }


                bRes = true;
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("InitializePluginGui() failed unexpected!", ex);
            }
            return bRes;
        }

#region 'Dialog'

        /// <summary>
        /// Refreshes the dialog whenever it loads or becomes visible: reapplies the language,
        /// restores the persisted export type, reads each visualization's sensor type from the
        /// record and shows the checkboxes that fit the sensor count. Exceptions are logged because
        /// an async void handler cannot report them to its caller.
        /// </summary>
        private async void ContentDialog_LoadedAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCurrentUICulture();

                // set datacontext
                this.DataContext = this;

                // Setting the index raises SelectionChanged when it differs, which writes the type
                // back through SelectedCamType.
                CamTypeComboBox.SelectedIndex = Properties.Settings.Default.SelectedCamType;

                if (this.CurrentRecordData != null && this.CurrentRecordData.DeviceSetInfo != null)
                {
                    // Every entry starts as -1 cast to the sensor type enum and is then
                    // overwritten with the id of the sensor at the same index.
                    VisuPressSensorTypes = ArrayHelper.CreateAndInitArray(VisualizationCount, (VisuPress.CoreTypes.VisuPressSensorType)(-1));
                    for (int c = 0; c < VisualizationCount; ++c)
                    {
                        VisuPressSensorTypes[c] = (VisuPress.CoreTypes.VisuPressSensorType)CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(c).SensorTypeId;
                    }
                }

                if (this.CurrentRecordData != null &&
                    this.CurrentRecordData.DeviceSetInfo != null &&
                    this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
                {
                    // With one connected sensor only the left checkbox is shown; Hidden, unlike
                    // Collapsed, keeps the right checkbox's layout space.
                    IsLeftSensorCheckbox.Visibility = Visibility.Visible;
                    IsRightSensorCheckbox.Visibility = Visibility.Hidden;
                }
                else if (this.CurrentRecordData != null &&
                    this.CurrentRecordData.DeviceSetInfo != null &&
                    this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
                {
                    IsLeftSensorCheckbox.Visibility = Visibility.Visible;
                    IsRightSensorCheckbox.Visibility = Visibility.Visible;
                }

                // Labels, tooltips and the description depend on the record, so their bindings are
                // refreshed here.
                NotifyPropertyChanged("IsLeftSensorCheckboxLabel");
                NotifyPropertyChanged("IsLeftSensorCheckboxTooltip");
                NotifyPropertyChanged("IsRightSensorCheckboxLabel");
                NotifyPropertyChanged("IsRightSensorCheckboxTooltip");
                NotifyPropertyChanged("CamDialogDescription");
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("ContentDialog_LoadedAsync(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Stored in application settings and saved on every change, so the choice survives
        /// restarts.
        /// </summary>
        public bool IsUsePrivateMasterDataCheckboxChecked
        {
            get { return Properties.Settings.Default.IsUsePrivateMasterDataCheckboxChecked; }
            set
            {
                Properties.Settings.Default.IsUsePrivateMasterDataCheckboxChecked = value;
                Properties.Settings.Default.Save();
                NotifyPropertyChanged("IsUsePrivateMasterDataCheckboxChecked");
            }
        }

        public bool AreSensorsSupported
        {
            get { return CamExportSensorSelection.AreSensorsSupported(this.CurrentRecordData); }
        }

        public bool IsLeftSensorDefined
        {
            get { return CamExportSensorSelection.IsLeftSensorDefined(this.CurrentRecordData); }
        }
        public bool IsRightSensorDefined
        {
            get { return CamExportSensorSelection.IsRightSensorDefined(this.CurrentRecordData); }
        }
        /// <summary>
        /// True only when the left sensor is defined and the stored setting is true. Writes are
        /// ignored while no left sensor is defined, yet the notification still fires so the
        /// checkbox re-reads false.
        /// </summary>
        public bool IsLeftSensorCheckboxChecked
        {
            get { return IsLeftSensorDefined && Properties.Settings.Default.IsLeftSensorCheckboxChecked; }
            set { if (IsLeftSensorDefined) { Properties.Settings.Default.IsLeftSensorCheckboxChecked = value; Properties.Settings.Default.Save(); } NotifyPropertyChanged("IsLeftSensorCheckboxChecked"); NotifyPropertyChanged("CanGeneratePdfExport"); }
        }
        /// <summary>
        /// Same rule as the left checkbox, applied to the right sensor.
        /// </summary>
        public bool IsRightSensorCheckboxChecked
        {
            get { return IsRightSensorDefined && Properties.Settings.Default.IsRightSensorCheckboxChecked; }
            set { if (IsRightSensorDefined) { Properties.Settings.Default.IsRightSensorCheckboxChecked = value; Properties.Settings.Default.Save(); } NotifyPropertyChanged("IsRightSensorCheckboxChecked"); NotifyPropertyChanged("CanGeneratePdfExport"); }
        }

        /// <summary>
        /// Persists the chosen type as its integer value and refreshes the description text that
        /// depends on it.
        /// </summary>
        public eCamType SelectedCamType
        {
            get { return m_SelectedCamType; }
            set
            {
                m_SelectedCamType = value;
                Properties.Settings.Default.SelectedCamType = (int)m_SelectedCamType;
                Properties.Settings.Default.Save();
                NotifyPropertyChanged("SelectedCamType");
                NotifyPropertyChanged("CamDialogDescription");
            }
        }

        public enum eCamType
        {
            [System.ComponentModel.Description("PDF")]
            PDF,
            [System.ComponentModel.Description("STL")]
            STL,
        }

        /// <summary>
        /// Lists the enum names without STL, so the combo box offers only PDF.
        /// </summary>
        public List<string> CamTypeList
        {
            get
            {
                List<string> rows = Enum.GetNames(typeof(eCamType)).ToList();
                rows.Remove(eCamType.STL.Stringified());
                return rows;
            }
        }

        /// <summary>
        /// With one connected sensor the label is the seat-mat text; with two it is the left-side
        /// text; otherwise it is empty.
        /// </summary>
        public string IsLeftSensorCheckboxLabel
        {
            get
            {
                string lblText = "";
                if (this.CurrentRecordData != null &&
                    this.CurrentRecordData.DeviceSetInfo != null)
                {
                    if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
                    {
                        lblText = GetPluginStringResource("IsSeatMatSensorCheckbox_Label");
                    }
                    else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
                    {
                        lblText = GetPluginStringResource("IsLeftPlantaPressSensorCheckbox_Label");
                    }
                }
                return lblText;
            }
        }

        public string IsLeftSensorCheckboxTooltip
        {
            get
            {
                string tooltipText = "";
                if (this.CurrentRecordData != null &&
                    this.CurrentRecordData.DeviceSetInfo != null)
                {
                    if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
                    {
                        tooltipText = GetPluginStringResource("IsSeatMatSensorCheckbox_Tooltip");
                    }
                    else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
                    {
                        tooltipText = GetPluginStringResource("IsLeftPlantaPressSensorCheckbox_Tooltip");
                    }
                }
                return tooltipText;
            }
        }

        /// <summary>
        /// With one connected sensor this shows the same seat-mat text as the left checkbox; with
        /// two it is the right-side text.
        /// </summary>
        public string IsRightSensorCheckboxLabel
        {
            get
            {
                string lblText = "";
                if (this.CurrentRecordData != null &&
                    this.CurrentRecordData.DeviceSetInfo != null)
                {
                    if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
                    {
                        lblText = GetPluginStringResource("IsSeatMatSensorCheckbox_Label");
                    }
                    else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
                    {
                        lblText = GetPluginStringResource("IsRightPlantaPressSensorCheckbox_Label");
                    }
                }
                return lblText;
            }
        }

        public string IsRightSensorCheckboxTooltip
        {
            get
            {
                string tooltipText = "";
                if (this.CurrentRecordData != null &&
                    this.CurrentRecordData.DeviceSetInfo != null)
                {
                    if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
                    {
                        tooltipText = GetPluginStringResource("IsSeatMatSensorCheckbox_Tooltip");
                    }
                    else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
                    {
                        tooltipText = GetPluginStringResource("IsRightPlantaPressSensorCheckbox_Tooltip");
                    }
                }
                return tooltipText;
            }
        }
        /// <summary>
        /// An unsupported sensor setup always gets the unsupported text; otherwise the text follows
        /// the selected type, with PDF also covering any unknown value.
        /// </summary>
        public string CamDialogDescription
        {
            get
            {
                string camDlgDescriptionText = "";

                if (AreSensorsSupported)
                {

                    switch (SelectedCamType)
                    {
                        case eCamType.PDF:
                        default:
                            camDlgDescriptionText = GetPluginStringResource("CamDialogDescription_PDF_Text");
                            break;
                        case eCamType.STL:
                            camDlgDescriptionText = GetPluginStringResource("CamDialogDescription_STL_Text");
                            break;
                    }

                }
                else
                {
                    camDlgDescriptionText = GetPluginStringResource("CamDialogDescription_Unsupported_Text");
                }

                return camDlgDescriptionText;
            }
        }

        private void CamTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo index maps straight to the enum value, so the list order must match the
            // enum order, with index 0 giving PDF.
            SelectedCamType = (eCamType)CamTypeComboBox.SelectedIndex;
        }

        /// <summary>
        /// Enables export only when the plugin is initialized and started, master and record data
        /// are present, the sensors are supported and at least one sensor checkbox is checked.
        /// </summary>
        public bool CanGeneratePdfExport
        {
            get
            {
                return IsPluginInitialized && IsPluginStarted && this.CurrentMasterData != null && this.CurrentRecordData != null &&
                    AreSensorsSupported &&
                    (
                        IsLeftSensorCheckboxChecked || IsRightSensorCheckboxChecked
                    );
            }
        }

        private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // refresh form if visibility changed from hidden to visible (to update 'isCAMExport_xx_Defined' values)
            if ((bool)e.NewValue == true && (bool)e.OldValue == false)
            {
                this.ContentDialog_LoadedAsync(sender, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// The primary button creates and saves the PDF.
        /// </summary>
        private async void ContentDialog_PrimaryButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.OptionSelectionFinished(PdfOptionsDialogResult.Create);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("ContentDialog_PrimaryButtonClick(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// The secondary button cancels, which reports an unsuccessful finish to the host.
        /// </summary>
        private async void ContentDialog_SecondaryButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.OptionSelectionFinished(PdfOptionsDialogResult.Cancel);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("ContentDialog_SecondaryButtonClick(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// The tertiary button creates the PDF and opens a mail window with it attached.
        /// </summary>
        private async void ContentDialog_TertiaryButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.OptionSelectionFinished(PdfOptionsDialogResult.Send);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("ContentDialog_TertiaryButtonClick(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// The store button goes through the same content build, but GeneratePdfReport handles only
        /// Create and Send, so this choice finishes as unsuccessful.
        /// </summary>
        private async void ContentDialog_StoreButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.OptionSelectionFinished(PdfOptionsDialogResult.Store);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("ContentDialog_StoreButtonClick(...) failed unexpected!", ex);
            }
        }
#endregion
    }
}
