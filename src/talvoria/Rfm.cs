/*
 * Wraps one OpenPGP-style key that may hold a public half, a secret half or both, and exposes its
 * properties, export, signing, certification and key-editing operations. Loading always goes the
 * same way: store the user id filter, build a fresh keyring with ov, load files or bytes into it,
 * look the filter up with dM, and copy the found entry's two halves in with CopyKeysFrom, throwing
 * error 114 when nothing matches. Most getters return an empty or zero value when neither half is
 * loaded. Edits run on the secret half first and are then mirrored onto the public half, or a new
 * public half is attached.
 */
using System;
namespace talvoria
{
	internal sealed class Rfm : RBk
	{
		/// <summary>
		/// Either half may be null; oF is true only when both this field and secretKey are null.
		/// </summary>
		private RNs publicKey;
		private RNs secretKey;
		/// <summary>
		/// Created by ov on every load and kept afterwards, so w, JG and the signer lookups in oT
		/// can search it again.
		/// </summary>
		private RNi keyring;
		/// <summary>
		/// Optional; when set it receives status text, listing callbacks and user id changes (see w
		/// and NotifyStatus).
		/// </summary>
		private RfU monitor;
		/// <summary>
		/// When set, Jk asks it for the passphrase instead of using the stored one.
		/// </summary>
		private Rfl passphraseProvider;
		private RBx passphrase = new RBx();
		private RBx userIdFilter = new RBx();
		/// <summary>
		/// Reused by p for every dump, so each call overwrites the text the previous call built.
		/// </summary>
		private RBx dump = new RBx();
		/// <summary>
		/// Leaves the key empty, so getters return their empty or zero values until a load or the
		/// static s factory fills it.
		/// </summary>
		public Rfm()
		{
			publicKey = null;
			secretKey = null;
			keyring = null;
			monitor = null;
			passphraseProvider = null;
		}
		/// <summary>
		/// The "*" filter passes through to dM as the lookup id, and the default ring names are
		/// "pubring.gpg" and "secring.gpg".
		/// </summary>
		public Rfm(string path) : this(path, "*")
		{
		}
		public Rfm(byte[] data) : this(data, "*")
		{
		}
		public Rfm(string path, string userId)
		{
			this.f(path, "pubring.gpg", "secring.gpg", userId);
		}
		public Rfm(string path, string publicRing, string secretRing, string userId)
		{
			this.f(path, publicRing, secretRing, userId);
		}
		public Rfm(byte[] data, string userId)
		{
			this.s(data, data.Length, userId);
		}
		public Rfm(byte[] publicData, byte[] secretData, string userId)
		{
			// A null array becomes length 0 here, so either ring may be omitted.
			this.f(publicData, ((publicData == null) ? 0 : publicData.Length), secretData, ((secretData == null) ? 0 : secretData.Length), userId);
		}
		/// <summary>
		/// Resets the filter and keyring before loading, so a second call replaces both halves
		/// instead of merging with earlier ones.
		/// </summary>
		public void f(string path, string publicRing, string secretRing, string userId)
		{
			this.userIdFilter.q(userId);
			this.ov();
			this.I(path, publicRing, secretRing);
			// Throws 114 when the lookup returns null; the current halves are left unchanged in
			// that case.
			talvoria.Rfm found = this.dM(userId);
			if (found == null)
			{
				throw new talvoria.RBi(114, talvoria.RwY.It(114));
			}
			this.CopyKeysFrom(found);
		}
		public void s(byte[] data, int length, string userId)
		{
			this.userIdFilter.q(userId);
			this.ov();
			this.c(data, length);
			talvoria.Rfm found = this.dM(userId);
			if (found == null)
			{
				throw new talvoria.RBi(114, talvoria.RwY.It(114));
			}
			this.CopyKeysFrom(found);
		}
		public void f(byte[] publicData, int publicLength, byte[] secretData, int secretLength, string userId)
		{
			this.userIdFilter.q(userId);
			this.ov();
			this.o(publicData, publicLength, secretData, secretLength);
			talvoria.Rfm found = this.dM(userId);
			if (found == null)
			{
				throw new talvoria.RBi(114, talvoria.RwY.It(114));
			}
			this.CopyKeysFrom(found);
		}
		public string o()
		{
			return this.userIdFilter.f();
		}
		public string B()
		{
			// The oF guard keeps GetKey from throwing 508 on an empty key; the guarded getters
			// that follow use the same pattern.
			if (this.oF())
			{
				return "";
			}
			// Passing true makes GetKey return the secret half when one is loaded, and the public
			// half otherwise.
			return this.GetKey(true).L();
		}
		public string p()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.T(buffer);
			return buffer.f();
		}
		public void T(talvoria.RBx output)
		{
			if (this.oF())
			{
				return;
			}
			this.GetKey(true).U(output);
		}
		public string q()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.J(buffer);
			return buffer.f();
		}
		public void J(talvoria.RBx output)
		{
			if (this.oF())
			{
				return;
			}
			this.GetKey(true).Y(output);
		}
		public string T()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.M(buffer);
			return buffer.f();
		}
		public void M(talvoria.RBx output)
		{
			if (this.oF())
			{
				return;
			}
			this.GetKey(true).q(output);
		}
		public string h()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.Y(buffer);
			return buffer.f();
		}
		public void Y(talvoria.RBx output)
		{
			if (this.oF())
			{
				return;
			}
			// The key id is built in a scratch buffer and run through RwY.g before being appended,
			// so output receives only the processed text.
			talvoria.RBx keyId = new talvoria.RBx();
			this.GetKey(true).p(keyId);
			talvoria.RwY.g(keyId);
			output.B(keyId.f(), keyId.n());
		}
		public string v()
		{
			return this.passphrase.f();
		}
		public void L(string value)
		{
			this.passphrase.q(value);
		}
		public string w()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.s(buffer);
			return buffer.f();
		}
		public void s(talvoria.RBx output)
		{
			if (this.oF())
			{
				return;
			}
			this.GetKey(true).n(output);
		}
		public string L()
		{
			if (this.oF())
			{
				return "";
			}
			return this.GetKey(true).X();
		}
		public int s()
		{
			if (this.oF())
			{
				return 0;
			}
			return this.GetKey(true).v();
		}
		public int z()
		{
			if (this.oF())
			{
				return 0;
			}
			return this.GetKey(true).a();
		}
		/// <summary>
		/// Reports only whether the secret field is set; it says nothing about whether a passphrase
		/// will unlock it.
		/// </summary>
		public bool yo()
		{
			return this.secretKey != null;
		}
		public bool yB()
		{
			return this.publicKey != null;
		}
		/// <summary>
		/// False when no public half is loaded, even if a secret half is present, because this
		/// reads the field directly and not through oh.
		/// </summary>
		public bool yp()
		{
			return this.publicKey != null && this.publicKey.o();
		}
		public string yq()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.n(buffer);
			return buffer.f();
		}
		public void n(talvoria.RBx output)
		{
			if (this.oF())
			{
				return;
			}
			// Formats the number returned by yh, so the text follows the same secret-first choice
			// of half.
			talvoria.RwY.Iu(this.yh(), output);
		}
		public int yT()
		{
			if (this.oF())
			{
				return 0;
			}
			return this.GetKey(true).M(false);
		}
		public int yh()
		{
			if (this.oF())
			{
				return 0;
			}
			return this.GetKey(true).p();
		}
		public int yv()
		{
			if (this.oF())
			{
				return 0;
			}
			// Passing false makes GetKey prefer the public half here, unlike the secret-first
			// getters above.
			return this.GetKey(false).TE();
		}
		public string yw()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.v(buffer);
			return buffer.f();
		}
		public void v(talvoria.RBx output)
		{
			if (this.oF())
			{
				return;
			}
			this.GetKey(true).L(output);
		}
		/// <summary>
		/// With a monitor attached, the new user id is only handed to it and the loaded halves stay
		/// as they are; with neither a monitor nor a keyring, the call does nothing.
		/// </summary>
		public void w(string userId)
		{
			if (this.monitor != null)
			{
				this.monitor.uH(userId);
				return;
			}
			if (this.keyring != null)
			{
				// Updates the filter before the lookup, so the filter changes even when the lookup
				// fails and 114 is thrown.
				this.userIdFilter.q(userId);
				talvoria.Rfm found = this.dM(userId);
				if (found == null)
				{
					throw new talvoria.RBi(114, talvoria.RwY.It(114));
				}
				this.CopyKeysFrom(found);
			}
		}
		public string yL()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.h(buffer);
			return buffer.f();
		}
		public void h(talvoria.RBx output)
		{
			// Goes through oh, so when only a secret half is loaded a public half is built from it
			// before export.
			if (!this.yB() && !this.yo())
			{
				return;
			}
			talvoria.RBx raw = new talvoria.RBx();
			talvoria.RNs.R(this.oh(), raw);
			// The last argument selects the block kind: 1 here for the public half, and 2 in c for
			// the secret half.
			talvoria.RfT.U(output, raw.X(), raw.n(), 1);
		}
		public string ys()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.c(buffer);
			return buffer.f();
		}
		public void c(talvoria.RBx output)
		{
			if (!this.yo())
			{
				return;
			}
			talvoria.RBx raw = new talvoria.RBx();
			talvoria.RNs.R(this.oE(), raw);
			talvoria.RfT.U(output, raw.X(), raw.n(), 2);
		}
		public byte[] yz()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.JT(buffer);
			return buffer.X();
		}
		/// <summary>
		/// Writes the public half first, then the secret half. When neither is loaded it returns
		/// early and output is left untouched.
		/// </summary>
		public void JT(talvoria.RBx output)
		{
			talvoria.RCi keys = new talvoria.RCi();
			if (this.yB())
			{
				keys.Add(this.oh());
			}
			if (this.yo())
			{
				keys.Add(this.oE());
			}
			if (keys.T() <= 0)
			{
				return;
			}
			talvoria.RNs.L(keys, output);
		}
		public void JJ(byte[] data)
		{
			this.e(data, 0, (data == null) ? 0 : data.Length);
		}
		public void e(byte[] data, int offset, int length)
		{
			// Returns silently on a null array or a length of zero or less, keeping the current
			// halves.
			if (data == null || length <= 0)
			{
				return;
			}
			this.userIdFilter.q("*");
			this.ov();
			// Only the slice starting at offset is handed on, together with the same length.
			this.c(talvoria.RHz.D(data, offset, length), length);
			talvoria.Rfm found = this.dM("*");
			if (found == null)
			{
				throw new talvoria.RBi(114, talvoria.RwY.It(114));
			}
			this.CopyKeysFrom(found);
		}
		public void Jd(talvoria.RBx output)
		{
			// Jd, JM, JY and oG have no oF guard, so on an empty key GetKey throws 508.
			this.GetKey(true).K(output);
		}
		public void JM(talvoria.RBx output)
		{
			this.GetKey(true).c(output);
		}
		public void JY(talvoria.RBx output)
		{
			this.GetKey(true).B(output);
		}
		public bool oG()
		{
			return this.GetKey(false).TT();
		}
		public string oy()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.Jx(buffer);
			return buffer.f();
		}
		public void Jx(talvoria.RBx output)
		{
			if (this.oF())
			{
				return;
			}
			this.GetKey(false).g(output);
		}
		public int oo()
		{
			if (this.oF())
			{
				return 0;
			}
			return this.GetKey(false).Tc();
		}
		public string oB()
		{
			talvoria.RBx buffer = new talvoria.RBx();
			this.JO(buffer);
			return buffer.f();
		}
		public void JO(talvoria.RBx output)
		{
			if (this.oF())
			{
				return;
			}
			this.GetKey(false).T(output);
		}
		public bool oF()
		{
			return this.secretKey == null && this.publicKey == null;
		}
		/// <summary>
		/// Drops both halves, the keyring, the monitor and the passphrase provider, and clears the
		/// passphrase and dump buffers, leaving the object as the parameterless constructor does.
		/// </summary>
		public void op()
		{
			this.publicKey = null;
			this.secretKey = null;
			this.keyring = null;
			this.monitor = null;
			this.passphraseProvider = null;
			this.passphrase.w();
			this.dump.w();
		}
		/// <summary>
		/// PrepareKeys runs before the availability check, here and in every other key operation
		/// below.
		/// </summary>
		public void f(byte kind, talvoria.RNG packet, int keySelection)
		{
			this.PrepareKeys();
			if (!this.yo())
			{
				throw new talvoria.RBi(114, "The secret key is not available in the current key.");
			}
			// With keySelection 99 the stored filter is passed on as the user id; any other value
			// passes "*".
			this.oE().J(kind, packet, this.GetSelectedUserId(keySelection), keySelection);
		}
		public void g(System.Security.Cryptography.HashAlgorithm hashAlgorithm, byte signatureType, talvoria.RNl signature, int keySelection, bool option)
		{
			this.PrepareKeys();
			// A null hash algorithm returns without signing and without error, before the secret
			// half is checked.
			if (hashAlgorithm == null)
			{
				return;
			}
			if (!this.yo())
			{
				throw new talvoria.RBi(114, "The secret key is not available in the current key.");
			}
			talvoria.RBx unlockedPassphrase = new talvoria.RBx();
			this.Jk(unlockedPassphrase);
			// Jk resolves the passphrase first; it may ask the provider, and Jk passes the answer
			// on to the secret half.
			this.oE().a(hashAlgorithm, signatureType, unlockedPassphrase.f(), signature, this.GetSelectedUserId(keySelection), keySelection, option);
		}
		public bool w(talvoria.RNl signature, string userId, System.Security.Cryptography.HashAlgorithm hashAlgorithm)
		{
			this.PrepareKeys();
			// Null input gives false instead of an exception; a key with no half at all throws
			// 114.
			if (signature == null || hashAlgorithm == null)
			{
				return false;
			}
			if (!this.yB() && !this.yo())
			{
				throw new talvoria.RBi(114, "The public key is not available in the current key.");
			}
			// Verification always runs against the public half, which oh builds from the secret
			// half when only that one is loaded.
			return this.oh().v(signature, userId, hashAlgorithm);
		}
		internal talvoria.Rfm JG(string userId)
		{
			// Returns null when no keyring has been loaded, instead of the 508 that dM would
			// throw.
			if (this.keyring == null)
			{
				return null;
			}
			return this.dM(userId);
		}
		internal void JA(talvoria.RNP packet)
		{
			this.PrepareKeys();
			if (packet == null)
			{
				return;
			}
			if (!this.yo())
			{
				throw new talvoria.RBi(114, "The secret key is not available in the current key.");
			}
			talvoria.RBx unlockedPassphrase = new talvoria.RBx();
			this.Jk(unlockedPassphrase);
			this.oE().U(packet, unlockedPassphrase.f());
		}
		internal void q(talvoria.RNP packet, int keySelection)
		{
			this.PrepareKeys();
			if (packet == null)
			{
				return;
			}
			if (!this.yB() && !this.yo())
			{
				throw new talvoria.RBi(114, "The public key is not available in the current key.");
			}
			this.oh().L(packet, this.GetSelectedUserId(keySelection), keySelection);
		}
		/// <summary>
		/// The issuer's passphrase comes from the issuer's own Jk, so the issuer's provider or
		/// stored passphrase is used, not this key's.
		/// </summary>
		internal void X(string userId, talvoria.Rfm issuer, byte signatureType, int keySelection)
		{
			this.PrepareKeys();
			if (!issuer.yo())
			{
				throw new talvoria.RBi(114, "The secret key is not available in the issuer key.");
			}
			talvoria.RBx issuerPassphrase = new talvoria.RBx();
			issuer.Jk(issuerPassphrase);
			string selectedUserId = this.GetSelectedUserId(keySelection);
			if (this.yB())
			{
				this.oh().a(issuer.oE(), issuerPassphrase.f(), signatureType, userId, selectedUserId, keySelection);
			}
			if (this.yo())
			{
				this.oE().a(issuer.oE(), issuerPassphrase.f(), signatureType, userId, selectedUserId, keySelection);
				// When only a secret half exists, a fresh public half is attached and handed to
				// the secret half's f, so both halves exist afterwards; the methods below follow
				// the same pattern.
				if (!this.yB())
				{
					talvoria.RNs newPublicKey = new talvoria.RNs();
					this.Js(newPublicKey);
					this.oE().f(this.oh());
				}
			}
		}
		/// <summary>
		/// Needs a monitor, else throws 508. For each subkey of the secret-first half it sends the
		/// monitor one record with the algorithm name, the creation time as "dd-MMM-yyyy HH:mm:ss"
		/// and an expiry text built from z() and the creation time.
		/// </summary>
		internal void oq()
		{
			this.PrepareKeys();
			if (this.monitor == null)
			{
				throw new talvoria.RBi(508, "No UserIdSetMonitor, should not happen!");
			}
			talvoria.RBx createdText = new talvoria.RBx();
			talvoria.RBx expiresText = new talvoria.RBx();
			talvoria.RBx algorithmText = new talvoria.RBx();
			talvoria.RCi subkeys = this.GetKey(true).Tb();
			for (int i = 0; i < subkeys.T(); i++)
			{
				talvoria.RfB subkey = (talvoria.RfB)subkeys.s(i);
				long creationTime = subkey.s();
				// The three text buffers are shared across iterations, so they are cleared before
				// each subkey is formatted.
				createdText.w();
				expiresText.w();
				algorithmText.w();
				talvoria.RwY.Iu(subkey.p(), algorithmText);
				talvoria.RwY.NL(creationTime, "dd-MMM-yyyy HH:mm:ss", createdText);
				talvoria.RwY.NI(subkey.z(), creationTime, expiresText);
				this.monitor.Z(subkey.T(), subkey.h(), talvoria.RwY.wJ(subkey.w()), subkey.L(), subkey.v(), subkey.p(), algorithmText.f(), createdText.f(), expiresText.f(), subkey.yo());
			}
		}
		/// <summary>
		/// Needs a monitor, else throws 508. It reports direct signatures and then each user id
		/// with its signatures, setting a status on each signature from the signer lookup and
		/// verification.
		/// </summary>
		internal void oT()
		{
			this.PrepareKeys();
			if (this.monitor == null)
			{
				throw new talvoria.RBi(508, "No UserIdSetMonitor, should not happen!");
			}
			talvoria.RBx dateText = new talvoria.RBx();
			talvoria.RBx userIdText = new talvoria.RBx();
			talvoria.RBx keyIdText = new talvoria.RBx();
			talvoria.RBx signerText = new talvoria.RBx();
			talvoria.RNs key = this.GetKey(false);
			talvoria.RCi directSignatures = key.Tj();
			for (int i = 0; i < directSignatures.T(); i++)
			{
				userIdText.w();
				keyIdText.w();
				talvoria.Rfz signature = (talvoria.Rfz)directSignatures.s(i);
				// The monitor is asked for the signer first; the keyring is searched only when the
				// monitor returns null and a keyring exists.
				talvoria.Rfm signer = this.monitor.ub(signature.R());
				if (signer == null && this.keyring != null)
				{
					signer = this.dM(signature.R());
				}
				if (signer == null)
				{
					keyIdText.q(signature.R());
					// Status 3 marks a signature whose signer was found neither by the monitor nor
					// in the keyring.
					signature.D(3);
				}
				else
				{
					signer.v(userIdText);
					signer.M(keyIdText);
					signerText.q(signer.B());
					// Signature types 2 and 4 keep their current status; other types are verified,
					// giving status 2 when the check returns true and 1 when it returns false.
					if (signature.T() != 2 && signature.T() != 4)
					{
						talvoria.RNl signaturePacket = signature.L();
						talvoria.RNO signedPacket = signature.Y();
						if (this.oh().p(signer.oh(), signaturePacket, (talvoria.RNT)signedPacket))
						{
							signature.D(2);
						}
						else
						{
							signature.D(1);
						}
					}
				}
				dateText.w();
				talvoria.RwY.NL(signature.v(), "dd-MMM-yyyy HH:mm:ss", dateText);
				this.v(userIdText);
				this.monitor.G(userIdText.f(), keyIdText.f(), userIdText.f(), talvoria.RwY.wJ(signature.K()), signerText.f(), talvoria.RwY.wu(signature.h()), dateText.f(), signature.s(), signature.T());
			}
			talvoria.RCi userIds = key.TN();
			for (int i = 0; i < userIds.T(); i++)
			{
				talvoria.RfH userIdEntry = (talvoria.RfH)userIds.s(i);
				string userIdName = userIdEntry.w();
				// When M() is true, an extra record is sent using this key's own id and user id
				// text, with the fixed values 19 and 2.
				if (userIdEntry.M())
				{
					keyIdText.w();
					this.Y(keyIdText);
					userIdText.w();
					this.v(userIdText);
					dateText.w();
					talvoria.RwY.NL(userIdEntry.e(), "dd-MMM-yyyy HH:mm:ss", dateText);
					this.monitor.G(userIdName, keyIdText.f(), userIdText.f(), talvoria.RwY.wJ(userIdEntry.s()), key.L(), talvoria.RwY.wu(userIdEntry.h()), dateText.f(), 19, 2);
				}
				for (int k = 0; k < userIdEntry.K(); k++)
				{
					// Only entries whose w(k) is 0 are resolved and verified, using the same 3, 2
					// and 1 statuses as above; every entry is still reported to the monitor.
					if (userIdEntry.w(k) == 0)
					{
						talvoria.Rfm signer = this.monitor.ub(userIdEntry.h(k));
						if (signer == null && this.keyring != null)
						{
							signer = this.dM(userIdEntry.h(k));
						}
						if (signer == null)
						{
							userIdEntry.f(k, 3);
						}
						else
						{
							talvoria.RNl signaturePacket = userIdEntry.v(k);
							talvoria.RNk userIdPacket = userIdEntry.I();
							if (this.oh().p(signer.oh(), signaturePacket, (talvoria.RNT)userIdPacket))
							{
								userIdEntry.f(k, 2);
							}
							else
							{
								userIdEntry.f(k, 1);
							}
							signerText.q(signer.B());
							userIdText.w();
							signer.v(userIdText);
							userIdEntry.n(k, userIdText.f());
						}
					}
					dateText.w();
					talvoria.RwY.NL(userIdEntry.JT(k), "dd-MMM-yyyy HH:mm:ss", dateText);
					this.monitor.G(userIdName, userIdEntry.h(k), userIdEntry.c(k), talvoria.RwY.wJ(userIdEntry.Jd(k)), signerText.f(), talvoria.RwY.wu(userIdEntry.JM(k)), dateText.f(), userIdEntry.JJ(k), userIdEntry.w(k));
				}
			}
		}
		/// <summary>
		/// The current public field, which may be null, is passed to the secret half's a; a public
		/// half is attached afterwards only if none existed.
		/// </summary>
		internal void D(string keyType, string keyParameters, int keySize, int keyFlags, uint expiresIn, byte options)
		{
			this.PrepareKeys();
			if (!this.yo())
			{
				throw new talvoria.RBi(114, "The secret key is not available in the current key.");
			}
			talvoria.RBx unlockedPassphrase = new talvoria.RBx();
			this.Jk(unlockedPassphrase);
			this.oE().a(unlockedPassphrase.f(), keyType, keyParameters, keySize, keyFlags, expiresIn, options, this.publicKey);
			if (!this.yB())
			{
				talvoria.RNs newPublicKey = new talvoria.RNs();
				this.Js(newPublicKey);
				this.oE().f(this.oh());
			}
		}
		internal void JL(uint seconds)
		{
			talvoria.RBx message = new talvoria.RBx();
			this.PrepareKeys();
			// The status message is sent before the secret-half check, so it is sent even when the
			// call then throws 114.
			message.q("Changing expiration time to \"");
			message.U(seconds);
			message.f(" sec\"");
			this.NotifyStatus(message.f());
			if (!this.yo())
			{
				throw new talvoria.RBi(114, "The secret key is not available in the current key.");
			}
			talvoria.RBx unlockedPassphrase = new talvoria.RBx();
			this.Jk(unlockedPassphrase);
			// The secret half's o receives the secret half itself as the signing key, and so does
			// the public half's o when one exists.
			this.oE().o(this.oE(), unlockedPassphrase.f(), seconds);
			if (this.yB())
			{
				this.oh().o(this.oE(), unlockedPassphrase.f(), seconds);
			}
			else
			{
				talvoria.RNs newPublicKey = new talvoria.RNs();
				this.Js(newPublicKey);
				this.oE().f(this.oh());
			}
			this.NotifyStatus("The expiration time is changed");
		}
		internal void D(string userId, byte signatureType)
		{
			this.PrepareKeys();
			if (!this.yo())
			{
				throw new talvoria.RBi(114, "The secret key is not available in the current key.");
			}
			// A user id that RwY.II rejects throws 121, after the secret-half check and before the
			// passphrase is resolved.
			if (!talvoria.RwY.II(userId))
			{
				throw new talvoria.RBi(121, talvoria.RwY.It(121));
			}
			talvoria.RBx unlockedPassphrase = new talvoria.RBx();
			this.Jk(unlockedPassphrase);
			this.oE().n(this.oE(), unlockedPassphrase.f(), signatureType, userId);
			if (this.yB())
			{
				this.oh().n(this.oE(), unlockedPassphrase.f(), signatureType, userId);
				return;
			}
			talvoria.RNs newPublicKey = new talvoria.RNs();
			this.Js(newPublicKey);
			this.oE().f(this.oh());
		}
		internal void c(talvoria.Rfm revoker, bool sensitive, byte signatureType, int keySelection)
		{
			talvoria.RBx revokerFingerprint = new talvoria.RBx();
			this.PrepareKeys();
			// The revoker's halves are prepared too, because its M text is read before this key's
			// secret half is checked.
			revoker.PrepareKeys();
			revoker.M(revokerFingerprint);
			if (!this.yo())
			{
				throw new talvoria.RBi(114, "The secret key is not available in the current key.");
			}
			// Throws 114 when the secret half's IU already returns true for the revoker's text, so
			// the same revoker is not added twice.
			if (this.oE().IU(revokerFingerprint.f()))
			{
				throw new talvoria.RBi(114, "This key has already been designated as a revoker");
			}
			talvoria.RBx unlockedPassphrase = new talvoria.RBx();
			string selectedUserId = this.GetSelectedUserId(keySelection);
			this.Jk(unlockedPassphrase);
			this.oE().I(this.oE(), unlockedPassphrase.f(), signatureType, revokerFingerprint.f(), sensitive, selectedUserId, keySelection);
			if (this.yB())
			{
				this.oh().I(this.oE(), unlockedPassphrase.f(), signatureType, revokerFingerprint.f(), sensitive, selectedUserId, keySelection);
				return;
			}
			talvoria.RNs newPublicKey = new talvoria.RNs();
			this.Js(newPublicKey);
			this.oE().f(this.oh());
		}
		internal void JE(talvoria.Rfm revocationKey)
		{
			// Throws 508 unless the given key has a public half and that half's o returns true.
			if (!revocationKey.yp() || !revocationKey.yB())
			{
				throw new talvoria.RBi(508, "Not revocation cert key, should not happen!");
			}
			// IA is applied to each half this key holds, with the given key's public half as the
			// argument.
			if (this.yB())
			{
				this.publicKey.IA(revocationKey.oh());
			}
			if (this.yo())
			{
				this.secretKey.IA(revocationKey.oh());
			}
		}
		internal void f(talvoria.Rfm signer, string userId, byte signatureType, int level, string pattern, int keySelection)
		{
			this.PrepareKeys();
			// Both keys are prepared; the signer must hold a secret half, and its own Jk supplies
			// the passphrase.
			signer.PrepareKeys();
			if (!signer.yo())
			{
				throw new talvoria.RBi(114, "The secret key is not available in the current key.");
			}
			talvoria.RBx signerPassphrase = new talvoria.RBx();
			signer.Jk(signerPassphrase);
			string selectedUserId = this.GetSelectedUserId(keySelection);
			if (this.yB())
			{
				this.oh().I(signer.oE(), signerPassphrase.f(), userId, signatureType, level, pattern, selectedUserId, keySelection);
			}
			if (this.yo())
			{
				this.oE().I(signer.oE(), signerPassphrase.f(), userId, signatureType, level, pattern, selectedUserId, keySelection);
				if (!this.yB())
				{
					talvoria.RNs newPublicKey = new talvoria.RNs();
					this.Js(newPublicKey);
					this.oE().f(this.oh());
				}
			}
		}
		internal void f(string keyId, talvoria.RBx output)
		{
			// Throws 508 unless either half's IV returns true for keyId; the output then always
			// comes from the public half.
			if (!this.Ji(keyId))
			{
				throw new talvoria.RBi(508, "Cannot generate revocation cert, should not happen!");
			}
			this.oh().p(keyId, output);
		}
		internal void n(string newPassphrase, bool option)
		{
			this.PrepareKeys();
			// An empty status message is sent first, before the secret-half check.
			this.NotifyStatus("");
			if (!this.yo())
			{
				throw new talvoria.RBi(114, "The secret key is not available in the current key.");
			}
			talvoria.RBx unlockedPassphrase = new talvoria.RBx();
			this.Jk(unlockedPassphrase);
			this.oE().I(unlockedPassphrase.f(), newPassphrase, option);
			this.NotifyStatus("The passphrase is changed");
		}
		/// <summary>
		/// With a provider, the stored passphrase is offered as the default in a one-element array
		/// that the provider may replace; whatever is in the array afterwards goes to the secret
		/// half's II and into output. Without a provider the stored passphrase is used as it is.
		/// </summary>
		internal void Jk(talvoria.RBx output)
		{
			this.PrepareKeys();
			if (this.passphraseProvider != null)
			{
				output.q(this.v());
				string[] answer = new string[]
				{
					output.f()
				};
				talvoria.RBx userIdText = new talvoria.RBx();
				talvoria.RBx keyIdText = new talvoria.RBx();
				this.v(userIdText);
				this.Y(keyIdText);
				this.passphraseProvider.QA(userIdText.f(), keyIdText.f(), answer);
				this.oE().II(answer[0]);
				output.q(answer[0]);
				return;
			}
			this.oE().II(this.v());
			output.q(this.v());
		}
		/// <summary>
		/// True only when a secret half exists and its II returns without throwing for candidate;
		/// any exception counts as false.
		/// </summary>
		internal bool Ju(string candidate)
		{
			this.PrepareKeys();
			if (this.oE() == null)
			{
				return false;
			}
			try
			{
				this.oE().II(candidate);
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Builds the public half on demand: when only a secret half exists, a new object is stored
		/// and handed to the secret half's f. Later calls return that same stored object.
		/// </summary>
		internal talvoria.RNs oh()
		{
			if (this.publicKey == null && this.yo())
			{
				this.publicKey = new talvoria.RNs();
				this.oE().f(this.publicKey);
			}
			return this.publicKey;
		}
		internal void Js(talvoria.RNs key)
		{
			this.publicKey = key;
		}
		internal talvoria.RNs oE()
		{
			return this.secretKey;
		}
		internal void Jn(talvoria.RNs key)
		{
			this.secretKey = key;
		}
		internal void JP(talvoria.RfU value)
		{
			this.monitor = value;
		}
		internal void Jr(talvoria.Rfl provider)
		{
			this.passphraseProvider = provider;
		}
		internal bool Jv(string id)
		{
			// True when either half's h returns true for id.
			return (this.secretKey != null && this.secretKey.h(id)) || (this.publicKey != null && this.publicKey.h(id));
		}
		internal bool Ji(string id)
		{
			return (this.secretKey != null && this.secretKey.IV(id)) || (this.publicKey != null && this.publicKey.IV(id));
		}
		/// <summary>
		/// Needs both halves. Direction 1 calls IY on the public half with the secret half,
		/// direction 2 does the reverse, and any other value does nothing.
		/// </summary>
		internal void Jw(int direction)
		{
			if (!this.yB() || !this.yo())
			{
				return;
			}
			if (direction == 1)
			{
				this.publicKey.IY(this.secretKey);
				return;
			}
			if (direction == 2)
			{
				this.secretKey.IY(this.publicKey);
			}
		}
		/// <summary>
		/// Example: with only a public half, preferSecret true falls through to the public half.
		/// With neither half it throws 508, which the oF guards in callers prevent.
		/// </summary>
		private talvoria.RNs GetKey(bool preferSecret)
		{
			if (preferSecret && this.secretKey != null)
			{
				return this.secretKey;
			}
			if (this.publicKey != null)
			{
				return this.publicKey;
			}
			if (this.secretKey != null)
			{
				return this.secretKey;
			}
			throw new talvoria.RBi(508, "No PGPKey, should not happen!");
		}
		private string GetSelectedUserId(int keySelection)
		{
			// Only the value 99 selects the stored filter; every other value, including 0, gives
			// "*".
			if (keySelection != 99)
			{
				return "*";
			}
			return this.o();
		}
		/// <summary>
		/// Copies both references, including nulls, so a half missing from the found entry clears
		/// this key's half.
		/// </summary>
		private void CopyKeysFrom(talvoria.Rfm source)
		{
			this.Jn(source.secretKey);
			this.Js(source.publicKey);
		}
		private void PrepareKeys()
		{
			// TY is called on each half that is present before any operation that reads or changes
			// the halves.
			if (this.publicKey != null)
			{
				this.publicKey.TY();
			}
			if (this.secretKey != null)
			{
				this.secretKey.TY();
			}
		}
		private void NotifyStatus(string message)
		{
			if (this.monitor != null)
			{
				this.monitor.uj(message);
			}
		}
		internal void ov()
		{
			(this.keyring = new talvoria.RNi()).s(this.monitor);
		}
		internal void I(string path, string publicRing, string secretRing)
		{
			if (this.keyring == null)
			{
				throw new talvoria.RBi(508, "keyring is null, should not happen!");
			}
			// Both e and v receive the same directory and ring names.
			this.keyring.e(path, publicRing, secretRing);
			this.keyring.v(path, publicRing, secretRing);
		}
		internal void c(byte[] data, int length)
		{
			if (this.keyring == null)
			{
				throw new talvoria.RBi(508, "keyring is null, should not happen!");
			}
			this.keyring.U(data, length);
		}
		internal void o(byte[] publicData, int publicLength, byte[] secretData, int secretLength)
		{
			if (this.keyring == null)
			{
				throw new talvoria.RBi(508, "keyring is null, should not happen!");
			}
			this.keyring.U(publicData, publicLength, secretData, secretLength);
		}
		internal talvoria.Rfm dM(string userId)
		{
			if (this.keyring == null)
			{
				throw new talvoria.RBi(508, "keyring is null, should not happen!");
			}
			return this.keyring.Y(userId);
		}
		/// <summary>
		/// Writes the key id header and then the secret and public sections in that order; a
		/// requested half that is missing gets a "No ..." line instead. The returned text is the
		/// shared dump buffer's content.
		/// </summary>
		public string p(bool verbose, bool includePublic, bool includeSecret)
		{
			this.dump.w();
			this.dump.f("[KeyId: ");
			this.Y(this.dump);
			this.dump.f("]\r\n");
			if (includeSecret)
			{
				if (this.secretKey != null)
				{
					this.dump.f(">Secret Key:\r\n");
					talvoria.RCi secretPackets = new talvoria.RCi();
					talvoria.RNs.s(this.secretKey, false, secretPackets);
					talvoria.RNT.c(this.dump, secretPackets, verbose);
				}
				else
				{
					this.dump.f(">No Secret Key\r\n");
				}
			}
			if (includePublic)
			{
				if (this.publicKey != null && includePublic)
				{
					this.dump.f(">Public Key:\r\n");
					talvoria.RCi publicPackets = new talvoria.RCi();
					talvoria.RNs.s(this.publicKey, false, publicPackets);
					talvoria.RNT.c(this.dump, publicPackets, verbose);
				}
				else
				{
					this.dump.f(">No Public Key\r\n");
				}
			}
			return this.dump.f();
		}
		/// <summary>
		/// Gives the verbose dump with both sections.
		/// </summary>
		public override string ToString()
		{
			return this.p(true, true, true);
		}
		/// <summary>
		/// Creates the secret half from the given parameters through RNs.B, stores the passphrase
		/// text on the result, and hands a new public object to the secret half's f, so both halves
		/// exist without any keyring.
		/// </summary>
		public static talvoria.Rfm s(string userId, string passphraseText, int keyType, byte hashType, byte cipherType, byte compressionType, int keySize, byte subkeyType, int subkeySize, int keyUsage, int subkeyUsage, uint expiresIn, bool firstOption, bool secondOption)
		{
			talvoria.Rfm result = new talvoria.Rfm
			{
				publicKey = new talvoria.RNs(),
				secretKey = talvoria.RNs.B(userId, passphraseText, keyType, hashType, cipherType, compressionType, keySize, subkeyType, subkeySize, keyUsage, subkeyUsage, expiresIn, firstOption, secondOption)
			};
			result.passphrase.q(passphraseText);
			result.secretKey.f(result.publicKey);
			return result;
		}
	}
}
