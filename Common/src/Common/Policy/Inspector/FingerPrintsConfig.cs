/*
 * Reads fingerprinting settings from an XML policy document. The constructors keep the document,
 * and InitXmlElements_ looks up eight named children of its root once, caching them in fields.
 * Each property then reads one attribute, or for ValuelessWords the child nodes, from one cached
 * element on every read. A missing attribute becomes a default; any other value goes through
 * Int32.Parse or Enum.Parse, so a malformed value throws when the property is read, not at
 * construction. ToXml and ToString expose the same document instance the properties read.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;

using Caltavex.Utils;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy.Inspector
{
    public class FingerPrintsConfig
    {
        #region Defaults

        /// <summary>
        /// A default applies only when the attribute is absent; an attribute that is present but
        /// empty or non-numeric reaches Int32.Parse and throws instead of falling back.
        /// </summary>
        public const int DefaultWindowSize = 1;
        public const int DefaultStepSizeInRoundToUnits = 1;
        public const int DefaultMinimumNumberOfWordsInOneUnit = 1;
        public const int DefaultMinimumNumberOfWordsInSignature = 1;
        public const int DefaultMaxScanPaths = 5;
        public const int DefaultMaxParallelScans = 3; // scheduled scans
        public const int DefaultMinWeight = 1;
        public const int DefaultTrivialLimit = 20;
        public const int DefaultBatchSize = 500;    // approximately the minimal batch size of all device fingerprinting algorithms
        /// <summary>
        /// Used when RegularExceptions has no word attribute; as a regex it matches a run of
        /// spaces, commas, semicolons, tabs or colons, or the end of input, so "a, b" splits
        /// between a and b.
        /// </summary>
        public const string DefaultWordRegDelimeter = "([\\ \\,\\;\\t\\:]+)|$";
        public const string DefaultParagraphRegDelimeter = "([\\.\\?\\!]\\ ?[\\r\\n]+[\\t\\ ]*)|([\\r\\n]{2,}[\\t\\ ]*)|([\\.\\?\\!\\;]$)";
        /// <summary>
        /// Unlike the paragraph pattern, this ends with a bare $ alternative, so a last sentence
        /// with no closing punctuation still gets a delimiter match at end of input.
        /// </summary>
        public const string DefaultSentenceRegDelimeter = "([\\.\\?\\!\\;][\\ \\t])|(\\t+)|([\\.\\?\\!\\;]$)|$";
        #endregion

        #region xml FingerPrintsConfig consts
        /// <summary>
        /// xml FingerPrintsConfig consts
        /// </summary>
        public abstract class Xml
        {
            /// <summary>
            /// Tag names are looked up among the root's children in InitXmlElements_, and attribute
            /// names are read from those elements by the properties; XML names match
            /// case-sensitively, so a spelling such as minimumNumberOfWordsinOneUnit must appear in
            /// the document exactly as written here.
            /// </summary>
            public const string TAG_UNITS = "Units";
            public const string TAG_ROUND_TO_UNITS = "RoundToUnits";
            public const string TAG_HASH_ALGORITHM = "HashAlgorithm";
            public const string TAG_WORDS_TO_IGNORE = "WordsToIgnore";
            public const string TAG_ELEMENTS_SIZE_IN_WORDS = "ElementsSizeInWords";
            public const string TAG_REGULAR_EXCEPTIONS = "RegularExceptions";
            public const string TAG_UI_CONFIG = "UI";
            public const string TAG_ENFORCEMENT = "Enforcement";
            public const string ATTR_NAME = "name";
            public const string ATTR_WINDOW_SIZE = "windowSize";
            public const string ATTR_STEP_SIZE = "stepSize";
            public const string ATTR_MIN_NUM_WORDS_IN_UNIT = "minimumNumberOfWordsinOneUnit";
            public const string ATTR_MIN_NUM_WORDS_IN_SIGNATURE = "minimumNumberOfWordsInSignature";
            public const string ATTR_FILE_NAME = "fileName";
            public const string ATTR_WORD = "word";
            public const string ATTR_SENTENCE = "sentence";
            public const string ATTR_PARAGRAPH = "paragraph";
            /// <summary>
            /// maxpaths
            /// </summary>
            public const string ATTR_MAX_SCAN_PATHS = "maxpaths";

            /// <summary>
            /// <seealso cref="DefaultMaxParallelScans"/>
            /// </summary>
            public const string ATTR_MAX_PARALLEL_SCANS = "maxthreads";
            /// <summary>
            /// minWeight is read from the Enforcement element, while trivialThreshold and
            /// batchSize, like maxpaths and maxthreads, are read from the UI element.
            /// </summary>
            public const string ATTR_MIN_WEIGHT = "minWeight";
            public const string ATTR_TRIVIAL_THRESHOLD = "trivialThreshold";
            public const string ATTR_BATCH_SIZE = "batchSize";
        }
        #endregion

        private System.Xml.XmlDocument configXml_;
        private XmlElement rootElement_;
        /// <summary>
        /// Set once by InitXmlElements_; if a caller later replaces one of these elements in the
        /// document, the properties go on reading the old detached node.
        /// </summary>
        private XmlElement unitsElement_;
        private XmlElement roundToUnitsElement_;
        private XmlElement hashAlgElement_;
        private XmlElement wordsToIgnoreElement_;
        private XmlElement elementsSizeInWordsElement_;
        private XmlElement regularExceptionsElement_;
        private XmlElement uiConfigElement_;
        private XmlElement enforcementConfigElement_;

        /// <summary>
        /// Parses the fragment with XmlUtils.LoadXml and then chains to the document constructor,
        /// so both construction paths end in InitXmlElements_.
        /// </summary>
        public FingerPrintsConfig(string configXmlFragment) : this (XmlUtils.LoadXml(configXmlFragment, true))
        {
        }

        /// <summary>
        /// Names that resolve to the SHA-256 factory; List.Contains compares ordinally, so
        /// "sha-256" in different case misses this list and goes to HashAlgorithm.Create instead.
        /// </summary>
        private List<string> Sha256Aliases = new List<string>(new string[] {
            "SHA256Managed",
            "SHA-256",
            "System.Security.Cryptography.SHA256"
        });

        public FingerPrintsConfig(System.Xml.XmlDocument configXml)
        {
            configXml_ = configXml;
            InitXmlElements_();
        }

        #region Properties

        public FingerPrintUnit Unit
        {
            get
            {
                // A missing name gives Paragraph; otherwise Enum.Parse matches case-sensitively,
                // so name="Sentence" gives Sentence while name="sentence" throws
                // ArgumentException.
                string unitString = XmlUtils.GetAttributeValue(unitsElement_, Xml.ATTR_NAME, false);
                return (unitString == null) ? FingerPrintUnit.Paragraph : (FingerPrintUnit)Enum.Parse(typeof(FingerPrintUnit), unitString);
            }
        }

        public int NumberOfUnits
        {
            get
            {
                string NumberOfUnits = XmlUtils.GetAttributeValue(unitsElement_, Xml.ATTR_WINDOW_SIZE, false);
                return (NumberOfUnits == null) ? DefaultWindowSize : Int32.Parse(NumberOfUnits);
            }
        }

        public FingerPrintUnit RoundToUnit
        {
            get
            {
                string roundToUnitString = XmlUtils.GetAttributeValue(roundToUnitsElement_, Xml.ATTR_NAME, false);
                // The default differs from Unit: a missing name gives Sentence. Passing false
                // keeps the parse case-sensitive, as in Unit.
                return (roundToUnitString == null) ? FingerPrintUnit.Sentence : (FingerPrintUnit)Enum.Parse(typeof(FingerPrintUnit), roundToUnitString, false);
            }
        }

        public int StepSizeInRoundToUnits
        {
            get
            {
                string StepSizeInRoundToUnits = XmlUtils.GetAttributeValue(roundToUnitsElement_, Xml.ATTR_STEP_SIZE, false);
                return (StepSizeInRoundToUnits == null) ? DefaultStepSizeInRoundToUnits : Int32.Parse(StepSizeInRoundToUnits);
            }
        }

        public int MinimumNumberOfWordsInOneUnit
        {
            get
            {
                string MinimumNumberOfWordsInOneUnit = XmlUtils.GetAttributeValue(elementsSizeInWordsElement_, Xml.ATTR_MIN_NUM_WORDS_IN_UNIT, false);
                return (MinimumNumberOfWordsInOneUnit == null) ? DefaultMinimumNumberOfWordsInOneUnit : Int32.Parse(MinimumNumberOfWordsInOneUnit);
            }
        }

        public int MinimumNumberOfWordsInSignature
        {
            get
            {
                string MinimumNumberOfWordsInSignature = XmlUtils.GetAttributeValue(elementsSizeInWordsElement_, Xml.ATTR_MIN_NUM_WORDS_IN_SIGNATURE, false);
                return (MinimumNumberOfWordsInSignature == null) ? DefaultMinimumNumberOfWordsInSignature : Int32.Parse(MinimumNumberOfWordsInSignature);
            }
        }

        /// <summary>
        /// The result is obtained afresh on every read and not cached here. An absent name and
        /// every alias take the same factory path; any other name goes to the framework's
        /// HashAlgorithm.Create name lookup.
        /// </summary>
        public System.Security.Cryptography.HashAlgorithm HashFunc
        {
            get
            {
                string hashFunc = XmlUtils.GetAttributeValue(hashAlgElement_, Xml.ATTR_NAME, false);
                if (hashFunc == null)
                {
                    return Caltavex.Utils.Crypto.SHA256CryptoServiceFactory.GetSHA256Implementation();
                }
                else if (Sha256Aliases.Contains(hashFunc))
                {
                    return Caltavex.Utils.Crypto.SHA256CryptoServiceFactory.GetSHA256Implementation();
                }
                else
                {
                    return System.Security.Cryptography.HashAlgorithm.Create(hashFunc);
                }
            }
        }

        public string WordRegDelimeter
        {
            get
            {
                // The attribute text is returned as-is, neither compiled nor checked, so an
                // invalid pattern fails only where a caller builds a Regex from it.
                string WordRegDelimeterStr = XmlUtils.GetAttributeValue(regularExceptionsElement_, Xml.ATTR_WORD, false);
                return (WordRegDelimeterStr == null) ? DefaultWordRegDelimeter : WordRegDelimeterStr;
            }
        }
        public string SentenceRegDelimeter
        {
            get
            {
                string SentenceRegDelimeterStr = XmlUtils.GetAttributeValue(regularExceptionsElement_, Xml.ATTR_SENTENCE, false);
                return (SentenceRegDelimeterStr == null) ? DefaultSentenceRegDelimeter : SentenceRegDelimeterStr;
            }
        }
        public string ParagraphRegDelimeter
        {
            get
            {
                string ParagraphRegDelimeterStr = XmlUtils.GetAttributeValue(regularExceptionsElement_, Xml.ATTR_PARAGRAPH, false);
                return (ParagraphRegDelimeterStr == null) ? DefaultParagraphRegDelimeter : ParagraphRegDelimeterStr;
            }
        }

        public IDictionary<string, string> ValuelessWords
        {
            get
            {
                // The dictionary is rebuilt on every read and used as a set keyed and valued by
                // each child's InnerText. The indexer makes a repeated word collapse into one
                // entry instead of throwing, and every child node, not only elements, contributes.
                Dictionary<string, string> valuelessWords = new Dictionary<string, string>();
                foreach (XmlNode letterNode in wordsToIgnoreElement_.ChildNodes)
                {
                    valuelessWords[letterNode.InnerText] = letterNode.InnerText;
                }
                return valuelessWords;
            }
        }

        public bool IsRecursive
        {
            get
            {
                return true; // this is not configurable
            }
        }

        public bool IsExtractEmbedded
        {
            get
            {
                return true; // this is not configurable
            }
        }

        public int MinWeight
        {
            get
            {
                // Falls back by formatting the default and parsing it again, so a missing
                // minWeight gives 1, the same result the null checks in the other properties
                // produce.
                return Int32.Parse(XmlUtils.GetAttributeValue(enforcementConfigElement_, Xml.ATTR_MIN_WEIGHT, false) ?? DefaultMinWeight.ToString());
            }
        }

        public int TrivialThreshold
        {
            get
            {
                string trivialThreshold = XmlUtils.GetAttributeValue(uiConfigElement_, Xml.ATTR_TRIVIAL_THRESHOLD, false);
                return (trivialThreshold == null) ? DefaultTrivialLimit : Int32.Parse(trivialThreshold);
            }
        }

        public int BatchSize
        {
            get
            {
                string BatchSizeVal = XmlUtils.GetAttributeValue(uiConfigElement_, Xml.ATTR_BATCH_SIZE, false);
                return (BatchSizeVal == null) ? DefaultBatchSize : Int32.Parse(BatchSizeVal);
            }
        }

        public int MaximumScanPaths
        {
            get
            {
                string MaximumScanPathsVal = XmlUtils.GetAttributeValue(uiConfigElement_, Xml.ATTR_MAX_SCAN_PATHS, false);
                return (MaximumScanPathsVal == null) ? DefaultMaxScanPaths : Int32.Parse(MaximumScanPathsVal);
            }
        }

        public int MaximumParallelScans
        {
            get
            {
                string MaximumParallelScansVal = XmlUtils.GetAttributeValue(uiConfigElement_, Xml.ATTR_MAX_PARALLEL_SCANS, false);
                return (MaximumParallelScansVal == null) ? DefaultMaxParallelScans : Int32.Parse(MaximumParallelScansVal);
            }
        }


        #endregion

        #region Methods


        /// <summary>
        /// Returns the live document, not a copy; attribute edits made through it are seen by later
        /// property reads.
        /// </summary>
        public System.Xml.XmlDocument ToXml()
        {
            return configXml_;
        }

        /// <summary>
        /// Serializes the root element of that same document; the parameterless override passes
        /// false.
        /// </summary>
        public virtual string ToString(bool indent)
        {
            return XmlUtils.ToString(ToXml().DocumentElement, indent);
        }

        public override string ToString()
        {
            return this.ToString(false /*indent*/);
        }

        /// <summary>
        /// Takes the first child of the root for each tag, passing true, labelled shouldFail, to
        /// each lookup. It must run after configXml_ is set, and every property relies on these
        /// fields being filled.
        /// </summary>
        private void InitXmlElements_()
        {
            rootElement_ = configXml_.DocumentElement;
            unitsElement_ = XmlUtils.GetFirstMatchingChildXmlElement(rootElement_, Xml.TAG_UNITS, true /*shouldFail*/);
            roundToUnitsElement_ = XmlUtils.GetFirstMatchingChildXmlElement(rootElement_, Xml.TAG_ROUND_TO_UNITS, true);
            hashAlgElement_ = XmlUtils.GetFirstMatchingChildXmlElement(rootElement_, Xml.TAG_HASH_ALGORITHM, true);
            wordsToIgnoreElement_ = XmlUtils.GetFirstMatchingChildXmlElement(rootElement_, Xml.TAG_WORDS_TO_IGNORE, true);
            elementsSizeInWordsElement_ = XmlUtils.GetFirstMatchingChildXmlElement(rootElement_, Xml.TAG_ELEMENTS_SIZE_IN_WORDS, true);
            regularExceptionsElement_ = XmlUtils.GetFirstMatchingChildXmlElement(rootElement_, Xml.TAG_REGULAR_EXCEPTIONS, true);
            uiConfigElement_ = XmlUtils.GetFirstMatchingChildXmlElement(rootElement_, Xml.TAG_UI_CONFIG, true);
            enforcementConfigElement_ = XmlUtils.GetFirstMatchingChildXmlElement(rootElement_, Xml.TAG_ENFORCEMENT, true);
        }



        #endregion
    }
}
