/*
 * Shows the version, signal and battery data of the connected wireless clients and their sensors
 * on the settings page, and runs client firmware updates from it. CheckDeviceVersions gathers that
 * data through the shared MessageDispatcher into notifying properties that the page binds to, then
 * picks one of four panel layouts. UpdateFirmware compares each client's installed communication
 * firmware with the version its HTTP address reports, uploads when needed, and reports through
 * FirmwareUpdatePercentProgressCallback and FirmwareUpdateStateChanged, which disable and
 * re-enable the client panels. All button handlers share one lock-guarded flag, so only one runs
 * at a time, and m_bUpdateRunning also blocks a second firmware update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Talmevio.AppConstructionKit.AppPage;
using Helpers;

using FtdiCommunication;
using WebAPIClientCommunication;
using WebAPIClientCommunication.Models;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Media;

using MasterDataComponents.TackMasterDatabase.TackMDataConfig;
using VisuPress.Logging;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppDialog;
using MasterDataComponents.TackMasterDatabase.TackMDataSensors;
using System.Windows.Controls;

namespace VisuPress
{
    public partial class Settings : VisuPressPageBase, IVisuPressPage
    {
        /// <summary>
        /// Every device query in this file goes through this one dispatcher instance, including the
        /// signal and battery requests started on thread-pool tasks. CheckDeviceVersions creates a
        /// fresh one if the property has been set to null before it starts querying.
        /// </summary>
        private MessageDispatcher MessageDispatcher { get; set; } = new MessageDispatcher();

        /// <summary>
        /// Returns every channel 0 client field to m_strInfoDefault and hides the client. The
        /// Client0Signal and Client0Battery getters append units, so after a reset they read back
        /// as m_strInfoDefault followed by "dBm" and "%", not the bare default. The build hash
        /// setters call ToUpper on what they receive, so m_strInfoDefault must not be null. Called
        /// when no client answers, when a lone client reports a channel other than 0 or 1, and by
        /// layout 2, which shows only channel 1.
        /// </summary>
        private void ResetClient0Info()
        {
            Client0Visible = false;
            Client0ProductVersion = m_strInfoDefault;
            Client0HWVersion = m_strInfoDefault;
            Client0FWVersion_Comm = m_strInfoDefault;
            Client0FWVersion_uC = m_strInfoDefault;
            Client0SerialNumber = m_strInfoDefault;
            Client0FWVersion_Comm_BuildHash = m_strInfoDefault;
            Client0FWVersion_Comm_BuildDescription = m_strInfoDefault;
            Client0FWVersion_uC_BuildHash = m_strInfoDefault;
            Client0FWVersion_uC_BuildDescription = m_strInfoDefault;

            Client0Signal = m_strInfoDefault;
            Client0Battery = m_strInfoDefault;
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged,
        /// so each refresh in CheckDeviceVersions re-notifies the bindings.
        /// </summary>
        public bool Client1Visible
        {
            get
            {
                return m_bClient1Visible;
            }
            set
            {
                m_bClient1Visible = value;
                NotifyPropertyChanged("Client1Visible");
            }
        }

        /// <summary>
        /// Mirror of ResetClient0Info for the channel 1 client. Layout 1 also calls it, because
        /// that layout shows only the channel 0 panel, so channel 1 details shown before are
        /// cleared.
        /// </summary>
        private void ResetClient1Info()
        {
            Client1Visible = false;
            Client1ProductVersion = m_strInfoDefault;
            Client1HWVersion = m_strInfoDefault;
            Client1FWVersion_Comm = m_strInfoDefault;
            Client1FWVersion_uC = m_strInfoDefault;
            Client1SerialNumber = m_strInfoDefault;
            Client1FWVersion_Comm_BuildHash = m_strInfoDefault;
            Client1FWVersion_Comm_BuildDescription = m_strInfoDefault;
            Client1FWVersion_uC_BuildHash = m_strInfoDefault;
            Client1FWVersion_uC_BuildDescription = m_strInfoDefault;

            Client1Signal = m_strInfoDefault;
            Client1Battery = m_strInfoDefault;
        }

        /// <summary>
        /// Set true only in the sensor loop of CheckDeviceVersions, when the placement queried
        /// first returns an assigned sensor; the reset methods set it false.
        /// </summary>
        public bool Sensor0Visible
        {
            get
            {
                return m_bSensor0Visible;
            }
            set
            {
                m_bSensor0Visible = value;
                NotifyPropertyChanged("Sensor0Visible");
            }
        }

        /// <summary>
        /// Clears the text fields of the first sensor slot but leaves Sensor0Label and Sensor0Image
        /// as they were. SwitchBoundSensorImagesHorizontal is one flag for both slots, so resetting
        /// either sensor clears it for the pair.
        /// </summary>
        private void ResetSensor0Info()
        {
            Sensor0Visible = false;
            Sensor0ProductVersion = m_strInfoDefault;
            Sensor0HWVersion = m_strInfoDefault;
            Sensor0SerialNumber = m_strInfoDefault;
            Sensor0Size = m_strInfoDefault;
            Sensor0Pos = m_strInfoDefault;
            Sensor0LastCalibrated = m_strInfoDefault;
            SwitchBoundSensorImagesHorizontal = false;
        }

        /// <summary>
        /// Set true only when the second placement queried, the impact position, returns an
        /// assigned sensor.
        /// </summary>
        public bool Sensor1Visible
        {
            get
            {
                return m_bSensor1Visible;
            }
            set
            {
                m_bSensor1Visible = value;
                NotifyPropertyChanged("Sensor1Visible");
            }
        }

        /// <summary>
        /// Same clearing as ResetSensor0Info for the second sensor slot. CheckDeviceVersions calls
        /// both reset methods as a pair in each place it uses them, so the shared horizontal flag
        /// is cleared twice.
        /// </summary>
        private void ResetSensor1Info()
        {
            Sensor1Visible = false;
            Sensor1ProductVersion = m_strInfoDefault;
            Sensor1HWVersion = m_strInfoDefault;
            Sensor1SerialNumber = m_strInfoDefault;
            Sensor1Size = m_strInfoDefault;
            Sensor1Pos = m_strInfoDefault;
            Sensor1LastCalibrated = m_strInfoDefault;
            SwitchBoundSensorImagesHorizontal = false;
        }

        public string MasterProductVersion
        {
            get
            {
                return m_strMasterProductVersion;
            }
            set
            {
                m_strMasterProductVersion = value;
                NotifyPropertyChanged("MasterProductVersion");
            }
        }

        public string MasterHWVersion
        {
            get
            {
                return m_strMasterHWVersion;
            }
            set
            {
                m_strMasterHWVersion = value;
                NotifyPropertyChanged("MasterHWVersion");
            }
        }

        public string MasterFWVersion_Comm
        {
            get
            {
                return m_strMasterFWVersion_Comm;
            }
            set
            {
                m_strMasterFWVersion_Comm = value;
                NotifyPropertyChanged("MasterFWVersion_Comm");
            }
        }

        public string MasterSerialNumber
        {
            get
            {
                return m_strMasterSerialNumber;
            }
            set
            {
                m_strMasterSerialNumber = value;
                NotifyPropertyChanged("MasterSerialNumber");
            }
        }

        /// <summary>
        /// Stores the value upper-cased and upper-cases it again on read, so the text is upper case
        /// whichever path set the field. A null value throws in the setter because ToUpper is
        /// called on it.
        /// </summary>
        public string MasterFWVersion_Comm_BuildHash
        {
            get
            {
                return m_strMasterFWVersion_Comm_BuildHash.ToUpper();
            }
            set
            {
                m_strMasterFWVersion_Comm_BuildHash = value.ToUpper();
                NotifyPropertyChanged("MasterFWVersion_Comm_BuildHash");
            }
        }

        public string MasterFWVersion_Comm_BuildDescription
        {
            get
            {
                return m_strMasterFWVersion_Comm_BuildDescription;
            }
            set
            {
                m_strMasterFWVersion_Comm_BuildDescription = value;
                NotifyPropertyChanged("MasterFWVersion_Comm_BuildDescription");
            }
        }

        public string Client0ProductVersion
        {
            get
            {
                return m_strClient0ProductVersion;
            }
            set
            {
                m_strClient0ProductVersion = value;
                NotifyPropertyChanged("Client0ProductVersion");
            }
        }

        public string Client0HWVersion
        {
            get
            {
                return m_strClient0HWVersion;
            }
            set
            {
                m_strClient0HWVersion = value;
                NotifyPropertyChanged("Client0HWVersion");
            }
        }

        public string Client0FWVersion_uC
        {
            get
            {
                return m_strClient0FWVersion_uC;
            }
            set
            {
                m_strClient0FWVersion_uC = value;
                NotifyPropertyChanged("Client0FWVersion_uC");
            }
        }

        public string Client0FWVersion_Comm
        {
            get
            {
                return m_strClient0FWVersion_Comm;
            }
            set
            {
                m_strClient0FWVersion_Comm = value;
                NotifyPropertyChanged("Client0FWVersion_Comm");
            }
        }

        public string Client0SerialNumber
        {
            get
            {
                return m_strClient0SerialNumber;
            }
            set
            {
                m_strClient0SerialNumber = value;
                NotifyPropertyChanged("Client0SerialNumber");
            }
        }

        /// <summary>
        /// Upper-cased like the master hash. The channel 0 pass of UpdateFirmware compares this
        /// value with the page's build hash, and any difference forces updateRequired to 1 even
        /// when the version strings match.
        /// </summary>
        public string Client0FWVersion_Comm_BuildHash
        {
            get
            {
                return m_strClient0FWVersion_Comm_BuildHash.ToUpper();
            }
            set
            {
                m_strClient0FWVersion_Comm_BuildHash = value.ToUpper();
                NotifyPropertyChanged("Client0FWVersion_Comm_BuildHash");
            }
        }

        public string Client0FWVersion_Comm_BuildDescription
        {
            get
            {
                return m_strClient0FWVersion_Comm_BuildDescription;
            }
            set
            {
                m_strClient0FWVersion_Comm_BuildDescription = value;
                NotifyPropertyChanged("Client0FWVersion_Comm_BuildDescription");
            }
        }

        /// <summary>
        /// Upper-cased on write and on read. Only displayed here: the update decision in
        /// UpdateFirmware uses the communication firmware hash instead.
        /// </summary>
        public string Client0FWVersion_uC_BuildHash
        {
            get
            {
                return m_strClient0FWVersion_uC_BuildHash.ToUpper();
            }
            set
            {
                m_strClient0FWVersion_uC_BuildHash = value.ToUpper();
                NotifyPropertyChanged("Client0FWVersion_uC_BuildHash");
            }
        }

        public string Client0FWVersion_uC_BuildDescription
        {
            get
            {
                return m_strClient0FWVersion_uC_BuildDescription;
            }
            set
            {
                m_strClient0FWVersion_uC_BuildDescription = value;
                NotifyPropertyChanged("Client0FWVersion_uC_BuildDescription");
            }
        }

        /// <summary>
        /// The getter appends a percent sign to the stored text, so a battery status stored as "85"
        /// reads back as "85%". Bindings see the suffixed form, while the field holds only what the
        /// setter received.
        /// </summary>
        public string Client0Battery
        {
            get
            {
                return m_strClient0Battery + "%";
            }
            set
            {
                m_strClient0Battery = value;
                NotifyPropertyChanged("Client0Battery");
            }
        }

        /// <summary>
        /// Appends the unit on read, so a stored "-62" reads as "-62dBm". CheckDeviceVersions sets
        /// it from a thread-pool task, so the change notification is raised off the calling thread.
        /// </summary>
        public string Client0Signal
        {
            get
            {
                return m_strClient0Signal + "dBm";
            }
            set
            {
                m_strClient0Signal = value;
                NotifyPropertyChanged("Client0Signal");
            }
        }

        public string Client1ProductVersion
        {
            get
            {
                return m_strClient1ProductVersion;
            }
            set
            {
                m_strClient1ProductVersion = value;
                NotifyPropertyChanged("Client1ProductVersion");
            }
        }

        public string Client1HWVersion
        {
            get
            {
                return m_strClient1HWVersion;
            }
            set
            {
                m_strClient1HWVersion = value;
                NotifyPropertyChanged("Client1HWVersion");
            }
        }

        public string Client1FWVersion_uC
        {
            get
            {
                return m_strClient1FWVersion_uC;
            }
            set
            {
                m_strClient1FWVersion_uC = value;
                NotifyPropertyChanged("Client1FWVersion_uC");
            }
        }

        public string Client1FWVersion_Comm
        {
            get
            {
                return m_strClient1FWVersion_Comm;
            }
            set
            {
                m_strClient1FWVersion_Comm = value;
                NotifyPropertyChanged("Client1FWVersion_Comm");
            }
        }

        public string Client1SerialNumber
        {
            get
            {
                return m_strClient1SerialNumber;
            }
            set
            {
                m_strClient1SerialNumber = value;
                NotifyPropertyChanged("Client1SerialNumber");
            }
        }

        /// <summary>
        /// Compared with the page's build hash in the channel 1 pass of UpdateFirmware. A mismatch
        /// forces updateRequired to 1 even when the version strings match.
        /// </summary>
        public string Client1FWVersion_Comm_BuildHash
        {
            get
            {
                return m_strClient1FWVersion_Comm_BuildHash.ToUpper();
            }
            set
            {
                m_strClient1FWVersion_Comm_BuildHash = value.ToUpper();
                NotifyPropertyChanged("Client1FWVersion_Comm_BuildHash");
            }
        }

        public string Client1FWVersion_Comm_BuildDescription
        {
            get
            {
                return m_strClient1FWVersion_Comm_BuildDescription;
            }
            set
            {
                m_strClient1FWVersion_Comm_BuildDescription = value;
                NotifyPropertyChanged("Client1FWVersion_Comm_BuildDescription");
            }
        }

        public string Client1FWVersion_uC_BuildHash
        {
            get
            {
                return m_strClient1FWVersion_uC_BuildHash.ToUpper();
            }
            set
            {
                m_strClient1FWVersion_uC_BuildHash = value.ToUpper();
                NotifyPropertyChanged("Client1FWVersion_uC_BuildHash");
            }
        }

        public string Client1FWVersion_uC_BuildDescription
        {
            get
            {
                return m_strClient1FWVersion_uC_BuildDescription;
            }
            set
            {
                m_strClient1FWVersion_uC_BuildDescription = value;
                NotifyPropertyChanged("Client1FWVersion_uC_BuildDescription");
            }
        }

        /// <summary>
        /// Same percent suffix as Client0Battery: the stored number reads back with "%" appended.
        /// </summary>
        public string Client1Battery
        {
            get
            {
                return m_strClient1Battery + "%";
            }
            set
            {
                m_strClient1Battery = value;
                NotifyPropertyChanged("Client1Battery");
            }
        }

        /// <summary>
        /// Same "dBm" suffix as Client0Signal, and likewise set from a thread-pool task in
        /// CheckDeviceVersions.
        /// </summary>
        public string Client1Signal
        {
            get
            {
                return m_strClient1Signal + "dBm";
            }
            set
            {
                m_strClient1Signal = value;
                NotifyPropertyChanged("Client1Signal");
            }
        }

        /// <summary>
        /// Besides its own name, the setter raises VersionInfoSensor0Label, so bindings to that
        /// name refresh when the label changes. CheckDeviceVersions may copy Sensor1Label into it
        /// or set it from a string resource while it arranges bound sensors.
        /// </summary>
        public string Sensor0Label
        {
            get
            {
                return m_strSensor0Label;
            }
            set
            {
                m_strSensor0Label = value;
                NotifyPropertyChanged("Sensor0Label");
                NotifyPropertyChanged("VersionInfoSensor0Label");
            }
        }

        /// <summary>
        /// Holds the icon chosen from the sensor name. CheckDeviceVersions may exchange it with
        /// Sensor1Image when it swaps the two sensor slots.
        /// </summary>
        public ImageSource Sensor0Image
        {
            get
            {
                return m_Sensor0Image;
            }
            set
            {
                m_Sensor0Image = value;
                NotifyPropertyChanged("Sensor0Image");
            }
        }

        public string Sensor0ProductVersion
        {
            get
            {
                return m_strSensor0ProductVersion;
            }
            set
            {
                m_strSensor0ProductVersion = value;
                NotifyPropertyChanged("Sensor0ProductVersion");
            }
        }

        public string Sensor0HWVersion
        {
            get
            {
                return m_strSensor0HWVersion;
            }
            set
            {
                m_strSensor0HWVersion = value;
                NotifyPropertyChanged("Sensor0HWVersion");
            }
        }

        public string Sensor0SerialNumber
        {
            get
            {
                return m_strSensor0SerialNumber;
            }
            set
            {
                m_strSensor0SerialNumber = value;
                NotifyPropertyChanged("Sensor0SerialNumber");
            }
        }

        public string Sensor0Size
        {
            get
            {
                return m_strSensor0Size;
            }
            set
            {
                m_strSensor0Size = value;
                NotifyPropertyChanged("Sensor0Size");
            }
        }

        /// <summary>
        /// Holds a percentage text taken from the first entry of the shared signal strength list
        /// (70 becomes "70%"), or m_strInfoDefault when that list is empty.
        /// </summary>
        public string Sensor0Pos
        {
            get
            {
                return m_strSensor0Pos;
            }
            set
            {
                m_strSensor0Pos = value;
                NotifyPropertyChanged("Sensor0Pos");
            }
        }

        /// <summary>
        /// Holds the calibration date already formatted with the app language's date format, so the
        /// binding shows it as plain text.
        /// </summary>
        public string Sensor0LastCalibrated
        {
            get
            {
                return m_strSensor0LastCalibrated;
            }
            set
            {
                m_strSensor0LastCalibrated = value;
                NotifyPropertyChanged("Sensor0LastCalibrated");
            }
        }

        /// <summary>
        /// Like Sensor0Label, the setter also raises VersionInfoSensor1Label. In the bound-sensor
        /// case CheckDeviceVersions sets it from the anchor label resource.
        /// </summary>
        public string Sensor1Label
        {
            get
            {
                return m_strSensor1Label;
            }
            set
            {
                m_strSensor1Label = value;
                NotifyPropertyChanged("Sensor1Label");
                NotifyPropertyChanged("VersionInfoSensor1Label");
            }
        }

        public ImageSource Sensor1Image
        {
            get
            {
                return m_Sensor1Image;
            }
            set
            {
                m_Sensor1Image = value;
                NotifyPropertyChanged("Sensor1Image");
            }
        }

        public string Sensor1ProductVersion
        {
            get
            {
                return m_strSensor1ProductVersion;
            }
            set
            {
                m_strSensor1ProductVersion = value;
                NotifyPropertyChanged("Sensor1ProductVersion");
            }
        }

        public string Sensor1HWVersion
        {
            get
            {
                return m_strSensor1HWVersion;
            }
            set
            {
                m_strSensor1HWVersion = value;
                NotifyPropertyChanged("Sensor1HWVersion");
            }
        }

        public string Sensor1SerialNumber
        {
            get
            {
                return m_strSensor1SerialNumber;
            }
            set
            {
                m_strSensor1SerialNumber = value;
                NotifyPropertyChanged("Sensor1SerialNumber");
            }
        }

        public string Sensor1Size
        {
            get
            {
                return m_strSensor1Size;
            }
            set
            {
                m_strSensor1Size = value;
                NotifyPropertyChanged("Sensor1Size");
            }
        }

        /// <summary>
        /// Set only when the signal strength list has exactly two entries; otherwise it holds
        /// m_strInfoDefault.
        /// </summary>
        public string Sensor1Pos
        {
            get
            {
                return m_strSensor1Pos;
            }
            set
            {
                m_strSensor1Pos = value;
                NotifyPropertyChanged("Sensor1Pos");
            }
        }

        public string Sensor1LastCalibrated
        {
            get
            {
                return m_strSensor1LastCalibrated;
            }
            set
            {
                m_strSensor1LastCalibrated = value;
                NotifyPropertyChanged("Sensor1LastCalibrated");
            }
        }

        /// <summary>
        /// Refreshes all client and sensor information and returns whether the firmware
        /// verification run here found the firmware up to date. In order, it collects client
        /// metadata for both channels, picks a layout code, reads both sensor placements and sets
        /// the sensor-related button flags. It then runs firmware verification for clients that
        /// have sensors and applies the layout. Any exception is logged and swallowed, the
        /// reconnect after the try block still runs, and the returned flag keeps whatever value it
        /// had when the exception occurred.
        /// </summary>
        public async Task<bool> CheckDeviceVersions(bool asUpdateVerification)
        {
            Debug.WriteLine($"Check device versions");

            // Stays true unless FirmwarVersionVerification runs below. When both channels run it,
            // the channel 1 result replaces the channel 0 result.
            bool bFirmwareUpToDate = true;

            try
            {
                // Layout code applied by the switch at the end. 0 hides every client and sensor
                // panel, 1 shows only the channel 0 client, 2 shows only the channel 1 client
                // moved into column 1, and 3 shows both. It stays 0 when no client answers.
                byte bySwitchImage = 0;
                // A position in listClients, not a channel number. Only the two-client branch
                // reads it, to tell which entry is the healthy one.
                int iClientIndex = 0;

                if (MessageDispatcher == null)
                {
                    MessageDispatcher = new MessageDispatcher();
                }

                // Holds only responses that carry metadata. Its count of 0, 1 or 2 selects the
                // branch below, and every entry in it has non-null metaData.
                List<Client> listClients = new List<Client>();

                // The two clients are queried one after the other, first with the default argument
                // and then with 1. List order follows this query order, while the branches below
                // decide by the Channel value inside the metadata.
                var Client0Response = await MessageDispatcher.GetClientMetaData();
                Debug.WriteLine("Client0Response: " + Client0Response.ToString());
                if (Client0Response.metaData != null)
                {
                    listClients.Add(Client0Response);
                }

                var Client1Response = await MessageDispatcher.GetClientMetaData(1);
                Debug.WriteLine("Client1Response: " + Client1Response.ToString());
                if (Client1Response.metaData != null)
                {
                    listClients.Add(Client1Response);
                }

                //clientCount = 0 : no client connected
                if (listClients.Count == 0)
                {
                    // No client answered, so both client slots and both sensor slots are cleared.
                    // bySwitchImage stays 0, so the switch at the end hides every panel.
                    ResetClient0Info();
                    ResetClient1Info();
                    ResetSensor0Info();
                    ResetSensor1Info();
                }
                //clientCount = 1 : one client connected
                else if (listClients.Count == 1)
                {
                    // A single client shows the panel matching its reported channel. A channel
                    // value other than 0 or 1 clears both clients instead.
                    if (0 == listClients[0].metaData.Channel)
                    {
                        Client0Visible = true;
                        Client1Visible = false;
                    }
                    else if (1 == listClients[0].metaData.Channel)
                    {
                        Client0Visible = false;
                        Client1Visible = true;
                    }
                    else
                    {
                        ResetClient0Info();
                        ResetClient1Info();
                    }

                    // Both sensor slots are cleared before the sensor loop further down refills
                    // them. Without this, in the one-client case, a sensor that no longer reports
                    // would keep its old values.
                    ResetSensor0Info();
                    ResetSensor1Info();

                    // Runs exactly once here, because the list holds a single entry.
                    for (int i = 0; i < listClients.Count; ++i)
                    {
                        if (listClients[i].metaData != null)
                        {
                            if ((WirelessChannel)listClients[i].metaData.Channel == WirelessChannel.Client0)
                            {
                                // Numeric metadata is converted with ToString, while the hash and
                                // description strings are passed on as they are. The hash setters
                                // upper-case them, so a null hash throws and ends the refresh in
                                // the catch block.
                                Client0ProductVersion = (listClients[i].metaData.ProductSubType.ToString());
                                Client0HWVersion = (listClients[i].metaData.HardwareVersion.ToString());
                                Client0FWVersion_Comm = (listClients[i].metaData.FirmwareVersion.ToString());
                                Client0FWVersion_uC = (listClients[i].metaData.uCFirmwareVersion.ToString());
                                Client0SerialNumber = (listClients[i].metaData.SerialNumber.ToString());
                                Client0FWVersion_Comm_BuildHash = (listClients[i].metaData.FirmwareCommitHash);
                                Client0FWVersion_Comm_BuildDescription = (listClients[i].metaData.FirmwareCommitDescription);
                                Client0FWVersion_uC_BuildHash = (listClients[i].metaData.uCFirmwareCommitHash);
                                Client0FWVersion_uC_BuildDescription = (listClients[i].metaData.uCFirmwareCommitDescription);

                                // Signal strength and battery status are requested on two
                                // thread-pool tasks at the same time. Each task writes its
                                // property and then waits 100 ms before it completes, so the
                                // WhenAll below takes at least that long.
                                Task taskClient0GetSignalStrength = Task.Run(async () =>
                                {
                                    Debug.WriteLine($"Take client0.GetSignalStrength()");
                                    Client0Signal = (await MessageDispatcher.GetSignalStrength()).ToString();

                                    await Task.Delay(100);
                                    Debug.WriteLine($"Take client0.GetSignalStrength() done");
                                });
                                Task taskClient0GetBatteryStatus = Task.Run(async () =>
                                {
                                    Debug.WriteLine($"Take client0.GetBatteryStatus()");
                                    Client0Battery = (await MessageDispatcher.GetBatteryStatus()).ToString();

                                    await Task.Delay(100);
                                    Debug.WriteLine($"Take client0.GetBatteryStatus() done");
                                });
                                // Waits for both readings before the connection state decides the
                                // layout, so both properties are set by the time the page is
                                // rearranged.
                                await Task.WhenAll(taskClient0GetSignalStrength, taskClient0GetBatteryStatus);

                                // A client not in the Error state enables the sync button and
                                // selects layout 2. A client in error selects layout 0 for channel 0 and layout 1
                                // for channel 1.
                                if ((listClients[i].metaData.ConnectionState != (int)ConnectionState.Error))
                                {
                                    SyncToClientButtonVisibility = true;

                                    // Remembers the list position of the healthy client; with a
                                    // single client this is 0.
                                    iClientIndex = i;

                                    bySwitchImage = 2;
                                }
                                else
                                {
                                    SyncToClientButtonVisibility = false;

                                    bySwitchImage = 0;
                                }
                            }
                            else if ((WirelessChannel)listClients[i].metaData.Channel == WirelessChannel.Client1)
                            {
                                // Same copy as in the channel 0 branch, this time into the Client1
                                // properties.
                                Client1ProductVersion = (listClients[i].metaData.ProductSubType.ToString());
                                Client1HWVersion = (listClients[i].metaData.HardwareVersion.ToString());
                                Client1FWVersion_Comm = (listClients[i].metaData.FirmwareVersion.ToString());
                                Client1FWVersion_uC = (listClients[i].metaData.uCFirmwareVersion.ToString());
                                Client1SerialNumber = (listClients[i].metaData.SerialNumber.ToString());
                                Client1FWVersion_Comm_BuildHash = (listClients[i].metaData.FirmwareCommitHash);
                                Client1FWVersion_Comm_BuildDescription = (listClients[i].metaData.FirmwareCommitDescription);
                                Client1FWVersion_uC_BuildHash = (listClients[i].metaData.uCFirmwareCommitHash);
                                Client1FWVersion_uC_BuildDescription = (listClients[i].metaData.uCFirmwareCommitDescription);

                                // Same pair of parallel readings as for channel 0, written to
                                // Client1Signal and Client1Battery.
                                Task taskClient1GetSignalStrength = Task.Run(async () =>
                                {
                                    Debug.WriteLine($"Take client1.GetSignalStrength()");
                                    Client1Signal = (await MessageDispatcher.GetSignalStrength()).ToString();

                                    await Task.Delay(100);
                                    Debug.WriteLine($"Take client1.GetSignalStrength() done");
                                });
                                Task taskClient1GetBatteryStatus = Task.Run(async () =>
                                {
                                    Debug.WriteLine($"Take client1.GetBatteryStatus()");
                                    Client1Battery = (await MessageDispatcher.GetBatteryStatus()).ToString();

                                    await Task.Delay(100);
                                    Debug.WriteLine($"Take client1.GetBatteryStatus() done");
                                });
                                await Task.WhenAll(taskClient1GetSignalStrength, taskClient1GetBatteryStatus);

                                if ((listClients[i].metaData.ConnectionState != (int)ConnectionState.Error))
                                {
                                    SyncToClientButtonVisibility = true;

                                    iClientIndex = i;

                                    bySwitchImage = 2;
                                }
                                else
                                {
                                    SyncToClientButtonVisibility = false;

                                    // Layout 1 keeps the channel 0 panel visible and clears the
                                    // channel 1 data, so a channel 1 client in Error leaves none
                                    // of its details on screen.
                                    bySwitchImage = 1;
                                }
                            }
                        }
                    }
                }
                //clientCount = 2 : two clients connected
                else
                {
                    // Two clients: both panels are shown and both are filled by the loop. The
                    // sensor slots are not reset in this branch, so the sensor loop below
                    // overwrites only the fields it reaches.
                    Client0Visible = true;
                    Client1Visible = true;

                    for (int i = 0; i < listClients.Count; ++i)
                    {
                        if (listClients[i].metaData != null)
                        {
                            if ((WirelessChannel)listClients[i].metaData.Channel == WirelessChannel.Client0)
                            {
                                Client0ProductVersion = (listClients[i].metaData.ProductSubType.ToString());
                                Client0HWVersion = (listClients[i].metaData.HardwareVersion.ToString());
                                Client0FWVersion_Comm = (listClients[i].metaData.FirmwareVersion.ToString());
                                Client0FWVersion_uC = (listClients[i].metaData.uCFirmwareVersion.ToString());
                                Client0SerialNumber = (listClients[i].metaData.SerialNumber.ToString());
                                Client0FWVersion_Comm_BuildHash = (listClients[i].metaData.FirmwareCommitHash);
                                Client0FWVersion_Comm_BuildDescription = (listClients[i].metaData.FirmwareCommitDescription);
                                Client0FWVersion_uC_BuildHash = (listClients[i].metaData.uCFirmwareCommitHash);
                                Client0FWVersion_uC_BuildDescription = (listClients[i].metaData.uCFirmwareCommitDescription);

                                // Same parallel signal and battery reading as in the one-client
                                // branch, for channel 0.
                                Task taskClient0GetSignalStrength = Task.Run(async () =>
                                {
                                    Debug.WriteLine($"Take client0.GetSignalStrength()");
                                    Client0Signal = (await MessageDispatcher.GetSignalStrength()).ToString();

                                    await Task.Delay(100);
                                    Debug.WriteLine($"Take client0.GetSignalStrength() done");
                                });
                                Task taskClient0GetBatteryStatus = Task.Run(async () =>
                                {
                                    Debug.WriteLine($"Take client0.GetBatteryStatus()");
                                    Client0Battery = (await MessageDispatcher.GetBatteryStatus()).ToString();

                                    await Task.Delay(100);
                                    Debug.WriteLine($"Take client0.GetBatteryStatus() done");
                                });
                                await Task.WhenAll(taskClient0GetSignalStrength, taskClient0GetBatteryStatus);
                            }
                            else if ((WirelessChannel)listClients[i].metaData.Channel == WirelessChannel.Client1)
                            {
                                Client1ProductVersion = (listClients[i].metaData.ProductSubType.ToString());
                                Client1HWVersion = (listClients[i].metaData.HardwareVersion.ToString());
                                Client1FWVersion_Comm = (listClients[i].metaData.FirmwareVersion.ToString());
                                Client1FWVersion_uC = (listClients[i].metaData.uCFirmwareVersion.ToString());
                                Client1SerialNumber = (listClients[i].metaData.SerialNumber.ToString());
                                Client1FWVersion_Comm_BuildHash = (listClients[i].metaData.FirmwareCommitHash);
                                Client1FWVersion_Comm_BuildDescription = (listClients[i].metaData.FirmwareCommitDescription);
                                Client1FWVersion_uC_BuildHash = (listClients[i].metaData.uCFirmwareCommitHash);
                                Client1FWVersion_uC_BuildDescription = (listClients[i].metaData.uCFirmwareCommitDescription);

                                // Same parallel signal and battery reading as in the one-client
                                // branch, for channel 1.
                                Task taskClient1GetSignalStrength = Task.Run(async () =>
                                {
                                    Debug.WriteLine($"Take client1.GetSignalStrength()");
                                    Client1Signal = (await MessageDispatcher.GetSignalStrength()).ToString();

                                    await Task.Delay(100);
                                    Debug.WriteLine($"Take client1.GetSignalStrength() done");
                                });
                                Task taskClient1GetBatteryStatus = Task.Run(async () =>
                                {
                                    Debug.WriteLine($"Take client1.GetBatteryStatus()");
                                    Client1Battery = (await MessageDispatcher.GetBatteryStatus()).ToString();

                                    await Task.Delay(100);
                                    Debug.WriteLine($"Take client1.GetBatteryStatus() done");
                                });
                                await Task.WhenAll(taskClient1GetSignalStrength, taskClient1GetBatteryStatus);
                            }
                        }
                    }

                    // Picks the healthy entry: 0 if any entry is on channel 0 and not in Error,
                    // otherwise 1. Example: entry 0 is on channel 0 in Error and entry 1 is on
                    // channel 1 and connected. Neither side of the test holds, so iClientIndex
                    // becomes 1.
                    if (((listClients[0].metaData.Channel == ((int)WirelessChannel.Client0)) && (listClients[0].metaData.ConnectionState != (int)ConnectionState.Error))
                     || ((listClients[1].metaData.Channel == ((int)WirelessChannel.Client0)) && (listClients[1].metaData.ConnectionState != (int)ConnectionState.Error)))
                    {
                        iClientIndex = 0;
                    }
                    else
                    {
                        iClientIndex = 1;
                    }

                    // Both entries healthy gives layout 3. Otherwise, when the entry at
                    // iClientIndex is healthy and the other entry is in Error, the other entry's
                    // position decides: position 0 shows the sync button and selects layout 1,
                    // position 1 selects layout 2. Anything else, such as both entries in Error,
                    // gives layout 0. In the example above, iClientIndex is 1 and the other entry
                    // is at position 0, so the result is layout 1 with the sync button.
                    if ((listClients[0].metaData.ConnectionState != (int)ConnectionState.Error)
                       && (listClients[1].metaData.ConnectionState != (int)ConnectionState.Error))
                    {
                        bySwitchImage = 3;
                    }
                    else if ((listClients[iClientIndex].metaData.ConnectionState != (int)ConnectionState.Error)
                       && (listClients[1 - iClientIndex].metaData.ConnectionState == (int)ConnectionState.Error))
                    {
                        if (1 - iClientIndex == 0)
                        {
                            SyncToClientButtonVisibility = true;
                            bySwitchImage = 1;
                        }
                        else
                        {
                            bySwitchImage = 2;
                        }
                    }
                    else
                    {
                        bySwitchImage = 0;
                    }
                }

                // bSensorFound records whether either placement returned a sensor, and it decides
                // below how the button flags are computed. Once either iteration sets swapImage,
                // the second iteration exchanges the two sensor slots.
                bool bSensorFound = false;
                int iSensorType = 0;
                bool swapImage = false;
                // Queries two placements in a fixed order. The first iteration uses the client
                // connection placement and fills slot 0; the second uses the impact position
                // placement and fills slot 1.
                for (int i = 0; i < 2; ++i)
                {
                    MasterDataComponents.TackMasterDatabase.TackMDataSensors.SensorPlacementType ePlacementType = (uint)i == 0 ? MasterDataComponents.TackMasterDatabase.TackMDataSensors.SensorPlacementType.ePlacement_ClientConnection : MasterDataComponents.TackMasterDatabase.TackMDataSensors.SensorPlacementType.ePlacement_ImpactPosition;
                    WebAPIClientCommunication.Models.AssignedSensor assignedSensor = await MessageDispatcher.GetSensorInfo(ePlacementType);

                    Debug.WriteLine("Take assignedSensor");
                    // A null result leaves that slot untouched, so it keeps whatever the earlier
                    // reset or a previous refresh put there.
                    if (assignedSensor != null)
                    {
                        bSensorFound = true;
                        iSensorType = assignedSensor.SensorType;

                        String strSensorName = assignedSensor.Name;
                        // The icon is chosen from the sensor name, not from SensorType.
                        ImageSource imageSource = ImageUtil.GetImageSourceFromResource(SessionDetails.GetSensorTypeIconFromSn((strSensorName)), null);

                        // A hardware version equal to m_strInfoDefault leads to values filled in
                        // here: hardware "V2.X", the last six characters of the serial number, and
                        // the label text for the bound sensor type. Either iteration writes these
                        // to the Sensor0 fields. A serial such as "A1B2C3D4" becomes "B2C3D4",
                        // while a serial shorter than six characters makes Substring throw, which
                        // ends the refresh in the catch block.
                        if (assignedSensor.HardwareVersion == m_strInfoDefault)
                        {
                            string strHWVersion = "V2.X";
                            string strSerialNumber = assignedSensor.SerialNumber.ToString().Substring(assignedSensor.SerialNumber.ToString().Length - 6);

                            Sensor0ProductVersion = MasterConfigurations.GetSensorTypeTextLabelFromSensorType(DeviceSubType.eDeviceSubType_BoundSensor, (int)MasterDataComponents.TackMasterDatabase.TackMDataSensors.SensorType.BoundSensor);
                            Sensor0HWVersion = strHWVersion;
                            Sensor0SerialNumber = strSerialNumber;

                            SwitchBoundSensorImagesHorizontal = true;

                            // On the first placement, the values just written to slot 0 are copied
                            // into slot 1 as well, including the current Sensor0Label. On the
                            // second placement, slot 1's current label and values are copied into
                            // slot 0, overwriting what was just written there, and both labels are
                            // then set from the bound and anchor string resources.
                            if (i == 0)
                            {
                                Sensor1Label = Sensor0Label;
                                Sensor1ProductVersion = Sensor0ProductVersion;
                                Sensor1HWVersion = Sensor0HWVersion;
                                Sensor1SerialNumber = Sensor0SerialNumber;
                            }
                            else
                            {
                                Sensor0Label = Sensor1Label;
                                Sensor0ProductVersion = Sensor1ProductVersion;
                                Sensor0HWVersion = Sensor1HWVersion;
                                Sensor0SerialNumber = Sensor1SerialNumber;

                                Sensor0Label = GetPageStringResource("SensorBound_Label");
                                Sensor1Label = GetPageStringResource("SensorAnchor_Label");
                            }
                        }
                        else
                        {
                            // Any other hardware version clears the horizontal layout and sets
                            // swapImage. This branch writes none of the sensor's version fields,
                            // only the visibility, image and calibration date below.
                            SwitchBoundSensorImagesHorizontal = false;
                            swapImage = true;
                        }

                        // Slot 0 gets the first placement's visibility, icon and calibration date,
                        // the date formatted with the app language's date format.
                        if (i == 0)
                        {
                            Sensor0Visible = true;
                            Sensor0Image = imageSource;

                            Sensor0LastCalibrated = assignedSensor.LastCalibrated.ToString(this.VisuPressApp.DateTimeFormatAppLanguage);
                        }
                        else
                        {
                            Sensor1Visible = true;
                            Sensor1Image = imageSource;
                            Sensor1LastCalibrated = assignedSensor.LastCalibrated.ToString(this.VisuPressApp.DateTimeFormatAppLanguage);

                            // If swapImage was set by either iteration, and only when the second
                            // placement returned a sensor, slots 0 and 1 exchange their images and
                            // six text fields through temporaries once slot 1 is filled. Example:
                            // the first placement reports a real hardware version, so swapImage is
                            // set, and after the impact placement fills slot 1 the two slots trade
                            // places. Sensor0Pos and Sensor1Pos are swapped as well, but right
                            // after the loop they are overwritten from the signal list.
                            if (swapImage)
                            {
                                ImageSource tempImage;
                                tempImage = Sensor0Image;
                                Sensor0Image = Sensor1Image;
                                Sensor1Image = tempImage;

                                string strSensor0Label = Sensor0Label;
                                string strSensor0ProductVersion = Sensor0ProductVersion;
                                string strSensor0HWVersion = Sensor0HWVersion;
                                string strSensor0SerialNumber = Sensor0SerialNumber;
                                string strSensor0Pos = Sensor0Pos;
                                string strSensor0LastCalibrated = Sensor0LastCalibrated;

                                Sensor0Label = Sensor1Label;
                                Sensor0ProductVersion = Sensor1ProductVersion;
                                Sensor0HWVersion = Sensor1HWVersion;
                                Sensor0SerialNumber = Sensor1SerialNumber;
                                Sensor0Pos = Sensor1Pos;
                                Sensor0LastCalibrated = Sensor1LastCalibrated;

                                Sensor1Label = strSensor0Label;
                                Sensor1ProductVersion = strSensor0ProductVersion;
                                Sensor1HWVersion = strSensor0HWVersion;
                                Sensor1SerialNumber = strSensor0SerialNumber;
                                Sensor1Pos = strSensor0Pos;
                                Sensor1LastCalibrated = strSensor0LastCalibrated;
                            }

                            continue;
                        }
                    }
                    
                }


                // The position texts come from the shared signal strength list, not from the
                // sensor queries. The first entry goes to slot 0 whenever the list is non-empty;
                // the second goes to slot 1 only when the list holds exactly two entries. Example:
                // [70, 55] gives "70%" and "55%", [70] gives "70%" and m_strInfoDefault, and three
                // entries give slot 1 m_strInfoDefault.
                if (TackDevicesSignalStrength.Instance.m_list_dwSignalStrength.Count != 0)
                {
                    Sensor0Pos = TackDevicesSignalStrength.Instance.m_list_dwSignalStrength[0].ToString() + "%";
                }
                else
                {
                    Sensor0Pos = m_strInfoDefault;
                }


                if (TackDevicesSignalStrength.Instance.m_list_dwSignalStrength.Count == 2)
                {
                    Sensor1Pos = TackDevicesSignalStrength.Instance.m_list_dwSignalStrength[1].ToString() + "%";
                }
                else
                {
                    Sensor1Pos = m_strInfoDefault;
                }

                //init
                if (!bSensorFound)
                {
                    // No sensor on either placement, so every sensor-related button is hidden,
                    // including a sync button the client branches may have shown, and both sensor
                    // slots are cleared.
                    RefreshBoundSensorVisibility = false;
                    SupportPairingAnchor = false;
                    ShowServiceSensorButton = false;
                    SyncToClientButtonVisibility = false;
                    ResetSensor0Info();
                    ResetSensor1Info();
                }

                // With a sensor found, the flags depend on the configured client product subtype;
                // with none, they depend on the subtype the master device reports.
                if (bSensorFound)
                {
                    // Client metadata is requested once more and the result is discarded before
                    // the flags are derived.
                    await MessageDispatcher.GetClientMetaData();
                    // The bound sensor refresh is shown when NumberOfSensors is 2 or uint.MaxValue
                    // and the configured subtype is eDeviceSubType_TackLive or
                    // eDeviceSubType_TackPro. For example, 2 sensors on the TackPro subtype gives
                    // true and 1 sensor gives false. The service button needs pairing support, a
                    // NumberOfSensors above 0 (uint.MaxValue counts) and IsSensorService false.
                    RefreshBoundSensorVisibility = (((NumberOfSensors == uint.MaxValue) || (NumberOfSensors == 2)) && ((TackMasterConfiguration.TackMDevicesClient.Instance.eProductSubType == DeviceSubType.eDeviceSubType_TackLive) || (TackMasterConfiguration.TackMDevicesClient.Instance.eProductSubType == DeviceSubType.eDeviceSubType_TackPro)));
                    SupportPairingAnchor = TackMasterDatabase.Instance.bFirmware_PairingAnchorEnable && ((TackMasterConfiguration.TackMDevicesClient.Instance.eProductSubType == DeviceSubType.eDeviceSubType_TackLive) || (TackMasterConfiguration.TackMDevicesClient.Instance.eProductSubType == DeviceSubType.eDeviceSubType_TackPro));
                    ShowServiceSensorButton = SupportPairingAnchor && (NumberOfSensors > 0) && !IsSensorService;
                }
                else
                {
                    Debug.WriteLine("Take device.GetInfo");
                    // No sensor is assigned, so the flags fall back on the master device info.
                    // Under the TackLive subtype only a master reporting the bound sensor subtype
                    // enables the flags; under TackPro either a bound sensor or a TackPro master
                    // does. Any other configured subtype, or a null reply, clears all three flags.
                    var masterInfo = await MessageDispatcher.GetDeviceInfo();

                    Debug.WriteLine("Take device.GetInfo done");
                    if (masterInfo != null)
                    {
                        if (TackMasterConfiguration.TackMDevicesClient.Instance.eProductSubType == DeviceSubType.eDeviceSubType_TackLive)
                        {
                            RefreshBoundSensorVisibility = (((NumberOfSensors == uint.MaxValue) || (NumberOfSensors == 2)) && (masterInfo.ProductSubtype == (int)DeviceSubType.eDeviceSubType_BoundSensor));
                            SupportPairingAnchor = TackMasterDatabase.Instance.bFirmware_PairingAnchorEnable && (masterInfo.ProductSubtype == (int)DeviceSubType.eDeviceSubType_BoundSensor);
                            ShowServiceSensorButton = SupportPairingAnchor && (NumberOfSensors > 0) && !IsSensorService;
                        }
                        else if (TackMasterConfiguration.TackMDevicesClient.Instance.eProductSubType == DeviceSubType.eDeviceSubType_TackPro)
                        {
                            RefreshBoundSensorVisibility = (((NumberOfSensors == uint.MaxValue) || (NumberOfSensors == 2)) && ((masterInfo.ProductSubtype == (int)DeviceSubType.eDeviceSubType_BoundSensor) || (masterInfo.ProductSubtype == (int)DeviceSubType.eDeviceSubType_TackPro)));
                            SupportPairingAnchor = TackMasterDatabase.Instance.bFirmware_PairingAnchorEnable && ((masterInfo.ProductSubtype == (int)DeviceSubType.eDeviceSubType_BoundSensor) || (masterInfo.ProductSubtype == (int)DeviceSubType.eDeviceSubType_TackPro));
                            ShowServiceSensorButton = SupportPairingAnchor && (NumberOfSensors > 0) && !IsSensorService;
                        }
                        else
                        {
                            RefreshBoundSensorVisibility = false;
                            SupportPairingAnchor = false;
                            ShowServiceSensorButton = false;
                        }
                    }
                    else
                    {
                        RefreshBoundSensorVisibility = false;
                        SupportPairingAnchor = false;
                        ShowServiceSensorButton = false;
                    }
                }

                // Firmware verification runs only for a client that exists and has a sensor, and
                // only while IsSensorService is false. The channel 0 client first checks the bound
                // sensor version and the channel 1 client the anchor sensor version. Each then
                // overwrites bFirmwareUpToDate, so when both run the channel 1 result is the one
                // returned.
                TackMasterConfiguration.TackMDevicesClient clientDevice1 = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(WirelessChannel.Client0);
                if (clientDevice1 != null)
                {
                    if (clientDevice1.BHasSensor)
                    {
                        if (!IsSensorService)
                        {
                            VerBoundSensorUpdateVer();
                            bFirmwareUpToDate = FirmwarVersionVerification();
                        }
                    }
                }

                if (MessageDispatcher != null)
                {
                    TackMasterConfiguration.TackMDevicesClient clientDevice2 = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(WirelessChannel.Client1);
                    if (clientDevice2 != null)
                    {
                        if (clientDevice2.BHasSensor)
                        {
                            if (!IsSensorService)
                            {
                                VerAnchorSensorUpdateVer();
                                bFirmwareUpToDate = FirmwarVersionVerification();
                            }
                        }
                    }
                }

                // Applies the layout code. Every case leaves both sensor panels collapsed and only
                // adjusts their columns. Case 0 also spans the info grid over 5 columns and forces
                // the refresh and service buttons off, overriding the flags computed above.
                switch (bySwitchImage)
                {
                    case 0:
                        Panel_Client0.Visibility = System.Windows.Visibility.Collapsed;
                        Panel_Client1.Visibility = System.Windows.Visibility.Collapsed;
                        Panel_Sensor0.Visibility = System.Windows.Visibility.Collapsed;
                        Panel_Sensor1.Visibility = System.Windows.Visibility.Collapsed;

                        grid_deviceInfo.SetValue(Grid.ColumnSpanProperty, 5);
                        Panel_SensorFirmwareUpdate.Visibility = System.Windows.Visibility.Collapsed;

                        RefreshBoundSensorVisibility = false;
                        ShowServiceSensorButton = false;
                        break;

                    // Layout 1 shows only the channel 0 panel, puts the sensors in columns 1 and
                    // 2, makes the info grid span one column, and clears the channel 1 data.
                    case 1:
                        Panel_Client0.Visibility = System.Windows.Visibility.Visible;
                        Panel_Client1.Visibility = System.Windows.Visibility.Collapsed;
                        ResetClient1Info();

                        Panel_Sensor0.SetValue(Grid.ColumnProperty, 1);
                        Panel_Sensor1.SetValue(Grid.ColumnProperty, 2);
                        Panel_Sensor0.Visibility = System.Windows.Visibility.Collapsed;
                        Panel_Sensor1.Visibility = System.Windows.Visibility.Collapsed;

                        grid_deviceInfo.SetValue(Grid.ColumnSpanProperty, 1);
                        Panel_SensorFirmwareUpdate.Visibility = System.Windows.Visibility.Collapsed;
                        break;

                    // Layout 2 moves the channel 1 panel into column 1, shifts the sensors to
                    // columns 2 and 3, and clears the channel 0 data. The sensor firmware update
                    // panel is left as it was.
                    case 2:
                        Panel_Client0.Visibility = System.Windows.Visibility.Collapsed;

                        Panel_Client1.Visibility = System.Windows.Visibility.Visible;
                        Panel_Client1.SetValue(Grid.ColumnProperty, 1);

                        Panel_Sensor0.SetValue(Grid.ColumnProperty, 2);
                        Panel_Sensor1.SetValue(Grid.ColumnProperty, 3);
                        Panel_Sensor0.Visibility = System.Windows.Visibility.Collapsed;
                        Panel_Sensor1.Visibility = System.Windows.Visibility.Collapsed;
                        ResetClient0Info();
                        grid_deviceInfo.SetValue(Grid.ColumnSpanProperty, 1);
                        break;

                    // Layout 3 sets neither the grid span nor Panel_Client1's column, so both keep
                    // whatever an earlier layout set.
                    case 3:
                        Panel_Client0.Visibility = System.Windows.Visibility.Visible;
                        Panel_Client1.Visibility = System.Windows.Visibility.Visible;

                        Panel_Sensor0.SetValue(Grid.ColumnProperty, 2);
                        Panel_Sensor1.SetValue(Grid.ColumnProperty, 3);
                        Panel_Sensor0.Visibility = System.Windows.Visibility.Collapsed;
                        Panel_Sensor1.Visibility = System.Windows.Visibility.Collapsed;

                        break;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and not rethrown, so callers only ever receive the
                // up-to-date flag.
                await Logger.LogExceptionAsync("CheckDeviceVersions() failed!", ex);
            }


            // Through connection to WiFi, the master loses the client connections.
            // Because this blocks reinitialization (parameter sync), reconnect here manually.
            var clientDevice = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(WirelessChannel.Client0);
            // This runs after the try block, so it also follows a failed refresh. For a client
            // with time sync, the calling thread blocks for 500 ms before ConnectClient, and
            // IsClientNeedConnect records whether that reconnect returned OK.
            if (clientDevice != null)
            {
                if (clientDevice.BHasTimeSync)
                {
                    Task.Delay(500).Wait();
                    var result = await MessageDispatcher.ConnectClient();
                    if (result.resultCode == OperationResult.OK)
                    {
                        IsClientNeedConnect = false;
                    }
                    else
                    {
                        IsClientNeedConnect = true;
                    }
                }
            }

            return bFirmwareUpToDate;
        }

        /// <summary>
        /// Lock-guarded test-and-set of IsAsyncBtnClickFinished, shared by every button handler in
        /// this file. A click that arrives while any of them is busy returns at once, and finally
        /// releases the flag whatever the outcome. The lock covers only the check; the await
        /// happens outside it.
        /// </summary>
        private async void RefreshVersionButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            lock (AsyncBtnLock)
            {
                if (IsAsyncBtnClickFinished == false)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }
            try
            {
                // A manual refresh ignores the returned up-to-date flag.
                await CheckDeviceVersions(asUpdateVerification: false);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RefreshVersionButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Besides the shared button flag, m_bUpdateRunning keeps a second update from starting. It
        /// is set before UpdateFirmware starts, and it is cleared by UpdateFirmware where a pass
        /// ends or by the catch below.
        /// </summary>
        private async void FirmwareUpdateButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            lock (AsyncBtnLock)
            {
                if (IsAsyncBtnClickFinished == false)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }
            try
            {
                if (m_bUpdateRunning == false)
                {
                    m_bUpdateRunning = true;
                    await UpdateFirmware();
                }
            }
            catch (Exception ex)
            {
                // A failed update is no longer running, so the button starts the next one.
                m_bUpdateRunning = false;
                await Logger.LogExceptionAsync("FirmwareUpdateButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Updates the firmware of the channel 0 client and then the channel 1 client. It returns
        /// false only when a client's server version cannot be read, and true otherwise. Each pass
        /// runs only when the configured product subtype is not the bound sensor and the client
        /// exists and has a sensor. After both passes, a still-set m_bUpdateRunning is closed as a
        /// failure, then device time is synced and connections are checked again; the early false
        /// return skips all of that.
        /// </summary>
        public async Task<bool> UpdateFirmware()
        {
            // Through connection to WiFi, the master loses the client connections.
            // Because this blocks reinitialization (parameter sync), reconnect here manually.
            var c1 = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(WirelessChannel.Client0);
            // Unlike the reconnect in CheckDeviceVersions, this one has no delay and its result is
            // not examined.
            if (c1 != null)
            {
                if (c1.BHasTimeSync)
                {
                    await MessageDispatcher.ConnectClient();
                }
            }

            // UpdateStart disables both client panels and sets bUpdating before anything is
            // checked, and the progress display starts at "00".
            await FirmwareUpdateStateChanged(UpdateState.UpdateStart);
            await FirmwareUpdatePercentProgressCallback(0);

            if (TackMasterConfiguration.TackMDevicesClient.Instance.eProductSubType != DeviceSubType.eDeviceSubType_BoundSensor)
            {
                TackMasterConfiguration.TackMDevicesClient clientDevice0 = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(WirelessChannel.Client0);
                if (clientDevice0 != null)
                {
                    if (clientDevice0.BHasSensor)
                    {
                        string strSensorUpdateErrorMsg;
                        // When CanUpdateSensor returns false, its message is shown and the panels
                        // are re-enabled, but m_bUpdateRunning stays set. Unless the channel 1
                        // pass clears it, the final check therefore reports the update as finished
                        // without success.
                        bool bCanConnect = CanUpdateSensor(out strSensorUpdateErrorMsg);
                        if (!bCanConnect)
                        {
                            DialogCoordinator.ShowMessageBox(strSensorUpdateErrorMsg);
                            Panel_Client0.IsEnabled = true;
                            Panel_Client1.IsEnabled = true;

                            this.VisuPressApp.bUpdating = false;
                            this.VisuPressApp.SetGeneralModificationFlag(true);
                        }
                        else
                        {
                            var connClient1 = clientDevice0.DeviceIpAddress;
                            string strVersion;
                            string strURI;

                            // The client is addressed over plain HTTP at its device IP address,
                            // and GetVersionCheck returns the version read from that address in
                            // strVersion.
                            strURI = "http://" + connClient1;

                            // Get Verison from URI/Version
                            bool bVersionAvailable = WebAPIClientCommunication.MessageHandling.GetVersionCheck(strURI, out strVersion);
                            // Returning here skips the channel 1 pass, the closing check, the time
                            // sync and the connection check.
                            if (!bVersionAvailable)
                            {
                                // Error occured
                                DialogCoordinator.ShowMessageBox(GetPageStringResource("Get_Client_Version_Error_MSG"));
                                return false;
                            }

                            //HashCheckServerVersion
                            string strVersion_Sensor0 = string.IsNullOrEmpty(this.Client0FWVersion_Comm) ? "0.0.0.0" : this.Client0FWVersion_Comm;

                            // Update required flag: 
                            // Not update if uC is updated: -1; not necessary if equal: 0; 
                            // update if v.0 is equal to v.M and v.1 < v.M; 
                            // Update if v.0 is equal to v.M and v.2 != v.M; 
                            // Update if v.0 is equal to v.M and v.3 != v.M; 
                            // else update 1.
                            int updateRequired = 1;
                            int currentMasterUCVersion = 0;

                            // A master microcontroller version that parses to a nonzero number,
                            // together with differing version strings, yields -1: the upload is
                            // skipped and counted as success. An empty or unparsable value leaves
                            // 0, which leads to the part-by-part comparison.
                            int.TryParse(this.MasterFWVersion_uC, out currentMasterUCVersion);
                            if (strVersion_Sensor0 == strVersion)
                            {
                                updateRequired = 0;
                                // Force an Update with faulty Hash
                                if (this.Client0FWVersion_Comm_BuildHash != VisuPressVersionBuildHash)
                                {
                                    updateRequired = 1;
                                }
                            }
                            else if (currentMasterUCVersion == 0)
                            {
                                int.TryParse(strVersion_Sensor0.Split('.')[2], out int currentSensor0Version_pos2);
                                int.TryParse(strVersion_Sensor0.Split('.')[3], out int currentSensor0Version_pos3);
                                int.TryParse(strVersion.Split('.')[2], out int newSensorVersion_pos2);
                                int.TryParse(strVersion.Split('.')[3], out int newSensorVersion_pos3);

                                if (currentSensor0Version_pos2 < newSensorVersion_pos2)
                                {
                                    updateRequired = 2;
                                }
                                if (currentSensor0Version_pos3 < newSensorVersion_pos3)
                                {
                                    updateRequired = 3;
                                }

                                // Force an Update with faulty Hash
                                if (this.Client0FWVersion_Comm_BuildHash != VisuPressVersionBuildHash)
                                {
                                    updateRequired = 1;
                                }

                            }
                            else
                            {
                                updateRequired = -1;
                            }

                            // This is the normal case:
                            int result = 1;
                            // Updating to the latest firmware version is required
                            // this test will check if a firmware update is required

                            if (updateRequired > 0)
                            {
                                // For any positive code, the assigned sensor is looked up by the
                                // client's sensor connection id. When the compatibility evaluation
                                // returns 1, a client version from the master configuration is
                                // written into strVersion.
                                var clientDevice1 = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(WirelessChannel.Client0);
                                uint uSensorVersion = 0;
                                await Logger.LogAsync("Sensor0 update required (value: " + updateRequired + ")");
                                var assignedSensor = await MessageDispatcher.GetSensorInfo((uint)clientDevice1.BySensorConnectionID);
                                if (assignedSensor != null)
                                {
                                    int iMajor = 0;
                                    int iMinor = 0;
                                    int iBugFix = 0;
                                    int iClient0Type = (int)TackMasterConfiguration.TackMDevicesClient.Instance.eProductSubType;
                                    String strSensorName = assignedSensor.Name;
                                    int iSensorProductSubType = SettingsHelper.GetProductSubTypeBySn(strSensorName);
                                    if (1 == MasterDataComponents.TackMasterDatabase.TackMDataSensors.SensorProductTypeHelper.Instance.EvaluateCompatibelity(TackMasterDatabase.Instance.instanceMasterConfigurations.TackMDevices, uSensorVersion, ref iMajor, ref iMinor, ref iBugFix))
                                    {
                                        MasterConfigurations.GetClientVersion(iClient0Type, iSensorProductSubType, iMajor, iMinor, iBugFix, TackMasterDatabase.Instance.instanceMasterConfigurations.TackMDevices, out strVersion);
                                    }
                                }
                                // The code returned by UploadFirmware decides the outcome below: 0
                                // is success, -1 is reported as an upload failure, and any other
                                // value as an unknown error. The progress callback and
                                // updateRequired are passed through, and this pass passes true
                                // where the channel 1 pass passes false.
                                result = WebAPIClientCommunication.MessageHandling.UploadFirmware(strURI, this.FirmwareUpdatePercentProgressCallback, true, out string strMessage, updateRequired);
                                if (result == 0)
                                {
                                    if (clientDevice1 != null)
                                    {
                                        // After a successful client upload, the sensor at the
                                        // client connection placement gets its firmware too,
                                        // addressed by its type and by the client's sensor
                                        // connection id.
                                        var assignedAnchor = await MessageDispatcher.GetSensorInfo(MasterDataComponents.TackMasterDatabase.TackMDataSensors.SensorPlacementType.ePlacement_ClientConnection);
                                        if (assignedAnchor != null)
                                        {
                                            await Logger.LogAsync("Found assigned sensor with id "
                                                + assignedAnchor.Id
                                                + " and sensor connection id "
                                                + clientDevice1.BySensorConnectionID);
                                            WebAPIClientCommunication.MessageHandling.UploadFirmwareToBoundSensor(strURI, assignedAnchor.Type, clientDevice1.BySensorConnectionID);
                                        }
                                        else
                                        {
                                            await Logger.LogAsync("Not found assigned sensor!");
                                        }
                                    }
                                    else
                                    {
                                        await Logger.LogAsync("No Client registered, can not check for sensor update on this client!");
                                    }
                                }
                            }
                            else if (updateRequired < 0)
                            {
                                // A nonzero master microcontroller version with a differing client
                                // version skips the upload, and the pass is treated as a success.
                                result = 0;
                            }
                            else 
                            {
                                await Logger.LogAsync("Client Version is already up-to-date!");
                                m_bUpdateRunning = false;
                            }

                            // Success moves the progress to 100 and clears the running flag. It
                            // then raises UpdateSuccess, which re-enables the panels and syncs
                            // device information, and only after that clears bUpdating.
                            if (result == 0)
                            {
                                await FirmwareUpdatePercentProgressCallback(100);
                                m_bUpdateRunning = false;
                                await FirmwareUpdateStateChanged(UpdateState.UpdateSuccess);
                                this.VisuPressApp.bUpdating = false;
                            }
                            else if(result == -1)
                            {
                                // Failures go through UpdateFinished with success false, which
                                // re-enables the panels and clears bUpdating.
                                m_bUpdateRunning = false;
                                await FirmwareUpdateStateChanged(UpdateState.UpdateFinished, false, "Upload Firmware Failed!");
                            }
                            else
                            {
                                m_bUpdateRunning = false;
                                await FirmwareUpdateStateChanged(UpdateState.UpdateFinished, false, "Unknown Error!");
                            }
                        }
                    }
                }
            }
            else
            {
                // For a bound-sensor product the channel 0 pass is skipped and reported as a
                // success at once. m_bUpdateRunning is left for the channel 1 branch to clear.
                await FirmwareUpdateStateChanged(UpdateState.UpdateSuccess);
                this.VisuPressApp.bUpdating = false;
            }

            // The channel 1 pass takes the same steps as channel 0. The differences: the sensor
            // upload after success targets the impact position placement, and UploadFirmware gets
            // false instead of true. Its outcome sets the panels and bUpdating again, after
            // whatever the channel 0 pass did.
            if (TackMasterConfiguration.TackMDevicesClient.Instance.eProductSubType != DeviceSubType.eDeviceSubType_BoundSensor)
            {
                TackMasterConfiguration.TackMDevicesClient clientDevice = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(WirelessChannel.Client1);
                if (clientDevice != null)
                {
                    if (clientDevice.BHasSensor)
                    {
                        string strSensorUpdateErrorMsg;
                        bool bCanConnect = CanUpdateSensor(out strSensorUpdateErrorMsg);
                        if (!bCanConnect)
                        {
                            DialogCoordinator.ShowMessageBox(strSensorUpdateErrorMsg);
                            Panel_Client0.IsEnabled = true;
                            Panel_Client1.IsEnabled = true;

                            this.VisuPressApp.bUpdating = false;
                            this.VisuPressApp.SetGeneralModificationFlag(true);
                        }
                        else
                        {
                            var connClient2 = clientDevice.DeviceIpAddress;
                            string strVersion;
                            string strURI;

                            strURI = "http://" + connClient2;

                            //Get Verison from URI/Version
                            bool bVersionAvailable = WebAPIClientCommunication.MessageHandling.GetVersionCheck(strURI, out strVersion);
                            if (!bVersionAvailable)
                            {
                                // Error occured
                                DialogCoordinator.ShowMessageBox(GetPageStringResource("Get_Client_Version_Error_MSG"));
                                return false;
                            }

                            //HashCheckServerVersion
                            string strVersion_Sensor1 = string.IsNullOrEmpty(this.Client1FWVersion_Comm) ? "0.0.0.0" : this.Client1FWVersion_Comm;

                            // Update required flag: Not update if uC is updated: -1; not necessary if equal: 0; update if v.0 is equal to v.M and v.1 < v.M; update if v.0 is equal to v.M and v.2 != v.M; update if v.0 is equal to v.M and v.3 != v.M; else update 1.
                            int updateRequired = 1;
                            // Same code selection as the channel 0 pass, using
                            // Client1FWVersion_Comm and Client1FWVersion_Comm_BuildHash for the
                            // installed side.
                            int currentMasterUCVersion = 0;

                            int.TryParse(this.MasterFWVersion_uC, out currentMasterUCVersion);
                            if (strVersion_Sensor1 == strVersion)
                            {
                                updateRequired = 0;
                                // Force an Update with faulty Hash
                                if (this.Client1FWVersion_Comm_BuildHash != VisuPressVersionBuildHash)
                                {
                                    updateRequired = 1;
                                }
                            }
                            else if (currentMasterUCVersion == 0)
                            {
                                int.TryParse(strVersion_Sensor1.Split('.')[2], out int currentSensor1Version_pos2);
                                int.TryParse(strVersion_Sensor1.Split('.')[3], out int currentSensor1Version_pos3);
                                int.TryParse(strVersion.Split('.')[2], out int newSensorVersion_pos2);
                                int.TryParse(strVersion.Split('.')[3], out int newSensorVersion_pos3);

                                if (currentSensor1Version_pos2 < newSensorVersion_pos2)
                                {
                                    updateRequired = 2;
                                }
                                if (currentSensor1Version_pos3 < newSensorVersion_pos3)
                                {
                                    updateRequired = 3;
                                }

                                // Force an Update with faulty Hash
                                if (this.Client1FWVersion_Comm_BuildHash != VisuPressVersionBuildHash)
                                {
                                    updateRequired = 1;
                                }

                            }
                            else
                            {
                                updateRequired = -1;
                            }

                            // This is the normal case:
                            int result = 1;
                            //Updating to the latest firmware version is required
                            // this test will check if a firmware update is required

                            if (updateRequired > 0)
                            {
                                var clientDevice2 = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(WirelessChannel.Client1);
                                uint uSensorVersion = 0;
                                var assignedSensor = await MessageDispatcher.GetSensorInfo((uint)clientDevice2.BySensorConnectionID);
                                if (assignedSensor != null)
                                {
                                    int iMajor = 0;
                                    int iMinor = 0;
                                    int iBugFix = 0;
                                    int iClient1Type = (int)TackMasterConfiguration.TackMDevicesClient.Instance.eProductSubType;
                                    String strSensorName = assignedSensor.Name;
                                    int iSensorProductSubType = SettingsHelper.GetProductSubTypeBySn(strSensorName);
                                    if (1 == MasterDataComponents.TackMasterDatabase.TackMDataSensors.SensorProductTypeHelper.Instance.EvaluateCompatibelity(TackMasterDatabase.Instance.instanceMasterConfigurations.TackMDevices, uSensorVersion, ref iMajor, ref iMinor, ref iBugFix))
                                    {
                                        MasterConfigurations.GetClientVersion(iClient1Type, iSensorProductSubType, iMajor, iMinor, iBugFix, TackMasterDatabase.Instance.instanceMasterConfigurations.TackMDevices, out strVersion);
                                    }
                                }
                                // Same result codes as in the channel 0 pass: 0 success, -1 upload
                                // failure, anything else unknown error.
                                result = WebAPIClientCommunication.MessageHandling.UploadFirmware(strURI, this.FirmwareUpdatePercentProgressCallback, false, out string strMessage, updateRequired);

                                if (result == 0)
                                {
                                    if (clientDevice2 != null)
                                    {
                                        // Here the sensor upload after a successful client upload
                                        // targets the impact position placement instead of the
                                        // client connection placement.
                                        var assignedAnchor = await MessageDispatcher.GetSensorInfo(MasterDataComponents.TackMasterDatabase.TackMDataSensors.SensorPlacementType.ePlacement_ImpactPosition);
                                        if (assignedAnchor != null)
                                        {
                                            await Logger.LogAsync("Found assigned sensor with id "
                                                + assignedAnchor.Id
                                                + " and sensor connection id "
                                                + clientDevice2.BySensorConnectionID);
                                            WebAPIClientCommunication.MessageHandling.UploadFirmwareToBoundSensor(strURI, assignedAnchor.Type, clientDevice2.BySensorConnectionID);
                                        }
                                        else
                                        {
                                            await Logger.LogAsync("Not found assigned sensor!");
                                        }
                                    }
                                    else
                                    {
                                        await Logger.LogAsync("No Client registered, can not check for sensor update on this client!");
                                    }
                                }
                            }
                            else if (updateRequired < 0)
                            {
                                result = 0;
                            }
                            else 
                            {
                                await Logger.LogAsync("Client Version is already up-to-date!");
                                m_bUpdateRunning = false;
                            }

                            if (result == 0)
                            {
                                await FirmwareUpdatePercentProgressCallback(100);
                                m_bUpdateRunning = false;
                                await FirmwareUpdateStateChanged(UpdateState.UpdateSuccess);
                                this.VisuPressApp.bUpdating = false;
                            }
                            else if(result == -1)
                            {
                                m_bUpdateRunning = false;
                                await FirmwareUpdateStateChanged(UpdateState.UpdateFinished, false, "Upload Firmware Failed!");
                            }
                            else
                            {
                                m_bUpdateRunning = false;
                                await FirmwareUpdateStateChanged(UpdateState.UpdateFinished, false, "Unknown Error");
                            }
                        }
                    }
                }
            }
            else
            {
                // For a bound-sensor product both passes take their skip branch. This one also
                // clears m_bUpdateRunning, so the closing check does not report a failure.
                m_bUpdateRunning = false;
                await FirmwareUpdateStateChanged(UpdateState.UpdateSuccess);
                this.VisuPressApp.bUpdating = false;
            }

            // No client pass ended the update it started (no client on either channel): it ends
            // as failed, which enables the panels again.
            if (m_bUpdateRunning)
            {
                m_bUpdateRunning = false;
                await FirmwareUpdateStateChanged(UpdateState.UpdateFinished, false, "No client found!");
            }

            //SyncToClientButtonClick
            Debug.WriteLine("SyncToClientButtonClick.");
            // Both steps follow every path that did not return early, including failed uploads.
            await SyncDeviceTimeTask();

            await SessionDetails.CheckConnectionsAsync();

            return true;
        }

        /// <summary>
        /// Central state handler for the update; it returns true. UpdateStart disables both client
        /// panels and marks the app as updating and modified. UpdateFinished acts only when
        /// successState is false, re-enabling the panels and clearing bUpdating, so a successful
        /// finish changes nothing here. UpdateSuccess re-enables the panels and awaits
        /// SyncDevicesInformations but leaves bUpdating to the caller, which clears it afterwards.
        /// </summary>
        public async Task<bool> FirmwareUpdateStateChanged(UpdateState eUpdateState, bool successState = true, string result = null)
        {
            await Logger.LogAsync("FirmwareUpdateStateChanged state = " + eUpdateState.ToString());

            switch (eUpdateState)
            {
                case UpdateState.UpdateStart:
                    Panel_Client0.IsEnabled = false;
                    Panel_Client1.IsEnabled = false;

                    this.VisuPressApp.bUpdating = true;
                    this.VisuPressApp.SetGeneralModificationFlag(true);
                    break;

                case UpdateState.UpdateFinished:
                    if (successState == false)
                    {
                        Panel_Client0.IsEnabled = true;
                        Panel_Client1.IsEnabled = true;

                        this.VisuPressApp.bUpdating = false;
                        this.VisuPressApp.SetGeneralModificationFlag(true);
                    }
                    break;

                case UpdateState.UpdateSuccess:
                    // enable anyway
                    Panel_Client0.IsEnabled = true;
                    Panel_Client1.IsEnabled = true;
                    await SyncDevicesInformations();
                    break;
            }

            return true;
        }

        /// <summary>
        /// Computed on every read with no backing field, so bindings see a change only when
        /// something raises its notification, as CheckVersionButton_Click does. It returns the
        /// newer release's name only when the update manager, its release and a non-empty name all
        /// exist and an update is flagged as available. Otherwise it returns the page resource
        /// text.
        /// </summary>
        public string SoftwareUpdateButtonLabel
        {
            get
            {
                if
                (
                        (VisuPressApp.UpdateManager != null)
                     && (VisuPressApp.UpdateManager.NewRelease != null)
                     && (VisuPressApp.UpdateManager.NewRelease.AvailableVersionName != null)
                     && (VisuPressApp.UpdateManager.NewRelease.AvailableVersionName != "")
                     && (VisuPressApp.UpdateManager.IsUpdateAvailable == true)
                )
                {
                    return VisuPressApp.UpdateManager.NewRelease.AvailableVersionName;
                }
                else
                {
                    return GetPageStringResource("SoftwareUpdateButton_Content2");
                }
            }
        }

        /// <summary>
        /// Formats the percentage with at least two digits for the main window label. A value below
        /// 10 is added to 100 and the leading digit is dropped, so 7 becomes "107" and then "07",
        /// and 0 becomes "00". The numeric value goes to the progress bar unchanged, and the
        /// one-tick delay makes each call yield once to its caller.
        /// </summary>
        public async Task FirmwareUpdatePercentProgressCallback(int percentDone)
        {
            string tempPercentDone = "";
            if (percentDone < 10)
            {
                tempPercentDone = (100 + percentDone).ToString().Substring(1);
            }
            else
            {
                tempPercentDone = percentDone.ToString();
            }
            VisuPressMainWindow.FirmwareLibLabel = tempPercentDone;
            VisuPressMainWindow.FirmwareLibPercent = percentDone;
            await Task.Delay(TimeSpan.FromTicks(1));
        }

        /// <summary>
        /// Passes the app's flag through with no backing field, so bindings pick up a change only
        /// when CheckVersionButton_Click raises the notification.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get
            {
                return this.VisuPressApp.IsUpdateAvailable;
            }
        }

        /// <summary>
        /// Asks the app to check for a newer release, refreshes both update bindings, and sets the
        /// settings menu icon to the update variant or back to the plain one. The inner catch logs
        /// failures, and the outer finally releases the shared button flag even if that logging
        /// throws.
        /// </summary>
        private async void CheckVersionButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncBtnLock)
            {
                if (IsAsyncBtnClickFinished == false)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }
            try
            {
                try
                {
                    await VisuPressApp.CheckForUpdate();
                    NotifyPropertyChanged("IsUpdateAvailable");
                    NotifyPropertyChanged("SoftwareUpdateButtonLabel");
                    {
                        // The menu item is looked up by name on every click. If it is missing, the
                        // icon assignment throws and the inner catch logs it.
                        Talmevio.AppConstructionKit.Navigation.NavigationMenuItem tmp = TackMainWindow.NavigationMenu.MainMenu.GetMenuItem("Settings_MenuItem");
                        if (IsUpdateAvailable)
                        {
                            tmp.ItemIcon = ImageUtil.GetImageSourceFromResource(Properties.VisuPressMainWindow.Settings_MenuItem_Update_Icon, null);
                        }
                        else
                        {
                            tmp.ItemIcon = ImageUtil.GetImageSourceFromResource(Properties.VisuPressMainWindow.Settings_MenuItem_Icon, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("CheckVersionButton_Click() failed!", ex);
                }
            }
            finally
            {
                IsAsyncBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Downloads only when the last check reported an update. Otherwise the click does nothing
        /// beyond taking and releasing the shared button flag.
        /// </summary>
        private async void SoftwareUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncBtnLock)
            {
                if (IsAsyncBtnClickFinished == false)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }
            try
            {
                if (IsUpdateAvailable)
                {
                    await VisuPressApp.DownloadNewerRelease();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SoftwareUpdateButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Opens the changelog only when an update is available, under the same shared button flag
        /// as the other handlers.
        /// </summary>
        private async void SoftwareUpdateInfoButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncBtnLock)
            {
                if (IsAsyncBtnClickFinished == false)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }
            try
            {
                if (IsUpdateAvailable)
                {
                    await VisuPressApp.OpenChangelog();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SoftwareUpdateInfoButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncBtnClickFinished = true;
            }
        }
    }
}
