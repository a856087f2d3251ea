/*
 * Base for XML headers held as text fields: subclasses render their fields in RenderXml and read
 * them back in ParseXml, using the tag writers and XPath readers defined here. Setters mark
 * contentStale, and GetLastError re-renders only then; otherwise it returns the cached text, which
 * after Parse is the parsed input itself. The RNIF version, 0 or 1, selects the layout subclasses
 * use. Rendering, parsing and field reads lock SyncLock; Monitor locks are reentrant, so ParseXml
 * can call TryReadField while Parse holds the lock.
 */
using System;
using System.Threading;

namespace Ixvazo
{
  /// <summary>
	/// Base for RNIF headers that are rendered to and parsed from XML.
	/// </summary>
	internal abstract class RnifHeaderBase : XmlStreamParser
  {
    protected internal const int Version0 = 0;
    protected internal const int Version1 = 1;
    protected internal const int Version2 = 2;
    protected internal const int UsageTest = 0;
    protected internal const int UsageProduction = 1;
    protected internal bool contentStale = false;

    protected internal abstract string RenderXml();
    protected internal abstract void ParseXml();

    protected internal string renderedText = "";

    string _headerType = "";
    int _rnifVersion = 1;

    public RnifHeaderBase(object ribBase, string type):
			base(null, ribBase)
		{
			_headerType = type;
		}

    protected internal virtual void BeforeRender()
		{
		}

    /// <summary>
    /// BeforeRender runs on every call, even when nothing is stale.
    /// </summary>
    public string GetLastError()
    {
      Monitor.Enter(SyncLock);
      try
      { 
      BeforeRender();
      if (contentStale)
      {
        renderedText = RenderXml();
        contentStale = false;
      }

      return renderedText;
      }
      finally 
      {
        Monitor.Exit(SyncLock);
      }
    }
    public byte[] GetTreatEntityAsText()
    {
      return StringHelper.ToByteArray(GetLastError());
    }

		protected internal int GetContext()
		{
      ValidateRnifVersion();
			return _rnifVersion;
		}

		/// <summary>
		/// The value is stored before it is checked, so after a rejected value such as 2 every
		/// later GetContext call also throws until a valid version is set.
		/// </summary>
		public void SetRnifVersion(int value)
		{
			_rnifVersion = value;

      ValidateRnifVersion();
		}

    /// <summary>
    /// Only 0 and 1 pass; Version2 is rejected.
    /// </summary>
    private void ValidateRnifVersion()
    {
      if (_rnifVersion < 0 || _rnifVersion >= 2)
        throw new PgpException(3004, "Invalid RNIF version value.");

    }
		/// <summary>
		/// renderedText takes the input, so GetLastError returns it verbatim until a setter marks
		/// the content stale.
		/// </summary>
		public void Parse(string _content, bool _process)
		{
      Monitor.Enter(SyncLock);
      try
      {
        CloseTagNode();

        SetBuildDom(true);

        renderedText = _content;
        WriteText(_content);

        ParseXml();

        if (_process)
          base.CloseOpenElement();

        contentStale = false;
      }
      finally
      {
        Monitor.Exit(SyncLock);
      }
		}

		/// <summary>
		/// When xpath exists, moves the parser to that node and returns true. A missing node throws
		/// with the header type and path when required; otherwise it returns false.
		/// </summary>
		protected internal bool TryReadField(string xpath, bool required)
		{
      Monitor.Enter(SyncLock);
      try
      {
        if (HasNode(xpath))
        {
          ExpectXPath(xpath);
          return true;
        }
        else
        {
          if (required)
          {
            string _str = _headerType + " header is missing the required field \"" + xpath + "\".";
            throw new PgpException(3007, _str);
          }
          else
            return false;
        }
      }
      finally
      {
        Monitor.Exit(SyncLock);
      }
		}
    protected internal void ReadField(TextBuffer _str, string xpath, bool required)
    {
      _str.Assign(TryReadField(xpath,required) ? GetDomText() : "");
    }
    /// <summary>
    /// The value is assigned before requiredXpath is checked, so a missing required node throws
    /// after _str has already changed.
    /// </summary>
    protected internal void ReadFieldRequiring(TextBuffer _str, string xpath, string requiredXpath, bool required)
    {
      ReadField(_str, xpath, required);
      TryReadField(requiredXpath, true);
    }
    protected internal void AddFieldToList(ObjectList ary, string xpath, bool required)
    {
      ary.Add(TryReadField(xpath, required) ? GetDomText() : "");
    }
    protected internal void AddFieldToListRequiring(ObjectList ary, string xpath, string requiredXpath, bool required)
    {
      AddFieldToList(ary, xpath, required);
      TryReadField(requiredXpath, true);
    }
    /// <summary>
    /// Indexes are 1-based, so i = 1 reads item 0, and a null item reads as empty. There is no
    /// bounds check here; GetListItemChecked adds one.
    /// </summary>
    protected internal string GetListItem(ObjectList ary, int i)
    {
      object o = ary.GetItem(i-1);
      if (o == null)
        return "";    
      return (string)o;
    }
    protected internal string GetListItemChecked(ObjectList ary, int i)
    {
      if (i < 1 || i > ary.GetCount())
      {
        throw new PgpException(202, "Array property index out of bounds.");
      }
      return GetListItem(ary, i);
    }
    protected internal void SetListItem(ObjectList ary, int i, string val)
    {
      if (i < 1 || i > ary.GetCount())
      {
        throw new PgpException(202, "Array property index out of bounds.");
      }
      ary.SetItem(val, i-1);
      this.contentStale = true;
    }
    /// <summary>
    /// Truncates the list to _count items rather than removing a single entry.
    /// </summary>
    protected internal void RemoveListItem(ObjectList _ary, int _count)
    {
			_ary.SetCount(_count);
			this.contentStale = true;
    }
    /// <summary>
    /// Empty text gives false; otherwise only text that EqualsText matches with "Yes" gives true.
    /// </summary>
    protected internal bool IsYes(TextBuffer _str)
    {
      if (_str.GetLength() == 0)
        return false;    
      else
      {
        return (_str.EqualsText("Yes") ? true : false);
      }
    }
    protected internal int ParseInt(TextBuffer _str)
    {
      if (_str.GetLength() == 0)
        return 0;    
      else
      {
        return _str.ToInt();
      }
    }
    protected internal void SetText(TextBuffer _str, string _val)
    {
      _str.Assign(_val);
      this.contentStale = true;
    }
		protected internal void SetYesNo(TextBuffer _str, bool _val)
		{
			SetText(_str, (_val ? "Yes" : "No"));
		}
    protected internal void SetInt(TextBuffer _str, int _val)
    {
      SetText(_str, "" + _val);
    }
    protected internal void WriteStartTag(TextBuffer _str, string s, int t)
    {
      WriteStartTagWithAttribute(_str,s,"",t,false);
    }
    protected internal void WriteStartTagLine(TextBuffer _str, string s, int t, bool lineBreak)
    {
      WriteStartTagWithAttribute(_str,s,"",t,lineBreak);
    }
   	/// <summary>
   	/// Indents two spaces per depth level. Example: depth 1, name a and attribute x="1" give two
   	/// spaces then &lt;a x="1"&gt;, with a CRLF after it only when _break is set.
   	/// </summary>
   	protected internal void WriteStartTagWithAttribute(TextBuffer _str, string sName, string sAttribute, int iDepth, bool _break)
			{
				for (int i = 0; i < iDepth; i++)
					_str.Append("  ");
				_str.Append("<" + sName);
				if (GetLength(sAttribute) > 0)
				_str.Append(" " + sAttribute);
				_str.Append(">" + (_break ? "\r\n" : ""));
			}
    /// <summary>
    /// Adds a line break only for nested tags, so the root's closing tag at depth 0 ends without
    /// CRLF.
    /// </summary>
    protected internal void WriteEndTagLine(TextBuffer _str, string sName, int iDepth)
    {
      WriteEndTag(_str,sName,iDepth,(iDepth > 0));
    }
    protected internal void WriteEndTag(TextBuffer _str, string sName, int iDepth, bool lineBreak)
		{
			for (int i = 0; i < iDepth; i++)
				_str.Append("  ");
			_str.Append("</" + sName + ">");
			if (lineBreak)
				_str.Append("\r\n");
		}
    protected internal void WriteElementFromBuffer(TextBuffer _str, string sName, TextBuffer sValue, int iDepth)
		{
			this.WriteElementValue(_str, sName, sValue.GetText(), iDepth);
		}
    protected internal void WriteElementValue(TextBuffer _str, string sName, string sValue, int iDepth)
    {
      WriteElementWithAttribute(_str,sName,"",sValue,iDepth);
    }
    /// <summary>
    /// The closing tag is written at depth 0 on the value's line and always ends with CRLF, so
    /// depth 1 gives two spaces, &lt;a&gt;v&lt;/a&gt; and CRLF.
    /// </summary>
    protected internal void WriteElementWithAttribute(TextBuffer _str, string sName, string sAttribute, string sValue, int iDepth)
			{
				WriteStartTagWithAttribute(_str,sName,sAttribute,iDepth,false);
				_str.Append(sValue);
				WriteEndTag(_str,sName,0,true);
			}
    protected internal void WriteNestedElement(TextBuffer _str, string sName, string sChild, TextBuffer sValue, int iDepth)
			{
				this.WriteNestedElementBody(_str,sName,sChild,"",sValue,iDepth);
			}
    /// <summary>
    /// Writes the parent start tag on its own line, the child one level deeper, and the closing tag
    /// at the parent's depth. For example, depth 1 gives &lt;p&gt; indented two spaces,
    /// &lt;c&gt;v&lt;/c&gt; indented four, then &lt;/p&gt; indented two.
    /// </summary>
    protected internal void WriteNestedElementBody(TextBuffer _str, string sName, string sChild, string sAttribute, TextBuffer sValue, int iDepth)
			{
				WriteStartTagLine(_str,sName,iDepth,true);
				WriteElementWithAttribute(_str,sChild,sAttribute,sValue.GetText(),iDepth + 1);
				WriteEndTagLine(_str,sName,iDepth);
			}
  }
}
