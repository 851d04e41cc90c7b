/*
 * Writes a record's export files and switches the page's toolbar buttons between recording, live
 * and history modes. The statistics and centre-of-pressure exports read shared page state:
 * CurrentDataRecord, the overall raw and tared statistic arrays, the per-frame mass-point arrays
 * and the two device visualizers in VizViewSingleton. The sensor position and contour exports take
 * a single visualizer index instead. Each export builds its CSV text in memory, then writes it
 * with a StreamWriter that replaces any existing file, and reports failure by logging and
 * returning false. ToggleAppBarButton runs every state change on the UI dispatcher. Toggling the
 * history button works by toggling the live view button the opposite way.
 */
namespace VisuPress.PlantaPress
{
    using Direct2D;
    using Helpers;
    using Helpers.Extensions;
    using MasterDataComponents;
    using MeasuringComponents;
    using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
    using Microsoft.Xaml.Behaviors;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Resources;
    using System.Windows.Shapes;
    using System.Xml.Serialization;
    using Talmevio.AppConstructionKit.AppPage;
    using VisuPress.Logging;
    using VisuPressPlugins;

    public partial class Measurement : PlantaPressPageBase, IVisuPressPage,
    Talmevio.AppConstructionKit.AppPage.ITranslation, Talmevio.AppConstructionKit.AppPage.ILoadFiles, ISupportDataVisualization2Plugin,
    ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin,
    ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin,
    ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin,
    ISupportRecordDataComparisionPlugin
    {

        #region private functions for FileHandling
        /// <summary>
        /// Function for Saving the complete statistic CSV-Files (raw and tared) of all sensors
        /// </summary>
        /// <param name="exportFilePath">Folder and FileName where Files shoud be in exported to</param>
        /// <param name="doWrite_StatisticValues_Raw">should be in exported</param> 
        /// <param name="doWrite_StatisticValues_Tared">should be in exported</param>
        /// <param name="bUseAbsoluteTimeStamps">if false, the start time of the record is added to the file names</param>
        /// <param name="delimiter">csv separator</param>
        /// <returns>
        /// true  File written successfull.
        /// false Writing failed.
        /// </returns>
        private async Task<bool> SaveCompleteStatisticFiles(string exportFilePath,bool doWrite_StatisticValues_Raw, bool doWrite_StatisticValues_Tared, bool bUseAbsoluteTimeStamps = false, string delimiter = ";")
        {
            // Any exception is logged and turned into false, for example a statistic array with
            // fewer than two entries or an unwritable folder. True means no exception, and that
            // includes the case where nothing was written.
            try
            {
                // With no current record, or with both flags false, no file is created and the
                // method still returns true.
                if (CurrentDataRecord != null && ((doWrite_StatisticValues_Raw||doWrite_StatisticValues_Tared)))
                {
                    string fileOrigName = System.IO.Path.GetFileNameWithoutExtension(exportFilePath);
                    string dataFileExt = System.IO.Path.GetExtension(exportFilePath);
                    string dataFileFolder = System.IO.Path.GetDirectoryName(exportFilePath);
                    string TimestampText = "";
                    // With relative timestamps, the record start time goes into both file names,
                    // so exports of different records to the same base name don't collide. Colons
                    // are replaced with dots because Windows does not allow ':' in file names.
                    if (!bUseAbsoluteTimeStamps) { TimestampText = string.Format(" StartTime({0})", CurrentDataRecord.TimeStamp.AsExactUtcTimestampString()).Replace(":", "."); } //this is for supporting multiple Recordings from the same day/time

                    // Example: exportFilePath "C:\out\Rec.csv" with absolute timestamps gives
                    // "C:\out\Rec AllSensors_CompleteStatisticsRaw.csv". Otherwise "
                    // StartTime(...)" is inserted before the underscore.
                    string completeStatisticsRawFileName = fileOrigName + " AllSensors"+TimestampText+"_CompleteStatisticsRaw" + dataFileExt;
                    string completeStatisticsTaredFileName = fileOrigName + " AllSensors"+TimestampText+"_CompleteStatisticsTared" + dataFileExt;

                    string completeStatisticsRawFilePath = System.IO.Path.Combine(dataFileFolder, completeStatisticsRawFileName);
                    string complStatisticsTaredFilePath = System.IO.Path.Combine(dataFileFolder, completeStatisticsTaredFileName);

                    // Both CSV texts are built in full even when only one of them will be written.
                    StringBuilder sbCSVFile = new StringBuilder();
                    // Every file written in this code starts with a separator declaration line
                    // naming the delimiter, followed by a header row.
                    sbCSVFile.AppendLine("sep =" + delimiter);
                    // There is one column per device, titled from the page string resources. Each
                    // data row reads index 0 and index 1 of an overall statistic array, so every
                    // such array needs at least two elements.
                    string headerString = "StatisticLabel" + delimiter + GetPageStringResource("Device0_Text") + delimiter + GetPageStringResource("Device1_Text");
                    sbCSVFile.AppendLine(headerString);
                    // "F2" with the current culture rounds to two decimals in the user's locale.
                    // For example, 12.345 becomes "12.35" or "12,35", and the delimiter keeps the
                    // columns apart.
                    sbCSVFile.AppendLine("MaximumPressure" + delimiter + m_RawOverallMaxPressure[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_RawOverallMaxPressure[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    sbCSVFile.AppendLine("MinimumPressure" + delimiter + m_RawOverallMinPressure[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_RawOverallMinPressure[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    sbCSVFile.AppendLine("AveragePressure" + delimiter + m_RawOverallAvgPressure[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_RawOverallAvgPressure[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    sbCSVFile.AppendLine("PressureAreaPercent" + delimiter + m_RawOverallAvgPressureArea[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_RawOverallAvgPressureArea[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    sbCSVFile.AppendLine("PressureAreaCm2" + delimiter + m_RawOverallAvgPressureAreaCM2[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_RawOverallAvgPressureAreaCM2[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    sbCSVFile.AppendLine("FrontPressurePercent" + delimiter + m_RawOverallTtlFrontPressurePercent[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_RawOverallTtlFrontPressurePercent[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    sbCSVFile.AppendLine("BackPressurePercent" + delimiter + m_RawOverallTtlBackPressurePercent[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_RawOverallTtlBackPressurePercent[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    sbCSVFile.AppendLine("TotalPreasurePercent" + delimiter + m_RawOverallTtlPressurePercent[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_RawOverallTtlPressurePercent[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));

                    // The tared file has the same header and the same row labels in the same order
                    // as the raw file; only the source arrays change, from m_Raw... to m_Tared....
                    StringBuilder csvFileCompleteStatisticsTared = new StringBuilder();
                    csvFileCompleteStatisticsTared.AppendLine("sep =" + delimiter);
                    csvFileCompleteStatisticsTared.AppendLine(headerString);
                    csvFileCompleteStatisticsTared.AppendLine("MaximumPressure" + delimiter + m_TaredOverallMaxPressure[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_TaredOverallMaxPressure[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    csvFileCompleteStatisticsTared.AppendLine("MinimumPressure" + delimiter + m_TaredOverallMinPressure[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_TaredOverallMinPressure[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    csvFileCompleteStatisticsTared.AppendLine("AveragePressure" + delimiter + m_TaredOverallAvgPressure[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_TaredOverallAvgPressure[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    csvFileCompleteStatisticsTared.AppendLine("PressureAreaPercent" + delimiter + m_TaredOverallAvgPressureArea[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_TaredOverallAvgPressureArea[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    csvFileCompleteStatisticsTared.AppendLine("PressureAreaCm2" + delimiter + m_TaredOverallAvgPressureAreaCM2[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_TaredOverallAvgPressureAreaCM2[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    csvFileCompleteStatisticsTared.AppendLine("FrontPressurePercent" + delimiter + m_TaredOverallTtlFrontPressurePercent[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_TaredOverallTtlFrontPressurePercent[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    csvFileCompleteStatisticsTared.AppendLine("BackPressurePercent" + delimiter + m_TaredOverallTtlBackPressurePercent[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_TaredOverallTtlBackPressurePercent[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                    csvFileCompleteStatisticsTared.AppendLine("TotalPreasurePercent" + delimiter + m_TaredOverallTtlPressurePercent[0].ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + delimiter + m_TaredOverallTtlPressurePercent[1].ToString("F2", System.Globalization.CultureInfo.CurrentCulture));

                    // Each file is written only when its flag is set. The StreamWriter constructor
                    // overwrites an existing file, and disposing it flushes the text to disk.
                    if (doWrite_StatisticValues_Raw)
                    {
                        using (StreamWriter sw = new StreamWriter(completeStatisticsRawFilePath))
                        {
                            await sw.WriteAsync(sbCSVFile.ToString());
                        }
                    }
                    if(doWrite_StatisticValues_Tared)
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
                // After this log entry the caller gets false. If the raw file was already written
                // when the tared write failed, the raw file stays on disk.
                await Logger.LogExceptionAsync("SaveCompleteStatisticFiles() failed! Could not create complete statistic files!", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one CSV row per sensor cell of the visualizer at visIdx, with the cell's pixel
        /// coordinates and, when available, its real coordinates in mm. Returns true only once the
        /// file has been written. A null coordinate list, or any write error, lands in the catch
        /// and gives a logged false.
        /// </summary>
        private async Task<bool> SaveSensorPositionFile(string filePath, int visIdx, string delimiter = ";")
        {
            bool bRes = false;
            try
            {
                bool bHasPosition = false;
                var vizBase = VizViewSingleton.GetVisualizer(visIdx);
                var curPosSettings = vizBase.SensorCoordinatesList;
                List<Point2F> realMinMaxPositions = vizBase.RealSensorCoordinatesList;
                System.Text.StringBuilder sbCSVFile = new System.Text.StringBuilder();
                sbCSVFile.AppendLine("sep =" + delimiter);
                string headerString = "CellIndex(zero-based)" + delimiter + "X-PixelCoordinate" + delimiter + "Y-PixelCoordinate";
                // The mm columns are added only when both lists exist and have equal counts. That
                // guarantees index i is valid in realMinMaxPositions inside the loop.
                if (realMinMaxPositions != null && curPosSettings != null && realMinMaxPositions.Count == curPosSettings.Count)
                {
                    bHasPosition = true;
                    headerString += delimiter + "X-Coordinate(mm)" + delimiter + "Y-Coordinate(mm)";
                }
                sbCSVFile.AppendLine(headerString);
                // Row layout example: cell 3 at pixel (120, 45) with real position (12.5, 4.2)
                // gives "3;120;45;12.5;4.2" with the default delimiter and a '.' culture. "G"
                // prints the shortest general form of the float.
                for (int i = 0; i < curPosSettings.Count; i++)
                {
                    var curCoordPos = curPosSettings[i];
                    string strScanDist = "";
                    if (bHasPosition)
                    {
                        var curRealCoord = realMinMaxPositions[i];
                        strScanDist = delimiter + curRealCoord.X.ToString("G", System.Globalization.CultureInfo.CurrentCulture) + delimiter + curRealCoord.Y.ToString("G", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    string strDataLine = i.ToString() + delimiter + curCoordPos.X.ToString("G", System.Globalization.CultureInfo.CurrentCulture) + delimiter + curCoordPos.Y.ToString("G", System.Globalization.CultureInfo.CurrentCulture) + strScanDist;
                    sbCSVFile.AppendLine(strDataLine);
                }

                // bRes becomes true only after WriteAsync completes. An exception while opening,
                // writing or disposing leaves it false.
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    await sw.WriteAsync(sbCSVFile.ToString());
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
        /// Same layout as the position export, but for the visualizer's contour points. Pixel
        /// coordinates are written as whole numbers, and a null contour list returns false without
        /// creating a file.
        /// </summary>
        private async Task<bool> SaveSensorContourFile(string filePath, int visIdx, string delimiter = ";")
        {
            bool bRes = false;
            try
            {
                bool bHasPosition = false;
                var vizBase = VizViewSingleton.GetVisualizer(visIdx);
                var curContourPoints = vizBase.SensorContourPointList;
                List<Point2F> realContourPoints = vizBase.RealSensorContourPointList;
                System.Text.StringBuilder sbCSVFile = new System.Text.StringBuilder();
                sbCSVFile.AppendLine("sep =" + delimiter);
                string headerString = "ContourPointIndex(zero-based)" + delimiter + "X-PixelCoordinate" + delimiter + "Y-PixelCoordinate";
                // The mm columns appear only when the real and pixel contour lists both exist and
                // have the same length, so both lists can be indexed by i.
                if (realContourPoints != null && curContourPoints != null && realContourPoints.Count == curContourPoints.Count)
                {
                    bHasPosition = true;
                    headerString += delimiter + "X-Coordinate(mm)" + delimiter + "Y-Coordinate(mm)";
                }

                sbCSVFile.AppendLine(headerString);
                // This check comes after the header is built but before any file is opened, so a
                // null contour list leaves the disk untouched.
                if (curContourPoints == null)
                {
                    return false;
                }
                for (int i = 0; i < curContourPoints.Count; i++)
                {
                    var curCoordPos = curContourPoints[i];
                    string strScanDist = "";
                    if (bHasPosition)
                    {
                        var curRealCoord = realContourPoints[i];
                        strScanDist = delimiter + curRealCoord.X.ToString("G", System.Globalization.CultureInfo.CurrentCulture) + delimiter + curRealCoord.Y.ToString("G", System.Globalization.CultureInfo.CurrentCulture);
                    }

                    // The int cast truncates toward zero: 12.7 becomes 12 and -0.6 becomes 0. The
                    // mm columns keep their fractions through "G".
                    string strDataLine = i.ToString() + delimiter + ((int)curCoordPos.X).ToString() + delimiter + ((int)curCoordPos.Y).ToString() + strScanDist;
                    sbCSVFile.AppendLine(strDataLine);
                }

                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    await sw.WriteAsync(sbCSVFile.ToString());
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
        /// Funktion for save add. file to export file path (res file)
        /// </summary>
        private async Task<bool> SaveResourceFile(string resFileName, string outputFilePath)
        {
            // The copy runs on a thread-pool task, so the byte loop does not run on the calling
            // thread. If the target file already exists, it is kept unchanged and counts as
            // success.
            return await Task<bool>.Run(async () =>
            {
                try
                {
                    if (!File.Exists(outputFilePath))
                    {
                        // The helper turns the resource name into a URI string, and the
                        // application resource stream at that URI is copied as raw bytes.
                        string AdditionalFileFilePath = FileAndFolderHelper.GetAssemblyResourceFilePath(resFileName);
                        StreamResourceInfo additionalFileStreamResourceInfo = System.Windows.Application.GetResourceStream(new Uri(AdditionalFileFilePath));
                        using (BinaryReader reader = new BinaryReader(additionalFileStreamResourceInfo.Stream))
                        {
                            if (reader != null)
                            {
                                // FileMode.CreateNew throws if the file appears between the
                                // existence check and this line. That exception is caught, logged
                                // and returned as false.
                                using (FileStream outStream = new FileStream(outputFilePath, FileMode.CreateNew))
                                {
                                    // Copies exactly BaseStream.Length bytes, one at a time.
                                    // Reading Length requires a stream that reports its size.
                                    for (int i = 0; i < reader.BaseStream.Length; i++)
                                    {
                                        outStream.WriteByte(reader.ReadByte());
                                    }
                                    outStream.Close();
                                }
                            }
                        }
                    }
                    // The result is the existence check itself, so a file that was present before
                    // the call also yields true.
                    return File.Exists(outputFilePath);
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("SaveResourceFile(...) failed unexpected!", ex);
                }
                // Reached only after a logged exception.
                return false;
            });
        }

        /// <summary>
        /// Encodes the bitmap as a single-frame PNG. When overwriteExistingFile is false and the
        /// file already exists, nothing is written and false is returned. When a file is written,
        /// the result is whether it exists afterwards.
        /// </summary>
        private async Task<bool> SaveImageAsPngFile(string outputFilePath, BitmapSource image, bool overwriteExistingFile = true)
        {
            try
            {
                if (overwriteExistingFile)
                {
                    // FileMode.Create replaces an existing file of the same name, which is what
                    // the overwrite case needs.
                    using (FileStream stream = new FileStream(outputFilePath, FileMode.Create))
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(image));
                        encoder.Save(stream);
                    }
                    return File.Exists(outputFilePath);
                }
                else
                {
                    // This is the no-overwrite case. The existence check is the only guard, since
                    // this branch also opens with FileMode.Create.
                    if (!File.Exists(outputFilePath))
                    {
                        using (FileStream stream = new FileStream(outputFilePath, FileMode.Create))
                        {
                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(image));
                            encoder.Save(stream);
                        }
                        return File.Exists(outputFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveImageFile(...) failed unexpected!", ex);
            }
            // Reached both when an existing file was left alone and after a logged exception.
            return false;
        }


        /// <summary>
        /// Function for download Cop .csv export file
        /// </summary>
        /// <param name="exportFilePath">File Path for Data file to export</param>
        /// <param name="doWrite_CopPoints_Raw">should be in exported</param>
        /// <param name="doWrite_CopPoints_Tared">should be in exported</param>
        /// <param name="bUseAbsoluteTimeStamps">should  the Timestamp format be "dd.MM.yyyy HH:mm:ss.fff Z" </param>
        /// <param name="delimiter">csv separator</param>
        /// <returns></returns>
        private async Task<bool> ExportCopCSV(string exportFilePath, bool doWrite_CopPoints_Raw,bool doWrite_CopPoints_Tared, bool bUseAbsoluteTimeStamps = false, string delimiter = ";")
        {
            // A null path or delimiter returns false before any work is done, without logging.
            if (exportFilePath == null) return false;
            if (delimiter == null) return false;
            try
            {
                // With no current record, or with both flags false, nothing is written and the
                // method returns true.
                if (CurrentDataRecord != null && ((doWrite_CopPoints_Raw|| doWrite_CopPoints_Tared)))
                {
                    string fileOrigName = System.IO.Path.GetFileNameWithoutExtension(exportFilePath);
                    string dataFileExt = System.IO.Path.GetExtension(exportFilePath);
                    string dataFileFolder = System.IO.Path.GetDirectoryName(exportFilePath);
                    // Example: "C:\out\Rec.csv" gives "C:\out\Rec_CopPointsRaw.csv" and
                    // "C:\out\Rec_CopPointsTared.csv". Unlike the statistics export, no start time
                    // is added to these names.
                    string newFileName = fileOrigName + "_CopPointsRaw" + dataFileExt;
                    string copFilePath = System.IO.Path.Combine(dataFileFolder, newFileName);

                    string taredFileName = fileOrigName + "_CopPointsTared" + dataFileExt;
                    string taredCopFilePath = System.IO.Path.Combine(dataFileFolder, taredFileName);

                    int deviceVisIdx0 = 0;
                    int deviceVisIdx1 = 1;

                    // Rows are built only when exactly two visualizations exist and both device
                    // visualizers are initialized. Otherwise no file is written and true is still
                    // returned.
                    if (VizViewSingleton != null && VizViewSingleton.VisualizationCount == 2 && VizViewSingleton.IsVisualizerInitialized(deviceVisIdx0) && VizViewSingleton.IsVisualizerInitialized(deviceVisIdx1)) 
                    {
                        //Save CoP Csv files
                        System.Text.StringBuilder sbCSVFile = new System.Text.StringBuilder();
                        sbCSVFile.AppendLine("sep =" + delimiter);
                        System.Text.StringBuilder csvCopPosTared = new System.Text.StringBuilder();
                        csvCopPosTared.AppendLine("sep =" + delimiter);
                        string headerString = "";
                        // The first column header names the timestamp form. It is either an
                        // absolute date-time pattern or milliseconds since the record start,
                        // matching how strTimestamp is built below.
                        if (bUseAbsoluteTimeStamps) { headerString = "Timestamp(0:dd.MM.yyyy HH:mm:ss.fff Z)" + delimiter + "X-ScaledCoordinate" + delimiter + "Y-ScaledCoordinate"; }
                        else { headerString = "Timestamp(ms)" + delimiter + "X-ScaledCoordinate" + delimiter + "Y-ScaledCoordinate"; }
                        sbCSVFile.AppendLine(headerString);
                        csvCopPosTared.AppendLine(headerString);

                        // Scaled coordinates fall in the range -100 to 100 around the combined
                        // image centre.
                        double copScaleFac = 100.0d;
                        double leftVisW = VizViewSingleton.GetVisualizer(deviceVisIdx0).VisualizationImageSize.Width;
                        double rightVisW = VizViewSingleton.GetVisualizer(deviceVisIdx1).VisualizationImageSize.Width;
                        // The combined canvas is the left image, then the spacer, then the right
                        // image. Example: widths 200 and 200 with a spacer of 40 give a total
                        // width of 440 and middleX 220. Heights 300 and 280 give maxVisH 300 and
                        // middleY 150.
                        double totWidht = leftVisW + m_OriginalCopSpacerWidth + rightVisW;
                        double middleX = totWidht / 2.0d;
                        double maxVisH = Math.Max(VizViewSingleton.GetVisualizer(deviceVisIdx0).VisualizationImageSize.Height, VizViewSingleton.GetVisualizer(deviceVisIdx1).VisualizationImageSize.Height);
                        double middleY = maxVisH / 2.0d;

                        // The centre goes through the same orientation correction, with the same
                        // flags and canvas size, as every mass point below, so points and origin
                        // share one frame.
                        Point2F middlePt = SensorVisualizationBase.CorrectPixelOrientation(false, true, new Point2F((float)middleX, (float)middleY), new SizeF((float)totWidht, (float)maxVisH));

                        // Both mass-point arrays must exist. Without them no rows or files are
                        // produced and the method returns true.
                        if (m_arrAnalyseAllSensorsMassPointsRaw != null && m_arrAnalyseAllSensorsMassPointsTared != null)
                        {
                            // Rows follow the raw frames of device 0. Index i also indexes both
                            // mass-point arrays, so each array needs at least as many entries as
                            // there are frames, or the catch returns false.
                            for (int i = 0; i < CurrentDataRecord.SensorValuesFramesetsRaw[0].Count; i++)
                            {
                                string strTimestamp = "";
                                var curVmlVals = CurrentDataRecord.SensorValuesFramesetsRaw[0].ElementAt(i);
                                if (bUseAbsoluteTimeStamps)
                                {
                                    // The frame key is a DateTime. Converting it to a
                                    // DateTimeOffset takes its offset from the key's DateTimeKind:
                                    // zero for UTC, the local offset otherwise.
                                    DateTimeOffset doffSinceStart = new DateTimeOffset(curVmlVals.Key);
                                    strTimestamp = string.Format("{0:dd.MM.yyyy HH:mm:ss.fff Z}", doffSinceStart);
                                }
                                else
                                {
                                    // The relative time is the frame time minus the record start.
                                    // Example: start 10:00:00.000 and frame 10:00:01.250 give
                                    // "1250". Fractional milliseconds print in the current
                                    // culture.
                                    strTimestamp = ((new DateTimeOffset(curVmlVals.Key)) - (DateTimeOffset)CurrentDataRecord.TimeStamp).TotalMilliseconds.ToString(); //to get timestamp after start time (delta-time)
                                }

                                // The raw and tared mass points of the same frame are transformed
                                // identically and written with the same timestamp. Row n of the
                                // raw file therefore matches row n of the tared file.
                                Point2F curPtRaw = SensorVisualizationBase.CorrectPixelOrientation(false, true, m_arrAnalyseAllSensorsMassPointsRaw[i], new SizeF((float)totWidht, (float)maxVisH));
                                Point2F curScaledPtRaw = ConvertPointToScaled4SectorCoordinateSystem(curPtRaw, middlePt, copScaleFac);

                                Point2F curPtTared = SensorVisualizationBase.CorrectPixelOrientation(false, true, m_arrAnalyseAllSensorsMassPointsTared[i], new SizeF((float)totWidht, (float)maxVisH));
                                Point2F curScaledPtTared = ConvertPointToScaled4SectorCoordinateSystem(curPtTared, middlePt, copScaleFac);

                                // {0} is the delimiter between fields, so a row looks like
                                // "1250;-12.3;45.0", with "F1" giving one decimal in the current
                                // culture.
                                string strDataLine = string.Format("{1}{0}{2}{0}{3}", delimiter, strTimestamp.ToString(), curScaledPtRaw.X.ToString("F1", System.Globalization.CultureInfo.CurrentCulture), curScaledPtRaw.Y.ToString("F1", System.Globalization.CultureInfo.CurrentCulture));
                                sbCSVFile.AppendLine(strDataLine);
                                string strDataLineTared = string.Format("{1}{0}{2}{0}{3}", delimiter, strTimestamp.ToString(), curScaledPtTared.X.ToString("F1", System.Globalization.CultureInfo.CurrentCulture), curScaledPtTared.Y.ToString("F1", System.Globalization.CultureInfo.CurrentCulture));
                                csvCopPosTared.AppendLine(strDataLineTared);
                            }


                            // Both texts are complete before either write. Each is saved only if
                            // its flag is set, and an existing file of the same name is
                            // overwritten.
                            if (doWrite_CopPoints_Raw)
                            {
                                using (StreamWriter sw = new StreamWriter(copFilePath))
                                {
                                    await sw.WriteAsync(sbCSVFile.ToString());
                                }
                            }
                            if (doWrite_CopPoints_Tared) 
                            {
                                using (StreamWriter sw = new StreamWriter(taredCopFilePath))
                                {
                                    await sw.WriteAsync(csvCopPosTared.ToString());
                                }
                            }                          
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
        /// Moves the point so ptNewOrigin becomes (0, 0). It then scales both axes with one Scaler
        /// built on the symmetric range [-m, m], where m is the larger origin coordinate, into
        /// [-scaleFactor, scaleFactor]. Using one range for both axes keeps X and Y on the same
        /// scale. Example: origin (220, 150) gives m = 220, and point (330, 150) shifts to (110, 0)
        /// before scaling.
        /// </summary>
        private Point2F ConvertPointToScaled4SectorCoordinateSystem(Point2F ptInput, Point2F ptNewOrigin, double scaleFactor)
        {
            Point2F ptShifted = new Point2F(ptInput.X - ptNewOrigin.X, ptInput.Y - ptNewOrigin.Y);
            double biggerOffset = Math.Max(ptNewOrigin.X, ptNewOrigin.Y);
            Scaler scaler = new Scaler(-1.0d * biggerOffset, biggerOffset);
            Point2F ptScaled = new Point2F((float)scaler.ScaleValue(ptShifted.X, -1.0d * scaleFactor, scaleFactor), (float)scaler.ScaleValue(ptShifted.Y, -1.0d * scaleFactor, scaleFactor));
            return ptScaled;
        }

        #endregion


        /// <summary>
        /// Applies a toolbar button's new state on the UI thread at Render priority.
        /// Dispatcher.Invoke returns the async lambda's Task, and awaiting it waits until all
        /// nested changes, including the awaited HasRecords call, are finished. Buttons other than
        /// record, live view and history view are ignored.
        /// </summary>
        private async Task ToggleAppBarButton(Button btn, AppPageBase.ToggleStatus toggleStatus)
        {
            await Dispatcher.Invoke(async () =>
            {
                if (btn.Equals(RecordDataButton))
                {
                    // Recording on: the record button gets an orange-red highlight. Live, history
                    // and play/pause are switched off and disabled, the record and scan-rate
                    // options are locked, and the download, live and history highlights are
                    // removed.
                    if (toggleStatus == AppPageBase.ToggleStatus.On)
                    {
                        RecordDataButton.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordButtonGridWithOption.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordDataButton.Foreground = new SolidColorBrush(Colors.Black);

                        HighlightingButton(RecordDataButton, null, 0, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.OrangeRed), 1);
                        SetToggleStateForBlinkingCmdBarButton(LiveViewButton, AppPageBase.ToggleStatus.Off);
                        SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, AppPageBase.ToggleStatus.Off);
                        ToggleButton(PlayPauseButton, AppPageBase.ToggleStatus.Off);

                        LiveViewButton_IsEnabled = false;
                        HistoryViewButton_IsEnabled = false;
                        PlayPauseButton.IsEnabled = false;
                        RecordButtonOption_IsEnabled = false;
                        ScanRateOptionButton_IsEnabled = false;
                        DehighlightingButton(DownloadRecordDataButton);
                        DehighlightingButton(LiveViewButton);
                        DehighlightingButton(HistoryViewButton);
                        // The option tooltip is re-announced so its binding re-reads the text
                        // after the record option's enabled state has changed.
                        NotifyPropertyChanged(nameof(RecordButtonOptionTooltip_Text));
                    }
                    else
                    {
                        // Recording off: the highlight is removed, live view and both options are
                        // enabled again, and history stays disabled until live view is toggled and
                        // finds records.
                        if (IsButtonHighlighted(RecordDataButton))
                        {
                            DehighlightingButton(RecordDataButton);
                        }

                        RecordDataButton.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordButtonGridWithOption.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        ToggleButton(LiveViewButton, AppPageBase.ToggleStatus.Off);
                        ToggleButton(HistoryViewButton, AppPageBase.ToggleStatus.Off);
                        ToggleButton(PlayPauseButton, AppPageBase.ToggleStatus.Off);
                        LiveViewButton_IsEnabled = true;
                        HistoryViewButton_IsEnabled = false;
                        RecordButtonOption_IsEnabled = true;
                        ScanRateOptionButton_IsEnabled = true;
                        NotifyPropertyChanged(nameof(RecordButtonOptionTooltip_Text));
                    }
                    // The record button itself stays enabled whether recording starts or stops, so
                    // the user can always toggle it back.
                    RecordDataButton_IsEnabled = true;
                }
                else if (btn.Equals(LiveViewButton))
                {
                    // A highlighted live view button means the download, live and history
                    // highlights are cleared together before the new state is applied.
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

                    // Whenever live view is toggled, in either direction, the record button
                    // background is made transparent.
                    RecordDataButton.Background = new SolidColorBrush(Colors.Transparent);

                    // Live view on enables recording and its options and disables playback. Off is
                    // the history mode and does the inverse: recording is locked, playback is
                    // enabled and the history button blinks instead.
                    if (toggleStatus == AppPageBase.ToggleStatus.On)
                    {
                        RecordDataButton_IsEnabled = true;
                        RecordButtonOption_IsEnabled = true;
                        ScanRateOptionButton_IsEnabled = true;
                        PlayPauseButton.IsEnabled = false;
                        SetToggleStateForBlinkingCmdBarButton(LiveViewButton, AppPageBase.ToggleStatus.On);
                        SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, AppPageBase.ToggleStatus.Off);
                    }
                    else
                    {
                        RecordDataButton_IsEnabled = false;
                        RecordButtonOption_IsEnabled = false;
                        ScanRateOptionButton_IsEnabled = false;
                        PlayPauseButton.IsEnabled = true;
                        SetToggleStateForBlinkingCmdBarButton(LiveViewButton, AppPageBase.ToggleStatus.Off);
                        SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, AppPageBase.ToggleStatus.On);
                    }

                    LiveViewButton_IsEnabled = true;
                    // History view can be chosen only when HasRecords reports stored records. This
                    // is checked on each live view toggle.
                    if (await HasRecords())
                    {
                        HistoryViewButton_IsEnabled = true;
                    }
                    else
                    {
                        HistoryViewButton_IsEnabled = false;
                    }
                }
                else if (btn.Equals(HistoryViewButton))
                {
                    // History on is implemented as live view off, and history off as live view on.
                    // The nested call runs the full live view branch first. The history blinking
                    // state is set after it returns, so that value is the final one.
                    if (toggleStatus == AppPageBase.ToggleStatus.On)
                    {
                        await ToggleAppBarButton(LiveViewButton, AppPageBase.ToggleStatus.Off);

                        SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, AppPageBase.ToggleStatus.On);
                    }
                    else
                    {
                        await ToggleAppBarButton(LiveViewButton, AppPageBase.ToggleStatus.On);

                        SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, AppPageBase.ToggleStatus.Off);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
