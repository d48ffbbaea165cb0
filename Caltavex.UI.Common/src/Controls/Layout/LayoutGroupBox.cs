/*
 * Group box that reports a minimum size and a preferred size to a layout manager through two
 * settable properties, both starting at 100 by 50. While the control is in the designer, every
 * resize copies the new size into both, so the size drawn there becomes the layout sizes.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class LayoutGroupBox : GroupBox , ILayoutInformation, Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation
	{
		private System.ComponentModel.Container components = null;
		private System.Drawing.Size _minSize;
		private System.Drawing.Size _preferredSize;
		
		public LayoutGroupBox()
		{
			InitializeComponent();
			Init();
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] 
		public System.Drawing.Size MinimumSize
		{ 
			get
			{
				return _minSize;
			}
			set 
			{
				_minSize = value; 
			}		
		}

		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] 
		[Browsable(true)]
		public System.Drawing.Size PreferredSize
		{ 
			get 
			{ 
				return _preferredSize; 
			}		
			set 
			{ 
				_preferredSize = value; 
			}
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
		
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// DesignMode is false at run time, so the serialized or code-set sizes are not
			// overwritten by later resizes.
			if (this.DesignMode)
			{
				_minSize = this.Size;
				_preferredSize = this.Size;
			}
		}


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

		private void Init()
		{
			_minSize = new System.Drawing.Size(100, 50);
			_preferredSize = new System.Drawing.Size(100, 50);
		}
	}
}
