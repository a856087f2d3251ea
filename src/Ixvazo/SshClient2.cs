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
		private const string PageantWindowName = "Pageant";

		private const int AgentMaxMessageLength = 8192;

		private const int WmCopyData = 74;

		private const long AgentCopyDataId = 2152616122L;

		private const byte AgentRequestIdentities = 11;

		private const byte AgentIdentitiesAnswer = 12;

		private const byte AgentSignRequest = 13;

		private const byte AgentSignResponse = 14;

		private const int FileMapWrite = 2;

		private const int FileMapRead = 4;

		private const int AccessWrite = 2;

		private const int AccessRead = 4;

		public const int ErrorHostKeyRejected = 1030;

		public const int ErrorHostKeyVerification = 1031;

		public const int ErrorAuthentication = 1032;

		public const int ErrorChannelRequest = 1033;

		public const int ErrorGeneral = 1035;

		public const int ErrorConnection = 1036;

		public const int ErrorRtorlelix = 1037;

		public const int ErrorDiffieHellman = 1038;

		public const int AuthModeNone = 0;

		public const int AuthModeMultiFactor = 1;

		public const int AuthModePassword = 2;

		public const int AuthModePublicKey = 3;

		public const int AuthModeKeyboardInteractive = 4;

		public const int AuthModeGssapiWithMic = 5;

		public const int AuthModeCustom = 6;

		public const int AuthModeGssapiKeyExchange = 7;

		public const int RtorlelixModeNone = 0;

		public const int RtorlelixModeOnDisconnect = 1;

		public const int RtorlelixModeAlways = 2;

		public const int DefaultMaxRetries = 0;

		public const int DefaultRetryInterval = 5;

		public const int PageantDisabled = 0;

		public const int PageantEnabled = 1;

		public const int PageantRequired = 2;

		public const int GssapiMechanismKerberos = 0;

		public const int GssapiMechanismNtlm = 1;

		public const int LevelNone = 0;

		public const int LevelInfo = 1;

		public const int LevelVerbose = 2;

		private CertificateManager2 acceptedHostKey;

		private bool acceptAnyServerHostKey;

		private CertificateManager2 serverHostKey;

		private string kerberosRealm;

		private bool allowRejectedSignature;

		private int gssapiMechanisms;

		private int autoRtorlelix;

		private int maxRetryCount;

		private CertificateManager2 currentHostKey;

		private long nextRetryTime;

		private int retryCount;

		private bool rtorlelixEnabled;

		private bool isRtorlelixing;

		private int pageantAuthMode;

		private bool fallbackKeyboardAuth;

		private bool waitForServerDisconnect;

		protected internal bool isLoggingOff;

		private bool tryAllAuthMethods;

		private IBaseWriter writer;

		private IBaseReaderA reader;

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

		[DllImport("user32", EntryPoint = "SendMessage")]
		private static extern IntPtr SendMessage(IntPtr p0, int p1, IntPtr p2, ref CursorInfo p3);

		private string acceptedFingerprints = "";

		private string serverCaKey = "";

		private string signedCertificate = "";

		private string userName = "";

		private string password = "";

		private string passwordPrompt = "";

		private int authMode = 2;

		private bool useNone = true;

		private bool doNotRepeatAuthMethods = true;

		private bool kerberosDelegation = true;

		private int retryInterval = 5;

		private string fingerprintHashAlgorithm = "SHA256";

		private bool waitForChannelClose = true;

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
			this.StartCreateDirectory("SSH-2.0-IPWorks SSH Client 2020");
			this.kexAlgorithmStrength = SshSessionBase.MaxVersionLineLength;
		}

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

		public bool Address()
		{
			return compressionEnabled;
		}

		public int GetPublicKeyNames()
		{
			return autoRtorlelix;
		}

		public int GetLastError()
		{
			return maxRetryCount;
		}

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
			if (!StringHelper.IsEmptyOrNull(caKey))
			{
				ac.Add("ssh-rsa-cert-v01@openssh.com");
			}
			for (int ad = 0; ad < ab.Length; ad++)
			{
				if (!StringHelper.EqualsIgnoringCase(ab[ad], "ssh-rsa-cert-v01@openssh.com"))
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

		protected internal virtual void OnRtorlelixed()
		{
		}

		protected internal virtual void OnRetryFailed(int code, string message, int attempt, int attemptsLeft)
		{
		}

		protected internal virtual void TryConnect()
		{
			if (IsConnected())
			{
				return;
			}
			bool[] aa = new bool[1];
			int ab = ((GetLastError() <= 0) ? (-1) : (GetLastError() - retryCount - 1));
			ReportKexStep(GetRecordFile(), IsReady(), retryCount + 1, ab, GetLastError(), this.IsLegacyPlatformSecurity(), 0, 0, aa);
			if (aa[0])
			{
				rtorlelixEnabled = false;
				return;
			}
			lock (SyncLock)
			{
				try
				{
					ConnectInternal(true);
					if (IsConnected())
					{
						retryCount = 0;
						OnRtorlelixed();
					}
				}
				catch (Exception ex)
				{
					if (!IsConnected())
					{
						WriteTokenCode(PgpException.GetExceptionCode(ex), PgpException.GetExceptionMessage(ex));
						OnRetryFailed(PgpException.GetExceptionCode(ex), PgpException.GetExceptionMessage(ex), retryCount + 1, ab);
					}
					throw new PgpException(ex);
				}
			}
		}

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
				if (rtorlelixEnabled && GetLastError() > 0 && retryCount >= GetLastError())
				{
					rtorlelixEnabled = false;
					if (!IsConnected())
					{
						WriteTokenCode(ErrorRtorlelix, "Rtorlelixion attempts stopped. MaxRetryCount reached.");
					}
				}
				nextRetryTime = SystemUtils.GetUnixTimeMillis() + retryInterval * 1000;
				isRtorlelixing = false;
			}
		}

		internal override void WaitForTimeout(int timeout)
		{
			Exception ex = null;
			try
			{
				base.WaitForTimeout(timeout);
			}
			catch (Exception ex2)
			{
				ex = ex2;
			}
			if (!isRtorlelixing && rtorlelixEnabled && GetPublicKeyNames() > 0)
			{
				if (ex != null)
				{
					WriteTokenCode(PgpException.GetExceptionCode(ex), PgpException.GetExceptionMessage(ex));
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
				acceptedFingerprints = property.GetValue();
			}
			else if (property.IsNamed("SSHAcceptServerCAKey"))
			{
				if (property.IsValueless())
				{
					return OpenRecordFile();
				}
				SetServerCaKey(property.GetValue());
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
					return this.GetRemoteVersionString();
				}
				this.StartCreateDirectory(property.GetValue());
			}
			else
			{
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
					string[] ad = StringHelper.SplitBySeparator(property.GetValue(), ",");
					if (ad.Length == 4)
					{
						SendWindowChange(GetChannelById(ad[0]), (int)StringHelper.ParseInt64(ad[1]), (int)StringHelper.ParseInt64(ad[2]), CompareIgnoreCase(ad[3], "true") == 0);
					}
				}
				else if (property.IsNamed("SignedSSHCert"))
				{
					if (property.IsValueless())
					{
						return signedCertificate ?? "";
					}
					signedCertificate = property.GetValue();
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
					this.passwordPrompt = property.GetValue();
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
					PassThrough(property.GetValue());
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
						ResetForRekey();
						rtorlelixEnabled = true;
					}
					catch (Exception ex)
					{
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
						string af = "SSH connection failed: " + PgpException.GetExceptionMessage(ex);
						throw new PgpException(ex, 1036, af);
					}
				}
				else
				{
					if (!IsConnected())
					{
						return;
					}
					rtorlelixEnabled = false;
					isLoggingOff = true;
					try
					{
						System.Collections.Hashtable ag = GetChannels();
						System.Collections.IEnumerator ah = DictionaryHelper.EnumerateKeys(ag);
						while (ah.MoveNext())
						{
							string aj = (string)ah.Current;
							try
							{
								((SshChannel)DictionaryHelper.GetValue(ag, aj)).SendClose();
							}
							catch (Exception)
							{
							}
						}
						Log(11, "logoff");
						bool ai = SynchronizeEvents && (waitForChannelClose || waitForServerDisconnect);
						try
						{
							if (ai)
							{
								((ExpectSession)this).AttachCurrentThread();
							}
							if (waitForChannelClose)
							{
								while (IsConnected() && DictionaryHelper.ElementCount(ag) > 0)
								{
									((ExpectSession)this).GetSyncLock();
								}
							}
							return;
						}
						finally
						{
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

		protected internal override void ResetForRekey()
		{
			ResetSession();
			serverHostKey = null;
			SetRawSocketData(SecurityProvider.CrLfBytes);
			SetSingleLineMode(true);
			base.SetConnected(true, true);
			base.ResetForRekey();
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

		public string ReadSetting(string channelType)
		{
			return OpenChannelRequest(channelType, null).GetMaxPacketSize().ToString() ?? "";
		}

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
			ParseIntLenient("");
			SetProxySettings(null);
		}

		protected internal override void InitializeProtocol()
		{
			SetRemotePort(22);
		}

		protected internal override string SelectAlgorithmName(string[] clientList, string[] serverList)
		{
			return SshSessionBase.FindCommonAlgorithm(clientList, serverList);
		}

		public override void SetClientDhValue(BigIntegerValue value)
		{
			dhServerValue = value;
		}

		public override void SetServerDhValue(BigIntegerValue value)
		{
			dhClientValue = value;
		}

		public override void SetClientDhBytes(byte[] value)
		{
			clientEcdhPublic = value;
		}

		public override void SetServerDhBytes(byte[] value)
		{
			serverEcdhPublic = value;
		}

		private void ComputeSharedSecretFips()
		{
			if (KeyExchangeAlgorithms.IsEcdh(KeyExchangeName))
			{
				byte[] array = null;
				CertificateKey pK_ = new CertificateKey(ephemeralKey.curveId, serverEcdhPublic);
				try
				{
					array = CryptoUtilities.ComputeSharedSecret(ephemeralKey, pK_);
				}
				catch (Exception ex)
				{
					WriteTokenCode(ErrorDiffieHellman, PgpException.GetExceptionMessage(ex));
				}
				dhSharedSecret = new BigIntegerValue(1, array);
				return;
			}
			try
			{
				dhSharedSecret = new BigIntegerValue(1, DiffieHellman.DeriveSecret(dhClientValue, dhServerValue, dhPublic, dhPrime, dhGenerator));
			}
			catch (Exception ex2)
			{
				throw new PgpException(ErrorDiffieHellman, "Diffie Hellman failed. " + ex2.Message);
			}
		}

		public override void SetupKeys()
		{
			if (SecurityProvider.FipsCompliantEnabled)
			{
				ComputeSharedSecretFips();
				return;
			}
			if (KeyExchangeAlgorithms.IsEcdh(KeyExchangeName))
			{
				byte[] array = null;
				CertificateKey pK_ = new CertificateKey(ephemeralKey.curveId, serverEcdhPublic);
				try
				{
					array = CryptoUtilities.ComputeSharedSecret(ephemeralKey, pK_);
				}
				catch (Exception ex)
				{
					WriteTokenCode(ErrorDiffieHellman, PgpException.GetExceptionMessage(ex));
				}
				dhSharedSecret = new BigIntegerValue(1, array);
			}
			else
			{
				dhSharedSecret = dhClientValue.PowerMod(dhPublic, dhPrime);
			}
		}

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
				packet.AppendPrefixed(GetDhServerValue().ToSignedBytes());
				SendPacketDuringKex(packet, true);
			}
		}

		protected internal void SendDhGroupKexInit()
		{
			LogInfo("Sending Diffie-Hellman Group key exchange initialization request.");
			ByteBuffer4 aa = SshSessionBase.NewPacket(34);
			aa.AppendInt32(SshSessionBase.MaxVersionLineLength);
			aa.AppendInt32(kexAlgorithmStrength);
			aa.AppendInt32(8192);
			SendPacketDuringKex(aa, true);
		}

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
				byte[] array = SecurityProvider.EmptyBytes;
				array = ((!KeyExchangeName.Equals("curve25519-sha256") && !KeyExchangeName.Equals("curve25519-sha256@libssh.org")) ? ephemeralKey.EncodePublicPoint(false) : ephemeralKey.rawPublicKey);
				SetClientDhBytes(array);
				aa.AppendPrefixed(array);
				SendPacketDuringKex(aa, true);
			}
			catch (CryptoException2 oC2)
			{
				throw new PgpException(ErrorDiffieHellman, PgpException.GetExceptionMessage(oC2));
			}
		}

		protected internal void ProcessDhGroupReply(ByteBuffer4 packet)
		{
			dhPrime = new BigIntegerValue(1, packet.ReadLengthPrefixed());
			dhGenerator = new BigIntegerValue(1, packet.ReadLengthPrefixed());
			int num = dhPrime.GetBitLength();
			try
			{
				keyHashAlgorithm = ((!KeyExchangeName.Equals(KeyExchangeAlgorithms.DhGexSha256Name)) ? CryptoUtilities.CreateHashAlgorithm("SHA1") : CryptoUtilities.CreateHashAlgorithm("SHA256"));
			}
			catch (CryptoException2 oC2)
			{
				string message = "Cannot set diffie-hellman group: " + PgpException.GetExceptionMessage(oC2);
				throw new PgpException(SshSessionBase.ErrorDhGroup, message);
			}
			SetDhPublic(new BigIntegerValue(1, CryptoUtilities.GenerateRandomBytes(num / 8)));
			LogInfo("Sending Diffie-Hellman group exchange init message. Server selected safe prime with order of " + num + " bits.");
			packet = SshSessionBase.NewPacket(32);
			packet.AppendPrefixed(dhServerValue.ToSignedBytes());
			SendPacketDuringKex(packet, true);
		}

		protected internal void ProcessDhReply(ByteBuffer4 packet)
		{
			LogInfo("Verifying server's Diffie-Hellman key exchange response.");
			byte[] array = packet.ReadLengthPrefixed();
			SetHostKeyBytes(array);
			byte[] array2 = SecurityProvider.EmptyBytes;
			bool flag = false;
			string text = "";
			string text2 = "";
			CertificateManager2 xBS = null;
			if (StringHelper.EqualsIgnoringCase(ServerHostKeyName, "ssh-rsa-cert-v01@openssh.com"))
			{
				System.Collections.Hashtable hashtable = ParseCertificate(array);
				xBS = new CertificateManager2(10, (byte[])DictionaryHelper.GetValue(hashtable, "HostKey"), "", "");
				array2 = (byte[])DictionaryHelper.GetValue(hashtable, "CAKey");
				flag = StringHelper.EqualsIgnoringCase("true", (string)DictionaryHelper.GetValue(hashtable, "Result"));
			}
			else if (SshSessionBase.IsX509Algorithm(ServerHostKeyName))
			{
				xBS = new CertificateManager2(array);
				text = xBS.GetSubjectNameText();
				text2 = xBS.GetCommonName();
			}
			else
			{
				xBS = new CertificateManager2(10, array, "", "");
			}
			if (serverHostKey == null)
			{
				serverHostKey = xBS;
				bool[] array3 = new bool[1] { acceptAnyServerHostKey };
				if (acceptedHostKey != null)
				{
					Certificate obj = acceptedHostKey.GetPublicKey();
					Certificate xXh = serverHostKey.GetPublicKey();
					if (obj != null && xXh != null)
					{
						array3[0] = obj.Equals(xXh);
					}
				}
				string text3 = serverHostKey.GetFingerprint(GetFingerprintHashAlgorithm());
				if (acceptedFingerprints != null && acceptedFingerprints.Length > 0)
				{
					string[] array4 = StringHelper.SplitOnAny(acceptedFingerprints, ",", true, false);
					if (array4 != null && array4.Length != 0)
					{
						for (int i = 0; !array3[0] && i < array4.Length; i++)
						{
							array3[0] |= StringHelper.EqualsIgnoringCase(text3, array4[i]);
						}
						if (!array3[0])
						{
							string[] array5 = new string[3] { "SHA256", "SHA1", "MD5" };
							foreach (string text4 in array5)
							{
								if (StringHelper.EqualsIgnoringCase(text4, GetFingerprintHashAlgorithm()))
								{
									continue;
								}
								string text5 = serverHostKey.GetFingerprint(text4);
								for (int j = 0; !array3[0] && j < array4.Length; j++)
								{
									array3[0] |= StringHelper.EqualsIgnoringCase(text5, array4[j]);
								}
								if (array3[0])
								{
									break;
								}
							}
						}
					}
				}
				if (!array3[0] & flag && array2.Length != 0 && !StringHelper.IsEmptyOrNull(serverCaKey) && StringHelper.ArraysEqual(array2, ParseSignedHostKey(serverCaKey, null)))
				{
					array3[0] = true;
				}
				string text6 = "";
				if (SshSessionBase.IsX509Algorithm(ServerHostKeyName))
				{
					string[] array6 = new string[1];
					string[] array7 = new string[1];
					uint num = 0u;
					try
					{
						num = CertificateEncoding.VerifyServerCertificate(serverHostKey, new ObjectList(), "", "", 0, "", "", array6, array7);
					}
					catch (Exception)
					{
					}
					array3[0] = num == 0;
					if (!StringHelper.IsEmptyOrNull(array7[0]))
					{
						text6 = array7[0];
					}
				}
				currentHostKey = serverHostKey;
				OnHostKeyValidation(array, text3, ServerHostKeyName, text, text2, text6, array3);
				currentHostKey = null;
				if (!array3[0])
				{
					throw new PgpException(ErrorHostKeyRejected, "Server's host key has been rejected by user.");
				}
			}
			else
			{
				LogInfo("Verifying that server's host key matches original.");
				Certificate obj2 = xBS.GetPublicKey();
				Certificate xXh2 = serverHostKey.GetPublicKey();
				bool flag2 = false;
				if (obj2 != null && xXh2 != null)
				{
					flag2 = obj2.Equals(xXh2);
				}
				if (!flag2)
				{
					throw new PgpException(ErrorHostKeyRejected, "Server's host key was different during key renegotiation.");
				}
				LogInfo("Verified server's host key matched original.");
			}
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
			string text7 = ((!(ServerHostKeyName == "ssh-rsa-cert-v01@openssh.com")) ? ServerHostKeyName : "ssh-rsa");
			if (!this.VerifySignatureWithKey(serverHostKey, text7, bytes, GetExchangeHash()))
			{
				throw new PgpException(ErrorHostKeyVerification, "Cannot verify server host key.");
			}
			LogInfo("Diffie-Hellman key exchange complete. Calculating key sets.");
			DeriveKeys();
			if (!isClientMode)
			{
				OnKeysSet();
			}
		}

		protected internal override void OnKeysSet()
		{
			LogInfo("Sending new key packet to server. Setting client keys.");
			SendPacketDuringKex(SshSessionBase.NewPacket(21), true);
			this.SetupEncryption(clientEncryptionName, clientKeyA, clientIvKey, clientMacName, clientKeyE, clientCompressionName);
		}

		protected internal override void OnKeysExchanged()
		{
			LogInfo("Received new key packet from server. Setting server keys.");
			this.SetupDecryption(serverEncryptionName, serverKeyB, serverIvKey, serverMacName, serverKeyF, serverCompressionName);
		}

		private string SelectSignatureAlgorithm()
		{
			string text = ",";
			if (publicKeyAlgorithms != null)
			{
				text = publicKeyAlgorithms + text;
			}
			string[] array = StringHelper.SplitOnAny(text, ",", true, true);
			string[] array2 = ((remoteSigAlgorithms.Length > 0) ? StringHelper.SplitOnAny(remoteSigAlgorithms, ",", true, true) : null);
			for (int i = 0; i < array.Length; i++)
			{
				string text2 = array[i].Trim();
				if (GetHostKeyType() == 1)
				{
					if (array2 != null)
					{
						string[] array3;
						if (StringHelper.ContainsValue(array3 = array, "rsa-sha2-256") && StringHelper.ContainsValue(array3 = array2, "rsa-sha2-256"))
						{
							return "rsa-sha2-256";
						}
						if (StringHelper.ContainsValue(array3 = array, "rsa-sha2-512") && StringHelper.ContainsValue(array3 = array2, "rsa-sha2-512"))
						{
							return "rsa-sha2-512";
						}
					}
					if (StringHelper.IsEmptyOrNull(publicKeyAlgorithms) || StringHelper.EqualsIgnoringCase(text2, "ssh-rsa"))
					{
						return "ssh-rsa";
					}
					if (StringHelper.EqualsIgnoringCase(text2, "rsa-sha2-256"))
					{
						return "rsa-sha2-256";
					}
					if (StringHelper.EqualsIgnoringCase(text2, "rsa-sha2-512"))
					{
						return "rsa-sha2-512";
					}
					if (StringHelper.EqualsIgnoringCase(text2, "rsa-sha2-256-cert-v01@openssh.com"))
					{
						return "rsa-sha2-256-cert-v01@openssh.com";
					}
					if (StringHelper.EqualsIgnoringCase(text2, "rsa-sha2-512-cert-v01@openssh.com"))
					{
						return "rsa-sha2-512-cert-v01@openssh.com";
					}
				}
				if (GetHostKeyType() == 2 && (StringHelper.IsEmptyOrNull(publicKeyAlgorithms) || StringHelper.EqualsIgnoringCase(text2, "ssh-dss")))
				{
					return "ssh-dss";
				}
				if (GetHostKeyType() == 3 && (StringHelper.IsEmptyOrNull(publicKeyAlgorithms) || StringHelper.EqualsIgnoringCase(text2, "ecdsa-sha2-nistp256") || StringHelper.EqualsIgnoringCase(text2, "ecdsa-sha2-nistp384") || StringHelper.EqualsIgnoringCase(text2, "ecdsa-sha2-nistp521")))
				{
					return new ByteBuffer4(GetPublicKeyBlob(GetPrivateKey())).ReadString();
				}
				if (GetHostKeyType() == 4 && (StringHelper.IsEmptyOrNull(publicKeyAlgorithms) || StringHelper.EqualsIgnoringCase(text2, "ssh-ed448")))
				{
					return "ssh-ed448";
				}
				if (GetHostKeyType() == 4 && (StringHelper.IsEmptyOrNull(publicKeyAlgorithms) || StringHelper.EqualsIgnoringCase(text2, "ssh-ed25519")))
				{
					return "ssh-ed25519";
				}
				if (GetHostKeyType() == 1 && !GetPrivateKey().IsSelfSigned() && StringHelper.EqualsIgnoringCase(text2, "x509v3-sign-rsa"))
				{
					return "x509v3-sign-rsa";
				}
				if (GetHostKeyType() == 2 && !GetPrivateKey().IsSelfSigned() && StringHelper.EqualsIgnoringCase(text2, "x509v3-sign-dss"))
				{
					return "x509v3-sign-dss";
				}
			}
			if (StringHelper.IsEmptyOrNull(publicKeyAlgorithms))
			{
				string message = "Cannot find a valid client signing algorithm.";
				throw new PgpException(ErrorAuthentication, message);
			}
			string message2 = "The client signing algorithm is not available: " + publicKeyAlgorithms;
			throw new PgpException(ErrorAuthentication, message2);
		}

		protected internal void AuthenticateUser(string serviceName)
		{
			RequestService("ssh-userauth");
			LogInfo("Authenticating user for service \"" + serviceName + "\".");
			ByteBuffer4 xmt = SshSessionBase.NewPacket(50);
			xmt.AppendNamedString(userName, "UTF-8");
			xmt.AppendNamedString(serviceName, "US-ASCII");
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
			bool[] array = new bool[7] { true, false, false, false, false, false, false };
			IntPtr intPtr = ((pageantAuthMode != 0) ? FindWindow("Pageant", "Pageant") : IntPtr.Zero);
			bool flag = false;
			while (SshSessionBase.GetMessageType(xmt2) != 52)
			{
				string[] array2 = StringHelper.SplitBySeparator(text, ",");
				string text2 = "Anonymous";
				xmt = SshSessionBase.NewPacket(50);
				xmt.AppendNamedString(userName, "UTF-8");
				xmt.AppendNamedString(serviceName, "US-ASCII");
				string[] array3;
				object[] array4;
				if (GetAbsoluteTimeout() == 6)
				{
					LogInfo("Attempting custom authentication.");
					do
					{
						array3 = new string[1] { EncodeBytesToString(xmt2.ToArray()) };
						PromptCustomAuth(array3);
						xmt = new ByteBuffer4();
						xmt.AppendInt32(0);
						xmt.AppendByteInt(0);
						xmt.AppendBytes(DecodeStringToBytes(array3[0]));
						xmt2 = SendAndWait(xmt, SecurityProvider.EmptyBytes);
						if (SshSessionBase.GetMessageType(xmt2) == 52)
						{
							break;
						}
					}
					while (SshSessionBase.GetMessageType(xmt2) != 51);
				}
				else if (StringHelper.ContainsValue(array4 = array2, "publickey") && (GetHostKeyType() != 0 || pageantAuthMode == 2 || intPtr != IntPtr.Zero) && !array[3])
				{
					text2 = "Public key";
					LogInfo("Attempting public key authentication.");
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
							if (pageantAuthMode == 2)
							{
								throw ex;
							}
							if (pageantAuthMode == 1)
							{
								array[3] = true;
								continue;
							}
						}
					}
					else
					{
						byte[] blob = SecurityProvider.EmptyBytes;
						string text3 = "";
						int num = 0;
						string text4 = "";
						Pkcs11TokenManager xAN = null;
						if (GetPrivateKey() != null && GetPrivateKey().IsSpecialStore())
						{
							try
							{
								xAN = new Pkcs11TokenManager(null, SyncLock);
								xAN.LoadCertificate(GetPrivateKey());
								num = GetPrivateKey().GetKeyAlgorithmId();
								if (num == 1)
								{
									text3 = "ssh-rsa";
								}
								else if (num == 2)
								{
									text3 = "ssh-dss";
								}
								else if (num == 3)
								{
									switch (((CertificateKey)CertificateEncoding.ToEcParametersObject(GetPrivateKey())).curveId)
									{
									case 0:
										text4 = "SHA256";
										text3 = "ecdsa-sha2-nistp256";
										break;
									case 1:
										text4 = "SHA384";
										text3 = "ecdsa-sha2-nistp384";
										break;
									case CertificateKey.CurveP521:
										text4 = "SHA512";
										text3 = "ecdsa-sha2-nistp521";
										break;
									}
								}
								else if (num == 4)
								{
									switch (((CertificateKey)CertificateEncoding.ToEdParametersObject(GetPrivateKey())).curveId)
									{
									case 3:
										text3 = "ssh-ed25519";
										break;
									case 4:
										text3 = "ssh-ed448";
										break;
									}
								}
								blob = GetPublicKeyBlob(GetPrivateKey());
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
							if (!StringHelper.IsEmptyOrNull(signedCertificate))
							{
								string[] array5 = new string[1];
								blob = ParseSignedHostKey(signedCertificate, array5);
								text3 = array5[0];
								if (blob.Length == 0)
								{
									LogInfo("Failed to parse 'SignedSSHCert': \"" + signedCertificate + "\".");
								}
							}
							else
							{
								text3 = SelectSignatureAlgorithm();
								blob = SelectHostKey(text3);
								if (GetLogLevel() >= 2)
								{
									LogAtLevel(2, "Selected public key signature algorithm: " + text3);
								}
							}
						}
						xmt.AppendNamedString("publickey", "US-ASCII");
						xmt.AppendBool(false);
						xmt.AppendString(text3);
						xmt.AppendPrefixed(blob);
						xmt2 = SendAndWait(xmt, new byte[3] { 60, 51, 52 });
						if (SshSessionBase.GetMessageType(xmt2) == 60)
						{
							xmt = SshSessionBase.NewPacket(50);
							xmt.AppendNamedString(userName, "UTF-8");
							xmt.AppendNamedString(serviceName, "US-ASCII");
							xmt.AppendNamedString("publickey", "US-ASCII");
							xmt.AppendBool(true);
							xmt.AppendString(text3);
							xmt.AppendPrefixed(blob);
							ByteBuffer4 xmt3 = new ByteBuffer4();
							xmt3.AppendPrefixed(GetSessionId());
							xmt3.AppendBytes(xmt.CopyFrom(5));
							if (xAN != null)
							{
								try
								{
									byte[] b3;
									if (num == 1)
									{
										xAN.SetState(6);
										xAN.SetInputData(xmt3.ToArray());
									}
									else if (num == 3)
									{
										byte[] array6 = CryptoUtilities.CreateHashAlgorithm(text4).ComputeHash(xmt3.ToArray());
										xAN.SetState(4161);
										xAN.SetInputData(array6);
									}
									xAN.Sign();
									b3 = xAN.GetSyncLock();
									if (num == 3)
									{
										ByteBuffer4 xmt4 = new ByteBuffer4();
										int num2 = b3.Length / 2;
										xmt4.AppendPrefixed(CryptoUtilities.AddLeadingZero(StringHelper.CopyBytes(b3, 0, num2)));
										xmt4.AppendPrefixed(CryptoUtilities.AddLeadingZero(StringHelper.CopyBytes(b3, num2, num2)));
										b3 = xmt4.ToArray();
									}
									xmt.AppendInt32(text3.Length + b3.Length + 8);
									xmt.AppendString(text3);
									xmt.AppendPrefixed(b3);
								}
								finally
								{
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
								SignData(xmt, xmt3.ToArray(), text3);
							}
							xmt2 = SendAndWait(xmt, new byte[2] { 52, 51 });
							if (SshSessionBase.GetMessageType(xmt2) == 51 && allowRejectedSignature && xmt2.GetByteAt(xmt2.GetLength() - 1) == 0)
							{
								xmt2 = SshSessionBase.NewPacket(52);
							}
						}
					}
					if (doNotRepeatAuthMethods)
					{
						array[3] = true;
					}
				}
				else if (SecurityProvider.PlatformSecurityApiEnabled && StringHelper.ContainsValue(array4, "gssapi-with-mic") && GetAbsoluteTimeout() == 5 && !array[5])
				{
					text2 = "GSS-API with MIC";
					LogInfo("Attempting GSS-API with MIC authentication.");
					xmt.AppendNamedString("gssapi-with-mic", "US-ASCII");
					if (doNotRepeatAuthMethods)
					{
						array[5] = true;
					}
				}
				else if (StringHelper.ContainsValue(array4, "password") && password != null && password.Length > 0 && !array[2])
				{
					text2 = "Password";
					LogInfo("Attempting password authentication.");
					if (flag)
					{
						string[] array7 = new string[1] { "" };
						PromptUser("", "Please enter the password.", "Password: ", array7, true);
						password = ((array7[0] != null) ? array7[0] : "");
					}
					xmt.AppendNamedString("password", "US-ASCII");
					xmt.AppendBool(false);
					xmt.AppendNamedString(password, "UTF-8");
					xmt2 = SendAndWait(xmt, new byte[3] { 52, 51, 60 });
					if (SshSessionBase.GetMessageType(xmt2) == 60)
					{
						LogInfo("SSHHost has requested that the user change their password.");
						string[] array8 = new string[1] { "" };
						PromptUser("", "Please enter a new password.", "New password: ", array8, true);
						if (array8[0] == null)
						{
							array8[0] = "";
						}
						LogInfo("Requesting new user password.");
						xmt = SshSessionBase.NewPacket(50);
						xmt.AppendNamedString(userName, "UTF-8");
						xmt.AppendNamedString(serviceName, "US-ASCII");
						xmt.AppendNamedString("password", "US-ASCII");
						xmt.AppendBool(true);
						xmt.AppendNamedString(password, "UTF-8");
						xmt.AppendNamedString(array8[0], "UTF-8");
						xmt2 = SendAndWait(xmt, new byte[2] { 52, 51 });
						if (SshSessionBase.GetMessageType(xmt2) != 51)
						{
							password = array8[0];
						}
					}
					if (doNotRepeatAuthMethods)
					{
						array[2] = true;
					}
				}
				else if (StringHelper.ContainsValue(array4, "keyboard-interactive") && !array[4])
				{
					text2 = "Keyboard-Interactive";
					LogInfo("Attempting keyboard-interactive authentication.");
					xmt.AppendNamedString("keyboard-interactive", "US-ASCII");
					xmt.AppendString("");
					xmt.AppendString("");
					xmt2 = SendAndWait(xmt, new byte[3] { 52, 60, 51 });
					while (SshSessionBase.GetMessageType(xmt2) == 60)
					{
						string aa2 = xmt2.ReadString();
						string aa3 = xmt2.ReadString();
						xmt2.ReadString();
						int num3 = xmt2.ReadInt32();
						string[] array9 = new string[1] { "" };
						xmt = SshSessionBase.NewPacket(61);
						xmt.AppendInt32(num3);
						if (num3 == 0)
						{
							PromptUser(aa2, aa3, "", array9, false);
						}
						else
						{
							for (int j = 0; j < num3; j++)
							{
								string aa4 = xmt2.ReadString();
								bool aa5 = xmt2.ReadBool();
								if (WildcardMatcher.Matches(aa4.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim(), passwordPrompt.ToLower(System.Globalization.CultureInfo.InvariantCulture)))
								{
									array9[0] = password;
								}
								PromptUser(aa2, aa3, aa4, array9, aa5);
								if (array9[0] == null)
								{
									array9[0] = "";
								}
								xmt.AppendString(array9[0]);
								array9[0] = "";
							}
						}
						xmt2 = SendAndWait(xmt, new byte[3] { 52, 60, 51 });
					}
					if (doNotRepeatAuthMethods)
					{
						array[4] = true;
					}
				}
				else
				{
					string message = "Cannot authenticate with provided credentials. The following authentication methods are available for this user: " + text + ".";
					throw new PgpException(ErrorAuthentication, message);
				}
				if (SshSessionBase.GetMessageType(xmt2) == 51)
				{
					text = xmt2.ReadString();
					if (!xmt2.ReadBool())
					{
						if ((fallbackKeyboardAuth || tryAllAuthMethods) && StringHelper.ContainsValue(array2, "password") && array[2] && !flag)
						{
							array[2] = false;
							flag = true;
							continue;
						}
						if (fallbackKeyboardAuth && StringHelper.ContainsValue(array2, "keyboard-interactive") && !array[4])
						{
							LogInfo(text2 + " authentication failed. Attemping keyboard-interactive authentication.");
							continue;
						}
						if (tryAllAuthMethods && ((StringHelper.ContainsValue(array2, "password") && !array[2] && password != null && password.Length > 0) || (StringHelper.ContainsValue(array2, "publickey") && !array[3] && (GetHostKeyType() != 0 || pageantAuthMode == 2 || intPtr != IntPtr.Zero)) || (StringHelper.ContainsValue(array2, "gssapi-with-mic") && !array[5] && SecurityProvider.PlatformSecurityApiEnabled && GetAbsoluteTimeout() == 5) || (StringHelper.ContainsValue(array2, "keyboard-interactive") && !array[4])))
						{
							LogInfo(text2 + " authentication failed.");
							continue;
						}
						string text5 = "";
						if (text2.Equals("Public key") && remoteSigAlgorithms.Length > 0)
						{
							bool flag3 = false;
							string[] array10 = StringHelper.SplitOnAny(publicKeyAlgorithms, ",", true, true);
							string[] array11 = StringHelper.SplitOnAny(remoteSigAlgorithms, ",", true, true);
							for (int num4 = 0; num4 < array10.Length; num4++)
							{
								string text6 = array10[num4].Trim();
								if (StringHelper.ContainsValue(array11, text6))
								{
									flag3 = true;
									break;
								}
							}
							if (!flag3)
							{
								text5 = "no mutually supported public key signature algorithms (client: " + publicKeyAlgorithms + " server: " + remoteSigAlgorithms + ")";
							}
						}
						string text7 = text2 + " authentication failed. The following authentication methods are available for this user: " + text + ".";
						if (text5.Length > 0)
						{
							text7 = text7 + " Possible reason: " + text5;
						}
						LogInfo(text7);
						throw new PgpException(ErrorAuthentication, text7);
					}
				}
				LogInfo(text2 + " authentication succeeded.");
			}
			if (serverCompressionName.Equals("zlib@openssh.com"))
			{
				EnableCompression();
			}
			LogInfo("Successfully authenticated user for service \"" + serviceName + "\".");
			compressionEnabled = true;
		}

		protected internal void RequestPseudoTerminal(SshChannel channel, string terminalType, int width, int height, bool inPixels, string terminalModes)
		{
			int num = channel.GetMaxPacketSize();
			LogInfo("Attempting to open " + terminalType + " terminal for channel [" + num + "].");
			ByteBuffer4 xmt = SshSessionBase.NewPacket(98);
			xmt.AppendInt32(channel.GetRemoteChannelId());
			xmt.AppendString("pty-req");
			xmt.AppendBool(true);
			xmt.AppendString(terminalType);
			xmt.AppendInt32((!inPixels) ? width : 0);
			xmt.AppendInt32((!inPixels) ? height : 0);
			xmt.AppendInt32(inPixels ? width : 0);
			xmt.AppendInt32(inPixels ? height : 0);
			xmt.AppendPrefixed(StringHelper.GetAsciiBytes(terminalModes));
			if (SshSessionBase.GetMessageType(SendAndWait(xmt, new byte[2] { 99, 100 })) == 100)
			{
				string message = "Could not open " + terminalType + " terminal for channel [" + num + "].";
				throw new PgpException(ErrorChannelRequest, message);
			}
			LogInfo("Successfully opened " + terminalType + " terminal for channel [" + num + "].");
		}

		protected internal void SendWindowChange(SshChannel channel, int width, int height, bool inPixels)
		{
			int num = channel.GetMaxPacketSize();
			LogInfo("Attempting to update terminal size for channel [" + num + "].");
			ByteBuffer4 xmt = SshSessionBase.NewPacket(98);
			xmt.AppendInt32(channel.GetRemoteChannelId());
			xmt.AppendString("window-change");
			xmt.AppendBool(false);
			xmt.AppendInt32((!inPixels) ? width : 0);
			xmt.AppendInt32((!inPixels) ? height : 0);
			xmt.AppendInt32(inPixels ? width : 0);
			xmt.AppendInt32(inPixels ? height : 0);
			SendPacket(xmt);
			LogInfo("Successfully update terminal size for channel [" + num + "].");
		}

		protected internal void RequestService(SshChannel channel, string requestType, string argument)
		{
			string text = "";
			if (StringHelper.EqualsIgnoringCase(requestType, "subsystem") && argument != null && argument.Length > 0)
			{
				text = text + argument + " ";
			}
			text += requestType;
			int num = channel.GetMaxPacketSize();
			LogInfo("Attempting to start service \"" + text + "\" on channel [" + num + "].");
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
			LogInfo("Successfully started service \"" + text + "\" on channel [" + num + "].");
		}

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

		protected internal byte[] ParseSignedHostKey(string keyText, string[] keyType)
		{
			try
			{
				if (StringHelper.IsEmptyOrNull(keyText))
				{
					return SecurityProvider.EmptyBytes;
				}
				string[] array = StringHelper.SplitOnAny(keyText, " ", true, false);
				if (array.Length != 3)
				{
					return SecurityProvider.EmptyBytes;
				}
				if (keyType != null && keyType.Length != 0)
				{
					keyType[0] = array[0];
				}
				return StringHelper.Base64Decode(array[1]);
			}
			catch (Exception)
			{
				return SecurityProvider.EmptyBytes;
			}
		}

		private ByteBuffer4 AuthenticateWithPageant(string serviceName, ByteBuffer4 reply)
		{
			string text = "";
			byte[] array = null;
			byte[] array2 = null;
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
				if (IntPtr.Size == 4)
				{
					pK_.Handle = new IntPtr(-2142351174L);
				}
				else
				{
					pK_.Handle = new IntPtr(2152616122L);
				}
				pK_.Position = randomFileName.Length + 1;
				try
				{
					pK_.Context = Marshal.StringToCoTaskMemAnsi(randomFileName);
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
				if (Marshal.ReadByte(zero2, 4) != 12)
				{
					throw new PgpException("No response from Pageant. Verify this application and Pageant are running under the same user account.");
				}
				int num = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(zero2, 5));
				if (num == 0)
				{
					throw new PgpException("No keys are available from Pageant.");
				}
				int num2 = 9;
				for (int i = 0; i < num; i++)
				{
					int num3 = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(zero2, num2));
					num2 += 4;
					array = new byte[num3];
					for (int j = 0; j < num3; j++)
					{
						array[j] = Marshal.ReadByte(zero2, num2 + j);
					}
					num2 += num3;
					int num4 = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(zero2, num2));
					num2 += 4;
					byte[] array3 = new byte[num4];
					for (int k = 0; k < num4; k++)
					{
						array3[k] = Marshal.ReadByte(zero2, num2 + k);
					}
					num2 += num4;
					StringHelper.GetUtf8String(array3);
					ByteBuffer4 xmt = new ByteBuffer4(array);
					text = xmt.ReadString();
					CertificateManager2 xBS = new CertificateManager2(99, array, "", "");
					array2 = GetPublicKeyBlob(xBS);
					xmt = SshSessionBase.NewPacket(50);
					xmt.AppendNamedString(userName, "UTF-8");
					xmt.AppendNamedString(serviceName, "US-ASCII");
					xmt.AppendNamedString("publickey", "US-ASCII");
					xmt.AppendBool(false);
					xmt.AppendString(text);
					xmt.AppendPrefixed(array2);
					reply = SendAndWait(xmt, new byte[3] { 60, 51, 52 });
					if (SshSessionBase.GetMessageType(reply) == 60)
					{
						break;
					}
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
			if (reply != null && SshSessionBase.GetMessageType(reply) == 60)
			{
				ByteBuffer4 xmt2 = SshSessionBase.NewPacket(50);
				xmt2.AppendNamedString(userName, "UTF-8");
				xmt2.AppendNamedString(serviceName, "US-ASCII");
				xmt2.AppendNamedString("publickey", "US-ASCII");
				xmt2.AppendBool(true);
				xmt2.AppendString(text);
				xmt2.AppendPrefixed(array2);
				ByteBuffer4 xmt3 = new ByteBuffer4();
				xmt3.AppendPrefixed(GetSessionId());
				xmt3.AppendBytes(xmt2.CopyFrom(5));
				byte[] array4 = xmt3.ToArray();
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
						Marshal.WriteInt32(intPtr3, 0, IPAddress.NetworkToHostOrder(8188));
						Marshal.WriteByte(intPtr3, 4, 13);
						Marshal.WriteInt32(intPtr3, 5, IPAddress.NetworkToHostOrder(array.Length));
						for (int l = 0; l < array.Length; l++)
						{
							Marshal.WriteByte(intPtr3, 9 + l, array[l]);
						}
						Marshal.WriteInt32(intPtr3, 9 + array.Length, IPAddress.NetworkToHostOrder(array4.Length));
						for (int m = 0; m < array4.Length; m++)
						{
							Marshal.WriteByte(intPtr3, 13 + array.Length + m, array4[m]);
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
					if (Marshal.ReadByte(zero2, 4) != 14)
					{
						throw new PgpException("No response from Pageant. Verify this application and Pageant are running under the same user account.");
					}
					int num5 = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(zero2, 5));
					byte[] array5 = new byte[num5];
					for (int n = 0; n < num5; n++)
					{
						array5[n] = Marshal.ReadByte(zero2, 9 + n);
					}
					xmt2.AppendPrefixed(array5);
					reply = SendAndWait(xmt2, new byte[2] { 52, 51 });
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

		private string FormatUnixTime(long seconds)
		{
			return new SyndicationDate("19700101000000+00:00").AddSeconds((int)seconds).Format("yyyy-MM-dd HH:mm:ss");
		}

		protected internal System.Collections.Hashtable ParseCertificate(byte[] certificateBytes)
		{
			System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
			DictionaryHelper.SetValue(hashtable, "HostKey", certificateBytes);
			DictionaryHelper.SetValue(hashtable, "CAKey", SecurityProvider.EmptyBytes);
			DictionaryHelper.SetValue(hashtable, "Result", "True");
			try
			{
				ByteBuffer4 xmt = new ByteBuffer4(certificateBytes);
				xmt.ReadString();
				xmt.ReadLengthPrefixed();
				byte[] b3 = xmt.ReadLengthPrefixed();
				byte[] aa2 = xmt.ReadLengthPrefixed();
				xmt.ReadBytes(8);
				xmt.ReadInt32();
				xmt.ReadString();
				xmt.ReadLengthPrefixed();
				long aa3 = xmt.ReadInt64();
				long num = xmt.ReadInt64();
				xmt.ReadLengthPrefixed();
				xmt.ReadLengthPrefixed();
				xmt.ReadLengthPrefixed();
				byte[] array = xmt.ReadLengthPrefixed();
				ByteBuffer4 xmt2 = new ByteBuffer4(array);
				xmt2.ReadString();
				byte[] array2 = xmt2.ReadLengthPrefixed();
				byte[] array3 = xmt2.ReadLengthPrefixed();
				long num2 = StringHelper.U();
				if (num2 < aa3 || num2 > num)
				{
					LogInfo("The server host key is expired.(valid after: " + FormatUnixTime(aa3) + "  valid before: " + FormatUnixTime(num) + ").");
					DictionaryHelper.SetValue(hashtable, "Result", "False");
				}
				else
				{
					int aa4 = xmt.GetPosition();
					xmt.ResetPosition();
					byte[] oG = xmt.ReadBytes(aa4);
					ByteBuffer4 xmt3 = new ByteBuffer4(xmt.ReadLengthPrefixed());
					xmt3.ReadString();
					byte[] array4 = xmt3.ReadLengthPrefixed();
					if (!CryptoUtilities.VerifyData(new RSAParameters
					{
						Exponent = array2,
						Modulus = array3
					}, array4, oG, "SHA1"))
					{
						LogInfo("Failed to verify signed host key.");
						DictionaryHelper.SetValue(hashtable, "Result", "False");
					}
				}
				ByteBuffer4 xmt4 = new ByteBuffer4();
				xmt4.AppendString("ssh-rsa");
				xmt4.AppendPrefixed(b3);
				xmt4.AppendPrefixed(aa2);
				DictionaryHelper.SetValue(hashtable, "HostKey", xmt4.ToArray());
				DictionaryHelper.SetValue(hashtable, "CAKey", array);
			}
			catch (Exception ex)
			{
				LogInfo("Failed to parse signed host key: " + PgpException.GetExceptionMessage(ex));
				DictionaryHelper.SetValue(hashtable, "Result", "False");
			}
			return hashtable;
		}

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

		protected internal virtual void ReportKexStep(string host, int port, int attempt, int attemptsLeft, int maxAttempts, int intervalSeconds, int ag, int ah, bool[] cancel)
		{
		}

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

		public override void OnDisconnectionComplete(int code, string description)
		{
			base.OnDisconnectionComplete(code, description);
			if (reader != null)
			{
				reader.ReadBaseValue(code, description);
			}
			compressionEnabled = false;
			System.Collections.Hashtable generic_8 = GetChannels();
			System.Collections.IEnumerator enumerator = DictionaryHelper.EnumerateKeys(generic_8);
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				generic_8.Remove(text);
			}
		}

		public override void WriteTokenCode(int code, string message)
		{
			if (reader != null)
			{
				reader.ReadBaseLabel(code, message);
			}
		}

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

		protected internal virtual void PromptCustomAuth(string[] packetData)
		{
			if (writer != null)
			{
				writer.WriteBaseList(packetData);
			}
		}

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
