/*
 * Declares a disposable session over certificates and keys. It generates and adds certificates,
 * reads from and removes from a store, looks up settings by thumbprint, subject key or issuer and
 * serial, exports PFX bytes, returns chains, key material and algorithms, imports private keys,
 * opens and closes a store, and keeps a native handle. Because it extends IDisposable, a holder
 * must call Dispose, directly or with using, when done.
 */
using System;
using System.Collections;

namespace Ixvazo;

internal interface IMessageSession : IDisposable
{
	/// <summary>
	/// Takes the same parameters as AddCertificate plus a trailing label.
	/// </summary>
	void AddGeneratedCertificate(string subject, int keySize, int validDays, int flags, CertificateManager2 issuer, SessionSettings settings, ObjectList extensions, string serial, int usage, string password, string label);

	void ReadCertificates(CertificateManager store);

	void RemoveCertificate(string id);

	/// <summary>
	/// The three Find methods each return SessionSettings, picked by thumbprint, by id plus subject
	/// key bytes, or by issuer plus serial.
	/// </summary>
	SessionSettings FindByThumbprint(string thumbprint);

	SessionSettings FindBySubjectKey(string id, byte[] subjectKey);

	SessionSettings FindByIssuerSerial(string issuer, string serial);

	/// <summary>
	/// Returns the exported data as a byte array protected by the given password string.
	/// </summary>
	byte[] ExportPfx(string password);

	CertificateManager2[] GetChain(string id);

	/// <summary>
	/// nint is pointer-sized, so the handle's width follows the process, 32 or 64 bits.
	/// </summary>
	nint GetHandle();

	int GetSlotIndex();

	string GetPrivateKeyXml(string id);

	/// <summary>
	/// Lets a caller test for a private key before calling GetPrivateKeyXml or
	/// GetPrivateKeyAlgorithm with the same id.
	/// </summary>
	bool HasPrivateKeyFor(string id);

	string GetKeyContainerName(string id);

	AsymmetricKey GetPrivateKeyAlgorithm(string id);

	string GetPublicKeyPem(string id, byte[] key);

	Certificate GetPublicKeyAlgorithm(string id, byte[] key);

	void ImportPrivateKey(byte[] data, string password, string label, int flags);

	void AddCertificate(string subject, int keySize, int validDays, int flags, CertificateManager2 issuer, SessionSettings settings, ObjectList extensions, string serial, int usage, string password);

	/// <summary>
	/// type is an int selector, and data with its password supply the store contents.
	/// </summary>
	void OpenStore(int type, byte[] data, string password);

	void CloseStore();

	void SetHandle(nint handle);

	/// <summary>
	/// Takes request bytes and returns a string. validDays, flags, usage and serial are passed as
	/// they are.
	/// </summary>
	string CreateSignedCertificate(byte[] request, int validDays, int flags, int usage, string serial);

	/// <summary>
	/// Returns a non-generic Hashtable, so its entries come back as object.
	/// </summary>
	Hashtable CreateAttributeTable();
}
