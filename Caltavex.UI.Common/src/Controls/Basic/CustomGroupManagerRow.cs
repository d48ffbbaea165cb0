/*
 * A Xceed grid group header row that paints its own background, a collapse/expand arrow, the group
 * title and an optional right-aligned image, with colors and images looked up by group title.
 * Clicking the arrow area or double-clicking anywhere toggles the parent group's Collapsed state
 * and then raises OnCollapseChanged. New instances made through CreateInstance share the
 * template's images, dictionaries, resource manager and handlers. Setting HeaderImages grows the
 * row to fit the tallest image.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;

using Xceed.Grid;

namespace Caltavex.UI.Common.Controls.Basic {
    /// <summary>
    /// CustomGroupManagerRow inherits from GroupManagerRow and gives the ability 
    /// to add additional images and set the grouptitle back color.
    /// </summary>
    public class CustomGroupManagerRow : GroupManagerRow {
        /// <summary>
        /// The handler takes no arguments, so subscribers are not told which group was toggled.
        /// </summary>
        public delegate void CollapseChangedHandler();
        public event CollapseChangedHandler OnCollapseChanged;

        /// <summary>
        /// Loads the arrow images and keeps the resource manager.
        /// </summary>
        public CustomGroupManagerRow(ResourceManager resourceManager) {
            GroupImages_ = new Images();
            resourceManager_ = resourceManager;
            headerImages_ = new Dictionary<string, Image>();
            headerColors_ = new Dictionary<string, Color>();
        }

        public CustomGroupManagerRow() {
          GroupImages_ = new Images();
          headerImages_ = new Dictionary<string, Image>();
          headerColors_ = new Dictionary<string, Color>();
        }

        /// <summary>
        /// Loads the arrow images but leaves both dictionaries unset, so the null checks in painting
        /// and sizing matter for rows built this way.
        /// </summary>
        public CustomGroupManagerRow(RowSelector rowSelector) : base(rowSelector) {
            GroupImages_ = new Images();
        }

        /// <summary>
        /// State is copied only when the template is a CustomGroupManagerRow; for a plain
        /// GroupManagerRow it returns early, leaving GroupImages_, both dictionaries and the
        /// resource manager unset.
        /// </summary>
        protected CustomGroupManagerRow(GroupManagerRow template) : base(template) {

            CustomGroupManagerRow customGroup = template as CustomGroupManagerRow;
            if( customGroup == null ) {
                return;
            }

            this.resourceManager_ = customGroup.resourceManager_;
            this.GroupImages_ = customGroup.GroupImages_;
            // These are reference assignments, so both rows share the same dictionaries and an
            // entry added later shows up in each of them.
            this.headerImages_ = customGroup.HeaderImages;
            this.headerColors_ = customGroup.HeaderColors;
            // Copies the template's current subscriber list; handlers added to the template
            // afterwards do not reach rows already built from it.
            this.OnCollapseChanged = customGroup.OnCollapseChanged;
      }

        /// <summary>
        /// Builds the copy through the template constructor so it keeps this row's images, colors
        /// and handlers.
        /// </summary>
        protected override Row CreateInstance() {
            return new CustomGroupManagerRow( this );
        }

        /// <summary>
        /// Keyed by group title; read when painting the foreground and when sizing the row.
        /// </summary>
        IDictionary<string, Image> // image to display with every group instance
            headerImages_;
        /// <summary>
        /// Keyed by group title; used only for rows that are neither current nor selected.
        /// </summary>
        IDictionary<string, Color> // Color to display with every group instance
            headerColors_;


        protected override void PaintBackground(GridPaintEventArgs e) {
            // Current or selected rows always fill with BackColor, ignoring any per-title color.
            if (IsCurrent || IsSelected) {
                using (Brush backgroundBrush = new SolidBrush(BackColor)) {
                    e.Graphics.FillRectangle(backgroundBrush, e.DisplayRectangle);
                }
            } else {
                Color backgroundColor = BackColor;
                if (null != headerColors_) {
                    // Example: with HeaderColors {"Open": LightBlue}, a group titled "Open" fills
                    // LightBlue and any other title falls back to BackColor.
                    if (headerColors_.ContainsKey(ParentGroup.Title)) {
                        backgroundColor = headerColors_[ParentGroup.Title];
                    }
                }
                using (Brush backgroundBrush = new SolidBrush(backgroundColor)) {
                    e.Graphics.FillRectangle(backgroundBrush, e.DisplayRectangle);
                } 
            }
      }

        /// <summary>
        /// Each instance reads both icons from the executing assembly's manifest resources, so
        /// every row made by a non-template constructor loads its own copies.
        /// </summary>
        private class Images {
            public Images() {
                  Collapse = Image.FromStream( Assembly.GetExecutingAssembly().GetManifestResourceStream( "Caltavex.UI.Common.Controls.Basic.Images.Arrow-opened.ico" ) );
                  Expand = Image.FromStream( Assembly.GetExecutingAssembly().GetManifestResourceStream( "Caltavex.UI.Common.Controls.Basic.Images.Arrow-closed.ico" ) );
            }

            public Image Collapse {
                get;
                private set;
            }

            public Image Expand {
                get;
                private set;
            }
        }
        
        /// <summary>
        /// Both where the arrow is drawn and the hit area that OnClick tests click coordinates
        /// against.
        /// </summary>
        private static readonly Rectangle BUTTON_BOUNDS = new Rectangle(1, 2, 16, 16);
        private Images GroupImages_ {
            get;
            set;
        }

        protected override void PaintForeground(GridPaintEventArgs e) {
            // A collapsed group shows the Expand arrow and an expanded one shows the Collapse
            // arrow.
            e.Graphics.DrawImage(ParentGroup.Collapsed ? GroupImages_.Expand : GroupImages_.Collapse, BUTTON_BOUNDS);

            String title = ParentGroup.Title;
            // The title starts at x=25, just right of the arrow, which ends at x=17.
            e.Graphics.DrawString( title, this.Font, new SolidBrush( this.ForeColor ), 25, 2 );

            // Display Image at the right side of the row
            if ( ( null == headerImages_ )
                || ( !headerImages_.ContainsKey( ParentGroup.Title ) ) ) {
                return;
            }

            Image image = headerImages_[ ParentGroup.Title ];

            // Despite their names these are the x and y of the image; for a 200x30 rectangle and a
            // 16x16 image, x = 200-16-4 = 180 and y = (30-16)/2 = 7.
            int width = e.DisplayRectangle.Width - image.Width - 4;
            int height = ( e.DisplayRectangle.Height - image.Height ) / 2;
            e.Graphics.DrawImage(image, new Point(width, height));
        }

        protected override void OnClick( EventArgs e ) {
            var me = e as MouseEventArgs;
            // Only clicks inside the arrow bounds toggle; clicks on the title do nothing.
            if( BUTTON_BOUNDS.Contains( me.X, me.Y ) ) {
                ParentGroup.Collapsed = !ParentGroup.Collapsed;
                FireCollapseChanged_();
            }
        }

        /// <summary>
        /// No bounds check here: a double-click anywhere on the row toggles the group.
        /// </summary>
        protected override void OnDoubleClick( EventArgs e ) {
            ParentGroup.Collapsed = !ParentGroup.Collapsed;
            FireCollapseChanged_();
        }

        private void FireCollapseChanged_() {
            if( OnCollapseChanged != null ) {
                OnCollapseChanged();
            }
        }

        /// <summary>
        /// Height only grows, to the tallest image plus 5 pixels; with images 24 and 32 high and
        /// Height 20, it becomes 37. If any exception occurs, it is swallowed and Height is left
        /// unchanged.
        /// </summary>
        private void SetHeaderHeight_() {
            try {
                if ( null == headerImages_ ) {
                    return;
                }

                int maxHeight = 0;
                foreach (KeyValuePair<string, Image> pair in headerImages_ ) {
                    maxHeight = Math.Max(maxHeight, pair.Value.Height);
                }
                
                Height = Math.Max( maxHeight + 5, Height );
            }
            catch {
            }
        }

        public IDictionary<string, Image> HeaderImages {
            get {
                return headerImages_;
            }
            // Only this setter recomputes the height; the HeaderColors setter just stores the
            // reference.
            set {
                headerImages_ = value;
                SetHeaderHeight_();
            }
        }

        public IDictionary<string, Color> HeaderColors {
            get {
                return headerColors_;
            }
            set {
                headerColors_ = value;
            }
        }

        private ResourceManager resourceManager_;
        public ResourceManager ResourceMgr {
            get {
                return resourceManager_;
            }
            set {
                resourceManager_ = value;
            }
        }
  }
}
