/*
 * Holds one string, starting out empty, with setters that replace or extend it and getters that
 * return it as is or convert it to bytes through three different StringHelper calls. Each mutator
 * returns 0 rather than a result.
 */
namespace Ixvazo;

/// <summary>
/// Utility class wrapping StringBuilder and ByteArray
/// </summary>
internal sealed class StringCell
{
    private string text = "";
    public int Length()
    {
        return text.Length;
    }
    public int Clear()
    {
        text = "";
        return 0;
    }
    public string GetText()
    {
        return text;
    }
    public byte[] GetBytes()
    {
        // GetBytes, GetEncodedBytes and GetRawBytes each use a different StringHelper conversion,
        // so they are not interchangeable.
        return StringHelper.FromHexString(text);
    }
    public string GetValue()
    {
        return text;
    }
    public byte[] GetEncodedBytes()
    {
        return StringHelper.ToByteArray(text);
    }
    public string GetRaw()
    {
        return text;
    }
    public byte[] GetRawBytes()
    {
        return StringHelper.GetBytes(text);
    }
    public int SetText(string value)
    {
        // A null argument becomes the empty string, so Length and Append keep working afterwards.
        text = value == null ? "" : value;
        return 0;
    }
    public int SetBytes(byte[] value)
    {
        text = StringHelper.ToText(value);
        return 0;
    }
    public int AssignText(string value)
    {
        text = value == null ? "" : value;
        return 0;
    }
    public int AssignBytes(byte[] value)
    {
        text = StringHelper.GetString(value);
        return 0;
    }
    public int CopyFrom(StringCell other)
    {
        // CopyFrom takes the other cell's current text as is, with no null mapping.
        text = other.GetRaw();
        return 0;
    }
    public int Append(string value)
    {
        text += value;
        return 0;
    }
}
