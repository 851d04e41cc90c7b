/*
 * Validates a text entry for the neutral value used in pressure area calculation. An optional
 * trailing "N/cm²" is stripped, and the rest is parsed in the current culture and checked against
 * an inclusive range, 0 to 100 by default. Every outcome stores its message in ToolTip before
 * returning, so ToolTip reflects the latest check.
 */
using System.Globalization;
using System;
using System.Windows.Controls;
using VisuPress.Logging;
using VisuPress.Properties;

namespace VisuPress
{
    public class NeutralValueRangeRule : ValidationRule, IConfigValidation
    {
        #region propierties
        /// <summary>
        /// Inclusive bounds read on each Validate call; both the range check and the out-of-range
        /// message use them.
        /// </summary>
        public ComparisonValues ComparisonValues { get; set; } = new ComparisonValues()
        {
            MaxValue = 100,
            MinValue = 0,
        };
        #endregion propierties

        string m_Tooltip = SettingsPage.NeutralValueForPressureAreaCalculationToolTip_Content;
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
        /// <summary>
        /// The cultureInfo argument is not used; parsing always uses CultureInfo.CurrentCulture.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                var sStyle = NumberStyles.Number;

                // A null value throws at TrimEnd and a non-string value throws at the cast; any
                // exception, including a parse failure, ends in the catch with the empty-input
                // message.
                string strInputValue = ((string)value);
                if (strInputValue == "")
                {
                    ToolTip = "Invalid empty input!";
                    return new ValidationResult(false, ToolTip);
                }

                double fValue = 0;
                if (strInputValue.TrimEnd().EndsWith("N/cm²"))
                {
                    // Example: "12,5N/cm²" in a culture with a comma decimal separator loses the
                    // unit via Remove at the last index of "N/cm²", and "12,5" parses to 12.5,
                    // which lies inside 0 to 100.
                    fValue = double.Parse(strInputValue.Remove(strInputValue.LastIndexOf("N/cm²"), "N/cm²".Length), sStyle, CultureInfo.CurrentCulture);
                }
                else
                {
                    fValue = double.Parse((string)value, sStyle, CultureInfo.CurrentCulture);
                }

                if (fValue < ComparisonValues.MinValue || fValue > ComparisonValues.MaxValue)
                {
                    // F1 shows one decimal, for example "[0.0N/cm²,...,100.0N/cm²]" in a culture
                    // that uses a point.
                    ToolTip = string.Format("Input is out of range! [{0:F1}N/cm²,...,{1:F1}N/cm²]", ComparisonValues.MinValue, ComparisonValues.MaxValue);
                    return new ValidationResult(false, ToolTip);
                }
            }
            catch (Exception)
            {
                ToolTip = "Invalid empty input!";
                return new ValidationResult(false, ToolTip);
            }

            ToolTip = SettingsPage.NeutralValueForPressureAreaCalculationToolTip_Content;
            return new ValidationResult(true, SettingsPage.ScanCycleInMsToolTip_Content);
        }
        #endregion Validate_VPRule
    }
}
