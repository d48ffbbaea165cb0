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

        /// <summary>The non-empty parts of the text between the delimiters, e.g. "1..2." by "." gives "1", "2".</summary>
        public static ArrayList SplitByDelimiter(string text, string delimiter)
        {
            return new ArrayList(text.Split(new string[] { delimiter }, System.StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
