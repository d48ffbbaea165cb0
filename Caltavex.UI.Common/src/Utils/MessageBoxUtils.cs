/*
 * Wraps the WinForms MessageBox.Show with a fixed icon for error, question, information and
 * warning dialogs, and each call returns the DialogResult of the user's choice. Every group has a
 * variant that takes an owner window and one that does not. The shorter overloads fill in a button
 * set and forward to the variant that takes explicit buttons. The error group can also build its
 * text and caption from a ResourceManager through LocalizationUtils, using either an
 * SOperationAbortedException or an Errors value wrapped in a new one. No state is kept and all
 * members are static.
 */
using System.Resources;
using System.Windows.Forms;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Resources;

namespace Caltavex.UI.Common.Utils
{
	public class MessageBoxUtils
	{
		#region Constructors
		/// <summary>
		/// Private, so the class can't be instantiated from outside and only its static members are
		/// used.
		/// </summary>
		private MessageBoxUtils()
		{
		}
		#endregion

		#region Error
		public static DialogResult ShowError(string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(text, caption, buttons, MessageBoxIcon.Error);
		}

		public static DialogResult ShowError(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(owner, text, caption, buttons, MessageBoxIcon.Error);
		}

		public static DialogResult ShowError(string text, string caption)
		{
			return ShowError(text, caption, MessageBoxButtons.OK);
		}
		public static DialogResult ShowError(IWin32Window owner, string text, string caption)
		{
			return ShowError(owner, text, caption, MessageBoxButtons.OK);
		}

		/// <summary>
		/// Text and caption both come from LocalizationUtils with the same resource manager,
		/// exception and args, so one args list feeds both lookups. A null owner is sent to the
		/// ownerless MessageBox.Show overload rather than passed through. The dialog always has a
		/// single OK button.
		/// </summary>
		public static DialogResult ShowError(IWin32Window owner, ResourceManager resourceManager, SOperationAbortedException ex, params object[] args)
		{
			string text = LocalizationUtils.GetErrorText(resourceManager, ex, args);
			string caption = LocalizationUtils.GetErrorTitle(resourceManager, ex, args);
			if (owner != null)
			{
				return ShowError(owner, text, caption);
			}
			else
			{
				return ShowError(text, caption);
			}
		}

		/// <summary>
		/// Same as the owner overload called with a null owner, so it ends in the ownerless dialog.
		/// </summary>
		public static DialogResult ShowError(ResourceManager resourceManager, SOperationAbortedException ex, params object[] args)
		{
			return ShowError(null, resourceManager, ex, args);
		}

		/// <summary>
		/// Wraps the error value in a new SOperationAbortedException only to reuse the
		/// exception-based text lookup; the exception is never thrown.
		/// </summary>
		public static DialogResult ShowError(IWin32Window owner, ResourceManager resourceManager, Errors error, params object[] args)
		{
			SOperationAbortedException ex = new SOperationAbortedException(error);
			return ShowError(owner, resourceManager, ex, args);
		}

		public static DialogResult ShowError(ResourceManager resourceManager, Errors error, params object[] args)
		{
			return ShowError(null, resourceManager, error, args);
		}
		#endregion

		#region Question
		/// <summary>
		/// Every question overload forwards to this method or the ownerless one below, so these two
		/// are the only places that set the Question icon.
		/// </summary>
		public static DialogResult ShowQuestion(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(owner, text, caption, buttons, MessageBoxIcon.Question);
		}

		public static DialogResult ShowQuestion(string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(text, caption, buttons, MessageBoxIcon.Question);
		}

		public static DialogResult ShowYesNoQuestion(string text, string caption)
		{
			return ShowQuestion(text, caption, MessageBoxButtons.YesNo);
		}

		public static DialogResult ShowYesNoQuestion(IWin32Window owner, string text, string caption)
		{
			return ShowQuestion(owner, text, caption, MessageBoxButtons.YesNo);
		}

		public static DialogResult ShowOkCancelQuestion(string text, string caption)
		{
			return ShowQuestion(text, caption, MessageBoxButtons.OKCancel);
		}

		public static DialogResult ShowOkCancelQuestion(IWin32Window owner, string text, string caption)
		{
			return ShowQuestion(owner, text, caption, MessageBoxButtons.OKCancel);
		}

		/// <summary>
		/// Three buttons, so callers must handle DialogResult.Cancel as well as Yes and No.
		/// </summary>
		public static DialogResult ShowYesNoCancelQuestion(string text, string caption)
		{
			return ShowQuestion(text, caption, MessageBoxButtons.YesNoCancel);
		}

		public static DialogResult ShowYesNoCancelQuestion(IWin32Window owner, string text, string caption)
		{
			return ShowQuestion(owner, text, caption, MessageBoxButtons.YesNoCancel);
		}
		#endregion

		#region Information
		public static DialogResult ShowInformation(string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(text, caption, buttons, MessageBoxIcon.Information);
		}

		public static DialogResult ShowInformation(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(owner, text, caption, buttons, MessageBoxIcon.Information);
		}

		public static DialogResult ShowInformation(string text, string caption)
		{
			return ShowInformation(text, caption, MessageBoxButtons.OK);
		}

		public static DialogResult ShowInformation(IWin32Window owner, string text, string caption)
		{
			return ShowInformation(owner, text, caption, MessageBoxButtons.OK);
		}
		#endregion

		#region Warning
		/// <summary>
		/// The preset-button warning overloads with an owner forward here. Callers compare the
		/// result against their chosen button set, for example DialogResult.Yes or DialogResult.No
		/// for ShowYesNoWarning.
		/// </summary>
		public static DialogResult ShowWarning(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(owner, text, caption, buttons, MessageBoxIcon.Warning);
		}

		public static DialogResult ShowWarning(string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(text, caption, buttons, MessageBoxIcon.Warning);
		}

		public static DialogResult ShowWarning(string text, string caption)
		{
			return ShowWarning(text, caption, MessageBoxButtons.OK);
		}

		public static DialogResult ShowWarning(IWin32Window owner, string text, string caption)
		{
			return ShowWarning(owner, text, caption, MessageBoxButtons.OK);
		}

		public static DialogResult ShowOkCancelWarning(string text, string caption)
		{
			return ShowWarning(text, caption, MessageBoxButtons.OKCancel);
		}

		public static DialogResult ShowOkCancelWarning(IWin32Window owner, string text, string caption)
		{
			return ShowWarning(owner, text, caption, MessageBoxButtons.OKCancel);
		}

		public static DialogResult ShowYesNoWarning(string text, string caption)
		{
			return ShowWarning(text, caption, MessageBoxButtons.YesNo);
		}

		public static DialogResult ShowYesNoWarning(IWin32Window owner, string text, string caption)
		{
			return ShowWarning(owner, text, caption, MessageBoxButtons.YesNo);
		}
		#endregion
	}
}
