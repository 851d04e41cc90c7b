/*
 * Handles what happens when a record download finishes (saving and then loading it), resets the
 * page to its empty start-up layout, and drives pause, continue and stop for the live and playback
 * views. It also runs the mouse-over hints on the device heatmap and its color scale, the
 * collapsible info-box rows, and the remark editor's undo, redo and character counter. A pointer
 * move over the heatmap or the scale sets MouseOnDisplayElement and MousePos. The MousePos setter
 * raises change notices, so the bound color brush and value text are recomputed from the shared
 * image buffers. Each hint border uses its Tag as a "fade running" flag: the blend methods set it
 * and the storyboards' Completed handlers clear it. InitializeColorHintAnimation must run before
 * any hint is used, because only it fills the storyboards and attaches those handlers.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Helpers;
using Helpers.Extensions;
using Microsoft.Win32;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase,
                                        VisuPressPlugins.ISupportDataVisualization2Plugin,
                                        VisuPressPlugins.ISupportDataVisualizationPlugin,
                                        VisuPressPlugins.ISupportGeneralStatisticData2Plugin,
                                        VisuPressPlugins.ISupportGeneralStatisticDataPlugin,
                                        VisuPressPlugins.ISupportPageMenuIntegrationPlugin,
                                        VisuPressPlugins.ISupportMasterDataOperationPlugin,
                                        VisuPressPlugins.ISupportRecordDataOperationPlugin,
                                        VisuPressPlugins.ISupportRecordDataComparisionPlugin,
                                        IVisuPressPage,
                                        Talmevio.AppConstructionKit.AppPage.ITranslation,
                                        Talmevio.AppConstructionKit.AppPage.ILoadFiles
    {

        //-------------------------------------------------------
        #region Record Filehandling

        private async Task<bool> LoadJustDownloadedCurrentRecord()
        {
            // The benchmark is stopped in the finally block, so it is timed on the success path,
            // the failure path and the exception path alike.
            Benchmark bm = new Benchmark("StartLoadRecordData");

            try
            {
                await ChangeWaitScreenMessage(GetPageStringResource("WaitScreenMsg_LoadingRecord"));

                // Clears the flag that SaveJustDownloadedCurrentRecord sets to true, so loading a
                // saved record puts the page back out of the stopping state.
                m_IsRecordStopping = false;

                // A null or empty description is filled from GetRecordInfoString before the record
                // list is built from this record.
                if (CurrentDataRecord.RecordDescription == null || CurrentDataRecord.RecordDescription == "")
                {
                    CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();
                }

                // The result of InitRecordList decides the outcome. True switches the record data
                // toggle to its left-hand state and is passed back to the caller. False shows an
                // error dialog and returns false.
                bool bRes = await InitRecordList();

                if (bRes)
                {
                    await ToggleAppBarButton(RecordDataButton, ToggleStatus.LeftButtonIsOn);
                    return bRes;
                }
                else
                {
                    await new ErrorMessageDialog(GetPageStringResource("InitRecordListFailedDialogText"), GetPageStringResource("InitRecordListFailedDialogTitle"))
                        .ShowAsync();

                    // HideWaitScreen is also called in the finally block, so the wait screen is
                    // hidden more than once on this path.
                    HideWaitScreen();
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any exception while building the list is logged and shown as a play-view error,
                // and the method returns false instead of throwing.
                await Logging.Logger.LogExceptionAsync("Could not read record data!", ex);
                await new ErrorMessageDialog(GetPageStringResource("InitPlayViewFailedDialogText"), GetPageStringResource("InitPlayViewFailedDialogTitle"))
                        .ShowAsync();

                HideWaitScreen();
                return false;
            }
            finally
            {
                // Runs on every exit, including the early return on success, so the wait screen
                // never stays up after loading.
                bm.Stop(true);
                HideWaitScreen();
            }
        }

        /// <summary>
        /// Saving and opening a record
        /// </summary>
        private async Task<DownloadFinishedState> SaveJustDownloadedCurrentRecord()
        {
            DownloadFinishedState resState = DownloadFinishedState.Failed;
            bool bSaveRes = false;

            try
            {
                // With multi-file recording allowed, the result of ArrayHelper.IfAll over
                // StreamRecordEnded with false stops the save here. At that point no wait screen
                // has been shown and the stopping flag has not been set.
                if ( ThisPage.MultiFileRecordingAllowed && ArrayHelper.IfAll( StreamRecordEnded, false ))
                {
                    // Don't save multi file record
                    return DownloadFinishedState.Failed;
                }

                // A missing record fails before any state is changed.
                if (CurrentDataRecord == null)
                {
                    return DownloadFinishedState.Failed;
                }

                // Set before the remaining failure returns, so it stays true after a failed save.
                // Only LoadJustDownloadedCurrentRecord resets it.
                m_IsRecordStopping = true;

                // Any wait screen already shown is hidden first, so the saving message replaces
                // it.
                HideWaitScreen();

                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_SavingRecord"));

                if (CurrentMasterData == null)
                { 
                    return DownloadFinishedState.Failed;
                }

                Benchmark bm = new Benchmark("HarmonizeRecordData");

                // Complements the record's framesets before saving. A false result is logged,
                // shown to the user and ends the save as Failed.
                bool bHarmonizeRes = CurrentDataRecord.CalculateComplementedRecordFramesets();

                bm.Stop(true);

                if (!bHarmonizeRes)
                {
                    await Logging.Logger.LogErrorAsync("Das harmonisieren der Messdatenaufnahme ist fehlgeschlagen!");

                    await new ErrorMessageDialog(GetPageStringResource("HarmonizeRecordFailedDialogText"), GetPageStringResource("HarmonizeRecordFailedDialogTitle"))
                        .ShowAsync();

                    HideWaitScreen();
                    return DownloadFinishedState.Failed;
                }

                // The live marker is restored before the file name is built and the data is
                // written.
                await RestoreLiveMarker();

                string recordFileName;
                // OriginalTimeStamp takes precedence over TimeStamp, and both are converted to
                // local time. A record that carries an original timestamp is therefore named after
                // it, not after its later timestamp.
                if (m_CurrentDataRecord.OriginalTimeStamp.HasValue)
                {
                    recordFileName = MeasuringComponents.RecordInfo.CreateRecordFilename(m_CurrentDataRecord.OriginalTimeStamp.Value.AsLocalTime());
                }
                else
                {
                    recordFileName = MeasuringComponents.RecordInfo.CreateRecordFilename(m_CurrentDataRecord.TimeStamp.AsLocalTime());
                }

                // Only the interactive branch below uses this full path, to check whether the file
                // already exists.
                string finalPath = System.IO.Path.Combine(CurrentMasterData.DataFolderPath, recordFileName);
                
                // Overwriting is the default. In the interactive branch it stays true when no file
                // exists yet.
                bool bDoOverwrite = true;

                // Save the record data automatically, if it is the first file or not set by user to open the finished record...
                if ( ThisPage.MultiFileRecordingAllowed && !UserChoiceOpenJustDownloadedFile )
                {
                    bool bAdditionalSave = false;
                    // Last() throws on an empty DownloadingRecordsHandleStates. The catch block
                    // then reports the save as Failed.
                    DownloadHandleState lastState = DownloadingRecordsHandleStates.Last();
                    // SaveCopy turns overwriting off and Overwrite turns it on. Any other state
                    // keeps the defaults: overwrite true and bAdditionalSave false.
                    switch (lastState)
                    {
                        case DownloadHandleState.SaveCopy:
                            bDoOverwrite = false;
                            bAdditionalSave = false;
                            break;
                        case DownloadHandleState.Overwrite:
                            bDoOverwrite = true;
                            bAdditionalSave = false;
                            break;
                    }

                    if (!bAdditionalSave)
                    {
                        if (CurrentDataRecord.RecordDescription == null || CurrentDataRecord.RecordDescription == "")
                        {
                            CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();
                        }
                        
                        // This branch passes the generated file name, while the interactive branch
                        // passes null after storing the name in m_strCurrentLoadedRecordFile.
                        bSaveRes = await SaveCurrentRecordDataAsync(recordFileName, bDoOverwrite);
                    }
                    else
                    {
                        bSaveRes = true;
                    }
                }
                else
                {
                    // The user is asked only when the target file already exists. Cancel ends with
                    // Canceled, No saves without overwriting, and Yes overwrites.
                    if (System.IO.File.Exists(finalPath))
                    {
                        MessageBoxResult resOverwrite = await new MessageDialog(GetPageStringResource("QuerySaveRecordOverwriteDialogText"),
                                                                                GetPageStringResource("QuerySaveRecordOverwriteDialogTitle"),
                                                                                MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes).ShowAsync();

                        if (resOverwrite == MessageBoxResult.Cancel)
                        {
                            HideWaitScreen();
                            return DownloadFinishedState.Canceled;
                        }
                        else if (resOverwrite == MessageBoxResult.No)
                        {
                            bDoOverwrite = false;
                        }
                        else if (resOverwrite == MessageBoxResult.Yes)
                        {
                            bDoOverwrite = true;
                        }
                    }

                    // Stored before saving, so the page remembers this name even if the save that
                    // follows fails.
                    m_strCurrentLoadedRecordFile = recordFileName;                  // Remember last loaded Record File

                    if (CurrentDataRecord.RecordDescription == null || CurrentDataRecord.RecordDescription == "")
                    {
                        CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();
                    }

                    bSaveRes = await SaveCurrentRecordDataAsync(null, bDoOverwrite);
                }

                // Maps the save result: false becomes Failed and true becomes Successful.
                resState = (!bSaveRes) ? DownloadFinishedState.Failed : DownloadFinishedState.Successful;

            }
            catch (Exception ex)
            {
                // Any exception during harmonizing, naming, prompting or saving is logged and
                // shown in a dialog, and the method returns Failed.
                await Logging.Logger.LogExceptionAsync("Das Speichern der Messdatenaufnahme ist fehlgeschlagen!", ex);
                await new ErrorMessageDialog(GetPageStringResource("SaveRecordFailedDialogText"), GetPageStringResource("SaveRecordFailedDialogTitle"))
                        .ShowAsync();

                HideWaitScreen();
                return DownloadFinishedState.Failed;
            }
            finally
            {
                HideWaitScreen();
            }

            return resState;
        }

        #endregion

        /// <summary>
        /// governs the page layout with no mode (comes only on startup)
        /// </summary>
        private async Task<bool> StartNoneMode()
        {
            // Resets in a fixed order: first free the record, play sync and analysis data, then
            // reset the visualization, the player and the command bar, and finally set the flags
            // and visibilities below.
            try
            {
                //Reset current record and play-sync
                await FreeCurrentRecordAndPlaySyncAndAnalyseData();

                // Now reset all EYE-controls...
                await ResetCompleteVisualization(0);										                            // Reset (hide) Eye visualization 
                await InitializePlayView();                                 // Reset Player
                await InitializeCommandBar();								// Load Commandbar
                // Playback controls and the export, delete and close-record buttons are turned off
                // because no record is loaded. Closing the live view stays enabled.
                IsPlayControlVisible = false;
                ExportCsvDataButton_IsEnabled = false;
                ExportRecDataButton_IsEnabled = false;
                CmdDeleteRecordButton_IsEnabled = false;
                CmdCloseRecordButton_IsEnabled = false;
                CmdCloseLiveViewButton_IsEnabled = true;

                // The device set label is cleared and collapsed, and the visualization page and
                // its tools are hidden.
                DeviceSetLabelText = "";
                DeviceSetLabel.Visibility = Visibility.Collapsed;
                VisualizationPage_Visibility = Visibility.Collapsed;
                IsVisualizationToolsVisible = false;

                // The center-of-pressure controls lose their mass points and the COP diagram is
                // switched off.
                ClearCopCtrlsMassPoints();
                BlendInCOPDiagram = false;

                HideCmdBarStatusFlags();
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so the caller cannot tell a failed reset from a
                // successful one.
                await Logging.Logger.LogExceptionAsync("StartNoneMode(...) failed unexpected!", ex);
            }

            // Returns true on every path, including after an exception.
            return true;
        }

        /// <summary>
        /// PauseListeningData runs on a thread-pool thread so the UI thread is not blocked. Because
        /// the method is async void, callers cannot await it, and the pause may still be running
        /// when it returns.
        /// </summary>
        public async void Pause_LiveView()
        {
            await Task.Run(() => ConnectionManager.Measure.PauseListeningData());
        }

        public void Continue_LiveView()
        {
            // Resuming the live view restarts data reading through StartDataReading.
            StartDataReading();
        }

        public void Pause_PlayView()
        {
            // While paused, the remark list accepts input and the idle refresh timer keeps the
            // Direct2D controls redrawing. Continue_PlayView reverses both settings.
            CurrentPlayMode = PlayMode.Pause;
            RemarkListView.IsEnabled = true;
            Direct2DCtrls_IdleRefreshTimer.Start();
            PauseDataPlaying();
        }

        public void Continue_PlayView()
        {
            // During playback the remark list is disabled and the idle refresh timer is stopped.
            // Playback is then restarted through StartPlaySync with false.
            CurrentPlayMode = PlayMode.Play;
            RemarkListView.IsEnabled = false;
            Direct2DCtrls_IdleRefreshTimer.Stop();
            StartPlaySync( false );
        }

        public async Task Stop_PlayView()
        {
            // Stopping re-enables the remarks and the idle refresh in the same way as pausing,
            // then resets the player to the start. CurrentPlayMode is not changed here.
            RemarkListView.IsEnabled = true;
            Direct2DCtrls_IdleRefreshTimer.Start();
            await ResetPlayerToStart(true);
        }

        #region eye-visualization events

        private void SubscribeTooltipsToImageEvents()
        {
            // Cross cursors mark the areas that show value hints, and the hand cursor marks the
            // draggable max-limit marker.
            SubGridDevice0.Cursor = System.Windows.Input.Cursors.Cross;
            HeatMapScale.Cursor = System.Windows.Input.Cursors.Cross;
            MaxLimiterMarker.Cursor = System.Windows.Input.Cursors.Hand;

            // Each call adds the handlers again, so calls must be paired with
            // UnsubscribeTooltipsToImageEvents to avoid handlers firing twice.
            BorderDevice0.MouseMove += Target_PointerMouseMovedAsync;
            BorderDevice0.MouseLeave += Target_PointerMouseExited;

            HeatMapScaleRect.MouseMove += Target_PointerMouseMovedAsync;
            HeatMapScaleRect.MouseLeave += Target_PointerMouseExited;
        }

        private void UnsubscribeTooltipsToImageEvents()
        {
            Visualization.Cursor = System.Windows.Input.Cursors.Arrow;

            MaxLimiterMarker.Cursor = System.Windows.Input.Cursors.Hand;

            // Removes exactly the four handlers that SubscribeTooltipsToImageEvents attached.
            BorderDevice0.MouseMove -= Target_PointerMouseMovedAsync;
            BorderDevice0.MouseLeave -= Target_PointerMouseExited;

            HeatMapScaleRect.MouseMove -= Target_PointerMouseMovedAsync;
            HeatMapScaleRect.MouseLeave -= Target_PointerMouseExited;
        }

        /// <summary>
        /// mouse pointer position
        /// </summary>
        public Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2U MousePos
        {
            get { return m_MousePos; }

            set
            {
                m_MousePos = value;
                // Raising notices for the brush and the text makes bound views re-read both
                // getters with the new position.
                NotifyPropertyChanged(nameof(MousePos));
                NotifyPropertyChanged( nameof( SensorValueDisplayColorBrush ) );
                NotifyPropertyChanged( nameof( SensorValueDisplayText ) );
            }
        }

        /// <summary>
        /// Gets the sensor value of visualized image on the current mouse point
        /// </summary>
        /// <param name="sensorIdx"></param>
        /// <param name="sensorPos"></param>
        /// <returns></returns>
        public double SensorValueOnMousePoint( int sensorIdx, FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition sensorPos )
        {
            // The lock serializes lookups that run at the same time, so two readers do not query
            // the visualizer and buffers at once.
            lock( AsyncLockSensorValueOnMousePoint )
            {
                if( !IsPlaying )
                {
                    // When not playing, the value comes from the recorded sensor buffer and is
                    // scaled by m_MinNmScale and m_MaxNmScale. During playback, the visualizer's
                    // current pixel is read against the fixed MINSCALE and MAXSCALE.
                    return VizViewSingleton.GetVisualizer( sensorIdx ).ReturnSensorValueFromPixel( MousePos, SensorValueRecordBuffer[sensorIdx], m_MinNmScale, m_MaxNmScale );
                }
                else
                {
                    return VizViewSingleton.GetVisualizer( sensorIdx ).SensorValueOnPixel( MousePos, MINSCALE, MAXSCALE );
                }
            }
        }

        /// <summary>
        /// Get the sensor value (N) in the heat map scale in the given x position of heat map scale
        /// </summary>
        public double HeatMapScaleSensorValueOnMousePoint
        {
            get
            {
                if( HeatMapScaleRect != null )
                {
                    if( ( MousePos.X < HeatMapScaleRect.ActualWidth  &&  MousePos.Y < HeatMapScaleRect.ActualHeight )  ||  ( MousePos.X >= 0 && MousePos.Y >= 0 ) )
                    {
						// Maps the pointer's X linearly onto the scale range, and the width is
						// truncated to uint. For example, with ScaleStartValue 0, a range of 100,
						// ActualWidth 200.4 (used as 200) and X 50, the result is 0 + 50 * 100 /
						// 200 = 25.
						float newSensorValue = (float)ScaleStartValue + ( (MousePos.X * (float)Math.Abs( MAXSCALE - MINSCALE ) / (uint)(HeatMapScaleRect.ActualWidth)) );
						return newSensorValue;
                    }
                }
                // Returns 0 when the scale rectangle does not exist.
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the enum value of currently mouse over displayed element. (Heatmap or heat map scale).
        /// </summary>
        public MouseOverDisplayElement MouseOnDisplayElement
        {
            get { return m_MouseOnDisplayElement; }
            set
            {
                m_MouseOnDisplayElement = value;
                NotifyPropertyChanged( nameof( MouseOnDisplayElement ) );
            }
        }

        /// <summary>
        /// Returns the displayed color brush of heat map under the mouse cursor.
        /// </summary>
        public SolidColorBrush SensorValueDisplayColorBrush
        {
            // Here it is important, that the x und y MousePos should be in Bounds of the Heatmap or heat map scale width and height!
            //  The Heatmap images will be scaled up from them real physical size of 12x32 or 12x64 !
            get
            {
                // The element under the pointer selects both the bounds to check and the buffer to
                // sample. For None, both stay null and the brush is transparent.
                byte[] sourceBuffer = null;
                FrameworkElement usedFrameworkElement = null;
                if( MouseOnDisplayElement == MouseOverDisplayElement.SensorDevice0 )
                {
                    usedFrameworkElement = BorderDevice0;
                    sourceBuffer = VisImageBuffer[0];
                }
                else if( MouseOnDisplayElement == MouseOverDisplayElement.HeatmapScale )
                {
                    usedFrameworkElement = HeatMapScaleRect;
                    sourceBuffer = HeatMapRampBuffer;
                }

                if (usedFrameworkElement != null && sourceBuffer != null)
                {
                    // If the last visualization task was canceled, this can throw an argument out of Range exception.
                    // Just ignore this...

                    if (MousePos.X >= usedFrameworkElement.ActualWidth || MousePos.Y >= usedFrameworkElement.ActualHeight || MousePos.X < 0 || MousePos.Y < 0)
                        return new SolidColorBrush(System.Windows.Media.Colors.Transparent);

                    // Visualizer 0 samples both the device image and the scale ramp, taking
                    // rotation into account, at the pointer's whole-pixel position.
                    var color = VizViewSingleton.GetVisualizer(0).GetPixelColorWithRotation(sourceBuffer, (int)MousePos.X, (int)MousePos.Y);
                    if (color.A != 0)  // Whole byte[] array buffer is filled even it is nov visualized yet 
                    {
                        // Alpha is forced to 255, so any sampled color with non-zero alpha is
                        // shown fully opaque.
                        var mColor = System.Windows.Media.Color.FromArgb(255, color.R, color.G, color.B);
                        return new SolidColorBrush(mColor);
                    }
                }

                return new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            }
        }

        /// <summary>
        /// returns the string to display the sensor value of the color under the mouse cursor.
        /// </summary>
        public string SensorValueDisplayText
        {
            get
            {
                // Stays 0 when the pointer is over neither element.
                double dSensorValue = 0;
                if (MouseOnDisplayElement == MouseOverDisplayElement.SensorDevice0)
                {
                    dSensorValue = SensorValueOnMousePoint(0, FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.NotSet);
                }
                else if (MouseOnDisplayElement == MouseOverDisplayElement.HeatmapScale)
                {
                    dSensorValue = HeatMapScaleSensorValueOnMousePoint;
                }

                // Negative values are clamped to 0 before formatting.
                if (dSensorValue < 0) dSensorValue = 0;


                // Shows one decimal using the current culture, so 12.345 becomes "12.3" and a
                // clamped -2 becomes "0.0".
                return String.Format("{0:0.0}", dSensorValue);
            }
        }



        private void Target_PointerMouseMovedAsync(object sender, MouseEventArgs e)
        {
            // The sender selects one set of controls: the element to measure against, the hint
            // border, the sampled buffer, the color swatch and the two storyboards. Any other
            // sender returns at once.
            Border borderInfo = null;
            FrameworkElement borderElement = null;
            Rectangle colorRect = null;
            UIElement visRelative = null;
            Storyboard storyboardBlendIn = null;
            Storyboard storyboardBlendOut = null;
            byte[] colorBuffer = null;
            // These offsets are added crosswise: moveItemVertical goes to X and moveItemHorizontal
            // goes to Y. For the device hint, a pointer at (100, 50) places the hint at (120, 40).
            int moveItemHorizontal = -10;
            int moveItemVertical = 20;

            try
            {
                if( sender == BorderDevice0 )
                {
                    MouseOnDisplayElement = MouseOverDisplayElement.SensorDevice0;
                    visRelative = GraphicVisualizationGrid;
                    borderElement = BorderDevice0;
					TextBlock textContent = CostumToolTipDevice0; 
                    borderInfo = CostumToolTipBorderDevice0;
                    // Collapsing the other hint keeps at most one hint visible.
                    CostumToolTipBorderHeatMapRamp.Visibility = Visibility.Collapsed;
                    colorBuffer = VisImageBuffer[0];
                    colorRect = SelectedColorDevice0;
                    storyboardBlendIn = Device0ColorHintBlendIn;
                    storyboardBlendOut = Device0ColorHintBlendOut;
                }
                else if( sender == HeatMapScaleRect )
                {
                    MouseOnDisplayElement = MouseOverDisplayElement.HeatmapScale;
                    visRelative = HeatMapScaleRect;
                    borderElement = HeatMapScaleRect;
                    TextBlock textContent = CostumToolTipHeatMapRamp;
                    borderInfo = CostumToolTipBorderHeatMapRamp;
                    CostumToolTipBorderDevice0.Visibility = Visibility.Collapsed;
                    colorBuffer = HeatMapRampBuffer;
                    colorRect = SelectedColorRamp;
                    // The scale hint sits 20 px above the pointer and is shifted left by half its
                    // own width. A 60 px wide hint therefore moves 30 px left, which centers it on
                    // the pointer.
                    moveItemHorizontal = -20;
                    moveItemVertical = -(int)(borderInfo.ActualWidth / 2) ;
                    storyboardBlendIn = HeatMapColorHintBlendIn;
                    storyboardBlendOut = HeatMapColorHintBlendOut;
                }
                else
                {
                    return;
                }

                // if visual is not loaded yet
                if( borderElement == null )
                    return;

                if( colorBuffer == null )
                {
                    return;
                }

                if( colorRect == null )
                {
                    return;
                }

                // where on the page the visualization is...
                Point offset = e.GetPosition(visRelative);
                // The hint position is measured against visRelative, while the sampled pixel is
                // measured against borderElement. The two can differ, as they do for the device
                // heatmap.
                int nX = Convert.ToInt32(offset.X) + moveItemVertical;
                int nY = Convert.ToInt32(offset.Y) + moveItemHorizontal;

                // where on the visualization the mouse is.
                Point mousePosInPX = e.GetPosition(borderElement);
                // The fractional part of the position is dropped, so 10.7 px samples pixel 10.
                uint p_X_inPx = Convert.ToUInt32((uint)mousePosInPX.X);
                uint p_Y_inPx = Convert.ToUInt32((uint)mousePosInPX.Y);

                // If the last visualization task was canceled, this can throw an argument out of Range exception.
                // Just ignore this...
                if (p_X_inPx >= borderElement.ActualWidth || p_Y_inPx >= borderElement.ActualHeight || p_X_inPx < 0 || p_Y_inPx < 0)
                    return;

                // Update the public property
                if( MousePos.X != p_X_inPx || MousePos.Y != p_Y_inPx  )
                    MousePos = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2U( p_X_inPx, p_Y_inPx );
                else
                    return;

                // The brush is re-read after MousePos changed, so it reflects the new pixel. An
                // opaque color moves the hint and fades it in, and a transparent one fades it out.
                if( SensorValueDisplayColorBrush.Color.A != 0 )   // Whole byte[] array buffer is filled even it is nov visualized yet.
                {
                    var offsetForMouseInfoBox = borderElement.RenderTransformOrigin;

                    // Moves the hint to the computed offset inside its container.
                    borderInfo.RenderTransform = new TranslateTransform { X = nX, Y = nY };

                    // Do animation
                    StartMouseInfoBlendIn( borderInfo , storyboardBlendIn );
                }
                else if( SensorValueDisplayColorBrush.Color.A == 0 )
                {
                    // A return earlier in this method, when the position is unchanged, means
                    // repeated events at the same pixel never restart either animation.
                    StartMouseInfoBlendOut( borderInfo , storyboardBlendOut );
                }
            }
            catch( Exception )
            {
            }
        }



        /// <summary>
        /// Start a color hint blend in animation
        /// </summary>
        /// <param name="mouseInfoBorder"></param>
        /// <param name="animStoryboard"></param>
        private void StartMouseInfoBlendIn(System.Windows.Controls.Border mouseInfoBorder, System.Windows.Media.Animation.Storyboard animStoryboard)
        {
            // A null Tag means no fade is running. A fade-in starts only if the border is not
            // already visible, and it is made visible first so the 0 to 1 opacity fade can be
            // seen.
            if (mouseInfoBorder.Tag == null && mouseInfoBorder.Visibility != System.Windows.Visibility.Visible)
            {
                Dispatcher.Invoke(() =>
                {
                    mouseInfoBorder.Visibility = System.Windows.Visibility.Visible;
                    mouseInfoBorder.Tag = "BlendingIn";
                    // Beginning on Visualization resolves the target names set in
                    // InitializeColorHintAnimation inside that element's name scope.
                    animStoryboard.Begin(Visualization);
                });
            }
        }


        /// <summary>
        /// Start a color hint blend out animation
        /// </summary>
        /// <param name="mouseInfoBorder"></param>
        /// <param name="animStoryboard"></param>
        private void StartMouseInfoBlendOut(System.Windows.Controls.Border mouseInfoBorder, System.Windows.Media.Animation.Storyboard animStoryboard)
        {
            // The border stays visible during the fade-out. ColorHintBlendOut_Completed collapses
            // it once the fade ends.
            if (mouseInfoBorder.Tag == null && mouseInfoBorder.Visibility != System.Windows.Visibility.Collapsed)
            {
                Dispatcher.Invoke(() =>
                {
                    mouseInfoBorder.Tag = "BlendingOut";
                    animStoryboard.Begin(Visualization);
                });
            }
        }


        /// <summary>
        /// Make border visible in blend in storyboard completed
        /// </summary>
        /// <param name="hintBorder"></param>
        private void ColorHintBlendIn_Completed(Storyboard storyboard, System.Windows.Controls.Border hintBorder)
        {
            // Clears the in-progress flag first, then checks whether the pointer is still over the
            // source area, because it may have left during the 200 ms fade. The border stays
            // visible only if the pointer is still there.
            hintBorder.Tag = null;

            if (CostumToolTipBorderDevice0 == hintBorder)
            {
                if (BorderDevice0.IsMouseOver)
                    hintBorder.Visibility = Visibility.Visible;
                else
                    hintBorder.Visibility = Visibility.Collapsed;

                // The other hint is collapsed and its flag cleared, so a fade that was cut short
                // cannot leave that hint blocked.
                CostumToolTipBorderHeatMapRamp.Visibility = Visibility.Collapsed;
                CostumToolTipBorderHeatMapRamp.Tag = null;
            }
            else if (CostumToolTipBorderHeatMapRamp == hintBorder)
            {
                // The heatmap hint checks HeatmapScaleGrid here, not the HeatMapScaleRect that
                // drives the mouse-move handler.
                if (HeatmapScaleGrid.IsMouseOver)
                    hintBorder.Visibility = Visibility.Visible;
                else
                    hintBorder.Visibility = Visibility.Collapsed;

                CostumToolTipBorderDevice0.Visibility = Visibility.Collapsed;
                CostumToolTipBorderDevice0.Tag = null;
            }
        }


        /// <summary>
        /// Make border collapsed in blend out storyboard completed
        /// </summary>
        /// <param name="hintBorder"></param>
        private void ColorHintBlendOut_Completed(Storyboard storyboard, System.Windows.Controls.Border hintBorder)
        {
            // Collapsing and clearing the Tag here allows the next blend-in to start.
            hintBorder.Visibility = Visibility.Collapsed;
            hintBorder.Tag = null;
        }


        private void Target_PointerMouseExited(object sender, MouseEventArgs e)
        {
            // Leaving either element collapses its hint at once, without the fade-out, and
            // returns. Because of these returns, the reset of MouseOnDisplayElement below is
            // reached only for other senders.
            if( sender == BorderDevice0 )
            {
                CostumToolTipBorderDevice0.Visibility = Visibility.Collapsed;
                return;
            }
            else if( sender == HeatMapScaleRect )
            {
                CostumToolTipBorderHeatMapRamp.Visibility = Visibility.Collapsed;
                return;
            }

            MouseOnDisplayElement = MouseOverDisplayElement.None;
        }


        /// <summary>
        /// set the animation for the mouse information box
        /// </summary>
        private void InitializeColorHintAnimation()
        {
            // Heatmap Blend
            DoubleAnimation fadeInAnim = new DoubleAnimation();
            // Fade-in runs opacity from 0 to 1 in 200 ms, and fade-out from 1 to 0 in 100 ms. Both
            // target the hint border by name, so that border must have a Name.
            fadeInAnim.From = 0;
            fadeInAnim.To = 1;
            fadeInAnim.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Storyboard.SetTargetName(fadeInAnim, CostumToolTipBorderHeatMapRamp.Name);
            Storyboard.SetTargetProperty(fadeInAnim, new PropertyPath(System.Windows.UIElement.OpacityProperty));

            DoubleAnimation fadeOutAnim = new DoubleAnimation();
            fadeOutAnim.From = 1;
            fadeOutAnim.To = 0;
            fadeOutAnim.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTargetName(fadeOutAnim, CostumToolTipBorderHeatMapRamp.Name);
            Storyboard.SetTargetProperty(fadeOutAnim, new PropertyPath(System.Windows.UIElement.OpacityProperty));

            // Animations are appended to the existing storyboards, so this method must run only
            // once. A second call would add duplicate animations and duplicate Completed handlers.
            HeatMapColorHintBlendIn.Children.Add(fadeInAnim);
            HeatMapColorHintBlendOut.Children.Add(fadeOutAnim);

            // Device0 Blend
            DoubleAnimation fadeInAnimDevice0 = new DoubleAnimation();
            fadeInAnimDevice0.From = 0;
            fadeInAnimDevice0.To = 1;
            fadeInAnimDevice0.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Storyboard.SetTargetName(fadeInAnimDevice0, CostumToolTipBorderDevice0.Name);
            Storyboard.SetTargetProperty(fadeInAnimDevice0, new PropertyPath(System.Windows.UIElement.OpacityProperty));

            DoubleAnimation fadeOutAnimDevice0 = new DoubleAnimation();
            fadeOutAnimDevice0.From = 1;
            fadeOutAnimDevice0.To = 0;
            fadeOutAnimDevice0.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTargetName(fadeOutAnimDevice0, CostumToolTipBorderDevice0.Name);
            Storyboard.SetTargetProperty(fadeOutAnimDevice0, new PropertyPath(System.Windows.UIElement.OpacityProperty));

            Device0ColorHintBlendIn.Children.Add(fadeInAnimDevice0);
            Device0ColorHintBlendOut.Children.Add(fadeOutAnimDevice0);

            // Each Completed handler binds its storyboard to a fixed border, so the completion
            // logic knows which hint to update.
            Device0ColorHintBlendIn.Completed += (s, e) => { ColorHintBlendIn_Completed(Device0ColorHintBlendIn, CostumToolTipBorderDevice0); };
            Device0ColorHintBlendOut.Completed += (s, e) => { ColorHintBlendOut_Completed(Device0ColorHintBlendOut, CostumToolTipBorderDevice0); };

            HeatMapColorHintBlendIn.Completed += (s, e) => { ColorHintBlendIn_Completed(HeatMapColorHintBlendIn, CostumToolTipBorderHeatMapRamp); };
            HeatMapColorHintBlendOut.Completed += (s, e) => { ColorHintBlendOut_Completed(HeatMapColorHintBlendOut, CostumToolTipBorderHeatMapRamp); };
        }

        #endregion


        #region heat map scale visualization

        /// <summary>
        /// This event is called if the heat map scale image is Loaded or the size is changed.
        /// </summary>
        private void HeatMapRampImg_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Update property... must be triggered everytime the size is changed.
            HeatMapScaleRect_ActualWidth = e.NewSize.Width;

            // Width and height are truncated to whole pixels before the ramp bitmap is redrawn, so
            // 300.6 by 20.4 is drawn at 300 by 20.
            DrawColorScaleBitmapAndSetBuffer((uint)HeatMapScaleRect_ActualWidth, (uint)e.NewSize.Height);
        }


        #endregion


        #region ToggleButton

        /// <summary>
        /// If this button is tapped...
        /// </summary>
        private void DisplaySwitch_Tapped(object sender, RoutedEventArgs e)
        {
            // The exact-type check means only plain Button senders are handled, not subclasses.
            if (sender.GetType() != typeof(Button))
                return;

            Button senderButton = (Button)sender;

            RowDefinition graphRow = null;

            // Dirty as fuuuuuck, but how else to optimize the toggle button to expand the visualization graphs to the whole screen...
            if (senderButton.Tag != null && senderButton.Tag.GetType() == typeof(RowDefinition))
            {
                // The Tag row is optional. Without it, only the grid's second row is toggled.
                graphRow = (RowDefinition)senderButton.Tag;
            }

            if(senderButton.Parent == null)
                return;

            // Walks two levels up from the button to the item whose parent must be a two-row Grid.
            // Any other layout leaves the rows unchanged.
            var item = (FrameworkElement)((FrameworkElement)senderButton.Parent).Parent;
            if (item == null)
                return;

            if (item.Parent == null)
                return;

            // !!! Dirty hack, because the parent is told as narcissistic (self reference) !?
            if (item.Parent.GetType() != typeof(Grid))
                return;

            Grid gridView = (Grid)item.Parent;

            if (gridView.RowDefinitions.Count != 2)
                return;

            RowDefinition row0 = gridView.RowDefinitions[1];
            // Row 1 is collapsed when star-sized and restored otherwise. The row named by the
            // button's Tag (the box's own row in the info column) shrinks to Auto when collapsed,
            // or grows back to 10* when restored. The glyph switches between down and up arrows to match.
            if (row0.Height.IsStar)
            {
                ((Button)sender).Content = "\uE019";        //ArrowDown
                row0.Height = new GridLength(0);
                if (graphRow != null)
                {
                    graphRow.Height = GridLength.Auto;
                }
            }
            else
            {
                ((Button)sender).Content = "\uE018";        //ArrowUp
                row0.Height = new GridLength(1, GridUnitType.Star);
                if (graphRow != null)
                {
                    graphRow.Height = new GridLength(10, GridUnitType.Star);
                }
            }

            // The info-box heights are recomputed after each toggle, so the remaining boxes adapt
            // to the new row sizes.
            UpdateInfoBoxHeights();
        }

        #endregion

        #region Remarks 

        /// <summary>
        /// Gets or sets the remark object
        /// </summary>
        public MTObservableCollection<Talmevio.AppConstructionKit.AppControls.RemarkItem> RemarkList
        {
            get { return m_RemarkList; }
            set
            {
                m_RemarkList = value;

                NotifyPropertyChanged(nameof(RemarkList));
            }
        }


        /// <summary>
        /// Gets or sets the active ListViewItem
        /// </summary>
        public ListViewItem ActiveListViewItem
        {
            get { return m_ActiveListViewItem; }
            set
            {
                m_ActiveListViewItem = value;
                NotifyPropertyChanged(nameof(ActiveListViewItem));
            }
        }

        /// <summary>
        /// Get or sets the active remark item in data context of selected list view item
        /// </summary>
        public Talmevio.AppConstructionKit.AppControls.RemarkItem ActiveRemarkItem
        {
            get { return m_ActiveRemarkItem; }
            set
            {
                m_ActiveRemarkItem = value;
                NotifyPropertyChanged(nameof(ActiveRemarkItem));
            }
        }


        private void UndoRemarkChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until a remark text box has raised TextChanged and become the active
            // box.
            if (ActiveRemarkTextBox == null)
                return;

            // Routes Undo to the active text box's own undo stack, then returns focus so typing
            // can continue.
            System.Windows.Input.ApplicationCommands.Undo.Execute(null, ActiveRemarkTextBox);
            ActiveRemarkTextBox.Focus();
        }


        private void RedoRemarkChangeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveRemarkTextBox == null)
                return;

            // Redo follows the same routing as Undo, targeting the active box and restoring its
            // focus.
            System.Windows.Input.ApplicationCommands.Redo.Execute(null, ActiveRemarkTextBox);
            ActiveRemarkTextBox.Focus();
        }


        public bool IsUndoButtonEnabled
        {
            get
            {
                if (ActiveRemarkTextBox != null)
                {
                    // Recomputed only when RemarkTextBox_TextChanged raises the notice, so the
                    // button state follows the last edit.
                    return System.Windows.Input.ApplicationCommands.Undo.CanExecute(null, ActiveRemarkTextBox);
                }

                return false;
            }
        }


        public bool IsRedoButtonEnabled
        {
            get
            {
                if (ActiveRemarkTextBox != null)
                {
                    // Like the undo flag, this is refreshed only by the TextChanged notices.
                    return System.Windows.Input.ApplicationCommands.Redo.CanExecute(null, ActiveRemarkTextBox);
                }

                return false;
            }
        }

        public string MarkerCharacterLimitText
        {
            get
            {
                // Fills the localized template with the character limit and the line limit.
                return string.Format(Properties.SeatMatMeasurementPage.MarkerCharacterLimitText, MarkerCharacterLimit.ToString(), MarkeLineLimit.ToString());
            }
        }


        public int MarkerCharacterCounter
        {
            get
            {
                if (ActiveRemarkTextBox != null)
                {
                    // Remaining characters. With a limit of 200, 185 typed characters leave 15,
                    // and 210 typed characters give -10.
                    return MarkerCharacterLimit - ActiveRemarkTextBox.Text.Length;
                }

                return MarkerCharacterLimit;
            }
        }


        private void RemarkTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                // The sender becomes the active box, so the counter and the undo and redo state
                // follow whichever remark box was edited last. A sender that is not a TextBox
                // throws, and the exception is logged.
                this.ActiveRemarkTextBox = (TextBox)sender;

                // These notices make the bound counter and the undo and redo buttons re-read their
                // getters for the active box.
                NotifyPropertyChanged(nameof(MarkerCharacterCounter));
                NotifyPropertyChanged(nameof(IsUndoButtonEnabled));
                NotifyPropertyChanged(nameof(IsRedoButtonEnabled));
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException("RemarkTextBox_TextChanged(...) failed unexpected!", ex);
            }
        }

        #endregion

    }
}
