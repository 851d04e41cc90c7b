// Stand-in for the maker's patient data library MasterDataComponents: the wireless sensor types and
// the check of a sensor's firmware against the master's device configurations.
using System.Collections.Generic;
using MasterDataComponents.TackMasterDatabase.TackMDataConfig;

namespace MasterDataComponents.TackMasterDatabase.TackMDataSensors
{
    /// <summary>Type of a wireless sensor.</summary>
    public enum SensorType
    {
        /// <summary>A sensor bound to a client.</summary>
        BoundSensor = 0
    }

    /// <summary>
    /// Compatibility of sensor firmware with the master's device configurations.
    /// </summary>
    public class SensorProductTypeHelper
    {
        #region Properties

        /// <summary>The helper.</summary>
        public static SensorProductTypeHelper Instance { get; } = new SensorProductTypeHelper();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns 1 when a configured device is compatible with the sensor version and sets the
        /// version it needs; with no configured device none is, so 0 and the version is left as is.
        /// </summary>
        public int EvaluateCompatibelity(List<TackMasterConfiguration.TackMDevicesClient> listDevices, uint uSensorVersion, ref int nMajor, ref int nMinor, ref int nBugFix)
        {
            return 0;
        }

        #endregion Methods
    }
}
