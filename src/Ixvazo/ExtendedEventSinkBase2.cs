/*
 * Gives IMarkerWriter implementers a base class whose callbacks all have empty bodies, so a
 * subclass overrides only the events it needs and ignores the rest. The protected constructor
 * means it is only created through a subclass.
 */
namespace Ixvazo
{
	internal abstract class ExtendedEventSinkBase2:IMarkerWriter
	{
		public virtual void OnNamespaceStart(int code, string name)
		{
		}

		public virtual void OnNamespaceEnd(string name, int code, string text)
		{
		}

		public virtual void OnDocumentStart(string name, string version, string encoding, string schema, string path, string text)
		{
		}

		public virtual void OnDocumentEnd(int code, string text)
		{
		}

		public virtual void OnDepthChanged(int depth)
		{
		}

		public virtual void OnCommentBlock(int code, string text)
		{
		}

		public virtual void OnDeclaration(string name, string value)
		{
		}

		public virtual void OnEntityDeclared(int code, string name, string value)
		{
		}

		public virtual void OnFlagsSet(string name, bool[] flags)
		{
		}

		public virtual void OnTypeDeclared(string name, string value)
		{
		}

		public virtual void OnNodeDeclared(string name, string value, string kind, string path, string text, bool flag)
		{
		}

		public virtual void OnBinaryNode(byte[] data, string name, string kind, string path, bool[] flags)
		{
		}

		public virtual void OnTextBlock(string text)
		{
		}

		public virtual void OnIndexChanged(int index)
		{
		}

		public virtual void OnAttributeDeclared(string name, int code, string value)
		{
		}

		/// <summary>
		/// The base ignores the code, offset, length and buffer, so a null or empty array does no
		/// harm here unless an override uses it.
		/// </summary>
		public virtual void OnRawData(int code, long offset, int length, byte[] data)
		{
		}

		protected ExtendedEventSinkBase2()
		{
		}
	}
}
