// Stand-in for the maker's measurement library MeasuringComponents: the base class of the pressure
// records (PlantaPressDataRecord, SeatMatDataRecord). It keeps the raw and time-aligned frames, their
// statistics and the IMU frames, the remarks and the record's identity, saves and loads record files
// (.vprec) through the converter tables of the derived records, cuts child records and writes CSV.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using FtdiCommunication.MatrixSensor.IMU;
using Helpers.Extensions;
using FtdiCommunication.MatrixSensor.Pressure;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Serializing;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    #region Interfaces

    /// <summary>
    /// A record whose pressure frames are written to and read from the binary record file.
    /// </summary>
    public interface ISensorValuesFrames
    {
        /// <summary>Start of the record (UTC).</summary>
        DateTime TimeStamp { get; }

        /// <summary>Number of sensor streams.</summary>
        uint StreamCount { get; }

        /// <summary>Named binary fields of the record (everything but frames and sensor properties).</summary>
        ConverterTableItem[] DataMemberConverterTable { get; }

        /// <summary>Raw frames of a stream, or null when there are none.</summary>
        SortedDictionary<DateTime, float[]> GetCompleteRawFrames(int sensorFramesetIndex);

        /// <summary>Replaces the raw frames of a stream.</summary>
        bool SetCompleteRawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, bool bSensorFound);

        /// <summary>Sensor properties of a stream.</summary>
        Dictionary<ushort, byte[]> GetCompleteSensorProperties(int sensorFramesetIndex);

        /// <summary>Sets the sensor properties of a stream (and the sensor data built from them).</summary>
        bool SetCompleteSensorProperties(int sensorFramesetIndex, Dictionary<ushort, byte[]> sensorProperties, bool bSensorFound);

        /// <summary>Fills the raw frames of a stream from a temporary download file.</summary>
        Task<bool> InitializeRawFramesFromTmpFile(int sensorFramesetIndex, string tmpFilePath, bool bSensorFound);

        /// <summary>Fills the raw frames of a stream from downloaded frames (their statistics are calculated).</summary>
        Task<bool> InitializeRawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, bool bSensorFound);

        /// <summary>Device (client) properties of a stream.</summary>
        Dictionary<ushort, byte[]> GetCompleteDeviceProperties(int sensorFramesetIndex);

        /// <summary>Sets the device (client) properties of a stream.</summary>
        bool SetCompleteDeviceProperties(int sensorFramesetIndex, Dictionary<ushort, byte[]> deviceProperties, bool bSensorFound);
    }

    /// <summary>
    /// A record whose IMU frames are written to and read from the binary record file.
    /// </summary>
    public interface IIMUValuesFrames
    {
        /// <summary>Start of the record (UTC).</summary>
        DateTime TimeStamp { get; }

        /// <summary>Number of sensor streams.</summary>
        uint StreamCount { get; }

        /// <summary>IMU request bit mask per stream.</summary>
        byte[] IMUDataRequestBitMaskByte { get; set; }

        /// <summary>Raw IMU frames of a stream, or null when there are none.</summary>
        SortedDictionary<DateTime, MatrixIMUData> GetCompleteIMURawFrames(int imuFramesetIndex);

        /// <summary>Fills the raw IMU frames of a stream from downloaded frames.</summary>
        Task<bool> InitializeIMURawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw, bool bSensorFound);

        /// <summary>Replaces the raw IMU frames of a stream.</summary>
        bool SetCompleteIMURawFrames(int imuFramesetIndex, SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw, bool bSensorDataFound);
    }

    #endregion Interfaces

    /// <summary>
    /// Base of the matrix sensor records. Raw frames are keyed by their UTC time stamp, the
    /// time-aligned ("complemented") frames by their offset from the record start.
    /// </summary>
    [DataContract]
    public abstract class MatrixSensorDataRecordBase
    {
        #region Members

        [DataMember(Name = "SensorDeviceCount")]
        protected uint m_StreamCount;
        [DataMember(Name = "Version")]
        protected double m_Version;
        [DataMember(Name = "VisuPressSensorType")]
        protected VisuPressSensorType m_VisuPressSensorType;
        [DataMember(Name = "OwnerId")]
        protected Guid m_OwnerGuid;
        [DataMember(Name = "RecordGuid")]
        protected Guid m_RecordGuid;
        [DataMember(Name = "MaxNmScale")]
        protected float m_MaxNmScale;
        [DataMember(Name = "MinNmScale")]
        protected float m_MinNmScale;
        [DataMember(Name = "TimeStamp")]
        protected DateTime m_RecordStart;
        [DataMember(Name = "RecordEnd")]
        protected DateTime m_RecordEnd;
        [DataMember(Name = "OriginalTimeStamp")]
        protected DateTime? m_OriginalTimeStamp;
        [DataMember(Name = "RemarkList")]
        protected List<RemarkItem> m_RemarkList;
        [DataMember(Name = "Remarks")]
        protected string m_Remarks = "";
        [DataMember(Name = "SensorThresholdParameters")]
        protected SensorThresholdParameters[] m_SensorThresholdParameters;
        [DataMember(Name = "ParentRecordFileName")]
        protected string m_strParentRecordFileName = "";
        [DataMember(Name = "ParentRecordId")]
        protected string m_strParentRecordId = "";
        /// <summary>
        /// Folder of the parent record file, known to a child record cut from it until it is saved.
        /// </summary>
        private string m_strParentRecordFolder = "";
        [DataMember(Name = "RecordDescription")]
        protected string m_strRecordDescription = "";
        [DataMember(Name = "SensorValuesFramesetsRaw")]
        protected SortedDictionary<DateTime, float[]>[] m_SensorValuesFramesetsRaw;
        [DataMember(Name = "SensorStatisticsFramesetsRaw")]
        protected SortedDictionary<DateTime, FrameStatistic>[] m_SensorStatisticsFramesetsRaw;
        [DataMember(Name = "IMUValuesFramesetsRaw")]
        protected SortedDictionary<DateTime, MatrixIMUData>[] m_IMUValuesFramesetsRaw;

        protected MatrixDeviceSetInfo m_DeviceSetInfo;
        protected bool[] m_bSensorDataInitialized;
        protected SortedDictionary<TimeSpan, float[]>[] m_SensorValuesFramesets;
        protected SortedDictionary<int, FrameStatistic>[] m_SensorStatisticsFramesets;
        protected SortedDictionary<TimeSpan, MatrixIMUData>[] m_IMUValuesFramesets;
        protected byte[] m_arrIMUDataRequestBitMaskByte;

        /// <summary>Visualization used for the sensor specific export files.</summary>
        private MatrixVisualizationViewSingleton m_ExportVisualization;

        #endregion Members

        #region c'tors

        /// <summary>
        /// Creates an empty record with the given number of sensor streams.
        /// </summary>
        protected MatrixSensorDataRecordBase(uint streamCount)
        {
            m_StreamCount = streamCount;
            m_RecordGuid = Guid.NewGuid();
            m_RecordStart = DateTime.UtcNow;
            m_RecordEnd = m_RecordStart;
            LastModified = DateTimeOffset.UtcNow;
            m_RemarkList = new List<RemarkItem>();
            EnsureStreamArrays();
        }

        /// <summary>
        /// Creates an empty record for the master data with the id <paramref name="ownerGuid"/>.
        /// </summary>
        protected MatrixSensorDataRecordBase(uint streamCount, Guid ownerGuid, float minNmScale, float maxNmScale, MatrixDeviceSetInfo deviceSetInfo, string remarks)
            : this(streamCount)
        {
            m_OwnerGuid = ownerGuid;
            m_MinNmScale = minNmScale;
            m_MaxNmScale = maxNmScale;
            m_DeviceSetInfo = deviceSetInfo;
            m_Remarks = remarks;
            m_SensorThresholdParameters = SetSensorThresholdParametersFromDeviceSetInfo();
        }

        /// <summary>
        /// Files stored as JSON may lack members; the per-stream containers are created for them.
        /// Without a stored stream count the record class decides the count and creates them.
        /// </summary>
        [OnDeserialized]
        private void OnBaseDeserialized(StreamingContext context)
        {
            if (m_RemarkList == null)
                m_RemarkList = new List<RemarkItem>();
            if (m_StreamCount > 0)
                EnsureStreamArrays();
        }

        /// <summary>
        /// Creates (or enlarges) every per-stream container to StreamCount slots; existing slots keep
        /// their content.
        /// </summary>
        internal void EnsureStreamArrays()
        {
            int count = (int)m_StreamCount;
            m_SensorValuesFramesetsRaw = Resize(m_SensorValuesFramesetsRaw, count, () => new SortedDictionary<DateTime, float[]>());
            m_SensorStatisticsFramesetsRaw = Resize(m_SensorStatisticsFramesetsRaw, count, () => new SortedDictionary<DateTime, FrameStatistic>());
            m_IMUValuesFramesetsRaw = Resize(m_IMUValuesFramesetsRaw, count, () => new SortedDictionary<DateTime, MatrixIMUData>());
            m_SensorValuesFramesets = Resize(m_SensorValuesFramesets, count, () => new SortedDictionary<TimeSpan, float[]>());
            m_SensorStatisticsFramesets = Resize(m_SensorStatisticsFramesets, count, () => new SortedDictionary<int, FrameStatistic>());
            m_IMUValuesFramesets = Resize(m_IMUValuesFramesets, count, () => new SortedDictionary<TimeSpan, MatrixIMUData>());
            m_SensorThresholdParameters = Resize(m_SensorThresholdParameters, count, () => null);
            m_arrIMUDataRequestBitMaskByte = Resize(m_arrIMUDataRequestBitMaskByte, count, () => (byte)0);
        }

        private static T[] Resize<T>(T[] arrSource, int count, Func<T> createItem)
        {
            T[] arrResult = arrSource;
            if (arrResult == null || arrResult.Length < count)
            {
                arrResult = new T[count];
                if (arrSource != null)
                    Array.Copy(arrSource, arrResult, arrSource.Length);
            }
            for (int i = 0; i < arrResult.Length; i++)
            {
                if (arrResult[i] == null)
                    arrResult[i] = createItem();
            }
            return arrResult;
        }

        #endregion c'tors

        #region Abstract and virtual members

        /// <summary>The device set the record was measured with.</summary>
        public virtual MatrixDeviceSetInfo DeviceSetInfo
        {
            get { return m_DeviceSetInfo; }
            set { m_DeviceSetInfo = value; }
        }

        /// <summary>The remarks text of the record.</summary>
        public virtual string Remarks
        {
            get { return m_Remarks; }
            set { m_Remarks = value; }
        }

        /// <summary>One-line form of the remarks.</summary>
        public virtual string RemarksShortString
        {
            get { return (m_Remarks ?? "").Replace(Environment.NewLine, ""); }
        }

        /// <summary>Builds the time-aligned framesets from the raw ones.</summary>
        public abstract bool CalculateComplementedRecordFramesets();

        /// <summary>Save handler of the record type (file or database server).</summary>
        internal abstract SaveRecordDataAsyncDelegate<MatrixSensorDataRecordBase> SaveRecordAsyncHandler { get; }

        /// <summary>Load handler of the record type (file or database server).</summary>
        internal abstract LoadRecordDataAsyncDelegate<MatrixSensorDataRecordBase> LoadRecordAsyncHandler { get; }

        /// <summary>Delete handler of the record type (file or database server).</summary>
        internal abstract DeleteRecordDataAsyncDelegate DeleteRecordAsyncHandler { get; }

        /// <summary>Version text of the program that writes the record (written into the CSV export).</summary>
        protected abstract string GetVisuPressVersionFromExecutingAssembly();

        #endregion Abstract and virtual members

        #region Properties

        /// <summary>Colors of the data streams in charts and reports (stream index = color index).</summary>
        public static Color[] Colors
        {
            // Made on each call (no static field of a WPF type, so the record class also loads where
            // the WPF assemblies are missing).
            get { return new Color[] { System.Windows.Media.Colors.DodgerBlue, System.Windows.Media.Colors.OrangeRed, System.Windows.Media.Colors.ForestGreen, System.Windows.Media.Colors.DarkOrchid }; }
        }

        /// <summary>Number of sensor streams.</summary>
        public uint StreamCount
        {
            get { return m_StreamCount; }
        }

        /// <summary>Format version of the record.</summary>
        public double Version
        {
            get { return m_Version; }
        }

        /// <summary>Sensor type of the record.</summary>
        public VisuPressSensorType VisuPressSensorType
        {
            get { return m_VisuPressSensorType; }
        }

        /// <summary>Id of the master data (patient) the record belongs to.</summary>
        public Guid OwnerId
        {
            get { return m_OwnerGuid; }
            set { m_OwnerGuid = value; }
        }

        /// <summary>Unique id of the record.</summary>
        public Guid RecordGuid
        {
            get { return m_RecordGuid; }
            set { m_RecordGuid = value; }
        }

        /// <summary>
        /// Record id: the name (without extension) of the record file the record was last saved to
        /// or loaded from, as the record lists and the info file name read it; for a record read from
        /// the database server ("&lt;account&gt;/&lt;id&gt;" or "&lt;account&gt;/&lt;parent id&gt;/&lt;id&gt;") the id
        /// the server keeps it under; otherwise built from the original start time and the record guid.
        /// </summary>
        public string RecordId
        {
            get { return string.IsNullOrEmpty(LastSavedAsPath) ? RecordInfo.CreateRecordId(OriginalTimeStamp ?? TimeStamp, m_RecordGuid) : Path.IsPathRooted(LastSavedAsPath) ? Path.GetFileNameWithoutExtension(LastSavedAsPath) : LastSavedAsPath.Substring(LastSavedAsPath.LastIndexOf('/') + 1); }
        }

        /// <summary>Account number of the master data the record belongs to.</summary>
        [DataMember(Name = "AccountNumber")]
        public string AccountNumber { get; set; } = "";

        /// <summary>Time of the last change of the record.</summary>
        [DataMember(Name = "LastModified")]
        public DateTimeOffset LastModified { get; set; }

        /// <summary>Start of the record (UTC).</summary>
        public DateTime TimeStamp
        {
            get { return m_RecordStart; }
        }

        /// <summary>Start of the measurement the record (or its parent) was taken from (UTC).</summary>
        public DateTime? OriginalTimeStamp
        {
            get { return m_OriginalTimeStamp; }
            set { m_OriginalTimeStamp = value; }
        }

        /// <summary>Length of the record.</summary>
        public TimeSpan RecordLength
        {
            get { return m_RecordEnd - m_RecordStart; }
        }

        /// <summary>Short description of the record.</summary>
        public string RecordDescription
        {
            get { return m_strRecordDescription; }
            set { m_strRecordDescription = value; }
        }

        /// <summary>Lowest value of the color scale.</summary>
        public float MinNmScale
        {
            get { return m_MinNmScale; }
            set { m_MinNmScale = value; }
        }

        /// <summary>Highest value of the color scale.</summary>
        public float MaxNmScale
        {
            get { return m_MaxNmScale; }
            set { m_MaxNmScale = value; }
        }

        /// <summary>Remarks and markers of the record.</summary>
        public List<RemarkItem> RemarkList
        {
            get { return m_RemarkList; }
            set { m_RemarkList = value; }
        }

        /// <summary>Id of the parent record; empty when the record is no child record.</summary>
        public string ParentRecordId
        {
            get { return m_strParentRecordId; }
            set { m_strParentRecordId = value; }
        }

        /// <summary>File name of the parent record; empty when the record is no child record.</summary>
        public string ParentRecordFileName
        {
            get { return m_strParentRecordFileName; }
            set { m_strParentRecordFileName = value; }
        }

        /// <summary>
        /// A record is a child record while it carries a parent record id. Setting false removes
        /// the link to the parent.
        /// </summary>
        public bool IsChildRecord
        {
            get { return !string.IsNullOrEmpty(m_strParentRecordId); }
            set
            {
                if (!value)
                {
                    m_strParentRecordId = "";
                    m_strParentRecordFileName = "";
                }
            }
        }

        /// <summary>Id of the parent record as stored in the record.</summary>
        public string StaticParentRecordId
        {
            get { return m_strParentRecordId; }
        }

        /// <summary>
        /// Path of the parent record file: a child record lies in the folder named after its parent,
        /// beside the parent file. Empty for a record without parent or path.
        /// </summary>
        public string ParentDataFile
        {
            get
            {
                if (!IsChildRecord || string.IsNullOrEmpty(LastSavedAsPath) || string.IsNullOrEmpty(m_strParentRecordFileName))
                    return "";
                string childFolder = Path.GetDirectoryName(LastSavedAsPath);
                return Path.Combine(Path.GetDirectoryName(childFolder) ?? "", Path.GetFileName(m_strParentRecordFileName));
            }
        }

        /// <summary>Path the record was last loaded from or saved to.</summary>
        public string LastSavedAsPath { get; set; }

        /// <summary>True when the record changed since it was loaded or saved.</summary>
        public bool IsDirty { get; set; }

        /// <summary>True when the record was completely loaded or created.</summary>
        public bool IsInitialized { get; set; }

        /// <summary>Threshold parameters per stream.</summary>
        public SensorThresholdParameters[] SensorThresholdParameters
        {
            get { return m_SensorThresholdParameters; }
            set { m_SensorThresholdParameters = value; }
        }

        /// <summary>IMU request bit mask per stream.</summary>
        public byte[] IMUDataRequestBitMaskByte
        {
            get { return m_arrIMUDataRequestBitMaskByte; }
            set { m_arrIMUDataRequestBitMaskByte = value; }
        }

        /// <summary>IMU data version supported by the sensor of each stream.</summary>
        public string[] IMUSupportedVersion
        {
            get
            {
                string[] arrVersions = new string[m_StreamCount];
                for (int i = 0; i < arrVersions.Length; i++)
                    arrVersions[i] = (m_DeviceSetInfo != null && m_DeviceSetInfo.IsSensorDataDefined(i)) ? m_DeviceSetInfo.GetIMUDataSupportedVersion(i) : "";
                return arrVersions;
            }
        }

        /// <summary>Time-aligned frames per stream.</summary>
        public SortedDictionary<TimeSpan, float[]>[] SensorValuesFramesets
        {
            get { return m_SensorValuesFramesets; }
        }

        /// <summary>Raw frames per stream.</summary>
        public SortedDictionary<DateTime, float[]>[] SensorValuesFramesetsRaw
        {
            get { return m_SensorValuesFramesetsRaw; }
        }

        /// <summary>Statistics of the raw frames per stream; an empty slot set gets an empty statistics set.</summary>
        public SortedDictionary<DateTime, FrameStatistic>[] SensorStatisticsFramesetsRaw
        {
            get { return m_SensorStatisticsFramesetsRaw; }
            set { m_SensorStatisticsFramesetsRaw = Resize(value, (int)m_StreamCount, () => new SortedDictionary<DateTime, FrameStatistic>()); }
        }

        /// <summary>Time-aligned IMU frames per stream.</summary>
        public SortedDictionary<TimeSpan, MatrixIMUData>[] IMUValuesFramesets
        {
            get { return m_IMUValuesFramesets; }
        }

        /// <summary>Number of time-aligned frames (the longest stream).</summary>
        public int FrameCount
        {
            get
            {
                int count = 0;
                for (int i = 0; m_SensorValuesFramesets != null && i < m_SensorValuesFramesets.Length; i++)
                    count = Math.Max(count, GetFramesCount(i));
                return count;
            }
        }

        #endregion Properties

        #region Frame access

        /// <summary>True when the stream index has a pressure frameset.</summary>
        public bool IsValidSensorValueFrameset(int streamIndex)
        {
            return streamIndex >= 0 && m_SensorValuesFramesets != null && streamIndex < m_SensorValuesFramesets.Length &&
                   m_SensorValuesFramesetsRaw != null && streamIndex < m_SensorValuesFramesetsRaw.Length;
        }

        /// <summary>True when the stream index has an IMU frameset.</summary>
        public bool IsValidIMUValueFrameset(int streamIndex)
        {
            return streamIndex >= 0 && m_IMUValuesFramesetsRaw != null && streamIndex < m_IMUValuesFramesetsRaw.Length &&
                   m_IMUValuesFramesets != null && streamIndex < m_IMUValuesFramesets.Length;
        }

        /// <summary>Number of time-aligned frames of a stream.</summary>
        public int GetFramesCount(int streamIndex)
        {
            if (!IsValidSensorValueFrameset(streamIndex) || m_SensorValuesFramesets[streamIndex] == null)
                return 0;
            return m_SensorValuesFramesets[streamIndex].Count;
        }

        /// <summary>Number of raw frames of a stream.</summary>
        public int GetRawFramesCount(int streamIndex)
        {
            if (!IsValidSensorValueFrameset(streamIndex) || m_SensorValuesFramesetsRaw[streamIndex] == null)
                return 0;
            return m_SensorValuesFramesetsRaw[streamIndex].Count;
        }

        /// <summary>Raw frames per second of a stream over the span of its raw frames.</summary>
        public double GetRawFPS(int streamIndex)
        {
            int count = GetRawFramesCount(streamIndex);
            if (count < 2)
                return 0;
            SortedDictionary<DateTime, float[]> frames = m_SensorValuesFramesetsRaw[streamIndex];
            double seconds = (frames.Keys.Last() - frames.Keys.First()).TotalSeconds;
            return (seconds > 0) ? (count - 1) / seconds : 0;
        }

        /// <summary>
        /// Time key (offset from the record start) of a time-aligned frame; the last frame's key for
        /// an index past the end, zero for an empty stream.
        /// </summary>
        public TimeSpan GetTimeKeyByFrameIndex(int streamIndex, int frameIndex)
        {
            int count = GetFramesCount(streamIndex);
            if (count == 0)
                return TimeSpan.Zero;
            frameIndex = Math.Max(0, Math.Min(frameIndex, count - 1));
            return m_SensorValuesFramesets[streamIndex].Keys.ElementAt(frameIndex);
        }

        /// <summary>
        /// Index of the time-aligned frame at a time key: the last frame whose key is not later than
        /// <paramref name="timeKey"/> (0 before the first frame, -1 for an empty stream).
        /// </summary>
        public int GetFrameIndexByTimeKey(int streamIndex, TimeSpan timeKey)
        {
            int count = GetFramesCount(streamIndex);
            if (count == 0)
                return -1;
            List<TimeSpan> keys = m_SensorValuesFramesets[streamIndex].Keys.ToList();
            int idx = keys.BinarySearch(timeKey);
            if (idx < 0)
                idx = Math.Max(0, ~idx - 1);
            return idx;
        }

        /// <summary>The time-aligned frame of a stream at a time key, or null.</summary>
        public float[] GetFrame(int streamIndex, TimeSpan timeKey)
        {
            float[] frame = null;
            if (GetFramesCount(streamIndex) > 0)
                m_SensorValuesFramesets[streamIndex].TryGetValue(timeKey, out frame);
            return frame;
        }

        /// <summary>
        /// Statistic of the time-aligned frame with the index: the statistic of the raw frame at the
        /// same time, or null.
        /// </summary>
        public FrameStatistic GetStatisticForFrame(int streamIndex, int frameIndex)
        {
            if (GetFramesCount(streamIndex) == 0)
                return null;
            FrameStatistic statistic = null;
            if (m_SensorStatisticsFramesets[streamIndex] != null && m_SensorStatisticsFramesets[streamIndex].TryGetValue(frameIndex, out statistic))
                return statistic;
            DateTime key = m_RecordStart + GetTimeKeyByFrameIndex(streamIndex, frameIndex);
            if (m_SensorStatisticsFramesetsRaw[streamIndex] != null)
                m_SensorStatisticsFramesetsRaw[streamIndex].TryGetValue(key, out statistic);
            return statistic;
        }

        /// <summary>Stores (or replaces) the statistic of the raw frame at the time stamp.</summary>
        public void AddStatisticForFrame(int streamIndex, FrameStatistic statistic, DateTime timeStamp)
        {
            if (!IsValidSensorValueFrameset(streamIndex))
                return;
            lock (m_SensorStatisticsFramesetsRaw)
            {
                m_SensorStatisticsFramesetsRaw[streamIndex][timeStamp] = statistic;
            }
        }

        /// <summary>
        /// Adds a raw frame (a copy of <paramref name="values"/>) at the time stamp; the record end
        /// moves with the newest frame.
        /// </summary>
        public void AddFrameValues(int streamIndex, float[] values, DateTime timeStamp)
        {
            if (!IsValidSensorValueFrameset(streamIndex) || values == null)
                return;
            lock (m_SensorValuesFramesetsRaw)
            {
                // The first frame of the record sets its start and end.
                if (m_SensorValuesFramesetsRaw.All(frames => frames.Count == 0))
                {
                    m_RecordStart = timeStamp;
                    m_RecordEnd = timeStamp;
                }
                m_SensorValuesFramesetsRaw[streamIndex][timeStamp] = (float[])values.Clone();
                if (timeStamp < m_RecordStart)
                    m_RecordStart = timeStamp;
                if (timeStamp > m_RecordEnd)
                    m_RecordEnd = timeStamp;
            }
            IsDirty = true;
        }

        /// <summary>Fills the raw frames of a stream from a temporary download file of the record type.</summary>
        public Task<bool> InitializePressureRawFramesFromTmpFile(int streamIndex, string tmpFilePath)
        {
            return ((ISensorValuesFrames)this).InitializeRawFramesFromTmpFile(streamIndex, tmpFilePath, true);
        }

        /// <summary>Fills the raw frames of a stream from downloaded frames.</summary>
        public Task<bool> InitializePressureRawFramesFromCollection(int streamIndex, SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw)
        {
            return ((ISensorValuesFrames)this).InitializeRawFrames(streamIndex, sensorValuesFramesetRaw, true);
        }

        /// <summary>Fills the raw IMU frames of a stream from downloaded frames.</summary>
        public Task<bool> InitializeIMURawFramesFromCollection(int streamIndex, SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw)
        {
            return ((IIMUValuesFrames)this).InitializeIMURawFrames(streamIndex, imuValuesFramesetRaw, true);
        }

        /// <summary>
        /// Rebuilds the raw frames of a stream from its time-aligned frames (records that carry only
        /// the time-aligned frames); statistics are calculated for each frame.
        /// </summary>
        protected bool RebuildRawFramesetData(int streamIndex)
        {
            if (!IsValidSensorValueFrameset(streamIndex))
                return false;
            SortedDictionary<DateTime, float[]> rawFrames = new SortedDictionary<DateTime, float[]>();
            SortedDictionary<DateTime, FrameStatistic> rawStatistics = new SortedDictionary<DateTime, FrameStatistic>();
            MatrixDeviceSetInfo.MatrixSensorData sensorData = (m_DeviceSetInfo != null && m_DeviceSetInfo.IsSensorDataDefined(streamIndex)) ? m_DeviceSetInfo.GetSensorDataByIndex(streamIndex) : null;
            foreach (KeyValuePair<TimeSpan, float[]> frame in m_SensorValuesFramesets[streamIndex])
            {
                DateTime key = m_RecordStart + frame.Key;
                if (rawFrames.ContainsKey(key))
                    continue;
                rawFrames.Add(key, frame.Value);
                rawStatistics.Add(key, new FrameStatistic(frame.Value, sensorData?.SensorThresholdParameters, sensorData != null ? sensorData.SensorSurfaceAreaInMM2 : 0));
            }
            m_SensorValuesFramesetsRaw[streamIndex] = rawFrames;
            m_SensorStatisticsFramesetsRaw[streamIndex] = rawStatistics;
            return true;
        }

        /// <summary>Threshold parameters of each stream as the device set's sensors carry them.</summary>
        public SensorThresholdParameters[] SetSensorThresholdParametersFromDeviceSetInfo()
        {
            SensorThresholdParameters[] arrResult = new SensorThresholdParameters[m_StreamCount];
            for (int i = 0; i < arrResult.Length; i++)
            {
                if (m_DeviceSetInfo != null && m_DeviceSetInfo.IsSensorDataDefined(i))
                    arrResult[i] = m_DeviceSetInfo.GetSensorDataByIndex(i).SensorThresholdParameters;
                else if (m_SensorThresholdParameters != null && i < m_SensorThresholdParameters.Length)
                    arrResult[i] = m_SensorThresholdParameters[i];
            }
            return arrResult;
        }

        /// <summary>Sets the format version of the record.</summary>
        public void ResetVersion(double version)
        {
            m_Version = version;
        }

        /// <summary>Description of the record: start (local time) and length.</summary>
        public string GetRecordInfoString()
        {
            DateTime start = (m_OriginalTimeStamp ?? m_RecordStart).ToLocalTime();
            return string.Format(CultureInfo.CurrentCulture, "{0} {1} ({2:hh\\:mm\\:ss})", start.ToShortDateString(), start.ToLongTimeString(), RecordLength.Duration());
        }

        #endregion Frame access

        #region Record files

        /// <summary>
        /// True when the file holds a record stored as JSON (it starts with '{' after white space);
        /// binary record files start with a signature.
        /// </summary>
        public static async Task<bool> IsFileStoredAsJsonAsync(string filePath)
        {
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] buffer = new byte[64];
                    int read = await stream.ReadAsync(buffer, 0, buffer.Length);
                    string start = Encoding.UTF8.GetString(buffer, 0, read).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
                    return start.StartsWith("{");
                }
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("IsFileStoredAsJsonAsync(...) failed!", e);
                return false;
            }
        }

        /// <summary>
        /// Saves the record to a file: binary through the record's converter table when
        /// Settings.SerializeRecordsAsBinary is set (compressed per BaseConstants.CompressBinaryRecords),
        /// as JSON otherwise. Without <paramref name="doOverwrite"/> an existing file is kept and
        /// false returned.
        /// </summary>
        public static async Task<bool> SaveRecordDataAsync<T>(MatrixSensorDataRecordBase recordToSave, string filePath, bool doOverwrite) where T : MatrixSensorDataRecordBase
        {
            if (recordToSave == null || string.IsNullOrEmpty(filePath))
                return false;
            try
            {
                string folder = Path.GetDirectoryName(filePath);
                if (recordToSave.IsChildRecord && !string.IsNullOrEmpty(recordToSave.m_strParentRecordFileName))
                {
                    // A child record lies in the folder named after its parent, beside the parent
                    // file; a bare file name is put there too.
                    string childFolderName = Path.GetFileNameWithoutExtension(recordToSave.m_strParentRecordFileName);
                    if (string.IsNullOrEmpty(folder))
                        folder = recordToSave.m_strParentRecordFolder;
                    if (!string.Equals(Path.GetFileName(folder), childFolderName, StringComparison.OrdinalIgnoreCase))
                        folder = Path.Combine(folder ?? "", childFolderName);
                    filePath = Path.Combine(folder, Path.GetFileName(filePath));
                }
                if (File.Exists(filePath) && !doOverwrite)
                    return false;
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                recordToSave.LastModified = DateTimeOffset.UtcNow;
                if (MeasuringComponents.Properties.Settings.Default.SerializeRecordsAsBinary)
                    await SensorDataRecordConverter.SaveRecordToBinaryFile(recordToSave, filePath, BaseConstants.CompressBinaryRecords);
                else if (!await CustomSerializer.SaveToFile(recordToSave, filePath, false, false, true))
                    return false;

                recordToSave.LastSavedAsPath = filePath;
                recordToSave.IsDirty = false;
                return true;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("SaveRecordDataAsync(...) failed!", e);
                return false;
            }
        }

        /// <summary>
        /// Loads a record file stored as binary or as JSON. A JSON file is rewritten as binary when
        /// Settings.SerializeRecordsAsBinary is set. Returns null when the file is missing or broken.
        /// </summary>
        public static async Task<T> LoadRecordDataAsync<T>(string filePath) where T : MatrixSensorDataRecordBase, new()
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return null;
            try
            {
                T result;
                if (await IsFileStoredAsJsonAsync(filePath))
                {
                    result = await CustomSerializer.LoadFromFile<T>(filePath, false, false, true);
                    if (result == null)
                        return null;
                    result.CalculateComplementedRecordFramesets();
                    if (MeasuringComponents.Properties.Settings.Default.SerializeRecordsAsBinary)
                        await SensorDataRecordConverter.SaveRecordToBinaryFile(result, filePath, BaseConstants.CompressBinaryRecords);
                }
                else
                {
                    result = await SensorDataRecordConverter.LoadRecordFromBinaryFile<T>(filePath);
                    if (result == null)
                        return null;
                }

                if (!result.OriginalTimeStamp.HasValue)
                    result.OriginalTimeStamp = result.TimeStamp;
                if (string.IsNullOrEmpty(result.RecordDescription))
                    result.RecordDescription = result.GetRecordInfoString();
                // A child record whose parent is found neither in the folder above nor as a folder
                // beside it stands alone (a child kept when its parent was deleted moves up).
                string recordFolder = Path.GetDirectoryName(Path.GetFullPath(filePath));
                if (result.IsChildRecord && !File.Exists(Path.Combine(Path.GetDirectoryName(recordFolder) ?? recordFolder, result.ParentRecordFileName ?? "")) &&
                    !Directory.Exists(Path.Combine(recordFolder, result.ParentRecordFileName ?? "")))
                    result.IsChildRecord = false;

                // The sensors of the device set share the record's threshold parameters.
                for (int i = 0; result.DeviceSetInfo != null && i < result.DeviceSetInfo.SensorConnectionCount && i < result.SensorThresholdParameters.Length; i++)
                {
                    if (result.DeviceSetInfo.IsSensorDataDefined(i) && result.SensorThresholdParameters[i] != null)
                        result.DeviceSetInfo.GetSensorDataByIndex(i).SensorThresholdParameters = result.SensorThresholdParameters[i];
                }

                result.LastSavedAsPath = filePath;
                result.IsDirty = false;
                result.IsInitialized = true;
                return result;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("LoadRecordDataAsync(...) failed!", e);
                return null;
            }
        }

        /// <summary>
        /// Deletes a record file, given as its path or as "&lt;account number&gt;/&lt;path&gt;". Its child
        /// records are left to the caller, which deletes them or moves them up.
        /// </summary>
        public static async Task<bool> DeleteRecordDataAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;
            try
            {
                filePath = RecordInfo.GetExistingFilePath(filePath);
                if (!File.Exists(filePath))
                    return false;
                File.Delete(filePath);
                return true;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("DeleteRecordDataAsync(...) failed!", e);
                return false;
            }
        }

        /// <summary>
        /// Cuts the time-aligned frames <paramref name="startFrame"/> to <paramref name="endFrame"/>
        /// (inclusive) out of a record into a new child record of it. Returns null when the range is
        /// empty.
        /// </summary>
        public static async Task<T> ExtractChildRecordData<T>(T parentRecord, int startFrame, int endFrame, PercentProgressCallback percentProgressedCallback) where T : MatrixSensorDataRecordBase, new()
        {
            if (parentRecord == null)
                return null;
            try
            {
                int first = Math.Max(0, Math.Min(startFrame, endFrame));
                int last = Math.Min(Math.Max(startFrame, endFrame), parentRecord.FrameCount - 1);
                if (last < first)
                    return null;

                // Made as the loaders make a record: the device set the constructor builds would
                // be replaced by the parent's.
                T child = await CustomSerializer.DeserializeJson<T>("{\"SensorDeviceCount\":" + parentRecord.m_StreamCount + "}", true);
                child.m_StreamCount = parentRecord.m_StreamCount;
                child.EnsureStreamArrays();
                child.m_Version = parentRecord.m_Version;
                child.m_VisuPressSensorType = parentRecord.m_VisuPressSensorType;
                child.m_OwnerGuid = parentRecord.m_OwnerGuid;
                child.m_RecordGuid = Guid.NewGuid();
                child.m_MinNmScale = parentRecord.m_MinNmScale;
                child.m_MaxNmScale = parentRecord.m_MaxNmScale;
                child.AccountNumber = parentRecord.AccountNumber;
                child.DeviceSetInfo = parentRecord.DeviceSetInfo;
                child.m_SensorThresholdParameters = (SensorThresholdParameters[])parentRecord.m_SensorThresholdParameters.Clone();
                child.m_arrIMUDataRequestBitMaskByte = (byte[])parentRecord.m_arrIMUDataRequestBitMaskByte.Clone();
                child.m_Remarks = parentRecord.m_Remarks;
                child.m_strParentRecordId = parentRecord.RecordId;
                child.m_strParentRecordFileName = string.IsNullOrEmpty(parentRecord.LastSavedAsPath) ? "" : Path.GetFileName(parentRecord.LastSavedAsPath);
                child.m_strParentRecordFolder = string.IsNullOrEmpty(parentRecord.LastSavedAsPath) ? "" : Path.GetDirectoryName(parentRecord.LastSavedAsPath);

                DateTime cutStart = parentRecord.m_RecordStart + parentRecord.GetTimeKeyByFrameIndex(0, first);
                DateTime cutEnd = parentRecord.m_RecordStart + parentRecord.GetTimeKeyByFrameIndex(0, last);
                int percentOld = -1;
                for (int stream = 0; stream < parentRecord.m_StreamCount; stream++)
                {
                    foreach (KeyValuePair<DateTime, float[]> frame in parentRecord.m_SensorValuesFramesetsRaw[stream].Where(f => f.Key >= cutStart && f.Key <= cutEnd))
                    {
                        child.m_SensorValuesFramesetsRaw[stream].Add(frame.Key, frame.Value);
                        FrameStatistic statistic;
                        if (parentRecord.m_SensorStatisticsFramesetsRaw[stream].TryGetValue(frame.Key, out statistic))
                            child.m_SensorStatisticsFramesetsRaw[stream].Add(frame.Key, statistic);
                    }
                    foreach (KeyValuePair<DateTime, MatrixIMUData> frame in parentRecord.m_IMUValuesFramesetsRaw[stream].Where(f => f.Key >= cutStart && f.Key <= cutEnd))
                        child.m_IMUValuesFramesetsRaw[stream].Add(frame.Key, frame.Value);

                    int percentNew = 100 * (stream + 1) / (int)parentRecord.m_StreamCount;
                    if (percentProgressedCallback != null && percentNew > percentOld)
                        await percentProgressedCallback(percentNew);
                    percentOld = percentNew;
                }

                // The remarks and markers of the parent go with the child.
                child.m_RemarkList = parentRecord.RemarkList == null ? new List<RemarkItem>() : parentRecord.RemarkList.ToList();
                List<DateTime> lstKeys = child.m_SensorValuesFramesetsRaw.SelectMany(frames => frames.Keys).ToList();
                child.m_RecordStart = lstKeys.Count > 0 ? lstKeys.Min() : cutStart;
                child.m_RecordEnd = lstKeys.Count > 0 ? lstKeys.Max() : cutEnd;
                // A child starts at its first frame (its file is named after that time).
                child.m_OriginalTimeStamp = (parentRecord.OriginalTimeStamp ?? parentRecord.TimeStamp) + (child.m_RecordStart - parentRecord.m_RecordStart);
                child.CalculateComplementedRecordFramesets();
                child.m_strRecordDescription = child.GetRecordInfoString();
                child.LastModified = DateTimeOffset.UtcNow;
                child.IsDirty = true;
                child.IsInitialized = true;
                return child;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("ExtractChildRecordData(...) failed!", e);
                return null;
            }
        }

        #endregion Record files

        #region CSV export

        /// <summary>
        /// Keeps the visualization whose sensor geometry the export describes.
        /// </summary>
        public void SetVisSpecificParametersForExport(ref MatrixVisualizationViewSingleton visualization)
        {
            m_ExportVisualization = visualization;
        }

        /// <summary>
        /// Names of the files ExportDataCSVExt writes for <paramref name="exportFilePath"/>: one file
        /// per stream and kind of values, beside the chosen name.
        /// </summary>
        public List<string> GetSpecificExportDataFileNames(string exportFilePath, bool useAbsoluteTimeStamps)
        {
            List<string> lstFiles = new List<string>();
            foreach (string kind in new string[] { "SensorValuesRaw", "SensorValuesTared", "StatisticsRaw", "StatisticsTared", "IMUValues" })
            {
                for (int stream = 0; stream < m_StreamCount; stream++)
                    lstFiles.Add(GetExportFileName(exportFilePath, stream, kind, useAbsoluteTimeStamps));
            }
            lstFiles.Add(GetExportFileName(exportFilePath, -1, "RecordInfo", useAbsoluteTimeStamps));
            return lstFiles;
        }

        private string GetExportFileName(string exportFilePath, int stream, string kind, bool useAbsoluteTimeStamps)
        {
            // Named like the program's own CSV files: "<name> <sensor> StartTime(<start>)_<kind><extension>";
            // the start time tells exports of several records of the same name apart.
            string folder = Path.GetDirectoryName(exportFilePath) ?? "";
            string name = Path.GetFileNameWithoutExtension(exportFilePath);
            string extension = Path.GetExtension(exportFilePath);
            string sensor = (stream < 0) ? " AllSensors" : string.Format(" Sensor{0}", stream);
            string time = useAbsoluteTimeStamps ? "" : string.Format(" StartTime({0})", TimeStamp.AsExactUtcTimestampString()).Replace(":", ".");
            return Path.Combine(folder, string.Format("{0}{1}{2}_{3}{4}", name, sensor, time, kind, string.IsNullOrEmpty(extension) ? ".csv" : extension));
        }

        /// <summary>
        /// Writes the chosen values of the record as ';'-separated CSV files (first line "sep=;",
        /// numbers in the current culture). Time column: offset from the record start, or the
        /// absolute local time with <paramref name="useAbsoluteTimeStamps"/>.
        /// </summary>
        public async Task<bool> ExportDataCSVExt(string exportFilePath, bool exportRawValues, bool exportTaredValues, bool exportRawStatistics, bool exportTaredStatistics,
                                                 bool exportRecordInfo, bool exportIMUValues, Func<string, int, Task> percentProgressedCallback, bool useAbsoluteTimeStamps)
        {
            if (string.IsNullOrEmpty(exportFilePath))
                return false;
            try
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                for (int stream = 0; stream < m_StreamCount; stream++)
                {
                    int step = 0;
                    SensorThresholdParameters thresholds = (m_SensorThresholdParameters != null && stream < m_SensorThresholdParameters.Length) ? m_SensorThresholdParameters[stream] : null;
                    if (exportRawValues)
                        WriteFramesCsv(GetExportFileName(exportFilePath, stream, "SensorValuesRaw", useAbsoluteTimeStamps), stream, null, useAbsoluteTimeStamps, culture);
                    await ReportExportProgress(percentProgressedCallback, stream, ++step);
                    if (exportTaredValues && thresholds != null)
                        WriteFramesCsv(GetExportFileName(exportFilePath, stream, "SensorValuesTared", useAbsoluteTimeStamps), stream, thresholds, useAbsoluteTimeStamps, culture);
                    await ReportExportProgress(percentProgressedCallback, stream, ++step);
                    if (exportRawStatistics)
                        WriteStatisticsCsv(GetExportFileName(exportFilePath, stream, "StatisticsRaw", useAbsoluteTimeStamps), stream, null, useAbsoluteTimeStamps, culture);
                    await ReportExportProgress(percentProgressedCallback, stream, ++step);
                    if (exportTaredStatistics && thresholds != null)
                        WriteStatisticsCsv(GetExportFileName(exportFilePath, stream, "StatisticsTared", useAbsoluteTimeStamps), stream, thresholds, useAbsoluteTimeStamps, culture);
                    await ReportExportProgress(percentProgressedCallback, stream, ++step);
                    if (exportIMUValues && m_IMUValuesFramesets[stream].Count > 0)
                        WriteIMUCsv(GetExportFileName(exportFilePath, stream, "IMUValues", useAbsoluteTimeStamps), stream, useAbsoluteTimeStamps, culture);
                    await ReportExportProgress(percentProgressedCallback, stream, ++step);
                }
                if (exportRecordInfo)
                    WriteRecordInfoCsv(GetExportFileName(exportFilePath, -1, "RecordInfo", useAbsoluteTimeStamps), culture);
                return true;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("ExportDataCSVExt(...) failed!", e);
                return false;
            }
        }

        /// <summary>
        /// Reports the progress of one stream: the message is the stream index (the pages' progress
        /// handlers read it as the device index), the percent counts that stream's five steps.
        /// </summary>
        private static async Task ReportExportProgress(Func<string, int, Task> percentProgressedCallback, int stream, int step)
        {
            if (percentProgressedCallback != null)
                await percentProgressedCallback(stream.ToString(CultureInfo.InvariantCulture), 100 * step / 5);
        }

        private string FormatTimeKey(TimeSpan timeKey, bool useAbsoluteTimeStamps, CultureInfo culture)
        {
            if (useAbsoluteTimeStamps)
                return (m_RecordStart + timeKey).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", culture);
            return timeKey.TotalMilliseconds.ToString("F0", culture);
        }

        private static StreamWriter CreateCsvWriter(string filePath)
        {
            StreamWriter writer = new StreamWriter(filePath, false, Encoding.UTF8);
            writer.WriteLine("sep=;");
            return writer;
        }

        private void WriteFramesCsv(string filePath, int stream, SensorThresholdParameters thresholds, bool useAbsoluteTimeStamps, CultureInfo culture)
        {
            using (StreamWriter writer = CreateCsvWriter(filePath))
            {
                int cellCount = m_SensorValuesFramesets[stream].Count > 0 ? m_SensorValuesFramesets[stream].First().Value.Length : 0;
                StringBuilder header = new StringBuilder(useAbsoluteTimeStamps ? "Time" : "Time [ms]");
                for (int cell = 0; cell < cellCount; cell++)
                    header.Append(";Cell ").Append(cell.ToString(culture));
                writer.WriteLine(header.ToString());
                foreach (KeyValuePair<TimeSpan, float[]> frame in m_SensorValuesFramesets[stream])
                {
                    float[] values = (thresholds != null) ? thresholds.TaraSensorValues(frame.Value) : frame.Value;
                    StringBuilder line = new StringBuilder(FormatTimeKey(frame.Key, useAbsoluteTimeStamps, culture));
                    for (int cell = 0; cell < values.Length; cell++)
                        line.Append(';').Append(values[cell].ToString("F2", culture));
                    writer.WriteLine(line.ToString());
                }
            }
        }

        private void WriteStatisticsCsv(string filePath, int stream, SensorThresholdParameters thresholds, bool useAbsoluteTimeStamps, CultureInfo culture)
        {
            MatrixDeviceSetInfo.MatrixSensorData sensorData = (m_DeviceSetInfo != null && m_DeviceSetInfo.IsSensorDataDefined(stream)) ? m_DeviceSetInfo.GetSensorDataByIndex(stream) : null;
            uint areaInMM2 = (sensorData != null) ? sensorData.SensorSurfaceAreaInMM2 : 0;
            // The centre of pressure is given in mm on the sensor area (see FrameStatistic.GetCellPositions).
            float width, height;
            List<Point2F> lstCellPositions = (sensorData != null && sensorData.TryGetSizeInMM(out width, out height)) ? FrameStatistic.GetCellPositions((int)sensorData.MatrixSize, width, height) : null;
            using (StreamWriter writer = CreateCsvWriter(filePath))
            {
                writer.WriteLine(string.Join(";", useAbsoluteTimeStamps ? "Time" : "Time [ms]", "MinPressure", "MaxPressure", "AvgPressure", "TtlPressure", "PressureArea [mm2]", "PressureArea [%]", "COP X", "COP Y"));
                foreach (KeyValuePair<TimeSpan, float[]> frame in m_SensorValuesFramesets[stream])
                {
                    FrameStatistic statistic = new FrameStatistic(frame.Value, thresholds, areaInMM2) { CalculateWithThresholds = thresholds != null };
                    statistic.Masspoint = statistic.CalculateMasspoint(lstCellPositions);
                    writer.WriteLine(string.Join(";", FormatTimeKey(frame.Key, useAbsoluteTimeStamps, culture),
                                                 statistic.MinPressure.ToString("F2", culture), statistic.MaxPressure.ToString("F2", culture),
                                                 statistic.AvgPressure.ToString("F2", culture), statistic.TtlPressure.ToString("F2", culture),
                                                 statistic.PressureAreaMM2.ToString(culture), statistic.PercPressureArea.ToString(culture),
                                                 statistic.Masspoint.HasValue ? statistic.Masspoint.Value.X.ToString("F2", culture) : "",
                                                 statistic.Masspoint.HasValue ? statistic.Masspoint.Value.Y.ToString("F2", culture) : ""));
                }
            }
        }

        private void WriteIMUCsv(string filePath, int stream, bool useAbsoluteTimeStamps, CultureInfo culture)
        {
            using (StreamWriter writer = CreateCsvWriter(filePath))
            {
                writer.WriteLine(string.Join(";", useAbsoluteTimeStamps ? "Time" : "Time [ms]",
                                             "Acc X", "Acc Y", "Acc Z", "Gyro X", "Gyro Y", "Gyro Z", "Mag X", "Mag Y", "Mag Z",
                                             "Pitch", "Roll", "Yaw", "Quat W", "Quat X", "Quat Y", "Quat Z",
                                             "LinAcc X", "LinAcc Y", "LinAcc Z", "Gravity X", "Gravity Y", "Gravity Z", "Temperature"));
                foreach (KeyValuePair<TimeSpan, MatrixIMUData> frame in m_IMUValuesFramesets[stream])
                {
                    if (frame.Value == null)
                        continue;
                    IMUValues v = frame.Value.Data;
                    float[] arrValues = new float[]
                    {
                        v.Acceleration.X, v.Acceleration.Y, v.Acceleration.Z, v.AngularRate.X, v.AngularRate.Y, v.AngularRate.Z,
                        v.MagneticFieldStrength.X, v.MagneticFieldStrength.Y, v.MagneticFieldStrength.Z,
                        v.EulerAngles.Pitch, v.EulerAngles.Roll, v.EulerAngles.Yaw, v.Quaternion.W, v.Quaternion.X, v.Quaternion.Y, v.Quaternion.Z,
                        v.LinearAcceleration.X, v.LinearAcceleration.Y, v.LinearAcceleration.Z, v.GravityVector.X, v.GravityVector.Y, v.GravityVector.Z, v.Temperature
                    };
                    writer.WriteLine(FormatTimeKey(frame.Key, useAbsoluteTimeStamps, culture) + ";" + string.Join(";", arrValues.Select(f => f.ToString("F4", culture))));
                }
            }
        }

        private void WriteRecordInfoCsv(string filePath, CultureInfo culture)
        {
            using (StreamWriter writer = CreateCsvWriter(filePath))
            {
                writer.WriteLine("Key;Value");
                writer.WriteLine("Program;" + GetVisuPressVersionFromExecutingAssembly());
                writer.WriteLine("RecordId;" + RecordId);
                writer.WriteLine("AccountNumber;" + AccountNumber);
                writer.WriteLine("RecordStart;" + (OriginalTimeStamp ?? TimeStamp).ToLocalTime().ToString(culture));
                writer.WriteLine("RecordLength [ms];" + RecordLength.TotalMilliseconds.ToString("F0", culture));
                writer.WriteLine("RecordDescription;" + (RecordDescription ?? "").Replace(';', ','));
                writer.WriteLine("Version;" + m_Version.ToString(culture));
                for (int stream = 0; stream < m_StreamCount; stream++)
                {
                    writer.WriteLine(string.Format(culture, "Sensor{0} Frames;{1}", stream, GetFramesCount(stream)));
                    writer.WriteLine(string.Format(culture, "Sensor{0} RawFPS;{1:F2}", stream, GetRawFPS(stream)));
                    if (m_DeviceSetInfo != null && m_DeviceSetInfo.IsSensorDataDefined(stream))
                        writer.WriteLine(string.Format(culture, "Sensor{0} SerialNumber;{1}", stream, m_DeviceSetInfo.GetSensorDataByIndex(stream).SensorSerialNumber));
                    if (m_ExportVisualization != null)
                        WriteSurfaceAreaCsvLine(writer, stream, culture);
                }
                foreach (RemarkItem remark in m_RemarkList ?? new List<RemarkItem>())
                    writer.WriteLine("Remark;" + (remark.Text ?? "").Replace(Environment.NewLine, " ").Replace(';', ','));
            }
        }

        /// <summary>
        /// Writes the surface area the export visualization gives a stream (kept apart, so the
        /// visualization types are only loaded when there is a visualization).
        /// </summary>
        private void WriteSurfaceAreaCsvLine(StreamWriter writer, int stream, CultureInfo culture)
        {
            if (stream < m_ExportVisualization.VisualizationCount && m_ExportVisualization.IsVisualizerInitialized(stream))
                writer.WriteLine(string.Format(culture, "Sensor{0} SurfaceArea [mm2];{1}", stream, m_ExportVisualization.GetVisualizer(stream).VisualizationSurfaceAreaInMM2));
        }

        #endregion CSV export
    }
}
