/*
 * Describes one unit to encrypt. It holds a comma-separated XPath list matched together, a content
 * type (0 whole element, 1 content only) and a namespace value used as the EncryptedData Id and
 * EncryptedKey reference. It also holds a detail string that is written as MimeType.
 */
using System;

namespace Ixvazo
{
	internal sealed class EncryptedElementInfo : ICloneable
	{
		private int contentType;
		private TextBuffer xPath = new TextBuffer();
		private TextBuffer namespaceName = new TextBuffer();
		private TextBuffer encryptionDetail = new TextBuffer();
		public EncryptedElementInfo(string namespaceValue, string path, int type)
		{
			this.contentType = type;
			this.xPath.SetText(path);
			this.namespaceName.SetText(namespaceValue);
		}
		public EncryptedElementInfo(string namespaceValue, string path, int type, string detail)
		{
			this.contentType = type;
			this.xPath.SetText(path);
			this.namespaceName.SetText(namespaceValue);
			this.encryptionDetail.SetText(detail);
		}
		/// <summary>
		/// The default describes the whole document: XPath "/", content type 0, and an empty
		/// namespace and detail.
		/// </summary>
		public EncryptedElementInfo()
		{
			this.Reset();
		}
		public void Reset()
		{
			this.contentType = 0;
			this.xPath.SetText("/");
			this.namespaceName.Clear();
			this.encryptionDetail.Clear();
		}
		public int GetContentType()
		{
			return this.contentType;
		}
		public string GetXPath()
		{
			return this.xPath.GetText();
		}
		public void SetContentType(int type)
		{
			this.contentType = type;
		}
		public void SetXPath(string path)
		{
			this.xPath.SetText(path);
		}
		public string GetNamespace()
		{
			return this.namespaceName.GetText();
		}
		public void SetNamespace(string value)
		{
			this.namespaceName.SetText(value);
		}
		public string GetEncryptionDetail()
		{
			return this.encryptionDetail.GetText();
		}
		public void SetEncryptionDetail(string value)
		{
			this.encryptionDetail.SetText(value);
		}
		/// <summary>
		/// Builds a separate instance through the four-argument constructor, copying all four
		/// values as text.
		/// </summary>
		public object Clone()
		{
			return new EncryptedElementInfo(this.namespaceName.GetText(), this.xPath.GetText(), this.contentType, this.encryptionDetail.GetText());
		}
	}
}
