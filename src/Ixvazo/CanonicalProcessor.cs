/*
 * Turns parsed XML events into canonical text. DispatchDefault receives each event kind with its
 * text and names, rewrites it and sends it on through WriteDefault. The rewriting covers start
 * tags with sorted namespace declarations and attributes, normalized text, processing instructions
 * and sections. WriteDefault adds line breaks around top-level kind 3 and kind 5 output. In the
 * exclusive modes 2 and 3 the input is read twice: pass 0 only records in NamespaceScope objects
 * which prefixes each numbered element uses, and FinishWrite then restarts reading for pass 1,
 * which writes output from those records. Because of this, elementCounter must number elements the
 * same way in both passes, and visibleNamespaces shrinks as its prefixes are emitted.
 */
using System;

namespace Ixvazo
{
	internal sealed class CanonicalProcessor : NamespaceWriter
	{
		/// <summary>
		/// Event kind 0 is passed through NormalizeText and kind 1 builds a start tag in
		/// DispatchDefault.
		/// </summary>
		protected internal const int KindText = 0;
		protected internal const int KindStart = 1;
		/// <summary>
		/// Transform mode from TransformPipe.GetTransformMode, 0 to 5; modes 2 and 3 make
		/// IsExclusive true and switch on the two-pass scheme.
		/// </summary>
		private int outputMode;
		/// <summary>
		/// Set after a top-level kind 3 or 5 write so that the next non-empty output starts on a
		/// new line.
		/// </summary>
		private bool pendingNewLine;
		/// <summary>
		/// Becomes true at the first non-empty write; a top-level kind 3 or 5 item gets a leading
		/// line break only after that.
		/// </summary>
		private bool hasOutput;
		private bool withComments;
		private bool normalizeLineEndings;
		private bool keepCData;
		/// <summary>
		/// 0 while namespace use is being recorded in exclusive mode, 1 while writing; outside the
		/// exclusive modes DispatchDefault and FinishWrite do not consult it.
		/// </summary>
		private int pass;
		/// <summary>
		/// Counts start elements since the pass began; FinishWrite zeroes it so pass 1 hands out
		/// the same numbers that pass 0 stored in each NamespaceScope.
		/// </summary>
		private int elementCounter;
		/// <summary>
		/// Prefixes from SetVisibleNamespaces; FilterNamespaces removes each one once it is
		/// emitted, so Finish reports the ones never output.
		/// </summary>
		private ValueStack visibleNamespaces = new ValueStack();
		/// <summary>
		/// NamespaceScope records in creation order; FindScope searches from the end for the newest
		/// one with a given element number.
		/// </summary>
		private ObjectList scopes = new ObjectList();
		public CanonicalProcessor(object owner, object syncRoot) : base(owner, syncRoot)
		{
			this.InitializeState();
		}
		public int GetCharsetModeValue()
		{
			return this.outputMode;
		}
		/// <summary>
		/// Streaming follows IsExclusive here, but AddCanonicalProcessor calls SetStreaming(true)
		/// afterwards whenever a context is set.
		/// </summary>
		public void SetOutputMode(int mode)
		{
			this.outputMode = mode;
			base.SetStreaming(this.IsExclusive());
		}
		public string GetResultBytes()
		{
			return this.GetContext();
		}
		public void SetOutputText(string text)
		{
			this.ApplyConfig(text);
		}
		/// <summary>
		/// Joins the prefixes left in visibleNamespaces with single spaces, using leftBuffer as the
		/// result.
		/// </summary>
		public string Finish()
		{
			this.JoinWithSeparator(this.visibleNamespaces, " ", this.leftBuffer);
			return this.leftBuffer.GetText();
		}
		/// <summary>
		/// Splits the list on spaces and keeps only non-empty tokens; null or empty input leaves
		/// the list empty.
		/// </summary>
		public void SetVisibleNamespaces(string prefixes)
		{
			this.visibleNamespaces.Clear();
			if (prefixes == null || base.GetLength(prefixes) == 0)
			{
				return;
			}
			this.WriteNonEmptyTokens(prefixes, " ", this.visibleNamespaces);
		}
		/// <summary>
		/// Reports the comments flag set by SetWithComments.
		/// </summary>
		public bool GetIgnoreBadAttributePrefixes()
		{
			return this.withComments;
		}
		public void SetWithComments(bool value)
		{
			this.withComments = value;
		}
		/// <summary>
		/// Reports the line-ending flag set by SetNormalizeLineEndings.
		/// </summary>
		public bool IsWindowsPlatform()
		{
			return this.normalizeLineEndings;
		}
		public void SetNormalizeLineEndings(bool value)
		{
			this.normalizeLineEndings = value;
		}
		/// <summary>
		/// Reports the flag set by SetKeepCData.
		/// </summary>
		public bool GetAttributes()
		{
			return this.keepCData;
		}
		public void SetKeepCData(bool value)
		{
			this.keepCData = value;
		}
		/// <summary>
		/// Defaults are mode 0, line endings normalized, and comments and raw CDATA off; the scope
		/// list is emptied but visibleNamespaces is left alone.
		/// </summary>
		private void InitializeState()
		{
			this.outputMode = 0;
			this.pendingNewLine = false;
			this.hasOutput = false;
			this.pass = 0;
			this.elementCounter = 0;
			this.scopes.Clear();
			this.withComments = false;
			this.normalizeLineEndings = true;
			this.keepCData = false;
		}
		/// <summary>
		/// Works in three stages: optional CRLF and CR to LF conversion, entity decoding through
		/// DecodeEntities, then removal of any remaining carriage returns. The result is also left
		/// in leftBuffer.
		/// </summary>
		private string NormalizeText(string text)
		{
			TextBuffer normalized = new TextBuffer();
			if (this.normalizeLineEndings)
			{
				int length = base.GetLength(text);
				for (int i = 0; i < length; i++)
				{
					char c = text[i];
					if (c == '\r')
					{
						// For "a\r\nb" the CR is skipped and the LF copied, giving "a\nb"; a lone
						// CR becomes LF.
						if (i + 1 < length && text[i + 1] == '\n')
						{
							continue;
						}
						c = '\n';
					}
					normalized.AppendChar(c);
				}
				text = normalized.GetText();
			}
			TextBuffer decoded = new TextBuffer();
			this.DecodeEntities(text, decoded);
			text = decoded.GetText();
			// When GetOutputText() is 0, leading characters accepted by IsInitialNameChar are
			// removed. Text made only of such characters yields an empty string, which
			// WriteDefault does not count as output.
			if (this.GetOutputText() == 0)
			{
				int start = 0;
				int length = base.GetLength(text);
				start = 0;
				while (start < length)
				{
					if (!this.IsInitialNameChar(text[start]))
					{
						break;
					}
					start++;
				}
				if (start < length)
				{
					text = StringHelper.Substring(text, start);
				}
				else
				{
					return "";
				}
			}
			TextBuffer escaped = new TextBuffer();
			int total = base.GetLength(text);
			for (int i = 0; i < total; i++)
			{
				char c = text[i];
				// Carriage returns still present at this point, for example one decoded from
				// &#13;, are dropped here.
				if (c == '\r')
				{
					escaped.Append("");
				}
				else
				{
					escaped.AppendChar(c);
				}
			}
			this.leftBuffer.SetText(escaped.GetText());
			return this.leftBuffer.GetText();
		}
		/// <summary>
		/// State machine over a processing instruction. States 0 and 1 skip ahead to "&lt;?", and 2
		/// drops leading IsInitialNameChar characters after it. State 3 copies the body, 5 folds a
		/// run of IsInitialNameChar characters, 4 copies verbatim after the first line break, 6
		/// follows a '?', and 7 ignores everything after "?&gt;".
		/// </summary>
		private string NormalizeProcessingInstruction(string text)
		{
			TextBuffer result = new TextBuffer();
			int state = 0;
			int length = base.GetLength(text);
			for (int i = 0; i < length; i++)
			{
				char c = text[i];
				switch (state)
				{
				// State 7 is terminal, so trailing text after "?>" never reaches the result.
				case 7:
					continue;
				case 0:
					if (c == '<')
					{
						result.AppendChar(c);
						state = 1;
						continue;
					}
					continue;
				case 1:
					if (c == '?')
					{
						result.AppendChar(c);
						state = 2;
						continue;
					}
					continue;
				// The first character not accepted by IsInitialNameChar is kept; if it is '?' the
				// instruction may be ending.
				case 2:
					if (this.IsInitialNameChar(c))
					{
						continue;
					}
					result.AppendChar(c);
					if (c == '?')
					{
						state = 6;
						continue;
					}
					state = 3;
					continue;
				// A CRLF pair is consumed as one break (i advances past the LF) and is written as
				// LF when normalizing, otherwise kept as CRLF. A lone CR becomes LF only when
				// normalizing.
				case 3:
					if (c == '\r')
					{
						if (length > i + 1 && text[i + 1] == '\n')
						{
							if (this.normalizeLineEndings)
							{
								result.AppendChar('\n');
							}
							else
							{
								result.Append("\r\n");
							}
							i++;
						}
						else
						{
							result.AppendChar(this.normalizeLineEndings ? '\n' : c);
						}
						state = 4;
						continue;
					}
					if (c == '\n')
					{
						result.AppendChar(c);
						state = 4;
						continue;
					}
					// Characters accepted by IsInitialNameChar are held back in state 5 instead of
					// being copied.
					if (this.IsInitialNameChar(c))
					{
						state = 5;
						continue;
					}
					result.AppendChar(c);
					continue;
				case 4:
					result.AppendChar(c);
					if (c == '?')
					{
						state = 6;
						continue;
					}
					continue;
				// Only "?>" ends the instruction; a '?' followed by anything else returns to state
				// 3 with both characters kept.
				case 6:
					result.AppendChar(c);
					if (c == '>')
					{
						state = 7;
						continue;
					}
					state = 3;
					continue;
				case 5:
					break;
				default:
					continue;
				}
				// Reached from state 5: the held-back run disappears entirely before '?', and
				// becomes one space before any other character.
				if (!this.IsInitialNameChar(c))
				{
					if (c == '?')
					{
						result.AppendChar(c);
						state = 6;
					}
					else
					{
						result.AppendChar(' ');
						result.AppendChar(c);
						state = 3;
					}
				}
			}
			this.leftBuffer.SetText(result.GetText());
			return this.leftBuffer.GetText();
		}
		/// <summary>
		/// The text argument is the section content and rawText its unchanged source;
		/// DispatchDefault passes the event name and the event text in those positions.
		/// </summary>
		private string FormatSection(string type, string text, string rawText)
		{
			TextBuffer result = new TextBuffer();
			result.SetText(text);
			// Only CDATA with keepCData off is rewritten as escaped text; every other section, and
			// CDATA with keepCData on, is emitted from rawText.
			if (this.StartsWithValue(type, "CDATA") && !keepCData)
			{
				// '&' is escaped first so the '&' inside the later &lt; and &gt; is not escaped
				// again; "a<b&c" becomes "a&lt;b&amp;c".
				result.Replace("&", "&amp;");
				result.Replace("<", "&lt;");
				result.Replace(">", "&gt;");
			}
			else
			{
				result.SetText(rawText);
			}
			this.leftBuffer.SetText(result.GetText());
			return this.leftBuffer.GetText();
		}
		/// <summary>
		/// Fills two pairs of parallel lists for the current element from the NameMap returned by
		/// IsPlatformSecurityEnabled. One pair holds declaration names with their values and the
		/// other attribute names with their values. Index i of a name list matches index i of its
		/// value list.
		/// </summary>
		private void BuildAttributeLists(ValueStack namespaceNames, ValueStack attributeNames, ValueStack namespaceValues, ValueStack attributeValues)
		{
			TextBuffer escaped = new TextBuffer();
			NameMap map = this.IsPlatformSecurityEnabled();
			map.CopyPrimaryTo(namespaceNames);
			map.CopySecondaryTo(attributeNames);
			this.FilterNamespaces(namespaceNames);
			this.SortNames(namespaceNames);
			this.SortAttributes(attributeNames);
			// Names that FilterNamespaces blanked still get an empty value, so the two lists stay
			// aligned for WriteStartTag.
			for (int i = 0; i < namespaceNames.Count(); i++)
			{
				if (XmlCryptoUtilities.CompareOrdinal(namespaceNames.ItemAsText(i), ""))
				{
					namespaceValues.PushString("");
				}
				else
				{
					// The escaped buffer is reused for every value; EscapeAttributeValue clears it
					// before writing.
					this.EscapeAttributeValue(this.Parse(namespaceNames.ItemAsText(i), true), escaped);
					namespaceValues.PushString(escaped.GetText());
				}
			}
			for (int j = 0; j < attributeNames.Count(); j++)
			{
				// Attribute values come from base.SetOutputText applied to the attribute name.
				this.EscapeAttributeValue(base.SetOutputText(attributeNames.ItemAsText(j)), escaped);
				attributeValues.PushString(escaped.GetText());
			}
		}
		private void WriteEndTag(string name, TextBuffer result)
		{
			result.Append("</");
			result.Append(name);
			result.Append(">");
		}
		/// <summary>
		/// Bubble sort using TextBuffer.Compare. Each out-of-order adjacent pair is written back in
		/// reverse order at j and j+1 through InsertString, so after pass i the last i+1 entries
		/// are final.
		/// </summary>
		private void SortNames(ValueStack names)
		{
			TextBuffer current = new TextBuffer();
			TextBuffer next = new TextBuffer();
			for (int i = 0; i < names.Count() - 1; i++)
			{
				for (int j = 0; j < names.Count() - i - 1; j++)
				{
					current.SetText(names.ItemAsText(j));
					next.SetText(names.ItemAsText(j + 1));
					if (TextBuffer.Compare(current.GetText(), next.GetText()) > 0)
					{
						names.InsertString(j, next.GetText());
						names.InsertString(j + 1, current.GetText());
					}
				}
			}
		}
		/// <summary>
		/// Bubble sort for attribute names. Unprefixed names come before prefixed ones and are
		/// ordered by local name. Two prefixed names are ordered by what Parse returns for their
		/// xmlns: declaration, then by local name. For "b:x", "z", "a" the result is "a", "z",
		/// "b:x".
		/// </summary>
		private void SortAttributes(ValueStack names)
		{
			TextBuffer prefix = new TextBuffer();
			TextBuffer localName = new TextBuffer();
			TextBuffer nextPrefix = new TextBuffer();
			TextBuffer nextLocalName = new TextBuffer();
			TextBuffer current = new TextBuffer();
			TextBuffer next = new TextBuffer();
			for (int i = 0; i < names.Count() - 1; i++)
			{
				for (int j = 0; j < names.Count() - i - 1; j++)
				{
					current.SetText(names.ItemAsText(j));
					next.SetText(names.ItemAsText(j + 1));
					this.SplitPrefixedName(current.GetText(), prefix, localName);
					this.SplitPrefixedName(next.GetText(), nextPrefix, nextLocalName);
					if ((!prefix.EqualsText("") && nextPrefix.EqualsText("")) || (prefix.EqualsText("") && nextPrefix.EqualsText("") && TextBuffer.Compare(localName.GetText(), nextLocalName.GetText()) > 0))
					{
						names.InsertString(j, next.GetText());
						names.InsertString(j + 1, current.GetText());
					}
					// The two swap rules never both apply to one pair: the first needs the
					// right-hand name unprefixed and this one needs it prefixed.
					if (!prefix.EqualsText("") && !nextPrefix.EqualsText(""))
					{
						prefix.SetText(this.Parse(this.AppendText("xmlns:", prefix.GetText()), true));
						nextPrefix.SetText(this.Parse(this.AppendText("xmlns:", nextPrefix.GetText()), true));
						if (TextBuffer.Compare(prefix.GetText(), nextPrefix.GetText()) > 0 || (TextBuffer.Compare(prefix.GetText(), nextPrefix.GetText()) == 0 && TextBuffer.Compare(localName.GetText(), nextLocalName.GetText()) > 0))
						{
							names.InsertString(j, next.GetText());
							names.InsertString(j + 1, current.GetText());
						}
					}
				}
			}
		}
		/// <summary>
		/// Walks the enclosing elements from GetOutputText() - 2 down to 0. The nearest one whose
		/// scope uses the prefix decides, by comparing ResolveNamespaceAt at that depth with what
		/// Parse gives for the prefix. With no such ancestor, the StartsWithValue test on Parse
		/// decides.
		/// </summary>
		private bool IsNamespaceDeclaredAbove(string prefix)
		{
			for (int depth = this.GetOutputText() - 2; depth >= 0; depth--)
			{
				NameMap map = this.GetScopeAt(depth);
				NamespaceScope scope = this.FindScope(map.GetIndex());
				if (scope != null && scope.IsUsed(prefix))
				{
					TextBuffer uri = new TextBuffer();
					uri.SetText(this.ResolveNamespaceAt(prefix, depth));
					return uri.EqualsText(this.Parse(prefix, true));
				}
			}
			return this.StartsWithValue("", this.Parse(prefix, true));
		}
		/// <summary>
		/// Decodes character references first and then escapes, so "&amp;#34;" in a value is
		/// written "&amp;quot;". Control characters become hex references, so a tab is written
		/// "&amp;#x9;".
		/// </summary>
		private void EscapeAttributeValue(string value, TextBuffer result)
		{
			TextBuffer source = new TextBuffer();
			TextBuffer decoded = new TextBuffer();
			result.Clear();
			source.SetText(value);
			this.DecodeEntities(source.GetText(), decoded);
			value = decoded.GetText();
			int length = base.GetLength(value);
			for (int i = 0; i < length; i++)
			{
				char c = value[i];
				if (c == '"')
				{
					result.Append("&quot;");
				}
				else if (this.IsControlChar(c))
				{
					this.AppendHexReference(result, c);
				}
				else
				{
					result.AppendChar(c);
				}
			}
		}
		/// <summary>
		/// Decides which namespace declarations the current element writes by editing names in
		/// place.
		/// </summary>
		private void FilterNamespaces(ValueStack names)
		{
			NameMap map = this.IsPlatformSecurityEnabled();
			// In exclusive mode the declarations are replaced by the prefixes pass 0 recorded for
			// this element number.
			if (this.IsExclusive())
			{
				NamespaceScope scope = this.FindScope(this.elementCounter);
				if (scope == null)
				{
					names.Clear();
				}
				else
				{
					scope.CopyUsedTo(names);
				}
				// Each visible prefix ("#default" stands for plain xmlns) is emitted on the first
				// element where it resolves. It resolves either from this element's own
				// declarations or, when CollectScopes lists the name, from Parse. Matched entries
				// are then removed from visibleNamespaces.
				if (this.visibleNamespaces.Count() > 0)
				{
					TextBuffer uri = new TextBuffer();
					TextBuffer name = new TextBuffer();
					ValueStack knownScopes = new ValueStack();
					this.CollectScopes(knownScopes);
					ValueStack matched = new ValueStack();
					for (int i = 0; i < this.visibleNamespaces.Count(); i++)
					{
						name.SetText("xmlns:");
						name.Append(this.visibleNamespaces.ItemAsText(i));
						uri.Clear();
						if (name.EqualsText("xmlns:#default"))
						{
							name.SetText("xmlns");
						}
						map.TryGetPrimary(name.GetText(), uri);
						if (uri.Length() <= 0 && knownScopes.IndexOf(name.GetText()) != -1)
						{
							uri.SetText(this.Parse(name.GetText(), false));
						}
						if (uri.Length() > 0)
						{
							// Duplicates are skipped, so a prefix that is both used and listed as
							// visible is declared once.
							if (names.IndexOf(name.GetText()) < 0)
							{
								names.PushString(name.GetText());
							}
							matched.PushInt(i);
							if (this.IsExclusive())
							{
								if (scope == null)
								{
									// Pass one dropped this element's scope as unused; put it first so
									// RemoveShadowedNamespace takes this element as the one declaring it.
									scope = new NamespaceScope();
									scope.SetElementId(this.elementCounter);
									this.scopes.InsertItem(0, scope);
								}
								scope.AddUsed(name.GetText());
								this.RemoveShadowedNamespace(name.GetText(), uri.GetText());
							}
						}
					}
					// visibleNamespaces is rebuilt from the unmatched entries, keeping their
					// order.
					if (matched.Count() > 0)
					{
						ValueStack remaining = new ValueStack();
						for (int j = 0; j < this.visibleNamespaces.Count(); j++)
						{
							bool found = false;
							for (int k = 0; k < matched.Count(); k++)
							{
								if (matched.ItemAsInt(k) == j)
								{
									found = true;
									break;
								}
							}
							if (!found)
							{
								remaining.PushString(this.visibleNamespaces.ItemAsText(j));
							}
						}
						this.visibleNamespaces.Clear();
						for (int l = 0; l < remaining.Count(); l++)
						{
							this.visibleNamespaces.PushString(remaining.ItemAsText(l));
						}
						return;
					}
				}
			}
			else
			{
				// Outside exclusive mode, when GetMatched is true for this element, every prefix
				// from CollectScopes that the element does not declare itself is added to its map
				// and to names, with the value Parse gives.
				if (map.GetMatched())
				{
					ValueStack inherited = new ValueStack();
					this.CollectScopes(inherited);
					for (int m = 0; m < inherited.Count(); m++)
					{
						string prefix = inherited.ItemAsText(m);
						TextBuffer existing = new TextBuffer();
						if (!map.TryGetPrimary(prefix, existing))
						{
							map.AddPrimary(prefix, this.Parse(prefix, false));
							names.PushString(prefix);
						}
					}
				}
				TextBuffer uri = new TextBuffer();
				// A declaration is blanked when the map has no value for it or when
				// IsAlreadyDeclared finds the same value already in force from an ancestor.
				for (int n = 0; n < names.Count(); n++)
				{
					string name = names.ItemAsText(n);
					if (!map.TryGetPrimary(name, uri) || this.IsAlreadyDeclared(name, uri.GetText()))
					{
						names.InsertString(n, "");
					}
				}
			}
		}
		/// <summary>
		/// Decodes one reference, starting at the '&amp;' at position, into decoded and returns the
		/// index just after it, or -1 when none is recognised. Only &amp;apos;, &amp;quot; and
		/// numeric references up to 255 are handled. So "&amp;#x41;" gives "A" and returns position
		/// + 6, while "&amp;amp;" and "&amp;#256;" give -1.
		/// </summary>
		private int DecodeCharacterReference(string text, int position, TextBuffer decoded)
		{
			if (position + 5 < base.GetLength(text) && XmlCryptoUtilities.CompareOrdinal(ReplaceRange(text, position, position + 6), "&apos;"))
			{
				decoded.SetText("'");
				return position + 6;
			}
			if (position + 5 < base.GetLength(text) && XmlCryptoUtilities.CompareOrdinal(ReplaceRange(text, position, position + 6), "&quot;"))
			{
				decoded.SetText("\"");
				return position + 6;
			}
			// Fewer than four characters from position cannot hold a numeric reference.
			if (position + 3 >= base.GetLength(text))
			{
				return -1;
			}
			if (XmlCryptoUtilities.CompareOrdinal(ReplaceRange(text, position, position + 3), "&#x"))
			{
				int end = IndexOfFrom(text, ";", position + 3);
				if (end < 0)
				{
					return -1;
				}
				// Any character outside 0-9, a-f and A-F between "&#x" and ';' rejects the
				// reference.
				int value = 0;
				for (int i = position + 3; i < end; i++)
				{
					char c = text[i];
					int digit;
					if (c >= '0' && c <= '9')
					{
						digit = c - '0';
					}
					else if (c >= 'a' && c <= 'f')
					{
						digit = c - 'a' + 10;
					}
					else if (c >= 'A' && c <= 'F')
					{
						digit = c - 'A' + 10;
					}
					else
					{
						return -1;
					}
					value = value * 16 + digit;
				}
				// Values above 255 are rejected, which leaves the '&' as literal text in
				// DecodeEntities.
				if (value > 255)
				{
					return -1;
				}
				decoded.Clear();
				decoded.AppendChar((char)value);
				return end + 1;
			}
			if (XmlCryptoUtilities.CompareOrdinal(ReplaceRange(text, position, position + 2), "&#"))
			{
				int end = IndexOfFrom(text, ";", position + 2);
				if (end < 0)
				{
					return -1;
				}
				int value = 0;
				for (int i = position + 2; i < end; i++)
				{
					char c = text[i];
					if (c < '0' || c > '9')
					{
						return -1;
					}
					value = value * 10 + (c - '0');
				}
				if (value > 255)
				{
					return -1;
				}
				decoded.Clear();
				decoded.AppendChar((char)value);
				return end + 1;
			}
			return -1;
		}
		/// <summary>
		/// Copies text up to each '&amp;', then appends either the decoded character or a literal
		/// '&amp;' and continues after it; "a&amp;amp;b&amp;#x41;" becomes "a&amp;amp;bA".
		/// </summary>
		private void DecodeEntities(string text, TextBuffer result)
		{
			TextBuffer decoded = new TextBuffer();
			while (true)
			{
				int ampersand = IndexOfFrom(text, "&", 0);
				if (ampersand < 0)
				{
					result.Append(text);
					return;
				}
				result.Append(ReplaceRange(text, 0, ampersand));
				int next = this.DecodeCharacterReference(text, ampersand, decoded);
				if (next < 0)
				{
					result.Append("&");
					text = this.TruncateTo(text, ampersand + 1);
				}
				else
				{
					result.Append(decoded.GetText());
					text = this.TruncateTo(text, next);
				}
			}
		}
		/// <summary>
		/// Writes the low byte of c as uppercase hex without leading zeros. Digits are gathered
		/// least significant first and written in reverse, so 127 gives "&amp;#x7F;".
		/// </summary>
		private void AppendHexReference(TextBuffer result, char c)
		{
			result.Append("&#x");
			ValueStack digits = new ValueStack();
			string[] hexDigits = new string[]
			{
				"0",
				"1",
				"2",
				"3",
				"4",
				"5",
				"6",
				"7",
				"8",
				"9",
				"A",
				"B",
				"C",
				"D",
				"E",
				"F"
			};
			int value = c & 255;
			while (value > 0)
			{
				int digit = value % 16;
				value /= 16;
				digits.PushString(hexDigits[digit]);
			}
			for (int i = digits.Count() - 1; i >= 0; i--)
			{
				result.Append(digits.ItemAsText(i));
			}
			result.Append(";");
		}
		/// <summary>
		/// Declarations come before attributes, each written as name="value"; blank declaration
		/// names are skipped but attribute names are not.
		/// </summary>
		private void WriteStartTag(string name, ValueStack namespaceNames, ValueStack attributeNames, ValueStack namespaceValues, ValueStack attributeValues, TextBuffer result)
		{
			result.Append("<");
			result.Append(name);
			for (int i = 0; i < namespaceNames.Count(); i++)
			{
				if (!XmlCryptoUtilities.CompareOrdinal(namespaceNames.ItemAsText(i), ""))
				{
					result.Append(" ");
					result.Append(namespaceNames.ItemAsText(i));
					result.Append("=\"");
					result.Append(namespaceValues.ItemAsText(i));
					result.Append("\"");
				}
			}
			for (int j = 0; j < attributeNames.Count(); j++)
			{
				result.Append(" ");
				result.Append(attributeNames.ItemAsText(j));
				result.Append("=\"");
				result.Append(attributeValues.ItemAsText(j));
				result.Append("\"");
			}
			result.Append(">");
		}
		/// <summary>
		/// Covers codes 0 to 31 and 127, so tab, line feed and carriage return are included.
		/// </summary>
		private bool IsControlChar(char c)
		{
			int code = c;
			return code == 127 || (code >= 0 && code <= 31);
		}
		/// <summary>
		/// True when an ancestor already puts prefix in force with the same uri. The search ends at
		/// the nearest ancestor that maps the prefix. It does not go past the first ancestor whose
		/// GetMatched is true, though that ancestor is still checked. With no ancestor mapping the
		/// prefix, only an empty uri counts as declared.
		/// </summary>
		private bool IsAlreadyDeclared(string prefix, string uri)
		{
			if (this.IsPlatformSecurityEnabled().GetMatched())
			{
				return false;
			}
			TextBuffer found = new TextBuffer();
			int start = this.GetOutputText() - 2;
			bool stop = false;
			for (int i = start; i >= 0; i--)
			{
				if (stop)
				{
					break;
				}
				NameMap map = this.GetScopeAt(i);
				if (map.GetMatched())
				{
					stop = true;
				}
				if (map.TryGetPrimary(prefix, found))
				{
					return found.EqualsText(uri);
				}
			}
			return base.GetLength(uri) == 0;
		}
		/// <summary>
		/// Modes 2 and 3 are the ones GetTransformMode assigns to ExcC14nName and
		/// ExcC14nCommentsName.
		/// </summary>
		private bool IsExclusive()
		{
			return this.outputMode == 3 || this.outputMode == 2;
		}
		private NamespaceScope FindScope(int elementId)
		{
			for (int i = this.scopes.GetCount() - 1; i >= 0; i--)
			{
				NamespaceScope scope = (NamespaceScope)this.scopes.GetItem(i);
				if (scope.GetElementId() == elementId)
				{
					return scope;
				}
			}
			return null;
		}
		/// <summary>
		/// After the first scope that uses prefix, later scopes drop it when TryMatch gives no
		/// value or the same uri. Every scope left with no used prefixes is then removed, so the
		/// order in scopes decides which element keeps the declaration.
		/// </summary>
		private void RemoveShadowedNamespace(string prefix, string uri)
		{
			bool found = false;
			for (int i = 0; i < this.scopes.GetCount(); i++)
			{
				NamespaceScope scope = (NamespaceScope)this.scopes.GetItem(i);
				if (!found)
				{
					if (scope.IsUsed(prefix))
					{
						found = true;
					}
				}
				else
				{
					TextBuffer matched = new TextBuffer();
					scope.TryMatch(prefix, matched);
					if (matched.Length() <= 0 || matched.EqualsText(uri))
					{
						scope.RemoveUsed(prefix);
					}
				}
			}
			for (int j = this.scopes.GetCount() - 1; j >= 0; j--)
			{
				if (((NamespaceScope)this.scopes.GetItem(j)).GetUsedCount() == 0)
				{
					this.scopes.RemoveItem(j);
				}
			}
		}
		private void RemoveScope(NamespaceScope scope)
		{
			for (int i = this.scopes.GetCount() - 1; i >= 0; i--)
			{
				if ((NamespaceScope)this.scopes.GetItem(i) == scope)
				{
					this.scopes.RemoveItem(i);
					return;
				}
			}
		}
		/// <summary>
		/// Pass-0 bookkeeping. For kind 1 a new scope is tagged with the current element number,
		/// and the map gets the same number as its index so that kind 2 can find the scope again.
		/// </summary>
		private void CollectNamespaces(int kind)
		{
			if (kind == 1)
			{
				ValueStack prefixes = new ValueStack();
				NamespaceScope created = new NamespaceScope();
				this.scopes.Add(created);
				NamespaceScope scope = (NamespaceScope)this.scopes.GetLast();
				NameMap map = this.IsPlatformSecurityEnabled();
				map.SetIndex(this.elementCounter);
				scope.SetElementId(this.elementCounter);
				this.CollectUsedPrefixes(map, prefixes);
				for (int i = 0; i < prefixes.Count(); i++)
				{
					// A used prefix is recorded only if no enclosing element already declares it
					// with the same value.
					if (!this.IsNamespaceDeclaredAbove(prefixes.ItemAsText(i)))
					{
						scope.AddUsed(prefixes.ItemAsText(i));
					}
				}
				// This element's declarations are also recorded when their prefix is in
				// visibleNamespaces, after the first five characters and a following colon are
				// dropped; so "xmlns:p" matches visible "p".
				if (this.visibleNamespaces.Count() > 0)
				{
					ValueStack declared = new ValueStack();
					map.CopyPrimaryTo(declared);
					for (int j = 0; j < declared.Count(); j++)
					{
						TextBuffer prefix = new TextBuffer();
						prefix.SetText(declared.ItemAsText(j));
						if (prefix.StartsWith(""))
						{
							prefix.SetText(this.TruncateTo(prefix.GetText(), 5));
							if (prefix.StartsWith(":"))
							{
								prefix.SetText(this.TruncateTo(prefix.GetText(), 1));
							}
						}
						if (this.visibleNamespaces.IndexOf(prefix.GetText()) != -1)
						{
							scope.AddUsed(declared.ItemAsText(j));
						}
					}
				}
				scope.ExportNamespaces(map);
				return;
			}
			// At an end element a scope with nothing recorded is discarded, so pass 1 treats that
			// element like one with no scope.
			if (kind == 2)
			{
				NameMap endMap = this.IsPlatformSecurityEnabled();
				NamespaceScope endScope = this.FindScope(endMap.GetIndex());
				if (endScope.GetUsedCount() == 0)
				{
					this.RemoveScope(endScope);
				}
			}
		}
		/// <summary>
		/// Gathers "xmlns:prefix" for each prefixed attribute and for the element name, or plain
		/// "xmlns" for an unprefixed element name; unprefixed attributes add nothing. Element "a:b"
		/// with attributes "c:d" and "e" gives "xmlns:c", "xmlns:a".
		/// </summary>
		private void CollectUsedPrefixes(NameMap map, ValueStack prefixes)
		{
			TextBuffer name = new TextBuffer();
			TextBuffer prefix = new TextBuffer();
			ValueStack attributeNames = new ValueStack();
			prefixes.Clear();
			int colon = -1;
			map.CopySecondaryTo(attributeNames);
			for (int i = 0; i < attributeNames.Count(); i++)
			{
				prefix.SetText("xmlns");
				name.SetText(attributeNames.ItemAsText(i));
				colon = name.IndexOf(":");
				if (colon > 0)
				{
					name.KeepRange(0, colon);
					prefix.Append(":");
					prefix.Append(name.GetText());
					if (prefixes.IndexOf(prefix.GetText()) < 0)
					{
						prefixes.PushString(prefix.GetText());
					}
				}
			}
			prefix.SetText("xmlns");
			name.SetText(map.GetCurrentName());
			colon = name.IndexOf(":");
			if (colon > 0)
			{
				name.KeepRange(0, colon);
				prefix.Append(":");
				prefix.Append(name.GetText());
			}
			if (prefixes.IndexOf(prefix.GetText()) < 0)
			{
				prefixes.PushString(prefix.GetText());
			}
		}
		/// <summary>
		/// Counts start elements before anything else so both passes number them alike; in
		/// exclusive pass 0 nothing is written.
		/// </summary>
		protected internal override void DispatchDefault(int kind, string text, string type, string name, string closingName)
		{
			if (kind == 1)
			{
				this.elementCounter++;
			}
			if (this.IsExclusive() && this.pass == 0)
			{
				this.CollectNamespaces(kind);
				return;
			}
			if (kind == 1)
			{
				ValueStack namespaceNames = new ValueStack();
				ValueStack attributeNames = new ValueStack();
				ValueStack namespaceValues = new ValueStack();
				ValueStack attributeValues = new ValueStack();
				TextBuffer startTag = new TextBuffer();
				this.BuildAttributeLists(namespaceNames, attributeNames, namespaceValues, attributeValues);
				this.WriteStartTag(name, namespaceNames, attributeNames, namespaceValues, attributeValues, startTag);
				this.WriteDefault(kind, startTag.GetText());
				return;
			}
			if (kind == 2)
			{
				TextBuffer endTag = new TextBuffer();
				this.WriteEndTag(closingName, endTag);
				this.WriteDefault(kind, endTag.GetText());
				return;
			}
			// Instructions whose normalized form contains "xml version", or is empty, are dropped.
			if (kind == 5)
			{
				TextBuffer instruction = new TextBuffer();
				instruction.SetText(this.NormalizeProcessingInstruction(text));
				if (instruction.Contains("xml version"))
				{
					return;
				}
				if (instruction.Length() == 0)
				{
					return;
				}
				this.WriteDefault(kind, instruction.GetText());
				return;
			}
			else if (kind == 3)
			{
				// Kind 3 text is passed through unchanged only in modes 1, 3 and 5, which
				// GetTransformMode assigns to the Comments method names; in other modes it is
				// dropped.
				if (this.outputMode == 1 || this.outputMode == 3 || this.outputMode == 5)
				{
					this.WriteDefault(kind, text);
					return;
				}
			}
			else
			{
				if (kind == 0)
				{
					this.WriteDefault(kind, this.NormalizeText(text));
					return;
				}
				if (kind == 6)
				{
					this.WriteDefault(kind, this.FormatSection(type, name, text));
					return;
				}
				// Kind 4 text is written only when the comments flag is on.
				if (kind == 4 && this.withComments)
				{
					this.WriteDefault(kind, this.NormalizeText(text));
				}
			}
		}
		/// <summary>
		/// Non-exclusive modes finish in one pass. In exclusive modes the first call switches to
		/// pass 1, resets the counter, closes the output writer and restarts through
		/// WriteFromSources. The second call clears the scopes and finishes through the base class.
		/// </summary>
		protected internal override void FinishWrite()
		{
			if (!this.IsExclusive())
			{
				base.FinishWrite();
				return;
			}
			if (this.pass == 0)
			{
				this.pass = 1;
				this.elementCounter = 0;
				this.CloseOutputWriter();
				this.WriteFromSources();
				return;
			}
			this.pass = 0;
			this.elementCounter = 0;
			this.scopes.Clear();
			base.FinishWrite();
		}
		/// <summary>
		/// Kind 3 and 5 items written while GetOutputText() is 0 are set on their own line. A line
		/// break precedes them if anything was written before, and pendingNewLine puts one before
		/// the next non-empty output. Two such items A and B followed by a start tag T give A, LF,
		/// B, LF, T.
		/// </summary>
		protected internal override void WriteDefault(int kind, string text)
		{
			if ((kind == 5 || kind == 3) && this.GetOutputText() == 0)
			{
				if (this.hasOutput)
				{
					this.WriteToOutputs("\n");
				}
				this.WriteToOutputs(text);
				this.pendingNewLine = true;
			}
			else
			{
				if (this.pendingNewLine && base.GetLength(text) > 0)
				{
					this.WriteToOutputs("\n");
					this.pendingNewLine = false;
				}
				this.WriteToOutputs(text);
			}
			if (!this.hasOutput && base.GetLength(text) > 0)
			{
				this.hasOutput = true;
			}
		}
	}
}
