using MeasuringComponents.Pressure.MatrixSensor;
using System.Collections.Generic;
using System.Threading.Tasks;
using VisuPress.CoreTypes;

namespace VisuPress.Serializing
{
    /// <summary>
    /// Access to the records of a customer (master data entry) on the database server. A record
    /// is addressed by customer id and record id, a child record additionally by the id of its
    /// parent record.
    /// </summary>
    public interface IRecordDataClient
    {
        /// <summary>
        /// Stores (adds or overwrites) a record of the customer under the record's own id.
        /// </summary>
        Task<bool> Http_PutCustomerRecordAsync<T>(string customerId, T record) where T : MatrixSensorDataRecordBase;

        /// <summary>
        /// Stores (adds or overwrites) a child record of the given parent record under the child's
        /// own id.
        /// </summary>
        Task<bool> Http_PutCustomerChildRecordAsync(string customerId, string parentRecordId, MatrixSensorDataRecordBase childRecord);

        /// <summary>
        /// Returns the record, or null if there is none.
        /// </summary>
        Task<T> Http_GetCustomerRecordAsync<T>(string customerId, string recordId) where T : MatrixSensorDataRecordBase;

        /// <summary>
        /// Returns the child record of the given parent record, or null if there is none.
        /// </summary>
        Task<T> Http_GetCustomerChildRecordAsync<T>(string customerId, string parentRecordId, string childRecordId) where T : MatrixSensorDataRecordBase;

        /// <summary>
        /// Returns the info of a record or child record (looked up by its own id), or null.
        /// </summary>
        Task<RecordInfoCore> Http_GetCustomerRecordInfoAsync(string customerId, string recordId);

        /// <summary>
        /// Returns the info of a child record of the given parent record, or null.
        /// </summary>
        Task<RecordInfoCore> Http_GetCustomerChildRecordInfoAsync(string customerId, string parentRecordId, string childRecordId);

        /// <summary>
        /// Returns the records of the customer that are not child records (empty if there are
        /// none).
        /// </summary>
        Task<List<RecordShortInfo>> Http_GetCustomerRecordListAsync(string customerId);

        /// <summary>
        /// Returns the child records of the given parent record (empty if there are none).
        /// </summary>
        Task<List<RecordShortInfo>> Http_GetCustomerChildRecordListAsync(string customerId, string parentRecordId);

        /// <summary>
        /// Deletes the record (with its info). Returns true on success.
        /// </summary>
        Task<bool> Http_DeleteCustomerRecordAsync(string customerId, string recordId);

        /// <summary>
        /// Deletes the child record of the given parent record. Returns true on success.
        /// </summary>
        Task<bool> Http_DeleteCustomerChildRecordAsync(string customerId, string parentRecordId, string childRecordId);

        /// <summary>
        /// Deletes all child records of the given parent record; the parent stays. Returns true on
        /// success.
        /// </summary>
        Task<bool> Http_DeleteAllCustomerChildRecordsAsync(string customerId, string parentRecordId);
    }
}
