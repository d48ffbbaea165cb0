using System.Collections.Generic;
using System.Text;

namespace Caltavex.Utils.TextExtraction
{
    /// <summary>
    /// Finds patterns in the tokens of a text or a file. It reads the tokenizer it was built over, so a
    /// caller may also set that tokenizer's input directly and then read the matches.
    /// </summary>
    public interface IMatcher
    {
        /// <summary>Replaces the patterns searched for.</summary>
        void SetPatterns(ICollection<IPattern> patterns);

        /// <summary>Scans text from its start.</summary>
        void SetTextToScan(string text);

        /// <summary>Scans the file's text, read in the encoding (a byte order mark in the file wins).</summary>
        void SetFileToScan(string path, Encoding encoding);

        /// <summary>The next match in text order, or null once the input is exhausted.</summary>
        IMatch GetNextMatch();
    }
}
