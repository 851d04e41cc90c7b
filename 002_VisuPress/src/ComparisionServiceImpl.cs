/*
 * Provides the named-pipe WCF service through which two instances of the program cooperate while a
 * current recording is compared with a reference recording. One object serves every call, so the
 * recordings, master data id, screen index and instance type that the host sets here are what
 * remote callers read back. Nearly every other operation is relayed to an event that the hosting
 * code subscribes; its result goes back to the caller. When no handler is subscribed or the
 * handler throws, the exception is logged and a default value such as false, null or -1 is
 * returned instead of a fault. ClientCallback is the receiving side of the server-to-client
 * callback calls.
 */
using Helpers;
using MeasuringComponents;
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress
{

	#region ComparisionServiceImpl
    /// <summary>
    /// InstanceContextMode.Single is what allows an already constructed object to be handed to
    /// ServiceHost. The class has no parameterless constructor, so WCF could not create it on its
    /// own. With the default ConcurrencyMode.Single, incoming calls on this one object are
    /// processed one at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ComparisionServiceImpl : IIpcComparisionService, IIpcVisuPressHandshakeInformation, IIpcVisuPressGuiOperations, IIpcVisuPressCompareDataOperations
    {
		///////////////////////////////////////////////////////
		#region Ctor.:	ComparisionServiceImpl(VisuPressComparisionInstanceType eIpcComparisionInstance)
        public ComparisionServiceImpl(VisuPressComparisionInstanceType eIpcComparisionInstance)
        {
            // The instance type decides how NotifyFinishComparision reacts: it either shuts down
            // this application or forwards to ComparisionFinished.
            IpcComparisionInstanceType = eIpcComparisionInstance;
        }
        #endregion Ctor.:	ComparisionServiceImpl(VisuPressComparisionInstanceType eIpcComparisionInstance)

		///////////////////////////////////////////////////////
		#region Binding

        /// <summary>
        /// Binding of the service and of the other instance's proxy: a named pipe of this machine
        /// whose message size and reader quotas admit the images and statistic frames the
        /// operations carry (WCF's defaults stop at 64 KB and arrays of 16384 items).
        /// </summary>
        public static NetNamedPipeBinding CreateBinding()
        {
            // In the default buffered transfer mode, MaxBufferSize has to equal
            // MaxReceivedMessageSize, so both are raised to int.MaxValue together. The maximal
            // reader quotas let large float[][] sensor arrays and image arrays be deserialized.
            return new NetNamedPipeBinding()
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max
            };
        }
        #endregion Binding

		///////////////////////////////////////////////////////
		#region Test 

        public async Task<bool> Ping()
        {
            // Does no work, so a true reply proves only that the pipe and the service object are
            // reachable.
            return true;
        }
        #endregion Test
		///////////////////////////////////////////////////////
        #region Identification properties

        public Guid MasterDataId { get; set; } = Guid.Empty;
        #endregion Identification properties
		///////////////////////////////////////////////////////
        #region Workflow properties

        public bool ComparisionModeStarted {get; set;}
        /// <summary>
        /// Set by the constructor; the public setter lets the host switch roles later, which
        /// changes what NotifyFinishComparision does.
        /// </summary>
        public VisuPressComparisionInstanceType IpcComparisionInstanceType { get; set; }
        #endregion Workflow properties
		///////////////////////////////////////////////////////
        #region Workflow methods 

        public bool IsComparisionModeStarted()
        {
            // Only reports the flag; nothing in this class ever sets it, so it stays false until
            // the host assigns ComparisionModeStarted.
            return ComparisionModeStarted;
        }
        public VisuPressComparisionInstanceType GetComparisionInstanceType()
        {
            return IpcComparisionInstanceType;
        }
        #endregion Workflow methods 
		///////////////////////////////////////////////////////
        #region Recordings

        public RecordInfoCore GetCurrentRecording()
        {
            // Returns whatever the host last assigned to CurrentRecording, unchanged; the getter
            // methods exist so the value can be read through the service contract.
            return CurrentRecording;
        }
        public RecordInfoCore CurrentRecording { get; set; }
        public RecordInfoCore GetReferenceRecording()
        {
            return ReferenceRecording;
        }
        public RecordInfoCore ReferenceRecording { get; set; }
        #endregion Recordings
		///////////////////////////////////////////////////////
        #region MasterData
        public Guid GetMasterDataId()
        {
            // Returns Guid.Empty until the host assigns MasterDataId, so a caller has to treat
            // that value as "not set".
            return MasterDataId;
        }
        #endregion MasterData
		///////////////////////////////////////////////////////
        #region Reference info

        public int ReferenceScreenIndex { get; set; } = -1;
        /// <summary>
        /// Returns -1 until the host assigns a screen, so a caller must check for a negative value
        /// before using the index.
        /// </summary>
        public int GetReferenceScreenIndex()
        {
            return ReferenceScreenIndex;
        }  
        #endregion Reference info

		///////////////////////////////////////////////////////
		#region Callbacks - (Events) 
        
        public event NotifyComparisionFinished ComparisionFinished;
        #endregion Callbacks - (Events) 
		///////////////////////////////////////////////////////
        #region Child to Parent commands - process notifications

        public async Task<bool> NotifyFinishComparision()
        {
            bool bRes = false;

            try
            {
                // The reference-recording instance ends its own application, while the
                // current-recording instance hands the notification on to its subscriber. Any
                // other instance type leaves bRes false.
                if (IpcComparisionInstanceType == VisuPressComparisionInstanceType.ReferenceRecording)
                {
                    // Application.Shutdown must run on the thread that owns the Application. If it
                    // throws, the catch below logs the exception and the call returns false.
                    Application.Current.Shutdown();
                    bRes = true;
                }
                else if (IpcComparisionInstanceType == VisuPressComparisionInstanceType.CurrentRecording)
                {
                    if (ComparisionFinished != null)
                    {
                        // Without a subscriber the result stays false. If several handlers are
                        // attached, invoking the delegate returns only the last handler's Task, so
                        // only that one is awaited and its result is reported.
                        bRes = await ComparisionFinished();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(NotifyFinishComparision)}(): failed unexpected!", ex);
            }

            // false means either that no handler answered or that something failed; the log is the
            // only way to tell the two apart.
            return bRes;
        }
        
        public event NotifyToolbarButtonPressed AnalyseToolbarButtonPressed;
        public async Task<bool> NotifyPressAnalyseToolbarButton(string btnName)
        {
            bool bRes = false;
            try
            {
                // The button name is passed through as received; no validation or mapping happens
                // here.
                if (AnalyseToolbarButtonPressed != null)
                {
                    // The handler's answer becomes the remote caller's result. With no subscriber
                    // the press is reported as not handled (false).
                    bRes = await AnalyseToolbarButtonPressed(btnName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("NotifyAnalyseToolbarButtonPressed(): failed unexpected!", ex);
            }
            return bRes;
        }

        public event NotifyToolbarButtonSwitchPressed VisCmdMenuButtonPressed;
        public async Task<bool> NotifyPressVisCmdMenuButtonForComparision(string btnName, bool newState)
        {
            bool bRes = false;
            try
            {
                if (VisCmdMenuButtonPressed != null)
                {
                    // newState carries the button's toggled state to the handler unchanged; the
                    // reply is false when nobody is subscribed or the handler fails.
                    bRes = await VisCmdMenuButtonPressed(btnName, newState);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(NotifyPressVisCmdMenuButtonForComparision)}(): failed unexpected!", ex);
            }
            return bRes;
        }

        public event NotifyNewScaleLimitsReceived NewScaleLimitsReceived;
        /// <summary>
        /// No return value, so the caller learns nothing about failures. A handler exception is
        /// only logged, and no check is made that newMinScale is below newMaxScale.
        /// </summary>
        public async Task NotifyNewScaleLimits(float newMinScale, float newMaxScale)
        {
            try
            {
                if (NewScaleLimitsReceived != null)
                {
                    await NewScaleLimitsReceived(newMinScale, newMaxScale);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(NotifyNewScaleLimits)}(): failed unexpected!", ex);
            }
        }
        #endregion Child to Parent commands - process notifications
		///////////////////////////////////////////////////////
        #region Child to Parent commands - process data

        public event NotifyNewStatisticDataReceived NewCurrentStatisticDataReceived;
        /// <summary>
        /// Shares its delegate type with NotifyNewOverallStatisticData but raises a separate event,
        /// so a handler only sees the current-frame figures it subscribed to. frameCounter is an
        /// unsigned 64-bit counter passed through unchanged.
        /// </summary>
        public async Task NotifyNewCurrentStatisticData(int visIdx, 
                                   float maxPressure,
                                   float minPressure,
                                   float avgPressure,
                                   double ttlFrontPressure,
                                   double ttlBackPressure,
                                   int pressureArea,
                                   double pressureAreaMM2,
                                   ulong frameCounter
                                  )
        {
            try
            {
                if (NewCurrentStatisticDataReceived != null)
                {
                    await NewCurrentStatisticDataReceived(visIdx, 
                                                          maxPressure, 
                                                          minPressure, 
                                                          avgPressure, 
                                                          ttlFrontPressure, 
                                                          ttlBackPressure, 
                                                          pressureArea, 
                                                          pressureAreaMM2,
                                                          frameCounter
                                                         );
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("NotifySensorStatisticData(): failed unexpected!", ex);
            }
        }

        public event NotifyNewStatisticDataReceived NewOverallStatisticDataReceived;
        public async Task NotifyNewOverallStatisticData(int visIdx,
                                   float maxPressure,
                                   float minPressure,
                                   float avgPressure,
                                   double ttlFrontPressure,
                                   double ttlBackPressure,
                                   int pressureArea,
                                   double pressureAreaMM2,
                                   ulong frameCounter
                                  )
        {
            try
            {
                if (NewOverallStatisticDataReceived != null)
                {
                    // Same parameters as the current statistic, routed to
                    // NewOverallStatisticDataReceived instead.
                    await NewOverallStatisticDataReceived(visIdx, maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("NotifySensorStatisticData(): failed unexpected!", ex);
            }
        }

        public event NotifyReferenceMarkerItemsReceived NewReferenceMarkerItemsReceived;
        /// <summary>
        /// The array, the active marker and doWink reach the handler as deserialized from the
        /// message; null values are not checked here.
        /// </summary>
        public async Task NotifyReferenceMarkerItems(ReferenceMarkerItem[] arrReferenceMarker, ReferenceMarkerItem activeReferenceMarker, bool doWink)
        {
            try
            {
                if (NewReferenceMarkerItemsReceived != null)
                {
                    await NewReferenceMarkerItemsReceived(arrReferenceMarker, activeReferenceMarker, doWink);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("NotifyReferenceFrame(): failed unexpected!", ex);
            }
        }

        public event NotifyReferenceRecordDescriptionAnDateRequest ReferenceRecordDescriptionAndDateRequest;
        /// <summary>
        /// Unlike the asynchronous relays, this request is answered synchronously by the handler's
        /// return value. null stands for "no subscriber" and "handler failed" alike.
        /// </summary>
        public string GetRecordDescriptionAndDateFromReference()
        {
            try
            {
                if (ReferenceRecordDescriptionAndDateRequest != null)
                {
                    return ReferenceRecordDescriptionAndDateRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetRecordDescriptionAndDateFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }
        
        public event NotifyReferenceSensorCountRequest ReferenceSensorCountRequest;
        /// <summary>
        /// -1 is the fallback for a missing subscriber or a failure, so a real count of 0 stays
        /// distinguishable from "no answer".
        /// </summary>
        public int GetSensorCountFromReference()
        {
            try
            {
                if (ReferenceSensorCountRequest != null)
                {
                    return ReferenceSensorCountRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetSensorCountFromReference)}(): failed unexpected!", ex);
            }

            return -1;
        }

        public event NotifyTextFromReference PressureUnitsTextFromReferenceRequest;
        /// <summary>
        /// The text requests share one delegate type, so each of them needs its own event to be
        /// answered separately. null is returned when no handler answers.
        /// </summary>
        public string[] GetPressureUnitsTextFromReference()
        {
            try
            {
                if (PressureUnitsTextFromReferenceRequest != null)
                {
                    return PressureUnitsTextFromReferenceRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetPressureUnitsTextFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyTextFromReference SerialNumberTextFromReferenceRequest;
        public string[] GetSerialNumberTextFromReference()
        {
            try
            {
                if (SerialNumberTextFromReferenceRequest != null)
                {
                    return SerialNumberTextFromReferenceRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetSerialNumberTextFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyTextFromReference SensorTypeTextFromReferenceRequest;
        public string[] GetSensorTypeTextFromReference()
        {
            try
            {
                if (SensorTypeTextFromReferenceRequest != null)
                {
                    return SensorTypeTextFromReferenceRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetSensorTypeTextFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyTextFromReference SensorSizeTextFromReferenceRequest;
        public string[] GetSensorSizeTextFromReference()
        {
            try
            {
                if (SensorSizeTextFromReferenceRequest != null)
                {
                    return SensorSizeTextFromReferenceRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetSensorSizeTextFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyIsTaraSelectedInReference IsTaraSelectedInReferenceRequest;
        /// <summary>
        /// The nullable result gives three outcomes: true or false from the handler, or null when
        /// the reference side did not answer.
        /// </summary>
        public bool? GetIsTaraSelectedInReference()
        {
            try
            {
                if (IsTaraSelectedInReferenceRequest != null)
                {
                    return IsTaraSelectedInReferenceRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetIsTaraSelectedInReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyReferenceMarkerFromReferenceRequest ReferenceMarkerFromReferenceRequest;
        /// <summary>
        /// Awaits the handler's Task before returning; if the Task faults, the exception lands in
        /// the catch and null is returned.
        /// </summary>
        public async Task<ReferenceMarkerItem[]> GetReferenceMarkerFromReference()
        {
            try
            {
                if (ReferenceMarkerFromReferenceRequest != null)
                {
                    return await ReferenceMarkerFromReferenceRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetReferenceMarkerFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyStatisticFramesFromReferenceRequest StatisticFramesFromReferenceRequest;
        /// <summary>
        /// statisticFrameType and useTaredValues are forwarded unchanged, so the reference side
        /// decides which frames to return and whether to use tared values.
        /// </summary>
        public async Task<FrameStatistic[]> GetStatisticFramesFromReference(StatisticFrameType statisticFrameType, bool useTaredValues)
        {
            try
            {
                if (StatisticFramesFromReferenceRequest != null)
                {
                    return await StatisticFramesFromReferenceRequest(statisticFrameType, useTaredValues);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetStatisticFramesFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyStatisticFramesForReferenceMarkerFromReferenceRequest StatisticFramesForReferenceMarkerFromReferenceRequest;
        /// <summary>
        /// Returns a single FrameStatistic for one marker, unlike GetStatisticFramesFromReference,
        /// which returns an array.
        /// </summary>
        public async Task<FrameStatistic> GetStatisticFramesForReferenceMarkerFromReference(ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            try
            {
                if (StatisticFramesForReferenceMarkerFromReferenceRequest != null)
                {
                    return await StatisticFramesForReferenceMarkerFromReferenceRequest(referenceMarker, useTaredValues);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetStatisticFramesForReferenceMarkerFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyChangeGuiIsEnabledStatus IsGuiEnabledStatusChangedRequest;
        /// <summary>
        /// Only forwards the requested enabled state; whether the GUI actually changes depends on
        /// the subscriber.
        /// </summary>
        public async Task ChangeIsGuiEnabledStatus(bool newGuiIsEnabledStatus)
        {
            try
            {
                if (IsGuiEnabledStatusChangedRequest != null)
                {
                    await IsGuiEnabledStatusChangedRequest(newGuiIsEnabledStatus);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(ChangeIsGuiEnabledStatus)}(): failed unexpected!", ex);
            }
        }
        public event NotifyScaleLimitFromReference ScaleMinimumFromReferenceRequest;
        /// <summary>
        /// null means no value came from the reference side, so a caller must not read it as a
        /// minimum of 0.
        /// </summary>
        public float? GetScaleMinimumFromReference()
        {
            try
            {
                if (ScaleMinimumFromReferenceRequest != null)
                {
                    return ScaleMinimumFromReferenceRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetScaleMinimumFromReference)}(): failed unexpected!", ex);
            }
            return null;
        }
        public event NotifyScaleLimitFromReference ScaleMaximumFromReferenceRequest;
        /// <summary>
        /// Queried separately from the minimum, so the two limits can come from different moments
        /// if the reference changes between the calls.
        /// </summary>
        public float? GetScaleMaximumFromReference()
        {
            try
            {
                if (ScaleMaximumFromReferenceRequest != null)
                {
                    return ScaleMaximumFromReferenceRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetScaleMaximumFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyVisualizationImagesFromReference VisualizationImagesFromReferenceRequest;
        /// <summary>
        /// Image arrays travel back over the pipe, which depends on the enlarged message size and
        /// quotas from CreateBinding.
        /// </summary>
        public async Task<ImgDataContainer[]> GetVisualizationImagesFromReference(float[][] sensorValues, bool withMaxMarker)
        {
            try
            {
                if (VisualizationImagesFromReferenceRequest != null)
                {
                    return await VisualizationImagesFromReferenceRequest(sensorValues, withMaxMarker);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetVisualizationImagesFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyVisualizationImagesWithReferenceMarkerFromReference VisualizationImagesWithReferenceMarkerFromReferenceRequest;
        public async Task<ImgDataContainer[]> GetVisualizationImagesWithReferenceMarkerFromReference(float[][] sensorValues, ReferenceMarkerItem[] referenceMarker)
        {
            try
            {
                if (VisualizationImagesWithReferenceMarkerFromReferenceRequest != null)
                {
                    // The log message names GetVisualizationImagesFromReference, so failures of
                    // this marker variant appear in the log under that name.
                    return await VisualizationImagesWithReferenceMarkerFromReferenceRequest(sensorValues, referenceMarker);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetVisualizationImagesFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyVisualizationImagesWithMasspointHistory VisualizationImagesWithMasspointHistoryFromReferenceRequest;
        public async Task<ImgDataContainer[]> GetVisualizationImagesWithMasspointHistoryFromReference(float[][] sensorValues, bool useTaredValues)
        {
            try
            {
                if (VisualizationImagesWithMasspointHistoryFromReferenceRequest != null)
                {
                    // useTaredValues is forwarded with the sensor values; the history images are
                    // produced entirely by the subscriber.
                    return await VisualizationImagesWithMasspointHistoryFromReferenceRequest(sensorValues, useTaredValues);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetVisualizationImagesWithMasspointHistoryFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyVisualizationCopImage VisualizationCopImageFromReferenceRequest;
        public async Task<ImgDataContainer> GetVisualizationCopImageFromReference(float[][] sensorValues, bool useTaredValues)
        {
            try
            {
                if (VisualizationCopImageFromReferenceRequest != null)
                {
                    // Returns a single image container, unlike the array results of the other
                    // visualization requests.
                    return await VisualizationCopImageFromReferenceRequest(sensorValues, useTaredValues);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetVisualizationCopImageFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyVisualizationScaleImage VisualizationScaleImageFromReferenceRequest;
        /// <summary>
        /// The default of 4 labels applies only when a C# caller omits the argument on a reference
        /// with this signature. Over the pipe the value in the message is used as received.
        /// </summary>
        public async Task<ImgDataContainer> GetVisualizationScaleImageFromReference(uint width, uint height, uint labelCount = 4)
        {
            try
            {
                if (VisualizationScaleImageFromReferenceRequest != null)
                {
                    return await VisualizationScaleImageFromReferenceRequest(width, height, labelCount);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetVisualizationScaleImageFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }

        public event NotifyVisualizationBorderImage VisualizationBorderImageFromReferenceRequest;
        public async Task<ImgDataContainer[]> GetVisualizationBorderImageFromReference()
        {
            try
            {
                if (VisualizationBorderImageFromReferenceRequest != null)
                {
                    // Takes no input, so the subscriber decides which border images to return;
                    // null when none is subscribed.
                    return await VisualizationBorderImageFromReferenceRequest();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetVisualizationBorderImageFromReference)}(): failed unexpected!", ex);
            }

            return null;
        }
        #endregion Child to Parent commands - process data
        ///////////////////////////////////////////////////////
        #region Server -> Client demo

        public void NotifyClient(string message)
        {
            // OperationContext.Current is set only while a WCF operation is executing, and
            // GetCallbackChannel requires a duplex contract. Called from anywhere else this
            // throws, and nothing here catches it.
            var callback = OperationContext.Current.GetCallbackChannel<IIpcCallback>();
            callback.OnServerMessage("Server sendet: " + message);
            // The string returned by Echo is discarded; the call only exercises a callback round
            // trip.
            callback.Echo("Ping");
        }
        #endregion Server -> Client demo
    }
    #endregion ComparisionServiceImpl

	///////////////////////////////////////////////////////
	#region ClientCallback
    public class ClientCallback : IIpcCallback
    {
        public event NotifyExampleOperationFinished ExampleOperationFinished;
        public void OnExampleOperationFinished()
        {
            // The null-conditional invoke makes the callback a no-op when nobody has subscribed.
            ExampleOperationFinished?.Invoke();
        }
        public void OnServerMessage(string message)
        {
            Console.WriteLine("Callback vom Server erhalten: " + message);
        }

        public string Echo(string value)
        {
            Console.WriteLine("Server ruft Echo auf: " + value);
            // Prefixes the received text; for example, "Ping" yields "Echo erhalten: Ping".
            return "Echo erhalten: " + value;
        }
    }
    #endregion ClientCallback
}
