using VisuPress.CoreTypes;

namespace VisuPress.DefaultSettings
{
    /// <summary>
    /// Ids of the generic sensor properties, under the names the report plug-in uses.
    /// </summary>
    public static class TorbeVan_GenericStringIds
    {
        /// <summary>Width of the sensor area in mm (float), same as <see cref="BaseConstants.PROP_SENSOR_WIDTH_IN_MM"/>.</summary>
        public const ushort PROP_SENSOR_WIDTH_IN_MM = BaseConstants.PROP_SENSOR_WIDTH_IN_MM;

        /// <summary>Height of the sensor area in mm (float), same as <see cref="BaseConstants.PROP_SENSOR_HEIGHT_IN_MM"/>.</summary>
        public const ushort PROP_SENSOR_HEIGHT_IN_MM = BaseConstants.PROP_SENSOR_HEIGHT_IN_MM;
    }
}
