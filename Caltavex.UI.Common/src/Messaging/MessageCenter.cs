/*
 * Shows user messages. ShowMessage runs any PreProcessMessage handlers on the context, wraps the
 * context with optional additional data in a UserMessage, has the window factory display it and
 * return the resulting context, and then runs PostProcessMessage handlers. The constructor builds
 * the window factory from the resource manager and data viewer, and Initialize passes the XML
 * configuration on to it. Failures are traced and rethrown.
 */
using System;
using System.Resources;
using System.Xml;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Policy;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;

namespace Caltavex.UI.Common.Messaging
{
	public class MessageCenter : IMessageCenter
	{
		#region Vars
		readonly MessageWindowFactory windowFactory_;
		readonly Tracer tracer_;

		public enum Strings{
			MessageListFormCloseButtonText,
			MessageListFormMenuSplitToSeparateMessage,
			MessageListFormMenuCopy
		}
		#endregion

		#region Message Pre-Process delegate, CTOR
		public delegate void MessageHandler(MessageContext msgCtx);

		private MessageHandler preProcessMessage;
		public event MessageHandler PreProcessMessage
		{
			// Adds the handler without a lock: it combines the current list with value and swaps
			// the result in only if no other thread changed the field in the meantime, retrying
			// otherwise.
			add {	MessageHandler temp;
						do {
							temp = preProcessMessage;
						} while (System.Threading.Interlocked.CompareExchange(ref preProcessMessage,
																																 temp + value,
                                                                                                               temp) != temp);				
					}
			// Same retry loop as add, removing value instead.
			remove { MessageHandler temp;
						do {
							temp = preProcessMessage;
						} while (System.Threading.Interlocked.CompareExchange(ref preProcessMessage,
							temp - value,
							temp) != temp);				
					}
		}

		private MessageHandler postProcessMessage;
		public event MessageHandler PostProcessMessage
		{
			add {	MessageHandler temp;
						do {
							temp = postProcessMessage;
						} while (System.Threading.Interlocked.CompareExchange(ref postProcessMessage,
							temp + value,
							temp) != temp);				
					}
			remove { MessageHandler temp;
						do {
							temp = postProcessMessage;
						} while (System.Threading.Interlocked.CompareExchange(ref postProcessMessage,
							temp - value,
							temp) != temp);				
					}
		}

		public MessageCenter(ResourceManager resourceManager, IAdditionalDataViewer additionalDataViewer)
		{
			if (resourceManager == null)
			{
				throw new ArgumentNullException("resourceManager");
			}

			if (additionalDataViewer == null)
			{
				throw new ArgumentNullException("additionalDataViewer");
			}

			tracer_ = TracerFactory.GetTracer(typeof(MessageCenter));
			windowFactory_ = new MessageWindowFactory(resourceManager,additionalDataViewer);
		}

		#endregion

		#region IMessageCenter Members
		public void Initialize(XmlNode config)
		{
			try
			{
				windowFactory_.Initialize(config);
			}
			catch (Exception ex)
			{
				tracer_.Error(ex,"Failed initializing MessageCenter");
				throw;
			}
		}

		public MessageContext ShowMessage(MessageContext context)
		{
			return ShowMessage(context, null);
		}

		public MessageContext ShowMessage(MessageContext context, object additionalData)
		{
			tracer_.Info(	"ShowMessage called");
			if (context == null)
			{
				tracer_.Error("ShowMessage received null context");
				throw new ArgumentNullException("context");
			}


			MessageContext result;

			try
			{
				// Handlers may change the context before the UserMessage is built from it.
				if (preProcessMessage != null)
				{
					preProcessMessage(context);
				}

				UserMessage message = new UserMessage(context, additionalData);

				result = windowFactory_.ShowMessageWindow(message);

				// Post handlers receive the original context, not the result returned by the
				// factory, and they do not run if showing the window throws.
				if (postProcessMessage != null)
				{
					postProcessMessage(context);
				}

			}
			catch (SOperationAbortedException aborted)
			{
				// A user interruption is an expected abort, so it is rethrown without an error
				// trace.
				if (aborted.Error != Errors.ERROR_USER_INTERRUPT)
				{
					tracer_.Error(aborted,"Failed handling message");
				}
				throw;
			}
			catch (Exception ex)
			{
				tracer_.Error(ex,"Failed handling message");
				throw;
			}


			return result;
		}

		// delegate TrayIconVisibility to windowFactory_.VisibilityLevel
		public SettingsPolicyProperties.TrayIconVisibility VisibilityLevel
		{
			// Write-only; the level is only forwarded to the factory.
			set
			{
				windowFactory_.VisibilityLevel = value;
			}
		}

		#endregion
	}
}
