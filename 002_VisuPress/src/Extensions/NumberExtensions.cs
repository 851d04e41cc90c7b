namespace VisuPress.Extensions
{
    /// <summary>
    /// Extension methods for the numbers shown in comparisons.
    /// </summary>
    public static class NumberExtensions
    {
        #region ToSignedString

        /// <summary>
        /// The value with the given number of decimals and an explicit sign ("+1.5", "-1.5").
        /// </summary>
        public static string ToSignedString(this double value, int nDecimals)
        {
            return Helpers.MathExtension.ToSignedString(value, nDecimals);
        }

        /// <summary>
        /// The value with the given number of decimals and an explicit sign ("+1.5", "-1.5").
        /// </summary>
        public static string ToSignedString(this float value, int nDecimals)
        {
            return Helpers.MathExtension.ToSignedString(value, nDecimals);
        }

        /// <summary>
        /// The value with the given number of decimals and an explicit sign ("+1", "-1").
        /// </summary>
        public static string ToSignedString(this int value, int nDecimals)
        {
            return Helpers.MathExtension.ToSignedString(value, nDecimals);
        }

        #endregion ToSignedString

        #region PercDiff

        /// <summary>
        /// Difference of <paramref name="value"/> to this reference in percent of the reference; 0
        /// if the reference is 0.
        /// </summary>
        public static double PercDiff(this double reference, double value)
        {
            return Helpers.MathExtension.PercDiff(reference, value);
        }

        /// <summary>
        /// Difference of <paramref name="value"/> to this reference in percent of the reference; 0
        /// if the reference is 0.
        /// </summary>
        public static double PercDiff(this float reference, float value)
        {
            return Helpers.MathExtension.PercDiff(reference, value);
        }

        #endregion PercDiff
    }
}
