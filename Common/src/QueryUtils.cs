/*
 * Moves Query objects to and from an XML file, and turns single typed values into Property
 * elements and back. ExportQueries writes a Queries root holding one Query element per query.
 * ImportQueries reads the same /Queries/Query path back through a localizer, so the two form a
 * round trip. CreatePropertyNode stores a value as value, type and assembly attributes, with list
 * items nested under a Values child, and CreatePropertyObject decodes that same shape. A nested
 * SerializationBinder maps two older QueryBody type names onto the QueryBodyV30 types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

using Caltavex.Common.Events;
using Caltavex.Utils;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    namespace Common
    {
        namespace Queries
        {
            public static class QueryUtils
            {
                #region Xml Schema

                /// <summary>
                /// Element and attribute names shared by the export, import and property code;
                /// changing one stops files written with the old name from being read the same way.
                /// </summary>
                public static class Xml
                {
                    public const string ATTR_NAME_ = "name";
                    public const string ATTR_VALUE_ = "value";
                    public const string ATTR_TYPE_ = "type";
                    public const string ATTR_ASSEMBLY_ = "assembly";
                    public const string Queries = "Queries";
                    public const string Query = "Query";
                    public const string Values = "Values";
                    public const string Value = "Value";
                    public const string Property = "Property";
                    public const string Body = "Body";
                    public const string Id = "Id";
                    public const string Type = "Type";
                    public const string Name = "Name";
                    public const string Mutable = "Mutable";
                    public const string CreatedBy = "CreatedBy";
                    public const string LastModifiedDate = "LastModifiedDate";
                    public const string LastViewedDate = "LastViewedDate";
                    public const string Description = "Description";
                    public const string Version = "Version";
                    public const string Default = "Default";
                }

                #endregion

                public static void ExportQueries(Query[] queries, string fileName)
                {
                    XmlDocument container = new XmlDocument();
                    XmlNode queriesNode = container.CreateElement(Xml.Queries);
                    container.AppendChild(queriesNode);
                    XmlNode queryNode;
                    foreach (Query query in queries)
                    {
                        queryNode = queriesNode.AppendChild(container.CreateElement(Xml.Query));
                        // Only the inner XML of each query's own Query element is copied into a
                        // fresh element, so attributes on that element are not carried over; an
                        // empty array still writes a file with an empty Queries root.
                        queryNode.InnerXml = query.ToXml().SelectSingleNode("/" + Xml.Query).InnerXml;
                    }

                    // XmlDocument.Save overwrites fileName if the file already exists.
                    container.Save(fileName);
                }

                public static ICollection<Query> ImportQueries(string fileName, ILocalizer localizer)
                {
                    // The file is read through LocalizationUtils with the given localizer rather
                    // than loaded directly.
                    XmlDocument queriesDoc = LocalizationUtils.ReadLocalizedFile(fileName, localizer);
                    XmlNodeList queryList = queriesDoc.SelectNodes("/" + Xml.Queries + "/" + Xml.Query);
                    List<Query> queries = new List<Query>();
                    foreach (XmlNode queryNode in queryList)
                    {
                        // Each Query is built from the node's full outer XML, including the Query
                        // element itself.
                        queries.Add(new Query(queryNode.OuterXml));
                    }
                    return queries;

                }

                #region Property methods

                public static object CreatePropertyObject(XmlNode node)
                {
                    // Attributes are read by literal names that match the Xml ATTR constants; if
                    // one is missing, the indexer returns null and the .Value access throws
                    // NullReferenceException.
                    string value = node.Attributes["value"].Value;
                    string type = node.Attributes["type"].Value;
                    string assembly = node.Attributes["assembly"].Value;

                    object retObj = null;
                    // An empty type string is how CreatePropertyNode records a null value, so it
                    // decodes back to null without calling GetTypedObject.
                    if (type.Length != 0)
                        retObj = ReflectionUtils.GetTypedObject(value, type, assembly);
                    IList retAsList = retObj as IList;
                    // Non-list results are returned as built; only an IList is then filled from
                    // the nested items.
                    if (retAsList == null)
                        return retObj;

                    // Items are read from Values/Property children, the shape CreatePropertyNode
                    // writes for list elements.
                    XmlNodeList valuesNodeList = node.SelectNodes("./" + Xml.Values + "/" + Xml.Property);
                    foreach (XmlNode valueNode in valuesNodeList)
                    {
                        value = valueNode.Attributes["value"].Value;
                        type = valueNode.Attributes["type"].Value;
                        assembly = valueNode.Attributes["assembly"].Value;

                        // there are no "lists of lists", so skip to what ends up in the list
                        retAsList.Add(ReflectionUtils.GetTypedObject(value, type, assembly));
                    }
                    return retAsList;
                }

                public static XmlNode CreatePropertyNode(XmlDocument context, string name, object value)
                {
                    // Empty strings stand for null: all three attributes are written empty when
                    // value is null.
                    string valueString = "";
                    string type = "";
                    string assembly = "";
                    if (value != null)
                    {
                        valueString = ReflectionUtils.ToString(value);
                        // The type is the full name given by Type.ToString and the assembly is
                        // only its short name; CreatePropertyObject passes both back to
                        // ReflectionUtils.GetTypedObject.
                        type = value.GetType().ToString();
                        assembly = value.GetType().Assembly.GetName().Name;
                    }

                    XmlNode node = context.CreateElement(Xml.Property);
                    IList list = value as IList;
                    // Each list item becomes a nested Property element named Value through a
                    // recursive call, so a list holding 1 and 2 gives one Values child with two
                    // Property elements.
                    if (list != null)
                    {
                        // save off list elements
                        XmlNode values = node.AppendChild(context.CreateElement(Xml.Values));
                        foreach (object val in list)
                            values.AppendChild(CreatePropertyNode(context, Xml.Value, val));
                    }

                    // Attributes are added after any Values child has been appended; for a list,
                    // the value attribute still holds ReflectionUtils.ToString of the whole list.
                    XmlAttribute attr = node.Attributes.Append(context.CreateAttribute("name"));
                    attr.Value = name;
                    attr = node.Attributes.Append(context.CreateAttribute("value"));
                    attr.Value = valueString;
                    attr = node.Attributes.Append(context.CreateAttribute("type"));
                    attr.Value = type;
                    attr = node.Attributes.Append(context.CreateAttribute("assembly"));
                    attr.Value = assembly;
                    return node;
                }

                #endregion

                #region Body Serialization

                #region V30 body

                public static Query.QueryBody DeserializeQueryBodyV30(string serializedQueryBody)
                {
                    return null;
                }

                private class QueryBodyV30SerializationBinder : SerializationBinder
                {
                    private const string QueryBodyV30TypeName = "Caltavex.Common.Event.QueryBody";
                    private const string QueryBodyPropertiesV30TypeName =
                        "Caltavex.Common.Event.QueryBody+Properties";

                    /// <summary>
                    /// The two legacy type names must match exactly, and they are redirected to
                    /// QueryBodyV30 and its Properties type.
                    /// </summary>
                    public override Type BindToType(string assemblyName, string typeName)
                    {
                        if (typeName.Equals(QueryBodyV30TypeName))
                        {
                            return typeof(QueryBodyV30);
                        }
                        else if (typeName.Equals(QueryBodyPropertiesV30TypeName))
                        {
                            return typeof(QueryBodyV30.Properties);
                        }

                        // Any other type is resolved using only the first comma-separated part of
                        // the assembly name, which drops version, culture and key token; if that
                        // first part is MyLib, the lookup string becomes typeName, MyLib.
                        // Type.GetType returns null when no such type is found.
                        string[] assemblyNameParts = assemblyName.Split(',');

                        return Type.GetType(String.Format("{0}, {1}", typeName, assemblyNameParts[0]));
                    }
                }

                #endregion

                #endregion
            }
        }
    }
}
