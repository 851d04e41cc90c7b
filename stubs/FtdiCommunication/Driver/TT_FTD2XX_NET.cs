// Stand-in for the FT4222 bridge wrapper TT_FTD2XX_NET: only the setting enums the program passes
// on in FT4222Settings. No FT4222 device is ever opened.
namespace TT_FTD2XX_NET
{
    /// <summary>
    /// Holds the FT4222 setting enums.
    /// </summary>
    public class TT_FTDI
    {
        #region Enums

        /// <summary>FT4222 system clock.</summary>
        public enum FT4222_ClockRate
        {
            SYS_CLK_60 = 0,
            SYS_CLK_24,
            SYS_CLK_48,
            SYS_CLK_80
        }

        /// <summary>SPI clock polarity and phase of the slave.</summary>
        public enum SPI_SlaveProtocol
        {
            CPOL0_CPHA0 = 0,
            CPOL0_CPHA1,
            CPOL1_CPHA0,
            CPOL1_CPHA1
        }

        /// <summary>Drive strength of the SPI lines.</summary>
        public enum SPI_DrivingStrength
        {
            DRIVE_4MA = 0,
            DRIVE_8MA,
            DRIVE_12MA,
            DRIVE_16MA
        }

        /// <summary>Direction of a GPIO pin.</summary>
        public enum GPIO_Dir
        {
            GPIO_OUTPUT = 0,
            GPIO_INPUT
        }

        /// <summary>GPIO port number.</summary>
        public enum GPIO_Port
        {
            GPIO_PORT0 = 0,
            GPIO_PORT1,
            GPIO_PORT2,
            GPIO_PORT3
        }

        #endregion Enums
    }
}
