using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VisuPress.Serializing;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// The core of a record's info: which record it is, whom it belongs to, when it was taken and,
    /// for a child record, its parent. It is what the record info cache file (next to the record,
    /// with the temporary info extension) holds as JSON, what the database server returns for a
    /// record and what the comparison service sends between two program instances.
    /// </summary>
    [DataContract]
    public class RecordInfoCore
    {
        #region Properties

        /// <summary>
        /// Id of the record ("#" followed by the record guid, resp. the record's file name).
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Sensor type of the record, as <c>VisuPressSensorType.Stringified()</c>.
        /// </summary>
        [DataMember]
        public string RecordInfoTypeId { get; set; }

        /// <summary>
        /// Path of the record file (local storage).
        /// </summary>
        [DataMember]
        public string RecordFile { get; set; }

        /// <summary>
        /// Account number of the master data entry the record belongs to.
        /// </summary>
        [DataMember]
        public string AccountNumber { get; set; }

        /// <summary>
        /// Id of the master data entry the record belongs to.
        /// </summary>
        [DataMember]
        public string ParentPatientId { get; set; }

        /// <summary>
        /// Id of the parent record; empty for a record that is not a child record.
        /// </summary>
        [DataMember]
        public string ParentRecordId { get; set; }

        /// <summary>
        /// File name of the parent record; empty for a record that is not a child record.
        /// </summary>
        [DataMember]
        public string ParentRecordFileName { get; set; }

        /// <summary>
        /// True if the record was cut out of another record.
        /// </summary>
        public bool IsChildRecord
        {
            get { return !string.IsNullOrEmpty(ParentRecordId); }
        }

        /// <summary>
        /// Start of the recording (UTC).
        /// </summary>
        [DataMember]
        public DateTime RecordStart { get; set; }

        /// <summary>
        /// Time stamp of the original recording (UTC), kept when the record is copied or cut;
        /// null for records written before it existed.
        /// </summary>
        [DataMember]
        public DateTime? OriginalTimeStamp { get; set; }

        #endregion Properties

        #region Loading

        /// <summary>
        /// Loads a record info from its JSON file; returns null if it can not be read.
        /// </summary>
        public static async Task<RecordInfoCore> LoadRecordInfoCoreAsync(string filePath)
        {
            return await CustomSerializer.LoadFromFile<RecordInfoCore>(filePath);
        }

        #endregion Loading
    }
}
