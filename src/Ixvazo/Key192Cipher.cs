/*
 * Sets up a CipherProcessor with selector 8 and key size 192.
 */
namespace Ixvazo
{
	internal sealed class Key192Cipher : CipherProcessor
	{
		public Key192Cipher(object c, object n) : base(c, n, 8)
		{
			SetKeySize(192);
		}
	}
}
