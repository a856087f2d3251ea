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
			elementName.SetContent(name);
			elementRef.SetContent(reference);
			maxDepth = depth;
			elementType.SetContent(type);
			elementNodeName.SetContent(nodeName);
		}

		public void ResetDefinition()
		{
			elementName.ClearContent();
			elementRef.ClearContent();
			elementInfo.ClearContent();
			maxDepth = -1;
			elementType.ClearContent();
			elementNodeName.ClearContent();
		}


		public string GetElementName()
		{
			return elementName.ToText();
		}

		public string GetElementRef()
		{
			return elementRef.ToText();
		}

		public string GetElementInfo()
		{
			return elementInfo.ToText();
		}

		public int GetMaxDepth()
		{
			return maxDepth;
		}

		public string GetElementType()
		{
			return elementType.ToText();
		}

		public string GetElementNodeName()
		{
			return elementNodeName.ToText();
		}

		public void SetElementName(string value)
		{
			elementName.SetContent(value);
		}

		public void SetElementRef(string value)
		{
			elementRef.SetContent(value);
		}

		public void SetElementInfo(string value)
		{
			elementInfo.SetContent(value);
		}

		public void SetMaxDepth(int value)
		{
			maxDepth = value;
		}

		public void SetElementType(string value)
		{
			elementType.SetContent(value);
		}

		public void SetElementNodeName(string value)
		{
			elementNodeName.SetContent(value);
		}

		/// <summary>
		/// Memberwise copy: the clone gets its own text buffers holding the same text.
		/// </summary>
		public object Clone()
		{
			ElementDefinition2 copy = (ElementDefinition2)this.MemberwiseClone();
			copy.elementName = new TextBuffer(elementName.ToText());
			copy.elementRef = new TextBuffer(elementRef.ToText());
			copy.elementInfo = new TextBuffer(elementInfo.ToText());
			copy.elementType = new TextBuffer(elementType.ToText());
			copy.elementNodeName = new TextBuffer(elementNodeName.ToText());
			return copy;
		}
	}

}
