using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Caltavex.UI.Common.Controls.Layout;
using Caltavex.Utils.Resources;

namespace Caltavex.UI.Common.Utils
{
	/// <summary>
	/// Helpers shared by the product's windows: text measuring, button widths, branded icons and
	/// colours, images embedded in assemblies and the common grid look.
	/// </summary>
	public sealed class ControlUtils
	{
		private const string AGENT_ICON = "AGENT_ICON";
		private const string AGENT_ICON_16X16 = "AGENT_ICON_16X16";
		private const string AGENT_BUSY_ICON_16X16 = "AGENT_BUSY_ICON_16X16";
		private const string COMPANY_ICON = "COMPANY_ICON";

		private ControlUtils()
		{
		}

		#region Icons and colours

		/// <summary>The icon of the agent's windows (branding image AGENT_ICON).</summary>
		public static Icon AgentIcon
		{
			get { return BrandIcon_(AGENT_ICON); }
		}

		/// <summary>The agent's tray icon (branding image AGENT_ICON_16X16).</summary>
		public static Icon AgentIcon16X16
		{
			get { return BrandIcon_(AGENT_ICON_16X16); }
		}

		/// <summary>The agent's tray icon while it is busy (branding image AGENT_BUSY_ICON_16X16).</summary>
		public static Icon AgentBusyIcon16X16
		{
			get { return BrandIcon_(AGENT_BUSY_ICON_16X16); }
		}

		/// <summary>The icon of the console's windows and dialogs (branding image COMPANY_ICON).</summary>
		public static Icon CompanyIcon
		{
			get { return BrandIcon_(COMPANY_ICON); }
		}

		/// <summary>The background of the product's dialogs.</summary>
		public static Color CommonBackgroundColor
		{
			get { return Color.White; }
		}

		/// <summary>The text colour of the product's dialogs.</summary>
		public static Color CommonForegroundColor
		{
			get { return Color.Black; }
		}

		/// <summary>
		/// The colour a text names: "R,G,B" or "A,R,G,B" in decimal (e.g. "255, 128, 0"), an HTML
		/// colour ("#FF8000") or a colour name ("Orange").
		/// </summary>
		public static Color ColorFromString(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			string[] parts = text.Split(',');
			if (parts.Length == 1)
				return ColorTranslator.FromHtml(text.Trim());
			if (parts.Length != 3 && parts.Length != 4)
				throw new FormatException("Not a colour: " + text);

			int[] values = Array.ConvertAll(parts, part => int.Parse(part.Trim(), CultureInfo.InvariantCulture));
			return values.Length == 3 ? Color.FromArgb(values[0], values[1], values[2])
				: Color.FromArgb(values[0], values[1], values[2], values[3]);
		}

		private static Icon BrandIcon_(string key)
		{
			return new Icon(new MemoryStream(BrandingUtils.GetImage(key)));
		}

		#endregion

		#region Images

		/// <summary>
		/// The image embedded in the assembly under the full manifest name, e.g.
		/// "Agent.UI.Resources.Warning.gif".
		/// </summary>
		public static Image GetImageFromResource(Assembly assembly, string resourceName)
		{
			Stream stream = assembly.GetManifestResourceStream(resourceName);
			if (stream == null)
				throw new ArgumentException("No resource " + resourceName + " in " + assembly.GetName().Name);
			return Image.FromStream(stream);
		}

		/// <summary>
		/// The image embedded under the namespace, path and file name joined as they are: path
		/// carries its dots, e.g. ("A.B", ".Images.", "x.gif") names "A.B.Images.x.gif".
		/// </summary>
		public static Image GetImageFromResource(Assembly assembly, string nameSpace, string path, string name)
		{
			return GetImageFromResource(assembly, nameSpace + path + name);
		}

		#endregion

		#region Text and layout

		/// <summary>
		/// The size of the text as GDI draws it with the font (the way labels and buttons draw
		/// their text), without padding around it, at the origin. An empty text is zero wide and
		/// one line high.
		/// </summary>
		public static RectangleF MeasureDisplayStringWidth(Graphics graphics, string text, Font font)
		{
			if (string.IsNullOrEmpty(text))
				return new RectangleF(0, 0, 0, font.Height);
			Size size = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, int.MaxValue),
				TextFormatFlags.NoPadding);
			return new RectangleF(0, 0, size.Width, size.Height);
		}

		/// <summary>
		/// As above; with bold set, the text is measured in the bold form of the font, so that a
		/// control sized by it keeps room when its text turns bold.
		/// </summary>
		public static RectangleF MeasureDisplayStringWidth(Graphics graphics, string text, Font font, bool bold)
		{
			if (!bold)
				return MeasureDisplayStringWidth(graphics, text, font);
			using (Font boldFont = new Font(font, font.Style | FontStyle.Bold))
			{
				return MeasureDisplayStringWidth(graphics, text, boldFont);
			}
		}

		/// <summary>
		/// Gives all the buttons the width of the widest one; see LayoutXPButton.SetButtonsWidthToMax.
		/// </summary>
		public static void AdjustButtonsWidths(params LayoutXPButton[] buttons)
		{
			LayoutXPButton.SetButtonsWidthToMax(buttons);
		}

		/// <summary>The control of that name among the controls (not their children), or null.</summary>
		public static Control GetControlByName(Control.ControlCollection controls, string name)
		{
			return controls[name];
		}

		#endregion

		#region Window behaviour

		/// <summary>
		/// Paints the control off screen first, so that it does not flicker while it is redrawn.
		/// </summary>
		public static void ReduceFlickering(Control control)
		{
			MethodInfo setStyle = typeof(Control).GetMethod("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic);
			setStyle.Invoke(control, new object[] {
				ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true });
		}

		/// <summary>
		/// Takes the close button (and the window menu that carries it) off the form's title bar, so
		/// that the user cannot close it from there.
		/// </summary>
		public static void DisableCloseButton(Form form)
		{
			form.ControlBox = false;
		}

		/// <summary>The common look of the product's grids: no row selectors, light grid lines.</summary>
		public static void SetGridStyle(Xceed.Grid.GridControl grid)
		{
			grid.RowSelectorPane.Visible = false;
			grid.GridLineColor = Color.FromArgb(224, 224, 224);
		}

		/// <summary>
		/// Would give the licensed grid its run-time licence keys. The product's keys are not in
		/// this tree and none is made up; the stand-in grid in stubs/Xceed needs none, so nothing is
		/// set.
		/// </summary>
		public static void SetXceedLicenseKeys()
		{
		}

		#endregion
	}
}
