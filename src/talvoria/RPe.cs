using System;
using System.Text;

namespace talvoria
{


	/// 
	/// <summary> *
	/// Builds the processing chain for a message: optional compression, signing and enveloping.
	/// If input decoding is enabled, base64 or quoted-printable input is decoded first.
	/// </summary>
	internal sealed class RPe : iGH
	{
		/// <summary>
		/// Trace ids handed to RPU for each layer; o uses the literals ".input" and ".compress",
		/// which match E and jli.
		/// </summary>
		public const string E = ".input";

		public const string Q = ".encrypt";

		public const string jli = ".compress";

		public const string H = ".sign";

		public const int jlj = 0;

		public const int m = 1;

		public const int jlk = 2;

		private bool signingFlag;

		/// <summary>
		/// Chooses between multipart/signed with a separate signature part (true) and a single
		/// signed-data body (false) in o.
		/// </summary>
		private bool detached = true;

		private bool compressRequested;

		private bool encryptRequested;

		private bool encryptionFlag;

		private bool includeCertificates = true;

		private bool includeSignedAttributes = true;

		private bool includeChain;

		private bool signRequested;

		/// <summary>
		/// When true, compression wraps the content before it is signed; when false, the signed
		/// output is compressed afterwards.
		/// </summary>
		private bool compressBeforeSign;

		/// <summary>
		/// When set, o picks a base64 or quoted-printable decoder by searching the input headers.
		/// </summary>
		private bool decodeInput;

		private bool signerFlag = true;

		private string encryptionHashAlgorithm = "sha256";

		private string encryptionParameter = "";

		private string encryptionExtraParameter = "";

		private bool signingExtraFlag;

		private string contentTypeOid = "1.2.840.113549.1.7.1";

		private string signingExtraText = "";

		private string outputHeaders = "";

		private string encryptionAlgorithm = "";

		/// <summary>
		/// Derived by p from the algorithm name and appended by w; 0 means no length was
		/// recognised.
		/// </summary>
		private int keyLength;

		private int signingMode;

		private int encryptionMode;

		private int signingFormat;

		private string signingHashAlgorithm = "";

		private RCi recipientCertificates = new RCi();

		/// <summary>
		/// Slot 0 is read by B and set by Y(iTs); slot 1 is read by Y() and set by c.
		/// </summary>
		private RCi signerCertificates = new RCi();

		/// <summary>
		/// Rebuilt on each o call, and rebuilt again after compress-before-sign, so it always wraps
		/// the content the signer reads.
		/// </summary>
		private RPN mimeInput;

		private ROO tracer;

		internal RPe(object owner) : base(owner)
		{
		}

		/// <summary>
		/// recipientCertificates gets a new list, while signerCertificates is cleared in place, so
		/// a list handed in earlier through o(RCi) is emptied too.
		/// </summary>
		public void h()
		{
			this.signingFlag = false;
			this.compressRequested = false;
			this.detached = true;
			this.encryptRequested = false;
			this.encryptionFlag = false;
			this.includeCertificates = true;
			this.includeSignedAttributes = true;
			this.includeChain = false;
			this.signRequested = false;
			this.compressBeforeSign = false;
			this.signerFlag = true;
			this.encryptionHashAlgorithm = "sha256";
			this.encryptionParameter = "";
			this.encryptionExtraParameter = "";
			this.signingExtraFlag = false;
			this.outputHeaders = "";
			this.encryptionAlgorithm = "";
			this.keyLength = 0;
			this.signingHashAlgorithm = "";
			this.recipientCertificates = new RCi();
			this.signerCertificates.Clear();
			this.mimeInput = null;
			this.tracer = null;
		}

		/// <summary>
		/// Delegates to mimeInput, which stays null until o has run, so calling this first throws
		/// NullReferenceException.
		/// </summary>
		public byte[] J()
		{
			return this.mimeInput.I();
		}

		public byte[] o()
		{
			return this.mimeInput.a();
		}

		public RCi p()
		{
			return this.recipientCertificates;
		}

		public void T(RCi certificates)
		{
			this.recipientCertificates = certificates;
		}

		/// <summary>
		/// Returns null when the list is empty, otherwise the entry at index 0.
		/// </summary>
		public iTs B()
		{
			if (this.signerCertificates.T() <= 0)
			{
				return null;
			}
			return (iTs)this.signerCertificates.s(0);
		}

		/// <summary>
		/// Needs at least two entries; with one entry it returns null.
		/// </summary>
		public iTs Y()
		{
			if (this.signerCertificates.T() <= 1)
			{
				return null;
			}
			return (iTs)this.signerCertificates.s(1);
		}

		/// <summary>
		/// Null is ignored. The list is padded with nulls until index 1 exists, so an empty list
		/// becomes [null, certificate].
		/// </summary>
		public void c(iTs certificate)
		{
			if (certificate != null)
			{
				while (this.signerCertificates.T() < 2)
				{
					this.signerCertificates.Add(null);
				}
				this.signerCertificates.Y(certificate, 1);
			}
		}

		/// <summary>
		/// Null is ignored; an empty list gets the certificate appended, otherwise it goes through
		/// Y at index 0.
		/// </summary>
		public void Y(iTs certificate)
		{
			if (certificate != null)
			{
				if (this.signerCertificates.T() == 0)
				{
					this.signerCertificates.Add(certificate);
					return;
				}
				this.signerCertificates.Y(certificate, 0);
			}
		}

		public void o(RCi certificates)
		{
			this.signerCertificates = certificates;
		}

		public RCi T()
		{
			return this.signerCertificates;
		}

		public int c()
		{
			return this.signingMode;
		}

		public void L(int value)
		{
			this.signingMode = value;
		}

		public int n()
		{
			return this.encryptionMode;
		}

		public void X(int value)
		{
			this.encryptionMode = value;
		}

		public void v(string value)
		{
			this.contentTypeOid = value;
		}

		public string M()
		{
			return this.contentTypeOid;
		}

		public int U()
		{
			return this.signingFormat;
		}

		public void a(int value)
		{
			this.signingFormat = value;
		}

		/// <summary>
		/// The stored value is converted back by ROT.X. For AES or RC2 families the key length is
		/// appended, e.g. "AES" with keyLength 192 gives "AESCBC192".
		/// </summary>
		public string w()
		{
			string name = ROT.X(this.encryptionAlgorithm);
			if (!RHz.Lx(name))
			{
				if (RHz.It(name, "AES") || RHz.It(name, "RC2"))
				{
					name = name + "CBC" + this.keyLength;
				}
			}
			return name;
		}

		/// <summary>
		/// algorithm must be non-null, since ToUpper is called on it. The key length is read from
		/// the normalised name or OID, then the name is converted by ROT.c. For example, if RHz.L
		/// yields "AESCBC256", keyLength becomes 256.
		/// </summary>
		public void p(string algorithm)
		{
			algorithm = algorithm.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			this.encryptionAlgorithm = RHz.L(algorithm);
			if (this.encryptionAlgorithm.Equals("RC2CBC40"))
			{
				this.keyLength = 40;
			}
			else if (this.encryptionAlgorithm.Equals("RC2CBC64"))
			{
				this.keyLength = 64;
			}
			else if (this.encryptionAlgorithm.Equals("RC2CBC128"))
			{
				this.keyLength = 128;
			}
			else if (this.encryptionAlgorithm.Equals("AESCBC128") || this.encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.2"))
			{
				this.keyLength = 128;
			}
			else if (this.encryptionAlgorithm.Equals("AESCBC192") || this.encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.22"))
			{
				this.keyLength = 192;
			}
			else if (this.encryptionAlgorithm.Equals("AESCBC256") || this.encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.42"))
			{
				this.keyLength = 256;
			}
			else
			{
				this.keyLength = 0;
			}
			this.encryptionAlgorithm = ROT.c(this.encryptionAlgorithm);
			// Either of these two converted identifiers with no recognised length falls back to
			// 128.
			if (this.encryptionAlgorithm.Equals("1.2.840.113549.3.2") || this.encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.2"))
			{
				if (this.keyLength == 0)
				{
					this.keyLength = 128;
				}
			}
		}

		public bool q()
		{
			return this.encryptionFlag;
		}

		public void TE(bool value)
		{
			this.encryptionFlag = value;
		}

		public void TT(bool value)
		{
			this.decodeInput = value;
		}

		public void Tc(string value)
		{
			this.encryptionHashAlgorithm = value;
		}

		public string z()
		{
			return this.encryptionHashAlgorithm;
		}

		public string hk()
		{
			return this.encryptionParameter;
		}

		public void Tb(string value)
		{
			this.encryptionParameter = value;
		}

		public void TN(string value)
		{
			this.encryptionExtraParameter = value;
		}

		public string hh()
		{
			return this.encryptionExtraParameter;
		}

		public bool hJ()
		{
			return this.signingFlag;
		}

		public void Tj(bool value)
		{
			this.signingFlag = value;
		}

		public void TY(bool value)
		{
			this.detached = value;
		}

		public void TS(bool value)
		{
			this.includeCertificates = value;
		}

		public void TW(bool value)
		{
			this.includeSignedAttributes = value;
		}

		public void Tm(bool value)
		{
			this.includeChain = value;
		}

		public string hV()
		{
			return this.signingHashAlgorithm;
		}

		public void TG(string value)
		{
			this.signingHashAlgorithm = value;
		}

		public void I(string first, string second, string third, string fourth)
		{
			this.mimeInput.o(first, second, third, fourth);
		}

		public string hx()
		{
			return this.outputHeaders;
		}

		public bool ho()
		{
			return this.compressBeforeSign;
		}

		public void Ti(bool value)
		{
			this.compressBeforeSign = value;
		}

		public void To(ROO value)
		{
			this.tracer = value;
		}

		/// <summary>
		/// Gates every RPU wrapper in o, so tracing costs nothing when the tracer is absent or
		/// inactive.
		/// </summary>
		public bool hp()
		{
			return this.tracer != null && this.tracer.Ot();
		}

		public bool hr()
		{
			return this.signerFlag;
		}

		public void Tu(bool value)
		{
			this.signerFlag = value;
		}

		public void TH(bool value)
		{
			this.signingExtraFlag = value;
		}

		public bool hB()
		{
			return this.signingExtraFlag;
		}

		public void TL(string value)
		{
			this.signingExtraText = value;
		}

		public RCD o(RCD input, bool encrypt, bool compress, bool sign, string headers, bool base64, int hashId)
		{
			if (!RHz.Lx(headers))
			{
				RPe.Log(this.tracer, 2, "Input headers: " + headers);
			}
			bool encodeBase64 = base64;
			this.encryptRequested = encrypt;
			this.compressRequested = compress;
			this.signRequested = sign;
			// hashId 0 means "use signingHashAlgorithm". Its default is "", which HashAlgorithmId
			// rejects with RBi, so signing this way needs TG called first.
			if (sign && hashId == 0)
			{
				hashId = RPe.HashAlgorithmId(this.signingHashAlgorithm);
			}
			// Wrapped before any decoder, so the trace records the raw input under its own
			// headers.
			if (this.hp())
			{
				input = new RPU(input, this.tracer, ".input", headers);
			}
			// headers must be non-null here. The match ignores case but needs exactly one space
			// after the colon.
			if (this.decodeInput)
			{
				if (headers.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("content-transfer-encoding: base64"))
				{
					input = new RPG(input);
				}
				else if (headers.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("content-transfer-encoding: quoted-printable"))
				{
					input = new ROs(input);
				}
			}
			this.mimeInput = new RPN(input, headers, hashId);
			RCD output = this.mimeInput;
			this.outputHeaders = "";
			// RPm receives outputHeaders while it is still "".
			if (compress && this.compressBeforeSign)
			{
				RPe.Log(this.tracer, 2, "Compression enabled");
				RPe.Log(this.tracer, 1, "Beginning compression");
				output = new RPm(output, this.outputHeaders, this.tracer);
				// Base64 only when compression is the last layer. With base64 and sign both true,
				// this gives "binary", because the signing layer encodes later.
				encodeBase64 = (base64 && !sign && !encrypt);
				this.outputHeaders = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				this.outputHeaders += "Content-Disposition: attachment; filename=smime.p7z\r\n";
				this.outputHeaders = this.outputHeaders + "Content-Transfer-Encoding: " + (encodeBase64 ? "base64" : "binary") + "\r\n\r\n";
				if (encodeBase64)
				{
					output = new RPG(output);
				}
				if (this.hp())
				{
					output = new RPU(output, this.tracer, ".compress", this.outputHeaders);
				}
				// The signer must read the compressed part together with its headers, not the
				// original content.
				this.mimeInput = new RPN(output, this.outputHeaders, hashId);
			}
			if (sign)
			{
				string micAlgorithm = RPe.HashAlgorithmName(hashId);
				// True only when nothing wraps the signature afterwards. For example, base64 with
				// compress and compressBeforeSign false gives false, because the compression stage
				// follows and does its own encoding.
				encodeBase64 = (base64 && !encrypt && (!compress || this.compressBeforeSign));
				RPe.Log(this.tracer, 1, "Beginning signing");
				// The detached path never adds base64 encoding or a transfer-encoding header; RPk
				// reads mimeInput directly.
				if (this.detached)
				{
					RPe.Log(this.tracer, 2, "Signature detached");
					string boundary = this.CreateBoundary();
					RPe.Log(this.tracer, 2, "Generated boundary: " + boundary);
					output = new RPk(this.mimeInput, boundary, this.signingFlag, this.includeCertificates, this.includeSignedAttributes, this.includeChain, hashId, this.signerCertificates, this.signerFlag, this.signingExtraFlag, this.signingMode);
					((RPk)(((object)output))).f(this.contentTypeOid);
					((RPk)(((object)output))).c(this.signingFormat != 0);
					((RPk)(((object)output))).w(this.signingExtraText);
					this.outputHeaders = "MIME-Version: 1.0\r\n";
					// micalg comes from HashAlgorithmName, so an id outside 1 to 6 would leave it
					// empty.
					this.outputHeaders = this.outputHeaders + "Content-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=" + micAlgorithm + "; boundary=\"" + boundary + "\"\r\n\r\n";
				}
				else
				{
					RPe.Log(this.tracer, 2, "Signature non-detached");
					// Non-detached signing embeds the content in a signed-data object, so one body
					// carries both.
					output = new RPC(this.mimeInput, this.includeCertificates, this.includeSignedAttributes, this.includeChain, hashId, this.signerCertificates, this.signerFlag, this.signingExtraFlag, this.signingMode, this.contentTypeOid, this.tracer);
					this.outputHeaders = "Mime-Version: 1.0\r\n";
					this.outputHeaders += "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n";
					if (encodeBase64)
					{
						this.outputHeaders += "Content-Transfer-Encoding: base64\r\n";
					}
					this.outputHeaders += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
					if (encodeBase64)
					{
						output = new RPG(output);
					}
				}
				if (this.hp())
				{
					output = new RPU(output, this.tracer, RPe.H, this.outputHeaders);
				}
			}
			// When compression follows signing, RPm receives the signature layer's headers as the
			// headers of its input.
			if (compress && !this.compressBeforeSign)
			{
				RPe.Log(this.tracer, 2, "Compression enabled");
				RPe.Log(this.tracer, 1, "Beginning compression");
				output = new RPm(output, this.outputHeaders, this.tracer);
				// Signing is ignored here because this layer is the last one unless encryption
				// follows.
				encodeBase64 = (base64 && !encrypt);
				this.outputHeaders = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				this.outputHeaders += "Content-Disposition: attachment; filename=smime.p7z\r\n";
				this.outputHeaders = this.outputHeaders + "Content-Transfer-Encoding: " + (encodeBase64 ? "base64" : "binary") + "\r\n\r\n";
				if (encodeBase64)
				{
					output = new RPG(output);
				}
				if (this.hp())
				{
					output = new RPU(output, this.tracer, ".compress", this.outputHeaders);
				}
			}
			// Encryption is always the outermost layer, and RPf receives the previous layer's
			// headers.
			if (encrypt)
			{
				RPe.Log(this.tracer, 1, "Beginning encryption");
				output = new RPf(output, this.outputHeaders, this.recipientCertificates, this.recipientCertificates.T(), this.encryptionAlgorithm, this.keyLength, this.encryptionFlag, this.encryptionHashAlgorithm, this.encryptionParameter, this.encryptionExtraParameter, this.encryptionMode, this.tracer);
				this.outputHeaders = "Mime-Version: 1.0\r\n";
				this.outputHeaders += "Content-Type: application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\"\r\n";
				// Only the caller's base64 flag matters, since nothing wraps the enveloped data.
				if (base64)
				{
					this.outputHeaders += "Content-Transfer-Encoding: base64\r\n";
				}
				this.outputHeaders += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
				if (base64)
				{
					output = new RPG(output);
				}
				if (this.hp())
				{
					output = new RPU(output, this.tracer, RPe.Q, this.outputHeaders);
				}
			}
			// The returned stream is the outermost layer, and hx now returns its headers.
			return output;
		}

		/// <summary>
		/// Hashes data with the named algorithm through iwP.c and passes the digest to RPk.T. A YV
		/// thrown along the way is rethrown as RBi.
		/// </summary>
		public byte[] TQ(byte[] data)
		{
			try
			{
				int hashId = RPe.HashAlgorithmId(this.signingHashAlgorithm);
				return RPk.T(iwP.c(RPe.HashAlgorithmName(hashId), data), this.signerCertificates, hashId, this.includeCertificates, this.includeSignedAttributes, this.includeChain, this.signerFlag, this.signingExtraFlag, this.signingMode, this.contentTypeOid, this.tracer, "");
			}
			catch (YV ex)
			{
				throw new RBi(ex);
			}
		}

		/// <summary>
		/// Names are compared ignoring case and OIDs exactly. "sha1" and "sha-1" both give 1, but
		/// SHA-2 names need the hyphen, so "sha256" throws RBi.
		/// </summary>
		private static int HashAlgorithmId(string algorithm)
		{
			int id = 0;
			if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha1") || algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-1") || algorithm.Equals("1.3.14.3.2.26"))
			{
				id = 1;
			}
			else if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("md5") || algorithm.Equals("1.2.840.113549.2.5"))
			{
				id = 2;
			}
			else if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-256") || algorithm.Equals("2.16.840.1.101.3.4.2.1"))
			{
				id = 4;
			}
			else if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-384") || algorithm.Equals("2.16.840.1.101.3.4.2.2"))
			{
				id = 5;
			}
			else if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-512") || algorithm.Equals("2.16.840.1.101.3.4.2.3"))
			{
				id = 6;
			}
			else if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-224") || algorithm.Equals("2.16.840.1.101.3.4.2.4"))
			{
				id = 3;
			}
			else
			{
				throw new RBi(ROY.M, "Unrecognized hash algorithm.");
			}
			return id;
		}

		/// <summary>
		/// Inverse of HashAlgorithmId, so "SHA-256" maps to 4 and back to "sha-256"; an unknown id
		/// gives "".
		/// </summary>
		private static string HashAlgorithmName(int id)
		{
			string name = "";
			if (id == 1)
			{
				name = "sha1";
			}
			else if (id == 2)
			{
				name = "md5";
			}
			else if (id == 4)
			{
				name = "sha-256";
			}
			else if (id == 5)
			{
				name = "sha-384";
			}
			else if (id == 6)
			{
				name = "sha-512";
			}
			else if (id == 3)
			{
				name = "sha-224";
			}
			return name;
		}

		/// <summary>
		/// Seeded from this instance's hash code and digested by ixQ. RBi thrown by c or ve is
		/// swallowed, so the boundary is still built from whatever z returns.
		/// </summary>
		private string CreateBoundary()
		{
			byte[] seed = RHz.xK(this.GetHashCode());
			ixQ digest = new ixQ(null, new object());
			digest.B(seed);
			try
			{
				digest.c(1);
				digest.ve(2);
			}
			catch (RBi)
			{
			}
			return "boundary" + RHz.HD(digest.z());
		}

		/// <summary>
		/// Writes only when the tracer is present, active and its OW level is at least the given
		/// level. o uses level 1 for stage starts and 2 for details.
		/// </summary>
		private static void Log(ROO tracer, int level, string message)
		{
			if (tracer != null && tracer.OW() >= level && tracer.Ot())
			{
				tracer.Ej(level, message, "INFO");
			}
		}
	}
}
