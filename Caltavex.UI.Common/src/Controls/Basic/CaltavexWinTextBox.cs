/*
 * Extends the Xceed WinTextBox so that its text area is a CaltavexTextBoxArea, built through the
 * CreateTextBoxArea override. It also raises that area's OnPaste event as a Paste event on the
 * control itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Xceed.Editors;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class CaltavexWinTextBox : WinTextBox
    {
        private IContainer components = null;
	    
        public CaltavexWinTextBox() : base()
        {
        }

        public CaltavexWinTextBox(IContainer container)
        {			
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);

		}

        /// <summary>
        /// Handlers are passed on to the text area rather than stored here. If TextBoxArea is not a
        /// CaltavexTextBoxArea when a handler is added or removed, the handler is dropped without
        /// any error.
        /// </summary>
        public event EventHandler Paste
        {
            add
            {
                CaltavexTextBoxArea textBoxArea = base.TextBoxArea as CaltavexTextBoxArea;
                if (textBoxArea != null)
                {
                    textBoxArea.OnPaste += value;
                }
            }
            remove
            {
                CaltavexTextBoxArea textBoxArea = base.TextBoxArea as CaltavexTextBoxArea;
                if (textBoxArea != null)
                {
                    textBoxArea.OnPaste -= value;
                }
            }
        }

        /// <summary>
        /// The base control calls this to build its text area; returning the Caltavex subclass is
        /// what gives Paste an OnPaste event to attach to.
        /// </summary>
        protected override TextBoxArea CreateTextBoxArea()
        {
            return new CaltavexTextBoxArea();
        }
		
		/// 
		/// Clean up any resources being used.
		/// 
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose( disposing );
		}
		
        #region Component Designer generated code
		/// 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// 
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
    }
}
