/*
 * Finds text segments whose fingerprints match known hash patterns. The first Search builds the
 * fingerprint config from the instruction's arguments and creates a scanner. The scanner's
 * NewFingerprint event records each reported signature as a hex string. For each segment, Search
 * runs the scanner, then looks up the recorded hashes among the registered patterns and gathers
 * their comma-separated paths into at most one MatchedItem. Config, scanner and registered
 * patterns persist across calls, while recorded hashes and paths are cleared per segment.
 */
using System.Collections.Generic;
using System.Text;
using Caltavex.Utils.TextExtraction;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Events.Inspector;

namespace Caltavex
{
    public class SpFingerprints
    {
        private FingerPrintsConfig fpConfig_;
        private FingerPrinter scanner_;
        private readonly Dictionary<string, TokenPatternData> paths_;
        private readonly Dictionary<string, bool> hashesToCheck_;
        private readonly Dictionary<string, IPattern> fingerPrints_;

        public SpFingerprints()
        {
            fpConfig_ = null;
            scanner_ = null;
            paths_ = new Dictionary<string, TokenPatternData>();
            hashesToCheck_ = new Dictionary<string, bool>();
            fingerPrints_ = new Dictionary<string, IPattern>();
        }

        public IList<MatchedItem> Search(RawInfo[] arrRi, SearchInstruction si, IEnumerable<IPattern> hashes)
        {
            List<MatchedItem> ret = new List<MatchedItem>();

            //Read search provider's args
            if (this.fpConfig_ == null)
            {
                IList<string> srcFiles;
                // Built only once, so search arguments on later calls are ignored.
                this.fpConfig_ = DlpPolicyUtils.ReadSearchProviderArgsFromFingerPrintsRule(si.SearchArgsText, out srcFiles);

                this.scanner_ = new FingerPrinter(this.fpConfig_);
                this.scanner_.NewFingerprint += NewFingerprintFound_;
            }
            foreach (IPattern pat in hashes)
            {
                // Patterns accumulate across calls, and a later pattern with the same Pattern
                // string replaces the earlier one.
                fingerPrints_[pat.Pattern] = pat;
            }


            foreach (RawInfo ri in arrRi)
            {
                // in each segment, pass all text (don't break into lines)
                // note: we pass ALL TEXT (may be large) each time
                string text = ri.GetText();
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }

                // pass text to scanner; new fingerprints are reported through the NewFingerprint event
                scanner_.InspectText(text);

                // Hashes reported during InspectText are checked here, and hashes with no
                // registered pattern are skipped.
                foreach (string hashToCheck in hashesToCheck_.Keys)
                {
                    IPattern pat;
                    if (fingerPrints_.TryGetValue(hashToCheck, out pat))
                    {
                        TokenPatternData tpd = (TokenPatternData)pat;
                        // A PublicInfo of "a,b" adds paths "a" and "b". A path shared by two
                        // hashes keeps the pattern seen last.
                        string[] publicPath = tpd.PublicInfo.Split(new char[] { ',' });
                        foreach (string s in publicPath)
                        {
                            paths_[s] = tpd;
                        }
                    }
                }
                // Cleared so one segment's hashes are not matched against the next segment.
                hashesToCheck_.Clear();

                StringBuilder docId = new StringBuilder();
                TokenPatternData tokenPatternData = null;
                int fileIndex = 0;
                // For paths "a" and "b", docId becomes "a,b," and fileIndex 2, and
                // tokenPatternData ends as the last pair's value.
                foreach (KeyValuePair<string, TokenPatternData> pair in paths_)
                {
                    docId.Append(pair.Key);
                    docId.Append(",");
                    tokenPatternData = pair.Value;
                    fileIndex++;
                }

                if (tokenPatternData != null && docId.Length > 0)
                {
                    // The trailing comma is cut off, so the id above becomes "a,b".
                    MatchedItem match = new MatchedItem(tokenPatternData.ItemId, fileIndex, tokenPatternData, ri.Context.Id, docId.ToString(0, docId.Length - 1), 0, new int[1]);
                    ret.Add(match);
                }
                // Paths from this segment are dropped so each MatchedItem reflects its own segment
                // only.
                paths_.Clear();
            }

            return ret;
        }

        private void NewFingerprintFound_(object sender, byte[] signatureBytes)
        {
            // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF", the form
            // compared against pattern strings.
            StringBuilder tmp = new StringBuilder(signatureBytes.Length);
            foreach (byte by in signatureBytes)
            {
                tmp.Append(by.ToString("X2"));
            }
            // The dictionary serves as a set, so a repeated signature is recorded once.
            hashesToCheck_[tmp.ToString()] = true;
        }
    }
}
