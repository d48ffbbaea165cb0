using System.Windows.Forms;

using Caltavex.UI.Common.Messaging;

namespace Agent.App.UI.TrayIconApplication
{
    /// <summary>The helpers the tray application's Message Center works with.</summary>
    internal static class MessageCenterHelpersProvider
    {
        public static IAdditionalDataViewer GetAdditionalDataViewer()
        {
            return new AdditionalDataViewer_();
        }

        /// <summary>Shows a message's additional data as text, in a box over the message window.</summary>
        private sealed class AdditionalDataViewer_ : IAdditionalDataViewer
        {
            public void Show(IWin32Window owner, object additionalData)
            {
                MessageBox.Show(owner, additionalData.ToString());
            }

            public bool CanShow(object additionalData)
            {
                return additionalData != null;
            }
        }
    }
}
