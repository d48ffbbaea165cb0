using System;
using Caltavex.Common.Cluster;
using System.Resources;
using System.Collections.Generic;
using Caltavex.Utils.Config;

namespace Caltavex
{
	/// <summary>
	/// Interface that should be implemented by all content controls
	/// </summary>
	internal interface INodeInfoControl
	{
		/// <summary>
		/// Init takes the node and the server configuration; Localize applies the strings from the
		/// given resource manager.
		/// </summary>
		void Init(Caltavex.Common.Cluster.ClusterNode node, IConfiguration serverConfig);
		void Localize(ResourceManager resourceManager);
		IEnumerable<Int32> SSLPorts { get; }
	}
}
