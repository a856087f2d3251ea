/*
 * A mutable record of one SEF text entry: seven integers and six strings, each with a getter and
 * setter that store values unchecked. ToDisplayString is the only member that derives anything,
 * combining kind and code into a short label.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// This type holds a text record of a SEF file.
    /// </summary>
    internal sealed class SefRecord : AtomBase
    {
        private int kind;
        private int ordinal;
        private int level;
        private int length;
        private int width;
        private int offset;
        private int weight;
        private string name = "";
        private string prefix = "";
        private string description = "";
        private string label = "";
        private string format = "";
        private string code = "";

        /// <summary>
        /// Every numeric field except kind starts at -1, kind starts at 0, and the string fields
        /// start empty from their initializers.
        /// </summary>
        public SefRecord()
        {
            kind = 0;
            ordinal = -1;
            level = -1;
            length = -1;
            width = -1;
            offset = -1;
            weight = -1;
        }

        public int GetKind()
        {
            return kind;
        }

        public string GetName()
        {
            return name;
        }

        public int GetOrdinal()
        {
            return ordinal;
        }

        public int GetLevel()
        {
            return level;
        }

        public int GetLength()
        {
            return length;
        }

        public string GetPrefix()
        {
            return prefix;
        }

        public int GetWidth()
        {
            return width;
        }

        public int GetOffset()
        {
            return offset;
        }

        public string GetDescription()
        {
            return description;
        }

        public string GetLabel()
        {
            return label;
        }

        public string GetFormat()
        {
            return format;
        }

        public int GetWeight()
        {
            return weight;
        }

        public string GetCode()
        {
            return code;
        }

        public void SetKind(int value)
        {
            kind = value;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public void SetOrdinal(int value)
        {
            ordinal = value;
        }

        public void SetLevel(int value)
        {
            level = value;
        }

        public void SetLength(int value)
        {
            length = value;
        }

        public void SetPrefix(string value)
        {
            prefix = value;
        }

        public void SetWidth(int value)
        {
            width = value;
        }

        public void SetOffset(int value)
        {
            offset = value;
        }

        public void SetDescription(string value)
        {
            description = value;
        }

        public void SetLabel(string value)
        {
            label = value;
        }

        public void SetFormat(string value)
        {
            format = value;
        }

        public void SetWeight(int value)
        {
            weight = value;
        }

        public void SetCode(string value)
        {
            code = value;
        }

        /// <summary>
        /// Returns an empty string whatever the record's fields hold.
        /// </summary>
        internal string GetBlank()
        {
            return "";
        }

        public string ToDisplayString()
        {
            string result = "";
            // kind indexes this array, in the same order in which SefReader.GetSection numbers
            // textKind, so only 0 to 3 work; any other kind throws IndexOutOfRangeException. For
            // kind 1 and code "X" the result is "SEGS X".
            string[] sections = new string[]{"SETS", "SEGS", "COMS", "ELMS"};
            result += sections[kind];
            result = result + " " + code;
            return result;
        }
    }
}
