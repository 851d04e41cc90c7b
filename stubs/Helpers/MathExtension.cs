// Stand-in for the maker's utility library Helpers: number helpers (relative difference, signed
// text, linear scaling, scale labels, mass point counts) and text filters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Helpers
{
    /// <summary>
    /// Number helpers.
    /// </summary>
    public static class MathExtension
    {
        /// <summary>
        /// Difference of a value to a reference in percent of the reference; 0 if the reference is 0.
        /// </summary>
        public static double PercDiff(double reference, double value)
        {
            if (reference == 0.0)
            {
                return 0.0;
            }

            return (value - reference) / reference * 100.0;
        }

        /// <summary>
        /// Difference of a value to a reference in percent of the reference; 0 if the reference is 0.
        /// </summary>
        public static float PercDiff(float reference, float value)
        {
            return (float)PercDiff((double)reference, (double)value);
        }

        /// <summary>
        /// The value with the given number of decimals and an explicit sign ("+1.5", "-1.5").
        /// </summary>
        public static string ToSignedString(double value, int nDecimals = 0)
        {
            string strNumber = "0" + (nDecimals > 0 ? "." + new string('0', nDecimals) : string.Empty);
            return value.ToString("+" + strNumber + ";-" + strNumber + ";" + strNumber, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Maps values of a source range linearly onto other ranges.
    /// </summary>
    public class Scaler
    {
        #region Fields
        private readonly double m_dSourceMin;
        private readonly double m_dSourceMax;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a scaler for values between min and max.
        /// </summary>
        public Scaler(double sourceMin, double sourceMax)
        {
            m_dSourceMin = sourceMin;
            m_dSourceMax = sourceMax;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The value's place in the source range, mapped onto the target range.
        /// </summary>
        public double ScaleValue(double value, double targetMin, double targetMax)
        {
            double dSourceRange = m_dSourceMax - m_dSourceMin;
            if (dSourceRange == 0.0)
            {
                return targetMin;
            }

            return targetMin + (value - m_dSourceMin) / dSourceRange * (targetMax - targetMin);
        }
        #endregion
    }

    /// <summary>
    /// Labels for the scale under a colour ramp.
    /// </summary>
    public static class ScaleLabelHelper
    {
        /// <summary>
        /// Evenly spaced, rounded values (steps of 1, 2 or 5 times a power of ten) between min and
        /// max, each with its place relative to the ramp width (0 to 1). At most maxLabelCount
        /// labels, and at least minPixelsPerLabel pixels of the width per label.
        /// </summary>
        public static List<(double position, double value)> GetScaleLabels(double min, double max, uint width, int minPixelsPerLabel, int maxLabelCount)
        {
            List<(double position, double value)> labels = new List<(double position, double value)>();
            double dRange = max - min;
            if (dRange <= 0.0)
            {
                labels.Add((0.0, min));
                return labels;
            }

            int nLabels = Math.Max(2, Math.Min(maxLabelCount, (int)(width / (uint)Math.Max(1, minPixelsPerLabel))));
            double dRawStep = dRange / (nLabels - 1);
            double dMagnitude = Math.Pow(10, Math.Floor(Math.Log10(dRawStep)));
            double dStep = new[] { 1.0, 2.0, 5.0, 10.0 }.Select(it => it * dMagnitude).First(it => it >= dRawStep);

            for (double value = Math.Ceiling(min / dStep) * dStep; value <= max + dStep * 1e-9; value += dStep)
            {
                labels.Add(((value - min) / dRange, value));
            }

            return labels;
        }
    }

    /// <summary>
    /// Number of mass points drawn on a visualisation.
    /// </summary>
    public static class FunctionHelper
    {
        /// <summary>
        /// The number of mass points for the given sensor values: the count of values above zero,
        /// kept between min and max and rounded down to a square number (mass points form a
        /// square grid). The render parameters are not needed for this.
        /// </summary>
        public static int GetMaxMasspointsValueOnVisualizer(float[] sensorValues, object renderParameter, int nMin, int nMax)
        {
            int nCount = sensorValues.Count(it => it > 0.0f);
            nCount = Math.Max(nMin, Math.Min(nMax, nCount));
            return Math.Max(nMin, GetNumBestBilinearResults(nCount));
        }

        /// <summary>
        /// The largest square number not above the given count (at least 1).
        /// </summary>
        public static int GetNumBestBilinearResults(int nCount)
        {
            int nSide = (int)Math.Floor(Math.Sqrt(Math.Max(1, nCount)));
            return nSide * nSide;
        }
    }

    /// <summary>
    /// Regular expressions for cleaning text.
    /// </summary>
    public static class RegexUtil
    {
        /// <summary>
        /// Matches characters that are not allowed in file names.
        /// </summary>
        public static readonly Regex RgxFilterInvalidFileName = new Regex("[" + Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars())) + "]");

        /// <summary>
        /// Matches characters outside the printable ASCII range.
        /// </summary>
        public static readonly Regex RgxFilterNonASCII = new Regex(@"[^\u0020-\u007E]");
    }
}
