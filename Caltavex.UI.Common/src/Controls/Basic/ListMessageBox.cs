/*
 * A modal dialog that shows a caption, a wrapped message, a read-only list of items and one or two
 * buttons. Callers use the static Show overloads, which build the form, fill it through _Show,
 * return the ShowDialog result and dispose the form. On Load, _SetLocations(false) lays out the
 * controls from the message text and item count. The form then fits its height to the buttons and
 * fixes its width, allowing only vertical growth. After that, each Resize calls
 * _SetLocations(true), which pins the buttons to the bottom right and stretches the list to fill
 * the remaining space.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Controls.XP;
using Caltavex.UI.Common.Utils;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class ListMessageBox : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;

		private XpListBox _listBox;
		private XpButton _acceptButton;
		private XpButton _cancelButton;
		private GridBagLayout gridBagLayout1;
		private AutoSizeLabel _messageLabel;
		private LayoutPanel layoutPanel1;

		/// <summary>
		/// This setting decides whether the cancel button is hidden and how the buttons are placed.
		/// </summary>
		private MessageBoxButtons _buttons;

		/// <summary>
		/// Any value other than OK or OKCancel throws NotSupportedException carrying the enum name.
		/// </summary>
		public ListMessageBox(MessageBoxButtons buttons)
		{
			if(buttons != MessageBoxButtons.OK
				&& buttons != MessageBoxButtons.OKCancel)
			{
				throw new NotSupportedException(buttons.ToString());
			}

			_buttons = buttons;

			this.InitializeComponent();

			this.Icon = ControlUtils.CompanyIcon;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			this._listBox = new Caltavex.UI.Common.Controls.XP.XpListBox();
			this._acceptButton = new Caltavex.UI.Common.Controls.XP.XpButton();
			this._cancelButton = new Caltavex.UI.Common.Controls.XP.XpButton();
			this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this._messageLabel = new Caltavex.UI.Common.Controls.Layout.AutoSizeLabel();
			this.layoutPanel1 = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
			this.SuspendLayout();
			// 
			// _listBox
			// 
			this._listBox.BackColor = System.Drawing.SystemColors.Control;
			this._listBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.gridBagLayout1.SetConstraints(this._listBox, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 3, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this._listBox.HorizontalScrollbar = true;
			this._listBox.Location = new System.Drawing.Point(5, 23);
			this.gridBagLayout1.SetMinimumSize(this._listBox, new System.Drawing.Size(458, 184));
			this._listBox.Name = "_listBox";
			this.gridBagLayout1.SetPreferredSize(this._listBox, new System.Drawing.Size(458, 184));
			this._listBox.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this._listBox.Size = new System.Drawing.Size(458, 67);
			this._listBox.TabIndex = 0;
			this._listBox.TabStop = false;
			this._listBox.UseTabStops = false;
			// 
			// _acceptButton
			// 
			this.gridBagLayout1.SetConstraints(this._acceptButton, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._acceptButton.Location = new System.Drawing.Point(313, 97);
			this._acceptButton.Name = "_acceptButton";
			this._acceptButton.Size = new System.Drawing.Size(75, 23);
			this._acceptButton.TabIndex = 1;
			this._acceptButton.Text = "xpButton1";
			this._acceptButton.Click += new System.EventHandler(this._acceptButton_Click);
			// 
			// _cancelButton
			// 
			this.gridBagLayout1.SetConstraints(this._cancelButton, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point(388, 97);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new System.Drawing.Size(75, 23);
			this._cancelButton.TabIndex = 2;
			this._cancelButton.Text = "xpButton2";
			this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.BottomMargin = 5;
			this.gridBagLayout1.ContainerControl = this;
			this.gridBagLayout1.HorzFarMargin = 5;
			this.gridBagLayout1.HorzNearMargin = 5;
			this.gridBagLayout1.TopMargin = 5;
			// 
			// _messageLabel
			// 
			this._messageLabel.AutoSize = true;
			this.gridBagLayout1.SetConstraints(this._messageLabel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 3, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this._messageLabel.Location = new System.Drawing.Point(5, 5);
			this.gridBagLayout1.SetMinimumSize(this._messageLabel, new System.Drawing.Size(81, 13));
			this._messageLabel.Name = "_messageLabel";
			this.gridBagLayout1.SetPreferredSize(this._messageLabel, new System.Drawing.Size(81, 13));
			this._messageLabel.Size = new System.Drawing.Size(81, 13);
			this._messageLabel.TabIndex = 3;
			this._messageLabel.Text = "_messageLabel";
			// 
			// layoutPanel1
			// 
			this.gridBagLayout1.SetConstraints(this.layoutPanel1, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.layoutPanel1.Location = new System.Drawing.Point(5, 98);
			this.gridBagLayout1.SetMinimumSize(this.layoutPanel1, new System.Drawing.Size(308, 21));
			this.layoutPanel1.Name = "layoutPanel1";
			this.layoutPanel1.PreferredSize = new System.Drawing.Size(308, 21);
			this.gridBagLayout1.SetPreferredSize(this.layoutPanel1, new System.Drawing.Size(308, 21));
			this.layoutPanel1.Size = new System.Drawing.Size(308, 21);
			this.layoutPanel1.TabIndex = 4;
			// 
			// ListMessageBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(468, 125);
			this.Controls.Add(this.layoutPanel1);
			this.Controls.Add(this._messageLabel);
			this.Controls.Add(this._listBox);
			this.Controls.Add(this._acceptButton);
			this.Controls.Add(this._cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ListMessageBox";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "aaa";
			this.Resize += new System.EventHandler(this.ListMessageBox_Resize);
			this.Load += new System.EventHandler(this.ListMessageBox_Load);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Load runs inside ShowDialog, after _Show has set the message and items, so the
		/// measurements here reflect the real content.
		/// </summary>
		private void ListMessageBox_Load(object sender, System.EventArgs e)
		{
			_SetLocations(false);

			// The Resize handler is detached around the ClientSize change so that
			// _SetLocations(true) does not restretch the list from the layout it is still
			// settling.
			this.Resize -= new EventHandler(ListMessageBox_Resize);
			// The height becomes the button bottom plus 16, which leaves one FULL_MARGIN below the
			// buttons.
			this.ClientSize = new Size(this.ClientSize.Width, this._cancelButton.Bottom + 16);
			this.Resize += new EventHandler(ListMessageBox_Resize);
			
			// The minimum size equals the current size and the maximum keeps the width with an
			// unbounded height, so the user can only make the dialog taller.
			this.MinimumSize = new System.Drawing.Size(this.Width,this.Height);
			this.MaximumSize = new System.Drawing.Size(this.Width,int.MaxValue);


			if(_buttons == MessageBoxButtons.OK)
			{
				_cancelButton.Visible = false;
			}

			_acceptButton.Focus();
		}

		/// <summary>
		/// When resize is false, the layout flows top-down from the measured content. When it is
		/// true, the buttons are anchored to the bottom edge and the list fills the gap above them.
		/// </summary>
		private void _SetLocations(bool resize)
		{
			const int HALF_MARGIN = 8;
			const int FULL_MARGIN = HALF_MARGIN * 2;

			if(!resize)
			{
				this._messageLabel.Location = new Point(FULL_MARGIN, FULL_MARGIN);
				using (Graphics g = this._messageLabel.CreateGraphics())
				{
					// The label spans the client width minus 16 pixels on each side. Its height is
					// the text height measured with wrapping at that width, truncated to an int.
					this._messageLabel.Width = this.ClientSize.Width - (FULL_MARGIN * 2);
					this._messageLabel.Height =
						(int)g.MeasureString(this._messageLabel.Text, this._messageLabel.Font, this._messageLabel.Width).Height;
				}

				this._listBox.Location = new Point(FULL_MARGIN, this._messageLabel.Bottom + HALF_MARGIN);
				this._listBox.Width = this.ClientSize.Width - (FULL_MARGIN * 2);

				// recalculate heights
				int maxHeight = this._listBox.ItemHeight * (this._listBox.Items.Count < 5 ? this._listBox.Items.Count : 5);
				// The item count is capped at 5, and PreferredHeight minus all item rows leaves
				// the list's border overhead. For example, with ItemHeight 13, 8 items and
				// PreferredHeight 108, the overhead is 4 and the height is 65 + 4 = 69, showing
				// five rows.
				int minHeight = this._listBox.PreferredHeight - this._listBox.Items.Count * this._listBox.ItemHeight;
				this._listBox.Height = maxHeight + minHeight;

				// In OK mode both buttons get the same bottom-right spot, so the cancel button's
				// Bottom, used in Load, equals the accept button's.
				if(_buttons == MessageBoxButtons.OK)
				{
					this._acceptButton.Location =
						new Point(this.ClientSize.Width - this._acceptButton.Width - FULL_MARGIN, this._listBox.Bottom + FULL_MARGIN);
					this._cancelButton.Location =
						new Point(this.ClientSize.Width - this._acceptButton.Width - FULL_MARGIN, this._listBox.Bottom + FULL_MARGIN);
				}else
				{
					// With OKCancel, the cancel button sits at the right edge and the accept
					// button sits 8 pixels to its left on the same row.
					this._cancelButton.Location =
						new Point(this.ClientSize.Width - this._cancelButton.Width - FULL_MARGIN, this._listBox.Bottom + FULL_MARGIN);
					this._acceptButton.Location =
						new Point(this._cancelButton.Left - this._acceptButton.Width - HALF_MARGIN, this._cancelButton.Top);
				}
			}

			if(resize)
			{
				if(_buttons == MessageBoxButtons.OK)
				{
					this._cancelButton.Location =
						new Point(this.ClientSize.Width - this._acceptButton.Width - FULL_MARGIN, this.ClientSize.Height - this._cancelButton.Height - FULL_MARGIN);
					this._acceptButton.Location =
						new Point(this.ClientSize.Width - this._acceptButton.Width - FULL_MARGIN, this._cancelButton.Top);
				}else
				{
					this._cancelButton.Location =
						new System.Drawing.Point(this.ClientSize.Width - this._cancelButton.Width - FULL_MARGIN,
							this.ClientSize.Height - this._cancelButton.Height - FULL_MARGIN);
					this._acceptButton.Location =
						new Point(this._cancelButton.Left - this._acceptButton.Width - HALF_MARGIN, this._cancelButton.Top);
				}


				// The list top stays at the label bottom plus 8, so this leaves an 8-pixel gap
				// above the buttons. For example, a label bottom of 40 and a cancel top of 200
				// give a list height of 144.
				this._listBox.Height = 
					this._cancelButton.Top - this._messageLabel.Bottom - HALF_MARGIN - HALF_MARGIN;

			}
		}

		/// <summary>
		/// ShowDialog returns the DialogResult set here.
		/// </summary>
		private void _acceptButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			this.Close();
		}

		private void _cancelButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			this.Close();
		}


		/// <summary>
		/// The using block disposes the form once ShowDialog returns, and the result has already
		/// been captured by then.
		/// </summary>
		public static DialogResult Show(string caption, string message, IList listBoxItems,
			string acceptButtonCaption, string cancelButtonCaption, Color backColor)
		{
			using (ListMessageBox listMessageBox = new ListMessageBox(MessageBoxButtons.OKCancel))
			{
				return _Show(listMessageBox, caption, message, listBoxItems,
					acceptButtonCaption, cancelButtonCaption, backColor);
			}
		}


		/// <summary>
		/// The cancel caption is empty because Load hides the cancel button in OK mode.
		/// </summary>
		public static DialogResult Show(string caption, string message, IList listBoxItems,
			string acceptButtonCaption, Color backColor)
		{
			using (ListMessageBox listMessageBox = new ListMessageBox(MessageBoxButtons.OK))
			{
				return _Show(listMessageBox, caption, message, listBoxItems,
					acceptButtonCaption, string.Empty, backColor);
			}
		}

		/// <summary>
		/// The items are copied one by one from any IList, so a null list throws in the foreach.
		/// Setting BackColor also recolors the list through OnBackColorChanged.
		/// </summary>
		private static DialogResult _Show(ListMessageBox listMessageBox, string caption, string message, IList listBoxItems,
			string acceptButtonCaption, string cancelButtonCaption, Color backColor)
		{
			listMessageBox.Text = caption;
			listMessageBox._messageLabel.Text = message;
			listMessageBox._acceptButton.Text = acceptButtonCaption;
			listMessageBox._cancelButton.Text = cancelButtonCaption;
			listMessageBox.BackColor = backColor;

			foreach (object o in listBoxItems)
			{
				listMessageBox._listBox.Items.Add(o);
			}

			return listMessageBox.ShowDialog();
		}

		/// <summary>
		/// This handler is attached only after Load has finished its own resize, so it always uses
		/// the anchored layout.
		/// </summary>
		private void ListMessageBox_Resize(object sender, System.EventArgs e)
		{
			this._SetLocations(true);
		}

		/// <summary>
		/// This keeps the list background the same as the form's, overriding the Control color set
		/// at initialization.
		/// </summary>
		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);

			this._listBox.BackColor = this.BackColor;
		}
	}
}
