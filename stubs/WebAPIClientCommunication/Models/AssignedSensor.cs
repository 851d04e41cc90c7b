// Stand-in for the device calls of the web-API client library WebAPIClientCommunication: the
// sensor a client reports as assigned to it. No device is ever reached, so none is reported.
using System;

namespace WebAPIClientCommunication.Models
{
    /// <summary>
    /// A sensor assigned to a client.
    /// </summary>
    public class AssignedSensor
    {
        /// <summary>Id of the sensor.</summary>
        public int Id { get; set; }
        /// <summary>Name of the sensor.</summary>
        public string Name { get; set; }
        /// <summary>Sensor type.</summary>
        public int SensorType { get; set; }
        /// <summary>Firmware type of the sensor.</summary>
        public int Type { get; set; }
        /// <summary>Hardware version.</summary>
        public string HardwareVersion { get; set; }
        /// <summary>Serial number.</summary>
        public string SerialNumber { get; set; }
        /// <summary>Time of the last calibration.</summary>
        public DateTime LastCalibrated { get; set; }
    }
}
