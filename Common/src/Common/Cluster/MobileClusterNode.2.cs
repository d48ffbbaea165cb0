using System;
using System.Xml;
using Caltavex.Utils.Xml;
namespace Caltavex.Common.Cluster
{
  /// <summary>
  /// Inner class holding information regarding an SC node.
  /// </summary>
  [Serializable]
  public class MobileClusterNode : ClusterNode
  {
    /// <summary>
    /// Both fields are written to XML by ToXml_ and read back by the XML constructor, so any new
    /// field must be added to both places.
    /// </summary>
    string exchangeURL_;
    int    sslPort_;

    /// <summary>
    /// Constructor for creating a service run-time object.
    /// </summary>
    /// <param name="ip">Node's IP address</param>
    /// <param name="name">Node name.</param>
    /// <param name="exchangeURL">Exchange URL as dictated by the cluster service.</param>
    /// <param name="sslPort">The msn/b port to use as configured by the cluster service.</param>
    public MobileClusterNode(string name, string ip, string exchangeURL, int sslPort)
      : base(name, ClusterNodeRole.Mobile, 0, 0, DateTime.Now, ip)
    {
      exchangeURL_ = exchangeURL;
      sslPort_     = sslPort;
    }

    /// <summary>
    /// Copy constructor for DAL object reconstruction.
    /// </summary>
    /// <param name="name">Node name.</param>
    /// <param name="id">Node's connection ID</param>
    /// <param name="broadcastSeqID">The node's multicast sequence ID.</param>
    /// <param name="timeStamp">Node's Heartbeat time-stamp</param>
    /// <param name="xmlInit">An XML element initializer</param>
    public MobileClusterNode(string name, int id, long broadcastSeqID, DateTime timeStamp, XmlNode xmlInit)
      : base(name, ClusterNodeRole.Mobile, id, broadcastSeqID, timeStamp, xmlInit)
    {
      // Both attributes must be present in the XML; a missing one gives a null attribute here, and
      // a non-numeric port makes Convert.ToInt32 throw.
      exchangeURL_ = xmlInit.Attributes[Attributes.EXCHANGE_URL].Value;
      sslPort_     = Convert.ToInt32(xmlInit.Attributes[Attributes.SSL_PORT].Value);
    }

    #region Properties

    /// <summary>
    /// Exchange URL that nodes use to communicate with this node.
    /// </summary>
    public string ExchangeURL
    {
      get
      {
        return exchangeURL_;
      }
      set
      {
        exchangeURL_ = value;
      }
    }

    public int SSLPort
    {
      get
      {
        return sslPort_;
      }
      set
      {
        sslPort_ = value;
      }
    }

    #endregion Properties

    #region // Public Methods //

    /// <summary>
    /// Check if given parameter is of the same value as this ClusterNode object
    /// </summary>
    /// <param name="obj">ClusterNode object to compare</param>
    /// <returns>True if it's the same object, false otherwise</returns>
    public override bool CompareInfoTo(ClusterNode obj)
    {
      // Base fields are compared first, so a node that differs there is unequal even if its URL
      // and port match.
      if (!base.CompareInfoTo(obj))
        return false;

      MobileClusterNode objToCompare = obj as MobileClusterNode;

      // A plain ClusterNode or another subclass never matches a mobile node, even when the base
      // fields are equal.
      return (objToCompare != null                     &&
              exchangeURL_ == objToCompare.exchangeURL_ &&
              sslPort_     == objToCompare.sslPort_);
    }

    #endregion

    #region // Protected Methods //

    /// <summary>
    /// Writes only the mobile-specific attributes; the attribute names must match the ones the XML
    /// constructor reads.
    /// </summary>
    protected override void ToXml_(XmlElement config)
    {
      XmlUtils.SetAttributeValue(config, Attributes.EXCHANGE_URL, exchangeURL_,       false);
      XmlUtils.SetAttributeValue(config, Attributes.SSL_PORT,     sslPort_.ToString(), false);
    }

    #endregion

    #region Nested XML class

    private static class Attributes
    {
      public const string EXCHANGE_URL = "ExchangeURL";
      public const string SSL_PORT     = "SSLPort";
    }

    #endregion Nested XML class
  }
}
