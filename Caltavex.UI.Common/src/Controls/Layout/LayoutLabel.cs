using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Layout
{
	/// <summary>
	/// Label that reports its current size as both its minimum and preferred layout size, so a
	/// layout manager keeps it at the size AutoSize gives it.
	/// </summary>
	public class LayoutLabel : Label, IProvideLayoutInformation
	{
		#region +++ Private Data +++

		private System.ComponentModel.Container components;

		#endregion

		public LayoutLabel() 
		{
			// AutoSize makes Size follow the text, and both layout sizes below return Size.
			AutoSize = true;
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}

		#region +++ Dispose +++

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region IProvideLayoutInformation Members

		// Making sure the layout is not re-sized 
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
		public Size MinimumSize
		{
			get
			{
				return this.Size;
			}
		}

		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Size PreferredSize
		{
			get
			{
				return this.Size;
			}
		}
		#endregion
	}
}
