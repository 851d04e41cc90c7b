/*
 * Validates a text entry for the scan rate in hertz. An optional trailing "Hz" is stripped, and
 * the rest is parsed as a float in the current culture and checked against an inclusive range. The
 * range bounds come from the application settings. Each outcome stores its message in ToolTip
 * before returning.
 */
using System.Globalization;
using System;
using System.Windows.Controls;
using VisuPress.Logging;
using VisuPress.Properties;

namespace VisuPress
{
    public class ScanCycleRangeRule : ValidationRule, IConfigValidation
    {
        #region propierties
        /// <summary>
        /// The bounds are read from Settings.Default once, when the rule instance is created, and
        /// cast to float; later changes to those settings do not reach an existing instance unless
        /// this object is replaced.
        /// </summary>
        public ComparisonValues ComparisonValues { get; set; } = new ComparisonValues()
        {
            MaxValue = (float)Settings.Default.VisuPressMaxScanRateInHz,
            MinValue = (float)Settings.Default.VisuPressMinScanRateInHz,
        };
        #endregion propierties

        string m_Tooltip = SettingsPage.ScanCycleInMsToolTip_Content;
        public string ToolTip
        {
            get
            {
                return m_Tooltip;
            }
            set
            {
                m_Tooltip = value;
            }
        }

        #region Validate_VPRule
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                var sStyle = NumberStyles.Number;

                // A null value throws at TrimEnd and a non-string value throws at the cast; these,
                // like parse failures, end in the catch with the empty-input message.
                string strInputValue = ((string)value);
                if (strInputValue == "")
                {
                    ToolTip = "Invalid empty input!";
                    return new ValidationResult(false, ToolTip);
                }

                float fValue = 0;
                if (strInputValue.TrimEnd().EndsWith("Hz"))
                {
                    // Example: "10 Hz" ends in "Hz"; Remove at LastIndexOf("Hz") leaves "10 ",
                    // which NumberStyles.Number parses to 10 despite the trailing space.
                    fValue = float.Parse(strInputValue.Remove(strInputValue.LastIndexOf("Hz"), "Hz".Length), sStyle, CultureInfo.CurrentCulture);
                }
                else
                {
                    fValue = float.Parse((string)value, sStyle, CultureInfo.CurrentCulture);
                }

                // Both bounds are inclusive, so values equal to the configured minimum or maximum
                // pass.
                if (fValue < ComparisonValues.MinValue || fValue > ComparisonValues.MaxValue)
                {
                    // F0 prints the bounds as whole numbers, for example "[1Hz,...,100Hz]" for
                    // bounds of 1 and 100.
                    ToolTip = string.Format("Input is out of range! [{0:F0}Hz,...,{1:F0}Hz]", ComparisonValues.MinValue, ComparisonValues.MaxValue);
                    return new ValidationResult(false, ToolTip);
                }
            }
            catch (Exception)
            {
                ToolTip = "Invalid empty input!";
                return new ValidationResult(false, ToolTip);
            }

            ToolTip = SettingsPage.ScanCycleInMsToolTip_Content;
            return new ValidationResult(true, SettingsPage.ScanCycleInMsToolTip_Content);
        }
        #endregion Validate_VPRule
    }
}
