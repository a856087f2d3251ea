/*
 * Models session parameters, trust-list providers and a server component that negotiates
 * file-transfer sessions over sockets. izV keeps one side's session settings and converts them to
 * and from a fixed-width text record: L(byte[], int) parses it and z writes it. izO turns
 * trust-list XML into izP providers and fills a flat certificate collection; its static helpers
 * import that list, export certificates to temporary files and check a certificate against the
 * collection. izU loads the collection through Jl, checks certificates through bM, routes named
 * settings through QZ to itself or to one izT connection, and copies its defaults into each
 * connection GA creates. izN and izU's forwarders pass log messages and events on to an owner
 * object when one is present.
 */
using System;
using System.Collections;
using System.Text;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace talvoria
{
	/// <summary>
	/// Keeps one side's session parameters, mostly as one-letter strings and small integers. w()
	/// fills defaults, L(byte[], int) reads a record and z writes one. q/L(int) and EE/g(int)
	/// translate between the stored values and small index numbers used by callers.
	/// </summary>
	internal sealed class izV
	{
		/// <summary>
		/// These three values match what q() returns and what L(int) accepts: 0 pairs with
		/// capability "B", 1 with "S" and 2 with "R".
		/// </summary>
		private const int ConnectionBoth = 0;

        private const int ConnectionSender = 1;

        private const int ConnectionReceiver = 2;

        /// <summary>
        /// The ProtocolLevel values are the codes stored in protocolLevel. EE maps 1, 2, 4 and 5 to
        /// the indices 0 to 3, and g maps those indices back.
        /// </summary>
        private const int ProtocolLevel12 = 1;

        private const int ProtocolLevel13 = 2;

        private const int ProtocolLevel14 = 4;

        private const int ProtocolLevel20 = 5;

		private string ssidCode;

        private string password;

        private string userData;

        private string restartIndicator;

        private string compressionIndicator;

        private string specialLogic;

        /// <summary>
        /// One letter. q() recognises "B", "S" and "R"; any other text, including empty, counts as
        /// 0, the same as "B".
        /// </summary>
        private string capabilities;

        /// <summary>
        /// Holds "Y" or "N". It is read from a record and written back only when protocolLevel is 5
        /// or more.
        /// </summary>
        private string secureAuthentication;

        /// <summary>
        /// Holds the stored code, not the index. L(byte[], int) accepts any single digit here, and
        /// EE maps every code it does not list to 3.
        /// </summary>
        private int protocolLevel;

        private int bufferSize;

        private int credit;

        /// <summary>
        /// Bytes that z appends after the record. w() sets them to RHH.lad, and L(byte[], int)
        /// replaces them with the one byte found at offset d+60.
        /// </summary>
        private byte[] terminator;


        public izV()
		{
			// Filling the defaults here means a new instance can be written by z without parsing a
			// record first.
			this.w();
		}
		/// <summary>
		/// Restores the defaults: restart "Y", compression and special logic "N", capability "B",
		/// secure authentication "N", protocol code 1, buffer size 2048 and credit 99. L(byte[],
		/// int) calls this first, so fields the record does not carry keep defaults rather than
		/// values from an earlier record.
		/// </summary>
		public void w()
		{
			ssidCode = "";
			password = "";
			userData = "";
			restartIndicator = "Y";
			compressionIndicator = "N";
			specialLogic = "N";
			capabilities = "B";
			secureAuthentication = "N";
			protocolLevel = 1;
			bufferSize = 2048;
			credit = 99;
			this.terminator = RHH.lad;
		}
		public string c()
		{
			return ssidCode;
		}
		public string M()
		{
			return password;
		}
		public string J()
		{
			return restartIndicator;
		}
		public string I()
		{
			return compressionIndicator;
		}
		public string p()
		{
			return secureAuthentication;
		}
		public string n()
		{
			return capabilities;
		}
		public string f()
		{
			return userData;
		}
		/// <summary>
		/// Maps the capability letter to 0, 1 or 2. For example, after n("R") this returns 2, and
		/// after n("X") it returns 0.
		/// </summary>
		public int q()
		{
			if(RHz.It(capabilities, "B"))
			{
				return 0;
			}
			if(RHz.It(capabilities, "S"))
			{
				return 1;
			}
			if(RHz.It(capabilities, "R"))
			{
				return 2;
			}
			return 0;
		}
		public int h()
		{
			return bufferSize;
		}
		public int Eu()
		{
			return credit;
		}
		/// <summary>
		/// Converts the stored code to an index. For example, protocolLevel 4 gives 2. Any unlisted
		/// code, such as 3, gives 3, the same as code 5.
		/// </summary>
		public int EE()
		{
			switch(protocolLevel)
			{
			case 1:
				return 0;
			case 2:
				return 1;
			case 4:
				return 2;
			case 5:
				return 3;
			default:
				return 3;
			}
		}
		/// <summary>
		/// Looks only at the flag, so it can be true at any protocol level. Ex adds the requirement
		/// that the code be at least 5.
		/// </summary>
		public bool EV()
		{
			return IsYes(secureAuthentication);
		}
		public void K(string b)
		{
			ssidCode = b;
		}
		public void X(string b)
		{
			password = b;
		}
		public void f(string b)
		{
			restartIndicator = b;
		}
		public void v(string b)
		{
			secureAuthentication = b;
		}
		public void n(string b)
		{
			capabilities = b;
		}
		public void J(string b)
		{
			userData = b;
		}
		/// <summary>
		/// Inverse of q: 0 stores "B", 1 stores "S" and 2 stores "R". Any other value stores "B",
		/// so after L(7), q() returns 0.
		/// </summary>
		public void L(int b)
		{
			if(b == 0)
			{
				capabilities = "B";
				return;
			}
			if(b == 2)
			{
				capabilities = "R";
				return;
			}
			if(b == 1)
			{
				capabilities = "S";
				return;
			}
			capabilities = "B";
		}
		public void q(int b)
		{
			bufferSize = b;
		}
		public void w(int b)
		{
			credit = b;
		}
		/// <summary>
		/// Inverse of EE. An index outside 0 to 3, including a negative one, stores code 5, so
		/// after g(9), EE() returns 3.
		/// </summary>
		public void g(int b)
		{
			switch(b)
			{
			case 0:
				protocolLevel = 1;
				return;
			case 1:
				protocolLevel = 2;
				return;
			case 2:
				protocolLevel = 4;
				return;
			case 3:
				protocolLevel = 5;
				return;
			default:
				protocolLevel = 5;
				return;
			}
		}
		/// <summary>
		/// Writes "Y" or "N" through ToYesNo, so EV then returns the same bool that was passed in.
		/// </summary>
		public void T(bool b)
		{
			secureAuthentication = ToYesNo(b);
		}
		private bool IsYes(string value)
		{
			return RHz.It(value, "Y");
		}
		private string ToYesNo(bool value)
		{
			if(!value)
			{
				return "N";
			}
			return "Y";
		}
		/// <summary>
		/// Requires both a protocol code of 5 or more and the "Y" flag. With code 2 and "Y", EV is
		/// true but Ex is false. z uses this result for the flag byte it writes.
		/// </summary>
		public bool Ex()
		{
			return protocolLevel >= 5 && IsYes(secureAuthentication);
		}
		/// <summary>
		/// Parses a record in which d is the offset of its first character; that character is not
		/// checked. Fields sit at these offsets from d: level 1, SSID 2 (25 bytes), password 27
		/// (8), buffer size 35 (5), capability 40, compression 41, restart 42, special logic 43,
		/// credit 44 (3), secure flag 47, user data 52 (8) and terminator 60. This is the layout z
		/// produces. A non-numeric level, buffer or credit makes int.Parse throw, which leaves the
		/// instance reset but only partly filled.
		/// </summary>
		public void L(byte[] b, int d)
		{
			this.w();
			// The level is parsed first because it decides below whether offset 47 holds the
			// secure-authentication flag.
			protocolLevel = int.Parse(RHz.NL(b, d + 1, 1));
			ssidCode = RHz.NL(b, d + 2, 25).Trim();
			password = RHz.NL(b, d + 27, 8).Trim();
			bufferSize = int.Parse(RHz.NL(b, d + 35, 5));
			capabilities = RHz.NL(b, d + 40, 1).Trim();
			compressionIndicator = RHz.NL(b, d + 41, 1).Trim();
			restartIndicator = RHz.NL(b, d + 42, 1).Trim();
			specialLogic = RHz.NL(b, d + 43, 1).Trim();
			credit = int.Parse(RHz.NL(b, d + 44, 3));
			// Below code 5 the byte at d+47 is reserved, so secureAuthentication keeps the "N" set
			// by w().
			if(protocolLevel >= 5)
			{
				secureAuthentication = RHz.NL(b, d + 47, 1).Trim();
			}
			// The bytes from d+48 to d+51, or from d+47 for codes below 5, are reserved and are
			// skipped.
			userData = RHz.NL(b, d + 52, 8).Trim();
			this.terminator = RHz.D(b, d + 60, 1);
		}
		/// <summary>
		/// Writes the record: the letter "X", then each field in the order and width that L(byte[],
		/// int) reads. Text fields go through a with a width and a label, and numbers go through I.
		/// The reserved gap takes five characters either way, so user data always starts at offset
		/// 52 and the terminator at offset 60.
		/// </summary>
		public void z(izm b)
		{
			b.f("X");
			// The code is written as decimal text. The codes that g produces (1, 2, 4 and 5) are
			// one character long, which keeps the SSID at offset 2.
			b.f(protocolLevel.ToString() + "");
			b.a(ssidCode, 25, "Remote SSID code");
			b.a(password, 8, "Remote Password");
			b.I((long)bufferSize, 5, "Data Exchange Buffer Size");
			b.a(capabilities, 1, "Send/Receive Capabilities");
			// These three are written as they stand, with no width, so each must be one character
			// for the later fields to stay at their offsets.
			b.f(compressionIndicator);
			b.f(restartIndicator);
			b.f(specialLogic);
			b.I((long)credit, 3, "Credit");
			// Below code 5 the secure-authentication byte is part of the reserved block, which
			// matches how L(byte[], int) skips it.
			if(protocolLevel < 5)
			{
				b.a("", 5, "Reserved");
			}
			else
			{
				// This branch runs only when the code is at least 5, so Ex() here depends only on
				// the flag being "Y".
				b.f(Ex() ? "Y" : "N");
				b.a("", 4, "Reserved");
			}
			b.a(userData, 8, "User Data");
			b.L(this.terminator);
		}
		/// <summary>
		/// True for "B" or "S". Ec below is true for "B" or "R", so a "B" value satisfies both.
		/// </summary>
		public bool Ew()
		{
			return RHz.It(capabilities, "B") || RHz.It(capabilities, "S");
		}
		public bool Ec()
		{
			return RHz.It(capabilities, "B") || RHz.It(capabilities, "R");
		}
	}
	/// <summary>
	/// Log sink that adds the prefix "SMIME: " and passes messages to the izR or izT it was built
	/// with. Each constructor sets one of the two fields and leaves the other null.
	/// </summary>
	internal sealed class izN : ROl
    {
        private izR client;

        private izT connection;

        public izN(izR a)
        {
            this.client = a;
            this.connection = null;
        }

        public izN(izT a)
        {
            this.client = null;
            this.connection = a;
        }

        /// <summary>
        /// Checks both fields, so the same method works whichever constructor was used. The level
        /// code a is passed through unchanged.
        /// </summary>
        public void FG(int a, string b)
        {
            bool hasClient = this.client != null;
            if (hasClient)
            {
                this.client.FG(a, "SMIME: " + b);
            }
            bool hasConnection = this.connection != null;
            if (hasConnection)
            {
                this.connection.FG(a, "SMIME: " + b);
            }
        }

        public void AA(string a, string b, string c, string d)
        {
        }

        public void AN(string a, string b, string c, byte[] d)
        {
        }
    }
    /// <summary>
    /// One provider taken from a trust list: its name, trade name and electronic address, plus its
    /// services in the order K added them.
    /// </summary>
    internal sealed class izP
	{
		private string name;

		private string tradeName;

		private string electronicAddress;

		private RCi services;

		public izP()
		{
			this.D();
		}

		/// <summary>
		/// Replaces the service list with a new, empty one, so services added earlier are dropped.
		/// </summary>
		public void D()
		{
			this.name = "";
			this.tradeName = "";
			this.electronicAddress = "";
			this.services = new RCi();
		}

		public string L()
		{
			return this.name;
		}

		public void B(string a)
		{
			this.name = a;
		}

		public string B()
		{
			return this.tradeName;
		}

		public void L(string a)
		{
			this.tradeName = a;
		}

		public string n()
		{
			return this.electronicAddress;
		}

		public void Y(string a)
		{
			this.electronicAddress = a;
		}

		public int R()
		{
			return this.services.T();
		}

		/// <summary>
		/// Casts the stored item back to izW. K only ever adds izW values.
		/// </summary>
		public izw v(int a)
		{
			return (izw)this.services.s(a);
		}

		public void K(izw a)
		{
			this.services.Add(a);
		}
	}
	/// <summary>
	/// Holds raw trust-list text and the providers parsed from it. The instance flow is U to set
	/// the text, then v to parse it. The static members import a list (B), check a certificate (h),
	/// and export certificate data to a file (L).
	/// </summary>
	internal sealed class izO
	{
		private string listData;

        private RCi providers;

        public izO()
        {
            this.L();
        }

        /// <summary>
        /// Clears the text and replaces the provider list, so providers parsed earlier are dropped.
        /// </summary>
        public void L()
        {
            this.listData = "";
            this.providers = new RCi();
        }

        public string s()
        {
            return this.listData;
        }

        public void U(string a)
        {
            this.listData = a;
        }

        public int B()
        {
            return this.providers.T();
        }

        public izP T(int a)
        {
            return (izP)this.providers.s(a);
        }

        public void p(izP a)
        {
            this.providers.Add(a);
        }

        /// <summary>
        /// Walks the XML at three levels: providers, their services, and each service's digital
        /// identities. At each level Bj receives the list path and Fg's result bounds a loop whose
        /// items are addressed with a 1-based "[n]" suffix. Each certificate goes to its service
        /// and also to a. Calling v again appends to both providers and a; nothing is cleared here.
        /// </summary>
        public void v(RCi a)
        {
            iNz reader = new iNz(null, new object());
            reader.fn(true);
            reader.Si(this.listData);
            string providerPath = "/TrustServiceStatusList/TrustServiceProviderList/";
            reader.Bj(providerPath);
            int providerCount = reader.Fg();
            // Counting starts at 1. For i = 2 the name is read from
            // ".../TrustServiceProviderList/[2]/TSPInformation/TSPName/Name". A count of 0 adds no
            // providers.
            for (int i = 1; i <= providerCount; i++)
            {
                string providerItem = providerPath + "[" + i.ToString() + "]/";
                izP provider = new izP();
                provider.B(reader.BI(providerItem + "TSPInformation/TSPName/Name").aa());
                provider.L(reader.BI(providerItem + "TSPInformation/TSPTradeName/Name").aa());
                provider.Y(reader.BI(providerItem + "TSPInformation/TSPAddress/ElectronicAddress/URI").aa());
                string servicesPath = providerItem + "TSPServices/";
                // Every BI call receives a full path built from the root, so each lookup names its
                // own node no matter which path Bj was given last.
                reader.Bj(servicesPath);
                int serviceCount = reader.Fg();
                for (int j = 1; j <= serviceCount; j++)
                {
                    string serviceItem = servicesPath + "[" + j.ToString() + "]/";
                    izw service = new izw();
                    service.v(reader.BI(serviceItem + "ServiceInformation/ServiceName/Name").aa());
                    string identityPath = serviceItem + "ServiceInformation/ServiceDigitalIdentity/";
                    reader.Bj(identityPath);
                    int identityCount = reader.Fg();
                    for (int k = 1; k <= identityCount; k++)
                    {
                        string identityItem = identityPath + "[" + k.ToString() + "]/";
                        string pem = reader.BI(identityItem + "X509Certificate").aa();
                        // The element carries only the base64 body. The BEGIN and END lines around
                        // it form PEM text that iTs can load.
                        pem = "-----BEGIN CERTIFICATE-----\r\n" + pem + "\r\n-----END CERTIFICATE-----";
                        // Each certificate is loaded with store type 9, an empty password and
                        // subject "*".
                        iTs certificate = new iTs(9, pem, "", "*");
                        service.w(certificate);
                        // The same iTs object goes both to the service and to a. The flat
                        // collection a is what h and VerifyIssuer search.
                        a.Add(certificate);
                    }
                    provider.K(service);
                }
                this.p(provider);
            }
        }
        /// <summary>
        /// Returns without any check when a is null or b is empty, so no check takes place until
        /// trusted certificates are loaded. Otherwise a nonzero xF() value is rejected with code
        /// 690 as expired before the issuer is examined.
        /// </summary>
        public static void h(iTs a, RCi b)
        {
            bool noCertificate = a == null;
            if (!noCertificate)
            {
                bool noTrustedCerts = b.T() == 0;
                if (!noTrustedCerts)
                {
                    bool expired = a.xF() != 0;
                    if (expired)
                    {
                        throw new RBi(690, "The certificate is expired.");
                    }
                    izO.VerifyIssuer(a, b);
                }
            }
        }

        /// <summary>
        /// Imports a trust list into b. The value a may be a file path, a URL or the list text
        /// itself. A null or blank a does nothing; a blank encoding falls back to ISO-8859-1; d is
        /// passed to the download as the redirect setting. Any exception inside the try, including
        /// the 303 and empty-data errors raised here, is rethrown with code 691 and the inner
        /// message.
        /// </summary>
        public static void B(string a, RCi b, string c, int d)
        {
            bool noData = a == null || a.Trim().Length == 0;
            if (!noData)
            {
                bool noEncoding = c == null || c.Trim().Length == 0;
                if (noEncoding)
                {
                    c = "ISO-8859-1";
                }
                try
                {
                    // The file check comes first, so a value naming an existing file is always
                    // read from disk.
                    bool isFile = new RBz(a).w();
                    if (isFile)
                    {
                        a = izO.ReadFile(a, c);
                    }
                    else
                    {
                        // A value that is not an existing file but looks like a path is reported
                        // as missing instead of being parsed as XML. For example,
                        // "C:\certs\list.xml" gives 303, while text that starts with
                        // "<TrustServiceStatusList" contains "<" and goes on as list text.
                        bool looksLikePath = izO.IsLocalPath(a);
                        if (looksLikePath)
                        {
                            throw new RBi(303, "Could not find file '" + a + "'.");
                        }
                    }
                    // This also catches a file that was read but turned out to be empty.
                    bool isEmpty = RHz.Lx(a);
                    if (isEmpty)
                    {
                        throw new RBi(0, "The trusted certificates data is empty.");
                    }
                    string prefix = RHz.Nv(a, 0, 10).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    bool isUrl = prefix.StartsWith("http://", StringComparison.Ordinal) || prefix.StartsWith("https://", StringComparison.Ordinal);
                    if (isUrl)
                    {
                        a = izO.DownloadText(a, c, d);
                    }
                    // A new izO is used for each import, so the parsed providers are discarded and
                    // only the certificates added to b remain.
                    izO list = new izO();
                    list.U(a);
                    list.v(b);
                }
                catch (Exception ex)
                {
                    throw new RBi(ex, 691, "Failed to import trusted certificates : " + RBi.U(ex));
                }
            }
        }
        /// <summary>
        /// Loads certificate data a as an iTs with store type b and subject c, which defaults to
        /// "*". Its xb() bytes are written to a path from ize.J built from d and f; only store type
        /// 8 also passes a to ize.J. Returns that path; the caller deletes the file. IOException
        /// during the write becomes RBi, and close failures are ignored.
        /// </summary>
        public static string L(string a, int b, string c, string d, object f)
        {
            bool noSubject = c == null || c.Trim().Length == 0;
            if (noSubject)
            {
                c = "*";
            }
            iTs certificate = new iTs(b, a, "", c);
            byte[] data = certificate.xb();
            string path = "";
            bool useStoreName = b == 8;
            if (useStoreName)
            {
                path = ize.J(d, a, f);
            }
            else
            {
                path = ize.J(d, "", f);
            }
            RCD stream = null;
            try
            {
                stream = new RCB(path);
                stream.PC(data);
                stream.AV();
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex);
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.tG();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
            return path;
        }
        /// <summary>
        /// Sizes the buffer from the file's t value, fills it with one kP call and decodes it with
        /// the named encoding. An unknown encoding name makes Encoding.GetEncoding throw, and B
        /// wraps that as 691. Errors while closing the stream are ignored.
        /// </summary>
        private static string ReadFile(string path, string encoding)
        {
            RCH stream = null;
            string text;
            try
            {
                RBz file = new RBz(path);
                stream = new RCH(path);
                byte[] data = new byte[(int)file.t];
                stream.kP(data);
                text = Encoding.GetEncoding(encoding).GetString(data, 0, data.Length);
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.tG();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
            return text;
        }
        /// <summary>
        /// Uses a fresh ikk for each call. The redirect setting is passed through Ep, and the whole
        /// body from dC is decoded with the caller's encoding.
        /// </summary>
        private static string DownloadText(string url, string encoding, int followRedirects)
        {
            ikk client = new ikk(null, new object());
            client.Ep(followRedirects);
            client.kC(url);
            byte[] data = client.dC();
            return Encoding.GetEncoding(encoding).GetString(data, 0, data.Length);
        }
        private static bool IsLocalPath(string value)
        {
            bool tooLong = value.Length > 256;
            bool result;
            if (tooLong)
            {
                result = false;
            }
            else
            {
                string[] markers = new string[]
                {
                "http://",
                "https://",
                "*",
                "?",
                "\"",
                "<",
                ">",
                "|"
                };
                for (int i = 0; i < markers.Length; i++)
                {
                    string marker = markers[i];
                    bool found = value.Contains(marker);
                    if (found)
                    {
                        result = false;
                        return result;
                    }
                }
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Accepts the certificate when its own thumbprint is in the trusted list, or when a chain
        /// built from it contains a trusted issuer. Any other result throws 690. Entries that are
        /// not iTs, or that fail to convert, are skipped; a conversion failure of the target itself
        /// propagates to the caller.
        /// </summary>
        private static void VerifyIssuer(iTs certificate, RCi trustedCerts)
        {
            X509Certificate2 target = izO.ToX509Certificate(certificate);
            X509Certificate2Collection trusted = new X509Certificate2Collection();
            for (int i = 0; i < trustedCerts.T(); i++)
            {
                iTs item = trustedCerts.s(i) as iTs;
                if (item == null)
                {
                    continue;
                }
                try
                {
                    trusted.Add(izO.ToX509Certificate(item));
                }
                catch (Exception)
                {
                }
            }
            // Direct trust: the certificate itself appears in the list, so no chain is built.
            if (izO.ContainsThumbprint(trusted, target.Thumbprint))
            {
                return;
            }
            X509Chain chain = new X509Chain();
            // NoCheck means no revocation lookups during the build.
            // AllowUnknownCertificateAuthority lets Build succeed even when the root is not in the
            // system store, so acceptance rests on the thumbprint loop below.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            // Lets the builder find intermediate and root certificates taken from the trust list.
            chain.ChainPolicy.ExtraStore.AddRange(trusted);
            if (chain.Build(target))
            {
                // Element 0 is the target itself, so the search starts at its issuer. Any trusted
                // element is enough: in a chain leaf, intermediate, root with only the
                // intermediate listed, the match comes at i = 1. If Build returns false the
                // certificate is rejected even when its issuer is listed.
                for (int i = 1; i < chain.ChainElements.Count; i++)
                {
                    if (izO.ContainsThumbprint(trusted, chain.ChainElements[i].Certificate.Thumbprint))
                    {
                        return;
                    }
                }
            }
            throw new RBi(690, "The certificate is not issued by a trusted certificate authority.");
        }
        /// <summary>
        /// Compares thumbprint text without regard to case, so upper- and lowercase hex forms
        /// match.
        /// </summary>
        private static bool ContainsThumbprint(X509Certificate2Collection certificates, string thumbprint)
        {
            foreach (X509Certificate2 item in certificates)
            {
                if (string.Equals(item.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Prefers the native handle from qO; an exception there is treated as having no handle.
        /// Otherwise the raw bytes and password are loaded, and for store types 2, 6, 8, 11 and 13
        /// the bytes first pass through RHz.HB. Exceptions from the X509Certificate2 constructors
        /// reach the caller.
        /// </summary>
        private static X509Certificate2 ToX509Certificate(iTs certificate)
        {
            IntPtr handle = IntPtr.Zero;
            try
            {
                handle = certificate.qO();
            }
            catch (Exception)
            {
            }
            bool hasHandle = handle != IntPtr.Zero;
            X509Certificate2 result;
            if (hasHandle)
            {
                result = new X509Certificate2(handle);
            }
            else
            {
                byte[] data = certificate.s();
                int storeType = certificate.K();
                string password = certificate.U();
                if (storeType == 2 || storeType == 6 || storeType == 8 || storeType == 11 || storeType == 13)
                {
                    result = new X509Certificate2(RHz.HB(data), password);
                }
                else
                {
                    result = new X509Certificate2(data, password);
                }
            }
            return result;
        }
    }


    /// <summary>
    /// Server component. It keeps component-wide defaults that GA copies into each new izT, handles
    /// named settings in QZ, keeps certificate slots by type, checks certificates against
    /// trustedCerts, and passes connection events on to owner.
    /// </summary>
    internal sealed class izU : iVV
    {
        /// <summary>
        /// Stays null when the first constructor argument is not RRm, and then every event
        /// forwarder below does nothing.
        /// </summary>
        private RRm owner;

        private bool simplifyTransferEvent;

        private bool sendCDAfterEFPA;

        private int defaultReceiptHashAlgorithm;


        private string serverSfidCode = "";

        private string serverSsidCode = "";

        private string serverPassword = "";

        private string tempPath = "";

        /// <summary>
        /// The default is a URL, so Jl downloads the list unless this is changed. It is read only
        /// when Jl runs.
        /// </summary>
        private string trustedCertsData = "http://www.odette.org/TSL/TSL_OFTP2.XML";

        private bool friendlyLogFormat = true;

        private bool deleteOnError = true;

        /// <summary>
        /// Decides whether bM throws on a failed check or only logs it and continues.
        /// </summary>
        private bool failOnUntrustedCert = true;

        private bool signNerpCreator = true;

        private bool fireEndResponseOnSend = true;

        private bool disconnectAfterEndSession = true;

        private bool allowRouting = true;

        private string virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";

        private int certificateType;

        private int recipientCertificateType;

        /// <summary>
        /// Store type and subject used by g when it exports certificate data to a temporary file.
        /// </summary>
        private int exchangeCertStoreType = 8;

        private string exchangeCertSubject = "*";

        private string receivedFileNameFormat = "%VirtualFileName%";

        private int followRedirects;

        /// <summary>
        /// Stored as given and exposed through Ji and QZ. QZ applies no range check to it.
        /// </summary>
        private int secureAuthentication = 2;

        /// <summary>
        /// Filled by Jl and read by bM. While it is empty, izO.h skips every check.
        /// </summary>
        private RCi trustedCerts = new RCi();

        /// <summary>
        /// Certificate slots keyed by certificate type. M reads them and g writes them.
        /// </summary>
        private iTs certificate2;

        private iTs certificate10;

        private iTs certificate4;

        private iTs certificate3;

        private iTs certificate1;

        public izU(object aa, object ab) : base(aa, ab)
        {
            if (aa is RRm)
            {
                this.owner = (RRm)aa;
            }
            this.tC();
        }

        /// <summary>
        /// Passes 60 to PA and 3305 to dW on the base. The constructor calls this so those values
        /// hold from the start.
        /// </summary>
        public override void tC()
        {
            this.PA(60);
            this.dW(3305);
        }

        public iTs B()
        {
            return this.M(this.certificateType);
        }

        /// <summary>
        /// Types 0 and 1 both read certificate1, and any type not listed returns null.
        /// </summary>
        public iTs M(int aa)
        {
            switch (aa)
            {
                case 0:
                    return this.certificate1;
                case 1:
                    return this.certificate1;
                case 2:
                    return this.certificate2;
                case 3:
                    return this.certificate3;
                case 4:
                    return this.certificate4;
                case 10:
                    return this.certificate10;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Runs the trust check before storing, so when failOnUntrustedCert is true an untrusted
        /// certificate throws and no slot changes. Type 0 puts the same certificate in slots 1 to 4
        /// and clears slot 10. An unlisted type still runs the check but stores nothing.
        /// </summary>
        public void g(iTs aa)
        {
            this.bM(aa);
            switch (this.certificateType)
            {
                case 0:
                    this.certificate1 = (this.certificate2 = (this.certificate3 = (this.certificate4 = aa)));
                    this.certificate10 = null;
                    return;
                case 1:
                    this.certificate1 = aa;
                    return;
                case 2:
                    this.certificate2 = aa;
                    return;
                case 3:
                    this.certificate3 = aa;
                    return;
                case 4:
                    this.certificate4 = aa;
                    return;
                case 10:
                    this.certificate10 = aa;
                    return;
                default:
                    return;
            }
        }

        public string J()
        {
            return this.serverSfidCode;
        }

        public void L(string aa)
        {
            this.serverSfidCode = aa;
        }

        public string h()
        {
            return this.serverSsidCode;
        }

        public void f(string aa)
        {
            this.serverSsidCode = aa;
        }

        public string T()
        {
            return this.serverPassword;
        }

        public void T(string aa)
        {
            this.serverPassword = aa;
        }

        /// <summary>
        /// Is false exactly when sx returns 3, the value that p(false) passes to Jm; p(true) passes
        /// 1.
        /// </summary>
        public bool X()
        {
            return this.sx() != 3;
        }

        public RCi K()
        {
            return this.trustedCerts;
        }

        public void p(bool aa)
        {
            this.Jm(aa ? 1 : 3);
        }

        public int q()
        {
            return this.certificateType;
        }

        public string s()
        {
            return this.virtualFileDateFormat;
        }

        public string v()
        {
            return this.receivedFileNameFormat;
        }

        public void n(int aa)
        {
            this.certificateType = aa;
        }

        public int f()
        {
            return this.recipientCertificateType;
        }

        public void w(int aa)
        {
            this.recipientCertificateType = aa;
        }

        public bool p()
        {
            return this.signNerpCreator;
        }

        public bool o()
        {
            return this.fireEndResponseOnSend;
        }

        public bool R()
        {
            return this.disconnectAfterEndSession;
        }

        public bool a()
        {
            return this.allowRouting;
        }

        public bool JB()
        {
            return this.simplifyTransferEvent;
        }

        public bool JJ()
        {
            return this.sendCDAfterEFPA;
        }

        /// <summary>
        /// Updates the setting for connections that already exist. GA gives it to connections
        /// created later.
        /// </summary>
        public void c(bool aa)
        {
            this.signNerpCreator = aa;
            IEnumerator keys = RBR.K((IDictionary)base.L);
            while (keys.MoveNext())
            {
                izT connection = (izT)this.o(keys.Current);
                connection.an(aa);
            }
        }

        public bool Jh()
        {
            return this.friendlyLogFormat;
        }

        public bool JT()
        {
            return this.deleteOnError;
        }

        public void I(string aa, string ab, string ac, string ad)
        {
            ((izT)this.o(aa)).T(ab, ac, ad);
        }

        /// <summary>
        /// Does nothing when no connection matches aa.
        /// </summary>
        public void h(string aa)
        {
            izT connection = (izT)this.o(aa);
            if (connection != null)
            {
                connection.AI();
            }
        }

        public void g(string aa, string ab, string ac, int ad)
        {
            bool exported = false;
            try
            {
                // From this point ac holds the temporary file path rather than the certificate
                // data.
                ac = izO.L(ac, this.exchangeCertStoreType, this.exchangeCertSubject, this.tempPath, ((RHH)this).r);
                exported = true;
                this.I(aa, ab, ac, ize.o(ad));
            }
            finally
            {
                // The flag keeps the delete from running when L threw, because ac would then still
                // hold certificate data rather than a path.
                if (exported)
                {
                    new RBz(ac).q();
                }
            }
        }

        public void v(string aa)
        {
            ((izT)this.o(aa)).Gb();
        }

        public void X(string aa, string ab, string ac, string ad, string ae, string af, int ag, string ah, string ai, string ak)
        {
            ((izT)this.o(aa)).L(ab, ac, ad, ae, af, ag, ah, ai, ak);
        }

        /// <summary>
        /// Appends certificates from trustedCertsData to trustedCerts, using encoding Ad() and the
        /// FollowRedirects setting. Earlier entries stay in the list.
        /// </summary>
        public void Jl()
        {
            izO.B(this.trustedCertsData, this.trustedCerts, this.Ad(), this.followRedirects);
        }

        /// <summary>
        /// Any failure from izO.h, whether an expired certificate, an untrusted issuer or a
        /// conversion error, is reported with code 690. When failOnUntrustedCert is false it is
        /// only logged through FG, and the caller goes on as if the check had passed.
        /// </summary>
        public void bM(iTs aa)
        {
            try
            {
                izO.h(aa, this.trustedCerts);
            }
            catch (Exception ex)
            {
                string message = RBi.U(ex);
                if (this.failOnUntrustedCert)
                {
                    throw new RBi(690, message);
                }
                this.FG(690, message);
            }
        }

        /// <summary>
        /// Turning listening on with an empty ServerSSID throws 672 before the base starts. Turning
        /// it off is never blocked.
        /// </summary>
        public override void kj(bool aa)
        {
            if (aa && h().Trim().Length == 0)
            {
                throw new RBi(672, "ServerSSID must be set before Listening is set to true.");
            }
            base.kj(aa);
        }

        /// <summary>
        /// Handles named settings. aa.w(name) picks the setting, aa.R() names a connection (empty
        /// means the component), and aa.T() true means read and return the value. Otherwise the
        /// value is written from e()/w() as text, U() as bool or D() as int, and "" is returned at
        /// the end. Names not matched here go to base.QZ. Where a null check guards the connection
        /// lookup, an unknown connection makes a write do nothing.
        /// </summary>
        protected internal override string QZ(RHB aa)
        {
            checked
            {
                // With no connection named, the component value changes and is pushed to open
                // connections. With one named, only that connection changes.
                if (aa.w("TempPath"))
                {
                    if (RHz.Lx(aa.R()))
                    {
                        if (aa.T())
                        {
                            return this.tempPath;
                        }
                        this.tempPath = aa.e();
                        this.ApplyTempPath();
                    }
                    else
                    {
                        izT connection = (izT)this.o(aa.R());
                        if (aa.T())
                        {
                            return connection.Ah();
                        }
                        connection.aC(aa.e());
                    }
                }
                else if (aa.w("TrustedCertsData"))
                {
                    if (aa.T())
                    {
                        return this.trustedCertsData;
                    }
                    // Only stored here; nothing loads until Jl runs.
                    this.trustedCertsData = aa.e();
                }
                else if (aa.w("FriendlyLogFormat"))
                {
                    if (aa.T())
                    {
                        if (!this.friendlyLogFormat)
                        {
                            return "False";
                        }
                        return "True";
                    }
                    else
                    {
                        this.friendlyLogFormat = aa.U();
                    }
                }
                else if (aa.w("DeleteOnError"))
                {
                    if (aa.T())
                    {
                        if (!this.deleteOnError)
                        {
                            return "False";
                        }
                        return "True";
                    }
                    else
                    {
                        this.deleteOnError = aa.U();
                    }
                }
                else if (aa.w("FollowRedirects"))
                {
                    if (aa.T())
                    {
                        return this.followRedirects.ToString() + "";
                    }
                    // Takes effect on the next download made by Jl.
                    this.followRedirects = aa.D();
                }
                else
                {
                    izT connection;
                    int number;
                    if (aa.w("CertificateType"))
                    {
                        // A connection name sets that connection's type. With no name, the
                        // component type changes, which controls which slot g fills and what B
                        // returns.
                        if (aa.R().Length > 0)
                        {
                            connection = (izT)this.o(aa.R());
                            if (connection != null)
                            {
                                if (aa.T())
                                {
                                    return connection.o().ToString() + "";
                                }
                                connection.g(aa.D());
                            }
                        }
                        else
                        {
                            if (aa.T())
                            {
                                number = this.q();
                                return number.ToString() + "";
                            }
                            this.n(aa.D());
                        }
                    }
                    else if (aa.w("CertificateStore") && !aa.T())
                    {
                        connection = (izT)this.o(aa.R());
                        if (connection != null)
                        {
                            connection.X(aa.w());
                        }
                    }
                    else
                    {
                        if (aa.w("CertificateStoreType") && !aa.T())
                        {
                            connection = (izT)this.o(aa.R());
                            if (connection != null)
                            {
                                connection.D(aa.D());
                            }
                        }
                        else if (aa.w("CertificatePassword") && !aa.T())
                        {
                            connection = (izT)this.o(aa.R());
                            if (connection != null)
                            {
                                connection.T(aa.w());
                            }
                        }
                        else if (aa.w("CertificateSubject") && !aa.T())
                        {
                            connection = (izT)this.o(aa.R());
                            if (connection != null)
                            {
                                connection.J(aa.w());
                            }
                        }
                        else if (aa.w("RecipientCertificateType"))
                        {
                            if (aa.T())
                            {
                                number = this.f();
                                return number.ToString() + "";
                            }
                            // Only stored; f() returns it.
                            this.w(aa.D());
                        }
                        else if (aa.w("FailOnUntrustedCert"))
                        {
                            if (aa.T())
                            {
                                if (!this.failOnUntrustedCert)
                                {
                                    return "False";
                                }
                                return "True";
                            }
                            else
                            {
                                this.failOnUntrustedCert = aa.U();
                            }
                        }
                        else if (aa.w("AllowRouting"))
                        {
                            if (aa.T())
                            {
                                if (!this.allowRouting)
                                {
                                    return "False";
                                }
                                return "True";
                            }
                            else
                            {
                                this.allowRouting = aa.U();
                            }
                        }
                        else if (aa.w("SimplifyTransferEvent"))
                        {
                            if (aa.T())
                            {
                                if (!this.simplifyTransferEvent)
                                {
                                    return "False";
                                }
                                return "True";
                            }
                            else
                            {
                                this.simplifyTransferEvent = aa.U();
                            }
                        }
                        else if (aa.w("VirtualFileDateFormat"))
                        {
                            if (aa.T())
                            {
                                return this.virtualFileDateFormat;
                            }
                            this.virtualFileDateFormat = aa.w();
                        }
                        else
                        {
                            // Read-only; returns "" when no connection matches.
                            if (aa.w("ReceivedFileDescription") && aa.T())
                            {
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    return target.f().w();
                                }
                                return "";
                            }
                            else if (aa.w("ReceivedFileEncryptionAlg") && aa.T())
                            {
                                izT target = (izT)this.o(aa.R());
                                string result;
                                if (target != null)
                                {
                                    number = target.f().JG();
                                    result = number.ToString();
                                    if (result == null)
                                    {
                                        return "";
                                    }
                                }
                                else
                                {
                                    result = "0";
                                }
                                return result;
                            }
                            else if (aa.w("SignNERPCreator"))
                            {
                                if (aa.T())
                                {
                                    if (!this.p())
                                    {
                                        return "False";
                                    }
                                    return "True";
                                }
                                else
                                {
                                    // Goes through c so that open connections receive the new
                                    // value too.
                                    this.c(aa.U());
                                }
                            }
                            else if (aa.w("FireEndResponseOnSend"))
                            {
                                if (aa.T())
                                {
                                    if (!this.fireEndResponseOnSend)
                                    {
                                        return "False";
                                    }
                                    return "True";
                                }
                                else
                                {
                                    this.fireEndResponseOnSend = aa.U();
                                }
                            }
                            else if (aa.w("DisconnectAfterEndSession"))
                            {
                                if (aa.T())
                                {
                                    if (!this.disconnectAfterEndSession)
                                    {
                                        return "False";
                                    }
                                    return "True";
                                }
                                else
                                {
                                    this.disconnectAfterEndSession = aa.U();
                                }
                            }
                            else if (aa.w("ExchangeBufferSize"))
                            {
                                // Reads and writes the buffer size held in the connection's X()
                                // parameters.
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    if (aa.T())
                                    {
                                        number = target.X().h();
                                        return number.ToString() + "";
                                    }
                                    target.X().q(aa.D());
                                }
                            }
                            else if (aa.w("CreditCount"))
                            {
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    if (aa.T())
                                    {
                                        number = target.Av();
                                        return number.ToString() + "";
                                    }
                                    target.am(aa.D());
                                }
                            }
                            else if (aa.w("ConnectionType"))
                            {
                                // Works on the connection's X() parameters as an index through q()
                                // and L(int). ReceivedConnectionType does the same on c().
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    if (aa.T())
                                    {
                                        number = target.X().q();
                                        return number.ToString() + "";
                                    }
                                    target.X().L(aa.D());
                                }
                            }
                            else if (aa.w("ReceivedConnectionType"))
                            {
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    if (aa.T())
                                    {
                                        number = target.c().q();
                                        return number.ToString() + "";
                                    }
                                    target.c().L(aa.D());
                                }
                            }
                            else if (aa.w("FileDescription"))
                            {
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    if (aa.T())
                                    {
                                        return target.w();
                                    }
                                    target.QD(aa.w());
                                }
                            }
                            else if (aa.w("ServerSFIDCode"))
                            {
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    if (aa.T())
                                    {
                                        return target.AL();
                                    }
                                    target.ab(aa.w());
                                }
                            }
                            else if (aa.w("ServerSSIDCode"))
                            {
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    if (aa.T())
                                    {
                                        return target.AJ();
                                    }
                                    target.aI(aa.w());
                                }
                            }
                            else if (aa.w("ServerPassword"))
                            {
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    if (aa.T())
                                    {
                                        return target.AD();
                                    }
                                    target.al(aa.w());
                                }
                            }
                            else if (aa.w("SendingFileDateTime"))
                            {
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    if (aa.T())
                                    {
                                        return target.M("SendingFileDateTime");
                                    }
                                    // The value is sent to the connection's M in "name=value"
                                    // form; a read passes the bare name.
                                    target.M("SendingFileDateTime=" + aa.w());
                                }
                            }
                            else if (aa.w("ReceivedFileDateTime") && aa.T())
                            {
                                izT target = (izT)this.o(aa.R());
                                if (target != null)
                                {
                                    return target.M("ReceivedFileDateTime");
                                }
                            }
                            else
                            {
                                // Write-only action: the value is loaded as store-type-8
                                // certificate data and checked with bM. It returns the error
                                // message, or "" when the check passes or when failOnUntrustedCert
                                // is false and the failure was only logged.
                                if (aa.w("CheckCertTrusted") && !aa.T())
                                {
                                    try
                                    {
                                        iTs certificate = new iTs(8, aa.w(), "", "*");
                                        bM(certificate);
                                    }
                                    catch (Exception ex)
                                    {
                                        return RBi.U(ex);
                                    }
                                    return "";
                                }
                                if (aa.w("CDAfterSendEndResponse"))
                                {
                                    izT target = (izT)this.o(aa.R());
                                    if (target != null)
                                    {
                                        if (aa.T())
                                        {
                                            return target.AX().ToString() + "";
                                        }
                                        target.aE(aa.U());
                                    }
                                }
                                else if (aa.w("ChangeDirection") && aa.T())
                                {
                                    // A read of this name triggers h for the named connection and
                                    // returns "".
                                    this.h(aa.R());
                                }
                                else if (aa.w("AllowRetry"))
                                {
                                    izT target = (izT)this.o(aa.R());
                                    if (target != null)
                                    {
                                        if (aa.T())
                                        {
                                            return target.Ac().ToString() + "";
                                        }
                                        target.aQ(aa.U());
                                    }
                                }
                                else if (aa.w("Retry"))
                                {
                                    izT target = (izT)this.o(aa.R());
                                    if (target != null)
                                    {
                                        if (aa.T())
                                        {
                                            return target.Ao().ToString() + "";
                                        }
                                        target.aa(aa.U());
                                    }
                                }
                                else if (aa.w("ExchangeCertStoreType"))
                                {
                                    if (aa.T())
                                    {
                                        number = this.exchangeCertStoreType;
                                        return number.ToString() + "";
                                    }
                                    this.exchangeCertStoreType = aa.D();
                                }
                                else if (aa.w("ExchangeCertSubject"))
                                {
                                    if (aa.T())
                                    {
                                        return this.exchangeCertSubject;
                                    }
                                    // Used with ExchangeCertStoreType when g exports certificate
                                    // data.
                                    this.exchangeCertSubject = aa.w();
                                }
                                else if (aa.w("ReceivedFileNameFormat"))
                                {
                                    if (RHz.Lx(aa.R()))
                                    {
                                        if (aa.T())
                                        {
                                            return this.receivedFileNameFormat;
                                        }
                                        this.receivedFileNameFormat = aa.w();
                                    }
                                    else
                                    {
                                        izT target = (izT)this.o(aa.R());
                                        if (target != null)
                                        {
                                            if (aa.T())
                                            {
                                                return target.Go() + "";
                                            }
                                            target.aV(aa.w());
                                        }
                                    }
                                }
                                else
                                {
                                    if (aa.w("ReceivedFileName") && aa.T())
                                    {
                                        izT target = (izT)this.o(aa.R());
                                        if (target != null)
                                        {
                                            return target.Gc();
                                        }
                                        return "";
                                    }
                                    if (aa.w("SendCDAfterEFPA"))
                                    {
                                        if (aa.T())
                                        {
                                            // bool.ToString gives "True" or "False".
                                            return this.sendCDAfterEFPA.ToString() + "";
                                        }
                                        this.sendCDAfterEFPA = aa.U();
                                    }
                                    else if (aa.w("OutgoingERPReasonCode"))
                                    {
                                        izT target = (izT)this.o(aa.R());
                                        if (aa.T())
                                        {
                                            string result;
                                            if (target != null)
                                            {
                                                number = target.GI();
                                                result = number.ToString();
                                                if (result == null)
                                                {
                                                    return "";
                                                }
                                            }
                                            else
                                            {
                                                result = "";
                                            }
                                            return result;
                                        }
                                        if (target != null)
                                        {
                                            target.aR(aa.D());
                                        }
                                    }
                                    else if (aa.w("OutgoingERPReasonText"))
                                    {
                                        izT target = (izT)this.o(aa.R());
                                        if (aa.T())
                                        {
                                            if (target != null)
                                            {
                                                return target.GU();
                                            }
                                            return "";
                                        }
                                        if (target != null)
                                        {
                                            target.ay(aa.w());
                                        }
                                    }
                                    else if (aa.w("SecureAuthentication"))
                                    {
                                        if (aa.T())
                                        {
                                            return this.secureAuthentication.ToString() + "";
                                        }
                                        // Stored without validation and returned by Ji.
                                        this.secureAuthentication = aa.D();
                                    }
                                    else if (aa.w("DefaultReceiptHashAlgorithm"))
                                    {
                                        if (aa.T())
                                        {
                                            return this.defaultReceiptHashAlgorithm.ToString() + "";
                                        }
                                        // Values outside 0 to 2 throw 682. The accepted value
                                        // reaches only connections created afterwards, through Qa
                                        // in GA.
                                        int algorithm = aa.D();
                                        if (algorithm < 0 || algorithm > 2)
                                        {
                                            throw new RBi(682, "Invalid receipt hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
                                        }
                                        this.defaultReceiptHashAlgorithm = algorithm;
                                    }
                                    else if (aa.w("FileHashAlgorithm"))
                                    {
                                        izT target = (izT)this.o(aa.R());
                                        if (aa.T())
                                        {
                                            string result;
                                            if (target != null)
                                            {
                                                number = target.J();
                                                result = number.ToString();
                                                if (result == null)
                                                {
                                                    return "";
                                                }
                                            }
                                            else
                                            {
                                                result = "";
                                            }
                                            return result;
                                        }
                                        // Checked before the connection matters, so a bad value
                                        // throws 682 even when no connection matches.
                                        int algorithm = aa.D();
                                        if (algorithm < 0 || algorithm > 2)
                                        {
                                            throw new RBi(682, "Invalid file hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
                                        }
                                        if (target != null)
                                        {
                                            target.QI(algorithm);
                                        }
                                    }
                                    else
                                    {
                                        return base.QZ(aa);
                                    }
                                }
                            }
                        }
                    }
                }
                // Every write handled here, and every read of a connection that is not found, ends
                // with "".
                return "";
            }
        }

        public int Ji()
        {
            return this.secureAuthentication;
        }

        /// <summary>
        /// Creates the connection for an accepted socket, sharing the lock object r, and copies the
        /// component defaults into it. Later component changes reach it only through ApplyTempPath
        /// and c.
        /// </summary>
        protected internal override iVw GA(Socket aa, string ab)
        {
            izT connection = new izT(this, aa, ((RHH)this).r, ab);
            connection.ab(this.serverSfidCode);
            connection.aI(this.serverSsidCode);
            connection.al(this.serverPassword);
            connection.aC(this.tempPath);
            connection.an(this.signNerpCreator);
            connection.aV(this.receivedFileNameFormat);
            connection.Qa(this.defaultReceiptHashAlgorithm);
            return connection;
        }

        /// <summary>
        /// Holds the lock r, the same object each connection receives in GA, while it sets the temp
        /// path on every connection in ml(). An exception ends the loop and is dropped, so later
        /// connections keep their old path.
        /// </summary>
        private void ApplyTempPath()
        {
            lock (((RHH)this).r)
            {
                IEnumerator keys = RBR.K((IDictionary)this.ml());
                try
                {
                    while (keys.MoveNext())
                    {
                        string key = (string)keys.Current;
                        ((izT)RBR.K((IDictionary)this.ml(), key)).aC(this.tempPath);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Passes the event to owner when it is set; with no owner the event is dropped. The
        /// forwarders below follow the same pattern.
        /// </summary>
        public void v(string aa, string ab, string ac, int ad, int[] ae, bool[] af, int[] ag, string[] ah)
        {
            if (this.owner != null)
            {
                this.owner.d(aa, ab, ac, ad, ae, af, ag, ah);
            }
        }

        public void K(string aa, string ab, string ac, string ad, string ae, bool[] af, string[] ag, bool[] ah, int[] ai, string[] ak)
        {
            if (this.owner != null)
            {
                this.owner.Q(aa, ab, ac, ad, ae, af, ag, ah, ai, ak);
            }
        }

        protected internal override void Ey(string aa, int ab, bool[] ac)
        {
            if (this.owner != null)
            {
                this.owner.AF(aa, ab, ac);
            }
        }

        protected internal override void Er(string aa, int ab, string ac)
        {
            if (this.owner != null)
            {
                this.owner.AC(aa, ab, ac);
            }
        }

        protected internal override void EO(string aa, int ab, string ac)
        {
            if (this.owner != null)
            {
                this.owner.At(aa, ab, ac);
            }
        }

        protected internal override void EE(string aa, int ab, string ac)
        {
            if (this.owner != null)
            {
                this.owner.AW(aa, ab, ac);
            }
        }

        public void X(string aa, int ab, string ac, string ad, string ae, string af, string ag, int ah, string ai, long ak, string al, bool[] am)
        {
            if (this.owner != null)
            {
                this.owner.A(aa, ab, ac, ad, ae, af, ag, ah, ai, ak, al, am);
            }
        }

        public void o(string aa, int ab, byte[] ac, int ad, string ae)
        {
            if (this.owner != null)
            {
                this.owner.FE(aa, ab, ac, ad, ae);
            }
        }

        public override void Pi(string aa)
        {
            if (this.owner != null)
            {
                this.owner.WV(aa);
            }
        }

        public void v(string aa, int ab, string[] ac, string ad, string ae, string af, string ag)
        {
            if (this.owner != null)
            {
                this.owner.i(aa, ab, ac, ad, ae, af, ag);
            }
        }

        public void I(string aa, int ab, string ac, string ad, string ae, string af, string ag, long ah, byte[] ai)
        {
            if (this.owner != null)
            {
                this.owner.y(aa, ab, ac, ad, ae, af, ag, ah, ai);
            }
        }

        public void c(string aa, string ab, int ac)
        {
            if (this.owner != null)
            {
                this.owner.Al(aa, ab, ac);
            }
        }

        /// <summary>
        /// Forwards only while lan is null, and then only when an owner is set.
        /// </summary>
        public void U(string aa, string ab, string ac, string ad, string ae, string af, int ag, string ah, string[] ai, string ak, int al)
        {
            if (this.lan == null)
            {
                if (this.owner != null)
                {
                    this.owner.t(aa, ab, ac, ad, ae, af, ag, ah, ai, ak, al);
                }
            }
        }
    }
}
