namespace Ixvazo
{
	using System;

	/// <summary>
	/// Base of the SharePoint web-service clients. A call starts with IsPlatformSecurityEnabled,
	/// names the service method with BuildSoapHeaders or BuildSoapAction, adds parameters with
	/// SetXmlResponse (text), AddXmlParameter (XML) or X (binary), and posts the envelope to a
	/// service page of the site with ParseLong. The response is then read through SelectPath and
	/// the attribute readers SetServerCaKey, PassThrough and GetResponseBool.
	/// </summary>
	internal abstract class SharePointClient2 : SoapClientCall
	{
		/// <summary>Error raised when a setting that a request needs is missing.</summary>
		public const int SessionTimeoutCode = 904;

		private const int AuthFormBased = 6;
		private const int AuthSharePointOnline = 7;
		private const string ServiceNamespace = "http://schemas.microsoft.com/sharepoint/soap/";

		/// <summary>Site URL, always ending with a slash; the service paths are relative to it.</summary>
		protected internal TextBuffer SiteUrl = new TextBuffer();
		/// <summary>Explicit target URL; empty unless set.</summary>
		protected internal TextBuffer TargetSiteUrl = new TextBuffer();
		protected internal TextBuffer ListsServicePath = new TextBuffer("_vti_bin/Lists.asmx");
		protected internal TextBuffer ViewsServicePath = new TextBuffer("_vti_bin/Views.asmx");
		protected internal TextBuffer WebsServicePath = new TextBuffer("_vti_bin/Webs.asmx");
		protected internal TextBuffer UserGroupServicePath = new TextBuffer("_vti_bin/UserGroup.asmx");
		protected internal TextBuffer PermissionsServicePath = new TextBuffer("_vti_bin/Permissions.asmx");
		protected internal TextBuffer VersionsServicePath = new TextBuffer("_vti_bin/Versions.asmx");
		protected internal TextBuffer AdminServicePath = new TextBuffer("_vti_adm/Admin.asmx");
		/// <summary>Comma-separated field names requested by AppendViewFields; empty for all.</summary>
		protected internal TextBuffer includedFields = new TextBuffer();

		private int authMode = HttpRequestClient.AuthNtlm;
		private string user = "";
		private string password = "";
		private bool signedIn;

		public SharePointClient2(object listener, object owner) : base(listener, owner)
		{
			// Document/literal calls: the method element carries the service namespace as its
			// default namespace, so the parameters are in it too; no SOAP encoding style.
			base.ApplyConfigProperty(new ConfigProperty("MethodNamespacePrefix="));
			base.PassThrough("");
		}

		/// <summary>Authentication method: the HTTP schemes 0 to 5, 6 form based, 7 SharePoint Online.</summary>
		public new int GetCharsetModeValue()
		{
			return authMode;
		}

		public void SetAuthMode(int mode)
		{
			authMode = mode;
			signedIn = false;
		}

		/// <summary>User name.</summary>
		public new string IsReady()
		{
			return user;
		}

		public void SetUserName2(string value)
		{
			user = value ?? "";
			signedIn = false;
		}

		/// <summary>Password.</summary>
		public new string GetConfiguration()
		{
			return password;
		}

		public new void SetSoapAction(string value)
		{
			password = value ?? "";
			signedIn = false;
		}

		/// <summary>Site URL.</summary>
		public new string GetSyncLock()
		{
			return SiteUrl.GetText();
		}

		public new void HasChildPath(string value)
		{
			SiteUrl.SetText(value ?? "");
			if (SiteUrl.GetLength() > 0 && !SiteUrl.GetText().EndsWith("/", StringComparison.Ordinal))
			{
				SiteUrl.Add("/");
			}
			signedIn = false;
		}

		/// <summary>Starts a new request: signs in first when the method needs cookies, then
		/// clears the parameters of the previous call.</summary>
		public new void IsPlatformSecurityEnabled()
		{
			EnsureFormCookies();
			EnsureSpOnlineCookies();
			GetParameters().Clear();
		}

		/// <summary>Names a method of the default SharePoint namespace.</summary>
		protected internal void BuildSoapHeaders(string method, TextBuffer resultPath)
		{
			BuildSoapAction(method, "", resultPath);
		}

		/// <summary>Names the method and its namespace below the SharePoint SOAP namespace, and
		/// gives the path of the method's result element in the response.</summary>
		protected internal void BuildSoapAction(string method, string ns, TextBuffer resultPath)
		{
			SetMethodName(method);
			SetEncoding(ServiceNamespace + ns);
			base.SetSoapAction(ServiceNamespace + ns + method);
			resultPath.SetText("/Envelope/Body/" + method + "Response/" + method + "Result");
		}

		/// <summary>Adds a parameter whose value is text.</summary>
		public void SetXmlResponse(string name, string value)
		{
			TextBuffer escaped = new TextBuffer();
			escaped.AppendXmlText(value);
			AddParameter(name, escaped.GetText());
		}

		/// <summary>Adds a parameter whose value is XML.</summary>
		public void AddXmlParameter(string name, string xml)
		{
			AddParameter(name, xml ?? "");
		}

		/// <summary>Adds a parameter whose value is the first length bytes, base64 encoded.</summary>
		public void AddBase64Parameter(string name, byte[] data, int length)
		{
			AddParameter(name, Convert.ToBase64String(data ?? SecurityProvider.EmptyBytes, 0, length));
		}

		/// <summary>Posts the request to the service page and parses the response, unless
		/// ParseResponse is off.</summary>
		public new void ParseLong(string servicePath)
		{
			ExecuteRequestInternal(servicePath, parseResponse);
		}

		public void ExecuteRequestInternal(string servicePath, bool parse)
		{
			ApplyCredentials();
			SetRequestUrl(servicePath);
			bool saved = parseResponse;
			parseResponse = parse;
			try
			{
				GetLocalPath();
			}
			finally
			{
				parseResponse = saved;
			}
		}

		/// <summary>Sets the request URL; a relative one is taken from the site URL.</summary>
		protected internal void SetRequestUrl(string url)
		{
			SetUrl(url.IndexOf("://", StringComparison.Ordinal) > 0 ? url : SiteUrl.GetText() + url.TrimStart('/'));
		}

		/// <summary>Value of an attribute of the selected response element, or "".</summary>
		public new string SetServerCaKey(string name)
		{
			return LookupPrefix(name) ?? "";
		}

		public new int PassThrough(string name)
		{
			return ((SecurityProvider)this).ParseIntLenient(SetServerCaKey(name));
		}

		public bool GetResponseBool(string name)
		{
			string value = SetServerCaKey(name);
			return StringHelper.EqualsIgnoreCase(value, "true") || value == "1";
		}

		/// <summary>Value of an output parameter of the last response.</summary>
		public string GetSoapResponseValue(string name)
		{
			return SetAuthorizationString(name);
		}

		/// <summary>Calls a method of a service page with the given XML as the method's content
		/// and returns the response text.</summary>
		public string SendRequest(string method, string servicePath, string body)
		{
			TextBuffer resultPath = new TextBuffer();
			IsPlatformSecurityEnabled();
			BuildSoapHeaders(method, resultPath);
			ApplyCredentials();
			SetRequestUrl(servicePath);
			SetContentType(GetContentType3());
			SetRequestXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + GetSoapNamespace() + "\"><soap:Body><" + method + " xmlns=\"" + GetState() + "\">" + body + "</" + method + "></soap:Body></soap:Envelope>");
			GetResponseState();
			if (parseResponse)
			{
				LoadRequest();
			}
			return GetRequestXml();
		}

		/// <summary>Hands the user and password to HTTP for the HTTP authentication methods.</summary>
		private void ApplyCredentials()
		{
			if (authMode == AuthFormBased || authMode == AuthSharePointOnline)
			{
				EnsureFormCookies();
				EnsureSpOnlineCookies();
				return;
			}
			SetAuthScheme(authMode);
			SetUserName(user);
			SetPassword(password);
		}

		/// <summary>Form-based method: logs in through the Authentication service once; the
		/// server's session cookie is then sent with every request.</summary>
		protected internal void EnsureFormCookies()
		{
			if (authMode != AuthFormBased || signedIn)
			{
				return;
			}
			TextBuffer resultPath = new TextBuffer();
			GetParameters().Clear();
			BuildSoapHeaders("Login", resultPath);
			SetXmlResponse("username", user);
			SetXmlResponse("password", password);
			SetAuthScheme(HttpRequestClient.AuthNone);
			SetRequestUrl("_vti_bin/Authentication.asmx");
			GetLocalPath();
			SelectPath(resultPath.GetText() + "/ErrorCode");
			if (!StringHelper.EqualsIgnoreCase(GetBodyContent(), "NoError"))
			{
				throw new PgpException(SoapClientCall.ErrorSoapFault, "Login failed: " + GetBodyContent());
			}
			GetParameters().Clear();
			signedIn = true;
		}

		/// <summary>SharePoint Online: gets a security token for the site from the online STS and
		/// signs in with it once; the sign-in cookies are then sent with every request.</summary>
		protected internal void EnsureSpOnlineCookies()
		{
			if (authMode != AuthSharePointOnline || signedIn)
			{
				return;
			}
			Uri site = new Uri(SiteUrl.GetText());
			TextBuffer envelope = new TextBuffer();
			envelope.Add("<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\" xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\"><s:Header>");
			envelope.Add("<a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action><a:ReplyTo><a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address></a:ReplyTo>");
			envelope.Add("<a:To s:mustUnderstand=\"1\">https://login.microsoftonline.com/extSTS.srf</a:To><o:Security s:mustUnderstand=\"1\" xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"><o:UsernameToken><o:Username>");
			envelope.AppendXmlText(user);
			envelope.Add("</o:Username><o:Password>");
			envelope.AppendXmlText(password);
			envelope.Add("</o:Password></o:UsernameToken></o:Security></s:Header><s:Body><t:RequestSecurityToken xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"><wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\"><a:EndpointReference><a:Address>");
			envelope.AppendXmlText(site.Scheme + "://" + site.Authority + "/");
			envelope.Add("</a:Address></a:EndpointReference></wsp:AppliesTo><t:KeyType>http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey</t:KeyType><t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType><t:TokenType>urn:oasis:names:tc:SAML:1.0:assertion</t:TokenType></t:RequestSecurityToken></s:Body></s:Envelope>");
			SetAuthScheme(HttpRequestClient.AuthNone);
			PostRaw("https://login.microsoftonline.com/extSTS.srf", "application/soap+xml; charset=utf-8", envelope.GetText());
			LoadRequest();
			string tokenPath = "/Envelope/Body/RequestSecurityTokenResponse/RequestedSecurityToken/BinarySecurityToken";
			if (!HasXPath(tokenPath))
			{
				throw new PgpException(SoapClientCall.ErrorSoapFault, "SharePoint Online sign-in failed: no security token returned.");
			}
			SelectPath(tokenPath);
			PostRaw(site.Scheme + "://" + site.Authority + "/_forms/default.aspx?wa=wsignin1.0", "application/x-www-form-urlencoded", GetBodyContent());
			signedIn = true;
		}

		private void PostRaw(string url, string contentType, string body)
		{
			SetUrl(url);
			SetContentType(contentType);
			try
			{
				SetRequestXml(body);
				GetResponseState();
			}
			finally
			{
				SetContentType("");
			}
		}

		/// <summary>Reads the whole stream into the sink.</summary>
		protected internal void CopyStreamToSink(ByteStream2 source, ByteBuffer3 sink)
		{
			byte[] block = new byte[SecurityProvider.FlagWide];
			int count;
			while ((count = source.Read(block)) > 0)
			{
				sink.AppendBytes(block, count);
			}
		}

		/// <summary>Reads the whole file into the sink.</summary>
		protected internal void CopyFileToSink(string fileName, ByteBuffer3 sink)
		{
			byte[] data;
			try
			{
				data = System.IO.File.ReadAllBytes(fileName);
			}
			catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
			{
				throw new PgpException(908, "The local filename you provided is invalid: " + e.Message);
			}
			sink.AppendBytes(data, data.Length);
		}

		/// <summary>Writes the ViewFields element for the included fields, or nothing when all
		/// fields are wanted. Unless raw, the names are encoded as SharePoint column names.</summary>
		protected internal void AppendViewFields(TextBuffer target, bool raw)
		{
			target.Clear();
			if (includedFields.GetLength() == 0)
			{
				return;
			}
			target.Add("<ViewFields>");
			foreach (string field in includedFields.GetText().Split(','))
			{
				TextBuffer name = new TextBuffer(field.Trim());
				TextBuffer column = new TextBuffer();
				if (raw)
				{
					column.Assign(name);
				}
				else
				{
					EncodeColumnNames(name, column);
				}
				target.Add("<FieldRef Name=\"");
				target.AppendXmlAttributeValue(column.GetText());
				target.Add("\" />");
			}
			target.Add("</ViewFields>");
		}

		/// <summary>True when the field is among the included fields, when none are named, or
		/// when unnamed fields are wanted too.</summary>
		protected internal bool IsFieldIncluded(string name, bool includeUnspecified)
		{
			if (includeUnspecified || includedFields.GetLength() == 0)
			{
				return true;
			}
			foreach (string field in includedFields.GetText().Split(','))
			{
				if (StringHelper.EqualsIgnoreCase(field.Trim(), name))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Encodes a field name as a column name: characters not allowed in an XML name
		/// become _xHHHH_.</summary>
		protected internal void EncodeColumnNames(TextBuffer name, TextBuffer column)
		{
			string text = name.GetText();
			column.Clear();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				bool allowed = char.IsLetter(c) || c == '_' || (i > 0 && (char.IsDigit(c) || c == '-' || c == '.'));
				if (allowed && !(c == '_' && i + 1 < text.Length && text[i + 1] == 'x'))
				{
					column.Add(c);
				}
				else
				{
					column.Add("_x" + ((int)c).ToString("x4") + "_");
				}
			}
		}

		/// <summary>Turns a row attribute name back into the field name: drops the "ows_" prefix
		/// and decodes _xHHHH_ sequences.</summary>
		protected internal void DecodeColumnNames(TextBuffer column, TextBuffer name)
		{
			string text = column.GetText();
			if (text.StartsWith("ows_", StringComparison.Ordinal))
			{
				text = text.Substring(4);
			}
			name.Clear();
			for (int i = 0; i < text.Length; i++)
			{
				int code;
				if (text[i] == '_' && i + 6 < text.Length && text[i + 1] == 'x' && text[i + 6] == '_' && int.TryParse(text.Substring(i + 2, 4), System.Globalization.NumberStyles.HexNumber, null, out code))
				{
					name.Add((char)code);
					i += 6;
				}
				else
				{
					name.Add(text[i]);
				}
			}
		}
	}
}
