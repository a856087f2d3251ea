namespace Ixvazo
{
	/// <summary>
	/// The five parts of a JWE: protected header, encrypted key, initialization vector, cipher
	/// text and authentication tag.
	/// </summary>
	internal sealed class JweComponents
	{
		internal JweHeader Header = new JweHeader();
		internal TextBuffer EncryptedKey = new TextBuffer();
		internal TextBuffer InitVector = new TextBuffer();
		internal TextBuffer CipherText = new TextBuffer();
		internal TextBuffer AuthTag = new TextBuffer();

		/// <summary>Starts over with a fresh header and empty parts.</summary>
		internal void ClearComponents()
		{
			Header = new JweHeader();
			EncryptedKey.Clear();
			InitVector.Clear();
			CipherText.Clear();
			AuthTag.Clear();
		}
	}
}
