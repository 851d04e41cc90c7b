/*
 * Serializable calibration result for a pair of sensors, with tara values, neutral values and an
 * overall maximum for each sensor. The serialized names differ from the class name. Each value has
 * an older Left/Right member and a newer Sensor0/Sensor1 member. OnSerializing empties the older
 * members so that only the newer names are written. OnDeserialized copies older values into the
 * newer members when only the old names were present. The derived properties build per-element
 * maximum arrays and a scale range from the stored values.
 */
using System.Runtime.Serialization;

namespace VisuPress
{
    /// <summary>
    /// Das serialisierbare Objekt, mit dem Kalibrierergebnisse abgespeichert oder geladen werden
    /// </summary>
    [DataContract(Name="SolePairCalibResult")]
    public class PlantaPressDeviceSetCalibResult
    {
        [DataMember(Name = "WasCalibrated")]
        private bool m_WasCalibrated;

        /// <summary>
        /// The Left/Right members carry EmitDefaultValue = false, so they are left out of the
        /// output whenever they hold 0 or null, as OnSerializing ensures.
        /// </summary>
        [DataMember(Name = "MaxValueOverallLeft", EmitDefaultValue = false)]
        private float m_MaxValueOverallLeftObsolete;
        [DataMember(Name = "MaxValueOverallSensor0")]
        [OptionalField(VersionAdded = 2)] private float m_MaxValueOverallSensor0;

        [DataMember(Name = "MaxValueOverallRight", EmitDefaultValue = false)]
        private float m_MaxValueOverallRightObsolete;
        [DataMember(Name = "MaxValueOverallSensor1")]
        [OptionalField(VersionAdded = 2)] private float m_MaxValueOverallSensor1;

        [DataMember(Name = "TaraValuesOffset")]
        private float m_TaraValuesOffset;
        [DataMember(Name = "TaraValuesLeft", EmitDefaultValue = false)]
        private float[] m_arrTaraValuesLeftObsolete;
        [DataMember(Name = "TaraValuesSensor0")]
        [OptionalField(VersionAdded = 2)] private float[] m_arrTaraValuesSensor0;

        [DataMember(Name = "TaraValuesRight", EmitDefaultValue = false)]
        private float[] m_arrTaraValuesRightObsolete;
        [DataMember(Name = "TaraValuesSensor1")]
        [OptionalField(VersionAdded = 2)] private float[] m_arrTaraValuesSensor1;

        [DataMember(Name = "NeutralValuesLeft", EmitDefaultValue = false)]
        private float[] m_arrNeutralValuesLeftObsolete;
        [DataMember(Name = "NeutralValuesSensor0")]
        [OptionalField(VersionAdded = 2)] private float[] m_arrNeutralValuesSensor0;

        [DataMember(Name = "NeutralValuesRight", EmitDefaultValue = false)]
        private float[] m_arrNeutralValuesRightObsolete;
        [DataMember(Name = "NeutralValuesSensor1")]
        [OptionalField(VersionAdded = 2)] private float[] m_arrNeutralValuesSensor1;

        /// <summary>
        /// gibt an, ob die Sensoren kalibriert worden sind
        /// </summary>
        public bool WasCalibrated { get { return m_WasCalibrated; } set { m_WasCalibrated = value; } }


        /// <summary>
        /// der höchste Wert, der als Maximalwert für den Datenvisualizer zur Verfügung stehen darf
        /// </summary>
        public float MaxValueOverallSensor0 { get { return m_MaxValueOverallSensor0; } set { m_MaxValueOverallSensor0 = value; } }


        /// <summary>
        /// der höchste Wert, der als Maximalwert für den Datenvisualizer zur Verfügung stehen darf
        /// </summary>
        public float MaxValueOverallSensor1 { get { return m_MaxValueOverallSensor1; } set { m_MaxValueOverallSensor1 = value; } }

        /// <summary>
        /// der Offset, der zu allen Sensoren hinzuaddiert wird
        /// </summary>
        public float TaraValuesOffset { get { return m_TaraValuesOffset; } set { m_TaraValuesOffset = value; } }

        /// <summary>
        /// die Tara-Werte, von denen die verschiedenen Sensoren ihre jeweiligen Neutralwerten abziehen, bevor eine Normalisierung durchgeführt wird
        /// </summary>
        public float[] TaraValuesSensor0 { get { return m_arrTaraValuesSensor0; } set { m_arrTaraValuesSensor0 = value; } }

        /// <summary>
        /// Overwrites every element in place with the same value and keeps the array length; a null
        /// array is left as it is. For example, {1, 2, 3} with 0.5 becomes {0.5, 0.5, 0.5}.
        /// </summary>
        public void ResetTaraValuesOverallSensor0(float newOverallTara)
        {
            if (m_arrTaraValuesSensor0 == null)
                return;

            for (int i = 0; i < m_arrTaraValuesSensor0.Length; i++)
                m_arrTaraValuesSensor0[i] = newOverallTara;
        }

        /// <summary>
        /// die Tara-Werte, von denen die verschiedenen Sensoren ihre jeweiligen Neutralwerten abziehen, bevor eine Normalisierung durchgeführt wird
        /// </summary>
        public float[] TaraValuesSensor1 { get { return m_arrTaraValuesSensor1; } set { m_arrTaraValuesSensor1 = value; } }

        /// <summary>
        /// Same in-place fill for sensor 1; null is skipped.
        /// </summary>
        public void ResetTaraValuesOverallSensor1(float newOverallTara)
        {
            if (m_arrTaraValuesSensor1 == null)
                return;

            for (int i = 0; i < m_arrTaraValuesSensor1.Length; i++)
                m_arrTaraValuesSensor1[i] = newOverallTara;
        }

        /// <summary>
        /// die nach dem Taravorgang gemessenen Nullpunkt-Werte der Sensoren (laufen durch eine Division nach Normalisierung auf Null)
        /// </summary>
        public float[] NeutralValuesSensor0 { get { return m_arrNeutralValuesSensor0; } set { m_arrNeutralValuesSensor0 = value; } }

        /// <summary>
        /// Sets every neutral value of sensor 0 to the given value; null is skipped.
        /// </summary>
        public void ResetNeutralValuesOverallSensor0(float newOverallNeutralValue)
        {
            if (m_arrNeutralValuesSensor0 == null)
                return;

            for (int i = 0; i < m_arrNeutralValuesSensor0.Length; i++)
                m_arrNeutralValuesSensor0[i] = newOverallNeutralValue;
        }

        /// <summary>
        /// die nach dem Taravorgang gemessenen Nullpunkt-Werte der Sensoren (laufen durch eine Division nach Normalisierung auf Null)
        /// </summary>
        public float[] NeutralValuesSensor1 { get { return m_arrNeutralValuesSensor1; } set { m_arrNeutralValuesSensor1 = value; } }

        /// <summary>
        /// Sets every neutral value of sensor 1 to the given value; null is skipped.
        /// </summary>
        public void ResetNeutralValuesOverallSensor1(float newOverallNeutralValue)
        {
            if (m_arrNeutralValuesSensor1 == null)
                return;

            for (int i = 0; i < m_arrNeutralValuesSensor1.Length; i++)
                m_arrNeutralValuesSensor1[i] = newOverallNeutralValue;
        }

        /// <summary>
        /// DataContractSerializer does not run constructors, so these defaults (maximum 50,
        /// zero-filled arrays of sensorMatrixSize) apply only to objects created in code. A
        /// deserialized instance holds 0 or null for any member missing from the data.
        /// </summary>
        public PlantaPressDeviceSetCalibResult(int sensorMatrixSize)
        {
            m_TaraValuesOffset = 0f;
            m_MaxValueOverallSensor0 = 50f;
            m_MaxValueOverallSensor1 = 50f;
            m_arrTaraValuesSensor0 = new float[sensorMatrixSize];
            m_arrTaraValuesSensor1 = new float[sensorMatrixSize];
            m_arrNeutralValuesSensor0 = new float[sensorMatrixSize];
            m_arrNeutralValuesSensor1 = new float[sensorMatrixSize];
        }

        public float[] MaxValuesSensor0
        {
            get
            {
                // A new array is built on each call, sized after the neutral array and not the
                // tara array. For example, 3 neutral values and a maximum of 50 give {50, 50, 50}.
                // Changing the returned array does not change the stored maximum, and a null
                // neutral array throws.
                float[] arrMaxValuesSensor0 = new float[m_arrNeutralValuesSensor0.Length];
                for (int i = 0; i < m_arrNeutralValuesSensor0.Length; i++)
                    arrMaxValuesSensor0[i] = m_MaxValueOverallSensor0;

                return arrMaxValuesSensor0;
            }
        }

        public float[] MaxValuesSensor1
        {
            get
            {
                // Same construction for sensor 1, sized after its neutral array; a null neutral
                // array throws.
                float[] arrMaxValuesSensor1 = new float[m_arrNeutralValuesSensor1.Length];
                for (int i = 0; i < m_arrNeutralValuesSensor1.Length; i++)
                    arrMaxValuesSensor1[i] = m_MaxValueOverallSensor1;

                return arrMaxValuesSensor1;
            }
        }

        /// <summary>
        /// The larger of the two maxima; for example, 50 and 80 give 80.
        /// </summary>
        public float CalibratedMaxScaleValue => System.Math.Max(MaxValueOverallSensor0, MaxValueOverallSensor1);

        public float CalibratedMinScaleValue
        {
            get
            {
                // The result starts at the upper scale value and drops to the smallest neutral
                // value of either sensor. With a maximum of 80 and neutral values {2, 5} and
                // {1.5}, the result is 1.5. If no neutral value lies below the maximum, or both
                // arrays are empty, the maximum itself is returned. Both arrays must be non-null.
                float minScale = CalibratedMaxScaleValue;

                foreach (float value in m_arrNeutralValuesSensor0)
                    if (value < minScale)
                        minScale = value;

                foreach (float value in m_arrNeutralValuesSensor1)
                    if (value < minScale)
                        minScale = value;

                return minScale;
            }
        }

        /// <summary>
        /// OnSerializing
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Resetting the old members to 0 and null keeps them out of the written data because
            // of EmitDefaultValue = false.
            m_MaxValueOverallLeftObsolete = 0;
            m_MaxValueOverallRightObsolete = 0;
            m_arrTaraValuesLeftObsolete = null;
            m_arrTaraValuesRightObsolete = null;
            m_arrNeutralValuesLeftObsolete = null;
            m_arrNeutralValuesRightObsolete = null;

            m_MaxValueOverallSensor0 = MaxValueOverallSensor0;
            m_MaxValueOverallSensor1 = MaxValueOverallSensor1;
            m_arrTaraValuesSensor0   = TaraValuesSensor0;
            m_arrTaraValuesSensor1   = TaraValuesSensor1;
            m_arrNeutralValuesSensor0 = NeutralValuesSensor0;
            m_arrNeutralValuesSensor1 = NeutralValuesSensor1;
        }

        /// <summary>
        /// OnDeserialized
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc)
        {
            // The newer member wins whenever it is non-zero. A file that has only
            // MaxValueOverallLeft = 80 gives Sensor0 the value 80. If both are missing, the value
            // stays 0, not the constructor's 50.
            if (m_MaxValueOverallSensor0 == 0 && m_MaxValueOverallLeftObsolete != 0)
                m_MaxValueOverallSensor0 = m_MaxValueOverallLeftObsolete;
            MaxValueOverallSensor0 = m_MaxValueOverallSensor0;

            if (m_MaxValueOverallSensor1 == 0 && m_MaxValueOverallRightObsolete != 0)
                m_MaxValueOverallSensor1 = m_MaxValueOverallRightObsolete;
            MaxValueOverallSensor1 = m_MaxValueOverallSensor1;

            // For the arrays a non-null newer value wins. The old array is taken only when the new
            // one is absent, and if both are missing the array stays null.
            if (m_arrTaraValuesSensor0 == null && m_arrTaraValuesLeftObsolete != null)
                m_arrTaraValuesSensor0 = m_arrTaraValuesLeftObsolete;
            TaraValuesSensor0 = m_arrTaraValuesSensor0;

            if (m_arrTaraValuesSensor1 == null && m_arrTaraValuesRightObsolete != null)
                m_arrTaraValuesSensor1 = m_arrTaraValuesRightObsolete;
            TaraValuesSensor1 = m_arrTaraValuesSensor1;

            if (m_arrNeutralValuesSensor0 == null && m_arrNeutralValuesLeftObsolete != null)
                m_arrNeutralValuesSensor0 = m_arrNeutralValuesLeftObsolete;
            NeutralValuesSensor0 = m_arrNeutralValuesSensor0;

            if (m_arrNeutralValuesSensor1 == null && m_arrNeutralValuesRightObsolete != null)
                m_arrNeutralValuesSensor1 = m_arrNeutralValuesRightObsolete;
            NeutralValuesSensor1 = m_arrNeutralValuesSensor1;
        }
    }
}
