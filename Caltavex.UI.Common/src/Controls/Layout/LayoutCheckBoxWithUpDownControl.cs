/*
 * Builds a composite control with a check box, a prefix label, a numeric up-down box and a suffix
 * label on one row, and a note label on the row below, all placed by a Syncfusion GridBagLayout.
 * Most public properties read and write the child controls directly, so the state lives in the
 * children rather than in fields of this class. Clicks and double-clicks on the check box are
 * passed on as the Changed event. The size properties are computed from the layout's own
 * measurements plus its margins.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;


namespace Caltavex.UI.Common.Controls.Layout
{
	public class LayoutCheckBoxWithUpDownControl : System.Windows.Forms.UserControl, Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout gblMain_;

		#region Private Members

		private LayoutCheckBox checkBox_;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel suffix_;
		private Caltavex.UI.Common.Controls.Layout.LayoutUpDownBox upDown_;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel prefix_;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel note_;
		#endregion
	
		public delegate void ChangedEventHandler(object sender, EventArgs e);

		public LayoutCheckBoxWithUpDownControl()
		{
			InitializeComponent();
		}

		#region Public Events

		public event ChangedEventHandler Changed;
		#endregion

		#region Public Properties

		public string Prefix
		{
			get
			{
				return prefix_.Text;
			}

			set
			{
				prefix_.Text = value;
			}
		}


		public string Suffix
		{
			get
			{
				return suffix_.Text;
			}

			set
			{
				suffix_.Text = value;
			}
		}


		public bool Checked
		{
			get
			{
				return checkBox_.Checked;
			}

			set
			{
				checkBox_.Checked = value;
			}
		}

		public bool EnableUpDown
		{
			get
			{
				return upDown_.Enabled;
			}
			set
			{
				upDown_.Enabled = value;
			}
		}

		/// <summary>
		/// Reads and writes the up-down box directly. Its range starts at Min 0 and Max 9999999, as
		/// set in InitializeComponent.
		/// </summary>
		public long Value
		{
			get
			{
				return upDown_.Value;
			}
			set
			{
				upDown_.Value = value;
			}
		}


		public long MaxValue
		{
			get
			{
				return upDown_.Max;
			}
			set
			{
				upDown_.Max = value;
			}
		}


		public long MinValue
		{
			get
			{
				return upDown_.Min;
			}
			set
			{
				upDown_.Min = value;
			}
		}

		public string Note
		{
			get
			{
				return note_.Text;
			}
			set
			{
				// A null or empty value only hides the note and leaves the old text in place, so
				// the getter still returns that earlier text.
				if (string.IsNullOrEmpty(value))
				{
					note_.Visible = false;
				}
				else
				{
					note_.Visible = true;
					note_.Text = value;
				}
			}
		}

		/// <summary>
		/// Declared with new, which hides the base Control.MinimumSize rather than overriding it,
		/// so callers using a Control reference get the base value.
		/// </summary>
		[Browsable(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public new Size MinimumSize
		{
			get
			{
				// The size is the layout's minimum size plus its margins. For example, top and
				// bottom margins of 5 and 5 with a minimum layout height of 40 give a height of
				// 50.
				int height = (gblMain_.TopMargin + gblMain_.BottomMargin) + gblMain_.MinimumLayoutSize().Height;
				int width = (gblMain_.HorzNearMargin + gblMain_.HorzFarMargin) + gblMain_.MinimumLayoutSize().Width;
				return new Size(width, height);
			}

		}

		[Browsable(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public new Size PreferredSize
		{
			get
			{
				int height = (gblMain_.TopMargin + gblMain_.BottomMargin) + gblMain_.PreferredLayoutSize().Height;
				int width = (gblMain_.HorzNearMargin + gblMain_.HorzFarMargin) + gblMain_.PreferredLayoutSize().Width;
				return new Size(width, height);
			}
		}
		#endregion

		#region LayoutControl Implementation

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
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
			this.gblMain_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.checkBox_ = new Caltavex.UI.Common.Controls.Layout.LayoutCheckBox();
			this.upDown_ = new Caltavex.UI.Common.Controls.Layout.LayoutUpDownBox();
			this.suffix_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.prefix_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.note_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			((System.ComponentModel.ISupportInitialize)(this.gblMain_)).BeginInit();
			this.SuspendLayout();
			// 
			// gblMain_
			// 
			this.gblMain_.ContainerControl = this;
			// 
			// checkBox_
			// 
			this.checkBox_.Checked = false;
			this.checkBox_.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.gblMain_.SetConstraints(this.checkBox_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.checkBox_.HGap = 6;
			this.checkBox_.Location = new System.Drawing.Point(0, 8);
			this.checkBox_.Name = "checkBox_";
			this.checkBox_.PreferredSize = new System.Drawing.Size(23, 24);
			this.checkBox_.Size = new System.Drawing.Size(23, 24);
			this.checkBox_.TabIndex = 0;
			this.checkBox_.Click += new System.EventHandler(this.CheckBoxChanged_);
			this.checkBox_.DoubleClick += new System.EventHandler(this.CheckBoxChanged_);
			// 
			// upDown_
			// 
			this.upDown_.BackColor = System.Drawing.Color.White;
			this.gblMain_.SetConstraints(this.upDown_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.upDown_.EnableUnlimited = false;
			this.upDown_.Location = new System.Drawing.Point(55, 10);
			this.upDown_.Max = ((long)(9999999));
			this.upDown_.Min = ((long)(0));
			this.upDown_.Name = "upDown_";
			this.upDown_.Size = new System.Drawing.Size(44, 20);
			this.upDown_.TabIndex = 1;
			this.upDown_.UnlimitedText = "unlimited";
			this.upDown_.Value = ((long)(0));
			// 
			// suffix_
			// 
			this.suffix_.AutoSize = true;
			this.gblMain_.SetConstraints(this.suffix_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 0, 0), 0, 0, false));
			this.suffix_.Location = new System.Drawing.Point(104, 13);
			this.gblMain_.SetMinimumSize(this.suffix_, new System.Drawing.Size(31, 13));
			this.suffix_.Name = "suffix_";
			this.gblMain_.SetPreferredSize(this.suffix_, new System.Drawing.Size(31, 13));
			this.suffix_.Size = new System.Drawing.Size(31, 13);
			this.suffix_.TabIndex = 2;
			this.suffix_.Text = "suffix";
			// 
			// prefix_
			// 
			this.prefix_.AutoSize = true;
			this.gblMain_.SetConstraints(this.prefix_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.prefix_.Location = new System.Drawing.Point(23, 13);
			this.prefix_.Name = "prefix_";
			this.prefix_.Size = new System.Drawing.Size(32, 13);
			this.prefix_.TabIndex = 3;
			this.prefix_.Text = "prefix";
			// 
			// note_
			// 
			this.note_.AutoSize = true;
			this.gblMain_.SetConstraints(this.note_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 4, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(20, 5, 0, 0), 0, 0, false));
			this.note_.Location = new System.Drawing.Point(20, 37);
			this.note_.Name = "note_";
			this.note_.Size = new System.Drawing.Size(28, 13);
			this.note_.TabIndex = 4;
			this.note_.Text = "note";
			// 
			// LayoutCheckBoxWithUpDownControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.note_);
			this.Controls.Add(this.prefix_);
			this.Controls.Add(this.suffix_);
			this.Controls.Add(this.upDown_);
			this.Controls.Add(this.checkBox_);
			this.Name = "LayoutCheckBoxWithUpDownControl";
			this.Size = new System.Drawing.Size(400, 59);
			((System.ComponentModel.ISupportInitialize)(this.gblMain_)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion

		private void CheckBoxChanged_(object sender, System.EventArgs e)
		{
			// Wired only to the check box's Click and DoubleClick. The original EventArgs is
			// passed on, with this control as the sender.
			if (Changed != null)
			{
				Changed(this, e);
			}
		}
	}
}
