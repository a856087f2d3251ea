namespace Ixvazo
{
	/// <summary>
	/// The settings SessionWrapper2 (SessionWrapper2.cs) starts its core and its XPath with. Each
	/// holds the empty default: the core's string setters that take them accept only empty
	/// values, and Reset puts the same fields back to "".
	/// </summary>
	internal static class Setting
	{
		internal const string StyleSheet__ReviewRequired__1 = "";
		internal const string Version__ReviewRequired__2 = "";
		internal const string MappingMode__ReviewRequired__3 = "";
		internal const string Encoding__ReviewRequired__4 = "";
		internal const string FormLayoutTemplate__ReviewRequired__7 = "";
		internal const string Writer__ReviewRequired__8 = "";
		internal const string Reader__ReviewRequired__9 = "";
		internal const string PropertyVisibility__ReviewRequired__10 = "";
		internal const string NamingMode__ReviewRequired__11 = "";
		internal const string CodePage__ReviewRequired__12 = "";
	}
}
