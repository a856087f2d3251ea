/*
 * Encodes a SEQUENCE (tag 48) of OtherPrimeInfo children and creates an OtherPrimeInfo for each
 * child on decode.
 */
using System;

namespace Ixvazo
{
	internal sealed class OtherPrimeInfoList : Asn1Constructed
	{
		public OtherPrimeInfoList()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			for (int i = 0; i < children.GetCount(); i++)
			{
				// Any other child type raises error 222.
				if (!(children.Get(i) is OtherPrimeInfo))
				{
					throw new PgpException(222, "Type validation error in OtherPrimeInfos.");
				}
				((OtherPrimeInfo)children.Get(i)).WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override Asn1Sequence CreateChild()
		{
			return new OtherPrimeInfo();
		}
	}
}
