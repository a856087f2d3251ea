namespace Ixvazo
{
	internal partial class AesGcm96
	{
		internal sealed class GcmEncryptor96 : GcmStream
		{
			internal GcmEncryptor96(byte[] key, byte[] iv, byte[] associatedData, int tagLength, int feedbackSize)
				: base(key, iv, associatedData, null, tagLength, true)
			{
			}
		}

		internal sealed class GcmDecryptor96 : GcmStream
		{
			internal GcmDecryptor96(byte[] key, byte[] iv, byte[] associatedData, byte[] tag, int tagLength, int feedbackSize)
				: base(key, iv, associatedData, tag, tagLength, false)
			{
			}
		}
	}

	internal partial class AesGcmWide
	{
		internal sealed class GcmEncryptorWide : GcmStream
		{
			internal GcmEncryptorWide(byte[] key, byte[] iv, byte[] associatedData, int tagLength, int feedbackSize)
				: base(key, iv, associatedData, null, tagLength, true)
			{
			}
		}

		internal sealed class GcmDecryptorWide : GcmStream
		{
			internal GcmDecryptorWide(byte[] key, byte[] iv, byte[] associatedData, byte[] tag, int tagLength, int feedbackSize)
				: base(key, iv, associatedData, tag, tagLength, false)
			{
			}
		}
	}
}
