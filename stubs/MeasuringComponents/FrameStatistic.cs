// Stand-in for the maker's measurement library MeasuringComponents: the statistics of one pressure
// frame (minimum, maximum, average and total pressure, loaded area, front/back split).
using System;
using System.Runtime.Serialization;
using System.Windows;
using FtdiCommunication.MatrixSensor.Pressure;

namespace MeasuringComponents
{
    /// <summary>
    /// Statistics of one frame of sensor cell values. A cell counts as loaded when its value is
    /// above zero, or above its tara threshold when CalculateWithThresholds is set. Pressure values
    /// are taken over the loaded cells; a cell multiplier mask weights the cells' share of the total.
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

            float[] arrThresholds = (m_bCalculateWithThresholds && m_ThresholdParameters != null) ? m_ThresholdParameters.TaraThresholds : null;
            int frontStart = Math.Max(0, m_nFrontCellsStartIndex);
            float min = float.MaxValue;
            float max = 0f;
            double sum = 0;
            double ttlFront = 0;
            double ttlBack = 0;
            int loadedCells = 0;
            for (int i = 0; i < SensorValues.Length; i++)
            {
                float threshold = (arrThresholds != null && i < arrThresholds.Length) ? arrThresholds[i] : 0f;
                float value = SensorValues[i];
                if (float.IsNaN(value) || value <= threshold)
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

        #endregion Calculation
    }
}
