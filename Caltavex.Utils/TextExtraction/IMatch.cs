using System.Collections.Generic;

namespace Caltavex.Utils.TextExtraction
{
    /// <summary>One place in the scanned text that one or more patterns matched.</summary>
    public interface IMatch
    {
        /// <summary>The patterns that matched here.</summary>
        ICollection<IPattern> Patterns { get; }

        /// <summary>The number of characters the match covers in the text.</summary>
        int Length { get; }

        /// <summary>The character offset of the match from the start of the scanned text.</summary>
        int GlobalIndex { get; }

        /// <summary>The matched text.</summary>
        string ToString();
    }
}
