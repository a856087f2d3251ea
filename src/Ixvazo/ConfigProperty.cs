/*
 * Parses one configuration setting of the form name[index]=value into its parts and converts the
 * value on demand. The constructor does all the splitting once. It cuts the text at the first '='
 * and trims both sides. It strips surrounding double quotes from the value and, if asked, resolves
 * backslash escapes. Then it pulls a bracketed index out of the name. The getters read those
 * fields; the int, long and boolean getters parse the stored value on each call and turn failures
 * into a PgpException with code 202, the same number as SecurityProvider.ArgumentError.
 */
namespace Ixvazo
{
    using System;
    using System.Globalization;

    internal sealed class ConfigProperty
    {
        /// <summary>
        /// True only when the text held no '=' at all. "name=" gives an empty value but is not
        /// valueless, and null or empty text leaves this false.
        /// </summary>
        private bool isValueless;
        private string name;
        private string value;
        /// <summary>
        /// Cached result of parsing indexText; -1 means not yet parsed or not a number.
        /// </summary>
        private int index;
        private string indexText;

        public ConfigProperty(string text) : this(text, false)
        {
        }

        public ConfigProperty(string text, bool unescape)
        {
            this.name = "";
            this.value = "";
            this.index = -1;
            this.indexText = "";
            // Null or empty text keeps the defaults: empty name, empty value, index -1.
            if ((text != null) && (text.Length != 0))
            {
                // Only the first '=' splits the text, so "a=b=c" gives name a and value b=c.
                int position = text.IndexOf("=", StringComparison.Ordinal);
                if (position == -1)
                {
                    this.isValueless = true;
                    this.name = text.Trim();
                }
                else
                {
                    this.name = StringHelper.Substring(text, 0, position).Trim();
                    // When '=' is the last character, the value stays empty.
                    if (position < (text.Length - 1))
                    {
                        this.value = StringHelper.Substring(text, position + 1).Trim();
                    }
                    // Quotes are stripped from the trimmed value, and the closing quote only if
                    // present, so a value with just an opening quote, such as "abc, also yields
                    // abc.
                    if (this.value.StartsWith("\"", StringComparison.Ordinal))
                    {
                        int valueEnd = this.value.Length;
                        if (this.value[valueEnd - 1] == '"')
                        {
                            valueEnd--;
                        }
                        this.value = StringHelper.Substring(this.value, 1, valueEnd);
                        // Escapes are resolved only inside a quoted value. A backslash before r, n
                        // or t becomes that control character; before any other character it keeps
                        // just that character, so \\ gives one backslash and \" a quote. A lone
                        // trailing backslash is copied as it is.
                        if (unescape)
                        {
                            TextBuffer2 builder = new TextBuffer2();
                            for (int i = 0; i < this.value.Length; i++)
                            {
                                if ((this.value[i] == '\\') && ((i + 1) < this.value.Length))
                                {
                                    i++;
                                    if (this.value[i] == 'r')
                                    {
                                        builder.AppendChar('\r');
                                    }
                                    else if (this.value[i] == 'n')
                                    {
                                        builder.AppendChar('\n');
                                    }
                                    else if (this.value[i] == 't')
                                    {
                                        builder.AppendChar('\t');
                                    }
                                    else
                                    {
                                        builder.AppendChar(this.value[i]);
                                    }
                                }
                                else
                                {
                                    builder.AppendChar(this.value[i]);
                                }
                            }
                            this.value = builder.ToText();
                        }
                    }
                }
                // The index is taken from the name after the value has been split off, so brackets
                // in the value are never read as an index.
                position = this.name.IndexOf("[", StringComparison.Ordinal);
                if (position != -1)
                {
                    // A missing ']' makes the index run to the end of the name: "Key[3" gives
                    // index text 3 and name Key.
                    int bracketEnd = this.name.IndexOf("]", position, StringComparison.Ordinal);
                    if (bracketEnd < 0)
                    {
                        bracketEnd = this.name.Length;
                    }
                    if (bracketEnd != position)
                    {
                        this.indexText = StringHelper.Substring(this.name, position + 1, bracketEnd).Trim();
                    }
                    // Text after ']' stays in the name: "Key[2]Suffix" becomes name KeySuffix with
                    // index text 2.
                    this.name = StringHelper.Substring(this.name, 0, position) + ((bracketEnd == this.name.Length) ? "" : StringHelper.Substring(this.name, bracketEnd + 1));
                }
            }
        }

        public bool IsNamed(string propertyName) => 
            StringHelper.EqualsIgnoreCase(this.name, propertyName);

        /// <summary>
        /// Word forms are checked before numbers, so "yes" gives 1. A "0x" prefix selects
        /// hexadecimal parsing of the rest, and other text goes to int.Parse. Any exception from
        /// either parse is rethrown as PgpException 202 naming the property.
        /// </summary>
        public int GetIntValue()
        {
            string normalized = this.value.ToLower(CultureInfo.InvariantCulture).Trim();
            if (normalized.Equals("1") || normalized.Equals("yes") || normalized.Equals("true"))
            {
                return 1;
            }
            if (normalized.Equals("0") || normalized.Equals("no") || normalized.Equals("false"))
            {
                return 0;
            }
            try
            {
                if (normalized.StartsWith("0x", StringComparison.Ordinal))
                {
                    return StringHelper.ParseLeadingHex(StringHelper.Substring(normalized, 2));
                }
                return int.Parse(normalized);
            }
            catch (Exception)
            {
                throw new PgpException(202, "Error parsing integer value \"" + this.name + "\": [" + this.value + "]");
            }
        }

        public string GetIndexText() => 
            this.indexText;

        /// <summary>
        /// Accepts only 1, yes, true, 0, no and false, in any case after trimming; anything else,
        /// including an empty value, throws PgpException 202.
        /// </summary>
        public bool GetBooleanValue()
        {
            string normalized = this.value.ToLower(CultureInfo.InvariantCulture).Trim();
            if (normalized.Equals("1") || normalized.Equals("yes") || normalized.Equals("true"))
            {
                return true;
            }
            if (normalized.Equals("0") || normalized.Equals("no") || normalized.Equals("false"))
            {
                return false;
            }
            throw new PgpException(202, "Error parsing boolean value \"" + this.name + "\": [" + this.value + "]");
        }

        public bool IsValueless() => 
            this.isValueless;

        /// <summary>
        /// Unlike GetIntValue, this accepts no yes/no words: "0x" selects hexadecimal, otherwise
        /// long.Parse is used.
        /// </summary>
        public long GetLongValue()
        {
            string normalized = this.value.ToLower(CultureInfo.InvariantCulture).Trim();
            try
            {
                if (normalized.StartsWith("0x", StringComparison.Ordinal))
                {
                    return StringHelper.ParseHexInt64(StringHelper.Substring(normalized, 2));
                }
                return long.Parse(normalized);
            }
            catch (Exception)
            {
                throw new PgpException(202, "Error parsing long value \"" + this.name + "\": [" + this.value + "]");
            }
        }

        public string GetName() => 
            this.name;

        /// <summary>
        /// Same stored value as GetValue: quotes already stripped, and escapes resolved if the
        /// constructor was asked to.
        /// </summary>
        public string GetRawValue() => 
            this.GetValue();

        public string GetValue() => 
            this.value;

        /// <summary>
        /// Parsing is lazy and failures are swallowed, so non-numeric or empty index text returns
        /// -1. Because the cache stays negative, the parse is retried on every call, as it also is
        /// for a negative index such as -3.
        /// </summary>
        public int GetIndex()
        {
            if (this.index < 0)
            {
                try
                {
                    this.index = int.Parse(this.indexText);
                }
                catch (Exception)
                {
                }
            }
            return this.index;
        }
    }
}
