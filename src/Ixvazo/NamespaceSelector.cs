namespace Ixvazo
{
	/// <summary>
	/// One step of a path: a tag name, optionally followed by a positional index or an attribute
	/// condition inside brackets.
	/// </summary>
	internal sealed class NamespaceSelector /* zAttribute */
	{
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
			attributeName.ClearContent();
			attributeValue.ClearContent();
			expression.ClearContent();
		}

		private void KeepRange(TextBuffer buffer, int start, int end)
		{
			buffer.KeepOnly(start, end);
		}

		private void DropLeft(TextBuffer buffer, int count)
		{
			buffer.RemoveFirst(count);
		}

		/// <summary>
		/// Returns 0 on success and 1 on a malformed step. Unbalanced brackets or text after the
		/// closing bracket give 1.
		/// </summary>
		public int Parse(string text)
		{
			Reset();
			TextBuffer buffer = new TextBuffer();
			buffer.SetContent(text);
			if (buffer.HasPrefix("@"))
			{
				return this.ParseAttribute(buffer.ToText());
			}
			else
			{
				// Only the first '[' and the first ']' are looked at, so nested or repeated
				// brackets are not split apart.
				int open = buffer.IndexOfText("[");
				int close = buffer.IndexOfText("]");
				if (open >= 0 && close > open)
				{
					TextBuffer condition = new TextBuffer();
					expression.SetContent(text);
					KeepRange(expression, 0, open);
					expression.TrimWhiteSpace();
					condition.SetContent(text);
					KeepRange(condition, open + 1, close);
					condition.TrimWhiteSpace();
					this.DropLeft(buffer, close + 1);
					buffer.TrimWhiteSpace();
					// Text after "]", as in "a[1]b", is rejected, and the tag name is cleared.
					if (buffer.ByteCount() > 0)
					{
						expression.ClearContent();

						return 1;
					}

					if (condition.HasPrefix("@"))
					{
						return this.ParseAttribute(condition.ToText());
					}
					else
					{
						return ParseIndex(condition.ToText());
					}
				}
				else if (open < 0 && close < 0)
				{
					expression.SetContent(text);
					expression.TrimWhiteSpace();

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
			// Positions count from 1; Reset stores -1 and a failed ParseIndex also leaves -1, so
			// neither counts as positional.
			return position > 0;
		}


		public bool HasNameAndValue()
		{
			return attributeName.ByteCount() > 0 && attributeValue.ByteCount() > 0;
		}

		public bool HasExpression()
		{
			return expression.ByteCount() > 0;
		}

		public string GetExpression()
		{
			return expression.ToText();
		}

		public int GetIndex()
		{
			return position;
		}

		public bool MatchesValue(NameMap map)
		{
			TextBuffer value = new TextBuffer();
			return map.TryGetSecondaryByLocalName(attributeName.ToText(), value) && value.EqualTo(attributeValue.ToText());
		}

		/// <summary>
		/// A name with a prefix also matches: the expression "b" matches "x:b" by its ":b" suffix,
		/// but ":b" alone does not.
		/// </summary>
		public bool MatchesNamespace(NameMap map)
		{
			if (expression.EqualTo(map.GetCurrentName()))
				return true;
			TextBuffer name = new TextBuffer();
			name.Add(map.GetCurrentName());
			TextBuffer suffix = new TextBuffer();
			suffix.Add(":");
			suffix.Add(expression.ToText());
			if (suffix.ByteCount() < name.ByteCount() && name.HasSuffix(suffix.ToText()))
			{
				return true;
			}

			return false;
		}

		private int ParseAttribute(string text)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.SetContent(text);
			if (buffer.HasPrefix("@"))
			{
				int equals = buffer.IndexOfChar('=');
				// Requires at least one character between '@' and '='; "@=v" fails.
				if (equals > 0)
				{
					attributeName.SetContent(buffer.ToText());
					attributeValue.SetContent(buffer.ToText());

					// For "@id='7'", the name keeps characters 1 to 2 and the value starts after
					// "=", so name is "id" and value is "7".
					KeepRange(attributeName, 1, equals);
					this.DropLeft(attributeValue, equals + 1);
					attributeName.TrimWhiteSpace();
					attributeValue.TrimWhiteSpace();
					// Quotes are stripped only when the same quote character appears at both ends.
					if (attributeValue.HasPrefix("\"") && attributeValue.HasSuffix("\""))
					{
						attributeValue.RemoveTrailing('"');
					}
					else if (attributeValue.HasPrefix("'") && attributeValue.HasSuffix("'"))
					{
						attributeValue.RemoveTrailing('\'');
					}

					return 0;
				}
			}

			attributeName.ClearContent();
			attributeValue.ClearContent();

			return 1;
		}

		private int ParseIndex(string text)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.SetContent(text);
			// Zero or a negative number is rejected, because positions count from 1.
			position = buffer.ParseInt32();
			if (position > 0)
			{
				return 0;
			}

			position = -1;

			return 1;
		}
	} /* zAttribute */

} /* Ixvazo */
