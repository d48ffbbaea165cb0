/*
 * Holds the settings of one world as read-only values: an assembly name and location, a class
 * name, an XML init element, a feature license and a permission string. Each property returns its
 * field unchanged.
 */
using System.Xml;
using Caltavex.Common;

namespace Caltavex.UI.Common.Utils.Platform.Worlds
{
	public class WorldConfig
	{
		private readonly string _assemblyName;
		private readonly string _className;
		private readonly string _assemblyLocation;
		private readonly XmlElement _initElement;
		private readonly ApplicationFeatures _featureLicense;
		private readonly string _permission;

		/// <summary>
		/// Values are stored exactly as passed, with no null or format checks. Every field is
		/// readonly, so none can be reassigned after construction, and changing a setting means
		/// building a new WorldConfig.
		/// </summary>
		public WorldConfig(string assemblyName, string className, string assemblyLocation, XmlElement initElement, ApplicationFeatures featureLicense, string permission)
		{
			_assemblyName = assemblyName;
			_className = className;
			_assemblyLocation = assemblyLocation;
			_initElement = initElement;
			_featureLicense = featureLicense;
			_permission = permission;
		}

		public string AssemblyName
		{
			get { return _assemblyName; }
		}

		public string AssemblyLocation
		{
			get { return _assemblyLocation; }
		}

		public string ClassName
		{
			get { return _className; }
		}

		public XmlElement InitElement
		{
			get { return _initElement; }
		}

		public ApplicationFeatures FeatureLicense
		{
			get { return _featureLicense; }
		}

		public string Permission
		{
			get { return _permission; }
		}
	}
}
