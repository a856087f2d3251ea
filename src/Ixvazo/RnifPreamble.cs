/*
 * RNIF preamble holding an authority code, version identifier, usage code and timestamp, whose XML
 * layout depends on the RNIF version. Version 1 nests the authority code and version identifier
 * under standardName and standardVersion; version 0 lists timestamp, authority code, usage code
 * and version identifier flat. The constructor clears every field to empty or 0 through
 * GetSyncLock. GetContext, GetLastError and GetTreatEntityAsText here return other fields, so
 * base.GetContext() is the call that reads the RNIF version.
 */
namespace Ixvazo
{
	/// <summary>
	/// RNIF preamble header.
	/// </summary>
	internal sealed class RnifPreamble : RnifHeaderBase
	{
		int _usageCode;
		TextBuffer _authorityCode = new TextBuffer();
		TextBuffer codeListVersionID = new TextBuffer();
		TextBuffer dateTimeStamp = new TextBuffer();
		bool _writeEncodingLine = true;
		public RnifPreamble(object ribBase):
			base(ribBase, "Preamble")
		{
			GetSyncLock();
		}

		/// <summary>
		/// A PgpException from the setters is swallowed, and CloseOpenElement runs either way.
		/// </summary>
		protected internal void GetSyncLock()
		{
			try 
			{
				SetAuthorityCode("");
				SetVersionIdentifier("");
				SetUsageCode(0);
				SetTimeStamp("");
                return;
			}
			catch (PgpException) 
			{
                return;
			}
			finally
			{
				base.CloseOpenElement();
			}
		}

		protected internal override string RenderXml()
		{
			TextBuffer sb = new TextBuffer();

			// With _writeEncodingLine off, neither the XML declaration nor the DOCTYPE is written.
			if (_writeEncodingLine)
			{
				sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n");
				if (base.GetContext() == Version1)
				{
					sb.Append("<!DOCTYPE Preamble SYSTEM \"Preamble_MS_V02_00.dtd\">\r\n");
				}
				else if (base.GetContext() == 0) 
				{
					sb.Append("<!DOCTYPE Preamble SYSTEM \"PreamblePartMessageGuideline.dtd\">\r\n");
				}
			}

			WriteStartTagLine(sb,"Preamble",0,true);
			if (base.GetContext() == Version1)
			{
				WriteNestedElement(sb,"standardName","GlobalAdministeringAuthorityCode",_authorityCode,1);
			
				WriteNestedElement(sb,"standardVersion","VersionIdentifier",codeListVersionID,1);
			}
			else if (base.GetContext() == 0)
			{
				WriteElementFromBuffer(sb,"DateTimeStamp",dateTimeStamp,1);
      			WriteElementFromBuffer(sb,"GlobalAdministeringAuthorityCode",_authorityCode,1);
				// Usage codes other than 0 and 1 write no GlobalUsageCode element.
				switch (_usageCode) 
				{
					case 0:
						WriteElementValue(sb,"GlobalUsageCode","Test",1);
						break;
					case 1:
						WriteElementValue(sb,"GlobalUsageCode","Production",1);
						break;
				} 
				WriteElementFromBuffer(sb,"VersionIdentifier",codeListVersionID,1);
			}

			WriteEndTagLine(sb,"Preamble",0);
			return sb.GetText();
		}

		protected internal override void ParseXml()
		{
			// Version 1 reads only the authority code and version identifier, so the timestamp and
			// usage code keep their earlier values. Version 0 requires all four fields and accepts
			// Test or Production in any case.
			if (base.GetContext() == Version1) 
			{
				ReadField(_authorityCode,"/Preamble/standardName/GlobalAdministeringAuthorityCode",true);
				ReadField(codeListVersionID,"/Preamble/standardVersion/VersionIdentifier",true);
			}
			else if (base.GetContext() == 0)
			{
				ReadField(codeListVersionID,"/Preamble/VersionIdentifier",true);
				ReadField(dateTimeStamp,"/Preamble/DateTimeStamp",true);
				ReadField(_authorityCode,"/Preamble/GlobalAdministeringAuthorityCode",true);
                TextBuffer gubuf = new TextBuffer();
				ReadField(gubuf,"/Preamble/GlobalUsageCode",true);
				if (gubuf.EqualsIgnoreCase("test"))
					_usageCode = 0;
				else if (gubuf.EqualsIgnoreCase("production"))
					_usageCode = 1;
				else
					throw new PgpException(3008, "Unknown value for GlobalUsageCode.");
			}
		}

		public bool GetContext()
		{
			return _writeEncodingLine;
		}
		public string GetAuthorityCode()
		{
			return _authorityCode.GetText();
		}

		public string GetLastError()
		{
			return codeListVersionID.GetText();
		}

		public int IsLegacyPlatformSecurity()
		{
			return _usageCode;
		}

		public string GetTreatEntityAsText()
		{
			return dateTimeStamp.GetText();
		}

		public void SetPlatformSecurityApi(bool value)
		{
			_writeEncodingLine = value;
		}
		public void SetAuthorityCode(string value)
		{
			SetText(_authorityCode, value);
		}

		public void SetVersionIdentifier(string value)
		{
			SetText(codeListVersionID, value);
		}
		/// <summary>
		/// Stored without a range check; RenderXml omits the usage element for values other than 0
		/// and 1.
		/// </summary>
		public void SetUsageCode(int value)
		{
			_usageCode = value;
			contentStale = true;
		}
		public void SetTimeStamp(string value)
		{
			SetText(dateTimeStamp, value);
		}
	}
}
