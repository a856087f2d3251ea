/*
 * Wraps a SignedDataProcessor engine behind a flat set of get, set and operation methods, keeping
 * only two references of its own: the engine, created in the constructor, and an optional
 * IEventSink. Almost every public method forwards to a single engine call. Some calls go straight
 * to the engine, some go through a cast of it to ImapSession, FileTransfer or SecurityProvider,
 * and some go through a CertificateManager2 object or a list the engine hands back. Setters and
 * operations turn a PgpException into a CryptoException that wraps it, while plain getters let
 * exceptions pass unchanged. The engine is given this object when it is built, and the Notify and
 * Forward methods pass events on to the sink when one is set.
 */
using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// One instance owns one engine for its whole life. m_oEngine is built in the constructor and
	/// is never replaced, except that Dispose sets it to null. Every member except the
	/// constructors, Dispose, SetEventSink and the Notify and Forward methods dereferences it, so
	/// those other members throw NullReferenceException once Dispose has run.
	/// </summary>
	class MailClient2 : ClientBase, IRemoteWriter, IBaseWriter2, IDisposable
	{
		// Constructors

		public MailClient2()
			: this((IEventSink)null, null)
		{
		}

		/// <summary>
		/// Same as the two-argument constructor with no outer object, so the engine receives this
		/// instance in both of its constructor arguments.
		/// </summary>
		public MailClient2(IEventSink p_oSink)
			: this(p_oSink, null)
		{
		}

		/// <summary>
		/// Builds the engine and then applies a fixed list of defaults in order. A PgpException
		/// from any step is swallowed by the catch below, which leaves the steps after the failing
		/// one unapplied. If the engine constructor itself throws a PgpException, m_oEngine stays
		/// null. Exceptions of other types propagate to the caller.
		/// </summary>
		public MailClient2(IEventSink p_oSink, Object p_oOuter)
		{
			// The sink is stored before the engine exists, so an event raised through this object
			// while the engine is being constructed already finds it.
			m_oSink = p_oSink;
			try
			{
				// The engine gets this instance first and, as its second argument, the caller's
				// outer object, or this instance again when none is given.
				m_oEngine = new SignedDataProcessor(this, p_oOuter == null ? this : p_oOuter);
				
				// SetState2 is the call SetAuthMethod makes, so the starting authentication code
				// is 0. That is the value SetAuthMethodName stores for USER_PASSWORD and the value
				// of the AuthUserPassword constant.
				m_oEngine.SetState2(0);
				
				// This is the flag that SetDebugMode writes and IsAuthRequired reads, so both
				// start at false.
				m_oEngine.SetFetchParts(false);
				
				// The file-name field starts empty; GetGreeting reads it and SetUserName writes
				// it.
				m_oEngine.SetFileName("");
				
				// The current mailbox starts as Inbox; GetDisplayName returns it and SetInboxName
				// replaces it.
				m_oEngine.SetCurrentMailbox("Inbox");
				
				// The host field starts empty; it backs GetCharset and SetCharset.
				m_oEngine.SetHost("");
				
				// The message set starts empty; GetStatusText reads it and SetCommandTag writes
				// it.
				m_oEngine.SetMessageSet("");
				
				// Overwrite starts off; IsCompleted and SetCompleted read and write this flag.
				m_oEngine.SetOverwrite(false);
				
				// The password field starts empty and is exposed through GetResultText and
				// SetResultText.
				m_oEngine.SetPassword("");
				
				// DecodeCharset is the call SetPrimaryBody makes, so this string is the starting
				// value for that property. GetPrimaryBody reads through GetActiveThread instead.
				m_oEngine.DecodeCharset("SHA256");
				
				// Sort criteria start empty; GetPrimaryBodyText and SetPrimaryBodyText read and
				// write them.
				m_oEngine.SetSortCriteria("");
				
				// Connection mode 3 equals SslNone and reads back as NONE from GetFormatKindName.
				// SetFormatKind and SetFormatKindValue change it later.
				m_oEngine.SetConnectionMode(3);
				
				// The timeout starts at 60 and is the value GetTimeoutSeconds returns; GetTimeout
				// reads an unrelated engine value.
				m_oEngine.SetTimeoutSeconds(60);
				
				// The user field starts empty; GetServerVersion reads it and SetServerName writes
				// it.
				m_oEngine.SetUser("");
				
			}
			
			catch (PgpException vE) { }
		}
		// Public static constants

		public const int AuthUserPassword = 0;

		/// <summary>
		/// AuthUserPassword through AuthXOAuth2 run from 0 to 7 in the same order as the names in
		/// GetAuthMethodName. For example, AuthSaslDigestMd5 (5) reads back as SASLDIGEST_MD5.
		/// SetAuthMethod forwards any int without checking it against these constants.
		/// </summary>
		public const int AuthCramMd5 = 1;

		public const int AuthNtlm = 2;

		public const int AuthApop = 3;

		public const int AuthSaslPlain = 4;

		public const int AuthSaslDigestMd5 = 5;

		public const int AuthKerberos = 6;

		public const int AuthXOAuth2 = 7;

		/// <summary>
		/// SslAutomatic through SslNone are 0 to 3, matching AUTOMATIC, IMPLICIT, EXPLICIT and NONE
		/// in GetFormatKindName. The constructor starts the engine at SslNone.
		/// </summary>
		public const int SslAutomatic = 0;

		public const int SslImplicit = 1;

		public const int SslExplicit = 2;

		public const int SslNone = 3;
		// Instance fields

		private SignedDataProcessor m_oEngine = null;

		/// <summary>
		/// The sink may be null at any time. Every Notify and Forward method tests it before each
		/// call, so events raised while no sink is set are dropped.
		/// </summary>
		private IEventSink m_oSink;
		// Public instance methods

		public void Dispose()
		{
			// The null check makes a second Dispose call do nothing instead of disposing the
			// engine twice.
			if (m_oEngine != null)
			{
				m_oEngine.Dispose();
				// Clearing the reference is what keeps repeated Dispose calls harmless; it also
				// means every later property or operation call meets a null engine.
				m_oEngine = null;
			}
		}

		/// <summary>
		/// Replaces the sink at any time without touching the engine. Passing null stops further
		/// event delivery, because the Notify methods test the field on every call.
		/// </summary>
		public void SetEventSink(IEventSink p_oSink)
		{
			m_oSink = p_oSink;
		}

		/// <summary>
		/// Reads the engine's GetState, while SetAuthMethod writes through SetState2. The value is
		/// returned without a range check, so a code outside 0 to 7 only fails when
		/// GetAuthMethodName translates it.
		/// </summary>
		public int GetAuthMethod()
		{
			return m_oEngine.GetState();
		}

		/// <summary>
		/// Translates the stored code into its name through the table below: 5 yields
		/// SASLDIGEST_MD5 and 7 yields XOAUTH2. Any other code, for example 8, raises a
		/// PgpException in the default branch, and the catch turns it into a CryptoException that
		/// carries it.
		/// </summary>
		public string GetAuthMethodName()
		{
			
			try
			{
				int enumCode = GetAuthMethod();
				switch(enumCode)
				{
					
					case 0:
						return "USER_PASSWORD";
					
					case 1:
						return "CRAMMD5";
					
					case 2:
						return "NTLM";
					
					case 3:
						return "APOP";
					
					case 4:
						return "SASLPLAIN";
					
					case 5:
						return "SASLDIGEST_MD5";
					
					case 6:
						return "KERBEROS";
					
					case 7:
						return "XOAUTH2";
					default:
						// An unknown code is reported with its number in the message, then wrapped
						// by the catch below.
						throw new PgpException("The Enum value '" + enumCode.ToString() + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The int goes to the engine as given; only the name-based setter limits input to the
		/// eight known names.
		/// </summary>
		public void SetAuthMethod(int p_iAuthType)
		{
			
			try
			{
				m_oEngine.SetState2(p_iAuthType);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Accepts the eight names of GetAuthMethodName in any letter case and stores the matching
		/// code through SetAuthMethod. For example, cramMd5 becomes CRAMMD5 and is stored as code
		/// 1.
		/// </summary>
		public void SetAuthMethodName(string p_sAuthType)
		{
			
			try
			{
				// The null test has to come before ToUpper, which would otherwise throw a
				// NullReferenceException that the PgpException catch does not convert.
				if (p_sAuthType == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				// Upper-casing makes the match case-insensitive: ntlm, Ntlm and NTLM all select
				// code 2.
				switch(p_sAuthType.ToUpper())
				{
					
					case ("USER_PASSWORD"):
						SetAuthMethod(0);
						break;
					
					case ("CRAMMD5"):
						SetAuthMethod(1);
						break;
					
					case ("NTLM"):
						SetAuthMethod(2);
						break;
					
					case ("APOP"):
						SetAuthMethod(3);
						break;
					
					case ("SASLPLAIN"):
						SetAuthMethod(4);
						break;
					
					case ("SASLDIGEST_MD5"):
						SetAuthMethod(5);
						break;
					
					case ("KERBEROS"):
						SetAuthMethod(6);
						break;
					
					case ("XOAUTH2"):
						SetAuthMethod(7);
						break;
					default:
						// A name outside the table, such as PLAIN, fails here. A failure inside
						// SetAuthMethod has already been wrapped into a CryptoException by that
						// method's own catch.
						throw new PgpException("The Enum string value '" + p_sAuthType + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Shares the engine flag that SetDebugMode sets, so the two methods act as getter and
		/// setter for one value that starts at false.
		/// </summary>
		public bool IsAuthRequired()
		{
			return m_oEngine.IsFetchPartsEnabled();
		}

		public void SetDebugMode(bool p_bValue)
		{
			
			try
			{
				m_oEngine.SetFetchParts(p_bValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Hands the engine a null signer. The Key accessors from GetKeyName to GetKeyStoreFolder
		/// work on whatever object IsPlatformSecurityEnabled returns, fetched again on every call.
		/// </summary>
		public void ClearCertificate()
		{
			
			try
			{
				m_oEngine.SetSigner(null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Installs a CertificateManager2 built with no arguments, replacing any signer set
		/// earlier.
		/// </summary>
		public void SetEmptyCertificate()
		{
			
			try
			{
				m_oEngine.SetSigner(new CertificateManager2());
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Builds the signer from a single string; the overloads below differ only in which
		/// CertificateManager2 constructor they call.
		/// </summary>
		public void SetCertificateFile(string p_sValue)
		{
			
			try
			{
				m_oEngine.SetSigner(new CertificateManager2(p_sValue));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The blob is copied with Array.Clone before the manager sees it, so later changes the
		/// caller makes to its own array do not reach the signer. Null is passed on as null.
		/// </summary>
		public void SetCertificateBlob(byte[] p_rgbData)
		{
			
			try
			{
				m_oEngine.SetSigner(new CertificateManager2((((System.Array)p_rgbData) != null) ? ((byte[])((System.Array)p_rgbData).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Store-based form: flags, host, login and password go to CertificateManager2 in that
		/// order.
		/// </summary>
		public void SetCertificateStore(int p_flags, string p_sHost, string p_sLogin, string p_sPassword)
		{
			
			try
			{
				m_oEngine.SetSigner(new CertificateManager2(p_flags, p_sHost, p_sLogin, p_sPassword));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Same as SetCertificateStore, with a domain added as the fifth argument.
		/// </summary>
		public void SetCertificateStoreFull(int p_flags, string p_sHost, string p_sLogin, string p_sPassword, string p_sDomain)
		{
			
			try
			{
				m_oEngine.SetSigner(new CertificateManager2(p_flags, p_sHost, p_sLogin, p_sPassword, p_sDomain));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Only the password is a byte array here. It is copied before use, so the caller can reuse
		/// or clear its own buffer afterwards without affecting the copy.
		/// </summary>
		public void SetCertificateStoreBlob(int p_flags, string p_sHost, string p_sLogin, byte[] p_rgbPassword)
		{
			
			try
			{
				m_oEngine.SetSigner(new CertificateManager2(p_flags, p_sHost, p_sLogin, (((System.Array)p_rgbPassword) != null) ? ((byte[])((System.Array)p_rgbPassword).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Here the host argument is the byte array; it is cloned, while the login and password
		/// strings are passed as they are.
		/// </summary>
		public void SetCertificateBlobStore(int p_flags, byte[] p_rgbHost, string p_sLogin, string p_sPassword)
		{
			
			try
			{
				m_oEngine.SetSigner(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, p_sPassword));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Domain variant of SetCertificateBlobStore, with the same copy of the host bytes.
		/// </summary>
		public void SetCertificateBlobStoreFull(int p_flags, byte[] p_rgbHost, string p_sLogin, string p_sPassword, string p_sDomain)
		{
			
			try
			{
				m_oEngine.SetSigner(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, p_sPassword, p_sDomain));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Both byte arrays are cloned independently. Either may be null, in which case null
		/// reaches the constructor in that position.
		/// </summary>
		public void SetCertificateBlobPair(int p_flags, byte[] p_rgbHost, string p_sLogin, byte[] p_rgbPassword)
		{
			
			try
			{
				m_oEngine.SetSigner(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, (((System.Array)p_rgbPassword) != null) ? ((byte[])((System.Array)p_rgbPassword).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Getters like this one are not inside try blocks, so an exception from the engine or the
		/// certificate object leaves unchanged instead of being wrapped in a CryptoException.
		/// </summary>
		public string GetKeyName()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetNotAfter();
		}

		/// <summary>
		/// The array comes back exactly as GetPublicBytes returns it. No copy is made on the way
		/// out, unlike the setters, which copy on the way in.
		/// </summary>
		public byte[] GetKeyData()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetPublicBytes();
		}

		/// <summary>
		/// The input is cloned before SetKeyData receives it, and null stays null. SetKeyDataRange
		/// and SetKeyText feed the same engine setter from other input forms.
		/// </summary>
		public void SetKeyData(byte[] p_rgbValue)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetKeyData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The length comes before the start position, both in this method's parameters and in the
		/// StringHelper.SubArray call.
		/// </summary>
		public void SetKeyDataRange(byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetKeyData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The string is turned into bytes by StringHelper.HexToBytes inside the try, so a
		/// PgpException raised during that conversion is wrapped as well.
		/// </summary>
		public void SetKeyText(string p_sHex)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetKeyData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetKeyFormat()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetNotBefore();
		}

		/// <summary>
		/// GetKeyAlias and SetKeyAlias form a pair over the ExtKeyUsage field of the signer-side
		/// object.
		/// </summary>
		public string GetKeyAlias()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetExtKeyUsage();
		}

		public void SetKeyAlias(string p_sValue)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetExtKeyUsage(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetKeyFilePath()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetMd5Fingerprint();
		}

		public string GetKeyContainer()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetCommonName();
		}

		public string GetKeyType()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetPrivateKeyExport();
		}

		public bool IsKeyEncrypted()
		{
			return m_oEngine.IsPlatformSecurityEnabled().HasPrivateKey();
		}

		public string GetKeyProvider()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetPrivateKeyInfo();
		}

		public string GetKeyStorePath()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetPrivateKeyExportXml();
		}

		public string GetKeyStoreAlias()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Uses SetStorePasswordIfOpen rather than the unconditional SetStorePassword that
		/// SetHostName calls.
		/// </summary>
		public void SetKeyPath(string p_sValue)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetStorePasswordIfOpen(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetKeyBits()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetVersion();
		}

		public string GetKeyThumbprint()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetSerialNumber();
		}

		public string GetKeyHash()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetSignature();
		}

		/// <summary>
		/// The certificate-data bytes form a second byte slot beside the key data: GetKeyBytes,
		/// SetKeyBytes, SetKeyBytesRange and SetKeyString use GetCertData and SetCertData rather
		/// than the key-data calls.
		/// </summary>
		public byte[] GetKeyBytes()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetCertData();
		}

		public void SetKeyBytes(byte[] p_rgbValue)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetCertData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetKeyBytesRange(byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetCertData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetKeyString(string p_sHex)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetCertData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetHostName and SetHostName read and write the StorePassword field of the signer-side
		/// object.
		/// </summary>
		public string GetHostName()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetStorePassword();
		}

		public void SetHostName(string p_sValue)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetStorePassword(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Returns the raw store-type code; GetKeyStoreKindName translates it and rejects codes it
		/// does not know.
		/// </summary>
		public int GetKeyStoreKind()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetStoreType();
		}

		/// <summary>
		/// Covers codes 0 to 22 in order and then 99 for AUTO, 24 names in all; 23 to 98 and
		/// negative codes fail as invalid. The same table appears again for the Body, Signature,
		/// Recipient and Reply objects. Each copy must match its setter counterpart so that a name
		/// round-trips, for example PFXBLOB to 3 and back.
		/// </summary>
		public string GetKeyStoreKindName()
		{
			
			try
			{
				int enumCode = GetKeyStoreKind();
				switch(enumCode)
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
					
					// 99 stands apart from the 0 to 22 run; SetKeyStoreKindName maps AUTO back to
					// it.
					case 99:
						return "AUTO";
					default:
						throw new PgpException("The Enum value '" + enumCode.ToString() + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Nothing here checks the code. A value with no name, such as 50, makes
		/// GetKeyStoreKindName throw if the engine keeps it.
		/// </summary>
		public void SetKeyStoreKind(int p_iValue)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetStoreType(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Name form of SetKeyStoreKind. The input is upper-cased, looked up in the same 24-entry
		/// table that GetKeyStoreKindName uses, and stored through SetKeyStoreKind. For example,
		/// pemkey_file becomes PEMKEY_FILE and code 6.
		/// </summary>
		public void SetKeyStoreKindName(string p_sValue)
		{
			
			try
			{
				// Rejected before ToUpper, which would otherwise throw a NullReferenceException
				// outside the PgpException handling.
				if (p_sValue == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(p_sValue.ToUpper())
				{
					
					case ("USER"):
						SetKeyStoreKind(0);
						break;
					
					case ("MACHINE"):
						SetKeyStoreKind(1);
						break;
					
					case ("PFXFILE"):
						SetKeyStoreKind(2);
						break;
					
					case ("PFXBLOB"):
						SetKeyStoreKind(3);
						break;
					
					case ("JKSFILE"):
						SetKeyStoreKind(4);
						break;
					
					case ("JKSBLOB"):
						SetKeyStoreKind(5);
						break;
					
					case ("PEMKEY_FILE"):
						SetKeyStoreKind(6);
						break;
					
					case ("PEMKEY_BLOB"):
						SetKeyStoreKind(7);
						break;
					
					case ("PUBLIC_KEY_FILE"):
						SetKeyStoreKind(8);
						break;
					
					case ("PUBLIC_KEY_BLOB"):
						SetKeyStoreKind(9);
						break;
					
					case ("SSHPUBLIC_KEY_BLOB"):
						SetKeyStoreKind(10);
						break;
					
					case ("P7BFILE"):
						SetKeyStoreKind(11);
						break;
					
					case ("P7BBLOB"):
						SetKeyStoreKind(12);
						break;
					
					case ("SSHPUBLIC_KEY_FILE"):
						SetKeyStoreKind(13);
						break;
					
					case ("PPKFILE"):
						SetKeyStoreKind(14);
						break;
					
					case ("PPKBLOB"):
						SetKeyStoreKind(15);
						break;
					
					case ("XMLFILE"):
						SetKeyStoreKind(16);
						break;
					
					case ("XMLBLOB"):
						SetKeyStoreKind(17);
						break;
					
					case ("JWKFILE"):
						SetKeyStoreKind(18);
						break;
					
					case ("JWKBLOB"):
						SetKeyStoreKind(19);
						break;
					
					case ("SECURITY_KEY"):
						SetKeyStoreKind(20);
						break;
					
					case ("BCFKSFILE"):
						SetKeyStoreKind(21);
						break;
					
					case ("BCFKSBLOB"):
						SetKeyStoreKind(22);
						break;
					
					case ("AUTO"):
						SetKeyStoreKind(99);
						break;
					// Any other name fails here. A failure inside SetKeyStoreKind reaches the
					// caller already wrapped by that method's own catch.
					default:
						throw new PgpException("The Enum string value '" + p_sValue + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetLocalAddress()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetSubjectNameText();
		}

		public void SetKeyStorePath(string p_sValue)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetKeyAlias(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The getters from here to GetKeyStoreFolder are read-only, except for two pairs:
		/// GetKeyStorePort with SetKeyStoreSecret share KeyUsageName, and GetKeyStoreTimeout with
		/// SetKeyStoreTimeout share KeyUsageFlags.
		/// </summary>
		public string GetKeyStoreName()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetSubjectAltNames();
		}

		public string GetKeyStoreUser()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetSubjectKeyHash();
		}

		public string GetKeyStoreDomain()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetSubjectText();
		}

		public string GetKeyStoreHost()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetIssuerHash();
		}

		public string GetKeyStorePort()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetKeyUsageName();
		}

		public void SetKeyStoreSecret(string p_sValue)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetKeyUsageName(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetKeyStoreTimeout()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetKeyUsageFlags();
		}

		public void SetKeyStoreTimeout(int p_iValue)
		{
			
			try
			{
				m_oEngine.IsPlatformSecurityEnabled().SetKeyUsageFlags(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetKeyStoreFolder()
		{
			return m_oEngine.IsPlatformSecurityEnabled().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Forwards the string to SetRawCommand; because the call sits inside the try, a
		/// PgpException from it arrives as a CryptoException.
		/// </summary>
		public void SetLogPath(string p_sData)
		{
			
			try
			{
				m_oEngine.SetRawCommand(p_sData);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public bool IsLogEnabled()
		{
			return m_oEngine.IsConnected();
		}

		/// <summary>
		/// Passes the flag to ConnectInternal, which is a different engine call from the
		/// IsConnected that IsLogEnabled reads.
		/// </summary>
		public void SetLogEnabled(bool p_bValue)
		{
			
			try
			{
				m_oEngine.ConnectInternal(p_bValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetMaxSize and SetMaxSize use the engine's PartEnd value as a long; GetBufferSize and
		/// SetBufferSize further down use PartOffset the same way.
		/// </summary>
		public long GetMaxSize()
		{
			return m_oEngine.GetPartEnd();
		}

		public void SetMaxSize(long p_lValue)
		{
			
			try
			{
				m_oEngine.SetPartEnd(p_lValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Drops the proxy settings object by passing null, while ResetProxy installs a fresh
		/// FirewallSettings instead. The proxy getters and setters below call GetProxySettings on
		/// every use rather than holding the object.
		/// </summary>
		public void ClearProxy()
		{
			
			try
			{
				m_oEngine.SetProxySettings(null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void ResetProxy()
		{
			
			try
			{
				m_oEngine.SetProxySettings(new FirewallSettings());
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The enabled flag is the AutoDetect setting of the proxy object.
		/// </summary>
		public bool IsProxyEnabled()
		{
			return m_oEngine.GetProxySettings().IsAutoDetect();
		}

		public void SetProxyEnabled(bool p_bValue)
		{
			
			try
			{
				m_oEngine.GetProxySettings().SetAutoDetect(p_bValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetProxyType()
		{
			return m_oEngine.GetProxySettings().GetFirewallType();
		}

		/// <summary>
		/// Codes 0 to 3 are contiguous and SOCKS4A sits at 10, so 4 to 9 are rejected. For example,
		/// 10 yields SOCKS4A, while 4 raises a PgpException that leaves as a CryptoException.
		/// </summary>
		public string GetProxyTypeName()
		{
			
			try
			{
				int enumCode = GetProxyType();
				switch(enumCode)
				{
					
					case 0:
						return "NONE";
					
					case 1:
						return "TUNNEL";
					
					case 2:
						return "SOCKS4";
					
					case 3:
						return "SOCKS5";
					
					case 10:
						return "SOCKS4A";
					default:
						throw new PgpException("The Enum value '" + enumCode.ToString() + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetProxyType(int p_iType)
		{
			
			try
			{
				m_oEngine.GetProxySettings().SetFirewallType(p_iType);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Case-insensitive inverse of GetProxyTypeName: socks4a maps to 10, not to the next number
		/// after SOCKS5.
		/// </summary>
		public void SetProxyTypeName(string p_sType)
		{
			
			try
			{
				if (p_sType == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(p_sType.ToUpper())
				{
					
					case ("NONE"):
						SetProxyType(0);
						break;
					
					case ("TUNNEL"):
						SetProxyType(1);
						break;
					
					case ("SOCKS4"):
						SetProxyType(2);
						break;
					
					case ("SOCKS5"):
						SetProxyType(3);
						break;
					
					case ("SOCKS4A"):
						SetProxyType(10);
						break;
					default:
						throw new PgpException("The Enum string value '" + p_sType + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetProxyHost()
		{
			return m_oEngine.GetProxySettings().GetHost();
		}

		public void SetProxyHost(string p_sHost)
		{
			
			try
			{
				m_oEngine.GetProxySettings().SetHost(p_sHost);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetProxyUser and SetProxyUser read and write the proxy object's Password field, while
		/// GetProxyPassword and SetProxyPassword use its User field. Keep each getter with its own
		/// setter.
		/// </summary>
		public string GetProxyUser()
		{
			return m_oEngine.GetProxySettings().GetPassword();
		}

		public void SetProxyUser(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetProxySettings().SetPassword(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetProxyPort()
		{
			return m_oEngine.GetProxySettings().GetPort();
		}

		public void SetProxyPort(int p_iValue)
		{
			
			try
			{
				m_oEngine.GetProxySettings().SetPort(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Reads the User field of the proxy object, which is the field SetProxyPassword writes.
		/// </summary>
		public string GetProxyPassword()
		{
			return m_oEngine.GetProxySettings().GetUser();
		}

		public void SetProxyPassword(string p_sPassword)
		{
			
			try
			{
				m_oEngine.GetProxySettings().SetUser(p_sPassword);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public bool IsConnectionSecure()
		{
			return m_oEngine.IsIdle();
		}

		/// <summary>
		/// The cast to FileTransfer throws InvalidCastException if the engine's runtime type is not
		/// one. This getter has no try, and that exception would not be a PgpException anyway.
		/// </summary>
		public string GetEngineIdentity()
		{
			return ((FileTransfer)m_oEngine).GetRecordFile();
		}

		/// <summary>
		/// GetGreeting and SetUserName share the file-name field that the constructor set to an
		/// empty string.
		/// </summary>
		public string GetGreeting()
		{
			return m_oEngine.GetFileName();
		}

		public void SetUserName(string p_sHost)
		{
			
			try
			{
				m_oEngine.SetFileName(p_sHost);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetDomain and SetDomainName share the LocalHost value, which the constructor does not
		/// set.
		/// </summary>
		public string GetDomain()
		{
			return m_oEngine.GetLocalHost();
		}

		public void SetDomainName(string p_sName)
		{
			
			try
			{
				m_oEngine.SetLocalHost(p_sName);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Returns the current mailbox, which is Inbox until SetInboxName changes it. GetInboxName
		/// reads a different value, the mailbox flags.
		/// </summary>
		public string GetDisplayName()
		{
			return m_oEngine.GetCurrentMailbox();
		}

		public void SetInboxName(string p_sId)
		{
			
			try
			{
				m_oEngine.SetCurrentMailbox(p_sId);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetInboxName()
		{
			return m_oEngine.GetMailboxFlags();
		}

		/// <summary>
		/// GetHeaderCount and the three indexed getters below read the list that GetMailboxes
		/// returns. Each item is cast to TriPartValue, so an element of another type throws
		/// InvalidCastException. An index outside 0 to Count-1 fails in the list's indexer, and
		/// neither failure is converted to a CryptoException.
		/// </summary>
		public int GetHeaderCount()
		{
			return m_oEngine.GetMailboxes().Count;
		}

		/// <summary>
		/// The name is the tertiary part of the item; GetHeaderValue takes the primary part and
		/// GetHeaderRaw the secondary part.
		/// </summary>
		public string GetHeaderName(int index)
		{
			return ((TriPartValue)m_oEngine.GetMailboxes()[index]).GetTertiary();
		}

		public string GetHeaderValue(int index)
		{
			return ((TriPartValue)m_oEngine.GetMailboxes()[index]).GetPrimary();
		}

		public string GetHeaderRaw(int index)
		{
			return ((TriPartValue)m_oEngine.GetMailboxes()[index]).GetSecondary();
		}

		/// <summary>
		/// GetAuthFlags and SetAuthFlags map onto the engine's port value.
		/// </summary>
		public int GetAuthFlags()
		{
			return m_oEngine.GetPort();
		}

		public void SetAuthFlags(int p_iVal)
		{
			
			try
			{
				m_oEngine.SetPort(p_iVal);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetCharset and SetCharset map onto the engine's host value, which the constructor set to
		/// an empty string.
		/// </summary>
		public string GetCharset()
		{
			return m_oEngine.GetHost();
		}

		public void SetCharset(string p_sDkimSelector)
		{
			
			try
			{
				m_oEngine.SetHost(p_sDkimSelector);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Returns the message bytes as the engine holds them; SetSignature, SetSignatureRange and
		/// SetSignatureText all write through SetMessageBytes.
		/// </summary>
		public byte[] GetSignature()
		{
			return m_oEngine.GetMessageBytes();
		}

		/// <summary>
		/// This byte setter hands the array over as it is; no copy is made here.
		/// </summary>
		public void SetSignature(byte[] p_rgbPrivateKey)
		{
			
			try
			{
				m_oEngine.SetMessageBytes(p_rgbPrivateKey);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The slice is taken by StringHelper.SubArray with the length before the start position,
		/// the same order as the parameters.
		/// </summary>
		public void SetSignatureRange(byte[] p_rgbPrivateKey, int p_nLen, int p_nStart)
		{
			
			try
			{
				m_oEngine.SetMessageBytes(StringHelper.SubArray(p_rgbPrivateKey, p_nLen, p_nStart));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The text is turned into bytes with the encoding name the engine reports at the moment of
		/// the call, so the same string can give different bytes under a different encoding.
		/// </summary>
		public void SetSignatureText(string p_strPrivateKey)
		{
			
			try
			{
				m_oEngine.SetMessageBytes(TextEncoder.GetBytes(p_strPrivateKey, m_oEngine.GetEncodingName()));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetBody through IsSent each read one engine value and have no matching setter in this
		/// class.
		/// </summary>
		public string GetBody()
		{
			return m_oEngine.GetTransferEncoding();
		}

		public string GetSubject()
		{
			return m_oEngine.GetContentTypeName();
		}

		public int GetPriority()
		{
			return m_oEngine.GetExists();
		}

		public string GetReplyTo()
		{
			return m_oEngine.GetEnvelopeDate();
		}

		public string GetSender()
		{
			return m_oEngine.GetInternalDate();
		}

		public bool IsSent()
		{
			return m_oEngine.IsWindowsPlatform();
		}

		/// <summary>
		/// GetSaveFolder and SetSaveFolder share the engine's message flags.
		/// </summary>
		public string GetSaveFolder()
		{
			return m_oEngine.GetMessageFlags();
		}

		public void SetSaveFolder(string p_sDkimDomain)
		{
			
			try
			{
				m_oEngine.SetMessageFlags(p_sDkimDomain);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetFolderPath()
		{
			return m_oEngine.GetFromList();
		}

		/// <summary>
		/// The custom header operations work on the list that GetHeaderFields returns. RemoveAt,
		/// Clear and Add are called outside any try block, so their exceptions are not wrapped.
		/// </summary>
		public void RemoveCustomHeader(int index)
		{
			m_oEngine.GetHeaderFields().RemoveAt(index);
		}

		public void ClearCustomHeaders()
		{
			m_oEngine.GetHeaderFields().Clear();
		}

		/// <summary>
		/// Adds an entry built with no arguments; its name and value are then filled by index
		/// through SetCustomHeaderName and SetCustomHeaderValue.
		/// </summary>
		public void AddCustomHeader()
		{
			m_oEngine.GetHeaderFields().Add(new TextAccumulator());
		}

		public void AddCustomHeaderValue(string p_sName, string p_sValue)
		{
			// Adds an entry that already holds the given name and value.
			m_oEngine.GetHeaderFields().Add(new TextAccumulator(p_sName, p_sValue));
		}

		public int GetCustomHeaderCount()
		{
			return m_oEngine.GetHeaderFields().Count;
		}

		/// <summary>
		/// The name is the entry's prefix and the value is its content. Each entry is cast to
		/// TextAccumulator, so an element of another type throws InvalidCastException.
		/// </summary>
		public string GetCustomHeaderName(int index)
		{
			return ((TextAccumulator)m_oEngine.GetHeaderFields()[index]).GetPrefix();
		}

		/// <summary>
		/// Only a PgpException from SetPrefix is converted; a bad index or a failed cast leaves as
		/// its own exception type.
		/// </summary>
		public void SetCustomHeaderName(int p_nRow, string p_sName)
		{
			
			try
			{
				((TextAccumulator)m_oEngine.GetHeaderFields()[p_nRow]).SetPrefix(p_sName);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetCustomHeaderValue(int index)
		{
			return ((TextAccumulator)m_oEngine.GetHeaderFields()[index]).GetContent();
		}

		public void SetCustomHeaderValue(int p_nRow, string p_sValue)
		{
			
			try
			{
				((TextAccumulator)m_oEngine.GetHeaderFields()[p_nRow]).SetContent(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetReference reads GetHeaders, while SetReference writes through SetEnvelopeHeaders.
		/// </summary>
		public string GetReference()
		{
			return m_oEngine.GetHeaders();
		}

		public void SetReference(string p_sSource)
		{
			
			try
			{
				m_oEngine.SetEnvelopeHeaders(p_sSource);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetMessageId()
		{
			return m_oEngine.GetMessageUid();
		}

		/// <summary>
		/// The attachment getters read the list that GetGmailMessages returns and cast each item to
		/// RecordInfo; they are read-only and do not wrap exceptions.
		/// </summary>
		public int GetAttachmentCount()
		{
			return m_oEngine.GetGmailMessages().Count;
		}

		/// <summary>
		/// The name comes from the item's Kind field. Type, file name, charset, length and encoding
		/// come from Hash, Owner, Name, Size and Path in turn.
		/// </summary>
		public string GetAttachmentName(int index)
		{
			return ((RecordInfo)m_oEngine.GetGmailMessages()[index]).GetKind();
		}

		public string GetAttachmentType(int index)
		{
			return ((RecordInfo)m_oEngine.GetGmailMessages()[index]).GetHash();
		}

		public string GetAttachmentFileName(int index)
		{
			return ((RecordInfo)m_oEngine.GetGmailMessages()[index]).GetOwner();
		}

		public string GetAttachmentCharset(int index)
		{
			return ((RecordInfo)m_oEngine.GetGmailMessages()[index]).GetName();
		}

		public long GetAttachmentLength(int index)
		{
			return ((RecordInfo)m_oEngine.GetGmailMessages()[index]).GetSize();
		}

		public string GetAttachmentEncoding(int index)
		{
			return ((RecordInfo)m_oEngine.GetGmailMessages()[index]).GetPath();
		}

		/// <summary>
		/// GetDate and GetRawDate read two separate engine values: InReplyTo and the envelope
		/// message ID value.
		/// </summary>
		public string GetDate()
		{
			return m_oEngine.GetInReplyTo();
		}

		public string GetRawDate()
		{
			return m_oEngine.GetEnvelopeMessageIdValue();
		}

		/// <summary>
		/// The part getters index the list that GetAttachmentParts returns and cast each item to
		/// EntryInfo; this class has no setters for parts.
		/// </summary>
		public int GetPartCount()
		{
			return m_oEngine.GetAttachmentParts().Count;
		}

		/// <summary>
		/// Name, type, encoding, ID, file name, description, content ID and location come from the
		/// Extra, Title, Tag, Author, Version, Id, Source and Notes fields, in that order.
		/// </summary>
		public string GetPartName(int index)
		{
			return ((EntryInfo)m_oEngine.GetAttachmentParts()[index]).GetExtra();
		}

		public string GetPartType(int index)
		{
			return ((EntryInfo)m_oEngine.GetAttachmentParts()[index]).GetTitle();
		}

		public string GetPartEncoding(int index)
		{
			return ((EntryInfo)m_oEngine.GetAttachmentParts()[index]).GetTag();
		}

		public string GetPartId(int index)
		{
			return ((EntryInfo)m_oEngine.GetAttachmentParts()[index]).GetAuthor();
		}

		public string GetPartFileName(int index)
		{
			return ((EntryInfo)m_oEngine.GetAttachmentParts()[index]).GetVersion();
		}

		public string GetPartDescription(int index)
		{
			return ((EntryInfo)m_oEngine.GetAttachmentParts()[index]).GetId();
		}

		public string GetPartContentId(int index)
		{
			return ((EntryInfo)m_oEngine.GetAttachmentParts()[index]).GetSource();
		}

		public string GetPartLocation(int index)
		{
			return ((EntryInfo)m_oEngine.GetAttachmentParts()[index]).GetNotes();
		}

		/// <summary>
		/// The size is the long Timestamp field of the entry.
		/// </summary>
		public long GetPartSize(int index)
		{
			return ((EntryInfo)m_oEngine.GetAttachmentParts()[index]).GetTimestamp();
		}

		/// <summary>
		/// Flag rows live in the list that GetRecipients returns, each cast to NamedReference. Rows
		/// are addressed by index and can be changed in place, but no method here adds or removes
		/// them.
		/// </summary>
		public int GetFlagCount()
		{
			return m_oEngine.GetRecipients().Count;
		}

		/// <summary>
		/// Name, value, text and index map to the Address, Label, Comment and Kind fields of the
		/// row.
		/// </summary>
		public string GetFlagName(int index)
		{
			return ((NamedReference)m_oEngine.GetRecipients()[index]).GetAddress();
		}

		public void SetFlagName(int p_nRow, string p_sValue)
		{
			
			try
			{
				((NamedReference)m_oEngine.GetRecipients()[p_nRow]).SetAddress(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetFlagValue(int index)
		{
			return ((NamedReference)m_oEngine.GetRecipients()[index]).GetLabel();
		}

		public void SetFlagValue(int p_nRow, string p_sValue)
		{
			
			try
			{
				((NamedReference)m_oEngine.GetRecipients()[p_nRow]).SetLabel(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetFlagText(int index)
		{
			return ((NamedReference)m_oEngine.GetRecipients()[index]).GetComment();
		}

		public void SetFlagText(int p_nRow, string p_sValue)
		{
			
			try
			{
				((NamedReference)m_oEngine.GetRecipients()[p_nRow]).SetComment(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetFlagIndex(int index)
		{
			return ((NamedReference)m_oEngine.GetRecipients()[index]).GetKind();
		}

		/// <summary>
		/// Kind is the only int field of a flag row; as with the other row setters, only a
		/// PgpException from it is wrapped.
		/// </summary>
		public void SetFlagIndex(int p_nRow, int p_dValue)
		{
			
			try
			{
				((NamedReference)m_oEngine.GetRecipients()[p_nRow]).SetKind(p_dValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetUid and GetUidl return the engine's reply-to list and sender list values.
		/// </summary>
		public string GetUid()
		{
			return m_oEngine.GetReplyToList();
		}

		public string GetUidl()
		{
			return m_oEngine.GetSenderList();
		}

		/// <summary>
		/// GetStatusText and SetCommandTag share the message set, which starts empty.
		/// </summary>
		public string GetStatusText()
		{
			return m_oEngine.GetMessageSet();
		}

		public void SetCommandTag(string p_sPass)
		{
			
			try
			{
				m_oEngine.SetMessageSet(p_sPass);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// IsConnected returns the bool that GetAbsoluteTimeout provides.
		/// </summary>
		public bool IsConnected()
		{
			return m_oEngine.GetAbsoluteTimeout();
		}

		public long GetMessageSize()
		{
			return m_oEngine.GetMessageSize();
		}

		/// <summary>
		/// GetRawHeaders returns the engine's subject value.
		/// </summary>
		public string GetRawHeaders()
		{
			return m_oEngine.GetSubject();
		}

		/// <summary>
		/// GetCommandResponse and SetCommandText share the engine's message data.
		/// </summary>
		public string GetCommandResponse()
		{
			return m_oEngine.GetMessageData();
		}

		public void SetCommandText(string p_sPassword)
		{
			
			try
			{
				m_oEngine.SetMessageData(p_sPassword);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public bool IsCompleted()
		{
			return m_oEngine.IsOverwriteEnabled();
		}

		public void SetCompleted(bool p_bValue)
		{
			
			try
			{
				m_oEngine.SetOverwrite(p_bValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetResultText()
		{
			return m_oEngine.GetPassword();
		}

		public void SetResultText(string p_sDataFilter)
		{
			
			try
			{
				m_oEngine.SetPassword(p_sDataFilter);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// IsBusy and SetBusy share the engine's peek flag.
		/// </summary>
		public bool IsBusy()
		{
			return m_oEngine.IsPeekEnabled();
		}

		public void SetBusy(bool p_bValue)
		{
			
			try
			{
				m_oEngine.SetPeekEnabled(p_bValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// This is the engine's recent count, not the 60-second value set in the constructor; that
		/// one is GetTimeoutSeconds.
		/// </summary>
		public int GetTimeout()
		{
			return m_oEngine.GetRecentCount();
		}

		/// <summary>
		/// Removes the object behind SetCertificate by passing null. The Body accessors from
		/// GetBodyText to GetBodyStoreFolder act on the object that GetSynchronizeEvents returns,
		/// fetched again on every call.
		/// </summary>
		public void ClearAttachmentData()
		{
			
			try
			{
				m_oEngine.SetCertificate(null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Installs an empty CertificateManager2 built with no arguments.
		/// </summary>
		public void ResetAttachmentData()
		{
			
			try
			{
				m_oEngine.SetCertificate(new CertificateManager2());
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Each method from here to AddAttachmentBytesPair builds one CertificateManager2 and
		/// passes it to SetCertificate. They take the same argument lists, and make the same
		/// byte-array copies, as the SetCertificate signer overloads above.
		/// </summary>
		public void AddAttachmentText(string p_sValue)
		{
			
			try
			{
				m_oEngine.SetCertificate(new CertificateManager2(p_sValue));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The data is cloned, so the caller's array stays independent of the stored object.
		/// </summary>
		public void AddAttachmentBytes(byte[] p_rgbData)
		{
			
			try
			{
				m_oEngine.SetCertificate(new CertificateManager2((((System.Array)p_rgbData) != null) ? ((byte[])((System.Array)p_rgbData).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void AddAttachment(int p_flags, string p_sHost, string p_sLogin, string p_sPassword)
		{
			
			try
			{
				m_oEngine.SetCertificate(new CertificateManager2(p_flags, p_sHost, p_sLogin, p_sPassword));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void AddAttachmentFull(int p_flags, string p_sHost, string p_sLogin, string p_sPassword, string p_sDomain)
		{
			
			try
			{
				m_oEngine.SetCertificate(new CertificateManager2(p_flags, p_sHost, p_sLogin, p_sPassword, p_sDomain));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void AddAttachmentWithBytes(int p_flags, string p_sHost, string p_sLogin, byte[] p_rgbPassword)
		{
			
			try
			{
				m_oEngine.SetCertificate(new CertificateManager2(p_flags, p_sHost, p_sLogin, (((System.Array)p_rgbPassword) != null) ? ((byte[])((System.Array)p_rgbPassword).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void AddAttachmentBytesNamed(int p_flags, byte[] p_rgbHost, string p_sLogin, string p_sPassword)
		{
			
			try
			{
				m_oEngine.SetCertificate(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, p_sPassword));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void AddAttachmentBytesFull(int p_flags, byte[] p_rgbHost, string p_sLogin, string p_sPassword, string p_sDomain)
		{
			
			try
			{
				m_oEngine.SetCertificate(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, p_sPassword, p_sDomain));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void AddAttachmentBytesPair(int p_flags, byte[] p_rgbHost, string p_sLogin, byte[] p_rgbPassword)
		{
			
			try
			{
				m_oEngine.SetCertificate(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, (((System.Array)p_rgbPassword) != null) ? ((byte[])((System.Array)p_rgbPassword).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The Body getters and setters mirror the Key group call for call, but on
		/// GetSynchronizeEvents instead of IsPlatformSecurityEnabled.
		/// </summary>
		public string GetBodyText()
		{
			return m_oEngine.GetSynchronizeEvents().GetNotAfter();
		}

		public byte[] GetBodyBytes()
		{
			return m_oEngine.GetSynchronizeEvents().GetPublicBytes();
		}

		/// <summary>
		/// Input is cloned before SetKeyData, and null goes through as null.
		/// </summary>
		public void SetBodyBytes(byte[] p_rgbValue)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetKeyData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Length before start position, then the slice goes to SetKeyData on the body object.
		/// </summary>
		public void SetBodyBytesRange(byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetKeyData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Hex text is converted by StringHelper.HexToBytes inside the try, so a PgpException
		/// raised while converting is wrapped too.
		/// </summary>
		public void SetBodyTextValue(string p_sHex)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetKeyData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetBodyIndicator()
		{
			return m_oEngine.GetSynchronizeEvents().GetNotBefore();
		}

		public string GetBodyName()
		{
			return m_oEngine.GetSynchronizeEvents().GetExtKeyUsage();
		}

		public void SetBodyName(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetExtKeyUsage(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetBodyFilePath()
		{
			return m_oEngine.GetSynchronizeEvents().GetMd5Fingerprint();
		}

		public string GetBodyContainer()
		{
			return m_oEngine.GetSynchronizeEvents().GetCommonName();
		}

		public string GetBodyType()
		{
			return m_oEngine.GetSynchronizeEvents().GetPrivateKeyExport();
		}

		public bool IsBodyEncrypted()
		{
			return m_oEngine.GetSynchronizeEvents().HasPrivateKey();
		}

		public string GetBodyProvider()
		{
			return m_oEngine.GetSynchronizeEvents().GetPrivateKeyInfo();
		}

		public string GetBodyStorePath()
		{
			return m_oEngine.GetSynchronizeEvents().GetPrivateKeyExportXml();
		}

		public string GetBodyStoreAlias()
		{
			return m_oEngine.GetSynchronizeEvents().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Uses the conditional SetStorePasswordIfOpen, unlike SetBodyHostName, which calls
		/// SetStorePassword.
		/// </summary>
		public void SetBodyPath(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetStorePasswordIfOpen(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetBodyBits()
		{
			return m_oEngine.GetSynchronizeEvents().GetVersion();
		}

		public string GetBodyThumbprint()
		{
			return m_oEngine.GetSynchronizeEvents().GetSerialNumber();
		}

		public string GetBodyHash()
		{
			return m_oEngine.GetSynchronizeEvents().GetSignature();
		}

		/// <summary>
		/// Certificate-data slot of the body object, separate from the key-data calls used by
		/// GetBodyBytes.
		/// </summary>
		public byte[] GetBodyRawBytes()
		{
			return m_oEngine.GetSynchronizeEvents().GetCertData();
		}

		public void SetBodyRawBytes(byte[] p_rgbValue)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetCertData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetBodyRawRange(byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetCertData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetBodyRawString(string p_sHex)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetCertData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetBodyHostName()
		{
			return m_oEngine.GetSynchronizeEvents().GetStorePassword();
		}

		public void SetBodyHostName(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetStorePassword(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Raw store-type code; the name table in GetBodyKindName is the same 24-entry table as in
		/// the Key group.
		/// </summary>
		public int GetBodyKind()
		{
			return m_oEngine.GetSynchronizeEvents().GetStoreType();
		}

		/// <summary>
		/// 99 maps to AUTO, and codes other than 0 to 22 and 99 fail, exactly as in
		/// GetKeyStoreKindName.
		/// </summary>
		public string GetBodyKindName()
		{
			
			try
			{
				int enumCode = GetBodyKind();
				switch(enumCode)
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
					
					case 99:
						return "AUTO";
					default:
						throw new PgpException("The Enum value '" + enumCode.ToString() + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// No validation happens here; the name form below restricts input to the 24 known names.
		/// </summary>
		public void SetBodyKind(int p_iValue)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetStoreType(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Upper-cases the input, so jwkblob selects 19. Null and unknown names raise a
		/// PgpException that is rethrown as a CryptoException.
		/// </summary>
		public void SetBodyKindName(string p_sValue)
		{
			
			try
			{
				if (p_sValue == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(p_sValue.ToUpper())
				{
					
					case ("USER"):
						SetBodyKind(0);
						break;
					
					case ("MACHINE"):
						SetBodyKind(1);
						break;
					
					case ("PFXFILE"):
						SetBodyKind(2);
						break;
					
					case ("PFXBLOB"):
						SetBodyKind(3);
						break;
					
					case ("JKSFILE"):
						SetBodyKind(4);
						break;
					
					case ("JKSBLOB"):
						SetBodyKind(5);
						break;
					
					case ("PEMKEY_FILE"):
						SetBodyKind(6);
						break;
					
					case ("PEMKEY_BLOB"):
						SetBodyKind(7);
						break;
					
					case ("PUBLIC_KEY_FILE"):
						SetBodyKind(8);
						break;
					
					case ("PUBLIC_KEY_BLOB"):
						SetBodyKind(9);
						break;
					
					case ("SSHPUBLIC_KEY_BLOB"):
						SetBodyKind(10);
						break;
					
					case ("P7BFILE"):
						SetBodyKind(11);
						break;
					
					case ("P7BBLOB"):
						SetBodyKind(12);
						break;
					
					case ("SSHPUBLIC_KEY_FILE"):
						SetBodyKind(13);
						break;
					
					case ("PPKFILE"):
						SetBodyKind(14);
						break;
					
					case ("PPKBLOB"):
						SetBodyKind(15);
						break;
					
					case ("XMLFILE"):
						SetBodyKind(16);
						break;
					
					case ("XMLBLOB"):
						SetBodyKind(17);
						break;
					
					case ("JWKFILE"):
						SetBodyKind(18);
						break;
					
					case ("JWKBLOB"):
						SetBodyKind(19);
						break;
					
					case ("SECURITY_KEY"):
						SetBodyKind(20);
						break;
					
					case ("BCFKSFILE"):
						SetBodyKind(21);
						break;
					
					case ("BCFKSBLOB"):
						SetBodyKind(22);
						break;
					
					case ("AUTO"):
						SetBodyKind(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + p_sValue + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetBodyLocalAddress()
		{
			return m_oEngine.GetSynchronizeEvents().GetSubjectNameText();
		}

		public void SetBodyStorePath(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetKeyAlias(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The body fields from here to GetBodyStoreFolder are read-only, apart from the
		/// KeyUsageName pair (GetBodyStorePort with SetBodyStoreSecret) and the KeyUsageFlags pair
		/// (GetBodyStoreTimeout with SetBodyStoreTimeout).
		/// </summary>
		public string GetBodyStoreName()
		{
			return m_oEngine.GetSynchronizeEvents().GetSubjectAltNames();
		}

		public string GetBodyStoreUser()
		{
			return m_oEngine.GetSynchronizeEvents().GetSubjectKeyHash();
		}

		public string GetBodyStoreDomain()
		{
			return m_oEngine.GetSynchronizeEvents().GetSubjectText();
		}

		public string GetBodyStoreHost()
		{
			return m_oEngine.GetSynchronizeEvents().GetIssuerHash();
		}

		public string GetBodyStorePort()
		{
			return m_oEngine.GetSynchronizeEvents().GetKeyUsageName();
		}

		public void SetBodyStoreSecret(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetKeyUsageName(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetBodyStoreTimeout()
		{
			return m_oEngine.GetSynchronizeEvents().GetKeyUsageFlags();
		}

		public void SetBodyStoreTimeout(int p_iValue)
		{
			
			try
			{
				m_oEngine.GetSynchronizeEvents().SetKeyUsageFlags(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetBodyStoreFolder()
		{
			return m_oEngine.GetSynchronizeEvents().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The indexed accessors below work on the list that AttachCurrentThread returns and cast
		/// each item to CertificateManager2. An index outside 0 to Count-1 fails in the list
		/// itself, and that failure is not wrapped.
		/// </summary>
		public int GetAttachmentsCount()
		{
			return m_oEngine.AttachCurrentThread().Count;
		}

		public string GetAttachmentTextAt(int index)
		{
			// Same field that GetKeyName reads, taken from one list entry instead of from the
			// signer-side object.
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetNotAfter();
		}

		public byte[] GetAttachmentBytesAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetPublicBytes();
		}

		/// <summary>
		/// Turns the entry's public bytes into text with the encoding name the engine reports at
		/// that moment. Unlike the plain getters, it sits in a try, so a PgpException from decoding
		/// comes out as a CryptoException.
		/// </summary>
		public string GetAttachmentDecryptedAt(int index)
		{
			
			try
			{
				return TextEncoder.GetString(((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetPublicBytes(), m_oEngine.GetEncodingName());
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Clones the input before writing it into the chosen entry; a null array stays null.
		/// </summary>
		public void SetAttachmentBytesAt(int index, byte[] p_rgbValue)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetKeyData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Slice with the length before the start, then written into the entry at the given index.
		/// </summary>
		public void SetAttachmentBytesRangeAt(int index, byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetKeyData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Hex text is converted by StringHelper.HexToBytes and written into the entry's key data.
		/// </summary>
		public void SetAttachmentTextAt(int index, string p_sHex)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetKeyData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetAttachmentIndicatorAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetNotBefore();
		}

		public string GetAttachmentNameAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetExtKeyUsage();
		}

		public void SetAttachmentNameAt(int index, string p_sValue)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetExtKeyUsage(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetAttachmentFilePathAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetMd5Fingerprint();
		}

		public string GetAttachmentContainerAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetCommonName();
		}

		public string GetAttachmentTypeAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetPrivateKeyExport();
		}

		public bool IsAttachmentEncryptedAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).HasPrivateKey();
		}

		public string GetAttachmentProviderAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetPrivateKeyInfo();
		}

		public string GetAttachmentStorePathAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetPrivateKeyExportXml();
		}

		public string GetAttachmentStoreAliasAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetKeyAlgorithmName();
		}

		/// <summary>
		/// Calls SetStorePasswordIfOpen on the entry, while SetAttachmentStoreAliasAt below calls
		/// the unconditional SetStorePassword.
		/// </summary>
		public void SetAttachmentPathAt(int index, string p_sValue)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetStorePasswordIfOpen(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetAttachmentBitsAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetVersion();
		}

		public string GetAttachmentLengthAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetSerialNumber();
		}

		public string GetAttachmentEncodingAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetSignature();
		}

		public byte[] GetAttachmentRawAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetCertData();
		}

		/// <summary>
		/// Same decoding as GetAttachmentDecryptedAt, applied to the certificate-data bytes instead
		/// of the public bytes.
		/// </summary>
		public string GetAttachmentRawDecryptedAt(int index)
		{
			
			try
			{
				return TextEncoder.GetString(((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetCertData(), m_oEngine.GetEncodingName());
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetAttachmentRawAt(int index, byte[] p_rgbValue)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetCertData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetAttachmentRawRangeAt(int index, byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetCertData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetAttachmentRawTextAt(int index, string p_sHex)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetCertData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetAttachmentHostAt reads the StorePassword field that SetAttachmentStoreAliasAt writes.
		/// </summary>
		public string GetAttachmentHostAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetStorePassword();
		}

		public void SetAttachmentStoreAliasAt(int index, string p_sValue)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetStorePassword(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The store-type code of an entry is read here and written by SetAttachmentBitsAt; list
		/// entries have no name table.
		/// </summary>
		public int GetAttachmentKindAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetStoreType();
		}

		public void SetAttachmentBitsAt(int index, int p_iValue)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetStoreType(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetAttachmentLocalAddressAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetSubjectNameText();
		}

		/// <summary>
		/// Writes the entry's KeyAlias field through SetKeyAlias.
		/// </summary>
		public void SetAttachmentKindNameAt(int index, string p_sValue)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetKeyAlias(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetAttachmentStoreNameAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetSubjectAltNames();
		}

		public string GetAttachmentStoreNameUserAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetSubjectKeyHash();
		}

		public string GetAttachmentStoreDomainAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetSubjectText();
		}

		public string GetAttachmentStoreHostAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetIssuerHash();
		}

		public string GetAttachmentStorePortAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetKeyUsageName();
		}

		/// <summary>
		/// Pairs with GetAttachmentStorePortAt over the KeyUsageName field.
		/// </summary>
		public void SetAttachmentStoreSecretAt(int index, string p_sValue)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetKeyUsageName(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetAttachmentStoreTimeoutAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetKeyUsageFlags();
		}

		/// <summary>
		/// Pairs with GetAttachmentStoreTimeoutAt over the KeyUsageFlags field.
		/// </summary>
		public void SetAttachmentStoreTimeoutAt(int index, int p_iValue)
		{
			
			try
			{
				((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).SetKeyUsageFlags(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetAttachmentStoreFolderAt(int index)
		{
			return ((CertificateManager2)m_oEngine.AttachCurrentThread()[index]).GetSignatureAlgorithm();
		}

		/// <summary>
		/// Returns GetActiveThread, while SetPrimaryBody writes through DecodeCharset, the call the
		/// constructor uses for its SHA256 default.
		/// </summary>
		public string GetPrimaryBody()
		{
			return m_oEngine.GetActiveThread();
		}

		public void SetPrimaryBody(string p_sValue)
		{
			
			try
			{
				m_oEngine.DecodeCharset(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The sort criteria start empty, as set in the constructor.
		/// </summary>
		public string GetPrimaryBodyText()
		{
			return m_oEngine.GetSortCriteria();
		}

		public void SetPrimaryBodyText(string p_sValue)
		{
			
			try
			{
				m_oEngine.SetSortCriteria(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void ClearPrimaryPart()
		{
			
			try
			{
				// Clears the trusted certificate. GetTrustedCertificate callers may then receive
				// null.
				m_oEngine.SetTrustedCertificate(null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Installs an empty CertificateManager2 as the trusted certificate. The overloads below
		/// build the object the same way as the signer and SetCertificate overloads, cloning any
		/// byte arrays.
		/// </summary>
		public void ResetPrimaryPart()
		{
			
			try
			{
				m_oEngine.SetTrustedCertificate(new CertificateManager2());
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetPrimaryPartText(string p_sValue)
		{
			
			try
			{
				m_oEngine.SetTrustedCertificate(new CertificateManager2(p_sValue));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The data array is cloned, so the trusted certificate keeps its own copy.
		/// </summary>
		public void SetPrimaryPartBytes(byte[] p_rgbData)
		{
			
			try
			{
				m_oEngine.SetTrustedCertificate(new CertificateManager2((((System.Array)p_rgbData) != null) ? ((byte[])((System.Array)p_rgbData).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetPrimaryPartAttachment(int p_flags, string p_sHost, string p_sLogin, string p_sPassword)
		{
			
			try
			{
				m_oEngine.SetTrustedCertificate(new CertificateManager2(p_flags, p_sHost, p_sLogin, p_sPassword));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetPrimaryPartAttachmentFull(int p_flags, string p_sHost, string p_sLogin, string p_sPassword, string p_sDomain)
		{
			
			try
			{
				m_oEngine.SetTrustedCertificate(new CertificateManager2(p_flags, p_sHost, p_sLogin, p_sPassword, p_sDomain));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetPrimaryPartAttachmentBytes(int p_flags, string p_sHost, string p_sLogin, byte[] p_rgbPassword)
		{
			
			try
			{
				m_oEngine.SetTrustedCertificate(new CertificateManager2(p_flags, p_sHost, p_sLogin, (((System.Array)p_rgbPassword) != null) ? ((byte[])((System.Array)p_rgbPassword).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetPrimaryPartBytesNamed(int p_flags, byte[] p_rgbHost, string p_sLogin, string p_sPassword)
		{
			
			try
			{
				m_oEngine.SetTrustedCertificate(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, p_sPassword));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetPrimaryPartBytesFull(int p_flags, byte[] p_rgbHost, string p_sLogin, string p_sPassword, string p_sDomain)
		{
			
			try
			{
				m_oEngine.SetTrustedCertificate(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, p_sPassword, p_sDomain));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetPrimaryPartBytesPair(int p_flags, byte[] p_rgbHost, string p_sLogin, byte[] p_rgbPassword)
		{
			
			try
			{
				m_oEngine.SetTrustedCertificate(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, (((System.Array)p_rgbPassword) != null) ? ((byte[])((System.Array)p_rgbPassword).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetSignatureText()
		{
			// GetTrustedCertificate returns the object behind every Signature getter and setter
			// from here to GetSignatureStoreFolder.
			return m_oEngine.GetTrustedCertificate().GetNotAfter();
		}

		/// <summary>
		/// Returned as is: the caller receives the array GetPublicBytes hands back, with no copy
		/// taken here.
		/// </summary>
		public byte[] GetSignatureBytes()
		{
			return m_oEngine.GetTrustedCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Cloned before SetKeyData; a null argument is forwarded as null.
		/// </summary>
		public void SetSignatureBytesValue(byte[] p_rgbValue)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetKeyData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetSignatureRangeValue(byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetKeyData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetSignatureTextValue(string p_sHex)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetKeyData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetSignatureIndicator()
		{
			return m_oEngine.GetTrustedCertificate().GetNotBefore();
		}

		public string GetSignatureName()
		{
			return m_oEngine.GetTrustedCertificate().GetExtKeyUsage();
		}

		public void SetSignatureNameValue(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetExtKeyUsage(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetSignaturePath()
		{
			return m_oEngine.GetTrustedCertificate().GetMd5Fingerprint();
		}

		public string GetSignatureContainer()
		{
			return m_oEngine.GetTrustedCertificate().GetCommonName();
		}

		public string GetSignatureType()
		{
			return m_oEngine.GetTrustedCertificate().GetPrivateKeyExport();
		}

		public bool IsSignatureEncrypted()
		{
			return m_oEngine.GetTrustedCertificate().HasPrivateKey();
		}

		public string GetSignatureProvider()
		{
			return m_oEngine.GetTrustedCertificate().GetPrivateKeyInfo();
		}

		public string GetSignatureStorePath()
		{
			return m_oEngine.GetTrustedCertificate().GetPrivateKeyExportXml();
		}

		public string GetSignatureStoreAlias()
		{
			return m_oEngine.GetTrustedCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Conditional store-password write, in contrast to SetSignatureHost below, which calls
		/// SetStorePassword.
		/// </summary>
		public void SetSignaturePath(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetStorePasswordIfOpen(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetSignatureBits()
		{
			return m_oEngine.GetTrustedCertificate().GetVersion();
		}

		public string GetSignatureLength()
		{
			return m_oEngine.GetTrustedCertificate().GetSerialNumber();
		}

		public string GetSignatureEncoding()
		{
			return m_oEngine.GetTrustedCertificate().GetSignature();
		}

		public byte[] GetSignatureRaw()
		{
			return m_oEngine.GetTrustedCertificate().GetCertData();
		}

		public void SetSignatureRaw(byte[] p_rgbValue)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetCertData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetSignatureRawRange(byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetCertData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetSignatureRawText(string p_sHex)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetCertData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetSignatureHost()
		{
			return m_oEngine.GetTrustedCertificate().GetStorePassword();
		}

		public void SetSignatureHost(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetStorePassword(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Raw store-type code of the trusted certificate, translated by the table in
		/// GetSignatureKindName.
		/// </summary>
		public int GetSignatureKind()
		{
			return m_oEngine.GetTrustedCertificate().GetStoreType();
		}

		/// <summary>
		/// Same 24-entry table as for the other certificate objects. For example, 11 yields P7BFILE
		/// and 99 yields AUTO, and any other code becomes a CryptoException.
		/// </summary>
		public string GetSignatureKindName()
		{
			
			try
			{
				int enumCode = GetSignatureKind();
				switch(enumCode)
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
					
					case 99:
						return "AUTO";
					default:
						throw new PgpException("The Enum value '" + enumCode.ToString() + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetSignatureKind(int p_iValue)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetStoreType(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Named input is matched after upper-casing, so xmlfile selects 16.
		/// </summary>
		public void SetSignatureKindValue(string p_sValue)
		{
			
			try
			{
				if (p_sValue == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(p_sValue.ToUpper())
				{
					
					case ("USER"):
						SetSignatureKind(0);
						break;
					
					case ("MACHINE"):
						SetSignatureKind(1);
						break;
					
					case ("PFXFILE"):
						SetSignatureKind(2);
						break;
					
					case ("PFXBLOB"):
						SetSignatureKind(3);
						break;
					
					case ("JKSFILE"):
						SetSignatureKind(4);
						break;
					
					case ("JKSBLOB"):
						SetSignatureKind(5);
						break;
					
					case ("PEMKEY_FILE"):
						SetSignatureKind(6);
						break;
					
					case ("PEMKEY_BLOB"):
						SetSignatureKind(7);
						break;
					
					case ("PUBLIC_KEY_FILE"):
						SetSignatureKind(8);
						break;
					
					case ("PUBLIC_KEY_BLOB"):
						SetSignatureKind(9);
						break;
					
					case ("SSHPUBLIC_KEY_BLOB"):
						SetSignatureKind(10);
						break;
					
					case ("P7BFILE"):
						SetSignatureKind(11);
						break;
					
					case ("P7BBLOB"):
						SetSignatureKind(12);
						break;
					
					case ("SSHPUBLIC_KEY_FILE"):
						SetSignatureKind(13);
						break;
					
					case ("PPKFILE"):
						SetSignatureKind(14);
						break;
					
					case ("PPKBLOB"):
						SetSignatureKind(15);
						break;
					
					case ("XMLFILE"):
						SetSignatureKind(16);
						break;
					
					case ("XMLBLOB"):
						SetSignatureKind(17);
						break;
					
					case ("JWKFILE"):
						SetSignatureKind(18);
						break;
					
					case ("JWKBLOB"):
						SetSignatureKind(19);
						break;
					
					case ("SECURITY_KEY"):
						SetSignatureKind(20);
						break;
					
					case ("BCFKSFILE"):
						SetSignatureKind(21);
						break;
					
					case ("BCFKSBLOB"):
						SetSignatureKind(22);
						break;
					
					case ("AUTO"):
						SetSignatureKind(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + p_sValue + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetSignatureLocalAddress()
		{
			return m_oEngine.GetTrustedCertificate().GetSubjectNameText();
		}

		public void SetSignatureStorePath(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetKeyAlias(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetSignatureStoreName()
		{
			return m_oEngine.GetTrustedCertificate().GetSubjectAltNames();
		}

		public string GetSignatureStoreUser()
		{
			return m_oEngine.GetTrustedCertificate().GetSubjectKeyHash();
		}

		public string GetSignatureStoreDomain()
		{
			return m_oEngine.GetTrustedCertificate().GetSubjectText();
		}

		public string GetSignatureStoreHost()
		{
			return m_oEngine.GetTrustedCertificate().GetIssuerHash();
		}

		public string GetSignatureStorePort()
		{
			return m_oEngine.GetTrustedCertificate().GetKeyUsageName();
		}

		public void SetSignatureStoreSecret(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetKeyUsageName(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetSignatureStoreTimeout()
		{
			return m_oEngine.GetTrustedCertificate().GetKeyUsageFlags();
		}

		public void SetSignatureStoreTimeout(int p_iValue)
		{
			
			try
			{
				m_oEngine.GetTrustedCertificate().SetKeyUsageFlags(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetSignatureStoreFolder()
		{
			return m_oEngine.GetTrustedCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Clears the server certificate by passing null. The Recipient accessors from
		/// GetRecipientText to GetRecipientStoreFolder act on the object that GetServerCertificate
		/// returns, fetched on every call.
		/// </summary>
		public void ClearRecipient()
		{
			
			try
			{
				m_oEngine.SetServerCertificate(null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Installs an empty CertificateManager2 as the server certificate.
		/// </summary>
		public void ResetRecipient()
		{
			
			try
			{
				m_oEngine.SetServerCertificate(new CertificateManager2());
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipient(string p_sValue)
		{
			
			try
			{
				m_oEngine.SetServerCertificate(new CertificateManager2(p_sValue));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Cloned before construction, as in the other certificate overloads of this class.
		/// </summary>
		public void SetRecipientBytes(byte[] p_rgbData)
		{
			
			try
			{
				m_oEngine.SetServerCertificate(new CertificateManager2((((System.Array)p_rgbData) != null) ? ((byte[])((System.Array)p_rgbData).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientFull(int p_flags, string p_sHost, string p_sLogin, string p_sPassword)
		{
			
			try
			{
				m_oEngine.SetServerCertificate(new CertificateManager2(p_flags, p_sHost, p_sLogin, p_sPassword));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientAddress(int p_flags, string p_sHost, string p_sLogin, string p_sPassword, string p_sDomain)
		{
			
			try
			{
				m_oEngine.SetServerCertificate(new CertificateManager2(p_flags, p_sHost, p_sLogin, p_sPassword, p_sDomain));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientAddressBytes(int p_flags, string p_sHost, string p_sLogin, byte[] p_rgbPassword)
		{
			
			try
			{
				m_oEngine.SetServerCertificate(new CertificateManager2(p_flags, p_sHost, p_sLogin, (((System.Array)p_rgbPassword) != null) ? ((byte[])((System.Array)p_rgbPassword).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientBytesNamed(int p_flags, byte[] p_rgbHost, string p_sLogin, string p_sPassword)
		{
			
			try
			{
				m_oEngine.SetServerCertificate(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, p_sPassword));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientBytesFull(int p_flags, byte[] p_rgbHost, string p_sLogin, string p_sPassword, string p_sDomain)
		{
			
			try
			{
				m_oEngine.SetServerCertificate(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, p_sPassword, p_sDomain));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientBytesPair(int p_flags, byte[] p_rgbHost, string p_sLogin, byte[] p_rgbPassword)
		{
			
			try
			{
				m_oEngine.SetServerCertificate(new CertificateManager2(p_flags, (((System.Array)p_rgbHost) != null) ? ((byte[])((System.Array)p_rgbHost).Clone()) : null, p_sLogin, (((System.Array)p_rgbPassword) != null) ? ((byte[])((System.Array)p_rgbPassword).Clone()) : null));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetRecipientText()
		{
			return m_oEngine.GetServerCertificate().GetNotAfter();
		}

		public byte[] GetRecipientBytes()
		{
			return m_oEngine.GetServerCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Cloned before SetKeyData on the server certificate; null is passed on as null.
		/// </summary>
		public void SetRecipientBytesValue(byte[] p_rgbValue)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetKeyData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientRange(byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetKeyData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientTextValue(string p_sHex)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetKeyData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetRecipientIndicator()
		{
			return m_oEngine.GetServerCertificate().GetNotBefore();
		}

		public string GetRecipientName()
		{
			return m_oEngine.GetServerCertificate().GetExtKeyUsage();
		}

		public void SetRecipientNameValue(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetExtKeyUsage(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetRecipientFilePath()
		{
			return m_oEngine.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetRecipientContainer()
		{
			return m_oEngine.GetServerCertificate().GetCommonName();
		}

		public string GetRecipientType()
		{
			return m_oEngine.GetServerCertificate().GetPrivateKeyExport();
		}

		public bool IsRecipientEncrypted()
		{
			return m_oEngine.GetServerCertificate().HasPrivateKey();
		}

		public string GetRecipientProvider()
		{
			return m_oEngine.GetServerCertificate().GetPrivateKeyInfo();
		}

		public string GetRecipientStorePath()
		{
			return m_oEngine.GetServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetRecipientStoreAlias()
		{
			return m_oEngine.GetServerCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Conditional store-password write; SetRecipientHost uses the unconditional
		/// SetStorePassword.
		/// </summary>
		public void SetRecipientPath(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetStorePasswordIfOpen(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetRecipientBits()
		{
			return m_oEngine.GetServerCertificate().GetVersion();
		}

		public string GetRecipientLength()
		{
			return m_oEngine.GetServerCertificate().GetSerialNumber();
		}

		public string GetRecipientEncoding()
		{
			return m_oEngine.GetServerCertificate().GetSignature();
		}

		public byte[] GetRecipientRaw()
		{
			return m_oEngine.GetServerCertificate().GetCertData();
		}

		public void SetRecipientRawValue(byte[] p_rgbValue)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetCertData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientRawRange(byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetCertData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientRawText(string p_sHex)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetCertData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetRecipientHost()
		{
			return m_oEngine.GetServerCertificate().GetStorePassword();
		}

		public void SetRecipientHost(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetStorePassword(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Raw store-type code of the server certificate.
		/// </summary>
		public int GetRecipientKind()
		{
			return m_oEngine.GetServerCertificate().GetStoreType();
		}

		/// <summary>
		/// The SSH entries are not adjacent: SSHPUBLIC_KEY_BLOB is 10 and SSHPUBLIC_KEY_FILE is 13,
		/// unlike the other FILE and BLOB pairs, which sit next to each other.
		/// </summary>
		public string GetRecipientKindName()
		{
			
			try
			{
				int enumCode = GetRecipientKind();
				switch(enumCode)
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
					
					case 99:
						return "AUTO";
					default:
						throw new PgpException("The Enum value '" + enumCode.ToString() + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetRecipientKind(int p_iValue)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetStoreType(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Upper-cases the name and stores its code through SetRecipientKind, so ppkblob selects
		/// 15.
		/// </summary>
		public void SetRecipientKindValue(string p_sValue)
		{
			
			try
			{
				if (p_sValue == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(p_sValue.ToUpper())
				{
					
					case ("USER"):
						SetRecipientKind(0);
						break;
					
					case ("MACHINE"):
						SetRecipientKind(1);
						break;
					
					case ("PFXFILE"):
						SetRecipientKind(2);
						break;
					
					case ("PFXBLOB"):
						SetRecipientKind(3);
						break;
					
					case ("JKSFILE"):
						SetRecipientKind(4);
						break;
					
					case ("JKSBLOB"):
						SetRecipientKind(5);
						break;
					
					case ("PEMKEY_FILE"):
						SetRecipientKind(6);
						break;
					
					case ("PEMKEY_BLOB"):
						SetRecipientKind(7);
						break;
					
					case ("PUBLIC_KEY_FILE"):
						SetRecipientKind(8);
						break;
					
					case ("PUBLIC_KEY_BLOB"):
						SetRecipientKind(9);
						break;
					
					case ("SSHPUBLIC_KEY_BLOB"):
						SetRecipientKind(10);
						break;
					
					case ("P7BFILE"):
						SetRecipientKind(11);
						break;
					
					case ("P7BBLOB"):
						SetRecipientKind(12);
						break;
					
					case ("SSHPUBLIC_KEY_FILE"):
						SetRecipientKind(13);
						break;
					
					case ("PPKFILE"):
						SetRecipientKind(14);
						break;
					
					case ("PPKBLOB"):
						SetRecipientKind(15);
						break;
					
					case ("XMLFILE"):
						SetRecipientKind(16);
						break;
					
					case ("XMLBLOB"):
						SetRecipientKind(17);
						break;
					
					case ("JWKFILE"):
						SetRecipientKind(18);
						break;
					
					case ("JWKBLOB"):
						SetRecipientKind(19);
						break;
					
					case ("SECURITY_KEY"):
						SetRecipientKind(20);
						break;
					
					case ("BCFKSFILE"):
						SetRecipientKind(21);
						break;
					
					case ("BCFKSBLOB"):
						SetRecipientKind(22);
						break;
					
					case ("AUTO"):
						SetRecipientKind(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + p_sValue + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetRecipientLocalAddress()
		{
			return m_oEngine.GetServerCertificate().GetSubjectNameText();
		}

		public void SetRecipientStorePath(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetKeyAlias(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetRecipientStoreName()
		{
			return m_oEngine.GetServerCertificate().GetSubjectAltNames();
		}

		public string GetRecipientStoreUser()
		{
			return m_oEngine.GetServerCertificate().GetSubjectKeyHash();
		}

		public string GetRecipientStoreDomain()
		{
			return m_oEngine.GetServerCertificate().GetSubjectText();
		}

		public string GetRecipientStoreHost()
		{
			return m_oEngine.GetServerCertificate().GetIssuerHash();
		}

		public string GetRecipientStorePort()
		{
			return m_oEngine.GetServerCertificate().GetKeyUsageName();
		}

		public void SetRecipientStoreSecret(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetKeyUsageName(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetRecipientStoreTimeout()
		{
			return m_oEngine.GetServerCertificate().GetKeyUsageFlags();
		}

		public void SetRecipientStoreTimeout(int p_iValue)
		{
			
			try
			{
				m_oEngine.GetServerCertificate().SetKeyUsageFlags(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetRecipientStoreFolder()
		{
			return m_oEngine.GetServerCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// IsRecipientReady and SetRecipientReady use a bool connection-mode switch that is
		/// separate from the int mode behind GetFormatKind.
		/// </summary>
		public bool IsRecipientReady()
		{
			return m_oEngine.IsConnectionModeSet();
		}

		public void SetRecipientReady(bool p_bValue)
		{
			
			try
			{
				m_oEngine.SetConnectionModeEnabled(p_bValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetReplyBody()
		{
			// GetPeerCertificate returns the object that every Reply getter and setter uses.
			return m_oEngine.GetRemoteCertificate().GetNotAfter();
		}

		/// <summary>
		/// The Reply group has no method that installs or clears its object; only per-field setters
		/// reach the object that GetRemoteCertificate returns.
		/// </summary>
		public byte[] GetReplyBytes()
		{
			return m_oEngine.GetRemoteCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Cloned before SetKeyData on the remote certificate; null is passed on as null.
		/// </summary>
		public void SetReplyBytes(byte[] p_rgbValue)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetKeyData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetReplyRange(byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetKeyData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetReplyText(string p_sHex)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetKeyData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetReplyIndicator()
		{
			return m_oEngine.GetRemoteCertificate().GetNotBefore();
		}

		public string GetReplyName()
		{
			return m_oEngine.GetRemoteCertificate().GetExtKeyUsage();
		}

		public void SetReplyNameValue(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetExtKeyUsage(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetReplyFilePath()
		{
			return m_oEngine.GetRemoteCertificate().GetMd5Fingerprint();
		}

		public string GetReplyContainer()
		{
			return m_oEngine.GetRemoteCertificate().GetCommonName();
		}

		public string GetReplyType()
		{
			return m_oEngine.GetRemoteCertificate().GetPrivateKeyExport();
		}

		public bool IsReplyEncrypted()
		{
			return m_oEngine.GetRemoteCertificate().HasPrivateKey();
		}

		public string GetReplyProvider()
		{
			return m_oEngine.GetRemoteCertificate().GetPrivateKeyInfo();
		}

		public string GetReplyStorePath()
		{
			return m_oEngine.GetRemoteCertificate().GetPrivateKeyExportXml();
		}

		public string GetReplyStoreAlias()
		{
			return m_oEngine.GetRemoteCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Conditional store-password write, in contrast to SetReplyHost.
		/// </summary>
		public void SetReplyPath(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetStorePasswordIfOpen(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetReplyBits()
		{
			return m_oEngine.GetRemoteCertificate().GetVersion();
		}

		public string GetReplyLength()
		{
			return m_oEngine.GetRemoteCertificate().GetSerialNumber();
		}

		public string GetReplyEncoding()
		{
			return m_oEngine.GetRemoteCertificate().GetSignature();
		}

		public byte[] GetReplyRaw()
		{
			return m_oEngine.GetRemoteCertificate().GetCertData();
		}

		public void SetReplyRawValue(byte[] p_rgbValue)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetCertData((((System.Array)p_rgbValue) != null) ? ((byte[])((System.Array)p_rgbValue).Clone()) : null);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetReplyRawRange(byte[] p_rgbData, int p_cbLen, int p_cbStartPos)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetCertData(StringHelper.SubArray(p_rgbData, p_cbLen, p_cbStartPos));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetReplyRawText(string p_sHex)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetCertData(StringHelper.HexToBytes(p_sHex));
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetReplyHost()
		{
			return m_oEngine.GetRemoteCertificate().GetStorePassword();
		}

		public void SetReplyHost(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetStorePassword(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetReplyKind()
		{
			return m_oEngine.GetRemoteCertificate().GetStoreType();
		}

		/// <summary>
		/// Same table again: 20 yields SECURITY_KEY, and anything outside 0 to 22 and 99 fails.
		/// </summary>
		public string GetReplyKindName()
		{
			
			try
			{
				int enumCode = GetReplyKind();
				switch(enumCode)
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
					
					case 99:
						return "AUTO";
					default:
						throw new PgpException("The Enum value '" + enumCode.ToString() + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetReplyKind(int p_iValue)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetStoreType(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Case-insensitive lookup feeding SetReplyKind, so bcfksfile selects 21.
		/// </summary>
		public void SetReplyKindValue(string p_sValue)
		{
			
			try
			{
				if (p_sValue == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(p_sValue.ToUpper())
				{
					
					case ("USER"):
						SetReplyKind(0);
						break;
					
					case ("MACHINE"):
						SetReplyKind(1);
						break;
					
					case ("PFXFILE"):
						SetReplyKind(2);
						break;
					
					case ("PFXBLOB"):
						SetReplyKind(3);
						break;
					
					case ("JKSFILE"):
						SetReplyKind(4);
						break;
					
					case ("JKSBLOB"):
						SetReplyKind(5);
						break;
					
					case ("PEMKEY_FILE"):
						SetReplyKind(6);
						break;
					
					case ("PEMKEY_BLOB"):
						SetReplyKind(7);
						break;
					
					case ("PUBLIC_KEY_FILE"):
						SetReplyKind(8);
						break;
					
					case ("PUBLIC_KEY_BLOB"):
						SetReplyKind(9);
						break;
					
					case ("SSHPUBLIC_KEY_BLOB"):
						SetReplyKind(10);
						break;
					
					case ("P7BFILE"):
						SetReplyKind(11);
						break;
					
					case ("P7BBLOB"):
						SetReplyKind(12);
						break;
					
					case ("SSHPUBLIC_KEY_FILE"):
						SetReplyKind(13);
						break;
					
					case ("PPKFILE"):
						SetReplyKind(14);
						break;
					
					case ("PPKBLOB"):
						SetReplyKind(15);
						break;
					
					case ("XMLFILE"):
						SetReplyKind(16);
						break;
					
					case ("XMLBLOB"):
						SetReplyKind(17);
						break;
					
					case ("JWKFILE"):
						SetReplyKind(18);
						break;
					
					case ("JWKBLOB"):
						SetReplyKind(19);
						break;
					
					case ("SECURITY_KEY"):
						SetReplyKind(20);
						break;
					
					case ("BCFKSFILE"):
						SetReplyKind(21);
						break;
					
					case ("BCFKSBLOB"):
						SetReplyKind(22);
						break;
					
					case ("AUTO"):
						SetReplyKind(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + p_sValue + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetReplyLocalAddress()
		{
			return m_oEngine.GetRemoteCertificate().GetSubjectNameText();
		}

		public void SetReplyStorePath(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetKeyAlias(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetReplyStoreName()
		{
			return m_oEngine.GetRemoteCertificate().GetSubjectAltNames();
		}

		public string GetReplyStoreUser()
		{
			return m_oEngine.GetRemoteCertificate().GetSubjectKeyHash();
		}

		public string GetReplyStoreDomain()
		{
			return m_oEngine.GetRemoteCertificate().GetSubjectText();
		}

		public string GetReplyStoreHost()
		{
			return m_oEngine.GetRemoteCertificate().GetIssuerHash();
		}

		public string GetReplyStorePort()
		{
			return m_oEngine.GetRemoteCertificate().GetKeyUsageName();
		}

		public void SetReplyStoreSecret(string p_sValue)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetKeyUsageName(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetReplyStoreTimeout()
		{
			return m_oEngine.GetRemoteCertificate().GetKeyUsageFlags();
		}

		public void SetReplyStoreTimeout(int p_iValue)
		{
			
			try
			{
				m_oEngine.GetRemoteCertificate().SetKeyUsageFlags(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public string GetReplyStoreFolder()
		{
			return m_oEngine.GetRemoteCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The connection mode starts at 3, so a newly built client reports NONE from
		/// GetFormatKindName.
		/// </summary>
		public int GetFormatKind()
		{
			return m_oEngine.GetConnectionMode();
		}

		/// <summary>
		/// Four codes map to AUTOMATIC, IMPLICIT, EXPLICIT and NONE, in the same order as the Ssl
		/// constants. A code such as 4 or -1 raises a PgpException that comes out wrapped.
		/// </summary>
		public string GetFormatKindName()
		{
			
			try
			{
				int enumCode = GetFormatKind();
				switch(enumCode)
				{
					
					case 0:
						return "AUTOMATIC";
					
					case 1:
						return "IMPLICIT";
					
					case 2:
						return "EXPLICIT";
					
					case 3:
						return "NONE";
					default:
						throw new PgpException("The Enum value '" + enumCode.ToString() + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void SetFormatKind(int p_iValue)
		{
			
			try
			{
				m_oEngine.SetConnectionMode(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// implicit, Implicit and IMPLICIT all select 1 through SetFormatKind.
		/// </summary>
		public void SetFormatKindValue(string p_sValue)
		{
			
			try
			{
				if (p_sValue == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(p_sValue.ToUpper())
				{
					
					case ("AUTOMATIC"):
						SetFormatKind(0);
						break;
					
					case ("IMPLICIT"):
						SetFormatKind(1);
						break;
					
					case ("EXPLICIT"):
						SetFormatKind(2);
						break;
					
					case ("NONE"):
						SetFormatKind(3);
						break;
					default:
						throw new PgpException("The Enum string value '" + p_sValue + "' is invalid.");
				}
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetBufferSize and SetBufferSize use the engine's PartOffset as a long.
		/// </summary>
		public long GetBufferSize()
		{
			return m_oEngine.GetPartOffset();
		}

		public void SetBufferSize(long p_lValue)
		{
			
			try
			{
				m_oEngine.SetPartOffset(p_lValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public int GetTimeoutSeconds()
		{
			return m_oEngine.GetTimeoutSeconds();
		}

		public void SetTimeoutSeconds(int p_iValue)
		{
			
			try
			{
				m_oEngine.SetTimeoutSeconds(p_iValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// IsEnabled and SetEnabled share the engine's UseUid flag.
		/// </summary>
		public bool IsEnabled()
		{
			return m_oEngine.IsUseUid();
		}

		public void SetEnabled(bool p_bValue)
		{
			
			try
			{
				m_oEngine.SetUseUid(p_bValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetServerName returns UidValidity and has no setter; SetServerName writes the user field
		/// that GetServerVersion reads.
		/// </summary>
		public string GetServerName()
		{
			return m_oEngine.GetUidValidity();
		}

		public string GetServerVersion()
		{
			return m_oEngine.GetUser();
		}

		public void SetServerName(string p_sValue)
		{
			
			try
			{
				m_oEngine.SetUser(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// From here on, each operation makes one engine call inside the usual try. Operations that
		/// cast the engine to ImapSession throw an unwrapped InvalidCastException when it is not
		/// one. This one passes the string to AddFlags.
		/// </summary>
		public void SendCommand(string p_sValue)
		{
			
			try
			{
				((ImapSession)m_oEngine).AddFlags(p_sValue);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Connect()
		{
			
			try
			{
				((ImapSession)m_oEngine).AppendToMailbox();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Authenticate()
		{
			
			try
			{
				((ImapSession)m_oEngine).CheckMailbox();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Disconnect()
		{
			
			try
			{
				((ImapSession)m_oEngine).CloseMailbox();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Casts the engine to SecurityProvider and returns the string ApplyConfig produces; a
		/// failed cast is not a PgpException and leaves unwrapped.
		/// </summary>
		public string QueryServer(string p_sPassword)
		{
			
			try
			{
				return ((SecurityProvider)m_oEngine).ApplyConfig(p_sPassword);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Login()
		{
			
			try
			{
				((ImapSession)m_oEngine).ConnectAndLogin();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Logout()
		{
			
			try
			{
				((ImapSession)m_oEngine).CopyToMailbox();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Rtorlelix()
		{
			
			try
			{
				((ImapSession)m_oEngine).CreateMailbox();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetRecordFile is called for its effect only: what it returns is discarded, and Open
		/// returns nothing.
		/// </summary>
		public void Open()
		{
			
			try
			{
				m_oEngine.GetRecordFile();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The value of GetCharsetModeValue is likewise not kept.
		/// </summary>
		public void Close()
		{
			
			try
			{
				m_oEngine.GetCharsetModeValue();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Start()
		{
			
			try
			{
				m_oEngine.MarkDeleted();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Stop()
		{
			
			try
			{
				((ImapSession)m_oEngine).DeleteMailbox();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The file name goes to DeleteAcl unchanged.
		/// </summary>
		public void SendText(string p_sFilename)
		{
			
			try
			{
				m_oEngine.DeleteAcl(p_sFilename);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Flush calls the engine's Disconnect, whereas the public Disconnect method calls
		/// CloseMailbox through an ImapSession cast.
		/// </summary>
		public void Flush()
		{
			
			try
			{
				m_oEngine.Disconnect();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Send()
		{
			
			try
			{
				m_oEngine.PauseBriefly();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Receive()
		{
			
			try
			{
				m_oEngine.ExamineMailbox();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Select()
		{
			
			try
			{
				m_oEngine.Expunge();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Examine()
		{
			
			try
			{
				m_oEngine.FetchHeaders();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Search()
		{
			
			try
			{
				m_oEngine.FetchMessageInfo();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Passes the collection name to SaveToFile.
		/// </summary>
		public void Store(string p_sCollectionName)
		{
			
			try
			{
				m_oEngine.SaveToFile(p_sCollectionName);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Fetch(string p_sCollectionName)
		{
			
			try
			{
				m_oEngine.FetchPartHeaders(p_sCollectionName);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Expunge()
		{
			
			try
			{
				m_oEngine.FetchToFile();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Reset()
		{
			
			try
			{
				m_oEngine.GetAcl();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Noop()
		{
			
			try
			{
				m_oEngine.Interrupt();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Idle()
		{
			
			try
			{
				m_oEngine.ListAllMailboxes();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Unidle()
		{
			
			try
			{
				m_oEngine.ListSubscribedMailboxes();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Returns what NormalizeDate yields for the given string, through an ImapSession cast.
		/// </summary>
		public string ExecuteCommand(string p_sPassword)
		{
			
			try
			{
				return ((ImapSession)m_oEngine).NormalizeDate(p_sPassword);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Subscribe()
		{
			
			try
			{
				m_oEngine.MoveToMailbox();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Unsubscribe calls the engine's Noop, while Refresh further down calls the engine's
		/// Unsubscribe and Register calls its Subscribe.
		/// </summary>
		public void Unsubscribe()
		{
			
			try
			{
				m_oEngine.Noop();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Create(string p_sCollectionName)
		{
			
			try
			{
				m_oEngine.RenameMailbox(p_sCollectionName);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Delete calls the engine's Reset; the public Reset method calls GetAcl and discards its
		/// result.
		/// </summary>
		public void Delete()
		{
			
			try
			{
				m_oEngine.Reset();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Rename()
		{
			
			try
			{
				m_oEngine.ReplaceFlags();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Move(string p_sCollectionName)
		{
			
			try
			{
				m_oEngine.SearchMessages(p_sCollectionName);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Copy()
		{
			
			try
			{
				m_oEngine.SelectMailbox();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The collection comes first and the file name second in the SetAcl call, matching this
		/// method's parameters.
		/// </summary>
		public void SetPair(string p_sCollection, string p_sFilename)
		{
			
			try
			{
				m_oEngine.SetAcl(p_sCollection, p_sFilename);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// The stream is cast to ByteStream2 before use, so any other Stream type throws
		/// InvalidCastException, which the PgpException catch does not convert.
		/// </summary>
		public void LoadStream(System.IO.Stream p_result)
		{
			
			try
			{
				m_oEngine.ApplyRequest((ByteStream2)p_result);
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// Check calls StartIdle and Verify calls StopIdle, both through ImapSession casts.
		/// </summary>
		public void Check()
		{
			
			try
			{
				((ImapSession)m_oEngine).StartIdle();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Verify()
		{
			
			try
			{
				((ImapSession)m_oEngine).StopIdle();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Register()
		{
			
			try
			{
				m_oEngine.Subscribe();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Unregister()
		{
			
			try
			{
				m_oEngine.RemoveFlags();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		public void Refresh()
		{
			
			try
			{
				m_oEngine.Unsubscribe();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		/// <summary>
		/// GetDelay is called and its value is dropped.
		/// </summary>
		public void Commit()
		{
			
			try
			{
				m_oEngine.GetDelay();
			} catch (PgpException vE) { throw new CryptoException(vE); }
		}

		// Sink event firers

		public virtual void NotifyStatus(string p_sFrom, int p_iNumRcpts, string p_sRcpt)
		{
			// Each Notify and Forward method passes its arguments unchanged to one IEventSink
			// method when a sink is set, and does nothing otherwise. They are virtual, so a
			// subclass can override them to intercept events.
			if (m_oSink != null)
			{
				m_oSink.ChannelNamedEvent(p_sFrom, p_iNumRcpts, p_sRcpt);
			}
		}

		public virtual void NotifyCode(int p_iPercentDone)
		{
			// The int goes to ChannelCode as is.
			if (m_oSink != null)
			{
				m_oSink.ChannelCode(p_iPercentDone);
			}
		}

		public virtual void NotifyNamedValue(int p_logLevel, string p_str)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelStatus(p_logLevel, p_str);
			}
		}

		public virtual void NotifyTextPair(string p_event, string p_data)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelPair(p_event, p_data);
			}
		}

		/// <summary>
		/// The bool array is passed by reference, so a sink that writes into it changes the
		/// caller's own array.
		/// </summary>
		public virtual void NotifyFlags(string p_id, bool[] p_cancel)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelFlags(p_id, p_cancel);
			}
		}

		public virtual void NotifyTriple(string p_id, string p_filePath, string p_partName)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelTriple(p_id, p_filePath, p_partName);
			}
		}

		/// <summary>
		/// Goes to ChannelTripleAlt, a different sink method from the ChannelTriple that
		/// NotifyTriple calls, even though both take three strings.
		/// </summary>
		public virtual void NotifyDetails(string p_filePath, string p_filename, string p_partName)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelTripleAlt(p_filePath, p_filename, p_partName);
			}
		}

		public virtual void NotifyFullMessage(string p_event, string p_result, string p_additiveSmtpKeyword, string p_additiveSmtpParams, string p_queueId, long p_size)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelDetails(p_event, p_result, p_additiveSmtpKeyword, p_additiveSmtpParams, p_queueId, p_size);
			}
		}

		public virtual void NotifyEnvelope(string p_name, long p_createTime, string p_mimeType, string p_encoding, string p_filename, string p_contentID, string p_contentDisposition, string p_partID, string p_partNumber)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelFullDetails(p_name, p_createTime, p_mimeType, p_encoding, p_filename, p_contentID, p_contentDisposition, p_partID, p_partNumber);
			}
		}

		public virtual void NotifyIndexedText(int p_code, string p_response)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelLabel(p_code, p_response);
			}
		}

		/// <summary>
		/// Both the byte array and the bool array reach the sink without copying, so the sink sees,
		/// and can change, the caller's arrays.
		/// </summary>
		public virtual void ForwardBlob(byte[] p_messageData, string p_recipient, string p_event, string p_url, bool[] p_cancel)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelBlob(p_messageData, p_recipient, p_event, p_url, p_cancel);
			}
		}

		public virtual void ForwardMessage(string p_dkimSigningDomain)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelName(p_dkimSigningDomain);
			}
		}

		public virtual void NotifyCount(int p_rowIndex)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelIndex(p_rowIndex);
			}
		}

		/// <summary>
		/// Forwards four values, with the long in second place, to ChannelSizedEvent.
		/// </summary>
		public virtual void NotifyProgress(int p_msgSendResult, long p_mailboxIndex, int p_smtpResultCode, string p_smtpResultMsg)
		{
			if (m_oSink != null)
			{
				m_oSink.ChannelSizedEvent(p_msgSendResult, p_mailboxIndex, p_smtpResultCode, p_smtpResultMsg);
			}
		}
	}
}
