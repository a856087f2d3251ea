/*
 * Passes 22, 4 and false to SetSubpacketTypeAndFlag, with indentLevel 3, and prints each body byte
 * as a compression algorithm name.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag22 : TypedSubpacket
	{
		public RawPacketTag22()
			: base()
		{
			SetSubpacketTypeAndFlag(22, 4, false);
			indentLevel = 3;
		}

		public override string ToString()
		{
			base.ToString();
			byte[] algorithms = this.GetBytes();
			// Reads IsSubpacket() bytes from GetBytes and adds ", " before each name.
			for (int index = 0; index < this.IsSubpacket(); index++)
			{
				textBuffer.Add(", ");
				textBuffer.Add(PgpCryptoHelper.GetCompressionAlgorithmName(algorithms[index]));
			}
			return textBuffer.GetText();
		}
	}
}
