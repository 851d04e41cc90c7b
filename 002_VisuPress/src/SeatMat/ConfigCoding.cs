/*
 * Validates text typed for the lower and upper heat-map scale bounds as WPF validation rules.
 * MinRule and MaxRule run the same steps: reject empty text, strip an optional trailing "N/cm²"
 * unit, parse the number with the current culture and check it against ComparisonValues, with both
 * ends included. Each failure writes a matching message into ToolTip and returns it as the error
 * content. Success restores the rule's default hint, so ToolTip shows the result of the latest
 * Validate call on that instance. The two classes differ only in that default hint.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;
using Helpers;

using VisuPress.CoreTypes;
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPress.SeatMat;

#endregion Using directives

namespace VisuPress.SeatMat
{
    public class MinRule : ValidationRule, IConfigValidation
    {
        #region IConfigValidation members

        /// <summary>
        /// Starts as the default hint and is overwritten by every Validate call.
        /// </summary>
        private string m_Tooltip = Properties.SeatMatMeasurementPage.MinScaleValueToolTipContent;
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

        #endregion IConfigValidation members

        /// <summary>
        /// The default accepted range runs from 0 up to the configured maximum scale setting,
        /// narrowed to float. The property is settable, so another range can be assigned to the
        /// rule.
        /// </summary>
        public ComparisonValues ComparisonValues { get; set; } = new ComparisonValues { MaxValue = (float)Properties.Settings.Default.VisuPressMaxScale, MinValue = 0.0f };

        /// <summary>
        /// Parses with CultureInfo.CurrentCulture, not the cultureInfo argument. A null value
        /// passes the empty check and then fails at TrimEnd, and a non-string value fails the cast.
        /// Both cases end in the catch and return the generic invalid-input message.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                var styles = NumberStyles.Number; // Includes float and dot only (Dot is culture related!)
                var str = (string)value;

                if (str == "")
                {
                    ToolTip = Properties.SeatMatMeasurementPage.InvalidEmptyInputTooltipText;
                    return new ValidationResult(false, ToolTip);
                }

                float temp = 0.0f;

                // The unit is detected after trailing spaces are trimmed, and the five characters
                // of its last occurrence are removed. NumberStyles.Number accepts the white space
                // that is left over. Example with a German culture: "12,5 N/cm²" becomes "12,5 "
                // and parses to 12.5.
                if (str.TrimEnd().EndsWith("N/cm²"))
                {
                    temp = float.Parse(str.Remove(str.LastIndexOf("N/cm²"), 5), styles, CultureInfo.CurrentCulture);
                }
                else
                {
                    temp = float.Parse((string)value, NumberStyles.Number, CultureInfo.CurrentCulture);
                }

                // Both bounds count as valid: with the default range, 0 passes and -0.1 fails. The
                // message is formatted with the current minimum and maximum.
                if (temp < ComparisonValues.MinValue || temp > ComparisonValues.MaxValue)
                {
                    ToolTip = string.Format(Properties.SeatMatMeasurementPage.InvalidInputTooltipFormatText, ComparisonValues.MinValue, ComparisonValues.MaxValue);
                    return new ValidationResult(false, ToolTip);
                }
            }
            catch (Exception)
            {
                ToolTip = Properties.SeatMatMeasurementPage.InvalidInputTooltipText;
                return new ValidationResult(false, ToolTip);
            }

            // Resetting to the default hint replaces any error text left by an earlier failed
            // call.
            ToolTip = Properties.SeatMatMeasurementPage.MinScaleValueToolTipContent;
            return new ValidationResult(true, ToolTip);
        }
    }

    public class MaxRule : ValidationRule, IConfigValidation
    {
        #region IConfigValidation members

        private string m_Tooltip = Properties.SeatMatMeasurementPage.MaxScaleValueToolTipContent;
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

        #endregion IConfigValidation members

        /// <summary>
        /// Same default range as the lower-bound rule: 0 up to the configured maximum scale.
        /// </summary>
        public ComparisonValues ComparisonValues { get; set; } = new ComparisonValues { MaxValue = (float)Properties.Settings.Default.VisuPressMaxScale, MinValue = 0.0f };

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                var styles = NumberStyles.Number; // Includes float and dot only (Dot is culture related!)
                var str = (string)value;

                if (str == "")
                {
                    ToolTip = Properties.SeatMatMeasurementPage.InvalidEmptyInputTooltipText;
                    return new ValidationResult(false, ToolTip);
                }

                float temp = 0.0f;

                // Unit stripping and parsing work as in MinRule; for example, "30 N/cm²" parses to
                // 30.
                if (str.TrimEnd().EndsWith("N/cm²"))
                {
                    temp = float.Parse(str.Remove(str.LastIndexOf("N/cm²"), 5), styles, CultureInfo.CurrentCulture);
                }
                else
                {
                    temp = float.Parse((string)value, NumberStyles.Number, CultureInfo.CurrentCulture);
                }

                if (temp < ComparisonValues.MinValue || temp > ComparisonValues.MaxValue)
                {
                    ToolTip = string.Format(Properties.SeatMatMeasurementPage.InvalidInputTooltipFormatText, ComparisonValues.MinValue, ComparisonValues.MaxValue);
                    return new ValidationResult(false, ToolTip);
                }
            }
            catch (Exception)
            {
                ToolTip = Properties.SeatMatMeasurementPage.InvalidInputTooltipText;
                return new ValidationResult(false, ToolTip);
            }

            // Restores the upper-bound hint after a value passes.
            ToolTip = Properties.SeatMatMeasurementPage.MaxScaleValueToolTipContent;
            return new ValidationResult(true, ToolTip);
        }
    }
}
