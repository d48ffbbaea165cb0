/*
 * Installs a Windows mouse hook for the current thread when constructed and passes each hooked
 * event to a list of IMessageFilter objects. The native callback turns the event into a Message
 * and asks the filters in the order they were added. The first filter that returns true supplies
 * the hook's return value; if none does, the event goes on to the next hook. Dispose or the
 * finalizer removes the hook.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Utils
{
	/// <summary>
	/// Utility class to handle all Mouse Messages 
	/// </summary>
	public class MouseHooker : System.IDisposable
	{
		public enum HookType : int
		{
			WH_JOURNALRECORD = 0,
			WH_JOURNALPLAYBACK = 1,
			WH_KEYBOARD = 2,
			WH_GETMESSAGE = 3,
			WH_CALLWNDPROC = 4,
			WH_CBT = 5,
			WH_SYSMSGFILTER = 6,
			WH_MOUSE = 7,
			WH_HARDWARE = 8,
			WH_DEBUG = 9,
			WH_SHELL = 10,
			WH_FOREGROUNDIDLE = 11,
			WH_CALLWNDPROCRET = 12,
			WH_KEYBOARD_LL = 13,
			WH_MOUSE_LL = 14
		}

		private delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// Kept in a field so the delegate stays alive while Windows holds a pointer to it; if it
		/// were collected, the hook would call freed code.
		/// </summary>
		private HookProc _hookProc;
		private IntPtr _hookHandle;

		[DllImport("user32.dll", EntryPoint = "SetWindowsHookEx")]
		private static extern IntPtr SetWindowsHookEx(HookType hook, HookProc callback, IntPtr hMod, int dwThreadId);
		[DllImport("user32.dll", EntryPoint = "CallNextHookEx")]
		private static extern int CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx")]
		private static extern bool UnhookWindowsHookEx(IntPtr hhk);

		private IList _filters = new ArrayList();

		public MouseHooker()
		{
			_hookProc = new HookProc(_Handler);
#pragma warning disable 618
			// Only mouse messages of the thread that constructs this object are hooked, so filters
			// see input for that thread's windows alone.
			_hookHandle = SetWindowsHookEx(HookType.WH_MOUSE, _hookProc, IntPtr.Zero, AppDomain.GetCurrentThreadId());
#pragma warning restore 618
		}

		public void AddMessageFilter(IMessageFilter filter)
		{
			_filters.Add(filter);
		}

		public void RemoveMessageFilter(IMessageFilter filter)
		{
			_filters.Remove(filter);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		~MouseHooker()
		{
			Dispose(false);
		}

		protected void Dispose(bool disposing)
		{
			if (_hookHandle != IntPtr.Zero)
			{
				UnhookWindowsHookEx(_hookHandle);
				// Clearing the handle makes a second Dispose, or the later finalizer, skip
				// unhooking.
				_hookHandle = IntPtr.Zero;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct POINT
		{
			public int x;
			public int y;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct MSLLHOOKSTRUCT
		{
			public POINT pt;
			public IntPtr mouseData;
			public uint flags;
			public uint time;
			public IntPtr dwExtraInfo;
		}

		private int _Handler(int code, IntPtr wParam, IntPtr lParam)
		{
			if (code < 0)
			{
				return CallNextHookEx(_hookHandle, code, wParam, lParam);
			}

			MSLLHOOKSTRUCT ms = (MSLLHOOKSTRUCT)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));

			// The point is copied to unmanaged memory for Message.LParam and freed in finally, so
			// filters must not keep that pointer after they return.
			IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(POINT)));
			try
			{
				System.Runtime.InteropServices.Marshal.StructureToPtr(ms.pt, ptr, false);
				Message m = Message.Create(ms.mouseData, (int)wParam, IntPtr.Zero, ptr);
				if (!_InvokeFilters(ref m))
				{
					return CallNextHookEx(_hookHandle, code, wParam, lParam);
				}
				return (int)m.Result;
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
			}
		}

		private bool _InvokeFilters(ref Message message)
		{
			// Adding or removing filters from inside PreFilterMessage changes the list during this
			// loop, and the ArrayList enumerator then throws.
			foreach (IMessageFilter filter in _filters)
			{
				if (filter.PreFilterMessage(ref message))
				{
					return true;
				}
			}

			return false;
		}
	}
}
