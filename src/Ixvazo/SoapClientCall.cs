using System;

namespace Ixvazo
{
	/// <summary>Calls remote methods through SOAP, passing in parameters and
	/// receiving results.</summary>
	/// <remarks>The <see cref="SoapClientCall"/> class builds (serializes) SOAP requests,
	/// sends them over HTTP and parses (deserializes) SOAP responses.
	/// </remarks>
	internal class SoapClientCall : HttpRequestClient
	{
		/// <summary>Another operation is in progress.</summary>
		public const int ErrorBusy = 168;
		public const int ErrorInvalidState = 169;
		public const int ErrorNotSupported = 170;
		/// <summary>Non-blank method name required.</summary>
		public const int ErrorNoMethodName = 171;
		/// <summary>Non-blank method URI required.</summary>
		public const int ErrorNoMethodUri = 172;
		/// <summary>SOAP fault returned by SOAP server.</summary>
		public const int ErrorSoapFault = 173;
		/// <summary>SOAP parameter is undefined.</summary>
		public const int ErrorParameterNotFound = 174;

		private const int OperationInterrupt = 0;
		private const int OperationCall = 1;
		private const int OperationReset = 2;
		private const int OperationBuild = 3;
		private const int OperationSend = 4;
		private const int OperationParse = 5;

		private const int SoapVersion11 = 0;
		private const int SoapVersion12 = 1;

		private const int BufferLength = 65536;

		private const string DefaultEnvelopePrefix = "SOAP-ENV";
		private const string Soap11EnvelopeUri = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string Soap12EnvelopeUri = "http://www.w3.org/2003/05/soap-envelope";
		private const string Soap11EncodingUri = "http://schemas.xmlsoap.org/soap/encoding/";
		private const string NoEncodingUri = "http://www.w3.org/2003/05/soap-envelope/encoding/none";

		/// <summary>Parameter values are escaped as XML text.</summary>
		public const int ParameterEscaped = 0;
		/// <summary>Parameter values are written as they are.</summary>
		public const int ParameterRaw = 1;
		/// <summary>Parameter values are written as raw bytes.</summary>
		public const int ParameterXml = 2;

		private int currentOperation;
		private int soapVersion;
		private XmlStreamParser parser;
		private IItemSender sender;
		private int encodingMode = ParameterRaw;
		private string encodingStyle = Soap11EncodingUri;
		private string methodUri = "";
		private string methodName = "";
		private string headerXml = "";
		private string soapAction = "";
		private ObjectList parameters = new ObjectList();
		private string methodNamespacePrefix = "m";
		private string encodingStyleNamespacePrefix = "encodingStyle";
		private string methodAttributes = "";

		/// <summary>True to parse the response from server for SOAP values, false to
		/// leave it intact.</summary>
		protected internal bool parseResponse = true;

		/// <summary>Initializes a new instance of the <see cref="SoapClientCall" />
		/// class with the specified owner object and controller (if any).</summary>
		public SoapClientCall(object owner, object onComplete)
			: base(owner, onComplete)
		{
			if (owner is IItemSender)
			{
				sender = (IItemSender)owner;
			}
			SetTransferLimit(0L);
			parser = new XmlStreamParser(null, onComplete);
			try
			{
				parser.SetNestingFlag(true);
				parser.SetBuildDom(true);
				SetParameterCount(0);
			}
			catch (PgpException)
			{
			}
			SetPreAuthenticate(true);
		}

		/// <summary>Releases the XML parser used for the responses.</summary>
		public override void DisposeManaged(bool finalized)
		{
			if (parser != null)
			{
				parser.Dispose();
			}
			base.DisposeManaged(finalized);
		}

		/// <summary>Gets the text of the request packet.</summary>
		/// <value>Text of the SOAP request.</value>
		public string GetPostDataAfterNegotiate()
		{
			return StringHelper.DecodeUtf8(GetPostData());
		}

		/// <summary>Gets or sets a property of the component, identified by the specified
		/// property name.</summary>
		/// <param name="iPropID">Property whose value should be retrieved or set.</param>
		/// <returns>Internal property value.</returns>
		protected internal override string ApplyConfigProperty(ConfigProperty iPropID)
		{
			if (iPropID.IsNamed("IgnoreBadAttributePrefixes") || iPropID.IsNamed("IgnoreBadElementPrefixes") || iPropID.IsNamed("CacheContent") || iPropID.IsNamed("PreserveWhitespace"))
			{
				return parser.ApplyConfigProperty(iPropID);
			}
			if (iPropID.IsNamed("MethodNamespacePrefix"))
			{
				if (iPropID.IsValueless())
				{
					return methodNamespacePrefix;
				}
				methodNamespacePrefix = iPropID.GetRawValue();
			}
			else if (iPropID.IsNamed("EncodingStyleNamespacePrefix"))
			{
				if (iPropID.IsValueless())
				{
					return encodingStyleNamespacePrefix;
				}
				encodingStyleNamespacePrefix = iPropID.GetRawValue();
			}
			else if (iPropID.IsNamed("XSubTree") && iPropID.IsValueless())
			{
				return GetCharsetModeValue();
			}
			else if (iPropID.IsNamed("RequestPacket") && iPropID.IsValueless())
			{
				return GetPostDataAfterNegotiate();
			}
			else if (iPropID.IsNamed("MethodAttributes"))
			{
				if (iPropID.IsValueless())
				{
					return methodAttributes;
				}
				methodAttributes = iPropID.GetRawValue();
			}
			else if (iPropID.IsNamed("SoapVersion"))
			{
				if (iPropID.IsValueless())
				{
					return soapVersion.ToString();
				}
				SetSoapVersion(iPropID.GetIntValue());
			}
			else if (iPropID.IsNamed("ParseResponse"))
			{
				if (iPropID.IsValueless())
				{
					return parseResponse.ToString() ?? "";
				}
				parseResponse = iPropID.GetBooleanValue();
			}
			else
			{
				return base.ApplyConfigProperty(iPropID);
			}
			return "";
		}

		/// <summary>Builds the SOAP request packet without sending it.</summary>
		public void GetSynchronizeEvents()
		{
			StartRequest(OperationBuild);
		}

		/// <summary>Parses the current response for SOAP values.</summary>
		public void GetActiveThread()
		{
			StartRequest(OperationParse);
		}

		/// <summary>Interrupts the current operation.</summary>
		public override void Interrupt()
		{
			StartRequest(OperationInterrupt);
		}

		/// <summary>Clears the object.</summary>
		/// <remarks>Cleans up the engine so that it can be used again.</remarks>
		public override void Reset()
		{
			StartRequest(OperationReset);
		}

		/// <summary>Sends the current SOAP request to the server.</summary>
		public void GetResponseState()
		{
			StartRequest(OperationSend);
		}

		/// <summary>Builds the SOAP request, sends it to the server and parses the response.</summary>
		public void GetLocalPath()
		{
			StartRequest(OperationCall);
		}

		/// <summary>Returns the value of a method parameter, given the parameter's
		/// name.</summary>
		/// <returns>Value of the parameter.</returns>
		public string SetAuthorizationString(string ParamName)
		{
			for (int i = 0; i < parameters.GetCount(); i++)
			{
				SoapParameter a = (SoapParameter)parameters.Get(i);
				if (a.GetName().Equals(ParamName))
				{
					return a.GetValue();
				}
			}
			throw new PgpException(ErrorParameterNotFound, "The requested parameter was not found.");
		}

		/// <summary>Adds a namespace declaration to the root of the SOAP request.</summary>
		public void AddHeader(string HeaderName, string HeaderValue)
		{
			parser.GetNamespaceList().Add(new XmlNamespace(HeaderValue, HeaderName));
		}

		/// <summary>Adds a single method parameter name and its value to the parameter
		/// list, which will be used in constructing a SOAP request packet.</summary>
		public void AddParameter(string ParamName, string ParamVal)
		{
			parameters.Add(new SoapParameter(ParamName, ParamVal));
		}

		/// <summary>Adds an element (method parameter) with binary content to the SOAP request.</summary>
		public void AddBinaryParameter(string ParamName, byte[] Bytes, int ByteOffset)
		{
			parameters.Add(new SoapParameter(ParamName, Bytes, ByteOffset));
		}

		/// <summary>Gets the code of the operation currently in progress.</summary>
		public override int GetRequestKind()
		{
			return currentOperation;
		}

		/// <summary>Gets the SOAP action sent with the request.</summary>
		public string GetAbsoluteTimeout()
		{
			return soapAction;
		}

		/// <summary>Sets the SOAP action sent with the request.</summary>
		public void SetSoapAction(string SOAPAction)
		{
			soapAction = SOAPAction != null ? SOAPAction : "";
		}

		/// <summary>Gets the method name that will be included in the SOAP request.</summary>
		/// <value>Method name.</value>
		public string IsReady()
		{
			return methodName;
		}

		/// <summary>Sets the method name that will be included in the SOAP request.</summary>
		/// <param name="SOAPMethodName">Method name.</param>
		public void SetMethodName(string SOAPMethodName)
		{
			methodName = SOAPMethodName != null ? SOAPMethodName : "";
			if (methodUri.Length > 0 || methodName.Length > 0)
			{
				soapAction = methodUri + "#" + methodName;
			}
		}

		/// <summary>Gets the URI (Universal Resource Indicator) of the method.</summary>
		/// <returns>Method URI.</returns>
		public string GetState()
		{
			return methodUri;
		}

		/// <summary>Sets the URI (Universal Resource Indicator) of the method.</summary>
		/// <param name="SOAPMethodURI">Method URI.</param>
		public void SetEncoding(string SOAPMethodURI)
		{
			methodUri = SOAPMethodURI != null ? SOAPMethodURI : "";
			if (methodUri.Length > 0 || methodName.Length > 0)
			{
				soapAction = methodUri + "#" + methodName;
			}
		}

		/// <summary>Gets the version of the SOAP protocol being used.</summary>
		public int IsLegacyPlatformSecurity()
		{
			return soapVersion;
		}

		/// <summary>Sets the version of the SOAP protocol being used.</summary>
		public void SetSoapVersion(int NewSoapVersion)
		{
			soapVersion = NewSoapVersion;
			if (NewSoapVersion == SoapVersion12 && encodingStyle.Equals(Soap11EncodingUri))
			{
				encodingStyle = NoEncodingUri;
			}
		}

		/// <summary>Gets the namespace declaration at the specified index.</summary>
		public XmlNamespace GetHeader(int Name)
		{
			return parser.GetNamespaceAt(Name);
		}

		/// <summary>Gets the prefix text of the node that's currently accessed.</summary>
		public string GetCharsetModeValue()
		{
			return parser.GetPrefixText();
		}

		/// <summary>Gets the content text of the node that's currently accessed.</summary>
		public string GetConfiguration()
		{
			return parser.GetContentText();
		}

		/// <summary>Gets the namespace declarations of the parser.</summary>
		public ObjectList Address()
		{
			return parser.GetNamespaceList();
		}

		/// <summary>Gets the number of namespace declarations of the parser.</summary>
		public int GetHeaderCount()
		{
			return parser.GetNamespaceCount();
		}

		/// <summary>Gets the list of method parameters.</summary>
		/// <returns>Method-parameter list.</returns>
		public ObjectList GetParameters()
		{
			return parameters;
		}

		/// <summary>Gets the number of method parameters.</summary>
		public int GetParameterCount()
		{
			return parameters.GetCount();
		}

		/// <summary>Sets the number of method parameters.</summary>
		private void SetParameterCount(int OutputParamCount)
		{
			if (OutputParamCount < 0)
			{
				throw new PgpException(202, "SOAPParamCount must be greater than or equal to 0.");
			}
			parameters.SetCount(OutputParamCount);
		}

		/// <summary>Adds a method parameter to the list of parameters that will be
		/// sent in the SOAP request.</summary>
		public void AddParameterObject(SoapParameter MethodParam)
		{
			parameters.Add(MethodParam);
		}

		/// <summary>Gets the value of the specified attribute of the parsed response.</summary>
		public string ParseInt(string NameOrXpath)
		{
			return parser.GetAttribute(NameOrXpath);
		}

		/// <summary>Deletes the method parameter at the specified index.</summary>
		public void SetDelay(int Index)
		{
			parameters.RemoveIndex(Index);
		}

		/// <summary>Gets a value that specifies whether a node exists at the specified
		/// XPath in the response.</summary>
		public bool HasPath(string XPathName)
		{
			return parser.HasXPathNode(XPathName);
		}

		/// <summary>Gets a value that specifies whether the specified XPath is valid
		/// in the response.</summary>
		public bool HasChildPath(string NameOrXpath)
		{
			return parser.IsXPathValid(NameOrXpath);
		}

		/// <summary>Gets the value of the first parameter in the parameter list.</summary>
		public string GetFirstParameterValue()
		{
			if (parameters.GetCount() == 0)
			{
				return "";
			}
			SoapParameter a = (SoapParameter)parameters.Get(0);
			if (a == null)
			{
				return "";
			}
			return a.GetValue();
		}

		/// <summary>Gets the encoding style URI.</summary>
		public string GetEncodingStyle()
		{
			return encodingStyle;
		}

		/// <summary>Sets the encoding style URI.</summary>
		public void PassThrough(string extensionMethod)
		{
			encodingStyle = extensionMethod != null ? extensionMethod : "";
		}

		/// <summary>Gets the raw XML of the SOAP header.</summary>
		public string GetHeaderXml()
		{
			return headerXml;
		}

		/// <summary>Sets the raw XML of the SOAP header.</summary>
		public void SetHeaderXml(string extensionKeyword)
		{
			headerXml = extensionKeyword != null ? extensionKeyword : "";
		}

		/// <summary>Gets the response text, or the request text if there is no response.</summary>
		public string GetRequestXml()
		{
			byte[] resp = GetResponseBytes();
			return StringHelper.DecodeUtf8(resp.Length != 0 ? resp : GetPostData());
		}

		/// <summary>Sets the text of the SOAP request.</summary>
		public void SetRequestXml(string newResponse)
		{
			SetPostData(newResponse != null ? StringHelper.ToByteArray(newResponse) : SecurityProvider.EmptyBytes);
		}

		/// <summary>Gets the way parameter values are encoded.</summary>
		public int GetEncodingMode()
		{
			return encodingMode;
		}

		/// <summary>Sets the way parameter values are encoded.</summary>
		public void SetEncodingMode(int extensionVersion)
		{
			encodingMode = extensionVersion;
		}

		/// <summary>Gets the parser options.</summary>
		public int GetNodeDepth()
		{
			return parser.GetOptions();
		}

		/// <summary>Sets the parser options.</summary>
		public void SetNodePosition(int readDepth)
		{
			parser.SetOptions(readDepth);
		}

		/// <summary>Gets the attributes of the current node.</summary>
		public ObjectList GetRootAttributes()
		{
			return parser.GetAttributeList();
		}

		/// <summary>Gets the child nodes of the current node.</summary>
		public ObjectList GetBodyElements()
		{
			return parser.GetChildNodes();
		}

		/// <summary>Gets the index of the current node.</summary>
		public int GetNodeIndex()
		{
			return parser.GetNodeIndex();
		}

		/// <summary>Gets the name of the current node.</summary>
		public string GetElementName()
		{
			return parser.GetValueText();
		}

		/// <summary>Resolves the specified path to a node.</summary>
		public XmlNode ResolveNode(string startNodeName)
		{
			return parser.ResolvePath(startNodeName);
		}

		/// <summary>Gets the local name of the current node.</summary>
		public string GetNodeValue()
		{
			return parser.GetLocalName();
		}

		/// <summary>Gets the name of the parent of the current node.</summary>
		public string GetNodeText()
		{
			return parser.GetParentName();
		}

		/// <summary>Gets a value that specifies whether a node exists at the specified path.</summary>
		public bool HasXPath(string newRecordNode)
		{
			return parser.HasNode(newRecordNode);
		}

		/// <summary>Gets the last path that was selected.</summary>
		public string GetNodeLabel()
		{
			return parser.GetLastPath();
		}

		/// <summary>Selects the node at the specified path.</summary>
		public void SelectPath(string newCurrentNodeName)
		{
			parser.ExpectXPath(newCurrentNodeName);
		}

		/// <summary>Gets the text content of the current node.</summary>
		public string GetCurrentText()
		{
			return parser.GetTextContent();
		}

		/// <summary>Gets the content of the current node in the current encoding mode.</summary>
		public string GetBodyContent()
		{
			string tagName = "";
			switch (encodingMode)
			{
				case ParameterEscaped:
					tagName = EscapeXml(parser.GetDomText(), false);
					break;
				case ParameterRaw:
					tagName = parser.GetDomText();
					break;
				case ParameterXml:
					tagName = GetElementXml();
					break;
			}
			return tagName;
		}

		/// <summary>Gets the value of the specified attribute of the current node.</summary>
		public string LookupPrefix(string attribName)
		{
			return parser.FindAttributeValue(attribName);
		}

		/// <summary>Gets the number of attributes of the current node.</summary>
		public int GetElementCount()
		{
			return parser.GetAttributeCount();
		}

		/// <summary>Gets the name of the attribute at the specified index.</summary>
		public string GetItemName(int index)
		{
			return parser.GetAttributeName(index);
		}

		/// <summary>Gets the value of the attribute at the specified index.</summary>
		public string GetItemValue(int index)
		{
			return parser.GetAttributeValueAt(index);
		}

		/// <summary>Gets the current node as an XML element.</summary>
		public string GetElementXml()
		{
			if (parser.GetDomText().Length > 0)
			{
				return "<" + parser.GetValueText() + ">" + parser.GetDomText() + "</" + parser.GetValueText() + ">";
			}
			return "<" + parser.GetValueText() + "/>";
		}

		/// <summary>Gets the envelope namespace of the SOAP version in use.</summary>
		public string GetSoapNamespace()
		{
			if (IsLegacyPlatformSecurity() == SoapVersion12)
			{
				return Soap12EnvelopeUri;
			}
			return Soap11EnvelopeUri;
		}

		/// <summary>Gets the content type of the request for the SOAP version in use.</summary>
		public string GetContentType3()
		{
			if (IsLegacyPlatformSecurity() == SoapVersion12)
			{
				return "application/soap+xml; action=\"" + soapAction + "\";charset=UTF-8";
			}
			return "text/xml;charset=UTF-8";
		}

		/// <summary>Starts the specified operation.</summary>
		public override void StartRequest(int whichOp)
		{
			DoSoap(whichOp);
		}

		/// <summary>Replaces the reserved characters with their escape sequences</summary>
		private static string EscapeXml(string srcString, bool unescapeAttrib)
		{
			TextBuffer2 sbTarget = new TextBuffer2();

			for (int i = 0; i < srcString.Length; i++)
			{
				char p = srcString[i];

				switch (p)
				{
					case '\t':
					case '\n':
					case '\r':
					case ' ':
						sbTarget.AppendChar(p);
						break;
					case '<':
						sbTarget.AppendText("&lt;");
						break;
					case '>':
						sbTarget.AppendText("&gt;");
						break;
					case '&':
						sbTarget.AppendText("&amp;");
						break;
					case '"':
						if (unescapeAttrib)
						{
							sbTarget.AppendText("&quot;");
						}
						else
						{
							sbTarget.AppendChar(p);
						}
						break;
					default:
						sbTarget.AppendChar(p);
						break;
				}
			}
			return sbTarget.ToText();
		}

		/// <summary>Executes SOAP calls, sending the SOAP request and receiving the SOAP
		/// response.</summary>
		private void DoSoap(int Code)
		{
			if (Code == OperationInterrupt)
			{
				RaiseInterrupt();
				return;
			}
			// Only allow one SOAP operation at a time.
			lock (SyncLock)
			{
				if (currentOperation != 0)
				{
					throw new PgpException(ErrorBusy, "Busy performing current operation.");
				}
				ResetSession();
				currentOperation = Code;
			}
			try
			{
				switch (Code)
				{
					case OperationCall:
						BuildEnvelope();
						try
						{
							base.StartRequest(HttpRequestClient.RequestPost);
						}
						catch (PgpException e)
						{
							if (e.GetErrorCode() == 151 || e.GetErrorCode() == 163)
							{
								if (GetReturnedContentType().IndexOf("xml", StringComparison.Ordinal) >= 0)
								{
									SetPostData(GetResponseBytes());
									ReadResponse();
								}
							}
							// Rethrow the exception
							throw e;
						}
						if (parseResponse)
						{
							ReadResponse();
						}
						break;
					case OperationReset:
						SetPostData(SecurityProvider.EmptyBytes);
						parser.CloseOpenElement();
						SetParameterCount(0);
						base.StartRequest(4);
						break;
					case OperationBuild:
						BuildEnvelope();
						break;
					case OperationSend:
						try
						{
							base.StartRequest(HttpRequestClient.RequestPost);
						}
						catch (PgpException e)
						{
							if (e.GetErrorCode() == 151 || e.GetErrorCode() == 163)
							{
								if (GetReturnedContentType().IndexOf("xml", StringComparison.Ordinal) >= 0)
								{
									SetPostData(GetResponseBytes());
									ReadResponse();
								}
							}
							// Rethrow the exception
							throw e;
						}

						SetPostData(SecurityProvider.EmptyBytes);
						break;
					case OperationParse:
						ReadResponse();
						break;
				}
			}
			catch (PgpException e)
			{
				SetPostData(SecurityProvider.EmptyBytes);
				SetLastException(e);
			}
			finally
			{
				// Finished, allow another operation
				lock (SyncLock)
				{
					currentOperation = 0;
					if (LastError != null)
					{
						if (LastError.GetErrorCode() == 201)
						{
							DisconnectInternal();
						}
						ThrowPendingErrors();
					}
				}
			}
		}

		/// <summary>Adds the SOAPAction header to the HTTP request.</summary>
		protected internal override void AppendCustomHeaders(TextBuffer2 oStrBldr)
		{
			if (IsLegacyPlatformSecurity() == SoapVersion11)
			{
				oStrBldr.AppendText("SOAPAction: " + soapAction + "\r\n");
			}
		}

		/// <summary>Gets the namespace prefix to use for the SOAP envelope elements.</summary>
		/// <remarks>The prefix declared for the envelope namespace is used; the default
		/// value is "SOAP-ENV".</remarks>
		private string GetEnvelopePrefix()
		{
			// First look for an envelope prefix
			string prfx = GetSoapNamespace();
			for (int i = 0; i < Address().GetCount(); i++)
			{
				XmlNamespace at = (XmlNamespace)Address().Get(i);
				if (StringHelper.EqualsIgnoreCase(prfx, at.GetValue()))
				{
					return at.GetPrefix();
				}
			}
			// Default to SOAP-ENV
			return DefaultEnvelopePrefix;
		}

		/// <summary>Adds a parameter with the specified name, attributes and value to the SOAP input.</summary>
		protected internal void AddNamedParameter(string extNamespace, string extTag, string extVal)
		{
			AddParameterObject(new SoapParameter(extNamespace, extVal, extTag));
		}

		/// <summary>Builds the SOAP request packet.</summary>
		protected internal void BuildEnvelope()
		{
			// Make sure the required SOAP method name and URI are set
			if (methodName.Length == 0)
			{
				throw new PgpException(ErrorNoMethodName, "No method name. Please specify a valid MethodName.");
			}
			if (methodUri.Length == 0)
			{
				throw new PgpException(ErrorNoMethodUri, "No method URI. Please specify a valid MethodURI.");
			}
			if (StringHelper.IsEmpty(GetContentType()))
			{
				SetContentType(GetContentType3());
			}
			string envPrfx = GetEnvelopePrefix();
			string envUri = GetSoapNamespace();

			ByteBuffer2 s = new ByteBuffer2();
			s.SetCharset("UTF-8");

			// Build the SOAP packet
			s.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			s.Append("<" + envPrfx + ":Envelope xmlns:" + envPrfx + "=\"" + envUri + "\"");

			// Add encoding style if there is one
			if (encodingStyle.Length > 0)
			{
				s.Append(" " + envPrfx + ":" + encodingStyleNamespacePrefix + "=\"" + encodingStyle + "\"");
			}
			// Add other namespaces
			for (int i = 0; i < parser.GetNamespaceCount(); i++)
			{
				XmlNamespace at = parser.GetNamespaceAt(i);
				if (!at.MatchesValue(envUri))
				{
					s.Append(" xmlns" + (at.GetPrefix().Length > 0 ? ":" + at.GetPrefix() : "") + "=\"" + at.GetValue() + "\"");
				}
			}
			s.Append(">");
			// Any header items?
			if (headerXml.Length > 0)
			{
				s.Append("<" + envPrfx + ":Header>" + headerXml + "</" + envPrfx + ":Header>");
			}
			s.Append("<" + envPrfx + ":Body><");
			// Method namespace gets prefix maybe
			if (methodNamespacePrefix.Length > 0)
			{
				s.Append(methodNamespacePrefix + ":");
			}
			s.Append(methodName);
			if (methodUri.Length > 0)
			{
				s.Append(" xmlns");
				if (methodNamespacePrefix.Length > 0)
				{
					s.Append(":" + methodNamespacePrefix);
				}
				s.Append("=\"" + methodUri + "\"");
			}
			if (methodAttributes != null && methodAttributes.Length > 0)
			{
				if (!methodAttributes.StartsWith(" ", StringComparison.Ordinal))
				{
					s.Append(" ");
				}
				s.Append(methodAttributes);
			}
			s.Append(">");
			for (int i = 0; i < parameters.GetCount(); i++)
			{
				SoapParameter mp = (SoapParameter)parameters.Get(i);
				if (mp != null)
				{
					string mpNm = mp.GetName();
					if (mpNm == null)
					{
						mpNm = "";
					}
					string mpTy = mp.GetAttributes();
					if (mpTy == null)
					{
						mpTy = "";
					}
					else if (mpTy.Length > 0)
					{
						if (encodingMode == ParameterRaw)
						{
							mpTy = EscapeXml(mpTy, true);
						}
						mpTy = " " + mpTy;
					}
					s.Append("<" + mpNm + mpTy + ">");
					int byteLen = mp.GetLength();
					if (byteLen == 0)
					{
						s.Append("");
					}
					else if (encodingMode == ParameterEscaped)
					{
						string dataValue = mp.GetValue();
						dataValue = EscapeXml(dataValue, false);
						s.Append(dataValue);
					}
					else
					{
						int offset = 0;
						int byteLeft = byteLen;
						while (byteLeft > 0)
						{
							int xferLen = (byteLeft > SecurityProvider.FlagWide) ? SecurityProvider.FlagWide : byteLeft;
							s.Append(mp.GetChunk(offset, xferLen));
							byteLeft -= xferLen;
							offset += xferLen;
						}
					}
					s.Append("</" + mpNm + ">");
				}
			}
			// Finish the packet
			if (methodNamespacePrefix.Length > 0)
			{
				s.Append("</" + methodNamespacePrefix + ":");
			}
			else
			{
				s.Append("</");
			}
			s.Append(methodName + "></" + envPrfx + ":Body>");
			s.Append("</" + envPrfx + ":Envelope>");
			SetPostData(s.ToByteArray());
		}

		/// <summary>Loads the response text into the parser.</summary>
		protected internal void LoadRequest()
		{
			parser.Parse(GetRequestXml(), false);
		}

		/// <summary>Parses the response, checks it for a fault and collects the output
		/// parameters.</summary>
		protected internal void ReadResponse()
		{
			LoadRequest();
			// Check for fault...
			if (parser.HasNode("/Envelope/Body/Fault"))
			{
				parser.ExpectXPath("/Envelope/Body/Fault");
				throw new PgpException(ErrorSoapFault, "SOAP Fault. See the FaultCode or FaultString property for details.");
			}
			SetParameterCount(0);
			if (!parser.IsXPathValid("/Envelope/Body/[1]"))
			{
				return;
			}
			int parmCount = parser.GetChildNodes().GetCount();
			for (int i = 1; i <= parmCount; i++)
			{
				if (!parser.IsXPathValid("/Envelope/Body/[1]/[" + i.ToString() + "]"))
				{
					break;
				}
				TextBuffer2 attribs = new TextBuffer2();
				bool firstOnly = true;
				// Add the attributes
				for (int j = 0; j < parser.attributeList.GetCount(); j++)
				{
					XmlAttribute attrib = (XmlAttribute)parser.attributeList.Get(j);
					if (!firstOnly)
					{
						attribs.AppendChar(' ');
					}
					attribs.AppendText(attrib.GetLocalName()).AppendText("=\"").AppendText(attrib.GetValue()).AppendText("\"");
					firstOnly = false;
				}
				parameters.Add(new SoapParameter(parser.GetValueText(), parser.GetDomText(), attribs.ToText()));
			}
		}

		/// <summary>Returns the fault code from the SOAP response, if a fault occurred.</summary>
		public string GetFaultCode()
		{
			string code = "";
			if (IsLegacyPlatformSecurity() == SoapVersion12)
			{
				// Get the mandatory first-level faultcode
				if (parser.HasNode("/Envelope/Body/Fault/Code/Value"))
				{
					parser.ExpectXPath("/Envelope/Body/Fault/Code/Value");
					code = parser.GetDomText();
					// If a subcode was specified, tack it onto the faultcode
					if (parser.HasNode("../Subcode/Value"))
					{
						parser.ExpectXPath("../Subcode/Value");
						code = code + " " + parser.GetDomText();
					}
				}
			}
			else if (parser.HasNode("/Envelope/Body/Fault/faultcode"))
			{
				parser.ExpectXPath("/Envelope/Body/Fault/faultcode");
				code = parser.GetDomText();
			}

			return code;
		}

		/// <summary>Returns the fault string from the SOAP response, if a fault occurred.</summary>
		public string GetFaultString()
		{
			// SOAP 1.2 vs. older?
			if (IsLegacyPlatformSecurity() == SoapVersion12)
			{
				// Get the mandatory Reason/Text element 
				if (parser.HasNode("/Envelope/Body/Fault/Reason/Text"))
				{
					parser.ExpectXPath("/Envelope/Body/Fault/Reason/Text");
					return parser.GetDomText();
				}
			}
			else if (parser.HasNode("/Envelope/Body/Fault/faultstring"))
			{
				parser.ExpectXPath("/Envelope/Body/Fault/faultstring");
				return parser.GetDomText();
			}
			return "";
		}

		/// <summary>Returns the fault actor from the SOAP response, if a fault occurred.</summary>
		public string GetFaultActor()
		{
			// SOAP 1.2 vs. older?
			if (IsLegacyPlatformSecurity() == SoapVersion12)
			{
				// Get the mandatory Role element
				if (parser.HasNode("/Envelope/Body/Fault/Role"))
				{
					parser.ExpectXPath("/Envelope/Body/Fault/Role");
					return parser.GetDomText();
				}
			}
			else if (parser.HasNode("/Envelope/Body/Fault/faultactor"))
			{
				parser.ExpectXPath("/Envelope/Body/Fault/faultactor");
				return parser.GetDomText();
			}
			return "";
		}

		/// <summary>Returns the error code from the fault details, if a fault occurred.</summary>
		public string GetFaultDetailCode()
		{
			// SOAP 1.2 vs. older?
			if (IsLegacyPlatformSecurity() == SoapVersion12)
			{
				if (parser.HasNode("/Envelope/Body/Fault/Detail/errorcode"))
				{
					parser.ExpectXPath("/Envelope/Body/Fault/Detail/errorcode");
					return parser.GetDomText();
				}
			}
			else if (parser.HasNode("/Envelope/Body/Fault/detail/errorcode"))
			{
				parser.ExpectXPath("/Envelope/Body/Fault/detail/errorcode");
				return parser.GetDomText();
			}
			return "";
		}

		/// <summary>Returns the error string from the fault details, if a fault occurred.</summary>
		public string GetFaultDetailString()
		{
			// SOAP 1.2 vs. older?
			if (IsLegacyPlatformSecurity() == SoapVersion12)
			{
				if (parser.HasNode("/Envelope/Body/Fault/Detail/errorstring"))
				{
					parser.ExpectXPath("/Envelope/Body/Fault/Detail/errorstring");
					return parser.GetDomText();
				}
			}
			else if (parser.HasNode("/Envelope/Body/Fault/detail/errorstring"))
			{
				parser.ExpectXPath("/Envelope/Body/Fault/detail/errorstring");
				return parser.GetDomText();
			}
			return "";
		}

		/// <summary>Forwards a connection state change to the owner.</summary>
		public override void OnConnectionStateChanged(int propID, string haveValue)
		{
			if (sender != null)
			{
				sender.SendCode(propID, haveValue);
			}
		}

		/// <summary>Forwards a connection message to the owner.</summary>
		public override void OnConnectionMessage(string a, int b, string c, string d)
		{
			if (sender != null)
			{
				sender.SendNamedValue(a, b, c);
			}
		}

		/// <summary>Forwards a redirect to the owner.</summary>
		public override void RaiseRedirect(string whichField, bool[] retVal)
		{
			if (sender != null)
			{
				sender.SendFlags(whichField, retVal);
			}
		}

		/// <summary>Forwards the end of a disconnection to the owner.</summary>
		public override void OnDisconnectionComplete(int propID, string haveValue)
		{
			base.OnDisconnectionComplete(propID, haveValue);
			if (sender != null)
			{
				sender.SendText(propID, haveValue);
			}
		}

		/// <summary>Forwards a name and value pair to the owner.</summary>
		public override void ReportPair(string name, string value)
		{
			if (sender != null)
			{
				sender.SendPair(name, value);
			}
		}

		/// <summary>Forwards a received cookie to the owner.</summary>
		public override void RaiseCookieReceived(string name, string value, string expires, string domain, string path, bool secure)
		{
			if (sender != null)
			{
				sender.SendRecord(name, value, expires, domain, path, secure);
			}
		}

		/// <summary>Forwards the start of a transfer to the owner.</summary>
		public override void ForwardLimit(int direction)
		{
			if (direction == 1 && sender != null)
			{
				sender.SendCount(direction);
			}
		}

		/// <summary>Forwards a received block of data to the owner.</summary>
		public override void OnDataBlock(int direction, long bytesTransferred, byte[] data)
		{
			if (direction == 1 && sender != null)
			{
				sender.SendRange(direction, bytesTransferred, ProgressTrackers[direction].ComputePercent(bytesTransferred));
			}
		}

		/// <summary>Forwards the end of a transfer to the owner.</summary>
		public override void ForwardCount(int direction)
		{
			if (direction == 1 && sender != null)
			{
				sender.SendIndex(direction);
			}
		}

		/// <summary>Forwards a code and text to the owner.</summary>
		public override void WriteTokenCode(int code, string text)
		{
			if (sender != null)
			{
				sender.SendMessage(code, text);
			}
		}

		/// <summary>Forwards a code with two texts to the owner.</summary>
		public override void ForwardTriple(int code, string first, string second)
		{
			if (sender != null)
			{
				sender.SendTriple(code, first, second);
			}
		}
	}
}
