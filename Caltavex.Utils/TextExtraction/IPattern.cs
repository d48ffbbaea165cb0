namespace Caltavex.Utils.TextExtraction
{
    /// <summary>A recognition pattern that text is searched with; a matched item records the one that found it.</summary>
    public interface IPattern
    {
        /// <summary>The text searched for: a keyword, a regular expression or a numeric pattern.</summary>
        string Pattern { get; }
    }
}
