/*
 * Signs and verifies DSA hashes, hashing the input first when needed. Input comes from one of four
 * places: a ready hash through SetInputData, a byte array, a file name or a caller's stream.
 * PrepareHash hashes any of the last three into hashValue. Sign or Verify then loads a key from a
 * parameter object or a certificate into the shared DsaAlgorithmWrapper, fits the hash to the size
 * of q and calls the algorithm. Progress and token text go to the listener when one was given.
 */
using System.IO;

namespace Ixvazo
{
	internal sealed class DsaSigner : SecurityProvider
	{
		private int hashAlgorithmId;
		/// <summary>
		/// When true, the hash and the signature are held as encoded text: PrepareHash encodes the
		/// computed hash, Sign decodes it and encodes the signature, and Verify decodes both.
		/// </summary>
		private bool convertOutput;
		private CertificateManager2 keyCertificate;
		private CertificateManager2 signerCertificate;
		private ILengthReader listener;
		protected internal ByteStream2 dataSource;
		private DsaAlgorithmWrapper algorithm = null;
		private DsaKeyParameters keyParameters = new DsaKeyParameters();
		private DsaKeyParameters signerKeyParameters = new DsaKeyParameters();
		private TextBuffer signatureData = new TextBuffer();
		protected internal TextBuffer inputFile = new TextBuffer();
		protected internal ByteBuffer3 inputBytes = new ByteBuffer3();
		private TextBuffer hashValue = new TextBuffer();
		private long totalBytes;
		private long processedBytes;
		private int keySize;
		/// <summary>
		/// Signature format handed to the algorithm before every sign and verify call.
		/// </summary>
		private int hashSignatureFormat;
		private bool shouldCloseSource;
		/// <summary>
		/// Applies only to streams given through SetDataSource; streams opened here from a file or
		/// a byte array are closed after hashing regardless of this flag.
		/// </summary>
		private bool closeInputStreamAfterProcessing;

		public DsaSigner(object listener, object owner) : base(owner)
		{
			// A listener that is not an ILengthReader is dropped, so progress and token text go
			// unreported.
			if (listener is ILengthReader reader)
			{
				this.listener = reader;
			}
			keySize = 1024;
			hashSignatureFormat = 0;
			closeInputStreamAfterProcessing = true;
			algorithm = new DsaAlgorithmWrapper(XmlSignatureHelper.LoadAsymmetricKey("dsa"), keySize);
			ResetState();
		}

		public byte[] GetSyncLock()
		{
			return hashValue.GetBytes();
		}

		public void SetInputData(byte[] data)
		{
			// A ready hash clears every hashing source, so PrepareHash skips hashing and uses
			// these bytes as they are.
			dataSource = null;
			inputBytes.Clear();
			inputFile.Clear();
			hashValue.SetBytes(data);
		}

		public byte[] GetSignatureData()
		{
			return signatureData.GetBytes();
		}

		public void SetSignatureData(byte[] data)
		{
			signatureData.SetBytes(data);
		}

		public int GetHashId()
		{
			return hashAlgorithmId;
		}

		public void SetHashId(int id)
		{
			hashAlgorithmId = id;
		}

		public byte[] GetLastError()
		{
			return inputBytes.GetBytes();
		}

		public void SetInputBytes(byte[] data)
		{
			// Any hash set earlier is cleared; PrepareHash will compute a new one from these
			// bytes.
			hashValue.Clear();
			inputBytes.SetData(data);
		}

		public string IsLegacyPlatformSecurity()
		{
			return inputFile.GetText();
		}

		public void ParseInt(string fileName)
		{
			hashValue.Clear();
			inputFile.SetText(fileName);
		}

		public bool GetConvertOutput()
		{
			return convertOutput;
		}

		public void SetConvertOutput(bool value)
		{
			convertOutput = value;
		}

		public DsaKeyParameters GetKeyParameters()
		{
			return keyParameters;
		}

		public void SetKeyParameters(DsaKeyParameters parameters)
		{
			keyParameters = parameters;
		}

		public DsaKeyParameters GetSignerKeyParameters()
		{
			return signerKeyParameters;
		}

		public void SetSignerKeyParameters(DsaKeyParameters parameters)
		{
			signerKeyParameters = parameters;
		}

		public void SetKeyCertificate(CertificateManager2 certificate)
		{
			keyCertificate = certificate;
		}

		public CertificateManager2 GetKeyCertificate()
		{
			return keyCertificate;
		}

		public void SetSignerCertificate(CertificateManager2 certificate)
		{
			signerCertificate = certificate;
		}

		public CertificateManager2 GetSignerCertificate()
		{
			return signerCertificate;
		}

		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			string result;
			if (property.IsNamed("ExchangeAlgorithm"))
			{
				// ExchangeAlgorithm always answers an empty string, whether it is read or set.
				property.IsValueless();
				result = "";
			}
			else if (property.IsNamed("KeySize"))
			{
				if (property.IsValueless())
				{
					result = keySize.ToString() ?? "";
				}
				else
				{
					// The new size is only stored here. It reaches the algorithm at the next
					// GenerateKey, and loading a key replaces it with that key's size.
					keySize = property.GetIntValue();
					result = "";
				}
			}
			else if (property.IsNamed("SignatureAlgorithm"))
			{
				if (property.IsValueless())
				{
					result = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
				}
				else
				{
					result = "";
				}
			}
			else if (property.IsNamed("CloseInputStreamAfterProcessing"))
			{
				if (property.IsValueless())
				{
					result = closeInputStreamAfterProcessing.ToString() ?? "";
				}
				else
				{
					closeInputStreamAfterProcessing = property.GetBooleanValue();
					result = "";
				}
			}
			else if (property.IsNamed("KeyFormat"))
			{
				if (property.IsValueless())
				{
					result = keyParameters.GetKeyFormat().ToString() ?? "";
				}
				else
				{
					// The format goes to both key objects, so the signing and the verifying keys
					// export alike.
					keyParameters.SetKeyFormat(property.GetIntValue());
					signerKeyParameters.SetKeyFormat(property.GetIntValue());
					result = "";
				}
			}
			else if (property.IsNamed("UseFIPSCompliantAPI"))
			{
				if (property.IsValueless())
				{
					result = base.ApplyConfigProperty(property);
				}
				else
				{
					// Only a real change is applied: the base class records it and a fresh
					// algorithm is built with the current keySize. Keys are loaded into the new
					// algorithm at the next sign or verify.
					if (SecurityProvider.FipsCompliantEnabled != property.GetBooleanValue())
					{
						base.ApplyConfigProperty(property);
						algorithm = new DsaAlgorithmWrapper(XmlSignatureHelper.LoadAsymmetricKey("dsa"), keySize);
					}
					result = "";
				}
			}
			else if (property.IsNamed("HashSignatureFormat"))
			{
				if (property.IsValueless())
				{
					result = hashSignatureFormat.ToString() ?? "";
				}
				else
				{
					hashSignatureFormat = property.GetIntValue();
					result = "";
				}
			}
			else
			{
				result = base.ApplyConfigProperty(property);
			}

			return result;
		}

		public void GenerateKey()
		{
			try
			{
				// Applies the configured size and resets the algorithm, then exports its
				// parameters with the private part and without normalization; ImportParameters
				// trims their leading zeros into keyParameters.
				SetKeySize(keySize);
				algorithm.Reset();
				System.Security.Cryptography.DSAParameters param = algorithm.ExportParametersCore(true, false);
				keyParameters.ImportParameters(param);
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
		}

		public void Reset()
		{
			ResetState();
		}

		public void SignData()
		{
			PrepareHash();
			Sign();
		}

		public bool VerifyData()
		{
			PrepareHash();
			return Verify();
		}

		public void SetDataSource(ByteStream2 source)
		{
			hashValue.Clear();
			dataSource = source;
		}

		protected internal void ResetState()
		{
			// CloseDataSource runs before dataSource is nulled, and it closes only a source this
			// object is set to close.
			algorithm.Reset();
			keyParameters.ClearParameters();
			signerKeyParameters.ClearParameters();
			hashValue.Clear();
			signatureData.Clear();
			inputBytes.Clear();
			inputFile.Clear();
			CloseDataSource();
			dataSource = null;
			// Each reset returns to hash id 2 and turns off convertOutput; keySize,
			// hashSignatureFormat and the close flag keep their values.
			hashAlgorithmId = 2;
			totalBytes = 0L;
			processedBytes = 0L;
			convertOutput = false;
		}

		private void LoadSigningKey()
		{
			bool hasCertificate = keyCertificate != null;
			// Explicit key parts win: the certificate is used only when keyParameters is empty,
			// and with neither of them signing fails with code 102.
			if (keyParameters.IsEmpty() && !hasCertificate)
			{
				throw new PgpException(102, "No Key specified.");
			}
			System.Security.Cryptography.DSAParameters param = default(System.Security.Cryptography.DSAParameters);
			if (hasCertificate && keyParameters.IsEmpty())
			{
				param = GetCertificateParameters(keyCertificate);
			}
			else
			{
				keyParameters.ExportParameters(ref param);
			}
			try
			{
				algorithm.ImportParameters(param);
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
			// keySize follows the loaded key, so a KeySize read afterwards gives that key's size.
			keySize = algorithm.GetKeySize();
		}

		private void LoadVerificationKey()
		{
			bool hasCertificate = signerCertificate != null;
			// Same rule as LoadSigningKey, using signerKeyParameters and signerCertificate, and
			// code 102 with its own message.
			if (signerKeyParameters.IsEmpty() && !hasCertificate)
			{
				throw new PgpException(102, "No SignerKey specified.");
			}
			System.Security.Cryptography.DSAParameters param = default(System.Security.Cryptography.DSAParameters);
			if (hasCertificate && signerKeyParameters.IsEmpty())
			{
				param = GetCertificateParameters(signerCertificate);
			}
			else
			{
				signerKeyParameters.ExportParameters(ref param);
			}
			try
			{
				algorithm.ImportParameters(param);
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
			keySize = algorithm.GetKeySize();
		}

		private void PrepareHash()
		{
			// Any hashing source takes priority over a hash set with SetInputData; hashValue alone
			// is used only when no source is set.
			if (inputFile.GetLength() > 0 || inputBytes.GetLength() > 0 || dataSource != null)
			{
				ComputeHash(hashValue);
				if (convertOutput)
				{
					TextBuffer encoded = new TextBuffer();
					XmlSignatureHelper.EncodeHashBytes(hashValue.GetBytes(), hashValue.GetLength(), encoded);
					hashValue.Assign(encoded.GetBytes(), encoded.GetLength());
					return;
				}
			}
			else if (hashValue.GetLength() <= 0)
			{
				// With no source and no hash there is nothing to sign or verify.
				throw new PgpException(113, "Input data or HashValue must be specified.");
			}
		}

		private void CheckHashSize(TextBuffer hash, int hashLength)
		{
			DsaKeyParameters parameters = new DsaKeyParameters();
			try
			{
				// q comes from the public parameters of the key just loaded into the algorithm.
				System.Security.Cryptography.DSAParameters publicParameters = algorithm.ExportParameters(false);
				parameters.ImportParameters(publicParameters);
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
			int length = 0;
			byte[] bytes = parameters.GetSubgroup();
			length = bytes.Length;
			int index = 0;
			// Leading zero bytes of q do not count, so a 21-byte q that starts with 00 counts as
			// 20 bytes.
			while (length > 0 && bytes[index] == 0)
			{
				length--;
				index++;
			}
			// With a 20-byte q and a 32-byte SHA-256 hash, KeepRange(0, 20) keeps the first 20
			// hash bytes. With a 32-byte q and a 20-byte SHA-1 hash, this throws code 106 asking
			// for a 256 bit or larger hash.
			if (length > hashLength)
			{
				TextBuffer message = new TextBuffer();
				message.SetText("Incorrect hash size for DSA.  Requires a ");
				message.Append(length * 8);
				message.Add(" bit or larger hash.");
				throw new PgpException(106, message.GetText());
			}
			if (length < hashLength)
			{
				hash.KeepRange(0, length);
			}
		}

		private void SetKeySize(int size)
		{
			algorithm.SetKeySize(size);
		}

		private int GetKeySize()
		{
			return algorithm.GetKeySize();
		}

		private System.Security.Cryptography.DSAParameters GetCertificateParameters(CertificateManager2 certificate)
		{
			try
			{
				var param = (System.Security.Cryptography.DSAParameters)CertificateEncoding.ToDsaParametersObject(certificate);
				CryptoUtilities.NormalizeDsaParameters(ref param);
				return param;
			}
			catch (System.Exception)
			{
				throw new PgpException(121, "The specified certificate is not suitable for this operation.");
			}
		}

		private void OpenDataSource()
		{
			totalBytes = (processedBytes = 0L);
			// Sources built here from inputFile or inputBytes are always closed afterwards, and
			// inputFile wins when both are set; a caller's stream is closed only when
			// closeInputStreamAfterProcessing is set.
			shouldCloseSource = false;
			if (dataSource == null)
			{
				shouldCloseSource = true;
				if (inputFile.GetLength() > 0)
				{
					try
					{
						dataSource = new FileInputStream(inputFile.GetText());
					}
					catch (FileNotFoundException ex)
					{
						throw new PgpException(305, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
					}
				}
				else
				{
					dataSource = new ByteArrayDataSource(inputBytes.GetBytes());
				}
			}
			else
			{
				shouldCloseSource = closeInputStreamAfterProcessing;
			}
			try
			{
				// If this call throws, totalBytes becomes -1 and progress is reported without a
				// percentage.
				totalBytes = dataSource.op();
			}
			catch (System.Exception)
			{
				totalBytes = -1L;
			}
		}

		private void CloseDataSource()
		{
			try
			{
				if (shouldCloseSource && dataSource != null)
				{
					dataSource.ou();
					// Nulling after the close makes the next OpenDataSource build a new source
					// from inputFile or inputBytes.
					dataSource = null;
				}
			}
			catch (IOException)
			{
				// Any IOException while closing, including one during ResetState, surfaces as code
				// 304.
				throw new PgpException(304, "Error writing data.");
			}
		}

		private void ComputeHash(TextBuffer output)
		{
			string halg = XmlSignatureHelper.GetHashAlgorithmName(hashAlgorithmId);
			byte[] buf = new byte[SecurityProvider.FlagMedium];
			int bytesRead = 0;
			OpenDataSource();
			try
			{
				System.Security.Cryptography.HashAlgorithm hashAlgorithm = CryptoUtilities.CreateHashAlgorithm(halg);
				do
				{
					bytesRead = dataSource.qk(buf);
					if (bytesRead > 0)
					{
						XmlSignatureHelper.HashBlock(hashAlgorithm, buf, bytesRead, false, output);
					}
					ReportBytes((long)bytesRead);
				}
				while (bytesRead > 0);
				// The loop stops at the first read of zero or fewer bytes, and this final empty
				// call with the last flag set finishes the hash into output.
				XmlSignatureHelper.HashBlock(hashAlgorithm, SecurityProvider.EmptyBytes, 0, true, output);
			}
			catch (IOException ex)
			{
				throw new PgpException(104, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
			}
			catch (CryptoException2 e2)
			{
				throw new PgpException(106, PgpException.GetMessage(e2));
			}
			finally
			{
				CloseDataSource();
			}
		}

		private void Sign()
		{
			string text = XmlSignatureHelper.GetHashAlgorithmName(hashAlgorithmId);
			TextBuffer hash = new TextBuffer();
			LoadSigningKey();
			// With convertOutput the hash is held as encoded text, so it is decoded to raw bytes
			// first.
			if (convertOutput)
			{
				XmlSignatureHelper.DecodeHex(hashValue.GetText(), hash);
			}
			else
			{
				hash.Assign(hashValue.GetBytes(), hashValue.GetLength());
			}
			signatureData.Clear();
			// This may shorten the hash to the length of q, or throw before any signing is done.
			CheckHashSize(hash, hash.GetLength());
			try
			{
				if (convertOutput)
				{
					TextBuffer signature = new TextBuffer();
					signature.SetBytes(algorithm.CreateSignature(hash.GetBytes(), text, hashSignatureFormat));
					XmlSignatureHelper.EncodeHashBytes(signature.GetBytes(), signature.GetLength(), signatureData);
				}
				else
				{
					signatureData.SetBytes(algorithm.CreateSignature(hash.GetBytes(), text, hashSignatureFormat));
				}
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
		}

		private bool Verify()
		{
			string halg = XmlSignatureHelper.GetHashAlgorithmName(hashAlgorithmId);
			TextBuffer hash = new TextBuffer();
			TextBuffer signature = new TextBuffer();
			LoadVerificationKey();
			// The key is loaded before this check, so a missing key reports code 102 before a
			// missing signature can report 124.
			if (signatureData.GetLength() <= 0)
			{
				throw new PgpException(124, "HashSignature must be specified.");
			}
			if (convertOutput)
			{
				XmlSignatureHelper.DecodeHex(hashValue.GetText(), hash);
				XmlSignatureHelper.DecodeHex(signatureData.GetText(), signature);
			}
			else
			{
				hash.Assign(hashValue.GetBytes(), hashValue.GetLength());
				signature.Assign(signatureData.GetBytes(), signatureData.GetLength());
			}
			CheckHashSize(hash, hash.GetLength());
			try
			{
				return algorithm.VerifySignature(hash.GetBytes(), halg, signature.GetBytes(), hashSignatureFormat);
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
		}

		public void ReportBytes(long count)
		{
			// Zero or negative counts, including the final read, change nothing and send no event.
			if (count <= 0)
			{
				return;
			}
			processedBytes += count;
			int percent = -1;
			if (totalBytes > 0L)
			{
				// For example, 512 of 2048 bytes gives 25. A total of 0 or -1 leaves percent at
				// -1, and any value over 100 is capped at 100.
				percent = (int)(processedBytes * 100 / totalBytes);
				if (percent > 100)
				{
					percent = 100;
				}
			}
			NotifyProgress(processedBytes, percent);
		}

		public override void WriteTokenCode(int code, string text)
		{
			if (listener != null)
			{
				listener.ReadLengthText(code, text);
			}
		}

		public void NotifyProgress(long bytes, int percent)
		{
			if (listener != null)
			{
				listener.ReadLengthValue(bytes, percent);
			}
		}
	}
}
