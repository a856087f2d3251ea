/*
 * A plain holder for three strings, a name, a value and a scheme, all starting empty; As2Message
 * keeps a list of these as payload entries and uses the name as a filename and the value as a
 * content type.
 */
using System;
using System.Runtime.CompilerServices;
using talvoria;

namespace talvoria
{
	/// <summary> A name/value pair with an optional scheme.
	/// </summary>
	internal sealed class PropertyEntry:RBk
	{
		public System.String getName()
		{
			return className;
		}
		public void  setName(System.String value)
		{
			className = value;
		}
		public System.String getScheme()
		{
			return scheme;
		}
		public void  setScheme(System.String value)
		{
			scheme = value;
		}
		public System.String getValue()
		{
			return MimeType;
		}
		public void  setValue(System.String value)
		{
			MimeType = value;
		}

		public PropertyEntry()
		{
		}

		public PropertyEntry(System.String name, System.String value):this(name, value, "")
		{
		}

		public PropertyEntry(System.String name, System.String value, System.String scheme)
		{
			this.className = name;
			this.MimeType = value;
			this.scheme = scheme;
		}

		/// <summary>
		/// With scheme "s", name "a" and value "b" this gives "{[s]a=b}", and with an empty scheme
		/// "{[]a=b}".
		/// </summary>
		public override System.String ToString()
		{
			return "{[" + scheme + "]" + className + "=" + MimeType + "}";
		}
		
		private System.String className = "";
		private System.String MimeType = "";
		private System.String scheme = "";
	}
}
