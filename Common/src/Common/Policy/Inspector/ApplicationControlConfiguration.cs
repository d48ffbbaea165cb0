using System;
using System.Xml;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using System.Security.Principal;
using Caltavex.Common;
using System.Collections.Generic;
using Caltavex.Utils.OS.WinOS;

namespace Caltavex.Common.Policy.Inspector
{
	/// <summary>
	/// Base configuration with environment variables expanded once at load, plus a per-user copy
	/// made on first use with special-folder tokens replaced.
	/// </summary>
	public class ApplicationControlConfiguration
	{
		/// <summary>
		/// Defines strings that may appear in an ApplicationControlConfig that are replaced by values
		/// when the configuration is loaded
		/// </summary>
		public const string FolderIdentifier = "%";
		public const string RelativePathIdentifier = "%RelativeDir%";

		public static class ConfigItems
		{
			public const string AppControlConfig = "AppControlConfig";
			public const string AppControlConfigString_3_4_3 = "AppControlConfig_3_4_3";
		}

		private static class Xml
		{
			public const string ApplicationsConfigurationTag = "ApplicationsConfiguration";

			public const string ApplicationTag = "Application";
			public const string ApplicationIdAttr = "id";
			public const string ApplicationTypeAttr = "type";

			public const string ChannelsConfigurationTag = "ChannelsConfiguration";
			public const string ChannelsConfigurationDefaultActionAttr = "defaultAction";

			public const string ChannelTag = "channel";
			public const string ChannelNameAttr = "name";
			public const string ChannelActionAttr = "action";

			public const string FilePermissionsTag = "FilePermissions";
			public const string FilePermissionTag = "FilePermission";
			public const string FilePathAttr = "path";
		}

		private XmlDocument baseDoc_;

		private Tracer tracer_;

		private KnownFoldersCache knownFoldersCache_;

		private Dictionary<string, XmlDocument> UserConfigurations_;

		public ApplicationControlConfiguration(string appConfigXml, Tracer tracer)
		{
			tracer_ = tracer;

			baseDoc_ = new XmlDocument();
			appConfigXml = TreatEnvironmentVariables_(appConfigXml);
			baseDoc_.LoadXml(appConfigXml);

			UserConfigurations_ = new Dictionary<string, XmlDocument>();

			knownFoldersCache_ = new KnownFoldersCache();
		}

		/// <summary>
		/// Get the Inspection decision of the given application on the given channel,
		/// based on the configuration
		/// </summary>
		public InspectionDecision GetChannelInspectionDecision(InstallerType type, string appId, ApplicationControlChannels channel)
		{
			// Lookup runs outside the try, so an exception there reaches the caller instead of
			// giving NotConfigured.
			XmlNode doc = FindNode_(baseDoc_, type, appId);
			try
			{
				if (null == doc)
				{
					return InspectionDecision.NotConfigured;
				}

				string actionStr = GetChannelAction_(doc, channel);

				// The application has no channel setting, so the document-level
				// ChannelsConfiguration is used as the default.
				if (string.IsNullOrEmpty(actionStr))
				{
					if (null == baseDoc_.DocumentElement)
						return InspectionDecision.NotConfigured;
					actionStr = GetChannelAction_(baseDoc_.DocumentElement, channel);
				}

				// A missing or unknown action text makes Enum.Parse throw, and the catch turns
				// that into NotConfigured.
				return (InspectionDecision)Enum.Parse(typeof(InspectionDecision), actionStr);
			}
			catch(Exception ex)
			{
				tracer_.Error(ex, "GetChannelInspectionDecision:Exception.ex.={0}", ex.Message);
				return InspectionDecision.NotConfigured;			
			}
		}

		/// <summary>
		/// Unlike the per-application lookup, this throws when the channel action is absent or
		/// invalid.
		/// </summary>
		public InspectionDecision GetDefaultChannelInspectionDecision(ApplicationControlChannels channel)
		{
			string actionStr = GetChannelAction_(baseDoc_.DocumentElement, channel);

			return (InspectionDecision)Enum.Parse(typeof(InspectionDecision), actionStr);
		}

		/// <summary>
		/// Get the files permissions of the given application for a given user
		/// </summary>
		public XmlNodeList GetFilePermissions(string userSid, string relativePath, InstallerType type, string appId)
		{
			XmlDocument configuration = GetUserConfiguration_(userSid);
			XmlNode doc = FindNode_(configuration, type, appId);
			if (null != doc)
			{
				// Works on a clone so the cached user document keeps its %RelativeDir% tokens for
				// later calls with other paths.
				doc = UpdateRelativePath_(doc.Clone(), relativePath);
				return doc.SelectNodes(Xml.FilePermissionsTag);
			}

			return null;
		}

		public System.Xml.XmlNodeList GetDefaultFilePermissions(string userSID)
		{
			return GetUserConfiguration_(userSID).DocumentElement.SelectNodes(Xml.FilePermissionsTag);
		}

		private XmlNode UpdateRelativePath_(XmlNode appNode, string relativePath)
		{
			if (appNode.InnerXml.Contains(RelativePathIdentifier))
			{
				// Replacement is upper-cased, matching the upper-cased special folders.
				appNode.InnerXml = appNode.InnerXml.Replace(RelativePathIdentifier, System.Security.SecurityElement.Escape(relativePath.ToUpper()));
			}
			return appNode;
		}

		private XmlNode FindNode_(XmlDocument doc,InstallerType type, string appId)
		{
			//special handling based on Windows behavior:
			//CreateProcess fails if the application name is specified by appId,
			//but just the name of the parent folder is recoginized as the application name.
			if ((type == InstallerType.Msiexec) || (type == InstallerType.HardCoded))
			{
				// Only the first space-separated word narrows the XPath query; the full appId is
				// then matched by case-insensitive prefix. Split always returns at least one item,
				// so the empty check never fires.
				string[] items = appId.Trim().Split(' ');
				if (items.Length == 0)
				{
					tracer_.Warning("productName is empty: {0}", appId);
					return null;
				}

				XmlNodeList appNodes = doc.DocumentElement.SelectNodes(
					string.Format("{0}/{1}[starts-with(@{2},{3})]",
					Xml.ApplicationsConfigurationTag, Xml.ApplicationTag,
					Xml.ApplicationIdAttr, ToXPathLiteral_(items[0])));

				foreach (XmlNode item in appNodes)
				{
					if (appId.StartsWith(item.Attributes[Xml.ApplicationIdAttr].Value, StringComparison.InvariantCultureIgnoreCase))
						return item;
				}
				return null;
			}
			
			return doc.DocumentElement.SelectSingleNode(
							string.Format("{0}/{1}[@{2}={3}]", Xml.ApplicationsConfigurationTag,
							Xml.ApplicationTag,	Xml.ApplicationIdAttr, ToXPathLiteral_(appId)));
		}

		/// <summary>
		/// Builds an XPath string literal that matches the given value exactly
		/// </summary>
		private static string ToXPathLiteral_(string value)
		{
			// Quotes with whichever quote mark the value lacks; if it holds both, concat()
			// stitches the pieces. For a"b'c this gives concat("a", '"', "b'c").
			if (null == value)
				value = string.Empty;
			if (!value.Contains("\""))
				return "\"" + value + "\"";
			if (!value.Contains("'"))
				return "'" + value + "'";
			return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
		}

		private string TreatEnvironmentVariables_(string path)
		{
			string tmpPath = Caltavex.Utils.EnvironmentUtils.ExpandEnvironmentStrings(path);

			return tmpPath;
		}

		/// <summary>
		/// Load the configuration of the given user
		/// If no configuration is cached for the given user, it is created from the base configuration
		/// </summary>
		private System.Xml.XmlDocument GetUserConfiguration_(string userSid)
		{
			// Built once per SID and cached for the life of this object; later folder changes are
			// not picked up.
			if (!UserConfigurations_.ContainsKey(userSid))
			{
				//Create the user's specific configuration
				SetUserSpecialFolders_(userSid);
			}
			return UserConfigurations_[userSid];
		}

		/// <summary>
		/// Insert the file-system configuration based on the user's specific special folders
		/// </summary>
		private void SetUserSpecialFolders_(string userSid)
		{
			string configStr = baseDoc_.InnerXml;
			string specialFolderToken, fsConfigString;
			///important trick! expands all the special folders(only those found in the file-system configuration)
			///to their equivalent values in the user's registry
			///for example, MyDocuments "%MyDocuments% is a special folder constant. For the default user 
			///(the LocalSystem service account), the value of MyDocuments is %SYSTEMROOT%\Documents and Settings\defaultUser\My Documents
			///when we expand 'MyDocuments' for a specific user, we find his user specific My Documents location in HKEY_USERS registry.
			foreach (Environment.SpecialFolder folder in Enum.GetValues(typeof(Environment.SpecialFolder)))
			{
				// Token form is %Name%, e.g. %MyDocuments%; only tokens present in the config are
				// looked up.
				specialFolderToken = string.Format("{0}{1}{0}", FolderIdentifier, folder.ToString());
				if (configStr.Contains(specialFolderToken))
				{
					fsConfigString = knownFoldersCache_.GetFolder(userSid, folder).ToUpper();
					if (string.IsNullOrEmpty(fsConfigString))
					{
						tracer_.Error("Could not find replacement string for string {0} SID {1}", specialFolderToken, userSid);
						// The token is left unexpanded in the user's config.
						continue;
					}
					configStr = configStr.Replace(specialFolderToken, fsConfigString);
				}
			}
			XmlDocument configDoc = new XmlDocument();
			configDoc.LoadXml(configStr);
			UserConfigurations_[userSid] = configDoc;
		}

		private string GetChannelAction_(XmlNode channelConfigParentNode, ApplicationControlChannels channel)
		{
			XmlNode channelNode = channelConfigParentNode.SelectSingleNode(Xml.ChannelsConfigurationTag);

			if (null == channelNode)
				return null;

			// The channel name goes into the XPath inside double quotes without escaping.
			XmlNode actionNode = channelNode.SelectSingleNode(
				string.Format("{0}[@{1}=\"{2}\"]", Xml.ChannelTag, Xml.ChannelNameAttr, channel));

			if (null != actionNode)
				return ((XmlElement)actionNode).GetAttribute(Xml.ChannelActionAttr);
			else
				return ((XmlElement)channelNode).GetAttribute(Xml.ChannelsConfigurationDefaultActionAttr);
		}

	}
}
