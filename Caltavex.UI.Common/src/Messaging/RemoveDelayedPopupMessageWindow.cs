/*
 * Keeps this message window from ever being shown: whenever it becomes visible it hides itself
 * again. AfterAddMessage_ and CreateLayout_ are overridden to do nothing, so neither adds any
 * per-message or layout work.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using Caltavex.Utils.Trace;

using MessageType = Caltavex.WindowTemplate.LayoutType;

namespace Caltavex.UI.Common.Messaging
{
    public class RemoveDelayedPopupMessageWindow : BaseMessageWindow
    {
        public RemoveDelayedPopupMessageWindow(bool disableCloseButton, SplitMessagesDelegate splitMessagesDelegate, ResourceManager resourceManager, WindowTemplate template, IAdditionalDataViewer additionalDataViewer) : base(disableCloseButton, splitMessagesDelegate, resourceManager, template, additionalDataViewer, TracerFactory.GetTracer(typeof(RemoveDelayedPopupMessageWindow)))
        {
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            //disable visibility!
            base.OnVisibleChanged(e);
            // The base handler runs first, so listeners see the visible state before it is
            // reverted. Setting Visible to false re-enters this method, which then does nothing.
            if (Visible)
            {
                Visible = false;
            }
        }

        protected override void AfterAddMessage_(UserMessage msg)
        {
            return;
        }

        protected override void CreateLayout_(MessageType layoutType)
        {
            return;
        }
    }
}
