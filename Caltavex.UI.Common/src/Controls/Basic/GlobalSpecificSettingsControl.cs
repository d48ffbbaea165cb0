/*
 * Builds a settings panel with a title bar, a choice between global and specific settings, and one
 * hosted "client" control that fills the bottom area in place of a grey placeholder. The first
 * control added from outside is recorded as the client, placed in the bottom row of the main
 * grid-bag layout, and enabled only while the specific choice is checked. The margin and offset
 * properties store values and then reapply that placement. Most setters end with _UpdateLayout,
 * which resizes the whole control to its computed minimum size. _westMargin always includes
 * _rbOffset, so the two must change together.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Caltavex.Utils.Resources;
using Caltavex.UI.Common.Controls.Layout;
using Syncfusion.Windows.Forms;

using Xceed.UI;


namespace Caltavex.UI.Common.Controls.Basic
{
	[Designer(typeof(SingleObjectContainerDesigner))]
	public class GlobalSpecificSettingsControl 
		: UserControl, ISingleObjectContainer, Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation
	{
		#region Members

		#region Consts

		/// <summary>
		/// Starting value for both the radio button offset and the client's full left inset, so the
		/// client's left edge initially lines up with the radio buttons.
		/// </summary>
		private static readonly int _WestMarginBase = 10;
		private int _rbOffset = _WestMarginBase;
		/// <summary>
		/// Full left inset of the client, equal to WestMargin plus _rbOffset; for example, offset
		/// 10 and WestMargin 5 store 15 here.
		/// </summary>
		private int _westMargin = _WestMarginBase;
        #endregion Consts

        /// <summary>
        /// Shared by all instances and applied to the title in _Init.
        /// </summary>
        private static readonly Font _BoldNormalFont = new Font(LocalizationUtils.NormalFont, FontStyle.Bold);
		private int _northMargin = 0;
		private int _southMargin = 0;
		private int _eastMargin = 0;
		/// <summary>
		/// True until a client control is accepted; reset when that control is removed.
		/// </summary>
		private bool _canDrag = true;
		/// <summary>
		/// Kept apart from the controls' own Visible flags so _SetConstraints can collapse the
		/// client margins while the choice is hidden.
		/// </summary>
		private bool _radioButtonsVisible = true;
	
		private Control _clientControl = null;

		/// <summary>
		/// Names of the control's own children; OnControlAdded skips these so the designer-built
		/// parts are never taken for the client control.
		/// </summary>
		private ArrayList _controlsNames = new ArrayList(new string[]
		{
			"_mainGridBagLayout",   
			"_clientArea", 
			"_centerPanel",   
			"_centerGridBagLayout",  
			"_globalRB",    
			"_specificRB",    
			"_hPlaceholder",    
			"_vPlaceholder",    
			"_clientAreaBorderLayout",    
			"_globalDescription",   
			"_title",    
			"_descriptionLabel" 
		});

		#endregion  Members

		#region Constructor

		public GlobalSpecificSettingsControl()
		{
			InitializeComponent();

			// Must follow InitializeComponent, because it configures the layouts and children
			// created there.
			_Init();
		}

		#endregion  Constructor

		#region Control Overrides

		protected override void OnControlAdded(ControlEventArgs e)
		{
			// The control's own parts return here without calling the base method.
			if (_controlsNames.Contains(e.Control.Name))
				return;

			// Only one outside control is accepted; adding another while one is hosted throws.
			if (_canDrag)
			{
				base.OnControlAdded(e);

				_clientControl = e.Control;

				_AddClientAreaControl();
			}
			else
              throw new Exception("Only one item can be dragged");

			_canDrag = false;
		}

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			base.OnControlRemoved(e);

			// Matched by Name. The placeholder is shown again, and a new control may then be
			// added.
			if (_clientControl != null && _clientControl.Name == e.Control.Name)
			{
				_clientArea.Visible = true;
				_canDrag = true;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// False while a client control is hosted.
		/// </summary>
		[Browsable(false)] 
		public bool CanDrag { get { return _canDrag; }}

		/// <summary>
		/// Hides the base MinimumSize with a value computed from the main layout's minimum plus its
		/// own margins, e.g. a 300-wide layout with zero horizontal margins gives 300.
		/// </summary>
		[Browsable(true)] 
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] 
		public new Size MinimumSize 
		{ get 
		  { 
		      int w = _mainGridBagLayout.MinimumLayoutSize().Width + _mainGridBagLayout.HorzFarMargin + _mainGridBagLayout.HorzNearMargin;
		      int h = _mainGridBagLayout.MinimumLayoutSize().Height + _mainGridBagLayout.TopMargin   + _mainGridBagLayout.BottomMargin;

		      return new Size(w,h); 
		  }
		}

		/// <summary>
		/// Same computation as MinimumSize, using the layout's preferred size.
		/// </summary>
		[Browsable(true)] 
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] 
		public new Size PreferredSize
		{ get 
		  { 
		      int w = _mainGridBagLayout.PreferredLayoutSize().Width + _mainGridBagLayout.HorzFarMargin + _mainGridBagLayout.HorzNearMargin;
		      int h = _mainGridBagLayout.PreferredLayoutSize().Height + _mainGridBagLayout.TopMargin + _mainGridBagLayout.BottomMargin;
		      return new Size(w,h); 
		  }
		}

		[Browsable(true), Description("Gets or sets the control's description text"), Category("Information")]
		public string Description
		{
			get { return _descriptionLabel.Text; }
			set
			{
				_descriptionLabel.Text = value;
				_UpdateLayout();
			}
		}

		/// <summary>
		/// Showing or hiding the description changes how tall the center panel needs to be. The
		/// panel's minimum and preferred sizes in the main layout are therefore reset to the center
		/// layout's preferred size plus its margins.
		/// </summary>
		[Browsable(true), Description("Gets or sets the visibility of this control's description text."), Category("Information")]
		public bool DescriptionVisible
		{
			get { return _descriptionLabel.Visible; }
			set
			{
				_centerPanel.SuspendLayout();

				_descriptionLabel.Visible = value;

				int w = _centerGridBagLayout.PreferredLayoutSize().Width + _centerGridBagLayout.HorzFarMargin + _centerGridBagLayout.HorzNearMargin;
				int h = _centerGridBagLayout.PreferredLayoutSize().Height + _centerGridBagLayout.TopMargin   + _centerGridBagLayout.BottomMargin;
				
				_mainGridBagLayout.SetMinimumSize(_centerPanel, new Size(w,h));
				_mainGridBagLayout.SetPreferredSize(_centerPanel, new Size(w,h));
				
				_centerPanel.ResumeLayout();

				_UpdateLayout();
			}
		}

		[Description("Get or set the control title"), Category("Information")]
		[Browsable(true)]
		public string Title
		{
			get { return _title.Caption; }
			set
			{
				_title.Caption = value;
				_UpdateLayout();
			}
		}

		[Browsable(true), Description("Get or set the 'Global settings' radio button text"), Category("Information")]
		public string GlobalRadioButtonText
		{
			get { return _globalRB.Text; }
			set
			{
				_globalRB.Text = value;
				_UpdateLayout();
			}
		}

		[Browsable(true), Description("Get or set the 'Specific settings' radio button text"), Category("Information")]
		public string SpecificRadioButtonText
		{
			get { return _specificRB.Text; }
			set
			{
				_specificRB.Text = value;
				_UpdateLayout();
			}
		}

		[Browsable(true), Description("Get or set the 'Global settings' description"), Category("Information")]
		public string GlobalDescription
		{
			get { return _globalDescription.Text; }
			set
				{
					// The auto-sizing label can grow when its text changes, so its height is
					// measured before and after the change.
					int height = _globalDescription.Height;

					_globalDescription.Text = value;

					int heightDiff = _globalDescription.Height - height;
					
					// Only growth is added to the center panel. For example, 13 to 26 pixels
					// raises its 80-pixel minimum to 93. A shrink leaves the sizes as they were.
					if (heightDiff > 0)
					{
						Size min = _mainGridBagLayout.GetMinimumSize(_centerPanel);
						Size pref = _mainGridBagLayout.GetPreferredSize(_centerPanel);
						min.Height += heightDiff;
						pref.Height += heightDiff;

						_centerPanel.SuspendLayout();
				
						_mainGridBagLayout.SetMinimumSize(_centerPanel, min);
						_mainGridBagLayout.SetPreferredSize(_centerPanel, pref);

						_centerPanel.ResumeLayout();
					}
					
					_UpdateLayout();
				}
		}

		/// <summary>
		/// Only the global button is read: when it is unchecked, the state is Specific. Any value
		/// other than Specific checks the global button.
		/// </summary>
		[Browsable(true), Description("Get or set the control state. 'Specific' for checking the 'Specific radio button'. 'Global' for checking the 'Global radio button'"), Category("Information")]
		public SettingsState State
		{
			get { return _globalRB.Checked? SettingsState.Global : SettingsState.Specific; }
			set
			{
				if (value == SettingsState.Specific)
					_specificRB.Checked = true;
				else
					_globalRB.Checked = true;
			}
		}

		[Browsable(true), Description("Get or set whether the radio button panel will be visible."), Category("Information")]
		public bool RadioButtons
		{
			// The value is read from whichever control the setter changes for the current
			// DescriptionVisible. Toggling DescriptionVisible afterwards can therefore change what
			// this returns.
			get { return DescriptionVisible? _globalRB.Visible : _centerPanel.Visible; }
			set
			{
				// Stored for _SetConstraints, which drops the client margins while the choice is
				// hidden.
				_radioButtonsVisible = value;
				if (!DescriptionVisible)
				{
					_centerPanel.Visible  = value;
				}
				else
				{
					_globalRB.Visible = value;
					_specificRB.Visible = value;
					_globalDescription.Visible = value;
				}

				_SetConstraints();

				_UpdateLayout();
			}
		}

		[Browsable(true), Description("Get or set the offset of the radio buttons."), Category("Information")]
		public int RadioButtonsOffset
		{
			get { return _rbOffset; }
			set
			{
				// Swaps the old offset for the new one so that WestMargin keeps its value. For
				// example, offset 10 and _westMargin 15 become 35 when the offset is set to 30,
				// and WestMargin stays 5.
				_westMargin -= _rbOffset;

				_rbOffset = value;

				_westMargin += _rbOffset;

				// Rebuilds both radio button cells with the new left inset; the top insets 10 and
				// 2 match those set in InitializeComponent.
				_centerGridBagLayout.SetConstraints(_globalRB, 
					new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, 
					Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
					Syncfusion.Windows.Forms.Tools.FillType.None, 
					new Syncfusion.Windows.Forms.Tools.Insets(_rbOffset, 10, 0, 0), 
					0,0,false));

				_centerGridBagLayout.SetConstraints(_specificRB, 
					new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2,1, 1,
					0, 0, 
					Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
					Syncfusion.Windows.Forms.Tools.FillType.None, 
					new Syncfusion.Windows.Forms.Tools.Insets(_rbOffset, 2, 0, 0), 
					0, 0,false));
				
				if (_clientControl != null)
					_SetConstraints();

				_UpdateLayout();
			}
		}

		[Browsable(true), Description("Get or set the Client Area North Margin."), Category("Information")]
		public int NorthMargin
		{
			get { return _northMargin; }
			set
			{
				_northMargin = value;
				
				if (_clientControl != null)
					_SetConstraints();
				
				_UpdateLayout();
			}
		}

		[Browsable(true), Description("Get or set the Client Area South Margin."), Category("Information")]
		public int SouthMargin
		{
			get { return _southMargin; }
			set
			{
				_southMargin = value;
				
				if (_clientControl != null)
					_SetConstraints();
				
				_UpdateLayout();
			}
		}

		[Browsable(true), Description("Get or set the Client Area West Margin."), Category("Information")]
		public int WestMargin
		{
			get { return _westMargin - _rbOffset; }
			set
			{
				// The current offset is added so the client's inset stays relative to the radio
				// buttons.
				_westMargin = value + _rbOffset;
				
				if (_clientControl != null)
					_SetConstraints();
				
				_UpdateLayout();
			}
		}

		[Browsable(true), Description("Get or set the Client Area East Margin."), Category("Information")]
		public int EastMargin
		{
			get { return _eastMargin; }
			set
			{
				_eastMargin = value;
				
				if (_clientControl != null)
					_SetConstraints();
				
				_UpdateLayout();
			}
		}

		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				// The global description has its own background set in InitializeComponent, so it
				// has to follow the control's color.
				_globalDescription.BackColor = value;
			}
		}

		#endregion Properties

		#region Events

		/// <summary>
		/// Raised on every CheckedChanged of the global button, and once when a client control is
		/// added.
		/// </summary>
		[Browsable(true), Description("Occurs whenever the 'State' property changed"), Category("Information")]
		public event EventHandler StateChanged;

		#endregion Events
		
		#region Methods

		#region Private Methods

		/// <summary>
		/// Puts the client in row 2 of the main layout, the same cell as the placeholder, with
		/// weight 1 on both axes and fill in both directions so it takes the leftover space. While
		/// the choice is hidden, the only inset kept is the radio button offset on the left.
		/// </summary>
		private void _SetConstraints()
		{
			if (_clientControl == null)
				return;

			int north = _northMargin;
			int east = _eastMargin;
			int south = _southMargin;
			int west;
			if (_radioButtonsVisible)
				west = _westMargin;
			else
			{
				west = _rbOffset;
				north = 0;
				east = 0;
				south = 0;
			}

			_mainGridBagLayout.SetConstraints(_clientControl, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 1, 1, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, 
				Syncfusion.Windows.Forms.Tools.FillType.Both, 
				new Syncfusion.Windows.Forms.Tools.Insets(west, north, east, south),
				0, 0, false));
		}

		/// <summary>
		/// Draws a centered caption on the placeholder; the placeholder is visible only while no
		/// client control is hosted.
		/// </summary>
		private void _clientArea_Paint(object sender, PaintEventArgs e)
		{
			StringFormat strFormat = new StringFormat();

			strFormat.Alignment = StringAlignment.Center;
			strFormat.LineAlignment = StringAlignment.Center;

			e.Graphics.DrawString("Client Area", _clientArea.Font, 
				new SolidBrush(Color.FromArgb(135, 136, 138)), 
				new RectangleF(PointF.Empty, _clientArea.Size), strFormat);
		}

		private void _clientArea_Layout(object sender, LayoutEventArgs e)
		{
			// Repaints after each layout pass so the caption re-centers when the placeholder is
			// resized.
			_clientArea.Refresh();
		}

		/// <summary>
		/// Also called with null arguments when a client is added, so sender and e are unused. The
		/// client is enabled only in the specific state.
		/// </summary>
		private void _globalRB_CheckedChanged(object sender, EventArgs e)
		{
			if (_clientControl != null)
				_clientControl.Enabled = !_globalRB.Checked;
			
			_FireStateChanged();
		}

		/// <summary>
		/// Hides the placeholder, places the client, and applies the current state to it. Any
		/// failure is shown in a message box with its stack trace and then rethrown.
		/// </summary>
		private void _AddClientAreaControl()
		{
			try
			{
				_clientArea.Visible = false;
			
				_SetConstraints();

				_globalRB_CheckedChanged(null, null);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message+ Environment.NewLine + ex.StackTrace);
				throw;
			}
		}

		private void _FireStateChanged()
		{
			if (StateChanged !=null)
				StateChanged(this, new EventArgs());
		}

		private void _Init()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			UpdateStyles();

			_title.Font = _BoldNormalFont;

			// The placeholders take no space of their own; they only carry the center layout's
			// spare width and height.
			_centerGridBagLayout.SetMinimumSize(_hPlaceholder, new Size(0,0));
			_centerGridBagLayout.SetPreferredSize(_hPlaceholder, new Size(0,0));
			_centerGridBagLayout.SetMinimumSize(_vPlaceholder, new Size(0,0));
			_centerGridBagLayout.SetPreferredSize(_vPlaceholder, new Size(0,0));

			// Besides hiding the description, this recomputes the center panel's size in the main
			// layout.
			DescriptionVisible = false;

			// Same cells as in InitializeComponent, with the left inset taken from _rbOffset.
			_centerGridBagLayout.SetConstraints(_globalRB, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
				Syncfusion.Windows.Forms.Tools.FillType.None, 
				new Syncfusion.Windows.Forms.Tools.Insets(_rbOffset, 10, 0, 0), 
				0, 0, false));

			_centerGridBagLayout.SetConstraints(_specificRB, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1,
				0, 0, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
				Syncfusion.Windows.Forms.Tools.FillType.None, 
				new Syncfusion.Windows.Forms.Tools.Insets(_rbOffset, 2, 0, 0), 
				0, 0, false));

			_UpdateLayout();
		}

		/// <summary>
		/// Lays out first so the sizes are current. The control's Size is then set to the minimum
		/// read through the layout interface, so each property change shrinks or grows the control
		/// to fit.
		/// </summary>
		private void _UpdateLayout()
		{
			PerformLayout();
            Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation IPILO = this;
			Size = IPILO.MinimumSize;
		}

		#endregion Private Methods

		#endregion Methods

		#region Enums

		public enum SettingsState
		{
			Global,
			Specific
		}

		#endregion Enums

		#region Dispose

		/// <summary>
		/// The components container owns both grid-bag layouts, since each was constructed with it.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion Dispose

		#region Windows Form Designer generated code

		/// <summary>
		/// Main layout rows: title in row 0, center panel in row 1, placeholder or client in row 2.
		/// Center layout: the description spans row 0, the radio buttons sit in column 0 of rows 1
		/// and 2, the global description sits beside the global button, and the placeholders in
		/// column 2 and row 3 take the spare space.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._mainGridBagLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this._centerPanel = new Panel();
			this._clientArea = new Panel();
			this._centerGridBagLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this._title = new BorderedLayoutLabel();
			this._vPlaceholder = new LayoutPanel();
			this._hPlaceholder = new LayoutPanel();
			this._descriptionLabel = new AutoSizeLabel();
			this._globalDescription = new AutoSizeLabel();
			this._globalRB = new LayoutRadioButton();
			this._specificRB = new LayoutRadioButton();
			((System.ComponentModel.ISupportInitialize)(this._mainGridBagLayout)).BeginInit();
			this._centerPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._centerGridBagLayout)).BeginInit();
			this.SuspendLayout();

			//
			// _mainGridBagLayout
			//
			this._mainGridBagLayout.ContainerControl = this;
			this._mainGridBagLayout.TopMargin = 5;
				
			//
			// _centerPanel
			//
			this._mainGridBagLayout.SetConstraints(this._centerPanel, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
				Syncfusion.Windows.Forms.Tools.FillType.Horizontal, 
				new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 
				0, 0, false));
			this._centerPanel.Controls.Add(this._vPlaceholder);
			this._centerPanel.Controls.Add(this._hPlaceholder);
			this._centerPanel.Controls.Add(this._descriptionLabel);
			this._centerPanel.Controls.Add(this._globalDescription);
			this._centerPanel.Controls.Add(this._globalRB);
			this._centerPanel.Controls.Add(this._specificRB);
			this._centerPanel.Location = new System.Drawing.Point(0, 25);
			this._mainGridBagLayout.SetMinimumSize(this._centerPanel, new System.Drawing.Size(300, 80));
			this._centerPanel.Name = "_centerPanel";
			this._mainGridBagLayout.SetPreferredSize(this._centerPanel, new System.Drawing.Size(300, 80));
			this._centerPanel.Size = new System.Drawing.Size(440, 80);
			this._centerPanel.TabIndex = 1;

			//
			// _clientArea
			//
			this._clientArea.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(224)), ((System.Byte)(226)));
			this._mainGridBagLayout.SetConstraints(this._clientArea, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 1, 1, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.BottomLeft, 
				Syncfusion.Windows.Forms.Tools.FillType.Both, 
				new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 
				0, 0, false));
			this._clientArea.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._clientArea.Location = new System.Drawing.Point(0, 105);
			this._mainGridBagLayout.SetMinimumSize(this._clientArea, new System.Drawing.Size(200, 53));
			this._clientArea.Name = "_clientArea";
			this._mainGridBagLayout.SetPreferredSize(this._clientArea, new System.Drawing.Size(200, 53));
			this._clientArea.Size = new System.Drawing.Size(440, 135);
			this._clientArea.TabIndex = 2;
			this._clientArea.Paint += new PaintEventHandler(this._clientArea_Paint);
			this._clientArea.Layout += new LayoutEventHandler(this._clientArea_Layout);

			//
			// _centerGridBagLayout
			//
			this._centerGridBagLayout.ContainerControl = this._centerPanel;

			//
			// _title
			//
			this._title.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(135)), ((System.Byte)(136)), ((System.Byte)(138)));
			this._title.Caption = "Title";
			this._mainGridBagLayout.SetConstraints(this._title, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1, 0, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, 
				Syncfusion.Windows.Forms.Tools.FillType.Horizontal, 
				new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 
				0, 0, false));
			this._title.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._title.ForeColor = System.Drawing.Color.White;
			this._title.IsMostLeftLabel = true;
			this._title.Location = new System.Drawing.Point(0, 5);
			this._title.ManualModeMinSize = new System.Drawing.Size(50, 20);
			this._title.ManualModePrefSize = new System.Drawing.Size(50, 20);
			this._mainGridBagLayout.SetMinimumSize(this._title, new System.Drawing.Size(50, 20));
			this._title.Name = "_title";
			this._title.NorthLineVisible = true;
			this._mainGridBagLayout.SetPreferredSize(this._title, new System.Drawing.Size(50, 20));
			this._title.Size = new System.Drawing.Size(440, 20);
			this._title.SouthLineVisible = true;
			this._title.TabIndex = 3;
			this._title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			//
			// _vPlaceholder
			//
			this._centerGridBagLayout.SetConstraints(this._vPlaceholder, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 3, 1, 0, 1, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
				Syncfusion.Windows.Forms.Tools.FillType.Horizontal, 
				new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 
				0, 0, false));
			this._vPlaceholder.Location = new System.Drawing.Point(0, 69);
			this._centerGridBagLayout.SetMinimumSize(this._vPlaceholder, new System.Drawing.Size(440, 4));
			this._vPlaceholder.Name = "_vPlaceholder";
			this._vPlaceholder.PreferredSize = new System.Drawing.Size(440, 4);
			this._centerGridBagLayout.SetPreferredSize(this._vPlaceholder, new System.Drawing.Size(440, 4));
			this._vPlaceholder.Size = new System.Drawing.Size(440, 4);
			this._vPlaceholder.TabIndex = 4;

			//
			// _hPlaceholder
			//
			this._centerGridBagLayout.SetConstraints(this._hPlaceholder, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 3, 1, 0, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
				Syncfusion.Windows.Forms.Tools.FillType.None, 
				new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 
				0, 0, false));
			this._hPlaceholder.Location = new System.Drawing.Point(282, 27);
			this._hPlaceholder.Name = "_hPlaceholder";
			this._hPlaceholder.PreferredSize = new System.Drawing.Size(8, 8);
			this._hPlaceholder.Size = new System.Drawing.Size(8, 8);
			this._hPlaceholder.TabIndex = 3;

			//
			// _descriptionLabel
			//
			this._centerGridBagLayout.SetConstraints(this._descriptionLabel, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 3, 1, 0, 0, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
				Syncfusion.Windows.Forms.Tools.FillType.Horizontal, 
				new Syncfusion.Windows.Forms.Tools.Insets(5, 10, 0, 0), 
				0, 0, false));
			this._descriptionLabel.Location = new System.Drawing.Point(0, 0);
			this._centerGridBagLayout.SetMinimumSize(this._descriptionLabel, new System.Drawing.Size(0, 0));
			this._descriptionLabel.Name = "_descriptionLabel";
			this._centerGridBagLayout.SetPreferredSize(this._descriptionLabel, new System.Drawing.Size(0, 0));
			this._descriptionLabel.Size = new System.Drawing.Size(0, 0);
			this._descriptionLabel.TabIndex = 2;
			
			//
			// _globalDescription
			//
			this._globalDescription.BackColor = SystemColors.Control;
			this._centerGridBagLayout.SetConstraints(this._globalDescription, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 1, 0, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
				Syncfusion.Windows.Forms.Tools.FillType.Horizontal,
				new Syncfusion.Windows.Forms.Tools.Insets(20, 10, 0, 0), 
				0, 0, false));
			this._globalDescription.Enabled = false;
			this._globalDescription.Location = new System.Drawing.Point(152, 23);
			this._globalDescription.Name = "_globalDescription";
			this._globalDescription.Size = new System.Drawing.Size(330, 13);
			this._globalDescription.TabIndex = 1;
			this._globalDescription.Text = "Global settings description";
			this._globalDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			//
			// _globalRB
			//
			this._globalRB.AutoSize = true;
			this._globalRB.Checked = true;
			this._centerGridBagLayout.SetConstraints(this._globalRB, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
				Syncfusion.Windows.Forms.Tools.FillType.None, 
				new Syncfusion.Windows.Forms.Tools.Insets(10, 10, 0, 0), 
				0, 0, false));
			this._globalRB.Location = new System.Drawing.Point(10, 20);
			this._globalRB.Name = "_globalRB";
			this._globalRB.Size = new System.Drawing.Size(115, 20);
			this._globalRB.TabIndex = 0;
			this._globalRB.TabStop = true;
			this._globalRB.Text = "Global settings:";
			this._globalRB.CheckedChanged += new System.EventHandler(this._globalRB_CheckedChanged);
			
			//
			// _specificRB
			//
			this._specificRB.AutoSize = true;
			this._centerGridBagLayout.SetConstraints(this._specificRB, 
				new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0, 0, 
				Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, 
				Syncfusion.Windows.Forms.Tools.FillType.None, 
				new Syncfusion.Windows.Forms.Tools.Insets(10, 2, 0, 0), 
				0, 0, false));
			this._specificRB.Location = new System.Drawing.Point(10, 42);
			this._specificRB.Name = "_specificRB";
			this._specificRB.Size = new System.Drawing.Size(122, 20);
			this._specificRB.TabIndex = 0;
			this._specificRB.Text = "Specific settings:";
			
			//
			// GlobalSpecificSettingsControl
			//
			this.Controls.Add(this._title);
			this.Controls.Add(this._clientArea);
			this.Controls.Add(this._centerPanel);
			this.Name = "GlobalSpecificSettingsControl";
			this.Size = new System.Drawing.Size(440, 240);
			((System.ComponentModel.ISupportInitialize)(this._mainGridBagLayout)).EndInit();
			this._centerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._centerGridBagLayout)).EndInit();
			this.ResumeLayout(false);
		}

		private System.ComponentModel.IContainer components;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout _mainGridBagLayout;
		private BorderedLayoutLabel _title;
		private Panel _clientArea;
		private Panel _centerPanel;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout _centerGridBagLayout;
		private AutoSizeLabel _descriptionLabel;
		private LayoutRadioButton _globalRB;
		private LayoutRadioButton _specificRB;
		private LayoutPanel _hPlaceholder;
		private LayoutPanel _vPlaceholder;
		private AutoSizeLabel _globalDescription;
		#endregion Windows Form Designer generated code
	}
}
