/*
 * Keeps a growable list of ints in an array where only the first count slots are live. Add grows
 * the array by half when it is full, and RemoveAt closes the gap by shifting the tail left. The
 * short-named members and the wordier aliases all forward to the same few core operations.
 */
namespace Ixvazo;

/// <summary>
/// Implements an arraylist of ints
/// </summary>
internal sealed class IntList
{
    private const int DefaultCapacity = 10;
    /// <summary>
    /// Number of live entries. Slots at or past it may still hold values that were removed or
    /// copied earlier.
    /// </summary>
    private int count;
    private int[] items;
    public IntList()
    {
        this.Reset();
    }
    public void Reset()
    {
        count = 0;
        // Reset swaps in a fresh ten-slot array instead of clearing in place, so any larger
        // capacity is given up.
        items = new int[DefaultCapacity];
    }
    public int Size()
    {
        return count;
    }
    public int Get(int index)
    {
        // Get checks only the array bounds, not count, so an index between count and capacity
        // returns a leftover or zero value instead of throwing.
        return items[index];
    }
    public void CopyFrom(IntList other)
    {
        // CopyFrom copies the whole backing array, slots past count included, so this list ends up
        // with the same capacity as the source.
        items = new int[other.items.Length];
        SystemUtils.CopyElements(other.items, 0, items, 0, items.Length);
        count = other.count;
    }
    public void Add(int value)
    {
        if (count == items.Length)
        {
            // Growth adds half the current length, so 10 slots become 15, then 22, then 33.
            int[] grown = new int[items.Length + (items.Length / 2)];
            SystemUtils.CopyElements(items, 0, grown, 0, items.Length);
            items = grown;
        }
        items[count] = value;
        count++;
    }
    public void RemoveAt(int index)
    {
        int size = GetCount();
        // An index outside the live range is ignored without throwing.
        if (index < 0 || index >= size)
        {
            return;
        }
        // Removing the last entry needs no shift. Otherwise the later entries move down one place:
        // with size 5 and index 1, the three entries at 2..4 move to 1..3.
        if (index < size - 1)
        {
            int next = index + 1;
            int moved = size - next;
            SystemUtils.CopyElements(items, next, items, index, moved);
        }
        count--;
    }
    /// <summary>
    /// Every alias below ends in Size, Reset, Add or Get, while Contains and AddAll read the array
    /// directly, only up to count.
    /// </summary>
    public int a() { return GetCount(); }
    public int GetCount() { return Size(); }
    public void H() { Reset(); }
    public void H(int value) { AddItem(value); }
    public void AddItem(int value) { Add(value); }
    public int U(int index) { return GetAt(index); }
    public int GetAt(int index) { return Get(index); }
    public int GetInt(int index) { return GetAt(index); }
    public bool D() { return count == 0; }
    public bool IsEmpty() { return D(); }
    /// <summary>Whether the value is in the list.</summary>
    public bool Contains(int value)
    {
        for (int i = 0; i < count; i++)
        {
            if (items[i] == value)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>Appends every value of the other list; a null list adds nothing.</summary>
    public void AddAll(IntList other)
    {
        if (other == null)
        {
            return;
        }
        for (int i = 0; i < other.count; i++)
        {
            AddItem(other.items[i]);
        }
    }
}
