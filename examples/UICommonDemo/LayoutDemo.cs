using System;
using System.Drawing;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Controls.XP;
using Caltavex.UI.Common.Utils;
using Syncfusion.Windows.Forms.Tools;
using Xceed.Editors;
using Xceed.Grid;

namespace UICommonDemo
{
	internal static partial class Program
	{
		static partial void ShowLayoutDemo_(ref bool shown)
		{
			Application.Run(new LayoutDemoForm());
			shown = true;
		}
	}

	/// <summary>
	/// A window built only with 019's layout controls: a GridBagLayout places a wrapping label, a
	/// group box of input controls (its own GridBagLayout), a grid of files, and a panel of buttons.
	/// Add puts the typed file into the grid (it is enabled only while a name is typed); Remove
	/// takes the selected rows out.
	/// </summary>
	internal sealed class LayoutDemoForm : Form
	{
		private const string NAME = "Name";
		private const string CLASSIFICATION = "Classification";
		private const string READ_ONLY = "ReadOnly";

		private readonly GridBagLayout layout_;
		private readonly InputTextBox nameBox_ = new InputTextBox();
		private readonly LayoutComboBox classificationBox_ = new LayoutComboBox();
		private readonly LayoutCheckBox readOnlyBox_ = new LayoutCheckBox();
		private readonly XpButton addButton_ = new XpButton();
		private readonly GridControl grid_ = new GridControl();
		private readonly LayoutXPButton removeButton_ = new LayoutXPButton();
		private readonly LayoutXPButton closeButton_ = new LayoutXPButton();

		public LayoutDemoForm()
		{
			Text = "Protected files";
			Icon = ControlUtils.CompanyIcon;
			ClientSize = new Size(520, 420);
			layout_ = new GridBagLayout(null) { HorzNearMargin = 10, HorzFarMargin = 10, TopMargin = 10, BottomMargin = 10 };

			AutoHeightLabel intro = new AutoHeightLabel { Width = 500 };
			intro.Text = "Files listed here are protected on this computer. Type a file name, choose its "
				+ "classification and click Add; select files and click Remove to take them off the list.";
			Place_(this, layout_, intro, 0, 0, 1, 0, FillType.Horizontal, new Insets(0, 0, 0, 10));
			Place_(this, layout_, FileGroup_(), 0, 1, 1, 0, FillType.Horizontal, new Insets(0, 0, 0, 10));

			grid_.Columns.Add(new Column(NAME, typeof(string)) { Title = "File", Width = 250 });
			grid_.Columns.Add(new Column(CLASSIFICATION, typeof(string)) { Title = "Classification", Width = 140 });
			grid_.Columns.Add(new Column(READ_ONLY, typeof(bool)) { Title = "Read only", Width = 80 });
			grid_.FixedHeaderRows.Add(new ColumnManagerRow());
			grid_.ReadOnly = true;
			ControlUtils.SetGridStyle(grid_);
			AddFile_("report.docx", "Confidential", true);
			AddFile_("budget.xlsx", "Internal", false);
			layout_.SetPreferredSize(grid_, new Size(480, 180));
			layout_.SetMinimumSize(grid_, new Size(200, 80));
			Place_(this, layout_, grid_, 0, 2, 1, 1, FillType.Both, new Insets(0, 0, 0, 10));
			Place_(this, layout_, ButtonPanel_(), 0, 3, 1, 0, FillType.Horizontal, new Insets(0, 0, 0, 0));

			layout_.ContainerControl = this;
			CancelButton = closeButton_;
		}

		private LayoutGroupBox FileGroup_()
		{
			LayoutGroupBox group = new LayoutGroupBox { Text = "Add a file" };
			GridBagLayout groupLayout = new GridBagLayout(null) { HorzNearMargin = 8, HorzFarMargin = 8, TopMargin = 6, BottomMargin = 8 };

			nameBox_.Width = 200;
			nameBox_.TextChanged += delegate { addButton_.Enabled = nameBox_.Text.Trim().Length > 0; };
			classificationBox_.Columns.Add(new Column("Column1", typeof(string)));
			classificationBox_.DisplayFormat = "%Column1%";
			classificationBox_.AllowFreeText = false;
			foreach (string classification in new string[] { "Public", "Internal", "Confidential" })
			{
				classificationBox_.Items.Add(new ComboBoxItem(classification));
			}
			classificationBox_.SelectedIndex = 0;
			classificationBox_.Size = new Size(140, 20);
			readOnlyBox_.Text = "Read only";
			addButton_.Text = "Add";
			addButton_.Size = new Size(75, 23);
			addButton_.Enabled = false;
			addButton_.Click += delegate
			{
				AddFile_(nameBox_.Text.Trim(), (string)classificationBox_.SelectedItem.Values.GetValue(0), readOnlyBox_.Checked);
				nameBox_.Clear();
			};

			Place_(group, groupLayout, new LayoutLabel { Text = "File name:" }, 0, 0, 0, 0, FillType.None, new Insets(0, 0, 8, 6));
			Place_(group, groupLayout, nameBox_, 1, 0, 1, 0, FillType.Horizontal, new Insets(0, 0, 0, 6));
			Place_(group, groupLayout, new LayoutLabel { Text = "Classification:" }, 0, 1, 0, 0, FillType.None, new Insets(0, 0, 8, 6));
			Place_(group, groupLayout, classificationBox_, 1, 1, 1, 0, FillType.None, new Insets(0, 0, 0, 6));
			Place_(group, groupLayout, readOnlyBox_, 1, 2, 1, 0, FillType.None, new Insets(0, 0, 0, 0));
			Place_(group, groupLayout, addButton_, 2, 2, 0, 0, FillType.None, new Insets(8, 0, 0, 0));
			groupLayout.ContainerControl = group;

			// The layout fills the box's display area, below its caption and inside its frame.
			Size frame = group.Size - group.DisplayRectangle.Size;
			Size preferred = LayoutUtils.GetPreferredLayoutSize(groupLayout) + frame;
			group.PreferredSize = group.MinimumSize = preferred;
			group.Size = preferred;
			return group;
		}

		private LayoutPanel ButtonPanel_()
		{
			LayoutPanel panel = new LayoutPanel();
			GridBagLayout panelLayout = new GridBagLayout(null);
			removeButton_.Text = "Remove";
			removeButton_.Click += delegate
			{
				foreach (Row row in new System.Collections.Generic.List<Row>(grid_.SelectedRows))
				{
					grid_.DataRows.Remove((Xceed.Grid.DataRow)row);
				}
			};
			closeButton_.Text = "Close";
			closeButton_.Click += delegate { Close(); };
			ControlUtils.AdjustButtonsWidths(removeButton_, closeButton_);

			LayoutPanel spacer = new LayoutPanel { PreferredSize = new Size(10, 1), MinimumSize = new Size(0, 1) };
			Place_(panel, panelLayout, spacer, 0, 0, 1, 0, FillType.Horizontal, new Insets(0, 0, 0, 0));
			Place_(panel, panelLayout, removeButton_, 1, 0, 0, 0, FillType.None, new Insets(0, 0, 6, 0));
			Place_(panel, panelLayout, closeButton_, 2, 0, 0, 0, FillType.None, new Insets(0, 0, 0, 0));
			panelLayout.ContainerControl = panel;
			panel.PreferredSize = panel.Size = LayoutUtils.GetPreferredLayoutSize(panelLayout);
			return panel;
		}

		private void AddFile_(string name, string classification, bool readOnly)
		{
			Xceed.Grid.DataRow row = grid_.DataRows.AddNew();
			row.Cells[NAME].Value = name;
			row.Cells[CLASSIFICATION].Value = classification;
			row.Cells[READ_ONLY].Value = readOnly;
			row.EndEdit();
		}

		private static void Place_(Control container, GridBagLayout layout, Control control, int x, int y,
			double weightX, double weightY, FillType fill, Insets insets)
		{
			layout.SetConstraints(control, new GridBagConstraints(x, y, 1, 1, weightX, weightY, AnchorTypes.West, fill, insets, 0, 0, false));
			container.Controls.Add(control);
		}
	}
}
