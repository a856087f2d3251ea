using System;
namespace Ixvazo
{
	
	/// <summary>
	/// Holds message headers and a body. HasContent is true only while both a non-empty body and at
	/// least one header are stored.
	/// </summary>
	internal sealed class PayloadHolder
	{
		public PayloadHolder()
		{
		}
		
		private System.Object source;
		/// <summary>The body as a byte array. </summary>
		private byte[] content = null;
		
		private bool hasContent;
		
		private bool responseMode;
		
		private HeaderCollection headers = new HeaderCollection();
		private System.String rawText = "";
		
		public void ThrowIfUnavailable(bool isResponse)
		{
			throw new PgpException(ErrorCodeTable.ErrorAuthInvalid, "Cannot obtain HTTP request context");
		}
		
		/// <summary>
		/// Re-initializes the stored data. 
		/// </summary>
		private void ResetContent()
		{
			source = null;
			content = null;
			headers.Clear();
			hasContent = false;
			rawText = "";
		}
		
		public bool HasContent()
		{
			return hasContent;
		}
		public ByteStream2 GetRequestContext()
		{
			throw new PgpException(ErrorCodeTable.ErrorAuthInvalid, "Cannot obtain HTTP request context");
		}
		private void ClearHeaders()
		{
			headers.Clear();
		}
		
		private void LoadContent()
		{
			throw new PgpException(ErrorCodeTable.ErrorAuthInvalid, "Cannot obtain HTTP request context");
		}
		
		public System.String GetRawText()
		{
			return rawText;
		}
		
		/// <summary> Returns the stored body. </summary>
		/// <returns>The body, or an empty array if none is stored. </returns>
		public byte[] GetContentBytes()
		{
			// A null body is loaded from the source on demand; with no source the shared empty
			// array is returned, never null.
			if (content == null)
			{
				if (source == null)
				{
					return SecurityProvider.EmptyBytes;
				}
				LoadContent();
			}
			
			
			return content;
		}
		
		public HeaderCollection GetProperties()
		{
			return headers;
		}
		
		public void SetContentBytes(byte[] baBody)
		{
			// Setting a body drops any source-backed state first, which also clears the headers.
			if (source != null)
			{
				ResetContent();
			}
			// An empty array is stored as null, so GetContentBytes returns the empty array for it.
			if (baBody == null || baBody.Length == 0)
			{
				content = null;
			}
			else
			{
				content = baBody;				
			}
			// Recomputed on every set because both body and headers count. Example: a body of 10
			// bytes with 0 headers gives false.
			hasContent = content != null && content.Length != 0 && headers.GetKeys().GetCount() > 0;
		}
		
		/// <summary> Sets the headers. </summary>
		/// <param name="oHttpHeaders">The headers which will be stored. </param>
		public void SetProperties(ObjectList oHttpHeaders)
		{
			if (source != null)
			{
				ResetContent();
			}
			
			
			// Headers are cleared before copying, so the given list replaces the stored headers
			// rather than merging with them.
			headers.Clear();	        //clear the headers.
			
			if (oHttpHeaders != null)
			{
				for (int i = 0; i < oHttpHeaders.GetCount(); i++)
				{
					// Each item must be a TextAccumulator holding a name and a value; any other
					// type throws InvalidCastException.
					TextAccumulator oPair = (TextAccumulator) oHttpHeaders.Get(i);
					headers.Add(oPair.GetPrefix(), oPair.GetContent());
				}
			}
			hasContent = content != null && content.Length != 0 && headers.GetKeys().GetCount() > 0;
		}
		
		/// <summary> Returns a list containing the headers. 
		/// Each item holds a header name and its first value. 
		/// </summary>
		/// <returns> The stored headers. </returns>
		public ObjectList GetPropertyList()
		{
			ObjectList l = new ObjectList();
			ObjectList oHeadersFromList = headers.GetKeys();
			
			for (int i = 0; i < oHeadersFromList.GetCount(); i++)
			{
				System.String header = ((System.String) oHeadersFromList.Get(i));
				// Only the first value per header name is kept, so repeated headers come back as a
				// single entry.
				l.Add(new TextAccumulator(header, headers.GetFirstValue(header)));
			}
			return l;
		}
	}
}
