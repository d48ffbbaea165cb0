using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Caltavex.Utils.TextExtraction
{
    /// <summary>
    /// Splits a text or a file into tokens character by character, reading the input in chunks of the
    /// buffer size. A word is a run of letters and digits (with their combining marks). General gives
    /// the words only; ALL_TYPES gives every character: words, runs of white space, and each other
    /// character as a token of its own, so that the tokens put together are the text.
    /// </summary>
    public class CBCTokenizer : IDisposable
    {
        public enum TokenTypes
        {
            General,
            ALL_TYPES
        }

        private enum CharClass_
        {
            Word,
            Space,
            Other
        }

        /// <summary>At most this many characters of the text skipped before a word are kept for SkippedText.</summary>
        private const int MaxSkippedText = 256;

        private readonly TokenTypes tokenTypes_;
        private readonly char[] buffer_;
        private readonly StringBuilder token_ = new StringBuilder();
        private readonly StringBuilder skipped_ = new StringBuilder();
        private TextReader reader_;
        private int bufferLength_;
        private int bufferPos_;
        private int position_;

        public CBCTokenizer(TokenTypes tokenTypes, int bufferSize)
        {
            if (bufferSize < 1)
            {
                throw new ArgumentOutOfRangeException("bufferSize");
            }
            tokenTypes_ = tokenTypes;
            buffer_ = new char[bufferSize];
        }

        /// <summary>The text between the previous token and the last one GetNextToken gave (General only, cut to 256 characters).</summary>
        internal string SkippedText
        {
            get { return skipped_.ToString(); }
        }

        /// <summary>Tokenizes text from its start.</summary>
        public void SetTextToTokenize(string text)
        {
            SetReader_(new StringReader(text ?? string.Empty));
        }

        /// <summary>Tokenizes the file's text from its start, read in the encoding unless the file has a byte order mark.</summary>
        public void SetFileToTokenize(string path, Encoding encoding)
        {
            SetReader_(new StreamReader(path, encoding ?? Encoding.UTF8, true, Math.Max(buffer_.Length, 1024)));
        }

        /// <summary>
        /// Gives the next token, its length and the offset of its first character from the start of the
        /// input. Returns false once the input is exhausted.
        /// </summary>
        public bool GetNextToken(out string word, out int length, out int location)
        {
            token_.Length = 0;
            skipped_.Length = 0;
            word = null;
            length = 0;
            location = -1;
            if (reader_ == null)
            {
                return false;
            }

            CharClass_ tokenClass = CharClass_.Other;
            int c;
            while ((c = Peek_()) >= 0)
            {
                char ch = (char)c;
                CharClass_ cls = Classify_(ch);
                if (token_.Length == 0)
                {
                    if (cls != CharClass_.Word && tokenTypes_ == TokenTypes.General)
                    {
                        if (skipped_.Length < MaxSkippedText)
                        {
                            skipped_.Append(ch);
                        }
                        Read_();
                        continue;
                    }
                    tokenClass = cls;
                    location = position_;
                    token_.Append(ch);
                    Read_();
                    if (cls == CharClass_.Other)
                    {
                        break;
                    }
                    continue;
                }
                if (cls != tokenClass)
                {
                    break;
                }
                token_.Append(ch);
                Read_();
            }

            if (token_.Length == 0)
            {
                return false;
            }
            word = token_.ToString();
            length = word.Length;
            return true;
        }

        public void Dispose()
        {
            SetReader_(null);
        }

        private void SetReader_(TextReader reader)
        {
            if (reader_ != null)
            {
                reader_.Dispose();
            }
            reader_ = reader;
            bufferLength_ = 0;
            bufferPos_ = 0;
            position_ = 0;
        }

        private int Peek_()
        {
            if (bufferPos_ >= bufferLength_)
            {
                bufferLength_ = reader_.Read(buffer_, 0, buffer_.Length);
                bufferPos_ = 0;
                if (bufferLength_ <= 0)
                {
                    bufferLength_ = 0;
                    return -1;
                }
            }
            return buffer_[bufferPos_];
        }

        private void Read_()
        {
            bufferPos_++;
            position_++;
        }

        private static CharClass_ Classify_(char ch)
        {
            if (char.IsLetterOrDigit(ch) || char.IsSurrogate(ch))
            {
                return CharClass_.Word;
            }
            UnicodeCategory category = char.GetUnicodeCategory(ch);
            if (category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark)
            {
                return CharClass_.Word;
            }
            return char.IsWhiteSpace(ch) ? CharClass_.Space : CharClass_.Other;
        }
    }
}
