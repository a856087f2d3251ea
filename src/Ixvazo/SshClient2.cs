/*
 * Runs the client side of an SSH-2 connection on top of SshSessionBase. It covers connecting, key
 * exchange (fixed-group, group-exchange and ECDH Diffie-Hellman), host key checking, user
 * authentication, channel requests and automatic reconnection. ConnectInternal(true) calls
 * ResetForRekey, which calls SetConnected and base.ResetForRekey and then AuthenticateUser. While
 * kexState is not 4, DispatchMessage hands packets to HandleKeyExchangeMessage, which drives
 * ProcessDhGroupReply and ProcessDhReply. Settings arrive as named properties through
 * ApplyConfigProperty, and events and prompts go out through optional reader and writer sinks.
 * Reconnection runs from WaitForTimeout through ScheduleRtorlelix and TryConnect, which share the
 * retry counters and the rtorlelixEnabled flag.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Ixvazo
{
	internal class SshClient2 : SshSessionBase
	{
		/// <summary>
		/// Window class name and title that FindWindow looks up to reach the key agent.
		/// </summary>
		private const string PageantWindowName = "Pageant";

		/// <summary>
		/// Size in bytes of each shared memory mapping used for an agent exchange; a request's
		/// length header is written as this minus 4, that is 8188.
		/// </summary>
		private const int AgentMaxMessageLength = 8192;

		/// <summary>
		/// Window message number for WM_COPYDATA, sent to the agent window to tell it the name of
		/// the mapping that holds a request.
		/// </summary>
		private const int WmCopyData = 74;

		/// <summary>
		/// Identifier placed in the copy-data record sent with each agent request; on 32-bit
		/// processes the same 32 bits are passed as the signed value -2142351174.
		/// </summary>
		private const long AgentCopyDataId = 2152616122L;

		/// <summary>
		/// Agent message type bytes: 11 asks for identities and 12 is the expected answer; 13 asks
		/// for a signature and 14 is its answer. Each sits at offset 4 of the mapping, after the
		/// 4-byte length.
		/// </summary>
		private const byte AgentRequestIdentities = 11;

		private const byte AgentIdentitiesAnswer = 12;

		private const byte AgentSignRequest = 13;

		private const byte AgentSignResponse = 14;

		/// <summary>
		/// MapViewOfFile access flags: 2 maps a view for writing the request and 4 maps one for
		/// reading the reply.
		/// </summary>
		private const int FileMapWrite = 2;

		private const int FileMapRead = 4;

		private const int AccessWrite = 2;

		private const int AccessRead = 4;

		/// <summary>
		/// Error codes reported by this class: host key rejected by the checks or changed during
		/// re-exchange, signature over the exchange hash failing, authentication failing, a channel
		/// request refused, connection failures wrapped by ConnectInternal, reconnection giving up
		/// at MaxRetryCount, and Diffie-Hellman failures.
		/// </summary>
		public const int ErrorHostKeyRejected = 1030;

		public const int ErrorHostKeyVerification = 1031;

		public const int ErrorAuthentication = 1032;

		public const int ErrorChannelRequest = 1033;

		public const int ErrorGeneral = 1035;

		public const int ErrorConnection = 1036;

		public const int ErrorRtorlelix = 1037;

		public const int ErrorDiffieHellman = 1038;

		/// <summary>
		/// Values for authMode. AuthenticateUser reads 6 to run the custom exchange and 5 to allow
		/// GSS-API with MIC. Its triedMethods array is indexed by these same numbers, so 2, 3, 4
		/// and 5 mark password, public key, keyboard-interactive and GSS-API as attempted.
		/// </summary>
		public const int AuthModeNone = 0;

		public const int AuthModeMultiFactor = 1;

		public const int AuthModePassword = 2;

		public const int AuthModePublicKey = 3;

		public const int AuthModeKeyboardInteractive = 4;

		public const int AuthModeGssapiWithMic = 5;

		public const int AuthModeCustom = 6;

		public const int AuthModeGssapiKeyExchange = 7;

		/// <summary>
		/// Values for autoRtorlelix. WaitForTimeout reconnects for any value above 0, while only 2
		/// makes ConnectTo arm reconnection even after a failed first connect.
		/// </summary>
		public const int RtorlelixModeNone = 0;

		public const int RtorlelixModeOnDisconnect = 1;

		public const int RtorlelixModeAlways = 2;

		/// <summary>
		/// Defaults for maxRetryCount and retryInterval; a retry count of 0 or less means no limit,
		/// and the interval is in seconds.
		/// </summary>
		public const int DefaultMaxRetries = 0;

		public const int DefaultRetryInterval = 5;

		/// <summary>
		/// Values for pageantAuthMode: 0 never looks for the agent, 1 uses it when found and moves
		/// on to other methods if it fails, 2 always tries it and lets its failure end
		/// authentication.
		/// </summary>
		public const int PageantDisabled = 0;

		public const int PageantEnabled = 1;

		public const int PageantRequired = 2;

		public const int GssapiMechanismKerberos = 0;

		public const int GssapiMechanismNtlm = 1;

		/// <summary>
		/// Log levels; AuthenticateUser writes the chosen signature algorithm only when
		/// GetLogLevel() is at least 2.
		/// </summary>
		public const int LevelNone = 0;

		public const int LevelInfo = 1;

		public const int LevelVerbose = 2;

		/// <summary>
		/// Host key the caller has pinned. When both it and the server's key yield a public key,
		/// their equality decides acceptance before the fingerprint and CA checks run.
		/// </summary>
		private CertificateManager2 acceptedHostKey;

		/// <summary>
		/// Starting value of the accept flag in ProcessDhReply; a pinned acceptedHostKey that
		/// differs from the server's key overrides it.
		/// </summary>
		private bool acceptAnyServerHostKey;

		/// <summary>
		/// Host key from the first exchange on this connection, null until then. ResetForRekey
		/// clears it, so each new connection is validated afresh, while later exchanges on the same
		/// connection must present an equal key.
		/// </summary>
		private CertificateManager2 serverHostKey;

		private string kerberosRealm;

		private bool allowRejectedSignature;

		private int gssapiMechanisms;

		/// <summary>
		/// Reconnect mode as set through SetAutoRtorlelix or the AutoRtorlelix property; read back
		/// through GetPublicKeyNames.
		/// </summary>
		private int autoRtorlelix;

		/// <summary>
		/// Maximum reconnect attempts, read back through GetLastError; 0 or less means unlimited.
		/// </summary>
		private int maxRetryCount;

		/// <summary>
		/// Set only for the duration of the OnHostKeyValidation callback, so reading the
		/// SSHFingerPrint* properties inside the handler returns fingerprints; outside it those
		/// reads return an empty string.
		/// </summary>
		private CertificateManager2 currentHostKey;

		/// <summary>
		/// Earliest time, in Unix milliseconds, at which ScheduleRtorlelix may try again.
		/// </summary>
		private long nextRetryTime;

		/// <summary>
		/// Consecutive failed reconnect attempts; reset on success or when a processing error stops
		/// reconnection.
		/// </summary>
		private int retryCount;

		/// <summary>
		/// Whether a dropped connection may be re-established. Set after a successful connect;
		/// cleared on disconnect, cancellation by the ReportKexStep handler, a processing error or
		/// reaching the retry limit.
		/// </summary>
		private bool rtorlelixEnabled;

		/// <summary>
		/// Guards ScheduleRtorlelix against re-entry while a reconnect attempt is running.
		/// </summary>
		private bool isRtorlelixing;

		private int pageantAuthMode;

		private bool fallbackKeyboardAuth;

		/// <summary>
		/// When true, disconnect waits for the server to drop the connection instead of closing it
		/// locally.
		/// </summary>
		private bool waitForServerDisconnect;

		/// <summary>
		/// True only while ConnectInternal(false) is closing channels and shutting down.
		/// </summary>
		protected internal bool isLoggingOff;

		private bool tryAllAuthMethods;

		/// <summary>
		/// Sinks for outgoing prompts and callbacks (writer) and for incoming events (reader);
		/// either may be null, and then the matching callbacks do nothing.
		/// </summary>
		private IBaseWriter writer;

		private IBaseReaderA reader;

		/// <summary>
		/// Win32 imports used to pass requests to the agent through a named shared memory section,
		/// announced to its window with SendMessage.
		/// </summary>
		[DllImport("Kernel32", EntryPoint = "CreateFileMapping")]
		private static extern IntPtr CreateFileMapping(IntPtr p0, uint p1, uint p2, uint p3, uint p4, string p5);

		[DllImport("Kernel32", EntryPoint = "OpenFileMapping")]
		private static extern IntPtr OpenFileMapping(uint p0, int p1, string p2);

		[DllImport("Kernel32", EntryPoint = "MapViewOfFile")]
		private static extern IntPtr MapViewOfFile(IntPtr p0, uint p1, uint p2, uint p3, uint p4);

		[DllImport("Kernel32", EntryPoint = "UnmapViewOfFile")]
		private static extern int UnmapViewOfFile(IntPtr p0);

		[DllImport("Kernel32", EntryPoint = "CloseHandle")]
		private static extern int CloseHandle(IntPtr p0);

		[DllImport("user32", EntryPoint = "FindWindow")]
		private static extern IntPtr FindWindow(string p0, string p1);

		/// <summary>
		/// The CursorInfo argument is filled as the copy-data record: Handle carries the
		/// identifier, Position the byte count and Context a pointer to the mapping name.
		/// </summary>
		[DllImport("user32", EntryPoint = "SendMessage")]
		private static extern IntPtr SendMessage(IntPtr p0, int p1, IntPtr p2, ref CursorInfo p3);

		/// <summary>
		/// Comma-separated fingerprints that ProcessDhReply accepts, compared without regard to
		/// case and in any of the SHA256, SHA1 or MD5 forms.
		/// </summary>
		private string acceptedFingerprints = "";

		/// <summary>
		/// CA public key text in 'type base64 comment' form; a valid certificate host key is
		/// accepted when its CA key bytes equal this text's decoded middle field.
		/// </summary>
		private string serverCaKey = "";

		/// <summary>
		/// Client certificate text in the same three-field form; when set, it supplies the
		/// algorithm name and key blob for public key authentication.
		/// </summary>
		private string signedCertificate = "";

		private string userName = "";

		private string password = "";

		/// <summary>
		/// Pattern matched by WildcardMatcher against lower-cased keyboard-interactive prompts to
		/// pre-fill the stored password.
		/// </summary>
		private string passwordPrompt = "";

		/// <summary>
		/// Default 2 is AuthModePassword; ResetState and ResetSession2 restore it.
		/// </summary>
		private int authMode = 2;

		/// <summary>
		/// Whether AuthenticateUser opens with a 'none' request to learn the server's method list.
		/// </summary>
		private bool useNone = true;

		/// <summary>
		/// When true, each method is marked in triedMethods after one attempt, so it is not chosen
		/// again.
		/// </summary>
		private bool doNotRepeatAuthMethods = true;

		private bool kerberosDelegation = true;

		private int retryInterval = 5;

		/// <summary>
		/// Hash used for the fingerprint passed to OnHostKeyValidation, and checked first against
		/// acceptedFingerprints.
		/// </summary>
		private string fingerprintHashAlgorithm = "SHA256";

		/// <summary>
		/// When true, disconnect waits until all channels are gone before closing.
		/// </summary>
		private bool waitForChannelClose = true;

		/// <summary>
		/// The base is given no socket. The listener is kept as reader and/or writer sink,
		/// depending on which interfaces it implements, and then the settings take their defaults.
		/// </summary>
		public SshClient2(object listener, object owner)
			: base(listener, (Socket)null, owner)
		{
			if (listener is IBaseReaderA)
			{
				reader = (IBaseReaderA)listener;
			}
			if (listener is IBaseWriter)
			{
				writer = (IBaseWriter)listener;
			}
			this.ResetState();
		}

		/// <summary>
		/// Restores the host key, credential, authentication and reconnect settings to their
		/// defaults and sets the built-in local version string. Called by the constructor, and by
		/// Reset after the base state is reset.
		/// </summary>
		private void ResetState()
		{
			acceptedHostKey = null;
			acceptAnyServerHostKey = false;
			acceptedFingerprints = "";
			serverCaKey = "";
			signedCertificate = "";
			userName = "";
			password = "";
			serverHostKey = null;
			this.passwordPrompt = "";
			authMode = 2;
			useNone = true;
			doNotRepeatAuthMethods = true;
			kerberosRealm = null;
			kerberosDelegation = true;
			allowRejectedSignature = false;
			gssapiMechanisms = 0;
			autoRtorlelix = 0;
			maxRetryCount = 0;
			retryInterval = 5;
			nextRetryTime = 0L;
			retryCount = 0;
			rtorlelixEnabled = false;
			isRtorlelixing = false;
			this.SetLocalVersion("SSH-2.0-IPWorks SSH Client 2020");
			this.kexAlgorithmStrength = SshSessionBase.MaxVersionLineLength;
		}

		/// <summary>
		/// Adds a sink: an object implementing either interface replaces the current reader or
		/// writer, and the base class is told as well.
		/// </summary>
		public override void AttachSink(object arg0)
		{
			if (arg0 is IBaseReaderA)
			{
				reader = (IBaseReaderA)arg0;
			}
			if (arg0 is IBaseWriter)
			{
				writer = (IBaseWriter)arg0;
			}
			base.AttachSink(arg0);
		}

		public override void DetachSinks()
		{
			reader = null;
			writer = null;
			base.DetachSinks();
		}

		/// <summary>
		/// Reports compressionEnabled, which AuthenticateUser sets true after successful
		/// authentication and OnDisconnectionComplete clears.
		/// </summary>
		public bool Address()
		{
			return compressionEnabled;
		}

		public int GetPublicKeyNames()
		{
			return autoRtorlelix;
		}

		/// <summary>
		/// TryConnect and ScheduleRtorlelix read the retry limit through this method.
		/// </summary>
		public int GetLastError()
		{
			return maxRetryCount;
		}

		/// <summary>
		/// Interval in seconds; TryConnect passes it to ReportKexStep.
		/// </summary>
		public int IsLegacyPlatformSecurity()
		{
			return retryInterval;
		}

		public CertificateManager2 GetDataStream()
		{
			return acceptedHostKey;
		}

		public bool GetActiveThread()
		{
			return acceptAnyServerHostKey;
		}

		public string GetDelay()
		{
			return userName;
		}

		public string GetLocalPath()
		{
			return password;
		}

		/// <summary>
		/// AuthenticateUser checks this value for 6 (custom) and 5 (GSS-API with MIC).
		/// </summary>
		public int GetAbsoluteTimeout()
		{
			return authMode;
		}

		public int GetGssapiMechanisms()
		{
			return gssapiMechanisms;
		}

		public string OpenRecordFile()
		{
			return serverCaKey;
		}

		public void SetAutoRtorlelix(int mode)
		{
			autoRtorlelix = mode;
		}

		public void SetMaxRetryCount(int count)
		{
			maxRetryCount = count;
		}

		public void SetRetryInterval(int seconds)
		{
			retryInterval = seconds;
		}

		public void SetHostKey(CertificateManager2 hostKey)
		{
			acceptedHostKey = hostKey;
		}

		public void BoolToBit(bool acceptAny)
		{
			acceptAnyServerHostKey = acceptAny;
		}

		public void SetUserName(string value)
		{
			userName = value;
		}

		public void SetPassword(string value)
		{
			password = value;
		}

		public void SetAuthType(int mode)
		{
			authMode = mode;
		}

		public void SetGssapiMechanisms(int mechanisms)
		{
			gssapiMechanisms = mechanisms;
		}

		public void SetServerCaKey(string caKey)
		{
			serverCaKey = caKey;
			string[] ab = GetPublicKeyList();
			ObjectList ac = new ObjectList();
			if (!StringHelper.IsEmpty(caKey))
			{
				ac.Add("ssh-rsa-cert-v01@openssh.com");
			}
			for (int ad = 0; ad < ab.Length; ad++)
			{
				if (!StringHelper.EqualsIgnoreCase(ab[ad], "ssh-rsa-cert-v01@openssh.com"))
				{
					ac.Add(ab[ad]);
				}
			}
			ab = new string[ac.GetCount()];
			for (int ae = 0; ae < ac.GetCount(); ae++)
			{
				ab[ae] = (string)ac.Get(ae);
			}
			this.SetPublicKeyList(ab);
		}

		/// <summary>
		/// Sets fingerprintHashAlgorithm; the SSHFingerprintHashAlgorithm property writes through
		/// here.
		/// </summary>
		public void PassThrough(string algorithm)
		{
			fingerprintHashAlgorithm = algorithm;
		}

		public string GetFingerprintHashAlgorithm()
		{
			return fingerprintHashAlgorithm;
		}

		public override void Reset()
		{
			base.Reset();
			this.ResetState();
		}

		/// <summary>
		/// Hook called by TryConnect after a reconnect succeeds; does nothing here.
		/// </summary>
		protected internal virtual void OnRtorlelixed()
		{
		}

		/// <summary>
		/// Hook called by TryConnect when a reconnect attempt throws and the session is still
		/// disconnected. It receives the error, the 1-based attempt number and the attempts left,
		/// where -1 means unlimited.
		/// </summary>
		protected internal virtual void OnRetryFailed(int code, string message, int attempt, int attemptsLeft)
		{
		}

		/// <summary>
		/// Makes one reconnect attempt. It reports the attempt to ReportKexStep, which may cancel
		/// it, then connects under SyncLock; a failure is reported and rethrown, wrapped, to
		/// ScheduleRtorlelix.
		/// </summary>
		protected internal virtual void TryConnect()
		{
			if (IsConnected())
			{
				return;
			}
			bool[] aa = new bool[1];
			// Counts attempts after this one: with MaxRetryCount 3 and retryCount 0 it is 3 - 0 -
			// 1 = 2; with no limit (0 or less) it is -1.
			int ab = ((GetLastError() <= 0) ? (-1) : (GetLastError() - retryCount - 1));
			// The handler can set aa[0] to cancel; that disables reconnection entirely rather than
			// just skipping this attempt.
			ReportKexStep(GetHost(), GetPort(), retryCount + 1, ab, GetLastError(), this.IsLegacyPlatformSecurity(), 0, 0, aa);
			if (aa[0])
			{
				rtorlelixEnabled = false;
				return;
			}
			lock (SyncLock)
			{
				try
				{
					// On success the failure count restarts at 0 before OnRtorlelixed is raised.
					ConnectInternal(true);
					if (IsConnected())
					{
						retryCount = 0;
						OnRtorlelixed();
					}
				}
				catch (Exception ex)
				{
					// Only reports when the failure left the session disconnected; either way the
					// exception propagates, wrapped.
					if (!IsConnected())
					{
						WriteTokenCode(PgpException.GetExceptionCode(ex), PgpException.GetMessage(ex));
						OnRetryFailed(PgpException.GetExceptionCode(ex), PgpException.GetMessage(ex), retryCount + 1, ab);
					}
					throw new PgpException(ex);
				}
			}
		}

		/// <summary>
		/// Runs one reconnect attempt only when none is running, the retry limit is not reached and
		/// nextRetryTime has passed. WaitForTimeout calls it under SyncLock.
		/// </summary>
		protected internal virtual void ScheduleRtorlelix()
		{
			if (isRtorlelixing)
			{
				return;
			}
			if (GetLastError() > 0 && retryCount >= GetLastError())
			{
				return;
			}
			if (SystemUtils.GetUnixTimeMillis() < nextRetryTime)
			{
				return;
			}
			try
			{
				isRtorlelixing = true;
				TryConnect();
				retryCount = 0;
			}
			catch (Exception ex)
			{
				// A failure counts as one attempt. Only a ProcessingError code stops reconnection
				// outright, and the early return still runs the finally block.
				retryCount++;
				if (!(ex is PgpException) || ((PgpException)(object)ex).GetErrorCode() != SecurityProvider.ProcessingError)
				{
					return;
				}
				rtorlelixEnabled = false;
				retryCount = 0;
			}
			finally
			{
				// Reaching the limit disables reconnection. With MaxRetryCount 3, the third
				// failure sets retryCount to 3, and the ErrorRtorlelix message goes out if the
				// session is still disconnected.
				if (rtorlelixEnabled && GetLastError() > 0 && retryCount >= GetLastError())
				{
					rtorlelixEnabled = false;
					if (!IsConnected())
					{
						WriteTokenCode(ErrorRtorlelix, "Rtorlelixion attempts stopped. MaxRetryCount reached.");
					}
				}
				// The next attempt is scheduled after every attempt, successful or not; with a
				// 5-second interval it is 5000 ms from now.
				nextRetryTime = SystemUtils.GetUnixTimeMillis() + retryInterval * 1000;
				isRtorlelixing = false;
			}
		}

		/// <summary>
		/// Wraps the base wait so a dropped connection can trigger reconnection. When reconnection
		/// is active and the mode is above 0, a wait error is reported through WriteTokenCode, the
		/// session is reset and a reconnect is scheduled instead of throwing; otherwise the error
		/// is rethrown wrapped.
		/// </summary>
		internal override void WaitForTimeout(int timeout)
		{
			Exception ex = null;
			try
			{
				base.WaitForTimeout(timeout);
			}
			catch (Exception caught)
			{
				ex = caught;
			}
			// isRtorlelixing keeps a wait made during a reconnect attempt from starting another
			// one.
			if (!isRtorlelixing && rtorlelixEnabled && GetPublicKeyNames() > 0)
			{
				if (ex != null)
				{
					WriteTokenCode(PgpException.GetExceptionCode(ex), PgpException.GetMessage(ex));
					ResetSession();
				}
				lock (SyncLock)
				{
					ScheduleRtorlelix();
				}
			}
			else if (ex != null)
			{
				throw new PgpException(ex);
			}
		}

		/// <summary>
		/// Each recognized name follows one pattern: with no value it returns the current setting
		/// as text, and with a value it stores it and returns an empty string. Names not handled
		/// here go to the base class. ServerSSHVersion and the fingerprint names only answer
		/// queries, and UpdateTerminalSize only accepts values.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("UseNone"))
			{
				if (property.IsValueless())
				{
					return useNone.ToString() ?? "";
				}
				useNone = property.GetBooleanValue();
			}
			else if (property.IsNamed("AcceptAnyServerCert") || property.IsNamed("SSHAcceptAnyServerHostKey"))
			{
				if (property.IsValueless())
				{
					return this.GetActiveThread().ToString() ?? "";
				}
				BoolToBit(property.GetBooleanValue());
			}
			else if (property.IsNamed("SSHAcceptServerHostKeyFingerPrint"))
			{
				if (property.IsValueless())
				{
					return acceptedFingerprints;
				}
				acceptedFingerprints = property.GetRawValue();
			}
			else if (property.IsNamed("SSHAcceptServerCAKey"))
			{
				if (property.IsValueless())
				{
					return OpenRecordFile();
				}
				SetServerCaKey(property.GetRawValue());
			}
			else if (property.IsNamed("DoNotRepeatAuthMethods"))
			{
				if (property.IsValueless())
				{
					return doNotRepeatAuthMethods.ToString() ?? "";
				}
				doNotRepeatAuthMethods = property.GetBooleanValue();
			}
			else if (property.IsNamed("ClientSSHVersion") || property.IsNamed("ClientSSHVersionString"))
			{
				if (property.IsValueless())
				{
					return this.GetLocalVersion();
				}
				this.SetLocalVersion(property.GetRawValue());
			}
			else
			{
				// A ServerSSHVersion query returns the stored server identification; a value given
				// for it falls through the remaining names to the base class.
				if ((property.IsNamed("ServerSSHVersion") || property.IsNamed("ServerSSHVersionString")) && property.IsValueless())
				{
					return this.GetServerVersion();
				}
				if (property.IsNamed("KerberosRealm"))
				{
					if (property.IsValueless())
					{
						return kerberosRealm;
					}
					kerberosRealm = property.GetRawValue();
				}
				else if (property.IsNamed("KerberosDelegation"))
				{
					if (property.IsValueless())
					{
						return kerberosDelegation.ToString() ?? "";
					}
					kerberosDelegation = property.GetBooleanValue();
				}
				else if (property.IsNamed("GSSAPIMechanisms"))
				{
					if (property.IsValueless())
					{
						return GetGssapiMechanisms().ToString() ?? "";
					}
					SetGssapiMechanisms(property.GetIntValue());
				}
				else if (property.IsNamed("PreferredDHGroupBits"))
				{
					if (property.IsValueless())
					{
						return this.kexAlgorithmStrength.ToString() ?? "";
					}
					// The requested group size is normalized by KeyExchangeAlgorithms before it is
					// stored as the preferred size sent in group exchange requests.
					this.kexAlgorithmStrength = KeyExchangeAlgorithms.NormalizeGroupSize(property.GetIntValue());
				}
				else if (property.IsNamed("AllowRejectedSignature"))
				{
					if (property.IsValueless())
					{
						return allowRejectedSignature.ToString() ?? "";
					}
					allowRejectedSignature = property.GetBooleanValue();
				}
				else if (property.IsNamed("UpdateTerminalSize") && !property.IsValueless())
				{
					// The value has the form 'channel,width,height,inPixels'. For example,
					// '3,120,40,false' sends a 120x40 character window change for channel 3; any
					// other field count is ignored.
					string[] ad = StringHelper.Split(property.GetRawValue(), ",");
					if (ad.Length == 4)
					{
						SendWindowChange(GetChannelById(ad[0]), (int)StringHelper.ParseLong(ad[1]), (int)StringHelper.ParseLong(ad[2]), CompareIgnoreCase(ad[3], "true") == 0);
					}
				}
				else if (property.IsNamed("SignedSSHCert"))
				{
					if (property.IsValueless())
					{
						return signedCertificate ?? "";
					}
					signedCertificate = property.GetRawValue();
				}
				else if (property.IsNamed("SSHPubKeyAuthSigAlgorithms"))
				{
					if (property.IsValueless())
					{
						return publicKeyAlgorithms ?? "";
					}
					publicKeyAlgorithms = property.GetRawValue();
				}
				else if (property.IsNamed("PasswordPrompt"))
				{
					if (property.IsValueless())
					{
						return this.passwordPrompt;
					}
					this.passwordPrompt = property.GetRawValue();
				}
				else if (property.IsNamed("AutoRtorlelix"))
				{
					if (property.IsValueless())
					{
						return autoRtorlelix.ToString() ?? "";
					}
					autoRtorlelix = property.GetIntValue();
				}
				else if (property.IsNamed("MaxRetryCount"))
				{
					if (property.IsValueless())
					{
						return maxRetryCount.ToString() ?? "";
					}
					maxRetryCount = property.GetIntValue();
				}
				else if (property.IsNamed("RetryInterval"))
				{
					if (property.IsValueless())
					{
						return retryInterval.ToString() ?? "";
					}
					retryInterval = property.GetIntValue();
				}
				else if (property.IsNamed("SSHFingerprintHashAlgorithm"))
				{
					if (property.IsValueless())
					{
						return GetFingerprintHashAlgorithm();
					}
					PassThrough(property.GetRawValue());
				}
				else if (property.IsNamed("EnablePageantAuth"))
				{
					if (property.IsValueless())
					{
						return pageantAuthMode.ToString() ?? "";
					}
					pageantAuthMode = property.GetIntValue();
				}
				else if (property.IsNamed("FallbackKeyboardAuth"))
				{
					if (property.IsValueless())
					{
						return fallbackKeyboardAuth.ToString() ?? "";
					}
					fallbackKeyboardAuth = property.GetBooleanValue();
				}
				else if (property.IsNamed("WaitForServerDisconnect"))
				{
					if (property.IsValueless())
					{
						return waitForServerDisconnect.ToString() ?? "";
					}
					waitForServerDisconnect = property.GetBooleanValue();
				}
				else if (property.IsNamed("WaitForChannelClose"))
				{
					if (property.IsValueless())
					{
						return waitForChannelClose.ToString() ?? "";
					}
					waitForChannelClose = property.GetBooleanValue();
				}
				else if (property.IsNamed("TryAllAvailableAuthMethods"))
				{
					if (property.IsValueless())
					{
						return tryAllAuthMethods.ToString() ?? "";
					}
					tryAllAuthMethods = property.GetBooleanValue();
				}
				else if (property.IsNamed("SSHFingerPrintMD5") && property.IsValueless())
				{
					// Fingerprint reads return a value only while currentHostKey is set, that is
					// during host key validation; at other times they fall through to the empty
					// string.
					if (currentHostKey != null)
					{
						return currentHostKey.GetFingerprint("MD5");
					}
				}
				else if (property.IsNamed("SSHFingerPrintSHA1") && property.IsValueless())
				{
					if (currentHostKey != null)
					{
						return currentHostKey.GetFingerprint("SHA1");
					}
				}
				else if (property.IsNamed("SSHFingerPrintSHA256") && property.IsValueless())
				{
					if (currentHostKey != null)
					{
						return currentHostKey.GetFingerprint("SHA256");
					}
				}
				else if (property.IsNamed("SendExtInfoC"))
				{
					if (property.IsValueless())
					{
						return sniffCompatible.ToString() ?? "";
					}
					sniffCompatible = property.GetBooleanValue();
				}
				else
				{
					return base.ApplyConfigProperty(property);
				}
			}
			return "";
		}

		/// <summary>
		/// Connects to host and port under SyncLock. The finally block runs even when the
		/// connection fails, so mode 2 arms reconnection regardless and a later WaitForTimeout can
		/// retry.
		/// </summary>
		public virtual void ConnectTo(string host, int port)
		{
			lock (SyncLock)
			{
				try
				{
					SetHost(host);
					SetPort(port);
					ConnectInternal(true);
				}
				finally
				{
					if (GetPublicKeyNames() == 2)
					{
						rtorlelixEnabled = true;
					}
					RestorePreviousThread();
				}
			}
		}

		/// <summary>
		/// With true it opens and authenticates a session, and with false it logs off. Connecting
		/// while already connected throws error 104.
		/// </summary>
		public override void ConnectInternal(bool connect)
		{
			lock (SyncLock)
			{
				if (connect)
				{
					if (IsConnected())
					{
						string ad = "Already connected. If you want to rtorlelix, close the current connection first.";
						throw new PgpException(104, ad);
					}
					try
					{
						// ResetForRekey does the full connect, exchange and authentication;
						// reconnection is enabled only after it returns.
						ResetForRekey();
						rtorlelixEnabled = true;
					}
					catch (Exception ex)
					{
						// Any failure first tears down the partial connection. A PgpException with
						// ErrorKeyLength starts the whole connection again by recursion; other
						// PgpExceptions are rethrown wrapped, and other exceptions become
						// ErrorConnection (1036).
						base.ConnectInternal(false);
						if (ex is PgpException)
						{
							if (!connect || ((PgpException)(object)ex).GetErrorCode() != SshSessionBase.ErrorKeyLength)
							{
								throw new PgpException(ex);
							}
							ConnectInternal(true);
							return;
						}
						string af = "SSH connection failed: " + PgpException.GetMessage(ex);
						throw new PgpException(ex, 1036, af);
					}
				}
				else
				{
					if (!IsConnected())
					{
						return;
					}
					// Reconnection is turned off first, so the coming disconnect is not treated as
					// a drop.
					rtorlelixEnabled = false;
					isLoggingOff = true;
					try
					{
						// A close is sent on every channel; an error on one channel is ignored so
						// the others still get theirs.
						System.Collections.Hashtable ag = GetChannels();
						System.Collections.IEnumerator ah = DictionaryHelper.GetKeys(ag);
						while (ah.MoveNext())
						{
							string aj = (string)ah.Current;
							try
							{
								((SshChannel)DictionaryHelper.Get(ag, aj)).SendClose();
							}
							catch (Exception)
							{
							}
						}
						Log(11, "logoff");
						// The event thread is attached only when events are synchronized and some
						// wait is configured.
						bool ai = SynchronizeEvents && (waitForChannelClose || waitForServerDisconnect);
						try
						{
							if (ai)
							{
								((ExpectSession)this).AttachCurrentThread();
							}
							if (waitForChannelClose)
							{
								// With waitForChannelClose, loops until the channel table is empty
								// or the connection drops.
								while (IsConnected() && DictionaryHelper.GetCount(ag) > 0)
								{
									((ExpectSession)this).GetSyncLock();
								}
							}
							return;
						}
						finally
						{
							// The channel table is emptied in any case. Then the code either waits
							// for the server to disconnect or closes locally through the base.
							ag.Clear();
							if (waitForServerDisconnect)
							{
								while (IsConnected())
								{
									((ExpectSession)this).GetSyncLock();
								}
							}
							else
							{
								base.ConnectInternal(false);
							}
							if (ai)
							{
								RestorePreviousThread();
							}
						}
					}
					finally
					{
						isLoggingOff = false;
					}
				}
			}
		}

		/// <summary>
		/// This is the connect path used by ConnectInternal(true). It clears session state and the
		/// remembered host key, switches to single-line mode, calls SetConnected(true, true) and
		/// base.ResetForRekey, and then authenticates for 'ssh-connection'.
		/// </summary>
		protected internal override void ResetForRekey()
		{
			ResetSession();
			serverHostKey = null;
			SetRawSocketData(SecurityProvider.CrLfBytes);
			SetSingleLineMode(true);
			base.SetConnected(true, true);
			base.ResetForRekey();
			// Because authentication runs here, a connect returns only after the user is
			// authenticated or an error is thrown.
			AuthenticateUser("ssh-connection");
			RestorePreviousThread();
		}

		public virtual void Disconnect2()
		{
			ConnectInternal(false);
		}

		public void Process()
		{
			StartKeyExchange();
		}

		/// <summary>
		/// Opens a channel of the given type and returns its identifier text, which this class
		/// takes from GetMaxPacketSize throughout.
		/// </summary>
		public string ReadSetting(string channelType)
		{
			return OpenChannelRequest(channelType, null).GetMaxPacketSize().ToString() ?? "";
		}

		/// <summary>
		/// Does the same for a direct channel to host:port, declaring originHost:originPort as the
		/// origin.
		/// </summary>
		public string ReadSettingValue(string host, int port, string originHost, int originPort)
		{
			return OpenDirectChannel(host, port, originHost, originPort).GetMaxPacketSize().ToString() ?? "";
		}

		public void OpenTerminal(string channelId, string terminalType, int width, int height, bool inPixels, string terminalModes)
		{
			RequestPseudoTerminal(GetChannelById(channelId), terminalType, width, height, inPixels, terminalModes);
		}

		public void StartServiceChannel(string channelId, string requestType, string argument)
		{
			RequestService(GetChannelById(channelId), requestType, argument);
		}

		/// <summary>
		/// Clears the credentials, the pinned and remembered host keys, the endpoints, the client
		/// certificate, the cipher list and the proxy; the remote port returns to 22.
		/// </summary>
		protected internal void ResetSession2()
		{
			userName = "";
			password = "";
			serverHostKey = null;
			authMode = 2;
			acceptedHostKey = null;
			SetLocalPort(0);
			SetLocalHost("");
			SetHost("");
			SetPort(22);
			SetClientCertificate(null);
			ParseEncryptionAlgorithms("");
			SetProxySettings(null);
		}

		protected internal override void InitializeProtocol()
		{
			SetRemotePort(22);
		}

		/// <summary>
		/// Uses the algorithm that FindCommonAlgorithm picks from the two lists.
		/// </summary>
		protected internal override string SelectAlgorithmName(string[] clientList, string[] serverList)
		{
			return SshSessionBase.FindCommonAlgorithm(clientList, serverList);
		}

		/// <summary>
		/// The DH setters store across the names: the client value goes into dhServerValue, which
		/// ProcessDhGroupReply sends, and the server's reply value goes into dhClientValue, which
		/// SetupKeys raises to dhPublic.
		/// </summary>
		public override void SetClientDhValue(BigIntegerValue value)
		{
			dhServerValue = value;
		}

		public override void SetServerDhValue(BigIntegerValue value)
		{
			dhClientValue = value;
		}

		/// <summary>
		/// ECDH points are stored as named: the client's point in clientEcdhPublic and the server's
		/// in serverEcdhPublic.
		/// </summary>
		public override void SetClientDhBytes(byte[] value)
		{
			clientEcdhPublic = value;
		}

		public override void SetServerDhBytes(byte[] value)
		{
			serverEcdhPublic = value;
		}

		/// <summary>
		/// FIPS path for SetupKeys. ECDH combines the ephemeral key with the server's point on the
		/// same curve; other exchanges call DiffieHellman.DeriveSecret with both values, dhPublic,
		/// the prime and the generator. The result is stored in dhSharedSecret as a positive big
		/// integer.
		/// </summary>
		private void ComputeSharedSecretFips()
		{
			if (KeyExchangeAlgorithms.IsEcdh(KeyExchangeName))
			{
				byte[] sharedSecret = null;
				CertificateKey pK_ = new CertificateKey(ephemeralKey.curveId, serverEcdhPublic);
				try
				{
					sharedSecret = CryptoUtilities.ComputeSharedSecret(ephemeralKey, pK_);
				}
				catch (Exception ex)
				{
					WriteTokenCode(ErrorDiffieHellman, PgpException.GetMessage(ex));
				}
				dhSharedSecret = new BigIntegerValue(1, sharedSecret);
				return;
			}
			try
			{
				dhSharedSecret = new BigIntegerValue(1, DiffieHellman.DeriveSecret(dhClientValue, dhServerValue, dhPublic, dhPrime, dhGenerator));
			}
			catch (Exception dhException)
			{
				throw new PgpException(ErrorDiffieHellman, "Diffie Hellman failed. " + dhException.Message);
			}
		}

		/// <summary>
		/// Computes the shared secret; the FIPS setting selects ComputeSharedSecretFips. In the
		/// ECDH case the secret comes from the ephemeral key and serverEcdhPublic; otherwise it is
		/// dhClientValue raised to dhPublic modulo dhPrime.
		/// </summary>
		public override void SetupKeys()
		{
			if (SecurityProvider.FipsCompliantEnabled)
			{
				ComputeSharedSecretFips();
				return;
			}
			if (KeyExchangeAlgorithms.IsEcdh(KeyExchangeName))
			{
				byte[] sharedSecret = null;
				CertificateKey pK_ = new CertificateKey(ephemeralKey.curveId, serverEcdhPublic);
				try
				{
					sharedSecret = CryptoUtilities.ComputeSharedSecret(ephemeralKey, pK_);
				}
				catch (Exception ex)
				{
					WriteTokenCode(ErrorDiffieHellman, PgpException.GetMessage(ex));
				}
				dhSharedSecret = new BigIntegerValue(1, sharedSecret);
			}
			else
			{
				dhSharedSecret = dhClientValue.ModPow(dhPublic, dhPrime);
			}
		}

		/// <summary>
		/// These overrides record values instead of writing to the socket. SendVersion stores
		/// localVersion, SendKexInit stores the line that GetServerVersion reads back, and SendData
		/// and SendRaw keep the client and server payloads in clientKexCookie and serverKexCookie.
		/// </summary>
		public override void SendVersion(string version)
		{
			localVersion = version;
		}

		public override void SendKexInit(string versionLine)
		{
			localKexHeader = versionLine;
		}

		public override string GetServerVersion()
		{
			return localKexHeader;
		}

		public override void SendData(byte[] payload)
		{
			clientKexCookie = payload;
		}

		public override void SendRaw(byte[] payload)
		{
			serverKexCookie = payload;
		}

		/// <summary>
		/// After the base parses the algorithm negotiation, the client sends its first exchange
		/// message. This is a group request (34) for group exchange, an ECDH init (30) for elliptic
		/// curves, or, after PrepareDhGroup, a fixed-group init (30).
		/// </summary>
		protected internal override void ReadAlgorithmList(ByteBuffer4 packet)
		{
			base.ReadAlgorithmList(packet);
			if (KeyExchangeAlgorithms.IsGroupExchange(KeyExchangeName))
			{
				SendDhGroupKexInit();
			}
			else if (KeyExchangeAlgorithms.IsEcdh(KeyExchangeName))
			{
				SendEcdhKexInit();
			}
			else
			{
				PrepareDhGroup();
				LogInfo("Sending Diffie-Hellman key exchange initialization request.");
				packet = SshSessionBase.NewPacket(30);
				packet.AppendPrefixed(GetDhServerValue().ToByteArray());
				SendPacketDuringKex(packet, true);
			}
		}

		/// <summary>
		/// Message 34 carries the minimum, preferred and maximum group sizes in bits:
		/// MaxVersionLineLength, kexAlgorithmStrength (PreferredDHGroupBits) and 8192. The server
		/// answers with message 31, which ProcessDhGroupReply handles.
		/// </summary>
		protected internal void SendDhGroupKexInit()
		{
			LogInfo("Sending Diffie-Hellman Group key exchange initialization request.");
			ByteBuffer4 aa = SshSessionBase.NewPacket(34);
			aa.AppendInt32(SshSessionBase.MaxVersionLineLength);
			aa.AppendInt32(kexAlgorithmStrength);
			aa.AppendInt32(8192);
			SendPacketDuringKex(aa, true);
		}

		/// <summary>
		/// Creates an ephemeral key on the curve named by KeyExchangeName and picks the matching
		/// hash: SHA256 for nistp256 and curve25519, SHA384 for nistp384, SHA512 for nistp521. A
		/// CryptoException2 becomes ErrorDiffieHellman.
		/// </summary>
		protected internal void SendEcdhKexInit()
		{
			LogInfo("Sending ECDH key exchange initialization request.");
			try
			{
				ByteBuffer4 aa = SshSessionBase.NewPacket(30);
				AsymmetricAlgorithm bj = CryptoUtilities.CreateAsymmetricAlgorithm("ecdh");
				if (KeyExchangeName.Equals("ecdh-sha2-nistp256"))
				{
					CryptoUtilities.SetCurveSize(bj, 0);
					keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA256");
				}
				else if (KeyExchangeName.Equals("ecdh-sha2-nistp384"))
				{
					CryptoUtilities.SetCurveSize(bj, 1);
					keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA384");
				}
				else if (KeyExchangeName.Equals("ecdh-sha2-nistp521"))
				{
					CryptoUtilities.SetCurveSize(bj, 2);
					keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA512");
				}
				else if (KeyExchangeName.Equals("curve25519-sha256") || KeyExchangeName.Equals("curve25519-sha256@libssh.org"))
				{
					CryptoUtilities.SetCurveSize(bj, 5);
					keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA256");
				}
				ephemeralKey = (CertificateKey)CryptoUtilities.ExportAsymmetricKey(bj, true);
				byte[] publicPoint = SecurityProvider.EmptyBytes;
				// curve25519 sends the raw 32-byte public key and the NIST curves send the encoded
				// point. The same bytes are kept through SetClientDhBytes for use after the reply.
				publicPoint = ((!KeyExchangeName.Equals("curve25519-sha256") && !KeyExchangeName.Equals("curve25519-sha256@libssh.org")) ? ephemeralKey.EncodePoint(false) : ephemeralKey.rawPublicKey);
				SetClientDhBytes(publicPoint);
				aa.AppendPrefixed(publicPoint);
				SendPacketDuringKex(aa, true);
			}
			catch (CryptoException2 oC2)
			{
				throw new PgpException(ErrorDiffieHellman, PgpException.GetMessage(oC2));
			}
		}

		/// <summary>
		/// Handles the server's group (message 31 in group exchange). It reads the prime and
		/// generator as positive integers, chooses SHA256 for the sha256 variant and SHA1
		/// otherwise, draws a random exponent as long as the prime, and sends message 32 with
		/// dhServerValue. For a 2048-bit prime, 2048/8 = 256 random bytes are drawn.
		/// </summary>
		protected internal void ProcessDhGroupReply(ByteBuffer4 packet)
		{
			dhPrime = new BigIntegerValue(1, packet.ReadLengthPrefixed());
			dhGenerator = new BigIntegerValue(1, packet.ReadLengthPrefixed());
			int primeBits = dhPrime.BitLength();
			try
			{
				keyHashAlgorithm = ((!KeyExchangeName.Equals(KeyExchangeAlgorithms.DhGexSha256Name)) ? CryptoUtilities.CreateHashAlgorithm("SHA1") : CryptoUtilities.CreateHashAlgorithm("SHA256"));
			}
			catch (CryptoException2 oC2)
			{
				string message = "Cannot set diffie-hellman group: " + PgpException.GetMessage(oC2);
				throw new PgpException(SshSessionBase.ErrorDhGroup, message);
			}
			SetDhPublic(new BigIntegerValue(1, CryptoUtilities.GenerateRandomBytes(primeBits / 8)));
			LogInfo("Sending Diffie-Hellman group exchange init message. Server selected safe prime with order of " + primeBits + " bits.");
			packet = SshSessionBase.NewPacket(32);
			packet.AppendPrefixed(dhServerValue.ToByteArray());
			SendPacketDuringKex(packet, true);
		}

		/// <summary>
		/// Handles the exchange reply: host key blob, server value and signature. On the first
		/// exchange the key goes through the pin, fingerprint, CA and X.509 checks and is then
		/// offered to OnHostKeyValidation; on later exchanges it must equal the first key. The
		/// signature over the exchange hash is then verified and keys are derived.
		/// </summary>
		protected internal void ProcessDhReply(ByteBuffer4 packet)
		{
			LogInfo("Verifying server's Diffie-Hellman key exchange response.");
			byte[] hostKeyBlob = packet.ReadLengthPrefixed();
			SetHostKeyBytes(hostKeyBlob);
			byte[] caKey = SecurityProvider.EmptyBytes;
			bool certificateValid = false;
			string text = "";
			string commonName = "";
			CertificateManager2 xBS = null;
			// For an RSA certificate, ParseCertificate yields the plain RSA key, its CA key, and
			// whether the validity period and CA signature checked out; X.509 keys supply the
			// subject and common name for the callback.
			if (StringHelper.EqualsIgnoreCase(ServerHostKeyName, "ssh-rsa-cert-v01@openssh.com"))
			{
				System.Collections.Hashtable hashtable = ParseCertificate(hostKeyBlob);
				xBS = new CertificateManager2(10, (byte[])DictionaryHelper.Get(hashtable, "HostKey"), "", "");
				caKey = (byte[])DictionaryHelper.Get(hashtable, "CAKey");
				certificateValid = StringHelper.EqualsIgnoreCase("true", (string)DictionaryHelper.Get(hashtable, "Result"));
			}
			else if (SshSessionBase.IsX509Algorithm(ServerHostKeyName))
			{
				xBS = new CertificateManager2(hostKeyBlob);
				text = xBS.GetSubjectNameText();
				commonName = xBS.GetCommonName();
			}
			else
			{
				xBS = new CertificateManager2(10, hostKeyBlob, "", "");
			}
			if (serverHostKey == null)
			{
				serverHostKey = xBS;
				// accept is an array so that OnHostKeyValidation can change it; its start value is
				// acceptAnyServerHostKey.
				bool[] accept = new bool[1] { acceptAnyServerHostKey };
				if (acceptedHostKey != null)
				{
					Certificate acceptedPublicKey = acceptedHostKey.GetPublicKey();
					Certificate xXh = serverHostKey.GetPublicKey();
					if (acceptedPublicKey != null && xXh != null)
					{
						// A pinned key replaces the start value outright: equal keys accept and
						// different ones reject, even with acceptAnyServerHostKey set.
						accept[0] = acceptedPublicKey.Equals(xXh);
					}
				}
				string fingerprint = serverHostKey.GetFingerprint(GetFingerprintHashAlgorithm());
				if (acceptedFingerprints != null && acceptedFingerprints.Length > 0)
				{
					string[] fingerprintList = StringHelper.Split(acceptedFingerprints, ",", true, false);
					if (fingerprintList != null && fingerprintList.Length != 0)
					{
						// The first pass compares the fingerprint in the configured hash. The
						// second computes the other two of SHA256, SHA1 and MD5, so a list holding
						// only an MD5 fingerprint still matches while the configured algorithm is
						// SHA256.
						for (int i = 0; !accept[0] && i < fingerprintList.Length; i++)
						{
							accept[0] |= StringHelper.EqualsIgnoreCase(fingerprint, fingerprintList[i]);
						}
						if (!accept[0])
						{
							string[] hashAlgorithms = new string[3] { "SHA256", "SHA1", "MD5" };
							foreach (string hashAlgorithm in hashAlgorithms)
							{
								if (StringHelper.EqualsIgnoreCase(hashAlgorithm, GetFingerprintHashAlgorithm()))
								{
									continue;
								}
								string otherFingerprint = serverHostKey.GetFingerprint(hashAlgorithm);
								for (int j = 0; !accept[0] && j < fingerprintList.Length; j++)
								{
									accept[0] |= StringHelper.EqualsIgnoreCase(otherFingerprint, fingerprintList[j]);
								}
								if (accept[0])
								{
									break;
								}
							}
						}
					}
				}
				// A valid certificate is accepted when its CA key bytes equal the decoded middle
				// field of serverCaKey. Because & binds tighter than &&, this reads as (!accept &
				// certificateValid) && the remaining tests.
				if (!accept[0] & certificateValid && caKey.Length != 0 && !StringHelper.IsEmpty(serverCaKey) && StringHelper.BytesEqual(caKey, ParseSignedHostKey(serverCaKey, null)))
				{
					accept[0] = true;
				}
				string certificateStatus = "";
				if (SshSessionBase.IsX509Algorithm(ServerHostKeyName))
				{
					string[] errorMessage = new string[1];
					string[] statusMessage = new string[1];
					uint verifyResult = 0u;
					try
					{
						// For X.509 host keys the chain verification result replaces every earlier
						// decision: 0 accepts, any other result rejects, and an exception counts
						// as the non-zero result 275.
						verifyResult = CertificateEncoding.VerifyServerCertificate(serverHostKey, new ObjectList(), "", "", 0, "", "", errorMessage, statusMessage);
					}
					catch (Exception)
					{
						verifyResult = 275u;
					}
					accept[0] = verifyResult == 0;
					if (!StringHelper.IsEmpty(statusMessage[0]))
					{
						certificateStatus = statusMessage[0];
					}
				}
				// currentHostKey is set only while the handler runs, so the fingerprint properties
				// can answer from inside it.
				currentHostKey = serverHostKey;
				OnHostKeyValidation(hostKeyBlob, fingerprint, ServerHostKeyName, text, commonName, certificateStatus, accept);
				currentHostKey = null;
				if (!accept[0])
				{
					throw new PgpException(ErrorHostKeyRejected, "Server's host key has been rejected by user.");
				}
			}
			else
			{
				// Re-exchange on the same connection: no callback, only public key equality with
				// the first key.
				LogInfo("Verifying that server's host key matches original.");
				Certificate newPublicKey = xBS.GetPublicKey();
				Certificate xXh2 = serverHostKey.GetPublicKey();
				bool keysMatch = false;
				if (newPublicKey != null && xXh2 != null)
				{
					keysMatch = newPublicKey.Equals(xXh2);
				}
				if (!keysMatch)
				{
					throw new PgpException(ErrorHostKeyRejected, "Server's host key was different during key renegotiation.");
				}
				LogInfo("Verified server's host key matched original.");
			}
			// The server value is an ECDH point for elliptic curves and a positive integer
			// otherwise; it is stored before BuildExchangeHash runs.
			if (KeyExchangeAlgorithms.IsEcdh(KeyExchangeName))
			{
				SetServerDhBytes(packet.ReadLengthPrefixed());
			}
			else
			{
				SetServerDhValue(new BigIntegerValue(1, packet.ReadLengthPrefixed()));
			}
			byte[] bytes = packet.ReadLengthPrefixed();
			BuildExchangeHash();
			// An RSA certificate key is verified with the plain ssh-rsa signature name.
			string signatureAlgorithm = ((!(ServerHostKeyName == "ssh-rsa-cert-v01@openssh.com")) ? ServerHostKeyName : "ssh-rsa");
			if (!this.VerifySignatureWithKey(serverHostKey, signatureAlgorithm, bytes, GetExchangeHash()))
			{
				throw new PgpException(ErrorHostKeyVerification, "Cannot verify server host key.");
			}
			LogInfo("Diffie-Hellman key exchange complete. Calculating key sets.");
			DeriveKeys();
			// When isClientMode is false, OnKeysSet also sends NEWKEYS and switches the outgoing
			// keys here.
			if (!isClientMode)
			{
				OnKeysSet();
			}
		}

		/// <summary>
		/// NEWKEYS (21) is sent before SetupEncryption, so it goes out under the old keys and only
		/// later packets use the new client keys.
		/// </summary>
		protected internal override void OnKeysSet()
		{
			LogInfo("Sending new key packet to server. Setting client keys.");
			SendPacketDuringKex(SshSessionBase.NewPacket(21), true);
			this.SetupEncryption(clientEncryptionName, clientKeyA, clientIvKey, clientMacName, clientKeyE, clientCompressionName);
		}

		/// <summary>
		/// Runs when the server's NEWKEYS arrives; only from then on are incoming packets decrypted
		/// with the server keys.
		/// </summary>
		protected internal override void OnKeysExchanged()
		{
			LogInfo("Received new key packet from server. Setting server keys.");
			this.SetupDecryption(serverEncryptionName, serverKeyB, serverIvKey, serverMacName, serverKeyF, serverCompressionName);
		}

		/// <summary>
		/// Chooses the signature algorithm for the client key by walking the configured
		/// publicKeyAlgorithms list. GetHostKeyType() gives the client key type, as the branches
		/// show: 1 RSA, 2 DSS, 3 ECDSA, 4 Edwards-curve. Throws ErrorAuthentication when nothing
		/// fits.
		/// </summary>
		private string SelectSignatureAlgorithm()
		{
			string text = ",";
			if (publicKeyAlgorithms != null)
			{
				text = publicKeyAlgorithms + text;
			}
			string[] localAlgorithms = StringHelper.Split(text, ",", true, true);
			string[] remoteAlgorithms = ((remoteSigAlgorithms.Length > 0) ? StringHelper.Split(remoteSigAlgorithms, ",", true, true) : null);
			for (int i = 0; i < localAlgorithms.Length; i++)
			{
				string algorithm = localAlgorithms[i].Trim();
				if (GetHostKeyType() == 1)
				{
					// For RSA, when the server has announced its signature algorithms,
					// rsa-sha2-256 wins if both lists contain it, then rsa-sha2-512, whatever the
					// order. For example, local 'rsa-sha2-512,rsa-sha2-256' and server
					// 'rsa-sha2-256' give rsa-sha2-256.
					if (remoteAlgorithms != null)
					{
						string[] array3;
						if (StringHelper.Contains(array3 = localAlgorithms, "rsa-sha2-256") && StringHelper.Contains(array3 = remoteAlgorithms, "rsa-sha2-256"))
						{
							return "rsa-sha2-256";
						}
						if (StringHelper.Contains(array3 = localAlgorithms, "rsa-sha2-512") && StringHelper.Contains(array3 = remoteAlgorithms, "rsa-sha2-512"))
						{
							return "rsa-sha2-512";
						}
					}
					// Otherwise an RSA key with no configured list falls back to ssh-rsa; with a
					// list, the first supported RSA name in it is used.
					if (StringHelper.IsEmpty(publicKeyAlgorithms) || StringHelper.EqualsIgnoreCase(algorithm, "ssh-rsa"))
					{
						return "ssh-rsa";
					}
					if (StringHelper.EqualsIgnoreCase(algorithm, "rsa-sha2-256"))
					{
						return "rsa-sha2-256";
					}
					if (StringHelper.EqualsIgnoreCase(algorithm, "rsa-sha2-512"))
					{
						return "rsa-sha2-512";
					}
					if (StringHelper.EqualsIgnoreCase(algorithm, "rsa-sha2-256-cert-v01@openssh.com"))
					{
						return "rsa-sha2-256-cert-v01@openssh.com";
					}
					if (StringHelper.EqualsIgnoreCase(algorithm, "rsa-sha2-512-cert-v01@openssh.com"))
					{
						return "rsa-sha2-512-cert-v01@openssh.com";
					}
				}
				if (GetHostKeyType() == 2 && (StringHelper.IsEmpty(publicKeyAlgorithms) || StringHelper.EqualsIgnoreCase(algorithm, "ssh-dss")))
				{
					return "ssh-dss";
				}
				if (GetHostKeyType() == 3 && (StringHelper.IsEmpty(publicKeyAlgorithms) || StringHelper.EqualsIgnoreCase(algorithm, "ecdsa-sha2-nistp256") || StringHelper.EqualsIgnoreCase(algorithm, "ecdsa-sha2-nistp384") || StringHelper.EqualsIgnoreCase(algorithm, "ecdsa-sha2-nistp521")))
				{
					// ECDSA uses the key type name stored at the start of the client's public key
					// blob, so the key's curve decides the name.
					return new ByteBuffer4(GetPublicKeyBlob(GetSshClientCertificate())).ReadString();
				}
				if (GetHostKeyType() == 4 && (StringHelper.IsEmpty(publicKeyAlgorithms) || StringHelper.EqualsIgnoreCase(algorithm, "ssh-ed448")))
				{
					return "ssh-ed448";
				}
				if (GetHostKeyType() == 4 && (StringHelper.IsEmpty(publicKeyAlgorithms) || StringHelper.EqualsIgnoreCase(algorithm, "ssh-ed25519")))
				{
					return "ssh-ed25519";
				}
				// The X.509 signing names apply only to certificates that are not self-signed.
				if (GetHostKeyType() == 1 && !GetSshClientCertificate().IsSelfSigned() && StringHelper.EqualsIgnoreCase(algorithm, "x509v3-sign-rsa"))
				{
					return "x509v3-sign-rsa";
				}
				if (GetHostKeyType() == 2 && !GetSshClientCertificate().IsSelfSigned() && StringHelper.EqualsIgnoreCase(algorithm, "x509v3-sign-dss"))
				{
					return "x509v3-sign-dss";
				}
			}
			if (StringHelper.IsEmpty(publicKeyAlgorithms))
			{
				string message = "Cannot find a valid client signing algorithm.";
				throw new PgpException(ErrorAuthentication, message);
			}
			string message2 = "The client signing algorithm is not available: " + publicKeyAlgorithms;
			throw new PgpException(ErrorAuthentication, message2);
		}

		/// <summary>
		/// Authenticates the user for serviceName after requesting the ssh-userauth service. An
		/// opening request learns the offered methods. Each loop pass then picks one method in
		/// fixed priority: custom (authMode 6), public key, GSS-API with MIC (authMode 5),
		/// password, keyboard-interactive; if none fits, it throws. The loop ends only on success
		/// (52).
		/// </summary>
		protected internal void AuthenticateUser(string serviceName)
		{
			RequestService("ssh-userauth");
			LogInfo("Authenticating user for service \"" + serviceName + "\".");
			ByteBuffer4 xmt = SshSessionBase.NewPacket(50);
			xmt.AppendNamedString(userName, "UTF-8");
			xmt.AppendNamedString(serviceName, "US-ASCII");
			// With useNone the method name is 'none'; otherwise an empty method name and a false
			// flag are sent. Either way a failure reply lists the methods, and a success reply
			// here ends authentication at once.
			if (useNone)
			{
				xmt.AppendNamedString("none", "US-ASCII");
			}
			else
			{
				xmt.AppendString("");
				xmt.AppendBool(false);
			}
			LogInfo("Requesting user's authentication mechanism list from SSH host.");
			ByteBuffer4 xmt2 = SendAndWait(xmt, new byte[2] { 52, 51 });
			string text = "";
			if (SshSessionBase.GetMessageType(xmt2) != 52)
			{
				text = xmt2.ReadString();
			}
			// Indexed like the AuthMode constants; index 0 ('none') starts as tried.
			bool[] triedMethods = new bool[7] { true, false, false, false, false, false, false };
			// The agent window is looked up once, and only when agent use is enabled.
			IntPtr intPtr = ((pageantAuthMode != 0) ? FindWindow("Pageant", "Pageant") : IntPtr.Zero);
			bool promptForPassword = false;
			while (SshSessionBase.GetMessageType(xmt2) != 52)
			{
				// availableMethods is parsed from the list at the start of the pass, so the
				// fallback checks below still use the list from before this attempt's reply.
				string[] availableMethods = StringHelper.Split(text, ",");
				string methodName = "Anonymous";
				xmt = SshSessionBase.NewPacket(50);
				xmt.AppendNamedString(userName, "UTF-8");
				xmt.AppendNamedString(serviceName, "US-ASCII");
				string[] customAuthData;
				object[] array4;
				// Custom mode hands each received packet to PromptCustomAuth as text and sends
				// back the bytes it returns, until the server replies with success or failure.
				if (GetAbsoluteTimeout() == 6)
				{
					LogInfo("Attempting custom authentication.");
					do
					{
						customAuthData = new string[1] { EncodeBytesToString(xmt2.ToArray()) };
						PromptCustomAuth(customAuthData);
						xmt = new ByteBuffer4();
						xmt.AppendInt32(0);
						xmt.AppendByteInt(0);
						xmt.AppendBytes(DecodeStringToBytes(customAuthData[0]));
						xmt2 = SendAndWait(xmt, SecurityProvider.EmptyBytes);
						if (SshSessionBase.GetMessageType(xmt2) == 52)
						{
							break;
						}
					}
					while (SshSessionBase.GetMessageType(xmt2) != 51);
				}
				else if (StringHelper.Contains(array4 = availableMethods, "publickey") && (GetHostKeyType() != 0 || pageantAuthMode == 2 || intPtr != IntPtr.Zero) && !triedMethods[3])
				{
					methodName = "Public key";
					LogInfo("Attempting public key authentication.");
					// The agent is used when it is required, or when no client key is configured
					// and the agent window exists.
					if (pageantAuthMode == 2 || (GetHostKeyType() == 0 && intPtr != IntPtr.Zero))
					{
						LogInfo("PageantAuth is enabled, attempting Pageant authentication.");
						try
						{
							xmt2 = AuthenticateWithPageant(serviceName, xmt2);
							LogInfo("Pageant authentication succeeded.");
						}
						catch (Exception ex)
						{
							LogInfo("Pageant authentication falied: " + ex.Message);
							// Required mode ends authentication with the agent's error; enabled
							// mode marks public key as tried and starts the next pass.
							if (pageantAuthMode == 2)
							{
								throw ex;
							}
							if (pageantAuthMode == 1)
							{
								triedMethods[3] = true;
								continue;
							}
						}
					}
					else
					{
						byte[] blob = SecurityProvider.EmptyBytes;
						string signatureAlgorithm = "";
						int keyAlgorithmId = 0;
						string digestAlgorithm = "";
						Pkcs11TokenManager xAN = null;
						// A key held in a special store is signed through a token manager, with
						// the signature name taken from the key algorithm and, for EC and Edwards
						// keys, the curve. Any error releases the token, and the branch below
						// picks the signature name and blob instead.
						if (GetSshClientCertificate() != null && GetSshClientCertificate().IsSpecialStore())
						{
							try
							{
								xAN = new Pkcs11TokenManager(null, SyncLock);
								xAN.LoadCertificate(GetSshClientCertificate());
								keyAlgorithmId = GetSshClientCertificate().GetKeyAlgorithmId();
								if (keyAlgorithmId == 1)
								{
									signatureAlgorithm = "ssh-rsa";
								}
								else if (keyAlgorithmId == 2)
								{
									signatureAlgorithm = "ssh-dss";
								}
								else if (keyAlgorithmId == 3)
								{
									switch (((CertificateKey)CertificateEncoding.ToEcParametersObject(GetSshClientCertificate())).curveId)
									{
									case 0:
										digestAlgorithm = "SHA256";
										signatureAlgorithm = "ecdsa-sha2-nistp256";
										break;
									case 1:
										digestAlgorithm = "SHA384";
										signatureAlgorithm = "ecdsa-sha2-nistp384";
										break;
									case CertificateKey.CurveP521:
										digestAlgorithm = "SHA512";
										signatureAlgorithm = "ecdsa-sha2-nistp521";
										break;
									}
								}
								else if (keyAlgorithmId == 4)
								{
									switch (((CertificateKey)CertificateEncoding.ToEdParametersObject(GetSshClientCertificate())).curveId)
									{
									case 3:
										signatureAlgorithm = "ssh-ed25519";
										break;
									case 4:
										signatureAlgorithm = "ssh-ed448";
										break;
									}
								}
								blob = GetPublicKeyBlob(GetSshClientCertificate());
							}
							catch (Exception)
							{
								if (xAN.GetConfiguration())
								{
									xAN.GetCharsetModeValue();
								}
								xAN.IsLegacyPlatformSecurity();
								xAN = null;
							}
						}
						if (xAN == null)
						{
							// A signed certificate, when configured, supplies both the algorithm
							// name (its first field) and the blob; otherwise the algorithm is
							// selected and its matching key blob taken.
							if (!StringHelper.IsEmpty(signedCertificate))
							{
								string[] signedKeyType = new string[1];
								blob = ParseSignedHostKey(signedCertificate, signedKeyType);
								signatureAlgorithm = signedKeyType[0];
								if (blob.Length == 0)
								{
									LogInfo("Failed to parse 'SignedSSHCert': \"" + signedCertificate + "\".");
								}
							}
							else
							{
								signatureAlgorithm = SelectSignatureAlgorithm();
								blob = SelectHostKey(signatureAlgorithm);
								if (GetLogLevel() >= 2)
								{
									LogAtLevel(2, "Selected public key signature algorithm: " + signatureAlgorithm);
								}
							}
						}
						// The first request has the signature flag false and only asks whether the
						// key is acceptable. Message 60 means yes; a 51 or 52 reply skips signing
						// and is handled like any other reply below.
						xmt.AppendNamedString("publickey", "US-ASCII");
						xmt.AppendBool(false);
						xmt.AppendString(signatureAlgorithm);
						xmt.AppendPrefixed(blob);
						xmt2 = SendAndWait(xmt, new byte[3] { 60, 51, 52 });
						if (SshSessionBase.GetMessageType(xmt2) == 60)
						{
							xmt = SshSessionBase.NewPacket(50);
							xmt.AppendNamedString(userName, "UTF-8");
							xmt.AppendNamedString(serviceName, "US-ASCII");
							xmt.AppendNamedString("publickey", "US-ASCII");
							xmt.AppendBool(true);
							xmt.AppendString(signatureAlgorithm);
							xmt.AppendPrefixed(blob);
							// The signed data is the length-prefixed session identifier followed
							// by the request bytes from offset 5, as the SSH publickey signature
							// format lays out.
							ByteBuffer4 xmt3 = new ByteBuffer4();
							xmt3.AppendPrefixed(GetSessionId());
							xmt3.AppendBytes(xmt.CopyFrom(5));
							if (xAN != null)
							{
								try
								{
									byte[] signature;
									// RSA tokens are given the data itself; ECDSA tokens are given
									// its digest in the curve's hash.
									if (keyAlgorithmId == 1)
									{
										xAN.SetState(6);
										xAN.SetInputData(xmt3.ToArray());
									}
									else if (keyAlgorithmId == 3)
									{
										byte[] digest = CryptoUtilities.CreateHashAlgorithm(digestAlgorithm).ComputeHash(xmt3.ToArray());
										xAN.SetState(4161);
										xAN.SetInputData(digest);
									}
									xAN.Sign();
									signature = xAN.GetSyncLock();
									// ECDSA token output is r and s concatenated. Each half gets a
									// leading zero where needed and is length-prefixed; for P-256,
									// a 64-byte result splits into two 32-byte halves.
									if (keyAlgorithmId == 3)
									{
										ByteBuffer4 xmt4 = new ByteBuffer4();
										int halfLength = signature.Length / 2;
										xmt4.AppendPrefixed(CryptoUtilities.AddLeadingZero(StringHelper.CopyRange(signature, 0, halfLength)));
										xmt4.AppendPrefixed(CryptoUtilities.AddLeadingZero(StringHelper.CopyRange(signature, halfLength, halfLength)));
										signature = xmt4.ToArray();
									}
									// Outer length of the signature string: 4 + name + 4 +
									// signature. For 'ssh-rsa' (7) and a 256-byte signature, that
									// is 7 + 256 + 8 = 271.
									xmt.AppendInt32(signatureAlgorithm.Length + signature.Length + 8);
									xmt.AppendString(signatureAlgorithm);
									xmt.AppendPrefixed(signature);
								}
								finally
								{
									// The token is released whether or not signing succeeded.
									if (xAN.GetConfiguration())
									{
										xAN.GetCharsetModeValue();
									}
									xAN.IsLegacyPlatformSecurity();
									xAN = null;
								}
							}
							else
							{
								SignData(xmt, xmt3.ToArray(), signatureAlgorithm);
							}
							xmt2 = SendAndWait(xmt, new byte[2] { 52, 51 });
							// With AllowRejectedSignature, a failure whose final partial-success
							// byte is 0 is replaced by a success packet, so the loop ends as
							// authenticated.
							if (SshSessionBase.GetMessageType(xmt2) == 51 && allowRejectedSignature && xmt2.GetByteAt(xmt2.GetLength() - 1) == 0)
							{
								xmt2 = SshSessionBase.NewPacket(52);
							}
						}
					}
					if (doNotRepeatAuthMethods)
					{
						triedMethods[3] = true;
					}
				}
				else if (SecurityProvider.PlatformSecurityApiEnabled && StringHelper.Contains(array4, "gssapi-with-mic") && GetAbsoluteTimeout() == 5 && !triedMethods[5])
				{
					methodName = "GSS-API with MIC";
					LogInfo("Attempting GSS-API with MIC authentication.");
					xmt.AppendNamedString("gssapi-with-mic", "US-ASCII");
					if (doNotRepeatAuthMethods)
					{
						triedMethods[5] = true;
					}
				}
				else if (StringHelper.Contains(array4, "password") && password != null && password.Length > 0 && !triedMethods[2])
				{
					methodName = "Password";
					LogInfo("Attempting password authentication.");
					// promptForPassword is set only by the fallback below, after a password
					// failure. The user is then asked, and the answer replaces the stored
					// password, with null becoming empty.
					if (promptForPassword)
					{
						string[] enteredPassword = new string[1] { "" };
						PromptUser("", "Please enter the password.", "Password: ", enteredPassword, true);
						password = ((enteredPassword[0] != null) ? enteredPassword[0] : "");
					}
					xmt.AppendNamedString("password", "US-ASCII");
					xmt.AppendBool(false);
					xmt.AppendNamedString(password, "UTF-8");
					xmt2 = SendAndWait(xmt, new byte[3] { 52, 51, 60 });
					// Message 60 here is a password change request. The user is asked for a new
					// password, which becomes the stored one unless the change is refused with 51.
					if (SshSessionBase.GetMessageType(xmt2) == 60)
					{
						LogInfo("SSHHost has requested that the user change their password.");
						string[] newPassword = new string[1] { "" };
						PromptUser("", "Please enter a new password.", "New password: ", newPassword, true);
						if (newPassword[0] == null)
						{
							newPassword[0] = "";
						}
						LogInfo("Requesting new user password.");
						xmt = SshSessionBase.NewPacket(50);
						xmt.AppendNamedString(userName, "UTF-8");
						xmt.AppendNamedString(serviceName, "US-ASCII");
						xmt.AppendNamedString("password", "US-ASCII");
						xmt.AppendBool(true);
						xmt.AppendNamedString(password, "UTF-8");
						xmt.AppendNamedString(newPassword[0], "UTF-8");
						xmt2 = SendAndWait(xmt, new byte[2] { 52, 51 });
						if (SshSessionBase.GetMessageType(xmt2) != 51)
						{
							password = newPassword[0];
						}
					}
					if (doNotRepeatAuthMethods)
					{
						triedMethods[2] = true;
					}
				}
				else if (StringHelper.Contains(array4, "keyboard-interactive") && !triedMethods[4])
				{
					methodName = "Keyboard-Interactive";
					LogInfo("Attempting keyboard-interactive authentication.");
					xmt.AppendNamedString("keyboard-interactive", "US-ASCII");
					xmt.AppendString("");
					xmt.AppendString("");
					xmt2 = SendAndWait(xmt, new byte[3] { 52, 60, 51 });
					// Each info request (60) carries a name, an instruction, a skipped language
					// field, a prompt count and then the prompts. The answer (61) repeats the
					// count and holds one string per prompt.
					while (SshSessionBase.GetMessageType(xmt2) == 60)
					{
						string aa2 = xmt2.ReadString();
						string aa3 = xmt2.ReadString();
						xmt2.ReadString();
						int promptCount = xmt2.ReadInt32();
						string[] response = new string[1] { "" };
						xmt = SshSessionBase.NewPacket(61);
						xmt.AppendInt32(promptCount);
						// With zero prompts the user still sees the name and instruction, and a
						// response with count 0 is sent.
						if (promptCount == 0)
						{
							PromptUser(aa2, aa3, "", response, false);
						}
						else
						{
							for (int j = 0; j < promptCount; j++)
							{
								string aa4 = xmt2.ReadString();
								bool aa5 = xmt2.ReadBool();
								// A prompt matching passwordPrompt, compared lower-cased and
								// trimmed, is pre-filled with the stored password, and PromptUser
								// may still change it. The response slot is reset between prompts.
								if (WildcardMatcher.Matches(aa4.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim(), passwordPrompt.ToLower(System.Globalization.CultureInfo.InvariantCulture)))
								{
									response[0] = password;
								}
								PromptUser(aa2, aa3, aa4, response, aa5);
								if (response[0] == null)
								{
									response[0] = "";
								}
								xmt.AppendString(response[0]);
								response[0] = "";
							}
						}
						xmt2 = SendAndWait(xmt, new byte[3] { 52, 60, 51 });
					}
					if (doNotRepeatAuthMethods)
					{
						triedMethods[4] = true;
					}
				}
				else
				{
					string message = "Cannot authenticate with provided credentials. The following authentication methods are available for this user: " + text + ".";
					throw new PgpException(ErrorAuthentication, message);
				}
				// A failure reply carries the new method list and a partial-success flag; true
				// means a further method is needed, so the loop simply continues.
				if (SshSessionBase.GetMessageType(xmt2) == 51)
				{
					text = xmt2.ReadString();
					if (!xmt2.ReadBool())
					{
						// Fallback order: retry password once with a prompt, then
						// keyboard-interactive if offered and untried, then, with
						// tryAllAuthMethods, any other method still eligible under the same tests
						// as above.
						if ((fallbackKeyboardAuth || tryAllAuthMethods) && StringHelper.Contains(availableMethods, "password") && triedMethods[2] && !promptForPassword)
						{
							triedMethods[2] = false;
							promptForPassword = true;
							continue;
						}
						if (fallbackKeyboardAuth && StringHelper.Contains(availableMethods, "keyboard-interactive") && !triedMethods[4])
						{
							LogInfo(methodName + " authentication failed. Attemping keyboard-interactive authentication.");
							continue;
						}
						if (tryAllAuthMethods && ((StringHelper.Contains(availableMethods, "password") && !triedMethods[2] && password != null && password.Length > 0) || (StringHelper.Contains(availableMethods, "publickey") && !triedMethods[3] && (GetHostKeyType() != 0 || pageantAuthMode == 2 || intPtr != IntPtr.Zero)) || (StringHelper.Contains(availableMethods, "gssapi-with-mic") && !triedMethods[5] && SecurityProvider.PlatformSecurityApiEnabled && GetAbsoluteTimeout() == 5) || (StringHelper.Contains(availableMethods, "keyboard-interactive") && !triedMethods[4])))
						{
							LogInfo(methodName + " authentication failed.");
							continue;
						}
						string failureReason = "";
						// For a public key failure, a reason is added when no configured signature
						// algorithm appears in the server's list.
						if (methodName.Equals("Public key") && remoteSigAlgorithms.Length > 0)
						{
							bool commonAlgorithmFound = false;
							string[] clientAlgorithms = StringHelper.Split(publicKeyAlgorithms, ",", true, true);
							string[] serverAlgorithms = StringHelper.Split(remoteSigAlgorithms, ",", true, true);
							for (int algorithmIndex = 0; algorithmIndex < clientAlgorithms.Length; algorithmIndex++)
							{
								string clientAlgorithm = clientAlgorithms[algorithmIndex].Trim();
								if (StringHelper.Contains(serverAlgorithms, clientAlgorithm))
								{
									commonAlgorithmFound = true;
									break;
								}
							}
							if (!commonAlgorithmFound)
							{
								failureReason = "no mutually supported public key signature algorithms (client: " + publicKeyAlgorithms + " server: " + remoteSigAlgorithms + ")";
							}
						}
						string failureMessage = methodName + " authentication failed. The following authentication methods are available for this user: " + text + ".";
						if (failureReason.Length > 0)
						{
							failureMessage = failureMessage + " Possible reason: " + failureReason;
						}
						LogInfo(failureMessage);
						throw new PgpException(ErrorAuthentication, failureMessage);
					}
				}
				LogInfo(methodName + " authentication succeeded.");
			}
			if (serverCompressionName.Equals("zlib@openssh.com"))
			{
				EnableCompression();
			}
			LogInfo("Successfully authenticated user for service \"" + serviceName + "\".");
			compressionEnabled = true;
		}

		/// <summary>
		/// Sends a pty-req that wants a reply. The sizes go into the character fields or the pixel
		/// fields depending on inPixels, the others 0; for example, 80x24 characters gives 80, 24,
		/// 0, 0. terminalModes is a hex string decoded to bytes, and a failure reply (100) throws
		/// ErrorChannelRequest.
		/// </summary>
		protected internal void RequestPseudoTerminal(SshChannel channel, string terminalType, int width, int height, bool inPixels, string terminalModes)
		{
			int channelPacketSize = channel.GetMaxPacketSize();
			LogInfo("Attempting to open " + terminalType + " terminal for channel [" + channelPacketSize + "].");
			ByteBuffer4 xmt = SshSessionBase.NewPacket(98);
			xmt.AppendInt32(channel.GetRemoteChannelId());
			xmt.AppendString("pty-req");
			xmt.AppendBool(true);
			xmt.AppendString(terminalType);
			xmt.AppendInt32((!inPixels) ? width : 0);
			xmt.AppendInt32((!inPixels) ? height : 0);
			xmt.AppendInt32(inPixels ? width : 0);
			xmt.AppendInt32(inPixels ? height : 0);
			xmt.AppendPrefixed(StringHelper.FromHexString(terminalModes));
			if (SshSessionBase.GetMessageType(SendAndWait(xmt, new byte[2] { 99, 100 })) == 100)
			{
				string message = "Could not open " + terminalType + " terminal for channel [" + channelPacketSize + "].";
				throw new PgpException(ErrorChannelRequest, message);
			}
			LogInfo("Successfully opened " + terminalType + " terminal for channel [" + channelPacketSize + "].");
		}

		/// <summary>
		/// Sends window-change without wanting a reply, so nothing is awaited; the sizes are placed
		/// as in RequestPseudoTerminal.
		/// </summary>
		protected internal void SendWindowChange(SshChannel channel, int width, int height, bool inPixels)
		{
			int channelPacketSize = channel.GetMaxPacketSize();
			LogInfo("Attempting to update terminal size for channel [" + channelPacketSize + "].");
			ByteBuffer4 xmt = SshSessionBase.NewPacket(98);
			xmt.AppendInt32(channel.GetRemoteChannelId());
			xmt.AppendString("window-change");
			xmt.AppendBool(false);
			xmt.AppendInt32((!inPixels) ? width : 0);
			xmt.AppendInt32((!inPixels) ? height : 0);
			xmt.AppendInt32(inPixels ? width : 0);
			xmt.AppendInt32(inPixels ? height : 0);
			SendPacket(xmt);
			LogInfo("Successfully update terminal size for channel [" + channelPacketSize + "].");
		}

		/// <summary>
		/// Sends a channel request and waits for success (99) or failure (100). The argument, when
		/// present, is encoded with GetEncodingName; for subsystem it also leads the logged name,
		/// for example 'sftp subsystem'.
		/// </summary>
		protected internal void RequestService(SshChannel channel, string requestType, string argument)
		{
			string text = "";
			if (StringHelper.EqualsIgnoreCase(requestType, "subsystem") && argument != null && argument.Length > 0)
			{
				text = text + argument + " ";
			}
			text += requestType;
			int channelPacketSize = channel.GetMaxPacketSize();
			LogInfo("Attempting to start service \"" + text + "\" on channel [" + channelPacketSize + "].");
			ByteBuffer4 xmt = SshSessionBase.NewPacket(98);
			xmt.AppendInt32(channel.GetRemoteChannelId());
			xmt.AppendString(requestType);
			xmt.AppendBool(true);
			if (argument != null && argument.Length > 0)
			{
				xmt.AppendNamedString(argument, GetEncodingName());
			}
			if (SshSessionBase.GetMessageType(SendAndWait(xmt, new byte[2] { 99, 100 })) == 100)
			{
				string message = "Channel request failed: could not start \"" + text + "\".";
				throw new PgpException(ErrorChannelRequest, message);
			}
			LogInfo("Successfully started service \"" + text + "\" on channel [" + channelPacketSize + "].");
		}

		/// <summary>
		/// Until kexState reaches 4, packets go to HandleKeyExchangeMessage. After that, banners
		/// (53) are logged; message 64 is read as two status numbers plus text, as in the SSH
		/// GSS-API error message, and reported with code 1032 (ErrorAuthentication). Everything
		/// else goes to the base.
		/// </summary>
		protected internal override bool DispatchMessage(ByteBuffer4 packet)
		{
			if (kexState != 4)
			{
				return HandleKeyExchangeMessage(packet);
			}
			switch (SshSessionBase.GetMessageType(packet))
			{
			case 53:
				LogInfo("Userauth banner: " + packet.ReadEncoded("UTF-8"));
				break;
			case 64:
			{
				string aa2 = "(" + packet.ReadInt32() + "." + packet.ReadInt32() + ") " + packet.ReadEncoded("UTF-8");
				WriteTokenCode(1032, aa2);
				break;
			}
			default:
				return base.DispatchMessage(packet);
			}
			return true;
		}

		/// <summary>
		/// Parses 'type base64 comment' text that has exactly three space-separated fields, and
		/// returns empty bytes otherwise. The type is written to keyType[0] when given, and the
		/// decoded middle field is returned; a decoding error also yields empty bytes. For 'ssh-rsa
		/// AAAAB3... comment' the type is 'ssh-rsa'.
		/// </summary>
		protected internal byte[] ParseSignedHostKey(string keyText, string[] keyType)
		{
			try
			{
				if (StringHelper.IsEmpty(keyText))
				{
					return SecurityProvider.EmptyBytes;
				}
				string[] fields = StringHelper.Split(keyText, " ", true, false);
				if (fields.Length != 3)
				{
					return SecurityProvider.EmptyBytes;
				}
				if (keyType != null && keyType.Length != 0)
				{
					keyType[0] = fields[0];
				}
				return StringHelper.DecodeBase64(fields[1]);
			}
			catch (Exception)
			{
				return SecurityProvider.EmptyBytes;
			}
		}

		/// <summary>
		/// Runs public key authentication through the key agent in two shared-memory exchanges.
		/// First the agent's identities are listed and each is offered to the server until one gets
		/// message 60; then the agent signs the request for that key, and the signed request is
		/// sent. Throws if the agent is missing, has no keys, no key is accepted, or the server
		/// rejects the signature.
		/// </summary>
		private ByteBuffer4 AuthenticateWithPageant(string serviceName, ByteBuffer4 reply)
		{
			string text = "";
			byte[] keyBlob = null;
			byte[] publicKeyBlob = null;
			IntPtr zero = IntPtr.Zero;
			IntPtr zero2 = IntPtr.Zero;
			IntPtr intPtr = FindWindow("Pageant", "Pageant");
			if (intPtr == IntPtr.Zero)
			{
				throw new PgpException("Pageant is not running");
			}
			try
			{
				string randomFileName = Path.GetRandomFileName();
				// Creates a read-write 8192-byte mapping backed by the paging file (handle -1),
				// named with a random file name so the agent can open it.
				zero = CreateFileMapping(new IntPtr(-1), 0u, 4u, 0u, 8192u, randomFileName);
				if (zero == IntPtr.Zero)
				{
					throw new PgpException("Failed to CreateFileMapping.");
				}
				IntPtr intPtr2 = IntPtr.Zero;
				try
				{
					intPtr2 = MapViewOfFile(zero, 2u, 0u, 0u, 8192u);
					if (intPtr2 == IntPtr.Zero)
					{
						throw new PgpException("Failed to MapViewOfFile for hWrite.");
					}
					// Request layout: a big-endian 8188 at offset 0, then type 11 at offset 4.
					Marshal.WriteInt32(intPtr2, 0, IPAddress.NetworkToHostOrder(8188));
					Marshal.WriteByte(intPtr2, 4, 11);
				}
				finally
				{
					if (intPtr2 != IntPtr.Zero)
					{
						UnmapViewOfFile(intPtr2);
						intPtr2 = IntPtr.Zero;
					}
				}
				CursorInfo pK_ = default(CursorInfo);
				// The copy-data identifier: on 32-bit processes the pointer-sized field takes
				// -2142351174, which is 2152616122 minus 2^32, the same 32 bits.
				if (IntPtr.Size == 4)
				{
					pK_.Handle = new IntPtr(-2142351174L);
				}
				else
				{
					pK_.Handle = new IntPtr(2152616122L);
				}
				// The byte count includes the terminating null of the ANSI copy, so a 12-character
				// random name gives 13.
				pK_.Position = randomFileName.Length + 1;
				try
				{
					pK_.Context = Marshal.StringToCoTaskMemAnsi(randomFileName);
					// SendMessage returns after the agent window has handled the message, so the
					// reply is in the mapping when it is read next.
					SendMessage(intPtr, 74, IntPtr.Zero, ref pK_);
				}
				finally
				{
					if (pK_.Context != IntPtr.Zero)
					{
						Marshal.FreeCoTaskMem(pK_.Context);
						pK_.Context = IntPtr.Zero;
					}
				}
				zero2 = MapViewOfFile(zero, 4u, 0u, 0u, 8192u);
				if (zero2 == IntPtr.Zero)
				{
					throw new PgpException("Failed to MapViewOfFile for hRead.");
				}
				// The reply's type byte at offset 4 must be 12, with the key count big-endian at
				// offset 5 and the entries from offset 9.
				if (Marshal.ReadByte(zero2, 4) != 12)
				{
					throw new PgpException("No response from Pageant. Verify this application and Pageant are running under the same user account.");
				}
				int keyCount = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(zero2, 5));
				if (keyCount == 0)
				{
					throw new PgpException("No keys are available from Pageant.");
				}
				int offset = 9;
				for (int i = 0; i < keyCount; i++)
				{
					// Each entry is a length-prefixed key blob followed by a length-prefixed
					// comment. For example, a 279-byte blob at offset 9 puts its comment length at
					// 9 + 4 + 279 = 292.
					int keyBlobLength = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(zero2, offset));
					offset += 4;
					keyBlob = new byte[keyBlobLength];
					for (int j = 0; j < keyBlobLength; j++)
					{
						keyBlob[j] = Marshal.ReadByte(zero2, offset + j);
					}
					offset += keyBlobLength;
					int commentLength = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(zero2, offset));
					offset += 4;
					byte[] comment = new byte[commentLength];
					for (int k = 0; k < commentLength; k++)
					{
						comment[k] = Marshal.ReadByte(zero2, offset + k);
					}
					offset += commentLength;
					StringHelper.DecodeUtf8(comment);
					ByteBuffer4 xmt = new ByteBuffer4(keyBlob);
					// The key type name at the start of the blob becomes the algorithm name in the
					// query, and the key is re-encoded as a public key blob.
					text = xmt.ReadString();
					CertificateManager2 xBS = new CertificateManager2(99, keyBlob, "", "");
					publicKeyBlob = GetPublicKeyBlob(xBS);
					xmt = SshSessionBase.NewPacket(50);
					xmt.AppendNamedString(userName, "UTF-8");
					xmt.AppendNamedString(serviceName, "US-ASCII");
					xmt.AppendNamedString("publickey", "US-ASCII");
					xmt.AppendBool(false);
					xmt.AppendString(text);
					xmt.AppendPrefixed(publicKeyBlob);
					// Keys are tried in agent order. The first one answered with 60 is used, and
					// keyBlob, text and publicKeyBlob keep its values.
					reply = SendAndWait(xmt, new byte[3] { 60, 51, 52 });
					if (SshSessionBase.GetMessageType(reply) == 60)
					{
						break;
					}
				}
			}
			finally
			{
				// Both views and the mapping are released before the signing exchange, which
				// creates a new mapping.
				if (zero2 != IntPtr.Zero)
				{
					UnmapViewOfFile(zero2);
					zero2 = IntPtr.Zero;
				}
				if (zero != IntPtr.Zero)
				{
					CloseHandle(zero);
					zero = IntPtr.Zero;
				}
			}
			if (reply != null && SshSessionBase.GetMessageType(reply) == 60)
			{
				ByteBuffer4 xmt2 = SshSessionBase.NewPacket(50);
				xmt2.AppendNamedString(userName, "UTF-8");
				xmt2.AppendNamedString(serviceName, "US-ASCII");
				xmt2.AppendNamedString("publickey", "US-ASCII");
				xmt2.AppendBool(true);
				xmt2.AppendString(text);
				xmt2.AppendPrefixed(publicKeyBlob);
				// The data to sign is built as in AuthenticateUser: the session identifier, then
				// the request bytes from offset 5.
				ByteBuffer4 xmt3 = new ByteBuffer4();
				xmt3.AppendPrefixed(GetSessionId());
				xmt3.AppendBytes(xmt2.CopyFrom(5));
				byte[] dataToSign = xmt3.ToArray();
				try
				{
					string randomFileName2 = Path.GetRandomFileName();
					zero = CreateFileMapping(new IntPtr(-1), 0u, 4u, 0u, 8192u, randomFileName2);
					if (zero == IntPtr.Zero)
					{
						throw new PgpException("Failed to CreateFileMapping.");
					}
					IntPtr intPtr3 = IntPtr.Zero;
					try
					{
						intPtr3 = MapViewOfFile(zero, 2u, 0u, 0u, 8192u);
						if (intPtr3 == IntPtr.Zero)
						{
							throw new PgpException("Failed to MapViewOfFile for hWrite.");
						}
						// Sign request layout: type 13 at offset 4, key blob length at 5, the blob
						// from 9, the data length at 9 + blob length, and the data from 13 + blob
						// length. For a 51-byte blob, the data length sits at 60 and the data
						// starts at 64.
						Marshal.WriteInt32(intPtr3, 0, IPAddress.NetworkToHostOrder(8188));
						Marshal.WriteByte(intPtr3, 4, 13);
						Marshal.WriteInt32(intPtr3, 5, IPAddress.NetworkToHostOrder(keyBlob.Length));
						for (int l = 0; l < keyBlob.Length; l++)
						{
							Marshal.WriteByte(intPtr3, 9 + l, keyBlob[l]);
						}
						Marshal.WriteInt32(intPtr3, 9 + keyBlob.Length, IPAddress.NetworkToHostOrder(dataToSign.Length));
						for (int m = 0; m < dataToSign.Length; m++)
						{
							Marshal.WriteByte(intPtr3, 13 + keyBlob.Length + m, dataToSign[m]);
						}
					}
					finally
					{
						if (intPtr3 != IntPtr.Zero)
						{
							UnmapViewOfFile(intPtr3);
							intPtr3 = IntPtr.Zero;
						}
					}
					CursorInfo pK_2 = default(CursorInfo);
					if (IntPtr.Size == 4)
					{
						pK_2.Handle = new IntPtr(-2142351174L);
					}
					else
					{
						pK_2.Handle = new IntPtr(2152616122L);
					}
					pK_2.Position = randomFileName2.Length + 1;
					try
					{
						pK_2.Context = Marshal.StringToCoTaskMemAnsi(randomFileName2);
						SendMessage(intPtr, 74, IntPtr.Zero, ref pK_2);
					}
					finally
					{
						if (pK_2.Context != IntPtr.Zero)
						{
							Marshal.FreeCoTaskMem(pK_2.Context);
							pK_2.Context = IntPtr.Zero;
						}
					}
					zero2 = MapViewOfFile(zero, 4u, 0u, 0u, 8192u);
					if (zero2 == IntPtr.Zero)
					{
						throw new PgpException("Failed to MapViewOfFile for hRead.");
					}
					// The answer must have type 14. Its signature length is at offset 5, and the
					// bytes that follow from offset 9 are appended as they are to the request.
					if (Marshal.ReadByte(zero2, 4) != 14)
					{
						throw new PgpException("No response from Pageant. Verify this application and Pageant are running under the same user account.");
					}
					int signatureLength = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(zero2, 5));
					byte[] signature = new byte[signatureLength];
					for (int n = 0; n < signatureLength; n++)
					{
						signature[n] = Marshal.ReadByte(zero2, 9 + n);
					}
					xmt2.AppendPrefixed(signature);
					reply = SendAndWait(xmt2, new byte[2] { 52, 51 });
					// Any reply other than success throws, which AuthenticateUser treats as an
					// agent failure.
					if (SshSessionBase.GetMessageType(reply) != 52)
					{
						throw new PgpException("Sign get response SSH_MSG_USERAUTH_FAILURE.");
					}
				}
				finally
				{
					if (zero2 != IntPtr.Zero)
					{
						UnmapViewOfFile(zero2);
						zero2 = IntPtr.Zero;
					}
					if (zero != IntPtr.Zero)
					{
						CloseHandle(zero);
						zero = IntPtr.Zero;
					}
				}
				return reply;
			}
			throw new PgpException("Pageant does not contain the required key.");
		}

		/// <summary>
		/// Formats Unix seconds as 'yyyy-MM-dd HH:mm:ss' by adding them to the epoch; the seconds
		/// are narrowed to int first.
		/// </summary>
		private string FormatUnixTime(long seconds)
		{
			return new SyndicationDate("19700101000000+00:00").AddSeconds((int)seconds).Format("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// Parses an RSA host certificate in the ssh-rsa-cert-v01 layout and returns HostKey, CAKey
		/// and Result. The defaults are the raw bytes, an empty CA key and 'True'; any parse error
		/// sets Result to 'False' and leaves HostKey raw. Otherwise HostKey becomes a plain ssh-rsa
		/// blob of exponent and modulus, and CAKey the signature key blob.
		/// </summary>
		protected internal System.Collections.Hashtable ParseCertificate(byte[] certificateBytes)
		{
			System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
			DictionaryHelper.SetValue(hashtable, "HostKey", certificateBytes);
			DictionaryHelper.SetValue(hashtable, "CAKey", SecurityProvider.EmptyBytes);
			DictionaryHelper.SetValue(hashtable, "Result", "True");
			try
			{
				ByteBuffer4 xmt = new ByteBuffer4(certificateBytes);
				// Fields are read in order: type, nonce, e, n, serial, certificate type, key id,
				// principals, valid-after, valid-before, critical options, extensions, reserved,
				// and then the CA key.
				xmt.ReadString();
				xmt.ReadLengthPrefixed();
				byte[] publicExponent = xmt.ReadLengthPrefixed();
				byte[] aa2 = xmt.ReadLengthPrefixed();
				xmt.ReadBytes(8);
				xmt.ReadInt32();
				xmt.ReadString();
				xmt.ReadLengthPrefixed();
				long aa3 = xmt.ReadInt64();
				long validBefore = xmt.ReadInt64();
				xmt.ReadLengthPrefixed();
				xmt.ReadLengthPrefixed();
				xmt.ReadLengthPrefixed();
				byte[] caKey = xmt.ReadLengthPrefixed();
				ByteBuffer4 xmt2 = new ByteBuffer4(caKey);
				xmt2.ReadString();
				byte[] caExponent = xmt2.ReadLengthPrefixed();
				byte[] caModulus = xmt2.ReadLengthPrefixed();
				long now = StringHelper.U();
				// When the value from StringHelper.U() lies outside the validity window, Result is
				// 'False' and the signature is not checked; HostKey and CAKey are still filled in
				// below.
				if (now < aa3 || now > validBefore)
				{
					LogInfo("The server host key is expired.(valid after: " + FormatUnixTime(aa3) + "  valid before: " + FormatUnixTime(validBefore) + ").");
					DictionaryHelper.SetValue(hashtable, "Result", "False");
				}
				else
				{
					// The signed part is every byte before the signature field, that is, up to the
					// current read position. The signature blob's second field is checked with
					// SHA1 against the CA key's exponent and modulus.
					int aa4 = xmt.GetPosition();
					xmt.ResetPosition();
					byte[] oG = xmt.ReadBytes(aa4);
					ByteBuffer4 xmt3 = new ByteBuffer4(xmt.ReadLengthPrefixed());
					xmt3.ReadString();
					byte[] signature = xmt3.ReadLengthPrefixed();
					if (!CryptoUtilities.VerifyData(new RSAParameters
					{
						Exponent = caExponent,
						Modulus = caModulus
					}, signature, oG, "SHA1"))
					{
						LogInfo("Failed to verify signed host key.");
						DictionaryHelper.SetValue(hashtable, "Result", "False");
					}
				}
				ByteBuffer4 xmt4 = new ByteBuffer4();
				xmt4.AppendString("ssh-rsa");
				xmt4.AppendPrefixed(publicExponent);
				xmt4.AppendPrefixed(aa2);
				DictionaryHelper.SetValue(hashtable, "HostKey", xmt4.ToArray());
				DictionaryHelper.SetValue(hashtable, "CAKey", caKey);
			}
			catch (Exception ex)
			{
				LogInfo("Failed to parse signed host key: " + PgpException.GetMessage(ex));
				DictionaryHelper.SetValue(hashtable, "Result", "False");
			}
			return hashtable;
		}

		/// <summary>
		/// Checks message order against kexState. In group exchange, 31 (group) is valid only in
		/// state 1 and moves to state 2, and 33 (reply) only in state 2 and moves to state 3. In
		/// other exchanges 31 is the reply and is valid in state 1. Out-of-order messages throw
		/// 13003, and other types go to the base.
		/// </summary>
		private bool HandleKeyExchangeMessage(ByteBuffer4 packet)
		{
			if (KeyExchangeAlgorithms.IsGroupExchange(KeyExchangeName))
			{
				switch (SshSessionBase.GetMessageType(packet))
				{
				case 31:
					if (kexState != 1)
					{
						string message2 = "Received unexpected message SSH_MSG_KEX_DH_GEX_GROUP from server.";
						throw new PgpException(13003, message2);
					}
					ProcessDhGroupReply(packet);
					kexState = 2;
					break;
				case 33:
					if (kexState != 2)
					{
						string message = "Received unexpected message SSH_MSG_KEX_DH_GEX_REPLY from server.";
						throw new PgpException(13003, message);
					}
					ProcessDhReply(packet);
					kexState = 3;
					break;
				default:
					return base.DispatchMessage(packet);
				}
			}
			else if (SshSessionBase.GetMessageType(packet) == 31)
			{
				if (kexState != 1)
				{
					string message3 = "Received unexpected message SSH_MSG_KEXDH_REPLY from server.";
					throw new PgpException(13003, message3);
				}
				ProcessDhReply(packet);
				kexState = 3;
			}
			else
			{
				return base.DispatchMessage(packet);
			}
			return true;
		}

		/// <summary>
		/// Hook called before each reconnect attempt with the host, port, attempt number, attempts
		/// left, limit and interval; setting cancel[0] stops reconnection. Does nothing here.
		/// </summary>
		protected internal virtual void ReportKexStep(string host, int port, int attempt, int attemptsLeft, int maxAttempts, int intervalSeconds, int ag, int ah, bool[] cancel)
		{
		}

		/// <summary>
		/// Event forwarders pass each event to the reader sink when one is attached and do nothing
		/// otherwise.
		/// </summary>
		public override void OnConnectionStateChanged(int code, string description)
		{
			base.OnConnectionStateChanged(code, description);
			if (reader != null)
			{
				reader.ReadBaseCode(code, description);
			}
		}

		public override void OnConnectionMessage(string host, int code, string message, string detail)
		{
			if (reader != null)
			{
				reader.ReadBaseEntry(host, code, message);
			}
		}

		/// <summary>
		/// After a disconnection, compressionEnabled is cleared and every channel is removed from
		/// the table.
		/// </summary>
		public override void OnDisconnectionComplete(int code, string description)
		{
			base.OnDisconnectionComplete(code, description);
			if (reader != null)
			{
				reader.ReadBaseValue(code, description);
			}
			compressionEnabled = false;
			System.Collections.Hashtable generic_8 = GetChannels();
			System.Collections.IEnumerator enumerator = DictionaryHelper.GetKeys(generic_8);
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				generic_8.Remove(text);
			}
		}

		/// <summary>
		/// Error reports from the authentication, key exchange and reconnect code reach the caller
		/// only through this method; with no reader they are dropped.
		/// </summary>
		public override void WriteTokenCode(int code, string message)
		{
			if (reader != null)
			{
				reader.ReadBaseLabel(code, message);
			}
		}

		/// <summary>
		/// Channel events identify the channel by its GetMaxPacketSize value as text, matching
		/// ReadSetting; the data and request events use GetChannelName instead.
		/// </summary>
		protected internal override void OnChannelReady(SshChannel channel)
		{
			if (reader != null)
			{
				reader.ReadBaseKey(channel.GetMaxPacketSize().ToString() ?? "");
			}
		}

		protected internal override void OnChannelClosed(SshChannel channel)
		{
			if (reader != null)
			{
				reader.ReadBaseName(channel.GetMaxPacketSize().ToString() ?? "");
			}
		}

		protected internal override void OnChannelEof(SshChannel channel)
		{
			if (reader != null)
			{
				reader.ReadBaseTitle(channel.GetMaxPacketSize().ToString() ?? "");
			}
		}

		protected internal override void OnChannelData(SshChannel channel, ByteBuffer4 buf)
		{
			if (reader != null)
			{
				reader.ReadBaseBytes(channel.GetChannelName(), buf.ReadLengthPrefixed());
			}
		}

		protected internal override void OnGlobalRequest(SshChannel channel, string requestType, ByteBuffer4 buf, bool[] reply)
		{
			if (reader != null)
			{
				reader.ReadBaseSegment(channel.GetChannelName(), requestType, buf.ToArray(), reply);
			}
		}

		protected internal override void OnChannelRequest(SshChannel channel, string requestType, ByteBuffer4 packet)
		{
			if (reader != null)
			{
				reader.ReadBaseData(channel.GetChannelName(), requestType, packet.ToArray());
			}
		}

		protected internal override void OnChannelOpened(SshChannel channel)
		{
			if (reader != null)
			{
				reader.ReadBaseTag(channel.GetChannelName());
			}
		}

		/// <summary>
		/// Callbacks to the writer sink: the arrays passed in (packetData, accept, response) are
		/// how the handler returns answers, so without a writer they keep their preset values.
		/// </summary>
		protected internal virtual void PromptCustomAuth(string[] packetData)
		{
			if (writer != null)
			{
				writer.WriteBaseList(packetData);
			}
		}

		/// <summary>
		/// With no writer, accept keeps the value computed in ProcessDhReply.
		/// </summary>
		protected internal virtual void OnHostKeyValidation(byte[] hostKey, string fingerprint, string keyAlgorithm, string subject, string commonName, string certificateError, bool[] accept)
		{
			if (writer != null)
			{
				writer.WriteBaseSegment(hostKey, fingerprint, keyAlgorithm, subject, commonName, certificateError, accept);
			}
		}

		protected internal override void WriteDebugText(string text)
		{
			if (writer != null)
			{
				writer.WriteBaseName(text);
			}
		}

		public override void ForwardTriple(int level, string message, string category)
		{
			if (writer != null)
			{
				writer.WriteBaseLabel(level, message, category);
			}
		}

		/// <summary>
		/// Used for password, password change and keyboard-interactive prompts; with no writer the
		/// response stays as preset, either empty or the pre-filled password.
		/// </summary>
		protected internal virtual void PromptUser(string name, string instruction, string prompt, string[] response, bool echo)
		{
			if (writer != null)
			{
				writer.WriteBaseEntry(name, instruction, prompt, response, echo);
			}
		}

		protected internal override void OnChannelOpenRequest(string channelName, string channelType, byte[] data, bool[] accepted)
		{
			if (reader != null)
			{
				reader.ReadBaseBlock(channelName, channelType, data, accepted);
			}
		}
	}
}
