using System;
using System.Collections.Generic;
using System.Text;
using Caltavex.Utils.Collections;

namespace Caltavex.Utils.TextExtraction
{
    /// <summary>
    /// Finds keywords, each one or more words, in the words of a text. The keywords' words, folded to
    /// lower case, make the paths of a trie; every word of the text starts a walk, and a walk that reaches
    /// a keyword's end gives a match. With recursive patterns allowed, matches may overlap or lie inside
    /// one another ("secret" inside "top secret"); without, a match ends every walk that began inside it.
    /// </summary>
    public class TrieMatcher : IMatcher
    {
        private readonly CBCTokenizer tokenizer_;
        private readonly bool allowRecursivePatterns_;
        private Trie<string, List<IPattern>> trie_ = new Trie<string, List<IPattern>>();
        private readonly List<Walk_> walks_ = new List<Walk_>();
        private readonly Queue<IMatch> found_ = new Queue<IMatch>();

        public TrieMatcher(CBCTokenizer tokenizer, bool allowRecursivePatterns)
        {
            if (tokenizer == null)
            {
                throw new ArgumentNullException("tokenizer");
            }
            tokenizer_ = tokenizer;
            allowRecursivePatterns_ = allowRecursivePatterns;
        }

        public void SetPatterns(ICollection<IPattern> patterns)
        {
            Trie<string, List<IPattern>> trie = new Trie<string, List<IPattern>>();
            using (CBCTokenizer patternTokenizer = new CBCTokenizer(CBCTokenizer.TokenTypes.General, 256))
            {
                foreach (IPattern pattern in patterns)
                {
                    if (pattern == null || string.IsNullOrEmpty(pattern.Pattern))
                    {
                        continue;
                    }
                    patternTokenizer.SetTextToTokenize(pattern.Pattern);
                    Trie<string, List<IPattern>>.Node<string, List<IPattern>> node = trie.Root;
                    string word;
                    int length, location;
                    bool any = false;
                    while (patternTokenizer.GetNextToken(out word, out length, out location))
                    {
                        node.GetNextNode(Fold_(word), true, out node);
                        any = true;
                    }
                    if (!any)
                    {
                        continue;
                    }
                    if (node.Value == null)
                    {
                        node.Value = new List<IPattern>();
                    }
                    node.Value.Add(pattern);
                }
            }
            trie_ = trie;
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
                    Reset_();
                    return null;
                }
                Step_(word, location, tokenizer_.SkippedText);
            }
            return found_.Dequeue();
        }

        private void Step_(string word, int location, string skippedText)
        {
            string key = Fold_(word);
            walks_.Add(new Walk_(trie_.Root, location));
            int matchEnd = -1;
            for (int i = 0; i < walks_.Count; i++)
            {
                Walk_ walk = walks_[i];
                Trie<string, List<IPattern>>.Node<string, List<IPattern>> next;
                if (!walk.Node.GetNextNode(key, false, out next))
                {
                    walks_.RemoveAt(i--);
                    continue;
                }
                walk.Node = next;
                if (walk.Text.Length > 0)
                {
                    walk.Text.Append(skippedText);
                }
                walk.Text.Append(word);
                if (next.Value != null && next.Value.Count > 0)
                {
                    found_.Enqueue(new Match(next.Value.ToArray(), walk.Text.ToString(), walk.Start, location + word.Length - walk.Start));
                    matchEnd = location + word.Length;
                }
            }
            if (!allowRecursivePatterns_ && matchEnd >= 0)
            {
                walks_.Clear();
            }
        }

        private void Reset_()
        {
            walks_.Clear();
            found_.Clear();
        }

        private static string Fold_(string word)
        {
            return word.ToLowerInvariant();
        }

        private class Walk_
        {
            public Walk_(Trie<string, List<IPattern>>.Node<string, List<IPattern>> node, int start)
            {
                Node = node;
                Start = start;
                Text = new StringBuilder();
            }

            public Trie<string, List<IPattern>>.Node<string, List<IPattern>> Node { get; set; }
            public int Start { get; private set; }
            public StringBuilder Text { get; private set; }
        }
    }
}
