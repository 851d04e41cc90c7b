/*
 * Validates a text entry for the client sync retry count as a WPF ValidationRule. An optional
 * trailing "x" is stripped, and the rest is parsed as a number in the current culture and checked
 * against an inclusive range, 0 to 100 by default. Each outcome writes the message it returns into
 * ToolTip, so ToolTip always holds the text of the latest check.
 */
using System.Globalization;
using System;
using System.Windows.Controls;
using VisuPress.Logging;
using VisuPress.Properties;

namespace VisuPress
{
    public class ClientSyncRetriesRangeRule : ValidationRule, IConfigValidation
    {
        #region propierties
        /// <summary>
        /// Inclusive bounds read on each Validate call; replacing this object changes both the
        /// accepted range and the range shown in the error text.
        /// </summary>
        public ComparisonValues ComparisonValues { get; set; } = new ComparisonValues()
        {
            MaxValue = 100,
            MinValue = 0,
        };
        #endregion propierties

        string m_Tooltip = SettingsPage.ClientSyncRetriesToolTip_Content;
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

                // A null value passes the empty check and then throws at TrimEnd, and a non-string
                // value throws at the cast; the catch turns both into a failed result with the
                // empty-input message.
                string strInputValue = ((string)value);
                if (strInputValue == "")
                {
                    ToolTip = "Invalid empty input!";
                    return new ValidationResult(false, ToolTip);
                }

                double fValue = 0;
                if (strInputValue.TrimEnd().EndsWith("x"))
                {
                    // Example: "5x " ends in "x" after trimming; LastIndexOf gives 1, Remove(1, 1)
                    // leaves "5 ", and NumberStyles.Number accepts the trailing space, giving 5.
                    fValue = double.Parse(strInputValue.Remove(strInputValue.LastIndexOf("x"), "x".Length), sStyle, CultureInfo.CurrentCulture);
                }
                else
                {
                    fValue = double.Parse((string)value, sStyle, CultureInfo.CurrentCulture);
                }

                if (fValue < ComparisonValues.MinValue || fValue > ComparisonValues.MaxValue)
                {
                    // With the default bounds the message reads "[0x,...,100x]"; F0 prints the
                    // bounds without decimals.
                    ToolTip = string.Format("Input is out of range! [{0:F0}x,...,{1:F0}x]", ComparisonValues.MinValue, ComparisonValues.MaxValue);
                    return new ValidationResult(false, ToolTip);
                }
            }
            catch (Exception)
            {
                ToolTip = "Invalid empty input!";
                return new ValidationResult(false, ToolTip);
            }

            ToolTip = SettingsPage.ClientSyncRetriesToolTip_Content;
            return new ValidationResult(true, SettingsPage.ClientSyncRetriesToolTip_Content);
        }
        #endregion Validate_VPRule
    }
}
