namespace Ixvazo
{
	using System;
	using System.Globalization;

	/// <summary>
	/// WS-Trust sign-on token client. A token request (RequestToken) carries a SAML
	/// assertion for the user, issued by the identity provider and signed with the signing
	/// certificate through AssertionIdPrefixer, in the WS-Security header of a WS-Trust Issue
	/// request for the service provider (AppliesTo); it is posted over HTTP to the endpoint of the
	/// security token service. The answer is read for the issued token, its SAML assertion and
	/// the assertion's attributes; with a token certificate set, the assertion's signature is
	/// verified against it, again through AssertionIdPrefixer. ParseTokenResponse reads a token
	/// answer, a SAML protocol response or an assertion given as text in the same way.
	/// </summary>
	internal class WsTrustTokenClient : HttpRequestClient
	{
		private const int SamlVersion11 = 0;
		private const int AuthSharePointOnline = 0;
		private const string Trust2005 = "http://schemas.xmlsoap.org/ws/2005/02/trust";
		private const string Trust13 = "http://docs.oasis-open.org/ws-sx/ws-trust/200512";
		private const string Saml11 = "urn:oasis:names:tc:SAML:1.0:assertion";
		private const string Saml20 = "urn:oasis:names:tc:SAML:2.0:assertion";

		private IFileEventSink sink;
		private string endpoint = "";
		private string user = "";
		private string identityProvider = "";
		private string serviceProvider = "";
		private string loginUrl = "";
		private string logoutUrl = "";
		private string documentText = "";
		private bool givenRequest;
		private int samlVersion = 1;
		private int authType = AuthSharePointOnline;
		private CertificateManager2 signingCertificate;
		private CertificateManager2 tokenCertificate;
		// What the last answer or text read held.
		private string assertion = "", assertionId = "", issuer = "", audience = "", nameId = "", sessionIndex = "", destination = "";
		private string rawResponse = "", responseXml = "", responseId = "", responseStatus = "", responseIssuer = "";
		private string token = "", tokenId = "", tokenExpiry = "";
		private ObjectList entries = new ObjectList();
		private ObjectList attributes = new ObjectList();
		private ObjectList nodes = new ObjectList();

		public WsTrustTokenClient(object owner, object context) : base(owner, context)
		{
			if (owner is IFileEventSink)
			{
				sink = (IFileEventSink)owner;
			}
		}

		/// <summary>User the signed request assertion is issued for.</summary>
		public void SetUser(string value) { user = value ?? ""; }
		public string GetEndpoint() { return endpoint; }
		public void SetEndpoint(string value) { endpoint = value ?? ""; }
		/// <summary>SAML version of the assertions: 0 SAML 1.1, 1 SAML 2.0.</summary>
		public int GetSamlVersion() { return samlVersion; }
		public void SetSamlVersion(int value) { samlVersion = value; }
		/// <summary>Kind of token service: 0 SharePoint Online (WS-Trust 2005), 1 Dynamics CRM,
		/// 2 ADFS, 3 custom (WS-Trust 1.3).</summary>
		public int GetAuthType() { return authType; }
		public void SetAuthType(int value) { authType = value; }
		public string GetIdentityProvider() { return identityProvider; }
		public void SetIdentityProvider(string value) { identityProvider = value ?? ""; }
		public string GetServiceProvider() { return serviceProvider; }
		public void SetServiceProvider(string value) { serviceProvider = value ?? ""; }
		/// <summary>Sign-in and sign-out pages of the service provider, kept for the caller.</summary>
		public string GetLoginUrl() { return loginUrl; }
		public void SetLoginUrl(string value) { loginUrl = value ?? ""; }
		public string GetLogoutUrl() { return logoutUrl; }
		public void SetLogoutUrl(string value) { logoutUrl = value ?? ""; }
		/// <summary>The token request sent last; when set by the caller, the next request sends it
		/// as it is.</summary>
		public string GetDocumentText() { return documentText; }
		public void SetDocumentText(string value) { documentText = value ?? ""; givenRequest = documentText.Length > 0; }
		/// <summary>Certificate (with private key) that signs the request assertion.</summary>
		public CertificateManager2 GetSigningCertificate() { return signingCertificate; }
		public void SetSigningCertificate(CertificateManager2 value) { signingCertificate = value; }
		/// <summary>Certificate of the token service that signs the tokens it issues.</summary>
		public CertificateManager2 GetTokenCertificate() { return tokenCertificate; }
		public void SetTokenCertificate(CertificateManager2 value) { tokenCertificate = value; }
		public CertificateManager2 hd() { return GetSslClientCertificate(); }
		public void kM(CertificateManager2 value) { SetSslClientCertificate(value); }
		public ProxySettings xs() { return GetProxySettings2(); }
		public void Hf(ProxySettings value) { SetProxySettings(value); }

		public string GetAssertion() { return assertion; }
		public string GetAssertionId() { return assertionId; }
		public string GetIssuer() { return issuer; }
		public string GetAudience() { return audience; }
		public string GetNameId() { return nameId; }
		public string GetSessionIndex() { return sessionIndex; }
		public string GetDestination() { return destination; }
		public string GetRawResponse() { return rawResponse; }
		public string GetResponseXml() { return responseXml; }
		public string GetResponseId() { return responseId; }
		public string GetResponseStatus() { return responseStatus; }
		public string GetResponseIssuer() { return responseIssuer; }
		public string GetToken() { return token; }
		public string GetTokenId() { return tokenId; }
		public string GetTokenExpiry() { return tokenExpiry; }
		/// <summary>The attributes (SamlAttribute) of the assertion.</summary>
		public ObjectList GetEntries() { return entries; }
		/// <summary>The XML attributes and the child elements of the assertion element.</summary>
		public ObjectList GetAttributes() { return attributes; }
		public ObjectList GetNodes() { return nodes; }

		/// <summary>Clears the request document and what the last answer held.</summary>
		public void ClearTokenData()
		{
			SetDocumentText("");
			assertion = assertionId = issuer = audience = nameId = sessionIndex = destination = "";
			rawResponse = responseXml = responseId = responseStatus = responseIssuer = "";
			token = tokenId = tokenExpiry = "";
			entries = new ObjectList();
			attributes = new ObjectList();
			nodes = new ObjectList();
		}

		/// <summary>Requests a token from the token service and reads the answer.</summary>
		public void RequestToken()
		{
			if (endpoint.Length == 0)
			{
				throw new PgpException(ArgumentError, "No token service endpoint specified.");
			}
			if (!givenRequest)
			{
				documentText = BuildRequest();
			}
			givenRequest = false;
			SetUrl(endpoint);
			SetContentType("application/soap+xml; charset=utf-8");
			SetPostData(StringHelper.ToByteArray(documentText));
			if (sink != null)
			{
				sink.OnMessageSent(documentText);
			}
			try
			{
				Post(endpoint);
			}
			catch (PgpException)
			{
				// A SOAP fault comes back as its own error.
				ReadAnswer(GetReturnedContentType().IndexOf("xml", StringComparison.Ordinal) >= 0);
				throw;
			}
			ReadAnswer(true);
			if (sink != null)
			{
				sink.OnTokenReceived(token);
			}
		}

		private void ReadAnswer(bool xml)
		{
			string answer = StringHelper.DecodeUtf8(GetResponseBytes());
			rawResponse = GetStatusLine() + "\r\n" + GetResponseHeaders() + "\r\n" + answer;
			if (xml)
			{
				ParseTokenResponse(answer);
			}
		}

		/// <summary>Reads a token answer (WS-Trust response or SOAP fault), a SAML protocol response
		/// or a SAML assertion.</summary>
		public void ParseTokenResponse(string text)
		{
			XmlStreamParser parser = new XmlStreamParser(null, SyncLock);
			parser.SetBuildDom(true);
			parser.Parse(text, false);
			responseXml = text;
			if (parser.HasNode("/Envelope/Body/Fault"))
			{
				string reason = parser.HasNode("/Envelope/Body/Fault/Reason/Text") ? "/Envelope/Body/Fault/Reason/Text" : "/Envelope/Body/Fault/faultstring";
				parser.ExpectXPath(parser.HasNode(reason) ? reason : "/Envelope/Body/Fault");
				throw new PgpException(ProtocolError, "Token service fault: " + parser.GetDomText());
			}
			string response = "";
			foreach (string path in new string[] { "/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse", "/Envelope/Body/RequestSecurityTokenResponse", "/Response" })
			{
				if (response.Length == 0 && parser.HasNode(path))
				{
					response = path;
				}
			}
			string assertionPath = response.EndsWith("/Response", StringComparison.Ordinal) ? response + "/Assertion" : response.Length > 0 ? response + "/RequestedSecurityToken/Assertion" : "/Assertion";
			responseId = responseStatus = responseIssuer = tokenExpiry = destination = "";
			if (response.Length > 0)
			{
				parser.ExpectXPath(response);
				responseId = parser.FindAttributeValue(response == "/Response" ? "ID" : "Context");
				destination = parser.FindAttributeValue("Destination");
				responseIssuer = Text(parser, response + "/Issuer");
				if (parser.HasNode(response + "/Status/StatusCode"))
				{
					parser.ExpectXPath(response + "/Status/StatusCode");
					responseStatus = parser.FindAttributeValue("Value");
				}
				tokenExpiry = Text(parser, response + "/Lifetime/Expires");
				if (destination.Length == 0)
				{
					destination = Text(parser, response + "/AppliesTo/EndpointReference/Address");
				}
			}
			ReadAssertion(parser, assertionPath);
			if (assertion.Length == 0 && parser.HasNode(response + "/RequestedSecurityToken/BinarySecurityToken"))
			{
				parser.ExpectXPath(response + "/RequestedSecurityToken/BinarySecurityToken");
				token = parser.GetDomText();
				tokenId = parser.FindAttributeValue("Id");
			}
			if (token.Length == 0)
			{
				throw new PgpException(ProtocolError, "No security token found in the response.");
			}
		}

		private static string Text(XmlStreamParser parser, string path)
		{
			if (!parser.HasNode(path))
			{
				return "";
			}
			parser.ExpectXPath(path);
			return parser.GetDomText();
		}

		private void ReadAssertion(XmlStreamParser parser, string path)
		{
			assertion = assertionId = issuer = audience = nameId = sessionIndex = token = tokenId = "";
			entries = new ObjectList();
			attributes = new ObjectList();
			nodes = new ObjectList();
			if (!parser.HasNode(path))
			{
				return;
			}
			parser.ExpectXPath(path);
			assertion = parser.GetPrefixText();
			attributes = parser.GetAttributeList();
			nodes = parser.GetChildNodes();
			bool saml11 = parser.FindAttributeValue("AssertionID").Length > 0;
			assertionId = parser.FindAttributeValue(saml11 ? "AssertionID" : "ID");
			issuer = saml11 ? parser.FindAttributeValue("Issuer") : Text(parser, path + "/Issuer");
			audience = Text(parser, path + (saml11 ? "/Conditions/AudienceRestrictionCondition/Audience" : "/Conditions/AudienceRestriction/Audience"));
			foreach (string statement in new string[] { "/AuthenticationStatement/Subject/NameIdentifier", "/AttributeStatement/Subject/NameIdentifier", "/Subject/NameID" })
			{
				if (nameId.Length == 0)
				{
					nameId = Text(parser, path + statement);
				}
			}
			if (parser.HasNode(path + "/AuthnStatement"))
			{
				parser.ExpectXPath(path + "/AuthnStatement");
				sessionIndex = parser.FindAttributeValue("SessionIndex");
			}
			if (parser.HasNode(path + "/AttributeStatement"))
			{
				parser.ExpectXPath(path + "/AttributeStatement");
				int count = parser.GetNodeIndex();
				for (int i = 1; i <= count; i++)
				{
					parser.ExpectXPath(path + "/AttributeStatement/[" + i + "]");
					string element = parser.GetValueText();
					if (element.Substring(element.IndexOf(':') + 1) == "Attribute")
					{
						entries.Add(new SamlAttribute(parser, saml11));
					}
				}
			}
			token = assertion;
			tokenId = assertionId;
			if (tokenCertificate != null)
			{
				AssertionIdPrefixer verifier = new AssertionIdPrefixer(null, SyncLock, saml11 ? SamlVersion11 : 1);
				verifier.SetAssertion(this);
				verifier.SetBufferedOutput(assertion);
				verifier.Verify();
				if (sink != null)
				{
					sink.OnTokenValidated(assertion);
				}
			}
		}

		/// <summary>The WS-Trust Issue request with the signed assertion for the user.</summary>
		private string BuildRequest()
		{
			bool saml11 = samlVersion == SamlVersion11;
			string trust = authType == AuthSharePointOnline ? Trust2005 : Trust13;
			DateTime now = DateTime.UtcNow;
			string created = now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
			string expires = now.AddMinutes(10).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
			string id = "_" + Guid.NewGuid().ToString("N");
			TextBuffer xml = new TextBuffer();
			if (saml11)
			{
				xml.Add("<saml:Assertion xmlns:saml=\"" + Saml11 + "\" MajorVersion=\"1\" MinorVersion=\"1\" AssertionID=\"" + id + "\" Issuer=\"");
				xml.AppendXmlAttributeValue(identityProvider);
				xml.Add("\" IssueInstant=\"" + created + "\"><saml:Conditions NotBefore=\"" + created + "\" NotOnOrAfter=\"" + expires + "\"><saml:AudienceRestrictionCondition><saml:Audience>");
				xml.AppendXmlText(serviceProvider);
				xml.Add("</saml:Audience></saml:AudienceRestrictionCondition></saml:Conditions><saml:AuthenticationStatement AuthenticationMethod=\"urn:oasis:names:tc:SAML:1.0:am:X509-PKI\" AuthenticationInstant=\"" + created + "\"><saml:Subject><saml:NameIdentifier>");
				xml.AppendXmlText(user);
				xml.Add("</saml:NameIdentifier><saml:SubjectConfirmation><saml:ConfirmationMethod>urn:oasis:names:tc:SAML:1.0:cm:bearer</saml:ConfirmationMethod></saml:SubjectConfirmation></saml:Subject></saml:AuthenticationStatement></saml:Assertion>");
			}
			else
			{
				xml.Add("<saml:Assertion xmlns:saml=\"" + Saml20 + "\" ID=\"" + id + "\" Version=\"2.0\" IssueInstant=\"" + created + "\"><saml:Issuer>");
				xml.AppendXmlText(identityProvider);
				xml.Add("</saml:Issuer><saml:Subject><saml:NameID>");
				xml.AppendXmlText(user);
				xml.Add("</saml:NameID><saml:SubjectConfirmation Method=\"urn:oasis:names:tc:SAML:2.0:cm:bearer\"/></saml:Subject><saml:Conditions NotBefore=\"" + created + "\" NotOnOrAfter=\"" + expires + "\"><saml:AudienceRestriction><saml:Audience>");
				xml.AppendXmlText(serviceProvider);
				xml.Add("</saml:Audience></saml:AudienceRestriction></saml:Conditions><saml:AuthnStatement AuthnInstant=\"" + created + "\" SessionIndex=\"_" + Guid.NewGuid().ToString("N") + "\"><saml:AuthnContext><saml:AuthnContextClassRef>urn:oasis:names:tc:SAML:2.0:ac:classes:X509</saml:AuthnContextClassRef></saml:AuthnContext></saml:AuthnStatement></saml:Assertion>");
			}
			string signed = xml.GetText();
			if (signingCertificate != null)
			{
				// SAML 1.1 references the assertion by AssertionID and takes the signature last, SAML
				// 2.0 by ID with the signature after the Issuer.
				AssertionIdPrefixer signer = new AssertionIdPrefixer(null, SyncLock, saml11 ? SamlVersion11 : 1);
				signer.SetAssertion(this);
				signer.SetInsertionNode(signingCertificate);
				signer.SetBufferedOutput(signed);
				signer.GetConfiguration().Add(new SignatureReference((saml11 ? "@AssertionID=" : "@ID=") + id, id, "SHA256", "", "ENVELOPED,EXC_C14N"));
				signer.SetSignatureMethod("RSA-SHA256");
				signer.SetAlgorithmCode(0);
				signer.SetXPath(saml11 ? "/Assertion" : "/Assertion/Issuer");
				((SecurityProvider)signer).ApplyConfig("SignatureRelationship=" + (saml11 ? 0 : 1));
				signer.IsReady();
				signed = ((XmlOutputWriter)signer).GetOutputText();
			}
			TextBuffer request = new TextBuffer();
			request.Add("<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\" xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\"><s:Header>");
			request.Add("<a:Action s:mustUnderstand=\"1\">" + trust + "/RST/Issue</a:Action><a:MessageID>urn:uuid:" + Guid.NewGuid() + "</a:MessageID><a:To s:mustUnderstand=\"1\">");
			request.AppendXmlText(endpoint);
			request.Add("</a:To><o:Security s:mustUnderstand=\"1\" xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"><u:Timestamp u:Id=\"_0\"><u:Created>" + created + "</u:Created><u:Expires>" + expires + "</u:Expires></u:Timestamp>");
			request.Add(signed);
			request.Add("</o:Security></s:Header><s:Body><t:RequestSecurityToken xmlns:t=\"" + trust + "\"><wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\"><a:EndpointReference><a:Address>");
			request.AppendXmlText(serviceProvider);
			request.Add("</a:Address></a:EndpointReference></wsp:AppliesTo><t:KeyType>" + (trust == Trust2005 ? "http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey" : Trust13 + "/Bearer"));
			request.Add("</t:KeyType><t:RequestType>" + trust + "/Issue</t:RequestType><t:TokenType>" + (saml11 ? Saml11 : Saml20) + "</t:TokenType></t:RequestSecurityToken></s:Body></s:Envelope>");
			return request.GetText();
		}
	}

	/// <summary>An attribute of a SAML assertion: name, first value, the number of values, the
	/// SAML 1.1 namespace or the SAML 2.0 name format and friendly name, the element's prefix and
	/// its XML, and flags the caller may set.</summary>
	internal sealed class SamlAttribute
	{
		private string name, value, nameSpace, prefix, format, friendlyName, xml;
		private int valueCount;
		private int flags;

		public SamlAttribute(XmlStreamParser parser, bool saml11)
		{
			name = parser.FindAttributeValue(saml11 ? "AttributeName" : "Name");
			nameSpace = parser.FindAttributeValue("AttributeNamespace");
			format = parser.FindAttributeValue("NameFormat");
			friendlyName = parser.FindAttributeValue("FriendlyName");
			prefix = parser.GetCurrentDomNode().GetPrefix();
			xml = parser.GetPrefixText();
			valueCount = parser.GetNodeIndex();
			value = "";
			if (valueCount > 0)
			{
				parser.ExpectXPath("[1]");
				value = parser.GetDomText();
			}
		}

		public string GetName() { return name; }
		public string GetValue() { return value; }
		public int GetValueCount() { return valueCount; }
		public int GetFlags() { return flags; }
		public void SetFlags(int value) { flags = value; }
		public string GetNamespace() { return nameSpace; }
		public string GetPrefix() { return prefix; }
		public string GetNameFormat() { return format; }
		public string GetFriendlyName() { return friendlyName; }
		public string GetXml() { return xml; }
	}

	/// <summary>The listener a caller hands SettingsFacade for the token client's events.</summary>
	internal interface ITokenClientListener
	{
		void OnTokenReceived(string token);
		void OnTokenValidated(string token);
		void OnCredentialsChanged(string user, string password, string domain, bool persist);
		void OnErrorRaised(int code, string message);
		void OnMessageSent(string message);
		void ForwardBlob(byte[] data, string name, string type, string source, bool[] accept);
		void ForwardMessage(string message);
		void OnSessionUpdated(string id, string user, string state, bool active);
	}
}
