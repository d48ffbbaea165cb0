using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.UI.Common.Messaging.Controls;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Trace;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Messaging
{
	/// <summary>
	/// Base of the Message Center's windows. It keeps the user messages a window shows (one, or
	/// several merged), builds the layout of the template for them (Normal for one, Merged for
	/// more), runs on its own thread until closed, and then answers every message: the dialog
	/// result (OK, else Cancel) and, unless read-only, the value of each input control under its
	/// id; then it marks the messages handled.
	/// </summary>
	public abstract class BaseMessageWindow : Form, IMessageWindow
	{
		#region Fields

		protected readonly bool disableCloseButton_;
		protected readonly SplitMessagesDelegate splitMessagesDelegate_;
		protected readonly ResourceManager resourceManager_;
		protected readonly IAdditionalDataViewer additionalDataViewer_;
		protected readonly Tracer tracer_;

		/// <summary>The messages shown; read and changed under messagesLock_.</summary>
		protected readonly List<UserMessage> messages_ = new List<UserMessage>();
		protected readonly object messagesLock_ = new object();

		protected IContainer components_;
		protected GridBagLayout gridBagLayout_;
		protected Timer closeTimer_;

		/// <summary>While false, the user cannot close the window; Close() always can.</summary>
		protected bool allowClose_ = true;

		/// <summary>Set when the template fixes the window's width; only the height follows the content.</summary>
		protected bool fixedWidth_;

		protected readonly Image smallLogo_;
		protected readonly Image largeLogo_;
		protected readonly Brush topStripBrush_;

		private readonly Guid id_ = Guid.NewGuid();
		private readonly WindowTemplate template_;
		private WindowHandle originalParentWindowHandle_ = new WindowHandle(0);
		private WindowHandle currentParentWindowHandle_ = new WindowHandle(0);
		private IntPtr windowHandle_ = IntPtr.Zero;
		private bool readOnly_ = true;
		private bool allowMerge_;
		private bool topMessage_ = true;
		private bool closeRequested_;
		private bool closing_;
		private bool closed_;

		#endregion

		#region Events

		/// <summary>Raised once the window is loaded.</summary>
		public event EventHandler Loaded;

		/// <summary>Raised when the window is being closed (it is no longer cancelled).</summary>
		public new event EventHandler Closing;

		/// <summary>Raised when the window is closed and its messages are answered.</summary>
		public new event EventHandler Closed;

		#endregion

		#region C'tor

		protected BaseMessageWindow(bool disableCloseButton, SplitMessagesDelegate splitMessagesDelegate, ResourceManager resourceManager,
			WindowTemplate template, IAdditionalDataViewer additionalDataViewer, Tracer tracer)
		{
			if (template == null)
			{
				throw new ArgumentNullException("template");
			}
			if (tracer == null)
			{
				throw new ArgumentNullException("tracer");
			}

			disableCloseButton_ = disableCloseButton;
			splitMessagesDelegate_ = splitMessagesDelegate;
			resourceManager_ = resourceManager;
			template_ = template;
			additionalDataViewer_ = additionalDataViewer;
			tracer_ = tracer;

			smallLogo_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.SMALL_LOGO)));
			largeLogo_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.LARGE_LOGO)));
			topStripBrush_ = new SolidBrush(ControlUtils.ColorFromString(BrandingUtils.GetText(MessageCenterConstants.MESSAGE_WINDOW_STRIP_COLOR)));
			BackColor = ControlUtils.ColorFromString(BrandingUtils.GetText(MessageCenterConstants.MESSAGE_WINDOW_BACK_COLOR));

			MaximizeBox = false;
			MinimizeBox = false;
			TopMost = true;
			StartPosition = FormStartPosition.CenterScreen;
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
		}

		#endregion

		#region IMessageWindow Members

		public Guid Id
		{
			get { return id_; }
		}

		public bool ReadOnly
		{
			get { return readOnly_; }
			protected set { readOnly_ = value; }
		}

		public bool AllowMerge
		{
			get { return allowMerge_; }
			set { allowMerge_ = value; }
		}

		public WindowHandle OriginalParentWindowHandle
		{
			get { return originalParentWindowHandle_; }
		}

		public WindowHandle CurrentParentWindowHandle
		{
			get { return currentParentWindowHandle_; }
		}

		/// <summary>The window's handle, kept when it is created so that other threads may read it.</summary>
		public IntPtr WindowHandle
		{
			get { return windowHandle_; }
		}

		public bool TopMessage
		{
			get { return topMessage_; }
			set { topMessage_ = value; }
		}

		public WindowTemplate Template
		{
			get { return template_; }
		}

		/// <summary>
		/// Adds the message (from any thread) and lays the window out again. The first message gives
		/// the window its parent handles.
		/// </summary>
		public void AddMessage(UserMessage msg)
		{
			if (msg == null)
			{
				throw new ArgumentNullException("msg");
			}
			lock (messagesLock_)
			{
				if (closed_)
				{
					throw new InvalidOperationException("The message window is already closed");
				}
				if (messages_.Count == 0)
				{
					currentParentWindowHandle_ = new WindowHandle(Convert.ToInt32(msg[MessageContextItems.ParentWindowHandle_Int]));
					originalParentWindowHandle_ = msg.ContainsItem(MessageContextItems.OriginalParentWindowHandle_Int)
						? new WindowHandle(Convert.ToInt32(msg[MessageContextItems.OriginalParentWindowHandle_Int]))
						: currentParentWindowHandle_;
				}
				messages_.Add(msg);
			}
			MessagesChanged_(msg);
		}

		/// <summary>Takes the message out of the window (it is not answered here) and lays the window out again.</summary>
		public void RemoveMessage(UserMessage msg)
		{
			lock (messagesLock_)
			{
				messages_.Remove(msg);
			}
			MessagesChanged_(null);
		}

		/// <summary>Shows the window as a dialog and returns when it is closed.</summary>
		public new virtual void Show()
		{
			Show(true);
		}

		/// <summary>
		/// Shows the window on this thread and returns when it is closed: modal over the message's
		/// parent window, or else with a message loop of its own.
		/// </summary>
		public void Show(bool modal)
		{
			if (!modal)
			{
				Application.Run(this);
			}
			else if (currentParentWindowHandle_.Handle != IntPtr.Zero)
			{
				ShowDialog(currentParentWindowHandle_);
			}
			else
			{
				ShowDialog();
			}
			// A dialog also ends when it is hidden, without closing: its messages are answered here.
			AnswerMessages_();
		}

		/// <summary>Closes the window from any thread, whether or not the user may close it.</summary>
		public new void Close()
		{
			if (IsHandleCreated && InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(Close));
				return;
			}
			allowClose_ = true;
			if (!IsHandleCreated)
			{
				// Not shown yet: it closes as soon as it is loaded.
				closeRequested_ = true;
				return;
			}
			base.Close();
		}

		#endregion

		#region Layout

		/// <summary>Builds the window's controls from the template's layout of that type.</summary>
		protected abstract void CreateLayout_(WindowTemplate.LayoutType layoutType);

		/// <summary>Called after a message is added and the layout is built.</summary>
		protected virtual void AfterAddMessage_(UserMessage msg)
		{
		}

		/// <summary>Sizes the window to its laid out content (the height only when the width is fixed).</summary>
		protected void CorrectWindowSize_()
		{
			Size content = gridBagLayout_.PreferredLayoutSize();
			int width = content.Width + gridBagLayout_.HorzNearMargin + gridBagLayout_.HorzFarMargin;
			int height = content.Height + gridBagLayout_.TopMargin + gridBagLayout_.BottomMargin;
			ClientSize = new Size(fixedWidth_ ? ClientSize.Width : width, height);
		}

		/// <summary>Shows the additional data of the window's first message.</summary>
		protected void ShowMoreInfo_()
		{
			UserMessage first;
			lock (messagesLock_)
			{
				first = messages_[0];
			}
			additionalDataViewer_.Show(this, first.AdditionalData);
		}

		private void MessagesChanged_(UserMessage added)
		{
			if (IsHandleCreated && InvokeRequired)
			{
				BeginInvoke(new Action<UserMessage>(MessagesChanged_), added);
				return;
			}
			int count;
			lock (messagesLock_)
			{
				count = messages_.Count;
			}
			if (count == 0)
			{
				return;
			}
			CreateLayout_(count > 1 && template_.SupportsMerge ? WindowTemplate.LayoutType.Merged : WindowTemplate.LayoutType.Normal);
			if (added != null)
			{
				AfterAddMessage_(added);
			}
		}

		#endregion

		#region Form events

		protected override void OnHandleCreated(EventArgs e)
		{
			windowHandle_ = Handle;
			base.OnHandleCreated(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (Loaded != null)
			{
				Loaded(this, EventArgs.Empty);
			}
			if (closeRequested_)
			{
				BeginInvoke(new MethodInvoker(Close));
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!allowClose_ && e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				// Mono closes a dialog as soon as a button sets its result, before the button's
				// Click handlers run; the result stands if a handler then allows the close.
				DialogResult pending = DialogResult;
				if (pending != DialogResult.None && IsHandleCreated)
				{
					BeginInvoke(new MethodInvoker(delegate
					{
						if (allowClose_)
						{
							DialogResult = pending;
						}
					}));
				}
			}
			base.OnFormClosing(e);
			if (!e.Cancel)
			{
				closing_ = true;
				allowMerge_ = false;
				if (closeTimer_ != null)
				{
					closeTimer_.Stop();
				}
				if (Closing != null)
				{
					Closing(this, EventArgs.Empty);
				}
			}
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// A dialog that hides itself ends; Mono's dialog loop goes on, so it is closed here.
			if (!Visible && Modal && IsHandleCreated && !closing_)
			{
				BeginInvoke(new MethodInvoker(Close));
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			AnswerMessages_();
		}

		/// <summary>Answers the messages and raises Closed, once.</summary>
		private void AnswerMessages_()
		{
			string result = DialogResult == DialogResult.OK ? MessageContextValues.DialogResult_OK : MessageContextValues.DialogResult_Cancel;
			lock (messagesLock_)
			{
				if (closed_)
				{
					return;
				}
				closed_ = true;
				foreach (UserMessage msg in messages_)
				{
					msg[MessageContextItems.DialogResult_String] = result;
					if (!ReadOnly)
					{
						foreach (Control ctrl in Controls)
						{
							IMcInputControl input = ctrl as IMcInputControl;
							if (input != null && !string.IsNullOrEmpty(input.Id))
							{
								msg[input.Id] = input.Value;
							}
						}
					}
					msg.SetHandled();
				}
			}
			tracer_.Info("Message window {0} closed: {1}", id_, result);
			if (Closed != null)
			{
				Closed(this, EventArgs.Empty);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components_ != null)
				{
					components_.Dispose();
				}
				if (closeTimer_ != null)
				{
					closeTimer_.Dispose();
				}
				smallLogo_.Dispose();
				largeLogo_.Dispose();
				topStripBrush_.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
