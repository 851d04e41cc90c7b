/*
 * Writes per-sensor export side files and defines the enums, delegate and static lookups that the
 * PlantaPress measurement page relies on. SaveSensorspecificFiles walks every stream of the
 * current data record that has sensor data and every initialized visualizer belonging to that
 * stream. Next to each export file it writes optional PNG images plus cell-position and contour
 * CSV files. ThisPage exposes app-wide PlantaPress flags, settings and screens as static fields.
 * These fields are filled from Application.Current and the settings store when the class is first
 * initialized.
 */
using VisuPress.PlantaPress;

using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppPage;

using Helpers;
using FtdiCommunication.MatrixSensor;
using MasterDataComponents;
using MeasuringComponents;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{

    using Helpers.Extensions;


    using VisuPress.Properties;
    using static DownwardCompatibility;


    public partial class Measurement : VisuPress.PlantaPress.PlantaPressPageBase, VisuPressPlugins.ISupportDataVisualization2Plugin, ILoadFiles
    {
        /// <summary>
        /// None is -1 so that "no element" stays apart from the three real elements, which take the
        /// ordinals 0, 1 and 2.
        /// </summary>
        public enum MouseOverDisplayElement
        {
            None = -1,
            HeatmapScale = 0,
            LeftVisualization,
            RightVisualization
        }

        /// <summary>
        /// The values alternate raw and tared for four frame kinds, so ordinals 0 to 7 put every
        /// raw variant on an even number and its tared twin on the next odd number.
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

        /// <summary>
        /// Returns false only when an exception is thrown and logged. The results of the individual
        /// save calls are discarded, and a null CurrentDataRecord returns true without writing
        /// anything. Each written file name is the export file's base name plus the sensor
        /// identifier and a suffix, placed in the export file's directory.
        /// </summary>
        private async Task<bool> SaveSensorspecificFiles(string exportFilePath, bool bUseAbsoluteTimeStamps = false)
        {
            try
            {
                if (CurrentDataRecord is not null)
                {
                    // This array holds one path per stream and visualizer slot, ordered by stream
                    // index, and is read with iArrIdx below.
                    var strSpecificExportFilePath = CurrentDataRecord.GetSpecificExportDataFileNames(exportFilePath, bUseAbsoluteTimeStamps);
                    for (int iChildIdx = 0; iChildIdx < CurrentDataRecord.StreamCount; ++iChildIdx)
                    {
                        // Streams without defined sensor data are skipped entirely, so none of
                        // their files are written.
                        if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(iChildIdx))
                        {
                            // Get sensor type and alphabetical sort prefix
                            var sensorType = (VisuPressSensorType)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(iChildIdx).SensorTypeId;
                            var hwVersion = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(iChildIdx).SensorHWVersion;
                            // For the PlantaPressBT type the stored hardware version is replaced
                            // by "1v0", so its file names always carry that version.
                            if ((int)sensorType == DownwardCompatibility.VisuPressSensorType_PlantaPressBT)
                                hwVersion = "1v0";
                            var sensorIdentifier = $"{sensorType.Stringified()}-{hwVersion}";

                            // Get visualization position and count
                            int iVizCount = VizViewSingleton.VisualizationCount / (int)CurrentDataRecord.StreamCount;
                            // The visualizer count per stream comes from integer division of the
                            // total by StreamCount. For example, 4 visualizations over 2 streams
                            // gives 2 per stream. The division only runs inside the stream loop,
                            // so StreamCount is at least 1 there.
                            for (int iVizPos = 0; iVizPos < iVizCount; ++iVizPos)
                            {
                                // Calc visualisation idx and check initialization
                                int iVisualizationIdx = CurrentDataRecord.DeviceSetInfo.GetVisualizationPos(iChildIdx) * iVizCount + iVizPos;
                                // The visualizer index uses the stream's visualization position,
                                // while the file-name index uses the stream index. For example,
                                // stream 1 at position 0 with 2 visualizers per stream and iVizPos
                                // 1 gives visualizer 1 but array index 3.
                                int iArrIdx = iChildIdx * iVizCount + iVizPos;
                                string singleExportFilePath = strSpecificExportFilePath[iArrIdx];

                                // Visualizers that are not initialized produce no files for that
                                // slot.
                                if (VizViewSingleton.IsVisualizerInitialized(iVisualizationIdx))
                                {
                                    var viz = VizViewSingleton.GetVisualizer(iVisualizationIdx);
                                    {
                                        // Save cell indices as png
                                        if (CsvOptionsCtrl.CSVSettings.CellPositionsImage_CheckBoxIsChecked)
                                        {
                                            var postFix = $"{sensorIdentifier}_CellIndices.png";
                                            var strExportFilePathName = Path.GetFileNameWithoutExtension(singleExportFilePath) + postFix;
                                            var strFilePath = Path.Combine(Path.GetDirectoryName(singleExportFilePath)!, strExportFilePathName);
                                            // The true argument yields the image saved as the
                                            // cell-index PNG, and the false argument below yields
                                            // the image saved as the shape PNG.
                                            var wbSource = new WriteableBitmap(viz.ReturnBorderBitmapSourceForCsvExport(true));
                                            _ = await SaveImageAsPngFile(strFilePath, wbSource, true);
                                        }
                                        // Save cell postions and calibration factors
                                        {
                                            var postFix = $"{sensorIdentifier}_CellPositions.csv";
                                            var strExportFilePathName = Path.GetFileNameWithoutExtension(singleExportFilePath) + postFix;
                                            var strFilePath = Path.Combine(Path.GetDirectoryName(singleExportFilePath)!, strExportFilePathName);
                                            // Unlike the two images, the cell-position CSV is
                                            // written whenever the visualizer is initialized,
                                            // using ";" as separator.
                                            _ = await SaveSensorPositionFile(strFilePath, iVisualizationIdx, ";");
                                        }
                                        // Save shape of sensor image
                                        if (CsvOptionsCtrl.CSVSettings.SensorShapeImage_CheckBoxIsChecked)
                                        {
                                            var postFix = $"{sensorIdentifier}_Shape.png";
                                            var strExportFilePathName = Path.GetFileNameWithoutExtension(singleExportFilePath) + postFix;
                                            var strFilePath = Path.Combine(Path.GetDirectoryName(singleExportFilePath)!, strExportFilePathName);
                                            var wbSource = new WriteableBitmap(viz.ReturnBorderBitmapSourceForCsvExport(false));
                                            _ = await SaveImageAsPngFile(strFilePath, wbSource, true);
                                        }
                                        // Save contour points of pressure
                                        {
                                            var postFix = $"{sensorIdentifier}_ContourPoints.csv";
                                            var strExportFilePathName = Path.GetFileNameWithoutExtension(singleExportFilePath) + postFix;
                                            var strFilePath = Path.Combine(Path.GetDirectoryName(singleExportFilePath)!, strExportFilePathName);
                                            // The contour CSV is also written unconditionally for
                                            // an initialized visualizer, using the same ";"
                                            // separator.
                                            _ = await SaveSensorContourFile(strFilePath, iVisualizationIdx, ";");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One failure aborts the remaining streams and visualizers, so files already
                // written stay on disk while the method reports false.
                await VisuPress.Logging.Logger.LogExceptionAsync($"{nameof(SaveSensorspecificFiles)}() failed! Could not create specific files!", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each Description attribute repeats the member name. Nothing is -1 and the real states
        /// run from Beginning at 0 to Finishing at 6.
        /// </summary>
        public enum PressureCalibrationState
        {
            [System.ComponentModel.Description("Nothing")]
            Nothing = -1,
            [System.ComponentModel.Description("Beginning")]
            Beginning = 0,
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
            Finishing
        }

        #region Define Page Interface Implementation
        /// <summary>
        /// A handler receives the chosen item and the action taken on the selection screen and is
        /// awaited through the returned Task.
        /// </summary>
        public delegate Task NotifyItemSelectedActionHandler(object selectedItem, RecordSelectionScreenAction action);
        #endregion
    }

    /// <summary>
    /// All fields are static and filled by field initializers, so they are set once at type
    /// initialization. If Application.Current is not a VisuPressApp at that point, the casts throw
    /// and the type cannot be used.
    /// </summary>
    public static class ThisPage
    {
        public static ConnectionManagerType ConnectionManagerType = ConnectionManagerType.PlantaPress;

        public static VisuPressSensorType VisuPressSensorType = VisuPressSensorType.PlantaPress_Sensor1;

        /// <summary>
        /// The bool is copied at initialization, so later changes to the app property are not
        /// reflected here.
        /// </summary>
        public static bool MultiFileRecordingAllowed = ((VisuPressApp)System.Windows.Application.Current).PlantaPress_MultiFileRecordingAllowed;

        public static bool TimerRecordingAllowed = ((VisuPressApp)System.Windows.Application.Current).PlantaPress_TimerRecordingAllowed;

        public static bool FastSaveRecordAllowed = ((VisuPressApp)System.Windows.Application.Current).PlantaPress_FastSaveRecordAllowed;

        /// <summary>
        /// This value is read from the settings once, and later changes to that setting are not
        /// seen through this field.
        /// </summary>
        public static bool IgnoreDownloadRestrictions = Properties.Settings.Default.PlantaPress_IgnoreDownloadRestrictions;

        public static string InternalRecordFileNamePrefix = Properties.Settings.Default.PlantaPress_InternalRecordFileNamePrefix;

        /// <summary>
        /// The screen instances are captured from MainWindowBusinessLogic at initialization, so a
        /// screen that is replaced later is not picked up here.
        /// </summary>
        public static ConnectionScreen MainWindowConnectionScreen = ((VisuPressApp)System.Windows.Application.Current).MainWindowBusinessLogic.PlantaPress_ConnectionScreen;

        public static SelectionScreen MainWindowFileDownloadSelectionScreen = ((VisuPressApp)System.Windows.Application.Current).MainWindowBusinessLogic.PlantaPress_FileDownloadSelectionScreen;
    }

}
