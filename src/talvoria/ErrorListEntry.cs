using System;
using System.Runtime.CompilerServices;
using talvoria;

namespace talvoria
{
	/// <summary> ErrorListEntry represents an entry in an ebMS ErrorList. 
	/// <p>
	/// Each Error object may contain the following attributes:
	/// <ul>
	/// <li> errorCode - (required)
	/// <li> severity - (required)
	/// <li> shortDescription - (optional)
	/// </ul>
	/// 
	/// </summary>
	internal sealed class ErrorListEntry:RBk
	{
		private System.String origin = "";
		private System.String errorCode = "";
		private System.String description = "";
		private System.String showInstanceDesc = "";
		private System.String codeContext = "Communication";
		private System.String errorCodeNS = "ebms";
		private int severity;
		private System.String category = "";
		private bool reportable = true;

		/// <summary>  Constructs an empty ErrorList element. </summary>
		public ErrorListEntry()
		{
		}

		public ErrorListEntry(System.String c, int p):this(c, p, "", "")
		{
		}

		public ErrorListEntry(System.String c, int p, System.String d, System.String ss)
		{
			errorCode = c;
			severity = p;
			category = d;
			showInstanceDesc = ss;
		}

		/// <summary>  Returns the codeContext attribute. </summary>
		public System.String getCodeContext()
		{
			return codeContext;
		}

		public void  setCodeContext(System.String value)
		{
			codeContext = value;
		}

		public System.String getErrorCode()
		{
			return errorCode;
		}

		public void  setErrorCode(System.String value)
		{
			errorCode = value;
		}
		
		public System.String getCategory()
		{
			return category;
		}
		public void  setCategory(System.String value)
		{
			category = value;
		}
		public System.String getShortDescription()
		{
			return showInstanceDesc;
		}
		public void  setShortDescription(System.String value)
		{
			showInstanceDesc = value;
		}
		public System.String getErrorCodeNS()
		{
			return errorCodeNS;
		}
		public void  setErrorCodeNS(System.String value)
		{
			errorCodeNS = value;
		}
		public System.String getOrigin()
		{
			return origin;
		}
		public void  setOrigin(System.String value)
		{
			origin = value;
		}
		
		/// <summary>  Returns the severity attribute. </summary>
		public int getSeverity()
		{
			return severity;
		}

		/// <summary>  Sets the severity attribute for this ErrorList. </summary>
		public void  setSeverity(int value)
		{
			severity = value;
		}

		public System.String getDescription()
		{
			return description;
		}

		public void  setDescription(System.String value)
		{
			description = value;
		}

		public bool getReportable()
		{
			return reportable;
		}

		public void  setReportable(bool value)
		{
			reportable = value;
		}
		public override System.String ToString()
		{
			return "errorCode: " + getErrorCode() + ", severity: " + iBi.getSeverityName(getSeverity()) + (talvoria.RHz.isBlank(getShortDescription())?"":", ShortDescription: " + getShortDescription()) + (talvoria.RHz.isBlank(getDescription())?"":", Description: " + getDescription());
		}
	}
}
