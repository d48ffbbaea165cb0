/*
 * Shows error message boxes and loads one icon from the system's shell32.dll as an Image.
 * GetShellIcon asks ExtractIconEx for a single icon at the enum value's index, copies it into a
 * managed bitmap, and frees the native icon handles in finally, whether or not the copy succeeded.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using IO = System.IO;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Helpers for error dialogs and shell icons.
	/// </summary>
	public class UIUtils
	{
		/// <summary>
		/// Each value is passed to ExtractIconEx unchanged as the icon index.
		/// </summary>
		public enum ShellIcons
		{
			UnknownFileType = 0,
			DefaultDocument = 1,
			DefaultApplication = 2,
			ClosedFolder = 3,
			OpenFolder = 4,

			Floppy514 = 5,
			Floppy35 = 6,
			RemovableDrive = 7,
			HardDrive = 8,
			NetworkDrive = 9,
			OfflinedNetworkDrive = 10,
			CdDrive = 11,
			RAMDisk = 12,
			EntireNetwork = 13,
			NetwareNetwork = 14,
			MyComputer = 15,
			PrinterManager = 16,
			NetworkNeighborhood = 17,
			NetworkWorkgroup = 18,
			StartMenuPrograms = 19,
			StartMenuDocuments = 20,
			StartMenuSettings = 21,
			StartMenuFind = 22,
			StartMenuHelp = 23,
			StartMenuRun = 24,
			StartMenuSuspend = 25,
			StartMenuDocking = 26,
			StartMenuShutdown = 27,
			SharingOverlay = 28,
			ShortcutOverlay = 29,
			DefaultPrinterOverlay = 30,
			RecycleBinEmpty = 31,
			RecycleBinFull = 32,
			DialupNetworkFolder = 33,
			Desktop = 34,
			ControlPanel = 35,
			ProgramGroup = 36,
			Printer = 37,
			FontFolder = 38,
			Taskbar = 39,
			AudioCD = 40,
			NetwareTree = 41,
			ExploreComputerFolder = 42,
			IeFavorites = 43,
			StartMenuLogoff = 44,
			FindInFolder = 45,
			WindowsUpdate = 46,
			Lock = 47,
			Hibernate = 48,

			Information = 1001
		}

		[DllImport("Shell32",CharSet=CharSet.Auto)]
		private static extern int ExtractIconEx(
			string lpszFile,
			int nIconIndex,
			IntPtr[] phIconLarge, IntPtr[] phIconSmall,
			int nIcons
			);
		
		[DllImport("user32.dll", SetLastError=true)]
		private static extern int DestroyIcon (IntPtr hIcon);

		public UIUtils()
		{
		}

		public static void ShowErrorDialog(string caption,string text)
		{
			MessageBox.Show(text,caption,MessageBoxButtons.OK,MessageBoxIcon.Error);
		}
		
		/// <summary>
		/// The message is built with string.Format, so the braces in textFormat must form valid
		/// format items.
		/// </summary>
		public static void ShowErrorDialog(string caption,string textFormat,params object[] args)
		{
			ShowErrorDialog(caption,string.Format(textFormat,args));
		}

		/// <summary>
		/// Obtain shell icon
		/// </summary>
		/// <param name="icon">Icon Index in shell32.dll</param>
		/// <param name="large">Obtain Large or small icon</param>
		/// <returns>The extracted icon in an image</returns>
		public static Image GetShellIcon(ShellIcons icon,bool large)
		{
			string shell32 = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),"shell32.dll");
			int ret = 0;
			IntPtr[] icon_l = new IntPtr[] {IntPtr.Zero};
			IntPtr[] icon_s = new IntPtr[] {IntPtr.Zero};

			try 
			{
				if (large)
				{
					// The two arrays swap roles, so the requested size always lands in icon_s, the
					// only array read below; e.g. large passes icon_s as the large-icon buffer.
					ret = ExtractIconEx(shell32,(int) icon,icon_s,icon_l,1);
				}
				else 
				{
					ret = ExtractIconEx(shell32,(int) icon,icon_l,icon_s,1);
				}


				// A zero return or an empty handle means that no icon was extracted, so null is
				// returned.
				if (ret > 0 && icon_s[0] != IntPtr.Zero) 
				{
					// Returns a clone of the bitmap made from the handle, and finally then
					// destroys the handle itself.
					return (Image) Bitmap.FromHicon(icon_s[0]).Clone();
				}
					
				return null;
				
			}
			catch (Exception)
			{
				// Any exception during extraction or conversion gives null instead of propagating.
				return null; //Noicon
			}
			finally
			{
				//Destroy.. clean memory
				foreach (IntPtr p in icon_s)
					if (p != IntPtr.Zero) DestroyIcon(p);
				// ExtractIconEx fills both arrays when both are given, so the handles of both
				// sizes are released.
				foreach (IntPtr p in icon_l)
					if (p != IntPtr.Zero) DestroyIcon(p);
			}
		}		
	}
}
