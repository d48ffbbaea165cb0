/*
 * Exception for a cluster node that could not be found, carrying the requested server name and
 * node role. The serialization constructor and GetObjectData exchange both fields under the same
 * two key names, so the fields survive serialization alongside the base exception data.
 */
using System;
using System.Runtime.Serialization;

namespace Caltavex.Common.Cluster{
    /// <summary>
    /// Exception that is thrown when a the required node is not available in the cluster
    /// </summary>
    [Serializable]
    public class NodeNotFoundException:System.ApplicationException{
        private readonly ClusterNodeRole serverRole_;
        private readonly string serverName_=String.Empty;

        /// <summary>
        /// These key names are shared by GetObjectData and the serialization constructor, so both
        /// must change together or serialized data stops reading back.
        /// </summary>
        private const string SERVER_NAME = "ServerName";
        private const string SERVER_ROLE = "ServerRole";
        
        public NodeNotFoundException(string serverName,ClusterNodeRole serverRole,string message):base(message){
            serverName_=serverName;
            serverRole_=serverRole;
        }
        

#region ISerializable impl
        public NodeNotFoundException(SerializationInfo info,StreamingContext context):base(info,context)

        {
            serverName_=(string)info.GetValue(SERVER_NAME,typeof(string));
            serverRole_=(ClusterNodeRole)info.GetValue(SERVER_ROLE,typeof(ClusterNodeRole));
        }
        
        public override void GetObjectData ( SerializationInfo info, StreamingContext context )
        {
            // Base data is written first so the message and other exception state travel with the
            // two added fields.
            base.GetObjectData(info,context);
            info.AddValue(SERVER_NAME,serverName_);
            info.AddValue(SERVER_ROLE,serverRole_);
        }
#endregion        

#region Accessors        
        public string ServerName{
           get{ 
               return serverName_;
           }
        }
        public ClusterNodeRole ServerRole{
            get{
                return serverRole_;
            }
        }
#endregion
    }
}
