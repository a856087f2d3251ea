/*
 * Keeps two lists of name/value pairs, primary and secondary, plus a current name, a matched flag
 * and an index that starts at -1. Each list is a key stack and a value stack kept aligned by
 * position. Lookups scan the keys in index order and copy the value at the first equal key into a
 * caller TextBuffer. TryGetSecondaryByLocalName compares only the text after a prefix colon. The
 * Copy methods push keys or values into another stack and can skip entries already there.
 */
using System;

namespace Ixvazo
{
	internal sealed class NameMap
	{
		private ValueStack primaryKeys = new ValueStack();
		private ValueStack primaryValues = new ValueStack();
		private ValueStack secondaryKeys = new ValueStack();
		private ValueStack secondaryValues = new ValueStack();
		private bool matched;
		private int index;
		private TextBuffer currentName = new TextBuffer();

		public NameMap()
		{
			Reset();
		}

		public void Reset()
		{
			primaryKeys.Clear();
			primaryValues.Clear();
			secondaryKeys.Clear();
			secondaryValues.Clear();
			currentName.Clear();
			matched = false;
			index = -1;
		}

		public string GetCurrentName()
		{
			return currentName.GetText();
		}

		public void SetCurrentName(string c)
		{
			currentName.SetText(c);
		}

		public bool GetMatched()
		{
			return matched;
		}

		public void SetMatched(bool c)
		{
			matched = c;
		}

		/// <summary>
		/// Key and value are pushed together so both stacks stay aligned by index. Duplicate keys
		/// are kept, and every lookup returns the value at the lowest matching index.
		/// </summary>
		public void AddPrimary(string c, string d)
		{
			primaryKeys.PushString(c);
			primaryValues.PushString(d);
		}

		public void AddSecondary(string c, string d)
		{
			secondaryKeys.PushString(c);
			secondaryValues.PushString(d);
		}

		public bool TryGetPrimary(string c, TextBuffer d)
		{
			return TryLookup(primaryKeys, primaryValues, c, d);
		}

		public static bool TryLookup(ValueStack c, ValueStack d, string f, TextBuffer g)
		{
			TextBuffer i = new TextBuffer();

			i.SetText(f);

			for (int n = 0; n < c.Count(); n++)
			{
				if (i.Equal(c.ItemAsText(n)))
				{
					g.SetText(d.ItemAsText(n));
					return true;
				}
			}
			return false;
		}

		public bool TryGetSecondary(string c, TextBuffer d)
		{
			TextBuffer f = new TextBuffer();
			f.SetText(c);
			for (int g = 0; g < secondaryKeys.Count(); g++)
			{
				if (f.Equal(secondaryKeys.ItemAsText(g)))
				{
					d.SetText(secondaryValues.ItemAsText(g));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The wanted name and each stored key both lose everything up to and including their first
		/// colon. So "a:item" matches a stored "b:item", and a plain "item" matches both.
		/// </summary>
		public bool TryGetSecondaryByLocalName(string c, TextBuffer d)
		{
			TextBuffer f = new TextBuffer();
			TextBuffer g = new TextBuffer();
			f.SetText(c);
			int i = f.IndexOf(":");
			if (i >= 0)
			{
				f.RemoveStart(i + 1);
			}
			for (int n = 0; n < secondaryKeys.Count(); n++)
			{
				g.SetText(secondaryKeys.ItemAsText(n));
				i = g.IndexOf(":");
				if (i >= 0)
				{
					g.RemoveStart(i + 1);
				}
				if (f.Equal(g.GetText()))
				{
					d.SetText(secondaryValues.ItemAsText(n));
					return true;
				}
			}
			return false;
		}

		public int GetIndex()
		{
			return index;
		}

		public void SetIndex(int c)
		{
			index = c;
		}

		public void CopyPrimaryTo(ValueStack c)
		{
			CopyPrimaryTo(c, false);
		}

		/// <summary>
		/// Pushes only the primary values the target lacks, so a value stored under two keys is
		/// copied once.
		/// </summary>
		public void CopyMissingPrimaryValues(ValueStack c)
		{
			for (int d = 0; d < primaryValues.Count(); d++)
			{
				if (c.IndexOf(primaryValues.ItemAsText(d)) == -1)
				{
					c.PushString(primaryValues.ItemAsText(d));
				}
			}
		}

		/// <summary>
		/// With d false every key is pushed, even ones the target already holds; with d true those
		/// are skipped.
		/// </summary>
		public void CopyPrimaryTo(ValueStack c, bool d)
		{
			for (int f = 0; f < primaryKeys.Count(); f++)
			{
				if (d && (c.IndexOf(primaryKeys.ItemAsText(f)) != -1))
				{
					continue;
				}
				c.PushString(primaryKeys.ItemAsText(f));
			}
		}

		public void CopySecondaryTo(ValueStack c)
		{
			for (int d = 0; d < secondaryKeys.Count(); d++)
			{
				c.PushString(secondaryKeys.ItemAsText(d));
			}
		}

		/// <summary>
		/// Joins the current name, ": " and the primary key stack's own text.
		/// </summary>
		public override string ToString()
		{
			TextBuffer c = new TextBuffer();
			c.SetText(currentName.ToString());
			c.Add(": ");
			c.Add(primaryKeys.ToString());
			return c.ToString();
		}
	}
}
