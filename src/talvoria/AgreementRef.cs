using System;
using System.Runtime.CompilerServices;
using talvoria;

namespace talvoria
{
	/// <summary> AgreementRef defines the ebMS CPA's <CollaborationAgreement>element. 
	/// 
	/// <p>
	/// Following attributes may be present:
	/// <ul>
	/// <li> CPAId - There are two types of CPAIds. Partial and full.
	/// Since receiving Agent normally creates the CPAId, this may create somewhat of 
	/// a problem when a CPA is deemed to be used for no resend messages.
	/// <ul>
	/// <li>Solutions
	/// <ul>
	/// <li> Sending agent obtains the CPA and creates messages the version of the CPA level
	/// </li>
	/// <li> Sending agent obtains the CPA and creates CPAId based upon receiver agent information.
	/// There are two ways:
	/// <ul>
	/// <li>Partial CPAId
	/// <br>sending agent uses receiving agent information such as URI (using partner information, i.e. CPPA)
	/// to create CPAId.
	/// <br>This CPAId will be sent
	/// <br>Receiving agent after determining whether the partner information and
	/// the CPAId matches, receiving agent constructs a full CPAId and uses it for 
	/// persistence.</li>
	/// <li>Whole CPAId.
	/// <br>Sending agent mandates that ebMS messages without receiving an ebXML CPA</li>
	/// </ul>
	/// 
	/// </li>
	/// </ul>
	/// </li>
	/// </ul>
	/// 
	/// </summary>
	internal sealed class AgreementRef:RBk
	{
		private RCi arrValue = new RCi();
		private RCi arrType = new RCi();
		private System.String type = "";

		public AgreementRef()
		{
		}

		/// <param name="initiator">true if intiator, false otherwise
		/// </param>
		public AgreementRef(bool initiator)
		{
			// Add CPA data
			type = "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/";
			type += (initiator?"initiator":"responder");
		}

		public AgreementRef(System.String defaultCPAId, System.String defaultType):this(defaultCPAId, defaultType, "")
		{
		}

		public AgreementRef(System.String defaultCPAId, System.String defaultType, System.String defaultCollaborationId)
		{

			// Create new instance of vectors from the beginning just in case
			// an element is not defined in the body part
			arrValue.Clear();
			arrValue.Add(defaultCPAId);
			type = defaultType;
			arrType.Clear();
			arrType.Add(defaultCollaborationId);
		}

		public System.String getCPAId()
		{
			if (arrValue.size() > 0)
				return (System.String) arrValue.elementAt(0);
			return "";
		}

		public void  setCPAId(System.String value)
		{
			arrValue.Clear();
			arrValue.Add(value);
		}

		public void  addCPAId(System.String value, System.String type)
		{
			arrValue.Add(value);
			arrType.Add(type);
		}

		public System.String getCollaborationId()
		{
			if (arrType.size() > 0)
				return (System.String) arrType.elementAt(0);
			return "";
		}

		public void  setCollaborationId(System.String value)
		{
			arrType.Clear();
			arrType.Add(value);
		}

		public System.String getType()
		{
			return type;
		}
		public void  setType(System.String value)
		{
			type = value;
		}

		public int getSize()
		{
			return arrValue.size();
		}

		public void  setSize(int siz)
		{
			arrValue.setSize(siz);
			arrType.setSize(siz);
		}
		public System.String getElement(int row)
		{
			if (row >= 0 && row < arrValue.size())
				return (System.String) arrValue.elementAt(row);
			return "";
		}
		public void  setElement(int row, System.String value)
		{
			if (row >= 0 && row < arrValue.size())
			{
				arrValue.setElementAt(value, row);
			}
		}
		public System.String getType(int row)
		{
			if (row >= 0 && row < arrType.size())
				return (System.String) arrType.elementAt(row);
			return "";
		}
		public void  setType(int row, System.String value)
		{
			if (row >= 0 && row < arrType.size())
			{
				arrType.setElementAt(value, row);
			}
		}
		public void  reset()
		{
			arrValue.Clear();
			arrType.Clear();
			type = "";
		}
	}
}
