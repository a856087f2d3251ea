/*
 * Holds a name, content ID and content type for a resource embedded in a message, with plain
 * getters and setters. The default constructor sets all three to empty strings, and Clone returns
 * a shallow memberwise copy.
 */
namespace Ixvazo
{
	internal class EmbeddedResource : AtomBase
	{
		protected internal string name;
		protected internal string contentId;
		protected internal string contentType;
		public EmbeddedResource() : this("", "", "")
		{
		}
		public EmbeddedResource(string c, string d, string f)
		{
			name = c;
			contentId = d;
			contentType = f;
		}
		public string GetName()
		{
			return name;
		}
		public string GetContentId()
		{
			return contentId;
		}
		public string GetContentType()
		{
			return contentType;
		}
		public void SetName(string c)
		{
			name = c;
		}
		public void SetContentId(string c)
		{
			contentId = c;
		}
		public void SetContentType(string c)
		{
			contentType = c;
		}
		public override object Clone()
		{
			return MemberwiseClone();
		}
	}
}
