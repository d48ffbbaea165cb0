/*
 * Shows a management cluster node's web service addresses as clickable links and its console
 * installation URL in a read-only text box. Init fills every link from a base URL derived from the
 * node and server configuration, and must run before SSLPorts is read, because both use the stored
 * node. Localize swaps the designer texts for resource strings, and a click on any link opens its
 * text through the shared click handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Caltavex.Common;
using Caltavex.Common.Cluster;

using Caltavex.Utils.Resources;
using Caltavex.Utils.Config;

using Caltavex.UI.Common.Controls.Layout;

using Syncfusion.Windows.Forms.Tools;

namespace Caltavex
{
    public partial class ManagementNodeInfo : UserControl, INodeInfoControl
    {
        /// <summary>
        /// Localize passes each member to LocalizationUtils.GetString to fetch the text of one
        /// label.
        /// </summary>
        private enum Strings
        {
            Title,
            Authentication,
            Logs,
            OTP,
            Policy,
            Secret,
            InstallURL
        }

        private static readonly Regex HTTP_PREFIX_REGEX = new Regex(@"https?\:\/\/", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private ManagementClusterNode node_ = null;

        public ManagementNodeInfo()
        {
            InitializeComponent();

            // All five links share one handler, which reads the address from the clicked link's
            // Text.
            this.authURL_.LinkClicked += OnURLClicked_;
            this.logsURL_.LinkClicked += OnURLClicked_;
            this.otpURL_.LinkClicked += OnURLClicked_;
            this.policyURL_.LinkClicked += OnURLClicked_;
            this.secretURL_.LinkClicked += OnURLClicked_;
        }

        public void Init(ClusterNode node, IConfiguration serverConfig)
        {
            // A node name matching this configured pattern passes false as GetClientURL's second
            // argument; a name that does not match passes true.
            Regex notLocalHostRegex = new Regex(Convert.ToString(serverConfig["supportedHostNamesPattern"]));

            // The cast throws InvalidCastException when the node is not a ManagementClusterNode.
            this.node_ = (ManagementClusterNode)node;

            string baseURL = this.node_.GetClientURL(true, !notLocalHostRegex.IsMatch(this.node_.Name));

            // Each link shows the base URL, a slash, then the service path; base "B" and path "P"
            // give "B/P".
            this.authURL_.Text   = string.Format("{0}/{1}", baseURL, CommonConstants.AuthenticationWebServiceUri);
            this.logsURL_.Text   = string.Format("{0}/{1}", baseURL, CommonConstants.EventSinkWebServiceUri);
            this.otpURL_.Text    = string.Format("{0}/{1}", baseURL, CommonConstants.InitOTPWebServiceUri);
            this.policyURL_.Text = string.Format("{0}/{1}", baseURL, CommonConstants.PolicyWebServiceUri);
            this.secretURL_.Text = string.Format("{0}/{1}", baseURL, CommonConstants.SecretWebServiceUri);

            this.installURLValue_.TextBoxArea.Text = node_.ConsoleInstallationURL;
        }

        public void Localize(ResourceManager resourceManager)
        {
            this.titleLabel_.Text        = LocalizationUtils.GetString<Strings>(resourceManager, Strings.Title);
            this.authLabel_.Text         = LocalizationUtils.GetString<Strings>(resourceManager, Strings.Authentication);
            this.logsLabel_.Text         = LocalizationUtils.GetString<Strings>(resourceManager, Strings.Logs);
            this.otpLabel_.Text          = LocalizationUtils.GetString<Strings>(resourceManager, Strings.OTP);
            this.policyLabel_.Text       = LocalizationUtils.GetString<Strings>(resourceManager, Strings.Policy);
            this.secretLabel_.Text       = LocalizationUtils.GetString<Strings>(resourceManager, Strings.Secret);
            this.installURLLabel_.Text   = LocalizationUtils.GetString<Strings>(resourceManager, Strings.InstallURL);
        }

        public IEnumerable<int> SSLPorts
        {
            get
            {
                // Equal ports are reported once: 443 and 443 give {443}, while 443 and 8443 give
                // {443, 8443}.
                if (node_.ConsoleSSLPort == node_.ClientSSLPort)
                {
                    return new int[] { node_.ConsoleSSLPort };
                }
                else
                {
                    return new int[] { node_.ConsoleSSLPort, node_.ClientSSLPort };
                }
            }
        }

        private void OnURLClicked_(object sender, EventArgs eventArgs)
        {
            LayoutLinkLabel sourceLink = (LayoutLinkLabel)sender;

            // Text without an http or https prefix, such as the designer placeholder before Init,
            // is ignored, so only web addresses reach Process.Start.
            if (!HTTP_PREFIX_REGEX.IsMatch(sourceLink.Text))
            {
                return;
            }
                
            Process.Start(sourceLink.Text);
        }
    }
}
