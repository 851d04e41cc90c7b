/*
 * Wraps a DeviceSetConfigCore for WPF binding: properties read or write the core object and raise
 * PropertyChanged. String-dictionary loading and client MAC address edits pass through to the
 * core; exceptions are logged and turned into null, false or -1. The LED color is held only in the
 * core's Red, Green and Blue bytes, which DeviceSetLEDColor and CurrentLEDColorIndex both write.
 * Those setters keep the index pointing at the matching entry of the static DeviceSetBaseLEDColors
 * palette. A color set through DeviceSetLEDColor, or loaded by a constructor or
 * SetFromStringDictionary, that is not in the palette is replaced by entry 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Windows.Media;
using VisuPress.CoreTypes;
using VisuPress.Logging;


namespace VisuPress
{
    [DataContract(Name = nameof(DeviceSetConfigContainer))]
    public class DeviceSetConfigContainer : INotifyPropertyChanged
    {
        protected virtual void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The reference is read-only, but the array is shared: palette entry 0 and
        /// LEDColorContainer's default both hold this same instance, so writing into it changes all
        /// of them. It must stay above DeviceSetBaseLEDColors, because static initializers run in
        /// text order and the first palette entry reads it.
        /// </summary>
        public static readonly byte[] DefaultDeviceSetConfigLEDColor = new byte[] { Colors.Green.R, Colors.Green.G, Colors.Green.B };

        public static readonly string DefaultDeviceSetConfigDummyMAC1 = "FF-FF-FF-FF-FF-01";
        public static readonly string DefaultDeviceSetConfigDummyMAC2 = "FF-FF-FF-FF-FF-02";

        private bool m_bIsDefaultConfig = false;

        private DeviceSetConfigCore m_DeviceSetConfig = new DeviceSetConfigCore();

        /// <summary>
        /// Shared by every instance. CurrentLEDColorIndex stores positions in this list, and color
        /// lookups compare each entry's first three bytes with R, G and B. With eight entries, the
        /// valid indices are 0 to 7.
        /// </summary>
        public static List<LEDColorContainer> DeviceSetBaseLEDColors = new List<LEDColorContainer>()
        {
            new LEDColorContainer(        "Standard Green",   DefaultDeviceSetConfigLEDColor ),
            new LEDColorContainer(        "Caribbean Blue",   new byte[] {  46, 139,  87 } ),
            new LEDColorContainer(            "Sunny Yello",  new byte[] { 255, 215,   0 } ),
            new LEDColorContainer(              "Ruby Red",   new byte[] { 139,   0,   0 } ),
            new LEDColorContainer(             "Steel Blue",  new byte[] {  70, 130, 180 } ),
            new LEDColorContainer(          "Sunset Orange",  new byte[] { 255,  80,   0 } ),
            new LEDColorContainer(            "Purple Sorry",  new byte[] { 128,   0, 255 } ),
            new LEDColorContainer(             "Pretty Pink",  new byte[] { 255,  20, 147 } ),
        };


        LEDColorContainer m_DeviceSetLEDColorContainer = new LEDColorContainer("Standard Green", DefaultDeviceSetConfigLEDColor);

        /// <summary>
        /// Position in DeviceSetBaseLEDColors of the current color; the property setter keeps it in
        /// range.
        /// </summary>
        protected int m_nCurrentLEDColorIndex = 0;



        /// <summary>
        /// Sets Standard Green through DeviceSetLEDColor, which also sets the palette index to 0,
        /// and takes the label from Properties.SettingsPage.
        /// </summary>
        public DeviceSetConfigContainer()
        {
            m_DeviceSetConfig = new DeviceSetConfigCore();

            DeviceSetLEDColor = Color.FromRgb(DefaultDeviceSetConfigLEDColor[0], DefaultDeviceSetConfigLEDColor[1], DefaultDeviceSetConfigLEDColor[2]);
            Label = Properties.SettingsPage.DeviceSetConfigContainerNewDefaultLabel_Text;

            AllPropertiesChanged();
        }

        /// <summary>
        /// Copies only the core. The LED color is read back from the copied bytes and the index is
        /// set to its palette position. If nothing matches, the index becomes 0, which rewrites the
        /// bytes with Standard Green. IsDefaultConfig is not carried over and starts false.
        /// </summary>
        public DeviceSetConfigContainer(DeviceSetConfigContainer other)
        {
            m_DeviceSetConfig = new DeviceSetConfigCore(other.m_DeviceSetConfig);

            Color selColor = DeviceSetLEDColor;
            // Any exception during the lookup also falls back to index 0.
            try
            {
                LEDColorContainer match = DeviceSetBaseLEDColors.FirstOrDefault(it => it.LEDColorBytes[0] == selColor.R && it.LEDColorBytes[1] == selColor.G && it.LEDColorBytes[2] == selColor.B);
                if (null != match)
                {
                    CurrentLEDColorIndex = DeviceSetBaseLEDColors.IndexOf(match);
                }
                else
                {
                    CurrentLEDColorIndex = 0;
                }
            }
            catch (Exception)
            {
                CurrentLEDColorIndex = 0;
            }

            AllPropertiesChanged();
        }

        /// <summary>
        /// Same color resolution as the copy constructor, starting from a copy of the given core
        /// object.
        /// </summary>
        public DeviceSetConfigContainer(DeviceSetConfigCore devSetcfg)
        {
            m_DeviceSetConfig = new DeviceSetConfigCore(devSetcfg);

            Color selColor = DeviceSetLEDColor;
            try
            {
                LEDColorContainer match = DeviceSetBaseLEDColors.FirstOrDefault(it => it.LEDColorBytes[0] == selColor.R && it.LEDColorBytes[1] == selColor.G && it.LEDColorBytes[2] == selColor.B);
                if (null != match)
                {
                    CurrentLEDColorIndex = DeviceSetBaseLEDColors.IndexOf(match);
                }
                else
                {
                    CurrentLEDColorIndex = 0;
                }
            }
            catch (Exception)
            {
                CurrentLEDColorIndex = 0;
            }

            AllPropertiesChanged();
        }

        /// <summary>
        /// Builds the core from the string dictionary, then resolves the LED color to a palette
        /// index as the other constructors do. An unmatched color becomes Standard Green.
        /// </summary>
        public DeviceSetConfigContainer(string stringDictionary)
        {
            m_DeviceSetConfig = new DeviceSetConfigCore(stringDictionary);

            Color selColor = DeviceSetLEDColor;
            try
            {
                LEDColorContainer match = DeviceSetBaseLEDColors.FirstOrDefault(it => it.LEDColorBytes[0] == selColor.R && it.LEDColorBytes[1] == selColor.G && it.LEDColorBytes[2] == selColor.B);
                if (null != match)
                {
                    CurrentLEDColorIndex = DeviceSetBaseLEDColors.IndexOf(match);
                }
                else
                {
                    CurrentLEDColorIndex = 0;
                }
            }
            catch (Exception)
            {
                CurrentLEDColorIndex = 0;
            }

            AllPropertiesChanged();
        }

        public bool IsInitialized
        {
            get { return m_DeviceSetConfig.IsInitialized; }
        }

        public bool IsDefaultConfig
        {
            get
            {
                return m_bIsDefaultConfig;
            }
            set
            {
                m_bIsDefaultConfig = value;
                NotifyPropertyChanged("IsDefaultConfig");
            }
        }

        /// <summary>
        /// Raises change events for the core-backed properties, so bindings refresh after the whole
        /// core has been loaded or replaced.
        /// </summary>
        private void AllPropertiesChanged()
        {
            NotifyPropertyChanged("Version");
            NotifyPropertyChanged("GUID");
            NotifyPropertyChanged("Id");
            NotifyPropertyChanged("SSID");
            NotifyPropertyChanged("Label");
            NotifyPropertyChanged("DeviceSetLEDColorBrush");
            NotifyPropertyChanged("CurrentLEDColorIndex");
            NotifyPropertyChanged("ClientMacAddresses");
        }

        public DeviceSetConfigCore DeviceSetConfigCore
        {
            get { return m_DeviceSetConfig; }
        }


        /// <summary>
        /// Returns the core's string form, or null after logging if the core throws.
        /// </summary>
        public string GetAsStringDictionary(string delimiter = ";")
        {
            try
            {
                return m_DeviceSetConfig.GetAsStringDictionary(delimiter);
            }
            catch (Exception e)
            {
                Logger.LogException("GetAsStringDictionary(...) failed!", e);
            }

            return null;
        }


        /// <summary>
        /// The finally block runs on success and on failure. Assigning DeviceSetLEDColor to itself
        /// re-matches the loaded bytes against the palette, replacing an unmatched color with entry
        /// 0, and then all bindings are refreshed. The result is false when the core throws or
        /// reports false.
        /// </summary>
        public bool SetFromStringDictionary(string stringDictionary)
        {
            try
            {
                return m_DeviceSetConfig.SetFromStringDictionary(stringDictionary);
            }
            catch (Exception e)
            {
                Logger.LogException("SetFromStringDictionary(...) failed!", e);
            }
            finally
            {
                DeviceSetLEDColor = DeviceSetLEDColor;
                AllPropertiesChanged();
            }

            return false;
        }

        public double Version
        {
            get { return m_DeviceSetConfig.Version; }
        }

        public string GUID
        {
            get
            {
                return m_DeviceSetConfig.GUID;
            }
            set
            {
                m_DeviceSetConfig.GUID = value;
            }
        }

        public byte Id
        {
            get
            {
                return m_DeviceSetConfig.Id;
            }
            set
            {
                m_DeviceSetConfig.Id = value;
                NotifyPropertyChanged("Id");
            }
        }

        public string SSID
        {
            get { return m_DeviceSetConfig.SSID; }
        }

        public Dictionary<int, PhysicalAddress> ClientMacAddresses
        {
            get { return m_DeviceSetConfig.ClientMacAddresses; }
        }

        /// <summary>
        /// Returns the core's result, or -1 after logging an exception. ClientMacAddresses is
        /// announced as changed in both cases.
        /// </summary>
        public int AddClientMacAddress(int clientAddress, PhysicalAddress clientMacAddress)
        {
            try
            {
                return m_DeviceSetConfig.AddClientMacAddress(clientAddress, clientMacAddress);
            }
            catch (Exception e)
            {
                Logger.LogException("AddClientMacAddress(...) failed!", e);
            }
            finally
            {
                NotifyPropertyChanged("ClientMacAddresses");
            }

            return -1;
        }

        /// <summary>
        /// Returns false both on an exception and when the core reports false; the change
        /// notification is raised either way.
        /// </summary>
        public bool RemoveClientMacAddress(PhysicalAddress clientMacAddress)
        {
            try
            {
                return m_DeviceSetConfig.RemoveClientMacAddress(clientMacAddress);
            }
            catch (Exception e)
            {
                Logger.LogException("RemoveClientMacAddress(...) failed!", e);
            }
            finally
            {
                NotifyPropertyChanged("ClientMacAddresses");
            }

            return false;
        }

        public virtual string Label
        {
            get { return m_DeviceSetConfig.Label; }
            set
            {
                m_DeviceSetConfig.Label = value;
                NotifyPropertyChanged("Label");
            }
        }

        /// <summary>
        /// The getter builds an opaque color from the core bytes. The setter stores the bytes, then
        /// sets CurrentLEDColorIndex to the matching palette position. Setting (70,130,180) gives
        /// index 4 and keeps the color. Setting (1,2,3) finds no match, so index 0 overwrites the
        /// bytes with the first entry's.
        /// </summary>
        public virtual Color DeviceSetLEDColor
        {
            get { return Color.FromRgb(m_DeviceSetConfig.Red, m_DeviceSetConfig.Green, m_DeviceSetConfig.Blue); }
            set
            {
                m_DeviceSetConfig.Red = value.R;
                m_DeviceSetConfig.Green = value.G;
                m_DeviceSetConfig.Blue = value.B;

                LEDColorContainer match = DeviceSetBaseLEDColors.FirstOrDefault(it => it.LEDColorBytes[0] == m_DeviceSetConfig.Red && it.LEDColorBytes[1] == m_DeviceSetConfig.Green && it.LEDColorBytes[2] == m_DeviceSetConfig.Blue);
                if (null != match)
                {
                    CurrentLEDColorIndex = DeviceSetBaseLEDColors.IndexOf(match);
                }
                else
                {
                    CurrentLEDColorIndex = 0;
                }

                NotifyPropertyChanged("DeviceSetLEDColor");
                NotifyPropertyChanged("DeviceSetLEDColorBrush");
            }
        }

        /// <summary>
        /// Builds a new brush from the current core bytes on every read.
        /// </summary>
        public virtual SolidColorBrush DeviceSetLEDColorBrush
        {
            get { return new SolidColorBrush(DeviceSetLEDColor); }
        }

        /// <summary>
        /// Each read returns a new collection holding the same LEDColorContainer objects as the
        /// static palette. Adding or removing items in it leaves the palette unchanged.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<LEDColorContainer> DevSetConfigLEDColors
        {
            get { return new System.Collections.ObjectModel.ObservableCollection<LEDColorContainer>(DeviceSetBaseLEDColors); }
        }


        /// <summary>
        /// Reads m_nCurrentLEDColorIndex; the index setter resets out-of-range values to 0.
        /// </summary>
        public LEDColorContainer DeviceSetLEDColorContainer
        {
            get
            {
                return DeviceSetBaseLEDColors[CurrentLEDColorIndex];
            }
        }

        public int CurrentLEDColorIndex
        {
            get
            {
                return m_nCurrentLEDColorIndex;
            }

            set
            {
                // Stored first because DeviceSetLEDColorContainer, read in the branch below,
                // indexes the palette with this field.
                m_nCurrentLEDColorIndex = value;

                // In range, the entry's three bytes are copied into the core and the color
                // notifications are raised. Out of range, such as -1 or 8 with the eight-entry
                // palette, the index becomes 0 with no notification, and the core bytes keep their
                // previous values.
                if (m_nCurrentLEDColorIndex >= 0 && m_nCurrentLEDColorIndex < DeviceSetBaseLEDColors.Count)
                {
                    m_DeviceSetConfig.Red = DeviceSetLEDColorContainer.LEDColorBytes[0];
                    m_DeviceSetConfig.Green = DeviceSetLEDColorContainer.LEDColorBytes[1];
                    m_DeviceSetConfig.Blue = DeviceSetLEDColorContainer.LEDColorBytes[2];

                    NotifyPropertyChanged("CurrentLEDColorIndex");
                    NotifyPropertyChanged("DeviceSetLEDColor");
                    NotifyPropertyChanged("DeviceSetLEDColorBrush");
                    NotifyPropertyChanged("DeviceSetLEDColorContainer");
                }
                else
                {
                    m_nCurrentLEDColorIndex = 0;
                }
            }
        }
    }
}
