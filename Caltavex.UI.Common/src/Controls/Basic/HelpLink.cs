/*
 * A link label that opens help for a stored topic when clicked. The constructor creates its own
 * HelpInvoker, starts the topic at HelpTopics.CommonControls.Base and wires Click to ShowHelp,
 * which passes the current HelpTopic to the invoker. A change to HelpTopic therefore takes effect
 * on the next click.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Caltavex.UI.Common.Help;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class HelpLink : LinkLabel,IHelpControl
	{
		private System.ComponentModel.IContainer components=null;
		private string _helpTopic;
		private HelpInvoker _invoker;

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
		private void InitializeComponent()
		{
			components=new System.ComponentModel.Container();
		}
		#endregion

		public HelpLink():base()
		{
			//This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			_invoker=new HelpInvoker();
			_helpTopic=HelpTopics.CommonControls.Base;
			this.Click+=new EventHandler(HelpLink_Click);
		}

		public string HelpTopic
		{
			get{return _helpTopic;}
			set{_helpTopic=value;}
		}
  
		private void HelpLink_Click(object sender, EventArgs e)
		{
			ShowHelp();
		}		

		#region IHelpControl Members

		/// <summary>
		/// Callable directly through IHelpControl, with the same effect as a click.
		/// </summary>
		public void ShowHelp()
		{
			_invoker.ShowHelp(_helpTopic);
		}

		#endregion
	}
}
