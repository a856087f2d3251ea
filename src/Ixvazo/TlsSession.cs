/*
 * Holds one side's TLS handshake state and does the cryptography that depends on it: version
 * checks, routing derived key pairs into the read and write record states, handshake hashing, PRF
 * output, CertificateVerify content, RSA premaster handling, and signing or verifying with
 * certificate keys. IsServer decides which record state each key pair goes to and which labels are
 * picked, so it must be set before keys or labels are requested. HashAlgorithmIndex, filled by
 * UpdateHashAlgorithm from the read state's cipher suite, selects the hash in
 * ComputeHandshakeHash, ComputePrf and SignHash. A single 512-bit RSA key is created once and
 * shared by every session in the process.
 */
using System;
using System.Security.Cryptography;
namespace Ixvazo
{
	internal sealed class TlsSession
	{
		public bool UseExtendedMaster;
		/// <summary>
		/// Wire version code read by the Is* checks: 768 is SSL 3.0, and each later TLS version
		/// adds one, up to 772. The TLS 1.0 and 1.1 checks are lower bounds; the others need an
		/// exact match.
		/// </summary>
		public short ProtocolVersion;
		public short CipherSuite;
		public byte[] SessionId;
		public byte[] ExportContext;
		public byte[] ClientRandom;
		public byte[] ServerRandom;
		public CertificateManager2 LocalCertificate;
		/// <summary>
		/// Hash selector: 0 picks the combined MD5SHA1 hash, 1 picks SHA256 and 2 picks SHA384. For
		/// any other value ComputeHandshakeHash throws, while ComputePrf falls back to
		/// DeriveXorHmac.
		/// </summary>
		public int HashAlgorithmIndex;
		public CertificateManager2 PeerCertificate;
		/// <summary>
		/// While hasPeerRsaParameters is set, GetRsaPublicParameters returns these values in place
		/// of the key read from any RSA certificate.
		/// </summary>
		private RSAParameters peerRsaParameters;
		private bool hasPeerRsaParameters;
		public DhAgreement KeyAgreement;
		public byte[] ServerKeyExchange;
		public byte[] HandshakeHash;
		public byte[] ClientVerifyData;
		public byte[] ServerVerifyData;
		public byte[] PreMasterSecret;
		public byte[] KeyBlock;
		public int SignatureScheme;
		public byte[] SessionTicket;
		public int PeerSignatureScheme;
		public bool IsResumed;
		public int NamedGroup;
		public byte[] ResumptionTicket;
		/// <summary>
		/// Defaults to the server role. A client must clear it before keys are installed, or every
		/// key pair is routed to the opposite record state.
		/// </summary>
		public bool IsServer = true;
		/// <summary>
		/// Record states for incoming and outgoing data. Their Signer supplies the cipher suite
		/// used by GetConnectionState, UpdateHashAlgorithm and IsLargeRsaKey.
		/// </summary>
		public SigningSession ReadState = new SigningSession();
		public SigningSession WriteState = new SigningSession();
		/// <summary>
		/// Process-wide key, created lazily by GetEphemeralRsaParameters and never replaced;
		/// ephemeralCreated records that it exists.
		/// </summary>
		private static RSAParameters ephemeralRsaParameters;
		private static object ephemeralLock = new object();
		private static bool ephemeralCreated = false;

		public bool IsSsl30()
		{
			return ProtocolVersion == 768;
		}

		public bool IsTls10OrLater()
		{
			return ProtocolVersion >= 769;
		}

		public bool IsTls11OrLater()
		{
			return ProtocolVersion >= 770;
		}

		public bool IsTls12()
		{
			return ProtocolVersion == 771;
		}

		public bool IsTls13()
		{
			return IsTls13Version(ProtocolVersion);
		}

		/// <summary>
		/// isWrite false returns the read state's cipher suite; true returns the write state's.
		/// </summary>
		public CipherSuite GetConnectionState(bool isWrite)
		{
			if (!isWrite)
				return ReadState.Signer;
			else
				return WriteState.Signer;
		}

		public bool IsWriteReady()
		{
			return WriteState.IsStarted();
		}

		public bool IsReadReady()
		{
			return ReadState.IsStarted();
		}

		/// <summary>
		/// After this call, GetRsaPublicParameters returns prp for every RSA certificate instead of
		/// reading the certificate's own key.
		/// </summary>
		public void SetPeerRsaParameters(RSAParameters prp)
		{
			peerRsaParameters = prp;
			hasPeerRsaParameters = true;
		}

		/// <summary>
		/// The bit count comes from the first source that applies. That is the key agreement's
		/// prime length when KeyAgreement is set, then 512 when IsLargeRsaKey is true, then the
		/// modulus length of LocalCertificate on a server or PeerCertificate on a client. Any
		/// exception in the last step yields 0, so a missing certificate reports 0 rather than
		/// failing.
		/// </summary>
		public int GetRsaKeySize()
		{
			if (KeyAgreement != null)
				return KeyAgreement.GetPrimeBitLength();

			if (IsLargeRsaKey())
				return 512;

			try {
				RSAParameters rsa = this.IsServer ? GetRsaPublicParameters(LocalCertificate) :
					GetRsaPrivateParameters(PeerCertificate);

				return new BigIntegerValue(1, rsa.Modulus).BitLength();
			} catch (Exception) {
				return 0;
			}
		}

		/// <summary>
		/// The pair describes server-sent traffic: a server installs it in WriteState and a client
		/// in ReadState. SetReadKeys is the mirror image, so calling the wrong one swaps the
		/// directions on both ends.
		/// </summary>
		public void SetWriteKeys(byte[] first, byte[] second)
		{
			if (this.IsServer)
			{
				this.WriteState.Verify(first, second);
				return;
			}
			this.ReadState.Verify(first, second);
		}

		public void SetReadKeys(byte[] first, byte[] second)
		{
			if (this.IsServer)
			{
				this.ReadState.Verify(first, second);
				return;
			}
			this.WriteState.Verify(first, second);
		}

		/// <summary>
		/// first always goes to the state carrying server-sent records and second to the one
		/// carrying client-sent records. On a server, first updates WriteState; on a client, first
		/// updates ReadState.
		/// </summary>
		public void SwapCipherKeys(byte[] first, byte[] second)
		{
			if (this.IsServer)
			{
				this.ReadState.Update(second);
				this.WriteState.Update(first);
				return;
			}
			this.ReadState.Update(first);
			this.WriteState.Update(second);
		}

		/// <summary>
		/// Same routing as SwapCipherKeys, but it finishes the states instead of updating them.
		/// </summary>
		public void SetServerCipherKeys(byte[] first, byte[] second)
		{
			if (this.IsServer)
			{
				this.ReadState.Finish(second);
				this.WriteState.Finish(first);
				return;
			}
			this.ReadState.Finish(first);
			this.WriteState.Finish(second);
		}

		public static bool IsTls13Version(int te) { return te == 772; }

		/// <summary>
		/// Reads the index from the read state's cipher suite for the current ProtocolVersion. It
		/// must therefore run after both are set and before any hash, PRF or signature call.
		/// </summary>
		public void UpdateHashAlgorithm()
		{
			HashAlgorithmIndex = ReadState.Signer.GetVersionAllowance(ProtocolVersion);
		}

		public byte[] ComputeHandshakeHash(byte[] data)
		{
			switch (HashAlgorithmIndex)
			{
				case 2:
					return CryptoUtilities.CreateHashAlgorithm("SHA384").ComputeHash(data);
				case 1:
					return CryptoUtilities.CreateHashAlgorithm("SHA256").ComputeHash(data);
				case 0:
					return CryptoUtilities.CreateHashFromProvider("MD5SHA1").ComputeHash(data);
				default:
					throw new PgpException(276, "Unsupported TLS version.");
			}
		}

		/// <summary>
		/// Builds the content signed in a CertificateVerify: 64 bytes of value 32, a context label,
		/// one zero byte, then the handshake hash. certificateVerifyHash true means the peer's
		/// message, so the label names the peer's role (a server picks the client label) and
		/// PeerSignatureScheme applies. False uses the own role's label and SignatureScheme.
		/// Schemes 2055 and 2056 get the content unhashed; others hash it with the scheme's hash,
		/// and SignatureHashName throws for an unknown scheme.
		/// </summary>
		public byte[] ComputeCertificateVerify(byte[] handshakeMessages, bool certificateVerifyHash)
		{
			byte[] handshakeHash = ComputeHandshakeHash(handshakeMessages);
			ByteBuffer2 content = new ByteBuffer2();
			for (int i = 0; i < 64; i++)
			{
				content.Append(32);
			}
			if (this.IsServer)
			{
				if (certificateVerifyHash)
				{
					content.Append(TlsUtilities.ClientCertVerifyLabel);
				}
				else
				{
					content.Append(TlsUtilities.ServerCertVerifyLabel);
				}
			}
			else if (certificateVerifyHash)
			{
				content.Append(TlsUtilities.ServerCertVerifyLabel);
			}
			else
			{
				content.Append(TlsUtilities.ClientCertVerifyLabel);
			}
			content.Append(0);
			content.Append(handshakeHash);
			int scheme = certificateVerifyHash ? PeerSignatureScheme : SignatureScheme;
			if (scheme == 2055 || scheme == 2056)
			{
				return content.ToByteArray();
			}
			return CryptoUtilities.CreateHashAlgorithm(TlsUtilities.SignatureHashName(scheme)).ComputeHash(content.ToByteArray());
		}

		/// <summary>
		/// peer true yields the label for the other side's Finished message, false the own side's.
		/// SSL 3.0 uses the sender labels instead of the finished labels.
		/// </summary>
		public byte[] GetFinishedLabel(bool peer)
		{
			if (peer)
			{
				if (this.IsSsl30())
				{
					if (!IsServer)
					{
						return TlsUtilities.ServerSenderLabel;
					}
					return TlsUtilities.ClientSenderLabel;
				}
				if (!IsServer)
				{
					return TlsUtilities.ServerFinishedLabel;
				}
				return TlsUtilities.ClientFinishedLabel;
			}
			if (this.IsSsl30())
			{
				if (!IsServer)
				{
					return TlsUtilities.ClientSenderLabel;
				}
				return TlsUtilities.ServerSenderLabel;
			}
			if (!IsServer)
			{
				return TlsUtilities.ClientFinishedLabel;
			}
			return TlsUtilities.ServerFinishedLabel;
		}

		public CacheEntry GetKeyMaterial()
		{
			return new CacheEntry(SessionId, ExportContext);
		}

		/// <summary>
		/// Copies only the negotiated identity, randoms, certificates, version and hash index.
		/// Keys, handshake hash, verify data and the record states are left as they are, and arrays
		/// and certificates are shared by reference.
		/// </summary>
		public void CopyFrom(TlsSession predrs)
		{
			ClientRandom = predrs.ClientRandom;
			CipherSuite = predrs.CipherSuite;
			UseExtendedMaster = predrs.UseExtendedMaster;
			ExportContext = predrs.ExportContext;
			peerRsaParameters = predrs.peerRsaParameters;
			hasPeerRsaParameters = predrs.hasPeerRsaParameters;
			PeerCertificate = predrs.PeerCertificate;
			LocalCertificate = predrs.LocalCertificate;
			ProtocolVersion = predrs.ProtocolVersion;
			ServerRandom = predrs.ServerRandom;
			SessionId = predrs.SessionId;
			HashAlgorithmIndex = predrs.HashAlgorithmIndex;
		}

		/// <summary>
		/// True only when the read cipher suite reports IsWeak and either the peer's RSA modulus
		/// exceeds 512 bits or that modulus cannot be read (no peer certificate, or a
		/// CryptoException2). For example, a 1024-bit modulus gives true and a 512-bit one gives
		/// false. Exceptions of other types propagate.
		/// </summary>
		public bool IsLargeRsaKey()
		{
			bool result;
			if (ReadState.Signer.IsWeak())
			{
				if (PeerCertificate != null)
				{
					RSAParameters key;
					try
					{
						key = GetRsaPrivateParameters(PeerCertificate);
						result = new BigIntegerValue(1, key.Modulus).BitLength() > 512;
					}
					catch (CryptoException2)
					{
						result = true;
					}
				}
				else
				{
					result = true;
				}
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Double-checked locking makes concurrent first calls create the key once. Later calls
		/// return the same parameters, private part included, without taking the lock.
		/// </summary>
		public static RSAParameters GetEphemeralRsaParameters()
		{
			if (!ephemeralCreated)
			{
				lock (ephemeralLock)
				{
					if (!ephemeralCreated)
					{
						AsymmetricAlgorithm rsa2 = CryptoUtilities.CreateAsymmetricAlgorithm("RSA");
						CryptoUtilities.SetAsymmetricKeySize(rsa2, 512);
						ephemeralRsaParameters = (RSAParameters)CryptoUtilities.ExportAsymmetricKey(rsa2, true);
						ephemeralCreated = true;
					}
				}
			}
			return ephemeralRsaParameters;
		}

		/// <summary>
		/// An empty label leaves the seed unchanged; otherwise the label is prefixed, so a 13-byte
		/// label and a 64-byte seed give a 77-byte seed. A null label throws.
		/// </summary>
		public byte[] ComputeKeyedHash(byte[] secret, byte[] opt_label, byte[] opt_seed, int outlen)
		{
			byte[] seed = opt_seed;
			if (opt_label.Length != 0)
			{
				seed = TlsUtilities.Concat(opt_label, opt_seed);
			}
			return ComputePrf(secret, seed, outlen);
		}

		/// <summary>
		/// SSL 3.0 uses DerivePbeKey whatever the index. Otherwise index 1 and 2 select the SHA256
		/// and SHA384 HMAC derivations, and every other index, 0 included, selects DeriveXorHmac.
		/// </summary>
		public byte[] ComputePrf(byte[] secret, byte[] seed, int length)
		{
			if (this.IsSsl30())
			{
				return KeyDerivation.DerivePbeKey(secret, seed, length);
			}
			if (this.HashAlgorithmIndex == 1)
			{
				return KeyDerivation.DeriveHmacSha256(secret, seed, length);
			}
			if (this.HashAlgorithmIndex == 2)
			{
				return KeyDerivation.DeriveHmacSha384(secret, seed, length);
			}
			return KeyDerivation.DeriveXorHmac(secret, seed, length);
		}

		/// <summary>
		/// Only certificates with key algorithm 1 are accepted. The whole result is written,
		/// preceded by a 16-bit length from TLS 1.0 on and with no length under SSL 3.0, so a
		/// 2048-bit modulus writes 2 + 256 bytes.
		/// </summary>
		public void EncryptPremaster(byte[] premaster, ByteBuffer4 stream)
		{
			CertificateManager2 pBlock = LocalCertificate;
			byte[] encrypted = null;
			if (pBlock.GetKeyAlgorithmId() == 1)
			{
				encrypted = CryptoUtilities.EncryptWithKey(GetRsaPublicParameters(pBlock), premaster, false);
				int length = encrypted.Length;
				if (this.IsTls10OrLater())
				{
					stream.AppendUInt16(length);
				}
				stream.AppendSegment(encrypted, encrypted.Length - length, length);
				return;
			}
			throw new PgpException(278, "Public Key Encryption only supported with RSA certificates");
		}

		/// <summary>
		/// Runs DecryptWithKey with the private parameters of PeerCertificate, or with the shared
		/// 512-bit key when IsLargeRsaKey is true, then drops one leading zero byte. Only key
		/// algorithm 1 is accepted.
		/// </summary>
		public byte[] EncryptWithPublicKey(byte[] array)
		{
			CertificateManager2 certificate = PeerCertificate;
			if (certificate.GetKeyAlgorithmId() == 1)
			{
				return StripLeadingZero(CryptoUtilities.DecryptWithKey((IsLargeRsaKey() ? GetEphemeralRsaParameters() : GetRsaPrivateParameters(certificate)), array, false));
			}
			throw new PgpException(278, "Public Key Encryption only supported with RSA certificates");
		}

		public bool VerifySignature(byte[] signature, byte[] data, string hashName)
		{
			return VerifyWithCertificate(LocalCertificate, signature, data, hashName, IsPssScheme(SignatureScheme));
		}

		public bool VerifySignatureWithHash(byte[] signature, byte[] data, string hashName, bool usePss)
		{
			return VerifyWithCertificate(LocalCertificate, signature, data, hashName, usePss);
		}

		/// <summary>
		/// Dispatches on the key algorithm id. Id 1 uses RSA, with PSS as usePss says; 3 verifies a
		/// digest with the key from GetCertificateKey; 4 verifies the data itself with an empty
		/// hash name. Any other id takes the DSA path, which throws unless the id is 2.
		/// </summary>
		private bool VerifyWithCertificate(CertificateManager2 certificate, byte[] signature, byte[] data, string hashName, bool usePss)
		{
			if (certificate.GetKeyAlgorithmId() == 1)
			{
				return CryptoUtilities.VerifyDigestAdvanced(GetRsaPublicParameters(certificate), data, signature, hashName, usePss, hashName, -1);
			}
			if (certificate.GetKeyAlgorithmId() == 3)
			{
				return CryptoUtilities.VerifyDigest(GetCertificateKey(certificate), data, signature, hashName);
			}
			if (certificate.GetKeyAlgorithmId() == 4)
			{
				return CryptoUtilities.VerifyData(GetCertificateKey(certificate), data, signature, "");
			}
			return CryptoUtilities.VerifyDigest(GetDsaPublicParameters(certificate), data, signature, hashName);
		}

		/// <summary>
		/// Signs with the private key held by PeerCertificate. For ids 1 and 3 the hash follows
		/// HashAlgorithmIndex, except under TLS 1.3, where PeerSignatureScheme decides it. Id 4 is
		/// handled only under TLS 1.3; otherwise it falls through to the DSA path.
		/// </summary>
		public byte[] SignHash(byte[] data)
		{
			CertificateManager2 xBS = PeerCertificate;
			if (xBS.GetKeyAlgorithmId() == 1)
			{
				string hashName = "MD5SHA1";
				if (HashAlgorithmIndex == 1)
				{
					hashName = "SHA256";
				}
				if (HashAlgorithmIndex == 2)
				{
					hashName = "SHA384";
				}
				RSAParameters rsa = GetRsaPrivateParameters(xBS);
				if (this.IsTls13())
				{
					hashName = TlsUtilities.SignatureHashName(PeerSignatureScheme);
				}
				return CryptoUtilities.SignDigestCore(rsa, data, hashName, IsPssScheme(PeerSignatureScheme));
			}
			if (xBS.GetKeyAlgorithmId() == 3)
			{
				string hashName2 = "MD5SHA1";
				if (HashAlgorithmIndex == 1)
				{
					hashName2 = "SHA256";
				}
				if (HashAlgorithmIndex == 2)
				{
					hashName2 = "SHA384";
				}
				if (this.IsTls13())
				{
					hashName2 = TlsUtilities.SignatureHashName(PeerSignatureScheme);
				}
				return CryptoUtilities.SignDigestAdvanced(GetCertificateKey(xBS), data, hashName2, false, null, 0, true);
			}
			if (this.IsTls13() && xBS.GetKeyAlgorithmId() == 4)
			{
				return CryptoUtilities.SignData(GetCertificateKey(xBS), data, "");
			}
			// The raw DSA result is split into its first 20 bytes and the remainder, then
			// DER-encoded, so a 40-byte signature becomes two 20-byte integers. A result shorter
			// than 20 bytes throws.
			byte[] signature = CryptoUtilities.SignDigest(GetDsaPrivateParameters(xBS), data, "SHA1");
			byte[] rPart = new byte[20];
			byte[] sPart = new byte[signature.Length - rPart.Length];
			SystemUtils.CopyElements(signature, 0, rPart, 0, rPart.Length);
			SystemUtils.CopyElements(signature, rPart.Length, sPart, 0, sPart.Length);
			return CryptoUtilities.EncodeDerSignature(rPart, sPart);
		}

		/// <summary>
		/// Removes at most one zero byte: {0, 0x80, 0x01} becomes {0x80, 0x01}, while {0, 0, 1}
		/// keeps one zero. An empty array throws.
		/// </summary>
		public static byte[] StripLeadingZero(byte[] data)
		{
			if (data[0] == 0)
			{
				byte[] result = new byte[data.Length - 1];
				SystemUtils.CopyElements(data, 1, result, 0, result.Length);
				return result;
			}
			return data;
		}

		/// <summary>
		/// Throws for a missing certificate. The modulus and one exponent are always filled; the
		/// other fields are filled only when the key also implements IFullProvider and otherwise
		/// stay null.
		/// </summary>
		private RSAParameters GetRsaPrivateParameters(CertificateManager2 certificate)
		{
			if (certificate == null)
			{
				throw new PgpException(278, "Have no Certificate to get private keys from");
			}
			RSAParameters parameters = default(RSAParameters);
			IValueProvider key = (IValueProvider)certificate.GetPrivateKey();
			parameters.Modulus = ToUnsignedBytes(key.Modulus());
			parameters.D = ToUnsignedBytes(key.PublicExponent());
			if (key is IFullProvider)
			{
				IFullProvider fullKey = (IFullProvider)key;
				parameters.Exponent = ToUnsignedBytes(fullKey.PrivateExponent());
				parameters.P = ToUnsignedBytes(fullKey.Prime1());
				parameters.Q = ToUnsignedBytes(fullKey.Prime2());
				parameters.DP = ToUnsignedBytes(fullKey.Exponent1());
				parameters.DQ = ToUnsignedBytes(fullKey.Exponent2());
				parameters.InverseQ = ToUnsignedBytes(fullKey.Coefficient());
			}
			return parameters;
		}

		/// <summary>
		/// Needs a certificate with key algorithm 1. Parameters set through SetPeerRsaParameters
		/// take precedence over the certificate's own key, and a certificate without a public key
		/// yields empty parameters rather than an error.
		/// </summary>
		private RSAParameters GetRsaPublicParameters(CertificateManager2 certificate)
		{
			if (certificate != null && certificate.GetKeyAlgorithmId() == 1)
			{
				if (hasPeerRsaParameters)
				{
					return peerRsaParameters;
				}
				IItemProvider key = (IItemProvider)certificate.GetPublicKey();
				RSAParameters parameters = default(RSAParameters);
				if (key != null)
				{
					parameters.Modulus = ToUnsignedBytes(key.Modulus());
					parameters.Exponent = ToUnsignedBytes(key.PublicExponent());
				}
				return parameters;
			}
			throw new PgpException(278, "No RSA Public Key Available");
		}

		/// <summary>
		/// Makes no algorithm check; a null key or a missing group leaves the matching fields null.
		/// </summary>
		private DSAParameters GetDsaPrivateParameters(CertificateManager2 certificate)
		{
			if (certificate == null)
			{
				throw new PgpException(278, "Have no Certificate to get private keys from");
			}
			IRecordProvider key = (IRecordProvider)certificate.GetPrivateKey();
			DSAParameters parameters = default(DSAParameters);
			IGroupFactory group = null;
			if (key != null)
			{
				parameters.X = ToUnsignedBytes(key.PrivateValue());
				group = key.Parameters();
			}
			if (group != null)
			{
				parameters.P = ToUnsignedBytes(group.Prime());
				parameters.G = ToUnsignedBytes(group.Generator());
				parameters.Q = ToUnsignedBytes(group.Subprime());
			}
			return parameters;
		}

		/// <summary>
		/// Throws unless the certificate has key algorithm 2 and a public key. Missing group
		/// parameters leave P, G and Q null.
		/// </summary>
		private DSAParameters GetDsaPublicParameters(CertificateManager2 certificate)
		{
			if (certificate != null && certificate.GetKeyAlgorithmId() == 2)
			{
				IContainer key = (IContainer)certificate.GetPublicKey();
				if (key != null)
				{
					DSAParameters parameters = default(DSAParameters);
					IGroupFactory group = null;
					parameters.Y = ToUnsignedBytes(key.PublicValue());
					group = key.Parameters();
					if (group != null)
					{
						parameters.P = ToUnsignedBytes(group.Prime());
						parameters.G = ToUnsignedBytes(group.Generator());
						parameters.Q = ToUnsignedBytes(group.Subprime());
					}
					return parameters;
				}
			}
			throw new PgpException(278, "No DSA Public Key Available");
		}

		/// <summary>
		/// Id 4 is converted to the Ed form; every other id is converted to the EC form.
		/// </summary>
		private CertificateKey GetCertificateKey(CertificateManager2 certificate)
		{
			if (certificate.GetKeyAlgorithmId() == 4)
			{
				return (CertificateKey)CertificateEncoding.ToEdParametersObject(certificate);
			}
			return (CertificateKey)CertificateEncoding.ToEcParametersObject(certificate);
		}

		/// <summary>
		/// Null passes through as null. Otherwise the value is rebuilt with sign argument 1 and a
		/// single leading zero byte is dropped, so the RSA and DSA fields carry no sign byte.
		/// </summary>
		private byte[] ToUnsignedBytes(BigIntegerValue value)
		{
			if (value == null)
			{
				return null;
			}
			return StripLeadingZero(new BigIntegerValue(1, value.ToByteArray()).ToByteArray());
		}

		/// <summary>
		/// Counts only under TLS 1.3, and only for 2052 to 2054; 2057 to 2059 give false.
		/// </summary>
		private bool IsPssScheme(int scheme)
		{
			return this.IsTls13() && (scheme == 2052 || scheme == 2053 || scheme == 2054);
		}
	}

}
