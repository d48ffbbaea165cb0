/*
 * Holds a client's type name, its protection status and its effective policies for IClientState,
 * and is serializable. The type is fixed at construction. The status and the policy list can be
 * replaced, and the setter accepts any list, including null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Caltavex.Utils.Xml;

using Caltavex.Common.InspectorEntities;

namespace Caltavex
{
	[Serializable]
	public class DefaultContollerState : IClientState
	{
		private ProtectionStatus controllerState_;
		private string controllerType_;
		private List< Common.Agent.Interfaces.EffectivePolicyInfo > effectivePolicies_;

		public DefaultContollerState( String controllerType, ProtectionStatus controllerState )
		{
			this.controllerType_ = controllerType;
			this.controllerState_ = controllerState;
			// The list starts empty so callers can add policies before any list is assigned.
			this.effectivePolicies_ = new List< Common.Agent.Interfaces.EffectivePolicyInfo >();
		}
		#region IClientState members

		public string ClientType
		{
			get
			{
				return this.controllerType_;
			}
		}

		public ProtectionStatus ClientState
		{
			get
			{
				return this.controllerState_;
			}
			set
			{
				this.controllerState_ = value;
			}
		}


		#region IClientState Members

		public List<Caltavex.Common.Agent.Interfaces.EffectivePolicyInfo> EffectivePolicies
		{
			get
			{
				return effectivePolicies_;
			}
			set
			{
				effectivePolicies_ = value;
			}
		}
		#endregion

		#endregion

	}
}
