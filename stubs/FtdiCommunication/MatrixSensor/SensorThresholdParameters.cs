// Stand-in for the device library FtdiCommunication: the tara and neutral thresholds of a sensor.
// They hold their data for real; no device is involved.
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    /// <summary>
    /// Thresholds of a sensor with MatrixSize cells: tara thresholds and multipliers (a tared cell
    /// is the raw value minus its tara threshold, clamped at 0, times its tara multiplier), working
    /// thresholds and multipliers applied the same way to untared values, neutral thresholds and
    /// the value range.
    /// </summary>
    [DataContract(Name = "SensorThresholdParameters")]
    public class SensorThresholdParameters
    {
        #region Constructors

        /// <summary>
        /// Creates thresholds for no cells.
        /// </summary>
        public SensorThresholdParameters() : this(0u)
        {
        }

        /// <summary>
        /// Creates thresholds for nMatrixSize cells: no tara, the default tara offset.
        /// </summary>
        public SensorThresholdParameters(uint nMatrixSize)
        {
            MatrixSize = nMatrixSize;
            TaraThresholds = new float[nMatrixSize];
            TaraMultiplierThresholds = Enumerable.Repeat(1f, (int)nMatrixSize).ToArray();
            WorkingThresholds = new float[nMatrixSize];
            WorkingMultiplierThresholds = Enumerable.Repeat(1f, (int)nMatrixSize).ToArray();
            NeutralThresholds = new float[nMatrixSize];
            TaraValuesOffset = MatrixBaseConstants.DefaultTaraValuesOffset;
        }

        /// <summary>
        /// Copies the thresholds.
        /// </summary>
        public SensorThresholdParameters(SensorThresholdParameters other)
        {
            MatrixSize = other.MatrixSize;
            TaraThresholds = (float[])other.TaraThresholds.Clone();
            TaraMultiplierThresholds = (float[])other.TaraMultiplierThresholds.Clone();
            WorkingThresholds = (float[])other.WorkingThresholds.Clone();
            WorkingMultiplierThresholds = (float[])other.WorkingMultiplierThresholds.Clone();
            NeutralThresholds = (float[])other.NeutralThresholds.Clone();
            TaraValuesOffset = other.TaraValuesOffset;
            MinSensorValue = other.MinSensorValue;
            MaxSensorValue = other.MaxSensorValue;
            WasCalibrated = other.WasCalibrated;
            WasReCalibrated = other.WasReCalibrated;
        }

        #endregion Constructors

        #region Properties

        /// <summary>Number of cells.</summary>
        [DataMember] public uint MatrixSize { get; private set; }

        /// <summary>Tara threshold of each cell.</summary>
        [DataMember] public float[] TaraThresholds { get; private set; }

        /// <summary>Tara multiplier of each cell.</summary>
        [DataMember] public float[] TaraMultiplierThresholds { get; private set; }

        /// <summary>Working threshold of each cell.</summary>
        [DataMember] public float[] WorkingThresholds { get; private set; }

        /// <summary>Working multiplier of each cell.</summary>
        [DataMember] public float[] WorkingMultiplierThresholds { get; private set; }

        /// <summary>Neutral threshold of each cell.</summary>
        [DataMember] public float[] NeutralThresholds { get; private set; }

        /// <summary>Offset the tara thresholds were reset to.</summary>
        [DataMember] public float TaraValuesOffset { get; private set; }

        /// <summary>Smallest sensor value of the scale.</summary>
        [DataMember] public float MinSensorValue { get; set; }

        /// <summary>Largest sensor value of the scale.</summary>
        [DataMember] public float MaxSensorValue { get; set; }

        /// <summary>True once tara thresholds were set.</summary>
        [DataMember] public bool WasCalibrated { get; private set; }

        /// <summary>True when the last tara thresholds came from a re-calibration.</summary>
        [DataMember] public bool WasReCalibrated { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets the tara thresholds and marks the sensor as calibrated; updateProperties marks the
        /// new thresholds as those of a re-calibration (<see cref="WasReCalibrated"/>).
        /// </summary>
        public void SetTaraThresholds(float[] arrThresholds, bool updateProperties = false)
        {
            TaraThresholds = (float[])arrThresholds.Clone();
            MatrixSize = (uint)TaraThresholds.Length;
            WasCalibrated = true;
            WasReCalibrated = updateProperties;
        }

        /// <summary>
        /// Sets the offset of the tara thresholds.
        /// </summary>
        public void SetTaraValuesOffset(float fTaraValuesOffset)
        {
            TaraValuesOffset = fTaraValuesOffset;
        }

        /// <summary>
        /// Sets the neutral thresholds.
        /// </summary>
        public void SetNeutralThresholds(float[] arrThresholds)
        {
            NeutralThresholds = (float[])arrThresholds.Clone();
        }

        /// <summary>
        /// Resets every tara threshold to fTaraValuesOffset, every neutral threshold to
        /// fNeutralValue and the scale to fMinValue..fMaxValue; the sensor is no longer calibrated.
        /// </summary>
        public void ResetDefaultThresholds(float fTaraValuesOffset, float fMinValue, float fMaxValue, float fNeutralValue)
        {
            TaraValuesOffset = fTaraValuesOffset;
            TaraThresholds = Enumerable.Repeat(fTaraValuesOffset, (int)MatrixSize).ToArray();
            NeutralThresholds = Enumerable.Repeat(fNeutralValue, (int)MatrixSize).ToArray();
            MinSensorValue = fMinValue;
            MaxSensorValue = fMaxValue;
            WasCalibrated = false;
            WasReCalibrated = false;
        }

        /// <summary>
        /// Tared values: each raw value minus its tara threshold, clamped at 0, times its tara
        /// multiplier.
        /// </summary>
        public float[] TaraSensorValues(float[] arrSensorValues)
        {
            return ApplyThresholds(arrSensorValues, TaraThresholds, TaraMultiplierThresholds);
        }

        private static float[] ApplyThresholds(float[] arrSensorValues, float[] arrThresholds, float[] arrMultipliers)
        {
            float[] arrResult = new float[arrSensorValues.Length];
            for (int i = 0; i < arrSensorValues.Length; i++)
            {
                float fThreshold = i < arrThresholds.Length ? arrThresholds[i] : 0f;
                float fMultiplier = i < arrMultipliers.Length ? arrMultipliers[i] : 1f;
                arrResult[i] = Math.Max(0f, arrSensorValues[i] - fThreshold) * fMultiplier;
            }
            return arrResult;
        }

        #endregion Methods
    }
}
