/*
 * Wraps an SftpSubsystem session behind a flat set of getters and setters, and relays the
 * session's callbacks to a pluggable event sink. The constructor builds the session, passing this
 * wrapper as its IReportWriter, so every WriteReport* call from the session flows back here and on
 * to the sink held in eventSink. Setters catch PgpException from the session and rethrow it as
 * CryptoException wrapping the original, while getters let exceptions pass through unchanged.
 * Dispose releases the session, and every other member dereferences it, so the wrapper must not be
 * used afterwards. The two abstract sink bases give empty default handlers for their interfaces.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// Gives every ISshEventSink callback an empty body, so a subclass overrides only the events it
	/// handles and the rest are silently ignored. The array parameters are passed by reference, so
	/// a handler can write into them and the caller sees the change.
	/// </summary>
	abstract class SshEventSinkBase : ISshEventSink
	{
		public virtual void OnMessage(string id, int code, string text)
		{
		}

		public virtual void OnFlags(string id, int code, bool[] flags)
		{
		}

		/// <summary>
		/// The result array comes from the session through WriteReportDetail, so values an override
		/// stores in it reach the code that raised the event.
		/// </summary>
		public virtual void OnHostInfo(string id, string path, string name, int kind, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, bool isDirectory, int[] result)
		{
		}

		public virtual void OnKeyOffer(string id, string path, string name, bool flag, int[] result)
		{
		}

		public virtual void OnKeyAccept(string id, string path, string name, bool flag, int[] result)
		{
		}

		public virtual void OnAlert(string id, int code, string text)
		{
		}

		public virtual void OnNotice(string id, int code, string text)
		{
		}

		public virtual void OnAlgorithms(string id, string path, string name, string target, int[] result)
		{
		}

		public virtual void OnPacketInfo(string id, string path, string name, int kind, int flags, int mode, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, string[] extensions, bool isDirectory, int[] result)
		{
		}

		public virtual void OnChannelData(string id, string path, string name, long offset, int length, int[] result)
		{
		}

		public virtual void OnChannelClose(string id, string path, string name, bool flag, int[] result)
		{
		}

		public virtual void OnChannelOpen(string id, string path, string name, string target, int flags, bool flag, int[] result)
		{
		}

		public virtual void OnChannelWindow(string id, string path, string name, long offset, bool flag, int[] result)
		{
		}

		public virtual void OnServerInfo(string id, string path, string name, int count, int[] kinds, long[] sizes, string[] owners, string[] groups, int[] permissions, long[] accessTimes, long[] createTimes, long[] modifyTimes, int[] uids, int[] gids, string[] linkTargets, int[] result)
		{
		}

		public virtual void OnAuthPrompt(string id, int code, string name, string text)
		{
		}

		public virtual void OnAuthResult(string id, string path, string name, int control, string[] targets, int[] result)
		{
		}

		public virtual void OnSessionReady(string id, string path, string name, int kind, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, bool isDirectory, int[] result)
		{
		}

		public virtual void OnClosed(string id, string text)
		{
		}

		/// <summary>
		/// accept and partial are arrays, so an override can set their elements and the caller that
		/// supplied them sees the new values.
		/// </summary>
		public virtual void OnConfigure(string id, string user, string service, string method, string data, bool[] accept, bool[] partial, string[] available, string[] prompts, string message)
		{
		}
	}

	/// <summary>
	/// Holds one SftpSubsystem and forwards configuration calls to it, often through casts to
	/// ConnectionServer, SecureTcpClient or ListenerBase. It also implements IReportWriter, so the
	/// session reports its events back into this object.
	/// </summary>
	class SshSessionWrapper : IReportWriter, IDisposable
	{
		/// <summary>
		/// Created in the constructor and set to null by Dispose; every member except Dispose and
		/// SetEventSink dereferences it without a null check.
		/// </summary>
		SftpSubsystem session;
		/// <summary>
		/// May be null; each WriteReport* method checks it and drops the event when no sink is set.
		/// </summary>
		ISshEventSink eventSink;

		/// <summary>
		/// Chains to the full constructor with no sink and no owner, so the wrapper itself becomes
		/// the owner.
		/// </summary>
		public SshSessionWrapper() : this(null)
		{
		}

		public SshSessionWrapper(ISshEventSink sink) : this(sink, null)
		{
		}

		/// <summary>
		/// Stores the sink before creating the session, so a callback raised during setup can
		/// already be forwarded. When owner is null, this wrapper is passed as the second argument
		/// as well.
		/// </summary>
		public SshSessionWrapper(ISshEventSink sink, object owner)
		{
			eventSink = sink;

			try
			{
				// The first argument is this wrapper as IReportWriter; the session calls its
				// WriteReport* methods to raise events.
				session = new SftpSubsystem(this, owner == null ? this : owner);
				// The defaults below are applied in this order right after creation: auth methods
				// "password,publickey", keep-alive level 60, an empty banner, local port 22, an
				// empty root directory, then the compression and encryption lists.
				session.SetAuthMethods("password,publickey");
				session.SetKeepAliveLevel(60);
				session.SetUserAuthBanner("");
				((SecureTcpClient)session).SetLocalPort(22);
				// The local-port default of 22 is set just above through a cast to
				// SecureTcpClient, the same path SetDelay uses later.
				session.SetRootDirectory("");
				session.SetCompressionAlgorithms("none,zlib");
				// Comma-separated lists of SSH algorithm identifiers; SetCompression and
				// SetCiphers replace these defaults later with whatever string the caller passes.
				session.SetEncryptionAlgorithms("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com,chacha20-poly1305@openssh.com");
			}
			catch (PgpException ex) { }
		}

		/// <summary>
		/// The null check together with nulling the field makes a second Dispose call do nothing.
		/// </summary>
		public void Dispose()
		{
			if (session != null)
			{
				session.Dispose();
				session = null;
			}
		}

		/// <summary>
		/// Replaces the sink for all later events; passing null stops forwarding without any error.
		/// </summary>
		public void SetEventSink(ISshEventSink sink)
		{
			eventSink = sink;
		}

		/// <summary>
		/// Casts the session to ListenerBase and returns the value of its Address call unchanged.
		/// </summary>
		public int GetSessionStatus()
		{
			return ((ListenerBase)session).Address();
		}

		/// <summary>
		/// Passes the value to the session's SetBacklog, translating a PgpException into
		/// CryptoException.
		/// </summary>
		public void SetKeepAlive(int value) 
		{
			try
			{ 
				session.SetBacklog(value); 
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Sizes the array from the key count of one OpenRecordFile call and fills it from a second
		/// call, so both calls must give the same key set or CopyTo will not fit. An empty record
		/// yields an empty array.
		/// </summary>
		public object[] GetOptionNames()
		{
			object[] names = new object[((ConnectionServer)session).OpenRecordFile().Keys.Count];
			((ConnectionServer)session).OpenRecordFile().Keys.CopyTo(names, 0);
			return names;
		}

		/// <summary>
		/// Checks the key against the same record that the Get/SetOption* methods index into, so
		/// callers can test a key before using them.
		/// </summary>
		public bool HasOption(string key)
		{
			return ((ConnectionServer)session).OpenRecordFile().ContainsKey(key);
		}

		/// <summary>
		/// Each option accessor from here on looks up the key in the record returned by
		/// OpenRecordFile, casts the entry to SftpChannelSession and calls one member on it. This
		/// one returns that entry's IsConnected result.
		/// </summary>
		public bool GetOptionFlag(object key)
		{
			return ((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).IsConnected();
		}

		/// <summary>
		/// Forwards the flag to the entry's ConnectInternal. Only PgpException is translated; a
		/// failed lookup or cast propagates unchanged.
		/// </summary>
		public void SetOptionFlag(object key, bool value)
		{
			try
			{ 
				((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).ConnectInternal(value); 
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Returns the entry's GetLastError text.
		/// </summary>
		public string GetOptionText(object key)
		{
			return ((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).GetLastError();
		}

		/// <summary>
		/// Returns the entry's GetDelay result.
		/// </summary>
		public string GetOptionDisplay(object key)
		{ 
			return ((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).GetDelay(); 
		}

		/// <summary>
		/// Hands the string to the entry's ApplyConfig.
		/// </summary>
		public void SetOptionString(object key, string value) 
		{
			try
			{ 
				((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).ApplyConfig(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Returns the entry's IsReady result as the byte array.
		/// </summary>
		public byte[] GetOptionBytes(object key) 
		{ 
			return ((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).IsReady();
		}

		/// <summary>
		/// Clones a non-null array before passing it to WriteEscaped, so later edits to the
		/// caller's array do not change what was handed over. Null passes through as null.
		/// </summary>
		public void SetOptionBytes(object key, byte[] value)
		{
			try 
			{ 
				((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).WriteEscaped(value != null ? (byte[]) value.Clone() : null);
			} catch (PgpException ex)
			{ 
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the offset/length range of value, extracted by StringHelper.CopyRange, to
		/// WriteEscaped; for example offset 2 and length 4 select bytes 2 to 5.
		/// </summary>
		public void SetOptionSlice(object key, byte[] value, int offset, int length)
		{
			try 
			{ 
				((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).WriteEscaped(StringHelper.CopyRange(value, offset, length)); 
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Converts the string with StringHelper.ToBytes and writes the bytes through the same
		/// WriteEscaped path as SetOptionBytes.
		/// </summary>
		public void SetOptionEncoded(object key, string value)
		{
			try
			{ 
				((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).WriteEscaped(StringHelper.ToBytes(value));
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// The getters from here to GetOptionLimit each return one member of the keyed entry:
		/// GetDataStream, GetLocalPath, GetRemoteHost, GetRemotePort and GetTimeoutSeconds.
		/// </summary>
		public string GetOptionRaw(object key) 
		{
			return ((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).GetDataStream();
		}

		public int GetOptionInt(object key) 
		{ 
			return ((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).GetLocalPath();
		}

		public string GetOptionEncoded(object key) 
		{ 
			return ((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).GetRemoteHost();
		}

		public int GetOptionSize(object key) 
		{ 
			return ((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).GetRemotePort();
		}

		public int GetOptionLimit(object key) 
		{ 
			return ((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).GetTimeoutSeconds();
		}

		/// <summary>
		/// The only setter that goes through SetTimeoutSeconds; GetOptionLimit reads the same
		/// member back.
		/// </summary>
		public void SetOptionLimit(object key, int value)
		{
			try
			{ 
				((SftpChannelSession)((ConnectionServer)session).OpenRecordFile()[key]).SetTimeoutSeconds(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Returns the session's auth-method list, the same value SetHost writes and the
		/// constructor defaults to "password,publickey".
		/// </summary>
		public string GetHost() 
		{ 
			return session.GetAuthMethods();
		}

		public void SetHost(string value)
		{
			try
			{ 
				session.SetAuthMethods(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Casts to ConnectionServer and returns its IsWindowsPlatform result; SetPortNumber below
		/// writes through a different member, SetKeepAliveLevel.
		/// </summary>
		public int GetPortNumber() 
		{ 
			return ((ConnectionServer)session).IsWindowsPlatform();
		}

		/// <summary>
		/// Writes the keep-alive level that the constructor sets to 60.
		/// </summary>
		public void SetPortNumber(int value)
		{
			try
			{ 
				session.SetKeepAliveLevel(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Reads and writes the session's user-auth banner, which the constructor sets to an empty
		/// string.
		/// </summary>
		public string GetUserName() 
		{ 
			return session.GetUserAuthBanner();
		}

		public void SetUserName(string value)
		{
			try
			{ 
				session.SetUserAuthBanner(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// The item methods work on the list returned by GetAuthOptions, addressed by zero-based
		/// index; each entry is a PathEntry. An index outside the list fails in the list's own
		/// indexer, and that exception is not wrapped.
		/// </summary>
		public void RemoveItemAt(int index)
		{
			session.GetAuthOptions().RemoveAt(index);
		}

		public void ClearItems()
		{
			session.GetAuthOptions().Clear();
		}

		/// <summary>
		/// Appends a PathEntry built with its parameterless constructor; AddItemWithFlag appends
		/// one with a given path and marked flag.
		/// </summary>
		public void AddItem()
		{
			session.GetAuthOptions().Add(new PathEntry());
		}

		public void AddItemWithFlag(string path, bool marked)
		{
			session.GetAuthOptions().Add(new PathEntry(path, marked));
		}

		public int GetItemCount()
		{
			return session.GetAuthOptions().Count;
		}

		/// <summary>
		/// Casts the stored entry to PathEntry, so an entry of any other type in the list fails the
		/// cast.
		/// </summary>
		public bool GetItemFlag(int index)
		{ 
			return ((PathEntry)session.GetAuthOptions()[index]).GetMarked();
		}

		/// <summary>
		/// Only PgpException from SetMarked is translated; an out-of-range index or a failed cast
		/// propagates as it is.
		/// </summary>
		public void SetItemFlag(int index, bool value)
		{
			try
			{ 
				((PathEntry)session.GetAuthOptions()[index]).SetMarked(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public string GetItemText(int index)
		{ 
			return ((PathEntry)session.GetAuthOptions()[index]).GetPath();
		}

		public void SetItemText(int index, string value)
		{
			try
			{ 
				((PathEntry)session.GetAuthOptions()[index]).SetPath(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Returns the session's GetDataStream value, while SetEnabled writes through SetListening,
		/// so the two read and write different members.
		/// </summary>
		public bool IsEnabled() 
		{ 
			return session.GetDataStream();
		}

		public void SetEnabled(bool value) 
		{
			try
			{ 
				session.SetListening(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Read and write the session's local host value.
		/// </summary>
		public string GetKeyPath() 
		{ 
			return session.GetLocalHost();
		}

		public void SetKeyPath(string value)
		{
			try
			{ 
				session.SetLocalHost(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Reads the local port through the session directly but writes it through a
		/// SecureTcpClient cast, the same cast the constructor uses to set the default of 22.
		/// </summary>
		public int GetDelay() 
		{ 
			return session.GetLocalPort();
		}

		public void SetDelay(int value)
		{
			try
			{ 
				((SecureTcpClient)session).SetLocalPort(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Reads GetLocalPath, while SetBanner writes SetRootDirectory, whose default the
		/// constructor sets to an empty string.
		/// </summary>
		public string GetBanner() 
		{ 
			return session.GetLocalPath();
		}

		public void SetBanner(string value)
		{
			try
			{ 
				session.SetRootDirectory(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Each key-data setter below replaces the session's server certificate with a new
		/// CertificateManager2. This one passes null instead of an object.
		/// </summary>
		public void ClearKeyData()
		{
			try
			{ 
				session.SetServerCertificate2(null);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Installs a CertificateManager2 built with its parameterless constructor, unlike
		/// ClearKeyData, which passes null.
		/// </summary>
		public void SetEmptyKeyData()
		{
			try
			{ 
				session.SetServerCertificate2(new CertificateManager2());
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public void SetKeyDataFromText(string value)
		{
			try
			{ 
				session.SetServerCertificate2(new CertificateManager2(value));
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Clones the byte array before building the manager, so the caller may reuse its buffer
		/// afterwards. Null passes through as null.
		/// </summary>
		public void SetKeyDataFromBytes(byte[] value)
		{
			try
			{ 
				session.SetServerCertificate2(new CertificateManager2(value != null ? (byte[]) value.Clone() : null));
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// storeType takes the numbers listed in GetStoreTypeName, for example 2 for "PFXFILE".
		/// </summary>
		public void SetKeyDataFromParts(int storeType, string store, string password, string subject)
		{
			try
			{ 
				session.SetServerCertificate2(new CertificateManager2(storeType, store, password, subject)); 
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public void SetKeyDataFromFields(int storeType, string store, string password, string subject, string extra)
		{
			try
			{ 
				session.SetServerCertificate2(new CertificateManager2(storeType, store, password, subject, extra)); 
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Only the encoded array is cloned here; the other arguments are passed on as given.
		/// </summary>
		public void SetKeyDataFromBlob(int storeType, string store, string password, byte[] encoded)
		{
			try
			{ 
				session.SetServerCertificate2(new CertificateManager2(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// In this overload and the next, store is a byte array that is cloned when non-null before
		/// being handed to the manager.
		/// </summary>
		public void SetKeyDataFromBlobHead(int storeType, byte[] store, string password, string subject)
		{
			try 
			{ 
				session.SetServerCertificate2(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public void SetKeyDataFromBlobFields(int storeType, byte[] store, string password, string subject, string extra)
		{
			try 
			{ 
				session.SetServerCertificate2(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject, extra));
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Both arrays are cloned independently, and either may be null.
		/// </summary>
		public void SetKeyDataFromBlobPair(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{ 
				session.SetServerCertificate2(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Every member from here to GetKeyDigest calls GetHostCertificate again and uses one
		/// member of the returned certificate. None of them checks it for null, so a null
		/// certificate raises NullReferenceException, which is not wrapped.
		/// </summary>
		public string GetPublicKeyText() 
		{ 
			return session.GetHostCertificate().GetNotAfter();
		}

		public byte[] GetPublicKeyBytes() 
		{ 
			return session.GetHostCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Clones a non-null array before passing it to SetKeyData; SetPublicKeySlice and
		/// SetPublicKeyText feed the same member through CopyRange and ToBytes.
		/// </summary>
		public void SetPublicKeyBytes(byte[] value)
		{
			try 
			{ 
				session.GetHostCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
			} catch (PgpException ex)
			{ 
				throw new CryptoException(ex);
			}
		}

		public void SetPublicKeySlice(byte[] value, int offset, int length)
		{
			try 
			{ 
				session.GetHostCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length)); 
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public void SetPublicKeyText(string value)
		{
			try
			{ 
				session.GetHostCertificate().SetKeyData(StringHelper.ToBytes(value));
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public string GetKeyComment() 
		{ 
			return session.GetHostCertificate().GetNotBefore();
		}

		public string GetKeyAlgorithm() 
		{ 
			return session.GetHostCertificate().GetExtKeyUsage();
		}

		public void SetKeyPassword(string value)
		{
			try
			{ 
				session.GetHostCertificate().SetExtKeyUsage(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public string GetKeyPassword() 
		{ 
			return session.GetHostCertificate().GetMd5Fingerprint();
		}

		public string GetKeyName() 
		{ 
			return session.GetHostCertificate().GetCommonName();
		}

		public string GetKeyIdentifier() 
		{ 
			return session.GetHostCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns the certificate's HasPrivateKey result.
		/// </summary>
		public bool IsKeyLocked() 
		{ 
			return session.GetHostCertificate().HasPrivateKey();
		}

		public string GetKeyFormat() 
		{ 
			return session.GetHostCertificate().GetPrivateKeyInfo();
		}

		public string GetKeyAlias() 
		{ 
			return session.GetHostCertificate().GetPrivateKeyExportXml();
		}

		public string GetKeyLocation() 
		{ 
			return session.GetHostCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Forwards to SetStorePasswordIfOpen, a different member from the SetStorePassword that
		/// SetKeyUsage calls.
		/// </summary>
		public void SetKeySource(string value)
		{
			try
			{ 
				session.GetHostCertificate().SetStorePasswordIfOpen(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public int GetKeySize() 
		{ 
			return session.GetHostCertificate().GetVersion();
		}

		public string GetKeyCurve() 
		{ 
			return session.GetHostCertificate().GetSerialNumber();
		}

		public string GetKeyHash() 
		{ 
			return session.GetHostCertificate().GetSignature();
		}

		public byte[] GetKeyBytes() 
		{ 
			return session.GetHostCertificate().GetCertData();
		}

		/// <summary>
		/// Writes the certificate data through SetCertData; the slice and text variants below
		/// differ only in how they build the byte array.
		/// </summary>
		public void SetKeyBytes(byte[] value)
		{
			try
			{ 
				session.GetHostCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public void SetKeySlice(byte[] value, int offset, int length)
		{
			try 
			{ 
				session.GetHostCertificate().SetCertData(StringHelper.CopyRange(value, offset, length)); 
			} catch (PgpException ex)
			{ 
				throw new CryptoException(ex);
			}
		}

		public void SetKeyText(string value)
		{
			try
			{ 
				session.GetHostCertificate().SetCertData(StringHelper.ToBytes(value));
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Reads the store password, and SetKeyUsage writes it.
		/// </summary>
		public string GetKeyType() 
		{ 
			return session.GetHostCertificate().GetStorePassword();
		}

		public void SetKeyUsage(string value)
		{
			try
			{ 
				session.GetHostCertificate().SetStorePassword(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the raw store-type number that GetStoreTypeName turns into a name.
		/// </summary>
		public int GetKeyFlags() 
		{ 
			return session.GetHostCertificate().GetStoreType();
		}

		/// <summary>
		/// Maps the number from GetKeyFlags to its name: 0 to 22 in sequence, plus 99 for "AUTO".
		/// Any other number, say 23, throws PgpException, which the catch turns into
		/// CryptoException. This table must stay the exact inverse of the one in
		/// SetStoreTypeByName.
		/// </summary>
		public string GetStoreTypeName()
		{
			try 
			{
				int storeType = GetKeyFlags(); 
				switch (storeType) 
				{
					case 0:
						return "USER";
					case 1:
						return "MACHINE";
					case 2:
						return "PFXFILE";
					case 3:
						return "PFXBLOB";
					case 4:
						return "JKSFILE";
					case 5:
						return "JKSBLOB";
					case 6:
						return "PEMKEY_FILE";
					case 7:
						return "PEMKEY_BLOB";
					case 8:
						return "PUBLIC_KEY_FILE";
					case 9:
						return "PUBLIC_KEY_BLOB";
					case 10:
						return "SSHPUBLIC_KEY_BLOB";
					case 11:
						return "P7BFILE";
					case 12:
						return "P7BBLOB";
					case 13:
						return "SSHPUBLIC_KEY_FILE";
					case 14:
						return "PPKFILE";
					case 15:
						return "PPKBLOB";
					case 16:
						return "XMLFILE";
					case 17:
						return "XMLBLOB";
					case 18:
						return "JWKFILE";
					case 19:
						return "JWKBLOB";
					case 20:
						return "SECURITY_KEY";
					case 21:
						return "BCFKSFILE";
					case 22:
						return "BCFKSBLOB";
					// 99 stands apart from the run 0 to 22, so numbers 23 to 98 fall to the
					// default case.
					case 99:
						return "AUTO";
					default:
						// Raised inside the try, so callers receive it as CryptoException.
						throw new PgpException("The Enum value '" + storeType.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{ 
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Takes the number unchecked; only SetStoreTypeByName limits input to the known names.
		/// </summary>
		public void SetStoreType(int value)
		{
			try
			{ 
				session.GetHostCertificate().SetStoreType(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Parses a name into a store-type number and sets it through SetStoreType. For example,
		/// "pfxblob" is upper-cased to "PFXBLOB" and sets 3.
		/// </summary>
		public void SetStoreTypeByName(string value)
		{
			try
			{ 
				// A null name is turned into PgpException before ToUpper is reached, so the caller
				// gets CryptoException rather than NullReferenceException.
				if (value == null) 
				{ 
					throw new PgpException("The Enum string value can't be null.");
				} 
				// ToUpper uses the current culture, so names match without regard to case in the
				// usual cultures; an unknown name reaches the default case.
				switch (value.ToUpper()) 
				{
					case "USER":
						SetStoreType(0);
						break;
					case "MACHINE":
						SetStoreType(1);
						break;
					case "PFXFILE":
						SetStoreType(2);
						break;
					case "PFXBLOB":
						SetStoreType(3);
						break;
					case "JKSFILE":
						SetStoreType(4);
						break;
					case "JKSBLOB":
						SetStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetStoreType(10);
						break;
					case "P7BFILE":
						SetStoreType(11);
						break;
					case "P7BBLOB":
						SetStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetStoreType(13);
						break;
					case "PPKFILE":
						SetStoreType(14);
						break;
					case "PPKBLOB":
						SetStoreType(15);
						break;
					case "XMLFILE":
						SetStoreType(16);
						break;
					case "XMLBLOB":
						SetStoreType(17);
						break;
					case "JWKFILE":
						SetStoreType(18);
						break;
					case "JWKBLOB":
						SetStoreType(19);
						break;
					case "SECURITY_KEY":
						SetStoreType(20);
						break;
					case "BCFKSFILE":
						SetStoreType(21);
						break;
					case "BCFKSBLOB":
						SetStoreType(22);
						break;
					case "AUTO":
						SetStoreType(99);
						break;
					default:
						// SetStoreType already rethrows its own PgpException as CryptoException,
						// so this outer catch wraps only the null and unknown-name cases thrown
						// here.
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				} 
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Reads the subject name text, while SetKeyContainer writes through SetKeyAlias, a
		/// different member.
		/// </summary>
		public string GetKeyContainer()
		{ 
			return session.GetHostCertificate().GetSubjectNameText();
		}

		public void SetKeyContainer(string value)
		{
			try
			{ 
				session.GetHostCertificate().SetKeyAlias(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public string GetKeyLabel() 
		{ 
			return session.GetHostCertificate().GetSubjectAltNames();
		}

		public string GetKeyEncoding()
		{ 
			return session.GetHostCertificate().GetSubjectKeyHash();
		}

		public string GetKeyNote() 
		{ 
			return session.GetHostCertificate().GetSubjectText();
		}

		public string GetKeyVersion() 
		{ 
			return session.GetHostCertificate().GetIssuerHash();
		}

		/// <summary>
		/// Read and write the certificate's key-usage name; GetKeyLength and SetKeyLength below do
		/// the same for the numeric key-usage flags.
		/// </summary>
		public string GetKeyOwner() 
		{ 
			return session.GetHostCertificate().GetKeyUsageName();
		}

		public void SetKeyOwner(string value)
		{
			try
			{ 
				session.GetHostCertificate().SetKeyUsageName(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex);
			}
		}

		public int GetKeyLength() 
		{ 
			return session.GetHostCertificate().GetKeyUsageFlags();
		}

		public void SetKeyLength(int value)
		{
			try
			{ 
				session.GetHostCertificate().SetKeyUsageFlags(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		public string GetKeyDigest() 
		{ 
			return session.GetHostCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Returns the session's GetAllowedClients value. The algorithm lists set by SetCompression
		/// and SetCiphers are not read back anywhere in this class.
		/// </summary>
		public string GetCiphers() 
		{ 
			return session.GetAllowedClients();
		}

		public void SetCompression(string value)
		{
			try
			{ 
				session.SetCompressionAlgorithms(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the session's GetSynchronizeEvents value.
		/// </summary>
		public string GetKeyExchange() 
		{ 
			return session.GetSynchronizeEvents();
		}

		public void SetCiphers(string value)
		{
			try
			{ 
				session.SetEncryptionAlgorithms(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Passes the string to the session's ApplyConfig and returns its result string to the
		/// caller.
		/// </summary>
		public string ComputeKeyExchange(string value)
		{
			try
			{ 
				return session.ApplyConfig(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Passes the value to the session's SetSyncLock.
		/// </summary>
		public void SetKeyMaterial(string value)
		{
			try 
			{ 
				session.SetSyncLock(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Calls the session's PauseBriefly, translating a PgpException into CryptoException.
		/// </summary>
		public void Rtorlelix()
		{
			try 
			{  
				session.PauseBriefly(); 
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Passes the value to the session's FlushConnection.
		/// </summary>
		public void SetHostKeyAlgorithms(string value)
		{
			try
			{ 
				session.FlushConnection(value);
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls the session's Reset.
		/// </summary>
		public void ConnectNow()
		{
			try 
			{ 
				session.Reset(); 
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Forwards the connection id and the paths array unchanged to SetConnectionPaths.
		/// </summary>
		public void SendCommand(string connectionId, string[] paths)
		{
			try 
			{ 
				session.SetConnectionPaths(connectionId, paths); 
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Casts the session to ConnectionServer and calls GetSyncLock, discarding its result.
		/// </summary>
		public void CloseSession()
		{
			try
			{ 
				((ConnectionServer)session).GetSyncLock();
			} catch (PgpException ex) 
			{ 
				throw new CryptoException(ex); 
			}
		}

		/// <summary>
		/// Each WriteReport* method below is the IReportWriter callback the session invokes, and
		/// each forwards its arguments unchanged to one sink method. Here the pairing is
		/// WriteReportText to OnMessage. They are virtual, so a subclass can intercept events
		/// before or instead of the sink.
		/// </summary>
		public virtual void WriteReportText(string id, int code, string text)
		{ 
			// The check is repeated in every forwarder, so events raised while no sink is set are
			// dropped, not queued.
			if (eventSink != null)
			{ 
				eventSink.OnMessage(id, code, text);
			}
		}

		public virtual void WriteReportFlags(string id, int code, bool[] flags)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnFlags(id, code, flags);
			}
		}

		/// <summary>
		/// Forwards to OnHostInfo, and the same result array reaches the sink, so a handler's
		/// writes are visible to the session.
		/// </summary>
		public virtual void WriteReportDetail(string id, string path, string name, int kind, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, bool isDirectory, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnHostInfo(id, path, name, kind, size, owner, group, permissions, accessTime, createTime, modifyTime, uid, gid, linkTarget, isDirectory, result);
			}
		}

		public virtual void WriteReportSummary(string id, string path, string name, bool flag, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnKeyOffer(id, path, name, flag, result);
			}
		}

		public virtual void WriteReportNote(string id, string path, string name, bool flag, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnKeyAccept(id, path, name, flag, result);
			}
		}

		public virtual void WriteReportValue(string id, int code, string text)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnAlert(id, code, text);
			}
		}

		public virtual void WriteReportLabel(string id, int code, string text)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnNotice(id, code, text);
			}
		}

		public virtual void WriteReportSection(string id, string path, string name, string target, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnAlgorithms(id, path, name, target, result);
			}
		}

		/// <summary>
		/// Forwards all nineteen arguments to OnPacketInfo in the same order, so the two signatures
		/// must be changed together.
		/// </summary>
		public virtual void WriteReportFull(string id, string path, string name, int kind, int flags, int mode, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, string[] extensions, bool isDirectory, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnPacketInfo(id, path, name, kind, flags, mode, size, owner, group, permissions, accessTime, createTime, modifyTime, uid, gid, linkTarget, extensions, isDirectory, result);
			}
		}

		public virtual void WriteReportCount(string id, string path, string name, long offset, int length, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnChannelData(id, path, name, offset, length, result);
			}
		}

		public virtual void WriteReportStatus(string id, string path, string name, bool flag, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnChannelClose(id, path, name, flag, result);
			}
		}

		public virtual void WriteReportOption(string id, string path, string name, string target, int flags, bool flag, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnChannelOpen(id, path, name, target, flags, flag, result);
			}
		}

		public virtual void WriteReportFlag(string id, string path, string name, long offset, bool flag, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnChannelWindow(id, path, name, offset, flag, result);
			}
		}

		/// <summary>
		/// The per-item arrays travel alongside count untouched; no length check against count is
		/// made here.
		/// </summary>
		public virtual void WriteReportMatrix(string id, string path, string name, int count, int[] kinds, long[] sizes, string[] owners, string[] groups, int[] permissions, long[] accessTimes, long[] createTimes, long[] modifyTimes, int[] uids, int[] gids, string[] linkTargets, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnServerInfo(id, path, name, count, kinds, sizes, owners, groups, permissions, accessTimes, createTimes, modifyTimes, uids, gids, linkTargets, result);
			}
		}

		public virtual void WriteReportEntry(string id, int code, string name, string text)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnAuthPrompt(id, code, name, text);
			}
		}

		public virtual void WriteReportTable(string id, string path, string name, int control, string[] targets, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnAuthResult(id, path, name, control, targets, result);
			}
		}

		/// <summary>
		/// Forwards to OnSessionReady with the same parameter list as WriteReportDetail, so the two
		/// events differ only in which sink method receives them.
		/// </summary>
		public virtual void WriteReportRow(string id, string path, string name, int kind, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, bool isDirectory, int[] result)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnSessionReady(id, path, name, kind, size, owner, group, permissions, accessTime, createTime, modifyTime, uid, gid, linkTarget, isDirectory, result);
			}
		}

		public virtual void WriteReportPair(string id, string text)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnClosed(id, text); 
			}
		}

		/// <summary>
		/// Forwards to OnConfigure; the accept and partial arrays are shared with the sink, so
		/// values a handler sets are seen by the session.
		/// </summary>
		public virtual void WriteReportGroup(string id, string user, string service, string method, string data, bool[] accept, bool[] partial, string[] available, string[] prompts, string message)
		{ 
			if (eventSink != null)
			{ 
				eventSink.OnConfigure(id, user, service, method, data, accept, partial, available, prompts, message);
			}
		}
	}

	/// <summary>
	/// Gives every IMailEventSink callback an empty body, so a subclass overrides only what it
	/// needs. Nothing in this class connects it to SshSessionWrapper.
	/// </summary>
	abstract class SshServerEventSinkBase : IMailEventSink
	{
		public virtual void OnServerMessage(string id, int code, string text)
		{
		}

		public virtual void OnServerStatus(int code)
		{
		}

		public virtual void OnServerPrompt(int code, string text)
		{
		}

		public virtual void OnServerNotice(int code, string text)
		{
		}

		/// <summary>
		/// The accept array is passed by reference, so an override can set its elements for the
		/// caller to read.
		/// </summary>
		public virtual void OnServerKey(byte[] key, string algorithm, string fingerprint, string text, bool[] accept)
		{
		}

		public virtual void OnServerBanner(string text)
		{
		}

		public virtual void OnServerClose(int code)
		{
		}

		public virtual void OnServerWindow(int channel, long size, int packetSize)
		{
		}
	}
}
