using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Ixvazo
{
	/// <summary>
	/// CAST-128 (CAST5): 64-bit block, 40 to 128-bit key, CBC with no padding by default. The block
	/// function is the BouncyCastle engine; the modes are the library's own transforms.
	/// </summary>
	internal sealed class Cast5Algorithm : SymmetricCipherBase
	{
		public Cast5Algorithm()
		{
			LegalKeySizesValue = new KeySizes[] { new KeySizes(40, 128, 8) };
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIV(CryptoUtilities.GenerateRandomBytes(BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new Cast5Decryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new Cast5Encryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
		}

		internal static Cast5Engine CreateEngine(byte[] key, bool forEncryption)
		{
			Cast5Engine engine = new Cast5Engine();
			engine.Init(forEncryption, new KeyParameter(key));
			return engine;
		}
	}

	internal sealed class Cast5Encryptor : AeadEncryptor
	{
		private Cast5Engine engine;

		internal Cast5Encryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize)
			: base(iv, 8, 8, mode, padding, feedbackSize)
		{
			engine = Cast5Algorithm.CreateEngine(key, true);
			canReuse = true;
			multiBlock = true;
		}

		protected override void ProcessEcbBlock()
		{
			engine.ProcessBlock(block, 0, block, 0);
		}
	}

	internal sealed class Cast5Decryptor : CipherModeTransform
	{
		private Cast5Engine engine;

		private Cast5Engine forward;

		internal Cast5Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize)
			: base(iv, 8, 8, mode, padding, feedbackSize)
		{
			engine = Cast5Algorithm.CreateEngine(key, false);
			forward = Cast5Algorithm.CreateEngine(key, true);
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
				forward.ProcessBlock(block, 0, block, 0);
				return;
			}
			engine.ProcessBlock(block, 0, block, 0);
		}
	}
}
