/*
 * Finishes a just-downloaded recording by saving it to the master-data folder and then loading it
 * into the record list. It also resets the page to an idle mode, pauses and continues the live and
 * play views, and shows hover information over the two sensor visualizations and the heatmap
 * scale. Mouse-move handlers write MousePos, whose setter raises change notifications for the
 * color brush and value text; those getters then read pixel buffers and visualizers for the point
 * under the pointer. Storyboards fade the tooltip borders in and out, and a non-null Tag marks a
 * running fade so no new one starts until a completed handler clears it.
 * SaveJustDownloadedCurrentRecord sets m_IsRecordStopping and LoadJustDownloadedCurrentRecord
 * clears it.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Serialization;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System.Windows.Forms;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;
using Color = System.Windows.Media.Color;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Cursors = System.Windows.Input.Cursors;
using MenuItem = System.Windows.Controls.MenuItem;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2U;
using ProgressBar = System.Windows.Controls.ProgressBar;
using TranslateTransform = System.Windows.Media.TranslateTransform;
using UserControl = System.Windows.Controls.UserControl;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Eigener Typ mit einem speziellen GUID und vererbung des AppPage-Basistypen
    /// </summary>
    public partial class Measurement : VisuPress.PlantaPress.PlantaPressPageBase, IVisuPressPage, Talmevio.AppConstructionKit.AppPage.ITranslation, Talmevio.AppConstructionKit.AppPage.ILoadFiles,
        VisuPressPlugins.ISupportDataVisualizationPlugin, VisuPressPlugins.ISupportDataVisualization2Plugin,
        VisuPressPlugins.ISupportGeneralStatisticDataPlugin, VisuPressPlugins.ISupportGeneralStatisticData2Plugin,
        VisuPressPlugins.ISupportPageMenuIntegrationPlugin, VisuPressPlugins.ISupportMasterDataOperationPlugin,
        VisuPressPlugins.ISupportRecordDataOperationPlugin, VisuPressPlugins.ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Shows a loading message, fills in a missing record description, rebuilds the record list
        /// and switches the record-data app bar button on. It returns false after an error dialog
        /// when list initialization fails or anything throws. HideWaitScreen runs in finally on
        /// every exit path, including the early returns.
        /// </summary>
        private async Task<bool> LoadJustDownloadedCurrentRecord()
        {
            // The benchmark is stopped in finally, so its timing also covers the failure and
            // exception paths.
            Benchmark LoadRecordData = new Benchmark("StartLoadRecordData");

            try
            {
                await ChangeWaitScreenMessage(GetPageStringResource("WaitScreenMsg_LoadingRecord"));

                // Resets the flag that SaveJustDownloadedCurrentRecord set; an empty or null
                // description is then replaced by the record's generated info string.
                m_IsRecordStopping = false;

                //-- Records besitzen noch keine Beschreibung --
                //-- Also "künstlich" generieren --
                if (CurrentDataRecord.RecordDescription == null || CurrentDataRecord.RecordDescription == "")
                    CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();

                // A false result aborts before the app bar button is touched, so the button is
                // toggled on only for a successfully initialized list.
                bool bRes = await InitRecordList(false);
                if (!bRes)
                {
                    await new ErrorMessageDialog(GetPageStringResource("InitRecordListFailedDialogText"),
                        GetPageStringResource("InitRecordListFailedDialogTitle")).ShowAsync();
                    HideWaitScreen();
                    return false;
                }

                await ToggleAppBarButton(RecordDataButton, Talmevio.AppConstructionKit.AppPage.AppPageBase.ToggleStatus.On);

                return bRes;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported with the play-view error texts, and the
                // method returns false instead of rethrowing.
                await Logger.LogExceptionAsync("Could not read record data!", ex);

                await new ErrorMessageDialog(GetPageStringResource("InitPlayViewFailedDialogText"),
                    GetPageStringResource("InitPlayViewFailedDialogTitle")).ShowAsync();
                HideWaitScreen();
                return false;
            }
            finally
            {
                LoadRecordData.Stop();
                HideWaitScreen();
            }
        }
        /// <summary>
        /// Returns Failed early when the multi-file check fails or when there is no current record
        /// or master data. Otherwise it harmonizes the framesets, restores live markers and derives
        /// the file name from the record's timestamp. The overwrite choice comes from the last
        /// download handle state in multi-file mode, or from a dialog when the file already exists.
        /// Canceled is returned only when the user cancels that dialog, and Successful only when a
        /// save reports true or the Skip state applies.
        /// </summary>
        private async Task<DownloadFinishedState> SaveJustDownloadedCurrentRecord()
        {
            // Default result, kept unless saveRes ends up true.
            DownloadFinishedState resState = DownloadFinishedState.Failed;
            bool saveRes = false;

            try
            {
                // In multi-file mode the save stops here when ArrayHelper.IfAll(StreamRecordEnded,
                // false) is true, before the flag or the wait screen changes.
                if (ThisPage.MultiFileRecordingAllowed && ArrayHelper.IfAll(StreamRecordEnded, false))
                {
                    return DownloadFinishedState.Failed;
                }

                if (CurrentDataRecord == null)
                    return DownloadFinishedState.Failed;

                // Once set here, the flag stays set on every later Failed return; in this code
                // only LoadJustDownloadedCurrentRecord clears it.
                m_IsRecordStopping = true;

                // Hiding first makes the saving message replace whatever wait screen is still
                // shown.
                HideWaitScreen();
                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_SavingRecord"));

                if (CurrentMasterData == null)
                    return DownloadFinishedState.Failed;

                //-- LiveFramesets harmonisieren --
                Benchmark calcHarmonized = new Benchmark("HarmonizeRecordData");
                // Harmonizing must succeed before any file name is chosen; on false the error is
                // logged and shown and nothing is written.
                bool bHarmonizeRes = CurrentDataRecord.CalculateComplementedRecordFramesets();
                calcHarmonized.Stop();

                if (!bHarmonizeRes)
                {
                    await Logger.LogErrorAsync("Das harmonisieren der Messdatenaufnahme ist fehlgeschlagen!");

                    await new ErrorMessageDialog(GetPageStringResource("HarmonizeRecordFailedDialogText"),
                        GetPageStringResource("HarmonizeRecordFailedDialogTitle")).ShowAsync();
                    HideWaitScreen();
                    return DownloadFinishedState.Failed;
                }

                // Runs only after harmonizing succeeded, and before the file name is built and the
                // record is saved.
                await RestoreLiveMarker();

                //-- Ermitteln des Dateinamen für den Messdatensatz --
                //-- im Record liegt der ursprügliche Timestamp mit den LocalTimeOffset-Informationen - ist diese vorhanden dann benutzen --
                string strRecordName;
                // OriginalTimeStamp is preferred, with TimeStamp as the fallback, and both go
                // through AsLocalTime before CreateRecordFilename. The same recording therefore
                // yields the same name, which is what lets the existence check and the overwrite
                // states apply.
                if (m_CurrentDataRecord.OriginalTimeStamp.HasValue)
                    strRecordName = RecordInfo.CreateRecordFilename(m_CurrentDataRecord.OriginalTimeStamp.Value.AsLocalTime());
                else
                    strRecordName = RecordInfo.CreateRecordFilename(m_CurrentDataRecord.TimeStamp.AsLocalTime());

                // fullPath is only used for the File.Exists check in the single-file branch; both
                // branches pass just the name or null to the save.
                string fullPath = Path.Combine(CurrentMasterData.DataFolderPath, strRecordName);
                // Overwriting is the default, used when no conflict is found, when the dialog
                // answers Yes or when no handle state matches.
                bool doOverwrite = true;

                // Without the user's request to open the file, multi-file mode takes the decision
                // from the last entry of DownloadingRecordsHandleStates instead of a dialog. An
                // empty list makes Last() throw InvalidOperationException, which the catch turns
                // into Failed.
                if (ThisPage.MultiFileRecordingAllowed && !UserChoiceOpenJustDownloadedFile)
                {
                    // If the last state is none of the three checked values, AutoDoing stays false
                    // and doOverwrite stays true, so the record is saved with overwrite.
                    var AutoDoing = false;
                    // Skip neither writes a file here nor overwrites, yet still reports success
                    // through saveRes = true.
                    if (DownloadingRecordsHandleStates.Last() == DownloadHandleState.Skip)
                    {
                        doOverwrite = false;
                        AutoDoing = true;
                    }
                    else if (DownloadingRecordsHandleStates.Last() == DownloadHandleState.SaveCopy)
                    {
                        // SaveCopy passes false for overwriting to SaveCurrentRecordDataAsync.
                        doOverwrite = false;
                        AutoDoing = false;
                    }
                    else if (DownloadingRecordsHandleStates.Last() == DownloadHandleState.Overwrite)
                    {
                        doOverwrite = true;
                        AutoDoing = false;
                    }

                    if (AutoDoing == false)
                    {
                        //-- Records besitzen noch keine Beschreibung --
                        //-- Also "künstlich" generieren --
                        if (CurrentDataRecord.RecordDescription == null || CurrentDataRecord.RecordDescription == "")
                            CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();

                        // Here the file name is passed explicitly and m_strCurrentLoadedRecordFile
                        // is left unchanged, unlike the single-file branch.
                        saveRes = await SaveCurrentRecordDataAsync(strRecordName, doOverwrite);
                    }
                    else
                    {
                        saveRes = true;
                    }
                }
                else
                {
                    //-- Record einfach speichern, ob mit overwrite oder nicht hängt davon ab ob es bereits eine Datei mit dem Namen gibt --
                    if (File.Exists(fullPath))
                    {
                        // The dialog defaults to Yes. Cancel leaves without saving, No clears
                        // doOverwrite, and Yes or any other answer keeps overwriting on.
                        var userAnswer = await new MessageDialog(GetPageStringResource("QuerySaveRecordOverwriteDialogText"),
                            GetPageStringResource("QuerySaveRecordOverwriteDialogTitle"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes).ShowAsync();

                        if (userAnswer == MessageBoxResult.Cancel)
                        {
                            HideWaitScreen();
                            return DownloadFinishedState.Canceled;
                        }

                        if (userAnswer == MessageBoxResult.No)
                            doOverwrite = false;
                        else if (userAnswer == MessageBoxResult.Yes)
                            doOverwrite = true;
                    }

                    // The name is stored before saving, while the call below passes null instead
                    // of the name.
                    m_strCurrentLoadedRecordFile = strRecordName;

                    //-- Records besitzen noch keine Beschreibung --
                    //-- Also "künstlich" generieren --
                    if (CurrentDataRecord.RecordDescription == null || CurrentDataRecord.RecordDescription == "")
                        CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();

                    saveRes = await SaveCurrentRecordDataAsync(null, doOverwrite);
                }

                // Maps saveRes to the result: true gives Successful and false gives Failed.
                resState = saveRes ? DownloadFinishedState.Successful : resState = DownloadFinishedState.Failed;
            }
            catch (Exception ex)
            {
                // An exception anywhere above, including in the dialogs or the save, is logged and
                // reported, and the method returns Failed; finally still hides the wait screen.
                await Logger.LogExceptionAsync("Das Speichern der Messdatenaufnahme ist fehlgeschlagen!", ex);

                await new ErrorMessageDialog(GetPageStringResource("SaveRecordFailedDialogText"),
                    GetPageStringResource("SaveRecordFailedDialogTitle")).ShowAsync();
                HideWaitScreen();
                return DownloadFinishedState.Failed;
            }
            finally
            {
                HideWaitScreen();
            }
            return resState;
        }
        /// <summary>
        /// Tears down the current record and play data, resets the visualization, and reinitializes
        /// the play view and command bar. It then disables the export, delete and close-record
        /// buttons, leaving only close-live-view enabled, and hides labels, the visualization page,
        /// the tools, the COP diagram and the status flags. Exceptions are only logged, and the
        /// result is true in every case.
        /// </summary>
        private async Task<bool> StartNoneMode()
        {
            try
            {
                // The old record and its play and sync data are freed first, so the views
                // reinitialized below start without them.
                await FreeCurrentRecordAndPlaySyncAndAnalyseData();

                //-- LiveView/PlayView ausblenden -
                await ResetCompleteVisualization(0);

                await InitializePlayView();

                await InitializeCommandBar();

                IsPlayControlVisible = false;
                ExportCsvDataButton_IsEnabled = false;
                ExportRecDataButton_IsEnabled = false;
                CmdDeleteRecordButton_IsEnabled = false;
                CmdCloseRecordButton_IsEnabled = false;
                CmdCloseLiveViewButton_IsEnabled = true;

                DeviceSetLabelText = "";
                DeviceSetLabel.Visibility = Visibility.Collapsed;
                VisualizationPage_Visibility = Visibility.Collapsed;
                IsVisualizationToolsVisible = false;

                ClearCopCtrlsMassPoints();
                BlendInCOPDiagram = false;

                HideCmdBarStatusFlags();
            }
            catch(Exception ex)
            {
                await Logger.LogExceptionAsync("StartNoneMode(...) failed unexpected!", ex);
            }

            return true;
        }
        /// <summary>
        /// PauseListeningData runs on a thread-pool thread, off the UI thread. As an async void
        /// method it cannot be awaited, so callers continue before the pause takes effect;
        /// Continue_LiveView resumes through StartDataReading.
        /// </summary>
        public async void Pause_LiveView()
        {
            await Task.Run(() =>
            {
                ConnectionManager.Measure.PauseListeningData();
            });
        }
        public void Continue_LiveView()
        {
            StartDataReading();
        }
        public void Pause_PlayView()
        {
            // While paused, the remark list is usable and the Direct2D idle refresh timer runs;
            // Continue_PlayView reverses both before restarting play sync.
            CurrentPlayMode = PlayMode.Pause;
            RemarkListView.IsEnabled = true;
            Direct2DCtrls_IdleRefreshTimer.Start();
            PauseDataPlaying();
        }
        public void Continue_PlayView()
        {
            // The remark list is disabled and the idle refresh timer stopped only while playback
            // runs.
            CurrentPlayMode = PlayMode.Play;
            RemarkListView.IsEnabled = false;
            Direct2DCtrls_IdleRefreshTimer.Stop();
            StartPlaySync();
        }
        /// <summary>
        /// Leaves the UI in the same state as a pause, with the remark list enabled and the idle
        /// timer running, then rewinds the player with ResetPlayerToStart(true).
        /// </summary>
        public async Task Stop_PlayView()
        {
            RemarkListView.IsEnabled = true;
            Direct2DCtrls_IdleRefreshTimer.Start();
            await ResetPlayerToStart(true);
        }
        /// <summary>
        /// The two visualization borders and the heatmap rectangle share one move handler and one
        /// leave handler, and those handlers branch on sender. Because += adds a delegate again on
        /// each call, calling this twice without unsubscribing makes each handler run twice per
        /// event.
        /// </summary>
        private void SubscribeTooltipsToImageEvents()
        {
            SubGridLeftDevice.Cursor = Cursors.Cross;
            SubGridRightDevice.Cursor = Cursors.Cross;
            HeatMapScale.Cursor = Cursors.Cross;
            MaxLimiterMarker.Cursor = Cursors.Hand;
            LeftBorder.MouseMove += Target_PointerMouseMovedAsync;
            LeftBorder.MouseLeave += Target_PointerMouseExited;
            RightBorder.MouseMove += Target_PointerMouseMovedAsync;
            RightBorder.MouseLeave += Target_PointerMouseExited;
            HeatMapScaleRect.MouseMove += Target_PointerMouseMovedAsync;
            HeatMapScaleRect.MouseLeave += Target_PointerMouseExited;
        }
        /// <summary>
        /// Removes the six handlers added by SubscribeTooltipsToImageEvents; each -= removes one
        /// subscription.
        /// </summary>
        private void UnsubscribeTooltipsToImageEvents()
        {
            Visualization.Cursor = Cursors.Arrow;
            MaxLimiterMarker.Cursor = Cursors.Hand;
            LeftBorder.MouseMove -= Target_PointerMouseMovedAsync;
            LeftBorder.MouseLeave -= Target_PointerMouseExited;
            RightBorder.MouseMove -= Target_PointerMouseMovedAsync;
            RightBorder.MouseLeave -= Target_PointerMouseExited;
            HeatMapScaleRect.MouseMove -= Target_PointerMouseMovedAsync;
            HeatMapScaleRect.MouseLeave -= Target_PointerMouseExited;
        }
        /// <summary>
        /// MousePos is a Direct2D Point2U through the alias, so its coordinates are unsigned. The
        /// setter also notifies the brush and text properties, because both getters compute from
        /// MousePos and bindings must re-read them on each move.
        /// </summary>
        public Point MousePos
        {
            get
            {
                return m_MousePos;
            }
            set
            {
                m_MousePos = value;
                NotifyPropertyChanged("MousePos");
                NotifyPropertyChanged("SensorValueDisplayColorBrush");
                NotifyPropertyChanged("SensorValueDisplayText");
            }
        }
        /// <summary>
        /// Berechnet den Sensorwert in der Einheit m_CurrentSensorUnitLabel an der jeweiligen Mausposition auf der Visualisierung
        /// </summary>
        /// <param name="sensorIdx">
        /// Index der Sensor-Visualisisierung. Da es je Sensorset 2 Sensoren gibt sind die entprechenden Indexwerte 0 und 1
        /// </param>
        /// <param name="sensorPos">
        /// Welcher Messplatz soll angeabreitet werden
        /// </param>
        public double SensorValueOnMousePoint(int sensorIdx, HorizontalPosition sensorPos)
        {
            // The lock serializes lookups on AsyncLockSensorValueOnMousePoint. The outer press
            // positions LeftMostPress and RightMostPress always yield 0.
            lock (AsyncLockSensorValueOnMousePoint)
            {
                if (sensorPos == HorizontalPosition.LeftMostPress || sensorPos == HorizontalPosition.RightMostPress)
                    return 0;

                // Visualizers are grouped per sensor connection: with 4 visualizations and 2
                // connections there are 2 per sensor, so sensorIdx 0 checks visualizers 0 and 1
                // and sensorIdx 1 checks 2 and 3. A SensorConnectionCount of 0 throws
                // DivideByZeroException from the integer division.
                int nrOfSensors = (int)CurrentDeviceSetInfo.SensorConnectionCount;
                int nrOfVisualizers = VizViewSingleton.VisualizationCount / nrOfSensors;

                var visIndexSensor0 = (sensorIdx * nrOfVisualizers);
                var visIndexSensor1 = (sensorIdx * nrOfVisualizers) + 1;

                // The visualizer whose SensorPositionId equals the requested position answers,
                // with the first of the pair checked first; a null record buffer for it skips to
                // the next check.
                if (VizViewSingleton.GetVisualizer(visIndexSensor0).SensorDataInfos.SensorPositionId == (int)sensorPos)
                {
                    if (SensorValueRecordBuffer[visIndexSensor0] != null)
                    {
                        // When not playing, the value is read back from the stored record buffer
                        // using m_MinNmScale and m_MaxNmScale. During playback, the visualizer's
                        // current pixel data is used with MINSCALE and MAXSCALE.
                        if (IsPlaying == false)
                        {
                            return VizViewSingleton.GetVisualizer(visIndexSensor0).ReturnSensorValueFromPixel(MousePos, SensorValueRecordBuffer[visIndexSensor0], m_MinNmScale, m_MaxNmScale);
                        }
                        else
                        {
                            return VizViewSingleton.GetVisualizer(visIndexSensor0).SensorValueOnPixel(MousePos, MINSCALE, MAXSCALE);
                        }
                    }
                }
                if (VizViewSingleton.GetVisualizer(visIndexSensor1).SensorDataInfos.SensorPositionId == (int)sensorPos)
                {
                    if (SensorValueRecordBuffer[visIndexSensor1] != null)
                    {
                        if (IsPlaying == false)
                        {
                            return VizViewSingleton.GetVisualizer(visIndexSensor1).ReturnSensorValueFromPixel(MousePos, SensorValueRecordBuffer[visIndexSensor1], m_MinNmScale, m_MaxNmScale);
                        }
                        else
                        {
                            return VizViewSingleton.GetVisualizer(visIndexSensor1).SensorValueOnPixel(MousePos, MINSCALE, MAXSCALE);
                        }
                    }
                }
            }

            // Reached when neither visualizer matches the position or its buffer is null.
            return 0;
        }
        /// <summary>
        /// Berechnet luft ScaleStartWert und MousePosition den entprechenden Wert an der y-Achsenposition der Fabscale MapScale
        /// </summary>
        public double HeatMapScaleSensorValueOnMousePoint
        {
            get
            {
                // The value grows linearly with the horizontal position only. For example, a range
                // of 200 between MINSCALE and MAXSCALE over a width of 100 gives 2 per pixel, so X
                // = 30 yields ScaleStartValue + 60. A null HeatMapScaleRect gives 0.
                if (HeatMapScaleRect != null && (MousePos.X < HeatMapScaleRect.ActualWidth && MousePos.Y < HeatMapScaleRect.ActualHeight || MousePos.X >= 0 || MousePos.Y >= 0))
                {
                    return ScaleStartValue + (MousePos.X * (System.Math.Abs(MAXSCALE - MINSCALE) / (uint)HeatMapScaleRect.ActualWidth));
                }
                return 0;
            } 
        }
        public MouseOverDisplayElement MouseOnDisplayElement
        {
            get
            {
                return m_MouseOnDisplayElement;
            }
            set
            {
                m_MouseOnDisplayElement = value;
                NotifyPropertyChanged("MouseOnDisplayElement");
            }
        }
        /// <summary>
        /// Sybol der Getesteten Farbe 
        /// dem meßöpunkt in der visu entsprechende farbe
        /// </summary>
        public SolidColorBrush SensorValueDisplayColorBrush
        {
            get
            {
                // The element under the mouse selects both the size reference and the pixel
                // buffer: left uses VisImageBuffer[0], right uses VisImageBuffer[1] and the
                // heatmap uses HeatMapRampBuffer. With no element or no buffer the brush is
                // transparent.
                byte[] displayBuffer = null;
                FrameworkElement bitmapSource = null;

                if (MouseOnDisplayElement == MouseOverDisplayElement.LeftVisualization)
                {
                    bitmapSource = LeftBorder;
                    displayBuffer = VisImageBuffer[0];
                }
                else if (MouseOnDisplayElement == MouseOverDisplayElement.RightVisualization)
                {
                    bitmapSource = RightBorder;
                    displayBuffer = VisImageBuffer[1];
                }
                else if (MouseOnDisplayElement == MouseOverDisplayElement.HeatmapScale)
                {
                    bitmapSource = HeatMapScaleRect;
                    displayBuffer = HeatMapRampBuffer;
                }

                if (bitmapSource != null && displayBuffer != null)
                {
                    // Positions outside the element's actual size give a transparent brush, which
                    // the move handler treats as "fade the tooltip out".
                    if (MousePos.X >= bitmapSource.ActualWidth || MousePos.Y >= bitmapSource.ActualHeight || MousePos.X < 0 || MousePos.Y < 0)
                        return new SolidColorBrush(Colors.Transparent);

                    // The element's ActualWidth is passed as the row width for the pixel lookup,
                    // so the buffer must match the element's displayed size.
                    var colorTest = ColorUtil.GetPixelColor(displayBuffer, (int) MousePos.X, (int) MousePos.Y, (uint) bitmapSource.ActualWidth);
                    // A fully transparent pixel stays transparent; any other pixel is returned
                    // with alpha forced to 255, so partly transparent colors show opaque.
                    if (colorTest.A != 0)
                    {

                        return new SolidColorBrush(Color.FromArgb(255, colorTest.R, colorTest.G, colorTest.B));
                    }
                }
                return new SolidColorBrush(Colors.Transparent);
            }
        }
        /// <summary> 
        /// Ermittelung des Sensorwerts über die Mausposition
        /// </summary>
        public string SensorValueDisplayText
        {
            get
            {
                // Both visualizations are resolved with sensorIdx 0, so left and right are looked
                // up among visualizers 0 and 1 by their position id. Negative results are clamped
                // to 0 and formatted with one decimal, so 12.345 gives "12.3" and -0.4 gives
                // "0.0". The current culture supplies the decimal separator.
                double result = 0.0;
                if (MouseOnDisplayElement == MouseOverDisplayElement.LeftVisualization)
                {
                    result = SensorValueOnMousePoint(0, HorizontalPosition.LeftSensor);
                }
                else if (MouseOnDisplayElement == MouseOverDisplayElement.RightVisualization)
                {
                    result = SensorValueOnMousePoint(0, HorizontalPosition.RightSensor);
                }
                else if (MouseOnDisplayElement == MouseOverDisplayElement.HeatmapScale)
                {
                    result = HeatMapScaleSensorValueOnMousePoint;
                }

                if (result < 0.0)
                {
                    result = 0;
                }

                return string.Format("{0:0.0}", result);
            }
        }
        /// <summary>
        /// Mouseevent, welches auf die einzelnen Visualisierungsbilder agiert
        /// </summary>
        private void Target_PointerMouseMovedAsync(object sender, MouseEventArgs e)
        {
            // Sets MouseOnDisplayElement from the sender and selects the matching tooltip border,
            // buffer, color rectangle and fade storyboards, collapsing the two other tooltip
            // borders. Unknown senders leave without change, and any exception is swallowed so a
            // hover error never reaches the UI.
            try
            {
                // nYOffset is added to X and nXOffset to Y. On a visualization, a pointer at (100,
                // 50) in GraphicVisualizationGrid places the tooltip at X = 120 and Y = 40.
                int nXOffset = -10, nYOffset = 20;
                Border CostumToolTipBorder;
                FrameworkElement relativeElement = null;
                System.Windows.Shapes.Rectangle selectedColorRect;
                UIElement translateElement = null;
                byte[] displayBuffer;
                Storyboard blendInAnim = null;
                Storyboard blendOutAnim = null;

                if (sender == LeftBorder)
                {
                    MouseOnDisplayElement = MouseOverDisplayElement.LeftVisualization;
                    translateElement = GraphicVisualizationGrid;
                    relativeElement = LeftBorder;
                    TextBlock CostumToolTip = CostumToolTipLeft;
                    CostumToolTipBorder = CostumToolTipBorderLeft;
                    CostumToolTipBorderRight.Visibility = Visibility.Collapsed;
                    CostumToolTipBorderHeatMapRamp.Visibility = Visibility.Collapsed;
                    displayBuffer = VisImageBuffer[0];
                    selectedColorRect = SelectedColorLeftDevice;
                    blendInAnim = LeftDeviceColorHintBlendIn;
                    blendOutAnim = LeftDeviceColorHintBlendOut;
                }
                else if (sender == RightBorder)
                {
                    MouseOnDisplayElement = MouseOverDisplayElement.RightVisualization;
                    translateElement = GraphicVisualizationGrid;
                    relativeElement = RightBorder;
                    TextBlock CostumToolTip = CostumToolTipRight;
                    CostumToolTipBorder = CostumToolTipBorderRight;
                    CostumToolTipBorderLeft.Visibility = Visibility.Collapsed;
                    CostumToolTipBorderHeatMapRamp.Visibility = Visibility.Collapsed;
                    displayBuffer = VisImageBuffer[1];
                    selectedColorRect = SelectedColorRightDevice;
                    blendInAnim = RightDeviceColorHintBlendIn;
                    blendOutAnim = RightDeviceColorHintBlendOut;
                }
                else if (sender == HeatMapScaleRect)
                {
                    MouseOnDisplayElement = MouseOverDisplayElement.HeatmapScale;
                    translateElement = HeatMapScaleRect;
                    relativeElement = HeatMapScaleRect;
                    TextBlock CostumToolTip = CostumToolTipHeatMapRamp;
                    CostumToolTipBorder = CostumToolTipBorderHeatMapRamp;
                    CostumToolTipBorderLeft.Visibility = Visibility.Collapsed;
                    CostumToolTipBorderRight.Visibility = Visibility.Collapsed;
                    displayBuffer = HeatMapRampBuffer;
                    selectedColorRect = SelectedColorRamp;
                    nXOffset = -20;
                    // For the heatmap the tooltip is shifted left by half its width and 20 up; a
                    // 60-wide tooltip at pointer X = 100 starts at X = 70, which centers it above
                    // the pointer.
                    nYOffset = -(int)(CostumToolTipBorder.ActualWidth / 2);
                    blendInAnim = HeatMapColorHintBlendIn;
                    blendOutAnim = HeatMapColorHintBlendOut;
                }
                else
                {
                    return;
                }

                // Missing buffers or elements end the handler before MousePos changes, so the
                // displayed value and color keep their previous state.
                if (relativeElement == null)
                {
                    return;
                }

                if (displayBuffer == null)
                {
                    return;
                }

                if (selectedColorRect == null)
                {
                    return;
                }

                // Tooltip placement uses coordinates in translateElement, the shared grid for both
                // visualizations, while pixel lookup below uses coordinates in the hovered element
                // itself.
                var mousePos = e.GetPosition(translateElement);
                var HintBlockTransX = System.Convert.ToInt32(mousePos.X) + nYOffset;
                var HintBlockTransY = System.Convert.ToInt32(mousePos.Y) + nXOffset;

                var mousePosRelativeElement = e.GetPosition(relativeElement);
                // The cast truncates to whole pixels; points past the right or bottom edge leave
                // the handler below.
                uint x = System.Convert.ToUInt32((uint)mousePosRelativeElement.X);
                uint y = System.Convert.ToUInt32((uint)mousePosRelativeElement.Y);

                if (x >= relativeElement.ActualWidth || y >= relativeElement.ActualHeight ||x < 0 || y < 0)
                {
                    return;
                }

                // Moves within the same pixel return early, so the brush, text and fades are not
                // recomputed; a changed pixel goes through the setter and raises its
                // notifications.
                if (MousePos.X != x || MousePos.Y != y)
                {
                    MousePos = new Point(x, y);
                }
                else
                {
                    return;
                }

                // The brush getter computes a new result on each read. A colored pixel moves the
                // tooltip and fades it in, and a transparent result fades it out while leaving the
                // tooltip at its last position.
                if (SensorValueDisplayColorBrush.Color.A != 0)
                {
                    CostumToolTipBorder.RenderTransform = new TranslateTransform { X = HintBlockTransX, Y = HintBlockTransY };

                    StartMouseInfoBlendIn(CostumToolTipBorder, blendInAnim);
                }
                else if (SensorValueDisplayColorBrush.Color.A == 0)
                {
                    StartMouseInfoBlendOut(CostumToolTipBorder, blendOutAnim);
                }
            }
            catch (Exception)
            {
                //-- Ignore -
            }
        }
        /// <summary>
        /// A null Tag means no fade is running. The border becomes Visible before the storyboard
        /// starts, and the "BlendingIn" Tag blocks further starts until ColorHintBlendIn_Completed
        /// clears it. Dispatcher.Invoke runs the block synchronously on the UI thread.
        /// </summary>
        private void StartMouseInfoBlendIn(Border mouseInfoBorder, Storyboard animStoryboard)
        {
            if (mouseInfoBorder.Tag == null)
            {
                if (mouseInfoBorder.Visibility != Visibility.Visible)
                {
                    Dispatcher.Invoke(() =>
                    {
                        mouseInfoBorder.Visibility = Visibility.Visible;
                        mouseInfoBorder.Tag = "BlendingIn";
                        animStoryboard.Begin(Visualization);
                    });
                }
            }
        }
        /// <summary>
        /// Skipped while a fade runs or the border is already collapsed, so a fade-out never
        /// interrupts a fade-in. The border stays visible here; ColorHintBlendOut_Completed
        /// collapses it and clears the Tag.
        /// </summary>
        private void StartMouseInfoBlendOut(Border mouseInfoBorder, Storyboard animStoryboard)
        {
            if (mouseInfoBorder.Tag == null)
            {
                if (mouseInfoBorder.Visibility != Visibility.Collapsed)
                {
                    Dispatcher.Invoke(() =>
                    {
                        mouseInfoBorder.Tag = "BlendingOut";
                        animStoryboard.Begin(Visualization);
                    });
                }
            }
        }
        /// <summary>
        /// Clears the Tag and keeps the tooltip visible only if the pointer is still over its
        /// source, which for the heatmap is HeatmapScaleGrid. The other two tooltips are collapsed
        /// and their Tags cleared, so at most one tooltip stays up.
        /// </summary>
        private void ColorHintBlendIn_Completed(Storyboard storyboard, Border hintBorder)
        {
            hintBorder.Tag = null;

            if (CostumToolTipBorderLeft == hintBorder)
            {
                if (LeftBorder.IsMouseOver)
                    hintBorder.Visibility = Visibility.Visible;
                else hintBorder.Visibility = Visibility.Collapsed;

                CostumToolTipBorderHeatMapRamp.Visibility = Visibility.Collapsed;
                CostumToolTipBorderHeatMapRamp.Tag = null;
                CostumToolTipBorderRight.Visibility = Visibility.Collapsed;
                CostumToolTipBorderRight.Tag = null;
            }
            else if (CostumToolTipBorderRight == hintBorder)
            {
                if (RightBorder.IsMouseOver)
                    hintBorder.Visibility = Visibility.Visible;
                else hintBorder.Visibility = Visibility.Collapsed;

                CostumToolTipBorderLeft.Visibility = Visibility.Collapsed;
                CostumToolTipBorderLeft.Tag = null;
                CostumToolTipBorderHeatMapRamp.Visibility = Visibility.Collapsed;
                CostumToolTipBorderHeatMapRamp.Tag = null;
            }
            else if (CostumToolTipBorderHeatMapRamp == hintBorder)
            {
                if (HeatmapScaleGrid.IsMouseOver)
                    hintBorder.Visibility = Visibility.Visible;
                else hintBorder.Visibility = Visibility.Collapsed;

                CostumToolTipBorderLeft.Visibility = Visibility.Collapsed;
                CostumToolTipBorderLeft.Tag = null;
                CostumToolTipBorderRight.Visibility = Visibility.Collapsed;
                CostumToolTipBorderRight.Tag = null;
            }
        }
        /// <summary>
        /// Collapsing and clearing the Tag here allows the next fade-in for this border to start.
        /// </summary>
        private void ColorHintBlendOut_Completed(Storyboard storyboard, Border hintBorder)
        {
            hintBorder.Visibility = Visibility.Collapsed;
            hintBorder.Tag = null;
        }
        /// <summary>
        /// Collapses the matching tooltip at once without touching its Tag, so a running fade still
        /// reaches its completed handler. The three subscribed senders return early, and only other
        /// senders reset MouseOnDisplayElement to None.
        /// </summary>
        private void Target_PointerMouseExited(object sender, MouseEventArgs e)
        {
            if (sender == LeftBorder)
            {
                CostumToolTipBorderLeft.Visibility = Visibility.Collapsed;
                return;
            }

            if (sender == RightBorder)
            {
                CostumToolTipBorderRight.Visibility = Visibility.Collapsed;
                return;
            }

            if (sender == HeatMapScaleRect)
            {
                CostumToolTipBorderHeatMapRamp.Visibility = Visibility.Collapsed;
                return;
            }

            MouseOnDisplayElement = MouseOverDisplayElement.None;
        }
    }
}
