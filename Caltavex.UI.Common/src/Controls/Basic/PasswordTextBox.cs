using System;
using System.Windows.Forms;
using System.Text;
using Caltavex.UI.Common.Controls.XP;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// This control is to be used for a substitution of the standard TextBox with an ES_PASSWORD style.
	/// the reason why it would be better to use this text box is that it supports Unicode characters..
	/// </summary>
	public class PasswordTextBox : XpTextBox
	{
		#region Constants

		private const int WS_MAXIMIZEBOX	= 0x00010000;
		private const int ES_PASSWORD		= 0x0020;
		private const int ES_AUTOHSCROLL	= 0x0080;
		private const int WM_CHAR			= 0x0102;
		#endregion // of Constants.

		#region Data Members

		/// <summary>
		/// the internal buffer used to hold the Password string behind the ES_PASSWORD style text box.
		/// </summary>
		private StringBuilder _internalBuffer = new StringBuilder();
		
		#endregion // of Data Members.

		#region Ctor
		/// <summary>
		/// Default Ctor.
		/// </summary>
		public PasswordTextBox() : base()
		{
			Enter += new EventHandler(_Enter);

			MaxLength = 20;
		}
		#endregion // of Ctor.

		#region Properties

		/// <summary>
		/// This password field should not be used at all for multiline
		/// </summary>
		private bool Multiline
		{
			get { return false; }
		}

		/// <summary>
		/// the text property has been overridden, so the user will be able to set the
		/// Unicode text.
		/// </summary>
		public override string Text
		{
			get
			{
				return _internalBuffer.ToString();
			}
			set
			{
				// Clamp the mask length to MaxLength: a 25-character value with MaxLength 20 shows
				// 20 asterisks, and null gives 0.
				int len = (null == value) ? 0 : ((value.Length > MaxLength) ? MaxLength : value.Length);
				// The window only ever holds asterisks; the real characters live in
				// _internalBuffer.
				base.Text = (null == value) ? value: new string('*', len);
				// A null value leaves the buffer empty; MaxLength is only the initial capacity
				// here.
				_internalBuffer = new StringBuilder(value, MaxLength);
			}
		}

		/// <summary>
		/// overridden property TextLength to get the text length by the internal buffer
		/// </summary>
		public override int TextLength
		{
			get
			{
				return _internalBuffer.Length;
			}
		}
		
		/// <summary>
		/// the createParams are overridden to add the ES_PASSWORD style.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;

				// Configure to use the password style
				if (!DesignMode)
				{
					// Left off in the designer so the design-time text stays readable.
					cp.Style |= ES_PASSWORD;
				}
				return cp;
			}
		}

		#endregion // of Properties.

		#region Methods, Event Handlers and Helper Functions

		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
		{
			// if the key data is any one of these then we have to ignore it.
			switch( keyData )
			{
				case Keys.Control | Keys.C:			// copy not allowed
				case Keys.Control | Keys.V:			// paste action not allowed
				case Keys.Shift | Keys.Insert:		// paste action not allowed
				case Keys.Shift | Keys.Delete:		// cut action not allowed
					// Returning true consumes the key, so the window never copies asterisks or
					// pastes text the buffer would not see.
					return true;
				
				default:
					break;
			}
		
			// Handle the delete key explicitly
			if(Keys.Delete == keyData)
			{
				// The buffer is updated here without returning, so the base still deletes the
				// matching asterisk in the window.
				DeleteKey();
			}
			// call the base's process command key
			return base.ProcessCmdKey (ref msg, keyData);
		}



		/// <summary>
		/// key messages are processed here and WM_CHAR messages are filtered-in containing
		/// a different key char (except for backspace)
		/// </summary>
		/// <param name="m">key message.</param>
		/// <returns>true, if the message was processed, false otherwise.</returns>
		protected override bool ProcessKeyMessage(ref Message m)
		{
			if (WM_CHAR == m.Msg)
			{
				// Backspace is handled before the control-character check, which would otherwise
				// swallow it.
				if (8 == (int)m.WParam)
				{
					ProcessChar('\x08');
				}
				else
				{
					char c = (char)(int)m.WParam;

					// if control then don't do anything
					if(char.IsControl(c))
						return true;

					// The window receives '*' instead of the typed character. That keeps its text
					// the same length as the buffer, so SelectionStart indexes both.
					m.WParam = (IntPtr)'*';

					// call the functions that handles these keys.
					// process the char.
					ProcessChar(c);
				}
			}

			return ProcessKeyEventArgs(ref m);
		}

		/// <summary>
		/// Paste messages are ignored, so no text can be pasted into the control.
		/// </summary>
		/// <param name="m">message to process.</param>
		protected override void DefWndProc(ref Message m)
		{
			const int WM_PASTE = 0x0302;

			// Paste that arrives as a message, such as from the context menu, is dropped so the
			// window and buffer cannot diverge.
			if (m.Msg == WM_PASTE)
				return;

			base.DefWndProc(ref m);
		}


		/// <summary>
		/// the delete key has been pressed so we should delete a character 
		/// currently in the buffer.
		/// </summary>
		private void DeleteKey()
		{
			if(0 == _internalBuffer.Length)
				return;

			if(SelectionStart == _internalBuffer.Length)
				return;

			// With no selection, this removes the one character after the caret. For example,
			// start 3 and length 0 removes index 3.
			_internalBuffer.Remove(SelectionStart, Math.Max(SelectionLength, 1));
		}
		/// <summary>
		/// This function is called when a char was processed.
		/// </summary>
		/// <param name="c">the character just typed</param>
		private void ProcessChar(char c)
		{
			// Handle selections
			if(SelectionLength > 0)
			{
				// Typing over a selection replaces it; backspace only removes it.
				_internalBuffer.Remove(SelectionStart, SelectionLength);
				if('\x08' == c)
				{
					return;
				}
			}
			else if('\x08' == c)
				{
					if (SelectionStart > 0)
						_internalBuffer.Remove(SelectionStart - 1, 1);

					return;
				}

			// Characters beyond MaxLength are not stored.
			if(_internalBuffer.Length < MaxLength)
				_internalBuffer.Insert(SelectionStart, c);
		}

		#region Event Handlers

		/// <summary>
		/// handles the enter sent to the Control.
		/// </summary>
		/// <param name="sender">sending object.</param>
		/// <param name="e">event args.</param>
		private void _Enter(object sender, EventArgs e)
		{
			// Selecting everything on entry makes the next keystroke replace the whole password.
			SelectAll();
		}

		#endregion // of Event Handlers.
		#endregion // of Methods, Event Handlers and Helper Functions
	}
}
