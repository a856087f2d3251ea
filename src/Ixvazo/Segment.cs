/*
 * Holds one parsed segment definition: its field specs in order, its rule functions and its code
 * strings. The loader reads the code strings by 1-based index to find delimiter entries.
 */
namespace Ixvazo
{
	internal sealed class Segment : AtomBase
	{
		private string name;
		private ObjectList elements;
		private ObjectList functions;
		private ObjectList codes;

		public Segment()
		{
			name = "";
			elements = new ObjectList();
			functions = new ObjectList();
			codes = new ObjectList();
		}

		/// <summary>
		/// Both constructors create empty lists and no setter replaces them, so the getters never
		/// return null and callers add to the returned lists directly.
		/// </summary>
		public Segment(string name)
		{
			this.name = "";
			elements = new ObjectList();
			functions = new ObjectList();
			codes = new ObjectList();
			this.name = name;
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string name)
		{
			this.name = name;
		}

		public ObjectList GetElements()
		{
			return elements;
		}

		public ObjectList GetFunctions()
		{
			return functions;
		}

		public ObjectList GetCodes()
		{
			return this.codes;
		}

		public void AddElement(FieldSpec spec)
		{
			elements.Add(spec);
		}

		public void AddFunction(ElementRule rule)
		{
			functions.Add(rule);
		}

		public void AddCode(string code)
		{
			this.codes.Add(code);
		}
	}
}
