/*
 * Splits a license key across eleven text boxes of up to six characters each, laid out in a grid,
 * and rebuilds the key by joining their texts without separators. Every box's TextChanged runs
 * _TextChanged, which re-raises ControlTextChanged, cuts the box to six characters and moves focus
 * to the next box once it is full. Every box's paste event runs
 * _LicenseKeyPartyTextBoxPasteHandler, which clears all boxes, checks the clipboard text with
 * _ValidatePastedLicense and spreads its parts from the pasted-into box onward. Finding the next
 * box relies on the two-digit suffix of each box's Name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Controls.Basic {
	/// <summary>
	/// This class implements a WinForms Control that allows users to paste a previously 
	/// unlocked license key. This control depends on a specific format for license keys: 
	/// xxxxxx-xxxxxx-xxxxxx-xxxxxx-xxxxxx-xxxxxx-xxxxxx-xxxxxx-xxxxxx-xxxxxx-xxxxxx.
	/// This control composes of 11 small textboxes (each with max 6 letters/numbers),
	/// each dedicated to one part mentioned above.
	/// If the user tried to paste something that looks like a valid license key, it
	/// will be pasted inside the different textboxes.
	/// </summary>
	public class LicenseKeyControl : UserControl {
		#region Consts
		private const String LICENSE_KEY_TEXT_BOX_BASE_NAME	= "_t";
		private const int LICENSE_KEY_PART_SIZE				= 6;
		/// <summary>
		/// Equals 6 × 11, because the assembled key carries no '-' separators.
		/// </summary>
		private const int LICENSE_NUM_CHARS					= 66;
		private const int NUMBER_OF_LICENSE_KEY_PARTS		= 11;
		private const char LICENSE_KEY_SPLITTER				= '-';
		#endregion
		#region Members
		private GridBagLayout gridBagLayout1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The last two characters of each box's Name are parsed as its position, 1 to 11, and the
		/// next box is found by rebuilding that name, so renaming a box breaks focus movement and
		/// pasting.
		/// </summary>
		private CustomTextBox _t01;
		private CustomTextBox _t02;
		private CustomTextBox _t03;
		private CustomTextBox _t04;
		private CustomTextBox _t05;
		private CustomTextBox _t06;
		private CustomTextBox _t07;
		private CustomTextBox _t08;
		private CustomTextBox _t09;
		private CustomTextBox _t10;
		private CustomTextBox _t11;
		/// <summary>
		/// Only used as scratch by the LicenseKey getter, which rebuilds it on every read.
		/// </summary>
		private String _licenseKey;
		#endregion
		#region Events

		/// <summary>
		/// Raised whenever the text of one of the license key parts changes.
		/// </summary>
		[Browsable(true)]
		public event EventHandler ControlTextChanged;
		/// <summary>
		/// Re-raises with this control as sender, so subscribers never see which box changed.
		/// </summary>
		private void _ControlTextChanged(Object sender, EventArgs e) {
			if(ControlTextChanged != null) {
				ControlTextChanged(this, e);
			}
		}
		#endregion
		#region Properties
		/// <summary>
		/// Determines whether the control is properly filled.
		/// </summary>
		public bool IsLicenseKeyCompleted {
			// Reaches 66 only when every box holds six characters, given that _TextChanged keeps
			// each box at six or fewer.
			get { return this.LicenseKey.Length == LICENSE_NUM_CHARS; }
		}


		public String LicenseKey {
			get {
				_licenseKey = null;
				// Parts are joined in box order with no '-' between them, so a complete key is 66
				// characters rather than the 76 of the pasted form.
				_licenseKey  = _t01.Text;
				_licenseKey += _t02.Text;
				_licenseKey += _t03.Text;
				_licenseKey += _t04.Text;
				_licenseKey += _t05.Text;
				_licenseKey += _t06.Text;
				_licenseKey += _t07.Text;
				_licenseKey += _t08.Text;
				_licenseKey += _t09.Text;
				_licenseKey += _t10.Text;
				_licenseKey += _t11.Text;
				return _licenseKey;
			}
		}
		#endregion

		#region Construction/Destruction
		public LicenseKeyControl() {
			InitializeComponent();
			ControlUtils.ReduceFlickering(this);
		}

		#endregion
		#region Methods
		/// <summary>
		/// Discards any character except letters and digits.
		/// </summary>
		private void _DiscardNonLetterOrDigitKeyPress(Object sender, System.Windows.Forms.KeyPressEventArgs e) {
			// Control characters such as Backspace pass through so the box can still be edited.
			if(!Char.IsLetterOrDigit(e.KeyChar) && !Char.IsControl(e.KeyChar)) {
				e.Handled = true;
			}
		}

		private void _TextChanged(Object sender, System.EventArgs e) {
			// Forwarded before any cutting, so subscribers may first see over-long text and then
			// get a second notification when the cut re-raises TextChanged.
			_ControlTextChanged(sender, e);

			TextBox textBox = sender as TextBox;

			// We need to be sure that this is one of the license key's small text boxes
			if(textBox.Name.LastIndexOf(LICENSE_KEY_TEXT_BOX_BASE_NAME) != -1) {
				if(textBox.Text.Length == LICENSE_KEY_PART_SIZE) {
					// For example, "_t07" gives 7.
					int curInd = Convert.ToInt32(textBox.Name.Substring(textBox.Name.Length - 2, 2));

					// This is in order to prevent falling off the end of the list...
					// When characters are pushed to the next text box while editing in the
					// middle of the key, the last text box has no next control to move to.
					if(curInd != NUMBER_OF_LICENSE_KEY_PARTS) {
						// A full _t03 moves focus to "_t04"; the D2 format keeps the leading zero.
						Control nextControl = ControlUtils.GetControlByName(Controls, LICENSE_KEY_TEXT_BOX_BASE_NAME + String.Format("{0:D2}", (curInd + 1)));
						nextControl.Focus();
					}
					else {
						textBox.Text = textBox.Text.Substring(0, LICENSE_KEY_PART_SIZE);
					}
				}

				// This is in case the user tries to copy data in unacceptable format...
				if(textBox.Text.Length > LICENSE_KEY_PART_SIZE) {
					// Setting Text re-enters this handler with exactly six characters, which
					// advances focus. For example, "ABCDEFGH" in _t02 becomes "ABCDEF", focus goes
					// to _t03 and "GH" is dropped.
					textBox.Text = textBox.Text.Substring(0, LICENSE_KEY_PART_SIZE);
				}
			}
		}

		private void _ClearTextBoxes() {
			_t01.Text = String.Empty;
			_t02.Text = String.Empty;
			_t03.Text = String.Empty;
			_t04.Text = String.Empty;
			_t05.Text = String.Empty;
			_t06.Text = String.Empty;
			_t07.Text = String.Empty;
			_t08.Text = String.Empty;
			_t09.Text = String.Empty;
			_t10.Text = String.Empty;
			_t11.Text = String.Empty;
		}

		private bool _ValidatePastedLicense(String pastedText) {
			int size = pastedText.Length;
			// Eleven parts of six plus ten separators: 66 + 10 = 76.
			if(size != LICENSE_NUM_CHARS + NUMBER_OF_LICENSE_KEY_PARTS - 1) {
				return false;
			}

			for(int i = 0; i < size; i++) {
				char curChar = pastedText[i];
				if(!curChar.Equals(LICENSE_KEY_SPLITTER) && !Char.IsLetterOrDigit(curChar)) {
					return false;
				}
			}

			for(int i = 1; i < NUMBER_OF_LICENSE_KEY_PARTS - 1; i++) {
				// The separator after part i sits at i × 6 + (i − 1): index 6 for i = 1, index 13
				// for i = 2, index 62 for i = 9.
				int ind = i * LICENSE_KEY_PART_SIZE + (i - 1);

				if(!pastedText[ind].Equals(LICENSE_KEY_SPLITTER)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// This method gets called whenever the user pastes something on one of the license key
		/// small text boxes. It checks if the data in the clipboard is indeed a license, and if it
		/// is, it distributes the license over the boxes.
		/// </summary>
		private bool _LicenseKeyPartyTextBoxPasteHandler(Object sender) {
			// Boxes are cleared before any check, so a rejected paste still leaves the control
			// empty.
			_ClearTextBoxes();
			Object objData = Clipboard.GetDataObject().GetData(DataFormats.Text);
			if((objData == null) || !(objData is String)) {
				return false;
			}

			String pastedText = (String)objData;
			if(!_ValidatePastedLicense(pastedText)) {
				return false;
			}

			TextBox curControl = sender as TextBox;
			// Filling starts at the pasted-into box. Pasting into _t04 puts the first eight parts
			// into _t04 through _t11, then curInd reaches 12 and the rest are dropped.
			int curInd = Convert.ToInt32(curControl.Name.Substring(curControl.Name.Length - 2));

			String[] textParts = pastedText.Split(LICENSE_KEY_SPLITTER);
			foreach(String curTextPart in textParts) {
				String substring = curTextPart.Substring(0, curTextPart.Length > LICENSE_KEY_PART_SIZE ? LICENSE_KEY_PART_SIZE : curTextPart.Length);
				int remainingChars = LICENSE_KEY_PART_SIZE - curControl.Text.Length;
				// Appending fires _TextChanged, which may move focus. The next box is fetched
				// again by name, so filling does not depend on where focus ends up.
				curControl.Text += substring.Substring(0, remainingChars > pastedText.Length ? pastedText.Length : remainingChars);

				if(++curInd > NUMBER_OF_LICENSE_KEY_PARTS) {
					return false;
				}
				curControl = (TextBox)ControlUtils.GetControlByName(Controls, LICENSE_KEY_TEXT_BOX_BASE_NAME + String.Format("{0:D2}", curInd));
			}
			// Every return in this method yields false.
			return false;
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// components owns gridBagLayout1, because the layout was created with that container.
			if( disposing ) {
				if (components != null) {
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
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this._t01 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this._t02 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			this._t03 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			this._t04 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			this._t05 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			this._t06 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			this._t07 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			this._t08 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			this._t09 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			this._t10 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			this._t11 = new Caltavex.UI.Common.Controls.Basic.CustomTextBox();
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
			this.SuspendLayout();
			// 
			// _t01
			// 
			gridBagLayout1.SetConstraints(this._t01, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 10), 0, 0, false));
			this._t01.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t01.Location = new System.Drawing.Point(1, 2);
			this.gridBagLayout1.SetMinimumSize(this._t01, new System.Drawing.Size(60, 21));
			this._t01.Name = "_t01";
			this.gridBagLayout1.SetPreferredSize(this._t01, new System.Drawing.Size(60, 21));
			this._t01.Size = new System.Drawing.Size(52, 21);
			this._t01.TabIndex = 0;
			this._t01.Text = "";
			this._t01.TextChanged += new System.EventHandler(this._TextChanged);
			this._t01.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.ContainerControl = this;
			this.gridBagLayout1.HorzFarMargin = 1;
			this.gridBagLayout1.HorzNearMargin = 1;
			// 
			// _t02
			// 
			gridBagLayout1.SetConstraints(this._t02, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 10), 0, 0, false));
			this._t02.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t02.Location = new System.Drawing.Point(63, 2);
			this.gridBagLayout1.SetMinimumSize(this._t02, new System.Drawing.Size(80, 21));
			this._t02.Name = "_t02";
			this.gridBagLayout1.SetPreferredSize(this._t02, new System.Drawing.Size(80, 21));
			this._t02.Size = new System.Drawing.Size(52, 21);
			this._t02.TabIndex = 1;
			this._t02.Text = "";
			this._t02.TextChanged += new System.EventHandler(this._TextChanged);
			this._t02.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// _t03
			// 
			gridBagLayout1.SetConstraints(this._t03, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 10), 0, 0, false));
			this._t03.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t03.Location = new System.Drawing.Point(125, 2);
			this.gridBagLayout1.SetMinimumSize(this._t03, new System.Drawing.Size(80, 21));
			this._t03.Name = "_t03";
			this.gridBagLayout1.SetPreferredSize(this._t03, new System.Drawing.Size(80, 21));
			this._t03.Size = new System.Drawing.Size(52, 21);
			this._t03.TabIndex = 2;
			this._t03.Text = "";
			this._t03.TextChanged += new System.EventHandler(this._TextChanged);
			this._t03.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// _t04
			// 
			gridBagLayout1.SetConstraints(this._t04, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 10), 0, 0, false));
			this._t04.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t04.Location = new System.Drawing.Point(187, 2);
			this.gridBagLayout1.SetMinimumSize(this._t04, new System.Drawing.Size(80, 21));
			this._t04.Name = "_t04";
			this.gridBagLayout1.SetPreferredSize(this._t04, new System.Drawing.Size(80, 21));
			this._t04.Size = new System.Drawing.Size(52, 21);
			this._t04.TabIndex = 3;
			this._t04.Text = "";
			this._t04.TextChanged += new System.EventHandler(this._TextChanged);
			this._t04.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// _t05
			// 
			gridBagLayout1.SetConstraints(this._t05, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 10), 0, 0, false));
			this._t05.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t05.Location = new System.Drawing.Point(1, 33);
			this.gridBagLayout1.SetMinimumSize(this._t05, new System.Drawing.Size(80, 21));
			this._t05.Name = "_t05";
			this.gridBagLayout1.SetPreferredSize(this._t05, new System.Drawing.Size(80, 21));
			this._t05.Size = new System.Drawing.Size(52, 21);
			this._t05.TabIndex = 4;
			this._t05.Text = "";
			this._t05.TextChanged += new System.EventHandler(this._TextChanged);
			this._t05.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// _t06
			// 
			gridBagLayout1.SetConstraints(this._t06, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 10), 0, 0, false));
			this._t06.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t06.Location = new System.Drawing.Point(63, 33);
			this.gridBagLayout1.SetMinimumSize(this._t06, new System.Drawing.Size(80, 21));
			this._t06.Name = "_t06";
			this.gridBagLayout1.SetPreferredSize(this._t06, new System.Drawing.Size(80, 21));
			this._t06.Size = new System.Drawing.Size(52, 21);
			this._t06.TabIndex = 5;
			this._t06.Text = "";
			this._t06.TextChanged += new System.EventHandler(this._TextChanged);
			this._t06.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// _t07
			// 
			gridBagLayout1.SetConstraints(this._t07, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 10), 0, 0, false));
			this._t07.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t07.Location = new System.Drawing.Point(125, 33);
			this.gridBagLayout1.SetMinimumSize(this._t07, new System.Drawing.Size(80, 21));
			this._t07.Name = "_t07";
			this.gridBagLayout1.SetPreferredSize(this._t07, new System.Drawing.Size(80, 21));
			this._t07.Size = new System.Drawing.Size(52, 21);
			this._t07.TabIndex = 6;
			this._t07.Text = "";
			this._t07.TextChanged += new System.EventHandler(this._TextChanged);
			this._t07.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// _t08
			// 
			gridBagLayout1.SetConstraints(this._t08, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 10), 0, 0, false));
			this._t08.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t08.Location = new System.Drawing.Point(187, 33);
			this.gridBagLayout1.SetMinimumSize(this._t08, new System.Drawing.Size(80, 21));
			this._t08.Name = "_t08";
			this.gridBagLayout1.SetPreferredSize(this._t08, new System.Drawing.Size(80, 21));
			this._t08.Size = new System.Drawing.Size(52, 21);
			this._t08.TabIndex = 7;
			this._t08.Text = "";
			this._t08.TextChanged += new System.EventHandler(this._TextChanged);
			this._t08.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// _t09
			// 
			gridBagLayout1.SetConstraints(this._t09, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this._t09.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t09.Location = new System.Drawing.Point(1, 64);
			this.gridBagLayout1.SetMinimumSize(this._t09, new System.Drawing.Size(80, 21));
			this._t09.Name = "_t09";
			this.gridBagLayout1.SetPreferredSize(this._t09, new System.Drawing.Size(80, 21));
			this._t09.Size = new System.Drawing.Size(52, 21);
			this._t09.TabIndex = 8;
			this._t09.Text = "";
			this._t09.TextChanged += new System.EventHandler(this._TextChanged);
			this._t09.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// _t10
			// 
			gridBagLayout1.SetConstraints(this._t10, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this._t10.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t10.Location = new System.Drawing.Point(63, 64);
			this.gridBagLayout1.SetMinimumSize(this._t10, new System.Drawing.Size(80, 21));
			this._t10.Name = "_t10";
			this.gridBagLayout1.SetPreferredSize(this._t10, new System.Drawing.Size(80, 21));
			this._t10.Size = new System.Drawing.Size(52, 21);
			this._t10.TabIndex = 9;
			this._t10.Text = "";
			this._t10.TextChanged += new System.EventHandler(this._TextChanged);
			this._t10.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// _t11
			// 
			gridBagLayout1.SetConstraints(this._t11, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 2, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right | Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this._t11.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this._t11.Location = new System.Drawing.Point(125, 64);
			this.gridBagLayout1.SetMinimumSize(this._t11, new System.Drawing.Size(80, 21));
			this._t11.Name = "_t11";
			this.gridBagLayout1.SetPreferredSize(this._t11, new System.Drawing.Size(80, 21));
			this._t11.Size = new System.Drawing.Size(52, 21);
			this._t11.TabIndex = 10;
			this._t11.Text = "";
			this._t11.TextChanged += new System.EventHandler(this._TextChanged);
			this._t11.OnPaste += new Caltavex.UI.Common.Controls.Basic.CustomTextBox.PasteHandler(this._LicenseKeyPartyTextBoxPasteHandler);
			// 
			// LicenseKeyControl
			// 
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(224)), ((System.Byte)(226)));
			this.Controls.Add(this._t11);
			this.Controls.Add(this._t10);
			this.Controls.Add(this._t09);
			this.Controls.Add(this._t08);
			this.Controls.Add(this._t07);
			this.Controls.Add(this._t06);
			this.Controls.Add(this._t05);
			this.Controls.Add(this._t04);
			this.Controls.Add(this._t03);
			this.Controls.Add(this._t02);
			this.Controls.Add(this._t01);
			this.Name = "LicenseKeyControl";
			this.Size = new System.Drawing.Size(240, 88);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#endregion
	}
}
