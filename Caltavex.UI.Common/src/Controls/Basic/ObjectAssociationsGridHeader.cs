/*
 * Builds a grid header with a caption on a gray strip, a narrow image column, and a toolbar area
 * on the right whose width grows as tools are added. AddMenuItem measures each tool, adds that
 * width to the running total in _minMenuWidth, and sets it as layoutPanel8's preferred size so
 * gridBagLayout1 makes room for the toolbar. Separators go before the first tool and after every
 * tool.
 */
namespace Caltavex.UI.Common.Controls.Basic
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;

	using Syncfusion.Windows.Forms.Tools;

	using Caltavex.UI.Common.Controls.Layout;
	using Xceed.SmartUI.Controls.ToolBar;

    /// <summary>
    ///  Object Associations Grid Header, use for showing the header of a grid.
    /// </summary>
	public class ObjectAssociationsGridHeader : System.Windows.Forms.UserControl
	{
		private Syncfusion.Windows.Forms.Tools.GridBagLayout gridBagLayout1;	
		private Caltavex.UI.Common.Controls.Layout.LayoutPanel layoutPanel3;
		private Caltavex.UI.Common.Controls.Layout.LayoutPanel layoutPanel6;
		private Caltavex.UI.Common.Controls.Layout.LayoutPanel layoutPanel8;
		private Caltavex.UI.Common.Controls.Layout.LayoutPanel layoutPanel7;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout gridBagLayout2;
		
		private Layout.LayoutLabel _labelText;
		private Layout.LayoutPanel _bottomGrayPanel;
		private Layout.LayoutPanel _bottomWhitePanel;
		private Layout.LayoutPanel _middleWhitePanel;
		private Layout.LayoutPanel _middleGrayPanel;
		/// <summary>
		/// Lower bound for layoutPanel8's preferred width when it is recalculated in AddMenuItem.
		/// </summary>
		private const int MIN_MENU_WIDTH = 20;
        /// <summary>
        /// Running estimate of the toolbar width in pixels: starts at 5, each separator adds 5, and
        /// each tool adds its text width plus its image width plus 6.
        /// </summary>
        int _minMenuWidth = 5;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pictureBox1;
		private Syncfusion.Windows.Forms.Tools.BorderLayout borderLayout1;
		private System.Windows.Forms.Panel panel1;
        private Syncfusion.Windows.Forms.Tools.BorderLayout borderLayout2;
        private Xceed.SmartUI.Controls.ToolBar.SmartToolBar _toolbar;

        /// <summary>
        /// Ctor.
        /// </summary>
		public ObjectAssociationsGridHeader()
		{
			InitializeComponent();
		}

        /// <summary>
        /// The text that will be shown in the header.
        /// </summary>
        public string Caption
        {
            get { return _labelText.Text; }
            set { _labelText.Text = value; }
        }

        /// <summary>
        /// Sets the font of the caption.
        /// </summary>
        public Font CaptionFont
        {
            // Write-only; the label is AutoSize, so its size follows the font it is given.
            set {_labelText.Font = value;}
        }

        /// <summary>
        /// Adds a tool with the given text and image into the toolbar.
        /// </summary>
        public Xceed.SmartUI.Controls.ToolBar.Tool AddMenuItem(string text, Image image)
        {
            Xceed.SmartUI.Controls.ToolBar.Tool tool = 
                new Xceed.SmartUI.Controls.ToolBar.Tool(text);
            tool.Image = image;
            return AddMenuItem(tool);
        }

        /// <summary>
        /// Adds a tool into the toolbar.
        /// </summary>
        public Xceed.SmartUI.Controls.ToolBar.Tool AddMenuItem( Xceed.SmartUI.Controls.ToolBar.Tool tool)
        {
            // An empty toolbar gets a leading separator, so every tool ends up with a separator on
            // each side.
            if (_toolbar.Items.Count.Equals(0))
            {
                _AddSeparator();
            }
            
            // Calculate the size of the item
            int width;
            // Reading Handle creates the window handle if none exists yet; the text is measured in
            // this control's font rather than the toolbar's.
            using (Graphics graphics = Graphics.FromHwnd(Handle))
                width = (int) Caltavex.UI.Common.Utils.ControlUtils.
                    MeasureDisplayStringWidth(graphics, 
                        tool.Text, this.Font).Width;
            // Tool.Image must be set, since its width is read here.
            width += tool.Image.Width;

            // Add padding
            width += 6;

            // Update the total _minMenuWidth
            _minMenuWidth += width; 
            
            // Add the menu item
            _toolbar.Items.Add(tool);

            // Add the item's separator
            _AddSeparator();

            // Update layoout
            layoutPanel8.PreferredSize = new Size(Math.Max(_minMenuWidth, MIN_MENU_WIDTH), layoutPanel8.Height);
            
            // Example: first tool with text 40 px wide and a 16 px image: 5, plus 5 for the
            // leading separator gives 10, plus 62 gives 72, plus 5 for the trailing separator
            // gives 77; the preferred width is Max(77, 20) = 77.
            this.PerformLayout();

            return tool;
        }	
     
		//Adds a line to splite the items
		private void _AddSeparator()
		{
			// Shared by both separator positions, so the 5 px it adds to _minMenuWidth is counted
			// once per separator.
			Xceed.SmartUI.Controls.ToolBar.SeparatorTool separator =
				new Xceed.SmartUI.Controls.ToolBar.SeparatorTool();
			// Update the min menu width
			_minMenuWidth += 5;
			_toolbar.Items.Add(separator);
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The layouts and the toolbar were created with this container, so disposing it
				// releases them too.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectAssociationsGridHeader));
			this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this._bottomGrayPanel = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this._bottomWhitePanel = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this.layoutPanel3 = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this._middleWhitePanel = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this._middleGrayPanel = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this._labelText = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.layoutPanel6 = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this.layoutPanel8 = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this._toolbar = new Xceed.SmartUI.Controls.ToolBar.SmartToolBar(this.components);
			this.layoutPanel7 = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.gridBagLayout2 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.borderLayout1 = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
			this.borderLayout2 = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
			this._middleGrayPanel.SuspendLayout();
			this.layoutPanel8.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._toolbar)).BeginInit();
			this.layoutPanel7.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.borderLayout1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.borderLayout2)).BeginInit();
			this.SuspendLayout();
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.ContainerControl = this;
			// 
			// _bottomGrayPanel
			// 
			this._bottomGrayPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(165)), ((System.Byte)(167)), ((System.Byte)(168)));
			this.gridBagLayout1.SetConstraints(this._bottomGrayPanel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 5, 3, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._bottomGrayPanel.Location = new System.Drawing.Point(0, 30);
			this.gridBagLayout1.SetMinimumSize(this._bottomGrayPanel, new System.Drawing.Size(592, 1));
			this._bottomGrayPanel.Name = "_bottomGrayPanel";
			this._bottomGrayPanel.PreferredSize = new System.Drawing.Size(592, 1);
			this.gridBagLayout1.SetPreferredSize(this._bottomGrayPanel, new System.Drawing.Size(592, 1));
			this._bottomGrayPanel.Size = new System.Drawing.Size(592, 1);
			this._bottomGrayPanel.TabIndex = 0;
			// 
			// _bottomWhitePanel
			// 
			this._bottomWhitePanel.BackColor = System.Drawing.Color.White;
			this.gridBagLayout1.SetConstraints(this._bottomWhitePanel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 3, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._bottomWhitePanel.Location = new System.Drawing.Point(0, 29);
			this.gridBagLayout1.SetMinimumSize(this._bottomWhitePanel, new System.Drawing.Size(592, 1));
			this._bottomWhitePanel.Name = "_bottomWhitePanel";
			this._bottomWhitePanel.PreferredSize = new System.Drawing.Size(592, 1);
			this.gridBagLayout1.SetPreferredSize(this._bottomWhitePanel, new System.Drawing.Size(592, 1));
			this._bottomWhitePanel.Size = new System.Drawing.Size(592, 1);
			this._bottomWhitePanel.TabIndex = 1;
			// 
			// layoutPanel3
			// 
			this.layoutPanel3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(224)), ((System.Byte)(226)));
			this.gridBagLayout1.SetConstraints(this.layoutPanel3, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.layoutPanel3.Location = new System.Drawing.Point(0, 24);
			this.gridBagLayout1.SetMinimumSize(this.layoutPanel3, new System.Drawing.Size(356, 5));
			this.layoutPanel3.Name = "layoutPanel3";
			this.layoutPanel3.PreferredSize = new System.Drawing.Size(356, 5);
			this.gridBagLayout1.SetPreferredSize(this.layoutPanel3, new System.Drawing.Size(356, 5));
			this.layoutPanel3.Size = new System.Drawing.Size(356, 5);
			this.layoutPanel3.TabIndex = 2;
			// 
			// _middleWhitePanel
			// 
			this._middleWhitePanel.BackColor = System.Drawing.Color.White;
			this.gridBagLayout1.SetConstraints(this._middleWhitePanel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._middleWhitePanel.Location = new System.Drawing.Point(0, 23);
			this.gridBagLayout1.SetMinimumSize(this._middleWhitePanel, new System.Drawing.Size(356, 1));
			this._middleWhitePanel.Name = "_middleWhitePanel";
			this._middleWhitePanel.PreferredSize = new System.Drawing.Size(356, 1);
			this.gridBagLayout1.SetPreferredSize(this._middleWhitePanel, new System.Drawing.Size(356, 1));
			this._middleWhitePanel.Size = new System.Drawing.Size(356, 1);
			this._middleWhitePanel.TabIndex = 3;
			// 
			// _middleGrayPanel
			// 
			this._middleGrayPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(135)), ((System.Byte)(136)), ((System.Byte)(138)));
			this.gridBagLayout1.SetConstraints(this._middleGrayPanel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._middleGrayPanel.Controls.Add(this._labelText);
			this._middleGrayPanel.Location = new System.Drawing.Point(0, 1);
			this.gridBagLayout1.SetMinimumSize(this._middleGrayPanel, new System.Drawing.Size(356, 22));
			this._middleGrayPanel.Name = "_middleGrayPanel";
			this._middleGrayPanel.PreferredSize = new System.Drawing.Size(356, 22);
			this.gridBagLayout1.SetPreferredSize(this._middleGrayPanel, new System.Drawing.Size(356, 22));
			this._middleGrayPanel.Size = new System.Drawing.Size(356, 22);
			this._middleGrayPanel.TabIndex = 4;
			// 
			// _labelText
			// 
			this._labelText.AutoSize = true;
			this._labelText.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(135)), ((System.Byte)(136)), ((System.Byte)(138)));
			this.gridBagLayout2.SetConstraints(this._labelText, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 0, 0), 0, 0, false));
			this._labelText.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._labelText.ForeColor = System.Drawing.Color.White;
			this._labelText.Location = new System.Drawing.Point(5, 4);
			this.gridBagLayout2.SetMinimumSize(this._labelText, new System.Drawing.Size(239, 13));
			this._labelText.Name = "_labelText";
			this.gridBagLayout2.SetPreferredSize(this._labelText, new System.Drawing.Size(239, 13));
			this._labelText.Size = new System.Drawing.Size(239, 13);
			this._labelText.TabIndex = 0;
			this._labelText.Text = "Approved Models / Distinct Devices";
			// 
			// layoutPanel6
			// 
			this.layoutPanel6.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(135)), ((System.Byte)(136)), ((System.Byte)(138)));
			this.gridBagLayout1.SetConstraints(this.layoutPanel6, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 3, 1, 1D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.layoutPanel6.Location = new System.Drawing.Point(0, 0);
			this.gridBagLayout1.SetMinimumSize(this.layoutPanel6, new System.Drawing.Size(592, 1));
			this.layoutPanel6.Name = "layoutPanel6";
			this.layoutPanel6.PreferredSize = new System.Drawing.Size(592, 1);
			this.gridBagLayout1.SetPreferredSize(this.layoutPanel6, new System.Drawing.Size(592, 1));
			this.layoutPanel6.Size = new System.Drawing.Size(592, 1);
			this.layoutPanel6.TabIndex = 5;
			// 
			// layoutPanel8
			// 
			this.layoutPanel8.BackColor = System.Drawing.Color.White;
			this.gridBagLayout1.SetConstraints(this.layoutPanel8, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 3, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.Vertical, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.layoutPanel8.Controls.Add(this.panel1);
			this.layoutPanel8.Location = new System.Drawing.Point(372, 1);
			this.gridBagLayout1.SetMinimumSize(this.layoutPanel8, new System.Drawing.Size(220, 28));
			this.layoutPanel8.Name = "layoutPanel8";
			this.layoutPanel8.PreferredSize = new System.Drawing.Size(220, 28);
			this.gridBagLayout1.SetPreferredSize(this.layoutPanel8, new System.Drawing.Size(220, 28));
			this.layoutPanel8.Size = new System.Drawing.Size(220, 28);
			this.layoutPanel8.TabIndex = 7;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(224)), ((System.Byte)(226)));
			this.panel1.Controls.Add(this._toolbar);
			this.panel1.Location = new System.Drawing.Point(0, 1);
			this.panel1.Name = "panel1";
			this.borderLayout1.SetPosition(this.panel1, Syncfusion.Windows.Forms.Tools.BorderPosition.Center);
			this.borderLayout1.SetPreferredSize(this.panel1, new System.Drawing.Size(200, 100));
			this.panel1.Size = new System.Drawing.Size(220, 27);
			this.panel1.TabIndex = 0;
			// 
			// _toolbar
			// 
			this._toolbar.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(224)), ((System.Byte)(226)));
			this._toolbar.Dock = System.Windows.Forms.DockStyle.None;
			this._toolbar.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._toolbar.Location = new System.Drawing.Point(0, 0);
			this._toolbar.Name = "_toolbar";
			this.borderLayout2.SetPosition(this._toolbar, Syncfusion.Windows.Forms.Tools.BorderPosition.Center);
			this.borderLayout2.SetPreferredSize(this._toolbar, new System.Drawing.Size(192, 53));
			this._toolbar.Size = new System.Drawing.Size(220, 26);
			this._toolbar.TabIndex = 2;
			this._toolbar.Text = "_toolbar";
			// 
			// layoutPanel7
			// 
			this.layoutPanel7.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(165)), ((System.Byte)(167)), ((System.Byte)(168)));
			this.gridBagLayout1.SetConstraints(this.layoutPanel7, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 3, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.Vertical, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.layoutPanel7.Controls.Add(this.pictureBox1);
			this.layoutPanel7.Location = new System.Drawing.Point(356, 1);
			this.gridBagLayout1.SetMinimumSize(this.layoutPanel7, new System.Drawing.Size(16, 28));
			this.layoutPanel7.Name = "layoutPanel7";
			this.layoutPanel7.PreferredSize = new System.Drawing.Size(16, 28);
			this.gridBagLayout1.SetPreferredSize(this.layoutPanel7, new System.Drawing.Size(16, 28));
			this.layoutPanel7.Size = new System.Drawing.Size(16, 28);
			this.layoutPanel7.TabIndex = 8;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(16, 28);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// gridBagLayout2
			// 
			this.gridBagLayout2.ContainerControl = this._middleGrayPanel;
			// 
			// borderLayout1
			// 
			this.borderLayout1.ContainerControl = this.layoutPanel8;
			this.borderLayout1.HGap = 0;
			this.borderLayout1.TopMargin = 1;
			this.borderLayout1.VGap = 0;
			// 
			// borderLayout2
			// 
			this.borderLayout2.ContainerControl = this.panel1;
			this.borderLayout2.HGap = 0;
			this.borderLayout2.VGap = 0;
			// 
			// ObjectAssociationsGridHeader
			// 
			this.Controls.Add(this.layoutPanel7);
			this.Controls.Add(this.layoutPanel8);
			this.Controls.Add(this.layoutPanel6);
			this.Controls.Add(this._middleGrayPanel);
			this.Controls.Add(this._middleWhitePanel);
			this.Controls.Add(this.layoutPanel3);
			this.Controls.Add(this._bottomWhitePanel);
			this.Controls.Add(this._bottomGrayPanel);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "ObjectAssociationsGridHeader";
			this.Size = new System.Drawing.Size(592, 31);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
			this._middleGrayPanel.ResumeLayout(false);
			this._middleGrayPanel.PerformLayout();
			this.layoutPanel8.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._toolbar)).EndInit();
			this.layoutPanel7.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.borderLayout1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.borderLayout2)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
