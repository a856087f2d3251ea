/*
 * Provides elliptic-curve signing and verification, ECDH-style key agreement with several key
 * derivation functions, ECIES encryption and EdDSA, all working on the one CertificateKey held in
 * the key field. The useCng flag chooses the path: Windows CNG calls through ncrypt.dll, or
 * managed big-number and curve arithmetic. For CNG, each operation rebuilds a key blob from the
 * current key, imports it, runs the ncrypt call and frees the handles in finally. ECIES keeps
 * state between calls: ConfigureEcies must run first to set the cipher transform, MAC and
 * ephemeral point, then the Transform calls and a Finalize call follow in order, with leftover
 * carrying partial blocks between them. Edwards keys go to the Ed25519 and Ed448 routines, and the
 * shared fields signatureFormat, context and pureEdDsa shape several of these paths.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo {
    /// <summary>
    /// Derives from AsymmetricAlgorithm but keeps all key material in the private key field.
    /// Nothing resets an instance between operations, so the curve id, CNG mode, signature format,
    /// EdDSA context and ECIES state set for one call stay in force for later calls on the same
    /// object.
    /// </summary>
    internal sealed class CngEcdsa : AsymmetricAlgorithm {
        public const int HashSha1 = 0x00;
        public const int HashSha256 = 0x01;
        public const int HashSha384 = 0x02;

        public const int HashSha512 = 0x03;
        public const int HashMd2 = 0x04;
        public const int HashMd4 = 0x05;
        public const int HmacSha256Id = 0x08;
        public const int HmacSha384Id = 0x09;
        public const int HmacSha512Id = 0x0A;
        public const int HmacMd5Id = 0x0B;
        public const int HashNone = 0x0C;
        /// <summary>
        /// Curve ids stored in key.CurveId. Methods in this class also test literal ids: 2 (mapped
        /// to the P521 CNG algorithm name and 66-byte coordinates), and 7, 8 and 9 (blobs with 20-,
        /// 24- and 28-byte coordinates in ImportKoblitzBlob).
        /// </summary>
        public const int CurveP256Id = 0x00;
        public const int CurveP384Id = 0x01;
        /// <summary>
        /// Values for the kdf argument of DeriveSharedSecret. GetKdfHashName and CreateKdfHash turn
        /// them into hash names. The range KdfHmacSha1..KdfHmacMd5 (7..11) selects a keyed HMAC,
        /// KdfNone selects the TLS PRF, and KdfTruncate returns the agreed secret itself.
        /// </summary>
        public const int KdfHashSha1 = 0x00;
        public const int KdfHashSha256 = 0x01;
        public const int KdfHashSha384 = 0x02;
        public const int KdfHashSha512 = 0x03;
        public const int KdfHashMd2 = 0x04;
        public const int KdfHashMd4 = 0x05;
        public const int KdfHashMd5 = 0x06;
        public const int KdfHmacSha1 = 0x07;
        public const int KdfHmacSha256 = 0x08;
        public const int KdfHmacSha384 = 0x09;
        public const int KdfHmacSha512 = 0x0A;
        public const int KdfHmacMd5 = 0x0B;
        public const int KdfNone = 0x0C;
        public const int KdfUnknown13 = 0x0D;
        /// <summary>
        /// 0x63 is 99. DeriveSharedSecret tests it separately from the 0..13 range, sending it to
        /// the TRUNCATE KDF in CNG and to the unmodified secret on the managed path.
        /// </summary>
        public const int KdfTruncate = 0x63;
        public const int KeyBlobPlain = 0x00;
        public const int KeyBlobCompressed = 0x01;
        public const int KeyBlobHybrid = 0x02;
        public const int ParamSetType0 = 0x00;
        public const int ParamSetType1 = 0x01;
        public const int ParamSetType2 = 0x02;
        public const int ParamSetType3 = 0x03;
        public const int ParamSetType4 = 0x04;
        public const int PolicyNone = 0x00;
        public const int PolicyFlag1 = 0x01;
        public const int PolicyFlag2 = 0x02;
        public const int PolicyFlag3 = 0x03;
        public const int PolicyFlag4 = 0x04;
        public const int PolicyFlag5 = 0x05;

        public const int KeyUsageSign = 0x00;
        public const int KeyUsageEncrypt = 0x01;

        // internal variables
        private bool useCng;
        /// <summary>
        /// Signature encoding. Managed signing writes r||s for 0 and DER for any other value; CNG
        /// signing converts to DER only for 1. VerifyHashManaged detects DER by parsing, not by
        /// reading this field.
        /// </summary>
        private int signatureFormat;
        /// <summary>
        /// Passed to CertificateKey.IsValid by ImportParameters and ValidateKey, so the same flag
        /// governs imported keys and keys checked before managed operations.
        /// </summary>
        private bool validatePrivateKey;
        /// <summary>
        /// When true, and the signature is raw (format 1 when signing, non-DER when verifying), the
        /// hash is reduced modulo the order n instead of having its excess low bits shifted off.
        /// </summary>
        private bool reduceHash;
        /// <summary>
        /// kdfDigestId through pureEdDsa, except pureEdDsa, hold ECIES state. ConfigureEcies writes
        /// them, DeriveEciesKeys and the Transform and Finalize methods read them, and
        /// FinalizeEncryption and EncryptXor clear part of them.
        /// </summary>
        private int kdfDigestId;
        private int encryptionId;
        /// <summary>
        /// Zero means the MAC key length equals the output size of the chosen HMAC; otherwise it is
        /// macKeyBits / 8 bytes.
        /// </summary>
        private int macKeyBits;
        /// <summary>
        /// Passed as mode to DeriveKdf: 0 numbers the hash blocks from 0, any other value numbers
        /// them from 1.
        /// </summary>
        private int kdfMode;
        /// <summary>
        /// Only ECIES passes this to ComputeSharedSecret; the agreement methods always pass false.
        /// </summary>
        private bool useCofactor;
        private byte[] kdfSharedInfo;
        private byte[] macSharedInfo;
        private byte[] cipherIV;
        /// <summary>
        /// Created by DeriveEciesKeys for AES and 3DES. TransformEncrypt throws while it is null,
        /// and FinalizeEncryption sets it back to null.
        /// </summary>
        private ICryptoTransform cipherTransform;
        private HmacBase mac;
        /// <summary>
        /// Encrypt mode: the encoded ephemeral public point waiting to be written before the first
        /// ciphertext bytes. Decrypt mode: the point bytes gathered so far from the start of the
        /// input, until ephemeralBlockLength is reached.
        /// </summary>
        private byte[] ephemeralBlock;
        /// <summary>
        /// Input bytes held back between calls: a partial cipher block when encrypting, and the
        /// unprocessed tail (last block plus MAC tag) when decrypting.
        /// </summary>
        private byte[] leftover;
        /// <summary>
        /// Total length of the encoded ephemeral point, 2 * field bytes + 1. Decryption uses it to
        /// know where the point ends and the ciphertext starts.
        /// </summary>
        private int ephemeralBlockLength;
        /// <summary>
        /// Selects DeriveKdfAlternate instead of DeriveKdf; the two differ only in how many bytes
        /// they copy from the final hash block.
        /// </summary>
        private bool truncatedKdf;
        /// <summary>
        /// When true, the EdDSA entry points use the ph routines with prehashed input, so the data
        /// passed in must already be a 64-byte hash.
        /// </summary>
        private bool pureEdDsa;

        /// <summary>
        /// Laid out like the native buffer-descriptor structure that NCryptDeriveKey reads; field
        /// order and sizes must match the native layout, so fields must not be reordered.
        /// </summary>
        internal struct BufferDescriptor {
            public int Version;
            public int BufferCount;
            public IntPtr BuffersPointer;
        }

        /// <summary>
        /// One native parameter buffer: byte size, a numeric type telling CNG what the bytes are,
        /// and a pointer to unmanaged memory that must stay valid for the whole NCryptDeriveKey
        /// call.
        /// </summary>
        internal struct CngBuffer {
            public int BufferSize;
            public int BufferType;
            public IntPtr BufferPointer;
        }

        /// <summary>
        /// Used as the Ed25519 signature length, the required TLS seed length and the prehash
        /// length, and, in the Ed25519 clamping, as the bit value 0x40.
        /// </summary>
        private const int Length64 = 64;
        private const int Ed448SignatureLength = 114;
        private const int Ed448PublicKeyLength = 56;
        private const int X448KeyLength = 56;
        /// <summary>
        /// The expanded secret key used by DeriveExpandedKey and SchnorrSign is 144 bytes: a
        /// 56-byte scalar, a 56-byte encoded public element, then the 32-byte seed at SeedOffset
        /// (112 + 32 = 144).
        /// </summary>
        private const int ExpandedKeyLength = 144;
        private const int SeedOffset = 112;

        public static string EcPublicKeyOid = "1.2.840.10045.2.1";

        /// <summary>
        /// KDF names passed as pwszKDF to NCryptDeriveKey. DeriveKeyCng compares kdfName against
        /// these exact static instances to decide which parameter buffers to build.
        /// </summary>
        public static string HashKdfName = "HASH";
        public static string HmacKdfName = "HMAC";
        public static string TlsPrfKdfName = "TLS_PRF";
        public static string ConcatKdfName = "SP800_56A_CONCAT";
        public static string TruncateKdfName = "TRUNCATE";

        /// <summary>
        /// CNG algorithm ids chosen by GetCngAlgorithmName. The generic ECDSA id needs a curve name
        /// property, which GenerateCngKey sets from GetCngCurveName.
        /// </summary>
        private static string AlgorithmP256 = "ECDSA_P256";
        private static string AlgorithmP384 = "ECDSA_P384";
        private static string AlgorithmP521 = "ECDSA_P521";
        private static string AlgorithmEcdsa = "ECDSA";
        private static string CurveSecp160k1 = "secP160k1";
        private static string CurveSecp192k1 = "secP192k1";
        private static string CurveSecp224k1 = "secP224k1";
        private static string CurveSecp256k1 = "secP256k1";

        private static string CurveNameProperty = "ECCCurveName";
        /// <summary>
        /// Every CNG key in this class is created or imported through this provider, opened on
        /// demand by OpenStorageProvider.
        /// </summary>
        private static string StorageProviderName = "Microsoft Software Key Storage Provider";
        /// <summary>
        /// Written as the key's export policy in GenerateCngKey before finalization, so
        /// NCryptExportKey can return the private blob afterwards.
        /// </summary>
        private static int AllowPlaintextExport = 0x00000002;
        private static byte[] EmptyBytes = new byte[0];
        /// <summary>
        /// Exception messages shared by the EdDSA and Schnorr routines for length checks on keys,
        /// signatures, hashes and contexts.
        /// </summary>
        private static string BadKeyLength = "Bad key parameter length";
        private static string BadPublicKeyLength = "Bad public key parameter length";
        private static string BadSecretKeyLength = "Bad secret key parameter length";
        private static string BadSignatureLength = "Bad signature parameter length";
        private static string BadHashLength = "Bad message hash length";
        private static string BadContextLength = "Bad context parameter length";

        /// <summary>
        /// Domain prefix hashed before the encoded context length and the context in the Ed25519ctx
        /// routines. The ph prefix below is identical except for its last byte, 0x00 here against
        /// 0x01 there, which keeps the two signature kinds from matching.
        /// </summary>
        private static byte[] Ed25519CtxPrefix = new byte[] {
                0x53, 0x69, 0x67, 0x45, 0x64, 0x32, 0x35, 0x35, 0x31, 0x39, 0x20, 0x6e, 0x6f, 0x20, 0x45, 0x64,
                0x32, 0x35, 0x35, 0x31, 0x39, 0x20, 0x63, 0x6f, 0x6c, 0x6c, 0x69, 0x73, 0x69, 0x6f, 0x6e, 0x73,
                0x00
            };
        private static byte[] Ed25519PhPrefix = new byte[] {
                0x53, 0x69, 0x67, 0x45, 0x64, 0x32, 0x35, 0x35, 0x31, 0x39, 0x20, 0x6e, 0x6f, 0x20, 0x45, 0x64,
                0x32, 0x35, 0x35, 0x31, 0x39, 0x20, 0x63, 0x6f, 0x6c, 0x6c, 0x69, 0x73, 0x69, 0x6f, 0x6e, 0x73,
                0x01
            };
        /// <summary>
        /// Prefixes hashed first in the Ed448 routines, with the same last-byte difference between
        /// the plain and ph forms.
        /// </summary>
        private static byte[] Ed448Prefix = new byte[] { 0x53, 0x69, 0x67, 0x45, 0x64, 0x34, 0x34, 0x38, 0x00 };
        private static byte[] Ed448PhPrefix = new byte[] { 0x53, 0x69, 0x67, 0x45, 0x64, 0x34, 0x34, 0x38, 0x01 };
        /// <summary>
        /// Labels hashed ahead of the seed in DeriveExpandedKey and SchnorrSign, so the key scalar
        /// and the nonce come from separate hash inputs built from the same seed.
        /// </summary>
        private static byte[] DerivePkLabel = new byte[] { 0x64, 0x65, 0x72, 0x69, 0x76, 0x65, 0x70, 0x6b };
        private static byte[] SignNonceLabel = new byte[] { 0x73, 0x69, 0x67, 0x6e, 0x6f, 0x6e, 0x63, 0x65 };

        /// <summary>
        /// P/Invoke declarations into ncrypt.dll. Each returns a status where 0 means success;
        /// callers pass any other value to CheckStatus, which throws.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptOpenStorageProvider(out IntPtr phProvider, string pszProviderName, int dwFlags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptCreatePersistedKey(IntPtr hProvider, out IntPtr phKey, string pszAlgId, string pszKeyName, int dwLegacyKeySpec, int dwFlags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptSetProperty(IntPtr hObject, string pszProperty, byte[] pbValue, int cbValue, uint dwFlags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptGetProperty(IntPtr hObject, string pszProperty, byte[] pbOutput, int cbOutput, out int pcbResult, uint dwFlags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptFinalizeKey(IntPtr hKey, int dwFlags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptExportKey(IntPtr hKey, IntPtr hExportKey, string pszBlobType, IntPtr pParameterList, byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptExportKey(IntPtr hKey, IntPtr hExportKey, string pszBlobType, out BufferDescriptor pParameterList, byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

        /// <summary>
        /// Sign and verify take IntPtr.Zero for padding info, since ECDSA uses no padding. For
        /// these keys the native signature is r followed by s, each the size of a coordinate.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptSignHash(IntPtr hKey, IntPtr pPaddingInfo, byte[] pbHashValue, int cbHashValue, byte[] pbSignature, int cbSignature, out int pcbResult, int dwFlags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptVerifySignature(IntPtr hKey, IntPtr pPaddingInfo, byte[] pbHashValue, int cbHashValue, byte[] pbSignature, int cbSignature, int dwFlags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptImportKey(IntPtr hProvider, IntPtr hImportKey, string pszBlobType, IntPtr pParameterList, out IntPtr phKey, byte[] pbData, int cbData, int dwFlags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptSecretAgreement(IntPtr hPrivKey, IntPtr hPubKey, out IntPtr phAgreedSecret, int dwFlags);

        /// <summary>
        /// Called twice by each derive method: first with a null output to learn the size, then
        /// with a buffer of that size.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptDeriveKey(IntPtr hPrivKey, string pwszKDF, ref BufferDescriptor pParameterList, byte[] pbDerivedKey, int cbDerivedKey, out int pcbResult, int dwFlags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptFreeObject(IntPtr hObject);

        /// <summary>
        /// Hides the base factory with new, so AsymmetricAlgorithm.Create still resolves to the
        /// base method; this one always returns a CngEcdsa.
        /// </summary>
        public static new AsymmetricAlgorithm Create() {
            return CreateByName("ECC");
        }
        /// <summary>
        /// Accepts only the exact, case-sensitive name "ECC"; any other name throws
        /// CryptoException2, and a null name throws NullReferenceException from the Equals call.
        /// </summary>
        public static AsymmetricAlgorithm CreateByName(string name) {
            if (name.Equals("ECC")) {
                return new CngEcdsa();
            } else {
                throw new CryptoException2("ECC implementation " + name + " is not supported.");
            }
        }

        // Class variables
        private CertificateKey key = new CertificateKey();
        /// <summary>
        /// AES key size in bits, used by DeriveEciesKeys; ConfigureEcies overwrites it with
        /// cipherKeySize.
        /// </summary>
        private int cipherKeyBits = 256;
        /// <summary>
        /// Applied to the ECIES cipher. With PKCS7, the final transform of fewer than one block's
        /// worth of bytes yields exactly one block, which is the size FinalizeEncryption reserves
        /// for it.
        /// </summary>
        private PaddingMode paddingMode = PaddingMode.PKCS7;
        /// <summary>
        /// When true, DeriveEciesKeys puts the ephemeral point in front of the shared secret, and
        /// ComputeMac adds an 8-byte bit length of the shared info to the tag input.
        /// </summary>
        private bool includeEphemeralKey = true;
        /// <summary>
        /// The EdDSA context; empty by default, which selects plain Ed25519 signing.
        /// </summary>
        private byte[] context = EmptyBytes;

        // Methods
        public CngEcdsa() {
            // New instances use the managed arithmetic until SetCngMode(true) is called.
            useCng = false;
        }

        public void SetCngMode(bool value) {
            useCng = value;
        }

        public bool IsCngMode() {
            return useCng;
        }

        /// <summary>
        /// Values other than 0 and 1 produce DER on the managed path but raw r||s on the CNG path.
        /// </summary>
        public void SetSignatureFormat(int value) {
            signatureFormat = value;
        }

        public void SetValidatePrivateKey(bool value) {
            validatePrivateKey = value;
        }

        public bool IsValidatePrivateKey() {
            return validatePrivateKey;
        }

        /// <summary>
        /// Changes only the id on the current key; coordinates already present are kept, and
        /// ExportParameters generates a new pair only when no public key exists.
        /// </summary>
        public void SetCurveId(int value) {
            key.CurveId = value;
        }

        public int GetCurveId() {
            return key.CurveId;
        }

        public byte[] GetContext() {
            return context;
        }

        /// <summary>
        /// Stored by reference. For Ed25519, an empty context selects Ed25519 and a non-empty one
        /// selects Ed25519ctx, whose routines accept 1..255 bytes.
        /// </summary>
        public void SetContext(byte[] value) {
            context = value;
        }

        public bool IsPureEdDsa() {
            return pureEdDsa;
        }

        /// <summary>
        /// When true, SignEdDsa and VerifyEdDsa call the ph routines with prehashed = true, and
        /// SignHash and VerifyHash accept Edwards keys instead of throwing.
        /// </summary>
        public void SetPureEdDsa(bool value) {
            pureEdDsa = value;
        }

        public override void FromXmlString(string xmlString) {
        }

        public override string ToXmlString(bool includePrivateParameters) {
            return "";
        }

        /// <summary>
        /// Generates a key lazily when none has a public part. In CNG mode only Weierstrass curves
        /// can be generated, through the native provider. The managed path replaces the key object
        /// with a new pair for the current CurveId.
        /// </summary>
        public CertificateKey ExportParameters(bool includePrivate) {
            if (!key.HasPublicKey()) {
                if (useCng) {
                    if (key.IsWeierstrassCurve()) {
                        // CNG key
                        GenerateCngKey();
                    } else {
                        throw new PgpException("Cannot create key with CNG.");
                    }
                } else {
                    key = CertificateKey.GenerateKeyPair(key.CurveId);
                }
            }
            // Returns a separate CertificateKey filled by CopyFrom, with private parts only when
            // includePrivate is true, so callers work on their own object, not on the key field.
            CertificateKey result = new CertificateKey();
            result.CopyFrom(key, includePrivate);
            return result;
        }

        /// <summary>
        /// Validation comes first, so an invalid parameter set throws and leaves the current key
        /// unchanged; a valid one is copied in with its private parts.
        /// </summary>
        public void ImportParameters(CertificateKey parameters) {
            if (!parameters.IsValid(validatePrivateKey)) {
                throw new CryptoException2("Specified ECC parameters are invalid.");
            }
            key.CopyFrom(parameters, true);
        }

        /// <summary>
        /// Edwards keys sign the raw data and ignore hashAlgorithm. Other keys hash with the
        /// resolved algorithm and pass the digest to SignHash, which chooses CNG or managed
        /// signing.
        /// </summary>
        public byte[] SignData(byte[] data, object hashAlgorithm) {
            if (key.IsEdwardsCurve()) {
                return SignEdDsa(data);
            }
            HashAlgorithm hash = GetHashAlgorithm(hashAlgorithm);
            return SignHash(hash.ComputeHash(data));
        }

        /// <summary>
        /// Same dispatch as SignData but with a fixed hasher, so the caller passes no algorithm;
        /// the result depends on that hasher's output length.
        /// </summary>
        public byte[] SignDataSha256(byte[] data) {
            if (key.IsEdwardsCurve()) {
                return SignEdDsa(data);
            }
            HashAlgorithm hash = new Sha1Hasher();
            return SignHash(hash.ComputeHash(data));
        }

        /// <summary>
        /// Edwards keys verify the raw data; others hash with the same fixed hasher as
        /// SignDataSha256 and go through VerifyHash.
        /// </summary>
        public bool VerifyData(byte[] data, byte[] signature)
        {
            if (key.IsEdwardsCurve()) {
                return VerifyEdDsa(data, signature);
            }
            HashAlgorithm hash = new Sha1Hasher();
            return VerifyHash(hash.ComputeHash(data), signature);
        }

        /// <summary>
        /// Has no Edwards branch of its own. For an Edwards key, VerifyHash accepts the digest only
        /// in pureEdDsa mode and otherwise throws.
        /// </summary>
        public bool VerifyDataWithHash(byte[] data, byte[] signature, HashAlgorithm hash) {
            return VerifyHash(hash.ComputeHash(data), signature);
        }

        /// <summary>
        /// The Edwards check comes before the null check, so for Edwards keys a null hash reaches
        /// SignEdDsa instead of raising ArgumentNullException here.
        /// </summary>
        public byte[] SignHash(byte[] hash) {
            if (key.IsEdwardsCurve()) {
                if (IsPureEdDsa()) {
                    return SignEdDsa(hash);
                }
                else {
                    throw new PgpException("PureEdDSA is not supported by signHash.");
                }
            }
            if (hash == null)
                throw new ArgumentNullException("rgbHash");

            // The public coordinates are required even for signing: CNG builds its key blob from X
            // and Y, and the managed path validates the whole key.
            if (key.PublicX == null || key.PublicY == null) {
                throw new CryptoException2("Specified ECC parameters are invalid.");
            }

            if(key.PrivateKey == null)
                throw new CryptoException2("Cannot sign without a private key.");
            // Both paths take the hash as given; truncation or reduction to the order happens
            // inside SignHashManaged, or in CNG.
            if (useCng) {
                return SignHashCng(hash);
            }
            return SignHashManaged(hash);
        }

        /// <summary>
        /// Same order of checks as SignHash, except that no private key is needed; the CNG path
        /// returns false on any native failure instead of throwing.
        /// </summary>
        public bool VerifyHash(byte[] hash, byte[] signature)
        {
            if (key.IsEdwardsCurve()) {
                if (IsPureEdDsa()) {
                    return VerifyEdDsa(hash, signature);
                }
                else {
                    throw new PgpException("PureEdDSA is not supported by signHash.");
                }
            }
            if (hash == null)
                throw new ArgumentNullException("rgbHash");
            if (signature == null)
                throw new ArgumentNullException("rgbSignature");

            if (key.PublicX == null || key.PublicY == null) {
                throw new CryptoException2("Specified ECC parameters are invalid.");
            }

            // In CNG mode, DER signatures are converted to raw r||s first by
            // NormalizeSignatureHalves, inside VerifyHashCng.
            if (useCng) {
                return VerifyHashCng(hash, signature);
            }
            return VerifyHashManaged(hash, signature);
        }

        /// <summary>
        /// Maps the numeric kdf to a CNG KDF name: the HMAC range gives HMAC, KdfNone gives
        /// TLS_PRF, KdfTruncate gives TRUNCATE, and every other value gives HASH. For example, kdf
        /// 8 gives HMAC, and GetKdfHashName later supplies SHA256. The managed path uses the same
        /// numbers directly.
        /// </summary>
        public byte[] DeriveSharedSecret(CertificateKey publicKey, int kdf, byte[] prepend, byte[] append, byte[] hmacKey) {
            if (useCng) {
                // X25519 and X448 keys are rejected before any native work, because the CNG blob
                // builder supports only the Weierstrass curve ids.
                if (key.IsX25519() || key.IsX448()) {
                    throw new CryptoException2("X25519/X448 is not supported by CNG.");
                }
                string kdfName = CngEcdsa.HashKdfName;
                if (kdf >= KdfHmacSha1 && kdf <= KdfHmacMd5)
                    kdfName = CngEcdsa.HmacKdfName;
                else if (kdf == KdfNone)
                    kdfName = CngEcdsa.TlsPrfKdfName;
                else if (kdf == CngEcdsa.KdfTruncate)
                    kdfName = CngEcdsa.TruncateKdfName;

                return DeriveKeyCng(publicKey, kdfName, kdf, prepend, append, hmacKey);
            } else {
                return DeriveSharedSecretManaged(publicKey, kdf, prepend, append, hmacKey);
            }
        }

        /// <summary>
        /// Concatenation KDF over the agreed secret. CNG accepts only SHA256, compared without
        /// regard to case, or no name; the managed path takes any name CryptoUtilities can create
        /// and defaults to SHA256 when none is given.
        /// </summary>
        public byte[] DeriveKeyMaterial(CertificateKey publicKey, string hashName, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo) {
            if (useCng) {
                if (hashName != null && hashName.Length > 0 && !hashName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("SHA256")) {
                    throw new CryptoException2("Unsupported KDF Hash algorithm.");
                }
                return DeriveConcatKdfCng(publicKey, algorithmId, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);
            } else {
                if (hashName == null || hashName.Length == 0) {
                    hashName = "SHA256";
                }
                return DeriveConcatKdfManaged(publicKey, hashName, algorithmId, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);
            }
        }

        /// <summary>
        /// HASH and HMAC ids that share a digest map to the same name. KdfNone and unknown ids give
        /// an empty string, which DeriveKeyCng uses only on paths that send no hash-name buffer.
        /// </summary>
        private static string GetKdfHashName(int kdf) {
            switch (kdf) {
                case KdfHashSha1:
                case KdfHmacSha1:
                    return "SHA1";
                case KdfHashSha256:
                case KdfHmacSha256:
                    return "SHA256";
                case KdfHashSha384:
                case KdfHmacSha384:
                    return "SHA384";
                case KdfHashSha512:
                case KdfHmacSha512:
                    return "SHA512";
                case KdfHashMd2:
                    return "MD2";
                case KdfHashMd4:
                    return "MD4";
                case KdfHashMd5:
                case KdfHmacMd5:
                    return "MD5";
                case KdfNone:
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Both keys must be set and on the same curve id. BuildKeyBlob sizes the peer's
        /// coordinates with the own key's size, so a curve mismatch would produce a malformed blob.
        /// </summary>
        private void ValidateAgreementKeys(CertificateKey publicKey) {
            if (!key.HasPrivateKey()) {
                throw new CryptoException2("Cannot compute agreement without a private key.");
            }
            if (publicKey == null || !publicKey.HasPublicKey())
                throw new CryptoException2("ECDH public key not set.");

            // Compares ids only; a peer point that is not on the curve is not detected here.
            if (key.CurveId != publicKey.CurveId)
                throw new CryptoException2("This operation must be performed with the same curve.");
        }

        // kdfName selects the CNG key derivation function:
        //              : HASH : The hash algorithm function will be used to compute the derived key.
        //              : HMAC : The HMAC algorithm using the specified hash will be used to compute the derived key.
        //              : TLS_PRF : The TLS Key Derivation Function will be used to compute the derived key.
        //              : TRUNCATE : The existing secret agreement value will be truncated without any other modifications.
        private byte[] DeriveKeyCng(CertificateKey publicKey, string kdfName, int kdf, byte[] prepend, byte[] append, byte[] hmacKey) {
            // Steps: validate the TLS inputs, build the agreement handle, fill one CngBuffer per
            // parameter in the order the KDF expects, pin that array, ask CNG for the output size,
            // derive, then free everything in finally. The TLS checks must run before the native
            // work so that missing inputs throw a clear message.
            ValidateAgreementKeys(publicKey);

            if (kdfName == TlsPrfKdfName) {
                if (prepend == null || append == null || append.Length == 0 || prepend.Length == 0) {
                    throw new CryptoException2("TLSSeed and TLSLabel must be set.");
                }
            }

            // The TLS seed is passed in append and the label in prepend; the seed must be exactly
            // 64 bytes.
            if (kdfName == TlsPrfKdfName && append.Length != Length64) {
                throw new CryptoException2("TLSSeed must be 64 bytes long.");
            }

            if (kdfName == TlsPrfKdfName) {
                if (prepend == null || prepend.Length == 0) {
                    throw new CryptoException2("TLSLabel must be specified.");
                }
            }

            // For HMAC, kdf 9 and 10 give SHA384 and SHA512; the name travels as a UTF-16 string
            // in the first buffer.
            string hashName = GetKdfHashName(kdf);
            byte[] derived = null;
            UInt32 status = 0;
            IntPtr secretHandle = IntPtr.Zero;
            IntPtr prependPtr = IntPtr.Zero;
            IntPtr appendPtr = IntPtr.Zero;
            IntPtr hmacKeyPtr = IntPtr.Zero;
            IntPtr hashNamePtr = IntPtr.Zero;
            System.Runtime.InteropServices.GCHandle pin = new System.Runtime.InteropServices.GCHandle();


            try {
                // Owns a new secret-agreement handle that the finally block releases through
                // FreeHandle.
                secretHandle = CreateSecretAgreement(publicKey);

                BufferDescriptor descriptor = new BufferDescriptor();
                CngBuffer[] buffers = new CngBuffer[0];


                // Slot counts per KDF: HASH uses 3 (hash name, prepend, append), HMAC uses 4 (hash
                // name, HMAC key, prepend, append), TLS_PRF uses 2 (label, seed). TRUNCATE keeps
                // the empty array and a zeroed descriptor.
                if (kdfName == CngEcdsa.HashKdfName) {
                    buffers = new CngBuffer[3];
                }
                else if (kdfName == CngEcdsa.HmacKdfName) {
                    buffers = new CngBuffer[4];
                }
                else if (kdfName == CngEcdsa.TlsPrfKdfName) {
                    buffers = new CngBuffer[2];
                }


                // Every slot allocated above is filled in this block, so BufferCount =
                // buffers.Length matches the slots written (3, 4 or 2).
                if (kdfName != CngEcdsa.TruncateKdfName) {
                    int index = 0;
                    if (kdfName != CngEcdsa.TlsPrfKdfName) {
                        // hash algorithm name
                        buffers[index].BufferType = 0x00;
                        // Byte size of a null-terminated UTF-16 string: "SHA256" gives (6 + 1) * 2
                        // = 14 bytes.
                        buffers[index].BufferSize = (hashName.Length + 1) * 0x02;
                        hashNamePtr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(hashName);
                        buffers[index].BufferPointer = hashNamePtr;
                        index++;
                    }

                    if (kdfName == CngEcdsa.HmacKdfName) {
                        // HMAC key
                        buffers[index].BufferType = 0x03;
                        // A null or empty HMAC key is sent as a zero-size buffer with a null
                        // pointer instead of being rejected here.
                        buffers[index].BufferSize = hmacKey == null ? 0 : hmacKey.Length;
                        if (hmacKey != null && hmacKey.Length > 0) {
                            hmacKeyPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(hmacKey.Length);
                            System.Runtime.InteropServices.Marshal.Copy(hmacKey, 0x00, hmacKeyPtr, hmacKey.Length);
                        }
                        buffers[index].BufferPointer = hmacKeyPtr;
                        index++;
                    }

                    // The same two slots carry the label and seed for TLS_PRF (types 4 and 5) or
                    // the prepend and append data for HASH and HMAC (types 1 and 2).
                    buffers[index].BufferType = ((kdfName == CngEcdsa.TlsPrfKdfName) ? 0x04 : 0x01);
                    buffers[index].BufferSize = prepend == null ? 0 : prepend.Length;
                    if (prepend != null && prepend.Length > 0) {
                        prependPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(prepend.Length);
                        System.Runtime.InteropServices.Marshal.Copy(prepend, 0x00, prependPtr, prepend.Length);
                    }
                    buffers[index].BufferPointer = prependPtr;
                    index++;

                    buffers[index].BufferType = ((kdfName == CngEcdsa.TlsPrfKdfName) ? 0x05 : 0x02);
                    buffers[index].BufferSize = append == null ? 0 : append.Length;
                    if (append != null && append.Length > 0) {
                        appendPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(append.Length);
                        System.Runtime.InteropServices.Marshal.Copy(append, 0x00, appendPtr, append.Length);
                    }
                    buffers[index].BufferPointer = appendPtr;
                    index++;

                    // The struct array is pinned so the address stored in the descriptor stays
                    // fixed through both native calls; the finally block unpins it.
                    pin = System.Runtime.InteropServices.GCHandle.Alloc(buffers, System.Runtime.InteropServices.GCHandleType.Pinned);
                    descriptor.BufferCount = buffers.Length;
                    descriptor.BuffersPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(buffers, 0x00);
                    descriptor.Version = 0x00;
                }

                int resultLength;

                // First call with a null buffer only reports the needed length; the second fills a
                // buffer of that length.
                status = NCryptDeriveKey(secretHandle, kdfName, ref descriptor, null, 0x00, out resultLength, 0x00);
                if (status != 0x00)
                    CheckStatus(status);
                derived = new byte[resultLength];
                status = NCryptDeriveKey(secretHandle, kdfName, ref descriptor, derived, derived.Length, out resultLength, 0x00);
                if (status != 0x00)
                    CheckStatus(status);
            }
            finally {
                // Each pointer is freed with the allocator that made it: CoTaskMem for the hash
                // name string, HGlobal for the byte copies. Zero checks skip slots that were never
                // allocated, which also covers early throws.
                if (hashNamePtr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(hashNamePtr);
                if (appendPtr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(appendPtr);
                if (prependPtr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(prependPtr);
                if (hmacKeyPtr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(hmacKeyPtr);
                if (pin.IsAllocated)
                    pin.Free();

                FreeHandle(ref secretHandle);
            }

            // Only the TRUNCATE output is byte-reversed before return; the hash-based outputs are
            // returned as CNG produced them.
            if (kdfName == TruncateKdfName) {
                StringHelper.ReverseBytes(derived);
            }
            return derived;
        }

        private byte[] DeriveConcatKdfCng(CertificateKey publicKey, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo) {
            // Same key checks as DeriveKeyCng. The next three tests require the algorithm id and
            // both party infos to be non-empty, while the two supplementary infos are optional.
            ValidateAgreementKeys(publicKey);

            // CNG always use SP800_56A_CONCAT
            if (algorithmId == null || algorithmId.Length == 0) {
                throw new CryptoException2("AlgorithmID must be specified.");
            }

            if (partyUInfo == null || partyUInfo.Length == 0) {
                throw new CryptoException2("PartyUInfo must be specified.");
            }

            if (partyVInfo == null || partyVInfo.Length == 0) {
                throw new CryptoException2("PartyVInfo  must be specified.");
            }

            // convert the input params into native buffer
            IntPtr secretHandle = IntPtr.Zero;
            IntPtr algorithmIdPtr = IntPtr.Zero;
            IntPtr partyUPtr = IntPtr.Zero;
            IntPtr partyVPtr = IntPtr.Zero;
            IntPtr suppPubPtr = IntPtr.Zero;
            IntPtr suppPrivPtr = IntPtr.Zero;
            byte[] derived = null;
            UInt32 status = 0;
            // Five slots are reserved for the most parameters possible; count records how many are
            // filled, and only those are given to CNG through BufferCount.
            CngBuffer[] buffers = new CngBuffer[5];
            System.Runtime.InteropServices.GCHandle pin = new System.Runtime.InteropServices.GCHandle();
            int count = 0;

            try {
                secretHandle = CreateSecretAgreement(publicKey);

                algorithmIdPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(algorithmId.Length);
                System.Runtime.InteropServices.Marshal.Copy(algorithmId, 0, algorithmIdPtr, algorithmId.Length);
                // Parameter types 8..12 are written in a fixed order: algorithm id, party U, party
                // V, then the optional public and private supplementary info.
                buffers[count].BufferType = 0x08;
                buffers[count].BufferSize = algorithmId.Length;
                buffers[count].BufferPointer = algorithmIdPtr;
                count++;

                partyUPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(partyUInfo.Length);
                System.Runtime.InteropServices.Marshal.Copy(partyUInfo, 0, partyUPtr, partyUInfo.Length);
                buffers[count].BufferType = 0x09;
                buffers[count].BufferSize = partyUInfo.Length;
                buffers[count].BufferPointer = partyUPtr;
                count++;

                partyVPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(partyVInfo.Length);
                System.Runtime.InteropServices.Marshal.Copy(partyVInfo, 0, partyVPtr, partyVInfo.Length);
                buffers[count].BufferType = 0x0A;
                buffers[count].BufferSize = partyVInfo.Length;
                buffers[count].BufferPointer = partyVPtr;
                count++;

                // An empty or null supplementary info takes no slot at all, so count ends at 3, 4
                // or 5.
                if (suppPubInfo != null && suppPubInfo.Length > 0) {
                    suppPubPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(suppPubInfo.Length);
                    System.Runtime.InteropServices.Marshal.Copy(suppPubInfo, 0, suppPubPtr, suppPubInfo.Length);
                    buffers[count].BufferType = 0x0B;
                    buffers[count].BufferSize = suppPubInfo.Length;
                    buffers[count].BufferPointer = suppPubPtr;
                    count++;
                }

                if (suppPrivInfo != null && suppPrivInfo.Length > 0) {
                    suppPrivPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(suppPrivInfo.Length);
                    System.Runtime.InteropServices.Marshal.Copy(suppPrivInfo, 0, suppPrivPtr, suppPrivInfo.Length);
                    buffers[count].BufferType = 0x0C;
                    buffers[count].BufferSize = suppPrivInfo.Length;
                    buffers[count].BufferPointer = suppPrivPtr;
                    count++;
                }

                pin = System.Runtime.InteropServices.GCHandle.Alloc(buffers, System.Runtime.InteropServices.GCHandleType.Pinned);
                BufferDescriptor descriptor = new BufferDescriptor();
                descriptor.BufferCount = count;
                descriptor.BuffersPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(buffers, 0x00);
                descriptor.Version = 0x00;

                int resultLength;

                // Same two-call pattern as DeriveKeyCng, always with the SP800_56A_CONCAT KDF.
                status = NCryptDeriveKey(secretHandle, CngEcdsa.ConcatKdfName, ref descriptor, null, 0x00, out resultLength, 0x00);
                if (status != 0x00)
                    CheckStatus(status);
                derived = new byte[resultLength];
                status = NCryptDeriveKey(secretHandle, CngEcdsa.ConcatKdfName, ref descriptor, derived, derived.Length, out resultLength, 0x00);
                if (status != 0x00)
                    CheckStatus(status);
            }
            finally {
                if (algorithmIdPtr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(algorithmIdPtr);
                if (partyUPtr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(partyUPtr);
                if (partyVPtr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(partyVPtr);
                if (suppPubPtr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(suppPubPtr);
                if (suppPrivPtr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(suppPrivPtr);
                if (pin.IsAllocated)
                    pin.Free();
                FreeHandle(ref secretHandle);
            }
            return derived;
        }

        /// <summary>
        /// Imports the own key as a private agreement blob and the peer as a public agreement blob,
        /// both through the same provider variable, so OpenStorageProvider opens the provider only
        /// once. The agreement handle is returned and must be freed by the caller.
        /// </summary>
        private IntPtr CreateSecretAgreement(CertificateKey publicKey) {
            IntPtr secretHandle = IntPtr.Zero;
            IntPtr privateHandle = IntPtr.Zero;
            IntPtr publicHandle = IntPtr.Zero;
            IntPtr provider = IntPtr.Zero;
            try {
                // forAgreement = true makes BuildKeyBlob write 'K' as the third header byte
                // instead of 'S'.
                ImportCngKey(key.PublicX, key.PublicY, key.PrivateKey, true, true, ref privateHandle, ref provider);
                ImportCngKey(publicKey.PublicX, publicKey.PublicY, null, false, true, ref publicHandle, ref provider);
                // A failed agreement throws through CheckStatus; the finally block still frees the
                // provider and both key handles.
                UInt32 status = NCryptSecretAgreement(privateHandle, publicHandle, out secretHandle, 0x00);
                if (status != 0x00)
                    CheckStatus(status);
                return secretHandle;
            }
            finally {
                FreeHandle(ref provider);
                FreeHandle(ref publicHandle);
                FreeHandle(ref privateHandle);
            }
        }

        /// <summary>
        /// Parses a key blob into the key field. A blob starting "ECD" followed by 'P' or 'V' goes
        /// to ImportKoblitzBlob. Any other blob has an 8-byte header, then X, Y and for private
        /// keys d, each of equal size.
        /// </summary>
        public void ImportEccBlob(byte[] blob) {
            if ((blob[0] == 'E') && (blob[1] == 'C') && (blob[2] == 'D') && ((blob[3] == 'P') || (blob[3] == 'V'))) {
                ImportKoblitzBlob(blob);
                return;
            }

            // The fourth byte's parity marks a private blob; BuildKeyBlob writes the digits '2',
            // '4' and '6' (0x32, 0x34, 0x36) for private blobs and odd digits for public ones.
            bool isPrivate = ((blob[3] % 2) == 0) ? true : false;
            int parts = (isPrivate == true) ? 3 : 2;
            // The coordinate size comes from the body length. A P-256 private blob of 104 bytes
            // gives (104 - 8) / 3 = 32, while a 104-byte public blob gives (104 - 8) / 2 = 48,
            // which selects CurveP384Id.
            int size = (blob.Length - 8) / parts;
            if (size == 32) {
                key.CurveId = CurveP256Id;
            }
            else if (size == 48) {
                key.CurveId = CurveP384Id;
            }
            else if (size == 66) {
                key.CurveId = 2;
            }
            else {
                throw new PgpException("Invalid CNGKey");
            }
            // New arrays replace any earlier coordinates; the private key is set only for private
            // blobs, so an old private key stays when a public blob is imported.
            key.PublicX = new byte[size];
            key.PublicY = new byte[size];
            int offset = 8;
            Array.Copy(blob, offset, key.PublicX, 0, key.PublicX.Length);
            offset += size;
            Array.Copy(blob, offset, key.PublicY, 0, key.PublicY.Length);
            if (isPrivate == true) {
                key.PrivateKey = new byte[size];
                offset += size;
                Array.Copy(blob, offset, key.PrivateKey, 0, key.PrivateKey.Length);
            }
        }

        /// <summary>
        /// Returns an empty array, not an exception, when the private blob is asked for and no
        /// private key exists.
        /// </summary>
        public byte[] ExportKeyBlob(bool includePrivate, bool forAgreement) {
            if (includePrivate && !key.HasPrivateKey()) {
                return EmptyBytes;
            } else {
                return BuildKeyBlob(key.PublicX, key.PublicY, key.PrivateKey, includePrivate, forAgreement);
            }
        }

        /// <summary>
        /// Clears the key field in place.
        /// </summary>
        public void ResetKey() {
            key.Clear();
        }

        /// <summary>
        /// Header layout: 'E', 'C', then 'K' for agreement or 'S' for signing, then a digit for
        /// curve and privacy (1/2 P-256, 3/4 P-384, 5/6 id 2), then the coordinate size as 4
        /// little-endian bytes. The body is X, Y and optionally d, each left-padded to that size.
        /// </summary>
        private byte[] BuildKeyBlob(byte[] x, byte[] y, byte[] d, bool isPrivate, bool forAgreement) {
            TextBuffer blob = new TextBuffer();
            blob.Append("EC");
            blob.Append((forAgreement == true) ? 'K' : 'S');
            // The size comes from the own key even when x and y belong to the peer, which is why
            // the agreement paths require equal curve ids.
            int size = key.GetKeySize();
            if (key.CurveId == CurveP256Id) {
                blob.Append((isPrivate == true) ? "2" : "1");
            }
            else if (key.CurveId == CurveP384Id) {
                blob.Append((isPrivate == true) ? "4" : "3");
            }
            else if (key.CurveId == 2) {
                blob.Append((isPrivate == true) ? "6" : "5");
            }
            else {
                throw new PgpException(702, "Not supported curve.");
            }
            blob.Append(StringHelper.ToLittleEndian(size, 4));
            // Leading zeros are trimmed and the value is padded back to exactly size bytes, so a
            // 31-byte X on P-256 becomes 32 bytes with one zero in front.
            blob.Append(CertificateKey.PadLeft(StringHelper.TrimLeadingZeros(x), size));
            blob.Append(CertificateKey.PadLeft(StringHelper.TrimLeadingZeros(y), size));
            if (isPrivate == true) {
                blob.Append(CertificateKey.PadLeft(d, size));
            }
            return blob.ToArray();
        }

        /// <summary>
        /// Ids 0, 1 and 2 have named CNG algorithms; any other id gets the generic ECDSA algorithm,
        /// which needs a curve name property before the key is finalized.
        /// </summary>
        private string GetCngAlgorithmName() {
            if (key.CurveId == CurveP256Id) {
                return CngEcdsa.AlgorithmP256;
            } else if (key.CurveId == CurveP384Id) {
                return CngEcdsa.AlgorithmP384;
            } else if (key.CurveId == 2) {
                return CngEcdsa.AlgorithmP521;
            } else {
                return CngEcdsa.AlgorithmEcdsa;
            }
        }

        /// <summary>
        /// Names for the generic ECDSA algorithm; ids outside 7, 8, 9 and Secp256k1CurveId give an
        /// empty name, which GenerateCngKey still sends as the property value.
        /// </summary>
        private string GetCngCurveName() {
            if (key.CurveId == 7) {
                return CngEcdsa.CurveSecp160k1;
            } else if (key.CurveId == 8) {
                return CngEcdsa.CurveSecp192k1;
            } else if (key.CurveId == 9) {
                return CngEcdsa.CurveSecp224k1;
            } else if (key.CurveId == CertificateEncoding.Secp256k1CurveId) {
                return CngEcdsa.CurveSecp256k1;
            } else {
                return "";
            }
        }

        /// <summary>
        /// Opens the provider only when the handle is still zero, so methods that pass the same
        /// variable to several imports share one provider handle.
        /// </summary>
        private void OpenStorageProvider(ref IntPtr provider) {
            UInt32 status = 0;
            if (provider.Equals(IntPtr.Zero)) {
                status = NCryptOpenStorageProvider(out provider, CngEcdsa.StorageProviderName, 0);
                if (status != 0x00)
                    CheckStatus(status);
            }
        }

        /// <summary>
        /// Turns four known CNG status codes into fixed messages. Any other nonzero status is shown
        /// in hex, for example 0x80090030 becomes "Inner Error: 0x80090030".
        /// </summary>
        private void CheckStatus(UInt32 status) {
            if (status == 0x00)
                return;
            else if (status == 0x80090026) {
                throw new PgpException("Inner Error: The supplied handle is invalid.");
            }
            else if (status == 0x80090028) {
                throw new PgpException("Inner Error: The buffer supplied to a function was too small.");
            }
            else if (status == 0x80090029) {
                throw new PgpException("Inner Error: The requested operation is not supported.");
            }
            else if (status == 0x80090027) {
                throw new PgpException("Inner Error: The parameter is incorrect.");
            }
            else {
                throw new PgpException("Inner Error: 0x" + Convert.ToString((long)status, 16));
            }
        }

        /// <summary>
        /// Imports the private key as a signing blob, signs the hash with the two-call length
        /// pattern, and optionally re-encodes r||s as DER. Both handles are freed in finally.
        /// </summary>
        private byte[] SignHashCng(byte[] hash) {
            byte[] signature = null;
            IntPtr provider = IntPtr.Zero;
            IntPtr keyHandle = IntPtr.Zero;

            // The import happens before the try block, so a failing import throws before any
            // handle is freed here.
            ImportCngKey(key.PublicX, key.PublicY, key.PrivateKey, true, false, ref keyHandle, ref provider);

            UInt32 status = 0;
            int resultLength;
            try {
                status = NCryptSignHash(keyHandle, IntPtr.Zero, hash, hash.Length, null, 0x00, out resultLength, 0x00);
                if (status != 0x00)
                    CheckStatus(status);
                signature = new byte[resultLength];
                status = NCryptSignHash(keyHandle, IntPtr.Zero, hash, hash.Length, signature, signature.Length, out resultLength, 0x00);
                if (status != 0x00)
                    CheckStatus(status);
                // Only format 1 converts; other values return CNG's raw r||s unchanged.
                if (signatureFormat == 1) {
                    signature = SplitCombineSignature(signature);
                }
            }
            finally {
                FreeHandle(ref provider);
                FreeHandle(ref keyHandle);
            }
            return signature;
        }

        /// <summary>
        /// Accepts DER or raw signatures: DER is converted to fixed-width r||s for the curve, and
        /// raw input passes through unchanged.
        /// </summary>
        private bool VerifyHashCng(byte[] hash, byte[] signature) {
            signature = NormalizeSignatureHalves(signature, key.CurveId);
            IntPtr provider = IntPtr.Zero;
            IntPtr keyHandle = IntPtr.Zero;
            try {
                ImportCngKey(key.PublicX, key.PublicY, key.PrivateKey, false, false, ref keyHandle, ref provider);

                UInt32 status = NCryptVerifySignature(keyHandle, IntPtr.Zero, hash, hash.Length, signature, signature.Length, 0x00);
                // Any nonzero status, including the one for a bad signature, is reported as false
                // instead of being passed to CheckStatus.
                return (status == 0x00);
            }
            finally {
                FreeHandle(ref provider);
                FreeHandle(ref keyHandle);
            }
        }

        /// <summary>
        /// Creates an ephemeral CNG key (null key name), sets its curve name when needed and an
        /// export policy, finalizes it, exports its private blob and parses that blob into the key
        /// field. The native key is freed at the end, so only its exported values remain.
        /// </summary>
        private void GenerateCngKey() {
            // get KSP
            UInt32 status = 0;
            IntPtr provider = IntPtr.Zero;
            IntPtr keyHandle = IntPtr.Zero;
            try {
                OpenStorageProvider(ref provider);

                string algorithmName = GetCngAlgorithmName();

                // Properties can only be set between NCryptCreatePersistedKey and
                // NCryptFinalizeKey, which fixes the order of the calls below.
                status = NCryptCreatePersistedKey(provider, out keyHandle, algorithmName, null, 0, 0);
                if (status != 0x00)
                    CheckStatus(status);

                // Compared by reference against the static string, which GetCngAlgorithmName
                // returns unchanged for ids without a named algorithm.
                if (algorithmName == CngEcdsa.AlgorithmEcdsa) {
                    // set CNG property
                    byte[] curveName = System.Text.Encoding.Unicode.GetBytes(GetCngCurveName() + "\0");
                    status = NCryptSetProperty(keyHandle, CngEcdsa.CurveNameProperty, curveName, curveName.Length, 0);
                    if (status != 0x00)
                        CheckStatus(status);
                }

                // set CNG export policy
                byte[] exportPolicy = BitConverter.GetBytes(CngEcdsa.AllowPlaintextExport);
                // The policy is the 4-byte little-endian form of AllowPlaintextExport, set before
                // finalizing so the export below is allowed.
                status = NCryptSetProperty(keyHandle, "Export Policy", exportPolicy, exportPolicy.Length, 0x80000000);
                if (status != 0x00)
                    CheckStatus(status);

                // finalize key
                status = NCryptFinalizeKey(keyHandle, 0);
                if (status != 0x00)
                    CheckStatus(status);

                // export key
                int blobLength;
                // Two-call export: first the length, then the blob itself.
                status = NCryptExportKey(keyHandle, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, null, 0x00, out blobLength, 0x00);
                if (status != 0x00)
                    CheckStatus(status);
                byte[] blob = new byte[blobLength];
                status = NCryptExportKey(keyHandle, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, blob, blob.Length, out blobLength, 0x00);
                if (status != 0x00)
                    CheckStatus(status);

                // ImportEccBlob works out the curve id from the blob size and fills X, Y and d
                // from the exported bytes.
                ImportEccBlob(blob);
            }
            finally {
                FreeHandle(ref provider);
                FreeHandle(ref keyHandle);
            }
        }
        /// <summary>
        /// Builds the blob from the given coordinates, makes sure a provider is open, frees any
        /// handle already in keyHandle, then imports. The caller owns both handles afterwards.
        /// </summary>
        private void ImportCngKey(byte[] x, byte[] y, byte[] d, bool isPrivate, bool forAgreement, ref IntPtr keyHandle, ref IntPtr provider) {
            byte[] blob = BuildKeyBlob(x, y, d, isPrivate, forAgreement);

            OpenStorageProvider(ref provider);
            // Freeing first lets the same keyHandle variable be reused without leaking an earlier
            // import.
            FreeHandle(ref keyHandle);

            UInt32 status = NCryptImportKey(provider, IntPtr.Zero, (isPrivate == true) ? "ECCPRIVATEBLOB" : "ECCPUBLICBLOB", IntPtr.Zero, out keyHandle, blob, blob.Length, 0);
            if (status != 0x00)
                CheckStatus(status);
        }

        /// <summary>
        /// Body layout for the two curves with padded sizes: for the 29-byte case, a private blob
        /// of 8 + 3 * 29 = 95 bytes has X at 8, Y at 8 + 28 + 1 = 37 and d at 37 + 28 + 2 = 67,
        /// each 28 bytes long.
        /// </summary>
        private void ImportKoblitzBlob(byte[] blob) {
            if ((blob[3] == 'V') || (blob[3] == 'P')) {
                bool isPrivate = (blob[3] == 'V') ? true : false;
                int size;
                bool padded = false;
                int parts = (isPrivate == true) ? 3 : 2;
                // The raw size decides the curve: 32 gives Secp256k1CurveId, 29 gives id 9, 24
                // gives id 8 and 21 gives id 7. The sizes 29 and 21 carry padding, so the real
                // coordinate length is one less.
                size = (blob.Length - 8) / parts;
                if (size == 32) {
                    key.CurveId = CertificateEncoding.Secp256k1CurveId;
                }
                else if (size == 29) {
                    key.CurveId = 9;
                    padded = true;
                    size = 28;
                }
                else if (size == 24) {
                    key.CurveId = 8;
                }
                else if (size == 21) {
                    key.CurveId = 7;
                    padded = true;
                    size = 20;
                }
                else {
                    throw new PgpException("Invalid CNGKey");
                }
                key.PublicX = new byte[size];
                key.PublicY = new byte[size];
                int offset = 8;
                Array.Copy(blob, offset, key.PublicX, 0, key.PublicX.Length);
                offset += size;
                // In padded blobs one byte sits between X and Y, and two more bytes sit before d.
                if (padded == true) {
                    offset++;
                }
                Array.Copy(blob, offset, key.PublicY, 0, key.PublicY.Length);
                if (isPrivate == true) {
                    key.PrivateKey = new byte[size];
                    offset += size;
                    if (padded == true) {
                        offset += 2;
                    }
                    Array.Copy(blob, offset, key.PrivateKey, 0, key.PrivateKey.Length);
                }
            }
            else {
                throw new PgpException("Invalid CNGKey type.");
            }
        }

        /// <summary>
        /// Zeroes the handle after freeing it, so repeated FreeHandle calls in finally blocks free
        /// each native object once.
        /// </summary>
        private void FreeHandle(ref IntPtr handle) {
            if (handle != IntPtr.Zero) {
                NCryptFreeObject(handle);
                handle = IntPtr.Zero;
            }
        }

        public override string SignatureAlgorithm {
            get {
                return "ECDsa";
            }
        }

        public override string KeyExchangeAlgorithm {
            get { return null; }
        }

        ~CngEcdsa() {
        }

        protected override void Dispose(bool disposing) {
        }

        /// <summary>
        /// Accepts either a hash name, resolved through CryptoUtilities, or a HashAlgorithm
        /// instance used as given; any other type throws ArgumentException.
        /// </summary>
        private static HashAlgorithm GetHashAlgorithm(object hashAlgorithm) {
            if (hashAlgorithm == null) {
                throw new ArgumentNullException("halg");
            }
            HashAlgorithm hash;
            if (hashAlgorithm is string) {
                hash = CryptoUtilities.CreateHashAlgorithm((string)hashAlgorithm);
            }
            else if (hashAlgorithm is HashAlgorithm) {
                hash = (HashAlgorithm)hashAlgorithm;
            }
            else {
                throw new ArgumentException("EC requires a hash.");
            }
            return hash;
        }

        /// <summary>
        /// Both the curve definition and the key must pass; the managed sign, verify and derive
        /// paths call this before doing any arithmetic.
        /// </summary>
        private void ValidateKey() {
            if (key.GetCurve() == null || !key.GetCurve().IsValid()) {
                throw new CryptoException2("Invalid curve parameters");
            }
            if (!key.IsValid(validatePrivateKey)) {
                throw new CryptoException2("The key is invalid");
            }
        }

        /// <summary>
        /// ECDSA in managed arithmetic. Load the curve, turn the hash into e, pick a random k in
        /// [1, n), compute r = x(k·G) mod n, repeat while r is zero, then s = (d·r + e)·k⁻¹ mod n.
        /// r and s are each written at the byte width of n.
        /// </summary>
        private byte[] SignHashManaged(byte[] hash) {
            CurveDefinition curve = key.GetCurve();
            byte[] order = curve.Order;
            byte[] prime = curve.Prime;
            byte[] privateKey = key.PrivateKey;
            byte[] a = curve.A;
            byte[] b = curve.B;
            byte[] gx = curve.Gx;
            byte[] gy = curve.Gy;
            int fieldSize = curve.FieldSize;
            int fieldType = curve.FieldType;
            // Empty or missing curve fields or private key throw before the validation and
            // big-number work.
            if (order == null || order.Length == 0 ||
                prime == null || prime.Length == 0 ||
                privateKey == null || privateKey.Length == 0 ||
                a == null || a.Length == 0 ||
                b == null || b.Length == 0 ||
                gx == null || gx.Length == 0 ||
                gy == null || gy.Length == 0) {
                throw new CryptoException2("Bad key material.");
            }
            ValidateKey(); // validate curve and key param
            BigNumber e = new BigNumber();
            BigNumber pointX = new BigNumber();
            BigNumber pointY = new BigNumber();
            BigNumber curveA = new BigNumber();
            BigNumber curveB = new BigNumber();
            BigNumber n = new BigNumber();
            BigNumber p = new BigNumber();
            BigNumber d = new BigNumber();
            BigNumber r = new BigNumber();
            BigNumber s = new BigNumber();
            BigNumber x1 = new BigNumber();
            BigNumber y1 = new BigNumber();
            BigNumber k = new BigNumber();
            BigNumber kInverse = new BigNumber();
            BigNumber temp = new BigNumber();

            BigNumber.ReadBytes(prime, 0x00, prime.Length, p);
            BigNumber.ReadBytes(order, 0x00, order.Length, n);
            CurveDefinition.ToFieldElement(gx, p, ref pointX);
            CurveDefinition.ToFieldElement(gy, p, ref pointY);
            CurveDefinition.ToFieldElement(a, p, ref curveA);
            CurveDefinition.ToFieldElement(b, p, ref curveB);

            // Byte width of the order: a 256-bit n gives (256 + 7) >> 3 = 32, the width of each
            // half of the signature.
            int orderBytes = (BigNumber.BitLength(n) + 0x07) >> 0x03;

            BigNumber.ReadBytes(hash, 0x00, hash.Length, e);
            BigNumber.ReadBytes(privateKey, 0x00, privateKey.Length, d);

            // Raw-format signing with reduceHash takes e mod n, and only when e > n. Otherwise the
            // excess low bits are shifted off, so a 64-byte hash with a 256-bit n is shifted right
            // by 512 - 256 = 256 bits.
            if (signatureFormat == 1 && reduceHash) {
                if (BigNumber.IsGreaterThan(e, n)) {
                    BigNumber.Divide(e, n, ref temp);
                    BigNumber.CopyFrom(ref e, temp);
                }
            }
            else {
                int excess = (hash.Length << 0x03) - BigNumber.BitLength(n);
                if (excess > 0x00) {
                    BigNumber.ShiftRight(e, excess);
                }
            }

            do {
                // The random value's size comes from the order width, (32 + 3) >> 2 = 8 for a
                // 32-byte order, and it is then reduced modulo n.
                BigNumber.Randomize(k, (orderBytes + 0x03) >> 0x02);
                BigNumber.Divide(k, n, ref temp);
                // When the reduction gives zero, k becomes 0 + 1 = 1, so k always lies in [1, n).
                if (BigNumber.IsZero(temp)) {
                    BigNumber.AddWord(temp, 0x00000001, k);
                }
                else {
                    BigNumber.CopyFrom(ref k, temp);
                }

                // The field type picks the point-multiplication routine; any other value throws.
                if (fieldType == 0x6001) {
                    EcPointOps.ScalarMultiplyPrime(pointX, pointY, p, curveA, k, fieldSize, ref x1, ref y1);
                }
                else if (fieldType == 0x6002) {
                    EcPointOps.ScalarMultiplyKoblitz(pointX, pointY, curveA, curveB, p, k, fieldSize, ref x1, ref y1);
                }
                else {
                    throw new CryptoException2("Unsupported field");
                }
                // r is x1 reduced modulo n; a zero r repeats the loop with a fresh k.
                BigNumber.Divide(x1, n, ref r);
            } while (BigNumber.IsZero(r)); // The chance of this happening is effectively zero.

            // kInverse is k⁻¹ modulo n from the extended Euclidean step; n is the group order.
            BigNumber.ExtendedEuclid(k, n, ref temp, ref kInverse);
            BigNumber.Multiply(d, r, ref y1);
            BigNumber.Add(y1, e, x1);
            BigNumber.Multiply(x1, kInverse, ref y1);
            // Only this final reduction is modulo n; the product and sum before it stay unreduced.
            BigNumber.Divide(y1, n, ref s);
            byte[] rBytes = EcPointOps.ToByteArray(r, orderBytes);
            byte[] sBytes = EcPointOps.ToByteArray(s, orderBytes);
            byte[] signature;
            // Format 0 concatenates the two fixed-width halves, 64 bytes for P-256; any other
            // format calls EncodeDerSignature.
            if (signatureFormat == 0) {
                signature = new byte[rBytes.Length + sBytes.Length];
                Array.Copy(rBytes, 0x00, signature, 0x00, rBytes.Length);
                Array.Copy(sBytes, 0x00, signature, rBytes.Length, sBytes.Length);
            }
            else {
                signature = CryptoUtilities.EncodeDerSignature(rBytes, sBytes);
            }
            return signature;
        }

        /// <summary>
        /// ECDSA verification. Parse r and s from DER, or else split the raw bytes in half; bring e
        /// down to the order as signing does; reject out-of-range r or s; compute u1 = e·s⁻¹ and u2
        /// = r·s⁻¹ mod n; form u1·G + u2·Q; accept when its x mod n equals r.
        /// </summary>
        private bool VerifyHashManaged(byte[] hash, byte[] signature) {
            CurveDefinition curve = key.GetCurve();
            ValidateKey(); // validate curve and key param
            BlockPair pair = new BlockPair();
            // A successful DER parse fills the pair directly; the raw split below is used only
            // when parsing fails.
            bool isDer = CryptoUtilities.TryParseDerSignature(signature, pair);
            byte[] order;
            byte[] prime;
            byte[] a;
            byte[] b;
            byte[] gx;
            byte[] gy;
            byte[] publicX;
            byte[] publicY;
            int fieldSize;
            int fieldType;
            BigNumber e, pointX, pointY, curveA, curveB, n, p, qX, qY, r, s, w, x1, y1, x2, y2, u1, u2, temp;
            int fieldBytes;

            if (!isDer) {
                // get (r, s)
                int firstLength = signature.Length >> 0x01;
                // For an odd length, the second half is one byte longer: 65 bytes give r 32 bytes
                // and s 33 bytes.
                int secondLength = signature.Length - firstLength; // for case length is an odd number
                // An empty signature gives two empty halves and is rejected here.
                if (secondLength <= 0x00) {
                    return false;
                }

                pair.First = new byte[firstLength];
                pair.Second = new byte[secondLength];

                Array.Copy(signature, 0, pair.First, 0, firstLength);
                Array.Copy(signature, firstLength, pair.Second, 0, secondLength);
            }

            order = curve.Order;
            prime = curve.Prime;
            a = curve.A;
            b = curve.B;
            gx = curve.Gx;
            gy = curve.Gy;

            publicX = key.PublicX;
            publicY = key.PublicY;
            fieldSize = curve.FieldSize;
            fieldType = curve.FieldType;

            if (order == null || order.Length == 0 ||
                prime == null || prime.Length == 0 ||
                a == null || a.Length == 0 ||
                b == null || b.Length == 0 ||
                gx == null || gx.Length == 0 ||
                gy == null || gy.Length == 0 ||
                publicX == null || publicX.Length == 0 ||
                publicY == null || publicY.Length == 0) {
                throw new CryptoException2("Bad key material.");
            }

            e = new BigNumber();
            pointX = new BigNumber();
            pointY = new BigNumber();
            curveA = new BigNumber();
            curveB = new BigNumber();
            n = new BigNumber();
            p = new BigNumber();
            qX = new BigNumber();
            qY = new BigNumber();
            r = new BigNumber();
            s = new BigNumber();
            w = new BigNumber();
            x1 = new BigNumber();
            y1 = new BigNumber();
            x2 = new BigNumber();
            y2 = new BigNumber();
            u1 = new BigNumber();
            u2 = new BigNumber();
            temp = new BigNumber();
            BigNumber.ReadBytes(prime, 0x00, prime.Length, p);
            BigNumber.ReadBytes(order, 0x00, order.Length, n);
            CurveDefinition.ToFieldElement(gx, p, ref pointX);
            CurveDefinition.ToFieldElement(gy, p, ref pointY);
            CurveDefinition.ToFieldElement(a, p, ref curveA);
            CurveDefinition.ToFieldElement(b, p, ref curveB);

            // Public coordinates longer than the field width are rejected; 32 bytes is the limit
            // for a 256-bit prime.
            fieldBytes = (BigNumber.BitLength(p) + 7) >> 3;
            if (publicX.Length > fieldBytes || publicY.Length > fieldBytes) {
                return false;
            }

            // decode public point
            CurveDefinition.ToFieldElement(publicX, p, ref qX);
            CurveDefinition.ToFieldElement(publicY, p, ref qY);

            BigNumber.ReadBytes(hash, 0x00, hash.Length, e);
            BigNumber.ReadBytes(pair.First, 0x00, pair.First.Length, r);
            BigNumber.ReadBytes(pair.Second, 0x00, pair.Second.Length, s);

            // DER signatures and raw signatures without reduceHash use bit truncation; raw
            // signatures with reduceHash use reduction mod n, matching SignHashManaged for format
            // 1.
            if (!isDer && reduceHash) {
                if (BigNumber.IsGreaterThan(e, n)) {
                    BigNumber.Divide(e, n, ref temp);
                    BigNumber.CopyFrom(ref e, temp);
                }
            }
            else {
                int excess = (hash.Length << 0x03) - BigNumber.BitLength(n);
                if (excess > 0x00) {
                    BigNumber.ShiftRight(e, excess);
                }
            }

            // Zero values, and values greater than n, are rejected before any inversion.
            if (BigNumber.IsGreaterThan(r, n) || BigNumber.IsGreaterThan(s, n) ||
                BigNumber.IsZero(r) || BigNumber.IsZero(s)) {
                return false;
            }
            // w = s^-1 mod n
            // u1 = w * e mod n
            BigNumber.ExtendedEuclid(s, n, ref temp, ref w);
            // s⁻¹ is found with the extended Euclidean step, with temp as a scratch output.
            BigNumber.Multiply(w, e, ref temp);
            BigNumber.Divide(temp, n, ref u1);
            // u2 = w * r mod n
            BigNumber.Multiply(w, r, ref temp);
            BigNumber.Divide(temp, n, ref u2);
            // Both the sum and the scalar multiples use the field type's routines; the result
            // lands in pointX and pointY, overwriting the generator values.
            if (fieldType == 0x6001) {
                // (x, y) = G * u1 + Q * u2
                EcPointOps.ScalarMultiplyPrime(pointX, pointY, p, curveA, u1, fieldSize, ref x1, ref y1);
                EcPointOps.ScalarMultiplyPrime(qX, qY, p, curveA, u2, fieldSize, ref x2, ref y2);
                EcPointOps.AddPointsPrime(x1, y1, x2, y2, p, curveA, fieldSize, ref pointX, ref pointY);
            }
            else if (fieldType == 0x6002) {
                EcPointOps.ScalarMultiplyKoblitz(pointX, pointY, curveA, curveB, p, u1, fieldSize, ref x1, ref y1);
                EcPointOps.ScalarMultiplyKoblitz(qX, qY, curveA, curveB, p, u2, fieldSize, ref x2, ref y2);
                EcPointOps.AddPointsKoblitz(x1, y1, x2, y2, curveA, p, fieldSize, ref pointX, ref pointY);
            }
            else {
                throw new CryptoException2("Unsupported field");
            }

            // A zero-word x coordinate, the result expected for the point at infinity, is
            // rejected.
            if (pointX.WordCount == 0) {
                return false;
            }
            BigNumber.Divide(pointX, n, ref temp);
            return BigNumber.IsEqualTo(temp, r);
        }

        /// <summary>
        /// Managed key agreement. Check TLS inputs, validate both keys, get the shared secret
        /// (Weierstrass private scalar or the Edwards private key for X25519 and X448), then apply
        /// the KDF that kdf selects.
        /// </summary>
        private byte[] DeriveSharedSecretManaged(CertificateKey publicKey, int kdf, byte[] prepend, byte[] append, byte[] hmacKey) {
            // The TLS checks run before the key checks, so missing TLS inputs are reported first;
            // as in CNG, the seed travels in append and must be 64 bytes.
            if (kdf == KdfNone) {
                if (prepend == null || append == null || append.Length == 0 || prepend.Length == 0) {
                    throw new CryptoException2("TLSSeed and TLSLabel must be set.");
                }

                if (append.Length != Length64) {
                    throw new CryptoException2("TLSSeed must be 64 bytes long.");
                }

                if (prepend == null || prepend.Length == 0) {
                    throw new CryptoException2("TLSLabel must be specified.");
                }
            }

            // ValidateKey checks the own curve and key; ValidateAgreementKeys checks private and
            // public presence and equal curve ids.
            ValidateKey(); // validate curve and key param
            ValidateAgreementKeys(publicKey);

            byte[] secret;
            // The cofactor flag is false here; only ECIES multiplies by the cofactor.
            if (key.IsWeierstrassCurve()) {
                secret = ComputeSharedSecret(key.PrivateKey, publicKey, false);
            }
            else {
                secret = ComputeSharedSecret(key.EdPrivateKey, publicKey, false);
            }
            byte[] derived;
            // The TLS PRF output is fixed at 48 bytes.
            if (kdf == KdfNone) {
                derived = TlsPrf(secret, prepend, append, 48);
            }
            else if (kdf == CngEcdsa.KdfTruncate) {
                derived = secret;
            }
            else {
                derived = ComputeKdf(kdf, prepend, secret, append, hmacKey);
            }
            return derived;
        }

        /// <summary>
        /// One hash over prepend, then secret, then append, using the digest or HMAC that kdf
        /// selects; a null prepend counts as empty.
        /// </summary>
        protected static byte[] ComputeKdf(int kdf, byte[] prepend, byte[] secret, byte[] append, byte[] hmacKey) {
            HashAlgorithm hash = CreateKdfHash(kdf);
            // For HMAC ids the given key is assigned before hashing; for plain hashes hmacKey is
            // ignored.
            if (kdf >= CngEcdsa.KdfHmacSha1 && kdf <= CngEcdsa.KdfHmacMd5) {
                ((KeyedHashAlgorithm)hash).Key = hmacKey;
            }
            if (prepend == null) {
                prepend = EmptyBytes;
            }
            hash.TransformBlock(prepend, 0, prepend.Length, prepend, 0);
            hash.TransformBlock(secret, 0, secret.Length, secret, 0);
            hash.TransformFinalBlock(append, 0, append.Length);
            return CryptoUtilities.GetHashValue(hash);
        }

        /// <summary>
        /// Same input rules as DeriveConcatKdfCng. The output length is one digest, for example 32
        /// bytes for SHA256, since keyLength is set to the hash size.
        /// </summary>
        private byte[] DeriveConcatKdfManaged(CertificateKey publicKey, string hashName, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo) {
            ValidateKey(); // validate curve and key param
            ValidateAgreementKeys(publicKey);

            // validate input parameters
            if (algorithmId == null || algorithmId.Length == 0) {
                throw new CryptoException2("AlgorithmID must be specified.");
            }
            if (partyUInfo == null || partyUInfo.Length == 0) {
                throw new CryptoException2("PartyUInfo must be specified.");
            }

            if (partyVInfo == null || partyVInfo.Length == 0) {
                throw new CryptoException2("PartyVInfo  must be specified.");
            }

            byte[] secret;
            if (key.IsWeierstrassCurve()) {
                secret = ComputeSharedSecret(key.PrivateKey, publicKey, false);
            }
            else {
                secret = ComputeSharedSecret(key.EdPrivateKey, publicKey, false);
            }

            // SP800_56A_CONCAT
            byte[] otherInfo = ConcatKdfInput(algorithmId, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);

            HashAlgorithm hash = CryptoUtilities.CreateHashAlgorithm(hashName);
            // Key length in bytes equals the digest size, so ConcatKdf runs one round with counter
            // 1.
            int keyLength = CryptoUtilities.GetHashSize(hash) / 0x08;
            return ConcatKdf(secret, hash, keyLength, otherInfo);
        }

        /// <summary>
        /// Plain concatenation with no length prefixes: algorithm id, party U, party V, then the
        /// supplementary infos when not null. For example, 2 + 4 + 4 bytes with no supplementary
        /// infos give a 10-byte result.
        /// </summary>
        protected static byte[] ConcatKdfInput(byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo) {
            // SP800_56A_CONCAT
            int offset = algorithmId.Length + partyUInfo.Length + partyVInfo.Length + ((suppPubInfo == null) ? 0 : suppPubInfo.Length) + ((suppPrivInfo == null) ? 0 : suppPrivInfo.Length);
            byte[] result = new byte[offset];
            offset = 0;
            Array.Copy(algorithmId, 0, result, offset, algorithmId.Length);
            offset += algorithmId.Length;
            Array.Copy(partyUInfo, 0, result, offset, partyUInfo.Length);
            offset += partyUInfo.Length;
            Array.Copy(partyVInfo, 0, result, offset, partyVInfo.Length);
            offset += partyVInfo.Length;
            if (suppPubInfo != null) {
                Array.Copy(suppPubInfo, 0, result, offset, suppPubInfo.Length);
                offset += suppPubInfo.Length;
            }
            if (suppPrivInfo != null) {
                Array.Copy(suppPrivInfo, 0, result, offset, suppPrivInfo.Length);
            }
            return result;
        }

        /// <summary>
        /// Block i = Hash(counter i as 4 big-endian bytes || secret || otherInfo), with the counter
        /// starting at 1. Rounds is keyLength / hashLength with a minimum of 1; for keyLength 32
        /// and SHA-256 that is one round with counter 00 00 00 01.
        /// </summary>
        private static byte[] ConcatKdf(byte[] secret, HashAlgorithm hash, int keyLength, byte[] otherInfo) {
            int hashLength = CryptoUtilities.GetHashSize(hash) / 0x08;
            int rounds = keyLength / hashLength;

            if (rounds < 1) {
                rounds = 1;
            }

            byte[] result = new byte[keyLength];
            if (otherInfo == null) {
                otherInfo = EmptyBytes;
            }
            for (int x = 1; x <= rounds; x++) {
                // The counter is 4 big-endian bytes, so round 2 hashes 00 00 00 02 first.
                byte[] counter = StringHelper.ToBigEndian(x, 4);

                hash.Initialize();
                hash.TransformBlock(counter, 0, counter.Length, counter, 0);
                hash.TransformBlock(secret, 0, secret.Length, secret, 0);
                hash.TransformFinalBlock(otherInfo, 0, otherInfo.Length);

                // Each round fills the next hashLength bytes of the result, at offset (x - 1) *
                // hashLength.
                Array.Copy(CryptoUtilities.GetHashValue(hash), 0, result, (x - 1) * hashLength, hashLength);
            }
            return result;
        }

        /// <summary>
        /// Label bytes are put in front of the seed when a label exists; a 13-byte label and a
        /// 64-byte seed give a 77-byte input to DeriveXorHmac.
        /// </summary>
        private static byte[] TlsPrf(byte[] secret, byte[] label, byte[] seed, int length) {
            byte[] labelSeed = seed;
            if (label != null && label.Length != 0) {
                labelSeed = new byte[seed.Length + label.Length];
                Array.Copy(label, 0, labelSeed, 0, label.Length);
                Array.Copy(seed, 0, labelSeed, label.Length, seed.Length);
            }
            return KeyDerivation.DeriveXorHmac(secret, labelSeed, length);
        }

        /// <summary>
        /// Static so both the agreement and ECIES paths can use it. X25519 gives 32 bytes and X448
        /// gives 56. Other curves multiply the peer point by the private scalar, optionally times
        /// the cofactor, and return the x coordinate cut to the field width.
        /// </summary>
        public static byte[] ComputeSharedSecret(byte[] privateKey, CertificateKey publicKey, bool withCofactor) {
            // The X25519 and X448 choice is made from the public key, and its EdPublicKey is used
            // directly.
            if (publicKey.IsX25519()) {
                byte[] result25519 = new byte[32];
                CurveMath.ComputeX25519(privateKey, publicKey.EdPublicKey, result25519);
                return result25519;
            }
            else if (publicKey.IsX448()) {
                byte[] result448 = new byte[56];
                CurveMath.DeriveSecret(privateKey, publicKey.EdPublicKey, result448);
                return result448;
            }

            // The curve comes from the public key; the private scalar is read as a big-endian byte
            // value.
            CurveDefinition curve = publicKey.GetCurve();

            byte[] publicX = publicKey.PublicX;
            byte[] publicY = publicKey.PublicY;
            byte[] scalarBytes = privateKey;

            byte[] order = curve.Order;
            byte[] prime = curve.Prime;
            byte[] a = curve.A;
            byte[] b = curve.B;
            int fieldSize = curve.FieldSize;
            int fieldType = curve.FieldType;

            BigNumber qX = new BigNumber();
            BigNumber qY = new BigNumber();
            BigNumber curveA = new BigNumber();
            BigNumber curveB = new BigNumber();
            BigNumber n = new BigNumber();
            BigNumber p = new BigNumber();
            BigNumber scalar = new BigNumber();
            BigNumber resultX = new BigNumber();
            BigNumber resultY = new BigNumber();

            BigNumber.ReadBytes(publicX, 0x00, publicX.Length, qX);
            BigNumber.ReadBytes(publicY, 0x00, publicY.Length, qY);
            BigNumber.ReadBytes(order, 0x00, order.Length, n);
            BigNumber.ReadBytes(scalarBytes, 0x00, scalarBytes.Length, scalar);
            BigNumber.ReadBytes(prime, 0x00, prime.Length, p);
            BigNumber.ReadBytes(a, 0x00, a.Length, curveA);
            BigNumber.ReadBytes(b, 0x00, b.Length, curveB);

            // Multiplying by the cofactor is done with repeated addition: cofactor 4 adds the
            // original scalar three more times, giving 4·d.
            if (withCofactor == true && curve.Cofactor > 0x01) {
                // multiply the private scalar by the cofactor
                BigNumber original = new BigNumber();
                BigNumber.CopyFrom(ref original, scalar);
                for (int x = 2; x <= curve.Cofactor; x++) {
                    BigNumber.Add(scalar, original, scalar);
                }
            }

            if (fieldType == 0x6001) {
                EcPointOps.ScalarMultiplyPrime(qX, qY, p, curveA, scalar, fieldSize, ref resultX, ref resultY);
            }
            else if (fieldType == 0x6002) {
                EcPointOps.ScalarMultiplyKoblitz(qX, qY, curveA, curveB, p, scalar, fieldSize, ref resultX, ref resultY);
            }
            else {
                throw new CryptoException2("Unsupported field");
            }

            // x is first written at its full word width, WordCount * 4 bytes, then trimmed from
            // the front to the field width.
            int byteCount = resultX.WordCount << 2;
            byte[] encoded = EcPointOps.ToByteArray(resultX, byteCount);
            int fieldBytes = curve.GetFieldBits();
            fieldBytes = (fieldBytes + 7) >> 3;
            // For P-521, 521 field bits give 66 bytes; a 17-word x encodes to 68 bytes, so its two
            // leading bytes are dropped.
            if (encoded.Length > fieldBytes) {
                byte[] truncated = new byte[fieldBytes];
                Array.Copy(encoded, encoded.Length - fieldBytes, truncated, 0x00, fieldBytes);
                return truncated;
            }
            else {
                return encoded;
            }
        }

        /// <summary>
        /// Maps each hash or HMAC KDF id to a new algorithm instance; HMAC ids get keyed
        /// algorithms, to which ComputeKdf then assigns a key.
        /// </summary>
        private static HashAlgorithm CreateKdfHash(int kdf) {
            switch (kdf) {
                case KdfHashSha1:
                    return CryptoUtilities.CreateHashAlgorithm("SHA1");
                case KdfHmacSha1:
                    return CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA1");
                case KdfHashSha256:
                    return CryptoUtilities.CreateHashAlgorithm("SHA256");
                case KdfHmacSha256:
                    return CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA256");
                case KdfHashSha384:
                    return CryptoUtilities.CreateHashAlgorithm("SHA384");
                case KdfHmacSha384:
                    return CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA384");
                case KdfHashSha512:
                    return CryptoUtilities.CreateHashAlgorithm("SHA512");
                case KdfHmacSha512:
                    return CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA512");
                case KdfHashMd2:
                    return CryptoUtilities.CreateHashAlgorithm("MD2");
                case KdfHashMd4:
                    return CryptoUtilities.CreateHashAlgorithm("MD4");
                case KdfHashMd5:
                    return CryptoUtilities.CreateHashAlgorithm("MD5");
                case KdfHmacMd5:
                    return CryptoUtilities.CreateKeyedHashAlgorithm("HMACMD5");
            }

            // Ids without a case, including KdfNone, KdfUnknown13 and KdfTruncate, fall through to
            // SHA1.
            return CryptoUtilities.CreateHashAlgorithm("SHA1");
        }

        /// <summary>
        /// Must be called before EncryptEcies, DecryptEcies or the Transform methods. It stores the
        /// cipher, MAC and KDF choices, creates the MAC, and for non-XOR encryption generates the
        /// ephemeral key and derives the cipher at once. For decryption it only records how long
        /// the ephemeral point at the start of the input is.
        /// </summary>
        public void ConfigureEcies(byte[] iv, int cipherKeySize, int macKeySize, int encryptionAlgorithm, int kdfDigest, int macAlgorithm, byte[] macInfo, int kdfCounterMode, byte[] kdfInfo, bool withCofactor, bool encryptMode, bool alternateKdf)
        {
            // ECIES runs only on the managed path and only on Weierstrass keys; encryption needs
            // the recipient's public key, decryption the private key.
            if (useCng)
                throw new PgpException("ECIES is not available in CNG.");

            if (key.IsWeierstrassCurve() == false)
                throw new PgpException("ECIES is not supported for this algorithm.");
            if (encryptMode && !key.HasPublicKey())
                throw new PgpException("ECC key not set.");
            if (!encryptMode && !key.HasPrivateKey())
                throw new PgpException("ECC key not set.");

            // These stored values are read later by DeriveEciesKeys; ephemeralBlock is reset so
            // that no point from a previous run is written or reused.
            cipherKeyBits = cipherKeySize;
            macKeyBits = macKeySize;
            encryptionId = encryptionAlgorithm;
            kdfDigestId = kdfDigest;
            kdfMode = kdfCounterMode;
            cipherIV = iv;
            macSharedInfo = macInfo;
            kdfSharedInfo = kdfInfo;
            useCofactor = withCofactor;
            ephemeralBlock = null;
            truncatedKdf = alternateKdf;

            // MAC ids 0..5 select HMAC with SHA1, SHA224, SHA256, SHA384, SHA512 or RIPEMD160; any
            // other id throws before any key work.
            if (macAlgorithm == 0) {
                mac = (HmacBase)CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA1");
            }
            else if (macAlgorithm == 1) {
                mac = (HmacBase)CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA224");
            }
            else if (macAlgorithm == 2) {
                mac = (HmacBase)CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA256");
            }
            else if (macAlgorithm == 3) {
                mac = (HmacBase)CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA384");
            }
            else if (macAlgorithm == 4) {
                mac = (HmacBase)CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA512");
            }
            else if (macAlgorithm == 5) {
                mac = (HmacBase)CryptoUtilities.CreateKeyedHashAlgorithm("HMACRIPEMD160");
            }
            else {
                throw new PgpException("Invalid HMAC algorithm.");
            }

            // The MAC must exist before DeriveEciesKeys, which reads its output size for the
            // default MAC key length and then sets its key.
            mac.Initialize();
            if (encryptMode) {
                // XOR mode (id 2) derives a mask as long as the data, so its derivation waits for
                // EncryptXor, when the length is known.
                if (encryptionId != 2) {
                    // the ephemeral public point is output first to the receiver
                    CertificateKey ephemeralKey = CertificateKey.GenerateKeyPair(key.CurveId);
                    // The point encoding is kept so TransformEncrypt can write it as the header
                    // and DeriveEciesKeys can put it in front of the secret.
                    ephemeralBlock = ephemeralKey.EncodePoint(false);
                    DeriveEciesKeys(ephemeralKey.PrivateKey, key, ephemeralBlock, true, 0);
                }
            }
            else {
                // decrypt mode: the ephemeral public point is read from the first block of the cipher
                CurveDefinition curve = key.GetCurve();
                // Two coordinates plus one marker byte: a 256-bit prime gives ((256 + 7) >> 3) * 2
                // + 1 = 65 bytes.
                if (curve.FieldType == CurveDefinition.PrimeFieldType) {
                    ephemeralBlockLength = (((CurveDefinition.BitLength(curve.Prime) + 7) >> 3) << 1) + 1;
                }
                else {
                    ephemeralBlockLength = (((CurveDefinition.BitLength(curve.Prime) + 7 - 1) >> 3) << 1) + 1;
                }
            }
        }

        /// <summary>
        /// One-shot encryption: XOR mode builds its whole output in EncryptXor; other modes return
        /// the header and full blocks from TransformEncrypt followed by the final block and tag.
        /// </summary>
        public byte[] EncryptEcies(byte[] data) {
            if (encryptionId == 2) {
                return EncryptXor(data);
            } else {
                byte[] body = TransformEncrypt(data, 0x00, data.Length);
                byte[] tail = FinalizeEncryption();
                return StringHelper.Concat(body, tail);
            }
        }

        /// <summary>
        /// One-shot decryption; for block ciphers the tag is checked in FinalizeDecryption before
        /// the last block is returned.
        /// </summary>
        public byte[] DecryptEcies(byte[] data) {
            if (encryptionId == 2) {
                return DecryptXor(data);
            } else {
                byte[] body = TransformDecrypt(data, 0x00, data.Length);
                byte[] tail = FinalizeDecryption();
                if (tail == null || tail.Length == 0) {
                    return body;
                } else {
                    return StringHelper.Concat(body, tail);
                }
            }
        }

        /// <summary>
        /// Streaming encryption. The first call writes the ephemeral point header, then all
        /// complete blocks of (leftover + input) are encrypted and fed to the MAC, and any partial
        /// block is kept in leftover for the next call or FinalizeEncryption.
        /// </summary>
        public byte[] TransformEncrypt(byte[] input, int offset, int count) {
            if (count == 0) {
                return EmptyBytes;
            }

            bool withHeader = false;
            if (cipherTransform == null) {
                throw new PgpException("ECIES not initialized.");
            }
            // The header is written once, since ephemeralBlock is nulled after copying.
            if (ephemeralBlock != null) {
                // ephemeral point included at beginning
                withHeader = true;
            }
            int blockSize = CryptoUtilities.GetInputBlockSize(cipherTransform);
            int leftoverLength = (leftover == null) ? 0 : leftover.Length;
            int outputLength;
            // On the first call leftover is still empty, so the header plus full blocks of count
            // sizes the output: header 65, count 40 and block 16 give 65 + 32 = 97 bytes, with 8
            // bytes kept.
            if (withHeader) {
                outputLength = ephemeralBlock.Length + (count / blockSize) * blockSize;
            }
            else {
                // Later calls count held-back bytes: leftover 5 and count 30 give (35 / 16) * 16 =
                // 32 output bytes, with 3 bytes kept.
                outputLength = ((count + leftoverLength) / blockSize) * blockSize;
            }
            byte[] output = new byte[outputLength];
            int outputOffset = 0;

            if (withHeader) {
                Array.Copy(ephemeralBlock, 0x00, output, outputOffset, ephemeralBlock.Length);
                outputOffset += ephemeralBlock.Length;
                ephemeralBlock = null;
            }
            int processed;
            byte[] buffer;
            int position;
            int remaining;

            // Held-back bytes are joined in front of the new input in a fresh buffer, so blocks
            // are cut across call boundaries.
            if (leftoverLength > 0) {
                remaining = leftoverLength + count;
                position = 0x00;
                buffer = new byte[remaining];
                Array.Copy(leftover, 0x00, buffer, 0x00, leftoverLength);
                Array.Copy(input, offset, buffer, leftoverLength, count);

                leftover = null;
            }
            else {
                buffer = input;
                position = offset;
                remaining = count;
            }

            // Repeats until fewer than one block remains; each pass hands all remaining whole
            // blocks to the transform.
            while (remaining / blockSize > 0) {
                try {
                    processed = cipherTransform.TransformBlock(buffer, position, (remaining / blockSize) * blockSize, output, outputOffset);
                }
                catch (Exception ex) {
                    throw new CryptoException2(ex.Message);
                }

                // The MAC covers the ciphertext just written, not the header or plaintext.
                mac.TransformBlock(output, outputOffset, processed, output, outputOffset);
                outputOffset += processed;
                position += processed;
                remaining -= processed;
            }
            // The tail shorter than one block waits for the next call or FinalizeEncryption.
            if (remaining > 0) {
                leftover = new byte[remaining];
                Array.Copy(buffer, position, leftover, 0x00, remaining);
            }
            return output;
        }

        /// <summary>
        /// Encrypts the held-back tail with padding, adds that block to the MAC, appends the tag,
        /// then clears the cipher, MAC and leftover, so ConfigureEcies must run again before
        /// another message.
        /// </summary>
        public byte[] FinalizeEncryption() {
            int blockSize = CryptoUtilities.GetInputBlockSize(cipherTransform);
            int leftoverLength = (leftover == null) ? 0 : leftover.Length;

            // Reserves one block plus the tag, for example 16 + 32 = 48 bytes for AES with
            // HMAC-SHA256, which PKCS7 padding of fewer than 16 bytes fills exactly.
            byte[] result = new byte[blockSize + (CryptoUtilities.GetHashSize(mac) / 0x08)];
            int outputOffset = 0;
            if (leftover == null) {
                leftover = EmptyBytes;
            }
            byte[] finalBlock;
            try {
                // Native or managed cipher failures are rethrown as CryptoException2 carrying the
                // same message.
                finalBlock = cipherTransform.TransformFinalBlock(leftover, 0x00, leftoverLength);
            }
            catch (Exception ex) {
                throw new CryptoException2(ex.Message);
            }

            Array.Copy(finalBlock, 0x00, result, outputOffset, finalBlock.Length);
            outputOffset += finalBlock.Length;

            // The final ciphertext block is added to the MAC before the tag is computed, so the
            // tag covers all ciphertext.
            mac.TransformBlock(finalBlock, 0x00, finalBlock.Length, finalBlock, 0x00);

            // The tag also takes in the shared MAC info and, while includeEphemeralKey is true,
            // its bit length.
            byte[] tag = ComputeMac(mac, macSharedInfo, includeEphemeralKey);
            Array.Copy(tag, 0x00, result, outputOffset, tag.Length);

            // Clearing the transform makes a later TransformEncrypt throw "ECIES not initialized."
            // until ConfigureEcies runs again.
            cipherTransform = null;
            mac = null;
            leftover = null;

            return result;
        }

        // Decrypt Mode
        public byte[] TransformDecrypt(byte[] input, int offset, int count) {
            // Streaming decryption in two phases: first gather ephemeralBlockLength bytes of point
            // and derive the keys, then decrypt ciphertext while always holding back the MAC tag
            // and at least one block for FinalizeDecryption.
            if (count == 0) {
                return EmptyBytes;
            }

            int processed;
            int remaining, position;
            byte[] buffer;
            int macSize;
            byte[] output;

            // Point bytes may arrive over several calls; each call takes only as many bytes as are
            // still missing.
            if (ephemeralBlock == null || ephemeralBlock.Length < ephemeralBlockLength) {
                int have = ephemeralBlock == null ? 0 : ephemeralBlock.Length;
                // Bytes taken for the point: with 65 needed, 20 held and count 100, it takes 45,
                // leaving 55 for the ciphertext.
                processed = Math.Min(count, ephemeralBlockLength - have);

                byte[] block = new byte[processed + have];
                if (have > 0) {
                    Array.Copy(ephemeralBlock, 0, block, 0, have);
                }

                Array.Copy(input, offset, block, have, processed);
                offset += processed;
                ephemeralBlock = block;

                // Keys are derived only once the point is complete; a shorter point waits for the
                // next call.
                if (ephemeralBlockLength == ephemeralBlock.Length) {
                    // The point must start with 0x04, the marker EncodePoint(false) output is
                    // checked against; any other first byte throws.
                    if (ephemeralBlock[0] != 0x04) {
                        throw new PgpException("Public key not found");
                    }
                    if (encryptionId == 2) {
                        throw new PgpException("Stream mode is not supported for XOR.");
                    }

                    CertificateKey ephemeralKey = new CertificateKey();
                    ephemeralKey.CurveId = key.CurveId;
                    ephemeralKey.DecodePoint(ephemeralBlock);

                    // Decryption derives with the own private key and the sender's ephemeral
                    // point, matching the encrypting side's ephemeral private key and the
                    // recipient's public key.
                    DeriveEciesKeys(key.PrivateKey, ephemeralKey, ephemeralBlock, false, 0);
                }

                // Whatever input follows the point becomes leftover and is handled below in the
                // same call; with none left, the call returns no output.
                processed = count - processed;
                if (processed > 0) {
                    leftover = new byte[processed];
                    Array.Copy(input, offset, leftover, 0x00, processed);

                    buffer = leftover;
                    position = 0x00;
                    remaining = processed;
                }
                else {
                    return EmptyBytes;
                }
            }
            else {
                // Later calls join earlier held-back bytes in front of the new input, as
                // TransformEncrypt does.
                int leftoverLength = leftover == null ? 0 : leftover.Length;
                if (leftoverLength > 0) {
                    remaining = leftoverLength + count;
                    position = 0x00;
                    buffer = new byte[remaining];
                    Array.Copy(leftover, 0x00, buffer, 0x00, leftoverLength);
                    Array.Copy(input, offset, buffer, leftoverLength, count);

                } else {
                    buffer = input;
                    position = offset;
                    remaining = count;
                }
            }

            // keep the trailing mac and the last block for the final call
            macSize = CryptoUtilities.GetHashSize(mac) / 0x08;
            output = EmptyBytes;
            // Nothing is decrypted until more than the tag length is available.
            if (remaining > macSize) {
                int dataLength = remaining - macSize;

                int blockSize = CryptoUtilities.GetInputBlockSize(cipherTransform);

                // One block beyond the tag is always held back. Remaining 100, tag 32 and block 16
                // give dataLength 68, so 68 / 16 - 1 = 3 blocks (48 bytes) are decrypted and 52
                // bytes are kept.
                int blocks = dataLength / blockSize - 1;
                if (blocks > 0) {
                    output = new byte[blocks * blockSize];
                    int outputOffset = 0;
                    // The ciphertext goes into the MAC before decryption, so the tag input matches
                    // the encrypting side, which added ciphertext after encrypting.
                    mac.TransformBlock(buffer, position, output.Length, buffer, position);
                    while (blocks > 0) {
                        try {
                            processed = cipherTransform.TransformBlock(buffer, position, output.Length, output, outputOffset);
                        }
                        catch (Exception ex) {
                            throw new CryptoException2(ex.Message);
                        }
                        outputOffset += processed;
                        position += processed;
                        remaining -= processed;
                        dataLength -= processed;
                        blocks = dataLength / blockSize - 1;
                    }
                }
            }

            // Everything not decrypted, including the tag, stays in leftover for the next call or
            // FinalizeDecryption.
            leftover = new byte[remaining];
            Array.Copy(buffer, position, leftover, 0x00, remaining);
            return output;
        }

        /// <summary>
        /// Checks the tag before releasing the last plaintext: the ciphertext part of leftover goes
        /// into the MAC, the tag is computed and compared, and only on a match is the final block
        /// decrypted and its padding removed.
        /// </summary>
        public byte[] FinalizeDecryption() {
            if (mac == null) {
                throw new CryptoException2("Invalid cipher.");
            }
            // at least, leftover consist of Digest
            int macSize = CryptoUtilities.GetHashSize(mac) / 0x08;
            // The tag must be fully present; fewer held-back bytes than the MAC size means a
            // truncated message.
            if (leftover == null || leftover.Length < macSize) {
                throw new CryptoException2("Invalid cipher.");
            }
            int dataLength = leftover.Length - macSize;
            byte[] plain = EmptyBytes;
            // dataLength 0 means only a tag remains; the MAC then covers only what
            // TransformDecrypt already fed to it.
            if (dataLength > 0) {
                mac.TransformBlock(leftover, 0x00, dataLength, leftover, 0x00);
            }
            byte[] tag = ComputeMac(mac, macSharedInfo, includeEphemeralKey);
            // The expected tag sits right after the ciphertext, at offset dataLength in leftover.
            if (!TagsEqual(tag, leftover, dataLength)) {
                throw new CryptoException2("Failed to decrypt.");
            }
            // With no ciphertext left, an empty array is returned and DecryptEcies returns only
            // the earlier output.
            if (dataLength > 0) {
                try {
                    plain = cipherTransform.TransformFinalBlock(leftover, 0x00, dataLength);
                }
                catch (Exception ex) {
                    throw new CryptoException2(ex.Message);
                }
            }
            return plain;
        }

        /// <summary>
        /// Builds one XOR difference over every tag byte instead of stopping at the first mismatch.
        /// Too few bytes after offset return false, and bytes past the tag are ignored.
        /// </summary>
        private static bool TagsEqual(byte[] tag, byte[] data, int offset) {
            if (data.Length - offset < tag.Length) {
                return false;
            }
            int diff = 0;
            for (int x = 0; x < tag.Length; x++) {
                diff |= tag[x] ^ data[offset + x];
            }
            return diff == 0;
        }

        /// <summary>
        /// Builds the ECIES keys. Pick the KDF digest and cipher, work out the encryption and MAC
        /// key lengths, get the shared secret (with the ephemeral point in front), derive enc + mac
        /// bytes, split them, set the MAC key, and either create the cipher transform (returning
        /// null) or return the XOR mask.
        /// </summary>
        private byte[] DeriveEciesKeys(byte[] privateKey, CertificateKey publicKey, byte[] ephemeral, bool encrypt, int xorLength) {
            HashAlgorithm kdfHash;

            // Digest ids 0..4 select SHA1, SHA224, SHA256, SHA384 or SHA512; any other id throws.
            if (kdfDigestId == 0x00) {
                kdfHash = CryptoUtilities.CreateHashAlgorithm("SHA1");
            }
            else if (kdfDigestId == 0x01) {
                kdfHash = CryptoUtilities.CreateHashAlgorithm("SHA224");
            }
            else if (kdfDigestId == 0x02) {
                kdfHash = CryptoUtilities.CreateHashAlgorithm("SHA256");
            }
            else if (kdfDigestId == 0x03) {
                kdfHash = CryptoUtilities.CreateHashAlgorithm("SHA384");
            }
            else if (kdfDigestId == 0x04) {
                kdfHash = CryptoUtilities.CreateHashAlgorithm("SHA512");
            }
            else {
                throw new PgpException("Invalid hash algorithm.");
            }

            SymmetricAlgorithm cipher;
            // Id 1 is 3DES-CBC with a 192-bit key, id 0 is AES-CBC at cipherKeyBits, id 2 uses no
            // cipher (XOR), and other ids throw.
            if (encryptionId == 1) {
                cipher = CryptoUtilities.CreateSymmetricAlgorithm("3DES");
                CryptoUtilities.SetCipherMode(cipher, CipherMode.CBC);
                CryptoUtilities.SetKeySize(cipher, 192);
            }
            else if (encryptionId == 0) {
                cipher = CryptoUtilities.CreateSymmetricAlgorithm("AES");
                CryptoUtilities.SetCipherMode(cipher, CipherMode.CBC);
                CryptoUtilities.SetKeySize(cipher, cipherKeyBits);
            }
            else if (encryptionId == 2) {
                cipher = null;
            }
            else {
                throw new PgpException("Unsupported encryption algorithm.");
            }

            int macKeyLength;
            // An explicit MAC key size in bits wins; otherwise the MAC key is as long as the MAC
            // output, for example 32 bytes for HMAC-SHA256.
            if (macKeyBits > 0) {
                macKeyLength = macKeyBits / 0x08;
            }
            else {
                macKeyLength = CryptoUtilities.GetHashSize(mac) / 0x08;
            }

            int encKeyLength;
            // In XOR mode the encryption part of the KDF output is a mask as long as the data.
            if (encryptionId == 2) {
                encKeyLength = xorLength;
            }
            else {
                encKeyLength = CryptoUtilities.GetKeySize(cipher) / 0x08;
            }

            byte[] keyMaterial;
            // ECIES is the only caller that may request the cofactor multiply, through
            // useCofactor.
            byte[] secret = ComputeSharedSecret(privateKey, publicKey, useCofactor);

            // The KDF input becomes ephemeral point || shared secret; for P-256 that is 65 + 32 =
            // 97 bytes.
            if (includeEphemeralKey) {
                keyMaterial = new byte[ephemeral.Length + secret.Length];
                Array.Copy(ephemeral, 0, keyMaterial, 0, ephemeral.Length);
                Array.Copy(secret, 0, keyMaterial, ephemeral.Length, secret.Length);
                secret = keyMaterial;
            }

            // Both KDFs produce encKeyLength + macKeyLength bytes: AES-256 with HMAC-SHA256 gives
            // 32 + 32 = 64 bytes.
            if (truncatedKdf) {
                keyMaterial = DeriveKdfAlternate(secret, kdfSharedInfo, kdfHash, encKeyLength + macKeyLength, kdfMode);
            }
            else {
                keyMaterial = DeriveKdf(secret, kdfSharedInfo, kdfHash, encKeyLength + macKeyLength, kdfMode);
            }

            byte[] encKey = new byte[encKeyLength];
            byte[] macKey = new byte[macKeyLength];

            // XOR mode with the ephemeral prefix takes the MAC key from the front of the KDF
            // output; all other cases take the encryption key first. For a 64-byte output that
            // means bytes 0..31 and 32..63 in the order each case uses.
            if (encryptionId == 2) {
                if (includeEphemeralKey) {
                    Array.Copy(keyMaterial, 0, macKey, 0, macKeyLength);
                    Array.Copy(keyMaterial, macKeyLength, encKey, 0x00, encKeyLength);
                }
                else {
                    Array.Copy(keyMaterial, 0, encKey, 0x00, encKeyLength);
                    Array.Copy(keyMaterial, encKeyLength, macKey, 0x00, macKeyLength);
                }
            }
            else {
                Array.Copy(keyMaterial, 0, encKey, 0x00, encKeyLength);
                Array.Copy(keyMaterial, encKeyLength, macKey, 0x00, macKeyLength);
            }

            // The MAC key is set here, after ConfigureEcies created the MAC, so every later MAC
            // update in this message uses the derived key.
            mac.SetKey(macKey);
            if (encryptionId != 2) {
                byte[] iv;
                // Without a configured IV, an all-zero IV of one cipher block is used.
                if (cipherIV != null && cipherIV.Length != 0) {
                    iv = cipherIV;
                }
                else {
                    iv = new byte[CryptoUtilities.GetBlockSize(cipher) / 0x08]; // no IV specified, zero IV
                }

                CryptoUtilities.SetPaddingMode(cipher, paddingMode);
                if (encrypt) {
                    cipherTransform = cipher.CreateEncryptor(encKey, iv);
                }
                else {
                    cipherTransform = cipher.CreateDecryptor(encKey, iv);
                }
                // Block-cipher modes return null and keep their transform in cipherTransform; XOR
                // mode returns the mask for its caller.
                return null;
            }
            else {
                return encKey;
            }
        }
        // @param data The data to be encrypted.
        private byte[] EncryptXor(byte[] data) {
            // Output layout: ephemeral point || data XOR mask || tag. With a 65-byte point, 10
            // data bytes and a 32-byte tag, the output is 107 bytes.
            int length = data.Length;
            CertificateKey ephemeralKey = CertificateKey.GenerateKeyPair(key.CurveId);
            ephemeralBlock = ephemeralKey.EncodePoint(false);
            // The first block of the output is always the ephemeral public point
            ephemeralBlockLength = ephemeralBlock.Length;

            // The mask length equals the data length, so the KDF runs for each message after the
            // data is known.
            byte[] mask = DeriveEciesKeys(ephemeralKey.PrivateKey, key, ephemeralBlock, true, length);
            int macSize = CryptoUtilities.GetHashSize(mac) / 0x08;

            byte[] result = new byte[ephemeralBlockLength + length + macSize];
            int outputOffset = 0;
            Array.Copy(ephemeralBlock, 0, result, outputOffset, ephemeralBlockLength);
            outputOffset += ephemeralBlockLength;

            // do xor enc
            for (int x = 0; x < length; x++) {
                result[outputOffset++] = (byte)((data[x] ^ mask[x]) & 0xFF);
            }
            // The MAC covers only the XORed bytes, starting right after the point.
            mac.TransformBlock(result, ephemeralBlockLength, length, result, ephemeralBlockLength);

            byte[] tag = ComputeMac(mac, macSharedInfo, includeEphemeralKey);
            Array.Copy(tag, 0, result, outputOffset, tag.Length);
            // clear vars
            ephemeralKey.Clear(); // force clear prv key
            // The message finishes here: the ephemeral point, transform and MAC are cleared, so
            // ConfigureEcies must run before the next message.
            ephemeralBlock = null;
            cipherTransform = null;
            mac = null;
            return result;
        }
        // @param data The data to be decrypted.
        private byte[] DecryptXor(byte[] data) {
            // The plaintext length is what remains after the point and the tag; a negative value
            // means the input is too short.
            int macSize = CryptoUtilities.GetHashSize(mac) / 0x08;
            int length = data.Length - ephemeralBlockLength - macSize;
            if (length < 0x00) {
                throw new PgpException("Invalid cipher.");
            }
            ephemeralBlock = StringHelper.SubArray(data, 0x00, ephemeralBlockLength);
            CertificateKey ephemeralKey = new CertificateKey();
            ephemeralKey.CurveId = key.CurveId;
            ephemeralKey.DecodePoint(ephemeralBlock);

            // The mask is derived from the own private key and the sender's point; its length is
            // the ciphertext length.
            byte[] mask = DeriveEciesKeys(key.PrivateKey, ephemeralKey, ephemeralBlock, false, length);
            byte[] result = new byte[length];

            for (int x = 0; x < length; x++) {
                result[x] = (byte)((mask[x] ^ data[ephemeralBlockLength + x]) & 0xFF);
            }
            // The MAC is fed the ciphertext region of the input; the plaintext is returned only
            // after the tag after it matches.
            mac.TransformBlock(data, ephemeralBlockLength, length, data, ephemeralBlockLength);
            byte[] tag = ComputeMac(mac, macSharedInfo, includeEphemeralKey);
            if (!TagsEqual(tag, data, ephemeralBlockLength + length)) {
                throw new CryptoException2("Failed to decrypt.");
            }

            return result;
        }
        /// <summary>
        /// Signs with Ed25519 (64-byte signature) or Ed448 (114 bytes) using the key's Ed fields.
        /// pureEdDsa selects the ph routines with prehashed input; otherwise Ed25519 chooses the
        /// plain or ctx form by whether a context is set, and Ed448 always uses its form with the
        /// context.
        /// </summary>
        public byte[] SignEdDsa(byte[] data) {
            if (useCng) {
                throw new CryptoException2("EdDSA is not available in CNG.");
            }

            // Private and public key must both exist and have equal lengths; the routines called
            // below additionally require 32 bytes for Ed25519 and 57 bytes for Ed448.
            if (key.EdPrivateKey == null || key.EdPublicKey == null || key.EdPrivateKey.Length != key.EdPublicKey.Length) {
                throw new CryptoException2("Bad key material.");
            }

            byte[] signature;
            if (key.IsEd25519()) {
                signature = new byte[Length64];
                // In this mode data must be a 64-byte hash, or Ed25519phSign throws BadHashLength.
                if (pureEdDsa) {
                    Ed25519phSign(data, 0x00, data.Length, true, context, key.EdPublicKey, key.EdPrivateKey, signature);
                }
                else {
                    if (context == null || context.Length == 0) {
                        Ed25519Sign(data, 0x00, data.Length, key.EdPublicKey, key.EdPrivateKey, signature);
                    }
                    else {
                        Ed25519ctxSign(data, 0x00, data.Length, context, key.EdPublicKey, key.EdPrivateKey, signature);
                    }
                }
            }
            else if (key.IsEd448()) {
                // Ed448 accepts an empty context in both forms, since its routines reject only
                // contexts over 255 bytes.
                signature = new byte[Ed448SignatureLength];
                if (pureEdDsa) {
                    Ed448phSign(data, 0x00, data.Length, true, context, key.EdPublicKey, key.EdPrivateKey, signature);
                }
                else {
                    Ed448Sign(data, 0x00, data.Length, context, key.EdPublicKey, key.EdPrivateKey, signature);
                }
            }
            else {
                throw new CryptoException2("Bad key material.");
            }
            return signature;
        }
        /// <summary>
        /// Mirrors SignEdDsa's routing. Wrong key or signature lengths return false here, before
        /// the routines' own length checks could throw.
        /// </summary>
        public bool VerifyEdDsa(byte[] data, byte[] signature) {
            if (useCng) {
                throw new CryptoException2("EdDSA is not available in CNG.");
            }

            // The public key length must equal the key's GetKeySize.
            if (key.EdPublicKey == null || key.EdPublicKey.Length != key.GetKeySize())
                return false;
            if (key.IsEd25519()) {
                if (signature.Length != Length64)
                    return false;

                if (pureEdDsa) {
                    return Ed25519phVerify(data, 0x00, data.Length, true, context, key.EdPublicKey, signature);
                }
                else {
                    if (context == null || context.Length == 0) {
                        return Ed25519Verify(data, 0x00, data.Length, key.EdPublicKey, signature);
                    }
                    else {
                        return Ed25519ctxVerify(data, 0x00, data.Length, context, key.EdPublicKey, signature);
                    }
                }
            }
            else if (key.IsEd448()) {
                if (signature.Length != Ed448SignatureLength)
                    return false;

                if (IsPureEdDsa()) {
                    return Ed448phVerify(data, 0x00, data.Length, true, context, key.EdPublicKey, signature);
                }
                else {
                    return Ed448Verify(data, 0x00, data.Length, context, key.EdPublicKey, signature);
                }
            }

            // Keys that are neither Ed25519 nor Ed448 verify as false rather than throwing.
            return false;
        }

        /// <summary>
        /// Finishes a MAC whose ciphertext has already been fed in. It appends the shared info if
        /// any, then, when appendLength is set, its length in bits as 8 big-endian bytes: 16 bytes
        /// of info give 128, written as seven zero bytes then 0x80. Without info, eight zero bytes
        /// are used.
        /// </summary>
        private static byte[] ComputeMac(HmacBase hmac, byte[] sharedInfo, bool appendLength) {
            if (sharedInfo != null && sharedInfo.Length > 0) {
                hmac.TransformBlock(sharedInfo, 0x00, sharedInfo.Length, sharedInfo, 0x00);
            }

            // With appendLength false, nothing is added after the shared info.
            if (appendLength) {
                byte[] lengthBytes;
                if (sharedInfo != null && sharedInfo.Length > 0) {
                    lengthBytes = StringHelper.LongToBigEndian(sharedInfo.Length * 8L, 0x08);
                }
                else {
                    lengthBytes = new byte[0x08];
                }
                hmac.TransformBlock(lengthBytes, 0x00, lengthBytes.Length, lengthBytes, 0x00);
            }

            hmac.TransformFinalBlock(EmptyBytes, 0x00, 0x00);
            return CryptoUtilities.GetHashValue(hmac);
        }

        /// <summary>
        /// Counter-mode KDF where block i = Hash(secret || counter i as 4 big-endian bytes ||
        /// sharedInfo). It produces exactly length bytes, with the last block cut short.
        /// </summary>
        private static byte[] DeriveKdf(byte[] secret, byte[] sharedInfo, HashAlgorithm hash, int length, int mode) {
            int hashLength = CryptoUtilities.GetHashSize(hash) / 0x08;
            // Number of blocks, rounded up: length 64 with a 32-byte hash gives (63 / 32) + 1 = 2.
            int last = (length - 1) / hashLength + 1;
            int counter;
            // Mode 0 numbers blocks 0..last-1 and other modes 1..last, so both produce the same
            // count, for example counters 0,1 against 1,2 for two blocks.
            if (mode == 0x00) {
                // enc
                counter = 0x00;
                last--;
            }
            else {
                // mac
                counter = 0x01;
            }
            if (sharedInfo == null) {
                sharedInfo = EmptyBytes;
            }
            byte[] result = new byte[length];
            int outputOffset = 0x00;
            for (; counter <= last; counter++) {
                byte[] counterBytes = StringHelper.ToBigEndian(counter, 0x04);

                hash.Initialize();
                hash.TransformBlock(secret, 0x00, secret.Length, secret, 0x00);
                hash.TransformBlock(counterBytes, 0x00, counterBytes.Length, counterBytes, 0x00);
                hash.TransformFinalBlock(sharedInfo, 0x00, sharedInfo.Length);

                byte[] digest = CryptoUtilities.GetHashValue(hash);
                // The last block copies only what is still needed: length 40 with SHA-256 copies
                // 32 bytes, then 8.
                if (counter == last) {
                    Array.Copy(digest, 0x00, result, outputOffset, length - outputOffset);
                }
                else {
                    Array.Copy(digest, 0x00, result, outputOffset, hashLength);
                }
                outputOffset += hashLength;
            }
            return result;
        }

        /// <summary>
        /// Same block construction as DeriveKdf; the one difference is that the final block copies
        /// length % hashLength bytes, for example 8 bytes when length is 40 with a 32-byte hash.
        /// </summary>
        private static byte[] DeriveKdfAlternate(byte[] secret, byte[] sharedInfo, HashAlgorithm hash, int length, int mode) {
            int hashLength = CryptoUtilities.GetHashSize(hash) / 0x08;
            int last = (length - 1) / hashLength + 1;
            int counter;
            if (mode == 0x00) {
                // enc
                counter = 0x00;
                last--;
            }
            else {
                // mac
                counter = 0x01;
            }
            if (sharedInfo == null) {
                sharedInfo = EmptyBytes;
            }
            byte[] result = new byte[length];
            int outputOffset = 0x00;
            for (; counter <= last; counter++) {
                byte[] counterBytes = StringHelper.ToBigEndian(counter, 0x04);

                hash.Initialize();
                hash.TransformBlock(secret, 0x00, secret.Length, secret, 0x00);
                hash.TransformBlock(counterBytes, 0x00, counterBytes.Length, counterBytes, 0x00);
                hash.TransformFinalBlock(sharedInfo, 0x00, sharedInfo.Length);

                byte[] digest = CryptoUtilities.GetHashValue(hash);
                if (counter == last) {
                    Array.Copy(digest, 0x00, result, outputOffset, length % hashLength);
                }
                else {
                    Array.Copy(digest, 0x00, result, outputOffset, hashLength);
                }
                outputOffset += hashLength;
            }
            return result;
        }

        /// <summary>
        /// Turns a DER signature into fixed-width r||s for the curve, for example a 31-byte r
        /// padded to 32 bytes on P-256, giving a 64-byte result; input that does not parse as DER
        /// is returned unchanged.
        /// </summary>
        protected static byte[] NormalizeSignatureHalves(byte[] signature, int curveId) {
            BlockPair pair = new BlockPair();
            if (!CryptoUtilities.TryParseDerSignature(signature, pair)) {
                return signature;
            }

            int size = CertificateKey.GetFieldSize(curveId);
            pair.First = CertificateKey.PadLeft(pair.First, size);
            pair.Second = CertificateKey.PadLeft(pair.Second, size);

            byte[] result = new byte[pair.First.Length + pair.Second.Length];
            Array.Copy(pair.First, 0x00, result, 0x00, pair.First.Length);
            Array.Copy(pair.Second, 0x00, result, pair.First.Length, pair.Second.Length);
            return result;
        }

        /// <summary>
        /// Splits raw r||s into two equal halves and DER-encodes them: a 64-byte input gives r and
        /// s of 32 bytes each.
        /// </summary>
        protected static byte[] SplitCombineSignature(byte[] signature) {
            byte[] r = new byte[signature.Length / 0x02];
            byte[] s = new byte[r.Length];

            Array.Copy(signature, 0x00, r, 0x00, r.Length);
            Array.Copy(signature, r.Length, s, 0x00, s.Length);

            return CryptoUtilities.EncodeDerSignature(r, s);
        }

        /// <summary>
        /// Ed25519 signing. Expand the 32-byte seed with SHA-512, clamp the scalar half, derive the
        /// nonce from the second half and the message, write R = nonce·B into bytes 0..31, compute
        /// the challenge from R || A || M, then have ComputeSignature write S into bytes 32..63.
        /// </summary>
        private static void Ed25519Sign(byte[] message, int offset, int length, byte[] publicKey, byte[] secretKey, byte[] signature) {
            if (secretKey.Length != 32 || publicKey.Length != 32) {
                throw new CryptoException2(BadKeyLength);
            }
            if (signature.Length < Length64) {
                throw new CryptoException2(BadSignatureLength);
            }
            EdwardsPointExt point = new EdwardsPointExt();

            HashAlgorithm sha512 = CryptoUtilities.CreateHashAlgorithm("SHA512");
            // The 64-byte digest is split: bytes 0..31 become the secret scalar after clamping,
            // and bytes 32..63 seed the nonce hash.
            byte[] expanded = sha512.ComputeHash(secretKey, 0, secretKey.Length);
            // Clamping clears the low three bits of the first byte and, in the last scalar byte,
            // clears the top bit and sets bit 6 (Length64 serves as 0x40 here).
            expanded[0] = (byte)(expanded[0] & 0xF8);
            expanded[31] = (byte)((expanded[31] & 0x3F) | Length64);

            // The same SHA-512 instance is reused; Initialize resets it before each new hash.
            sha512.Initialize();
            sha512.TransformBlock(expanded, 32, 32, expanded, 32);
            sha512.TransformFinalBlock(message, offset, length);

            byte[] nonce = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar(nonce);

            // R is written straight into the signature, since the challenge hash below reads it
            // from bytes 0..31.
            CurveMath.ScalarMultiplyBase(ref point, nonce);
            CurveMath.EncodePoint(signature, point);

            sha512.Initialize();
            sha512.TransformBlock(signature, 0x00, 32, signature, 0x00);
            sha512.TransformBlock(publicKey, 0x00, 32, publicKey, 0x00);
            sha512.TransformFinalBlock(message, offset, length);

            byte[] challenge = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar(challenge);

            // S is combined from the challenge, the clamped scalar and the nonce and written at
            // offset 32.
            CurveMath.ComputeSignature(signature, 0x20, challenge, expanded, nonce);
        }

        /// <summary>
        /// Ed25519 with a context: same steps as Ed25519Sign, but both hashes start with the ctx
        /// prefix, the encoded context length and the context bytes.
        /// </summary>
        private static void Ed25519ctxSign(byte[] message, int offset, int length, byte[] ctx, byte[] publicKey, byte[] secretKey, byte[] signature) {
            if (secretKey.Length != 32 || publicKey.Length != 32) {
                throw new CryptoException2(BadKeyLength);
            }
            // A context must be 1..255 bytes here; an empty context belongs to plain Ed25519,
            // which SignEdDsa chooses for that case.
            if (ctx.Length == 0 || ctx.Length > 255) {
                throw new CryptoException2(BadContextLength);
            }
            if (signature.Length < Length64) {
                throw new CryptoException2(BadSignatureLength);
            }
            EdwardsPointExt point = new EdwardsPointExt();

            HashAlgorithm sha512 = CryptoUtilities.CreateHashAlgorithm("SHA512");
            byte[] expanded = sha512.ComputeHash(secretKey);
            expanded[0] = (byte)(expanded[0] & 0xF8);
            expanded[31] = (byte)((expanded[31] & 0x3F) | Length64);

            sha512.Initialize();
            sha512.TransformBlock(Ed25519CtxPrefix, 0x00, Ed25519CtxPrefix.Length, Ed25519CtxPrefix, 0x00);

            byte[] nonce, challenge;
            // The length encoding is computed once and fed to both the nonce and challenge hashes,
            // so the two hashes share the same prefix.
            byte[] ctxLength = StringHelper.EncodeLength(ctx.Length);
            sha512.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            sha512.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            sha512.TransformBlock(expanded, 32, 32, expanded, 32);
            sha512.TransformFinalBlock(message, offset, length);

            nonce = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar(nonce);

            CurveMath.ScalarMultiplyBase(ref point, nonce);
            CurveMath.EncodePoint(signature, point);

            sha512.Initialize();
            sha512.TransformBlock(Ed25519CtxPrefix, 0x00, Ed25519CtxPrefix.Length, Ed25519CtxPrefix, 0x00);
            sha512.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            sha512.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            sha512.TransformBlock(signature, 0x00, 32, signature, 0x00);
            sha512.TransformBlock(publicKey, 0x00, 32, publicKey, 0x00);
            sha512.TransformFinalBlock(message, offset, length);

            challenge = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar(challenge);

            CurveMath.ComputeSignature(signature, 0x20, challenge, expanded, nonce);
        }

        /// <summary>
        /// Ed25519 prehash signing. The 64-byte message hash (given, or SHA-512 of the message)
        /// takes the message's place in both the nonce and challenge hashes, which start with the
        /// ph prefix and the context; contexts of 0..255 bytes are allowed.
        /// </summary>
        private static void Ed25519phSign(byte[] message, int offset, int length, bool prehashed, byte[] ctx, byte[] publicKey, byte[] secretKey, byte[] signature) {
            if (secretKey.Length != 32 || publicKey.Length != 32) {
                throw new CryptoException2(BadKeyLength);
            }
            if (ctx.Length > 255) {
                throw new CryptoException2(BadContextLength);
            }
            if (signature.Length < Length64) {
                throw new CryptoException2(BadSignatureLength);
            }
            EdwardsPointExt point = new EdwardsPointExt();
            byte[] expanded, nonce, challenge, ctxLength, messageHash;
            HashAlgorithm sha512 = CryptoUtilities.CreateHashAlgorithm("SHA512");
            // With prehashed input, exactly 64 bytes are copied as the hash; any other length
            // throws BadHashLength.
            if (prehashed) {
                if (length != Length64) {
                    throw new CryptoException2(BadHashLength);
                }
                messageHash = new byte[length];
                Array.Copy(message, offset, messageHash, 0x00, length);
            }
            else {
                messageHash = sha512.ComputeHash(message, offset, length);
                sha512.Initialize();
            }

            // Key expansion and clamping are the same as in Ed25519Sign.
            expanded = sha512.ComputeHash(secretKey, 0x00, secretKey.Length);
            expanded[0] = (byte)(expanded[0] & 0xF8);
            expanded[31] = (byte)((expanded[31] & 0x3F) | Length64);

            sha512.Initialize();
            sha512.TransformBlock(Ed25519PhPrefix, 0x00, Ed25519PhPrefix.Length, Ed25519PhPrefix, 0x00);
            ctxLength = StringHelper.EncodeLength(ctx.Length);
            sha512.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            sha512.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            sha512.TransformBlock(expanded, 32, 32, expanded, 32);
            sha512.TransformFinalBlock(messageHash, 0x00, messageHash.Length);

            nonce = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar(nonce);

            CurveMath.ScalarMultiplyBase(ref point, nonce);
            CurveMath.EncodePoint(signature, point);

            sha512.Initialize();
            sha512.TransformBlock(Ed25519PhPrefix, 0x00, Ed25519PhPrefix.Length, Ed25519PhPrefix, 0x00);
            sha512.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            sha512.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            sha512.TransformBlock(signature, 0x00, 32, signature, 0x00);
            sha512.TransformBlock(publicKey, 0x00, 32, publicKey, 0x00);
            sha512.TransformFinalBlock(messageHash, 0x00, messageHash.Length);

            challenge = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar(challenge);

            CurveMath.ComputeSignature(signature, 0x20, challenge, expanded, nonce);
        }

        /// <summary>
        /// Ed25519 verification. Reject an S with any of its top three bits set or an undecodable
        /// public key, hash R || A || M into the challenge, let VerifyCombination combine the
        /// challenge, A and S, encode the result and compare it with R byte by byte.
        /// </summary>
        private static bool Ed25519Verify(byte[] message, int offset, int length, byte[] publicKey, byte[] signature) {
            if (publicKey.Length != 32) {
                throw new CryptoException2(BadPublicKeyLength);
            }
            if (signature.Length != Length64) {
                throw new CryptoException2(BadSignatureLength);
            }
            EdwardsPointExt point = new EdwardsPointExt();
            EdwardsScalar combined = new EdwardsScalar();
            byte[] s, encoded, challenge;

            HashAlgorithm sha512 = CryptoUtilities.CreateHashAlgorithm("SHA512");

            // Byte 63 is the top byte of S; any of its three high bits set rejects the signature
            // before hashing.
            if ((signature[63] & 0xE0) != 0x00 || !CurveMath.DecodePoint(ref point, publicKey)) {
                return false;
            }
            s = new byte[0x20];
            Array.Copy(signature, 0x20, s, 0x00, 0x20);

            // No Initialize is needed, since this SHA-512 instance is new.
            sha512.TransformBlock(signature, 0x00, 0x20, signature, 0x00);
            sha512.TransformBlock(publicKey, 0x00, 0x20, publicKey, 0x00);
            sha512.TransformFinalBlock(message, offset, length);

            challenge = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar(challenge);

            // The combination is encoded to 32 bytes and must equal the R half of the signature
            // for acceptance.
            CurveMath.VerifyCombination(ref combined, challenge, point, s);

            encoded = new byte[0x20];
            CurveMath.EncodeCombination(encoded, combined);

            // Returns at the first differing byte.
            for (int x = 0x00; x < 0x20; x++) {
                if (encoded[x] != signature[x]) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same check as Ed25519Verify with the ctx prefix, context length and context added to the
        /// challenge hash; the context must be 1..255 bytes.
        /// </summary>
        private static bool Ed25519ctxVerify(byte[] message, int offset, int length, byte[] ctx, byte[] publicKey, byte[] signature) {
            if (publicKey.Length != 32) {
                throw new CryptoException2(BadPublicKeyLength);
            }
            if (signature.Length != Length64) {
                throw new CryptoException2(BadSignatureLength);
            }
            if (ctx.Length == 0 || ctx.Length > 255) {
                throw new CryptoException2(BadContextLength);
            }
            EdwardsPointExt point = new EdwardsPointExt();
            EdwardsScalar combined = new EdwardsScalar();
            byte[] s, encoded, challenge;

            HashAlgorithm sha512 = CryptoUtilities.CreateHashAlgorithm("SHA512");

            if ((signature[63] & 0xE0) != 0x00 || !CurveMath.DecodePoint(ref point, publicKey)) {
                return false;
            }

            s = new byte[0x20];
            Array.Copy(signature, 0x20, s, 0x00, 0x20);

            // The encoding must be the same as in Ed25519ctxSign, or challenges for valid
            // signatures will not match.
            byte[] ctxLength = StringHelper.EncodeLength(ctx.Length);
            sha512.TransformBlock(Ed25519CtxPrefix, 0x00, Ed25519CtxPrefix.Length, Ed25519CtxPrefix, 0x00);
            sha512.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            sha512.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            sha512.TransformBlock(signature, 0x00, 0x20, signature, 0x00);
            sha512.TransformBlock(publicKey, 0x00, 0x20, publicKey, 0x00);
            sha512.TransformFinalBlock(message, offset, length);

            challenge = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar(challenge);

            CurveMath.VerifyCombination(ref combined, challenge, point, s);
            encoded = new byte[0x20];
            CurveMath.EncodeCombination(encoded, combined);

            for (int x = 0x00; x < 0x20; x++) {
                if (encoded[x] != signature[x]) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Prehash verification: the 64-byte message hash, either given or computed with SHA-512,
        /// replaces the message in the challenge, which starts with the ph prefix and a context of
        /// 0..255 bytes.
        /// </summary>
        private static bool Ed25519phVerify(byte[] message, int offset, int length, bool prehashed, byte[] ctx, byte[] publicKey, byte[] signature) {
            if (publicKey.Length != 32) {
                throw new CryptoException2(BadPublicKeyLength);
            }
            if (signature.Length != Length64) {
                throw new CryptoException2(BadSignatureLength);
            }
            if (ctx.Length > 255) {
                throw new CryptoException2(BadContextLength);
            }
            EdwardsPointExt point = new EdwardsPointExt();
            EdwardsScalar combined = new EdwardsScalar();

            if ((signature[63] & 0xE0) != 0x00 || !CurveMath.DecodePoint(ref point, publicKey)) {
                return false;
            }
            byte[] s, encoded, challenge, messageHash;

            HashAlgorithm sha512 = CryptoUtilities.CreateHashAlgorithm("SHA512");
            // Prehashed input must be exactly 64 bytes, matching the rule in Ed25519phSign.
            if (prehashed) {
                if (length != Length64) {
                    throw new CryptoException2(BadHashLength);
                }
                messageHash = new byte[length];
                Array.Copy(message, offset, messageHash, 0x00, length);
            }
            else {
                messageHash = sha512.ComputeHash(message, offset, length);
                sha512.Initialize();
            }
            s = new byte[0x20];
            Array.Copy(signature, 0x20, s, 0x00, 0x20);
            byte[] ctxLength = StringHelper.EncodeLength(ctx.Length);

            sha512.TransformBlock(Ed25519PhPrefix, 0x00, Ed25519PhPrefix.Length, Ed25519PhPrefix, 0x00);
            sha512.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            sha512.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            sha512.TransformBlock(signature, 0x00, 0x20, signature, 0x00);
            sha512.TransformBlock(publicKey, 0x00, 0x20, publicKey, 0x00);
            sha512.TransformFinalBlock(messageHash, 0x00, messageHash.Length);

            challenge = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar(challenge);

            CurveMath.VerifyCombination(ref combined, challenge, point, s);
            encoded = new byte[0x20];
            CurveMath.EncodeCombination(encoded, combined);

            for (int x = 0x00; x < 0x20; x++) {
                if (encoded[x] != signature[x]) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Ed448 signing. Expand the 57-byte key with Shake256, clamp and decode the scalar, derive
        /// the nonce from the second 57 bytes and the message, encode R into bytes 0..56, hash the
        /// challenge over R || A || M, combine the scalars into S and write it into bytes 57..112,
        /// with byte 113 zero.
        /// </summary>
        private static void Ed448Sign(byte[] message, int offset, int length, byte[] ctx, byte[] publicKey, byte[] secretKey, byte[] signature) {
            if (secretKey.Length != 57 || publicKey.Length != 57) {
                throw new CryptoException2(BadKeyLength);
            }
            if (ctx.Length > 255) {
                throw new CryptoException2(BadContextLength);
            }
            if (signature.Length != Ed448SignatureLength) {
                throw new CryptoException2(BadSignatureLength);
            }
            uint[] secretScalar, challengeScalar, nonceScalar;
            Ed448Field point = new Ed448Field();
            Shake256Hasher shake = new Shake256Hasher();
            // The output length is in bits: 912 / 8 = 114 bytes, enough for the scalar half at
            // 0..56 and the nonce half at 57..113.
            shake.SetOutputLength(912);
            byte[] expanded = shake.ComputeHash(secretKey, 0x00, 57);
            // Clamping clears the low two bits of the first byte and sets the top bit of byte 55.
            expanded[0] = (byte)(expanded[0] & 0xFC);
            expanded[55] = (byte)(expanded[55] | 0x80);
            secretScalar = new uint[0x0E];
            CurveMath.DecodeScalar(ref secretScalar, expanded);
            shake.Initialize();
            shake.SetOutputLength(912);
            // Both the nonce and challenge hashes begin with the Ed448 prefix, the encoded context
            // length and the context.
            shake.TransformBlock(Ed448Prefix, 0x00, Ed448Prefix.Length, Ed448Prefix, 0x00);

            byte[] nonce, challenge, sBytes;
            byte[] ctxLength = StringHelper.EncodeLength(ctx.Length);
            shake.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            shake.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            // The nonce hash takes the second half of the expanded key, bytes 57..113.
            shake.TransformBlock(expanded, 57, 57, expanded, 57);
            shake.TransformFinalBlock(message, offset, length);

            nonce = CryptoUtilities.GetHashValue(shake);
            nonceScalar = new uint[0x0E];
            // The 114-byte nonce digest is reduced into a 14-word scalar.
            CurveMath.ReduceScalar448(ref nonceScalar, nonce, nonce.Length);
            CurveMath.ScalarMultiplyBaseExtended(point, nonceScalar);
            // R is written into bytes 0..56 of the signature, which the challenge hash below reads
            // back.
            CurveMath.EncodeExtendedPoint(signature, point);

            shake.Initialize();
            shake.SetOutputLength(912);
            shake.TransformBlock(Ed448Prefix, 0x00, Ed448Prefix.Length, Ed448Prefix, 0x00);
            shake.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            shake.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            shake.TransformBlock(signature, 0x00, 57, signature, 0x00);
            shake.TransformBlock(publicKey, 0x00, 57, publicKey, 0x00);
            shake.TransformFinalBlock(message, offset, length);

            challenge = CryptoUtilities.GetHashValue(shake);
            challengeScalar = new uint[0x0E];
            CurveMath.ReduceScalar448(ref challengeScalar, challenge, challenge.Length);
            // S is computed in nonceScalar from the challenge and secret scalars; its 56-byte
            // encoding fills bytes 57..112.
            CurveMath.MultiplyAddWords(ref nonceScalar, 0x0E, challengeScalar, 0x0E, secretScalar, 0x0E, -1);

            sBytes = new byte[0x38];
            CurveMath.EncodeScalar(ref sBytes, nonceScalar, 0x38);

            // The final byte is forced to zero; the verifiers reject any signature whose byte 113
            // is not zero.
            Array.Copy(sBytes, 0x00, signature, 57, 0x38);
            signature[113] = 0x00;
        }

        /// <summary>
        /// Ed448 prehash signing: the 64-byte message hash, either given or made with Shake256 at
        /// 512 bits of output, replaces the message in both hashes, which start with the ph prefix.
        /// Everything else follows Ed448Sign.
        /// </summary>
        private static void Ed448phSign(byte[] message, int offset, int length, bool prehashed, byte[] ctx, byte[] publicKey, byte[] secretKey, byte[] signature) {
            if (secretKey.Length != 57 || publicKey.Length != 57) {
                throw new CryptoException2(BadKeyLength);
            }
            if (ctx.Length > 255) {
                throw new CryptoException2(BadContextLength);
            }
            if (signature.Length != Ed448SignatureLength) {
                throw new CryptoException2(BadSignatureLength);
            }
            uint[] secretScalar, challengeScalar, nonceScalar;
            Ed448Field point = new Ed448Field();
            byte[] expanded, nonce, challenge, sBytes, ctxLength, messageHash;
            Shake256Hasher shake = new Shake256Hasher();

            // With prehashed input, exactly 64 bytes must be supplied; this matches the 512-bit
            // output used when hashing here.
            if (prehashed) {
                if (length != Length64) {
                    throw new CryptoException2(BadHashLength);
                }
                messageHash = new byte[length];
                Array.Copy(message, offset, messageHash, 0x00, length);
            }
            else {
                shake.SetOutputLength(512);

                messageHash = shake.ComputeHash(message, offset, length);
            }
            // The Shake instance is reset and set back to a 912-bit output before key expansion,
            // whichever branch ran.
            shake.Initialize();
            shake.SetOutputLength(912);
            expanded = shake.ComputeHash(secretKey, 0x00, 57);

            expanded[0] = (byte)(expanded[0] & 0xFC);
            expanded[55] = (byte)(expanded[55] | 0x80);

            secretScalar = new uint[0x0E];
            CurveMath.DecodeScalar(ref secretScalar, expanded);

            shake.Initialize();
            shake.SetOutputLength(912);
            shake.TransformBlock(Ed448PhPrefix, 0x00, Ed448PhPrefix.Length, Ed448PhPrefix, 0x00);

            ctxLength = StringHelper.EncodeLength(ctx.Length);
            shake.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            shake.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            shake.TransformBlock(expanded, 57, 57, expanded, 57);
            shake.TransformFinalBlock(messageHash, 0x00, messageHash.Length);

            nonce = CryptoUtilities.GetHashValue(shake);
            nonceScalar = new uint[0x0E];
            CurveMath.ReduceScalar448(ref nonceScalar, nonce, nonce.Length);
            CurveMath.ScalarMultiplyBaseExtended(point, nonceScalar);
            CurveMath.EncodeExtendedPoint(signature, point);

            shake.Initialize();
            shake.SetOutputLength(912);
            shake.TransformBlock(Ed448PhPrefix, 0x00, Ed448PhPrefix.Length, Ed448PhPrefix, 0x00);

            shake.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            shake.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            shake.TransformBlock(signature, 0x00, 57, signature, 0x00);
            shake.TransformBlock(publicKey, 0x00, 57, publicKey, 0x00);
            shake.TransformFinalBlock(messageHash, 0x00, messageHash.Length);

            challenge = CryptoUtilities.GetHashValue(shake);
            challengeScalar = new uint[0x0E];
            CurveMath.ReduceScalar448(ref challengeScalar, challenge, challenge.Length);
            CurveMath.MultiplyAddWords(ref nonceScalar, 0x0E, challengeScalar, 0x0E, secretScalar, 0x0E, -1);

            sBytes = new byte[0x38];
            CurveMath.EncodeScalar(ref sBytes, nonceScalar, 0x38);

            Array.Copy(sBytes, 0x00, signature, 57, 0x38);
            signature[113] = 0x00;
        }

        /// <summary>
        /// Ed448 verification. Reject a nonzero last byte or undecodable A or R, decode S (a zero
        /// result from DecodeScalar rejects it), compute the challenge over R || A || M, form S·B
        /// and k·A + R, double both and compare them with HaveSameSignProjective.
        /// </summary>
        private static bool Ed448Verify(byte[] message, int offset, int length, byte[] ctx, byte[] publicKey, byte[] signature) {
            if (publicKey.Length != 57) {
                throw new CryptoException2(BadPublicKeyLength);
            }
            if (signature.Length != Ed448SignatureLength) {
                throw new CryptoException2(BadSignatureLength);
            }
            if (ctx.Length > 255) {
                throw new CryptoException2(BadContextLength);
            }
            Ed448Point result = new Ed448Point();
            Ed448Point rPoint = new Ed448Point();
            Ed448Point sPoint = new Ed448Point();
            Ed448Scalar buffered = new Ed448Scalar();
            Ed448Field decodedPublic = new Ed448Field();
            Ed448Field decodedR = new Ed448Field();

            // The public key and R must both decode as points; R is read from the start of the
            // signature.
            if (signature[113] != 0x00 || !CurveMath.TryDecodePoint(ref decodedPublic, publicKey) ||
                !CurveMath.TryDecodePoint(ref decodedR, signature)) {
                return false;
            }
            uint[] rScalar, challengeScalar, sScalar;
            byte[] sBytes = new byte[57];

            sScalar = new uint[0x0E];
            Array.Copy(signature, 57, sBytes, 0x00, 57);
            // A zero result from DecodeScalar rejects the signature before any hashing.
            if (CurveMath.DecodeScalar(ref sScalar, sBytes) == 0x00) {
                return false;
            }
            Shake256Hasher shake = new Shake256Hasher();

            shake.SetOutputLength(912);
            // The challenge hash uses the same prefix, length encoding and context as Ed448Sign.
            shake.TransformBlock(Ed448Prefix, 0x00, Ed448Prefix.Length, Ed448Prefix, 0x00);
            byte[] challenge;
            byte[] ctxLength = StringHelper.EncodeLength(ctx.Length);
            shake.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            shake.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            shake.TransformBlock(signature, 0x00, 57, signature, 0x00);
            shake.TransformBlock(publicKey, 0x00, 57, publicKey, 0x00);
            shake.TransformFinalBlock(message, offset, length);

            challenge = CryptoUtilities.GetHashValue(shake);
            challengeScalar = new uint[0x0E];
            CurveMath.ReduceScalar448(ref challengeScalar, challenge, challenge.Length);

            rScalar = new uint[0x0E];
            CurveMath.DecodeScalar(ref rScalar, signature);

            // The left side is S times the base point, computed over 448 bits.
            CurveMath.MultiplyBasePoint(ref sPoint, sScalar, 448);
            CurveMath.ComputeProjectiveFromExtended(ref result, decodedPublic);
            CurveMath.ScalarMultiplyProjective(ref result, challengeScalar);

            CurveMath.ComputeProjectiveFromExtended(ref rPoint, decodedR);
            CurveMath.PrepareBufferedFromProjective(ref buffered, rPoint);
            CurveMath.AddBufferedPointA(ref result, buffered);

            // Both sides are doubled before the comparison.
            CurveMath.DoubleProjectivePoint(sPoint);
            CurveMath.DoubleProjectivePoint(result);

            // The result of HaveSameSignProjective on the two doubled points is the verification
            // result.
            return CurveMath.HaveSameSignProjective(result, sPoint);
        }

        /// <summary>
        /// Prehash form of Ed448Verify: the 64-byte message hash, given or made with Shake256 at
        /// 512 bits of output, replaces the message in the challenge, which starts with the ph
        /// prefix.
        /// </summary>
        private static bool Ed448phVerify(byte[] message, int offset, int length, bool prehashed, byte[] ctx, byte[] publicKey, byte[] signature) {
            if (publicKey.Length != 57) {
                throw new CryptoException2(BadPublicKeyLength);
            }
            if (signature.Length != Ed448SignatureLength) {
                throw new CryptoException2(BadSignatureLength);
            }
            if (ctx.Length > 255) {
                throw new CryptoException2(BadContextLength);
            }
            Ed448Point result = new Ed448Point();
            Ed448Point rPoint = new Ed448Point();
            Ed448Point sPoint = new Ed448Point();
            Ed448Scalar buffered = new Ed448Scalar();
            Ed448Field decodedPublic = new Ed448Field();
            Ed448Field decodedR = new Ed448Field();

            if (signature[113] != 0x00 || !CurveMath.TryDecodePoint(ref decodedPublic, publicKey) ||
                !CurveMath.TryDecodePoint(ref decodedR, signature)) {
                return false;
            }
            uint[] rScalar, challengeScalar, sScalar;
            byte[] sBytes = new byte[57];

            sScalar = new uint[0x0E];
            Array.Copy(signature, 57, sBytes, 0x00, 57);
            if (CurveMath.DecodeScalar(ref sScalar, sBytes) == 0x00) {
                return false;
            }
            byte[] challenge, ctxLength, messageHash;
            Shake256Hasher shake = new Shake256Hasher();

            if (prehashed) {
                if (length != Length64) {
                    throw new CryptoException2(BadHashLength);
                }
                messageHash = new byte[length];
                Array.Copy(message, offset, messageHash, 0x00, length);
            }
            else {
                shake.SetOutputLength(512);

                messageHash = shake.ComputeHash(message, offset, length);
            }

            shake.Initialize();
            shake.SetOutputLength(912);
            shake.TransformBlock(Ed448PhPrefix, 0x00, Ed448PhPrefix.Length, Ed448PhPrefix, 0x00);
            ctxLength = StringHelper.EncodeLength(ctx.Length);
            shake.TransformBlock(ctxLength, 0x00, ctxLength.Length, ctxLength, 0x00);
            shake.TransformBlock(ctx, 0x00, ctx.Length, ctx, 0x00);

            shake.TransformBlock(signature, 0x00, 57, signature, 0x00);
            shake.TransformBlock(publicKey, 0x00, 57, publicKey, 0x00);
            shake.TransformFinalBlock(messageHash, 0x00, messageHash.Length);

            challenge = CryptoUtilities.GetHashValue(shake);

            challengeScalar = new uint[0x0E];
            rScalar = new uint[0x0E];
            CurveMath.ReduceScalar448(ref challengeScalar, challenge, challenge.Length);
            CurveMath.DecodeScalar(ref rScalar, signature);

            CurveMath.MultiplyBasePoint(ref sPoint, sScalar, 448);
            CurveMath.ComputeProjectiveFromExtended(ref result, decodedPublic);
            CurveMath.ScalarMultiplyProjective(ref result, challengeScalar);

            CurveMath.ComputeProjectiveFromExtended(ref rPoint, decodedR);
            CurveMath.PrepareBufferedFromProjective(ref buffered, rPoint);
            CurveMath.AddBufferedPointA(ref result, buffered);

            CurveMath.DoubleProjectivePoint(sPoint);
            CurveMath.DoubleProjectivePoint(result);

            return CurveMath.HaveSameSignProjective(result, sPoint);
        }

        /// <summary>
        /// Builds a 144-byte expanded key from a 32-byte seed: the scalar from SHA-512(label ||
        /// seed) reduced, encoded into bytes 0..55; the encoded public element scalar·B into bytes
        /// 56..111; and the seed itself into bytes 112..143.
        /// </summary>
        private static void DeriveExpandedKey(byte[] seed, byte[] secretKey) {
            if (seed.Length != 32 || secretKey.Length != ExpandedKeyLength) {
                throw new CryptoException2(BadKeyLength);
            }
            byte[] digest;
            Ed448Point point = new Ed448Point();
            EdFieldVector element = new EdFieldVector();

            // The seed is stored at SeedOffset so SchnorrSign can read it back for its nonce.
            Array.Copy(seed, 0x00, secretKey, SeedOffset, 32);

            HashAlgorithm sha512 = CryptoUtilities.CreateHashAlgorithm("SHA512");

            sha512.TransformBlock(DerivePkLabel, 0x00, DerivePkLabel.Length, DerivePkLabel, 0x00);
            sha512.TransformFinalBlock(seed, 0x00, seed.Length);

            digest = CryptoUtilities.GetHashValue(sha512);

            uint[] scalar = new uint[0x0E];
            CurveMath.ReduceScalar448(ref scalar, digest, digest.Length);

            // EncodeScalar writes the 56-byte scalar at the front of the expanded key.
            CurveMath.EncodeScalar(ref secretKey, scalar, 56);

            CurveMath.MultiplyBasePoint(ref point, scalar, 448);
            CurveMath.ComputeProjectiveRatio(ref element, point);

            byte[] encoded = new byte[56];
            CurveMath.EncodeElement(encoded, element);

            // The public element fills bytes 56..111, which ExtractPublicKey and SchnorrSign read.
            Array.Copy(encoded, 0x00, secretKey, 56, 56);
        }

        /// <summary>
        /// Copies bytes 56..111 of a 144-byte expanded key into a 56-byte public key.
        /// </summary>
        private static void ExtractPublicKey(byte[] secretKey, byte[] publicKey) {
            if (secretKey.Length != ExpandedKeyLength) {
                throw new CryptoException2(BadSecretKeyLength);
            }
            if (publicKey.Length != 0x38) {
                throw new CryptoException2(BadPublicKeyLength);
            }
            Array.Copy(secretKey, 56, publicKey, 0x00, 56);
        }

        /// <summary>
        /// Schnorr signing over an expanded key. The nonce comes from SHA-512(label || seed ||
        /// message || seed), R is the encoded doubled nonce·B, and the challenge is SHA-512(public
        /// || R || message). R goes into bytes 0..55 and S into bytes 56..111.
        /// </summary>
        private static void SchnorrSign(byte[] message, int offset, int length, byte[] secretKey, byte[] signature) {
            if (secretKey.Length != ExpandedKeyLength) {
                throw new CryptoException2(BadSecretKeyLength);
            }
            // The signature needs room for two 56-byte parts, so at least SeedOffset (112) bytes.
            if (signature.Length < SeedOffset) {
                throw new CryptoException2(BadSignatureLength);
            }
            byte[] digest;
            Ed448Point point = new Ed448Point();
            EdFieldVector element = new EdFieldVector();

            HashAlgorithm sha512 = CryptoUtilities.CreateHashAlgorithm("SHA512");

            uint carry;
            uint[] secretScalar = new uint[0x0E], nonceScalar = new uint[0x0E], challengeScalar = new uint[0x0E];
            // DecodeScalar reading the first 56 bytes of the key must succeed; a zero result
            // throws.
            if (CurveMath.DecodeScalar(ref secretScalar, secretKey) == 0x00) {
                throw new CryptoException2("Invalid secret key");
            }

            // The seed is hashed both before and after the message.
            sha512.TransformBlock(SignNonceLabel, 0x00, SignNonceLabel.Length, SignNonceLabel, 0x00);
            sha512.TransformBlock(secretKey, SeedOffset, 32, secretKey, SeedOffset);
            sha512.TransformBlock(message, offset, length, message, offset);
            sha512.TransformFinalBlock(secretKey, SeedOffset, 32);

            digest = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar448(ref nonceScalar, digest, digest.Length);

            // The nonce point is doubled before encoding, and the verifier checks R against a
            // point formed the same way.
            CurveMath.MultiplyBasePoint(ref point, nonceScalar, 448);
            CurveMath.DoubleProjectivePoint(point);
            CurveMath.ComputeProjectiveRatio(ref element, point);

            byte[] encoded = new byte[56];
            CurveMath.EncodeElement(encoded, element);

            // The challenge hash covers the stored public element (bytes 56..111), the encoded R
            // and the message, in the order SchnorrVerify uses.
            sha512.Initialize();
            sha512.TransformBlock(secretKey, 56, 56, secretKey, 56);
            sha512.TransformBlock(encoded, 0x00, encoded.Length, encoded, 0x00);
            sha512.TransformFinalBlock(message, offset, length);

            digest = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar448(ref challengeScalar, digest, digest.Length);

            CurveMath.ReduceWords(ref challengeScalar, 0x0E);
            // S is formed in nonceScalar from the reduced challenge and the secret scalar; the
            // carry from SubtractWords then drives AddOrderConditional.
            CurveMath.MultiplyAddWords(ref nonceScalar, 0x0E, challengeScalar, 0x0E, secretScalar, 0x0E, -1);

            carry = (uint)CurveMath.SubtractWords(ref nonceScalar, nonceScalar, 0x0E, nonceScalar, 0x00, 0x0E, -1);
            CurveMath.AddOrderConditional(ref nonceScalar, 0x0E, carry);
            // R is copied out before the encoded buffer is reused for S.
            Array.Copy(encoded, 0x00, signature, 0x00, 56);

            CurveMath.EncodeScalar(ref encoded, nonceScalar, 56);
            Array.Copy(encoded, 0x00, signature, 56, 56);
        }

        /// <summary>
        /// Schnorr verification. Decode the 56-byte public element and the S half, hash public || R
        /// || message into the challenge, decode R, run the double scalar multiplication with
        /// challenge and S, and compare the result's encoding ratio with R.
        /// </summary>
        private static bool SchnorrVerify(byte[] message, int offset, int length, byte[] publicKey, byte[] signature) {
            if (publicKey.Length != 56) {
                throw new CryptoException2(BadPublicKeyLength);
            }
            if (signature.Length < SeedOffset) {
                throw new CryptoException2(BadSignatureLength);
            }
            EdFieldVector publicElement = new EdFieldVector();
            EdFieldVector rElement = new EdFieldVector();

            byte[] digest;
            Ed448Point point = new Ed448Point();
            HashAlgorithm sha512 = CryptoUtilities.CreateHashAlgorithm("SHA512");

            // An undecodable public key or S returns false before any hashing.
            if (!CurveMath.TryDecodeElement(ref publicElement, publicKey)) {
                return false;
            }

            uint[] sScalar = new uint[0x0E];
            uint[] challengeScalar = new uint[0x0E];
            byte[] sBytes = new byte[56];
            Array.Copy(signature, 56, sBytes, 0x00, 56);

            if (CurveMath.DecodeScalar(ref sScalar, sBytes) == 0x00) {
                return false;
            }

            // The hash input order is public || R || message, the same order SchnorrSign uses.
            sha512.TransformBlock(publicKey, 0x00, publicKey.Length, publicKey, 0x00);
            sha512.TransformBlock(signature, 0x00, 56, signature, 0x00);
            sha512.TransformFinalBlock(message, offset, length);

            digest = CryptoUtilities.GetHashValue(sha512);
            CurveMath.ReduceScalar448(ref challengeScalar, digest, digest.Length);

            if (!CurveMath.TryDecodeElement(ref rElement, signature)) {
                return false;
            }

            // PowBaseProjective returning zero rejects the public element.
            if (CurveMath.PowBaseProjective(ref point, publicElement) == 0) {
                return false;
            }

            // Both scalars are processed over 446 bits.
            CurveMath.DoubleScalarMultiply(point, challengeScalar, 446, sScalar, 446);
            CurveMath.ComputeProjectiveRatio(ref publicElement, point);

            // The signature is valid only when the computed element equals the R element decoded
            // from the signature.
            return CurveMath.ElementsEqual(rElement, publicElement) != 0;
        }
    }
}
