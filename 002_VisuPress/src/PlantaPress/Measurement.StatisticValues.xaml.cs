/*
 * Drives the statistic side of a two-sensor pressure page: it shows the maximum, average or
 * difference analysis frame, switches the centre-of-pressure diagram on from stored mass points,
 * shows or hides one side in both charts, labels the gait-profile Y axis and exposes per-side
 * current and overall figures for binding. In the per-side arrays, index 0 is left and 1 is right.
 * ShowTara picks raw or tared data in the analysis calls, the mass-point history, the automatic
 * scales and the overall properties, while a hidden side zeroes most current figures. Bindings
 * refresh only through NotifyPropertyChanged, so visibility changes and the refresh methods
 * re-raise whole batches of names.
 */
using Direct2D.Controls.Charts;
using Direct2D.Controls.PressureVisualization;
using Microsoft.Web.WebView2.Core;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Configuration;
using VisuPress.Logging;
using VisuPressPlugins;
using static Direct2D.Controls.PressureVisualization.D2DVisualizationCtrlCop2Sensors;
using static Direct2D.Controls.PressureVisualization.D2DVisualizationCtrlSensor;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, Talmevio.AppConstructionKit.AppPage.ITranslation, Talmevio.AppConstructionKit.AppPage.ILoadFiles, VisuPressPlugins.ISupportDataVisualization2Plugin, VisuPressPlugins.ISupportDataVisualizationPlugin, VisuPressPlugins.ISupportGeneralStatisticData2Plugin, VisuPressPlugins.ISupportGeneralStatisticDataPlugin, VisuPressPlugins.ISupportPageMenuIntegrationPlugin, VisuPressPlugins.ISupportMasterDataOperationPlugin, VisuPressPlugins.ISupportRecordDataOperationPlugin, VisuPressPlugins.ISupportRecordDataComparisionPlugin
    {
        #region VisuAPI v2020.09

        /// <summary>
        /// Zeigt den PressureFrame der maximale mittlere Druck über alle Sensoren hatte (wird dann im Viz-Bereich mit der Dimaxplatte gezeigt
        /// auch wenn die Viz aktuell auf was anderes steht - siehe Favoritenanzeige
        /// </summary>
        /// <returns></returns>
        private async Task<bool> AnalyseMaxPressureFrame()
        {
            // Shows the stored frame with the highest mean pressure as a Composite image and marks
            // the Maximum row of both statistic columns red. The result is whatever
            // ShowAnalyseFrame reports. The rows are highlighted even when it returns false, but
            // not when it throws, because the highlighting sits after the await in the same try
            // block. An exception from these steps is logged and reaches the caller only as false.
            bool bRes = false;

            try
            {
                // hinzugefügt am 03.03.2022 -> weil nur wenn Tare an ist gibt es ein Frame für tared
                if (ShowTara)
                {
                    bRes = await ShowAnalyseFrame(AnalyseFrameType.MaxPressureFrameTared, VisualizationImageType.Composite);
                }
                else
                {
                    bRes = await ShowAnalyseFrame(AnalyseFrameType.MaxPressureFrameRaw, VisualizationImageType.Composite); // bei Vollbild aktualisieren
                }

                SetStatisticViewRowHighlighting(StatisticViewRow.Maximum, 0, new SolidColorBrush(Colors.Red));   // left
                SetStatisticViewRowHighlighting(StatisticViewRow.Maximum, 1, new SolidColorBrush(Colors.Red));   // right
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("AnalyseMaxPressureFrame(...) failed!", e);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Zeigt den PressureFrame des gemittelten Frame mit den höchsten Werten 
        /// </summary>
        /// <returns></returns>
        private async Task<bool> AnalyseAvgPressureComputed()
        {
            // Same flow as the maximum analysis, but with the averaged frame, the Default image
            // type and the Average row highlighted in both columns. AnalyseCopDiagramComputed uses
            // this method to refresh the visualization before it turns the COP diagram on, so a
            // change here also changes that path.
            bool bRes = false;

            try
            {
                // hinzugefügt am 03.03.2022 -> weil nur wenn Tare an ist gibt es ein Frame für tared
                if (ShowTara)
                {
                    bRes = await ShowAnalyseFrame(AnalyseFrameType.AvgPressureFrameTared, VisualizationImageType.Default);
                }
                else
                {
                    bRes = await ShowAnalyseFrame(AnalyseFrameType.AvgPressureFrameRaw, VisualizationImageType.Default); // bei Vollbild aktualisieren
                }

                SetStatisticViewRowHighlighting(StatisticViewRow.Average, 0, new SolidColorBrush(Colors.Red));   // left
                SetStatisticViewRowHighlighting(StatisticViewRow.Average, 1, new SolidColorBrush(Colors.Red));   // right
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("AnalyseAvgPressureComputed(...) failed!", e);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Difference analysis: picks the tared or raw difference frame by ShowTara and shows it
        /// with the Default image type. Unlike the maximum and average analyses it highlights no
        /// statistic row, so any highlighting set earlier is left as it is.
        /// </summary>
        private async Task<bool> AnalyseDiffPressureComputed()
        {
            bool bRes = false;

            try
            {
                // hinzugefügt am 03.03.2022 -> weil nur wenn Tare an ist gibt es ein Frame für tared
                if (ShowTara)
                {
                    bRes = await ShowAnalyseFrame(AnalyseFrameType.DiffPressureFrameTared, VisualizationImageType.Default);
                }
                else
                {
                    bRes = await ShowAnalyseFrame(AnalyseFrameType.DiffPressureFrameRaw, VisualizationImageType.Default); // bei Vollbild aktualisieren
                }
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("AnalyseDiffPressureComputed(...) failed!", e);
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Will be also triggered when changing tare state (so exchanging data)!
        /// </summary>
        /// <returns></returns>
        private async Task<bool> AnalyseCopDiagramComputed()
        {
            // Runs the average analysis first and then assigns true to BlendInCOPDiagram, whose
            // setter loads the mass points of the current tare state into each COP control. The
            // assignment happens whatever the average analysis returned, because
            // AnalyseAvgPressureComputed catches its own exceptions and reports failure only as
            // false. The value returned here is that analysis result.
            bool bRes = false;

            try
            {
                bRes = await AnalyseAvgPressureComputed(); // über den normalen Pfad aktualisieren (und monitor prüfen)
                // Assigning true persists the COP choice in GeneralSettings, but it only fills the
                // controls while play mode runs with both sensors defined.
                BlendInCOPDiagram = true;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("AnalyseDiffPressureComputed(...) failed!", e);
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// The getter reads ShowMasspoints of each COP control in turn and keeps only the last one.
        /// With control A true and B false it returns false, and with no controls it returns false.
        /// The setter works on the controls only in play mode, with a current record that has
        /// device-set info and both sensors 0 and 1 defined.
        /// </summary>
        public bool BlendInCOPDiagram
        {
            get
            {
                bool bRes = false;
                foreach (D2DVisualizationCtrlCop2Sensors visualizationCop2Sensors in CopCtrls)
                {
                    bRes = visualizationCop2Sensors.ShowMasspoints;
                }
                return bRes;
            }
            set
            {
                // Outside play mode, or without a record or device-set info, the controls are left
                // alone and the value is only stored in the settings and announced below.
                if (IsPlayModeRunning && CurrentDataRecord != null && CurrentDataRecord.DeviceSetInfo != null)
                {
                    // muss zwei Sensoren geben um das COP Diagram anzuzeigen
                    if (!CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(0) || !CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(1))
                        return;
                    // A missing sensor has already left the setter above, which skips both the
                    // settings write and the notification at its end. Only true touches the
                    // controls; false falls through to the settings write without changing any
                    // control.
                    if (value)
                    {
                        // The loop runs to CopCtrls.Length and skips null entries. The index i is
                        // also handed to SetCopDisplayStyle so that it addresses the same control
                        // whose history was just filled.
                        for (int i = 0; i < CopCtrls.Length; i++)
                        {
                            // Every control receives the same full point set of the chosen tare
                            // state. AddRange appends, so the Clear before it is what stops a
                            // repeated call, such as one after a tare switch, from stacking two
                            // sets of points.
                            if (CopCtrls != null && CopCtrls[i] != null)
                            {
                                // Masspunkthistory löschen (alte Daten zeigen)
                                CopCtrls[i].MasspointHistory.Clear();
                                // Daten ziehen
                                if (ShowTara)
                                {
                                    CopCtrls[i].MasspointHistory.AddRange(m_arrAnalyseAllSensorsMassPointsTared);
                                }
                                else
                                {
                                    CopCtrls[i].MasspointHistory.AddRange(m_arrAnalyseAllSensorsMassPointsRaw);
                                }

                                // Cop Diagram ein/ausschalten
                                SetCopDisplayStyle(i, value, 2.0f, false, value);
                            }
                        }
                    }
                }
                // Reached on every path except the missing-sensor return, including when play mode
                // is off, so the selection is kept even when no control could be updated.
                GeneralSettings.IsShowCOPDiagramSelected = value;
                NotifyPropertyChanged("BlendInCOPDiagram");
            }
        }

        #endregion VisuAPI v2020.09

        #region Scaling

        /// <summary>
        /// Zeigt alle GaitProfile-Charts immer an (wenn ein Messverlauf wiederholt geladen wird sind manchmal die Charts ausgeblendet (z.B. im Multiview)
        /// </summary>
        private void ShowAllDeviceValuesInCharts()
        {
            // im Nachgang des löschen einer Messrunde, kann der Monitor eine oder beide Seiten im Aktiv-Status speichern, als nächstes wird der Monitor nicht mehr
            // als aktiv gekennzeichnet (sind dann im Multiview aber noch vorhanden). Das führt zu "komisch" aussehenden Multiview Anzeigen,
            // weil in den Charts die alten Kurven nicht wieder angezeigt werden, obwohl der Monitor aktiv gekennzeichnet ist...
            // Workaround: alle Charts immer anzeigen
            ShowLeftValues = true;
            // Both setters raise their notifications even when the flag was already true, so this
            // call also makes every bound per-side value re-read. The chart data sources are only
            // re-shown for a side that was actually hidden.
            ShowRightValues = true;
        }

        /// <summary>
        /// true = linke Daten-Ausgabe ist sichtbar
        /// false = linke Daten-Ausgabe ist ausgeblendet
        /// </summary>
        public bool ShowLeftValues
        {
            get
            {
                return m_bShowLeftValues;
            }
            // Sensor index 0 ties this setter to the left data source in GaitProfileChartCtrl and
            // ChartPreviewCtrl. The charts and LeftVisVisibility change only when the flag really
            // changes. The notifications below run on every assignment, because most Left current
            // getters return 0 while the side is hidden and must be re-read after a switch.
            set
            {
                int iSensor = 0;
                if (m_bShowLeftValues != value)
                {
                    m_bShowLeftValues = value;
                    if (this.m_bShowLeftValues == true)
                    {
                        this.GaitProfileChartCtrl.ShowDataSource(iSensor);
                        this.ChartPreviewCtrl.ShowDataSource(iSensor);
                        LeftVisVisibility = Visibility.Visible;
                    }
                    else
                    {
                        this.GaitProfileChartCtrl.HideDataSource(iSensor);
                        this.ChartPreviewCtrl.HideDataSource(iSensor);
                        // Hidden, unlike Collapsed, keeps the layout space of the left visual, so
                        // switching a side off does not reflow the page.
                        LeftVisVisibility = Visibility.Hidden;
                    }
                }
                NotifyPropertyChanged("ShowLeftValues");
                NotifyPropertyChanged("LeftCurrentAvgPressure");
                NotifyPropertyChanged("LeftCurrentAvgPressureArea");
                NotifyPropertyChanged("LeftCurrentAvgPressureAreaCM2");
                NotifyPropertyChanged("LeftCurrentMaxPressure");
                NotifyPropertyChanged("LeftCurrentMinPressure");

                // Am 17.06.2019 hinzugefügt
                // Erleichterte Darstellung im Vergleich-Modus
                if (VisuPressApp.IsComparisionModeRunning)
                {
                    // Comparison-mode names are raised only while that mode runs; outside it, this
                    // setter does not refresh their bindings.
                    NotifyPropertyChanged("LeftComparisionCurrentAvgPressure");
                    NotifyPropertyChanged("LeftComparisionCurrentAvgPressureArea");
                    NotifyPropertyChanged("LeftComparisionCurrentAvgPressureAreaCM2");
                    NotifyPropertyChanged("LeftComparisionCurrentMaxPressure");
                    NotifyPropertyChanged("LeftComparisionCurrentMinPressure");

                    NotifyPropertyChanged("LeftComparisionCurrentAvgPressureDiff");
                    NotifyPropertyChanged("LeftComparisionCurrentAvgPressureAreaDiff");
                    NotifyPropertyChanged("LeftComparisionCurrentAvgPressureAreaCM2Diff");
                    NotifyPropertyChanged("LeftComparisionCurrentMaxPressureDiff");
                    NotifyPropertyChanged("LeftComparisionCurrentMinPressureDiff");
                }
            }
        }
        /// <summary>
        /// true = rechte Daten-Ausgabe ist sichtbar
        /// false = rechte Daten-Ausgabe ist ausgeblendet
        /// </summary>
        public bool ShowRightValues
        {
            get
            {
                return m_bShowRightValues;
            }
            // Mirror of ShowLeftValues for sensor index 1: the charts and RightVisVisibility
            // follow only a real change, while the notifications follow every assignment.
            set
            {
                int iSensor = 1;
                if (m_bShowRightValues != value)
                {
                    m_bShowRightValues = value;
                    if (this.m_bShowRightValues == true)
                    {
                        this.GaitProfileChartCtrl.ShowDataSource(iSensor);
                        this.ChartPreviewCtrl.ShowDataSource(iSensor);
                        RightVisVisibility = Visibility.Visible;
                    }
                    else
                    {
                        this.GaitProfileChartCtrl.HideDataSource(iSensor);
                        this.ChartPreviewCtrl.HideDataSource(iSensor);
                        RightVisVisibility = Visibility.Hidden;
                    }
                }
                NotifyPropertyChanged("ShowRightValues");
                NotifyPropertyChanged("RightCurrentAvgPressure");
                NotifyPropertyChanged("RightCurrentAvgPressureArea");
                NotifyPropertyChanged("RightCurrentAvgPressureAreaCM2");
                NotifyPropertyChanged("RightCurrentMaxPressure");
                NotifyPropertyChanged("RightCurrentMinPressure");

                // Am 17.06.2019 hinzugefügt
                // Erleichterte Darstellung im Vergleich-Modus
                if (VisuPressApp.IsComparisionModeRunning)
                {
                    NotifyPropertyChanged("RightComparisionCurrentAvgPressure");
                    NotifyPropertyChanged("RightComparisionCurrentAvgPressureArea");
                    NotifyPropertyChanged("RightComparisionCurrentAvgPressureAreaCM2");
                    NotifyPropertyChanged("RightComparisionCurrentMaxPressure");
                    NotifyPropertyChanged("RightComparisionCurrentMinPressure");

                    NotifyPropertyChanged("RightComparisionCurrentAvgPressureDiff");
                    NotifyPropertyChanged("RightComparisionCurrentAvgPressureAreaDiff");
                    NotifyPropertyChanged("RightComparisionCurrentAvgPressureAreaCM2Diff");
                    NotifyPropertyChanged("RightComparisionCurrentMaxPressureDiff");
                    NotifyPropertyChanged("RightComparisionCurrentMinPressureDiff");
                }
            }
        }
        /// <summary>
        /// Anzahl der dargestellten Frames für die linke Seite (Letztes Frame wird dazu addiert)
        /// </summary>
        public ulong LeftFrameCounter { get; set; }

        /// <summary>
        /// Anzahl der dargestellten Frames für die rechte Seite (Letztes Frame wird dazu addiert)
        /// </summary>
        public ulong RightFrameCounter { get; set; }

        /// <summary>
        /// Skalierung der Y-Achse im GaitProfile Diagramm (aktuell die obere Skalierungsmarke)
        /// </summary>
        public float MaxValueGaitProfile
        {
            get { return m_MaxValueGaitProfile; }
            // Stores the new top of the scale and rewrites all three Y-axis labels as 0, half and
            // top, each with two decimals and the pressure unit. For 300 the labels read 0.00,
            // 150.00 and 300.00 followed by the unit, using the decimal separator of the current
            // culture. The labels change whether or not tare is shown, unlike in
            // MaxTaredValueGaitProfile.
            set
            {
                m_MaxValueGaitProfile = value;
                String sTextLowValue = (0).ToString("F2") + " " + PressureUnitText;
                String sTextMediumValue = (m_MaxValueGaitProfile / 2).ToString("F2") + " " + PressureUnitText;
                String sTextHighValue = m_MaxValueGaitProfile.ToString("F2") + " " + PressureUnitText;

                GaitProfileChartCtrl.SetYAxisLabels(sTextLowValue, sTextMediumValue, sTextHighValue);

                NotifyPropertyChanged("FramePositionMargin"); // Cursor muss an der Stelle bleiben wo das Diagramm endet...
                NotifyPropertyChanged("PreviewChartMargin");  // Cursor muss an der Stelle bleiben wo das Diagramm endet...
                NotifyPropertyChanged("MaxValueGaitProfile");
            }
        }

        /// <summary>
        /// Skalierung der Y-Achse im GaitProfile Diagramm (aktuell die obere Skalierungsmarke)
        /// </summary>
        public float MaxTaredValueGaitProfile
        {
            get { return m_MaxTaredValueGaitProfile; }
            // Always stores the value, but updates the labels and raises notifications, including
            // its own name, only while tare is shown. If it is set with tare off, the stored value
            // stays unannounced and the axis keeps the labels last written by either setter. Same
            // label layout as MaxValueGaitProfile: 80 gives 0.00, 40.00 and 80.00.
            set
            {
                m_MaxTaredValueGaitProfile = value;
                if (ShowTara == true)
                {
                    String sTextLowValue = (0).ToString("F2") + " " + PressureUnitText;
                    String sTextMediumValue = (m_MaxTaredValueGaitProfile / 2).ToString("F2") + " " + PressureUnitText;
                    String sTextHighValue = m_MaxTaredValueGaitProfile.ToString("F2") + " " + PressureUnitText;

                    GaitProfileChartCtrl.SetYAxisLabels(sTextLowValue, sTextMediumValue, sTextHighValue);

                    NotifyPropertyChanged("FramePositionMargin"); // Cursor muss an der Stelle bleiben wo das Diagramm endet...
                    NotifyPropertyChanged("PreviewChartMargin");  // Cursor muss an der Stelle bleiben wo das Diagramm endet...
                    NotifyPropertyChanged("MaxTaredValueGaitProfile");
                }
            }
        }

        /// <summary>
        /// Aktualisiert die obere Max-Skala an den Maxwert (wenn AutomaticModeMaxButton == true)
        /// </summary>
        private void UpdateMaxScale()
        {
            // Runs only in automatic max mode. Takes the largest entry of the tared or raw overall
            // maxima, rounds it to one decimal with banker's rounding and writes MAXSCALE on the
            // UI thread. For example, 12.25 becomes 12.2 and 12.75 becomes 12.8, since a tie goes
            // to the even last digit.
            if (AutoMaxScale == true)
            {
                if (ShowTara == true)
                {
                    // Dispatcher.Invoke waits until the delegate has run, so MAXSCALE is already
                    // set when this method returns. DataBind priority queues it behind
                    // Normal-priority work and ahead of rendering.
                    Dispatcher.Invoke(() => MAXSCALE = (float)Math.Round(m_TaredOverallMaxPressure.Max(), 1, MidpointRounding.ToEven), DispatcherPriority.DataBind);
                }
                else
                {
                    Dispatcher.Invoke(() => MAXSCALE = (float)Math.Round(m_RawOverallMaxPressure.Max(), 1, MidpointRounding.ToEven), DispatcherPriority.DataBind);
                }
            }
        }

        /// <summary>
        /// Aktualisiert die obere Min-Skala an den Maxwert (wenn AutomaticModeMinButton == true)
        /// </summary>
        private void UpdateMinScale()
        {
            // Counterpart for the lower bound: in automatic min mode, the smallest tared or raw
            // overall minimum is rounded the same way and written to MINSCALE on the UI thread, so
            // 2.75 becomes 2.8.
            if (AutoMinScale == true)
            {
                if (ShowTara == true)
                {
                    Dispatcher.Invoke(() => MINSCALE = (float)Math.Round(m_TaredOverallMinPressure.Min(), 1, MidpointRounding.ToEven), DispatcherPriority.DataBind);
                }
                else
                {
                    Dispatcher.Invoke(() => MINSCALE = (float)Math.Round(m_RawOverallMinPressure.Min(), 1, MidpointRounding.ToEven), DispatcherPriority.DataBind);
                }
            }
        }

        /// <summary>
        /// Alle aktuellen Statistik-Daten aktualisieren
        /// </summary>
        private void RefreshCurrentStatistic()
        {
            // Re-raises every current per-side figure, then the comparison set only while
            // comparison mode runs. The total-pressure and percent properties are not in this
            // list; their own setters announce them.
            NotifyPropertyChanged("LeftCurrentAvgPressure");
            NotifyPropertyChanged("LeftCurrentAvgPressureArea");
            NotifyPropertyChanged("LeftCurrentAvgPressureAreaCM2");
            NotifyPropertyChanged("LeftCurrentMaxPressure");
            NotifyPropertyChanged("LeftCurrentMinPressure");

            NotifyPropertyChanged("RightCurrentAvgPressure");
            NotifyPropertyChanged("RightCurrentAvgPressureArea");
            NotifyPropertyChanged("RightCurrentAvgPressureAreaCM2");
            NotifyPropertyChanged("RightCurrentMaxPressure");
            NotifyPropertyChanged("RightCurrentMinPressure");

            // Am 17.06.2019 hinzugefügt
            // Erleichterte Darstellung im Vergleich-Modus
            if (VisuPressApp.IsComparisionModeRunning)
            {
                NotifyPropertyChanged("LeftComparisionCurrentAvgPressure");
                NotifyPropertyChanged("LeftComparisionCurrentAvgPressureArea");
                NotifyPropertyChanged("LeftComparisionCurrentAvgPressureAreaCM2");
                NotifyPropertyChanged("LeftComparisionCurrentMaxPressure");
                NotifyPropertyChanged("LeftComparisionCurrentMinPressure");

                NotifyPropertyChanged("RightComparisionCurrentAvgPressure");
                NotifyPropertyChanged("RightComparisionCurrentAvgPressureArea");
                NotifyPropertyChanged("RightComparisionCurrentAvgPressureAreaCM2");
                NotifyPropertyChanged("RightComparisionCurrentMaxPressure");
                NotifyPropertyChanged("RightComparisionCurrentMinPressure");

                NotifyPropertyChanged("LeftComparisionCurrentAvgPressureDiff");
                NotifyPropertyChanged("LeftComparisionCurrentAvgPressureAreaDiff");
                NotifyPropertyChanged("LeftComparisionCurrentAvgPressureAreaCM2Diff");
                NotifyPropertyChanged("LeftComparisionCurrentMaxPressureDiff");
                NotifyPropertyChanged("LeftComparisionCurrentMinPressureDiff");

                NotifyPropertyChanged("RightComparisionCurrentAvgPressureDiff");
                NotifyPropertyChanged("RightComparisionCurrentAvgPressureAreaDiff");
                NotifyPropertyChanged("RightComparisionCurrentAvgPressureAreaCM2Diff");
                NotifyPropertyChanged("RightComparisionCurrentMaxPressureDiff");
                NotifyPropertyChanged("RightComparisionCurrentMinPressureDiff");
            }
        }

        // mittlerer Druck
        public float LeftCurrentAvgPressure
        {
            // Index 0 holds the left value. The getter reports 0 while the left side is hidden,
            // but the setter stores regardless, so the value reappears once ShowLeftValues turns
            // true and re-raises this name.
            get
            {
                if (ShowLeftValues == false) return 0.0f;
                return m_CurrentAvgPressure[0];
            }
            set
            {
                m_CurrentAvgPressure[0] = value;
                NotifyPropertyChanged("LeftCurrentAvgPressure");
            }
        }
        /// <summary>
        /// Right side, index 1, with the same hidden-side rule as the left.
        /// </summary>
        public float RightCurrentAvgPressure
        {
            get
            {
                if (ShowRightValues == false) return 0.0f;
                return m_CurrentAvgPressure[1];
            }
            set
            {
                m_CurrentAvgPressure[1] = value;
                NotifyPropertyChanged("RightCurrentAvgPressure");
            }
        }

        // Summierung des Drucks über alle druckbeaufschlagte Sensoren
        public double LeftCurrentTtlPressure
        {
            // Summed pressure of the left sensor, stored at index 0 and read as 0 while the left
            // side is hidden. The setter also raises the matching percent name, since that percent
            // is computed from this value.
            get
            {
                if (ShowLeftValues == false) return 0.0;
                return m_CurrentTtlPressure[0];
            }
            set
            {
                m_CurrentTtlPressure[0] = value;
                NotifyPropertyChanged("LeftCurrentTtlPressure");
                NotifyPropertyChanged("LeftCurrentTtlPressurePercent");
            }
        }
        /// <summary>
        /// Front and back parts of the left total follow the same hidden-side rule, and each setter
        /// re-raises its own percent name.
        /// </summary>
        public double LeftCurrentTtlFrontPressure
        {
            get
            {
                if (ShowLeftValues == false) return 0.0;
                return m_CurrentTtlFrontPressure[0];
            }
            set
            {
                m_CurrentTtlFrontPressure[0] = value;
                NotifyPropertyChanged("LeftCurrentTtlFrontPressure");
                NotifyPropertyChanged("LeftCurrentTtlFrontPressurePercent");
            }
        }
        public double LeftCurrentTtlBackPressure
        {
            get
            {
                if (ShowLeftValues == false) return 0.0;
                return m_CurrentTtlBackPressure[0];
            }
            set
            {
                m_CurrentTtlBackPressure[0] = value;
                NotifyPropertyChanged("LeftCurrentTtlBackPressure");
                NotifyPropertyChanged("LeftCurrentTtlBackPressurePercent");
            }
        }

        /// <summary>
        /// Right-side totals use index 1 of the same arrays and read as 0 while the right side is
        /// hidden.
        /// </summary>
        public double RightCurrentTtlPressure
        {
            get
            {
                if (ShowRightValues == false) return 0.0;
                return m_CurrentTtlPressure[1];
            }
            set
            {
                m_CurrentTtlPressure[1] = value;
                NotifyPropertyChanged("RightCurrentTtlPressure");
                NotifyPropertyChanged("RightCurrentTtlPressurePercent");
            }
        }
        public double RightCurrentTtlFrontPressure
        {
            get
            {
                if (ShowRightValues == false) return 0.0;
                return m_CurrentTtlFrontPressure[1];
            }
            set
            {
                m_CurrentTtlFrontPressure[1] = value;
                NotifyPropertyChanged("RightCurrentTtlFrontPressure");
                NotifyPropertyChanged("RightCurrentTtlFrontPressurePercent");
            }
        }
        public double RightCurrentTtlBackPressure
        {
            get
            {
                if (ShowRightValues == false) return 0.0;
                return m_CurrentTtlBackPressure[1];
            }
            set
            {
                m_CurrentTtlBackPressure[1] = value;
                NotifyPropertyChanged("RightCurrentTtlBackPressure");
                NotifyPropertyChanged("RightCurrentTtlBackPressurePercent");
            }
        }

        /// <summary>
        /// Left share of the combined total of both sides, in percent: with left 300 and right 200
        /// it gives 100 * 300 / 500 = 60. Both totals are read through their getters, so a hidden
        /// right side counts as 0 and the left share becomes 100. A zero combined total returns 0
        /// instead of dividing by zero, and so does a hidden left side.
        /// </summary>
        public double LeftCurrentTtlPressurePercent
        {
            get
            {
                if ((ShowLeftValues == true) && (LeftCurrentTtlPressure + RightCurrentTtlPressure > 0))
                {
                    return 100 * LeftCurrentTtlPressure / (LeftCurrentTtlPressure + RightCurrentTtlPressure);
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Front part as a percent of the left total: a front of 120 in a total of 300 gives 40.
        /// Returns 0 when the left side is hidden or the total is not above 0.
        /// </summary>
        public double LeftCurrentTtlFrontPressurePercent
        {
            get
            {
                if (ShowLeftValues == true && LeftCurrentTtlPressure > 0)
                {
                    return 100 * LeftCurrentTtlFrontPressure / LeftCurrentTtlPressure;
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Same as the front percent, for the back part of the left total.
        /// </summary>
        public double LeftCurrentTtlBackPressurePercent
        {
            get
            {
                if (ShowLeftValues == true && LeftCurrentTtlPressure > 0)
                {
                    return 100 * LeftCurrentTtlBackPressure / LeftCurrentTtlPressure;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Right share of the combined total, mirroring the left percent. A hidden left side makes
        /// this 100, and with left 300 and right 200 it gives 40.
        /// </summary>
        public double RightCurrentTtlPressurePercent
        {
            get
            {
                if ((ShowRightValues == true) && (LeftCurrentTtlPressure + RightCurrentTtlPressure > 0))
                {
                    return 100 * RightCurrentTtlPressure / (LeftCurrentTtlPressure + RightCurrentTtlPressure);
                }
                return 0.0;
            }
        }
        /// <summary>
        /// The front and back percents of the right side divide by RightCurrentTtlPressure, with
        /// the same zero and hidden-side guards as on the left.
        /// </summary>
        public double RightCurrentTtlFrontPressurePercent
        {
            get
            {
                if (ShowRightValues == true && RightCurrentTtlPressure > 0)
                {
                    return 100 * RightCurrentTtlFrontPressure / RightCurrentTtlPressure;
                }
                return 0.0;
            }
        }
        public double RightCurrentTtlBackPressurePercent
        {
            get
            {
                if (ShowRightValues == true && RightCurrentTtlPressure > 0)
                {
                    return 100 * RightCurrentTtlBackPressure / RightCurrentTtlPressure;
                }
                return 0.0;
            }
        }

        // mittlere Anzahl der Sensorfelder die Druck anzeigen
        public int LeftCurrentAvgPressureArea
        {
            // Whole number of pressed cells for the left sensor at index 0. It reads as 0 while
            // hidden, and the setter stores the value either way.
            get
            {
                if (ShowLeftValues == false) return 0;
                return m_CurrentAvgPressureArea[0];
            }
            set
            {
                m_CurrentAvgPressureArea[0] = value;
                NotifyPropertyChanged("LeftCurrentAvgPressureArea");
            }
        }
        public int RightCurrentAvgPressureArea
        {
            get
            {
                if (ShowRightValues == false) return 0;
                return m_CurrentAvgPressureArea[1];
            }
            set
            {
                m_CurrentAvgPressureArea[1] = value;
                NotifyPropertyChanged("RightCurrentAvgPressureArea");
            }
        }

        // mittlere Anzahl der Sensorfelder die Druck anzeigen als reale Flächeninformation
        public double LeftCurrentAvgPressureAreaCM2
        {
            // Area in square centimetres at index 0, kept apart from the cell count. The two are
            // set independently, and each setter raises only its own name.
            get
            {
                if (ShowLeftValues == false) return 0;
                return m_CurrentAvgPressureAreaCM2[0];
            }
            set
            {
                m_CurrentAvgPressureAreaCM2[0] = value;
                NotifyPropertyChanged("LeftCurrentAvgPressureAreaCM2");
            }
        }
        public double RightCurrentAvgPressureAreaCM2
        {
            get
            {
                if (ShowRightValues == false) return 0;
                return m_CurrentAvgPressureAreaCM2[1];
            }
            set
            {
                m_CurrentAvgPressureAreaCM2[1] = value;
                NotifyPropertyChanged("RightCurrentAvgPressureAreaCM2");
            }
        }

        // maximaler Druck der bei einem Sensorfeld gemessen wird
        public float LeftCurrentMaxPressure
        {
            // Peak cell pressure for the left side at index 0; reads as 0 while hidden.
            get
            {
                if (ShowLeftValues == false) return 0;
                return m_CurrentMaxPressure[0];
            }
            set
            {
                m_CurrentMaxPressure[0] = value;
                NotifyPropertyChanged("LeftCurrentMaxPressure");
            }
        }
        public float RightCurrentMaxPressure
        {
            get
            {
                if (ShowRightValues == false) return 0;
                return m_CurrentMaxPressure[1];
            }
            set
            {
                m_CurrentMaxPressure[1] = value;
                NotifyPropertyChanged("RightCurrentMaxPressure");
            }
        }

        // minimaler Druck der bei einem Sensorfeld gemessen wird
        public float LeftCurrentMinPressure
        {
            get
            {
                // soll immer angezeigt werden (weil Messrunden so auch korrekt dargestellt/ übereinander gelegt werden können
                return m_CurrentMinPressure[0];
            }
            set
            {
                m_CurrentMinPressure[0] = value;
                NotifyPropertyChanged("LeftCurrentMinPressure");
            }
        }
        /// <summary>
        /// Returns 0 while the right side is hidden; the stored value at index 1 is kept.
        /// </summary>
        public float RightCurrentMinPressure
        {
            get
            {
                if (ShowRightValues == false) return 0;
                return m_CurrentMinPressure[1];
            }
            set
            {
                m_CurrentMinPressure[1] = value;
                NotifyPropertyChanged("RightCurrentMinPressure");
            }
        }

        /// <summary>
        /// Alle Overall-Statistik-Daten aktualisieren
        /// </summary>
        private void RefreshOverallStatistic()
        {
            // Re-raises the overall figures of both sides, including the total percents that
            // RefreshCurrentStatistic leaves out for current values, and the comparison overall
            // set only in comparison mode. Because the overall getters switch source with
            // ShowTara, a change of tare state needs this call before bound fields show the other
            // set.
            NotifyPropertyChanged("LeftOverallAvgPressure");
            NotifyPropertyChanged("LeftOverallTtlPressurePercent");
            NotifyPropertyChanged("LeftOverallTtlFrontPressurePercent");
            NotifyPropertyChanged("LeftOverallTtlBackPressurePercent");
            NotifyPropertyChanged("LeftOverallAvgPressureArea");
            NotifyPropertyChanged("LeftOverallAvgPressureAreaCM2");
            NotifyPropertyChanged("LeftOverallMaxPressure");
            NotifyPropertyChanged("LeftOverallMinPressure");

            NotifyPropertyChanged("RightOverallAvgPressure");
            NotifyPropertyChanged("RightOverallTtlPressurePercent");
            NotifyPropertyChanged("RightOverallTtlFrontPressurePercent");
            NotifyPropertyChanged("RightOverallTtlBackPressurePercent");
            NotifyPropertyChanged("RightOverallAvgPressureArea");
            NotifyPropertyChanged("RightOverallAvgPressureAreaCM2");
            NotifyPropertyChanged("RightOverallMaxPressure");
            NotifyPropertyChanged("RightOverallMinPressure");

            // Am 17.06.2019 hinzugefügt
            // Erleichterte Darstellung im Vergleich-Modus
            if (VisuPressApp.IsComparisionModeRunning)
            {
                NotifyPropertyChanged("LeftComparisionOverallAvgPressure");
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureArea");
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureAreaCM2");
                NotifyPropertyChanged("LeftComparisionOverallMaxPressure");
                NotifyPropertyChanged("LeftComparisionOverallMinPressure");

                NotifyPropertyChanged("RightComparisionOverallAvgPressure");
                NotifyPropertyChanged("RightComparisionOverallAvgPressureArea");
                NotifyPropertyChanged("RightComparisionOverallAvgPressureAreaCM2");
                NotifyPropertyChanged("RightComparisionOverallMaxPressure");
                NotifyPropertyChanged("RightComparisionOverallMinPressure");

                NotifyPropertyChanged("LeftComparisionOverallAvgPressureDiff");
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureAreaDiff");
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureAreaCM2Diff");
                NotifyPropertyChanged("LeftComparisionOverallMaxPressureDiff");
                NotifyPropertyChanged("LeftComparisionOverallMinPressureDiff");

                NotifyPropertyChanged("RightComparisionOverallAvgPressureDiff");
                NotifyPropertyChanged("RightComparisionOverallAvgPressureAreaDiff");
                NotifyPropertyChanged("RightComparisionOverallAvgPressureAreaCM2Diff");
                NotifyPropertyChanged("RightComparisionOverallMaxPressureDiff");
                NotifyPropertyChanged("RightComparisionOverallMinPressureDiff");
            }
        }

        // gesamt-mittlerer Druck
        public float LeftOverallAvgPressure
        {
            // Reads the tared or raw overall mean at index 0, depending on ShowTara. Unlike the
            // current figures it ignores ShowLeftValues, so it still shows for a hidden side. The
            // setter writes only the array of the present tare state: set 5 with tare on, and
            // after tare is turned off the getter returns the raw value, not 5.
            get
            {
                if (ShowTara == true)
                {
                    return m_TaredOverallAvgPressure[0];
                }
                else
                {
                    return m_RawOverallAvgPressure[0];
                }
            }
            set
            {
                if (ShowTara == true)
                {
                    m_TaredOverallAvgPressure[0] = value;
                }
                else
                {
                    m_RawOverallAvgPressure[0] = value;
                }
                NotifyPropertyChanged("LeftOverallAvgPressure");
            }
        }
        /// <summary>
        /// Right-side overall mean at index 1, with the same tare-dependent read and write.
        /// </summary>
        public float RightOverallAvgPressure
        {
            get
            {
                if (ShowTara == true)
                {
                    return m_TaredOverallAvgPressure[1];
                }
                else
                {
                    return m_RawOverallAvgPressure[1];
                }
            }
            set
            {
                if (ShowTara == true)
                {
                    m_TaredOverallAvgPressure[1] = value;
                }
                else
                {
                    m_RawOverallAvgPressure[1] = value;
                }
                NotifyPropertyChanged("RightOverallAvgPressure");
            }
        }

        // gesamt-Summe des Drucks über alle druckbeaufschlagte Sensoren in Prozent
        public double LeftOverallTtlPressurePercent
        {
            // Overall share of the summed pressure for the left side. It is held as a stored
            // percent per tare state, not computed from totals as the current percent is.
            get
            {
                if (ShowTara == true)
                {
                    return m_TaredOverallTtlPressurePercent[0];
                }
                else
                {
                    return m_RawOverallTtlPressurePercent[0];
                }
            }
            set
            {
                if (ShowTara == true)
                {
                    m_TaredOverallTtlPressurePercent[0] = value;
                }
                else
                {
                    m_RawOverallTtlPressurePercent[0] = value;
                }
                NotifyPropertyChanged("LeftOverallTtlPressurePercent");
            }
        }
        /// <summary>
        /// Stored front percent of the left side for the active tare state; writing with tare on
        /// leaves the raw value untouched.
        /// </summary>
        public double LeftOverallTtlFrontPressurePercent
        {
            get
            {
                if (ShowTara == true)
                {
                    return m_TaredOverallTtlFrontPressurePercent[0];
                }
                else
                {
                    return m_RawOverallTtlFrontPressurePercent[0];
                }
            }
            set
            {
                if (ShowTara == true)
                {
                    m_TaredOverallTtlFrontPressurePercent[0] = value;
                }
                else
                {
                    m_RawOverallTtlFrontPressurePercent[0] = value;
                }
                NotifyPropertyChanged("LeftOverallTtlFrontPressurePercent");
            }
        }
        /// <summary>
        /// Back-percent counterpart, with the same storage rule per tare state.
        /// </summary>
        public double LeftOverallTtlBackPressurePercent
        {
            get
            {

                if (ShowTara == true)
                {
                    return m_TaredOverallTtlBackPressurePercent[0];
                }
                else
                {
                    return m_RawOverallTtlBackPressurePercent[0];
                }
            }
            set
            {
                if (ShowTara == true)
                {
                    m_TaredOverallTtlBackPressurePercent[0] = value;
                }
                else
                {
                    m_RawOverallTtlBackPressurePercent[0] = value;
                }
                NotifyPropertyChanged("LeftOverallTtlBackPressurePercent");
            }
        }

        /// <summary>
        /// Right-side overall percents use index 1 of the same tared and raw arrays as the left
        /// ones.
        /// </summary>
        public double RightOverallTtlPressurePercent
        {
            get
            {

                if (ShowTara == true)
                {
                    return m_TaredOverallTtlPressurePercent[1];
                }
                else
                {
                    return m_RawOverallTtlPressurePercent[1];
                }
            }
            set
            {
                if (ShowTara == true)
                {
                    m_TaredOverallTtlPressurePercent[1] = value;
                }
                else
                {
                    m_RawOverallTtlPressurePercent[1] = value;
                }
                NotifyPropertyChanged("RightOverallTtlPressurePercent");
            }
        }
        /// <summary>
        /// Right front percent at index 1, chosen by ShowTara like the others; its setter raises
        /// only its own name.
        /// </summary>
        public double RightOverallTtlFrontPressurePercent
        {
            get
            {

                if (ShowTara == true)
                {
                    return m_TaredOverallTtlFrontPressurePercent[1];
                }
                else
                {
                    return m_RawOverallTtlFrontPressurePercent[1];
                }
            }
            set
            {
                if (ShowTara == true)
                {
                    m_TaredOverallTtlFrontPressurePercent[1] = value;
                }
                else
                {
                    m_RawOverallTtlFrontPressurePercent[1] = value;
                }
                NotifyPropertyChanged("RightOverallTtlFrontPressurePercent");
            }
        }
        #endregion
    }
}
