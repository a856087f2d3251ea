using System;
using talvoria;

namespace talvoria
{
	/// <summary>  Holds the HTTP incoming attachment message.
	/// </summary>
	internal sealed class RxAttachmentDocument:ixl
	{
		public RxAttachmentDocument(bool b, ixO c):base(b, c)
		{
		}

		public RxAttachmentDocument():this("", "", "")
		{
			// Do nothing
		}
		public RxAttachmentDocument(System.String a):this(a, "", "")
		{
			// Do nothing
		}
		public RxAttachmentDocument(System.String a, System.String b):this(a, b, "")
		{
		}

		public RxAttachmentDocument(System.String a, System.String b, System.String c)
		{
			setContent(a);
			if (b.Length > 0)
				setContentType(b);
			setFilename(c);
		}

		public byte[] getContent()
		{
			// inherited Object
			return getValue();
		}

		/// <summary>  Returns the attachment documents content in an RCD object </summary>
		public RCD getContentRCD()
		{
			// inherited Object
			return getValueRCD();
		}

		public RCD getContentRCC()
		{
			// inherited Object
			return getValueRCC();
		}

		public void  setContent(byte[] content)
		{
			// inherited Object
			setValue(content);
		}
		/// <summary> Sets the attachments document to include the specified binary content. </summary>
		public void  setContent(byte[] content, int offSet, int length)
		{
			// inherited Object
			setValue(content, offSet, length);
		}

		/// <summary>  Sets the content of the message as a RCD object. </summary>
		public void  setContentRCD(RCD content)
		{
			// inherited Object
			setValueRCD(content);
		}
		public void  setContentRCC(RCD content)
		{
			// inherited Object
			setValueRCC(content);
		}
	}
}
