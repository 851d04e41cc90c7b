// Stand-in for the maker's utility library Helpers (namespace Helpers.Extensions): extension
// methods for enums, dates, texts and numbers.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace Helpers.Extensions
{
    /// <summary>
    /// Enum helpers.
    /// </summary>
    public static class EnumExt
    {
        /// <summary>
        /// The text of an enum value: its [Description] if it has one, otherwise its name.
        /// </summary>
        public static string Stringified<T>(this T value) where T : struct, IConvertible
        {
            string name = value.ToString();
            FieldInfo field = typeof(T).GetField(name);
            DescriptionAttribute description = (field == null) ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return (description != null) ? description.Description : name;
        }
    }

    /// <summary>
    /// Date helpers.
    /// </summary>
    public static class DateTimeExt
    {
        #region Fields
        private const string ExactUtcFormat = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";
        private const string ExactUtcFileNameFormat = "yyyyMMdd'T'HHmmssfff'Z'";
        #endregion

        /// <summary>
        /// True if the date was never set (DateTime.MinValue).
        /// </summary>
        public static bool IsEmptyDate(this DateTime value)
        {
            return value == DateTime.MinValue;
        }

        /// <summary>
        /// The time in local time; a time of unspecified kind is taken as UTC.
        /// </summary>
        public static DateTime AsLocalTime(this DateTime value)
        {
            return (value.Kind == DateTimeKind.Local) ? value : DateTime.SpecifyKind(value, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// The time in local time, or null.
        /// </summary>
        public static DateTime? AsLocalTime(this DateTime? value)
        {
            return value.HasValue ? AsLocalTime(value.Value) : null;
        }

        /// <summary>
        /// The time in UTC; a time of unspecified kind is taken as UTC already.
        /// </summary>
        public static DateTime AsUniversalTime(this DateTime value)
        {
            return (value.Kind == DateTimeKind.Local) ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        /// <summary>
        /// The time in UTC to the millisecond, e.g. "2024-05-17T12:03:09.125Z"; file name
        /// compatible (no ':', no '_'), e.g. "20240517T120309125Z". A time of unspecified kind is
        /// taken as UTC. ToExactUtcDateTime reads both forms back.
        /// </summary>
        public static string AsExactUtcTimestampString(this DateTime value, bool bFileNameCompatible = false)
        {
            return AsUniversalTime(value).ToString(bFileNameCompatible ? ExactUtcFileNameFormat : ExactUtcFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// As AsExactUtcTimestampString of the date; an empty text for null.
        /// </summary>
        public static string AsExactUtcTimestampString(this DateTime? value, bool bFileNameCompatible = false)
        {
            return value.HasValue ? AsExactUtcTimestampString(value.Value, bFileNameCompatible) : string.Empty;
        }

        /// <summary>
        /// The UTC time of a text written by AsExactUtcTimestampString (either form); null if the
        /// text is no such time.
        /// </summary>
        public static DateTime? ToExactUtcDateTime(this string value)
        {
            DateTime result;
            if (DateTime.TryParseExact(value, new[] { ExactUtcFormat, ExactUtcFileNameFormat }, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// The time of a text in round-trip form (as records store their start, e.g.
        /// "2024-05-17T12:03:09.1250000Z") or another invariant date form; DateTime.MinValue if
        /// the text is no time, so such entries sort last when sorted newest first.
        /// </summary>
        public static DateTime ConvertToDateTimeEx(this string value)
        {
            DateTime result;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result) ? result : DateTime.MinValue;
        }

        /// <summary>
        /// Date and time to the minute, e.g. "2024-05-17 14:03", or, not shortened, to the second,
        /// e.g. "2024-05-17 14:03:09".
        /// </summary>
        public static string AsTimestampString(this DateTime value, bool shortened = true)
        {
            return value.ToString(shortened ? "yyyy-MM-dd HH:mm" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// As AsTimestampString of the date; an empty text for null.
        /// </summary>
        public static string AsTimestampString(this DateTime? value, bool shortened = true)
        {
            return value.HasValue ? AsTimestampString(value.Value, shortened) : string.Empty;
        }

        /// <summary>
        /// Time to the millisecond, with the date in front unless told otherwise,
        /// e.g. "2024-05-17 14:03:09.125" or "14:03:09.125".
        /// </summary>
        public static string AsExactTimestampString(this DateTime value, bool bWithDate = true)
        {
            return value.ToString(bWithDate ? "yyyy-MM-dd HH:mm:ss.fff" : "HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A time span to the millisecond, e.g. "00:01:23.456".
        /// </summary>
        public static string AsExactTimestampString(this TimeSpan value)
        {
            return ((int)value.TotalHours).ToString("00", CultureInfo.InvariantCulture) + value.ToString(@"\:mm\:ss\.fff", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class StringExt
    {
        /// <summary>
        /// Width in device independent pixels the text takes in the named font at the given size.
        /// </summary>
        public static double MeasureString(this string text, double fontSize, string fontFamilyName)
        {
            FormattedText formattedText = new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamilyName), fontSize, Brushes.Black, 1.0);
            return formattedText.WidthIncludingTrailingWhitespace;
        }
    }

    /// <summary>
    /// Number helpers as extension methods (see MathExtension).
    /// </summary>
    public static class NumberExt
    {
        /// <summary>
        /// The value with the given number of decimals and an explicit sign ("+1.5", "-1.5").
        /// </summary>
        public static string ToSignedString(this double value, int nDecimals)
        {
            return MathExtension.ToSignedString(value, nDecimals);
        }

        /// <summary>
        /// The value with the given number of decimals and an explicit sign ("+1.5", "-1.5").
        /// </summary>
        public static string ToSignedString(this float value, int nDecimals)
        {
            return MathExtension.ToSignedString(value, nDecimals);
        }
    }
}
