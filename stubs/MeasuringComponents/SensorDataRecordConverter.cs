// Stand-in for the maker's measurement library MeasuringComponents: the binary record file (.vprec).
// Layout: the signature "VPREC", one flag byte (1 = the rest is deflate-compressed), then the named
// fields of the record's converter table (name, length, bytes), the stream count and, per stream,
// the sensor and device properties, the raw pressure frames and the raw IMU frames (JSON).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.Serializing;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    /// <summary>
    /// Writes and reads records in the binary record file format.
    /// </summary>
    public static class SensorDataRecordConverter
    {
        #region Constants

        private static readonly byte[] m_arrSignature = Encoding.ASCII.GetBytes("VPREC");
        private const byte FLAG_COMPRESSED = 1;

        #endregion Constants

        #region Save

        /// <summary>
        /// Writes the record to <paramref name="filePath"/> (replacing the file), deflate-compressed
        /// when <paramref name="compress"/> is set.
        /// </summary>
        public static async Task SaveRecordToBinaryFile<T>(T record, string filePath, bool compress) where T : MatrixSensorDataRecordBase
        {
            ISensorValuesFrames pressureFrames = (ISensorValuesFrames)record;
            IIMUValuesFrames imuFrames = record as IIMUValuesFrames;

            // The IMU framesets are written as JSON text, prepared before the file is opened.
            string[] arrIMUJson = new string[pressureFrames.StreamCount];
            for (int stream = 0; stream < arrIMUJson.Length; stream++)
            {
                SortedDictionary<DateTime, MatrixIMUData> imuRaw = imuFrames?.GetCompleteIMURawFrames(stream);
                arrIMUJson[stream] = (imuRaw == null) ? "" : await CustomSerializer.SerializeJson(imuRaw, false);
            }

            string tmpFilePath = filePath + ".tmp";
            using (FileStream fileStream = new FileStream(tmpFilePath, FileMode.Create, FileAccess.Write))
            {
                fileStream.Write(m_arrSignature, 0, m_arrSignature.Length);
                fileStream.WriteByte(compress ? FLAG_COMPRESSED : (byte)0);
                Stream body = compress ? new DeflateStream(fileStream, CompressionLevel.Optimal, true) : fileStream;
                try
                {
                    using (BinaryWriter writer = new BinaryWriter(body, Encoding.UTF8, true))
                    {
                        ConverterTableItem[] table = pressureFrames.DataMemberConverterTable;
                        List<KeyValuePair<string, byte[]>> lstFields = new List<KeyValuePair<string, byte[]>>();
                        foreach (ConverterTableItem item in table)
                        {
                            // Items without a writer are only read from older files.
                            if (item.ToBytes != null)
                                lstFields.Add(new KeyValuePair<string, byte[]>(item.Name, item.ToBytes()));
                        }
                        writer.Write(lstFields.Count);
                        foreach (KeyValuePair<string, byte[]> field in lstFields)
                        {
                            writer.Write(field.Key);
                            WriteBytes(writer, field.Value);
                        }

                        writer.Write((int)pressureFrames.StreamCount);
                        for (int stream = 0; stream < pressureFrames.StreamCount; stream++)
                        {
                            WriteProperties(writer, pressureFrames.GetCompleteSensorProperties(stream));
                            WriteProperties(writer, pressureFrames.GetCompleteDeviceProperties(stream));

                            SortedDictionary<DateTime, float[]> rawFrames = pressureFrames.GetCompleteRawFrames(stream);
                            writer.Write(rawFrames == null ? 0 : rawFrames.Count);
                            if (rawFrames != null)
                            {
                                foreach (KeyValuePair<DateTime, float[]> frame in rawFrames)
                                {
                                    writer.Write(frame.Key.ToBinary());
                                    float[] values = frame.Value ?? new float[0];
                                    writer.Write(values.Length);
                                    byte[] arrBytes = new byte[values.Length * sizeof(float)];
                                    Buffer.BlockCopy(values, 0, arrBytes, 0, arrBytes.Length);
                                    writer.Write(arrBytes);
                                }
                            }
                            writer.Write(arrIMUJson[stream]);
                        }
                    }
                }
                finally
                {
                    if (compress)
                        body.Dispose();
                }
            }

            if (File.Exists(filePath))
                File.Delete(filePath);
            File.Move(tmpFilePath, filePath);
        }

        private static void WriteBytes(BinaryWriter writer, byte[] arrBytes)
        {
            if (arrBytes == null)
            {
                writer.Write(-1);
                return;
            }
            writer.Write(arrBytes.Length);
            writer.Write(arrBytes);
        }

        private static void WriteProperties(BinaryWriter writer, Dictionary<ushort, byte[]> properties)
        {
            if (properties == null)
            {
                writer.Write(-1);
                return;
            }
            writer.Write(properties.Count);
            foreach (KeyValuePair<ushort, byte[]> property in properties)
            {
                writer.Write(property.Key);
                WriteBytes(writer, property.Value);
            }
        }

        #endregion Save

        #region Load

        /// <summary>
        /// Reads a record from a binary record file and builds its time-aligned frames and the
        /// statistics of its raw frames. Returns null when the file is no binary record file.
        /// </summary>
        public static async Task<T> LoadRecordFromBinaryFile<T>(string filePath) where T : MatrixSensorDataRecordBase, new()
        {
            T record = new T();
            ISensorValuesFrames pressureFrames = (ISensorValuesFrames)record;
            IIMUValuesFrames imuFrames = record as IIMUValuesFrames;
            string[] arrIMUJson;

            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] arrSignature = new byte[m_arrSignature.Length];
                if (fileStream.Read(arrSignature, 0, arrSignature.Length) != arrSignature.Length || Encoding.ASCII.GetString(arrSignature) != Encoding.ASCII.GetString(m_arrSignature))
                    return null;
                bool compressed = fileStream.ReadByte() == FLAG_COMPRESSED;
                Stream body = compressed ? new DeflateStream(fileStream, CompressionMode.Decompress, true) : fileStream;
                try
                {
                    using (BinaryReader reader = new BinaryReader(body, Encoding.UTF8, true))
                    {
                        Dictionary<string, ConverterTableItem> dictItems = new Dictionary<string, ConverterTableItem>();
                        foreach (ConverterTableItem item in pressureFrames.DataMemberConverterTable)
                            dictItems[item.Name] = item;

                        int fieldCount = reader.ReadInt32();
                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.ReadString();
                            byte[] arrBytes = ReadBytes(reader);
                            ConverterTableItem item;
                            // Unknown fields (of newer programs) are skipped.
                            if (arrBytes != null && dictItems.TryGetValue(name, out item) && item.FromBytes != null)
                                item.FromBytes(arrBytes);
                            // The stream count may have been read: every per-stream container follows it.
                            record.EnsureStreamArrays();
                        }

                        int streamCount = reader.ReadInt32();
                        arrIMUJson = new string[streamCount];
                        for (int stream = 0; stream < streamCount; stream++)
                        {
                            Dictionary<ushort, byte[]> sensorProperties = ReadProperties(reader);
                            Dictionary<ushort, byte[]> deviceProperties = ReadProperties(reader);
                            if (sensorProperties != null)
                                pressureFrames.SetCompleteSensorProperties(stream, sensorProperties, true);
                            if (deviceProperties != null)
                                pressureFrames.SetCompleteDeviceProperties(stream, deviceProperties, true);

                            int frameCount = reader.ReadInt32();
                            SortedDictionary<DateTime, float[]> rawFrames = new SortedDictionary<DateTime, float[]>();
                            for (int frameIdx = 0; frameIdx < frameCount; frameIdx++)
                            {
                                DateTime key = DateTime.FromBinary(reader.ReadInt64());
                                float[] values = new float[reader.ReadInt32()];
                                byte[] arrBytes = reader.ReadBytes(values.Length * sizeof(float));
                                Buffer.BlockCopy(arrBytes, 0, values, 0, arrBytes.Length);
                                rawFrames[key] = values;
                            }
                            pressureFrames.SetCompleteRawFrames(stream, rawFrames, rawFrames.Count > 0);
                            arrIMUJson[stream] = reader.ReadString();
                        }
                    }
                }
                finally
                {
                    if (compressed)
                        body.Dispose();
                }
            }

            for (int stream = 0; stream < arrIMUJson.Length; stream++)
            {
                if (imuFrames != null && !string.IsNullOrEmpty(arrIMUJson[stream]))
                {
                    SortedDictionary<DateTime, MatrixIMUData> imuRaw = await CustomSerializer.DeserializeJson<SortedDictionary<DateTime, MatrixIMUData>>(arrIMUJson[stream], false);
                    if (imuRaw != null)
                        imuFrames.SetCompleteIMURawFrames(stream, imuRaw, imuRaw.Count > 0);
                }
            }

            CalculateRawStatistics(record);
            record.CalculateComplementedRecordFramesets();
            return record;
        }

        /// <summary>Statistics of every raw frame, with the thresholds and surface area of its sensor.</summary>
        private static void CalculateRawStatistics(MatrixSensorDataRecordBase record)
        {
            for (int stream = 0; stream < record.StreamCount; stream++)
            {
                SensorThresholdParameters thresholds = (record.SensorThresholdParameters != null && stream < record.SensorThresholdParameters.Length) ? record.SensorThresholdParameters[stream] : null;
                uint areaInMM2 = (record.DeviceSetInfo != null && record.DeviceSetInfo.IsSensorDataDefined(stream)) ? record.DeviceSetInfo.GetSensorDataByIndex(stream).SensorSurfaceAreaInMM2 : 0;
                record.SensorStatisticsFramesetsRaw[stream].Clear();
                foreach (KeyValuePair<DateTime, float[]> frame in record.SensorValuesFramesetsRaw[stream])
                    record.SensorStatisticsFramesetsRaw[stream][frame.Key] = new FrameStatistic(frame.Value, thresholds, areaInMM2);
            }
        }

        private static byte[] ReadBytes(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            return (length < 0) ? null : reader.ReadBytes(length);
        }

        private static Dictionary<ushort, byte[]> ReadProperties(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0)
                return null;
            Dictionary<ushort, byte[]> properties = new Dictionary<ushort, byte[]>();
            for (int i = 0; i < count; i++)
            {
                ushort key = reader.ReadUInt16();
                properties[key] = ReadBytes(reader);
            }
            return properties;
        }

        #endregion Load
    }
}
