using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// ChaCha20 stream decryption for WideBlockCipher; tweak is the initial block counter.
	/// </summary>
	internal sealed class WideBlockDecryptor : CipherModeTransform
	{
		private ChaCha20Core engine;

		internal WideBlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, long tweak)
			: base(iv, 64, 64, mode, padding, 512)
		{
			engine = new ChaCha20Core();
			engine.Initialize(key, iv, 0);
			if (tweak != 0)
			{
				engine.SetCounter((ulong)tweak);
			}
			isStreamMode = true;
			canReuse = false;
			multiBlock = true;
		}

		protected override void ProcessBlock()
		{
			engine.ProcessBytes(block);
		}
	}
}
