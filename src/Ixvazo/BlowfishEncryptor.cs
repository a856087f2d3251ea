using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class BlowfishEncryptor : AeadEncryptor
	{
		private uint[] state;

		internal BlowfishEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize)
			: base(iv, 8, 8, mode, padding, feedbackSize)
		{
			state = BlowfishAlgorithm.ExpandKey(key);
			canReuse = true;
			multiBlock = true;
		}

		protected override void ProcessEcbBlock()
		{
			BlowfishAlgorithm.EncryptBlock(block, state);
		}
	}
}
