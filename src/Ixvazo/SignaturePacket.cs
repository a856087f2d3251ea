/*
 * Reads, writes, signs and verifies version 3 and 4 signature packets, keeping the v4 hashed and
 * unhashed subpacket lists. Typed getters and setters locate a subpacket by tag with
 * FindSubpacket, and create it through CreateSubpacket when it is missing. Signing and verifying
 * share one path: ComputeHash or ComputeSignedDataHash builds a digest over the signed material
 * plus a version-specific trailer. Sign then stores the first two digest bytes and the signature
 * values, while VerifyHash compares against them. The v4 trailer depends on hashedLength, which
 * ReadBody and WriteBody record, so the version must be settled before any digest is taken.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class SignaturePacket : Packet
	{
		private int version;

		private int signatureType;

		private int publicKeyAlgorithm;

		private int hashAlgorithm;

		private long creationTime;

		private ObjectList hashedSubpackets = new ObjectList();

		private ObjectList unhashedSubpackets = new ObjectList();

		/// <summary>
		/// Body offset where the hashed subpacket area ends. The v4 digest covers the body from its
		/// start up to this point.
		/// </summary>
		private int hashedLength;

		/// <summary>
		/// First two digest bytes, stored so a verify can reject a mismatch before the public-key
		/// check.
		/// </summary>
		private TextBuffer leftHash = new TextBuffer();

		/// <summary>
		/// First signature value, written as an MPI.
		/// </summary>
		private TextBuffer signedData1 = new TextBuffer();

		/// <summary>
		/// Second signature value. It is non-empty only when Sign splits the signature output.
		/// </summary>
		private TextBuffer signedData2 = new TextBuffer();

		/// <summary>
		/// Issuer key id for the v3 layout, which writes it as a fixed field. v4 carries the issuer
		/// in subpacket 16 instead.
		/// </summary>
		private TextBuffer issuerKeyId = new TextBuffer();

		internal static byte[] reservedBytes;

		public SignaturePacket()
			: base()
		{
			SetTag(2);//SigPacket
			version = 4;
			signatureType = 0;
			publicKeyAlgorithm = 1;
			hashAlgorithm = 2;
			hashedLength = 0;
			// New packets are stamped with the current time, but only the v3 layout writes this
			// field.
			creationTime = PgpCryptoHelper.GetCurrentTimestamp();
		}

		public int GetVersion()
		{
			EnsureParsed();
			return version;
		}

		public void SetVersion(int value)
		{
			if (version != value)
			{
				// Throws before any field changes when the value is neither 3 nor 4.
				ValidateVersion(value);
				version = value;
				// Going to version 3 turns off the new packet format. Going back to 4 leaves that
				// setting as it is.
				if (version <= 3)
				{
					SetNewFormat(false);
				}
				// base. is needed because this class hides MarkNeedsEncode with a getter for the
				// left-hash length.
				base.MarkNeedsEncode();
			}
		}

		public int GetSignatureType()
		{
			EnsureParsed();
			return signatureType;
		}

		public void SetSignatureType(int value)
		{
			if (signatureType != value)
			{
				signatureType = value;
				base.MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns the public-key algorithm id.
		/// </summary>
		public new int GetBody()
		{
			EnsureParsed();
			return publicKeyAlgorithm;
		}

		/// <summary>
		/// Sets the public-key algorithm. It hides the base reader, so ReadBody and ReadSubpackets
		/// call base.ReadOctets.
		/// </summary>
		public new void ReadOctets(int value)
		{
			if (publicKeyAlgorithm != value)
			{
				publicKeyAlgorithm = value;
				base.MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns the hash algorithm id, which also chooses the digest in ComputeSignedDataHash
		/// and the hash name in Sign and VerifyHash.
		/// </summary>
		public new int IsNeedingDecode()
		{
			EnsureParsed();
			return hashAlgorithm;
		}

		public void SetHashAlgorithm(int value)
		{
			if (hashAlgorithm != value)
			{
				hashAlgorithm = value;
				base.MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns the live hashed subpacket list, which the setters below add to.
		/// </summary>
		public new ObjectList ResetBuffer()
		{
			EnsureParsed();
			return hashedSubpackets;
		}

		public ObjectList GetUnhashedSubpackets()
		{
			EnsureParsed();
			return unhashedSubpackets;
		}

		public byte[] GetLeftHash()
		{
			EnsureParsed();
			return leftHash.GetBytes();
		}

		/// <summary>
		/// Returns the left-hash length; VerifyHash requires it to be 2.
		/// </summary>
		public new int MarkNeedsEncode()
		{
			EnsureParsed();
			return leftHash.GetLength();
		}

		public void SetLeftHash(byte[] hash, int length)
		{
			leftHash.Assign(hash, length);
			base.MarkNeedsEncode();
		}

		/// <summary>
		/// Returns the first signature value's bytes.
		/// </summary>
		public new byte[] IsSubpacket()
		{
			EnsureParsed();
			return signedData1.GetBytes();
		}

		public int GetSignedData1Length()
		{
			EnsureParsed();
			return signedData1.GetLength();
		}

		/// <summary>
		/// Returns the second signature value's bytes.
		/// </summary>
		public new byte[] IsDirty()
		{
			EnsureParsed();
			return signedData2.GetBytes();
		}

		public int GetSignedData2Length()
		{
			EnsureParsed();
			return signedData2.GetLength();
		}

		public new int GetPosition()
		{
			EnsureParsed();
			// The body is fetched before hashedLength is returned, so the value matches the bytes
			// the hash routines then read from base.GetBody().
			base.GetBody();
			return hashedLength;
		}

		public void AddDefaultSubpackets(int keyAlgorithm)
		{
			RawPacketTag2 creationSubpacket = (RawPacketTag2)CreateSubpacket(2, false);
			creationSubpacket.SetTime(PgpCryptoHelper.GetCurrentTimestamp());
			hashedSubpackets.Add(creationSubpacket);
			// A creation-time subpacket is always added to the hashed area. Only key algorithms 16
			// through 19 also get the symmetric, hash and compression preference lists and the
			// one-byte subpackets 30 and 23.
			if (keyAlgorithm <= 19 && keyAlgorithm >= 16)
			{
				PreferredSymmetricAlgorithmsSubpacket symmetricSubpacket = (PreferredSymmetricAlgorithmsSubpacket)CreateSubpacket(11, false);
				symmetricSubpacket.SetBytes(PgpCryptoHelper.GetSymmetricPreferences(), PgpCryptoHelper.GetSymmetricPreferenceCount());
				hashedSubpackets.Add(symmetricSubpacket);
				PreferredHashAlgorithmsSubpacket hashSubpacket = (PreferredHashAlgorithmsSubpacket)CreateSubpacket(21, false);
				hashSubpacket.SetBytes(PgpCryptoHelper.GetHashPreferences(), PgpCryptoHelper.GetHashPreferenceCount());
				hashedSubpackets.Add(hashSubpacket);
				RawPacketTag22 compressionSubpacket = (RawPacketTag22)CreateSubpacket(22, false);
				compressionSubpacket.SetBytes(PgpCryptoHelper.GetCompressionPreferences(), PgpCryptoHelper.GetCompressionPreferenceCount());
				hashedSubpackets.Add(compressionSubpacket);
				RawPacketTag30 featuresSubpacket = (RawPacketTag30)CreateSubpacket(30, false);
				byte[] value = new byte[1] { 1 };
				featuresSubpacket.SetBytes(value, 1);
				hashedSubpackets.Add(featuresSubpacket);
				RawPacketTag23 serverPreferencesSubpacket = (RawPacketTag23)CreateSubpacket(23, false);
				value[0] = 128;
				serverPreferencesSubpacket.SetBytes(value, 1);
				hashedSubpackets.Add(serverPreferencesSubpacket);
			}
		}

		/// <summary>
		/// Only the signature's own trailer material is added here, so the caller must already have
		/// fed the signed data into hash.
		/// </summary>
		public bool VerifyWithHashAlgorithm(PublicKeyPacket publicKey, HashAlgorithm hash)
		{
			TextBuffer digest = new TextBuffer();
			ComputeHash(hash, digest);
			return VerifyHash(publicKey, digest.GetBytes(), digest.GetLength());
		}

		/// <summary>
		/// The same public key both checks the signature and is hashed ahead of the data.
		/// </summary>
		public bool VerifyPacket(PublicKeyPacket publicKey, Packet data)
		{
			TextBuffer digest = new TextBuffer();
			ComputeSignedDataHash(publicKey, data, digest);
			return VerifyHash(publicKey, digest.GetBytes(), digest.GetLength());
		}

		/// <summary>
		/// signedKey is hashed ahead of the data, while publicKey checks the signature, so a key
		/// can verify a signature over another key.
		/// </summary>
		public bool VerifyData(PublicKeyPacket publicKey, PublicKeyPacket signedKey, Packet data)
		{
			TextBuffer digest = new TextBuffer();
			ComputeSignedDataHash(signedKey, data, digest);
			return VerifyHash(publicKey, digest.GetBytes(), digest.GetLength());
		}

		public void SignWithHashAlgorithm(SecretKeyPacket secretKey, string passphrase, bool useVersion3, HashAlgorithm hash)
		{
			TextBuffer digest = new TextBuffer();
			// The version is set before hashing because the trailer differs between 3 and 4.
			// Otherwise it comes from what secretKey.EnsureParsed returns, and SetVersion rejects
			// anything but 3 or 4.
			if (useVersion3)
			{
				SetVersion(3);
			}
			else
			{
				SetVersion(secretKey.EnsureParsed());
			}
			ComputeHash(hash, digest);
			Sign(secretKey, passphrase, digest.GetBytes(), digest.GetLength());
		}

		public void SignPacket(SecretKeyPacket secretKey, string passphrase, Packet data)
		{
			TextBuffer digest = new TextBuffer();
			// The version comes from the secret key, and that same key is hashed ahead of the
			// data.
			SetVersion(secretKey.EnsureParsed());
			ComputeSignedDataHash(secretKey, data, digest);
			Sign(secretKey, passphrase, digest.GetBytes(), digest.GetLength());
		}

		public void SignSignedData(SecretKeyPacket secretKey, PublicKeyPacket signedKey, string passphrase, Packet data)
		{
			TextBuffer digest = new TextBuffer();
			// The secret key signs, but signedKey is the key hashed ahead of the data.
			SetVersion(secretKey.EnsureParsed());
			ComputeSignedDataHash(signedKey, data, digest);
			Sign(secretKey, passphrase, digest.GetBytes(), digest.GetLength());
		}

		/// <summary>
		/// A v3 signature keeps its issuer in a fixed field. A v4 signature uses subpacket 16,
		/// searched in the hashed area before the unhashed one. The result is empty when there is
		/// none.
		/// </summary>
		public byte[] GetIssuerKeyId()
		{
			if (GetVersion() == 3)
			{
				return issuerKeyId.GetBytes();
			}
			RawPacketTag16 issuerSubpacket = (RawPacketTag16)FindSubpacket(16);
			if (issuerSubpacket != null)
			{
				return issuerSubpacket.GetKeyId();
			}
			return PlatformInfo.EmptyBytes;
		}

		public void SetIssuerKeyId(byte[] keyId, int length)
		{
			RawPacketTag16 issuerSubpacket = (RawPacketTag16)FindSubpacket(16);
			if (issuerSubpacket == null)
			{
				RawPacketTag16 newIssuerSubpacket = (RawPacketTag16)CreateSubpacket(16, false);
				newIssuerSubpacket.SetKeyId(keyId, length);
				GetUnhashedSubpackets().Add(newIssuerSubpacket);
			}
			else
			{
				issuerSubpacket.SetKeyId(keyId, length);
			}
			// The field copy keeps the v3 layout, which writes issuerKeyId directly, in step with
			// the subpacket.
			issuerKeyId.Assign(keyId, length);
			base.MarkNeedsEncode();
		}

		public void SetIssuerFingerprint(byte[] fingerprint, int length)
		{
			IssuerFingerprintSubpacket fingerprintSubpacket = (IssuerFingerprintSubpacket)FindSubpacket(33);
			if (fingerprintSubpacket == null)
			{
				// A new subpacket 33 goes into the hashed area and is stamped with this
				// signature's version.
				IssuerFingerprintSubpacket newFingerprintSubpacket = (IssuerFingerprintSubpacket)CreateSubpacket(33, false);
				newFingerprintSubpacket.SetVersion(GetVersion());
				newFingerprintSubpacket.SetFingerprint(fingerprint, length);
				ResetBuffer().Add(newFingerprintSubpacket);
			}
			else
			{
				// An existing subpacket gets this signature's current version as well as the new
				// fingerprint.
				fingerprintSubpacket.SetVersion(GetVersion());
				fingerprintSubpacket.SetFingerprint(fingerprint, length);
			}
			base.MarkNeedsEncode();
		}

		public void SetEmbeddedSignature(byte[] signature, int length)
		{
			RawPacketTag32 embeddedSubpacket = (RawPacketTag32)FindSubpacket(32);
			if (embeddedSubpacket == null)
			{
				// A missing subpacket 32 is created in the unhashed area.
				RawPacketTag32 newEmbeddedSubpacket = (RawPacketTag32)CreateSubpacket(32, false);
				newEmbeddedSubpacket.SetBytes(signature, length);
				GetUnhashedSubpackets().Add(newEmbeddedSubpacket);
			}
			else
			{
				embeddedSubpacket.SetBytes(signature, length);
			}
			base.MarkNeedsEncode();
		}

		public long GetCreationTime()
		{
			// v3 reads the fixed field. v4 reads subpacket 2 and gives 0 when it is absent.
			if (GetVersion() == 3)
			{
				return creationTime;
			}
			RawPacketTag2 creationSubpacket = (RawPacketTag2)FindSubpacket(2);
			if (creationSubpacket != null)
			{
				return creationSubpacket.EnsureParsed();
			}
			return 0L;
		}

		public uint GetKeyExpirationTime()
		{
			// v3 and an absent subpacket 9 both read as 0.
			if (GetVersion() == 3)
			{
				return 0u;
			}
			RawPacketTag9 expirationSubpacket = (RawPacketTag9)FindSubpacket(9);
			if (expirationSubpacket != null)
			{
				return expirationSubpacket.GetTimeSeconds();
			}
			return 0u;
		}

		public void SetKeyExpirationTime(uint seconds)
		{
			RawPacketTag9 expirationSubpacket = (RawPacketTag9)FindSubpacket(9);
			// Zero with no subpacket adds nothing, since an absent subpacket already reads as 0.
			// Zero with a subpacket present stores 0 in it.
			if (expirationSubpacket == null && seconds != 0)
			{
				RawPacketTag9 newExpirationSubpacket = (RawPacketTag9)CreateSubpacket(9, false);
				newExpirationSubpacket.SetTimeSeconds(seconds);
				ResetBuffer().Add(newExpirationSubpacket);
			}
			else if (expirationSubpacket != null)
			{
				expirationSubpacket.SetTimeSeconds(seconds);
			}
			base.MarkNeedsEncode();
		}

		public bool HasKeyFlags()
		{
			// v3 always reports false, even though GetKeyFlags gives it the value 15.
			if (GetVersion() != 3)
			{
				return FindSubpacket(27) != null;
			}
			return false;
		}

		public int GetKeyFlags()
		{
			// 15 is returned for v3 and when subpacket 27 is missing; otherwise the first flag
			// byte is returned.
			if (GetVersion() == 3)
			{
				return 15;
			}
			RawPacketTag27 keyFlagsSubpacket = (RawPacketTag27)FindSubpacket(27);
			if (keyFlagsSubpacket == null)
			{
				return 15;
			}
			return keyFlagsSubpacket.GetBytes()[0] & 0xFF;
		}

		public int GetFeatures()
		{
			// This getter does not branch on version. A missing subpacket 30 gives 0.
			RawPacketTag30 featuresSubpacket = (RawPacketTag30)FindSubpacket(30);
			if (featuresSubpacket == null)
			{
				return 0;
			}
			return featuresSubpacket.GetBytes()[0] & 0xFF;
		}

		public void SetKeyFlags(int flags)
		{
			byte[] flagBytes = new byte[1];
			// Only the low byte is kept, so 0x1FF is stored as 0xFF.
			flagBytes[0] = (byte)(flags & 0xFF);
			RawPacketTag27 keyFlagsSubpacket = (RawPacketTag27)FindSubpacket(27);
			if (keyFlagsSubpacket == null)
			{
				RawPacketTag27 newKeyFlagsSubpacket = (RawPacketTag27)CreateSubpacket(27, false);
				newKeyFlagsSubpacket.SetBytes(flagBytes, 1);
				ResetBuffer().Add(newKeyFlagsSubpacket);
			}
			else
			{
				keyFlagsSubpacket.SetBytes(flagBytes, 1);
			}
			base.MarkNeedsEncode();
		}

		public byte[] GetRevocationKeyFingerprint()
		{
			if (GetVersion() == 3)
			{
				return PlatformInfo.EmptyBytes;
			}
			RevocationKeySubpacket revocationKeySubpacket = (RevocationKeySubpacket)FindSubpacket(12);
			if (revocationKeySubpacket != null)
			{
				// GetBodyLength on RevocationKeySubpacket returns the fingerprint bytes.
				return revocationKeySubpacket.GetBodyLength();
			}
			return PlatformInfo.EmptyBytes;
		}

		public void SetRevocationKey(byte[] fingerprint, int length)
		{
			RevocationKeySubpacket revocationKeySubpacket = (RevocationKeySubpacket)FindSubpacket(12);
			if (revocationKeySubpacket == null)
			{
				RevocationKeySubpacket newRevocationKeySubpacket = (RevocationKeySubpacket)CreateSubpacket(12, false);
				// A newly created subpacket 12 keeps class and algorithm 0 until they are set.
				newRevocationKeySubpacket.SetFingerprint(fingerprint, length);
				ResetBuffer().Add(newRevocationKeySubpacket);
			}
			else
			{
				revocationKeySubpacket.SetFingerprint(fingerprint, length);
			}
			base.MarkNeedsEncode();
		}

		public bool IsRevocationKeySensitive()
		{
			if (GetVersion() == 3)
			{
				return false;
			}
			RevocationKeySubpacket revocationKeySubpacket = (RevocationKeySubpacket)FindSubpacket(12);
			if (revocationKeySubpacket != null)
			{
				// IsNeedingDecode on RevocationKeySubpacket tests bit 64 of its class.
				return revocationKeySubpacket.IsNeedingDecode();
			}
			return false;
		}

		public void SetRevocationKeySensitive(bool sensitive)
		{
			RevocationKeySubpacket revocationKeySubpacket = (RevocationKeySubpacket)FindSubpacket(12);
			if (revocationKeySubpacket == null)
			{
				RevocationKeySubpacket newRevocationKeySubpacket = (RevocationKeySubpacket)CreateSubpacket(12, false);
				// SetSensitive writes the class as 192 or 128 and leaves the fingerprint
				// untouched.
				newRevocationKeySubpacket.SetSensitive(sensitive);
				ResetBuffer().Add(newRevocationKeySubpacket);
			}
			else
			{
				revocationKeySubpacket.SetSensitive(sensitive);
			}
			base.MarkNeedsEncode();
		}

		public bool IsExportable()
		{
			if (GetVersion() == 3)
			{
				return true;
			}
			// v3 reads as exportable, and so does v4 without subpacket 7.
			RawPacketTag7 revocableSubpacket = (RawPacketTag7)FindSubpacket(7);
			if (revocableSubpacket != null)
			{
				return revocableSubpacket.GetBool();
			}
			return true;
		}

		public void SetExportable(bool exportable)
		{
			RawPacketTag7 revocableSubpacket = (RawPacketTag7)FindSubpacket(7);
			if (revocableSubpacket == null)
			{
				// Because absence reads as exportable, only false creates the subpacket. An
				// existing one is updated either way.
				if (!exportable)
				{
					RawPacketTag7 newRevocableSubpacket = (RawPacketTag7)CreateSubpacket(7, false);
					newRevocableSubpacket.SetBool(exportable);
					ResetBuffer().Add(newRevocableSubpacket);
				}
			}
			else
			{
				revocableSubpacket.SetBool(exportable);
			}
			base.MarkNeedsEncode();
		}

		public int GetReasonCode()
		{
			// v3 and an absent subpacket 29 both read as 0.
			if (GetVersion() == 3)
			{
				return 0;
			}
			RevocationReasonSubpacket reasonSubpacket = (RevocationReasonSubpacket)FindSubpacket(29);
			if (reasonSubpacket != null)
			{
				// GetBody on RevocationReasonSubpacket returns the code.
				return reasonSubpacket.GetBody();
			}
			return 0;
		}

		public void SetReasonCode(int code)
		{
			RevocationReasonSubpacket reasonSubpacket = (RevocationReasonSubpacket)FindSubpacket(29);
			if (reasonSubpacket == null)
			{
				// A created reason subpacket keeps empty text until SetReasonText runs.
				RevocationReasonSubpacket newReasonSubpacket = (RevocationReasonSubpacket)CreateSubpacket(29, false);
				newReasonSubpacket.SetReasonCode(code);
				ResetBuffer().Add(newReasonSubpacket);
			}
			else
			{
				reasonSubpacket.SetReasonCode(code);
			}
			base.MarkNeedsEncode();
		}

		public string GetReasonText()
		{
			if (GetVersion() == 3)
			{
				// v3 and an absent subpacket 29 both read as empty text.
				return "";
			}
			RevocationReasonSubpacket reasonSubpacket = (RevocationReasonSubpacket)FindSubpacket(29);
			if (reasonSubpacket != null)
			{
				// GetBodyLength on RevocationReasonSubpacket returns the text.
				return reasonSubpacket.GetBodyLength();
			}
			return "";
		}

		public void SetReasonText(string text)
		{
			RevocationReasonSubpacket reasonSubpacket = (RevocationReasonSubpacket)FindSubpacket(29);
			if (reasonSubpacket == null)
			{
				RevocationReasonSubpacket newReasonSubpacket = (RevocationReasonSubpacket)CreateSubpacket(29, false);
				newReasonSubpacket.SetReasonText(text);
				ResetBuffer().Add(newReasonSubpacket);
			}
			else
			{
				reasonSubpacket.SetReasonText(text);
			}
			base.MarkNeedsEncode();
		}

		public void WritePreferredSymmetricAlgorithms(TextBuffer output)
		{
			// v3 and a missing subpacket 11 both fall back to the first 8 bytes of
			// PgpConstants.PreferredSymmetricCiphers.
			if (GetVersion() == 3)
			{
				output.Append(PgpConstants.PreferredSymmetricCiphers, 8);
				return;
			}
			PreferredSymmetricAlgorithmsSubpacket symmetricSubpacket = (PreferredSymmetricAlgorithmsSubpacket)FindSubpacket(11);
			if (symmetricSubpacket == null)
			{
				output.Append(PgpConstants.PreferredSymmetricCiphers, 8);
			}
			else
			{
				output.Append(symmetricSubpacket.GetBytes(), symmetricSubpacket.IsSubpacket());
			}
		}

		public void WritePreferredHashAlgorithms(TextBuffer output)
		{
			// v3 and a missing subpacket 21 both fall back to the first 7 bytes of
			// PgpConstants.PreferredHashAlgorithms.
			if (GetVersion() == 3)
			{
				output.Append(PgpConstants.PreferredHashAlgorithms, 7);
				return;
			}
			PreferredHashAlgorithmsSubpacket hashSubpacket = (PreferredHashAlgorithmsSubpacket)FindSubpacket(21);
			if (hashSubpacket == null)
			{
				output.Append(PgpConstants.PreferredHashAlgorithms, 7);
			}
			else
			{
				output.Append(hashSubpacket.GetBytes(), hashSubpacket.IsSubpacket());
			}
		}

		public void WritePreferredCompressionAlgorithms(TextBuffer output)
		{
			// v3 and a missing subpacket 22 both fall back to the first 4 bytes of
			// PgpConstants.PreferredCompressionAlgorithms.
			if (GetVersion() == 3)
			{
				output.Append(PgpConstants.PreferredCompressionAlgorithms, 4);
				return;
			}
			RawPacketTag22 compressionSubpacket = (RawPacketTag22)FindSubpacket(22);
			if (compressionSubpacket == null)
			{
				output.Append(PgpConstants.PreferredCompressionAlgorithms, 4);
			}
			else
			{
				output.Append(compressionSubpacket.GetBytes(), compressionSubpacket.IsSubpacket());
			}
		}

		private void ValidateVersion(int value)
		{
			// Any version other than 3 or 4 raises error 108, and every hash, sign, verify and
			// write path calls this check first.
			if (value != 3 && value != 4)
			{
				TextBuffer message = new TextBuffer();
				message.SetText("Do not support version ");
				message.Append(value);
				message.Add("  signature packet");
				throw new PgpException(108, message.GetText());
			}
		}

		/// <summary>
		/// The hashed area is searched first, so a subpacket there shadows one with the same tag
		/// in the unhashed area.
		/// </summary>
		private Packet FindSubpacket(int tag)
		{
			// ResetBuffer returns the hashed list here.
			ObjectList subpackets = ResetBuffer();
			for (int i = 0; i < subpackets.GetCount(); i++)
			{
				Packet subpacket = (Packet)subpackets.Get(i);
				if (subpacket.GetTag() == tag)
				{
					return subpacket;
				}
			}
			subpackets = GetUnhashedSubpackets();
			for (int j = 0; j < subpackets.GetCount(); j++)
			{
				Packet subpacket = (Packet)subpackets.Get(j);
				if (subpacket.GetTag() == tag)
				{
					return subpacket;
				}
			}
			return null;
		}

		private bool VerifyHash(PublicKeyPacket publicKey, byte[] digest, int length)
		{
			ValidateVersion(GetVersion());
			// A digest shorter than two bytes, or a stored left hash not exactly two bytes long,
			// fails at once.
			if (length < 2 || MarkNeedsEncode() != 2)
			{
				return false;
			}
			// A mismatch in the leading bytes rejects the signature before the public-key check.
			if (digest[0] != GetLeftHash()[0] || digest[1] != GetLeftHash()[1])
			{
				return false;
			}
			// Both signature values and their lengths go to the helper, along with the name of the
			// stored hash algorithm.
			return PgpCryptoHelper.VerifySignature(publicKey.ToKeyParameters(), IsSubpacket(), GetSignedData1Length(), IsDirty(), GetSignedData2Length(), digest, length, PgpCryptoHelper.GetHashAlgorithmName(IsNeedingDecode()));
		}

		private void Sign(SecretKeyPacket secretKey, string passphrase, byte[] digest, int length)
		{
			ValidateVersion(GetVersion());
			// The left hash is taken from the digest before signing starts, so it is updated even
			// if signing then throws.
			SetLeftHash(digest, 2);
			try
			{
				object keyParameters = secretKey.ExportKeyParameters(passphrase);
				int algorithm = GetBody();
				TextBuffer signature = new TextBuffer();
				PgpCryptoHelper.PrepareSignatureHash(keyParameters, digest, length, PgpCryptoHelper.GetHashAlgorithmName(IsNeedingDecode()), signature);
				// For algorithms 17, 19 and 22 the output is split in half. For example, 64 bytes
				// give bytes 0 to 31 as the first value and 32 to 63 as the second; 65 bytes give
				// 32 and 33.
				if (algorithm == 17 || algorithm == 19 || algorithm == 22)
				{
					int half = signature.GetLength() / 2;
					signedData1.Assign(signature.GetBytes(), half);
					signedData2.Assign(signature.GetBytesFrom(half), signature.GetLength() - half);
				}
				else
				{
					// Any other algorithm yields one value. The second is cleared so that an old
					// value is not written out.
					signedData1.Assign(signature.GetBytes(), signature.GetLength());
					signedData2.Clear();
				}
			}
			catch (CryptoException2 e)
			{
				// Crypto failures are rethrown as error 120.
				throw new PgpException(e, 120, PgpCryptoHelper.GetErrorDescription(120));
			}
			// The issuer key id is set only after signing succeeds, from the secret key's own id.
			TextBuffer keyId = new TextBuffer();
			secretKey.WriteKeyId(keyId);
			SetIssuerKeyId(keyId.GetBytes(), keyId.GetLength());
		}

		private void ComputeHash(HashAlgorithm hash, TextBuffer digest)
		{
			if (hash == null)
			{
				throw new PgpException(508, "hash is null, should not happen!");
			}
			ValidateVersion(GetVersion());
			byte[] value = new byte[2];
			try
			{
				TextBuffer trailer = new TextBuffer();
				// v4 hashes the body up to hashedLength, then bytes 4 and 0xFF, then HashFinalize
				// adds hashedLength as four bytes. For example, hashedLength 30 ends the data with
				// 04 FF 00 00 00 1E.
				if (GetVersion() == 4)
				{
					value[0] = 4;
					value[1] = byte.MaxValue;
					PgpCryptoHelper.HashUpdateRange(hash, base.GetBody(), 0, GetPosition());
					PgpCryptoHelper.HashUpdateFromStart(hash, value, 2);
					Packet.WriteOctets(trailer, GetPosition(), 4);
				}
				else if (GetVersion() == 3)
				{
					// v3 hashes only the signature type byte and the creation time.
					Packet.WriteOctets(trailer, GetSignatureType(), 1);
					Packet.WriteTimestamp(trailer, GetCreationTime());
				}
				PgpCryptoHelper.HashFinalize(hash, trailer.GetBytes(), trailer.GetLength());
				PgpCryptoHelper.AppendHashDigest(hash, digest);
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
		}

		private void ComputeSignedDataHash(PublicKeyPacket key, Packet data, TextBuffer digest)
		{
			ValidateVersion(GetVersion());
			Packet packet = data;
			TextBuffer buffer = new TextBuffer();
			try
			{
				int[] allowedTypes = new int[5];
				byte[] value = new byte[2];
				// The digest always uses this packet's stored hash algorithm, not one chosen by
				// the caller.
				HashAlgorithm hash = PgpCryptoHelper.CreateHashAlgorithm(IsNeedingDecode());
				// Except for the literal data tag 11, the key comes first: byte 0x99, its body
				// length as two bytes, then its body.
				if (packet.GetTag() != 11)
				{
					value[0] = 153;
					PgpCryptoHelper.HashUpdateFromStart(hash, value, 1);
					buffer.Clear();
					Packet.WriteOctets(buffer, key.GetBodyLength2(), 2);
					PgpCryptoHelper.HashUpdateFromStart(hash, buffer.GetBytes(), buffer.GetLength());
					PgpCryptoHelper.HashUpdateFromStart(hash, key.GetBody(), key.GetBodyLength2());
				}
				if (packet.GetTag() == 13)
				{
					allowedTypes[0] = 16;
					allowedTypes[1] = 17;
					allowedTypes[2] = 18;
					allowedTypes[3] = 19;
					allowedTypes[4] = 48;
					value[0] = 180;
					// Tag 13 allows only types 16 to 19 and 48. v4 then adds 0xB4 and a four-byte
					// body length before the body, while v3 hashes the body alone.
					CheckSignatureType(allowedTypes, 5);
					if (GetVersion() == 4)
					{
						PgpCryptoHelper.HashUpdateFromStart(hash, value, 1);
						buffer.Clear();
						Packet.WriteOctets(buffer, packet.GetBodyLength(), 4);
						PgpCryptoHelper.HashUpdateFromStart(hash, buffer.GetBytes(), buffer.GetLength());
					}
					PgpCryptoHelper.HashUpdateFromStart(hash, packet.GetBody(), packet.GetBodyLength());
				}
				else if (packet.GetTag() == 6 || packet.GetTag() == 14 || packet.GetTag() == 5 || packet.GetTag() == 7)
				{
					allowedTypes[0] = 24;
					allowedTypes[1] = 25;
					allowedTypes[2] = 40;
					allowedTypes[3] = 32;
					allowedTypes[4] = 31;
					// Tags 6, 14, 5 and 7 allow types 24, 25, 40, 32 and 31.
					CheckSignatureType(allowedTypes, 5);
					// Only types 24, 25 and 40 hash the data packet as a second key, in the same
					// 0x99 form as the first. Types 32 and 31 hash only the first key.
					if (GetSignatureType() == 24 || GetSignatureType() == 25 || GetSignatureType() == 40)
					{
						value[0] = 153;
						PublicKeyPacket subkey = (PublicKeyPacket)packet;
						PgpCryptoHelper.HashUpdateFromStart(hash, value, 1);
						buffer.Clear();
						Packet.WriteOctets(buffer, subkey.GetBodyLength2(), 2);
						PgpCryptoHelper.HashUpdateFromStart(hash, buffer.GetBytes(), buffer.GetLength());
						PgpCryptoHelper.HashUpdateFromStart(hash, subkey.GetBody(), subkey.GetBodyLength2());
					}
				}
				else
				{
					if (packet.GetTag() != 11)
					{
						// Any tag not handled above, other than 11, is error 112.
						throw new PgpException(112, "Unsupported signature type.");
					}
					allowedTypes[0] = 0;
					allowedTypes[1] = 1;
					LiteralDataPacket literal = (LiteralDataPacket)packet;
					// Tag 11 allows types 0 and 1 and hashes only the literal data bytes.
					CheckSignatureType(allowedTypes, 2);
					PgpCryptoHelper.HashUpdateFromStart(hash, literal.IsSubpacket(), literal.GetDataLength());
				}
				// The same trailer as in ComputeHash closes the digest.
				if (GetVersion() == 4)
				{
					value[0] = 4;
					value[1] = byte.MaxValue;
					PgpCryptoHelper.HashUpdateFromStart(hash, base.GetBody(), GetPosition());
					PgpCryptoHelper.HashUpdateFromStart(hash, value, 2);
					buffer.Clear();
					Packet.WriteOctets(buffer, GetPosition(), 4);
				}
				else if (GetVersion() == 3)
				{
					buffer.Clear();
					Packet.WriteOctets(buffer, GetSignatureType(), 1);
					Packet.WriteTimestamp(buffer, GetCreationTime());
				}
				PgpCryptoHelper.HashFinalize(hash, buffer.GetBytes(), buffer.GetLength());
				PgpCryptoHelper.AppendHashDigest(hash, digest);
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
		}

		private void CheckSignatureType(int[] allowedTypes, int count)
		{
			// Only the first count entries are compared. No match, or a null array, raises error
			// 111.
			if (allowedTypes != null)
			{
				for (int i = 0; i < count; i++)
				{
					if (GetSignatureType() == allowedTypes[i])
					{
						return;
					}
				}
			}
			throw new PgpException(111, "Unexpected signature type.");
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			ValidateVersion(version);
			Packet.WriteOctets(output, version, 1);
			if (version == 3)
			{
				// v3 carries a fixed byte 5 after the version, which ReadBody requires.
				Packet.WriteOctets(output, 5, 1);
			}
			Packet.WriteOctets(output, signatureType, 1);
			if (version == 3)
			{
				Packet.WriteTimestamp(output, creationTime);
				Packet.WriteKeyId(output, issuerKeyId.GetBytes(), issuerKeyId.GetLength());
			}
			Packet.WriteOctets(output, publicKeyAlgorithm, 1);
			Packet.WriteOctets(output, hashAlgorithm, 1);
			if (version == 4)
			{
				WriteSubpackets(output, hashedSubpackets);
				// Recorded between the two areas so that the v4 digest covers everything up to the
				// end of the hashed area.
				hashedLength = output.GetLength();
				WriteSubpackets(output, unhashedSubpackets);
			}
			output.Append(leftHash.GetBytes(), leftHash.GetLength());
			// Empty signature values are skipped, so an unsigned packet ends with the left hash.
			if (signedData1.GetLength() > 0)
			{
				Packet.WriteMpi(output, signedData1.GetBytes(), signedData1.GetLength());
			}
			if (signedData2.GetLength() > 0)
			{
				Packet.WriteMpi(output, signedData2.GetBytes(), signedData2.GetLength());
			}
		}

		protected internal override void ReadBody()
		{
			// base.ReadOctets is needed because this class hides ReadOctets with a setter.
			version = base.ReadOctets(1);
			ValidateVersion(version);
			if (version == 3 && base.ReadOctets(1) != 5)
			{
				throw new PgpException(105, "Unexpected data.");
			}
			signatureType = base.ReadOctets(1);
			if (version == 3)
			{
				creationTime = ReadTimestamp();
				issuerKeyId.Clear();
				ReadKeyId(issuerKeyId);
			}
			publicKeyAlgorithm = base.ReadOctets(1);
			hashAlgorithm = base.ReadOctets(1);
			if (version == 4)
			{
				hashedSubpackets.Clear();
				ReadSubpackets(hashedSubpackets);
				// The read position after the hashed area, matching what WriteBody records.
				hashedLength = base.GetPosition();
				unhashedSubpackets.Clear();
				ReadSubpackets(unhashedSubpackets);
			}
			leftHash.Clear();
			CopyOctets(leftHash, 2);
			signedData1.Clear();
			// Each value is read only while body bytes remain, so zero, one or two values are
			// accepted.
			if (HasMoreData())
			{
				ReadMpi(signedData1);
			}
			signedData2.Clear();
			if (HasMoreData())
			{
				ReadMpi(signedData2);
			}
		}

		private void ReadSubpackets(ObjectList subpackets)
		{
			// Each area starts with a two-byte total length.
			EnsureAvailable(2);
			int totalLength = base.ReadOctets(2);
			// A zero-length area leaves the just-cleared list empty.
			if (totalLength <= 0)
			{
				return;
			}
			EnsureAvailable(totalLength);
			int end = position + totalLength;
			while (position < end)
			{
				// The first byte is the length itself unless it selects a longer form below.
				int length = base.GetBody()[position++] & 0xFF;
				if (length >= 192 && length <= 223)
				{
					if (position >= end)
					{
						throw new PgpException(105, "Unexpected data.");
					}
					// Two-byte form: a first byte of 193 and a second of 8 give ((193 - 192) << 8)
					// + 8 + 192 = 456.
					length = ((length - 192 << 8) + (base.GetBody()[position++] & 0xFF) + 192);
				}
				else if (length == 255)
				{
					if (end - position < 4)
					{
						throw new PgpException(105, "Unexpected data.");
					}
					// Five-byte form: the next four bytes hold the length.
					length = PgpCryptoHelper.ReadPackedInteger(base.GetBody(), position, 4);
					position += 4;
				}
				// The length includes the type byte, so it must be at least 1 and fit within the
				// remaining area.
				if (length < 1 || length > end - position)
				{
					throw new PgpException(105, "Unexpected data.");
				}
				byte type = base.GetBody()[position++];
				// The low seven bits are the tag and the top bit is the critical flag.
				Packet subpacket = CreateSubpacket(type & 0x7F, PgpCryptoHelper.IsBitSet(type, 7));
				// Drop the type byte from the body length.
				length--;
				subpacket.SetBody(StringHelper.CopyRange(base.GetBody(), position, length), length);
				position += length;
				subpackets.Add(subpacket);
			}
		}

		private static void WriteSubpackets(TextBuffer output, ObjectList subpackets)
		{
			TextBuffer buffer = new TextBuffer();
			TextBuffer body = new TextBuffer();
			for (int i = 0; subpackets != null && i < subpackets.GetCount(); i++)
			{
				Packet subpacket = (Packet)subpackets.Get(i);
				// Each entry is tested through its Packet reference and must report itself as a
				// subpacket; otherwise error 106 is raised.
				if (!subpacket.IsSubpacket())
				{
					throw new PgpException(106, PgpCryptoHelper.GetErrorDescription(106));
				}
				body.Assign(subpacket.GetBody(), subpacket.GetBodyLength());
				// The encoded length counts the type byte as well as the body.
				int length = body.GetLength() + 1;
				// Lengths above 8383 use 255 plus four big-endian bytes. Lengths 192 to 8383 use
				// two bytes: 456 gives offset 264, written as 193 and 8, which ReadSubpackets
				// decodes back to 456. Shorter lengths use one byte.
				if (length > 8383)
				{
					buffer.Append(byte.MaxValue);
					PgpCryptoHelper.AppendLongBigEndian(buffer, length, 4);
				}
				else if (length >= 192)
				{
					int offset = length - 192;
					buffer.Append((byte)((offset >> 8) + 192));
					buffer.Append((byte)(offset & 0xFF));
				}
				else
				{
					buffer.Append((byte)(length & 0xFF));
				}
				byte type = (byte)(subpacket.GetTag() & 0xFF);
				if (subpacket.IsCritical())
				{
					// Critical subpackets set the top bit of the type byte.
					type = (byte)(type | 0x80u);
				}
				buffer.Append(type);
				buffer.Append(body.GetBytes(), body.GetLength());
			}
			// The area is prefixed with its byte count as two bytes.
			Packet.WriteOctets(output, buffer.GetLength(), 2);
			output.Append(buffer.GetBytes(), buffer.GetLength());
		}

		/// <summary>
		/// Maps a tag to its subpacket class. The critical argument reaches only the default case,
		/// where an unknown tag becomes a plain Packet carrying that tag and flag.
		/// </summary>
		private static Packet CreateSubpacket(int tag, bool critical)
		{
			Packet subpacket = null;
			switch (tag)
			{
				case 2:
					subpacket = new RawPacketTag2();
					break;
				case 3:
					subpacket = new RawPacketTag3();
					break;
				case 4:
					subpacket = new RawPacketTag4();
					break;
				case 5:
					subpacket = new TrustSubpacket();
					break;
				case 6:
					subpacket = new RawPacketTag6();
					break;
				case 7:
					subpacket = new RawPacketTag7();
					break;
				case 9:
					subpacket = new RawPacketTag9();
					break;
				case 10:
					subpacket = new RawPacketTag10();
					break;
				case 11:
					subpacket = new PreferredSymmetricAlgorithmsSubpacket();
					break;
				case 12:
					subpacket = new RevocationKeySubpacket();
					break;
				case 16:
					subpacket = new RawPacketTag16();
					break;
				case 20:
					subpacket = new NotationSubpacket();
					break;
				case 21:
					subpacket = new PreferredHashAlgorithmsSubpacket();
					break;
				case 22:
					subpacket = new RawPacketTag22();
					break;
				case 23:
					subpacket = new RawPacketTag23();
					break;
				case 24:
					subpacket = new RawPacketTag24();
					break;
				case 25:
					subpacket = new RawPacketTag25();
					break;
				case 26:
					subpacket = new RawPacketTag26();
					break;
				case 27:
					subpacket = new RawPacketTag27();
					break;
				case 28:
					subpacket = new RawPacketTag28();
					break;
				case 29:
					subpacket = new RevocationReasonSubpacket();
					break;
				case 30:
					subpacket = new RawPacketTag30();
					break;
				case 31:
					subpacket = new SignatureTargetSubpacket();
					break;
				case 32:
					subpacket = new RawPacketTag32();
					break;
				case 33:
					subpacket = new IssuerFingerprintSubpacket();
					break;
				default:
					subpacket = new Packet();
					subpacket.SetSubpacketTag(tag, critical);
					break;
			}
			return subpacket;
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\tVersion: ");
			textBuffer.Append(GetVersion());
			textBuffer.Add("\r\n\tSignature Type: ");
			textBuffer.Append(GetSignatureType());
			textBuffer.Add(", ");
			textBuffer.Add(PgpCryptoHelper.DescribeSignatureType(GetSignatureType()));
			textBuffer.Add("\r\n\tPublic-key Algorithm: ");
			textBuffer.Add(PgpCryptoHelper.GetPublicKeyAlgorithmName(GetBody()));
			textBuffer.Add("\r\n\tHash Algorithm: ");
			textBuffer.Add(PgpCryptoHelper.GetHashAlgorithmName(IsNeedingDecode()));
			// v4 lists both subpacket areas, while v3 shows the fixed creation time and issuer key
			// id.
			if (GetVersion() == 4)
			{
				Packet.WriteNamedList("Hashed Subpacket", ResetBuffer(), textBuffer);
				Packet.WriteNamedList("Unhashed Subpacket", GetUnhashedSubpackets(), textBuffer);
			}
			else if (GetVersion() == 3)
			{
				textBuffer.Add("\r\n\tCreation Time: ");
				PgpCryptoHelper.AppendFormattedDateTime(GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", textBuffer);
				textBuffer.Add("\r\n\tIssuer KeyId: ");
				// The v3 key id is printed as 8 bytes.
				PgpCryptoHelper.AppendHexEncoded(GetIssuerKeyId(), 8, textBuffer);
			}
			textBuffer.Add("\r\n\tLeft 16 bits Hash: ");
			PgpCryptoHelper.AppendHexEncoded(GetLeftHash(), MarkNeedsEncode(), textBuffer);
			if (GetSignedData1Length() > 0)
			{
				textBuffer.Add("\r\n\tSigned Data1: ");
				PgpCryptoHelper.AppendHexEncoded(IsSubpacket(), GetSignedData1Length(), textBuffer);
			}
			if (GetSignedData2Length() > 0)
			{
				textBuffer.Add("\r\n\tSigned Data2: ");
				PgpCryptoHelper.AppendHexEncoded(IsDirty(), GetSignedData2Length(), textBuffer);
			}
			return textBuffer.GetText();
		}
	}
}
