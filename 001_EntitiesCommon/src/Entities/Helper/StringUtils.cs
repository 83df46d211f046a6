/*
 * Formats text for display: it capitalizes words, splits enum member names into words, and joins
 * string lists with commas.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Entities.Helper
{
    public static class StringUtils
    {
        /// <summary>
        /// Upper-cases the first letter of every word: "walk cycle" becomes "Walk Cycle".
        /// </summary>
        public static string CapitalizationCase(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;

            var result = new StringBuilder(text.Length);
            var wordStart = true;
            foreach (var c in text)
            {
                // Only the first character after whitespace changes; the rest keep their case, so
                // "walk CYCLE" becomes "Walk CYCLE".
                result.Append(wordStart ? char.ToUpper(c, CultureInfo.InvariantCulture) : c);
                wordStart = char.IsWhiteSpace(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Turns an enum member name into words: "LeftUpperLeg" and "LEFT_UPPER_LEG" both become "Left Upper Leg".
        /// </summary>
        public static string ConvertEnumNameToDisplayName(string enumName)
        {
            if (string.IsNullOrEmpty(enumName)) return enumName;

            var words = new StringBuilder(enumName.Length + 8);
            // A name with no lower-case letters is treated as upper snake case, which keeps each
            // word's first letter and lowers the rest, so "HIP" becomes "Hip".
            var isUpperSnake = enumName.ToUpperInvariant() == enumName;
            for (int i = 0; i < enumName.Length; i++)
            {
                var c = enumName[i];
                if (c == '_')
                {
                    // An underscore adds one space, never a leading or doubled one; a trailing
                    // space is removed by the final Trim.
                    if (words.Length > 0 && words[words.Length - 1] != ' ') words.Append(' ');
                    continue;
                }

                var startsWord = words.Length == 0 || words[words.Length - 1] == ' ';
                if (isUpperSnake)
                {
                    words.Append(startsWord ? c : char.ToLowerInvariant(c));
                    continue;
                }

                var previous = i > 0 ? enumName[i - 1] : '_';
                var next = i + 1 < enumName.Length ? enumName[i + 1] : '_';
                // A capital starts a new word after a lower-case letter or digit, or when the next
                // letter is lower case, which keeps acronyms whole: "HTTPServer" becomes "HTTP
                // Server".
                var newWord = !startsWord && char.IsUpper(c)
                    && (char.IsLower(previous) || char.IsDigit(previous) || char.IsLower(next));
                if (newWord) words.Append(' ');
                words.Append(words.Length == 0 || newWord ? char.ToUpperInvariant(c) : c);
            }
            return words.ToString().Trim();
        }

        /// <summary>
        /// Joins a list's elements into one comma-separated string: ["Walk", "Run"] becomes "Walk, Run".
        /// </summary>
        public static string StringBuildListElements(this IEnumerable<string> elements)
        {
            // A null list gives an empty string instead of throwing.
            return elements == null ? string.Empty : string.Join(", ", elements);
        }
    }
}
