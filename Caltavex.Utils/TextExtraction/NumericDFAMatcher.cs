using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Caltavex.Utils.TextExtraction
{
    /// <summary>
    /// Finds numeric patterns (regular expressions over digits and the separators between digit groups,
    /// such as \d{4}[- ]?\d{4}) in numbers of a text. It reads the tokenizer's tokens (all types) and
    /// joins digit words and the single separators between them ('-', '.', ':', '/', '_', a space or a
    /// tab) into runs; a word with letters, any other character or a longer gap ends a run. Each pattern
    /// is compiled once into an anchored automaton and tried at every start of a digit group of a run; a
    /// match must not end inside a digit group. Patterns that match the same span give one match.
    /// </summary>
    public class NumericDFAMatcher : IMatcher
    {
        private const string Separators = "-.:/_ \t";
        private const int MaxGap = 2;
        private const int MaxRunLength = 65536;

        private readonly CBCTokenizer tokenizer_;
        private List<KeyValuePair<Regex, List<IPattern>>> automata_ = new List<KeyValuePair<Regex, List<IPattern>>>();
        private readonly StringBuilder run_ = new StringBuilder();
        private readonly StringBuilder gap_ = new StringBuilder();
        private int runStart_ = -1;
        private readonly Queue<IMatch> found_ = new Queue<IMatch>();

        public NumericDFAMatcher(CBCTokenizer tokenizer)
        {
            if (tokenizer == null)
            {
                throw new ArgumentNullException("tokenizer");
            }
            tokenizer_ = tokenizer;
        }

        public void SetPatterns(ICollection<IPattern> patterns)
        {
            Dictionary<string, List<IPattern>> byText = new Dictionary<string, List<IPattern>>();
            List<KeyValuePair<Regex, List<IPattern>>> automata = new List<KeyValuePair<Regex, List<IPattern>>>();
            foreach (IPattern pattern in patterns)
            {
                if (pattern == null || string.IsNullOrEmpty(pattern.Pattern))
                {
                    continue;
                }
                List<IPattern> same;
                if (!byText.TryGetValue(pattern.Pattern, out same))
                {
                    same = new List<IPattern>();
                    byText.Add(pattern.Pattern, same);
                    Regex automaton = new Regex(@"\G(?:" + pattern.Pattern + @")(?!\d)", RegexOptions.CultureInvariant | RegexOptions.Compiled);
                    automata.Add(new KeyValuePair<Regex, List<IPattern>>(automaton, same));
                }
                same.Add(pattern);
            }
            automata_ = automata;
            Reset_();
        }

        public void SetTextToScan(string text)
        {
            tokenizer_.SetTextToTokenize(text);
            Reset_();
        }

        public void SetFileToScan(string path, Encoding encoding)
        {
            tokenizer_.SetFileToTokenize(path, encoding);
            Reset_();
        }

        public IMatch GetNextMatch()
        {
            string word;
            int length, location;
            while (found_.Count == 0)
            {
                if (!tokenizer_.GetNextToken(out word, out length, out location))
                {
                    EndRun_();
                    if (found_.Count == 0)
                    {
                        Reset_();
                        return null;
                    }
                    break;
                }
                Step_(word, location);
            }
            return found_.Dequeue();
        }

        private void Step_(string token, int location)
        {
            if (IsDigits_(token))
            {
                if (runStart_ < 0)
                {
                    runStart_ = location;
                }
                else
                {
                    run_.Append(gap_);
                }
                gap_.Length = 0;
                run_.Append(token);
                if (run_.Length >= MaxRunLength)
                {
                    EndRun_();
                }
                return;
            }
            if (runStart_ >= 0 && token.Length == 1 && Separators.IndexOf(token[0]) >= 0 && gap_.Length < MaxGap)
            {
                gap_.Append(token);
                return;
            }
            EndRun_();
        }

        private void EndRun_()
        {
            if (runStart_ < 0)
            {
                return;
            }
            string run = run_.ToString();
            int runStart = runStart_;
            run_.Length = 0;
            gap_.Length = 0;
            runStart_ = -1;

            for (int i = 0; i < run.Length; i++)
            {
                if (!char.IsDigit(run[i]) || (i > 0 && char.IsDigit(run[i - 1])))
                {
                    continue;
                }
                Dictionary<int, List<IPattern>> byLength = new Dictionary<int, List<IPattern>>();
                List<int> lengths = new List<int>();
                foreach (KeyValuePair<Regex, List<IPattern>> automaton in automata_)
                {
                    System.Text.RegularExpressions.Match m = automaton.Key.Match(run, i);
                    if (!m.Success || m.Length == 0)
                    {
                        continue;
                    }
                    List<IPattern> patterns;
                    if (!byLength.TryGetValue(m.Length, out patterns))
                    {
                        patterns = new List<IPattern>();
                        byLength.Add(m.Length, patterns);
                        lengths.Add(m.Length);
                    }
                    patterns.AddRange(automaton.Value);
                }
                lengths.Sort();
                foreach (int length in lengths)
                {
                    found_.Enqueue(new Match(byLength[length], run.Substring(i, length), runStart + i, length));
                }
            }
        }

        private void Reset_()
        {
            run_.Length = 0;
            gap_.Length = 0;
            runStart_ = -1;
            found_.Clear();
        }

        private static bool IsDigits_(string token)
        {
            foreach (char ch in token)
            {
                if (!char.IsDigit(ch))
                {
                    return false;
                }
            }
            return token.Length > 0;
        }
    }
}
