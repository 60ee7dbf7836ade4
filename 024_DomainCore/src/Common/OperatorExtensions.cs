namespace Domain.Core.Common
{
    /// <summary>
    /// Text matching behind the Like operator.
    /// </summary>
    public static class OperatorExtensions
    {
        /// <summary>
        /// Matches the whole text against a pattern in which '*' (or '%', as the completion queries
        /// write it) stands for any run of characters (also none) and '?' for exactly one
        /// character; every other character matches itself, ignoring letter case unless
        /// isCaseSensitive. "Tank*" and "Tank%" match "Tank1" and "Tank", "T?nk" matches "Tank". A
        /// null text or pattern never matches.
        /// </summary>
        public static bool Like(this string text, string pattern, bool isCaseSensitive)
        {
            if (text == null || pattern == null)
            {
                return false;
            }

            var t = 0;
            var p = 0;
            // Position of the last '*' seen and the text position it was tried against, so a
            // failed match can retry with the star covering one more character.
            var starPattern = -1;
            var starText = 0;

            while (t < text.Length)
            {
                if (p < pattern.Length && (pattern[p] == '*' || pattern[p] == '%'))
                {
                    starPattern = p++;
                    starText = t;
                }
                else if (p < pattern.Length && (pattern[p] == '?' || CharEquals(pattern[p], text[t], isCaseSensitive)))
                {
                    p++;
                    t++;
                }
                else if (starPattern >= 0)
                {
                    p = starPattern + 1;
                    t = ++starText;
                }
                else
                {
                    return false;
                }
            }

            while (p < pattern.Length && (pattern[p] == '*' || pattern[p] == '%'))
            {
                p++;
            }

            return p == pattern.Length;
        }

        private static bool CharEquals(char a, char b, bool isCaseSensitive)
        {
            return isCaseSensitive ? a == b : char.ToUpperInvariant(a) == char.ToUpperInvariant(b);
        }
    }
}
