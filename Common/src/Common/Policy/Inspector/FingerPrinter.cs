/*
 * Turns text into a stream of hashed fingerprints by splitting it with the configured paragraph,
 * sentence and word regular expressions and sliding a window over the resulting units. InspectText
 * picks one of three splitters from config_.RoundToUnit. Each splitter keeps words in linked
 * lists, drops empty or valueless words and units that are too short, and hands a window's words
 * to GenerateSignature_ once it holds enough units, counted in config_.Unit. GenerateSignature_
 * lowercases and hashes the words and raises NewFingerprint, so a handler is attached before
 * InspectText is called. All window state is local to one InspectText call, so a window never
 * spans two calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// Holds only the configuration; all window state lives in locals of each splitter, so one
    /// instance can inspect several texts in turn.
    /// </summary>
    public class FingerPrinter
    {
        private FingerPrintsConfig config_;

        public FingerPrinter(FingerPrintsConfig config)
        {
            this.config_ = config;
        }

        /// <summary>
        /// Raised once per emitted window, with this instance as sender and the hash bytes from
        /// config_.HashFunc.
        /// </summary>
        public event FingerPrintEventHandler NewFingerprint;

        public void InspectText(string text)
        {
            // RoundToUnit decides where window boundaries fall: whole paragraphs, sentences or
            // single words. Any value outside these three cases makes the call do nothing.
            switch (config_.RoundToUnit)
            {
                case FingerPrintUnit.Paragraph:
                    PargraphFingerprinter_(text);
                    break;
                case FingerPrintUnit.Sentence:
                    SententceFigerprinter_(text);
                    break;
                case FingerPrintUnit.Word:
                    WordFingerprinter_(text);
                    break;
            };
        }

        /// <summary>
        /// Flattens the per-unit word lists, in order, into one list. The minimum-words check in
        /// the other overload then applies to the window's total word count, and empty units add
        /// nothing.
        /// </summary>
        private void GenerateSignature_(LinkedList<LinkedList<string>> listOfListOfWords)
        {
            LinkedList<string> paddedList = new LinkedList<string>();
            foreach (LinkedList<string> list in listOfListOfWords)
            {
                foreach (string word in list)
                {
                    paddedList.AddLast(word);
                }
            }
            GenerateSignature_(paddedList);
        }

        /*
		 * This function receives a list of words that sould be signatured, lowercase them, turns them
		 * into one binary string (with unicode encoding) and responses with a new NewFingerprintEvent.
         * If the list is shorter than the configured MinimumNumberOfWordsInSignature
         * the no signature is generated
		 */
        private void GenerateSignature_(LinkedList<string> listOfWords)
        {
            if (listOfWords.Count < config_.MinimumNumberOfWordsInSignature)
                return;
            Encoding encoding = Encoding.Unicode;
            // The first pass sizes the buffer exactly by summing each lowercased word's UTF-16
            // byte count; for example, "Hi" and "Yo" give 4 + 4 = 8 bytes.
            int byteCount = 0;
            LinkedList<string> lowerCaseListOfWords = new LinkedList<string>();
            String tmp;
            foreach (string word in listOfWords)
            {
                tmp = word.ToLower();
                lowerCaseListOfWords.AddLast(tmp);
                byteCount += encoding.GetByteCount(tmp);
            }
            byte[] bytesToHash = new byte[byteCount];
            int offset = 0;
            // The second pass copies the words back to back with no separator, advancing offset by
            // the bytes each GetBytes call writes. So "ab","c" and "a","bc" produce the same bytes
            // and the same fingerprint.
            foreach (string tmpWord in lowerCaseListOfWords)
            {
                offset += encoding.GetBytes(tmpWord, 0, tmpWord.Length, bytesToHash, offset);
            }
            byte[] fingerprint = config_.HashFunc.ComputeHash(bytesToHash);
            NewFingerprint(this, fingerprint);
        }

        /// <summary>
        /// Rejects empty pieces, which Regex.Split yields for leading or adjacent delimiters, and
        /// any word that is a key of ValuelessWords. The lookup uses the word as written, before
        /// GenerateSignature_ lowercases it.
        /// </summary>
        private bool VerifyWord_(string word)
        {
            if (word.Length == 0 || 
                ((config_.ValuelessWords != null) && (config_.ValuelessWords.ContainsKey(word))))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rounds windows to whole paragraphs. A window is emitted only after a paragraph
        /// completes, so it may hold more than NumberOfUnits of the counted unit.
        /// </summary>
        private void PargraphFingerprinter_(string text)
        {
            Regex paragraphDelimeter = new Regex(config_.ParagraphRegDelimeter);
            // Joined by alternation so words can be split straight out of a paragraph when
            // sentence boundaries need not be counted.
            Regex wordsAndSentencesDelimeter = new Regex(config_.SentenceRegDelimeter + "|" + config_.WordRegDelimeter);
            Regex wordDelimeter = new Regex(config_.WordRegDelimeter);
            Regex sentenceDelimeter = new Regex(config_.SentenceRegDelimeter);
            LinkedList<LinkedList<string>> listOfListOfWords = new LinkedList<LinkedList<string>>();
            int paragraphCount = 0;
            int sentenceCount = 0;
            LinkedList<int> sentencesInParagraphs = new LinkedList<int>();
            int wordCount = 0;
            // Counting sentences needs sentence boundaries, so this branch splits three levels
            // deep. The else branch handles paragraph and word counting.
            if (config_.Unit == FingerPrintUnit.Sentence)
            {
                foreach (string p in paragraphDelimeter.Split(text))
                {
                    LinkedList<string> sentenceWordsList = new LinkedList<string>();
                    int sentencesInParagraph = 0;
                    // Regex.Split includes captured delimiter text among its results, so pieces
                    // matching the delimiter are dropped along with empty ones; the same check
                    // recurs at every split below.
                    if (!paragraphDelimeter.IsMatch(p) && p.Length > 0)
                    {
                        foreach (string s in sentenceDelimeter.Split(p))
                        {
                            if (!sentenceDelimeter.IsMatch(s) && s.Length > 0)
                            {
                                int wordsInSentence = 0;
                                foreach (string w in wordDelimeter.Split(s))
                                {
                                    if (!wordDelimeter.IsMatch(w) && VerifyWord_(w))
                                    {
                                        sentenceWordsList.AddLast(w);
                                        wordsInSentence++;
                                    }
                                }
                                // A sentence with fewer than MinimumNumberOfWordsInOneUnit words
                                // is undone by removing exactly the words it just appended from
                                // the end of the paragraph's list, which leaves earlier sentences
                                // intact.
                                if (wordsInSentence < config_.MinimumNumberOfWordsInOneUnit)
                                {
                                    for (int i = 0; i < wordsInSentence; i++)
                                    {
                                        sentenceWordsList.RemoveLast();
                                    }
                                }
                                else
                                {
                                    sentenceCount++;
                                    sentencesInParagraph++;
                                }
                            }
                        }
                        // The paragraph is queued even when none of its sentences qualified, with
                        // a sentence count of 0, so it still takes a slot in the step-size removal
                        // below.
                        listOfListOfWords.AddLast(sentenceWordsList);
                        sentencesInParagraphs.AddLast(sentencesInParagraph);
                        // sentencesInParagraphs runs parallel to listOfListOfWords, so each
                        // removed paragraph's sentences are subtracted. Example with NumberOfUnits
                        // 3 and StepSizeInRoundToUnits 1: paragraphs with 2 and 2 sentences give a
                        // count of 4 and one signature over both. The first paragraph is then
                        // removed, dropping the count to 2 and ending the loop.
                        while (sentenceCount >= config_.NumberOfUnits)
                        {
                            GenerateSignature_(listOfListOfWords);
                            for (int i = 0; i < config_.StepSizeInRoundToUnits && listOfListOfWords.Count > 0; i++)
                            {
                                listOfListOfWords.RemoveFirst();
                                sentenceCount -= sentencesInParagraphs.First.Value;
                                sentencesInParagraphs.RemoveFirst();
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (string p in paragraphDelimeter.Split(text))
                {
                    if (!paragraphDelimeter.IsMatch(p) && p.Length > 0)
                    {
                        LinkedList<string> wordsList = new LinkedList<string>();
                        foreach (string word in wordsAndSentencesDelimeter.Split(p))
                        {
                            if (!wordsAndSentencesDelimeter.IsMatch(word) && VerifyWord_(word))
                            {
                                wordsList.AddLast(word);
                            }
                        }
                        // A paragraph with too few qualifying words is skipped entirely and not
                        // counted.
                        if (wordsList.Count >= config_.MinimumNumberOfWordsInOneUnit)
                        {
                            listOfListOfWords.AddLast(wordsList);
                            if (config_.Unit == FingerPrintUnit.Paragraph)
                            {
                                // Example with NumberOfUnits 3 and step 1: paragraphs 1 to 3 give
                                // a signature, then paragraph 1 is dropped and the count becomes
                                // 2. Paragraph 4 then yields a signature over paragraphs 2 to 4.
                                if (++paragraphCount >= config_.NumberOfUnits)
                                {
                                    GenerateSignature_(listOfListOfWords);
                                    for (int i = 0; i < config_.StepSizeInRoundToUnits && listOfListOfWords.Count > 0; i++)
                                    {
                                        listOfListOfWords.RemoveFirst();
                                    }
                                    paragraphCount -= config_.StepSizeInRoundToUnits;
                                }
                            }
                            else if (config_.Unit == FingerPrintUnit.Word)
                            {
                                wordCount += wordsList.Count;
                                // Words are counted, but removal is by whole paragraphs. With
                                // NumberOfUnits 50 and step 1, paragraphs of 30 and 30 words give
                                // 60 and one signature over both; the first paragraph is then
                                // dropped, leaving 30. The loop repeats while the remaining
                                // paragraphs still hold enough words.
                                while (wordCount >= config_.NumberOfUnits)
                                {
                                    GenerateSignature_(listOfListOfWords);
                                    for (int i = 0; i < config_.StepSizeInRoundToUnits && listOfListOfWords.Count > 0; i++)
                                    {
                                        LinkedList<string> tmp = listOfListOfWords.First.Value;
                                        wordCount -= tmp.Count;
                                        listOfListOfWords.RemoveFirst();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rounds windows to sentences. Paragraph and sentence delimiters are merged, so a
        /// paragraph break simply ends a sentence and paragraphs are not tracked.
        /// </summary>
        private void SententceFigerprinter_(string text)
        {
            string delimeter = config_.ParagraphRegDelimeter + "|" + config_.SentenceRegDelimeter;
            Regex paragraphAndSentenceDelimeter = new Regex(delimeter);
            Regex wordDelimeter = new Regex(config_.WordRegDelimeter);
            LinkedList<LinkedList<string>> listOfListOfWords = new LinkedList<LinkedList<string>>();
            int sentenceCounter = 0;
            int wordCount = 0;
            foreach (string s in paragraphAndSentenceDelimeter.Split(text))
            {
                if (!paragraphAndSentenceDelimeter.IsMatch(s) && s.Length > 0)
                {
                    LinkedList<string> wordList = new LinkedList<string>();
                    foreach (string word in wordDelimeter.Split(s))
                    {
                        if (!wordDelimeter.IsMatch(word) && VerifyWord_(word))
                        {
                            wordList.AddLast(word);
                        }
                    }
                    // A sentence with fewer than MinimumNumberOfWordsInOneUnit words is skipped
                    // and never counted.
                    if (wordList.Count >= config_.MinimumNumberOfWordsInOneUnit)
                    {
                        listOfListOfWords.AddLast(wordList);
                        if (config_.Unit == FingerPrintUnit.Sentence)
                        {
                            // With NumberOfUnits 3 and step 1, sentences 1 to 3 give a signature
                            // and sentence 1 is dropped. Each further sentence then yields a
                            // signature over the last three.
                            if (++sentenceCounter >= config_.NumberOfUnits)
                            {
                                GenerateSignature_(listOfListOfWords);
                                for (int i = 0; i < config_.StepSizeInRoundToUnits && listOfListOfWords.Count > 0; i++)
                                {
                                    listOfListOfWords.RemoveFirst();
                                }
                                sentenceCounter -= config_.StepSizeInRoundToUnits;
                            }
                        }
                        else if (config_.Unit == FingerPrintUnit.Word)
                        {
                            wordCount += wordList.Count;
                            // Word counting here drops whole sentences from the front, subtracting
                            // each one's word count, and repeats while enough words remain.
                            while (wordCount >= config_.NumberOfUnits)
                            {
                                GenerateSignature_(listOfListOfWords);
                                for (int i = 0; i < config_.StepSizeInRoundToUnits && listOfListOfWords.Count > 0; i++)
                                {
                                    LinkedList<string> tmp = listOfListOfWords.First.Value;
                                    wordCount -= tmp.Count;
                                    listOfListOfWords.RemoveFirst();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rounds to single words. All three delimiters are merged, so the text becomes one stream
        /// of words regardless of sentence or paragraph breaks.
        /// </summary>
        private void WordFingerprinter_(string text)
        {
            string delimeter = config_.ParagraphRegDelimeter + "|" + config_.SentenceRegDelimeter + "|" + config_.WordRegDelimeter;
            Regex pargraphSentenceAndWordDelimeter = new Regex(delimeter);
            int counter = 0;
            LinkedList<string> listOfWords = new LinkedList<string>();
            foreach (string word in pargraphSentenceAndWordDelimeter.Split(text))
            {
                if (!pargraphSentenceAndWordDelimeter.IsMatch(word) && VerifyWord_(word))
                {
                    listOfWords.AddLast(word);
                    // With NumberOfUnits 5 and step 2, words 1 to 5 are signed, then words 1 and 2
                    // are dropped, leaving a counter of 3. Words 6 and 7 bring the counter back to
                    // 5, giving a signature over words 3 to 7.
                    if (++counter == config_.NumberOfUnits)
                    {
                        GenerateSignature_(listOfWords);
                        for (int i = 0; i < config_.StepSizeInRoundToUnits && listOfWords.Count > 0; i++)
                        {
                            listOfWords.RemoveFirst();
                        }
                        counter -= config_.StepSizeInRoundToUnits;
                    }
                }
            }
        }
    }
}
