/*
 * Names a calibration status, present or past, with None last as 4; each Description repeats its
 * member name.
 */
using System.ComponentModel;

namespace VisuPress
{
  public enum CalibrationFlag
  {
    [Description("IsCalibrated")]
    IsCalibrated = 0,
    [Description("IsNotCalibrated")]
    IsNotCalibrated = 1,
    [Description("WasCalibrated")]
    WasCalibrated = 2,
    [Description("WasNotCalibrated")]
    WasNotCalibrated = 3,
    [Description("None")]
    None = 4
  }
}
