/*
 * Contract for a bed mat connection dialog: show it with callbacks, check a device address for
 * reconnection, and read serial numbers per device index.
 */
using System.Threading.Tasks;

namespace VisuPress
{
  public interface IBedMatConnectionSelection
  {
    Task<bool> ShowConnections( InitSelection OnInitConnections, SelectionFinished OnConnectionsFinished );
    void CloseConnections();

    Task<bool> CheckReconnectionState( ushort devAddr, bool checkSensor = false );

    byte[] ConnectedSerialNumberClient( int devIdx );
    byte[] ConnectedSerialNumberSensor( int devIdx );
  }
}
