using System.Collections.Generic;

namespace Caltavex.Utils.TextExtraction
{
    /// <summary>A match that the matchers of this namespace return.</summary>
    internal class Match : IMatch
    {
        private readonly string text_;

        public Match(ICollection<IPattern> patterns, string text, int globalIndex, int length)
        {
            Patterns = patterns;
            text_ = text;
            GlobalIndex = globalIndex;
            Length = length;
        }

        public ICollection<IPattern> Patterns { get; private set; }

        public int Length { get; private set; }

        public int GlobalIndex { get; private set; }

        public override string ToString()
        {
            return text_;
        }
    }
}
