/*
 * Wraps a file-shadowing XML document whose root element holds settings as attributes and a
 * repositories child with one element per repository. The constructor checks the root name and
 * then upgrades older layouts in place, stamping version 4 on the caller's XmlDocument. Root
 * settings go through the private string indexer. Encryption, Compression and UseEndpointSettings
 * are stored per repository instead, read from the first one and written to all. Enumeration wraps
 * each repository element on demand, and the distribution method is created by reflection from a
 * stored type name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Events
{
	public class FileShadowingConfiguration : IEnumerable<FileShadowingRepositoryConfiguration>
	{
		private const int VERSION = 4;
		private readonly XmlDocument document_;
		private readonly XmlElement element_;

		public FileShadowingConfiguration(string xmlFragment)
			: this(XmlUtils.LoadXml(xmlFragment, false))
		{
		}

		/// <summary>
		/// No copy is taken: document_ is the caller's document, and both the upgrade and later
		/// setters write into it.
		/// </summary>
		public FileShadowingConfiguration(XmlDocument configDocument)
		{
			document_ = configDocument;
			element_ = document_.DocumentElement;

			if (element_.Name != FileShadowingConfigItems.FileShadowing)
			{
				throw new ArgumentException("Invalid File Repository Configuration", "configDocument");
			}

			Upgrade_();
		}

		/// <summary>
		/// Migration steps add up and are chosen by the version read before any change: version 1
		/// runs all three blocks, version 2 the last two, version 3 only the last. With no
		/// repositories the per-repository getters default to true and their setters change
		/// nothing.
		/// </summary>
		private void Upgrade_()
		{
			int version = Version;

			if (version == 1)
			{
				// version 1 used the attribute "compress" instead of "compression"
				// read the compression value, and set Compression to its value

				IEnumerator<FileShadowingRepositoryConfiguration> repositoryConfigEnum = GetFileRepositoryConfigurations();
				// Reading and then writing Compression copies the first repository's value to
				// every repository; with no repository the setter has nothing to change.
				if (repositoryConfigEnum.MoveNext())
				{
					Compression = repositoryConfigEnum.Current.Compression;
				}
				else
				{
					Compression = true;
				}
			}

			if (version < 3)
			{
				// set the distribution method to random.
				this[FileShadowingConfigItems.DistributionMethodTypeString] =
					"Caltavex.Backend.Server.Events.RandomFileShadowingRepositoryChooser, Backend.Server";

				// prior to version 3 the repository config stored the encryption/compression values,
				// as a property of the repository.
				// from version 3 it is stored in the current FileShadowingConfiguration, which is the
				// parent. copy the values from one to the other, then remove it from the repository xml. 
				
				bool encryption = Convert.ToBoolean(this[FileShadowingConfigItems.EncryptionBool]);
				bool compression = Convert.ToBoolean(this[FileShadowingConfigItems.CompressionBool]);

				// remove the encryption and compression value from the file shadowing xml.
				element_.RemoveAttribute(FileShadowingConfigItems.EncryptionBool);
				element_.RemoveAttribute(FileShadowingConfigItems.CompressionBool);

				IEnumerator<FileShadowingRepositoryConfiguration> repositoryIte = GetFileRepositoryConfigurations();
				// Only the first repository receives the moved values and the repository type; any
				// others keep what they had.
				if (repositoryIte.MoveNext())
				{
					// set them in the repository 
					repositoryIte.Current.Compression = compression;
					repositoryIte.Current.Encryption = encryption;

					// since version 2 didn't specify the repository type, and we only had one
					// option at the time, just set it here.
					repositoryIte.Current.RepositoryType =
						"Caltavex.Backend.Server.Events.FileSystemFileShadowingRepository, Backend.Server";
				}
			}

			// For example, a version 2 document whose first repository ends up with compression
			// true and encryption false gets UseEndpointSettings false on every repository.
			if (version < 4)
			{
				// use endpoint settings for non-existing values to be backwards compatible
				UseEndpointSettings = Compression && Encryption;
			}

			// Written whatever the previous value was, so Version reads 4 after construction.
			Version = VERSION;
		}

		/// <summary>
		/// Stored as an invariant-culture integer string in a root attribute; only Upgrade_ sets
		/// it.
		/// </summary>
		public int Version
		{
			get { return Convert.ToInt32(this[FileShadowingConfigItems.VersionInt32], CultureInfo.InvariantCulture); }
			private set { this[FileShadowingConfigItems.VersionInt32] = value.ToString(CultureInfo.InvariantCulture); }
		}

		public int Depth
		{
			get { return Convert.ToInt32(this[FileShadowingConfigItems.DepthInt32], CultureInfo.InvariantCulture); }
			set { this[FileShadowingConfigItems.DepthInt32] = value.ToString(CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// Returns the first repository's setting, or true when there are no repositories; the
		/// setter updates every repository and so does nothing when there are none.
		/// </summary>
		public bool Encryption
		{
			get
			{
				foreach(FileShadowingRepositoryConfiguration repositoryConfig in this)
				{
					return repositoryConfig.Encryption;
				}
				return true;
			}
			set
			{
				foreach(FileShadowingRepositoryConfiguration repositoryConfig in this)
				{
					repositoryConfig.Encryption = value;
				}
			}
		}

		/// <summary>
		/// Same pattern as Encryption: read from the first repository, true with none, written to
		/// all.
		/// </summary>
		public bool Compression
		{
			get
			{
				foreach (FileShadowingRepositoryConfiguration repositoryConfig in this)
				{
					return repositoryConfig.Compression;
				}
				return true;
			}
			set
			{
				foreach (FileShadowingRepositoryConfiguration repositoryConfig in this)
				{
					repositoryConfig.Compression = value;
				}
			}
		}

		/// <summary>
		/// Same pattern as Encryption: read from the first repository, true with none, written to
		/// all.
		/// </summary>
		public bool UseEndpointSettings
		{
			get
			{
				foreach (FileShadowingRepositoryConfiguration repositoryConfig in this)
				{
					return repositoryConfig.UseEndpointSettings;
				}
				return true;
			}
			set
			{
				foreach (FileShadowingRepositoryConfiguration repositoryConfig in this)
				{
					repositoryConfig.UseEndpointSettings = value;
				}
			}
		}

		/// <summary>
		/// The new element is created in document_ and appended under the repositories element
		/// before it is wrapped, so it is already part of this configuration when returned.
		/// </summary>
		public FileShadowingRepositoryConfiguration CreateRepositoryConfiguration()
		{
			XmlElement repositoriesElement = XmlUtils.GetChildElement(element_, FileShadowingConfigItems.Repositories, false);
			
			XmlElement fileShadowingRepositoryEle = document_.CreateElement(FileShadowingConfigItems.Repository);
			repositoriesElement.AppendChild(fileShadowingRepositoryEle);

			return FileShadowingRepositoryConfiguration.CreateEmpty(fileShadowingRepositoryEle);
		}

		/// <summary>
		/// Linear search by Id; returns null when no repository matches.
		/// </summary>
		public FileShadowingRepositoryConfiguration GetRepositoryConfiguration(Guid id)
		{
			foreach (FileShadowingRepositoryConfiguration repoConfiguration in this)
			{
				if (id == repoConfiguration.Id)
				{
					return repoConfiguration;
				}
			}
			return null;
		}

		/// <summary>
		/// Each call returns a fresh enumerator over the current child nodes of the repositories
		/// element.
		/// </summary>
		public IEnumerator<FileShadowingRepositoryConfiguration> GetFileRepositoryConfigurations()
		{
			XmlElement repositoriesElement = XmlUtils.GetChildElement(element_, FileShadowingConfigItems.Repositories, false);
			return new RepositoryEnumerator(repositoriesElement.ChildNodes);
		}

		public void ClearAllRepositories()
		{
			XmlElement repositoriesElement = XmlUtils.GetChildElement(element_, FileShadowingConfigItems.Repositories, false);
			repositoriesElement.RemoveAll();
		}

		/// <summary>
		/// Counts every child node of the repositories element, whereas GetEnabledRepositoryCount
		/// counts only repositories whose Enabled is true.
		/// </summary>
		public int GetRepositoryCount()
		{
			XmlElement repositoriesElement = XmlUtils.GetChildElement(element_, FileShadowingConfigItems.Repositories, false);
			return repositoriesElement.ChildNodes.Count;
		}

		public int GetEnabledRepositoryCount()
		{
			int count = 0;
			foreach(FileShadowingRepositoryConfiguration repoConfig in this)
			{
				if(repoConfig.Enabled)
				{
					++count;
				}
			}

			return count;
		}

		/// <summary>
		/// AppendChild needs the element returned by GetXml to belong to document_; a node owned by
		/// another XmlDocument makes it throw ArgumentException.
		/// </summary>
		public void AddRepositoryConfiguration(FileShadowingRepositoryConfiguration repositoryConfig)
		{
			XmlElement repositoriesElement = XmlUtils.GetChildElement(element_, FileShadowingConfigItems.Repositories, false);
			repositoriesElement.AppendChild(repositoryConfig.GetXml());
		}

		/// <summary>
		/// Type.GetType returns null for a name it cannot resolve, and Activator.CreateInstance
		/// then throws ArgumentNullException. The type needs a public parameterless constructor,
		/// and one that does not implement IFileShadowingRepositoryChooser yields null through the
		/// as cast.
		/// </summary>
		public IFileShadowingRepositoryChooser GetDistributionMethod()
		{
			Type distributionMethodType = Type.GetType(this[FileShadowingConfigItems.DistributionMethodTypeString]);
			return Activator.CreateInstance(distributionMethodType) as IFileShadowingRepositoryChooser;
		}

		/// <summary>
		/// XmlNode.Clone makes a deep copy, so changes to the returned element do not reach this
		/// configuration.
		/// </summary>
		public XmlElement ToXml()
		{
			return element_.Clone() as XmlElement;
		}

		public override string ToString()
		{
			return XmlUtils.ToString(element_, false);
		}

		/// <summary>
		/// XmlElement does not override Equals, so two configurations are equal only when they wrap
		/// the same element instance, not when their XML matches; GetHashCode follows the same
		/// reference identity.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj == null)
			{
				return false;
			}
			if(GetType() != obj.GetType())
			{
				return false;
			}
			return element_.Equals(((FileShadowingConfiguration)obj).element_);
		}

		public override int GetHashCode()
		{
			return element_.GetHashCode();
		}

		#region IEnumerator<FileRepositoryConfiguration> Members

		public IEnumerator<FileShadowingRepositoryConfiguration> GetEnumerator()
		{
			return GetFileRepositoryConfigurations();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetFileRepositoryConfigurations();
		}

		#endregion
		/// <summary>
		/// Adapts an XmlNodeList enumerator to repository wrappers; Dispose has nothing to release.
		/// </summary>
		private class RepositoryEnumerator : IEnumerator<FileShadowingRepositoryConfiguration>
		{
			private readonly System.Collections.IEnumerator repositoryConfigurations_;

			public RepositoryEnumerator(XmlNodeList repositoryConfigurations)
			{
				repositoryConfigurations_ = repositoryConfigurations.GetEnumerator();
			}

			public void Dispose()
			{
			}

			public void Reset()
			{
				repositoryConfigurations_.Reset();
			}

			public FileShadowingRepositoryConfiguration Current
			{
				get { return GetCurrent_(); }
			}

			object System.Collections.IEnumerator.Current
			{
				get { return GetCurrent_(); }
			}


			public bool MoveNext()
			{
				return repositoryConfigurations_.MoveNext();
			}

			/// <summary>
			/// Each read of Current builds a new wrapper around the current node, so two reads give
			/// different objects for the same element.
			/// </summary>
			private FileShadowingRepositoryConfiguration GetCurrent_()
			{
				return new FileShadowingRepositoryConfiguration(repositoryConfigurations_.Current as XmlElement);
			}
		}

		// indexer: this[key]
		private string this[string key]
		{
			// Reads and writes attributes on the root element; the keys are
			// FileShadowingConfigItems names.
			get { return XmlUtils.GetAttributeValue(element_, key, true); }
			set { XmlUtils.SetAttributeValue(element_, key, value, false); }
		}
	}
}
