using System.ComponentModel;

namespace VisuPress
{
    /// <summary>
    /// Kind of an export package (.vpzip); a package of a kind other than None carries a marker
    /// entry named after its kind ("RecordData" or "MasterData"). The record exports of the pages
    /// use several names for the record data kind.
    /// </summary>
    public enum VisuPressExportType
    {
        /// <summary>No marker entry.</summary>
        [Description("None")]
        None = 0,

        /// <summary>Export of record data.</summary>
        [Description("RecordData")]
        RecordData = 1,
        /// <summary>Same as <see cref="RecordData"/>: a record with its child records.</summary>
        [Description("RecordData")]
        Complete = RecordData,
        /// <summary>Same as <see cref="RecordData"/>: the measurements of a record.</summary>
        [Description("RecordData")]
        Measurements = RecordData,
        /// <summary>Same as <see cref="RecordData"/>: the record in the current culture's number format.</summary>
        [Description("RecordData")]
        Norm_Culture = RecordData,
        /// <summary>Same as <see cref="RecordData"/>: the record for a report.</summary>
        [Description("RecordData")]
        Pdf = RecordData,

        /// <summary>Export of master data.</summary>
        [Description("MasterData")]
        MasterData = 2
    }
}
