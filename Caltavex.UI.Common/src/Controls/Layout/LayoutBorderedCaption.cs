/*
 * A Windows Forms user control that shows a text caption framed by four colored panels. A
 * Syncfusion BorderLayout arranges them, with the label in the center and one panel on each edge.
 * The thickness properties read and write the panels' Height or Width directly. The color and text
 * properties keep their own copies and forward them to the panels or the inner label. _GetSize
 * computes the size reported to the layout from the current border sizes plus the label's
 * preferred size.
 */
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using System.ComponentModel;
using System.Drawing;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class LayoutBorderedCaption : UserControl, IProvideLayoutInformation
	{
		private Color _foreColor;
		private Color _backColor;
		private Color _borderColor;
		/// <summary>
		/// Places each child by the BorderPosition set in InitializeComponent, and HGap and VGap of
		/// zero leave no space between the borders and the caption.
		/// </summary>
		private BorderLayout _controlLayout;
		private Panel _northBorder;
		private Panel _southBorder;
		private Panel _eastBorder;
		private Panel _westBorder;
		private Label _caption;
		private System.ComponentModel.IContainer components;

		public LayoutBorderedCaption()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Enables custom double-buffered painting with support for a transparent back color,
			// and UpdateStyles applies the changed styles to the control.
			SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			UpdateStyles();

			// These setters write into child controls created by InitializeComponent, so they must
			// run after it, or they would hit null fields.
			ForeColor = Color.Black;
			BackColor = Color.Transparent;
			BorderColor = Color.White;
		}


		#region IProvideLayoutInformation Members
		/// <summary>
		/// Gets the control's preferred size in the layout.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Size PreferredSize
		{
			get
			{
				// PreferredSize and MinimumSize both return _GetSize, so the layout receives one
				// size for both.
				return _GetSize();
			}
		}

		/// <summary>
		/// Gets the control's minimum size in the layout.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public Size MinimumSize
		{
			get
			{
				return _GetSize();
			}
		}
		#endregion

		#region public properties
		/// <summary>
		/// Defines the thickness of the north border
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[Description("Defines the thickness of the north border")]
		public int NorthBorderThickness
		{
			get
			{
				// North and south thicknesses are panel heights, while east and west thicknesses
				// are panel widths.
				return _northBorder.Height;
			}
			set
			{
				_northBorder.Height = value;
			}
		}

		/// <summary>
		/// Defines the thickness of the south border
		/// </summary>
		[Description("Defines the thickness of the south border")]
		[Browsable(true)]
		[Category("Appearance")]
		public int SouthBorderThickness
		{
			get
			{
				return _southBorder.Height;
			}
			set
			{
				_southBorder.Height = value;
			}
		}

		/// <summary>
		/// Defines the thickness of the east border
		/// </summary>
		[Category("Appearance")]
		[Description("Defines the thickness of the east border")]
		[Browsable(true)]
		public int EastBorderThickness
		{
			get
			{
				return _eastBorder.Width;
			}
			set
			{
				_eastBorder.Width = value;
			}
		}

		/// <summary>
		/// Defines the thickness of the west border
		/// </summary>
		[Description("Defines the thickness of the west border")]
		[Category("Appearance")]
		[Browsable(true)]
		public int WestBorderThickness
		{
			get
			{
				return _westBorder.Width;
			}
			set
			{
				_westBorder.Width = value;
			}
		}

		/// <summary>
		/// Defines the color of the borders
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(null)]
		[Description("Defines the color of the borders")]
		[Browsable(true)]
		public Color BorderColor
		{
			get{return _borderColor;}
			set
			{
				// The field keeps the value for the getter, and the four border panels each get it
				// as their BackColor.
				_borderColor   = value;
				_northBorder.BackColor = value;
				_southBorder.BackColor = value;
				_eastBorder.BackColor  = value;
				_westBorder.BackColor  = value;
			}
		}

		/// <summary>
		/// Defines the alignment of text in this caption
		/// </summary>
		[Browsable(true)]
		[Description("Defines the alignment of text in this caption")]
		[Category("Appearance")]
		public ContentAlignment TextAlign
		{
			get {return _caption.TextAlign;}
			set {_caption.TextAlign = value;}
		}

		/// <summary>
		/// Defines the text in this caption
		/// </summary>
		[Browsable(true)]
		[DefaultValue("Caption")]
		[Description("Defines the text in this caption")]
		[Category("Appearance")]
		public string Caption
		{
			get {return _caption.Text;}

			set {_caption.Text = value;}
		}

		[Browsable(true)]
		[DefaultValue(null)]
		public override Color BackColor
		{
			// Stores the value and applies it only to the caption label, because this setter does
			// not call the base property.
			get { return _backColor; }
			set
			{
				_backColor = value; 
				_caption.BackColor = value;
			}
		}

		[Browsable(true)]
		[DefaultValue(null)]
		public override Color ForeColor
		{
			// Like BackColor, the text color goes to the field and to the caption label only.
			get { return _foreColor; }
			set 
			{
				_foreColor = value; 
				_caption.ForeColor = value;
			}
		}

		#endregion

		#region Clean up
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components container owns the BorderLayout, so it is disposed only when called
			// with disposing true.
			if( disposing )
			{
				if (components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this._controlLayout = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
            this._northBorder = new System.Windows.Forms.Panel();
            this._southBorder = new System.Windows.Forms.Panel();
            this._eastBorder = new System.Windows.Forms.Panel();
            this._westBorder = new System.Windows.Forms.Panel();
            this._caption = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._controlLayout)).BeginInit();
            this.SuspendLayout();
            // 
            // _controlLayout
            // 
            this._controlLayout.ContainerControl = this;
            this._controlLayout.HGap = 0;
            this._controlLayout.VGap = 0;
            // 
            // _northBorder
            // 
            this._northBorder.Location = new System.Drawing.Point(0, 0);
            this._northBorder.Name = "_northBorder";
            this._controlLayout.SetPosition(this._northBorder, Syncfusion.Windows.Forms.Tools.BorderPosition.North);
            this._controlLayout.SetPreferredSize(this._northBorder, new System.Drawing.Size(200, 1));
            this._northBorder.Size = new System.Drawing.Size(150, 1);
            this._northBorder.TabIndex = 0;
            // 
            // _southBorder
            // 
            this._southBorder.Location = new System.Drawing.Point(0, 149);
            this._southBorder.Name = "_southBorder";
            this._controlLayout.SetPosition(this._southBorder, Syncfusion.Windows.Forms.Tools.BorderPosition.South);
            this._controlLayout.SetPreferredSize(this._southBorder, new System.Drawing.Size(200, 1));
            this._southBorder.Size = new System.Drawing.Size(150, 1);
            this._southBorder.TabIndex = 1;
            // 
            // _eastBorder
            // 
            this._eastBorder.Location = new System.Drawing.Point(149, 1);
            this._eastBorder.Name = "_eastBorder";
            this._controlLayout.SetPosition(this._eastBorder, Syncfusion.Windows.Forms.Tools.BorderPosition.East);
            this._controlLayout.SetPreferredSize(this._eastBorder, new System.Drawing.Size(1, 100));
            this._eastBorder.Size = new System.Drawing.Size(1, 148);
            this._eastBorder.TabIndex = 2;
            // 
            // _westBorder
            // 
            this._westBorder.Location = new System.Drawing.Point(0, 1);
            this._westBorder.Name = "_westBorder";
            this._controlLayout.SetPosition(this._westBorder, Syncfusion.Windows.Forms.Tools.BorderPosition.West);
            this._controlLayout.SetPreferredSize(this._westBorder, new System.Drawing.Size(1, 100));
            this._westBorder.Size = new System.Drawing.Size(1, 148);
            this._westBorder.TabIndex = 3;
            // 
            // _caption
            // 
            this._caption.Location = new System.Drawing.Point(1, 1);
            this._caption.Name = "_caption";
            this._controlLayout.SetPosition(this._caption, Syncfusion.Windows.Forms.Tools.BorderPosition.Center);
            this._controlLayout.SetPreferredSize(this._caption, new System.Drawing.Size(100, 23));
            this._caption.Size = new System.Drawing.Size(148, 148);
            this._caption.TabIndex = 4;
            this._caption.Text = "Caption";
            this._caption.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LayoutBorderedCaption
            // 
            this.Controls.Add(this._caption);
            this.Controls.Add(this._westBorder);
            this.Controls.Add(this._eastBorder);
            this.Controls.Add(this._southBorder);
            this.Controls.Add(this._northBorder);
            this.Name = "LayoutBorderedCaption";
            this.Size = new System.Drawing.Size(150, 24);
            ((System.ComponentModel.ISupportInitialize)(this._controlLayout)).EndInit();
            this.ResumeLayout(false);
        }
		#endregion

		public Size _GetSize()
		{
			// With the designer's 1-pixel borders and a caption whose preferred size is 50 by 23,
			// the result is 1+1+50 by 1+1+23, that is 52 by 25.
			int width  = _westBorder.Width + _eastBorder.Width + _caption.PreferredWidth;
			int height = _northBorder.Height + _southBorder.Height + _caption.PreferredHeight;

			return new Size(width, height);
		}
	}
}
