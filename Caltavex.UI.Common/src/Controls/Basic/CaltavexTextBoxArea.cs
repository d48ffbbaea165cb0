/*
 * Text box area that lets subscribers take over pasting and clips any assigned text to MaxLength,
 * turning null into an empty string.
 */
using System;
using System.Windows.Forms;

using Xceed.Editors;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class CaltavexTextBoxArea : TextBoxArea
	{
		private const int WM_PASTE = 770;		

		private EventHandler _pasteHandler;

		public event EventHandler OnPaste
		{
			add { _pasteHandler += value; }
			remove { _pasteHandler -= value; }
		}

		protected override void WndProc(ref Message mesg)
		{
			// With a handler attached, the paste message never reaches the base, so the clipboard
			// text is inserted only if the handler does it.
			if (WM_PASTE == mesg.Msg && _pasteHandler != null)
			{
				_pasteHandler(this, EventArgs.Empty);
			}
			else
			{
				base.WndProc (ref mesg);
			}
		}

		#region Text

		public override string Text 
		{ 
			get
			{
				return base.Text;
			}
			set
			{
				if(value==null)
				{
					base.Text=string.Empty;
				}
				else
				{
					// With MaxLength 5, assigning "abcdefgh" stores "abcde".
					base.Text = value.Length > this.MaxLength ? value.Substring(0, this.MaxLength) : value;
				}
			}
		}

		#endregion Text
	}
}
