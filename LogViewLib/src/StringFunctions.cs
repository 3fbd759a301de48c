/*
 * Provides case-insensitive wildcard matching and a splitter for lines with quoted and bracketed
 * fields. Matches tests one pattern with an optional '*' at the start, the end or both.
 * MatchesNot, MatchesAnd and MatchesExt2 layer '!', '&' and '|' on top of it, binding in that
 * order, while MatchesExt and MatchesSegments offer plain alternatives. ApacheSplit and
 * ApacheSplitOld cut a line at a separator but keep quoted or bracketed text whole.
 */
using System;
using System.Collections.Generic;

namespace LogViewLib
{
    public class StringFunctions
    {
        // Character constant declarations

        private const byte UpperCase = 97;
        /// <summary>
        /// Distance between a lowercase ASCII letter and its uppercase form, used by CharEquals.
        /// </summary>
        private const byte CaseOffset = 32;

        // Overview         : Can be used to determine if one string matches a pattern

        public static bool MatchesExt2(string expression, string pattern)
        {
            // '|' binds loosest: the expression matches when any alternative passes MatchesAnd.
            // Example: '*.htm&!/admin*|/home' accepts '/shop/list.htm' and '/home' but not
            // '/admin/x.htm'. An empty alternative, as after a trailing '|', passes MatchesNot's
            // empty-pattern rule and matches everything.
            if (pattern.IndexOf('|') >= 0)
            {
                string[] patterns = pattern.Split('|');
                for (int i = 0; i < patterns.Length; i++)
                {
                    if (MatchesAnd(expression, patterns[i]))
                    {
                        return true;
                    }
                }
                return false;
            }
            return MatchesAnd(expression, pattern);
        }


        // Overview         : Can be used to determine if one string matches a pattern

        public static bool MatchesAnd(string expression, string pattern)
        {
            // Every '&'-separated part must pass MatchesNot; empty parts, as in 'a&&b', pass and
            // so have no effect.
            if (pattern.IndexOf('&') >= 0)
            {
                string[] patterns = pattern.Split('&');
                for (int i = 0; i < patterns.Length; i++)
                {
                    if (!MatchesNot(expression, patterns[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return MatchesNot(expression, pattern);
        }


        // Overview         : Can be used to determine if one string matches a pattern

        public static bool MatchesNot(string expression, string pattern)
        {
            // A leading '!' negates the rest of the pattern, and '!' alone never matches. An empty
            // pattern counts as matched here, unlike in Matches.
            if (pattern.Length > 0 && pattern[0] == '!')
            {
                return pattern.Length > 1 && !Matches(expression, pattern.Substring(1));
            }
            else
            {
                return pattern.Length == 0 || Matches(expression, pattern);
            }
        }


        // Overview         : Can be used to determine if one string matches a pattern

        public static bool MatchesExt(string expression, string pattern)
        {
            // Same '|' alternatives as MatchesExt2 but without '&' or '!', and an empty
            // alternative goes straight to Matches.
            if (pattern.IndexOf('|') >= 0)
            {
                string[] patterns = pattern.Split('|');
                for (int i = 0; i < patterns.Length; i++)
                {
                    if (Matches(expression, patterns[i]))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return Matches(expression, pattern);
            }
        }

        public static bool MatchesSegments(string expression, string[] patterns)
        {
            // True when any pattern in the array matches; an empty array gives false.
            for (int i = 0; i < patterns.Length; i++)
            {
                if (Matches(expression, patterns[i]))
                {
                    return true;
                }
            }
            return false;
        }

        // Overview         : Can be used to determine if one string matches a pattern

        public static bool Matches(string expression, string pattern)
        {
            // patLength is the index of the last character, so it also equals the number of
            // characters after a leading '*'.
            int patLength = pattern.Length - 1;
            // An empty pattern, such as one after a trailing '|', matches only an empty string.
            if (patLength < 0)
            {
                return expression.Length == 0;
            }
            if (pattern[0] == '*')
            {
                // *sas   or   *sas*

                if (pattern[patLength] == '*')    // *sas*
                {
                    // Both ends are '*', so the middle may appear anywhere; a lone '*' also lands
                    // here and matches any expression.
                    return Contains(expression, pattern);
                }

                // *sas

                if (expression.Length < patLength)
                {
                    return false;
                }
                // Compares the expression's last patLength characters with the pattern after '*'.
                // Example: '*.htm' against 'index.htm' compares '.htm' from index 5 and matches.
                return String.Compare(expression, expression.Length - patLength, pattern, 1, patLength, true) == 0;
            }

            // sas*   or    sas

            if (pattern[patLength] == '*')
            {
                return String.Compare(expression, 0, pattern, 0, patLength, true) == 0;
            }
            else
            {
                // No wildcard: the whole strings are compared, ignoring case.
                return String.Compare(expression, pattern, true) == 0;
            }
        }

        private static bool Contains(string expression, string pattern)
        {
            bool contains;
            // Tries every start at which the pattern's middle, its length minus the two '*', still
            // fits. Example: '*cd*' in 'abcde' tries starts 0 to 3 and matches at 2.
            for (int s = 0; s < expression.Length - pattern.Length + 3; s++)
            {
                contains = true;
                for (int p = 0; p < pattern.Length - 2; p++)
                {
                    if (!CharEquals(expression[s + p], pattern[p + 1]))
                    {
                        contains = false;
                        break;
                    }
                }
                if (contains)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool CharEquals(char c1, char c2)
        {
            // Case folding uses the fixed 32 offset and applies when one character is at or above
            // 'a'; for example 'a' (97) equals 'A' (65) in either argument order.
            if (c1 == c2)
            {
                return true;
            }
            if (c1 >= 'a' && c1 - CaseOffset == c2)
            {
                return true;
            }
            if (c2 >= 'a' && c1 == c2 - CaseOffset)
            {
                return true;
            }
            return false;
        }

        public static string[] ApacheSplit(string line, char separator)
        {
            // Splits at the separator outside double quotes and square brackets; a field starting
            // with a quote or '[' loses its first and last characters. Example with ' ': a [x y]
            // "p q" b gives a, x y, p q and b.
            List<string> temp = new List<string>();
            int pos = 0;
            bool skip = false;
            bool skip2 = false;
            bool esc = false;
            bool add = false;
            int i;
            for (i = 0; i < line.Length; i++)
            {
                char c = line[i];
                // The escape flag consumes exactly the next character, so an escaped quote,
                // bracket or separator never changes state; the backslash stays in the field text.
                if (c == '\\' && !esc)
                {
                    esc = true;
                }
                else if (esc)
                {
                    esc = false;
                }
                else if (c == '\"' && i == pos)
                {
                    skip = true;
                    add = true;
                }
                else if (c == '\"' & skip)
                {
                    skip = false;
                }
                else if (c == '[' && i == pos)
                {
                    skip2 = true;
                    add = true;
                }
                else if (c == ']' & skip2)
                {
                    skip2 = false;
                }
                else if (c == separator && !skip2 && !skip)
                {
                    // Quoted or bracketed fields of at least two characters are trimmed at both
                    // ends; anything shorter is kept as it is.
                    if (add && i - pos >= 2)
                    {
                        temp.Add(line.Substring(pos + 1, i - pos - 2));
                    }
                    else
                    {
                        temp.Add(line.Substring(pos, i - pos));
                    }
                    // State resets for the next field, which starts after the separator.
                    skip2 = false;
                    skip = false;
                    add = false;
                    pos = i + 1;
                }
            }
            // The last field has no trailing separator and is added after the loop, so the result
            // always has at least one element, an empty string for an empty line.
            if (add && i - pos >= 2)
            {
                temp.Add(line.Substring(pos + 1, i - pos - 2));
            }
            else
            {
                temp.Add(line.Substring(pos, i - pos));
            }
            return temp.ToArray();
        }

        public static string[] ApacheSplitOld(string line, char separator)
        {
            // Two passes over the line: the first counts separators outside quotes and brackets to
            // size the array, and the second cuts the fields. Any exception yields an empty array.
            try
            {
                bool quotes = false;
                bool quelltyp = false;
                bool esc = false;
                int j = 1;
                for (int i = 0; i < line.Length; i++)
                {
                    // A quote toggles quoting anywhere in a field unless a backslash inside quotes
                    // precedes it; brackets open only outside quotes.
                    if (line[i] == '"' && !esc) { quotes = !quotes; }
                    else if (!quotes && !quelltyp && line[i] == '[') { quelltyp = true; }
                    else if (!quotes & quelltyp && line[i] == ']') { quelltyp = false; }
                    else if (!quotes && !quelltyp && line[i] == separator) { j++; quelltyp = false; }
                    // esc records that the current character was a backslash inside quotes, so
                    // only the very next quote is taken literally.
                    if (quotes && line[i] == '\\') { esc = true; } else { esc = false; }
                }
                string[] split = new string[j];
                int count = 0;
                j = 0;
                // spec marks a field containing a quote or an opening bracket; such a field loses
                // its first and last characters wherever the quote appeared.
                bool spec = false;
                for (int i = 0; i < line.Length; i++)
                {
                    if (line[i] == '"' && !esc) { quotes = !quotes; spec = true; }
                    else if (!quotes && !quelltyp && line[i] == '[') { quelltyp = true; spec = true; }
                    else if (!quotes & quelltyp && line[i] == ']') { quelltyp = false; }
                    else if (!quotes && !quelltyp && line[i] == separator)
                    {
                        if (spec)
                        {
                            split[j] = line.Substring(count + 1, i - count - 2);
                        }
                        else
                        {
                            split[j] = line.Substring(count, i - count);
                        }
                        j++;
                        count = i + 1;
                        spec = false;
                    }
                    if (quotes && line[i] == '\\') { esc = true; } else { esc = false; }
                }
                // The last field runs to the end of the line.
                if (spec)
                {
                    split[j] = line.Substring(count + 1, line.Length - count - 2);
                }
                else
                {
                    split[j] = line.Substring(count);
                }
                return split;
            }
            catch (Exception)
            {
                return new string[0];
            }
        }
    }
}
