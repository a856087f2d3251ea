/*
 * Provides a no-op IParseEventSink base, so handlers given to StreamWriterAdapter override only
 * the callbacks they use.
 */
namespace Ixvazo
{
	internal abstract class ParseEventSinkBase:IParseEventSink
	{
		public virtual void OnErrorRaised(int code, string message)
		{
		}

		public virtual void OnBinaryData(byte[] data)
		{
		}

		public virtual void OnElementDeclared(int code, string name, int position, string path, string value, string description, int line)
		{
		}

		protected ParseEventSinkBase()
		{
		}
	}
}
