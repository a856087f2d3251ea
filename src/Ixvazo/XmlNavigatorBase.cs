/*
 * Wraps two XML sessions over a transfer base: Writer builds a request document element by
 * element, and Navigator parses the response body and is walked by path to read values.
 * Construction and Reset both reinitialize the two sessions and clear a scratch buffer through
 * GetLastError. ApplyConfigProperty exposes the navigator's current position as X-prefixed
 * properties. These are read when the property has no value, and for XPath and
 * XMLPreserveWhitespace they are written when it does. The helpers build paths by plain string
 * concatenation and read the current node's text as a boolean, int, long or null check.
 */
namespace Ixvazo
{
internal abstract class XmlNavigatorBase : TransferBase
{
	protected internal SessionCore2 Writer;

	protected internal SessionCore2 Navigator;

	protected internal bool PreserveWhitespace;

	/// <summary>
	/// Scratch buffer shared by the content-type check and by EvaluateInt and EvaluateLong; each
	/// use overwrites it, so its text means something only right after the call that set it.
	/// </summary>
	private TextBuffer valueBuffer = new TextBuffer();

	public XmlNavigatorBase(object owner, object context)
		: base(owner, context)
	{
		Writer = new SessionCore2(owner, context);
		Navigator = new SessionCore2(owner, context);
		// Runs before PreserveWhitespace is assigned; the field still holds its default false
		// here, so the navigator is configured with PreserveWhitespace=false.
		GetLastError();
		PreserveWhitespace = false;
	}

	protected internal void GetLastError()
	{
		InitializeWriter();
		InitializeNavigator();
		valueBuffer.Clear();
	}

	public ObjectList GetDataStream()
	{
		return Navigator.GetChildNodes();
	}

	public int Address()
	{
		return Navigator.IsLegacyPlatformSecurity();
	}

	public string GetState()
	{
		return Navigator.GetValueText();
	}

	public string GetStartByte()
	{
		return Navigator.GetParentName();
	}

	public string UpdateDelayClock()
	{
		return Navigator.GetLastPath();
	}

	public void SetPath2(string path)
	{
		Navigator.ParseIntLenient(path);
	}

	public string IsReady()
	{
		return Navigator.GetPrefixText();
	}

	public string GetCharsetModeValue()
	{
		return Navigator.GetDomText();
	}

	public override void Reset()
	{
		base.Reset();
		GetLastError();
	}

	protected internal override string ApplyConfigProperty(ConfigProperty property)
	{
		// Stays empty when a value is given to one of the read-only X names, so such a property
		// returns "" and changes nothing.
		string result = "";
		if (property.IsNamed("XChildCount"))
		{
			if (property.IsValueless())
			{
				// Address gives the count reported here, and the same count bounds the XChildName
				// and XChildXText indexes below.
				result = Address().ToString() + "";
			}
		}
		else if (property.IsNamed("XChildName"))
		{
			if (property.IsValueless())
			{
				int index = property.GetIndex();
				// An index outside 0 to count-1 yields an empty string rather than an exception;
				// for example, with 3 children, index 3 or -1 gives "".
				if (index >= 0 && index < Address())
				{
					result = ((JsonNode)GetDataStream().Get(index)).GetName();
				}
				else
				{
					result = "";
				}
			}
		}
		else if (property.IsNamed("XChildXText"))
		{
			if (property.IsValueless())
			{
				int index = property.GetIndex();
				if (index >= 0 && index < Address())
				{
					result = ((JsonNode)GetDataStream().Get(index)).GetKey();
				}
				else
				{
					result = "";
				}
			}
		}
		else if (property.IsNamed("XElement"))
		{
			if (property.IsValueless())
			{
				result = GetState();
			}
		}
		else if (property.IsNamed("XParent"))
		{
			if (property.IsValueless())
			{
				result = GetStartByte();
			}
		}
		else if (property.IsNamed("XPath"))
		{
			if (property.IsValueless())
			{
				result = UpdateDelayClock();
			}
			else
			{
				SetPath2(property.GetRawValue());
			}
		}
		else if (property.IsNamed("XSubTree"))
		{
			if (property.IsValueless())
			{
				result = IsReady();
			}
		}
		else if (property.IsNamed("XText"))
		{
			if (property.IsValueless())
			{
				result = GetCharsetModeValue();
			}
		}
		else if (property.IsNamed("XMLPreserveWhitespace"))
		{
			if (property.IsValueless())
			{
				if (!PreserveWhitespace)
				{
					result = "False";
				}
				else
				{
					result = "True";
				}
			}
			else
			{
				// The new setting takes effect only at the next InitializeNavigator, which runs on
				// reset and before each response body is parsed.
				PreserveWhitespace = property.GetBooleanValue();
			}
		}
		else
		{
			result = base.ApplyConfigProperty(property);
		}
		return result;
	}

	/// <summary>
	/// True when the returned content type matches "application/xml" according to the buffer's
	/// ContainsText check.
	/// </summary>
	protected internal bool IsLegacyPlatformSecurity()
	{
		valueBuffer.SetText(GetReturnedContentType());
		return valueBuffer.Contains("application/xml");
	}

	protected internal override void HandleResponseBody(TextBuffer body)
	{
		// The navigator is reset before the empty-body check, so an empty response still discards
		// the previously parsed document.
		InitializeNavigator();
		if (body.GetLength() == 0)
		{
			return;
		}
		Navigator.SetInputData(body.GetText());
		Navigator.ParseInput();
	}

	internal void InitializeWriter()
	{
		Writer.Reset();
		Writer.SetBuildDom(true);
	}

	internal void JoinPath(string name, string value)
	{
		Writer.WriteElement(name, "", value);
	}

	internal void SendCommand(string name, string value)
	{
		// The element is skipped entirely when either the name or the value is null or has length
		// 0, whereas JoinPath writes whatever it is given.
		if (name == null || GetLength(name) <= 0 || value == null || GetLength(value) <= 0)
		{
			return;
		}
		JoinPath(name, value);
	}

	internal void BuildRequestText(string name, bool value)
	{
		JoinPath(name, value ? "true" : "false");
	}

	internal void WriteIntAttribute(string name, int value)
	{
		JoinPath(name, value.ToString() + "");
	}

	internal void WriteLongAttribute(string name, long value)
	{
		JoinPath(name, value.ToString() + "");
	}

	internal void InitializeNavigator()
	{
		Navigator.Reset();
		Navigator.SetBuildDom(true);
		Navigator.ApplyConfig("StringProcessingOptions=1");

		if (PreserveWhitespace)
		{
			Navigator.ApplyConfig("PreserveWhitespace=true");
		}
		else
		{
			Navigator.ApplyConfig("PreserveWhitespace=false");
		}
		Navigator.ApplyConfig("ResolveXPathOnSet=False");
	}

	internal bool IsTrue()
	{
		// Compares the current node's text ignoring case, so "TRUE" and "True" both count; any
		// other text, including an empty one, gives false.
		return CompareIgnoreCase("true", GetCharsetModeValue()) == 0;
	}

	internal int EvaluateInt()
	{
		valueBuffer.SetText(GetCharsetModeValue());
		return valueBuffer.ToInt();
	}

	internal long EvaluateLong()
	{
		valueBuffer.SetText(GetCharsetModeValue());
		return valueBuffer.ToLong();
	}

	internal bool IsNull()
	{
		return CompareIgnoreCase("null", GetCharsetModeValue()) == 0;
	}

	internal void AppendPath(string basePath, string relativePath)
	{
		SetPath2(basePath + relativePath);
	}

	internal void AppendIndex(string basePath, int index)
	{
		AppendIndexedPath(basePath, index, "");
	}

	internal void AppendIndexedPath(string basePath, int index, string relativePath)
	{
		// For example, basePath "/a", index 2 and relativePath "/b" produce "/a/[2]/b".
		SetPath2(basePath + "/[" + index.ToString() + "]" + relativePath);
	}

	internal bool NodeExists(string path)
	{
		return Navigator.HasNode(path);
	}

	internal bool PathExists(string basePath, string relativePath)
	{
		return NodeExists(basePath + relativePath);
	}

	internal bool ParseValueString(string path, string attributeName, TextBuffer output)
	{
		// The current path is saved so the navigator can be set back to it after reading; the
		// early return on an invalid path skips that restore.
		string text = Navigator.GetLastPath();
		if (!PathIsValid(path))
		{
			return false;
		}
		output.SetText(Navigator.GetAttribute(attributeName));
		Navigator.ParseIntLenient(text);
		// An attribute that is missing or empty gives false even though the path was valid.
		return output.GetLength() > 0;
	}

	internal bool TryGetNode(string path, TextBuffer output)
	{
		string text = Navigator.GetLastPath();
		if (!PathIsValid(path))
		{
			return false;
		}
		output.SetText(Navigator.GetDomText());
		Navigator.ParseIntLenient(text);
		// Unlike ParseValueString, a valid path returns true here even when the node text is
		// empty.
		return true;
	}

	internal bool PathIsValid(string path)
	{
		return Navigator.IsXPathValid(path);
	}

	internal bool PathPartsAreValid(string basePath, string relativePath)
	{
		return PathIsValid(basePath + relativePath);
	}

	internal bool IndexedPathIsValid(string basePath, int index, string relativePath)
	{
		return PathIsValid(basePath + "/[" + index.ToString() + "]" + relativePath);
	}
}
}
