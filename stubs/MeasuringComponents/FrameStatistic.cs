// Stand-in for the maker's measurement library MeasuringComponents: the statistics of one pressure
// frame (minimum, maximum, average and total pressure, loaded area, front/back split, centre of
// pressure). The cells' shapes are not known here: a sensor's cells are taken to lie row by row on
// an even grid over its area (GetCellPositions).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using FtdiCommunication.MatrixSensor.Pressure;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace MeasuringComponents
{
    /// <summary>
    /// Statistics of one frame of sensor cell values. A cell counts as loaded when its value is
    /// above zero, or above its tara threshold when CalculateWithThresholds is set; then its tared
    /// value (SensorThresholdParameters.TaraSensorValues) is used. Pressure values are taken over the
    /// loaded cells; a cell multiplier mask weights the cells' share of the total.
    /// </summary>
    [DataContract]
    public class FrameStatistic
    {
        #region Members

        private SensorThresholdParameters m_ThresholdParameters;
        private float[] m_arrCellMultiplierMask;
        private int m_nFrontCellsStartIndex = -1;
        private bool m_bCalculateWithThresholds;
        private uint m_nCompleteSensorAreaInMM2;

        #endregion Members

        #region c'tors

        /// <summary>
        /// Statistics of <paramref name="sensorValues"/> for a sensor with the surface area
        /// <paramref name="completeSensorAreaInMM2"/>. Cells from <paramref name="frontCellsStartIndex"/>
        /// on belong to the front part (all cells for a negative index).
        /// </summary>
        public FrameStatistic(float[] sensorValues, SensorThresholdParameters thresholdParameters, uint completeSensorAreaInMM2, float[] cellMultiplierMask = null, int frontCellsStartIndex = -1)
        {
            SensorValues = sensorValues ?? new float[0];
            m_ThresholdParameters = thresholdParameters;
            m_nCompleteSensorAreaInMM2 = completeSensorAreaInMM2;
            m_arrCellMultiplierMask = cellMultiplierMask;
            m_nFrontCellsStartIndex = frontCellsStartIndex;
            Calculate();
        }

        /// <summary>
        /// Statistics with given values (e.g. the empty statistic of a frame without data).
        /// </summary>
        public FrameStatistic(float minPressure, float maxPressure, float avgPressure, int pressureAreaMM2, int percPressureArea, float[] sensorValues)
        {
            MinPressure = minPressure;
            MaxPressure = maxPressure;
            AvgPressure = avgPressure;
            PressureAreaMM2 = pressureAreaMM2;
            PercPressureArea = percPressureArea;
            SensorValues = sensorValues ?? new float[0];
        }

        /// <summary>Copy of another statistic.</summary>
        public FrameStatistic(FrameStatistic other)
        {
            SensorValues = (float[])other.SensorValues.Clone();
            m_ThresholdParameters = other.m_ThresholdParameters;
            m_arrCellMultiplierMask = other.m_arrCellMultiplierMask;
            m_nFrontCellsStartIndex = other.m_nFrontCellsStartIndex;
            m_bCalculateWithThresholds = other.m_bCalculateWithThresholds;
            m_nCompleteSensorAreaInMM2 = other.m_nCompleteSensorAreaInMM2;
            MinPressure = other.MinPressure;
            MaxPressure = other.MaxPressure;
            AvgPressure = other.AvgPressure;
            TtlFrontPressure = other.TtlFrontPressure;
            TtlBackPressure = other.TtlBackPressure;
            PressureAreaMM2 = other.PressureAreaMM2;
            PercPressureArea = other.PercPressureArea;
            Masspoint = other.Masspoint;
        }

        #endregion c'tors

        #region Properties

        /// <summary>The cell values of the frame.</summary>
        [DataMember]
        public float[] SensorValues { get; private set; }

        /// <summary>Lowest value of the loaded cells.</summary>
        [DataMember]
        public float MinPressure { get; private set; }

        /// <summary>Highest value of the loaded cells.</summary>
        [DataMember]
        public float MaxPressure { get; private set; }

        /// <summary>Average value of the loaded cells.</summary>
        [DataMember]
        public float AvgPressure { get; private set; }

        /// <summary>Sum of the (weighted) loaded cells of the front part.</summary>
        [DataMember]
        public double TtlFrontPressure { get; private set; }

        /// <summary>Sum of the (weighted) loaded cells of the back part.</summary>
        [DataMember]
        public double TtlBackPressure { get; private set; }

        /// <summary>Sum of the (weighted) loaded cells.</summary>
        public double TtlPressure
        {
            get { return TtlFrontPressure + TtlBackPressure; }
        }

        /// <summary>Loaded area in mm² (loaded cells times the area of one cell).</summary>
        [DataMember]
        public int PressureAreaMM2 { get; private set; }

        /// <summary>Loaded area in percent of the sensor area.</summary>
        [DataMember]
        public int PercPressureArea { get; private set; }

        /// <summary>Centre of pressure of the frame, as the caller determined it.</summary>
        [DataMember]
        public Point? Masspoint { get; set; }

        /// <summary>Compare the cells with their tara thresholds instead of zero.</summary>
        public bool CalculateWithThresholds
        {
            get { return m_bCalculateWithThresholds; }
            set
            {
                m_bCalculateWithThresholds = value;
                Calculate();
            }
        }

        /// <summary>Surface area of the whole sensor in mm².</summary>
        public uint CompleteSensorAreaInMM2
        {
            get { return m_nCompleteSensorAreaInMM2; }
            set
            {
                m_nCompleteSensorAreaInMM2 = value;
                Calculate();
            }
        }

        #endregion Properties

        #region Calculation

        private void Calculate()
        {
            if (SensorValues == null || SensorValues.Length == 0)
                return;

            float[] arrValues = GetCalculationValues();
            int frontStart = Math.Max(0, m_nFrontCellsStartIndex);
            float min = float.MaxValue;
            float max = 0f;
            double sum = 0;
            double ttlFront = 0;
            double ttlBack = 0;
            int loadedCells = 0;
            for (int i = 0; i < SensorValues.Length; i++)
            {
                float value = arrValues[i];
                if (float.IsNaN(value) || value <= 0f)
                    continue;
                loadedCells++;
                min = Math.Min(min, value);
                max = Math.Max(max, value);
                sum += value;
                double weighted = (m_arrCellMultiplierMask != null && i < m_arrCellMultiplierMask.Length) ? value * m_arrCellMultiplierMask[i] : value;
                if (i >= frontStart)
                    ttlFront += weighted;
                else
                    ttlBack += weighted;
            }

            MinPressure = (loadedCells > 0) ? min : 0f;
            MaxPressure = max;
            AvgPressure = (loadedCells > 0) ? (float)(sum / loadedCells) : 0f;
            TtlFrontPressure = ttlFront;
            TtlBackPressure = ttlBack;
            PercPressureArea = 100 * loadedCells / SensorValues.Length;
            PressureAreaMM2 = (int)Math.Round((double)m_nCompleteSensorAreaInMM2 * loadedCells / SensorValues.Length);
        }

        /// <summary>The cell values the statistics are taken of: tared with CalculateWithThresholds.</summary>
        private float[] GetCalculationValues()
        {
            return (m_bCalculateWithThresholds && m_ThresholdParameters != null) ? m_ThresholdParameters.TaraSensorValues(SensorValues) : SensorValues;
        }

        /// <summary>
        /// Centre of pressure over the given cell positions: the positions of the loaded cells
        /// weighted with their values; null without load or positions.
        /// </summary>
        public Point? CalculateMasspoint(IList<Point2F> cellPositions)
        {
            if (cellPositions == null || SensorValues == null)
                return null;
            float[] arrValues = GetCalculationValues();
            double sum = 0, sumX = 0, sumY = 0;
            for (int i = 0; i < arrValues.Length && i < cellPositions.Count; i++)
            {
                if (float.IsNaN(arrValues[i]) || arrValues[i] <= 0f)
                    continue;
                sum += arrValues[i];
                sumX += arrValues[i] * cellPositions[i].X;
                sumY += arrValues[i] * cellPositions[i].Y;
            }
            return (sum > 0) ? new Point(sumX / sum, sumY / sum) : null;
        }

        /// <summary>
        /// Centres of the cells of a sensor with <paramref name="cellCount"/> cells on an area of
        /// <paramref name="width"/> x <paramref name="height"/>: row by row on a grid whose cells
        /// are as near to square as the area allows (e.g. 6 cells on 30 x 20: 3 columns, 2 rows,
        /// the first cell at 5, 5). Empty without cells or area.
        /// </summary>
        public static List<Point2F> GetCellPositions(int cellCount, double width, double height)
        {
            List<Point2F> lstPositions = new List<Point2F>();
            if (cellCount <= 0 || width <= 0 || height <= 0)
                return lstPositions;
            int columns = Math.Max(1, (int)Math.Round(Math.Sqrt(cellCount * width / height)));
            int rows = (cellCount + columns - 1) / columns;
            for (int i = 0; i < cellCount; i++)
                lstPositions.Add(new Point2F((float)((i % columns + 0.5) * width / columns), (float)((i / columns + 0.5) * height / rows)));
            return lstPositions;
        }

        #endregion Calculation
    }
}
