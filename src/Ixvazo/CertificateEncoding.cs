/*
 * Converts certificate and key material between forms. It parses and prints X.500 distinguished
 * names through one OID-to-short-name table that is used in both directions, and it parses and
 * formats ASN.1 time strings. It turns provider key objects into RSAParameters, DSAParameters or
 * CertificateKey values and RSA/DSA XML, builds PrivateKeyInfo structures, and encrypts or
 * decrypts PEM and PKCS#8 key bodies with password-derived keys. The static constructor sets up
 * the PEM and SSH regexes, the OID table and the lock that both decrypt paths hold around the
 * cipher call. The To*ParametersObject methods take keys from a CertificateManager2 and hand them
 * to the matching Build* method. ExportKeyXml chains these into the XML writers, and
 * CreateKeyBytes passes one key container to both CreateCertificate and CreatePkcs12.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo {
	internal sealed partial class CertificateEncoding {
		public const int AutoDetect = 99;
		public const int KeyTypeUnknown = 0;
		public const int FlagSet = 1;
		public const int TypeCode2 = 2;
		public const int TypeCode3 = 3;
		public const int TypeCode4 = 4;
		public const int FiveTag = 5;
		public const int CipherModeCtr = 6;
		public const int TypeCode7 = 7;
		public const int EightTag = 8;
		public const int TypeCode9 = 9;
		public const int MaxNameLength = 10;
		public const int ElementTagRsa = 11;
		public const int HeaderLengthOffset = 12;
		public const int BcryptRounds = 13;
		public const int DefaultCostLimit = 14;
		public const int CaCompromiseCode = 15;
		public const int AesBlockSize = 16;
		public const int CurveCode = 17;
		public const int CessationOfOperationCode = 18;
		public const int TypeCode19 = 19;
		public const int IvBlockBytes = 20;
		public const int TypeCode21 = 21;
		public const int DsaSubgroupOffset = 22;
		public const int TypeCode23 = 23;
		public const int TypeCodeNone = -1;
		public const int FormatVersion0 = 0;
		public const int DefaultFormatVersion = 1;
		public const int FormatVersion2 = 2;
		public const int FormatVersion3 = 3;
		public const int FormatVersion4 = 4;
		public const int AllOnesByte = 255;
		public const int SigningDefault = 0;
		public const int SigningPrimary = 1;
		/// <summary>
		/// Single-bit masks from 128 down to 1, filled by the static constructor; the 16 entry
		/// comes from AesBlockSize.
		/// </summary>
		public static int[] KeyUsageBits;
		/// <summary>
		/// Eight display names, the same count as KeyUsageBits.
		/// </summary>
		public static string[] KeyUsageNames;
		public const int ZeroValue = 0;
		public const int Value1 = 1;
		public const int Value2 = 2;
		public const int Value3 = 3;
		public const int Value4 = 4;
		public const int Value5 = 5;
		public const int Value6 = 6;
		public const int Value7 = 7;
		public const int Value8 = 8;
		public const int DefaultCiphertextOffset = 9;
		public const int Secp256k1CurveId = 10;
		/// <summary>
		/// Matches exactly one line ending: CRLF is tried first, so "\r\n" is consumed as one break
		/// and not as two.
		/// </summary>
		public const string LineBreakPattern = "(?:\\r\\n|\\r|\\n)";
		public const string OptionalLineBreaksPattern = "(?:[\\r\\n|\\r|\\n]*)";
		public const string LineBreaksPattern = "(?:[\\r\\n|\\r|\\n]+)";
		public const string WhitespacePattern = "[ \\t]";
		/// <summary>
		/// Base64 run with at most two trailing '=' pad characters; it also matches the empty
		/// string.
		/// </summary>
		public const string Base64Pattern = "[a-zA-Z0-9+/]*={0,2}";
		/// <summary>
		/// Built in the static constructor. Its group 2 captures the dash run and group 3 the
		/// label, and the END line must repeat both through backreferences; group 8 holds the
		/// header lines and group 9 the base64 body lines.
		/// </summary>
		public static string PemBlockPattern;
		/// <summary>
		/// Group 1 is the key type, 5 the NIST curve size, 6 the base64 blob and 7 the optional
		/// trailing comment.
		/// </summary>
		public static string SshKeyPattern;
		public static string DecryptFailureMessage;
		public const string EcdsaP256Name = "ecdsa-sha2-nistp256";
		public const string EcdsaP384Name = "ecdsa-sha2-nistp384";
		public const string EcdsaP521Id = "ecdsa-sha2-nistp521";
		public const string SshRsaId = "ssh-rsa";
		public const string DssKeyName = "ssh-dss";
		public const string SshEd25519Id = "ssh-ed25519";
		public const string SshEd448Id = "ssh-ed448";
		public static PatternMatcher PemRegex;
		public static PatternMatcher SshRegex;
		/// <summary>
		/// Maps dotted OID strings to short attribute names. GetOidName reads it forward, and
		/// FindOidForName scans it backwards by value.
		/// </summary>
		protected internal static Hashtable DistinguishedNameOids;
		public static int ConversionCount;
		/// <summary>
		/// Semicolon-separated list of file paths.
		/// </summary>
		public const string CaBundlePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
		/// <summary>
		/// Held by both DecryptWithAlgorithm and DecryptPkcs8Block around TransformFinalBlock, so
		/// only one decryption in this class runs at a time.
		/// </summary>
		private static object LockObject;
		private const int ParseState0 = 0;
		private const int ParseState1 = 1;
		private const int ParseState2 = 2;
		private const int ParseState3 = 3;
		private const int ParseState4 = 4;
		private const int ParseState5 = 5;
		private const int ParseDoneState = 100;

		static CertificateEncoding () {
			KeyUsageBits = new int[] { 128, 64, 32, AesBlockSize, 8, 4, 2, 1 };
			KeyUsageNames = new string[] { "Digital Signatures", "Key Authentication", "Key Encryption", "Data Encryption", "Key Agreement", "Certificate Signing", "Key Signing", "Encryption Only" };
			// "\\" + 2.ToString() yields the backreference \2, and likewise \3. So "-----BEGIN
			// CERTIFICATE-----" only matches an END line with the same dash count and the same
			// label text.
			PemBlockPattern = "((-{4,5})[ \\t]?BEGIN ((((?:(.+) )?(PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\" + 2.ToString () + ")(?:[\\r\\n|\\r|\\n]*)((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:[\\r\\n|\\r|\\n]*)((?:[a-zA-Z0-9+/]*={0,2}(?:[\\r\\n|\\r|\\n]+))+)(\\" + 2.ToString () + "[ \\t]?END \\" + 3.ToString () + "[ \\t]?\\" + 2.ToString () + ")(?:[\\r\\n|\\r|\\n]*)";
			SshKeyPattern = "((ssh-(rsa|dsa|dss|ed25519|ed448))|(ecdsa-sha2-nistp(256|384|521))) ([a-zA-Z0-9+/]*={0,2})(?: (.*))?";
			DecryptFailureMessage = "Error decoding key: The specified password is not correct.";
			PemRegex = new PatternMatcher (PemBlockPattern, 6);
			SshRegex = new PatternMatcher (SshKeyPattern, 6);
			DistinguishedNameOids = new Hashtable ();
			ConversionCount = 0;
			LockObject = new object ();
			// Each OID is a key here, so one short name per OID. Because FindOidForName compares
			// names case-insensitively, short names must stay distinct ignoring case.
			DictionaryHelper.SetValue (DistinguishedNameOids, "1.2.840.113549.1.9.1", "E");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.3", "CN");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.6", "C");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.7", "L");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.8", "S");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.9", "STREET");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.10", "O");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.11", "OU");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.12", "T");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.17", "PostalCode");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.20", "Phone");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.4", "SN");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.42", "G");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.43", "I");
			DictionaryHelper.SetValue (DistinguishedNameOids, "0.9.2342.19200300.100.1.2.25", "DC");
			DictionaryHelper.SetValue (DistinguishedNameOids, "0.9.2342.19200300.100.1.1", "UID");
			DictionaryHelper.SetValue (DistinguishedNameOids, "2.5.4.5", "SERIALNUMBER");
		}

		/// <summary>
		/// Tag 24 is the ASN.1 GeneralizedTime tag and is tried against nine layouts, with or
		/// without minutes, seconds, fractions and a trailing Z. Any other tag is treated as a
		/// two-digit-year form.
		/// </summary>
		public static DateTime ParseTimeValue (int tag, string value) {
			if (tag == 24) {
				string[] formats = new string[] { "yyyyMMddHH", "yyyyMMddHHmm", "yyyyMMddHHmmss", "yyyyMMddHHmmss.fff", "yyyyMMddHHZ", "yyyyMMddHHmmZ", "yyyyMMddHHmmssZ", "yyyyMMddHHmmss.ffZ", "yyyyMMddHHmmss.fffZ" };
				return SyndicationDate.ParseDateWithFormats (value, formats, true);
			}
			// Two-digit years below 50 get the century prepended, e.g. "240101120000Z" becomes
			// "20240101120000Z" before parsing.
			if (StringHelper.ParseInt32 (StringHelper.Substring (value, 0, 2)) < 50)
				value = "20" + value;
			return SyndicationDate.ParseDate (value);
		}

		public static string GetOidName (string oid) {
			// Returns the short name for an OID. FormatDistinguishedName treats a null result as
			// an unknown OID.
			return (string)DictionaryHelper.Get (DistinguishedNameOids, oid);
		}

		/// <summary>
		/// With quoted set, the leading quote character is cut off before testing. The test looks
		/// for any of , + = # &lt; &gt; or a double quote, and for a leading or trailing space.
		/// </summary>
		public static bool NeedsQuoting (string value, bool quoted) {
			if (quoted)
				value = StringHelper.Substring (value, 1, value.Length - 1);
			return value.Contains (",") || value.Contains ("+") || value.Contains ("=") || value.Contains ("#") || value.Contains ("<") || value.Contains (">") || value.Contains ("\"") || value.StartsWith (" ", StringComparison.Ordinal) || value.EndsWith (" ", StringComparison.Ordinal);
		}

		/// <summary>
		/// Parses text such as "CN=Alice, O=Acme" with a character-by-character state machine. Each
		/// type=value pair becomes its own RelativeDistinguishedName holding one attribute, so "+"
		/// does not join multi-valued RDNs. An empty string yields an empty sequence.
		/// </summary>
		public static RdnSequence ParseDistinguishedName (string name) {
			RdnSequence result = new RdnSequence ();
			TextBuffer2 typeBuffer = new TextBuffer2 ();
			TextBuffer2 valueBuffer = new TextBuffer2 ();
			bool readingType = true;
			bool inQuotes = false;
			bool complete = false;
			for (int index = 0; index < name.Length; index++) {
				char ch = name[index];
				// Spaces are dropped everywhere in the type part, so " O" after ", " becomes "O".
				// The first '=' switches to reading the value.
				if (readingType) {
					if (ch == '=')
						readingType = false;
					else if (ch != ' ')
						typeBuffer.AppendChar (ch);
				} else {
					// Inside quotes every character, commas included, goes into the value. The
					// quote characters themselves are kept too and only removed later.
					if (inQuotes) {
						if (ch == '"') {
							inQuotes = false;
							valueBuffer.AppendChar (ch);
						} else
							valueBuffer.AppendChar (ch);
					} else if (ch == '"') {
						inQuotes = true;
						valueBuffer.AppendChar (ch);
					} else if (ch == ',') {
						readingType = true;
						complete = true;
					} else
						valueBuffer.AppendChar (ch);
					// The last character also closes the pair. Without this the final attribute
					// would never be emitted, because there is no comma after it.
					if (index == name.Length - 1)
						complete = true;
					if (complete) {
						AttributeTypeAndValue attribute = new AttributeTypeAndValue ();
						// Unknown type names fall back to the name text itself, which is then
						// stored as the objectId.
						string oid = FindOidForName (typeBuffer.ToText ());
						string text = valueBuffer.ToText ();
						attribute.AttributeType.objectId = oid;
						// The string tag is chosen from the OID and the still-quoted text.
						attribute.AttributeValue.expectedTag = DetermineStringType (oid, text);
						// Surrounding quotes are removed only when the inner text contains a
						// character NeedsQuoting flags, and escaped quotes are then unescaped. A
						// quoted value with no such character keeps its quotes.
						if (text.StartsWith ("\"", StringComparison.Ordinal) && text.EndsWith ("\"", StringComparison.Ordinal) && NeedsQuoting (text, true)) {
							text = StringHelper.Substring (text, 1, text.Length - 1);
							if (text.Contains ("\\\""))
								text = text.Replace ("\\\"", "\"");
						}
						attribute.AttributeValue.content = attribute.AttributeValue.expectedTag == HeaderLengthOffset ? StringHelper.ToByteArray (text) : StringHelper.FromHexString (text);
						RelativeDistinguishedName rdn = new RelativeDistinguishedName ();
						rdn.AddChild (attribute);
						result.AddChild (rdn);
						complete = false;
						// Fresh buffers for the next pair. The flags are already reset:
						// readingType by the comma branch, complete just above.
						typeBuffer = new TextBuffer2 ();
						valueBuffer = new TextBuffer2 ();
					}
				}
			}
			return result;
		}

		public static string ToDistinguishedName (RdnSequence sequence) {
			return FormatDistinguishedName (sequence, false);
		}

		public static string ToDistinguishedNameFromBytes (byte[] data, bool hexUnknown) {
			RdnSequence sequence = new RdnSequence ();
			sequence.X (data);
			return FormatDistinguishedName (sequence, hexUnknown);
		}

		/// <summary>
		/// RDNs are joined with ", ", and the attributes inside one RDN with a single space. The
		/// order follows the sequence as stored, with no reversal.
		/// </summary>
		public static string FormatDistinguishedName (RdnSequence sequence, bool hexUnknown) {
			ObjectList rdns = sequence.Items;
			string result = "";
			for (int i = 0; i < rdns.GetCount (); i++) {
				ObjectList attributes = ((RelativeDistinguishedName)rdns.Get (i)).Items;
				string part = "";
				for (int j = 0; j < attributes.GetCount (); j++) {
					AttributeTypeAndValue attribute = (AttributeTypeAndValue)attributes.Get (j);
					string typeName = attribute.AttributeType.objectId;
					string text = "";
					bool known = false;
					// Known OIDs are printed by short name; unknown ones keep their dotted OID as
					// the type name.
					if (GetOidName (typeName) != null) {
						typeName = GetOidName (typeName);
						known = true;
					}
					// When hexUnknown is set, an unknown OID's value is printed as "#" followed by
					// the hex of its full ASN.1 encoding, not as decoded text.
					if (!known & hexUnknown)
						text = "#" + StringHelper.ToHex (attribute.AttributeValue.Encode ().Bytes);
					else
						text = FormatAttributeValue (attribute.AttributeValue);
					// A value containing a comma is wrapped in quotes unless it already starts or
					// ends with one. For example, CN with "Doe, John" prints as CN="Doe, John".
					if (text.IndexOf (",", StringComparison.Ordinal) >= 0 && !text.StartsWith ("\"", StringComparison.Ordinal) && !text.EndsWith ("\"", StringComparison.Ordinal))
						text = "\"" + text + "\"";
					part = part + (part.Length > 0 ? " " : "") + typeName + "=" + text;
				}
				result = result + (result.Length > 0 ? ", " : "") + part;
			}
			return result;
		}

		/// <summary>
		/// Tag 30 (ASN.1 BMPString) is read as UTF-16BE, and tag 12 (HeaderLengthOffset, the
		/// UTF8String tag) as UTF-8. Every other tag goes through StringHelper.GetString.
		/// </summary>
		private static string FormatAttributeValue (Asn1Sequence value) {
			if (value.expectedTag == 30)
				return StringHelper.Decode (value.content, "UTF-16BE");
			else if (value.expectedTag == HeaderLengthOffset)
				return StringHelper.DecodeUtf8 (value.content);
			return StringHelper.GetString (value.content);
		}

		private static string FindOidForName (string name) {
			IEnumerator keys = DictionaryHelper.GetKeys (DistinguishedNameOids);
			while (keys.MoveNext ()) {
				string oid = (string)keys.Current;
				string shortName = (string)DictionaryHelper.Get (DistinguishedNameOids, oid);
				if (StringHelper.EqualsIgnoreCase (name, shortName))
					return oid;
			}
			return name;
		}

		/// <summary>
		/// The listed OIDs, among them e-mail and DC, always get tag 22 (ASN.1 IA5String). Other
		/// values get tag 19 (PrintableString) when every character is in the switch's set, else
		/// tag 12 (UTF8String).
		/// </summary>
		private static int DetermineStringType (string oid, string value) {
			if (oid.Equals ("1.2.840.113549.1.9.1") || oid.Equals ("0.9.2342.19200300.100.1.2.25") || oid.Equals ("0.9.2342.19200300.100.1.3") || oid.Equals ("1.2.840.113549.1.9.2"))
				return DsaSubgroupOffset;
			bool printable = true;
			// The loop stops at the first character outside the set. "Acme Inc." stays printable
			// and yields 19, while "Acme & Co" hits '&' and yields 12. An empty value yields 19.
			for (int index = 0; index < value.Length; index++) {
				char ch = value[index];
				switch (ch) {
					case ' ':
					case '\'':
					case '(':
					case ')':
					case '+':
					case ',':
					case '-':
					case '.':
					case '/':
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
					case ':':
					case '=':
					case '?':
					case 'A':
					case 'B':
					case 'C':
					case 'D':
					case 'E':
					case 'F':
					case 'G':
					case 'H':
					case 'I':
					case 'J':
					case 'K':
					case 'L':
					case 'M':
					case 'N':
					case 'O':
					case 'P':
					case 'Q':
					case 'R':
					case 'S':
					case 'T':
					case 'U':
					case 'V':
					case 'W':
					case 'X':
					case 'Y':
					case 'Z':
					case 'a':
					case 'b':
					case 'c':
					case 'd':
					case 'e':
					case 'f':
					case 'g':
					case 'h':
					case 'i':
					case 'j':
					case 'k':
					case 'l':
					case 'm':
					case 'n':
					case 'o':
					case 'p':
					case 'q':
					case 'r':
					case 's':
					case 't':
					case 'u':
					case 'v':
					case 'w':
					case 'x':
					case 'y':
					case 'z':
						continue;
					default:
						printable = false;
						break;
				}
				if (!printable)
					break;
			}
			if (!printable)
				return HeaderLengthOffset;
			return 19;
		}

		/// <summary>
		/// tag must have at least one element; tag[0] receives the ASN.1 tag chosen for the
		/// returned text.
		/// </summary>
		public static string FormatUtcTime (DateTime time, int[] tag) {
			string shortForm = time.ToString ("yyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
			string longForm = time.ToString ("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
			// Years before 2050 use the two-digit UTCTime form with tag 23, e.g. 2049-12-31
			// 23:59:59 gives "491231235959Z". From 2050 on, the four-digit GeneralizedTime form
			// with tag 24 is used. The time is formatted as given, without conversion to UTC.
			if (time.Year < 2050) {
				tag[0] = 23;
				return shortForm;
			} else {
				tag[0] = 24;
				return longForm;
			}
		}

		public static object ToRsaOrDsaParameters (CertificateManager2 certificate) {
			return ToRsaParametersObject (certificate, false);
		}

		/// <summary>
		/// With publicOnly set, no private key is requested from the certificate at all.
		/// </summary>
		public static object ToRsaParametersObject (CertificateManager2 certificate, bool publicOnly) {
			IValueProvider privateKey = publicOnly ? null : (IValueProvider)certificate.GetPrivateKey ();
			IItemProvider publicKey = (IItemProvider)certificate.GetPublicKey ();
			if (certificate.GetPrivateKeyRaw ().Length <= 0)
				publicKey = null;
			// A certificate without a private key never contributes one, whatever GetPrivateKey
			// returned.
			if (!certificate.HasPrivateKey ())
				privateKey = null;
			return BuildRsaParameters (privateKey, publicKey);
		}

		/// <summary>
		/// Returns null when neither key is given, otherwise a boxed RSAParameters. Callers such as
		/// ExportKeyXml test for null before unboxing.
		/// </summary>
		public static object BuildRsaParameters (IValueProvider privateKey, IItemProvider publicKey) {
			if (privateKey == null && publicKey == null)
				return null;
			RSAParameters parameters = default (RSAParameters);
			if (publicKey != null) {
				parameters.Modulus = GetBytesOrNull (publicKey.Modulus ());
				parameters.Exponent = GetBytesOrNull (publicKey.PublicExponent ());
			}
			// When both keys are present, the private key's modulus overwrites the one taken from
			// the public key.
			if (privateKey != null) {
				parameters.Modulus = GetBytesOrNull (privateKey.Modulus ());
				parameters.D = GetBytesOrNull (privateKey.PublicExponent ());
				// CRT values (P, Q, DP, DQ, InverseQ) are filled only when the private key also
				// implements IFullProvider; otherwise they stay null.
				if (privateKey is IFullProvider) {
					IFullProvider fullKey = (IFullProvider)privateKey;
					parameters.Exponent = GetBytesOrNull (fullKey.PrivateExponent ());
					parameters.P = GetBytesOrNull (fullKey.Prime1 ());
					parameters.Q = GetBytesOrNull (fullKey.Prime2 ());
					parameters.DP = GetBytesOrNull (fullKey.Exponent1 ());
					parameters.DQ = GetBytesOrNull (fullKey.Exponent2 ());
					parameters.InverseQ = GetBytesOrNull (fullKey.Coefficient ());
				}
			}
			return parameters;
		}

		/// <summary>
		/// Same key-selection steps as ToRsaParametersObject, but for DSA key types.
		/// </summary>
		public static object ToDsaParametersObject (CertificateManager2 certificate) {
			IRecordProvider privateKey = (IRecordProvider)certificate.GetPrivateKey ();
			IContainer publicKey = (IContainer)certificate.GetPublicKey ();
			if (certificate.GetPrivateKeyRaw ().Length <= 0)
				publicKey = null;
			if (!certificate.HasPrivateKey ())
				privateKey = null;
			return BuildDsaParameters (privateKey, publicKey);
		}

		/// <summary>
		/// Returns null if both keys are null, otherwise a boxed DSAParameters. Y comes from the
		/// public key and X from the private key.
		/// </summary>
		public static object BuildDsaParameters (IRecordProvider privateKey, IContainer publicKey) {
			if (privateKey == null && publicKey == null)
				return null;
			DSAParameters parameters = default (DSAParameters);
			IGroupFactory group = null;
			if (publicKey != null) {
				parameters.Y = GetBytesOrNull (publicKey.PublicValue ());
				group = publicKey.Parameters ();
			}
			// Domain parameters from the private key replace those from the public key when both
			// exist. P, G and Q are set only if some key supplied a group.
			if (privateKey != null) {
				parameters.X = GetBytesOrNull (privateKey.PrivateValue ());
				group = privateKey.Parameters ();
			}
			if (group != null) {
				parameters.P = GetBytesOrNull (group.Prime ());
				parameters.G = GetBytesOrNull (group.Generator ());
				parameters.Q = GetBytesOrNull (group.Subprime ());
			}
			return parameters;
		}

		public static object ToEcParametersObject (CertificateManager2 certificate) {
			IExtendedProvider privateKey = (IExtendedProvider)certificate.GetPrivateKey ();
			IExtendedSource publicKey = (IExtendedSource)certificate.GetPublicKey ();
			if (certificate.GetPrivateKeyRaw ().Length <= 0)
				publicKey = null;
			if (!certificate.HasPrivateKey ())
				privateKey = null;
			return BuildEcParameters (privateKey, publicKey);
		}

		/// <summary>
		/// Builds a CertificateKey for a Weierstrass EC key. The curve id is taken from the private
		/// key's domain first and from the public key only if still unresolved.
		/// </summary>
		public static object BuildEcParameters (IExtendedProvider privateKey, IExtendedSource publicKey) {
			if (privateKey == null && publicKey == null)
				return null;
			CertificateKey key = new CertificateKey ();
			EcDomainParameters domain = null;
			int curveId = -1;
			if (privateKey != null) {
				domain = privateKey.GetCurveParameters ();
				curveId = EcKey.CurveIdFromParameters (domain);
				// The scalar is left-padded to the curve's field size, so short big-integer
				// encodings keep a fixed width.
				key.privateScalar = CertificateKey.PadLeft (GetBytesOrNull (privateKey.GetPrivateValue ()), CertificateKey.GetFieldSize (curveId));
			}
			if (publicKey != null) {
				domain = publicKey.GetCurveParameters ();
				if (curveId == -1)
					curveId = EcKey.CurveIdFromParameters (domain);
				// Both affine coordinates are padded to the same field size as the scalar.
				key.publicX = CertificateKey.PadLeft (GetBytesOrNull (publicKey.GetPoint ().AffineX ()), CertificateKey.GetFieldSize (curveId));
				key.publicY = CertificateKey.PadLeft (GetBytesOrNull (publicKey.GetPoint ().AffineY ()), CertificateKey.GetFieldSize (curveId));
			}
			// PgpException 280 is thrown only when a domain was found but CurveIdFromParameters
			// did not recognise it.
			if (domain != null) {
				if (curveId == -1)
					throw new PgpException (280, "Error decoding key: Unsupported EC algorithm.");
				key.curveId = curveId;
			}
			return key;
		}

		public static object ToEdParametersObject (CertificateManager2 certificate) {
			EdPrivateKey privateKey = (EdPrivateKey)certificate.GetPrivateKey ();
			EdPublicKey publicKey = (EdPublicKey)certificate.GetPublicKey ();
			if (certificate.GetPrivateKeyRaw ().Length <= 0)
				publicKey = null;
			if (!certificate.HasPrivateKey ())
				privateKey = null;
			return BuildEdParameters (privateKey, publicKey);
		}

		/// <summary>
		/// The algorithm id from the private key wins, and the public key's is used only if no
		/// private key was given. It throws 280 only if GetAlgorithm returns -1.
		/// </summary>
		public static object BuildEdParameters (EdPrivateKey privateKey, EdPublicKey publicKey) {
			if (privateKey == null && publicKey == null)
				return null;
			CertificateKey key = new CertificateKey ();
			EdAlgorithm algorithm = null;
			int algorithmId = -1;
			if (privateKey != null) {
				algorithm = privateKey.GetAlgorithm ();
				algorithmId = algorithm.GetAlgorithm ();
				key.rawPrivateKey = privateKey.GetPublicData ();
			}
			if (publicKey != null) {
				algorithm = publicKey.GetAlgorithm ();
				if (algorithmId == -1)
					algorithmId = algorithm.GetAlgorithm ();
				key.rawPublicKey = publicKey.GetData ();
			}
			if (algorithmId == -1)
				throw new PgpException (280, "Error decoding key: Unsupported EdDSA algorithm.");
			key.curveId = algorithmId;
			return key;
		}

		/// <summary>
		/// Returns "" for a null certificate, for key algorithm ids other than 1 (RSA path) and 2
		/// (DSA path), or when no key parts are available.
		/// </summary>
		public static string ExportKeyXml (CertificateManager2 certificate, bool includePrivate) {
			if (certificate == null)
				return "";
			if (certificate.GetKeyAlgorithmId () == 1) {
				object rsa = ToRsaOrDsaParameters (certificate);
				if (rsa == null)
					return "";
				return RsaToXml ((RSAParameters)rsa, includePrivate);
			} else if (certificate.GetKeyAlgorithmId () == 2) {
				object dsa = ToDsaParametersObject (certificate);
				if (dsa == null)
					return "";
				return DsaToXml ((DSAParameters)dsa, includePrivate);
			}
			return "";
		}

		/// <summary>
		/// Parameters are normalised first. Private elements are written only with includePrivate,
		/// in the order P, Q, DP, DQ, InverseQ, D.
		/// </summary>
		public static string RsaToXml (RSAParameters parameters, bool includePrivate) {
			TextBuffer2 builder = new TextBuffer2 ();
			CryptoUtilities.NormalizeRsaParameters (ref parameters);
			builder.AppendText ("<RSAKeyValue>");
			AppendXmlElement (builder, "Modulus", parameters.Modulus);
			AppendXmlElement (builder, "Exponent", parameters.Exponent);
			if (includePrivate) {
				AppendXmlElement (builder, "P", parameters.P);
				AppendXmlElement (builder, "Q", parameters.Q);
				AppendXmlElement (builder, "DP", parameters.DP);
				AppendXmlElement (builder, "DQ", parameters.DQ);
				AppendXmlElement (builder, "InverseQ", parameters.InverseQ);
				AppendXmlElement (builder, "D", parameters.D);
			}
			builder.AppendText ("</RSAKeyValue>");
			return builder.ToText ();
		}

		/// <summary>
		/// Y and J are always written when present, and X only with includePrivate.
		/// </summary>
		public static string DsaToXml (DSAParameters parameters, bool includePrivate) {
			CryptoUtilities.NormalizeDsaParameters (ref parameters);
			TextBuffer2 builder = new TextBuffer2 ();
			builder.AppendText ("<DSAKeyValue>");
			AppendXmlElement (builder, "P", parameters.P);
			AppendXmlElement (builder, "Q", parameters.Q);
			AppendXmlElement (builder, "G", parameters.G);
			AppendXmlElement (builder, "Y", parameters.Y);
			AppendXmlElement (builder, "J", parameters.J);
			if (includePrivate)
				AppendXmlElement (builder, "X", parameters.X);
			builder.AppendText ("</DSAKeyValue>");
			return builder.ToText ();
		}

		/// <summary>
		/// Null or empty arrays produce no element at all, so the output has no empty tags such as
		/// &lt;J&gt;&lt;/J&gt;.
		/// </summary>
		private static void AppendXmlElement (TextBuffer2 builder, string name, byte[] data) {
			if (data == null || data.Length == 0)
				return;
			builder.AppendText ("<" + name + ">");
			builder.AppendText (StringHelper.ToText (StringHelper.EncodeBase64 (data, false)));
			builder.AppendText ("</" + name + ">");
		}

		/// <summary>
		/// Passes null through, so callers can fill optional parameter fields without checking
		/// first.
		/// </summary>
		private static byte[] GetBytesOrNull (BigIntegerValue value) {
			if (value == null)
				return null;
			return value.ToByteArray ();
		}

		/// <summary>
		/// Throws PgpException 303 if the file cannot be opened, and 305 on a read error or on
		/// fewer bytes than the size recorded for the path.
		/// </summary>
		public static byte[] ReadFileBytes (string path) {
			FileInputStream stream = null;
			byte[] data;
			int read, total;
			try {
				stream = new FileInputStream (path);
			} catch (IOException) {
				string message = "Could not open file (" + path + ").";
				throw new PgpException (303, message);
			}
			FilePath file = new FilePath (path);
			// The buffer is sized once from the file length, and the loop below fills it from
			// successive offsets.
			data = new byte[(int)file.SizeInBytes];
			read = 0;
			total = 0;
			try {
				// Read may return fewer bytes than asked for, so it is called again at the
				// advanced offset. Once the buffer is full the requested count is 0, and the zero
				// result ends the loop.
				while ((read = stream.Read (data, total, data.Length - total)) > 0 && total < data.Length)
					total += read;
			} catch (IOException) {
				throw new PgpException (305, "Could not read file contents (" + path + ").");
			} finally {
				// An IOException from the call in finally is swallowed, so it cannot replace the
				// result or an exception already being thrown.
				try {
					stream.ou ();
				} catch (IOException) { }
			}
			if (total < data.Length) {
				string message = "Could not read file contents: Reached unexpected EOF (" + path + ").";
				throw new PgpException (305, message);
			}
			return data;
		}

		/// <summary>
		/// Returns "" for null or empty input. Otherwise it hashes with the named algorithm and
		/// encodes the digest through StringHelper.EncodeByCode with code 8.
		/// </summary>
		public static string ComputeHashHex (string algorithm, byte[] data) {
			if (data == null || data.Length == 0)
				return "";
			byte[] hash = SecurityProvider.EmptyBytes;
			try {
				hash = CryptoUtilities.CreateHashAlgorithm (algorithm).ComputeHash (data);
			} catch (Exception) {
			}
			return StringHelper.GetString (StringHelper.EncodeByCode (8, hash, 0, hash.Length));
		}

		/// <summary>
		/// Input that matches PemRegex is reduced to group 9, the base64 body lines, before
		/// conversion. Anything else is returned unchanged.
		/// </summary>
		protected internal static byte[] NormalizePrivateKeyBytes (byte[] data) {
			MatchResult match = PemRegex.Match (StringHelper.ToText (data));
			if (!match.HasMatch ())
				return data;
			return EnsureLeadingZero (StringHelper.FromHexString (match.GetGroup (9)));
		}

		/// <summary>
		/// Data already recognised by IsBinaryEncoding is returned as is; other data goes through
		/// StringHelper.DecodeText with code 1.
		/// </summary>
		public static byte[] EnsureLeadingZero (byte[] data) {
			if (!StringHelper.IsBinaryEncoding (data))
				data = StringHelper.DecodeText (1, data);
			return data;
		}

		/// <summary>
		/// Uses the PBKDF1 path with no hash name, 0 iterations and no explicit IV.
		/// </summary>
		public static byte[] DecryptPemBlock (byte[] data, string password, string algorithm, byte[] salt, bool deriveIv) {
			return DecryptWithAlgorithm (data, password, algorithm, salt, deriveIv, null, 0, null);
		}

		/// <summary>
		/// A null algorithm or "none" (any case) returns the input untouched. Every other name is
		/// either mapped to a cipher below or rejected with PgpException 271.
		/// </summary>
		public static byte[] DecryptWithAlgorithm (byte[] data, string password, string algorithm, byte[] salt, bool deriveIv, string hashName, int iterations, byte[] explicitIv) {
			if (algorithm != null && !StringHelper.EqualsIgnoreCase (algorithm, "none")) {
				SymmetricAlgorithm cipher = null;
				byte[] key = null;
				byte[] derivedIv = null;
				string cipherName = "";
				int keyLength = 0;
				bool splitKey = false;
				PaddingMode padding = PaddingMode.None;
				// The three Triple-DES names are matched case-sensitively and use a 24-byte key.
				// Only DES-EDE3-CBC gets PKCS7 padding; the other two keep PaddingMode.None.
				if (algorithm.Equals ("DES-EDE3-CBC") || algorithm.Equals ("3des-cbc") || algorithm.Equals ("DES-EDE3-CFB")) {
					cipherName = "3des";
					keyLength = 24;
					if (algorithm.Equals ("DES-EDE3-CBC"))
						padding = PaddingMode.PKCS7;
				} else if (StringHelper.EqualsIgnoreCase (algorithm, "AES-128-CBC")) {
					cipherName = "aes";
					keyLength = AesBlockSize;
					padding = PaddingMode.PKCS7;
				} else if (StringHelper.EqualsIgnoreCase (algorithm, "AES-256-CBC")) {
					cipherName = "aes";
					keyLength = 32;
					padding = PaddingMode.PKCS7;
				} else if (StringHelper.EqualsIgnoreCase (algorithm, "DES-CBC") || StringHelper.EqualsIgnoreCase (algorithm, "RC2-CBC")) {
					cipherName = StringHelper.EqualsIgnoreCase (algorithm, "DES-CBC") ? "des" : "rc2";
					keyLength = AesBlockSize;
					padding = PaddingMode.PKCS7;
					splitKey = true;
				} else {
					string message = "Cannot open certificate store: Unknown algorithm identifer \"" + algorithm + "\".";
					throw new PgpException (271, message);
				}
				key = new byte[keyLength];
				if (deriveIv)
					derivedIv = new byte[8];
				try {
					cipher = CryptoUtilities.CreateSymmetricAlgorithm (cipherName);
				} catch (Exception ex) {
					throw new PgpException (271, PgpException.GetMessage (ex));
				}
				// The "CFB" suffix test is case-sensitive, so only DES-EDE3-CFB runs in CFB mode;
				// every other cipher uses CBC.
				CryptoUtilities.SetCipherMode (cipher, algorithm.EndsWith ("CFB", StringComparison.Ordinal) ? CipherMode.CFB : CipherMode.CBC);
				CryptoUtilities.SetPaddingMode (cipher, padding);
				try {
					byte[] saltBytes = salt;
					// A hash name containing "hmac" selects DeriveKeyCore with the caller's
					// iteration count and the full salt. Anything else, including null, takes the
					// PBKDF1 branch.
					if (!StringHelper.IsEmpty (hashName) && hashName.Contains ("hmac"))
						key = CryptoUtilities.DeriveKeyCore (iterations, hashName, StringHelper.GetBytes (password), saltBytes, key.Length);
					else {
						// This exception is raised inside the try, so the catch below rewraps it
						// as the "Could not decrypt data" 271 error.
						if (SecurityProvider.FipsCompliantEnabled)
							throw new PgpException (271, "PBKDF1 is not supported in FIPS approved mode");
						// PBKDF1 uses at most the first 8 salt bytes, while the full salt can
						// still serve as the IV further down.
						if (salt != null && salt.Length > 8)
							saltBytes = StringHelper.CopyRange (salt, 0, 8);
						Pbkdf1Deriver deriver = new Pbkdf1Deriver ();
						if (hashName != null)
							deriver.SetHashName (hashName);
						deriver.SetPassword (password);
						deriver.SetSalt (saltBytes);
						deriver.DeriveSplit (iterations, key, null, deriveIv);
					}
					// The IV is chosen in priority order: the split key for DES or RC2, then a
					// non-empty explicitIv, then the derived-IV buffer or the salt. For
					// AES-256-CBC without hashName, the PBKDF1 key has 32 bytes and the IV is the
					// whole salt.
					byte[] iv = deriveIv ? derivedIv : salt;
					if (explicitIv != null && explicitIv.Length != 0)
						iv = explicitIv;
					if (splitKey) {
						// For DES and RC2, bytes 8 to 15 of the 16 derived bytes become the IV and
						// bytes 0 to 7 the key, e.g. k0..k15 gives key k0..k7 and IV k8..k15.
						iv = StringHelper.CopyRange (key, 8, 8);
						key = StringHelper.CopyRange (key, 0, 8);
					}
					lock (LockObject) {
						data = cipher.CreateDecryptor (key, iv).TransformFinalBlock (data, 0, data.Length);
					}
				} catch (Exception ex) {
					// Any failure in derivation or decryption, such as a bad PKCS7 pad from a
					// wrong password, surfaces as PgpException 271 with the inner exception
					// attached.
					string message = "Cannot open certificate store: Could not decrypt data (" + PgpException.GetMessage (ex) + ").";
					throw new PgpException (ex, 271, message);
				}
			}
			return data;
		}

		/// <summary>
		/// An empty algorithm name selects Triple-DES in EncryptBlock, with no derived IV, so the
		/// salt itself is the IV.
		/// </summary>
		public static byte[] EncryptWithAlgorithm (byte[] data, string password, byte[] salt) {
			return EncryptBlock (data, password, "", salt, false, null, 0, null);
		}

		/// <summary>
		/// Supports only Triple-DES, with an empty name meaning Triple-DES, and AES-128/256. It
		/// always uses PKCS7 and PBKDF1, with no hmac path and no FIPS check.
		/// </summary>
		public static byte[] EncryptBlock (byte[] data, string password, string algorithm, byte[] salt, bool deriveIv, string hashName, int iterations, byte[] explicitIv) {
			SymmetricAlgorithm cipher = null;
			byte[] key = null;
			byte[] derivedIv = null;
			string cipherName = "";
			int keyLength = 0;
			if (StringHelper.IsEmpty (algorithm) || algorithm.Equals ("DES-EDE3-CBC") || algorithm.Equals ("3des-cbc") || algorithm.Equals ("DES-EDE3-CFB")) {
				cipherName = "3des";
				keyLength = 24;
			} else if (StringHelper.EqualsIgnoreCase (algorithm, "AES-128-CBC")) {
				cipherName = "aes";
				keyLength = AesBlockSize;
			} else if (StringHelper.EqualsIgnoreCase (algorithm, "AES-256-CBC")) {
				cipherName = "aes";
				keyLength = 32;
			} else {
				string message = "Cannot open certificate store: Unknown algorithm identifer \"" + algorithm + "\".";
				throw new PgpException (271, message);
			}
			key = new byte[keyLength];
			if (deriveIv)
				derivedIv = new byte[8];
			try {
				cipher = CryptoUtilities.CreateSymmetricAlgorithm (cipherName);
			} catch (Exception ex) {
				throw new PgpException (271, PgpException.GetMessage (ex));
			}
			CryptoUtilities.SetCipherMode (cipher, algorithm.EndsWith ("CFB", StringComparison.Ordinal) ? CipherMode.CFB : CipherMode.CBC);
			CryptoUtilities.SetPaddingMode (cipher, PaddingMode.PKCS7);
			try {
				Pbkdf1Deriver deriver = new Pbkdf1Deriver ();
				if (hashName != null)
					deriver.SetHashName (hashName);
				deriver.SetPassword (password);
				// As in decryption, only the first 8 salt bytes feed PBKDF1, so a salt written as
				// the IV still derives the same key on the way back.
				if (salt != null && salt.Length > 8)
					deriver.SetSalt (StringHelper.CopyRange (salt, 0, 8));
				else
					deriver.SetSalt (salt);
				deriver.DeriveSplit (iterations, key, null, deriveIv);
				byte[] iv = deriveIv ? derivedIv : salt;
				if (explicitIv != null && explicitIv.Length != 0)
					iv = explicitIv;
				data = cipher.CreateEncryptor (key, iv).TransformFinalBlock (data, 0, data.Length);
			} catch (Exception ex) {
				string message = "Could not encrypt data (" + PgpException.GetMessage (ex) + ").";
				throw new PgpException (271, message);
			}
			return data;
		}

		/// <summary>
		/// The 8 random bytes serve both as PBKDF1 salt and as the CBC IV. The DEK-Info header
		/// records them, and DecryptWithAlgorithm reads them back the same way.
		/// </summary>
		public static byte[] EncryptPemBlock (byte[] data, string label, string password) {
			byte[] salt = CryptoUtilities.GenerateRandomBytes (8);
			byte[] encrypted = EncryptWithAlgorithm (data, password, salt);
			string header = "Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC," + StringHelper.ToText (StringHelper.EncodeByCode (8, salt, true)) + "\r\n\r\n";
			return StringHelper.EncodeArmored (encrypted, label, 5, 64, header);
		}

		/// <summary>
		/// Only "aes256-cbc" (compared after invariant lower-casing) is supported. A null algorithm
		/// or "none" returns the data unchanged, and any other name throws 271.
		/// </summary>
		public static byte[] DecryptPkcs8Block (byte[] data, byte[] keyMaterial, string password, string algorithm) {
			if (algorithm != null && !StringHelper.EqualsIgnoreCase (algorithm, "none")) {
				algorithm = algorithm.ToLower (CultureInfo.InvariantCulture);
				SymmetricAlgorithm cipher = null;
				if (algorithm.Equals ("aes256-cbc")) {
					try {
						cipher = CryptoUtilities.CreateSymmetricAlgorithm ("aes");
					} catch (Exception ex) {
						throw new PgpException (271, PgpException.GetMessage (ex));
					}
					CryptoUtilities.SetCipherMode (cipher, CipherMode.CBC);
					try {
						byte[] key = new byte[32];
						byte[] iv = new byte[AesBlockSize];
						// With keyMaterial given, its first 32 bytes are the key and the next 16
						// the IV, so it must hold at least 48 bytes.
						if (keyMaterial != null) {
							SystemUtils.CopyElements (keyMaterial, 0, key, 0, 32);
							SystemUtils.CopyElements (keyMaterial, 32, iv, 0, AesBlockSize);
						} else {
							// Otherwise the 32-byte key is two SHA-1 digests: SHA1(00 00 00 00 ||
							// password) fills bytes 0 to 19, and the first 12 bytes of SHA1(00 00
							// 00 01 || password) fill bytes 20 to 31.
							byte[] passwordBytes = StringHelper.GetBytes (password);
							HashAlgorithm sha = CryptoUtilities.CreateHashAlgorithm ("SHA1");
							sha.TransformBlock (new byte[4], 0, 4, key, 0);
							sha.TransformFinalBlock (passwordBytes, 0, passwordBytes.Length);
							DictionaryHelper.Copy (CryptoUtilities.GetHashValue (sha), 0, key, 0, IvBlockBytes);
							// The hash object is reset before the second digest, so the counter-1
							// hash does not include the first round's input.
							sha.Initialize ();
							sha.TransformBlock (new byte[] { 0, 0, 0, 1 }, 0, 4, key, IvBlockBytes);
							sha.TransformFinalBlock (passwordBytes, 0, passwordBytes.Length);
							DictionaryHelper.Copy (CryptoUtilities.GetHashValue (sha), 0, key, IvBlockBytes, HeaderLengthOffset);
						}
						lock (LockObject) {
							data = cipher.CreateDecryptor (key, iv).TransformFinalBlock (data, 0, data.Length);
						}
					} catch (Exception ex) {
						string message = "Cannot open certificate store: Could not decrypt data (" + PgpException.GetMessage (ex) + ").";
						throw new PgpException (ex, 271, message);
					}
				} else {
					string message = "Cannot open certificate store: Unknown algorithm identifer \"" + algorithm + "\".";
					throw new PgpException (271, message);
				}
			}
			return data;
		}

		/// <summary>
		/// Wraps a PKCS#1 RSAPrivateKey (version 0) inside a PrivateKeyInfo tagged with the
		/// rsaEncryption OID. Every integer passes through ZeroPadIfHighBit, and OtherPrimeInfos is
		/// left out of the encoding.
		/// </summary>
		private static PrivateKeyInfo BuildRsaAlgorithmId (RSAParameters parameters) {
			RsaPrivateKey rsaKey = new RsaPrivateKey ();
			rsaKey.Version.Value = 0;
			rsaKey.Modulus.content = ZeroPadIfHighBit (parameters.Modulus);
			rsaKey.PublicExponent.content = ZeroPadIfHighBit (parameters.Exponent);
			rsaKey.PrivateExponent.content = ZeroPadIfHighBit (parameters.D);
			rsaKey.Prime1.content = ZeroPadIfHighBit (parameters.P);
			rsaKey.Prime2.content = ZeroPadIfHighBit (parameters.Q);
			rsaKey.Exponent1.content = ZeroPadIfHighBit (parameters.DP);
			rsaKey.Exponent2.content = ZeroPadIfHighBit (parameters.DQ);
			rsaKey.Coefficient.content = ZeroPadIfHighBit (parameters.InverseQ);
			rsaKey.OtherPrimeInfos.includeHeader = false;
			PrivateKeyInfo info = new PrivateKeyInfo ();
			info.Version.Value = 0;
			info.PrivateKeyAlgorithm.Algorithm.objectId = "1.2.840.113549.1.1.1";
			info.PrivateKey.content = rsaKey.GetEncoded ();
			info.Attributes.includeHeader = true;
			return info;
		}

		/// <summary>
		/// The DSA domain goes into the algorithm parameters as P, Q, G (First, Second, Third), and
		/// the private key octets hold only X encoded as an INTEGER.
		/// </summary>
		private static PrivateKeyInfo BuildDsaAlgorithmId (DSAParameters parameters) {
			IntegerTriple domain = new IntegerTriple ();
			domain.Third.content = ZeroPadIfHighBit (parameters.G);
			domain.First.content = ZeroPadIfHighBit (parameters.P);
			domain.Second.content = ZeroPadIfHighBit (parameters.Q);
			IntegerValue privateValue = new IntegerValue ();
			privateValue.content = ZeroPadIfHighBit (parameters.X);
			PrivateKeyInfo info = new PrivateKeyInfo ();
			info.Version.Value = 0;
			info.PrivateKeyAlgorithm.Algorithm.objectId = "1.2.840.10040.4.1";
			info.PrivateKeyAlgorithm.Parameters = domain;
			info.PrivateKey.content = privateValue.GetEncoded ();
			info.Attributes.includeHeader = true;
			return info;
		}

		private static PrivateKeyInfo BuildEcAlgorithmId (CertificateKey key) {
			PrivateKeyInfo info = new PrivateKeyInfo ();
			info.Version.Value = 0;
			// Edwards keys put the raw private key in an OCTET STRING with no algorithm
			// parameters. When a public key exists, the version becomes 1 and the key is appended
			// under tag 129 (context-specific [1]).
			if (key.IsEdwardsCurve ()) {
				BerCodec writer = new BerCodec ();
				writer.WriteOctetString (key.rawPrivateKey);
				info.PrivateKey.content = writer.GetEncodedBytes ();
				info.PrivateKeyAlgorithm.Algorithm.objectId = key.GetAlgorithmOid ();
				info.PrivateKeyAlgorithm.Parameters.includeHeader = false;
				info.Attributes.includeHeader = false;
				if (key.HasPublicKey ()) {
					info.Version.Value = 1;
					BerCodec publicWriter = new BerCodec ();
					publicWriter.WriteBytesWithTag (key.rawPublicKey, 129);
					info.trailingBytes = publicWriter.GetEncodedBytes ();
				}
			} else {
				// Other curves get an ECPrivateKey sequence: version 1, the padded scalar as an
				// OCTET STRING (tag 4), then [1] (161) holding the point from EncodePoint(false)
				// as a BIT STRING (tag 3).
				BerCodec writer = new BerCodec ();
				writer.BeginSequence ();
				writer.WriteInteger (1);
				byte[] privateValue = CertificateKey.PadLeft (key.privateScalar, CertificateKey.GetFieldSize (key.GetCurveId ()));
				writer.WriteBytesWithTag (privateValue, 4);
				byte[] publicPoint = key.EncodePoint (false);
				writer.BeginConstructed (161);
				writer.WriteUnsignedBytes (publicPoint, 3);
				writer.EndConstructed ();
				writer.EndSequence ();
				info.PrivateKey.content = writer.GetEncodedBytes ();
				Asn1ObjectId curveOid = new Asn1ObjectId ();
				curveOid.objectId = key.GetAlgorithmOid ();
				// The algorithm is id-ecPublicKey, and the named-curve OID goes into the
				// parameters.
				info.PrivateKeyAlgorithm.Algorithm.objectId = "1.2.840.10045.2.1";
				info.PrivateKeyAlgorithm.Parameters = curveOid;
				info.Attributes.includeHeader = true;
			}
			return info;
		}

		/// <summary>
		/// An empty algorithm defaults to "RSA". The issuer's key algorithm is checked first and
		/// the settings realm second, e.g. a null issuer with realm "EdDSA" gives "Ed25519". An
		/// explicit algorithm skips all of this.
		/// </summary>
		public static byte[] CreateKeyBytes (string subject, int serial, string password, int startOffset, int duration, CertificateManager2 issuer, SessionSettings settings, ObjectList extensions, int keyLength, string options, string algorithm) {
			if (StringHelper.IsEmpty (algorithm)) {
				algorithm = "RSA";
				if (issuer != null && issuer.GetKeyAlgorithmName ().Equals ("X957_DSA"))
					algorithm = "DSA";
				else if (issuer != null && issuer.GetKeyAlgorithmName ().Equals ("IdEcPublicKey"))
					algorithm = "ECDSA_P256";
				else if (issuer != null && issuer.GetKeyAlgorithmName ().Equals ("EdDSA"))
					algorithm = "Ed25519";
				else if (settings != null && settings.GetRealm ().Equals ("X957_DSA"))
					algorithm = "DSA";
				else if (settings != null && settings.GetRealm ().Equals ("IdEcPublicKey"))
					algorithm = "ECDSA_P256";
				else if (settings != null && settings.GetRealm ().Equals ("EdDSA"))
					algorithm = "Ed25519";
			}
			// One key container is created and used both to build the certificate and to package
			// it with the password, so both carry the same key.
			KeyContainer container = CreateKeyFromAlgorithm (algorithm, keyLength);
			return CreatePkcs12 (CreateCertificate (container, subject, serial, startOffset, duration, issuer, extensions, options), password, container, issuer);
		}
	}
}
