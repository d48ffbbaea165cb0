/*
 * Wraps a docked Label in a user control that sets its own height to fit its text wrapped at the
 * label's width. Layout, font changes and text changes each recompute the height. The text is
 * split at line breaks, and each piece's wrapped row count is estimated word by word from measured
 * widths. That row count is multiplied by the height of one line, and the result is also stored as
 * both the preferred and the minimum size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class AutoHeightLabel : UserControl, IAdjustable, IProvideLayoutInformation
	{
		/// <summary>
		/// Treats Environment.NewLine or a bare "\n" as a line break.
		/// </summary>
		private static readonly Regex NEW_LINE_REGEX = new Regex("(" + Environment.NewLine + ")|(\n)",  RegexOptions.Compiled);
		/// <summary>
		/// One run of non-space characters plus the whitespace after it, so a row can be measured
		/// up to the end of any word.
		/// </summary>
		private static readonly Regex WORD_REGEX     = new Regex(@"\S+\s*", RegexOptions.Compiled);
		private const           string TEST_STRING   = "test";

		

		private Graphics graphics_;
		private Size preferredSize_;
		private System.Windows.Forms.Label innerLabel_;
		private readonly ToolTip toolTip_;

		public AutoHeightLabel()
		{
			InitializeComponent();

			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			toolTip_ = new ToolTip();

			// Reports the designer size until the first height calculation replaces it.
			preferredSize_ = Size;
		}


		[Browsable(true)]
		public override string Text
		{
			get
			{
				 return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}

		public string TooltipText
		{
			set
			{
				toolTip_.SetToolTip(innerLabel_, value);
			}
		}

		public BorderStyle BorderStyle
		{
			get
			{
				return innerLabel_.BorderStyle;
			}
			set
			{
				innerLabel_.BorderStyle = value;
			}
		}

		public Size PreferredSize
		{
			get
			{
				return preferredSize_;				
			}
		}

		public Size MinimumSize
		{
			get
			{
				return preferredSize_;				
			}
		}


		private Graphics Graphics_
		{
			get
			{
				// Created on first use from the inner label, reused after that, and disposed in
				// Dispose.
				return graphics_ ?? (graphics_ = innerLabel_.CreateGraphics());
			}
		}



		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			// Recomputing on every layout lets a change of width re-wrap the text.
			Height = CalculateHeight_(Text);
		}

		protected override void OnFontChanged(EventArgs e)
		{			
			base.OnFontChanged(e);
			// The font is copied to the inner label before measuring, because every measurement
			// uses innerLabel_.Font.
			innerLabel_.Font = Font;
			Height = CalculateHeight_(Text);
			
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Height = CalculateHeight_(Text);
			innerLabel_.Text = Text;

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (graphics_ != null)
				{
					graphics_.Dispose();
				}

				toolTip_.Dispose();
			}
			
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			innerLabel_ = new System.Windows.Forms.Label();
			SuspendLayout();

			innerLabel_.Dock = DockStyle.Fill;
			innerLabel_.Location = new Point(0, 0);
			innerLabel_.Name = "_innerLabel";
			innerLabel_.Size = new Size(256, 40);
			innerLabel_.TabIndex = 0;
						

			Controls.Add(innerLabel_);
			Name = "AutoHeightLabel";
			Size = new Size(256, 40);
			
			ResumeLayout(false);

		}


		#endregion


		private int CalculateHeight_(string text)
		{
			int rowNumber = 0;

			// Empty text gets one line's height, and preferredSize_ is left unchanged on this
			// path.
			if (String.IsNullOrEmpty(text))
			{
				return GetFontHeight_();
			}
		
			int start = 0;

			// Each piece before a break adds its rows, so "a\nb" gives 2 rows and a blank line
			// between two breaks still counts as 1. Text ending in a break adds no row after it.
			foreach (Match mach in NEW_LINE_REGEX.Matches(text))
			{
				rowNumber += GetRowNumber_(text.Substring(start, mach.Index - start));
				start = mach.Index + mach.Length;
			}

			if (start < text.Length)
			{
				rowNumber += GetRowNumber_(text.Substring(start));
			}

			// For example, 3 rows with a line height of 15 gives 45.
			int height = rowNumber * GetFontHeight_();
			preferredSize_ = new Size(Width, height);
			return height;
		}



		private int GetRowNumber_(string text)
		{
			int rowNumber = 1;

			if ( String.IsNullOrEmpty(text))
			{
				return rowNumber;
			}

			int start = 0;			
			
			foreach (Match match in WORD_REGEX.Matches(text))
			{	
				// Measures from the start of the current row through this word. If that overflows
				// the width and the word fits alone, ceil(textWidth/width)-1 rows are added and
				// the word starts the next row. For example, width 100 and a row of 130 add 1 row.
				int textWidth = GetTextWidth_(text.Substring(start, match.Index + match.Length - start));				

				if (textWidth > innerLabel_.Width)
				{					
					int matchWidth = GetTextWidth_(match.Groups[0].Value);

					if (matchWidth > innerLabel_.Width)
					{					
						// A word wider than the label adds its own rows, and the next row starts
						// after it; a 250-wide word at width 100 adds 3.
						rowNumber += (int) Math.Ceiling( (double) matchWidth/ (double)innerLabel_.Width);
						start = match.Index + match.Length;
					}
					else
					{
						rowNumber += (int) Math.Ceiling( (double) textWidth /(double) innerLabel_.Width) - 1;
						start = match.Index;
					}
				}

				
			}

			return rowNumber;
		}



		private int GetFontHeight_()
		{
			// One line's height, measured from a fixed sample string in the label font.
			return (int) Math.Ceiling(Graphics_.MeasureString(TEST_STRING, innerLabel_.Font, innerLabel_.ClientSize.Width, new StringFormat(StringFormatFlags.MeasureTrailingSpaces)).Height);
		}



		private int GetTextWidth_(string text)
		{
			// An unlimited layout width measures the text as one unwrapped line, trailing spaces
			// included.
			return (int) Math.Ceiling(Graphics_.MeasureString(text, innerLabel_.Font, Int32.MaxValue, new StringFormat(StringFormatFlags.MeasureTrailingSpaces)).Width);
		}



		#region IAdjustable Members

		Size IAdjustable.Size
		{
			get
			{
				return Size;
			}

			set
			{
				Size = value;
			}
		}

		#endregion

	}
}
