using System.Threading.Tasks;

namespace VisuPress.Serializing
{
    /// <summary>
    /// Saves a record to the given path (a file path, or "customerId/recordId" resp.
    /// "customerId/parentId/childId" on the database server). Returns true on success.
    /// </summary>
    public delegate Task<bool> SaveRecordDataAsyncDelegate<T>(T record, string path, bool doOverwrite);

    /// <summary>
    /// Loads a record from the given path; returns null when it can not be loaded.
    /// </summary>
    public delegate Task<T> LoadRecordDataAsyncDelegate<T>(string path);

    /// <summary>
    /// Deletes the record at the given path. Returns true on success.
    /// </summary>
    public delegate Task<bool> DeleteRecordDataAsyncDelegate(string path);
}
