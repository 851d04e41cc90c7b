/*
 * Switches the seat-mat measurement page between normal gait-profile playback and the statistic
 * analyse views (maximum, average, difference and centre-of-pressure). The views are driven by a
 * toolbar whose buttons share one toggle-state dictionary. A click pauses playback and goes to
 * AnalyseToolbarButtonPressed. That method snapshots or restores the current frame, mass-point
 * histories and live-COP state when the user leaves or returns to the gait profile.
 * DoAnalyseToolbarButtonPressed then restyles the toggles and dispatches by button name to the
 * analyse routine. ShowAnalyseFrame picks a precomputed per-stream frame array, and
 * RefreshVisualizationForAnalyse_Frames renders it into the visualization controls and image
 * buffers. InitializeAnalyseToolbarBarButtons must run first, because the handlers index the
 * toggle dictionary directly and throw for buttons it does not contain.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

using Cursors = System.Windows.Input.Cursors;
using System.Collections.Generic;
using Direct2D.Controls.PressureVisualization;
using System.Windows;
using System.Threading.Tasks;
using System.Linq;

using MeasuringComponents;

using VisuPress.Logging;

using Direct2D.Controls.Charts;

using Talmevio.AppConstructionKit.AppControls;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using MeasuringComponents.Pressure.MatrixSensor;
using Helpers.Extensions;
using VisuPressPlugins;
using Rect = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Rect;

namespace VisuPress.SeatMat
{
    public partial class Measurement : IVisuPressPage
    {

        /// <summary>
        /// Builds the toggle map from the toggle panel's children, with every button starting
        /// untoggled, and then selects the gait profile button so the page opens in normal playback
        /// view. The returned value is ChangeToggleStates' result, which is true once the
        /// dictionary exists.
        /// </summary>
        public async Task<bool> InitializeAnalyseToolbarBarButtons()
        {
            m_AnalyseToolBarButtons = new Dictionary<Button, bool>();

            UIElementCollection coll = this.CmdBarAnalyseTogglePanel.Children;
            int iCount = coll.Count;

            for (int i = 0; i < iCount; i++)
            {
                UIElement elt = coll[i];

                // The comparison is on the exact runtime type, so elements of a class derived from
                // Button are not registered and would later cause key lookups to throw.
                if (elt.GetType().Equals(typeof(Button)))
                {
                    Button btn = (Button)elt;
                    m_AnalyseToolBarButtons.Add(btn, false);
                }
            }

            return await ChangeToggleStates(AnalyseButton_GaitProfile);
        }

        /// <summary>
        /// Returns true when the map is missing or no button holds true, so a single toggled button
        /// makes it false.
        /// </summary>
        private bool IsNotToggled()
        {
            if (m_AnalyseToolBarButtons == null)
                return true;

            // Works on a copied list of the states and stops at the first true value it finds.
            List<bool> bList = m_AnalyseToolBarButtons.Values.ToList();
            int iCount = bList.Count;

            for (int i = 0; i < iCount; i++)
            {
                if (bList[i] == true)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Makes toggledButton the only button marked true. All other buttons are set to false with
        /// the up foreground and a transparent background, while the chosen one gets the pressed
        /// brushes. When the chosen button has a tooltip, the toolbar label and legend texts are
        /// updated to match it.
        /// </summary>
        private async Task<bool> ChangeToggleStates(Button toggledButton)
        {
            // Before InitializeAnalyseToolbarBarButtons has run, nothing is restyled and false is
            // returned.
            if (m_AnalyseToolBarButtons == null)
                return false;

            // Keys are copied into a list so the loop can write dictionary values through the
            // indexer without enumerating the dictionary itself.
            List<Button> buttonList = m_AnalyseToolBarButtons.Keys.ToList();
            List<bool> btnStateList = m_AnalyseToolBarButtons.Values.ToList();

            // The work runs on the application dispatcher at Render priority. Awaiting it means
            // the new toggle visuals are applied before this method returns.
            await Helpers.CurrentAppDispatcher.InvokeAsync(() =>
            {
                int iCount = buttonList.Count;

                for (int i = 0; i < iCount; i++)
                {
                    if (!buttonList[i].Equals(toggledButton))
                    {
                        m_AnalyseToolBarButtons[buttonList[i]] = false;
                        buttonList[i].Foreground = (SolidColorBrush)FindResource("CmdBarBtnUpForeground");
                        buttonList[i].Background = new SolidColorBrush(Colors.Transparent);

                    }
                    else
                    {
                        ToolTip buttonToolTip = (ToolTip)ToolTipService.GetToolTip(buttonList[i]);
                        // The label text is read from the second child of the Grid that forms the
                        // button content. Any other content layout makes these casts throw. The
                        // branches below compare this visible text, not the button Name, against
                        // localized resources.
                        string sButtonName = ((TextBlock)((Grid)buttonList[i].Content).Children[1]).Text;

                        if (buttonToolTip != null)
                        {
                            // The left-line legend is reset from its resource on every selection,
                            // so the marker suffix appended for the maximum view does not
                            // accumulate over repeated clicks.
                            LegendDevice0LeftLine.Text = GetPageStringResource("LegendDevice0LeftLine_Text");
                            LegendDevice0LineLabels.Visibility = Visibility.Visible;

                            if (sButtonName == GetPageStringResource("AnalyseButton_GaitProfile_Content"))
                            {
                                AnalyseToolBarLabel.Text = String.Format(GetPageStringResource("ToolBarLabelText_GaitProfileSelected"), sButtonName);
                                LegendText.Text = GetPageStringResource("LegendText_GaitProfileSelected");
                            }
                            else
                            {
                                // Every view other than the gait profile shares one label format,
                                // with the button text inserted as the format argument.
                                AnalyseToolBarLabel.Text = String.Format(GetPageStringResource("ToolBarLabelText_AnalyseFunctionSelected"), sButtonName);

                                // Only the maximum, average and COP labels set a legend text here.
                                // For any other label, LegendText keeps whatever it held before.
                                if (sButtonName == GetPageStringResource("AnalyseButton_MaxPressureFrame_Content"))
                                {
                                    LegendText.Text = GetPageStringResource("LegendText_MaxSelected");
                                    LegendDevice0LeftLine.Text += " "+ GetPageStringResource("LegendLeftRightLine_TextMarkerAdditional");
                                }
                                else if (sButtonName == GetPageStringResource("AnalyseButton_AvgPressureComputed_Content"))
                                {
                                    LegendText.Text = GetPageStringResource("LegendText_AvgSelected");
                                }
                                else if (sButtonName == GetPageStringResource("AnalyseButton_COPDiagram_Content"))
                                {
                                    LegendText.Text = GetPageStringResource("LegendText_CopSelected");
                                }
                            }
                        }

                        // The toggled state and pressed styling are applied even when the button
                        // has no tooltip; only the label and legend updates depend on it.
                        m_AnalyseToolBarButtons[buttonList[i]] = true;
                        buttonList[i].Foreground = (SolidColorBrush)FindResource("CmdBarBtnDownForeground");
                        buttonList[i].Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
            return true;
        }

        /// <summary>
        /// While playback is running, it is paused and given 500 ms before the analyse switch
        /// starts, so the switch does not overlap a frame still being played.
        /// </summary>
        private async void AnalyseToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsPlaying)
            {
                Pause_PlayView();
                await Task.Delay(500);
            }

            await this.AnalyseToolbarButtonPressed((Button)sender);
        }

        private void AnalyseToolbarButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((Button)sender).Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
        }

        /// <summary>
        /// Restores the background according to the toggle state, so a pressed button keeps its
        /// pressed look after hover. The sender must be a registered button, or the indexer throws.
        /// </summary>
        private void AnalyseToolbarButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (m_AnalyseToolBarButtons[(Button)sender] == true)
                ((Button)sender).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
            else
                ((Button)sender).Background = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Prepares the view switch before handing over to DoAnalyseToolbarButtonPressed.
        /// Re-pressing the already toggled button is ignored unless StartingPlayMode is set. Both
        /// pressedButton and the gait profile button must be keys in the toggle map.
        /// </summary>
        private async Task<bool> AnalyseToolbarButtonPressed(Button pressedButton)
        {
            if(pressedButton == null)
                return false;

            if (m_AnalyseToolBarButtons[pressedButton] == true && this.StartingPlayMode == false)
                return false;

            String sPressedButtonText = pressedButton.Name;
            // The stream count is the divisor at the next step, so a record with zero sensor
            // connections would throw there.
            int nStreamCount = (int)this.CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;

            #region calculcate analyse frames

            // Leaving the gait profile for another view snapshots the frame that is currently
            // shown, as raw and tared analyse frames per stream. Entries for streams without
            // defined sensor data stay null.
            if (m_AnalyseToolBarButtons[AnalyseButton_GaitProfile] == true && (pressedButton.Equals(AnalyseButton_GaitProfile) == false))
            {
                // Integer division of visualizations by streams; for example, 4 visualizations
                // over 2 streams gives 2 per sensor.
                int nVisPerSensor = VizViewSingleton.VisualizationCount / nStreamCount;

                m_Analyse_CurrentlySelectedFrameRaw = new MatrixSensorsAnalyseFrame[nStreamCount];
                m_Analyse_CurrentlySelectedFrameTared = new MatrixSensorsAnalyseFrame[nStreamCount];

                float[][] aSensorStreamFrameRaw = Helpers.ArrayHelper.CreateAndInitArray<float[]>(nStreamCount);
                float[][] aSensorStreamFrameTared = Helpers.ArrayHelper.CreateAndInitArray<float[]>(nStreamCount);

                for (int iStreamIndex = 0; iStreamIndex < nStreamCount; iStreamIndex++)
                {
                    if (this.CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(iStreamIndex))
                    {
                        // The page's frame index is first turned into this stream's time key, and
                        // that key selects the frame, so each stream is read at its own matching
                        // time.
                        float[] aSensorFrameRaw = this.CurrentDataRecord.GetFrame(iStreamIndex, this.CurrentDataRecord.GetTimeKeyByFrameIndex(iStreamIndex, this.CurrentFrame));

                        // Negative readings are removed before taring, so both the raw and the
                        // tared views start from the same filtered values.
                        aSensorStreamFrameRaw[iStreamIndex] = Helpers.ArrayHelper.FilterNegativeValues<float>(aSensorFrameRaw);

                        // The stream's tara thresholds are filtered the same way and loaded into a
                        // temporary parameter object sized to their count. Taring runs on that
                        // object rather than on the record's own parameters.
                        float[] aThresholdValues = Helpers.ArrayHelper.FilterNegativeValues(this.CurrentDataRecord.SensorThresholdParameters[iStreamIndex].TaraThresholds);

                        SensorThresholdParameters taraSensorTmp =
                                new SensorThresholdParameters((UInt32)aThresholdValues.Length);

                        taraSensorTmp.SetTaraThresholds(aThresholdValues);
                        aSensorStreamFrameTared[iStreamIndex] = taraSensorTmp.TaraSensorValues(aSensorStreamFrameRaw[iStreamIndex]);

                        // this will create tared Sensor value data sets

                        float[][] cur1SensorAreasMatrixValuesBufferRaw = Helpers.ArrayHelper.CreateAndInitArray<float[]>(nVisPerSensor);
                        float[][] cur1SensorAreasMatrixValuesBufferTared = Helpers.ArrayHelper.CreateAndInitArray<float[]>(nVisPerSensor);


                        // Only visualization slot 0 of each stream is filled; the other slots of
                        // the per-sensor buffers remain as CreateAndInitArray left them.
                        int nCurVisPerSensorIndex = 0;
                        int nHorizontalSize = (int)this.VizViewSingleton.GetVisualizer(iStreamIndex).VisualizationCellCount;

                        cur1SensorAreasMatrixValuesBufferRaw[nCurVisPerSensorIndex] = new float[nHorizontalSize];
                        cur1SensorAreasMatrixValuesBufferTared[nCurVisPerSensorIndex] = new float[nHorizontalSize];

                        // GetVisSpecificValuesFromSensorValues maps the whole stream frame onto
                        // the cell set of this stream's visualization.
                        cur1SensorAreasMatrixValuesBufferRaw[nCurVisPerSensorIndex] = this.GetVisSpecificValuesFromSensorValues(iStreamIndex, nCurVisPerSensorIndex, aSensorStreamFrameRaw[iStreamIndex]);
                        cur1SensorAreasMatrixValuesBufferTared[nCurVisPerSensorIndex] = this.GetVisSpecificValuesFromSensorValues(iStreamIndex, nCurVisPerSensorIndex, aSensorStreamFrameTared[iStreamIndex]);

                        // Both analyse frames carry the record's Nm scale range, so their images
                        // are coloured on the same scale as the recording.
                        m_Analyse_CurrentlySelectedFrameRaw[iStreamIndex] =
                            new MatrixSensorsAnalyseFrame(cur1SensorAreasMatrixValuesBufferRaw, this.CurrentDataRecord.MinNmScale, this.CurrentDataRecord.MaxNmScale);

                        m_Analyse_CurrentlySelectedFrameTared[iStreamIndex] =
                            new MatrixSensorsAnalyseFrame(cur1SensorAreasMatrixValuesBufferTared, this.CurrentDataRecord.MinNmScale, this.CurrentDataRecord.MaxNmScale);
                    }
                }
            }
            else if ((m_AnalyseToolBarButtons[AnalyseButton_GaitProfile] == false) && (pressedButton.Equals(AnalyseButton_GaitProfile)))
            {
                // Returning to the gait profile from another view replaces the snapshots with
                // empty arrays of one null entry per stream.
                m_Analyse_CurrentlySelectedFrameRaw = new MatrixSensorsAnalyseFrame[nStreamCount];
                m_Analyse_CurrentlySelectedFrameTared = new MatrixSensorsAnalyseFrame[nStreamCount];
            }

            #endregion

            // On leaving the gait profile, each control's mass-point trail is moved into
            // MassPointsOnVisCache and cleared, and drawn with small points.
            if ((m_AnalyseToolBarButtons[AnalyseButton_GaitProfile] == true) && (pressedButton.Equals(AnalyseButton_GaitProfile) == false))
            {
                if (VisCtrls != null)
                {
                    for (int i = 0; i < VisCtrls.Length; i++)
                    {
                        if (VisCtrls[i] != null)
                        {
                            MassPointsOnVisCache[i] = VisCtrls[i].MasspointHistory.ToArray();
                            VisCtrls[i].MasspointHistory.Clear();
                            VisCtrls[i].VisualizeHistoricProgress = true;
                            VisCtrls[i].MasspointRadius = 2;
                        }
                    }
                }

                // The live-COP state is remembered before it is hidden. The COP diagram is blended
                // in only if live COP had been showing.
                LiveCopWasActive = ShowLiveCop;

                SaveLiveCopCache();

                ShowLiveCop = false;
                BlendInCOPDiagram = LiveCopWasActive;

                ToggleLiveCopButton();

                LiveCopButtonIsEnabled = true;
            }

            // On returning to the gait profile, the cached trails are put back with large points
            // and the live-COP cache and visibility are restored. This mirrors the leaving path
            // above, which must have filled the cache first.
            if (pressedButton.Equals(AnalyseButton_GaitProfile))
            {
                if (VisCtrls != null)
                {
                    for (int i = 0; i < VisCtrls.Length; i++)
                    {
                        if (VisCtrls[i] != null)
                        {
                            VisCtrls[i].MasspointHistory.Clear();
                            VisCtrls[i].MasspointHistory.AddRange(MassPointsOnVisCache[i]);
                            VisCtrls[i].VisualizeHistoricProgress = true;
                            VisCtrls[i].MasspointRadius = 8;
                        }
                    }
                }

                BlendInCOPDiagram = false;

                RestoreLiveCopCache();

                ShowLiveCop = LiveCopWasActive;

                ToggleLiveCopButton();

                LiveCopButtonIsEnabled = true;
            }

            return await DoAnalyseToolbarButtonPressed(pressedButton);
        }

        /// <summary>
        /// The toggle visuals are updated first, and then the button Name selects the analyse
        /// routine. The four analysis views lock the playback controls, while the gait profile and
        /// any unknown name fall through to the normal view with playback re-enabled.
        /// </summary>
        private async Task<bool> DoAnalyseToolbarButtonPressed(Button pressedButton)
        {
            if (pressedButton == null)
                return false;

            string sPressedButtonText = pressedButton.Name;
            bool bSuccess = false;

            // This result is overwritten by each switch branch, so only the analyse routine's
            // outcome decides whether the error dialog appears.
            bSuccess = await ChangeToggleStates(pressedButton);

            switch (sPressedButtonText)
            {
                case "AnalyseButton_MaxPressureFrame":

                    DisablePlayControl();
                    IsPlayControlVisible = true;

                    bSuccess = await AnalyseMaxPressureFrame();

                    CurrentShownVisualization = StatisticFrameType.MAXPRESSUREIMAGE;

                    if (pressedButton.Tag != null)
                        pressedButton.Tag = null;

                    break;

                case "AnalyseButton_AvgPressureComputed":

                    DisablePlayControl();
                    IsPlayControlVisible = true;

                    bSuccess = await AnalyseAvgPressureComputed();

                    CurrentShownVisualization = StatisticFrameType.AVGPRESSUREIMAGE;

                    if (pressedButton.Tag != null)
                        pressedButton.Tag = null;

                    break;

                case "AnalyseButton_DiffPressureComputed":

                    DisablePlayControl();
                    IsPlayControlVisible = true;

                    bSuccess = await AnalyseDiffPressureComputed();

                    CurrentShownVisualization = StatisticFrameType.DIFFPRESSUREIMAGE;

                    break;

                case "AnalyseButton_COPDiagram":

                    DisablePlayControl();
                    IsPlayControlVisible = true;

                    bSuccess = await AnalyseCopDiagramComputed();

                    // The COP view sets no statistic frame type, unlike the three pressure-image
                    // views.
                    CurrentShownVisualization = StatisticFrameType.NONE;
                    
                    break;

                case "AnalyseButton_GaitProfile":
                default:

                    EnablePlayControl();
                    IsPlayControlVisible = true;

                    bSuccess = await AnalyseNormalView();

                    CurrentShownVisualization = StatisticFrameType.SELECTED;

                    if (pressedButton.Tag != null)
                        pressedButton.Tag = null;

                    break;
            }

            IsNotToggled();

            // A failed analysis shows a localized error dialog and waits for it to close before
            // reporting false.
            if (!bSuccess)
            {
                await new ErrorMessageDialog(GetPageStringResource("AnalyseFailedDialogText"), GetPageStringResource("AnalyseFailedDialogTitle")).ShowAsync();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Re-renders the active pressure view after the colour mapping changes. ShowTara picks
        /// tared or raw data. Only the maximum view uses the marker image type and rebuilds its
        /// chart markers. The COP and gait profile views are not touched here. The maximum, average
        /// and difference buttons must all be registered, or the indexer throws.
        /// </summary>
        private void RefreshAnalyseVisualisationforNewColorMapping()
        {
            if (m_AnalyseToolBarButtons == null)
                return;
            if (m_AnalyseToolBarButtons.Count == 0)
                return;

            if (m_AnalyseToolBarButtons[AnalyseButton_MaxPressureFrame] == true)
            {
                if (this.ShowTara)
                {
                    if (m_Analyse_MaxPressureFrameTared != null)
                    {
                        RefreshVisualizationForAnalyse_Frames(ref m_Analyse_MaxPressureFrameTared, VisuPressPlugins.VisualizationImageType.MAXIMAGE);
                    }
                }
                else
                {
                    if (m_Analyse_MaxPressureFrameRaw != null)
                    {
                        RefreshVisualizationForAnalyse_Frames(ref m_Analyse_MaxPressureFrameRaw, VisuPressPlugins.VisualizationImageType.MAXIMAGE);
                    }
                }

                ShowMaxMarker();

            }else if (m_AnalyseToolBarButtons[AnalyseButton_AvgPressureComputed] == true)
            {
                if (this.ShowTara)
                {
                    if (m_Analyse_AvgPressureFrameTared != null)
                    {
                        RefreshVisualizationForAnalyse_Frames(ref m_Analyse_AvgPressureFrameTared);                     
                    }
                }
                else
                {
                    if (m_Analyse_AvgPressureFrameRaw != null)
                    {
                        RefreshVisualizationForAnalyse_Frames(ref m_Analyse_AvgPressureFrameRaw);                       
                    }
                }
            }else if (m_AnalyseToolBarButtons[AnalyseButton_DiffPressureComputed] == true)
            {
                if (this.ShowTara)
                {
                    if (m_Analyse_DiffPressureFrameTared != null)
                    {
                        RefreshVisualizationForAnalyse_Frames(ref m_Analyse_DiffPressureFrameTared);                     
                    }
                }
                else
                {
                    if (m_Analyse_DiffPressureFrameRaw != null)
                    {
                        RefreshVisualizationForAnalyse_Frames(ref m_Analyse_DiffPressureFrameRaw);                       
                    }
                }
            }
        }

        /// <summary>
        /// Locks out marker setting, cutting and chart navigation for the analysis views. The play
        /// button is Hidden, so it keeps its layout space, whereas the gait canvas and frame
        /// position are Collapsed and give theirs up.
        /// </summary>
        private void DisablePlayControl()
        {
            this.SetAnalyseMarkerButton.IsEnabled = false;

            this.CmdBarCuttingPanel.IsEnabled = false;
            this.ChartPreviewCanvas.IsEnabled = false;
            this.GaitProfileCanvas.IsEnabled = false;

            this.MouseReceiverRectangle.Cursor = Cursors.Arrow;
            this.ChartPreviewCanvas.Cursor = Cursors.Arrow;
            
            this.GaitProfileCanvas.Visibility = Visibility.Collapsed;
            this.FramePosition.Visibility = Visibility.Collapsed;

            this.PlayPauseButton.Visibility = Visibility.Hidden;
            this.PlayPauseButton.IsEnabled = false;
        }

        /// <summary>
        /// Exact reverse of DisablePlayControl, restoring the hand cursors and making every
        /// playback element visible again.
        /// </summary>
        private void EnablePlayControl()
        {
            this.SetAnalyseMarkerButton.IsEnabled = true;

            this.CmdBarCuttingPanel.IsEnabled = true;
            this.ChartPreviewCanvas.IsEnabled = true;
            this.GaitProfileCanvas.IsEnabled = true;

            this.MouseReceiverRectangle.Cursor = Cursors.Hand;
            this.ChartPreviewCanvas.Cursor = Cursors.Hand;

            this.GaitProfileCanvas.Visibility = Visibility.Visible;
            this.FramePosition.Visibility = Visibility.Visible;

            this.PlayPauseButton.Visibility = Visibility.Visible;
            this.PlayPauseButton.IsEnabled = true;
        }

        /// <summary>
        /// Renders only visualization slot 0 of each stream with defined data. The frame array
        /// needs an entry at every such stream index; null entries are skipped by the single-frame
        /// method.
        /// </summary>
        private void RefreshVisualizationForAnalyse_Frames(ref MatrixSensorsAnalyseFrame[] analyseFrame, VisuPressPlugins.VisualizationImageType imageType = VisuPressPlugins.VisualizationImageType.SENSORVALUEIMAGE)
        {
            if (this.CurrentDataRecord == null)
                return;

            int nStreamCount = (int)this.CurrentDeviceSetInfo.SensorConnectionCount;
            int nVisPerSensor = this.VizViewSingleton.VisualizationCount / nStreamCount;

            int nCurVisPerSensorIndex = 0;

            for (int iSensorStreamIndex = 0; iSensorStreamIndex < this.CurrentDeviceSetInfo.SensorConnectionCount; iSensorStreamIndex++)
            {
                if (this.CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(iSensorStreamIndex))
                {
                    this.RefreshVisualizationForAnalyse_Frame(iSensorStreamIndex, nCurVisPerSensorIndex, ref analyseFrame[iSensorStreamIndex], imageType);
                }
            }
        }

        /// <summary>
        /// Pushes one stream's analyse frame into its visualization control and updates the image
        /// and value buffers at the same index. It returns silently when any guard fails: no
        /// record, undefined stream, null frame, an index out of range, or missing mass-point or
        /// value data.
        /// </summary>
        private void RefreshVisualizationForAnalyse_Frame(int nStreamIdx, int streamVisIndex, ref MatrixSensorsAnalyseFrame analyseFrame, VisuPressPlugins.VisualizationImageType imageType = VisuPressPlugins.VisualizationImageType.SENSORVALUEIMAGE)
        {
            if (this.CurrentDataRecord == null)
                return;

            if (!this.CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(nStreamIdx))
                return;

            if (analyseFrame == null)
                return;

            int devicesCount = (int)this.CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
            int visPerSensorCount = this.VizViewSingleton.VisualizationCount / devicesCount;

            // Flattens stream and slot into a global visualization index; for example, 4
            // visualizations over 2 streams give 2 per sensor, so stream 1 slot 0 maps to 2.
            int iVisIndex = nStreamIdx * visPerSensorCount + streamVisIndex;

            if (nStreamIdx < 0 || nStreamIdx >= this.m_arrAnalyseSensorMassPointsRaw.Length)
                return;

            if (streamVisIndex < 0 || streamVisIndex >= this.m_arrAnalyseSensorMassPointsRaw[nStreamIdx].Length || streamVisIndex >= analyseFrame.SensorValues.Length)
                return;

            if (this.m_arrAnalyseSensorMassPointsRaw == null || this.m_arrAnalyseSensorMassPointsRaw[nStreamIdx] == null || this.m_arrAnalyseSensorMassPointsRaw[nStreamIdx][streamVisIndex] == null)
                return;

            if (analyseFrame == null || analyseFrame.SensorValues[streamVisIndex] == null)
                return;

            // The lock keeps concurrent refreshes from interleaving the history reset, the image
            // display and the buffer writes for a control.
            lock (this.AsyncLockRefreshVisForAnalyse)
            {

                if (GetPositionSpecific_VisCtrl(iVisIndex, out D2DVisualizationCtrlSensor curVisCtrl))
                {
                    // The mass-point trail shown depends on ShowTara, so it matches the raw or
                    // tared image drawn below.
                    if (this.ShowTara == true)
                    {
                        curVisCtrl.MasspointHistory.Clear();
                        curVisCtrl.MasspointHistory.AddRange(this.m_arrAnalyseSensorMassPointsTared[nStreamIdx][streamVisIndex]);
                    }
                    else
                    {
                        curVisCtrl.MasspointHistory.Clear();
                        curVisCtrl.MasspointHistory.AddRange(this.m_arrAnalyseSensorMassPointsRaw[nStreamIdx][streamVisIndex]);
                    }

                    BitmapSource displayImageSource = null;

                    // With one visualization per sensor the image buffer is chosen by stream,
                    // otherwise by slot; for example, 2 streams over 2 visualizations give buffer
                    // 1 for stream 1, while 4 visualizations give buffer 0 for stream 1 slot 0.
                    int iBufferIndex = streamVisIndex;
                    if (visPerSensorCount == 1)
                        iBufferIndex = nStreamIdx;

                    // The maximum view draws its image with a black marker point at the maximum
                    // pressure; the other views draw the plain sensor image. Both use the page's
                    // MINSCALE to MAXSCALE range.
                    if (imageType == VisuPressPlugins.VisualizationImageType.MAXIMAGE)
                        displayImageSource = analyseFrame.GetSensorBitmapImageWithMaxPressureMarkerPoint(streamVisIndex, iBufferIndex, ref this.VizViewSingleton, 15, 3, Colors.Black, MINSCALE, MAXSCALE, ZoneDraw.NormalViz);
                    else
                        displayImageSource = analyseFrame.GetSensorBitmapImage(streamVisIndex, iBufferIndex, ref this.VizViewSingleton, MINSCALE, MAXSCALE, ZoneDraw.NormalViz);

                    curVisCtrl.ShowImage(displayImageSource);

                    // The image buffer gets a borders-only rendering of the same values, separate
                    // from the full image shown in the control.
                    this.VisImageBuffer[iVisIndex] = this.VizViewSingleton.GetVisualizer(nStreamIdx).ReturnImageArrayFromSensorValues(analyseFrame.SensorValues[streamVisIndex], MINSCALE, MAXSCALE, ZoneDraw.OnlyBorders);


                    // The values are cloned into the record buffer, so later changes to the
                    // analyse frame's array do not alter what the buffer holds.
                    SensorValueRecordBuffer[iVisIndex] = (float[])analyseFrame.SensorValues[streamVisIndex].Clone();
                }
            }
        }

        /// <summary>
        /// Creates two MAX markers per stream with defined data, one for the gait profile chart and
        /// one for the preview chart. Each sits at the frame index of that stream's maximum
        /// pressure, tared or raw according to ShowTara. Entries are stored under a per-stream key,
        /// replacing any earlier marker for the same stream, and the charts are then updated. Any
        /// exception is logged and not rethrown.
        /// </summary>
        private void ShowMaxMarker()
        {
            if (this.CurrentDeviceSetInfo == null)
                return;

            if (this.VizViewSingleton == null)
                return;

            try
            {
                int devicesCount = (int)this.CurrentDeviceSetInfo.SensorConnectionCount;
                int[] visIndicesMaxWithValues = new int[this.VizViewSingleton.VisualizationCount];
                string[] sSensorDescriptions = new string[this.VizViewSingleton.VisualizationCount];

                // This fixed index selects the first entry of each stream's max-frame index table.
                int n3NESWIndex = 0;

                for (int i = 0; i < devicesCount; i++)
                {
                    if (this.CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        HorizontalPosition hp = this.CurrentDeviceSetInfo.GetHorizontalPosition(i);
                        // Colour resource keys are built from the stream's horizontal position.
                        // FindResource throws when such a key is missing, and that ends up in the
                        // catch below.
                        string sResSensorName = "ChartPreviewCtrl.Window" + hp.Stringified() + "DataColor";
                        string sResGaitName = "GaitProfileChart." + hp.Stringified() + "DataColor";
                        // The reference combines the stream index with the localized position
                        // text. For stream 1, if that text were "Right", this gives "1-Right" and
                        // the dictionary key "MaxSensor1-Right".
                        string sSensorReference = String.Format("{0}-{1}", i, GetPageStringResource(hp.Stringified()));
                        string sDictMarkerKey = "MaxSensor" + sSensorReference;
                        
                        int nIndexForMaxPressureSensor = m_FrameIndexWithMaxPressureSensorRaw[i][n3NESWIndex];

                        if (ShowTara == true)
                            nIndexForMaxPressureSensor = m_FrameIndexWithMaxPressureSensorTared[i][n3NESWIndex];

                        MarkerPoint myMarkerPoint = new MarkerPoint()
                        {
                            DoRender = true,
                            Label = "MAX",
                            ToolTip = String.Format("Sensor {0}: {1}", sSensorReference, GetPageStringResource("MaxMarkerToolTipJumpToPart")),
                            Index = nIndexForMaxPressureSensor,
                            Color = ((SolidColorBrush)FindResource(sResGaitName)).Color,
                            Thickness = 2,
                            FontFamily = "Segoe UI",
                            FontSize = 14
                        };

                        MarkerPoint my2ndMarkerPoint = new MarkerPoint()
                        {
                            DoRender = true,
                            Label = "MAX",
                            ToolTip = String.Format("Maximum Sensor {0}: {1}", sSensorReference, GetPageStringResource("MaxMarkerToolTipJumpToPart")),
                            Index = nIndexForMaxPressureSensor,
                            Color = ((SolidColorBrush)FindResource(sResSensorName)).Color,
                            Thickness = 2,
                            FontFamily = "Segoe UI",
                            FontSize = 10
                        };

                        this.m_dictMaxChartMarkers[sDictMarkerKey] = myMarkerPoint;

                        this.m_dictMaxPreviewChartMarkers[sDictMarkerKey] = my2ndMarkerPoint;
                    }                    
                }
                this.UpdateMaxMarkerInCharts();
            }
            catch (Exception ex)
            {
                Logger.LogException("ShowMaxMarker() failed!", ex);
            }
        }

        /// <summary>
        /// Shows a stored analyse frame array chosen by the enum. Playback is stopped, row
        /// highlighting is cleared, the preview window is hidden, and the MAX markers are shown for
        /// the maximum image. Then a statistic is computed and the frames are rendered for each
        /// stream with data. It returns true only if at least one stream had defined data. An
        /// unmatched enum leaves the array null, and the resulting exception is logged and reported
        /// as false.
        /// </summary>
        private async Task<bool> ShowAnalyseFrame(AnalyseFrameType eAnalyseFrameType, VisuPressPlugins.VisualizationImageType imageType = VisuPressPlugins.VisualizationImageType.SENSORVALUEIMAGE)
        {
            bool bRes = false;
            try
            {
                MatrixSensorsAnalyseFrame[] analyseFrame = null;

                switch (eAnalyseFrameType)
                {
                    case AnalyseFrameType.CurrentlySelectedFrameRaw:
                        analyseFrame = m_Analyse_CurrentlySelectedFrameRaw;
                        break;
                    case AnalyseFrameType.CurrentlySelectedFrameTared:
                        analyseFrame = m_Analyse_CurrentlySelectedFrameTared;
                        break;
                    case AnalyseFrameType.AvgPressureFrameRaw:
                        analyseFrame = m_Analyse_AvgPressureFrameRaw;
                        break;
                    case AnalyseFrameType.AvgPressureFrameTared:
                        analyseFrame = m_Analyse_AvgPressureFrameTared;
                        break;
                    case AnalyseFrameType.MaxPressureFrameRaw:
                        analyseFrame = m_Analyse_MaxPressureFrameRaw;
                        break;
                    case AnalyseFrameType.MaxPressureFrameTared:
                        analyseFrame = m_Analyse_MaxPressureFrameTared;
                        break;
                    case AnalyseFrameType.DiffPressureFrameRaw:
                        analyseFrame = m_Analyse_DiffPressureFrameRaw;
                        break;
                    case AnalyseFrameType.DiffPressureFrameTared:
                        analyseFrame = m_Analyse_DiffPressureFrameTared;
                        break;
                    default:
                        break;
                }

                if (this.IsPlaying)
                    await this.StopDataPlaying();

                ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
                ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);

                if (this.CurrentDeviceSetInfo == null)
                    return false;

                if (ChartPreviewCtrl == null)
                    return false;

                int nStreamCount = (int)this.CurrentDeviceSetInfo.SensorConnectionCount;
                int nVisPerSensor = this.VizViewSingleton.VisualizationCount / nStreamCount;

                int nCurVisPerSensorIndex = 0;

                this.ChartPreviewCtrl.ShowPreviewWindow = false;

                if(imageType == VisuPressPlugins.VisualizationImageType.MAXIMAGE)
                    this.ShowMaxMarker();
                else
                {
                    // Outside the maximum view the preview chart markers are cleared, unless
                    // cutting is possible, in which case the cut markers stay visible.
                    if (!this.CanCut)
                        this.ChartPreviewCtrl.ClearMarker();
                }

                this.ChartPreviewCtrl.ShowMarker = true;

                for (int iSensorStreamIndex = 0; iSensorStreamIndex < this.CurrentDeviceSetInfo.SensorConnectionCount; iSensorStreamIndex++)
                {
                    if (this.CurrentDeviceSetInfo.IsSensorDataDefined(iSensorStreamIndex))
                    {
                        double nCellCount = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(iSensorStreamIndex).MatrixSize;

                        uint nSensorAreaInMM2 = this.VizViewSingleton.GetVisualizer(iSensorStreamIndex).VisualizationSurfaceAreaInMM2;

                        // The statistic uses slot 0 of the stream's analyse frame together with
                        // its threshold parameters and surface area in mm².
                        FrameStatistic curFreameStatistic =
                            new FrameStatistic(analyseFrame[iSensorStreamIndex].SensorValues[nCurVisPerSensorIndex],
                            this.CurrentDataRecord.SensorThresholdParameters[iSensorStreamIndex], nSensorAreaInMM2);

                        // Only the first stream's statistic is passed on, through
                        // SetDevice0FrameStatisticForFrame.
                        if (iSensorStreamIndex == 0)
                        {
                            this.SetDevice0FrameStatisticForFrame(curFreameStatistic);
                        }

                        this.RefreshVisualizationForAnalyse_Frames(ref analyseFrame, imageType);


                        bRes = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ShowAnalyseFrame(...) failed!", ex);
                bRes = false;
            }

            return bRes;
        }


        /// <summary>
        /// Restores the live gait profile view: COP blending is turned off, the preview window and
        /// markers come back, the highlighting is cleared, and the player is re-seeked to
        /// CurrentFrame to redraw the live frame. After that, the cutting, play-position and
        /// marker-area overlays are rebuilt. Failures are logged asynchronously and reported as
        /// false.
        /// </summary>
        private async Task<bool> AnalyseNormalView()
        {
            bool bRes = false;
            try
            {
                this.BlendInCOPDiagram = false;

                this.ChartPreviewCtrl.ShowPreviewWindow = true;
                this.ChartPreviewCtrl.ShowMarker = true;

                ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
                ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);

                await this.SetPlayerToFrame(this.CurrentFrame);

                //Cuttingpoints in PreviewChart
                UpdateCuttingMarkers();

                //Set play Position in Charts
                UpdateGeneralMarkerInCharts();
                UpdateGeneralMarkerAreasInCharts();

                bRes = true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("AnalyseNormalView(...) failed!", ex);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Shows the tared or raw maximum-pressure frames according to ShowTara, with the marker
        /// image type. Afterwards the Maximum row in both statistic views is highlighted red,
        /// whether or not the frame could be shown.
        /// </summary>
        private async Task<bool> AnalyseMaxPressureFrame()
        {
            bool bRes = false;
            try
            {
                if (this.ShowTara == true)
                {
                    bRes = await this.ShowAnalyseFrame(AnalyseFrameType.MaxPressureFrameTared, VisuPressPlugins.VisualizationImageType.MAXIMAGE);
                }
                else
                {
                    bRes = await this.ShowAnalyseFrame(AnalyseFrameType.MaxPressureFrameRaw, VisuPressPlugins.VisualizationImageType.MAXIMAGE);
                }

                SetStatisticViewRowHighlighting(StatisticViewRow.Maximum, 0, new SolidColorBrush(Colors.Red));
                SetStatisticViewRowHighlighting(StatisticViewRow.Maximum, 1, new SolidColorBrush(Colors.Red));
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("AnalyseMaxPressureFrame(...) failed!", ex);
                bRes = false;
            }
            return bRes;
        }
    }

}
