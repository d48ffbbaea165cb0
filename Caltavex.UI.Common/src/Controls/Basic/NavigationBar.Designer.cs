using System;
using System.Drawing;
using Syncfusion.Windows.Forms.Tools;
using Qios.DevSuite.Components;

namespace Caltavex.UI.Common.Controls.Basic
{
	
	partial class NavigationBar
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NavigationBar));
			this._explorerBar = new Qios.DevSuite.Components.QExplorerBar();
			this.qExplorerItem1 = new Qios.DevSuite.Components.QExplorerItem(this.components);
			this.qExplorerItem2 = new Qios.DevSuite.Components.QExplorerItem(this.components);
			this.qExplorerItem5 = new Qios.DevSuite.Components.QExplorerItem(this.components);
			this.qExplorerItem3 = new Qios.DevSuite.Components.QExplorerItem(this.components);
			this.qExplorerItem4 = new Qios.DevSuite.Components.QExplorerItem(this.components);
			this._mainGridBagLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			((System.ComponentModel.ISupportInitialize)(this._mainGridBagLayout)).BeginInit();
			this.SuspendLayout();
			// 
			// _explorerBar
			// 
			this._explorerBar.Appearance.BackgroundStyle = Qios.DevSuite.Components.QColorStyle.Flat;
			this._explorerBar.Appearance.ShowBorders = false;
			this._explorerBar.ColorScheme.CurrentTheme = "VistaBlack";
			this._explorerBar.ColorScheme.ExplorerBarBackground1.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarBackground1.SetColor("VistaBlack", System.Drawing.Color.Transparent, false);
			this._explorerBar.ColorScheme.ExplorerBarBackground2.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarBackground2.SetColor("VistaBlack", System.Drawing.Color.Transparent, false);
			this._explorerBar.ColorScheme.ExplorerBarBorder.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarCheckedGroupItemBackground1.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(205)))), ((int)(((byte)(208)))), ((int)(((byte)(213))))), false);
			this._explorerBar.ColorScheme.ExplorerBarCheckedGroupItemBackground2.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(33)))), ((int)(((byte)(34))))), false);
			this._explorerBar.ColorScheme.ExplorerBarCheckedGroupItemBorder.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarCheckedItemBackground1.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarCheckedItemBackground2.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarCheckedItemBorder.SetColor("VistaBlack", System.Drawing.Color.Transparent, false);
			this._explorerBar.ColorScheme.ExplorerBarDepersonalizeImageBackground.SetColor("VistaBlack", System.Drawing.Color.White, false);
			this._explorerBar.ColorScheme.ExplorerBarDepersonalizeImageForeground.SetColor("VistaBlack", System.Drawing.Color.White, false);
			this._explorerBar.ColorScheme.ExplorerBarExpandedGroupItemBackground2.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(41)))), ((int)(((byte)(42))))), false);
			this._explorerBar.ColorScheme.ExplorerBarExpandedGroupItemBackground2.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(33)))), ((int)(((byte)(34))))), false);
			this._explorerBar.ColorScheme.ExplorerBarExpandedGroupItemBorder.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarExpandedGroupItemBorder.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarExpandedItemBackground1.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarExpandedItemBackground2.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarExpandedItemBorder.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarGroupItemBackground2.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(41)))), ((int)(((byte)(42))))), false);
			this._explorerBar.ColorScheme.ExplorerBarGroupItemBackground2.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(33)))), ((int)(((byte)(34))))), false);
			this._explorerBar.ColorScheme.ExplorerBarGroupItemBorder.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarGroupItemBorder.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarGroupPanelBackground1.SetColor("LunaBlue", System.Drawing.Color.White, false);
			this._explorerBar.ColorScheme.ExplorerBarGroupPanelBackground1.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarGroupPanelBackground2.SetColor("LunaBlue", System.Drawing.Color.White, false);
			this._explorerBar.ColorScheme.ExplorerBarGroupPanelBackground2.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarGroupPanelBorder.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarHasMoreChildItemsColor.SetColor("VistaBlack", System.Drawing.Color.White, false);
			this._explorerBar.ColorScheme.ExplorerBarHotGroupItemBackground1.SetColor("LunaBlue", System.Drawing.Color.Gray, false);
			this._explorerBar.ColorScheme.ExplorerBarHotGroupItemBackground2.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(41)))), ((int)(((byte)(42))))), false);
			this._explorerBar.ColorScheme.ExplorerBarHotGroupItemBackground2.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(33)))), ((int)(((byte)(34))))), false);
			this._explorerBar.ColorScheme.ExplorerBarHotGroupItemBorder.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarHotGroupItemBorder.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarHotItemBackground1.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarHotItemBackground2.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarHotItemBorder.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarPressedGroupItemBackground1.SetColor("LunaBlue", System.Drawing.Color.Gray, false);
			this._explorerBar.ColorScheme.ExplorerBarPressedGroupItemBackground2.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(41)))), ((int)(((byte)(42))))), false);
			this._explorerBar.ColorScheme.ExplorerBarPressedGroupItemBackground2.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(33)))), ((int)(((byte)(34))))), false);
			this._explorerBar.ColorScheme.ExplorerBarPressedGroupItemBorder.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarPressedGroupItemBorder.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarPressedItemBackground1.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarPressedItemBackground2.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(244))))), false);
			this._explorerBar.ColorScheme.ExplorerBarPressedItemBorder.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarSeparator.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(178)))), ((int)(((byte)(178)))), ((int)(((byte)(178))))), false);
			this._explorerBar.ColorScheme.ExplorerBarText.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(135)))), ((int)(((byte)(133)))), ((int)(((byte)(127))))), false);
			this._explorerBar.ColorScheme.ExplorerBarTextDisabled.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(135)))), ((int)(((byte)(133)))), ((int)(((byte)(127))))), false);
			this._explorerBar.ColorScheme.ExplorerBarTextExpanded.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(135)))), ((int)(((byte)(133)))), ((int)(((byte)(127))))), false);
			this._explorerBar.ColorScheme.ExplorerBarTextHot.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(135)))), ((int)(((byte)(133)))), ((int)(((byte)(127))))), false);
			this._explorerBar.ColorScheme.ExplorerBarTextPressed.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(135)))), ((int)(((byte)(133)))), ((int)(((byte)(127))))), false);
			this._explorerBar.ColorScheme.InheritCurrentThemeFromGlobal = false;
			this._explorerBar.ColorScheme.TextColor.SetColor("VistaBlack", System.Drawing.Color.FromArgb(((int)(((byte)(135)))), ((int)(((byte)(133)))), ((int)(((byte)(127))))), false);
			this._explorerBar.Configuration.ExplorerBarPadding = new Qios.DevSuite.Components.QPadding(0, 0, 0, 0);
			this._explorerBar.Configuration.FocusRectangleVisible = false;
			this._mainGridBagLayout.SetConstraints(this._explorerBar, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(1, 1, 1, 0), 0, 0, false));
			this._explorerBar.Cursor = System.Windows.Forms.Cursors.Arrow;
			this._explorerBar.ExplorerItems.AddRange(new Qios.DevSuite.Components.QMenuItem[] {
            this.qExplorerItem1,
            this.qExplorerItem4});
			this._explorerBar.GroupItemConfiguration.AnimateGroupItem = false;
			this._explorerBar.GroupItemConfiguration.FontStyleHot = new Qios.DevSuite.Components.QFontStyle(true, false, false, true);
			this._explorerBar.GroupItemConfiguration.HasChildItemsImageVisible = false;
			this._explorerBar.GroupItemConfiguration.IconSize = new System.Drawing.Size(16, 16);
			this._explorerBar.GroupItemConfiguration.IconSpacing = new Qios.DevSuite.Components.QSpacing(0, 0);
			this._explorerBar.GroupItemConfiguration.ItemAppearance.GradientAngle = 90;
			this._explorerBar.GroupItemConfiguration.ItemMargin = new Qios.DevSuite.Components.QMargin(0, 0, 0, 0);
			this._explorerBar.GroupItemConfiguration.ItemPadding = new Qios.DevSuite.Components.QPadding(4, 0, 0, 0);
			this._explorerBar.GroupItemConfiguration.ItemRoundedCornerSize = 0;
			this._explorerBar.GroupItemConfiguration.ItemRoundedCornerTopLeft = false;
			this._explorerBar.GroupItemConfiguration.ItemRoundedCornerTopRight = false;
			this._explorerBar.GroupItemConfiguration.ItemSpacing = 2;
			this._explorerBar.GroupItemConfiguration.MinimumItemHeight = 22;
			this._explorerBar.GroupItemConfiguration.PanelAppearance.GradientAngle = 0;
			this._explorerBar.GroupItemConfiguration.ShadeVisible = false;
			this._explorerBar.GroupItemConfiguration.TitleSpacing = new Qios.DevSuite.Components.QSpacing(3, 10);
			this._explorerBar.ItemConfiguration.ActivatedItemAppearance.ShowBorders = false;
			this._explorerBar.ItemConfiguration.FontStyle = new Qios.DevSuite.Components.QFontStyle(true, false, false, false);
			this._explorerBar.ItemConfiguration.FontStyleExpanded = new Qios.DevSuite.Components.QFontStyle(true, false, false, false);
			this._explorerBar.ItemConfiguration.FontStyleHot = new Qios.DevSuite.Components.QFontStyle(true, false, false, false);
			this._explorerBar.ItemConfiguration.FontStylePressed = new Qios.DevSuite.Components.QFontStyle(true, false, false, true);
			this._explorerBar.ItemConfiguration.HasChildItemsImageVisible = false;
			this._explorerBar.ItemConfiguration.IconSpacing = new Qios.DevSuite.Components.QSpacing(10, 6);
			this._explorerBar.ItemConfiguration.ItemMargin = new Qios.DevSuite.Components.QMargin(0, 0, 0, 0);
			this._explorerBar.ItemConfiguration.ItemPadding = new Qios.DevSuite.Components.QPadding(0, 1, 1, 0);
			this._explorerBar.ItemConfiguration.SeparatorRelativeEnd = 3;
			this._explorerBar.ItemConfiguration.SeparatorRelativeStart = -3;
			this._explorerBar.ItemConfiguration.TitleSpacing = new Qios.DevSuite.Components.QSpacing(0, 10);
			this._explorerBar.Location = new System.Drawing.Point(1, 1);
			this._mainGridBagLayout.SetMinimumSize(this._explorerBar, new System.Drawing.Size(160, 246));
			this._explorerBar.Name = "_explorerBar";
			this._explorerBar.PersistGuid = new System.Guid("f323a3e0-19ab-4190-8a92-441f006ecfae");
			this._mainGridBagLayout.SetPreferredSize(this._explorerBar, new System.Drawing.Size(160, 246));
			this._explorerBar.Size = new System.Drawing.Size(180, 276);
			this._explorerBar.TabIndex = 0;
			this._explorerBar.Text = "qExplorerBar1";
			this._explorerBar.MenuItemActivating += new Qios.DevSuite.Components.QMenuCancelEventHandler(this._explorerBar_MenuItemActivating);
			// 
			// qExplorerItem1
			// 
			this.qExplorerItem1.ColorScheme.CurrentTheme = "LunaOlive";
			this.qExplorerItem1.ColorScheme.ExplorerBarText.SetColor("LunaOlive", System.Drawing.Color.White, false);
			this.qExplorerItem1.ColorScheme.ExplorerBarTextDisabled.SetColor("LunaOlive", System.Drawing.Color.White, false);
			this.qExplorerItem1.ColorScheme.ExplorerBarTextExpanded.SetColor("LunaOlive", System.Drawing.Color.White, false);
			this.qExplorerItem1.ColorScheme.ExplorerBarTextHot.SetColor("LunaOlive", System.Drawing.Color.White, false);
			this.qExplorerItem1.ColorScheme.ExplorerBarTextPressed.SetColor("LunaOlive", System.Drawing.Color.White, false);
			this.qExplorerItem1.ColorScheme.InheritCurrentThemeFromGlobal = false;
			this.qExplorerItem1.ColorScheme.TextColor.SetColor("LunaOlive", System.Drawing.Color.White, false);
			this.qExplorerItem1.Expanded = true;
			this.qExplorerItem1.Icon = ((System.Drawing.Icon)(resources.GetObject("qExplorerItem1.Icon")));
			this.qExplorerItem1.IconColorToReplace = System.Drawing.Color.Empty;
			this.qExplorerItem1.MenuItems.AddRange(new Qios.DevSuite.Components.QMenuItem[] {
            this.qExplorerItem2,
            this.qExplorerItem5,
            this.qExplorerItem3});
			this.qExplorerItem1.Title = "dsas";
			// 
			// qExplorerItem2
			// 
			this.qExplorerItem2.Checked = true;
			this.qExplorerItem2.CheckedIcon = ((System.Drawing.Icon)(resources.GetObject("qExplorerItem2.CheckedIcon")));
			this.qExplorerItem2.CheckedIconColorToReplace = System.Drawing.Color.Transparent;
			this.qExplorerItem2.ColorScheme.InheritCurrentThemeFromGlobal = false;
			this.qExplorerItem2.ColorScheme.TextColor.SetColor("Default", System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(92)))), ((int)(((byte)(88))))), false);
			this.qExplorerItem2.ColorScheme.TextColor.SetColor("LunaBlue", System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(92)))), ((int)(((byte)(88))))), false);
			this.qExplorerItem2.GroupPanelBackgroundImage = ((System.Drawing.Image)(resources.GetObject("qExplorerItem2.GroupPanelBackgroundImage")));
			this.qExplorerItem2.IconColorToReplace = System.Drawing.Color.Empty;
			this.qExplorerItem2.Title = "dsfasad";
			this.qExplorerItem2.MenuItemSelected += new Qios.DevSuite.Components.QMenuEventHandler(this.qExplorerItem2_MenuItemSelected);
			// 
			// qExplorerItem5
			// 
			this.qExplorerItem5.ColorScheme.InheritCurrentThemeFromGlobal = false;
			this.qExplorerItem5.IconColorToReplace = System.Drawing.Color.Empty;
			this.qExplorerItem5.IsSeparator = true;
			// 
			// qExplorerItem3
			// 
			this.qExplorerItem3.IconColorToReplace = System.Drawing.Color.Empty;
			this.qExplorerItem3.Title = "uiuju";
			// 
			// qExplorerItem4
			// 
			this.qExplorerItem4.IconColorToReplace = System.Drawing.Color.Empty;
			this.qExplorerItem4.Title = "dsadsd";
			// 
			// _mainGridBagLayout
			// 
			this._mainGridBagLayout.BottomMargin = 1;
			this._mainGridBagLayout.ContainerControl = this;
			// 
			// NavigationBar
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(158)))), ((int)(((byte)(158)))));
			this.Controls.Add(this._explorerBar);
			this.Name = "NavigationBar";
			this.Size = new System.Drawing.Size(182, 278);
			((System.ComponentModel.ISupportInitialize)(this._mainGridBagLayout)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private const int MIN_SIZE = 220;
		private int _maxWidth = NavigationBar.MIN_SIZE;

		// icons
		public const string IMAGES_PATH = "Caltavex.UI.Common.Controls.Basic.Images.";
		public const string SELECTED_PCON_PATH = "Caltavex.UI.Common.Controls.Basic.Images.SelectedPanel.ico";
		public const string UN_SELECTED_PCON_PATH = "Caltavex.UI.Common.Controls.Basic.Images.Empty.ico";
		private GridBagLayout _mainGridBagLayout;
		private QExplorerBar _explorerBar;
		private QExplorerItem qExplorerItem1;
		private QExplorerItem qExplorerItem4;
		private QExplorerItem qExplorerItem2;
		private QExplorerItem qExplorerItem3;
		private QExplorerItem qExplorerItem5;
		private System.Drawing.Icon _selectedIcon;
		private System.Drawing.Icon _unselectedIcon;



		public NavigationBar()
		{
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();

			this._explorerBar.ExplorerItems.Clear();

			System.Reflection.Assembly thisExe;
			thisExe = System.Reflection.Assembly.GetExecutingAssembly();
			_selectedIcon = new System.Drawing.Icon(thisExe.GetManifestResourceStream(SELECTED_PCON_PATH));
			_unselectedIcon = new System.Drawing.Icon(thisExe.GetManifestResourceStream(UN_SELECTED_PCON_PATH));
		}

		public class NavBarEventArgs : System.EventArgs
		{
			private object _tag;
			private bool _expanded;
			public NavBarEventArgs(object Tag, bool expanded)
			{
				_tag = Tag;
				_expanded = expanded;
			}
			public object Tag
			{
				get { return _tag; }
				set { _tag = value; }
			}
			public bool Expanded
			{
				get { return _expanded; }
				set { _expanded = value; }
			}

		}

		public enum NavigationItemType
		{
			Group,
			Item,
		}
		public class NavigatorBaseAppearance
		{
			protected object _tag;
			internal NavigationItemType _type;
			#region ctor + dtor [ -99991- ]
			protected NavigatorBaseAppearance(NavigationItemType type)
			{
				_type = type;
			}
			protected NavigatorBaseAppearance(object tag, NavigationItemType type)
			{
				this._type = type;
				this._tag = tag;
			}
			#endregion
			internal NavigationItemType ItemType
			{
				get { return _type; }
			}
			public object Tag
			{
				get { return _tag; }
				set { _tag = value; }
			}

		}
		public class NavigatorItemAppearance : NavigatorBaseAppearance
		{
			private System.Drawing.Icon _icon;
			#region ctor+ dtor
			private NavigatorItemAppearance()
				: base(NavigationItemType.Item)
			{

			}
			public NavigatorItemAppearance(System.Drawing.Icon icon, object tag)
				: base(tag, NavigationItemType.Item)
			{
				_icon = icon;

			}
			public NavigatorItemAppearance(object tag)
				: base(tag, NavigationItemType.Item)
			{
			}
			#endregion ctor+dtor
			public System.Drawing.Icon Icon
			{
				get { return _icon; }
				set { _icon = value; }
			}
			static public NavigatorItemAppearance Empty
			{
				get { return new NavigatorItemAppearance(); }
			}
			static public NavigatorItemAppearance FromIcon(System.Drawing.Icon icon)
			{
				NavigatorItemAppearance navigatorItemEppearance = Empty;
				navigatorItemEppearance.Icon = icon;
				return navigatorItemEppearance;
			}

		}

		public class NavigatorGroupAppearance : NavigatorBaseAppearance
		{
			private System.Drawing.Icon _collapseIcon;
			private System.Drawing.Icon _expandIcon;
			private System.Drawing.Color _textColor = System.Drawing.Color.White;
			private System.Drawing.Color _hoverItemTextColor = System.Drawing.Color.Empty;
			#region ctor + dtor [ -99991- ]
			private NavigatorGroupAppearance()
				: base(NavigationItemType.Group)
			{

			}
			public NavigatorGroupAppearance(System.Drawing.Icon collapseIcon, System.Drawing.Icon expandIcon, object tag)
				: base(tag, NavigationItemType.Group)
			{
				_collapseIcon = collapseIcon;
				_expandIcon = expandIcon;
			}
			public NavigatorGroupAppearance(object tag)
				: base(tag, NavigationItemType.Group)
			{
			}
			#endregion
			public System.Drawing.Icon CollapseIcon
			{
				get { return this._collapseIcon; }
				set { _collapseIcon = value; }
			}

			public System.Drawing.Icon ExpandIcon
			{
				get { return this._expandIcon; }
				set { _expandIcon = value; }
			}

			public System.Drawing.Color HoverItemTextColor
			{
				get { return _hoverItemTextColor; }
				set { _hoverItemTextColor = value; }
			}

			public System.Drawing.Color TextColor
			{
				get { return _textColor; }
				set { _textColor = value; }
			}

			static public NavigatorGroupAppearance Empty
			{
				get { return new NavigatorGroupAppearance(); }
			}

			static public NavigatorGroupAppearance Red
			{
				get
				{
					NavigatorGroupAppearance navigatorGroupAppearance = Empty;
					navigatorGroupAppearance.HoverItemTextColor = System.Drawing.Color.FromArgb(0xbf, 0x00, 0x00);
					return navigatorGroupAppearance;
				}
			}

			static public NavigatorGroupAppearance Blue
			{
				get
				{
					NavigatorGroupAppearance navigatorGroupAppearance = Empty;
					navigatorGroupAppearance.HoverItemTextColor = System.Drawing.Color.FromArgb(0x00, 0x52, 0xbf);
					return navigatorGroupAppearance;
				}
			}

			static public NavigatorGroupAppearance Yellow
			{
				get
				{
					NavigatorGroupAppearance navigatorAppearanceGroup = Empty;
					navigatorAppearanceGroup.HoverItemTextColor = System.Drawing.Color.FromArgb(0xbf, 0x9f, 0x00);
					return navigatorAppearanceGroup;
				}
			}
		}

		#region public event NavigationBarEventHandler GroupExpanded

		public delegate void NavigationBarEventHandler(object sender, NavBarEventArgs e);

		private NavigationBarEventHandler GroupExpandedEvent;
		public event NavigationBarEventHandler GroupExpanded
		{
			add { GroupExpandedEvent = (NavigationBarEventHandler)Delegate.Combine(GroupExpandedEvent, value); }
			remove { GroupExpandedEvent = (NavigationBarEventHandler)Delegate.Remove(GroupExpandedEvent, value); }
		}
		#endregion public event NavigationBarEventHandler GroupExpanded

		#region public event NavigationBarEventHandler ItemSelected

		private NavigationBarEventHandler ItemSelectedEvent;
		public event NavigationBarEventHandler ItemSelected
		{
			add { ItemSelectedEvent = (NavigationBarEventHandler)Delegate.Combine(ItemSelectedEvent, value); }
			remove { ItemSelectedEvent = (NavigationBarEventHandler)Delegate.Remove(ItemSelectedEvent, value); }
		}
		#endregion public event NavigationBarEventHandler ItemSelected

		#region IProvideLayoutInformation Members

		System.Drawing.Size IProvideLayoutInformation.MinimumSize
		{
			get { return new System.Drawing.Size(NavigationBar.MIN_SIZE, NavigationBar.MIN_SIZE); }
		}

		System.Drawing.Size IProvideLayoutInformation.PreferredSize
		{
			get { return new System.Drawing.Size(this._maxWidth, Math.Max(this._explorerBar.Size.Height, NavigationBar.MIN_SIZE)); }
		}
		#endregion

		public void Clear()
		{
			this._explorerBar.ExplorerItems.Clear();
		}
		public int AddGroup(string title)
		{
			return AddGroup(title, NavigatorGroupAppearance.Empty);
		}
		public int AddGroup(string title, NavigatorGroupAppearance groupAppearance)
		{
			QExplorerItem group = _GenerateGroup(title, groupAppearance);
			this._explorerBar.ExplorerItems.Add(group);
			group.Expanded = true;
			group.Icon = groupAppearance.ExpandIcon;
			group.IconColorToReplace = Color.Empty;

			return this._explorerBar.ExplorerItems.Count - 1;
		}

		public int AddItem(string title, int groupIndex, NavigatorItemAppearance itemAppearance)
		{
			return this._AddItemToGroup(title, groupIndex, itemAppearance);
		}
		public void ExpandGroup(int groupIndex)
		{
			(this._explorerBar.ExplorerItems[groupIndex] as QExplorerItem).Expanded = true;
		}
		public void CollapseAll()
		{
			foreach (QExplorerItem qei in this._explorerBar.ExplorerItems)
			{
				qei.Expanded = false;
			}
		}
		private void _explorerBar_MenuItemActivating(object sender, QMenuCancelEventArgs e)
		{
			NavigatorBaseAppearance navigatorGroupAppearance = null;
			QExplorerItem qei = e.MenuItem as QExplorerItem;
			if (qei != null)
			{
				navigatorGroupAppearance = qei.CommandObject as NavigatorBaseAppearance;
			}
			if (navigatorGroupAppearance != null)
			{
				Color navigatorItemTextColor;
				switch (navigatorGroupAppearance.ItemType)
				{
					case NavigationItemType.Group:
						navigatorItemTextColor = (navigatorGroupAppearance as NavigatorGroupAppearance).HoverItemTextColor;
                        _explorerBar.ColorScheme.ExplorerBarTextHot.SetColor("VistaBlack", navigatorItemTextColor, false);
                        _explorerBar.ColorScheme.ExplorerBarTextExpanded.SetColor("VistaBlack", navigatorItemTextColor, false);
                        _explorerBar.ColorScheme.ExplorerBarTextPressed.SetColor("VistaBlack", navigatorItemTextColor, false);
						_explorerBar.ColorScheme.ExplorerBarCheckedItemBorder.SetColor("VistaBlack", navigatorItemTextColor, false);
						_SetGroupIcon(qei);
						_FireGroupExpanded(navigatorGroupAppearance.Tag, !qei.Expanded);
						break;
					case NavigationItemType.Item:
						foreach (QMenuItem groupItem in e.MenuItem.ParentMenuItem.ParentMenuItemCollection)
						{
							this._UncheckAllSubItems(groupItem);
							groupItem.NotifyParentContainerOfChange(QCommandUIRequest.InvalidateAll);
						}
						e.MenuItem.Icon = _selectedIcon;
						e.MenuItem.NotifyParentContainerOfChange(QCommandUIRequest.InvalidateAll);
						_FireItemSelected(navigatorGroupAppearance.Tag);
						break;
				}


			}
		}
		private void groupItem_PaintMenuItem(object sender, QPaintMenuItemEventArgs e)
		{
		}
		private void _UncheckAllSubItems(QMenuItem groupItem)
		{
			foreach (QMenuItem item in groupItem.MenuItems)
			{
				item.Icon = _unselectedIcon;
			}
		}

		#region private void _CalcMaxWidth(string text)
		private void _CalcMaxWidth(string text)
		{
			int maxWidth;
			using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(this.Handle))
				maxWidth = (int)Utils.ControlUtils.MeasureDisplayStringWidth(graphics, text, this.Font).Width + 40;
			this._maxWidth = Math.Max(maxWidth, this._maxWidth);
			return;
		}
		#endregion

		private void _FireGroupExpanded(object tag, bool expanded)
		{
			if (this.GroupExpandedEvent != null)
			{
				this.GroupExpandedEvent(this, new NavBarEventArgs(tag, expanded));
			}
		}
		private void _FireItemSelected(object tag)
		{
			if (this.ItemSelectedEvent != null)
			{
				this.ItemSelectedEvent(this, new NavBarEventArgs(tag, false));
			}
		}

		#region private int _AddItemToGroup(string title, int groupIndex, NavigatorItemAppearance itemAppearance)
		private int _AddItemToGroup(string title, int groupIndex, NavigatorItemAppearance itemAppearance)
		{
			QExplorerItem group = this._explorerBar.ExplorerItems[groupIndex] as QExplorerItem;
			if (group.MenuItems.Count > 0)
			{
				group.MenuItems.Add(this._GenerateSeparator());
			}
			QExplorerItem qei = this._GenerateItem(title, itemAppearance);
			qei.Icon = this._unselectedIcon;
			group.MenuItems.Add(qei);
			return group.MenuItems.Count - 1;
		}
		#endregion

		#region private QExplorerItem _GenerateSeparator()
		private QExplorerItem _GenerateSeparator()
		{
			QExplorerItem separator = this._GenerateItem(string.Empty, null);
			separator.IsSeparator = true;
			return separator;
		}
		#endregion

		#region private QExplorerItem _GenerateItem(string title, object tag)
		private QExplorerItem _GenerateItem(string title, object tag)
		{
			this._CalcMaxWidth(title);
			QExplorerItem item = new QExplorerItem(this.components);

			item.CommandObject = tag;
			item.Title = title;
			item.Expanded = false;
			return item;
		}
		#endregion

		#region private QExplorerItem _GenerateGroup(string title, NavigatorGroupAppearance groupAppearance)
		private QExplorerItem _GenerateGroup(string title, NavigatorGroupAppearance groupAppearance)
		{
			QExplorerItem item = this._GenerateItem(title, groupAppearance);

			item.ColorScheme.CurrentTheme = "Default";
			item.ColorScheme.ExplorerBarText.SetColor("Default", groupAppearance.TextColor, false);
			item.ColorScheme.ExplorerBarTextDisabled.SetColor("Default", groupAppearance.TextColor, false);
			item.ColorScheme.ExplorerBarTextExpanded.SetColor("Default", groupAppearance.TextColor, false);
			item.ColorScheme.ExplorerBarTextHot.SetColor("Default", groupAppearance.TextColor, false);
			item.ColorScheme.ExplorerBarTextPressed.SetColor("Default", groupAppearance.TextColor, false);
			item.ColorScheme.InheritCurrentThemeFromGlobal = false;
			item.ColorScheme.TextColor.SetColor("Default", groupAppearance.TextColor, false);
			return item;
		}
		#endregion
		#region private void _SetGroupIcon(QExplorerItem group)

		private void _SetGroupIcon(QExplorerItem group)
		{
			try
			{
				this._SetGroupIcon(group, !group.Expanded);
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region private void _SetGroupIcon(QExplorerItem group, bool expand)

		private void _SetGroupIcon(QExplorerItem group, bool expand)
		{
			try
			{
				NavigatorGroupAppearance navigatorAppearanceGroup = group.CommandObject as NavigatorGroupAppearance;
				if (navigatorAppearanceGroup != null)
				{
					group.Icon = (expand) ? navigatorAppearanceGroup.ExpandIcon : navigatorAppearanceGroup.CollapseIcon;
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		private void qExplorerItem2_MenuItemSelected(object sender, QMenuEventArgs e)
		{
		}



	}
}
