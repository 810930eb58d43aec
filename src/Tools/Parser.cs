/*
 * Converts the text of a value, such as a cookie value, into a typed value. Null, empty or text
 * that does not parse gives the default handed in, or the type's default where none is. The
 * overloads with a culture parse with that culture, the others with the current culture.
 */
namespace NorlaNix.Core.Tools
{
  using System;
  using System.Globalization;

  /// <summary>
  /// Every converter except ToString ends in Parse, handing it a delegate with the shape of a
  /// framework TryParse method, so one code path decides between the parsed value and the fallback.
  /// </summary>
  public static class Parser
  {
    /// <summary>
    /// The static TryParse methods of byte, int, long, bool and TimeSpan already match this shape
    /// and are passed as method groups. The culture overloads wrap their TryParse in a lambda that
    /// adds the number style and culture.
    /// </summary>
    private delegate bool TryParser<T>(string text, out T result);

    private static T Parse<T>(object value, TryParser<T> tryParse, T defaultValue)
    {
      T result;
      // Convert.ToString turns a null object into an empty string, which every TryParse rejects,
      // so null gives defaultValue. A non-string value is formatted with the current culture
      // before it is parsed. For example, "abc" fails int.TryParse, so ToInt32("abc", 5) returns
      // 5.
      return tryParse(Convert.ToString(value), out result) ? result : defaultValue;
    }

    public static string ToString(object value, string defaultValue)
    {
      string text = Convert.ToString(value);
      // Nothing is parsed here; only null or empty falls back. Whitespace such as " " is returned
      // unchanged.
      return string.IsNullOrEmpty(text) ? defaultValue : text;
    }

    public static byte ToByte(object value, byte defaultValue = 0)
    {
      // byte.TryParse rejects anything outside 0 to 255, so "256" or "-1" returns defaultValue.
      return Parse<byte>(value, byte.TryParse, defaultValue);
    }

    public static int ToInt32(object value, int defaultValue = 0)
    {
      return Parse<int>(value, int.TryParse, defaultValue);
    }

    public static long ToInt64(object value, long defaultValue = 0)
    {
      return Parse<long>(value, long.TryParse, defaultValue);
    }

    public static bool ToBoolean(object value, bool defaultValue = false)
    {
      // bool.TryParse accepts "true" or "false" in any letter case, but not "1" or "yes"; those
      // give defaultValue.
      return Parse<bool>(value, bool.TryParse, defaultValue);
    }

    public static TimeSpan ToTimeSpan(object value, TimeSpan defaultValue = default(TimeSpan))
    {
      return Parse<TimeSpan>(value, TimeSpan.TryParse, defaultValue);
    }

    public static decimal ToDecimal(object value, decimal defaultValue = 0)
    {
      // The culture-free overloads pass the current culture, so the decimal separator follows the
      // thread's culture.
      return ToDecimal(value, CultureInfo.CurrentCulture, defaultValue);
    }

    public static decimal ToDecimal(object value, string cultureName, decimal defaultValue = 0)
    {
      // GetCultureInfo throws for a name it does not know. That happens before any parsing, so a
      // bad culture name throws instead of returning defaultValue.
      return ToDecimal(value, CultureInfo.GetCultureInfo(cultureName), defaultValue);
    }

    public static decimal ToDecimal(object value, CultureInfo cultureInfo, decimal defaultValue = 0)
    {
      // NumberStyles.Number allows a sign, a decimal point and group separators, but not an
      // exponent. Under "de-DE", "1,5" gives 1.5m.
      return Parse(value, (string text, out decimal result) => decimal.TryParse(text, NumberStyles.Number, cultureInfo, out result), defaultValue);
    }

    public static float ToFloat(object value, float defaultValue = 0)
    {
      return ToFloat(value, CultureInfo.CurrentCulture, defaultValue);
    }

    public static float ToFloat(object value, string cultureName, float defaultValue = 0)
    {
      return ToFloat(value, CultureInfo.GetCultureInfo(cultureName), defaultValue);
    }

    public static float ToFloat(object value, CultureInfo cultureInfo, float defaultValue = 0)
    {
      // Unlike the decimal overloads, Float also allows an exponent, so "1e3" gives 1000.
      return Parse(value, (string text, out float result) => float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, cultureInfo, out result), defaultValue);
    }

    public static double ToDouble(object value, double defaultValue = 0)
    {
      return ToDouble(value, CultureInfo.CurrentCulture, defaultValue);
    }

    public static double ToDouble(object value, string cultureName, double defaultValue = 0)
    {
      return ToDouble(value, CultureInfo.GetCultureInfo(cultureName), defaultValue);
    }

    public static double ToDouble(object value, CultureInfo cultureInfo, double defaultValue = 0)
    {
      return Parse(value, (string text, out double result) => double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, cultureInfo, out result), defaultValue);
    }

    public static DateTime ToDateTime(object value, DateTime defaultValue = default(DateTime))
    {
      return ToDateTime(value, CultureInfo.CurrentCulture, defaultValue);
    }

    public static DateTime ToDateTime(object value, string cultureName, DateTime defaultValue = default(DateTime))
    {
      return ToDateTime(value, CultureInfo.GetCultureInfo(cultureName), defaultValue);
    }

    public static DateTime ToDateTime(object value, CultureInfo cultureInfo, DateTime defaultValue = default(DateTime))
    {
      // With DateTimeStyles.None, text without a zone designator is not converted and comes back
      // with Kind Unspecified.
      return Parse(value, (string text, out DateTime result) => DateTime.TryParse(text, cultureInfo, DateTimeStyles.None, out result), defaultValue);
    }
  }
}
