/*
 * Encodes a SEQUENCE (tag 48) of object identifiers and creates an Asn1ObjectId for each child
 * decoded.
 */
using System;

namespace Ixvazo
{
	internal sealed class KeyPurposeIdList : Asn1Constructed
	{
		public KeyPurposeIdList()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			for (int i = 0; i < children.GetCount(); i++)
			{
				// A child of any other type raises error 222.
				if (!(children.Get(i) is Asn1ObjectId))
				{
					throw new PgpException(222, "Type validation error in ExtKeyUsage.");
				}
				((Asn1ObjectId)children.Get(i)).WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override Asn1Sequence CreateChild()
		{
			return new Asn1ObjectId();
		}
	}
}
