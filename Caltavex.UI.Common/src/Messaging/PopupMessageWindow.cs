using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Messaging.Controls;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Trace;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Messaging
{
	/// <summary>
	/// Read-only notice above the taskbar: the template's content controls stacked one per row
	/// under a branded strip. It loads off screen; the PopupWindowManager places it in the stack
	/// and fades it in when there is room. It closes after the template's timeout (seconds, counted
	/// from the fade-in; none when absent or not positive) or when the user closes it.
	/// </summary>
	public class PopupMessageWindow : BaseMessageWindow
	{
		private const int MARGINS = 10;
		private const int FADE_STEPS = 10;
		private const int FADE_INTERVAL = 40;
		private static readonly Point HiddenLocation = new Point(-32000, -32000);

		private volatile bool showing_;
		private Timer fadeTimer_;

		public PopupMessageWindow(bool disableCloseButton, SplitMessagesDelegate splitMessagesDelegate, ResourceManager resourceManager,
			WindowTemplate template, IAdditionalDataViewer additionalDataViewer)
			: this(disableCloseButton, splitMessagesDelegate, resourceManager, template, additionalDataViewer, TracerFactory.GetTracer(typeof(PopupMessageWindow)))
		{
		}

		protected PopupMessageWindow(bool disableCloseButton, SplitMessagesDelegate splitMessagesDelegate, ResourceManager resourceManager,
			WindowTemplate template, IAdditionalDataViewer additionalDataViewer, Tracer tracer)
			: base(disableCloseButton, splitMessagesDelegate, resourceManager, template, additionalDataViewer, tracer)
		{
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Location = HiddenLocation;
			Opacity = 0;
			if (disableCloseButton)
			{
				ControlUtils.DisableCloseButton(this);
			}
		}

		/// <summary>Set once the window is placed in the stack and fading in.</summary>
		public bool Showing
		{
			get { return showing_; }
		}

		/// <summary>Shows the popup with its own message loop; returns when it is closed.</summary>
		public override void Show()
		{
			Show(false);
		}

		/// <summary>Starts showing the window (from any thread): it fades in, then its timeout runs.</summary>
		public void FadeIn()
		{
			showing_ = true;
			if (IsHandleCreated && InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(StartFadeIn_));
			}
			else
			{
				StartFadeIn_();
			}
		}

		protected override void CreateLayout_(WindowTemplate.LayoutType layoutType)
		{
			SuspendLayout();
			XmlNode config = Template.GetConfig();

			if (components_ == null)
			{
				components_ = new Container();
				gridBagLayout_ = new GridBagLayout(components_);
			}
			else
			{
				Controls.Clear();
			}

			((ISupportInitialize)gridBagLayout_).BeginInit();
			gridBagLayout_.ContainerControl = this;
			gridBagLayout_.TopMargin = smallLogo_.Height + MARGINS / 2;
			gridBagLayout_.BottomMargin = MARGINS;

			XmlNode layoutNode = config.SelectSingleNode(string.Format("./{0}[@{1}='{2}']",
				WindowTemplate.Xml.Layout, WindowTemplate.Xml.type, layoutType.ToString()));
			XmlNode titleNode = layoutNode.SelectSingleNode(string.Format("./{0}/{1}", WindowTemplate.Xml.Common, WindowTemplate.Xml.Title));
			if (titleNode != null)
			{
				Text = MessageCenterUtils.GetNodeText(titleNode, messages_);
			}
			if (config.Attributes.GetNamedItem(WindowTemplate.Xml.width) != null)
			{
				Width = int.Parse(config.Attributes[WindowTemplate.Xml.width].Value);
				fixedWidth_ = true;
			}

			int row = 0;
			foreach (XmlNode node in layoutNode.SelectNodes(string.Format("./{0}/*", WindowTemplate.Xml.Components)))
			{
				Control ctrl = MessageCenterUtils.GenerateControl(node, messages_, ReadOnly);
				ctrl.Name = string.Format("ctl_{0}", row);
				FillType fillType = ctrl is AutoHeightLabel || ctrl is McSubjectControl ? FillType.Horizontal : FillType.None;
				gridBagLayout_.SetConstraints(ctrl, new GridBagConstraints(0, row++, 1, 1, 1.0, 0.0, AnchorTypes.Left, fillType,
					new Insets(MARGINS, 0, MARGINS, 3), 0, 0, false));
				Controls.Add(ctrl);
				gridBagLayout_.SetPreferredSize(ctrl, ctrl.Size);
				gridBagLayout_.SetMinimumSize(ctrl, ctrl.Size);
			}

			CorrectWindowSize_();
			((ISupportInitialize)gridBagLayout_).EndInit();
			ResumeLayout(true);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
			e.Graphics.FillRectangle(topStripBrush_, 0, 0, ClientSize.Width, smallLogo_.Height);
			e.Graphics.DrawImage(smallLogo_, ClientSize.Width - smallLogo_.Width, 0, smallLogo_.Width, smallLogo_.Height);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && fadeTimer_ != null)
			{
				fadeTimer_.Dispose();
			}
			base.Dispose(disposing);
		}

		private void StartFadeIn_()
		{
			if (fadeTimer_ != null)
			{
				return;
			}
			fadeTimer_ = new Timer();
			fadeTimer_.Interval = FADE_INTERVAL;
			fadeTimer_.Tick += fadeTimer_Tick_;
			fadeTimer_.Start();
		}

		private void fadeTimer_Tick_(object sender, EventArgs e)
		{
			Opacity = Math.Min(1.0, Opacity + 1.0 / FADE_STEPS);
			if (Opacity < 1.0)
			{
				return;
			}
			fadeTimer_.Stop();

			string timeout = MessageCenterUtils.GetNodeValue(Template.GetConfig(), WindowTemplate.Xml.timeout);
			if (timeout == null || int.Parse(timeout) <= 0)
			{
				return;
			}
			closeTimer_ = new Timer();
			closeTimer_.Interval = int.Parse(timeout) * 1000;
			closeTimer_.Tick += delegate
			{
				closeTimer_.Stop();
				Close();
			};
			closeTimer_.Start();
		}
	}
}
