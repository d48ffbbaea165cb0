/*
 * A dialog form for entering multiline text with OK and Cancel buttons. The caller sets the title,
 * starting text and button captions through Init, then shows the form. OK stores the trimmed text
 * in UserInput and closes with DialogResult.OK. Cancel closes through its designer-set
 * DialogResult.Cancel and leaves UserInput unchanged.
 */
using System;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Summary description for DescriptionTextbox.
	/// </summary>
	public class DescriptionTextbox : System.Windows.Forms.Form
	{
		private string _UserInput;
		public string UserInput
		{
			get
			{
				return _UserInput;
			}
			set
			{
				_UserInput = value;
			}

		}
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout gridBagLayout1;
		private LayoutPanel _subButtonsPanel;
		private LayoutXPButton _buttonOK;
		private LayoutXPButton _buttonCancel;
		private LayoutPanel layoutPanel1;
		private LayoutLabel layoutLabel1;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout gridBagLayout2;
		private Xceed.Editors.WinTextBox _tbInput;

		public DescriptionTextbox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Call before showing. Captions are set before AdjustButtonsWidths so the buttons are
		/// sized to the new text.
		/// </summary>
		public void Init(string titleText, string text, string okText, string cancelText)
		{
			_buttonCancel.Text = cancelText;
			_buttonOK.Text = okText;
			Text = titleText;
			ControlUtils.AdjustButtonsWidths(new LayoutXPButton[] { _buttonOK, _buttonCancel });
			_tbInput.TextBoxArea.Text = text;
		}
		private void TextInputBox_Load(object sender, EventArgs e)
		{
			Font = Caltavex.Utils.Resources.LocalizationUtils.NormalFont;
			ActiveControl = _tbInput;
		}

		private void _buttonOK_Click(object sender, EventArgs e)
		{
			// The text is trimmed, so "  note  " is returned as "note".
			_UserInput = _tbInput.TextBoxArea.Text.Trim();
			DialogResult = DialogResult.OK;
			Close();
		}

		private void _tbInput_TextBoxArea_TextChanged(object sender, EventArgs e)
		{
			// OK is disabled only for text that is all whitespace. For example, "" leaves it
			// enabled, "   " disables it, and " a" enables it.
			_buttonOK.Enabled = (_tbInput.TextBoxArea.Text.Length == 0 || _tbInput.TextBoxArea.Text.Trim().Length > 0);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.layoutPanel1 = new LayoutPanel();
			this._tbInput = new Xceed.Editors.WinTextBox();
			this._subButtonsPanel = new LayoutPanel();
			this.layoutLabel1 = new LayoutLabel();
			this._buttonOK = new LayoutXPButton();
			this._buttonCancel = new LayoutXPButton();
			this.gridBagLayout2 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
			this.layoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._tbInput)).BeginInit();
			this._subButtonsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout2)).BeginInit();
			this.SuspendLayout();
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.ContainerControl = this;
			// 
			// layoutPanel1
			// 
			this.gridBagLayout1.SetConstraints(this.layoutPanel1, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 0, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.NorthEast, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.layoutPanel1.Controls.Add(this._tbInput);
			this.layoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.gridBagLayout1.SetMinimumSize(this.layoutPanel1, new System.Drawing.Size(442, 171));
			this.layoutPanel1.Name = "layoutPanel1";
			this.layoutPanel1.PreferredSize = new System.Drawing.Size(442, 171);
			this.gridBagLayout1.SetPreferredSize(this.layoutPanel1, new System.Drawing.Size(442, 171));
			this.layoutPanel1.Size = new System.Drawing.Size(442, 171);
			this.layoutPanel1.TabIndex = 3;
			// 
			// _tbInput
			// 
			this._tbInput.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tbInput.DropDownButton = null;
			this._tbInput.Location = new System.Drawing.Point(0, 0);
			this._tbInput.Name = "_tbInput";
			this._tbInput.Size = new System.Drawing.Size(442, 171);
			this._tbInput.TabIndex = 0;
			// 
			// _tbInput.TextBoxArea
			// 
			this._tbInput.TextBoxArea.Multiline = true;
			this._tbInput.TextBoxArea.Name = "";
			this._tbInput.TextBoxArea.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this._tbInput.TextBoxArea.TabIndex = 0;
			this._tbInput.TextBoxArea.TextChanged += new System.EventHandler(this._tbInput_TextBoxArea_TextChanged);
			// 
			// _subButtonsPanel
			// 
			this.gridBagLayout1.SetConstraints(this._subButtonsPanel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 0, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.SouthEast, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._subButtonsPanel.Controls.Add(this.layoutLabel1);
			this._subButtonsPanel.Controls.Add(this._buttonOK);
			this._subButtonsPanel.Controls.Add(this._buttonCancel);
			this._subButtonsPanel.Location = new System.Drawing.Point(0, 171);
			this.gridBagLayout1.SetMinimumSize(this._subButtonsPanel, new System.Drawing.Size(442, 30));
			this._subButtonsPanel.Name = "_subButtonsPanel";
			this._subButtonsPanel.PreferredSize = new System.Drawing.Size(442, 30);
			this.gridBagLayout1.SetPreferredSize(this._subButtonsPanel, new System.Drawing.Size(442, 30));
			this._subButtonsPanel.Size = new System.Drawing.Size(442, 30);
			this._subButtonsPanel.TabIndex = 2;
			this._subButtonsPanel.UIStyle = Xceed.UI.UIStyle.WindowsXP;
			// 
			// layoutLabel1
			// 
			this.layoutLabel1.AutoSize = true;
			this.gridBagLayout2.SetConstraints(this.layoutLabel1, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.layoutLabel1.Location = new System.Drawing.Point(0, 8);
			this.gridBagLayout2.SetMinimumSize(this.layoutLabel1, new System.Drawing.Size(0, 13));
			this.layoutLabel1.Name = "layoutLabel1";
			this.gridBagLayout2.SetPreferredSize(this.layoutLabel1, new System.Drawing.Size(0, 13));
			this.layoutLabel1.Size = new System.Drawing.Size(0, 13);
			this.layoutLabel1.TabIndex = 2;
			// 
			// _buttonOK
			// 
			this._buttonOK.AutoSize = true;
			this.gridBagLayout2.SetConstraints(this._buttonOK, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.SouthEast, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._buttonOK.HGap = 15;
			this._buttonOK.Location = new System.Drawing.Point(310, 3);
			this._buttonOK.Name = "_buttonOK";
			this._buttonOK.Size = new System.Drawing.Size(50, 24);
			this._buttonOK.TabIndex = 1;
			this._buttonOK.Text = "OK";
			this._buttonOK.UIStyle = Xceed.UI.UIStyle.WindowsXP;
			this._buttonOK.Click += new System.EventHandler(this._buttonOK_Click);
			// 
			// _buttonCancel
			// 
			this._buttonCancel.AutoSize = true;
			this.gridBagLayout2.SetConstraints(this._buttonCancel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.SouthEast, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this._buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._buttonCancel.HGap = 15;
			this._buttonCancel.Location = new System.Drawing.Point(360, 3);
			this._buttonCancel.Name = "_buttonCancel";
			this._buttonCancel.Size = new System.Drawing.Size(72, 24);
			this._buttonCancel.TabIndex = 0;
			this._buttonCancel.Text = "Cancel";
			this._buttonCancel.UIStyle = Xceed.UI.UIStyle.WindowsXP;
			// 
			// gridBagLayout2
			// 
			this.gridBagLayout2.ContainerControl = this._subButtonsPanel;
			// 
			// DescriptionTextbox
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(442, 201);
			this.Controls.Add(this.layoutPanel1);
			this.Controls.Add(this._subButtonsPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(450, 235);
			this.Name = "DescriptionTextbox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "TextInputBox";
			this.Load += new System.EventHandler(this.TextInputBox_Load);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
			this.layoutPanel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._tbInput)).EndInit();
			this._subButtonsPanel.ResumeLayout(false);
			this._subButtonsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout2)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
