/*
 * Extends SchemaItem with a level number and an ordered child list that mixes DataElement and
 * nested SefGroup entries. The level starts at 1, alongside a count of 1. GetIndexText returns the
 * level.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// FBECompElement
    /// </summary>

    internal sealed class SefGroup : SchemaItem
    {
        private int level;
        private ObjectList children = new ObjectList();

        public SefGroup() : base()
        {
            level = 1;
            this.SetCount(1);
        }

        public int GetIndexText()
        {
            return level;
        }

        public void SetLevel(int value)
        {
            level = value;
        }

        public ObjectList GetChildren()
        {
            return children;
        }

        public void AddChild(DataElement element)
        {
            children.Add(element);
        }

        public void AddGroup(SefGroup group)
        {
            children.Add(group);
        }

        public void Normalize()
        {
            // Only groups with two or more children change: if the first child is a DataElement it
            // becomes required, and an unnamed group takes that child's name. A group with one
            // child, or whose first child is a SefGroup, is left as is.
            if (children.GetCount() > 1)
            {
                object first = children.Get(0);
                if (first is DataElement)
                {
                    ((DataElement)first).SetRequired(true);
                    if (this.GetName().Length == 0)
                    {
                        this.SetName(((SchemaItem)first).GetName());
                    }
                }
            }
        }
    }

}
