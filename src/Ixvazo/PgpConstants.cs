/*
 * Groups the numeric codes shared across the library: PgpException error codes, packet tags,
 * signature, key, validity and trust codes, default algorithm preference lists, curve identifier
 * bytes and buffer sizes. The int, byte and string members are compile-time constants. The arrays
 * are public static fields whose elements any caller can change, so an edit reaches every user of
 * those defaults.
 */
namespace Ixvazo
{
internal sealed class PgpConstants {
/// <summary>
/// Error codes passed to PgpException. In this code, 105 and 106 come from a stream with no packet
/// and 119 from failed signature checks. 131 comes from an empty compressed body, and 132 and 133
/// from decompression and compression failures.
/// </summary>
public const int ErrorInvalidArgument = 100;

public const int ErrorNotInitialized = 101;

public const int ErrorInvalidState = 102;

public const int ErrorEndOfData = 103;

public const int ErrorBufferTooSmall = 104;

public const int ErrorReaderNotSet = 105;

public const int ErrorWriterNotSet = 106;

public const int ErrorInvalidKey = 107;

public const int ErrorInvalidPacket = 108;

public const int ErrorUnsupportedVersion = 109;

public const int ErrorUnsupportedAlgorithm = 110;

public const int ErrorDecryptFailed = 111;

public const int ErrorKeyNotFound = 112;

public const int ErrorPassphraseRequired = 113;

public const int ErrorSignatureCreateFailed = 114;

public const int ErrorIntegrityFailed = 115;

public const int ErrorInvalidFormat = 116;

public const int ErrorDuplicateUserId = 117;

public const int ErrorRevokedKey = 118;

public const int ErrorSignatureInvalid = 119;

public const int ErrorKeyExpired = 120;

public const int ErrorSubkeyMissing = 121;

public const int ErrorUserIdMissing = 122;

public const int ErrorTrustNotSet = 123;

public const int ErrorNoSecretKey = 124;

public const int ErrorIoFailed = 125;

public const int ErrorEncodingFailed = 126;

public const int ErrorSessionKeyInvalid = 127;

public const int ErrorArmorInvalid = 128;

public const int ErrorChecksumInvalid = 129;

public const int ErrorPacketLengthInvalid = 130;

public const int ErrorDataMissing = 131;

public const int ErrorDecompressFailed = 132;

public const int ErrorCompressFailed = 133;

public const int ErrorCipherNotSupported = 134;

public const int ErrorHashNotSupported = 135;

public const int ErrorKeySizeInvalid = 136;

public const int ErrorIvInvalid = 137;

public const int ErrorPacketTruncated = 138;

public const int ErrorPacketTagInvalid = 139;

public const int ErrorUnknownPacket = 140;

public const int ErrorOutputFailed = 141;

public const int ErrorInputFailed = 142;

public const int ErrorCertificateInvalid = 143;

public const int ErrorPassphraseWrong = 144;

public const int ErrorKeyringCorrupt = 145;

public const int ErrorFileNotFound = 146;

public const string LibraryVersionString = "IPWorks OpenPGP 2020";

public const int Unspecified = 0;

/// <summary>
/// .NET date and time pattern: two-digit day, abbreviated month name, four-digit year, and 24-hour
/// time with seconds.
/// </summary>
public const string DateTimeFormat = "dd-MMM-yyyy HH:mm:ss";

public const string WildcardPattern = "*";

/// <summary>
/// Default file names for the public and secret keyrings.
/// </summary>
public const string PublicKeyringFileName = "pubring.gpg";

public const string SecretKeyringFileName = "secring.gpg";

/// <summary>
/// Packet tag numbers. CompressedDataPacket sets the value of TagCompressed, and PgpSubkey checks
/// the value 7 of TagSecretSubkey as a literal to keep secret subkey packets.
/// </summary>
public const int TagReserved = 0;

public const int TagPublicKeyEncrypted = 1;

public const int TagSignature = 2;

public const int TagSymmetricKey = 3;

public const int TagOnePassSignature = 4;

public const int TagSecretKey = 5;

public const int TagPublicKey = 6;

public const int TagSecretSubkey = 7;

public const int TagCompressed = 8;

public const int TagSymmetricEncrypted = 9;

public const int TagMarker = 10;

public const int TagLiteral = 11;

public const int TagTrust = 12;

public const int TagUserId = 13;

public const int TagPublicSubkey = 14;

public const int TagUserAttribute = 17;

public const int TagSymmetricEncryptedMdc = 18;

public const int TagModificationDetection = 19;

public const int TagPadding = 20;

/// <summary>
/// Signature type codes numbered from 0, with no members for 1 or 8.
/// </summary>
public const int SigBinaryDocument = 0;

public const int SigCertGeneric = 2;

public const int SigCertPersona = 3;

public const int SigCertCasual = 4;

public const int SigCertPositive = 5;

public const int SigSubkeyBinding = 6;

public const int SigSubkeyRevocation = 7;

public const int SigKeyRevocation = 9;

public const int SigDirectKey = 10;

public const int SigCertRevocation = 11;

public const int SigTimestamp = 12;

public const int KeyFlagCertify = 16;

public const int KeyFlagSign = 20;

public const int KeyFlagEncryptComms = 21;

public const int KeyFlagEncryptStorage = 22;

public const int KeyFlagSplit = 23;

public const int KeyFlagAuthenticate = 24;

public const int KeyFlagGroup = 25;

public const int KeyFlagReserved26 = 26;

public const int KeyFlagReserved27 = 27;

public const int KeyFlagReserved28 = 28;

public const int KeyFlagReserved29 = 29;

public const int KeyFlagReserved30 = 30;

public const int KeyFlagReserved31 = 31;

public const int KeyFlagReserved32 = 32;

public const int KeyFlagReserved33 = 33;

public const int ValidityUnknown = 0;

public const int ValidityValid = 1;

public const int ValidityRevoked = 2;

public const int ExpiryNone = 16;

public const int ExpiryHalfYear = 17;

public const int ExpiryOneYear = 18;

public const int ExpiryTwoYears = 19;

public const int ExpiryFiveYears = 24;

public const int ExpiryTenYears = 25;

public const int PreferenceFirst = 31;

public const int PreferenceLast = 32;

public const int MaxSubpacketLength40 = 40;

public const int MaxSubpacketLength48 = 48;

public const int MaxSubpacketLength64 = 64;

public const int MaxSubpacketLength80 = 80;

public const byte FlagOne = 1;

public const byte FlagTwo = 2;

public const byte FlagThree = 3;

public const byte FlagEight = 8;

public const byte FlagNine = 9;

public const byte FlagTen = 10;

public const byte FlagEleven = 11;

 /// <summary>
 /// Default hash preference order. PgpKey writes exactly 7 entries when a key has no self-signature
 /// and takes entry 0 as the hash for a new self-signature, so both the length and the first
 /// element matter.
 /// </summary>
 public static byte[] PreferredHashAlgorithms = new byte[] {
    2, 8, 9, 10, 11, 1, 3
  };

public const int VersionSeven = 7;

public const byte AlgorithmOne = 1;

public const byte AlgorithmTwo = 2;

public const byte AlgorithmThree = 3;

public const byte AlgorithmSixteen = 16;

public const byte AlgorithmSeventeen = 17;

public const byte AlgorithmEighteen = 18;

public const byte AlgorithmNineteen = 19;

public const byte AlgorithmTwentyTwo = 22;

public const byte AlgorithmNone255 = 255;

 public static byte[] PublicKeyAlgorithms = new byte[] {
    1, 16, 17, 19, 22
  };

public const int SymmetricKeyFive = 5;

public const byte CipherPlaintext = 0;

public const byte CipherIdea = 1;

public const byte CipherTripleDes = 2;

public const byte CipherCast5 = 3;

public const byte CipherBlowfish = 4;

public const byte CipherAes128 = 7;

public const byte CipherAes192 = 8;

public const byte CipherAes256 = 9;

public const byte CipherTwofish = 10;

 /// <summary>
 /// Default cipher preference order. PgpKey appends exactly 8 entries from it, so that literal
 /// count must track this array's length.
 /// </summary>
 public static byte[] PreferredSymmetricCiphers = new byte[] {
    3, 2, 9, 8, 7, 4, 10, 1
  };

public const int BlockSizeEight = 8;

public const byte HashMd5 = 0;

public const byte HashSha1 = 1;

public const byte HashRipemd160 = 2;

public const byte HashSha256Code = 3;

 /// <summary>
 /// Default compression preference order, appended 4 entries at a time by PgpKey; its codes 1, 2, 3
 /// and 0 are the ones CompressedDataPacket accepts when streaming.
 /// </summary>
 public static byte[] PreferredCompressionAlgorithms = new byte[] {
    1, 2, 3, 0
  };

public const int DigestLengthFour = 4;

public const int DigestLengthEight = 8;

/// <summary>
/// Three names with the same value 5; changing one leaves the others as they are.
/// </summary>
public const int IterationBaseFive = 5;

public const int IterationBaseFiveAlt = 5;

public const int IterationBaseFiveSecond = 5;

public const int SaltLengthNine = 9;

public const int SaltLengthTen = 10;

/// <summary>
/// Dotted identifier strings for the two legacy curves in the names.
/// </summary>
public const string EdDsaLegacyOid = "1.3.6.1.4.1.11591.15.1";

public const string Curve25519LegacyOid = "1.3.6.1.4.1.3029.1.5.1";

 /// <summary>
 /// Raw identifier bytes for the curves in the names, held as mutable static arrays.
 /// </summary>
 public static byte[] P256CurveOid = new byte[] {
    42, 134, 72, 206, 61, 3, 1, 7
  };

 public static byte[] P384CurveOid = new byte[] {
    43, 129, 4, 0, 34
  };

 public static byte[] P521CurveOid = new byte[] {
    43, 129, 4, 0, 35
  };

 public static byte[] Secp256k1CurveOid = new byte[] {
    43, 129, 4, 0, 10
  };

 public static byte[] Ed25519CurveOid = new byte[] {
    43, 6, 1, 4, 1, 218, 71, 15, 1
  };

 public static byte[] Curve25519CurveOid = new byte[] {
    43, 6, 1, 4, 1, 151, 85, 1, 5, 1
  };

public const int KeyAccessOne = 1;

public const int KeyAccessTwo = 2;

public const int KeyAccessFour = 4;

public const int KeyAccessEight = 8;

public const int KeyAccessTwelve = 12;

public const int KeyAccessSixteen = 16;

public const int KeyAccessThirtyTwo = 32;

public const int KeyAccessOneTwentyEight = 128;

/// <summary>
/// Each value is the ASCII code of the lowercase letter at the end of its name: 98 is 'b', 116 't',
/// 117 'u' and 108 'l'.
/// </summary>
public const int PacketLengthB = 98;

public const int PacketLengthT = 116;

public const int PacketLengthU = 117;

public const int PacketLengthL = 108;

public const int BufferFour = 4;

public const int BufferEight = 8;

public const int BufferTwenty = 20;

/// <summary>
/// Same size as the 131072-byte buffers and read size in CompressedPayloadReader,
/// CompressedPayloadWriter and CompressedDataPacket.FillBuffer, which use the literal rather than
/// this constant.
/// </summary>
public const int BufferSize131072 = 131072;

/// <summary>
/// Twelve times the 131072-byte chunk size.
/// </summary>
public const int MaxBufferSize = 1572864;

public const int ChunkSeventeen = 17;

public const int ChunkSize131072 = 131072;

public const int ModeZero = 0;

public const int ModeOne = 1;

public const int ModeTwo = 2;

public const int ModeThree = 3;

public const int ModeFour = 4;

public const int MagicNumber = 11994318;

public const int StateZero = 0;

public const int StateOne = 1;

public const int FormatZero = 0;

public const int FormatOne = 1;

public const int FormatTwo = 2;

public const int FormatThree = 3;

public const int LevelZero = 0;

public const int LevelOne = 1;

public const int LevelTwo = 2;

public const int LevelThree = 3;

public const int LevelThirtyTwo = 32;

/// <summary>
/// Trust codes ordered from 0 for unknown to 3 for full.
/// </summary>
public const int TrustUnknown = 0;

public const int TrustNever = 1;

public const int TrustMarginal = 2;

public const int TrustFull = 3;

public const int UsageNone = 0;

public const int UsageSign = 1;

public const int UsageCertify = 2;

public const int RoleNone = 0;

public const int RoleAdmin = 1;

public const int RoleUser = 2;

public const int DefaultLimit99 = 99;
public PgpConstants() {
}
}
}
