/*
 * Describes a segment by name with two lists: raw string values, which are expanded lazily and
 * cached, and SegmentItem entries that point back to their owner. GetExpandedValues builds the
 * expanded list on first call and reuses it until AddRawItem clears the cache.
 * SegmentItem.ResolveItems reads that list for required items, and FindItem lets an item reach its
 * parent by index.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// A type holds information about a segment definition and its items.
    /// </summary>
    internal sealed class Segment2 : AtomBase
    {
        private ObjectList rawItems = new ObjectList();
        private ObjectList items = new ObjectList();
        private ObjectList expandedValues = null;
        private string name;

        public Segment2(string name)
        {
            this.name = name;
        }

        public string Name()
        {
            return name;
        }

        //--------------------------------------------------- AddRawItem
        // Add one raw value; the expanded list is rebuilt on the next request.
        public void AddRawItem(string value)
        {
            rawItems.Add(value);
            expandedValues = null;
        }

        public ObjectList GetExpandedValues()
        {
            // Callers receive the cached list itself, so changes they make persist until the next
            // AddRawItem discards it.
            if (this.expandedValues == null)
            {
                this.expandedValues = new ObjectList();
                for (int i = 0; i < rawItems.GetCount(); i++)
                {
                    string value = (string)rawItems.Get(i);
                    // PatternExpander decides which values are ranges; those add their expanded
                    // values, and all others are copied once, in order.
                    if (PatternExpander.HasRangeSeparator(value))
                    {
                        PatternExpander.ExpandRange(value, this.expandedValues);
                    }
                    else
                    {
                        this.expandedValues.Add(value);
                    }
                }
            }
            return this.expandedValues;
        }

        //--------------------------------------------------- AddItem
        public void AddItem(SegmentItem item)
        {
            // A null item is ignored rather than added.
            if (item != null)
            {
                item.SetOwner(this);
                items.Add(item);
            }
        }

        //--------------------------------------------------- GetItems
        // Return the item list.

        public ObjectList GetItems()
        {
            return items;
        }

        //--------------------------------------------------- FindItem
        // Find an item by its id.
        //
        public SegmentItem FindItem(int index)
        {
            for (int i = 0; i < items.GetCount(); i++)
            {
                SegmentItem item = (SegmentItem)items.Get(i);
                // Linear scan that returns the first item whose index matches, or null when none
                // does.
                if (item.GetIndex() == index)
                    return item;
            }
            return null;
        }
    }
}
