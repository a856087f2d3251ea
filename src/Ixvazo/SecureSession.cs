/*
 * Wraps a single SecureTcpClient, created and given starting values in the constructor, behind a
 * flat set of get, set and action methods. It also passes callbacks on to an optional IResetWriter
 * event sink. Most methods make one call on the client. Methods that can fail catch PgpException
 * and rethrow it wrapped in CryptoException; plain getters have no try block and let exceptions
 * through unchanged. Three certificate objects on the client (trusted, server and remote) are each
 * reached through a parallel group of KeyStore, SecondKeyStore and ThirdKeyStore accessors.
 * Integer options with fixed value sets also have Name variants that translate between numbers and
 * upper-case names in both directions.
 */
using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Holds one SecureTcpClient and one optional event sink. The constructor passes this instance
	/// to the client as its first argument, and the virtual Notify and Forward methods at the end
	/// hand their arguments to the sink.
	/// </summary>
	class SecureSession: IFolderWriter, IBaseWriter2, IDisposable
	{
		/// <summary>
		/// These four values are the connection modes read by GetStatus and written by SetStatus.
		/// GetStatusName and SetStatusName use the same numbers, from 0 for AUTOMATIC to 3 for
		/// NONE, and the constructor starts the client at 3.
		/// </summary>
		public const int AutomaticMode = 0;
		public const int ImplicitMode = 1;
		public const int ExplicitMode = 2;
		public const int NoneMode = 3;
		/// <summary>
		/// Created in the constructor and set to null by Dispose. Every method except the
		/// constructors, Dispose, SetEventListener and the Notify and Forward methods reads this
		/// field directly to reach the client.
		/// </summary>
		SecureTcpClient client;
		// Event Sink
		IResetWriter eventSink;

		/// <summary>
		/// Construct an Activator control without event sink.
		/// </summary>
		public SecureSession() : this(null, null) { }

		/// <summary>
		/// Construct an Activator control with specified event sink.
		/// </summary>
		/// <param name="handler">An event sink for Activator control</param>
		public SecureSession(IResetWriter handler) : this(handler, null) { }

		/// <summary>
		/// Construct an Activator control with specified event sink.
		/// </summary>
		/// <param name="handler">An event sink, or null</param>
		/// <param name="refObject">An object to be referred, or null</param>
		public SecureSession(IResetWriter handler, object refObject)
		{
			// The two shorter constructors chain here with null for the arguments they lack. A
			// session built with no arguments therefore has no sink until SetEventListener is
			// called.
			eventSink = handler;
			try
			{
				// When refObject is null the session passes itself as the second argument as well,
				// so the client always gets a non-null reference object. If this constructor
				// throws PgpException, the catch below leaves client null.
				client = new SecureTcpClient(this, refObject == null ? this: refObject);
				// The following calls give the client fixed starting values: empty raw data,
				// keep-alive off, linger on, local port 0, empty remote host, remote port 0,
				// connection mode 3 (NoneMode) and a 60 second timeout. A PgpException from any
				// one of them is swallowed, and the calls after it are skipped.
				client.SetRawSocketData(new byte[0]);
				client.SetTcpKeepAlive(false);
				client.SetLinger(true);
				client.SetLocalPort(0);
				client.SetRemoteHost("");
				client.SetRemotePort(0);
				client.SetConnectionMode(3);
				client.SetTimeoutSeconds(60);
			}
			catch (PgpException)
			{}
		}
		/// <summary>
		/// Dispose resources
		/// </summary>
		public void Dispose()
		{
			// The null check, together with the reset to null, makes a second Dispose call do
			// nothing instead of disposing the client twice.
			if (client != null)
			{
				client.Dispose();
				client = null;
			}
		}
		/// <summary>Change event sink</summary>
		public void SetEventListener(IResetWriter sink)
		{
			// Replaces the sink used by the Notify and Forward methods. Passing null turns
			// forwarding off, because each of those methods checks for null before calling the
			// sink.
			eventSink = sink;
		}
		/// <summary>
		/// Reports the client's send-enabled flag, the same flag that SetBlocking writes. It is not
		/// the value of client.IsConnected(), which HasAvailable returns.
		/// </summary>
		public bool IsConnected()
		{
			return client.GetSendEnabled();
		}
		/// <summary>
		/// Writes the send-enabled flag that IsConnected reads back. A PgpException from the client
		/// comes out as CryptoException, the same wrapping used by each setter and action below.
		/// </summary>
		public void SetBlocking(bool value)
		{
			try
			{
				client.SetSendEnabled(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the client's pending count. There is no try block, so an exception from the
		/// client reaches the caller unwrapped.
		/// </summary>
		public int GetBufferSize()
		{
			return client.GetPendingCount();
		}
		/// <summary>
		/// Returns client.IsConnected(), which is a different call from the send-enabled flag that
		/// this class's IsConnected reads.
		/// </summary>
		public bool HasAvailable()
		{
			return client.IsConnected();
		}
		/// <summary>
		/// Passes the flag to client.ConnectInternal. This class has no getter that reads a
		/// matching value back.
		/// </summary>
		public void SetAsync(bool value)
		{
			try
			{
				client.ConnectInternal(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the int produced by client.StartTimeoutClock(). As a plain getter it does no
		/// exception wrapping.
		/// </summary>
		public int GetAvailable()
		{
			return client.StartTimeoutClock();
		}
		/// <summary>
		/// Sends through SendBytesChecked. ProcessBytes, further down, calls the client's SendBytes
		/// instead.
		/// </summary>
		public void SendBytes(byte[] data)
		{
			try
			{
				client.SendBytesChecked(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The range is cut out by StringHelper.CopyRange(data, offset, count) before it is sent.
		/// This method makes no check of its own on offset or count.
		/// </summary>
		public void SendSegment(byte[] data, int offset, int count)
		{
			try
			{
				client.SendBytesChecked(StringHelper.CopyRange(data, offset, count));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The text is converted with TextEncoder.GetBytes using the client's encoding name as it
		/// stands at call time. Changing that setting changes the bytes sent for the same string.
		/// </summary>
		public void SendText(string text)
		{
			try
			{
				client.SendBytesChecked(TextEncoder.GetBytes(text, client.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the client's raw socket data. The constructor set it to an empty array, and the
		/// SetInput methods below replace it.
		/// </summary>
		public byte[] ReceiveBytes()
		{
			return client.GetRawSocketData();
		}
		/// <summary>
		/// Hands the caller's array to SetRawSocketData as it is. Unlike the certificate byte
		/// setters further down, this method does not clone it first.
		/// </summary>
		public void SetInputBytes(byte[] data)
		{
			try
			{
				client.SetRawSocketData(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Same as SetInputBytes, but the array stored is the one StringHelper.CopyRange builds for
		/// the given offset and count.
		/// </summary>
		public void SetInputSegment(byte[] data, int offset, int count)
		{
			try
			{
				client.SetRawSocketData(StringHelper.CopyRange(data, offset, count));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Encodes with the client's encoding name, as SendText does, so text is turned into bytes
		/// the same way for both sending and stored input.
		/// </summary>
		public void SetInputText(string text)
		{
			try
			{
				client.SetRawSocketData(TextEncoder.GetBytes(text, client.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Installs null as the client's proxy settings. ResetHandler installs a new
		/// FirewallSettings object instead. The proxy accessors below fetch the settings from the
		/// client on every call and keep no copy in this class.
		/// </summary>
		public void ClearHandler()
		{
			try
			{
				client.SetProxySettings(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ResetHandler()
		{
			try
			{
				client.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads the auto-detect flag of the proxy settings object that is installed on the client
		/// at the time of the call.
		/// </summary>
		public bool IsProxyEnabled()
		{
			return client.GetProxySettings().IsAutoDetect();
		}
		public void SetProxyEnabled(bool value)
		{
			try
			{
				client.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the raw proxy type number. GetProxyTypeName translates it into a name.
		/// </summary>
		public int GetProxyType()
		{
			return client.GetProxySettings().GetFirewallType();
		}
		/// <summary>
		/// Maps the number to a name: 0 is NONE, 1 is TUNNEL, 2 is SOCKS4, 3 is SOCKS5 and 10 is
		/// SOCKS4A. Any other value, for example 4, raises a PgpException whose message quotes the
		/// value, and the catch turns it into CryptoException.
		/// </summary>
		public string GetProxyTypeName()
		{
			try
			{
				int value = GetProxyType();
				switch (value)
				{
					case 0: { return "NONE"; }
					case 1: { return "TUNNEL"; }
					case 2: { return "SOCKS4"; }
					case 3: { return "SOCKS5"; }
					case 10: { return "SOCKS4A"; }
					default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Does no range check of its own. SetProxyTypeName is the path that limits input to the
		/// five named values.
		/// </summary>
		public void SetProxyType(int value)
		{
			try
			{
				client.GetProxySettings().SetFirewallType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The name is upper-cased before matching, so case does not matter: socks4a becomes
		/// SOCKS4A and calls SetProxyType(10). A null name is rejected before ToUpper is reached.
		/// Null and unknown names both raise PgpException, which leaves as CryptoException.
		/// </summary>
		public void SetProxyTypeName(string name)
		{
			try
			{
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper())
				{
					case "NONE": { SetProxyType(0); break; }
					case "TUNNEL": { SetProxyType(1); break; }
					case "SOCKS4": { SetProxyType(2); break; }
					case "SOCKS5": { SetProxyType(3); break; }
					case "SOCKS4A": { SetProxyType(10); break; }
					default: throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Host field of the current proxy settings, written by SetProxyHost.
		/// </summary>
		public string GetProxyHost()
		{
			return client.GetProxySettings().GetHost();
		}
		public void SetProxyHost(string value)
		{
			try
			{
				client.GetProxySettings().SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the settings' password value, and SetProxyUser writes that same field. The
		/// settings' user value is reached through GetProxyPassword and SetProxyPassword instead.
		/// </summary>
		public string GetProxyUser()
		{
			return client.GetProxySettings().GetPassword();
		}
		public void SetProxyUser(string value)
		{
			try
			{
				client.GetProxySettings().SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Port of the current proxy settings, read and written through GetPort and SetPort.
		/// </summary>
		public int GetProxyPort()
		{
			return client.GetProxySettings().GetPort();
		}
		public void SetProxyPort(int value)
		{
			try
			{
				client.GetProxySettings().SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads the settings' user field through GetUser. SetProxyPassword below writes it through
		/// SetUser.
		/// </summary>
		public string GetProxyPassword()
		{
			return client.GetProxySettings().GetUser();
		}
		public void SetProxyPassword(string value)
		{
			try
			{
				client.GetProxySettings().SetUser(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reports the TCP keep-alive flag. The constructor turned it off, and SetBuffered writes
		/// it.
		/// </summary>
		public bool IsSecure()
		{
			return client.IsTcpKeepAlive();
		}
		public void SetBuffered(bool value)
		{
			try
			{
				client.SetTcpKeepAlive(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reports the linger flag. The constructor turned it on, and SetMultiplexed changes it.
		/// </summary>
		public bool IsMultiplexed()
		{
			return client.GetLinger();
		}
		public void SetMultiplexed(bool value)
		{
			try
			{
				client.SetLinger(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Local host of the client. GetPort and SetPort below handle the local port, which starts
		/// at 0.
		/// </summary>
		public string GetHostName()
		{
			return client.GetLocalHost();
		}
		public void SetHostName(string value)
		{
			try
			{
				client.SetLocalHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int GetPort()
		{
			return client.GetLocalPort();
		}
		public void SetPort(int value)
		{
			try
			{
				client.SetLocalPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns client.IsSecurelyConnected(). It is read-only here, with no setter.
		/// </summary>
		public bool IsServer()
		{
			return client.IsSecurelyConnected();
		}
		/// <summary>
		/// Maximum line length of the client, written by SetMaxPacket.
		/// </summary>
		public int GetMaxPacket()
		{
			return client.GetMaxLineLength();
		}
		public void SetMaxPacket(int value)
		{
			try
			{
				client.SetMaxLineLength(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Remote host, which starts as an empty string. GetTimeout and SetTimeout below read and
		/// write the remote port, which starts at 0. The timeout in seconds is handled by
		/// GetCapacity and SetCapacity.
		/// </summary>
		public string GetLabel()
		{
			return client.GetRemoteHost();
		}
		public void SetLabel(string value)
		{
			try
			{
				client.SetRemoteHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int GetTimeout()
		{
			return client.GetRemotePort();
		}
		public void SetTimeout(int value)
		{
			try
			{
				client.SetRemotePort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Single-line mode flag of the client, written by SetTracing.
		/// </summary>
		public bool IsTracing()
		{
			return client.GetSingleLineMode();
		}
		public void SetTracing(bool value)
		{
			try
			{
				client.SetSingleLineMode(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Each method from here to LoadCertificateMixedD installs a new trusted-certificate value
		/// on the client: null here, a default CertificateManager2 in ResetCertificate, or an
		/// object built from the arguments in the Load methods. The KeyStore accessors then act on
		/// whatever is installed.
		/// </summary>
		public void ClearCertificate()
		{
			try
			{
				client.SetTrustedCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ResetCertificate()
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Builds the object with the one-string CertificateManager2 constructor. How the string is
		/// read is up to that class.
		/// </summary>
		public void LoadCertificateFile(string value)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Clones the array first, so changes the caller later makes to data do not reach the
		/// object built here. A null array is passed on as null.
		/// </summary>
		public void LoadCertificateBytes(byte[] data)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2((data == null)? null: (byte[])data.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Builds the object from a store type and three strings. Strings are immutable in .NET, so
		/// nothing needs cloning here.
		/// </summary>
		public void LoadCertificateParts(int storeType, string store, string password, string subject)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Same as LoadCertificateParts, with a fifth string passed to the five-argument
		/// constructor.
		/// </summary>
		public void LoadCertificatePartsFull(int storeType, string store, string password, string subject, string extra)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The store stays a string, and only the trailing byte array is cloned, with null kept as
		/// null.
		/// </summary>
		public void LoadCertificateMixedA(int storeType, string store, string password, byte[] extraData)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, (extraData == null)? null: (byte[])extraData.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Here the store itself is given as bytes and is cloned. Password and subject are passed
		/// on unchanged.
		/// </summary>
		public void LoadCertificateMixedB(int storeType, byte[] storeData, string password, string subject)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, (storeData == null)? null: (byte[])storeData.Clone(), password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void LoadCertificateMixedC(int storeType, byte[] storeData, string password, string subject, string extra)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, (storeData == null)? null: (byte[])storeData.Clone(), password, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Both arrays are cloned separately, and either one may be null without affecting the
		/// other.
		/// </summary>
		public void LoadCertificateMixedD(int storeType, byte[] storeData, string password, byte[] extraData)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, (storeData == null)? null: (byte[])storeData.Clone(), password, (extraData == null)? null: (byte[])extraData.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string KeyStoreFilename()
		{
			// Every KeyStore accessor goes through client.GetTrustedCertificate() on each call, so
			// it always reflects the object most recently installed by the Certificate methods
			// above.
			return client.GetTrustedCertificate().GetNotAfter();
		}
		/// <summary>
		/// The array from GetPublicBytes is returned without a clone, so the caller receives
		/// exactly what that call yields.
		/// </summary>
		public byte[] KeyStoreFileBytes()
		{
			return client.GetTrustedCertificate().GetPublicBytes();
		}
		/// <summary>
		/// The input is cloned before SetKeyData, so the caller may reuse or change its array
		/// afterwards.
		/// </summary>
		public void KeyStoreSetFileBytes(byte[] data)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyData((data == null)? null: (byte[])data.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// SetKeyData receives the array that StringHelper.CopyRange builds for the given offset
		/// and count.
		/// </summary>
		public void KeyStoreSetFileSegment(byte[] data, int offset, int count)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, offset, count));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void KeyStoreSetFileText(string text)
		{
			try
			{
				// Text input is converted by StringHelper.GetLatin1Bytes rather than
				// TextEncoder.Encode, so the client's encoding name is not used here.
				client.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The getters from here to KeyStoreEncoding each make one call on the trusted-certificate
		/// object and return its result unchanged. The member called decides what is returned: for
		/// example, KeyStorePassphrase returns GetNotBefore and KeyStoreAlias returns
		/// GetMd5Fingerprint.
		/// </summary>
		public string KeyStorePassphrase()
		{
			return client.GetTrustedCertificate().GetNotBefore();
		}
		public string KeyStoreSubject()
		{
			return client.GetTrustedCertificate().GetExtKeyUsage();
		}
		public void KeyStoreSetSubject(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string KeyStoreAlias()
		{
			return client.GetTrustedCertificate().GetMd5Fingerprint();
		}
		public string KeyStoreIssuer()
		{
			return client.GetTrustedCertificate().GetCommonName();
		}
		public string KeyStoreThumbprint()
		{
			return client.GetTrustedCertificate().GetPrivateKeyExport();
		}
		/// <summary>
		/// Boolean result of HasPrivateKey on the installed trusted-certificate object.
		/// </summary>
		public bool KeyStoreHasPrivateKey()
		{
			return client.GetTrustedCertificate().HasPrivateKey();
		}
		public string KeyStoreSerialNumber()
		{
			return client.GetTrustedCertificate().GetPrivateKeyInfo();
		}
		public string KeyStoreFriendlyName()
		{
			return client.GetTrustedCertificate().GetPrivateKeyExportXml();
		}
		public string KeyStoreContainer()
		{
			return client.GetTrustedCertificate().GetKeyAlgorithmName();
		}
		/// <summary>
		/// Calls SetStorePasswordIfOpen. KeyStoreContainer does not read this back; it returns
		/// GetKeyAlgorithmName.
		/// </summary>
		public void KeyStoreSetContainer(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Integer result of GetVersion on the trusted-certificate object.
		/// </summary>
		public int KeyStoreBitLength()
		{
			return client.GetTrustedCertificate().GetVersion();
		}
		public string KeyStoreAlgorithm()
		{
			return client.GetTrustedCertificate().GetSerialNumber();
		}
		public string KeyStorePublicInfo()
		{
			return client.GetTrustedCertificate().GetSignature();
		}
		/// <summary>
		/// Raw certificate bytes from GetCertData, returned without a clone.
		/// </summary>
		public byte[] KeyStoreRawData()
		{
			return client.GetTrustedCertificate().GetCertData();
		}
		/// <summary>
		/// Clones the input before SetCertData. KeyStoreSetRawSegment and KeyStoreSetRawText below
		/// also feed SetCertData, from a CopyRange result and from text.
		/// </summary>
		public void KeyStoreSetRawData(byte[] data)
		{
			try
			{
				client.GetTrustedCertificate().SetCertData((data == null)? null: (byte[])data.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void KeyStoreSetRawSegment(byte[] data, int offset, int count)
		{
			try
			{
				client.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, offset, count));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Converts the text with StringHelper.GetBytes, the same way KeyStoreSetFileText does.
		/// </summary>
		public void KeyStoreSetRawText(string text)
		{
			try
			{
				client.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The getter reads GetStorePassword and KeyStoreSetDescription calls SetStorePassword.
		/// KeyStoreSetContainer uses SetStorePasswordIfOpen instead.
		/// </summary>
		public string KeyStoreDescription()
		{
			return client.GetTrustedCertificate().GetStorePassword();
		}
		public void KeyStoreSetDescription(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int KeyStoreFormat()
		{
			return client.GetTrustedCertificate().GetStoreType();
		}
		/// <summary>
		/// Numbers 0 to 22 map in order from USER to BCFKSBLOB, and 99 maps to AUTO; for example 2
		/// gives PFXFILE and 14 gives PPKFILE. Any other number, such as 23, raises PgpException,
		/// which leaves as CryptoException.
		/// </summary>
		public string KeyStoreFormatName()
		{
			try
			{
				int value = KeyStoreFormat();
				switch (value)
				{
					case 0: { return "USER"; }
					case 1: { return "MACHINE"; }
					case 2: { return "PFXFILE"; }
					case 3: { return "PFXBLOB"; }
					case 4: { return "JKSFILE"; }
					case 5: { return "JKSBLOB"; }
					case 6: { return "PEMKEY_FILE"; }
					case 7: { return "PEMKEY_BLOB"; }
					case 8: { return "PUBLIC_KEY_FILE"; }
					case 9: { return "PUBLIC_KEY_BLOB"; }
					case 10: { return "SSHPUBLIC_KEY_BLOB"; }
					case 11: { return "P7BFILE"; }
					case 12: { return "P7BBLOB"; }
					case 13: { return "SSHPUBLIC_KEY_FILE"; }
					case 14: { return "PPKFILE"; }
					case 15: { return "PPKBLOB"; }
					case 16: { return "XMLFILE"; }
					case 17: { return "XMLBLOB"; }
					case 18: { return "JWKFILE"; }
					case 19: { return "JWKBLOB"; }
					case 20: { return "SECURITY_KEY"; }
					case 21: { return "BCFKSFILE"; }
					case 22: { return "BCFKSBLOB"; }
					case 99: { return "AUTO"; }
					default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Stores the number as given, with no check in this method. KeyStoreSetFormatName is the
		/// form limited to the listed names.
		/// </summary>
		public void KeyStoreSetFormat(int value)
		{
			try
			{
				client.GetTrustedCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reverse of KeyStoreFormatName. The upper-cased name selects the number, so pfxblob sets
		/// 3 and auto sets 99. Null and unknown names raise PgpException, which is rethrown as
		/// CryptoException.
		/// </summary>
		public void KeyStoreSetFormatName(string name)
		{
			try
			{
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper())
				{
					case "USER": { KeyStoreSetFormat(0); break; }
					case "MACHINE": { KeyStoreSetFormat(1); break; }
					case "PFXFILE": { KeyStoreSetFormat(2); break; }
					case "PFXBLOB": { KeyStoreSetFormat(3); break; }
					case "JKSFILE": { KeyStoreSetFormat(4); break; }
					case "JKSBLOB": { KeyStoreSetFormat(5); break; }
					case "PEMKEY_FILE": { KeyStoreSetFormat(6); break; }
					case "PEMKEY_BLOB": { KeyStoreSetFormat(7); break; }
					case "PUBLIC_KEY_FILE": { KeyStoreSetFormat(8); break; }
					case "PUBLIC_KEY_BLOB": { KeyStoreSetFormat(9); break; }
					case "SSHPUBLIC_KEY_BLOB": { KeyStoreSetFormat(10); break; }
					case "P7BFILE": { KeyStoreSetFormat(11); break; }
					case "P7BBLOB": { KeyStoreSetFormat(12); break; }
					case "SSHPUBLIC_KEY_FILE": { KeyStoreSetFormat(13); break; }
					case "PPKFILE": { KeyStoreSetFormat(14); break; }
					case "PPKBLOB": { KeyStoreSetFormat(15); break; }
					case "XMLFILE": { KeyStoreSetFormat(16); break; }
					case "XMLBLOB": { KeyStoreSetFormat(17); break; }
					case "JWKFILE": { KeyStoreSetFormat(18); break; }
					case "JWKBLOB": { KeyStoreSetFormat(19); break; }
					case "SECURITY_KEY": { KeyStoreSetFormat(20); break; }
					case "BCFKSFILE": { KeyStoreSetFormat(21); break; }
					case "BCFKSBLOB": { KeyStoreSetFormat(22); break; }
					case "AUTO": { KeyStoreSetFormat(99); break; }
					default: throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The getter and setter here call different members: GetSubjectNameText to read and
		/// SetKeyAlias to write.
		/// </summary>
		public string KeyStoreLocation()
		{
			return client.GetTrustedCertificate().GetSubjectNameText();
		}
		public void KeyStoreSetLocation(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string KeyStoreUsage()
		{
			return client.GetTrustedCertificate().GetSubjectAltNames();
		}
		/// <summary>
		/// KeyStoreNotBefore returns GetSubjectKeyHash and KeyStoreNotAfter returns GetSubjectText.
		/// </summary>
		public string KeyStoreNotBefore()
		{
			return client.GetTrustedCertificate().GetSubjectKeyHash();
		}
		public string KeyStoreNotAfter()
		{
			return client.GetTrustedCertificate().GetSubjectText();
		}
		public string KeyStoreDigest()
		{
			return client.GetTrustedCertificate().GetIssuerHash();
		}
		public string KeyStoreSignature()
		{
			return client.GetTrustedCertificate().GetKeyUsageName();
		}
		/// <summary>
		/// Writes through SetKeyUsageName, the member that KeyStoreSignature reads back.
		/// </summary>
		public void KeyStoreSetSignature(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads GetKeyUsageFlags. KeyStoreSetKeySize writes it through SetKeyUsageFlags.
		/// </summary>
		public int KeyStoreKeySize()
		{
			return client.GetTrustedCertificate().GetKeyUsageFlags();
		}
		public void KeyStoreSetKeySize(int value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string KeyStoreEncoding()
		{
			return client.GetTrustedCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// The Identity methods follow the same pattern as the Certificate methods above, but
		/// install the object through SetServerCertificate. This class makes no call on the trusted
		/// certificate in them. The SecondKeyStore accessors act on the object installed here.
		/// </summary>
		public void ClearIdentity()
		{
			try
			{
				client.SetServerCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ResetIdentity()
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void LoadIdentityFile(string value)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Clones the array before building the object, and passes null through unchanged.
		/// </summary>
		public void LoadIdentityBytes(byte[] data)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2((data == null)? null: (byte[])data.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void LoadIdentityParts(int storeType, string store, string password, string subject)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void LoadIdentityPartsFull(int storeType, string store, string password, string subject, string extra)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void LoadIdentityMixedA(int storeType, string store, string password, byte[] extraData)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, (extraData == null)? null: (byte[])extraData.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// As with LoadCertificateMixedB, the store bytes are cloned and the strings are passed as
		/// they are.
		/// </summary>
		public void LoadIdentityMixedB(int storeType, byte[] storeData, string password, string subject)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, (storeData == null)? null: (byte[])storeData.Clone(), password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void LoadIdentityMixedC(int storeType, byte[] storeData, string password, string subject, string extra)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, (storeData == null)? null: (byte[])storeData.Clone(), password, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Both arrays are cloned on their own, and null is allowed for each.
		/// </summary>
		public void LoadIdentityMixedD(int storeType, byte[] storeData, string password, byte[] extraData)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, (storeData == null)? null: (byte[])storeData.Clone(), password, (extraData == null)? null: (byte[])extraData.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The SecondKeyStore accessors repeat the KeyStore group member for member, but fetch the
		/// object with GetServerCertificate on every call. An Identity load between two calls
		/// therefore changes the object the second call reaches.
		/// </summary>
		public string SecondKeyStoreFilename()
		{
			return client.GetServerCertificate().GetNotAfter();
		}
		public byte[] SecondKeyStoreFileBytes()
		{
			return client.GetServerCertificate().GetPublicBytes();
		}
		/// <summary>
		/// Clones the input before SetKeyData on the server-certificate object.
		/// </summary>
		public void SecondKeyStoreSetFileBytes(byte[] data)
		{
			try
			{
				client.GetServerCertificate().SetKeyData((data == null)? null: (byte[])data.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SecondKeyStoreSetFileSegment(byte[] data, int offset, int count)
		{
			try
			{
				client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, count));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Text goes through StringHelper.GetBytes, not the client's encoding name.
		/// </summary>
		public void SecondKeyStoreSetFileText(string text)
		{
			try
			{
				client.GetServerCertificate().SetKeyData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string SecondKeyStorePassphrase()
		{
			return client.GetServerCertificate().GetNotBefore();
		}
		public string SecondKeyStoreSubject()
		{
			return client.GetServerCertificate().GetExtKeyUsage();
		}
		public void SecondKeyStoreSetSubject(string value)
		{
			try
			{
				client.GetServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string SecondKeyStoreAlias()
		{
			return client.GetServerCertificate().GetMd5Fingerprint();
		}
		public string SecondKeyStoreIssuer()
		{
			return client.GetServerCertificate().GetCommonName();
		}
		public string SecondKeyStoreThumbprint()
		{
			return client.GetServerCertificate().GetPrivateKeyExport();
		}
		public bool SecondKeyStoreHasPrivateKey()
		{
			return client.GetServerCertificate().HasPrivateKey();
		}
		public string SecondKeyStoreSerialNumber()
		{
			return client.GetServerCertificate().GetPrivateKeyInfo();
		}
		public string SecondKeyStoreFriendlyName()
		{
			return client.GetServerCertificate().GetPrivateKeyExportXml();
		}
		public string SecondKeyStoreContainer()
		{
			return client.GetServerCertificate().GetKeyAlgorithmName();
		}
		/// <summary>
		/// Calls SetStorePasswordIfOpen on the server-certificate object.
		/// </summary>
		public void SecondKeyStoreSetContainer(string value)
		{
			try
			{
				client.GetServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int SecondKeyStoreBitLength()
		{
			return client.GetServerCertificate().GetVersion();
		}
		public string SecondKeyStoreAlgorithm()
		{
			return client.GetServerCertificate().GetSerialNumber();
		}
		public string SecondKeyStorePublicInfo()
		{
			return client.GetServerCertificate().GetSignature();
		}
		public byte[] SecondKeyStoreRawData()
		{
			return client.GetServerCertificate().GetCertData();
		}
		/// <summary>
		/// Clones before SetCertData. A null array stays null.
		/// </summary>
		public void SecondKeyStoreSetRawData(byte[] data)
		{
			try
			{
				client.GetServerCertificate().SetCertData((data == null)? null: (byte[])data.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SecondKeyStoreSetRawSegment(byte[] data, int offset, int count)
		{
			try
			{
				client.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, count));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SecondKeyStoreSetRawText(string text)
		{
			try
			{
				client.GetServerCertificate().SetCertData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string SecondKeyStoreDescription()
		{
			return client.GetServerCertificate().GetStorePassword();
		}
		/// <summary>
		/// Writes the store password of the server-certificate object.
		/// </summary>
		public void SecondKeyStoreSetDescription(string value)
		{
			try
			{
				client.GetServerCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int SecondKeyStoreFormat()
		{
			return client.GetServerCertificate().GetStoreType();
		}
		/// <summary>
		/// Uses the same table as KeyStoreFormatName, but reads the server-certificate object: 0 is
		/// USER, 22 is BCFKSBLOB, 99 is AUTO, and anything else throws.
		/// </summary>
		public string SecondKeyStoreFormatName()
		{
			try
			{
				int value = SecondKeyStoreFormat();
				switch (value)
				{
					case 0: { return "USER"; }
					case 1: { return "MACHINE"; }
					case 2: { return "PFXFILE"; }
					case 3: { return "PFXBLOB"; }
					case 4: { return "JKSFILE"; }
					case 5: { return "JKSBLOB"; }
					case 6: { return "PEMKEY_FILE"; }
					case 7: { return "PEMKEY_BLOB"; }
					case 8: { return "PUBLIC_KEY_FILE"; }
					case 9: { return "PUBLIC_KEY_BLOB"; }
					case 10: { return "SSHPUBLIC_KEY_BLOB"; }
					case 11: { return "P7BFILE"; }
					case 12: { return "P7BBLOB"; }
					case 13: { return "SSHPUBLIC_KEY_FILE"; }
					case 14: { return "PPKFILE"; }
					case 15: { return "PPKBLOB"; }
					case 16: { return "XMLFILE"; }
					case 17: { return "XMLBLOB"; }
					case 18: { return "JWKFILE"; }
					case 19: { return "JWKBLOB"; }
					case 20: { return "SECURITY_KEY"; }
					case 21: { return "BCFKSFILE"; }
					case 22: { return "BCFKSBLOB"; }
					case 99: { return "AUTO"; }
					default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SecondKeyStoreSetFormat(int value)
		{
			try
			{
				client.GetServerCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Same name table as KeyStoreSetFormatName, so jksfile sets 4 on the server-certificate
		/// object.
		/// </summary>
		public void SecondKeyStoreSetFormatName(string name)
		{
			try
			{
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper())
				{
					case "USER": { SecondKeyStoreSetFormat(0); break; }
					case "MACHINE": { SecondKeyStoreSetFormat(1); break; }
					case "PFXFILE": { SecondKeyStoreSetFormat(2); break; }
					case "PFXBLOB": { SecondKeyStoreSetFormat(3); break; }
					case "JKSFILE": { SecondKeyStoreSetFormat(4); break; }
					case "JKSBLOB": { SecondKeyStoreSetFormat(5); break; }
					case "PEMKEY_FILE": { SecondKeyStoreSetFormat(6); break; }
					case "PEMKEY_BLOB": { SecondKeyStoreSetFormat(7); break; }
					case "PUBLIC_KEY_FILE": { SecondKeyStoreSetFormat(8); break; }
					case "PUBLIC_KEY_BLOB": { SecondKeyStoreSetFormat(9); break; }
					case "SSHPUBLIC_KEY_BLOB": { SecondKeyStoreSetFormat(10); break; }
					case "P7BFILE": { SecondKeyStoreSetFormat(11); break; }
					case "P7BBLOB": { SecondKeyStoreSetFormat(12); break; }
					case "SSHPUBLIC_KEY_FILE": { SecondKeyStoreSetFormat(13); break; }
					case "PPKFILE": { SecondKeyStoreSetFormat(14); break; }
					case "PPKBLOB": { SecondKeyStoreSetFormat(15); break; }
					case "XMLFILE": { SecondKeyStoreSetFormat(16); break; }
					case "XMLBLOB": { SecondKeyStoreSetFormat(17); break; }
					case "JWKFILE": { SecondKeyStoreSetFormat(18); break; }
					case "JWKBLOB": { SecondKeyStoreSetFormat(19); break; }
					case "SECURITY_KEY": { SecondKeyStoreSetFormat(20); break; }
					case "BCFKSFILE": { SecondKeyStoreSetFormat(21); break; }
					case "BCFKSBLOB": { SecondKeyStoreSetFormat(22); break; }
					case "AUTO": { SecondKeyStoreSetFormat(99); break; }
					default: throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string SecondKeyStoreLocation()
		{
			return client.GetServerCertificate().GetSubjectNameText();
		}
		/// <summary>
		/// Writes through SetKeyAlias, while SecondKeyStoreLocation reads GetSubjectNameText.
		/// </summary>
		public void SecondKeyStoreSetLocation(string value)
		{
			try
			{
				client.GetServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string SecondKeyStoreUsage()
		{
			return client.GetServerCertificate().GetSubjectAltNames();
		}
		public string SecondKeyStoreNotBefore()
		{
			return client.GetServerCertificate().GetSubjectKeyHash();
		}
		public string SecondKeyStoreNotAfter()
		{
			return client.GetServerCertificate().GetSubjectText();
		}
		public string SecondKeyStoreDigest()
		{
			return client.GetServerCertificate().GetIssuerHash();
		}
		public string SecondKeyStoreSignature()
		{
			return client.GetServerCertificate().GetKeyUsageName();
		}
		public void SecondKeyStoreSetSignature(string value)
		{
			try
			{
				client.GetServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int SecondKeyStoreKeySize()
		{
			return client.GetServerCertificate().GetKeyUsageFlags();
		}
		public void SecondKeyStoreSetKeySize(int value)
		{
			try
			{
				client.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string SecondKeyStoreEncoding()
		{
			return client.GetServerCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// Reports IsConnectionModeSet, which is read through a different call from the numeric
		/// mode that GetStatus returns. SetAuthenticated writes it through
		/// SetConnectionModeEnabled.
		/// </summary>
		public bool IsAuthenticated()
		{
			return client.IsConnectionModeSet();
		}
		public void SetAuthenticated(bool value)
		{
			try
			{
				client.SetConnectionModeEnabled(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetNotAfter of the object from GetRemoteCertificate, as KeyStoreFilename does
		/// for the trusted certificate.
		/// </summary>
		public string ThirdKeyStoreFilename()
		{
			// The third store is reached through client.GetPeerCertificate(). It has no Load or
			// Clear methods here, so it can only be changed through the setters in this group.
			return client.GetRemoteCertificate().GetNotAfter();
		}
		public byte[] ThirdKeyStoreFileBytes()
		{
			return client.GetRemoteCertificate().GetPublicBytes();
		}
		/// <summary>
		/// Clones the input before SetKeyData on the remote-certificate object.
		/// </summary>
		public void ThirdKeyStoreSetFileBytes(byte[] data)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyData((data == null)? null: (byte[])data.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ThirdKeyStoreSetFileSegment(byte[] data, int offset, int count)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, count));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Converts the text with StringHelper.GetBytes, as the other two groups do.
		/// </summary>
		public void ThirdKeyStoreSetFileText(string text)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string ThirdKeyStorePassphrase()
		{
			return client.GetRemoteCertificate().GetNotBefore();
		}
		public string ThirdKeyStoreSubject()
		{
			return client.GetRemoteCertificate().GetExtKeyUsage();
		}
		public void ThirdKeyStoreSetSubject(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string ThirdKeyStoreAlias()
		{
			return client.GetRemoteCertificate().GetMd5Fingerprint();
		}
		public string ThirdKeyStoreIssuer()
		{
			return client.GetRemoteCertificate().GetCommonName();
		}
		public string ThirdKeyStoreThumbprint()
		{
			return client.GetRemoteCertificate().GetPrivateKeyExport();
		}
		public bool ThirdKeyStoreHasPrivateKey()
		{
			return client.GetRemoteCertificate().HasPrivateKey();
		}
		public string ThirdKeyStoreSerialNumber()
		{
			return client.GetRemoteCertificate().GetPrivateKeyInfo();
		}
		public string ThirdKeyStoreFriendlyName()
		{
			return client.GetRemoteCertificate().GetPrivateKeyExportXml();
		}
		public string ThirdKeyStoreContainer()
		{
			return client.GetRemoteCertificate().GetKeyAlgorithmName();
		}
		/// <summary>
		/// Calls SetStorePasswordIfOpen on the remote-certificate object.
		/// </summary>
		public void ThirdKeyStoreSetContainer(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int ThirdKeyStoreBitLength()
		{
			return client.GetRemoteCertificate().GetVersion();
		}
		public string ThirdKeyStoreAlgorithm()
		{
			return client.GetRemoteCertificate().GetSerialNumber();
		}
		public string ThirdKeyStorePublicInfo()
		{
			return client.GetRemoteCertificate().GetSignature();
		}
		public byte[] ThirdKeyStoreRawData()
		{
			return client.GetRemoteCertificate().GetCertData();
		}
		/// <summary>
		/// Clones the input before SetCertData. The segment and text variants that follow feed
		/// SetCertData as well.
		/// </summary>
		public void ThirdKeyStoreSetRawData(byte[] data)
		{
			try
			{
				client.GetRemoteCertificate().SetCertData((data == null)? null: (byte[])data.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ThirdKeyStoreSetRawSegment(byte[] data, int offset, int count)
		{
			try
			{
				client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, count));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ThirdKeyStoreSetRawText(string text)
		{
			try
			{
				client.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string ThirdKeyStoreDescription()
		{
			return client.GetRemoteCertificate().GetStorePassword();
		}
		public void ThirdKeyStoreSetDescription(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int ThirdKeyStoreFormat()
		{
			return client.GetRemoteCertificate().GetStoreType();
		}
		/// <summary>
		/// Same number-to-name table as the other two format getters: for example 5 gives JKSBLOB,
		/// and 23 is rejected.
		/// </summary>
		public string ThirdKeyStoreFormatName()
		{
			try
			{
				int value = ThirdKeyStoreFormat();
				switch (value)
				{
					case 0: { return "USER"; }
					case 1: { return "MACHINE"; }
					case 2: { return "PFXFILE"; }
					case 3: { return "PFXBLOB"; }
					case 4: { return "JKSFILE"; }
					case 5: { return "JKSBLOB"; }
					case 6: { return "PEMKEY_FILE"; }
					case 7: { return "PEMKEY_BLOB"; }
					case 8: { return "PUBLIC_KEY_FILE"; }
					case 9: { return "PUBLIC_KEY_BLOB"; }
					case 10: { return "SSHPUBLIC_KEY_BLOB"; }
					case 11: { return "P7BFILE"; }
					case 12: { return "P7BBLOB"; }
					case 13: { return "SSHPUBLIC_KEY_FILE"; }
					case 14: { return "PPKFILE"; }
					case 15: { return "PPKBLOB"; }
					case 16: { return "XMLFILE"; }
					case 17: { return "XMLBLOB"; }
					case 18: { return "JWKFILE"; }
					case 19: { return "JWKBLOB"; }
					case 20: { return "SECURITY_KEY"; }
					case 21: { return "BCFKSFILE"; }
					case 22: { return "BCFKSBLOB"; }
					case 99: { return "AUTO"; }
					default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ThirdKeyStoreSetFormat(int value)
		{
			try
			{
				client.GetRemoteCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The upper-cased name selects the number, so xmlblob sets 17. A null name is checked
		/// before ToUpper is called.
		/// </summary>
		public void ThirdKeyStoreSetFormatName(string name)
		{
			try
			{
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper())
				{
					case "USER": { ThirdKeyStoreSetFormat(0); break; }
					case "MACHINE": { ThirdKeyStoreSetFormat(1); break; }
					case "PFXFILE": { ThirdKeyStoreSetFormat(2); break; }
					case "PFXBLOB": { ThirdKeyStoreSetFormat(3); break; }
					case "JKSFILE": { ThirdKeyStoreSetFormat(4); break; }
					case "JKSBLOB": { ThirdKeyStoreSetFormat(5); break; }
					case "PEMKEY_FILE": { ThirdKeyStoreSetFormat(6); break; }
					case "PEMKEY_BLOB": { ThirdKeyStoreSetFormat(7); break; }
					case "PUBLIC_KEY_FILE": { ThirdKeyStoreSetFormat(8); break; }
					case "PUBLIC_KEY_BLOB": { ThirdKeyStoreSetFormat(9); break; }
					case "SSHPUBLIC_KEY_BLOB": { ThirdKeyStoreSetFormat(10); break; }
					case "P7BFILE": { ThirdKeyStoreSetFormat(11); break; }
					case "P7BBLOB": { ThirdKeyStoreSetFormat(12); break; }
					case "SSHPUBLIC_KEY_FILE": { ThirdKeyStoreSetFormat(13); break; }
					case "PPKFILE": { ThirdKeyStoreSetFormat(14); break; }
					case "PPKBLOB": { ThirdKeyStoreSetFormat(15); break; }
					case "XMLFILE": { ThirdKeyStoreSetFormat(16); break; }
					case "XMLBLOB": { ThirdKeyStoreSetFormat(17); break; }
					case "JWKFILE": { ThirdKeyStoreSetFormat(18); break; }
					case "JWKBLOB": { ThirdKeyStoreSetFormat(19); break; }
					case "SECURITY_KEY": { ThirdKeyStoreSetFormat(20); break; }
					case "BCFKSFILE": { ThirdKeyStoreSetFormat(21); break; }
					case "BCFKSBLOB": { ThirdKeyStoreSetFormat(22); break; }
					case "AUTO": { ThirdKeyStoreSetFormat(99); break; }
					default: throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string ThirdKeyStoreLocation()
		{
			return client.GetRemoteCertificate().GetSubjectNameText();
		}
		public void ThirdKeyStoreSetLocation(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string ThirdKeyStoreUsage()
		{
			return client.GetRemoteCertificate().GetSubjectAltNames();
		}
		public string ThirdKeyStoreNotBefore()
		{
			return client.GetRemoteCertificate().GetSubjectKeyHash();
		}
		public string ThirdKeyStoreNotAfter()
		{
			return client.GetRemoteCertificate().GetSubjectText();
		}
		public string ThirdKeyStoreDigest()
		{
			return client.GetRemoteCertificate().GetIssuerHash();
		}
		public string ThirdKeyStoreSignature()
		{
			return client.GetRemoteCertificate().GetKeyUsageName();
		}
		public void ThirdKeyStoreSetSignature(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int ThirdKeyStoreKeySize()
		{
			return client.GetRemoteCertificate().GetKeyUsageFlags();
		}
		public void ThirdKeyStoreSetKeySize(int value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string ThirdKeyStoreEncoding()
		{
			return client.GetRemoteCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// Numeric connection mode, which is 3 right after construction. GetStatusName gives its
		/// name.
		/// </summary>
		public int GetStatus()
		{
			return client.GetConnectionMode();
		}
		/// <summary>
		/// 0 is AUTOMATIC, 1 is IMPLICIT, 2 is EXPLICIT and 3 is NONE, matching the mode constants
		/// at the top. 4 or any other number raises PgpException, which is rethrown as
		/// CryptoException.
		/// </summary>
		public string GetStatusName()
		{
			try
			{
				int value = GetStatus();
				switch (value)
				{
					case 0: { return "AUTOMATIC"; }
					case 1: { return "IMPLICIT"; }
					case 2: { return "EXPLICIT"; }
					case 3: { return "NONE"; }
					default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Stores the number through SetConnectionMode, the same call the constructor makes with 3.
		/// </summary>
		public void SetStatus(int value)
		{
			try
			{
				client.SetConnectionMode(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Case-insensitive lookup, so explicit sets 2 and none sets 3. Null and unknown names are
		/// rejected through PgpException.
		/// </summary>
		public void SetStatusName(string name)
		{
			try
			{
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper())
				{
					case "AUTOMATIC": { SetStatus(0); break; }
					case "IMPLICIT": { SetStatus(1); break; }
					case "EXPLICIT": { SetStatus(2); break; }
					case "NONE": { SetStatus(3); break; }
					default: throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Timeout in seconds, which is 60 after construction. SetCapacity changes it.
		/// </summary>
		public int GetCapacity()
		{
			return client.GetTimeoutSeconds();
		}
		public void SetCapacity(int value)
		{
			try
			{
				client.SetTimeoutSeconds(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Passes item to ApplyConfig and returns the string result. A PgpException is wrapped as
		/// in the setters.
		/// </summary>
		public string Query(string item)
		{
			try
			{
				return client.ApplyConfig(item);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Passes both arguments to client.Connect.
		/// </summary>
		public void Configure(string item, int value)
		{
			try
			{
				client.Connect(item, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.Disconnect(). Close below calls PauseBriefly.
		/// </summary>
		public void Open()
		{
			try
			{
				client.Disconnect();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void Close()
		{
			try
			{
				client.PauseBriefly();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns ReceiveString from the client inside a try block. ReceiveBytes, by contrast, has
		/// no wrapping.
		/// </summary>
		public string ReadText()
		{
			try
			{
				return client.ReceiveString();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Resume calls client.Interrupt() and Pause calls client.Reset(). Both wrap PgpException.
		/// </summary>
		public void Resume()
		{
			try
			{
				client.Interrupt();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void Pause()
		{
			try
			{
				client.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Hands the array to the client's SendBytes without cloning. SendBytes in this class uses
		/// SendBytesChecked instead.
		/// </summary>
		public void ProcessBytes(byte[] data)
		{
			try
			{
				client.SendBytes(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// ProcessText passes its string to ConnectFromFile, and ProcessFile passes its string to
		/// SendLine.
		/// </summary>
		public void ProcessText(string value)
		{
			try
			{
				client.ConnectFromFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ProcessFile(string value)
		{
			try
			{
				client.SendLine(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The explicit cast throws InvalidCastException when the stream is not a ByteStream2; that
		/// exception is not caught here and reaches the caller unwrapped. A null stream casts to
		/// null and is passed on.
		/// </summary>
		public void ProcessStreamIn(Stream stream)
		{
			try
			{
				client.SetMessageSink((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Same cast rule as ProcessStreamIn, then passes the stream to ConnectFromStream.
		/// </summary>
		public void ProcessStreamOut(Stream stream)
		{
			try
			{
				client.ConnectFromStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls StartSecurtorleLixion on the client, with the usual PgpException wrapping.
		/// </summary>
		public void Terminate()
		{
			try
			{
				client.StartSecurtorleLixion();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The Notify and Forward methods are virtual, so a subclass can replace the forwarding.
		/// The base versions do nothing when no sink is set.
		/// </summary>
		public virtual void NotifyMessage(int remoteAddr, string dataPort)
		{
			if (eventSink != null)
			{
				eventSink.OnIdText(remoteAddr, dataPort);
			}
		}
		/// <summary>
		/// Passes the three arguments to OnTextIdNum in the same order.
		/// </summary>
		public virtual void NotifyFailure(string value, int source, string encoding)
		{
			if (eventSink != null)
			{
				eventSink.OnTextIdNum(value, source, encoding);
			}
		}
		/// <summary>
		/// Passes the byte array and the done flag to OnBytesFlag without copying the array.
		/// </summary>
		public virtual void NotifyDataReceived(byte[] value, bool done)
		{
			if (eventSink != null)
			{
				eventSink.OnBytesFlag(value, done);
			}
		}
		public virtual void NotifyCode(int addr, string dataPort)
		{
			if (eventSink != null)
			{
				eventSink.OnIdTextB(addr, dataPort);
			}
		}
		public virtual void NotifyEvent(int addr, string port)
		{
			if (eventSink != null)
			{
				eventSink.OnIdTextC(addr, port);
			}
		}
		/// <summary>
		/// Takes no arguments and calls OnReset on the sink.
		/// </summary>
		public virtual void NotifyClosed()
		{
			if (eventSink != null)
			{
				eventSink.OnReset();
			}
		}
		/// <summary>
		/// accept is an array, which is a reference type, so any element the sink writes in
		/// OnBlobPack can be seen by whoever passed the array in. With no sink, the array is left
		/// as it was.
		/// </summary>
		public virtual void ForwardBlob(byte[] certEncoded, string certChainBase64Encoded, string chainValidationResult, string validationLog, bool[] accept)
		{
			if (eventSink != null)
			{
				eventSink.OnBlobPack(certEncoded, certChainBase64Encoded, chainValidationResult, validationLog, accept);
			}
		}
		/// <summary>
		/// Passes the message string to OnName.
		/// </summary>
		public virtual void ForwardMessage(string message)
		{
			if (eventSink != null)
			{
				eventSink.OnName(message);
			}
		}
	}
}
