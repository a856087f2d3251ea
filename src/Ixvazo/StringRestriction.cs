/*
 * Describes an XML Schema string type with optional length bounds and writes it as an
 * xs:simpleType whose name encodes those bounds.
 */
namespace Ixvazo {
	internal sealed class StringRestriction : AtomBase
	{
		/// <summary>
		/// A non-positive minl becomes 0. maxl is kept only when it is positive and at least minl,
		/// otherwise -1 means unbounded, so (5, 3) gives String_5_-1_Type.
		/// </summary>
		public StringRestriction(int minl, int maxl)
		{
			minLength = 0;
			maxLength = -1;
			if (minl > 0)
				minLength = minl;
			if (maxl >= minl && maxl > 0)
				maxLength = maxl;
		}

		public bool IsDefaultRestriction()
		{
			return baseType.Equals("xs:string") && minLength == 0 && maxLength == -1;
		}

		public new System.String GetTypeName()
		{
			return "String_" + minLength + "_" + maxLength + "_Type";
		}

		public void WriteSchema(System.Text.StringBuilder buffer, System.String indent)
		{
			buffer.Append(indent + "<xs:simpleType name=\"" + GetTypeName() + "\">\r\n");
			buffer.Append(indent + "  <xs:restriction base=\"" + baseType + "\">\r\n");
			// An unbounded type is written with no length facets at all.
			if (maxLength >= minLength && maxLength > 0)
			{
				buffer.Append(indent + "    <xs:minLength value=\"" + minLength + "\"/>\r\n");
				buffer.Append(indent + "    <xs:maxLength value=\"" + maxLength + "\"/>\r\n");
			}
			buffer.Append(indent + "  </xs:restriction>\r\n");
			buffer.Append(indent + "</xs:simpleType>\r\n");
		}

		public bool IsEquivalentTo(StringRestriction st)
		{
			return (minLength == st.minLength && maxLength == st.maxLength && baseType.Equals(st.baseType));
		}

		private int minLength;
		private int maxLength = -1;
		private System.String baseType = "xs:string";
	}
}
