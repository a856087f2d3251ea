/*
 * Runs PGP encryption, signing, decryption and signature checks over one message, held as bytes in
 * data plus a header string in headers, and writes each result back into those same two fields.
 * Settings arrive through s(name, value) and the typed setters, and ConfigurePgp copies them onto
 * an Rfx component before every built-in operation. When MIME output is requested, R and ib wrap
 * their output as a two-part multipart/encrypted or multipart/signed body through ixO, and Kd and
 * KX take such a body apart again. Each operation branches on providerMode: O goes to the External
 * methods, which throw, and any other value goes to the built-in Rfx path. Key and progress events
 * from Rfx come back through the RfN methods and are passed on to the owner when it implements
 * RfN.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace talvoria
{
	internal sealed class izD : RHH, RfN
	{
		/// <summary>
		/// Selects the code path of every operation; it starts at hja, and ii refuses to set it to
		/// O.
		/// </summary>
		private int providerMode = izD.hja;

		public const int O = 0;

		public const int hja = 1;

		/// <summary>
		/// DecryptMessage and VerifyMessage reuse this shared component, and rm and AE read it;
		/// EncryptMessage and SignMessage each build a fresh one instead.
		/// </summary>
		private Rfx pgp;

		private string providerInfo = "";

		private string providerName = "IPWorksGISBPGPProvider";

		private System.Type externalProviderType;

		private object externalProvider;

		private bool validateParameters = true;

		private bool unquotedBoundary;

		private bool mimeFlag;

		private bool signHeaders;

		private bool verifyHeaders;

		private string headers = "";

		private bool keepPartHeaders = true;

		private bool encryptHeaders = true;

		private string homeDir = "";

		private string passphrase = "";

		private string userId = "";

		private string recipientUserId = "";

		private string signingAlgorithm = "sha256";

		private string encryptingAlgorithm = "";

		private string compressionMethod = "";

		private string dsaHashAlgorithm = "";

		/// <summary>
		/// Public key bytes; when this is non-empty, ConfigurePgp loads the keys from memory
		/// together with secretKeyData and ignores homeDir.
		/// </summary>
		private byte[] keyData;

		private byte[] secretKeyData;

		/// <summary>
		/// Message body that every operation reads and replaces; it starts as an empty array, not
		/// null.
		/// </summary>
		private byte[] data = new byte[0];

		private bool firstPgpFlag;

		private bool secondPgpFlag;

		/// <summary>
		/// Receives forwarded events; it stays null when the owner does not implement RfN, and
		/// events are then dropped.
		/// </summary>
		private RfN listener;

		private int pgpMode = 1;

		public izD(object owner, object context) : base((object)context)
		{
			this.providerInfo = "";
			// The component gets this object as its listener, so its events pass through rm and AE
			// here before they reach the owner.
			this.pgp = new Rfx((RfN)this, context);
			if (owner is RfN)
			{
				this.listener = (RfN)owner;
			}
		}

		public int K()
		{
			return this.pgpMode;
		}

		public void c(int value)
		{
			this.pgpMode = value;
			// The mode is pushed to the shared component at once, and ConfigurePgp pushes it again
			// to each component it configures.
			this.pgp.GT(this.pgpMode);
		}

		public byte[] X()
		{
			return this.keyData;
		}

		public void f(byte[] value)
		{
			this.keyData = value;
		}

		public byte[] f()
		{
			return this.secretKeyData;
		}

		public void X(byte[] value)
		{
			this.secretKeyData = value;
		}

		public byte[] v()
		{
			return this.data;
		}

		public void w(byte[] value)
		{
			this.data = value;
		}

		public string n()
		{
			return this.headers;
		}

		public void n(string value)
		{
			this.headers = value;
		}

		public void Y(string value)
		{
			this.providerName = value;
		}

		public void s(bool value)
		{
			this.unquotedBoundary = value;
		}

		public void J(bool value)
		{
			this.mimeFlag = value;
		}

		public bool J()
		{
			return this.keepPartHeaders;
		}

		public void z(bool value)
		{
			this.keepPartHeaders = value;
		}

		public bool L()
		{
			return this.encryptHeaders;
		}

		public void ir(bool value)
		{
			this.encryptHeaders = value;
		}

		public int q()
		{
			return this.providerMode;
		}

		public void ii(int value)
		{
			// Only zero, the O mode, is refused; any other number is stored without a check.
			if (value == 0)
			{
				throw new RBi(665, "It is not supported in the current platform.");
			}
			else
			{
				this.providerMode = value;
			}
		}

		public bool w()
		{
			return this.validateParameters;
		}

		public void ic(bool value)
		{
			this.validateParameters = value;
		}

		public bool g()
		{
			return this.signHeaders;
		}

		public void iE(bool value)
		{
			this.signHeaders = value;
		}

		public bool T()
		{
			return this.verifyHeaders;
		}

		public void @if(bool value)
		{
			this.verifyHeaders = value;
		}

		public bool a()
		{
			return this.firstPgpFlag;
		}

		public void iX(bool value)
		{
			this.firstPgpFlag = value;
		}

		public bool B()
		{
			return this.secondPgpFlag;
		}

		public void iG(bool value)
		{
			this.secondPgpFlag = value;
		}

		public void iw(string value)
		{
			// Throws whatever the value is.
			throw new RBi(665, "It is not supported in the current platform.");
		}

		public string z()
		{
			return this.providerInfo;
		}

		public void s(string name, string value)
		{
			// A null or blank name throws before any normalizing.
			if (name == null || name.Trim().Length == 0)
			{
				throw new RBi(665, "The PGP parameter name must not be empty.");
			}
			// Names are matched in lower case with outer spaces removed, so " UserID " selects
			// userId.
			name = name.ToLower(CultureInfo.InvariantCulture).Trim();
			// With validation on, only these fourteen names pass; some of them, such as timeout or
			// gpg-path, are accepted although no branch below stores them.
			if (this.validateParameters && !name.Equals("asciiarmor") && !name.Equals("homedir") && !name.Equals("userid") && !name.Equals("recipient-userid") && !name.Equals("passphrase") && !name.Equals("compressionmethod") && !name.Equals("encryptingalgorithm") && !name.Equals("signingalgorithm") && !name.Equals("signature") && !name.Equals("autoselectdsasignaturehashalgorithm") && !name.Equals("ensurevaliddsasignaturehashalgorithm") && !name.Equals("timeout") && !name.Equals("usetempfile") && !name.Equals("gpg-path"))
			{
				throw new RBi(665, "The PGP parameter name is invalid (" + name + ").");
			}
			// A zero from K selects the field, and the value is stored as given, without trimming.
			if (this.K(name, "homedir") == 0)
			{
				this.homeDir = value;
			}
			else if (this.K(name, "passphrase") == 0)
			{
				this.passphrase = value;
			}
			else if (this.K(name, "userid") == 0)
			{
				this.userId = value;
			}
			else if (this.K(name, "recipient-userid") == 0)
			{
				this.recipientUserId = value;
			}
			else if (this.K(name, "compressionmethod") == 0)
			{
				this.compressionMethod = value;
			}
			else if (this.K(name, "encryptingalgorithm") == 0)
			{
				this.encryptingAlgorithm = value;
			}
			else if (this.K(name, "signingalgorithm") == 0)
			{
				// Goes through @in, so aliases are mapped and an unknown algorithm throws.
				this.@in(value);
			}
			else if (this.K(name, "autoselectdsasignaturehashalgorithm") == 0)
			{
				// Both DSA hash names write the same field, so whichever is set last wins.
				this.dsaHashAlgorithm = value;
			}
			else if (this.K(name, "ensurevaliddsasignaturehashalgorithm") == 0)
			{
				this.dsaHashAlgorithm = value;
			}
			// In O mode the pair is also handed to SetExternalParameter.
			if (this.providerMode == izD.O)
			{
				this.SetExternalParameter(name, value);
			}
		}

		public void @in(string algorithm)
		{
			// Matching ignores case, and a null algorithm throws from ToLower.
			algorithm = algorithm.ToLower(CultureInfo.InvariantCulture);
			// sha1 is stored as pgp-sha1 but md5 stays md5, and ib prints the stored form, so
			// setting SHA1 gives micalg=pgp-sha1.
			if (algorithm.Equals("pgp-sha1"))
			{
				this.signingAlgorithm = "pgp-sha1";
			}
			else if (algorithm.Equals("sha1"))
			{
				this.signingAlgorithm = "pgp-sha1";
			}
			else if (algorithm.Equals("pgp-md5"))
			{
				this.signingAlgorithm = "pgp-md5";
			}
			else if (algorithm.Equals("md5"))
			{
				this.signingAlgorithm = "md5";
			}
			else if (algorithm.Equals("sha256"))
			{
				this.signingAlgorithm = "sha256";
			}
			else
			{
				// Any other name, sha512 for example, throws with code 202 and leaves the current
				// algorithm in place.
				throw new RBi(202, "Signing algorithm " + algorithm + " not recognized.");
			}
		}

		/// <summary>
		/// Strips the pgp- prefix from the hash name passed to the component: PGP-SHA1 becomes sha1
		/// and pgp-md5 becomes md5, while sha256 comes back unchanged in its original case.
		/// </summary>
		private static string NormalizeHashAlgorithm(string algorithm)
		{
			string lower = algorithm.ToLower(CultureInfo.InvariantCulture);
			if (lower.Equals("pgp-sha1"))
			{
				return "sha1";
			}
			else if (lower.Equals("pgp-md5"))
			{
				return "md5";
			}
			else
			{
				return algorithm;
			}
		}

		/// <summary>
		/// Splits a decrypted buffer back into headers and body at the position where buffer.z
		/// finds lag. The offset lands four bytes past the match, so a match at index 10 gives
		/// offset 14: headers come from RHz.HD of buffer.f(0, 12) and data from byte 14 on. With no
		/// match the offset is 0, headers become empty and data is taken from byte 0.
		/// </summary>
		protected internal void Ku()
		{
			RBV buffer = new RBV();
			buffer.I(this.data);
			int offset = buffer.z(izD.lag);
			offset = ((offset == -1) ? 0 : (offset + 4));
			if (offset >= 2)
			{
				this.headers = RHz.HD(buffer.f(0, offset - 2));
			}
			else
			{
				this.headers = "";
			}
			this.data = buffer.fo(offset);
		}

		/// <summary>
		/// Clears the message so that the next operation starts from empty data and headers.
		/// </summary>
		public void KK()
		{
			this.data = new byte[0];
			this.headers = "";
		}

		/// <summary>
		/// Encrypts data, signing it in the same pass when sign is true, and replaces data and
		/// headers with the result.
		/// </summary>
		public void R(bool asMime, bool sign)
		{
			RBV buffer = new RBV();
			// Headers are encrypted along with the body only for MIME output with encryptHeaders
			// on, joined by laf; Kd undoes this through Ku under the same two conditions.
			if (this.encryptHeaders && asMime)
			{
				buffer.U(RHz.Ho(this.headers));
				buffer.U(izD.laf);
			}
			buffer.U(this.data);
			byte[] content = buffer.h();
			// O mode goes to ExternalEncrypt, which throws; every other mode uses the built-in
			// component.
			byte[] result = (this.providerMode == izD.O) ? this.ExternalEncrypt(content, sign) : this.EncryptMessage(content, sign);
			if (asMime)
			{
				// The first part declares the protocol version and the second carries the
				// ciphertext; Kd later decrypts part index 1.
				ixO mime = new ixO(null, this);
				mime.Pv(false);
				mime.xE(this.unquotedBoundary);
				mime.xB(this.mimeFlag);
				mime.EW().T((object)new ixl("Content-Type: application/pgp-encrypted", 0, RHz.Hf("Version: 1\r\n")));
				mime.EW().T((object)new ixl("Content-Type: application/octet-stream", 0, result));
				mime.EB();
				this.data = mime.EG();
				// The new headers name the boundary that ixO chose, quoted unless unquotedBoundary
				// is set.
				this.headers = "Content-Type: multipart/encrypted; protocol=\"application/pgp-encrypted\"; boundary=" + (this.unquotedBoundary ? "" : "\"") + mime.EY() + (this.unquotedBoundary ? "" : "\"");
			}
			else
			{
				// Without MIME, headers stay unchanged and only data is replaced.
				this.data = RHz.B(result);
			}
		}

		/// <summary>
		/// Signs data and, when asMime is true, builds a multipart/signed body whose second part
		/// holds the signature.
		/// </summary>
		public void ib(bool asMime)
		{
			RBV buffer = new RBV();
			// Headers enter the signed bytes only when signHeaders is on, and KX rebuilds them
			// only when verifyHeaders is on, so the two flags have to match for the same bytes to
			// be checked.
			if (this.signHeaders && asMime)
			{
				buffer.U(RHz.Ho(this.headers));
				buffer.U(izD.laf);
			}
			buffer.U(this.data);
			byte[] content = buffer.h();
			byte[] signature = (this.providerMode == izD.O) ? this.ExternalSign(content) : this.SignMessage(content);
			if (asMime)
			{
				ixO mime = new ixO(null, this);
				mime.Pv(false);
				mime.xE(this.unquotedBoundary);
				mime.xB(this.mimeFlag);
				// With keepPartHeaders off, the first part carries empty headers, and KX then
				// rebuilds the checked bytes from those empty headers.
				if (this.keepPartHeaders)
				{
					mime.EW().T((object)new ixl(this.headers, 0, this.data));
				}
				else
				{
					ixl part = new ixl("", -1, this.data);
					part.M("");
					mime.EW().T((object)part);
				}
				mime.EW().T((object)new ixl("Content-Type: application/pgp-signature", 0, signature));
				mime.EB();
				this.data = mime.EG();
				// micalg shows signingAlgorithm as @in stored it, not the normalized name given to
				// the component, and izD.d is appended after the boundary.
				this.headers = "Content-Type: multipart/signed; protocol=\"application/pgp-signature\"; micalg=" + this.signingAlgorithm + "; boundary=" + (this.unquotedBoundary ? "" : "\"") + mime.EY() + (this.unquotedBoundary ? "" : "\"") + izD.d;
			}
			else
			{
				// Without MIME, only the signature bytes, passed through RHz.B, remain in data,
				// and headers stay as they were.
				this.data = RHz.B(signature);
			}
		}

		public void Kd()
		{
			byte[] content;
			// MIME input is recognized only by the word boundary appearing anywhere in the
			// headers, in any case.
			bool asMime = this.headers.ToLower(CultureInfo.InvariantCulture).IndexOf("boundary", StringComparison.Ordinal) != -1;
			if (!asMime)
			{
				content = this.data;
			}
			else
			{
				ixO mime = new ixO(null, this);
				mime.xE(this.unquotedBoundary);
				mime.xB(this.mimeFlag);
				mime.xd(this.headers);
				mime.xi(this.data);
				mime.R();
				// The ciphertext is taken from part index 1, the second part, which matches the
				// layout R writes.
				content = mime.xC(1).T();
			}
			byte[] result = (this.providerMode == izD.O) ? this.ExternalDecrypt(content) : this.DecryptMessage(content);
			this.data = result;
			// Headers are recovered from the plaintext only for a MIME body with encryptHeaders
			// on; otherwise they are cleared.
			if (this.encryptHeaders && asMime)
			{
				this.Ku();
			}
			else
			{
				this.headers = "";
			}
		}

		/// <summary>
		/// Checks a multipart/signed body and returns true on success; failures come out as
		/// exceptions, not as false.
		/// </summary>
		public bool KX()
		{
			byte[] signature = null;
			byte[] signedContent = null;
			try
			{
				ixO mime = new ixO(null, this);
				mime.xE(this.unquotedBoundary);
				mime.xB(this.mimeFlag);
				// This check runs inside the try, so this failure and every other one here is
				// rethrown as code 665 with the Unable to verify signature prefix.
				if (this.headers.ToLower(CultureInfo.InvariantCulture).IndexOf("application/pgp-signature", StringComparison.Ordinal) == -1)
				{
					throw new RBi(0, "Data is not PGP signed data.");
				}
				mime.xd(this.headers);
				mime.xi(this.data);
				mime.R();
				// data and headers are overwritten with the signed part before verification, so
				// they keep the unwrapped content even when a later step throws.
				this.data = mime.xC(0).T();
				this.headers = mime.xC(0).v();
				signature = mime.xC(1).T();
				if (mime.xC(1).J().ToLower(CultureInfo.InvariantCulture).IndexOf("application/pgp-signature", StringComparison.Ordinal) == -1)
				{
					throw new RBi(0, "Unable to find PGP signature.");
				}
				RBV buffer = new RBV();
				if (this.verifyHeaders)
				{
					buffer.U(RHz.Ho(this.headers));
					buffer.U(izD.laf);
				}
				buffer.U(this.data);
				signedContent = buffer.h();
			}
			catch (Exception ex)
			{
				// Unwraps reflection wrappers so that the message describes the innermost error.
				while (ex is TargetInvocationException)
				{
					ex = ex.InnerException;
				}
				string message = "Unable to verify signature: " + RBi.U(ex);
				throw new RBi(ex, 665, message);
			}
			// The test is inverted here: a non-O mode uses VerifyMessage and O uses
			// ExternalVerify, the same split as in the other operations.
			return (this.providerMode != izD.O) ? this.VerifyMessage(signature, signedContent) : this.ExternalVerify(signature, signedContent);
		}

		/// <summary>
		/// Every External method throws code 665, whatever its input.
		/// </summary>
		private byte[] ExternalEncrypt(byte[] content, bool sign)
		{
			throw new RBi(665, "It is not supported in the current platform.");
		}

		private byte[] ExternalSign(byte[] content)
		{
			throw new RBi(665, "It is not supported in the current platform.");
		}

		private byte[] ExternalDecrypt(byte[] content)
		{
			throw new RBi(665, "It is not supported in the current platform.");
		}

		private bool ExternalVerify(byte[] signature, byte[] content)
		{
			throw new RBi(665, "It is not supported in the current platform.");
		}

		private void SetExternalParameter(string name, string value)
		{
		}

		/// <summary>
		/// Returns at once unless in O mode, and in O mode throws errorText when no external
		/// provider type is set.
		/// </summary>
		private void CheckExternalProvider(string errorText)
		{
			if (this.providerMode != izD.O)
			{
				return;
			}
			if (this.externalProviderType == null)
			{
				throw new RBi(665, errorText);
			}
		}

		/// <summary>
		/// Copies the current settings onto a component before each built-in operation.
		/// </summary>
		private void ConfigurePgp(Rfx component)
		{
			// bu() runs first and the DSA hash default is then set to true; a non-empty
			// dsaHashAlgorithm written at the end replaces that default.
			component.bu();
			((RHH)component).M("AutoSelectDSASignatureHashAlgorithm=true");
			component.GT(this.pgpMode);
			Rfm signer;
			Rfm recipient;
			// Non-empty keyData takes priority, and both key objects are then built from the
			// in-memory bytes with the user filter *; otherwise both read from homeDir.
			if (this.keyData != null && this.keyData.Length != 0)
			{
				signer = new Rfm(this.keyData, this.secretKeyData, "*");
				recipient = new Rfm(this.keyData, this.secretKeyData, "*");
			}
			else
			{
				signer = new Rfm(this.homeDir);
				recipient = new Rfm(this.homeDir);
			}
			signer.L(this.passphrase);
			signer.w(this.userId);
			// The signer gets the passphrase and userId, and the single recipient object is added
			// to both the bp and bj lists.
			component.bF().Add((object)signer);
			recipient.w(this.recipientUserId);
			component.bp().Add((object)recipient);
			component.bj().Add((object)recipient);
			component.h(true);
			component.J(this.firstPgpFlag);
			component.U(this.secondPgpFlag);
			// Each optional setting is passed on only when RHz.Lx returns false for it, and the
			// signing algorithm goes through NormalizeHashAlgorithm first.
			if (!RHz.Lx(this.compressionMethod))
			{
				component.v(this.compressionMethod);
			}
			if (!RHz.Lx(this.encryptingAlgorithm))
			{
				component.M(this.encryptingAlgorithm);
			}
			if (!RHz.Lx(this.signingAlgorithm))
			{
				component.Ga(izD.NormalizeHashAlgorithm(this.signingAlgorithm));
			}
			if (!RHz.Lx(this.dsaHashAlgorithm))
			{
				((RHH)component).M("AutoSelectDSASignatureHashAlgorithm=" + this.dsaHashAlgorithm);
			}
		}

		private byte[] EncryptMessage(byte[] content, bool sign)
		{
			try
			{
				// A fresh component is made per call with base.r as its context, so encryption
				// never configures the shared pgp instance.
				Rfx component = new Rfx((RfN)this, (object)base.r);
				this.ConfigurePgp(component);
				component.Gh(content);
				// bN serves sign-and-encrypt and bH serves encrypt only; both work on the input
				// set through Gh, and the output comes from bd.
				if (sign)
				{
					component.bN();
				}
				else
				{
					component.bH();
				}
				return component.bd();
			}
			catch (Exception ex)
			{
				// The message names the failed operation, for example Failure to sign and encrypt
				// message: followed by the inner text.
				string message = "Failure to " + (sign ? "sign and encrypt" : "encrypt") + " message: " + RBi.U(ex);
				throw new RBi(ex, 665, message);
			}
		}

		private byte[] SignMessage(byte[] content)
		{
			try
			{
				Rfx component = new Rfx((RfN)this, (object)base.r);
				this.ConfigurePgp(component);
				component.Gh(content);
				// D(true) is set before bv on this fresh component; VerifyMessage sets the same
				// flag on the shared one.
				component.D(true);
				component.bv();
				return component.bd();
			}
			catch (Exception ex)
			{
				string message = "Unable to compute signature: " + RBi.U(ex);
				throw new RBi(ex, 665, message);
			}
		}

		private byte[] DecryptMessage(byte[] content)
		{
			try
			{
				// Reuses the shared pgp instance, so key events raised during decryption reach rm
				// and AE, which update this instance's key lists.
				this.ConfigurePgp(this.pgp);
				this.pgp.Gh(content);
				this.pgp.bx();
				return this.pgp.bd();
			}
			catch (Exception ex)
			{
				string message = "Unable to decrypt: " + RBi.U(ex);
				throw new RBi(ex, 665, message);
			}
		}

		private bool VerifyMessage(byte[] signature, byte[] content)
		{
			try
			{
				this.ConfigurePgp(this.pgp);
				// The signature goes to the component as the DetachedSignatureData setting, built
				// through RHz.h(8, ...) and RHz.HB, while the signed bytes go in through Gh.
				string setting = "DetachedSignatureData=" + RHz.HB(RHz.h(8, signature));
				((RHH)this.pgp).M(setting);
				this.pgp.D(true);
				this.pgp.Gh(content);
				this.pgp.bc();
				// True is returned only when bc returns normally; any failure throws instead.
				return true;
			}
			catch (Exception ex)
			{
				string message = "Unable to decrypt: " + RBi.U(ex);
				throw new RBi(ex, 665, message);
			}
		}

		public void AO(string text, string detail, string[] items)
		{
			// Each forwarding method passes its event on only when a listener exists.
			if (this.listener != null)
			{
				this.listener.AO(text, detail, items);
			}
		}

		public void rm(string keyUserId, string keyId)
		{
			// When no userId was configured, the user id reported by the event is written into the
			// first signing key of the shared instance.
			if (RHz.Lx(this.userId) && this.pgp.bF().T() > 0)
			{
				((Rfm)this.pgp.bF().s(0)).w(keyUserId);
			}
			if (this.listener != null)
			{
				this.listener.rm(keyUserId, keyId);
			}
		}

		public void AE(string keyUserId, string keyId, string detail)
		{
			// The recipient follows the same rule: without recipientUserId, the first entry of the
			// bj list takes the reported id.
			if (RHz.Lx(this.recipientUserId) && this.pgp.bj().T() > 0)
			{
				((Rfm)this.pgp.bj().s(0)).w(keyUserId);
			}
			if (this.listener != null)
			{
				this.listener.AE(keyUserId, keyId, detail);
			}
		}

		public void rG(string text, int code)
		{
			if (this.listener != null)
			{
				this.listener.rG(text, code);
			}
		}

		public void WH(string text)
		{
			if (this.listener != null)
			{
				this.listener.WH(text);
			}
		}

		public void Wy(long bytesProcessed, int percentDone, int operation, bool[] cancel)
		{
			if (this.listener != null)
			{
				// The cancel array is handed over as the same reference, so a value the owner sets
				// in it is visible to the caller.
				this.listener.Wy(bytesProcessed, percentDone, operation, cancel);
			}
		}
	}
}
