/*
 * Shows a fixed-size message dialog while work runs on a thread supplied by the caller. The
 * constructor puts the caller's text and title in place of the designer defaults. SetThread must
 * be called before the form loads, because the Load handler starts that thread and passes the form
 * itself as the thread's argument. With no control box, the title bar gives the user no way to
 * close the dialog.
 */
using System;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Utils
{
    public class WaitForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label textLabel_;
        /// <summary>
        /// Stays null until SetThread is called, and Load_ dereferences it, so it must be assigned
        /// before the form is shown.
        /// </summary>
        private System.Threading.Thread thread_ = null;

        #region Construction/Destruction

        public WaitForm(string text, string title)
        {
            InitializeComponent();

            // Must run after InitializeComponent, or the designer's default text and title would
            // overwrite the caller's values.
            SetText_(text, title);
            Icon = ControlUtils.CompanyIcon;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only stores the thread, which does not start until the form's Load event.
        /// </summary>
        public void SetThread(Thread thread)
        {
            thread_ = thread;
        }

        #endregion

        #region Private Methods

        private void SetText_(string text, string title)
        {
            Text = title;
            textLabel_.Text = text;
        }

        private void Load_(object sender, System.EventArgs e)
        {
            // Start(object) passes this form to a parameterized start method. It throws if the
            // thread was built with a parameterless start method or has already been started.
            thread_.Start(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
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
            this.textLabel_ = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _textLabel
            // 
            this.textLabel_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textLabel_.Location = new System.Drawing.Point(0, 0);
            this.textLabel_.Name = "_textLabel";
            this.textLabel_.Size = new System.Drawing.Size(330, 55);
            this.textLabel_.TabIndex = 0;
            this.textLabel_.Text = "Please wait while publishing policy";
            this.textLabel_.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // WaitForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(330, 55);
            this.ControlBox = false;
            this.Controls.Add(this.textLabel_);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitForm";
            this.ShowInTaskbar = false;
            this.Text = "Publishing Policy";
            this.Load += new System.EventHandler(this.Load_);
            this.ResumeLayout(false);
        }
        #endregion

        #endregion
   }
}
