namespace VisuPress
{
    /// <summary>
    /// Abwärtskompatibilität (z.B. Parameter, die es nicht mehr gibt), möglichst in der Deklaration auch kennzeichnen
    /// </summary>
    public static class DownwardCompatibility
    {
        /// <summary>
        /// The PlantaPressBT sensor type as a plain int, for code that still compares stored
        /// integer values.
        /// </summary>
        public static int VisuPressSensorType_PlantaPressBT => (int)VisuPressDeviceApp.VisuPressSensorType.PlantaPressBT;
    }
}
