using System;
using System.Xml;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Cluster
{
	/// <summary>
	/// Base class for objects containing information about a given
	/// node in the Caltavex Protector environment.
	/// Inheritors must ensure the used names of nodes are unique,
	/// while the ID must be unique among nodes with the same Role.
	/// </summary>
	[Serializable]
	public abstract class ClusterNode
	{
		/// <summary>
		/// The XML version number currently supported by the class
		/// </summary>
		private const string VERSION = "2";

		#region Private members

		/// <summary>
		/// Name of the node, must be unique within the cluster
		/// </summary>
		protected readonly string name_;
		/// <summary>
		/// The role of the node
		/// </summary>
		protected readonly ClusterNodeRole role_;
		/// <summary>
		/// ID of the node, must be unique among nodes of the
		/// same role
		/// </summary>
		private readonly int id_;
		/// <summary>
		/// A sequence ID of the broadcast, used pretty much
		/// everywhere but mainly for concurrency barriers
		/// locking the nodesCollection_ in the ClusterManager
		/// class
		/// </summary>
		private readonly long broadcastSeqID_;
		/// <summary>
		/// Timestamp of the last broadcast received
		/// </summary>
		private readonly DateTime timeStamp_;
		/// <summary>
		/// IP address of the node
		/// </summary>
		protected readonly string ip_;

		#endregion

		/// <summary>
		/// Serialize the node into a given Xml element
		/// </summary>
		/// <param name="config">The Xml element wherein the
		/// object should be serialized into
		/// </param>
		protected abstract void ToXml_( XmlElement config );

		#region Public members
		
		/// <summary>
		/// Create a concrete node instance of a given role
		/// based on a descriptive XML node
		/// </summary>
		/// <param name="name">Name of the node</param>
		/// <param name="role">The role of the node</param>
		/// <param name="id">The ID of the node</param>
		/// <param name="broadcastSeqID">
		/// The broadcast sequence ID of the node
		/// </param>
		/// <param name="timeStamp">
		/// The timestamp of the last broadcast received
		/// </param>
		/// <param name="additionalInfo">
		/// A string which describes the node in XML-text format 
		/// </param>
		/// <returns>A concrete node instance</returns>
		public static ClusterNode Create( string name, ClusterNodeRole role, 
			int id, long broadcastSeqID, DateTime timeStamp, String additionalInfo )
		{
			// The text is parsed before the role is checked, so malformed XML fails here even for
			// an unsupported role.
			XmlDocument doc = XmlUtils.LoadXml( additionalInfo, true );
			switch( role )
			{
				case ClusterNodeRole.Management:
					return new ManagementClusterNode( name, id, broadcastSeqID, 
						timeStamp, doc.DocumentElement );
				case ClusterNodeRole.Mobile:
					return new MobileClusterNode( name, id, broadcastSeqID, 
						timeStamp, doc.DocumentElement );
				// Only Management and Mobile have concrete classes; any other role is rejected
				// rather than returned as null.
				default:
					throw new ArgumentException( 
						string.Format( "Invalid role: {0}", role.ToString() ) );
			}
		}
		
		/// <summary>
		/// Serialize the node into an XML document element
		/// and return the document's outer Xml
		/// </summary>
		/// <returns>The defined document's outer XML</returns>
		public String GetInfo()
		{
			// The root carries the version and IP written here, and the subclass appends its own
			// attributes to the same element.
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement(
				CommonAttributes.ROOT_NODE );
			doc.AppendChild( root );

			XmlUtils.SetAttributeValue( root, 
				CommonAttributes.XML_VERSION, VERSION, false );
			XmlUtils.SetAttributeValue( root, CommonAttributes.IP, ip_, false );

			// Runs after the common attributes are set, so a subclass could overwrite them by
			// using the same attribute names.
			ToXml_( root );

			return XmlUtils.ToString( root, true );
		}

		/// <summary>
		/// Compare the given instance to this instance of the same role.
		/// </summary>
		/// <param name="obj">The instance to be compared to this instance</param>
		/// <returns>True if equals otherwise false</returns>
		public virtual Boolean CompareInfoTo( ClusterNode obj )
		{
			if( obj == null )
			{
				throw new ArgumentException( "The given object is null" );
			}
			// Only the IP is compared here; subclasses extend this with their own fields.
			return ( ip_ == obj.IP );
		}

		/// <summary>
		/// Compare the given concrete instance to this instance of the
		/// same role.
		/// </summary>
		/// <param name="obj">The instance to be compared to this instance</param>
		/// <returns>True if equals otherwise false</returns>
		public Boolean CompareTo( ClusterNode obj )
		{
			if( obj == null )
			{
				throw new ArgumentException( "The given object is null" );
			}
			// Timestamp is left out, so two snapshots differing only in receive time compare
			// equal, while a changed broadcast sequence ID makes them differ.
			return ( name_ == obj.name_ &&
				role_ == obj.role_ &&
				id_ == obj.id_ &&
				broadcastSeqID_ == obj.broadcastSeqID_ &&
				CompareInfoTo( obj ) );
		}

		/// <summary>
		/// Name of the node
		/// </summary>
		public string Name
		{
			get
			{
				return name_;
			}
		}
		
		/// <summary>
		/// The role of the node
		/// </summary>
		public ClusterNodeRole Role
		{
			get
			{
				return role_;
			}
		}

		/// <summary>
		/// The ID of the node
		/// </summary>
		public int ID
		{
			get
			{
				return id_;
			}
		}

		/// <summary>
		/// The broadcast sequence ID of the node
		/// </summary>
		public long BroadcastSeqID
		{
			get
			{
				return broadcastSeqID_;
			}
		}
		
		/// <summary>
		/// The IP address of the node
		/// </summary>
		public string IP
		{
			get
			{
				return ip_;
			}
		}

		/// <summary>
		/// Timestamp of the last broadcast received for this node
		/// </summary>
		public DateTime Timestamp
		{
			get
			{
				return timeStamp_;
			}
		}

		#endregion

		#region Constructors/Destructors

		/// <summary>
		/// Construct a node
		/// </summary>
		/// <param name="name">Name of the node</param>
		/// <param name="nodeRole">The role of the node</param>
		/// <param name="id">The ID of the node</param>
		/// <param name="broadcastSeqID">
		/// The broadcast sequence ID of the node
		/// </param>
		/// <param name="timeStamp">
		/// The timestamp of the last broadcast received</param>
		/// <param name="xmlInit">An XML element to initialize
		/// class members from</param>
		protected ClusterNode( string name, ClusterNodeRole nodeRole, 
			int id, long broadcastSeqID, DateTime timeStamp, XmlNode xmlInit )
		{
			name_ = name;
			role_ = nodeRole;
			id_ = id;
			broadcastSeqID_ = broadcastSeqID;
			timeStamp_ = timeStamp;

			// The IP attribute is required: if it is absent, the indexer yields null and this line
			// throws.
			ip_ = xmlInit.Attributes[ CommonAttributes.IP ].Value;
		}

		/// <summary>
		/// Construct a node
		/// </summary>
		/// <param name="name">Name of the node</param>
		/// <param name="nodeRole">The role of the node</param>
		/// <param name="id">The ID of the node</param>
		/// <param name="broadcastSeqID">
		/// The broadcast sequence ID of the node</param>
		/// <param name="timeStamp">
		/// The timestamp of the last broadcast received</param>
		/// <param name="ip">The IP address of the node</param>
		protected ClusterNode( string name, ClusterNodeRole nodeRole,
		                      int id, long broadcastSeqID, DateTime timeStamp, string ip  )
		{
			// Used for nodes built locally rather than read from XML; ip may be null here, and
			// GetInfo then writes it as given.
			this.name_ = name;
			this.role_ = nodeRole;
			this.id_ = id;
			this.broadcastSeqID_ = broadcastSeqID;
			this.timeStamp_ = timeStamp;
			this.ip_ = ip;
		}
		
		#endregion

		#region CommonAttributes class

		/// <summary>
		/// Single location holding all XML attributes related to a single node
		/// </summary>
		protected class CommonAttributes
		{
			/// <summary>
			/// These names must match what the XML constructor reads, or stored node info cannot be
			/// loaded back.
			/// </summary>
			public const string ROOT_NODE = "ClusterNode";
			public const string XML_VERSION = "XmlVersion";
			public const string IP = "IP";
		}

		#endregion
	}
}
