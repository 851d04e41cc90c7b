/*
 * Manages the device set configurations stored on a USB master: the list the user picks from, each
 * set's LED colour and the pairing of client devices 1 and 2 to a set. Button and selection
 * handlers call the async class functions. These reach ConnectionManager.Connection with the
 * master's PnPDeviceId and change m_lstDeviceSetConfigList only after the master reports success.
 * Most derived properties are computed on every read. After state changes, the handlers therefore
 * call UpdateRestrictions or UpdateCurrentSelectedDeviceSetConfig to raise change notifications
 * for them. The handlers swallow exceptions, while the class functions log them and return -1,
 * false, null or PhysicalAddress.None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Extensions;
using VisuPress.Logging;

namespace VisuPress
{
  #region DEVICE SETUP CONFIG

  public partial class Settings
  {
    #region CONSTANTS (INTERNAL)

    #region N/A

    #endregion
    #endregion
    #region INTERNAL MEMBERS

    /// <summary>
    /// Visible string, when the Version information could not be read
    /// </summary>
    private static string m_strInfoDefault = "?";


    #endregion
    #region PROPERTIES

    /// <summary>
    /// Checks run in a fixed order: pairing in progress, then a default set (re-pairable), then
    /// paired, then unpaired. For example, a default set that already holds a device 2 address
    /// still shows the re-pairable text.
    /// </summary>
    public string PairDevice2Button_Label
    {
      get
      {
        if (IsSelectedDevSetConfigDev2Pairing)
          return GetPageStringResource("PairDevice2ButtonLabel_Content_Pairing");

        else if (CurrentSelectedDevSetConfig != null && CurrentSelectedDevSetConfig.IsDefaultConfig)
          return GetPageStringResource("PairDevice2ButtonLabel_Content_RePairable");

        else if (IsSelectedDevSetConfigDev2Paired)
          return GetPageStringResource("PairDevice2ButtonLabel_Content_Paired");

        else
          return GetPageStringResource("PairDevice2ButtonLabel_Content_Unpaired");
      }
    }
    /// <summary>
    /// Uses the same precedence as the label, so label and tooltip always describe the same state.
    /// </summary>
    public string PairDevice2Button_Tooltip
    {
      get
      {
        if (IsSelectedDevSetConfigDev2Pairing)
          return GetPageStringResource("PairDevice2ButtonTooltip_Content_Pairing");

        else if (CurrentSelectedDevSetConfig != null && CurrentSelectedDevSetConfig.IsDefaultConfig)
          return GetPageStringResource("PairDevice1ButtonTooltip_Content_RePairable");

        else if (IsSelectedDevSetConfigDev2Paired)
          return GetPageStringResource("PairDevice2ButtonTooltip_Content_Paired");

        else
          return GetPageStringResource("PairDevice2ButtonTooltip_Content_Unpaired");
      }
    }

    /// <summary>
    /// True only when the selected set maps client address 2 to an address other than
    /// PhysicalAddress.None. No selection, a null or empty map, or a missing key 2 all give false.
    /// </summary>
    public bool IsSelectedDevSetConfigDev2Paired
    {
      get
      {
        if (DeviceSetConfigListView.SelectedItem == null)
          return false;

        if ((DeviceSetConfigListView.SelectedItem as DeviceSetConfigContainer).ClientMacAddresses == null)
          return false;

        if ((DeviceSetConfigListView.SelectedItem as DeviceSetConfigContainer).ClientMacAddresses.Count == 0)
          return false;

        if (!(DeviceSetConfigListView.SelectedItem as DeviceSetConfigContainer).ClientMacAddresses.ContainsKey(2))
          return false;

        if ((DeviceSetConfigListView.SelectedItem as DeviceSetConfigContainer).ClientMacAddresses[2] == PhysicalAddress.None)
          return false;

        return true;
      }
    }
    /// <summary>
    /// Pairing is refused without a selection, without a connected master, or while either device
    /// is pairing. After those checks, a default set is always pairable.
    /// </summary>
    public bool IsSelectedDevSetConfigDev2Pairable
    {
      get
      {
        if (DeviceSetConfigListView.SelectedItem == null)
          return false;

        if (!IsUSBMasterConnected)
          return false;

        if (IsSelectedDevSetConfigDev1Pairing || IsSelectedDevSetConfigDev2Pairing)
          return false;

        if ((DeviceSetConfigListView.SelectedItem as DeviceSetConfigContainer).IsDefaultConfig)
          return true;

        if ((DeviceSetConfigListView.SelectedItem as DeviceSetConfigContainer).ClientMacAddresses == null)
          return true;
        if ((DeviceSetConfigListView.SelectedItem as DeviceSetConfigContainer).ClientMacAddresses.Count == 0)
          return true;

        // Only a stored non-None address in slot 2 blocks pairing. A slot reset to None by
        // PairDeviceSetDevice makes device 2 pairable again.
        if ((DeviceSetConfigListView.SelectedItem as DeviceSetConfigContainer).ClientMacAddresses.ContainsKey(2))
          if ((DeviceSetConfigListView.SelectedItem as DeviceSetConfigContainer).ClientMacAddresses[2] != PhysicalAddress.None)
            return false;

        return true;
      }
    }
    /// <summary>
    /// Paired, label, tooltip and opacity all read this flag, so each assignment raises
    /// notifications for all of them.
    /// </summary>
    public bool IsSelectedDevSetConfigDev2Pairing
    {
      get { return m_bDev2Pairing; }

      set
      {
        m_bDev2Pairing = value;
        NotifyPropertyChanged("IsSelectedDevSetConfigDev2Pairing");

        NotifyPropertyChanged("IsSelectedDevSetConfigDev2Paired");
        NotifyPropertyChanged("PairDevice2Button_Label");
        NotifyPropertyChanged("PairDevice2Button_Tooltip");
        NotifyPropertyChanged("SelectedDevSetConfigDev2Opacity");
      }
    }
    /// <summary>
    /// Gives 1.0 while pairing, and 0.5 when device 2 is neither paired nor connected as a client.
    /// Otherwise it gives 1.0, for example when paired but not connected.
    /// </summary>
    public double SelectedDevSetConfigDev2Opacity
    {
      get
      {
        if (IsSelectedDevSetConfigDev2Pairing)
          return 1.0f; // Full opacity when pairing

        // Dev2 isn't connected and not paired:
        if (!IsSelectedDevSetConfigDev2Paired &&
            !IsClientDevice2Connected)
          return 0.5f;

        return 1.0F;
      }
    }

    public int CurrentDeviceSetConfigListIndex
    {
      get { return m_nCurrentDeviceSetConfigListIndex; }

      set
      {
        // Negative values and values above the list count are ignored. A value equal to the count
        // is accepted, and CurrentSelectedDevSetConfig then returns null.
        if (value < 0 || value > m_lstDeviceSetConfigList.Count)
          return;

        if (m_nCurrentDeviceSetConfigListIndex != value)
          m_nCurrentDeviceSetConfigListIndex = value;

        int nNewListIndex = m_nCurrentDeviceSetConfigListIndex;
        int nNewListCount = DeviceSetConfigListView.Items.Count;

        // Notifications fire even when the index did not change, so bound views always re-read the
        // selected set and its colour.
        NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
        NotifyPropertyChanged("CurrentSelectedDevSetConfig");

        NotifyPropertyChanged("CurrentSelectedDevSetConfigLEDColorIndex");
      }
    }

    /// <summary>
    /// Reads -1 when no set is selected. The setter writes into the selected set's
    /// CurrentLEDColorIndex, if there is one, and always notifies.
    /// </summary>
    public int CurrentSelectedDevSetConfigLEDColorIndex
    {
      get
      {
        if (CurrentSelectedDevSetConfig != null)
          return CurrentSelectedDevSetConfig.CurrentLEDColorIndex;
        else
          return -1;
      }
      set
      {
        if (CurrentSelectedDevSetConfig != null)
          CurrentSelectedDevSetConfig.CurrentLEDColorIndex = value;
        NotifyPropertyChanged("CurrentSelectedDevSetConfigLEDColorIndex");
      }
    }
    /// <summary>
    /// Builds fresh copies of the base colours and disables every colour some set already uses. For
    /// example, base colours A, B and C, with set 0 on A and the selected set 1 on B, give A
    /// disabled and B and C enabled.
    /// </summary>
    public List<LEDColorContainer> CurrentSelectedDevSetConfigDevSetConfigLEDColors
    {
      get
      {
        List<LEDColorContainer> lstLEDColorsUsable = DeviceSetConfigContainer.DeviceSetBaseLEDColors.Select(item => new LEDColorContainer(item)).ToList();
        foreach (DeviceSetConfigContainer devSetCfg in DeviceSetConfigurationList)
        {
          LEDColorContainer lstLEDColorsTmp = devSetCfg.DeviceSetLEDColorContainer;
          foreach (LEDColorContainer itemLed in lstLEDColorsUsable)
            if (lstLEDColorsTmp.LEDColorBytes.SequenceEqual(itemLed.LEDColorBytes))
              itemLed.IsEnabled = false;
        }

        // Re-enables the selected set's own colour so it stays choosable. The set's LEDColorIndex
        // is used as a position in the base list, so indices must match list positions.
        if (CurrentSelectedDevSetConfig != null)
          lstLEDColorsUsable[CurrentSelectedDevSetConfig.DeviceSetLEDColorContainer.LEDColorIndex].IsEnabled = true;

        return lstLEDColorsUsable;
      }
    }

    /// <summary>
    /// Returns null for an empty or null list and for any index outside 0 to count minus 1.
    /// </summary>
    public DeviceSetConfigContainer CurrentSelectedDevSetConfig
    {
      get
      {
        if (DeviceSetConfigurationList != null && DeviceSetConfigurationList.Count > 0 &&
            CurrentDeviceSetConfigListIndex >= 0 && CurrentDeviceSetConfigListIndex < DeviceSetConfigurationList.Count)
          return DeviceSetConfigurationList[CurrentDeviceSetConfigListIndex];
        else
          return null;
      }
    }
    /// <summary>
    /// Holds the active set's byte Id as text. The selection handler compares it with
    /// Id.ToString().
    /// </summary>
    public string CurrentActiveDeviceSetConfigId
    {
      get { return m_CurrentActiveDeviceSetConfigId; }
      set
      {
        if (m_CurrentActiveDeviceSetConfigId != value)
          m_CurrentActiveDeviceSetConfigId = value;
        NotifyPropertyChanged("CurrentActiveDeviceSetConfigId");
      }
    }
    #endregion
    #region EVENT HANDLER

    /// <summary>
    /// Creates a set with the smallest free Id and the first unused colour. It saves the set
    /// through AddDeviceSetConfiguration and selects it when it was added.
    /// </summary>
    private async void AddCfgButton_Clicked(object sender, System.Windows.RoutedEventArgs e)
    {
      // Exceptions are swallowed because an async void handler has no caller to receive them.
      try
      {
        // The new Id is the smallest Id that no set uses yet. With sets 0 and 1 present the new Id
        // is 2. If a set in the middle was removed, its free Id is taken again.
        byte newId = 0;
        while (DeviceSetConfigurationList.Any(it => it.Id == newId))
          newId++;
        DeviceSetConfigContainer newDevSetCfg = new DeviceSetConfigContainer() { Id = newId };

        List<LEDColorContainer> lstLEDColorsUsable = DeviceSetConfigContainer.DeviceSetBaseLEDColors.Select(item => new LEDColorContainer(item)).ToList();
        foreach (DeviceSetConfigContainer devSetCfg in DeviceSetConfigurationList)
        {
          LEDColorContainer lstLEDColorsTmp = devSetCfg.DeviceSetLEDColorContainer;
          foreach (LEDColorContainer itemLed in lstLEDColorsUsable)
            if (lstLEDColorsTmp.LEDColorBytes.SequenceEqual(itemLed.LEDColorBytes))
              itemLed.IsEnabled = false;
        }
        // The first still-enabled colour becomes the new set's colour. If every colour is taken,
        // the container keeps its initial CurrentLEDColorIndex.
        foreach (LEDColorContainer item in lstLEDColorsUsable)
          if (item.IsEnabled)
          {
            newDevSetCfg.CurrentLEDColorIndex = item.LEDColorIndex;
            break;
          }

        // A failed add returns -1, which also passes the count test below, so SelectedIndex is
        // then set to -1.
        int newIdx = await AddDeviceSetConfiguration(newDevSetCfg);
        if (newIdx < DeviceSetConfigListView.Items.Count)
        {
          DeviceSetConfigListView.SelectedIndex = newIdx;
          CurrentSelectedDevSetConfigLEDColorIndex = newDevSetCfg.CurrentLEDColorIndex;
        }

        NotifyPropertyChanged("CurrentSelectedDevSetConfig");
        NotifyPropertyChanged("CurrentSelectedDevSetConfigLEDColorIndex");
        NotifyPropertyChanged("DeviceSetConfigurationList");
        NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
        NotifyPropertyChanged("CanAddNewDeviceSetConfiguration");
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// The button's Tag must hold the set's Id as a boxed byte. A missing Tag or a Tag of any other
    /// type does nothing.
    /// </summary>
    private async void RemoveCfgButton_Clicked(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        if (sender != null)
          if (((System.Windows.Controls.Button)sender).Tag != null)
            if (((System.Windows.Controls.Button)sender).Tag.GetType() == typeof(byte))
            {
              byte selectedDevSetCfgId = (byte)((System.Windows.Controls.Button)sender).Tag;
              DeviceSetConfigContainer selectedDevSetCfg = m_lstDeviceSetConfigList.Where(it => it.Id == selectedDevSetCfgId).FirstOrDefault();

              // After the master confirms the delete, the selection moves to the last remaining
              // set, or to -1 when none remain.
              if (selectedDevSetCfg != null)
                if (selectedDevSetCfg != null)
                  if (await DeleteDeviceSetConfiguration(selectedDevSetCfg))
                    DeviceSetConfigListView.SelectedIndex = (DeviceSetConfigurationList.Count - 1);

              // These notifications and UpdateRestrictions run even when no set was found or the
              // delete failed.
              NotifyPropertyChanged("DeviceSetConfigurationList");
              NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");

              UpdateRestrictions();
            }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Refreshes the master connection state and the selection, then every dependent restriction.
    /// </summary>
    private void UpdateCurrentSelectedDeviceSetConfig()
    {
      NotifyPropertyChanged("IsUSBMasterConnected");
      NotifyPropertyChanged("USBMasterOpacity");

      NotifyPropertyChanged("IsDevSetConfigSelected");

      NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");

      UpdateRestrictions();
    }

    /// <summary>
    /// Raises changes for all properties derived from the selection, the pairing flags and the
    /// connection, because none of them notify by themselves.
    /// </summary>
    private void UpdateRestrictions()
    {
      NotifyPropertyChanged("IsEditableDevSetConfigSelected");
      NotifyPropertyChanged("USBMasterPairing");
      NotifyPropertyChanged("USBMasterConnectedAndNotPairing");

      NotifyPropertyChanged("IsSelectedDevSetConfigDev1Pairing");
      NotifyPropertyChanged("IsSelectedDevSetConfigDev1Paired");
      NotifyPropertyChanged("IsSelectedDevSetConfigDev1Pairable");
      NotifyPropertyChanged("SelectedDevSetConfigDev1Opacity");
      NotifyPropertyChanged("PairDevice1Button_Label");
      NotifyPropertyChanged("PairDevice1Button_Tooltip");

      NotifyPropertyChanged("IsSelectedDevSetConfigDev2Pairing");
      NotifyPropertyChanged("IsSelectedDevSetConfigDev2Paired");
      NotifyPropertyChanged("IsSelectedDevSetConfigDev2Pairable");
      NotifyPropertyChanged("SelectedDevSetConfigDev2Opacity");
      NotifyPropertyChanged("PairDevice2Button_Label");
      NotifyPropertyChanged("PairDevice2Button_Tooltip");

      // The colour list is raised before the index is reassigned, so the combo box holds the
      // refreshed items when its selection is set. Assigning the index also writes it back into
      // the set's CurrentLEDColorIndex.
      if (CurrentSelectedDevSetConfig != null)
      {
        NotifyPropertyChanged("CurrentSelectedDevSetConfigDevSetConfigLEDColors");
        CurrentSelectedDevSetConfigLEDColorIndex = CurrentSelectedDevSetConfig.DeviceSetLEDColorContainer.LEDColorIndex;
      }

      NotifyPropertyChanged("CanAddNewDeviceSetConfiguration");
    }

    private async void DeviceSetConfigListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      try
      {
        UpdateRestrictions();

        // Activates the newly selected set on the master only when its Id differs from the active
        // one.
        if (CurrentDeviceSetConfigListIndex >= 0 && CurrentDeviceSetConfigListIndex < DeviceSetConfigurationList.Count)
        {
          byte newDevSetcfgId = DeviceSetConfigurationList[CurrentDeviceSetConfigListIndex].Id;
          // The Id is stored only after the master reports success, so a failed activation is
          // tried again on the next selection change.
          if (CurrentActiveDeviceSetConfigId != newDevSetcfgId.ToString())
            if (await ActivateDeviceSetConfiguration(newDevSetcfgId))
              CurrentActiveDeviceSetConfigId = newDevSetcfgId.ToString();
        }

        UpdateCurrentSelectedDeviceSetConfig();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Reacts only when the chosen colour differs from the set's stored colour.
    /// </summary>
    private async void CurrentDevSetConfigColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (CurrentSelectedDevSetConfig == null)
        return;

      try
      {
        LEDColorContainer selectedItem = (sender as System.Windows.Controls.ComboBox).SelectedItem as LEDColorContainer;
        if (selectedItem == null)
          return;

        if (CurrentSelectedDevSetConfig.DeviceSetLEDColorContainer.LEDColorIndex != selectedItem.LEDColorIndex)
        {
          CurrentSelectedDevSetConfigLEDColorIndex = selectedItem.LEDColorIndex;
          // The set is re-activated only if the save succeeded, so the master applies the new
          // colour.
          if (await SaveDeviceSetConfiguration(CurrentSelectedDevSetConfig))
            await ActivateDeviceSetConfiguration(CurrentSelectedDevSetConfig.Id);
        }
      }
      catch (Exception)
      {
      }

    }

    #region PairDevice_Click

    /// <summary>
    /// Marks the clicked device as pairing and locks the list. It saves the selected set, pairs the
    /// device by one of two routes, records the resulting address and refreshes everything in
    /// finally. Senders other than PairDevice1 and PairDevice2 return before any state changes.
    /// </summary>
    private async void PairDevice_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      if (sender.GetType() != typeof(System.Windows.Controls.Button))
        return;

      if (sender == this.PairDevice1)
        IsSelectedDevSetConfigDev1Pairing = true;

      else if (sender == this.PairDevice2)
        IsSelectedDevSetConfigDev2Pairing = true;

      else
        return;

      try
      {
        // Disabling the list keeps the selected set fixed across the awaits below. It is
        // re-enabled in finally.
        DeviceSetConfigListView.IsEnabled = false;

        UpdateCurrentSelectedDeviceSetConfig();

        // With the feature off, SaveDeviceSetConfiguration returns false without contacting the
        // master, so the saves in that path do nothing.
        if (CurrentSelectedDevSetConfig != null)
        {
          // Save DeviceSetConfig to Master:
          await SaveDeviceSetConfiguration(CurrentSelectedDevSetConfig);

          // Device Pairing:
          if (!IsDeviceSetConfigFeature_Enabled)
          {
            if (IsUSBMasterConnected)
            {
              if (sender == this.PairDevice1)
              {
                // Connection checks for the client being paired stay paused until finally turns
                // both back on.
                this.AllowClient1ConnectionCheck = false;

                ushort nClAddr = 1;
                // Uses client index 0 with address 1. On success, DefaultDeviceSetConfigDummyMAC1
                // is stored so slot 1 holds a non-None address and counts as paired.
                bool bRes = await ConnectionManager.Connection.Clients.PairClient(0, nClAddr);
                if (bRes)
                  CurrentSelectedDevSetConfig.AddClientMacAddress(1, PhysicalAddress.Parse(DeviceSetConfigContainer.DefaultDeviceSetConfigDummyMAC1));
              }

              else if (sender == this.PairDevice2)
              {
                this.AllowClient2ConnectionCheck = false;

                ushort nClAddr = 2;
                // Uses client index 1 with address 2, mirroring device 1.
                bool bRes = await ConnectionManager.Connection.Clients.PairClient(1, nClAddr);
                if (bRes)
                  CurrentSelectedDevSetConfig.AddClientMacAddress(2, PhysicalAddress.Parse(DeviceSetConfigContainer.DefaultDeviceSetConfigDummyMAC2));
              }
            }
          }

          else
          {
            // DeviceSetConfig Remote-Control:
            if (sender == this.PairDevice1)
            {
              this.AllowClient1ConnectionCheck = false;
              // The returned address is stored even when pairing fails. Storing
              // PhysicalAddress.None leaves the slot unpaired.
              CurrentSelectedDevSetConfig.AddClientMacAddress(1, await PairDeviceSetDevice(1));
            }
            else if (sender == this.PairDevice2)
            {
              this.AllowClient2ConnectionCheck = false;
              CurrentSelectedDevSetConfig.AddClientMacAddress(2, await PairDeviceSetDevice(2));
            }
          }

          UpdateRestrictions();

          // A final save runs only when both slots hold a paired address.
          if (IsSelectedDevSetConfigDev1Paired && IsSelectedDevSetConfigDev2Paired)
            await SaveDeviceSetConfiguration(CurrentSelectedDevSetConfig);


        }
      }
      catch (Exception)
      {
      }
      finally
      {
        // Runs on success, failure and exception alike, so the pairing flag, the connection checks
        // and the list never stay locked.
        if (sender == PairDevice1)
          IsSelectedDevSetConfigDev1Pairing = false;

        else if (sender == PairDevice2)
          IsSelectedDevSetConfigDev2Pairing = false;

        this.AllowClient1ConnectionCheck = true;
        this.AllowClient2ConnectionCheck = true;

        DeviceSetConfigListView.IsEnabled = true;

        UpdateCurrentSelectedDeviceSetConfig();
      }
    }

    #endregion
    #endregion
    #region CLASS FUNCTIONS

    /// <summary>
    /// Returns -1 when the feature is off, the argument is null or the master rejects the save.
    /// Otherwise it returns the new set's position in the local list.
    /// </summary>
    public async Task<int> AddDeviceSetConfiguration(DeviceSetConfigContainer deviceSetConfigToAdd)
    {
      int newIdx = -1;

      if (!IsDeviceSetConfigFeature_Enabled)
        return -1;

      try
      {
        if (deviceSetConfigToAdd != null)
          if (await SaveDeviceSetConfiguration(deviceSetConfigToAdd))
          {
            // The set joins the local list only after the master stored it, so the list never
            // holds a set the master lacks.
            m_lstDeviceSetConfigList.Add(deviceSetConfigToAdd);
            return (m_lstDeviceSetConfigList.Count - 1);
          }
      }
      catch (Exception e)
      {
        await Logger.LogExceptionAsync("DeleteDeviceSetConfiguration(...) failed!", e);
      }

      return newIdx;
    }

    /// <summary>
    /// Returns false unless the master confirms the delete. Only then is the set removed from the
    /// local list.
    /// </summary>
    public async Task<bool> DeleteDeviceSetConfiguration(DeviceSetConfigContainer deviceSetConfigToDelete)
    {
      bool bRes = false;

      if (!IsDeviceSetConfigFeature_Enabled)
        return false;

      if (!IsUSBMasterConnected)
        return false;

      try
      {
        if (deviceSetConfigToDelete != null)
        {
          // The set is addressed on the master by its Id as a decimal string, for example Id 2
          // becomes "2".
          bRes = await ConnectionManager.Connection.ClientSets.DeleteClientSetCfg(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, deviceSetConfigToDelete.Id.ToString());
          if (bRes)
            m_lstDeviceSetConfigList.Remove(deviceSetConfigToDelete);
        }
      }
      catch (Exception e)
      {
        await Logger.LogExceptionAsync("DeleteDeviceSetConfiguration(...) failed!", e);
      }

      return bRes;
    }

    /// <summary>
    /// Returns false when the feature is off, the master is not connected or the call throws.
    /// Otherwise it returns the master's result.
    /// </summary>
    public async Task<bool> SaveDeviceSetConfiguration(DeviceSetConfigContainer deviceSetConfigToAdd)
    {
      bool bRes = false;

      if (!IsDeviceSetConfigFeature_Enabled)
        return false;

      if (!IsUSBMasterConnected)
        return false;

      try
      {
        // Only the container's DeviceSetConfigCore is sent.
        return await ConnectionManager.Connection.ClientSets.SaveClientSetCfg(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, deviceSetConfigToAdd.DeviceSetConfigCore);
      }
      catch (Exception e)
      {
        await Logger.LogExceptionAsync("SetDeviceSetConfiguration(...) failed!", e);
      }
      return bRes;
    }

    /// <summary>
    /// Returns null when the feature is off, the master is not connected or the read throws.
    /// Otherwise it wraps the master's data in a new container.
    /// </summary>
    public async Task<DeviceSetConfigContainer> GetDeviceSetConfiguration(byte devSetCfgId)
    {
      DeviceSetConfigContainer result = null;

      if (!IsDeviceSetConfigFeature_Enabled)
        return null;

      if (!IsUSBMasterConnected)
        return null;

      try
      {
        return new DeviceSetConfigContainer(await ConnectionManager.Connection.ClientSets.GetClientSetCfg(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, devSetCfgId.ToString()));
      }
      catch (Exception e)
      {
        await Logger.LogExceptionAsync("GetDeviceSetConfiguration(...) failed!", e);
      }
      return result;
    }

    /// <summary>
    /// Besides the feature and connection checks, this returns false when ConnectionManager or the
    /// master info is null, before calling the master.
    /// </summary>
    public async Task<bool> ActivateDeviceSetConfiguration(byte devSetCfgId)
    {
      bool bRes = false;

      if (!IsDeviceSetConfigFeature_Enabled)
        return false;

      if (!IsUSBMasterConnected)
        return false;

      if (ConnectionManager == null)
        return false;

      if (ConnectionManager.Connection.Master.CurrentUSBMasterInfo == null)
        return false;

      try
      {
        bRes = await ConnectionManager.Connection.ClientSets.ActivateClientSetCfg(ConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, devSetCfgId.ToString());
      }
      catch (Exception e)
      {
        await Logger.LogExceptionAsync("GetDeviceSetConfiguration(...) failed!", e);
      }
      return bRes;
    }

    /// <summary>
    /// Pairs the client at the given address and returns its MAC, or PhysicalAddress.None on any
    /// failure. A paired MAC is then cleared from every other set, so one device belongs to one set
    /// only.
    /// </summary>
    public async Task<PhysicalAddress> PairDeviceSetDevice(ushort clientAddress)
    {
      PhysicalAddress result = PhysicalAddress.None;

      if (!IsDeviceSetConfigFeature_Enabled)
        return PhysicalAddress.None;

      if (!IsUSBMasterConnected)
        return PhysicalAddress.None;

      try
      {
        // Maps the client address to the client index that PairClientEx needs.
        byte clientIndex = ConnectionManager.Connection.Clients.ClientIndexFromAddress(clientAddress);
        result = await ConnectionManager.Connection.Clients.PairClientEx(clientIndex, clientAddress);

        // For example, if set 0 holds MAC X in slot 2 and the selected set 1 pairs X, set 0's slot
        // 2 becomes None and set 0 is saved.
        if (result != null && result != PhysicalAddress.None)
        {
          // Make sure, that no other DeviceSetConfig uses this client devices then:
          foreach (DeviceSetConfigContainer devSetCfg in m_lstDeviceSetConfigList)
            if (devSetCfg.Id != CurrentSelectedDevSetConfig.Id)
              if (devSetCfg.ClientMacAddresses != null)
                for (int idx = 0; idx < devSetCfg.ClientMacAddresses.Count; idx++)
                {
                  // Walks the map by position and writes the cleared slot through the indexer. The
                  // result was assigned before this loop, so a throw here is logged and the paired
                  // MAC is still returned.
                  KeyValuePair<int, PhysicalAddress> item = devSetCfg.ClientMacAddresses.ElementAt(idx);
                  if (result.GetAddressBytes().SequenceEqual(item.Value.GetAddressBytes()))
                  {
                    devSetCfg.ClientMacAddresses[item.Key] = PhysicalAddress.None;
                    await SaveDeviceSetConfiguration(devSetCfg);
                  }
                }
        }
      }
      catch (Exception e)
      {
        await Logger.LogExceptionAsync("PairDeviceSetDevice(...) failed!", e);
      }
      return result;
    }

    #endregion
  }

  #endregion
}
