/*
 * Defines numeric and byte-string constants shared by the TLS code, plus static helpers for byte
 * concatenation, alert and signature-scheme naming, named-group lookup and certificate host
 * matching. The scheme and group lookups come in pairs: an Id method turns a case-insensitive name
 * into a code and throws on anything else, and the matching Name method turns a code back into
 * text, falling back to a plain string when the code is unknown. Host matching splits a subject or
 * alternative-name string with ParseParameters, lowercases each entry and passes the part after
 * its prefix to WildcardMatcher. No state is kept beyond the static arrays, which every caller
 * shares.
 */
using System;
namespace Ixvazo
{
	//
	// Constants and helpers for TLS.
	//
	internal sealed class TlsUtilities
	{
		/// <summary>
		/// Byte lengths: 12 for Finished verify data and 48 for the master secret.
		/// </summary>
		public const int VerifyDataLength = 12;
		public const int MasterSecretLength = 48;
		public const int CertificateListLimit = 192;
		public const int Ssl30Version = 768;
		public const int Limit3072 = 3072;
		public const int Limit12288 = 12288;
		public const string InternalLabel = "Internal";
		public const string InternalInstanceLabel = "InternalThisInstance";
		/// <summary>
		/// Alert levels, 0 for a warning and 1 for a fatal alert.
		/// </summary>
		public const int AlertLevelWarning = 0;
		public const int AlertLevelFatal = 1;
		public const int HandshakeTypeClientHello = 2;
		public const int HandshakeTypeServerHello = 3;
		public const int HandshakeTypeCertificate = 4;
		public const int HandshakeTypeFinished = 5;
		/// <summary>
		/// Protocol version codes as compared in TlsSession: 768 is SSL 3.0, and each later TLS
		/// version adds one, up to 772. Ssl30Version above holds the same 768.
		/// </summary>
		public const int Ssl3ProtocolVersion = 768;
		public const int Tls10Version = 769;
		public const int Tls11Version = 770;
		public const int Tls12Version = 771;
		public const int Tls13Version = 772;
		public const int Tls10Minimum = 769;
		public const int CompressionNull = 0;
		public const int CompressionDeflate = 1;
		public const int CompressionReserved = 2;
		public const int RecordSizeLimit = 48;
		public const int ExtensionClientCertType = 5;
		public const int ExtensionHeartbeat = 4;
		public const int ExtensionStatusRequest = 32;
		public const int ExtensionSignatureAlgorithms = 48;
		public const int ExtensionSessionTicketMax = 512;
		public const int ExtensionServerName = 0;
		public const int ExtensionServerNameList = 0;
		public const int ExtensionServerNameHost = 1;
		public const int ExtensionServerNameUnused = 2;
		/// <summary>
		/// Record content types; IsRecordContentType accepts exactly this range, 20 to 23.
		/// </summary>
		public const byte ContentChangeCipherSpec = 20;
		public const byte ContentAlert = 21;
		public const byte ContentHandshake = 22;
		public const byte ContentApplicationData = 23;
		public const byte HandshakeHelloRequest = 0;
		public const byte HandshakeClientHelloType = 1;
		public const byte HandshakeServerHelloType = 2;
		public const byte HandshakeCertificateType = 3;
		public const byte HandshakeServerKeyExchangeType = 4;
		public const byte HandshakeCertificateRequestType = 5;
		public const byte HandshakeServerHelloDoneType = 6;
		public const byte HandshakeFinishedType = 8;
		public const byte HandshakeKeyUpdateType = 24;
		public const int CipherSuiteEmptyRenegotiation = 254;
		public const int CipherSuiteRsaNull = 1;
		public const int CipherSuiteRsaRc4 = 2;
		public const int CipherSuiteRsa3Des = 3;
		public const int CipherSuiteRsaAes128 = 4;
		public const int CipherSuiteRsaAes256 = 5;
		public const int CipherSuiteDhe3Des = 6;
		public const int CipherSuiteDheAes128 = 7;
		public const int CipherSuiteDheAes256 = 8;
		public const int CipherSuiteEcdheRsaAes128 = 9;
		public const int CipherSuiteEcdheRsaAes256 = 10;
		public const int CipherSuiteEcdheEcdsaAes128 = 11;
		public const int CipherSuiteEcdheEcdsaAes256 = 12;
		public const int CipherSuiteEcdheRsa3Des = 13;
		public const int CipherSuiteEcdheRc4 = 14;
		public const int CipherSuiteAesGcm128 = 15;
		public const int CipherSuiteAesGcm256 = 16;
		public const int CipherSuiteAesCcm = 17;
		public const int CipherSuiteChaCha20 = 18;
		public const int CipherSuiteSha256Suite = 19;
		public const int CipherSuiteSha384Suite = 20;
		public const int CipherSuiteSha512Suite = 21;
		public const int CipherSuiteRsaPsk = 22;
		public const int CipherSuiteDhePsk = 23;
		public const int CipherSuiteEcdhePsk = 24;
		public const int CipherSuiteSrpSha = 25;
		public const int CipherSuiteEccGroup29 = 29;
		public const int CipherSuiteEccGroup30 = 30;
		public const int CipherSuiteEmptyScsv = 65281;
		public const int CipherSuiteFallbackScsv = 65282;
		public const byte ExtensionTypeEcPointFormats = 11;
		public const byte ExtensionTypeSupportedGroups = 12;
		public const byte ExtensionTypeSessionTicket = 13;
		public const byte ExtensionTypeAlpn = 14;
		public const byte ExtensionTypeStatusRequestV2 = 15;
		public const byte ExtensionTypeSignatureAlgorithmsCert = 16;
		public const byte ExtensionTypeSupportedVersions = 20;
		public const int CertificateTypeRsa = 1;
		public const int CertificateTypeDss = 2;
		public const int ChangeCipherSpecValue = 0;
		/// <summary>
		/// Alert description codes; AlertName gives each of them a text.
		/// </summary>
		public const int AlertCloseNotifyCode = 0;
		public const int AlertUnexpectedMessageCode = 10;
		public const int AlertBadRecordMacCode = 20;
		public const int AlertDecryptionFailedCode = 21;
		public const int AlertRecordOverflowCode = 22;
		public const int AlertDecompressionFailureCode = 30;
		public const int AlertHandshakeFailureCode = 40;
		public const int AlertNoCertificateCode = 41;
		public const int AlertBadCertificateCode = 42;
		public const int AlertUnsupportedCertificateCode = 43;
		public const int AlertCertificateRevokedCode = 44;
		public const int AlertCertificateExpiredCode = 45;
		public const int AlertCertificateUnknownCode = 46;
		public const int AlertIllegalParameterCode = 47;
		public const int AlertUnknownCaCode = 48;
		public const int AlertAccessDeniedCode = 49;
		public const int AlertDecodeErrorCode = 50;
		public const int AlertDecryptErrorCode = 51;
		public const int AlertExportRestrictionCode = 60;
		public const int AlertProtocolVersionCode = 70;
		public const int AlertInsufficientSecurityCode = 71;
		public const int AlertInternalErrorCode = 80;
		public const int AlertUserCanceledCode = 90;
		public const int AlertNoRenegotiationCode = 100;
		public const int AlertMissingExtensionCode = 109;
		public const int AlertUnsupportedExtensionCode = 110;
		public const int AlertCertificateUnobtainableCode = 111;
		public const int AlertUnrecognizedNameCode = 112;
		public const int AlertBadCertificateStatusCode = 113;
		public const int AlertBadCertificateHashCode = 114;
		public const int AlertUnknownPskIdentityCode = 115;
		public const int AlertCertificateRequiredCode = 116;
		public const int AlertNoApplicationProtocolCode = 120;
		public const int KeyUpdateNotRequested = 1;
		public const int KeyUpdateRequestedFirst = 1;
		public const int KeyUpdateRequestedSecond = 2;
		public const int KeyUpdateReserved = 3;
		public const int KeyUpdateSpare = 4;
		public const int KeyUpdateSpareFive = 5;
		public const int KeyUpdateSpareSix = 6;
		public const int SignatureAlgorithmsMarker = 20;
		public const int NamedGroupNone = 0;
		public const int NamedGroupFirst = 1;
		public const int NamedGroupTen = 10;
		public const int NamedGroupEleven = 11;
		public const int NamedGroupThirteen = 13;
		public const int NamedGroupFourteen = 14;
		public const int NamedGroupFifteen = 15;
		public const int NamedGroupSixteen = 16;
		public const int NamedGroupNineteen = 19;
		public const int NamedGroupTwenty = 20;
		public const int NamedGroupFortyOne = 41;
		public const int NamedGroupFortyTwo = 42;
		public const int NamedGroupFortyThree = 43;
		public const int NamedGroupFortyFour = 44;
		public const int NamedGroupFortyFive = 45;
		public const int NamedGroupFortySeven = 47;
		public const int NamedGroupFortyEight = 48;
		public const int NamedGroupFortyNine = 49;
		public const int NamedGroupFifty = 50;
		public const int NamedGroupFiftyOne = 51;
		public const int NamedGroupPrivateRange = 65281;
		public const int NamedGroupFiftySeven = 57;
		/// <summary>
		/// These are the EC codes that GroupId returns and that GroupName and GroupKeySize compare
		/// against.
		/// </summary>
		public const int NamedGroupTwentyThree = 23;
		public const int NamedGroupTwentyFour = 24;
		public const int NamedGroupTwentyFive = 25;
		public const int NamedGroupTwentyNine = 29;
		public const int NamedGroupThirty = 30;
		/// <summary>
		/// EC group names accepted by GroupId, compared case-insensitively.
		/// </summary>
		public const string GroupEcdheSecp256r1 = "ecdhe_secp256r1";
		public const string GroupEcdheSecp384r1 = "ecdhe_secp384r1";
		public const string GroupEcdheSecp521r1 = "ecdhe_secp521r1";
		public const string GroupEcdheX25519 = "ecdhe_x25519";
		public const string GroupEcdheX448 = "ecdhe_x448";
		/// <summary>
		/// Finite-field group ids 256 to 260 and their names. GroupId, GroupName and GroupKeySize
		/// all depend on these pairs staying in step.
		/// </summary>
		public const int GroupFfdhe2048Id = 256;
		public const int GroupFfdhe3072Id = 257;
		public const int GroupFfdhe4096Id = 258;
		public const int GroupFfdhe6144Id = 259;
		public const int GroupFfdhe8192Id = 260;
		public const string GroupFfdhe2048 = "ffdhe_2048";
		public const string GroupFfdhe3072 = "ffdhe_3072";
		public const string GroupFfdhe4096 = "ffdhe_4096";
		public const string GroupFfdhe6144 = "ffdhe_6144";
		public const string GroupFfdhe8192 = "ffdhe_8192";
		public const int SignatureAnonymous = 0;
		public const int SignatureRsa = 1;
		/// <summary>
		/// Signature scheme codes and names used by SignatureSchemeId, SignatureSchemeName and
		/// SignatureHashName. Each name must equal the string those methods compare against.
		/// </summary>
		public const int SignatureRsaPkcs1Sha256 = 1025;
		public const int SignatureRsaPkcs1Sha384 = 1281;
		public const int SignatureRsaPkcs1Sha512 = 1537;
		public const string SchemeRsaPkcs1Sha256 = "rsa_pkcs1_sha256";
		public const string SchemeRsaPkcs1Sha384 = "rsa_pkcs1_sha384";
		public const string SchemeRsaPkcs1Sha512 = "rsa_pkcs1_sha512";
		public const int SignatureEcdsaSecp256r1Sha256 = 1027;
		public const int SignatureEcdsaSecp384r1Sha384 = 1283;
		public const int SignatureEcdsaSecp521r1Sha512 = 1539;
		public const string SchemeEcdsaSecp256r1Sha256 = "ecdsa_secp256r1_sha256";
		public const string SchemeEcdsaSecp384r1Sha384 = "ecdsa_secp384r1_sha384";
		public const string SchemeEcdsaSecp521r1Sha512 = "ecdsa_secp521r1_sha512";
		public const int SignatureRsaPssSha256 = 2052;
		public const int SignatureRsaPssSha384 = 2053;
		public const int SignatureRsaPssSha512 = 2054;
		/// <summary>
		/// Only SignatureHashName knows these three codes; SignatureSchemeId and
		/// SignatureSchemeName do not map them.
		/// </summary>
		public const int SignatureRsaPssRsaeSha256 = 2057;
		public const int SignatureRsaPssRsaeSha384 = 2058;
		public const int SignatureRsaPssRsaeSha512 = 2059;
		public const string SchemeRsaPssSha256 = "rsa_pss_sha256";
		public const string SchemeRsaPssSha384 = "rsa_pss_sha384";
		public const string SchemeRsaPssSha512 = "rsa_pss_sha512";
		/// <summary>
		/// Ed25519 and Ed448 have no separate hash: SignatureHashName returns an empty string for
		/// them, and TlsSession signs their content unhashed.
		/// </summary>
		public const int SignatureEd25519 = 2055;
		public const int SignatureEd448 = 2056;
		public const string SchemeEd25519 = "ed25519";
		public const string SchemeEd448 = "ed448";
		/// <summary>
		/// SHA-1 codes, accepted only by SignatureHashName, which maps both to SHA1.
		/// </summary>
		public const int SignatureSha1Rsa = 513;
		public const int SignatureSha1Ecdsa = 515;
		public const int SignatureNone = 0;
		public const int SignatureAnonymousType = 1;
		public const int SignatureNoneType = 0;

		/// <summary>
		/// Shared static arrays: every caller gets the same instance, so they must not be modified
		/// in place.
		/// </summary>
		public static byte[] WildcardLabel = StringHelper.GetBytes("*");
		public static byte[] MasterSecretLabel = StringHelper.FromHexString("master secret");
		public static byte[] ClientFinishedLabel = StringHelper.FromHexString("client finished");
		public static byte[] ServerFinishedLabel = StringHelper.FromHexString("server finished");
		public static byte[] KeyExpansionLabel = StringHelper.FromHexString("key expansion");
		public static byte[] ClientWriteKeyLabel = StringHelper.FromHexString("client write key");
		public static byte[] ServerWriteKeyLabel = StringHelper.FromHexString("server write key");
		public static byte[] IvBlockLabel = StringHelper.FromHexString("IV block");
		public static byte[] ClientSenderLabel = StringHelper.FromHexString("CLNT");
		public static byte[] ServerSenderLabel = StringHelper.FromHexString("SRVR");
		public static uint ReservedZero = 0u;
		public static uint ErrorCodeFirst = 2148204801u;
		public static uint ErrorCodeSecond = 2148204809u;
		public static byte[] ExternalPskBinderLabel = StringHelper.FromHexString("external psk binder key");
		public static byte[] ResumptionPskBinderLabel = StringHelper.FromHexString("resumption psk binder key");
		public static byte[] ClientEarlyTrafficLabel = StringHelper.FromHexString("client early traffic secret");
		public static byte[] EarlyExporterLabel = StringHelper.FromHexString("early exporter master secret");
		public static byte[] ExporterMasterLabel = StringHelper.FromHexString("exporter master secret");
		public static byte[] ResumptionMasterLabel = StringHelper.FromHexString("resumption master secret");
		public static byte[] FinishedLabel = StringHelper.FromHexString("finished");
		public static byte[] ServerCertVerifyLabel = StringHelper.FromHexString("TLS 1.3, server CertificateVerify");
		public static byte[] ClientCertVerifyLabel = StringHelper.FromHexString("TLS 1.3, client CertificateVerify");
		public static byte[] ClientHandshakeTrafficLabel = StringHelper.FromHexString("c hs traffic");
		public static byte[] ServerHandshakeTrafficLabel = StringHelper.FromHexString("s hs traffic");
		public static byte[] ClientAppTrafficLabel = StringHelper.FromHexString("c ap traffic");
		public static byte[] ServerAppTrafficLabel = StringHelper.FromHexString("s ap traffic");
		public static byte[] DerivedLabel = StringHelper.FromHexString("derived");
		public static byte[] EmptyLabel = StringHelper.FromHexString("tls13 ");
		/// <summary>
		/// Two eight-byte markers that differ only in their last byte, 1 in the first and 0 in the
		/// second.
		/// </summary>
		public static byte[] DowngradeTls13Marker = new byte[] { 68, 79, 87, 78, 71, 82, 68, 1 };
		public static byte[] DowngradeTls12Marker = new byte[] { 68, 79, 87, 78, 71, 82, 68, 0 };
		public static byte[] EmptyBytes = new byte[] { 207, 33, 173, 116, 229, 154, 97, 17, 190, 29, 140, 2, 30, 101, 184, 145, 194, 162, 17, 22, 122, 187, 140, 94, 7, 158, 9, 226, 200, 168, 51, 156 };

		/// <summary>
		/// Returns one input itself when the other is empty, so the result may alias an argument. A
		/// new array is built only when both have bytes, so 3 and 2 bytes give 5. A null argument
		/// throws.
		/// </summary>
		internal static byte[] Concat(byte[] arr1, byte[] arr2)
		{
			if (arr2.Length == 0)
			{
				return arr1;
			}
			if (arr1.Length == 0)
			{
				return arr2;
			}
			byte[] combined = new byte[arr1.Length + arr2.Length];
			SystemUtils.CopyElements(arr1, 0, combined, 0, arr1.Length);
			SystemUtils.CopyElements(arr2, 0, combined, arr1.Length, arr2.Length);
			return combined;
		}
		/// <summary>
		/// Always allocates, even when every input is empty; arr1 comes first, then arr2, then
		/// arr3.
		/// </summary>
		internal static byte[] ConcatThree(byte[] arr1, byte[] arr2, byte[] arr3)
		{
			byte[] combined = new byte[arr1.Length + arr2.Length + arr3.Length];
			SystemUtils.CopyElements(arr1, 0, combined, 0, arr1.Length);
			SystemUtils.CopyElements(arr2, 0, combined, arr1.Length, arr2.Length);
			SystemUtils.CopyElements(arr3, 0, combined, arr1.Length + arr2.Length, arr3.Length);
			return combined;
		}

		/// <summary>
		/// Code 1 with isWarning true is checked before the switch and named ENDOFEARLYDATA. Code 1
		/// as a non-warning, like every code not listed, gets the default text.
		/// </summary>
		internal static string AlertName(int description, bool isWarning)
		{
			if (1 == description & isWarning)
			{
				return "ENDOFEARLYDATA";
			}
			switch (description)
			{
				case 0:
				{
					return "CLOSE_NOTIFY";
				}
				case 10:
				{
					return "UNEXPECTED_MESSAGE";
				}
				case 20:
				{
					return "BAD_RECORD_MAC";
				}
				case 21:
				{
					return "DECRYPTION_FAILED";
				}
				case 22:
				{
					return "RECORD_OVERFLOW";
				}
				case 30:
				{
					return "DECOMPRESSION_FAILURE";
				}
				case 40:
				{
					return "HANDSHAKE_FAILURE";
				}
				case 41:
				{
					return "NO_CERTIFICATE_RESERVED";
				}
				case 42:
				{
					return "BAD_CERTIFICATE";
				}
				case 43:
				{
					return "UNSUPPORTED_CERTIFICATE";
				}
				case 44:
				{
					return "CERTIFICATE_REVOKED";
				}
				case 45:
				{
					return "CERTIFICATE_EXPIRED";
				}
				case 46:
				{
					return "CERTIFICATE_UNKNOWN";
				}
				case 47:
				{
					return "ILLEGAL_PARAMETER";
				}
				case 48:
				{
					return "UNKNOWN_CA";
				}
				case 49:
				{
					return "ACCESS_DENIED";
				}
				case 50:
				{
					return "DECODE_ERROR";
				}
				case 51:
				{
					return "DECRYPT_ERROR";
				}
				case 60:
				{
					return "EXPORT_RESTRICTION_RESERVED";
				}
				case 70:
				{
					return "PROTOCOL_VERSION";
				}
				case 71:
				{
					return "INSUFFICIENT_SECURITY";
				}
				case 80:
				{
					return "INTERNAL_ERROR";
				}
				case 90:
				{
					return "USER_CANCELED";
				}
				case 100:
				{
					return "NO_RENEGOTIATION";
				}
				case 109:
				{
					return "MISSING_EXTENSION";
				}
				case 110:
				{
					return "UNSUPPORTED_EXTENSION";
				}
				case 111:
				{
					return "CERTIFICATE_UNOBTAINABLE_RESERVED";
				}
				case 112:
				{
					return "UNRECOGNIZED NAME";
				}
				case 113:
				{
					return "BAD_CERTIFICATE_STATUS_RESPONSE";
				}
				case 114:
				{
					return "BAD_CERTIFICATE_HASH_VALUE_RESERVED";
				}
				case 115:
				{
					return "UNKNOWN_PSK_IDENTITY";
				}
				case 116:
				{
					return "CERTIFICATE_REQUIRED";
				}
				case 120:
				{
					return "NO_APPLICATION_PROTOCOL";
				}
				default:
				{
					return "UNKOWN_ALERT";
				}

			}
		}

		/// <summary>
		/// True for 20 through 23 inclusive, the four Content constants above.
		/// </summary>
		internal static bool IsRecordContentType(byte description)
		{
			if (description >= 20 && description <= 23)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Parses v as hexadecimal, so "2C" gives 44; text that is not hexadecimal makes Convert
		/// throw FormatException.
		/// </summary>
		internal static int HexToInt(string v)
		{
			return Convert.ToInt32(v, 16);
		}
		
		/// <summary>
		/// These are the ten characters a backslash can escape literally in ParseParameters. Any
		/// other character after a backslash starts a two-digit hex escape.
		/// </summary>
		internal static bool IsSpecialChar(char c)
		{
			if (c == ',' || c == '=' || c == '+' || c == '<' || c == '>' || c == '#' || c == ':' || c == ';' || c == 
				'\\' || c == '"')
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Splits value at commas outside double quotes and trims each entry. Quote marks are
		/// dropped, and a backslash escape outside quotes either keeps a special character or reads
		/// two characters as a hex code, so a\2Cb yields the single entry a,b.
		/// </summary>
		internal static ObjectList ParseParameters(string value)
		{
			string text = "";
			ObjectList list = new ObjectList();
			bool escaped = false;
			bool inQuotes = false;
			string hexDigits = "";
			int i = 0;
			// One pass over value: text collects the current entry, escaped and inQuotes carry
			// state between characters, and hexDigits holds the first half of a hex escape.
			while (i < value.Length)
			{
				char c = value[i];
				if (inQuotes)
				{
					// Inside quotes a comma does not split, and a backslash takes the next
					// character literally, even a quote mark.
					if (escaped)
					{
						text += c.ToString();
						escaped = false;
					}
					else if (c == '\\')
					{
						escaped = true;
					}
					else if (c == '"')
					{
						inQuotes = false;
					}
					else
					{
						text += c.ToString();
					}
				}
				else if (escaped)
				{
					// A special character right after the backslash is kept as is. Otherwise the
					// first character is held, and the second completes the hex pair and ends the
					// escape.
					if (IsSpecialChar(c))
					{
						text += c.ToString();
						escaped = false;
					}
					else if (hexDigits.Length == 0)
					{
						hexDigits += c.ToString();
					}
					else
					{
						hexDigits += c.ToString();
						text += ((char)HexToInt(hexDigits)).ToString();
						escaped = false;
					}
				}
				else if (c == ',')
				{
					// An entry is emitted at every unquoted comma, even an empty one, so a,,b
					// yields three entries.
					list.Add(text.Trim());
					text = "";
				}
				else if (c == '\\')
				{
					escaped = true;
					hexDigits = "";
				}
				else if (c == '"')
				{
					inQuotes = true;
				}
				else
				{
					text += c.ToString();
				}

				i++;
			}
			// A trailing entry is added only if it has characters before trimming. An escape still
			// open at the end is dropped, together with any held hex digit.
			if (text.Length > 0)
			{
				list.Add(text.Trim());
			}
			return list;
		}
		
		/// <summary>
		/// Only the first entry that starts with cn= is tested; later cn entries are ignored, and a
		/// subject without one gives false. The entry is lowercased, but the hostname is passed as
		/// given.
		/// </summary>
		internal static bool IsCommonNameMatch(string subject, string hostname)
		{
			ObjectList list = ParseParameters(subject);
			for (int i = 0; i < list.GetCount(); i++)
			{
				// InvariantCulture keeps the lowercasing, and so the prefix test, independent of
				// the current culture.
				string text = ((string) list.Get(i)).ToLower(System.Globalization.CultureInfo.InvariantCulture);

				if (text.StartsWith("cn=", StringComparison.Ordinal))
				{
					return WildcardMatcher.MatchesWithCase(hostname, StringHelper.Substring(text, 3), true);
				}
			}

			return false;
		}
		
		/// <summary>
		/// Gives false when either input is empty. Otherwise it returns true as soon as any dns: or
		/// ip: entry matches the hostname through WildcardMatcher.
		/// </summary>
		internal static bool IsSubjectAltNameMatch(string dnsValue, string hostname)
		{
			if (StringHelper.IsEmpty(dnsValue) || StringHelper.IsEmpty(hostname))
			{
				return false;
			}
			ObjectList list = ParseParameters(dnsValue);
			for (int i = 0; i < list.GetCount(); i++)
			{
				string text = ((string) list.Get(i)).ToLower(System.Globalization.CultureInfo.InvariantCulture);
				if ((text.StartsWith("dns:", StringComparison.Ordinal) && WildcardMatcher.MatchesWithCase(hostname, StringHelper.Substring(text, 4), true)) || (text.StartsWith("ip:", StringComparison.Ordinal) && WildcardMatcher.MatchesWithCase(hostname, StringHelper.Substring(text, 3), true)))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Maps the eleven names to codes, ignoring case. Any other name throws, including the rsae
		/// PSS and SHA-1 schemes.
		/// </summary>
		internal static int SignatureSchemeId(string signatureScheme)
		{
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "rsa_pkcs1_sha256"))
			{
				return SignatureRsaPkcs1Sha256;
			}
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "rsa_pkcs1_sha384"))
			{
				return SignatureRsaPkcs1Sha384;
			}
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "rsa_pkcs1_sha512"))
			{
				return SignatureRsaPkcs1Sha512;
			}
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "ecdsa_secp256r1_sha256"))
			{
				return SignatureEcdsaSecp256r1Sha256;
			}
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "ecdsa_secp384r1_sha384"))
			{
				return SignatureEcdsaSecp384r1Sha384;
			}
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "ecdsa_secp521r1_sha512"))
			{
				return SignatureEcdsaSecp521r1Sha512;
			}
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "rsa_pss_sha256"))
			{
				return SignatureRsaPssSha256;
			}
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "rsa_pss_sha384"))
			{
				return SignatureRsaPssSha384;
			}
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "rsa_pss_sha512"))
			{
				return SignatureRsaPssSha512;
			}
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "ed25519"))
			{
				return SignatureEd25519;
			}
			if (StringHelper.EqualsIgnoreCase(signatureScheme, "ed448"))
			{
				return SignatureEd448;
			}
			throw new PgpException("Not supported signature scheme:" + signatureScheme);
		}

		/// <summary>
		/// Inverse of SignatureSchemeId; an unmapped code comes back as its decimal text, so 513
		/// gives "513".
		/// </summary>
		internal static string SignatureSchemeName(int v)
		{
			if (v == SignatureRsaPkcs1Sha256)
			{
				return "rsa_pkcs1_sha256";
			}
			if (v == SignatureRsaPkcs1Sha384)
			{
				return "rsa_pkcs1_sha384";
			}
			if (v == SignatureRsaPkcs1Sha512)
			{
				return "rsa_pkcs1_sha512";
			}
			if (v == SignatureEcdsaSecp256r1Sha256)
			{
				return "ecdsa_secp256r1_sha256";
			}
			if (v == SignatureEcdsaSecp384r1Sha384)
			{
				return "ecdsa_secp384r1_sha384";
			}
			if (v == SignatureEcdsaSecp521r1Sha512)
			{
				return "ecdsa_secp521r1_sha512";
			}
			if (v == SignatureRsaPssSha256)
			{
				return "rsa_pss_sha256";
			}
			if (v == SignatureRsaPssSha384)
			{
				return "rsa_pss_sha384";
			}
			if (v == SignatureRsaPssSha512)
			{
				return "rsa_pss_sha512";
			}
			if (v == SignatureEd25519)
			{
				return "ed25519";
			}
			if (v == SignatureEd448)
			{
				return "ed448";
			}
			return v.ToString();
		}

		/// <summary>
		/// Maps a code to the hash name passed to CryptoUtilities. It accepts the rsae PSS and
		/// SHA-1 codes that the name lookups do not know, gives an empty name for the Ed codes, and
		/// throws for an unknown code.
		/// </summary>
		internal static string SignatureHashName(int signature)
		{
			string result = "";
			switch(signature)
			{
				case SignatureRsaPkcs1Sha256:
					result = "SHA256";
					break;
				case SignatureRsaPkcs1Sha384:
					result = "SHA384";
					break;
				case SignatureRsaPkcs1Sha512:
					result = "SHA512";
					break;
				case SignatureEcdsaSecp256r1Sha256:
					result = "SHA256";
					break;
				case SignatureEcdsaSecp384r1Sha384:
					result = "SHA384";
					break;
				case SignatureEcdsaSecp521r1Sha512:
					result = "SHA512";
					break;
				case SignatureRsaPssSha256:
				case SignatureRsaPssRsaeSha256:
					result = "SHA256";
					break;
				case SignatureRsaPssSha384:
				case SignatureRsaPssRsaeSha384:
					result = "SHA384";
					break;
				case SignatureRsaPssSha512:
				case SignatureRsaPssRsaeSha512:
					result = "SHA512";
					break;
				case SignatureEd25519:
				case SignatureEd448:
					result = "";
					break;
				case SignatureSha1Rsa:
					result = "SHA1";
					break;
				case SignatureSha1Ecdsa:
					result = "SHA1";
					break;
				default:
					throw new PgpException("Unknown signature scheme:" + signature.ToString());
			}
			return result;
		}
		
		/// <summary>
		/// Names map to the finite-field ids 256 to 260 or to the EC codes 23, 24, 25, 29 and 30.
		/// Case is ignored, and any other name throws.
		/// </summary>
		internal static int GroupId(string group)
		{
			if (StringHelper.EqualsIgnoreCase(group, "ffdhe_2048"))
			{
				return GroupFfdhe2048Id;
			}
			if (StringHelper.EqualsIgnoreCase(group, "ffdhe_3072"))
			{
				return GroupFfdhe3072Id;
			}
			if (StringHelper.EqualsIgnoreCase(group, "ffdhe_4096"))
			{
				return GroupFfdhe4096Id;
			}
			if (StringHelper.EqualsIgnoreCase(group, "ffdhe_6144"))
			{
				return GroupFfdhe6144Id;
			}
			if (StringHelper.EqualsIgnoreCase(group, "ffdhe_8192"))
			{
				return GroupFfdhe8192Id;
			}
			if (StringHelper.EqualsIgnoreCase(group, "ecdhe_secp256r1"))
			{
				return 23;
			}
			if (StringHelper.EqualsIgnoreCase(group, "ecdhe_secp384r1"))
			{
				return 24;
			}
			if (StringHelper.EqualsIgnoreCase(group, "ecdhe_secp521r1"))
			{
				return 25;
			}
			if (StringHelper.EqualsIgnoreCase(group, "ecdhe_x25519"))
			{
				return 29;
			}
			if (StringHelper.EqualsIgnoreCase(group, "ecdhe_x448"))
			{
				return 30;
			}
			throw new PgpException("Not supported group:" + group);
		}

		/// <summary>
		/// An unknown id returns a message text instead of throwing, so a caller cannot tell a
		/// failed lookup from a name by catching an exception.
		/// </summary>
		internal static string GroupName(int group)
		{
			if (group == GroupFfdhe2048Id)
			{
				return "ffdhe_2048";
			}
			if (group == GroupFfdhe3072Id)
			{
				return "ffdhe_3072";
			}
			if (group == GroupFfdhe4096Id)
			{
				return "ffdhe_4096";
			}
			if (group == GroupFfdhe6144Id)
			{
				return "ffdhe_6144";
			}
			if (group == GroupFfdhe8192Id)
			{
				return "ffdhe_8192";
			}
			if (group == 23)
			{
				return "ecdhe_secp256r1";
			}
			if (group == 24)
			{
				return "ecdhe_secp384r1";
			}
			if (group == 25)
			{
				return "ecdhe_secp521r1";
			}
			if (group == 29)
			{
				return "ecdhe_x25519";
			}
			if (group == 30)
			{
				return "ecdhe_x448";
			}
			return "Unknown group name for id: " + group.ToString();
		}

		/// <summary>
		/// Returns bit sizes for the five finite-field groups and the three secp curves; 24, for
		/// example, gives 384. Ids 29 and 30, which GroupId does produce, are not covered and throw
		/// here, as does any other id.
		/// </summary>
		internal static int GroupKeySize(int group)
		{
			if (group == GroupFfdhe2048Id)
			{
				return 2048;
			}
			if (group == GroupFfdhe3072Id)
			{
				return 3072;
			}
			if (group == GroupFfdhe4096Id)
			{
				return 4096;
			}
			if (group == GroupFfdhe6144Id)
			{
				return 6144;
			}
			if (group == GroupFfdhe8192Id)
			{
				return 8192;
			}
			if (group == 23)
			{
				return 256;
			}
			if (group == 24)
			{
				return 384;
			}
			if (group == 25)
			{
				return 521;
			}
			throw new PgpException("Not supported gid:" + group.ToString());
		}
	}

}
