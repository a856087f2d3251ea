/*
 * Ties CipherProcessor to selector 7 and exposes its cipher variant through a setter and a getter.
 */
namespace Ixvazo
{
	internal sealed class FeedbackCipher : CipherProcessor
	{
		public FeedbackCipher(object c, object n) : base(c, n, 7)
		{
		}

		public void SetPaddingMode(int c)
		{
			SetCipherVariant(c);
		}

		public int IsPlatformSecurityEnabled()
		{
			return GetCipherVariant();
		}
	}
}
