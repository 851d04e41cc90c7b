/*
 * Holds part of the seat-mat measurement page: enums for frame analysis, mouse-over targets and
 * calibration states, plus the export of per-sensor side files next to a record export.
 * SaveSensorspecificFiles walks each defined sensor stream of CurrentDataRecord. For each
 * initialized visualizer of that stream, it writes images and CSV files whose names come from the
 * export file names the record supplies. The CSV option settings decide which optional files are
 * written. The files are awaited one after another, and the first exception stops the rest.
 */
#region Using directives

using FtdiCommunication.MatrixSensor;
using MeasuringComponents;
using Microsoft.Web.WebView2.Core;
using MasterDataComponents;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Helpers;
using VisuPress.Logging;
using Helpers.Extensions;
using VisuPress.CoreTypes;
using Talmevio.AppConstructionKit.AppPage;

#endregion Using directives

namespace VisuPress.SeatMat
{
    #region Test page

    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase, VisuPressPlugins.ISupportDataVisualization2Plugin, VisuPressPlugins.ISupportDataVisualizationPlugin, VisuPressPlugins.ISupportGeneralStatisticData2Plugin, VisuPressPlugins.ISupportGeneralStatisticDataPlugin, VisuPressPlugins.ISupportPageMenuIntegrationPlugin, VisuPressPlugins.ISupportMasterDataOperationPlugin, VisuPressPlugins.ISupportRecordDataOperationPlugin, VisuPressPlugins.ISupportRecordDataComparisionPlugin
    {
        #region Types

        /// <summary>
        /// Each analysis source comes as a pair of raw values and tared values.
        /// </summary>
        public enum AnalyseFrameType
        {
            CurrentlySelectedFrameRaw,
            CurrentlySelectedFrameTared,
            MaxPressureFrameRaw,
            MaxPressureFrameTared,
            AvgPressureFrameRaw,
            AvgPressureFrameTared,
            DiffPressureFrameRaw,
            DiffPressureFrameTared
        }

        public enum MouseOverDisplayElement
        {
            /// <summary>
            /// None is -1, outside the range of the real elements. HeatmapScale is 0, and
            /// SensorDevice0 takes 1 implicitly.
            /// </summary>
            None = -1,
            HeatmapScale = 0,
            SensorDevice0
        }

        public enum PressureCalibrationState
        {
            /// <summary>
            /// Each Description text equals its member name. Nothing is -1, and the others count
            /// upward in declared order from Beginning = 0 to Finishing = 6.
            /// </summary>
            [System.ComponentModel.Description("Nothing")]
            Nothing = -1,
            [System.ComponentModel.Description("Beginning")]
            Beginning,
            [System.ComponentModel.Description("Preparation")]
            Preparation,
            [System.ComponentModel.Description("TaraPressure")]
            TaraPressure,
            [System.ComponentModel.Description("NeutralPressureLeft")]
            NeutralPressureLeft,
            [System.ComponentModel.Description("NeutralPressureRight")]
            NeutralPressureRight,
            [System.ComponentModel.Description("MaximumPressure")]
            MaximumPressure,
            [System.ComponentModel.Description("Finishing")]
            Finishing,
        }

        #endregion Types

        #region Methods
        /// <summary>
        /// Returns true when there is no current record or when all files were written. Returns
        /// false after logging the first exception; files written before that point stay on disk.
        /// </summary>
        private async Task<bool> SaveSensorspecificFiles(string exportFilePath, bool bUseAbsoluteTimeStamps)
        {
            try
            {
                if (CurrentDataRecord==null)
                {
                    return true;
                }

                // vorher exportfileNames erstellen und dann files speichern.

                List<string> exportFileNameColl = CurrentDataRecord.GetSpecificExportDataFileNames(exportFilePath, bUseAbsoluteTimeStamps);

                // loop over all defined sensors...
                for (int sensorIndex = 0; sensorIndex < CurrentDataRecord.StreamCount; sensorIndex++)
                {
                    // Sensor slots without defined sensor data are skipped, so their file-name
                    // entries stay unused.
                    if (!CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(sensorIndex))
                    {
                        continue;
                    }

                    VisuPressSensorType vpSensorType = (VisuPressSensorType)(CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(sensorIndex).SensorTypeId);
                    string sensorHWVersion = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(sensorIndex).SensorHWVersion;

                    //Runtime hotfix fix for PlantaPressBT (incorrect SensorHwVersion in datarecord)
                    if ((int)vpSensorType == DownwardCompatibility.VisuPressSensorType_PlantaPressBT)
                    {
                        // PlantaPressBT records get the hardware version "1v0" in the name suffix,
                        // whatever the record stores.
                        sensorHWVersion = "1v0";
                    }

                    // The suffix is the sensor type text, a dash and the hardware version, for
                    // example "<type>-1v0".
                    string sensorDirectory = vpSensorType.Stringified() + "-" + sensorHWVersion;

                    // Integer division splits the visualizer slots evenly per stream: 6
                    // visualizations over 2 streams gives 3 each, and a remainder is dropped.
                    int visuCnt = VizViewSingleton.VisualizationCount / (int)CurrentDataRecord.StreamCount;

                    // loop over all possible visualizations per sensor type
                    for (int vizOfStreamIdx = 0; vizOfStreamIdx < visuCnt; vizOfStreamIdx++)
                    {
                        // The visualizer slot follows the sensor's visualization position, but the
                        // file-name slot follows the sensor index. Example with 3 per stream:
                        // sensor 1 at position 0 with offset 2 uses visualizer 2 and file name 5.
                        // The name list needs at least StreamCount × visuCnt entries; otherwise
                        // indexing throws and the export ends in the catch.
                        int vizIdx = CurrentDataRecord.DeviceSetInfo.GetVisualizationPos(sensorIndex) * visuCnt + vizOfStreamIdx;

                        int exportFileNameCollIdx = sensorIndex * visuCnt + vizOfStreamIdx;
                        string exportFileNameVizIndex = exportFileNameColl[exportFileNameCollIdx];

                        // Slots without an initialized visualizer produce no files.
                        if (VizViewSingleton.IsVisualizerInitialized(vizIdx))
                        {
                            SensorVisualizationBase visualization = VizViewSingleton.GetVisualizer(vizIdx);

                            // The cell-indices image and the cell-positions CSV are written
                            // together under the same option.
                            if (CsvOptionsCtrl.CSVSettings.CellPositionsImage_CheckBoxIsChecked)
                            {
                                // create indices image only if needed.
                                string indicesImageFileName = Path.GetFileNameWithoutExtension(exportFileNameVizIndex) + sensorDirectory + @"_CellIndices" + ".png";
                                // Side files go into the folder of the export file name and are
                                // named from its base name plus the sensor suffix. For example,
                                // "C:\exp\Rec.csv" with "<type>-1v0" gives
                                // "C:\exp\Rec<type>-1v0_CellIndices.png".
                                string indicesImageFilePath = Path.Combine(Path.GetDirectoryName(exportFileNameVizIndex), indicesImageFileName);
                                // Passing true requests the indices rendering; the shape export
                                // below passes false.
                                BitmapSource bitmapSourceIndicesImage = visualization.ReturnBorderBitmapSourceForCsvExport(true);
                                WriteableBitmap wbCellIndices = new WriteableBitmap(bitmapSourceIndicesImage);
                                await SaveImageAsPngFile(indicesImageFilePath, wbCellIndices, true);

                                // export positions...
                                string positionsFileName = Path.GetFileNameWithoutExtension(exportFileNameVizIndex) + sensorDirectory + @"_CellPositions" + ".csv";
                                string positionsFilePath = Path.Combine(Path.GetDirectoryName(exportFileNameVizIndex), positionsFileName);
                                // Cell positions are written with ';' as the separator.
                                await SaveSensorPositionFile(positionsFilePath, vizIdx, ";");
                            }

                            if (CsvOptionsCtrl.CSVSettings.SensorShapeImage_CheckBoxIsChecked)
                            {
                                // export sensor layout..
                                string fileName4Shape = Path.GetFileNameWithoutExtension(exportFileNameVizIndex) + sensorDirectory + @"_Shape" + ".png";
                                string filePath4Shape = Path.Combine(Path.GetDirectoryName(exportFileNameVizIndex), fileName4Shape);
                                BitmapSource bitmapSourceShape = visualization.ReturnBorderBitmapSourceForCsvExport(false);
                                WriteableBitmap wbShape = new WriteableBitmap(bitmapSourceShape);
                                await SaveImageAsPngFile(filePath4Shape, wbShape, true);
                            }

                            // export contour points..
                            string contourFileName = Path.GetFileNameWithoutExtension(exportFileNameVizIndex) + sensorDirectory + @"_ContourPoints" + ".csv";
                            string contourFilePath = Path.Combine(Path.GetDirectoryName(exportFileNameVizIndex), contourFileName);
                            // Contour points are written for every initialized visualizer,
                            // whatever the CSV options say.
                            await SaveSensorContourFile(contourFilePath, vizIdx, ";");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Logs the exception and reports failure without rethrowing, so callers see only
                // the false result.
                await Logger.LogExceptionAsync(@"SaveSensorspecificFiles() failed! Could not create specific files!", ex);
                return false;
            }

            return true;
        }
        #endregion Methods

        #region Graphical elements

        /// <summary>
        /// Returns Task so the raiser can await the handler for the chosen item and action.
        /// </summary>
        public delegate Task NotifyItemSelectedActionHandler(object selectedItem, RecordSelectionScreenAction action);

        #endregion Graphical elements
    }

    #endregion Test page
}
