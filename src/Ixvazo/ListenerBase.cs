/*
 * Turns LDAP-style filter text into BER-encoded filters, holds attribute and small value records
 * built on AtomBase, and runs a TCP listener base class that binds a server socket and accepts
 * connections on its own thread. FilterParser reads the raw filter bytes recursively: scanFilter
 * handles the operator, scan cuts out each parenthesised child, and item encodes a single
 * comparison. DirectoryAttribute can convert GUID- and Sid-named values between raw bytes and text
 * through its LdapConnection. ListenerBase resolves the local address, picks a port from an
 * optional port list, binds, and starts GetDelay on a thread. GetDelay, CloseListener and
 * SetListening coordinate through SyncLock and the listening flag.
 */
namespace Ixvazo
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Net.NetworkInformation;
    using System.IO;
    using System.Threading;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Parses one parenthesised filter, starting at a given offset in a shared byte array, into a
    /// BerCodec. Composite filters spawn one child parser per sub-filter, and each child is parsed
    /// lazily through GetFilter.
    /// </summary>
    internal sealed class FilterParser
    {
		/// <summary>
		/// Byte values matched against the raw filter bytes in the switch statements of scan, item
		/// and scanFilter.
		/// </summary>
		private const byte Ampersand    = 38, // '&'
						   Pipe    = 124, // '|'
						   Exclamation    = 33, // '!'
						   Asterisk    = 42, // '*'
						   Tilde    = 126, // '~'
						   EqualsSign    = 61, // '='
						   GreaterThan    = 62, // '>'
						   LessThan    = 60, // '<'
						   OpenParen    = 40, // '('
						   CloseParen    = 41, // ')'
						   Backslash    = 92, // '\\'
						   Colon    = 58; // ':'
		/// <summary>
		/// Context tags for the filter choices. item also keeps one of these in leftoverChars as
		/// its parse state, where 0 means no value byte has been read yet.
		/// </summary>
		private const int   TagAnd   = 160, // AND
						   TagOr   = 161, // OR
						   TagNot   = 162, // NOT
						   TagEquality   = 163, // equality match
						   TagSubstrings   = 164, // substrings
						   TagGreaterOrEqual   = 165, // greater than or equal
						   TagLessOrEqual   = 166, // less than or equal
						   TagPresent   = 135, // present
						   TagApprox   = 168, // approximate match
						   TagExtensible   = 169, // extensible match
						   TagInitial   = 128, // substring initial
						   TagAny   = 129, // substring any / matching rule
						   TagFinal   = 130; // substring final / match type

		/// <summary>
		/// The whole filter text, shared by a parser and every child that scan creates; children
		/// differ only in their starting position.
		/// </summary>
		private byte[] expression;
		/// <summary>
		/// Read cursor, advanced in place. After scan returns a child, this cursor points just past
		/// that child's closing parenthesis.
		/// </summary>
		private int  position;
		/// <summary>
		/// The encoded result. It stays null until GetFilter first calls scanFilter, and is then
		/// reused.
		/// </summary>
		private BerCodec  filter;

		internal FilterParser(byte[] expression, int position)
        {
            this.expression = expression;
            this.position = position;
        }

        /// <summary>
        /// Returns a parser for the next sub-filter and moves this parser past it. For
        /// "(&amp;(a=1)(b=2))", with the cursor at offset 2, the first call returns a parser at 2
        /// and leaves the cursor at 7. The second call returns a parser at 7. The third call meets
        /// ')' and returns null.
        /// </summary>
        private FilterParser scan()
        {
            // Skips spaces and the control characters tab through carriage return, so children may
            // be separated by whitespace or line breaks.
            while (expression[position] == ' ' ||
                (expression[position] >= '\t' && expression[position] <= '\r'))
            {
                ++position;
            }

            var scanCount = 0;
            var start = position;

            // Anything other than '(' ends the child list; this is normally the parent's closing
            // ')'. The null result stops the while loops in scanFilter.
            if (expression[position] != '(')
                return null;

            {
                // The depth counter reaches 0 exactly when the parenthesis that opened this child
                // is closed. Nested groups raise and lower the counter first.
                do
                {
                    var c = expression[position++];

                    switch (c)
                    {
                        case OpenParen:
                            ++scanCount;
                            break;
                        case CloseParen:
                            --scanCount;
                            break;
                        // The byte after a backslash is skipped so that an escaped parenthesis
                        // does not change the depth. Two-digit hex escapes need no special
                        // handling because hex digits are never parentheses.
                        case Backslash:
                            ++position;
                            break;
                    }

                    if (scanCount == 0)
                    {
                        return new FilterParser(expression, start);
                    }
                }
                while (position < expression.Length);
            }

            // Reached when the text ends before the depth returns to 0.
            throw new PgpException(335, "Error in filter."); // unbalanced parentheses!
        }

        /// <summary>
        /// Encodes an extensible match into attrDesc. An attrType of "X:dn:Y" gives matchType "X",
        /// dnType "Y" and the dn flag true. "X:Y" gives "X" and "Y" with the flag false. A plain
        /// "X" gives only matchType. Each part goes through StringHelper.FromHexString before it is
        /// written.
        /// </summary>
        private void value(BerCodec attrDesc, string attrType, string assertionValue)
        {
            // The index + 4 below skips the four characters ":dn:", so a trailing part is only
            // found when a colon follows "dn".
            var index = attrType.IndexOf(":dn", StringComparison.Ordinal);
            var dnType = "";
            var matchType = "";

            var dnAttrs = index >= 0;
            if (dnAttrs)
            {
                matchType = StringHelper.Substring(attrType, 0, index);
                dnType = StringHelper.Substring(attrType, index + 4);
            }
            else
            {
                index = attrType.IndexOf(":", StringComparison.Ordinal);
                if (index > -1)
                {
                    matchType = StringHelper.Substring(attrType, 0, index);
                    dnType = StringHelper.Substring(attrType, index + 1);
                }
                else
                {
                    matchType = attrType;
                }
            }

            // Empty parts are left out of the encoding rather than written as zero-length values.
            // The assertion value and the flag are always written.
            if (dnType.Length > 0)
            {
                attrDesc.WriteTaggedBytes(StringHelper.FromHexString(dnType), FilterParser.TagAny);
            }

            if (matchType.Length > 0)
            {
                attrDesc.WriteTaggedBytes(StringHelper.FromHexString(matchType), TagFinal);
            }

            attrDesc.WriteTaggedBytes(StringHelper.FromHexString(assertionValue), 131); // match value

            attrDesc.WriteBoolWithTag(dnAttrs, 132); // dnattrs

            // The tag is applied to the whole attrDesc buffer after all of its elements have been
            // written.
            attrDesc.SetPendingTag(TagExtensible); // extended match
        }

        /// <summary>
        /// Moves the cursor to the first '=' at or after its current position. If there is no '=',
        /// the array index fails, and item's catch turns that into a filter error.
        /// </summary>
        private void extendedToString()
        {
            while (expression[position] != '=')
            {
                ++position;
            }
        }

        /// <summary>
        /// Encodes a simple comparison from the cursor, which sits just after '(', up to its ')'.
        /// The byte before '=' selects the operator. The value bytes are then run through a small
        /// state machine held in leftoverChars: 0, present, equality, substrings, or one of the
        /// ordering and approximate tags.
        /// </summary>
        private BerCodec item()
        {
            var start = position;
            var leftoverChars = 0;
            var attrDesc = new BerCodec();
            BerCodec child = null;

            try
            {
                extendedToString();

                // '=' and any other byte leave the state at 0. The operator is then decided by the
                // value bytes: equality, present or substrings.
                switch (expression[position - 1])
                {
                    case Tilde:
                        leftoverChars = TagApprox;       // approximate match
                        break;
                    case GreaterThan:
                        leftoverChars = FilterParser.TagGreaterOrEqual;   // greater or equal
                        break;
                    case LessThan:
                        leftoverChars = TagLessOrEqual;   // less or equal
                        break;
                    // Extensible match. attrType runs from the start up to, but not including, the
                    // ':' that sits before '='.
                    case Colon:
                        var attrType = StringHelper.ToText(expression, start, position - 1 - start);
                        // Takes the rest of the whole expression. The cut at ')' drops the closing
                        // parenthesis and anything after it. A ')' at index 0 is not cut.
                        var assertionValue = StringHelper.ToText(expression, position + 1, expression.Length - (position + 1));

                        // Strip off any matching ')' suffix for convenience
                        if (assertionValue.IndexOf(")", StringComparison.Ordinal) > 0)
                        {
                            assertionValue = StringHelper.Substring(assertionValue, 0, assertionValue.IndexOf(")", StringComparison.Ordinal));
                        }

                        // The extensible encoding is wrapped in a further BerCodec and returned at
                        // once. The value state machine below is not used for this case.
                        value(attrDesc, attrType, assertionValue);
                        
                        child = new BerCodec();
                        child.WriteBuffer(attrDesc);

                        return child;

                    case EqualsSign:
                        break;
                    default:
                        break;
                }

                // For "~=", ">=" and "<=" the operator character is excluded from the attribute
                // name. For a plain "=" the name ends just before '='.
                var length = leftoverChars == 0 ? position : (position - 1);

                var matchType = new byte[length - start];
                SystemUtils.CopyElements(expression, start, matchType, 0, length - start);
                attrDesc.WriteOctetString(matchType);

                // Steps over '='. From here, each byte of the value is consumed until the closing
                // ')'.
                ++position;
                var vlr = new MemoryOutputStream();

                // Trace for "cn=ab*cd*ef)". 'a' sets equality. The first '*' starts substrings,
                // with "ab" written as initial. The second '*' writes "cd" as any. ')' writes "ef"
                // as final. For "cn=*)" the state only reaches present.
                for (; ; )
                {
                    var v = expression[position++];

                    switch (v)
                    {
                        // Each '*' closes the current chunk. Its bytes are written, or they decide
                        // the state, and the chunk buffer is reset afterwards.
                        case Asterisk:
                            switch (leftoverChars)
                            {
                                case 0:
                                    leftoverChars = TagPresent;    // present
                                    break;
                                case TagPresent:
                                    leftoverChars = TagSubstrings;  // substring
                                    break;
                                // Text came before the first '*', so that text becomes the initial
                                // substring of a new child sequence.
                                case TagEquality:
                                    leftoverChars = TagSubstrings;  // substring
                                    child = new BerCodec(); 
                                    child.WriteTaggedBytes(vlr.ToArray(), TagInitial); 
                                    break;
                                // A chunk between two stars becomes an any element. Empty chunks,
                                // such as those from "**", are dropped.
                                case TagSubstrings:
                                    {
                                        var value = vlr.ToArray();

                                        if (value.Length != 0)
                                        {
                                            child.WriteTaggedBytes(value, TagAny);
                                        }
                                        break;
                                    }
                                // A '*' after an ordering or approximate operator is rejected.
                                default:
                                    throw new PgpException(335, "Error in filter."); // multiple '*' characters in wrong places
                            }
                            vlr = new MemoryOutputStream();
                            continue;

                        // The closing parenthesis finishes the element. Only the present case
                        // returns something other than attrDesc.
                        case CloseParen:
                            switch (leftoverChars)
                            {
                                // Present is encoded as the attribute name alone under the present
                                // tag. The octet string already written into attrDesc is
                                // discarded.
                                case TagPresent:
                                    child = new BerCodec();
                                    child.WriteTaggedBytes(matchType, leftoverChars);
                                    return child;

                                // A non-empty last chunk becomes the final substring. The
                                // substring list is sequence-tagged and placed after the attribute
                                // name.
                                case TagSubstrings:
                                    var value = vlr.ToArray();

                                    if (value.Length != 0)
                                    {
                                        child.WriteTaggedBytes(value, FilterParser.TagFinal);
                                    }

                                    child.SetSequenceTag();
                                    attrDesc.WriteBuffer(child);
                                    break;

                                case TagEquality:
                                case TagGreaterOrEqual:
                                case TagLessOrEqual:
                                case TagApprox:
                                    attrDesc.WriteOctetString(vlr.ToArray());
                                    break;
                            }
                            // The state doubles as the tag of the element, so attrDesc is returned
                            // tagged with its operator.
                            attrDesc.SetPendingTag(leftoverChars);
                            return attrDesc;

                        // Ordinary value byte. The first such byte turns state 0 into equality. A
                        // byte after a leading '*' turns present into substrings with a fresh
                        // child that has no initial element.
                        default:
                            switch(leftoverChars)
                            {
                                case 0: leftoverChars = TagEquality; break;
                                case TagPresent: leftoverChars=TagSubstrings; child=new BerCodec(); break;
                            }

                            // A backslash followed by a hex digit is read as a two-digit hex
                            // octet, for example "\2a" for a literal star. Any other escaped byte
                            // is taken as it is.
                            if(v == '\\')
                            {
                                if((expression[position]>='0' && expression[position]<='9') || (expression[position]>='A' && expression[position]<='F') || (expression[position]>='a' && expression[position]<='f'))
                                { // Hex encoded octet
                                    v = AuthEncodingStream.ParseHexByte(expression, position);
                                    position+=2;
                                }
                                else
                                { // Escaped special character
                                    v = expression[position++];
                                }
                            }
                            // The decoded byte goes into the current chunk.
                            vlr.kG(v);
                            continue;
                    }
                }
            }
            catch(Exception e)
            {
                // Every failure in item, including index errors from truncated text, is reported
                // as error 335 with the cause appended.
                string message = "Error in filter: " + PgpException.GetMessage(e);
                throw new PgpException(335, message);
            }
        }

        /// <summary>
        /// Parses the filter that starts at the cursor into this.filter. '&amp;', '|' and '!'
        /// collect every following child through scan and then set the operator tag. Any other byte
        /// is treated as a simple comparison.
        /// </summary>
        private void scanFilter()
        {
            try
            {
                // The cursor is advanced past '(' even when the check fails.
                if (this.expression[this.position++] != '(')
                {
                    throw new PgpException(335, "Error in filter."); // first character must be an open bracket '('.
                }

                this.filter = new BerCodec();

                // Inspects the operator byte without consuming it; the composite cases step over
                // it themselves.
                switch (this.expression[this.position])
                {
                    case Ampersand:
                        this.position++;

                        FilterParser nextFilter;

                        // Each child is encoded through its own GetFilter and appended in order.
                        // Zero children leave an empty set under the operator tag.
                        while ((nextFilter = this.scan()) != null)
                        {
                            this.filter.WriteBuffer(nextFilter.GetFilter());
                        }

                        this.filter.SetPendingTag(TagAnd);        // AND
                        break;
                    case Pipe:
                        this.position++;

                        while ((nextFilter = this.scan()) != null)
                        {
                            this.filter.WriteBuffer(nextFilter.GetFilter());
                        }

                        this.filter.SetPendingTag(TagOr);        // OR
                        break;
                    case Exclamation:
                        this.position++;

                        while ((nextFilter = this.scan()) != null)
                        {
                            this.filter.WriteBuffer(nextFilter.GetFilter());
                        }

                        this.filter.SetPendingTag(TagNot);      // NOT
                        break;
                    default:
                        // For a simple filter the cursor is still on the attribute name, which is
                        // where item expects it.
                        this.filter.WriteBuffer(this.item());      // Simple filter
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors from children arrive here already wrapped, so their messages gain another
                // "Error in filter:" prefix for each level of nesting.
                string message = "Error in filter: " + PgpException.GetMessage(e);
                throw new PgpException(335, message);
            }
        }

        /// <summary>
        /// Parses on the first call and returns the cached BerCodec afterwards. A failed parse
        /// leaves filter set to a fresh codec, so a later call returns that codec without parsing
        /// again.
        /// </summary>
        internal BerCodec GetFilter()
        {
            if (this.filter == null)
            {
                this.scanFilter();
            }
            return this.filter;
        }
    }

    /// <summary>
    /// An attribute name with a raw value and a modification operation. The optional connection
    /// enables text forms of GUID and Sid values: GetValueBytes produces the text form and SetBytes
    /// parses it back.
    /// </summary>
    internal sealed class DirectoryAttribute: AtomBase
    {
        private int      modOp;
        private string   name;
        private byte[]   value;
        private string   stringSource;
        private LdapConnection connection;

        /// <summary>
        /// Operation codes accepted by SetModOp; the constructors store any integer unchecked.
        /// </summary>
        public const int ModOpReplace = 0;
        public const int ModOpAdd = 1;
        public const int ModOpRemove = 2;

        public DirectoryAttribute()
            :this("", "", 0)
        {
        }

        public DirectoryAttribute(string p_name)
            :this(p_name, PlatformInfo.EmptyBytes, 0)
        {
        }

        public DirectoryAttribute(string p_name, string p_t)
            :this(p_name, p_t, 0)
        {
        }

        /// <summary>
        /// The string constructor keeps the original text as well as its bytes, so GetStringSource
        /// can return it without decoding.
        /// </summary>
        public DirectoryAttribute(string p_name, string p_t, int p_opr)
            :this(p_name, StringHelper.GetBytes(p_t), p_opr)
        {
            this.stringSource=p_t;
        }

        public DirectoryAttribute(string p_name, byte[] p_b, int p_opr)
            : this(null, p_name, p_b, p_opr)
        {
        }

        /// <summary>
        /// The connection may be null, in which case no value conversion takes place.
        /// </summary>
        public DirectoryAttribute(LdapConnection p_lgs, string p_name, byte[] p_b, int p_opr)
        {
            this.connection=p_lgs;
            this.modOp=p_opr;
            this.name=p_name;
            this.value=p_b;
        }

        public int GetModOp()
        {
            return this.modOp;
        }

        public string GetName()
        {
            return this.name;
        }

        public byte[] GetRawBytes()
        {
            return this.value;
        }

        /// <summary>
        /// Applies FormatValue each time it is called. The stored raw bytes are never modified.
        /// </summary>
        public byte[] GetValueBytes()
        {
            return this.FormatValue(this.GetRawBytes());
        }

        public string GetStringSource()
        {
            return this.stringSource;
        }

        /// <summary>
        /// Rejects anything outside 0 to 2.
        /// </summary>
        public void SetModOp(int p_opr)
        {
            if (p_opr < 0 || p_opr > 2)
            {
                throw new PgpException(202, "Invalid ModOp value.");
            }
            this.modOp=p_opr;
        }

        public void SetName(string p_name)
        {
            this.name=p_name;
        }

        /// <summary>
        /// Clearing stringSource keeps it from describing bytes that have been replaced.
        /// </summary>
        public void SetRawBytes(byte[] p_value)
        {
            this.value=p_value;
            this.stringSource=null;
        }

        /// <summary>
        /// Accepts the text form when the connection and name call for it, converts it back to raw
        /// bytes, and stores the result as raw.
        /// </summary>
        public void SetBytes(byte[] p_value)
        {
            this.SetRawBytes(this.ParseValue(p_value));
        }

        /// <summary>
        /// Copies p_len bytes from p_offset before handing them to SetBytes.
        /// </summary>
        public void SetBytes(byte[] p_b, int p_offset, int p_len)
        {
            this.SetBytes(StringHelper.CopyRange(p_b, p_offset, p_len));
        }

        public void SetContext(LdapConnection p_lgs)
        {
            this.connection=p_lgs;
        }

        /// <summary>
        /// Returns the raw bytes unchanged unless a connection, a name and a non-empty value are
        /// all present and the name matches. Any exception during conversion also falls back to the
        /// raw bytes.
        /// </summary>
        private byte[] FormatValue(byte[] p_b)
        {
            var l_b = p_b;
            try
            {
                if (this.connection != null &&
                    !StringHelper.IsEmpty(this.name) &&
                    p_b != null &&
                    p_b.Length != 0)
                {
                    // The suffix test is ordinal and case-sensitive, so "objectGUID" converts but
                    // "objectGuid" does not.
                    if (this.connection.IsFriendlyGuid() &&
                        this.name.EndsWith("GUID", StringComparison.Ordinal))
                    {
                        l_b = this.connection.EncodeText(StringHelper.FormatGuid(p_b));
                    }
                    else if (this.connection.IsFriendlySid() &&
                             this.name.EndsWith("Sid", StringComparison.Ordinal) &&
                             p_b.Length >= 28)
                    {
                        // Layout read here: byte 0 is the version, byte 1 is the count, bytes 2 to
                        // 7 are skipped, and then five 4-byte little-endian values follow at
                        // offsets 8, 12, 16, 20 and 24. Ending at offset 28 is why at least 28
                        // bytes are required. Any bytes after offset 28 are ignored.
                        int index = 0;
                        string sid = "S";
                        // Version
                        sid = sid + "-" + p_b[index++].ToString();
                        // Sub-authority count
                        sid = sid + "-" + p_b[index++].ToString();
                        // Issuing authority (6 bytes)
                        index += 6;
                        // Sub-authority (4 bytes)
                        sid = sid + "-" + StringHelper.ReadLongLittleEndian(p_b, index, 4).ToString();
                        index += 4;
                        // Sub-authority (4 bytes)
                        sid = sid + "-" + StringHelper.ReadLongLittleEndian(p_b, index, 4).ToString();
                        index += 4;
                        // Sub-authority (4 bytes)
                        sid = sid + "-" + StringHelper.ReadLongLittleEndian(p_b, index, 4).ToString();
                        index += 4;
                        // Sub-authority (4 bytes)
                        sid = sid + "-" + StringHelper.ReadLongLittleEndian(p_b, index, 4).ToString();
                        index += 4;
                        // Sub-authority (4 bytes)
                        sid = sid + "-" + StringHelper.ReadLongLittleEndian(p_b, index, 4).ToString();
                        // The result is "S" followed by seven dash-separated numbers, re-encoded
                        // through the connection's text encoding.
                        l_b = this.connection.EncodeText(sid);
                    }
                }
            }
            catch (Exception)
            {
            }
            return l_b;
        }

        /// <summary>
        /// Reverse of FormatValue, with the same preconditions. Unparsable text, or a token count
        /// below 8, leaves the input bytes as they are.
        /// </summary>
        private byte[] ParseValue(byte[] p_b)
        {
            var l_b = p_b;

            try
            {
                if (this.connection != null &&
                    !StringHelper.IsEmpty(this.name) &&
                    p_b != null &&
                    p_b.Length != 0)
                {
                    if (this.connection.IsFriendlyGuid() &&
                        this.name.EndsWith("GUID", StringComparison.Ordinal))
                    {
                        l_b = StringHelper.ParseGuid(this.connection.DecodeText(p_b));
                    }
                    else if (this.connection.IsFriendlySid() &&
                             this.name.EndsWith("Sid", StringComparison.Ordinal))
                    {
                        // For "S-v-c-a-b-c-d-e" the tokens are S, v, c and five numbers: the 8
                        // tokens the check below demands. Extra tokens are ignored.
                        var l_tokens = StringHelper.Split(this.connection.DecodeText(p_b), "-", true, true);
                        if (l_tokens != null && l_tokens.Length >= 8 && l_tokens[0].Equals("S"))
                        {
                            int index = 0;
                            l_b = new byte[28];
                            // Writes v at offset 0 and c at offset 1. The low byte of the same c
                            // token is also written at offset 7, and offsets 2 to 6 stay zero.
                            // Tokens 3 to 7 fill the 4-byte slots at offsets 8 through 24, giving
                            // the fixed 28-byte array.
                            for (int i = 1; i < 8; i++)
                            {
                                if (i == 1)
                                {
                                    // Version
                                    l_b[index++] = (byte)(int.Parse(l_tokens[i]) & 0xFF);
                                }
                                else if (i == 2)
                                {
                                    // Sub-Authority count
                                    l_b[index++] = (byte)(int.Parse(l_tokens[i]) & 0xFF);
                                    // Next 6 bytes are issuing authority.
                                    index += 5;
                                    l_b[index++] = (byte)(int.Parse(l_tokens[i]) & 0xFF);
                                }
                                else
                                {
                                    // Int64.Parse lets values above the int range through before
                                    // they are truncated to 4 bytes.
                                    StringHelper.WriteLittleEndian(Int64.Parse(l_tokens[i]), l_b, index, 4);
                                    index += 4;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return l_b;
        }

        /// <summary>
        /// A shallow copy: the clone shares the value array and the connection with the original.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Returns "UTF-8" when the connection's protocol version is at least 3. With no
        /// connection, or an older version, the base class value is returned.
        /// </summary>
        public override string hp()
        {
            if (this.connection != null &&
                this.connection.GetProtocolVersion() >= 3)
            {
                return "UTF-8";
            }

            return base.hp();
        }
    }

    /// <summary>
    /// Holds a single string value, empty by default; Clone is a shallow copy.
    /// </summary>
    internal sealed class TextValue: AtomBase
    {
        private string text;

        public TextValue(string p_dn)
        {
            this.text=p_dn;
        }

        public TextValue()
        {
            this.text="";
        }

        public string GetText()
        {
            return this.text;
        }

        public void SetText(string p_dn)
        {
            this.text=p_dn;
        }

        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Base for TCP servers. SetListening creates and binds the server socket and starts GetDelay
    /// on listenerThread. GetDelay accepts clients and hands each one to HandleAccepted.
    /// CloseListener stops the loop by clearing listening and closing the socket. Shared state is
    /// guarded by SyncLock.
    /// </summary>
    internal abstract class ListenerBase: SecureTcpClient
    {
        /// <summary>
        /// Connection mode values that require a server certificate before listening starts.
        /// </summary>
        private const int SSLServer = 1;
        private const int SSLOnly = 0;

        /// <summary>
        /// Non-null only between a successful create in SetListening and shutdown. CloseListener
        /// and GetDelay both set it back to null.
        /// </summary>
        private Socket serverSocket;

        /// <summary>
        /// Pending-connection queue length; 0 means Listen is passed 50.
        /// </summary>
        protected internal int backlog;
        /// <summary>
        /// Set to true by the listener thread itself, which is the signal SetListening waits for.
        /// Set to false by CloseListener to stop the loop.
        /// </summary>
        protected internal bool listening;
        /// <summary>
        /// When no LocalHost is set, GetLocalHost reports the machine's host name instead of "".
        /// </summary>
        protected internal bool useLocalAddress;
        /// <summary>
        /// Permits the loopback fallback when a socket for the default address cannot be created.
        /// </summary>
        protected internal bool allowAnyAddress;

        internal ListenerBase(object p_lock, object p_eventLock)
            :base(p_lock, p_eventLock)
        {

        }

        internal ListenerBase(object p_eventLock)
            :this(null, p_eventLock)
        {
        }

        /// <summary>
        /// Copied into Thread.IsBackground, so a background listener thread does not keep the
        /// process alive.
        /// </summary>
        private bool useBackgroundThread=false;
        /// <summary>
        /// Cleared by the listener thread as it exits. CloseListener(true) polls for that null to
        /// know the thread has finished.
        /// </summary>
        public Thread listenerThread=null;
        /// <summary>
        /// Checked under SyncLock for each accepted socket; false makes GetDelay refuse and close
        /// the socket.
        /// </summary>
        protected
            internal abstract bool HasFreeSlot();

        /// <summary>
        /// Receives each accepted socket under SyncLock. Returning false makes GetDelay close the
        /// socket; returning true leaves it open for the handler.
        /// </summary>
        protected
            internal abstract bool HandleAccepted(Socket p_skt);

        /// <summary>
        /// Controls the ReuseAddress option in SetListening: true ends with the option at 0, and
        /// false ends with it at 1.
        /// </summary>
        protected
            internal bool sharePort=true;
        /// <summary>
        /// Port list such as "8080-8181, 9900", consumed by FindNextPort. Empty means only the
        /// single LocalPort is tried.
        /// </summary>
        private string portSpec="";
        /// <summary>
        /// The last port chosen or bound. -1 makes FindNextPort start from the first range.
        /// </summary>
        private int boundPort=-1;

        /// <summary>
        /// A valueless key reads the current setting as text. A key with a value changes the
        /// setting and returns "". BindExclusively and ShareLocalPort both act on sharePort, with
        /// ShareLocalPort inverted, so each reads back what it last set.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty p_key)
        {
            if (p_key.IsNamed("BindExclusively"))
            {
                if (p_key.IsValueless())
                {
                    return this.GetSharePort().ToString()??"";
                }

                this.SetUseMasterThread(p_key.GetBooleanValue());
            }
            else if (p_key.IsNamed("ShareLocalPort"))
            {
                if (p_key.IsValueless())
                {
                    if(!this.GetSharePort())
                        return "true";
                    else
                        return "false";
                }

                this.SetUseMasterThread(!p_key.GetBooleanValue());
            }
            else if (p_key.IsNamed("UseBackgroundThread"))
            {
                if (p_key.IsValueless())
                {
                    return this.useBackgroundThread.ToString()??"";
                }

                this.useBackgroundThread=p_key.GetBooleanValue();
            }       
            else
            {
                return base.ApplyConfigProperty(p_key);
            }

            return "";
        }

        /// <summary>
        /// The port is locked while listening because the bound socket would no longer match it.
        /// </summary>
        public override void SetLocalPort(int p_port)
        {
            lock (SyncLock)
            {
                if (this.listening)
                {
                    throw new PgpException(106,
                              "Cannot change LocalPort when Listening is true.");
                }

                base.SetLocalPort(p_port);
            }
        }

        /// <summary>
        /// The given host is kept as it is for GetLocalHost, and a StringHelper.NormalizePath form
        /// of it is passed to the transport.
        /// </summary>
        public override void SetLocalHost(string p_host)
        {
            lock (SyncLock)
            {
                if (this.listening)
                {
                    throw new PgpException(107,
                              "Cannot change LocalHost when Listening is true.");
                }

                this.localHost=p_host;
                this.Transport.SetLocalHost(StringHelper.NormalizePath(p_host));
            }
        }

        /// <summary>
        /// While listening, the port is read from the bound socket. That reflects the port actually
        /// chosen from the port list, or by the system when 0 was bound.
        /// </summary>
        public override int GetLocalPort()
        {
            lock (SyncLock)
            {
                if (this.listening)
                {
                    return DictionaryHelper.GetLocalPort(this.serverSocket);
                }
                else
                {
                    return base.GetLocalPort();
                }
            }
        }

        /// <summary>
        /// Resolved in this order: the bound socket's address, the configured LocalHost, the
        /// machine host name when useLocalAddress is set, and finally "". SetListening treats "" as
        /// the wildcard address.
        /// </summary>
        public override string GetLocalHost()
        {
            lock (SyncLock)
            {
                if (this.listening)
                {
                    return ((System.Net.IPEndPoint)this.serverSocket.LocalEndPoint).Address.ToString();
                }
                else if (this.localHost!=null && this.localHost.Length>0)
                {
                    return this.localHost;
                }
                else if (this.useLocalAddress)
                {
                    return this.GetSyncLock();
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Virtual so that derived servers can supply another host name for GetLocalHost.
        /// </summary>
        protected internal virtual string GetSyncLock()
        {
            return DictionaryHelper.GetLocalHostName();
        }

        /// <summary>
        /// Negative values are clamped to 0, which SetListening turns into a backlog of 50.
        /// </summary>
        public void SetBacklog(int p_maxPendingConnections)
        {
            this.backlog=(p_maxPendingConnections>0?p_maxPendingConnections:0);
        }

        /// <summary>
        /// Returns the stored backlog, possibly 0, rather than the 50 actually used.
        /// </summary>
        public int Address()
        {
            return this.backlog;
        }

        public void SetUseMasterThread(bool p_b)
        {
            this.sharePort=p_b;
        }

        public bool GetSharePort()
        {
            return this.sharePort;
        }

        /// <summary>
        /// Gets the local port name, if any, to bind to.
        /// When using TCP/IP, it's a string which represents
        /// a port number (such as "8080") or a range of
        /// port numbers separated by dashes (such as
        /// "8080-8181, 9000-9100, 9900").
        ///   If the port is already in use, or is out of
        /// range, the server will attempt to find one
        /// available within the parameters specified.
        /// </summary>
        public string GetLastError()
        {
            return this.portSpec;
        }

        /// <summary>
        /// Resetting boundPort makes the next SetListening start again from the first entry of the
        /// new list.
        /// </summary>
        public void SetPortSpec(string p_name)
        {
            this.boundPort=-1;
            this.portSpec=(p_name==null?"":p_name);
        }

        /// <summary>
        /// Getter method for an accessor which can be used after changing
        /// the LocalPort value to determine which port is actually being used
        /// for the server, so that the application can communicate port
        /// changes to clients in advance.
        /// </summary>
        /// <returns>The actual port being used.  -1 indicates the default value.</returns>
        public int IsLegacyPlatformSecurity()
        {
            return this.boundPort;
        }

        /// <summary>
        /// Setter method for an accessor which indicates which port
        /// is being used for the local port.
        /// </summary>
        /// <param name="p_port">The port which was used or found as a
        /// result of a successful activation.</param>
        public void SetBoundPort(int p_port)
        {
            this.boundPort=p_port;
        }

        /// <summary>
        /// Reports the listening flag.
        /// </summary>
        public bool GetDataStream()
        {
            return this.listening;
        }

        #region Control

        /// <summary>
        /// Cause the server to begin accepting connections.
        /// </summary>
        /// <param name="p_b">If true, go into active mode.
        /// If false, shut down all connections.</param>
        public
            virtual void SetListening(
    bool p_b)
        {
            // Start sequence: stop any running listener, run ApplyTimeout, check the certificate,
            // resolve the address, create the socket, set ReuseAddress, bind and listen, then
            // start the thread. Each failure throws after setting serverSocket back to null.
            if (p_b)
            {
                // A running listener is fully stopped and joined first, so calling
                // SetListening(true) twice restarts the server.
                if (this.listening)
                {
                    this.GetActiveThread();
                }

                this.ApplyTimeout(); // Overridable pre-start method...

                if (this.GetConnectionMode() == SSLServer || this.GetConnectionMode() == SSLOnly)
                {
                    if (this.GetServerCertificate()==null)
                    {
                        var l_message = "A valid certificate is required before the server can be activated.";
                        throw new PgpException(282, l_message);
                    }
                    // ValidateCipherSuites receives the result of IsReady on this object, seen as
                    // a SecurityProvider, together with the configured algorithm list.
                    SecureTcpClient.ValidateCipherSuites(((SecurityProvider) this).IsReady(), this.GetSslAlgorithmList());
                }

                IPAddress l_ip = null;
                string l_host = this.GetLocalHost();
                int l_port = this.GetLocalPort();
                Exception l_ex = null;

                //	create server socket
                try
                {
                    // Default is the IPv4 or IPv6 wildcard. A non-empty host replaces it with the
                    // parsed literal, or, when parsing fails, with a DNS result.
                    l_ip=(this.GetUseIPv6()?IPAddress.IPv6Any:IPAddress.Any);
                    if (l_host.Length > 0)
                    {
                        // TryParse sets l_ip to null when it fails; the DNS branch then assigns
                        // the address.
                        IPHostEntry l_dns = !IPAddress.TryParse(l_host.Trim(), out l_ip)
                                                ? Dns.GetHostEntry(l_host)
                                                : null;

                        if (l_dns!=null)
                        {
                            if (l_dns.AddressList.Length>0)
                            {
                                // The first DNS address is kept unless a later one matches the
                                // requested family. For example, with IPv6 off, an IPv4 address is
                                // preferred over an IPv6 address listed before it.
                                l_ip=l_dns.AddressList[0];
                                for (int i=0; i<l_dns.AddressList.Length; i++)
                                {
                                    if (l_dns.AddressList[i].AddressFamily==(this.GetUseIPv6()?AddressFamily.InterNetworkV6:AddressFamily.InterNetwork))
                                    {
                                        //	this one is okay
                                        l_ip=l_dns.AddressList[i];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    this.serverSocket=new Socket(l_ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                }
                catch (Exception ex)
                {
                    this.serverSocket=null;
                    l_ex=ex;
                }

                // couldn't create a server socket with the requested local host address
                try
                {
                    // The loopback fallback is used only when no host was configured and
                    // allowAnyAddress is set. A named host that fails to resolve is never
                    // replaced.
                    if (this.serverSocket==null)
                    {
                        if (l_host==null || l_host.Length==0)
                        {
                            // could be they don't have facilities
                            // or permissions to get the local ip... fall back
                            // to protocol "adapter", a.k.a. loopback
                            if (this.allowAnyAddress)
                            {
                                l_ip=IpAddressCodec.GetLoopback();
                                this.serverSocket=new Socket(l_ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.serverSocket=null;
                    l_ex=ex;
                }

                // 	throw an error if everything fails
                if (this.serverSocket==null)
                {
                    string message="Could not create server socket";
                    if (l_ex!=null)
                    {
                        message=message+": "+PgpException.GetMessage(l_ex);
                    }
                    else
                    {
                        message+=".";
                    }
                    // Socket errors keep their code; every other failure is reported with code 0.
                    throw new PgpException(l_ex is SocketException ? PgpException.GetExceptionCode(l_ex) : 0,
                                   message);
                }
                try
                {
                    //	set address reuse option for socket
                    if ((!((int) this.serverSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress) == 1)) !=
                        this.sharePort)
                    {
                        // Written only when the current ReuseAddress value differs from the one
                        // sharePort requires.
                        this.serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress,
                                               this.sharePort ? 0 : 1);
                    }
                }
                catch (Exception e)
                {
                    this.serverSocket=null;
                    string message="Could not configure server socket: "+PgpException.GetMessage(e);
                    throw new PgpException(e is SocketException ? PgpException.GetExceptionCode(e) : 0, message);
                }

                // bind selected address to the server socket
                if (this.portSpec!=null && this.portSpec.Length>0)
                {
                    // Given a port list, the first attempt uses the next port after boundPort, and
                    // LocalPort is ignored. With boundPort at -1 and the list "8080-8181", that is
                    // 8080.
                    this.boundPort=FindNextPort(this.portSpec, this.boundPort);
                    l_port=this.boundPort;
                }

                // The first port tried. Reaching it again after a failure means the whole list has
                // been cycled without success.
                int l_lastport=this.boundPort;

                while (true)
                {
                    try
                    {
                        this.serverSocket.Bind(new IPEndPoint(l_ip, l_port));
                        // Listen runs inside the same try as Bind, so a Listen failure also
                        // advances to the next port.
                        this.serverSocket.Listen(this.backlog==0?50:this.backlog);
                        this.boundPort=l_port;
                        break;
                    }
                    catch (Exception e)
                    {
                        int l_ex2=PgpException.GetExceptionCode(e);
                        string l_message="Could not bind server socket: "+PgpException.GetMessage(e);
                        // Without a port list, the first bind failure is final; the same holds
                        // when FindNextPort finds no parsable entry.
                        if (this.portSpec==null || this.portSpec.Length==0 ||
                            (this.boundPort=FindNextPort(this.portSpec, this.boundPort))==-1)
                        {
                            this.serverSocket=null;
                            throw new PgpException(l_ex2, l_message);
                        }
                        else if (this.boundPort==l_lastport)
                        {
                            // FindNextPort wraps to the lowest port after the last range, so this
                            // stops the search once every listed port has failed.
                            this.serverSocket=null;
                            throw new PgpException(l_ex2, l_message);
                        }
                        else
                        {
                            // Each failed port is reported through WriteTokenCode before the loop
                            // tries the next one.
                            l_port=this.boundPort;
                            this.WriteTokenCode(l_ex2, l_message);
                        }
                    }
                }

                //	create listener thread
                try
                {
                    // GetDelay is the accept loop. It sets listening itself, which the wait below
                    // relies on.
                    this.listenerThread=new Thread(new ThreadStart(this.GetDelay));
                    this.listenerThread.IsBackground=this.useBackgroundThread;
                    this.listenerThread.Start();

                    // Polls in 1-unit steps until the new thread is running, so the caller returns
                    // only when accepting has begun.
                    while (!this.listening)
                    {
                        // busy wait
                        this.WaitForTimeout(1);
                    }
                }
                catch (PgpException _ex)
                {
                    // On a PgpException the listener is shut down and joined before the exception
                    // is rethrown.
                    this.GetActiveThread();
                    throw _ex;
                }
            }
            else
            {
                if (this.listening)
                {
                    this.GetActiveThread();
                }
            }
        }

        /// <summary>
        /// Returns the next port after p_maxPort in the comma-separated ranges, or wraps to the
        /// first range's start. For "8080-8181, 9000-9100, 9900": -1 gives 8080, 8080 gives 8081,
        /// 8181 gives 9000, and 9900 wraps to 8080. It returns -1 only when no entry yields a
        /// number.
        /// </summary>
        private static int FindNextPort(string p_sPorts, int p_maxPort)
        {
            string[] l_tokens = StringHelper.Tokenize(p_sPorts, ",", true);

            int l_minPort = -1;

            for (int i=0; i<l_tokens.Length; i++)
            {
                if (l_tokens[i].Length!=0)
                {
                    // An open range such as "9000-" is read as running up to 65535.
                    if (l_tokens[i].Trim().EndsWith("-", StringComparison.Ordinal))
                    {
                        l_tokens[i]+="65535"; // default upper bound
                    }

                    string[] l_range=StringHelper.Tokenize(l_tokens[i], "-", true);
                    int min_port=0;
                    int max_port=0;
                    try
                    {
                        if (l_range.Length>0)
                        {
                            // Int32.Parse accepts surrounding spaces, so " 9000" parses. Entries
                            // that fail to parse are skipped silently.
                            min_port=Int32.Parse(l_range[0]);
                            if (l_minPort<0)
                            {
                                l_minPort=min_port;
                            }
                            // Ranges are expected in ascending order: the first start above
                            // p_maxPort wins even if an earlier range would also fit.
                            if (min_port>p_maxPort)
                            {
                                return min_port;
                            }
                        }
                        if (l_range.Length>1)
                        {
                            max_port=Int32.Parse(l_range[1]);
                            // Inside a range, the next port is one above the current one; a
                            // range's upper bound is itself returned as p_maxPort + 1.
                            if (p_maxPort<max_port)
                            {
                                return p_maxPort+1;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Wrap-around value: the start of the first parsable entry.
            return l_minPort;
        }

        //	tell the server thread to shut down
        protected
            internal void GetActiveThread()
        {
            // Stops the listener and waits until its thread has exited.
            this.CloseListener(true);
        }

        //	tell server thread to shut down
        protected
            internal virtual void CloseListener(bool p_join)
        {
            // Stops the accept loop. Clearing listening and closing the socket makes the blocked
            // Accept in GetDelay fail, so the loop can see the flag.
            lock (SyncLock)
            {
                // Already stopped and no thread left: nothing to do, so repeated calls are
                // harmless.
                if (!this.listening && this.listenerThread == null)
                {
                    return;
                }

                this.listening = false;

                // close down the server socket
                if (this.serverSocket != null)
                {
                    try
                    {
                        // Shutdown is skipped on Windows and the socket is only closed;
                        // IOException from either step is ignored.
                        if (!SecurityProvider.IsWindowsPlatform())
                        {
                            this.serverSocket.Shutdown(SocketShutdown.Both);
                        }
                        this.serverSocket.Close();
                    }
                    catch (IOException)
                    {
                    }
                }

                // wake up all sleeping wait calls
                DictionaryHelper.Commit(this.SyncLock);

                // Before returning, the caller may want to wait
                // until all threads in the server are finished.
                if (p_join)
                {
                    // With p_join, polls every 20 units until GetDelay clears listenerThread on
                    // exit.
                    while (this.listenerThread != null)
                    {
                        // wait for the server thread to finish
                        DictionaryHelper.Wait(this.SyncLock, 20);
                    }
                }
            }
        }

        /// <summary>
        /// Run method to handle incoming client connections.
        /// </summary>
        protected internal
            virtual void GetDelay()
        {
            // Setting the flag here, rather than in SetListening, is what ends the busy wait
            // there.
            this.listening=true;
            while (this.listening)
            {
                // The flag is rechecked under the lock. Accept itself runs outside the lock so
                // that CloseListener can take the lock and close the socket.
                lock (this.SyncLock)
                {
                    if (!this.listening)
                    {
                        break;
                    }
                }

                try
                {
                    // When CloseListener closes the socket, Accept fails with a SocketException or
                    // IOException; both are swallowed and the loop condition then ends the loop.
                    // Other exceptions are reported and accepting continues.
                    Socket skt = this.serverSocket.Accept();
                    lock (this.SyncLock)
                    {
                        // server connection accepted...
                        if (!this.HasFreeSlot())
                        {
                            // When no slot is free, the connection is reported, shut down and
                            // closed, and the loop waits for the next client.
                            this.WriteTokenCode(0, "Out of connection slots.");
                            try
                            {
                                skt.Shutdown(SocketShutdown.Both);
                            }
                            catch (Exception)
                            {
                            }
                            try
                            {
                                skt.Close();
                            }
                            catch (Exception)
                            {
                            }
                            continue;
                        }

                        try
                        {
                            // A false return means the handler did not keep the socket, so it is
                            // closed here; close errors are ignored.
                            if (!this.HandleAccepted(skt))
                            {
                                try
                                {
                                    skt.Shutdown(SocketShutdown.Both);
                                }
                                catch (Exception)
                                {
                                }
                                try
                                {
                                    skt.Close();
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // If a stop happened while the handler ran, the thread clears its own
                            // state and wakes waiters itself, since the normal exit path below is
                            // skipped.
                            if (!this.listening)
                            {
                                // server stopping
                                this.serverSocket=null;
                                this.listenerThread=null;
                                DictionaryHelper.Commit(this.SyncLock);
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                skt.Shutdown(SocketShutdown.Both);
                            }
                            catch (Exception)
                            {
                            }
                            try
                            {
                                skt.Close();
                            }
                            catch (Exception)
                            {
                            }
                            // A failing handler does not end the loop. The socket is closed, the
                            // error is reported, and the exception is stored as the last
                            // exception.
                            string message="Listening error: "+PgpException.GetMessage(e);
                            this.WriteTokenCode(0, message);
                            this.SetLastException(e);
                        }
                    }
                }
                // the server socket was closed while stopping
                catch (SocketException)
                {
                }
                catch (IOException)
                {
                }
                catch (Exception e)
                {
                    this.WriteTokenCode(0, PgpException.GetMessage(e));
                }
            }

            // Normal exit: the socket reference is dropped and SyncLock waiters are woken.
            lock (this.SyncLock)
            {
                this.serverSocket = null;
                DictionaryHelper.Commit(this.SyncLock);
            }

            // Cleared last. This is the value CloseListener(true) is waiting for.
            this.listenerThread = null;
        }

        #endregion // Control
    }


    /// <summary>
    /// Three strings kept as primary, secondary and tertiary, set only by the constructor; all
    /// default to "", and Clone is a shallow copy.
    /// </summary>
    internal sealed class TriPartValue: AtomBase
    {
        private string tertiary;
        private string primary;
        private string secondary;

        public TriPartValue()
        {
            this.primary="";
            this.secondary="";
            this.tertiary="";
        }

        public TriPartValue(string p_ip, string p_port,
                  string p_spn)
        {
            this.primary=p_ip;
            this.secondary=p_port;
            this.tertiary=p_spn;
        }

        public string GetPrimary()
        {
            return this.primary;
        }

        public string GetSecondary()
        {
            return this.secondary;
        }

        public string GetTertiary()
        {
            return this.tertiary;
        }

        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }


    /// <summary>
    /// Read-only record of six values plus three details, fixed at construction; Clone is a shallow
    /// copy.
    /// </summary>
    internal sealed class RecordInfo: AtomBase
    {
        private string kind;
        private string hash;
        private string owner;
        private string name;
        private long size;
        private string path;
        private string detailA;
        private string detailB;
        private string detailC;

        /// <summary>
        /// Stores p_userName in name, p_password in path, p_remoteAddr in kind, p_sipAddr in owner,
        /// p_protocol in hash and p_flags in size. The three details are set to "".
        /// </summary>
        public RecordInfo(string p_userName, string p_password,
                  string p_remoteAddr, string p_sipAddr, string p_protocol,
                  long p_flags)
        {
            this.name=p_userName;
            this.path=p_password;
            this.kind=p_remoteAddr;
            this.owner=p_sipAddr;
            this.hash=p_protocol;
            this.size=p_flags;
            this.detailA="";
            this.detailB="";
            this.detailC="";
        }

        /// <summary>
        /// Same field mapping as the six-argument constructor, with p_realm, p_nonce and p_opaque
        /// going to detailA, detailB and detailC in that order.
        /// </summary>
        public RecordInfo(string p_userName, string p_password,
                  string p_remoteAddr, string p_sipAddr, string p_protocol,
                  long p_flags,
                  string p_realm, string p_nonce,
                  string p_opaque)
        {
            this.name=p_userName;
            this.path=p_password;
            this.kind=p_remoteAddr;
            this.owner=p_sipAddr;
            this.hash=p_protocol;
            this.size=p_flags;
            this.detailA=p_realm;
            this.detailB=p_nonce;
            this.detailC=p_opaque;
        }

        public RecordInfo()
        {
            this.name="";
            this.path="";
            this.kind="";
            this.owner="";
            this.hash="";
            this.size=0;
            this.detailA="";
            this.detailB="";
            this.detailC="";
        }

        public string GetName()
        {
            return this.name;
        }

        public string GetPath()
        {
            return this.path;
        }

        public string GetKind()
        {
            return this.kind;
        }

        public string GetOwner()
        {
            return this.owner;
        }

        public string GetHash()
        {
            return this.hash;
        }

        public long GetSize()
        {
            return this.size;
        }

        public string GetDetailA()
        {
            return this.detailA;
        }

        public string GetDetailB()
        {
            return this.detailB;
        }

        public string GetDetailC()
        {
            return this.detailC;
        }

        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }


    /// <summary>
    /// Read-only record of eight strings and one long, fixed at construction; Clone is a shallow
    /// copy.
    /// </summary>
    internal sealed class EntryInfo: AtomBase
    {
        private string title;
        private string author;
        private string version;
        private string id;
        private string source;
        private string notes;
        private long timestamp;
        private string tag;
        private string extra;

        /// <summary>
        /// Arguments are not stored in parameter order. spw goes to title, sut to author, cpw to
        /// version, str to id, noPWAttr to source, replAttr to notes, strength to timestamp,
        /// caseAttrs to tag and certInDef to extra.
        /// </summary>
        public EntryInfo(string str, long strength, string sut, string cpw,
                  string spw, string replAttr, string noPWAttr,
                  string caseAttrs, string certInDef)
        {
            title=spw;
            author=sut;
            version=cpw;
            id=str;
            source=noPWAttr;
            notes=replAttr;
            timestamp=strength;
            tag=caseAttrs;
            extra=certInDef;
        }

        public EntryInfo()
        {
            title="";
            author="";
            version="";
            id="";
            source="";
            notes="";
            timestamp=0;
            tag="";
            extra="";
        }

        public string GetTitle()
        {
            return this.title;
        }

        public string GetAuthor()
        {
            return this.author;
        }

        public string GetVersion()
        {
            return this.version;
        }

        public string GetId()
        {
            return this.id;
        }

        public string GetSource()
        {
            return this.source;
        }

        public string GetNotes()
        {
            return this.notes;
        }

        public long GetTimestamp()
        {
            return this.timestamp;
        }

        public string GetTag()
        {
            return this.tag;
        }

        public string GetExtra()
        {
            return this.extra;
        }

        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }


    /// <summary>
    /// A label, an address, a comment and an integer mode. Format renders the label and address as
    /// one string, and Equals compares only the address and mode.
    /// </summary>
    internal sealed class NamedReference: AtomBase
    {
        public
            const int ModeNone=0;

        public
            const int ModeLabel=1;

        public
            const int ModeRaw=2;

        /// <summary>
        /// Intended to hold one of the Mode constants, but the constructors and SetKind accept any
        /// integer unchecked.
        /// </summary>
        private int kind;

        public NamedReference()
            :this("", "", "", 0)
        {
        }

        public NamedReference(string p_ip)
            :this("", p_ip, "", 0)
        {
        }

        public NamedReference(string p_ip, int p_port)
            :this("", p_ip, "", p_port)
        {
        }

        /// <summary>
        /// Field initializers run before any constructor body, and the constructors then overwrite
        /// these values.
        /// </summary>
        private string label="";
        private string address="";
        private string comment="";

        /// <summary>
        /// p_names becomes the label, p_ip the address, p_sid the comment and p_port the kind. The
        /// shorter constructors pass "" and 0 for the rest.
        /// </summary>
        public NamedReference(
            string p_names,
            string p_ip,
            string p_sid,
            int p_port)
        {
            this.label=p_names;
            this.address=p_ip;
            this.comment=p_sid;
            this.kind=p_port;
        }

        public string GetLabel()
        {
            return this.label;
        }

        public string GetAddress()
        {
            return this.address;
        }

        public string GetComment()
        {
            return this.comment;
        }

        public int GetKind()
        {
            return this.kind;
        }

        public void SetLabel(string p_s)
        {
            this.label=p_s;
        }

        public void SetAddress(string p_s)
        {
            this.address=p_s;
        }

        public void SetComment(string p_s)
        {
            this.comment=p_s;
        }

        public void SetKind(int p_i)
        {
            this.kind=p_i;
        }

        /// <summary>
        /// With a label, returns the quoted label followed by the address in angle brackets, for
        /// example "\"Ann\" &lt;a@b&gt;"; otherwise returns the bare address.
        /// </summary>
        public string Format()
        {
            if (this.label.Length>0)
            {
                return "\""+this.label+"\" <"+this.address+">";
            }
            else
            {
                return this.address;
            }
        }

        public override bool Equals(Object p_o)
        {
            if (p_o is NamedReference)
            {
                NamedReference l_c=(NamedReference) p_o;
                // The label and comment are ignored, so two references that differ only in label
                // are equal; the address comparison is case-sensitive.
                return this.address.Equals(l_c.GetAddress()) &&
                       this.kind==l_c.GetKind();
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// A shallow copy; since the fields are strings and an int, the copy can be changed through
        /// its setters without affecting the original.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
