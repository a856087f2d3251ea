/*
 * Encodes a SET (tag 49) of AlgorithmIdentifier children and creates that type for each child
 * found while decoding.
 */
using System;

namespace Ixvazo
{
	internal sealed class DigestAlgorithmList : Asn1Constructed
	{
		public DigestAlgorithmList()
		{
			expectedTag = 49;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			for (int i = 0; i < children.GetCount(); i++)
			{
				// A child of any other type raises error 222, and output receives nothing.
				if (!(children.Get(i) is AlgorithmIdentifier))
				{
					throw new PgpException(222, "Type validation error in DigestAlgorithmIdentifiers.");
				}
				((AlgorithmIdentifier)children.Get(i)).WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override Asn1Sequence CreateChild()
		{
			return new AlgorithmIdentifier();
		}
	}
}
