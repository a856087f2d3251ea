/*
 * Static helpers for a millisecond clock value and a guarded array copy.
 */
using System;

namespace Ixvazo;

/// <summary>
/// Utility class implementing java.lang.System
/// </summary>
internal sealed class SystemUtils
{
    internal static long GetUnixTimeMillis()
    {
        // Ticks are 100 ns each, so subtracting the fixed tick constant and dividing by 10000
        // gives whole milliseconds.
        return (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000;
    }
    internal static void CopyElements(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
    {
        // A zero or negative length returns before Array.Copy runs.
        if (length <= 0)
        {
            return;
        }
        Array.Copy(source, sourceIndex, destination, destinationIndex, length);
    }
}
