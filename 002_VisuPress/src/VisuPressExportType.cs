using System.ComponentModel;

namespace VisuPress
{
    /// <summary>
    /// Kind of an export package (.vpzip); a package of a kind other than None carries a marker
    /// entry named after its kind ("VPExport_RecordData" or "VPExport_MasterData"), the names the
    /// imports look for. The record exports of the pages use several names for the record data kind.
    /// </summary>
    public enum VisuPressExportType
    {
        /// <summary>No marker entry.</summary>
        [Description("None")]
        None = 0,

        /// <summary>Export of record data.</summary>
        [Description("VPExport_RecordData")]
        RecordData = 1,
        /// <summary>Same as <see cref="RecordData"/>: a record with its child records.</summary>
        [Description("VPExport_RecordData")]
        Complete = RecordData,
        /// <summary>Same as <see cref="RecordData"/>: the measurements of a record.</summary>
        [Description("VPExport_RecordData")]
        Measurements = RecordData,
        /// <summary>Same as <see cref="RecordData"/>: the record in the current culture's number format.</summary>
        [Description("VPExport_RecordData")]
        Norm_Culture = RecordData,
        /// <summary>Same as <see cref="RecordData"/>: the record for a report.</summary>
        [Description("VPExport_RecordData")]
        Pdf = RecordData,

        /// <summary>Export of master data.</summary>
        [Description("VPExport_MasterData")]
        MasterData = 2
    }
}
