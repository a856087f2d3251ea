/*
 * Splits a string into tokens separated by any character from a delimiter set, keeping a scan
 * position between calls. HasMoreTokens skips delimiters and caches where the next token starts.
 * NextToken reuses that cache unless the delimiters were replaced in the meantime, scans to the
 * next delimiter, and returns the text in between, or an empty string once the input is used up.
 * Options return delimiters as one-character tokens, keep quoted runs whole, or turn off delimiter
 * skipping so adjacent delimiters yield empty tokens. CountTokens looks ahead with separate
 * helpers that move only a local index.
 */
using System;

namespace Ixvazo;

/// <summary>
/// Utility class wrapping StringTokenizer which doesn't exist in .NET
/// </summary>
internal sealed class StringTokenizer : TokenEnumerator
{
    private int currentPosition;
    /// <summary>
    /// Start of the next token as found by HasMoreTokens, or -1 when nothing is cached.
    /// </summary>
    private int newPosition;
    private int maxPosition;
    private string str;
    private string delimiters;
    private bool retDelims;
    /// <summary>
    /// Set when NextTokenWithDelims swaps the delimiter set, so that a position cached under the
    /// old set is not reused.
    /// </summary>
    private bool delimsChanged;
    private bool treatQuotes;
    /// <summary>
    /// Highest character in the delimiter set; any character above it is known not to be a
    /// delimiter without calling IndexOf.
    /// </summary>
    private char maxDelimChar;
    /// <summary>
    /// When false, delimiters are not skipped before a token, so two adjacent delimiters give an
    /// empty token.
    /// </summary>
    private bool skipDelims = true;
    public bool IsSkippingDelimiters()
    {
        return skipDelims;
    }
    public void SetSkipDelimiters(bool skip)
    {
        skipDelims = skip;
    }
    internal StringTokenizer()
    {
        Reset();
    }
    /// <summary>
    /// Resets tokenizer to initial state
    /// </summary>
    public void Reset()
    {
        str = "";
        currentPosition = 0;
        newPosition = -1;
        delimsChanged = false;
        maxPosition = 0;
        delimiters = " \t\n\r\f";
        retDelims = false;
        skipDelims = true;
        treatQuotes = false;
    }
    /// <summary>
    /// Sets the tokenizer content
    /// </summary>
    public void SetSource(string source)
    {
        // Replaces only the text and its length; the scan position, cache and delimiters stay as
        // they were.
        str = source;
        maxPosition = source.Length;
    }
    public void SetSourceAt(string source, int offset)
    {
        str = source;
    }
    public void InitializeWithOffset(string source, int offset, string delims)
    {
        Initialize(source, delims);
    }
    public void InitializeWithOffsetBytes(string source, int offset, byte[] delims)
    {
        Initialize(source, StringHelper.ToText(delims));
    }
    public void InitializeWithBytes(string source, byte[] delims)
    {
        Initialize(source, StringHelper.ToText(delims));
    }
    /// <summary>
    /// Resets tokenizer specifying content and token delimiters
    /// </summary>
    public void Initialize(string source, string delims)
    {
        currentPosition = 0;
        newPosition = -1;
        delimsChanged = false;
        str = source;
        maxPosition = str.Length;
        delimiters = delims;
        // Turns off returned delimiters but leaves the skipDelims and treatQuotes settings
        // unchanged.
        retDelims = false;
        UpdateMaxDelimChar();
    }
    /// <summary>
    /// Retrieves next token, if any
    /// </summary>
    public string ReadNextToken()
    {
        return NextToken();
    }
    public string NextTokenUsing(string delims)
    {
        return NextTokenWithDelims(delims);
    }
    public string NextTokenUsingBytes(byte[] delims)
    {
        return NextTokenWithDelims(StringHelper.ToText(delims));
    }
    private void UpdateMaxDelimChar()
    {
        if (delimiters == null)
        {
            maxDelimChar = '\0';
            return;
        }
        char max = '\0';
        for (int i = 0; i < delimiters.Length; i++)
        {
            char ch = delimiters[i];
            if (max < ch)
            {
                max = ch;
            }
        }
        maxDelimChar = max;
    }
    /// <summary>
    /// Instantiates a new stringTokenizer
    /// </summary>
    internal StringTokenizer(string source, string delims, bool returnDelims)
    {
        currentPosition = 0;
        newPosition = -1;
        delimsChanged = false;
        str = source;
        maxPosition = source.Length;
        delimiters = delims;
        retDelims = returnDelims;
        UpdateMaxDelimChar();
        skipDelims = true;
        treatQuotes = false;
    }
    internal StringTokenizer(string source, string delims) : this(source, delims, returnDelims: false)
    {
    }
    internal StringTokenizer(string source) : this(source, " \t\n\r\f", returnDelims: false)
    {
    }
    private int SkipDelimiters(int startPos)
    {
        if (delimiters == null)
        {
            delimiters = "";
        }
        int position = startPos;
        if (!skipDelims)
        {
            return position;
        }
        // When delimiters are returned as tokens nothing is skipped, so ScanToken meets the
        // delimiter and emits it on its own.
        while (!retDelims && position < maxPosition)
        {
            char ch = str[position];
            if (ch > maxDelimChar || delimiters.IndexOf(ch) < 0)
            {
                break;
            }
            position++;
        }
        return position;
    }
    private int SkipQuoted(int position)
    {
        // Starts on the opening quote and returns the index just past the matching quote, stepping
        // over any character that follows a backslash. For the 8-character text "a\"b" c starting
        // at 0, it returns 6.
        char quote = str[position];
        position++;
        while (position < maxPosition)
        {
            char ch = str[position];
            if (ch == '\\')
            {
                position++;
            }
            else if (ch == quote)
            {
                position++;
                break;
            }
            position++;
        }
        return position;
    }
    private int ScanToken(int startPos)
    {
        int position = startPos;
        while (position < maxPosition)
        {
            char ch = str[position];
            // With treatQuotes set, a quoted run is taken whole, so delimiters inside quotes don't
            // end the token.
            if (treatQuotes && (ch == '"' || ch == '\''))
            {
                position = SkipQuoted(position);
                continue;
            }
            if (ch <= maxDelimChar && delimiters.IndexOf(ch) >= 0)
            {
                break;
            }
            position++;
        }
        // With returned delimiters, a scan that starts on a delimiter consumes just that character
        // as a one-character token. NextToken calls this only below maxPosition, so the index read
        // is in range.
        if (retDelims && startPos == position)
        {
            char ch = str[position];
            if (ch <= maxDelimChar && delimiters.IndexOf(ch) >= 0)
            {
                position++;
            }
        }
        return position;
    }
    /// <summary>
    /// indicates whether there is a next token available
    /// </summary>
    public bool HasMoreTokens()
    {
        // Caching the skipped-to position lets the next NextToken start there without skipping
        // again.
        newPosition = this.SkipDelimiters(currentPosition);
        return newPosition < maxPosition;
    }
    /// <summary>
    /// retrieves following token if one exists; empty string if not
    /// </summary>
    public string NextToken()
    {
        currentPosition = ((newPosition >= 0) && !delimsChanged) ? newPosition : this.SkipDelimiters(currentPosition);
        delimsChanged = false;
        newPosition = -1;
        // At the end this returns an empty string rather than throwing, so an empty token and
        // exhausted input look alike.
        if (currentPosition >= maxPosition)
        {
            return "";
        }
        int start = currentPosition;
        currentPosition = ScanToken(currentPosition);
        // Without skipping, the position steps over the delimiter that ended the token, and the
        // token excludes it. For "a,,b" with a comma delimiter this yields a, then an empty token,
        // then b.
        if (!skipDelims)
        {
            currentPosition++;
            return StringHelper.Substring(str, start, currentPosition - 1);
        }
        return StringHelper.Substring(str, start, currentPosition);
    }
    /// <summary>
    /// retrieves following token but uses specified delimiters instead
    /// </summary>
    public string NextTokenWithDelims(string delims)
    {
        // The new delimiters stay in effect for later calls, not just for this token.
        delimiters = delims;
        delimsChanged = true;
        UpdateMaxDelimChar();
        return NextToken();
    }
    /// <summary>
    /// indicates whether there is a next token to be retrieved
    /// </summary>
    public override bool HasMoreElements()
    {
        return this.HasMoreTokens();
    }
    /// <summary>
    /// returns the next token as an object
    /// </summary>
    public override object NextElement()
    {
        return NextToken();
    }
    /// <summary>
    /// returns count of remaining tokens, w/o consuming them, as far as known
    /// </summary>
    public int CountTokens()
    {
        if (currentPosition >= maxPosition)
        {
            return 0;
        }
        int count = 0;
        int position = currentPosition;
        while (position < maxPosition)
        {
            int end = this.ScanTokenForCount(position);
            // A token counts when the scan moved, or, without skipping, even when it is empty. For
            // " a b" with skipping from position 0, the result is 2.
            if (end > position || (end == position && !skipDelims))
            {
                count++;
            }
            position = skipDelims ? this.SkipDelimitersForCount(end) : end + 1;
            // Without skipping, text that ends in a delimiter counts one more empty field at the
            // end.
            if (position == maxPosition && position > end && !skipDelims)
            {
                count++;
            }
        }
        return count;
    }
    public void SetTreatQuotes(bool treat)
    {
        treatQuotes = treat;
    }
    /// <remarks>
    /// Hack for counting to avoid side effects
    /// </remarks>
    private int SkipDelimitersForCount(int startPos)
    {
        // Unlike SkipDelimiters, this ignores skipDelims and retDelims, and CountTokens calls it
        // only when skipping.
        if (delimiters == null)
        {
            delimiters = "";
        }
        int position = startPos;
        while (position < maxPosition)
        {
            char ch = str[position];
            if (ch > maxDelimChar || delimiters.IndexOf(ch) < 0)
            {
                break;
            }
            position++;
        }
        return position;
    }
    /// <remarks>
    /// Another hack for counting to avoid side effects
    /// </remarks>
    private int ScanTokenForCount(int startPos)
    {
        // Same scan as ScanToken but without emitting a lone delimiter, so returned delimiters are
        // not counted here.
        int position = startPos;
        while (position < maxPosition)
        {
            char ch = str[position];
            if (treatQuotes && (ch == '"' || ch == '\''))
            {
                position = SkipQuoted(position);
                continue;
            }
            if (ch <= maxDelimChar && delimiters.IndexOf(ch) >= 0)
            {
                break;
            }
            position++;
        }
        return position;
    }
}
