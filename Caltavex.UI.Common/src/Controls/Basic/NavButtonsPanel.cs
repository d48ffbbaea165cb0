/*
 * A user control that stacks clickable image buttons vertically under a caption bar and reports
 * which one is selected. AddNavigationItem builds each button through _CreateFiveImageButton,
 * gives it a grid row from the running index, and moves the placeholder below it. Each button's
 * StateChanged is routed into SelectButton(string), which presses only the matching button and
 * raises OnNavigationItemSelected with that button's tag in a NavigationPanelEventArgs. The button
 * list, running index, widest item width and three static images are shared state. Caption and
 * border properties forward to inner controls, so those controls must exist before the properties
 * are set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Caltavex.UI.Common.Controls.Layout;
using Syncfusion.Windows.Forms.Tools;
using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Controls.Basic
{
    /// <summary>
    /// A div like Control that contains FiveImagesButtons
    /// </summary>
    public class NavigationPanel : System.Windows.Forms.UserControl
    {      
        enum ButtonState
        {
            Normal,
            MouseOver,
            PressedMouseOver,
            Selected,
            Disable
        }

        #region Imports Images
        /// <summary>
        /// Both margins feed the width measurement in _CreateFiveImageButton. The left one is also
        /// handed to each button as its LeftTextMargin.
        /// </summary>
        const int LEFT_TEXT_MARGIN = 25;
        const int RIGHT_TEXT_MARGIN = 10;
        /// <summary>
        /// Widest measured item plus margins seen so far. It starts at 80 and only grows, because
        /// nothing lowers it when items are removed.
        /// </summary>
        int _maxItemsWidth=80;

        /// <summary>
        /// These border sizes go to the single StretchBorders instance that every button shares.
        /// The constructor passes them in the order left, right, bottom, top.
        /// </summary>
        public const int STRETCHER_LEFT_BORDER = 25;
        public const int STRETCHER_RIGHT_BORDER = 5;
        public const int STRETCHER_TOP_BORDER = 1;
        public const int STRETCHER_BOTTOM_BORDER = 18;
        const string IMAGES_FOLDER = "Caltavex.UI.Common.Controls.Basic.Images.";
        /// <summary>
        /// Loaded once in the static constructor and shared by every panel and every button it
        /// creates.
        /// </summary>
        static readonly Image _mouseOver;
        static readonly Image _normal;
        static readonly Image _selected;
        #endregion

        private int _captionBorderThickness;
        private BorderStyle _borderStyle;
        /// <summary>
        /// Kept in insertion order. Grid rows come from _nextButtonIndex, not from positions in
        /// this list.
        /// </summary>
        private ArrayList _Buttons; // array of FiveImagesButton's             
        private int _nextButtonIndex; // running index for button names and grid rows, never reused
        private StretchBorders _stretchBorders;
        private LayoutBorderedCaption _borderedCaption;
        private System.Windows.Forms.Panel _lowerPanel;        
        private Syncfusion.Windows.Forms.Tools.BorderLayout _mainBorderLayout;
        private System.Windows.Forms.Panel _titlePanel;        
        private Syncfusion.Windows.Forms.Tools.BorderLayout _lowerBorderLayout;
        private System.Windows.Forms.Panel _mainPanel;                
        private Syncfusion.Windows.Forms.Tools.BorderLayout _titleBorderLayout;
        private Syncfusion.Windows.Forms.Tools.GridBagLayout _mainGridBagLayout;
        private System.Windows.Forms.Panel _placeHolderPanel;
        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Each image is read from a resource stream in this assembly under IMAGES_FOLDER. This
        /// runs once, before the first panel is built.
        /// </summary>
        static NavigationPanel()
        {
            _mouseOver = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(IMAGES_FOLDER + "MouseOverNavButton.gif"));
            _normal = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(IMAGES_FOLDER + "NormalNavButton.gif"));
            _selected = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(IMAGES_FOLDER + "SelectedNavButton.gif"));
        }

        public NavigationPanel()
        {
            // InitializeComponent must run first, because the BorderStyle and
            // CaptionBorderThickness setters below write to _mainPanel, _lowerPanel and
            // _borderedCaption. Setting None replaces the Fixed3D borders that the designer code
            // gives both panels.
            InitializeComponent();
            BorderStyle = BorderStyle.None;
            CaptionBorderThickness = 0;            
            _stretchBorders = new StretchBorders(
                STRETCHER_LEFT_BORDER,
                STRETCHER_RIGHT_BORDER,
                STRETCHER_BOTTOM_BORDER,
                STRETCHER_TOP_BORDER);

            _Buttons = new ArrayList(5);
        }

        /// <summary>
        /// This occurs when a navigation item is selected.
        /// </summary>
        public event NavigationItemSelectedHandler OnNavigationItemSelected;

        /// <summary>
        /// Gets the buttons arraylist
        /// NOTE: This Arraylist is of type FiveImagesButton
        /// </summary>
        public ArrayList Buttons
        {
            // Returns the live internal list. Adding to it directly puts no button in the panel
            // and gives it no grid row.
            get
            {
                return _Buttons;
            }
        }

        /// <summary>
        /// Gets the fixed control width according to the Items width
        /// </summary>
        public int PreferredWidth
        {
            get
            {
                // Example: one item measuring 100 pixels gives 100+25+10 = 135, so _maxItemsWidth
                // becomes 135 and this returns 145. With no items it returns 80+10 = 90.
                return _maxItemsWidth+RIGHT_TEXT_MARGIN;
            }
        }

        public string Caption
        {
            get { return _borderedCaption.Caption; }
            set { _borderedCaption.Caption = value; }
        }

        [
        Browsable(true),
        DefaultValue(0),
        Category("Appearance"),
        Description("Defines the thickness of the caption border")
        ]
        public int CaptionBorderThickness
        {
            get
            {
                return _captionBorderThickness;
            }
            set
            {
                // The same thickness goes to all four sides of the caption. The field only serves
                // the getter.
                _captionBorderThickness = value;
                _borderedCaption.NorthBorderThickness = value;
                _borderedCaption.SouthBorderThickness = value;
                _borderedCaption.WestBorderThickness = value;
                _borderedCaption.EastBorderThickness = value;
            }
        }

        [
        Browsable(true),
        DefaultValue(null),
        Category("Appearance"),
        Description("Defines the color of the caption border")
        ]
        public Color CaptionBorderColor
        {
            get
            {
                return _borderedCaption.BorderColor;
            }
            set
            {
                _borderedCaption.BorderColor = value;
            }
        }

        [
        Browsable(true),
        DefaultValue(ContentAlignment.MiddleCenter),
        Category("Appearance"),
        Description("Defines the alignment of the text in the caption")
        ]
        public ContentAlignment CaptionTextAlign
        {
            get
            {
                return _borderedCaption.TextAlign;
            }
            set
            {
                _borderedCaption.TextAlign = value;
            }
        }

        [
        Browsable(true),
        Category("Appearance"),
        Description("Defines the font of the text in the caption")
        ]
        public Font CaptionFont
        {
            get
            {
                return _borderedCaption.Font;
            }
            set
            {
                _borderedCaption.Font = value;
            }
        }

        [
        Browsable(true),
        DefaultValue(BorderStyle.None),
        Category("Appearance"),
        Description("Defines the border style of this control")
        ]
        public BorderStyle BorderStyle
        {
            get
            {
                return _borderStyle;
            }
            set
            {
                // Only the two inner panels get the style. The user control's own border is left
                // as it is.
                _borderStyle = value;
                _mainPanel.BorderStyle = value;
                _lowerPanel.BorderStyle = value;
            }
        }

        [
        Browsable(true),
        DefaultValue(null),
        Category("Appearance"),
        Description("Defines the back color of this control")
        ]
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                // The title panel is not recoloured, so the area around the caption keeps its own
                // color.
                base.BackColor = value;
                _lowerPanel.BackColor = value;
                _mainPanel.BackColor = value;
            }
        }

        /// <summary>
        /// Select a navigation item
        /// </summary>
        /// <param name="tag">The 'tag' of the button</param>
        public void SelectButton(object tag)
        {
            // sets all buttons to a corresponding state
            // their Tag is the same as the original passed 'tag'
            object itemTag = null;
            // With a null tag no button changes state, yet the event below still fires, with a
            // null tag.
            if (tag != null)
            {
                foreach (FiveImagesButton aButton in _Buttons)
                {
                    // object.Equals compares by value where the tag type overrides Equals. If
                    // several buttons have equal tags, all of them end up pressed and itemTag
                    // holds the last one's tag. Every non-matching button is unpressed.
                    aButton.Pressed = object.Equals(aButton.Tag, tag);
                    if (aButton.Pressed)
                    {
                        itemTag = aButton.Tag;
                    }
                }
            }
            _FireOnNavigationItemSelected(itemTag);
        }//SelectButton

        public void SelectButton( string buttonName )
        {
            // sets all buttons to a corresponding state
            // their Name is the same as the passed 'buttonName'
            object itemTag = null;
            // A null or empty name leaves all buttons as they are and reports a null tag.
            if (buttonName != null && !buttonName.Equals(string.Empty))
            {
                foreach (FiveImagesButton aButton in _Buttons)
                {
                    // Names set by _CreateFiveImageButton are distinct, so at most one of those
                    // buttons matches.
                    aButton.Pressed = aButton.Name == buttonName;
                    if (aButton.Pressed)
                    {
                        itemTag = aButton.Tag;
                    }
                }
            }
            _FireOnNavigationItemSelected(itemTag);
        }

        /// <summary>
        /// Unselects all navigation items.
        /// </summary>
        public void UnselectAllButtons()
        {
            // Unlike SelectButton, this raises no OnNavigationItemSelected event.
            foreach (FiveImagesButton aButton in _Buttons)
            {
                aButton.Pressed = false; 
            }
        }

        private void _FiveImagesButton_OnStateChanged(object sender, System.EventArgs e)
        {
            // Any state change of a button becomes a selection by its name. That presses this
            // button, unpresses the rest, and raises OnNavigationItemSelected with its tag.
            FiveImagesButton lButton = (FiveImagesButton)sender;
            this.SelectButton(lButton.Name);
        }
            
        /// <summary>
        /// Add a Navigation item.
        /// </summary>
        /// <param name="text">The Button's caption</param>
        /// <param name="tag">An object associated with this button</param>
        /// <param name="pressed">Initial state of the button</param>
        /// <returns>The newly created button</returns>
        public FiveImagesButton AddNavigationItem(string text, object tag, bool pressed)
        {
            FiveImagesButton navButton = _CreateFiveImageButton(text,tag);
            navButton.Pressed = pressed;           

	        // The placeholder moves one row below the new button and takes weight 1.0, so it
	        // absorbs spare height and keeps the buttons packed at the top. The running index is
	        // read before it is advanced below, so with index 2 the new one goes to row 2 and the
	        // placeholder to row 3.
	        _mainGridBagLayout.SetConstraints( _placeHolderPanel,
		        new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, _nextButtonIndex+1, 1, 1, 1.0, 1.0,
				Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None,
				new Syncfusion.Windows.Forms.Tools.Insets(0, 0,0,0), 0, 0, false ));
            
            // The button sits in column 0 at the current running index with zero weight, anchored
            // west and stretched horizontally, so it takes no spare height.
            _mainGridBagLayout.SetConstraints( navButton,
		        new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, _nextButtonIndex, 1, 1, 0.0, 0.0,
				Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal,
				new Syncfusion.Windows.Forms.Tools.Insets(1, 1,1,0), 0, 1, false ));

            // Preferred and minimum size both match the 146 by 23 size set in
            // _CreateFiveImageButton, so the grid never shrinks the button below that.
            _mainGridBagLayout.SetPreferredSize( navButton, new System.Drawing.Size(146, 23) );
            _mainGridBagLayout.SetMinimumSize( navButton, new System.Drawing.Size(146, 23) );
        
            _mainPanel.Controls.Add(navButton);
            _Buttons.Add(navButton);
            // Advanced only after the name, the button's row and the placeholder's row have used
            // the old value. It is never decremented.
            _nextButtonIndex++;
            
            return navButton;
        }//Add NavItem


        /// <summary>
        /// Indicates if a NavigationItem is present.
        /// </summary>
        /// <param name="button">The button to be looked for</param>
        /// <returns>A boolean value indicating if a NavigationItem is 
        /// present.</returns>
        public bool HasNavigationItem(FiveImagesButton button)
        {
            // Checks only the internal list, not the child controls of _mainPanel.
            return _Buttons.Contains(button);
        }

        public void RemoveNavigationItem(FiveImagesButton button)
        {
            // The placeholder stays below the running index, since the remaining buttons keep
            // their rows.
            _mainGridBagLayout.SetConstraints( _placeHolderPanel,
		        new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, _nextButtonIndex, 1, 1, 1.0, 1.0,
				Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None,
				new Syncfusion.Windows.Forms.Tools.Insets(0, 0,0,0), 0, 0, false ));

            // _maxItemsWidth is not recalculated here, so PreferredWidth still counts the removed
            // item's text.
            _mainPanel.Controls.Remove(button);
            _Buttons.Remove(button);            
        }        
        #region Helper
        protected override void Dispose( bool disposing )
        {
            // components holds the four layout managers built in InitializeComponent, so disposing
            // it releases them.
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Creates a new FiveImagesButton.
        /// </summary>
        /// <param name="text">The text button</param>
        /// <param name="tag">An object that is associated with this button</param>
        /// <returns>A newly created FiveImagesButton</returns>
        private FiveImagesButton _CreateFiveImageButton(string text, object tag)
        {
            // The three shared images fill five slots: the mouse-over image and the normal image
            // are each passed twice.
            FiveImagesButton newButton = new FiveImagesButton(_normal, _mouseOver, _mouseOver, _selected, _normal);
            SolidBrush brush = new SolidBrush(Color.Black);
            // The vertical text offset reuses RIGHT_TEXT_MARGIN, giving the point (30, 10).
            System.Drawing.Point textLocation = new Point(30, RIGHT_TEXT_MARGIN);
            newButton.SetTextProperties(text, this.Font, brush, textLocation);
            // The name is a running index that is never reused. SelectButton(string) and the
            // StateChanged handler find buttons only by this name.
            newButton.Name = _nextButtonIndex.ToString();

            newButton.LeftTextMargin = LEFT_TEXT_MARGIN;

            newButton.Tag = tag;
            // Every button gets the same StretchBorders instance built in the constructor.
            newButton.StretchBorders = _stretchBorders;
            
            newButton.Size = new System.Drawing.Size(146, 23);
            newButton.StateChanged += new System.EventHandler(this._FiveImagesButton_OnStateChanged);

            // A Graphics from the button measures the text in this panel's Font. It is disposed in
            // the finally block even if measuring throws.
            System.Drawing.Graphics gr = newButton.CreateGraphics();
            int textWidth;
            try
            {
                // Example: text measuring 72.6 pixels truncates to 72; adding 25 and 10 gives 107,
                // which exceeds the starting 80 and becomes the new maximum.
                textWidth = (int)ControlUtils.MeasureDisplayStringWidth(gr, text, this.Font).Width + LEFT_TEXT_MARGIN + RIGHT_TEXT_MARGIN;
                _maxItemsWidth = Math.Max(_maxItemsWidth, textWidth);
            }
            finally
            {
                if (gr != null) gr.Dispose();
            }

            return newButton;
        }
        
        private void _FireOnNavigationItemSelected(object itemTag)
        {
            // The null check lets a panel with no subscribers still select buttons.
            if (OnNavigationItemSelected != null)
            {
                OnNavigationItemSelected(this, new NavigationPanelEventArgs(itemTag));
            }
        }//_FireOnNavigationItemSelected

        #endregion        

        # region Designer Code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            
            this._borderedCaption = new LayoutBorderedCaption();
            this._lowerPanel = new System.Windows.Forms.Panel();
            this._mainPanel = new System.Windows.Forms.Panel();
            this._placeHolderPanel = new System.Windows.Forms.Panel();
            this._titlePanel = new System.Windows.Forms.Panel();
            this._mainBorderLayout = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
            this._lowerBorderLayout = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
            this._titleBorderLayout = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
            this._mainGridBagLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            
            this._lowerPanel.SuspendLayout();
            this._mainPanel.SuspendLayout();
            this._titlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._mainBorderLayout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._lowerBorderLayout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._titleBorderLayout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._mainGridBagLayout)).BeginInit();
            this.SuspendLayout();
            // 
            // _borderedCaption
            // 
            this._borderedCaption.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(125)), ((System.Byte)(129)));
            this._borderedCaption.BorderColor = System.Drawing.Color.White;
            this._borderedCaption.Caption = "Caption";
            this._borderedCaption.EastBorderThickness = 0;
            this._borderedCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
            this._borderedCaption.ForeColor = System.Drawing.Color.White;
            this._borderedCaption.Location = new System.Drawing.Point(2, 2);
            this._borderedCaption.Name = "_borderedCaption";
            this._borderedCaption.NorthBorderThickness = 0;
            this._titleBorderLayout.SetPosition(this._borderedCaption, Syncfusion.Windows.Forms.Tools.BorderPosition.Center);
            this._titleBorderLayout.SetPreferredSize(this._borderedCaption, new System.Drawing.Size(18, 18));
            this._borderedCaption.Size = new System.Drawing.Size(139, 18);
            this._borderedCaption.SouthBorderThickness = 0;
            this._borderedCaption.TabIndex = 0;
            this._borderedCaption.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._borderedCaption.WestBorderThickness = 0;
            
            // 
            // _lowerPanel
            // 
            this._lowerPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(208)), ((System.Byte)(212)), ((System.Byte)(215)));
            this._lowerPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lowerPanel.Controls.Add(this._mainPanel);
            this._lowerPanel.Controls.Add(this._titlePanel);
            this._lowerPanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lowerPanel.Location = new System.Drawing.Point(0, 0);
            this._lowerPanel.Name = "_lowerPanel";
            this._mainBorderLayout.SetPosition(this._lowerPanel, Syncfusion.Windows.Forms.Tools.BorderPosition.Center);
            this._mainBorderLayout.SetPreferredSize(this._lowerPanel, new System.Drawing.Size(200, 26));
            this._lowerPanel.Size = new System.Drawing.Size(150, 150);
            this._lowerPanel.TabIndex = 0;
            // 
            // _mainPanel
            // 
            this._mainPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(172)), ((System.Byte)(173)), ((System.Byte)(175)));
            this._mainPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._mainPanel.Controls.Add(this._placeHolderPanel);
            this._mainPanel.Location = new System.Drawing.Point(2, 23);
            this._mainPanel.Name = "_mainPanel";
            this._lowerBorderLayout.SetPosition(this._mainPanel, Syncfusion.Windows.Forms.Tools.BorderPosition.Center);
            this._lowerBorderLayout.SetPreferredSize(this._mainPanel, new System.Drawing.Size(200, 100));
            this._mainPanel.Size = new System.Drawing.Size(143, 122);
            this._mainPanel.TabIndex = 1;
            // 
            // _placeHolderPanel
            // 
            this._mainGridBagLayout.SetConstraints(this._placeHolderPanel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._placeHolderPanel.Location = new System.Drawing.Point(5, 51);
            this._placeHolderPanel.Name = "_placeHolderPanel";
            this._placeHolderPanel.Size = new System.Drawing.Size(128, 16);
            this._placeHolderPanel.TabIndex = 1;
            // 
            // _titlePanel
            // 
            this._titlePanel.Controls.Add(this._borderedCaption);
            this._titlePanel.Location = new System.Drawing.Point(2, 1);
            this._titlePanel.Name = "_titlePanel";
            this._lowerBorderLayout.SetPosition(this._titlePanel, Syncfusion.Windows.Forms.Tools.BorderPosition.North);
            this._lowerBorderLayout.SetPreferredSize(this._titlePanel, new System.Drawing.Size(200, 22));
            this._titlePanel.Size = new System.Drawing.Size(143, 22);
            this._titlePanel.TabIndex = 0;
            // 
            // _mainBorderLayout
            // 
            this._mainBorderLayout.ContainerControl = this;
            this._mainBorderLayout.HGap = 0;
            this._mainBorderLayout.VGap = 0;
            // 
            // _lowerBorderLayout
            // 
            this._lowerBorderLayout.BottomMargin = 1;
            this._lowerBorderLayout.ContainerControl = this._lowerPanel;
            this._lowerBorderLayout.HGap = 0;
            this._lowerBorderLayout.HorzFarMargin = 1;
            this._lowerBorderLayout.HorzNearMargin = 2;
            this._lowerBorderLayout.TopMargin = 1;
            this._lowerBorderLayout.VGap = 0;
            // 
            // _titleBorderLayout
            // 
            this._titleBorderLayout.BottomMargin = 2;
            this._titleBorderLayout.ContainerControl = this._titlePanel;
            this._titleBorderLayout.HGap = 0;
            this._titleBorderLayout.HorzFarMargin = 2;
            this._titleBorderLayout.HorzNearMargin = 2;
            this._titleBorderLayout.TopMargin = 2;
            this._titleBorderLayout.VGap = 0;
            // 
            // _mainGridBagLayout
            // 
            this._mainGridBagLayout.ContainerControl = this._mainPanel;
            // 
            // NavigationPanel
            // 
            this.Controls.Add(this._lowerPanel);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.Name = "NavigationPanel";
            this.Size = new System.Drawing.Size(280, 368);
            this._lowerPanel.ResumeLayout(false);
            this._mainPanel.ResumeLayout(false);
            this._titlePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._mainBorderLayout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._lowerBorderLayout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._titleBorderLayout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._mainGridBagLayout)).EndInit();
            this.ResumeLayout(false);

        }
        # endregion
    }//NavigationPanel

    public class NavigationPanelEventArgs : EventArgs
    {
        /// <summary>
        /// The selected button's tag. It is null when nothing matched, or when selection was called
        /// with a null tag or an empty name.
        /// </summary>
        private object _itemTag;

        public NavigationPanelEventArgs(object itemTag)
        {
            _itemTag = itemTag;
        }

        public object ItemTag
        {
            get
            {
                return _itemTag;
            }
        }
    }
}
