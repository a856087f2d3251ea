/*
 * Holds one structured-data element as an id plus parallel lists of parameter names and values
 * that stay aligned by index. U parses text such as a x="1" into them. ToString renders the
 * bracketed form [a x="1"], and the indexed accessors serve iNf's SDParam settings.
 */
using System;

namespace talvoria
{
	internal sealed class iNw
	{
		private String id = "";
		private RCi paramNames = new RCi();
		private RCi paramValues = new RCi();

		public iNw()
		{
		}
		
		/// <summary>
		/// "-" returns true and changes nothing. Every parameter needs a non-empty name, an '=' and
		/// a quoted value of more than two characters; the first one that fails returns false, and
		/// parameters added before it stay in the lists.
		/// </summary>
		public bool U(String text)
		{
			if ("-".Equals(text)) {
				return true;
			}

			char separator = ' ';
			
			String[] parts = text.Split(separator);
			
			id = parts[0];
			
			for (int index = 1; index < parts.Length; index++) {
				int equalsIndex = parts[index].IndexOf("=", StringComparison.Ordinal);
				if (equalsIndex <= 0 || equalsIndex >= (parts[index].Length - 1)) {
					return false;
				}
				
				String name = parts[index].Substring(0, equalsIndex);
				String value = parts[index].Substring(equalsIndex + 1);
				
				int length = value.Length;
				if (length <= 2 || value[0] != '"' || value[length - 1] != '"') {
					return false;
				}
				
				paramNames.Add(name);
				paramValues.Add(RHz.Nv(value, 1, length - 1));
			}
			
			return true;
		}
		
		public override String ToString()
		{
			// An id a with one parameter x of value 1 renders as [a x="1"]; an element with no
			// parameters renders as [a].
			String result = "[" + id;
			
			for (int index = 0, count = paramNames.T(); index < count; index++) {
				result += (" " + paramNames.s(index) + "=\"" + paramValues.s(index) + "\"");
			}
			result += "]";
			return result;
		}
		
		public String T(int index)
		{
			return (String)paramNames.s(index);
		}
		
		public void s(String name, int index)
		{
			paramNames.Y(name, index);
		}
		
		public String p(int index)
		{
			return (String)paramValues.s(index);
		}
		
		public void R(String value, int index)
		{
			paramValues.Y(value, index);
		}
		
		public String U()
		{
			return id;
		}
		
		public void v(String value)
		{
			id = value;
		}
		
		public int T()
		{
			return paramNames.T();
		}
		
		public void s(int count)
		{
			// U(count) is applied to both lists so names and values keep the same length.
			paramNames.U(count);
			paramValues.U(count);
		}
	}
}
