namespace Zaltaria.Prodigi.Common.Windows.Utilities;

public static class DateTimeExtensions
{
    /// <summary>
    /// Seconds since the Unix epoch.
    /// </summary>
    public static long UtcTimestamp(this DateTime dateTime) => new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
}
