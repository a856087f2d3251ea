namespace Ixvazo;

/// <summary>
/// Extends IDataWriter and IBaseWriter2 with session, data-range, authentication, certificate and
/// message callbacks. OnSessionStarted carries twelve values, among them file-like size, times,
/// owner, group, directory and link flags, and an int mode. ReportBits matches the method of the
/// same name in IChannelWriter, IStreamSender and IBufferSink2.
/// </summary>
internal interface IChannelReader : IDataWriter, IBaseWriter2
{
	void OnSessionStarted(string host, string user, int port, string path, long size, string created, string modified, string owner, string group, bool isDirectory, bool isLink, int mode);

	void ReportBits(int code, int count, bool[] flags);

	void OnDataReceived(string name, int offset, int length);

	void OnAuthenticated(string user, string method, string message, bool accepted, int code);

	void OnCertificateReceived(string subject, string issuer, string serial, string thumbprint, string encoded);

	void OnMessage(string text);
}
