/*
 * Represents the settings policy body: a read-write in-memory configuration plus named and inline
 * policy definitions, built from and written back to XML text. When parsing, InitDefinitions_
 * sorts the root's child elements into the configuration element, the inline-definitions group and
 * ordinary definitions, and ToString writes them back in that order under a throwaway root,
 * returning only its inner XML. The configuration is created lazily through Config_, and each
 * write through the indexer, FillFromConfig or RemoveItem is bracketed by its modification lock.
 * Binary serialization stores the configuration only when one exists, marked by a flag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml.XPath;
using Caltavex.Utils;
using Caltavex.Utils.Config;

namespace Caltavex.Common.Policy.Inspector
{
	#region SettingsPolicyBody Class
	[Serializable()]
	public class SettingsPolicyBody : BasePolicyBody
	{
		#region Serialization Constants Class
		private class SerializationConstants
		{
			public const string CONFIG    = "config";
			public const string CONFIG_AVAILABLE = "configavailable" ;
		}
		#endregion // Serialization Constants Class

		/// <summary>
		/// Reported through BodyVersion and equal to Version_3_4_8, the highest of the constants
		/// below.
		/// </summary>
		public static readonly int Version = 7;

		public const int Version_3_4_8  = 7 ;
		public const int Version_3_4_7  = 6 ;
		public const int Version_3_4_6_RC  = 5 ;

		public const int Version_345_GA = 4 ;
		public const int Version_SP3    = 3 ;
		public const int Version_SP2    = 2 ;
		public const int Version_SP1    = 1 ;

		/// <summary>
		/// Fills {0} after the ClientEvents type name, so formatting it with 3 yields
		/// ClientEvents_3.
		/// </summary>
		public static readonly string ClientEventsValueFormat = typeof(ClientEvents).Name + "_{0}";
		public static readonly string ApplicationControlConfiguration = "ApplicationControlConfiguration";
		public static readonly string LoggingRestrictions = "LoggingRestrictions";
		public static readonly string TrayIconNotifications = "TrayIconNotifications";
		public static readonly string CustomContentInspectionProperties = "CustomContentInspectionProperties";


		#region Private Members
		private ReadWriteMemoryConfiguration config_ ;
		#endregion // Private Members

		public static readonly string TAG_CONFIGURATION = "configuration";

		/// <summary>
		/// When no definitions are present, registers one entry under the end-user-messages prefix
		/// plus a fresh GUID with a null value, which ToString later skips.
		/// </summary>
		public SettingsPolicyBody() { if (definitions_.Count == 0) { definitions_.Add(END_USER_MESSAGES_PREFIX + Guid.NewGuid().ToString(), null); }  }       

		public SettingsPolicyBody(string bodyString)  : base(bodyString) { if (definitions_.Count == 0) { definitions_.Add(END_USER_MESSAGES_PREFIX + Guid.NewGuid().ToString(), null); } }

		/// <summary>
		/// Replaces definitions_ and inlineDefinitions_ with the passed collections after the base
		/// constructor runs, and adds no placeholder entry.
		/// </summary>
		public SettingsPolicyBody(string bodyString, Dictionary<string, PolicyDefinition> definitions, List<PolicyDefinition> inlineDefinitions) : base(bodyString)
		{
			definitions_ = definitions;
			inlineDefinitions_ = inlineDefinitions;
		}

		/// <summary>
		/// The flag is read first, because the configuration entry exists only when GetObjectData
		/// found one; otherwise config_ stays null and is built lazily on first use.
		/// </summary>
		public SettingsPolicyBody(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
		{
			bool bConfigAvailable = Convert.ToBoolean(info.GetValue(SerializationConstants.CONFIG_AVAILABLE, typeof(bool)));
			if (bConfigAvailable)
			{
				config_ = info.GetValue(SerializationConstants.CONFIG, typeof(ReadWriteMemoryConfiguration)) as ReadWriteMemoryConfiguration ;
			}
		}

		/// <summary>
		/// Parses other's text, then builds config_ from other.Config_, which also forces other's
		/// lazy configuration to be created.
		/// </summary>
		public SettingsPolicyBody(SettingsPolicyBody other) : this(other.ToString())
		{
			config_ = new ReadWriteMemoryConfiguration(other.Config_);
		}

		public override BasePolicyBody Clone()
		{
			return new SettingsPolicyBody(ToString());
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info,context);

			bool bConfigAvailable = ( config_ != null );
			info.AddValue(SerializationConstants.CONFIG_AVAILABLE, bConfigAvailable);			
			if (bConfigAvailable)
			{
				info.AddValue(SerializationConstants.CONFIG, config_);
			}
		}

		public override string FeatureName
		{
			get
			{
				return "$$$settings";
			} 
		}

		public override string ToString()
		{
																		XmlDocument xmlDoc = new XmlDocument();
																		XmlNode rootNode = xmlDoc.CreateElement("root");
																		xmlDoc.AppendChild(rootNode);

																		if (config_ != null)	// '$settings' might not have config.
																		{
																			// keep this as XML to keep backwards compatability.
																			rootNode.InnerXml = ConfigurationUtils.WriteToString(config_);
																		}

																		// Null entries, such as the placeholder the
																		// constructors add, are skipped.
																		foreach (PolicyDefinition def in definitions_.Values)
																		{
																			if (def == null)
																				continue;

																			// The descriptor is cleared only for the export and
																			// restored afterwards, so the definition object is
																			// left as it was.
																			DefModifications origModsDesc = def.ModificationsDescriptor;

																			// writing an empty modifications descriptor to the policy is equal to null.
																			def.ModificationsDescriptor = null;
																			XmlDocument xd = def.ToXml();                                                           
																			rootNode.AppendChild(xmlDoc.ImportNode(xd.DocumentElement, true));
																			def.ModificationsDescriptor = origModsDesc;
																		}

																		// Write a tag for the inline definitions
																		if (inlineDefinitions_.Count > 0)
																		{
																			XmlNode node = xmlDoc.CreateElement(TAG_INLINE_DEFINITIONS_);
																			rootNode.AppendChild(node);

																			foreach (PolicyDefinition iDef in inlineDefinitions_)
																			{
																				node.AppendChild(xmlDoc.ImportNode(iDef.ExportDefinition().DocumentElement, true));
																			}
																		}

																		// Returns the children only, so the temporary root
																		// element never appears in the output.
																		return rootNode.InnerXml;
		}

		/// <summary>
		/// Uses config_ directly rather than Config_, so it returns empty instead of building a
		/// configuration.
		/// </summary>
		public override string GetLegacyBody()
		{
			if (config_ == null)
				return string.Empty;

			return ConfigurationUtils.WriteToString(config_);
		}

		public ReadWriteMemoryConfiguration ToConfig()
		{
			return new ReadWriteMemoryConfiguration(this.Config_);
		}

		/// <summary>
		/// Reads go through the lazy Config_, while writes hold the configuration's modification
		/// lock around the assignment.
		/// </summary>
		public object this[string itemName]
		{
			get
			{
				return Config_[itemName];
			}

			set
			{
				Config_.AcquireModificationLock();
				Config_[itemName] = value;
				Config_.ReleaseModificationLock();
			}
		}

		public void FillFromConfig(IConfiguration config)
		{
			Config_.AcquireModificationLock();
			Config_.AddAllItems(config);
			Config_.ReleaseModificationLock();
		}

		public bool HasItem(string itemName)
		{
			return Config_.HasItem(itemName);
		}

		public void RemoveItem(string itemName)
		{
			Config_.AcquireModificationLock();
			Config_.RemoveItem(itemName);
			Config_.ReleaseModificationLock();
		}		     

		public override int BodyVersion
		{
			get { return Version; }
		}

		#region Initializing

		protected override void InitDefinitions_()
		{
			// Elements are classified by name; non-element nodes such as text and comments are
			// ignored.
			XmlNodeList nodes = rootElement_.ChildNodes;
			foreach (XmlNode node in nodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					if (node.Name == TAG_CONFIGURATION)
					{
						// A later element with this name replaces any earlier configuration.
						config_ = ConfigurationUtils.CreateFromString(node.OuterXml);
					} 
					else if (node.Name == BasePolicyBody.TAG_INLINE_DEFINITIONS_)
					{
						foreach (XmlNode defnNode in node.ChildNodes)
						{
							PolicyDefinition defn = null;
							try
							{
								// If import throws, the definition is kept as an offline
								// definition built from the same XML instead of being dropped.
								defn = PolicyDefinition.ImportDefinition(defnNode.OuterXml);
							}
							catch 
							{
								defn = PolicyDefinition.CreateOfflineDefinition(defnNode.OuterXml,true);
							}
							inlineDefinitions_.Add(defn);
						}
					}
					else
					{
						PolicyDefinition def = null;
						try
						{
							def = PolicyDefinition.ImportDefinition(node.OuterXml);
						}
						catch 
						{
							def = PolicyDefinition.CreateOfflineDefinition(node.OuterXml,true);
						}
						// Keyed by definition name, so a repeated name makes Add throw.
						definitions_.Add(def.Name, def);
					}
				}
			}
		}
		#endregion // Initializing
		/// <summary>
		/// Created on first use, so callers of this property never see null.
		/// </summary>
		private ReadWriteMemoryConfiguration Config_
		{
			get
			{
				if (config_ == null)
				{
					FillConfig_();
				}
				return config_;
			}
		}
		
		private void FillConfig_()
		{
			// When we read this from the INI file, we might not have 
			// the policy element
			// but rootElement_ is valid
			if (string.Empty == rootElement_.InnerXml)
			{
				config_ = new ReadWriteMemoryConfiguration();
				return;
			}

			config_ = ConfigurationUtils.CreateFromString(rootElement_.InnerXml);
		}
	}
	#endregion // SettingsPolicyBody Class
}
