/*
 * Holds a sparse set of query criteria keyed by the Fields enum and round-trips it through XML by
 * implementing IXmlSerializable. WriteXml emits a QueryFields element with one item per field that
 * has been set, each holding a key (the enum name) and a value, and ReadXml consumes that same
 * shape from inside the enclosing wrapper element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Caltavex.Common.Events
{
	public class QueryData:IXmlSerializable
	{
		public enum Fields
		{
			EventId,
			EventScope,
			User,
			Machine,
			ClassificationName,
			DeviceName,
			VendorId,
			ProductId,
			GmtTime,
			OSName,
			FileName,
			FileType
		}

		#region Variables

		private Dictionary<Fields, string> _queryFields;
		#endregion

		public QueryData()
		{
			_queryFields = new Dictionary<Fields, string>();
		}

		/// <summary>
		/// Unset fields read as null rather than throwing, and assigning replaces any earlier value
		/// for that field.
		/// </summary>
		public string this[Fields field]
		{
			get {   
					if (!_queryFields.ContainsKey(field))
						return null;

					return _queryFields[field]; }
			set { _queryFields[field] = value;}
		}

		#region XML Serialization

		private const string QUERY_FIELDS_TAG = "QueryFields";
		private const string ITEM_TAG = "item";
		private const string KEY_TAG = "key";
		private const string VALUE_TAG = "value";

	
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{						
			reader.Read();
			reader.MoveToContent();
			// Captured before ReadStartElement consumes the tag, because an empty QueryFields has
			// no end tag; in that case the first ReadEndElement below closes the enclosing wrapper
			// and the second is skipped.
			bool queryFieldsEmpty = reader.IsEmptyElement;
			reader.ReadStartElement(QUERY_FIELDS_TAG);
            while (reader.NodeType != XmlNodeType.EndElement)
			{
				reader.ReadStartElement(ITEM_TAG);
				// An unknown key name makes Enum.Parse throw, and a key repeated in the XML makes
				// the Add below throw.
				Fields key = (Fields)Enum.Parse(typeof(Fields),reader.ReadElementString(KEY_TAG));
				string value = reader.ReadElementString(VALUE_TAG);
				reader.ReadEndElement();
				reader.MoveToContent();
				_queryFields.Add(key, value);
			}

			reader.ReadEndElement();
			if (!queryFieldsEmpty)
				reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(QUERY_FIELDS_TAG);
			foreach (Fields key in _queryFields.Keys)
			{
				string value = _queryFields[key];
				writer.WriteStartElement(ITEM_TAG);
				writer.WriteElementString(KEY_TAG, key.ToString());
				writer.WriteElementString(VALUE_TAG, value);              
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		#endregion
	}
}
