/*
 * Holds one pressure-matrix measurement with a stream count set at construction (two by default).
 * Each stream carries timestamped raw frames, per-frame statistics, optional IMU samples and
 * time-aligned framesets keyed by offset from the record start. Callers fill raw frames per stream
 * through the Set/Initialize methods; CalculateComplementedRecordFramesets then merges all
 * streams' timestamps and fills gaps by repeating a stream's previous frame, giving every stream
 * one frame per timestamp. The record persists through data-contract JSON, whose hooks move
 * framesets between the live arrays and the named members, and through a name-keyed byte converter
 * table; load paths upgrade older record versions and re-save them. Save, load and delete go
 * either to the web API client, using slash-separated customer/record paths, or to local files,
 * depending on the application's UseDataBaseServer setting.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents.Pressure.MatrixSensor;
using WebAPIClientCommunication;
using System.Text;
using System.Linq;
using System.IO;
using System.Diagnostics;
using MeasuringComponents;
using VisuPress.Serializing;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using Talmevio.AppConstructionKit.AppControls;
using System.Windows;
using VisuPress.Logging;
using FtdiCommunication.MatrixSensor.Pressure;
using FtdiCommunication.MatrixSensor.IMU;

namespace VisuPress
{
    #region serializable data class

    /// <summary>
    /// Serialized under the contract name SoleDataRecord rather than the class name, so stored data
    /// has to match that name. The KnownType list lets the data-contract serializer accept these
    /// concrete types, including the four SortedDictionary shapes, wherever members are declared
    /// more loosely.
    /// </summary>
    [DataContract(Name = "SoleDataRecord")]
    [KnownType(typeof(RemarkItem))]
    [KnownType(typeof(DeviceSetInfo_PlantaPress))]
    [KnownType(typeof(MatrixDeviceSetInfo))]
    [KnownType(typeof(MatrixDeviceSetInfo.MatrixSensorData))]
    [KnownType(typeof(SensorThresholdParameters))]
    [KnownType(typeof(FrameStatistic))]
    [KnownType(typeof(SortedDictionary<TimeSpan, float[]>))]
    [KnownType(typeof(SortedDictionary<int, FrameStatistic>))]
    [KnownType(typeof(SortedDictionary<TimeSpan, MatrixIMUData>))]
    [KnownType(typeof(SortedDictionary<DateTime, MatrixIMUData>))]
    public class PlantaPressDataRecord : MatrixSensorDataRecordBase, ICloneableAsync<PlantaPressDataRecord>, IBinaryConvertable, ISensorValuesFrames, ISensorProperties, IDeviceProperties, IRecordInfo, IIMUInfo, IIMUValuesFrames
    {
        #region member declarations

        /// <summary>
        /// Holds stream 0 frames when stored data uses the key LeftSoleFrames. OnDeserialized
        /// copies it into m_Sensor0Frames only when Sensor0Frames was absent. OnSerializing nulls
        /// it so that EmitDefaultValue = false leaves the key out of new output. The three other
        /// ...Obsolete fields work the same way for statistics and for stream 1.
        /// </summary>
        [DataMember(Name = "LeftSoleFrames", EmitDefaultValue = false)]
        private SortedDictionary<TimeSpan, float[]> m_LeftSoleFramesObsolete = null;
        /// <summary>
        /// Serialization copy of stream 0's aligned frames. OnSerializing fills it from
        /// m_SensorValuesFramesets[0], and OnDeserialized pushes it back through the Sensor0Frames
        /// setter. Outside those hooks it can differ from the live frameset, which is what the rest
        /// of the class reads.
        /// </summary>
        [DataMember(Name = "Sensor0Frames")]
        [OptionalField(VersionAdded = 2)]
        private SortedDictionary<TimeSpan, float[]> m_Sensor0Frames = null;
        [DataMember(Name = "LeftSoleFrameStatistics", EmitDefaultValue = false)]
        private SortedDictionary<int, FrameStatistic> m_LeftSoleFrameStatisticsObsolete = null;
        /// <summary>
        /// Serialization copy of stream 0's frame statistics, filled and consumed by the hooks in
        /// the same way as m_Sensor0Frames.
        /// </summary>
        [DataMember(Name = "Sensor0FrameStatistics")]
        [OptionalField(VersionAdded = 2)]
        private SortedDictionary<int, FrameStatistic> m_Sensor0FrameStatistics = null;
        [DataMember(Name = "RightSoleFrames", EmitDefaultValue = false)]
        private SortedDictionary<TimeSpan, float[]> m_RightSoleFramesObsolete = null;
        /// <summary>
        /// Serialization copy of stream 1's aligned frames; the live data sits in
        /// m_SensorValuesFramesets[1].
        /// </summary>
        [DataMember(Name = "Sensor1Frames")]
        [OptionalField(VersionAdded = 2)]
        private SortedDictionary<TimeSpan, float[]> m_Sensor1Frames = null;
        [DataMember(Name = "RightSoleFrameStatistics", EmitDefaultValue = false)]
        private SortedDictionary<int, FrameStatistic> m_RightSoleFrameStatisticsObsolete = null;
        /// <summary>
        /// Serialization copy of stream 1's frame statistics, moved into and out of
        /// m_SensorStatisticsFramesets[1] by the hooks.
        /// </summary>
        [DataMember(Name = "Sensor1FrameStatistics")]
        [OptionalField(VersionAdded = 2)]
        private SortedDictionary<int, FrameStatistic> m_Sensor1FrameStatistics = null;

        // NOTE: Entities of the datamemberconvetertable are NOT committed the serializer! They only use during (de-) serializing!
        public ConverterTableItem[] DataMemberConverterTable { get { return GenerateDataMemberConverterTable(); } }
        /// <summary>
        /// Builds a new table on every call. Each item pairs a stored name with a getter and a
        /// setter: the getter encodes a field to bytes in DataRecordEndianess, and the setter
        /// decodes bytes back into this record. Items whose getter is null only supply a way to
        /// read that name. The lambdas capture this record, so a table acts on the instance that
        /// produced it.
        /// </summary>
        private ConverterTableItem[] GenerateDataMemberConverterTable()
        {
            // Id and CalibResult have no getter, so this record never produces those names itself
            // and only accepts them when reading. Every other item works in both directions.
            return new ConverterTableItem[]
            {
                new ConverterTableItem("SensorDeviceCount", () => { return TransferData.ConvertToBytesFrom(m_StreamCount, DataRecordEndianess); }, (bytes) => { m_StreamCount = TransferData.ConvertBytesTo<uint>(bytes, 0, DataRecordEndianess); }),

                new ConverterTableItem("Version", () => { return TransferData.ConvertToBytesFrom(m_Version, DataRecordEndianess); }, (bytes) => { m_Version = TransferData.ConvertBytesTo<double>(bytes, 0, DataRecordEndianess); }),
                new ConverterTableItem("VisuPressSensorType", () => { return TransferData.ConvertToBytesFrom((int)m_VisuPressSensorType, DataRecordEndianess); }, (bytes) => { m_VisuPressSensorType = (VisuPressSensorType)TransferData.ConvertBytesTo<int>(bytes, 0, DataRecordEndianess); }),
                new ConverterTableItem("Id", null, (bytes) =>
                {
                    // Parses the bytes as a guid string into m_OwnerGuid, the same field OwnerId
                    // fills, so if both names are present the one applied later wins.
                    m_OwnerGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess));
                }),
                new ConverterTableItem("OwnerId", () => { return TransferData.StringToByteArray(m_OwnerGuid.ToString(), DataRecordEndianess); }, (bytes) => { m_OwnerGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess)); }),
                new ConverterTableItem("RecordGuid", () => { return TransferData.StringToByteArray(m_RecordGuid.ToString(), DataRecordEndianess); }, (bytes) => { m_RecordGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess)); }),
                new ConverterTableItem("MaxNmScale", () => { return (m_Version >= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES) ? TransferData.ConvertToBytesFrom(m_MaxNmScale, DataRecordEndianess) : TransferData.ConvertToBytesFrom((double)m_MaxNmScale, DataRecordEndianess); },
                (bytes) =>
                {
                    // The width is chosen from m_Version as it stands when this item is applied,
                    // but a 4-byte payload is always read as float. Example: a record whose
                    // version is below RECORDFORMATVERSION_USESFLOAT_SENSORVALUES, with an 8-byte
                    // payload, is read as double and narrowed to float; the same version with a
                    // 4-byte payload takes the float branch. The getter mirrors this and writes 8
                    // bytes for such versions.
                    if (m_Version >= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES || bytes.Length == 4)
                        m_MaxNmScale = TransferData.ConvertBytesTo<float>(bytes, 0, DataRecordEndianess);
                    else
                    {
                        double tmp = TransferData.ConvertBytesTo<double>(bytes, 0, DataRecordEndianess);
                        m_MaxNmScale = (float)tmp;
                    }
                }),
                new ConverterTableItem("MinNmScale", () => { return (m_Version >= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES) ? TransferData.ConvertToBytesFrom(m_MinNmScale, DataRecordEndianess) : TransferData.ConvertToBytesFrom((double)m_MinNmScale, DataRecordEndianess); },
                (bytes) =>
                {
                    // Same width rule as MaxNmScale: float when the version allows it or the
                    // payload is 4 bytes, otherwise an 8-byte double narrowed to float.
                    if (m_Version >= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES || bytes.Length == 4)
                        m_MinNmScale = TransferData.ConvertBytesTo<float>(bytes, 0, DataRecordEndianess);
                    else
                    {
                        double tmp = TransferData.ConvertBytesTo<double>(bytes, 0, DataRecordEndianess);
                        m_MinNmScale = (float)tmp;
                    }
                }),
                new ConverterTableItem("RecordLength", () => { return TransferData.GetUnixTimeStampBytes(m_RecordEnd, DataRecordEndianess); }, (bytes) => { m_RecordEnd = TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value; }),
                new ConverterTableItem("RemarkList", () =>
                {
                    // The converter delegates are synchronous, so the async JSON serializer runs
                    // on the thread pool and this blocks on its result. Starting it through
                    // Task.Run keeps its continuations off the calling thread's synchronization
                    // context, which the blocking Wait would otherwise hold.
                    Task<string> serializeTask = Task.Run<string>(async () => { return await CustomSerializer.SerializeJson(m_RemarkList, true); });
                    serializeTask.Wait();
                    // Remarks are stored as UTF-16 through UnicodeStringToByteArray, unlike the
                    // threshold and IMU entries, which use StringToByteArray. The setter below
                    // must decode with the matching call.
                    return TransferData.UnicodeStringToByteArray(serializeTask.Result, DataRecordEndianess);
                },
                (bytes) =>
                {
                    string tmp = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess);
                    // The UTF-16 decode is accepted only if it contains the property name
                    // CreationDateTime. Otherwise the bytes are taken as single-byte ASCII,
                    // widened to UTF-16 with Encoding.Convert and decoded again, so a payload
                    // written as ASCII still yields readable JSON.
                    if (tmp.IndexOf("CreationDateTime") == -1)
                    {
                        byte[] tmpBytes = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, bytes);
                        tmp = TransferData.ByteArrayToUnicodeString(tmpBytes, false, DataRecordEndianess);
                    }
                    Task<List<RemarkItem>> deserializeTask = Task.Run<List<RemarkItem>>(async () => { return await CustomSerializer.DeserializeJson<List<RemarkItem>>(tmp, true); });
                    deserializeTask.Wait();
                    // Replaces the whole list with the decoded one, a null result included.
                    m_RemarkList = deserializeTask.Result;
                }),
                new ConverterTableItem("TimeStamp", () => { return TransferData.GetUnixTimeStampBytes(m_RecordStart, DataRecordEndianess); }, (bytes) => { m_RecordStart = TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value; }),
                new ConverterTableItem("OriginalTimeStamp", () => { return (!m_OriginalTimeStamp.HasValue) ? TransferData.GetUnixTimeStampBytes(m_RecordStart, DataRecordEndianess) : TransferData.GetUnixTimeStampBytes(m_OriginalTimeStamp.Value, DataRecordEndianess); },
                (bytes) =>
                {
                    // An empty or null payload clears m_OriginalTimeStamp, but the getter never
                    // writes an empty value: with no original stamp it writes m_RecordStart
                    // instead. A round trip through this table therefore turns a missing original
                    // stamp into the record start.
                    if (bytes != null && bytes.Length > 0)
                        m_OriginalTimeStamp = new DateTime?(TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value);
                    else
                        m_OriginalTimeStamp = null;
                }),
                new ConverterTableItem("LastModified", () => { return TransferData.GetUnixTimeStampBytes(LastModified.UtcDateTime, DataRecordEndianess); }, (bytes) => { LastModified = new DateTimeOffset(TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value); }),
                new ConverterTableItem("AccountNumber", () => { return TransferData.StringToByteArray(AccountNumber, DataRecordEndianess); }, (bytes) => { AccountNumber = TransferData.ByteArrayToString(bytes, false, DataRecordEndianess); }),
                new ConverterTableItem("Remarks", () => { return TransferData.UnicodeStringToByteArray(m_Remarks, DataRecordEndianess); }, (bytes) => { m_Remarks = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }),
                new ConverterTableItem("CalibResult", null, (bytes) =>
                {
                    // Turns a stored calibration result into per-stream threshold objects. The
                    // decoded result replaces m_SensorThresholdParameters slots directly instead
                    // of merging into them.
                    string tmp = TransferData.ByteArrayToString(bytes, false, DataRecordEndianess);
                    Task<PlantaPressDeviceSetCalibResult> deserializeTask = Task.Run<PlantaPressDeviceSetCalibResult>(async () => { return await CustomSerializer.DeserializeJson<PlantaPressDeviceSetCalibResult>(tmp, true); });
                    deserializeTask.Wait();
                    PlantaPressDeviceSetCalibResult deserializedCalibResult = deserializeTask.Result;

                    if (deserializedCalibResult != null)
                    {
                        // Walks the sensors the device set reports as connected. Index 0 takes the
                        // Sensor0 arrays and every other index takes the Sensor1 arrays.
                        // m_SensorThresholdParameters must have a slot for each index.
                        for (int sensorIndex = 0; sensorIndex < DeviceSetInfo.SensorConnectionCount; sensorIndex++)
                        {
                            MatrixDeviceSetInfo.MatrixSensorData sensorData = DeviceSetInfo.GetSensorDataByIndex(sensorIndex);

                            // The threshold object is sized by that stream's count of neutral
                            // values. Example: 1024 neutral values give a threshold object built
                            // with 1024.
                            int calibrationValuesCount = 0;
                            if (sensorIndex == 0)
                                calibrationValuesCount = deserializedCalibResult.NeutralValuesSensor0.Length;
                            else
                                calibrationValuesCount = deserializedCalibResult.NeutralValuesSensor1.Length;

                            // ... overwrite "SensorDataByIndex(sensorIndex).SensorThresholdParameters" with deserializedCalibResult
                            m_SensorThresholdParameters[sensorIndex] = new SensorThresholdParameters((uint)calibrationValuesCount);

                            // An uncalibrated result still replaces the stream's thresholds, with
                            // a fresh object of the right size and no tara values. Only a
                            // calibrated result loads tara values, and the offset is forced to 0
                            // before the tara thresholds are set.
                            if (deserializedCalibResult.WasCalibrated)
                            {
                                m_SensorThresholdParameters[sensorIndex].SetTaraValuesOffset(0);
                                if (sensorIndex == 0)
                                    m_SensorThresholdParameters[sensorIndex].SetTaraThresholds(deserializedCalibResult.TaraValuesSensor0, false);
                                else
                                    m_SensorThresholdParameters[sensorIndex].SetTaraThresholds(deserializedCalibResult.TaraValuesSensor1, false);
                            }
                        }
                    }
                }),
                new ConverterTableItem("SensorThresholdParameters", () =>
                {
                    // Serializes the whole per-stream threshold array as one JSON text, encoded
                    // with StringToByteArray.
                    Task<string> serializeTask = Task.Run<string>(async () => { return await CustomSerializer.SerializeJson(m_SensorThresholdParameters, true); });
                    serializeTask.Wait();
                    return TransferData.StringToByteArray(serializeTask.Result, DataRecordEndianess);
                },
                    (bytes) =>
                    {
                        string tmp = TransferData.ByteArrayToString(bytes, false, DataRecordEndianess);
                        Task<SensorThresholdParameters[]> deserializeTask = Task.Run<SensorThresholdParameters[]>(async () => { return await CustomSerializer.DeserializeJson<SensorThresholdParameters[]>(tmp, true); });
                        deserializeTask.Wait();
                        // A null decode leaves the existing thresholds alone. Otherwise each
                        // non-null decoded entry overwrites the slot with the same index, and null
                        // entries keep the current object. The existing array must therefore be at
                        // least as long as the decoded one.
                        if (deserializeTask.Result != null)
                        {
                            for (int i = 0; i < deserializeTask.Result.Length; i++)
                            {
                                if (deserializeTask.Result[i] != null)
                                    m_SensorThresholdParameters[i] = deserializeTask.Result[i];
                            }
                        }
                    }),
                new ConverterTableItem("ParentRecordFileName", () => { return TransferData.UnicodeStringToByteArray(m_strParentRecordFileName, DataRecordEndianess); }, (bytes) => { m_strParentRecordFileName = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }),
                new ConverterTableItem("ParentRecordId", () => { return TransferData.UnicodeStringToByteArray(m_strParentRecordId, DataRecordEndianess); }, (bytes) => { m_strParentRecordId = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }),
                new ConverterTableItem("RecordDescription", () => { return TransferData.UnicodeStringToByteArray(m_strRecordDescription, DataRecordEndianess); }, (bytes) => { m_strRecordDescription = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }),

                // Infos about optional IMU
                new ConverterTableItem("IMUDataRequestBitMaskByte", () =>
                {
                    // One bitmask byte per stream, taken from the first IMU sample of that stream.
                    // A stream without IMU samples, or an index the IMU check rejects, contributes
                    // the byte of IMUDataRequest(0).
                    byte[] arrValues = new byte[m_StreamCount];

                    for (int i = 0; i < arrValues.Length; i++)
                        arrValues[i] = GetIMUDataRequest(i).GetAsBitMaskByte();

                    Task<string> serializeTask = Task.Run<string>(async () => { return await CustomSerializer.SerializeJson(arrValues, true); });
                    serializeTask.Wait();
                    return TransferData.StringToByteArray(serializeTask.Result, DataRecordEndianess);
                },
                (bytes) =>
                {
                    string tmp = TransferData.ByteArrayToString(bytes, false, DataRecordEndianess);
                    Task<byte[]> deserializeTask = Task.Run<byte[]>(async () => { return await CustomSerializer.DeserializeJson<byte[]>(tmp, true); });
                    deserializeTask.Wait();
                    // Each decoded byte is written to the same index of IMUDataRequestBitMaskByte,
                    // so that array must hold at least as many entries as were stored. A null
                    // decode writes nothing.
                    if (deserializeTask.Result != null)
                    {
                        for (int i = 0; i < deserializeTask.Result.Length; i++)
                            IMUDataRequestBitMaskByte[i] = deserializeTask.Result[i];
                    }
                }),
            };
        }

        /// <summary>
        /// Endianess, dass wir der Initialisierung und Nutzung der Datarecord im PC-Programm verwenden
        /// => ersetzt den ehemaligen Code welchen auch immer noten in BaseApplicationControl.cs
        /// </summary>
        /// <remarks>
        /// 2019-07-04: es kann durchaus zu einem Fail kommen sobald mehrere PC-Programme auf einem PC
        /// mit unterschiedlichen BaseConstants.CommunicationIsBigEndian-werten gleichzeitig laufen
        /// </remarks>
        public Endianess DataRecordEndianess
        {
            // Reads the process-wide flag BaseConstants.CommunicationIsBigEndian rather than
            // per-record state, so every record and every converter-table item in the process
            // shares one byte order.
            get
            {
                if (BaseConstants.CommunicationIsBigEndian)
                    return Endianess.BigEndian;
                else
                    return Endianess.LittleEndian;
            }
            // Setting this on any record flips the shared flag for all records and for any other
            // code reading BaseConstants.CommunicationIsBigEndian. Set it before a table is
            // encoded or decoded, not between its items.
            set
            {
                if (value == Endianess.BigEndian)
                    BaseConstants.CommunicationIsBigEndian = true;
                else
                    BaseConstants.CommunicationIsBigEndian = false;
            }
        }

        /// <summary>
        /// Saving/Copying of original SensorValues in the complete frameset
        /// The SensorValues is aggregated in the complete DataRecord
        /// Provides writability of the frameset of the data record
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <param name="sensorValuesFramesetRaw"></param>
        /// <param name="bSensorFound"></param>
        /// <returns></returns>
        public bool SetCompleteRawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, bool bSensorFound)
        {
            // Replaces one stream's raw frames with the caller's dictionary instance, which the
            // record then holds by reference. Unlike the Initialize methods, it adds no frame
            // statistics. Returns false for an index that IsValidSensorValueFrameset rejects.
            if (!IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                // The old dictionary is emptied before the reference is swapped, so anyone still
                // holding it sees it empty. The argument must therefore be a different instance
                // from the one already stored, or its frames are cleared first.
                lock (m_Lock_FramesetsRaw)
                {
                    // Do not assing old frameset to new frameset => memory leaks!
                    m_SensorValuesFramesetsRaw[sensorFramesetIndex].Clear();

                    // Assing frameset data in member
                    m_SensorValuesFramesetsRaw[sensorFramesetIndex] = sensorValuesFramesetRaw;
                }

                return true;
            }
            catch (ArgumentException)
            {
            }

            return false;
        }

        /// <summary>
        /// Copying of values in the complete raw frameset from tep file
        /// In opposite to the usual copying procedures, they are buffered and copied in the frameset
        /// The SensorValue Frameset is written from the tmpFile to the m_SensorValues [did] array
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <param name="tmpFilePath"></param>
        public async Task<bool> InitializeRawFramesFromTmpFile(int sensorFramesetIndex, string tmpFilePath, bool bSensorFound)
        {
            // Loads one stream's raw frames from a binary temp file. As it goes, it computes a
            // FrameStatistic for every frame using the stream's current threshold parameters and
            // sensor surface area.
            if (!IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                // The whole file is read inside the raw-frames lock, so other raw-frame readers
                // and writers wait for it. The logging await sits in the catch outside the lock,
                // because a lock block cannot contain an await.
                lock (m_Lock_FramesetsRaw)
                {
                    m_SensorValuesFramesetsRaw[sensorFramesetIndex].Clear();
                    MatrixDeviceSetInfo.MatrixSensorData did = DeviceSetInfo.GetSensorDataByIndex(sensorFramesetIndex);

                    // File.Open with FileMode.Open throws when the file is missing. That and other
                    // IO exceptions are not ArgumentException, so they propagate out of this
                    // method.
                    using (BinaryReader reader = new BinaryReader(File.Open(tmpFilePath, FileMode.Open)))
                    {
                        // File layout: a leading Int32 count of floats per frame, then records
                        // made of an Int64 DateTime.ToBinary value followed by count × 4 bytes of
                        // floats. Example: a count of 256 makes each record 8 + 1024 = 1032 bytes.
                        Int32 frameLength = reader.ReadInt32();

                        // Reads until the stream position equals its length. A file that ends
                        // inside an Int64 key makes ReadInt64 throw EndOfStreamException.
                        while (reader.BaseStream.Position != reader.BaseStream.Length)
                        {
                            DateTime key = DateTime.FromBinary(reader.ReadInt64());

                            float[] rawData = new float[frameLength];
                            // ReadBytes returns fewer bytes when the file ends early. BlockCopy
                            // then copies only those, and the rest of rawData stays 0.
                            byte[] tmpRawData = reader.ReadBytes(frameLength * sizeof(float));
                            // Buffer.BlockCopy reinterprets the bytes in the machine's native byte
                            // order, not in DataRecordEndianess.
                            System.Buffer.BlockCopy(tmpRawData, 0, rawData, 0, tmpRawData.Length);

                            // A repeated timestamp makes Add throw ArgumentException, which is
                            // caught below. The method then returns false and keeps the frames
                            // read so far.
                            m_SensorValuesFramesetsRaw[sensorFramesetIndex].Add(key, rawData);
                            // Statistics are added frame by frame, so they stay in step with the
                            // raw frames loaded here.
                            AddStatisticForFrame(sensorFramesetIndex, new FrameStatistic(rawData, did.SensorThresholdParameters, did.SensorSurfaceAreaInMM2), key);
                        }
                    }
                }

                return true;
            }
            catch (System.ArgumentException e)
            {
                await Logger.LogExceptionAsync("CopyIMURawFrames failed unexpected!", e);
            }

            return false;
        }

        /// <summary>
        /// Copying of original values in the frameset
        ///     - writability of the record
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <param name="sensorValuesFramesetRaw"></param>
        /// <param name="bSensorFound"></param>
        /// <returns></returns>
        public async Task<bool> InitializeRawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, bool bSensorFound)
        {
            // Moves frames out of the caller's dictionary into the stream's own raw dictionary and
            // adds a statistic for each frame. Each moved entry in the source is set to null, so
            // the caller keeps the keys but no longer the arrays.
            if (!IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                lock (m_Lock_FramesetsRaw)
                {
                    m_SensorValuesFramesetsRaw[sensorFramesetIndex].Clear();

                    MatrixDeviceSetInfo.MatrixSensorData did = DeviceSetInfo.GetSensorDataByIndex(sensorFramesetIndex);

                    // ElementAt on a SortedDictionary walks from the first entry on every call, so
                    // the loop's cost grows with the square of the frame count. Overwriting a
                    // value through the indexer does not change the key set, so index i stays
                    // aligned with the next entry.
                    for (int i = 0; i < sensorValuesFramesetRaw.Count; i++)
                    {
                        KeyValuePair<DateTime, float[]> copiedData = sensorValuesFramesetRaw.ElementAt(i);
                        
                        m_SensorValuesFramesetsRaw[sensorFramesetIndex].Add(copiedData.Key, copiedData.Value);
                        AddStatisticForFrame(sensorFramesetIndex, new FrameStatistic(copiedData.Value, did.SensorThresholdParameters, did.SensorSurfaceAreaInMM2), copiedData.Key);

                        sensorValuesFramesetRaw[copiedData.Key] = null;
                    }
                }

                return true;
            }
            catch (System.ArgumentException e)
            {
                await Logger.LogExceptionAsync("CopyIMURawFrames failed unexpected!", e);
            }

            return false;
        }

        /// <summary>
        /// Reading of complete sensor value frame set from record
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <returns></returns>
        public SortedDictionary<DateTime, float[]> GetCompleteRawFrames(int sensorFramesetIndex)
        {
            // Returns the stored dictionary itself, not a copy, so callers share the live raw
            // data. An invalid index, a missing array or slot, and an empty dictionary all yield
            // null.
            try
            {
                if (IsValidSensorValueFrameset(sensorFramesetIndex))
                {
                    if (m_SensorValuesFramesetsRaw == null ||
                        m_SensorValuesFramesetsRaw.Length <= sensorFramesetIndex ||
                        m_SensorValuesFramesetsRaw[sensorFramesetIndex] == null ||
                        m_SensorValuesFramesetsRaw[sensorFramesetIndex].Count == 0)
                    {
                        return null;
                    }

                    return m_SensorValuesFramesetsRaw[sensorFramesetIndex];
                }
            }
            catch (System.ArgumentException)
            {
            }

            return null;
        }

        /// <summary>
        /// Complementing the sensor values to the internal value frameset of the data record
        /// </summary>
        /// <param name="sensorValuesFrameset"></param>
        /// <returns></returns>
        public bool SetCompleteFrames(int sensorFramesetIndex, SortedDictionary<TimeSpan, float[]> sensorValuesFrameset)
        {
            // Replaces a stream's aligned frames, whose TimeSpan keys are offsets from the record
            // start, with the caller's dictionary by reference, under m_Lock_Framesets. No
            // statistics are recalculated.
            if (!IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                lock (m_Lock_Framesets)
                {
                    // The index is checked again inside the lock, and this check decides whether
                    // the frameset is replaced.
                    if (IsValidSensorValueFrameset(sensorFramesetIndex))
                    {
                        // Do not assing old frameset to new frameset => memory leaks!
                        m_SensorValuesFramesets[sensorFramesetIndex].Clear();

                        // Assing frameset data in member
                        m_SensorValuesFramesets[sensorFramesetIndex] = sensorValuesFrameset;

                        return true;
                    }
                }
            }
            catch (ArgumentException)
            {
            }

            return false;
        }


        /// <summary>
        /// Reading the complete sensor value frame set from the record
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<TimeSpan, float[]> GetCompleteFrames(int sensorFramesetIndex)
        {
            try
            {
                if (IsValidSensorValueFrameset(sensorFramesetIndex))
                {
                    // Same contract as GetCompleteRawFrames, but for the aligned framesets: the
                    // live reference comes back, and an invalid index or empty set gives null.
                    if (m_SensorValuesFramesets == null ||
                        m_SensorValuesFramesets.Length <= sensorFramesetIndex ||
                        m_SensorValuesFramesets[sensorFramesetIndex] == null ||
                        m_SensorValuesFramesets[sensorFramesetIndex].Count == 0)
                    {
                        return null;
                    }

                    return m_SensorValuesFramesets[sensorFramesetIndex];
                }
            }
            catch (System.ArgumentException)
            {
            }

            return null;
        }

        /// <summary>
        /// Reading IMU Data byte length from first value of frameset
        /// can be used for initializing IMU data size during (de)serialising the data record
        /// </summary>
        /// <returns></returns>
        public int GetIMURawDataByteLength(int imuFramesetIndex)
        {
            // The byte length is read from the first IMU sample alone. 0 means the index is
            // invalid or the frameset is empty.
            if (!IsValidIMUValueFrameset(imuFramesetIndex))
                return 0;

            if (m_IMUValuesFramesetsRaw[imuFramesetIndex].Count == 0)
                return 0;

            if (m_IMUValuesFramesetsRaw[imuFramesetIndex] == null)
                return 0;

            return m_IMUValuesFramesetsRaw[imuFramesetIndex].ElementAt(0).Value.GetIMURawDataByteLength();
        }

        /// <summary>
        /// Reading IMUDataRequest from first value of frameset-
        /// can be used for initializing IMU data size during (de)serialising the data record
        /// </summary>
        /// <returns></returns>
        public IMUDataRequest GetIMUDataRequest(int imuFramesetIndex)
        {
            // Returns the first sample's IsDataInitialized value, which is itself an
            // IMUDataRequest. An invalid index or empty frameset gives IMUDataRequest(0). The
            // converter table calls this per stream to write the IMU bitmask.
            if (!IsValidIMUValueFrameset(imuFramesetIndex))
                return new IMUDataRequest(0);

            if (m_IMUValuesFramesetsRaw[imuFramesetIndex].Count == 0)
                return new IMUDataRequest(0);

            if (m_IMUValuesFramesetsRaw[imuFramesetIndex] == null)
                return new IMUDataRequest(0);

            return m_IMUValuesFramesetsRaw[imuFramesetIndex].ElementAt(0).Value.IsDataInitialized;
        }

        /// <summary>
        /// Complete saving/copying of original 6D-IMU (accelerometer, gyrometer) values in the complete raw frameset
        /// The 6D-IMU Data is aggregated in the complete DataRecord
        /// Provides change capability of the frameset of the data record
        /// </summary>
        /// <param name="imuFramesetIndex"></param>
        /// <param name="imuValuesFramesetRaw"></param>
        /// <param name="bSensorDataFound"></param>
        /// <returns></returns>
        public bool SetCompleteIMURawFrames(int imuFramesetIndex, SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw, bool bSensorDataFound)
        {
            // IMU counterpart of SetCompleteRawFrames, sharing m_Lock_FramesetsRaw with the sensor
            // raw frames. The old dictionary is cleared and the caller's instance is stored by
            // reference.
            if (!IsValidIMUValueFrameset(imuFramesetIndex))
                return false;

            try
            {
                lock (m_Lock_FramesetsRaw)
                {
                    // Do not assing old raw imu frameset to new raw imu frameset => memory leaks!
                    m_IMUValuesFramesetsRaw[imuFramesetIndex].Clear();

                    // Assing raw imu frameset data in member
                    m_IMUValuesFramesetsRaw[imuFramesetIndex] = imuValuesFramesetRaw;
                }

                return true;
            }
            catch (ArgumentException)
            {
            }

            return false;
        }

        /// <summary>
        /// Copying of values in the complete IMU raw frameset from tep file
        /// In opposite to the usual copying procedures, they are buffered and copied in the frameset
        /// The IMU Frameset is written from the tmpFile to the m_IMUValuesFramesetsRaw array
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <param name="tmpFilePath"></param>
        public async Task<bool> InitializeIMURawFramesFromTmpFile(int sensorFramesetIndex, string tmpFilePath, bool bSensorFound)
        {
            // Loads one stream's raw IMU samples from a binary temp file. Unlike the sensor
            // variant, it computes no statistics.
            if (!IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                lock (m_Lock_FramesetsRaw)
                {
                    m_IMUValuesFramesetsRaw[sensorFramesetIndex].Clear();

                    using (BinaryReader reader = new BinaryReader(File.Open(tmpFilePath, FileMode.Open)))
                    {
                        // File layout: one leading byte holding the IMU data request bitmask, then
                        // records made of an Int64 DateTime.ToBinary key followed by a
                        // fixed-length payload. MatrixIMUData derives the payload size from that
                        // request.
                        IMUDataRequest imuDataRequest = new IMUDataRequest(reader.ReadByte());
                        int imuAccelerationMeasurementDataLength = MatrixIMUData.GetIMURawDataByteLength(imuDataRequest);

                        // Every record is read with the one request above. A duplicate key makes
                        // Add throw ArgumentException, which is caught below with the partial data
                        // kept.
                        while (reader.BaseStream.Position != reader.BaseStream.Length)
                        {
                            DateTime key = DateTime.FromBinary(reader.ReadInt64());

                            // Read bytes of the IMU raw data length given by imuDataRequest
                            MatrixIMUData matrixIMUData = new MatrixIMUData(reader.ReadBytes(imuAccelerationMeasurementDataLength), imuDataRequest);

                            m_IMUValuesFramesetsRaw[sensorFramesetIndex].Add(key, matrixIMUData);
                        }
                    }
                }

                return true;
            }
            catch (System.ArgumentException e)
            {
                await Logger.LogExceptionAsync("CopyIMURawFrames failed unexpected!", e);
            }

            return false;
        }

        /// <summary>
        /// Copying of original IMU values in the frameset
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <param name="imuValuesFramesetRaw"></param>
        /// <param name="bSensorFound"></param>
        /// <returns></returns>
        public async Task<bool> InitializeIMURawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw, bool bSensorFound)
        {
            // Moves IMU samples out of the caller's dictionary the way InitializeRawFrames does
            // for pressure frames, leaving the caller's keys mapped to null.
            if (!IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                lock (m_Lock_FramesetsRaw)
                {
                    m_IMUValuesFramesetsRaw[sensorFramesetIndex].Clear();

                    for (int i = 0; i < imuValuesFramesetRaw.Count; i++)
                    {
                        var copiedData = imuValuesFramesetRaw.ElementAt(i);

                        m_IMUValuesFramesetsRaw[sensorFramesetIndex].Add(copiedData.Key, copiedData.Value);

                        imuValuesFramesetRaw[copiedData.Key] = null;
                    }
                }

                return true;
            }
            catch (System.ArgumentException e)
            {
                await Logger.LogExceptionAsync("CopyIMURawFrames failed unexpected!", e);
            }

            return false;
        }

        /// <summary>
        /// Reading complete IMU sensor value frame set from record
        /// </summary>
        /// <param name="imuFramesetIndex"></param>
        /// <returns></returns>
        public SortedDictionary<DateTime, MatrixIMUData> GetCompleteIMURawFrames(int imuFramesetIndex)
        {
            try
            {
                // Returns the live IMU raw dictionary, or null for an invalid index or an empty
                // set.
                if (IsValidIMUValueFrameset(imuFramesetIndex))
                {
                    if (m_IMUValuesFramesetsRaw == null ||
                        m_IMUValuesFramesetsRaw.Length <= imuFramesetIndex ||
                        m_IMUValuesFramesetsRaw[imuFramesetIndex] == null ||
                        m_IMUValuesFramesetsRaw[imuFramesetIndex].Count == 0)
                    {
                        return null;
                    }

                    return m_IMUValuesFramesetsRaw[imuFramesetIndex];
                }
            }
            catch (System.ArgumentException)
            {
            }

            return null;
        }

        /// <summary>
        /// Complementing the IMU sensor values to the internal IMU value frameset of the data record
        /// </summary>
        /// <param name="imuValuesFrameset"></param>
        /// <returns></returns>
        public bool SetCompleteIMUFrames(int imuFramesetIndex, SortedDictionary<TimeSpan, MatrixIMUData> imuValuesFrameset)
        {
            // IMU counterpart of SetCompleteFrames, guarded by m_Lock_Framesets. The new
            // dictionary's keys are offsets from the record start.
            if (!IsValidIMUValueFrameset(imuFramesetIndex))
                return false;

            try
            {
                lock (m_Lock_Framesets)
                {
                    if (IsValidIMUValueFrameset(imuFramesetIndex))
                    {
                        // Do not assing old frameset to new frameset => memory leaks!
                        m_IMUValuesFramesets[imuFramesetIndex].Clear();

                        // Assing frameset data in member
                        m_IMUValuesFramesets[imuFramesetIndex] = imuValuesFrameset;

                        return true;
                    }
                }
            }
            catch (ArgumentException)
            {
            }

            return false;
        }

        /// <summary>
        /// Reading the complete IMU sensor value frame set from the record
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<TimeSpan, MatrixIMUData> GetCompleteIMUFrames(int imuFramesetIndex)
        {
            try
            {
                if (IsValidIMUValueFrameset(imuFramesetIndex))
                {
                    if (m_IMUValuesFramesets == null ||
                        m_IMUValuesFramesets.Length <= imuFramesetIndex ||
                        m_IMUValuesFramesets[imuFramesetIndex] == null ||
                        m_IMUValuesFramesets[imuFramesetIndex].Count == 0)
                    {
                        return null;
                    }

                    return m_IMUValuesFramesets[imuFramesetIndex];
                }
            }
            catch (System.ArgumentException)
            {
            }

            return null;
        }

        /// <summary>
        /// Complementing the sensor properties for one sensor to each sensor side
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <param name="sensorProperties"></param>
        public bool SetCompleteSensorProperties(int sensorFramesetIndex, Dictionary<ushort, byte[]> sensorProperties, bool bSensorFound)
        {
            // Parses the raw property map into sensor identity fields. When that yields an
            // initialized MatrixSensorData, it is stored together with the map in the device set
            // at sensorFramesetIndex. Returns true whenever the index, DeviceSetInfo and the map
            // are present, whether or not anything was stored.
            ushort sensorTypeID = 0;
            ushort sensorView = 0;
            ushort sensorSerialNumber = 0;
            ushort revisionNumber = 0;
            string hardwareVersion = "";

            try
            {
                if (IsValidSensorValueFrameset(sensorFramesetIndex) && DeviceSetInfo != null && sensorProperties != null)
                {
                    // GetSensorParameters fills sensorView and sensorView2 separately, and the
                    // second value is used as the revision number.
                    ushort sensorView2 = sensorView;

                    bool bRxSensorParametersAvail = MatrixDeviceSetInfo.MatrixSensorData.GetSensorParameters(sensorProperties, ref sensorTypeID, ref sensorView, ref sensorView2, ref sensorSerialNumber, ref hardwareVersion);
                    revisionNumber = sensorView2;

                    MatrixDeviceSetInfo.MatrixSensorData sensorData = null;
                    if ((bRxSensorParametersAvail ||
                         sensorProperties.Count != 0) &&
                        ((sensorTypeID == MatrixDeviceSetInfo.SensorTypeByte_Six ||
                          sensorTypeID == MatrixDeviceSetInfo.SensorTypeByte_Eight ||
                          sensorTypeID == DownwardCompatibility.VisuPressSensorType_PlantaPressBT)) &&
                        sensorSerialNumber != 0)
                    {
                        sensorData = new MatrixDeviceSetInfo.MatrixSensorData(sensorTypeID, sensorView, revisionNumber, sensorView, sensorSerialNumber, hardwareVersion);
                    }
                    else
                    {
                        sensorData = new MatrixDeviceSetInfo.MatrixSensorData(sensorTypeID, sensorView, revisionNumber, sensorView, sensorSerialNumber, hardwareVersion);
                    }

                    // Set SensorPropertie
                    if (sensorData != null && sensorData.IsInitialized)
                    {
                        // The property map itself is kept on the sensor data, so
                        // GetCompleteSensorProperties returns this same dictionary instance. The
                        // cast requires DeviceSetInfo to be a DeviceSetInfo_PlantaPress; otherwise
                        // InvalidCastException escapes, because only ArgumentException is caught.
                        sensorData.SensorProperties = sensorProperties;
                        ((DeviceSetInfo_PlantaPress)DeviceSetInfo).SetSensorDataByIndex(null, sensorFramesetIndex, sensorData);
                    }

                    return true;
                }
            }
            catch (System.ArgumentException)
            {
            }

            return false;
        }

        /// <summary>
        /// Readout of the sensor properties from the pressure sensor of the internal framset of the datarecord
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <returns></returns>
        public Dictionary<ushort, byte[]> GetCompleteSensorProperties(int sensorFramesetIndex)
        {
            try
            {
                // Returns null for an invalid index or undefined sensor data. A defined index
                // whose sensor data comes back null gives an empty map instead.
                if (IsValidSensorValueFrameset(sensorFramesetIndex) && DeviceSetInfo != null && DeviceSetInfo.IsSensorDataDefined(sensorFramesetIndex))
                {
                    MatrixDeviceSetInfo.MatrixSensorData sensorData = ((DeviceSetInfo_PlantaPress)DeviceSetInfo).GetSensorDataByIndex(sensorFramesetIndex);

                    if (sensorData == null)
                        return new Dictionary<ushort, byte[]>();
                    else
                        return sensorData.SensorProperties;
                }
            }
            catch (System.ArgumentException)
            {
            }

            return null;
        }

        /// <summary>
        /// Complementing the Device properties to the internal device property frameset of the data record
        /// Provides manufacturer-specific specifications, serial numbers, etc.
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <param name="deviceProperties"></param>
        /// <param name="bSensorFound"></param>
        /// <returns></returns>
        public bool SetCompleteDeviceProperties(int sensorFramesetIndex, Dictionary<ushort, byte[]> deviceProperties, bool bSensorFound)
        {
            // Stores the device properties on the sensor data at this index only if that data is
            // already initialized, so SetCompleteSensorProperties must run first. If it has not,
            // nothing is stored, but the method still returns true because DeviceSetInfo exists.
            try
            {
                if (IsValidSensorValueFrameset(sensorFramesetIndex))
                {
                    // Set Device properties depends only on client index, not on side
                    if (DeviceSetInfo != null)
                    {
                        if (DeviceSetInfo.GetSensorDataByIndex(sensorFramesetIndex) != null && DeviceSetInfo.GetSensorDataByIndex(sensorFramesetIndex).IsInitialized)
                        {
                            // Set client properties
                            DeviceSetInfo.GetSensorDataByIndex(sensorFramesetIndex).ClientProperties = deviceProperties;
                        }
                        return true;
                    }
                }
            }
            catch (System.ArgumentException)
            {
            }

            return false;
        }

        /// <summary>
        /// Readout of the device properties from the pressure sensor of the internal framset of the datarecord
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <returns></returns>
        public Dictionary<ushort, byte[]> GetCompleteDeviceProperties(int sensorFramesetIndex)
        {
            try
            {
                if (IsValidSensorValueFrameset(sensorFramesetIndex))
                {
                    if (DeviceSetInfo != null)
                    {
                        MatrixDeviceSetInfo.MatrixSensorData sensorData = ((DeviceSetInfo_PlantaPress)DeviceSetInfo).GetSensorDataByIndex(sensorFramesetIndex);
                        // Only initialized sensor data hands back its client properties; every
                        // other case yields null.
                        if (sensorData != null && sensorData.IsInitialized)
                            return sensorData.ClientProperties;
                    }
                }
            }
            catch (System.ArgumentException)
            {
            }

            return null;
        }

        /// <summary>
        /// Deep copy made by a round trip through the JSON serializer, so only data members travel
        /// and the serialization hooks run on both sides. OnSerializing refreshes this record's
        /// Sensor0/1 members and version, and OnDeserialized runs on the copy.
        /// </summary>
        public async Task<PlantaPressDataRecord> Clone()
        {
            string serializedPlantaPressDataRecord = await Serializing.CustomSerializer.SerializeJson<PlantaPressDataRecord>(this, true);

            return await Serializing.CustomSerializer.DeserializeJson<PlantaPressDataRecord>(serializedPlantaPressDataRecord, true);
        }
        #endregion

        #region calculated properties

        /// <summary>
        /// Serialized as its own member. The getter casts the stored value to
        /// DeviceSetInfo_PlantaPress, so assigning another MatrixDeviceSetInfo subtype through the
        /// setter makes later reads throw InvalidCastException.
        /// </summary>
        [DataMember(Name = "DeviceSetInfo")]
        public override MatrixDeviceSetInfo DeviceSetInfo
        {
            get { return (DeviceSetInfo_PlantaPress)m_DeviceSetInfo; }
            set { m_DeviceSetInfo = value; }
        }

        /// <summary>
        /// Routes stream 0's aligned frames between the serialization member m_Sensor0Frames and
        /// the live slot m_SensorValuesFramesets[0]. The getter reads only the live slot.
        /// </summary>
        protected SortedDictionary<TimeSpan, float[]> Sensor0Frames
        {
            get
            {
                return this.m_SensorValuesFramesets[0];
            }

            set
            {
                m_Sensor0Frames = value;
                // Init(0) runs only while the stream is unflagged. It allocates the per-stream
                // arrays if needed and puts fresh dictionaries into slot 0 of both the frame and
                // statistics arrays; the assignment below then overwrites the frame slot.
                if (!IsSensor0DataInitialized)
                    Init(0);

                this.m_SensorValuesFramesets[0] = m_Sensor0Frames;
            }
        }

        protected SortedDictionary<int, FrameStatistic> Sensor0FrameStatistics
        {
            get
            {
                return this.m_SensorStatisticsFramesets[0];
            }

            set
            {
                m_Sensor0FrameStatistics = value;
                // Because Init also resets the statistics slot, whichever of Sensor0Frames and
                // Sensor0FrameStatistics is set first triggers it. The second setter then finds
                // the flag already true.
                if (!IsSensor0DataInitialized)
                    Init(0);

                this.m_SensorStatisticsFramesets[0] = m_Sensor0FrameStatistics;
            }
        }

        public int GetSyncedSensor1FrameIndexForSensor0Frame(int frameIndexLeft)
        {
            TimeSpan sensor0FrameTime = GetTimeKeyByFrameIndex(1, frameIndexLeft);
            TimeSpan sensor1FrameTime = GetTimeKeyByFrameIndex(0, frameIndexLeft);

            if (sensor1FrameTime >= sensor0FrameTime)
                return frameIndexLeft;
            else
            {
                if (frameIndexLeft >= 1)
                    return frameIndexLeft - 1;
                else
                    return 0;
            }
        }

        private bool IsSensor0DataInitialized
        {
            get
            {
                // False when the flag array is missing or too short to hold index 0, so the stream
                // 0 setters call Init(0) in that case.
                if (m_bSensorDataInitialized == null || m_bSensorDataInitialized.Length < 1)
                    return false;
                else
                    return m_bSensorDataInitialized[0];
            }
        }

        protected SortedDictionary<TimeSpan, float[]> Sensor1Frames
        {
            get
            {
                return this.m_SensorValuesFramesets[1];
            }

            set
            {
                m_Sensor1Frames = value;
                if (!IsSensor1DataInitialized)
                    Init(1);

                this.m_SensorValuesFramesets[1] = m_Sensor1Frames;
            }
        }

        protected SortedDictionary<int, FrameStatistic> Sensor1FrameStatistics
        {
            get
            {
                return this.m_SensorStatisticsFramesets[1];
            }

            set
            {
                m_Sensor1FrameStatistics = value;
                if (!IsSensor1DataInitialized)
                    Init(1);

                this.m_SensorStatisticsFramesets[1] = m_Sensor1FrameStatistics;
            }
        }

        /// <summary>
        /// Looks up the time keys of stream 1 and stream 0 at the same index. If stream 1's key is
        /// not earlier, the index is returned unchanged; otherwise the previous index is returned,
        /// floored at 0. Example: index 5 with stream 1 at 100 ms and stream 0 at 120 ms returns 4;
        /// index 0 in that situation returns 0.
        /// </summary>
        public int GetSyncedSensor0FrameIndexForSensor1Frame(int frameIndexRight)
        {
            TimeSpan sensor1FrameTime = GetTimeKeyByFrameIndex(1, frameIndexRight);
            TimeSpan sensor0FrameTime = GetTimeKeyByFrameIndex(0, frameIndexRight);

            if (sensor1FrameTime >= sensor0FrameTime)
                return frameIndexRight;
            else
            {
                if (frameIndexRight >= 1)
                    return frameIndexRight - 1;
                else
                    return 0;
            }
        }

        private bool IsSensor1DataInitialized
        {
            get
            {
                if (m_bSensorDataInitialized == null || m_bSensorDataInitialized.Length < 2)
                    return false;
                else
                    return m_bSensorDataInitialized[1];
            }
        }

        /// <summary>
        /// Short text of the first remark item with text, or of the remarks if there are no remark items
        /// </summary>
        public override string RemarksShortString
        {
            // Prefers the first RemarkItem with non-empty text, with newlines removed. A list that
            // has items but none with text gives an empty string rather than falling back to
            // Remarks.
            get
            {
                if (RemarkList != null && RemarkList.Count > 0)
                {
                    // Get first text of marker list
                    for (int i = 0; i < RemarkList.Count; i++)
                    {
                        // An item whose Text is null throws NullReferenceException here.
                        if (RemarkList[i].Text.Length > 0)
                        {
                            return RemarkList[i].Text.Replace(Environment.NewLine, "");
                        }
                    }

                    return "";
                }
                else
                {
                    // With no remark items, Remarks returns m_Remarks, so this branch shows the
                    // stored free text. Text over 50 characters has its newlines removed; shorter
                    // text is returned as is.
                    if (Remarks != null)
                    {
                        if (m_Remarks.Length > 50)
                            return m_Remarks.Replace(Environment.NewLine, "");
                        else
                            return m_Remarks;
                    }
                    else
                        return "";
                }
            }
        }

        /// <summary>
        /// When remark items exist, the getter builds a display text and ignores m_Remarks. The
        /// setter still writes m_Remarks, so an assignment only shows up while RemarkList is null
        /// or empty.
        /// </summary>
        public override string Remarks
        {
            get
            {
                if (RemarkList != null && RemarkList.Count > 0)
                {
                    string res = "";

                    // Build list of live and analyse markers for display
                    List<RemarkItem> itemsLiveMarkers = RemarkList.FindAll(it => it.MarkerType == MarkerType.Live);
                    // Each marker kind has its own running number. Counts are taken up front and
                    // decremented as items are written, so the first written item of each kind
                    // carries the highest number.
                    int countLive = itemsLiveMarkers.Count;

                    List<RemarkItem> itemsAnalyseMarkers = RemarkList.FindAll(it => it.MarkerType == MarkerType.Analyse);
                    int countAnalyse = itemsAnalyseMarkers.Count;

                    // Build list of remarks without marker for display
                    List<RemarkItem> itemsRemarks = RemarkList.FindAll(it => it.MarkerType == MarkerType.NotSpecified && it.Text != null && it.Text != "");
                    // Plain remarks (NotSpecified, non-empty text) come first, in list order,
                    // numbered downward. Example: three such remarks print as #3, #2, #1.
                    int count = itemsRemarks.Count;

                    // Append remark items
                    foreach (RemarkItem item in itemsRemarks)
                    {
                        string dateTimeCreation = item.CreationDateTimeString;
                        // Each entry has the shape "- label #n  ( creation time ):", then a
                        // newline, the text and a blank line. The label comes from the localized
                        // measurement-page resources.
                        string tmpStr = string.Format
                                            ("- {0} #{1}  ( {2} ):" + Environment.NewLine +
                                             "{3}" + Environment.NewLine + Environment.NewLine, Properties.PlantaPressMeasurementPage.RemarkString, count.ToString(),
                                                                                                dateTimeCreation, item.Text);
                        res += tmpStr;
                        count--;
                    };

                    // Append marker items sorted by creation time
                    foreach (RemarkItem item in itemsLiveMarkers.Concat(itemsAnalyseMarkers).OrderByDescending(x => x.CreationDateTime).ToList())
                    {
                        // Live and analyse markers are merged and ordered by creation time, newest
                        // first, while each kind keeps its own counter. Example: live markers at
                        // 10:00 and 10:05 and an analyse marker at 10:02 print as live #2 (10:05),
                        // analyse #1 (10:02), live #1 (10:00). Markers appear even when their text
                        // is empty.
                        if (item.MarkerType == MarkerType.Analyse)
                        {
                            string tmpStr = string.Format
                                                ("- {0} #{1}  ( {2} ):" + Environment.NewLine +
                                                 "{3}" + Environment.NewLine + Environment.NewLine, Properties.PlantaPressMeasurementPage.AnalyseMarkerString, countAnalyse.ToString(),
                                                                                                    item.CreationDateTimeString, item.Text);
                            res += tmpStr;
                            countAnalyse--;
                        }
                        else if (item.MarkerType == MarkerType.Live)
                        {
                            string tmpStr = string.Format
                                                ("- {0} #{1}  ( {2} ):" + Environment.NewLine +
                                                 "{3}" + Environment.NewLine + Environment.NewLine, Properties.PlantaPressMeasurementPage.LiveMarkerString, countLive.ToString(),
                                                                                                    item.CreationDateTimeString, item.Text);
                            res += tmpStr;
                            countLive--;
                        }
                        else if (item.MarkerType == MarkerType.Reference)
                        {
                            // Append reference marker items with a text
                            string refString = "";
                            if (ReferenceMarkerItem.IsLeftReferenceMarker(item))
                                refString = Properties.PlantaPressMeasurementPage.L_Text;
                            else if (ReferenceMarkerItem.IsRightReferenceMarker(item))
                                refString = Properties.PlantaPressMeasurementPage.R_Text;

                            string tmpStr = string.Format
                                                ("- {0} #{1}  ( {2} ):" + Environment.NewLine +
                                                 "{3}" + Environment.NewLine + Environment.NewLine, Properties.PlantaPressMeasurementPage.ReferenceMarkerString, refString,
                                                                                                    item.CreationDateTimeString, item.Text);
                            res += tmpStr;
                        }
                    };

                    return res;
                }
                else
                    return m_Remarks;
            }
            set
            {
                m_Remarks = value;
            }
        }

        /// <summary>
        /// Uses the same entry format as Remarks, but only for Diagnosis items with text, numbered
        /// downward from their count. With items present but none of that kind, the result is
        /// empty; with no items at all, it falls back to m_Remarks.
        /// </summary>
        public string DiagnosisRemarks
        {
            get
            {
                if (RemarkList != null && RemarkList.Count > 0)
                {
                    string res = "";

                    // Build list of diagnosis remarks for display
                    List<RemarkItem> itemsDiagnosisRemarks = RemarkList.FindAll(it => it.MarkerType == MarkerType.Diagnosis && it.Text != null && it.Text != "");
                    int countDiagnosis = itemsDiagnosisRemarks.Count;

                    // Append remark items
                    foreach (RemarkItem item in itemsDiagnosisRemarks)
                    {
                        string dateTimeCreation = item.CreationDateTimeString;
                        string tmpStr = string.Format
                                            ("- {0} #{1}  ( {2} ):" + Environment.NewLine +
                                             "{3}" + Environment.NewLine + Environment.NewLine, Properties.PlantaPressMeasurementPage.DiagnosisRemarkString, countDiagnosis.ToString(),
                                                                                                dateTimeCreation, item.Text);
                        res += tmpStr;
                        countDiagnosis--;
                    };

                    return res;
                }
                else
                    return m_Remarks;
            }
        }

        #endregion

        /// <summary>
        /// Guards the timestamp-keyed raw sensor and IMU dictionaries.
        /// CalculateComplementedRecordFramesets and the version upgrades on load take it as well.
        /// </summary>
        private object m_Lock_FramesetsRaw = new object();
        /// <summary>
        /// Guards the aligned, TimeSpan-keyed framesets written by SetCompleteFrames and
        /// SetCompleteIMUFrames.
        /// </summary>
        private object m_Lock_Framesets = new object();

        #region c'tors
        /// <summary>
        /// Builds an empty two-stream record with the configured record version, the TakktilFeet
        /// sensor type, an empty account number and a new device set.
        /// </summary>
        public PlantaPressDataRecord()
             : base(2)
        {
            m_Version = Properties.Settings.Default.RecordVersion;
            m_VisuPressSensorType = VisuPressSensorType.TakktilFeet;
            AccountNumber = "";

            m_DeviceSetInfo = new DeviceSetInfo_PlantaPress();
            // One threshold slot per stream; the slots are filled further down from the device
            // set's sensor data where that data exists.
            m_SensorThresholdParameters = new SensorThresholdParameters[StreamCount];

            if (m_RemarkList == null)
                m_RemarkList = new List<RemarkItem>();

            // A new record starts with one remark item labelled NewRemarkLabel. Its text is the
            // current Remarks value, which is m_Remarks at this point because the list is still
            // empty.
            if (RemarkList != null && RemarkList.Count == 0)
                RemarkList.Add(new RemarkItem(Properties.PlantaPressMeasurementPage.NewRemarkLabel, Remarks));

            // Each stream gets empty frame and statistics dictionaries. Where the device set
            // already has sensor data, its threshold parameters are taken over into this record's
            // slot.
            for (int i = 0; i < StreamCount; i++)
            {
                Init(i);

                if (DeviceSetInfo.GetSensorDataByIndex(i) != null)
                    SensorThresholdParameters[i] = DeviceSetInfo.GetSensorDataByIndex(i).SensorThresholdParameters;
            }
        }

        /// <summary>
        /// The base receives a new DeviceSetInfo_PlantaPress built from the argument, not the
        /// argument itself; the account number is stored as given.
        /// </summary>
        public PlantaPressDataRecord(uint streamCount, Guid guid, string accountNumber, float minNmScale, float maxNmScale, DeviceSetInfo_PlantaPress deviceSetInfo, string remarks = "")
            :base(streamCount, guid, minNmScale, maxNmScale, new DeviceSetInfo_PlantaPress(deviceSetInfo), remarks)
        {
            m_Version = Properties.Settings.Default.RecordVersion;
            m_VisuPressSensorType = VisuPressSensorType.TakktilFeet;
            AccountNumber = accountNumber;

            if (m_RemarkList == null)
                m_RemarkList = new List<RemarkItem>();

            if (RemarkList != null && RemarkList.Count == 0)
                RemarkList.Add(new RemarkItem(Properties.PlantaPressMeasurementPage.NewRemarkLabel, Remarks));

            // Each stream index up to streamCount gets fresh frame and statistics dictionaries and
            // is flagged as initialized.
            for (int i = 0; i < streamCount; i++)
                Init(i);
        }

        /// <summary>
        /// Allocates the three per-stream arrays with StreamCount slots if they do not exist yet.
        /// It then gives clientIdx new empty frame and statistics dictionaries and flags it,
        /// replacing any frames already in that slot. The arrays are sized only once, so a
        /// clientIdx at or beyond their length throws IndexOutOfRangeException.
        /// </summary>
        protected void Init(int clientIdx)
        {
            if (m_bSensorDataInitialized == null)
                m_bSensorDataInitialized = new bool[StreamCount];

            if (m_SensorValuesFramesets == null)
                m_SensorValuesFramesets = new SortedDictionary<TimeSpan, float[]>[StreamCount];

            if (m_SensorStatisticsFramesets == null)
                m_SensorStatisticsFramesets = new SortedDictionary<int, FrameStatistic>[StreamCount];

            m_SensorValuesFramesets[clientIdx] = new SortedDictionary<TimeSpan, float[]>();
            m_SensorStatisticsFramesets[clientIdx] = new SortedDictionary<int, FrameStatistic>();

            m_bSensorDataInitialized[clientIdx] = true;
        }

        /// <summary>
        /// Before writing, the four legacy-named members are nulled so they are omitted. The live
        /// framesets for streams 0 and 1 are copied into the members that are written, so only
        /// those two streams reach the JSON output. The version member is reset to the configured
        /// record version, so serializing stamps the running program's version.
        /// </summary>
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            m_LeftSoleFramesObsolete = null;
            m_RightSoleFramesObsolete = null;

            m_LeftSoleFrameStatisticsObsolete = null;
            m_RightSoleFrameStatisticsObsolete = null;

            m_Sensor0Frames = Sensor0Frames;
            m_Sensor0FrameStatistics = Sensor0FrameStatistics;
            m_Sensor1Frames = Sensor1Frames;
            m_Sensor1FrameStatistics = Sensor1FrameStatistics;

            m_Version = Properties.Settings.Default.RecordVersion;
        }

        /// <summary>
        /// Runs before the serializer fills the fields. The serializer skips the field
        /// initialisers, so the frameset locks are created here.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext sc)
        {
            m_Lock_FramesetsRaw = new object();
            m_Lock_Framesets = new object();
        }

        /// <summary>
        /// Rebuilds live state after reading. A stream count of 0 becomes 2, values under the
        /// LeftSole/RightSole names are used where the Sensor0/Sensor1 members are absent, and each
        /// result goes through the property setters into the live arrays. Init then runs for every
        /// stream index.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext sc)
        {
            if (m_StreamCount == 0)
                m_StreamCount = 2;

            // A stored Sensor0Frames value takes precedence; the legacy value only fills a null
            // member.
            if (m_Sensor0Frames == null && m_LeftSoleFramesObsolete != null)
                m_Sensor0Frames = m_LeftSoleFramesObsolete;
            Sensor0Frames = m_Sensor0Frames;

            if (m_Sensor1Frames == null && m_RightSoleFramesObsolete != null)
                m_Sensor1Frames = m_RightSoleFramesObsolete;
            Sensor1Frames = m_Sensor1Frames;

            if (m_Sensor0FrameStatistics == null && m_LeftSoleFrameStatisticsObsolete != null)
                m_Sensor0FrameStatistics = m_LeftSoleFrameStatisticsObsolete;
            Sensor0FrameStatistics = m_Sensor0FrameStatistics;

            if (m_Sensor1FrameStatistics == null && m_RightSoleFrameStatisticsObsolete != null)
                m_Sensor1FrameStatistics = m_RightSoleFrameStatisticsObsolete;
            Sensor1FrameStatistics = m_Sensor1FrameStatistics;

            for (int i = 0; i < m_StreamCount; i++)
                Init(i);
        }

        /// <summary>
        /// Builds the aligned framesets from the raw ones. It takes the union of every stream's raw
        /// timestamps and, for each stream, emits one frame per union timestamp, keyed by the
        /// offset from the earliest timestamp, reusing the stream's latest frame where it has none
        /// at that time. IMU samples are aligned the same way. Returns true when new sensor
        /// framesets replace the old ones; an exception is logged and leaves the flag as it was at
        /// that point.
        /// </summary>
        public override bool CalculateComplementedRecordFramesets()
        {
            bool calcNewFramesSuccess = false;

            lock (m_Lock_FramesetsRaw)
            {
                try
                {
                    // The stream count comes from the aligned array, so Init must have allocated
                    // it. The raw and IMU raw arrays are indexed over the same range below.
                    int cntSensorValuesFramesets = m_SensorValuesFramesets.Length;

                    // Without raw framesets, they are first rebuilt from the aligned framesets by
                    // RebuildRawFramesetData. The first stream whose rebuild fails ends the method
                    // with false and leaves the partly built raw array in place.
                    if (m_SensorValuesFramesetsRaw == null || m_SensorValuesFramesetsRaw.Length == 0)
                    {
                        m_SensorValuesFramesetsRaw = new SortedDictionary<DateTime, float[]>[cntSensorValuesFramesets];
                        int i;
                        for (i = 0; i < cntSensorValuesFramesets; i++)
                        {
                            m_SensorValuesFramesetsRaw[i] = new SortedDictionary<DateTime, float[]>();
                            calcNewFramesSuccess = RebuildRawFramesetData(i);
                            if (calcNewFramesSuccess == false)
                                return false;
                        }
                    }

                    // Variablenbelegung für die die ComplementeFrameSets
                    SortedDictionary<TimeSpan, float[]>[] complementedRecordFramesets = new SortedDictionary<TimeSpan, float[]>[cntSensorValuesFramesets];
                    var complementedRecordFramestatistics = new SortedDictionary<int, FrameStatistic>[cntSensorValuesFramesets];
                    var complementedRecordIMUFramesets = new SortedDictionary<TimeSpan, MatrixIMUData>[cntSensorValuesFramesets];

                    DateTime minTimeStamp = DateTime.MaxValue;
                    DateTime maxTimeStamp = DateTime.MinValue;
                    for (int i = 0; i < cntSensorValuesFramesets; i++)
                    {
                        // The record start becomes the earliest first key, and the record end the
                        // latest last key, over all non-empty raw streams. Example: stream 0 from
                        // 12:00:00.000 to 12:00:05.000 and stream 1 from 12:00:00.004 to
                        // 12:00:05.010 give start 12:00:00.000 and end 12:00:05.010.
                        if (m_SensorValuesFramesetsRaw != null && m_SensorValuesFramesetsRaw.Length == cntSensorValuesFramesets && m_SensorValuesFramesetsRaw[i] != null && m_SensorValuesFramesetsRaw[i].Count > 0)
                        {
                            var valueFirst = m_SensorValuesFramesetsRaw[i].First();
                            if (valueFirst.Key <= minTimeStamp)
                                minTimeStamp = m_SensorValuesFramesetsRaw[i].ElementAt(0).Key;

                            var valueLast = m_SensorValuesFramesetsRaw[i].Last();
                            if (valueLast.Key >= maxTimeStamp)
                                maxTimeStamp = m_SensorValuesFramesetsRaw[i].Last().Key;
                        }
                        complementedRecordFramesets[i] = new SortedDictionary<TimeSpan, float[]>();
                        complementedRecordIMUFramesets[i] = new SortedDictionary<TimeSpan, MatrixIMUData>();
                        complementedRecordFramestatistics[i] = new SortedDictionary<int, FrameStatistic>();
                    }


                    // With no raw frames in any stream, both sentinels survive. The start is then
                    // set to DateTime.MinValue so that start and end are equal.
                    if (minTimeStamp == DateTime.MaxValue && maxTimeStamp == DateTime.MinValue)
                        minTimeStamp = maxTimeStamp;

                    if (minTimeStamp == DateTime.MaxValue && maxTimeStamp == DateTime.MinValue)
                        minTimeStamp = maxTimeStamp;

                    this.m_RecordStart = minTimeStamp;
                    this.m_RecordEnd = maxTimeStamp;


                    List<DateTime> timeStamps = new List<DateTime>();

                    foreach (var report in m_SensorValuesFramesetsRaw)
                    {
                        List<DateTime> originalTimeStamps = report.Keys.ToList();
                        // Union drops duplicate timestamps, so a time present in several streams
                        // appears once. Union keeps first-seen order, so the sort afterwards
                        // restores time order.
                        timeStamps = timeStamps.Union(originalTimeStamps).ToList();
                    }
                    timeStamps.Sort();

                    // Example: stream 0 has frames at +0, +10 and +30 ms, and stream 1 at +5 and
                    // +30 ms. The union is +0, +5, +10, +30. Stream 0 yields f0, f0, f1, f2 and
                    // stream 1 yields g0, g0, g0, g1, because the first frame seeds previousData
                    // and so also fills times before a stream's own first frame. Both streams end
                    // with four entries under the same keys.
                    for (int dataIndex = 0; dataIndex < cntSensorValuesFramesets; dataIndex++)
                    {
                        float[] previousData = null;
                        MatrixIMUData previousDataIMU = null;

                        // Initial values if required
                        if (DeviceSetInfo.GetSensorDataByIndex(dataIndex).IsInitialized)
                            previousData = new float[DeviceSetInfo.GetSensorDataByIndex(dataIndex).MatrixSize];
                        else
                            previousData = new float[((DeviceSetInfo_PlantaPress)DeviceSetInfo).GetSensorDeviceParameterVariant(-1, -1, -1, "Unknown").Sensor.RenderParameter.SensorCellCount];

                        // The zero-filled array above is used only when the stream has no raw
                        // frames, in which case every union timestamp maps to it. It is sized from
                        // the matrix size, or from the default device variant when the sensor data
                        // is not initialized.
                        if (m_SensorValuesFramesetsRaw[dataIndex].Count > 0)
                            previousData = m_SensorValuesFramesetsRaw[dataIndex].First().Value;

                        // With no IMU samples, previousDataIMU stays null, so every aligned IMU
                        // entry of that stream is null.
                        if (m_IMUValuesFramesetsRaw[dataIndex].Count > 0)
                            previousDataIMU = m_IMUValuesFramesetsRaw[dataIndex].First().Value;


                        for (int timeStampIndex = 0; timeStampIndex < timeStamps.Count; timeStampIndex++)
                        {
                            DateTime timeStamp = timeStamps[timeStampIndex];
                            float[] newData = null;
                            if (!m_SensorValuesFramesetsRaw[dataIndex].TryGetValue(timeStamp, out newData))
                                newData = previousData;

                            MatrixIMUData newDataIMU = null;
                            if (!m_IMUValuesFramesetsRaw[dataIndex].TryGetValue(timeStamp, out newDataIMU))
                                newDataIMU = previousDataIMU;

                            // Keys become offsets from m_RecordStart. Example: a frame at
                            // 12:00:00.250 with start 12:00:00.000 is stored under 00:00:00.250.
                            TimeSpan convertedTimeStamp = timeStamp - this.m_RecordStart;  // Make relative time value based on record start time

                            // Add to raw complementary frameset
                            complementedRecordFramesets[dataIndex].Add(convertedTimeStamp, newData);
                            // Carried-over entries point to the same float[] instance as the frame
                            // they repeat, so changing one array changes every key that reuses it.
                            previousData = newData;

                            complementedRecordIMUFramesets[dataIndex].Add(convertedTimeStamp, newDataIMU);
                            previousDataIMU = newDataIMU;
                        }
                    }

                    // The aligned sensor framesets are replaced only here, after every stream was
                    // built, so an exception above leaves the previous ones untouched.
                    if (complementedRecordFramesets != null && complementedRecordFramesets.Length == this.m_SensorValuesFramesetsRaw.Length)
                    {
                        m_SensorValuesFramesets = complementedRecordFramesets;
                        calcNewFramesSuccess = true;
                    }

                    // The aligned IMU framesets are replaced when the raw IMU array has as many
                    // streams. This does not affect the return value.
                    if (complementedRecordIMUFramesets != null && complementedRecordIMUFramesets.Length == this.m_IMUValuesFramesetsRaw.Length)
                    {
                        m_IMUValuesFramesets = complementedRecordIMUFramesets;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions of any type are logged synchronously, because the lock body
                    // cannot await.
                    VisuPress.Logging.Logger.LogException("CalculateComplementedRecordFramesets() failed!", e);
                }
            }

            return calcNewFramesSuccess;
        }
        #endregion

        #region Data record access

        /// <summary>
        /// Creates a new delegate on every get. Each call checks the application's
        /// UseDataBaseServer setting at the time of saving and sends the record either to the web
        /// API or to a local file. Application.Current must be a VisuPressApp, or the cast throws.
        /// </summary>
        internal override SaveRecordDataAsyncDelegate<MatrixSensorDataRecordBase> SaveRecordAsyncHandler
        {
            get
            {
                return new SaveRecordDataAsyncDelegate<MatrixSensorDataRecordBase>(async (MatrixSensorDataRecordBase rec, string path, bool overwrite) =>
                {
                    if (((VisuPressApp)Application.Current).UseDataBaseServer)
                        return await SaveRecordDataToWebAPIAsync<PlantaPressDataRecord>((PlantaPressDataRecord)rec, path, overwrite);
                    else
                        return await MatrixSensorDataRecordBase.SaveRecordDataAsync<MatrixSensorDataRecordBase>(rec, path, overwrite);
                });
            }
        }
        /// <summary>
        /// Load counterpart with the same routing; the local branch loads the file as a
        /// PlantaPressDataRecord.
        /// </summary>
        internal override LoadRecordDataAsyncDelegate<MatrixSensorDataRecordBase> LoadRecordAsyncHandler
        {
            get
            {
                return new LoadRecordDataAsyncDelegate<MatrixSensorDataRecordBase>(async (string path) =>
                {
                    if (((VisuPressApp)Application.Current).UseDataBaseServer)
                        return await LoadRecordDataFromWebAPIAsync<PlantaPressDataRecord>(path);
                    else
                        return await MatrixSensorDataRecordBase.LoadRecordDataAsync<PlantaPressDataRecord>(path);
                });
            }
        }
        /// <summary>
        /// Reads a record file from disk in JSON or binary form, upgrades older record versions and
        /// re-saves the file when anything changed. Returns the record, or null for a null path, a
        /// missing file or any exception, which is logged.
        /// </summary>
        public static async Task<PlantaPressDataRecord> ImportRecordDataFromFolderForWebAPIAsync(string filePath)
        {
            try
            {
                PlantaPressDataRecord result = new PlantaPressDataRecord();
                if (filePath == null)
                    return null;

                if (!File.Exists(filePath))
                    return null;

                // JSON files are read with the custom serializer. When binary storage is enabled
                // in the settings, the record is also written in binary form to the same path,
                // after its framesets have been checked for completeness.
                if (await IsFileStoredAsJsonAsync(filePath))
                {
                    Benchmark LoadJsonRecordData = new Benchmark("LoadJsonRecordData");
                    result = await Serializing.CustomSerializer.LoadFromFile<PlantaPressDataRecord>(filePath, false, false, true);
                    LoadJsonRecordData.Stop(true);

                    // Data should be read (kann bei großen Millionen Datensätzchen noch mal drei Minuten reinwürgen)
                    if (result == null)
                        return null;

                    // Daten sollen im binären Format gespeichert werden, wenn die Option zur binären Speicherung eingestellt ist
                    if (MeasuringComponents.Properties.Settings.Default.SerializeRecordsAsBinary)
                    {
                        bool bExceptionOccured = false;

                        // Framesets auf Vollständigkeit prüfen
                        for (int i = 0; i < result.SensorValuesFramesets.Length; i++)
                        {
                            // Completeness means that neighbouring streams have the same number of
                            // aligned frames and that every stream has non-null, non-empty aligned
                            // and raw framesets. Example: 500 aligned frames on stream 0 against
                            // 498 on stream 1 fails the first test.
                            if (i + 1 < result.SensorValuesFramesets.Length)
                            {
                                if (result.SensorValuesFramesets[i] == null ||
                                    result.SensorValuesFramesets[i + 1] == null ||
                                    result.SensorValuesFramesets[i].Count != result.SensorValuesFramesets[i + 1].Count)
                                {
                                    bExceptionOccured = true;
                                    break;
                                }
                            }
                            if (result.SensorValuesFramesets[i] == null ||
                                result.SensorValuesFramesetsRaw[i] == null)
                            {
                                bExceptionOccured = true;
                                break;
                            }
                            if (result.SensorValuesFramesets[i].Count == 0 ||
                                result.SensorValuesFramesetsRaw[i].Count == 0)
                            {
                                bExceptionOccured = true;
                                break;
                            }
                        }

                        // Daten vor Speicheroption aufbereiten
                        if (bExceptionOccured)
                        {
                            // Any failed check makes CalculateComplementedRecordFramesets
                            // regenerate the aligned framesets before the binary save. A failure
                            // there is only logged, and the binary save still runs.
                            Benchmark HarmonizeRecordData = new Benchmark("HarmonizeRecordDataBeforeSaveAsBinary");
                            bool bSuccess = result.CalculateComplementedRecordFramesets();
                            HarmonizeRecordData.Stop(true);

                            if (!bSuccess)
                                await Logger.LogErrorAsync("Harmonisierung der Messdatenaufnahme im JSON Format vor der Umwandlung in BINARY Format ist fehlgeschlagen!");
                        }

                        // Daten für nächstes Mal im binary Format speichern
                        Benchmark SaveBinRecordData = new Benchmark("SaveBinRecordData");
                        // Whether the binary file is compressed follows
                        // BaseConstants.CompressBinaryRecords.
                        await SensorDataRecordConverter.SaveRecordToBinaryFile<PlantaPressDataRecord>(result, filePath, BaseConstants.CompressBinaryRecords);
                        SaveBinRecordData.Stop(true);
                    }
                }
                else
                {
                    Benchmark LoadJsonRecordData = new Benchmark("LoadBinRecordData");
                    // Files that are not JSON are read as binary records, and this branch does no
                    // completeness check or conversion.
                    result = await SensorDataRecordConverter.LoadRecordFromBinaryFile<PlantaPressDataRecord>(filePath);
                    LoadJsonRecordData.Stop(true);
                }

                if (result != null)
                {
                    bool doResaveConvertedRecord = false;

                    // Upgrade chain for files: 2 is converted to UTC and set to 3, and 3 becomes 4
                    // and then 4.1 in the same pass, as does 4. The step from 3 is an else-if
                    // after the step from 2, so a version 2 file leaves this call at 3 and a
                    // version 3 file at 4.1.
                    if (result.Version == 2)
                    {
                        // The ticks are kept and only the kind becomes Utc, so no clock shift
                        // happens. The description is then rebuilt from the adjusted values.
                        result.m_RecordStart = new DateTime(result.m_RecordStart.Ticks, DateTimeKind.Utc);
                        result.m_RecordEnd = new DateTime(result.m_RecordEnd.Ticks, DateTimeKind.Utc);
                        result.RecordDescription = result.GetRecordInfoString();

                        // Raw-FrameTimeStamps sind mit "DateTimeKind.Unspecified" gespeichert worden
                        lock (result.m_Lock_FramesetsRaw)
                        {
                            if (result.m_SensorValuesFramesetsRaw != null)
                            {
                                // per SensorDevice (0 und 1)
                                for (int did = 0; did < result.m_SensorValuesFramesetsRaw.Length; did++)
                                {
                                    if (result.m_SensorValuesFramesetsRaw[did] != null)
                                    {
                                        // Each raw frameset is rebuilt with Utc-kinded keys. The
                                        // scan stops, keeping the stored set, as soon as a key
                                        // already formats identically to its Utc-kinded copy.
                                        bool bRequiresConversion = true;
                                        SortedDictionary<DateTime, float[]> sdConvertedFrameset = new SortedDictionary<DateTime, float[]>();

                                        // per Raw-Frame
                                        for (int i = 0; i < result.m_SensorValuesFramesetsRaw[did].Keys.Count; i++)
                                        {
                                            KeyValuePair<DateTime, float[]> sFrame = result.m_SensorValuesFramesetsRaw[did].ElementAt(i);
                                            DateTime dt = new DateTime(sFrame.Key.Ticks, DateTimeKind.Utc);

                                            if (sFrame.Key.AsExactUtcTimestampString().Equals(dt.AsExactUtcTimestampString()))
                                            {
                                                bRequiresConversion = false;
                                                break;
                                            }

                                            sdConvertedFrameset.Add(dt, sFrame.Value);
                                        }

                                        if (bRequiresConversion)
                                            result.m_SensorValuesFramesetsRaw[did] = sdConvertedFrameset;
                                    }
                                }
                            }
                            if (result.m_SensorStatisticsFramesetsRaw != null)
                            {
                                // per SensorDevice (0 und 1)
                                for (int did = 0; did < result.m_SensorStatisticsFramesetsRaw.Length; did++)
                                {
                                    if (result.m_SensorStatisticsFramesetsRaw[did] != null)
                                    {
                                        // Statistics keyed by timestamp get the same key
                                        // conversion as the raw frames, with the same early stop.
                                        bool bConvert = true;
                                        SortedDictionary<DateTime, FrameStatistic> sdStatistics = new SortedDictionary<DateTime, FrameStatistic>();

                                        // per Raw-Frame
                                        for (int i = 0; i < result.m_SensorStatisticsFramesetsRaw[did].Keys.Count; i++)
                                        {
                                            KeyValuePair<DateTime, FrameStatistic> sFrame = result.m_SensorStatisticsFramesetsRaw[did].ElementAt(i);
                                            DateTime dt = new DateTime(sFrame.Key.Ticks, DateTimeKind.Utc);

                                            if (sFrame.Key.AsExactUtcTimestampString().Equals(dt.AsExactUtcTimestampString()))
                                            {
                                                bConvert = false;
                                                break;
                                            }

                                            sdStatistics.Add(dt, sFrame.Value);
                                        }

                                        if (bConvert)
                                            result.m_SensorStatisticsFramesetsRaw[did] = sdStatistics;
                                    }
                                }
                            }
                        }

                        if (result.RemarkList != null)
                        {
                            for (int i = 0; i < result.RemarkList.Count; i++)
                            {
                                // Remark items carrying version 2 are replaced by new items with
                                // the same label, text, marker flag and symbol text, and with
                                // creation and change times re-kinded to Utc. No other field is
                                // copied from the old item.
                                if (result.RemarkList[i] != null && result.RemarkList[i].Version == 2)
                                {
                                    RemarkItem remarkItem = new RemarkItem(result.RemarkList[i].Label, result.RemarkList[i].Text);
                                    remarkItem.IsMarker = result.RemarkList[i].IsMarker;
                                    remarkItem.SymbolText = result.RemarkList[i].SymbolText;
                                    remarkItem.CreationDateTime = new DateTime(result.RemarkList[i].CreationDateTime.Ticks, DateTimeKind.Utc);
                                    remarkItem.LastChangedDateTime = new DateTime(result.RemarkList[i].LastChangedDateTime.Ticks, DateTimeKind.Utc);

                                    result.RemarkList[i] = remarkItem;
                                }
                            }
                        }

                        // ResetVersion changes the version in place, and doResaveConvertedRecord
                        // makes the upgraded record be written back below.
                        result.ResetVersion(3);
                        doResaveConvertedRecord = true;
                    }
                    else if (result.Version == 3)
                    {
                        result.ResetVersion(4);
                        doResaveConvertedRecord = true;
                    }
                    if (result.Version == 4)
                    {
                        result.ResetVersion(4.1);
                        doResaveConvertedRecord = true;
                    }
                    // A record without an original timestamp takes its current TimeStamp and is
                    // marked for re-saving.
                    if (!result.OriginalTimeStamp.HasValue)
                    {
                        result.OriginalTimeStamp = result.TimeStamp;
                        doResaveConvertedRecord = true;
                    }
                    if (result.RecordDescription == null || result.RecordDescription == "")
                    {
                        // RecordDescription building as info string
                        result.RecordDescription = result.GetRecordInfoString();
                        doResaveConvertedRecord = true;
                    }
                    // A child record stays a child only if its parent is found, either as a file
                    // named ParentRecordFileName in the parent of the record's folder or as a
                    // folder of that name inside the record's folder. Otherwise it is demoted and
                    // marked for re-saving.
                    if (result.IsChildRecord)
                    {
                        DirectoryInfo combineDir = new DirectoryInfo(Path.GetDirectoryName(filePath));
                        string combineDirFile = Path.Combine(combineDir.Parent.FullName, result.ParentRecordFileName);
                        string combineParentFile = Path.Combine(combineDir.FullName, result.ParentRecordFileName);
                        if (!File.Exists(combineDirFile) && !Directory.Exists(combineParentFile))
                        {
                            result.IsChildRecord = false;
                            doResaveConvertedRecord = true;
                        }
                    }

                    // The record is marked as loaded from filePath, clean and initialized, before
                    // the optional re-save.
                    result.LastSavedAsPath = filePath;
                    result.IsDirty = false;
                    result.IsInitialized = true;

                    // Resave data if converted or updated
                    if (doResaveConvertedRecord)
                    {
                        string dirPath = Path.GetDirectoryName(result.LastSavedAsPath);
                        // Child records are written into the parent of their folder under the same
                        // file name, the folder searched for the parent file above.
                        if (result.IsChildRecord)
                        {
                            DirectoryInfo combineDir = new DirectoryInfo(dirPath);
                            dirPath = combineDir.Parent.FullName;
                        }

                        // The re-save goes to a local file through the base save method, whatever
                        // UseDataBaseServer says.
                        if (result.SaveRecordAsyncHandler != null)
                            await MatrixSensorDataRecordBase.SaveRecordDataAsync<PlantaPressDataRecord>(result, Path.Combine(dirPath, Path.GetFileName(result.LastSavedAsPath)), true);
                        else
                            throw new Exception("SaveRecordAsyncHandler delegate is not initialized!");
                    }

                    // Each connected sensor's data in the device set receives the record's
                    // threshold object for its index, as far as the threshold array reaches, so
                    // the device set and the record agree on thresholds.
                    for (int clientIdx = 0; clientIdx < result.DeviceSetInfo.SensorConnectionCount; clientIdx++)
                    {
                        if (clientIdx < result.SensorThresholdParameters.Length)
                        {
                            result.DeviceSetInfo.GetSensorDataByIndex(clientIdx).SensorThresholdParameters = result.SensorThresholdParameters[clientIdx];
                        }
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                // Catches every exception from loading, converting or re-saving, logs it and
                // returns null.
                await Logger.LogExceptionAsync("LoadRecordDataAsync(StorageFile) failed!", e);
                return null;
            }
        }

        /// <summary>
        /// Delete counterpart of the save and load handlers, routed by UseDataBaseServer at the
        /// moment of the call.
        /// </summary>
        internal override DeleteRecordDataAsyncDelegate DeleteRecordAsyncHandler
        {
            get
            {
                return new DeleteRecordDataAsyncDelegate(async (string path) =>
                {
                    if (((VisuPressApp)Application.Current).UseDataBaseServer)
                        return await DeleteRecordDataFromWebAPIAsync(path);
                    else
                        return await MatrixSensorDataRecordBase.DeleteRecordDataAsync(path);
                });
            }
        }

        /// <summary>
        /// Saves to the web API. saveToPath is split on '/' into customerId/recordId for a record,
        /// or customerId/parentRecordId/recordId for a child record. Returns false for an empty
        /// path, a null record, a missing client or an undiscovered server. It also returns false
        /// for a path with fewer than two parts, which is logged, or more than three parts, which
        /// is not.
        /// </summary>
        public static async Task<bool> SaveRecordDataToWebAPIAsync<T>(MatrixSensorDataRecordBase recordToSave, string saveToPath, bool doOverwrite = true) where T : MatrixSensorDataRecordBase, new()
        {
            if (saveToPath == null || saveToPath == "")
                return false;

            if (recordToSave == null)
                return false;

            if (((VisuPressApp)Application.Current).RecordDataWebAPIClient == null)
                return false;

            if (((VisuPressApp)Application.Current).IsDataBaseServerFound == false)
                return false;

            bool bRes = false;
            try
            {
                IRecordDataClient apiClient = ((VisuPressApp)Application.Current).RecordDataWebAPIClient;

                string customerId = "";
                string parentRecordId = "";
                string[] substrings = saveToPath.Split('/');

                // Update/Overwrite existing record
                if (substrings.Length >= 2)
                {
                    if (substrings.Length == 2)
                    {
                        customerId = substrings[0];
                        string recordId = substrings[1];

                        // Without overwrite, the record gets a new RecordGuid before upload, so
                        // the server stores it as a copy under a new RecordId. The server call
                        // takes only the customer id and the record, not the path's record id.
                        if (!doOverwrite)
                        {
                            // Save a copy of an existing record: Change recordGuid and recordId
                            recordToSave.RecordGuid = System.Guid.NewGuid();
                            recordId = recordToSave.RecordId;   // = "#" + recordGuid
                        }

                        // Top-level records use the typed PUT, which casts the record to T; child
                        // records below go through the untyped call.
                        if (customerId != null && customerId != "")
                            bRes = await apiClient.Http_PutCustomerRecordAsync<T>(customerId, (T)recordToSave);
                    }
                    else if (substrings.Length == 3)
                    {
                        customerId = substrings[0];
                        parentRecordId = substrings[1];
                        string recordId = substrings[2];

                        if (!doOverwrite)
                        {
                            // Save a copy of an existing CHILD record: Change recordGuid and recordId
                            recordToSave.RecordGuid = System.Guid.NewGuid();
                            recordId = recordToSave.RecordId;   // = "#" + recordGuid
                        }

                        // Both the customer id and the parent id must be non-empty, and the record
                        // is uploaded under that parent.
                        if (customerId != null && customerId != "" &&
                            parentRecordId != null && parentRecordId != "")
                            bRes = await apiClient.Http_PutCustomerChildRecordAsync(customerId, parentRecordId, recordToSave);
                    }
                }
                else
                    await Logger.LogErrorAsync("SaveRecordDataToWebAPIAsync(...) failed! Can not found customerId and/or parent record id in saveToPath argument.");
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("SaveRecordDataToWebAPIAsync(...) failed!", e);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Fetches a record from the web API, splitting the path the same way as saving. It checks
        /// with the server whether the record is still a child, upgrades older versions, aligns
        /// AccountNumber with the customer id and re-saves through SaveRecordAsync when anything
        /// changed. Any exception is logged and gives null; T must accept a PlantaPressDataRecord,
        /// or the final cast throws into that handler.
        /// </summary>
        public static async Task<T> LoadRecordDataFromWebAPIAsync<T>(string loadFromPath) where T : MatrixSensorDataRecordBase, new()
        {
            if (loadFromPath == null || loadFromPath == "")
                return null;

            if (((VisuPressApp)Application.Current).RecordDataWebAPIClient == null)
                return null;

            if (((VisuPressApp)Application.Current).IsDataBaseServerFound == false)
                return null;

            try
            {
                PlantaPressDataRecord resultRecord = new PlantaPressDataRecord();
                IRecordDataClient apiClient = ((VisuPressApp)Application.Current).RecordDataWebAPIClient;

                string customerId = "";
                string recordId = "";
                string parentRecordId = "";
                string childRecordId = "";
                string[] substrings = loadFromPath.Split('/');

                if (substrings.Length >= 2)
                {
                    if (substrings.Length == 2)
                    {
                        customerId = substrings[0];
                        recordId = substrings[1];

                        if (customerId != null && customerId != "" && recordId != null && recordId != "")
                            resultRecord = await apiClient.Http_GetCustomerRecordAsync<PlantaPressDataRecord>(customerId, recordId);
                    }
                    if (substrings.Length == 3)
                    {
                        customerId = substrings[0];
                        parentRecordId = substrings[1];
                        childRecordId = substrings[2];
                        recordId = childRecordId;
                        if (customerId != null && customerId != "" &&
                            parentRecordId != null && parentRecordId != "" &&
                            childRecordId != null && childRecordId != "")
                            resultRecord = await apiClient.Http_GetCustomerChildRecordAsync<PlantaPressDataRecord>(customerId, parentRecordId, childRecordId);
                    }
                }
                else
                {
                    await Logger.LogErrorAsync("LoadRecordDataFromWebAPIAsync(...) failed! Can not found customerId and record id (or parentRecordId and childrecordId) in loadFromPath argument.");
                    return null;
                }

                // -----------------------------------
                // Convert record data if required ...

                if (resultRecord == null)
                    return null;

                bool doResaveConvertedRecord = false;

                // For a child path, the info lookup passes the child id as recordId, together with
                // the customer id. When the server no longer reports the record as a child, the
                // record's own parent links are cleared.
                RecordInfoCore recordInfo = await apiClient.Http_GetCustomerRecordInfoAsync(customerId, recordId);

                // Record is no longer a child record on the server
                if (recordInfo != null && !recordInfo.IsChildRecord && resultRecord.IsChildRecord)
                {
                    resultRecord.ParentRecordId = "";
                    resultRecord.ParentRecordFileName = "";

                    doResaveConvertedRecord = true;
                }

                // Version 2 data is converted as in ImportRecordDataFromFolderForWebAPIAsync, but
                // here entirely under the raw-frames lock. The following checks are separate ifs,
                // so one load walks 2 → 3 → 4 → 4.1 → 4.3. Example: a version 4 record leaves at
                // 4.3.
                if (resultRecord.Version == 2)
                {
                    lock (resultRecord.m_Lock_FramesetsRaw)
                    {
                        resultRecord.m_RecordStart = new DateTime(resultRecord.m_RecordStart.Ticks, DateTimeKind.Utc);
                        resultRecord.m_RecordEnd = new DateTime(resultRecord.m_RecordEnd.Ticks, DateTimeKind.Utc);
                        resultRecord.RecordDescription = resultRecord.GetRecordInfoString();

                        // Raw-FrameTimeStamps sind mit "DateTimeKind.Unspecified" gespeichert worden
                        if (resultRecord.m_SensorValuesFramesetsRaw != null)
                        {
                            // per SensorDevice (0 und 1)
                            for (int did = 0; did < resultRecord.m_SensorValuesFramesetsRaw.Length; did++)
                            {
                                if (resultRecord.m_SensorValuesFramesetsRaw[did] != null)
                                {
                                    bool bRequiresConversion = true;
                                    SortedDictionary<DateTime, float[]> sdConvertedFrameset = new SortedDictionary<DateTime, float[]>();

                                    // per Raw-Frame
                                    for (int i = 0; i < resultRecord.m_SensorValuesFramesetsRaw[did].Keys.Count; i++)
                                    {
                                        KeyValuePair<DateTime, float[]> sFrame = resultRecord.m_SensorValuesFramesetsRaw[did].ElementAt(i);
                                        DateTime dt = new DateTime(sFrame.Key.Ticks, DateTimeKind.Utc);

                                        if (sFrame.Key.AsExactUtcTimestampString().Equals(dt.AsExactUtcTimestampString()))
                                        {
                                            bRequiresConversion = false;
                                            break;
                                        }

                                        sdConvertedFrameset.Add(dt, sFrame.Value);
                                    }

                                    if (bRequiresConversion)
                                        resultRecord.m_SensorValuesFramesetsRaw[did] = sdConvertedFrameset;
                                }
                            }
                        }
                        if (resultRecord.m_SensorStatisticsFramesetsRaw != null)
                        {
                            // per SensorDevice (0 und 1)
                            for (int did = 0; did < resultRecord.m_SensorStatisticsFramesetsRaw.Length; did++)
                            {
                                if (resultRecord.m_SensorStatisticsFramesetsRaw[did] != null)
                                {
                                    bool bConvert = true;
                                    SortedDictionary<DateTime, FrameStatistic> sdStatistics = new SortedDictionary<DateTime, FrameStatistic>();

                                    // per Raw-Frame
                                    for (int i = 0; i < resultRecord.m_SensorStatisticsFramesetsRaw[did].Keys.Count; i++)
                                    {
                                        KeyValuePair<DateTime, FrameStatistic> sFrame = resultRecord.m_SensorStatisticsFramesetsRaw[did].ElementAt(i);
                                        DateTime dt = new DateTime(sFrame.Key.Ticks, DateTimeKind.Utc);

                                        if (sFrame.Key.AsExactUtcTimestampString().Equals(dt.AsExactUtcTimestampString()))
                                        {
                                            bConvert = false;
                                            break;
                                        }

                                        sdStatistics.Add(dt, sFrame.Value);
                                    }

                                    if (bConvert)
                                        resultRecord.m_SensorStatisticsFramesetsRaw[did] = sdStatistics;
                                }
                            }
                        }

                        if (resultRecord.RemarkList != null)
                        {
                            for (int i = 0; i < resultRecord.RemarkList.Count; i++)
                            {
                                if (resultRecord.RemarkList[i] != null && resultRecord.RemarkList[i].Version == 2)
                                {
                                    RemarkItem remarkItem = new RemarkItem(resultRecord.RemarkList[i].Label, resultRecord.RemarkList[i].Text);
                                    remarkItem.IsMarker = resultRecord.RemarkList[i].IsMarker;

                                    remarkItem.SymbolText = resultRecord.RemarkList[i].SymbolText;
                                    remarkItem.CreationDateTime = new DateTime(resultRecord.RemarkList[i].CreationDateTime.Ticks, DateTimeKind.Utc);
                                    remarkItem.LastChangedDateTime = new DateTime(resultRecord.RemarkList[i].LastChangedDateTime.Ticks, DateTimeKind.Utc);

                                    resultRecord.RemarkList[i] = remarkItem;
                                }
                            }
                        }

                        resultRecord.ResetVersion(3);
                        doResaveConvertedRecord = true;
                    }
                }
                if (resultRecord.Version == 3)
                {
                    resultRecord.ResetVersion(4);
                    doResaveConvertedRecord = true;
                }
                if (resultRecord.Version == 4)
                {
                    resultRecord.ResetVersion(4.1);
                    doResaveConvertedRecord = true;
                }
                // This step goes one further than the file import, which ends at 4.1.
                if (resultRecord.Version == 4.1)
                {
                    resultRecord.ResetVersion(4.3);
                    doResaveConvertedRecord = true;
                }
                if (!resultRecord.OriginalTimeStamp.HasValue)
                {
                    resultRecord.OriginalTimeStamp = resultRecord.TimeStamp;
                    doResaveConvertedRecord = true;
                }
                if (resultRecord.RecordDescription == null || resultRecord.RecordDescription == "")
                {
                    // RecordDescription building as info string
                    resultRecord.RecordDescription = resultRecord.GetRecordInfoString();
                    doResaveConvertedRecord = true;
                }

                // The customer id from the path takes precedence: an empty or different
                // AccountNumber is replaced with it, and the record is re-saved. Example: loading
                // customer "C2" for a record holding account "C1" changes it to "C2".
                if (resultRecord.AccountNumber == null || resultRecord.AccountNumber == "" ||
                    resultRecord.AccountNumber != customerId)
                {
                    resultRecord.AccountNumber = customerId;
                    doResaveConvertedRecord = true;
                }

                resultRecord.LastSavedAsPath = loadFromPath;
                resultRecord.IsDirty = false;
                resultRecord.IsInitialized = true;

                // Resave data if converted or updated
                if (doResaveConvertedRecord)
                {
                    // Re-saves through the static SaveRecordAsync delegate, which decides its
                    // route at call time; with the database server in use, it writes back to the
                    // same path with overwrite on.
                    if (SaveRecordAsync != null)
                        await SaveRecordAsync(resultRecord, loadFromPath, true);
                    else
                        throw new Exception("SaveRecordAsync delegate is not initialized!");
                }

                // As in the file import, each connected sensor's data takes the record's threshold
                // object for its index.
                for (int clientIdx = 0; clientIdx < resultRecord.DeviceSetInfo.SensorConnectionCount; clientIdx++)
                {
                    if (clientIdx < resultRecord.SensorThresholdParameters.Length)
                    {
                        resultRecord.DeviceSetInfo.GetSensorDataByIndex(clientIdx).SensorThresholdParameters = resultRecord.SensorThresholdParameters[clientIdx];
                    }
                }

                return (T)(object)resultRecord;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("SaveRecordDataToWebAPIAsync(...) failed!", e);
                return null;
            }
        }

        /// <summary>
        /// Deletes on the web API. Returns false for an empty path, a missing client or an
        /// undiscovered server, and for paths with other than two or three parts. Exceptions are
        /// logged and give false.
        /// </summary>
        public static async Task<bool> DeleteRecordDataFromWebAPIAsync(string deleteFromPath)
        {
            if (deleteFromPath == null || deleteFromPath == "")
                return false;

            if (((VisuPressApp)Application.Current).RecordDataWebAPIClient == null)
                return false;

            if (((VisuPressApp)Application.Current).IsDataBaseServerFound == false)
                return false;

            bool bRes = false;
            try
            {
                IRecordDataClient apiClient = ((VisuPressApp)Application.Current).RecordDataWebAPIClient;

                string customerId = "";
                string recordId = "";
                string parentRecordId = "";
                string childRecordId = "";

                string[] substrings = deleteFromPath.Split('/');
                if (substrings.Length >= 2)
                {
                    if (substrings.Length == 2)
                    {
                        customerId = substrings[0];
                        recordId = substrings[1];

                        if (customerId != null && customerId != "" && recordId != null && recordId != "")
                            bRes = await apiClient.Http_DeleteCustomerRecordAsync(customerId, recordId);
                    }
                    else if (substrings.Length == 3)
                    {
                        customerId = substrings[0];
                        parentRecordId = substrings[1];
                        childRecordId = substrings[2];

                        if (customerId != null && customerId != "" &&
                            parentRecordId != null && parentRecordId != "" &&
                            childRecordId != null && childRecordId != "")
                        {
                            // A child id of "*" removes every child record of the parent and then
                            // the parent record itself, the latter only when removing the children
                            // succeeded. Example: customer C1, parent P9 and "*" delete P9's
                            // children, then P9.
                            if (childRecordId == "*")
                            {
                                // Delete of all CHILD records
                                var bSucc = await apiClient.Http_DeleteAllCustomerChildRecordsAsync(customerId, parentRecordId);
                                if (bSucc)
                                    bRes = await apiClient.Http_DeleteCustomerRecordAsync(customerId, parentRecordId);

                            }
                            else
                            {
                                bRes = await apiClient.Http_DeleteCustomerChildRecordAsync(customerId, parentRecordId, childRecordId);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("DeleteRecordDataAsync(...) failed!", e);
            }

            return bRes;
        }

        /// <summary>
        /// Static twin of SaveRecordAsyncHandler, created once when the type is initialized. The
        /// routing is decided inside the lambda on each call, so a later change to
        /// UseDataBaseServer takes effect. LoadRecordDataFromWebAPIAsync uses it for re-saving.
        /// </summary>
        internal static SaveRecordDataAsyncDelegate<MatrixSensorDataRecordBase> SaveRecordAsync = new SaveRecordDataAsyncDelegate<MatrixSensorDataRecordBase>(async (MatrixSensorDataRecordBase rec, string path, bool overwrite) =>
        {
            if (((VisuPressApp)Application.Current).UseDataBaseServer)
                return await SaveRecordDataToWebAPIAsync<PlantaPressDataRecord>((PlantaPressDataRecord)rec, path, overwrite);
            else
                return await MatrixSensorDataRecordBase.SaveRecordDataAsync<MatrixSensorDataRecordBase>(rec, path, overwrite);
        });

        /// <summary>
        /// Static load delegate with the same per-call routing; the local branch reads a
        /// PlantaPressDataRecord.
        /// </summary>
        internal static LoadRecordDataAsyncDelegate<MatrixSensorDataRecordBase> LoadRecordAsync = new LoadRecordDataAsyncDelegate<MatrixSensorDataRecordBase>(async (string path) =>
        {
            if (((VisuPressApp)Application.Current).UseDataBaseServer)
                return await LoadRecordDataFromWebAPIAsync<PlantaPressDataRecord>(path);
            else
                return await MatrixSensorDataRecordBase.LoadRecordDataAsync<PlantaPressDataRecord>(path);
        });

        /// <summary>
        /// Static delete delegate with the same per-call routing between the web API and local
        /// files.
        /// </summary>
        internal static DeleteRecordDataAsyncDelegate DeleteRecordAsync = new DeleteRecordDataAsyncDelegate(async (string path) =>
        {
            if (((VisuPressApp)Application.Current).UseDataBaseServer)
                return await DeleteRecordDataFromWebAPIAsync(path);
            else
                return await MatrixSensorDataRecordBase.DeleteRecordDataAsync(path);
        });

        #endregion

        /// <summary>
        /// Returns the executing assembly's file version, followed by a space and a fixed
        /// upper-cased tag.
        /// </summary>
        protected override string GetVisuPressVersionFromExecutingAssembly()
        {
            return FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion + " " + "C118655".ToUpper();
        }
    }

    #endregion
}
