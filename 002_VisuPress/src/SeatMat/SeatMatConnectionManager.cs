/*
 * Provides one process-wide connection manager for seat-mat devices. It is created lazily with
 * double-checked locking, and its constructor sets the internal record file name prefix from
 * application settings.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using System;

namespace VisuPress.SeatMat
{
    public class SeatMatConnectionManager : MatrixConnectionManager<DeviceSetInfo_SeatMat>
    {
        #region Singleton

        private volatile static SeatMatConnectionManager m_instance;
        private static object syncRoot = new Object();

        public SeatMatConnectionManager(uint nConnectionCount) : base(nConnectionCount)
        {
            InternalRecordFileNamePrefix = Properties.Settings.Default.SeatMat_InternalRecordFileNamePrefix;
        }

        /// <summary>
        /// The first call fixes the connection count. Later calls return the stored instance and
        /// ignore their nConnectionCount. The volatile field lets the unlocked check see only a
        /// fully constructed instance.
        /// </summary>
        public static MatrixConnectionManager<DeviceSetInfo_SeatMat> GetInstance(uint nConnectionCount)
        {
            if (m_instance == null)
            {
                lock (syncRoot)
                {
                    if (m_instance == null)
                    {
                        m_instance = new SeatMatConnectionManager(nConnectionCount);
                    }
                }
            }

            return m_instance;
        }

        #endregion Singleton
    }
}
