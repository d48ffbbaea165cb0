using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Messaging
{
	/// <summary>
	/// Defines the API for a Caltavex message window class. 
	/// A message window will be instantiated by the MessageCenter for every new user message. After the message's reply is received,
	/// the window will be closed and discarded
	/// </summary>
	public interface IMessageWindow: IDisposable
	{
		/// <summary>
		/// The window (machine) unique message ID
		/// </summary>
		Guid Id { get;}

        /// <summary>
        /// Signifies wether the message is readonly
        /// </summary>
        bool ReadOnly {get;}

        /// <summary>
        /// Settable flag telling whether messages may be merged into this window.
        /// </summary>
        bool AllowMerge { get; set; }

        /// <summary>
        /// The original handle stays fixed while the current handle can differ from it.
        /// </summary>
        WindowHandle OriginalParentWindowHandle { get; }

        WindowHandle CurrentParentWindowHandle { get; }

		/// <summary>
		/// Returns the displayed window unmanaged's handle.
		/// </summary>
		IntPtr WindowHandle { get;}		

        /// <summary>
        /// Signifies wether the message is on top of all other Caltavex messages and will be shuffled to front when new messages are opened
        /// </summary>
        bool TopMessage { get; set; }

        /// <summary>
        /// Template the window was built from; read-only for callers.
        /// </summary>
        WindowTemplate Template { get; }

		/// <summary>
		/// Adds a new user message to the window and appends the related question to the message
		/// </summary>
		/// <param name="msg"></param>
		void AddMessage(UserMessage msg);

		/// <summary>
		/// Removes an added message
		/// </summary>
		/// <param name="msg"></param>
		void RemoveMessage(UserMessage msg);		

		/// <summary>
		/// Displays the window according to the specified display mode. 
		/// The display mode indicates wether the shown window is modal or not, and if it's placed on top of all other windows
		/// </summary>
		void Show();

		/// <summary>
		/// Displays the window according to the specified display mode. 
		/// The display mode indicates wether the shown window is modal or not, and if it's placed on top of all other windows
		/// </summary>
		void Show(bool modal);

		/// <summary>
		/// Used to close the window (unmanaged code window). It will trigger the Closed event after it has completed its code
		/// </summary>
		void Close();

		/// <summary>
		/// Fired when the window has been closed. This is the window's last event and will be un wired by the MessageCenter
		/// </summary>
		event EventHandler Closed;
  
		/// <summary>
		/// Fired when the window is being closed. It will not cancel the closing
		/// </summary>
        event EventHandler Closing;

        /// <summary>
        /// Fired when the window is completly loaded
        /// </summary>
        event EventHandler Loaded;
	}

    /// <summary>
    /// Delgate for spliting messages
    /// </summary>
    /// <param name="window"></param>
    /// <param name="messages"></param>
    public delegate void SplitMessagesDelegate(IMessageWindow window, IList<UserMessage> messages);

}
