using System;
using System.Xml;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Cluster
{
	/// <summary>
	/// Class containing information about a given management node
	/// </summary>
	[Serializable]
	public class ManagementClusterNode : ClusterNode
	{
		#region PrivateClassMembers

		/// <summary>
		/// Single location holding all XML attributes related to the node
		/// </summary>
		private static class Attributes
		{
			public const string CONSOLE_SSL_PORT = "ConsoleSSLPort";
			public const string CONSOLE_HTTP_PORT = "ConsoleHTTPPort";
			public const string CLIENT_SSL_PORT = "ClientSSLPort";
			public const string CLIENT_HTTP_PORT = "ClientHTTPPort";
			public const string CERTIFICATE = "Certificate";
			public const string CERTIFICATE_THUMB_PRINT = "CertificateThumbPrint";
			public const string CONSOLE_INSTALLATION_URL = "ConsoleInstallationURL";
			public const string CONSOLE_APPLICATION_NAME = "ConsoleApplicationName";
			public const string CLIENT_APPLICATION_NAME = "ClientApplicationName";
		}

		#endregion

		#region PrivateFields
		/// <summary>
		/// The SSL port of the management console
		/// </summary>
		private readonly int consoleSSLPort_;
		/// <summary>
		/// The HTTP port of the management console
		/// </summary>
		private readonly int consoleHTTPPort_;
		/// <summary>
		/// The SSL port of the management server
		/// </summary>
		private readonly int clientSSLPort_;
		/// <summary>
		/// The HTTP port of the management server
		/// </summary>
		private readonly int clientHTTPPort_;
		/// <summary>
		/// The certificate used by the node
		/// </summary>
		private readonly string certificate_;
		/// <summary>
		/// The certificate thumbprint used by the node
		/// </summary>
		private readonly string certificateThumbPrint_;
		/// <summary>
		/// The web address of the installtion page for the console
		/// </summary>
		private readonly string consoleInstallationURL_;
		/// <summary>
		/// The name of the web application the console is running from
		/// </summary>
		private readonly string consoleApplicationName_;
		/// <summary>
		/// The name of the web application the management server is running from
		/// </summary>
		private readonly string clientApplicationName_;
		#endregion

		#region Constructors/Destructors

		/// <summary>
		/// Create a node instance without a given ID (id_ will be set to 0)
		/// </summary>
		/// <param name="name">Name of the node</param>
		/// <param name="consoleSSLPort">The SSL port of the management console</param>
		/// <param name="consoleHTTPPort">The HTTP port of the management console</param>
		/// <param name="clientSSLPort">The SSL port of the management server</param>
		/// <param name="clientHTTPPort">The HTTP port of the management server</param>
		/// <param name="certificate">The certificate used</param>
		/// <param name="certificateThumbPrint">The certificate thumbprint used</param>
		/// <param name="consoleInstallationURL">The web address of the management console installation page</param>
		/// <param name="consoleApplicationName">The name of the web application the console is running from</param>
		/// <param name="clientApplicationName">The name of the web application the management server is running from</param>
		/// <param name="ip">The IP address of the node</param>
		public ManagementClusterNode( string name, int consoleSSLPort,
			int consoleHTTPPort, int clientSSLPort, int clientHTTPPort,
			string certificate, string certificateThumbPrint,
			string consoleInstallationURL, string consoleApplicationName,
			string clientApplicationName, string ip )
			: base( name, ClusterNodeRole.Management, 0, 0, DateTime.Now, ip )
		{
			// Nodes built here always have ID and broadcast sequence 0 and take the current local
			// time as timestamp.
			consoleSSLPort_ = consoleSSLPort;
			consoleHTTPPort_ = consoleHTTPPort;
			clientSSLPort_ = clientSSLPort;
			clientHTTPPort_ = clientHTTPPort;
			certificate_ = certificate;
			certificateThumbPrint_ = certificateThumbPrint;
			consoleInstallationURL_ = consoleInstallationURL;
			consoleApplicationName_ = consoleApplicationName;
			clientApplicationName_ = clientApplicationName;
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
		public ManagementClusterNode( String name, int id, long broadcastSeqID, 
			DateTime timeStamp, XmlNode xmlInit ) : 
			base( name, ClusterNodeRole.Management, id, broadcastSeqID, 
			timeStamp, xmlInit )
		{
			// All four ports and the three application attributes are required; a missing one
			// throws, and a non-numeric port makes Convert.ToInt32 throw FormatException.
			consoleSSLPort_ = Convert.ToInt32( xmlInit.Attributes[ 
				Attributes.CONSOLE_SSL_PORT ].Value );
			consoleHTTPPort_ = Convert.ToInt32( xmlInit.Attributes[
				Attributes.CONSOLE_HTTP_PORT ].Value );
			clientSSLPort_ = Convert.ToInt32( xmlInit.Attributes[
				Attributes.CLIENT_SSL_PORT ].Value );
			clientHTTPPort_ = Convert.ToInt32( xmlInit.Attributes[
				Attributes.CLIENT_HTTP_PORT ].Value );
			consoleInstallationURL_ = xmlInit.Attributes[ 
				Attributes.CONSOLE_INSTALLATION_URL ].Value;
			consoleApplicationName_ = xmlInit.Attributes[
				Attributes.CONSOLE_APPLICATION_NAME ].Value;
			clientApplicationName_ = xmlInit.Attributes[
				Attributes.CLIENT_APPLICATION_NAME ].Value;
			
			// The certificate is optional; without it the thumbprint is ignored even if present,
			// so both stay null together.
			XmlAttribute certAttribute = 
				xmlInit.Attributes[ Attributes.CERTIFICATE ];
			if( certAttribute == null )
			{
				certificateThumbPrint_ = null;
				certificate_ = null;
			}
			else
			{
				certificate_ = certAttribute.Value;
				
				// "CertificateThumbPrint" may not be defined, if supporting
				// versions 4.2
				XmlAttribute certThumbPrintAttribute = 
					xmlInit.Attributes[ Attributes.CERTIFICATE_THUMB_PRINT ];
				// A certificate may arrive without a thumbprint, leaving the thumbprint null while
				// the certificate is set.
				certificateThumbPrint_ = certThumbPrintAttribute != null
				                       	? certThumbPrintAttribute.Value : null;
			}
		}
		
		#endregion

		#region Public members
		
		/// <summary>
		/// The SSL port of the management console
		/// </summary>
		public int ConsoleSSLPort
		{
			get
			{
				return consoleSSLPort_;
			}
		}
		
		/// <summary>
		/// The HTTP port of the management console
		/// </summary>
		public int ConsoleHTTPPort
		{
			get
			{
				return consoleHTTPPort_;
			}
		}
		
		/// <summary>
		/// The SSL port of the management server
		/// </summary>
		public int ClientSSLPort
		{
			get
			{
				return clientSSLPort_;
			}
		}

		/// <summary>
		/// The HTTP port of the management server
		/// </summary>
		public int ClientHTTPPort
		{
			get
			{
				return clientHTTPPort_;
			}
		}
		
		/// <summary>
		/// The certificate used for the SSL-encrypted communication with
		/// the node
		/// </summary>
		public string Certificate
		{
			get
			{
				return certificate_;
			}
		}
		
		/// <summary>
		/// The certificate thumbprint "printed" on the console
		/// </summary>
		public string CertificateThumbPrint
		{
			get
			{
				return certificateThumbPrint_;
			}
		}
		
		/// <summary>
		/// Gets the web address of the installation page for the management console
		/// </summary>
		public string ConsoleInstallationURL
		{
			get
			{
				return consoleInstallationURL_;
			}
		}

		/// <summary>
		/// Gets the name of the web application the management console is running from
		/// </summary>
		public string ConsoleApplicationName
		{
			get
			{
				return consoleApplicationName_;
			}
		}

		/// <summary>
		/// Gets the name of the web application the management server is running from
		/// </summary>
		public string ClientApplicationName
		{
			get
			{
				return clientApplicationName_;
			}
		}
		/// <summary>
		/// Compose a URL addressing the node's management console
		/// </summary>
		/// <param name="isSSL">SSL or not</param>
		/// <param name="isIP">IP or DNS name</param>
		/// <returns>The URL</returns>
		public String GetConsoleURL( bool isSSL, bool isIP )
		{
			return String.Format( "{0}{1}:{2}/{3}", GetUrlPrefix_( isSSL ),
				isIP ? ip_ : name_, isSSL ? consoleSSLPort_ : 
				consoleHTTPPort_, consoleApplicationName_ );
		}

		/// <summary>
		/// Compose a URL addressing the node's management server
		/// </summary>
		/// <param name="isSSL">SSL or not</param>
		/// <param name="isIP">IP or DNS name</param>
		/// <returns>The URL</returns>
		public String GetClientURL( bool isSSL, bool isIP )
		{
			return String.Format( "{0}{1}:{2}/{3}", GetUrlPrefix_( isSSL ),
				isIP ? ip_ : name_, isSSL ? clientSSLPort_ : 
				clientHTTPPort_, clientApplicationName_ );
		}

		/// <summary>
		/// Compare the given instance to this instance of the same role.
		/// </summary>
		/// <param name="obj">The instance to be compared to this instance</param>
		/// <returns>True if equals otherwise false</returns>
		public override bool CompareInfoTo( ClusterNode obj )
		{
			// The base check throws on null, so a null argument never reaches the type test below.
			if( !base.CompareInfoTo( obj ) )
			{
				return false;
			}
		
			// A node of another concrete type never compares equal, even with the same IP.
			ManagementClusterNode commObj = obj as ManagementClusterNode;
			if( commObj == null )
			{
				return false;
			}

			// Strings compare by value with ==, so two null certificates count as equal.
			return ( consoleSSLPort_ == commObj.consoleSSLPort_ &&
				consoleHTTPPort_ == commObj.consoleHTTPPort_ &&
				clientSSLPort_ == commObj.clientSSLPort_ &&
				clientHTTPPort_ == commObj.clientHTTPPort_ &&
				certificate_ == commObj.certificate_ &&
				certificateThumbPrint_ == commObj.certificateThumbPrint_ &&
				consoleInstallationURL_ == commObj.consoleInstallationURL_ &&
				consoleApplicationName_ == commObj.consoleApplicationName_ &&
				clientApplicationName_ == commObj.clientApplicationName_ );
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Serialize the node into a given Xml element
		/// </summary>
		/// <param name="config">The Xml element wherein the
		/// object should be serialized into
		/// </param>
		protected override void ToXml_( XmlElement config )
		{
			// Null certificate fields are omitted rather than written empty, matching the reader's
			// treatment of a missing attribute as null.
			if( certificate_ != null )
			{
				XmlUtils.SetAttributeValue( config, Attributes.CERTIFICATE,
				                           certificate_, false );
			}

			if( certificateThumbPrint_ != null )
			{
				XmlUtils.SetAttributeValue( config,
				                           Attributes.CERTIFICATE_THUMB_PRINT,
				                           certificateThumbPrint_, false );
			}

			XmlUtils.SetAttributeValue( config, Attributes.CLIENT_APPLICATION_NAME,
				clientApplicationName_, false );
			XmlUtils.SetAttributeValue( config, Attributes.CLIENT_HTTP_PORT,
				clientHTTPPort_.ToString(), false );
			XmlUtils.SetAttributeValue( config, Attributes.CLIENT_SSL_PORT,
				clientSSLPort_.ToString(), false );
			XmlUtils.SetAttributeValue( config, Attributes.CONSOLE_APPLICATION_NAME,
				consoleApplicationName_, false );
			XmlUtils.SetAttributeValue( config, Attributes.CONSOLE_HTTP_PORT,
				consoleHTTPPort_.ToString(), false );
			XmlUtils.SetAttributeValue( config, Attributes.CONSOLE_INSTALLATION_URL,
				consoleInstallationURL_, false );
			XmlUtils.SetAttributeValue( config, Attributes.CONSOLE_SSL_PORT,
				consoleSSLPort_.ToString(), false );
		}

		/// <summary>
		/// Compose the URL prefix
		/// </summary>
		/// <param name="isSSL">SSL or not</param>
		/// <returns>The prefix</returns>
		private static string GetUrlPrefix_( bool isSSL )
		{
			return isSSL ? "https://" : "http://";
		}

		#endregion
	}
}
