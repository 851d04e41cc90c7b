using System;
using System.Net.NetworkInformation;
using System.Linq;
using System.Threading.Tasks;
using System.ServiceModel;
using VisuPress.CoreTypes;
using Helpers;
using MeasuringComponents;
using VisuPressPlugins;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPress
{
  /// <summary>
  /// Parameterless on purpose; raised when the one-way example callback arrives.
  /// </summary>
  public delegate void NotifyExampleOperationFinished();

  /// <summary>
  /// Callback the service calls on the client. One-way members return no reply, so a failure there
  /// is not reported to the caller; Echo is two-way and waits for the reply.
  /// </summary>
  public interface IIpcCallback
  {
    [OperationContract(IsOneWay = true)]
    void OnExampleOperationFinished();
    [OperationContract(IsOneWay = true)]
    void OnServerMessage(string message);
    [OperationContract]
    string Echo(string value);
  }

  // This interface will provide the methods for the COMPARISION and its instances.
  [ServiceContract(CallbackContract = typeof(IIpcCallback))]
  public interface IIpcComparisionService : IIpcVisuPressHandshakeInformation, IIpcVisuPressGuiOperations, IIpcVisuPressCompareDataOperations
  {
    /// <summary>
    /// One-way, so the caller does not wait and sees no fault from the handler.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void NotifyClient(string message);

    // for connection tests
    [OperationContract]
    Task<bool> Ping();

  }

  /// <summary>
  /// Read-only queries a second instance uses to learn the comparison state and the recordings in
  /// play.
  /// </summary>
  [ServiceContract]
  public interface IIpcVisuPressHandshakeInformation
  {
    /// <summary>
    /// Tells a newly started instance whether comparison is already running before it asks anything
    /// else.
    /// </summary>
    [OperationContract]
    bool IsComparisionModeStarted();
    [OperationContract]
    VisuPressComparisionInstanceType GetComparisionInstanceType();
    [OperationContract]
    RecordInfoCore GetCurrentRecording();
    [OperationContract]
    RecordInfoCore GetReferenceRecording();
    /// <summary>
    /// Lets both instances check that they show the same master data.
    /// </summary>
    [OperationContract]
    Guid GetMasterDataId();

    /// <summary>
    /// Instance will get the screenidx of other instance for change current active screen
    /// </summary>
    /// <returns></returns>
    [OperationContract]
    int GetReferenceScreenIndex();

    // compare instance need a OK if it wants to close
    /// <summary>
    /// Compare Instance will ask the controlling instance (ask for compare data) if it wants to close.
    /// The controlling instance get ask and need to send back a OK.
    /// </summary>
    [OperationContract]
    Task<bool> NotifyFinishComparision(); // this should be return (wait)
  }

  /// <summary>
  /// Reference data served to the compare instance. Array results are serialized per call, so the
  /// receiver gets its own copy.
  /// </summary>
  [ServiceContract]
  public interface IIpcVisuPressCompareDataOperations
  {
    [OperationContract]
    string GetRecordDescriptionAndDateFromReference();
    [OperationContract]
    int GetSensorCountFromReference();


    [OperationContract]
    string[] GetPressureUnitsTextFromReference();
    [OperationContract]
    string[] GetSerialNumberTextFromReference();
    [OperationContract]
    string[] GetSensorTypeTextFromReference();
    [OperationContract]
    string[] GetSensorSizeTextFromReference();

    /// <summary>
    /// Null when the reference has no scale limit to share.
    /// </summary>
    [OperationContract]
    float? GetScaleMinimumFromReference();
    [OperationContract]
    float? GetScaleMaximumFromReference();
    /// <summary>
    /// Null when the reference cannot say whether tara is active.
    /// </summary>
    [OperationContract]
    bool? GetIsTaraSelectedInReference();

    [OperationContract]
    Task<ReferenceMarkerItem[]> GetReferenceMarkerFromReference();

    [OperationContract]
    Task<FrameStatistic[]> GetStatisticFramesFromReference(StatisticFrameType statisticFrameType, bool useTaredValues);
    [OperationContract]
    Task<FrameStatistic> GetStatisticFramesForReferenceMarkerFromReference(ReferenceMarkerItem referenceMarker, bool useTaredValues);

    /// <summary>
    /// sensorValues is jagged, one array per sensor; withMaxMarker defaults to false.
    /// </summary>
    [OperationContract]
    Task<ImgDataContainer[]> GetVisualizationImagesFromReference(float[][] sensorValues, bool withMaxMarker = false);
    [OperationContract]
    Task<ImgDataContainer[]> GetVisualizationImagesWithReferenceMarkerFromReference(float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers);
    [OperationContract]
    Task<ImgDataContainer[]> GetVisualizationImagesWithMasspointHistoryFromReference(float[][] sensorValues, bool useTaredValues);
    [OperationContract]
    Task<ImgDataContainer> GetVisualizationCopImageFromReference(float[][] sensorValues, bool useTaredValues);
    /// <summary>
    /// labelCount defaults to 4 scale labels.
    /// </summary>
    [OperationContract]
    Task<ImgDataContainer> GetVisualizationScaleImageFromReference(uint width, uint height, uint labelCount = 4);
    [OperationContract]
    Task<ImgDataContainer[]> GetVisualizationBorderImageFromReference();

  }

  /// <summary>
  /// GUI commands mirrored between the controlling instance and the compare instance.
  /// </summary>
  [ServiceContract]
  public interface IIpcVisuPressGuiOperations
  {
    /// <summary>
    /// True when the other instance handled the button press.
    /// </summary>
    [OperationContract]
    Task<bool> NotifyPressAnalyseToolbarButton(string btnName);
    [OperationContract]
    Task<bool> NotifyPressVisCmdMenuButtonForComparision(string btnName, bool newState);

    [OperationContract]
    Task NotifyNewScaleLimits(float newMinScale, float newMaxScale);

    /// <summary>
    /// One-way, so sending statistics never blocks on the receiver. pressureAreaMM2 is an absolute
    /// area; pressureArea is counted separately.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    Task NotifyNewCurrentStatisticData(
      int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure,
      double ttlBackPressure, int pressureArea, double pressureAreaMM2, UInt64 frameCounter);

    [OperationContract(IsOneWay = true)]
    Task NotifyNewOverallStatisticData(
      int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure,
      double ttlBackPressure, int pressureArea, double pressureAreaMM2, UInt64 frameCounter);

    [OperationContract(IsOneWay = true)]
    Task NotifyReferenceMarkerItems(ReferenceMarkerItem[] arrReferenceMarker, ReferenceMarkerItem activeReferenceMarker, bool doWink);

    /// <summary>
    /// Locks or unlocks the other instance's GUI while it is busy.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    Task ChangeIsGuiEnabledStatus(bool isEnabled);
  }

  // This solution is really tricky - but can not imagine another one
  // 1 create Method that call the interface
  // 2 create the Delegate (do not use System.Action because of use delegates of different types in the same way as .GetInvocationList() )
  // 3 define the Delegate as public auto-property inside the class/component to get the information
  // 4 create helper funct to init such things

  /// <summary>
  /// event handler to notify the controlling instance for a pressed toolbar button.
  /// </summary>
  /// <returns>True: indicates that handle was success</returns>
  public delegate Task<bool> NotifyToolbarButtonPressed(string btnName);
  /// <summary>
  /// Carries the button's new on/off state as well.
  /// </summary>
  public delegate Task<bool> NotifyToolbarButtonSwitchPressed(string btnName, bool newState);

  /// <summary>
  /// requests scale minimum from main instance. 
  /// </summary>
  public delegate System.Nullable<float> NotifyScaleLimitFromReference();
  /// <summary>
  /// Receiving end of NotifyNewScaleLimits.
  /// </summary>
  public delegate Task NotifyNewScaleLimitsReceived(float newMinScale, float newMaxScale);

  /// <summary>
  /// The parameter is named pressureAreaPercent here, while the contract calls it pressureArea; the
  /// value passes through by position.
  /// </summary>
  public delegate Task NotifyNewStatisticDataReceived(
    int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure,
    double ttlBackPressure, int pressureAreaPercent, double pressureAreaMM2, UInt64 frameCounter);

  public delegate Task<ReferenceMarkerItem[]> NotifyReferenceMarkerFromReferenceRequest();
  public delegate Task NotifyReferenceMarkerItemsReceived(ReferenceMarkerItem[] arrReferenceMarker, ReferenceMarkerItem activeReferenceMarker, bool doWink);

  /// <summary>
  /// Local handlers that answer the matching Get...FromReference contract calls, wired through the
  /// pattern described above.
  /// </summary>
  public delegate int NotifyReferenceSensorCountRequest();
  public delegate string NotifyReferenceRecordDescriptionAnDateRequest();
  public delegate System.Nullable<bool> NotifyIsTaraSelectedInReference();
  public delegate string[] NotifyTextFromReference();
  public delegate Task<FrameStatistic>  NotifyStatisticFramesForReferenceMarkerFromReferenceRequest(ReferenceMarkerItem referenceMarker, bool useTaredValues);
  public delegate Task<FrameStatistic[]> NotifyStatisticFramesFromReferenceRequest(StatisticFrameType statisticFrameType, bool useTaredValues);
  public delegate Task<ImgDataContainer[]> NotifyVisualizationImagesFromReference(float[][] sensorValues, bool withMaxMarker);
  public delegate Task<ImgDataContainer[]> NotifyVisualizationImagesWithReferenceMarkerFromReference(float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers);
  public delegate Task<ImgDataContainer[]> NotifyVisualizationImagesWithMasspointHistory(float[][] sensorValues, bool useTaredValues);
  public delegate Task<ImgDataContainer> NotifyVisualizationCopImage(float[][] sensorValues, bool useTaredValues);
  /// <summary>
  /// labelCount defaults to 4, matching GetVisualizationScaleImageFromReference.
  /// </summary>
  public delegate Task<ImgDataContainer> NotifyVisualizationScaleImage(uint width, uint height, uint labelCount = 4);
  public delegate Task<ImgDataContainer[]> NotifyVisualizationBorderImage();
  public delegate Task NotifyChangeGuiIsEnabledStatus(bool newIsEnabledStatus);

  /// <summary>
  /// Handler answering NotifyFinishComparision; true allows the compare instance to close.
  /// </summary>
  public delegate Task<bool> NotifyComparisionFinished();

}
