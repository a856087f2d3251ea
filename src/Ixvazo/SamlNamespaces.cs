/*
 * Holds string constants for the SAML 1.0 and 2.0 assertion namespaces, the XML Schema instance
 * namespace, an identity namespace and a set of claim-property URIs. Because they are const, each
 * value is compiled into every place that uses it, so changing one requires rebuilding the
 * callers.
 */
namespace Ixvazo
{
	internal sealed class SamlNamespaces
    {
        public const string SamlV1AssertionNamespace = "urn:oasis:names:tc:SAML:1.0:assertion";

        public const string SamlV2AssertionNamespace = "urn:oasis:names:tc:SAML:2.0:assertion";

        public const string XmlSchemaInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        public const string IdentityNamespace = "http://schemas.microsoft.com/ws/2008/06/identity";

        /// <summary>
        /// The claim-property URIs share one base path and differ only in their final segment.
        /// </summary>
        public const string ClaimAttributeNameProperty = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/attributename";

        public const string ClaimDisplayNameProperty = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/displayname";

        public const string ClaimFormatProperty = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/format";

        public const string ClaimNameQualifierProperty = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/namequalifier";

        public const string ClaimSpNameQualifierProperty = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/spnamequalifier";

        public const string ClaimSpProvidedIdProperty = "http://schemas.xmlsoap.org/ws/2005/05/identity/claimproperties/spprovidedid";
    }
}
