namespace Ixvazo;

/// <summary>
/// Extends IBaseWriter2 with credential, certificate, transfer progress, file info, authentication,
/// challenge and coded message callbacks. Each returns void, so an implementer cannot hand a
/// credential or decision back through these calls.
/// </summary>
internal interface IResponseHandler : IBaseWriter2
{
	void OnCredentialsRequested(string realm, string user, string password, bool save, string text);

	void OnCertificateRequested(string subject, string issuer, string serial, string thumbprint, string encoded);

	void OnTransferProgress(string name, string source, string target, string status, int percent);

	/// <summary>
	/// size and mode are ints, owner, group and the two times are strings, and kind is an int
	/// before path.
	/// </summary>
	void OnFileInfo(string name, int size, int mode, string owner, string group, string created, string modified, int kind, string path);

	void OnAuthenticationRequested(string user, string method, string realm, string text);

	void OnChallenge(string name, string value);

	void OnMessage(int code, string text);
}
