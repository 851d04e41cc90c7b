/*
 * Collects seat-mat constants and switches that page code reads through static fields. The values
 * are copied from the running VisuPressApp and from settings once, when the class is initialized,
 * so later changes to those sources do not show here; the fields stay assignable.
 * Application.Current must be a VisuPressApp by then; otherwise the as-casts give null and type
 * initialization fails.
 */
#region Using directives

using System.Windows;

using WebAPIClientCommunication;
using FtdiCommunication.MatrixSensor;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.SeatMat;

#endregion Using directives

namespace VisuPress.SeatMat
{
    public static class ThisPage
    {
        public static ConnectionManagerType ConnectionManagerType = ConnectionManagerType.SeatMat;
        public static VisuPressSensorType VisuPressSensorType = VisuPressSensorType.SeatMat;
        public static bool MultiFileRecordingAllowed = (VisuPressApp.Current as VisuPressApp).SeatMat_MultiFileRecordingAllowed;
        public static bool TimerRecordingAllowed = (VisuPressApp.Current as VisuPressApp).SeatMat_TimerRecordingAllowed;
        public static bool FastSaveRecordAllowed = (VisuPressApp.Current as VisuPressApp).SeatMat_FastSaveRecordAllowed;
        public static bool IgnoreDownloadRestrictions = Properties.Settings.Default.SeatMat_IgnoreDownloadRestrictions;
        public static string InternalRecordFileNamePrefix = Properties.Settings.Default.SeatMat_InternalRecordFileNamePrefix;
        public static ConnectionScreen MainWindowConnectionScreen = (Application.Current as VisuPressApp).MainWindowBusinessLogic.SeatMat_ConnectionScreen;
        public static SelectionScreen MainWindowFileDownloadSelectionScreen = (Application.Current as VisuPressApp).MainWindowBusinessLogic.SeatMat_FileDownloadSelectionScreen;
    }

}
