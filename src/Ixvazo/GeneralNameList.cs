/*
 * Encodes a SEQUENCE (tag 48) of GeneralName children and creates a GeneralName for each child
 * when decoding.
 */
using System;

namespace Ixvazo
{
	internal sealed class GeneralNameList : Asn1Constructed
	{
		public GeneralNameList()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			for (int i = 0; i < children.GetCount(); i++)
			{
				// Any other child type raises error 222 before output receives anything.
				if (!(children.Get(i) is GeneralName))
				{
					throw new PgpException(222, "Type validation error in Extensions.");
				}
				((GeneralName)children.Get(i)).WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override Asn1Sequence CreateChild()
		{
			return new GeneralName();
		}
	}
}
