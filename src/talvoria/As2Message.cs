using System;
using System.Runtime.CompilerServices;
using talvoria;

namespace talvoria
{
	// AS2-style message container
	
	// holds payload data
	internal sealed class As2Message:RBk
	{
		public As2Message()
		{
		}
		public As2Message(byte[] inBytes, System.String contentType)
		{
			setData(inBytes);
			setContentType(contentType);
		}
		public As2Message(RCD content, System.String contentType)
		{
			setContentRCD(content);
			setContentType(contentType);
		}
		public As2Message(byte[] inBytes, System.String contentType, System.String contentDesc):this(inBytes, contentType)
		{
			setContentDesc(contentDesc);
		}
		public As2Message(RCD content, System.String contentType, System.String contentDesc):this(content, contentType)
		{
			setContentDesc(contentDesc);
		}
		public As2Message(System.String dispo, System.String contentType)
		{
			setResultDisposition(dispo);
			setContentType(contentType);
		}
		public As2Message(System.String dispo, System.String contentType, System.String contentDesc):this(dispo, contentType)
		{
			setContentDesc(contentDesc);
		}
		
		public System.String getAgreementId()
		{
			return AgreementId;
		}
		public void  setAgreementId(System.String Id)
		{
			AgreementId = Id;
		}
		/// <summary>  Returns the content ID of the main entity/body part message. </summary>
		public System.String getContentID()
		{
			return ContentID;
		}
		/// <summary>  Stores a content ID into the body part of the AS2 message.</summary>
		public void  setContentID(System.String ContentID)
		{
			this.doneInit = true;
			this.ContentID = ContentID;
		}
		/// <summary>  Retrieves the message body data.</summary>
		/// <returns> The data of the main entity body part.
		/// </returns>
		public byte[] getData()
		{
			return data;
		}
		/// <summary>  Sets the message body data.</summary>
		/// <param name="inBytes">A byte array of the data.
		/// </param>
		public void  setData(byte[] inBytes)
		{
			this.doneInit = true;
			this.data = inBytes;
		}
		/// <summary>  Sets the message body data with a byte sequence.</summary>
		/// <param name="inBytes">A byte array of the data.
		/// </param>
		/// <param name="length">The number of bytes to place into the message body.
		/// </param>
		public void  setData(byte[] inBytes, int offSet, int length)
		{
			this.doneInit = true;
			this.data = talvoria.RHz.utf8_subByte(inBytes, offSet, length);
		}
		/// <summary>  Returns the MIME type of this msg body part, namely the
		/// entity's main body part.
		/// </summary>
		public System.String getContentType()
		{
			return ContentType;
		}
		public void  setContentType(System.String ContentType)
		{
			this.doneInit = true;
			this.ContentType = ContentType;
			
			// now try to extract the character from the Content-Type
			RCi props = iki.parseMimeText(ContentType);
			for (int i = 0; i < props.size(); i++)
			{
				iki pair = (iki) props.get(i);
				if (pair.hasName("charset"))
				{
					charSet = pair.getValue();
				}
			}
		}
		
		public System.String getTransferEncoding()
		{
			return TransferEncoding;
		}
		public void  setTransferEncoding(System.String TransferEncoding)
		{
			this.doneInit = true;
			this.TransferEncoding = TransferEncoding;
		}
		public System.String getResultDisposition()
		{
			return ResultDisposition;
		}
		public void  setResultDisposition(System.String dispo)
		{
			this.doneInit = true;
			this.ResultDisposition = dispo;
			setContentDesc(new RBz(dispo).getFilename());
		}
		public void  setResultDispositionValue(System.String dispo)
		{
			this.doneInit = true;
			this.ResultDisposition = dispo;
		}
		public RCD getContentRCD()
		{
			return ContentRCD;
		}
		public void  setContentRCD(RCD value_Renamed)
		{
			this.doneInit = true;
			this.ContentRCD = value_Renamed;
		}
		public RCD getSignedContentRCD()
		{
			return SignedContentRCD;
		}
		public void  setSignedContentRCD(RCD value_Renamed)
		{
			this.SignedContentRCD = value_Renamed;
		}
		public System.String getContentDesc()
		{
			return ContentDesc;
		}
		public void  setContentDesc(System.String value_Renamed)
		{
			this.doneInit = true;
			
			if (value_Renamed != null && !value_Renamed.Equals(""))
			{
				
				int i = 0;
				int length = value_Renamed.Length;
				
				while (i < value_Renamed.Length && value_Renamed[i] == '\"')
					i++;
				
				while (length > i && value_Renamed[length - 1] == '\"')
					length--;
				
				ContentDesc = talvoria.RHz.substring(value_Renamed, i, length);
			}
		}
		public void  setCharSet(System.String charSet)
		{
			this.doneInit = true;
			this.charSet = charSet;
		}
		
		public override System.String getCharSet()
		{
			return charSet;
		}
		
		public System.String getMessageId()
		{
			return messageId;
		}
		public void  setMessageId(System.String messageId)
		{
			this.doneInit = true;
			this.messageId = messageId;
		}
		/// <summary>  Retrieves the total amount of payloads in this message.</summary>
		/// <returns> The number of payloads in a message.
		/// </returns>
		public int getPayloadsAmount()
		{
			return arlPayload.size();
		}
		/// <summary>  Sets the the total number of payloads in a message.</summary>
		/// <param name="amt">The amount of payloads in a message.
		/// </param>
		public void  setPayloadsAmount(int amt)
		{
			this.doneInit = true;
			
			// make sure we have amount requested
			if (amt > arlPayload.size())
			{
				// we have too few for amt..., create more here
				for (int adder = arlPayload.size(); adder < amt; adder++)
				{
					arlPayload.Add(new PropertyEntry());
				}
			}
			else if (amt < arlPayload.size())
			{
				// we have too many for amt..., destroy some here
				arlPayload.setSize(amt);
			}
		}
		/// <summary>  Gets the currently selected payload by the
		/// setSelPayload() method.
		/// </summary>
		/// <returns> The index of the currently selected payload.
		/// </returns>
		public int getSelPayload()
		{
			return selectPayload;
		}
		/// <summary>  Sets the current active payload for to use as a filename or
		/// content type.
		/// 
		/// </summary>
		/// <param name="index">The index value of the current payload to select.
		/// </param>
		public void  setSelPayload(int index)
		{
			this.selectPayload = index;
		}
		
		public System.String getFilename()
		{
			return ((PropertyEntry) arlPayload.elementAt(selectPayload)).getName();
		}
		
		public void  setFilename(System.String fName)
		{
			this.doneInit = true;
			((PropertyEntry) arlPayload.elementAt(selectPayload)).setName(fName);
		}
		
		public System.String getRelatedContentType()
		{
			return ((PropertyEntry) arlPayload.elementAt(selectPayload)).getValue();
		}
		
		public void  setRelatedContentType(System.String rlType)
		{
			this.doneInit = true;
			((PropertyEntry) arlPayload.elementAt(selectPayload)).setValue(rlType);
		}
		
		public System.String getContentDescription()
		{
			return ContentDescription;
		}
		
		public void  setContentDescription(System.String cDesc)
		{
			this.doneInit = true;
			this.ContentDescription = cDesc;
		}
		
		public System.String getDispositionType()
		{
			return dispositionType;
		}
		public void  setDispositionType(System.String dispoType)
		{
			this.doneInit = true;
			this.dispositionType = dispoType;
		}
		
		public System.String getDispositionFilename()
		{
			return dispositionFilename;
		}
		public void  setDispositionFilename(System.String dispFname)
		{
			this.doneInit = true;
			this.dispositionFilename = dispFname;
		}
		public void  setPayload(PropertyEntry newValue)
		{
			this.doneInit = true;
			arlPayload.Add(newValue);
		}
		public RCi getPayload()
		{
			return arlPayload;
		}
		public void  setDoneInit(bool ifdoneInit)
		{
			this.doneInit = ifdoneInit;
		}
		public bool getDoneInit()
		{
			return doneInit;
		}
		public void  setDoneSetResultDisposition(bool isdoneSetResultDisposition)
		{
			this.doneSetResultDisposition = isdoneSetResultDisposition;
		}
		public bool allDoneSetResultDisposition()
		{
			return doneSetResultDisposition;
		}
		
		// ------------------------------------------------------------
		// local data...
		
		
		private byte[] data = RHC.nullByteArray; // holds payload data of main entity body part, message or attachment
		
		// Entity/body part properties
		private System.String TransferEncoding = "";
		private System.String ContentType = "application/edi-x12";
		private System.String ContentID = "";
		private System.String ResultDisposition = "";
		private System.String ContentDesc = "rfc1767.edi";
		private System.String dispositionType;
		private System.String dispositionFilename;
		
		// application keys
		private System.String charSet;
		private System.String ContentDescription;
		private RCD ContentRCD = null;
		private RCD SignedContentRCD = null;
		private bool doneInit = true;
		private bool doneSetResultDisposition = false;
		private System.String AgreementId = "";
		
		private System.String messageId;
		private int selectPayload = 0;
		
		protected internal RCi arlPayload = new RCi();
	}
}
