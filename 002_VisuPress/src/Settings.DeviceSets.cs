using FtdiCommunication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress
{
    public partial class Settings : VisuPressPageBase, IVisuPressPage
    {
        #region Device Set Config - USBMaster connection state switching

        /// <summary>
        /// Any change of the connection state re-checks the feature and rebuilds the configuration
        /// list.
        /// </summary>
        private async Task MasterDataDetails_USBMasterConnectionStateChanged(FTDI_USBDeviceInfo usbDevice, USBMasterConnectionState oldState, USBMasterConnectionState newState)
        {
            string str = "?";
            if (usbDevice != null)
            {
                str = usbDevice.PnPDeviceId;
            }
            if (oldState == USBMasterConnectionState.Connected && newState == USBMasterConnectionState.Disconnected)
            {
                await Logger.LogInfoAsync($"USBMaster {str} unplugged!");
            }
            else if (oldState == USBMasterConnectionState.Disconnected && newState == USBMasterConnectionState.Connected)
            {
                await Logger.LogInfoAsync($"USBMaster {str} plugged in!");
            }
            else
            {
                await Logger.LogInfoAsync($"USBMaster {str}: old state: {oldState} new state {newState}");
            }

            await CheckDeviceSetConfigFeature();

            await InitDeviceSetConfigurations();
        }

        #endregion

        #region Device Set Config - list

        /// <summary>
        /// The device set configurations shown in the list.
        /// </summary>
        public List<DeviceSetConfigContainer> DeviceSetConfigurationList
        {
            get => m_lstDeviceSetConfigList;
        }

        /// <summary>
        /// Builds the device set configuration list: only the default entry without the USB master,
        /// otherwise the configurations stored on the USB master (Id "0" is the default at index 0).
        /// The list is replaced only when it differs, and the active configuration is selected.
        /// </summary>
        public async Task<bool> InitDeviceSetConfigurations()
        {
            bool bRes = false;
            try
            {
                List<DeviceSetConfigContainer> tmpListDeviceSetConfigList = new List<DeviceSetConfigContainer>();

                if (IsUSBMasterConnected == false)
                {
                    tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text });
                }
                else
                {
                    if (!await AddDeviceSetConfigsOfUSBMaster(ConnectionManager, tmpListDeviceSetConfigList))
                    {
                        return false;
                    }
                }

                // compare entrys and skip further process if they are identical
                if (m_lstDeviceSetConfigList != null && m_lstDeviceSetConfigList.Count > 0 && m_lstDeviceSetConfigList.Count == tmpListDeviceSetConfigList.Count)
                {
                    bool rebuildTmpDevSetConfigs = false;
                    for (int i = 0; i < m_lstDeviceSetConfigList.Count; i++)
                    {
                        if (m_lstDeviceSetConfigList[i].GetAsStringDictionary() != tmpListDeviceSetConfigList[i].GetAsStringDictionary())
                        {
                            rebuildTmpDevSetConfigs = true;
                            break;
                        }
                    }
                    if (!rebuildTmpDevSetConfigs)
                    {
                        return true;
                    }
                }

                m_lstDeviceSetConfigList = tmpListDeviceSetConfigList;

                // Ids that do not parse as a byte, or that are not in the list, select index 0, which
                // is the default entry.
                int count = -1;
                byte byActiveDevSetCfgId = 0;
                if (byte.TryParse(CurrentActiveDeviceSetConfigId, out byActiveDevSetCfgId))
                {
                    count = m_lstDeviceSetConfigList.IndexOf(m_lstDeviceSetConfigList.Where(it => it.Id == byActiveDevSetCfgId).FirstOrDefault());
                }
                CurrentDeviceSetConfigListIndex = (count >= 0) ? count : 0;
                bRes = true;
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("InitDeviceSetConfigurations() failed!", exc);
            }
            finally
            {
                // Runs on every exit, so the bindings always show the current state.
                UpdateCurrentSelectedDeviceSetConfig();

                if (m_nCurrentDeviceSetConfigListIndex >= 0 && m_nCurrentDeviceSetConfigListIndex < m_lstDeviceSetConfigList.Count)
                {
                    NotifyPropertyChanged("DeviceSetConfigurationList");
                    NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
                    // The list view is also set directly, because the list object may have been
                    // replaced while its index stayed the same.
                    DeviceSetConfigListView.SelectedIndex = CurrentDeviceSetConfigListIndex;
                }
            }
            return bRes;
        }

        #endregion

        #region Device Set Config - device 1 pairing

        /// <summary>
        /// Label of the pair button of device 1; the "pairing" text wins even for the default set.
        /// </summary>
        public string PairDevice1Button_Label
        {
            get
            {
                if (IsSelectedDevSetConfigDev1Pairing)
                    return GetPageStringResource("PairDevice1ButtonLabel_Content_Pairing");

                else if (CurrentSelectedDevSetConfig != null && CurrentSelectedDevSetConfig.IsDefaultConfig)
                    return GetPageStringResource("PairDevice1ButtonLabel_Content_RePairable");

                else if (IsSelectedDevSetConfigDev1Paired)
                    return GetPageStringResource("PairDevice1ButtonLabel_Content_Paired");

                else
                    return GetPageStringResource("PairDevice1ButtonLabel_Content_Unpaired");
            }
        }

        /// <summary>
        /// Tooltip of the pair button of device 1, in the same order as the label.
        /// </summary>
        public string PairDevice1Button_Tooltip
        {
            get
            {
                if (IsSelectedDevSetConfigDev1Pairing)
                    return GetPageStringResource("PairDevice1ButtonTooltip_Content_Pairing");

                else if (CurrentSelectedDevSetConfig != null && CurrentSelectedDevSetConfig.IsDefaultConfig)
                    return GetPageStringResource("PairDevice1ButtonTooltip_Content_RePairable");

                else if (IsSelectedDevSetConfigDev1Paired)
                    return GetPageStringResource("PairDevice1ButtonTooltip_Content_Paired");

                else
                    return GetPageStringResource("PairDevice1ButtonTooltip_Content_Unpaired");
            }
        }

        /// <summary>
        /// True when the selected set holds a real MAC address for device 1 (slot 1).
        /// </summary>
        public bool IsSelectedDevSetConfigDev1Paired
        {
            get
            {
                DeviceSetConfigContainer selectedDevSetCfg = DeviceSetConfigListView.SelectedItem as DeviceSetConfigContainer;
                if (selectedDevSetCfg == null || selectedDevSetCfg.ClientMacAddresses == null || !selectedDevSetCfg.ClientMacAddresses.ContainsKey(1))
                    return false;

                // A slot holding PhysicalAddress.None counts as unpaired.
                return selectedDevSetCfg.ClientMacAddresses[1] != PhysicalAddress.None;
            }
        }

        /// <summary>
        /// True while device 1 of the selected set is being paired.
        /// </summary>
        public bool IsSelectedDevSetConfigDev1Pairing
        {
            get { return m_bDev1Pairing; }

            set
            {
                m_bDev1Pairing = value;
                NotifyPropertyChanged("IsSelectedDevSetConfigDev1Pairing");

                NotifyPropertyChanged("IsSelectedDevSetConfigDev1Paired");
                NotifyPropertyChanged("PairDevice1Button_Label");
                NotifyPropertyChanged("PairDevice1Button_Tooltip");
            }
        }

        #endregion
    }
}
