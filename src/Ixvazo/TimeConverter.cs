using System;

namespace Ixvazo;

/// <summary>
/// Utility class converting between local .NET ticks and Unix epoch milliseconds
/// </summary>
internal sealed class TimeConverter
{
    private static long epochOffsetMillis;
    static TimeConverter()
    {
        DateTime epoch = new DateTime(1970, 1, 1);
        DateTime start = new DateTime(1, 1, 1);
        // Milliseconds from year 1 to 1970, from the tick difference divided by 10000 ticks per
        // millisecond.
        epochOffsetMillis = (epoch - start).Ticks / 10000L;
    }
    /// <summary>
    /// convert local time ticks to epoch milliseconds
    /// </summary>
    public static long ToUnixMillis(long ticks)
    {
        DateTime time = new DateTime(ticks);
        // The ticks are treated as local time and moved to UTC before the epoch offset is taken.
        time = time.ToUniversalTime();
        return (time.Ticks / 10000) - epochOffsetMillis;
    }
    /// <summary>
    /// convert epoch milliseconds to local time ticks
    /// </summary>
    public static long FromUnixMillis(long millis)
    {
        // Epoch milliseconds plus the offset, times 10000, give UTC ticks, which are then turned
        // into local time.
        DateTime time = new DateTime((millis + epochOffsetMillis) * 10000L);
        time = time.ToLocalTime();
        return time.Ticks;
    }
}
