/*
 * Builds the whole-record statistics for the current pressure recording, as one partial piece of
 * the Measurement page. LoadOverallStatistic first sizes the page's analysis arrays from the
 * record's stream count, frame count and visualization count. It then walks every frame and every
 * defined stream, storing a frame statistic on the record and accumulating per-cell sums and
 * maxima, raw and tared per-stream totals, and per-stream and combined masspoints. Afterwards it
 * turns the sums into averages, derives the colour scale, builds the max, average and difference
 * analysis frames, scales the gait profile lines to percent, fills the first COP control and
 * writes the per-position result fields before calling RefreshOverallStatistic. Progress appears
 * on the wait screen, and any exception is logged and reported as a false result.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shell;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.PlantaPress;



namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, VisuPressPlugins.ISupportDataVisualization2Plugin, VisuPressPlugins.ISupportDataVisualizationPlugin, VisuPressPlugins.ISupportGeneralStatisticData2Plugin, VisuPressPlugins.ISupportGeneralStatisticDataPlugin, VisuPressPlugins.ISupportPageMenuIntegrationPlugin, VisuPressPlugins.ISupportMasterDataOperationPlugin, VisuPressPlugins.ISupportRecordDataOperationPlugin, VisuPressPlugins.ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Returns true once every result field has been written and RefreshOverallStatistic has
        /// run. Any exception along the way is logged and turned into false, leaving the arrays
        /// already replaced in their new, partly filled state.
        /// </summary>
        private async Task<bool> LoadOverallStatistic()
        {
            try
            {
                int numberOfFrames = CurrentDataRecord.FrameCount;
                int numberOfStreams = (int)this.CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                // Integer division: 4 visualizations over 2 streams give 2 slots per stream, while
                // 3 over 2 give 1 and drop the remainder. A stream count of zero throws here and
                // ends in the catch block.
                int visPerStreamCount = VizViewSingleton.VisualizationCount / numberOfStreams;
                // Every analysis frame array is replaced with a fresh one holding one entry per
                // stream, so nothing from an earlier record survives. Entries for streams without
                // defined sensor data stay null.
                m_Analyse_CurrentlySelectedFrameRaw = new MatrixSensorsAnalyseFrame[numberOfStreams];
                m_Analyse_CurrentlySelectedFrameTared = new MatrixSensorsAnalyseFrame[numberOfStreams];
                m_Analyse_MaxPressureFrameRaw = new MatrixSensorsAnalyseFrame[numberOfStreams];
                m_Analyse_MaxPressureFrameTared = new MatrixSensorsAnalyseFrame[numberOfStreams];
                m_Analyse_AvgPressureFrameRaw = new MatrixSensorsAnalyseFrame[numberOfStreams];
                m_Analyse_AvgPressureFrameTared = new MatrixSensorsAnalyseFrame[numberOfStreams];
                m_Analyse_DiffPressureFrameRaw = new MatrixSensorsAnalyseFrame[numberOfStreams];
                m_Analyse_DiffPressureFrameTared = new MatrixSensorsAnalyseFrame[numberOfStreams];
                // Per stream and slot, the frame index where the largest single-cell pressure was
                // seen, kept separately for raw and tared values.
                m_FrameIndexWithMaxPressureSensorRaw = Helpers.JaggedArray.CreateJaggedArray<int[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                m_FrameIndexWithMaxPressureSensorTared = Helpers.JaggedArray.CreateJaggedArray<int[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                // Per-stream masspoints are indexed [stream][visualization slot][frame]; the inner
                // levels are created in the loop that follows.
                m_arrAnalyseSensorMassPointsRaw = new Point2F[numberOfStreams][][];
                m_arrAnalyseSensorMassPointsTared = new Point2F[numberOfStreams][][];
                // Combined masspoints of all streams, one entry per frame.
                m_arrAnalyseAllSensorsMassPointsRaw = new Point2F[numberOfFrames];
                m_arrAnalyseAllSensorsMassPointsTared = new Point2F[numberOfFrames];

                // Per-stream sensor facts are read once here and reused in the frame loop: cell
                // count, sensor surface in mm², horizontal position and visualizer surface in mm².
                int[] sensorSizes = new int[numberOfStreams];
                uint[] perSensorSizesmm2 = new uint[numberOfStreams];
                int[] perVisSensorPositions = new int[numberOfStreams];
                uint[] visSizesMM2 = new uint[numberOfStreams];
                for (int streamIdx = 0; streamIdx < numberOfStreams; streamIdx++)
                {
                    // MatrixSize is the stream's cell count per frame and later sizes the four
                    // per-cell buffers.
                    sensorSizes[streamIdx] = (int)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).MatrixSize;
                    perSensorSizesmm2[streamIdx] = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorSurfaceAreaInMM2;
                    // The horizontal position, cast to int, serves as this stream's visualizer
                    // index inside the frame loop.
                    perVisSensorPositions[streamIdx] = (int)CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(streamIdx);
                    // Here the visualizer is looked up by stream index, whereas the frame loop
                    // addresses visualizers by horizontal position.
                    visSizesMM2[streamIdx] = VizViewSingleton.GetVisualizer(streamIdx).VisualizationSurfaceAreaInMM2;
                    m_arrAnalyseSensorMassPointsRaw[streamIdx] = new Point2F[visPerStreamCount][];
                    m_arrAnalyseSensorMassPointsTared[streamIdx] = new Point2F[visPerStreamCount][];
                    for (int visIdx = 0; visIdx < visPerStreamCount; visIdx++)
                    {
                        m_arrAnalyseSensorMassPointsRaw[streamIdx][visIdx] = new Point2F[numberOfFrames];
                        m_arrAnalyseSensorMassPointsTared[streamIdx][visIdx] = new Point2F[numberOfFrames];
                    }
                }
                // Gait profile lines hold one average pressure per stream, slot and frame. They
                // are filled with raw pressures first and rescaled to percent further down.
                m_arrClientFrameGaitProfileRawValuesLine = Helpers.JaggedArray.CreateJaggedArray<float[][][]>((uint)numberOfStreams, (uint)visPerStreamCount, (uint)CurrentDataRecord.FrameCount);
                m_arrClientFrameGaitProfileTaredValuesLine = Helpers.JaggedArray.CreateJaggedArray<float[][][]>((uint)numberOfStreams, (uint)visPerStreamCount, (uint)CurrentDataRecord.FrameCount);
                // The record's raw statistic sets are replaced with a new per-stream array whose
                // dictionaries start null. They are populated only through AddStatisticForFrame.
                CurrentDataRecord.SensorStatisticsFramesetsRaw = new SortedDictionary<DateTime, FrameStatistic>[numberOfStreams];



                // Rawdata
                float[][] TmpFrameWithAvgPressureSensor = Helpers.ArrayHelper.CreateAndInitArray<float[]>(numberOfStreams, null);
                // These per-cell buffers start null and are created in the frame loop with the
                // stream's cell count, so a stream without defined data never gets one.
                float[][] FrameWithMaxPressureSensor = Helpers.ArrayHelper.CreateAndInitArray<float[]>(numberOfStreams, null);
                float[][] FrameWithAvgPressureSensor = Helpers.ArrayHelper.CreateAndInitArray<float[]>(numberOfStreams, null);
                float[][] FrameWithDiffPressureSensor = Helpers.ArrayHelper.CreateAndInitArray<float[]>(numberOfStreams, null);

                // Per-stream, per-slot accumulators for raw values: sums for averages and totals,
                // running maxima and area counts. The tared block below mirrors them.
                float[][] SensorOverallMaxAvgPressureRaw = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                float[][] SensorOverallAvgPressureRaw = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                double[][] SensorOverallTtlPressureRaw = Helpers.JaggedArray.CreateJaggedArray<double[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                double[][] SensorOverallTtlFrontPressureRaw = Helpers.JaggedArray.CreateJaggedArray<double[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                double[][] SensorOverallTtlBackPressureRaw = Helpers.JaggedArray.CreateJaggedArray<double[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                // Area percentages are summed as int, so the later division by the frame count
                // truncates: a sum of 250 over 100 frames gives 2.
                int[][] SensorOverallAvgPressureAreaRaw = Helpers.JaggedArray.CreateJaggedArray<int[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                float[][] SensorOverallAvgPressureAreaMM2Raw = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                float[][] SensorOverallMaxPressureRaw = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                // The min accumulators start at float.MaxValue so that Math.Min picks up the
                // smallest measured pressure; slots never updated are reset to zero further down.
                float[][] SensorOverallMinPressureRaw = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, (uint)visPerStreamCount);

                // Taredata
                float[][] SensorOverallMaxAvgPressureTared = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                float[][] SensorOverallAvgPressureTared = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                double[][] SensorOverallTtlPressureTared = Helpers.JaggedArray.CreateJaggedArray<double[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                double[][] SensorOverallTtlFrontPressureTared = Helpers.JaggedArray.CreateJaggedArray<double[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                double[][] SensorOverallTtlBackPressureTared = Helpers.JaggedArray.CreateJaggedArray<double[][]>((uint)numberOfStreams, (uint)visPerStreamCount);

                int[][] SensorOverallAvgPressureAreaTared = Helpers.JaggedArray.CreateJaggedArray<int[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                float[][] SensorOverallAvgPressureAreaMM2Tared = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, (uint)visPerStreamCount);

                float[][] SensorOverallMaxPressureTared = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                float[][] SensorOverallMinPressureTared = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, (uint)visPerStreamCount);
                for (int minStreamIdx = 0; minStreamIdx < numberOfStreams; minStreamIdx++)
                {
                    for (int minVisIdx = 0; minVisIdx < visPerStreamCount; minVisIdx++)
                    {
                        SensorOverallMinPressureRaw[minStreamIdx][minVisIdx] = float.MaxValue;
                        SensorOverallMinPressureTared[minStreamIdx][minVisIdx] = float.MaxValue;
                    }
                }

                // Last percentage shown on the wait screen; the message is only rewritten when the
                // integer percentage grows.
                int percentOld = 0;

                // The positions of sensors 0 and 1 decide, for each frame, whether the combined
                // masspoint is mirrored along X.
                HorizontalPosition positionIdSensor0 = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(0);
                HorizontalPosition positionIdSensor1 = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(1);
                // Average frame rate from record length and frame count: 500 frames over 10000 ms
                // give 20 ms per frame, that is 50 frames per second.
                m_AvgCalcFrameRate = 1000.0 / (CurrentDataRecord.RecordLength.TotalMilliseconds / this.CurrentDataRecord.FrameCount);
                for (int frameIdx = 0; frameIdx < numberOfFrames; frameIdx++)
                {
                    // Integer percentage: frame 37 of 200 gives 3700 / 200 = 18.
                    int percentNew = (100 * frameIdx) / numberOfFrames;
                    if (percentNew > percentOld)
                    {
                        // Awaited only when the percentage rises, so a long record produces at
                        // most one message per percent step instead of one per frame.
                        await this.ChangeWaitScreenMessage(string.Format(this.GetPageStringResource("WaitScreenMsg_AnalyzingData"), percentNew), 0);
                    }
                    percentOld = percentNew;

                    // Declared per frame rather than per stream, so a timestamp set by an earlier
                    // stream stays in effect for a later stream of the same frame.
                    DateTime? currTimestamp = null;
                    // Collects each stream's filtered frame for the combined masspoint; a skipped
                    // stream keeps a zero-length array.
                    float[][] twoStreamValues = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)numberOfStreams, 0);

                    float[] currFrameSensor;

                    for (int streamIdx = 0; streamIdx < numberOfStreams; streamIdx++)
                    {
                        // A stream is processed only when its sensor data exists and is defined.
                        // Every accumulator of a skipped stream keeps its start value.
                        if ((CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx) != null) && CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                        {
                            int cellsPerSensorCount = sensorSizes[streamIdx];
                            uint sensorSizeMM2 = perSensorSizesmm2[streamIdx];
                            int streamVisIndex = perVisSensorPositions[streamIdx];
                            uint streamVizualizationSizeMM2 = visSizesMM2[streamIdx];
                            // The four per-cell buffers are created on the first frame that
                            // reaches this stream and are reused for every later frame.
                            if (TmpFrameWithAvgPressureSensor[streamIdx] == null)
                            {
                                TmpFrameWithAvgPressureSensor[streamIdx] = new float[cellsPerSensorCount];
                            }

                            if (FrameWithAvgPressureSensor[streamIdx] == null)
                            {
                                FrameWithAvgPressureSensor[streamIdx] = new float[cellsPerSensorCount];
                            }

                            if (FrameWithMaxPressureSensor[streamIdx] == null)
                            {
                                FrameWithMaxPressureSensor[streamIdx] = new float[cellsPerSensorCount];
                            }

                            if (FrameWithDiffPressureSensor[streamIdx] == null)
                            {
                                FrameWithDiffPressureSensor[streamIdx] = new float[cellsPerSensorCount];
                            }

                            // Without a value line for this stream the frame is an empty array.
                            // The per-cell loop then does nothing and the statistics see no cells.
                            float[] currFrameValueSingleRaw = new float[0];
                            if (m_arrClientsFrameSensorValueLine[streamIdx] != null)
                            {
                                currFrameValueSingleRaw = m_arrClientsFrameSensorValueLine[streamIdx][frameIdx];
                                // Absolute frame time is the record start plus this frame's offset
                                // from the time key line.
                                currTimestamp = CurrentDataRecord.TimeStamp + m_arrFramesTimeKeyLine[frameIdx];
                            }

                            // Negative readings are filtered out before any statistic, sum or
                            // maximum is taken.
                            currFrameSensor = Helpers.ArrayHelper.FilterNegativeValues(currFrameValueSingleRaw);


                            //------ FrameStatistic

                            FrameStatistic fsn = null;

                            // Unless recalculation is requested, the statistic already stored on
                            // the record for this stream and frame is reused. Otherwise a new one
                            // is computed from the filtered frame, but only when the stream has
                            // threshold parameters.
                            if (m_ReCalculateStatistic == false)
                            {
                                fsn = CurrentDataRecord.GetStatisticForFrame(streamIdx, frameIdx);
                            }
                            else
                            {
                                if (CurrentDataRecord.SensorThresholdParameters[streamIdx] != null)
                                {
                                    fsn = new FrameStatistic(currFrameSensor, CurrentDataRecord.SensorThresholdParameters[streamIdx], sensorSizeMM2, null, -1);
                                }
                            }

                            // When neither path produced a statistic, an all-zero one carrying
                            // only the sensor's full area is used, so every timestamped frame
                            // still gets an entry.
                            if (fsn == null)
                            {
                                fsn = new FrameStatistic(0.0f, 0.0f, 0.0f, 0, 0, null);
                                fsn.CompleteSensorAreaInMM2 = sensorSizeMM2;
                            }

                            // nur, falls dieser Frame noch nicht in den Statistiken hinterlegt ist, speichern
                            if (currTimestamp.HasValue)
                            {
                                // Frames without a timestamp are not added to the record.
                                CurrentDataRecord.AddStatisticForFrame(streamIdx, fsn, currTimestamp.Value);
                            }


                            //------ Bild

                            Parallel.For(0, currFrameSensor.Length, (sensorValIdx) =>
                            {
                                // Each parallel iteration touches only its own cell index. It adds
                                // the value to the cell's running sum and keeps it if it beats the
                                // cell's maximum so far, which starts at zero.
                                TmpFrameWithAvgPressureSensor[streamIdx][sensorValIdx] += currFrameSensor[sensorValIdx];
                                if (currFrameSensor[sensorValIdx] > FrameWithMaxPressureSensor[streamIdx][sensorValIdx])
                                {
                                    FrameWithMaxPressureSensor[streamIdx][sensorValIdx] = currFrameSensor[sensorValIdx];
                                }
                            });

                            //------ Masspoint Data

                            twoStreamValues[streamIdx] = currFrameSensor;

                            //for Massspoints drawing
                            int streamVisId = 0;

                            // Each stream gets two masspoints: with the last argument false the
                            // result is stored as raw, with true the custom-filtered result is
                            // stored as tared. Only slot 0 of each stream is written in this loop.
                            Point? mp = VizViewSingleton.GetVisualizer(streamVisIndex).FastCalculateCurrentMasspoint(currFrameSensor, CurrentDataRecord.SensorThresholdParameters[streamIdx], false);
                            Point? mpCustomFiltered = VizViewSingleton.GetVisualizer(streamVisIndex).FastCalculateCurrentMasspoint(currFrameSensor, CurrentDataRecord.SensorThresholdParameters[streamIdx], true);
                            // A missing masspoint is stored as (-1, -1), so every frame has an
                            // entry.
                            if (mp != null)
                            {
                                m_arrAnalyseSensorMassPointsRaw[streamIdx][streamVisId][frameIdx] = new Point2F((float)mp.Value.X, (float)mp.Value.Y);
                            }
                            else
                            {
                                m_arrAnalyseSensorMassPointsRaw[streamIdx][streamVisId][frameIdx] = new Point2F(-1, -1);
                            }
                            if (mpCustomFiltered != null)
                            {
                                m_arrAnalyseSensorMassPointsTared[streamIdx][streamVisId][frameIdx] = new Point2F((float)mpCustomFiltered.Value.X, (float)mpCustomFiltered.Value.Y);
                            }
                            else
                            {
                                m_arrAnalyseSensorMassPointsTared[streamIdx][streamVisId][frameIdx] = new Point2F(-1, -1);
                            }


                            //------ Raw

                            // um Diagramme darzustellen
                            FrameStatistic fs = new FrameStatistic(currFrameSensor, CurrentDataRecord.SensorThresholdParameters[streamIdx], sensorSizeMM2, null, VizViewSingleton.GetVisualizer(streamVisIndex).FrontCellsStartIndex);
                            if (fs == null)
                            {
                                fs = new FrameStatistic(0.0f, 0.0f, 0.0f, 0, 0, null);
                                fsn.CompleteSensorAreaInMM2 = streamVizualizationSizeMM2;
                            }
                            // This chart statistic is built with the visualizer's front-cell start
                            // index so front and back totals can be split. It also carries the raw
                            // masspoint.
                            fs.Masspoint = mp;
                            // The frame's raw average goes into the gait profile line and is then
                            // summed into the record-wide accumulators.
                            m_arrClientFrameGaitProfileRawValuesLine[streamIdx][streamVisId][frameIdx] = fs.AvgPressure;

                            SensorOverallAvgPressureRaw[streamIdx][streamVisId] += fs.AvgPressure;
                            SensorOverallTtlPressureRaw[streamIdx][streamVisId] += fs.TtlPressure;
                            SensorOverallTtlFrontPressureRaw[streamIdx][streamVisId] += fs.TtlFrontPressure;
                            SensorOverallTtlBackPressureRaw[streamIdx][streamVisId] += fs.TtlBackPressure;
                            // Tracks the highest single-frame average, which later sets the gait
                            // profile scale.
                            SensorOverallMaxAvgPressureRaw[streamIdx][streamVisId] = Math.Max(fs.AvgPressure, SensorOverallMaxAvgPressureRaw[streamIdx][streamVisId]);
                            SensorOverallAvgPressureAreaRaw[streamIdx][streamVisId] += fs.PercPressureArea;
                            SensorOverallAvgPressureAreaMM2Raw[streamIdx][streamVisId] += fs.PressureAreaMM2;
                            SensorOverallMaxPressureRaw[streamIdx][streamVisId] = Math.Max(fs.MaxPressure, SensorOverallMaxPressureRaw[streamIdx][streamVisId]);
                            // The index is written whenever this frame's maximum equals the
                            // running maximum, so the latest frame wins a tie: maxima of 8, 12, 12
                            // over frames 0 to 2 leave index 2.
                            if (SensorOverallMaxPressureRaw[streamIdx][streamVisId] == fs.MaxPressure)
                            {
                                this.m_FrameIndexWithMaxPressureSensorRaw[streamIdx][streamVisId] = frameIdx;
                            }
                            // The minimum starts at float.MaxValue, so the first processed frame
                            // always sets it.
                            SensorOverallMinPressureRaw[streamIdx][streamVisId] = Math.Min(fs.MinPressure, SensorOverallMinPressureRaw[streamIdx][streamVisId]);


                            //------ Tared

                            fs.CalculateWithThresholds = true;
                            // The same statistic object is switched to threshold-based
                            // calculation, and its properties are read again for the tared
                            // accumulators, mirroring the raw block.
                            m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][streamVisId][frameIdx] = fs.AvgPressure;

                            SensorOverallAvgPressureTared[streamIdx][streamVisId] += fs.AvgPressure;
                            SensorOverallTtlPressureTared[streamIdx][streamVisId] += fs.TtlPressure;
                            SensorOverallTtlFrontPressureTared[streamIdx][streamVisId] += fs.TtlFrontPressure;
                            SensorOverallTtlBackPressureTared[streamIdx][streamVisId] += fs.TtlBackPressure;
                            SensorOverallMaxAvgPressureTared[streamIdx][streamVisId] = Math.Max(fs.AvgPressure, SensorOverallMaxAvgPressureTared[streamIdx][streamVisId]);
                            SensorOverallAvgPressureAreaTared[streamIdx][streamVisId] += fs.PercPressureArea;
                            SensorOverallAvgPressureAreaMM2Tared[streamIdx][streamVisId] += fs.PressureAreaMM2;
                            SensorOverallMaxPressureTared[streamIdx][streamVisId] = Math.Max(fs.MaxPressure, SensorOverallMaxPressureTared[streamIdx][streamVisId]);
                            if (SensorOverallMaxPressureTared[streamIdx][streamVisId] == fs.MaxPressure)
                            {
                                this.m_FrameIndexWithMaxPressureSensorTared[streamIdx][streamVisId] = frameIdx;
                            }
                            SensorOverallMinPressureTared[streamIdx][streamVisId] = Math.Min(fs.MinPressure, SensorOverallMinPressureTared[streamIdx][streamVisId]);
                        }
                    }

                    // The combined masspoint is mirrored in X only when sensor 0 is right and
                    // sensor 1 is left; any other pairing leaves it as is.
                    bool invertX = false;
                    if (positionIdSensor0 == HorizontalPosition.Right && positionIdSensor1 == HorizontalPosition.Left)
                    {
                        invertX = true;
                    }

                    // fuer alle FSR (Raw und Tared)
                    Point? asf = VizViewSingleton.FastCalculateCurrentMasspoint(0, twoStreamValues, CurrentDataRecord.SensorThresholdParameters, invertX, false);
                    // Combined masspoint over all streams' filtered frames, raw and
                    // custom-filtered, again stored as (-1, -1) when none exists.
                    Point? asfCustomFiltered = VizViewSingleton.FastCalculateCurrentMasspoint(0, twoStreamValues, CurrentDataRecord.SensorThresholdParameters, invertX, true);
                    if (asf != null)
                    {
                        m_arrAnalyseAllSensorsMassPointsRaw[frameIdx] = new Point2F((float)asf.Value.X, (float)asf.Value.Y);
                    }
                    else
                    {
                        m_arrAnalyseAllSensorsMassPointsRaw[frameIdx] = new Point2F(-1, -1);
                    }
                    if (asfCustomFiltered != null)
                    {
                        m_arrAnalyseAllSensorsMassPointsTared[frameIdx] = new Point2F((float)asfCustomFiltered.Value.X, (float)asfCustomFiltered.Value.Y);
                    }
                    else
                    {
                        m_arrAnalyseAllSensorsMassPointsTared[frameIdx] = new Point2F(-1, -1);
                    }
                }

                //---------
                float maxNmScale = 0.0f;
                // Colour scale range: the largest raw cell maximum and the smallest raw minimum
                // over every defined stream and slot.
                float minNmScale = float.MaxValue;
                for (int streamIdx = 0; streamIdx < numberOfStreams; streamIdx++)
                {
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        // The per-cell average is the sum divided by the record's frame count for
                        // this stream, so a sum of 90 over 30 frames gives 3. With a count of zero
                        // the average keeps its initial zero.
                        Parallel.For(0, TmpFrameWithAvgPressureSensor[streamIdx].Length, (int sensorCellIdx) =>
                        {
                            int calculationCount = CurrentDataRecord.GetFramesCount(streamIdx);

                            if (calculationCount > 0)
                            {
                                FrameWithAvgPressureSensor[streamIdx][sensorCellIdx] = TmpFrameWithAvgPressureSensor[streamIdx][sensorCellIdx] / calculationCount;
                            }
                        });

                        //--------
                        for (int visIndex = 0; visIndex < visPerStreamCount; visIndex++)
                        {
                            // Slots still holding the float.MaxValue start value were never
                            // updated and are reset to zero.
                            if (SensorOverallMinPressureRaw[streamIdx][visIndex] == float.MaxValue)
                            {
                                SensorOverallMinPressureRaw[streamIdx][visIndex] = 0;
                            }
                            if (SensorOverallMinPressureTared[streamIdx][visIndex] == float.MaxValue)
                            {
                                SensorOverallMinPressureTared[streamIdx][visIndex] = 0;
                            }
                            // Only raw maxima and minima feed the colour scale; tared values do
                            // not.
                            maxNmScale = Math.Max(SensorOverallMaxPressureRaw[streamIdx][visIndex], maxNmScale);
                            minNmScale = Math.Min(SensorOverallMinPressureRaw[streamIdx][visIndex], minNmScale);
                        }
                    }
                }

                // With the colour scale slider off, the scale comes from the settings. The
                // measured maximum is rounded to one decimal (47.26 becomes 47.3) and capped at
                // the configured maximum. If it falls below MINSCALE and MINSCALE + 1 still fits,
                // it is raised to that, so 3.2 with MINSCALE 5 becomes 6.
                if (!UseColorScaleSlider)
                {
                    this.MINSCALE = Properties.Settings.Default.VisuPressMinScale;
                    float maxValue = (float)Math.Round(maxNmScale, 1, MidpointRounding.ToEven);
                    if (maxValue > Properties.Settings.Default.VisuPressMaxScale)
                    {
                        maxValue = Properties.Settings.Default.VisuPressMaxScale;
                    }
                    else if (maxValue < this.MINSCALE && this.MINSCALE + 1 <= Properties.Settings.Default.VisuPressMaxScale)
                    {
                        maxValue = this.MINSCALE + 1;
                    }
                    this.MAXSCALE = maxValue;
                }
                // The record gets the scale maximum, while the display string and the limiter get
                // the unrounded measured maximum.
                CurrentDataRecord.MaxNmScale = this.MAXSCALE;
                this.MaxNmScale = maxNmScale.ToString("F1");
                m_MaxNmScale = maxNmScale;
                MoveMaxLimiter(m_MaxNmScale);

                // The minimum is taken over only when the measured minimum does not exceed the
                // record's current one. The record then stores MINSCALE, while the display string
                // and field hold the measured value.
                if (minNmScale <= CurrentDataRecord.MinNmScale)
                {
                    CurrentDataRecord.MinNmScale = this.MINSCALE;
                    this.MinNmScale = minNmScale.ToString();
                    m_MinNmScale = minNmScale;
                }

                // Highest per-frame average in slot 0 across the defined streams, later rounded up
                // for the gait profile scale.
                double maxMaxAvgPressureTemp = 0;
                for (int streamIdx = 0; streamIdx < numberOfStreams; streamIdx++)
                {
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        // Only slot 0 receives data; the other slots keep an empty array.
                        float[][] analyseMaxPressureVisualizationRaw = Helpers.ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);
                        float[][] analyseMaxPressureVisualizationTared = Helpers.ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);
                        float[][] analyseAvgPressureVisualizationRaw = Helpers.ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);
                        float[][] analyseAvgPressureVisualizationTared = Helpers.ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);
                        int visIndex = 0;
                        HorizontalPosition position = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(streamIdx);

                        maxMaxAvgPressureTemp = Math.Max(SensorOverallMaxAvgPressureRaw[streamIdx][visIndex], maxMaxAvgPressureTemp);

                        // Negative values are stripped from the tara thresholds. The result is set
                        // on a new parameters object built from the stream's parameters, which
                        // then tares the per-cell max and average frames.
                        SensorThresholdParameters sensorThresholdInfoTempRaw = new SensorThresholdParameters(CurrentDataRecord.SensorThresholdParameters[streamIdx]);
                        float[] currTaraThreshsRaw = Helpers.ArrayHelper.FilterNegativeValues(sensorThresholdInfoTempRaw.TaraThresholds);
                        sensorThresholdInfoTempRaw.SetTaraThresholds(currTaraThreshsRaw, sensorThresholdInfoTempRaw.WasReCalibrated);
                        analyseMaxPressureVisualizationRaw[visIndex] = FrameWithMaxPressureSensor[streamIdx];
                        analyseMaxPressureVisualizationTared[visIndex] = sensorThresholdInfoTempRaw.TaraSensorValues(FrameWithMaxPressureSensor[streamIdx]);
                        analyseAvgPressureVisualizationRaw[visIndex] = FrameWithAvgPressureSensor[streamIdx];
                        analyseAvgPressureVisualizationTared[visIndex] = sensorThresholdInfoTempRaw.TaraSensorValues(FrameWithAvgPressureSensor[streamIdx]);

                        // Every analysis frame is created with the record's current min and max
                        // scale, so the scale has to be settled above before this point.
                        m_Analyse_MaxPressureFrameRaw[streamIdx] = new MatrixSensorsAnalyseFrame(analyseMaxPressureVisualizationRaw, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                        m_Analyse_MaxPressureFrameTared[streamIdx] = new MatrixSensorsAnalyseFrame(analyseMaxPressureVisualizationTared, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                        m_Analyse_AvgPressureFrameRaw[streamIdx] = new MatrixSensorsAnalyseFrame(analyseAvgPressureVisualizationRaw, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                        m_Analyse_AvgPressureFrameTared[streamIdx] = new MatrixSensorsAnalyseFrame(analyseAvgPressureVisualizationTared, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                    }
                }

                // Limits of the difference frames, updated from inside the parallel loop below.
                float diffFrameMaxRaw = 0.0f;
                float diffFrameMinRaw = float.MaxValue;
                float diffFrameMaxTared = 0.0f;
                float diffFrameMinTared = float.MaxValue;
                for (int streamIdx = 0; streamIdx < numberOfStreams; streamIdx++)
                {
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        // Difference frames are sized by the visualizer's cell count, not the
                        // sensor's. They read the average and max analysis frames, so the loop
                        // that builds those has to run first.
                        float[][] analyseDiffPressureVisualizationRaw = Helpers.ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);
                        float[][] analyseDiffPressureVisualizationTared = Helpers.ArrayHelper.CreateAndInitArray<float[]>(visPerStreamCount, new float[0]);
                        int visIndex = 0;

                        int streamVisIndex = (int)CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(streamIdx);
                        int VIS_CELLCOUNT = (int)VizViewSingleton.GetVisualizer(streamVisIndex).VisualizationCellCount;
                        analyseDiffPressureVisualizationRaw[visIndex] = new float[VIS_CELLCOUNT];
                        analyseDiffPressureVisualizationTared[visIndex] = new float[VIS_CELLCOUNT];
                        Parallel.For(0, VIS_CELLCOUNT, (int idx) =>
                        {
                            // A cell keeps its maximum pressure only where the average analysis
                            // frame reads exactly zero; every other cell becomes zero. A cell with
                            // average 0 and maximum 4 shows 4, while one with average 1.5 shows 0.
                            if (this.m_Analyse_AvgPressureFrameRaw[streamIdx].SensorValues[visIndex][idx] == 0)
                            {
                                analyseDiffPressureVisualizationRaw[visIndex][idx] = this.m_Analyse_MaxPressureFrameRaw[streamIdx].SensorValues[visIndex][idx];
                            }
                            else
                            {
                                analyseDiffPressureVisualizationRaw[visIndex][idx] = 0.0f;
                            }
                            // The maximum tracks the difference values, whereas the minimum tracks
                            // the average frame.
                            if (diffFrameMaxRaw < analyseDiffPressureVisualizationRaw[visIndex][idx])
                            {
                                diffFrameMaxRaw = analyseDiffPressureVisualizationRaw[visIndex][idx];
                            }
                            if (diffFrameMinRaw > this.m_Analyse_AvgPressureFrameRaw[streamIdx].SensorValues[visIndex][idx])
                            {
                                diffFrameMinRaw = this.m_Analyse_AvgPressureFrameRaw[streamIdx].SensorValues[visIndex][idx];
                            }

                            // The tared difference frame follows the same rule, using the tared
                            // average and max frames.
                            if (this.m_Analyse_AvgPressureFrameTared[streamIdx].SensorValues[visIndex][idx] == 0)
                            {
                                analyseDiffPressureVisualizationTared[visIndex][idx] = this.m_Analyse_MaxPressureFrameTared[streamIdx].SensorValues[visIndex][idx];
                            }
                            else
                            {
                                analyseDiffPressureVisualizationTared[visIndex][idx] = 0.0f;
                            }
                            if (diffFrameMaxTared < analyseDiffPressureVisualizationTared[visIndex][idx])
                            {
                                diffFrameMaxTared = analyseDiffPressureVisualizationTared[visIndex][idx];
                            }
                            if (diffFrameMinTared > this.m_Analyse_AvgPressureFrameTared[streamIdx].SensorValues[visIndex][idx])
                            {
                                diffFrameMinTared = this.m_Analyse_AvgPressureFrameTared[streamIdx].SensorValues[visIndex][idx];
                            }
                        });

                        // Both difference frames use the same record scale as the max and average
                        // frames.
                        this.m_Analyse_DiffPressureFrameRaw[streamIdx] = new MatrixSensorsAnalyseFrame(analyseDiffPressureVisualizationRaw, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                        this.m_Analyse_DiffPressureFrameTared[streamIdx] = new MatrixSensorsAnalyseFrame(analyseDiffPressureVisualizationTared, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                    }
                }


                // Nur das für den beiden FSR größte MaxAvgPressure
                double maxMaxAvgPressureTempTared = 0;
                // Continues the raw maximum started above and builds the tared one, both from slot
                // 0 of each defined stream.
                for (int streamIdx = 0; streamIdx < numberOfStreams; streamIdx++)
                {
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        int visIndex = 0;
                        if (maxMaxAvgPressureTemp < SensorOverallMaxAvgPressureRaw[streamIdx][visIndex])
                        {
                            maxMaxAvgPressureTemp = SensorOverallMaxAvgPressureRaw[streamIdx][visIndex];
                        }
                        if (maxMaxAvgPressureTempTared < SensorOverallMaxAvgPressureTared[streamIdx][visIndex])
                        {
                            maxMaxAvgPressureTempTared = SensorOverallMaxAvgPressureTared[streamIdx][visIndex];
                        }
                    }
                }

                // Rounded up to whole units: a highest average of 12.3 gives a scale of 13.
                m_MaxValueGaitProfile = (float)Math.Ceiling(maxMaxAvgPressureTemp);
                m_MaxTaredValueGaitProfile = (float)Math.Ceiling(maxMaxAvgPressureTempTared);

                // Marks which streams have defined data; the masspoint history below is filled
                // only when all of them do.
                bool[] dataAvailable = Helpers.ArrayHelper.CreateAndInitArray<bool>(numberOfStreams, true);
                for (int streamIdx = 0; streamIdx < numberOfStreams; streamIdx++)
                {
                    if (!this.CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        dataAvailable[streamIdx] = false;
                        continue;
                    }

                    int visIndex = 0;
                    // Each frame's average is rewritten as a percentage of MaxValueGaitProfile:
                    // with a value of 13, an average of 6.5 becomes 50. The tared line uses
                    // MaxTaredValueGaitProfile the same way.
                    Parallel.For(0, m_arrClientFrameGaitProfileRawValuesLine[streamIdx][visIndex].Length, (int frameIdx) =>
                    {
                        m_arrClientFrameGaitProfileRawValuesLine[streamIdx][visIndex][frameIdx] =
                        m_arrClientFrameGaitProfileRawValuesLine[streamIdx][visIndex][frameIdx] * 100.0f / this.MaxValueGaitProfile;
                    });

                    Parallel.For(0, m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][visIndex].Length, (int frameIdx) =>
                    {
                        m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][visIndex][frameIdx] =
                        m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][visIndex][frameIdx] * 100.0f / this.MaxTaredValueGaitProfile;
                    });
                }

                int copStreamIdx = 0;
                // Only the first COP control is used. Its masspoint display and coordinate system
                // are switched off and its points are cleared before the history is refilled.
                if ((this.CopCtrls != null) && this.CopCtrls[copStreamIdx] != null)
                {
                    this.CopCtrls[copStreamIdx].ShowMasspoints = false;
                    this.CopCtrls[copStreamIdx].ShowCoordinateSystem = false;
                    ClearCopCtrlMassPoints(copStreamIdx);

                    if (Helpers.ArrayHelper.IfAll(dataAvailable, true))
                    {
                        // Tared combined masspoints are used when sensor 0 or sensor 1 reports
                        // calibration, otherwise the raw ones; indexes 0 and 1 are read directly.
                        if (CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(0).SensorThresholdParameters.WasCalibrated || CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(1).SensorThresholdParameters.WasCalibrated)
                        {
                            this.CopCtrls[copStreamIdx].MasspointHistory.AddRange(m_arrAnalyseAllSensorsMassPointsTared);
                        }
                        else
                        {
                            this.CopCtrls[copStreamIdx].MasspointHistory.AddRange(m_arrAnalyseAllSensorsMassPointsRaw);
                        }
                    }
                }

                double overallPressure = 0;
                double overallTaredPressure = 0;

                // Whole-record pressure is the sum of the slot 0 totals of streams 0 and 1 divided
                // by the frame count. Totals of 4000 and 6000 over 100 frames give 100, and after
                // averaging below the streams hold 40 and 60.
                overallPressure = (SensorOverallTtlPressureRaw[0][0] + SensorOverallTtlPressureRaw[1][0]) / numberOfFrames;
                overallTaredPressure = (SensorOverallTtlPressureTared[0][0] + SensorOverallTtlPressureTared[1][0]) / numberOfFrames;
                for (int streamIdx = 0; streamIdx < numberOfStreams; streamIdx++)
                {
                    // die einzelnen Summierungen pro Analysefeld mitteln
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        // [RAW]
                        int visIndex = 0;
                        // Used only when the position is -1: stream 1 with two slots per stream
                        // maps to index 2.
                        int streamVisIndex = visIndex + streamIdx * visPerStreamCount; // nur die visPerStreamCount fuer die Stream positionId ist interessant
                        int position = (int)CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(streamIdx);

                        // Sums become per-frame averages; the int area sum truncates here.
                        if (numberOfFrames > 0)
                        {
                            SensorOverallAvgPressureRaw[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallTtlPressureRaw[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallTtlFrontPressureRaw[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallTtlBackPressureRaw[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallAvgPressureAreaRaw[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallAvgPressureAreaMM2Raw[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallAvgPressureTared[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallTtlPressureTared[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallTtlFrontPressureTared[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallTtlBackPressureTared[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallAvgPressureAreaTared[streamIdx][visIndex] /= numberOfFrames;
                            SensorOverallAvgPressureAreaMM2Tared[streamIdx][visIndex] /= numberOfFrames;
                        }


                        // A position of -1 clears the result fields at the stream's slot index
                        // instead of writing results.
                        if (position == -1)
                        {
                            m_RawOverallAvgPressure[streamVisIndex] = 0.0f;
                            m_RawOverallTtlPressurePercent[streamVisIndex] = 0.0;
                            m_RawOverallTtlFrontPressurePercent[streamVisIndex] = 0.0;
                            m_RawOverallTtlBackPressurePercent[streamVisIndex] = 0.0;
                            m_RawOverallAvgPressureArea[streamVisIndex] = 0;
                            m_RawOverallAvgPressureAreaCM2[streamVisIndex] = 0.0;
                            m_RawOverallMaxPressure[streamVisIndex] = 0.0f;
                            m_RawOverallMinPressure[streamVisIndex] = 0.0f;

                            m_TaredOverallAvgPressure[streamVisIndex] = 0.0f;
                            m_TaredOverallTtlPressurePercent[streamVisIndex] = 0.0;
                            m_TaredOverallTtlFrontPressurePercent[streamVisIndex] = 0.0;
                            m_TaredOverallTtlBackPressurePercent[streamVisIndex] = 0.0;
                            m_TaredOverallAvgPressureArea[streamVisIndex] = 0;
                            m_TaredOverallAvgPressureAreaCM2[streamVisIndex] = 0.0;
                            m_TaredOverallMaxPressure[streamVisIndex] = 0.0f;
                            m_TaredOverallMinPressure[streamVisIndex] = 0.0f;
                        }
                        else
                        {
                            // Holds the front total plus the back total and serves as the divisor
                            // for both percentages: front 30 and back 70 give 30% and 70%.
                            double overallFrontPressure = SensorOverallTtlFrontPressureRaw[streamIdx][visIndex] + SensorOverallTtlBackPressureRaw[streamIdx][visIndex];
                            double overallFrontPressureTara = SensorOverallTtlFrontPressureTared[streamIdx][visIndex] + SensorOverallTtlBackPressureTared[streamIdx][visIndex];

                            // Results are stored at the stream's horizontal position, so that
                            // position has to be a valid index of the result arrays.
                            m_RawOverallAvgPressure[position] = SensorOverallAvgPressureRaw[streamIdx][visIndex];
                            if (overallPressure > 0)
                            {
                                // Share of the whole-record pressure: 40 against an overall 100
                                // gives 40%. Zero overall pressure yields 0 instead of a division.
                                m_RawOverallTtlPressurePercent[position] = (100.0 * SensorOverallTtlPressureRaw[streamIdx][visIndex]) / overallPressure;
                            }
                            else
                            {
                                m_RawOverallTtlPressurePercent[position] = 0.0;
                            }

                            if (overallFrontPressure > 0)
                            {
                                m_RawOverallTtlFrontPressurePercent[position] = (100.0 * SensorOverallTtlFrontPressureRaw[streamIdx][visIndex]) / overallFrontPressure;
                            }
                            else
                            {
                                m_RawOverallTtlFrontPressurePercent[position] = 0.0;
                            }

                            if (overallFrontPressure > 0)
                            {
                                m_RawOverallTtlBackPressurePercent[position] = (100.0 * SensorOverallTtlBackPressureRaw[streamIdx][visIndex]) / overallFrontPressure;
                            }
                            else
                            {
                                m_RawOverallTtlBackPressurePercent[position] = 0.0;
                            }
                            m_RawOverallAvgPressureArea[position] = SensorOverallAvgPressureAreaRaw[streamIdx][visIndex];
                            // Area in mm² divided by 100 gives cm²: 1250 mm² become 12.5 cm².
                            m_RawOverallAvgPressureAreaCM2[position] = SensorOverallAvgPressureAreaMM2Raw[streamIdx][visIndex] / 100.0;
                            m_RawOverallMaxPressure[position] = SensorOverallMaxPressureRaw[streamIdx][visIndex];
                            m_RawOverallMinPressure[position] = SensorOverallMinPressureRaw[streamIdx][visIndex];

                            // Tared results follow the same rules, using the tared totals and the
                            // tared divisors.
                            m_TaredOverallAvgPressure[position] = SensorOverallAvgPressureTared[streamIdx][visIndex];
                            if (overallTaredPressure > 0)
                            {
                                m_TaredOverallTtlPressurePercent[position] = (100.0 * SensorOverallTtlPressureTared[streamIdx][visIndex]) / overallTaredPressure;
                            }
                            else
                            {
                                m_TaredOverallTtlPressurePercent[position] = 0.0;
                            }

                            if (overallFrontPressureTara > 0)
                            {
                                m_TaredOverallTtlFrontPressurePercent[position] = (100.0 * SensorOverallTtlFrontPressureTared[streamIdx][visIndex]) / overallFrontPressureTara;
                            }
                            else
                            {
                                m_TaredOverallTtlFrontPressurePercent[position] = 0.0;
                            }

                            if (overallFrontPressureTara > 0)
                            {
                                m_TaredOverallTtlBackPressurePercent[position] = (100.0 * SensorOverallTtlBackPressureTared[streamIdx][visIndex]) / overallFrontPressureTara;
                            }
                            else
                            {
                                m_TaredOverallTtlBackPressurePercent[position] = 0.0;
                            }

                            m_TaredOverallAvgPressureArea[position] = SensorOverallAvgPressureAreaTared[streamIdx][visIndex];
                            m_TaredOverallAvgPressureAreaCM2[position] = SensorOverallAvgPressureAreaMM2Tared[streamIdx][visIndex] / 100.0;
                            m_TaredOverallMaxPressure[position] = SensorOverallMaxPressureTared[streamIdx][visIndex];
                            m_TaredOverallMinPressure[position] = SensorOverallMinPressureTared[streamIdx][visIndex];
                        }
                    }
                }

                // Pushes the freshly written result fields to the page.
                RefreshOverallStatistic();

                // Final progress message at 100 percent, since the loop's last computed value
                // stays below 100.
                await this.ChangeWaitScreenMessage(string.Format(this.GetPageStringResource("WaitScreenMsg_AnalyzingData"), 100), 0);
                return (true);
            }
            catch (Exception ex)
            {
                // The failure is logged, and returning false lets the caller tell that the
                // statistics are incomplete.
                await VisuPress.Logging.Logger.LogExceptionAsync("LoadOverallStatistic(...) failed!", ex);
                return (false);
            }
        }
    }
}
