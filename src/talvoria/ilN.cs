/*
 * Holds namespace URIs for SAML 1.0 and 2.0 assertions and for XML Schema instances, plus identity
 * claim-property URIs.
 */
namespace talvoria
{
	internal sealed class ilN
	{
		public const string t = "urn:oasis:names:tc:SAML:1.0:assertion";

		public const string v = "urn:oasis:names:tc:SAML:2.0:assertion";

		public const string M = "http://www.w3.org/2001/XMLSchema-instance";

		public const string U = "http://schemas.microsoft.com/ws/2008/06/identity";

		/// <summary>
		/// These six constants share one claim-properties base URI and differ only in the last
		/// segment: attribute name, display name, format, name qualifier, SP name qualifier and
		/// SP-provided id.
		/// </summary>
		public const string r = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/attributename";

		public const string B = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/displayname";

		public const string L = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/format";

		public const string y = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/namequalifier";

		public const string F = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/spnamequalifier";

		public const string a = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/spprovidedid";
	}
}
