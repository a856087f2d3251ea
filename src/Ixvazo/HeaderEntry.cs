using System;
namespace Ixvazo
{
    /// <summary>
    /// A name/value pair.
    /// </summary>
    internal sealed class HeaderEntry : ICloneable
    {
		/// <summary>
		/// Instantiate an empty pair.
		/// </summary>
		public HeaderEntry()
		{
		}
		
		/// <summary>
		/// Instantiate this class.
		/// </summary>
		/// <param name="theName">The string.</param>
		/// <param name="theValue">The string.</param>
		public HeaderEntry(System.String theName,System.String theValue)
		{
			name.SetText(theName);
			value.SetText(theValue);
		}
		
		/// <summary>
		/// Get the name.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetName()
		{
			return name.GetText();
		}
		
		/// <summary>
		/// Set the name.
		/// </summary>
		/// <param name="theName">The string.</param>
		public void SetName(System.String theName)
		{
			name.SetText(theName);
		}
		
		/// <summary>
		/// Get the value.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetValue()
		{
			return value.GetText();
		}
		
		/// <summary>
		/// Set the value.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetValue(System.String theValue)
		{
			value.SetText(theValue);
		}
		
		/// <summary>
		/// Copy this instance.
		/// </summary>
		/// <returns>The object.</returns>
		public System.Object Clone()
		{
			// The clone has its own name and value buffers, so changing one leaves the other as is.
			return new HeaderEntry(GetName(), GetValue());
		}
		
		///////////////////////////////////////////////////////////////////////
		//  Name
		private TextBuffer name = new TextBuffer();
		//  Value
		private TextBuffer value = new TextBuffer();
	}
}
