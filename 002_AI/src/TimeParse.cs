using System;
using System.Globalization;

/// <summary>Parses the server's ISO-8601 times.</summary>
public static class TimeParse
{
    /// <summary>Milliseconds since the Unix epoch (UTC); 0 for an empty or unreadable string.</summary>
    public static long ISOToMilliseconds(string iso)
    {
        if (string.IsNullOrEmpty(iso) || !DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t))
            return 0;
        return t.ToUnixTimeMilliseconds();
    }
}

/// <summary>The current time as the server writes it (ISO-8601, UTC).</summary>
public static class Timestamp
{
    public static string Now => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
}
