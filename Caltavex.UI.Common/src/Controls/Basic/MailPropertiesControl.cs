/*
 * Provides a mail-settings panel with a subject box, a recipient list and a sender picker backed
 * by a MailManager. InitControl must run first: it stores the resource manager, localizes the
 * labels, stores the manager, fills the sender combo and selects its first entry. Typed recipients
 * are split on comma or semicolon, checked strictly and added to the list box; Recipients and the
 * string helpers read or replace that list. Edit Senders passes an optional host permission check,
 * then opens a senders dialog whose create, edit and delete events update the manager, raise
 * OnApplyMailSenders and refill the combo. OnGuiStateChanged tells the host that subject, sender
 * or recipients changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using Xceed.Editors;
using Xceed.Grid;
using Xceed.UI;

using Syncfusion.Windows.Forms.Tools;

using Caltavex.Common.Mail;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Resources;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class MailPropertiesControl : UserControl
	{ 
        #region Delegation

        /// <summary>
        /// checkPermissions_ calls this with false as the second argument and treats the returned
        /// value as whether access is granted.
        /// </summary>
        public delegate bool CheckPermissionsHandler(string resource, bool trowExc);

        /// <summary>
        /// Raised after a sender change with the manager to apply; the delete path reads e.Cancel
        /// afterwards and aborts the removal if a handler set it.
        /// </summary>
        public delegate void EventApplyMailSendersHandler(MailManager mailManager, CancelEventArgs e);
        public delegate void EventGuiStateChangedHandler();
        /// <summary>
        /// Its result is passed back to the sender details dialog's validation; the dialog itself
        /// is given as the parent form.
        /// </summary>
        public delegate bool EventValidateMailSender(MailSender sender, Form parent);

        #endregion

        #region Constants

        /// <summary>
        /// Resource name passed to the permission check before the senders editor may open.
        /// </summary>
        public const string AdministrationResource = "administration";
        #endregion

        #region Private Data Members

        /// <summary>
        /// Splits typed recipient text; the first entry also joins rejected addresses when they are
        /// written back into the text box.
        /// </summary>
        public readonly char[] Separators = new char[] { ',', ';' };
    
        /// <summary>
        /// Dereferenced without a null check by FillSenders_ and every sender handler, so
        /// InitControl or MailMngr must set it first.
        /// </summary>
        private MailManager mailMng_ = null;

        private ResourceManager resourceManager_ = null;

        /// <summary>
        /// Widest sender text in pixels, measured by FillSenders_; -1 means nothing has been
        /// measured yet.
        /// </summary>
        private int maxItemWidth_ = -1;

        private Syncfusion.Windows.Forms.Tools.GridBagLayout gblMailControl;
        private Xceed.Editors.WinTextBox tbMailSubject;
        private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblMailSubject;
        private Caltavex.UI.Common.Controls.Layout.LayoutXPButton btnAddRecipient;
        private Xceed.Editors.WinTextBox tbRecipients;
        private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblRecipients;
        private Caltavex.UI.Common.Controls.Layout.LayoutXPButton btnRemoveRecipient;
        private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblSender;
        private Caltavex.UI.Common.Controls.Layout.LayoutComboBox cbSender;
        private Caltavex.UI.Common.Controls.Layout.LayoutXPButton btnEditSenders;
        private System.Windows.Forms.ListBox lbxRecipients;
        #endregion

        #region Ctor and Dtor

        public MailPropertiesControl()
        {
            InitializeComponent();
            // Give all the buttons the width of the widest one
            LayoutXPButton.SetButtonsWidthToMax(btnAddRecipient, btnRemoveRecipient, btnEditSenders);

            // The Add button is enabled only while the text box holds text, and Remove only while
            // a recipient is selected; the change handlers keep this in step.
            btnAddRecipient.Enabled = false;
            btnRemoveRecipient.Enabled = false;
        }

        #endregion
        #region Events
        public event EventApplyMailSendersHandler OnApplyMailSenders;
        public event EventGuiStateChangedHandler OnGuiStateChanged;
        public event EventValidateMailSender OnValidateMailSender;
        #endregion
        #region Public Accessors

        /// <summary>
        /// Order matters: resourceManager_ must be set before SetLocalizedText_ reads it, and
        /// mailMng_ before FillSenders_; passing null to SetSelectedSender_ selects the first
        /// sender, if there is one.
        /// </summary>
        public void InitControl(ResourceManager resourceManager, MailManager manager)
		{
            resourceManager_ = resourceManager;
            SetLocalizedText_();
            mailMng_ = manager;
            FillSenders_();
            SetSelectedSender_(null);
		}

        /// <summary>
        /// Appends every item followed by the separator, then drops the last character. For items
        /// "a@x" and "b@y" with ';' this builds "a@x;b@y;" and returns "a@x;b@y". An empty list
        /// returns an empty string.
        /// </summary>
        public string GetRecipientsString(char separator)
		{
			StringBuilder sb = new StringBuilder();
			
			foreach(string recipient in lbxRecipients.Items)
			{
				sb.Append(recipient);
				sb.Append(separator);
			}

			if (sb.Length > 0)			
				sb.Remove(sb.Length-1, 1);
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Addresses are not validated here, unlike the Add button. The Recipients setter trims
		/// each token and drops empty ones, so "a@x; ;b@y;" yields two entries.
		/// </summary>
		public void SetRecipientsFromString(string recipients, char[] separators)
		{
			if (recipients == null)
				throw new ArgumentNullException("recipients"); 
			
			if (separators == null)
				throw new ArgumentNullException("separators"); 
			
			if (separators.Length < 1)
				throw new ArgumentException("At least one separator character is required", "separators"); 
			
			string[] tokens = recipients.Split(separators);
			
			Recipients = tokens;
		}
        #endregion
        #region Public Properties
        /// <summary>
        /// Write-only; while no handler is set, checkPermissions_ grants access.
        /// </summary>
        public CheckPermissionsHandler CheckPermissions
        {
            set { checkPermissionsHandler_ = value; }
        }
        /// <summary>
        /// Setting the manager does not refill the sender combo; FillSenders_ runs only from
        /// InitControl and the create and delete handlers.
        /// </summary>
        public MailManager MailMngr
        {
            set { mailMng_ = value; }
            get { return mailMng_; }
        }
        public string MailSubject
        {
            get { return tbMailSubject.TextBoxArea.Text; }
            set { tbMailSubject.TextBoxArea.Text = value; }
        }

        public bool ShowSubject
        {
            set
            {
                tbMailSubject.Visible = value;
                lblMailSubject.Visible = value;
            }
        }
	
		/// <summary>
		/// The getter copies the items into a new array, so changing that array leaves the list box
		/// unchanged.
		/// </summary>
		public string[] Recipients
		{
			get 
			{
				string[] rcptsArr = new string[lbxRecipients.Items.Count];
				int itemNum = 0;

				foreach(string rcpt in lbxRecipients.Items)
				{
					rcptsArr[itemNum++] = rcpt;
				}
				
				return rcptsArr;
			}
			set
			{
				// A null value is ignored and the current list is kept; any other value replaces
				// the whole list.
				if (value == null)
					return;
				
				// BeginUpdate/EndUpdate suppress repainting while the list is cleared and
				// refilled.
				lbxRecipients.BeginUpdate();
				
				lbxRecipients.Items.Clear();
			
                for (int i = 0; i < value.Length; ++i)
                {
                    string s = value[i].Trim();
                    if (s.Length > 0)
                    {
				        lbxRecipients.Items.Add(s);
                    }
                }

				lbxRecipients.EndUpdate();
			}
		}

		public string From
		{
			get 
			{
				return cbSender.TextBoxArea.Text;
			}
			set 
			{
                // Only a value found among the sender items is shown; anything else clears the
                // text, in line with AllowFreeText being false.
                if (cbSender.Items.Contains(value))				
                {
					cbSender.TextBoxArea.Text = value;
                }
                else
                {
                    cbSender.TextBoxArea.Text = string.Empty;
                }
			}
		}
        #endregion
        #region Private Methods

        #region Fill controls

        /// <summary>
        /// Rebuilds the sender items from mailMng_.Addresses, measuring each one to find the
        /// widest. The previous selection is kept only if that address still exists; otherwise the
        /// text is cleared.
        /// </summary>
        private void FillSenders_()
		{
            string prevSelectedSender = cbSender.TextBoxArea.Text;

            cbSender.Items.Clear();
            cbSender.Columns.Clear();

            string[] senders_array = mailMng_.Addresses;
            maxItemWidth_ = -1;

            foreach (string sender in senders_array)
            {
                ComboBoxItem cbi = new ComboBoxItem(sender);
                cbSender.Items.Add(cbi);
                float width;
                // A Graphics object is created and disposed for each sender; reading Handle
                // creates the text box's window handle if it does not exist yet.
                using (Graphics graphics = Graphics.FromHwnd(cbSender.TextBoxArea.Handle))
                    width = ControlUtils.MeasureDisplayStringWidth(graphics, sender, cbSender.TextBoxArea.Font).Width;
                // The cast truncates, so a width of 123.7 counts as 123.
                maxItemWidth_ = Math.Max(maxItemWidth_, (int)width);
            }

            if (cbSender.Items.Contains(prevSelectedSender))
                cbSender.TextBoxArea.Text = prevSelectedSender;
            else
                cbSender.TextBoxArea.Clear();
        
            SetDropDownWidth_();

            // The drop-down is sized to fit every item, with at least one row, so an empty list
            // still gets one row; with an item height of 16 and 3 senders it becomes 48.
            cbSender.DropDownControl.Height = cbSender.ItemHeight * Math.Max(1, cbSender.Items.Count);
        }

        /// <summary>
        /// The drop-down is as wide as the widest sender plus 20, but never narrower than the
        /// combo; for example, a widest sender of 180 and a combo of 159 give 200. With no senders,
        /// -1 + 20 = 19, so the combo width wins. Each column is stretched to that width, and the
        /// combo height is matched to the subject box.
        /// </summary>
        private void SetDropDownWidth_()
        {
            cbSender.DropDownControl.Width = Math.Max(maxItemWidth_ + 20, cbSender.Width);
            foreach (Column col in cbSender.DropDownControl.Columns)
                col.Width = cbSender.DropDownControl.Width;

            cbSender.Height = tbMailSubject.Height;
        }
		/// <summary>
		/// A non-empty address is selected only if it is among the items; otherwise the current
		/// text stays. A null or empty address selects the first item, if there is one.
		/// </summary>
		private void SetSelectedSender_(string address)
		{
            if (address != null && (address != string.Empty))
            {
                if (cbSender.Items.Contains(address))
                {
                    cbSender.TextBoxArea.Text = address;
                }
            }
            else
            {
                if (cbSender.Items.Count > 0)
                {
                    cbSender.SelectedIndex = 0;
                }
            }
        }
        
		/// <summary>
		/// Needs resourceManager_ set; it replaces the designer's default label and button texts.
		/// </summary>
		private void SetLocalizedText_()
		{
			lblMailSubject.Text = LocalizationUtils.GetString(resourceManager_, Strings.MailSubjectLabelText);
            lblRecipients.Text = LocalizationUtils.GetString(resourceManager_, Strings.MailRecipientsLabelText);
			lblSender.Text = LocalizationUtils.GetString(resourceManager_, Strings.MailChooseSenderLabelText);

			btnAddRecipient.Text = LocalizationUtils.GetString(resourceManager_, Strings.MailAddRecipientButtonText);
			btnRemoveRecipient.Text = LocalizationUtils.GetString(resourceManager_, Strings.MailRemoveRecipientButtonText);
			btnEditSenders.Text = LocalizationUtils.GetString(resourceManager_, Strings.MailEditSendersButtonText);
		}
		#endregion

        #endregion
        #region Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.gblMailControl = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.tbMailSubject = new Xceed.Editors.WinTextBox();
            this.tbRecipients = new Xceed.Editors.WinTextBox();
            this.lbxRecipients = new System.Windows.Forms.ListBox();
            this.btnEditSenders = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.cbSender = new Caltavex.UI.Common.Controls.Layout.LayoutComboBox();
            this.lblSender = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.btnRemoveRecipient = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.btnAddRecipient = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.lblRecipients = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.lblMailSubject = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            ((System.ComponentModel.ISupportInitialize)(this.gblMailControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbMailSubject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbRecipients)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSender)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSender.DropDownControl)).BeginInit();
            this.SuspendLayout();
            // 
            // gblMailControl
            // 
            this.gblMailControl.ContainerControl = this;
            this.gblMailControl.SetConstraints(this.tbMailSubject, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 2, 1, 0D, 0D, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(Syncfusion.Windows.Forms.Tools.AnchorTypes.Right)), ((Syncfusion.Windows.Forms.Tools.FillType)(Syncfusion.Windows.Forms.Tools.FillType.Horizontal)), new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 2, 0), 0, 0, false));
            // 
            // tbMailSubject
            // 
            this.tbMailSubject.DropDownButton = null;
            this.tbMailSubject.Location = new System.Drawing.Point(85, 5);
            this.gblMailControl.SetMinimumSize(this.tbMailSubject, new System.Drawing.Size(296, 20));
            this.tbMailSubject.Name = "tbMailSubject";
            this.gblMailControl.SetPreferredSize(this.tbMailSubject, new System.Drawing.Size(296, 20));
            this.tbMailSubject.Size = new System.Drawing.Size(272, 20);
            this.tbMailSubject.TabIndex = 0;
            this.tbMailSubject.TabStop = true;
            // 
            // tbMailSubject.TextBoxArea
            // 
            this.tbMailSubject.TextBoxArea.MaxLength = 255;
            this.tbMailSubject.TextBoxArea.Name = "";
            this.tbMailSubject.TextBoxArea.TabIndex = 0;
            this.tbMailSubject.TextBoxArea.TabStop = false;
            this.tbMailSubject.TextBoxArea.TextChanged += new System.EventHandler(this.tbMailSubject_TextBoxArea_TextChanged);
            this.tbMailSubject.UIStyle = Xceed.UI.UIStyle.WindowsXP;
            // 
            // tbRecipients
            // 
            this.gblMailControl.SetConstraints(this.tbRecipients, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0D, 0D, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(Syncfusion.Windows.Forms.Tools.AnchorTypes.Left)), ((Syncfusion.Windows.Forms.Tools.FillType)(Syncfusion.Windows.Forms.Tools.FillType.Horizontal)), new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 10, 0), 0, 0, false));
            this.tbRecipients.DropDownButton = null;
            this.tbRecipients.Location = new System.Drawing.Point(85, 36);
            this.gblMailControl.SetMinimumSize(this.tbRecipients, new System.Drawing.Size(216, 20));
            this.tbRecipients.Name = "tbRecipients";
            this.gblMailControl.SetPreferredSize(this.tbRecipients, new System.Drawing.Size(216, 20));
            this.tbRecipients.Size = new System.Drawing.Size(159, 20);
            this.tbRecipients.TabIndex = 1;
            this.tbRecipients.TabStop = true;
            // 
            // tbRecipients.TextBoxArea
            // 
            this.tbRecipients.TextBoxArea.MaxLength = 255;
            this.tbRecipients.TextBoxArea.Name = "";
            this.tbRecipients.TextBoxArea.TabIndex = 1;
            this.tbRecipients.TextBoxArea.TabStop = false;
            this.tbRecipients.TextBoxArea.TextChanged += new System.EventHandler(this.tbRecipients_TextBoxArea_TextChanged);
            this.tbRecipients.UIStyle = Xceed.UI.UIStyle.WindowsXP;
            // 
            // lbxRecipients
            // 
            this.gblMailControl.SetConstraints(this.lbxRecipients, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 1D, 1D, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(Syncfusion.Windows.Forms.Tools.AnchorTypes.Top)), ((Syncfusion.Windows.Forms.Tools.FillType)(Syncfusion.Windows.Forms.Tools.FillType.Both)), new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 10, 0), 0, 0, false));
            this.lbxRecipients.Location = new System.Drawing.Point(85, 68);
            this.gblMailControl.SetMinimumSize(this.lbxRecipients, new System.Drawing.Size(260, 154));
            this.lbxRecipients.Name = "lbxRecipients";
            this.gblMailControl.SetPreferredSize(this.lbxRecipients, new System.Drawing.Size(260, 147));
            this.lbxRecipients.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbxRecipients.Size = new System.Drawing.Size(159, 95);
            this.lbxRecipients.TabIndex = 3;
            this.lbxRecipients.SelectedIndexChanged += new System.EventHandler(this.lbxRecipients_SelectedIndexChanged);
            // 
            // btnEditSenders
            // 
            this.gblMailControl.SetConstraints(this.btnEditSenders, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 4, 1, 1, 0D, 0D, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(Syncfusion.Windows.Forms.Tools.AnchorTypes.Right)), ((Syncfusion.Windows.Forms.Tools.FillType)(Syncfusion.Windows.Forms.Tools.FillType.None)), new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 2, 8), 0, 0, false));
            this.btnEditSenders.HGap = 15;
            this.btnEditSenders.Location = new System.Drawing.Point(254, 176);
            this.btnEditSenders.Name = "btnEditSenders";
            this.btnEditSenders.Size = new System.Drawing.Size(103, 23);
            this.btnEditSenders.TabIndex = 6;
            this.btnEditSenders.Text = "Edit Senders";
            this.btnEditSenders.UIStyle = Xceed.UI.UIStyle.WindowsXP;
            this.btnEditSenders.Click += new System.EventHandler(this.btnEditSenders_Click);
            // 
            // cbSender
            // 
            this.cbSender.AllowFreeText = false;
            this.cbSender.AutosizeColumn = 0;
            this.cbSender.BackColor = System.Drawing.Color.White;
            this.gblMailControl.SetConstraints(this.cbSender, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 4, 1, 1, 1D, 0D, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(Syncfusion.Windows.Forms.Tools.AnchorTypes.Left)), ((Syncfusion.Windows.Forms.Tools.FillType)(Syncfusion.Windows.Forms.Tools.FillType.Horizontal)), new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 10, 8), 0, 0, false));
            // 
            // cbSender.DropDownControl
            // 
            this.cbSender.DropDownControl.TabIndex = 0;
            this.cbSender.DropDownDirection = Xceed.Editors.DropDownDirection.Up;
            this.cbSender.DropDownMinSize = new System.Drawing.Size(10, 10);
            this.cbSender.DropDownResizable = false;
            this.cbSender.IntegralHeight = false;
            this.cbSender.Location = new System.Drawing.Point(85, 177);
            this.cbSender.MaxDropDownItems = 4;
            this.gblMailControl.SetMinimumSize(this.cbSender, new System.Drawing.Size(159, 20));
            this.cbSender.Name = "cbSender";
            this.gblMailControl.SetPreferredSize(this.cbSender, new System.Drawing.Size(159, 20));
            this.cbSender.Size = new System.Drawing.Size(159, 20);
            this.cbSender.TabIndex = 5;
            this.cbSender.TabStop = true;
            // 
            // cbSender.TextBoxArea
            // 
            this.cbSender.TextBoxArea.HideCaret = true;
            this.cbSender.TextBoxArea.Name = "";
            this.cbSender.TextBoxArea.ReadOnly = true;
            this.cbSender.TextBoxArea.TabIndex = 5;
            this.cbSender.TextBoxArea.TabStop = false;
            this.cbSender.TextBoxArea.TextChanged += new System.EventHandler(this.cbSender_TextBoxArea_TextChanged);
            this.cbSender.UIStyle = Xceed.UI.UIStyle.WindowsXP;
            this.cbSender.Resize += new System.EventHandler(this.cbSender_Resize);
            // 
            // lblSender
            // 
            this.lblSender.AutoSize = true;
            this.gblMailControl.SetConstraints(this.lblSender, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 1, 1, 0D, 0D, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(Syncfusion.Windows.Forms.Tools.AnchorTypes.Left)), ((Syncfusion.Windows.Forms.Tools.FillType)(Syncfusion.Windows.Forms.Tools.FillType.None)), new Syncfusion.Windows.Forms.Tools.Insets(2, 10, 0, 8), 0, 0, false));
            this.lblSender.Location = new System.Drawing.Point(2, 181);
            this.lblSender.Name = "lblSender";
            this.lblSender.Size = new System.Drawing.Size(83, 13);
            this.lblSender.TabIndex = 56;
            this.lblSender.Text = "Choose Sender:";
            this.lblSender.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnRemoveRecipient
            // 
            this.gblMailControl.SetConstraints(this.btnRemoveRecipient, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 2, 1, 1, 0D, 0D, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(Syncfusion.Windows.Forms.Tools.AnchorTypes.TopRight)), ((Syncfusion.Windows.Forms.Tools.FillType)(Syncfusion.Windows.Forms.Tools.FillType.None)), new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 2, 0), 0, 0, false));
            this.btnRemoveRecipient.HGap = 15;
            this.btnRemoveRecipient.Location = new System.Drawing.Point(278, 68);
            this.btnRemoveRecipient.Name = "btnRemoveRecipient";
            this.btnRemoveRecipient.Size = new System.Drawing.Size(79, 23);
            this.btnRemoveRecipient.TabIndex = 4;
            this.btnRemoveRecipient.Text = "Remove";
            this.btnRemoveRecipient.UIStyle = Xceed.UI.UIStyle.WindowsXP;
            this.btnRemoveRecipient.Click += new System.EventHandler(this.btnRemoveRecipient_Click);
            // 
            // btnAddRecipient
            // 
            this.gblMailControl.SetConstraints(this.btnAddRecipient, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 1, 0D, 0D, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(Syncfusion.Windows.Forms.Tools.AnchorTypes.Right)), ((Syncfusion.Windows.Forms.Tools.FillType)(Syncfusion.Windows.Forms.Tools.FillType.None)), new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 2, 0), 0, 0, false));
            this.btnAddRecipient.HGap = 15;
            this.btnAddRecipient.Location = new System.Drawing.Point(302, 35);
            this.btnAddRecipient.Name = "btnAddRecipient";
            this.btnAddRecipient.Size = new System.Drawing.Size(55, 23);
            this.btnAddRecipient.TabIndex = 2;
            this.btnAddRecipient.Text = "Add";
            this.btnAddRecipient.UIStyle = Xceed.UI.UIStyle.WindowsXP;
            this.btnAddRecipient.Click += new System.EventHandler(this.btnAddRecipient_Click);
            // 
            // lblRecipients
            // 
            this.lblRecipients.AutoSize = true;
            this.gblMailControl.SetConstraints(this.lblRecipients, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0D, 0D, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(Syncfusion.Windows.Forms.Tools.AnchorTypes.Left)), ((Syncfusion.Windows.Forms.Tools.FillType)(Syncfusion.Windows.Forms.Tools.FillType.None)), new Syncfusion.Windows.Forms.Tools.Insets(2, 10, 0, 0), 0, 0, false));
            this.lblRecipients.Location = new System.Drawing.Point(2, 40);
            this.lblRecipients.Name = "lblRecipients";
            this.lblRecipients.Size = new System.Drawing.Size(60, 13);
            this.lblRecipients.TabIndex = 51;
            this.lblRecipients.Text = "Recipients:";
            this.lblRecipients.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblMailSubject
            // 
            this.lblMailSubject.AutoSize = true;
            this.gblMailControl.SetConstraints(this.lblMailSubject, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0D, 0D, ((Syncfusion.Windows.Forms.Tools.AnchorTypes)(Syncfusion.Windows.Forms.Tools.AnchorTypes.Left)), ((Syncfusion.Windows.Forms.Tools.FillType)(Syncfusion.Windows.Forms.Tools.FillType.None)), new Syncfusion.Windows.Forms.Tools.Insets(2, 5, 0, 0), 0, 0, false));
            this.lblMailSubject.Location = new System.Drawing.Point(2, 8);
            this.lblMailSubject.Name = "lblMailSubject";
            this.lblMailSubject.Size = new System.Drawing.Size(68, 13);
            this.lblMailSubject.TabIndex = 49;
            this.lblMailSubject.Text = "Mail Subject:";
            this.lblMailSubject.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MailPropertiesControl
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(224)), ((System.Byte)(226)));
            this.Controls.Add(this.lbxRecipients);
            this.Controls.Add(this.btnEditSenders);
            this.Controls.Add(this.cbSender);
            this.Controls.Add(this.lblSender);
            this.Controls.Add(this.btnRemoveRecipient);
            this.Controls.Add(this.btnAddRecipient);
            this.Controls.Add(this.tbRecipients);
            this.Controls.Add(this.lblRecipients);
            this.Controls.Add(this.tbMailSubject);
            this.Controls.Add(this.lblMailSubject);
            this.Name = "MailPropertiesControl";
            this.Size = new System.Drawing.Size(359, 207);
            ((System.ComponentModel.ISupportInitialize)(this.gblMailControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbMailSubject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbRecipients)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSender.DropDownControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSender)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
        #region Events

		/// <summary>
		/// Notifies only when the subject becomes 0 or 1 characters long, so listeners hear when it
		/// moves between empty and non-empty; edits that stay above one character do not notify.
		/// </summary>
		private void tbMailSubject_TextBoxArea_TextChanged(object sender, EventArgs e)
		{
			if (tbMailSubject.TextBoxArea.Text.Length <= 1)
			{
				FireOnGuiStateChanged_();
			}
		}
	
		/// <summary>
		/// Fires on every sender text change, including those made by FillSenders_ and the From
		/// setter.
		/// </summary>
		private void cbSender_TextBoxArea_TextChanged(object sender, EventArgs e)
		{
			FireOnGuiStateChanged_();
		}

		private void btnAddRecipient_Click(object sender, EventArgs e)
		{
			if (tbRecipients.TextBoxArea.Text != string.Empty)
			{
				bool shouldUpdate = false;

				lbxRecipients.BeginUpdate();
			
				string[] recipients = tbRecipients.TextBoxArea.Text.Split(Separators);
			
				string recipient = null;
				StringBuilder badRecipients = new StringBuilder();

                for (int i = 0; i < recipients.Length; ++i)
                {
                    recipient = recipients[i].Trim();
                    if (recipient != string.Empty)
                    {
                        if (MailUtils.ValidateEmailAddressStrict(recipient))
                        {
                            lbxRecipients.Items.Add(recipient);
                            shouldUpdate |= true;
                        }
                        else
                        {
                            badRecipients.Append(recipient);
                            badRecipients.Append(Separators[0]);
                        }
                    }
                }

				lbxRecipients.EndUpdate();
				
				// The text box is cleared first so that afterwards it holds only the rejected
				// addresses.
				tbRecipients.TextBoxArea.Clear();
			
				if (badRecipients.Length > 0)
				{
					string msg = badRecipients.ToString();
					// Removes the trailing separator appended after the last rejected address.
					msg = msg.Substring(0, msg.Length-1);
					tbRecipients.TextBoxArea.Text = msg;

					MessageBoxUtils.ShowWarning(LocalizationUtils.GetString(resourceManager_, Strings.MailSenders_BadRecipientAddressesText) + msg,
																LocalizationUtils.GetString(resourceManager_, Strings.MailSenders_BadRecipientAddressesTitle));
				}
				
				// Listeners are notified only when at least one address was added.
				if (shouldUpdate)
					FireOnGuiStateChanged_();
			}
			
			// Focus goes back to the text box so the next address can be typed at once.
			tbRecipients.Select();
		}

		private void btnRemoveRecipient_Click(object sender, EventArgs e)
		{
			bool shouldUpdate = false;

			lbxRecipients.BeginUpdate();

			int idx = lbxRecipients.Items.Count;
			int selectionCount = lbxRecipients.SelectedItems.Count;

			// Walks from the last index down so that RemoveAt never shifts items not yet visited,
			// and stops once every selected item is gone. With 5 items and 1 and 3 selected: index
			// 4 is skipped, 3 is removed, 2 is skipped, 1 is removed and the count reaches zero.
			while (idx > 0 && selectionCount > 0)
			{
				if (lbxRecipients.GetSelected(--idx))
				{
					lbxRecipients.Items.RemoveAt(idx);
					shouldUpdate = true;

					selectionCount--;
				}
			}

			lbxRecipients.SelectedIndex = -1;

			lbxRecipients.EndUpdate();

			if (shouldUpdate)
				FireOnGuiStateChanged_();
		}
		
		/// <summary>
		/// Returns true when no handler is set; otherwise returns the handler's answer for the
		/// resource.
		/// </summary>
		private bool checkPermissions_(string resource, Caltavex.Common.Login.AccessRights.Rights rights)
		{
			bool bRet = true;
			if (checkPermissionsHandler_ != null)
			{
				bRet = checkPermissionsHandler_(resource, false);
			}

			return bRet;
		}

        private CheckPermissionsHandler checkPermissionsHandler_ = null;

		/// <summary>
		/// When access is granted, opens a modal senders list seeded with the manager's addresses
		/// and wires its create, delete and edit events to the handlers below; otherwise shows an
		/// access-denied error.
		/// </summary>
		private void btnEditSenders_Click(object sender, EventArgs e)
		{
			if (checkPermissions_(AdministrationResource, Caltavex.Common.Login.AccessRights.Rights.Write))
			{
				MailSendersList msl = new MailSendersList(resourceManager_);
				msl.SetSenders(mailMng_.Addresses);

				msl.OnCreateNewSender += new MailSendersList.EventCreateNewSenderHandler(mailSendersList_OnCreateNewSender);
				msl.OnDeleteExistingSender += new MailSendersList.EventDeleteExistingSenderHandler(mailSendersList_OnDeleteExistingSender);
				msl.OnEditExistingSender += new MailSendersList.EventEditExistingSenderHandler(mailSendersList_OnEditExistingSender);
				msl.ShowDialog(this.ParentForm);
			}
			else
			{
				MessageBoxUtils.ShowError(LocalizationUtils.GetString(resourceManager_, Strings.AccessDenied_Text),
					LocalizationUtils.GetString(resourceManager_, Strings.AccessDenied_Title));
			}
		}

        #region Mail Senders Handlers
        /// <summary>
        /// On OK, adds the sender to the manager before anything else, so a duplicate throws before
        /// the list dialog or combo change. The host is then notified, the list and combo are
        /// refreshed and the new sender is selected. Only the already-exists error is shown to the
        /// user; other errors propagate.
        /// </summary>
        private void mailSendersList_OnCreateNewSender(object sender, CancelEventArgs e)
		{
			MailSenderDetails msd = new MailSenderDetails(resourceManager_);
			msd.OnValidate += new MailSenderDetails.ValidateMailSenderDetails(senderDetails_OnValidate);
			MailSendersList msl = sender as MailSendersList;

			if (msd.ShowDialog(msl.Parent) == DialogResult.OK)
			{
				MailSender newSender = msd.Sender;

				try
				{
					mailMng_.AddSender(newSender);
					if (OnApplyMailSenders != null)
					{
                        OnApplyMailSenders(mailMng_, e);
					}

					msl.AddSender(newSender.From);
					FillSenders_();
					SetSelectedSender_(msd.Sender.From);
				}
				catch (SOperationAbortedException ex)
				{
					if (ex.Error == Caltavex.Utils.Exceptions.Errors.ERR_RESOURCE_ALREADY_EXISTS)
					{
						string msg = LocalizationUtils.GetString(resourceManager_, Strings.MailSenders_SenderDefined, newSender.From);
						string title = LocalizationUtils.GetString(resourceManager_, Strings.MailSendersListTitle);
						MessageBoxUtils.ShowError(msg, title);
					}
					else
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// A sender with RefCount above zero is refused. Otherwise the removal is first applied to
		/// a new manager built from mailMng_'s string form and offered to the host; if the host
		/// sets Cancel, the real manager and list stay untouched. On success both are updated, the
		/// combo is refilled and the first sender is selected.
		/// </summary>
		private void mailSendersList_OnDeleteExistingSender(object sender, string address, CancelEventArgs e)
		{
			try
			{
				int refCount = mailMng_.GetSender(address).RefCount;
				if (refCount > 0)
				{
					MessageBox.Show(this.ParentForm, 
					LocalizationUtils.GetString(resourceManager_, Strings.MailSenderCannotBeDeletedText),
					LocalizationUtils.GetString(resourceManager_, Strings.MailSenderCannotBeDeletedTitle));
				}
				else
				{
                    MailManager tempManager = new MailManager(mailMng_.ToString());
					tempManager.RemoveSender(address);
					MailSendersList msl = sender as MailSendersList;

					if (OnApplyMailSenders != null)
					{
					OnApplyMailSenders(tempManager, e);
					if (e.Cancel)
					{
							// Removal was denied by upper layer
							MessageBoxUtils.ShowInformation(this.ParentForm,
								LocalizationUtils.GetString(resourceManager_, Strings.MailSenderCannotBeDeletedText),
								LocalizationUtils.GetString(resourceManager_, Strings.MailSenderCannotBeDeletedTitle));
							return;
						}
					}

					msl.RemoveSender(address);
					mailMng_.RemoveSender(address);

					FillSenders_();
					SetSelectedSender_(null);
				}
			}
			catch (SOperationAbortedException ex)
			{
				// A sender that no longer exists gets the same cannot-delete message; any other
				// error is rethrown.
				if (ex.Error == Errors.ERR_RESOURCE_DOES_NOT_EXIST)
				{
					MessageBoxUtils.ShowInformation(this.ParentForm,
						LocalizationUtils.GetString(resourceManager_, Strings.MailSenderCannotBeDeletedText),
						LocalizationUtils.GetString(resourceManager_, Strings.MailSenderCannotBeDeletedTitle));
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Opens the details dialog on the existing sender and, on OK, replaces it through
		/// SetSender, notifies the host and reselects it by its From address; the combo items are
		/// not rebuilt here.
		/// </summary>
		private void mailSendersList_OnEditExistingSender(object sender, string address, CancelEventArgs e)
		{
			MailSenderDetails msd = new MailSenderDetails(mailMng_.GetSender(address), resourceManager_);
			msd.OnValidate += new MailSenderDetails.ValidateMailSenderDetails(senderDetails_OnValidate);
			MailSendersList msl = sender as MailSendersList;

			if (msd.ShowDialog(msl.Parent) == DialogResult.OK)
			{
				MailSender newSender = msd.Sender;

				mailMng_.SetSender(newSender);
				
				if (OnApplyMailSenders != null)
				{
					OnApplyMailSenders(mailMng_, e);
				}

				SetSelectedSender_(msd.Sender.From);
			}
		}
		
		/// <summary>
		/// Accepts the sender when no validation handler is set.
		/// </summary>
		private bool senderDetails_OnValidate(MailSenderDetails sender)
		{
			bool bRet = true;
			MailSender smRawData = sender.Sender;

			if (OnValidateMailSender != null)
			{
				bRet = OnValidateMailSender(smRawData, sender);
			}

			return bRet;

		}
        #endregion

        private void FireOnGuiStateChanged_()
		{
			if (OnGuiStateChanged != null)
			{
				OnGuiStateChanged();
			}
		}
   
		private void tbRecipients_TextBoxArea_TextChanged(object sender, EventArgs e)
		{
			if (tbRecipients.TextBoxArea.Text.Length > 0)
			{
				btnAddRecipient.Enabled = true;
			}
			else
			{
				btnAddRecipient.Enabled = false;
			}

		}

		private void lbxRecipients_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lbxRecipients.SelectedIndex != -1)
			{
				btnRemoveRecipient.Enabled = true;
			}
			else
			{
				btnRemoveRecipient.Enabled = false;
			}
		}
        #endregion

        /// <summary>
        /// The drop-down width depends on the combo width, so it is recomputed whenever the combo
        /// resizes.
        /// </summary>
        private void cbSender_Resize(object sender, EventArgs e)
        {
            SetDropDownWidth_();
        }

        #region Resource Keys

        #region Strings
        /// <summary>
        /// Resource keys that LocalizationUtils.GetString looks up through resourceManager_.
        /// </summary>
        private abstract class Strings
        {
            public const string MailSendersListTitle = "MailSendersListTitle";
            public const string MailSenders_SenderDefined = "MailSenders_SenderDefined";
            public const string MailSubjectLabelText = "MailSubjectLabelText";
            public const string MailRecipientsLabelText = "MailRecipientsLabelText";
            public const string MailChooseSenderLabelText = "MailChooseSenderLabelText";
            public const string MailAddRecipientButtonText = "MailAddRecipientButtonText";
            public const string MailRemoveRecipientButtonText = "MailRemoveRecipientButtonText";
            public const string MailEditSendersButtonText = "MailEditSendersButtonText";
            public const string MailSenderCannotBeDeletedText = "MailSenderCannotBeDeletedText";
            public const string MailSenderCannotBeDeletedTitle = "MailSenderCannotBeDeletedTitle";
            public const string MailSenders_BadRecipientAddressesText = "MailSenders_BadRecipientAddressesText";
            public const string MailSenders_BadRecipientAddressesTitle = "MailSenders_BadRecipientAddressesTitle";

            /// <summary>
            /// Keys for the access-denied error shown by btnEditSenders_Click.
            /// </summary>
            public const string AccessDenied_Text = "ERROR_OAE_TEXT_AccessDenied";
            public const string AccessDenied_Title = "ERROR_OAE_TITLE_AccessDenied";
        }
        #endregion
        #endregion
    }
}
