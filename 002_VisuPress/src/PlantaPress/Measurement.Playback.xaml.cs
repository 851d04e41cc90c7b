/*
 * Replays a stored pressure record in the measurement page by feeding its saved frames through the
 * same raw-sensor and IMU handlers that process live data. InitPlaySync copies the record's frames
 * into per-sensor arrays and a shared time-key line. StartPlaySync then starts a long-running
 * loop, StartPlayingRecordData, which advances a running time key either with the wall clock or
 * frame by frame with a delay for slower speeds. Each step goes through DirectReadDataFromRecord,
 * which advances m_CurrentFrame, picks the next key with ChooseNextTimeKey and, when the
 * render-rate limiter allows, draws the frame through SetPlayerToFrame and SetSensorToFrame.
 * Pause, resume and stop are coordinated through ShallPlayingData, ShallStopPlayingData and
 * SignalEvent_ShallPlayingData, and seeking goes through SetCurrentFrameAsync, which leaves
 * playback paused.
 */
#nullable disable

using FtdiCommunication.MatrixSensor.IMU;
using Helpers;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VisuPress;
using VisuPress.Logging;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppPage;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// UserControl für das Übersichtsfenster
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region Play record operation properties
        /// <summary>
        /// Seeks to a frame: renders it, aligns the running time key and the next key with it, and
        /// switches to pause. Passing -1 is how callers return to the start; no frame data is fed
        /// for it, because every frame-indexed lookup below checks for a non-negative index.
        /// </summary>
        public async Task SetCurrentFrameAsync(int frameIdx, bool forceChange = false)
        {
            // Re-selecting the current frame is skipped unless it is -1 or forceChange is set, so
            // repeated seeks to the same position don't re-render.
            if (m_CurrentFrame != frameIdx || m_CurrentFrame == -1 || forceChange) 
            {
                CurrentFrame = frameIdx;

                await SetPlayerToFrame(CurrentFrame);

                if (m_arrFramesTimeKeyLine != null &&
                    m_CurrentFrame >= 0 &&
                    m_CurrentFrame < m_arrFramesTimeKeyLine.Length)
                {
                    // The running time key must match the selected frame, so that a later
                    // StartPlaySync or ChooseNextTimeKey continues from this frame's time rather
                    // than from an older one.
                    m_MainTimeKey = m_arrFramesTimeKeyLine[m_CurrentFrame];
                    ChooseNextTimeKey(m_MainTimeKey);
                }

                // Any seek ends in pause, even if playback was running.
                CurrentPlayMode = PlayMode.Pause;

                //This is kind of a hack. For Playing we have live data till the play button is pressed and then we compare live data with a stored file that is normalized.
                // So showing the stored file data, overwritten directly by availble live data is confusing. So we reset the MD, so that the next event are overwritten directly.
                ClearVisCtrlsMassPoints();
                if (ShowLiveCop)
                {
                    ClearCopCtrlsMassPoints();
                }
            }
        }

        /// <summary>
        /// Resets every visualization slot, then seeks to -1 (the position before the first frame)
        /// and reapplies the scale. StopDataPlaying relies on this to bring the view back to the
        /// start.
        /// </summary>
        private async Task ResetPlayerToStart(bool paused = true)
        {
            for (int vizIndex = 0; vizIndex < VizViewSingleton.VisualizationCount; vizIndex++)
            {
                ResetVisualization(vizIndex);
            }
            await SetCurrentFrameAsync(-1);
            await ScaleChanged();            
        }

        /// <summary>
        /// Draws one frame of the loaded record on every sensor, then updates the flag markers and
        /// the frame-position marker. It returns without drawing while live or none mode is
        /// starting, when play mode is neither running nor starting, or when the record, its device
        /// set info, its frames or the time-key line are missing.
        /// </summary>
        private async Task SetPlayerToFrame(int frameIndex)
        {
            int sensorCount = 0;
            // The current-frame analysis belongs to one frame, so it is built anew for this one.
            m_Analyse_CurrentlySelectedFrameRaw = null;
            m_Analyse_CurrentlySelectedFrameTared = null;

            if (StartingLiveMode || StartingNoneMode)
            {
                return;
            }

            if (!IsPlayModeRunning && !StartingPlayMode) return;

            if (CurrentDataRecord == null) return;
            if (CurrentDataRecord.DeviceSetInfo == null) return;
            if (CurrentDataRecord.FrameCount == 0) return;

            if (m_arrFramesTimeKeyLine == null) return;

            try
            {
                sensorCount = (int)CurrentDataRecord?.DeviceSetInfo?.SensorConnectionCount;

                // The main time key is only moved when the index is inside the time-key line; for
                // -1 it keeps its previous value and the sensors receive no frame.
                if (m_arrFramesTimeKeyLine != null &&
                    frameIndex < m_arrFramesTimeKeyLine.Length &&
                    frameIndex >= 0)
                {
                    m_MainTimeKey = m_arrFramesTimeKeyLine[frameIndex];
                }

                for (int sensorIdx = 0; sensorIdx < sensorCount; sensorIdx++)
                {
                    if (CurrentDataRecord == null) return;
                    if (CurrentDataRecord.DeviceSetInfo == null) return;

                    // Each sensor is updated through the dispatcher at Render priority, so the
                    // controls are changed on the UI thread even when this runs from the playback
                    // task via Task.Run.
                    await Dispatcher.InvokeAsync(async () =>
                    {
                        // Simply for rendering!
                        await SetSensorToFrame(sensorIdx, frameIndex, m_MainTimeKey);
                    }, DispatcherPriority.Render);
                }

                await SwitchFlagMarkerVisibility();
                await Dispatcher.InvokeAsync(async () =>
                {
                    await SetFramePositionMarker(frameIndex);
                }, DispatcherPriority.Render);
            }
            catch (Exception)  //catch nothing but make it leave to proper state without prevent this method to be called again
            {
            }
        }

        /// <summary>
        /// Feeds the stored pressure frame and the stored IMU sample of one sensor into the
        /// live-data handlers, stamped as DateTime.MinValue plus the frame's time key. Frame
        /// indexes outside a sensor's array are skipped for that data kind, so -1 or an index past
        /// the end feeds nothing.
        /// </summary>
        private async Task SetSensorToFrame(int sensorIndex, int frameIndex, TimeSpan frameTimeKey)
        {
            if (sensorIndex < 0 ||
                sensorIndex >= m_arrClientsFrameSensorValueLine.Length)
            {
                return;
            }

            if (m_arrClientsFrameSensorValueLine == null ||
                m_arrClientsFrameSensorValueLine[sensorIndex] == null)
            {
                return;
            }

            if (m_arrFramesTimeKeyLine == null) return;

            if (frameIndex < m_arrClientsFrameSensorValueLine[sensorIndex].Length &&
                frameIndex >= 0)
            {
                int visPerConnectedDevice = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                // Visualization slots are split evenly among the connected sensors. With 4 slots
                // and 2 sensors, visPerDevice is 2 and sensor 1 owns slots 2 and 3. Their cached
                // values are discarded before the frame is fed in.
                int visPerDevice = VizViewSingleton.VisualizationCount / visPerConnectedDevice;

                for (int visIndex = 0; visIndex < visPerDevice; visIndex++)
                {
                    var visID = (sensorIndex * visPerDevice) + visIndex;
                    CachedLastSensorValues[visID] = null;
                }

                int visPos = CurrentDeviceSetInfo.GetVisualizationPos(sensorIndex);
                // The stored frame goes through the same handler as a live raw frame, with the
                // array's own length as the value count.
                await ConnectionManager_OnNewRawDataFromSensor(sensorIndex, m_arrClientsFrameSensorValueLine[sensorIndex][frameIndex], m_arrClientsFrameSensorValueLine[sensorIndex][frameIndex].Length, DateTime.MinValue + frameTimeKey);
            }

            if (sensorIndex < 0 ||
                sensorIndex >= m_arrClientsFrameIMUValueLine.Length)
            {
                return;
            }

            // A sensor without IMU data has a null entry (see InitPlaySync), so only its pressure
            // frame is replayed.
            if (m_arrClientsFrameIMUValueLine == null ||
                m_arrClientsFrameIMUValueLine[sensorIndex] == null ||
                m_arrClientsFrameIMUValueLine[sensorIndex].Length == 0)
            {
                return;
            }

            if (m_arrFramesTimeKeyLine == null) return;

            if (frameIndex < m_arrClientsFrameIMUValueLine[sensorIndex].Length &&
                frameIndex >= 0)
            {
                int visPos = CurrentDeviceSetInfo.GetVisualizationPos(sensorIndex);
                await ConnectionManager_OnNewIMUData(sensorIndex, m_arrClientsFrameIMUValueLine[sensorIndex][frameIndex], DateTime.MinValue + frameTimeKey);
            }
        }

        /// <summary>
        /// True only once both the left and the right playback flags are set. The finally block of
        /// StartPlayingRecordData sets both, and DirectReadDataFromRecord clears both while frames
        /// remain.
        /// </summary>
        public bool AreAllPlayedRecordsFinished
        {
            get
            {
                if (PlayRecordLeftFinished &&
                    PlayRecordRightFinished)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        #region Play Sync
        /// <summary>
        /// Speed level for slow-motion playback. 0 means normal speed. Each level above 0 halves
        /// the speed: the frame delay is multiplied by 2 to the power of this value. The setter
        /// also adjusts the icon's margin and refreshes the text derived from this value.
        /// </summary>
        public short PlaySpeedFactor 
        { 
            get
            {
                return m_uiPlaySpeedFactor;
            }
            set
            {
                m_uiPlaySpeedFactor = value;
                if (m_uiPlaySpeedFactor == 0)
                {
                    PlaySpeedText.Visibility = System.Windows.Visibility.Visible;
                    PlaySpeedIconText = "\uEA79";                   
                    PlaySpeedIcon.Margin = new System.Windows.Thickness(0, 5, 0, 0);
                }
                else
                {
                    PlaySpeedText.Visibility = System.Windows.Visibility.Visible;
                    PlaySpeedIconText = "\uEA79";                  
                    PlaySpeedIcon.Margin = new System.Windows.Thickness(-1, 2, 0, 0);
                }
                NotifyPropertyChanged("PlaySpeedFactor");
                NotifyPropertyChanged("PlaySpeedFactorText");
            }
        }

        public string PlaySpeedIconText
        { 
            get
            {
                return m_strPlaySpeedIconText;
            } 
            set
            {
                m_strPlaySpeedIconText = value;
                NotifyPropertyChanged("PlaySpeedIconText");
                NotifyPropertyChanged("PlaySpeedFactorText");
            }
        }

        /// <summary>
        /// Label for the slow-down factor: level 3 gives 2^3 = 8, shown as "8x". Level 0 (normal
        /// speed) shows no text.
        /// </summary>
        public string PlaySpeedFactorText 
        { 
            get
            {
                if (PlaySpeedFactor > 0)
                {
                    return (((int)Math.Pow(2, PlaySpeedFactor)).ToString() + "x");
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Rotation angle of the speed indicator. The mouse handler below lowers it one step per
        /// speed level and sweeps it back when the level wraps to 0.
        /// </summary>
        public double PlaySpeedAngle
        { 
            get
            {
                return m_dblPlaySpeedAngle;
            } 
            set
            {
                m_dblPlaySpeedAngle = value;
                NotifyPropertyChanged("PlaySpeedAngle");
            }
        }
        /// <summary>
        /// Cycles the speed level by m_uiPlaySpeedFactorStep on each press. Once the next step
        /// would exceed m_uiPlaySpeedFactorStepCount, the level wraps to 0 and the indicator is
        /// animated back, one step every 33 ms. With a step count of 4, the increment is 180 / 4 =
        /// 45, so the angle passes -90, -45, 0 and 45 and ends at 90.
        /// </summary>
        private void FramePositionSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PlaySpeedFactor + m_uiPlaySpeedFactorStep > m_uiPlaySpeedFactorStepCount)
            {
                PlaySpeedFactor = 0;
                Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    int incr = 180 / m_uiPlaySpeedFactorStepCount;
                    for (int i = -90; i < 90; i += incr)
                    {
                        await Task.Delay(33);
                        PlaySpeedAngle = i;
                    }
                    PlaySpeedAngle = 90;
                }, DispatcherPriority.DataBind);
            }
            else
            {
                PlaySpeedFactor += m_uiPlaySpeedFactorStep;
                // The angle step uses integer division, so it matches the step size of the
                // animation loop above.
                PlaySpeedAngle -= 180 / m_uiPlaySpeedFactorStepCount;
            }
        }

        public SolidColorBrush PlaySpeedButtonColor
        { 
            get
            {
                return m_PlaySpeedButtonColor;
            } 
            set
            {
                m_PlaySpeedButtonColor = value;
                NotifyPropertyChanged("PlaySpeedButtonColor");
            }
        }
        /// <summary>
        /// Hover and leave swap the speed button's brush between two application resources found by
        /// key.
        /// </summary>
        private void FramePositionSlider_OnMouseEnter(object sender, MouseEventArgs e)
        {
            PlaySpeedButtonColor = (SolidColorBrush)FindResource("DefaultHoveredColor");
        }

        private void FramePositionSlider_OnMouseLeave(object sender, MouseEventArgs e)
        {
            PlaySpeedButtonColor = (SolidColorBrush)FindResource("Application_SekundaerDunkel");
        }

        /// <summary>
        /// Prepares the per-sensor frame arrays that playback reads from. The shared buffers are
        /// only created while they are still null, and the time-key line is taken from the keys of
        /// the first sensor's frameset. Every sensor is then indexed against that line, so frame i
        /// of each sensor lines up with key i.
        /// </summary>
        private void InitPlaySync()
        {
            if (CurrentDataRecord == null) return;
            if (CurrentDataRecord?.DeviceSetInfo == null) return;

            if (CurrentDataRecord.DeviceSetInfo.SensorConnectionCount > 0)
            {
                if (VisImageBuffer == null)  // AutoChart and Statistic Visualization
                {
                    VisImageBuffer = VizViewSingleton.ResetArrayForAllVisualizations<byte[]>(null);
                }

                if (SensorValueRecordBuffer == null)  // AutoChart und Map Visualization
                {
                    SensorValueRecordBuffer = VizViewSingleton.ResetArrayForAllVisualizations<float[]>(null); ;
                }

                if (CachedLastSensorValues == null)  // Update der Visualizations
                {
                    CachedLastSensorValues = VizViewSingleton.ResetArrayForAllVisualizations<float[]>(null); ;
                }

                // This reads SensorValuesFramesets[0] unguarded, so a record with connected
                // sensors must carry at least one frameset.
                m_arrFramesTimeKeyLine = CurrentDataRecord.SensorValuesFramesets[0].Keys.ToArray();
                if (m_arrClientsFrameSensorValueLine == null)
                {
                    m_arrClientsFrameSensorValueLine = JaggedArray.CreateJaggedArray<float[][][]>(CurrentDataRecord.DeviceSetInfo.SensorConnectionCount, 0, 0);
                }

                if (m_arrClientsFrameIMUValueLine == null)
                {
                    m_arrClientsFrameIMUValueLine = new MatrixIMUData[CurrentDataRecord.DeviceSetInfo.SensorConnectionCount][];
                }

                // A sensor with no stored frameset still gets FrameCount frames of zero values,
                // sized to its matrix, so its visualization can be drawn. Missing IMU data is kept
                // as null, which SetSensorToFrame checks for.
                for (int sensorIdx = 0; sensorIdx < CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; sensorIdx++)
                {
                    if (sensorIdx < CurrentDataRecord.SensorValuesFramesets.Length)
                    {
                        var frames = CurrentDataRecord.SensorValuesFramesets[sensorIdx].Values.ToArray();
                        m_arrClientsFrameSensorValueLine[sensorIdx] = frames;
                    }
                    else  // no sensor data exist, prepare visualization anyway (Simulation Mode?)
                    {
                        uint matrixSize = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).MatrixSize;
                        int frameCount = CurrentDataRecord.FrameCount;
                        m_arrClientsFrameSensorValueLine[sensorIdx] = ArrayHelper.CreateAndInitArray<float[]>(frameCount, new float[matrixSize]);
                    }

                    if (sensorIdx < CurrentDataRecord.IMUValuesFramesets.Length)
                    {
                        var imuFrames = CurrentDataRecord.IMUValuesFramesets[sensorIdx].Values.ToArray();
                        m_arrClientsFrameIMUValueLine[sensorIdx] = imuFrames;
                    }
                    else // no IMU data available
                    {
                        m_arrClientsFrameIMUValueLine[sensorIdx] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Starts or resumes playback from CurrentFrame. The next frame index and the running time
        /// key are set from the current position, and the wall-clock reference is reset, so the
        /// first loop step measures elapsed time from now. CurrentFrame must be a valid index into
        /// the time-key line; otherwise the array access throws, the catch only logs it, and no
        /// task is started.
        /// </summary>
        private void StartPlaySync(bool bContinue = false)
        {
            try
            {
                PlayRecordLeftFinished = false;
                PlayRecordRightFinished = false;
                PlayRecordFirstStreamIsFinished = false;

                m_nNextFrameIndex = CurrentFrame + 1;
                m_MainTimeKey = m_arrFramesTimeKeyLine[CurrentFrame];
                m_RecentPlayedTime = DateTime.Now;

                if (!IsPlayingDataThreadWorking)
                {
                    bool bResetStopFlags = false;
                    ShallStopPlayingData = false;

                    // A new playback task is created only when none exists or the previous one ran
                    // to completion. Otherwise the running loop is woken through the event below.
                    if (SharedPlayingTask == null)
                    {
                        bResetStopFlags = true;
                    }
                    else if (SharedPlayingTask != null &&
                              SharedPlayingTask.Status == TaskStatus.RanToCompletion)
                    {
                        bResetStopFlags = true;
                    }

                    if (bResetStopFlags)
                    {
                        ShallPlayingData = true;
                        SignalEvent_ShallPlayingData.Set();

                        PlayingDataCancellationTokenSource = new CancellationTokenSource();
                        // The delegate is async, so StartNew returns a Task<Task> whose outer task
                        // completes once the delegate hands back its inner task. The status check
                        // above therefore refers to that outer task, and
                        // IsPlayingDataThreadWorking is what tracks the loop itself.
                        SharedPlayingTask = Task.Factory.StartNew(async () => await StartPlayingRecordData(), this.PlayingDataCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);
                    }
                }

                // The flag and the event are set again for the resume case, where a paused loop is
                // blocked waiting on SignalEvent_ShallPlayingData.
                ShallPlayingData = true;
                SignalEvent_ShallPlayingData.Set();

                NotifyPropertyChanged("PlayPauseButtonText");
            }
            catch (System.Exception ex)
            {
                VisuPress.Logging.Logger.LogException($"StartPlaySync() failed! StackTrace={ex.StackTrace}", ex);
            }
        }

        /// <summary>
        /// Playback loop. It runs until ShallStopPlayingData is set, either by StopDataPlaying or
        /// by running off the end of the record. While ShallPlayingData is false, it blocks on the
        /// signal event without a timeout. On exit it resets the flags and the visualization and
        /// returns to frame -1. It returns false only for an unexpected exception; cancellation is
        /// logged and still returns true.
        /// </summary>
        public virtual async Task<bool> StartPlayingRecordData()
        {
            var PlayBenchmark = new Benchmark("PlayBenchmark");

            try
            {
                RenderingSensor = VizViewSingleton.ResetArrayForAllVisualizations(false);

                int idx = 0;
                double calcRawFrameRate = 0;
                // The reference rate is the highest raw frame rate among the record's streams, so
                // the fastest stream sets the real-time pace.
                for (idx = 0; idx < CurrentDataRecord.StreamCount; idx++)  //with PS3 left and right = 200HZ - this should get lower when display is less than 200HZ
                {
                    double FPS = CurrentDataRecord.GetRawFPS(idx);
                    calcRawFrameRate = Math.Max(FPS, calcRawFrameRate);
                }

                double playSyncFrameRate = calcRawFrameRate;

                double optimalLoopStepSizeMS = 1;

                PlaySyncDroppedFrames = 0;
                PlaySyncPlayedFrames = 0;

                DroppedFrames = VizViewSingleton.ResetArrayForAllVisualizations<long>(0);
                PlayedFrames = VizViewSingleton.ResetArrayForAllVisualizations<long>(0);

                PlayBenchmark.Start();

                while (!ShallStopPlayingData)
                {
                    if (ShallPlayingData)
                    {
                        if (IsPlayingDataThreadWorking == false)
                        {
                            IsPlayingDataThreadWorking = true;

                            NotifyPropertyChanged("PlayPauseButtonText");
                        }

                        if (PlaySpeedFactor > 0)
                        {
                            // Slow motion lengthens each frame period by 10 ms per level. At a raw
                            // rate of 100 Hz and level 1, the rate becomes 1000 / (10 + 10) = 50
                            // Hz, which is below the raw rate and selects the slower branch.
                            int playIncrement = (PlaySpeedFactor * 10);
                            playSyncFrameRate = (1000 / ((1000 / calcRawFrameRate) + playIncrement));
                        }                    

                        // Play frame in normal speed?
                        if (playSyncFrameRate >= calcRawFrameRate)
                        {
                            // In real-time mode the record time advances by the wall-clock time
                            // since the last step. Steps shorter than optimalLoopStepSizeMS are
                            // skipped without resetting m_RecentPlayedTime, so the elapsed time
                            // keeps adding up until it reaches 1 ms.
                            TimeSpan adjustedTimeKeyStepDuration = DateTime.Now - m_RecentPlayedTime;
                            if (adjustedTimeKeyStepDuration < TimeSpan.FromMilliseconds(optimalLoopStepSizeMS))
                            {
                                continue;
                            }
                            m_MainTimeKey = m_MainTimeKey + adjustedTimeKeyStepDuration;

                            // A false result means the end of the record was reached or no further
                            // key could be chosen, so the loop is told to stop.
                            if (await DirectReadDataFromRecord(m_MainTimeKey))
                            {
                            }
                            else
                            {
                                ShallStopPlayingData = true;
                            }
                        }
                        // Play frame in slower speed?
                        else
                        {
                            // In slow mode the time key jumps straight to the next frame's key, so
                            // every frame is visited.
                            m_MainTimeKey = m_NextTimeKey;

                            if (await DirectReadDataFromRecord(m_MainTimeKey))
                            {
                            }
                            else
                            {
                                ShallStopPlayingData = true;
                            }

                            // After the read, CurrentFrame has moved and m_NextTimeKey points at
                            // the following frame, so the wait is that frame gap scaled by
                            // 2^level. With a 5 ms gap at level 2, the wait is 4 * 5 = 20 ms. Gaps
                            // below 1 ms truncate to 0, and then there is no delay.
                            int playDelay = ((int)Math.Pow(2, PlaySpeedFactor) * (int)(m_NextTimeKey - this.CurrentTimeKey).TotalMilliseconds);
                            if (playDelay > 0)
                            {
                                await Task.Delay(playDelay);
                            }
                        }

                        m_RecentPlayedTime = DateTime.Now;

                        NotifyPropertyChanged("SensorValueDisplayColorBrush");
                        NotifyPropertyChanged("SensorValueDisplayText");
                    }
                    else
                    {
                        // While paused, the loop blocks on the event and resets it after waking,
                        // so the next pause blocks again.
                        IsPausePlayingData = true;
                        EventHandling.WaitForEvent(SignalEvent_ShallPlayingData, TimeSpan.FromMilliseconds(-1));
                        SignalEvent_ShallPlayingData.Reset();
                        IsPausePlayingData = false;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                await Logger.LogInfoAsync("PlayRecordData() canceled!");
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Playing record failed unexpected!", ex);
                return false;
            }
            finally
            {
                IsPlayingDataThreadWorking = false;
                PlayRecordLeftFinished = true;
                PlayRecordRightFinished = true;

                PlayBenchmark.Stop(false);
                RealPlayTime = PlayBenchmark.RunningTime;
                NotifyPropertyChanged("PlayInfo");

                ShallStopPlayingData = true;

                await ResetCompleteVisualization();

                // After a normal end, a Play-mode view is sent back to the start position.
                if (CurrentFrame != 0 && CurrentVisualizationMode == VisualizationMode.Play)
                {
                    await SetCurrentFrameAsync(-1);
                }

                NotifyPropertyChanged("PlayPauseButtonText");
            }

            return true;
        }

        /// <summary>
        /// Time key of the current frame, or zero once m_CurrentFrame is at or past the end of the
        /// time-key line.
        /// </summary>
        private TimeSpan CurrentTimeKey
        {
            get
            {
                if (m_arrFramesTimeKeyLine != null &&
                    m_CurrentFrame < m_arrFramesTimeKeyLine.Length)
                {
                    return m_arrFramesTimeKeyLine[m_CurrentFrame];
                }

                return TimeSpan.FromMilliseconds(0);
            }
        }

        /// <summary>
        /// Render-rate limiter for playback. A MaxRenderRateInMs of 0 renders nothing, a negative
        /// value renders every frame, and a positive value renders at most once per that many
        /// milliseconds, counting played and dropped frames. With a limit of 20 ms and the last
        /// render at tick 1000, a call at tick 1015 is dropped and one at tick 1020 renders.
        /// Dropped frames still advance the frame position; only drawing is skipped.
        /// </summary>
        private bool CheckPlaySyncRate()
        {
            if (MaxRenderRateInMs == 0) // don't play
            {
                return false;
            }
            else if (MaxRenderRateInMs < 0) // play as fast as possible
            {
                return true;
            }
            else
            {
                lock (AsyncLockCheckPlaySyncRate)
                {
                    // >= 1000 ms between last play, then play next frame new counting...
                    var recentTimeSpan = DateTime.Now;
                    int currTime = Environment.TickCount;
                    // Environment.TickCount is an int of milliseconds, and the plain int
                    // subtraction keeps the difference correct across its wrap-around.
                    int timeStep = currTime - RecentTime_PlaySyncRateRateLimiter;
                    if (timeStep >= MaxRenderRateInMs)
                    {
                        RecentTime_PlaySyncRateRateLimiter = currTime;
                        PlaySyncPlayedFrames++;
                        
                        return true;
                    }
                    else // show even frame => count framecounter...
                    {
                        PlaySyncDroppedFrames++;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Looks one or two frames ahead of m_CurrentFrame for the first key at or after the
        /// running time key. When one is found, it stores that key as m_NextTimeKey and advances
        /// m_nNextFrameIndex by 1 or 2, so fast playback can skip a frame. For keys 0, 5, 10, 15
        /// with current frame 0 and a running key of 7, key[1] = 5 is too early, key[2] = 10 is
        /// taken, and the index moves by 2. It returns false only when no frame follows the current
        /// one.
        /// </summary>
        private bool ChooseNextTimeKey(TimeSpan currentRuningTimeKey)
        {
            lock (AsyncLockChooseNextFrame)
            {
                if (m_CurrentFrame + 2 < m_arrFramesTimeKeyLine.Length)
                {
                    if (m_arrFramesTimeKeyLine[m_CurrentFrame + 1] >= currentRuningTimeKey)
                    {
                        m_NextTimeKey = m_arrFramesTimeKeyLine[m_CurrentFrame + 1];
                        m_nNextFrameIndex += 1;
                    }
                    else if (m_arrFramesTimeKeyLine[m_CurrentFrame + 2] >= currentRuningTimeKey)
                    {
                        m_NextTimeKey = m_arrFramesTimeKeyLine[m_CurrentFrame + 2];
                        m_nNextFrameIndex += 2;
                    }
                    // When neither candidate reaches the running key, the next key and the index
                    // stay unchanged, but true is still returned and playback continues.
                    return true;
                }
                else if (m_CurrentFrame + 1 < m_arrFramesTimeKeyLine.Length)
                {
                    if (m_arrFramesTimeKeyLine[m_CurrentFrame + 1] >= currentRuningTimeKey)
                    {
                        m_NextTimeKey = m_arrFramesTimeKeyLine[m_CurrentFrame + 1];
                        m_nNextFrameIndex += 1;
                    }
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// One playback step. It reports the end of the record when the next frame index passes the
        /// frame count, the time-key line or any sensor's frame array, or when the end was already
        /// reached; that case falls through to return false. Otherwise, once the running key
        /// reaches the next key, it moves m_CurrentFrame to the next index, chooses the following
        /// key, and renders the frame if the rate limiter allows. Exceptions are logged and
        /// rethrown to the loop.
        /// </summary>
        protected async Task<bool> DirectReadDataFromRecord(TimeSpan currentRuningTimeKey)
        {
            try
            {
                bool bSensorDataArrayEmpty = false;
                for (int sensorIdx = 0; sensorIdx < m_arrClientsFrameSensorValueLine.Length; sensorIdx++)
                {
                    if (m_arrClientsFrameSensorValueLine[sensorIdx] != null &&
                        m_nNextFrameIndex >= m_arrClientsFrameSensorValueLine[sensorIdx].Length)
                    {
                        bSensorDataArrayEmpty = true;
                        break;
                    }
                }
                if (
                     m_nNextFrameIndex >= CurrentDataRecord.FrameCount ||
                     (m_arrFramesTimeKeyLine != null &&
                     m_nNextFrameIndex >= m_arrFramesTimeKeyLine.Length) ||
                     bSensorDataArrayEmpty ||
                     this.PlayRecordFirstStreamIsFinished == true
                   )
                {
                    PlayRecordFirstStreamIsFinished = true;
                }
                else
                {
                    PlayRecordLeftFinished = false;
                    PlayRecordRightFinished = false;

                    if (currentRuningTimeKey >= m_NextTimeKey)
                    {
                        m_CurrentFrame = m_nNextFrameIndex;
                        if (!ChooseNextTimeKey(currentRuningTimeKey))
                        {
                            return false;
                        }

                        if (CheckPlaySyncRate())
                        {
                            // Rendering runs on the thread pool and marshals each sensor update to
                            // the dispatcher inside SetPlayerToFrame. The short delay afterwards
                            // gives the UI thread time between steps.
                            await Task.Run(async () =>
                            {
                                await SetPlayerToFrame(CurrentFrame);
                            }).ConfigureAwait(false);

                            await Task.Delay(1);
                        }

                        return true;
                    }

                    return true;
                }
            }
            catch (OperationCanceledException)
            {
                await Logger.LogInfoAsync("DirectReadDataFromRecord() canceled!");
                throw;
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("DirectReadDataFromRecord() failed unexpected for shared sensor device!", ex);
                throw;
            }

            return false;
        }

        /// <summary>
        /// Asks the loop to stop. A paused loop is blocked on the event, so the event is set to let
        /// it wake and see the stop flag. The view is reset to the start right away; the returned
        /// IsPlaying can still be true until the loop has exited.
        /// </summary>
        public async Task<bool> StopDataPlaying()
        {
            ShallStopPlayingData = true;
            if (IsPausePlayingData)
            {
                SignalEvent_ShallPlayingData.Set();
            }

            await ResetPlayerToStart();

            return IsPlaying;
        }

        /// <summary>
        /// The event is reset before the flag is cleared, so the loop waits on its next pass
        /// instead of running on. The task itself stays alive for a later StartPlaySync.
        /// </summary>
        public bool PauseDataPlaying()
        {
            SignalEvent_ShallPlayingData.Reset();
            ShallPlayingData = false;

            NotifyPropertyChanged("PlayPauseButtonText");

            return IsPlaying;
        }

        /// <summary>
        /// Copies one frame's statistics into the left-side properties and forwards them as side 0.
        /// The area in cm² is mm² / 100, so 2500 mm² becomes 25 cm². The total is front plus back.
        /// The forward call runs on the thread pool and is not awaited, and it receives the raw mm²
        /// area.
        /// </summary>
        private void SetLeftFrameStatisticForFrame(FrameStatistic frameStatistic)
        {
            LeftCurrentAvgPressure = frameStatistic.AvgPressure;
            LeftCurrentAvgPressureArea = frameStatistic.PercPressureArea;
            LeftCurrentAvgPressureAreaCM2 = frameStatistic.PressureAreaMM2 / 100.0;
            LeftCurrentMaxPressure = frameStatistic.MaxPressure;
            LeftCurrentMinPressure = frameStatistic.MinPressure;

            LeftCurrentTtlPressure = frameStatistic.TtlFrontPressure + frameStatistic.TtlBackPressure;
            LeftCurrentTtlFrontPressure = frameStatistic.TtlFrontPressure;
            LeftCurrentTtlBackPressure = frameStatistic.TtlBackPressure;

            Task t = Task.Run(async () =>
            {
                await VisuPressApp.ProxySend_NotifyNewCurrentStatisticData(0, LeftCurrentMaxPressure, LeftCurrentMinPressure, LeftCurrentAvgPressure,
                                LeftCurrentTtlFrontPressure, LeftCurrentTtlBackPressure, LeftCurrentAvgPressureArea, frameStatistic.PressureAreaMM2);
            });
        }

        /// <summary>
        /// Same as the left-side method, but fills the right-side properties and forwards the
        /// values as side 1.
        /// </summary>
        private void SetRightFrameStatisticForFrame(FrameStatistic frameStatistic)
        {
            RightCurrentAvgPressure = frameStatistic.AvgPressure;
            RightCurrentAvgPressureArea = frameStatistic.PercPressureArea;
            RightCurrentAvgPressureAreaCM2 = frameStatistic.PressureAreaMM2 / 100.0;
            RightCurrentMaxPressure = frameStatistic.MaxPressure;
            RightCurrentMinPressure = frameStatistic.MinPressure;

            RightCurrentTtlPressure = frameStatistic.TtlFrontPressure + frameStatistic.TtlBackPressure;
            RightCurrentTtlFrontPressure = frameStatistic.TtlFrontPressure;
            RightCurrentTtlBackPressure = frameStatistic.TtlBackPressure;

            Task t = Task.Run(async () =>
            {
                await VisuPressApp.ProxySend_NotifyNewCurrentStatisticData(1, RightCurrentMaxPressure, RightCurrentMinPressure, RightCurrentAvgPressure,
                                RightCurrentTtlFrontPressure, RightCurrentTtlBackPressure, RightCurrentAvgPressureArea, frameStatistic.PressureAreaMM2);
            });
        }

        #region PlayControlVisibility
        /// <summary>
        /// Setting this also notifies the streaming and close-button visibilities, which the
        /// bindings read alongside it.
        /// </summary>
        public Visibility PlayControlVisibility
        {
            get
            {
                return m_PlayControlVisibility;
            }
            set
            {
                m_PlayControlVisibility = value;
                NotifyPropertyChanged("PlayControlVisibility");

                NotifyPropertyChanged("Streaming_Visibility");
                NotifyPropertyChanged("CloseRecordButtonVisibility");
                NotifyPropertyChanged("CloseLiveViewButtonVisibility");
            }
        }

        /// <summary>
        /// The getter is derived from PlayControlVisibility, so the backing field follows whatever
        /// visibility was last set. Hiding the controls through the setter also turns off the COP
        /// diagram blend-in.
        /// </summary>
        public bool IsPlayControlVisible
        {
            get
            {
                if (PlayControlVisibility == Visibility.Visible)
                {
                    m_IsPlayControlVisible = true;
                }
                else
                {
                    m_IsPlayControlVisible = false;
                }
                return m_IsPlayControlVisible;
            }
            set
            {
                m_IsPlayControlVisible = value;
                if (m_IsPlayControlVisible == true)
                {
                    PlayControlVisibility = Visibility.Visible;
                }
                else
                {
                    PlayControlVisibility = Visibility.Collapsed;
                    BlendInCOPDiagram = false;
                }
            }
        }

        /// <summary>
        /// Changing the tools visibility recomputes the info box heights, because the space the
        /// tools take changes.
        /// </summary>
        public Visibility VisualizationToolsVisibility
        {
            get
            {
                return m_VisualizationToolsVisibility;
            }
            set
            {
                m_VisualizationToolsVisibility = value;
                NotifyPropertyChanged("VisualizationToolsVisibility");
                UpdateInfoBoxHeights();
                NotifyPropertyChanged("CompareRMBoxVisibility");
            }
        }

        public bool IsVisualizationToolsVisible
        {
            get
            {
                return m_VisualizationToolsVisible;
            }
            set
            {
                m_VisualizationToolsVisible = value;

                if (m_VisualizationToolsVisible == true)
                {
                    VisualizationToolsVisibility = Visibility.Visible;
                }
                else
                {
                    VisualizationToolsVisibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The getter also disables the remark list while playing and enables it otherwise. Raising
        /// change notification for this property is therefore what toggles the list as well as the
        /// button glyph.
        /// </summary>
        public string PlayPauseButtonText
        {
            get
            {
                if (IsPlaying == true)
                {
                    if (this.RemarkListView != null)
                    {
                        this.RemarkListView.IsEnabled = false;
                    }
                    return "\uE769";
                }
                else
                {
                    if (this.RemarkListView != null)
                    {
                        this.RemarkListView.IsEnabled = true;
                    }
                    return "\uE768";
                }
            }
        }

        public Direct2D.Controls.Charts.ChartUpdateMode UpdateMode
        {
            get
            {
                return m_eUpdateMode;
            }
            set
            {
                m_eUpdateMode = value;
            }
        }
        #endregion
        #endregion

        #region Public Playing States
        /// <summary>
        /// Playing means the loop task has begun working and is not paused. It stays true while a
        /// stop is pending, until the loop's finally block clears IsPlayingDataThreadWorking.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return IsPlayingDataThreadWorking && ShallPlayingData;
            }
        }
        #endregion
    }
}
