using System.Globalization;
using Avalonia.Data.Converters;
using Humanizer;
using SelmeZa.Common.Properties;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Seconds as text: "Ago" reads a unix time and says how long ago it was; otherwise a duration
/// as h:mm:ss.
/// </summary>
public class SecondsToReadableStringConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        if (value == null)
            return null;

        double seconds = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        var mode = parameter switch
        {
            TimeMode timeMode => timeMode,
            string text when Enum.TryParse(text, out TimeMode parsed) => parsed,
            _ => TimeMode.None
        };

        return mode == TimeMode.Ago
            ? string.Format(StringConstants.DriveHistory_Ago, Humanize(DateTimeOffset.FromUnixTimeSeconds((long)seconds)))
            : TimeSpan.FromSeconds(Math.Max(0, seconds)).ToString(@"h\:mm\:ss", CultureInfo.InvariantCulture);
    }

    /// <summary>How long ago the time was, without the word "ago" (callers add it).</summary>
    public static string Humanize(DateTimeOffset time) => (DateTimeOffset.Now - time).Humanize(minUnit: Humanizer.Localisation.TimeUnit.Second);

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
