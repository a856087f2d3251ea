/*
 * Ordered list of Component2 objects that backs the component collections; bad indexes are
 * rejected by the underlying List with ArgumentOutOfRangeException.
 */
namespace Ixvazo
{
	internal class X12ComponentList : ComponentList
	{
		public X12ComponentList()
		{
        }
		
		private System.Collections.Generic.List<Component2> items = new System.Collections.Generic.List<Component2>();
		
		public void Clear()
		{
			items.Clear();
		}
		
		public override int GetCount()
		{
			return items.Count;
		}
		
		public void Add(Component2 component)
		{
			items.Add(component);
		}

		public override Component2 GetAt(int index)
		{
			return items[index];
		}

		public void SetAt(Component2 component, int index)
		{
			items[index] = component;
		}
	}
}
