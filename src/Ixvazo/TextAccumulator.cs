using System.Security.Cryptography;

namespace Ixvazo {
    using System;

    /// <summary>
    /// A text built from space-separated words, with a prefix.</summary>
    internal sealed class TextAccumulator : AtomBase {
        /// <summary>
        /// The public constructor.</summary>
        public TextAccumulator() : this("", "") {
            // do nothing
        }
        /// <summary>
        /// The prefix string.</summary>
        private string prefix = "";

        /// <summary>
        /// The internal buffer.</summary>
        private string content = "";

        /// <summary>
        /// The public constructor with 2 parameters.</summary>
        /// <param name="prefix">
        /// The prefix string.</param>
        /// <param name="content">
        /// The original string.</param>
        public TextAccumulator(string prefix, string content) {
            this.prefix = prefix;
            this.content = content;
        }

        /// <summary>
        /// Sets the prefix string.</summary>
        /// <param name="value">
        /// The prefix string.</param>
        public void SetPrefix(string value) {
            prefix = value;
        }

        /// <summary>
        /// Refetches the prefix string.</summary>
        /// <returns>
        /// The prefix string.</returns>
        public string GetPrefix() {
            return prefix;
        }

        /// <summary>
        /// Sets the original string.</summary>
        /// <param name="value">
        /// The original string.</param>
        public void SetContent(string value) {
            content = value;
        }

        /// <summary>
        /// Refetches the original string.</summary>
        /// <returns>
        /// The original string.</returns>
        public string GetContent() {
            return content;
        }

        /// <summary>
        /// Appends a word, separated by a space.</summary>
        /// <param name="s">
        /// The string.</param>
        public void AppendWord(string s) {
            if (content.Length >  0) {
                content += " ";
            }
            content += s;
        }

        /// <summary>
        /// Appends a string.</summary>
        /// <param name="s">
        /// The string.</param>
        /// <param name="appendSeparator">
        /// Append a space before append s.</param>
        public void AppendText(string s, bool appendSeparator) {
            if (content.Length >  0 & appendSeparator) {
                content += " ";
            }
            content += s;
        }

        /// <summary>
        /// Checks if the given pattern matches the prefix.</summary>
        /// <param name="pattern">
        /// The pattern.</param>
        /// <returns>
        /// True if the pattern matches.</returns>
        public bool MatchesPrefix(string pattern) {
            return StringHelper.EqualsIgnoreCase(pattern, prefix);
        }
    }

    /// <summary>
    /// A key/value parameter, parsed from strings like
    /// "key1=" double_quote "value1" double_quote ";" "key2=" dq "value2" dq.
    /// </summary>
    internal sealed class MimeParameter {
        private const int StateKey = 0;
        private const int StateValue = 1;

        /// <summary>
        /// The charset of an extended value.</summary>
        private string charset;

        /// <summary>
        /// The language of an extended value.</summary>
        private string language;

        /// <summary>
        /// True if the value is percent-encoded and has to be decoded.
        /// </summary>
        private bool extended;

        /// <summary>
        /// Trims the given string.</summary>
        /// <param name="cs">
        ///     The character array.</param>
        /// <param name="begin">
        ///     The start-off position.</param>
        /// <param name="end">
        ///     The end position (exclusive).</param>
        /// <param name="trimSpace">
        ///     True to trim start whitespaces and end whitepaces.</param>
        /// <param name="trimQuote">
        ///     True to trim start and end quotation marks.</param>
        /// <returns>
        ///     The string after trimming.</returns>
        private static string Trim(char[] cs, int begin, int end, bool trimSpace, bool trimQuote) {
            if (trimSpace) {
                while ((begin < cs.Length) && (Char.IsWhiteSpace(cs[begin]))) {
                    begin++;
                }
                while ((end > begin) && (Char.IsWhiteSpace(cs[end - 1]))) {
                    end--;
                }
            }

            if (trimQuote) {
                if ((begin < end) && (cs[begin] == '\"')) {
                    begin++;
                }
                if ((begin < end) && (cs[end - 1] == '\"')) {
                    end--;
                }
            }

            return new string(cs, begin, end - begin);
        }

        /// <summary>
        /// Parses the given string to a list of parameters. The given
        /// string is a composition of several &lt;key, value&gt; pairs; key/
        /// value pair is separated by '='; pair is separated by ';'.</summary>
        /// <param name="s">
        /// The string to be parsed.</param>
        /// <returns>
        /// The list of parameters.</returns>
        public static ObjectList ParseParameters(string s) {
            return SplitParameters(s, ';');
        }

        private static string DecodeExtendedValue(string encoded, string charset, string language) {
            byte[] bin1 = StringHelper.FromHexString(encoded);
            var sb2 = new ByteBuffer2();
            sb2.SetCharset(charset);
            int i = 0;
            while (i < bin1.Length) {
                byte ch = bin1[i++];
                if (ch ==  '%') {
                    ch = AuthEncodingStream.ParseHexByte(bin1, i);
                    i += 2;
                }
                sb2.AppendByte(ch);
            }
            return sb2.ToText();
        }

        /// <summary>
        /// Parses the given string to a list of parameters. The given
        /// string is a composition of several &lt;key, value&gt; pairs; key/
        /// value pair is separated by '=' and pairs are separated by the
        /// specified delimiter; the delimiter is ignored inside double quotes.
        /// Continued ("*0", "*1"...) and extended ("*") parameters are merged
        /// and decoded.</summary>
        /// <param name="s">
        /// The string to be parsed.</param>
        /// <param name="delimiter">
        /// The delimiter.</param>
        /// <returns>
        /// The list of parameters.</returns>
        public static ObjectList SplitParameters(string s, char delimiter) {
            ObjectList list = new ObjectList();
            int state = 0; // 0: parse key, 1: parse value
            int start = 0;
            int i = 0;
            string key = "";
            string val = "";
            bool quoted = false;
            char[] chars;

            chars = new char[0];
            if (s != null && s.Length >  0) {
                chars = s.ToCharArray();
            }

            start = i = 0;
            while (i < chars.Length) {
                char ch = chars[i];
                switch (state) {
                case StateKey: {
                    if (ch == ';') {
                        start = i + 1;
                    }
                    else if (ch == '=') {
                        key = Trim(chars, start, i, true, false);
                        start = i + 1;
                        state = MimeParameter.StateValue;
                    }
                    break;
                }
                case MimeParameter.StateValue: {
                    if (ch == '\"') {
                        quoted = !quoted;
                    }
                    else if (ch == delimiter && !quoted) {
                        val = Trim(chars, start, i, true, true);
                        list.AddItem(new MimeParameter(key, val));
                        start = i + 1;
                        state = StateKey;
                    }
                    break;
                }
                }
                i++;
            }

            if (state == MimeParameter.StateValue) {
                val = Trim(chars, start, i, true, true);
                list.AddItem(new MimeParameter(key, val));
            }

            // merge the instances (continuations supported)
            string prefix = "";
            string cs = "";
            string lang = "";
            MimeParameter first = null;
            for (int ii = 0; ii < list.GetCount(); ii++) {
                var e1 = (MimeParameter)list.Get(ii);
                key = e1.GetName();
                val = e1.GetValue();
                int i1 = key.IndexOf("*0", System.StringComparison.Ordinal);
                if (i1 >  0) {
                    prefix = StringHelper.Substring(key, 0, i1 + 1);
                    first = e1;
                    e1.SetName(StringHelper.Substring(key, 0, i1));
                }
                if (key.EndsWith("*", System.StringComparison.Ordinal)) {
                    if (i1 < 0) {
                        e1.SetName(StringHelper.Substring(key, 0, key.Length - 1));
                    }
                    int j1 = val.IndexOf('\'', 0);
                    int k1 = val.IndexOf('\'', j1 + 1);
                    if (j1 >  0 && k1 >  j1) {
                        cs = StringHelper.Substring(val, 0, j1);
                        lang = StringHelper.Substring(val, j1 + 1, k1);
                        val = StringHelper.Substring(val, k1 + 1);
                        e1.charset = cs;
                        e1.language = lang;
                    }
                    e1.extended = true;
                    e1.SetValue(val);
                }
                if (first != null && i1 < 0) {
                    if (key.StartsWith(prefix, System.StringComparison.Ordinal)) {
                        first.SetValue(first.GetValue() + val);
                        list.RemoveIndex(ii);
                    }
                    else {
                        first = null;
                        prefix = "";
                    }
                    ii--;
                }
            }

            // decode the value string
            for (int ii = 0; ii < list.GetCount(); ii++) {
                var e1 = (MimeParameter)list.Get(ii);
                if (e1.extended) {
                    e1.Decode();
                }
            }

            return list;
        }

        /// <summary>
        /// Return true if the given key exists in the list.
        /// </summary>
        /// <param name="vas">
        /// The list of parameters.</param>
        /// <param name="key">
        /// The key to be searched.</param>
        /// <returns>
        /// True if the given key exists in the list.</returns>
        public static bool HasParameter(ObjectList vas, string key) {
            int i = 0;
            while (i < vas.GetCount()) {
                var e1 = (MimeParameter)vas.Get(i);
                if (e1.MatchesName(key)) {
                    return true;
                }
                i++;
            }
            return false;
        }

        /// <summary>
        /// Return the value of the given key in the list, empty if the key
        /// does not exist.
        /// </summary>
        /// <param name="vas">
        /// The list of parameters.</param>
        /// <param name="key">
        /// The key.</param>
        /// <returns>
        /// The value of the given key, empty if the key does not exist.
        /// </returns>
        public static string GetParameterValue(ObjectList vas, string key) {
            for (int i = 0; i < vas.GetCount(); i++) {
                var e1 = (MimeParameter) vas.Get(i);
                if (e1.MatchesName(key)) {
                    return e1.GetValue();
                }
            }
            return "";
        }

        /// <summary>
        /// The key string.</summary>
        private string name = "";

        /// <summary>
        /// The value string.</summary>
        private string value = "";

        /// <summary>
        /// The public constructor.
        /// </summary>
        /// <param name="key">
        /// The key string.</param>
        /// <param name="val">
        /// The value string.</param>
        public MimeParameter(string key, string val) {
            name = key;
            value = val;
        }

        /// <summary>
        /// Sets the key string.
        /// </summary>
        /// <param name="key">
        /// The key string.</param>
        public void SetName(string key) {
            name = key;
        }

        /// <summary>
        /// Refetches the key string.
        /// </summary>
        /// <returns>
        /// The key string.</returns>
        public string GetName() {
            return name;
        }

        /// <summary>
        /// Sets the value string.
        /// </summary>
        /// <param name="val">
        /// The value string.</param>
        public void SetValue(string val) {
            value = val;
        }

        /// <summary>
        /// Refetches the value string.
        /// </summary>
        /// <returns>
        /// The value string.</returns>
        public string GetValue() {
            return value;
        }

        /// <summary>
        /// Returns true if the given key matches the key of this
        /// instance.
        /// </summary>
        /// <param name="key">
        /// The key parameter.</param>
        /// <returns>
        /// True if the given key matches the key of this.</returns>
        public bool MatchesName(string key) {
            return StringHelper.EqualsIgnoreCase(key, name);
        }

        /// <summary>
        /// Returns a "key=value" string that starts from 'key' and ends with
        /// 'value'.
        /// </summary>
        /// <returns>
        /// The "key=value" string.</returns>
        public override string ToString() {
            return name + "=" + '\"' + value + '\"';
        }
        /// <summary>
        /// Decodes the percent-encoded extended value.
        /// </summary>
        private void Decode() {
            if (!extended) {
                return;
            }

            value = DecodeExtendedValue(value, charset, language);
        }
    }

    /// <summary>
    /// An embedded resource that also holds binary content.
    /// </summary>
    internal sealed class ByteContent : EmbeddedResource {
        /// <summary>
        /// The content in byte array format.</summary>
        protected internal byte[] content;

        /// <summary>
        /// Creates an empty instance.
        /// </summary>
        public ByteContent()
        : this("", "", "") {
        }

        /// <summary>
        /// Creates an instance with the given first value.</summary>
        /// <param name="name">
        /// The first value.</param>
        public ByteContent(string name) : this(name, "", "") {
        }

        /// <summary>
        /// Creates an instance with the given values.</summary>
        /// <param name="name">
        /// The first value.</param>
        /// <param name="contentType">
        /// The second value.</param>
        /// <param name="contentId">
        /// The third value.</param>
        public ByteContent(string name, string contentType, string contentId) : base(name, contentType, contentId) {
        }

        /// <summary>
        /// Creates an instance with the given content.</summary>
        /// <param name="data">
        /// The content.</param>
        /// <param name="name">
        /// Passed as both the first and the second value.</param>
        /// <param name="contentId">
        /// The third value.</param>
        public ByteContent(byte[] data, string name, string contentId) : base(name, name, contentId) {
            content = data;
        }

        /// <summary>
        /// Returns the string value.</summary>
        /// <returns>The string value.</returns>
        public string GetString() {
            return GetName();
        }

        /// <summary>
        /// Sets the string value.</summary>
        /// <param name="s">The string value.</param>
        public void SetString(string s) {
            this.SetName(s);
        }

        /// <summary>
        /// Returns the raw string value.</summary>
        /// <returns>The raw string value.</returns>
        public string GetRawString() {
            return GetContentType();
        }

        /// <summary>
        /// Sets the raw string value.</summary>
        /// <param name="s">The raw string value.</param>
        public void SetRawString(string s) {
            SetContentType(s);
        }

        /// <summary>
        /// Returns the content as a byte array.</summary>
        /// <returns>The content in byte array format.</returns>
        public byte[] GetBytes() {
            return content;
        }

        /// <summary>
        /// Sets the content.</summary>
        /// <param name="data">The content.</param>
        public void SetBytes(byte[] data) {
            if (StringHelper.IsHexText(data)) {
                data = StringHelper.DecodeText(8, data);
            }
            content = StringHelper.Copy(data);
        }

        /// <summary>
        /// Sets the content from a part of the given array.</summary>
        /// <param name="data">The source array.</param>
        /// <param name="start">Start position of content inside
        /// the byte array</param>
        /// <param name="length">Length of content inside the byte
        /// array</param>
        public void SetBytesRange(byte[] data, int start, int length) {
            content = StringHelper.CopyRange(data, start, length);
        }

        /// <summary>
        /// Clones this instance.</summary>
        /// <returns>
        /// The clone.</returns>
        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
