using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// AES: Rijndael fixed to 128-bit blocks. The static helpers expand a key slice (r) and run
	/// one block through the schedule (H encrypts, I decrypts) for the GCM and tweaked modes.
	/// </summary>
	internal sealed class AesAlgorithm : BlockCipherAlgorithm
	{
		public AesAlgorithm()
		{
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
		}

		/// <summary>
		/// Expands length key bytes from offset into both schedules and returns the round count.
		/// </summary>
		internal static int ExpandKey(byte[] key, int offset, int length, uint[] encryptSchedule, uint[] decryptSchedule)
		{
			byte[] slice = new byte[length];
			System.Array.Copy(key, offset, slice, 0, length);
			return RijndaelCore.ExpandKey(slice, 16, encryptSchedule, decryptSchedule);
		}

		internal static void EncryptBlock(byte[] block, uint[] schedule, int rounds)
		{
			RijndaelCore.EncryptBlock(block, schedule, rounds, 16);
		}

		internal static void DecryptBlock(byte[] block, uint[] schedule, int rounds)
		{
			RijndaelCore.DecryptBlock(block, schedule, rounds, 16);
		}
	}
}
