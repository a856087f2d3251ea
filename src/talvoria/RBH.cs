/*
 * Static helpers: the current UTC time as a millisecond count, and an array copy that does nothing
 * for non-positive lengths.
 */
using System;

namespace talvoria
{
    sealed class RBH
    {
        static internal long B()
        {
            return (DateTime.UtcNow.Ticks - 621355968000000000) / 10000;
        }

        static internal void Y(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
        {
            // Lets callers pass a zero length, as the list removals do when removing the last
            // item.
            if (length <= 0)
                return;

            Array.Copy(source, sourceIndex, destination, destinationIndex, length);
        }
    }
}
