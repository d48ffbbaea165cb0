using System.Resources;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Utils.Trace;

namespace Caltavex.UI.Common.Messaging
{
	/// <summary>
	/// Popup that belongs to a transaction (the TransactionId of its first message that has one):
	/// it stays until a later message of the same transaction comes, which closes it
	/// (MessageWindowFactory), or until its timeout or the user closes it.
	/// </summary>
	public class DelayedPopupMessageWindow : PopupMessageWindow
	{
		private object transactionId_;

		public DelayedPopupMessageWindow(bool disableCloseButton, SplitMessagesDelegate splitMessagesDelegate, ResourceManager resourceManager,
			WindowTemplate template, IAdditionalDataViewer additionalDataViewer)
			: base(disableCloseButton, splitMessagesDelegate, resourceManager, template, additionalDataViewer, TracerFactory.GetTracer(typeof(DelayedPopupMessageWindow)))
		{
		}

		/// <summary>The transaction of the window's messages, or null.</summary>
		public object TransactionId
		{
			get { return transactionId_; }
		}

		protected override void AfterAddMessage_(UserMessage msg)
		{
			if (transactionId_ == null && msg.ContainsItem(MessageContextItems.TransactionId))
			{
				transactionId_ = msg[MessageContextItems.TransactionId];
			}
			base.AfterAddMessage_(msg);
		}
	}
}
