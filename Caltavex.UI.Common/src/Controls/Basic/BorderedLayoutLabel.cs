/*
 * Draws a caption label between two thin horizontal line panels, stacked in a three-row grid-bag
 * layout: north line in row 0, label in row 1, south line in row 2. The setters for caption, line
 * visibility, font and auto-size snap the control's Size to MinimumSize and re-run layout. With
 * AutoSize on, the size comes from the label's width and the layout's height; otherwise it comes
 * from the manual sizes. The label's Resize handler copies its size into the layout, which feeds
 * that measurement.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Caltavex.UI.Common.Controls.Basic
{
	public class BorderedLayoutLabel : UserControl, Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation
	{
		private System.ComponentModel.IContainer components;

		private Syncfusion.Windows.Forms.Tools.GridBagLayout gridBagLayout1;
		private Panel _panelNorth;
		private Panel _panelSouth;
		private Label _text;
		// consts
		private const string LINES_VISIBILITY_CATEGORY = "LINES_VISIBILITY";
		// local vars
		private bool				_isMostLeft;
		/// <summary>
		/// Used as MinimumSize only while AutoSize is false; the constructor starts it at 50x20.
		/// </summary>
		private Size				_minSize;
		/// <summary>
		/// Returned as PreferredSize only while AutoSize is false; it starts equal to the minimum
		/// size.
		/// </summary>
		private Size				_prefSize;

		public BorderedLayoutLabel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Replaces the designer's MiddleCenter, so the setter also moves the layout anchor to
			// West.
			this.TextAlign = ContentAlignment.MiddleLeft;
			_minSize = new System.Drawing.Size(50,20);
			_prefSize = _minSize;
		}

		#region LAYOUT
		public System.Drawing.Size ManualModeMinSize
		{
			get 
			{
				return _minSize;
			}
			set
			{
				_minSize = value;
			}
		}

		public System.Drawing.Size ManualModePrefSize
		{
			get 
			{
				return _prefSize;
			}
			set 
			{
				_prefSize = value;
			}
		}
		#endregion LAYOUT

		#region BORDER

		[Category(LINES_VISIBILITY_CATEGORY)]
		[Description("true if this is the most left label in the panel")]
		[Browsable(true)]
		public bool IsMostLeftLabel
		{
			get 
			{
				return _isMostLeft;
			}
			set  
			{
				_isMostLeft = value;
				// 6 for the leftmost label, else 0; passed as the first Insets argument.
				int ystart = _isMostLeft?6:0;
				// Builds a fresh constraint instead of editing the existing one, so the anchor
				// goes back to West whatever TextAlign chose; set TextAlign after this property to
				// keep another anchor.
				gridBagLayout1.SetConstraints(_text, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0,1,1,1,0,1,Syncfusion.Windows.Forms.Tools.AnchorTypes.West,Syncfusion.Windows.Forms.Tools.FillType.Vertical,new Syncfusion.Windows.Forms.Tools.Insets(ystart,0,0,0),0,0,false));
			}
		}

		[Category(LINES_VISIBILITY_CATEGORY)]
		[Browsable(true)]
		[Description("Visibility status of the west white line")]
		public string Caption
		{
			get
			{
				return _text.Text;
			}
			set
			{
				_text.Text = value;
				// Under AutoSize, MinimumSize reads the label's width after the new text, so the
				// control fits the caption before layout runs.
				this.Size = this.MinimumSize;
				this.PerformLayout();
			}

		}

		[Browsable(true)]
		[Category(LINES_VISIBILITY_CATEGORY)]
		[Description("Visibility status of the north white line")]
		public bool NorthLineVisible
		{
			get
			{
				return _panelNorth.Visible;
			}
			set
			{
				_panelNorth.Visible = value;
				this.Size = this.MinimumSize;
				this.PerformLayout();
			}
		}

		[Browsable(true)]
		[Category(LINES_VISIBILITY_CATEGORY)]
		[Description("Visibility status of the white line")]
		public bool SouthLineVisible
		{
			get
			{
				return _panelSouth.Visible;
			}
			set
			{
				_panelSouth.Visible = value;
				this.Size = this.MinimumSize;
				this.PerformLayout();
			}
		}

		public ContentAlignment TextAlign
		{
			get
			{
				return _text.TextAlign;
			}
			set
			{
				_text.TextAlign = value;
				// Horizontal
				Syncfusion.Windows.Forms.Tools.GridBagConstraints gbc = gridBagLayout1.GetConstraints(_text);
				// Only the horizontal part of the alignment picks the anchor, e.g. TopRight and
				// BottomRight both give East; vertical placement is left to the label's own
				// TextAlign.
				switch (value)
				{
					case ContentAlignment.TopCenter:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.BottomCenter:
						gbc.Anchor = Syncfusion.Windows.Forms.Tools.AnchorTypes.Center;
						break;
					case ContentAlignment.TopLeft:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.BottomLeft:
						gbc.Anchor = Syncfusion.Windows.Forms.Tools.AnchorTypes.West;
						break;
					case ContentAlignment.TopRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.BottomRight:
						gbc.Anchor = Syncfusion.Windows.Forms.Tools.AnchorTypes.East;
						break;
				}
				gridBagLayout1.SetConstraints(_text, gbc);
				this.PerformLayout();
			}
		}
		#endregion BORDER

		#region SIZE
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public new bool AutoSize
		{
			get
			{
				return _text.AutoSize;
			}
			set
			{
				_text.AutoSize = value;
				this.Size = this.MinimumSize;
				this.PerformLayout();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
		public new Size MinimumSize
		{
			get
			{
				if (AutoSize)
				{

					// Width follows the label; height is the grid-bag minimum layout height plus
					// the layout's top and bottom margins.
					return new Size(_text.Width,gridBagLayout1.MinimumLayoutSize().Height+gridBagLayout1.TopMargin+gridBagLayout1.BottomMargin);
				}
				else
					return this._minSize;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
		public new Size PreferredSize
		{
			get
			{
				if (AutoSize)
				{
					// Same shape as MinimumSize but from the preferred layout height.
					return new Size(this._text.Width,gridBagLayout1.PreferredLayoutSize().Height+gridBagLayout1.TopMargin+gridBagLayout1.BottomMargin);
				}
				else
					return this._prefSize;
			}
		}
		#endregion SIZE

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._panelNorth = new System.Windows.Forms.Panel();
			this._panelSouth = new System.Windows.Forms.Panel();
			this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this._text = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
			this.SuspendLayout();
			// 
			// _panelNorth
			// 
			this._panelNorth.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(224)), ((System.Byte)(226)));
			this.gridBagLayout1.SetConstraints(this._panelNorth, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.North, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._panelNorth.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(224)), ((System.Byte)(226)));
			this._panelNorth.Location = new System.Drawing.Point(0, 0);
			this.gridBagLayout1.SetMinimumSize(this._panelNorth, new System.Drawing.Size(136, 2));
			this._panelNorth.Name = "_panelNorth";
			this.gridBagLayout1.SetPreferredSize(this._panelNorth, new System.Drawing.Size(136, 2));
			this._panelNorth.Size = new System.Drawing.Size(336, 2);
			this._panelNorth.TabIndex = 1;
			// 
			// _panelSouth
			// 
			this._panelSouth.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(224)), ((System.Byte)(226)));
			this.gridBagLayout1.SetConstraints(this._panelSouth, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.South, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._panelSouth.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(224)), ((System.Byte)(226)));
			this._panelSouth.Location = new System.Drawing.Point(0, 26);
			this.gridBagLayout1.SetMinimumSize(this._panelSouth, new System.Drawing.Size(136, 2));
			this._panelSouth.Name = "_panelSouth";
			this.gridBagLayout1.SetPreferredSize(this._panelSouth, new System.Drawing.Size(136, 2));
			this._panelSouth.Size = new System.Drawing.Size(336, 2);
			this._panelSouth.TabIndex = 2;
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.ContainerControl = this;
			// 
			// _text
			// 
			this._text.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.gridBagLayout1.SetConstraints(this._text, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Vertical, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._text.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._text.Location = new System.Drawing.Point(0, 2);
			this.gridBagLayout1.SetMinimumSize(this._text, new System.Drawing.Size(46, 24));
			this._text.Name = "_text";
			this.gridBagLayout1.SetPreferredSize(this._text, new System.Drawing.Size(46, 24));
			this._text.Size = new System.Drawing.Size(336, 24);
			this._text.TabIndex = 0;
			this._text.Text = "Bordered Label";
			this._text.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this._text.Resize += new System.EventHandler(this._text_Resize);
			// 
			// BorderedLayoutLabel
			// 
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(135)), ((System.Byte)(136)), ((System.Byte)(138)));
			this.Controls.Add(this._text);
			this.Controls.Add(this._panelSouth);
			this.Controls.Add(this._panelNorth);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ForeColor = System.Drawing.Color.White;
			this.Name = "BorderedLayoutLabel";
			this.Size = new System.Drawing.Size(336, 28);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		protected override void OnResize(EventArgs e)
		{
			// While auto-sizing, any outside resize is undone by snapping back to MinimumSize, and
			// base.OnResize is not called in that branch.
			if (this.AutoSize)
			{
				this.Size = this.MinimumSize;
			}
			else
				base.OnResize(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);
			// The label is otherwise left with its own designer font, so the control's font is
			// copied down before re-measuring.
			this._text.Font = this.Font;
			this.Size = this.MinimumSize;
			this.PerformLayout();
		}

		private void _text_Resize(object sender, System.EventArgs e)
		{
			// Keeps the grid-bag cell at the label's actual size, e.g. after its AutoSize changes
			// the width, so MinimumSize and PreferredSize read current values.
			gridBagLayout1.SetMinimumSize(_text,_text.Size);
			gridBagLayout1.SetPreferredSize(_text,_text.Size); 
		}
	}
}
