/*
 * Builds the localized captions for the version-information view and turns the sensor type and
 * sub-type bytes read from a device into the sensor state shown there. Each label property fills a
 * resource format string on every read, using another resource string or the current sensor label.
 * SetSensorTypeInfo decodes two-byte values with the connection's endianness. It then writes the
 * single-sensor flag, position text, image and label for sensor 0 or 1. ResetMasterInfo puts the
 * master text fields back to the "?" placeholder and clears both single-sensor flags.
 */
using System;
using Helpers.Extensions;
using VisuPress.Configuration;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Extensions;
using VisuPress.Logging;

namespace VisuPress
{
  #region DEVICE DEVICE INFORMATION

  public partial class Settings
  {
    #region CONSTANTS (INTERNAL)

    #region N/A

    #endregion

    #endregion
    #region PROPERTIES

    /// <summary>
    /// The application name from resources fills the software caption template. The string is
    /// rebuilt on every get and nothing is cached.
    /// </summary>
    public string VersionInfoSoftwareLabel
    {
      get
      {
        return string.Format(GetPageStringResource("VersionSWInfoLabel_Text"), GetPageStringResource("VisuPressName"));
      }
    }
    /// <summary>
    /// The master caption takes the ADDRESS_0 resource. Client0 takes ADDRESS_1 and Client1 takes
    /// ADDRESS_2, one above their own number.
    /// </summary>
    public string VersionInfoMasterLabel
    {
      get
      {
        return string.Format(GetPageStringResource("VersionMasterInfoLabel_Text"), GetPageStringResource("UpdateInfoString_ADDRESS_0"));
      }
    }
    public string VersionInfoClient0Label
    {
      get
      {
        return string.Format(GetPageStringResource("VersionClientInfoLabel_Text"), GetPageStringResource("UpdateInfoString_ADDRESS_1"));
      }
    }
    public string VersionInfoClient1Label
    {
      get
      {
        return string.Format(GetPageStringResource("VersionClientInfoLabel_Text"), GetPageStringResource("UpdateInfoString_ADDRESS_2"));
      }
    }
    /// <summary>
    /// Sensor0Label is the first format argument and the ADDRESS_1 text is the second. The caption
    /// therefore shows whatever label SetSensorTypeInfo last wrote, and it shares its address text
    /// with Client0.
    /// </summary>
    public string VersionInfoSensor0Label
    {
      get
      {
        return string.Format(GetPageStringResource("VersionSensorInfoLabel_Text"),
          Sensor0Label,
          GetPageStringResource("UpdateInfoString_ADDRESS_1"));
      }
    }
    public string VersionInfoSensor1Label
    {
      get
      {
        return string.Format(GetPageStringResource("VersionSensorInfoLabel_Text"),
          Sensor1Label,
          GetPageStringResource("UpdateInfoString_ADDRESS_2"));
      }
    }
    /// <summary>
    /// Both firmware captions use one template and differ only in the target resource passed in.
    /// </summary>
    public string VersionInfoFWLabel_Comm
    {
      get
      {
        return string.Format(GetPageStringResource("VersionInfoFWTargetLabel"), GetPageStringResource("UpdateInfoString_TARGET_Comm"));
      }
    }
    public string VersionInfoFWLabel_uC
    {
      get
      {
        return string.Format(GetPageStringResource("VersionInfoFWTargetLabel"), GetPageStringResource("UpdateInfoString_TARGET_uC"));
      }
    }
    #endregion
    #region INTERNAL PROPERTIES
    /// <summary>
    /// Only a two-byte type value is decoded; any other length returns with nothing changed, and so
    /// does a sensorIndex other than 0 or 1. An edge type sets the flag false, and a two-byte
    /// sub-type then picks the position and image. Either seat-mat type sets the flag true, but
    /// only the plain seat-mat type sets an image. A type matching no case leaves flag, position
    /// and image as they were but still gets a label.
    /// </summary>
    private void SetSensorTypeInfo(int sensorIndex, byte[] arrSensorType, byte[] arrSensorSubType)
    {
      if (arrSensorType.Length != 2)
        return;

      // The bytes are read as a signed 16-bit value in the device's byte order and cast straight
      // to the enum, so a number with no enum member passes through unchanged.
      VisuPressSensorType sensorType = (VisuPressSensorType)TransferData.ConvertBytesTo<Int16>(arrSensorType, 0, ConnectionManager.DeviceSetup.CommunicationEndianess);

      if (sensorIndex == 0)
      {
        switch (sensorType)
        {
          case VisuPressSensorType.VisuPressSensorType_PressureEdge_1D:
          case VisuPressSensorType.VisuPressSensorType_PressureEdge_2D:
            IsSingleSensor0 = false;

            if (arrSensorSubType.Length == 2)
            {
              // Reading as Int16 and casting to UInt16 keeps the 16 bits in the default unchecked
              // context, so bytes that decode to -1 compare as 65535.
              UInt16 sensorSubType = (UInt16)TransferData.ConvertBytesTo<Int16>(arrSensorSubType, 0, ConnectionManager.DeviceSetup.CommunicationEndianess);
              switch (sensorSubType)
              {
                case (UInt16)VisuPressSensorOppositeSide.VisuPressSensorOppositeSide_Left:
                  Sensor0Pos = GetPageStringResource("SensorPosLeft");
                  Sensor0Image = Helpers.ImageUtil.GetImageSourceFromResource("sensor_left_found.png", AssemblyName);
                  break;

                case (UInt16)VisuPressSensorOppositeSide.VisuPressSensorOppositeSide_Right:
                  Sensor0Pos = GetPageStringResource("SensorPosRight");
                  Sensor0Image = Helpers.ImageUtil.GetImageSourceFromResource("sensor_right_found.png", AssemblyName);
                  break;

                // Any other sub-type, including the NA side value, shows the "?" placeholder and
                // leaves the previous image in place.
                default:
                  Sensor0Pos = m_strInfoDefault;
                  break;
              }
            }
            break;

          case VisuPressSensorType.VisuPressSensorType_SeatMatPressure:
            IsSingleSensor0 = true;
            Sensor0Image = Helpers.ImageUtil.GetImageSourceFromResource("sensor_seatmat.png", AssemblyName);
            break;

          case VisuPressSensorType.VisuPressSensorType_SeatMatPressureSection:
            IsSingleSensor0 = true;
            break;
        }
        // The label is the type's stringified name plus " Sensor" for every type, whether a case
        // matched or not.
        Sensor0Label = sensorType.Stringified() + " Sensor";
        return;
      }
      else if (sensorIndex == 1)
      {
        switch (sensorType)
        {
          case VisuPressSensorType.VisuPressSensorType_PressureEdge_1D:
          case VisuPressSensorType.VisuPressSensorType_PressureEdge_2D:
            IsSingleSensor1 = false;

            if (arrSensorSubType.Length == 2)
            {
              UInt16 sensorSubType = (UInt16)TransferData.ConvertBytesTo<Int16>(arrSensorSubType, 0, ConnectionManager.DeviceSetup.CommunicationEndianess);
              // Unlike sensor 0, an NA sub-type skips the switch here, so Sensor1Pos and
              // Sensor1Image keep their earlier values instead of getting the placeholder.
              if (sensorSubType != (UInt16)VisuPressSensorOppositeSide.VisuPressSensorOppositeSide_NA)
              {
                switch (sensorSubType)
                {
                  case (UInt16)VisuPressSensorOppositeSide.VisuPressSensorOppositeSide_Left:
                    Sensor1Pos = GetPageStringResource("SensorPosLeft");
                    Sensor1Image = Helpers.ImageUtil.GetImageSourceFromResource("sensor_left_found.png", AssemblyName);
                    break;

                  case (UInt16)VisuPressSensorOppositeSide.VisuPressSensorOppositeSide_Right:
                    Sensor1Pos = GetPageStringResource("SensorPosRight");
                    Sensor1Image = Helpers.ImageUtil.GetImageSourceFromResource("sensor_right_found.png", AssemblyName);
                    break;

                  default:
                    Sensor1Pos = m_strInfoDefault;
                    break;
                }
              }
            }
            break;

          case VisuPressSensorType.VisuPressSensorType_SeatMatPressure:
            IsSingleSensor1 = true;
            Sensor1Image = Helpers.ImageUtil.GetImageSourceFromResource("sensor_seatmat.png", AssemblyName);
            break;

          case VisuPressSensorType.VisuPressSensorType_SeatMatPressureSection:
            IsSingleSensor1 = true;
            break;
        }
        Sensor1Label = sensorType.Stringified() + " Sensor";
        return;
      }
    }
    #region MASTER INFO

    /// <summary>
    /// The setter raises the change notification on every assignment, even when the value is
    /// unchanged.
    /// </summary>
    public bool MasterVisible
    {
      get { return m_bMasterVisible; }
      set
      {
        m_bMasterVisible = value;
        NotifyPropertyChanged("MasterVisible");
      }
    }

    /// <summary>
    /// The master becomes visible and its six text fields show "?" until fresh values are written.
    /// Both sensor flags return to false, the same state an edge sensor sets.
    /// </summary>
    private void ResetMasterInfo()
    {
      MasterVisible = true;

      MasterProductVersion = m_strInfoDefault;
      MasterHWVersion = m_strInfoDefault;
      MasterFWVersion_Comm = m_strInfoDefault;
      MasterSerialNumber = m_strInfoDefault;
      MasterFWVersion_Comm_BuildHash = m_strInfoDefault;
      MasterFWVersion_Comm_BuildDescription = m_strInfoDefault;

      IsSingleSensor0 = false;
      IsSingleSensor1 = false;
    }

    public bool IsSingleSensor0
    {
      get { return m_bIsSingleSensor0; }
      set
      {
        m_bIsSingleSensor0 = value;
        NotifyPropertyChanged("IsSingleSensor0");
      }
    }
    public bool IsSingleSensor1
    {
      get { return m_bIsSingleSensor1; }
      set
      {
        m_bIsSingleSensor1 = value;
        NotifyPropertyChanged("IsSingleSensor1");
      }
    }

    #endregion
    #region CLIENT0 INFO

    public bool Client0Visible
    {
      get { return m_bClient0Visible; }
      set
      {
        m_bClient0Visible = value;
        NotifyPropertyChanged("Client0Visible");
      }
    }


    #endregion
    #endregion
  }

  #endregion
}
