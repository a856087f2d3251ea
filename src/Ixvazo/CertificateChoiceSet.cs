/*
 * Holds a SET (tag 49) of certificate choices, creating a CertificateChoice for each child on
 * decode and offering count, indexed access and adding as thin wrappers over the base class.
 */
using System;

namespace Ixvazo
{
	internal sealed class CertificateChoiceSet : Asn1Constructed
	{
		internal int Size() { return ChildCount(); }

		internal Asn1Sequence GetItem(int index) { return GetChild(index); }

		internal void AddItem(Asn1Sequence item) { AddChild(item); }

		public CertificateChoiceSet()
		{
			expectedTag = 49;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			for (int i = 0; i < children.GetCount(); i++)
			{
				// Children are checked and written in list order; a child that is not an
				// Asn1Sequence raises error 222.
				if (!(children.Get(i) is Asn1Sequence))
				{
					throw new PgpException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
				}
				((CertificateChoice)children.Get(i)).WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override Asn1Sequence CreateChild()
		{
			return new CertificateChoice();
		}
	}
}
