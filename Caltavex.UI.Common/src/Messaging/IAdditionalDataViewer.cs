using System.Windows.Forms;

namespace Caltavex.UI.Common.Messaging
{
    /// <summary>
    /// interface for adding the ability to view additional data on the NotificationMessageWindow object UI
    /// </summary>
    public interface IAdditionalDataViewer
    {
        /// <summary>
        /// method to implement showing the additional data
        /// </summary>
        /// <param name="additionalData">object given by the MessageCenter that should parse the additional data</param>
        void Show(IWin32Window owner, object additionalData);
        /// <summary>
        /// method to implement the ability to check wether additional data is acceptable by the additional data object
        /// </summary>
        /// <param name="additionalData"></param>
        /// <returns></returns>
        bool CanShow(object additionalData);
    }
}
