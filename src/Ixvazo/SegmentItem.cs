/*
 * Describes one item of a Segment2 and resolves the list of values it allows. The values come from
 * three string lists (own items, extra items, and includes that are removed at the end), plus,
 * through the owner, the segment's expanded values and a parent item's resolved list. ResolveItems
 * builds that result once and caches it. Matches separately checks a given text or pattern against
 * the item's Rule list.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// A type holds information about a element.
    /// Moving up the hierarchy: SEGMENT.element
    /// </summary>
    internal sealed class SegmentItem : AtomBase
    {
        private ObjectList items = new ObjectList();
        private ObjectList extraItems = new ObjectList();
        private ObjectList includes = new ObjectList();
        private ObjectList rules = new ObjectList();
        private Segment2 owner = null;
        /// <summary>
        /// Matched by Segment2.FindItem; another item whose parentIndex equals this value resolves
        /// through this item.
        /// </summary>
        private int index;
        /// <summary>
        /// Only values above 0 trigger a parent lookup, so 0 or a negative number means no parent.
        /// </summary>
        private int parentIndex = 0;
        /// <summary>
        /// Decides where base values come from: required items start from the owner's expanded
        /// values, others from their own items list.
        /// </summary>
        private bool isRequired = false;
        private ObjectList resolved = null;

        //--------------------------------------------------- GetOwner

        public Segment2 GetOwner()
        {
            return owner;
        }

        public int GetIndex()
        {
            return index;
        }

        public int GetParentIndex()
        {
            return parentIndex;
        }

        public bool GetIsRequired()
        {
            return isRequired;
        }

        public void SetOwner(Segment2 segment)
        {
            owner = segment;
        }

        public void SetIndex(int value)
        {
            index = value;
        }

        public void SetParentIndex(int value)
        {
            parentIndex = value;
        }

        public void SetIsRequired(bool value)
        {
            isRequired = value;
        }

        //--------------------------------------------------- AddItem
        // Add one element to the element structure.

        public void AddItem(string value, bool extra)
        {
            if (extra)
            {
                extraItems.Add(value);
            }
            else
            {
                items.Add(value);
            }
        }

        //--------------------------------------------------- AddInclude
        // Add one value that is removed from the resolved list.
        public void AddInclude(string value)
        {
            includes.Add(value);
        }

        //--------------------------------------------------- AddRule
        // Add one rule.

        public void AddRule(Rule rule)
        {
            rules.Add(rule);
        }

        //--------------------------------------------------- GetRules
        // Return the rule list.

        public ObjectList GetRules()
        {
            return rules;
        }

        //--------------------------------------------------- ResolveItems
        // Return Element list with composites resolved.

        public ObjectList ResolveItems()
        {
            // The list is built once; AddItem, AddInclude or changes to the owner made afterwards
            // do not alter it.
            if (resolved == null)
            {
                resolved = new ObjectList();
                if (isRequired && owner != null)
                {
                    // This appends the segment's expanded values to the resolved list.
                    AppendItems(resolved, owner.GetExpandedValues(), false);
                }
                // Parent values come after the owner's, and the parent's own cached result is
                // reused.
                if (parentIndex > 0 && owner != null)
                {
                    SegmentItem parent = owner.FindItem(parentIndex);
                    if (parent != null)
                    {
                        AppendItems(resolved, parent.ResolveItems(), false);
                    }
                }
                if (!isRequired)
                {
                    AppendItems(resolved, items, true);
                }
                // Extra items are appended for every item, required or not, with ranges expanded.
                // Example: a required item whose owner expands to A, B, with extra item C and
                // include A, resolves to B, C.
                AppendItems(resolved, extraItems, true);
                // Each include removes only the first equal entry, so a value present twice keeps
                // one copy, and an include with no match has no effect.
                RemoveItems(resolved, includes);
            }
            return resolved;
        }

        //--------------------------------------------------- Matches
        // Check whether a matching rule exists.

        public bool Matches(string text, string pattern, int kind, int position, int length)
        {
            if (rules.GetCount() == 0)
            {
                return false;
            }
            for (int i = 0; i < rules.GetCount(); i++)
            {
                Rule rule = (Rule)rules.Get(i);
                // Mode 0 needs text, kind, position and length all to be equal; any other mode
                // compares pattern, position and length and ignores text and kind. The first
                // matching rule returns true, and an empty rule list gives false.
                if (rule.mode == 0)
                {
                    if (rule.text.Equals(text) && rule.kind == kind && rule.position == position && rule.length == length)
                    {
                        return true;
                    }
                }
                else if (rule.pattern.Equals(pattern) && rule.position == position && rule.length == length)
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// With expand true, each value goes through PatternExpander as in
		/// Segment2.GetExpandedValues. With false, values are copied verbatim; ResolveItems uses
		/// that for the owner's and parent's lists.
		/// </summary>
		private void AppendItems(ObjectList target, ObjectList source, bool expand)
        {
            if (expand)
            {
                for (int i = 0; i < source.GetCount(); i++)
                {
                    string value = (string)source.Get(i);
                    if (PatternExpander.HasRangeSeparator(value))
                    {
                        PatternExpander.ExpandRange(value, target);
                    }
                    else
                    {
                        target.Add(value);
                    }
                }
            }
            else
            {
                for (int i = 0; i < source.GetCount(); i++)
                {
                    string value = (string)source.Get(i);
                    target.Add(value);
                }
            }
        }

        private void RemoveItems(ObjectList target, ObjectList source)
        {
            for (int i = 0; i < source.GetCount(); i++)
            {
                string value = (string)source.Get(i);
                for (int j = 0; j < target.GetCount(); j++)
                {
                    if (value.Equals(target.Get(j)))
                    {
                        target.RemoveIndex(j);
                        break;
                    }
                }
            }
        }
    }
}
