using System;
using System.Runtime.CompilerServices;

namespace talvoria
{
	/// <summary>  This is a day-to-day transfer class which contains two data member.
	/// One is called the type which is equivalent to the xml tag &quot;type&quot;
	/// in the ebMS specification. The tag is to specify the user 
	/// definable sub-element tag.
	/// One is the value which is to specify the value between the beginning tag and the
	/// ending tag.
	/// </summary>
	internal sealed class PartyId:RBk
	{
		private System.String data = ""; // store 'Value" in the xml element
		private System.String type = ""; // store "Type" attribute for the xml element
		
		public PartyId()
		{
		}
		public PartyId(System.String aType, System.String aValue)
		{
			type = aType;
			data = aValue;
		}
		public System.String getValue()
		{
			return this.data;
		}
		public System.String getType()
		{
			return this.type;
		}
		public void  setValue(System.String aValue)
		{
			this.data = aValue;
		}
		public void  setType(System.String aType)
		{
			this.type = aType;
		}
		public void  clear()
		{
			this.data = "";
			this.type = "";
		}
		public bool isEmpty()
		{
			return (talvoria.RHz.isBlank(this.data) && talvoria.RHz.isBlank(type));
		}
	}
}
