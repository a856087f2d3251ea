/*
 * A mutable bag of an int code, a separator character, a label and four integers, each with a
 * plain getter and setter. Setters store values as passed, without range checks.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// A type has information about a syntax node: element, composite, or segment.
    /// </summary>
    internal sealed class FieldSpec : AtomBase
    {
        private int code;
        private char separator;
        private string label = "";
        private int start;
        private int repeat;
        private int position;
        private int limit;

        /// <summary>
        /// Defaults: repeat starts at 1 and position and limit at -1, while start and code are 0
        /// and the separator is NUL; the label starts empty from its initializer.
        /// </summary>
        public FieldSpec()
        {
            start = 0;
            repeat = 1;
            position = -1;
            limit = -1;
            code = 0;
            separator = '\0';
        }

        public int GetCode()
        {
            return code;
        }

        /// <summary>
        /// The char argument widens to its numeric code, so SetCode('M') makes GetCode return 77
        /// rather than a character.
        /// </summary>
        public void SetCode(char value)
        {
            code = value;
        }

        public char GetSeparator()
        {
            return separator;
        }

        public void SetSeparator(char value)
        {
            separator = value;
        }

        public string GetLabel()
        {
            return label;
        }

        public void SetLabel(string value)
        {
            label = value;
        }

        public int GetStart()
        {
            return start;
        }

        public void SetStart(int value)
        {
            start = value;
        }

        public int GetPosition()
        {
            return position;
        }

        public void SetPosition(int value)
        {
            position = value;
        }

        public int GetLimit()
        {
            return limit;
        }

        public void SetLimit(int value)
        {
            limit = value;
        }

        public int GetRepeat()
        {
            return repeat;
        }

        public void SetRepeat(int value)
        {
            repeat = value;
        }
    }
}
