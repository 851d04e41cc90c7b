/*
 * Plays back a recorded seat-mat measurement frame by frame and drives the playback controls bound
 * to this page. InitPlaySync flattens the record's framesets into per-sensor arrays indexed by
 * frame, plus one shared time-key line. StartPlaySync then starts or wakes a long-running worker,
 * StartPlayingRecordData, which advances m_MainTimeKey either by wall-clock time or, at a slowed
 * speed, frame by frame with delays. Each step goes through DirectReadDataFromRecord, which picks
 * the next frame with ChooseNextTimeKey and throttles drawing with CheckPlaySyncRate. Frames are
 * drawn by SetPlayerToFrame, which feeds each sensor's stored pressure and IMU values to
 * ConnectionManager_OnNewRawDataFromSensor and ConnectionManager_OnNewIMUData. The worker is
 * steered by the ShallPlayingData and ShallStopPlayingData flags and SignalEvent_ShallPlayingData,
 * which PauseDataPlaying and StopDataPlaying change.
 */
using Direct2D.Controls;
using Direct2D.Controls.Charts;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Input = System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using VisuPress.Logging;

namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase
    {
        /// <summary>
        /// Draws the frame at frameIndex on every sensor, then refreshes the flag markers and the
        /// frame position marker. It does nothing while live or none mode is starting, outside play
        /// mode, or when the record has no device info, no frames or no time-key line from
        /// InitPlaySync. Any exception is caught and dropped.
        /// </summary>
        private async Task SetPlayerToFrame(int frameIndex)
        {
            int sensorCount = 0;
            // The current-frame analysis belongs to one frame, so it is built anew for this one.
            m_Analyse_CurrentlySelectedFrameRaw = null;
            m_Analyse_CurrentlySelectedFrameTared = null;
            if (this.StartingLiveMode || this.StartingNoneMode)
                return;
            if (!this.IsPlayModeRunning && !this.StartingPlayMode)
                return;
            if (CurrentDataRecord == null)
                return;
            if (CurrentDataRecord.DeviceSetInfo == null)
                return;
            if (this.CurrentDataRecord.FrameCount == 0U)
                return;
            if (this.m_arrFramesTimeKeyLine == null)
                return;
            try
            {
                // The guards above have already checked that DeviceSetInfo is set, so Value here
                // is the record's sensor connection count.
                uint? connectionCount = this.CurrentDataRecord?.DeviceSetInfo?.SensorConnectionCount;
                sensorCount = (int)connectionCount.Value;
                // Only a seek while paused or stopped moves the main time key to the chosen frame
                // and pre-picks the next key. During playback, DirectReadDataFromRecord has
                // already set both.
                if (!this.IsPlaying && this.m_arrFramesTimeKeyLine != null && frameIndex < m_arrFramesTimeKeyLine.Count<TimeSpan>() && frameIndex >= 0)
                {
                    this.m_MainTimeKey = this.m_arrFramesTimeKeyLine[frameIndex];
                    this.ChooseNextTimeKey(this.m_MainTimeKey);
                }
                for (int i = 0; i < sensorCount; ++i)
                {
                    // The record can be closed while this method awaits the UI thread, so the
                    // check is repeated for each sensor.
                    if (CurrentDataRecord == null || this.CurrentDataRecord.DeviceSetInfo == null)
                        return;
                    // Copies the loop variable so each posted lambda keeps its own sensor index.
                    int sensorIdx = i;
                    // Posts SetSensorToFrame to the UI dispatcher at Render priority, one sensor
                    // after another, stamped with m_MainTimeKey.
                    await this.Dispatcher.InvokeAsync<Task>(async () => await this.SetSensorToFrame(sensorIdx, frameIndex, this.m_MainTimeKey), DispatcherPriority.Render);
                }
                await this.SwitchFlagMarkerVisibility();
                // The frame position marker is moved last, after the sensors and the flag markers.
                await this.Dispatcher.InvokeAsync<Task>(async () => await this.SetFramePositionMarker(frameIndex), DispatcherPriority.Render);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Feeds one sensor the stored pressure matrix of frameIndex and, if it was recorded, the
        /// IMU sample of that frame. The frame's time key is added to DateTime.MinValue, so it
        /// reaches the handlers as a DateTime.
        /// </summary>
        private async Task SetSensorToFrame(
          int sensorIndex,
          int frameIndex,
          TimeSpan frameTimeKey)
        {
            if (sensorIndex < 0 || sensorIndex >= this.m_arrClientsFrameSensorValueLine.Length)
                return;
            if (this.m_arrClientsFrameSensorValueLine == null || this.m_arrClientsFrameSensorValueLine[sensorIndex] == null)
                return;
            if (this.m_arrFramesTimeKeyLine == null)
                return;
            // A frame index outside this sensor's pressure frames skips the pressure update but
            // still tries the IMU update below.
            if (frameIndex < this.m_arrClientsFrameSensorValueLine[sensorIndex].Length && frameIndex >= 0)
            {
                uint connectionCount = this.CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                // Each connection owns an equal block of visualizations. With 4 visualizations and
                // 2 connections, sensor 1 owns slots 2 and 3, and its cached last values there are
                // cleared before the new frame arrives.
                var visualizationCount = (int)(VizViewSingleton.VisualizationCount / connectionCount);
                for (int index1 = 0; index1 < visualizationCount; ++index1)
                {
                    int index2 = sensorIndex * visualizationCount + index1;
                    this.CachedLastSensorValues[index2] = null;
                }
                var uiPosition = this.CurrentDeviceSetInfo.GetVisualizationPos(sensorIndex);
                // Passes the whole stored matrix of the frame together with its length.
                await this.ConnectionManager_OnNewRawDataFromSensor(sensorIndex, this.m_arrClientsFrameSensorValueLine[sensorIndex][frameIndex], this.m_arrClientsFrameSensorValueLine[sensorIndex][frameIndex].Length, DateTime.MinValue + frameTimeKey);
            }
            if (sensorIndex < 0 || sensorIndex >= this.m_arrClientsFrameIMUValueLine.Length)
                return;
            // Connections without recorded IMU data have a null entry from InitPlaySync and get no
            // IMU update.
            if (this.m_arrClientsFrameIMUValueLine == null || this.m_arrClientsFrameIMUValueLine[sensorIndex] == null || this.m_arrClientsFrameIMUValueLine[sensorIndex].Length == 0)
                return;
            if (this.m_arrFramesTimeKeyLine == null)
                return;
            if (frameIndex < this.m_arrClientsFrameIMUValueLine[sensorIndex].Length && frameIndex >= 0)
            {
                var uiPosition = this.CurrentDeviceSetInfo.GetVisualizationPos(sensorIndex);
                await this.ConnectionManager_OnNewIMUData(sensorIndex, this.m_arrClientsFrameIMUValueLine[sensorIndex][frameIndex], DateTime.MinValue + frameTimeKey);
            }
        }

        /// <summary>
        /// Set by the worker's finally block, which marks both records finished.
        /// DirectReadDataFromRecord clears both flags again while frames remain.
        /// </summary>
        public bool AreAllPlayedRecordsFinished
        {
            get
            {
                return this.PlayRecordLeftFinished && this.PlayRecordRightFinished;
            }
        }

        /// <summary>
        /// Step of the playback speed. At 0, StartPlayingRecordData plays at the recorded speed.
        /// Each higher step slows playback, because the delay between frames is stretched by 2 to
        /// the power of the step. The setter differs between 0 and other steps only in the icon
        /// margin, and it also raises the change for PlaySpeedFactorText.
        /// </summary>
        public short PlaySpeedFactor
        {
            get
            {
                return this.m_uiPlaySpeedFactor;
            }
            set
            {
                this.m_uiPlaySpeedFactor = value;
                if (this.m_uiPlaySpeedFactor == 0)
                {
                    this.PlaySpeedText.Visibility = Visibility.Visible;
                    this.PlaySpeedIconText = "\uEA79";
                    this.PlaySpeedIcon.Margin = new Thickness(0.0, 5.0, 0.0, 0.0);
                }
                else
                {
                    this.PlaySpeedText.Visibility = Visibility.Visible;
                    this.PlaySpeedIconText = "\uEA79";
                    this.PlaySpeedIcon.Margin = new Thickness(-1.0, 2.0, 0.0, 0.0);
                }
                this.NotifyPropertyChanged(nameof(PlaySpeedFactor));
                this.NotifyPropertyChanged("PlaySpeedFactorText");
            }
        }

        public string PlaySpeedIconText
        {
            get
            {
                return this.m_strPlaySpeedIconText;
            }
            set
            {
                // Changing the icon also refreshes PlaySpeedFactorText.
                this.m_strPlaySpeedIconText = value;
                this.NotifyPropertyChanged(nameof(PlaySpeedIconText));
                this.NotifyPropertyChanged("PlaySpeedFactorText");
            }
        }

        public string PlaySpeedFactorText
        {
            get
            {
                // Shows the slow-down factor as 2 to the power of the step; for example, step 3
                // gives "8x". A step of 0 or below shows nothing.
                return PlaySpeedFactor <= 0 ? "" : ((int)Math.Pow(2.0, PlaySpeedFactor)).ToString() + "x";
            }
        }

        public double PlaySpeedAngle
        {
            get
            {
                return this.m_dblPlaySpeedAngle;
            }
            set
            {
                // Angle in degrees, stepped by the speed click handler below.
                this.m_dblPlaySpeedAngle = value;
                this.NotifyPropertyChanged(nameof(PlaySpeedAngle));
            }
        }

        /// <summary>
        /// Each click raises PlaySpeedFactor by m_uiPlaySpeedFactorStep and turns PlaySpeedAngle
        /// back by 180 / m_uiPlaySpeedFactorStepCount degrees. Once the next step would exceed
        /// m_uiPlaySpeedFactorStepCount, the factor wraps to 0.
        /// </summary>
        private void FramePositionSlider_PreviewMouseLeftButtonDown(
          object sender,
          System.Windows.Input.MouseButtonEventArgs e)
        {
            if (PlaySpeedFactor + m_uiPlaySpeedFactorStep > m_uiPlaySpeedFactorStepCount)
            {
                this.PlaySpeedFactor = 0;
                // The wrap animates the angle from -90 toward 90 in 33 ms steps on the application
                // dispatcher without waiting. With a step count of 3 the increment is 60, giving
                // -90, -30 and 30, then a final 90.
                Application.Current.Dispatcher.InvokeAsync<Task>(async () =>
                {
                    int incr = 180 / m_uiPlaySpeedFactorStepCount;
                    for (int i = -90; i < 90; i += incr)
                    {
                        await Task.Delay(33);
                        this.PlaySpeedAngle = i;
                    }
                    this.PlaySpeedAngle = 90.0;
                }, DispatcherPriority.DataBind);
            }
            else
            {
                this.PlaySpeedFactor += m_uiPlaySpeedFactorStep;
                // This is integer division: with a step count of 7, 180 / 7 gives 25, so the angle
                // drops by 25 degrees per click.
                this.PlaySpeedAngle = this.PlaySpeedAngle - 180 / m_uiPlaySpeedFactorStepCount;
            }
        }

        public SolidColorBrush PlaySpeedButtonColor
        {
            get
            {
                return this.m_PlaySpeedButtonColor;
            }
            set
            {
                // Switched between the hover color and the default color by the mouse enter and
                // leave handlers below.
                this.m_PlaySpeedButtonColor = value;
                this.NotifyPropertyChanged(nameof(PlaySpeedButtonColor));
            }
        }

        private void FramePositionSlider_OnMouseEnter(object sender, Input.MouseEventArgs e)
        {
            this.PlaySpeedButtonColor = (SolidColorBrush)this.FindResource("DefaultHoveredColor");
        }

        private void FramePositionSlider_OnMouseLeave(object sender, Input.MouseEventArgs e)
        {
            this.PlaySpeedButtonColor = (SolidColorBrush)this.FindResource("Application_SekundaerDunkel");
        }

        /// <summary>
        /// Builds the per-frame lookup arrays that playback reads from. It does nothing unless the
        /// record has at least one sensor connection.
        /// </summary>
        private void InitPlaySync()
        {
            if (this.CurrentDataRecord == null || this.CurrentDataRecord.DeviceSetInfo == null || this.CurrentDataRecord.DeviceSetInfo.SensorConnectionCount <= 0U)
                return;
            // Per-visualization buffers are created only while still null and are kept across
            // calls.
            if (this.VisImageBuffer == null)
                this.VisImageBuffer = VizViewSingleton.ResetArrayForAllVisualizations<byte[]>(null);
            if (this.SensorValueRecordBuffer == null)
                this.SensorValueRecordBuffer = VizViewSingleton.ResetArrayForAllVisualizations<float[]>(null);
            if (this.CachedLastSensorValues == null)
                this.CachedLastSensorValues = VizViewSingleton.ResetArrayForAllVisualizations<float[]>(null);
            // The time-key line is taken from the first frameset only. Stream 0 therefore defines
            // the frame timeline by which every sensor is indexed.
            this.m_arrFramesTimeKeyLine = CurrentDataRecord.SensorValuesFramesets[0].Keys.ToArray<TimeSpan>();
            // The outer array has one entry per connection; the loop below fills in the frame
            // arrays for each entry.
            if (this.m_arrClientsFrameSensorValueLine == null)
                this.m_arrClientsFrameSensorValueLine = JaggedArray.CreateJaggedArray<float[][][]>(new uint[3]
                {
          this.CurrentDataRecord.DeviceSetInfo.SensorConnectionCount,
           0,
           0
                });
            if (this.m_arrClientsFrameIMUValueLine == null)
                this.m_arrClientsFrameIMUValueLine = new MatrixIMUData[(int)this.CurrentDataRecord.DeviceSetInfo.SensorConnectionCount][];
            int num1 = 0;
            // Works like a loop with index++, with num1 carrying the next index.
            for (int index = num1; index < CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; index = num1)
            {
                // A connection with no recorded frameset gets FrameCount entries, initialised with
                // a new float array of the sensor's MatrixSize, so its frame indexes still line up
                // with the time-key line.
                if (index < this.CurrentDataRecord.SensorValuesFramesets.Length)
                    this.m_arrClientsFrameSensorValueLine[index] = CurrentDataRecord.SensorValuesFramesets[index].Values.ToArray<float[]>();
                else
                    this.m_arrClientsFrameSensorValueLine[index] = ArrayHelper.CreateAndInitArray<float[]>(this.CurrentDataRecord.FrameCount, new float[(int)this.CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(index).MatrixSize]);
                // Connections without an IMU frameset get null, which SetSensorToFrame treats as
                // "no IMU data".
                if (index < this.CurrentDataRecord.IMUValuesFramesets.Length)
                    this.m_arrClientsFrameIMUValueLine[index] = CurrentDataRecord.IMUValuesFramesets[index].Values.ToArray<MatrixIMUData>();
                else
                    this.m_arrClientsFrameIMUValueLine[index] = null;
                num1 = index + 1;
            }
        }

        /// <summary>
        /// Starts or resumes playback from CurrentFrame. It needs InitPlaySync to have filled
        /// m_arrFramesTimeKeyLine; otherwise the exception is logged and nothing starts.
        /// </summary>
        private void StartPlaySync(bool bContinue = false)
        {
            try
            {
                this.PlayRecordLeftFinished = false;
                this.PlayRecordRightFinished = false;
                this.PlayRecordFirstStreamIsFinished = false;
                // Playback resumes at the frame after the one shown, with the main time key at the
                // shown frame's key.
                this.m_nNextFrameIndex = this.CurrentFrame + 1;
                this.m_MainTimeKey = this.m_arrFramesTimeKeyLine[this.CurrentFrame];
                // Resets the wall-clock reference, so the real-time branch of the worker does not
                // count the paused time as elapsed playback.
                this.m_RecentPlayedTime = DateTime.Now;
                if (!this.IsPlayingDataThreadWorking)
                {
                    bool flag = false;
                    this.ShallStopPlayingData = false;
                    // A new worker is started only if none exists or the last one ran to
                    // completion. Otherwise, the flag and event set below resume the existing
                    // worker.
                    if (this.SharedPlayingTask == null)
                    {
                        flag = true;
                    }
                    else
                    {
                        TaskStatus status = this.SharedPlayingTask.Status;
                        if (status == TaskStatus.RanToCompletion)
                            flag = true;
                    }
                    if (flag)
                    {
                        this.ShallPlayingData = true;
                        this.SignalEvent_ShallPlayingData.Set();
                        this.PlayingDataCancellationTokenSource = new CancellationTokenSource();
                        // Runs the worker as a long-running task with its own cancellation token
                        // source.
                        this.SharedPlayingTask = Task.Factory.StartNew((Func<Task>)(async () => await this.StartPlayingRecordData()), this.PlayingDataCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);
                    }
                }
                // These are set again outside the branch, so a paused worker waiting on the event
                // wakes and resumes.
                this.ShallPlayingData = true;
                this.SignalEvent_ShallPlayingData.Set();
                this.NotifyPropertyChanged("PlayPauseButtonText");
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format("StartPlaySync() failed! StackTrace={0}", ex.StackTrace), ex);
            }
        }

        /// <summary>
        /// Worker loop that plays the record until ShallStopPlayingData is set. It returns false
        /// only when an unexpected exception ends playback.
        /// </summary>
        public virtual async Task<bool> StartPlayingRecordData()
        {
            Benchmark PlayBenchmark = new Benchmark(nameof(PlayBenchmark));
            try
            {
                this.RenderingSensor = VizViewSingleton.ResetArrayForAllVisualizations<bool>(false);
                int d = 0;
                double calcRawFrameRate = 0.0;
                // The fastest raw frame rate over all streams sets the base speed; for example,
                // streams at 25 and 50 fps give 50.
                for (int stream = 0; stream < CurrentDataRecord.StreamCount; ++stream)
                    calcRawFrameRate = Math.Max(this.CurrentDataRecord.GetRawFPS(stream), calcRawFrameRate);
                double playSyncFrameRate = calcRawFrameRate;
                double optimalLoopStepSizeMS = 1.0;
                this.PlaySyncDroppedFrames = 0L;
                this.PlaySyncPlayedFrames = 0L;
                this.DroppedFrames = VizViewSingleton.ResetArrayForAllVisualizations<long>(0L);
                this.PlayedFrames = VizViewSingleton.ResetArrayForAllVisualizations<long>(0L);
                PlayBenchmark.Start();
                while (!this.ShallStopPlayingData)
                {
                    if (this.ShallPlayingData)
                    {
                        if (!this.IsPlayingDataThreadWorking)
                        {
                            this.IsPlayingDataThreadWorking = true;
                            this.NotifyPropertyChanged("PlayPauseButtonText");
                        }
                        // Each speed step adds 10 ms to the raw frame period. At 50 fps (20 ms),
                        // step 2 gives 1000 / (20 + 20) = 25 fps, which is below the raw rate and
                        // selects the stepped branch.
                        d = PlaySpeedFactor * 10;
                        if (PlaySpeedFactor > 0)
                        {
                            playSyncFrameRate = 1000.0 / (1000.0 / calcRawFrameRate + d);
                        }
                        // In the real-time branch, the time key advances by the wall-clock time
                        // since the last step. Passes under 1 ms loop round at once, and
                        // DirectReadDataFromRecord decides whether the next frame has been
                        // reached.
                        if (playSyncFrameRate >= calcRawFrameRate)
                        {
                            TimeSpan timeFromLastFrame = DateTime.Now - this.m_RecentPlayedTime;
                            if (timeFromLastFrame < TimeSpan.FromMilliseconds(optimalLoopStepSizeMS))
                                continue;
                            this.m_MainTimeKey += timeFromLastFrame;
                            // A false result means the record has run out of frames, which ends
                            // the loop.
                            if (!await this.DirectReadDataFromRecord(this.m_MainTimeKey))
                            {
                                this.ShallStopPlayingData = true;
                            }
                        }
                        else
                        {
                            // In the stepped branch, playback jumps straight to the chosen next
                            // frame and then waits for the gap to the following frame multiplied
                            // by 2 to the power of the step; a 20 ms gap at step 2 waits 80 ms.
                            this.m_MainTimeKey = this.m_NextTimeKey;
                            if (!await this.DirectReadDataFromRecord(this.m_MainTimeKey))
                            {
                                this.ShallStopPlayingData = true;
                            }
                            var t = (int)Math.Pow(2.0, PlaySpeedFactor) * (int)(this.m_NextTimeKey - this.CurrentTimeKey).TotalMilliseconds;
                            if (t > 0)
                            {
                                await Task.Delay(t);
                            }
                        }
                        // Stamps the end of this step, which the real-time branch measures against
                        // next time.
                        this.m_RecentPlayedTime = DateTime.Now;
                        this.NotifyPropertyChanged("SensorValueDisplayColorBrush");
                        this.NotifyPropertyChanged("SensorValueDisplayText");
                    }
                    else
                    {
                        // While paused, the worker sets IsPausePlayingData so StopDataPlaying
                        // knows to signal. It then waits on SignalEvent_ShallPlayingData until
                        // StartPlaySync or StopDataPlaying sets it, and resets it for the next
                        // pause.
                        this.IsPausePlayingData = true;
                        EventHandling.WaitForEvent(SignalEvent_ShallPlayingData, TimeSpan.FromMilliseconds(-1.0));
                        this.SignalEvent_ShallPlayingData.Reset();
                        this.IsPausePlayingData = false;
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is only logged, and the method still returns true.
                await Logger.LogInfoAsync("PlayRecordData() canceled!");
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Playing record failed unexpected!", ex);
                return false;
            }
            finally
            {
                // Runs however the loop ends. It marks both records finished, stores the measured
                // real play time and resets the visualization. In play mode away from frame 0, it
                // also calls SetCurrentFrameAsync(-1).
                this.IsPlayingDataThreadWorking = false;
                this.PlayRecordLeftFinished = true;
                this.PlayRecordRightFinished = true;
                PlayBenchmark.Stop(false);
                this.RealPlayTime = PlayBenchmark.RunningTime;
                this.NotifyPropertyChanged("PlayInfo");
                this.ShallStopPlayingData = true;
                await this.ResetCompleteVisualization();
                if (CurrentFrame != 0 && CurrentVisualizationMode == VisualizationMode.Play)
                {
                    await this.SetCurrentFrameAsync(-1);
                }
                this.NotifyPropertyChanged("PlayPauseButtonText");
            }
            return true;
        }

        private TimeSpan CurrentTimeKey
        {
            get
            {
                // Time key of m_CurrentFrame, or zero when there is no key line or the frame lies
                // past its end.
                return this.m_arrFramesTimeKeyLine != null && m_CurrentFrame < m_arrFramesTimeKeyLine.Count<TimeSpan>() ? this.m_arrFramesTimeKeyLine[m_CurrentFrame] : TimeSpan.FromMilliseconds(0.0);
            }
        }

        /// <summary>
        /// Rate limiter for drawing during playback. A MaxRenderRateInMs of 0 blocks all drawing,
        /// and a negative value lets every frame through uncounted. A positive value lets at most
        /// one frame per that many milliseconds through and counts played and dropped frames. With
        /// 40 ms and the last draw at tick 1000, a frame at 1030 is dropped and one at 1041 is
        /// drawn.
        /// </summary>
        private bool CheckPlaySyncRate()
        {
            if (this.MaxRenderRateInMs == 0)
                return false;
            if (this.MaxRenderRateInMs < 0)
                return true;
            lock (AsyncLockCheckPlaySyncRate)
            {
                if (Environment.TickCount - this.RecentTime_PlaySyncRateRateLimiter >= this.MaxRenderRateInMs)
                {
                    this.RecentTime_PlaySyncRateRateLimiter = Environment.TickCount;
                    ++this.PlaySyncPlayedFrames;
                    return true;
                }
                ++this.PlaySyncDroppedFrames;
                return false;
            }
        }

        /// <summary>
        /// Sets m_NextTimeKey to the first of the next one or two frames whose key is at or after
        /// the running key, so at most one frame is skipped per step. For keys 0, 20, 40 and 60 ms,
        /// current frame 0 and a running key of 30, frame 1 (20) has already passed, so frame 2
        /// (40) is chosen. If both frames have already passed, nothing changes and the method still
        /// returns true.
        /// </summary>
        private bool ChooseNextTimeKey(TimeSpan currentRuningTimeKey)
        {
            lock (AsyncLockChooseNextFrame)
            {
                if (m_CurrentFrame + 2 < m_arrFramesTimeKeyLine.Count<TimeSpan>())
                {
                    if (this.m_arrFramesTimeKeyLine[m_CurrentFrame + 1] >= currentRuningTimeKey)
                    {
                        this.m_NextTimeKey = this.m_arrFramesTimeKeyLine[m_CurrentFrame + 1];
                        // m_nNextFrameIndex moves relative to its own value.
                        // DirectReadDataFromRecord sets m_CurrentFrame to it first, so it ends on
                        // the chosen frame.
                        ++this.m_nNextFrameIndex;
                    }
                    else if (this.m_arrFramesTimeKeyLine[m_CurrentFrame + 2] >= currentRuningTimeKey)
                    {
                        this.m_NextTimeKey = this.m_arrFramesTimeKeyLine[m_CurrentFrame + 2];
                        this.m_nNextFrameIndex += 2;
                    }
                    return true;
                }
                // Near the end only frame m_CurrentFrame + 1 can follow; if there is none, false
                // reports the end of the record.
                if (m_CurrentFrame + 1 >= m_arrFramesTimeKeyLine.Count<TimeSpan>())
                    return false;
                if (this.m_arrFramesTimeKeyLine[m_CurrentFrame + 1] >= currentRuningTimeKey)
                {
                    this.m_NextTimeKey = this.m_arrFramesTimeKeyLine[m_CurrentFrame + 1];
                    ++this.m_nNextFrameIndex;
                }
                return true;
            }
        }

        /// <summary>
        /// One playback step for the running time key. It returns false when the record is
        /// exhausted, which stops the worker, and true otherwise, whether or not a frame was drawn.
        /// </summary>
        protected async Task<bool> DirectReadDataFromRecord(TimeSpan currentRuningTimeKey)
        {
            try
            {
                bool isNextFrameIndexValid = false;
                // isNextFrameIndexValid is set when the next index lies past the frame array of
                // any sensor; it is one of the end conditions below.
                for (int i = 0; i < this.m_arrClientsFrameSensorValueLine.Length; i++)
                {
                    if (this.m_arrClientsFrameSensorValueLine[i] != null && this.m_nNextFrameIndex >= this.m_arrClientsFrameSensorValueLine[i].Length)
                    {
                        isNextFrameIndexValid = true;
                        break;
                    }
                }
                // Playback ends once the next index passes the frame count, the key line or any
                // sensor's frames, or once the first stream has already been marked finished. That
                // flag then stays set, so later calls also return false until StartPlaySync clears
                // it.
                if (m_nNextFrameIndex >= CurrentDataRecord.FrameCount || this.m_arrFramesTimeKeyLine != null && m_nNextFrameIndex >= this.m_arrFramesTimeKeyLine.Length || isNextFrameIndexValid || this.PlayRecordFirstStreamIsFinished)
                {
                    this.PlayRecordFirstStreamIsFinished = true;
                    return false;
                }
                else
                {
                    this.PlayRecordLeftFinished = false;
                    this.PlayRecordRightFinished = false;
                    // The running key has not yet reached the next frame, so nothing is shown on
                    // this call.
                    if (!(currentRuningTimeKey >= this.m_NextTimeKey))
                        return true;
                    // The frame advances even when the rate limiter then drops its drawing, so
                    // dropped frames are skipped rather than delayed.
                    this.m_CurrentFrame = this.m_nNextFrameIndex;
                    if (!this.ChooseNextTimeKey(currentRuningTimeKey))
                        return false;
                    if (this.CheckPlaySyncRate())
                    {
                        // SetPlayerToFrame runs on the thread pool and is awaited before the short
                        // delay.
                        await Task.Run(async () => await this.SetPlayerToFrame(CurrentFrame)).ConfigureAwait(false);
                        await Task.Delay(1);
                        return true;
                    }
                }
                return true;
            }
            catch (OperationCanceledException)
            {
                // Both catches log the exception and rethrow it, so StartPlayingRecordData ends
                // through its own handlers.
                await Logger.LogInfoAsync("DirectReadDataFromRecord() canceled!");
                throw;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("DirectReadDataFromRecord() failed unexpected for shared sensor device!", ex);
                throw;
            }
        }

        /// <summary>
        /// Raises the stop flag and wakes a paused worker so its loop sees the flag, then resets
        /// the player to the start. The worker clears IsPlayingDataThreadWorking only in its
        /// finally block, so the returned IsPlaying can still be true.
        /// </summary>
        public async Task<bool> StopDataPlaying()
        {
            this.ShallStopPlayingData = true;
            if (this.IsPausePlayingData)
                this.SignalEvent_ShallPlayingData.Set();
            await this.ResetPlayerToStart(true);
            return this.IsPlaying;
        }

        public bool PauseDataPlaying()
        {
            // The event is reset before ShallPlayingData is cleared, because StartPlaySync leaves
            // it set and the worker would otherwise pass straight through its wait on the next
            // loop.
            this.SignalEvent_ShallPlayingData.Reset();
            this.ShallPlayingData = false;
            this.NotifyPropertyChanged("PlayPauseButtonText");
            return this.IsPlaying;
        }

        /// <summary>
        /// Copies the frame's statistics into the Device0 properties, converting the area from
        /// square millimetres to square centimetres (2500 becomes 25). It then sends the values to
        /// the proxy on the thread pool without awaiting; the proxy gets the area in square
        /// millimetres.
        /// </summary>
        private void SetDevice0FrameStatisticForFrame(FrameStatistic frameStatistic)
        {
            this.Device0CurrentAvgPressure = frameStatistic.AvgPressure;
            this.Device0CurrentAvgPressureArea = frameStatistic.PercPressureArea;
            this.Device0CurrentAvgPressureAreaCM2 = (frameStatistic.PressureAreaMM2 / 100.0);
            this.Device0CurrentMaxPressure = frameStatistic.MaxPressure;
            this.Device0CurrentMinPressure = frameStatistic.MinPressure;
            Task.Run(async () => await this.VisuPressApp.ProxySend_NotifyNewCurrentStatisticData(0, this.Device0CurrentMaxPressure, this.Device0CurrentMinPressure, this.Device0CurrentAvgPressure, 0.0, 0.0, this.Device0CurrentAvgPressureArea, frameStatistic.PressureAreaMM2, 0UL));
        }

        public Visibility PlayControlVisibility
        {
            get
            {
                return this.m_PlayControlVisibility;
            }
            set
            {
                // Other visibility properties depend on this one, so their changes are raised as
                // well.
                this.m_PlayControlVisibility = value;
                this.NotifyPropertyChanged("PlayControlVisibility");
                this.NotifyPropertyChanged("Streaming_Visibility");
                this.NotifyPropertyChanged("CloseRecordButtonVisibility");
                this.NotifyPropertyChanged("CloseLiveViewButtonVisibility");
            }
        }

        /// <summary>
        /// The getter derives the value from PlayControlVisibility on every read, so Hidden counts
        /// as not visible. Hiding the controls also turns off BlendInCOPDiagram.
        /// </summary>
        public bool IsPlayControlVisible
        {
            get
            {
                if (this.PlayControlVisibility == Visibility.Visible)
                    this.m_IsPlayControlVisible = true;
                else
                    this.m_IsPlayControlVisible = false;
                return this.m_IsPlayControlVisible;
            }
            set
            {
                this.m_IsPlayControlVisible = value;
                if (this.m_IsPlayControlVisible)
                    this.PlayControlVisibility = Visibility.Visible;
                else
                {
                    this.PlayControlVisibility = Visibility.Collapsed;
                    this.BlendInCOPDiagram = false;
                }
            }
        }

        public Visibility VisualizationToolsVisibility
        {
            get
            {
                return this.m_VisualizationToolsVisibility;
            }
            set
            {
                this.m_VisualizationToolsVisibility = value;
                this.NotifyPropertyChanged("VisualizationToolsVisibility");
                // A visibility change also recomputes the info box heights.
                this.UpdateInfoBoxHeights();
                this.NotifyPropertyChanged("CompareRMBoxVisibility");
            }
        }

        public bool IsVisualizationToolsVisible
        {
            get
            {
                return this.m_VisualizationToolsVisible;
            }
            set
            {
                this.m_VisualizationToolsVisible = value;
                if (this.m_VisualizationToolsVisible)
                    this.VisualizationToolsVisibility = Visibility.Visible;
                else
                    this.VisualizationToolsVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns one of two icon glyphs depending on IsPlaying. As a side effect, every read
        /// disables RemarkListView while playing and enables it otherwise.
        /// </summary>
        public string PlayPauseButtonText
        {
            get
            {
                if (this.IsPlaying)
                {
                    if (this.RemarkListView != null)
                        this.RemarkListView.IsEnabled = false;
                    return "\uE769";
                }
                if (this.RemarkListView != null)
                    this.RemarkListView.IsEnabled = true;
                return "\uE768";
            }
        }

        public bool IsPlaying
        {
            get
            {
                // Playing means the worker loop is running and has not been told to pause.
                return this.IsPlayingDataThreadWorking && this.ShallPlayingData;
            }
        }

        public ChartUpdateMode UpdateMode
        {
            get
            {
                return this.m_eUpdateMode;
            }
            set
            {
                this.m_eUpdateMode = value;
            }
        }

        /// <summary>
        /// Fills the gait profile chart with data for each visualization and gives both charts
        /// their colors from resources. It returns false if either chart control is disposed or any
        /// step throws; for example, a missing resource key makes FindResource throw.
        /// </summary>
        public bool InitializeGaitProfileChart(int timeAxisMin, int timeAxisMax)
        {
            try
            {
                if (this.GaitProfileChartCtrl.IsDisposed || this.ChartPreviewCtrl.IsDisposed)
                    return false;
                this.m_ChartItemIndex = 0;
                int injectedTimeAxisMax = timeAxisMax;
                // When the canvas has been laid out, the ideal chart item size is computed from
                // its width.
                if (GaitProfileCanvas != null && GaitProfileCanvas.ActualWidth > 0)
                {
                    injectedTimeAxisMax = (int)GaitProfileCanvas.ActualWidth;
                }
                else
                {
                    // default aktuelle Canvas Größe
                    injectedTimeAxisMax = 744;
                }
                this.m_ChartItemsSize = this.CalcIdealChartItemsSize(injectedTimeAxisMax);
                int num1 = 0;
                int num2 = this.m_ChartItemsSize;
                // The window end is clamped: a size above timeAxisMax, or one that is not
                // positive, falls back to timeAxisMax, so 1200 with a maximum of 1000 becomes
                // 1000.
                if (this.m_ChartItemsSize > timeAxisMax || this.m_ChartItemsSize <= 0)
                    num2 = timeAxisMax;
                // The three color lists are cleared and refilled in chart item order, so color i
                // belongs to data item i.
                this.GaitProfileChartCtrl.DataColors.Clear();
                this.ChartPreviewCtrl.DataColors.Clear();
                this.ChartPreviewCtrl.WindowDataColors.Clear();
                // The outer loop runs over the current connection count, while the number of
                // visualizations per connection comes from the record's SensorConnectionCount.
                for (int index1 = 0; index1 < ConnectionManager.Connection.Clients.ConnectionCount; ++index1)
                {
                    int num3 = (int)((uint)VizViewSingleton.VisualizationCount / this.CurrentDataRecord.DeviceSetInfo.SensorConnectionCount);
                    for (int index2 = 0; index2 < num3; ++index2)
                    {
                        // The item index is connection * visualizations per connection + k, the
                        // same layout that SetSensorToFrame uses for its cache slots.
                        int chartItemDataIndex = index1 * num3 + index2;
                        HorizontalPosition sensorPositionId = (HorizontalPosition)VizViewSingleton.GetVisualizer(chartItemDataIndex).SensorDataInfos.SensorPositionId;
                        // Each resource key combines the device index with the stringified sensor
                        // position.
                        string str1 = "GaitProfileChart.Device" + index1.ToString() + sensorPositionId.Stringified() + "DataColor";
                        string str2 = "ChartPreviewCtrl.Device" + index1.ToString() + sensorPositionId.Stringified() + "DataColor";
                        string str3 = "ChartPreviewCtrl.Device" + index1.ToString() + sensorPositionId.Stringified() + "WindowDataColor";
                        this.GaitProfileChartCtrl.SetChartDataValues(chartItemDataIndex, this.GetGaitProfileData(index1, index2, num1, num2), num1, num2, null);
                        this.ChartPreviewCtrl.DataColors.Add(((SolidColorBrush)this.FindResource(str2)).Color);
                        this.ChartPreviewCtrl.WindowDataColors.Add(((SolidColorBrush)this.FindResource(str3)).Color);
                        this.GaitProfileChartCtrl.DataColors.Add(((SolidColorBrush)this.FindResource(str1)).Color);
                    }
                }
                // The remaining colors are fixed resources, independent of the connections.
                this.ClearGaitProfilePreview();
                this.PlaySpeedButtonColor = (SolidColorBrush)this.FindResource("Application_SekundaerDunkel");
                this.ChartPreviewCtrl.CurrentDataLineColor = ((SolidColorBrush)this.FindResource("ChartPreviewCtrl.CurrentDataLineColor")).Color;
                this.ChartPreviewCtrl.BackgroundColor = ((SolidColorBrush)this.FindResource("ChartPreviewCtrl.BackgroundColor")).Color;
                this.ChartPreviewCtrl.DragPossibleColor = ((SolidColorBrush)this.FindResource("ChartPreviewCtrl.DragPossibleColor")).Color;
                this.ChartPreviewCtrl.DraggingColor = ((SolidColorBrush)this.FindResource("ChartPreviewCtrl.DraggingColor")).Color;
                this.ChartPreviewCtrl.DragNotPossibleColor = ((SolidColorBrush)this.FindResource("ChartPreviewCtrl.DragNotPossibleColor")).Color;
                this.GaitProfileChartCtrl.Margin = 0.0f;
                this.GaitProfileChartCtrl.BackgroundColor = ((SolidColorBrush)this.FindResource("GaitProfileChart.BackgroundColor")).Color;
                this.GaitProfileChartCtrl.DragPossibleColor = ((SolidColorBrush)this.FindResource("GaitProfileChart.DragPossibleColor")).Color;
                this.GaitProfileChartCtrl.DraggingColor = ((SolidColorBrush)this.FindResource("GaitProfileChart.DraggingColor")).Color;
                this.GaitProfileChartCtrl.DragNotPossibleColor = ((SolidColorBrush)this.FindResource("GaitProfileChart.DragNotPossibleColor")).Color;
                this.FramePositionLine.Stroke = (SolidColorBrush)this.FindResource("GaitProfileChart.CurrentDataLineColor");
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("Error: InitializeGaitProfileChart(...) failed!", ex);
                return false;
            }
        }
    }
}
