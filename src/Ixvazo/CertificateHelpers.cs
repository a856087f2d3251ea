/*
 * Reads fields from native certificate contexts, finds certificates in stores, opens stores from
 * byte blobs, builds Schannel credential handles and manages named keys in the software key
 * storage provider. Certificate fields are read by casting an IntPtr to a CERT_CONTEXT pointer and
 * following its pCertInfo member, and several getters return "" when either pointer is zero.
 * Distinguished names can be put in a fixed order with NormalizeDistinguishedName, and OIDs become
 * display names through GetAlgorithmName. The store openers retry with a second flag set, and with
 * a null password when an empty one fails, and throw NSSystemException only after every attempt
 * fails. Each key-storage method opens the provider itself, acts on one named key and releases its
 * handles in a finally block.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
	/// <summary>
	/// Holds no state: every member is static and works only on the pointers, handles and arrays
	/// passed to it.
	/// </summary>
	internal sealed class CertificateHelpers
	{
		/// <summary>
		/// Composite format with six slots: a two-digit number, an unpadded field, a four-digit
		/// number, then three two-digit numbers joined by colons. SystemInterop.FormatFileTime
		/// decides which date part fills each slot.
		/// </summary>
		internal const string DateFormat = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";

		/// <summary>
		/// Reads the signature algorithm OID as a null-terminated ANSI string and maps it through
		/// GetAlgorithmName, so an OID missing from that table comes back as its dotted text.
		/// </summary>
		internal unsafe static string GetSignatureAlgorithm(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			// A zero handle, or a context whose pCertInfo is zero, yields "" instead of an
			// exception.
			if ((long)context == 0L)
			{
				return "";
			}
			if ((long)context->pCertInfo == 0L)
			{
				return "";
			}
			return GetAlgorithmName(new string((sbyte*)context->pCertInfo->SignatureAlgorithm.pszObjId));
		}

		/// <summary>
		/// Builds uppercase hex by walking the serial bytes from the last stored byte to the first.
		/// Example: stored bytes 01 0A FF give "FF0A01". A zero-length serial gives "".
		/// FindCertificateByIssuerSerial builds the same text, so serial numbers passed to it must
		/// be in this form.
		/// </summary>
		internal unsafe static string GetSerialNumber(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			if ((long)context == 0L)
			{
				return "";
			}
			if ((long)context->pCertInfo == 0L)
			{
				return "";
			}
			string text = "";
			byte* serialBytes = (byte*)(void*)context->pCertInfo->SerialNumber.pbData;
			int index = context->pCertInfo->SerialNumber.cbData;
			while (index > 0)
			{
				// "X2" always writes two digits per byte, so zero bytes are kept: 0x05 becomes
				// "05", not "5".
				text += ((int)serialBytes[--index]).ToString("X2");
			}
			return text;
		}

		/// <summary>
		/// Stored values 0, 1 and 2 become "V1", "V2" and "V3". Any other value comes back as plain
		/// decimal digits, for example 3 gives "3".
		/// </summary>
		internal unsafe static string GetVersion(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			if ((long)context == 0L)
			{
				return "";
			}
			if ((long)context->pCertInfo == 0L)
			{
				return "";
			}
			string text;
			switch (context->pCertInfo->dwVersion)
			{
			default:
				text = context->pCertInfo->dwVersion.ToString();
				break;
			case 0u:
				text = "V1";
				break;
			case 1u:
				text = "V2";
				break;
			case 2u:
				text = "V3";
				break;
			}
			return text;
		}

		/// <summary>
		/// Same path as GetSignatureAlgorithm, but reads the OID of the subject public key
		/// algorithm.
		/// </summary>
		internal unsafe static string GetPublicKeyAlgorithm(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			if ((long)context == 0L)
			{
				return "";
			}
			if ((long)context->pCertInfo == 0L)
			{
				return "";
			}
			return GetAlgorithmName(new string((sbyte*)context->pCertInfo->SubjectPublicKeyInfo.Algorithm.pszObjId));
		}

		/// <summary>
		/// Reads neither pointer with a zero check, so the handle must be nonzero and carry parsed
		/// info. The 1001-char buffer is read back only when CertApi.S returns nonzero; otherwise
		/// the result is "".
		/// </summary>
		internal unsafe static string GetSubjectName(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			string text = "";
			char[] buffer = new char[1001];
			fixed (char* ptr = buffer)
			{
				if (CertApi.S(context->dwCertEncodingType, ref context->pCertInfo->Subject, 536870915u, ptr, buffer.Length) != 0)
				{
					// new string(char*) stops at the first zero char, so the text ends at the
					// buffer's first null.
					text = new string(ptr);
				}
			}
			return text;
		}

		/// <summary>
		/// Copies subject.cbData raw bytes of the subject blob into a new array. A zero-length blob
		/// gives an empty array. Like GetSubjectName, it needs a nonzero handle with parsed info.
		/// </summary>
		internal unsafe static byte[] GetSubjectBytes(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			CRYPT_BLOB subject = context->pCertInfo->Subject;
			byte[] subjectBytes = new byte[subject.cbData];
			System.Runtime.InteropServices.Marshal.Copy(subject.pbData, subjectBytes, 0, subjectBytes.Length);
			return subjectBytes;
		}

		/// <summary>
		/// Same as GetSubjectName, but renders the Issuer blob. FindCertificateByIssuerSerial
		/// renders issuers the same way, so text from here can be passed to it.
		/// </summary>
		internal unsafe static string GetIssuerName(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			string text = "";
			char[] buffer = new char[1001];
			fixed (char* ptr = buffer)
			{
				if (CertApi.S(context->dwCertEncodingType, ref context->pCertInfo->Issuer, 536870915u, ptr, buffer.Length) != 0)
				{
					text = new string(ptr);
				}
			}
			return text;
		}

		/// <summary>
		/// Raw copy of the issuer blob, with the same precondition as GetSubjectBytes.
		/// </summary>
		internal unsafe static byte[] GetIssuerBytes(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			CRYPT_BLOB issuer = context->pCertInfo->Issuer;
			byte[] issuerBytes = new byte[issuer.cbData];
			System.Runtime.InteropServices.Marshal.Copy(issuer.pbData, issuerBytes, 0, issuerBytes.Length);
			return issuerBytes;
		}

		/// <summary>
		/// Formats the NotBefore time with DateFormat. Zero pointers give "".
		/// </summary>
		internal unsafe static string GetNotBeforeText(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			if ((long)context == 0L)
			{
				return "";
			}
			if ((long)context->pCertInfo == 0L)
			{
				return "";
			}
			return SystemInterop.FormatFileTime(context->pCertInfo->NotBefore, DateFormat);
		}

		/// <summary>
		/// Formats the NotAfter time with DateFormat. Zero pointers give "".
		/// </summary>
		internal unsafe static string GetNotAfterText(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			if ((long)context == 0L)
			{
				return "";
			}
			if ((long)context->pCertInfo == 0L)
			{
				return "";
			}
			return SystemInterop.FormatFileTime(context->pCertInfo->NotAfter, DateFormat);
		}

		/// <summary>
		/// Copies cbCertEncoded bytes starting at pbCertEncoded. A zero handle returns an empty
		/// array, never null. FindCertificateByThumbprint hashes this output.
		/// </summary>
		internal unsafe static byte[] GetCertificateBytes(IntPtr certificate)
		{
			CERT_CONTEXT* certContext = (CERT_CONTEXT*)(void*)certificate;
			byte[] encoded = new byte[0];
			if ((long)certContext != 0L)
			{
				encoded = new byte[certContext->cbCertEncoded];
				fixed (byte* destination = encoded)
				{
					SystemInterop.MoveMemory(destination, certContext->pbCertEncoded, encoded.Length);
				}
			}
			return encoded;
		}

		/// <summary>
		/// The disposition value goes to CertApi.bS unchanged. A false result throws, and the
		/// message carries the text for the last error code.
		/// </summary>
		internal unsafe static void AddCertificateToStore(IntPtr store, IntPtr certificate, int disposition)
		{
			CERT_CONTEXT* pCertContext = (CERT_CONTEXT*)(void*)certificate;
			if (!CertApi.bS(store, pCertContext, disposition, null))
			{
				throw new NSSystemException("Can't add certificate to store: " + QosInterop.FormatErrorMessage(QosInterop.GetLastErrorCode()));
			}
		}

		/// <summary>
		/// The incoming certificate value is the starting value of ppcert. Only after a successful
		/// call is certificate overwritten with whatever ppcert then holds. The encoded array is
		/// pinned just for the call.
		/// </summary>
		internal unsafe static void ImportEncodedCertificate(IntPtr store, byte[] encoded, int disposition, ref IntPtr certificate)
		{
			CERT_CONTEXT* ppcert = (CERT_CONTEXT*)(void*)certificate;
			fixed (byte* ptr = encoded)
			{
				if (!CertApi.E(store, 65537, ptr, encoded.Length, disposition, ref ppcert))
				{
					throw new NSSystemException("Can't add certificate to store.");
				}
			}
			certificate = (IntPtr)ppcert;
		}

		/// <summary>
		/// Splits distinguished-name text into tokens. The input is trimmed first. The result is
		/// null when nothing is left, "=" or ",", a double-quoted run with both quotes kept, or an
		/// unquoted run up to the next unescaped ',' or '='. The returned text is cut from the
		/// front of input.
		/// </summary>
		private static string NextToken(ref string input)
		{
			input = input.Trim();
			if (input.Length == 0)
			{
				return null;
			}
			if (input[0] == '=' || input[0] == ',')
			{
				string result = input.Substring(0, 1);
				input = input.Substring(1);
				return result;
			}
			if (input[0] == '"')
			{
				for (int i = 1; i < input.Length; i++)
				{
					// A backslash skips the next char, so an escaped quote does not close the
					// string and the backslash stays in the token.
					if (input[i] == '\\')
					{
						i++;
					}
					else if (input[i] == '"')
					{
						string result2 = input.Substring(0, i + 1);
						input = input.Substring(i + 1);
						return result2;
					}
				}
				// An unclosed quote returns null and leaves input as trimmed, which makes the
				// caller's "=" check fail.
				return null;
			}
			for (int j = 0; j < input.Length; j++)
			{
				// Same escape rule outside quotes: "a\,b" stays one token, backslash included.
				if (input[j] == '\\')
				{
					j++;
				}
				else if (input[j] == ',' || input[j] == '=')
				{
					string result3 = input.Substring(0, j);
					input = input.Substring(j);
					return result3;
				}
			}
			// No separator found, so the rest of the input is the last token and input becomes "".
			string result4 = input;
			input = "";
			return result4;
		}

		/// <summary>
		/// Parses "key=value" pairs separated by commas and uppercases the keys. It renames some
		/// aliases, decodes values written as '#' plus hex, sorts the pairs ordinally by key and
		/// then by value, and joins them with "," and no spaces. Example: "o=Acme,CN=Bob" becomes
		/// "CN=Bob,O=Acme". The result does not depend on input order, so two spellings of the same
		/// name can be compared as strings.
		/// </summary>
		internal static string NormalizeDistinguishedName(string name)
		{
			string text = "";
			try
			{
				ArrayList keys = new ArrayList();
				ArrayList values = new ArrayList();
				string remaining = name;
				string key;
				string value;
				while (remaining.Length > 0)
				{
					key = NextToken(ref remaining);
					// A key that is not followed by "=" ends the parse, and the input is returned
					// as given.
					if (NextToken(ref remaining) != "=")
					{
						return name;
					}
					// A missing value gives a null token. It is stored here, later throws in
					// StartsWith, and is caught, so "CN=" returns the input unchanged.
					value = NextToken(ref remaining);
					keys.Add(key.ToUpper());
					values.Add(value);
					// The parse ends only when no token is left and the text is used up. Anything
					// other than "," between pairs returns the input unchanged.
					string separator = NextToken(ref remaining);
					if (separator == null && remaining.Length == 0)
					{
						break;
					}
					if (separator != ",")
					{
						return name;
					}
				}
				for (int i = 0; i < keys.Count; i++)
				{
					// currentKey keeps the uppercased spelling, so the alias tests below compare
					// against the parsed key and not the renamed one. The "OID." and UID tests
					// update currentKey, so "OID.0.9.2342.19200300.100.1.1" first loses its prefix
					// and then becomes "UID".
					string currentKey = (string)keys[i];
					if (currentKey.Equals("S"))
					{
						keys[i] = "ST";
					}
					if (currentKey.Equals("EMAIL"))
					{
						keys[i] = "E";
					}
					if (currentKey.Equals("EMAILADDRESS"))
					{
						keys[i] = "E";
					}
					if (currentKey.Equals("TITLE"))
					{
						keys[i] = "T";
					}
					if (currentKey.StartsWith("OID.", StringComparison.Ordinal))
					{
						currentKey = currentKey.Substring(4);
						keys[i] = currentKey;
					}
					if (currentKey.StartsWith("0.9.2342.19200300.100.1.1", StringComparison.Ordinal))
					{
						currentKey = "UID";
						keys[i] = currentKey;
					}
					string currentValue = (string)values[i];
					// Values without a leading '#' are kept verbatim, including any quotes and
					// backslashes.
					if (!currentValue.StartsWith("#", StringComparison.Ordinal))
					{
						continue;
					}
					// The hex layout is "#TTLL..": TT is a tag byte, LL is a one-byte length (0 to
					// 255) that sizes the array, and the rest are content bytes. Example:
					// "#0C03414243" gives tag 12, length 3 and bytes 41 42 43, which decode to
					// "ABC". Odd-length hex, bad digits or more content than LL all throw, and the
					// catch below returns the input unchanged.
					byte tag = Convert.ToByte(currentValue.Substring(1, 2), 16);
					byte[] content = new byte[Convert.ToByte(currentValue.Substring(3, 2), 16)];
					int count = 0;
					for (int j = 5; j < currentValue.Length; j += 2)
					{
						byte b = Convert.ToByte(currentValue.Substring(j, 2), 16);
						content[count] = b;
						count++;
					}
					// Tag 12 is decoded as UTF-8 and tag 30 as big-endian UTF-16. Any other tag
					// uses the process default Encoding.
					if (tag == 12)
					{
						currentValue = Encoding.UTF8.GetString(content);
					}
					else if (tag == 30)
					{
						currentValue = Encoding.BigEndianUnicode.GetString(content);
					}
					else
					{
						currentValue = Encoding.Default.GetString(content);
					}
					values[i] = currentValue;
				}
				// Bubble sort: each outer pass moves the smallest remaining pair down to index k
				// by swapping neighbours from the end. Keys and values are swapped together so
				// pairs stay aligned. Equal keys are ordered by value, so duplicate keys stay as
				// separate adjacent entries.
				for (int k = 0; k < keys.Count; k++)
				{
					for (int index = keys.Count - 1; index > k; index--)
					{
						key = (string)keys[index - 1];
						string nextKey = (string)keys[index];
						value = (string)values[index - 1];
						string nextValue = (string)values[index];
						if (string.CompareOrdinal(key, nextKey) > 0 || (string.CompareOrdinal(key, nextKey) == 0 && string.CompareOrdinal(value, nextValue) > 0))
						{
							keys[index - 1] = nextKey;
							values[index - 1] = nextValue;
							keys[index] = key;
							values[index] = value;
						}
					}
				}
				// Joins the pairs with a bare "," and never with ", ".
				for (int l = 0; l < keys.Count; l++)
				{
					if (text.Length > 0)
					{
						text += ",";
					}
					text = text + keys[l] + "=" + values[l];
				}
			}
			catch
			{
				// Any exception in parsing or decoding yields the input unchanged. A caller cannot
				// tell this apart from input that was already normalized.
				text = name;
			}
			return text;
		}

		/// <summary>
		/// Walks the store by passing each returned context back as the previous one. Each issuer
		/// is rendered as in GetIssuerName, and each serial is hex-encoded as in GetSerialNumber.
		/// Both comparisons are ordinal and case-sensitive, so serialNumber must be uppercase hex
		/// in reversed byte order. The first match is returned; if none matches, the method throws.
		/// </summary>
		internal unsafe static IntPtr FindCertificateByIssuerSerial(IntPtr store, string issuer, string serialNumber)
		{
			CERT_CONTEXT* pCertContext = null;
			CERT_CONTEXT* ppCertContext = pCertContext;
			// The loop ends when the call returns zero. That leaves pCertContext zero, so the
			// check after the loop throws.
			while ((long)(pCertContext = CertApi.C(store, 65537, 0, 0, IntPtr.Zero, ppCertContext)) != 0L)
			{
				string issuerName = "";
				char[] buffer = new char[1001];
				fixed (char* ptr = buffer)
				{
					if (CertApi.S(pCertContext->dwCertEncodingType, ref pCertContext->pCertInfo->Issuer, 536870915u, ptr, buffer.Length) != 0)
					{
						issuerName = new string(ptr);
					}
				}
				string serial = "";
				byte* serialBytes = (byte*)(void*)pCertContext->pCertInfo->SerialNumber.pbData;
				int index = pCertContext->pCertInfo->SerialNumber.cbData;
				while (index > 0)
				{
					serial += ((int)serialBytes[--index]).ToString("X2");
				}
				if (issuerName.Equals(issuer) && serial.Equals(serialNumber))
				{
					// Breaking here keeps pCertContext on the match. It is not advanced into
					// ppCertContext, so the matched context is what gets returned.
					break;
				}
				ppCertContext = pCertContext;
			}
			if ((long)pCertContext == 0L)
			{
				throw new NSSystemException("Cannot find specified certificate.");
			}
			return (IntPtr)pCertContext;
		}

		/// <summary>
		/// The thumbprint length picks the path. A 16- or 20-byte thumbprint goes to a single
		/// search call with a hash blob; a 32-byte thumbprint is compared against a SHA-256 of
		/// every certificate's encoded bytes. Any other length throws before the store is read.
		/// </summary>
		internal unsafe static IntPtr FindCertificateByThumbprint(IntPtr store, byte[] thumbprint)
		{
			CERT_CONTEXT* ppCertContext = null;
			if (thumbprint.Length != 16 && thumbprint.Length != 20)
			{
				if (thumbprint.Length != 32)
				{
					throw new NSSystemException("Unsupported thumbprint hash algorithm.");
				}
				CERT_CONTEXT* pCertContext = ppCertContext;
				HashAlgorithm hashAlgorithm = HashAlgorithm.Create("SHA256");
				while ((long)(ppCertContext = CertApi.C(store, 65537, 0, 0, IntPtr.Zero, pCertContext)) != 0L)
				{
					// The full store is hashed one certificate at a time until a match, so cost
					// grows with store size.
					byte[] hash = hashAlgorithm.ComputeHash(GetCertificateBytes((IntPtr)ppCertContext));
					int i;
					// The empty loop counts matching leading bytes. Only i equal to 32 means a
					// full match. A SHA-256 hash is 32 bytes, so hash[i] stays in range.
					for (i = 0; i < thumbprint.Length && thumbprint[i] == hash[i]; i++)
					{
					}
					if (i == thumbprint.Length)
					{
						break;
					}
					pCertContext = ppCertContext;
				}
			}
			else
			{
				// A 20-byte thumbprint selects find type 65536; a 16-byte one selects 262144.
				int findType = ((thumbprint.Length == 20) ? 65536 : 262144);
				// The blob points into the pinned thumbprint, and that pointer is valid only
				// inside this fixed block, which covers the one search call.
				fixed (byte* ptr = thumbprint)
				{
					CRYPT_BLOB hashBlob;
					hashBlob.cbData = thumbprint.Length;
					hashBlob.pbData = (IntPtr)ptr;
					ppCertContext = CertApi.C(store, 65537, 0, findType, (IntPtr)(&hashBlob), null);
				}
			}
			// Both paths end here: no match leaves the pointer zero and throws.
			if ((long)ppCertContext == 0L)
			{
				throw new NSSystemException("Cannot find specified certificate.");
			}
			return (IntPtr)ppCertContext;
		}

		/// <summary>
		/// Copies PublicKey.cbData bytes of the key blob. A zero length gives an empty array.
		/// </summary>
		internal unsafe static byte[] GetPublicKeyBytes(CERT_PUBLIC_KEY_INFO keyInfo)
		{
			byte[] publicKey = new byte[keyInfo.PublicKey.cbData];
			fixed (byte* destination = publicKey)
			{
				SystemInterop.MoveMemory(destination, keyInfo.PublicKey.pbData, publicKey.Length);
			}
			return publicKey;
		}

		/// <summary>
		/// Copies the algorithm's Parameters blob the same way; an absent blob with cbData 0 gives
		/// an empty array.
		/// </summary>
		internal unsafe static byte[] GetPublicKeyParameters(CERT_PUBLIC_KEY_INFO keyInfo)
		{
			byte[] parameters = new byte[keyInfo.Algorithm.Parameters.cbData];
			fixed (byte* destination = parameters)
			{
				SystemInterop.MoveMemory(destination, (byte*)(void*)keyInfo.Algorithm.Parameters.pbData, parameters.Length);
			}
			return parameters;
		}

		/// <summary>
		/// Iterates the extension array by pointer. A zero extension returns rgExtension, the first
		/// element. A nonzero one returns the next element, one CERT_EXTENSION further on. There is
		/// no bound check, so callers must stop after GetExtensionCount steps. Example: with 3
		/// extensions, the calls return elements 0, 1 and 2, and a fourth call would point past the
		/// array.
		/// </summary>
		internal unsafe static IntPtr GetNextExtension(IntPtr certificate, IntPtr extension)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			CERT_EXTENSION* ptr = (CERT_EXTENSION*)(void*)extension;
			if ((long)ptr != 0L)
			{
				ptr++;
				return (IntPtr)ptr;
			}
			if ((long)context != 0L && (long)context->pCertInfo != 0L)
			{
				return (IntPtr)context->pCertInfo->rgExtension;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Returns cExtension, or 0 when either pointer is zero, so it is safe to loop to this
		/// count.
		/// </summary>
		internal unsafe static int GetExtensionCount(IntPtr certificate)
		{
			CERT_CONTEXT* context = (CERT_CONTEXT*)(void*)certificate;
			if ((long)context != 0L && (long)context->pCertInfo != 0L)
			{
				return (int)context->pCertInfo->cExtension;
			}
			return 0;
		}

		/// <summary>
		/// Reads the OID as a null-terminated ANSI string. The pointer must be an element returned
		/// by GetNextExtension.
		/// </summary>
		internal unsafe static string GetExtensionOid(IntPtr extension)
		{
			CERT_EXTENSION* ext = (CERT_EXTENSION*)(void*)extension;
			return new string((sbyte*)ext->pszObjId);
		}

		internal unsafe static bool IsExtensionCritical(IntPtr extension)
		{
			CERT_EXTENSION* ext = (CERT_EXTENSION*)(void*)extension;
			return ext->fCritical;
		}

		/// <summary>
		/// Asks CertApi.bX for the value 2 into a 1000-byte buffer. A false result gives "". On
		/// success the buffer is read as a ProviderInfo and its l member is returned as a string.
		/// </summary>
		internal unsafe static string GetKeyContainerName(IntPtr certificate)
		{
			int pcbData = 1000;
			byte[] buffer = new byte[pcbData];
			fixed (byte* ptr = buffer)
			{
				if (!CertApi.bX((CERT_CONTEXT*)(void*)certificate, 2, (IntPtr)ptr, ref pcbData))
				{
					return "";
				}
				ProviderInfo* providerInfo = (ProviderInfo*)ptr;
				return new string(providerInfo->l);
			}
		}

		/// <summary>
		/// Each pass restarts the search with a null previous context and hands every context found
		/// to CertApi.B. For each, it reads ProviderInfo into a 512-byte buffer. Only when that
		/// read succeeds does it call CryptAcquireContext with that info and the 0x10 bit ORed into
		/// the last argument. The result of CryptAcquireContext is not checked.
		/// </summary>
		internal unsafe static void DeleteKeyContainers(IntPtr store)
		{
			CERT_CONTEXT* pCertContext = null;
			int encodingType = 65537;
			while ((long)(pCertContext = CertApi.C(store, encodingType, 0, 0, IntPtr.Zero, null)) != 0L)
			{
				int pcbData = 512;
				byte[] infoBuffer = new byte[pcbData];
				IntPtr provider = IntPtr.Zero;
				fixed (byte* infoPtr = infoBuffer)
				{
					ProviderInfo* providerInfo = (ProviderInfo*)infoPtr;
					if (CertApi.by(pCertContext, 2, providerInfo, ref pcbData))
					{
						WinSSL.CryptAcquireContext(ref provider, new string(providerInfo->l), new string(providerInfo->r), providerInfo->x, providerInfo->bia | 0x10u);
					}
				}
				CertApi.B(pCertContext);
			}
		}

		/// <summary>
		/// Asks CertApi.bX for the value 11 into a 1000-byte buffer. A false result gives "". A
		/// nonzero reported size makes the buffer read as a null-terminated UTF-16 string.
		/// </summary>
		internal unsafe static string GetFriendlyName(IntPtr certificate)
		{
			string text = "";
			int pcbData = 1000;
			byte[] buffer = new byte[pcbData];
			fixed (byte* ptr = buffer)
			{
				if (!CertApi.bX((CERT_CONTEXT*)(void*)certificate, 11, (IntPtr)ptr, ref pcbData))
				{
					return "";
				}
				if (pcbData > 0)
				{
					text = new string((char*)ptr);
				}
			}
			return text;
		}

		/// <summary>
		/// The blob points into the pinned data only for the CertOpenStore call. A zero store
		/// throws with the last error message.
		/// </summary>
		internal unsafe static IntPtr OpenPkcs7Store(byte[] data)
		{
			IntPtr store;
			fixed (byte* value = data)
			{
				CRYPT_BLOB pvPara;
				pvPara.cbData = data.Length;
				pvPara.pbData = (IntPtr)value;
				store = WinSSL.CertOpenStore(5, 65537, IntPtr.Zero, 0, pvPara);
			}
			if (store == IntPtr.Zero)
			{
				throw new NSSystemException("Cannot open P7B certificate store: " + QosInterop.GetLastErrorMessage());
			}
			return store;
		}

		/// <summary>
		/// Pins data only while OpenStoreWithFallback runs and passes the persistKey choice
		/// through.
		/// </summary>
		internal unsafe static IntPtr OpenStoreFromBytes(byte[] data, string password, bool persistKey)
		{
			IntPtr result;
			fixed (byte* value = data)
			{
				CRYPT_BLOB pvPara;
				pvPara.cbData = data.Length;
				pvPara.pbData = (IntPtr)value;
				result = OpenStoreWithFallback(pvPara, password, persistKey);
			}
			return result;
		}

		/// <summary>
		/// Same as OpenStoreFromBytes with persistKey true, for callers that already hold a blob.
		/// </summary>
		internal static IntPtr OpenStore(CRYPT_BLOB data, string password)
		{
			return OpenStoreWithFallback(data, password, true);
		}

		/// <summary>
		/// Tries flag set 1 and then 33, each ORed with 32768 when persistKey is false, and stops
		/// at the first nonzero store. For an empty password each failed attempt is retried with
		/// null, so the order is (1,""), (1,null), (33,""), (33,null). A null or non-empty password
		/// gets only two attempts. It throws only after all attempts fail.
		/// </summary>
		internal unsafe static IntPtr OpenStoreWithFallback(CRYPT_BLOB data, string password, bool persistKey)
		{
			uint noPersist = (persistKey ? 0u : 32768u);
			uint[] flags = new uint[2] { 1u | noPersist, 33u | noPersist };
			IntPtr store = IntPtr.Zero;
			for (int i = 0; store == IntPtr.Zero && i < flags.Length; i++)
			{
				// &data is the address of this method's own copy of the blob, valid for each call
				// made here.
				store = CertApi.w(&data, password, flags[i]);
				if (password != null && password.Length == 0 && store == IntPtr.Zero)
				{
					store = CertApi.w(&data, (string)null, flags[i]);
				}
			}
			if (store == IntPtr.Zero)
			{
				throw new NSSystemException("Cannot open certificate store: " + QosInterop.GetLastErrorMessage());
			}
			return store;
		}

		/// <summary>
		/// Same fallback as OpenStoreWithFallback, but the caller chooses the extra bits to OR in.
		/// The data array stays pinned for every attempt.
		/// </summary>
		internal unsafe static IntPtr OpenStoreWithFlags(byte[] data, string password, uint extraFlags)
		{
			IntPtr result = IntPtr.Zero;
			fixed (byte* ptr = data)
			{
				CRYPT_BLOB blob;
				blob.cbData = data.Length;
				blob.pbData = (IntPtr)ptr;
				uint[] flags = new uint[2] { 1u | extraFlags, 33u | extraFlags };
				for (int i = 0; result == IntPtr.Zero && i < flags.Length; i++)
				{
					result = CertApi.w(&blob, password, flags[i]);
					if (password != null && password.Length == 0 && result == IntPtr.Zero)
					{
						result = CertApi.w(&blob, (string)null, flags[i]);
					}
				}
				if (result == IntPtr.Zero)
				{
					throw new NSSystemException("Cannot open certificate store: " + QosInterop.GetLastErrorMessage());
				}
				return result;
			}
		}

		/// <summary>
		/// Fills the credential structure, frees any handle passed in, attaches the certificate and
		/// the algorithm list, then calls AcquireCredentialsHandle for packageName. Returns the new
		/// handle, or frees it and throws on a nonzero status. The passed-in credentials handle is
		/// freed here, so the caller must switch to the returned handle.
		/// </summary>
		internal unsafe static SecHandle AcquireCredentials(int enabledProtocols, bool isClient, bool bothDirections, bool useDefaultCredentials, int minimumCipherStrength, string supportedAlgorithms, string packageName, IntPtr certificate, SecHandle credentials)
		{
			ulong ptsTimeStamp = 0uL;
			ChainInfo credentialData = default(ChainInfo);
			credentialData.Elements = null;
			credentialData.ChainFlags = 0u;
			credentialData.Handle = 0u;
			credentialData.ElementCount = 0u;
			credentialData.ErrorCode = 0;
			credentialData.PolicyFlags = 0u;
			credentialData.Buffer = null;
			credentialData.ChainContexts = null;
			credentialData.Lengths = null;
			credentialData.Reserved2 = 0u;
			// Depth receives enabledProtocols and Status receives minimumCipherStrength, both
			// unchanged. The other fields start at zero or null.
			credentialData.ChainCount = 4u;
			credentialData.Depth = enabledProtocols;
			// A client gives 2. A server gives 1, or 3 when bothDirections is true.
			int credentialUse = 2;
			if (!isClient)
			{
				credentialUse = ((!bothDirections) ? 1 : 3);
			}
			// Reserved1 gains 16 without default credentials and 64 with them. Client use also
			// adds 8, so a client without defaults ends with 24.
			if (!useDefaultCredentials)
			{
				credentialData.Reserved1 |= 16u;
			}
			else
			{
				credentialData.Reserved1 |= 64u;
			}
			if (credentialUse == 2)
			{
				credentialData.Reserved1 |= 8u;
			}
			credentialData.Status = minimumCipherStrength;
			if (credentials != null)
			{
				SecurityBase.FreeCredentialsHandle(credentials);
				credentials = null;
			}
			// paCred is the address of a local pointer, so ChainContexts refers to a one-element
			// array on this method's stack. It stays valid through the AcquireCredentialsHandle
			// call below. ChainFlags 1 is set with it.
			if (certificate != IntPtr.Zero)
			{
				CERT_CONTEXT* pCertContext = (CERT_CONTEXT*)(void*)certificate;
				CERT_CONTEXT** paCred = &pCertContext;
				if (*(nint*)paCred != unchecked((nint)0uL))
				{
					credentialData.ChainFlags = 1u;
					credentialData.ChainContexts = paCred;
				}
			}
			System.Runtime.InteropServices.GCHandle idsHandle = default(System.Runtime.InteropServices.GCHandle);
			string text = supportedAlgorithms;
			// "" or "*" sends no list. If the string contains "CALG_" in any case, every part is
			// looked up by name and unknown names are dropped. Otherwise every part must be hex,
			// with an optional "0x", or uint.Parse throws. Example: "CALG_AES_128;CALG_SHA_256"
			// gives 26126 and 32780, and "0x660E;8004" gives 0x660E and 0x8004.
			if (text.Length > 0 && !text.Equals("*"))
			{
				string[] parts = text.Split(';');
				ArrayList algorithmList = new ArrayList();
				bool byName = text.ToUpper().IndexOf("CALG_", StringComparison.Ordinal) >= 0;
				string[] array = parts;
				foreach (string part in array)
				{
					if (!byName)
					{
						algorithmList.Add(uint.Parse(part.StartsWith("0x", StringComparison.Ordinal) ? part.Substring(2) : part, NumberStyles.HexNumber));
						continue;
					}
					uint algorithmId = 0u;
					if (TryGetAlgorithmId(part.Trim().ToUpper(), ref algorithmId))
					{
						algorithmList.Add(algorithmId);
					}
				}
				uint[] algorithmIds = (uint[])algorithmList.ToArray(typeof(uint));
				credentialData.ElementCount = (uint)algorithmIds.Length;
				// Pinning keeps Lengths pointing at the id array during the call. The finally
				// block unpins it whether the call succeeds or throws.
				idsHandle = System.Runtime.InteropServices.GCHandle.Alloc(algorithmIds, System.Runtime.InteropServices.GCHandleType.Pinned);
				credentialData.Lengths = (uint*)(void*)idsHandle.AddrOfPinnedObject();
			}
			credentials = new SecHandle();
			int status;
			try
			{
				status = SecurityBase.AcquireCredentialsHandle(null, packageName, credentialUse, null, (void*)(&credentialData), 0u, 0u, credentials, (void*)(&ptsTimeStamp));
			}
			finally
			{
				if (idsHandle.IsAllocated)
				{
					idsHandle.Free();
				}
			}
			// A failed acquire frees the new handle before throwing, so no handle leaves this
			// method on error.
			if (status != 0)
			{
				if (credentials != null)
				{
					SecurityBase.FreeCredentialsHandle(credentials);
					credentials = null;
				}
				throw new NSSystemException("Could not acquire security credentials: " + QosInterop.FormatErrorMessage(status));
			}
			return credentials;
		}

		/// <summary>
		/// Each test is an exact ordinal comparison with no trimming. For example,
		/// "1.2.840.113549.1.1.11" matches only its own entry and not the shorter
		/// "1.2.840.113549.1.1".
		/// </summary>
		internal static string GetAlgorithmName(string oid)
		{
			if (oid.Equals("1.2.840.113549"))
			{
				return "RSA";
			}
			if (oid.Equals("1.2.840.113549.1"))
			{
				return "PKCS";
			}
			if (oid.Equals("1.2.840.113549.2"))
			{
				return "RSA_HASH";
			}
			if (oid.Equals("1.2.840.113549.3"))
			{
				return "RSA_ENCRYPT";
			}
			if (oid.Equals("1.2.840.113549.1.1"))
			{
				return "PKCS_1";
			}
			if (oid.Equals("1.2.840.113549.1.2"))
			{
				return "PKCS_2";
			}
			if (oid.Equals("1.2.840.113549.1.3"))
			{
				return "PKCS_3";
			}
			if (oid.Equals("1.2.840.113549.1.4"))
			{
				return "PKCS_4";
			}
			if (oid.Equals("1.2.840.113549.1.5"))
			{
				return "PKCS_5";
			}
			if (oid.Equals("1.2.840.113549.1.6"))
			{
				return "PKCS_6";
			}
			if (oid.Equals("1.2.840.113549.1.7"))
			{
				return "PKCS_7";
			}
			if (oid.Equals("1.2.840.113549.1.8"))
			{
				return "PKCS_8";
			}
			if (oid.Equals("1.2.840.113549.1.9"))
			{
				return "PKCS_9";
			}
			if (oid.Equals("1.2.840.113549.1.10"))
			{
				return "PKCS_10";
			}
			if (oid.Equals("1.2.840.113549.1.12"))
			{
				return "PKCS_12";
			}
			if (oid.Equals("1.2.840.113549.1.1.2"))
			{
				return "RSA_MD2";
			}
			if (oid.Equals("1.2.840.113549.1.1.3"))
			{
				return "RSA_MD4";
			}
			if (oid.Equals("1.2.840.113549.1.1.4"))
			{
				return "RSA_MD5";
			}
			if (oid.Equals("1.2.840.113549.1.1.1"))
			{
				return "RSA_RSA";
			}
			if (oid.Equals("1.2.840.113549.1.1.5"))
			{
				return "RSA_SHA1RSA";
			}
			if (oid.Equals("1.2.840.113549.1.1.6"))
			{
				return "RSA_SETOAEP_RSA";
			}
			if (oid.Equals("1.2.840.113549.1.1.11"))
			{
				return "RSA_SHA256RSA";
			}
			if (oid.Equals("1.2.840.113549.1.1.12"))
			{
				return "RSA_SHA384RSA";
			}
			if (oid.Equals("1.2.840.113549.1.1.13"))
			{
				return "RSA_SHA512RSA";
			}
			if (oid.Equals("1.2.840.113549.1.1.14"))
			{
				return "RSA_SHA224RSA";
			}
			if (oid.Equals("1.2.840.113549.1.3.1"))
			{
				return "RSA_DH";
			}
			if (oid.Equals("1.2.840.113549.1.7.1"))
			{
				return "RSA_data";
			}
			if (oid.Equals("1.2.840.113549.1.7.2"))
			{
				return "RSA_signedData";
			}
			if (oid.Equals("1.2.840.113549.1.7.3"))
			{
				return "RSA_envelopedData";
			}
			if (oid.Equals("1.2.840.113549.1.7.4"))
			{
				return "RSA_signEnvData";
			}
			if (oid.Equals("1.2.840.113549.1.7.5"))
			{
				return "RSA_digestedData";
			}
			if (oid.Equals("1.2.840.113549.1.7.6"))
			{
				return "RSA_encryptedData";
			}
			if (oid.Equals("1.2.840.113549.1.9.1"))
			{
				return "RSA_emailAddr";
			}
			if (oid.Equals("1.2.840.113549.1.9.2"))
			{
				return "RSA_unstructName";
			}
			if (oid.Equals("1.2.840.113549.1.9.3"))
			{
				return "RSA_contentType";
			}
			if (oid.Equals("1.2.840.113549.1.9.4"))
			{
				return "RSA_messageDigest";
			}
			if (oid.Equals("1.2.840.113549.1.9.5"))
			{
				return "RSA_signingTime";
			}
			if (oid.Equals("1.2.840.113549.1.9.6"))
			{
				return "RSA_counterSign";
			}
			if (oid.Equals("1.2.840.113549.1.9.7"))
			{
				return "RSA_challengePwd";
			}
			if (oid.Equals("1.2.840.113549.1.9.8"))
			{
				return "RSA_unstructAddr";
			}
			if (oid.Equals("1.2.840.113549.1.9.9"))
			{
				return "RSA_extCertAttrs";
			}
			if (oid.Equals("1.2.840.113549.1.9.15"))
			{
				return "RSA_SMIMECapabilities";
			}
			if (oid.Equals("1.2.840.113549.1.9.15.1"))
			{
				return "RSA_preferSignedData";
			}
			if (oid.Equals("1.2.840.113549.3.2"))
			{
				return "RSA_RC2CBC";
			}
			if (oid.Equals("1.2.840.113549.3.4"))
			{
				return "RSA_RC4";
			}
			if (oid.Equals("1.2.840.113549.3.7"))
			{
				return "RSA_DES_EDE3_CBC";
			}
			if (oid.Equals("1.2.840.113549.3.9"))
			{
				return "RSA_RC5_CBCPad";
			}
			if (oid.Equals("1.2.840.10046"))
			{
				return "ANSI_x942";
			}
			if (oid.Equals("1.2.840.10046.2.1"))
			{
				return "ANSI_x942_DH";
			}
			if (oid.Equals("1.2.840.10040"))
			{
				return "X957";
			}
			if (oid.Equals("1.2.840.10040.4.1"))
			{
				return "X957_DSA";
			}
			if (oid.Equals("1.2.840.10040.4.3"))
			{
				return "DATA_STRUCTURE";
			}
			if (oid.Equals("2.5"))
			{
				return "DS";
			}
			if (oid.Equals("2.5.8"))
			{
				return "DSALG";
			}
			if (oid.Equals("2.5.8.1"))
			{
				return "DSALG_CRPT";
			}
			if (oid.Equals("2.5.8.2"))
			{
				return "DSALG_HASH";
			}
			if (oid.Equals("2.5.8.3"))
			{
				return "DSALG_SIGN";
			}
			if (oid.Equals("2.5.8.1.1"))
			{
				return "DSALG_RSA";
			}
			if (oid.Equals("1.3.14"))
			{
				return "OIW";
			}
			if (oid.Equals("1.3.14.3.2"))
			{
				return "OIWSEC";
			}
			if (oid.Equals("1.3.14.3.2.2"))
			{
				return "OIWSEC_md4RSA";
			}
			if (oid.Equals("1.3.14.3.2.3"))
			{
				return "OIWSEC_md5RSA";
			}
			if (oid.Equals("1.3.14.3.2.4"))
			{
				return "OIWSEC_md4RSA2";
			}
			if (oid.Equals("1.3.14.3.2.6"))
			{
				return "OIWSEC_desECB";
			}
			if (oid.Equals("1.3.14.3.2.7"))
			{
				return "OIWSEC_desCBC";
			}
			if (oid.Equals("1.3.14.3.2.8"))
			{
				return "OIWSEC_desOFB";
			}
			if (oid.Equals("1.3.14.3.2.9"))
			{
				return "OIWSEC_desCFB";
			}
			if (oid.Equals("1.3.14.3.2.10"))
			{
				return "OIWSEC_desMAC";
			}
			if (oid.Equals("1.3.14.3.2.11"))
			{
				return "OIWSEC_rsaSign";
			}
			if (oid.Equals("1.3.14.3.2.12"))
			{
				return "OIWSEC_dsa";
			}
			if (oid.Equals("1.3.14.3.2.13"))
			{
				return "OIWSEC_shaDSA";
			}
			if (oid.Equals("1.3.14.3.2.14"))
			{
				return "OIWSEC_mdc2RSA";
			}
			if (oid.Equals("1.3.14.3.2.15"))
			{
				return "OIWSEC_shaRSA";
			}
			if (oid.Equals("1.3.14.3.2.16"))
			{
				return "OIWSEC_dhCommMod";
			}
			if (oid.Equals("1.3.14.3.2.17"))
			{
				return "OIWSEC_desEDE";
			}
			if (oid.Equals("1.3.14.3.2.18"))
			{
				return "OIWSEC_sha";
			}
			if (oid.Equals("1.3.14.3.2.19"))
			{
				return "OIWSEC_mdc2";
			}
			if (oid.Equals("1.3.14.3.2.20"))
			{
				return "OIWSEC_dsaComm";
			}
			if (oid.Equals("1.3.14.3.2.21"))
			{
				return "OIWSEC_dsaCommSHA";
			}
			if (oid.Equals("1.3.14.3.2.22"))
			{
				return "OIWSEC_rsaXchg";
			}
			if (oid.Equals("1.3.14.3.2.23"))
			{
				return "OIWSEC_keyHashSeal";
			}
			if (oid.Equals("1.3.14.3.2.24"))
			{
				return "OIWSEC_md2RSASign";
			}
			if (oid.Equals("1.3.14.3.2.25"))
			{
				return "OIWSEC_md5RSASign";
			}
			if (oid.Equals("1.3.14.3.2.26"))
			{
				return "OIWSEC_sha1";
			}
			if (oid.Equals("1.3.14.3.2.27"))
			{
				return "OIWSEC_dsaSHA1";
			}
			if (oid.Equals("1.3.14.3.2.28"))
			{
				return "OIWSEC_dsaCommSHA1";
			}
			if (oid.Equals("1.3.14.3.2.29"))
			{
				return "OIWSEC_sha1RSASign";
			}
			if (oid.Equals("1.3.14.7.2"))
			{
				return "OIWDIR";
			}
			if (oid.Equals("1.3.14.7.2.1"))
			{
				return "OIWDIR_CRPT";
			}
			if (oid.Equals("1.3.14.7.2.2"))
			{
				return "OIWDIR_HASH";
			}
			if (oid.Equals("1.3.14.7.2.3"))
			{
				return "OIWDIR_SIGN";
			}
			if (oid.Equals("1.3.14.7.2.2.1"))
			{
				return "OIWDIR_md2";
			}
			if (oid.Equals("1.3.14.7.2.3.1"))
			{
				return "OIWDIR_md2RSA";
			}
			if (oid.Equals("2.16.840.1.101.2.1"))
			{
				return "INFOSEC";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.1"))
			{
				return "INFOSEC_sdnsSignature";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.2"))
			{
				return "INFOSEC_mosaicSignature";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.3"))
			{
				return "INFOSEC_sdnsConfidentiality";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.4"))
			{
				return "INFOSEC_mosaicConfidentiality";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.5"))
			{
				return "INFOSEC_sdnsIntegrity";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.6"))
			{
				return "INFOSEC_mosaicIntegrity";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.7"))
			{
				return "INFOSEC_sdnsTokenProtection";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.8"))
			{
				return "INFOSEC_mosaicTokenProtection";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.9"))
			{
				return "INFOSEC_sdnsKeyManagement";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.10"))
			{
				return "INFOSEC_mosaicKeyManagement";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.11"))
			{
				return "INFOSEC_sdnsKMandSig";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.12"))
			{
				return "INFOSEC_mosaicKMandSig";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.13"))
			{
				return "INFOSEC_SuiteASignature";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.14"))
			{
				return "INFOSEC_SuiteAConfidentiality";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.15"))
			{
				return "INFOSEC_SuiteAIntegrity";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.16"))
			{
				return "INFOSEC_SuiteATokenProtection";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.17"))
			{
				return "INFOSEC_SuiteAKeyManagement";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.18"))
			{
				return "INFOSEC_SuiteAKMandSig";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.19"))
			{
				return "INFOSEC_mosaicUpdatedSig";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.20"))
			{
				return "INFOSEC_mosaicKMandUpdSig";
			}
			if (oid.Equals("2.16.840.1.101.2.1.1.21"))
			{
				return "INFOSEC_mosaicUpdatedInteg";
			}
			if (oid.Equals("1.2.840.10045.2.1"))
			{
				return "IdEcPublicKey";
			}
			// An unmatched OID is returned unchanged, so callers show the dotted string.
			return oid;
		}

		/// <summary>
		/// Returns true if name is a plain substring of subject. Otherwise it rebuilds name with
		/// its comma-separated parts in reverse order, joined by ", ", and tests again. Example:
		/// "CN=Bob, O=Acme" becomes "O=Acme, CN=Bob". Commas inside double quotes do not split a
		/// part.
		/// </summary>
		internal static bool MatchesSubjectName(string name, string subject)
		{
			if (subject.IndexOf(name, StringComparison.Ordinal) >= 0)
			{
				return true;
			}
			StringBuilder stringBuilder = new StringBuilder();
			int position = 0;
			bool inQuotes = false;
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				// Only spaces at the start of a part are dropped; spaces inside a part are kept.
				if (position == 0 && c == ' ')
				{
					continue;
				}
				if (!inQuotes && c == ',')
				{
					position = 0;
					// Each unquoted comma puts ", " in front of everything built so far. The next
					// part is then written from index 0, ahead of the earlier parts.
					stringBuilder.Insert(0, ", ");
					continue;
				}
				if (c == '"')
				{
					inQuotes = !inQuotes;
				}
				stringBuilder.Insert(position++, c);
			}
			return subject.IndexOf(stringBuilder.ToString(), StringComparison.Ordinal) >= 0;
		}

		/// <summary>
		/// Trims and uppercases the name and compares it exactly against a fixed CALG_ list. A
		/// match sets algorithmId and returns true. A name not in the list returns false and leaves
		/// algorithmId unchanged. Example: "  calg_aes_256 " gives 26128. CALG_SHA and CALG_SHA1
		/// both give 32772.
		/// </summary>
		internal static bool TryGetAlgorithmId(string name, ref uint algorithmId)
		{
			string text = name.Trim().ToUpper();
			if (text.Equals("CALG_3DES"))
			{
				algorithmId = 26115u;
				return true;
			}
			if (text.Equals("CALG_3DES_112"))
			{
				algorithmId = 26121u;
				return true;
			}
			if (text.Equals("CALG_AES"))
			{
				algorithmId = 26129u;
				return true;
			}
			if (text.Equals("CALG_AES_128"))
			{
				algorithmId = 26126u;
				return true;
			}
			if (text.Equals("CALG_AES_192"))
			{
				algorithmId = 26127u;
				return true;
			}
			if (text.Equals("CALG_AES_256"))
			{
				algorithmId = 26128u;
				return true;
			}
			if (text.Equals("CALG_AGREEDKEY_ANY"))
			{
				algorithmId = 43523u;
				return true;
			}
			if (text.Equals("CALG_CYLINK_MEK"))
			{
				algorithmId = 26124u;
				return true;
			}
			if (text.Equals("CALG_DES"))
			{
				algorithmId = 26113u;
				return true;
			}
			if (text.Equals("CALG_DESX"))
			{
				algorithmId = 26116u;
				return true;
			}
			if (text.Equals("CALG_DH_EPHEM"))
			{
				algorithmId = 43522u;
				return true;
			}
			if (text.Equals("CALG_DH_SF"))
			{
				algorithmId = 43521u;
				return true;
			}
			if (text.Equals("CALG_DSS_SIGN"))
			{
				algorithmId = 8704u;
				return true;
			}
			if (text.Equals("CALG_ECDH"))
			{
				algorithmId = 43525u;
				return true;
			}
			if (text.Equals("CALG_ECDH_EPHEM"))
			{
				algorithmId = 44550u;
				return true;
			}
			if (text.Equals("CALG_ECDSA"))
			{
				algorithmId = 8707u;
				return true;
			}
			if (text.Equals("CALG_ECMQV"))
			{
				algorithmId = 40961u;
				return true;
			}
			if (text.Equals("CALG_HASH_REPLACE_OWF"))
			{
				algorithmId = 32779u;
				return true;
			}
			if (text.Equals("CALG_HUGHES_MD5"))
			{
				algorithmId = 40963u;
				return true;
			}
			if (text.Equals("CALG_HMAC"))
			{
				algorithmId = 32777u;
				return true;
			}
			if (text.Equals("CALG_KEA_KEYX"))
			{
				algorithmId = 43524u;
				return true;
			}
			if (text.Equals("CALG_MAC"))
			{
				algorithmId = 32773u;
				return true;
			}
			if (text.Equals("CALG_MD2"))
			{
				algorithmId = 32769u;
				return true;
			}
			if (text.Equals("CALG_MD4"))
			{
				algorithmId = 32770u;
				return true;
			}
			if (text.Equals("CALG_MD5"))
			{
				algorithmId = 32771u;
				return true;
			}
			if (text.Equals("CALG_NO_SIGN"))
			{
				algorithmId = 8192u;
				return true;
			}
			if (text.Equals("CALG_OID_INFO_CNG_ONLY"))
			{
				algorithmId = uint.MaxValue;
				return true;
			}
			if (text.Equals("CALG_OID_INFO_PARAMETERS"))
			{
				algorithmId = uint.MaxValue - 1;
				return true;
			}
			if (text.Equals("CALG_PCT1_MASTER"))
			{
				algorithmId = 19460u;
				return true;
			}
			if (text.Equals("CALG_RC2"))
			{
				algorithmId = 26114u;
				return true;
			}
			if (text.Equals("CALG_RC4"))
			{
				algorithmId = 26625u;
				return true;
			}
			if (text.Equals("CALG_RC5"))
			{
				algorithmId = 26125u;
				return true;
			}
			if (text.Equals("CALG_RSA_KEYX"))
			{
				algorithmId = 41984u;
				return true;
			}
			if (text.Equals("CALG_RSA_SIGN"))
			{
				algorithmId = 9216u;
				return true;
			}
			if (text.Equals("CALG_SCHANNEL_ENC_KEY"))
			{
				algorithmId = 19463u;
				return true;
			}
			if (text.Equals("CALG_SCHANNEL_MAC_KEY"))
			{
				algorithmId = 19459u;
				return true;
			}
			if (text.Equals("CALG_SCHANNEL_MASTER_HASH"))
			{
				algorithmId = 19458u;
				return true;
			}
			if (text.Equals("CALG_SEAL"))
			{
				algorithmId = 26626u;
				return true;
			}
			if (text.Equals("CALG_SHA"))
			{
				algorithmId = 32772u;
				return true;
			}
			if (text.Equals("CALG_SHA1"))
			{
				algorithmId = 32772u;
				return true;
			}
			if (text.Equals("CALG_SHA_256"))
			{
				algorithmId = 32780u;
				return true;
			}
			if (text.Equals("CALG_SHA_384"))
			{
				algorithmId = 32781u;
				return true;
			}
			if (text.Equals("CALG_SHA_512"))
			{
				algorithmId = 32782u;
				return true;
			}
			if (text.Equals("CALG_SKIPJACK"))
			{
				algorithmId = 26122u;
				return true;
			}
			if (text.Equals("CALG_SSL2_MASTER"))
			{
				algorithmId = 19461u;
				return true;
			}
			if (text.Equals("CALG_SSL3_MASTER"))
			{
				algorithmId = 19457u;
				return true;
			}
			if (text.Equals("CALG_SSL3_SHAMD5"))
			{
				algorithmId = 32776u;
				return true;
			}
			if (text.Equals("CALG_TEK"))
			{
				algorithmId = 26123u;
				return true;
			}
			if (text.Equals("CALG_TLS1_MASTER"))
			{
				algorithmId = 19462u;
				return true;
			}
			if (text.Equals("CALG_TLS1PRF"))
			{
				algorithmId = 32778u;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns without doing anything when keyName is null or empty, keyLength is 0 or keyData
		/// is null. Otherwise it imports keyLength bytes as a PKCS8_PRIVATEKEY blob named by
		/// keyName, with 1024 ORed into flags. It then writes Export Policy 3 and the given Key
		/// Usage, and finalizes the key last. Each failing step throws; the finally block frees the
		/// key handle and then the provider.
		/// </summary>
		internal unsafe static void ImportPrivateKey(string keyName, byte[] keyData, int keyLength, uint flags, int keyUsage)
		{
			if (keyName == null || keyName.Length == 0 || keyLength == 0 || keyData == null)
			{
				return;
			}
			IntPtr hProvider = IntPtr.Zero;
			IntPtr keyHandle = IntPtr.Zero;
			uint exportPolicy = 3u;
			flags |= 1024u;
			try
			{
				fixed (char* ptr = keyName)
				{
					BCryptBuffer[] buffers = new BCryptBuffer[1];
					buffers[0].BufferType = 45u;
					buffers[0].pvBuffer = (IntPtr)ptr;
					// The size covers the UTF-16 name and its null terminator, which fixed on a
					// string provides. Example: "Key1" gives 4*2+2 = 10 bytes.
					buffers[0].cbBuffer = (uint)(keyName.Length * 2 + 2);
					fixed (BCryptBuffer* pParameterList = buffers)
					{
						// The descriptor points into the pinned buffer array. Both fixed blocks
						// stay open until after the last call below, so the pointer is valid for
						// every call.
						NCryptBufferDesc phParamDesc = default(NCryptBufferDesc);
						phParamDesc.ulVersion = 0u;
						phParamDesc.pBuffers = pParameterList;
						phParamDesc.cBuffers = 1u;
						uint status = WinSSL.NCryptOpenStorageProvider(ref hProvider, "Microsoft Software Key Storage Provider");
						if (status != 0)
						{
							throw new NSSystemException("Could not open storage provider: " + QosInterop.FormatErrorMessage((int)status));
						}
						status = WinSSL.NCryptImportKey(hProvider, IntPtr.Zero, "PKCS8_PRIVATEKEY", &phParamDesc, ref keyHandle, keyData, keyLength, (int)flags);
						if (status != 0)
						{
							throw new NSSystemException("Could not import key: " + QosInterop.FormatErrorMessage((int)status));
						}
						// BitConverter writes exportPolicy as 4 bytes in machine byte order. The
						// same 2147483648u flag is passed to both property writes.
						status = WinSSL.NCryptSetProperty(keyHandle, "Export Policy", BitConverter.GetBytes(exportPolicy), 4, 2147483648u);
						if (status != 0)
						{
							throw new NSSystemException("Could not set export policy property : " + QosInterop.FormatErrorMessage((int)status));
						}
						status = WinSSL.NCryptSetProperty(keyHandle, "Key Usage", BitConverter.GetBytes(keyUsage), 4, 2147483648u);
						if (status != 0)
						{
							throw new NSSystemException("Could not set key usage property : " + QosInterop.FormatErrorMessage((int)status));
						}
						status = WinSSL.NCryptFinalizeKey(keyHandle, 0);
						if (status != 0)
						{
							throw new NSSystemException("Could not finalize the key : " + QosInterop.FormatErrorMessage((int)status));
						}
						// Returning inside the fixed blocks still runs the finally block, so both
						// handles are freed on success too.
						return;
					}
				}
			}
			finally
			{
				if (keyHandle != IntPtr.Zero)
				{
					WinSSL.NCryptFreeObject(keyHandle);
				}
				if (hProvider != IntPtr.Zero)
				{
					WinSSL.NCryptFreeObject(hProvider);
				}
			}
		}

		/// <summary>
		/// Opens the provider and the named key, then exports a PKCS8_PRIVATEKEY blob into a
		/// 12000-byte buffer. The result is cut to the reported pcbResult bytes. Any failing step
		/// throws, and handles are freed in the finally block.
		/// </summary>
		internal static byte[] ExportPrivateKey(string keyName)
		{
			IntPtr hProvider = IntPtr.Zero;
			IntPtr keyHandle = IntPtr.Zero;
			byte[] result = null;
			try
			{
				uint status = WinSSL.NCryptOpenStorageProvider(ref hProvider, "Microsoft Software Key Storage Provider");
				if (status != 0)
				{
					throw new NSSystemException("Could not open storage provider: " + QosInterop.FormatErrorMessage((int)status));
				}
				status = WinSSL.NCryptOpenKey(hProvider, ref keyHandle, keyName, 0, 0);
				if (status != 0)
				{
					throw new NSSystemException("Could not open key: " + QosInterop.FormatErrorMessage((int)status));
				}
				byte[] buffer = new byte[12000];
				int pcbResult = 0;
				status = WinSSL.NCryptExportKey(keyHandle, IntPtr.Zero, "PKCS8_PRIVATEKEY", IntPtr.Zero, buffer, buffer.Length, out pcbResult, 0);
				if (status != 0)
				{
					throw new NSSystemException("Could not export key: " + QosInterop.FormatErrorMessage((int)status));
				}
				result = new byte[pcbResult];
				Array.Copy(buffer, 0, result, 0, pcbResult);
				return result;
			}
			finally
			{
				if (keyHandle != IntPtr.Zero)
				{
					WinSSL.NCryptFreeObject(keyHandle);
				}
				if (hProvider != IntPtr.Zero)
				{
					WinSSL.NCryptFreeObject(hProvider);
				}
			}
		}

		/// <summary>
		/// Opens the named key with the caller's flags and deletes it. Each failing step throws
		/// with the formatted status. The finally block frees any handle that was opened.
		/// </summary>
		internal static void DeleteKey(string keyName, uint flags)
		{
			IntPtr hProvider = IntPtr.Zero;
			IntPtr keyHandle = IntPtr.Zero;
			try
			{
				uint status = WinSSL.NCryptOpenStorageProvider(ref hProvider, "Microsoft Software Key Storage Provider");
				if (status != 0)
				{
					throw new NSSystemException("Could not open storage provider: " + QosInterop.FormatErrorMessage((int)status));
				}
				status = WinSSL.NCryptOpenKey(hProvider, ref keyHandle, keyName, 0, (int)flags);
				if (status != 0)
				{
					throw new NSSystemException("Could not open key: " + QosInterop.FormatErrorMessage((int)status));
				}
				status = WinSSL.NCryptDeleteKey(keyHandle, 0);
				if (status != 0)
				{
					throw new NSSystemException("Could not delete key: " + QosInterop.FormatErrorMessage((int)status));
				}
			}
			finally
			{
				if (keyHandle != IntPtr.Zero)
				{
					WinSSL.NCryptFreeObject(keyHandle);
				}
				if (hProvider != IntPtr.Zero)
				{
					WinSSL.NCryptFreeObject(hProvider);
				}
			}
		}

		/// <summary>
		/// The provider handle is not released here; FreeKeyStorageHandle is the matching release.
		/// </summary>
		internal static IntPtr OpenKeyStorageProvider()
		{
			IntPtr hProvider = IntPtr.Zero;
			uint status = WinSSL.NCryptOpenStorageProvider(ref hProvider, "Microsoft Software Key Storage Provider");
			if (status != 0)
			{
				throw new NSSystemException("Could not open storage provider: " + QosInterop.FormatErrorMessage((int)status));
			}
			return hProvider;
		}

		/// <summary>
		/// Runs one enumeration step; enumState carries the position between calls. When a key name
		/// comes back, it opens that key and reads Length and Key Usage, then frees the handle and
		/// sets the outputs. If the open or either read fails, it returns true with the outputs
		/// unchanged, so the caller moves on but must not trust them. Otherwise it returns whether
		/// the enum status was zero.
		/// </summary>
		internal static bool EnumerateKeys(IntPtr provider, ref IntPtr enumState, uint flags, ref string keyName, ref string algorithm, ref int keyLength, ref int keyUsage)
		{
			IntPtr value = IntPtr.Zero;
			uint status = WinSSL.NCryptEnumKeys(provider, ref value, ref enumState, (int)flags);
			if (value != IntPtr.Zero)
			{
				NCryptKeyName nCryptKeyName = (NCryptKeyName)System.Runtime.InteropServices.Marshal.PtrToStructure(value, typeof(NCryptKeyName));
				IntPtr keyHandle = IntPtr.Zero;
				byte[] lengthBytes = new byte[4];
				byte[] usageBytes = new byte[4];
				int pcbResult = 0;
				if (WinSSL.NCryptOpenKey(provider, ref keyHandle, nCryptKeyName.pszName, 0, 0) != 0)
				{
					if (keyHandle != IntPtr.Zero)
					{
						WinSSL.NCryptFreeObject(keyHandle);
					}
					return true;
				}
				if (WinSSL.NCryptGetProperty(keyHandle, "Length", lengthBytes, 4, ref pcbResult, 0) != 0)
				{
					if (keyHandle != IntPtr.Zero)
					{
						WinSSL.NCryptFreeObject(keyHandle);
					}
					return true;
				}
				if (WinSSL.NCryptGetProperty(keyHandle, "Key Usage", usageBytes, 4, ref pcbResult, 0) != 0)
				{
					if (keyHandle != IntPtr.Zero)
					{
						WinSSL.NCryptFreeObject(keyHandle);
					}
					return true;
				}
				WinSSL.NCryptFreeObject(keyHandle);
				keyName = nCryptKeyName.pszName;
				algorithm = nCryptKeyName.pszAlgid;
				// The bytes are put together little-endian: bytes 00 08 00 00 give 0x0800, which
				// is 2048.
				keyLength = (lengthBytes[0] | (lengthBytes[1] << 8) | (lengthBytes[2] << 16) | (lengthBytes[3] << 24));
				keyUsage = (usageBytes[0] | (usageBytes[1] << 8) | (usageBytes[2] << 16) | (usageBytes[3] << 24));
			}
			return status == 0;
		}

		internal static void FreeKeyStorageHandle(IntPtr handle)
		{
			WinSSL.NCryptFreeObject(handle);
		}

		/// <summary>
		/// Returns true only if both the provider and the key open. Any failure returns false
		/// instead of throwing, and the finally block still frees whatever was opened.
		/// </summary>
		internal static bool KeyExists(string keyName)
		{
			IntPtr hProvider = IntPtr.Zero;
			IntPtr keyHandle = IntPtr.Zero;
			try
			{
				if (WinSSL.NCryptOpenStorageProvider(ref hProvider, "Microsoft Software Key Storage Provider") != 0)
				{
					return false;
				}
				if (WinSSL.NCryptOpenKey(hProvider, ref keyHandle, keyName, 0, 0) != 0)
				{
					return false;
				}
				return true;
			}
			finally
			{
				if (keyHandle != IntPtr.Zero)
				{
					WinSSL.NCryptFreeObject(keyHandle);
				}
				if (hProvider != IntPtr.Zero)
				{
					WinSSL.NCryptFreeObject(hProvider);
				}
			}
		}
	}
}
