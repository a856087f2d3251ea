/*
 * Holds the parts of one RSA key as separate byte buffers and converts them to and from
 * RSAParameters, PKCS1 or PKCS8 text, and XML text. Part setters copy a byte range into a buffer;
 * null or empty input clears that buffer. Every import and export goes through an RSAParameters
 * struct, filled by FillParameters and read back by SetParameters. keyFormat picks the export
 * text, and IsEmpty and IsIncomplete decide whether there is anything to export.
 */
namespace Ixvazo
{
	internal sealed class RsaKeyParameters : AtomBase
	{
		private TextBuffer exponent = new TextBuffer();
		private TextBuffer modulus = new TextBuffer();
		private TextBuffer prime1 = new TextBuffer();
		private TextBuffer prime2 = new TextBuffer();
		private TextBuffer exponent1 = new TextBuffer();
		private TextBuffer exponent2 = new TextBuffer();
		private TextBuffer coefficient = new TextBuffer();
		private TextBuffer privateExponent = new TextBuffer();
		/// <summary>
		/// Selects the export text. Clear does not reset it, and Clone copies it explicitly.
		/// </summary>
		private int keyFormat;
		/// <summary>
		/// Hold the text from the last export; Clear empties them along with the key parts.
		/// </summary>
		private TextBuffer publicKeyText = new TextBuffer();
		private TextBuffer privateKeyText = new TextBuffer();

		public RsaKeyParameters()
		{
			Clear();
			keyFormat = 0;
		}

		/// <summary>
		/// Public-key constructor: modulus first, then exponent.
		/// </summary>
		public RsaKeyParameters(byte[] c, byte[] d) : this()
		{
			modulus.SetBytes(c);
			exponent.SetBytes(d);
		}

		/// <summary>
		/// Stores modulus, private exponent, both primes and both CRT exponents; the public
		/// exponent and coefficient stay empty until set.
		/// </summary>
		public RsaKeyParameters(byte[] c, byte[] d, byte[] f, byte[] i, byte[] n, byte[] o) : this()
		{
			modulus.SetBytes(c);
			privateExponent.SetBytes(d);
			prime1.SetBytes(f);
			prime2.SetBytes(i);
			exponent1.SetBytes(n);
			exponent2.SetBytes(o);
		}

		public byte[] GetExponent()
		{
			return ReadValue(exponent);
		}

		public void SetExponent(byte[] c)
		{
			// A null array empties the part instead of failing; the same holds for every
			// whole-array setter below.
			StoreValue(exponent, c, 0, c == null ? 0 : c.Length);
		}

		public void SetExponentRange(byte[] c, int d, int f)
		{
			StoreValue(exponent, c, d, f);
		}

		public byte[] GetModulus()
		{
			return ReadValue(modulus);
		}

		public void SetModulus(byte[] c)
		{
			StoreValue(modulus, c, 0, c == null ? 0 : c.Length);
		}

		public void SetModulusRange(byte[] c, int d, int f)
		{
			StoreValue(modulus, c, d, f);
		}

		public byte[] GetPrime2()
		{
			return ReadValue(prime2);
		}

		public void SetPrime2(byte[] c)
		{
			StoreValue(prime2, c, 0, c == null ? 0 : c.Length);
		}

		public void SetPrime2Range(byte[] c, int d, int f)
		{
			StoreValue(prime2, c, d, f);
		}

		public byte[] GetPrime1()
		{
			return ReadValue(prime1);
		}

		public void SetPrime1(byte[] c)
		{
			StoreValue(prime1, c, 0, c == null ? 0 : c.Length);
		}

		public void SetPrime1Range(byte[] c, int d, int f)
		{
			StoreValue(prime1, c, d, f);
		}

		public byte[] GetExponent1()
		{
			return ReadValue(exponent1);
		}

		public void SetExponent1(byte[] c)
		{
			StoreValue(exponent1, c, 0, c == null ? 0 : c.Length);
		}

		public void SetExponent1Range(byte[] c, int d, int f)
		{
			StoreValue(exponent1, c, d, f);
		}

		public byte[] GetExponent2()
		{
			return ReadValue(exponent2);
		}

		public void SetExponent2(byte[] c)
		{
			StoreValue(exponent2, c, 0, c == null ? 0 : c.Length);
		}

		public void SetExponent2Range(byte[] c, int d, int f)
		{
			StoreValue(exponent2, c, d, f);
		}

		public byte[] GetCoefficient()
		{
			return ReadValue(coefficient);
		}

		public void SetCoefficient(byte[] c)
		{
			StoreValue(coefficient, c, 0, c == null ? 0 : c.Length);
		}

		public void SetCoefficientRange(byte[] c, int d, int f)
		{
			StoreValue(coefficient, c, d, f);
		}

		public byte[] GetPrivateExponent()
		{
			return ReadValue(privateExponent);
		}

		public void SetPrivateExponent(byte[] c)
		{
			StoreValue(privateExponent, c, 0, c == null ? 0 : c.Length);
		}

		public void SetPrivateExponentRange(byte[] c, int d, int f)
		{
			StoreValue(privateExponent, c, d, f);
		}

		public int GetKeyFormat()
		{
			return keyFormat;
		}

		public void SetKeyFormat(int c)
		{
			keyFormat = c;
		}

		public string ExportPublicKey()
		{
			// An empty key exports as empty text here, whereas a direct WriteKey call raises 102.
			if (IsEmpty())
			{
				return "";
			}
			publicKeyText.Clear();
			// Format 0 writes PKCS1, format 2 writes PKCS8, and any other value writes XML through
			// WriteKey.
			if (keyFormat == 0)
			{
				WriteEncodedKey(false, true, publicKeyText);
			}
			else if (keyFormat == 2)
			{
				WriteEncodedKey(false, false, publicKeyText);
			}
			else
			{
				WriteKey(false, publicKeyText);
			}
			return publicKeyText.GetText();
		}

		public void ImportPublicKey(string c)
		{
			// Null or empty text is ignored and leaves the current key unchanged.
			if ((c == null) || (c.Length <= 0))
			{
				return;
			}
			// The header check raises 122 on text that does not look like a key. IsRawCertificate
			// then chooses between XML and encoded parsing.
			ValidateKeyText(c, false);
			if (XmlSignatureHelper.IsRawCertificate(c))
			{
				LoadKeyFromXml(c, false);
			}
			else
			{
				ReadEncodedKey(c, false);
			}
		}

		public string ExportPrivateKey()
		{
			// A private export needs either the private exponent or all four of prime1, prime2,
			// exponent1 and exponent2; otherwise it returns empty text.
			if (IsIncomplete())
			{
				return "";
			}
			privateKeyText.Clear();
			if (keyFormat == 0)
			{
				WriteEncodedKey(true, true, privateKeyText);
			}
			else if (keyFormat == 2)
			{
				WriteEncodedKey(true, false, privateKeyText);
			}
			else
			{
				WriteKey(true, privateKeyText);
			}
			return privateKeyText.GetText();
		}

		public void ImportPrivateKey(string c)
		{
			if ((c == null) || (c.Length <= 0))
			{
				return;
			}
			ValidateKeyText(c, true);
			if (XmlSignatureHelper.IsRawCertificate(c))
			{
				LoadKeyFromXml(c, true);
			}
			else
			{
				ReadEncodedKey(c, true);
			}
		}

		public void SetParameters(System.Security.Cryptography.RSAParameters c)
		{
			SetParameters(c, true);
		}

		/// <summary>
		/// With d false only the exponent and modulus are written, and existing private parts stay
		/// as they were. A null field in c empties the matching part.
		/// </summary>
		public void SetParameters(System.Security.Cryptography.RSAParameters c, bool d)
		{
			SetExponent(c.Exponent);
			SetModulus(c.Modulus);
			if (d)
			{
				SetPrivateExponent(c.D);
				SetPrime1(c.P);
				SetPrime2(c.Q);
				SetExponent1(c.DP);
				SetExponent2(c.DQ);
				SetCoefficient(c.InverseQ);
			}
		}

		public void FillParameters(ref System.Security.Cryptography.RSAParameters c)
		{
			FillParameters(ref c, true);
		}

		/// <summary>
		/// Only non-empty parts overwrite fields of c, so a field whose part is empty keeps
		/// whatever c already held. Normalization runs last, after all chosen parts are in.
		/// </summary>
		public void FillParameters(ref System.Security.Cryptography.RSAParameters c, bool d)
		{
			if (exponent.GetLength() > 0)
			{
				c.Exponent = GetExponent();
			}
			if (modulus.GetLength() > 0)
			{
				c.Modulus = GetModulus();
			}
			if (d)
			{
				if (privateExponent.GetLength() > 0)
				{
					c.D = GetPrivateExponent();
				}
				if (prime1.GetLength() > 0)
				{
					c.P = GetPrime1();
				}
				if (prime2.GetLength() > 0)
				{
					c.Q = GetPrime2();
				}
				if (exponent1.GetLength() > 0)
				{
					c.DP = GetExponent1();
				}
				if (exponent2.GetLength() > 0)
				{
					c.DQ = GetExponent2();
				}
				if (coefficient.GetLength() > 0)
				{
					c.InverseQ = GetCoefficient();
				}
			}
			CryptoUtilities.NormalizeRsaParameters(ref c);
		}

		public void Clear()
		{
			exponent.Clear();
			modulus.Clear();
			prime1.Clear();
			prime2.Clear();
			exponent1.Clear();
			exponent2.Clear();
			coefficient.Clear();
			privateExponent.Clear();
			publicKeyText.Clear();
			privateKeyText.Clear();
		}

		/// <summary>
		/// True only when all eight key parts are empty; the cached export text does not count.
		/// </summary>
		public bool IsEmpty()
		{
			if ((modulus.GetLength() <= 0) && (exponent.GetLength() <= 0) && (prime1.GetLength() <= 0) && (prime2.GetLength() <= 0) && (exponent1.GetLength() <= 0) && (exponent2.GetLength() <= 0) && (coefficient.GetLength() <= 0) && (privateExponent.GetLength() <= 0))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// An empty key counts as incomplete. The coefficient is never required: prime1, prime2,
		/// exponent1 and exponent2 together are enough.
		/// </summary>
		public bool IsIncomplete()
		{
			if (!IsEmpty())
			{
				if ((privateExponent.GetLength() > 0) ||
				    ((prime1.GetLength() > 0) && (prime2.GetLength() > 0) && (exponent1.GetLength() > 0) && (exponent2.GetLength() > 0)))
				{
					return false;
				}
			}
			return true;
		}

		public void CopyPublicFrom(RsaKeyParameters c)
		{
			modulus.Assign(c.modulus.GetBytes(), c.modulus.GetLength());
			exponent.Assign(c.exponent.GetBytes(), c.exponent.GetLength());
		}

		/// <summary>
		/// Copies the six private parts, then the modulus and exponent; keyFormat is not copied.
		/// </summary>
		public void CopyFrom(RsaKeyParameters c)
		{
			privateExponent.Assign(c.privateExponent);
			prime1.Assign(c.prime1);
			prime2.Assign(c.prime2);
			exponent1.Assign(c.exponent1);
			exponent2.Assign(c.exponent2);
			coefficient.Assign(c.coefficient);
			CopyPublicFrom(c);
		}

		private byte[] ReadValue(TextBuffer c)
		{
			return c.GetBytes();
		}

		/// <summary>
		/// Null input or a length of zero or less clears the part. Example: for an 8-byte array,
		/// offset 4 with length 5 needs 9 bytes and raises 105, while offset 4 with length 4 stores
		/// the last four bytes.
		/// </summary>
		private void StoreValue(TextBuffer c, byte[] d, int f, int i)
		{
			if ((d == null) || (i <= 0))
			{
				c.Clear();
				return;
			}
			if (f + i > d.Length)
			{
				throw new PgpException(105, "RSA key parameters incorrect.");
			}
			c.SetBytes(StringHelper.CopyRange(d, f, i));
		}

		private void WriteEncodedKey(bool c, bool d, TextBuffer f)
		{
			KeyContainer i = new KeyContainer();
			FillParameters(ref i.RsaParameters, c);
			// Type 1 is the same tag ReadEncodedKey requires on import.
			i.KeyType = 1;
			// c decides whether private parts are filled in; d chooses PKCS1 over PKCS8.
			f.SetText(CertificateEncoding.ExportPrivateKey(i, d ? "PKCS1" : "PKCS8"));
		}

		private void ReadEncodedKey(string c, bool d)
		{
			KeyContainer f = new KeyContainer();
			CertificateEncoding.ImportPemKey(f, c);
			// Keys of any other type are rejected with 122 before any part changes.
			if (f.KeyType != 1)
			{
				throw new PgpException(122, "The specified key is invalid.");
			}
			SetParameters(f.RsaParameters, d);
		}

		public void WriteKey(bool c, TextBuffer d)
		{
			if (IsEmpty())
			{
				throw new PgpException(102, "No Key specified.");
			}
			System.Security.Cryptography.RSAParameters f = new System.Security.Cryptography.RSAParameters();
			FillParameters(ref f, c);
			d.SetText(CertificateEncoding.RsaToXml(f, c));
		}

		public void LoadKeyFromXml(string c, bool d)
		{
			// The unboxing cast raises InvalidCastException if the conversion returns anything
			// other than RSAParameters.
			System.Security.Cryptography.RSAParameters f = (System.Security.Cryptography.RSAParameters)(CertificateEncoding.ToRsaOrDsaParameters(new CertificateManager2(17, c, "", "*")));
			SetParameters(f, d);
		}

		/// <summary>
		/// Checks only the trimmed leading text. A private key needs a header starting "-----BEGIN
		/// RSA PRIVATE" or "-----BEGIN PRIVATE", or RSAKeyValue XML with a &lt;D&gt; or &lt;d&gt;
		/// element after the start. A public key accepts any text starting "-----BEGIN RSA" or
		/// "-----BEGIN PUBLIC", or RSAKeyValue XML.
		/// </summary>
		private void ValidateKeyText(string c, bool d)
		{
			bool f = false;
			string i, n, o;
			TextBuffer p = new TextBuffer();
			p.SetText(c);
			p.Trim();
			if (d)
			{
				i = "-----BEGIN RSA PRIVATE";
				n = "-----BEGIN PRIVATE";
				o = "<RSAKeyValue>";
				f = p.StartsWith(i) || p.StartsWith(n);
				if (!f && p.StartsWith(o))
				{
					f = (p.IndexOf("<D>") > 0) || (p.IndexOf("<d>") > 0);
				}
			}
			else
			{
				i = "-----BEGIN RSA";
				n = "-----BEGIN PUBLIC";
				o = "<RSAKeyValue>";
				f = p.StartsWith(i) || p.StartsWith(n) || p.StartsWith(o);
			}
			if (!f)
			{
				throw new PgpException(122, "The specified key is invalid.");
			}
		}

		public override object Clone()
		{
			// The clone gets its own TextBuffer instances holding copies of the key parts.
			RsaKeyParameters c = new RsaKeyParameters();
			c.CopyFrom(this);
			// CopyFrom does not carry keyFormat, so it is copied here.
			c.keyFormat = keyFormat;
			return c;
		}
	}
}
