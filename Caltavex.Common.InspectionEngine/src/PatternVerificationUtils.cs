/*
 * Removes the delimiter characters from an identifier string.
 */
using System;
using System.Text;

namespace Caltavex
{
    public static class PatternVerificationUtils
    {
        static readonly char[] DELIMITERS_ARR = new char[] { '-', ' ', ':', '_' };

        public static string RemoveDeilimiters(string str)
        {
            str = str.Trim();
            // Consecutive delimiters produce empty parts that append nothing. For example, " 12-34
            // 56 " trims to "12-34 56", splits into {"12","34","56"} and returns "123456".
            string[] strParts = str.Split(DELIMITERS_ARR);
            if (strParts.Length == 1)
            {
                return strParts[0];
            }
            StringBuilder sb = new StringBuilder();
            foreach (string currPart in strParts)
            {
                sb.Append(currPart);
            }
            return sb.ToString();
        }
    }
}
