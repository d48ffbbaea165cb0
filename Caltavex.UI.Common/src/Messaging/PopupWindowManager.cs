using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Messaging
{
	/// <summary>
	/// Keeps popups in a stack above the bottom-right corner of the primary screen's working area,
	/// with the first window in the list lowest and later ones placed above it.
	/// </summary>
	internal class PopupWindowManager
	{
		private readonly List<PopupMessageWindow> windows_;
		
		public PopupWindowManager(){
			windows_ = new List<PopupMessageWindow>(10);
		}

		public PopupMessageWindow NewWindow(bool disableCloseButton, WindowTemplate.MessageWindowType windowType, SplitMessagesDelegate splitMessagesDelegate, System.Resources.ResourceManager resourceManager, WindowTemplate template, IAdditionalDataViewer additionalDataViewer)
		{
			PopupMessageWindow retVal;

			if (windowType == WindowTemplate.MessageWindowType.DelayedPopup)
			{
				retVal = new DelayedPopupMessageWindow(disableCloseButton, splitMessagesDelegate,resourceManager, template, additionalDataViewer);
			}
			else{
				retVal = new PopupMessageWindow(disableCloseButton, splitMessagesDelegate, resourceManager, template, additionalDataViewer);
			}

			retVal.Closing += window_Closing_;
			retVal.Loaded += window_Loaded_;

			return retVal;
		}

		private bool CanShow_(PopupMessageWindow window){
			// Calculate height of window for later
			int windowHeight = window.Height;

			// Get the position of the top-bound window (last window to move or the desktop bottom border)
			int topWindowTop = Screen.PrimaryScreen.WorkingArea.Bottom;
			// The loop stops at the first window not yet showing, so topWindowTop ends as the top
			// of the highest showing window in the unbroken run from the start of the list.
			for(int i=0; (i<windows_.Count) && (windows_[i].Showing); i++){
				topWindowTop = windows_[i].Top;
			}

			// A window fits only if the space from that top edge up to the working-area top is at
			// least its height.
			return (topWindowTop-Screen.PrimaryScreen.WorkingArea.Top) >= windowHeight;
		}

		private void window_Loaded_(object sender, EventArgs e){
			lock(windows_){
				PopupMessageWindow window = sender as PopupMessageWindow;

				// Loaded may fire again for a window already in the list; matching by Id keeps it
				// from being added twice.
				if (!IsManagedWindow_(window)){
					windows_.Add(window);
				}

				RefreshLayout_();
			}
		}

		private bool IsManagedWindow_(PopupMessageWindow window)
		{
			foreach (PopupMessageWindow temp in windows_)
			{
				if (temp.Id == window.Id)
				{
					return true;
				}
			}

			return false;
		}

		private void window_Closing_(object sender, EventArgs e){
			lock(windows_){
				windows_.Remove(sender as PopupMessageWindow);

				RefreshLayout_();
			}
		}

		/// <summary>
		/// Showing windows are placed first, then hidden ones fade in while they fit. The second
		/// loop stops at the first window that does not fit, so later, smaller windows wait too and
		/// the display order stays the same.
		/// </summary>
		private void RefreshLayout_(){
			Point windowTopLeft = new Point(Screen.PrimaryScreen.WorkingArea.Right, Screen.PrimaryScreen.WorkingArea.Bottom);

			int i = 0;
			// Set existing windows positions.
			for(; (i<windows_.Count) && (windows_[i].Showing); i++){
				windowTopLeft = InvokeSetWindowLocation_(windows_[i], windowTopLeft);
			}
			// Add new windows, if there are enough space.
			for(; (i<windows_.Count) && ((windowTopLeft.Y - Screen.PrimaryScreen.WorkingArea.Top) >= windows_[i].Height);i++){
				windows_[i].FadeIn(); // Execute the FadeIn animation

				windowTopLeft = InvokeSetWindowLocation_(windows_[i], windowTopLeft);
			}
		}

		private delegate void SetWindowLocationDelegate(PopupMessageWindow window, Point location);
		private Point InvokeSetWindowLocation_(PopupMessageWindow window, Point location)
		{
			// Set the location and adjust the next window to appear lower
			try
			{
				// Example: with the corner at (1920, 1040) and a 300x100 window, the window goes
				// to (1619, 940) and the next one stacks with its bottom at 940. The 1 pixel keeps
				// the right edge off the working-area border.
				window.BeginInvoke(new SetWindowLocationDelegate(this.SetWindowLocation_), new object[2] { window, new Point(location.X - window.Width - 1, location.Y - window.Height) });	
				// This is skipped when BeginInvoke throws, so a window that cannot be invoked
				// takes up no space in the stack.
				location.Y -= window.Height;
			}
			catch
			{
				// test scenarios might invoke this code with dummy windows (i.e. not real windows which can be invoked)
			}

			return location;
		}

		private void SetWindowLocation_(PopupMessageWindow window, Point location)
		{
			try
			{
				window.Location = location;
			}
			catch
			{
				// test scenarios might invoke this code with dummy windows (i.e. not real windows which can be invoked)
			}
		}
	}
}
