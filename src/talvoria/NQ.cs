/*
 * Interns substrings of a StringBuilder in a chained hash table, and writes XML markup through a
 * small state machine. Each public write call goes through Prepare, which opens the output on
 * first use, checks that the call may follow the previous one, closes a pending start tag and
 * adjusts the indentation depth. Open elements and their namespace entries are kept on
 * elementStack, and declarations collected while a start tag is open are written only when
 * CloseStartTag ends that tag. Bytes go to a file opened from the file name, to a stream given to
 * SetStream, or, with neither, to the in-memory buffer that ToByteArray reads. Close ends every
 * open element and then releases the stream.
 */
using System;
using System.IO;
using System.Text;

namespace talvoria;

/// <summary>
/// Returns one shared string instance for equal character ranges, so a repeated substring costs a
/// single allocation.
/// </summary>
internal sealed class StringCache
{
    /// <summary>
    /// The bucket array length is always mask + 1, a power of two, so hash &amp; mask selects a
    /// bucket.
    /// </summary>
    private Entry[] buckets;

    /// <summary>
    /// Number of stored entries; Add compares it with mask to decide when to grow.
    /// </summary>
    private int count;

    private int mask;

    /// <summary>
    /// Taken from TickCount at construction, so bucket layout differs between instances; hashes are
    /// only compared within one instance.
    /// </summary>
    private int seed;

    public StringCache()
    {
        mask = 31;
        buckets = new Entry[mask + 1];
        seed = Environment.TickCount;
    }

    /// <summary>
    /// Looks up the range [start, end) and returns the cached instance, adding one on a miss. An
    /// empty or reversed range returns "" without touching the table.
    /// </summary>
    public string Intern(StringBuilder text, int start, int end)
    {
        int length = end - start;
        if (length <= 0)
        {
            return "";
        }

        int hash = seed + length;
        hash += text[start] ^ (hash << 7);
        for (int j = start + 1; j < end; j++)
        {
            hash += text[j] ^ (hash << 7);
        }

        // Folds high bits downward so the few low bits the mask keeps (five while mask is 31)
        // depend on the whole hash.
        hash -= hash >> 17;
        hash -= hash >> 11;
        hash -= hash >> 5;
        // hash may be negative, but & mask still gives 0..mask. The stored Hash is compared first
        // as a cheap filter before the character comparison.
        for (var entry = buckets[hash & mask]; entry is not null; entry = entry.Next)
        {
            if (entry.Hash == hash && Matches(entry.Value, text, start, end))
            {
                return entry.Value;
            }
        }

        return Add(text.ToString(start, length), hash);
    }

    /// <summary>
    /// Prepends the new entry to its bucket's chain.
    /// </summary>
    private string Add(string value, int hash)
    {
        int index = hash & mask;
        Entry entry = new Entry(value, hash, buckets[index]);
        buckets[index] = entry;
        // count is compared before it is incremented: with mask 31, the 32nd entry makes the test
        // true and the table doubles to 64 buckets, keeping at most one entry per bucket on
        // average.
        if (count++ == mask)
        {
            Grow();
        }

        return value;
    }

    /// <summary>
    /// Relinks every entry using its stored Hash, so no string is rehashed; chain order is
    /// reversed, which lookups do not depend on.
    /// </summary>
    private void Grow()
    {
        int newMask = (mask << 1) + 1;
        Entry[] newBuckets = new Entry[newMask + 1];
        Entry[] oldBuckets = buckets;
        foreach (Entry head in oldBuckets)
        {
            Entry next;
            for (var entry = head; entry is not null; entry = next)
            {
                int index = entry.Hash & newMask;
                // Next must be saved before the entry is relinked into the new bucket.
                next = entry.Next;
                entry.Next = newBuckets[index];
                newBuckets[index] = entry;
            }
        }

        buckets = newBuckets;
        mask = newMask;
    }

    /// <summary>
    /// The length check comes first so the loop never reads past the range; characters are compared
    /// ordinally.
    /// </summary>
    public static bool Matches(string value, StringBuilder text, int start, int end)
    {
        int length = end - start;
        if (length != value.Length)
        {
            return false;
        }

        for (int i = 0; i < length; i++)
        {
            if (value[i] != text[start + i])
            {
                return false;
            }
        }

        return true;
    }

    internal sealed class Entry
    {
        public string Value;

        public int Hash;

        public Entry Next;

        public Entry(string value, int hash, Entry next)
        {
            Value = value;
            Hash = hash;
            Next = next;
        }
    }
}

internal sealed class XmlStreamWriter : iGH
{
    /// <summary>
    /// Error codes passed to RBi: 401 for a call made in the wrong order, 402 for a name rejected
    /// by SplitName.
    /// </summary>
    public const int ErrorGeneric = 400;

    public const int ErrorInvalidState = 401;

    public const int ErrorInvalidName = 402;

    private iPC listener;

    private RCD outputStream;

    private RCD stream;

    /// <summary>
    /// The state values equal the numbers passed to Prepare; state holds the kind of the last
    /// write, and 1 or 3 means a start tag is still open.
    /// </summary>
    private const int StateNone = 0;

    private const int StateStartElement = 1;

    private const int StateEndElement = 2;

    private const int StateAttribute = 3;

    private const int StateText = 4;

    private const int StateComment = 5;

    private const int StateCData = 6;

    private const int StateDeclaration = 7;

    private const int StateRaw = 8;

    private int state;

    /// <summary>
    /// Number of indent strings written before the next line; start elements raise it and end
    /// elements lower it.
    /// </summary>
    private int depth;

    /// <summary>
    /// False while nothing has been written to the current target, so WriteIndent puts no newline
    /// before the very first item.
    /// </summary>
    private bool hasOutput;

    private string fileName = "";

    private string indent = "\t";

    private string newLine = "\r\n";

    private bool closeStream = true;

    /// <summary>
    /// Files opened from fileName are always owned; an adopted external stream is owned only when
    /// closeStream was set at that moment. ReleaseStream closes only owned streams.
    /// </summary>
    private bool ownsStream = true;

    private readonly RBV buffer = new RBV();

    private readonly iNG elementStack = new iNG();

    /// <summary>
    /// Used around attribute and declaration values; Escape replaces both quote characters, so
    /// either choice keeps values well-formed.
    /// </summary>
    private char quoteChar = '"';

    /// <summary>
    /// A listener that is not an iPC is ignored, leaving the field null so FG forwards nothing.
    /// </summary>
    public XmlStreamWriter(object listener, object owner) : base(owner)
    {
        if (listener is iPC ipc)
        {
            this.listener = ipc;
        }

        D("utf-8");
    }

    public void SetListener(object listener)
    {
        if (listener is iPC ipc)
        {
            this.listener = ipc;
        }
    }

    public string GetFileName()
    {
        return fileName;
    }

    /// <summary>
    /// A file name and an external stream exclude each other: a non-empty name drops the stream and
    /// SetStream drops the name. Either one is picked up only when Prepare next finds no open
    /// stream.
    /// </summary>
    public void SetFileName(string value)
    {
        fileName = value ?? "";
        if (fileName.Length > 0)
        {
            outputStream = null;
        }
    }

    public string GetIndent()
    {
        return indent;
    }

    public void SetIndent(string value)
    {
        indent = value ?? "";
    }

    public string GetNewLine()
    {
        return newLine;
    }

    public void SetNewLine(string value)
    {
        newLine = value ?? "";
    }

    public bool GetCloseStream()
    {
        return closeStream;
    }

    public void SetCloseStream(bool value)
    {
        closeStream = value;
    }

    public char GetQuoteChar()
    {
        return quoteChar;
    }

    public void SetQuoteChar(char value)
    {
        quoteChar = value;
    }

    /// <summary>
    /// Holds bytes only for writes made while neither a file name nor a stream was set.
    /// </summary>
    public byte[] ToByteArray()
    {
        return buffer.h();
    }

    public int GetOpenElementCount()
    {
        return elementStack.p();
    }

    /// <summary>
    /// When option.T() holds, returns the current value as text; otherwise sets it and returns "".
    /// QuoteChar takes the first character of option.w(); unknown options go to the base class.
    /// </summary>
    protected internal override string QZ(RHB option)
    {
        if (option.w("CloseStream"))
        {
            if (option.T())
            {
                return GetCloseStream().ToString() ?? "";
            }

            SetCloseStream(option.U());
        }
        else if (option.w("QuoteChar"))
        {
            if (option.T())
            {
                return GetQuoteChar().ToString() ?? "";
            }

            SetQuoteChar(option.w()[0]);
        }
        else
        {
            return base.QZ(option);
        }

        return "";
    }

    /// <summary>
    /// Errors of type RBi from releasing the stream are ignored so the writer can always be reset.
    /// </summary>
    public void Reset()
    {
        try
        {
            ReleaseStream();
        }
        catch (RBi)
        {
        }

        buffer.B();
        elementStack.s();
        state = 0;
        depth = 0;
        hasOutput = false;
    }

    /// <summary>
    /// Ends open elements innermost first. The first RBi is kept, and the stream is still released
    /// and state cleared before it is rethrown. ReleaseStream also clears outputStream, so the next
    /// document needs SetStream or SetFileName again, otherwise its output goes to the buffer.
    /// </summary>
    public void Close()
    {
        RBi error = null;
        try
        {
            while (elementStack.p() > 0)
            {
                WriteEndElement();
            }
        }
        catch (RBi ex)
        {
            error = ex;
        }

        ReleaseStream();
        elementStack.s();
        state = 0;
        depth = 0;
        if (error is not null)
        {
            throw error;
        }
    }

    public void SetStream(RCD value)
    {
        outputStream = value;
        if (outputStream is not null)
        {
            fileName = "";
        }
    }

    /// <summary>
    /// Prefers the opened stream; before the first write it falls back to outputStream. IOException
    /// is wrapped in RBi.
    /// </summary>
    public void Flush()
    {
        RCD target = stream ?? outputStream;
        if (target is not null)
        {
            try
            {
                target.AV();
            }
            catch (IOException ex)
            {
                throw new RBi(ex);
            }
        }
    }

    public void WriteStartElement(string name, string namespaceUri)
    {
        string[] localName = new string[1];
        string[] prefix = new string[1];
        SplitName(name, prefix, localName);
        // Prepare runs before the push, so it closes the parent's pending start tag while the
        // parent is still the current element.
        Prepare(1);
        iNP inp = new iNP(prefix[0], localName[0], namespaceUri);
        // For the root element, the empty prefix is registered with an empty URI and flagged with
        // I(true), the same flag CloseStartTag sets after writing a declaration, so this entry is
        // never written.
        if (elementStack.v())
        {
            inp.D("", "").I(true);
        }

        elementStack.v(inp);
        // ignoreConflict is true here, so a prefix bound to another URI further out does not
        // throw; the new element declares its own binding.
        if (FindNamespace(prefix[0], namespaceUri, true) is null)
        {
            inp.D(prefix[0], namespaceUri);
        }

        // Only "<name" is written; attributes and declarations follow until the next Prepare
        // closes the tag.
        WriteRawString("<" + name);
    }

    public void WriteEndElement()
    {
        // Must precede elementStack.U(), because Prepare reads the current element to write its
        // end tag or to close its start tag as " />".
        Prepare(2);
        elementStack.U();
    }

    /// <summary>
    /// With null or empty text WriteText does nothing, state stays 1, and the end call produces
    /// &lt;a /&gt; instead of &lt;a&gt;&lt;/a&gt;.
    /// </summary>
    public void WriteElement(string name, string namespaceUri, string text)
    {
        WriteStartElement(name, namespaceUri);
        WriteText(text);
        WriteEndElement();
    }

    public void WriteAttribute(string name, string namespaceUri, string value)
    {
        string[] localName = new string[1];
        string[] prefix = new string[1];
        SplitName(name, prefix, localName);
        Prepare(3);
        if (IsXmlPrefixed(prefix[0], localName[0]))
        {
            // Attributes with the xml prefix are written as given, with no namespace bookkeeping.
            WriteRawString(" " + name + "=");
            WriteQuoted(value);
        }
        else if (IsNamespaceDeclaration(prefix, localName))
        {
            // xmlns attributes are not written here; they are recorded on the current element
            // unless already in scope, and CloseStartTag writes them.
            if (FindNamespace(localName[0], value, true) is null)
            {
                ((iNP)elementStack.T()).D(localName[0], value);
            }
        }
        else
        {
            // An ordinary attribute is written immediately, so any declaration it needs appears
            // after it when the tag closes.
            WriteRawString(" " + name + "=");
            WriteQuoted(value);
            if (!IsEmpty(prefix[0]) || !IsEmpty(namespaceUri))
            {
                if (IsEmpty(prefix[0]))
                {
                    // An unprefixed attribute that has a namespace URI takes its prefix from the
                    // current element's s field.
                    prefix[0] = ((iNP)elementStack.T()).s;
                }

                // ignoreConflict is false, so a conflicting mapping found at stack index 0 throws
                // ErrorInvalidState.
                if (FindNamespace(prefix[0], namespaceUri, false) is null)
                {
                    ((iNP)elementStack.T()).D(prefix[0], namespaceUri);
                }
            }
        }
    }

    /// <summary>
    /// Null or empty text writes nothing and leaves state unchanged.
    /// </summary>
    public void WriteText(string text)
    {
        if (text is not null && text.Length > 0)
        {
            Prepare(4);
            WriteString(text, true);
        }
    }

    /// <summary>
    /// The text is not escaped; state 8 marks the current element like text, so no indentation is
    /// added inside it.
    /// </summary>
    public void WriteRaw(string text)
    {
        if (text is not null && text.Length > 0)
        {
            Prepare(8);
            WriteString(text, false);
        }
    }

    public void WriteComment(string text)
    {
        if (text is not null && text.Length > 0)
        {
            // The comment body is escaped like text.
            Prepare(5);
            WriteRawString("<!-- ");
            WriteString(text, true);
            WriteRawString(" -->");
        }
    }

    public void WriteCData(string text)
    {
        if (text is not null && text.Length > 0)
        {
            // CDATA content is written unescaped between its delimiters.
            Prepare(6);
            WriteString("<![CDATA[" + text + "]]>", false);
        }
    }

    public void WriteDeclaration(string version, bool withEncoding, bool standalone)
    {
        // Allowed only before any write or right after an end element (state 0 or 2). The encoding
        // value comes from u.I().
        Prepare(7);
        WriteRawString("<?xml version=");
        WriteQuoted(version);
        if (withEncoding)
        {
            WriteRawString(" encoding=");
            WriteQuoted(u.I());
        }

        if (standalone)
        {
            WriteRawString(" standalone=");
            WriteQuoted("yes");
        }

        WriteRawString("?>");
    }

    private bool IsEmpty(string value)
    {
        return value is null || value.Length == 0;
    }

    /// <summary>
    /// prefix and localName are one-element arrays used as output parameters. "a:b" gives "a" and
    /// "b"; "b" gives "" and "b"; ":b" has its colon at index 0, so valid stays false and error 402
    /// is thrown.
    /// </summary>
    private void SplitName(string name, string[] prefix, string[] localName)
    {
        prefix[0] = "";
        localName[0] = name;
        bool valid = false;
        int colon;
        if ((colon = name.IndexOf(':')) > 0)
        {
            prefix[0] = RHz.Nv(name, 0, colon);
            localName[0] = RHz.IM(name, colon + 1);
            valid = IsValidName(prefix[0]) && IsValidName(localName[0]);
        }
        else if (colon < 0)
        {
            valid = IsValidName(localName[0]);
        }

        if (!valid)
        {
            throw new RBi(ErrorInvalidName, "Invalid XML name: \"" + name + "\".");
        }
    }

    /// <summary>
    /// An empty name is invalid; the first character is checked with iNz.f and the rest with iNz.B.
    /// </summary>
    private bool IsValidName(string name)
    {
        if (name.Length == 0)
        {
            return false;
        }

        if (!iNz.f(name[0]))
        {
            return false;
        }

        for (int i = 1; i < name.Length; i++)
        {
            if (!iNz.B(name[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// "xmlns:p" declares prefix p; a plain "xmlns" rewrites localName[0] to "" so the default
    /// namespace is stored under the empty prefix.
    /// </summary>
    private bool IsNamespaceDeclaration(string[] prefix, string[] localName)
    {
        if (prefix[0].Equals("xmlns"))
        {
            return true;
        }

        if (prefix[0].Length == 0 && localName[0].Equals("xmlns"))
        {
            localName[0] = "";
            return true;
        }

        return false;
    }

    private bool IsXmlPrefixed(string prefix, string localName)
    {
        // The local name plays no part in the test.
        return prefix.Equals("xml");
    }

    private void Prepare(int nextState)
    {
        iNP current;
        // The output is opened lazily on the first write after construction, Close or Reset; the
        // file name wins because SetFileName cleared outputStream.
        if (stream is null)
        {
            if (fileName.Length > 0)
            {
                try
                {
                    stream = new RCP(new RCB(fileName));
                    ownsStream = true;
                    hasOutput = false;
                }
                catch (IOException)
                {
                    var text = "Cannot open file \"" + fileName + "\".";
                    throw new RBi(O, text);
                }
            }
            else if (outputStream is not null)
            {
                stream = outputStream;
                ownsStream = closeStream;
                hasOutput = false;
            }
        }

        if (elementStack.v())
        {
            current = null;
        }
        else
        {
            current = (iNP)elementStack.T();
        }

        switch (nextState)
        {
            // The parent's pending tag is closed with ">", the indent uses the parent's depth,
            // then depth rises.
            case 1:
                if (state == 1 || state == 3)
                {
                    CloseStartTag(false);
                }

                WriteIndent();
                depth++;
                break;
            case 2:
                if (elementStack.v())
                {
                    throw new RBi(ErrorInvalidState, "No elements are currently open.");
                }

                // An element with no content ends as " />" with no separate end tag.
                if (state == 1 || state == 3)
                {
                    CloseStartTag(true);
                    depth--;
                    break;
                }

                // depth drops before WriteIndent so the end tag lines up with its start tag.
                depth--;
                WriteIndent();
                WriteRawString("</" + current.T() + ">");
                break;
            case 4:
                if (elementStack.v())
                {
                    throw new RBi(ErrorInvalidState, "Can't write content text here.");
                }

                if (state == 1 || state == 3)
                {
                    CloseStartTag(false);
                }

                // Setting eji stops WriteIndent from padding this element's later children and end
                // tag, so text keeps its exact layout.
                current.eji = true;
                break;
            case 3:
                // Attributes are accepted only directly after a start tag or another attribute.
                if (state != 1 && state != 3)
                {
                    throw new RBi(ErrorInvalidState, "Attributes cannot be written at this time.");
                }

                break;
            case 5:
                if (state == 1 || state == 3)
                {
                    CloseStartTag(false);
                }

                WriteIndent();
                break;
            case 6:
                if (state == 1 || state == 3)
                {
                    CloseStartTag(false);
                }

                current.eji = true;
                break;
            case 7:
                if (state != 0 && state != 2)
                {
                    throw new RBi(ErrorInvalidState, "Cannot write an XML declaration at this time.");
                }

                break;
            case 8:
                if (state == 1 || state == 3)
                {
                    CloseStartTag(false);
                }

                if (current is not null)
                {
                    current.eji = true;
                }

                break;
        }

        // state is set only after the checks pass, so a throw leaves the previous state in place.
        state = nextState;
    }

    /// <summary>
    /// Writes each namespace entry of the current element not yet flagged by o(), then flags it so
    /// it is written once: prefix "p" with URI "u" gives xmlns:p="u", and an empty prefix gives
    /// xmlns="u".
    /// </summary>
    private void CloseStartTag(bool empty)
    {
        iNP inp = (iNP)elementStack.T();
        for (int i = 0; i < inp.t.T(); i++)
        {
            iNC inc = (iNC)inp.t.s(i);
            if (!inc.o())
            {
                inc.I(true);
                WriteRawString(" xmlns");
                if (inc.B().Length > 0)
                {
                    WriteRawString(":" + inc.B());
                }

                WriteRawString("=");
                WriteQuoted(inc.D());
            }
        }

        WriteRawString(empty ? " />" : ">");
    }

    /// <summary>
    /// The first stack entry that defines the prefix decides: it is returned if T(namespaceUri)
    /// holds, otherwise null, which tells the caller to declare the mapping on the current element.
    /// </summary>
    private iNC FindNamespace(string prefix, string namespaceUri, bool ignoreConflict)
    {
        for (int i = 0; i < elementStack.p(); i++)
        {
            iNC inc;
            if ((inc = ((iNP)elementStack.e(i)).f(prefix)) is not null)
            {
                if (inc.T(namespaceUri))
                {
                    return inc;
                }

                if (i == 0 && !ignoreConflict)
                {
                    var text = string.Concat("The prefix \"", prefix,
                        "\" cannot be mapped to namespace \"", namespaceUri,
                        "\" because it has already been mapped to \"", inc.D(),
                        "\".");
                    throw new RBi(ErrorInvalidState, text);
                }

                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Writes the newline plus depth copies of indent; depth 2 with "\t" and "\r\n" writes
    /// "\r\n\t\t". Skipped before any output and inside an element whose eji is set.
    /// </summary>
    private void WriteIndent()
    {
        if (hasOutput && (elementStack.v() || !((iNP)elementStack.T()).eji))
        {
            if (newLine.Length > 0)
            {
                WriteRawString(newLine);
            }

            if (indent.Length > 0)
            {
                for (int i = 0; i < depth; i++)
                {
                    WriteRawString(indent);
                }
            }
        }
    }

    private void WriteQuoted(string value)
    {
        WriteRawString(quoteChar + Escape(value) + quoteChar);
    }

    private void WriteRawString(string text)
    {
        WriteString(text, false);
    }

    private void WriteString(string text, bool escape)
    {
        if (text is not null && text.Length > 0)
        {
            // The string is escaped when asked, then turned into bytes through u.c.
            string @string = (escape ? Escape(text) : text);
            WriteBytes(u.c(@string));
        }
    }

    private void WriteBytes(byte[] data)
    {
        // Set before the write, on the buffer path too.
        hasOutput = true;
        if (stream is not null)
        {
            try
            {
                stream.EN(data, 0, data.Length);
                return;
            }
            catch (IOException ex)
            {
                throw new RBi(ex);
            }
        }

        buffer.U(data);
    }

    /// <summary>
    /// Owned streams are closed with tG and IOException is ignored; unowned ones stay open. Both
    /// stream fields are cleared either way.
    /// </summary>
    private void ReleaseStream()
    {
        if (ownsStream && stream is not null)
        {
            try
            {
                stream.tG();
            }
            catch (IOException)
            {
            }
        }

        outputStream = (stream = null);
        hasOutput = false;
    }

    /// <summary>
    /// For example a&lt;b&amp;"c" becomes a&amp;lt;b&amp;amp;&amp;quot;c&amp;quot;.
    /// </summary>
    private string Escape(string text)
    {
        // "&" must be replaced first; otherwise the "&" inside "&lt;" and the other entities would
        // be escaped again into "&amp;lt;".
        text = text.Replace("&", "&amp;");
        text = text.Replace("<", "&lt;");
        text = text.Replace(">", "&gt;");
        text = text.Replace("\"", "&quot;");
        return text.Replace("'", "&apos;");
    }

    /// <summary>
    /// Forwards to the listener if one is set; otherwise the call is dropped.
    /// </summary>
    public override void FG(int j, string x)
    {
        if (listener is not null)
        {
            listener.FG(j, x);
        }
    }
}
