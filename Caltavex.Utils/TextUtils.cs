using System.Collections;
using System.Text;

namespace Caltavex.Utils
{
    /// <summary>Text built from lists of values.</summary>
    public static class TextUtils
    {
        /// <summary>The items' texts joined by the separator, e.g. "1,2,3"; a null item gives an empty text.</summary>
        public static string ConcatStrings(string separator, IEnumerable items)
        {
            StringBuilder text = new StringBuilder();
            bool first = true;
            foreach (object item in items)
            {
                if (!first)
                {
                    text.Append(separator);
                }
                text.Append(item);
                first = false;
            }
            return text.ToString();
        }

        public static string ConcatStrings(string separator, params string[] items)
        {
            return ConcatStrings(separator, (IEnumerable)items);
        }

        /// <summary>
        /// The rows of a table written as text: rows between rowDelimiter, items of a row between
        /// itemDelimiter, e.g. "1,2;3,4" by "," and ";" gives {"1","2"}, {"3","4"}.
        /// </summary>
        public static System.Collections.Generic.IList<string[]> SplitString(string text, string itemDelimiter, string rowDelimiter)
        {
            System.Collections.Generic.List<string[]> rows = new System.Collections.Generic.List<string[]>();
            if (string.IsNullOrEmpty(text))
            {
                return rows;
            }
            foreach (string row in text.Split(new string[] { rowDelimiter }, System.StringSplitOptions.None))
            {
                rows.Add(row.Split(new string[] { itemDelimiter }, System.StringSplitOptions.None));
            }
            return rows;
        }

        /// <summary>The non-empty parts of the text between the delimiters, e.g. "1..2." by "." gives "1", "2".</summary>
        public static ArrayList SplitByDelimiter(string text, string delimiter)
        {
            return new ArrayList(text.Split(new string[] { delimiter }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// The parts of the text between the delimiters, in a list made with room for that many
        /// parts; empty parts are left out when removeEmpty is set.
        /// </summary>
        public static ArrayList SplitByDelimiter(string text, string delimiter, int capacity, bool removeEmpty)
        {
            ArrayList parts = new ArrayList(capacity);
            parts.AddRange(text.Split(new string[] { delimiter }, removeEmpty ? System.StringSplitOptions.RemoveEmptyEntries : System.StringSplitOptions.None));
            return parts;
        }

        /// <summary>The text without the control characters that XML does not allow (below 0x20 other than tab, CR and LF).</summary>
        public static string RemoveControlChars(string text)
        {
            if (text == null)
            {
                return null;
            }
            StringBuilder clean = new StringBuilder(text.Length);
            foreach (char ch in text)
            {
                if (ch >= 0x20 || ch == '\t' || ch == '\n' || ch == '\r')
                {
                    clean.Append(ch);
                }
            }
            return clean.ToString();
        }

        /// <summary>
        /// Whether the text file (read by its byte order mark, UTF-8 without one) holds a word of at least
        /// minWordLength characters that all lie between first and last, e.g. a Hebrew word.
        /// </summary>
        public static bool ContainsWordsInUnicodeRange(string filePath, char first, char last, int minWordLength)
        {
            using (System.IO.StreamReader reader = new System.IO.StreamReader(filePath, Encoding.UTF8, true))
            {
                int run = 0;
                int c;
                while ((c = reader.Read()) >= 0)
                {
                    run = (c >= first && c <= last) ? run + 1 : 0;
                    if (run >= minWordLength)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
