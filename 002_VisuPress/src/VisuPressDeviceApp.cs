namespace VisuPress
{
    /// <summary>
    /// Names of the former device application, kept for values stored under them.
    /// </summary>
    public static class VisuPressDeviceApp
    {
        /// <summary>
        /// Former sensor type names; the values are those of <see cref="CoreTypes.VisuPressSensorType"/>.
        /// </summary>
        public enum VisuPressSensorType
        {
            /// <summary>Insole sensor with wireless client.</summary>
            PlantaPressBT = CoreTypes.VisuPressSensorType.PlantaPressBT
        }
    }
}
