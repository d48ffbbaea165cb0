/*
 * Holds permission flags per named server resource, with XML round-tripping and a freeze that
 * blocks later changes. Each resource maps to a Rights bit mask: AddRights ORs bits in,
 * RemoveRights clears them, and HasRights tests that every requested bit is set. The XML form is
 * an accessRights element with one accessRight child per resource, whose right attribute holds the
 * enum's text; the XmlElement constructor parses that text back.
 */
using System;
using System.Xml;
using System.Collections;

using Caltavex.Utils.Xml;

namespace Caltavex.Common.Login
{
	/// <summary>
	/// Resource names used as keys in AccessRights.
	/// </summary>
	public abstract class ServerResourceNames
	{
		public const string Policies           = "policies";
		public const string Logs               = "logs";
		public const string Clients            = "clients";
		public const string GlobalPolicy       = "globalPolicy";
		public const string Administration     = "administration";
		public const string DomainPartitions   = "domianPartitions";
	}
	
	[Serializable]
	public class AccessRights
	{
		[Flags]
		public enum Rights
		{
			Read                = 1,
			Write               = 2,
			Delete              = 4,
			Publish             = 8,
			ReadShadow          = 16,
			GrantHDEKeys          = 32,
			ViewUserInformation = 64,
			/// <summary>
			/// 127 is the OR of the seven single-bit rights, 1 through 64.
			/// </summary>
			All                 = 127
		}

		public abstract class Xml
		{
			#region Tags
			public const string TagAccessRights             = "accessRights";
			public const string TagAccessRight              = "accessRight";
			#endregion Tags

			#region Atrribute Names
			public const string AtrResource                 = "resource";
			public const string AtrRight                    = "right";
			#endregion Atrribute Names
		}

		private const string _FROZEN_ERROR_MSG    = "This AccessRights object has been frozen";

		/// <summary>
		/// Maps a resource name to a boxed Rights value; HybridDictionary keeps small sets in a
		/// list and switches to a hashtable as it grows.
		/// </summary>
		private IDictionary _rights = null;
		/// <summary>
		/// Once set, AddRights and RemoveRights throw; only SetRights copying an unfrozen state
		/// clears it.
		/// </summary>
		private bool        _isFrozen;


		public AccessRights()
		{
			_isFrozen = false;
			_rights = new System.Collections.Specialized.HybridDictionary(5);
		}

		/// <summary>
		/// Replaces this object's entries with the other object's and takes over its frozen flag;
		/// this method does not check the frozen flag itself.
		/// </summary>
		public void SetRights(AccessRights rights)
		{
			ICollection keys = rights._rights.Keys;

			_isFrozen = rights._isFrozen;
			_rights.Clear();
			foreach (object name in keys)
			{
				_rights.Add(name, rights._rights[name]);
			}
		}

		/// <summary>
		/// The clone is frozen whenever this object is, since SetRights copies the flag.
		/// </summary>
		public AccessRights Clone()
		{			
			AccessRights ac = new AccessRights();
			ac.SetRights(this);			
			return ac;
			}

		public AccessRights(XmlElement accessRightsXml) : this()
		{
			XmlNodeList arNodes = accessRightsXml.SelectNodes(Xml.TagAccessRight);
			string resource;
			Rights  rights;
			foreach (XmlElement accessRightElem in arNodes)
			{
				resource = XmlUtils.GetAttributeValue(accessRightElem, Xml.AtrResource, true);
				// Enum.Parse accepts the comma-separated names that ToXml writes, e.g. "Read,
				// Write" gives 3. A resource listed twice has its rights ORed together by
				// AddRights.
				rights = (Rights)Enum.Parse(typeof(Rights), XmlUtils.GetAttributeValue(accessRightElem, Xml.AtrRight, true));
				AddRights(resource, rights);
			}
		}

		public AccessRights(string accessRightXmlFragment) : this(XmlUtils.LoadXml(accessRightXmlFragment, false).DocumentElement)
		{
		}

		public int GetRightsCount()
		{
			if (_rights == null)
			{
				return 0;
			}
			return _rights.Count;
		}

		public bool HasRights(string resourceName, Rights rights)
		{
			// True only if all of the requested bits are present; an unknown resource gives 0
			// and so false for any non-empty request.
			return ((_GetRights(resourceName) & rights) == rights);
		}

		public void AddRights(string resourceName, Rights rights)
		{
			if (_isFrozen)
			{
				throw new InvalidOperationException(_FROZEN_ERROR_MSG);
			}
			// Example: an existing Read (1) plus Write|Delete (6) stores 7.
			_rights[resourceName] = _GetRights(resourceName) | rights;
		}

		public void AddRights(AccessRights accessRights)
		{
			if (_isFrozen)
			{
				throw new InvalidOperationException(_FROZEN_ERROR_MSG);
			}
			foreach (string resource in accessRights._rights.Keys)
			{
				// Merges each resource by OR, so rights already held here are kept.
				AddRights(resource, (Rights)accessRights._rights[resource]) ;
			}
		}

		public void RemoveRights(string resourceName, Rights rights)
		{
			if (_isFrozen)
			{
				throw new InvalidOperationException(_FROZEN_ERROR_MSG);
			}
			// The entry is kept even when all bits are cleared, so it still counts in
			// GetRightsCount and appears in ToXml with the value 0.
			_rights[resourceName] = _GetRights(resourceName) & ~rights;
		}

		public void Freeze()
		{
			_isFrozen = true;
		}

		public XmlDocument ToXml()
		{
			XmlDocument accessRightsDoc = new XmlDocument();
			XmlElement  accessRightsElem = accessRightsDoc.CreateElement(Xml.TagAccessRights);
			accessRightsDoc.AppendChild(accessRightsElem);
			XmlElement accessRightElem;
			foreach (DictionaryEntry de in _rights)
			{
				accessRightElem = accessRightsDoc.CreateElement(Xml.TagAccessRight);
				XmlUtils.SetAttributeValue(accessRightElem, Xml.AtrResource, (string)de.Key, false);
				// Flags ToString gives names such as "Read, Write", or "All" when all seven bits
				// are set.
				XmlUtils.SetAttributeValue(accessRightElem, Xml.AtrRight, de.Value.ToString(), false);
				accessRightsElem.AppendChild(accessRightElem);
			}
			return accessRightsDoc;
		}

		public override string ToString()
		{
			return XmlUtils.ToString(ToXml().DocumentElement, true);
		}

		private Rights _GetRights(string resourceName)
		{
			if (!_rights.Contains(resourceName))
			{
				return 0;
			}
			return (Rights)_rights[resourceName];
		}
	}
}
