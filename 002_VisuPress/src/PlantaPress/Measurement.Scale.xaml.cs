using Direct2D.Controls.PressureVisualization;
using Helpers;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, VisuPressPlugins.ISupportGeneralStatisticDataPlugin, VisuPressPlugins.ISupportDataVisualization2Plugin, VisuPressPlugins.ISupportDataVisualizationPlugin, VisuPressPlugins.ISupportGeneralStatisticData2Plugin, VisuPressPlugins.ISupportPageMenuIntegrationPlugin, VisuPressPlugins.ISupportMasterDataOperationPlugin, VisuPressPlugins.ISupportRecordDataOperationPlugin, VisuPressPlugins.ISupportRecordDataComparisionPlugin
    {
        #region public Properties

        /// <summary>
        /// Indiziert ob der eingegebene Maximalwert gültig ist
        /// </summary>
        private bool IsMaxValueValid
        {
            get { return m_bMaxValueIsValid; }
            set
            {
                m_bMaxValueIsValid = value;
                this.NotifyPropertyChanged(nameof(this.MaxNmScaleColor));
            }
        }

        /// <summary>
        /// Schriftfarbe des Maximalwertes: Schwarz bei gültigem, Rot bei ungültigem Wert
        /// </summary>
        public Brush MaxNmScaleColor
        {
            get
            {
                if (this.IsMaxValueValid)
                    return new SolidColorBrush(Colors.Black);

                return new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Angezeigter Maximalwert der Farbskala bzw. "AUTO" bei aktiver Automatik
        /// </summary>
        public string MaxNmScale
        {
            get
            {
                if (m_AutoMaxScale)
                    m_DisplayedMaxNmScaleValue = "AUTO";
                else if (this.IsMaxValueValid)
                    m_DisplayedMaxNmScaleValue = m_MaxNmScale.ToString("F1");

                return m_DisplayedMaxNmScaleValue;
            }
            set
            {
                try
                {
                    // The early return applies only when the text is unchanged and already valid.
                    // Invalid text that is set again is re-validated, which lets the MinNmScale
                    // setter retry a rejected maximum after the minimum has moved.
                    if (m_DisplayedMaxNmScaleValue.Equals(value) && this.IsMaxValueValid)
                        return;

                    m_DisplayedMaxNmScaleValue = value;
                    // Validation compares against the current m_MinNmScale, so the result depends
                    // on whichever limit was committed last.
                    this.IsMaxValueValid = this.ValidateMaxScale(value);
                    if (this.IsMaxValueValid)
                    {
                        // This is reached only after TryParse succeeded in ValidateMaxScale, so
                        // the conversion is expected to succeed. Any exception is logged by the
                        // catch below.
                        m_MaxNmScale = Convert.ToSingle(value);
                        this.MoveMaxLimiter(m_MaxNmScale);

                        // Ein zuvor ungültiger Minimalwert wird erneut geprüft
                        if (!this.IsMinValueValid)
                            this.MinNmScale = m_DisplayedMinNmScaleValue;

                        // Runs only for valid input. Invalid text is stored and shown in red, but
                        // the colour scale keeps the last valid maximum.
                        this.CallScaleChangedWithoutWaiting();
                    }
                    this.NotifyPropertyChanged(nameof(this.MaxNmScale));
                }
                catch (Exception ex)
                {
                    Logger.LogException("Setting property MaxNmScale failed unexpected!", ex);
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Lighter version of ScaleChanged without awaiting/being async
        /// </summary>
        /// <param name="forceReloadFrame"></param>
        private void CallScaleChangedWithoutWaiting(bool forceReloadFrame = false)
        {
            // The returned task is discarded. ScaleChanged catches and logs its own exceptions, so
            // nothing is observed here.
            this.ScaleChanged(forceReloadFrame);
        }

        /// <summary>
        /// Nach der Änderung der Scaling wird die Kalibrationsmatrix neu generiert und im Player ein Refresh des Frames erzwungen
        /// </summary>
        /// <param name="forceReloadFrame"></param>
        private async Task ScaleChanged(bool forceReloadFrame = false)
        {
            try
            {
                this.NotifyPropertyChanged(nameof(this.PredefinedColorScaleSettingLabel));

                //Farbskala neu zeichnen und den Buffer dafür setzen
                this.DrawColorScaleBitmapAndSetBuffer((uint)HeatMapScaleRect.ActualWidth, (uint)HeatMapScaleRect.ActualHeight);

                // Im Play Mode tut ein erzwungenes Neuladen des aktuellen Frames gut
                if (!this.IsAnalyseComputedFrameShown & forceReloadFrame)
                    await this.SetPlayerToFrame(this.CurrentFrame);
               
                // && binds tighter than ||. This reads as !StartingPlayMode ||
                // (!ChangingCurrentMode && IsPlayModeRunning).
                if (!this.StartingPlayMode || !this.ChangingCurrentMode && this.IsPlayModeRunning)
                {
                    this.RefreshAnalyseVisualisationforNewColorMapping();
                }                     
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ScaleChanged(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Bei Änderung des Maximumwertes wird hier die Gültigkeit überprüft.
        /// </summary>
        /// <param name="strNewVal"></param>
        private bool ValidateMaxScale(string strNewVal)
        {
            // Input equal to the current maximum is accepted without the range checks. For
            // example, with the maximum at 50, typing "50" stays valid even if 50 now violates the
            // bounds.
            double dblNewMaxScale = m_MaxNmScale;
            if (double.TryParse(strNewVal, out dblNewMaxScale))
            {
                if (dblNewMaxScale != m_MaxNmScale)
                {
                    // Equality with the minimum is allowed, so min == max passes both validators.
                    if (dblNewMaxScale <= MAXSCALE && dblNewMaxScale >= MINSCALE && dblNewMaxScale >= m_MinNmScale)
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
        /// Wird in der Maske auf einen anderen Ort geklickt als die editierbaren Felder, wird hier der vorher eingestellte Wert durch den tatsächlichen ersetzt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxScaleValueEdit_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.ValidateMaxScale(this.MaxScaleValueEdit.Text))
            {
                // Invalid text is replaced by the committed maximum truncated to an integer. For
                // example, 47.8 shows as "47".
                this.MaxScaleValueEdit.Text = ((int)m_MaxNmScale).ToString();
            }
            else
            {
                // The returned task is not awaited; the frame reload runs on its own.
                this.SetPlayerToFrame(this.CurrentFrame);
            }
        }

        /// <summary>
        /// Bei Betätigung der Eingabetaste wird ein ungültiger Wert durch den tatsächlichen ersetzt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxScaleValueEdit_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!this.ValidateMaxScale(this.MaxScaleValueEdit.Text))
                {
                    this.MaxScaleValueEdit.Text = ((int)m_MaxNmScale).ToString();
                }
                else
                {
                    this.SetPlayerToFrame(this.CurrentFrame);
                }
                // Moves keyboard focus to the page. The edit then loses focus and its LostFocus
                // handler runs the same check again.
                Focus();
            }
        }

        /// <summary>
        /// Indiziert ob der eingegebene Minimalwert gültig ist
        /// </summary>
        private bool IsMinValueValid
        {
            get { return m_bMinValueIsValid; }
            set
            {
                m_bMinValueIsValid = value;
                this.NotifyPropertyChanged(nameof(this.MinNmScaleColor));
            }
        }

        /// <summary>
        /// Schriftfarbe des Minimalwertes: Schwarz bei gültigem, Rot bei ungültigem Wert
        /// </summary>
        public Brush MinNmScaleColor
        {
            get
            {
                if (this.IsMinValueValid)
                    return new SolidColorBrush(Colors.Black);

                return new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Angezeigter Minimalwert der Farbskala bzw. "AUTO" bei aktiver Automatik
        /// </summary>
        public string MinNmScale
        {
            get
            {
                if (m_AutoMinScale)
                    m_DisplayedMinNmScaleValue = "AUTO";
                else if (this.IsMinValueValid)
                    m_DisplayedMinNmScaleValue = ((int)m_MinNmScale).ToString();

                return m_DisplayedMinNmScaleValue;
            }
            set
            {
                try
                {
                    // Same retry rule as MaxNmScale: unchanged text is skipped only when it is
                    // already valid.
                    if (m_DisplayedMinNmScaleValue.Equals(value) && this.IsMinValueValid)
                        return;

                    m_DisplayedMinNmScaleValue = value;
                    // Validates against the committed m_MaxNmScale, so a minimum above the maximum
                    // stays red until the maximum is raised.
                    this.IsMinValueValid = this.ValidateMinScale(value);
                    if (this.IsMinValueValid)
                    {
                        m_MinNmScale = Convert.ToSingle(value);

                        // Ein zuvor ungültiger Maximalwert wird erneut geprüft
                        if (!this.IsMaxValueValid)
                            this.MaxNmScale = m_DisplayedMaxNmScaleValue;

                        this.CallScaleChangedWithoutWaiting();
                    }
                    this.NotifyPropertyChanged(nameof(this.MinNmScale));
                }
                catch (Exception ex)
                {
                    Logger.LogException("Setting property MinNmScale failed unexpected!", ex);
                }
            }
        }

        /// <summary>
        /// Bei Änderung des Minimumwertes wird hier die Gültigkeit überprüft.
        /// </summary>
        /// <param name="strNewVal"></param>
        private bool ValidateMinScale(string strNewVal)
        {
            // TryParse overwrites this initial value, so on a parse failure it is 0 and the method
            // returns false.
            float fNewMinScale = m_MinNmScale;
            if (float.TryParse(strNewVal, out fNewMinScale))
            {
                if (fNewMinScale != m_MinNmScale)
                {
                    // The minimum must stay within MINSCALE..MAXSCALE and may equal the maximum
                    // but not exceed it.
                    if (fNewMinScale <= MAXSCALE && fNewMinScale >= MINSCALE && fNewMinScale <= m_MaxNmScale)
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
        /// Wird in der Maske auf einen anderen Ort geklickt als die editierbaren Felder, wird hier der vorher eingestellte Wert durch den tatsächlichen ersetzt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinScaleValueEdit_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.ValidateMinScale(this.MinScaleValueEdit.Text))
            {
                // Restores the committed minimum as an integer string when the typed text is
                // rejected.
                this.MinScaleValueEdit.Text = ((int)m_MinNmScale).ToString();
            }
            else
            {
                this.SetPlayerToFrame(this.CurrentFrame);
            }
        }


        /// <summary>
        /// Bei Betätigung der Eingabetaste wird ein ungültiger Wert durch den tatsächlichen ersetzt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinScaleValueEdit_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!this.ValidateMinScale(this.MinScaleValueEdit.Text))
                {
                    this.MinScaleValueEdit.Text = ((int)m_MinNmScale).ToString();
                }
                else
                {
                    this.SetPlayerToFrame(this.CurrentFrame);
                }
                Focus();
            }
        }

        /// <summary>
        /// Flag welches indiziert, ob für das Maximum bzw. die obere Kurvenbegrenzung die aktuelle Automatik aktiv ist
        /// </summary>
        public bool AutoMaxScale
        {
            get { return m_AutoMaxScale; }
            set
            {
                bool bnewAutomatic = value;
                bool boldAutomatic = this.m_AutoMaxScale;
                // Only a real change acts. Setting true while already true does not restart the
                // scan.
                if (bnewAutomatic != boldAutomatic)
                {
                    this.m_AutoMaxScale = value;

                    // Neustart eines Scanvorgangs in Automatic
                    if (boldAutomatic == false & bnewAutomatic == true)
                    {
                        // The running maxima restart at 0 so that the first sample of every
                        // visualization replaces them.
                        this.m_TaredOverallMaxPressure = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(0.0f);
                        this.m_RawOverallMaxPressure = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(0.0f);
                    }

                    NotifyPropertyChanged(nameof(this.MaxNmScale));
                    this.NotifyPropertyChanged(nameof(this.AutoMaxScale));
                }
            }
        }

        /// <summary>
        /// Flag welches indiziert, ob in der UI für das Minimum bzw. die untere Kurvenbegrenzung die aktuelle Automatik aktiv ist
        /// </summary>
        public bool AutoMinScale
        {
            get { return m_AutoMinScale; }
            set
            {
                bool bnewAutomatic = value;
                bool boldAutomatic = m_AutoMinScale;
                if (bnewAutomatic != boldAutomatic)
                {
                    this.m_AutoMinScale = value;

                    // Neustart eines Scanvorgangs in Automatic
                    if (boldAutomatic == false & bnewAutomatic == true)
                    {
                        // The running minima restart at float.MaxValue so that any sample is lower
                        // and replaces them.
                        this.m_TaredOverallMinPressure = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);
                        this.m_RawOverallMinPressure = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);
                    }

                    NotifyPropertyChanged(nameof(this.MinNmScale));
                    this.NotifyPropertyChanged(nameof(this.AutoMinScale));
                }
            }
        }

        /// <summary>
        /// Es wird eine Farbskala auf einer Bitmap gezeichnet und als Source in das entsprechende Image gesetzt
        /// </summary>
        /// <param name="width">Breite der zu erstellenden Farbskala</param>
        /// <param name="height">Höhe der zu erstellenden Farbskala</param>
        private bool DrawColorScaleBitmapAndSetBuffer(uint width, uint height)
        {
            // Returns false without drawing when no visualizations exist or the scale rect has no
            // size yet.
            if (this.VizViewSingleton == null)
                return false;

            if (width <= 0)
                return false;
            if (height <= 0)
                return false;

            // The share of the ramp drawn as the red gradient is the maximum as a percentage of
            // the full range. For example, a maximum of 60 with MAXSCALE 120 gives 50.
            double dRedGradientPercentageShare = (m_MaxNmScale * 100.0f) / this.MAXSCALE;
            this.VizViewSingleton.SetNewRedGradientShare(dRedGradientPercentageShare);
            // The buffer is generated on the calling thread; only the UI objects are built inside
            // the dispatcher call below.
            byte[] imgArray = this.VizViewSingleton.GenerateHeatMapImageBuffer(width, height);

            // Erstellung der Scale des HeatColorImages und Setzen auf das entsprechende Image
            List<(double position, double value)> lstScaleLabels =
            ScaleLabelHelper.GetScaleLabels(MINSCALE, MAXSCALE, width, 40, 6);
            // Invoke blocks until the UI work finishes, so HeatMapRampBuffer is set before the
            // limiter and visualizations refresh.
            this.Dispatcher.Invoke(() =>
                {
                    // Old labels are removed first; otherwise each scale change would stack
                    // another set.
                    ScaleLabelCanvas.Children.Clear();
                    double canvasWidth = ScaleLabelCanvas.ActualWidth;

                    for (int i = 0; i < lstScaleLabels.Count; i++)
                    {
                        var (relativePos, val) = lstScaleLabels[i];
                        TextBlock txt = new TextBlock
                        {
                            Text = val.ToString("0.#"),
                            Foreground = new SolidColorBrush(Colors.Gray)
                        };
                        // TextStyle aus dem Resourcen Dictionary holen
                        txt.Style = (Style)this.FindResource("ScaleLegendLabelStyle");
                        // Measuring with unbounded size gives the text's natural width, which is
                        // needed before it is placed on the canvas.
                        txt.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        double textWidth = txt.DesiredSize.Width;
                        // Centres the label on its position. For example, a relative position of
                        // 0.5 on a 400 px canvas with 20 px text gives left 190.
                        double leftPos = relativePos * canvasWidth - textWidth / 2.0;

                        // The first label is left-aligned and the last right-aligned so that the
                        // end labels stay inside the canvas.
                        if (i == 0)
                        {
                            leftPos = relativePos * canvasWidth; // Linksbündig
                        }
                        else if (i == lstScaleLabels.Count - 1)
                        {
                            leftPos = relativePos * canvasWidth - textWidth; // Rechtsbündig
                        }

                        Canvas.SetLeft(txt, leftPos);
                        ScaleLabelCanvas.Children.Add(txt);
                    }

                    // Buffer setzen
                    this.HeatMapRampBuffer = imgArray;

                    // Source setzen
                    HeatMapRampImg.ImageSource = Helpers.ImageUtil.BytesToImage(
                        imgArray,
                        (int)width,
                        (int)height,
                        Helpers.ImageUtil.DefaultPixelformat,
                        Helpers.ImageUtil.DefaultDPI,
                        Helpers.ImageUtil.DefaultDPI);

                }, System.Windows.Threading.DispatcherPriority.DataBind);

            // Anzeige der limiter
            this.MoveMaxLimiter(m_MaxNmScale);

            // Kurvenvisualisierungen neu generieren
            this.RefreshVisualizationforColorChange();
            return true;
        }

        private void RefreshVisualizationforColorChange()
        {
            // An active computed analysis view takes precedence. It is rebuilt through its toolbar
            // handler, and the per-visualizer refresh is skipped.
            if (m_AnalyseToolBarButtons[AnalyseButton_MaxPressureFrame])
            {
                //the clicked object must have any value for routed event handling which detect that the btn has called before clicking...
                AnalyseButton_MaxPressureFrame.Tag = "called by color change";
                DoAnalyseToolbarButtonPressed(AnalyseButton_MaxPressureFrame);
                return;
            }

            if (m_AnalyseToolBarButtons[AnalyseButton_AvgPressureComputed])
            {
                //the clicked object must have any value for routed event handling which detect that the btn has called before clicking...
                AnalyseButton_AvgPressureComputed.Tag = "called by color change";
                DoAnalyseToolbarButtonPressed(AnalyseButton_AvgPressureComputed);
                return;
            }

            // Walks every connection's block of visualizations. The global index is conIdx *
            // visPerConnectionCount + visIdx.
            for (int conIdx = 0; conIdx < ConnectionManager.Connection.Clients.ConnectionCount; conIdx++)
            {
                // Integer division. For example, 4 visualizations on 2 connections gives 2 per
                // connection, with indices 0–1 and 2–3.
                var visPerConnectionCount = this.VizViewSingleton.VisualizationCount/ (int) ConnectionManager.Connection.Clients.ConnectionCount;

                for (int visIdx = 0; visIdx < visPerConnectionCount; visIdx++)
                { 
                    int globalIndex = conIdx * visPerConnectionCount + visIdx;

                    //Is player Initialized ?
                    if (this.VizViewSingleton.IsVisualizerInitialized(globalIndex))
                    {
                        // Recolours the stored sensor values with the full MINSCALE..MAXSCALE
                        // range; null means there is nothing to draw.
                        byte[] byColorArray = this.VizViewSingleton.GetVisualizer(globalIndex).RefreshCompletePixelSensorValueMatrixForColorScaleChanged(this.MINSCALE, this.MAXSCALE);

                        if (byColorArray != null)
                        {
                            // Get Sensor D2D-Control
                            if (this.GetPositionSpecific_VisCtrl(globalIndex, out D2DVisualizationCtrlSensor ctrl) is true)
                            {
                                // Push to MouseOverArray
                                if (!this.IsLiveModeRunning && !IsRecordModeRunning)
                                    this.SetPositionSpecific_MouseOverBuffer(globalIndex, byColorArray);

                                // Renderdaten setzen
                                ctrl.RenderWidth = (int)this.VizViewSingleton.GetVisualizer(globalIndex).VisualizationImageSize.Width;
                                ctrl.RenderHeight = (int)this.VizViewSingleton.GetVisualizer(globalIndex).VisualizationImageSize.Height;
                                ctrl.RenderBitmapSource = byColorArray;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reset Complete Visualization to a given value incl. trace line rebuilding
        /// </summary>
        /// <param name="cleanValue"></param>
        private async Task<bool> ResetCompleteVisualization(short cleanValue = 0)
        {
            // Resets visualizations one at a time with a 33 ms pause each, so N visualizations
            // take about N × 33 ms.
            for (int visIdx = 0; visIdx < this.VizViewSingleton.VisualizationCount; visIdx++)
            {
                this.ResetVisualization(visIdx, cleanValue);
                await Task.Delay(33);
            }

            // Rendering flags are cleared only after every visualization has been reset.
            this.RenderingSensor = this.VizViewSingleton.ResetArrayForAllVisualizations<bool>(false);

            return true;
        }

        private void ResetVisualization(int visIdx , short cleanValue = 0)
        {
            //Reset Mass-Point-List
            this.ClearVisCtrlMassPoints(visIdx);

            //Reset Cached Vis-Arrays
            this.CachedLastSensorValues[visIdx] = null;

            //Reset Visu Control and Repaint in White
            this.VisCtrls[visIdx].ResetVisualization(Colors.White);
        }

        #endregion


        #region Cop-Plattendarstellung Werte

        public double CopGridWidth
        {
            get
            {
                // Returns 0 while either border width is NaN, i.e. before layout has produced
                // sizes.
                if (!double.IsNaN(LeftBorderViewBoxWidth) && !double.IsNaN(this.RightBorderViewBoxWidth))
                {
                    // Total width is the left border, the spacer, and the right border.
                    return LeftBorderViewBoxWidth + CopSpacerWidth.Value + RightBorderViewBoxWidth;
                }
                return 0;
            }
        }

        public double CopGridHeight
        {
            get
            {
                if (!double.IsNaN(LeftBorderViewBoxHeight) && !double.IsNaN(this.RightBorderViewBoxHeight))
                {
                    // The taller of the two borders defines the grid height.
                    return Math.Max(LeftBorderViewBoxHeight, RightBorderViewBoxHeight);
                }
                return 0;
            }
        }

        /// <summary>
        /// Genutzte Breite des Seitenrandes der Visualisierung
        /// </summary>
        public double LeftBorderViewBoxWidth
        {
            get
            {
                return this.m_LeftBorderViewBoxWidth;
            }
            set
            {
                if (value != this.m_LeftBorderViewBoxWidth)
                {
                    this.m_LeftBorderViewBoxWidth = value;

                    // Each border change recalculates the spacer; the calculation itself returns
                    // early while the inputs are incomplete.
                    this.CalculateCopSpacerWidth();

                    this.NotifyPropertyChanged(nameof(LeftBorderViewBoxWidth));
                }
            }
        }

        /// <summary>
        /// Genutzte Höhe des Seitenrandes der Visualisierung
        /// </summary>
        public double LeftBorderViewBoxHeight
        {
            get
            {
                return this.m_LeftBorderViewBoxHeight;
            }
            set
            {
                if (value != this.m_LeftBorderViewBoxHeight)
                {
                    this.m_LeftBorderViewBoxHeight = value;
                    this.CalculateCopSpacerWidth();
                }
            }
        }

        /// <summary>
        /// Genutzte Breite des Seitenrandes der Visualisierung
        /// </summary>
        public double RightBorderViewBoxWidth
        {
            get
            {
                return this.m_RightBorderViewBoxWidth;
            }
            set
            {
                if (value != this.m_RightBorderViewBoxWidth)
                {
                    this.m_RightBorderViewBoxWidth = value;

                    this.CalculateCopSpacerWidth();

                    this.NotifyPropertyChanged(nameof(RightBorderViewBoxWidth));
                }
            }
        }

        /// <summary>
        /// Genutzte Höhe des Seitenrandes der Visualisierung
        /// </summary>
        public double RightBorderViewBoxHeight
        {
            get
            {
                return this.m_RightBorderViewBoxHeight;
            }
            set
            {
                if (value != this.m_RightBorderViewBoxHeight)
                {
                    this.m_RightBorderViewBoxHeight = value;

                    this.CalculateCopSpacerWidth();

                    this.NotifyPropertyChanged(nameof(RightBorderViewBoxHeight));
                }
            }
        }

        /// <summary>
        /// Aktuelle Breite des Separatorbalken
        /// </summary>
        public GridLength CopSpacerWidth
        {
            // Builds a new pixel GridLength from the stored double on every read.
            get { return new GridLength(m_CopSpacerWidth); }
            set
            {
                // Only the numeric value is kept; the unit type of the incoming GridLength is
                // ignored.
                m_CopSpacerWidth = value.Value;

                // Alle COP-Controls im Array rendern
                if (m_arrCopCtrls != null)
                {
                    for (int idx = 0; idx < m_arrCopCtrls.Length; idx++)
                    {
                        if (m_arrCopCtrls[idx] != null)
                        {
                            // Each COP control receives the spacer width as its left-to-right
                            // offset; null slots are skipped.
                            m_arrCopCtrls[idx].LeftToRightOffset = m_CopSpacerWidth;
                        }
                    }
                }

                // The grid width depends on the spacer, so its dependents are notified as well.
                this.NotifyPropertyChanged(nameof(CopSpacerWidth));
                NotifyPropertyChanged(nameof(CopGridWidth));
                NotifyPropertyChanged(nameof(CopGridHeight));
            }
        }

        /// <summary>
        /// Neuberechnung der Breite des COP-Spacer
        /// </summary>
        private void CalculateCopSpacerWidth()
        {
            // Starts from the original spacer width, but every early return exits without applying
            // it.
            double dblSpacerWidth = this.m_OriginalCopSpacerWidth;

            try
            {
                if (this.VizViewSingleton != null)
                {
                    // Überprüfen ob linker und rechter Rand identisch sind. 
                    if (LeftBorderViewBoxWidth != RightBorderViewBoxWidth)
                    {
                        return;
                    }

                    // Welchen der beiden Ränder nutzen wir. sind sie gleich gut, dann den linken
                    double dblUsedBorderWidth = Math.Max(LeftBorderViewBoxWidth, RightBorderViewBoxWidth);

                    // Prüfen ob überhaupt berechnet werden kann
                    if (double.IsNaN(dblUsedBorderWidth) || dblUsedBorderWidth <= 0)
                    {
                        return;
                    }

                    // Originalbreite der Visualisierung nur ermitteln, solange sie noch nicht bekannt ist
                    if (this.VisuOriginalWidth < 0)
                    {
                        for (int vizIdx = 0; vizIdx < this.VizViewSingleton.VisualizationCount; vizIdx++)
                        {
                            if (this.VizViewSingleton.IsVisualizerInitialized(vizIdx))
                            {
                                this.VisuOriginalWidth = 2 * (int)VizViewSingleton.GetVisualizer(vizIdx).VisualizationImageSize.Width;
                            }
                        }
                    }

                    // Wenn die Visugröße noch nicht geladen ist überspringen
                    if (this.VisuOriginalWidth < 0)
                    {
                        return;
                    }

                    // Neuen Wert für die Breite des Spacers berechnen
                    dblSpacerWidth = ((LeftBorderViewBoxWidth + RightBorderViewBoxWidth) * m_OriginalCopSpacerWidth) / VisuOriginalWidth;

                    // Breite des cop-Spacer ändern und Neuberechnung des cop aufrufen
                    this.CopSpacerWidth = new GridLength(dblSpacerWidth);

                    // Neuberechnung des Cop
                    this.GenerateCOPSensorCoordinateMapping(SwitchedHorizontalPosition);

                    // Content is updated only after the new mapping exists.
                    for (int i = 0; i < m_arrCopCtrls.Length; i++)
                    {
                        m_arrCopCtrls[i].UpdateContent();
                    }
                }
            }
            catch (Exception)
            { 
            }
        }


        /// <summary>
        /// Event, kommt bei Änderung der ActualWidth und damit direkt auch bei Änderung der Höhe
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VisBorderViewBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each assignment triggers a spacer calculation. The first may return early because
            // the widths still differ, and the second completes it.
            LeftBorderViewBoxWidth = LeftBorderViewBox.ActualWidth;
            RightBorderViewBoxWidth = RightBorderViewBox.ActualWidth;

            // auf attribute ActualHeight wird nicht überwacht.
            LeftBorderViewBoxHeight = LeftBorderViewBox.ActualHeight;
            RightBorderViewBoxHeight = LeftBorderViewBox.ActualHeight;
        }

        #endregion

        #region Compare Recordings

        /// <summary>
        /// Bezeichung des Vergleichaufzeichnungsmodus (Referenz / Current) für Anzeige in der UI.
        /// ComparisionRecordingLabel ist leer falls die Anwendung nicht im Vergleichaufzeichnungsmodus ist.
        /// </summary>
        public string ComparisionRecordingLabel
        {
            get
            {
                // A label is shown while comparison mode is starting as well as while it is
                // running.
                if (this.VisuPressApp.IsComparisionModeRunning || this.VisuPressApp.IsComparisionModeStarting)
                {
                    if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                    {
                        return Properties.VisuPressMainWindow.ComparisionModeReference;
                    }
                    else if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                    {
                        return Properties.VisuPressMainWindow.ComparisionModeCurrent;
                    }
                }
                // Empty outside comparison mode, and also when the instance is neither a reference
                // nor a current recording.
                return "";
            }
        }
        #endregion
    }
}
