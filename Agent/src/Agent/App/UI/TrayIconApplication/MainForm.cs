/*
 * A form that is never shown hosts a tray notification icon and a context menu built from XML
 * embedded in the assembly. The constructor first creates the icon and sets its normal image. It
 * then loads the embedded XML and passes it, with the caller's resource name, to a menu manager
 * whose menu is kept for the icon. Each public method re-calls itself on the form's UI thread via
 * Invoke when needed, then touches the icon directly. Double-clicks on the icon are forwarded to
 * IconDoubleClick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Caltavex.Utils.Platform.Menus;
using Caltavex.UI.Common.Utils;
using System.Reflection;
using System.Xml;
using Qios.DevSuite.Components;
using Caltavex.UI.Common.Utils.Platform.Menus;
using Caltavex.Common.Agent;


namespace Agent.App.UI.TrayIconApplication
{
	internal class MainForm : Form 
	{
		/// <summary>
		/// Namespace-qualified manifest resource name; if it does not match,
		/// GetManifestResourceStream returns null.
		/// </summary>
		private const string MENU_CONFIG_FILE_NAME = @"Agent.App.UI.TrayIconApplication.MenuConfig.xml";		
		/// <summary>
		/// A plain delegate field, not an event, so it is null with no subscriber and is checked
		/// before raising.
		/// </summary>
		public EventHandler IconDoubleClick;
		private readonly QiosContextMenuManager menuMgr_;
		private readonly QContextMenuWrapper menu_;

		public MainForm(string menuConfigResourceName)
		{
			// Must run first because it creates notifyIcon_, which SetNormalIcon assigns.
			InitializeComponent();

			SetNormalIcon();

			var xltSource = new XmlMenuConfigurationSource(GetXmlMenuConfig_());

			menuMgr_ = new QiosContextMenuManager( xltSource, menuConfigResourceName );
			menu_ = (QContextMenuWrapper)menuMgr_.GetMenu();
		}

		public void LocalizeMenu()
		{
			if( InvokeRequired )
				Invoke( new MethodInvoker( LocalizeMenu ) );
			else
				menuMgr_.LocalizeMenu();
		}

		public void SetIconVisibility( bool visible )
		{
			if( InvokeRequired )
				Invoke( new SingleArgDelegate<bool>( SetIconVisibility ), visible );
			else
			{
				notifyIcon_.Visible = visible;
				// Attaches the menu to the icon on every call, whether showing or hiding.
				menu_.AddListener( notifyIcon_ );
			}
		}

		public bool IsIconVisible()
		{
			// Invoke blocks until the UI thread returns, and the boxed result is cast back to
			// bool.
			if( InvokeRequired )
				return (bool)Invoke( new ReturnValueDelegate<bool>( IsIconVisible ) );
			else
				return notifyIcon_.Visible;
		}

		public void SetBusyIcon()
		{
            if (InvokeRequired)
                Invoke(new MethodInvoker(SetBusyIcon));
            else
            {
                notifyIcon_.Icon = ControlUtils.AgentBusyIcon16X16;
            }
		}

		public void SetNormalIcon()
		{
            if (InvokeRequired)
                Invoke(new MethodInvoker(SetNormalIcon));
            else
            {
                notifyIcon_.Icon = ControlUtils.AgentIcon16X16;
            }
		}

		public void SetIconText( string text )
		{
			if( InvokeRequired )
				Invoke( new SingleArgDelegate<string>( SetIconText ), text );
			else 
			{
				// For example "Agent" in dev mode becomes "Agent - DEV"; the tooltip copies the
				// title so both match.
				Text = text + (AgentEnvironmentUtils.DevMode ? " - DEV" : String.Empty);
				notifyIcon_.Text = Text;
			}
		}

		public string GetIconText()
		{
			if( InvokeRequired )
				return (string)Invoke( new ReturnValueDelegate<string>( GetIconText ) );
			else 
				return notifyIcon_.Text;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);

			// MainForm should never be visible, if so we hide it
			Visible = false;			
		}

		private void OnNotifyIconDoubleClick_(object sender, EventArgs e)
		{
			if( IconDoubleClick != null )
				IconDoubleClick( sender, e );
		}

		private static XmlDocument GetXmlMenuConfig_()
		{
			var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream( MENU_CONFIG_FILE_NAME );

			// The reader is disposed only after Load has parsed everything, so the returned
			// document stays usable.
			using( var reader = new XmlTextReader( stream ) )
			{
				var doc = new XmlDocument();
				doc.Load( reader );

				return doc;
			}
		}

		/// <summary>
		/// MethodInvoker takes no argument and returns nothing, so these let Invoke re-enter the
		/// same method with a return value or one argument.
		/// </summary>
		private delegate TRet ReturnValueDelegate<out TRet>();
		private delegate void SingleArgDelegate<in TRet>( TRet arg );
	
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();

				// The form owns menu_ and disposes it here.
				if(menu_ != null)
					menu_.Dispose();
			}
			base.Dispose( disposing );
		}
		private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code
		/// <summary>
		///	Required method for Designer support - do not modify
		///	the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
            this.notifyIcon_ = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon_.Text = "Notification Icon";
            this.notifyIcon_.DoubleClick += new System.EventHandler(this.OnNotifyIconDoubleClick_);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(100, 100);
            this.Name = "MainForm";
            this.Text = "Notification Icon";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Registered with components in InitializeComponent, so disposing components also disposes
		/// the icon.
		/// </summary>
		private System.Windows.Forms.NotifyIcon notifyIcon_;
	}
}
