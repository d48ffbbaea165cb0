/*
 * Reads an XML document and turns each child element of its root into a WorldConfig, keeping the
 * list for IWorldsConfigurationSource callers. The constructors accept a file path, an XmlDocument
 * or an XML string, and all of them parse once at construction. GetWorldsConfig then hands out
 * that same list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Caltavex.Common;
using Caltavex.Utils;
using Caltavex.Utils.Xml;
using System.IO;

namespace Caltavex.UI.Common.Utils.Platform.Worlds
{
	public class XmlWorldsConfiguration: IWorldsConfigurationSource
	{
		public XmlWorldsConfiguration(string configFile) : this(XmlUtils.Load(configFile, false))
		{
		}

		public XmlWorldsConfiguration(XmlDocument xmlConfig)
		{
			ArgumentGuard.NotNull(xmlConfig);

			// Parsing happens here, so bad attribute values fail when the object is built, not
			// when the list is read.
			_configs = _CreateConfig(xmlConfig.DocumentElement);
		}

		public static XmlWorldsConfiguration FromXmlFragment(string xmlConfigFragment)
		{
			ArgumentGuard.NotNullOrEmpty(xmlConfigFragment);

			return new XmlWorldsConfiguration(XmlUtils.LoadXml(xmlConfigFragment, false));
		}

		#region IWorldsConfigurationSource implementation
		public IList<WorldConfig> GetWorldsConfig()
		{
			// Returns the stored list itself rather than a copy, so a change made by one caller is
			// seen by every later caller.
			return _configs;
		}
		#endregion

		#region Private methods
		private IList<WorldConfig> _CreateConfig(XmlElement xmlConfig)
		{
			ArgumentGuard.NotNull(xmlConfig);

			IList<WorldConfig> configs = new List<WorldConfig>();
			
			// Every child element is read as a world entry whatever its tag name. Text and comment
			// nodes fail the XmlElement cast and are skipped.
			foreach (XmlNode xmlNode in xmlConfig.ChildNodes)
			{
				XmlElement worldElement = xmlNode as XmlElement;

				if (worldElement != null)
				{
					string assemblyName = XmlUtils.GetAttributeValue(worldElement, Xml.AssemblyNameAttribute, true);
					string className = XmlUtils.GetAttributeValue(worldElement, Xml.ClassNameAttribute, true);
					string assemblyLocation = XmlUtils.GetAttributeValue(worldElement, Xml.AssemblyLocationAttribute, false);
					string featureLicense = XmlUtils.GetAttributeValue(worldElement, Xml.FeatureLicenseAttribute, false);
					string permission = XmlUtils.GetAttributeValue(worldElement, Xml.PermissionAttribute, false);

					// An absent or empty location falls back to the directory of the assembly that
					// contains this class.
					if (string.IsNullOrEmpty(assemblyLocation))
					{
						//use executable location
						assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					}

					XmlElement initParams = XmlUtils.GetFirstMatchingChildXmlElement(worldElement, Xml.InitNode, false);
					// Without the attribute the feature stays default(ApplicationFeatures), which
					// is zero. A value that isn't an ApplicationFeatures member name makes
					// Enum.Parse throw, which aborts construction.
					ApplicationFeatures feature = default(ApplicationFeatures);
					if (featureLicense != null)
					{
						feature = (ApplicationFeatures)Enum.Parse(typeof(ApplicationFeatures), featureLicense);
					}

					WorldConfig config = new WorldConfig(assemblyName, className, assemblyLocation, initParams, feature, permission);
					configs.Add(config);
				}
			}

			return configs;
		}
		#endregion

		#region Fields
		private IList<WorldConfig> _configs;

		#endregion

		#region Xml
		private abstract class Xml
		{
			public const string AssemblyNameAttribute = "assemblyName";
			public const string AssemblyLocationAttribute = "assemblyLocation";
			public const string ClassNameAttribute = "className";
			public const string FeatureLicenseAttribute = "featureLicense";
			public const string PermissionAttribute = "permission";
			public const string WorldNode = "world";
			public const string InitNode = "init";
		}
		#endregion
	}
}
