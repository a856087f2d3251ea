using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Holds DSA P, Q, G, Y and X as byte buffers and converts them to and from PEM, XML and
	/// DSAParameters. keyFormat 0 or 2 selects PEM and any other value selects XML; 2 is the
	/// default.
	/// </summary>
	internal sealed class DsaKeyParameters : AtomBase
	{
		private TextBuffer prime = new TextBuffer();
		private TextBuffer subgroup = new TextBuffer();
		private TextBuffer generator = new TextBuffer();
		private TextBuffer publicKey = new TextBuffer();
		private TextBuffer privateKey = new TextBuffer();
		private TextBuffer publicKeyText = new TextBuffer();
		private TextBuffer privateKeyText = new TextBuffer();
		private int keyFormat;

		public DsaKeyParameters()
		{
			ClearParameters();
			keyFormat = 2;
		}

		public DsaKeyParameters(byte[] p, byte[] q, byte[] g, byte[] y) : this()
		{
			prime.SetContent(p);
			subgroup.SetContent(q);
			generator.SetContent(g);
			publicKey.SetContent(y);
		}

		public DsaKeyParameters(byte[] p, byte[] q, byte[] g, byte[] y, byte[] x) : this()
		{
			prime.SetContent(p);
			subgroup.SetContent(q);
			generator.SetContent(g);
			publicKey.SetContent(y);
			privateKey.SetContent(x);
		}

		public byte[] GetGenerator()
		{
			return GetBytes(generator);
		}

		public void SetGenerator(byte[] value)
		{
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
			publicKeyText.ClearContent();
			// Public keys use the same PEM writer for formats 0 and 2; only private export tells
			// them apart.
			if (keyFormat == 0 || keyFormat == 2)
			{
				WritePemKey(false, false, publicKeyText);
			}
			else
			{
				WriteKey(false, publicKeyText);
			}
			return publicKeyText.ToText();
		}

		public void ImportPublicKey(string text)
		{
			if (text == null || text.Length <= 0)
			{
				return;
			}
			// A rough marker check runs first, so text that is neither PEM nor a DSA XML key fails
			// early with code 122.
			CheckKeyText(text, false);
			if (XmlSignatureHelper.IsRawCertificate(text))
			{
				ReadXmlKey(text, false);
				return;
			}
			ReadPemKey(text, false);
		}

		public string ExportPrivateKey()
		{
			if (HasNoPrivateKey())
			{
				return "";
			}
			privateKeyText.ClearContent();
			// For private keys, format 0 writes PKCS1, format 2 writes PKCS8, and any other value
			// writes XML.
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
			return privateKeyText.ToText();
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
			if (includePrivate)
			{
				SetPrivateKey(parameters.X);
			}
			// Leading zero bytes are trimmed so that stored values compare and size the same way
			// whatever their source was.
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
			// Empty components leave the caller's fields unchanged instead of setting them to
			// empty arrays.
			if (prime.ByteCount() > 0)
			{
				parameters.P = GetPrime();
			}
			if (subgroup.ByteCount() > 0)
			{
				parameters.Q = GetSubgroup();
			}
			if (generator.ByteCount() > 0)
			{
				parameters.G = GetGenerator();
			}
			if (publicKey.ByteCount() > 0)
			{
				parameters.Y = GetPublicKey();
			}
			if (includePrivate && privateKey.ByteCount() > 0)
			{
				parameters.X = GetPrivateKey();
			}
			CryptoUtilities.NormalizeDsaParameters(ref parameters);
		}

		public void ClearParameters()
		{
			prime.ClearContent();
			subgroup.ClearContent();
			generator.ClearContent();
			publicKey.ClearContent();
			privateKey.ClearContent();
			publicKeyText.ClearContent();
			privateKeyText.ClearContent();
		}

		public bool IsEmpty()
		{
			if (prime.ByteCount() <= 0 && subgroup.ByteCount() <= 0 && generator.ByteCount() <= 0 && publicKey.ByteCount() <= 0 && privateKey.ByteCount() <= 0)
			{
				return true;
			}
			return false;
		}

		public bool HasNoPrivateKey()
		{
			if (IsEmpty() || privateKey.ByteCount() <= 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies only the public components; the private key and the cached text are left as they
		/// were.
		/// </summary>
		public void CopyFrom(DsaKeyParameters other)
		{
			prime.SetContent(other.prime.ToByteArray(), other.prime.ByteCount());
			generator.SetContent(other.generator.ToByteArray(), other.generator.ByteCount());
			subgroup.SetContent(other.subgroup.ToByteArray(), other.subgroup.ByteCount());
			publicKey.SetContent(other.publicKey.ToByteArray(), other.publicKey.ByteCount());
		}

		public override object Clone()
		{
			// The clone gets its own buffers holding copies of the key parts.
			DsaKeyParameters c = new DsaKeyParameters();
			c.CopyFrom(this);
			c.privateKey.SetContent(privateKey.ToByteArray(), privateKey.ByteCount());
			c.keyFormat = keyFormat;
			return c;
		}

		private byte[] GetBytes(TextBuffer buffer)
		{
			return buffer.ToByteArray();
		}

		private void SetParameter(TextBuffer buffer, byte[] value, int offset, int length)
		{
			// A null or non-positive length clears the component rather than failing.
			if (value == null || length <= 0)
			{
				buffer.ClearContent();
				return;
			}
			// A range past the end of the array is rejected with code 105.
			if (offset + length > value.Length)
			{
				throw new PgpException(105, "DSA key parameters incorrect.");
			}
			buffer.SetContent(StringHelper.CopyBytes(value, offset, length));
		}

		private void WritePemKey(bool includePrivate, bool pkcs1, TextBuffer output)
		{
			KeyContainer container = new KeyContainer();
			ExportParametersTo(ref container.DsaParameters, includePrivate);
			container.KeyType = 2;
			output.SetContent(CertificateEncoding.ExportPrivateKey(container, pkcs1 ? "PKCS1" : "PKCS8"));
		}

		private void ReadPemKey(string text, bool includePrivate)
		{
			KeyContainer container = new KeyContainer();
			CertificateEncoding.ImportPemKey(container, text);
			// Key type 2 marks a DSA key; PEM keys of any other type are rejected.
			if (container.KeyType != 2)
			{
				throw new PgpException(122, "The specified key is invalid.");
			}
			LoadParameters(container.DsaParameters, includePrivate);
		}

		public void WriteKey(bool includePrivate, TextBuffer output)
		{
			if (IsEmpty())
			{
				throw new PgpException(102, "No Key specified.");
			}
			System.Security.Cryptography.DSAParameters param = default(System.Security.Cryptography.DSAParameters);
			ExportParametersTo(ref param, includePrivate);
			output.SetContent(CertificateEncoding.DsaToXml(param, includePrivate));
		}

		public void ReadXmlKey(string text, bool includePrivate)
		{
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
				buffer.SetContent(text);
				// The text is normalized before matching. Private XML also needs an X element in
				// either case, because a public-only DSAKeyValue would pass the header test.
				buffer.TrimWhiteSpace();
				valid = (buffer.HasPrefix(strA) || buffer.HasPrefix(strB));
				if (!valid && buffer.HasPrefix(strD))
				{
					valid = (buffer.IndexOfText("<X>") > 0 || buffer.IndexOfText("<x>") > 0);
				}
			}
			else
			{
				strA = "-----BEGIN DSA";
				strB = "-----BEGIN PUBLIC";
				strD = "<DSAKeyValue>";
				TextBuffer buffer = new TextBuffer();
				buffer.SetContent(text);
				buffer.TrimWhiteSpace();
				valid = (buffer.HasPrefix(strA) || buffer.HasPrefix(strB) || buffer.HasPrefix(strD));
			}
			if (!valid)
			{
				throw new PgpException(122, "The specified key is invalid.");
			}
		}
	}
}
