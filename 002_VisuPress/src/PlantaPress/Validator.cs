/*
 * Defines WPF validation rules that check text input for the minimum and maximum pressure-scale
 * fields. Each Validate call rejects empty text, strips a trailing "N/cm²" unit and parses the
 * rest with the current culture. It then checks the number against an inclusive range. Every
 * outcome also stores a matching tooltip text in the ToolTip property, which therefore reflects
 * the last validation.
 */
using PlantaPressMeasurement = VisuPress.PlantaPress.Measurement;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using static System.Globalization.NumberStyles;
using CultureInfo = System.Globalization.CultureInfo;

namespace VisuPress.PlantaPress
{
    using VisuPress.Properties;

    /// <summary>
    /// MinRule and MaxRule share the same parsing and range logic and differ only in the tooltip
    /// shown after a valid value.
    /// </summary>
    public class MinRule : ValidationRule, IConfigValidation
    {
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

        /// <summary>
        /// Any exception, including a non-string value, a null value reaching TrimEnd, or a parse
        /// failure, ends in the catch and is reported as invalid.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                NumberStyles NumberStyles_Multiple = NumberStyles.Number;
                string str = (string)value;

                // An empty string gets its own message; whitespace-only text instead fails parsing
                // and receives the generic invalid-input text.
                if (str == "")
                {
                    ToolTip = PlantaPressMeasurementPage.InvalidEmptyInputTooltipText;
                    return new ValidationResult(false, ToolTip);
                }

                float number = 0;
                // For example, "12,5 N/cm²" has the five unit characters removed at their last
                // position, leaving "12,5 ". NumberStyles.Number accepts the trailing space.
                if (str.TrimEnd().EndsWith("N/cm²"))
                {
                    number = float.Parse((str).Remove(((str).LastIndexOf("N/cm²")), 5), NumberStyles_Multiple, System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    // Parsing uses CurrentCulture rather than the cultureInfo argument, so the
                    // decimal separator follows the current culture.
                    number = float.Parse((string)value, NumberStyles_Multiple, System.Globalization.CultureInfo.CurrentCulture);
                }

                // Both bounds are inclusive, so by default values from 0 up to VisuPressMaxScale
                // pass.
                if (number < ComparisonValues.MinValue || number > ComparisonValues.MaxValue)
                {
                    ToolTip = string.Format(PlantaPressMeasurementPage.InvalidInputTooltipFormatText, ComparisonValues.MinValue, ComparisonValues.MaxValue);
                    return new ValidationResult(false, ToolTip);
                }
            }

            catch (Exception ex)
            {
                ToolTip = PlantaPressMeasurementPage.InvalidInputTooltipText;
                return new ValidationResult(false, ToolTip);
            }
            // A valid value resets the tooltip from any earlier error text back to the field's
            // normal hint.
            ToolTip = PlantaPressMeasurementPage.MinScaleValueToolTipContent;
            return new ValidationResult(true, ToolTip);
        }

        /// <summary>
        /// The default range is 0 up to the VisuPressMaxScale setting, read when the rule is
        /// created; a different range can be assigned through this property.
        /// </summary>
        public ComparisonValues ComparisonValues { get; set; } = new ComparisonValues { MaxValue = (float)Settings.Default.VisuPressMaxScale, MinValue = 0 };

        private string m_Tooltip = PlantaPressMeasurementPage.MinScaleValueToolTipContent;
    }

    public class MaxRule : ValidationRule, IConfigValidation
    {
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

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                NumberStyles NumberStyles_Multiple = NumberStyles.Number;
                string str = (string)value;
                {
                    if (str == "")
                    {
                        ToolTip = PlantaPressMeasurementPage.InvalidEmptyInputTooltipText;
                        return new ValidationResult(false, ToolTip);
                    }
                    float number = 0;
                    if (str.TrimEnd().EndsWith("N/cm²"))
                    {
                        number = float.Parse((str).Remove(((str).LastIndexOf("N/cm²")), 5), NumberStyles_Multiple, System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        number = float.Parse((string)value, NumberStyles_Multiple, System.Globalization.CultureInfo.CurrentCulture);
                    }

                    if (number < ComparisonValues.MinValue || number > ComparisonValues.MaxValue)
                    {
                        ToolTip = string.Format(PlantaPressMeasurementPage.InvalidInputTooltipFormatText, ComparisonValues.MinValue, ComparisonValues.MaxValue);
                        return new ValidationResult(false, ToolTip);
                    }
                }
            }
            catch (Exception ex)
            {
                ToolTip = PlantaPressMeasurementPage.InvalidInputTooltipText;
                return new ValidationResult(false, ToolTip);
            }
            // Same flow as MinRule; only this success tooltip and the initial m_Tooltip value
            // differ.
            ToolTip = PlantaPressMeasurementPage.MaxScaleValueToolTipContent;
            return new ValidationResult(true, ToolTip);
        }

        public ComparisonValues ComparisonValues { get; set; } = new ComparisonValues { MaxValue = (float)Settings.Default.VisuPressMaxScale, MinValue = 0 };

        private string m_Tooltip = PlantaPressMeasurementPage.MaxScaleValueToolTipContent;
    }
}
