/*
 * Routes each user message to a message window chosen from XML-configured templates. Initialize
 * loads the templates under a writer lock. ShowMessageWindow picks the matching template with the
 * most identifiers, then either merges the message into an open window on the same parent or
 * starts a dedicated STA thread that builds, registers and shows a new window, and finally blocks
 * until the message is handled. The windows_ list is shared across these threads under
 * windowsLock_, and window_Closed_ takes entries out of it. templates_ stays null until Initialize
 * succeeds, so Initialize must run before any ShowMessageWindow call.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.Agent;
using Caltavex.Common.Agent.Interfaces;
using System.Xml;
using Caltavex.UI.Common.Messaging;
using System.Windows.Forms;
using System.Threading;
using Caltavex.Utils.WinOS;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Exceptions;
using System.Resources;
using Caltavex.Common.Policy;

namespace Caltavex
{
	//=========================================================================
	public class MessageWindowFactory
	{
		/// <summary>
		/// Together with the 500 ms sleep in WaitForWindowsToClose_, this caps the wait for
		/// transaction windows at about 20 × 500 ms = 10 seconds.
		/// </summary>
		private const int MAX_CLOSING_RETRIES = 20;

		private readonly Tracer tracer_;
		/// <summary>
		/// Guards templates_: Initialize takes it as writer and ShowMessageWindow as reader, so a
		/// search never sees a list that is still being filled.
		/// </summary>
		private readonly ReaderWriterLock initLock_;
		private List<WindowTemplate> templates_;
		/// <summary>
		/// Every window registered by ShowWindow_ and not yet closed; reads and writes happen under
		/// windowsLock_.
		/// </summary>
		private readonly List<IMessageWindow> windows_;
		private readonly object windowsLock_;
		private readonly IAdditionalDataViewer additionalDataViewer_;
		private readonly ResourceManager resourceManager_;
		private readonly PopupWindowManager popupWindowManager_;

		/// <summary>
		/// Only Stealth changes behaviour, in CreateNewWindow_; the constructor sets the default to
		/// Full.
		/// </summary>
		public SettingsPolicyProperties.TrayIconVisibility VisibilityLevel {private get; set;}
        
		// Window show parameters
		private class ShowWindowParam
		{
			/// <summary>
			/// Bundles the three arguments for the window thread, since a thread start delegate
			/// takes a single object.
			/// </summary>
			public ShowWindowParam( WindowTemplate template, IList<UserMessage> messages, bool allowMerge )
			{
				Template = template;
				Messages = messages;
				AllowMerge = allowMerge;
			}

			public WindowTemplate Template { get; private set; }
			public IList<UserMessage> Messages { get; private set; }
			public bool AllowMerge { get; private set; }
		}

		//---------------------------------------------------------------------
		public MessageWindowFactory( ResourceManager resourceManager, IAdditionalDataViewer additionalDataViewer )
		{
			VisibilityLevel = SettingsPolicyProperties.TrayIconVisibility.Full;
			if (resourceManager == null)
			{
				throw new ArgumentNullException("resourceManager");
			}
			if (additionalDataViewer == null)
			{
				throw new ArgumentNullException("additionalDataViewer");
			}
			resourceManager_ = resourceManager;
			additionalDataViewer_ = additionalDataViewer;
			tracer_ = TracerFactory.GetTracer( typeof( MessageWindowFactory ) );
			initLock_ = new ReaderWriterLock();
			templates_ = null;
			windowsLock_ = new object();
			windows_ = new List<IMessageWindow>( 10 );
			this.popupWindowManager_ = new PopupWindowManager();
		}

		//---------------------------------------------------------------------
		public void Initialize( XmlNode config )
		{
			initLock_.AcquireWriterLock( Timeout.Infinite );
			try
			{
				// The XPath is absolute, so it is evaluated from the root of the config node's
				// document whichever node is passed in.
				XmlNodeList templateNodes = config.SelectNodes( String.Format( "/{0}/{1}", WindowTemplate.Xml.WindowTemplates, WindowTemplate.Xml.WindowTemplate ) );
				if (templateNodes == null || templateNodes.Count == 0)
				{
					// An empty result lands in the catch below, which logs it and rethrows.
					throw new ArgumentException( "configuration doesn't have template definition" );
				}
				templates_ = new List<WindowTemplate>( templateNodes.Count );
				foreach (XmlNode templateNode in templateNodes)
				{
					templates_.Add( new WindowTemplate( templateNode ) );
				}
				tracer_.Info("After loading:number of templates= {0}",templates_.Count);
			}
			catch (Exception e)
			{
				tracer_.Error( e, "Failed initializing MessageWindowFactory" );
				throw;
			}
			finally
			{
				initLock_.ReleaseWriterLock();
			}
		}

		//---------------------------------------------------------------------
		public MessageContext ShowMessageWindow( UserMessage msg )
		{
			// Check parameters
			if (!msg.ContainsItem( MessageContextItems.ParentWindowHandle_Int ))
			{
				throw new ArgumentException( String.Format( "Message context must contain '{0}' item", MessageContextItems.ParentWindowHandle_Int ) );
			}
			if (!msg.ContainsItem( MessageContextItems.WindowsSessionId_Uint ))
			{
				throw new ArgumentException( String.Format( "Message context must contain '{0}' item", MessageContextItems.WindowsSessionId_Uint ) );
			}
			// The window can only be shown in the Windows session this process runs in, so a
			// request for another session is rejected.
			if (Convert.ToUInt32( msg[MessageContextItems.WindowsSessionId_Uint] ) != WinEnvUtils.GetCurrentWindowsSessionId())
			{
				throw new InvalidOperationException( "Specified windows session id differs from current one: " + Convert.ToUInt32( msg[MessageContextItems.WindowsSessionId_Uint] ) );
			}

			try
			{
				WindowTemplate template = null;
				//-- Search for template
				initLock_.AcquireReaderLock( Timeout.Infinite );
				try
				{
                    
					tracer_.Info("Searching:number of templates= {0}",templates_.Count);

					tracer_.Info(String.Format("Searchingmessage context: {0}", msg.Context));
					// The most specific match wins: if templates with 1 and 3 identifiers both
					// match, the 3-identifier one is used; on a tie the one that comes first in
					// the configuration stays.
					foreach (WindowTemplate t in templates_)
					{
						if (t.IsMatch( msg ))
						{
							if (template == null)
							{
								template = t;
							}
							else if (t.IdentifierCount > template.IdentifierCount)
							{
								template = t;
							}
						}
					}
				}
				finally
				{
					initLock_.ReleaseReaderLock();
				}

				// No match found
				if (template == null)
				{
					tracer_.Warning( String.Format( "No matching template was found for message context: {0}", msg.Context ) );
					tracer_.Info("No matching template was found formessage ID: {0}", msg.Id);
					// The catch below skips error logging for this code because the warning was
					// already written.
					throw new SOperationAbortedException( Errors.UM_NoTemplateMatch, new object[0] );
				}
				tracer_.Info("Found matching template ({0})", template.Id);
				
				// A template id the caller already set is kept; otherwise the chosen template's id
				// is recorded in the context returned to the caller.
				if (!msg.ContainsItem(MessageContextItems.TemplateId_String))
				{
					msg[MessageContextItems.TemplateId_String] = template.Id;
				}
				

				// -- Message can be merged to an existing window?
				IMessageWindow mergeWindow = null;
				// The context item has to hold a boxed int; any other type fails this cast.
				WindowHandle messageRealParentWindowHandle = new WindowHandle((int)msg[MessageContextItems.ParentWindowHandle_Int]);
				lock (windowsLock_)
				{
					// Checking both the current and the original parent lets a message find
					// windows that were re-parented onto another message window by the stacking
					// branch below.
					foreach (IMessageWindow window in windows_)
					{
						if (window.CurrentParentWindowHandle.Equals(messageRealParentWindowHandle ) ||
							window.OriginalParentWindowHandle.Equals( messageRealParentWindowHandle ))
						{
							// Merging needs the same template, a template that allows merging and
							// a window that still accepts messages.
							if (template.SupportsMerge && window.AllowMerge && window.Template.Equals( template ))
							{
								tracer_.Info( "Merging windows" );
								mergeWindow = window;
								break;
							}
							// Stacking: when a fixed top window already sits on this parent, a new
							// fixed message is parented to that window instead. The real parent is
							// saved as the original handle so later messages still find the chain,
							// and clearing TopMessage makes the newest window the next stacking
							// target.
							if (window.TopMessage &&
								window.CurrentParentWindowHandle.Handle != IntPtr.Zero &&
								template.WindowType == WindowTemplate.MessageWindowType.Fixed &&
								window.Template.WindowType == WindowTemplate.MessageWindowType.Fixed)
							{
								// Save the real parent window handler
								msg[MessageContextItems.OriginalParentWindowHandle_Int] = msg[MessageContextItems.ParentWindowHandle_Int];
								// Replace the handler with the new one
								msg[MessageContextItems.ParentWindowHandle_Int] = (int)window.WindowHandle;
								window.TopMessage = false;
								break;
							}
						}
					}

					// Done under windowsLock_ so no window can close or merge between the search
					// and this choice; CreateNewWindow_ only starts a thread and returns.
					if (mergeWindow == null)
					{
						// -- else ... create new window
						CreateNewWindow_( template, new UserMessage[] { msg }, true );
					}
					else
					{
						mergeWindow.AddMessage( msg );
					}
				}

				// -- Wait for message to be handled
				msg.WaitUntilHandled();
			}
			catch (SOperationAbortedException e)
			{
				// The no-template case was already traced as a warning, so it is rethrown without
				// an error entry.
				if ((Errors)e.Error != Errors.UM_NoTemplateMatch)
				{
					tracer_.Error( e, "Failed handling message" );
				}
				throw;
			}
			catch (Exception e)
			{
				tracer_.Error( e, "Failed handling message" );
				throw;
			}

			// return message context
			return msg.Context;
		}

		//---------------------------------------------------------------------
		private void CreateNewWindow_( WindowTemplate template, IList<UserMessage> messages, bool allowMerge )
		{
			// In stealth visibility only fixed windows are shown; delayed, remove and popup messages
			// are dropped but still marked handled so callers waiting on them return.
			if ((this.VisibilityLevel == SettingsPolicyProperties.TrayIconVisibility.Stealth)
					&& ((template.WindowType == WindowTemplate.MessageWindowType.DelayedPopup)
							|| (template.WindowType == WindowTemplate.MessageWindowType.RemoveDelayedPopup)
							|| (template.WindowType == WindowTemplate.MessageWindowType.Popup))
				)
			{    //Agent is in fixed mode , popup messages are not wanted!
				// The messages are marked handled so callers blocked in WaitUntilHandled still
				// return even though nothing is shown.
				tracer_.Info("template {0} is popup but Visibility Level is only Fixed- message will not be shown", template.Id);
				foreach (UserMessage msg in messages)
				{
					msg.SetHandled();
				}
			}
			else
			{
				// Each window gets its own thread, which is what lets ShowMessageWindow block on
				// the message while the window runs.
				Thread messageThread = new Thread(this.ShowWindow_);
				// Application will exit only when all windows are closed, thus not making
				// this thread a background thread will ensure all windows will be closed
				// before the application exits.
				messageThread.IsBackground = false;
				messageThread.Name = "ShowWindow_Thread";
				// Windows Forms windows need a single-threaded apartment thread.
				messageThread.SetApartmentState( ApartmentState.STA );
				messageThread.Start( new ShowWindowParam( template, messages, allowMerge ) );
			}
		}
		
		//---------------------------------------------------------------------
		private void SplitMessages_( IMessageWindow window, IList<UserMessage> messages )
		{
			// Passed to each window as its split callback. The messages are moved into a fresh
			// window created with allowMerge false, and the old window stops accepting merges as
			// well.
			lock (windowsLock_)
			{
				// Remove messages from closing window
				foreach (UserMessage msg in messages)
				{
					window.RemoveMessage( msg );
				}
				// Prevent addition of new messages to closing window
				window.AllowMerge = false;
				// Create new window for all messages
				CreateNewWindow_( window.Template, messages, false );
			}
		}

		//---------------------------------------------------------------------
		private void ShowWindow_( object state )
		{
			IMessageWindow wind = null;
			try
			{
				ShowWindowParam param = state as ShowWindowParam;
				// DelayedPopup and Popup windows come from the popup manager, while Fixed and
				// RemoveDelayedPopup windows are built directly.
				switch (param.Template.WindowType)
				{
					case WindowTemplate.MessageWindowType.Fixed:
						wind = new FixedMessageWindow( true, new SplitMessagesDelegate( this.SplitMessages_ ),
							resourceManager_, param.Template, additionalDataViewer_ );
						break;
					case WindowTemplate.MessageWindowType.RemoveDelayedPopup:
						wind = new RemoveDelayedPopupMessageWindow( true, new SplitMessagesDelegate( this.SplitMessages_ ),
							resourceManager_, param.Template, additionalDataViewer_ );
						break;
					case WindowTemplate.MessageWindowType.DelayedPopup:
					case WindowTemplate.MessageWindowType.Popup:
						wind = this.popupWindowManager_.NewWindow( false, param.Template.WindowType, new SplitMessagesDelegate( this.SplitMessages_ ),
							resourceManager_, param.Template, additionalDataViewer_ );
						break;
					default:
						tracer_.Warning( "invalid template's window type" );
						// Returns without creating a window, so the finally block has nothing to
						// dispose.
						return;
				}
				tracer_.Info("Created new window of type '{0}'", wind.Template.WindowType.ToString());
				List<IMessageWindow> winsToCloseForTransaction = null;
				lock (windowsLock_)
				{
					// The new window joins the list before its messages are added, and
					// CloseTransactionWindows_ skips it by reference so it does not close itself.
					windows_.Add( wind );
					foreach (UserMessage msg in param.Messages)
					{
						// Check also if this message is part of a transaction.
						if (msg.ContainsItem( MessageContextItems.TransactionId ))
						{
							// Close previous windows of the same transaction
							winsToCloseForTransaction = CloseTransactionWindows_( wind, msg[MessageContextItems.TransactionId] );
						}
						wind.AddMessage( msg );
					}

					// AllowMerge is set only after the initial messages are in, all still under
					// the lock, so ShowMessageWindow cannot merge into a half-built window.
					wind.AllowMerge = param.AllowMerge;
					// Remove window when user closes it
					wind.Closed += new EventHandler( window_Closed_ );
				}

				// Waiting happens outside the lock because window_Closed_ needs windowsLock_ to
				// take the closing windows out of windows_.
				WaitForWindowsToClose_( winsToCloseForTransaction );

				// Run message window
				wind.Show();
			}
			catch (Exception e)
			{
				tracer_.Error( e, "Failed creating message window" );
			}
			finally
			{
				if (wind != null)
				{
					// Runs on this thread whether Show returns normally or throws.
					wind.Dispose();
				}
			}
		}

		//---------------------------------------------------------------------
		private void window_Closed_( object sender, EventArgs e )
		{
			lock (windowsLock_)
			{
				// The window that served as this window's parent is the one that gets TopMessage
				// back, so the next fixed message for that parent stacks onto it again.
				IntPtr winHandle = ((IMessageWindow)sender).CurrentParentWindowHandle.Handle;
				if (winHandle != IntPtr.Zero)
				{
					foreach (IMessageWindow win in windows_)
					{
						if (win.WindowHandle == winHandle)
						{
							win.TopMessage = true;
						}
					}
				}

				windows_.Remove( sender as IMessageWindow );
			}
		}

		//---------------------------------------------------------------------
		private List<IMessageWindow> CloseTransactionWindows_( IMessageWindow newWindow, object transactionId )
		{
			// Called from ShowWindow_ while windowsLock_ is held, so windows_ is read here without
			// taking the lock again.
			List<IMessageWindow> closingWindows = new List<IMessageWindow>();
			foreach (IMessageWindow win in windows_)
			{
				if (win != newWindow)
				{
					// Only remove windows which support transaction
					DelayedPopupMessageWindow delayedWind = win as DelayedPopupMessageWindow;
					if (delayedWind != null)
					{
						object tid = delayedWind.TransactionId;
						// Windows without a transaction id are never closed here.
						if (tid != null && tid.Equals( transactionId ))
						{
							win.Close();
							closingWindows.Add( win );
						}
					}
				}
			}

			return closingWindows;
		}

		//---------------------------------------------------------------------
		private void WaitForWindowsToClose_( ICollection<IMessageWindow> closedWindows )
		{
			// A null or empty list means there is nothing to wait for.
			if (closedWindows == null || closedWindows.Count == 0)
			{
				return;
			}

			tracer_.Info("Waiting for {0} windows to close...", closedWindows.Count);
			bool found = true;
			// Polls the list until none of the closing windows remain in windows_ or the retry
			// limit is reached, then carries on either way.
			for (int i = 0; i < MAX_CLOSING_RETRIES && found != false; i++)
			{
				found = false;
				lock (windowsLock_)
				{
					foreach (IMessageWindow closingwin in closedWindows)
					{
						if (windows_.Contains( closingwin ))
						{
							found = true;
							break;
						}
					}
				}

				if (found)
				{
					Thread.Sleep( 500 );
				}
			}
			tracer_.Info("Previous windows closed.");
		}
	}
}
