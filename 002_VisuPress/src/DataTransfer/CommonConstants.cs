namespace VisuPress.DataTransfer
{
    /// <summary>
    /// Constants used when reading device data and labelling sensors.
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// Length in bytes of a 16-bit value in a property byte array.
        /// </summary>
        public const int _UINT16_ARRAY_LEN = 2;

        /// <summary>
        /// Font of sensor labels.
        /// </summary>
        public const string FONT_NAME_DEFAULT = "Segoe UI";
    }
}
