using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using System.ComponentModel;

using Caltavex.UI.Common.Controls.XP;


namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// TextBox Control With Paste
	/// </summary>
	public class CustomTextBox : XpTextBox 
	{
		public const int WM_PASTE = 0x302;
		//user32.dll->win32 api functions

		[DllImport("user32.dll")]
		static extern IntPtr GetWindowDC(IntPtr hWnd);

		//variables of TextBox control

		private System.ComponentModel.Container components = null;

		//public constructor

		public CustomTextBox()
		{
			InitializeComponent();
		}

		//receiving messages
	
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
		}

		//custom delegates

		// Private delegate variable: this way we will not expose this
		// delegate to outside world.
		public delegate bool PasteHandler(object sender);


		private PasteHandler PasteEvent = null;
		public event PasteHandler OnPaste
		{
			add
			{
				PasteHandler prev = PasteEvent;
				PasteHandler latest = null;	// Build-in Compare N Swap 
				// Delegates are immutable, so each pass builds a new list from the value just
				// read. It swaps that list in only if no other thread replaced the field in the
				// meantime.
				do	// retry until the swap succeeds
				{
					prev = PasteEvent;
					latest = (PasteHandler)(Delegate.Combine(prev, value));
				}
				while ((object)prev != System.Threading.Interlocked.CompareExchange(ref PasteEvent, latest, prev));
			}
			remove
			{
				PasteHandler prev = PasteEvent;
				PasteHandler latest = null;	// Build-in Compare N Swap 
				do	// retry until the swap succeeds
				{
					prev = PasteEvent;
					latest = (PasteHandler)(Delegate.Remove(prev, value));
				}
				while ((object)prev != System.Threading.Interlocked.CompareExchange(ref PasteEvent, latest, prev));
			}  
		}


		//windows def func for pasting

		protected override void DefWndProc(ref System.Windows.Forms.Message msg)
		{
			//if the message is a paste call the invoke from the delegate function
			if(msg.Msg == WM_PASTE)
			{
				if (PasteEvent != null)
				{
					// A handler returns false to cancel the paste. Returning here skips
					// base.DefWndProc, so the text box never performs the paste. With several
					// handlers, only the last one's result counts, because a multicast delegate
					// returns its last return value.
					if (false == PasteEvent(this))
					{
						return;
					}
				}
			}
			base.DefWndProc (ref msg);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		
		//custom control initialization function
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
