using System;
using System.Xml;
using Caltavex.Utils.Xml;
using Caltavex.Common.InspectorEntities;

namespace Caltavex.Common.Cluster
{
	/// <summary>
	/// Class containing information about a given mobile node
	/// </summary>
	[Serializable]
	public partial class MobileClusterNode : ClusterNode
	{
		public enum AgentState
		{
			Running,
			Maintenance,
		}
		
		#region Constructors/Destructors
		/// <summary>
		/// Uses a null IP; GetInfo then passes that null to the IP attribute.
		/// </summary>
		public MobileClusterNode()
			: base( CurrentMachineName, ClusterNodeRole.Mobile, 0, 0, DateTime.Now, (string)null )
		{
		}


		/// <summary>
		/// Construct a node
		/// </summary>
		/// <param name="name">Name of the node</param>
		/// <param name="id">The ID of the node</param>
		/// <param name="broadcastSeqID">
		/// The broadcast sequence ID of the node
		/// </param>
		/// <param name="timeStamp">
		/// The timestamp of the last broadcast received</param>
		/// <param name="xmlInit">An XML element to initialize
		/// class members from</param>
		public MobileClusterNode( String name, int id, long broadcastSeqID, 
			DateTime timeStamp, XmlNode xmlInit ) : 
			base( name, ClusterNodeRole.Mobile, id, broadcastSeqID, timeStamp, xmlInit )
		{				
			XmlAttribute attr = xmlInit.Attributes[ 
				Attributes.AGENT_STATE ];
			// A missing AgentState attribute leaves the state unknown (null) rather than a
			// default.
			agentStatus = null;
			if ( attr != null )
			{
				agentStatus = ( AgentState )Enum.Parse( typeof( AgentState ), attr.Value );
			}
		}

		/// <summary>
		/// Creates a mobile cluster node.
		/// </summary>
		/// <param name="name">Name of the node</param>
		/// <param name="timeStamp">
		/// The timestamp of the last broadcast received</param>
		/// <param name="agentState">The current agent state</param>
		/// <param name="ip">The IP address of the node</param>
		public MobileClusterNode( String name, DateTime timeStamp, String agentState, string ip)
			: base( name, ClusterNodeRole.Mobile, 0, 0, timeStamp, ip )
		{
			string agentStateValue = agentState;
			if ( null != agentStateValue )
			{
				// Hyphens are stripped and case is ignored, so "Main-tenance" maps to Maintenance;
				// any other unknown text throws.
				agentStateValue = agentStateValue.Replace( "-", "" );
				agentStatus = ( AgentState ) Enum.Parse( typeof( AgentState ), agentStateValue, true );
			}
		}
		#endregion

		public bool UpdateInfo( MobileClusterNode node )
		{
			// Only a strictly newer broadcast updates the state; equal or older ones are ignored
			// and return false. A null node throws.
			if( BroadcastSeqID < node.BroadcastSeqID )
			{
				agentStatus = node.agentStatus;
				
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Gets the current agent state
		/// </summary>
		public AgentState? CurrentAgentState
		{
			get
			{
				return agentStatus;
			}
		}

		/// <summary>
		/// Serialize the node into a given Xml element
		/// </summary>
		/// <param name="config">The Xml element wherein the
		/// object should be serialized into
		/// </param>
		protected override void ToXml_( XmlElement config )
		{
			if ( null != agentStatus )
			{
				XmlUtils.SetAttributeValue( config, Attributes.AGENT_STATE,
				                           agentStatus.Value.ToString() );
			}
		}

		#region PrivateClassMembers

		/// <summary>
		/// Single location holding all XML attributes related to the node
		/// </summary>
		private static class Attributes
		{
			public const string AGENT_STATE = "AgentState";
		}

		#endregion

		private AgentState? agentStatus;

	}
}
