/*
 * Names the kinds a connection manager can serve: setup or one of three device families, numbered
 * 0 to 3 with matching labels.
 */
using FtdiCommunication;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using TT_FTD2XX_NET;

namespace VisuPress
{
  public enum ConnectionManagerType
  {
    [Description("Setup")]
    Setup = 0,
    [Description("PlantaPress")]
    PlantaPress = 1,
    [Description("SeatMat")]
    SeatMat = 2,
    [Description("BedMat")]
    BedMat = 3
  }

}
