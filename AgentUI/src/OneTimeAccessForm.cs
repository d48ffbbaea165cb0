/*
 * Shows a modal challenge–response dialog. It displays a random challenge, collects a typed or
 * pasted response, and passes both to the PerformOta subscriber, which decides whether to accept
 * them. The constructor creates 16 random non-zero bytes. OnLoad hex-encodes them, splits them
 * into blocks for four disabled challenge controls, and wires up the four response controls, which
 * are linked through their Next and Prev properties. Each response block is validated on its own,
 * and every status change is rolled up into the summary control and the OK button. On an OK close,
 * checksums are stripped from both sides, and a rejected answer keeps the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Security.Cryptography;

using Caltavex.Utils;
using Caltavex.Utils.Resources;
using Caltavex.Common.Secrets;
using Caltavex.UI.Common.Controls.Basic;
using Caltavex.UI.Common.Controls.Layout;
using Xceed.Editors;
using Xceed.UI;

namespace Agent.UI 
{
  /// <summary>
  /// Closing with OK reads randomSecretBlocks_, which only OnLoad fills, so the form must be loaded
  /// before it can close with an OK result.
  /// </summary>
  public class OneTimeAccessForm : Form
  {
    #region Constants

    /// <summary>
    /// Holds resource keys, not display text. Localize_ looks each key up in the Strings resource
    /// next to this form's namespace.
    /// </summary>
    private static class Strings
    {
      public const string FormTitle = "OneTimeAccessForm_Title";
      public const string ChallengeGroupBoxText = "OneTimeAccessForm_ChallengeGroupBoxText";
      public const string ResponseGroupBoxText = "OneTimeAccessForm_ResponseGroupBoxText";
      public const string LblDescriptionText = "OneTimeAccessForm_LblDescriptionText";
      public const string LblHostNameText = "OneTimeAccessForm_LblHostNameText";
      public const string LblChallengeKeyText = "OneTimeAccessForm_LblChallengeKeyText";
      public const string LblResponseKeyText = "OneTimeAccessForm_LblResponseKeyText";
      public const string BtnCopyChallengeText = "OneTimeAccessForm_BtnCopyChallengeText";
      public const string BtnOkText = "BtnOK";
      public const string BtnCancelText = "BtnCancel";
      public const string LblOtaCompletionNote = "OneTimeAccessForm_LblOtaCompletionNote";

      public const string InvalidResponseText = "OneTimeAccessForm_InvalidResponseText";
      public const string ValidResponseText = "OneTimeAccessForm_ValidResponseText";
      public const string PartialResponseText = "OneTimeAccessForm_PartialResponseText";

      public const string InvalidCharsMsgTitle = "OneTimeAccessForm_InvalidCharsMsgTitle";
      public const string InvalidCharsMsgText = "OneTimeAccessForm_InvalidCharsMsgText";
      public const string InvalidResponseMsgTitle = "OneTimeAccessForm_InvalidResponseMsgTitle";
      public const string InvalidResponseMsgText = "OneTimeAccessForm_InvalidResponseMsgText";

      public const string FormWidth = "OneTimeAccessForm_Width";
      public const string FormHeight = "OneTimeAccessForm_Height";
    }

    #endregion

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Used for both the valid and the invalid summary text, so only the status text tells the two
    /// states apart.
    /// </summary>
    private static readonly Color TextColor = Color.FromArgb(208, 121, 31);
    private Syncfusion.Windows.Forms.Tools.GridBagLayout formLayout_;
    private Caltavex.UI.Common.Controls.Layout.AutoSizeLabel lblDescription_;
    private Caltavex.UI.Common.Controls.Layout.LayoutGroupBox responseGroupBox_;
    private Caltavex.UI.Common.Controls.Layout.LayoutGroupBox challengeGroupBox_;
    private Caltavex.UI.Common.Controls.Layout.LayoutPanel bottomPanel_;
    private Syncfusion.Windows.Forms.Tools.GridBagLayout challengeGroupBoxLayout_;
    private Syncfusion.Windows.Forms.Tools.GridBagLayout responseGroupBoxLayout_;
    private Syncfusion.Windows.Forms.Tools.GridBagLayout bottomPanelLayout_;
    private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblHostNameValue_;
    private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblHostName_;
    private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblChallengeKey_;

    private Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl challengeBlock1_;
    private Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl challengeBlock2_;
    private Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl challengeBlock3_;
    private Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl challengeBlock4_;
    private Caltavex.UI.Common.Controls.Layout.LayoutXPButton btnCopyChallenge_;
    private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblResponseKey_;
    private Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl responseBlock1_;
    private Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl responseBlock2_;
    private Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl responseBlock3_;
    private Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl responseBlock4_;
    private Caltavex.UI.Common.Controls.Basic.ChallengeStatusSummaryControl responseSummary_;
    private Caltavex.UI.Common.Controls.Layout.AutoSizeLabel lblOtaCompletionNote_;
    private Caltavex.UI.Common.Controls.Layout.LayoutXPButton btnCancel_;
    private Caltavex.UI.Common.Controls.Layout.LayoutXPButton btnOk_;
    private Caltavex.UI.Common.Controls.Layout.LayoutPanel pushOkCancelPanel_;

    #region Class members

    /// <summary>
    /// Shared by the copy button and the paste handler, so a copied challenge can be pasted back
    /// and split into the same blocks.
    /// </summary>
    private const string SEPARATOR = "-";
    /// <summary>
    /// Number of random bytes created for each dialog instance.
    /// </summary>
    private const int SECRET_SIZE = 16;

    private byte[] randomSecret_;
    /// <summary>
    /// Challenge blocks as displayed, including any checksum parts. They are set in
    /// DisplaySecretInChallengeBlocks_ and read back on an OK close.
    /// </summary>
    private string[] randomSecretBlocks_;

    /// <summary>
    /// These four message strings are empty until Localize_ runs in OnLoad.
    /// </summary>
    private string invalidCharactersErrorTitle_;
    private string invalidCharactersErrorText_;
    private string invalidResponseErrorTitle_;
    private string invalidResponseErrorText_;

    private string computerName_;

    #endregion

    #region events

    /// <summary>
    /// Raised synchronously while the dialog closes with OK. It gets the checksum-free challenge
    /// and answer strings, and its bool result decides whether the close goes ahead.
    /// </summary>
    public event OneTimeAccessHandler PerformOta;

    #endregion

    #region Constructor

    public OneTimeAccessForm(string computerName)
    {
      InitializeComponent();

      // A new secret is made per instance, so reopening the dialog always shows a fresh challenge.
      randomSecret_ = new byte[SECRET_SIZE];
      RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
      // GetNonZeroBytes never writes a zero byte into the buffer.
      rng.GetNonZeroBytes(randomSecret_);
      computerName_ = computerName;
    }
    #endregion

    #region Event Handlers

    #region Overriden events

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // Must run first: it sets the captions and message strings that the later steps and the
      // event handlers rely on.
      Localize_();

      // Comes after Localize_ because localization does not touch this label; it shows the host
      // name supplied to the constructor.
      lblHostNameValue_.Text = computerName_;

      responseSummary_.InvalidStatusTextColor = TextColor;
      responseSummary_.ValidStatusTextColor = TextColor;

      btnCopyChallenge_.Click += new EventHandler(BtnCopyChallengeClick);
      // Subscribed here rather than in the constructor, so the closing check only exists once the
      // challenge blocks have been filled.
      FormClosing += new FormClosingEventHandler(OneTimeAccessForm_FormClosing);

      DisplaySecretInChallengeBlocks_();

      SubscribeToResponseBlocksEvents_();

      // Runs after Localize_ has set the button captions.
      LayoutXPButton.SetButtonsWidthToMax(new LayoutXPButton[] { btnCancel_, btnOk_ });
    }

    #endregion

    /// <summary>
    /// Any result other than OK closes without checks. OK triggers the summary check and then the
    /// PerformOta decision, and either can cancel the close.
    /// </summary>
    void OneTimeAccessForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      // don't do anything when form is cancel
      if (DialogResult.OK != DialogResult)
        return;

      // if the response does not match - don't close the form
      if (responseSummary_.Status != ChallengeStatus.Valid)
      {
        // Cancelling keeps the dialog and the entered blocks in place. btnOk_ is also disabled
        // unless the summary is Valid.
        e.Cancel = true;
        return;
      }
      // Immediately remove all checksums
      string[] filteredSecretBlocks = SecretUtils.FilterChecksums(randomSecretBlocks_);
      string secretStr = TextUtils.ConcatStrings(String.Empty, filteredSecretBlocks);
      // Immediately remove the all checksums 
      string[] filteredBlocks = new string[] {responseBlock1_.BlockText, responseBlock2_.BlockText, responseBlock3_.BlockText, responseBlock4_.BlockText};
      string[] filteredBlocksWithoutChecksum = SecretUtils.FilterChecksums(filteredBlocks);
      // Blocks are joined with no separator, so the subscriber gets one continuous string for each
      // side.
      string clientAnswerStr = TextUtils.ConcatStrings(String.Empty, filteredBlocksWithoutChecksum);
      // Challenge first, answer second. A false result shows the error and cancels the close, so
      // the user can correct the response.
      if(!PerformOta(secretStr, clientAnswerStr))
      {
          // if the response is rejected - display a message
          MessageBox.Show(this, invalidResponseErrorText_, invalidResponseErrorTitle_, MessageBoxButtons.OK, MessageBoxIcon.Error);

          e.Cancel = true;
          return;
      }
    }

    /// <summary>
    /// Called once from OnLoad. It fills the four challenge controls, and its output is stored for
    /// the closing check.
    /// </summary>
    private void DisplaySecretInChallengeBlocks_()
    {
      string randomSecretStr = HexEncoding.ToString(randomSecret_);
      // At least four blocks must come back, because indices 0 to 3 are read below. The designer
      // gives every block control a BlockLength of 9.
      randomSecretBlocks_ = SecretUtils.CombineAndBreakToBlocks(randomSecretStr);
      challengeBlock1_.BlockText = randomSecretBlocks_[0];
      challengeBlock2_.BlockText = randomSecretBlocks_[1];
      challengeBlock3_.BlockText = randomSecretBlocks_[2];
      challengeBlock4_.BlockText = randomSecretBlocks_[3];
    }

    private void SubscribeToResponseBlocksEvents_()
    {
      // Paste event
      responseBlock1_.Paste += new EventHandler(TxtResponseBlockPaste);
      // Every response block gets the same handler, so a paste into any block spreads over it and
      // the blocks after it.
      responseBlock2_.Paste += new EventHandler(TxtResponseBlockPaste);
      responseBlock3_.Paste += new EventHandler(TxtResponseBlockPaste);
      responseBlock4_.Paste += new EventHandler(TxtResponseBlockPaste);

      // Auto focus
      responseBlock1_.BlockEnded += new EventHandler(TxtResponseBlockEnded);
      // Only blocks 1 to 3 advance focus, since block 4 has no Next. Likewise only blocks 2 to 4
      // can step back, since block 1 has no Prev.
      responseBlock2_.BlockEnded += new EventHandler(TxtResponseBlockEnded);
      responseBlock3_.BlockEnded += new EventHandler(TxtResponseBlockEnded);
      responseBlock2_.BackRequested += new EventHandler(TxtResponseBackRequested);
      responseBlock3_.BackRequested += new EventHandler(TxtResponseBackRequested);
      responseBlock4_.BackRequested += new EventHandler(TxtResponseBackRequested);

      // Validation on block
      responseBlock1_.SetValidationCallback(new ChallengeBlockControl.ValidateBlockCallback(ValidationCallback));
      // All four blocks share one static validator, which holds no per-block state.
      responseBlock2_.SetValidationCallback(new ChallengeBlockControl.ValidateBlockCallback(ValidationCallback));
      responseBlock3_.SetValidationCallback(new ChallengeBlockControl.ValidateBlockCallback(ValidationCallback));
      responseBlock4_.SetValidationCallback(new ChallengeBlockControl.ValidateBlockCallback(ValidationCallback));

      // Validation status changed
      responseBlock1_.StatusChanged += new EventHandler(TxtClngBlockStatusChanged);
      // Every status change recomputes the summary from all four blocks, not just the sender.
      responseBlock2_.StatusChanged += new EventHandler(TxtClngBlockStatusChanged);
      responseBlock3_.StatusChanged += new EventHandler(TxtClngBlockStatusChanged);
      responseBlock4_.StatusChanged += new EventHandler(TxtClngBlockStatusChanged);

      // Each offending entry shows a modal warning with no owner window.
      responseBlock1_.InvalidCharactersEntered += new EventHandler(TxtClngBlockInvalidCharactersEntered);
      responseBlock2_.InvalidCharactersEntered += new EventHandler(TxtClngBlockInvalidCharactersEntered);
      responseBlock3_.InvalidCharactersEntered += new EventHandler(TxtClngBlockInvalidCharactersEntered);
      responseBlock4_.InvalidCharactersEntered += new EventHandler(TxtClngBlockInvalidCharactersEntered);
    }

    private void TxtClngBlockInvalidCharactersEntered(object sender, EventArgs e)
    {
      MessageBox.Show(invalidCharactersErrorText_, invalidCharactersErrorTitle_, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    /// <summary>
    /// Priority order is all Valid, then any Invalid, then any Partial, then Empty. For example,
    /// Valid, Valid, Partial, Invalid gives Invalid, because Invalid is checked before Partial.
    /// </summary>
    private void TxtClngBlockStatusChanged(object sender, EventArgs e)
    {
      if (responseBlock1_.ChallengeStatus == ChallengeStatus.Valid &&
        responseBlock2_.ChallengeStatus == ChallengeStatus.Valid &&
        responseBlock3_.ChallengeStatus == ChallengeStatus.Valid &&
        responseBlock4_.ChallengeStatus == ChallengeStatus.Valid)
      {
        // This is the only branch that enables OK. The designer starts the button disabled.
        btnOk_.Enabled = true;
        responseSummary_.Status = ChallengeStatus.Valid;
      }
      else if (responseBlock1_.ChallengeStatus == ChallengeStatus.Invalid ||
        responseBlock2_.ChallengeStatus == ChallengeStatus.Invalid ||
        responseBlock3_.ChallengeStatus == ChallengeStatus.Invalid ||
        responseBlock4_.ChallengeStatus == ChallengeStatus.Invalid)
      {
        btnOk_.Enabled = false;
        responseSummary_.Status = ChallengeStatus.Invalid;
      }
      else if (responseBlock1_.ChallengeStatus == ChallengeStatus.Partial ||
        responseBlock2_.ChallengeStatus == ChallengeStatus.Partial ||
        responseBlock3_.ChallengeStatus == ChallengeStatus.Partial ||
        responseBlock4_.ChallengeStatus == ChallengeStatus.Partial)
      {
        btnOk_.Enabled = false;
        responseSummary_.Status = ChallengeStatus.Partial;
      }
      else
      {
        // Reached only when no block is Valid-for-all, Invalid or Partial, for example when all
        // four are still empty.
        btnOk_.Enabled = false;
        responseSummary_.Status = ChallengeStatus.Empty;
      }
    }

    private static bool ValidationCallback(string block)
    {
      // Only a Success result counts as valid. Every other ChallengeValidationResult fails the block.
      return SecretUtils.ValidateBlock(block) == ChallengeValidationResult.Success;
    }

    /// <summary>
    /// Registered only on blocks 2 to 4, whose Prev is set in the designer.
    /// </summary>
    private void TxtResponseBackRequested(object sender, EventArgs e)
    {
      ChallengeBlockControl txtCaller = sender as ChallengeBlockControl;
      if (txtCaller == null)
        return;

      txtCaller.Prev.Focus();
    }

    private void TxtResponseBlockEnded(object sender, EventArgs e)
    {
      ChallengeBlockControl txtCaller = sender as ChallengeBlockControl;
      if (txtCaller == null)
        return;
      // Registered only on blocks 1 to 3, whose Next is set in the designer.
      txtCaller.Next.Focus();
    }

    /// <summary>
    /// Splits the clipboard text on the hyphen and writes the parts into the calling block and the
    /// blocks after it.
    /// </summary>
    private void TxtResponseBlockPaste(object sender, EventArgs e)
    {
      // Without plain text on the clipboard, nothing is written.
      if (!Clipboard.ContainsText(TextDataFormat.Text))
        return;

      string clipboardText = Clipboard.GetText(TextDataFormat.Text);

      string[] parts = clipboardText.Split(SEPARATOR.ToCharArray());

      ChallengeBlockControl txtCaller = sender as ChallengeBlockControl;

      if (txtCaller == null || parts.Length == 0)
        return;

      // A paste with no hyphen replaces only the calling block's text.
      if (1 == parts.Length)
        txtCaller.BlockText = parts[0];
      else // copy all parts to corresponding blocks
      {
        // Starts at the block that was pasted into, not at block 1. For example, pasting "A-B-C"
        // into block 3 sets block 3 to A and block 4 to B, then stops because block 4 has no Next,
        // so C is dropped.
        int i = 0;
        do
        {
          // The loop stops at whichever runs out first, the parts or the chain.
          txtCaller.BlockText = parts[i++];
          txtCaller = txtCaller.Next;
        } while (txtCaller != null && i < parts.Length);
      }
    }

    private void BtnCopyChallengeClick(object sender, EventArgs e)
    {
      // Reads the controls' displayed text, so the copied blocks include whatever checksum parts
      // they show.
      string[] blocks = new string[] {challengeBlock1_.BlockText, challengeBlock2_.BlockText, challengeBlock3_.BlockText, challengeBlock4_.BlockText};

      // Joins the blocks with the hyphen, the format the paste handler splits. Passing true keeps
      // the data on the clipboard after the application exits.
      Clipboard.SetDataObject(TextUtils.ConcatStrings(SEPARATOR, blocks), true);
    }

    #endregion

    #region Localization

    /// <summary>
    /// Called from OnLoad. It sets every caption, the summary status texts and the stored message
    /// strings from the resource set.
    /// </summary>
    private void Localize_()
    {
      // The resource base name is this class's namespace followed by ".Strings".
      ResourceManager resources =
        LocalizationUtils.OpenResource(typeof(OneTimeAccessForm).Namespace + ".Strings");

      Text = LocalizationUtils.GetString(resources, Strings.FormTitle);

      // The size comes from resources so translations can resize the form. int.Parse throws if
      // either value is not a whole number.
      int width = int.Parse(LocalizationUtils.GetString(resources, Strings.FormWidth));
      int height = int.Parse(LocalizationUtils.GetString(resources, Strings.FormHeight));

      Size = new Size(width, height);

      challengeGroupBox_.Text = LocalizationUtils.GetString(resources, Strings.ChallengeGroupBoxText);
      responseGroupBox_.Text = LocalizationUtils.GetString(resources, Strings.ResponseGroupBoxText);
      lblHostName_.Text = LocalizationUtils.GetString(resources, Strings.LblHostNameText);
      lblChallengeKey_.Text = LocalizationUtils.GetString(resources, Strings.LblChallengeKeyText);
      lblResponseKey_.Text = LocalizationUtils.GetString(resources, Strings.LblResponseKeyText);
      lblOtaCompletionNote_.Text = LocalizationUtils.GetString(resources, Strings.LblOtaCompletionNote);
      lblDescription_.Text = LocalizationUtils.GetString(resources, Strings.LblDescriptionText);
      btnCopyChallenge_.Text = LocalizationUtils.GetString(resources, Strings.BtnCopyChallengeText);
      btnOk_.Text = LocalizationUtils.GetString(resources, Strings.BtnOkText);
      btnCancel_.Text = LocalizationUtils.GetString(resources, Strings.BtnCancelText);

      // The summary control picks one of these texts to match the Status set in
      // TxtClngBlockStatusChanged.
      responseSummary_.InvalidStatusText = LocalizationUtils.GetString(resources, Strings.InvalidResponseText);
      responseSummary_.ValidStatusText = LocalizationUtils.GetString(resources, Strings.ValidResponseText);
      responseSummary_.PartialStatusText = LocalizationUtils.GetString(resources, Strings.PartialResponseText);
      responseSummary_.EmptyStatusText = LocalizationUtils.GetString(resources, Strings.PartialResponseText);

      // Stored for later, because message boxes are shown from event handlers after this method
      // has released the resources.
      invalidCharactersErrorText_ = LocalizationUtils.GetString(resources, Strings.InvalidCharsMsgText);
      invalidCharactersErrorTitle_ = LocalizationUtils.GetString(resources, Strings.InvalidCharsMsgTitle);
      invalidResponseErrorText_ = LocalizationUtils.GetString(resources, Strings.InvalidResponseMsgText);
      invalidResponseErrorTitle_ = LocalizationUtils.GetString(resources, Strings.InvalidResponseMsgTitle);

      // Runs last, after every string has been read.
      resources.ReleaseAllResources();
    }

    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Frees the designer's container, which owns the GridBagLayout components created with it.
      if( disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.formLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
      this.bottomPanel_ = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
      this.pushOkCancelPanel_ = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
      this.btnCancel_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
      this.btnOk_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
      this.lblOtaCompletionNote_ = new Caltavex.UI.Common.Controls.Layout.AutoSizeLabel();
      this.responseGroupBox_ = new Caltavex.UI.Common.Controls.Layout.LayoutGroupBox();
      this.responseSummary_ = new Caltavex.UI.Common.Controls.Basic.ChallengeStatusSummaryControl();
      this.responseBlock4_ = new Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl();
      this.responseBlock3_ = new Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl();
      this.responseBlock2_ = new Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl();
      this.responseBlock1_ = new Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl();
      this.lblResponseKey_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
      this.challengeGroupBox_ = new Caltavex.UI.Common.Controls.Layout.LayoutGroupBox();
      this.btnCopyChallenge_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
      this.challengeBlock4_ = new Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl();
      this.challengeBlock3_ = new Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl();
      this.challengeBlock2_ = new Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl();
      this.challengeBlock1_ = new Caltavex.UI.Common.Controls.Basic.ChallengeBlockControl();
      this.lblChallengeKey_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
      this.lblHostNameValue_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
      this.lblHostName_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
      this.lblDescription_ = new Caltavex.UI.Common.Controls.Layout.AutoSizeLabel();
      this.challengeGroupBoxLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
      this.responseGroupBoxLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
      this.bottomPanelLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.formLayout_)).BeginInit();
      this.bottomPanel_.SuspendLayout();
      this.responseGroupBox_.SuspendLayout();
      this.challengeGroupBox_.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.challengeGroupBoxLayout_)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.responseGroupBoxLayout_)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.bottomPanelLayout_)).BeginInit();
      this.SuspendLayout();
      // 
      // formLayout_
      // 
      this.formLayout_.BottomMargin = 5;
      this.formLayout_.ContainerControl = this;
      this.formLayout_.HorzFarMargin = 5;
      this.formLayout_.HorzNearMargin = 5;
      this.formLayout_.TopMargin = 5;
      this.formLayout_.SetConstraints(this.bottomPanel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 1, 1, 0D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Bottom, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
      this.bottomPanel_.Controls.Add(this.pushOkCancelPanel_);
      this.bottomPanel_.Controls.Add(this.btnCancel_);
      this.bottomPanel_.Controls.Add(this.btnOk_);
      this.bottomPanel_.Controls.Add(this.lblOtaCompletionNote_);
      this.bottomPanel_.Location = new System.Drawing.Point(5, 367);
      this.formLayout_.SetMinimumSize(this.bottomPanel_, new System.Drawing.Size(364, 110));
      this.bottomPanel_.Name = "_bottomPanel";
      this.bottomPanel_.PreferredSize = new System.Drawing.Size(364, 110);
      this.formLayout_.SetPreferredSize(this.bottomPanel_, new System.Drawing.Size(364, 110));
      this.bottomPanel_.Size = new System.Drawing.Size(364, 110);
      this.bottomPanel_.TabIndex = 3;
      // 
      // pushOkCancelPanel_
      // 
      this.bottomPanelLayout_.SetConstraints(this.pushOkCancelPanel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
      this.pushOkCancelPanel_.Location = new System.Drawing.Point(84, 89);
      this.pushOkCancelPanel_.Name = "_pushOkCancelPanel";
      this.pushOkCancelPanel_.PreferredSize = new System.Drawing.Size(18, 8);
      this.pushOkCancelPanel_.Size = new System.Drawing.Size(18, 8);
      this.pushOkCancelPanel_.TabIndex = 3;
      // 
      // btnCancel_
      // 
      this.btnCancel_.AutoSize = true;
      this.bottomPanelLayout_.SetConstraints(this.btnCancel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Vertical, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
      this.btnCancel_.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel_.HGap = 15;
      this.btnCancel_.Location = new System.Drawing.Point(259, 82);
      this.bottomPanelLayout_.SetMinimumSize(this.btnCancel_, new System.Drawing.Size(95, 23));
      this.btnCancel_.Name = "_btnCancel";
      this.bottomPanelLayout_.SetPreferredSize(this.btnCancel_, new System.Drawing.Size(95, 23));
      this.btnCancel_.Size = new System.Drawing.Size(95, 23);
      this.btnCancel_.TabIndex = 2;
      this.btnCancel_.Text = "_btnCancel";
      // 
      // btnOk_
      // 
      this.btnOk_.AutoSize = true;
      this.bottomPanelLayout_.SetConstraints(this.btnOk_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
      this.btnOk_.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOk_.Enabled = false;
      this.btnOk_.HGap = 15;
      this.btnOk_.Location = new System.Drawing.Point(181, 82);
      this.btnOk_.Name = "_btnOk";
      this.btnOk_.Size = new System.Drawing.Size(73, 23);
      this.btnOk_.TabIndex = 1;
      this.btnOk_.Text = "_btnOk";
      // 
      // lblOtaCompletionNote_
      // 
      this.bottomPanelLayout_.SetConstraints(this.lblOtaCompletionNote_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 3, 1, 0D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
      this.lblOtaCompletionNote_.Location = new System.Drawing.Point(5, 5);
      this.bottomPanelLayout_.SetMinimumSize(this.lblOtaCompletionNote_, new System.Drawing.Size(354, 14));
      this.lblOtaCompletionNote_.Name = "lblOtaCompletionNote_";
      this.bottomPanelLayout_.SetPreferredSize(this.lblOtaCompletionNote_, new System.Drawing.Size(354, 14));
      this.lblOtaCompletionNote_.Size = new System.Drawing.Size(354, 14);
      this.lblOtaCompletionNote_.TabIndex = 0;
      this.lblOtaCompletionNote_.Text = "_lblOtaCompletionNote";
      // 
      // responseGroupBox_
      // 
      this.formLayout_.SetConstraints(this.responseGroupBox_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Vertical, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
      this.responseGroupBox_.Controls.Add(this.responseSummary_);
      this.responseGroupBox_.Controls.Add(this.responseBlock4_);
      this.responseGroupBox_.Controls.Add(this.responseBlock3_);
      this.responseGroupBox_.Controls.Add(this.responseBlock2_);
      this.responseGroupBox_.Controls.Add(this.responseBlock1_);
      this.responseGroupBox_.Controls.Add(this.lblResponseKey_);
      this.responseGroupBox_.Location = new System.Drawing.Point(5, 183);
      this.formLayout_.SetMinimumSize(this.responseGroupBox_, new System.Drawing.Size(364, 179));
      this.responseGroupBox_.Name = "responseGroupBox_";
      this.responseGroupBox_.PreferredSize = new System.Drawing.Size(364, 179);
      this.formLayout_.SetPreferredSize(this.responseGroupBox_, new System.Drawing.Size(364, 179));
      this.responseGroupBox_.Size = new System.Drawing.Size(364, 179);
      this.responseGroupBox_.TabIndex = 2;
      this.responseGroupBox_.TabStop = false;
      this.responseGroupBox_.Text = "_responseGroupBox";
      // 
      // responseSummary_
      // 
      this.responseGroupBoxLayout_.SetConstraints(this.responseSummary_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 3, 1, 1D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
      this.responseSummary_.Location = new System.Drawing.Point(5, 85);
      this.responseGroupBoxLayout_.SetMinimumSize(this.responseSummary_, new System.Drawing.Size(354, 36));
      this.responseSummary_.Name = "responseSummary_";
      this.responseGroupBoxLayout_.SetPreferredSize(this.responseSummary_, new System.Drawing.Size(354, 36));
      this.responseSummary_.Size = new System.Drawing.Size(354, 89);
      this.responseSummary_.Status = Caltavex.UI.Common.Controls.Basic.ChallengeStatus.Empty;
      this.responseSummary_.TabIndex = 8;
      // 
      // responseBlock4_
      // 
      this.responseBlock4_.BlockLength = 9;
      this.responseBlock4_.BlockText = "";
      this.responseGroupBoxLayout_.SetConstraints(this.responseBlock4_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 5), 0, 0, false));
      this.responseBlock4_.HideStatusImage = false;
      this.responseBlock4_.Location = new System.Drawing.Point(206, 50);
      this.responseBlock4_.Name = "responseBlock4_";
      this.responseBlock4_.Next = null;
      this.responseBlock4_.Prev = this.responseBlock3_;
      this.responseBlock4_.Size = new System.Drawing.Size(102, 30);
      this.responseBlock4_.TabIndex = 7;
      // 
      // responseBlock3_
      // 
      this.responseBlock3_.BlockLength = 9;
      this.responseBlock3_.BlockText = "";
      this.responseGroupBoxLayout_.SetConstraints(this.responseBlock3_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 5), 0, 0, false));
      this.responseBlock3_.HideStatusImage = false;
      this.responseBlock3_.Location = new System.Drawing.Point(99, 50);
      this.responseBlock3_.Name = "responseBlock3_";
      this.responseBlock3_.Next = this.responseBlock4_;
      this.responseBlock3_.Prev = this.responseBlock2_;
      this.responseBlock3_.Size = new System.Drawing.Size(102, 30);
      this.responseBlock3_.TabIndex = 6;
      // 
      // responseBlock2_
      // 
      this.responseBlock2_.BlockLength = 9;
      this.responseBlock2_.BlockText = "";
      this.responseGroupBoxLayout_.SetConstraints(this.responseBlock2_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
      this.responseBlock2_.HideStatusImage = false;
      this.responseBlock2_.Location = new System.Drawing.Point(206, 15);
      this.responseBlock2_.Name = "responseBlock2_";
      this.responseBlock2_.Next = this.responseBlock3_;
      this.responseBlock2_.Prev = this.responseBlock1_;
      this.responseBlock2_.Size = new System.Drawing.Size(102, 30);
      this.responseBlock2_.TabIndex = 5;
      // 
      // responseBlock1_
      // 
      this.responseBlock1_.BlockLength = 9;
      this.responseBlock1_.BlockText = "";
      this.responseGroupBoxLayout_.SetConstraints(this.responseBlock1_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 5), 0, 0, false));
      this.responseBlock1_.HideStatusImage = false;
      this.responseBlock1_.Location = new System.Drawing.Point(99, 15);
      this.responseBlock1_.Name = "responseBlock1_";
      this.responseBlock1_.Next = this.responseBlock2_;
      this.responseBlock1_.Prev = null;
      this.responseBlock1_.Size = new System.Drawing.Size(102, 30);
      this.responseBlock1_.TabIndex = 4;
      // 
      // lblResponseKey_
      // 
      this.lblResponseKey_.AutoSize = true;
      this.responseGroupBoxLayout_.SetConstraints(this.lblResponseKey_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 5), 0, 0, false));
      this.lblResponseKey_.Location = new System.Drawing.Point(5, 23);
      this.lblResponseKey_.Name = "lblResponseKey_";
      this.lblResponseKey_.Size = new System.Drawing.Size(89, 13);
      this.lblResponseKey_.TabIndex = 0;
      this.lblResponseKey_.Text = "_lblResponseKey";
      // 
      // challengeGroupBox_
      // 
      this.formLayout_.SetConstraints(this.challengeGroupBox_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Vertical, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
      this.challengeGroupBox_.Controls.Add(this.btnCopyChallenge_);
      this.challengeGroupBox_.Controls.Add(this.challengeBlock4_);
      this.challengeGroupBox_.Controls.Add(this.challengeBlock3_);
      this.challengeGroupBox_.Controls.Add(this.challengeBlock2_);
      this.challengeGroupBox_.Controls.Add(this.challengeBlock1_);
      this.challengeGroupBox_.Controls.Add(this.lblChallengeKey_);
      this.challengeGroupBox_.Controls.Add(this.lblHostNameValue_);
      this.challengeGroupBox_.Controls.Add(this.lblHostName_);
      this.challengeGroupBox_.Location = new System.Drawing.Point(5, 24);
      this.formLayout_.SetMinimumSize(this.challengeGroupBox_, new System.Drawing.Size(364, 154));
      this.challengeGroupBox_.Name = "challengeGroupBox_";
      this.challengeGroupBox_.PreferredSize = new System.Drawing.Size(364, 154);
      this.formLayout_.SetPreferredSize(this.challengeGroupBox_, new System.Drawing.Size(364, 154));
      this.challengeGroupBox_.Size = new System.Drawing.Size(364, 154);
      this.challengeGroupBox_.TabIndex = 1;
      this.challengeGroupBox_.TabStop = false;
      this.challengeGroupBox_.Text = "_challengeGroupBox";
      // 
      // btnCopyChallenge_
      // 
      this.btnCopyChallenge_.AutoSize = true;
      this.challengeGroupBoxLayout_.SetConstraints(this.btnCopyChallenge_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 3, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
      this.btnCopyChallenge_.HGap = 15;
      this.btnCopyChallenge_.Location = new System.Drawing.Point(113, 112);
      this.challengeGroupBoxLayout_.SetMinimumSize(this.btnCopyChallenge_, new System.Drawing.Size(138, 23));
      this.btnCopyChallenge_.Name = "_btnCopyChallenge";
      this.challengeGroupBoxLayout_.SetPreferredSize(this.btnCopyChallenge_, new System.Drawing.Size(138, 23));
      this.btnCopyChallenge_.Size = new System.Drawing.Size(138, 23);
      this.btnCopyChallenge_.TabIndex = 7;
      this.btnCopyChallenge_.Text = "_btnCopyChallenge";
      // 
      // challengeBlock4_
      // 
      this.challengeBlock4_.BlockLength = 9;
      this.challengeBlock4_.BlockText = "";
      this.challengeGroupBoxLayout_.SetConstraints(this.challengeBlock4_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
      this.challengeBlock4_.Enabled = false;
      this.challengeBlock4_.HideStatusImage = true;
      this.challengeBlock4_.Location = new System.Drawing.Point(205, 74);
      this.challengeBlock4_.Name = "challengeBlock4_";
      this.challengeBlock4_.Next = null;
      this.challengeBlock4_.Prev = this.challengeBlock3_;
      this.challengeBlock4_.Size = new System.Drawing.Size(102, 30);
      this.challengeBlock4_.TabIndex = 6;
      // 
      // challengeBlock3_
      // 
      this.challengeBlock3_.BlockLength = 9;
      this.challengeBlock3_.BlockText = "";
      this.challengeGroupBoxLayout_.SetConstraints(this.challengeBlock3_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
      this.challengeBlock3_.Enabled = false;
      this.challengeBlock3_.HideStatusImage = true;
      this.challengeBlock3_.Location = new System.Drawing.Point(98, 72);
      this.challengeBlock3_.Name = "challengeBlock3_";
      this.challengeBlock3_.Next = this.challengeBlock4_;
      this.challengeBlock3_.Prev = this.challengeBlock2_;
      this.challengeBlock3_.Size = new System.Drawing.Size(102, 30);
      this.challengeBlock3_.TabIndex = 5;
      // 
      // challengeBlock2_
      // 
      this.challengeBlock2_.BlockLength = 9;
      this.challengeBlock2_.BlockText = "";
      this.challengeGroupBoxLayout_.SetConstraints(this.challengeBlock2_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
      this.challengeBlock2_.Enabled = false;
      this.challengeBlock2_.HideStatusImage = true;
      this.challengeBlock2_.Location = new System.Drawing.Point(205, 37);
      this.challengeBlock2_.Name = "challengeBlock2_";
      this.challengeBlock2_.Next = this.challengeBlock3_;
      this.challengeBlock2_.Prev = this.challengeBlock1_;
      this.challengeBlock2_.Size = new System.Drawing.Size(102, 30);
      this.challengeBlock2_.TabIndex = 4;
      // 
      // challengeBlock1_
      // 
      this.challengeBlock1_.BlockLength = 9;
      this.challengeBlock1_.BlockText = "";
      this.challengeGroupBoxLayout_.SetConstraints(this.challengeBlock1_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 5), 0, 0, false));
      this.challengeBlock1_.Enabled = false;
      this.challengeBlock1_.HideStatusImage = true;
      this.challengeBlock1_.Location = new System.Drawing.Point(98, 37);
      this.challengeBlock1_.Name = "challengeBlock1_";
      this.challengeBlock1_.Next = this.challengeBlock2_;
      this.challengeBlock1_.Prev = null;
      this.challengeBlock1_.Size = new System.Drawing.Size(102, 30);
      this.challengeBlock1_.TabIndex = 3;
      // 
      // lblChallengeKey_
      // 
      this.lblChallengeKey_.AutoSize = true;
      this.challengeGroupBoxLayout_.SetConstraints(this.lblChallengeKey_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 5), 0, 0, false));
      this.lblChallengeKey_.Location = new System.Drawing.Point(5, 45);
      this.lblChallengeKey_.Name = "lblChallengeKey_";
      this.lblChallengeKey_.Size = new System.Drawing.Size(88, 13);
      this.lblChallengeKey_.TabIndex = 2;
      this.lblChallengeKey_.Text = "_lblChallengeKey";
      // 
      // lblHostNameValue_
      // 
      this.lblHostNameValue_.AutoSize = true;
      this.challengeGroupBoxLayout_.SetConstraints(this.lblHostNameValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 2, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Vertical, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
      this.lblHostNameValue_.Location = new System.Drawing.Point(98, 19);
      this.challengeGroupBoxLayout_.SetMinimumSize(this.lblHostNameValue_, new System.Drawing.Size(100, 13));
      this.lblHostNameValue_.Name = "lblHostNameValue_";
      this.challengeGroupBoxLayout_.SetPreferredSize(this.lblHostNameValue_, new System.Drawing.Size(100, 13));
      this.lblHostNameValue_.Size = new System.Drawing.Size(100, 13);
      this.lblHostNameValue_.TabIndex = 1;
      this.lblHostNameValue_.Text = "_lblHostNameValue";
      // 
      // lblHostName_
      // 
      this.lblHostName_.AutoSize = true;
      this.challengeGroupBoxLayout_.SetConstraints(this.lblHostName_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 5), 0, 0, false));
      this.lblHostName_.Location = new System.Drawing.Point(5, 19);
      this.lblHostName_.Name = "lblHostName_";
      this.lblHostName_.Size = new System.Drawing.Size(73, 13);
      this.lblHostName_.TabIndex = 0;
      this.lblHostName_.Text = "_lblHostName";
      // 
      // lblDescription_
      // 
      this.formLayout_.SetConstraints(this.lblDescription_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Vertical, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
      this.lblDescription_.Location = new System.Drawing.Point(5, 5);
      this.formLayout_.SetMinimumSize(this.lblDescription_, new System.Drawing.Size(364, 14));
      this.lblDescription_.Name = "lblDescription_";
      this.formLayout_.SetPreferredSize(this.lblDescription_, new System.Drawing.Size(364, 14));
      this.lblDescription_.Size = new System.Drawing.Size(364, 14);
      this.lblDescription_.TabIndex = 0;
      this.lblDescription_.Text = "_lblDescription";
      // 
      // challengeGroupBoxLayout_
      // 
      this.challengeGroupBoxLayout_.BottomMargin = 5;
      this.challengeGroupBoxLayout_.ContainerControl = this.challengeGroupBox_;
      this.challengeGroupBoxLayout_.HorzFarMargin = 5;
      this.challengeGroupBoxLayout_.HorzNearMargin = 5;
      this.challengeGroupBoxLayout_.TopMargin = 5;
      // 
      // responseGroupBoxLayout_
      // 
      this.responseGroupBoxLayout_.BottomMargin = 5;
      this.responseGroupBoxLayout_.ContainerControl = this.responseGroupBox_;
      this.responseGroupBoxLayout_.HorzFarMargin = 5;
      this.responseGroupBoxLayout_.HorzNearMargin = 5;
      this.responseGroupBoxLayout_.TopMargin = 15;
      // 
      // bottomPanelLayout_
      // 
      this.bottomPanelLayout_.BottomMargin = 5;
      this.bottomPanelLayout_.ContainerControl = this.bottomPanel_;
      this.bottomPanelLayout_.HorzFarMargin = 5;
      this.bottomPanelLayout_.HorzNearMargin = 5;
      this.bottomPanelLayout_.TopMargin = 5;
      // 
      // OneTimeAccessForm
      // 
      this.AcceptButton = this.btnOk_;
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.CancelButton = this.btnCancel_;
      this.ClientSize = new System.Drawing.Size(374, 482);
      this.Controls.Add(this.bottomPanel_);
      this.Controls.Add(this.responseGroupBox_);
      this.Controls.Add(this.challengeGroupBox_);
      this.Controls.Add(this.lblDescription_);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "OneTimeAccessForm";
      this.ShowInTaskbar = false;
      this.Text = "OneTimeAccessForm";
      ((System.ComponentModel.ISupportInitialize)(this.formLayout_)).EndInit();
      this.bottomPanel_.ResumeLayout(false);
      this.responseGroupBox_.ResumeLayout(false);
      this.responseGroupBox_.PerformLayout();
      this.challengeGroupBox_.ResumeLayout(false);
      this.challengeGroupBox_.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.challengeGroupBoxLayout_)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.responseGroupBoxLayout_)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.bottomPanelLayout_)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
  }
}
