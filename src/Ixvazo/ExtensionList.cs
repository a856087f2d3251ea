/*
 * Models a SEQUENCE (tag 48) of Extension children, creating an Extension object for each child
 * decoded.
 */
using System;

namespace Ixvazo
{
	internal sealed class ExtensionList : Asn1Constructed
	{
		public ExtensionList()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			for (int i = 0; i < children.GetCount(); i++)
			{
				// Error 222 stops the write if any child is not an Extension.
				if (!(children.Get(i) is Extension))
				{
					throw new PgpException(222, "Type validation error in Extensions.");
				}
				((Extension)children.Get(i)).WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override Asn1Sequence CreateChild()
		{
			return new Extension();
		}
	}
}
