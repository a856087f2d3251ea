/*
 * Mutable record of five text fields and an integer depth, each text kept in its own reusable
 * buffer. The depth is -1 when unset: after the default constructor and again after
 * ResetDefinition. TransferSession2 keeps one of these as a cache and resets it in place rather
 * than replacing it.
 */
using System;

namespace Ixvazo
{

	using ICloneable = System.ICloneable;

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
		/// Sets every field except the info text, which stays as its new buffer left it.
		/// </summary>
		public ElementDefinition2(string name, string reference, int depth, string type, string nodeName)
		{
			elementName.SetText(name);
			elementRef.SetText(reference);
			maxDepth = depth;
			elementType.SetText(type);
			elementNodeName.SetText(nodeName);
		}

		/// <summary>
		/// Clears the buffers in place instead of replacing them, so any holder of this object sees
		/// the emptied values.
		/// </summary>
		public void ResetDefinition()
		{
			elementName.Clear();
			elementRef.Clear();
			elementInfo.Clear();
			maxDepth = -1;
			elementType.Clear();
			elementNodeName.Clear();
		}


		public string GetElementName()
		{
			return elementName.GetText();
		}

		public string GetElementRef()
		{
			return elementRef.GetText();
		}

		public string GetElementInfo()
		{
			return elementInfo.GetText();
		}

		/// <summary>
		/// Returns -1 until a depth is given, either by SetMaxDepth or by the five-argument
		/// constructor.
		/// </summary>
		public int GetMaxDepth()
		{
			return maxDepth;
		}

		public string GetElementType()
		{
			return elementType.GetText();
		}

		public string GetElementNodeName()
		{
			return elementNodeName.GetText();
		}

		public void SetElementName(string value)
		{
			elementName.SetText(value);
		}

		public void SetElementRef(string value)
		{
			elementRef.SetText(value);
		}

		public void SetElementInfo(string value)
		{
			elementInfo.SetText(value);
		}

		public void SetMaxDepth(int value)
		{
			maxDepth = value;
		}

		public void SetElementType(string value)
		{
			elementType.SetText(value);
		}

		public void SetElementNodeName(string value)
		{
			elementNodeName.SetText(value);
		}

		/// <summary>
		/// Memberwise copy: the clone gets its own text buffers holding the same text.
		/// </summary>
		public object Clone()
		{
			ElementDefinition2 copy = (ElementDefinition2)this.MemberwiseClone();
			copy.elementName = new TextBuffer(elementName.GetText());
			copy.elementRef = new TextBuffer(elementRef.GetText());
			copy.elementInfo = new TextBuffer(elementInfo.GetText());
			copy.elementType = new TextBuffer(elementType.GetText());
			copy.elementNodeName = new TextBuffer(elementNodeName.GetText());
			return copy;
		}
	}

}
