/*
 * Holds one entry for an image combo list: its text, an index into an image list, a mark flag, a
 * text colour and a caller-owned tag object. Constructors fill the fields in order, and any field
 * not passed keeps the default given below.
 */
namespace System.Windows.Forms {

    public class ImageComboItem {

        public ImageComboItem() {
        }
        public ImageComboItem(string Text) {
            text = Text;
        }
        public ImageComboItem(string Text, int ImageIndex) {
            text = Text;
            imageindex = ImageIndex;
        }
        public ImageComboItem(string Text, int ImageIndex, bool Mark) {
            text = Text;
            imageindex = ImageIndex;
            mark = Mark;
        }
        public ImageComboItem(string Text, int ImageIndex, bool Mark, System.Drawing.Color ForeColor) {
            text = Text;
            imageindex = ImageIndex;
            mark = Mark;
            forecolor = ForeColor;
        }
        public ImageComboItem(string Text, int ImageIndex, bool Mark, System.Drawing.Color ForeColor, object Tag) {
            text = Text;
            imageindex = ImageIndex;
            mark = Mark;
            forecolor = ForeColor;
            tag = Tag;
        }

        public System.Drawing.Color ForeColor {
            get {
                return forecolor;
            }
            set {
                forecolor = value;
            }
        }

        public int ImageIndex {
            get {
                return imageindex;
            }
            set {
                imageindex = value;
            }
        }

        public bool Mark {
            get {
                return mark;
            }
            set {
                mark = value;
            }
        }

        public object Tag {
            get {
                return tag;
            }
            set {
                tag = value;
            }
        }

        public string Text {
            get {
                return text;
            }
            set {
                text = value;
            }
        }

        /// <summary>
        /// Returns the text, so a list control that shows items through ToString displays this
        /// text.
        /// </summary>
        public override string ToString() {
            return text;
        }

        /// <summary>
        /// Transparent until a colour is given to the constructor or the ForeColor setter.
        /// </summary>
        private System.Drawing.Color forecolor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Transparent);
        /// <summary>
        /// Starts at -1, which lies outside any zero-based image list, so an item built without an
        /// index has no valid image position.
        /// </summary>
        private int imageindex = -1;
        private bool mark;
        private object tag;
        private string text;
    }
}
