using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Caltavex.Common.Events.Inspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.TextExtraction;
using Xunit;

namespace Caltavex.Tests
{
    public class SearchTests
    {
        private static RawInfo Text(string text, int id)
        {
            Context.IDGenerator ids = new Context.IDGenerator();
            Context context = new Context().Clone(ids);
            for (int i = 1; i < id; i++)
            {
                context = context.Clone(ids);
            }
            return new RawInfo(null, text, context);
        }

        private static TokenPatternData Pattern(string pattern, long itemId, int weight)
        {
            return new TokenPatternData(pattern, itemId, weight.ToString(), 100, 200);
        }

        [Fact]
        public void KeywordsAreFoundAsWholeWordsWithTheirLocations()
        {
            RawInfo item = Text("Top  Secret plan: the top-secret file, no secretary.", 3);
            TokenPatternData phrase = Pattern("top secret", 1, 5);
            TokenPatternData word = Pattern("secret", 2, 1);

            IList<MatchedItem> found = new SpKeyword().Search(new[] { item }, new IPattern[] { phrase, word });

            // one item a pattern and matched text; both spellings of the phrase, each once
            MatchedItem first = found.Single(m => m.Pattern == phrase && m.Lexem == "Top  Secret");
            Assert.Equal(new[] { 0 }, first.Locations.ToArray());
            Assert.Equal(11, first.Length);
            MatchedItem second = found.Single(m => m.Pattern == phrase && m.Lexem == "top-secret");
            Assert.Equal(new[] { 22 }, second.Locations.ToArray());
            Assert.Equal(item.Context.Id, second.DataItemId);
            // the single word inside both phrases, matched case-insensitively, but not inside "secretary"
            Assert.Equal(2, found.Count(m => m.Pattern == word));
            Assert.DoesNotContain(found, m => m.Lexem.StartsWith("secretary"));
        }

        [Fact]
        public void KeywordsAreFoundInTextFiles()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "first line\r\nconfidential report", Encoding.Unicode);
            RawBytes textFile = new RawBytes(path, null, false, true) { Encoding = Encoding.Unicode };
            RawInfo item = Text(null, 1);
            item.TextBytesList = new List<RawBytes> { textFile };

            MatchedItem found = Assert.Single(new SpKeyword().Search(new[] { item }, new IPattern[] { Pattern("CONFIDENTIAL", 7, 2) }));

            Assert.Equal("confidential", found.Lexem);
            Assert.Equal(new[] { 12 }, found.Locations.ToArray());
            item.Dispose();
        }

        [Fact]
        public void NumericPatternsMatchWholeNumbersAcrossSeparators()
        {
            RawInfo item = Text("card 4111-1111-1111-1111, account 12345678901234567, 5500 0055 5555 5559x, 4111111111111111.", 1);
            TokenPatternData card = Pattern(@"\d{4}[- ]?\d{4}[- ]?\d{4}[- ]?\d{4}", 1, 10);

            IList<MatchedItem> found = new SpNumericPattern().Search(new[] { item }, new IPattern[] { card });

            // 17 digits are no card; a number glued to a letter is no number
            Assert.Equal(new[] { "4111-1111-1111-1111", "4111111111111111" }, found.Select(m => m.Lexem).ToArray());
            Assert.Equal(new[] { 5 }, found[0].Locations.ToArray());
            Assert.Equal(10, found[0].Weight);
        }

        [Fact]
        public void NumericPatternsAreFoundInTheTextFilesAfterOneWithNoPath()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "card 4111 1111 1111 1111", Encoding.Unicode);
            RawInfo item = Text(null, 1);
            item.TextBytesList = new List<RawBytes> { new RawBytes(new byte[0], null), new RawBytes(path, null, false, true) { Encoding = Encoding.Unicode } };

            MatchedItem found = Assert.Single(new SpNumericPattern().Search(new[] { item }, new IPattern[] { Pattern(@"\d{4}[- ]?\d{4}[- ]?\d{4}[- ]?\d{4}", 1, 10) }));

            Assert.Equal("4111 1111 1111 1111", found.Lexem);
            item.Dispose();
        }

        [Fact]
        public void RegularExpressionPatternsReportEveryMatch()
        {
            RawInfo item = Text("passports AB123456 and cd654321, XY12345", 1);

            IList<MatchedItem> found = new SpPattern().Search(new[] { item, Text(string.Empty, 2) }, new IPattern[] { Pattern("[A-Z]{2}[0-9]{6}", 3, 1) });

            MatchedItem passport = Assert.Single(found);
            Assert.Equal("AB123456", passport.Lexem);
            Assert.Equal(new[] { 10 }, passport.Locations.ToArray());
        }
    }
}
