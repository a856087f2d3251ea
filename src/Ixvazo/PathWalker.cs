using System.Collections.Generic;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Splits a bracket style (JSONPath) expression such as $.store.book[0]['title'] into the
	/// segments JsonNode.SelectQuery walks: "$", "store", "book[0]", "title". A quoted name
	/// becomes its own segment, with "[", "]" and "\" escaped by a backslash; a position in
	/// brackets stays on the name before it. ".." is a segment of its own.
	/// </summary>
	internal sealed class PathWalker
	{
		private List<string> segments = new List<string>();
		private int index;

		/// <summary>Whether the path is a bracket style expression, which starts with $ or @.</summary>
		internal static bool IsPathExpression(string path)
		{
			if (path == null)
			{
				return false;
			}
			string text = path.TrimStart();
			return text.StartsWith("$", System.StringComparison.Ordinal) || text.StartsWith("@", System.StringComparison.Ordinal);
		}

		/// <summary>Splits path and starts at its first segment.</summary>
		internal void Start(string path)
		{
			segments.Clear();
			index = 0;
			if (path == null)
			{
				return;
			}
			string text = path.Trim();
			int position = 0;
			// Whether the last segment is a plain name that a position in brackets may join.
			bool canTakeIndex = false;
			if (text.Length > 0 && (text[0] == '$' || text[0] == '@'))
			{
				segments.Add(text.Substring(0, 1));
				position = 1;
			}
			while (position < text.Length)
			{
				char c = text[position];
				if (c == '.')
				{
					if (position + 1 < text.Length && text[position + 1] == '.')
					{
						segments.Add("..");
						position += 2;
					}
					else
					{
						position++;
					}
					canTakeIndex = false;
				}
				else if (c == '[')
				{
					int close = FindClose(text, position);
					string content = text.Substring(position + 1, close - position - 1).Trim();
					position = close < text.Length ? close + 1 : close;
					if (content.Length >= 2 && (content[0] == '\'' || content[0] == '"') && content[content.Length - 1] == content[0])
					{
						segments.Add(Escape(content.Substring(1, content.Length - 2)));
						canTakeIndex = true;
					}
					else if (content.Equals("*"))
					{
						segments.Add("*");
						canTakeIndex = true;
					}
					else if (canTakeIndex)
					{
						segments[segments.Count - 1] = segments[segments.Count - 1] + "[" + content + "]";
						canTakeIndex = false;
					}
					else
					{
						segments.Add("[" + content + "]");
					}
				}
				else
				{
					int start = position;
					while (position < text.Length && text[position] != '.' && text[position] != '[')
					{
						position++;
					}
					segments.Add(text.Substring(start, position - start));
					canTakeIndex = true;
				}
			}
		}

		/// <summary>The index of the "]" that closes the bracket at open, skipping quoted text.</summary>
		private static int FindClose(string text, int open)
		{
			char quote = '\0';
			for (int i = open + 1; i < text.Length; i++)
			{
				char c = text[i];
				if (quote != '\0')
				{
					if (c == quote)
					{
						quote = '\0';
					}
				}
				else if (c == '\'' || c == '"')
				{
					quote = c;
				}
				else if (c == ']')
				{
					return i;
				}
			}
			return text.Length;
		}

		private static string Escape(string name)
		{
			StringBuilder builder = new StringBuilder();
			foreach (char c in name)
			{
				if (c == '[' || c == ']' || c == '\\')
				{
					builder.Append('\\');
				}
				builder.Append(c);
			}
			return builder.ToString();
		}

		internal bool HasNext()
		{
			return index < segments.Count;
		}

		/// <summary>The next segment; throws when none is left.</summary>
		internal string Next()
		{
			if (index >= segments.Count)
			{
				throw new System.InvalidOperationException("No more segments.");
			}
			return segments[index++];
		}
	}
}
