/*
 * Shows, in a read-only box, the Exchange URL of a mobile cluster node and exposes that node's SSL
 * port. Init stores the node that both members read, so it must run first; Localize replaces the
 * designer label text with a resource string.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Caltavex.Common.Cluster;
using Caltavex.UI.Common;
using Caltavex.Utils.Config;
using Caltavex.Utils.Resources;

namespace Caltavex
{
	internal class MobileNodeInfo : System.Windows.Forms.UserControl, INodeInfoControl
	{
		private System.ComponentModel.IContainer components;

		private MobileClusterNode node_;
		private System.Windows.Forms.Label exchangeLabel_;
		private System.Windows.Forms.TextBox exchangeValue_;

		private enum Strings
		{
			ExchangeURL,
		}  // enum Strings
		
		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region InitializeComponent

		private void InitializeComponent()
		{
            this.exchangeLabel_ = new System.Windows.Forms.Label();
            this.exchangeValue_ = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // exchangeLabel_
            // 
            this.exchangeLabel_.AutoSize = true;
            this.exchangeLabel_.Location = new System.Drawing.Point(3, 3);
            this.exchangeLabel_.Margin = new System.Windows.Forms.Padding(3);
            this.exchangeLabel_.Name = "exchangeLabel_";
            this.exchangeLabel_.Size = new System.Drawing.Size(422, 13);
            this.exchangeLabel_.TabIndex = 0;
            this.exchangeLabel_.Text = "This Wave Gateway communicates with the following Exchange server:";
            // 
            // exchangeValue_
            // 
            this.exchangeValue_.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.exchangeValue_.Location = new System.Drawing.Point(3, 22);
            this.exchangeValue_.Name = "exchangeValue_";
            this.exchangeValue_.ReadOnly = true;
            this.exchangeValue_.Size = new System.Drawing.Size(437, 21);
            this.exchangeValue_.TabIndex = 1;
            // 
            // MobileNodeInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.exchangeValue_);
            this.Controls.Add(this.exchangeLabel_);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(443, 50);
            this.Name = "MobileNodeInfo";
            this.Size = new System.Drawing.Size(443, 50);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

		#region Constructor

		public MobileNodeInfo()
		{
			this.InitializeComponent();
		}

		public void Init(ClusterNode node, IConfiguration serverConfig)
		{
			// Throws InvalidCastException unless the node is a MobileClusterNode; serverConfig is
			// not used here.
			node_ = (MobileClusterNode)node;
			exchangeValue_.Text = node_.ExchangeURL;
		}


		public void Localize(System.Resources.ResourceManager resourceManager)
		{
			exchangeLabel_.Text = LocalizationUtils.GetString<Strings>( resourceManager, Strings.ExchangeURL );
		}
		public IEnumerable<int> SSLPorts
		{
			get
			{
				// Always a one-element sequence; before Init, node_ is null and this getter
				// throws.
				return new int[] { node_.SSLPort };
			}
		}
		#endregion
	}
}
