using System;
using System.Collections.Generic;
using Caltavex.Common.Cluster;
using Caltavex.Common.Policy;

namespace Caltavex.Common.InspectorEntities
{
	/// <summary>
	/// The agent's state as the service reports it to the tray over IPC: the overall protection
	/// status, each client's state keyed by client type, and the agent's connection facts.
	/// </summary>
	[Serializable]
	public class AgentState
	{
		private readonly Dictionary<string, IClientState> clientStates_ = new Dictionary<string, IClientState>();

		public ProtectionStatus ProtectionStatus { get; set; }

		public Dictionary<string, IClientState> ClientStates
		{
			get { return clientStates_; }
		}

		public DateTime? LastPolicyUpdate { get; set; }

		public DateTime? LastHandshakeWithServer { get; set; }

		public string ServerHostNames { get; set; }

		public SettingsPolicyProperties.TrayIconVisibility Visibility { get; set; }

		public string PolicyDistributionProvider { get; set; }

		public ClusterNode ClusterNodeInfo { get; set; }

		public string ComputerName { get; set; }

		public DirectoryProviders DirectoryProvider { get; set; }

		/// <summary>The length of the current suspension, in milliseconds.</summary>
		public long SuspensionDuration { get; set; }
	}
}
