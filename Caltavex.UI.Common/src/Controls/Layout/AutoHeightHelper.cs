/*
 * Wraps text to a pixel width and returns the height it will need. The height of one line comes
 * from measuring a sample string in the given font. Words are then measured one at a time as they
 * are added to the current line, and a line break is put in when the line would pass the width
 * less WidthFactor. The wrapped text is returned through multilineText, and the height is the
 * number of lines times the line height plus HeightFactor.
 */
namespace Caltavex.UI.Common.Controls.Layout
{
    using System;
    using System.Drawing;
    using System.Text;
    using System.Text.RegularExpressions;

    using Caltavex.UI.Common.Utils;
    
    /// <summary>
    /// Calculates the height of a given text so that it fits its width.
    /// </summary>
    class AutoHeightHelper
    {
        private static readonly int _DEFAULT_HEIGHT_FACTOR = 5;
        private static readonly int _DEFAULT_WIDTH_FACTOR = 5;
        private static readonly string _TEST_STRING = "Test";
        /// <summary>
        /// A match is a run of non-space characters plus the whitespace after it, so spacing and
        /// any line breaks already in the text stay with the word before them, and leading
        /// whitespace is dropped.
        /// </summary>
        private static readonly Regex _WORD_REGEX = new Regex(@"\S+\s*", RegexOptions.Compiled);
        private static readonly Regex _NEWLINE_REGEX = new Regex(Environment.NewLine, RegexOptions.Compiled);

        private int _heightFactor;
        private int _widthFactor;

        public AutoHeightHelper()
        {
            _heightFactor = _DEFAULT_HEIGHT_FACTOR;
            _widthFactor = _DEFAULT_WIDTH_FACTOR;
        }

        #region Properties

        public int HeightFactor
        {
            get { return _heightFactor; }
            set { _heightFactor = value; }
        }

        public int WidthFactor
        {
            get { return _widthFactor; }
            set { _widthFactor = value; }
        }

        #endregion

        #region Public Methods

        public int CalculatePreferredHeight(IntPtr handle, int width, string originalText, Font font,
            out string multilineText)
        {
            int preferredHeight = 0;
                
            RectangleF measurements;
            using (Graphics graphics = Graphics.FromHwnd(handle))
            {
                measurements = ControlUtils.MeasureDisplayStringWidth(graphics, _TEST_STRING, font);
            }
            // Every line is taken to be as tall as the sample string, rounded up.
            int singleLineHeight = (int)Math.Ceiling(measurements.Height);

            bool firstLine = true;

            MatchCollection matches = _WORD_REGEX.Matches(originalText);

            StringBuilder currentLine = new StringBuilder(string.Empty);
            StringBuilder resultText = new StringBuilder(string.Empty);

            foreach (Match match in matches)
            {				
                currentLine.Append(match.Value);

                using (Graphics graphics = Graphics.FromHwnd(handle))
                {
                    measurements = ControlUtils.MeasureDisplayStringWidth(graphics,
                                currentLine.ToString(), font);
                }

                // The line is measured with the new word already added, against the width minus
                // WidthFactor: a width of 100 leaves 95 pixels.
                if (width - _widthFactor < (int)Math.Ceiling(measurements.Width))
                {
                    // The first word never gets a break before it, even when it is wider than the
                    // limit by itself.
                    if(firstLine == false)
                    {
                        resultText.Append(Environment.NewLine);
                        // The new line starts with the word that overflowed.
                        currentLine = new StringBuilder(match.Value);
                    }
                    else
                    {
                        firstLine = false;
                    }
                }
                else if (firstLine == true)
                    firstLine = false;

                resultText.Append(match.Value);
            }

            multilineText = resultText.ToString();

            matches = _NEWLINE_REGEX.Matches(multilineText);
            // Line breaks in the result, added or original, are counted: two breaks with 13-pixel
            // lines and HeightFactor 5 give 3 * 13 + 5 = 44. Empty text gives one line.
            preferredHeight = (matches.Count + 1) * singleLineHeight;

            return preferredHeight + _heightFactor;
        }

        #endregion
    }
}
