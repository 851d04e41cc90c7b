/*
 * Seat mat connection dialog contract: show or close it, check reconnection for a device address,
 * and read serial numbers by index.
 */
using System.Threading.Tasks;

namespace VisuPress
{
  public interface ISeatMatConnectionSelection
  {
    Task<bool> ShowConnections( InitSelection OnInitConnections, SelectionFinished OnConnectionsFinished );
    void CloseConnections();

    Task<bool> CheckReconnectionState( ushort devAddr, bool checkSensor = false );

    byte[] ConnectedSerialNumberClient( int devIdx );
    byte[] ConnectedSerialNumberSensor( int devIdx );
  }
}
