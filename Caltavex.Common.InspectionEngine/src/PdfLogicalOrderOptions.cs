namespace Caltavex.Common.Wrappers
{
    /// <summary>The document filter's PDF text order setting (its PDFLogicalOrder flag).</summary>
    public enum PdfLogicalOrderOptions
    {
        /// <summary>Text in the order it is drawn on the page, which keeps right-to-left words whole.</summary>
        LogicalOrderExtractText = 2
    }
}
