/*
 * Base tree node with parent and sibling links, no-op child operations that list subclasses
 * override, an XPath-like selector and a path builder. Select takes one token per call: the first
 * call, with d true, tests this node itself, and each remaining token recurses into the chosen
 * child with d false. GetPath climbs the parents, and each parent numbers its child among its
 * same-named siblings.
 */
using System;
namespace Ixvazo
{
	internal class EdiNode : AtomBase
	{
		private EdiNode parent;
		private EdiNode nextSibling;
		private EdiNode previousSibling;
		public EdiNode GetParent()
		{
			return this.parent;
		}
		public void SetParent(EdiNode c)
		{
			this.parent = c;
		}
		public virtual int GetMaxOccurs()
		{
			return 0;
		}
		public virtual EdiNode GetFirstChild()
		{
			return null;
		}
		public virtual EdiNode GetLastChild()
		{
			return null;
		}
		public virtual string GetName()
		{
			return "";
		}
		public virtual string GetValue()
		{
			return "";
		}
		public virtual int GetNodeType()
		{
			return 0;
		}
		public EdiNode GetNextSibling()
		{
			return this.nextSibling;
		}
		public void SetNextSibling(EdiNode c)
		{
			// Also sets c's back link, so one call links both directions; passing null clears only
			// this side.
			this.nextSibling = c;
			if (c != null)
			{
				c.previousSibling = this;
			}
		}
		public EdiNode GetPreviousSibling()
		{
			return this.previousSibling;
		}
		public void SetPreviousSibling(EdiNode c)
		{
			this.previousSibling = c;
			if (c != null)
			{
				c.nextSibling = this;
			}
		}
		public virtual void AppendChild(EdiNode c)
		{
		}
		public virtual void InsertChild(EdiNode c, int d)
		{
		}
		public virtual Segment3 GetEdiElement()
		{
			return null;
		}
		public virtual Segment3 GetMatchedElement()
		{
			return null;
		}
		/// <summary>
		/// True only when the matched segment has field c and that field's GetCurrentSeparator
		/// result equals d, ignoring case; a missing segment or field gives false.
		/// </summary>
		public bool HasFieldValue(string c, string d)
		{
			Segment3 element = this.GetMatchedElement();
			if (element == null)
			{
				return false;
			}
			CompositeElement field = element.FindField(c);
			return field != null && StringHelper.EqualsIgnoreCase(d, field.GetCurrentSeparator());
		}
		/// <summary>
		/// A null d accepts any value, as long as the field exists.
		/// </summary>
		public bool HasFieldValueOrAny(string c, string d)
		{
			Segment3 element = this.GetMatchedElement();
			if (element == null)
			{
				return false;
			}
			CompositeElement field = element.FindField(c);
			return field != null && (d == null || StringHelper.EqualsIgnoreCase(d, field.GetCurrentSeparator()));
		}
		/// <summary>
		/// A null, empty or "*" pattern matches any node; otherwise the pattern must equal the name
		/// or the value, ignoring case.
		/// </summary>
		public virtual bool MatchesName(string c)
		{
			return c == null || c.Length == 0 || c.Equals("*") || StringHelper.EqualsIgnoreCase(c, this.GetName()) || StringHelper.EqualsIgnoreCase(c, this.GetValue());
		}
		/// <summary>
		/// An empty string passes, so "last()-" below parses as an offset of 0.
		/// </summary>
		private static bool IsNumeric(string c)
		{
			int length = c.Length;
			for (int i = 0; i < length; i++)
			{
				if (!char.IsDigit(c[i]))
				{
					return false;
				}
			}
			return true;
		}
		private static int ParseNumber(string c)
		{
			int value = 0;
			int length = c.Length;
			for (int i = 0; i < length; i++)
			{
				value = value * 10 + (c[i] - '0');
			}
			return value;
		}
		/// <summary>
		/// The step is split into a name and a bracketed predicate, e.g. "SEG[2]" gives name "SEG"
		/// and predicate "2"; the steps "." and ".." skip all of that.
		/// </summary>
		public EdiNode Select(StringTokenizer c, bool d)
		{
			EdiNode node = null;
			string name = c.NextToken();
			if (name.Equals("."))
			{
				node = this;
			}
			else if (name.Equals(".."))
			{
				node = this.parent;
			}
			else
			{
				int num = 0;
				int num2 = 0;
				string predicate = "";
				if ((num = name.IndexOf("[", StringComparison.Ordinal)) > -1)
				{
					num2 = name.IndexOf("]", num, StringComparison.Ordinal);
					predicate = StringHelper.Substring(name, num + 1, num2).Trim();
					name = StringHelper.Substring(name, 0, num).Trim();
				}
				// On the first step a non-empty name must match this node, or the whole selection
				// fails.
				if (name.Length > 0 & d && !this.MatchesName(name))
				{
					return null;
				}
				// When the node has no children the predicate is skipped: the first step still
				// returns this node, and a later step finds nothing.
				if (predicate.Length > 0 && this.GetFirstChild() != null)
				{
					if (EdiNode.IsNumeric(predicate))
					{
						num = EdiNode.ParseNumber(predicate);
						// Positions are 1-based and capped by the child count, e.g. "[3]" with two
						// children returns null before any scan.
						if (num < 1 || num > this.GetMaxOccurs())
						{
							return null;
						}
						if (!d)
						{
							node = this.GetFirstChild();
							while (node != null)
							{
								// Only children with a matching name count down, so "SEG[2]" stops
								// on the second SEG child; if there are too few matches, node is
								// left null.
								if (node.MatchesName(name))
								{
									num--;
								}
								if (num == 0)
								{
									break;
								}
								node = node.nextSibling;
							}
						}
						else if (num != 1)
						{
							return null;
						}
					}
					else if (predicate.StartsWith("@", StringComparison.Ordinal))
					{
						string fieldName = "";
						string fieldValue = "";
						// The value is unquoted from both ends, e.g. @01='X' gives field "01" and
						// value "X"; without "=" the value stays empty, so the field must hold an
						// empty value.
						if ((num = predicate.IndexOf("=", 1, StringComparison.Ordinal)) > 1)
						{
							fieldName = StringHelper.Substring(predicate, 1, num).Trim();
							num++;
							num2 = predicate.Length - 1;
							char quote = predicate[num2];
							if (quote == '"' || quote == '\'')
							{
								while (predicate[num] == quote)
								{
									num++;
								}
							}
							quote = predicate[num2];
							if (quote == '"' || quote == '\'')
							{
								while (predicate[num2] == quote)
								{
									num2--;
								}
							}
							fieldValue = StringHelper.Substring(predicate, num, num2 + 1).Trim();
						}
						else
						{
							fieldName = StringHelper.Substring(predicate, 1).Trim();
						}
						if (!d)
						{
							node = this.GetFirstChild();
							while (node != null)
							{
								if (node.MatchesName(name) && node.HasFieldValue(fieldName, fieldValue))
								{
									break;
								}
								node = node.nextSibling;
							}
						}
						else if (!this.HasFieldValue(fieldName, fieldValue))
						{
							return null;
						}
					}
					else if (predicate.StartsWith("last()", StringComparison.Ordinal))
					{
						// Walks back from the last child over matching names and skips n of them
						// for "-n", e.g. last()-1 is the second-to-last match; on the first step
						// the result is replaced by this node below.
						num2 = 0;
						if ((num = predicate.IndexOf("-", StringComparison.Ordinal)) > -1)
						{
							string offset = StringHelper.Substring(predicate, num + 1).Trim();
							if (!EdiNode.IsNumeric(offset))
							{
								return null;
							}
							num2 = EdiNode.ParseNumber(offset);
						}
						node = this.GetLastChild();
						while (node != null)
						{
							if (node.MatchesName(name))
							{
								if (num2 == 0)
								{
									break;
								}
								num2--;
							}
							node = node.previousSibling;
						}
					}
					else
					{
						string fieldName = "";
						string fieldValue = "";
						// Splits the predicate the same way as the @ form, but with no "=" the
						// value is null, so any value passes once the field exists.
						if ((num = predicate.IndexOf("=", StringComparison.Ordinal)) > 0)
						{
							fieldName = StringHelper.Substring(predicate, 0, num).Trim();
							num++;
							num2 = predicate.Length - 1;
							char quote = predicate[num2];
							if (quote == '"' || quote == '\'')
							{
								while (predicate[num] == quote)
								{
									num++;
								}
							}
							quote = predicate[num2];
							if (quote == '"' || quote == '\'')
							{
								while (predicate[num2] == quote)
								{
									num2--;
								}
							}
							fieldValue = StringHelper.Substring(predicate, num, num2 + 1).Trim();
						}
						else
						{
							fieldName = predicate.Trim();
							fieldValue = null;
						}
						if (!d)
						{
							node = this.GetFirstChild();
							while (node != null)
							{
								if (node.MatchesName(name) && node.HasFieldValueOrAny(fieldName, fieldValue))
								{
									break;
								}
								node = node.nextSibling;
							}
						}
						else if (!this.HasFieldValueOrAny(fieldName, fieldValue))
						{
							return null;
						}
					}
				}
				else if (!d)
				{
					node = this.GetFirstChild();
					while (node != null)
					{
						if (node.MatchesName(name))
						{
							break;
						}
						node = node.nextSibling;
					}
				}
			}
			// Predicates on the first step act only as filters; once they pass, the result is
			// always this node.
			if (d)
			{
				node = this;
			}
			if (c.HasMoreTokens() && node != null)
			{
				return node.Select(c, false);
			}
			return node;
		}
		public virtual string GetPath()
		{
			if (this.parent != null)
			{
				return this.parent.BuildPath(this);
			}
			return "";
		}
		/// <summary>
		/// Counts same-named children up to c, ignoring case, e.g. c as the third child among SEG,
		/// X, SEG gives the parent path plus "/SEG[2]"; if c is not a child, the parent path is
		/// returned alone.
		/// </summary>
		protected internal string BuildPath(EdiNode c)
		{
			string text = this.GetPath();
			int position = 0;
			string name = c.GetName();
			EdiNode child = this.GetFirstChild();
			while (child != null)
			{
				if (StringHelper.EqualsIgnoreCase(name, child.GetName()))
				{
					position++;
				}
				if (child == c)
				{
					return text + "/" + name + "[" + position + "]";
				}
				child = child.GetNextSibling();
			}
			return text;
		}
	}
}
