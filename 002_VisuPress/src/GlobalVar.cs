/*
 * Collects shared enums, delegates and constants: download results, screen and restart kinds, USB
 * connection state, the callback signatures that the dialog interfaces take, comparison roles and
 * statistic rows. GlobalVar holds image file names for found-sensor icons and the logo.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading.Tasks;

using System.Windows;


using System.Windows.Controls;

using FtdiCommunication;

using MeasuringComponents;

using System.ServiceModel;
using Talmevio.AppConstructionKit.AppControls;
using VisuPressPlugins;

namespace VisuPress
{
  #region Download



  /// <summary>
  /// How a download ended: Failed is -1, Canceled 0 and Successful 1.
  /// </summary>
  internal enum DownloadFinishedState
  {
    Failed = -1,
    Canceled = 0,
    Successful = 1
  }

  /// <summary>
  /// Choice for handling a download item, with Cancel as -1, then Skip, SaveCopy and Overwrite in
  /// rising order.
  /// </summary>
  internal enum DownloadHandleState
  {
    Cancel = -1,
    Skip = 0,
    SaveCopy = 1,
    Overwrite = 2
  }

  #endregion

  public enum ConnectionScreenType
  {
    LiveView,
    Download,
    Combined
  }

  /// <summary>
  /// Reason a restart is indicated; Nothing is 0.
  /// </summary>
  public enum AppRestartIndication
  {
    Nothing = 0,
    AdminRightsRequired = 1,
    TranslationChanged = 2
  }

  /// <summary>
  /// Returns a Task so handlers can be awaited, and receives the device together with its state
  /// before and after the change.
  /// </summary>
  public delegate Task USBMasterConnectionChangedEventHandler(
    FTDI_USBDeviceInfo usbDevice, USBMasterConnectionState oldState, USBMasterConnectionState newState);

  public enum USBMasterConnectionState
  {
    Connected = 0,
    Disconnected = 1
  }

  public delegate void UpdatePluginSupportDelegate(object sender, PropertyChangedEventArgs e);

  /// <summary>
  /// Dialog callbacks: an init delegate supplies the starting data, and a finished delegate takes
  /// the result and returns a Task of bool; the Ext forms also take a parameter object.
  /// </summary>
  public delegate object InitSelection();
  public delegate Task<object> InitSelectionAsync();
  public delegate Task<bool> SelectionFinished(object selectionResult);
  public delegate Task<bool> SelectionFinishedAsync(object selectionResult);
  public delegate Task<bool> SelectionFinishedExt(object selectionResult, object selectionParameter);
  public delegate Task<bool> SelectionFinishedExtAsync(object selectionResult, object selectionParameter);

  /// <summary>
  /// Role of an instance in comparison mode: none, the reference recording or the current
  /// recording.
  /// </summary>
  public enum VisuPressComparisionInstanceType
  {
    [Description("None")]
    None = 0,
    [Description("ReferenceRecording")]
    ReferenceRecording = 1,
    [Description("CurrentRecording")]
    CurrentRecording = 2
  }

  public static class GlobalVar
  {
    // sensortypes icons
    public const string FoundSensorTypePlantaPressLeftImageName = "sensor_left_found.png";
    public const string FoundSensorTypePlantaPressRightImageName = "sensor_right_found.png";
    public const string FoundSensorTypeSeatMatImageName = "sensor_seatmat.png";

    // logo
    public const string  VisuPressLogoQuadrat = "PlantaPressLogo.png";
  }

  /// <summary>
  /// Rows of a statistic view, with All as 4 after the four single measures.
  /// </summary>
  internal enum StatisticViewRow
  {
    [Description("Maximum")]
    Maximum = 0,
    [Description("Minimum")]
    Minimum = 1,
    [Description("Average")]
    Average = 2,
    [Description("Area")]
    Area = 3,
    [Description("All")]
    All = 4
  }
}
