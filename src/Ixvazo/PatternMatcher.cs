using System.Text.RegularExpressions;

namespace Ixvazo
{
	/// <summary>
	/// Compiled regular expression. The option bits are this library's own: SingleLine (1) lets
	/// '.' match a line feed, MultiLine (2) makes '^' and '$' match at line breaks, IgnoreCase (4)
	/// matches without regard to case.
	/// </summary>
	internal sealed class PatternMatcher
	{
		public const int SingleLine = 1;

		public const int MultiLine = 2;

		public const int IgnoreCase = 4;

		private readonly Regex regex;

		public PatternMatcher(string pattern)
			: this(pattern, 0)
		{
		}

		public PatternMatcher(string pattern, int options)
		{
			RegexOptions regexOptions = RegexOptions.CultureInvariant;
			if ((options & SingleLine) != 0)
			{
				regexOptions |= RegexOptions.Singleline;
			}
			if ((options & MultiLine) != 0)
			{
				regexOptions |= RegexOptions.Multiline;
			}
			if ((options & IgnoreCase) != 0)
			{
				regexOptions |= RegexOptions.IgnoreCase;
			}
			regex = new Regex(pattern, regexOptions);
		}

		/// <summary>
		/// Searches the text for the first match; MatchResult.E moves on to the next one.
		/// </summary>
		public MatchResult Match(string text)
		{
			return new MatchResult(regex.Match(text == null ? "" : text));
		}

		/// <summary>
		/// Whether the pattern occurs anywhere in the text.
		/// </summary>
		public bool IsMatch(string text)
		{
			return regex.IsMatch(text == null ? "" : text);
		}

		/// <summary>
		/// Replaces every match of the pattern in the text; the replacement may use $1 and the like.
		/// </summary>
		public static string ReplaceAll(string text, string pattern, string replacement)
		{
			return Regex.Replace(text, pattern, replacement, RegexOptions.CultureInvariant);
		}

		public static string Replace(string text, string pattern, string replacement)
		{
			return ReplaceAll(text, pattern, replacement);
		}
	}
}
