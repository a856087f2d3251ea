/*
 * Shows subpacket 21 as a byte list, naming each entry through
 * PgpCryptoHelper.GetHashAlgorithmName.
 */
namespace Ixvazo
{
	internal sealed class PreferredHashAlgorithmsSubpacket : TypedSubpacket
	{
		public PreferredHashAlgorithmsSubpacket()
			: base()
		{
			SetSubpacketTypeAndFlag(21, 4, false);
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
				textBuffer.Add(PgpCryptoHelper.GetHashAlgorithmName(algorithms[i]));
			}
			return textBuffer.GetText();
		}
	}
}
