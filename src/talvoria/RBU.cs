/*
 * Matches text against a glob-style pattern: '*' matches any run including none, '?' matches any
 * one char, '[...]' matches one char from a set or range, and '\\' makes the next pattern char
 * literal. Every entry point ends in o, which walks both arrays with two indexes and recurses for
 * each '*'. Only the literal-char comparison honours ignoreCase; sets and ranges compare chars
 * exactly.
 */
using System;
using System.Globalization;

namespace talvoria
{

    sealed class RBU
    {
        public static bool s(string text, string pattern)
        {
            return I(text.ToCharArray(), 0, pattern.ToCharArray(), 0);
        }
        public static bool f(string text, string pattern, bool ignoreCase)
        {
            return o(text.ToCharArray(), 0, pattern.ToCharArray(), 0, ignoreCase);
        }
        public static bool e(char[] text, char[] pattern)
        {
            return I(text, 0, pattern, 0);
        }
        public static bool I(char[] text, int textIndex, char[] pattern, int patternIndex)
        {
            return o(text, textIndex, pattern, patternIndex, false);
        }
        public static bool o(char[] text, int textIndex, char[] pattern, int patternIndex, bool ignoreCase)
        {
            // Each pass consumes one pattern element. The text must run out exactly when the
            // pattern does, except that a trailing '*' accepts any remaining text.
            while (true)
            {
                if (pattern.Length == patternIndex)
                      return text.Length == textIndex;

                // The text is used up but pattern remains: only '*' can still match nothing.
                if (text.Length == textIndex && pattern[patternIndex]!='*')
                        return false;

                if (pattern[patternIndex]=='*')
                    {
                        ++patternIndex;
                        if (pattern.Length == patternIndex)
                                return true;
                        // Tries the rest of the pattern at each text position from the current
                        // one, so "*b" against "ab" fails at 0 and succeeds at 1. Reaching the end
                        // of the text without success fails.
                        while (true)
                        {
                            if (o(text, textIndex, pattern, patternIndex, ignoreCase))
                                        return true;

                            if (text.Length == textIndex)
                                    return false;

                            ++textIndex;
                        }
                    }
                    else
                    {
                        if (pattern[patternIndex] == '?')
                        {
                            ++patternIndex;
                            ++textIndex;
                        }
                        else
                        {
                            if (pattern[patternIndex] == '[')
                            {
                                ++patternIndex;
                                while (true)
                                {
                                    // Reaching the end of the pattern or ']' without a hit means
                                    // no set member matched, so "[]" never matches.
                                    if (pattern.Length==patternIndex||pattern[patternIndex]==']')
                                        return false;
                                    else if (pattern[patternIndex]==text[textIndex])
                                        break;

                                    // An x-y range accepts the char between its ends in either
                                    // order, so [d-b] also matches 'c'. A '-' with nothing after
                                    // it fails the match.
                                    if (patternIndex+1<pattern.Length&&pattern[patternIndex+1]=='-')
                                    {
                                        if (pattern.Length<=patternIndex+2)
                                            return false;

                                        char rangeEnd=pattern[patternIndex+2];
                                        if (pattern[patternIndex] <= text[textIndex] && rangeEnd >= text[textIndex] || pattern[patternIndex] >= text[textIndex] && rangeEnd <= text[textIndex])
                                            break;

                                        patternIndex += 2;
                                    }
                                    ++patternIndex;
                                }
                                // After a hit, skip the rest of the set up to its ']'. If no ']'
                                // closes it, back up one so the step below lands on the pattern's
                                // end.
                                while (true)
                                {
                                    if (pattern.Length==patternIndex)
                                    {
                                        --patternIndex;
                                        break;
                                    }
                                    if (pattern[patternIndex]==']')
                                        break;
                                    ++patternIndex;
                                }

                                // Example: "a[b-d]*" against "ac1". 'a' matches, 'c' falls in b-d,
                                // the scan skips past ']' to '*', and since '*' is last the match
                                // succeeds.
                                ++patternIndex;
                                ++textIndex;
                            }
                            else
                            {
                                if (pattern[patternIndex]=='\\')
                                {
                                    ++patternIndex;
                                    if (pattern.Length==patternIndex)
                                        return false;
                                }
                                char patternChar=pattern[patternIndex];
                                char textChar=text[textIndex];
                                // Both chars are upper-cased with the invariant culture, so the
                                // result does not depend on the current culture.
                                if (ignoreCase)
                                {
                                    patternChar = char.ToUpper(patternChar, CultureInfo.InvariantCulture);
                                    textChar = char.ToUpper(textChar, CultureInfo.InvariantCulture);
                                }
                                if (patternChar!=textChar)
                                    return false;
                                ++patternIndex;
                                ++textIndex;
                            }
                        }
                    }
                }
        }
    }
}
