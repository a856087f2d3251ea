namespace Ixvazo
{
	/// <summary>
	/// Events StreamWriterAdapter passes on from its writer: errors, written bytes and element
	/// validation details.
	/// </summary>
	internal interface IParseEventSink
	{
		void OnErrorRaised(int code, string message);

		void OnBinaryData(byte[] data);

		void OnElementDeclared(int code, string name, int position, string path, string value, string description, int line);
	}
}
