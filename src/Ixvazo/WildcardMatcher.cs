/*
 * Matches text against a glob pattern in which a star spans any run, a question mark matches one
 * character, brackets hold a set with optional ranges, and a backslash makes the next character
 * literal. Each public entry converts to char arrays and ends in MatchFrom. MatchFrom walks both
 * arrays in a loop and recurses only at a star, trying the rest of the pattern at each later text
 * position.
 */
using System;

namespace Ixvazo;

/// <summary>
/// Utility class implementing glob pattern matching
/// </summary>
internal sealed class WildcardMatcher
{
    public static bool Matches(string text, string pattern)
    {
        return MatchesAt(text.ToCharArray(), 0, pattern.ToCharArray(), 0);
    }
    public static bool MatchesWithCase(string text, string pattern, bool ignoreCase)
    {
        return MatchFrom(text.ToCharArray(), 0, pattern.ToCharArray(), 0, ignoreCase);
    }
    public static bool MatchesChars(char[] text, char[] pattern)
    {
        return MatchesAt(text, 0, pattern, 0);
    }
    public static bool MatchesAt(char[] text, int textIndex, char[] pattern, int patternIndex)
    {
        return MatchFrom(text, textIndex, pattern, patternIndex, false);
    }
    public static bool MatchFrom(char[] text, int textIndex, char[] pattern, int patternIndex, bool ignoreCase)
    {
        while (true)
        {
            // Pattern used up: it is a match only if the text is used up too.
            if (pattern.Length == patternIndex)
            {
                return text.Length == textIndex;
            }
            // Text used up: only a star can still match, since it may match nothing.
            if (text.Length == textIndex && pattern[patternIndex] != '*')
            {
                return false;
            }
            if (pattern[patternIndex] == '*')
            {
                // Moves past the star and, if anything follows, tries the rest of the pattern from
                // each text position up to the end. For pattern a*c against abbc, the c is tried
                // at text positions 1, 2 and 3 and matches at 3. A trailing star matches any rest.
                for (patternIndex++; pattern.Length != patternIndex; patternIndex++)
                {
                    while (!MatchFrom(text, textIndex, pattern, patternIndex, ignoreCase))
                    {
                        if (text.Length == textIndex)
                        {
                            return false;
                        }
                        textIndex++;
                    }
                    return true;
                }
                return true;
            }
            if (pattern[patternIndex] == '?')
            {
                // A question mark consumes exactly one character; the earlier check ensures one is
                // left.
                patternIndex++;
                textIndex++;
            }
            else if (pattern[patternIndex] == '[')
            {
                patternIndex++;
                while (true)
                {
                    // Reaching a closing bracket or the pattern end without matching a member
                    // fails the whole match.
                    if (pattern.Length == patternIndex || pattern[patternIndex] == ']')
                    {
                        return false;
                    }
                    if (pattern[patternIndex] == text[textIndex])
                    {
                        break;
                    }
                    // A range start-end is accepted in either order, so [z-a] matches the same
                    // characters as [a-z].
                    if (patternIndex + 1 < pattern.Length && pattern[patternIndex + 1] == '-')
                    {
                        if (pattern.Length <= patternIndex + 2)
                        {
                            return false;
                        }
                        char rangeEnd = pattern[patternIndex + 2];
                        if ((pattern[patternIndex] <= text[textIndex] && rangeEnd >= text[textIndex]) || (pattern[patternIndex] >= text[textIndex] && rangeEnd <= text[textIndex]))
                        {
                            break;
                        }
                        patternIndex += 2;
                    }
                    patternIndex++;
                }
                // After a member matches, the rest of the set up to the closing bracket is
                // skipped. An unclosed set steps back one so that the following increment lands
                // exactly on the pattern end.
                while (pattern.Length != patternIndex && pattern[patternIndex] != ']')
                {
                    patternIndex++;
                }
                if (pattern.Length == patternIndex)
                {
                    patternIndex--;
                }
                patternIndex++;
                textIndex++;
            }
            else
            {
                // A backslash makes the next pattern character literal; a backslash at the very
                // end matches nothing.
                if (pattern[patternIndex] == '\\')
                {
                    patternIndex++;
                    if (pattern.Length == patternIndex)
                    {
                        return false;
                    }
                }
                char patternChar = pattern[patternIndex];
                char textChar = text[textIndex];
                // Only MatchesWithCase can pass true; in that case both characters are upper-cased
                // with the invariant culture before comparing.
                if (ignoreCase)
                {
                    patternChar = char.ToUpper(patternChar, System.Globalization.CultureInfo.InvariantCulture);
                    textChar = char.ToUpper(textChar, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (patternChar != textChar)
                {
                    return false;
                }
                patternIndex++;
                textIndex++;
            }
        }
    }
}
