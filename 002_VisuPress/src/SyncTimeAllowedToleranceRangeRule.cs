/*
 * Validates a text entry for the allowed client sync time tolerance in milliseconds. An optional
 * trailing "ms" is stripped, and the rest is parsed in the current culture and checked against an
 * inclusive range, 1 to 200 by default. Each outcome stores its message in ToolTip before
 * returning.
 */
using System.Globalization;
using System;
using System.Windows.Controls;
using VisuPress.Logging;
using VisuPress.Properties;

namespace VisuPress
{
    public class SyncTimeAllowedToleranceRangeRule : ValidationRule, IConfigValidation
    {
        #region propierties
        /// <summary>
        /// Inclusive bounds read on each Validate call; with the defaults, 0 is rejected while 1
        /// and 200 are accepted.
        /// </summary>
        public ComparisonValues ComparisonValues { get; set; } = new ComparisonValues()
        {
            MaxValue = 200,
            MinValue = 1,
        };
        #endregion propierties

        string m_Tooltip = SettingsPage.ClientSyncToleranceToolTip_Content;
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

                // A null value throws at TrimEnd and a non-string value throws at the cast; any
                // exception, including a parse failure such as "abc", leads to the catch and its
                // empty-input message.
                string strInputValue = ((string)value);
                if (strInputValue == "")
                {
                    ToolTip = "Invalid empty input!";
                    return new ValidationResult(false, ToolTip);
                }

                double fValue = 0;
                if (strInputValue.TrimEnd().EndsWith("ms"))
                {
                    // Example: "50ms " trims to "50ms"; LastIndexOf("ms") is 2, Remove(2, 2)
                    // leaves "50 ", parsed as 50.
                    fValue = double.Parse(strInputValue.Remove(strInputValue.LastIndexOf("ms"), "ms".Length), sStyle, CultureInfo.CurrentCulture);
                }
                else
                {
                    fValue = double.Parse((string)value, sStyle, CultureInfo.CurrentCulture);
                }

                if (fValue < ComparisonValues.MinValue || fValue > ComparisonValues.MaxValue)
                {
                    // With the default bounds the message reads "[1ms,...,200ms]".
                    ToolTip = string.Format("Input is out of range! [{0:F0}ms,...,{1:F0}ms]", ComparisonValues.MinValue, ComparisonValues.MaxValue);
                    return new ValidationResult(false, ToolTip);
                }
            }
            catch (Exception)
            {
                ToolTip = "Invalid empty input!";
                return new ValidationResult(false, ToolTip);
            }

            ToolTip = SettingsPage.ClientSyncToleranceToolTip_Content;
            return new ValidationResult(true, SettingsPage.ClientSyncToleranceToolTip_Content);
        }
        #endregion Validate_VPRule
    }
}
