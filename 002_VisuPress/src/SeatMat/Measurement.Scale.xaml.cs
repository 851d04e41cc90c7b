/*
 * Manages the pressure color scale of the seat-mat measurement page. It covers the editable
 * minimum and maximum scale values, the auto-scale switches, redrawing the color ramp with its
 * labels, and repainting visualizations after a color change. Minimum text is checked by
 * ValidateMinScale against MINSCALE, MAXSCALE and m_MaxNmScale before it is stored. The edit boxes
 * either revert to the stored whole number or re-render the current frame.
 * DrawColorScaleBitmapAndSetBuffer derives the red gradient from m_MaxNmScale, builds the ramp
 * image and labels on the UI thread, then calls RefreshVisualizationforColorChange.
 */
using Helpers;
using MasterDataComponents;
using MeasuringComponents;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin,
                                       ISupportPageMenuIntegrationPlugin,
                                       ISupportMasterDataOperationPlugin,
                                       ISupportRecordDataOperationPlugin,
                                       ISupportRecordDataComparisionPlugin
    {

        /// <summary>
        /// Each assignment raises a change notice for MinNmScaleColor, so the bound text color
        /// follows the validity flag.
        /// </summary>
        private bool IsMinValueValid { get => m_bMinValueIsValid;
            set { m_bMinValueIsValid = value; NotifyPropertyChanged("MinNmScaleColor"); }
        }
        /// <summary>
        /// A new brush is built on every read; red marks text that ValidateMinScale rejected.
        /// </summary>
        public Brush MinNmScaleColor { get { return new SolidColorBrush( (IsMinValueValid ? Colors.Black : Colors.Red) ) ; } }

        public string MinNmScale
        {
            get
            {
                // In auto mode the shown text is "AUTO" whatever number is stored.
                if(m_AutoMinScale)
                {
                    m_DisplayedMinNmScaleValue = "AUTO";
                }
                else
                {
                    // After a rejected entry the raw text stays displayed so it can be corrected;
                    // a valid value is shown as the integer part of m_MinNmScale, e.g. 12.7 shows
                    // as "12".
                    if (IsMinValueValid)
                    {
                        m_DisplayedMinNmScaleValue = ((int)m_MinNmScale).ToString();
                    }
                }
                
                return m_DisplayedMinNmScaleValue;
            }

            set
            {
                try
                {
                    // Setting the same text again returns early only when it was valid, so
                    // repeated bindings don't trigger another scale change, while invalid text is
                    // checked again.
                    if(m_DisplayedMinNmScaleValue.Equals(value) && IsMinValueValid)
                    {
                        return;
                    }
                    // The raw text is kept before validation so an invalid entry remains visible
                    // in red.
                    m_DisplayedMinNmScaleValue = value;
                    IsMinValueValid = ValidateMinScale(value);
                    if (IsMinValueValid)
                    {
                        m_MinNmScale = Convert.ToSingle(value);
                        // A new valid minimum may make a previously rejected maximum acceptable,
                        // so the pending maximum text is passed through MaxNmScale again.
                        if (!IsMaxValueValid)
                        {
                            MaxNmScale = m_DisplayedMaxNmScaleValue;
                        }
                        CallScaleChangedWithoutWaiting(false);
                    }
                    NotifyPropertyChanged("MinNmScale");
                }
                catch (Exception ex)
                {
                    Logger.LogException($"Setting property MinNmScale failed unexpected!", ex);
                }
            }
        }

        /// <summary>
        /// Returns true when the text parses to the current minimum, without a range check. Any
        /// other number must lie within MINSCALE..MAXSCALE and not exceed m_MaxNmScale. For
        /// example, with a maximum of 50, "60" is rejected. Unparsable text such as "AUTO" returns
        /// false.
        /// </summary>
        private bool ValidateMinScale(string strNewVal)
        {
            float fNewVal = m_MinNmScale;
            if(float.TryParse(strNewVal, out fNewVal))
            {
                if (fNewVal != m_MinNmScale)
                {
                    if (fNewVal <= MAXSCALE && fNewVal >= MINSCALE && fNewVal <= m_MaxNmScale)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When the box loses focus, rejected text is replaced by the stored maximum as a whole
        /// number; accepted text re-renders the current frame.
        /// </summary>
        private void MaxScaleValueEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!ValidateMaxScale(MaxScaleValueEdit.Text))
            {
                MaxScaleValueEdit.Text = ((int)m_MaxNmScale).ToString();
            }
            else
            {
                SetPlayerToFrame(CurrentFrame);
            }
        }
        /// <summary>
        /// Return applies the same check as losing focus, then moves focus to the page.
        /// </summary>
        private void MaxScaleValueEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!ValidateMaxScale(MaxScaleValueEdit.Text))
                {
                    MaxScaleValueEdit.Text = ((int)m_MaxNmScale).ToString();
                }
                else
                {
                    SetPlayerToFrame(CurrentFrame);
                }
                this.Focus();
            }
        }

        /// <summary>
        /// Same handling as the maximum box, using ValidateMinScale and m_MinNmScale.
        /// </summary>
        private void MinScaleValueEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!ValidateMinScale(MinScaleValueEdit.Text))
            {
                MinScaleValueEdit.Text = ((int)m_MinNmScale).ToString();
            }
            else
            {
                SetPlayerToFrame(CurrentFrame);
            }
        }
        /// <summary>
        /// Return applies the minimum check, then moves focus to the page.
        /// </summary>
        private void MinScaleValueEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!ValidateMinScale(MinScaleValueEdit.Text))
                {
                    MinScaleValueEdit.Text = ((int)m_MinNmScale).ToString();
                }
                else
                {
                    SetPlayerToFrame(CurrentFrame);
                }
                this.Focus();
            }
        }


        public bool AutoMaxScale
        {
            get { return m_AutoMaxScale; }
            set
            {
                // Only a real change of state acts; setting the same value raises no
                // notifications.
                bool bAutoScaleIsActivating = (value && m_AutoMaxScale != value);
                bool bAutoScaleIsDeActivating = (!value && m_AutoMaxScale != value);

                if(bAutoScaleIsActivating || bAutoScaleIsDeActivating)
                {
                    m_AutoMaxScale = value;
                    if (bAutoScaleIsActivating)
                    {
                        // Turning auto on clears the tracked maxima to 0, so the auto scale grows
                        // from new data instead of earlier peaks.
                        m_TaredOverallMaxPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(0);
                        m_RawOverallMaxPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(0);
                    }
                    // Raised so bindings re-read the scale text after the mode change.
                    NotifyPropertyChanged(nameof(MaxNmScale));
                    NotifyPropertyChanged(nameof(AutoMaxScale));
                }
            }
        }

        public bool AutoMinScale
        {
            get { return m_AutoMinScale; }
            set
            {
                // Mirrors AutoMaxScale for the lower bound.
                bool bAutoScaleIsActivating = (value && m_AutoMinScale != value);
                bool bAutoScaleIsDeActivating = (!value && m_AutoMinScale != value);

                if(bAutoScaleIsActivating || bAutoScaleIsDeActivating)
                {
                    m_AutoMinScale = value;
                    if (bAutoScaleIsActivating)
                    {
                        // Minima start at float.MaxValue so the first sample becomes the new
                        // minimum.
                        m_TaredOverallMinPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);
                        m_RawOverallMinPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);
                    }
                    NotifyPropertyChanged(nameof(MinNmScale));
                    NotifyPropertyChanged(nameof(AutoMinScale));
                }
            }
        }

        /// <summary>
        /// Returns false without drawing when no visualization view exists or either size is zero;
        /// both are unsigned, so "&lt;= 0" only catches zero.
        /// </summary>
        private bool DrawColorScaleBitmapAndSetBuffer(uint width, uint height)
        {
            if (null == VizViewSingleton)
            {
                return false;
            }

            // Validate input dimensions
            if (width <= 0)
            {
                return false;
            }

            // Validate input dimensions
            if (height <= 0)
            {
                return false;
            }

            // The red share is m_MaxNmScale as a percent of MAXSCALE; e.g. 60 with a MAXSCALE of
            // 120 gives 50.
            double dRedColorShare = m_MaxNmScale * 100f / MAXSCALE;
            VizViewSingleton.SetNewRedGradientShare(dRedColorShare);
            byte[] imgArray = VizViewSingleton.GenerateHeatMapImageBuffer(width, height);

            // Generate tick labels from the shared ticks
            var lstScaleLabels = ScaleLabelHelper.GetScaleLabels( MINSCALE, MAXSCALE, width, 40, 6);//Reference is orignial MAXSCALE (not m_MaxNmScale)

            // Process the image on UI thread before notifying UI
            Dispatcher.Invoke(() =>
            {
                // Old labels are removed first so repeated redraws don't stack labels on the
                // canvas.
                ScaleLabelCanvas.Children.Clear();
                var canvasWidth = ScaleLabelCanvas.ActualWidth;
                for (int i = 0; i < lstScaleLabels.Count; i++)
                {
                    // position is multiplied by the canvas width below, so it acts as a fraction
                    // of that width.
                    var (position, value) = lstScaleLabels[i];

                    var label = new TextBlock
                    {
                        Text = value.ToString("0.#"),
                        Foreground = new SolidColorBrush(Colors.Gray),
                        Style = (Style)FindResource("ScaleLegendLabelStyle"),
                    };

                    // Measuring with unlimited space yields the label's natural width, needed to
                    // center it or to clamp it at an edge.
                    label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    var labelWidth = label.DesiredSize.Width;

                    // Default: centered under tick
                    double left = position * canvasWidth - labelWidth / 2;

                    // Clamp edge labels to stay within canvas
                    if (i == 0)
                        left = position * canvasWidth;
                    else if (i == lstScaleLabels.Count - 1)
                        left = (position * canvasWidth) - labelWidth;

                    Canvas.SetLeft(label, left);
                    ScaleLabelCanvas.Children.Add(label);
                }
                // The raw buffer and the displayed image are set in the same UI call, so they stay
                // in step.
                this.HeatMapRampBuffer = imgArray;
                this.HeatMapRampImg.ImageSource = ImageUtil.BytesToImage(imgArray, (int)width, (int)height);
            }, System.Windows.Threading.DispatcherPriority.DataBind);

            // Dispatcher.Invoke is synchronous, so the limiter move and the repaint run after the
            // new ramp is in place.
            MoveMaxLimiter(m_MaxNmScale);
            RefreshVisualizationforColorChange();
            return true;
        }

        /// <summary>
        /// If the max-pressure or average analysis view is active, only that view is recomputed and
        /// the per-sensor frames are not repainted here.
        /// </summary>
        private void RefreshVisualizationforColorChange()
        {
            if (m_AnalyseToolBarButtons[AnalyseButton_MaxPressureFrame])
            {
                DoAnalyseToolbarButtonPressed(AnalyseButton_MaxPressureFrame);                
                return;
            }
            if (m_AnalyseToolBarButtons[AnalyseButton_AvgPressureComputed])
            {
                DoAnalyseToolbarButtonPressed(AnalyseButton_AvgPressureComputed);                
                return;
            }

            for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                // Visualizations are split evenly across connections, e.g. 4 visualizations and 2
                // connections gives 2 each: indexes 0–1 for the first, 2–3 for the second. With no
                // connections the outer loop never runs, so this division is not reached.
                int iVisCount = (VizViewSingleton.VisualizationCount / (int)ConnectionManager.Connection.Clients.ConnectionCount);

                for (int iViz = 0; iViz < iVisCount; iViz++)
                {
                    int iVizIdx = ((i * iVisCount) + iViz);
                    if (VizViewSingleton.IsVisualizerInitialized(iVizIdx))
                    {
                        // Recoloring always uses the full MINSCALE..MAXSCALE range, not the edited
                        // limits.
                        byte[] aryHiresHeatmap = VizViewSingleton.GetVisualizer(iVizIdx).RefreshCompletePixelSensorValueMatrixForColorScaleChanged(MINSCALE, MAXSCALE);
                        if (aryHiresHeatmap != null)
                        {
                            if (GetPositionSpecific_VisCtrl(iVizIdx, out var visCtrl))
                            {
                                //Data is not used in HiRes mode, so no need to update in HiRes mode
                                if (!IsLiveModeRunning && !IsRecordModeRunning)
                                {
                                    // The mouse-over buffer is updated only while neither live nor
                                    // record mode is running.
                                    SetPositionSpecific_MouseOverBuffer(iVizIdx, aryHiresHeatmap);
                                }
                                // Render size is set before the bitmap so the control takes the
                                // new bytes at the right dimensions.
                                visCtrl.RenderWidth = (int)VizViewSingleton.GetVisualizer(iVizIdx).VisualizationImageSize.Width;
                                visCtrl.RenderHeight = (int)VizViewSingleton.GetVisualizer(iVizIdx).VisualizationImageSize.Height;
                                visCtrl.RenderBitmapSource = aryHiresHeatmap;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets each visualization in turn with a 33 ms pause between them, then clears every
        /// RenderingSensor flag; with 4 visualizations this takes about 132 ms.
        /// </summary>
        private async Task<bool> ResetCompleteVisualization(short cleanValue = 0)
        {
            for (int visIdx = 0; visIdx < VizViewSingleton.VisualizationCount; visIdx++)
            {
                ResetVisualization(visIdx, cleanValue);
                // same delay as when pixel are colored, to optimize and give the rendering engine some time
                await Task.Delay(33);
            }
            RenderingSensor = VizViewSingleton.ResetArrayForAllVisualizations<bool>(false);
            return true;
        }

        private void ResetVisualization(int visIdx, short cleanValue = 0)
        {
            ClearVisCtrlMassPoints(visIdx);
            // Dropping the cached values means the next frame is not compared against pre-reset
            // data.
            CachedLastSensorValues[visIdx] = null;
            VisCtrls[visIdx].ResetVisualization(Colors.White);
        }

        #region Comparision
        /// <summary>
        /// Empty outside comparison mode and for any instance type other than reference or current
        /// recording.
        /// </summary>
        public string ComparisionRecordingLabel
        {
            get
            {
                if(this.VisuPressApp.IsComparisionModeRunning || this.VisuPressApp.IsComparisionModeStarting)
                {
                    if(this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                    {
                        return Properties.VisuPressMainWindow.ComparisionModeReference;
                    }

                    if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                    {
                        return Properties.VisuPressMainWindow.ComparisionModeCurrent;
                    }
                }
                return "";
            }
        }
        #endregion
    }
}
