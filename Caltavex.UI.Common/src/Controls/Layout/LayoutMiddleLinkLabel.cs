/*
 * Splits a template around one <Link>…</Link> span and shows it in a row as leading text, a
 * clickable help link and trailing text. Clicks on the link are passed on through LinkClicked, and
 * HelpTopic goes straight to the link. Call Init after construction to set the text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.Layout
{
	public partial class LayoutMiddleLinkLabel : UserControl
	{
		public const string _LinkBegin = "<Link>";
		public const string _LinkEnd = "</Link>";

		public LayoutMiddleLinkLabel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The template must not be null, and the end marker must come after the begin marker. Only
		/// the first occurrence of each marker is used. For example, "See
		/// &lt;Link&gt;help&lt;/Link&gt; now" gives "See ", "help" and " now".
		/// </summary>
		public void Init( string strTextTemplate )
		{
			if( strTextTemplate.Contains( _LinkBegin ) && strTextTemplate.Contains( _LinkEnd ) )
			{
				int iLinkStartStart		= strTextTemplate.IndexOf( _LinkBegin );
				int iLinkEndStart		= strTextTemplate.IndexOf( _LinkEnd );
				int iLinkTextStart		= iLinkStartStart + _LinkBegin.Length;

				_lblPreText.Text		= strTextTemplate.Substring( 0, iLinkStartStart );
				_linkLabel.Text			= strTextTemplate.Substring( iLinkTextStart, (iLinkEndStart - iLinkTextStart) );
				_lblPostText.Text		= strTextTemplate.Substring( iLinkEndStart + _LinkEnd.Length );
			}
			else
			{
				// If either marker is missing, the whole template becomes the link text.
				_lblPreText.Text		= string.Empty;
				_linkLabel.Text			= strTextTemplate;
				_lblPostText.Text		= string.Empty;
			}
		}

		public string HelpTopic
		{
			get { return _linkLabel.HelpTopic; }

			set { _linkLabel.HelpTopic = value; }
		}
		[
			  System.ComponentModel.Browsable( true )
			, System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible )
		]
		public new Size MinimumSize
		{
			// Hides the base property and reports the control's current Size.
			get
			{
				return Size;
			}
		}
		[
			  System.ComponentModel.Browsable( true )
			, System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible )
		]
		public new Size PreferredSize
		{
			get
			{
				return Size;
			}
		}

		private void _linkLabel_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			// The sender passed on is the inner link, not this control.
			if( null != LinkClicked )
				LinkClicked( sender, e );
		}

		public event EventHandler LinkClicked;
	}
}
