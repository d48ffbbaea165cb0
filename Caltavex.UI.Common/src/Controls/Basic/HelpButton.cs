using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Caltavex.UI.Common.Help;


namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// This a <i>Help</i> button which load appropiate HTML help topic when the user click on it. <see cref="FourImagesButton"/>.
	/// </summary>
	public class HelpButton : FourImagesButton, IHelpControl
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Loaded once per type and shared by every instance.
		/// </summary>
		private static readonly Image _SelectedImage;
		private static readonly Image _NormalImage;
		private static readonly Image _MouseOverImage;
		private static readonly Image _DisabledImage;
		private string			_helpTopic;
		private HelpInvoker		_invoker;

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
			this.SuspendLayout();
			// 
			// HelpButton
			// 
			this.Name = "HelpButton";
			this.Size = new System.Drawing.Size(110, 68);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each GIF is read from a resource named after this class's namespace plus ".Images.", for
		/// example "&lt;namespace&gt;.Images.HelpNormal.gif". The resource must be embedded in the
		/// executing assembly under that name.
		/// </summary>
		static HelpButton()
		{
			string imageResourceBase = string.Format("{0}.Images",typeof(HelpButton).Namespace);

			string selectedLocation = string.Format("{0}.HelpPressed.gif",imageResourceBase);
			_SelectedImage = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(selectedLocation));
			
			string normalLocation = string.Format("{0}.HelpNormal.gif",imageResourceBase);
			_NormalImage = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(normalLocation));

			string mouseOverLocation = string.Format("{0}.HelpMouseOver.gif",imageResourceBase);
			_MouseOverImage = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(mouseOverLocation));

			string disabledLocation = string.Format("{0}.HelpDisabled.gif",imageResourceBase);
			_DisabledImage = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(disabledLocation));
		}
		
					
		/// <summary>
		/// Create new HelpButton.
		/// </summary>
		public HelpButton() : base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			


			Selected	= _SelectedImage;
			MouseOver	= _MouseOverImage;
			// The Normal setter switches to the normal image and resizes, so the button appears in
			// its normal look.
			Normal		= _NormalImage;
			Disable		= _DisabledImage;

			this.StateChanged += new EventHandler(_HelpButton_StateChanged);

			// Overrides the size from the Normal setter with the pressed image's size.
			this.Size = Selected.Size;
			// Starts on the common-controls base topic until a caller sets a narrower one.
			_helpTopic = HelpTopics.CommonControls.Base;
			_invoker = new HelpInvoker();
		}

		/// <summary>
		/// Set/Get HelpTopic.
		/// </summary>
		[Browsable(false)]
		public string HelpTopic
		{
			get 
			{
				return _helpTopic;
			}
			set 
			{
				_helpTopic = value;
			}
		}

		/// <summary>
		/// StateChanged fires on every click while not pressed, so each such click opens the help
		/// topic.
		/// </summary>
		private void _HelpButton_StateChanged(object sender, EventArgs e)
		{
			ShowHelp();
		}
		
		/// <summary>
		/// Load HelpTopic
		/// </summary>
		public void ShowHelp()
		{
			_invoker.ShowHelp(_helpTopic);

		}
	}
}
