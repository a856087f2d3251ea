/*
 * Keeps an ordered list of strings in an ObjectList and lets callers push, overwrite, look up and
 * remove entries by index. Reads turn any item into text and fall back to an empty string, or to
 * 0, when the index is out of range, the item is null or parsing fails. Most mutators return 0
 * rather than a result.
 */
using System;
using System.Text;

namespace Ixvazo;

/// <summary>
/// Utility class wrapping ArrayList
/// </summary>
internal sealed class ValueStack
{
    private ObjectList items = new ObjectList();
    public string ItemAsText(int index)
    {
        // Out-of-range indexes and null items both read as an empty string, and ItemAsInt and
        // ItemLength rely on that.
        if (index < 0 || index >= items.GetCount())
        {
            return "";
        }
        if (items.Get(index) == null)
        {
            return "";
        }
        return items.Get(index).ToString();
    }
    public int PushInt(int value)
    {
        // Ints are stored as their text, so ItemAsText returns that text and ItemAsInt parses it
        // back.
        items.AddItem(value.ToString() ?? "");
        return 0;
    }
    public int PushString(string value)
    {
        items.AddItem(value);
        return 0;
    }
    public int PushSubstring(string value, int length)
    {
        // A length past the end is clamped: a 3-character value with length 10 pushes all 3
        // characters.
        if (length > value.Length)
        {
            length = value.Length;
        }
        items.AddItem(StringHelper.Substring(value, 0, length));
        return 0;
    }
    public int AppendToTop(string value)
    {
        int last = items.GetCount() - 1;
        // The top element is cast to string and the new text is joined onto it, so that element
        // must be a string or null.
        string combined = (string)items.Get(last) + value;
        items.Set(combined, last);
        return 0;
    }
    public int PushFormat(string format, params object[] args)
    {
        PushString(TextBuffer.Sprintf(format, args));
        return 0;
    }
    public int RemoveItem(int index)
    {
        // Passes index straight to SetCount rather than removing one element; PopInt calls this
        // with Count() - 1 and returns 0 either way.
        items.SetCount(index);
        return 0;
    }
    public int InsertString(int index, string value)
    {
        items.Set(value, index);
        return 0;
    }
    public int InsertFormatted(int index, TextBuffer value)
    {
        return InsertString(index, value.GetText());
    }
    public int InsertInt(int index, int value)
    {
        items.Set(value.ToString() ?? "", index);
        return 0;
    }
    public int Count()
    {
        return items.GetCount();
    }
    public void Clear()
    {
        items.SetCount(0);
    }
    public int ItemAsInt(int index)
    {
        int result = 0;
        try
        {
            // Any parse failure, including the empty text of a missing item, yields 0, so a stored
            // zero and a missing value read alike.
            result = int.Parse(ItemAsText(index));
        }
        catch (Exception)
        {
            return 0;
        }
        return result;
    }
    public int ItemLength(int index)
    {
        return ItemAsText(index).Length;
    }
    public int PopInt()
    {
        if (Count() > 0)
        {
            return RemoveItem(Count() - 1);
        }
        return 0;
    }
    public int IndexOf(string value)
    {
        return items.IndexOf(value);
    }
    public int IndexOfFrom(string value, int start)
    {
        return items.IndexOf(value, start);
    }
    public int Discard(int index)
    {
        // An out-of-range index is ignored; otherwise only that one element is removed.
        if (index >= 0 && index < items.GetCount())
        {
            items.RemoveIndex(index);
        }
        return 0;
    }
    public string[] ToStringArray()
    {
        return (string[])items.ToArray(typeof(string));
    }
    public override string ToString()
    {
        // Builds the bracketed, comma-separated form, so items a and 1 give [a,1].
        StringBuilder builder = new StringBuilder("[");
        if (items.GetCount() > 0)
        {
            builder.Append(items.Get(0).ToString());
            for (int i = 1; i < items.GetCount(); i++)
            {
                builder.Append(",");
                builder.Append(items.Get(i).ToString());
            }
        }
        builder.Append("]");
        return builder.ToString();
    }
}
