namespace Ixvazo
{
	/// <summary>
	/// Keyring of a key manager: KeyringManager under the names its owner calls.
	/// </summary>
	internal sealed class Keyring : KeyringManager
	{
		/// <summary>Loads the public and secret keyring files found under path.</summary>
		internal void Open(string path, string publicFile, string secretFile)
		{
			LoadKeyFiles(path, publicFile, secretFile);
		}

		internal void OpenFromBytes(byte[] publicData, int publicLength, byte[] secretData, int secretLength)
		{
			LoadKeyData(publicData, publicLength, secretData, secretLength);
		}

		internal void Save(string path, string publicFile, string secretFile)
		{
			SaveKeyring(path, publicFile, secretFile);
		}

		internal void Import(string path, string publicFile, string secretFile, TextBuffer keyId, bool allKeys)
		{
			ImportKeyFile(path, publicFile, secretFile, keyId, allKeys);
		}

		internal void ImportFromBytes(byte[] data, int length, TextBuffer keyId, bool allKeys)
		{
			ImportKeyData(data, length, keyId, allKeys);
		}

		internal void Delete(string keyId)
		{
			DeleteKey(keyId);
		}

		internal void Clear()
		{
			ClearKeys();
		}

		/// <summary>Whether keys that fail to parse are skipped instead of failing the load.</summary>
		internal bool GetContinueOnInvalidKey()
		{
			return IsStrict();
		}

		internal void SetContinueOnInvalidKey(bool value)
		{
			SetStrict(value);
		}

		internal void SetOwner(PgpPacketHandler owner)
		{
			SetListener(owner);
		}
	}
}
