/*
 * Converts between local DateTime ticks and milliseconds since the Unix epoch in UTC; D and B go
 * in opposite directions.
 */
using System;

namespace talvoria
{
    sealed class RBB
    {
        static RBB()
        {
            DateTime epoch=new DateTime(1970, 1, 1);
            DateTime zero=new DateTime(1, 1, 1);
            // Milliseconds from year 1 to 1970, added or subtracted to move between the tick
            // origin and the epoch.
            epochOffset=(epoch-zero).Ticks/10000;
        }

        public static long D(long ticks)
        {
            DateTime time=new DateTime(ticks);
            // Ticks of unspecified kind are treated as local here, while ToLocalTime in B treats
            // them as UTC.
            time=time.ToUniversalTime();
            return time.Ticks/10000-epochOffset;
        }
        public static long B(long millis)
        {
            DateTime time=new DateTime((millis+epochOffset)*10000);
            time=time.ToLocalTime();
            return time.Ticks;
        }
        static long epochOffset;
    }
}
