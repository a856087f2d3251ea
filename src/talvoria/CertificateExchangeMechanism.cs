using System;
using System.Runtime.CompilerServices;

namespace talvoria
{
	/// <summary>  Certificate Exchange Mechanism (CEM) 
	/// Provides functions to manage and process CEM messages <br>
	/// (sections 5.4, 5.5, 5.6) 
	/// </summary>
	internal sealed class CertificateExchangeMechanism
	{
		private RBx certRequestId = new talvoria.RBx();
		private RBx certSenderName = new talvoria.RBx();
		private RBx certSenderMessageOriginated = new talvoria.RBx();
		private RCi CertificateArrayList = new RCi();
		
		private bool _myUseCertUri = true; // default to TRUE to comply with spec
		
		// Cert Ex types.

		public const int None = 0;
		public const int Request = 1;
		public const int Response = 2;
		
		public CertificateExchangeMechanism()
		{
		}
		
		public void  reset()
		{
			certRequestId.clearAll();
			certSenderName.clearAll();
			certSenderMessageOriginated.clearAll();
			CertificateArrayList.Clear();
			return ;
		}
		public System.String getRequestId()
		{
			if (certRequestId.length() == 0)
			{
				certRequestId.assign(getNewRequestId());
			}
			return certRequestId.toString();
		}
		public System.String getSenderName()
		{
			return certSenderName.toString();
		}
		public System.String getSenderMessageOriginated()
		{
			return certSenderMessageOriginated.toString();
		}
		public RCi getCerts()
		{
			return CertificateArrayList;
		}
		public bool getUseCertIDByUri()
		{
			return _myUseCertUri;
		}
		public void  setRequestId(System.String aRequestId)
		{
			certRequestId.assign(aRequestId);
		}
		public void  setSenderName(System.String aSenderName)
		{
			certSenderName.assign(aSenderName);
		}
		public void  setSenderMessageOriginated(System.String aSenderMessageOriginated)
		{
			certSenderMessageOriginated.assign(aSenderMessageOriginated);
		}
		public void  setUseCertIDByUri(bool aBool)
		{
			_myUseCertUri = aBool;
		}
		
		public System.String getRequestXSD()
		{
			RCU theRequest = new talvoria.RCU();
			
			theRequest.addLine("<?xml version=\"1.0\" standalone=\"yes\"?>\r\n");
			theRequest.addLine("<EDIINTCertificateExchangeRequest\r\n");
			theRequest.addLine("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
			theRequest.addLine("");
			theRequest.addLine("   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
			theRequest.addLine("   requestId=\"" + System.Security.SecurityElement.Escape(getRequestId()) + "\">\r\n");
			theRequest.addLine("  <TradingPartnerInfo>\r\n");
			theRequest.addLine("    <Name qualifier=\"AS2\">" + certSenderName.toString() + "</Name>\r\n");
			theRequest.addLine("    <MessageOriginated>\r\n");
			theRequest.addLine("      " + genAsUriMessageOriginated() + "\r\n");
			theRequest.addLine("    </MessageOriginated>\r\n");
			theRequest.addLine("  </TradingPartnerInfo>\r\n");
			
			for (int i = 0; i < CertificateArrayList.size(); i++)
			{
				theRequest.addLine(((iBT) CertificateArrayList.elementAt(i)).GetTrustRequestXML(_myUseCertUri));
			}
			
			theRequest.addLine("</EDIINTCertificateExchangeRequest>");
			
			return theRequest.toString();
		}
		public System.String getResponseXSD()
		{
			RCU theResponse = new talvoria.RCU();
			
			theResponse.addLine("<?xml version=\"1.0\"?>\r\n");
			theResponse.addLine("<EDIINTCertificateExchangeResponse\r\n");
			theResponse.addLine("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
			theResponse.addLine("");
			theResponse.addLine("   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
			theResponse.addLine("   requestId=\"" + System.Security.SecurityElement.Escape(getRequestId()) + "\">\r\n");
			theResponse.addLine("  <TradingPartnerInfo>\r\n");
			theResponse.addLine("    <Name qualifier=\"AS2\">" + certSenderName.toString() + "</Name>\r\n");
			theResponse.addLine("    <MessageOriginated>\r\n");
			theResponse.addLine("      " + genAsUriMessageOriginated() + "\r\n");
			theResponse.addLine("    </MessageOriginated>\r\n");
			theResponse.addLine("  </TradingPartnerInfo>\r\n");
			
			for (int i = 0; i < CertificateArrayList.size(); i++)
			{
				theResponse.addLine(((iBT) CertificateArrayList.elementAt(i)).GetTrustResponseXML(_myUseCertUri));
			}
			
			theResponse.addLine("</EDIINTCertificateExchangeResponse>\r\n");
			
			return theResponse.toString();
		}
		
		/// <summary>  Parses to see if the document is either a CEM Request or Response Document.
		/// If it's neither, then it is not a valid CEM document.
		/// 
		/// </summary>
		/// <param name="loadXML">The CEM Request/Response Document.
		/// </param>
		public int ParseCemDoc(System.String loadXML)
		{
			XMLwithDTDsaxParser saxParser = new XMLwithDTDsaxParser(null, new System.Object());
			saxParser.setHaveNS(true);
			saxParser.setXMLStr(loadXML);
			
			if (saxParser.isStartMatch("/EDIINTCertificateExchangeRequest"))
			{
				// Request CEM Document
				ParseCemRequestDoc(saxParser);
				
				return Request;
			}
			else if (saxParser.isStartMatch("/EDIINTCertificateExchangeResponse"))
			{
				// Response CEM Document
				ParseCemResponseDoc(saxParser);
				
				return Response;
			}
			
			return None; // Neither a request or a response
		}
		
		/// <summary>  This parses out the values of the CEM Request Document, setting these values
		/// as a Class Variable for ease of use.
		/// 
		/// </summary>
		/// <param name="saxParser">
		/// </param>
		private void  ParseCemRequestDoc(XMLwithDTDsaxParser saxParser)
		{
			// Get the request id
			saxParser.getAttrByQName("/EDIINTCertificateExchangeRequest", "requestId", certRequestId);
			
			// Get just the Trading Partner's name for the sender
			saxParser.getValueByPath("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/Name", certSenderName);
			
			// Get just the Trading Partner's message originated for the sender
			saxParser.getValueByPath("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/MessageOriginated", certSenderMessageOriginated);
			
			// Get all the TrustRequests into a vector
			System.String p = "/EDIINTCertificateExchangeRequest";
			
			if (saxParser.isStartMatch(p))
			{
				saxParser.startChildread(p);
				int totChild = saxParser.howManyStartChild();
				
				for (int j = 0; j < totChild; j++)
				{
					iNB currentChildEL = (iNB) saxParser.getChildElements().elementAt(j);
					
					if (talvoria.RHz.equalsIgnoreCase(currentChildEL.getName(), "TrustRequest"))
					{
						// Get value of this tag
						System.String tmpValue = saxParser.getValueByline(currentChildEL.currLineBegin, currentChildEL.currLineEnd);
						
						// Now create a new trust request object
						CertificateArrayList.Add(new iBT(false));
						((iBT) CertificateArrayList.elementAt(CertificateArrayList.size() - 1)).ParseTrustRequest(tmpValue);
					}
				}
			}
		}
		
		/// <summary>  This parses out the values of the CEM Response Document, setting these values
		/// as a Class Variable for ease of use.
		/// 
		/// </summary>
		/// <param name="saxParser">
		/// </param>
		private void  ParseCemResponseDoc(XMLwithDTDsaxParser saxParser)
		{
			// Get the request id
			saxParser.getAttrByQName("/EDIINTCertificateExchangeResponse", "requestId", certRequestId);
			
			// Get just the Trading Partner's name for the sender
			saxParser.getValueByPath("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/Name", certSenderName);
			
			// Get just the Trading Partner's message originated for the sender
			saxParser.getValueByPath("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/MessageOriginated", certSenderMessageOriginated);
			
			// Get all the TrustResponses into a vector
			System.String p = "/EDIINTCertificateExchangeResponse";
			
			if (saxParser.isStartMatch(p))
			{
				saxParser.startChildread(p);
				int totChild = saxParser.howManyStartChild();
				
				for (int j = 0; j < totChild; j++)
				{
					iNB currentChildEL = (iNB) saxParser.getChildElements().elementAt(j);
					
					if (talvoria.RHz.equalsIgnoreCase(currentChildEL.getName(), "TrustResponse"))
					{
						// Get value of this tag
						System.String tmpValue = saxParser.getValueByline(currentChildEL.currLineBegin, currentChildEL.currLineEnd);
						
						// Now create a new trust response object
						CertificateArrayList.Add(new iBT(false));
						((iBT) CertificateArrayList.elementAt(CertificateArrayList.size() - 1)).ParseTrustResponse(tmpValue);
					}
				}
			}
		}
		
		/// <summary> Reads contents of Cert and stores
		/// the results into a member of the CertificateArrayList
		/// 
		/// </summary>
		/// <param name="myCert">The certificate byte array from the request/
		/// response doc..
		/// 
		/// </param>
		/// <param name="ContentId">the Certificate's Content-Id, this ContentID is
		/// the content id used in the CEM Request/Response doc.
		/// (NOT the ContentId used in the HTTP Headers). We use this to search
		/// local objects and assign the certificate content where the contentid
		/// matches.
		/// </param>
		/// <exception cref="RBi">
		/// </exception>
		/// <seealso cref="ParseCemDoc">
		/// </seealso>
		public void  setCertContent(System.String ContentId, byte[] myCert, System.String CharSet)
		{
			// Before we continue, if the ContentID has <'s and ending at the >, let's strip
			// those out.
			if (ContentId.StartsWith("<", StringComparison.Ordinal))
			{
				ContentId = talvoria.RHz.substring(ContentId, 1);
			}
			
			if (ContentId.EndsWith(">", StringComparison.Ordinal))
			{
				ContentId = talvoria.RHz.substring(ContentId, 0, ContentId.Length - 1);
			}
			
			for (int i = 0; i < CertificateArrayList.size(); i++)
			{
				iBT CertEntry = (iBT) CertificateArrayList.elementAt(i);
				
				// If we have a match let's store the Cert into this entry.
				if (talvoria.RHz.equalsIgnoreCase(ContentId, CertEntry.getCertContentId()))
				{
					CertEntry.setCertContent(myCert, CharSet);
					return ;
				}
			}
			
			throw new talvoria.RBi(508, "CEM Error: The certificate's ContentId cannot be found in the CEM XML. ContentId=" + ContentId);
		}
		
		/// <summary>  Generates a urn:oid: for the as2 uri as per the iANA Registry.
		/// Returns a string with the urn:oid value.
		/// </summary>
		private System.String genAsUriMessageOriginated()
		{
			if (certSenderMessageOriginated.length() == 0)
			{
				iGj anIdOid = new iGj();
				System.String aUriOid = anIdOid.genAsUriOid("") + anIdOid.getDescriptive();
				
				certSenderMessageOriginated.assign(aUriOid);
				return certSenderMessageOriginated.toString();
			}
			else
			{
				return certSenderMessageOriginated.toString();
			}
		}
		
		public static System.String getNewRequestId()
		{
			return talvoria.RHz.getUUIDstring();
		}
	}
}
