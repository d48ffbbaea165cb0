using System;
using System.Xml;
using System.Runtime.Serialization;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Events
{
	/// <summary>
	/// Defines an event action, like sending an e-mail message or running a specific application.
	/// This class also serves as a serializer and wrapper for the eventAction xml fragment returned
	/// by the server.
	/// </summary>
	[Serializable]
	public class EventAction : ISerializable
	{
		/// <summary>
		/// This is the key under which the whole element is stored as one XML string, so renaming
		/// it breaks reading data serialized earlier.
		/// </summary>
		private const string SerializationInfo_ = "_eventActionXmlFragment";

		/// <summary>
		/// Creates a new event action.
		/// </summary>
		/// <param name="id">Id</param>
		/// <param name="name">Name</param>
		/// <param name="type">Type</param>
		/// <param name="details">Action details</param>
		public EventAction(int id, string name, string type, string details)
			: this(new XmlDocument().CreateElement(Xml.TagEventAction))
		{
			Id = id;
			Name = name;
			Type = type;
			Details = details;
		}//ctor

		/// <summary>
		/// Creates a new EventAction wrapper for the specified eventActionXml element (the root element).
		/// </summary>
		/// <param name="eventActionXml">XmlElement representing the eventAction root element of an eventActions schema node.</param>
		public EventAction(XmlElement eventActionXml)
		{
			if (eventActionXml == null) { throw new ArgumentNullException("eventActionXml"); }

			Init_(eventActionXml);
		}//ctor

		/// <summary>
		/// Creates a new EventAction wrapper for the specified eventActionXmlFragment string.
		/// </summary>
		/// <param name="eventActionXmlFragment">string representing the eventAction root element of an eventActions schema node.</param>
		public EventAction(string eventActionXmlFragment)
			: this(XmlUtils.LoadXml(eventActionXmlFragment, false).DocumentElement)
		{}//ctor

		/// <summary>
		/// .NET Serialization support ctor.
		/// </summary>
		public EventAction(SerializationInfo info, StreamingContext ctxt)
		{
			// Deserialization reparses the stored string, so the object gets a new document of its
			// own instead of sharing nodes with the source.
			Init_((string) info.GetValue(SerializationInfo_, typeof(string)));
		}//ctor

		#region properties

		public int Id
		{
			// Id is parsed from the attribute text on every read, so non-numeric text makes
			// Convert throw.
			get { return Convert.ToInt32(XmlUtils.GetAttributeValue(eventActionXml_, Xml.AtrId, true)); }
			set { XmlUtils.SetAttributeValue(eventActionXml_, Xml.AtrId, value.ToString(), false); }
		}//Id

		public string Name
		{
			get { return XmlUtils.GetAttributeValue(eventActionXml_, Xml.AtrName, true); }
			set { XmlUtils.SetAttributeValue(eventActionXml_, Xml.AtrName, value, false); }
		}//Name

		public string Type
		{
			get { return XmlUtils.GetAttributeValue(eventActionXml_, Xml.AtrType, true); }
			set { XmlUtils.SetAttributeValue(eventActionXml_, Xml.AtrType, value, false); }
		}//Type

		public string Details
		{
			get { return XmlUtils.GetAttributeValue(eventActionXml_, Xml.AtrDetails, true); }
			set { XmlUtils.SetAttributeValue(eventActionXml_, Xml.AtrDetails, value, false); }
		}//Details
		#endregion //properties 

		/// <summary>
		/// Sets a property value.  Properties are implemented as EventActions/EventAction/properties/*.
		/// Each property represents an attribute in the properties element.
		/// </summary>
		public void SetProperty(string propertyName, string propertyValue)
		{
			// Properties are attributes of the properties child, so setting a name that already
			// exists overwrites its value.
			XmlUtils.SetAttributeValue(propertiesXml_, propertyName, propertyValue, false);
		}//SetProperty

		/// <summary>
		/// Gets a property value.  Properties are implemented as EventActions/EventAction/properties/*.
		/// Each property represents an attribute in the properties element.
		/// </summary>
		public string GetProperty(string propertyName)
		{
			return XmlUtils.GetAttributeValue(propertiesXml_, propertyName, true);
		}//GetProperty


		#region ISerializable Members

		/// <summary>
		/// Gets serialization info (.NET support).
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The stored form is the ToString output, so GetObjectData and the deserialization
			// ctor must stay in the same format.
			info.AddValue(SerializationInfo_, ToString());
		}//GetObjectData

		#endregion

		/// <summary>
		/// Overrides the standard Object.ToString() to get the serialized form of the
		/// wrapped eventAction element as an xml fragment.
		/// </summary>
		public override string ToString()
		{
			return XmlUtils.ToString(eventActionXml_, true);
		}//ToString

		/// <summary>
		/// Returns the underlying eventActionXml element.
		/// </summary>
		public XmlElement ToXml()
		{
			// The live element is returned, not a copy, so edits to it change this object
			// directly.
			return eventActionXml_;
		}//ToXml

		/// <summary>
		/// Clears all existing properties
		/// </summary>
		public void ClearProperties()
		{
			// Removing the child drops all properties. Init_ then finds no properties child and
			// appends an empty one, so propertiesXml_ always refers to a child of the element.
			eventActionXml_.RemoveChild(propertiesXml_);
			Init_(eventActionXml_);
		}//ClearProperties

		#region private methods

		private void Init_(XmlElement eventActionXml)
		{
			eventActionXml_ = eventActionXml;
			// Only a direct child named properties is matched. If there are several, only the
			// first is used.
			propertiesXml_ = (XmlElement) eventActionXml_.SelectSingleNode(Xml.TagProperties);

			if (propertiesXml_ == null)
			{
				// The new node must be created from the element's own OwnerDocument, because nodes
				// from another document cannot be appended.
				propertiesXml_ = eventActionXml_.OwnerDocument.CreateElement(Xml.TagProperties);
				eventActionXml_.AppendChild(propertiesXml_);
			}
		}//Init_

		private void Init_(string eventActionXmlFragment)
		{
			Init_(XmlUtils.LoadXml(eventActionXmlFragment, false).DocumentElement);
		}//Init_

		#endregion //private methods


		#region data fields

		private XmlElement eventActionXml_;
		private XmlElement propertiesXml_;

		/// <summary>
		/// XML utility class.
		/// </summary>
		public static class Xml
		{
			public const string TagEventAction = "eventAction";
			public const string TagProperties = "properties";

			public const string AtrId = "id";
			public const string AtrName		= "name";
			public const string AtrType		= "type";
			public const string AtrDetails	= "details";
		}
		#endregion //data fields
	}//EventAction
}
