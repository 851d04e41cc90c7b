/*
 * Reads version, hardware, serial and calibration data from the USB master, two clients and their
 * two sensors, and shows it on the settings page. It can also build a firmware-update report from
 * that data. The check first makes sure a USB master is selected, picking the first FTDI device
 * found if none is set. It then queries each device in turn: master, client 0, client 1, sensor 0
 * and sensor 1. Each block clears its display fields, copies the properties the device returned
 * and marks the block visible. When the check runs after an update, the new versions are compared
 * with each recorded update operation and the result is shown in a dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using FtdiCommunication;
using MasterDataComponents.DataManagement.MasterData;
using Microsoft.WindowsAPICodePack.DirectX;
using Newtonsoft.Json;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Common;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPress.Plugins.VisuPressPluginSport.Ski;
using VisuPressBaseComponents.AppComponents;
using static VisuPress.Settings;

namespace VisuPress;

public partial class Settings : VisuPressPageBase, IVisuPressPage, Talmevio.AppConstructionKit.AppPage.ITranslation
{
    #region Private Methods
    /// <summary>
    /// Runs as one wait-screen-guarded sequence: USB master selection, five device queries, then
    /// the optional update report. With asUpdateVerification true, the values just read are the
    /// reference for judging each entry in ConnectionManager.DeviceSetup.Update.UpdateOperations.
    /// Any exception is caught and logged, and the wait screen is always hidden, so callers never
    /// see a throw from here.
    /// </summary>
    private async Task<bool> CheckDeviceVersions(bool asUpdateVerification)
    {
        // Nothing below reassigns result, so the method returns false on every path, including
        // after a caught exception.
        bool result = false;
        try
        {
            // The wait screen is shown before any USB or radio traffic, because the property
            // queries below are awaited one after another and can take a while.
            await ShowWaitScreen(GetPageStringResource("WaitScreenMessageDeviceVersionCheck"));

            // When a USB master is already selected, enumeration and selection are skipped and the
            // queries go straight to that master.
            bool usbDeviceFound = ConnectionManager.Connection.Master.IsCurrentUSBMasterSet;
            if (!usbDeviceFound)
            {
                // Prüfen ob eine neue HW gefunden wurde und ob master.CurrentUSBMaster immer noch blockiert ist
                List<FTDI_USBDeviceInfo> usbDevices = ConnectionManager.Connection.Master.GetFTDIUSBDevices();
                // A blocked current master is disposed before the selection attempt, so
                // SetCurrentUSBMaster starts from no master rather than the blocked one. Only the
                // first enumerated device is tried; with zero devices usbDeviceFound stays false
                // and every device query is skipped.
                if (ConnectionManager.Connection.Master.IsCurrentUSBMasterBlocked)
                {
                    ConnectionManager.Connection.Master.DisposeCurrentUSBMaster();
                }

                // Versuch CurrentUSBMaster zu setzen, funktioniert nur, wenn USB Master-Port vorhanden ist
                usbDeviceFound = usbDevices.Count >= 1 ? await ConnectionManager.Connection.Master.SetCurrentUSBMaster(usbDevices[0]) : false;
            }

            // Without a usable USB master the page fields are not reset or changed at all; the
            // method goes straight to the finally block.
            if (usbDeviceFound)
            {
                // The reset runs before the query, and fields below are only written for keys
                // present in the reply. A null or empty reply therefore leaves the master fields
                // as the reset set them, and MasterVisible is not set to true.
                ResetMasterInfo();
                // The master is addressed by the PnP device id of the selected USB master; the
                // clients and sensors below go through the same id plus a client address.
                Dictionary<ushort, byte[]> devProps = await ConnectionManager.DeviceSetup.Master.GetMasterDeviceProperties(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId);
                // Null and an empty dictionary are treated alike: no field is copied and the block
                // stays hidden.
                if (devProps is not null && devProps.Count > 0)
                {
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_PRODUCTVERSION))
                    {
                        // Every text property is decoded with ByteArrayToString using the
                        // communication endianness of DeviceSetup, so all devices use the same
                        // decoding. A key missing from the reply leaves the field as the reset
                        // left it.
                        MasterProductVersion = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_PRODUCTVERSION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_HWVERSION))
                    {
                        MasterHWVersion = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_HWVERSION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE))
                    {
                        MasterFWVersion_Comm = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_SERIALNUMBER))
                    {
                        MasterSerialNumber = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_SERIALNUMBER], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDHASH))
                    {
                        MasterFWVersion_Comm_BuildHash = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDHASH], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDDESCRIPTION))
                    {
                        MasterFWVersion_Comm_BuildDescription = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDDESCRIPTION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    // Visibility is set once the reply has any entry at all, even when none of the
                    // keys checked above is present.
                    MasterVisible = true;
                }

                // Client 0 is read via the address ClientAddressFromIndex(0). Unlike the master,
                // it also reports microcontroller firmware version, build hash and build
                // description.
                ResetClient0Info();
                // devProps is reused for each device, so each reply replaces the previous one
                // before it is checked.
                devProps = await ConnectionManager.DeviceSetup.Clients.GetClientDeviceProperties(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, ConnectionManager.Connection.Clients.ClientAddressFromIndex(0));
                if (devProps is not null && devProps.Count > 0)
                {
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_PRODUCTVERSION))
                    {
                        Client0ProductVersion = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_PRODUCTVERSION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_HWVERSION))
                    {
                        Client0HWVersion = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_HWVERSION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE))
                    {
                        Client0FWVersion_Comm = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC))
                    {
                        Client0FWVersion_uC = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_SERIALNUMBER))
                    {
                        Client0SerialNumber = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_SERIALNUMBER], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDHASH))
                    {
                        Client0FWVersion_Comm_BuildHash = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDHASH], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDDESCRIPTION))
                    {
                        Client0FWVersion_Comm_BuildDescription = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDDESCRIPTION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDHASH))
                    {
                        Client0FWVersion_uC_BuildHash = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDHASH], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDDESCRIPTION))
                    {
                        Client0FWVersion_uC_BuildDescription = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDDESCRIPTION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    // Battery and signal come from GetSOCI and GetRSSI by index, not from the
                    // property reply, and are stored as their ToString text.
                    Client0Battery = ConnectionManager.Connection.Clients.GetSOCI(0).ToString();
                    Client0Signal = ConnectionManager.Connection.Clients.GetRSSI(0).ToString();
                    Client0Visible = true;
                }

                // Client 1 is the same sequence as client 0, with index 1 for the address, battery
                // and signal.
                ResetClient1Info();
                devProps = await ConnectionManager.DeviceSetup.Clients.GetClientDeviceProperties(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, ConnectionManager.Connection.Clients.ClientAddressFromIndex(1));
                if (devProps is not null && devProps.Count > 0)
                {
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_PRODUCTVERSION))
                    {
                        Client1ProductVersion = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_PRODUCTVERSION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_HWVERSION))
                    {
                        Client1HWVersion = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_HWVERSION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE))
                    {
                        Client1FWVersion_Comm = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC))
                    {
                        Client1FWVersion_uC = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_SERIALNUMBER))
                    {
                        Client1SerialNumber = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_SERIALNUMBER], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDHASH))
                    {
                        Client1FWVersion_Comm_BuildHash = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDHASH], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDDESCRIPTION))
                    {
                        Client1FWVersion_Comm_BuildDescription = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDDESCRIPTION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDHASH))
                    {
                        Client1FWVersion_uC_BuildHash = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDHASH], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDDESCRIPTION))
                    {
                        Client1FWVersion_uC_BuildDescription = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDDESCRIPTION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    Client1Battery = ConnectionManager.Connection.Clients.GetSOCI(1).ToString();
                    Client1Signal = ConnectionManager.Connection.Clients.GetRSSI(1).ToString();
                    Client1Visible = true;
                }

                // Sensor 0 is reached through client 0's address; its properties use the
                // PROP_SENSOR_* keys instead of PROP_DEVICE_*.
                ResetSensor0Info();
                // The serial number is fetched once on its own; the result only gates the block
                // below, while the displayed serial comes from the full property reply.
                byte[] rawSerial = await ConnectionManager.DeviceSetup.Sensors.GetSensorDeviceProperty(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, ConnectionManager.Connection.Clients.ClientAddressFromIndex(0), BaseConstants.PROP_SENSOR_SERIALNUMBER);
                byte[] rawSerialDevProp = rawSerial;
                devProps = await ConnectionManager.DeviceSetup.Sensors.GetSensorDeviceProperties(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, ConnectionManager.Connection.Clients.ClientAddressFromIndex(0));
                // The sensor block is filled only when the single serial read returned bytes and
                // the full property read returned a non-empty dictionary; either failing keeps the
                // block hidden.
                if (rawSerialDevProp is not null && devProps is not null && devProps.Count > 0)
                {
                    // Type and subtype are passed together to SetSensorTypeInfo with the sensor
                    // index, so one of them without the other sets no type info.
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_TYPE) && devProps.ContainsKey(BaseConstants.PROP_SENSOR_SUBTYPE))
                    {
                        SetSensorTypeInfo(0, devProps[BaseConstants.PROP_SENSOR_TYPE], devProps[BaseConstants.PROP_SENSOR_SUBTYPE]);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_PRODUCTVERSION))
                    {
                        Sensor0ProductVersion = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_SENSOR_PRODUCTVERSION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_HWVERSION))
                    {
                        Sensor0HWVersion = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_SENSOR_HWVERSION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_SERIALNUMBER))
                    {
                        Sensor0SerialNumber = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_SENSOR_SERIALNUMBER], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_MODEL))
                    {
                        // The model is read as a signed 16-bit value from offset 0 and cast to
                        // UInt16, so -1 becomes 65535. For sensor 0 any value, 65535 included, is
                        // cast to ShoeSize and turned into text.
                        UInt16 model = (UInt16)TransferData.ConvertBytesTo<Int16>(devProps[BaseConstants.PROP_SENSOR_MODEL], 0, ConnectionManager.DeviceSetup.CommunicationEndianess);
                        // The enum cast does not check that the number is a defined ShoeSize
                        // member; Stringified receives whatever value the cast produced.
                        Sensor0Size = ((FtdiCommunication.MatrixSensor.Pressure.ShoeSize)model).Stringified();
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_LASTCALIBRATED))
                    {
                        // The timestamp uses CommunicationIsBigEndian rather than
                        // CommunicationEndianess; when no DateTime can be built the field keeps
                        // its reset value.
                        DateTime? dt = TransferData.GetTimestampFromBytes(devProps[BaseConstants.PROP_SENSOR_LASTCALIBRATED], ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                        if (dt.HasValue)
                        {
                            Sensor0LastCalibrated = dt.Value.AsTimestampString();
                        }
                    }
                    Sensor0Visible = true;
                }

                // Sensor 1 repeats the sensor 0 sequence through client 1's address, with one
                // added check on the model value.
                ResetSensor1Info();
                rawSerial = await ConnectionManager.DeviceSetup.Sensors.GetSensorDeviceProperty(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, ConnectionManager.Connection.Clients.ClientAddressFromIndex(1), BaseConstants.PROP_SENSOR_SERIALNUMBER);
                rawSerialDevProp = rawSerial;
                devProps = await ConnectionManager.DeviceSetup.Sensors.GetSensorDeviceProperties(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, ConnectionManager.Connection.Clients.ClientAddressFromIndex(1));
                // Same gate as for sensor 0: serial bytes present and a non-empty property reply.
                if (rawSerialDevProp is not null && devProps is not null && devProps.Count > 0)
                {
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_TYPE) && devProps.ContainsKey(BaseConstants.PROP_SENSOR_SUBTYPE))
                    {
                        SetSensorTypeInfo(1, devProps[BaseConstants.PROP_SENSOR_TYPE], devProps[BaseConstants.PROP_SENSOR_SUBTYPE]);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_PRODUCTVERSION))
                    {
                        Sensor1ProductVersion = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_SENSOR_PRODUCTVERSION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_HWVERSION))
                    {
                        Sensor1HWVersion = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_SENSOR_HWVERSION], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_SERIALNUMBER))
                    {
                        Sensor1SerialNumber = TransferData.ByteArrayToString(devProps[BaseConstants.PROP_SENSOR_SERIALNUMBER], true, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_MODEL))
                    {
                        // Read the same way as sensor 0: signed 16-bit at offset 0, then cast to
                        // UInt16.
                        UInt16 model = (UInt16)TransferData.ConvertBytesTo<Int16>(devProps[BaseConstants.PROP_SENSOR_MODEL], 0, ConnectionManager.DeviceSetup.CommunicationEndianess);
                        // A raw -1 arrives here as 65535 = UInt16.MaxValue; that value is skipped,
                        // so Sensor1Size keeps what ResetSensor1Info set.
                        if (model != UInt16.MaxValue)
                        {
                            Sensor1Size = ((FtdiCommunication.MatrixSensor.Pressure.ShoeSize)model).Stringified();
                        }
                    }
                    if (devProps.ContainsKey(BaseConstants.PROP_SENSOR_LASTCALIBRATED))
                    {
                        DateTime? dt = TransferData.GetTimestampFromBytes(devProps[BaseConstants.PROP_SENSOR_LASTCALIBRATED], ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                        if (dt.HasValue)
                        {
                            Sensor1LastCalibrated = dt.Value.AsTimestampString();
                        }
                    }
                    Sensor1Visible = true;
                }

                // Nur bei Update
                if (asUpdateVerification)
                {
                    // The report text is built up one operation at a time and then inserted into
                    // the dialog message.
                    string verificationResult = "";
                    // A value of -1 leads to the user-cancel text below instead of a per-operation
                    // list; any other value, 0 included, lists every recorded operation.
                    if (m_nFailedUpdateOperations != -1)
                    {
                        // Operations are reported in list order, one entry each, whatever their
                        // address or state.
                        for (int i = 0; i < ConnectionManager.DeviceSetup.Update.UpdateOperations.Count; i++)
                        {
                            UpdateOperation uo = ConnectionManager.DeviceSetup.Update.UpdateOperations[i];
                            // Parse result code
                            string errorCode = $" ({uo.ErrorCode.ToString()})";
                            // The default is the unknown-result text. It stays when the address
                            // matches neither the master nor client 0 or 1, when the state is none
                            // of the four handled, or when a succeeded operation has an unhandled
                            // TargetId.
                            string res = GetPageStringResource("UpdateResultUnknown");
                            // For the master only a succeeded "Comm" target is compared; a
                            // succeeded operation with another target stays unknown.
                            if (uo.Address == WifiCommunicationBase.ADDR_MASTER)
                            {
                                if (uo.State == UpdateOperation.OperationState.FinishedSucceeded)
                                {
                                    // Success is judged against the version just read back.
                                    // Example: uo.Version "1.2.0" and MasterFWVersion_Comm "1.2.0"
                                    // gives succeeded; a read-back of "1.1.0" gives failed plus
                                    // the error code in brackets.
                                    if (uo.TargetId == "Comm")
                                    {
                                        if (uo.Version == MasterFWVersion_Comm)
                                        {
                                            res = GetPageStringResource("UpdateResultSucceeded");
                                        }
                                        else
                                        {
                                            res = GetPageStringResource("UpdateResultFailed") + errorCode;
                                        }
                                    }
                                }
                                else if (uo.State == UpdateOperation.OperationState.FinishedFailed)
                                {
                                    res = GetPageStringResource("UpdateResultFailed") + errorCode;
                                }
                                else if (uo.State == UpdateOperation.OperationState.Canceled)
                                {
                                    res = GetPageStringResource("UpdateResultCanceled");
                                }
                                else if (uo.State == UpdateOperation.OperationState.Avoided)
                                {
                                    res = GetPageStringResource("UpdateResultAvoided");
                                }
                            }
                            else if (uo.Address == ConnectionManager.Connection.Clients.ClientAddressFromIndex(0))
                            {
                                // For clients the state handling matches the master, but both
                                // "Comm" and "uC" targets are compared, each against its own
                                // read-back field.
                                if (uo.State == UpdateOperation.OperationState.FinishedSucceeded)
                                {
                                    if (uo.TargetId == "Comm")
                                    {
                                        // A client field still equal to m_strInfoDefault also
                                        // counts as success. That is the case when the field was
                                        // not overwritten above, for example when the client
                                        // returned no reply after the update.
                                        if (uo.Version == Client0FWVersion_Comm || Client0FWVersion_Comm == m_strInfoDefault)
                                        {
                                            res = GetPageStringResource("UpdateResultSucceeded");
                                        }
                                        else
                                        {
                                            res = GetPageStringResource("UpdateResultFailed") + errorCode;
                                        }
                                    }

                                    // This is a separate if, not else-if, but one operation has a
                                    // single TargetId, so at most one of the two comparisons sets
                                    // res.
                                    if (uo.TargetId == "uC")
                                    {
                                        if (uo.Version == Client0FWVersion_uC || Client0FWVersion_uC == m_strInfoDefault)
                                        {
                                            res = GetPageStringResource("UpdateResultSucceeded");
                                        }
                                        else
                                        {
                                            res = GetPageStringResource("UpdateResultFailed") + errorCode;
                                        }
                                    }
                                }
                                else if (uo.State == UpdateOperation.OperationState.FinishedFailed)
                                {
                                    res = GetPageStringResource("UpdateResultFailed") + errorCode;
                                }
                                else if (uo.State == UpdateOperation.OperationState.Canceled)
                                {
                                    res = GetPageStringResource("UpdateResultCanceled");
                                }
                                else if (uo.State == UpdateOperation.OperationState.Avoided)
                                {
                                    res = GetPageStringResource("UpdateResultAvoided");
                                }
                            }
                            else if (uo.Address == ConnectionManager.Connection.Clients.ClientAddressFromIndex(1))
                            {
                                // Client 1 repeats the client 0 rules with the Client1 fields.
                                if (uo.State == UpdateOperation.OperationState.FinishedSucceeded)
                                {
                                    if (uo.TargetId == "Comm")
                                    {
                                        // As for client 0, a field still equal to m_strInfoDefault
                                        // is accepted as success.
                                        if (uo.Version == Client1FWVersion_Comm || Client1FWVersion_Comm == m_strInfoDefault)
                                        {
                                            res = GetPageStringResource("UpdateResultSucceeded");
                                        }
                                        else
                                        {
                                            res = GetPageStringResource("UpdateResultFailed") + errorCode;
                                        }
                                    }

                                    if (uo.TargetId == "uC")
                                    {
                                        if (uo.Version == Client1FWVersion_uC || Client1FWVersion_uC == m_strInfoDefault)
                                        {
                                            res = GetPageStringResource("UpdateResultSucceeded");
                                        }
                                        else
                                        {
                                            res = GetPageStringResource("UpdateResultFailed") + errorCode;
                                        }
                                    }
                                }
                                else if (uo.State == UpdateOperation.OperationState.FinishedFailed)
                                {
                                    res = GetPageStringResource("UpdateResultFailed") + errorCode;
                                }
                                else if (uo.State == UpdateOperation.OperationState.Canceled)
                                {
                                    res = GetPageStringResource("UpdateResultCanceled");
                                }
                                else if (uo.State == UpdateOperation.OperationState.Avoided)
                                {
                                    res = GetPageStringResource("UpdateResultAvoided");
                                }
                            }
                            // GetPageStringResource is passed in so the operation builds its own
                            // description from the page's localized strings. Each entry is
                            // followed by an empty line.
                            verificationResult += uo.GetInfoString(GetPageStringResource) + " => " + res + Environment.NewLine + Environment.NewLine;
                        }
                    }

                    // The closing sentence depends on m_nFailedUpdateOperations: -1 adds the
                    // cancel text, a positive count adds the finished-with-errors text, and 0 adds
                    // nothing, so the list stands alone.
                    if (m_nFailedUpdateOperations == -1)
                    {
                        verificationResult += GetPageStringResource("FirmwareUpdateCanceledByUser");
                    }
                    else if (m_nFailedUpdateOperations > 0)
                    {
                        // This text is appended after the per-operation list, so any failed
                        // entries remain visible above it.
                        verificationResult += GetPageStringResource("FirmwareUpdateFinishedWithErrors");
                    }

                    // The log entry is written before the dialog opens, so it exists even while
                    // the dialog is still waiting for the user.
                    await Logger.LogInfoAsync($"FirmwareUpdate was finished!");

                    // The resource text is used as a format string with the report as its only
                    // argument. Awaiting ShowAsync keeps the wait screen up until the dialog is
                    // closed, because the finally block runs only after that.
                    await new MessageDialog(string.Format(GetPageStringResource("FirmwareUpdateFinishedSuccessfulDialogText"), verificationResult), GetPageStringResource("FirmwareUpdateFinishedDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK).ShowAsync();

                    verificationResult = null;
                }

                rawSerial = null;
                rawSerialDevProp = null;
            }
        }
        catch (Exception ex)
        {
            // Any failure, whether USB selection, a property query or the dialog, ends the whole
            // check here. Fields already filled keep their new values; later devices keep their
            // reset or earlier values.
            await Logger.LogExceptionAsync("CheckDeviceVersions(...) failed unexpected!", ex);
        }
        finally
        {
            // This runs on success, on a skipped check when no USB master is found, and after a
            // logged exception, so the wait screen shown at the start is always hidden again.
            HideWaitScreen(false);
        }
        // Reached after the finally block on every path; the caught exception is not rethrown.
        return result;
    }
    #endregion Private Methods
}
