/*
 * Encodes a SEQUENCE (tag 48) whose children must all be Attribute objects, and creates Attribute
 * children when decoding.
 */
using System;

namespace Ixvazo
{
	internal sealed class AttributeList : Asn1Constructed
	{
		public AttributeList()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			for (int i = 0; i < children.GetCount(); i++)
			{
				// Any child of another type stops the write with error 222, before output receives
				// anything.
				if (!(children.Get(i) is Attribute))
				{
					throw new PgpException(222, "Type validation error in PrivateKeyAttributes.");
				}
				((Attribute)children.Get(i)).WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override Asn1Sequence CreateChild()
		{
			return new Attribute();
		}
	}
}
