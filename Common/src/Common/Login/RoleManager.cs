/*
 * Keeps roles in an XML document whose root holds one role element per role, each with a name
 * attribute, a builtin flag, further property attributes and its access-rights XML as inner
 * content. Every public operation locks one object and then finds or edits role elements by an
 * XPath lookup on the name. Names are stored XML-escaped and looked up both raw and escaped.
 * Serialization writes the whole document as a string, and the deserialization constructor reloads
 * it through Reset.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Login
{
	[Serializable]
	public class RoleManager : ISerializable
	{
		#region Xml

		public abstract class Xml
		{
			public const string TAG_ROLES = "roles";
			public const string TAG_ROLE = "role";
			public const string ATTR_NAME = "name";
			public const string ATTR_BUILTIN = "builtin";
		}

		#endregion

		#region Fields

        private object _lock = new object();

		private const string _SerializationInfo = "_rolesXmlFragment";
        private const string _DomainPartitions = "domianPartitions";
		/// <summary>
		/// Inner XML of an empty AccessRights, copied into each new role that AddRole creates.
		/// </summary>
		private string _initialRightsXml;

		/// <summary>
		/// Not serialized directly; GetObjectData writes the document as a string instead.
		/// </summary>
		[NonSerialized]
		private XmlDocument _rolesXml;

		#endregion

		#region Construction

		public RoleManager(XmlDocument rolesXml)
		{
			Reset(rolesXml);
			_initialRightsXml = new AccessRights().ToString();
		}

		public RoleManager(string rolesXmlFragment) 
			: this(XmlUtils.LoadXml(rolesXmlFragment))
		{
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		public RoleManager(SerializationInfo info, StreamingContext ctxt)
		{
			// Reads the string that GetObjectData stored under the same key.
			Reset((string)info.GetValue(_SerializationInfo, typeof(string)));
			_initialRightsXml = new AccessRights().ToString();
		}

		#endregion

		#region Properties

		public string[] RoleNames
		{
            get
            {
                lock (_lock)
                {
                    // Only role elements that are direct children of the root are selected, and
                    // each name is XML-decoded so that it matches what the caller passed to
                    // AddRole.
                    XmlNodeList roleElements = _rolesXml.DocumentElement.SelectNodes(RoleManager.Xml.TAG_ROLE);
                    string[] roleNames = new string[roleElements.Count];
                    int i = 0;

                    foreach (XmlElement roleElement in roleElements)
                    {
                        roleNames[i++] = XmlUtils.XmlDecodeValue(XmlUtils.GetAttributeValue(roleElement, RoleManager.Xml.ATTR_NAME));
                    }

                    return roleNames;
                }
            }
		}


		#endregion

		#region Methods

		public void Reset(XmlDocument rolesXml)
		{
            lock (_lock)
            {
                if (rolesXml == null)
                {
                    throw new ArgumentNullException("rolesXml");
                }

                // The document is held by reference, so later edits made through this manager also
                // change the caller's document.
                _rolesXml = rolesXml;

                // WSE3 chokes on whitespaces (and so does the Console...)
                _rolesXml.PreserveWhitespace = false;
            }
		}

		public void Reset(string rolesXmlFragment)
		{
            lock (_lock)
            {
                // The lock is taken again inside the other overload; C# locks are reentrant, so
                // the nested lock on the same thread does not block.
                Reset(XmlUtils.LoadXml(rolesXmlFragment));
            }
		}

		[Throws(typeof(InvalidOperationException), "input role already exists")]
		public void AddRole(string roleName)
		{
            lock (_lock)
            {
                // Both the raw and the escaped name are checked, so a role already stored in
                // escaped form is not added a second time.
                if ((_GetRoleElement(roleName, false) != null) || (_GetRoleElement(XmlUtils.XmlEscape(roleName), false) != null))
                {
                    throw new InvalidOperationException(string.Format("role '{0}' already exists", roleName));
                }

                XmlElement roleElement = _CreateRoleElement(roleName, false);
                _rolesXml.DocumentElement.AppendChild(roleElement);
            }
		}

		public void RemoveRole(string roleName)
		{
            lock (_lock)
            {
                _rolesXml.DocumentElement.RemoveChild(_GetRoleElement(roleName, true));
            }
		}

		public AccessRights GetAccessRights(string roleName)
		{
            lock (_lock)
            {
                return new AccessRights(_GetRoleElement(roleName, true).InnerXml);
            }
		}

		public void SetRoleName(string roleName, string newRoleName)
		{
            lock (_lock)
            {
                XmlElement roleElement = _GetRoleElement(roleName, true);
                
                // Only the name attribute changes; the builtin flag and access rights stay, and
                // the new name is escaped just as AddRole stores names.
                XmlUtils.SetAttributeValue(roleElement, RoleManager.Xml.ATTR_NAME, XmlUtils.XmlEscape(newRoleName));
            }
		}

		public void SetAccessRights(string roleName, AccessRights accessRights)
		{
            lock (_lock)
            {
                XmlElement roleElement = _GetRoleElement(roleName, true);

                // A built-in role can still be changed when _CanChangeBuiltin allows it.
                if (_IsBuiltinRole(roleElement) && (!_CanChangeBuiltin(roleName, accessRights)))
                {
                    throw new InvalidOperationException(string.Format("can't change access rights of built-in role '{0}'", roleName));
                }

                roleElement.InnerXml = accessRights.ToString();
            }
		}

        private bool _CanChangeBuiltin(string roleName, AccessRights accessRights)
        {
            bool result = false;

            AccessRights roleAccessRights = new AccessRights(this._GetRoleElement(roleName, true).InnerXml);

            // Because && binds tighter than ||, this is true when the new rights hold exactly one
            // more entry than the current ones and the current ones lack full rights on domain
            // partitions, or whenever the new rights have full rights on domain partitions; for
            // example, 5 current rights with none on partitions and 6 new ones gives true.
            if (((roleAccessRights.GetRightsCount() + 1) == accessRights.GetRightsCount()) &&
                (!roleAccessRights.HasRights(_DomainPartitions, AccessRights.Rights.All)) || 
                accessRights.HasRights(_DomainPartitions, AccessRights.Rights.All)
                )
                result = true;
            
            return result;
        }

		public bool IsBuiltin(string roleName)
		{
            lock (_lock)
            {
                XmlElement roleElement = _GetRoleElement(roleName, true);

                return _IsBuiltinRole(roleElement);
            }
		}

		[Throws(typeof(ArgumentException), "input role name is reserved")]
		public void SetRoleProperty(string roleName, string propertyName, string propertyValue)
		{
            lock (_lock)
            {
                // The name and builtin attributes are reserved because AddRole, SetRoleName and
                // _IsBuiltinRole manage them.
                if ((propertyName == RoleManager.Xml.ATTR_BUILTIN) || (propertyName == RoleManager.Xml.ATTR_NAME))
                {
                    throw new ArgumentException(string.Format("{0} is a reserved property name", propertyName));
                }

                XmlElement roleElement = _GetRoleElement(roleName, true);
                XmlUtils.SetAttributeValue(roleElement, propertyName, XmlUtils.XmlEscape(propertyValue));
            }
		}

		public string GetRoleProperty(string roleName, string propertyName)
		{
            lock (_lock)
            {
                XmlElement roleElement = _GetRoleElement(roleName, true);
                // The value is XML-decoded, which undoes the escaping that SetRoleProperty
                // applied.
                string value = XmlUtils.XmlDecodeValue(XmlUtils.GetAttributeValue(roleElement, propertyName, false));

                return value;
            }
		}

		public XmlDocument ToXml()
		{
			lock (_lock)
            {
                // This returns the live document, not a copy, so callers who edit it change this
                // manager's roles outside the lock.
                return _rolesXml;
            }
		}

		public override string ToString()
		{
			lock(_lock)
			{
				return ToXml().DocumentElement.ToString(true);
			}
		}

		#endregion

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// ToString takes the lock and yields the whole document as one string under the key
			// the deserialization constructor reads.
			info.AddValue(_SerializationInfo, ToString());
		}

		#endregion

		#region Private

		private XmlElement _GetRoleElement(string roleName, bool validate)
		{
            // we need to first check without escaping
            // because if we escape a legit quote ("), we'll get "&amp;quote;"
            // instead of "&quot;"
            // while it doesn't produce an error, we get a different result...
            // and we have no other way to reverse the operation
            try
            {
                // The name sits inside single quotes in the XPath predicate; for example, the role
                // Admins gives "role[@name='Admins']".
                return (XmlElement)XmlUtils.GetNode(_rolesXml.DocumentElement, string.Format("{0}[@{1}='{2}']", RoleManager.Xml.TAG_ROLE, RoleManager.Xml.ATTR_NAME, roleName), validate);
            }
            catch 
            {
                // didn't find the node yet, try again with an escape
                return (XmlElement)XmlUtils.GetNode(_rolesXml.DocumentElement, string.Format("{0}[@{1}='{2}']", RoleManager.Xml.TAG_ROLE, RoleManager.Xml.ATTR_NAME, XmlUtils.XmlEscape(roleName)), validate);
            }
		}

		private XmlElement _CreateRoleElement(string roleName, bool builtin)
		{
			XmlElement result = _rolesXml.CreateElement(RoleManager.Xml.TAG_ROLE);

			XmlUtils.SetAttributeValue(result, RoleManager.Xml.ATTR_NAME, XmlUtils.XmlEscape(roleName));
            // bool.ToString writes "True" or "False", which _IsBuiltinRole reads back with
            // bool.Parse.
            XmlUtils.SetAttributeValue(result, RoleManager.Xml.ATTR_BUILTIN, builtin.ToString());
			result.InnerXml = _initialRightsXml;

			return result;
		}

		private bool _IsBuiltinRole(XmlElement roleElement)
		{
			return bool.Parse(XmlUtils.GetAttributeValue(roleElement, RoleManager.Xml.ATTR_BUILTIN));
		}

		#endregion
	}
}
