/*
 * Encodes a SET (tag 49) of SignerInfo children and creates a SignerInfo for each child on decode.
 */
using System;

namespace Ixvazo
{
	internal sealed class SignerInfoList : Asn1Constructed
	{
		public SignerInfoList()
		{
			expectedTag = 49;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			for (int i = 0; i < children.GetCount(); i++)
			{
				// Any other child type raises error 222.
				if (!(children.Get(i) is SignerInfo))
				{
					throw new PgpException(222, "Type validation error in SignerInfos.");
				}
				((SignerInfo)children.Get(i)).WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override Asn1Sequence CreateChild()
		{
			return new SignerInfo();
		}
	}
}
