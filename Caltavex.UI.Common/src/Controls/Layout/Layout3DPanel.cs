/*
 * A user control that shows one hosted control between two one-pixel horizontal lines, white on
 * top and dark gray below by default. An outer BorderLayout docks the top line north, the bottom
 * line south and a center panel in between. A second BorderLayout fills that center panel with
 * whatever control MainControl assigns. The size properties report the three panels stacked.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


using Syncfusion.Windows.Forms.Tools;


namespace Caltavex.UI.Common.Controls.Layout
{
	public class Layout3DPanel : System.Windows.Forms.UserControl, IProvideLayoutInformation
	{
		static private readonly Color _DEFAULT_BOTTOM_PANEL_COLLOR = Color.FromArgb(103,103,103);
		static private readonly Color _DEFAULT_TOP_PANEL_COLLOR    = Color.FromArgb(255,255,255);
		
		private System.ComponentModel.IContainer components;
		private Syncfusion.Windows.Forms.Tools.BorderLayout _layoutManager;
		private System.Windows.Forms.Panel _topPanel;
		private System.Windows.Forms.Panel _bottomPanel;
		private System.Windows.Forms.Panel _centerPanel;
		private Syncfusion.Windows.Forms.Tools.BorderLayout _centerPanelLayoutMgr;

		public Layout3DPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// UpdateStyles applies these flags together; double buffering with all painting in
			// WM_PAINT keeps resizing from flickering.
			SetStyle( ControlStyles.UserPaint
				| ControlStyles.SupportsTransparentBackColor
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.DoubleBuffer, true);
			UpdateStyles();
			// InitializeComponent sets both lines to SystemColors.Control, so these defaults only
			// take effect because they run after it.
			_topPanel.BackColor    = _DEFAULT_TOP_PANEL_COLLOR;
			_bottomPanel.BackColor = _DEFAULT_BOTTOM_PANEL_COLLOR;
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._layoutManager = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
			this._topPanel = new System.Windows.Forms.Panel();
			this._bottomPanel = new System.Windows.Forms.Panel();
			this._centerPanel = new System.Windows.Forms.Panel();
			this._centerPanelLayoutMgr = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
			
			((System.ComponentModel.ISupportInitialize)(this._layoutManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._centerPanelLayoutMgr)).BeginInit();
			this.SuspendLayout();

			// _layoutManager
			this._layoutManager.ContainerControl = this;
			this._layoutManager.HGap = 0;
			this._layoutManager.VGap = 0;

			// _topPanel
			this._topPanel.BackColor = System.Drawing.SystemColors.Control;
			this._topPanel.Location = new System.Drawing.Point(0, 0);
			this._topPanel.Name = "_topPanel";
			this._layoutManager.SetPosition(this._topPanel, Syncfusion.Windows.Forms.Tools.BorderPosition.North);
			this._layoutManager.SetPreferredSize(this._topPanel, new System.Drawing.Size(200, 1));
			this._topPanel.Size = new System.Drawing.Size(150, 1);
			this._topPanel.TabIndex = 0;

			// _bottomPanel
			this._bottomPanel.BackColor = System.Drawing.SystemColors.Control;
			this._bottomPanel.Location = new System.Drawing.Point(0, 149);
			this._bottomPanel.Name = "_bottomPanel";
			this._layoutManager.SetPosition(this._bottomPanel, Syncfusion.Windows.Forms.Tools.BorderPosition.South);
			this._layoutManager.SetPreferredSize(this._bottomPanel, new System.Drawing.Size(200, 1));
			this._bottomPanel.Size = new System.Drawing.Size(150, 1);
			this._bottomPanel.TabIndex = 1;

			// _centerPanel
			this._centerPanel.Location = new System.Drawing.Point(0, 1);
			this._centerPanel.Name = "_centerPanel";
			this._layoutManager.SetPosition(this._centerPanel, Syncfusion.Windows.Forms.Tools.BorderPosition.Center);
			this._layoutManager.SetPreferredSize(this._centerPanel, new System.Drawing.Size(200, 100));
			this._centerPanel.Size = new System.Drawing.Size(150, 148);
			this._centerPanel.TabIndex = 2;
			// _centerPanelLayoutMgr
			this._centerPanelLayoutMgr.ContainerControl = _centerPanel;
			this._centerPanelLayoutMgr.HGap = 0;
			this._centerPanelLayoutMgr.VGap = 0;

			// Layout3DPanel
			this.Controls.Add(this._centerPanel);
			this.Controls.Add(this._bottomPanel);
			this.Controls.Add(this._topPanel);
			this.Name = "Layout3DPanel";
			((System.ComponentModel.ISupportInitialize)(this._layoutManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._centerPanelLayoutMgr)).EndInit();
			this.ResumeLayout(false);

		}

		[Browsable(true), Category("Appearance")]
		public Color TopLineColor
		{
			get
			{
				return _topPanel.BackColor;
			}
			set
			{
				_topPanel.BackColor = value;
			}
		}

		[Browsable(true), Category("Appearance")]
		public Color BottomLineColor
		{
			get
			{
				return _bottomPanel.BackColor;
			}
			set
			{
				_bottomPanel.BackColor = value;
			}
		}

		[Browsable(true), Category("Appearance")]
		public Control MainControl
		{
			get
			{
				if (_centerPanel.Controls.Count > 0)
					return _centerPanel.Controls[0];
				
				return null;
			}
			set
			{
				if (null != value)
				{
					this.SuspendLayout();
					// A control has one parent, so it is detached from its old container before
					// moving into the center panel.
					if (null != value.Parent)
					{
						value.Parent.Controls.Remove(value);
					}

					// Clearing first keeps at most one child, which is the Controls[0] the getter
					// returns.
					_centerPanel.Controls.Clear();
					_centerPanel.Controls.Add(value);
					_centerPanelLayoutMgr.SetPosition(value, BorderPosition.Center);
					// The control's current size becomes its preferred size, and the Center
					// position fills the panel.
					_centerPanelLayoutMgr.SetPreferredSize(value, value.Size);

					this.ResumeLayout(true);
				}
				else
				{
					// Assigning null leaves the center panel empty, so the getter then returns
					// null.
					_centerPanel.Controls.Clear();
				}
			}
		}

		/// <summary>
		/// Get the preferred size for layout.
		/// Getting the preferred size from the control should return the size this layout will take, no matter what layout manager it has.
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public new System.Drawing.Size PreferredSize
		{
			// This property hides the base one with 'new', so code holding a plain Control
			// reference gets the base value, not this size.
			get
			{
				// Widest panel by summed heights, e.g. 150x1, 150x148 and 150x1 give 150x150.
				return new Size(
					System.Math.Max(_topPanel.Width, System.Math.Max(_centerPanel.Width, _bottomPanel.Width)), 
					_topPanel.Height + _centerPanel.Height + _bottomPanel.Height);
			}
		}

		/// <summary>
		/// Get the Minimum size for the layout.
		/// Getting the minimum size from the control should return the size this layout will take.
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public new System.Drawing.Size MinimumSize
		{
			get
			{
				// Same computation as PreferredSize, so the minimum is the current stacked size.
				return new Size(
					System.Math.Max(_topPanel.Width, System.Math.Max(_centerPanel.Width, _bottomPanel.Width)), 
					_topPanel.Height + _centerPanel.Height + _bottomPanel.Height);
			}
		}
	}
}
