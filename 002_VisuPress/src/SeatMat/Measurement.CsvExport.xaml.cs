/*
 * Exports the current measurement record of the seat-mat page as CSV files, and also backs the
 * scan-rate buttons, the scan-rate tooltip and the app bar toggle states. StartCsvExport allows
 * one export start at a time through ExportCsvLock and IsExportCsvLockStarted, pauses playback and
 * opens the CSV options screen with CsvOptionsScreenInit and CsvOptionsScreenFinishedAsync as
 * callbacks; on OK the latter calls ExportCsvRecordData. The Save… helpers and ExportCopCSV each
 * build a whole CSV text in a StringBuilder, starting with a "sep =" line and a header row, then
 * write it in one call, and they log exceptions and return false. Progress during export reaches
 * the wait screen through ShowCsvExportPercent and ShowCsvExportPercentParallel.
 * ToggleAppBarButton sets the enabled, highlight and blink states of the record, live and history
 * buttons on the dispatcher.
 */
using Direct2D;
using FtdiCommunication;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress;
using VisuPressPlugins;
using Logger = VisuPress.Logging.Logger;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.ComponentModel.Design;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using Microsoft.Web.WebView2.Core;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaktionslogik für SeatMatMeasurementPage.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, 
        ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region Properties

        /// <summary>
        /// This handler and the next one set ScanRateInHz straight to one of its bounds,
        /// MaxScanRateInHz here and MinScanRateInHz below, without stepping through values in
        /// between.
        /// </summary>
        private void MaxScanRateButton_Click(object sender, RoutedEventArgs e)
        {
            ScanRateInHz = MaxScanRateInHz;
        }

        private void MinScanRateButton_Click(object sender, RoutedEventArgs e)
        {
            ScanRateInHz = MinScanRateInHz;
        }

        /// <summary>
        /// The label is rebuilt from localized resources on every read. It holds the caption, then
        /// the rate rounded to whole hertz by "F0", then the unit suffix with no space before it.
        /// For example, 49.6 Hz gives the caption, a space, "50" and the suffix.
        /// </summary>
        public string ScanRateSliderLabel
        {
            get
            {
                string frequency = ScanRateInHz.ToString("F0");
                string suffix = GetPageStringResource("ScanRateOptionUnitHertzText");

                return $"{GetPageStringResource("MeasuringFrequency")} {frequency}{suffix}";
            }
        }


        /// <summary>
        /// While the flyout is open, only the close hint is shown. Otherwise the base tooltip is
        /// shown, and the frequency-button hint is added on a new line while live or record mode
        /// runs or live mode is starting, but not while play mode is starting.
        /// </summary>
        public string ScanRateOptionTooltip_Text
        {
            get
            {
                if (ScanRateOption_Flyout.IsOpen)
                    return GetPageStringResource("ScanRateOptionButtonToolTip_Content_CloseOption");

                string result = MeasureFreq_Tooltip;
                if (IsLiveModeRunning || IsRecordModeRunning || StartingLiveMode)
                {
                    if (!StartingPlayMode)
                    {
                        result += Environment.NewLine;
                        result += Properties.SeatMatMeasurementPage.MeasuringFrequencyButtonHint;
                    }
                }

                return result;
            }        
        }

        /// <summary>
        /// There is no backing field: the state lives in ScanRateOptionButton itself, so
        /// ToggleAppBarButton and bindings switch the real control through this property.
        /// </summary>
        public bool ScanRateOptionButton_IsEnabled
        {
            get
            {
                return ScanRateOptionButton.IsEnabled;
            }
            set
            {
                ScanRateOptionButton.IsEnabled = value;
            }
        }
        #endregion

        /// <summary>
        /// Opens the options screen directly, without the single-start lock and playback pause that
        /// StartCsvExport performs first.
        /// </summary>
        private void StartCsvOptionsScreen()
        {
            ShowCSVOptionsScreen(CsvOptionsScreenInit, CsvOptionsScreenFinishedAsync);
        }

        /// <summary>
        /// The options screen receives the tare state, boxed as object, when it opens.
        /// </summary>
        private object CsvOptionsScreenInit()
        {
            return IsTaraSet;
        }


        /// <summary>
        /// Returns true whenever the screen hands back a MessageBoxResult, whatever its value and
        /// even when the export itself fails. It returns false for null, for any other result type
        /// and for an exception. The finally block closes the options screen and hides the wait
        /// screen on every path, early returns included.
        /// </summary>
        private async Task<bool> CsvOptionsScreenFinishedAsync(object screenResult)
        {
            try
            {
                // A null result means the screen closed without an answer; the finally block still
                // cleans up.
                if (screenResult == null)
                    return false;


                // The exact type must match, since the result arrives as a boxed enum value.
                if (screenResult.GetType() == typeof(MessageBoxResult))
                {
                    switch ((MessageBoxResult)screenResult)
                    {
                        case MessageBoxResult.OK:
                            // Only OK starts the export. A failed export is logged but not
                            // reported to the user, and the method still returns true.
                            bool retVal = await ExportCsvRecordData();

                            if (!retVal)
                                Logger.LogError($"ExportCsvRecordData() failed!");

                            break;

                        case MessageBoxResult.Cancel:
                            break;
                        default:
                            break;
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // After the exception is logged, control falls through the finally block to the
                // closing return false.
                await Logger.LogExceptionAsync("CsvOptionsScreenFinishedAsync(...) failed!", ex);
            }
            finally
            {
                CloseCSVOptionsScreen();

                HideWaitScreen();
            }

            return false;
        }

        /// <summary>
        /// Returns true when the options screen was opened, and also when another start is already
        /// in progress. It returns false when there is no current record or an exception occurs.
        /// </summary>
        private async Task<bool> StartCsvExport()
        {
            lock (ExportCsvLock)
            {
                // A second start while one is running returns true without doing anything, so
                // callers cannot tell it apart from a real start.
                if (IsExportCsvLockStarted)
                    return true;

                // The flag is set and the button disabled inside the lock, so the check and the
                // claim happen as one step.
                IsExportCsvLockStarted = true;

                ExportCsvDataButton_IsEnabled = false;
            }

            try
            {

                //Pause record data view, if it is running, before exporting data!
                await Dispatcher.InvokeAsync(async () =>
                {
                    // only pause record data preview, if import run finished!
                    if (IsPlaying)
                    {
                        Pause_PlayView();

                        // wait for pause movement is running and pause time slider movement finished
                        await Task.Delay(500);
                    }
                });

                // Without a current record nothing opens and false is returned; the finally block
                // still releases the flag.
                if (CurrentDataRecord != null)
                {
                    // Uses the same init and finished callbacks as StartCsvOptionsScreen.
                    ShowCSVOptionsScreen(CsvOptionsScreenInit, CsvOptionsScreenFinishedAsync);

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any exception is logged and also shown to the user in an error dialog with
                // localized title and text.
                Logger.LogException("Exporting record as CSV files failed!", ex);

                ErrorMessageDialog errorDlg = new ErrorMessageDialog(GetPageStringResource("ExportCsvFailedDialogText"), GetPageStringResource("ExportCsvFailedDialogTitle"));
                errorDlg.Show();

                return false;
            }
            finally
            {
                // This reset runs on every path, so the export button becomes usable again after
                // success, after no record and after an exception.
                IsExportCsvLockStarted = false;

                ExportCsvDataButton_IsEnabled = true;
            }

        }


        /// <summary>
        /// msg carries the device number as text, and Convert.ToInt32 throws if it is not numeric.
        /// The percentage is stored per device, and both device 0 and device 1 are always shown, so
        /// the array needs at least two slots. For example, msg "1" and 40 with device 0 at 75
        /// shows "... Device0 (75%), Device1 (40%)" using the localized device names.
        /// </summary>
        public async Task ShowCsvExportPercentParallel(string msg, int percentLoaded)
        {
            var devNr = Convert.ToInt32(msg);

            m_arrPercFinished_Parallel[devNr] = percentLoaded;

            string strWaitScreenMessage = GetPageStringResource("WaitScreenMsg_CreatingExport") + " {0} ({1}%), {2} ({3}%)";
            await ChangeWaitScreenMessage(string.Format(strWaitScreenMessage, GetPageStringResource("Device0_Text"), m_arrPercFinished_Parallel[0],
                GetPageStringResource("Device1_Text"), m_arrPercFinished_Parallel[1]), 0);

            // Awaiting a one-millisecond delay yields control briefly after each progress update.
            await Task.Delay(1);
        }

        /// <summary>
        /// Single-device variant: any device number other than 1 shows the device 0 name. The
        /// message goes to the main window's wait screen rather than the page's own. For example,
        /// msg "1" and 20 shows "... Device1 (20%)".
        /// </summary>
        public async Task ShowCsvExportPercent(string msg, int percentLoaded)
        {
            var devNr = Convert.ToInt32(msg);

            var displayDevTxt = GetPageStringResource("Device0_Text");

            if (devNr == 0)
                displayDevTxt = GetPageStringResource("Device0_Text");
            else if (devNr == 1)
                displayDevTxt = GetPageStringResource("Device1_Text");

            string strWaitScreenMessage = GetPageStringResource("WaitScreenMsg_CreatingExport") + " {0} ({1}%)";
            await TackMainWindow.ChangeWaitScreenMessage(string.Format(strWaitScreenMessage, displayDevTxt, percentLoaded), 0, null);

            await Task.Delay(1);
        }

        /// <summary>
        /// Writes the overall raw and/or tared statistics of device 0 next to exportFilePath. It
        /// returns true when nothing is to be written, that is with no record or both flags false,
        /// and returns false only on an exception.
        /// </summary>
        private async Task<bool> SaveCompleteStatisticFiles(string exportFilePath, bool doWrite_StatisticValues_Raw, bool doWrite_StatisticValues_Tared, bool bUseAbsoluteTimeStamps = false, string delimiter = ";")
        {

            //Suffix for statistic values for all sensors overall
            try
            {
                if (CurrentDataRecord != null && (doWrite_StatisticValues_Raw || doWrite_StatisticValues_Tared) == true)
                {
                    // The output names come from the chosen path. For example, "C:\x\rec.csv" with
                    // relative time stamps gives "rec AllSensors
                    // StartTime(…)_CompleteStatisticsRaw.csv" in "C:\x", with the record start
                    // time inside the parentheses.
                    string fileName = Path.GetFileNameWithoutExtension(exportFilePath);
                    string fileExt = Path.GetExtension(exportFilePath);
                    string path = Path.GetDirectoryName(exportFilePath);
                    string tsString = "";

                    // The start-time tag is added only for relative time stamps. Its colons are
                    // replaced by dots because Windows file names cannot contain colons.
                    if (!bUseAbsoluteTimeStamps)
                        tsString = string.Format(" StartTime({0})", CurrentDataRecord.TimeStamp.AsExactUtcTimestampString()).Replace(":", ".");

                    string complStatisticsRawFileName = fileName + " AllSensors" + tsString + "_CompleteStatisticsRaw" + fileExt;
                    string complStatisticsTaredFileName = fileName + " AllSensors" + tsString + "_CompleteStatisticsTared" + fileExt;

                    string complStatisticsFilePath = Path.Combine(path, complStatisticsRawFileName);
                    string complStatisticsTaredFilePath = Path.Combine(path, complStatisticsTaredFileName);

                    StringBuilder csvFileCompleteStatistics = new StringBuilder();
                    csvFileCompleteStatistics.AppendLine("sep =" + delimiter);
                    // The header has a single device column, which matches the [0] indexing of
                    // every statistic below.
                    var csvStatisticsHeaderLine = "StatisticLabel" + $"{delimiter}{GetPageStringResource("Device0_Text")}";
                    csvFileCompleteStatistics.AppendLine(csvStatisticsHeaderLine);


                    // Values are written with two decimals in the current culture, so the decimal
                    // separator follows the user's settings.
                    csvFileCompleteStatistics.AppendLine("MaximumPressure" + delimiter + $"{m_RawOverallMaxPressure[0].ToString("F2", CultureInfo.CurrentCulture)}");

                    csvFileCompleteStatistics.AppendLine("MinimumPressure" + delimiter + $"{m_RawOverallMinPressure[0].ToString("F2", CultureInfo.CurrentCulture)}");

                    csvFileCompleteStatistics.AppendLine("AveragePressure" + delimiter + $"{m_RawOverallAvgPressure[0].ToString("F2", CultureInfo.CurrentCulture)}");

                    csvFileCompleteStatistics.AppendLine("PressureAreaPercent" + delimiter +$"{ m_RawOverallAvgPressureArea[0].ToString("F2", CultureInfo.CurrentCulture)}");

                    csvFileCompleteStatistics.AppendLine("PressureAreaCm2" + delimiter + $"{m_RawOverallAvgPressureAreaCM2[0].ToString("F2", CultureInfo.CurrentCulture)}");



                    // Both documents are always built; the two flags only decide which of them is
                    // written.
                    StringBuilder csvFileCompleteStatisticsTared = new StringBuilder();
                    csvFileCompleteStatisticsTared.AppendLine("sep =" + delimiter);

                    csvFileCompleteStatisticsTared.AppendLine(csvStatisticsHeaderLine);
                    csvFileCompleteStatisticsTared.AppendLine("MaximumPressure" + delimiter + $"{m_TaredOverallMaxPressure[0].ToString("F2", CultureInfo.CurrentCulture)}");

                    csvFileCompleteStatisticsTared.AppendLine("MinimumPressure" +  delimiter + $"{m_TaredOverallMinPressure[0].ToString("F2", CultureInfo.CurrentCulture)}");

                    csvFileCompleteStatisticsTared.AppendLine("AveragePressure" + delimiter + $"{m_TaredOverallAvgPressure[0].ToString("F2", CultureInfo.CurrentCulture)}");

                    csvFileCompleteStatisticsTared.AppendLine("PressureAreaPercent" + delimiter + $"{m_TaredOverallAvgPressureArea[0].ToString("F2", CultureInfo.CurrentCulture)}");

                    csvFileCompleteStatisticsTared.AppendLine("PressureAreaCm2" + delimiter + $"{m_TaredOverallAvgPressureAreaCM2[0].ToString("F2", CultureInfo.CurrentCulture)}");



                    if (doWrite_StatisticValues_Raw)
                    {
                        // StreamWriter(path) creates the file or overwrites an existing one.
                        using (StreamWriter sw = new StreamWriter(complStatisticsFilePath))
                        {
                            await sw.WriteAsync(csvFileCompleteStatistics.ToString());
                        }
                    }

                    if (doWrite_StatisticValues_Tared)
                    {
                        using (StreamWriter sw = new StreamWriter(complStatisticsTaredFilePath))
                        {
                            await sw.WriteAsync(csvFileCompleteStatisticsTared.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveCompleteStatisticFiles() failed! Could not create complete statistic files!", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one row per sensor cell of visualizer visIdx with its pixel position, plus
        /// millimetre positions when they are available. It returns true only after the write
        /// completes. Any exception, including a missing visualizer or a null pixel list, is logged
        /// and gives false.
        /// </summary>
        private async Task<bool> SaveSensorPositionFile(string filePath, int visIdx, string delimiter = ";")
        {
            bool bRes = false;
            try
            {
                bool b_RWPositionExist = false;

                SensorVisualizationBase viz = VizViewSingleton.GetVisualizer(visIdx);

                List<Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F> sensorPixelCoords = viz.SensorCoordinatesList;
                List<Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F> sensorMMCoords = viz.RealSensorCoordinatesList;
    

                StringBuilder csvFileSensorPositions = new StringBuilder();

                csvFileSensorPositions.AppendLine("sep =" + delimiter);
                var csvHeaderLine = "CellIndex(zero-based)" + delimiter + "X-PixelCoordinate" + delimiter + "Y-PixelCoordinate";

                // The millimetre columns are added only when both lists exist and have the same
                // length, so index i is valid in both lists inside the loop.
                if (sensorMMCoords != null && sensorPixelCoords != null && sensorMMCoords.Count == sensorPixelCoords.Count)
                {
                    b_RWPositionExist = true;
                    csvHeaderLine +=  delimiter + "X-Coordinate(mm)" + delimiter + "Y-Coordinate(mm)";
                }

                csvFileSensorPositions.AppendLine(csvHeaderLine);

                //now add all the coordinates to the document
                for (int i = 0; i < sensorPixelCoords.Count; i++)
                {
                    var pxCoords = sensorPixelCoords[i];

                    String realWorldMmCoords = "";

                    if (b_RWPositionExist)
                    {
                        var mmCoords = sensorMMCoords[i];
                        realWorldMmCoords =  delimiter + mmCoords.X.ToString("G", CultureInfo.CurrentCulture)+ delimiter + mmCoords.Y.ToString("G", CultureInfo.CurrentCulture);
                    }


                    // With delimiter ";" and an English culture, cell 3 at pixel (12.5, 40) and
                    // (25, 80) mm gives "3;12.5;40;25;80". Under a culture with a decimal comma,
                    // "G" writes "12,5" instead.
                    var lineToAdd = i.ToString() + delimiter + pxCoords.X.ToString("G", CultureInfo.CurrentCulture) + delimiter + pxCoords.Y.ToString("G", CultureInfo.CurrentCulture) + realWorldMmCoords ;

                    csvFileSensorPositions.AppendLine(lineToAdd);
                }

                //write to DataStream
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    await sw.WriteAsync(csvFileSensorPositions.ToString());

                    bRes = true;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveSensorPositionFile(...) failed unexpected!", ex);
            }

            return bRes;
        }

        /// <summary>
        /// Same layout as the sensor position file, but for the sensor contour points. Pixel
        /// coordinates are truncated to whole numbers, while millimetre values keep their "G"
        /// format.
        /// </summary>
        private async Task<bool> SaveSensorContourFile(string filePath, int visIdx, string delimiter = ";")
        {
            bool bRes = false;
            try
            {
                bool b_RWPositionExist = false;

                SensorVisualizationBase viz = VizViewSingleton.GetVisualizer(visIdx);
                var ptList = viz.SensorContourPointList;
                var rwPtsList = viz.RealSensorContourPointList;


                StringBuilder csvSensorContourPoints = new StringBuilder();

                csvSensorContourPoints.AppendLine("sep =" + delimiter);
                var csvHeaderLine = "ContourPointIndex(zero-based)" + delimiter + "X-PixelCoordinate" + delimiter + "Y-PixelCoordinate";

                // As in the position file, the millimetre columns require both lists and equal
                // counts.
                if (rwPtsList != null && ptList != null && rwPtsList.Count == ptList.Count)
                {
                    b_RWPositionExist = true;
                    csvHeaderLine +=  delimiter + "X-Coordinate(mm)" + delimiter + "Y-Coordinate(mm)";
                }

                csvSensorContourPoints.AppendLine(csvHeaderLine);

                // This check comes after the header is built. With no contour points, nothing is
                // written and false is returned.
                if (ptList == null)
                    return false;

                //now add all the coordinates to the document
                for (int i = 0; i < ptList.Count; i++)
                {
                    var pxCoords = ptList[i];

                    String realWorldMmCoords = "";

                    if (b_RWPositionExist)
                    {
                        var mmCoords = rwPtsList[i];
                        realWorldMmCoords = delimiter + mmCoords.X.ToString("G", CultureInfo.CurrentCulture) + delimiter + mmCoords.Y.ToString("G", CultureInfo.CurrentCulture);
                    }


                    // The int cast truncates toward zero, so 12.9 becomes 12 and -0.5 becomes 0.
                    var lineToAdd = i.ToString() + delimiter + ((int)pxCoords.X).ToString() + delimiter + ((int)pxCoords.Y).ToString() + realWorldMmCoords;

                    csvSensorContourPoints.AppendLine(lineToAdd);
                }

                //write to DataStream
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    await sw.WriteAsync(csvSensorContourPoints.ToString());

                    bRes = true;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveSensorContourFile(...) failed unexpected!", ex);
            }

            return bRes;
        }

        /// <summary>
        /// Copies an embedded application resource to outputFilePath on a thread-pool thread, but
        /// only if the target does not exist yet, so an existing file is kept unchanged. It returns
        /// whether the target exists afterwards, which means it is also true when the file was
        /// already there.
        /// </summary>
        private async Task<bool> SaveResourceFile(string resFileName, string outputFilePath)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    if (!File.Exists(outputFilePath))
                    {
                        // The resource URI comes from
                        // FileAndFolderHelper.GetAssemblyResourceFilePath and is opened through
                        // Application.GetResourceStream.
                        using (BinaryReader binReader = new BinaryReader(Application.GetResourceStream(new Uri(FileAndFolderHelper.GetAssemblyResourceFilePath(resFileName))).Stream))
                        {
                            if (binReader != null)
                            {
                                // CreateNew throws if the file appears between the existence check
                                // and this line; that case is logged and returns false.
                                using (FileStream fileStream = new FileStream(outputFilePath, FileMode.CreateNew))
                                {
                                    // Copies byte by byte, one ReadByte per byte of the stream
                                    // length.
                                    for (int i = 0; i < binReader.BaseStream.Length; i++)
                                    {
                                        fileStream.WriteByte(binReader.ReadByte());
                                    }
                                    fileStream.Close();
                                }
                            }
                        }
                    }

                    return File.Exists(outputFilePath);
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("SaveResourceFile(...) failed unexpected!", ex);
                }

                return false;
            });
        }

        /// <summary>
        /// Encodes the bitmap as a single-frame PNG. When overwriting is allowed, FileMode.Create
        /// replaces any existing file. When it is not, an existing file makes the method return
        /// false without touching it. After a save, the result is whether the file exists; an
        /// exception is logged and gives false.
        /// </summary>
        private async Task<bool> SaveImageAsPngFile(string outputFilePath, BitmapSource image, bool overwriteExistingFile = true)
        {
            try
            {
                if (overwriteExistingFile)
                {
                    using (FileStream stream5 = new FileStream(outputFilePath, FileMode.Create))
                    {
                        PngBitmapEncoder encoder5 = new PngBitmapEncoder();
                        encoder5.Frames.Add(BitmapFrame.Create(image));
                        encoder5.Save(stream5);
                    }

                    return File.Exists(outputFilePath);
                }
                else
                {
                    if (!File.Exists(outputFilePath))
                    {
                        using (FileStream stream5 = new FileStream(outputFilePath, FileMode.Create))
                        {
                            PngBitmapEncoder encoder5 = new PngBitmapEncoder();
                            encoder5.Frames.Add(BitmapFrame.Create(image));
                            encoder5.Save(stream5);
                        }

                        return File.Exists(outputFilePath);
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveImageFile(...) failed unexpected!", ex);
            }

            return false;
        }

        /// <summary>
        /// Writes the centre of pressure of each frame of the record as raw and/or tared CSV files
        /// next to exportFilePath ("_CopPointsRaw" and "_CopPointsTared" added to its name). The
        /// points are taken from the visualizer as the frame rendering takes them and scaled to
        /// -100..+100 around the middle of the visualization. It returns true even when nothing is
        /// written; it returns false without a path or delimiter and on an exception.
        /// </summary>
        /// <param name="exportFilePath">File path chosen for the export</param>
        /// <param name="doWrite_CopPoints_Raw">Write the raw COP file</param>
        /// <param name="doWrite_CopPoints_Tared">Write the tared COP file</param>
        /// <param name="bUseAbsoluteTimeStamps">Time stamps as "dd.MM.yyyy HH:mm:ss.fff Z" instead of milliseconds since the record start</param>
        /// <param name="delimiter">csv separator</param>
        /// <returns></returns>
        private async Task<bool> ExportCopCSV(string exportFilePath, bool doWrite_CopPoints_Raw, bool doWrite_CopPoints_Tared, bool bUseAbsoluteTimeStamps = false, string delimiter = ";")
        {
            if (exportFilePath == null)
                return false;
            if (delimiter == null)
                return false;

            try
            {
                // Both the data stream and the visualizer are fixed to index 0, so only the first
                // device is exported.
                int streamIdx = 0;
                int deviceVisIdx = 0;

                // The visualizer must be initialized, because its image size and its mass-point
                // calculation drive every row.
                if (CurrentDataRecord != null && (doWrite_CopPoints_Raw || doWrite_CopPoints_Tared)
                    && VizViewSingleton != null && VizViewSingleton.IsVisualizerInitialized(deviceVisIdx))
                {
                    string fileName = Path.GetFileNameWithoutExtension(exportFilePath);
                    string fileExt = Path.GetExtension(exportFilePath);
                    string path = Path.GetDirectoryName(exportFilePath);
                    string copRawFilePath = Path.Combine(path, fileName + "_CopPointsRaw" + fileExt);
                    string copTaredFilePath = Path.Combine(path, fileName + "_CopPointsTared" + fileExt);

                    SensorVisualizationBase visualizer = VizViewSingleton.GetVisualizer(deviceVisIdx);
                    // The threshold parameters of stream 0 are used for both the raw and the tared
                    // calculation.
                    var thrshPara = CurrentDataRecord.SensorThresholdParameters[streamIdx];

                    StringBuilder csvCopRaw = new StringBuilder();
                    csvCopRaw.AppendLine("sep =" + delimiter);
                    StringBuilder csvCopTared = new StringBuilder();
                    csvCopTared.AppendLine("sep =" + delimiter);
                    // Both files share one header, whose time column name depends on the chosen
                    // time stamp format.
                    string headerLine = (bUseAbsoluteTimeStamps ? "Timestamp(0:dd.MM.yyyy HH:mm:ss.fff Z)" : "Timestamp(ms)") + delimiter + "X-ScaledCoordinate" + delimiter + "Y-ScaledCoordinate";
                    csvCopRaw.AppendLine(headerLine);
                    csvCopTared.AppendLine(headerLine);

                    // The middle of the visualization and every point get the same vertical flip,
                    // so Y grows upwards; both axes are scaled by the larger half of the image.
                    var visSize = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.SizeF((float)visualizer.VisualizationImageSize.Width, (float)visualizer.VisualizationImageSize.Height);
                    // The middle is built from half the width and half the height and then put
                    // through the same orientation correction as each point, so it can serve as
                    // the new origin.
                    var middlePt = SensorVisualizationBase.CorrectPixelOrientation(false, true, new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(visSize.Width / 2.0f, visSize.Height / 2.0f), visSize);

                    // Each entry of the frameset gives one row in each file; frame.Key is the
                    // TimeSpan offset from the record start.
                    foreach (var frame in CurrentDataRecord.SensorValuesFramesets[streamIdx])
                    {
                        // Relative time stamps are the frame's milliseconds since the record start.
                        string strTimestamp = bUseAbsoluteTimeStamps
                            ? string.Format("{0:dd.MM.yyyy HH:mm:ss.fff Z}", new DateTimeOffset(CurrentDataRecord.TimeStamp + frame.Key))
                            : frame.Key.TotalMilliseconds.ToString();

                        // Raw and tared centre of pressure as the analysis takes them; a frame
                        // without load gets (-1, -1) as there.
                        Point ptRaw = visualizer.FastCalculateCurrentMasspoint(frame.Value, thrshPara, false) ?? new Point(-1, -1);
                        Point ptTared = visualizer.FastCalculateCurrentMasspoint(frame.Value, thrshPara, true) ?? new Point(-1, -1);

                        // The (-1, -1) fallback is not written as -1. It goes through the same
                        // flip and scaling as a real point.
                        var scaledPtRaw = ConvertPointToScaled4SectorCoordinateSystem(SensorVisualizationBase.CorrectPixelOrientation(false, true, new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F((float)ptRaw.X, (float)ptRaw.Y), visSize), middlePt, 100.0d);
                        var scaledPtTared = ConvertPointToScaled4SectorCoordinateSystem(SensorVisualizationBase.CorrectPixelOrientation(false, true, new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F((float)ptTared.X, (float)ptTared.Y), visSize), middlePt, 100.0d);

                        // Coordinates are written with one decimal in the current culture.
                        csvCopRaw.AppendLine(strTimestamp + delimiter + scaledPtRaw.X.ToString("F1", CultureInfo.CurrentCulture) + delimiter + scaledPtRaw.Y.ToString("F1", CultureInfo.CurrentCulture));
                        csvCopTared.AppendLine(strTimestamp + delimiter + scaledPtTared.X.ToString("F1", CultureInfo.CurrentCulture) + delimiter + scaledPtTared.Y.ToString("F1", CultureInfo.CurrentCulture));
                    }

                    // Both documents are always filled; only the flagged ones are written, and an
                    // existing file with the same name is overwritten.
                    if (doWrite_CopPoints_Raw)
                    {
                        using (StreamWriter sw = new StreamWriter(copRawFilePath))
                        {
                            await sw.WriteAsync(csvCopRaw.ToString());
                        }
                    }

                    if (doWrite_CopPoints_Tared)
                    {
                        using (StreamWriter sw = new StreamWriter(copTaredFilePath))
                        {
                            await sw.WriteAsync(csvCopTared.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ExportCopCSV() failed! Could not create COP export files!", ex);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Moves the origin to ptNewOrigin by subtracting it, then passes each offset through a
        /// Scaler built on -max..max to give a value in the -scaleFactor..scaleFactor range. max is
        /// the larger of the origin's X and Y, so both axes share one range. For example, with
        /// origin (200, 150), max is 200 and a point at (300, 150) has the offset (100, 0) before
        /// scaling.
        /// </summary>
        private Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F ConvertPointToScaled4SectorCoordinateSystem(Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F ptInput, Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F ptNewOrigin, double scaleFactor)
        {
            Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F rel_pt = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(ptInput.X - ptNewOrigin.X, ptInput.Y - ptNewOrigin.Y);
            double max = Math.Max(ptNewOrigin.X, ptNewOrigin.Y);
            Scaler scaler = new Scaler(-1 * max, max);

            return new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F((float)scaler.ScaleValue(rel_pt.X, -1 * scaleFactor, scaleFactor), (float)scaler.ScaleValue(rel_pt.Y, -1 * scaleFactor, scaleFactor));
        }

        /// <summary>
        /// Runs on the dispatcher at Render priority and sets the related button states for
        /// RecordDataButton, LiveViewButton or HistoryViewButton. Any other button is ignored. The
        /// history branch calls this method again for the live view button with the opposite
        /// status.
        /// </summary>
        private async Task ToggleAppBarButton(Button btn, ToggleStatus toggleStatus)
        {
            await Dispatcher.Invoke(async () =>
            {
                if (btn.Equals(RecordDataButton))
                {
                    // While recording, the record button gets a highlight, the live, history and
                    // play buttons are switched off and disabled, and the record option and
                    // scan-rate buttons are locked so settings cannot change mid-recording.
                    if (toggleStatus == ToggleStatus.On)
                    {
                        RecordDataButton.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordButtonGridWithOption.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordDataButton.Foreground = new SolidColorBrush(Colors.Black);
                        HighlightingButton(RecordDataButton, null, 0, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.OrangeRed), 1);
                        SetToggleStateForBlinkingCmdBarButton(LiveViewButton, ToggleStatus.Off);
                        SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, ToggleStatus.Off);
                        ToggleButton(PlayPauseButton, ToggleStatus.Off);
                        LiveViewButton_IsEnabled = false;
                        HistoryViewButton_IsEnabled = false;
                        PlayPauseButton.IsEnabled = false;
                        RecordButtonOption_IsEnabled = false;
                        ScanRateOptionButton_IsEnabled = false;
                        DehighlightingButton(DownloadRecordDataButton);
                        DehighlightingButton(LiveViewButton);
                        DehighlightingButton(HistoryViewButton);

                        NotifyPropertyChanged("RecordButtonOptionTooltip_Text");

                    }
                    else
                    {
                        // When recording stops, the live view, record option and scan-rate buttons
                        // are enabled again. The history view stays disabled here and the play
                        // button is not re-enabled.
                        if (IsButtonHighlighted(RecordDataButton))
                            DehighlightingButton(RecordDataButton);

                        RecordDataButton.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordButtonGridWithOption.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        ToggleButton(LiveViewButton, ToggleStatus.Off);
                        ToggleButton(HistoryViewButton, ToggleStatus.Off);
                        ToggleButton(PlayPauseButton, ToggleStatus.Off);
                        LiveViewButton_IsEnabled = true;
                        HistoryViewButton_IsEnabled = false;
                        RecordButtonOption_IsEnabled = true;
                        ScanRateOptionButton_IsEnabled = true;

                        NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                    }

                    // The record button itself stays enabled in both states, so recording can be
                    // stopped.
                    RecordDataButton_IsEnabled = true;
                }
                else if (btn.Equals(LiveViewButton))
                {
                    // Highlights are cleared first so that the toggle state set below starts from
                    // a neutral look.
                    if (IsButtonHighlighted(LiveViewButton))
                    {
                        DehighlightingButton(DownloadRecordDataButton);
                        DehighlightingButton(LiveViewButton);

                        DehighlightingButton(HistoryViewButton);
                    }
                    if (IsButtonHighlighted(RecordDataButton))
                    {
                        DehighlightingButton(RecordDataButton);
                    }

                    RecordDataButton.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                    RecordButtonGridWithOption.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;

                    // Live on enables recording and disables playback. Live off does the reverse
                    // and makes the history button blink instead.
                    if (toggleStatus == ToggleStatus.On)
                    {

                        RecordDataButton_IsEnabled = true;
                        RecordButtonOption_IsEnabled = true;
                        ScanRateOptionButton_IsEnabled = true;
                        PlayPauseButton.IsEnabled = false;
                        SetToggleStateForBlinkingCmdBarButton(LiveViewButton, ToggleStatus.On);
                        SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, ToggleStatus.Off);
                    }
                    else
                    {
                        RecordDataButton_IsEnabled = false;
                        RecordButtonOption_IsEnabled = false;
                        ScanRateOptionButton_IsEnabled = false;
                        PlayPauseButton.IsEnabled = true;
                        SetToggleStateForBlinkingCmdBarButton(LiveViewButton, ToggleStatus.Off);
                        SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, ToggleStatus.On);
                    }
                    LiveViewButton_IsEnabled = true;

                    // The history view is enabled only when stored records exist.
                    if (await HasRecords())
                        HistoryViewButton_IsEnabled = true;
                    else
                        HistoryViewButton_IsEnabled = false;
                }
                else if (btn.Equals(HistoryViewButton))
                {
                    // History on means live off and the reverse. The nested call already sets the
                    // history blink state, and it is then set again here.
                    if (toggleStatus == ToggleStatus.On)
                    {
                        await ToggleAppBarButton(LiveViewButton, ToggleStatus.Off);
                        SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, ToggleStatus.On);
                    }
                    else
                    {
                        await ToggleAppBarButton(LiveViewButton, ToggleStatus.On);
                        SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, ToggleStatus.Off);
                    }
                }
            }, DispatcherPriority.Render);
        }
    }
}
