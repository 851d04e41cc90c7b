// Stand-in for the maker's utility library Helpers: small shared types (device kinds and sub
// types, colour gradient, PDF image compression mode, enum value lookup).
using System;

namespace Helpers
{
    /// <summary>
    /// Kinds of device in a device set.
    /// </summary>
    public enum DeviceType
    {
        Master,
        Client,
        Sensor,
        USBMASTER
    }

    /// <summary>
    /// Product sub types of the devices of a wireless master set (as the master reports them, also
    /// as number).
    /// </summary>
    public enum DeviceSubType
    {
        /// <summary>No device has reported a sub type.</summary>
        eDeviceSubType_None = -1,
        eDeviceSubType_BoundSensor,
        eDeviceSubType_TackPro,
        eDeviceSubType_TackLive
    }

    /// <summary>
    /// The colour gradient of a colour scale, named as in the colour scale settings (e.g.
    /// "Default"); the visualisation keeps it as it is given.
    /// </summary>
    public class ColorGradient
    {
        /// <summary>
        /// Creates the gradient of the given name.
        /// </summary>
        public ColorGradient(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Name of the gradient.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The gradient a colour scale setting names.
        /// </summary>
        public static implicit operator ColorGradient(string name)
        {
            return new ColorGradient(name);
        }
    }

    /// <summary>
    /// How images are compressed in a PDF report; the numeric value is stored in the settings and
    /// handed to the report page as it is.
    /// </summary>
    public enum ImageCompressionModePDF : uint
    {
    }

    /// <summary>
    /// Enum value helpers.
    /// </summary>
    public static class EnumNet
    {
        /// <summary>
        /// The value if the enum defines it, otherwise the enum's default value.
        /// </summary>
        public static T Get<T>(T value) where T : struct
        {
            return Enum.IsDefined(typeof(T), value) ? value : default(T);
        }
    }
}
