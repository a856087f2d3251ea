/*
 * Parses one step of a path and tests elements against it. Accepted forms are a bare name, a name
 * followed by one bracketed condition, or a bare attribute test '@name=value'. The condition is
 * either such an attribute test or a positive index. Parse returns 0 on success and 1 on failure,
 * filling expression, the attribute parts or position, which PathMatcher and NamespaceMatchState
 * then read through HasExpression, HasNameAndValue, IsPositional and the matching methods.
 */
namespace Ixvazo
{
	internal sealed class NamespaceSelector /* zAttribute */
	{
		/// <summary>
		/// Index from a '[n]' condition, 1 or higher; -1 means the step has no index.
		/// </summary>
		private int position; /* m_ElementPos */
		private TextBuffer attributeName = new TextBuffer(); /* left part */
		private TextBuffer attributeValue = new TextBuffer(); /* right part */
		private TextBuffer expression = new TextBuffer(); /* tag name */

		public NamespaceSelector()
		{
			Reset();
		}

		public void Reset()
		{
			position = -1;
			attributeName.Clear();
			attributeValue.Clear();
			expression.Clear();
		}

		private void KeepRange(TextBuffer buffer, int start, int end)
		{
			buffer.KeepRange(start, end);
		}

		private void DropLeft(TextBuffer buffer, int count)
		{
			buffer.RemoveStart(count);
		}

		public int Parse(string text)
		{
			Reset();
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(text);
			// A leading '@' makes the whole text an attribute test, so expression stays empty.
			if (buffer.StartsWith("@"))
			{
				return this.ParseAttribute(buffer.GetText());
			}
			else
			{
				int open = buffer.IndexOf("[");
				int close = buffer.IndexOf("]");
				if (open >= 0 && close > open)
				{
					TextBuffer condition = new TextBuffer();
					expression.SetText(text);
					KeepRange(expression, 0, open);
					expression.Trim();
					condition.SetText(text);
					KeepRange(condition, open + 1, close);
					condition.Trim();
					this.DropLeft(buffer, close + 1);
					buffer.Trim();
					// Text after ']' is rejected, and the partly parsed expression is cleared so
					// that HasExpression reports false.
					if (buffer.GetLength() > 0)
					{
						expression.Clear();

						return 1;
					}

					if (condition.StartsWith("@"))
					{
						return this.ParseAttribute(condition.GetText());
					}
					else
					{
						return ParseIndex(condition.GetText());
					}
				}
				else if (open < 0 && close < 0)
				{
					expression.SetText(text);
					expression.Trim();

					return 0;
				}
				else
				{
					return 1;
				}
			}

		}

		public bool IsPositional()
		{
			return position > 0;
		}


		public bool HasNameAndValue()
		{
			return attributeName.GetLength() > 0 && attributeValue.GetLength() > 0;
		}

		public bool HasExpression()
		{
			return expression.GetLength() > 0;
		}

		public string GetExpression()
		{
			return expression.GetText();
		}

		public int GetIndex()
		{
			return position;
		}

		/// <summary>
		/// Looks the attribute up by local name among the map's secondary entries and compares the
		/// text; a failed lookup counts as a mismatch.
		/// </summary>
		public bool MatchesValue(NameMap map)
		{
			TextBuffer value = new TextBuffer();
			return map.TryGetSecondaryByLocalName(attributeName.GetText(), value) && value.Equal(attributeValue.GetText());
		}

		/// <summary>
		/// Same rule as NamespaceMatchState.NameMatches: the exact name, or a longer name ending in
		/// ':' plus the expression.
		/// </summary>
		public bool MatchesNamespace(NameMap map)
		{
			if (expression.Equal(map.GetCurrentName()))
				return true;
			TextBuffer name = new TextBuffer();
			name.Add(map.GetCurrentName());
			TextBuffer suffix = new TextBuffer();
			suffix.Add(":");
			suffix.Add(expression.GetText());
			if (suffix.GetLength() < name.GetLength() && name.EndsWith(suffix.GetText()))
			{
				return true;
			}

			return false;
		}

		private int ParseAttribute(string text)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(text);
			if (buffer.StartsWith("@"))
			{
				int equals = buffer.IndexOf('=');
				// Any '=' is past index 0, which holds the '@'; text without '=' falls through to
				// failure with both parts cleared.
				if (equals > 0)
				{
					attributeName.SetText(buffer.GetText());
					attributeValue.SetText(buffer.GetText());

					// The name is taken from the text between '@' and '=', and the value from the
					// text after '='.
					KeepRange(attributeName, 1, equals);
					this.DropLeft(attributeValue, equals + 1);
					attributeName.Trim();
					attributeValue.Trim();
					if (attributeValue.StartsWith("\"") && attributeValue.EndsWith("\""))
					{
						attributeValue.TrimEnd('"');
					}
					else if (attributeValue.StartsWith("'") && attributeValue.EndsWith("'"))
					{
						attributeValue.TrimEnd('\'');
					}

					return 0;
				}
			}

			attributeName.Clear();
			attributeValue.Clear();

			return 1;
		}

		/// <summary>
		/// A value that ToInt turns into zero or less fails and leaves position at -1, so
		/// IsPositional stays false.
		/// </summary>
		private int ParseIndex(string text)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(text);
			position = buffer.ToInt();
			if (position > 0)
			{
				return 0;
			}

			position = -1;

			return 1;
		}
	} /* zAttribute */

} /* Ixvazo */
