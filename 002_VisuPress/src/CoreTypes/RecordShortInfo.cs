using System;
using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Entry of the record list of a customer on the database server: the record's id, the
    /// customer's account number, its sensor type and the time of its last change.
    /// </summary>
    [DataContract]
    public class RecordShortInfo
    {
        /// <summary>
        /// Id of the record.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Account number of the customer (master data entry) the record belongs to.
        /// </summary>
        [DataMember]
        public string AccountNumber { get; set; }

        /// <summary>
        /// Sensor type of the record, as <c>VisuPressSensorType.Stringified()</c>.
        /// </summary>
        [DataMember]
        public string RecordInfoTypeId { get; set; }

        /// <summary>
        /// Time of the last change of the record (UTC).
        /// </summary>
        [DataMember]
        public DateTime LastModified { get; set; }
    }
}
