/*
 * Contract for a connection dialog shown with callbacks, with a reconnection check per device
 * address and client and sensor serial numbers per index.
 */
using System.Threading.Tasks;

namespace VisuPress
{
  public interface IPlantaPressConnectionSelection
  {
    Task<bool> ShowConnections( InitSelection OnInitConnections, SelectionFinished OnConnectionsFinished );
    void CloseConnections();

    Task<bool> CheckReconnectionState( ushort devAddr, bool checkSensor = false );

    byte[] ConnectedSerialNumberClient( int devIdx );
    byte[] ConnectedSerialNumberSensor( int devIdx );
  }
}
