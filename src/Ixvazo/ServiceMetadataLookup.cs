/*
 * Looks up service metadata for a participant over HTTP and reports what it finds to an optional
 * callback. BuildServiceUrl makes the request URL from participantId, participantScheme and
 * smlDomain. QueryMetadata fetches the participant's service group and collects its document
 * references. CompareOrdinal fetches the metadata for one document and fills the processes list.
 * Parsed items go to the IContactWriter callback as they are read. Results are added to the lists,
 * which are only cleared by ResetTransferState.
 */
using System;

using Ixvazo;

namespace Ixvazo
{
	internal sealed class ServiceMetadataLookup : HttpRequestClient
	{
		/// <summary>
		/// Holds one parsed process. The parser stores the ProcessIdentifier text in identifier,
		/// its scheme attribute in transport, and the process Extension markup in scheme.
		/// </summary>
		private sealed class ProcessInfo
		{
			private string identifier;
			private string scheme;
			private string transport;
			/// <summary>
			/// Starts as an empty list, so a process with no ServiceEndpointList still returns a
			/// list rather than null.
			/// </summary>
			private ObjectList endpoints = new ObjectList();

			public ProcessInfo()
			{
				identifier = "";
				scheme = "";
				transport = "";
			}
			public ProcessInfo(string identifier, string scheme, string transport)
			{
				this.identifier = identifier;
				this.scheme = scheme;
				this.transport = transport;
			}
			public string GetScheme()
			{
				return scheme;
			}
			public void SetScheme(string value)
			{
				scheme = value;
			}
			public string GetIdentifier()
			{
				return identifier;
			}
			public void SetIdentifier(string value)
			{
				identifier = value;
			}
			public string GetTransport()
			{
				return transport;
			}
			public void SetTransport(string value)
			{
				transport = value;
			}
			public ObjectList GetEndpoints()
			{
				return endpoints;
			}
			public void SetEndpoints(ObjectList value)
			{
				endpoints = value;
			}
		}
		/// <summary>
		/// Null unless the owner passed to the constructor implements IContactWriter or SetCallback
		/// is used; when it is null, every Publish and forward method does nothing.
		/// </summary>
		private IContactWriter callback;
		private string participantId;
		private string participantScheme;
		private ObjectList documentReferences = new ObjectList();
		private string documentId;
		private ObjectList processes = new ObjectList();
		/// <summary>
		/// Index into processes used by the process accessors; -1 means no process is selected.
		/// </summary>
		private int selectedIndex = -1;
		private string smlDomain;
		private CertificateManager2 signature;
		/// <summary>
		/// Metadata text supplied through the "Response" property; when it is set, LoadMetadata
		/// parses it instead of sending a request.
		/// </summary>
		private string responseText;

		/// <summary>
		/// A single encoder, set up in the constructor, is shared by EncodeIdentifier and
		/// DecodeIdentifier, so its input and output buffers are overwritten by each call.
		/// </summary>
		private AuthEncodingStream encoder;

		public ServiceMetadataLookup(object owner, object syncLock)
			: base(owner, syncLock)
		{
			encoder = new AuthEncodingStream(null, syncLock);
			encoder.SetMode(3);
			encoder.SetPadding(true);
			if (owner is IContactWriter)
			{
				callback = (IContactWriter)owner;
			}
		}
		public ObjectList GetDocumentReferences()
		{
			return documentReferences;
		}
		public void SetDocumentReferences(ObjectList value)
		{
			documentReferences = value;
		}
		/// <summary>
		/// The getters use selectedIndex without checking it, unlike the setters below, which do
		/// nothing when the index is outside 0..count-1.
		/// </summary>
		public ObjectList GetProcessEndpoints()
		{
			return ((ProcessInfo)processes.Get(selectedIndex)).GetEndpoints();
		}
		public void SetProcessEndpoints(ObjectList value)
		{
			((ProcessInfo)processes.Get(selectedIndex)).SetEndpoints(value);
		}
		public string GetParticipantId()
		{
			return participantId;
		}
		/// <summary>
		/// Despite its name, this stores the participant identifier that BuildServiceUrl needs;
		/// ParseServiceInformation also overwrites it from the response.
		/// </summary>
		public void SetAuthorizationString(string value)
		{
			participantId = value;
		}
		public string GetParticipantScheme()
		{
			return participantScheme;
		}
		/// <summary>
		/// Stores the participant scheme, which BuildServiceUrl uses both as a URL host label and
		/// in the encoded "scheme::id" path segment.
		/// </summary>
		public void SetThreadCulture(string value)
		{
			participantScheme = value;
		}
		public string GetDocumentId()
		{
			return documentId;
		}
		/// <summary>
		/// Stores documentId; the parsers call it with the Extension markup of a ServiceInformation
		/// or ServiceGroup.
		/// </summary>
		public void ApplyConfig(string value)
		{
			documentId = value;
		}
		public int GetProcessCount()
		{
			return processes.GetCount();
		}
		public void SetProcessCount(int value)
		{
			processes.SetCount(value);
		}
		public int GetSelectedIndex()
		{
			return selectedIndex;
		}
		public void SetSelectedIndex(int value)
		{
			selectedIndex = value;
		}
		public string GetProcessIdentifier()
		{
			return ((ProcessInfo)processes.Get(selectedIndex)).GetIdentifier();
		}
		public void SetProcessIdentifier(string value)
		{
			if (selectedIndex < processes.GetCount() && selectedIndex >= 0)
			{
				((ProcessInfo)processes.Get(selectedIndex)).SetIdentifier(value);
			}
		}
		public string GetProcessScheme()
		{
			return ((ProcessInfo)processes.Get(selectedIndex)).GetScheme();
		}
		/// <summary>
		/// Sets the selected process's scheme field, with the same bounds check as
		/// SetProcessIdentifier.
		/// </summary>
		public void Head(string value)
		{
			if (selectedIndex < processes.GetCount() && selectedIndex >= 0)
			{
				((ProcessInfo)processes.Get(selectedIndex)).SetScheme(value);
			}
		}
		public string GetProcessTransport()
		{
			return ((ProcessInfo)processes.Get(selectedIndex)).GetTransport();
		}
		/// <summary>
		/// Sets the selected process's transport field when selectedIndex is in range.
		/// </summary>
		public void GetLength(string value)
		{
			if (selectedIndex < processes.GetCount() && selectedIndex >= 0)
			{
				((ProcessInfo)processes.Get(selectedIndex)).SetTransport(value);
			}
		}
		public IContactWriter GetCallback()
		{
			return callback;
		}
		public void SetCallback(IContactWriter value)
		{
			callback = value;
		}
		public string GetSmlDomain()
		{
			return smlDomain;
		}
		public void PassThrough(string value)
		{
			smlDomain = value;
		}
		public CertificateManager2 GetSignature()
		{
			return signature;
		}
		public void SetSignature(CertificateManager2 value)
		{
			signature = value;
		}
		public CertificateManager2 GetAgentCertificate() { return GetRemoteCertificate(); }

		/// <summary>
		/// Checks only the document arguments here; BuildServiceUrl then requires the participant
		/// fields and smlDomain.
		/// </summary>
		public void CompareOrdinal(string documentIdentifier, string documentScheme)
		{
			if (StringHelper.IsEmpty(documentIdentifier) || StringHelper.IsEmpty(documentScheme))
			{
				throw new PgpException("documentId and documentScheme are required.");
			}
			LookupDocument(documentIdentifier, documentScheme);
		}
		/// <summary>
		/// Passes no document arguments, so the URL ends at the participant segment, and the reply
		/// is parsed as a ServiceGroup. Unlike CompareOrdinal, this path ignores responseText and
		/// always sends a request.
		/// </summary>
		public void QueryMetadata()
		{
			string url = BuildServiceUrl(null, null);
			Get(url);
			string response = StringHelper.GetString(GetResponseBytes());
			ParseServiceGroup(response);
		}
		public void ResetLookup()
		{
			ResetTransferState();
		}

		/// <summary>
		/// "TransferredHeaders" is read-only and only handled when it has no value. "Response"
		/// returns the stored text when it has no value and stores the raw value otherwise. Every
		/// other property goes to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("TransferredHeaders") && property.IsValueless())
			{
				return GetResponseHeaders();
			}
			else if (property.IsNamed("Response"))
			{
				if (property.IsValueless())
				{
					return responseText;
				}
				else
				{
					responseText = property.GetRawValue();
				}
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			// Reached only after storing a Response value.
			return "";
		}
		public void PublishDocument(string identifier, string qualifier, byte[] data)
		{
			if (callback != null)
			{
				callback.WriteContactData(identifier, qualifier, data);
			}
		}
		/// <summary>
		/// Called once per parsed process, after its endpoints have been published.
		/// </summary>
		public void PublishEndpoint(string participant, string participantSchemeValue, string document, string documentSchemeValue, string process, string processScheme)
		{
			if (callback != null)
			{
				callback.WriteContactDetail(participant, participantSchemeValue, document, documentSchemeValue, process, processScheme);
			}
		}
		public void PublishServiceGroup(string identifier, string scheme, string href)
		{
			if (callback != null)
			{
				callback.WriteContactEntry(identifier, scheme, href);
			}
		}
		public void ForwardTriple(int code, string first, string second)
		{
			if (callback != null)
			{
				callback.WriteContactPair(code, first, second);
			}
		}
		public override void WriteTokenCode(int code, string text)
		{
			if (callback != null)
			{
				callback.WriteContactCode(code, text);
			}
		}
		/// <summary>
		/// The callback can set accept[0] to false to reject a redirect; FollowRedirect checks it
		/// after this returns.
		/// </summary>
		public override void RaiseRedirect(string location, bool[] accept)
		{
			if (callback != null)
			{
				callback.WriteContactFlags(location, accept);
			}
		}
		private string BuildServiceUrl(string documentIdentifier, string documentScheme)
		{
			// This check runs outside the try block, so its exception is not wrapped again.
			if (StringHelper.IsEmpty(participantId) || StringHelper.IsEmpty(participantScheme) || StringHelper.IsEmpty(smlDomain))
			{
				throw new PgpException("participantId, participantScheme, smlDomain are required.");
			}

			try
			{
				string url = smlDomain;
				if (!Hl7Utilities.ToLowerCase(smlDomain).StartsWith("http://", StringComparison.Ordinal) && !Hl7Utilities.ToLowerCase(smlDomain).StartsWith("https://", StringComparison.Ordinal))
				{
					url = "http://b-";
					byte[] hash;
					hash = CryptoUtilities.ComputeHashOf("MD5", StringHelper.GetBytes(Hl7Utilities.ToLowerCase(participantId)));
					url += StringHelper.GetString(AuthEncodingStream.HexEncode(hash, false));
					url = url + "." + participantScheme;
					url = url + "." + smlDomain;
				}

				if (!url.EndsWith("/", StringComparison.Ordinal))
				{
					url += "/";
				}
				url += EncodeIdentifier(participantScheme + "::" + participantId);

				// Both document parts must be non-empty to add the /services segment; otherwise
				// the participant URL is returned.
				if (!StringHelper.IsEmpty(documentIdentifier) && !StringHelper.IsEmpty(documentScheme))
				{
					url += "/services";
					url = url + "/" + EncodeIdentifier(documentScheme + "::" + documentIdentifier);
				}

				return url;
			}
			catch (Exception ex)
			{
				// Any failure while hashing or encoding is rethrown as a PgpException with the
				// original exception attached.
				throw new PgpException(ex, PgpException.GetMessage(ex));
			}
		}
		private void LookupDocument(string documentIdentifier, string documentScheme)
		{
			LoadMetadata(BuildServiceUrl(documentIdentifier, documentScheme));
		}
		/// <summary>
		/// A preset responseText skips the HTTP request entirely, and url is then unused.
		/// </summary>
		private void LoadMetadata(string url)
		{
			string xml = responseText;
			if (StringHelper.IsEmpty(xml))
			{
				Get(url);
				xml = StringHelper.GetString(GetResponseBytes());
			}
			ParseMetadata(xml);
		}
		/// <summary>
		/// Checks run in order. A signed wrapper is unwrapped by re-parsing the markup of its inner
		/// ServiceMetadata, which then takes one of the other two branches. A document matching
		/// none of the three is ignored without error.
		/// </summary>
		private void ParseMetadata(string xml)
		{
			XmlStreamParser parser = new XmlStreamParser(null, SyncLock);
			parser.SetBuildDom(true);
			parser.WriteRaw(xml);
			if (parser.HasNode("/SignedServiceMetadata/ServiceMetadata"))
			{
				parser.ExpectXPath("/SignedServiceMetadata/ServiceMetadata");
				ParseMetadata(parser.GetPrefixText());
				return;
			}
			if (parser.HasNode("/ServiceMetadata/ServiceInformation"))
			{
				ParseServiceInformation(parser);
				return;
			}
			if (parser.HasNode("/ServiceMetadata/Redirect"))
			{
				FollowRedirect(parser);
				return;
			}
		}
		/// <summary>
		/// Overwrites participantId and participantScheme from the response, and appends each
		/// process to processes without clearing earlier ones.
		/// </summary>
		private void ParseServiceInformation(XmlStreamParser parser)
		{
			string documentIdentifier = "";
			string documentScheme = "";
			if (parser.HasNode("/ServiceMetadata/ServiceInformation/ParticipantIdentifier"))
			{
				parser.ExpectXPath("/ServiceMetadata/ServiceInformation/ParticipantIdentifier");
				SetAuthorizationString(parser.GetDomText());
				SetThreadCulture(parser.GetAttributeValue("scheme", true));
			}

			if (parser.HasNode("/ServiceMetadata/ServiceInformation/DocumentIdentifier"))
			{
				parser.ExpectXPath("/ServiceMetadata/ServiceInformation/DocumentIdentifier");
				documentIdentifier = parser.GetDomText();
				documentScheme = parser.GetAttributeValue("scheme", true);
			}
			string processPath = "/ServiceMetadata/ServiceInformation/ProcessList/Process";
			// XPath positions start at 1, and the loop stops at the first missing index, so a gap
			// ends parsing.
			for (int i = 1; parser.HasNode(processPath + "[" + i.ToString() + "]"); i += 1)
			{
				string processItemPath = processPath + "[" + i.ToString() + "]";
				ProcessInfo process = new ProcessInfo();
				if (parser.HasNode(processItemPath + "/ProcessIdentifier"))
				{
					parser.ExpectXPath(processItemPath + "/ProcessIdentifier");
					process.SetIdentifier(parser.GetDomText());
					process.SetTransport(parser.GetAttributeValue("scheme", true));
				}

				if (parser.HasNode(processItemPath + "/ServiceEndpointList"))
				{
					ObjectList endpoints = new ObjectList();
					for (int j = 1; parser.HasNode(processItemPath + "/ServiceEndpointList/Endpoint[" + j.ToString() + "]"); j += 1)
					{
						EdiHeaderData endpoint = new EdiHeaderData();
						string endpointPath = processItemPath + "/ServiceEndpointList/Endpoint[" + j.ToString() + "]";
						parser.ExpectXPath(endpointPath);
						endpoint.SetQualifier(parser.GetAttributeValue("transportProfile", true));
						string address = GetNodeText(parser, endpointPath + "/EndpointURI");
						// Falls back to EndpointReference/Address when EndpointURI is absent or
						// empty.
						if (StringHelper.IsEmpty(address))
						{
							address = GetNodeText(parser, endpointPath + "/EndpointReference/Address");
						}
						endpoint.SetIdentifier(address);
						// Any value other than a case-insensitive "true", including a missing
						// node, gives false.
						endpoint.SetEnabled(StringHelper.EqualsIgnoreCase(GetNodeText(parser, endpointPath + "/RequireBusinessLevelSignature"), "true"));
						endpoint.SetSuffix(GetNodeText(parser, endpointPath + "/MinimumAuthenticationLevel"));
						endpoint.SetDelimiter(GetNodeText(parser, endpointPath + "/ServiceActivationDate"));
						endpoint.SetVersion(GetNodeText(parser, endpointPath + "/ServiceExpirationDate"));
						endpoint.SetBytes(StringHelper.DecodeBase64(GetNodeText(parser, endpointPath + "/Certificate")));
						endpoint.SetTerminator(GetNodeText(parser, endpointPath + "/ServiceDescription"));
						endpoint.SetLabel(GetNodeText(parser, endpointPath + "/TechnicalContactUrl"));
						endpoint.SetAgency(GetNodeText(parser, endpointPath + "/TechnicalInformationUrl"));
						endpoint.SetAgency(GetNodeText(parser, endpointPath + "/TechnicalInformationUrl"));
						if (parser.HasNode(endpointPath + "/Extension"))
						{
							parser.ExpectXPath(endpointPath + "/Extension");
							endpoint.SetPrefix(parser.GetPrefixText());
						}

						// Each endpoint is published to the callback before it is added, so the
						// callback sees endpoints in document order.
						PublishDocument(endpoint.GetIdentifier(), endpoint.GetQualifier(), endpoint.GetBytes());
						endpoints.Add(endpoint);
					}

					process.SetEndpoints(endpoints);
				}

				if (parser.HasNode(processItemPath + "/Extension"))
				{
					parser.ExpectXPath(processItemPath + "/Extension");
					process.SetScheme(parser.GetPrefixText());
				}

				PublishEndpoint(participantId, participantScheme, documentIdentifier, documentScheme, process.GetIdentifier(), process.GetTransport());
				processes.Add(process);
			}

			if (parser.HasNode("/ServiceMetadata/ServiceInformation/Extension"))
			{
				parser.ExpectXPath("/ServiceMetadata/ServiceInformation/Extension");
				ApplyConfig(parser.GetPrefixText());
			}
		}
		/// <summary>
		/// Throws when href is empty or the callback rejects it. Otherwise it loads the target,
		/// which may itself redirect again.
		/// </summary>
		private void FollowRedirect(XmlStreamParser parser)
		{
			parser.ExpectXPath("/ServiceMetadata/Redirect");
			string href = parser.GetAttributeValue("href", true);
			if (StringHelper.IsEmpty(href))
			{
				throw new PgpException("Redirect href can't be null or empty.");
			}
			bool[] accept = new bool[] { true };
			RaiseRedirect(href, accept);
			if (!accept[0])
			{
				throw new PgpException("Redirect reject");
			}
			// Clearing the preset text makes LoadMetadata fetch href. Without this, the same
			// redirecting text would be parsed again, recursing without end.
			responseText = null;
			LoadMetadata(href);
		}
		private void ParseServiceGroup(string xml)
		{
			XmlStreamParser parser = new XmlStreamParser(null, SyncLock);
			parser.SetBuildDom(true);
			parser.WriteRaw(xml);
			string referencePath = "/ServiceGroup/ServiceMetadataReferenceCollection/ServiceMetadataReference";
			for (int i = 1; parser.HasNode(referencePath + "[" + i.ToString() + "]"); i += 1)
			{
				parser.ExpectXPath(referencePath + "[" + i.ToString() + "]");
				string href = parser.GetAttributeValue("href", true);
				if (StringHelper.IsEmpty(href))
				{
					continue;
				}
				// "/services/" is 10 characters, so index + 10 is where the reference starts. For
				// example, with index 5 the reference starts at 15, and an href of length 15 or
				// less has nothing after the marker and is skipped.
				int index = href.IndexOf("/services/", StringComparison.Ordinal);
				if (index <= -1 || href.Length <= index + 10)
				{
					continue;
				}
				string reference = StringHelper.Substring(href, index + 10);
				reference = DecodeIdentifier(reference);
				// Splits on the first "::". For "sch::id", index is 3, giving scheme "sch" and
				// identifier "id"; "sch::" has length 5, which is not greater than index + 2, so
				// it is skipped.
				index = reference.IndexOf("::", StringComparison.Ordinal);
				if (index <= -1 || reference.Length <= index + 2)
				{
					continue;
				}
				string scheme = StringHelper.Substring(reference, 0, index);
				string identifier = StringHelper.Substring(reference, index + 2);
				ContentInfo2 documentReference = new ContentInfo2();
				documentReference.SetIdentifier(identifier);
				documentReference.SetDomain(scheme);
				documentReference.SetQualifier(href);
				documentReferences.Add(documentReference);
				PublishServiceGroup(identifier, scheme, href);
			}

			if (parser.HasNode("/ServiceGroup/Extension"))
			{
				parser.ExpectXPath("/ServiceGroup/Extension");
				ApplyConfig(parser.GetPrefixText());
			}
		}
		/// <summary>
		/// Calls the base reset first, then replaces the lists with new instances, so lists
		/// returned earlier by the getters keep their old contents.
		/// </summary>
		protected internal override void ResetTransferState()
		{
			base.ResetTransferState();
			participantId = null;
			participantScheme = null;
			documentReferences = new ObjectList();
			documentId = null;
			processes = new ObjectList();
			selectedIndex = -1;
			smlDomain = null;
			signature = null;
			responseText = null;
		}
		/// <summary>
		/// Returns "" rather than null for a missing node, so callers can test with IsEmpty or
		/// compare strings directly.
		/// </summary>
		private static string GetNodeText(XmlStreamParser parser, string path)
		{
			if (parser.HasNode(path))
			{
				parser.ExpectXPath(path);
				return parser.GetDomText();
			}
			return "";
		}
		private string EncodeIdentifier(string value)
		{
			encoder.SetInput(StringHelper.GetBytes(value));
			encoder.EncodeAll();
			return StringHelper.GetString(encoder.GetEncoded());
		}
		/// <summary>
		/// Reverses EncodeIdentifier using the same shared encoder, so its earlier output is
		/// replaced.
		/// </summary>
		private string DecodeIdentifier(string value)
		{
			encoder.LoadEncoded(StringHelper.GetBytes(value));
			encoder.DecodeAll();
			return StringHelper.GetString(encoder.GetDecoded());
		}
	}
}
