/*
 * Shows a vertical pair of up and down buttons that fill the control: the upper half is the up
 * button and the lower half the down button. The split is redone at construction and on every
 * resize. Each click, double-click, mouse-down and mouse-up on either button goes through a
 * private raiser to its own public event. These events carry this control as sender and null event
 * arguments, so subscribers see neither the button object nor any mouse details. Both layout size
 * queries report the current size.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using Xceed.Editors;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class LayoutUpDownControl : System.Windows.Forms.UserControl, IProvideLayoutInformation
	{
		private Xceed.Editors.WinButton btnDown;
		private Xceed.Editors.WinButton btnUp;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LayoutUpDownControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Init runs after InitializeComponent because ResizeControl sets both buttons, which
			// exist only once the designer code has created them.
			Init();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LayoutUpDownControl));
			this.btnDown = new Xceed.Editors.WinButton();
			this.btnUp = new Xceed.Editors.WinButton();
			this.SuspendLayout();
			// 
			// btnDown
			// 
			this.btnDown.BackColor = System.Drawing.SystemColors.Control;
			this.btnDown.ButtonType = new Xceed.Editors.ButtonType(Xceed.Editors.ButtonBackgroundImageType.DownOnly, Xceed.Editors.ButtonImageType.Stretch);
			this.btnDown.Image = ((System.Drawing.Image)(resources.GetObject("btnDown.Image")));
			this.btnDown.Location = new System.Drawing.Point(0, 24);
			this.btnDown.Name = "btnDown";
			this.btnDown.Size = new System.Drawing.Size(24, 23);
			this.btnDown.TabIndex = 4;
			this.btnDown.UIStyle = Xceed.UI.UIStyle.Style2003;
			this.btnDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnDown_MouseDown);
			this.btnDown.DoubleClick += new System.EventHandler(this.btnDown_DoubleClick);
			this.btnDown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnDown_MouseUp);
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// btnUp
			// 
			this.btnUp.BackColor = System.Drawing.SystemColors.Control;
			this.btnUp.ButtonType = new Xceed.Editors.ButtonType(Xceed.Editors.ButtonBackgroundImageType.UpOnly, Xceed.Editors.ButtonImageType.Stretch);
			this.btnUp.Image = ((System.Drawing.Image)(resources.GetObject("btnUp.Image")));
			this.btnUp.Location = new System.Drawing.Point(0, 0);
			this.btnUp.Name = "btnUp";
			this.btnUp.Size = new System.Drawing.Size(24, 23);
			this.btnUp.TabIndex = 4;
			this.btnUp.UIStyle = Xceed.UI.UIStyle.Style2003;
			this.btnUp.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnUp_MouseDown);
			this.btnUp.DoubleClick += new System.EventHandler(this.btnUp_DoubleClick);
			this.btnUp.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnUp_MouseUp);
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// LayoutUpDownControl
			// 
			this.Controls.Add(this.btnDown);
			this.Controls.Add(this.btnUp);
			this.Name = "LayoutUpDownControl";
			this.Size = new System.Drawing.Size(24, 48);
			this.Resize += new System.EventHandler(this.LayoutUpDownControl_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		#region Properties
		/// <summary>
		/// The minimum and preferred sizes both return the current size, so a layout engine reading
		/// them keeps whatever size the control already has.
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Size MinimumSize 
		{
			get { return this.Size; }
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Size PreferredSize 
		{
			get { return this.Size; }
		}
		#endregion

		public bool IsControlFocused()
		{
			// True when keyboard focus is on the control itself or on either button, since focus
			// may land on the child button that was clicked.
			return (this.Focused || btnDown.Focused || btnUp.Focused);
		}

	#region EventsHandle

		// WholeLayoutUpDown Controls' events.

		// Declares events.
		public event EventHandler UpClicked;
		public event EventHandler UpDblClicked;
		public event EventHandler UpMouseUp;
		public event EventHandler UpMouseDown;

		public event EventHandler DownClicked;
		public event EventHandler DownDblClicked;
		public event EventHandler DownMouseUp;
		public event EventHandler DownMouseDown;



		/// <summary>
		/// Each raiser checks for subscribers first, because invoking an event with none attached
		/// would throw a NullReferenceException.
		/// </summary>
		private void Event_UpClicked(object sender, EventArgs e)
		{
			if (UpClicked != null)
				UpClicked(sender, e);	
	}
		private void Event_UpDblClicked(object sender, EventArgs e)
		{
			if (UpDblClicked != null)
				UpDblClicked(sender, e);	
		}
		private void Event_UpMouseUp(object sender, EventArgs e)
		{
			if (UpMouseUp != null)
				UpMouseUp(sender, e);	
		}
		private void Event_UpMouseDown(object sender, EventArgs e)
		{
			if (UpMouseDown != null)
				UpMouseDown(sender, e);	
		}

		private void Event_DownClicked(object sender, EventArgs e)
		{
			if (DownClicked != null)
				DownClicked(sender, e);	
		}
		private void Event_DownDblClicked(object sender, EventArgs e)
		{
			if (DownDblClicked != null)
				DownDblClicked(sender, e);	
		}
		private void Event_DownMouseUp(object sender, EventArgs e)
		{
			if (DownMouseUp != null)
				DownMouseUp(sender, e);	
		}
		private void Event_DownMouseDown(object sender, EventArgs e)
		{
			if (DownMouseDown != null)
				DownMouseDown(sender, e);	
		}

	#endregion

		#region Private Functions
		
		private void Init()
		{
			ResizeControl();
		}

		private void LayoutUpDownControl_Resize(object sender, System.EventArgs e)
		{
			ResizeControl();
		}

		/// <summary>
		/// Splits the height by integer division. At the default 24 by 48, each button is 24 by 24
		/// and the down button sits at y 24. An odd height such as 47 gives two 23-pixel buttons at
		/// y 0 and y 23, and the last pixel row is covered by neither.
		/// </summary>
		private void ResizeControl()
		{
			btnUp.Location = new Point(0, 0);
			btnUp.Size = new Size(this.Width, this.Height/2);	
			btnDown.Location = new Point(0, this.Height/2);
			btnDown.Size = new Size(this.Width, this.Height/2);	
		}

		#endregion


		#region Events Code

		private void btnUp_Click(object sender, System.EventArgs e)
		{
			// Each handler passes this control as sender, not the button, and null instead of the
			// incoming arguments.
			Event_UpClicked(this, null);
		}

		private void btnDown_Click(object sender, System.EventArgs e)
		{
			Event_DownClicked(this, null);
		}

		private void btnDown_DoubleClick(object sender, System.EventArgs e)
		{
			Event_DownDblClicked(this, null);
		}
		private void btnDown_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Event_DownMouseDown(this, null);
		}

		private void btnDown_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Event_DownMouseUp(this, null);
		}

		private void btnUp_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Event_UpMouseUp(this, null);
		}

		private void btnUp_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Event_UpMouseDown(this, null);
	}
		private void btnUp_DoubleClick(object sender, System.EventArgs e)
		{
			Event_UpDblClicked(this, null);
		}
		#endregion
	}
}
