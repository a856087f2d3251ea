/*
 * Declares a connection object. It reads and writes over buffer, offset and count ranges, exposes
 * session objects and a Hashtable of connection info, and has setters for certificates, the
 * session store, host and server names, protocol flags, resumption, renegotiation, the CRL path
 * and callbacks, plus Close. Only the shape is fixed here, so any order of calls comes from
 * implementers.
 */
using System.Collections;

namespace Ixvazo;

internal interface IConnectionState
{
	bool HasPendingInput();

	/// <summary>
	/// Returns an int computed from the buffer, offset and count range, and offset plus count must
	/// stay within buffer.Length.
	/// </summary>
	int ReadBufferedInput(byte[] buffer, int offset, int count);

	void ReceiveRecordBytes(byte[] buffer, int offset, int count);

	/// <summary>
	/// flags is a plain int, so its allowed values are not limited by the type.
	/// </summary>
	void SendData(byte[] buffer, int offset, int count, int flags);

	/// <summary>
	/// GetSession and GetRawSession both return object, so callers must cast the result to the type
	/// the implementer actually stores.
	/// </summary>
	object GetSession();

	object GetRawSession();

	/// <summary>
	/// Returns a non-generic Hashtable, so keys and values come back as object.
	/// </summary>
	Hashtable GetConnectionInfo();

	void AttachHandler(IStreamCodec handler);

	void SetPeerHostPattern(string pattern);

	void SetServerName(string name);

	void SetRequireClientCertificate(bool required);

	void SetLocalCertificate(CertificateManager2 certificate);

	void SetSession(object session);

	void SetProtocolFlags(int flags);

	void SetSessionStore(CertificateCache store);

	void SetAllowSessionResumption(bool allow);

	void SetKeepReadingCertificates(bool keep);

	void SetCrlPath(string path);

	void SetCallbacks(object callbacks);

	void Close();

	void SetAllowRenegotiation(bool allow);
}
