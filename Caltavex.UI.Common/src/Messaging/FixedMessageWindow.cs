/*
 * Builds a fixed-border message dialog from an XML window template: a title, one generated control
 * per component node stacked in rows, then a button row holding submit, an optional dismiss and an
 * optional more-info button, closed off by a spacer panel. Closing is blocked from the constructor
 * onward until a submit or dismiss click sets allowClose_. When the window holds exactly one
 * message and is editable, AfterAddMessage_ can start a timer that resets every top-level input
 * control to its default value and then closes the window. Clicking a subject link opens a modal
 * list of the messages, and the background is painted with a scaled logo and a top stripe.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Messaging.Controls;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Trace;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Messaging
{
    public class FixedMessageWindow : BaseMessageWindow
    {
        #region Constants

        /// <summary>
        /// Serves as the side inset of each content control, the width of the spacer panel that
        /// ends the button row, and the layout's bottom margin.
        /// </summary>
        private const int HORIZONTAL_MARGINS = 15;

        #endregion

        #region private members

        /// <summary>
        /// The three button fields are assigned only inside CreateLayout_; dismiss and more-info
        /// are assigned only when the template turns them on.
        /// </summary>
        private LayoutXPButton btnSubmit_;
        private LayoutXPButton btnMoreInfo_;
        private LayoutXPButton btnDismiss_;

        #endregion

        #region c'tor

        public FixedMessageWindow(bool disableCloseButton, SplitMessagesDelegate splitMessagesDelegate, System.Resources.ResourceManager resourceManager,
                                  WindowTemplate template, IAdditionalDataViewer additionalDataViewer)
            : base(disableCloseButton, splitMessagesDelegate, resourceManager, template, additionalDataViewer, TracerFactory.GetTracer(typeof(FixedMessageWindow)))
        {
            // Editable mode lets GenerateControl produce input controls and keeps the dismiss
            // button and the close timeout available, since both are skipped when ReadOnly is set.
            ReadOnly = false;
            // Blocks closing until a submit or dismiss click sets the flag back to true.
            this.allowClose_ = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = ControlUtils.AgentIcon;
        }

        #endregion

        #region disallow window close

        private void closeTimer_Tick_(object sender, EventArgs e)
        {
            // Stopped first so the handler runs once and the timer cannot tick again while the
            // window is closing.
            closeTimer_.Stop();

            // Set the default value of all input fields in message
            foreach (Control ctrl in Controls)
            {
                // Only direct children implementing IMcInputControl are reset; other controls and
                // nested children are left as they are.
                IMcInputControl input = ctrl as IMcInputControl;
                if (input != null)
                {
                    input.Value = input.DefaultValue;
                }
            }    

            // close the window after the timeout
            Close();
        }

        #endregion

        /// <summary>
        /// This function dynamically creates the UI of the popup window. 
        /// The UI consists from various elements, and each element is defined by the window template.
        /// </summary>
        /// <param name="layoutType">UI type to create</param>
        protected override void CreateLayout_(WindowTemplate.LayoutType layoutType)
        {
            SuspendLayout();

            XmlNode config = Template.GetConfig();

            // The first call creates the container and the layout; later calls reuse both and only
            // drop the existing controls, so the layout can be rebuilt in place.
            if (components_ == null)
            {
                components_ = new System.ComponentModel.Container();
                gridBagLayout_ = new GridBagLayout(components_);
            }
            else
            {
                // Clear all controls from the window.
                // They will be released by the GC later on
                Controls.Clear();
            }

            ((ISupportInitialize)(this.gridBagLayout_)).BeginInit();
            // The horizontal margin constant is reused here as the bottom margin.
            gridBagLayout_.BottomMargin = HORIZONTAL_MARGINS;
            gridBagLayout_.TopMargin = 30;
            gridBagLayout_.ContainerControl = this;

            if (this.disableCloseButton_)
            {
                ControlUtils.DisableCloseButton(this);
            }

            // Picks the child element named by WindowTemplate.Xml.Layout whose
            // WindowTemplate.Xml.type attribute equals the enum member's name, so each layout type
            // maps to one element in the template.
            XmlNode layoutNode = config.SelectSingleNode(string.Format("./{0}[@{1}='{2}']",
                                                        WindowTemplate.Xml.Layout,
                                                        WindowTemplate.Xml.type,
                                                        layoutType.ToString()));

            // Set Title
            Text = MessageCenterUtils.GetNodeText(layoutNode.SelectSingleNode(string.Format("./{0}/{1}", WindowTemplate.Xml.Common, WindowTemplate.Xml.Title)),
                                                            messages_);
            // A width attribute on the config root pins the window width, and fixedWidth_ records
            // that this happened.
            if (null != config.Attributes.GetNamedItem(WindowTemplate.Xml.width))
            {
                Width = int.Parse(config.Attributes[WindowTemplate.Xml.width].Value);
                fixedWidth_ = true;
            }

            // Content controls take rows 1..n and all buttons share row n+1; for example, three
            // components fill rows 1 to 3, the buttons sit in row 4, and GridRow ends at 5.
            // GridColumn advances once per button and once more for the spacer.
            int GridRow = 1;
            int GridColumn = 1;

            // Set Content
            XmlNodeList componentNodes = layoutNode.SelectNodes(string.Format("./{0}/*", WindowTemplate.Xml.Components));
            Control ctrl;
            FillType fillType;

            foreach (XmlNode node in componentNodes)
            {
                ctrl = MessageCenterUtils.GenerateControl(node, messages_, ReadOnly);
                // Name and TabIndex both follow the row number, so tab order matches top-to-bottom
                // order.
                ctrl.Name = string.Format("ctl_{0}", GridRow);
                ctrl.TabIndex = GridRow;
                // Labels and subject controls stretch across the width; every other control keeps
                // its generated size.
                fillType = ctrl is AutoHeightLabel || ctrl is McSubjectControl ? FillType.Horizontal : FillType.None;
                // Each content control starts at column 1 and spans 10 columns, so it covers the
                // button columns laid out below it.
                gridBagLayout_.SetConstraints(ctrl,
                    new GridBagConstraints(1, GridRow++, 10, 1, 1.0, 0.0, AnchorTypes.Left, fillType,
                                           new Insets(HORIZONTAL_MARGINS, 0, HORIZONTAL_MARGINS, 3),
                                           0, 0, false));
                Controls.Add(ctrl);
                // The preferred and minimum sizes are pinned to the size the control was generated
                // with.
                gridBagLayout_.SetPreferredSize(ctrl, ctrl.Size);
                gridBagLayout_.SetMinimumSize(ctrl, ctrl.Size);

                if (ctrl is McSubjectControl)
                {
                    (ctrl as McSubjectControl).LinkClicked += new EventHandler(Subject_LinkClicked_);
                }
            }

            int buttonWidth = 0;

            // A missing submit text throws ArgumentException after the content controls have
            // already been added.
            if (null == config.Attributes.GetNamedItem(WindowTemplate.Xml.submitButtonText))
            {
                throw new ArgumentException("'submitButtonText' is not defined");
            }

            // Set Submit Button
            btnSubmit_ = new LayoutXPButton();
            btnSubmit_.Text = config.Attributes[WindowTemplate.Xml.submitButtonText].Value;
            // AutoSize stays on while the button is added so its natural width can be read, then
            // it is switched off so the shared width can be set later.
            btnSubmit_.AutoSize = true;
            btnSubmit_.DialogResult = DialogResult.OK;
            btnSubmit_.Click += new EventHandler(btnClose_Click_);

            gridBagLayout_.SetConstraints(btnSubmit_,
                new GridBagConstraints(GridColumn++, GridRow, 1, 1, 1.0, 0.0, AnchorTypes.Right, FillType.None,
                                       new Insets(5, 0, 0, 3), 0, 0, false));
            Controls.Add(btnSubmit_);
            // buttonWidth is the wider of submit and dismiss; more-info is not counted. For
            // example, submit at 75 and dismiss at 90 gives both buttons a width of 90.
            buttonWidth = Math.Max(buttonWidth, btnSubmit_.Width);
            btnSubmit_.AutoSize = false;

            // Pressing Enter triggers the submit button.
            AcceptButton = btnSubmit_;

            // Set Dismiss Button
            if (bool.Parse(config.Attributes[WindowTemplate.Xml.showDismissButton].Value) &&
                !ReadOnly)
            {
                if (null == config.Attributes.GetNamedItem(WindowTemplate.Xml.dismissButtonText))
                {
                    throw new ArgumentException("'dismissButtonText' is not defined");
                }

                btnDismiss_ = new LayoutXPButton();
                btnDismiss_.Text = config.Attributes[WindowTemplate.Xml.dismissButtonText].Value;
                btnDismiss_.AutoSize = true;
                btnDismiss_.DialogResult = DialogResult.Cancel;
                btnDismiss_.Click += new EventHandler(btnClose_Click_);

                gridBagLayout_.SetConstraints(btnDismiss_,
                    new GridBagConstraints(GridColumn++, GridRow, 1, 1, 1.0, 0.0, AnchorTypes.Left, FillType.None,
                                           new Insets(5, 0, 0, 3), 0, 0, false));
                Controls.Add(btnDismiss_);
                buttonWidth = Math.Max(buttonWidth, btnDismiss_.Width);
                btnDismiss_.AutoSize = false;
            }

            // Set MoreInfo Button
            if (bool.Parse(config.Attributes[WindowTemplate.Xml.showMoreInfoButton].Value) &&
                additionalDataViewer_.CanShow(messages_[0].AdditionalData))
            {
                if (null == config.Attributes.GetNamedItem(WindowTemplate.Xml.moreInfoButtonText))
                {
                    throw new ArgumentException("'moreInfoButtonText' is not defined");
                }

                btnMoreInfo_ = new LayoutXPButton();
                btnMoreInfo_.Text = config.Attributes[WindowTemplate.Xml.moreInfoButtonText].Value;
                btnMoreInfo_.AutoSize = true;
                btnMoreInfo_.Click += new EventHandler(btnMoreInfo_Click_);

                gridBagLayout_.SetConstraints(btnMoreInfo_,
                    new GridBagConstraints(GridColumn++, GridRow, 1, 1, 0.0, 0.0, AnchorTypes.Left, FillType.None,
                                           new Insets(5, 0, 0, 3), 0, 0, false));
                Controls.Add(btnMoreInfo_);
                btnMoreInfo_.AutoSize = false;
            }

            btnSubmit_.Width = buttonWidth;
            if (null != btnDismiss_) btnDismiss_.Width = buttonWidth;


            // A transparent panel, HORIZONTAL_MARGINS wide and as tall as the submit button, takes
            // the next free column of the button row; GridRow++ then moves past that row.
            Panel panel = new Panel();
            panel.BackColor = Color.Transparent;
            panel.Size = new Size(HORIZONTAL_MARGINS, btnSubmit_.Height);
            gridBagLayout_.SetConstraints(panel,
                new GridBagConstraints(GridColumn++, GridRow++, 1, 1, 0.0, 0.0, AnchorTypes.Left, FillType.None,
                                       new Insets(0, 0, 0, 0), 0, 0, false));

            Controls.Add(panel);

            // Size Window according to content
            CorrectWindowSize_();

            ((ISupportInitialize)(this.gridBagLayout_)).EndInit();
            // Passing true makes the layout run now for the controls that were added.
            ResumeLayout(true);
        }

        private void btnClose_Click_(object sender, EventArgs e)
        {
            // Only submit and dismiss are wired to this handler, so the more-info button never
            // permits closing.
            allowClose_ = true;
        }

        private void Subject_LinkClicked_(object sender, EventArgs e)
        {
            LinkLabelLinkClickedEventArgs args = (LinkLabelLinkClickedEventArgs)e;
            // Only a left-button click on the link opens the message list.
            if (args.Button != MouseButtons.Left)
            {
                return;
            }

            MessageListForm messageListForm;
            // The list form is built under messagesLock_ so messages_ is read consistently, and it
            // is shown outside the lock so the modal loop does not hold it.
            lock (messagesLock_)
            {
                McSubjectControl ctrl = (McSubjectControl)sender;
                messageListForm = new MessageListForm(this, splitMessagesDelegate_, resourceManager_, messages_, ctrl.TooltipSource, ctrl.TooltipSourceDescription);
            }
            // The list form is disposed once its modal loop returns.
            using (messageListForm)
            {
                messageListForm.Text = Text;
                messageListForm.BackColor = BackColor;
                messageListForm.ShowDialog(this);
            }
        }

        private void btnMoreInfo_Click_(object sender, EventArgs e)
        {
            ShowMoreInfo_();
        }

        #region public methods

        /// <summary>
        /// The region label says public, but this override and the one below are protected.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // default background painting
            base.OnPaintBackground(e);

            // Calculate scale ratio for large logo
            float ratio;

            Size windowSize = ClientSize;

            // The large logo is scaled to the client height while keeping its aspect ratio; for
            // example, a 200-pixel-high client and a 50x100 logo give ratio 2 and gap 100, so the
            // logo is drawn 100 wide against the right edge.
            ratio = (float)windowSize.Height / (float)largeLogo_.Height;

            float gap = largeLogo_.Width * ratio;

            // draw large logo
            e.Graphics.DrawImage(largeLogo_, ClientSize.Width - gap, 0, gap, ClientSize.Height);

            // draw stripe on the top
            e.Graphics.FillRectangle(topStripBrush_, 0, 0, ClientSize.Width, smallLogo_.Height);

            // draw small logo
            e.Graphics.DrawImage(smallLogo_, ClientSize.Width - smallLogo_.Width, 0, smallLogo_.Width, smallLogo_.Height);
        }

        /// <summary>
        /// Runs after each added message; only the single-message, editable case can arm the timer.
        /// </summary>
        protected override void AfterAddMessage_(UserMessage msg)
        {
            // Returning here leaves any timer started earlier unchanged.
            if (1 != messages_.Count || ReadOnly)
            {
                // Only enable timeout for singular message windows
                return;
            }

            // The timeout is read in seconds from the template config; int.Parse throws if the
            // value is not numeric.
            int timeout = int.Parse(MessageCenterUtils.GetNodeValue(Template.GetConfig(), WindowTemplate.Xml.timeout));

            if (timeout <= 0)
            {
                // No timeout specified
                return;
            }

            // Start timeout to close window
            closeTimer_ = new Timer();
            closeTimer_.Enabled = false;
            // Converts seconds to the timer's milliseconds; for example, 30 becomes 30000.
            closeTimer_.Interval = timeout * 1000;
            closeTimer_.Tick += new EventHandler(closeTimer_Tick_);
            closeTimer_.Start();
        }
        #endregion
    }
}
