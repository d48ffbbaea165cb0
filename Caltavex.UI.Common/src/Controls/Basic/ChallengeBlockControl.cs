/*
 * A WinForms user control for entering one fixed-length block of hexadecimal characters, laid out
 * by a Syncfusion GridBagLayout as a text box followed by a status image. Keystrokes are filtered,
 * and lowercase a–f is uppercased, before they reach the text box. Each text change recomputes the
 * status (Empty, Partial, Valid or Invalid) and raises BlockEnded when the text length equals
 * BlockLength. Full-length text is judged by a replaceable validation callback. The constructor
 * order matters: components first, then the callback, picture box sizing and finally the text box,
 * whose BlockLength assignment builds the regex and sizes the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using GridBagLayout = Syncfusion.Windows.Forms.Tools.GridBagLayout;

namespace Caltavex.UI.Common.Controls.Basic
{
    public class ChallengeBlockControl: UserControl, IProvideLayoutInformation
    {
        /// <summary>
        /// Receives the whole block text and returns whether it is acceptable; it is consulted only
        /// once the text is at least BlockLength long.
        /// </summary>
        public delegate bool ValidateBlockCallback(string blockText);

        public event EventHandler InvalidCharactersEntered;
        public event EventHandler BackRequested;
        public event EventHandler Paste;
        public event EventHandler BlockEnded;
        public event EventHandler StatusChanged;

        /// <summary>
        /// The BlockLength setter silently ignores smaller values, so a block always holds at least
        /// two characters.
        /// </summary>
        private const int MinimumBlockLength = 2;
        private const int DefaultBlockLength = 9;

        /// <summary>
        /// Loaded once in the static constructor from embedded resources; each stays null if its
        /// resource is not found.
        /// </summary>
        private static readonly Image ValidTextImage;
        private static readonly Image InvalidTextImage;

        /// <summary>
        /// Rebuilt by the BlockLength setter; BlockText uses it to reject anything but zero up to
        /// BlockLength hex digits.
        /// </summary>
        private Regex _matchRegex;

        static ChallengeBlockControl()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resName = typeof(ChallengeBlockControl).Namespace + ".Images.Valid.png";
            var stream = assembly.GetManifestResourceStream(resName);
            if (stream != null)
            {
                ValidTextImage = Image.FromStream(stream);
            }
            resName = typeof(ChallengeBlockControl).Namespace + ".Images.Invalid.png";
            stream = assembly.GetManifestResourceStream(resName);
            if (stream != null)
            {
                InvalidTextImage = Image.FromStream(stream);
            }
        }

        public ChallengeBlockControl()
        {
            InitializeComponent();
            // Installed before InitializeTextBox so that _validationCallback is set before any
            // text event can reach SetControlStatus.
            SetValidationCallback(new ValidateBlockCallback(DefaultValidationCallback));
            InitializePictureBox();
            InitializeTextBox();
            // Goes through the setter, which returns early when the field already holds this
            // value.
            ChallengeStatus = ChallengeStatus.Empty;
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ChallengeStatus ChallengeStatus
        {
            get { return _challengeStatus; }
            set
            {
                // Assigning the current status again changes no image and raises no StatusChanged.
                if (_challengeStatus == value) return;
                _challengeStatus = value;

                // With the image hidden, the status is still stored and StatusChanged still
                // raised, but the picture box is left untouched.
                if (HideStatusImage)
                {
                    if (StatusChanged != null)
                        StatusChanged(this, EventArgs.Empty);
                    return;
                }

                switch (_challengeStatus)
                {
                    case ChallengeStatus.Empty:
                        _validationPictureBox.Image = null;
                        break;
                    case ChallengeStatus.Invalid:
                        _validationPictureBox.Image = InvalidTextImage;
                        break;
                    case ChallengeStatus.Valid:
                        _validationPictureBox.Image = ValidTextImage;
                        break;
                    case ChallengeStatus.Partial:
                        _validationPictureBox.Image = null;
                        break;
                    default:
                        throw new InvalidOperationException("Some of the ChallengeStatus enum values are not covered.");
                }

                if (StatusChanged != null)
                    StatusChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Null is ignored, keeping the previous callback, which starts as
        /// DefaultValidationCallback.
        /// </summary>
        public void SetValidationCallback(ValidateBlockCallback validationCallback)
        {
            if (validationCallback != null)
            {
                _validationCallback = validationCallback;
            }
        }

        /// <summary>
        /// The block length is kept as the text box MaxLength. Setting 4, for example, caps typing
        /// at 4 characters, builds a regex for 0–4 hex digits and resizes the text box to the width
        /// of "DDDD".
        /// </summary>
        public int BlockLength
        {
            get
            {
                return _txtBlock.TextBoxArea.MaxLength;
            }

            set
            {
                if (value < MinimumBlockLength) return;
                _txtBlock.TextBoxArea.MaxLength = value;
                _matchRegex = GetMatchRegex(value);
                SetTextBoxSize();
                UpdateControlSize();
            }
        }

        public string BlockText
        {
            get
            {
                return _txtBlock.TextBoxArea.Text;
            }
            set
            {
                // Null or empty values are ignored, so this setter can never clear a block.
                if (string.IsNullOrEmpty(value)) return;

                // With BlockLength 9, "1a2B" matches and is stored as "1A2B", while "12G" or a
                // 10-digit string is dropped without changing the text.
                var match = _matchRegex.Match(value);
                if (!match.Success) return;

                // Setting Text raises TextChanged, which recomputes the status and may raise
                // BlockEnded.
                _txtBlock.TextBoxArea.Clear();
                _txtBlock.TextBoxArea.Text = value.ToUpper();
            }
        }

        public bool HideStatusImage
        {
            get
            {
                return _hideStatusImage;
            }
            set
            {
                // Setting false does not bring the image back; it reappears on the next status
                // change.
                _hideStatusImage = value;
                if (_hideStatusImage)
                {
                    _validationPictureBox.Image = null;
                }
            }
        }

        /// <summary>
        /// Next and Prev are only stored here; moving focus between blocks is left to the code that
        /// links them.
        /// </summary>
        public ChallengeBlockControl Next
        {
            get { return _next; }
            set { _next = value; }
        }

        public ChallengeBlockControl Prev
        {
            get { return _prev; }
            set { _prev = value; }
        }

        private static Regex GetMatchRegex(int length)
        {
            // Braces are written as '#' and '*' and swapped in afterwards, because literal braces
            // in a string.Format pattern would need escaping; for length 9 the result is
            // ^[0-9a-fA-F]{0,9}$.
            var regex = string.Format("^[0-9a-fA-F]#0,{0}*$", length);
            regex = regex.Replace('#', '{');
            regex = regex.Replace('*', '}');

            return new Regex(regex, RegexOptions.Compiled);
        }

        private void InitializeTextBox()
        {
            // This assignment also creates _matchRegex and sizes the text box and the control, so
            // BlockText cannot be set before this point.
            BlockLength = DefaultBlockLength;
            _txtBlock.TextBoxArea.KeyDown += TextBoxAreaKeyDown;
            _txtBlock.TextBoxArea.TextChanged += TextBoxAreaTextChanged;
            _txtBlock.TextBoxArea.KeyPress += TextBoxAreaKeyPress;
            _txtBlock.TextBoxArea.LostFocus += TextBoxAreaLostFocus;
            _txtBlock.Paste += TxtBlockPaste;
        }

        private void TxtBlockPaste(object sender, EventArgs e)
        {
            if (Paste != null)
                Paste(this, EventArgs.Empty);
        }

        private void TextBoxAreaKeyDown(object sender, KeyEventArgs e)
        {
            // Backspace in an empty block asks the owner to move back, typically to Prev.
            if (e.KeyCode == Keys.Back && _txtBlock.TextBoxArea.TextLength == 0)
            {
                if (BackRequested != null)
                    BackRequested(this, EventArgs.Empty);
            }
        }

        private void TextBoxAreaLostFocus(object sender, EventArgs e)
        {
            // Leaving an empty block does not reset the status; clearing the text already did that
            // through TextChanged.
            if(_txtBlock.TextBoxArea.TextLength > 0)
            {
                SetControlStatus();
            }
        }

        private void SetControlStatus()
        {
            // Status is not evaluated in the designer.
            if (DesignMode) return;

            if (_txtBlock.TextBoxArea.TextLength == 0)
            {
                ChallengeStatus = ChallengeStatus.Empty;
            }
            else if (_txtBlock.TextBoxArea.TextLength < BlockLength)
            {
                ChallengeStatus = ChallengeStatus.Partial;
            }
            else
            {
                // With BlockLength 9, five characters give Partial, while nine characters give
                // Valid only if the callback also accepts them and Invalid otherwise.
                ChallengeStatus = ValidTextLength() && _validationCallback(_txtBlock.TextBoxArea.Text) ?
                                    ChallengeStatus.Valid : ChallengeStatus.Invalid;
            }
        }

        private void TextBoxAreaKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!IsValidCharacters(e.KeyChar))
            {
                // Marking the key handled discards it, so the character never reaches the text
                // box.
                e.Handled = true;

                if (InvalidCharactersEntered != null)
                    InvalidCharactersEntered(this, EventArgs.Empty);

                return;
            }

            // Uppercasing here keeps typed text in the same form that the BlockText setter stores.
            if (e.KeyChar >= 'a' && e.KeyChar <= 'f')
            {
                e.KeyChar = char.ToUpper(e.KeyChar);
            }
        }

        /// <summary>
        /// Separators, punctuation and symbols are rejected; letters and digits pass only if they
        /// are 0–9, A–F or a–f. Anything else, such as control characters like Backspace, passes,
        /// so editing keys keep working.
        /// </summary>
        private static bool IsValidCharacters(char key)
        {
            if (char.IsSeparator(key) ||
                char.IsPunctuation(key) ||
                char.IsSymbol(key))
            {
                return false;
            }

            if (char.IsLetterOrDigit(key))
            {
                return (key >= 'A' && key <= 'F' || key >= 'a' && key <= 'f') || key >= '0' && key <= '9';
            }
            return true;
        }

        protected virtual bool DefaultValidationCallback(string blockText)
        {
            // Subclasses override this; because the constructor wraps it in a delegate, the
            // override is what runs unless SetValidationCallback replaces it.
            return true; // The validation logic should be placed in the derived class.
        }

        private void InitializePictureBox()
        {
            // The picture box slot is sized to the image, so the layout reserves the same space
            // whether or not an image is shown.
            _controlLayoutMgr.SetMinimumSize(_validationPictureBox, ValidTextImage.Size);
            _controlLayoutMgr.SetPreferredSize(_validationPictureBox, ValidTextImage.Size);
        }

        private void TextBoxAreaTextChanged(object sender, EventArgs e)
        {
            SetControlStatus();

            // Raised on every text change that leaves the text exactly BlockLength long, whether
            // the status is Valid or Invalid.
            if (ValidTextLength() && BlockEnded != null)
                BlockEnded(this, EventArgs.Empty);
        }

        private bool ValidTextLength()
        {
            return BlockLength == _txtBlock.TextBoxArea.TextLength;
        }

        private void UpdateControlSize()
        {
            // Layout runs first so the GridBagLayout minimum reflects the new text box width; the
            // control is then resized to that minimum.
            PerformLayout();
            Size = ((IProvideLayoutInformation)this).MinimumSize;
        }

        private void SetTextBoxSize()
        {
            using (var graphics = CreateGraphics())
            {
                // A run of 'D's as long as the block estimates the text width; only the widths
                // change, and the heights the layout manager already holds are kept.
                var text = new string('D', _txtBlock.TextBoxArea.MaxLength);
                var size = graphics.MeasureString(text, Font).ToSize();

                var min = _controlLayoutMgr.GetMinimumSize(_txtBlock);
                _controlLayoutMgr.SetMinimumSize(_txtBlock, new Size(size.Width, min.Height));
                var pref = _controlLayoutMgr.GetPreferredSize(_txtBlock);
                _controlLayoutMgr.SetPreferredSize(_txtBlock, new Size(size.Width, pref.Height));
            }
        }

        #region IProvideLayoutInformation members

        Size IProvideLayoutInformation.MinimumSize
        {
            // Both sizes are computed from the layout manager, so they follow any constraint
            // changes made by SetTextBoxSize and InitializePictureBox.
            get { return Caltavex.UI.Common.Controls.Layout.LayoutUtils.GetMinimumLayoutSize(_controlLayoutMgr); }
        }

        Size IProvideLayoutInformation.PreferredSize
        {
            get { return Caltavex.UI.Common.Controls.Layout.LayoutUtils.GetPreferredLayoutSize(_controlLayoutMgr); }
        }

        #endregion

        #region Dispose/Component Designer generated code

        /// <summary>
        /// The layout manager was created with the components container, so it is disposed along
        /// with it here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private GridBagLayout _controlLayoutMgr;
        private CaltavexWinTextBox _txtBlock;
        private PictureBox _validationPictureBox;
        private bool _hideStatusImage;
        private ValidateBlockCallback _validationCallback;
        private ChallengeStatus _challengeStatus;
        private ChallengeBlockControl _next;
        private ChallengeBlockControl _prev;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Places the text box in column 0 and the picture box in column 1; the sizes set here are
        /// replaced by SetTextBoxSize and UpdateControlSize during construction.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._controlLayoutMgr = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this._txtBlock = new CaltavexWinTextBox();
            this._validationPictureBox = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this._controlLayoutMgr)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._txtBlock)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._validationPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _controlLayoutMgr
            // 
            this._controlLayoutMgr.BottomMargin = 5;
            this._controlLayoutMgr.ContainerControl = this;
            this._controlLayoutMgr.HorzFarMargin = 5;
            this._controlLayoutMgr.HorzNearMargin = 5;
            this._controlLayoutMgr.TopMargin = 5;            
            // 
            // _txtBlock
            // 
            this._controlLayoutMgr.SetConstraints(this._txtBlock, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
            this._txtBlock.DropDownButton = null;
            this._txtBlock.Location = new System.Drawing.Point(44, 5);
            this._txtBlock.Name = "_txtBlock";
            this._txtBlock.Size = new System.Drawing.Size(110, 20);
            this._txtBlock.TabIndex = 0;
            this._txtBlock.TextBoxArea.Name = "";
            this._txtBlock.TextBoxArea.TabIndex = 0;
            this._txtBlock.UIStyle = Xceed.UI.UIStyle.Office2010;
            // 
            // _validationPictureBox
            // 
            this._controlLayoutMgr.SetConstraints(this._validationPictureBox, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._validationPictureBox.Location = new System.Drawing.Point(159, 7);
            this._validationPictureBox.Name = "_validationPictureBox";
            this._validationPictureBox.Size = new System.Drawing.Size(16, 16);
            this._validationPictureBox.TabIndex = 1;
            this._validationPictureBox.TabStop = false;
            // 
            // ChallengeBlockControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._validationPictureBox);
            this.Controls.Add(this._txtBlock);
            this.DoubleBuffered = true;
            this.Name = "ChallengeBlockControl";
            this.Size = new System.Drawing.Size(220, 30);
            ((System.ComponentModel.ISupportInitialize)(this._controlLayoutMgr)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._txtBlock)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._validationPictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion //Dispose/Component Designer generated code
    }
}
