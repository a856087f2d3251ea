/*
 * Mutable holder of a name, value, level, root SegmentNode and a lookup table. FindContextEntry
 * looks the given name up in the table last passed to SetContextLookup and casts whatever it finds
 * to SegmentDefinition2.
 */
namespace Ixvazo
{
	using Hashtable = System.Collections.Hashtable;

	internal sealed class SchemaContext : AtomBase
	{
		private string contextName;
		private string contextValue;
		private int contextLevel;
		private SegmentNode contextRoot;
		private System.Collections.Hashtable contextLookup;

		public string GetContextName()
		{
			return contextName;
		}

		public void SetContextName(string value)
		{
			contextName = value;
		}

		public string GetContextValue()
		{
			return contextValue;
		}

		public void SetContextValue(string value)
		{
			contextValue = value;
		}

		public int GetContextLevel()
		{
			return contextLevel;
		}

		public void SetContextLevel(int value)
		{
			contextLevel = value;
		}

		public SegmentNode GetContextRoot()
		{
			return contextRoot;
		}

		public void SetContextRoot(SegmentNode value)
		{
			contextRoot = value;
		}

		public void SetContextLookup(System.Collections.Hashtable value)
		{
			contextLookup = value;
		}

		public SegmentDefinition2 FindContextEntry(string name)
		{
			return (SegmentDefinition2)DictionaryHelper.Get(contextLookup, name);
		}
	}

}
