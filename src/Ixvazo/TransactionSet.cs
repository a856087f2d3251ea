/*
 * Holds a transaction set's name and its ordered body, in which DataElement segments and SefGroup
 * loops are mixed in one list.
 */
namespace Ixvazo
{
	internal sealed class TransactionSet : AtomBase
	{
		public string Name;
		public ObjectList Elements;

		public TransactionSet()
		{
			Name = "";
			Elements = new ObjectList();
		}

		public TransactionSet(string name)
		{
			Name = "";
			Elements = new ObjectList();
			Name = name;
		}

		public string GetName()
		{
			return Name;
		}

		public void SetName(string name)
		{
			Name = name;
		}

		public ObjectList GetElementList()
		{
			return Elements;
		}

		public void AddElement(DataElement element)
		{
			Elements.Add(element);
		}

		public void AddLoop(SefGroup group)
		{
			Elements.Add(group);
		}

		/// <summary>
		/// The cast throws InvalidCastException if the entry at i is a loop, and GetLoop does the
		/// same for a segment, so callers must check the entry type.
		/// </summary>
		public DataElement GetElement(int i)
		{
			return (DataElement) Elements.Get(i);
		}

		public SefGroup GetLoop(int i)
		{
			return (SefGroup) Elements.Get(i);
		}
	}
}
