/*
 * Supplies one shared connection manager for PlantaPress matrix devices. GetInstance creates it
 * lazily, using double-checked locking on syncRoot. The volatile field makes the finished instance
 * visible to other threads. The constructor takes the record file name prefix from application
 * settings.
 */
using FtdiCommunication.MatrixSensor;


namespace VisuPress.PlantaPress
{
    public class PlantaPressConnectionManager : MatrixConnectionManager<DeviceSetInfo_PlantaPress>
    {
        /// --- singleton implementation ---
        private static volatile PlantaPressConnectionManager m_instance;
        private static object syncRoot = new object();

        /// conctructor
        public PlantaPressConnectionManager(uint nConnectionCount) : base(nConnectionCount)
        {
            InternalRecordFileNamePrefix = Properties.Settings.Default.PlantaPress_InternalRecordFileNamePrefix;
        }

        /// singleton
        public static MatrixConnectionManager<DeviceSetInfo_PlantaPress> GetInstance(uint nConnectionCount)
        {
            if (m_instance is null)
            {
                lock (syncRoot)
                {
                    if (m_instance is null)
                    {
                        // Only the first call's nConnectionCount takes effect; later calls return
                        // the existing instance whatever count they pass.
                        m_instance = new PlantaPressConnectionManager(nConnectionCount);
                    }
                }
            }
            return m_instance;
        }
    }
}
