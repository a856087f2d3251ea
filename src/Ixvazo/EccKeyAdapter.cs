/*
 * Wraps one asymmetric algorithm object and forwards every key, signing, key-agreement and ECIES
 * call to it, after casting it to CngEcdsa on each call; the adapter keeps no other state, so the
 * curve, the loaded key and the ECIES settings all live in the wrapped object. As EccTransform
 * uses it, a curve is chosen with SetKeySize, then a key is imported or set before signing or
 * deriving. For ECIES, ProcessTransform configures the object first; then either one
 * EncryptFinalWithData/DecryptFinalWithData call follows, or any number of
 * EncryptUpdate/DecryptUpdate calls and then EncryptFinal/DecryptFinal.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class EccKeyAdapter
	{
		/// <summary>
		/// Only GetAlgorithm works without the cast, so any object other than a CngEcdsa makes each
		/// other method throw InvalidCastException.
		/// </summary>
		private AsymmetricAlgorithm algorithm;

		internal EccKeyAdapter(AsymmetricAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}

		protected internal AsymmetricAlgorithm GetAlgorithm()
		{
			return algorithm;
		}

		/// <summary>
		/// The argument is a curve identifier, such as EccTransform.P256Id, not a bit length.
		/// </summary>
		public void SetKeySize(int curve)
		{
			((CngEcdsa)algorithm).SetCurveId(curve);
		}

		public int GetKeySize()
		{
			return ((CngEcdsa)algorithm).GetCurveId();
		}

		public void ResetKey()
		{
			((CngEcdsa)algorithm).ResetKey();
		}

		public void ImportKey(byte[] blob)
		{
			((CngEcdsa)algorithm).ImportEccBlob(blob);
		}

		public CertificateKey ExportParameters(bool includePrivate)
		{
			return ((CngEcdsa)algorithm).ExportParameters(includePrivate);
		}

		public byte[] ExportKeyBlob(bool privateKey, bool keyAgreement)
		{
			return ((CngEcdsa)algorithm).ExportKeyBlob(privateKey, keyAgreement);
		}

		public void SetEdDsaContext(byte[] context)
		{
			((CngEcdsa)algorithm).SetContext(context);
		}

		/// <summary>
		/// Returns the wrapped object's pure-EdDSA flag, which SetPrehashed writes.
		/// </summary>
		public bool HasKeyData()
		{
			return ((CngEcdsa)algorithm).IsPureEdDsa();
		}

		public void SetPrehashed(bool value)
		{
			((CngEcdsa)algorithm).SetPureEdDsa(value);
		}

		public void SetInternalSecurityApi(bool value)
		{
			((CngEcdsa)algorithm).SetCngMode(value);
		}

		public bool UsesInternalSecurityApi()
		{
			return ((CngEcdsa)algorithm).IsCngMode();
		}

		public void SetStrictKeyValidation(bool value)
		{
			((CngEcdsa)algorithm).SetValidatePrivateKey(value);
		}

		public bool IsStrictKeyValidation()
		{
			return ((CngEcdsa)algorithm).IsValidatePrivateKey();
		}

		public void SetKeyParams(CertificateKey parameters)
		{
			((CngEcdsa)algorithm).ImportParameters(parameters);
		}

		public void SetCofactorMode(int format)
		{
			((CngEcdsa)algorithm).SetSignatureFormat(format);
		}

		public byte[] SignHash(byte[] hash)
		{
			return ((CngEcdsa)algorithm).SignHash(hash);
		}

		public bool VerifyHash(byte[] hash, byte[] signature)
		{
			return ((CngEcdsa)algorithm).VerifyHash(hash, signature);
		}
		
		/// <summary>
		/// Passes the peer's public parameters and the concatenation-KDF fields through unchanged.
		/// </summary>
		public byte[] EncryptWithParams(CertificateKey parameters, string hashName, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo)
		{
			return ((CngEcdsa)algorithm).DeriveKeyMaterial(parameters, hashName, algorithmId, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);
		}

		public byte[] EncryptWithKeyMode(CertificateKey parameters, int mode, byte[] prepend, byte[] append, byte[] hmacKey)
		{
			return ((CngEcdsa)algorithm).DeriveSharedSecret(parameters, mode, prepend, append, hmacKey);
		}
		
		public byte[] SignData(byte[] data)
		{
			return ((CngEcdsa)algorithm).SignEdDsa(data);
		}

		public bool VerifyData(byte[] data, byte[] signature)
		{
			return ((CngEcdsa)algorithm).VerifyEdDsa(data, signature);
		}

		/// <summary>
		/// Stores the full ECIES configuration in the wrapped object; the update and final calls
		/// below read it from there.
		/// </summary>
		public void ProcessTransform(byte[] sharedSecret, int encryptionKeySize, int hmacKeySize, int derivationMode, int pointFormat, int counterSize, byte[] hmacInfo, int kdf, byte[] kdfInfo, bool option, bool encrypt, bool oldKeyDerivation)
		{
			((CngEcdsa)algorithm).ConfigureEcies(sharedSecret, encryptionKeySize, hmacKeySize, derivationMode, pointFormat, counterSize, hmacInfo, kdf, kdfInfo, option, encrypt, oldKeyDerivation);
		}

		public byte[] EncryptFinalWithData(byte[] data)
		{
			return ((CngEcdsa)algorithm).EncryptEcies(data);
		}

		public byte[] DecryptFinalWithData(byte[] data)
		{
			return ((CngEcdsa)algorithm).DecryptEcies(data);
		}

		public byte[] EncryptUpdate(byte[] data, int offset, int count)
		{
			return ((CngEcdsa)algorithm).TransformEncrypt(data, offset, count);
		}

		public byte[] DecryptUpdate(byte[] data, int offset, int count)
		{
			return ((CngEcdsa)algorithm).TransformDecrypt(data, offset, count);
		}

		public byte[] EncryptFinal()
		{
			return ((CngEcdsa)algorithm).FinalizeEncryption();
		}

		public byte[] DecryptFinal()
		{
			return ((CngEcdsa)algorithm).FinalizeDecryption();
		}
	}
}
