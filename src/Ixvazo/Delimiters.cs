/*
 * Stores an immutable set of two characters and four integers. The six-argument constructor copies
 * its arguments as given, with no range or consistency checks, and each getter returns one field
 * unchanged. There are no setters, so a value can only change by building a new instance; the
 * parameterless constructor leaves both characters as NUL and every number at zero.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// A type holds component data separate info.
    /// </summary>
    internal sealed class Delimiters : AtomBase
    {
        private char open;
        private char close;
        private int min;
        private int max;
        private int occurrence;
        private int flags;

        public Delimiters()
        {
            open = '\0';
            close = '\0';
            min = 0;
            max = 0;
            occurrence = 0;
            flags = 0;
        }

        public Delimiters(char open, char close, int min, int max, int occurrence, int flags) : base()
        {
            this.open = open;
            this.close = close;
            this.min = min;
            this.max = max;
            this.occurrence = occurrence;
            this.flags = flags;
        }

        public char GetOpen()
        {
            return open;
        }

        public char GetClose()
        {
            return close;
        }

        public int GetMin()
        {
            return min;
        }

        public int GetMax()
        {
            return max;
        }

        public int GetOccurrence()
        {
            return occurrence;
        }

        public int GetFlags()
        {
            return flags;
        }
    }
}
