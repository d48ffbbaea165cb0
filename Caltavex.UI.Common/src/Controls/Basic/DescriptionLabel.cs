/*
 * Shows a description above a link whose caption switches between the add and edit strings,
 * depending on whether a description is set. Clicking the link opens a DescriptionTextbox dialog
 * prefilled with the current text. Confirming the dialog writes the result back through
 * Description, which raises DescriptionChanged and makes the parent form lay out again. The layout
 * engine reads the size through IProvideLayoutInformation, which re-measures both strings on each
 * query.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Caltavex.UI.Common.Utils;

using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// this control draws a label with additional hyperlink to launch a textbox for typing description
	/// </summary>
	public class DescriptionLabel : UserControl, IProvideLayoutInformation
	{
		private Caltavex.UI.Common.Controls.Layout.LayoutPanel spacer_;
		private System.Windows.Forms.LinkLabel linkLabel_;
		private System.Windows.Forms.Label textLabel_;
		/// <summary>
		/// Extra vertical space added to the measured height; Init replaces it, and the shorter
		/// Init overload passes 10.
		/// </summary>
		private int padding_ = 15;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip_;
		private GridBagLayout gridBagLayout1;
		private string addDescriptionText_ = "Add";
		private string editDescriptionText_ = "Edit";
		private string titleText_ = "Default Title";
		private string okText_ = "OK";
		private string cancelText_ = "Cancel";

		public event EventHandler DescriptionChanged;

		public DescriptionLabel()
		{
			InitializeComponent();
			// Clears the designer placeholder text.
			textLabel_.Text = String.Empty;
		}

		public void Init(String description, string addDescString, string editDescString, string titleText, string okText, string cancelText, int padding)
		{
			addDescriptionText_ = addDescString;
			editDescriptionText_ = editDescString;
			titleText_ = titleText;
			okText_ = okText;
			cancelText_ = cancelText;
			padding_ = padding;

			// Assigned last so that the link caption is picked from the strings just stored.
			Description = description;
		}

		public void Init(String description, string addDescString, string editDescString, string titleText, string okText, string cancelText)
		{
			Init(description, addDescString, editDescString, titleText, okText, cancelText, 10);
		}

		#region Properties

		public String Description
		{
			get{ return textLabel_.Text; }

			set
			{
				// Null and empty both hide the label, and null is stored as empty, so Description
				// never returns null.
				textLabel_.Visible = !String.IsNullOrEmpty(value);
				textLabel_.Text = (value != null) ? (value) : (String.Empty);

				toolTip_.RemoveAll();
				// The tooltip carries the full text, because the label has AutoEllipsis and may
				// show it cut short.
				toolTip_.SetToolTip(textLabel_, textLabel_.Text);

				SetLinkLabelText_();

				// Yes, finally fire the event
				if (DescriptionChanged != null)
				{
					// Raised on every assignment, even when the text is unchanged, and always with
					// null event arguments.
					DescriptionChanged(this, null);
				}

				// Force re-layout, if needed
				if (ParentForm != null)
				{
					// The form's layout pass queries this control's size again, and that size
					// depends on the new text.
					ParentForm.PerformLayout();
				}
			}
		}

		/// <summary>
		/// Hides Control.Enabled and toggles only the link, so the control itself stays enabled.
		/// </summary>
		public bool Enabled
		{
			get  { return linkLabel_.Enabled; }
			set  { linkLabel_.Enabled = value; }
		}

		#endregion // Properties

		private Size CalcNewSize_()
		{
			RectangleF descriptionSize;

			// Reading Handle creates the window handle if it does not exist yet.
			using (Graphics graphics = Graphics.FromHwnd(Handle))
			{
				descriptionSize = ControlUtils.MeasureDisplayStringWidth(graphics, linkLabel_.Text, this.Font);

				// Compares character counts, not measured widths, to decide which string sets the
				// width.
				if (textLabel_.Text.Length > linkLabel_.Text.Length)
				{
					descriptionSize.Width = ControlUtils.MeasureDisplayStringWidth(graphics, textLabel_.Text, this.Font).Width;
					textLabel_.Width = (int)descriptionSize.Width;
				}
			}

			if (textLabel_.Text.Length > 0)
			{
				// The height covers two rows, the description and the link. For example, a line
				// height of 13 with padding 10 gives 26 + 10 + 5 = 41.
				descriptionSize.Height = (2 * descriptionSize.Height);
			}

			return new Size((int)descriptionSize.Width, (int)descriptionSize.Height + padding_+5);

		}

		private void SetLinkLabelText_()
		{
			linkLabel_.Text = ((Description.Length > 0) ?
				(editDescriptionText_) :
				(addDescriptionText_));
		}

		private void linkLabel_LinkClicked_(object sender, LinkLabelLinkClickedEventArgs e)
		{
			DescriptionTextbox descriptionTextbox = new DescriptionTextbox();

			descriptionTextbox.Init(titleText_,
									textLabel_.Text,
									okText_,
									cancelText_);

			// On Cancel the description is left unchanged.
			if (DialogResult.OK == descriptionTextbox.ShowDialog(ParentForm))
			{
				Description = descriptionTextbox.UserInput;
			}
		}

		#region IProvideLayoutInformation Members

		Size IProvideLayoutInformation.MinimumSize
		{
			get
			{
				return CalcNewSize_();
			}
		}

		Size IProvideLayoutInformation.PreferredSize
		{
			get
			{
				return CalcNewSize_();
			}
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.textLabel_ = new System.Windows.Forms.Label();
			this.linkLabel_ = new System.Windows.Forms.LinkLabel();
			this.toolTip_ = new System.Windows.Forms.ToolTip(this.components);
			this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.spacer_ = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
			this.SuspendLayout();
			// 
			// textLabel_
			// 
			this.textLabel_.AutoEllipsis = true;
			this.gridBagLayout1.SetConstraints(this.textLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.textLabel_.Location = new System.Drawing.Point(0, 0);
			this.gridBagLayout1.SetMinimumSize(this.textLabel_, new System.Drawing.Size(367, 23));
			this.textLabel_.Name = "_textLabel";
			this.gridBagLayout1.SetPreferredSize(this.textLabel_, new System.Drawing.Size(367, 23));
			this.textLabel_.Size = new System.Drawing.Size(367, 23);
			this.textLabel_.TabIndex = 0;
			this.textLabel_.Text = "Description Text";
			// 
			// linkLabel_
			// 
			this.linkLabel_.AutoSize = true;
			this.gridBagLayout1.SetConstraints(this.linkLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.linkLabel_.Location = new System.Drawing.Point(0, 23);
			this.gridBagLayout1.SetMinimumSize(this.linkLabel_, new System.Drawing.Size(51, 13));
			this.linkLabel_.Name = "_linkLabel";
			this.gridBagLayout1.SetPreferredSize(this.linkLabel_, new System.Drawing.Size(51, 13));
			this.linkLabel_.Size = new System.Drawing.Size(51, 13);
			this.linkLabel_.TabIndex = 1;
			this.linkLabel_.TabStop = true;
			this.linkLabel_.Text = "Link Text";
			this.linkLabel_.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked_);
			// 
			// toolTip_
			// 
			this.toolTip_.AutoPopDelay = 30000;
			this.toolTip_.InitialDelay = 500;
			this.toolTip_.ReshowDelay = 100;
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.ContainerControl = this;
			this.gridBagLayout1.SetConstraints(this.spacer_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.BottomLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.spacer_.Location = new System.Drawing.Point(0, 36);
			this.gridBagLayout1.SetMinimumSize(this.spacer_, new System.Drawing.Size(367, 12));
			this.spacer_.Name = "_spacer";
			this.gridBagLayout1.SetPreferredSize(this.spacer_, new System.Drawing.Size(367, 12));
			this.spacer_.PreferredSize = new System.Drawing.Size(367, 12);
			this.spacer_.Size = new System.Drawing.Size(367, 12);
			this.spacer_.TabIndex = 2;
			// 
			// DescriptionLabel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.spacer_);
			this.Controls.Add(this.linkLabel_);
			this.Controls.Add(this.textLabel_);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "DescriptionLabel";
			this.Size = new System.Drawing.Size(367, 48);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
