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
			attributeName.B();
			attributeValue.B();
			expression.B();
		}

		private void KeepRange(TextBuffer buffer, int start, int end)
		{
			buffer.N(start, end);
		}

		private void DropLeft(TextBuffer buffer, int count)
		{
			buffer.rl(count);
		}

		/// <summary>
		/// Returns 0 on success and 1 on a malformed step. Unbalanced brackets or text after the
		/// closing bracket give 1.
		/// </summary>
		public int Parse(string text)
		{
			Reset();
			TextBuffer buffer = new TextBuffer();
			buffer.m(text);
			if (buffer.rX("@"))
			{
				return this.ParseAttribute(buffer.H());
			}
			else
			{
				// Only the first '[' and the first ']' are looked at, so nested or repeated
				// brackets are not split apart.
				int open = buffer.rS("[");
				int close = buffer.rS("]");
				if (open >= 0 && close > open)
				{
					TextBuffer condition = new TextBuffer();
					expression.m(text);
					KeepRange(expression, 0, open);
					expression.O();
					condition.m(text);
					KeepRange(condition, open + 1, close);
					condition.O();
					this.DropLeft(buffer, close + 1);
					buffer.O();
					// Text after "]", as in "a[1]b", is rejected, and the tag name is cleared.
					if (buffer.N() > 0)
					{
						expression.B();

						return 1;
					}

					if (condition.rX("@"))
					{
						return this.ParseAttribute(condition.H());
					}
					else
					{
						return ParseIndex(condition.H());
					}
				}
				else if (open < 0 && close < 0)
				{
					expression.m(text);
					expression.O();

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
			return attributeName.N() > 0 && attributeValue.N() > 0;
		}

		public bool HasExpression()
		{
			return expression.N() > 0;
		}

		public string GetExpression()
		{
			return expression.H();
		}

		public int GetIndex()
		{
			return position;
		}

		public bool MatchesValue(NameMap map)
		{
			TextBuffer value = new TextBuffer();
			return map.TryGetSecondaryByLocalName(attributeName.H(), value) && value.rr(attributeValue.H());
		}

		/// <summary>
		/// A name with a prefix also matches: the expression "b" matches "x:b" by its ":b" suffix,
		/// but ":b" alone does not.
		/// </summary>
		public bool MatchesNamespace(NameMap map)
		{
			if (expression.rr(map.GetCurrentName()))
				return true;
			TextBuffer name = new TextBuffer();
			name.r(map.GetCurrentName());
			TextBuffer suffix = new TextBuffer();
			suffix.r(":");
			suffix.r(expression.H());
			if (suffix.N() < name.N() && name.rI(suffix.H()))
			{
				return true;
			}

			return false;
		}

		private int ParseAttribute(string text)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.m(text);
			if (buffer.rX("@"))
			{
				int equals = buffer.rf('=');
				// Requires at least one character between '@' and '='; "@=v" fails.
				if (equals > 0)
				{
					attributeName.m(buffer.H());
					attributeValue.m(buffer.H());

					// For "@id='7'", the name keeps characters 1 to 2 and the value starts after
					// "=", so name is "id" and value is "7".
					KeepRange(attributeName, 1, equals);
					this.DropLeft(attributeValue, equals + 1);
					attributeName.O();
					attributeValue.O();
					// Quotes are stripped only when the same quote character appears at both ends.
					if (attributeValue.rX("\"") && attributeValue.rI("\""))
					{
						attributeValue.rv('"');
					}
					else if (attributeValue.rX("'") && attributeValue.rI("'"))
					{
						attributeValue.rv('\'');
					}

					return 0;
				}
			}

			attributeName.B();
			attributeValue.B();

			return 1;
		}

		private int ParseIndex(string text)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.m(text);
			// Zero or a negative number is rejected, because positions count from 1.
			position = buffer.S();
			if (position > 0)
			{
				return 0;
			}

			position = -1;

			return 1;
		}
	} /* zAttribute */

} /* Ixvazo */
