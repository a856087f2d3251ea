/*
 * Base for clients that exchange JSON: SetupSession receives the output of the Write helpers and
 * Session parses response bodies. HandleResponseBody feeds each non-empty body into Session and
 * points its filter path at "/json"; the read helpers then move the filter path with ApplyConfig
 * and read the text, names or child count there. ApplyConfigProperty exposes those reads as
 * X-named properties. Reset clears the base and resets both sessions.
 */
using System;
namespace Ixvazo
{
internal abstract class RemoteFolderNode : TransferBase
{
	protected internal JsonWriter SetupSession;

	protected internal JsonWriter Session;

	private TextBuffer valueBuffer = new TextBuffer();

	public RemoteFolderNode(object owner, object context) : base(owner, context)
	{
		SetupSession = new JsonWriter(owner, context);
		Session = new JsonWriter(owner, context);
		ResetJson();
	}

	/// <summary>
	/// Resets both sessions with the same options and empties the scratch buffer; the constructor
	/// and Reset both call it.
	/// </summary>
	private void ResetJson()
	{
		this.UpdateDelayClock();
		GetPostDataAfterNegotiate();
		valueBuffer.Clear();
	}

	public ObjectList GetLocalPath()
	{
		return Session.GetDelay();
	}

	public int StartTimeoutClock()
	{
		return Session.GetOptionInt();
	}

	public string GetRecordFile()
	{
		return Session.GetAbsoluteTimeout();
	}

	public string IsReady()
	{
		return Session.GetEndElementFlag();
	}

	public string GetCharsetModeValue()
	{
		return Session.GetFilterPath();
	}

	public void ApplyConfig(string path)
	{
		Session.SetFilterPath(path);
	}

	public string AttachCurrentThread()
	{
		return Session.GetBufferedText();
	}

	public string IsLegacyPlatformSecurity()
	{
		return Session.GetErrorMessage();
	}

	public override void Reset()
	{
		base.Reset();
		ResetJson();
	}

	/// <summary>
	/// Unknown names go to the base; known names return "" when given a value, except XPath, which
	/// moves Session's filter path first.
	/// </summary>
	protected internal override string ApplyConfigProperty(ConfigProperty property)
	{
		if (property.IsNamed("XChildCount"))
		{
			if (property.IsValueless())
			{
				return this.StartTimeoutClock().ToString() ?? "";
			}
		}
		else if (property.IsNamed("XChildName"))
		{
			if (property.IsValueless())
			{
				int index = property.GetIndex();
				// Out-of-range indexes fall through to "", e.g. index 3 when there are 3 children.
				if ((index >= 0) && (index < this.StartTimeoutClock()))
				{
					return ((JsonNode)GetLocalPath().Get(index)).GetName();
				}
			}
		}
		else if (property.IsNamed("XChildXText"))
		{
			if (property.IsValueless())
			{
				int index = property.GetIndex();
				if ((index >= 0) && (index < this.StartTimeoutClock()))
				{
					return ((JsonNode)GetLocalPath().Get(index)).GetKey();
				}
			}
		}
		else if (property.IsNamed("XElement"))
		{
			if (property.IsValueless())
			{
				return GetRecordFile();
			}
		}
		else if (property.IsNamed("XParent"))
		{
			if (property.IsValueless())
			{
				return IsReady();
			}
		}
		else if (property.IsNamed("XPath"))
		{
			if (property.IsValueless())
			{
				return this.GetCharsetModeValue();
			}

			this.ApplyConfig(property.GetRawValue());
		}
		else if (property.IsNamed("XSubTree"))
		{
			if (property.IsValueless())
			{
				return AttachCurrentThread();
			}
		}
		else if (property.IsNamed("XText"))
		{
			if (property.IsValueless())
			{
				return this.IsLegacyPlatformSecurity();
			}
		}
		else
		{
			return base.ApplyConfigProperty(property);
		}

		return "";
	}

	/// <summary>
	/// Substring match, so "application/json; charset=utf-8" also counts as JSON.
	/// </summary>
	protected internal bool GetAbsoluteTimeout()
	{
		valueBuffer.SetText(GetReturnedContentType());
		return valueBuffer.Contains("application/json");
	}

	protected internal override void HandleResponseBody(TextBuffer body)
	{
		// Session is reset before the empty check, so an empty body leaves nothing from an earlier
		// parse.
		GetPostDataAfterNegotiate();
		if (body.GetLength() == 0)
		{
			return;
		}

		Session.SetInputText(body.GetText());
		Session.ProcessInput();
		// Reads after a response start from the "/json" root.
		Session.SetFilterPath("/json");
	}

	/// <summary>
	/// Resets SetupSession with master-thread use and string option 3, the same setup
	/// GetPostDataAfterNegotiate gives Session.
	/// </summary>
	internal void UpdateDelayClock()
	{
		SetupSession.ResetState();
		SetupSession.SetUseMasterThread(true);
		SetupSession.SetStringProcessingOptions(3);
	}

	/// <summary>
	/// Writes name, then an array of every value as tokens of valueType; a null or empty name
	/// writes a bare array.
	/// </summary>
	internal void WriteChildList(string name, ValueStack values, int valueType)
	{
		if ((name != null) && (((SecurityProvider)this).GetLength(name) > 0))
		{
			SetupSession.WritePropertyName(name);
		}

		SetupSession.WriteStartArray();
		for (int i = 0; i < values.Count(); i++)
		{
			SetupSession.WriteToken(values.ItemAsText(i), valueType);
		}

		SetupSession.WriteEndArray();
	}

	/// <summary>
	/// Writes nothing unless the name is non-empty and at least one value is present.
	/// </summary>
	internal void WriteOptionalChildList(string name, ValueStack values, int valueType)
	{
		if ((name == null) || (((SecurityProvider)this).GetLength(name) <= 0) || (values == null) || (values.Count() == 0))
		{
			return;
		}

		this.WriteChildList(name, values, valueType);
	}

	internal void WriteElement(string name, string value)
	{
		SetupSession.WritePropertyWithValue(name, value, 2);
	}

	/// <summary>
	/// Skips the property when name or value is null or empty.
	/// </summary>
	internal void WriteElementIfPresent(string name, string value, int valueType)
	{
		if ((name == null) || (((SecurityProvider)this).GetLength(name) <= 0) || (value == null) || (((SecurityProvider)this).GetLength(value) <= 0))
		{
			return;
		}

		SetupSession.WritePropertyWithValue(name, value, valueType);
	}

	internal void WriteBoolean(string name, bool value)
	{
		SetupSession.WritePropertyWithValue(name, value ? "true" : "false", 4);
	}

	internal void WriteInt(string name, int value)
	{
		SetupSession.WritePropertyWithValue(name, value.ToString() ?? "", 3);
	}

	internal void WriteLong(string name, long value)
	{
		SetupSession.WritePropertyWithValue(name, value.ToString() ?? "", 3);
	}

	internal void SetAuthorizationString(string name)
	{
		SetupSession.WritePropertyWithValue(name, "", 5);
	}

	internal void GetPostDataAfterNegotiate()
	{
		Session.ResetState();
		Session.SetUseMasterThread(true);
		Session.SetStringProcessingOptions(3);
	}

	/// <summary>
	/// Replaces texts with the key of each child at the current path; Session's XText flag is
	/// restored in finally even if a read throws.
	/// </summary>
	internal void CollectChildTexts(ValueStack texts)
	{
		texts.Clear();
		bool showXText = Session.GetXTextFlag();
		try
		{
			ObjectList children = GetLocalPath();
			for (int count = this.StartTimeoutClock(), i = 0; i < count; i++)
			{
				texts.PushString(((JsonNode)children.Get(i)).GetKey());
			}
		}
		finally
		{
			Session.SetShowXText(showXText);
		}
	}

	/// <summary>
	/// Case-insensitive match of the current text against "true"; anything else, including empty,
	/// is false.
	/// </summary>
	internal bool GetResponseState()
	{
		return CompareIgnoreCase("true", this.IsLegacyPlatformSecurity()) == 0;
	}

	internal int GetIntValue()
	{
		valueBuffer.SetText(this.IsLegacyPlatformSecurity());
		return valueBuffer.ToInt();
	}

	internal long GetLongValue()
	{
		valueBuffer.SetText(this.IsLegacyPlatformSecurity());
		return valueBuffer.ToLong();
	}

	/// <summary>
	/// Case-insensitive match of the current text against the literal "null".
	/// </summary>
	internal bool IsNull()
	{
		return CompareIgnoreCase("null", this.IsLegacyPlatformSecurity()) == 0;
	}

	internal void AddRequestHeader(string path, string suffix)
	{
		this.ApplyConfig(path + suffix);
	}

	internal void SetIndexedPath(string path, int index)
	{
		WriteIndexedSegment(path, index, "");
	}

	/// <summary>
	/// Index 2 on path "/json/items" with suffix "/id" moves to "/json/items/[2]/id".
	/// </summary>
	internal void WriteIndexedSegment(string path, int index, string suffix)
	{
		this.ApplyConfig(path + "/[" + index.ToString() + "]" + suffix);
	}

	internal bool HasKey(string name)
	{
		return Session.HasPendingElement(name);
	}

	internal bool TryReadValue(string path, TextBuffer value)
	{
		return this.TryGetValue(path, false, value);
	}

	/// <summary>
	/// Reads path without leaving Session moved: on success the text there is copied into value,
	/// and with skipNull a JSON null counts as missing.
	/// </summary>
	internal bool TryGetValue(string path, bool skipNull, TextBuffer value)
	{
		string previousPath = Session.GetFilterPath();
		// Both branches restore the previous path.
		if (!ParseIntLenient(path) || (skipNull && IsNull()))
		{
			Session.SetFilterPath(previousPath);
			return false;
		}

		value.SetText(Session.GetErrorMessage());
		Session.SetFilterPath(previousPath);
		return true;
	}

	internal bool ParseIntLenient(string path)
	{
		return Session.IsKnownName(path);
	}

	internal bool ExistsAt(string path, string suffix)
	{
		return ParseIntLenient(path + suffix);
	}
}
}
