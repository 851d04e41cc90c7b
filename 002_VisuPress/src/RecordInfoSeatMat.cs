/*
 * Record info for seat-mat recordings: a RecordInfo whose constructors each set RecordInfoTypeId
 * to the SeatMat sensor type name after any base setup.
 */
using DC = MasterDataComponents;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;


namespace VisuPress
{
  public class RecordInfoSeatMat : RecordInfo
  {
    /// <summary>
    /// Starts an empty record: the current format version, no record file, empty label strings, and
    /// IsInitialized false.
    /// </summary>
    public RecordInfoSeatMat() : base()
    {
      m_Version = RecordInfo.FORMATVERSION;
      RecordInfoTypeId = VisuPressSensorType.SeatMat.Stringified();
      RecordFile = null;
      RecordDateTimeLabel = "";
      MasterDataDisplayString = "";
      RemarksShortString = "";

      IsInitialized = false;
    }

    /// <summary>
    /// Path and display strings go to the base constructor; the type id set afterwards overrides
    /// any value the base assigned.
    /// </summary>
    public RecordInfoSeatMat(string recordFilePathname, string masterDataFullDisplayString = "", string remarksShortString = "") : base(recordFilePathname, masterDataFullDisplayString, remarksShortString)
    {
      RecordInfoTypeId = VisuPressSensorType.SeatMat.Stringified();
    }

    /// <summary>
    /// Because the type id is set after the base copy, copying any RecordInfo through this
    /// constructor tags the result as SeatMat.
    /// </summary>
    public RecordInfoSeatMat(RecordInfo other) : base(other)
    {
      RecordInfoTypeId = VisuPressSensorType.SeatMat.Stringified();
    }

  }

}
