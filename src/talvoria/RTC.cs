/*
 * Configures elliptic-curve operations and runs them through an RTz wrapper. QP signs, Qd
 * verifies, QS and Qm encrypt and decrypt, QG derives a shared secret, and aH, tg and q create,
 * import and export keys. Input comes from a stream given to aR, else a file name, else a byte
 * message. OpenStreams picks the source and an output target, and CloseStreams releases only what
 * it was told to, copying in-memory output into outputMessage. Signing and verifying first load a
 * key into ecc, then either hash the input or, for EdDSA curves without the Qt flag, pass the raw
 * data. The useHex flag governs the text form of hashes, signatures, secrets and ciphertext, and
 * named settings are read and written through QZ.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.Security.Cryptography;
namespace talvoria
{
	internal sealed class RTC : RHH
	{
		/// <summary>
		/// Values 0 through 9 match the cases of GetHashAlgorithmName; for example 2 selects
		/// SHA256, which is the hashType QV restores.
		/// </summary>
		public const int E = 0;

		public const int T = 1;

		public const int c = 2;

		public const int b = 3;

		public const int N = 4;

		public const int j = 5;

		public const int Y = 6;

		public const int S = 7;

		public const int W = 8;

		public const int m = 9;

		/// <summary>
		/// GetKdfType accepts only these two strings for kdf, mapping KDF1 to 0 and KDF2 to 1
		/// before ProcessData hands the number to ecc.V; QV restores KDF2.
		/// </summary>
		public const string hyi = "KDF1";

		public const string Q = "KDF2";

		/// <summary>
		/// GetCurveId maps these names to curve ids (secp256r1 to 0, ed25519 to 3, x448 to 6,
		/// secp160k1 to 7 and so on), while GetCurveName reports ids 3 and 5 as curve25519 and ids
		/// 4 and 6 as curve448.
		/// </summary>
		public const string hyj = "secp256r1";

		public const string H = "secp384r1";

		public const string l = "secp521r1";

		public const string hyk = "secp256k1";

		public const string I = "secp224k1";

		public const string u = "secp192k1";

		public const string C = "secp160k1";

		public const string hyl = "ed25519";

		public const string hym = "ed448";

		public const string s = "x25519";

		public const string X = "x448";

		public const string hyn = "curve25519";

		public const string D = "curve448";

		/// <summary>
		/// Replaced with a new RTz when UseFIPSCompliantAPI changes, and settings applied through
		/// the old instance are not carried over by that code.
		/// </summary>
		private RTz ecc;

		private int hashType;

		private int keyAgreementKdf;

		private bool useHex;

		private int encryptionAlgorithm;

		private int kdfHashAlgorithm;

		private int macHashAlgorithm;

		private int encryptionKeySize;

		private int hmacKeySize;

		private bool overwrite;

		private RVm eventSink;

		private RCD inputStream;

		private RCD outputStream;

		/// <summary>
		/// closeInput and closeOutput are decided anew by each OpenStreams call: true when the
		/// stream was created there, otherwise the matching AfterProcessing setting. CloseStreams
		/// reads them.
		/// </summary>
		private bool closeOutput;

		private bool closeOutputStreamAfterProcessing;

		/// <summary>
		/// Set by OpenStreams from the file size or stream length, or -1 when that lookup throws;
		/// dJ computes a percentage only when it is positive.
		/// </summary>
		private long totalBytes;

		private long processedBytes;

		private iTs certificate;

		private iTs signerCertificate;

		private bool closeInput;

		private bool closeInputStreamAfterProcessing;

		/// <summary>
		/// key is the own key used by LoadKey for signing, decryption and QG. signerKey is used by
		/// verification, and recipientKey by encryption and as the peer in QG.
		/// </summary>
		private Rms key = new Rms();

		private Rms signerKey = new Rms();

		private Rms recipientKey = new Rms();

		/// <summary>
		/// Receives the signature from SignHash or SignInputData and supplies the one checked on
		/// verify; it is kept in RVi.T form when useHex is set.
		/// </summary>
		private RBx hashSignature = new RBx();

		/// <summary>
		/// Either filled by HashInput from the input data or supplied through a. When useHex is set
		/// it is kept in RVi.T form and SignHash and VerifyHash convert it back first, so a
		/// supplied value must then already be in that form.
		/// </summary>
		private RBx hashValue = new RBx();

		private RBx sharedSecret = new RBx();

		private RBx iv = new RBx();

		private RBx kdf = new RBx();

		private RBx outputMessage = new RBx();

		private RBx outputFile = new RBx();

		private RBx inputFile = new RBx();

		private RBx inputMessage = new RBx();

		private RBx prependSecret = new RBx();

		private RBx appendSecret = new RBx();

		private RBx hmacKey = new RBx();

		private RBx tlsLabel = new RBx();

		private RBx tlsSeed = new RBx();

		private RBx keyBlob = new RBx();

		private RBx concatAlgorithmId = new RBx();

		private RBx concatPartyUInfo = new RBx();

		private RBx concatPartyVInfo = new RBx();

		private RBx concatSuppPubInfo = new RBx();

		private RBx concatSuppPrivInfo = new RBx();

		private RBx concatHashAlgorithm = new RBx();

		private RBx kdfOptionalInfo = new RBx();

		private RBx hmacOptionalInfo = new RBx();

		/// <summary>
		/// Passed to ecc.Y just before each SignHash. QV leaves it untouched, like the key sizes
		/// and KDF inputs.
		/// </summary>
		private int signatureFormat;

		/// <summary>
		/// Forwarded as the last argument of ecc.V on every encrypt or decrypt.
		/// </summary>
		private bool useOldEciesKeyDerivation;

		/// <summary>
		/// events is kept only when it is an RVm; otherwise FG and g have nowhere to send and do
		/// nothing. Defaults are 256 for encryptionKeySize, 0 for hmacKeySize and both
		/// close-after-processing flags on, and then aJ(false) and QV set the remaining state.
		/// </summary>
		public RTC(object events, object owner)
			: base(owner)
		{
			if (events is RVm)
			{
				this.eventSink = (RVm)events;
			}
			this.appendSecret.w();
			this.prependSecret.w();
			this.hmacKey.w();
			this.tlsSeed.w();
			this.tlsLabel.w();
			this.concatAlgorithmId.w();
			this.concatPartyUInfo.w();
			this.concatPartyVInfo.w();
			this.concatSuppPubInfo.w();
			this.concatSuppPrivInfo.w();
			this.concatHashAlgorithm.w();
			this.signatureFormat = 0;
			this.encryptionKeySize = 256;
			this.hmacKeySize = 0;
			this.closeInputStreamAfterProcessing = true;
			this.closeOutputStreamAfterProcessing = true;
			this.useOldEciesKeyDerivation = false;
			this.ecc = new RTz(RVi.s("ecdsa"));
			this.aJ(false);
			this.QV();
		}

		public byte[] EA()
		{
			return this.hashValue.X();
		}

		/// <summary>
		/// Supplying a hash drops the stream and calls w() on the message and file fields, while n,
		/// R and aR call w() on hashValue. ComputeInputHash checks those fields to choose between a
		/// given hash and hashing the input.
		/// </summary>
		public void a(byte[] value)
		{
			this.inputStream = null;
			this.inputMessage.w();
			this.inputFile.w();
			this.hashValue.h(value);
		}

		public byte[] EN()
		{
			return this.hashSignature.X();
		}

		public void e(byte[] value)
		{
			this.hashSignature.h(value);
		}

		public byte[] Ey()
		{
			return this.sharedSecret.X();
		}

		public void L(byte[] value)
		{
			this.sharedSecret.h(value);
		}

		public int Er()
		{
			return this.hashType;
		}

		public void v(int value)
		{
			this.hashType = value;
		}

		public int EO()
		{
			return this.encryptionAlgorithm;
		}

		public void q(int value)
		{
			this.encryptionAlgorithm = value;
		}

		public string EE()
		{
			return this.kdf.f();
		}

		public void B(string value)
		{
			this.kdf.q(value);
		}

		public int EQ()
		{
			return this.macHashAlgorithm;
		}

		public void J(int value)
		{
			this.macHashAlgorithm = value;
		}

		public int Ek()
		{
			return this.kdfHashAlgorithm;
		}

		public void g(int value)
		{
			this.kdfHashAlgorithm = value;
		}

		public byte[] EP()
		{
			return this.inputMessage.X();
		}

		public void n(byte[] value)
		{
			this.hashValue.w();
			this.inputMessage.h(value);
		}

		public byte[] Ed()
		{
			return this.outputMessage.X();
		}

		public string ES()
		{
			return this.inputFile.f();
		}

		public void R(string value)
		{
			this.hashValue.w();
			this.inputFile.q(value);
		}

		public string Em()
		{
			return this.outputFile.f();
		}

		public void ta(string value)
		{
			this.outputFile.q(value);
		}

		public bool EG()
		{
			return this.overwrite;
		}

		public void te(bool value)
		{
			this.overwrite = value;
		}

		public void tL(byte[] value)
		{
			this.iv.h(value);
		}

		public byte[] EV()
		{
			return this.iv.X();
		}

		public void tv(int value)
		{
			this.ecc.q(value);
		}

		public int Eu()
		{
			return this.ecc.f();
		}

		public bool Ex()
		{
			return this.useHex;
		}

		public void tq(bool value)
		{
			this.useHex = value;
		}

		public void tB(int value)
		{
			this.keyAgreementKdf = value;
		}

		public int Ei()
		{
			return this.keyAgreementKdf;
		}

		/// <summary>
		/// Goes through DecodeInto, so the value stays text unless its first two characters pass
		/// RVi.g; Eb returns the stored bytes in RVi.T form.
		/// </summary>
		public void tJ(string value)
		{
			this.DecodeInto(value, this.hmacKey);
		}

		public string Eb()
		{
			RBx encoded = new RBx();
			RVi.T(this.hmacKey.X(), this.hmacKey.n(), encoded);
			return encoded.f();
		}

		/// <summary>
		/// Imports a blob only when the string passes the same two-character RVi.g check as
		/// DecodeInto. Either way, the current ecc export is then copied into key (only when bnw is
		/// non-empty), signerKey and recipientKey, the last two with false as second argument.
		/// </summary>
		public void tg(string value)
		{
			RBx blob = new RBx();
			blob.q(value);
			if (blob.n() >= 2 && RVi.g(blob.Az(0)) && RVi.g(blob.Az(1)))
			{
				blob.w();
				RVi.T(value, blob);
				this.ecc.X();
				this.ecc.D(blob.X());
			}
			try
			{
				YY exported = this.ecc.f(true);
				if (exported.bnw != null && exported.bnw.Length != 0)
				{
					this.key.a(exported, true);
				}
				this.signerKey.a(exported, false);
				this.recipientKey.a(exported, false);
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
		}

		/// <summary>
		/// Exports from ecc, converts with RVi.T into the shared keyBlob field and returns its
		/// text. QZ uses (false, false) for CNGECDSAKey and (false, true) for CNGECDHKey.
		/// </summary>
		public string q(bool includePrivateKey, bool forKeyAgreement)
		{
			this.keyBlob.h(this.ecc.s(includePrivateKey, forKeyAgreement));
			RVi.T(this.keyBlob.X(), this.keyBlob.n(), this.keyBlob);
			return this.keyBlob.f();
		}

		public void tn(string value)
		{
			this.DecodeInto(value, this.tlsSeed);
		}

		/// <summary>
		/// Bit length is YY.w's result times 8, so 48 would give 384. Curve 2 (secp521r1) is
		/// special-cased because 521 is not a multiple of 8.
		/// </summary>
		public int EH()
		{
			int num = YY.w(this.Eu());
			if (this.Eu() == 2)
			{
				return 521;
			}
			return num * 8;
		}

		public void tR(byte[] value)
		{
			this.concatAlgorithmId.h(value);
		}

		public void aP(string value)
		{
			this.DecodeInto(value, this.concatAlgorithmId);
		}

		public byte[] Ej()
		{
			return this.concatAlgorithmId.X();
		}

		public void at(byte[] value)
		{
			this.concatPartyUInfo.h(value);
		}

		public void aa(string value)
		{
			this.DecodeInto(value, this.concatPartyUInfo);
		}

		public byte[] EZ()
		{
			return this.concatPartyUInfo.X();
		}

		public void ad(byte[] value)
		{
			this.concatPartyVInfo.h(value);
		}

		public void aS(string value)
		{
			this.DecodeInto(value, this.concatPartyVInfo);
		}

		public byte[] Ql()
		{
			return this.concatPartyVInfo.X();
		}

		public void ak(byte[] value)
		{
			this.concatSuppPubInfo.h(value);
		}

		public void ae(string value)
		{
			this.DecodeInto(value, this.concatSuppPubInfo);
		}

		public byte[] QC()
		{
			return this.concatSuppPubInfo.X();
		}

		public void ay(byte[] value)
		{
			this.concatSuppPrivInfo.h(value);
		}

		public void aL(string value)
		{
			this.DecodeInto(value, this.concatSuppPrivInfo);
		}

		public byte[] QF()
		{
			return this.concatSuppPrivInfo.X();
		}

		public void av(string value)
		{
			this.DecodeInto(value, this.kdfOptionalInfo);
		}

		public void aC(string value)
		{
			this.DecodeInto(value, this.hmacOptionalInfo);
		}

		/// <summary>
		/// The context is decoded like the other binary settings and handed to ecc.n.
		/// </summary>
		public void aq(string value)
		{
			RBx context = new RBx();
			this.DecodeInto(value, context);
			this.ecc.n(context.X());
		}

		public void aW(bool value)
		{
			this.ecc.c(value);
		}

		public bool Qt()
		{
			return this.ecc.w();
		}

		public Rms QW()
		{
			return this.key;
		}

		public void aF(Rms value)
		{
			this.key = value;
		}

		public Rms QA()
		{
			return this.signerKey;
		}

		public void aB(Rms value)
		{
			this.signerKey = value;
		}

		public Rms QN()
		{
			return this.recipientKey;
		}

		public void am(Rms value)
		{
			this.recipientKey = value;
		}

		/// <summary>
		/// Keeps base.e and ecc.a opposite: aJ(true) passes false to base.e and true to ecc.a.
		/// </summary>
		public void aJ(bool value)
		{
			base.e(!value);
			this.ecc.a(value);
		}

		public bool Qy()
		{
			return this.ecc.n();
		}

		public void ax(bool value)
		{
			this.ecc.e(value);
		}

		public bool Qr()
		{
			return this.ecc.Y();
		}

		public bool QO()
		{
			return this.closeInputStreamAfterProcessing;
		}

		public void ag(bool value)
		{
			this.closeInputStreamAfterProcessing = value;
		}

		public void aO(iTs value)
		{
			this.certificate = value;
		}

		public iTs QE()
		{
			return this.certificate;
		}

		public void ai(iTs value)
		{
			this.signerCertificate = value;
		}

		public iTs QQ()
		{
			return this.signerCertificate;
		}

		/// <summary>
		/// Each named setting is read when setting.T() is true, returning its text, and written
		/// otherwise, returning an empty string. Write-only names (TLSSeed, the Concat inputs
		/// except ConcatHashAlgorithm, KDFOptionalInfo, HMACOptionalInfo, EdDSAContext) and
		/// read-only ones (Curve, KeySize) fall through to base.QZ when used the other way, as do
		/// unknown names.
		/// </summary>
		protected internal override string QZ(RHB setting)
		{
			if (setting.w("CloseInputStreamAfterProcessing"))
			{
				if (setting.T())
				{
					return this.closeInputStreamAfterProcessing.ToString();
				}
				this.closeInputStreamAfterProcessing = setting.U();
			}
			else if (setting.w("CloseOutputStreamAfterProcessing"))
			{
				if (setting.T())
				{
					return this.closeOutputStreamAfterProcessing.ToString();
				}
				this.closeOutputStreamAfterProcessing = setting.U();
			}
			else
			{
				if (setting.T() && setting.w("Curve"))
				{
					return this.GetCurveName();
				}
				if (setting.T() && setting.w("KeySize"))
				{
					return this.EH().ToString();
				}
				if (setting.w("PrependSecret"))
				{
					if (setting.T())
					{
						return this.prependSecret.f();
					}
					this.prependSecret.q(setting.e());
				}
				else if (setting.w("AppendSecret"))
				{
					if (setting.T())
					{
						return this.appendSecret.f();
					}
					this.appendSecret.q(setting.e());
				}
				else if (setting.w("TLSLabel"))
				{
					if (setting.T())
					{
						return this.tlsLabel.f();
					}
					this.tlsLabel.q(setting.e());
				}
				else if (setting.w("HMACKey"))
				{
					if (setting.T())
					{
						return this.Eb();
					}
					this.tJ(setting.w());
				}
				else if (setting.w("TLSSeed") && !setting.T())
				{
					this.tn(setting.w());
				}
				else if (setting.w("CNGECDSAKey"))
				{
					if (setting.T())
					{
						return this.q(false, false);
					}
					this.tg(setting.w());
				}
				else if (setting.w("CNGECDHKey"))
				{
					if (setting.T())
					{
						return this.q(false, true);
					}
					this.tg(setting.w());
				}
				else if (setting.w("UseFIPSCompliantAPI"))
				{
					if (setting.T())
					{
						return base.QZ(setting);
					}
					// Only a change from the current RHH.lak has an effect. base.QZ runs first so
					// that the RHH.lak read in the aJ call sees what it applied, and the new ecc
					// needs aJ because the constructor's call went to the old instance.
					if (RHH.lak != setting.U())
					{
						base.QZ(setting);
						this.ecc = new RTz(RVi.s("ecdsa"));
						this.aJ(RHH.lak || this.Ak == 0);
					}
				}
				else if (setting.w("ConcatAlgorithmId") && !setting.T())
				{
					this.aP(setting.w());
				}
				else if (setting.w("ConcatPartyUInfo") && !setting.T())
				{
					this.aa(setting.w());
				}
				else if (setting.w("ConcatPartyVInfo") && !setting.T())
				{
					this.aS(setting.w());
				}
				else if (setting.w("ConcatSuppPubInfo") && !setting.T())
				{
					this.ae(setting.w());
				}
				else if (setting.w("ConcatSuppPrivInfo") && !setting.T())
				{
					this.aL(setting.w());
				}
				else if (setting.w("ConcatHashAlgorithm"))
				{
					if (setting.T())
					{
						return this.concatHashAlgorithm.f();
					}
					this.concatHashAlgorithm.q(setting.w());
				}
				else if (setting.w("UseInternalSecurityAPI"))
				{
					if (setting.T())
					{
						return this.Ak.ToString();
					}
					// Here aJ runs before base.QZ, the reverse of the FIPS branch, and receives
					// the negated value.
					this.aJ(!setting.U());
					base.QZ(setting);
				}
				else if (setting.w("ECDSASignatureFormat"))
				{
					if (setting.T())
					{
						return this.signatureFormat.ToString();
					}
					this.signatureFormat = setting.D();
				}
				else if (!setting.T() && setting.w("KDFOptionalInfo"))
				{
					this.av(setting.w());
				}
				else if (!setting.T() && setting.w("HMACOptionalInfo"))
				{
					this.aC(setting.w());
				}
				else if (setting.w("StrictKeyValidation"))
				{
					if (setting.T())
					{
						return this.Qr().ToString();
					}
					this.ax(setting.U());
				}
				else if (setting.w("EncryptionKeySize"))
				{
					if (setting.T())
					{
						return this.encryptionKeySize.ToString();
					}
					this.encryptionKeySize = setting.D();
				}
				else if (setting.w("HMACKeySize"))
				{
					if (setting.T())
					{
						return this.hmacKeySize.ToString();
					}
					this.hmacKeySize = setting.D();
				}
				else if (!setting.T() && setting.w("EdDSAContext"))
				{
					this.aq(setting.w());
				}
				else if (setting.w("useECIESOldKeyDerivation"))
				{
					if (setting.T())
					{
						return this.useOldEciesKeyDerivation.ToString();
					}
					this.useOldEciesKeyDerivation = setting.U();
				}
				else
				{
					return base.QZ(setting);
				}
			}
			// Reached after every write branch.
			return "";
		}

		public void an(string value)
		{
			int num = this.GetCurveId(value);
			this.aH(num);
		}

		/// <summary>
		/// Calls X() and sets the curve on ecc, then copies the f(true) export into key; YV
		/// failures become RBi. Unlike tg, this leaves signerKey and recipientKey as they were.
		/// </summary>
		public void aH(int curve)
		{
			this.ecc.X();
			this.ecc.q(curve);
			try
			{
				YY generated = this.ecc.f(true);
				this.key.a(generated, true);
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
		}

		public void Qk()
		{
			this.QV();
		}

		/// <summary>
		/// LoadKey sets ecc's curve, which IsPureEdDsa then reads through Eu. Pure EdDSA signs the
		/// raw input, and every other case signs hashValue after ComputeInputHash.
		/// </summary>
		public void QP()
		{
			this.LoadKey();
			if (this.IsPureEdDsa())
			{
				this.SignInputData();
				return;
			}
			this.ComputeInputHash();
			this.SignHash();
		}

		/// <summary>
		/// Loads signerKey or signerCertificate, then mirrors QP: pure EdDSA checks the raw data,
		/// and otherwise the check runs on the hash of the input or on a hash given through a.
		/// </summary>
		public bool Qd()
		{
			this.LoadVerificationKey(false);
			if (!this.IsPureEdDsa())
			{
				this.ComputeInputHash();
				return this.VerifyHash();
			}
			return this.VerifyData();
		}

		public void QS()
		{
			this.EncryptData();
		}

		public void Qm()
		{
			this.DecryptData();
		}

		/// <summary>
		/// Loads the own key into ecc and uses recipientKey as the peer. With keyAgreementKdf 13
		/// the Concat inputs are used; with 12 the TLS label and seed replace the prepend and
		/// append secrets; any other value passes prepend, append and hmacKey to ecc.f.
		/// </summary>
		public void QG()
		{
			this.CheckFipsMode(false);
			YY recipient = new YY();
			this.LoadKey();
			if (this.recipientKey.B())
			{
				throw new RBi(102, "No recipientKey specified.");
			}
			this.recipientKey.I(ref recipient, false);
			byte[] array = null;
			try
			{
				if (this.keyAgreementKdf == 13)
				{
					array = this.ecc.T(recipient, this.concatHashAlgorithm.f(), this.concatAlgorithmId.X(), this.concatPartyUInfo.X(), this.concatPartyVInfo.X(), this.concatSuppPubInfo.X(), this.concatSuppPrivInfo.X());
				}
				else
				{
					array = this.ecc.f(recipient, this.keyAgreementKdf, (this.keyAgreementKdf == 12) ? this.tlsLabel.X() : this.prependSecret.X(), (this.keyAgreementKdf == 12) ? this.tlsSeed.X() : this.appendSecret.X(), this.hmacKey.X());
				}
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
			// The raw secret is stored, then replaced by its RVi.T form when useHex is set.
			this.sharedSecret.h(array);
			if (this.useHex)
			{
				RVi.T(this.sharedSecret.X(), this.sharedSecret.n(), this.sharedSecret);
			}
		}

		public void aR(RCD stream)
		{
			this.hashValue.w();
			this.inputStream = stream;
		}

		public void au(RCD stream)
		{
			this.outputStream = stream;
		}

		/// <summary>
		/// Any exception from iTi.e, including a failed cast to YY, becomes RBi 121.
		/// </summary>
		public static YY aZ(iTs cert)
		{
			YY result;
			try
			{
				result = (YY)iTi.e(cert);
			}
			catch (Exception)
			{
				throw new RBi(121, "The specified certificate is not suitable for this operation.");
			}
			return result;
		}

		/// <summary>
		/// Restores keys, results, inputs and algorithm choices (hash type 2, KDF2, key agreement
		/// 1). CloseStreams here uses the flags of the last OpenStreams, so in the constructor
		/// nothing is closed. signatureFormat, the key sizes, secrets, Concat inputs and
		/// certificates are not reset.
		/// </summary>
		protected internal void QV()
		{
			this.ecc.X();
			this.key.Y();
			this.signerKey.Y();
			this.recipientKey.Y();
			this.hashValue.w();
			this.hashSignature.w();
			this.sharedSecret.w();
			this.inputMessage.w();
			this.inputFile.w();
			this.outputFile.w();
			this.iv.w();
			this.aW(false);
			this.CloseStreams();
			this.encryptionAlgorithm = 0;
			this.kdfHashAlgorithm = 2;
			this.kdf.q("KDF2");
			this.macHashAlgorithm = 2;
			this.keyAgreementKdf = 1;
			this.hashType = 2;
			this.totalBytes = 0L;
			this.processedBytes = 0L;
			this.useHex = false;
			this.overwrite = false;
		}

		/// <summary>
		/// certificate is consulted only while key.B() is true, so a set key wins. Without a
		/// certificate, a true key.z() aborts with 102. The curve id is set on ecc through tv
		/// before ecc.s receives the key.
		/// </summary>
		private void LoadKey()
		{
			bool flag = this.certificate != null;
			if (!flag && this.key.z())
			{
				throw new RBi(102, "No Key specified.");
			}
			YY loaded = new YY();
			if (flag && this.key.B())
			{
				loaded = RTC.aZ(this.certificate);
				this.tv(loaded.vt);
			}
			else
			{
				this.key.I(ref loaded, true);
				this.tv(this.key.e());
			}
			try
			{
				this.ecc.s(loaded);
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
		}

		private void LoadVerificationKey(bool useRecipientKey)
		{
			bool flag = this.signerCertificate != null;
			if (useRecipientKey && this.recipientKey.B())
			{
				throw new RBi(102, "No RecipientKey specified.");
			}
			if (!useRecipientKey && !flag && this.signerKey.B())
			{
				throw new RBi(102, "No SignerKey specified.");
			}
			YY loaded = new YY();
			if (useRecipientKey)
			{
				this.recipientKey.I(ref loaded, false);
				this.tv(this.recipientKey.e());
			}
			else if (flag && this.signerKey.B())
			{
				loaded = RTC.aZ(this.signerCertificate);
				this.tv(loaded.vt);
			}
			else
			{
				this.signerKey.I(ref loaded, false);
				this.tv(this.signerKey.e());
			}
			try
			{
				this.ecc.s(loaded);
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
		}

		/// <summary>
		/// With no file, message or stream, a non-empty hashValue is used as given and an empty one
		/// raises 113. Otherwise the input is hashed into hashValue, then converted with RVi.T if
		/// useHex is set.
		/// </summary>
		private void ComputeInputHash()
		{
			if (this.inputFile.n() <= 0 && this.inputMessage.n() <= 0 && this.inputStream == null)
			{
				if (this.hashValue.n() <= 0)
				{
					throw new RBi(113, "Input data or HashValue must be specified.");
				}
				return;
			}
			else
			{
				this.HashInput(this.hashValue);
				if (this.useHex)
				{
					RVi.T(this.hashValue.X(), this.hashValue.n(), this.hashValue);
				}
				return;
			}
		}

		/// <summary>
		/// Input is the aR stream when present (closed later only if
		/// closeInputStreamAfterProcessing is set), else an RCH over inputFile, else an RCj over
		/// inputMessage, and the last two are always closed. Output follows the same order:
		/// outputStream, an RCB over outputFile, or an in-memory RCQ. Only FileNotFoundException is
		/// translated here.
		/// </summary>
		private void OpenStreams()
		{
			this.totalBytes = (this.processedBytes = 0L);
			// The Overwrite check applies only when output will go to outputFile.
			if (this.outputStream == null && this.outputFile.n() > 0 && !this.overwrite && RVi.h(this.outputFile.f()))
			{
				throw new RBi(111, "OutputFile already exists and Overwrite is False.");
			}
			this.closeInput = (this.closeOutput = false);
			bool flag = false;
			if (this.inputStream == null)
			{
				this.closeInput = true;
				if (this.inputFile.n() > 0)
				{
					flag = true;
					try
					{
						this.inputStream = new RCH(this.inputFile.f());
					}
					catch (FileNotFoundException ex)
					{
						throw new RBi(RHH.X, "An I/O exception has occurred: " + RBi.U(ex));
					}
				}
				else
				{
					this.inputStream = new RCj(this.inputMessage.X());
				}
			}
			else
			{
				this.closeInput = this.closeInputStreamAfterProcessing;
			}
			// A failed size lookup leaves totalBytes at -1, so dJ reports percent -1 instead of
			// failing.
			try
			{
				if (flag)
				{
					this.totalBytes = RVi.a(this.inputFile.f());
				}
				else
				{
					this.totalBytes = this.inputStream.tS();
				}
			}
			catch (Exception)
			{
				this.totalBytes = -1L;
			}
			if (this.outputStream == null)
			{
				this.closeOutput = true;
				if (this.outputFile.n() > 0)
				{
					try
					{
						this.outputStream = new RCB(this.outputFile.f());
						return;
					}
					catch (FileNotFoundException ex2)
					{
						throw new RBi(RHH.O, "An I/O exception has occurred: " + RBi.U(ex2));
					}
				}
				this.outputStream = new RCQ();
				return;
			}
			this.closeOutput = this.closeOutputStreamAfterProcessing;
		}

		/// <summary>
		/// Nulls each stream it closes, so the next OpenStreams rebuilds from inputFile or
		/// inputMessage, and an aR stream survives only when its close flag was false. RCQ contents
		/// are copied to outputMessage before the close.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (this.closeInput && this.inputStream != null)
				{
					this.inputStream.tG();
					this.inputStream = null;
				}
				if (this.closeOutput && this.outputStream != null)
				{
					if (this.outputStream is RCQ)
					{
						this.outputMessage.h(((RCQ)this.outputStream).X());
					}
					this.outputStream.tG();
					this.outputStream = null;
				}
			}
			catch (IOException)
			{
				throw new RBi(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Feeds RHH.W-sized reads to RVi.c with false and reports each count to dJ, which ignores
		/// the final 0. A last call with RHH.kzw, 0 and true completes result, and the streams are
		/// closed in every outcome.
		/// </summary>
		private void HashInput(RBx result)
		{
			string text = this.GetHashAlgorithmName(this.hashType);
			byte[] array = new byte[RHH.W];
			int num = 0;
			this.OpenStreams();
			try
			{
				HashAlgorithm hashAlgorithm = Yx.jU(text);
				do
				{
					num = this.inputStream.kP(array);
					if (num > 0)
					{
						RVi.c(hashAlgorithm, array, num, false, result);
					}
					this.dJ(num);
				}
				while (num > 0);
				RVi.c(hashAlgorithm, RHH.kzw, 0, true, result);
			}
			catch (IOException ex)
			{
				throw new RBi(104, "An I/O exception has occurred: " + RBi.U(ex));
			}
			catch (YV ex2)
			{
				throw new RBi(106, RBi.U(ex2));
			}
			finally
			{
				this.CloseStreams();
			}
		}

		/// <summary>
		/// The signature format is pushed to ecc before signing. With useHex, hashValue's text is
		/// converted back with RVi.T for signing and the signature is stored converted; otherwise
		/// the bytes pass through unchanged.
		/// </summary>
		private void SignHash()
		{
			RBx hash = new RBx();
			this.hashSignature.w();
			this.ecc.Y(this.signatureFormat);
			if (this.useHex)
			{
				RVi.T(this.hashValue.f(), hash);
			}
			else
			{
				hash.K(this.hashValue.X(), this.hashValue.n());
			}
			try
			{
				this.hashSignature.h(this.ecc.B(hash.X()));
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
			if (this.useHex)
			{
				RVi.T(this.hashSignature.X(), this.hashSignature.n(), this.hashSignature);
			}
		}

		/// <summary>
		/// Requires hashSignature (error 124). Under useHex both hashValue and hashSignature are
		/// converted back from text, so both must be in RVi.T form.
		/// </summary>
		private bool VerifyHash()
		{
			RBx hash = new RBx();
			RBx signature = new RBx();
			if (this.hashSignature.n() <= 0)
			{
				throw new RBi(124, "HashSignature must be specified.");
			}
			if (this.useHex)
			{
				RVi.T(this.hashValue.f(), hash);
				RVi.T(this.hashSignature.f(), signature);
			}
			else
			{
				hash.K(this.hashValue.X(), this.hashValue.n());
				signature.K(this.hashSignature.X(), this.hashSignature.n());
			}
			bool result;
			try
			{
				result = this.ecc.h(hash.X(), signature.X());
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
			return result;
		}

		/// <summary>
		/// The input is collected in one piece through RVi.v and passed whole to ecc.p, so dJ is
		/// never called on this path.
		/// </summary>
		private void SignInputData()
		{
			this.hashSignature.w();
			RBx data = new RBx();
			this.OpenStreams();
			RVi.v(this.inputStream, data);
			try
			{
				this.hashSignature.h(this.ecc.p(data.X()));
				if (this.useHex)
				{
					RVi.T(this.hashSignature.X(), this.hashSignature.n(), this.hashSignature);
				}
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
			finally
			{
				this.CloseStreams();
			}
		}

		/// <summary>
		/// Collects the full input like SignInputData and checks it against the converted signature
		/// with the two-argument ecc.p.
		/// </summary>
		private bool VerifyData()
		{
			RBx data = new RBx();
			RBx signature = new RBx();
			this.LoadVerificationKey(false);
			if (this.hashSignature.n() <= 0)
			{
				throw new RBi(124, "HashSignature must be specified.");
			}
			if (this.useHex)
			{
				RVi.T(this.hashSignature.f(), signature);
			}
			else
			{
				signature.K(this.hashSignature.X(), this.hashSignature.n());
			}
			bool result;
			try
			{
				this.OpenStreams();
				RVi.v(this.inputStream, data);
				result = this.ecc.p(data.X(), signature.X());
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
			finally
			{
				this.CloseStreams();
			}
			return result;
		}

		private int GetKdfType()
		{
			if (this.kdf.M("KDF2"))
			{
				return 1;
			}
			if (this.kdf.M("KDF1"))
			{
				return 0;
			}
			throw new RBi(101, "Unsupported KDF.");
		}

		/// <summary>
		/// ecc.V receives every cipher, MAC and KDF parameter before any data. encryptionAlgorithm
		/// 2 handles the whole input in one call; other values stream RHH.W-byte chunks through
		/// ecc.T or ecc.J and end with ecc.s() or ecc.J(). Ciphertext uses RVi.T form on output
		/// when useHex is set and is converted back on input when decrypting, while plaintext is
		/// always written raw.
		/// </summary>
		private void ProcessData(bool encrypt)
		{
			RBx decoded = new RBx();
			RBx buffer = new RBx();
			try
			{
				this.OpenStreams();
				int num = this.GetKdfType();
				this.ecc.V(this.iv.X(), this.encryptionKeySize, this.hmacKeySize, this.encryptionAlgorithm, this.macHashAlgorithm, this.kdfHashAlgorithm, this.hmacOptionalInfo.X(), num, this.kdfOptionalInfo.X(), false, encrypt, this.useOldEciesKeyDerivation);
				byte[] value;
				if (this.encryptionAlgorithm == 2)
				{
					RVi.v(this.inputStream, buffer);
					if (encrypt)
					{
						value = this.ecc.J(buffer.X());
						this.WriteOutput(value, this.useHex, this.outputStream);
					}
					else
					{
						if (this.useHex)
						{
							// The buffer is copied into decoded with Aq, and its text is converted
							// back into buffer.
							decoded.Aq(buffer);
							buffer.w();
							RVi.T(decoded.f(), buffer);
						}
						value = this.ecc.I(buffer.X());
						this.WriteOutput(value, false, this.outputStream);
					}
				}
				else
				{
					// The array X() returns after Gf(RHH.W) is reused for every read, with num2
					// bounding the valid part.
					buffer.Gf(RHH.W);
					byte[] array = buffer.X();
					int num2;
					do
					{
						num2 = this.inputStream.kP(array);
						if (num2 > 0)
						{
							if (encrypt)
							{
								value = this.ecc.T(array, 0, num2);
								this.WriteOutput(value, this.useHex, this.outputStream);
							}
							else
							{
								byte[] data;
								if (this.useHex)
								{
									decoded.w();
									// Each chunk is converted separately, and num2 becomes the
									// converted length passed to ecc.J.
									RVi.J(array, 0, num2, decoded);
									data = decoded.X();
									num2 = decoded.n();
								}
								else
								{
									data = array;
								}
								value = this.ecc.J(data, 0, num2);
								this.WriteOutput(value, false, this.outputStream);
							}
						}
					}
					while (num2 > 0);
					if (encrypt)
					{
						value = this.ecc.s();
					}
					else
					{
						value = this.ecc.J();
					}
					// The final block is converted with RVi.T only when encrypting with useHex
					// set.
					this.WriteOutput(value, encrypt && this.useHex, this.outputStream);
				}
			}
			catch (IOException ex)
			{
				throw new RBi(104, "An I/O exception has occurred: " + RBi.U(ex));
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
			finally
			{
				this.CloseStreams();
			}
		}

		/// <summary>
		/// When hexEncode is set, the RVi.T form of data is written instead of data itself.
		/// </summary>
		private void WriteOutput(byte[] data, bool hexEncode, RCD stream)
		{
			if (hexEncode)
			{
				RBx encoded = new RBx();
				RVi.T(data, data.Length, encoded);
				stream.EN(encoded.X(), 0, encoded.n());
				return;
			}
			stream.EN(data, 0, data.Length);
		}

		/// <summary>
		/// Loads recipientKey into ecc instead of the own key; DecryptData uses LoadKey.
		/// </summary>
		private void EncryptData()
		{
			this.CheckFipsMode(false);
			if (this.recipientKey.B())
			{
				throw new RBi(102, "No recipientKey specified.");
			}
			YY recipient = new YY();
			this.recipientKey.I(ref recipient, false);
			try
			{
				this.ecc.s(recipient);
			}
			catch (YV e)
			{
				throw new RBi(e);
			}
			this.ProcessData(true);
		}

		private void DecryptData()
		{
			this.CheckFipsMode(false);
			this.LoadKey();
			this.ProcessData(false);
		}

		/// <summary>
		/// On curve 3 or 4 with Qt true the name is fixed to SHA512 or SHAKE256, whatever hashType
		/// says. Otherwise hashType 0 to 9 selects a name, and any other value yields an empty
		/// string that is passed on to Yx.jU.
		/// </summary>
		private string GetHashAlgorithmName(int algorithm)
		{
			int num = this.Eu();
			if (num == 3 && this.Qt())
			{
				return "SHA512";
			}
			if (num == 4 && this.Qt())
			{
				return "SHAKE256";
			}
			switch (algorithm)
			{
			case 0:
				return "SHA1";
			case 1:
				return "SHA224";
			case 2:
				return "SHA256";
			case 3:
				return "SHA384";
			case 4:
				return "SHA512";
			case 5:
				return "MD2";
			case 6:
				return "MD4";
			case 7:
				return "MD5";
			case 8:
				return "MD5SHA1";
			case 9:
				return "RIPEMD160";
			default:
				return "";
			}
		}

		/// <summary>
		/// The secp k1 names map to descending ids 10 down to 7. The names curve25519 and curve448
		/// are not accepted here and raise 101 like any unknown name.
		/// </summary>
		private int GetCurveId(string name)
		{
			RBx curveName = new RBx();
			curveName.q(name);
			if (curveName.M("secp256r1"))
			{
				return 0;
			}
			if (curveName.M("secp384r1"))
			{
				return 1;
			}
			if (curveName.M("secp521r1"))
			{
				return 2;
			}
			if (curveName.M("ed25519"))
			{
				return 3;
			}
			if (curveName.M("ed448"))
			{
				return 4;
			}
			if (curveName.M("x25519"))
			{
				return 5;
			}
			if (curveName.M(RTC.X))
			{
				return 6;
			}
			if (curveName.M("secp256k1"))
			{
				return 10;
			}
			if (curveName.M("secp224k1"))
			{
				return 9;
			}
			if (curveName.M("secp192k1"))
			{
				return 8;
			}
			if (curveName.M("secp160k1"))
			{
				return 7;
			}
			throw new RBi(101, "Invalid key algorithm.");
		}

		/// <summary>
		/// Ids 3 and 5 both read back as curve25519, and 4 and 6 as curve448; unmapped ids give an
		/// empty string.
		/// </summary>
		private string GetCurveName()
		{
			int num = this.Eu();
			if (num == 0)
			{
				return "secp256r1";
			}
			if (num == 1)
			{
				return "secp384r1";
			}
			if (num == 2)
			{
				return "secp521r1";
			}
			if (num == 3 || num == 5)
			{
				return "curve25519";
			}
			if (num == 4 || num == 6)
			{
				return "curve448";
			}
			if (num == 10)
			{
				return "secp256k1";
			}
			if (num == 9)
			{
				return "secp224k1";
			}
			if (num == 8)
			{
				return "secp192k1";
			}
			if (num == 7)
			{
				return "secp160k1";
			}
			return "";
		}

		/// <summary>
		/// Stores value as text. When n() is at least 2 and both Az(0) and Az(1) pass RVi.g, the
		/// content is replaced with RVi.T's conversion of value, so a one-character value always
		/// stays text.
		/// </summary>
		private void DecodeInto(string value, RBx target)
		{
			target.q(value);
			if (target.n() >= 2 && RVi.g(target.Az(0)) && RVi.g(target.Az(1)))
			{
				target.w();
				RVi.T(value, target);
			}
		}

		/// <summary>
		/// True for curve ids 3 and 4 (ed25519, ed448) unless the Qt flag is on, in which case
		/// those curves take the hash path with a fixed hash.
		/// </summary>
		private bool IsPureEdDsa()
		{
			int num = this.Eu();
			return (num == 3 || num == 4) && !this.Qt();
		}

		/// <summary>
		/// QG, EncryptData and DecryptData all pass false, so they fail whenever RHH.lak is set.
		/// </summary>
		private void CheckFipsMode(bool allowed)
		{
			if (RHH.lak && !allowed)
			{
				throw new RBi(101, "This operation is not supported in FIPS compliance mode.");
			}
		}

		/// <summary>
		/// Accumulates counts and reports an integer percent capped at 100: 50 of 200 gives 25 and
		/// 1 of 3 gives 33, while totalBytes of 0 or -1 gives -1. Non-positive counts are ignored.
		/// </summary>
		public void dJ(long count)
		{
			if (count <= 0L)
			{
				return;
			}
			this.processedBytes += count;
			int percent = -1;
			if (this.totalBytes > 0L)
			{
				percent = (int)(this.processedBytes * 100L / this.totalBytes);
				if (percent > 100)
				{
					percent = 100;
				}
			}
			this.g(this.processedBytes, percent);
		}

		/// <summary>
		/// Dropped when no RVm was given to the constructor.
		/// </summary>
		public override void FG(int code, string message)
		{
			if (this.eventSink != null)
			{
				this.eventSink.E(code, message);
			}
		}

		public void g(long bytesProcessed, int percent)
		{
			if (this.eventSink != null)
			{
				this.eventSink.T(bytesProcessed, percent);
			}
		}
	}
}
