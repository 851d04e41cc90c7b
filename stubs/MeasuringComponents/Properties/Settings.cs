// Stand-in for the maker's measurement library MeasuringComponents: its own user settings (record
// storage format, sensor interpolation, benchmark output, cell index font size).
using System.Configuration;

namespace MeasuringComponents.Properties
{
    /// <summary>
    /// User settings of the measurement library, kept by the .NET settings provider (user.config).
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings m_DefaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>The settings instance of the program.</summary>
        public static Settings Default
        {
            get { return m_DefaultInstance; }
        }

        /// <summary>Records are saved in the binary record format (otherwise as JSON).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SerializeRecordsAsBinary
        {
            get { return (bool)this[nameof(SerializeRecordsAsBinary)]; }
            set { this[nameof(SerializeRecordsAsBinary)] = value; }
        }

        /// <summary>The chosen SensorInterpolationVariant (as int).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int CurrentSensorInterpolationVariant
        {
            get { return (int)this[nameof(CurrentSensorInterpolationVariant)]; }
            set { this[nameof(CurrentSensorInterpolationVariant)] = value; }
        }

        /// <summary>Benchmark results are written to the log.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DoOutputBenchmarkResults
        {
            get { return (bool)this[nameof(DoOutputBenchmarkResults)]; }
            set { this[nameof(DoOutputBenchmarkResults)] = value; }
        }

        /// <summary>Font size of the cell indices shown on a sensor.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("8")]
        public double CellIndiecesFontSize
        {
            get { return (double)this[nameof(CellIndiecesFontSize)]; }
            set { this[nameof(CellIndiecesFontSize)] = value; }
        }
    }
}
