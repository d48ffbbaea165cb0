/*
 * Main menu that registers itself as a message filter with a shared MouseHooker. The hooker must
 * be set before menus are built, since only menus constructed afterwards are registered.
 */
using Qios.DevSuite.Components;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Utils
{
    public class QMainMenuWrapper : QMainMenu
    {
        public QMainMenuWrapper()
        {
            if (_mouseHooker != null)
            {
                _mouseHooker.AddMessageFilter(this);
            }
        }

        public static MouseHooker MouseHooker
        {
            set
            {
                _mouseHooker = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Unregisters from whichever hooker is current at disposal, not necessarily the one it
            // was added to.
            if (disposing && _mouseHooker != null)
            {
                _mouseHooker.RemoveMessageFilter(this);
            }
        }

        private static MouseHooker _mouseHooker;
    }
}
