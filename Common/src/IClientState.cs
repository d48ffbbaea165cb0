/*
 * Defines a read-only view of a client: its type name, its protection state and the list of
 * policies in effect for it.
 */
using System.Collections.Generic;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Domain;
using Caltavex.Common.InspectorEntities;

namespace Caltavex
{
	public interface IClientState
	{
		string ClientType { get; }
		ProtectionStatus ClientState { get; }

		List<EffectivePolicyInfo> EffectivePolicies { get; }
	}
}
