namespace VisuPress.Configuration
{
    /// <summary>
    /// Side of a paired sensor, as the sensor sub type property reports it.
    /// </summary>
    public enum VisuPressSensorOppositeSide : ushort
    {
        /// <summary>Left sensor.</summary>
        VisuPressSensorOppositeSide_Left = 0,
        /// <summary>Right sensor.</summary>
        VisuPressSensorOppositeSide_Right = 1,
        /// <summary>No side (a sensor without a partner).</summary>
        VisuPressSensorOppositeSide_NA = 0xFFFF
    }
}
