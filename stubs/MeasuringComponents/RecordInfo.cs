// Stand-in for the maker's measurement library MeasuringComponents: the short information about a
// stored record that the record lists show, cached as JSON in the info file (.vprec~) next to the
// record file so the record itself need not be read again.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Helpers.Extensions;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Serializing;

namespace MeasuringComponents
{
    /// <summary>
    /// Short information about a stored record (base of the PlantaPress and SeatMat record infos).
    /// </summary>
    [DataContract]
    public class RecordInfo
    {
        #region Members

        /// <summary>Format version of the info.</summary>
        [DataMember(Name = "Version")]
        protected double m_Version;

        /// <summary>File of the parent record.</summary>
        private string m_strParentRecordFileName;

        /// <summary>Id of the parent record as given (the database server gives it).</summary>
        private string m_strParentRecordId;

        #endregion Members

        #region c'tors

        /// <summary>Empty info of the current format version.</summary>
        public RecordInfo()
        {
            m_Version = FORMATVERSION;
        }

        /// <summary>Info of the record file with the master data and remarks display texts.</summary>
        public RecordInfo(string recordFilePathname, string masterDataFullDisplayString = "", string remarksShortString = "")
            : this()
        {
            RecordFile = recordFilePathname;
            MasterDataDisplayString = masterDataFullDisplayString;
            RemarksShortString = remarksShortString;
        }

        /// <summary>Copy of another info.</summary>
        public RecordInfo(RecordInfo other)
        {
            m_Version = other.m_Version;
            RecordInfoTypeId = other.RecordInfoTypeId;
            Id = other.Id;
            RecordFile = other.RecordFile;
            ParentRecordFileName = other.ParentRecordFileName;
            ParentRecordId = other.ParentRecordId;
            RecordFormatVersion = other.RecordFormatVersion;
            AccountNumber = other.AccountNumber;
            RecordStart = other.RecordStart;
            RecordEnd = other.RecordEnd;
            OriginalTimeStamp = other.OriginalTimeStamp;
            RecordDescription = other.RecordDescription;
            RemarksShortString = other.RemarksShortString;
            MasterDataDisplayString = other.MasterDataDisplayString;
            RecordDateTimeLabel = other.RecordDateTimeLabel;
            RecordFileSize = other.RecordFileSize;
            RecordFileModified = other.RecordFileModified;
            IsInitialized = other.IsInitialized;
        }

        #endregion c'tors

        #region Properties

        /// <summary>Current format version of the info.</summary>
        public static double FORMATVERSION
        {
            get { return 1.0; }
        }

        /// <summary>Sensor type of the record (as text).</summary>
        [DataMember]
        public string RecordInfoTypeId { get; set; }

        /// <summary>Record id.</summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>Path of the record file (the info file keeps its name only: it lies beside it).</summary>
        public string RecordFile { get; set; }

        /// <summary>Name of the record file as the info file keeps it (read as RecordInfoCore.RecordFile).</summary>
        [DataMember(Name = "RecordFile")]
        private string RecordFileName
        {
            get { return string.IsNullOrEmpty(RecordFile) ? RecordFile : Path.GetFileName(RecordFile); }
            set { RecordFile = value; }
        }

        /// <summary>
        /// File of the parent record (child records only). Cleared, it unlinks the child: a parent
        /// id given before is dropped with it.
        /// </summary>
        [DataMember]
        public string ParentRecordFileName
        {
            get { return m_strParentRecordFileName; }
            set
            {
                m_strParentRecordFileName = value;
                if (string.IsNullOrEmpty(value))
                    m_strParentRecordId = null;
            }
        }

        /// <summary>
        /// Id of the parent record (child records only). Unless given, the name of the parent's
        /// record file without extension: a record's id in the folder of its master data.
        /// </summary>
        [DataMember]
        public string ParentRecordId
        {
            get { return (string.IsNullOrEmpty(m_strParentRecordId) && !string.IsNullOrEmpty(ParentRecordFileName)) ? Path.GetFileNameWithoutExtension(ParentRecordFileName) : m_strParentRecordId; }
            set { m_strParentRecordId = value; }
        }

        /// <summary>True for a child record.</summary>
        public bool IsChildRecord
        {
            get { return !string.IsNullOrEmpty(ParentRecordId) || !string.IsNullOrEmpty(ParentRecordFileName); }
        }

        /// <summary>Format version of the record.</summary>
        [DataMember]
        public double RecordFormatVersion { get; set; }

        /// <summary>Account number of the master data of the record.</summary>
        [DataMember]
        public string AccountNumber { get; set; }

        /// <summary>Start of the record (round-trip "O" format).</summary>
        public string RecordStart { get; set; }

        /// <summary>Start of the record as the info file keeps it (a date, read as RecordInfoCore.RecordStart).</summary>
        [DataMember(Name = "RecordStart", EmitDefaultValue = false)]
        private DateTime? RecordStartUtc
        {
            get
            {
                DateTime recordStart;
                return DateTime.TryParse(RecordStart, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out recordStart) ? recordStart : null;
            }
            set { RecordStart = value.HasValue ? value.Value.ToUniversalTime().ToString("O") : null; }
        }

        /// <summary>End of the record (round-trip "O" format).</summary>
        [DataMember]
        public string RecordEnd { get; set; }

        /// <summary>Start of the measurement the record was taken from.</summary>
        [DataMember]
        public DateTime? OriginalTimeStamp { get; set; }

        /// <summary>Description of the record.</summary>
        [DataMember]
        public string RecordDescription { get; set; }

        /// <summary>One-line remarks of the record.</summary>
        [DataMember]
        public string RemarksShortString { get; set; }

        /// <summary>Display text of the master data of the record.</summary>
        [DataMember]
        public string MasterDataDisplayString { get; set; }

        /// <summary>Date and time text shown for the record.</summary>
        [DataMember]
        public string RecordDateTimeLabel { get; set; }

        /// <summary>Size of the record file the info was made from.</summary>
        [DataMember]
        public ulong RecordFileSize { get; set; }

        /// <summary>Last write time (UTC) of the record file the info was made from.</summary>
        [DataMember]
        public DateTime RecordFileModified { get; set; }

        /// <summary>True when the info is filled in.</summary>
        public bool IsInitialized { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>True when the record file differs in size or last write time from the one the info was made from.</summary>
        public bool IsRecordFileChanged(FileInfo recordFileInfo)
        {
            if (recordFileInfo == null || !recordFileInfo.Exists)
                return true;
            // The info file keeps the time to the millisecond only, so a difference below a second counts as equal.
            return (ulong)recordFileInfo.Length != RecordFileSize || Math.Abs((recordFileInfo.LastWriteTimeUtc - RecordFileModified.ToUniversalTime()).TotalSeconds) >= 1.0;
        }

        /// <summary>True when the info is of the current format and carries every field a list shows.</summary>
        public bool IsComplete()
        {
            return m_Version >= FORMATVERSION && !string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(RecordStart) && !string.IsNullOrEmpty(RecordEnd) &&
                   RecordDescription != null && RemarksShortString != null && MasterDataDisplayString != null;
        }

        /// <summary>
        /// Text of the info in the record lists: the start in local time (the original one where
        /// known), the length and the description in quotes, e.g. "2024-05-17 14:03:09  (00:01:30)  'Walk'".
        /// </summary>
        public override string ToString()
        {
            DateTime recordStart = RecordStart.ConvertToDateTimeEx();
            string text = (OriginalTimeStamp ?? recordStart).AsLocalTime().AsTimestampString(false);
            DateTime recordEnd = RecordEnd.ConvertToDateTimeEx();
            if (!recordStart.IsEmptyDate() && !recordEnd.IsEmptyDate())
                text += string.Format(CultureInfo.InvariantCulture, "  ({0:hh\\:mm\\:ss})", (recordEnd - recordStart).Duration());
            if (!string.IsNullOrEmpty(RecordDescription))
                text += "  '" + RecordDescription + "'";
            return text;
        }

        /// <summary>Record id from the (original) record start and the record guid.</summary>
        public static string CreateRecordId(DateTime recordStartUtc, Guid recordGuid)
        {
            return recordStartUtc.ToUniversalTime().ToString("yyyyMMddHHmmssfff") + "#" + recordGuid.ToString();
        }

        /// <summary>File name (with extension) of a record that started at the local time.</summary>
        public static string CreateRecordFilename(DateTime recordStartLocal)
        {
            return "Record " + recordStartLocal.ToString("yyyy-MM-dd HH-mm-ss") + MasterDataComponents.VisuPressStorageNames.GetRecordDataFileExtension(VisuPress.Properties.Settings.VisuPressSettings);
        }

        /// <summary>File name of the info file of a record file.</summary>
        public static string GetTmpInfoFilenameForStorageFile(string recordFilePath)
        {
            return Path.GetFileNameWithoutExtension(recordFilePath) + MasterDataComponents.VisuPressStorageNames.GetRecordDataTmpInfoFileExtension(VisuPress.Properties.Settings.VisuPressSettings);
        }

        /// <summary>Reads an info file; null when it is missing or broken.</summary>
        public static async Task<T> LoadRecordDataTmpInfoAsync<T>(string infoFilePath) where T : RecordInfo
        {
            try
            {
                if (!File.Exists(infoFilePath))
                    return null;
                string json;
                using (StreamReader reader = new StreamReader(infoFilePath))
                    json = await reader.ReadToEndAsync();
                return await CustomSerializer.DeserializeJson<T>(json, true);
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("LoadRecordDataTmpInfoAsync(...) failed!", e);
                return null;
            }
        }

        /// <summary>Writes an info file (replacing it).</summary>
        public static async Task<bool> SaveRecordDataTmpInfoAsync<T>(T recordInfo, string infoFilePath) where T : RecordInfo
        {
            try
            {
                // Written as the base type: the derived infos (PlantaPress, SeatMat) carry no own
                // data contract, and the lists read every info file as RecordInfo.
                string json = await CustomSerializer.SerializeJson(new RecordInfo(recordInfo), true);
                if (json == null)
                    return false;
                using (StreamWriter writer = new StreamWriter(infoFilePath, false))
                    await writer.WriteAsync(json);
                return true;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("SaveRecordDataTmpInfoAsync(...) failed!", e);
                return false;
            }
        }

        /// <summary>
        /// The path of an existing file given as its path or, as the pages pass a record to
        /// delete, as "&lt;account number&gt;/&lt;path&gt;" (for its info file with '\' instead of '/', as
        /// Path.GetDirectoryName gives it under Windows); the path as given when neither exists.
        /// </summary>
        internal static string GetExistingFilePath(string filePath)
        {
            int idx = filePath.IndexOfAny(new char[] { '/', '\\' });
            if (File.Exists(filePath) || idx <= 0)
                return filePath;
            // The rest after the account number, or, for a rooted path of this system, from the '/' on.
            foreach (string candidate in new string[] { filePath.Substring(idx + 1), filePath.Substring(idx) })
            {
                if (File.Exists(candidate))
                    return candidate;
            }
            return filePath;
        }

        /// <summary>Deletes an info file (given as GetExistingFilePath takes it); true when it is gone.</summary>
        public static async Task<bool> DeleteRecordDataTmpInfoFileAsync(string infoFilePath)
        {
            try
            {
                infoFilePath = GetExistingFilePath(infoFilePath);
                if (File.Exists(infoFilePath))
                    File.Delete(infoFilePath);
                return true;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("DeleteRecordDataTmpInfoFileAsync(...) failed!", e);
                return false;
            }
        }

        /// <summary>
        /// The info as the product's core type (for the comparison and the database server). Without
        /// an original time stamp of its own, the record's start is its original time stamp, as the
        /// record files keep it.
        /// </summary>
        public static Task<RecordInfoCore> ToCore(RecordInfo recordInfo)
        {
            if (recordInfo == null)
                return Task.FromResult<RecordInfoCore>(null);
            DateTime recordStart;
            bool bHasRecordStart = DateTime.TryParse(recordInfo.RecordStart, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out recordStart);
            RecordInfoCore core = new RecordInfoCore()
            {
                Id = recordInfo.Id,
                RecordInfoTypeId = recordInfo.RecordInfoTypeId,
                RecordFile = recordInfo.RecordFile,
                AccountNumber = recordInfo.AccountNumber,
                ParentRecordId = recordInfo.ParentRecordId,
                ParentRecordFileName = recordInfo.ParentRecordFileName,
                RecordStart = bHasRecordStart ? recordStart : DateTime.MinValue,
                OriginalTimeStamp = recordInfo.OriginalTimeStamp ?? (bHasRecordStart ? recordStart : null)
            };
            return Task.FromResult(core);
        }

        /// <summary>An info from the product's core type.</summary>
        public static Task<RecordInfo> FromCore(RecordInfoCore core)
        {
            if (core == null)
                return Task.FromResult<RecordInfo>(null);
            RecordInfo recordInfo = new RecordInfo(core.RecordFile)
            {
                Id = core.Id,
                RecordInfoTypeId = core.RecordInfoTypeId,
                AccountNumber = core.AccountNumber,
                ParentRecordFileName = core.ParentRecordFileName,
                ParentRecordId = core.ParentRecordId,
                RecordStart = core.RecordStart.ToString("O"),
                OriginalTimeStamp = core.OriginalTimeStamp,
                IsInitialized = true
            };
            return Task.FromResult(recordInfo);
        }

        #endregion Methods
    }
}
