/*
 * A WinButton subclass that draws its content with two child controls, a label in grid column 0
 * that stretches horizontally and a picture box in column 1 kept at its image's natural size,
 * arranged by a Syncfusion GridBagLayout. The Text and Image properties read and write those
 * children instead of the button. Setting text or image, or changing font, size, gap or AutoSize,
 * funnels into _SetSize, which sizes the picture and, with auto-sizing on, resizes the whole
 * control to the layout's preferred size. Mouse events on the children are re-raised on the button
 * itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Xceed.Editors;
using Xceed.Grid;

namespace Caltavex.UI.Common.Controls.Layout
{
	/// <summary>
	/// Provides a convenient mechanism to support layout information.
	/// </summary>
	public class LayoutPictureTextButton : WinButton, Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation
	{
		private System.ComponentModel.IContainer components;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout gridBagLayout1;
		private System.Windows.Forms.Label _label;
		private System.Windows.Forms.PictureBox _picture;
		/// <summary>
		/// Used as the label's left inset and the picture's right inset, so it pads the content
		/// from both side borders.
		/// </summary>
		private int _hGap = DEFAULT_HORIZONTAL_GAP;
		private bool _autoSize = true;

		private const string PROPERTIES_CATEGORY = "Layout Info";
		private const int DEFAULT_HORIZONTAL_GAP = 15;

		/// <summary>
		/// Constructor
		/// </summary>
		public LayoutPictureTextButton()
		{
			InitializeComponent();
			// Clears the base button's own text; the Text property declared here hides it and goes
			// to the label, so the base text stays empty.
			base.Text = String.Empty;
		}

		/// <summary>
		/// Get/set the horizontal gap between the text and border.
		/// </summary>
		[Browsable(true), Category(PROPERTIES_CATEGORY), Description("Specifies the horizontal gap between the text and border")]
		public int HGap
		{
			get { return _hGap; }
			set
			{
				// The label and picture insets are rebuilt from the new gap, then the size is recomputed.
				_hGap = value;
				// Label insets are (left hGap, 5, 5, 5); with the default 15 there are 15 px
				// before the text and 5 px between the text and the picture, whose left inset is
				// 0.
				this.gridBagLayout1.SetConstraints(this._label, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(this._hGap,5,5,5), 0, 0, false));
				// The picture gets a zero left inset and hGap on its right, mirroring the label's
				// padding at the other border.
				this.gridBagLayout1.SetConstraints(this._picture, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.NorthWest, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0,5,this._hGap,5), 0, 0, false));
				_SetSize();
			}
		}

		/// <summary>
		/// Get/set a value indicating whether automatic resizing will occur.
		/// </summary>
		[Browsable(true), Category(PROPERTIES_CATEGORY), Description("Enables automatic resizing based on font size"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool AutoSize
		{
			get { return _autoSize; }
			set
			{
				_autoSize = value;
				_SetSize();
			}
		}

		/// <summary>
		/// Get/set the text of the control.
		/// </summary>
		[Browsable(true), Category(PROPERTIES_CATEGORY), Description("The text to appear on the button")]
		public string Text
		{
			get { return _label.Text; }
			set
			{
				_label.Text = value;
				// Routed through the OnTextChanged override, so setting Text also runs _SetSize.
				OnTextChanged(new EventArgs());
			}
		}

		/// <summary>
		/// Get/set the image of the control.
		/// </summary>
		[Browsable(true), Category(PROPERTIES_CATEGORY), Description("The image to appear on the button")]
		public Image Image
		{
			get { return _picture.Image; }
			set
			{
				_picture.Image = value;
				// The OnImageChanged override then runs _SetSize, so a new image resizes the
				// picture and the control.
				OnImageChanged(new EventArgs());
			}
		}


		/// <summary>
		/// Minimum size of control.
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Size MinimumSize
		{
			// Computed by the layout from the children's sizes and insets; there is no setter.
			get { return gridBagLayout1.MinimumLayoutSize(); }
		}

		/// <summary>
		/// Preferred size of control.
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Size PreferredSize
		{
			get { return gridBagLayout1.PreferredLayoutSize(); }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Override of OnTextChanged base method
		/// </summary>
		/// <param name="e"></param>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			_SetSize();
		}


		/// <summary>
		/// Override of OnResize base method
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// With AutoSize on, any resize snaps the control back to the layout's preferred size.
			_SetSize();
		}

		/// <summary>
		/// Override of OnFontChanged base method
		/// </summary>
		/// <param name="e"></param>
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			_SetSize();
		}

		/// <summary>
		/// Override of OnImageChanged base method
		/// </summary>
		/// <param name="e"></param>
		protected override void OnImageChanged( EventArgs e )
		{
			base.OnImageChanged(e);
			_SetSize();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this._label = new System.Windows.Forms.Label();
			this._picture = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
			this.SuspendLayout();
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.ContainerControl = this;
			this.gridBagLayout1.SetConstraints(this._label, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(this._hGap,5,5,5), 0, 0, false));
			// 
			// _label
			// 
			this._label.Location = new System.Drawing.Point(146, 17);
			this._label.AutoSize = true;
			this._label.Name = "_label";
			this._label.Text = this.Name;
			this._label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._label.BackColor = Color.Transparent;
			this._label.TabIndex = 0;
			this._label.Click += new System.EventHandler(this._Click);
			this._label.MouseDown += new System.Windows.Forms.MouseEventHandler(this._MouseDown);
			this._label.MouseEnter += new System.EventHandler(this._MouseEnter);
			this._label.MouseHover += new System.EventHandler(this._MouseHover);
			this._label.MouseLeave += new System.EventHandler(this._MouseLeave);
			this._label.MouseMove += new System.Windows.Forms.MouseEventHandler(this._MouseMove);
			this._label.MouseUp += new System.Windows.Forms.MouseEventHandler(this._MouseUp);
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.SetConstraints(this._picture, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.NorthWest, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0,5,this._hGap,5), 0, 0, false));
			// this._picture
			// 
			this._picture.Location = new System.Drawing.Point(227, 17);
			this._picture.Name = "_picture";
			this._picture.TabIndex = 0;
			this._picture.BackColor = Color.Transparent;
			this._picture.TabStop = false;
			this._picture.Click += new System.EventHandler(this._Click);
			this._picture.MouseDown += new System.Windows.Forms.MouseEventHandler(this._MouseDown);
			this._picture.MouseEnter += new System.EventHandler(this._MouseEnter);
			this._picture.MouseHover += new System.EventHandler(this._MouseHover);
			this._picture.MouseLeave += new System.EventHandler(this._MouseLeave);
			this._picture.MouseMove += new System.Windows.Forms.MouseEventHandler(this._MouseMove);
			this._picture.MouseUp += new System.Windows.Forms.MouseEventHandler(this._MouseUp);
			// 
			// LayoutPictureTextButton
			// 
			this.Controls.Add(this._label);
			this.Controls.Add(this._picture);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The picture must match its image before the preferred size is read, because its FillType
		/// is None and the layout uses its current size.
		/// </summary>
		private void _SetSize()
		{
			if (_picture.Image != null)
			{
				_picture.Size = _picture.Image.Size;
			}
			else
			{
				// Without an image the picture column shrinks to its insets alone, leaving the
				// text.
				_picture.Size = new Size (0,0);
			}
			if (_autoSize == true)
			{
				// Only applied when auto-sizing is on; otherwise the control keeps whatever size
				// it was given.
				this.Size = PreferredSize;
			}
		}

		#region Mouse events (to pass to button)
		/// <summary>
		/// Each child receives mouse input over its own area, so these handlers re-raise it on the
		/// button; MouseEventArgs are passed unchanged, so their coordinates are relative to the
		/// child, not the button.
		/// </summary>
		private void _Click(object sender, EventArgs e)
		{
			OnClick(e);
		}
		private void _MouseDown(object sender, MouseEventArgs e)
		{
			OnMouseDown(e);
		}
		private void _MouseEnter(object sender, EventArgs e)
		{
			OnMouseEnter(e);
		}
		private void _MouseLeave(object sender, EventArgs e)
		{
			OnMouseLeave(e);
		}
		private void _MouseHover(object sender, EventArgs e)
		{
			OnMouseHover(e);
		}
		private void _MouseMove(object sender, MouseEventArgs e)
		{
			OnMouseMove(e);
		}
		private void _MouseUp(object sender, MouseEventArgs e)
		{
			OnMouseUp(e);
		}


		#endregion

	}
}
