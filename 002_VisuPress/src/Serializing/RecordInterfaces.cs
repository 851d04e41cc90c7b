using VisuPress.CoreTypes;

namespace VisuPress.Serializing
{
    /// <summary>
    /// A record that tells its sensor type and format version.
    /// </summary>
    public interface IRecordInfo
    {
        /// <summary>Sensor type of the record.</summary>
        VisuPressSensorType VisuPressSensorType { get; }

        /// <summary>Format version of the record.</summary>
        double Version { get; }
    }

    /// <summary>
    /// A record that carries the properties of its sensors.
    /// </summary>
    public interface ISensorProperties
    {
    }

    /// <summary>
    /// Settings that provide the folders, file names and extensions of records.
    /// </summary>
    public interface IVisuPressRecordSettings
    {
    }
}
