/*
 * Holds a SEQUENCE (tag 48) of an algorithm identifier followed by an octet string, writing the
 * two in that order and decoding them back one after the other.
 */
namespace Ixvazo
{
	internal class AlgorithmAndParameters : Asn1Sequence
	{
		internal AlgorithmOidIdentifier Algorithm = new AlgorithmOidIdentifier();
		internal AlgorithmOidIdentifier w { get { return Algorithm; } set { Algorithm = value; } }

		internal Asn1OctetString Parameters = new Asn1OctetString();
		/// <summary>
		/// EncryptionAlgorithm and EncryptedData, like w and l, return the same two field objects,
		/// so a change made through w is what EncryptionAlgorithm returns.
		/// </summary>
		internal AlgorithmOidIdentifier EncryptionAlgorithm { get { return Algorithm; } }
		internal Asn1OctetString l { get { return Parameters; } }
		internal Asn1OctetString EncryptedData { get { return Parameters; } }

		public AlgorithmAndParameters()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			Algorithm.WriteTo(encoder);
			Parameters.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = Algorithm.DecodeFrom(data, offset);
			// Decoding stops at the offset reached when a part is still incomplete.
			if (!Algorithm.complete)
			{
				return offset;
			}
			offset = Parameters.DecodeFrom(data, offset);
			if (!Parameters.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
