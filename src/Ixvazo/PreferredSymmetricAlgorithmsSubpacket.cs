/*
 * Shows subpacket 11 as a byte list, naming each entry through
 * PgpCryptoHelper.GetSymmetricAlgorithmName.
 */
namespace Ixvazo
{
	internal sealed class PreferredSymmetricAlgorithmsSubpacket : TypedSubpacket
	{
		public PreferredSymmetricAlgorithmsSubpacket()
			: base()
		{
			SetSubpacketTypeAndFlag(11, 4, false);
			indentLevel = 3;
		}

		public override string ToString()
		{
			base.ToString();
			byte[] algorithms = GetBytes();
			// IsSubpacket here is the TypedSubpacket member, which returns the body length.
			for (int i = 0; i < IsSubpacket(); i++)
			{
				textBuffer.Add(", ");
				textBuffer.Add(PgpCryptoHelper.GetSymmetricAlgorithmName(algorithms[i]));
			}
			return textBuffer.GetText();
		}
	}
}
