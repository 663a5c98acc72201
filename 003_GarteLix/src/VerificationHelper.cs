using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace GarteLix
{
    /// <summary>
    /// Static input checks for user-entered text.
    /// </summary>
    class VerificationHelper
    {
        static VerificationHelper()
        {
            // Characters that ContainsSpecialCharacter rejects. CR and LF are in the set, so any
            // multi-line input counts as special. Period, hyphen, underscore, space and quotes are
            // not in the set.
            VerificationHelper.InvalidChars = new char[]
            {
                '~',
                '!',
                '@',
                '#',
                '$',
                '%',
                '^',
                '&',
                '*',
                '(',
                ')',
                '+',
                '=',
                '|',
                '\\',
                '/',
                '<',
                '>',
                '?',
                '[',
                ']',
                '{',
                '}',
                ':',
                ';',
                ',',
                '`',
                '\r',
                '\n'
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsCellphoneNumber(string input)
        {
            // Unlike IsEmail, there is no null guard here: Regex.IsMatch throws
            // ArgumentNullException on null input.
            return Regex.IsMatch(input, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29126), RegexOptions.Singleline);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsEmail(string input)
        {
            string pattern = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29148);
            return VerificationHelper.IsMatch(pattern, input);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ContainsSpecialCharacter(string input)
        {
            char[] invalidChars = VerificationHelper.InvalidChars;
            for (int i = 0; i < invalidChars.Length; i++)
            {
                char value = invalidChars[i];
                // Enumerable.Contains throws on null input. An empty string returns false.
                if (Enumerable.Contains<char>(input, value))
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsMatch(string pattern, string input)
        {
            // Null or empty input is a non-match, never an exception.
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            Regex regex = new Regex(pattern);
            return regex.IsMatch(input);
        }

        private static char[] InvalidChars;
    }
}
