/*
 * Policy body for the "$$$agentprotector" feature that adds only its feature name, body version
 * and cloning on top of BasePolicyBody's constructors.
 */
using System;

namespace Caltavex.Common.Policy.Inspector
{
	[Serializable()]
	public class ProtectorAgentPolicyBody : BasePolicyBody
	{
		public ProtectorAgentPolicyBody()
		{
		}

		public ProtectorAgentPolicyBody(string bodyString)
			: base(bodyString)
		{
		}

		public ProtectorAgentPolicyBody(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
            : base(info, ctxt)
		{
		}

		/// <summary>
		/// Makes the copy by passing this body's ToString text to the string constructor.
		/// </summary>
		public override BasePolicyBody Clone() { return new ProtectorAgentPolicyBody(this.ToString()); }
		public override string FeatureName { get { return "$$$agentprotector"; } }
		public override int BodyVersion { get { return Version; } }
		public static readonly int Version = 1;
	}
}
