using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls.Basic;
using Caltavex.UI.Common.Controls.Gridable;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.AppStore;
using Syncfusion.Windows.Forms.Tools;
using Xceed.Grid;
using Xunit;

namespace Caltavex.Tests
{
	/// <summary>
	/// The layout controls and their helpers (need a display): sizes handed to the layout managers,
	/// shared button widths, measured text, colours, and saved grid column layouts.
	/// </summary>
	public class ControlsTests
	{
		[Fact]
		public void ALayoutPanelIsLaidOutAtItsPreferredSizeAndCannotShrinkBelowItUnlessAMinimumIsSet()
		{
			using (Form form = new Form())
			{
				GridBagLayout layout = new GridBagLayout(null);
				LayoutPanel panel = new LayoutPanel { PreferredSize = new Size(120, 30) };
				layout.SetConstraints(panel, new GridBagConstraints(0, 0, 1, 1, 0, 0, AnchorTypes.NorthWest, FillType.None, new Insets(0, 0, 0, 0), 0, 0, false));
				form.Controls.Add(panel);
				layout.ContainerControl = form;
				form.ClientSize = new Size(300, 200);
				layout.LayoutContainer();

				Assert.Equal(new Size(120, 30), panel.Size);
				Assert.Equal(new Size(120, 30), layout.MinimumLayoutSize());

				panel.MinimumSize = new Size(40, 10);
				Assert.Equal(new Size(40, 10), layout.MinimumLayoutSize());
				Assert.Equal(new Size(120, 30), layout.PreferredLayoutSize());
			}
		}

		[Fact]
		public void AdjustedButtonsAllTakeTheWidestWidthAndKeepItWhenTheirTextChanges()
		{
			using (Form form = new Form())
			{
				LayoutXPButton shortButton = new LayoutXPButton { Text = "OK" };
				LayoutXPButton longButton = new LayoutXPButton { Text = "Send the troubleshooting logs" };
				form.Controls.Add(shortButton);
				form.Controls.Add(longButton);
				int widest = longButton.Width;
				Assert.True(widest > shortButton.Width);

				ControlUtils.AdjustButtonsWidths(shortButton, longButton);
				Assert.Equal(widest, shortButton.Width);
				Assert.Equal(widest, longButton.Width);

				shortButton.Text = "No";
				Assert.Equal(widest, shortButton.Width);
			}
		}

		[Fact]
		public void MeasuredTextGrowsWithItsLengthAndItsBoldFormAndAnEmptyTextIsOneLineHigh()
		{
			using (Bitmap bitmap = new Bitmap(10, 10))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Font font = new Font(FontFamily.GenericSansSerif, 10F))
			{
				RectangleF shortText = ControlUtils.MeasureDisplayStringWidth(graphics, "Block", font);
				RectangleF longText = ControlUtils.MeasureDisplayStringWidth(graphics, "Block the file", font);
				RectangleF bold = ControlUtils.MeasureDisplayStringWidth(graphics, "Block the file", font, true);
				RectangleF empty = ControlUtils.MeasureDisplayStringWidth(graphics, string.Empty, font);

				Assert.True(longText.Width > shortText.Width);
				Assert.True(bold.Width > longText.Width);
				Assert.Equal(0F, empty.Width);
				Assert.Equal((float)font.Height, empty.Height);
			}
		}

		[Fact]
		public void ColoursAreReadAsDecimalHtmlOrNamedAndOtherFormsAreRefused()
		{
			Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), ControlUtils.ColorFromString(" 255, 128 ,0").ToArgb());
			Assert.Equal(Color.FromArgb(16, 255, 128, 0).ToArgb(), ControlUtils.ColorFromString("16,255,128,0").ToArgb());
			Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), ControlUtils.ColorFromString("#FF8000").ToArgb());
			Assert.Equal(Color.Orange.ToArgb(), ControlUtils.ColorFromString("Orange").ToArgb());
			Assert.Throws<FormatException>(() => ControlUtils.ColorFromString("1,2"));
			Assert.Throws<FormatException>(() => ControlUtils.ColorFromString("1,2,x"));
		}

		[Fact]
		public void AnImageComboCellEditorLosesFocusWhenItsComboDoesAndGetsItWhenItsComboDoes()
		{
			using (Form form = new Form())
			{
				GridableImageComboControl editor = new GridableImageComboControl(4);
				TextBox other = new TextBox();
				form.Controls.Add(editor);
				form.Controls.Add(other);
				form.Show();
				Application.DoEvents();
				string events = string.Empty;
				editor.GotFocus += delegate { events += "got "; };
				editor.LostFocus += delegate { events += "lost "; };

				other.Focus();
				Application.DoEvents();
				Assert.Equal("lost ", events);

				editor.Controls[0].Focus();
				Application.DoEvents();
				Assert.Equal("lost got ", events);
			}
		}

		[Fact]
		public void SavedColumnWidthsAreAppliedToAnotherGridAndAnUnknownKeyLoadsNothing()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "store.xml");
			try
			{
				AppStoreManager store = new AppStoreManager(file);
				GridControl grid = Grid_();
				GridColumnsManager saved = new GridColumnsManager();
				saved.AddGrid(grid, true);
				grid.Columns["Name"].Width = 210;
				saved.SaveGridStyle("files", store);

				GridColumnsManager loaded = new GridColumnsManager();
				loaded.LoadGridStyle("files", new AppStoreManager(file));
				GridControl other = Grid_();
				loaded.ApplyGridStyle(other);
				Assert.Equal(210, other.Columns["Name"].Width);
				Assert.Equal(grid.Columns["Size"].Width, other.Columns["Size"].Width);

				GridColumnsManager none = new GridColumnsManager();
				none.LoadGridStyle("another grid", store);
				Assert.True(none.IsEmpty);
			}
			finally
			{
				if (Directory.Exists(Path.GetDirectoryName(file)))
					Directory.Delete(Path.GetDirectoryName(file), true);
			}
		}

		private static GridControl Grid_()
		{
			GridControl grid = new GridControl();
			grid.Columns.Add(new Column("Name", typeof(string)) { Width = 100 });
			grid.Columns.Add(new Column("Size", typeof(long)) { Width = 60 });
			return grid;
		}
	}
}
