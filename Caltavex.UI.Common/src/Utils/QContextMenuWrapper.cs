/*
 * A QContextMenu that registers each new instance as a message filter with a shared MouseHooker,
 * when one has been assigned, and removes it on disposal. Only menus created after MouseHooker is
 * set are registered.
 */
using System.ComponentModel;
using Qios.DevSuite.Components;

namespace Caltavex.UI.Common.Utils
{
	public class QContextMenuWrapper : QContextMenu
	{
		private static MouseHooker _mouseHooker;
		public static MouseHooker MouseHooker
		{
			set
			{
				_mouseHooker = value;
			}
		}

		/// <summary>
		/// Any exception thrown by registration is swallowed, so construction still succeeds
		/// without the filter.
		/// </summary>
		public QContextMenuWrapper() : base()
		{
			try
			{
				if(_mouseHooker != null)
				{
					_mouseHooker.AddMessageFilter(this);
				}
			}catch
			{
			}
		}
		
		public QContextMenuWrapper(IContainer container) : base(container)
		{
			if(_mouseHooker != null)
			{
				_mouseHooker.AddMessageFilter(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
			if(disposing)
			{
				if(_mouseHooker != null)
				{
					_mouseHooker.RemoveMessageFilter(this);
				}
			}
		}
	}
}
