/*
 * Base user control for a world that can be activated and deactivated. Activation notifies
 * ShowWorld subscribers with the world's name and enters its UI context. Deactivation leaves that
 * context. A flag ensures each EnterContext is matched by exactly one ExitContext.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;

using Caltavex.Utils.Platform.Contexts;

namespace Caltavex.UI.Common.Utils.Platform.Worlds
{
	public class BaseWorld : System.Windows.Forms.UserControl, IWorld
	{
		/// <summary>
		/// True while this world's context is entered; keeps EnterContext and ExitContext paired
		/// across repeated calls.
		/// </summary>
		private bool currentContext_ = false;

		protected string name_ = string.Empty;
		protected string title_ = string.Empty;
		protected string context_ = string.Empty;

		protected Image image_ = null;
		protected Image imageHover_ = null;
		protected Image imagePressed_ = null;

		protected XmlElement initElement_ = null;

		private ShowWorldHandler showWorld_;

		/// <summary>
		/// Lock-free subscribe: if another thread replaced showWorld_ between the read and
		/// CompareExchange, the loop retries with the fresh value.
		/// </summary>
		public event ShowWorldHandler ShowWorld {
			add {
				ShowWorldHandler previousValue, newValue;
				do {
					previousValue = showWorld_;
					newValue = (ShowWorldHandler)Delegate.Combine(previousValue, value);
				} while (previousValue != System.Threading.Interlocked.CompareExchange<ShowWorldHandler>(ref showWorld_, newValue, previousValue));
			}
			remove {
				ShowWorldHandler previousValue, newValue;
				do {
					previousValue = showWorld_;
					newValue = (ShowWorldHandler)Delegate.Remove(previousValue, value);
				} while (previousValue != System.Threading.Interlocked.CompareExchange<ShowWorldHandler>(ref showWorld_, newValue, previousValue));
			}
		}

		public BaseWorld()
		{
			// Derived field initializers run before this constructor, so a subclass setting name_
			// = "Reports" also gets title_ and context_ "Reports"; otherwise all three start as
			// "BaseWorld".
			if (name_ == string.Empty) name_ = "BaseWorld";
			if (title_ == string.Empty) title_ = name_;
			if (context_ == string.Empty) context_ = name_;
		}

		#region IWorld Members

		public void Initialize(System.Xml.XmlElement initElement)
		{
			this.initElement_ = initElement;
		}

		public virtual bool CanClose {	get { return true; } }

		public virtual void Activate()
		{
			// Subscribers are notified on every call, but the context below is entered only once
			// until Deactivate runs.
			if (showWorld_ != null) showWorld_(WorldName);
			lock (this)
			{
				if (currentContext_ == false)
				{
					UIContextManager.EnterContext( context_ );
					currentContext_ = true;
				}
			}
		}

		public virtual void Deactivate()
		{
			lock (this)
			{
				if (currentContext_ == true)
				{
					UIContextManager.ExitContext();
					currentContext_ = false;
				}
			}
		}

		public string WorldName
		{
			get { return name_; }
		}

		public string Title
		{
			get { return title_; }
		}

		public Image Image
		{
			get { return image_; }
		}

		public Image ImageHover
		{
			get { return imageHover_; }
		}

		public Image ImagePressed
		{
			get { return imagePressed_; }
		}

		public Control Control
		{
			get { return this; }
		}
		#endregion
	}
}
