using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.Layout
{
	/// <summary>
	/// Panel that reports designer-set minimum and preferred sizes to the Syncfusion layout
	/// managers, as a spacer or as the container of a nested layout. Until a minimum size is set,
	/// the minimum is the preferred size; until a preferred size is set, it is the panel's size.
	/// </summary>
	public class LayoutPanel : Panel, ILayoutInformation
	{
		private Size minSize_ = Size.Empty;
		private Size preferredSize_ = Size.Empty;
		private Xceed.UI.UIStyle uiStyle_ = Xceed.UI.UIStyle.System;

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public new Size MinimumSize
		{
			get { return minSize_.IsEmpty ? PreferredSize : minSize_; }
			set { minSize_ = value; }
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public new Size PreferredSize
		{
			get { return preferredSize_.IsEmpty ? Size : preferredSize_; }
			set { preferredSize_ = value; }
		}

		private Xceed.Editors.EnhancedBorderStyle borderStyle_ = Xceed.Editors.EnhancedBorderStyle.None;

		/// <summary>
		/// The panel's frame in the styles of the Xceed editors, drawn as the nearest WinForms
		/// border: none, a single line, or 3D for the others.
		/// </summary>
		[Browsable(true)]
		public new Xceed.Editors.EnhancedBorderStyle BorderStyle
		{
			get { return borderStyle_; }
			set
			{
				borderStyle_ = value;
				base.BorderStyle = value == Xceed.Editors.EnhancedBorderStyle.None ? System.Windows.Forms.BorderStyle.None
					: value == Xceed.Editors.EnhancedBorderStyle.FixedSingle ? System.Windows.Forms.BorderStyle.FixedSingle
					: System.Windows.Forms.BorderStyle.Fixed3D;
			}
		}

		/// <summary>
		/// The colour style of the panel, kept in step with the Xceed controls it holds.
		/// </summary>
		[Browsable(true)]
		public Xceed.UI.UIStyle UIStyle
		{
			get { return uiStyle_; }
			set { uiStyle_ = value; }
		}
	}
}
