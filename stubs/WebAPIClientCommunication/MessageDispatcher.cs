// Stand-in for the device calls of the web-API client library WebAPIClientCommunication: the
// dispatcher of messages to the devices over the network. No device is ever reached: every
// request answers that none responded (null, no metadata, not OK).
using System.Threading.Tasks;
using FtdiCommunication;
using MasterDataComponents.TackMasterDatabase.TackMDataSensors;
using Talmevio.AppConstructionKit.AppDialog;
using WebAPIClientCommunication.Models;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// Information a master reports about itself.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>Product sub type.</summary>
        public int ProductSubtype { get; set; }
    }

    /// <summary>
    /// Result of a device request.
    /// </summary>
    public class RequestResult
    {
        /// <summary>Outcome of the request.</summary>
        public OperationResult resultCode { get; set; }
    }

    /// <summary>
    /// Sends requests to the master and its clients; none is ever reached.
    /// </summary>
    public class MessageDispatcher
    {
        /// <summary>Metadata of the client on a channel: no client answers, so metaData is null.</summary>
        public Task<Client> GetClientMetaData(int nChannel = 0)
        {
            return Task.FromResult(new Client());
        }

        /// <summary>Signal strength of the client: none answers, 0.</summary>
        public Task<int> GetSignalStrength()
        {
            return Task.FromResult(0);
        }

        /// <summary>Battery charge of the client: none answers, 0.</summary>
        public Task<int> GetBatteryStatus()
        {
            return Task.FromResult(0);
        }

        /// <summary>Sensor assigned at a placement: none.</summary>
        public Task<AssignedSensor> GetSensorInfo(SensorPlacementType ePlacementType)
        {
            return Task.FromResult<AssignedSensor>(null);
        }

        /// <summary>Sensor assigned on a sensor connection: none.</summary>
        public Task<AssignedSensor> GetSensorInfo(uint nSensorConnectionId)
        {
            return Task.FromResult<AssignedSensor>(null);
        }

        /// <summary>Information of the master: none answers, null.</summary>
        public Task<DeviceInfo> GetDeviceInfo()
        {
            return Task.FromResult<DeviceInfo>(null);
        }

        /// <summary>The device registered on a channel: none.</summary>
        public T GetDevice<T>(WirelessChannel eChannel) where T : class
        {
            return null;
        }

        /// <summary>Connects the client: none answers, the result is not OK.</summary>
        public Task<RequestResult> ConnectClient()
        {
            return Task.FromResult(new RequestResult { resultCode = OperationResult.Error });
        }
    }
}
