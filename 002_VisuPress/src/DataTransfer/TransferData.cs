using FtdiCommunication.MatrixSensor.IMU;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using VisuPress.CoreTypes;

namespace VisuPress.DataTransfer
{
    /// <summary>
    /// Conversions between values and the bytes the devices send and the binary records store:
    /// numbers in a given byte order, texts (single-byte and UTF-16), hex strings and time stamps.
    /// Where a byte order is given as bool, true means big endian.
    /// </summary>
    public static class TransferData
    {
        #region Numbers

        /// <summary>
        /// Reads a number of type T (short, ushort, int, uint, long, ulong, float, double, byte,
        /// bool) from <paramref name="bytes"/> at <paramref name="offset"/> in the given byte order.
        /// </summary>
        public static T ConvertBytesTo<T>(byte[] bytes, int offset, Endianess endianess)
        {
            return ConvertBytesTo<T>(bytes, offset, endianess == Endianess.BigEndian);
        }

        /// <summary>
        /// Reads a number of type T from <paramref name="bytes"/> at <paramref name="offset"/>
        /// (default 0) in the communication byte order (<see cref="BaseConstants.CommunicationIsBigEndian"/>).
        /// </summary>
        public static T ConvertBytesTo<T>(byte[] bytes, int offset = 0)
        {
            return ConvertBytesTo<T>(bytes, offset, BaseConstants.CommunicationIsBigEndian);
        }

        /// <summary>
        /// Reads a number of type T from <paramref name="bytes"/> at <paramref name="offset"/>;
        /// <paramref name="isBigEndian"/> gives the byte order.
        /// </summary>
        public static T ConvertBytesTo<T>(byte[] bytes, int offset, bool isBigEndian)
        {
            Type type = typeof(T);
            if (type == typeof(byte))
                return (T)(object)bytes[offset];

            int size = SizeOf(type);
            byte[] arrValue = new byte[size];
            Array.Copy(bytes, offset, arrValue, 0, size);
            if (BitConverter.IsLittleEndian == isBigEndian)
                Array.Reverse(arrValue);

            object value;
            if (type == typeof(short)) value = BitConverter.ToInt16(arrValue, 0);
            else if (type == typeof(ushort)) value = BitConverter.ToUInt16(arrValue, 0);
            else if (type == typeof(int)) value = BitConverter.ToInt32(arrValue, 0);
            else if (type == typeof(uint)) value = BitConverter.ToUInt32(arrValue, 0);
            else if (type == typeof(long)) value = BitConverter.ToInt64(arrValue, 0);
            else if (type == typeof(ulong)) value = BitConverter.ToUInt64(arrValue, 0);
            else if (type == typeof(float)) value = BitConverter.ToSingle(arrValue, 0);
            else if (type == typeof(double)) value = BitConverter.ToDouble(arrValue, 0);
            else value = BitConverter.ToBoolean(arrValue, 0);
            return (T)value;
        }

        /// <summary>
        /// Returns the bytes of a number of type T in the given byte order.
        /// </summary>
        public static byte[] ConvertToBytesFrom<T>(T value, Endianess endianess)
        {
            return ConvertToBytesFrom(value, endianess == Endianess.BigEndian);
        }

        /// <summary>
        /// Returns the bytes of a number of type T; <paramref name="isBigEndian"/> gives the byte
        /// order.
        /// </summary>
        public static byte[] ConvertToBytesFrom<T>(T value, bool isBigEndian)
        {
            object obj = value;
            byte[] arrBytes;
            switch (obj)
            {
                case byte b: return new byte[] { b };
                case short s: arrBytes = BitConverter.GetBytes(s); break;
                case ushort us: arrBytes = BitConverter.GetBytes(us); break;
                case int i: arrBytes = BitConverter.GetBytes(i); break;
                case uint ui: arrBytes = BitConverter.GetBytes(ui); break;
                case long l: arrBytes = BitConverter.GetBytes(l); break;
                case ulong ul: arrBytes = BitConverter.GetBytes(ul); break;
                case float f: arrBytes = BitConverter.GetBytes(f); break;
                case double d: arrBytes = BitConverter.GetBytes(d); break;
                case bool bo: arrBytes = BitConverter.GetBytes(bo); break;
                default: throw new NotSupportedException("ConvertToBytesFrom: type " + typeof(T).Name + " is not supported.");
            }
            if (BitConverter.IsLittleEndian == isBigEndian)
                Array.Reverse(arrBytes);
            return arrBytes;
        }

        /// <summary>
        /// Reads the property with the given id from a device or sensor property dictionary as a
        /// number of type T; returns false (value default) if it is missing or too short.
        /// <paramref name="isBigEndian"/> gives the byte order.
        /// </summary>
        public static bool GetDeviceProperty<T>(Dictionary<ushort, byte[]> properties, ushort propertyId, out T value, bool isBigEndian)
        {
            value = default(T);
            byte[] arrBytes;
            if (properties == null || !properties.TryGetValue(propertyId, out arrBytes) || arrBytes == null)
                return false;

            int size = (typeof(T) == typeof(byte)) ? 1 : SizeOf(typeof(T));
            if (arrBytes.Length < size)
                return false;

            value = ConvertBytesTo<T>(arrBytes, 0, isBigEndian);
            return true;
        }

        /// <summary>
        /// Reads the property with the given id in the communication byte order
        /// (<see cref="BaseConstants.CommunicationIsBigEndian"/>); see the overload with byte order.
        /// </summary>
        public static bool GetDeviceProperty<T>(Dictionary<ushort, byte[]> properties, ushort propertyId, out T value)
        {
            return GetDeviceProperty(properties, propertyId, out value, BaseConstants.CommunicationIsBigEndian);
        }

        private static int SizeOf(Type type)
        {
            if (type == typeof(short) || type == typeof(ushort)) return 2;
            if (type == typeof(int) || type == typeof(uint) || type == typeof(float)) return 4;
            if (type == typeof(long) || type == typeof(ulong) || type == typeof(double)) return 8;
            if (type == typeof(bool)) return 1;
            throw new NotSupportedException("ConvertBytesTo: type " + type.Name + " is not supported.");
        }

        #endregion Numbers

        #region Texts

        /// <summary>
        /// Returns the bytes of a text (UTF-8, so plain ASCII texts take one byte per character).
        /// The byte order does not change single-byte texts; it is given for symmetry with the
        /// reading side.
        /// </summary>
        public static byte[] StringToByteArray(string text, Endianess endianess)
        {
            return Encoding.UTF8.GetBytes(text ?? "");
        }

        /// <summary>
        /// Returns the text of single-byte (UTF-8 / ASCII) text bytes, without trailing zero
        /// bytes. With <paramref name="bSwapEndianess"/> the bytes come from a device in 16-bit
        /// words; in little endian order the two bytes of each word are swapped back first.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes, bool bSwapEndianess, Endianess endianess)
        {
            return ByteArrayToString(bytes, bSwapEndianess, endianess == Endianess.BigEndian);
        }

        /// <summary>
        /// Same as the overload with <see cref="Endianess"/>; <paramref name="isBigEndian"/> gives
        /// the byte order.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes, bool bSwapEndianess, bool isBigEndian)
        {
            if (bytes == null)
                return "";

            byte[] arrBytes = (byte[])bytes.Clone();
            if (bSwapEndianess && !isBigEndian)
            {
                for (int i = 0; i + 1 < arrBytes.Length; i += 2)
                {
                    byte tmp = arrBytes[i];
                    arrBytes[i] = arrBytes[i + 1];
                    arrBytes[i + 1] = tmp;
                }
            }
            return Encoding.UTF8.GetString(arrBytes).TrimEnd('\0');
        }

        /// <summary>
        /// Same as the overload with byte order, in the communication byte order
        /// (<see cref="BaseConstants.CommunicationIsBigEndian"/>).
        /// </summary>
        public static string ByteArrayToString(byte[] bytes, bool bSwapEndianess)
        {
            return ByteArrayToString(bytes, bSwapEndianess, BaseConstants.CommunicationIsBigEndian);
        }

        /// <summary>
        /// Returns the UTF-16 bytes of a text in the given byte order.
        /// </summary>
        public static byte[] UnicodeStringToByteArray(string text, Endianess endianess)
        {
            Encoding encoding = (endianess == Endianess.BigEndian) ? Encoding.BigEndianUnicode : Encoding.Unicode;
            return encoding.GetBytes(text ?? "");
        }

        /// <summary>
        /// Returns the text of UTF-16 bytes in the given byte order, without trailing zero
        /// characters. With <paramref name="bSwapEndianess"/> the bytes are read in the opposite
        /// byte order.
        /// </summary>
        public static string ByteArrayToUnicodeString(byte[] bytes, bool bSwapEndianess, Endianess endianess)
        {
            if (bytes == null)
                return "";

            bool isBigEndian = (endianess == Endianess.BigEndian) != bSwapEndianess;
            Encoding encoding = isBigEndian ? Encoding.BigEndianUnicode : Encoding.Unicode;
            return encoding.GetString(bytes).TrimEnd('\0');
        }

        #endregion Texts

        #region Hex strings

        /// <summary>
        /// Returns the bytes as a hex string (two upper-case digits per byte) with the most
        /// significant byte first: bytes in little endian order are written from the last to the
        /// first.
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes, bool isBigEndian)
        {
            if (bytes == null)
                return "";

            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = isBigEndian ? bytes[i] : bytes[bytes.Length - 1 - i];
                sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reverse of <see cref="ByteArrayToHexString"/>: returns the bytes of a hex string (most
        /// significant byte first) in the given byte order; null if the string is no hex string.
        /// </summary>
        public static byte[] HexStringToByteArray(string hexString, Endianess endianess)
        {
            if (hexString == null || hexString.Length % 2 != 0)
                return null;

            int count = hexString.Length / 2;
            byte[] arrBytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                byte b;
                if (!byte.TryParse(hexString.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b))
                    return null;
                arrBytes[(endianess == Endianess.BigEndian) ? i : count - 1 - i] = b;
            }
            return arrBytes;
        }

        #endregion Hex strings

        #region Time stamps

        private static readonly DateTime m_dtUnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Returns a time as unix time stamp bytes: the milliseconds since 1970-01-01 UTC as 8-byte
        /// integer in the given byte order. Local and unspecified times are taken as local resp.
        /// UTC time.
        /// </summary>
        public static byte[] GetUnixTimeStampBytes(DateTime timeStamp, Endianess endianess)
        {
            return GetUnixTimeStampBytes(timeStamp, endianess == Endianess.BigEndian);
        }

        /// <summary>
        /// Same as the overload with <see cref="Endianess"/>; <paramref name="isBigEndian"/> gives
        /// the byte order.
        /// </summary>
        public static byte[] GetUnixTimeStampBytes(DateTime timeStamp, bool isBigEndian)
        {
            DateTime utc = (timeStamp.Kind == DateTimeKind.Local) ? timeStamp.ToUniversalTime() : DateTime.SpecifyKind(timeStamp, DateTimeKind.Utc);
            long milliseconds = (long)Math.Round((utc - m_dtUnixEpoch).TotalMilliseconds);
            return ConvertToBytesFrom(milliseconds, isBigEndian);
        }

        /// <summary>
        /// Returns the UTC time of unix time stamp bytes: 8 bytes are milliseconds, 4 bytes
        /// seconds since 1970-01-01 UTC, in the given byte order. Returns null for other lengths
        /// and for times out of range.
        /// </summary>
        public static DateTime? GetTimestampFromBytes(byte[] bytes, Endianess endianess)
        {
            return GetTimestampFromBytes(bytes, endianess == Endianess.BigEndian);
        }

        /// <summary>
        /// Same as the overload with <see cref="Endianess"/>; <paramref name="isBigEndian"/> gives
        /// the byte order.
        /// </summary>
        public static DateTime? GetTimestampFromBytes(byte[] bytes, bool isBigEndian)
        {
            if (bytes == null)
                return null;

            try
            {
                if (bytes.Length == 8)
                    return m_dtUnixEpoch.AddMilliseconds(ConvertBytesTo<long>(bytes, 0, isBigEndian));
                if (bytes.Length == 4)
                    return m_dtUnixEpoch.AddSeconds(ConvertBytesTo<uint>(bytes, 0, isBigEndian));
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            return null;
        }

        #endregion Time stamps
    }
}
