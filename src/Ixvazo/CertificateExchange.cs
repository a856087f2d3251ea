using System;

namespace Ixvazo {
/*
 * Builds, parses and manages an EDIINT certificate exchange request or response.
 */
internal sealed class CertificateExchange { 
	/*
	 * Results of parsing a certificate exchange message.
	 */
	public const int ResultNone = 0; /* Neither request nor response */
	public const int ResultRequest = 1; /* Request */
	public const int ResultResponse = 2; /* Response */

	/*
	 * Constructs a new certificate exchange object.
	 */
	public CertificateExchange() {
	}

	/*
	 * Clears all data in this object.
	 */
	public void Reset() {
		requestId.Clear();
		partnerName.Clear();
		messageOriginated.Clear();
		trustItems.Clear();
	}

	/*
	 * Returns the request ID, creating one when none is set.
	 */
	public string GetRequestId() {
		if (requestId.GetLength() == 0) {
			requestId.SetText(CreateRequestId());
		}
		return requestId.GetText();
	}

	/*
	 * Returns the AS2 name of the trading partner.
	 */
	public string GetPartnerName() {
		return partnerName.GetText();
	}

	/*
	 * Returns the date time stamp.
	 */
	public string GetMessageOriginated() {
		return messageOriginated.GetText();
	}

	/*
	 * Returns the list of trust items.
	 */
	public ObjectList GetTrustItems() {
		return trustItems;
	}

	/*
	 * Returns the flag used when building each trust item.
	 */
	public bool IsIncludeTrust() {
		return includeTrust;
	}

	/*
	 * Sets the request ID.
	 */
	public void SetRequestId(string value) {
		requestId.SetText(value);
	}

	/*
	 * Sets the AS2 name of the trading partner.
	 */
	public void SetPartnerName(string value) {
		partnerName.SetText(value);
	}

	/*
	 * Set the date time stamp.
	 */
	public void SetMessageOriginated(string value) {
		messageOriginated.SetText(value);
	}

	/*
	 * Sets the flag used when building each trust item.
	 */
	public void SetIncludeTrust(bool value) {
		includeTrust = value;
	}

	/*
	 * Builds the Trust Request message.
	 */
	public string BuildRequestXml() {
		TextBuffer2 text = new TextBuffer2();
		text.AppendText("<?xml version=\"1.0\" standalone=\"yes\"?>\r\n");
		text.AppendText("<EDIINTCertificateExchangeRequest\r\n");
		text.AppendText("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
		text.AppendText("" +
				"   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
		text.AppendText("   requestId=\"" + System.Security.SecurityElement.Escape(this.GetRequestId()) + "\">\r\n");
		text.AppendText("  <TradingPartnerInfo>\r\n");
		text.AppendText("    <Name qualifier=\"AS2\">" + partnerName.GetText() + "</Name>\r\n");
		text.AppendText("    <MessageOriginated>\r\n");
		text.AppendText("      " + FormatMessageOriginated() + "\r\n");
		text.AppendText("    </MessageOriginated>\r\n");
		text.AppendText("  </TradingPartnerInfo>\r\n");
		for (int index = 0; index < trustItems.GetCount(); index++) {
			text.AppendText(((CertificateTrustInfo)trustItems.Get(index)).BuildTrustRequestXml(includeTrust));
		}
		text.AppendText("</EDIINTCertificateExchangeRequest>");
		return text.ToText();
	}

	/*
	 * Builds the Trust Response message.
	 */
	public string BuildResponseXml() {
		TextBuffer2 text = new TextBuffer2();
		text.AppendText("<?xml version=\"1.0\"?>\r\n");
		text.AppendText("<EDIINTCertificateExchangeResponse\r\n");
		text.AppendText("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
		text.AppendText("" +
				"   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
		text.AppendText("   requestId=\"" + System.Security.SecurityElement.Escape(this.GetRequestId()) + "\">\r\n");
		text.AppendText("  <TradingPartnerInfo>\r\n");
		text.AppendText("    <Name qualifier=\"AS2\">" + partnerName.GetText() + "</Name>\r\n");
		text.AppendText("    <MessageOriginated>\r\n");
		text.AppendText("      " + FormatMessageOriginated() + "\r\n");
		text.AppendText("    </MessageOriginated>\r\n");
		text.AppendText("  </TradingPartnerInfo>\r\n");
		for (int index = 0; index < trustItems.GetCount(); index++) {
			text.AppendText(((CertificateTrustInfo)trustItems.Get(index)).BuildTrustResponseXml(includeTrust));
		}
		text.AppendText("</EDIINTCertificateExchangeResponse>\r\n");
		return text.ToText();
	}

	/*
	 * Determines if the document is a trust request, response or neither.
	 * @return 0, 1 or 2 for neither, request or response.
	 */
	public int ParseMessage(string xml) {
		XmlStreamParser parser = new XmlStreamParser(null, new object());
		parser.SetBuildDom(true);
		parser.WriteRaw(xml);
		if (parser.HasNode("/EDIINTCertificateExchangeRequest")) {
			ParseRequest(parser);
			return 1;
		} else if (parser.HasNode("/EDIINTCertificateExchangeResponse")) {
			ParseResponse(parser);
			return 2;
		}
		return 0;
	}

	/*
	 * Binds a certificate to the trust item with the given content id.
	 */
	public void SetTrustItemContent(string contentId, byte[] data, string password) {
		if (contentId.StartsWith("<", StringComparison.Ordinal)) {
			contentId = StringHelper.Substring(contentId, 1);
		}
		if (contentId.EndsWith(">", StringComparison.Ordinal)) {
			contentId = StringHelper.Substring(contentId, 0, contentId.Length-1);
		}
		for (int index = 0; index < trustItems.GetCount(); index++) {
			CertificateTrustInfo item = (CertificateTrustInfo)trustItems.Get(index);
			if (StringHelper.EqualsIgnoreCase(contentId, item.GetCertificateContentId())) {
				item.SelectCertificateFromP7b(data, password);
				return;
			}
		}
		throw new PgpException(508, "CEM Error: The certificate's ContentId cannot be found in " +
				"the CEM XML. ContentId=" + contentId);
	}

	/*
	 * Parses the request.
	 */
	private void ParseRequest(XmlStreamParser parser) {
		parser.ReadAttributeInto("/EDIINTCertificateExchangeRequest", "requestId", requestId);
		parser.ReadTextInto("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/Name", partnerName);
		parser.ReadTextInto("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/" +
				"MessageOriginated", messageOriginated);
		String root = "/EDIINTCertificateExchangeRequest";
		if (parser.HasNode(root)) {
			parser.ExpectXPath(root);
			int count = parser.GetNodeIndex();
			for (int index = 0; index < count; index++) {
				XmlNode node = (XmlNode)parser.GetChildNodes().Get(index);
				if (StringHelper.EqualsIgnoreCase(node.GetLocalName(), "TrustRequest")) {
					String fragment = parser.GetRange(node.line, node.column);
					trustItems.Add(new CertificateTrustInfo(false));
					((CertificateTrustInfo)trustItems.Get(trustItems.GetCount() - 1)).ParseTrustRequest(fragment);
				}
			}
		}
	}

	/*
	 * Parses the response.
	 */
	private void ParseResponse(XmlStreamParser parser) {
		parser.ReadAttributeInto("/EDIINTCertificateExchangeResponse",
				"requestId", requestId);
		parser.ReadTextInto("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/Name", partnerName);
		parser.ReadTextInto("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/" +
				"MessageOriginated",
				messageOriginated);
		String root = "/EDIINTCertificateExchangeResponse";
		if (parser.HasNode(root)) {
			parser.ExpectXPath(root);
			int count = parser.GetNodeIndex();
			for (int index = 0; index < count; index++) {
				XmlNode node = (XmlNode)parser.GetChildNodes().Get(index);
				if (StringHelper.EqualsIgnoreCase(node.GetLocalName(), "TrustResponse")) {
					String fragment = parser.GetRange(node.line, node.column);
					trustItems.Add(new CertificateTrustInfo(false));
					((CertificateTrustInfo)trustItems.Get(trustItems.GetCount() - 1)).ParseTrustResponse(fragment);
				}
			}
		}
	}

	/*
	 * Utility method to format the message originate date
	 */
	private string FormatMessageOriginated() {
		if (messageOriginated.GetLength() == 0) {
			SyndicationDate date = new SyndicationDate();
			String text = date.Format("") + date.GetOffsetString();
			messageOriginated.SetText(text);
			return messageOriginated.GetText();
		} else {
			return messageOriginated.GetText();
		}
	}

	/*
	 * Creates a new request ID.
	 */
	public static string CreateRequestId() {
		return StringHelper.NewUniqueId();
	}

	/* Request ID */
	private TextBuffer requestId = new TextBuffer();
	/* AS2 name of the trading partner. */
	private TextBuffer partnerName = new TextBuffer();
	/* Date time stamp. */
	private TextBuffer messageOriginated = new TextBuffer();
	/* List of trust items, each item encapsulates a certificate. */
	private ObjectList trustItems = new ObjectList();
	/* Flag used when building each trust item. */
	private bool includeTrust = true;
}

}
