/*
 * A Windows Forms user control that shows an explanation line and up to three caption/value rows
 * for email, phone and website, placed in a Syncfusion grid-bag layout. The AssistanceInfo
 * constructor runs the designer setup first, then copies in the texts and hides each row whose
 * value is null or empty. Clicking the email link passes the address to a MailLauncher that each
 * control creates once. Clicking the website link starts a process with the link text as its file
 * name. Sizes reported for layout come from the grid plus its margins, and every resize caps the
 * website link's width so long text ends in an ellipsis.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Messaging.Controls
{
	/// <summary>
	/// This User Control Presents Email, Phone, URL information
	/// </summary>
	public class McAssistanceInfoControl : System.Windows.Forms.UserControl, IProvideLayoutInformation
	{
		private System.ComponentModel.IContainer components;

		private GridBagLayout gridBagLayout;
		private System.Windows.Forms.LinkLabel Email_;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblExplanation;
		private System.Windows.Forms.LinkLabel Url_;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel Phone_;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblEmail;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblUrl;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblPhone;
		private string id_;
		private readonly MailLauncher mailLauncher_;

		protected override void Dispose( bool disposing ) 
		{
			if( disposing && (components != null) ) {
				components.Dispose();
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
			this.components = new System.ComponentModel.Container();
			this.gridBagLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout( this.components );
			this.lblExplanation = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.Email_ = new System.Windows.Forms.LinkLabel();
			this.Phone_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.Url_ = new System.Windows.Forms.LinkLabel();
			this.lblEmail = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.lblPhone = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.lblUrl = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			( (System.ComponentModel.ISupportInitialize)( this.gridBagLayout ) ).BeginInit();
			this.SuspendLayout();
			// 
			// gridBagLayout
			// 
			this.gridBagLayout.ContainerControl = this;
			// 
			// lblExplanation
			// 
			this.lblExplanation.AutoSize = true;
			this.lblExplanation.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout.SetConstraints( this.lblExplanation, new Syncfusion.Windows.Forms.Tools.GridBagConstraints( 0, 0, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets( 0, 0, 0, 0 ), 0, 0, false ) );
			this.lblExplanation.Location = new System.Drawing.Point( 0, 5 );
			this.lblExplanation.Name = "lblExplanation";
			this.lblExplanation.Size = new System.Drawing.Size( 72, 13 );
			this.lblExplanation.TabIndex = 0;
			this.lblExplanation.Text = "lblExplanation";
			this.lblExplanation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Email_
			// 
			this.Email_.AutoSize = true;
			this.Email_.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout.SetConstraints( this.Email_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints( 1, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets( 0, 0, 0, 0 ), 0, 0, false ) );
			this.Email_.Location = new System.Drawing.Point( 49, 18 );
			this.Email_.Name = "Email_";
			this.Email_.Size = new System.Drawing.Size( 42, 13 );
			this.Email_.TabIndex = 1;
			this.Email_.TabStop = true;
			this.Email_.Text = "lblEmail";
			this.Email_.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Email_.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.lblEmail_LinkClicked );
			// 
			// Phone_
			// 
			this.Phone_.AutoSize = true;
			this.Phone_.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout.SetConstraints( this.Phone_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints( 1, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets( 0, 0, 0, 0 ), 0, 0, false ) );
			this.Phone_.Location = new System.Drawing.Point( 49, 31 );
			this.Phone_.Name = "Phone_";
			this.Phone_.Size = new System.Drawing.Size( 48, 13 );
			this.Phone_.TabIndex = 2;
			this.Phone_.Text = "lblPhone";
			this.Phone_.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Url_
			// 
			this.Url_.AutoEllipsis = true;
			this.Url_.AutoSize = true;
			this.Url_.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout.SetConstraints( this.Url_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints( 1, 3, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets( 0, 0, 0, 0 ), 0, 0, false ) );
			this.Url_.Location = new System.Drawing.Point( 49, 44 );
			this.Url_.Name = "Url_";
			this.Url_.Size = new System.Drawing.Size( 30, 13 );
			this.Url_.TabIndex = 3;
			this.Url_.TabStop = true;
			this.Url_.Text = "lblUrl";
			this.Url_.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Url_.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.lblUrl_LinkClicked );
			// 
			// lblEmail
			// 
			this.lblEmail.AutoSize = true;
			this.gridBagLayout.SetConstraints( this.lblEmail, new Syncfusion.Windows.Forms.Tools.GridBagConstraints( 0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets( 0, 0, 0, 0 ), 0, 0, false ) );
			this.lblEmail.Location = new System.Drawing.Point( 0, 18 );
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Size = new System.Drawing.Size( 35, 13 );
			this.lblEmail.TabIndex = 4;
			this.lblEmail.Text = "Email:";
			// 
			// lblPhone
			// 
			this.lblPhone.AutoSize = true;
			this.gridBagLayout.SetConstraints( this.lblPhone, new Syncfusion.Windows.Forms.Tools.GridBagConstraints( 0, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets( 0, 0, 0, 0 ), 0, 0, false ) );
			this.lblPhone.Location = new System.Drawing.Point( 0, 31 );
			this.lblPhone.Name = "lblPhone";
			this.lblPhone.Size = new System.Drawing.Size( 41, 13 );
			this.lblPhone.TabIndex = 5;
			this.lblPhone.Text = "Phone:";
			// 
			// lblUrl
			// 
			this.lblUrl.AutoSize = true;
			this.gridBagLayout.SetConstraints( this.lblUrl, new Syncfusion.Windows.Forms.Tools.GridBagConstraints( 0, 3, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets( 0, 0, 0, 0 ), 0, 0, false ) );
			this.lblUrl.Location = new System.Drawing.Point( 0, 44 );
			this.lblUrl.Name = "lblUrl";
			this.lblUrl.Size = new System.Drawing.Size( 49, 13 );
			this.lblUrl.TabIndex = 6;
			this.lblUrl.Text = "Website:";
			// 
			// McAssistanceInfoControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6, 13 );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.lblUrl );
			this.Controls.Add( this.lblPhone );
			this.Controls.Add( this.lblEmail );
			this.Controls.Add( this.Url_ );
			this.Controls.Add( this.Phone_ );
			this.Controls.Add( this.Email_ );
			this.Controls.Add( this.lblExplanation );
			this.Name = "McAssistanceInfoControl";
			this.Size = new System.Drawing.Size( 141, 62 );
			( (System.ComponentModel.ISupportInitialize)( this.gridBagLayout ) ).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		public McAssistanceInfoControl()
		{
			// The AssistanceInfo constructor chains here, so every label exists before it sets
			// texts or visibility.
			InitializeComponent();
			
			// Required init
			mailLauncher_ = new MailLauncher( TracerFactory.GetDefaultTracer(), true );
		}

		/// <summary>
		/// Create from assistance info
		/// </summary>
		public McAssistanceInfoControl( AssistanceInfo assistanceInfo ) : this()
		{
			if ( assistanceInfo == null )
			{
				throw new ArgumentNullException( "assistanceInfo" );
			}

			if ( null == assistanceInfo.ExplanationText )
			{
				throw new InvalidOperationException( "ExplanationText is null" );
			}

			// This check passes when any one value is non-null, and an empty string counts as set
			// here even though its row is hidden below.
			if ( (null == assistanceInfo.Email) && (null == assistanceInfo.Phone) && (null == assistanceInfo.Url) )
			{
				throw new InvalidOperationException( "one of the AssistanceInfo members must be set" );
			}

			// Setup explanation
			lblExplanation.Text = assistanceInfo.ExplanationText;

			// Setup email
			if ( string.IsNullOrEmpty( assistanceInfo.Email ) )
			{
				// The caption is hidden with its value so that no caption is left standing without
				// a value.
				Email_.Visible = false;
				lblEmail.Visible = false;
			}
			else
			{
				Email_.Visible = true;
				lblEmail.Visible = true;
				Email_.Text = assistanceInfo.Email;
				// This replaces the designer caption, such as "Email:", with the caption supplied
				// with the value.
				lblEmail.Text = assistanceInfo.EmailLabel;
			}

			// Setup phone
			if ( string.IsNullOrEmpty( assistanceInfo.Phone ) )
			{
				Phone_.Visible = false;
				lblPhone.Visible = false;
			}
			else
			{
				Phone_.Visible = true;
				lblPhone.Visible = true;
				Phone_.Text = assistanceInfo.Phone;
				lblPhone.Text = assistanceInfo.PhoneLabel;
			}

			// Setup URL
			if ( string.IsNullOrEmpty( assistanceInfo.Url ) )
			{
				Url_.Visible = false;
				lblUrl.Visible = false;
			}
			else
			{
				Url_.Visible = true;
				lblUrl.Visible = true;
				Url_.Text = assistanceInfo.Url;
				lblUrl.Text = assistanceInfo.UrlLabel;
			}
		}

		#region IProvideLayoutInformation Members

		[Browsable( true )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		public Size MinimumSize
		{
			get
			{
				// Example: a minimum layout width of 120 with near and far margins of 2 and 3
				// gives 125.
				int w = gridBagLayout.MinimumLayoutSize().Width + gridBagLayout.HorzFarMargin + gridBagLayout.HorzNearMargin;
				int h = gridBagLayout.MinimumLayoutSize().Height + gridBagLayout.TopMargin + gridBagLayout.BottomMargin;

				return new Size( w, h );
			}
		}

		[Browsable( true )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]

		public Size PreferredSize
		{
			get
			{
				// The same sum as MinimumSize, but built on the layout's preferred size.
				int w = gridBagLayout.PreferredLayoutSize().Width + gridBagLayout.HorzFarMargin + gridBagLayout.HorzNearMargin;
				int h = gridBagLayout.PreferredLayoutSize().Height + gridBagLayout.TopMargin + gridBagLayout.BottomMargin;

				return new Size( w, h );
			}
		}
		public string Id
		{
			get { return id_; }
			set { id_ = value;}
		}

		#endregion

		/// <summary>
		/// Access to the website link label
		/// </summary>
		public LinkLabel Url
		{
			get { return Url_; }
		}


		private void lblEmail_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			// Lauch mail program with destination
			mailLauncher_.SendEMail( Email_.Text, null, null );
			// The link is marked visited only after SendEMail returns without throwing.
			e.Link.Visited = true;
		}

		private void lblUrl_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			// Disposing releases this Process object only, and the started program keeps running.
			using( Process p = new Process() )
			{
				p.EnableRaisingEvents = false;
				p.StartInfo.FileName = Url_.Text;
				p.Start();
				e.Link.Visited = true;
			}
		}

		/// <summary>
		/// Event is raised when the control's size changes
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSizeChanged( EventArgs e )
		{
			// With AutoEllipsis, the cap below cuts long addresses. Example: a control width of
			// 141 minus a caption width of 49 leaves the link 92 pixels.
			base.OnSizeChanged( e );
			// Enforce ellipsis
			Url_.MaximumSize = new Size( Width - lblUrl.Width, Height );
		}
	}
}
