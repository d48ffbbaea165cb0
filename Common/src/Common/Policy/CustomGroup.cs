/*
 * Represents a named, typed group of members, where each member is a set of string attributes such
 * as device ids, Wi-Fi link details or media fingerprints. The group type decides which attributes
 * a member must carry. That rule is enforced each time a member is added, including while a group
 * is loaded from XML, so an invalid member never sits in the list. Groups round-trip through a
 * customGroup element that holds name, type and description attributes plus a members child with
 * one member element per entry. Static helpers sort arrays of groups by name or type and rebuild a
 * group under a different type.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Members are kept in insertion order, and that order matters both for equality and for the
	/// XML written out.
	/// </summary>
	public class CustomGroup
	{
        /// <summary>
        /// Each value selects a member rule in TestMember_. FileTypes and Mixed have no rule there,
        /// so adding or validating a member for a group of either type throws
        /// InternalErrorException.
        /// </summary>
        public enum GroupTypes
		{
			DeviceModels,
			DistinctDevices,
			WiFiLinks,
			Media,
            FileTypes,
            Mixed
		};

        /// <summary>
        /// Used when a group is created in code, or loaded from XML without a description
        /// attribute.
        /// </summary>
        public const string DEFAULT_DESCRIPTION = "Enter description of group here";

        // Initial number of members allocated for a new group
        private const int ESTIMATED_GROUP_SIZE_ = 10;

		private string name_;
		private readonly CustomGroup.GroupTypes type_;
        /// <summary>
        /// A non-generic list that only ever receives Member objects, because member additions all
        /// go through AddMember.
        /// </summary>
        private IList members_;
		private string description_;
	    
		public CustomGroup(string name, CustomGroup.GroupTypes membershipType) :
			this(name, membershipType, ESTIMATED_GROUP_SIZE_)
		{
        }

        /// <summary>
        /// estimatedGroupSize only sets the initial list capacity; the group still starts with zero
        /// members, and a negative value makes ArrayList throw.
        /// </summary>
        public CustomGroup(string name, CustomGroup.GroupTypes membershipType, 
            int estimatedGroupSize)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            name_ = name;
            members_ = new ArrayList(estimatedGroupSize);
            type_ = membershipType;
            description_ = DEFAULT_DESCRIPTION;
        }

		/// <summary>
		/// Loads a group from a customGroup element. The name and type attributes and the members
		/// child are read with the flag set to true, while description is read with false and may
		/// come back null. Each member element goes through AddMember, so a single member lacking
		/// an attribute its group type needs aborts the whole load with InvalidInvocationException.
		/// </summary>
		public CustomGroup(XmlElement customDeviceGroupElement)
        {
            if (customDeviceGroupElement == null)
            {
                throw new ArgumentNullException("customDeviceGroupElement");
            }

            // LocalName ignores any namespace prefix, so a prefixed customGroup element is
            // accepted too.
            if (!customDeviceGroupElement.LocalName.Equals("customGroup"))
            {
                throw new XmlException(
                              string.Format( null, "Invalid {0} element: {1}", 
                                 "customGroup", customDeviceGroupElement));
            }

            name_ = XmlUtils.GetAttributeValue(customDeviceGroupElement, 
                                               "name", true);

            string typeAsString = XmlUtils.GetAttributeValue(customDeviceGroupElement, 
                                                             "type",
                                                             true);

            // Enum.Parse is case-sensitive here and also accepts numeric text: "WiFiLinks" and "2"
            // both give WiFiLinks, while "wifilinks" throws ArgumentException.
            type_ = (CustomGroup.GroupTypes) System.Enum.Parse(typeof(CustomGroup.GroupTypes), 
                                                               typeAsString);
            
            string description = XmlUtils.GetAttributeValue(customDeviceGroupElement,
                                                            "description",
                                                            false);
            // A description that is present is trimmed, matching what the Description setter does.
            description_= (description == null)? 
                                    DEFAULT_DESCRIPTION : description.Trim();

            XmlElement membersList = 
                XmlUtils.GetFirstMatchingChildXmlElement(customDeviceGroupElement,
                                                         "members", true);
            // Selects only the direct member children of members, in document order, which becomes
            // the member order of the group.
            XmlNodeList membersXmlElements = 
                membersList.SelectNodes("member");
            // Sizes the list to the number of member elements before they are added.
            members_ = new ArrayList(membersXmlElements.Count);

            Member member;
            foreach (XmlElement memberElement in membersXmlElements)
            {
                member = new Member(memberElement);
                AddMember(member);
            }
        }

        /// <summary>
        /// GetHashCode is based on Name, so rename a group only while it is not a key in a hashed
        /// collection.
        /// </summary>
        public string Name
        {
            get
            {
                return name_;
            }
            set
            {
                // An empty name passes this check; only null is refused.
                if (value == null) 
                {
                    throw new ArgumentNullException("Group name is null");
                }
                name_ = value;
            }
        }

        public int Size
        {
            get
            {
                return members_.Count;
            }
        }

		/// <summary>
		/// Fixed at construction; use ChangeGroupType to get the same members under another type.
		/// </summary>
		public CustomGroup.GroupTypes Type
		{
			get
			{
				return type_;
			}
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0 to Size-1.
        /// </summary>
        public Member GetMember(int index)
		{
            return (Member) members_[index];
		}

        /// <summary>
        /// Validation runs before the add, so a rejected member leaves the list unchanged. Returns
        /// the new member's index: with two members already present, the next add returns 2. Equal
        /// members are not detected, so the same member can be added twice.
        /// </summary>
        public int AddMember(Member Member)
        {
            TestMember_(type_, Member);
            members_.Add(Member);
            return members_.Count - 1;
        }

        /// <summary>
        /// Runs the same check as AddMember without changing the group. Only
        /// InvalidInvocationException becomes false; for FileTypes and Mixed groups, the
        /// InternalErrorException still propagates.
        /// </summary>
        public bool IsValid(Member member) 
        {
            bool result = true;

            try 
            {
                TestMember_(type_, member);
            }
            catch(InvalidInvocationException) 
            {
                result = false;
            }

            return result;
        }
        
        /// <summary>
        /// Later members shift down by one index.
        /// </summary>
        public void RemoveMember(int index)
        {
            members_.RemoveAt(index);
        }

        /// <summary>
        /// Uses Member.Equals, so it removes the first member with the same attributes even if it
        /// is a different object, and does nothing when no member matches.
        /// </summary>
        public void RemoveMember(Member member)
        {
            members_.Remove(member);
        }

        public void Clear()
        {
            members_.Clear();
        }

	    public string Description 
	    {
		    get { return description_;}
		    // Null is refused and the stored value is trimmed, so "  x " reads back as "x".
		    set 
		    {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }	
			    description_ = value.Trim();
            }
	     }

        /// <summary>
        /// Groups are equal when name, description, type and member count match and the members
        /// match pairwise in the same order; the same members in another order make the groups
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            if (obj == null)
            {
                return false;
            }

            CustomGroup otherId = obj as CustomGroup;

            if (otherId == null)
            {
                return false;
            }

            if (!Name.Equals(otherId.Name))                return false;
            if (!Description.Equals(otherId.Description))  return false;
            if (!Type.Equals(otherId.Type))                return false;
            if (!Size.Equals(otherId.Size))                return false;
            for(int i = 0; i < Size; i++) 
            {
                if (!GetMember(i).Equals(otherId.GetMember(i))) return false;
            }

            return true;
        }

        /// <summary>
        /// Hashes only the name, which equal groups always share, so the hash stays consistent with
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        /// <summary>
        /// The element is created in the given document but not attached, so the caller must append
        /// it. Members are written in list order, giving the shape the XML constructor reads back.
        /// </summary>
        public XmlElement ToXml(XmlDocument policy)
        {
            XmlElement root = policy.CreateElement("customGroup");
            XmlUtils.SetAttributeValue(root, "name", 
                                  Name, false);
            XmlUtils.SetAttributeValue(root, "type", 
                                  Type.ToString(), false);
            XmlUtils.SetAttributeValue(root, "description",
                                  Description, false);
            XmlElement members = policy.CreateElement("members");
            root.AppendChild(members);

            foreach (Member member in members_)
            {
                members.AppendChild(member.ToXml(policy));
            }

            return root;
        }

        /// <summary>
        /// Sorts the array in place. Ascending puts null entries first and descending puts them
        /// last. A non-group entry makes the comparer throw, which Array.Sort reports as
        /// InvalidOperationException.
        /// </summary>
        public static void SortByName(CustomGroup[] groups, bool ascending)
        {
            Array.Sort(groups, new ByNameComparer(ascending));
        }

        /// <summary>
        /// Orders by the enum's numeric value, which is declaration order from DeviceModels through
        /// Mixed.
        /// </summary>
        public static void SortByType(CustomGroup[] groups, bool ascending)
        {
            Array.Sort(groups, new ByTypeComparer(ascending));
        }

	    /// <summary>
	    /// Gives the group's XML as a single unindented string.
	    /// </summary>
	    public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Serializes into a throwaway document, so no policy document is touched.
        /// </summary>
        public string ToString(bool indent)
        {
            XmlDocument doc = new XmlDocument( );
            XmlElement elem = ToXml(doc);
            return XmlUtils.ToString(elem, indent);
        }

        /// <summary>
        /// Creates a new custom group that has the same members as 'source' but
        /// is of a different type
        /// </summary>
        /// <param name="source"></param>
        /// <param name="newMembershipType"></param>
        /// <returns></returns>
        public static CustomGroup ChangeGroupType(CustomGroup source, CustomGroup.GroupTypes newMembershipType)
        {
            // Each member is re-checked against the new type, so the call throws if a member lacks
            // an attribute that type needs, for example when moving DistinctDevices members
            // without ssid to WiFiLinks. The description is not carried over and resets to the
            // default. The Member objects themselves are shared with the source, not copied.
            CustomGroup result = new CustomGroup(source.Name, newMembershipType);
            for(int i = 0; i < source.Size; i++) 
            {
                result.AddMember(source.GetMember(i));
            }
            return result;
        }

        /// <summary>
        /// A member is an unordered set of named string attributes that applies no rules of its
        /// own; the containing group decides which attributes are required.
        /// </summary>
        public class Member
        {
            public static readonly string MULTIVALUE_SEPARATOR = ClientConstants.MultivalueDelimiter;

            /// <summary>
            /// Names of member attributes. LINK_TYPE and TYPE are both "type", so a Wi-Fi link type
            /// and a media type share one attribute key.
            /// </summary>
            public abstract class Attributes
            {
                //device attributes
                public const string DEVICE_ID = "deviceId";
                public const string DEVICE_COMPATIBLE_ID = "deviceCompatibleId";
                public const string DEVICE_INSTANCE_ID = "deviceInstanceId";
                public const string DEVICE_INFO = "deviceInfo";
                public const string PORT = "port";
                public const string DESCRIPTION = "description"; // common device/Wi-Fi
                public const string VENDOR = "vendor";
                public const string MODEL = "model";  // meaning of model attribut depends on the context
                public const string NOTES = "notes";  // device notes
                public const string SERIAL_NUMBER = "serialNumber";
                //Wi-Fi attributes
                public const string SSID = "ssid";
                public const string MAC = "mac";
                public const string ENCRYPT = "encrypt";
                public const string AUTH = "auth";
                public const string LINK_TYPE = "type";
                public const string AUTH_ENC_ENABLED = "authEncryptEnabled";
                //removable storage attributes
                public const string VOLUME_NAME = "volumeName";
                public const string LONG_FINGERPRINT = "longFingerprint";
                public const string SHORT_FINGERPRINT = "shortFingerprint";
                public const string SIZE = "size";
                public const string TYPE = "type";
                public const string TIME = "time";
                public const string IS_STORAGE = "IsStorage";
                public const string SUBSYS = "subsys";
                public const string REVISION = "revision";
                //HIDDest attributes
                public const string IS_FREE_TEXT = "isFreeText";
                public const string INSTANCES = "instances";
                public const string IS_KEYBOARD = "isKeyboard";
            }

            /// <summary>
            /// Keys compare ordinally and case-sensitively, and each name holds at most one value.
            /// </summary>
            private readonly IDictionary<string, string> attributes_;

            public Member()
            {
                attributes_ = new Dictionary<string, string>();
            }
            
            /// <summary>
            /// Copies every XML attribute by its local name, so attributes with the same local name
            /// in different namespaces collapse into one entry, with the later one winning. A wrong
            /// element name throws FormatException, unlike the group constructor's XmlException.
            /// </summary>
            public Member(XmlElement MemberElement) : this() 
            {
                if (! MemberElement.LocalName.Equals("member"))
                {
                    throw new FormatException(
                        string.Format(null, 
                                          "Invalid membership condition Xml element: {0}", MemberElement));
                }

                foreach(XmlAttribute attribute in MemberElement.Attributes) 
                {
                    SetAttribute(attribute.LocalName, 
                        XmlUtils.GetAttributeValue(MemberElement, attribute.LocalName, true));
                }
            }

            public override string ToString() 
            {
                XmlDocument doc = new XmlDocument( );
                XmlElement elem = ToXml(doc);
                return XmlUtils.ToString(elem, false);
            }

            /// <summary>
            /// Replaces any existing value stored under the same name.
            /// </summary>
            public void SetAttribute(string attributeName, string attributeValue)
            {
                Caltavex.Utils.ArgumentGuard.NotNullOrEmpty(attributeName);
                Caltavex.Utils.ArgumentGuard.NotNull(attributeValue);

                attributes_[attributeName] = attributeValue;
            }

            /// <summary>
            /// Null means the attribute is absent, and TestMember_ relies on this, so an attribute
            /// present with an empty value still counts as present.
            /// </summary>
            public string GetAttribute(string attributeName)
            {
                Caltavex.Utils.ArgumentGuard.NotNullOrEmpty(attributeName);

                return attributes_.ContainsKey(attributeName) ? attributes_[attributeName] : null;
            }

            public bool ContainsAttribute(string attributeName)
            {
                Caltavex.Utils.ArgumentGuard.NotNullOrEmpty(attributeName);

                return attributes_.ContainsKey(attributeName);
            }

            /// <summary>
            /// Writes one XML attribute per entry, in dictionary enumeration order, and returns the
            /// element unattached.
            /// </summary>
            public XmlElement ToXml(XmlDocument policy)
            {
                XmlAttribute newAttribute = null;
                XmlElement newXmlMemberElement = policy.CreateElement("member");
                foreach(string attributeName in attributes_.Keys)
                {
                    newAttribute = newXmlMemberElement.OwnerDocument.CreateAttribute(attributeName);
                    newAttribute.Value = attributes_[attributeName];
                    newXmlMemberElement.Attributes.Append(newAttribute);
                }
                return newXmlMemberElement;
            }

            /// <summary>
            /// Compares without regard to order: when the counts are equal and every key of this
            /// member is found in the other with the same value (ordinal, case-sensitive), both
            /// hold exactly the same attributes.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (this == obj)
                {
                    return true;
                }

                if (obj == null)
                {
                    return false;
                }

                Member otherId = obj as Member;

                if (otherId == null)
                {
                    return false;
                }

                if (attributes_.Count!= otherId.attributes_.Count) return false;
                foreach(string key in attributes_.Keys)
                {
                    if (!otherId.attributes_.ContainsKey(key))   return false;
                    if (!attributes_[key].Equals(otherId.attributes_[key])) return false;
                }

                return true;
            }

            /// <summary>
            /// Uses only the attribute count, which equal members share; members with the same
            /// count share a hash code.
            /// </summary>
            public override int GetHashCode()
            {
                return attributes_.Count;
            }

        }

        /// <summary>
        /// coefficient_ is 1 for ascending and -1 for descending, and every result is multiplied by
        /// it, which flips the whole ordering.
        /// </summary>
        private class ByNameComparer : IComparer
		{
            private const int RESULT_O1_GREATER_ = 1;
            private const int RESULT_O2_GREATER_ = -1;
            private const int RESULT_EQUAL_ = 0;
            private int coefficient_;

             public ByNameComparer(bool ascending)
            {
                coefficient_ = ascending? RESULT_O1_GREATER_ : RESULT_O2_GREATER_;
            }

            /// <summary>
            /// Example: in ascending order, names "Alpha" and "Beta" compare to -1 and Alpha sorts
            /// first; descending turns that into 1. string.CompareTo uses the current culture's
            /// rules.
            /// </summary>
            public int Compare(object o1, object o2)
            // Compares two items in an array. 
            {
                // Cheap checks first: nulls are lowest precedence , null == null
                if (o1 == null && o2 == null)
                {
                    return RESULT_EQUAL_;
                }
                
                if (o1 == null)
                {
                    return RESULT_O2_GREATER_ * coefficient_;
                }

                if (o2 == null)
                {
                    return RESULT_O1_GREATER_ * coefficient_;
                }

                CustomGroup device1 = o1 as CustomGroup;
                CustomGroup device2 = o2 as CustomGroup;

                if (device1 == null || device2 == null)
                {
                    throw new ArgumentException(
                        string.Format(null, "input object is not of type {0}", 
                                      typeof(CustomGroup)));
                }

                return coefficient_ * device1.Name.CompareTo(device2.Name);
            }

        }

        /// <summary>
        /// Uses the same null handling and sign flip as ByNameComparer, but is keyed on Type.
        /// </summary>
        private class ByTypeComparer : IComparer
        {
            private const int RESULT_O1_GREATER_ = 1;
            private const int RESULT_O2_GREATER_ = -1;
            private const int RESULT_EQUAL_ = 0;
            private int coefficient_;

            public ByTypeComparer(bool ascending)
            {
                coefficient_ = ascending? RESULT_O1_GREATER_ : RESULT_O2_GREATER_;
            }

            public int Compare(object o1, object o2)
            // Compares two items in an array. 
            {
                // Cheap checks first: nulls are lowest precedence , null == null
                if (o1 == null && o2 == null)
                {
                    return RESULT_EQUAL_;
                }
                
                if (o1 == null)
                {
                    return RESULT_O2_GREATER_ * coefficient_;
                }

                if (o2 == null)
                {
                    return RESULT_O1_GREATER_ * coefficient_;
                }

                CustomGroup device1 = o1 as CustomGroup;
                CustomGroup device2 = o2 as CustomGroup;

                if (device1 == null || device2 == null)
                {
                    throw new ArgumentException(
                        string.Format(null, "input object is not of type {0}", 
                                      typeof(CustomGroup)));
                }

                return coefficient_ * device1.Type.CompareTo(device2.Type);
            }
        }

        #region Private Methods

        /// <summary>
        /// Throws InvalidInvocationException naming the first required attribute found missing,
        /// checked in the order written. For example, a WiFiLinks member with only ssid is reported
        /// as missing mac.
        /// </summary>
        private static void TestMember_(CustomGroup.GroupTypes membershipType, Member condition)
        {
            switch (membershipType)
            {
                // Either attribute satisfies the rule; the check throws only when both are absent.
                case GroupTypes.DeviceModels:
                    if (condition.GetAttribute(Member.Attributes.DEVICE_ID) == null && 
                        condition.GetAttribute(Member.Attributes.DEVICE_COMPATIBLE_ID) == null)
                    {
                        throw new InvalidInvocationException(
                            "Missing attribute: {0}", Member.Attributes.DEVICE_ID + " or " + Member.Attributes.DEVICE_COMPATIBLE_ID);
                    }
                    break;
                case GroupTypes.DistinctDevices:
                    if (condition.GetAttribute(Member.Attributes.DEVICE_INSTANCE_ID) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                                                       Member.Attributes.DEVICE_INSTANCE_ID);
                    }
                    break;
                // All five Wi-Fi attributes are required, and LINK_TYPE reads the shared "type"
                // key.
                case GroupTypes.WiFiLinks:
                    if (condition.GetAttribute(Member.Attributes.SSID) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                                                       Member.Attributes.SSID);
                    }
                    if (condition.GetAttribute(Member.Attributes.MAC) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                                                       Member.Attributes.MAC);
                    }
                    if (condition.GetAttribute(Member.Attributes.AUTH) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                                                       Member.Attributes.AUTH);
                    }
                    if (condition.GetAttribute(Member.Attributes.ENCRYPT) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                                                       Member.Attributes.ENCRYPT);
                    }
                    if (condition.GetAttribute(Member.Attributes.LINK_TYPE) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                            Member.Attributes.LINK_TYPE);
                    }
                    break;
                // Media members need the volume name, both fingerprints, the size and the type.
                case GroupTypes.Media:
                    if (condition.GetAttribute(Member.Attributes.VOLUME_NAME) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                                                       Member.Attributes.VOLUME_NAME);
                    }
                    if (condition.GetAttribute(Member.Attributes.SHORT_FINGERPRINT) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                                                       Member.Attributes.SHORT_FINGERPRINT);
                    }
                    if (condition.GetAttribute(Member.Attributes.LONG_FINGERPRINT) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                                                       Member.Attributes.LONG_FINGERPRINT);
                    }
                    if (condition.GetAttribute(Member.Attributes.SIZE) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                                                       Member.Attributes.SIZE);
                    }
                    if (condition.GetAttribute(Member.Attributes.TYPE) == null)
                    {
                        throw new InvalidInvocationException("Missing attribute: {0}",
                            Member.Attributes.TYPE);
                    }
                    break;
                // Reached for FileTypes and Mixed, so no member can be added to groups of those
                // types.
                default:
                    throw new InternalErrorException("Unhandled membership type {0}", 
                                                          membershipType);
            }
        }

        #endregion

    }

}
