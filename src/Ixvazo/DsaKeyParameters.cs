/*
 * Holds the DSA key parts p, q, g, y and x as byte buffers and converts them to and from .NET
 * DSAParameters, PEM text and DSAKeyValue XML. Setters copy a byte range or clear the buffer.
 * LoadParameters fills the parts from a DSAParameters and strips leading zero bytes, and
 * ExportParametersTo writes non-empty parts back and normalizes them. Key text must pass
 * CheckKeyText before the XML or PEM reader runs, and keyFormat picks the export encoding.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class DsaKeyParameters : AtomBase
	{
		private TextBuffer prime = new TextBuffer();
		private TextBuffer subgroup = new TextBuffer();
		private TextBuffer generator = new TextBuffer();
		private TextBuffer publicKey = new TextBuffer();
		private TextBuffer privateKey = new TextBuffer();
		private TextBuffer publicKeyText = new TextBuffer();
		private TextBuffer privateKeyText = new TextBuffer();
		/// <summary>
		/// Selects the export encoding: 0 and 2 write PEM and any other value writes DSAKeyValue
		/// XML; for private keys, 0 means PKCS1 and 2 means PKCS8.
		/// </summary>
		private int keyFormat;

		public DsaKeyParameters()
		{
			ClearParameters();
			// Defaults to 2, so a new object exports PKCS8 PEM.
			keyFormat = 2;
		}

		/// <summary>
		/// These constructors store the arrays through SetBytes directly, without the range check
		/// of SetParameter or the zero trimming of LoadParameters.
		/// </summary>
		public DsaKeyParameters(byte[] p, byte[] q, byte[] g, byte[] y) : this()
		{
			prime.SetBytes(p);
			subgroup.SetBytes(q);
			generator.SetBytes(g);
			publicKey.SetBytes(y);
		}

		public DsaKeyParameters(byte[] p, byte[] q, byte[] g, byte[] y, byte[] x) : this()
		{
			prime.SetBytes(p);
			subgroup.SetBytes(q);
			generator.SetBytes(g);
			publicKey.SetBytes(y);
			privateKey.SetBytes(x);
		}

		public byte[] GetGenerator()
		{
			return GetBytes(generator);
		}

		public void SetGenerator(byte[] value)
		{
			// A null array gives length 0, which SetParameter turns into clearing the buffer.
			SetParameter(generator, value, 0, (value == null) ? 0 : value.Length);
		}

		public void SetGeneratorRange(byte[] value, int offset, int length)
		{
			SetParameter(generator, value, offset, length);
		}

		public byte[] GetPrime()
		{
			return GetBytes(prime);
		}

		public void SetPrime(byte[] value)
		{
			SetParameter(prime, value, 0, (value == null) ? 0 : value.Length);
		}

		public void SetPrimeRange(byte[] value, int offset, int length)
		{
			SetParameter(prime, value, offset, length);
		}

		public byte[] GetSubgroup()
		{
			return GetBytes(subgroup);
		}

		public void SetSubgroup(byte[] value)
		{
			SetParameter(subgroup, value, 0, (value == null) ? 0 : value.Length);
		}

		public void SetSubgroupRange(byte[] value, int offset, int length)
		{
			SetParameter(subgroup, value, offset, length);
		}

		public byte[] GetPrivateKey()
		{
			return GetBytes(privateKey);
		}

		public void SetPrivateKey(byte[] value)
		{
			SetParameter(privateKey, value, 0, (value == null) ? 0 : value.Length);
		}

		public void SetPrivateKeyRange(byte[] value, int offset, int length)
		{
			SetParameter(privateKey, value, offset, length);
		}

		public byte[] GetPublicKey()
		{
			return GetBytes(publicKey);
		}

		public void SetPublicKey(byte[] value)
		{
			SetParameter(publicKey, value, 0, (value == null) ? 0 : value.Length);
		}

		public void SetPublicKeyRange(byte[] value, int offset, int length)
		{
			SetParameter(publicKey, value, offset, length);
		}

		public int GetKeyFormat()
		{
			return keyFormat;
		}

		public void SetKeyFormat(int format)
		{
			keyFormat = format;
		}

		public string ExportPublicKey()
		{
			if (IsEmpty())
			{
				return "";
			}
			publicKeyText.Clear();
			// Public keys are never written as PKCS1: both PEM formats pass pkcs1 as false.
			if (keyFormat == 0 || keyFormat == 2)
			{
				WritePemKey(false, false, publicKeyText);
			}
			else
			{
				WriteKey(false, publicKeyText);
			}
			return publicKeyText.GetText();
		}

		public void ImportPublicKey(string text)
		{
			if (text == null || text.Length <= 0)
			{
				return;
			}
			// Null or empty text has already returned, leaving the stored parts unchanged; other
			// text must start like a DSA key before any parsing.
			CheckKeyText(text, false);
			// Text that IsRawCertificate accepts goes to the XML reader, and everything else goes
			// to the PEM reader.
			if (XmlSignatureHelper.IsRawCertificate(text))
			{
				ReadXmlKey(text, false);
				return;
			}
			ReadPemKey(text, false);
		}

		public string ExportPrivateKey()
		{
			// Also returns empty when only the private part is missing, so a public-only key
			// exports no private text.
			if (HasNoPrivateKey())
			{
				return "";
			}
			privateKeyText.Clear();
			if (keyFormat == 0)
			{
				WritePemKey(true, true, privateKeyText);
			}
			else if (keyFormat == 2)
			{
				WritePemKey(true, false, privateKeyText);
			}
			else
			{
				WriteKey(true, privateKeyText);
			}
			return privateKeyText.GetText();
		}

		public void ImportPrivateKey(string text)
		{
			if (text == null || text.Length <= 0)
			{
				return;
			}
			CheckKeyText(text, true);
			if (XmlSignatureHelper.IsRawCertificate(text))
			{
				ReadXmlKey(text, true);
				return;
			}
			ReadPemKey(text, true);
		}

		public void ImportParameters(System.Security.Cryptography.DSAParameters parameters)
		{
			LoadParameters(parameters, true);
		}

		public void LoadParameters(System.Security.Cryptography.DSAParameters parameters, bool includePrivate)
		{
			SetPrime(parameters.P);
			SetSubgroup(parameters.Q);
			SetGenerator(parameters.G);
			SetPublicKey(parameters.Y);
			// Without includePrivate the stored private key is left as it was, not cleared.
			if (includePrivate)
			{
				SetPrivateKey(parameters.X);
			}
			// Each part keeps only its significant bytes; for example, a 21-byte q that starts
			// with 00 is stored as 20 bytes.
			XmlSignatureHelper.TrimLeadingZeros(prime);
			XmlSignatureHelper.TrimLeadingZeros(subgroup);
			XmlSignatureHelper.TrimLeadingZeros(generator);
			XmlSignatureHelper.TrimLeadingZeros(publicKey);
			XmlSignatureHelper.TrimLeadingZeros(privateKey);
		}

		public void ExportParameters(ref System.Security.Cryptography.DSAParameters parameters)
		{
			ExportParametersTo(ref parameters, true);
		}

		public void ExportParametersTo(ref System.Security.Cryptography.DSAParameters parameters, bool includePrivate)
		{
			// Only non-empty parts overwrite the struct, so fields the caller already filled
			// survive when the matching buffer is empty.
			if (prime.GetLength() > 0)
			{
				parameters.P = GetPrime();
			}
			if (subgroup.GetLength() > 0)
			{
				parameters.Q = GetSubgroup();
			}
			if (generator.GetLength() > 0)
			{
				parameters.G = GetGenerator();
			}
			if (publicKey.GetLength() > 0)
			{
				parameters.Y = GetPublicKey();
			}
			if (includePrivate && privateKey.GetLength() > 0)
			{
				parameters.X = GetPrivateKey();
			}
			CryptoUtilities.NormalizeDsaParameters(ref parameters);
		}

		public void ClearParameters()
		{
			prime.Clear();
			subgroup.Clear();
			generator.Clear();
			publicKey.Clear();
			privateKey.Clear();
			publicKeyText.Clear();
			privateKeyText.Clear();
		}

		public bool IsEmpty()
		{
			// Returns true only when all five parts, the private key included, have no bytes; the
			// cached text buffers are not checked.
			if (prime.GetLength() <= 0 && subgroup.GetLength() <= 0 && generator.GetLength() <= 0 && publicKey.GetLength() <= 0 && privateKey.GetLength() <= 0)
			{
				return true;
			}
			return false;
		}

		public bool HasNoPrivateKey()
		{
			if (IsEmpty() || privateKey.GetLength() <= 0)
			{
				return true;
			}
			return false;
		}

		public void CopyFrom(DsaKeyParameters other)
		{
			// Copies the four public parts only; the private key and keyFormat of this object stay
			// unchanged, and Clone copies them itself.
			prime.Assign(other.prime.GetBytes(), other.prime.GetLength());
			generator.Assign(other.generator.GetBytes(), other.generator.GetLength());
			subgroup.Assign(other.subgroup.GetBytes(), other.subgroup.GetLength());
			publicKey.Assign(other.publicKey.GetBytes(), other.publicKey.GetLength());
		}

		public override object Clone()
		{
			// The clone gets its own buffers holding copies of the key parts.
			DsaKeyParameters c = new DsaKeyParameters();
			c.CopyFrom(this);
			c.privateKey.Assign(privateKey.GetBytes(), privateKey.GetLength());
			c.keyFormat = keyFormat;
			return c;
		}

		private byte[] GetBytes(TextBuffer buffer)
		{
			return buffer.GetBytes();
		}

		private void SetParameter(TextBuffer buffer, byte[] value, int offset, int length)
		{
			if (value == null || length <= 0)
			{
				buffer.Clear();
				return;
			}
			// For a 10-byte array, offset 4 with length 8 needs bytes up to index 11, so it throws
			// code 105; offset 2 with length 8 copies bytes 2 through 9.
			if (offset + length > value.Length)
			{
				throw new PgpException(105, "DSA key parameters incorrect.");
			}
			buffer.SetBytes(StringHelper.CopyRange(value, offset, length));
		}

		private void WritePemKey(bool includePrivate, bool pkcs1, TextBuffer output)
		{
			KeyContainer container = new KeyContainer();
			ExportParametersTo(ref container.DsaParameters, includePrivate);
			// Key type 2 is the value ReadPemKey requires on import, so PEM written here reads
			// back as a DSA key.
			container.KeyType = 2;
			output.SetText(CertificateEncoding.ExportPrivateKey(container, pkcs1 ? "PKCS1" : "PKCS8"));
		}

		private void ReadPemKey(string text, bool includePrivate)
		{
			KeyContainer container = new KeyContainer();
			CertificateEncoding.ImportPemKey(container, text);
			if (container.KeyType != 2)
			{
				throw new PgpException(122, "The specified key is invalid.");
			}
			LoadParameters(container.DsaParameters, includePrivate);
		}

		public void WriteKey(bool includePrivate, TextBuffer output)
		{
			// ExportPublicKey returns an empty string before reaching this check, but a direct
			// call with no parts set throws code 102.
			if (IsEmpty())
			{
				throw new PgpException(102, "No Key specified.");
			}
			System.Security.Cryptography.DSAParameters param = default(System.Security.Cryptography.DSAParameters);
			ExportParametersTo(ref param, includePrivate);
			output.SetText(CertificateEncoding.DsaToXml(param, includePrivate));
		}

		public void ReadXmlKey(string text, bool includePrivate)
		{
			// The text is wrapped in a CertificateManager2 and converted to DSAParameters, which
			// LoadParameters then trims and stores.
			System.Security.Cryptography.DSAParameters param = (System.Security.Cryptography.DSAParameters)CertificateEncoding.ToDsaParametersObject(new CertificateManager2(17, text, "", "*"));
			LoadParameters(param, includePrivate);
		}

		private void CheckKeyText(string text, bool isPrivate)
		{
			bool valid = false;
			string strA;
			string strB;
			string strD;
			if (isPrivate)
			{
				strA = "-----BEGIN DSA PRIVATE";
				strB = "-----BEGIN PRIVATE";
				strD = "<DSAKeyValue>";
				TextBuffer buffer = new TextBuffer();
				buffer.SetText(text);
				buffer.Trim();
				// After Trim, private text must start with a DSA private-key PEM header or a
				// generic private-key PEM header.
				valid = (buffer.StartsWith(strA) || buffer.StartsWith(strB));
				if (!valid && buffer.StartsWith(strD))
				{
					// XML passes only if an X element appears after the start, so a DSAKeyValue
					// without X is refused as a private key.
					valid = (buffer.IndexOf("<X>") > 0 || buffer.IndexOf("<x>") > 0);
				}
			}
			else
			{
				strA = "-----BEGIN DSA";
				strB = "-----BEGIN PUBLIC";
				strD = "<DSAKeyValue>";
				TextBuffer buffer = new TextBuffer();
				buffer.SetText(text);
				buffer.Trim();
				// Any text starting with -----BEGIN DSA passes here, DSA private-key PEM included;
				// ImportPublicKey then loads it with includePrivate false, so no private part is
				// stored.
				valid = (buffer.StartsWith(strA) || buffer.StartsWith(strB) || buffer.StartsWith(strD));
			}
			if (!valid)
			{
				throw new PgpException(122, "The specified key is invalid.");
			}
		}
	}
}
