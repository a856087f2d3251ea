using System.Text.RegularExpressions;

namespace Ixvazo
{
	/// <summary>
	/// Current match of a PatternMatcher search, or a fixed set of groups. Groups that took no part
	/// in the match read as null.
	/// </summary>
	internal sealed class MatchResult
	{
		private Match match;

		private string text;

		private string[] groups;

		public MatchResult(Match match)
		{
			SetMatch(match);
		}

		/// <summary>
		/// Fixed result: group 0 is the text, then the given groups. A null groups array means no
		/// match.
		/// </summary>
		public MatchResult(string text, string[] groups)
		{
			this.text = text;
			if (groups != null)
			{
				this.groups = new string[groups.Length + 1];
				this.groups[0] = text;
				groups.CopyTo(this.groups, 1);
			}
		}

		private void SetMatch(Match value)
		{
			match = value;
			groups = null;
			if (match != null && match.Success)
			{
				text = match.Value;
				groups = new string[match.Groups.Count];
				for (int i = 0; i < groups.Length; i++)
				{
					Group group = match.Groups[i];
					groups[i] = group.Success ? group.Value : null;
				}
			}
		}

		/// <summary>
		/// Whether there is a current match.
		/// </summary>
		public bool HasMatch()
		{
			return groups != null;
		}

		/// <summary>
		/// Value of the group, or null when the group did not take part or does not exist.
		/// </summary>
		public string GetGroup(int group)
		{
			if (groups == null || group < 0 || group >= groups.Length)
			{
				return null;
			}
			return groups[group];
		}

		/// <summary>
		/// Whether the group is missing or empty.
		/// </summary>
		public bool IsGroupEmpty(int group)
		{
			string value = GetGroup(group);
			return value == null || value.Length == 0;
		}

		/// <summary>
		/// Moves to the next match of the same search; false when there is none.
		/// </summary>
		public bool FindNext()
		{
			if (match == null || !match.Success)
			{
				groups = null;
				return false;
			}
			SetMatch(match.NextMatch());
			return HasMatch();
		}
	}
}
