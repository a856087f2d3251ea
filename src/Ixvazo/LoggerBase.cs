using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Kerberos client (RFC 4120): gets a ticket-granting ticket for the user with the AS exchange
	/// (encrypted-timestamp pre-authentication) and a service ticket with the TGS exchange, from the
	/// KDC at the set host and port, over UDP (this control) or TCP (ControlChannel). Messages are
	/// DER through BerCodec; keys and encryption are aes256-cts-hmac-sha1-96 and
	/// aes128-cts-hmac-sha1-96 (RFC 3962) over AesAlgorithm (its CTS mode), Pbkdf2Generator and HMAC-SHA1.
	/// </summary>
	internal class LoggerBase : UdpControl
	{
		public const int ErrorTimeout = 201;

		public const int ErrorNoRealm = 202;

		public const int ErrorProtocol = 203;

		public const int ErrorIntegrity = 204;

		public const int EtypeAes128 = 17;

		public const int EtypeAes256 = 18;

		private const int PaTgsReq = 1;

		private const int PaEncTimestamp = 2;

		private const int PaEtypeInfo2 = 19;

		private const int KdcErrPreauthRequired = 25;

		private IPathWriter2 listener;
		private ControlChannel tcpChannel;
		private string password = "";
		private string servicePrincipal = "";
		private string user = "";
		private bool useTcp;
		private byte[] ticket = new byte[0];
		private byte[] reply;
		// The ticket-granting ticket of the last AS exchange, with its session key.
		private byte[] grantingTicket;
		private byte[] grantingKey;
		private int grantingKeyType;

		public LoggerBase(object eventListener, object owner) : base(owner)
		{
			if (eventListener is IPathWriter2)
			{
				listener = (IPathWriter2)eventListener;
			}
		}

		/// <summary>Ticket of the last exchange (DER Ticket).</summary>
		public byte[] GetTicket()
		{
			return ticket;
		}

		/// <summary>KDC host.</summary>
		public string GetKdcHost()
		{
			return GetRemoteHostInput();
		}

		public void SetKdcHost(string t)
		{
			SetRemoteHost(t);
		}

		/// <summary>KDC port.</summary>
		public int GetKdcPort()
		{
			return GetRemotePort();
		}

		public void SetKdcPort(int t)
		{
			SetRemotePort(t);
		}

		/// <summary>Password of the user.</summary>
		public string GetPassword()
		{
			return password;
		}

		public void SetPassword(string t)
		{
			password = t;
			grantingTicket = null;
		}

		/// <summary>Service principal name, e.g. HTTP/host or HTTP/host@REALM.</summary>
		public string GetServicePrincipal()
		{
			return servicePrincipal;
		}

		public void SetServicePrincipal(string t)
		{
			servicePrincipal = t;
		}

		/// <summary>Timeout in seconds.</summary>
		public int GetTimeout()
		{
			return GetTimeoutSeconds();
		}

		public void SetTimeout(int t)
		{
			SetTimeoutSeconds(t);
		}

		/// <summary>User principal, user@REALM.</summary>
		public string GetUser()
		{
			return user;
		}

		public void SetUser(string t)
		{
			user = t;
			grantingTicket = null;
		}

		/// <summary>Whether the KDC is reached over TCP instead of UDP.</summary>
		public bool GetUseTcp()
		{
			return useTcp;
		}

		public void SetUseTcp(bool t)
		{
			useTcp = t;
		}

		// Endpoints for the TCP channel.
		internal string ChannelRemoteHost()
		{
			return GetRemoteHostInput();
		}

		internal int ChannelRemotePort()
		{
			return GetRemotePort();
		}

		internal string ChannelLocalHost()
		{
			return GetLocalHost();
		}

		internal int ChannelLocalPort()
		{
			return GetLocalPort();
		}

		protected override string GetLocalHostName()
		{
			return "";
		}

		/// <summary>
		/// Authenticates the user: the AS exchange, which leaves the ticket-granting ticket in Q().
		/// </summary>
		public void Authenticate()
		{
			ResetSession();
			string realm = RealmOf(user, RealmOf(servicePrincipal, null));
			if (realm == null)
			{
				throw new PgpException(ErrorNoRealm, "No realm: set the user as user@REALM.");
			}
			string[] client = NameOf(user);
			int nonce = NewNonce();
			byte[] body = RequestBody(client, realm, new string[] { "krbtgt", realm }, 2, nonce);
			BerCodec rep = Exchange(KdcRequest(10, 0, null, body), "AS-REQ");
			byte[] key = null;
			int etype = 0;
			if (rep == null)
			{
				// Pre-authentication: the KDC named the salt and iteration count in its error.
				BerCodec info = FindEtypeInfo(lastErrorData);
				etype = Field(info, 0).ReadInteger();
				key = StringToKey(etype, info, realm, client);
				BerCodec stamp = new BerCodec();
				stamp.BeginSequence();
				WriteTime(stamp, 0, DateTime.UtcNow);
				stamp.WriteConstructedInteger(0xA1, DateTime.UtcNow.Millisecond * 1000);
				stamp.EndSequence();
				BerCodec padata = new BerCodec();
				WriteEncrypted(padata, -1, etype, Encrypt(key, 1, stamp.GetEncodedBytes()));
				nonce = NewNonce();
				body = RequestBody(client, realm, new string[] { "krbtgt", realm }, 2, nonce);
				rep = Exchange(KdcRequest(10, PaEncTimestamp, padata.GetEncodedBytes(), body), "AS-REQ");
				if (rep == null)
				{
					throw KdcError();
				}
			}
			BerCodec encPart = Field(rep, 6);
			if (key == null)
			{
				etype = Field(encPart, 0).ReadInteger();
				BerCodec padata = Field(rep, 2);
				BerCodec info = (padata == null) ? null : FindEtypeInfo(padata.GetData());
				key = StringToKey(etype, info, realm, client);
			}
			BerCodec enc = Reply(Decrypt(key, 3, Field(encPart, 2).ReadRawValue()), nonce);
			BerCodec sessionKey = Field(enc, 0);
			grantingKeyType = Field(sessionKey, 0).ReadInteger();
			grantingKey = Field(sessionKey, 1).ReadRawValue();
			grantingTicket = Field(rep, 5).GetData();
			ticket = grantingTicket;
			OnLogEntry(1, "Got the ticket-granting ticket for " + user + ".", "Info");
		}

		/// <summary>
		/// Gets a ticket for the service principal with the TGS exchange (authenticating first
		/// when there is no ticket-granting ticket yet); the ticket is left in Q().
		/// </summary>
		public void RequestServiceTicket()
		{
			if (grantingTicket == null)
			{
				Authenticate();
			}
			ResetSession();
			string realm = RealmOf(user, null);
			string serviceRealm = RealmOf(servicePrincipal, realm);
			string[] service = NameOf(servicePrincipal);
			int nonce = NewNonce();
			byte[] body = RequestBody(null, serviceRealm, service, service.Length > 1 ? 2 : 1, nonce);
			BerCodec authenticator = new BerCodec();
			authenticator.BeginConstructed(0x62);
			authenticator.BeginSequence();
			authenticator.WriteConstructedInteger(0xA0, 5);
			WriteString(authenticator, 1, realm);
			WritePrincipal(authenticator, 2, NameOf(user), 1);
			authenticator.BeginConstructed(0xA3);
			authenticator.BeginSequence();
			authenticator.WriteConstructedInteger(0xA0, grantingKeyType == EtypeAes256 ? 16 : 15);
			authenticator.BeginConstructed(0xA1);
			authenticator.WriteOctetString(Mac96(grantingKey, 6, 0x99, body));
			authenticator.EndConstructed();
			authenticator.EndSequence();
			authenticator.EndConstructed();
			authenticator.WriteConstructedInteger(0xA4, DateTime.UtcNow.Millisecond * 1000);
			WriteTime(authenticator, 5, DateTime.UtcNow);
			authenticator.EndSequence();
			authenticator.EndConstructed();
			BerCodec apReq = new BerCodec();
			apReq.BeginConstructed(0x6E);
			apReq.BeginSequence();
			apReq.WriteConstructedInteger(0xA0, 5);
			apReq.WriteConstructedInteger(0xA1, 14);
			apReq.BeginConstructed(0xA2);
			apReq.WriteBitStringBytes(new byte[5], 3);
			apReq.EndConstructed();
			apReq.BeginConstructed(0xA3);
			apReq.WriteRaw(grantingTicket);
			apReq.EndConstructed();
			WriteEncrypted(apReq, 4, grantingKeyType, Encrypt(grantingKey, 7, authenticator.GetEncodedBytes()));
			apReq.EndSequence();
			apReq.EndConstructed();
			BerCodec rep = Exchange(KdcRequest(12, PaTgsReq, apReq.GetEncodedBytes(), body), "TGS-REQ");
			if (rep == null)
			{
				throw KdcError();
			}
			Reply(Decrypt(grantingKey, 8, Field(Field(rep, 6), 2).ReadRawValue()), nonce);
			ticket = Field(rep, 5).GetData();
			OnLogEntry(1, "Got the ticket for " + servicePrincipal + ".", "Info");
		}

		/// <summary>Resets every setting to its default and drops the tickets.</summary>
		public void ResetToDefaults()
		{
			AbortExchange();
			SetKdcHost("");
			SetKdcPort(88);
			SetPassword("");
			SetServicePrincipal("");
			SetTimeout(60);
			SetUser("");
			SetUseTcp(false);
			ticket = new byte[0];
		}

		/// <summary>Interrupts an exchange in progress and closes the connection.</summary>
		public void AbortExchange()
		{
			lock (SyncLock)
			{
				if (tcpChannel != null)
				{
					tcpChannel.Reset();
				}
				RaiseInterrupt();
				SetActive(false);
			}
		}

		public override void DisposeManaged(bool t)
		{
			if (t && tcpChannel != null)
			{
				tcpChannel.SetEnabled(t);
			}
			base.DisposeManaged(t);
		}

		public virtual void OnLogEntry(int level, string message, string category)
		{
			if (listener != null)
			{
				listener.ForwardFault(level, message, category);
			}
		}

		public virtual void OnTraceData(int direction, string description)
		{
			if (listener != null)
			{
				listener.ForwardPayload(direction, description);
			}
		}

		public override void WriteTokenCode(int a, string s)
		{
			if (listener != null)
			{
				listener.ForwardNotice(a, s);
			}
		}

		/// <summary>A reply received over UDP.</summary>
		public override void OnDataReceived(byte[] a, string s, int i)
		{
			ReceiveReply(a, s, i);
		}

		/// <summary>A reply received over TCP (ControlChannel) or UDP.</summary>
		internal void ReceiveReply(byte[] data, string host, int port)
		{
			lock (SyncLock)
			{
				reply = data;
				DictionaryHelper.Notify(SyncLock);
			}
		}

		// ---- Exchange with the KDC ----

		private int lastErrorCode;
		private string lastErrorText;
		private byte[] lastErrorData;

		/// <summary>
		/// Sends a request and waits for the reply. Returns the reply's SEQUENCE, or null for a
		/// KRB-ERROR, whose code, text and data are kept for KdcError.
		/// </summary>
		private BerCodec Exchange(byte[] request, string name)
		{
			OnTraceData(1, name);
			long start = SystemUtils.GetUnixTimeMillis();
			lock (SyncLock)
			{
				reply = null;
			}
			if (useTcp)
			{
				if (tcpChannel == null)
				{
					tcpChannel = new ControlChannel(listener, SyncLock, this);
				}
				tcpChannel.ReportError(null);
				tcpChannel.SetActive(true);
			}
			else if (!IsActive())
			{
				SetActive(true);
			}
			try
			{
				if (useTcp)
				{
					tcpChannel.Send(request, request.Length);
				}
				else
				{
					SendData(request);
				}
				lock (SyncLock)
				{
					while (reply == null)
					{
						int remaining = (int)(start + TimeoutSeconds * TimeoutInMilliseconds - SystemUtils.GetUnixTimeMillis());
						if (TimeoutSeconds > 0 && remaining <= 0)
						{
							throw new PgpException(ErrorTimeout, "Timeout.");
						}
						if (useTcp)
						{
							tcpChannel.Close();
						}
						else
						{
							WaitForTimeout(TimeoutSeconds > 0 ? remaining : 100);
						}
					}
				}
			}
			finally
			{
				if (useTcp)
				{
					tcpChannel.SetActive(false);
				}
			}
			int type;
			BerCodec message = Message(reply, out type);
			OnTraceData(2, type == 30 ? "KRB-ERROR" : type == 11 ? "AS-REP" : type == 13 ? "TGS-REP" : "message " + type);
			if (type != 30)
			{
				return message;
			}
			lastErrorCode = Field(message, 6).ReadInteger();
			BerCodec text = Field(message, 11);
			lastErrorText = (text == null) ? "" : Encoding.UTF8.GetString(text.ReadRawValue());
			BerCodec data = Field(message, 12);
			lastErrorData = (data == null) ? null : data.ReadRawValue();
			if (lastErrorCode != KdcErrPreauthRequired)
			{
				throw KdcError();
			}
			return null;
		}

		private PgpException KdcError()
		{
			return new PgpException(lastErrorCode, "KDC error " + lastErrorCode + ": " + lastErrorText);
		}

		/// <summary>KDC-REQ: AS-REQ (10) or TGS-REQ (12), with one PA-DATA when paType is not 0.</summary>
		private static byte[] KdcRequest(int type, int paType, byte[] paValue, byte[] body)
		{
			BerCodec codec = new BerCodec();
			codec.BeginConstructed(0x60 | type);
			codec.BeginSequence();
			codec.WriteConstructedInteger(0xA1, 5);
			codec.WriteConstructedInteger(0xA2, type);
			if (paType != 0)
			{
				codec.BeginConstructed(0xA3);
				codec.BeginSequence();
				codec.BeginSequence();
				codec.WriteConstructedInteger(0xA1, paType);
				codec.BeginConstructed(0xA2);
				codec.WriteOctetString(paValue);
				codec.EndConstructed();
				codec.EndSequence();
				codec.EndSequence();
				codec.EndConstructed();
			}
			codec.BeginConstructed(0xA4);
			codec.WriteRaw(body);
			codec.EndConstructed();
			codec.EndSequence();
			codec.EndConstructed();
			return codec.GetEncodedBytes();
		}

		/// <summary>KDC-REQ-BODY; the client name is left out of a TGS request.</summary>
		private static byte[] RequestBody(string[] client, string realm, string[] server, int serverType, int nonce)
		{
			BerCodec codec = new BerCodec();
			codec.BeginSequence();
			codec.BeginConstructed(0xA0);
			codec.WriteBitStringBytes(new byte[5], 3);
			codec.EndConstructed();
			if (client != null)
			{
				WritePrincipal(codec, 1, client, 1);
			}
			WriteString(codec, 2, realm);
			WritePrincipal(codec, 3, server, serverType);
			WriteTime(codec, 5, DateTime.UtcNow.AddDays(1));
			codec.WriteConstructedInteger(0xA7, nonce);
			codec.BeginConstructed(0xA8);
			codec.BeginSequence();
			codec.WriteInteger(EtypeAes256);
			codec.WriteInteger(EtypeAes128);
			codec.EndSequence();
			codec.EndConstructed();
			codec.EndSequence();
			return codec.GetEncodedBytes();
		}

		/// <summary>Decodes EncKDCRepPart and checks that it answers the request's nonce.</summary>
		private static BerCodec Reply(byte[] plain, int nonce)
		{
			int type;
			BerCodec enc = Message(plain, out type);
			if (Field(enc, 2).ReadInteger() != nonce)
			{
				throw new PgpException(ErrorProtocol, "The KDC reply does not match the request.");
			}
			return enc;
		}

		/// <summary>The first ETYPE-INFO2-ENTRY with an enctype this class implements.</summary>
		private static BerCodec FindEtypeInfo(byte[] methodData)
		{
			if (methodData == null)
			{
				return null;
			}
			BerCodec list = Open(methodData);
			for (int i = 0; i < list.GetChildCount(); i++)
			{
				BerCodec pa = list.GetChild(i);
				pa.ParseChildren();
				if (Field(pa, 1).ReadInteger() != PaEtypeInfo2)
				{
					continue;
				}
				BerCodec entries = Open(Field(pa, 2).ReadRawValue());
				for (int k = 0; k < entries.GetChildCount(); k++)
				{
					BerCodec entry = entries.GetChild(k);
					entry.ParseChildren();
					int etype = Field(entry, 0).ReadInteger();
					if (etype == EtypeAes256 || etype == EtypeAes128)
					{
						return entry;
					}
				}
			}
			throw new PgpException(ErrorProtocol, "The KDC offers no supported encryption type.");
		}

		private static string RealmOf(string principal, string fallback)
		{
			int at = principal.LastIndexOf('@');
			return (at < 0) ? fallback : principal.Substring(at + 1);
		}

		private static string[] NameOf(string principal)
		{
			int at = principal.LastIndexOf('@');
			return ((at < 0) ? principal : principal.Substring(0, at)).Split('/');
		}

		private static int NewNonce()
		{
			byte[] random = CryptoUtilities.GenerateRandomBytes(4);
			return StringHelper.ToInt32(random, 0, 4) & 0x7FFFFFFF;
		}

		// ---- DER ----

		private static BerCodec Open(byte[] der)
		{
			BerCodec codec = new BerCodec(der);
			codec.ParseChildren();
			return codec;
		}

		/// <summary>The SEQUENCE inside an [APPLICATION n] message; type is n.</summary>
		private static BerCodec Message(byte[] der, out int type)
		{
			BerCodec message = Open(der);
			type = message.GetTagByte() & 31;
			BerCodec sequence = message.GetChild(0);
			sequence.ParseChildren();
			return sequence;
		}

		/// <summary>The value inside the explicit tag [n] of a SEQUENCE, or null.</summary>
		private static BerCodec Field(BerCodec sequence, int n)
		{
			BerCodec tagged = sequence.FindChildByTag(0xA0 | n);
			if (tagged == null)
			{
				return null;
			}
			tagged.ParseChildren();
			BerCodec value = tagged.GetChild(0);
			value.ParseChildren();
			return value;
		}

		private static void WriteString(BerCodec codec, int n, string value)
		{
			codec.BeginConstructed(0xA0 | n);
			codec.WriteTaggedBytes(Encoding.UTF8.GetBytes(value), 0x1B);
			codec.EndConstructed();
		}

		private static void WriteTime(BerCodec codec, int n, DateTime time)
		{
			codec.BeginConstructed(0xA0 | n);
			codec.WriteTaggedBytes(Encoding.ASCII.GetBytes(time.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z"), 0x18);
			codec.EndConstructed();
		}

		private static void WritePrincipal(BerCodec codec, int n, string[] names, int nameType)
		{
			codec.BeginConstructed(0xA0 | n);
			codec.BeginSequence();
			codec.WriteConstructedInteger(0xA0, nameType);
			codec.BeginConstructed(0xA1);
			codec.BeginSequence();
			foreach (string name in names)
			{
				codec.WriteTaggedBytes(Encoding.UTF8.GetBytes(name), 0x1B);
			}
			codec.EndSequence();
			codec.EndConstructed();
			codec.EndSequence();
			codec.EndConstructed();
		}

		/// <summary>EncryptedData, inside the explicit tag [n] unless n is -1.</summary>
		private static void WriteEncrypted(BerCodec codec, int n, int etype, byte[] cipher)
		{
			if (n >= 0)
			{
				codec.BeginConstructed(0xA0 | n);
			}
			codec.BeginSequence();
			codec.WriteConstructedInteger(0xA0, etype);
			codec.BeginConstructed(0xA2);
			codec.WriteOctetString(cipher);
			codec.EndConstructed();
			codec.EndSequence();
			if (n >= 0)
			{
				codec.EndConstructed();
			}
		}

		// ---- aes-cts-hmac-sha1-96 (RFC 3961, RFC 3962) ----

		/// <summary>
		/// The user's key: PBKDF2-HMAC-SHA1 of the password over the salt (the KDC's, else realm
		/// and name), then DK(key, "kerberos").
		/// </summary>
		private byte[] StringToKey(int etype, BerCodec info, string realm, string[] name)
		{
			string salt = realm + string.Concat(name);
			int iterations = 4096;
			BerCodec saltField = (info == null) ? null : Field(info, 1);
			if (saltField != null)
			{
				salt = Encoding.UTF8.GetString(saltField.ReadRawValue());
			}
			BerCodec parameters = (info == null) ? null : Field(info, 2);
			if (parameters != null)
			{
				iterations = StringHelper.ToInt32(parameters.ReadRawValue(), 0, 4);
			}
			Pbkdf2Generator pbkdf2 = new Pbkdf2Generator(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(salt), iterations);
			byte[] key = pbkdf2.DeriveKey(etype == EtypeAes256 ? 32 : 16);
			return DeriveKey(key, Encoding.ASCII.GetBytes("kerberos"));
		}

		/// <summary>DK: the key's encryption of n-fold(constant), chained until the key size.</summary>
		private static byte[] DeriveKey(byte[] key, byte[] constant)
		{
			uint[] schedule = new uint[64];
			int rounds = AesAlgorithm.ExpandKey(key, 0, key.Length, schedule, new uint[64]);
			byte[] block = NFold(constant, 16);
			byte[] derived = new byte[key.Length];
			for (int done = 0; done < derived.Length; done += 16)
			{
				AesAlgorithm.EncryptBlock(block, schedule, rounds);
				Array.Copy(block, 0, derived, done, Math.Min(16, derived.Length - done));
			}
			return derived;
		}

		/// <summary>The key for a usage number: usage (4 bytes big-endian) and 0xAA, 0x55 or 0x99.</summary>
		private static byte[] UsageKey(byte[] key, int usage, int kind)
		{
			byte[] constant = new byte[5];
			Array.Copy(StringHelper.ToBigEndian32(usage), 0, constant, 0, 4);
			constant[4] = (byte)kind;
			return DeriveKey(key, constant);
		}

		/// <summary>RFC 3961 n-fold: the input repeated, each copy rotated 13 bits right, added in ones' complement.</summary>
		private static byte[] NFold(byte[] input, int size)
		{
			int inBits = input.Length * 8;
			int a = size, b = input.Length;
			while (b != 0)
			{
				int r = a % b;
				a = b;
				b = r;
			}
			int lcm = size * input.Length / a;
			byte[] output = new byte[size];
			int sum = 0;
			for (int i = lcm - 1; i >= 0; i--)
			{
				int msbit = (inBits - 1 + (inBits + 13) * (i / input.Length) + (input.Length - i % input.Length) * 8) % inBits;
				int high = input[(input.Length - 1 - (msbit >> 3)) % input.Length] & 0xFF;
				int low = input[(input.Length - (msbit >> 3)) % input.Length] & 0xFF;
				sum += (((high << 8) | low) >> ((msbit & 7) + 1)) & 0xFF;
				sum += output[i % size] & 0xFF;
				output[i % size] = (byte)sum;
				sum >>= 8;
			}
			for (int i = size - 1; sum != 0 && i >= 0; i--)
			{
				sum += output[i] & 0xFF;
				output[i] = (byte)sum;
				sum >>= 8;
			}
			return output;
		}

		/// <summary>Confounder and plain text in AES-CBC with ciphertext stealing, then HMAC-SHA1-96.</summary>
		private static byte[] Encrypt(byte[] key, int usage, byte[] plain)
		{
			byte[] data = StringHelper.Concat(CryptoUtilities.GenerateRandomBytes(16), plain);
			return StringHelper.Concat(AesCts(UsageKey(key, usage, 0xAA), data, true), Mac96(key, usage, 0x55, data));
		}

		private static byte[] Decrypt(byte[] key, int usage, byte[] cipher)
		{
			if (cipher.Length < 16 + 12)
			{
				throw new PgpException(ErrorIntegrity, "Integrity check on decrypted field failed.");
			}
			byte[] data = AesCts(UsageKey(key, usage, 0xAA), StringHelper.CopyRange(cipher, 0, cipher.Length - 12), false);
			if (!CryptographicOperations.FixedTimeEquals(Mac96(key, usage, 0x55, data), new ReadOnlySpan<byte>(cipher, cipher.Length - 12, 12)))
			{
				throw new PgpException(ErrorIntegrity, "Integrity check on decrypted field failed.");
			}
			return StringHelper.CopyRange(data, 16, data.Length - 16);
		}

		private static byte[] Mac96(byte[] key, int usage, int kind, byte[] data)
		{
			return StringHelper.CopyRange(CryptoUtilities.ComputeHmac("hmacsha1", UsageKey(key, usage, kind), data), 0, 12);
		}

		/// <summary>AES-CBC with a zero IV and the last two blocks swapped (CBC-CS3), the project's CTS mode.</summary>
		private static byte[] AesCts(byte[] key, byte[] data, bool encrypt)
		{
			AesAlgorithm aes = new AesAlgorithm();
			aes.Mode = CipherMode.CTS;
			ICryptoTransform transform = encrypt ? aes.CreateEncryptor(key, new byte[16]) : aes.CreateDecryptor(key, new byte[16]);
			return transform.TransformFinalBlock(data, 0, data.Length);
		}
	}
}
