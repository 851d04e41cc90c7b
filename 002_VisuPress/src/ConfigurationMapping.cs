/*
 * Defines data-contract enums for device hardware versions and side sub-types; all three have
 * Unknown as -1 and a Description label for each member.
 */
using FtdiCommunication;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace VisuPress
{
  [DataContract]
  public enum PlantaPressHWVersion
  {
    [Description("Unknown")]
    Unknown = -1,
    /// <summary>
    /// The number joins major and minor digits: 2v0 is 20, 2v1 is 21 and 3v0 is 30.
    /// </summary>
    [Description("2v0")]
    v20 = 20,
    [Description("2v1")]
    v21 = 21,
    [Description("3v0")]
    v30 = 30,
  }

  [DataContract]
  public enum PlantaPressSubTypes
  {
    [Description("Unknown")]
    Unknown = -1,
    [Description("Left")]
    Left = 0,
    [Description("Right")]
    Right = 1,
    /// <summary>
    /// None is 2, after Left and Right, and is kept apart from Unknown.
    /// </summary>
    [Description("None")]
    None = 2
  }

  [DataContract]
  public enum PlantaPressCC_HWVersion
  {
    [Description("Unknown")]
    Unknown = -1,
    [Description("v1.0")]
    v1 = 1,
    [Description("v2.0")]
    v2 = 2
  }

}
