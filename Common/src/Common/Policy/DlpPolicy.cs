using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Runtime.Serialization;
using System.Globalization;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Serializable policy over an XML document with dlpPolicy as root, metadata (holding
	/// customAttributes) and bodies as children. bodies_ caches one parsed body per feature and is
	/// written back to the XML only by ToXml, BodiesString and SetBody.
	/// </summary>
	[Serializable]
	public class DlpPolicy : ISerializable, IEnumerable<BasePolicyBody>
	{
		
		/// <summary>
		/// Revision value for a policy that has never been saved. Revision itself is stored as text
		/// in the metadata element.
		/// </summary>
		public const UInt32 InitialRevision = 0;

		/// <summary>
		/// Element and attribute names of the policy XML. Changing any of them stops existing
		/// policy documents from loading.
		/// </summary>
		public abstract class Xml
		{
			public const String TAG_DLP_POLICY = "dlpPolicy";
			public const String TAG_BODY = "body";
			public const String TAG_BODIES = "bodies";
			public const String TAG_METADATA = "metadata";
			public const String TAG_CUSTOM_ATTRIBUTES = "customAttributes";
			public const String ATTR_NAME = "name";
			public const String ATTR_ID = "id";
			public const String ATTR_LAST_SAVED = "lastSaved";
			public const String ATTR_LAST_SAVED_BY = "lastSavedBy";
			public const String ATTR_REVISION = "revision";
			public const String ATTR_IS_VALID = "isValid";
			public const String ATTR_DESCRIPTION = "description";
			public const String ATTR_VERSION = "version";
			public const String ATTR_IS_PUBLISHED = "isPublished";
			public const String ATTR_SOURCE = "source";
			public const String ATTR_POLICY_OPTIONS = "policyOptions";
			public const String ATTR_READ_ONLY = "readOnly";
			public const String ATTR_FILTERED = "filtered";
			public const String ATTR_POLICY_VISIBILITY = "policyVisibility";
			public const String ATTR_USE_GLOBAL_POLICY_VISIBILITY = "useGlobalPolicyVisibility";
			public const String ATTR_UNCLASSIFIED_DEVICES_SECURITY = "unclassifiedDevicesSecurity";
			public const String ATTR_FEATURE = "feature";
			public const String ATTR_POLICY_PRIORITY = "priority";
			public const String ATTR_POLICY_DISTANCE = "distance";
			public const String ATTR_POLICY_NO_OVERRIDE = "noOverride";
			public const String ATTR_PUBLISH_REVISION = "publishRevision";
		}

		// must be same as in C++ version. appears in policy XML as dlpPolicy.attribute["version"].
		public static readonly int Version = 4;

		/// <summary>
		/// Used as the short date pattern of DATE_TIME_FORMAT, so LastSaved is written as, for
		/// example, 2020/03/07 plus the time.
		/// </summary>
		public const String DateFormat = "yyyy/MM/dd";

		public const String TimeFormat = "HH:mm:ss";

		/// <summary>
		/// Serialization key that tells the deserializing constructor whether "_id" and "_idType"
		/// were written.
		/// </summary>
		private const String HAS_ID = "hasId";

		private static readonly DateTimeFormatInfo DATE_TIME_FORMAT;

		/// <summary>
		/// DefaultPolicyOptions and DefaultUnclassifiedDeviceSecurity come from enum names, so they
		/// are set here and not as constants.
		/// </summary>
		static DlpPolicy()
		{
			DATE_TIME_FORMAT = new DateTimeFormatInfo();

			DATE_TIME_FORMAT.ShortDatePattern = DateFormat;

			DATE_TIME_FORMAT.ShortTimePattern = TimeFormat;

			// Stored as the enum name, which the Options getter later reads back with Enum.Parse.
			DefaultPolicyOptions = PolicyOptions.ApplyToMachineAndUser.ToString();

			DefaultUnclassifiedDeviceSecurity = SecurityActions.Block.ToString();
		}

		private XmlDocument policyXml_;

		private XmlElement rootElement_;

		private XmlElement metadataElement_;

		private XmlElement bodiesElement_;

		private XmlElement customAttributesElement_;

		private readonly Object id_;

		private bool isValid_;

		private bool readOnly_;

		private bool filtered_;

		/// <summary>
		/// Version attribute the document carried before HandleVersionMismatch_ overwrote it with
		/// Version. A new skeleton gets Version, so IsUpgraded reports false for it.
		/// </summary>
		private int originalVersion_;

		/// <summary>
		/// Holds EntityDescriptor items. AddAssociation keeps them free of duplicates by Equals.
		/// </summary>
		private readonly ArrayList associations_;

		private readonly bool builtin_;

		/// <summary>
		/// Keyed by feature name. Every key here must have a matching body element in
		/// bodiesElement_, or WriteBodiesCollection_ fails on a null element.
		/// </summary>
		private readonly Dictionary<String, BasePolicyBody> bodies_;

		public const String DefaultName = "Untitled";
		public const String DefaultDescription = "";
		public const String DefaultLastSavedBy = "Anonymous";
		public const String DefaultSource = "Unknown";
		public const bool DefaultReadOnly = false;
		public const bool DefaultFiltered = false;
		public static readonly String DefaultUnclassifiedDeviceSecurity;
		public static readonly String DefaultPolicyOptions;
		public const String DefaultPolicyVisibility = "true";
		public const String DefaultUseGlobalPolicyVisibility = "false";
		public const String FeaturesStringSeperator = ",";

		/// <summary>
		/// Reads back the keys written by GetObjectData, so names and types must match on both
		/// sides. The XML is reloaded without HandleVersionMismatch_, and originalVersion_ comes
		/// from the stream.
		/// </summary>
		public DlpPolicy(SerializationInfo info, StreamingContext ctxt)
		{
			id_ = null; // if id exists, it will overrite this value
			// load serialized data to member variables.
			if ((Boolean)info.GetValue(HAS_ID, typeof(Boolean)))
				id_ = info.GetValue("_id", Type.GetType((String)info.GetValue("_idType", typeof(String))));

			isValid_ = (Boolean)info.GetValue("_isValid", typeof(Boolean));

			originalVersion_ = (int)info.GetValue("_originalVersion", typeof(int));

			associations_ = (ArrayList)info.GetValue("_associations", typeof(ArrayList));

			readOnly_ = (Boolean)info.GetValue("_readOnly", typeof(Boolean));

			builtin_ = (Boolean)info.GetValue("_builtin", typeof(Boolean));

			filtered_ = (Boolean)info.GetValue("_filtered", typeof(Boolean));

			// Bodies are restored from the stream rather than rebuilt from the XML, so they stay
			// in the state they had when serialized.
			bodies_ = (Dictionary<String, BasePolicyBody>)info.GetValue("_bodies", typeof(Dictionary<String, BasePolicyBody>));

			// create the xml document from its string representation.
			String xmlString = (String)info.GetValue("xml", typeof(String));
			policyXml_ = new XmlDocument();
			policyXml_.PreserveWhitespace = true;
			policyXml_.LoadXml(xmlString);
			
			// Must run after LoadXml, because the element fields point into the newly loaded
			// document.
			InitXmlElements_();
		}

		#region props

		public int OriginalVersion
		{
			get
			{
				return originalVersion_;
			}
		}

		#endregion

		#region creation functions

		/// <summary>
		/// Builds an empty policy. The skeleton must exist before any attribute is set, because
		/// every setter writes into metadataElement_.
		/// </summary>
		private DlpPolicy(bool isValid, Object id, UInt32 revision, DateTime lastSaved, bool builtin)
		{
			CreateXmlSkeleton_();
			
			originalVersion_ = Version;

			isValid_ = isValid;

			id_ = id;

			builtin_ = builtin;

			associations_ = new ArrayList();

			bodies_ = new Dictionary<string, BasePolicyBody>();

			// Every getter that reads a required attribute throws if the attribute is absent, so
			// all of them are written here up front.
			XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_REVISION, revision.ToString(), false);

			XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_IS_PUBLISHED, false.ToString(), false);

			XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_SOURCE, DefaultSource, false);
			XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_POLICY_OPTIONS, DefaultPolicyOptions, false);
			XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_UNCLASSIFIED_DEVICES_SECURITY, DefaultUnclassifiedDeviceSecurity, false);
			XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_POLICY_VISIBILITY, DefaultPolicyVisibility, false);
			XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_USE_GLOBAL_POLICY_VISIBILITY, DefaultUseGlobalPolicyVisibility, false);

			Name = DefaultName;

			Description = DefaultDescription;

			LastSaved = lastSaved;

			LastSavedBy = DefaultLastSavedBy;

		}

		/// <summary>
		/// The XML is cloned, so the copy never shares nodes with the source. The clone still goes
		/// through HandleVersionMismatch_, which overwrites its revision.
		/// </summary>
		private DlpPolicy(DlpPolicy policy, Object id, UInt32 revision) : this(CloneXml_(policy), id, policy.BuiltIn)
		{
			// Overrides the revision that came from the cloned metadata.
			XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_REVISION, revision.ToString(), false);

			readOnly_	   = policy.readOnly_;
			filtered_	   = policy.filtered_;

			// Associations are re-added one by one through AddAssociation, so the new policy gets
			// its own list.
			CopyAssociations_(this, policy);
		}

		/// <summary>
		/// Creates a policy from a policy xml document.
		/// </summary>
		/// <remarks>
		/// <para>Upgrades the policy's xml to the latest version if needed.</para>
		/// <para>Structure the policy from the internal xml document.</para>
		/// </remarks>
		/// <param name="policyXml">must not be null</param>
		/// <param name="id">may be null if invalid policy</param>
		/// <param name="builtin"></param>
		private DlpPolicy(XmlDocument policyXml, Object id, bool builtin)
		{
			if (policyXml == null)
				throw new ArgumentNullException("policyXml");

			policyXml_ = policyXml;

			// Checks the root tag and records the original version. It runs before
			// InitXmlElements_, so a wrong root fails before any element lookup.
			HandleVersionMismatch_();

			policyXml_.PreserveWhitespace = true;

			id_ = id;

			builtin_ = builtin;

			isValid_ = true;

			associations_ = new ArrayList();			

			InitXmlElements_();			
			
			bodies_ = new Dictionary<String, BasePolicyBody>();
			// Rebuilds the parsed bodies from the XML that was passed in.
			FillBodiesCollection_();
			
		}

		/// <summary>
		/// Unpublished policy
		/// </summary>
		/// <param name="isValid"></param>
		/// <param name="id"></param>
		/// <param name="builtin"></param>
		/// <returns></returns>
		public static DlpPolicy CreatePolicy(bool isValid, Object id, UInt32 revision, bool builtin)
		{
			// A new policy is stamped with the current local time as its last-saved value.
			return new DlpPolicy(isValid, id, revision, DateTime.Now, builtin);
		}

		/// <summary>
		/// </summary>
		/// <param name="policyXml">
		/// must not be null.
		/// must have root tag "dlpPolicy"
		/// </param>
		/// <param name="id">
		/// must not be null nor empty.
		/// </param>
		/// <param name="builtin"></param>
		public static DlpPolicy CreatePolicy(XmlDocument policyXml, Object id, bool builtin)
		{
			return new DlpPolicy(policyXml, id, builtin);
		}

		/// <summary>
		/// Creates a copy with a different id and revision, copying external state info and associations
		/// </summary>
		/// <param name="policy">must not be null</param>
		/// <param name="id">may be null</param>
		/// <param name="revision">current version revision number</param>
		/// <returns>new policy</returns>
		public static DlpPolicy CreatePolicy(DlpPolicy policy, Object id, UInt32 revision)
		{
			// the policy constructor makes a copy of the given policy,
			// so the ownership here is exclusive.
			return new DlpPolicy(policy, id, revision);
		}

		/// <summary>
		/// Creates a policy from a policy xml fragment. The fragment must contain the dlpPolicy tag.
		/// </summary>
		/// <param name="policyXmlFragment">must not be null.</param>
		/// <param name="id">may be null</param>
		public static DlpPolicy CreatePolicy(String policyXmlFragment, Object id, bool builtin)
		{
			// A malformed fragment throws here, before any policy object exists.
			XmlDocument policyXml = XmlUtils.LoadXml(policyXmlFragment, true);

			return CreatePolicy(policyXml, id, builtin);
		}

		/// <summary>
		/// Creates a published copy with a different revision.
		/// </summary>
		/// <param name="policy">must not be null</param>
		/// <param name="revision">published version revision number</param>
		/// <returns>new policy</returns>
		public static DlpPolicy CreatePublishedPolicy(DlpPolicy policy, UInt32 revision)
		{
			// Keeps the source's id and changes only the revision.
			DlpPolicy published = new DlpPolicy(policy, policy.Id, revision);

			// Marks only the copy as published. The source policy is left unchanged.
			XmlUtils.SetAttributeValue(published.metadataElement_, Xml.ATTR_IS_PUBLISHED, true.ToString(), false);

			return published;
		}

		
		public static DlpPolicy CreateOfflinePolicy(bool builtin)
		{
			// Offline policies have no id, revision 0 and DateTime.MinValue as the last-saved
			// time.
			return new DlpPolicy(true, null, 0, DateTime.MinValue, builtin);
		}

		public static DlpPolicy CreateOfflinePolicy(String policyXmlFragment, bool builtin)
		{
			// Unlike the CreatePolicy string overload, this loads with a plain XmlDocument and
			// does not go through XmlUtils.LoadXml.
			XmlDocument policyXml = new XmlDocument();
			
			policyXml.LoadXml(policyXmlFragment);
			
			return CreateOfflinePolicy(policyXml, builtin);
		}

		public static DlpPolicy CreateOfflinePolicy(XmlDocument policyXml, bool builtin)
		{
			return new DlpPolicy(policyXml, null, builtin);
		}

		public static void CopyCustomAttributes(DlpPolicy from, DlpPolicy to)
		{
			if (from == null)
				throw new ArgumentNullException("from");
			
			if (to == null)
				throw new ArgumentNullException("to");

			// Custom attributes are copied one key at a time and overwrite same-named attributes
			// on the target. Attributes that exist only on the target remain.
			IDictionary attributes = from.GetCustomAttributes();

			foreach (String key in attributes.Keys) {
				to.SetCustomAttribute(key, (String)attributes[key]);
			}
		}

		#endregion
				
		#region props

		/// <summary>
		/// the source that created this policy. must not be null.
		/// </summary>
		/// <see cref="DefaultSource"/>
		public String Source
		{
			get
			{
				return XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_SOURCE, true);
			}

			set
			{
				if (value == null)
					throw new ArgumentNullException("Source");

				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_SOURCE, value, true);
			}
		}

		/// <summary>
		/// xml does not include isPublished attribute if policy is not published
		/// </summary>
		public bool IsPublished
		{
			get
			{
				// Boolean.Parse throws if the value is not "True" or "False" (case-insensitive).
				return Boolean.Parse(XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_IS_PUBLISHED, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_IS_PUBLISHED, value.ToString(), true);
			}
		}
		
		public bool IsValid
		{
			get
			{
				return isValid_;
			}
		}

		public Object Id
		{
			get
			{
				return id_;
			}
		}

		public bool BuiltIn
		{
			get
			{
				return builtin_;
			}
		}

		public String Name
		{
			get
			{
				return XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_NAME, true);
			}

			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				// Name is stored as a metadata attribute. FilterByName compares against it.
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_NAME, value, false);
			}
		}

		/// <summary>
		/// Cannot be null nor empty. Xml element must contain this attribute.
		/// create policy functions set this attribute to the <see cref='DefaultDescription'/> value.
		/// </summary>
		public String Description
		{
			get
			{
				return XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_DESCRIPTION, true);
			}

			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_DESCRIPTION, value, false);
			}
		}

		public DateTime LastSaved
		{
			get
			{
				String dateString = XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_LAST_SAVED, true);
				// Parsed with DATE_TIME_FORMAT, the same format that the setter writes.
				return Convert.ToDateTime(dateString, DATE_TIME_FORMAT);
			}

			set
			{
				// Writes the general date/time pattern (short date plus long time) in
				// DATE_TIME_FORMAT, which the getter can parse back.
				String dateString = value.ToString(DATE_TIME_FORMAT);
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_LAST_SAVED, dateString, false);
			}
		}

		public string PublishRevision
		{
			get
			{
				return XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_PUBLISH_REVISION, false);
			}
			set
			{
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_PUBLISH_REVISION, value, false);
			}

		}

		/// <summary>
		/// xml element must contain this attributes.
		/// create policy functions set this attribute to the <see cref="DefaultLastSavedBy"/> value.
		/// </summary>
		public String LastSavedBy
		{
			get
			{
				return XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_LAST_SAVED_BY, true);
			}

			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_LAST_SAVED_BY, value, false);
			}
		}

		public UInt32 Revision
		{
			get
			{
				// Throws if the revision is missing or is not a valid unsigned number.
				return UInt32.Parse(XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_REVISION, true));
			}
		}

		public PolicyOptions Options
		{
			get
			{
				return (PolicyOptions)Enum.Parse(typeof(PolicyOptions), XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_POLICY_OPTIONS, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_POLICY_OPTIONS, value.ToString(), false);
			}
		}

		public SecurityActions UnclassifiedDevicesSecurity
		{
			get
			{
				return (SecurityActions)Enum.Parse(typeof(SecurityActions), XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_UNCLASSIFIED_DEVICES_SECURITY, true));
			}
			set
			{
				// Only Allow and Block may be stored. Any other value throws and leaves the XML
				// unchanged.
				switch (value)
				{
					case SecurityActions.Allow:
					case SecurityActions.Block:
						XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_UNCLASSIFIED_DEVICES_SECURITY, value.ToString(), false);
						break;
					default:
						throw new ArgumentOutOfRangeException("value", value, "value can be only SecurityActions.Allow or SecurityActions.Block");
				}
			}
		}

		public int AssociationsCount
		{
			get
			{
				return associations_.Count;
			}
		}

		public Int64 Priority
		{
			get
			{
				Int64 result;
				string val = XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_POLICY_PRIORITY, false);
				// A missing or non-numeric priority reads as 0.
				if (!Int64.TryParse(val, out result))
					return 0;

				return result;
			}
			set
			{
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_POLICY_PRIORITY, value.ToString(), false);
			}
		}

		public int Distance
		{
			get
			{
				int result;
				string val = XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_POLICY_DISTANCE, false);
				// A missing or non-numeric distance reads as int.MaxValue, which sorts after every
				// stored distance.
				if (!int.TryParse(val, out result))
					return int.MaxValue;

				return result;
			}
			set
			{
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_POLICY_DISTANCE, value.ToString(), false);
			}
		}

		/// <summary>
		/// Defaults to false. Even if set to true, policy will remain writeable, since policy xml should not
		/// change by this (read only is "client" specific)
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return readOnly_;
			}

			set
			{
				readOnly_ = value;
			}
		}

		public bool NoOverride
		{
			get
			{
				bool result = false;
				string noOverStr = XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_POLICY_NO_OVERRIDE, false);
				// A missing attribute reads as false. A value that is present but not a boolean
				// throws.
				if (noOverStr != null)
					result = bool.Parse(noOverStr);
				return result;
			}
			set
			{
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_POLICY_NO_OVERRIDE, value.ToString(), false);
			}
		}

		/// <summary>
		/// Defaults to false. Even if set to true, policy will remain visible, since policy xml should not
		/// change by this (filtered is "client" specific)
		/// </summary>
		public bool Filtered
		{
			get
			{
				return filtered_;
			}

			set
			{
				filtered_ = value;
			}
		}

		/// <summary>
		/// Indicates if this policy should be shown in management console
		/// </summary>
		public bool PolicyVisibility
		{
			get
			{
				return Boolean.Parse(XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_POLICY_VISIBILITY, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_POLICY_VISIBILITY, value.ToString(), false);
			}
		}

		/// <summary>
		/// Features strings seperated by commas
		/// </summary>
		public String GetFeaturesString()
		{
			StringBuilder result = new StringBuilder();
			foreach (String feature in bodies_.Keys)
			{
				result.Append(feature);
				result.Append(FeaturesStringSeperator);
			}

			// remove last seperator
			if (result.Length > 0)
			{
				// Removes the trailing separator, so features "a" and "b" give "a,b". With no
				// bodies the result is an empty string.
				result.Remove(result.Length - FeaturesStringSeperator.Length, FeaturesStringSeperator.Length);
			}

			return result.ToString();
		}

		/// <summary>
		/// Features strings array
		/// </summary>
		public String[] GetFeaturesStrings()
		{
			String[] result = new String[bodies_.Keys.Count];
			bodies_.Keys.CopyTo(result, 0);
			return result;
		}

		/// <param name="feature">cannot be null or empty</param>
		public bool HasBody(String feature)
		{
			return GetBody(feature) != null;
		}

		/// <summary>
		/// returns true if any of the given features has a body
		/// </summary>
		/// <param name="features">must not be null</param>
		public bool HasBody(String[] features)
		{
			foreach (String feature in features)
			{
				if (GetBody(feature) != null)
					return true;
			}

			return false;
		}

		/// <summary>
		/// returns a body and the body version
		/// </summary>
		/// <param name="feature">cannot be null or empty</param>
		/// <param name="bodyVersion">is set to 1 if body does not exist in policy xml</param>
		/// <returns></returns>
		public BasePolicyBody GetBody(String feature, out int bodyVersion)
		{
			// Defaults to 1, both for a missing body and for a body element without a version
			// attribute.
			bodyVersion = 1;

			BasePolicyBody result = GetBody(feature);
			if (result == null)
				return null;

			// get body node and version
			XmlElement bodyElement = XmlUtils.GetFirstMatchingChildXmlElement(bodiesElement_, Xml.TAG_BODY, Xml.ATTR_FEATURE, feature, true);
			Object bodyVersionObject = XmlUtils.GetAttributeValue(bodyElement, Xml.ATTR_VERSION, false);
			if (bodyVersionObject != null)
				bodyVersion = Convert.ToInt32(bodyVersionObject);
			
			return result;
		}

		/// <summary>
		/// returns null if body does not exist
		/// </summary>
		/// <param name="feature">must not be null</param>
		/// <returns></returns>
		public BasePolicyBody GetBody(string feature)
		{
			BasePolicyBody result = null;

			// A key that is not present gives null rather than an exception. A null key still
			// throws inside Dictionary.
			if (bodies_.ContainsKey(feature))
			{
				result = bodies_[feature];
			}

			return result;
		}

		public void RemoveBody(String feature)
		{
			if (String.IsNullOrEmpty(feature))
				throw new ArgumentNullException("feature");

			// The XML element is removed only when the feature was actually in bodies_.
			if (bodies_.Remove(feature))
			{
				// not deleting null body (feature does not exist in body)
				XmlElement bodyElement = XmlUtils.GetFirstMatchingChildXmlElement(bodiesElement_, Xml.TAG_BODY, Xml.ATTR_FEATURE, feature, true);

				bodiesElement_.RemoveChild(bodyElement);
			}
		}

		/// <summary>
		/// Sets or replaces a body
		/// </summary>
		/// <param name="feature">must not be null nor empty. is assumed to be correct (will not perform check.)</param>
		/// <param name="body">must not be null</param>
		/// <param name="bodyVersion">
		/// Added to any new body xml tag. Body versions must be managed by the policy manager, and this version must be the current requested body version.
		/// </param>
		public void SetBody(string feature, BasePolicyBody body, int bodyVersion)
		{
			// save body to collection
			bodies_[feature] = body;
			
			// save body to xml
			// get body node and version
			XmlElement bodyElement = XmlUtils.GetFirstMatchingChildXmlElement(bodiesElement_, Xml.TAG_BODY, Xml.ATTR_FEATURE, feature, false);
			
			// create body element if required
			if (bodyElement == null)
			{
				// The feature attribute is set on first creation only. An existing element already
				// carries it.
				bodyElement = policyXml_.CreateElement(Xml.TAG_BODY);
				bodiesElement_.AppendChild(bodyElement);
				XmlUtils.SetAttributeValue(bodyElement, Xml.ATTR_FEATURE, feature, false);
			}

			// set the body's version and content
			try
			{
				XmlUtils.SetAttributeValue(bodyElement, Xml.ATTR_VERSION, bodyVersion.ToString(), false);
				// The body's text must be a valid XML fragment. A failure here is rethrown as
				// ArgumentException. By this point bodies_ is already updated and the version
				// attribute may already be written.
				bodyElement.InnerXml = body.ToString();
			}
			catch (Exception e)
			{
				throw new ArgumentException("Invalid policy body", "body", e);
			}
		}


		public void SetBody(BasePolicyBody body, int bodyVersion)
		{
			SetBody(body.FeatureName, body, bodyVersion);
		}

		public int BodiesCount
		{
			get
			{
				return bodies_.Count;
			}
		}

		/// <summary>
		/// returns bodies, or empty string if no bodies exist. 
		/// setting bodies will override all existing bodies.
		/// </summary>
		public String BodiesString
		{
			get
			{
				// make sure body xml nodes carry updated changes made by calls to setBody()
				WriteBodiesCollection_();

				return bodiesElement_.InnerXml;
			}

			set
			{
				if (value == null)
					value = string.Empty;

				try
				{
					// Replaces every body element. FillBodiesCollection_ then re-parses bodies_
					// from the new content.
					bodiesElement_.InnerXml = value;

					FillBodiesCollection_();
				}
				catch (Exception e)
				{
					throw new ArgumentException("Invalid policy bodies section", "value", e);
				}
			}
		}

		public IEnumerator<BasePolicyBody> GetEnumerator()
		{
			return bodies_.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return bodies_.Values.GetEnumerator();
		}

		public bool UseGlobalPolicyVisibility
		{
			get
			{
				return Boolean.Parse(XmlUtils.GetAttributeValue(metadataElement_, Xml.ATTR_USE_GLOBAL_POLICY_VISIBILITY, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_USE_GLOBAL_POLICY_VISIBILITY, value.ToString(), false);
			}				
		}

		#endregion

		#region Association

		public void AddAssociation(EntityDescriptor  association)
		{
			if (association == null)
				throw new ArgumentNullException("association");

			// Linear duplicate check by Equals. Adding an equal entry twice does nothing.
			foreach (EntityDescriptor ed in associations_)
			{
				if (association.Equals(ed))
					return;
			}

			associations_.Add(association);
		}

		public void AddAssociation(uint entityId, uint entityType, string entityName, bool readOnly)
		{
			if (entityName == null)
				throw new ArgumentNullException("entityName");

			if (entityName == string.Empty)
				throw new ArgumentException("Entity name cannot be an empty string.", "entityName");

			AddAssociation(new EntityDescriptor(entityId, entityType, entityName, readOnly));
		}

		public void AddAssociations(uint[] entityIds, uint[] entityTypes, string[] entityNames, bool[] readOnly)
		{
			if (entityIds == null)
				throw new ArgumentNullException("entityIds");

			if (entityTypes == null)
				throw new ArgumentNullException("entityTypes");

			if (entityNames == null)
				throw new ArgumentNullException("entityNames");

			// readOnly is not part of the length check. A shorter readOnly array throws
			// IndexOutOfRangeException partway through, after earlier entries have been added.
			if (entityIds.Length != entityTypes.Length || entityTypes.Length != entityNames.Length)
				throw new InvalidOperationException("Arrays length must be equal");

			for (int i = 0; i < entityIds.Length; i++)
			{
				AddAssociation(entityIds[i], entityTypes[i], entityNames[i], readOnly[i]);
			}
		}

		public void RemoveAssociation(uint entityId, uint entityType, string entityName, bool readOnly)
		{
			if (entityName == null)
				throw new ArgumentNullException("entityName");

			if (entityName == string.Empty)
				throw new ArgumentException("Entity name cannot be an empty string.", "entityName");

			RemoveAssociation(new EntityDescriptor(entityId, entityType, entityName, readOnly));
		}

		public void RemoveAssociation(EntityDescriptor entity)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");

			// Removes the first entry equal to entity. If there is no match, nothing happens.
			associations_.Remove(entity);
		}
		
		public void ClearAssociations()
		{
			associations_.Clear();
		}

		public IEnumerator GetAssociationsEnumerator()
		{
			return associations_.GetEnumerator();
		}

		/// <summary>
		/// Overrides target's current associations with those of this policy.
		/// </summary>
		/// <param name="to"></param>
		public void CopyAssociations(DlpPolicy to)
		{
			if (to == null)
				throw new ArgumentNullException("to");

			// Adds this policy's associations to the target. The target's existing entries are not
			// cleared first.
			CopyAssociations_(to, this);
		}

		#endregion

		/// <summary>
		/// Returns a policy xml document. must not be null nor empty.
		/// </summary>
		/// <param name="includeId">					
		/// If true, includes policy id as an attribute of metadata (id="value"). 
		/// If false, does not include id attribute in metadata, even if it exists in this class.
		/// 
		/// if policy does not exist in storage account (offline files for example), there is no need to include id.
		///				</param>
		public XmlDocument ToXml(bool includeId)
		{
			// make sure body xml nodes carry updated changes made by calls to setBody()
			lock (policyXml_)
				WriteBodiesCollection_();
			
			// add id if possible
			if (includeId && id_ != null)
				XmlUtils.SetAttributeValue(metadataElement_, Xml.ATTR_ID, id_.ToString(), false);

			// Returns the live internal document, not a copy. Changes made by the caller change
			// this policy.
			return policyXml_;
		}

		public DlpPolicy Copy(Object id)
		{
			// Goes through the XmlDocument constructor, so readOnly_ and filtered_ are reset to
			// false. isValid_ is copied explicitly.
			DlpPolicy result = CreatePolicy(CloneXml_(this), id, builtin_);
			result.isValid_ = IsValid;
			CopyAssociations_(result, this);
			return result;
		}

		/// <returns>IDictionary of all custom attributes.</returns>
		public IDictionary GetCustomAttributes()
		{			
			return XmlUtils.GetAttributeValueMap(customAttributesElement_);
		}


		public String GetCustomAttribute(String name)
		{
			return XmlUtils.GetAttributeValue(customAttributesElement_, name, false);
		}

		public void SetCustomAttribute(String name, String value)
		{
			XmlUtils.SetAttributeValue(customAttributesElement_, name, value, false);
		}

		/// <param name="originalVersion">is set to Version if no upgrade had to be done</param>
		public bool IsUpgraded(out int originalVersion)
		{
			originalVersion	= originalVersion_;

			// Compares against the version recorded at load time, because the stored attribute has
			// already been rewritten to Version.
			return originalVersion_ != Version;
		}

		/// <param name="indent"></param>
		/// <returns>a string representation of this instance that is not intended to be human readable.</returns>
		public virtual String ToString(bool indent)
		{
			return ToString(indent, false);
		}

		public virtual String ToString(bool indent, bool includeId)
		{
			// Goes through ToXml, so bodies are flushed before the XML is turned into text.
			return XmlUtils.ToString(ToXml(includeId).DocumentElement, indent);
		}
		
		
		/// <summary>
		/// </summary>
		/// <returns>Returns a human readable formatted string.</returns> 
		public override String ToString()
		{
			return ToString(true);
		}

		public static String ParsePolicyId(String policyXmlFragment)
		{
			XmlDocument xml = XmlUtils.LoadXml(policyXmlFragment, true);
			XmlElement metadataElement = (XmlElement)XmlUtils.GetNode(xml.DocumentElement, Xml.TAG_METADATA, true);

			// Returns null when the fragment carries no id attribute.
			return XmlUtils.GetAttributeValue(metadataElement, Xml.ATTR_ID, false);
		}

		public static DlpPolicy[] FilterByName(DlpPolicy[] policies, params String[] names)
		{
			// Holds, in order, the indices of matching policies. A policy is counted once even
			// when several names match it.
			int[] indices = new int[policies.Length];
			int numOfFilteredPolicies = 0;
			
			for (int i = 0; i < policies.Length; ++i)
				for (int j = 0; j < names.Length; ++j)
					if (policies[i].Name != null && policies[i].Name.Equals(names[j]))
					{
						indices[numOfFilteredPolicies++] = i;
						break;
					}

			DlpPolicy[] filteredPolicies = new DlpPolicy[numOfFilteredPolicies];
			
			for (int i = 0; i < numOfFilteredPolicies; ++i)
				filteredPolicies[i] = policies[indices[i]];

			return filteredPolicies;
		}

		/// <summary>
		///  Performs binary serialization of the data.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// serialize the policy xml
			info.AddValue("xml", ToString(true));

			// serialize id
			if (id_ != null)
			{
				info.AddValue(HAS_ID, true);
				info.AddValue("_id", id_);
				// The type name is stored so the constructor can ask for the same type when
				// reading "_id".
				info.AddValue("_idType", id_.GetType().FullName);
			}
			else
			{
				info.AddValue(HAS_ID, false);
			}

			info.AddValue("_isValid", isValid_);

			info.AddValue("_builtin", builtin_);

			info.AddValue("_originalVersion", originalVersion_);

			info.AddValue("_associations", associations_);

			info.AddValue("_readOnly", readOnly_);

			info.AddValue("_filtered", filtered_);

			info.AddValue("_bodies", bodies_);
		}

		#region helpers

		/// <summary>
		/// Sets policyXml_ and the relevant xml elements according to that xml document.
		/// </summary>
		private void InitXmlElements_()
		{
			rootElement_		= policyXml_.DocumentElement;
			// The true flag means the lookup requires the element, so a document without metadata
			// or bodies fails here.
			metadataElement_	= (XmlElement)XmlUtils.GetNode(rootElement_, Xml.TAG_METADATA, true);
			bodiesElement_		= (XmlElement)XmlUtils.GetNode(rootElement_, Xml.TAG_BODIES, true);

			customAttributesElement_ = (XmlElement)XmlUtils.GetNode(metadataElement_, Xml.TAG_CUSTOM_ATTRIBUTES, true);
		}

		/// <summary>
		/// Creates a blank policy xml structure, and sets policyXml_ with the relevant xml elements.
		/// </summary>
		private void CreateXmlSkeleton_()
		{
			policyXml_			= new XmlDocument();
			policyXml_.PreserveWhitespace = true;
			rootElement_		= policyXml_.CreateElement(Xml.TAG_DLP_POLICY);
			metadataElement_	= policyXml_.CreateElement(Xml.TAG_METADATA);
			bodiesElement_		= policyXml_.CreateElement(Xml.TAG_BODIES);
            customAttributesElement_ = policyXml_.CreateElement(Xml.TAG_CUSTOM_ATTRIBUTES);

			// Order matters: root, then metadata holding customAttributes, then bodies.
			// InitXmlElements_ later looks up these same names.
			policyXml_.AppendChild(rootElement_);
			rootElement_.AppendChild(metadataElement_);
            metadataElement_.AppendChild(customAttributesElement_);
            rootElement_.AppendChild(bodiesElement_);

			
			// A new document is always at the current Version.
			XmlUtils.SetAttributeValue(rootElement_, Xml.ATTR_VERSION, Version.ToString(), false);
		}

		/// <summary>
		/// Fills bodies_ using the current bodiesElement_.
		/// </summary>
		private void FillBodiesCollection_()
		{
			// clear collection
			bodies_.Clear();

			// add bodies
			foreach (XmlNode xmlNode in bodiesElement_.GetElementsByTagName(Xml.TAG_BODY))
			{
				XmlElement bodyElement = xmlNode as XmlElement;
				String feature = XmlUtils.GetAttributeValue(bodyElement, Xml.ATTR_FEATURE, false);
				// Elements without a feature are skipped. A repeated feature makes Dictionary.Add
				// throw.
				if (!String.IsNullOrEmpty(feature))
					bodies_.Add(feature, SecurityFeatures.InstantiateBody(feature, bodyElement.InnerXml));
			}

		}       

		/// <summary>
		/// Flush all changes made to collection objects to their respective xml elements.
		/// </summary>
		private void WriteBodiesCollection_()
		{
			foreach (BasePolicyBody body in bodies_.Values)
			{
				XmlElement bodyElement = XmlUtils.GetFirstMatchingChildXmlElement(bodiesElement_, Xml.TAG_BODY, Xml.ATTR_FEATURE, body.FeatureName, false);
				// Overwrites the XML content with the current state of each body object.
				bodyElement.InnerXml = body.ToString();
			}
		}

		/// <summary>
		/// Upgrades policy according to the policy document version
		/// </summary>
		private void HandleVersionMismatch_()
		{
			if (policyXml_.DocumentElement.Name != Xml.TAG_DLP_POLICY)
				throw new ArgumentException("input XML document is not a DLP Policy XML");

			// remember policy's original version.
			originalVersion_ = Int32.Parse(XmlUtils.GetAttributeValue(policyXml_.DocumentElement, Xml.ATTR_VERSION, true));

			// change the policy's version attribute
			XmlUtils.SetAttributeValue(policyXml_.DocumentElement, Xml.ATTR_VERSION, Version.ToString(), false);
		}

		/// <summary>
		/// The policy's XML with its bodies written in, cloned under the lock that ToXml writes them
		/// under, so copies made on several threads at once of one cached policy never interleave.
		/// </summary>
		private static XmlDocument CloneXml_(DlpPolicy policy)
		{
			lock (policy.policyXml_)
				return (XmlDocument)policy.ToXml(false).Clone();
		}

		private static void CopyAssociations_(DlpPolicy targetPolicy, DlpPolicy sourcePolicy)
		{
			foreach (EntityDescriptor ed in sourcePolicy.associations_)
			{
				// Copies field by field into new EntityDescriptor instances, so the two policies
				// share no descriptors.
				targetPolicy.AddAssociation(ed.EntityId, ed.EntityType, ed.EntityName, ed.ReadOnly);
			}
		}

		#endregion
	}
}
