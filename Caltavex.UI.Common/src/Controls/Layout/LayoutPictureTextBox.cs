/*
 * Shows a picture beside a text label, placed by a GridBagLayout. The picture sits in column 0 at
 * its fixed size with 5-pixel side insets, and the label sits in column 1 and stretches
 * horizontally. Setting Picture or DisplayText passes the value straight to the child control.
 * PreferredSize reports the inner layout's computed size, and its setter ignores any value.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class LayoutPictureTextBox : System.Windows.Forms.UserControl, ILayoutInformation, IProvideLayoutInformation
	{
		private System.ComponentModel.IContainer components;
		private GridBagLayout _mainGridBagLayout;
        private PictureBox _pictureBox;
        private AutoHeightLabel _textLbl;
        private string _text = null;
        private Image _picture = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			this.components = new System.ComponentModel.Container();
			this._mainGridBagLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this._textLbl = new AutoHeightLabel();
			this._pictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this._mainGridBagLayout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _mainGridBagLayout
			// 
			this._mainGridBagLayout.ContainerControl = this;
			this._mainGridBagLayout.SetConstraints(this._textLbl, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1, 0, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(((Syncfusion.Windows.Forms.Tools.AnchorTypes.Left | Syncfusion.Windows.Forms.Tools.AnchorTypes.Right) 
				| Syncfusion.Windows.Forms.Tools.AnchorTypes.Top))), Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._textLbl.Location = new System.Drawing.Point(72, 15);
			this._mainGridBagLayout.SetMinimumSize(this._textLbl, new System.Drawing.Size(167, 14));
			this._textLbl.Name = "_textLbl";
			this._mainGridBagLayout.SetPreferredSize(this._textLbl, new System.Drawing.Size(167, 14));
			this._textLbl.Size = new System.Drawing.Size(167, 14);
			this._textLbl.TabIndex = 1;
			// 
			// _pictureBox
			// 
			this._mainGridBagLayout.SetConstraints(this._pictureBox, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(((Syncfusion.Windows.Forms.Tools.AnchorTypes.Left | Syncfusion.Windows.Forms.Tools.AnchorTypes.Right) 
				| Syncfusion.Windows.Forms.Tools.AnchorTypes.Top))), Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 5, 0), 0, 0, false));
			this._pictureBox.Location = new System.Drawing.Point(5, 15);
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.Size = new System.Drawing.Size(62, 34);
			this._pictureBox.TabIndex = 0;
			this._pictureBox.TabStop = false;

			// 
			// LayoutPictureTextBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._textLbl);
			this.Controls.Add(this._pictureBox);
			this.Name = "LayoutPictureTextBox";
			this.Size = new System.Drawing.Size(239, 65);
			((System.ComponentModel.ISupportInitialize)(this._mainGridBagLayout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion



// -----------------------------------------------------

		public LayoutPictureTextBox()
		{
			InitializeComponent();
		}

// --------------------------------------------

		
		public Image Picture
		{
			// Reads from the picture box rather than _picture, so it returns whatever image is
			// actually displayed.
			get
			{
				return _pictureBox.Image;
			}
			set
			{
				_picture = value;
				_pictureBox.Image = _picture;
			}	
		}

		public string DisplayText
		{
			// Returns the stored string, not the label's current text.
			get
			{
				return _text;
			}
			set
			{
				_text = value;
				_textLbl.Text = _text;
			}	
		}

		/// <summary>
		///   Called by GridBagLayout to get the prefered size
		///   of the specific control.
		/// </summary>
		/// <returns>
		///   the prefered size of the control.
		/// </returns>
		public Size PreferredSize
		{
			get
			{
				// Computed from the inner layout's constraints and child sizes, so it changes as
				// the label or picture changes size.
				return _mainGridBagLayout.PreferredLayoutSize();
			}
			// Assignments are discarded, because the size always comes from the inner layout.
			set
			{
			}
		}

    }
}
