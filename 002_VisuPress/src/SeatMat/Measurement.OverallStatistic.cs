/*
 * Makes one pass over every frame of the current data record, sensor by sensor, to build
 * whole-recording statistics. For each frame it adds into per-cell sum and maximum buffers, stores
 * a raw and a tared mass point, and builds a front-region FrameStatistic whose values feed the
 * gait profile lines and the running sums, minima and maxima. After the pass it turns sums into
 * averages, sets the color scale limits, and builds max, average and diff analysis frames per
 * sensor. It then rescales the gait profile lines to percent and copies the per-sensor results
 * into position-indexed arrays before calling RefreshOverallStatistic. It reads
 * m_arrClientsFrameSensorValueLine and m_arrFramesTimeKeyLine, which must already be filled; it
 * replaces CurrentDataRecord.SensorStatisticsFramesetsRaw and many m_Analyse_* fields, and it
 * reports progress on the wait screen.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using VisuPress.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VisuPressPlugins;


namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin, ISupportPageMenuIntegrationPlugin
    {


        #region Analyse/Dokumentation

        /// <summary>
        /// Berechnet den gesamt Statisik aller Frames, zwecks mittelwert berechung
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoadOverallStatistic()
        {
            // Any exception in the whole computation is logged and turned into a false result;
            // fields assigned before the failing step keep whatever values they were given up to
            // that point.
            try
            {
                // With zero frames the frame loop below does not run, every sum stays 0, and the
                // averaging at the end is skipped by its frameCountAll guard.
                int frameCountAll = CurrentDataRecord.FrameCount;
                int sensorCountAll = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; //Anzahl an Sensoren die ein Frame an Daten erzeugen
                int visualizationCountAll = VizViewSingleton.VisualizationCount;      //gesamt Anzahl an Visualizern
                // Integer division: for example, 2 sensors and 4 visualizers give 2 slots per
                // stream, and 2 sensors with 5 visualizers also give 2. A sensor count of 0 throws
                // DivideByZeroException, which the catch turns into false. The later steps of this
                // method write only slot 0 of each stream.
                int visPerStreamCount = visualizationCountAll / sensorCountAll;         //pro Sensor stehen X Visualizer zur Verfügung

                // One analysis frame per sensor. This method fills only the max, average and diff
                // arrays further down; the entries of the two currently-selected arrays stay null
                // here.
                m_Analyse_CurrentlySelectedFrameRaw = new MatrixSensorsAnalyseFrame[sensorCountAll];
                m_Analyse_CurrentlySelectedFrameTared = new MatrixSensorsAnalyseFrame[sensorCountAll];

                m_Analyse_MaxPressureFrameRaw = new MatrixSensorsAnalyseFrame[sensorCountAll];
                m_Analyse_MaxPressureFrameTared = new MatrixSensorsAnalyseFrame[sensorCountAll];
                m_Analyse_AvgPressureFrameRaw = new MatrixSensorsAnalyseFrame[sensorCountAll];
                m_Analyse_AvgPressureFrameTared = new MatrixSensorsAnalyseFrame[sensorCountAll];
                m_Analyse_DiffPressureFrameRaw = new MatrixSensorsAnalyseFrame[sensorCountAll];
                m_Analyse_DiffPressureFrameTared = new MatrixSensorsAnalyseFrame[sensorCountAll];
                // Indexed [sensor][slot]; holds the frame index at which the front-region max
                // pressure was highest, and it stays 0 if no frame is ever processed.
                m_FrameIndexWithMaxPressureSensorRaw = JaggedArray.CreateJaggedArray<int[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                m_FrameIndexWithMaxPressureSensorTared = JaggedArray.CreateJaggedArray<int[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                // Indexed [sensor][slot][frame]; the inner per-frame arrays are allocated in the
                // loop below.
                m_arrAnalyseSensorMassPointsRaw = new Point2F[sensorCountAll][][];
                m_arrAnalyseSensorMassPointsTared = new Point2F[sensorCountAll][][];

                // Per-sensor values are looked up once here so that the frame loop, which runs
                // once per frame and sensor, reuses them instead of querying the device set again.
                int[] arrSensorCellCount = new int[sensorCountAll];
                uint[] arrSensorSurfaceAreaInMM2 = new uint[sensorCountAll];
                int[] arrVisPosIdx = new int[sensorCountAll];
                uint[] arrVisualizationSurfaceAreaInMM2 = new uint[sensorCountAll];
                for (int streamIdx = 0; streamIdx < sensorCountAll; streamIdx++)
                {
                    arrSensorCellCount[streamIdx] = (int)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).MatrixSize;
                    arrSensorSurfaceAreaInMM2[streamIdx] = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorSurfaceAreaInMM2;
                    // The horizontal position selects the visualizer used for mass points and
                    // front cells, and later the slot in the m_*Overall* result arrays.
                    arrVisPosIdx[streamIdx] = (int)CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(streamIdx);
                    arrVisualizationSurfaceAreaInMM2[streamIdx] = VizViewSingleton.GetVisualizer(streamIdx).VisualizationSurfaceAreaInMM2;

                    m_arrAnalyseSensorMassPointsRaw[streamIdx] = new Point2F[visPerStreamCount][];
                    m_arrAnalyseSensorMassPointsTared[streamIdx] = new Point2F[visPerStreamCount][];

                    // Each slot gets one point per frame; entries no frame writes keep the default
                    // (0,0), unlike undefined mass points, which are written as (-1,-1).
                    for (int strVisIdx = 0; strVisIdx < visPerStreamCount; strVisIdx++)
                    {
                        m_arrAnalyseSensorMassPointsRaw[streamIdx][strVisIdx] = new Point2F[frameCountAll];
                        m_arrAnalyseSensorMassPointsTared[streamIdx][strVisIdx] = new Point2F[frameCountAll];
                    }
                }

                // GaitProfile
                m_arrClientFrameGaitProfileRawValuesLine = Helpers.JaggedArray.CreateJaggedArray<float[][][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount, (uint)CurrentDataRecord.FrameCount });
                // Gait profile lines, indexed [sensor][slot][frame], first receive the
                // front-region average pressure of each frame and are later rescaled to percent of
                // the overall maximum.
                m_arrClientFrameGaitProfileTaredValuesLine = Helpers.JaggedArray.CreateJaggedArray<float[][][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount, (uint)CurrentDataRecord.FrameCount });

                // recreate statistics if lost?
                CurrentDataRecord.SensorStatisticsFramesetsRaw = new SortedDictionary<DateTime, FrameStatistic>[sensorCountAll];

                // These per-cell buffers start as null and are allocated on the first frame in
                // which a sensor is defined, so a sensor that is never defined keeps a null entry.
                float[][] TmpFrameWithAvgPressureSensor = ArrayHelper.CreateAndInitArray<float[]>(sensorCountAll, null);
                float[][] FrameWithAvgPressureSensor = ArrayHelper.CreateAndInitArray<float[]>(sensorCountAll, null);
                float[][] FrameWithMaxPressureSensor = ArrayHelper.CreateAndInitArray<float[]>(sensorCountAll, null);
                float[][] FrameWithDiffPressureSensor = ArrayHelper.CreateAndInitArray<float[]>(sensorCountAll, null);

                // Accumulators per [sensor][slot]: sums and maxima start at 0, and minima are set
                // to float.MaxValue in the loop below.
                float[][] SensorOverallMaxAvgPressureRaw = JaggedArray.CreateJaggedArray<float[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                float[][] SensorOverallAvgPressureRaw = JaggedArray.CreateJaggedArray<float[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                int[][] SensorOverallAvgPressureAreaRaw = JaggedArray.CreateJaggedArray<int[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                float[][] SensorOverallAvgPressureAreaMM2Raw = JaggedArray.CreateJaggedArray<float[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                float[][] SensorOverallMaxPressureRaw = JaggedArray.CreateJaggedArray<float[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                float[][] SensorOverallMinPressureRaw = JaggedArray.CreateJaggedArray<float[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });

                float[][] SensorOverallMaxAvgPressureTared = JaggedArray.CreateJaggedArray<float[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                float[][] SensorOverallAvgPressureTared = JaggedArray.CreateJaggedArray<float[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                int[][] SensorOverallAvgPressureAreaTared = JaggedArray.CreateJaggedArray<int[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                float[][] SensorOverallAvgPressureAreaMM2Tared = JaggedArray.CreateJaggedArray<float[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                float[][] SensorOverallMaxPressureTared = JaggedArray.CreateJaggedArray<float[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                float[][] SensorOverallMinPressureTared = JaggedArray.CreateJaggedArray<float[][]>(new uint[] { (uint)sensorCountAll, (uint)visPerStreamCount });
                // Seeding minima with float.MaxValue lets the first Math.Min take the frame value;
                // slots that are never written are reset to 0 after the frame loop.
                for (int streamIdx = 0; streamIdx < sensorCountAll; streamIdx++)
                {
                    for (int strVisIdx = 0; strVisIdx < visPerStreamCount; strVisIdx++)
                    {
                        SensorOverallMinPressureRaw[streamIdx][strVisIdx] = float.MaxValue;
                        SensorOverallMinPressureTared[streamIdx][strVisIdx] = float.MaxValue;
                    }
                }

                // percOld holds the last reported percentage so that the wait screen is updated
                // only when the integer percentage rises.
                int percOld = 0;
                // Frame rate from record length and frame count: 500 frames over 10 000 ms give 20
                // ms per frame, so 1000 / 20 = 50. With zero frames the double division gives
                // infinity or NaN and does not throw.
                m_AvgCalcFrameRate = 1000.0 / (CurrentDataRecord.RecordLength.TotalMilliseconds / frameCountAll);
                for (int frameIdx = 0; frameIdx < frameCountAll; frameIdx++)
                {
                    // Integer percentage: frame 37 of 200 gives 3700 / 200 = 18. The loop never
                    // reaches 100, so the final message is sent after the loop.
                    int percNew = (100 * frameIdx / frameCountAll);
                    if (percNew > percOld)
                    {
                        // Awaiting the message change lets the wait screen redraw between frames;
                        // the resource string is formatted with the percentage.
                        await ChangeWaitScreenMessage(String.Format(GetPageStringResource("WaitScreenMsg_AnalyzingData"), percNew), 0, null);
                    }
                    percOld = percNew;

                    // Reset per frame. It is set only by a sensor that has a value line, and once
                    // set it is reused for the remaining sensors of the same frame.
                    DateTime? currFrameClientsTimeStamp = null;

                    for (int streamIdx = 0; streamIdx < sensorCountAll; streamIdx++)
                    {
                        // A missing or undefined sensor is skipped for this frame: no sums, no
                        // mass point, no statistic and no gait profile value are written for it.
                        if (CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx) != null && CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                        {
                            int currSensorCellCount = arrSensorCellCount[streamIdx];
                            uint currSensorSurfaceAreaInMM2 = arrSensorSurfaceAreaInMM2[streamIdx];
                            int currVisPosIdx = arrVisPosIdx[streamIdx];
                            uint currVisualizationSurfaceAreaInMM2 = arrVisualizationSurfaceAreaInMM2[streamIdx];
                            // Buffers are sized by the sensor's MatrixSize, which is the length
                            // that the Parallel.For over the frame values indexes into.
                            if (TmpFrameWithAvgPressureSensor[streamIdx] == null)
                                TmpFrameWithAvgPressureSensor[streamIdx] = new float[currSensorCellCount];

                            if (FrameWithAvgPressureSensor[streamIdx] == null)
                                FrameWithAvgPressureSensor[streamIdx] = new float[currSensorCellCount];

                            if (FrameWithMaxPressureSensor[streamIdx] == null)
                                FrameWithMaxPressureSensor[streamIdx] = new float[currSensorCellCount];

                            if (FrameWithDiffPressureSensor[streamIdx] == null)
                                FrameWithDiffPressureSensor[streamIdx] = new float[currSensorCellCount];

                            // Without a value line the frame is treated as an empty array, so the
                            // per-cell loop does nothing, and the statistic is computed from no
                            // values.
                            float[] currFrameClientsSensor = new float[0];
                            if (m_arrClientsFrameSensorValueLine[streamIdx] != null)
                            {
                                currFrameClientsSensor = m_arrClientsFrameSensorValueLine[streamIdx][frameIdx];
                                // Absolute timestamp is the record start plus this frame's offset,
                                // and it is the key used when the statistic is added to the record
                                // below.
                                currFrameClientsTimeStamp = CurrentDataRecord.TimeStamp + m_arrFramesTimeKeyLine[frameIdx];
                            }

                            // The frame is passed through ArrayHelper.FilterNegativeValues, and
                            // that result, not the original line, feeds the statistics, sums,
                            // maxima and mass points below.
                            float[] currFrameSensor = ArrayHelper.FilterNegativeValues(currFrameClientsSensor);
                            FrameStatistic currStatisticFrame = null;
                            // When m_ReCalculateStatistic is false the statistic stored in the
                            // record is reused. Otherwise a new one is built from the sensor's
                            // threshold parameters, and it stays null if those parameters are
                            // null.
                            if (!m_ReCalculateStatistic)
                            {
                                currStatisticFrame = CurrentDataRecord.GetStatisticForFrame(streamIdx, frameIdx);
                            }
                            else
                            {
                                if (CurrentDataRecord.SensorThresholdParameters[streamIdx] != null)
                                {
                                    currStatisticFrame = new FrameStatistic(currFrameSensor, CurrentDataRecord.SensorThresholdParameters[streamIdx], currSensorSurfaceAreaInMM2, null, -1);
                                }
                            }

                            // Fallback all-zero statistic that still carries the full sensor area,
                            // so that a statistic can be added for every defined sensor and frame.
                            if (currStatisticFrame == null)
                            {
                                currStatisticFrame = new FrameStatistic(0f, 0f, 0f, 0, 0, null);
                                currStatisticFrame.CompleteSensorAreaInMM2 = currSensorSurfaceAreaInMM2;
                            }

                            // The statistic is added to the record only when a timestamp exists,
                            // which requires a value line from this or an earlier sensor in this
                            // frame.
                            if (currFrameClientsTimeStamp.HasValue)
                            {
                                CurrentDataRecord.AddStatisticForFrame(streamIdx, currStatisticFrame, currFrameClientsTimeStamp.Value);
                            }

                            // Per-cell sum and running maximum over all frames. Each iteration
                            // writes only its own cell index. Maxima start at 0, so a cell that is
                            // never positive ends at 0.
                            Parallel.For(
                                0,
                                currFrameSensor.Length,
                                (sensorValIdx) =>
                                {
                                    TmpFrameWithAvgPressureSensor[streamIdx][sensorValIdx] += currFrameSensor[sensorValIdx];
                                    if (currFrameSensor[sensorValIdx] > FrameWithMaxPressureSensor[streamIdx][sensorValIdx])
                                    {
                                        FrameWithMaxPressureSensor[streamIdx][sensorValIdx] = currFrameSensor[sensorValIdx];
                                    }
                                });


                            // Only slot 0 of each stream is written during the frame pass.
                            int streamVisIndex = 0;

                            // The mass point is computed twice on the same filtered frame, once
                            // with the last argument false and once with it true; the two results
                            // go to the raw and tared arrays.
                            var raw = VizViewSingleton.GetVisualizer(currVisPosIdx).FastCalculateCurrentMasspoint(currFrameSensor, CurrentDataRecord.SensorThresholdParameters[streamIdx], false);
                            var tared = VizViewSingleton.GetVisualizer(currVisPosIdx).FastCalculateCurrentMasspoint(currFrameSensor, CurrentDataRecord.SensorThresholdParameters[streamIdx], true);
                            // if masspoint undefined write in an error value for analysis (error not writing in chart)
                            if (raw.HasValue)
                            {
                                m_arrAnalyseSensorMassPointsRaw[streamIdx][streamVisIndex][frameIdx] = new Point2F((float)raw.Value.X, (float)raw.Value.Y);
                            }
                            else
                            {
                                m_arrAnalyseSensorMassPointsRaw[streamIdx][streamVisIndex][frameIdx] = new Point2F(-1.0f, -1.0f);
                            }

                            if (tared.HasValue)
                            {
                                m_arrAnalyseSensorMassPointsTared[streamIdx][streamVisIndex][frameIdx] = new Point2F((float)tared.Value.X, (float)tared.Value.Y);
                            }
                            else
                            {
                                m_arrAnalyseSensorMassPointsTared[streamIdx][streamVisIndex][frameIdx] = new Point2F(-1.0f, -1.0f);
                            }

                            // GaitProfile
                            FrameStatistic currFrontFrameStatistic = new FrameStatistic(currFrameSensor, CurrentDataRecord.SensorThresholdParameters[streamIdx], currSensorSurfaceAreaInMM2, null, VizViewSingleton.GetVisualizer(currVisPosIdx).FrontCellsStartIndex);

                            // The front-region statistic, built just above from the cells starting
                            // at the visualizer's FrontCellsStartIndex, drives the gait profile
                            // and every overall sum, minimum and maximum below.
                            if (currFrontFrameStatistic == null)
                            {
                                currFrontFrameStatistic = new FrameStatistic(0f, 0f, 0f, 0, 0, null);
                                currStatisticFrame.CompleteSensorAreaInMM2 = currVisualizationSurfaceAreaInMM2;
                            }

                            // The raw mass point is attached to the front statistic for this
                            // frame.
                            currFrontFrameStatistic.Masspoint = raw;

                            // The raw value is read before CalculateWithThresholds is set further
                            // down, so this line must stay above that assignment.
                            m_arrClientFrameGaitProfileRawValuesLine[streamIdx][streamVisIndex][frameIdx] = currFrontFrameStatistic.AvgPressure;

                            // These sums are divided by the frame count only at the end, so until
                            // then they hold totals across frames.
                            SensorOverallAvgPressureRaw[streamIdx][streamVisIndex] += currFrontFrameStatistic.AvgPressure;
                            SensorOverallMaxAvgPressureRaw[streamIdx][streamVisIndex] = Math.Max(currFrontFrameStatistic.AvgPressure, SensorOverallMaxAvgPressureRaw[streamIdx][streamVisIndex]);
                            SensorOverallAvgPressureAreaRaw[streamIdx][streamVisIndex] += currFrontFrameStatistic.PercPressureArea;
                            SensorOverallAvgPressureAreaMM2Raw[streamIdx][streamVisIndex] += currFrontFrameStatistic.PressureAreaMM2;
                            SensorOverallMaxPressureRaw[streamIdx][streamVisIndex] = Math.Max(currFrontFrameStatistic.MaxPressure, SensorOverallMaxPressureRaw[streamIdx][streamVisIndex]);

                            // Equality right after Math.Max means this frame reached or tied the
                            // maximum, so a tie moves the index to the later frame: front maxima
                            // 5, 7, 7 give index 2.
                            if (SensorOverallMaxPressureRaw[streamIdx][streamVisIndex] == currFrontFrameStatistic.MaxPressure)
                            {
                                m_FrameIndexWithMaxPressureSensorRaw[streamIdx][streamVisIndex] = frameIdx;
                            }

                            // The minimum takes the frame's front MinPressure; a frame whose
                            // statistic is the zero fallback contributes 0.
                            SensorOverallMinPressureRaw[streamIdx][streamVisIndex] = Math.Min(currFrontFrameStatistic.MinPressure, SensorOverallMinPressureRaw[streamIdx][streamVisIndex]);

                            // The same statistic object is read again after this flag is set, and
                            // its results go into the tared arrays; every raw read must stay above
                            // this line.
                            currFrontFrameStatistic.CalculateWithThresholds = true;
                            m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][streamVisIndex][frameIdx] = currFrontFrameStatistic.AvgPressure;

                            SensorOverallAvgPressureTared[streamIdx][streamVisIndex] += currFrontFrameStatistic.AvgPressure;
                            SensorOverallMaxAvgPressureTared[streamIdx][streamVisIndex] = Math.Max(currFrontFrameStatistic.AvgPressure, SensorOverallMaxAvgPressureTared[streamIdx][streamVisIndex]);
                            SensorOverallAvgPressureAreaTared[streamIdx][streamVisIndex] += currFrontFrameStatistic.PercPressureArea;
                            SensorOverallAvgPressureAreaMM2Tared[streamIdx][streamVisIndex] += currFrontFrameStatistic.PressureAreaMM2;
                            SensorOverallMaxPressureTared[streamIdx][streamVisIndex] = Math.Max(currFrontFrameStatistic.MaxPressure, SensorOverallMaxPressureTared[streamIdx][streamVisIndex]);

                            // The same tie rule applies as for raw values: the last frame that
                            // reaches the tared maximum is the one that is kept.
                            if (SensorOverallMaxPressureTared[streamIdx][streamVisIndex] == currFrontFrameStatistic.MaxPressure)
                                m_FrameIndexWithMaxPressureSensorTared[streamIdx][streamVisIndex] = frameIdx;
                            SensorOverallMinPressureTared[streamIdx][streamVisIndex] = Math.Min(currFrontFrameStatistic.MinPressure, SensorOverallMinPressureTared[streamIdx][streamVisIndex]);
                        }
                    }
                }

                // calculate frame averages
                var SensorMaxAvgPressure = 0f;
                // Despite the names, these two collect the largest front max pressure and the
                // smallest front min pressure over all defined sensors and slots; they drive the
                // color scale below.
                var SensorMinAvgPressure = float.MaxValue;
                for (int streamIdx = 0; streamIdx < sensorCountAll; streamIdx++)
                {
                    // Per-cell averages are computed only for defined sensors; a sensor that is
                    // never defined has null buffers and is skipped.
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        Parallel.For(
                            0,
                            TmpFrameWithAvgPressureSensor[streamIdx].Length,
                            (sensorCellIdx) =>
                            {
                                // The divisor is the record's frame count for this sensor, not
                                // frameCountAll: a cell sum of 120 over 40 frames gives 3. With a
                                // count of 0 the average cell stays 0.
                                int frameCount = CurrentDataRecord.GetFramesCount(streamIdx);
                                if (frameCount > 0)
                                {
                                    FrameWithAvgPressureSensor[streamIdx][sensorCellIdx] = TmpFrameWithAvgPressureSensor[streamIdx][sensorCellIdx] / frameCount;
                                }
                            });

                        for (int visibleVisualizerOfCurrSensor = 0; visibleVisualizerOfCurrSensor < visPerStreamCount; visibleVisualizerOfCurrSensor++)
                        {
                            // A slot that no frame wrote to still holds float.MaxValue and is
                            // reset to 0 here before it takes part in the global minimum.
                            if (SensorOverallMinPressureRaw[streamIdx][visibleVisualizerOfCurrSensor] == float.MaxValue)
                                SensorOverallMinPressureRaw[streamIdx][visibleVisualizerOfCurrSensor] = 0.0f;
                            if (SensorOverallMinPressureTared[streamIdx][visibleVisualizerOfCurrSensor] == float.MaxValue)
                                SensorOverallMinPressureTared[streamIdx][visibleVisualizerOfCurrSensor] = 0.0f;
                            // Global extremes across all sensors and slots, used for the automatic
                            // color scale and the min/max display values.
                            SensorMaxAvgPressure = Math.Max(SensorOverallMaxPressureRaw[streamIdx][visibleVisualizerOfCurrSensor], SensorMaxAvgPressure);
                            SensorMinAvgPressure = Math.Min(SensorOverallMinPressureRaw[streamIdx][visibleVisualizerOfCurrSensor], SensorMinAvgPressure);
                        }
                    }
                }

                // The scale is derived only when the slider is off. Example with settings max 40
                // and MINSCALE 2: a peak of 12.34 becomes 12.3; 55 is capped at 40; 0.8 becomes 3.
                // If MINSCALE + 1 exceeds the settings max, the low rounded value is kept.
                if (!UseColorScaleSlider)
                {
                    MINSCALE = Properties.Settings.Default.VisuPressMinScale;
                    // Banker's rounding to one decimal: 2.25 becomes 2.2 and 2.35 becomes 2.4.
                    float currMaxColorScaleLimiter = (float)Math.Round(SensorMaxAvgPressure, 1, MidpointRounding.ToEven);
                    if (currMaxColorScaleLimiter > Properties.Settings.Default.VisuPressMaxScale)
                        currMaxColorScaleLimiter = Properties.Settings.Default.VisuPressMaxScale;
                    else if (currMaxColorScaleLimiter < MINSCALE)
                    {
                        if (MINSCALE + 1.0f <= Properties.Settings.Default.VisuPressMaxScale)
                            currMaxColorScaleLimiter = MINSCALE + 1.0f;
                    }

                    MAXSCALE = currMaxColorScaleLimiter;
                }

                // The record's MaxNmScale is set in both modes; with the slider on, MAXSCALE keeps
                // the value it already had.
                CurrentDataRecord.MaxNmScale = MAXSCALE;

                // The display string and the limiter use the unrounded, unclamped peak, not
                // MAXSCALE.
                MaxNmScale = SensorMaxAvgPressure.ToString("F1");
                m_MaxNmScale = SensorMaxAvgPressure;
                MoveMaxLimiter(m_MaxNmScale);
                // Only when the found minimum is at or below the record's current MinNmScale does
                // the record take MINSCALE, while the display fields take the found minimum
                // itself.
                if (SensorMinAvgPressure <= CurrentDataRecord.MinNmScale)
                {
                    CurrentDataRecord.MinNmScale = MINSCALE;
                    MinNmScale = SensorMinAvgPressure.ToString();
                    m_MinNmScale = SensorMinAvgPressure;
                }

                double SensorMaxAvgPressureRaw = 0.0f;
                for (int streamIdx = 0; streamIdx < sensorCountAll; streamIdx++)
                {
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        // One entry per slot, seeded with empty arrays; only slot 0 is replaced
                        // below, and the others stay empty in the analysis frames.
                        float[][] arrCurrFrameWithMaxPressureSensor = ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);
                        float[][] arrCurrFrameWithMaxPressureSensorTared = ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);
                        float[][] arrCurrFrameWithAvgPressureSensor = ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);
                        float[][] arrCurrFrameWithAvgPressureSensorTared = ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);

                        int streamVisibleVisualizerIndex = 0;
                        uint currVisPosIdx = (uint)CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(streamIdx);

                        SensorMaxAvgPressureRaw = Math.Max(SensorOverallMaxAvgPressureRaw[streamIdx][streamVisibleVisualizerIndex], SensorMaxAvgPressureRaw);

                        // A new SensorThresholdParameters is built from the record's parameters,
                        // and its tara thresholds are replaced by their filtered form before
                        // taring is applied.
                        var sensorThresholdParameters = new SensorThresholdParameters(CurrentDataRecord.SensorThresholdParameters[streamIdx]);
                        var cutTara = ArrayHelper.FilterNegativeValues(sensorThresholdParameters.TaraThresholds);
                        sensorThresholdParameters.SetTaraThresholds(cutTara, sensorThresholdParameters.WasReCalibrated);

                        arrCurrFrameWithMaxPressureSensor[streamVisibleVisualizerIndex] = FrameWithMaxPressureSensor[streamIdx];
                        // Taring is applied to the accumulated per-cell maximum and average, not
                        // to each frame, and the untared arrays are stored next to the tared ones.
                        arrCurrFrameWithMaxPressureSensorTared[streamVisibleVisualizerIndex] = sensorThresholdParameters.TaraSensorValues(FrameWithMaxPressureSensor[streamIdx]);

                        arrCurrFrameWithAvgPressureSensor[streamVisibleVisualizerIndex] = FrameWithAvgPressureSensor[streamIdx];
                        arrCurrFrameWithAvgPressureSensorTared[streamVisibleVisualizerIndex] = sensorThresholdParameters.TaraSensorValues(FrameWithAvgPressureSensor[streamIdx]);

                        // The analysis frames take the record's MinNmScale and MaxNmScale, so this
                        // block must run after the scale step above.
                        m_Analyse_MaxPressureFrameRaw[streamIdx] = new MatrixSensorsAnalyseFrame(arrCurrFrameWithMaxPressureSensor, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                        m_Analyse_MaxPressureFrameTared[streamIdx] = new MatrixSensorsAnalyseFrame(arrCurrFrameWithMaxPressureSensorTared, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);

                        m_Analyse_AvgPressureFrameRaw[streamIdx] = new MatrixSensorsAnalyseFrame(arrCurrFrameWithAvgPressureSensor, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                        m_Analyse_AvgPressureFrameTared[streamIdx] = new MatrixSensorsAnalyseFrame(arrCurrFrameWithAvgPressureSensorTared, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                    }
                }

                // Running diff extremes for raw and tared values; the maxima track diff cells, and
                // the minima track average cells.
                float diffFrameMaxRaw = 0.0f;
                float diffFrameMinRaw = float.MaxValue;
                float diffFrameMaxTared = 0.0f;
                float diffFrameMinTared = float.MaxValue;
                for (int streamIdx = 0; streamIdx < sensorCountAll; streamIdx++)
                {
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        float[][] arrCurrAnalyseDiffPressureVisualizationRaw = ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);
                        float[][] arrCurrAnalyseDiffPressureVisualizationTared = ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);

                        int streamVisIndex = 0;
                        int currVisPos = (int)CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(streamIdx);
                        // The diff frame is sized by the visualizer's cell count, and that count
                        // also bounds the indexes read from the average and max frames for slot 0.
                        int currVisCellCount = (int)VizViewSingleton.GetVisualizer(currVisPos).VisualizationCellCount;
                        arrCurrAnalyseDiffPressureVisualizationRaw[streamVisIndex] = new float[currVisCellCount];
                        arrCurrAnalyseDiffPressureVisualizationTared[streamVisIndex] = new float[currVisCellCount];

                        // Diff rule per cell: where the average is exactly 0 the cell takes the
                        // maximum value, otherwise 0. Average 0 and max 4 give 4; average 1.5
                        // gives 0. The same rule is applied to tared values.
                        Parallel.For(
                            0,
                            currVisCellCount,
                            (idx) =>
                            {
                                if (m_Analyse_AvgPressureFrameRaw[streamIdx].SensorValues[streamVisIndex][idx] == 0f)
                                {
                                    arrCurrAnalyseDiffPressureVisualizationRaw[streamVisIndex][idx] = m_Analyse_MaxPressureFrameRaw[streamIdx].SensorValues[streamVisIndex][idx];
                                }
                                else
                                {
                                    arrCurrAnalyseDiffPressureVisualizationRaw[streamVisIndex][idx] = 0;
                                }
                                if (diffFrameMaxRaw < arrCurrAnalyseDiffPressureVisualizationRaw[streamVisIndex][idx])
                                {
                                    diffFrameMaxRaw = arrCurrAnalyseDiffPressureVisualizationRaw[streamVisIndex][idx];
                                }
                                if (diffFrameMinRaw > m_Analyse_AvgPressureFrameRaw[streamIdx].SensorValues[streamVisIndex][idx])
                                {
                                    diffFrameMinRaw = m_Analyse_AvgPressureFrameRaw[streamIdx].SensorValues[streamVisIndex][idx];
                                }


                                if (m_Analyse_AvgPressureFrameTared[streamIdx].SensorValues[streamVisIndex][idx] == 0f)
                                {
                                    arrCurrAnalyseDiffPressureVisualizationTared[streamVisIndex][idx] = m_Analyse_MaxPressureFrameTared[streamIdx].SensorValues[streamVisIndex][idx];
                                }
                                else
                                {
                                    arrCurrAnalyseDiffPressureVisualizationTared[streamVisIndex][idx] = 0;
                                }

                                if (diffFrameMaxTared < arrCurrAnalyseDiffPressureVisualizationTared[streamVisIndex][idx])
                                {
                                    diffFrameMaxTared = arrCurrAnalyseDiffPressureVisualizationTared[streamVisIndex][idx];
                                }
                                if (diffFrameMinTared > m_Analyse_AvgPressureFrameTared[streamIdx].SensorValues[streamVisIndex][idx])
                                {
                                    diffFrameMinTared = m_Analyse_AvgPressureFrameTared[streamIdx].SensorValues[streamVisIndex][idx];
                                }
                            });

                        // The diff frames are stored per sensor with the same scale limits as the
                        // max and average frames.
                        m_Analyse_DiffPressureFrameRaw[streamIdx] = new MatrixSensorsAnalyseFrame(arrCurrAnalyseDiffPressureVisualizationRaw, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                        m_Analyse_DiffPressureFrameTared[streamIdx] = new MatrixSensorsAnalyseFrame(arrCurrAnalyseDiffPressureVisualizationTared, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                    }
                }

                // Global MAX Avg for GaitProfile
                double sensorMaxAvgPressureRaw = 0.0;
                // These hold the largest front-region average pressure of any single frame, taken
                // over the defined sensors' slot 0.
                double sensorMaxAvgPressureTared = 0.0;
                for (int streamIdx = 0; streamIdx < sensorCountAll; streamIdx++)
                {
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        int streamVisibleVisualizerIndex = 0;

                        if (sensorMaxAvgPressureRaw < SensorOverallMaxAvgPressureRaw[streamIdx][streamVisibleVisualizerIndex])
                        {
                            sensorMaxAvgPressureRaw = SensorOverallMaxAvgPressureRaw[streamIdx][streamVisibleVisualizerIndex];
                        }

                        if (sensorMaxAvgPressureTared < SensorOverallMaxAvgPressureTared[streamIdx][streamVisibleVisualizerIndex])
                        {
                            sensorMaxAvgPressureTared = SensorOverallMaxAvgPressureTared[streamIdx][streamVisibleVisualizerIndex];
                        }
                    }
                }

                // Global MAX Avg for GaitProfile
                m_MaxValueGaitProfile = (float)Math.Ceiling(sensorMaxAvgPressureRaw);
                // The ceiling gives a whole-number top for the gait profile axis: 17.2 becomes 18,
                // and 0 stays 0.
                m_MaxTaredValueGaitProfile = (float)Math.Ceiling(sensorMaxAvgPressureTared);

                // error value: sensor not used
                bool[] m_arrForcePointsRaw = ArrayHelper.CreateAndInitArray<bool>(sensorCountAll, true);

                // Marks undefined sensors with false and rescales the gait profile lines of
                // defined sensors.
                for (int streamIdx = 0; streamIdx < sensorCountAll; streamIdx++)
                {
                    if (!CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        m_arrForcePointsRaw[streamIdx] = false;
                    }
                    else
                    {
                        int streamVisibleVisualizerIndex = 0;

                        // calculate relative y-value
                        Parallel.For(0, m_arrClientFrameGaitProfileRawValuesLine[streamIdx][streamVisibleVisualizerIndex].Length, frameIdx =>
                        {
                            // Rescales in place to percent of the profile maximum: 9 with a
                            // maximum of 18 becomes 50. If that maximum is 0, float division gives
                            // NaN or infinity instead of throwing.
                            m_arrClientFrameGaitProfileRawValuesLine[streamIdx][streamVisibleVisualizerIndex][frameIdx] = m_arrClientFrameGaitProfileRawValuesLine[streamIdx][streamVisibleVisualizerIndex][frameIdx] * (100.0f) / (MaxValueGaitProfile);
                        });

                        // calculate relative y-value with thresholds
                        Parallel.For(0, m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][streamVisibleVisualizerIndex].Length, frameIdx =>
                        {
                            // The tared line is scaled by the tared maximum, so the raw and tared
                            // lines each reach 100 at their own peak.
                            m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][streamVisibleVisualizerIndex][frameIdx] = m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][streamVisibleVisualizerIndex][frameIdx] * (100.0f) / (MaxTaredValueGaitProfile);
                        });
                    }
                }

                // Last pass: turns the sums into averages and writes the per-sensor results into
                // the arrays used by RefreshOverallStatistic.
                for (int streamIdx = 0; streamIdx < sensorCountAll; streamIdx++)
                {
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        int streamVisibleVisualizerIndex = 0;
                        // Flat index stream * slots + slot: stream 2 with 2 slots gives 4. It is
                        // used only when the sensor has no horizontal position (-1).
                        int visibleVisualizerIndex = (streamIdx * visPerStreamCount) + streamVisibleVisualizerIndex;
                        int visIdx = (int)CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(streamIdx);

                        // The area sum is an int, so its division truncates: a sum of 250 over 100
                        // frames gives 2. The float sums keep fractions.
                        if (frameCountAll > 0)
                        {
                            SensorOverallAvgPressureRaw[streamIdx][streamVisibleVisualizerIndex] /= frameCountAll;
                            SensorOverallAvgPressureAreaRaw[streamIdx][streamVisibleVisualizerIndex] /= frameCountAll;
                            SensorOverallAvgPressureAreaMM2Raw[streamIdx][streamVisibleVisualizerIndex] /= frameCountAll;

                            SensorOverallAvgPressureTared[streamIdx][streamVisibleVisualizerIndex] /= frameCountAll;
                            SensorOverallAvgPressureAreaTared[streamIdx][streamVisibleVisualizerIndex] /= frameCountAll;
                            SensorOverallAvgPressureAreaMM2Tared[streamIdx][streamVisibleVisualizerIndex] /= frameCountAll;
                        }
                        // With position -1 the slot at the flat index is zeroed; otherwise the
                        // results go to the slot at the sensor's horizontal position.
                        if (visIdx == -1)
                        {
                            m_RawOverallAvgPressure[visibleVisualizerIndex] = 0f;
                            m_RawOverallAvgPressureArea[visibleVisualizerIndex] = 0;
                            m_RawOverallAvgPressureAreaCM2[visibleVisualizerIndex] = 0.0;
                            m_RawOverallMaxPressure[visibleVisualizerIndex] = 0;
                            m_RawOverallMinPressure[visibleVisualizerIndex] = 0;

                            m_TaredOverallAvgPressure[visibleVisualizerIndex] = 0.0f;
                            m_TaredOverallAvgPressureArea[visibleVisualizerIndex] = 0;
                            m_TaredOverallAvgPressureAreaCM2[visibleVisualizerIndex] = 0.0;
                            m_TaredOverallMaxPressure[visibleVisualizerIndex] = 0;
                            m_TaredOverallMinPressure[visibleVisualizerIndex] = 0;
                        }
                        else
                        {
                            m_RawOverallAvgPressure[visIdx] = SensorOverallAvgPressureRaw[streamIdx][streamVisibleVisualizerIndex];
                            m_RawOverallAvgPressureArea[visIdx] = SensorOverallAvgPressureAreaRaw[streamIdx][streamVisibleVisualizerIndex];
                            // Area in mm² divided by 100 gives cm²: 350 mm² becomes 3.5 cm².
                            m_RawOverallAvgPressureAreaCM2[visIdx] = (SensorOverallAvgPressureAreaMM2Raw[streamIdx][streamVisibleVisualizerIndex] / 100.0);
                            m_RawOverallMaxPressure[visIdx] = SensorOverallMaxPressureRaw[streamIdx][streamVisibleVisualizerIndex];
                            m_RawOverallMinPressure[visIdx] = SensorOverallMinPressureRaw[streamIdx][streamVisibleVisualizerIndex];

                            m_TaredOverallAvgPressure[visIdx] = SensorOverallAvgPressureTared[streamIdx][streamVisibleVisualizerIndex];
                            m_TaredOverallAvgPressureArea[visIdx] = SensorOverallAvgPressureAreaTared[streamIdx][streamVisibleVisualizerIndex];
                            m_TaredOverallAvgPressureAreaCM2[visIdx] = (SensorOverallAvgPressureAreaMM2Tared[streamIdx][streamVisibleVisualizerIndex] / 100.0);
                            m_TaredOverallMaxPressure[visIdx] = SensorOverallMaxPressureTared[streamIdx][streamVisibleVisualizerIndex];
                            m_TaredOverallMinPressure[visIdx] = SensorOverallMinPressureTared[streamIdx][streamVisibleVisualizerIndex];
                        }

                    }
                }

                // Called only after every m_*Overall* array has been written, so the refresh sees
                // the values of this run.
                RefreshOverallStatistic();

                // Sends 100 % explicitly, because the progress value computed in the frame loop
                // stops below 100.
                await ChangeWaitScreenMessage(String.Format(GetPageStringResource("WaitScreenMsg_AnalyzingData"), 100), 0, null);
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged with the method name, and false tells the caller that
                // the analysis data may be incomplete.
                await Logger.LogExceptionAsync("LoadOverallStatistic(...) failed!", ex);
                return false;
            }
        }
        #endregion
    }
}
