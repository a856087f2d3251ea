/*
 * Holds a growable list of longs as a count over an array. The array starts at ten slots, grows by
 * half when full, and closes gaps on RemoveAt by shifting the tail down one place.
 */
namespace Ixvazo;

/// <summary>
/// ArrayList of long
/// </summary>
internal sealed class LongList
{
    private const int DefaultCapacity = 10;
    private int count;
    private long[] items;
    public LongList()
    {
        this.Reset();
    }
    public void Reset()
    {
        count = 0;
        items = new long[DefaultCapacity];
    }
    public int Size()
    {
        return count;
    }
    public long Get(int index)
    {
        return items[index];
    }
    public void CopyFrom(LongList other)
    {
        items = new long[other.items.Length];
        SystemUtils.CopyElements(other.items, 0, items, 0, items.Length);
        count = other.count;
    }
    public void Add(long value)
    {
        if (count == items.Length)
        {
            // New length is the old length plus half of it, so 10, 15, then 22 slots.
            long[] grown = new long[items.Length + (items.Length / 2)];
            SystemUtils.CopyElements(items, 0, grown, 0, items.Length);
            items = grown;
        }
        items[count] = value;
        count++;
    }
    public void RemoveAt(int index)
    {
        int size = Size();
        // An out-of-range index returns without throwing.
        if (index < 0 || index >= size)
        {
            return;
        }
        // Only a non-last index needs the tail shifted; for the last entry, lowering count alone
        // removes it.
        if (index < size - 1)
        {
            int next = index + 1;
            int moved = size - next;
            SystemUtils.CopyElements(items, next, items, index, moved);
        }
        count--;
    }
}
