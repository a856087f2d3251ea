using System;

namespace Ixvazo
{

	using ICloneable = System.ICloneable;

	/// <summary>
	/// A new or reset definition has max depth -1 and empty text buffers.
	/// </summary>
	internal sealed class ElementDefinition2 : ICloneable
	{
		private int maxDepth;
		private TextBuffer elementName = new TextBuffer();
		private TextBuffer elementRef = new TextBuffer();
		private TextBuffer elementInfo = new TextBuffer();
		private TextBuffer elementType = new TextBuffer();
		private TextBuffer elementNodeName = new TextBuffer();

		public ElementDefinition2()
		{
			maxDepth = -1;
		}

		/// <summary>
		/// The info buffer is not taken by this constructor and stays empty.
		/// </summary>
		public ElementDefinition2(string name, string reference, int depth, string type, string nodeName)
		{
			elementName.m(name);
			elementRef.m(reference);
			maxDepth = depth;
			elementType.m(type);
			elementNodeName.m(nodeName);
		}

		public void ResetDefinition()
		{
			elementName.B();
			elementRef.B();
			elementInfo.B();
			maxDepth = -1;
			elementType.B();
			elementNodeName.B();
		}


		public string GetElementName()
		{
			return elementName.H();
		}

		public string GetElementRef()
		{
			return elementRef.H();
		}

		public string GetElementInfo()
		{
			return elementInfo.H();
		}

		public int GetMaxDepth()
		{
			return maxDepth;
		}

		public string GetElementType()
		{
			return elementType.H();
		}

		public string GetElementNodeName()
		{
			return elementNodeName.H();
		}

		public void SetElementName(string value)
		{
			elementName.m(value);
		}

		public void SetElementRef(string value)
		{
			elementRef.m(value);
		}

		public void SetElementInfo(string value)
		{
			elementInfo.m(value);
		}

		public void SetMaxDepth(int value)
		{
			maxDepth = value;
		}

		public void SetElementType(string value)
		{
			elementType.m(value);
		}

		public void SetElementNodeName(string value)
		{
			elementNodeName.m(value);
		}

		/// <summary>
		/// Memberwise copy: the clone gets its own text buffers holding the same text.
		/// </summary>
		public object Clone()
		{
			ElementDefinition2 copy = (ElementDefinition2)this.MemberwiseClone();
			copy.elementName = new TextBuffer(elementName.H());
			copy.elementRef = new TextBuffer(elementRef.H());
			copy.elementInfo = new TextBuffer(elementInfo.H());
			copy.elementType = new TextBuffer(elementType.H());
			copy.elementNodeName = new TextBuffer(elementNodeName.H());
			return copy;
		}
	}

}
