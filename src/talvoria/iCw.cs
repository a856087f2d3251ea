namespace talvoria {
/// <summary>
/// A string length restriction written out as an XML Schema simple type.
/// </summary>
internal sealed class iCw : RBk {

 //< Attributes
   private int minLength; //< -1 <= minLength <= maxLength
   private int maxLength = -1; //< -1 <= minLength <= maxLength, -1 == no limits
   private string baseType = "xs:string";
 //< Attributes

 //> scope
   public iCw(int minimum, int maximum) {
     minLength = 0;
     maxLength = -1;
     if (minimum > 0) {
       minLength = minimum;
     }//< minimum > 0
     if (maximum >= minimum && maximum > 0) {
       maxLength = maximum;
     }//< maximum >= minimum && maximum > 0
   }//< iCw(int minimum, int maximum)
 //< scope

 //> api
   public bool L() {
     // True only for an unrestricted xs:string.
     return this.baseType.Equals("xs:string") && minLength == 0 && maxLength == -1;
   }//< bool L()
   public string s() {
     return "String_" + minLength.ToString() + "_" + maxLength.ToString() + "_Type";
   }//< string s()
   public void U(System.Text.StringBuilder builder, string indent) {
     builder.Append(indent + "<xs:simpleType name=\"" + this.s() + "\">\r\n");
     builder.Append(indent + "  <xs:restriction base=\"" + this.baseType + "\">\r\n");
     // Both facets are written only when a max limit exists.
     if (maxLength >= minLength && maxLength > 0) {
       builder.Append(indent + "    <xs:minLength value=\"" + minLength.ToString() + "\"/>\r\n");
       builder.Append(indent + "    <xs:maxLength value=\"" + maxLength.ToString() + "\"/>\r\n");
     }//< maxLength >= minLength && maxLength > 0
     builder.Append(indent + "  </xs:restriction>\r\n");
     builder.Append(indent + "</xs:simpleType>\r\n");
   }//< void U(System.Text.StringBuilder builder, string indent)
   public bool L(iCw other) {
     return minLength == other.minLength && maxLength == other.maxLength && this.baseType.Equals(other.baseType);
   }//< bool L(iCw other)
 //< api
}//< class iCw : RBk
}//< namespace talvoria
