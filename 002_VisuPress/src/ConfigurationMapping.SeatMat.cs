/*
 * Lists seat mat hardware versions, sub-types and sizes as data-contract enums whose Description
 * gives a display label, with Unknown as -1 where present.
 */
using FtdiCommunication;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace VisuPress
{
  [DataContract]
  public enum SeatMatHWVersions
  {
    [Description("0v1")]
    v0v1 = 0,
    [Description("v2.0")]
    v2v0 = 2
  }

  [DataContract]
  public enum SeatMatSubTypes
  {
    [Description("Square")]
    Square = 0,
    [Description("Unknown")]
    Unknown = -1,
  }

  [DataContract]
  public enum SeatMatVariants
  {
    [Description("Unknown")]
    Unknown = -1,
    [Description("Size370x370")]
    Size370x370 = 0, // 370x370
    [Description("Size480x480")]
    Size480x480 = 4848, // 480x480
    [Description("Size500x500")]
    Size500x500 = 5050,
  }
}
