using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class BlowfishDecryptor : CipherModeTransform
	{
		private uint[] state;

		internal BlowfishDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize)
			: base(iv, 8, 8, mode, padding, feedbackSize)
		{
			state = BlowfishAlgorithm.ExpandKey(key);
			canReuse = true;
			multiBlock = true;
		}

		/// <summary>
		/// CFB and OFB run the forward cipher in both directions.
		/// </summary>
		protected override void ProcessBlock()
		{
			if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
			{
				BlowfishAlgorithm.EncryptBlock(block, state);
				return;
			}
			BlowfishAlgorithm.DecryptBlock(block, state);
		}
	}
}
