/*
 * Keeps one seat-mat measurement. For each stream it holds raw pressure frames and IMU samples
 * keyed by capture DateTime, plus derived copies keyed by the TimeSpan from record start, along
 * with remarks, device data and threshold data. Raw sets enter through the Set and Initialize
 * methods under m_Lock_FramesetsRaw, and CalculateComplementedRecordFramesets merges all streams'
 * timestamps into one timeline to build the derived sets. A name-keyed converter table turns
 * header fields into bytes and back, using a process-wide endianness flag held in BaseConstants.
 * The load, save and delete handlers go to a web API or to local files, chosen by the
 * application's UseDataBaseServer flag each time a handler runs, and the loading paths raise older
 * version numbers and write the record back when something changed. Init must have run for a
 * stream index before its derived frames or statistics are touched; the constructors and
 * OnDeserialized run it for each stream.
 */
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Configuration;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using VisuPress.Serializing;
using WebAPIClientCommunication;
using System.Windows;

namespace VisuPress
{
    /// <summary>
    /// The VisuPress.SeatMatDataRecord structure defines how to serialize
    /// </summary>
    [DataContract(Name = "SeatMatDataRecord")]
    [KnownType(typeof(RemarkItem))]
    [KnownType(typeof(MatrixDeviceSetInfo))]
    [KnownType(typeof(DeviceSetInfo_SeatMat))]
    [KnownType(typeof(MatrixDeviceSetInfo.MatrixSensorData))]
    [KnownType(typeof(SensorThresholdParameters))]
    [KnownType(typeof(FrameStatistic))]
    [KnownType(typeof(SortedDictionary<TimeSpan, float[]>))]
    [KnownType(typeof(SortedDictionary<int, FrameStatistic>))]
    [KnownType(typeof(SortedDictionary<TimeSpan, MatrixIMUData>))]
    [KnownType(typeof(SortedDictionary<DateTime, MatrixIMUData>))]
    public class SeatMatDataRecord : MatrixSensorDataRecordBase, ICloneableAsync<SeatMatDataRecord>, IBinaryConvertable, ISensorValuesFrames, ISensorProperties, IDeviceProperties, IRecordInfo, IIMUInfo, IIMUValuesFrames
    {
        /// <summary>
        /// Guards the raw DateTime-keyed sensor and IMU sets. The raw Set and Initialize methods,
        /// CalculateComplementedRecordFramesets and the version 2 key conversion all take it before
        /// changing those sets.
        /// </summary>
        private object m_Lock_FramesetsRaw = new object();
        /// <summary>
        /// Guards swapping a stream's TimeSpan-keyed sensor or IMU set in SetCompleteFrames and
        /// SetCompleteIMUFrames. It is a separate object from the raw lock, so holding one does not
        /// exclude code that holds the other.
        /// </summary>
        private object m_Lock_Framesets = new object();

        #region Implements IBinaryConvertable

        /// <summary>
        /// Holds stream 0's derived frames in the form the data contract writes. OnSerializing
        /// copies slot 0 of m_SensorValuesFramesets into this field just before writing.
        /// OptionalField lets payloads without the member still load, leaving the field null.
        /// </summary>
        [DataMember(Name = "Sensor0Frames")]
        [OptionalField(VersionAdded = 2)]
        private SortedDictionary<TimeSpan, float[]> m_Sensor0Frames;

        /// <summary>
        /// Same arrangement for stream 0's per-frame statistics. These are keyed by integer frame
        /// index and filled from slot 0 of m_SensorStatisticsFramesets by OnSerializing.
        /// </summary>
        [DataMember(Name = "Sensor0FrameStatistics")]
        [OptionalField(VersionAdded = 2)]
        private SortedDictionary<int, FrameStatistic> m_Sensor0FrameStatistics;

        /// <summary>
        /// A fresh table is built on every read. Its lambdas capture this record, so they read or
        /// write its fields at the moment the binary converter calls them, not when the table was
        /// built. A table fetched before a load therefore still writes into this same instance.
        /// </summary>
        public ConverterTableItem[] DataMemberConverterTable
        {
            get
            {
                return GenerateDataMemberConverterTable();
            }
        }

        /// <returns></returns>
        private ConverterTableItem[] GenerateDataMemberConverterTable()
        {
            // Each item pairs an entry name with a getter that produces bytes and a setter that
            // consumes them. Every conversion uses DataRecordEndianess. The Id item has no getter,
            // only a setter.
            ConverterTableItem[] dataTable = new ConverterTableItem[]
            {
                new ConverterTableItem(
                    "SensorDeviceCount",
                    () =>
                    {
                        // The stream count travels as a 4-byte uint under the name
                        // SensorDeviceCount.
                        return TransferData.ConvertToBytesFrom<uint>(this.m_StreamCount, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        this.m_StreamCount = TransferData.ConvertBytesTo<uint>(bytes, 0, DataRecordEndianess);
                    }
                    ),
                new ConverterTableItem(
                    "Version",
                    () =>
                    {
                        // Version is an 8-byte double. The MaxNmScale and MinNmScale items read
                        // m_Version when they run, so the scale width they use follows whatever
                        // version value the record holds at that moment.
                        return TransferData.ConvertToBytesFrom<double>(this.m_Version, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        this.m_Version = TransferData.ConvertBytesTo<double>(bytes, 0, DataRecordEndianess);
                    }
                    ),
                new ConverterTableItem(
                    "VisuPressSensorType",
                    () =>
                    {
                        return TransferData.ConvertToBytesFrom<int>((int)this.m_VisuPressSensorType, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        int iVal = TransferData.ConvertBytesTo<int>(bytes, 0, DataRecordEndianess);
                        // The integer is cast back without a range check. C# accepts any int in an
                        // enum cast, so a number with no matching member becomes an undefined
                        // VisuPressSensorType value rather than an error.
                        this.m_VisuPressSensorType = (VisuPressSensorType)iVal;
                    }
                    ),
                new ConverterTableItem(
                    "Id",
                    null,
                    (bytes) =>
                    {
                        // The bytes are decoded as text and parsed as a Guid, and the result goes
                        // into m_OwnerGuid, the same field that OwnerId fills. When both entries
                        // are applied, the one applied later wins. Text that is not a Guid makes
                        // the Guid constructor throw FormatException.
                        this.m_OwnerGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess));
                    }
                    ),
                new ConverterTableItem(
                    "OwnerId",
                    () =>
                    {
                        // The owner Guid is written in its default string form, 36 characters with
                        // hyphens, through the non-Unicode string encoder.
                        return TransferData.StringToByteArray(this.m_OwnerGuid.ToString(), DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        this.m_OwnerGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess));
                    }
                    ),
                new ConverterTableItem(
                    "RecordGuid",
                    () =>
                    {
                        // RecordGuid uses the same 36-character string form as OwnerId, and its
                        // setter parses it back with the Guid constructor.
                        return TransferData.StringToByteArray(this.m_RecordGuid.ToString(), DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        this.m_RecordGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess));
                    }
                ),
                new ConverterTableItem(
                    "MaxNmScale",
                    () =>
                    {
                        // At or above the float-format version, the scale is written as a 4-byte
                        // float; older versions write an 8-byte double. The same value can
                        // therefore take 4 or 8 bytes depending on m_Version.
                        if (this.m_Version >= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES)
                        {
                            return TransferData.ConvertToBytesFrom<float>(this.m_MaxNmScale, DataRecordEndianess);
                        }
                        else
                        {

                            return TransferData.ConvertToBytesFrom<double>(this.m_MaxNmScale, DataRecordEndianess);
                        }
                    },
                    (bytes) =>
                    {
                        // A 4-byte payload is read as a float even when m_Version is below the
                        // threshold, which covers a float scale stored under an older version
                        // number. Any other length under an old version is read as a double and
                        // narrowed to float, which can drop precision: a stored 1.23456789012
                        // comes back as about 1.2345679.
                        if (this.m_Version >= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES || bytes.Length == 4)
                        {
                            this.m_MaxNmScale = TransferData.ConvertBytesTo<float>(bytes, 0, DataRecordEndianess);
                        }
                        else
                        {

                            double hilf = TransferData.ConvertBytesTo<double>(bytes, 0, DataRecordEndianess);
                            this.m_MaxNmScale = (float)hilf;
                        }
                    }
                ),
                new ConverterTableItem(
                    "MinNmScale",
                    () =>
                    {
                        // Mirrors MaxNmScale: a 4-byte float from the float-format version on, and
                        // an 8-byte double before it.
                        if (this.m_Version >= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES)
                        {
                            return TransferData.ConvertToBytesFrom<float>(this.m_MinNmScale, DataRecordEndianess);
                        }
                        else
                        {

                            return TransferData.ConvertToBytesFrom<double>(this.m_MinNmScale, DataRecordEndianess);
                        }
                    },
                    (bytes) =>
                    {
                        // Same read rule as MaxNmScale: a new enough version or a 4-byte payload
                        // reads a float, and otherwise a double is read and narrowed to float.
                        if (this.m_Version >= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES || bytes.Length == 4)
                        {
                            this.m_MinNmScale = TransferData.ConvertBytesTo<float>(bytes, 0, DataRecordEndianess);
                        }
                        else
                        {

                            double hilf = TransferData.ConvertBytesTo<double>(bytes, 0, DataRecordEndianess);
                            this.m_MinNmScale = (float)hilf;
                        }
                    }
                ),
                new ConverterTableItem(
                    "RecordLength",
                    () =>
                    {
                        // The entry named RecordLength carries m_RecordEnd, the end instant, as
                        // Unix timestamp bytes, not a duration.
                        return TransferData.GetUnixTimeStampBytes(this.m_RecordEnd, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        // GetTimestampFromBytes yields a nullable value. If it yields none, .Value
                        // throws InvalidOperationException and this entry fails.
                        this.m_RecordEnd = TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value;
                    }
                ),
                new ConverterTableItem(
                    "RemarkList",
                    () =>
                    {
                        // The async serializer is started on the thread pool, and the lambda
                        // blocks on Wait until it finishes. Running it through Task.Run keeps its
                        // continuations off the caller's synchronization context, so blocking a UI
                        // thread here does not leave the serializer waiting for that same thread.
                        // A failure inside surfaces from Wait as an AggregateException.
                        Task<String> serializeTask = Task.Run(async () => await CustomSerializer.SerializeJson<List<RemarkItem>>(this.m_RemarkList, true));
                        serializeTask.Wait();

                        // The remark list JSON is stored as Unicode bytes. The threshold and IMU
                        // JSON entries instead go through the non-Unicode string encoder.
                        return TransferData.UnicodeStringToByteArray(serializeTask.Result, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        // The bytes are first decoded as Unicode, the form the getter writes.
                        string strVal = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess);

                        // Is legacy code but needed for downward compatibility (deserialize from an ascii serialized json string to unicode code without loss)!
                        if (strVal.IndexOf("CreationDateTime") == -1)
                        {
                            // Any decoded text that lacks the substring CreationDateTime is
                            // treated as ASCII. Encoding.Convert re-encodes the raw bytes from
                            // ASCII to UTF-16, and the result is decoded again. A list that really
                            // was written as Unicode but contains no such substring also takes
                            // this path.
                            byte[] asciiToUnicodeEncoded = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, bytes);
                            strVal = TransferData.ByteArrayToUnicodeString(asciiToUnicodeEncoded, false, DataRecordEndianess);
                        }

                        // The deserialized list replaces m_RemarkList as a whole, using the same
                        // thread-pool-and-Wait pattern as the getter. An exception from the
                        // deserializer reaches the caller wrapped in an AggregateException.
                        Task<List<RemarkItem>> deserializeTask = Task.Run(async () => await CustomSerializer.DeserializeJson<List<RemarkItem>>(strVal, true));
                        deserializeTask.Wait();

                        this.m_RemarkList = deserializeTask.Result;
                    }
                ),
                new ConverterTableItem(
                    "TimeStamp",
                    () =>
                    {
                        // TimeStamp carries m_RecordStart as Unix timestamp bytes.
                        // CalculateComplementedRecordFramesets sets that field to the earliest raw
                        // frame time.
                        return TransferData.GetUnixTimeStampBytes(this.m_RecordStart, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        this.m_RecordStart = TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value;
                    }
                ),
                new ConverterTableItem(
                    "OriginalTimeStamp",
                    () =>
                    {
                        // With no original timestamp, the record start is written instead. A value
                        // is therefore written even when none is set, and a reload yields an
                        // OriginalTimeStamp equal to the start.
                        if (!this.m_OriginalTimeStamp.HasValue)
                        {
                            return TransferData.GetUnixTimeStampBytes(this.m_RecordStart, DataRecordEndianess);
                        }

                        return TransferData.GetUnixTimeStampBytes(this.m_OriginalTimeStamp.Value, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        // A null or empty payload leaves OriginalTimeStamp null. The import and
                        // web-load paths later fill it from TimeStamp and mark the record for
                        // re-saving.
                        if (bytes != null && bytes.Length > 0)
                        {
                            this.m_OriginalTimeStamp = TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value;
                        }
                        else
                        {
                            this.m_OriginalTimeStamp = null;
                        }
                    }
                ),
                new ConverterTableItem(
                    "LastModified",
                    () =>
                    {
                        // LastModified is written from its UTC instant, so the stored value does
                        // not depend on the offset the DateTimeOffset carried.
                        return TransferData.GetUnixTimeStampBytes(this.LastModified.UtcDateTime, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        // The DateTimeOffset constructor takes its offset from the decoded
                        // DateTime's Kind: zero for Utc, and the machine's local offset for Local
                        // or Unspecified.
                        this.LastModified = new DateTimeOffset(TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value);
                    }
                ),
                new ConverterTableItem(
                    "AccountNumber",
                    () =>
                    {
                        // AccountNumber uses the non-Unicode string encoder. The web-load path
                        // overwrites it with the customer id from the path whenever the two
                        // differ.
                        return TransferData.StringToByteArray(this.AccountNumber, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        this.AccountNumber = TransferData.ByteArrayToString(bytes, false, DataRecordEndianess);
                    }
                ),
                // The remarks will be serialized
                new ConverterTableItem(
                    "Remarks",
                    () =>
                    {
                        // The getter reads the m_Remarks field, not the Remarks property. The
                        // formatted text that Remarks builds from RemarkList is therefore not
                        // written here; only the plain field text round-trips.
                        return TransferData.UnicodeStringToByteArray(this.m_Remarks, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        this.m_Remarks = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess);
                    }
                ),
                new ConverterTableItem(
                    "SensorThresholdParameters",
                    () =>
                    {
                        // The whole threshold array is written as one JSON string, one element per
                        // stream in index order.
                        Task<String> serializeTask = Task.Run(async () => await CustomSerializer.SerializeJson(this.m_SensorThresholdParameters, true));
                        serializeTask.Wait();

                        return TransferData.StringToByteArray(serializeTask.Result, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        // Decoding uses the same non-Unicode encoder as the getter.
                        string strVal = TransferData.ByteArrayToString(bytes, false, DataRecordEndianess);

                        Task<SensorThresholdParameters[]> deserializeTask = Task.Run(async () => await CustomSerializer.DeserializeJson<SensorThresholdParameters[]>(strVal, true));
                        deserializeTask.Wait();

                        if (deserializeTask.Result != null)
                        {
                            // Each stored entry is matched to the sensor data at the same index in
                            // DeviceSetInfo, so DeviceSetInfo must already hold its sensors when
                            // this entry is applied. Where GetSensorDataByIndex returns null, the
                            // stored entry is dropped and the slot keeps its current value.
                            for (int iSensor = 0; iSensor < deserializeTask.Result.Length; iSensor++)
                            {
                                var sensorData = DeviceSetInfo.GetSensorDataByIndex(iSensor);
                                // An old record whose stored matrix size differs from the sensor's
                                // gets fresh parameters sized for the sensor. For example, a
                                // stored size of 512 against a sensor size of 1024 leaves the slot
                                // as new SensorThresholdParameters(1024) and discards the stored
                                // values. A sensor size of 0 skips this replacement.
                                if (sensorData != null && sensorData.MatrixSize > 0 && deserializeTask.Result[iSensor].MatrixSize != sensorData.MatrixSize)
                                {
                                    // Handling for old records!
                                    this.m_SensorThresholdParameters[iSensor] = new SensorThresholdParameters(sensorData.MatrixSize);
                                }
                                // An entry is taken over as stored only when its matrix size
                                // equals the sensor's.
                                if (deserializeTask.Result[iSensor] != null && sensorData != null && deserializeTask.Result[iSensor].MatrixSize == sensorData.MatrixSize)
                                {
                                    this.m_SensorThresholdParameters[iSensor] = deserializeTask.Result[iSensor];
                                }
                            }
                        }
                    }
                ),
                new ConverterTableItem(
                    "ParentRecordFileName",
                    () =>
                    {
                        // Parent file name, parent id and description are stored as Unicode
                        // strings, like Remarks.
                        return TransferData.UnicodeStringToByteArray(this.m_strParentRecordFileName, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        this.m_strParentRecordFileName = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess);
                    }
                ),
                new ConverterTableItem(
                    "ParentRecordId",
                    () =>
                    {
                        return TransferData.UnicodeStringToByteArray(this.m_strParentRecordId, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        this.m_strParentRecordId = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess);
                    }
                ),
                new ConverterTableItem(
                    "RecordDescription",
                    () =>
                    {
                        return TransferData.UnicodeStringToByteArray(this.m_strRecordDescription, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        this.m_strRecordDescription = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess);
                    }
                ),
                new ConverterTableItem(
                    "IMUDataRequestBitMaskByte",
                    () =>
                    {
                        // One byte per stream is produced. Each byte comes from GetIMUDataRequest,
                        // which falls back to IMUDataRequest(0) for a stream with no IMU samples,
                        // so such streams still get a byte.
                        byte[] arrValues = new byte[this.m_StreamCount];
                        for (int iIMUDev = 0; iIMUDev < arrValues.Length; iIMUDev++)
                                arrValues[iIMUDev] = this.GetIMUDataRequest(iIMUDev).GetAsBitMaskByte();

                        Task<String> serializeTask = Task.Run(async () => await CustomSerializer.SerializeJson(arrValues, true));
                        serializeTask.Wait();

                        return TransferData.StringToByteArray(serializeTask.Result, DataRecordEndianess);
                    },
                    (bytes) =>
                    {
                        string strVal = TransferData.ByteArrayToString(bytes, false, DataRecordEndianess);

                        Task<byte[]> deserializeTask = Task.Run(async () => await CustomSerializer.DeserializeJson<byte[]>(strVal, true));
                        deserializeTask.Wait();

                        if (deserializeTask.Result != null)
                        {
                            // Stored bytes are copied element by element into the existing
                            // IMUDataRequestBitMaskByte array, so that array must be at least as
                            // long as the stored one; writing past its end throws
                            // IndexOutOfRangeException. Streams beyond the stored length keep
                            // their current bytes.
                            for (int iIMUDev = 0; iIMUDev < deserializeTask.Result.Length; iIMUDev++)
                                this.IMUDataRequestBitMaskByte[iIMUDev] = deserializeTask.Result[iIMUDev];
                        }
                    }
                )
            };
            return dataTable;
        }

        /// <summary>
        /// The property reads and writes the static BaseConstants.CommunicationIsBigEndian flag, so
        /// it is shared by all records. Setting it on one record changes the byte order that every
        /// other record converts with, and that any other code reading the flag sees.
        /// </summary>
        public Endianess DataRecordEndianess
        {
            get
            {
                if (BaseConstants.CommunicationIsBigEndian)
                    return Endianess.BigEndian;

                return Endianess.LittleEndian;
            }
            set
            {
                if (value == Endianess.BigEndian)
                {
                    BaseConstants.CommunicationIsBigEndian = true;
                    return;
                }
                BaseConstants.CommunicationIsBigEndian = false;
            }
        }

        #endregion Implements IBinaryConvertable
        #region Implements ISensorGetSetMethods: bool SetCompleteRawFrames(SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, MatrixDeviceSetInfo_SeatMat dSetInfo), ...

        /// <summary>
        /// The caller's dictionary itself is stored, not a copy, and no statistics are computed,
        /// unlike InitializeRawFrames. The previous dictionary is cleared before the reference is
        /// swapped, so any other holder of it sees it emptied. An invalid index returns false
        /// without touching state.
        /// </summary>
        public bool SetCompleteRawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, bool bSensorFound)
        {
            if (!this.IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                lock (this.m_Lock_FramesetsRaw)
                {
                    this.m_SensorValuesFramesetsRaw[sensorFramesetIndex].Clear();
                    this.m_SensorValuesFramesetsRaw[sensorFramesetIndex] = sensorValuesFramesetRaw;
                }
                return true;
            }
            catch (ArgumentException)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads a temporary binary file: an Int32 cell count, then records made of an Int64
        /// DateTime.ToBinary value followed by that many 4-byte floats. With 1024 cells, each
        /// record is 8 + 4096 = 4104 bytes. Each frame is added to the stream's raw set and gets a
        /// FrameStatistic. All work runs synchronously inside the lock. The method awaits only when
        /// logging a caught ArgumentException, such as a duplicate timestamp from Add, and then
        /// returns false with the set partly filled.
        /// </summary>
        public async Task<bool> InitializeRawFramesFromTmpFile(int sensorFramesetIndex, string tmpFilePath, bool bSensorFound)
        {
            if (!this.IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                lock (this.m_Lock_FramesetsRaw)
                {
                    this.m_SensorValuesFramesetsRaw[sensorFramesetIndex].Clear();
                    var sensorSetInfo = DeviceSetInfo.GetSensorDataByIndex(sensorFramesetIndex);

                        // File.Open with only a FileMode opens the file for read and write with no
                        // sharing, so the file must be writable and not open elsewhere while it is
                        // read. I/O errors such as a missing file are not ArgumentException and
                        // propagate to the caller.
                        using (BinaryReader reader = new BinaryReader(File.Open(tmpFilePath, FileMode.Open)))
                        {
                            int iFrameSize = reader.ReadInt32();

                            // The loop runs until the position reaches the stream length. If a
                            // file ends mid-record, ReadInt64 throws EndOfStreamException when
                            // fewer than 8 bytes remain, while a short frame is simply read with
                            // fewer bytes.
                            while (reader.BaseStream.Position != reader.BaseStream.Length)
                            {
                                DateTime timeStamp = DateTime.FromBinary(reader.ReadInt64());
                                float[] frame = new float[iFrameSize];
                                byte[] timeBytes = reader.ReadBytes(iFrameSize * 4);
                                // Buffer.BlockCopy copies the bytes in the machine's native
                                // layout, independent of DataRecordEndianess. If ReadBytes
                                // returned fewer than iFrameSize * 4 bytes at the end of the file,
                                // the remaining cells stay 0.
                                Buffer.BlockCopy(timeBytes, 0, frame, 0, timeBytes.Length);
                                this.m_SensorValuesFramesetsRaw[sensorFramesetIndex].Add(timeStamp, frame);

                                // The statistic uses the thresholds and surface area of this
                                // stream's sensor data in DeviceSetInfo, so sensor data must be
                                // set for the index before frames are loaded.
                                var statistic = new FrameStatistic(frame, sensorSetInfo.SensorThresholdParameters, sensorSetInfo.SensorSurfaceAreaInMM2, null);
                                this.AddStatisticForFrame(sensorFramesetIndex, statistic, timeStamp);
                            }

                            return true;
                        }
                }
            }
            catch (ArgumentException e)
            {
                await Logger.LogExceptionAsync(
                    "CopyIMURawFrames failed unexpected!",
                    e);
            }
            return false;
        }

        /// <summary>
        /// Moves frames from the caller's dictionary into the stream's raw set and builds a
        /// FrameStatistic for each one. After the call, the caller's dictionary keeps its keys but
        /// every value is null; the float arrays now belong to this record.
        /// </summary>
        public async Task<bool> InitializeRawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, bool bSensorFound)
        {
            if (!this.IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                lock (this.m_Lock_FramesetsRaw)
                {
                    this.m_SensorValuesFramesetsRaw[sensorFramesetIndex].Clear();
                    var sensorSetInfo = DeviceSetInfo.GetSensorDataByIndex(sensorFramesetIndex);
                    for(int iFrame = 0; iFrame < sensorValuesFramesetRaw.Count; iFrame++)
                    {
                        var newFrame = sensorValuesFramesetRaw.ElementAt(iFrame);
                        this.m_SensorValuesFramesetsRaw[sensorFramesetIndex].Add(newFrame.Key, newFrame.Value);

                        var statistic = new FrameStatistic(newFrame.Value, sensorSetInfo.SensorThresholdParameters, sensorSetInfo.SensorSurfaceAreaInMM2, null);
                        this.AddStatisticForFrame(sensorFramesetIndex, statistic, newFrame.Key);

                        // Replacing a value through the indexer while looping by index does not
                        // disturb the loop. ElementAt starts a new enumeration on each pass, and
                        // the key set does not change.
                        sensorValuesFramesetRaw[newFrame.Key] = null;
                    }
                }
                return true;
            }
            catch (ArgumentException e)
            {
                await Logger.LogExceptionAsync(
                    "CopyIMURawFrames failed unexpected!",
                    e);
            }
            return false;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, and reads it without taking the raw lock. An
        /// empty set, a missing set and an invalid index all give null.
        /// </summary>
        public SortedDictionary<DateTime, float[]> GetCompleteRawFrames(int sensorFramesetIndex)
        {
            try
            {
                if (this.IsValidSensorValueFrameset(sensorFramesetIndex))
                {
                    if (m_SensorValuesFramesetsRaw == null ||
                        m_SensorValuesFramesetsRaw.Length <= sensorFramesetIndex ||
                        m_SensorValuesFramesetsRaw[sensorFramesetIndex] == null ||
                        m_SensorValuesFramesetsRaw[sensorFramesetIndex].Count <= 0)
                    {
                        return null;
                    }
                    return m_SensorValuesFramesetsRaw[sensorFramesetIndex];
                }
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        #endregion Implements ISensorGetSetMethods: bool SetCompleteRawFrames(SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, MatrixDeviceSetInfo_SeatMat dSetInfo), ...

        #region Implements ISensorGetSetMethods: bool SetCompleteFrames(List<IDictionary<TimeSpan, float>> sensorValuesFramesets), ...

        /// <summary>
        /// Same contract as SetCompleteRawFrames, applied to the derived TimeSpan-keyed set: the
        /// caller's dictionary is stored as is after the previous one is cleared, under
        /// m_Lock_Framesets.
        /// </summary>
        public bool SetCompleteFrames(int sensorFramesetIndex, SortedDictionary<TimeSpan, float[]> sensorValuesFrameset)
        {
            if (!this.IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;
            try
            {
                if (this.IsValidSensorValueFrameset(sensorFramesetIndex))
                {
                    lock (this.m_Lock_Framesets)
                    {
                        this.m_SensorValuesFramesets[sensorFramesetIndex].Clear();
                        this.m_SensorValuesFramesets[sensorFramesetIndex] = sensorValuesFrameset;
                    }
                    return true;
                }
            }
            catch (ArgumentException)
            {
            }
            return false;
        }

        /// <summary>
        /// Like GetCompleteRawFrames, returns the live derived dictionary, or null when the index
        /// is invalid or the set is null or empty.
        /// </summary>
        public SortedDictionary<TimeSpan, float[]> GetCompleteFrames(int sensorFramesetIndex)
        {
            try
            {
                if (this.IsValidSensorValueFrameset(sensorFramesetIndex))
                {
                    if (m_SensorValuesFramesets == null ||
                        m_SensorValuesFramesets.Length <= sensorFramesetIndex ||
                        m_SensorValuesFramesets[sensorFramesetIndex] == null ||
                        m_SensorValuesFramesets[sensorFramesetIndex].Count <= 0)
                    {
                        return null;
                    }
                    return m_SensorValuesFramesets[sensorFramesetIndex];
                }
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the byte length of the earliest IMU sample in the stream; SortedDictionary keeps
        /// keys in ascending order, so element 0 is the earliest. An invalid index or an empty
        /// stream gives 0.
        /// </summary>
        public int GetIMURawDataByteLength(int imuFramesetIndex)
        {
            if (!this.IsValidIMUValueFrameset(imuFramesetIndex))
                return 0;

            if (this.m_IMUValuesFramesetsRaw[imuFramesetIndex].Count == 0)
                return 0;

            if (this.m_IMUValuesFramesetsRaw[imuFramesetIndex] == null)
                return 0;

            return this.m_IMUValuesFramesetsRaw[imuFramesetIndex].ElementAt(0).Value.GetIMURawDataByteLength();
        }

        /// <summary>
        /// Returns the data request of the stream's earliest IMU sample, which the
        /// IMUDataRequestBitMaskByte converter entry turns into one byte per stream. An invalid
        /// index or an empty stream yields IMUDataRequest(0).
        /// </summary>
        public IMUDataRequest GetIMUDataRequest(int imuFramesetIndex)
        {
            if (!this.IsValidIMUValueFrameset(imuFramesetIndex))
                return new IMUDataRequest(0);

            if (this.m_IMUValuesFramesetsRaw[imuFramesetIndex].Count == 0)
                return new IMUDataRequest(0);

            if (this.m_IMUValuesFramesetsRaw[imuFramesetIndex] == null)
                return new IMUDataRequest(0);

            return this.m_IMUValuesFramesetsRaw[imuFramesetIndex].ElementAt(0).Value.IsDataInitialized;
        }

        #endregion Implements ISensorGetSetMethods: bool SetCompleteFrames(List<IDictionary<TimeSpan, float>> sensorValuesFramesets), ...

        #region Implements SetCompleteIMURawFrames(SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw), ...

        /// <summary>
        /// Same reference-storing contract as SetCompleteRawFrames, applied to the raw IMU set: no
        /// copy is made, and the previous set is cleared, under m_Lock_FramesetsRaw.
        /// </summary>
        public bool SetCompleteIMURawFrames(int imuFramesetIndex, SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw, bool bSensorDataFound)
        {
            if (!this.IsValidIMUValueFrameset(imuFramesetIndex))
                return false;

            try
            {
                lock (this.m_Lock_FramesetsRaw)
                {
                    this.m_IMUValuesFramesetsRaw[imuFramesetIndex].Clear();
                    this.m_IMUValuesFramesetsRaw[imuFramesetIndex] = imuValuesFramesetRaw;
                }
                return true;
            }
            catch (ArgumentException)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads a temporary IMU file: one byte holding the data request, then records made of an
        /// Int64 DateTime.ToBinary value followed by the byte count that
        /// MatrixIMUData.GetIMURawDataByteLength returns for that request. The one request byte
        /// fixes the size of every record in the file. As with the sensor file, work runs
        /// synchronously under the raw lock, no statistics are computed, and only ArgumentException
        /// is caught and logged.
        /// </summary>
        public async Task<bool> InitializeIMURawFramesFromTmpFile(int sensorFramesetIndex, string tmpFilePath, bool bSensorFound)
        {
            if (!this.IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                lock (this.m_Lock_FramesetsRaw)
                {
                    this.m_IMUValuesFramesetsRaw[sensorFramesetIndex].Clear();

                    // The file is opened with read-write access and no sharing, as in
                    // InitializeRawFramesFromTmpFile.
                    using (BinaryReader reader = new BinaryReader(File.Open(tmpFilePath, FileMode.Open)))
                    {
                        IMUDataRequest iIMUDataRequest = new IMUDataRequest(reader.ReadByte());
                        int iFrameSize = MatrixIMUData.GetIMURawDataByteLength(iIMUDataRequest);

                        while (reader.BaseStream.Position != reader.BaseStream.Length)
                        {
                            DateTime timeStamp = DateTime.FromBinary(reader.ReadInt64());
                            MatrixIMUData iimuData = new MatrixIMUData(reader.ReadBytes(iFrameSize), iIMUDataRequest);

                            this.m_IMUValuesFramesetsRaw[sensorFramesetIndex].Add(timeStamp, iimuData);
                        }

                        return true;
                    }
                }
            }
            catch (ArgumentException e)
            {
                await Logger.LogExceptionAsync(
                    "CopyIMURawFrames failed unexpected!",
                    e);
            }
            return false;
        }

        /// <summary>
        /// Moves IMU samples from the caller's dictionary into the raw IMU set. The caller's
        /// dictionary is left with its keys and null values, and no statistics are built for IMU
        /// data.
        /// </summary>
        public async Task<bool> InitializeIMURawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw, bool bSensorFound)
        {
            if (!this.IsValidSensorValueFrameset(sensorFramesetIndex))
                return false;

            try
            {
                lock (this.m_Lock_FramesetsRaw)
                {
                    this.m_IMUValuesFramesetsRaw[sensorFramesetIndex].Clear();
                    for (int iFrame = 0; iFrame < imuValuesFramesetRaw.Count; iFrame++)
                    {
                        var newFrame = imuValuesFramesetRaw.ElementAt(iFrame);
                        this.m_IMUValuesFramesetsRaw[sensorFramesetIndex].Add(newFrame.Key, newFrame.Value);
                        imuValuesFramesetRaw[newFrame.Key] = null;
                    }
                }
                return true;
            }
            catch (ArgumentException e)
            {
                await Logger.LogExceptionAsync(
                    "CopyIMURawFrames failed unexpected!",
                    e);
            }
            return false;
        }

        /// <summary>
        /// Returns the live raw IMU dictionary, or null, read without locking, as
        /// GetCompleteRawFrames does for sensor frames.
        /// </summary>
        public SortedDictionary<DateTime, MatrixIMUData> GetCompleteIMURawFrames(int imuFramesetIndex)
        {
            try
            {
                if (this.IsValidIMUValueFrameset(imuFramesetIndex))
                {
                    if (this.m_IMUValuesFramesetsRaw == null ||
                        this.m_IMUValuesFramesetsRaw.Length <= imuFramesetIndex ||
                        this.m_IMUValuesFramesetsRaw[imuFramesetIndex] == null ||
                        this.m_IMUValuesFramesetsRaw[imuFramesetIndex].Count <= 0)
                    {
                        return null;
                    }
                    return this.m_IMUValuesFramesetsRaw[imuFramesetIndex];
                }
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        /// <summary>
        /// Stores the caller's derived IMU set by reference after clearing the old one, under
        /// m_Lock_Framesets.
        /// </summary>
        public bool SetCompleteIMUFrames(int imuFramesetIndex, SortedDictionary<TimeSpan, MatrixIMUData> imuValuesFrameset)
        {
            if (!this.IsValidIMUValueFrameset(imuFramesetIndex))
                return false;

            try
            {
                if (this.IsValidIMUValueFrameset(imuFramesetIndex))
                {
                    lock (this.m_Lock_Framesets)
                    {
                        this.m_IMUValuesFramesets[imuFramesetIndex].Clear();
                        this.m_IMUValuesFramesets[imuFramesetIndex] = imuValuesFrameset;
                    }
                    return true;
                }
            }
            catch (ArgumentException)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns the live derived IMU dictionary, or null for an invalid index, a null set or an
        /// empty set.
        /// </summary>
        public SortedDictionary<TimeSpan, MatrixIMUData> GetCompleteIMUFrames(int imuFramesetIndex)
        {
            try
            {
                if (this.IsValidIMUValueFrameset(imuFramesetIndex))
                {
                    if (this.m_IMUValuesFramesets == null ||
                        this.m_IMUValuesFramesets.Length <= imuFramesetIndex ||
                        this.m_IMUValuesFramesets[imuFramesetIndex] == null ||
                        this.m_IMUValuesFramesets[imuFramesetIndex].Count <= 0)
                    {
                        return null;
                    }
                    return this.m_IMUValuesFramesets[imuFramesetIndex];
                }
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        #endregion Implements SetCompleteIMURawFrames(SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw), ...

        #region Implements ISensorGetSetMethods: bool SetCompleteSensorProperties(Dictionary<ushort, byte[]> sensorProperties), Dictionary<ushort, byte[]> GetCompleteSensorProperties()

        /// <summary>
        /// Turns a property dictionary read from a sensor into MatrixSensorData for the stream and
        /// stores it, with the dictionary, in DeviceSetInfo. GetSensorParameters fills nSensorType,
        /// nSensorSubType, nSensorVariant, nMatrixSize and strSensorHWVersion through ref arguments
        /// that start as zero and empty. The result is stored only if it reports IsInitialized. The
        /// method still returns true whenever the index is valid and both DeviceSetInfo and the
        /// dictionary exist, so true does not mean anything was stored.
        /// </summary>
        public bool SetCompleteSensorProperties(int sensorFramesetIndex, Dictionary<ushort, byte[]> sensorProperties, bool bSensorFound)
        {
            try
            {
                if (this.IsValidSensorValueFrameset(sensorFramesetIndex) && DeviceSetInfo != null && sensorProperties != null)
                {
                    ushort nSensorType = 0, nSensorSubType = 0, nSensorVariant = 0, nMatrixSize = 0;
                    string strSensorHWVersion = "";
                    bool bMatrixParameters = MatrixDeviceSetInfo.MatrixSensorData.GetSensorParameters(sensorProperties, ref nSensorType, ref nSensorSubType, ref nSensorVariant, ref nMatrixSize, ref strSensorHWVersion);
                    MatrixDeviceSetInfo.MatrixSensorData matrixDataSet = null;
                    // A failed parse with an empty dictionary yields a default MatrixSensorData. A
                    // failed parse with entries still builds one from whatever the ref arguments
                    // hold, which is zero and empty unless GetSensorParameters set them.
                    if (!bMatrixParameters && sensorProperties.Count == 0)
                    {
                        // corrupt data
                        matrixDataSet = new MatrixDeviceSetInfo.MatrixSensorData();
                    }
                    else
                    {
                        matrixDataSet = new MatrixDeviceSetInfo.MatrixSensorData(nSensorType, nSensorSubType, nSensorVariant, nSensorSubType, nMatrixSize, strSensorHWVersion);
                    }

                    if (matrixDataSet != null && matrixDataSet.IsInitialized)
                    {
                        matrixDataSet.SensorProperties = sensorProperties;
                        ((DeviceSetInfo_SeatMat)base.DeviceSetInfo).SetSensorDataByIndex(null, sensorFramesetIndex, matrixDataSet);
                    }
                    return true;
                }
            }
            catch (ArgumentException)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns null for an invalid index or undefined sensor data, and an empty dictionary when
        /// the sensor data object itself is null. Otherwise it returns the live SensorProperties
        /// dictionary that SetCompleteSensorProperties stored.
        /// </summary>
        public Dictionary<ushort, byte[]> GetCompleteSensorProperties(int sensorFramesetIndex)
        {
            try
            {
                if (this.IsValidSensorValueFrameset(sensorFramesetIndex) &&
                    DeviceSetInfo != null && DeviceSetInfo.IsSensorDataDefined(sensorFramesetIndex))
                {
                    MatrixDeviceSetInfo.MatrixSensorData setInfo = ((DeviceSetInfo_SeatMat)base.DeviceSetInfo).GetSensorDataByIndex(sensorFramesetIndex);

                    if (setInfo == null)
                        return new Dictionary<ushort, byte[]>();

                    return setInfo.SensorProperties;
                }
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        #endregion Implements ISensorGetSetMethods: bool SetCompleteSensorProperties(Dictionary<ushort, byte[]> sensorProperties), Dictionary<ushort, byte[]> GetCompleteSensorProperties()

        #region Implements ISensorGetSetMethods: bool SetCompleteDeviceProperties(Dictionary<ushort, byte[]> deviceProperties), Dictionary<ushort, byte[]> GetCompleteDeviceProperties()

        /// <summary>
        /// Device properties attach to the stream's existing, initialized MatrixSensorData, so
        /// SetCompleteSensorProperties must run first. Otherwise the dictionary is dropped while
        /// the method still returns true.
        /// </summary>
        public bool SetCompleteDeviceProperties(int sensorFramesetIndex, Dictionary<ushort, byte[]> deviceProperties, bool bSensorFound)
        {
            try
            {
                if (this.IsValidSensorValueFrameset(sensorFramesetIndex) && DeviceSetInfo != null)
                {
                    if (((DeviceSetInfo_SeatMat)base.DeviceSetInfo).GetSensorDataByIndex(sensorFramesetIndex) != null &&
                        ((DeviceSetInfo_SeatMat)base.DeviceSetInfo).GetSensorDataByIndex(sensorFramesetIndex).IsInitialized)
                    {
                        ((DeviceSetInfo_SeatMat)base.DeviceSetInfo).GetSensorDataByIndex(sensorFramesetIndex).ClientProperties = deviceProperties;
                    }
                    return true;
                }
            }
            catch (ArgumentException)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns the live ClientProperties dictionary, or null when the index is invalid or the
        /// stream has no initialized sensor data.
        /// </summary>
        public Dictionary<ushort, byte[]> GetCompleteDeviceProperties(int sensorFramesetIndex)
        {
            try
            {
                if (this.IsValidSensorValueFrameset(sensorFramesetIndex) && DeviceSetInfo != null)
                {
                    MatrixDeviceSetInfo.MatrixSensorData setInfo = ((DeviceSetInfo_SeatMat)base.DeviceSetInfo).GetSensorDataByIndex(sensorFramesetIndex);
                    if (setInfo != null && setInfo.IsInitialized)
                    {
                        return setInfo.ClientProperties;
                    }
                }
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        #endregion Implements ISensorGetSetMethods: bool SetCompleteDeviceProperties(Dictionary<ushort, byte[]> deviceProperties), Dictionary<ushort, byte[]> GetCompleteDeviceProperties()

        #region Implements ICloneableAsync

        /// <summary>
        /// Makes a deep copy by round trip: the record is serialized to JSON and the text is
        /// deserialized into a new instance. The copy shares no objects with this record and holds
        /// only what that serialization writes.
        /// </summary>
        public async Task<SeatMatDataRecord> Clone()
        {
            SeatMatDataRecord record = await CustomSerializer.DeserializeJson<SeatMatDataRecord>(
                await CustomSerializer.SerializeJson(
                    this,
                    true
                ),
                true
            );

            return record;
        }
        #endregion Implements ICloneableAsync

        #region Base class implemnentation

        #region Implements: MatrixDeviceSetInfo_SeatMat DeviceSetInfo

        /// <summary>
        /// The getter casts to DeviceSetInfo_SeatMat, while the setter accepts any
        /// MatrixDeviceSetInfo. Assigning another subtype therefore makes later reads throw
        /// InvalidCastException; null passes through. The SeatMat-specific calls in this class rely
        /// on this cast.
        /// </summary>
        [DataMember(Name = "DeviceSetInfo")]
        public override MatrixDeviceSetInfo DeviceSetInfo
        {
            get { return (DeviceSetInfo_SeatMat)this.m_DeviceSetInfo; }
            set { this.m_DeviceSetInfo = value; }
        }

        #endregion Implements: MatrixDeviceSetInfo_SeatMat DeviceSetInfo

        #region New props for file format V3

        /// <summary>
        /// Get/set record frame data for sensor index 0
        /// </summary>
        protected SortedDictionary<TimeSpan, float[]> Sensor0Frames
        {
            // The getter reads slot 0 of the derived frames. On an uninitialized record, the
            // setter first calls Init(0), which also replaces statistics slot 0 with an empty
            // dictionary. It then stores the value in both m_Sensor0Frames and slot 0.
            get { return m_SensorValuesFramesets[0]; }
            set
            {
                m_Sensor0Frames = value;
                if (!this.IsSensor0DataInitialized)
                    Init(0);
                m_SensorValuesFramesets[0] = m_Sensor0Frames;
            }
        }

        /// <summary>
        /// Get/set measured sensor stream statistics for sensor index 0
        /// </summary>
        protected SortedDictionary<int, FrameStatistic> Sensor0FrameStatistics
        {
            // Reads statistics slot 0 directly.
            get => m_SensorStatisticsFramesets[0];

            // Same pattern as Sensor0Frames. On an uninitialized record, Init(0) runs first and
            // also empties frames slot 0 before the statistics are stored in both places.
            set
            {
                m_Sensor0FrameStatistics = value;
                if (!this.IsSensor0DataInitialized)
                    Init(0);
                m_SensorStatisticsFramesets[0] = m_Sensor0FrameStatistics;
            }
        }

        /// <summary>
        /// Looks up the TimeSpan key at the same frame index in both streams; sensor1TimeKey holds
        /// stream 0's key and sensor0TimeKey holds stream 1's. If stream 0's key is not earlier,
        /// the index is returned unchanged; otherwise the previous index is returned, clamped at 0.
        /// For example, index 5 with stream 0 at 0.50 s and stream 1 at 0.52 s returns 4.
        /// </summary>
        public int GetSyncedSensor1FrameIndexForSensor0Frame(int frameIndexLeft)
        {
            TimeSpan sensor0TimeKey = GetTimeKeyByFrameIndex(1, frameIndexLeft);
            TimeSpan sensor1TimeKey = GetTimeKeyByFrameIndex(0, frameIndexLeft);

            if (sensor1TimeKey >= sensor0TimeKey)
                return frameIndexLeft;

            return frameIndexLeft > 0 ? frameIndexLeft - 1 : 0;
        }

        #endregion New props for file format V3

        #region Private implementation

        /// <summary>
        /// Returns false when the flag array is missing or empty, which makes the Sensor0 setters
        /// run Init(0).
        /// </summary>
        private bool IsSensor0DataInitialized
        {
            get
            {
                if (this.m_bSensorDataInitialized == null || this.m_bSensorDataInitialized.Length < 1)
                    return false;

                return this.m_bSensorDataInitialized[0];
            }
        }
        #endregion Private implementation

        #region Remarks finalizing stuff

        /// <summary>
        /// Returns very short remarks info as string from the Remarks property
        /// </summary>
        public override string RemarksShortString
        {
            // With remark items present, returns the text of the first item whose text is not
            // empty, with line breaks removed, or an empty string if no item has text. Otherwise
            // it uses the plain m_Remarks text: up to 50 characters are returned as is, line
            // breaks included, while longer text loses its line breaks but is not shortened.
            get
            {
                if (this.RemarkList != null && this.RemarkList.Count > 0)
                {
                    for(int CntX = 0; CntX < this.RemarkList.Count; CntX++)
                    {
                        if(this.RemarkList[CntX].Text.Length > 0)
                        {
                            return this.RemarkList[CntX].Text.Replace(Environment.NewLine, "");
                        }
                    }
                    return "";
                }
                else if (this.Remarks != null)
                {
                    if (this.m_Remarks.Length <= 50)
                        return this.m_Remarks;
                    return this.m_Remarks.Replace(Environment.NewLine, "");
                }

                return "";
            }
        }

        /// <summary>
        /// Returns all remarks as string from the RemarkList property or from the Remarks property
        /// </summary>
        public override string Remarks
        {
            // Builds the display text from RemarkList. Undefined-type items with text come first,
            // newest first, numbered downward from their count, so three such items give #3, #2
            // and #1. Live and analyse markers follow. Diagnosis items are left out here and shown
            // by DiagnosisRemarks. Each entry reads "- label #n  ( time ):", then the text, then a
            // blank line. With no items, the plain m_Remarks text is returned.
            get
            {
                if (this.RemarkList != null && this.RemarkList.Count > 0)
                {
                    string remarks = "";

                    List<RemarkItem> liveMarkerItems = this.RemarkList.FindAll(it => it.MarkerType == MarkerType.LiveMarker).ToList().OrderByDescending(x => x.CreationDateTime).ToList();
                    int liveMarkerCnt = liveMarkerItems.Count;

                    List<RemarkItem> analyseMarkerItems = this.RemarkList.FindAll(it => it.MarkerType == MarkerType.AnalyseMarker).ToList().OrderByDescending(x => x.CreationDateTime).ToList();
                    int analyseMarkerCnt = analyseMarkerItems.Count;

                    List<RemarkItem> referenceMarkerItems = this.RemarkList.FindAll(it => it.MarkerType == MarkerType.Reference).ToList().OrderByDescending(x => x.CreationDateTime).ToList();
                    int referenceMarkerCnt = referenceMarkerItems.Count;

                    List<RemarkItem> remarkItems = this.RemarkList.FindAll(it => it.MarkerType == MarkerType.Undefined && it.Text != null && it.Text != "").ToList().OrderByDescending(x => x.CreationDateTime).ToList();
                    int remarkItemsCnt = remarkItems.Count;

                    //analyse remarks
                    foreach (RemarkItem ri in remarkItems)
                    {
                        string createDateTime = ri.CreationDateTimeString;
                        string remarkString = String.Format("- {0} #{1}  ( {2} ):" + Environment.NewLine + "{3}" + Environment.NewLine + Environment.NewLine, Properties.SeatMatMeasurementPage.RemarkString, remarkItemsCnt.ToString(), createDateTime, ri.Text);
                        remarks += remarkString;
                        remarkItemsCnt--;
                    }
                    // put all remarks together, ordered by creation time.
                    foreach (RemarkItem ri in liveMarkerItems.Concat(analyseMarkerItems).OrderByDescending(x => x.CreationDateTime).ToList())
                    {
                        // The merged list is sorted again, so the two marker types interleave by
                        // creation time while each keeps its own countdown. With two analyse
                        // markers and one live marker, the newest analyse marker is #2 wherever it
                        // falls in the list.
                        if (ri.MarkerType == MarkerType.AnalyseMarker)
                        {
                            string remarkString = String.Format("- {0} #{1}  ( {2} ):" + Environment.NewLine + "{3}" + Environment.NewLine + Environment.NewLine, Properties.SeatMatMeasurementPage.AnalyseMarkerString, analyseMarkerCnt.ToString(), ri.CreationDateTimeString, ri.Text);
                            remarks += remarkString;
                            analyseMarkerCnt--;
                        }
                        else if (ri.MarkerType == MarkerType.LiveMarker)
                        {
                            string remarkString = String.Format("- {0} #{1}  ( {2} ):" + Environment.NewLine + "{3}" + Environment.NewLine + Environment.NewLine, Properties.SeatMatMeasurementPage.LiveMarkerString, liveMarkerCnt.ToString(), ri.CreationDateTimeString, ri.Text);
                            remarks += remarkString;
                            liveMarkerCnt--;
                        }
                        else if (ri.MarkerType == MarkerType.Reference)
                        {
                            string index = "0";
                            //special reference marker for the plantapress graph window.
                            string remarkString = String.Format("- {0} #{1}  ( {2} ):" + Environment.NewLine + "{3}" + Environment.NewLine + Environment.NewLine, Properties.PlantaPressMeasurementPage.ReferenceMarkerString, index, ri.CreationDateTimeString, ri.Text);
                            remarks += remarkString;
                        }
                    }
                    return remarks;
                }
                else
                {
                    return this.m_Remarks;
                }
            }
            // Sets only the plain text; while RemarkList has items, the getter ignores it.
            set
            {
                this.m_Remarks = value;
            }
        }

        /// <summary>
        /// Returns diagnosis remarks as string from the RemarkList property
        /// </summary>
        public string DiagnosisRemarks
        {
            // Lists diagnosis items with text, newest first, numbered downward as in Remarks. With
            // no remark items at all, it returns the plain m_Remarks text; with items but no
            // diagnosis entries, it returns an empty string.
            get
            {
                if (this.RemarkList != null && this.RemarkList.Count > 0)
                {
                    string remarks = "";


                    List<RemarkItem> remarkItems = this.RemarkList.FindAll(it => it.MarkerType == MarkerType.Diagnosis && it.Text != null && it.Text != "").ToList().OrderByDescending(x => x.CreationDateTime).ToList();
                    int remarkItemsCnt = remarkItems.Count;

                    foreach (RemarkItem ri in remarkItems)
                    {
                        string createDateTime = ri.CreationDateTimeString;
                        string remarkString = String.Format("- {0} #{1}  ( {2} ):" + Environment.NewLine + "{3}" + Environment.NewLine + Environment.NewLine, Properties.SeatMatMeasurementPage.DiagnosisRemarkString, remarkItemsCnt.ToString(), createDateTime, ri.Text);
                        remarks += remarkString;
                        remarkItemsCnt--;
                    }
                    return remarks;
                }
                else
                {
                    return this.m_Remarks;
                }
            }
        }

        #endregion Remarks finalizing stuff

        /// <summary>
        /// Constructor of SeatMatDataRecord class
        /// </summary>
        public SeatMatDataRecord() : base(1)
        {
            // The version comes from the application settings, so a new record carries the
            // configured record version.
            this.m_Version = Properties.Settings.Default.RecordVersion;
            this.m_VisuPressSensorType = VisuPressSensorType.Type_Welvivia_Seatmat;
            this.AccountNumber = "";

            // DeviceSetInfo is created here, before the threshold array and the Init loop below
            // read it.
            this.m_DeviceSetInfo = new DeviceSetInfo_SeatMat();

            // SensorThresholdParameters initialization
            this.m_SensorThresholdParameters = new SensorThresholdParameters[this.StreamCount];

            // Ensures a list exists, so the seeding step has a list to add to.
            if (m_RemarkList == null)
            {
                m_RemarkList = new List<RemarkItem>();
            }
            // A new record is seeded with one remark item whose text is the current Remarks value;
            // with the list still empty, Remarks returns m_Remarks at this point.
            if (this.RemarkList != null && this.RemarkList.Count == 0)
            {
                this.RemarkList.Add(new RemarkItem(Properties.SeatMatMeasurementPage.NewRemarkLabel, this.Remarks));
            }

            // Init data set for 1 sensor as default
            for (int iCLientIdx = 0; iCLientIdx < this.StreamCount; iCLientIdx++)
            {
                // Init creates empty derived sets for each stream. The stream's thresholds are
                // then taken from its sensor data when DeviceSetInfo has data for that index.
                Init(iCLientIdx);

                if (this.DeviceSetInfo.GetSensorDataByIndex(iCLientIdx) != null)
                {
                    this.SensorThresholdParameters[iCLientIdx] = this.DeviceSetInfo.GetSensorDataByIndex(iCLientIdx).SensorThresholdParameters;
                }
            }
        }

        /// <summary>
        /// Constructor of SeatMatDataRecord class
        /// </summary>
        public SeatMatDataRecord(
            uint streamCount,
            Guid guid,
            string accountNumber,
            float minNmScale,
            float maxNmScale,
            DeviceSetInfo_SeatMat deviceSetInfo,
            string remarks = ""
            ) : base(streamCount, guid, minNmScale, maxNmScale, deviceSetInfo, remarks)
        {
            // Unlike the parameterless constructor, this one receives DeviceSetInfo through the
            // base constructor and copies no thresholds from the sensor data.
            this.m_Version = Properties.Settings.Default.RecordVersion;
            this.m_VisuPressSensorType = VisuPressSensorType.Type_Welvivia_Seatmat;
            this.AccountNumber = accountNumber;

            if (m_RemarkList == null)
            {
                m_RemarkList = new List<RemarkItem>();
            }
            if (this.RemarkList != null && this.RemarkList.Count == 0)
            {
                this.RemarkList.Add(new RemarkItem(Properties.SeatMatMeasurementPage.NewRemarkLabel, this.Remarks));
            }

            // Init data set for 1 sensor as default
            for (int iCLientIdx = 0; iCLientIdx < streamCount; iCLientIdx++)
            {
                // Init runs for indices up to the streamCount argument, while the arrays it
                // allocates are sized by the StreamCount property.
                Init(iCLientIdx);
            }
        }

        /// <summary>
        /// Allocates the three per-stream arrays on first use, sized by StreamCount. It then
        /// replaces this stream's frame and statistics dictionaries with new empty ones and marks
        /// the stream initialized. Calling it on a stream that holds data discards its derived
        /// frames and statistics. An index at or beyond the array length throws
        /// IndexOutOfRangeException, and the arrays are not resized if StreamCount later grows.
        /// </summary>
        protected void Init(int clientIdx)
        {
            if (this.m_bSensorDataInitialized == null)
            {
                this.m_bSensorDataInitialized = new bool[this.StreamCount];
            }
            if (this.m_SensorValuesFramesets == null)
            {
                this.m_SensorValuesFramesets = new SortedDictionary<TimeSpan, float[]>[this.StreamCount];
            }
            if (this.m_SensorStatisticsFramesets == null)
            {
                this.m_SensorStatisticsFramesets = new SortedDictionary<int, FrameStatistic>[this.StreamCount];
            }

            m_SensorValuesFramesets[clientIdx] = new SortedDictionary<TimeSpan, float[]>();
            this.m_SensorStatisticsFramesets[clientIdx] = new SortedDictionary<int, FrameStatistic>();

            this.m_bSensorDataInitialized[clientIdx] = true;
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Copies stream 0's current frames and statistics into the contract fields so the
            // serializer writes the live data. The version line below also changes this live
            // record, not just the written copy.
            m_Sensor0Frames = Sensor0Frames;
            m_Sensor0FrameStatistics = Sensor0FrameStatistics;

            // Update record version
            m_Version = Properties.Settings.Default.RecordVersion;
        }

        /// <summary>
        /// The serializer creates the record without running the field initialisers, so the locks
        /// are created here before the members are read.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext sc)
        {
            m_Lock_FramesetsRaw = new object();
            m_Lock_Framesets = new object();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc)
        {
            // A stream count of 0 is raised to 1 so that at least stream 0 is initialized.
            if (m_StreamCount == 0)
            {
                m_StreamCount = 1;
            }
            // Init replaces every stream's derived frames and statistics with empty dictionaries
            // after the members are read. Derived frames are therefore empty after deserialization
            // until something such as CalculateComplementedRecordFramesets rebuilds them.
            for (int i = 0; i < m_StreamCount; i++)
            {
                Init(i);
            }
        }

        /// <summary>
        /// Rebuilds the derived frame sets from raw data on one shared timeline, under the raw
        /// lock. Timestamps from all streams are merged, and each stream gets an entry for every
        /// merged time, repeating its previous frame where it has none of its own. Example: stream
        /// 0 at t0 and t2 and stream 1 at t1 and t2 give both streams the keys 0, t1−t0 and t2−t0;
        /// stream 0 repeats its t0 frame at t1, and stream 1 uses its own first frame at t0.
        /// Returns true when the sensor sets were replaced; exceptions are logged and give false.
        /// </summary>
        public override bool CalculateComplementedRecordFramesets()
        {
            bool bRes = false;
            lock (this.m_Lock_FramesetsRaw)
            {
                try
                {
                    // The stream count comes from the derived array, so Init must have run.
                    int iStreamCount = this.m_SensorValuesFramesets.Length;

                    // With no raw sets at all, empty ones are created per stream and
                    // RebuildRawFramesetData is asked to refill each. The first failure returns
                    // false at once, leaving the new raw array in place.
                    if (m_SensorValuesFramesetsRaw == null || m_SensorValuesFramesetsRaw.Length == 0)
                    {
                        this.m_SensorValuesFramesetsRaw = new SortedDictionary<DateTime, float[]>[iStreamCount];
                        for (int i = 0; i < iStreamCount; i++)
                        {
                            this.m_SensorValuesFramesetsRaw[i] = new SortedDictionary<DateTime, float[]>();
                            bRes = this.RebuildRawFramesetData(i);
                            if (!bRes)
                                return false;
                        }
                    }

                    bRes = false;
                    SortedDictionary<TimeSpan, float[]>[] sensorValuesFramesets = new SortedDictionary<TimeSpan, float[]>[iStreamCount];
                    SortedDictionary<int, FrameStatistic>[] sensorStatisticsFramesets = new SortedDictionary<int, FrameStatistic>[iStreamCount];
                    SortedDictionary<TimeSpan, MatrixIMUData>[] imuValuesFramesets = new SortedDictionary<TimeSpan, MatrixIMUData>[iStreamCount];
                    
                    // Both bounds start at the opposite extremes, so any real timestamp replaces
                    // them.
                    DateTime minDateTimeValue = DateTime.MaxValue;
                    DateTime maxDateTimeValue = DateTime.MinValue;

                    // set timestamp of record: find min & max frame timestamp of all sensors               
                    for (int iSensorIndex = 0; iSensorIndex < iStreamCount; iSensorIndex++)
                    {
                        if (m_SensorValuesFramesetsRaw != null &&
                            m_SensorValuesFramesetsRaw.Length == iStreamCount &&
                            m_SensorValuesFramesetsRaw[iSensorIndex] != null &&
                            m_SensorValuesFramesetsRaw[iSensorIndex].Count > 0)
                        {
                            // First and Last give the earliest and latest key because the
                            // dictionary is sorted.
                            if (m_SensorValuesFramesetsRaw[iSensorIndex].First().Key <= minDateTimeValue)
                            {
                                minDateTimeValue = m_SensorValuesFramesetsRaw[iSensorIndex].ElementAt(0).Key;
                            }

                            if (m_SensorValuesFramesetsRaw[iSensorIndex].Last().Key >= maxDateTimeValue)
                            {
                                maxDateTimeValue = m_SensorValuesFramesetsRaw[iSensorIndex].Last().Key;
                            }
                        }

                        sensorValuesFramesets[iSensorIndex] = new SortedDictionary<TimeSpan, float[]>();
                        imuValuesFramesets[iSensorIndex] = new SortedDictionary<TimeSpan, MatrixIMUData>();
                        sensorStatisticsFramesets[iSensorIndex] = new SortedDictionary<int, FrameStatistic>();
                    }

                    // There are no sensor data 
                    if (minDateTimeValue == DateTime.MaxValue && maxDateTimeValue == DateTime.MinValue)
                        minDateTimeValue = maxDateTimeValue;

                    // With no frames in any stream, both bounds are still untouched here. The
                    // start becomes DateTime.MinValue, so record start and end both end up as
                    // DateTime.MinValue.
                    if (minDateTimeValue == DateTime.MaxValue && maxDateTimeValue == DateTime.MinValue)
                        minDateTimeValue = maxDateTimeValue;

                    // WORKAROUND FOR T166964 (DO NOT REMOVE THIS SECTION!)
                    // adust record length by the min and max frame timestamps
                    m_RecordStart = minDateTimeValue;
                    m_RecordEnd = maxDateTimeValue;

                    //create one dateTimeKey list for all sensors
                    List<DateTime> allDateTimeKeys = new List<DateTime>();

                    // Union drops duplicates, and DateTime equality compares ticks only. The same
                    // instant in two streams therefore becomes one key, even when the two values
                    // differ in Kind.
                    foreach (SortedDictionary<DateTime, float[]> iEntry in m_SensorValuesFramesetsRaw)
                    {
                        var sensorDateTimes = iEntry.Keys.ToList();
                        allDateTimeKeys = allDateTimeKeys.Union(sensorDateTimes).ToList();
                    }

                    //the vlues are sorted, TimeSpans are almost the same on both sensors.
                    allDateTimeKeys.Sort();

                    for (int iSensorIndex = 0; iSensorIndex < iStreamCount; iSensorIndex++)
                    {
                        float[] lastSensorValArr = null;
                        MatrixIMUData lastIMUValues = null;

                        // Sets the fallback frame for a stream with no raw frames, a zero-filled
                        // array. It is sized by the sensor's matrix size when its data is
                        // initialized, and otherwise by the cell count of the default variant
                        // looked up with -1 values and "Unknown".
                        if (this.DeviceSetInfo.GetSensorDataByIndex(iSensorIndex).IsInitialized)
                        {
                            lastSensorValArr = new float[this.DeviceSetInfo.GetSensorDataByIndex(iSensorIndex).MatrixSize];
                        }
                        else
                        {
                            lastSensorValArr = new float[((DeviceSetInfo_SeatMat)this.DeviceSetInfo).GetSensorDeviceParameterVariant(-1, -1, -1, "Unknown").Sensor.RenderParameter.SensorCellCount];
                        }

                        // to get an matrix Size for a previous unset data
                        if (m_SensorValuesFramesetsRaw[iSensorIndex].Count > 0)
                        {
                            // A stream with frames starts from its first frame, so merged times
                            // before its first own timestamp repeat that first frame rather than a
                            // zero frame.
                            lastSensorValArr = m_SensorValuesFramesetsRaw[iSensorIndex].First().Value;
                        }

                        // to get an IMUsize for a previous unset data
                        if (m_IMUValuesFramesetsRaw[iSensorIndex].Count > 0)
                        {
                            // IMU data also starts from the first sample, and a stream without IMU
                            // samples gets null entries. The raw IMU slot must exist for this
                            // index.
                            lastIMUValues = m_IMUValuesFramesetsRaw[iSensorIndex].First().Value;
                        }


                        for (int iIdx = 0; iIdx < allDateTimeKeys.Count; iIdx++)
                        {
                            DateTime date = allDateTimeKeys[iIdx];

                            //assign last valid matrix data if no value exists at this time 
                            float[] frameData;
                            // Repeated entries reuse the same float array instance, so several
                            // TimeSpan keys can share one frame object, and a change to it shows
                            // under all of them.
                            if (!m_SensorValuesFramesetsRaw[iSensorIndex].TryGetValue(date, out frameData))
                            {
                                frameData = lastSensorValArr;
                            }

                            //same for the IMU data values
                            MatrixIMUData imuValueFrame = new MatrixIMUData();
                            if (!m_IMUValuesFramesetsRaw[iSensorIndex].TryGetValue(date, out imuValueFrame))
                            {
                                imuValueFrame = lastIMUValues;
                            }

                            // Keys are offsets from m_RecordStart, the earliest frame time, so the
                            // earliest frame maps to TimeSpan.Zero.
                            TimeSpan ts = date - m_RecordStart;

                            sensorValuesFramesets[iSensorIndex].Add(ts, frameData);
                            lastSensorValArr = frameData;

                            imuValuesFramesets[iSensorIndex].Add(ts, imuValueFrame);
                            lastIMUValues = imuValueFrame;
                        }
                    }

                    // The result flag tracks only the sensor sets. The IMU sets are swapped in
                    // when their length matches, without affecting the return value.
                    if (sensorValuesFramesets != null && sensorValuesFramesets.Length == m_SensorValuesFramesetsRaw.Length)
                    {
                        this.m_SensorValuesFramesets = sensorValuesFramesets;
                        bRes = true;
                    }

                    if (imuValuesFramesets != null && imuValuesFramesets.Length == m_IMUValuesFramesetsRaw.Length)
                    {
                        this.m_IMUValuesFramesets = imuValuesFramesets;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException("CalculateComplementedRecordFramesets() failed!", e);
                }
            }

            return bRes;
        }

        internal override SaveRecordDataAsyncDelegate<MatrixSensorDataRecordBase> SaveRecordAsyncHandler
        {
            get
            {
                // A new delegate is returned on each read. It checks UseDataBaseServer when it
                // runs, so the choice between web API and file follows the current setting.
                // Application.Current must be a VisuPressApp, or the cast throws.
                return async (rec, path, overwrite) =>
                {
                    if (((VisuPressApp)Application.Current).UseDataBaseServer)
                        return await SaveRecordDataToWebAPIAsync<SeatMatDataRecord>((SeatMatDataRecord)rec, path, overwrite);
                    return await MatrixSensorDataRecordBase.SaveRecordDataAsync<MatrixSensorDataRecordBase>(rec, path, overwrite);
                };
            }
        }

        internal override LoadRecordDataAsyncDelegate<MatrixSensorDataRecordBase> LoadRecordAsyncHandler
        {
            get
            {
                // Loading uses the same run-time choice, and both branches load a
                // SeatMatDataRecord.
                return async (path) =>
                {
                    if (((VisuPressApp)Application.Current).UseDataBaseServer)
                        return await LoadRecordDataFromWebAPIAsync<SeatMatDataRecord>(path);
                    return await MatrixSensorDataRecordBase.LoadRecordDataAsync<SeatMatDataRecord>(path);
                };
            }
        }

        /// <summary>
        /// Import all SeatMatDataRecord record files from a folder which are stored in any format (usually used in LoadRecordFromFolder in BaseFileViewUserControl).
        /// It is an extended version of the : base.LoadRecordDataAsync(string filePath, ...)
        /// </summary>
        /// <param name="filePath">Path to a specific json or binary file</param>
        public static async Task<SeatMatDataRecord> ImportRecordDataFromFolderForWebAPIAsync(string filePath)
        {
            // Loads a record file from disk, upgrades it and writes it back when anything changed.
            // JSON files are read and, when the binary setting is on, their derived frames are
            // checked and the record is saved as binary. Binary files are loaded directly.
            // Afterwards version numbers are raised, a missing original timestamp and description
            // are filled, child links are checked, and thresholds are pushed into DeviceSetInfo.
            // Any exception is logged and yields null.
            try
            {
                SeatMatDataRecord resultRecord = new SeatMatDataRecord();

                // A null path, or a file that does not exist, returns null without logging.
                if (filePath == null)
                    return null;

                if (!File.Exists(filePath))
                    return null;

                Benchmark benchmark;

                if (await MatrixSensorDataRecordBase.IsFileStoredAsJsonAsync(filePath))
                {
                    benchmark = new Benchmark("LoadJsonRecordData");
                    resultRecord = await CustomSerializer.LoadFromFile<SeatMatDataRecord>(filePath, false, false, true);
                    benchmark.Stop();

                    if (resultRecord == null)
                        return null;

                    // Complement resultRecord.SensorValuesFramesets and imuValuesFramesets for records serialized as JSON only
                    // All record files serialized as JSON will always converted to binary after reading
                    if (MeasuringComponents.Properties.Settings.Default.SerializeRecordsAsBinary)
                    {
                        bool bRebuildSensorFrameData = false;

                        // The derived sets need rebuilding when neighbouring streams differ in
                        // frame count, or when any stream's derived or raw set is null or empty;
                        // the first such case stops the scan. For example, derived counts of 120
                        // and 118 for two streams trigger a rebuild.
                        for (int iStreamIdx = 0; iStreamIdx < resultRecord.SensorValuesFramesets.Length; iStreamIdx++)
                        {
                            if (iStreamIdx + 1 < resultRecord.SensorValuesFramesets.Length)
                            {
                                if (resultRecord.SensorValuesFramesets[iStreamIdx] == null ||
                                    resultRecord.SensorValuesFramesets[iStreamIdx + 1] == null ||
                                    resultRecord.SensorValuesFramesets[iStreamIdx].Count != resultRecord.SensorValuesFramesets[iStreamIdx + 1].Count)
                                {
                                    bRebuildSensorFrameData = true;
                                    break;
                                }
                            }
                            if (resultRecord.SensorValuesFramesets[iStreamIdx] == null ||
                                resultRecord.SensorValuesFramesetsRaw[iStreamIdx] == null)
                            {
                                bRebuildSensorFrameData = true;
                                break;
                            }

                            if (resultRecord.SensorValuesFramesets[iStreamIdx].Count == 0 ||
                                resultRecord.SensorValuesFramesetsRaw[iStreamIdx].Count == 0)
                            {
                                bRebuildSensorFrameData = true;
                                break;
                            }
                        }

                        if (bRebuildSensorFrameData)
                        {
                            benchmark = new Benchmark("HarmonizeRecordDataBeforeSaveAsBinary");
                            bool bRes = resultRecord.CalculateComplementedRecordFramesets();
                            benchmark.Stop();
                            if (!bRes)
                            {
                                await Logger.LogErrorAsync("Harmonisierung der Messdatenaufnahme im JSON Format vor der Umwandlung in BINARY Format ist fehlgeschlagen!");
                            }
                        }

                        benchmark = new Benchmark("SaveBinRecordData");
                        // The binary file is written to the same path the JSON came from. A failed
                        // rebuild only logs an error, and the save still runs.
                        await SensorDataRecordConverter.SaveRecordToBinaryFile(resultRecord, filePath, BaseConstants.CompressBinaryRecords);
                        benchmark.Stop();
                    }
                }
                else // binary format
                {
                    benchmark = new Benchmark("LoadBinRecordData");
                    resultRecord = await SensorDataRecordConverter.LoadRecordFromBinaryFile<SeatMatDataRecord>(filePath);
                    benchmark.Stop();
                }

                // Check version and maybe convert older seat mat data record
                if (resultRecord != null)
                {
                    bool bOverwriteFile = false;

                    // PLEASE KEEP THIS CODE! WE NEED IT TO CONVERT OLD RECORD FILES !!!
                    if (resultRecord.Version == 2d)
                    {
                        // Version 2 times are relabelled as UTC without shifting. new
                        // DateTime(ticks, Utc) keeps the clock value, so a local 10:00 becomes
                        // 10:00 UTC.
                        resultRecord.m_RecordStart = (new DateTime(resultRecord.m_RecordStart.Ticks, DateTimeKind.Utc));
                        resultRecord.m_RecordEnd = (new DateTime(resultRecord.m_RecordEnd.Ticks, DateTimeKind.Utc));

                        // Update RecordDescription
                        resultRecord.RecordDescription = resultRecord.GetRecordInfoString();

                        // The raw keys are rewritten under the loaded record's raw lock.
                        lock (resultRecord.m_Lock_FramesetsRaw)
                        {
                            // Update SensorValuesFramesetsRaw time keys
                            if (resultRecord.m_SensorValuesFramesetsRaw != null)
                            {
                                for (int i = 0; i < resultRecord.m_SensorValuesFramesetsRaw.Length; i++)
                                {
                                    if (resultRecord.m_SensorValuesFramesetsRaw[i] != null)
                                    {
                                        // Each stream's keys are copied with Utc Kind into a new
                                        // set. The first key whose AsExactUtcTimestampString
                                        // already equals that of its relabelled copy stops the
                                        // copy and leaves the stream's set unchanged; only a full
                                        // pass replaces the set.
                                        bool bReset = true;
                                        SortedDictionary<DateTime, float[]> newValuesFramesetRaw = new SortedDictionary<DateTime, float[]>();

                                        for (int iValRaw = 0; iValRaw < resultRecord.m_SensorValuesFramesetsRaw[i].Keys.Count; iValRaw++)
                                        {
                                            var item = resultRecord.m_SensorValuesFramesetsRaw[i].ElementAt(iValRaw);
                                            DateTime newKey = new DateTime(item.Key.Ticks, DateTimeKind.Utc);

                                            if (item.Key.AsExactUtcTimestampString().Equals(newKey.AsExactUtcTimestampString()))
                                            {
                                                bReset = false;
                                                break;
                                            }

                                            newValuesFramesetRaw.Add(newKey, item.Value);
                                        }

                                        if (bReset)
                                        {
                                            resultRecord.m_SensorValuesFramesetsRaw[i] = newValuesFramesetRaw;
                                        }
                                    }
                                }
                            }

                            // Update SensorStatisticsFramesetsRaw time keys
                            if (resultRecord.m_SensorStatisticsFramesetsRaw != null)
                            {
                                for (int i = 0; i < resultRecord.m_SensorStatisticsFramesetsRaw.Length; i++)
                                {
                                    if (resultRecord.m_SensorStatisticsFramesetsRaw[i] != null)
                                    {
                                        // The raw statistics sets follow the same rule.
                                        bool bReset = true;
                                        SortedDictionary<DateTime, FrameStatistic> newStatisticsFramesetRaw = new SortedDictionary<DateTime, FrameStatistic>();

                                        for (int iValRaw = 0; iValRaw < resultRecord.m_SensorStatisticsFramesetsRaw[i].Keys.Count; iValRaw++)
                                        {
                                            var item = resultRecord.m_SensorStatisticsFramesetsRaw[i].ElementAt(iValRaw);
                                            DateTime newKey = new DateTime(item.Key.Ticks, DateTimeKind.Utc);

                                            if (item.Key.AsExactUtcTimestampString().Equals(newKey.AsExactUtcTimestampString()))
                                            {
                                                bReset = false;
                                                break;
                                            }

                                            newStatisticsFramesetRaw.Add(newKey, item.Value);
                                        }

                                        if (bReset)
                                        {
                                            resultRecord.m_SensorStatisticsFramesetsRaw[i] = newStatisticsFramesetRaw;
                                        }
                                    }
                                }
                            }
                        }

                        // Update RemarkList time keys
                        if (resultRecord.RemarkList != null)
                        {
                            for (int iIdx = 0; iIdx < resultRecord.RemarkList.Count; iIdx++)
                            {
                                // Version 2 remark items are rebuilt from Label, Text, IsMarker,
                                // SymbolText and the two times relabelled as UTC. Any other member
                                // keeps what the RemarkItem constructor sets.
                                if (resultRecord.RemarkList[iIdx] != null && resultRecord.RemarkList[iIdx].Version == 2d)
                                {
                                    RemarkItem newItem = new RemarkItem(resultRecord.RemarkList[iIdx].Label, resultRecord.RemarkList[iIdx].Text);
                                    newItem.IsMarker = resultRecord.RemarkList[iIdx].IsMarker;
                                    newItem.SymbolText = resultRecord.RemarkList[iIdx].SymbolText;
                                    newItem.CreationDateTime = new DateTime(resultRecord.RemarkList[iIdx].CreationDateTime.Ticks, DateTimeKind.Utc);
                                    newItem.LastChangedDateTime = new DateTime(resultRecord.RemarkList[iIdx].LastChangedDateTime.Ticks, DateTimeKind.Utc);

                                    resultRecord.RemarkList[iIdx] = newItem;
                                }
                            }
                        }

                        // Because the 3 step below is an else-if, a version 2 record stops at 3 in
                        // this pass. A version 3 record passes both the 3 and 4 steps and ends at
                        // 4.1, and a version 4 record goes to 4.1. Each step marks the file for
                        // overwriting.
                        resultRecord.ResetVersion(3d);
                        bOverwriteFile = true;
                    }
                    else if (resultRecord.Version == 3d)
                    {
                        resultRecord.ResetVersion(4d);
                        bOverwriteFile = true;
                    }
                    if (resultRecord.Version == 4d)
                    {
                        resultRecord.ResetVersion(4.1);
                        bOverwriteFile = true;
                    }

                    // A missing original timestamp takes TimeStamp, and a missing or empty
                    // description is generated by GetRecordInfoString. Both mark the file for
                    // overwriting.
                    if (!resultRecord.OriginalTimeStamp.HasValue)
                    {
                        resultRecord.OriginalTimeStamp = resultRecord.TimeStamp;
                        bOverwriteFile = true;
                    }

                    if (resultRecord.RecordDescription == null || resultRecord.RecordDescription == "")
                    {
                        resultRecord.RecordDescription = resultRecord.GetRecordInfoString();
                        bOverwriteFile = true;
                    }

#region Convert seatmt record files to latest version? Please keep!

                    if (resultRecord.IsChildRecord)
                    {
                        // A child record's parent is looked for as a file named
                        // ParentRecordFileName in the folder above, or as a folder with that name
                        // beside the record. If neither exists, the record becomes a root record.
                        string recordFileDirectory = Path.GetDirectoryName(filePath);
                        string parentRecordFilePath = Path.Combine(Directory.GetParent(recordFileDirectory).FullName, resultRecord.ParentRecordFileName);
                        string parentRecordFilePath2 = Path.Combine(recordFileDirectory, resultRecord.ParentRecordFileName);

                        if (!File.Exists(parentRecordFilePath) && !Directory.Exists(parentRecordFilePath2))
                        {
                            //old file format lsntsf migrated to plance32: some errors occoured on migration into new database format
                            resultRecord.IsChildRecord = false;
                            bOverwriteFile = true;
                        }
                    }

#endregion

                    // Path, clean state and initialized flag are set before the optional re-save.
                    resultRecord.LastSavedAsPath = filePath;
                    resultRecord.IsDirty = false;
                    resultRecord.IsInitialized = true;

                    // The re-save goes straight to the file-based SaveRecordDataAsync, not through
                    // the handler, so import writes to disk even when the database server is in
                    // use. A child record is written into the folder above its own, with the same
                    // file name.
                    if (bOverwriteFile)
                    {
                        // all times file is overwritten ...
                        var directory = Path.GetDirectoryName(resultRecord.LastSavedAsPath);

                        // Maybe file is a child record of a parent record stored inside a different folder
                        if (resultRecord.IsChildRecord)
                        {
                            directory = Directory.GetParent(directory).FullName;
                        }

                        if (resultRecord.SaveRecordAsyncHandler != null)
                        {
                            string filepath = Path.Combine(directory, Path.GetFileName(resultRecord.LastSavedAsPath));
                            await MatrixSensorDataRecordBase.SaveRecordDataAsync<SeatMatDataRecord>(resultRecord, filepath, true);
                        }
                        else
                        {
                            throw new Exception("SaveRecordAsyncHandler delegate is not initialized!");
                        }
                    }

                    // Thresholds are copied into each sensor connection's data, up to the shorter
                    // of the connection count and the threshold array.
                    for (int iSenSorId = 0; iSenSorId < resultRecord.DeviceSetInfo.SensorConnectionCount; iSenSorId++)
                    {
                        if (iSenSorId < resultRecord.SensorThresholdParameters.Length)
                        {
                            resultRecord.DeviceSetInfo.GetSensorDataByIndex(iSenSorId).SensorThresholdParameters = resultRecord.SensorThresholdParameters[iSenSorId];
                        }
                    }
                }
                return resultRecord;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync(
                    "LoadRecordDataAsync(StorageFile) failed!",
                    e);
            }
            return null;
        }

        internal override DeleteRecordDataAsyncDelegate DeleteRecordAsyncHandler
        {
            get
            {
                // Deletion follows the same run-time choice between web API and file.
                return async (path) =>
                {
                    if (((VisuPressApp)Application.Current).UseDataBaseServer)
                        return await DeleteRecordDataFromWebAPIAsync(path);
                    return await MatrixSensorDataRecordBase.DeleteRecordDataAsync(path);
                };
            }
        }

        /// <summary>
        /// Saves the complete record data via web api.
        /// </summary>
        /// <param name="recordToSave">Record to save. </param>
        /// <param name="saveToPath">Path to save in the format: {customerId}/{recordId} or {customerId}/{parentRecordId}/{recordId}.</param>
        /// <returns>Returns true for success and false otherwise</returns>
        public async static Task<bool> SaveRecordDataToWebAPIAsync<T>(MatrixSensorDataRecordBase recordToSave, string saveToPath, bool doOverwrite = true) where T : MatrixSensorDataRecordBase, new()
        {
            // Returns false without contacting the server when the path is empty, the record is
            // null, there is no web client, or no database server was found. The path is split on
            // '/': "cust/rec" saves a root record and "cust/parent/child" saves a child under
            // parent. Other segment counts save nothing and return false, and a single segment
            // also logs an error.
            if (saveToPath == null || saveToPath == "")
            {
                return false;
            }

            if (recordToSave == null)
            {
                return false;
            }

            if (((VisuPressApp)Application.Current).RecordDataWebAPIClient == null)
            {
                return false;
            }

            if (!((VisuPressApp)Application.Current).IsDataBaseServerFound)
            {
                return false;
            }
            bool bRes = false;

            try
            {
                IRecordDataClient apiClient = ((VisuPressApp)Application.Current).RecordDataWebAPIClient;

                string customerId = "";
                string recordId = "";
                string parentRecordId = "";
                string childRecordId = "";

                // URL Format: ...<version-api>/<customerId>/<recordId>
                // URL Format: (Child record) ...<version-api>/<customerId>/<parentRecordId>/<recordId>
                string[] ids = saveToPath.Split('/');
                if (ids.Length >= 2)
                {
                    // Save child record
                    if (ids.Length == 3)
                    {
                        customerId = ids[0];
                        parentRecordId = ids[1];
                        childRecordId = ids[2];

                        // With doOverwrite false, the record itself gets a new RecordGuid before
                        // upload, so the caller's instance keeps that new id whether or not the
                        // upload succeeds.
                        if (!doOverwrite)
                        {
                            // Generate a new id to save as completly new serverside database record
                            recordToSave.RecordGuid = Guid.NewGuid();
                            recordId = recordToSave.RecordId;
                        }

                        if (customerId != null && customerId != "" && parentRecordId != null && parentRecordId != "")
                        {
                            // The call receives only the customer and parent ids plus the record;
                            // the third path segment is not passed.
                            bRes = await apiClient.Http_PutCustomerChildRecordAsync(customerId, parentRecordId, recordToSave);
                        }
                    }
                    else if (ids.Length == 2)
                    {   // Save root record

                        customerId = ids[0];
                        recordId = ids[1];

                        if (!doOverwrite)
                        {
                            // Generate a new id to save as completly new serverside database record
                            recordToSave.RecordGuid = Guid.NewGuid();
                            recordId = recordToSave.RecordId;
                        }

                        if (customerId != null && customerId != "")
                        {
                            // The cast to T throws InvalidCastException when the record is not a
                            // T, and the handler below turns that into a logged false.
                            bRes = await apiClient.Http_PutCustomerRecordAsync(customerId, (T)recordToSave);
                        }
                    }
                }
                else
                {
                    await Logger.LogErrorAsync(
                        "SaveRecordDataToWebAPIAsync(...) failed! Can not found customerId and/or parent record id in saveToPath argument.");
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(
                    "SaveRecordDataToWebAPIAsync(...) failed!",
                    ex);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Loads complete record data from a from: ... <version-api>/<customerId>/<recordid>
        /// </summary>
        /// <param name="loadFromPath">Path in the format: {customerId}/{recordId} or {customerId}/{parentRecordId}/{recordId}.</param>
        /// <returns>Reference of a new created record.</returns>
        public async static Task<T> LoadRecordDataFromWebAPIAsync<T>(string loadFromPath) where T : MatrixSensorDataRecordBase, new()
        {
            // Fetches a record from the web API, normalises it and, when anything changed, saves
            // it back to the same path. It uses the same guards and path forms as the save method:
            // two segments load a root record and three load a child. After loading, the server's
            // record info decides whether a claimed parent link is kept, versions are raised, and
            // the account number is forced to the customer id from the path.
            if (loadFromPath == null || loadFromPath == "")
            {
                return null;
            }

            if (((VisuPressApp)Application.Current).RecordDataWebAPIClient == null)
            {
                return null;
            }

            if (!((VisuPressApp)Application.Current).IsDataBaseServerFound)
            {
                return null;
            }

            try
            {
                SeatMatDataRecord resultRecord = new SeatMatDataRecord();

                IRecordDataClient apiClient = ((VisuPressApp)Application.Current).RecordDataWebAPIClient;

                string customerId = "";
                string recordId = "";
                string parentRecordId = "";
                string childRecordId = "";

                // URL Format: ...<version-api>/<customerId>/<recordId>
                // URL Format: (Child record) ...<version-api>/<customerId>/<parentRecordId>/<recordId>
                string[] ids = loadFromPath.Split('/');
                if (ids.Length >= 2)
                {
                    // Load child record
                    if (ids.Length == 3)
                    {
                        customerId = ids[0];
                        parentRecordId = ids[1];
                        childRecordId = ids[2];
                        recordId = childRecordId;

                        if (customerId != null && customerId != "" && parentRecordId != null && parentRecordId != "" && childRecordId != null && childRecordId != "")
                        {
                            resultRecord = await apiClient.Http_GetCustomerChildRecordAsync<SeatMatDataRecord>(customerId, parentRecordId, childRecordId);
                        }
                    }
                    else if (ids.Length == 2)
                    {
                        customerId = ids[0];
                        recordId = ids[1];

                        if (customerId != null && customerId != "" && recordId != null && recordId != "")
                        {
                            resultRecord = await apiClient.Http_GetCustomerRecordAsync<SeatMatDataRecord>(customerId, recordId);
                        }
                    }
                }
                else
                {
                    await Logger.LogErrorAsync(
                        "LoadRecordDataFromWebAPIAsync(...) failed! Can not found customerId and record id (or parentRecordId and childrecordId) in loadFromPath argument.");
                    return null;
                }

                if (resultRecord == null)
                    return null;

                bool doResaveConvertedRecord = false;

                // For a child path, recordId is the child id, so the info is looked up by customer
                // and child id. If the server says the record is not a child while the record says
                // it is, the parent fields are cleared.
                RecordInfoCore recordInfoBefore = await apiClient.Http_GetCustomerRecordInfoAsync(customerId, recordId);
                if (recordInfoBefore != null && !recordInfoBefore.IsChildRecord && resultRecord.IsChildRecord)
                {
                    resultRecord.ParentRecordId = "";
                    resultRecord.ParentRecordFileName = "";
                    doResaveConvertedRecord = true;
                }

                // PLEASE KEEP THIS CODE! WE NEED IT TO CONVERT OLD RECORD FILES !!!

                // Convert older record files which is serialized as JSON (they contain a local time) to Utc
                if (resultRecord.Version == 2d)
                {
                    // Version 2 conversion matches the import path, except that the record start
                    // and end are changed inside the lock here.
                    lock (resultRecord.m_Lock_FramesetsRaw)
                    {
                        resultRecord.m_RecordStart = (new DateTime(resultRecord.m_RecordStart.Ticks, DateTimeKind.Utc));
                        resultRecord.m_RecordEnd = (new DateTime(resultRecord.m_RecordEnd.Ticks, DateTimeKind.Utc));

                        // Update RecordDescription
                        resultRecord.RecordDescription = resultRecord.GetRecordInfoString();

                        // Update SensorValuesFramesetsRaw time keys
                        if (resultRecord.m_SensorValuesFramesetsRaw != null)
                        {
                            for (int i = 0; i < resultRecord.m_SensorValuesFramesetsRaw.Length; i++)
                            {
                                if (resultRecord.m_SensorValuesFramesetsRaw[i] != null)
                                {
                                    bool bReset = true;
                                    SortedDictionary<DateTime, float[]> newValuesFramesetRaw = new SortedDictionary<DateTime, float[]>();

                                    for (int iValRaw = 0; iValRaw < resultRecord.m_SensorValuesFramesetsRaw[i].Keys.Count; iValRaw++)
                                    {
                                        var item = resultRecord.m_SensorValuesFramesetsRaw[i].ElementAt(iValRaw);
                                        DateTime newKey = new DateTime(item.Key.Ticks, DateTimeKind.Utc);

                                        if (item.Key.AsExactUtcTimestampString().Equals(newKey.AsExactUtcTimestampString()))
                                        {
                                            bReset = false;
                                            break;
                                        }

                                        newValuesFramesetRaw.Add(newKey, item.Value);
                                    }

                                    if (bReset)
                                        resultRecord.m_SensorValuesFramesetsRaw[i] = newValuesFramesetRaw;
                                }
                            }
                        }

                        // Update SensorStatisticsFramesetsRaw time keys
                        if (resultRecord.m_SensorStatisticsFramesetsRaw != null)
                        {
                            for (int i = 0; i < resultRecord.m_SensorStatisticsFramesetsRaw.Length; i++)
                            {
                                if (resultRecord.m_SensorStatisticsFramesetsRaw[i] != null)
                                {
                                    bool bReset = true;
                                    SortedDictionary<DateTime, FrameStatistic> newStatisticsFramesetRaw = new SortedDictionary<DateTime, FrameStatistic>();

                                    for (int iValRaw = 0; iValRaw < resultRecord.m_SensorStatisticsFramesetsRaw[i].Keys.Count; iValRaw++)
                                    {
                                        var item = resultRecord.m_SensorStatisticsFramesetsRaw[i].ElementAt(iValRaw);
                                        DateTime newKey = new DateTime(item.Key.Ticks, DateTimeKind.Utc);

                                        if (item.Key.AsExactUtcTimestampString().Equals(newKey.AsExactUtcTimestampString())) 
                                        {
                                            bReset = false;
                                            break;
                                        }

                                        newStatisticsFramesetRaw.Add(newKey, item.Value);
                                    }

                                    if (bReset)
                                        resultRecord.m_SensorStatisticsFramesetsRaw[i] = newStatisticsFramesetRaw;
                                }
                            }
                        }
                    }

                    // Update RemarkList time keys
                    if (resultRecord.RemarkList != null)
                    {
                        for (int iIdx = 0; iIdx < resultRecord.RemarkList.Count; iIdx++)
                        {
                            if (resultRecord.RemarkList[iIdx] != null && resultRecord.RemarkList[iIdx].Version == 2d)
                            {
                                RemarkItem newItem = new RemarkItem(resultRecord.RemarkList[iIdx].Label, resultRecord.RemarkList[iIdx].Text);
                                newItem.IsMarker = resultRecord.RemarkList[iIdx].IsMarker;
                                newItem.SymbolText = resultRecord.RemarkList[iIdx].SymbolText;
                                newItem.CreationDateTime = new DateTime(resultRecord.RemarkList[iIdx].CreationDateTime.Ticks, DateTimeKind.Utc);
                                newItem.LastChangedDateTime = new DateTime(resultRecord.RemarkList[iIdx].LastChangedDateTime.Ticks, DateTimeKind.Utc);

                                resultRecord.RemarkList[iIdx] = newItem;
                            }
                        }
                    }

                    resultRecord.ResetVersion(3d);
                    doResaveConvertedRecord = true;
                }

                // Unlike import, every step here is a plain if, so one pass carries any version up
                // to 4.3: version 2 becomes 3, then 4, 4.1 and 4.3. Each step requests a re-save.
                if (resultRecord.Version == 3d)
                {
                    resultRecord.ResetVersion(4d);
                    doResaveConvertedRecord = true;
                }
                if (resultRecord.Version == 4d)
                {
                    resultRecord.ResetVersion(4.1);
                    doResaveConvertedRecord = true;
                }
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
                    resultRecord.RecordDescription = resultRecord.GetRecordInfoString();
                    doResaveConvertedRecord = true;
                }

                // For backwards compatibility!
                if (resultRecord.AccountNumber == null || resultRecord.AccountNumber == "" || resultRecord.AccountNumber != customerId)
                {
                    // The account number is set to the customer id from the path whenever they
                    // differ. For example, a record holding "A1" loaded from "B2/rec" becomes "B2"
                    // and is re-saved.
                    resultRecord.AccountNumber = customerId;
                    doResaveConvertedRecord = true;
                }    

                resultRecord.LastSavedAsPath = loadFromPath;
                resultRecord.IsDirty = false;
                resultRecord.IsInitialized = true;

                if (doResaveConvertedRecord)
                {
                    // The re-save uses the static SaveRecordAsync, which picks the web API again
                    // while UseDataBaseServer is set, and writes to the same path with overwrite
                    // on.
                    if (SaveRecordAsync != null)
                    {
                        await SaveRecordAsync(resultRecord, loadFromPath, true);
                    }
                    else
                    {
                        throw new Exception("SaveRecordAsync delegate is not initialized!");
                    }
                }

                for (int iSenSorId = 0; iSenSorId < resultRecord.DeviceSetInfo.SensorConnectionCount; iSenSorId++)
                {
                    if (iSenSorId < resultRecord.SensorThresholdParameters.Length)
                    {
                        resultRecord.DeviceSetInfo.GetSensorDataByIndex(iSenSorId).SensorThresholdParameters = resultRecord.SensorThresholdParameters[iSenSorId];
                    }
                }

                // The cast through object lets the generic method return the concrete record. A T
                // that is not compatible with SeatMatDataRecord throws InvalidCastException, which
                // is logged and gives null.
                return (T)(object)resultRecord;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(
                    "SaveRecordDataToWebAPIAsync(...) failed!",
                    ex);
            }
            return null;
        }

        /// <summary>
        /// Delete complete record data to a json file via web api.
        /// </summary>
        /// <param name="deleteFromPath">Text string like: ...<version-api>/<customerId>/<recordId>; ...<version-api>/<customerId>/<parentRecordId>/<recordId>; ...<version-api>/<customerId>/<parentRecordId>/* for all childs including parent.</param>
        /// <returns>Returns true for success and false otherwise</returns>
        public async static Task<bool> DeleteRecordDataFromWebAPIAsync(string deleteFromPath)
        {
            if (deleteFromPath == null || deleteFromPath == "")
            {
                return false;
            }

            if (((VisuPressApp)Application.Current).RecordDataWebAPIClient == null)
            {
                return false;
            }

            if (!((VisuPressApp)Application.Current).IsDataBaseServerFound)
            {
                return false;
            }
            bool bRes = false;

            try
            {
                IRecordDataClient apiClient = ((VisuPressApp)Application.Current).RecordDataWebAPIClient;

                string customerId = "";
                string parentRecordId = "";
                string childRecordId = "";

                // URL Format: ...<version-api>/<customerId>/<recordId>
                // URL Format: (Child record) ...<version-api>/<customerId>/<parentRecordId>/<recordId>
                string[] ids = deleteFromPath.Split('/');
                if (ids.Length >= 2)
                {
                    // Delete a child record but keep parent
                    if (ids.Length == 3)
                    {
                        customerId = ids[0];
                        parentRecordId = ids[1];
                        childRecordId = ids[2];

                        if (customerId != null && customerId != "" && parentRecordId != null && parentRecordId != "" && childRecordId != null && childRecordId != "")
                        {
                            // Delete all child records, parent and it's information
                            if (childRecordId == "*")
                            {
                                bRes = await apiClient.Http_DeleteAllCustomerChildRecordsAsync(customerId, parentRecordId);
                                if (bRes)
                                    bRes = await apiClient.Http_DeleteCustomerRecordAsync(customerId, parentRecordId);
                            }
                            else
                            {
                                bRes = await apiClient.Http_DeleteCustomerChildRecordAsync(customerId, parentRecordId, childRecordId);
                            }
                        }
                    }
                    else if(ids.Length == 2)
                    {
                        customerId = ids[0];
                        childRecordId = ids[1];

                        if (customerId != null && customerId != "" && childRecordId != null && childRecordId != "")
                        {
                            bRes = await apiClient.Http_DeleteCustomerRecordAsync(customerId, childRecordId);
                        }
                    }
                }

                return bRes;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(
                    "DeleteRecordDataAsync(...) failed!",
                    ex);
            }
            return false;
        }

        #endregion Base class implemnentation

        #region Get visupress version stuff

        /// <summary>
        /// Returns the visupress version as a string from the assembly it is assigned to
        /// </summary>
        protected override string GetVisuPressVersionFromExecutingAssembly()
        {
            // Joins the executing assembly file's FileVersion, a space and a fixed upper-cased
            // suffix.
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(
                System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion + " "
                + "C118655".ToUpper();
        }

        #endregion Get visupress version stuff

        #region Static record handlers

        /// <summary>
        /// Static counterpart of the instance save handler, with the same run-time choice;
        /// LoadRecordDataFromWebAPIAsync uses this field for its re-save. The field is not
        /// readonly, so internal code can replace it.
        /// </summary>
        internal static SaveRecordDataAsyncDelegate<MatrixSensorDataRecordBase> SaveRecordAsync = async (rec, path, overwrite) =>
        {
            if (((VisuPressApp)Application.Current).UseDataBaseServer)
                return await SaveRecordDataToWebAPIAsync<SeatMatDataRecord>((SeatMatDataRecord)rec, path, overwrite);
            return await MatrixSensorDataRecordBase.SaveRecordDataAsync<MatrixSensorDataRecordBase>(rec, path, overwrite);
        };

        /// <summary>
        /// Static counterpart of the load handler, choosing web API or file each time it runs.
        /// </summary>
        internal static LoadRecordDataAsyncDelegate<MatrixSensorDataRecordBase> LoadRecordAsync = async (path) =>
        {
            if (((VisuPressApp)Application.Current).UseDataBaseServer)
                return await LoadRecordDataFromWebAPIAsync<SeatMatDataRecord>(path);
            return await MatrixSensorDataRecordBase.LoadRecordDataAsync<SeatMatDataRecord>(path);
        };

        /// <summary>
        /// Static counterpart of the delete handler, with the same run-time choice.
        /// </summary>
        internal static DeleteRecordDataAsyncDelegate DeleteRecordAsync = async (path) =>
        {
            if (((VisuPressApp)Application.Current).UseDataBaseServer)
                return await DeleteRecordDataFromWebAPIAsync(path);
            return await MatrixSensorDataRecordBase.DeleteRecordDataAsync(path);
        };

        #endregion Static record handlers

        #region Implements: ISensorValuesFrames members

        /// <summary>
        /// The explicit interface members forward to the record's own properties, so every
        /// interface view reports the same values.
        /// </summary>
        System.DateTime ISensorValuesFrames.TimeStamp
        {
            get { return TimeStamp; }
        }

        uint ISensorValuesFrames.StreamCount
        {
            get { return StreamCount; }
        }

        #endregion Implements: ISensorValuesFrames members

        #region Implements: IRecordInfo members

        VisuPressSensorType IRecordInfo.VisuPressSensorType
        {
            get { return VisuPressSensorType; }
        }

        double IRecordInfo.Version
        {
            get { return Version; }
        }

        #endregion Implements: IRecordInfo members

        #region Implements: IIMUInfo members

        string[] IIMUInfo.IMUSupportedVersion
        {
            get { return IMUSupportedVersion; }
        }

        #endregion Implements: IIMUInfo members

        #region Implements: IIMUValuesFrames members

        DateTime IIMUValuesFrames.TimeStamp
        {
            get { return TimeStamp; }
        }

        uint IIMUValuesFrames.StreamCount
        {
            get { return StreamCount; }
        }

        /// <summary>
        /// Forwards to the array that the IMUDataRequestBitMaskByte converter entry fills element
        /// by element.
        /// </summary>
        byte[] IIMUValuesFrames.IMUDataRequestBitMaskByte
        {
            get { return IMUDataRequestBitMaskByte; }
            set { IMUDataRequestBitMaskByte = value; }
        }

        #endregion Implements: IIMUValuesFrames members
    }
}
