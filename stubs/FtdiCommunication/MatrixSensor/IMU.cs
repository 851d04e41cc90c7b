// Stand-in for the device library FtdiCommunication: IMU data types. They hold their data for
// real; no device ever sends IMU data.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FtdiCommunication.MatrixSensor.IMU
{
    #region Enums and interfaces

    /// <summary>Byte order of device data.</summary>
    public enum Endianess
    {
        LittleEndian = 0,
        BigEndian = 1
    }

    /// <summary>Objects cloned asynchronously.</summary>
    public interface ICloneableAsync<T>
    {
        /// <summary>Returns a copy.</summary>
        Task<T> Clone();
    }

    /// <summary>Records convertible to and from the binary record format.</summary>
    public interface IBinaryConvertable
    {
    }

    /// <summary>Records that carry device properties.</summary>
    public interface IDeviceProperties
    {
    }

    /// <summary>Records that carry IMU data.</summary>
    public interface IIMUInfo
    {
        /// <summary>IMU data version supported per sensor connection.</summary>
        string[] IMUSupportedVersion { get; }
    }

    #endregion Enums and interfaces

    /// <summary>
    /// Which IMU quantities a sensor sends, as a bit mask in the order of IMUValues: acceleration,
    /// angular rate, magnetic field strength, Euler angles, quaternion, linear acceleration,
    /// gravity vector, temperature.
    /// </summary>
    public class IMUDataRequest
    {
        // Stored as "BitMask" where a record keeps its IMU frames as JSON (Json.NET).
        [Newtonsoft.Json.JsonProperty("BitMask")]
        private readonly byte m_byBitMask;

        /// <summary>Requests nothing.</summary>
        public IMUDataRequest() : this(0)
        {
        }

        /// <summary>Requests the quantities of a bit mask.</summary>
        public IMUDataRequest(int nBitMask)
        {
            m_byBitMask = (byte)nBitMask;
        }

        /// <summary>The bit mask.</summary>
        public byte GetAsBitMaskByte()
        {
            return m_byBitMask;
        }

        /// <summary>True when quantity nBit is requested.</summary>
        public bool IsRequested(int nBit)
        {
            return (m_byBitMask & (1 << nBit)) != 0;
        }
    }

    /// <summary>A three-axis value.</summary>
    public class IMUVector
    {
        /// <summary>X axis.</summary>
        public float X { get; set; }
        /// <summary>Y axis.</summary>
        public float Y { get; set; }
        /// <summary>Z axis.</summary>
        public float Z { get; set; }
    }

    /// <summary>Orientation as Euler angles.</summary>
    public class IMUEulerAngles
    {
        /// <summary>Pitch.</summary>
        public float Pitch { get; set; }
        /// <summary>Roll.</summary>
        public float Roll { get; set; }
        /// <summary>Yaw.</summary>
        public float Yaw { get; set; }
    }

    /// <summary>Orientation as quaternion.</summary>
    public class IMUQuaternion
    {
        /// <summary>W.</summary>
        public float W { get; set; }
        /// <summary>X.</summary>
        public float X { get; set; }
        /// <summary>Y.</summary>
        public float Y { get; set; }
        /// <summary>Z.</summary>
        public float Z { get; set; }
    }

    /// <summary>The IMU quantities of one frame.</summary>
    public class IMUValues
    {
        /// <summary>Acceleration.</summary>
        public IMUVector Acceleration { get; set; } = new IMUVector();
        /// <summary>Angular rate.</summary>
        public IMUVector AngularRate { get; set; } = new IMUVector();
        /// <summary>Magnetic field strength.</summary>
        public IMUVector MagneticFieldStrength { get; set; } = new IMUVector();
        /// <summary>Euler angles.</summary>
        public IMUEulerAngles EulerAngles { get; set; } = new IMUEulerAngles();
        /// <summary>Quaternion.</summary>
        public IMUQuaternion Quaternion { get; set; } = new IMUQuaternion();
        /// <summary>Linear acceleration.</summary>
        public IMUVector LinearAcceleration { get; set; } = new IMUVector();
        /// <summary>Gravity vector.</summary>
        public IMUVector GravityVector { get; set; } = new IMUVector();
        /// <summary>Temperature.</summary>
        public float Temperature { get; set; }
    }

    /// <summary>
    /// One IMU frame. Its raw form holds the requested quantities in the order of IMUValues, each
    /// as little-endian floats (three per vector and angle set, four for the quaternion, one for
    /// the temperature).
    /// </summary>
    public class MatrixIMUData
    {
        private static readonly int[] m_arrFloatsPerQuantity = { 3, 3, 3, 3, 4, 3, 3, 1 };

        /// <summary>Creates an empty frame.</summary>
        public MatrixIMUData()
        {
            IsDataInitialized = new IMUDataRequest(0);
        }

        /// <summary>Creates a frame from its raw form.</summary>
        public MatrixIMUData(byte[] arrRawData, IMUDataRequest request)
        {
            IsDataInitialized = request;
            int nOffset = 0;
            for (int nBit = 0; nBit < m_arrFloatsPerQuantity.Length; nBit++)
            {
                if (!request.IsRequested(nBit))
                {
                    continue;
                }
                float[] arrValues = new float[m_arrFloatsPerQuantity[nBit]];
                for (int i = 0; i < arrValues.Length && nOffset + 4 <= arrRawData.Length; i++, nOffset += 4)
                {
                    arrValues[i] = BitConverter.ToSingle(arrRawData, nOffset);
                }
                SetQuantity(nBit, arrValues);
            }
        }

        /// <summary>The request that says which quantities the frame holds.</summary>
        public IMUDataRequest IsDataInitialized { get; }

        /// <summary>The quantities of the frame.</summary>
        public IMUValues Data { get; } = new IMUValues();

        /// <summary>Length of the raw form for a request.</summary>
        public static int GetIMURawDataByteLength(IMUDataRequest request)
        {
            int nLength = 0;
            for (int nBit = 0; nBit < m_arrFloatsPerQuantity.Length; nBit++)
            {
                if (request.IsRequested(nBit))
                {
                    nLength += m_arrFloatsPerQuantity[nBit] * sizeof(float);
                }
            }
            return nLength;
        }

        /// <summary>Length of the raw form of this frame.</summary>
        public int GetIMURawDataByteLength()
        {
            return GetIMURawDataByteLength(IsDataInitialized);
        }

        private void SetQuantity(int nBit, float[] v)
        {
            switch (nBit)
            {
                case 0: Data.Acceleration = new IMUVector { X = v[0], Y = v[1], Z = v[2] }; break;
                case 1: Data.AngularRate = new IMUVector { X = v[0], Y = v[1], Z = v[2] }; break;
                case 2: Data.MagneticFieldStrength = new IMUVector { X = v[0], Y = v[1], Z = v[2] }; break;
                case 3: Data.EulerAngles = new IMUEulerAngles { Pitch = v[0], Roll = v[1], Yaw = v[2] }; break;
                case 4: Data.Quaternion = new IMUQuaternion { W = v[0], X = v[1], Y = v[2], Z = v[3] }; break;
                case 5: Data.LinearAcceleration = new IMUVector { X = v[0], Y = v[1], Z = v[2] }; break;
                case 6: Data.GravityVector = new IMUVector { X = v[0], Y = v[1], Z = v[2] }; break;
                case 7: Data.Temperature = v[0]; break;
            }
        }
    }

    /// <summary>
    /// Waiting helpers.
    /// </summary>
    public static class EventHandling
    {
        /// <summary>Blocks until the event is set or the timeout (-1 ms: none) passes.</summary>
        public static void WaitForEvent(EventWaitHandle waitHandle, TimeSpan timeout)
        {
            waitHandle.WaitOne(timeout);
        }
    }
}
