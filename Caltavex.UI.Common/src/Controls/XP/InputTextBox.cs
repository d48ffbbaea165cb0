using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.XP
{
	/// <summary>
	/// XP text box for typed input that refuses pasted text unless AllowPaste is set.
	/// </summary>
	public class InputTextBox : XpTextBox
	{
		private const int WM_PASTE = 0x0302;

		private bool allowPaste_;

		/// <summary>
		/// Whether text may be pasted into the box (Ctrl+V, Shift+Insert or the paste message).
		/// Off by default.
		/// </summary>
		public bool AllowPaste
		{
			get { return allowPaste_; }
			set { allowPaste_ = value; }
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (!allowPaste_ && (keyData == (Keys.Control | Keys.V) || keyData == (Keys.Shift | Keys.Insert)))
			{
				// Handled: the key does not reach the text box.
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_PASTE && !allowPaste_)
				return;
			base.WndProc(ref m);
		}
	}
}
