/*
 * Holds a saved query: metadata such as Id, name, author, dates and flags, plus a QueryBody that
 * maps column names to filters for one data source type. Both classes round-trip through XML.
 * Query.ToXml writes Property nodes and a Body element, the XmlNode constructor reads them back
 * and passes the Body element to QueryBody, and binary serialization stores the same XML string.
 * The static DatasourceConfig must be set before any QueryBody is built, because every body
 * constructor reads the data source's columns from it. ToPredicate turns the enabled filters into
 * a single predicate joined with AND.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using Caltavex.Utils.DB;
using Caltavex.Utils.Xml;
using System.Reflection;


namespace Caltavex.Common.Queries {
    /// <summary>
    /// Represents a query
    /// </summary>
    [Serializable]
    public class Query : ISerializable {

        /// <summary>
        /// Represents offline query - Id = -1
        /// </summary>
        public const long OfflineQueryId = -1;
        /// <summary>
        /// Represents a dynamic query - Id = -2
        /// </summary>
        public const long DynamicQueryId = -2;

        /// <summary>
        /// Represents the version for the current storage xml format.
        /// Must be updated whenever changing the xml storage format
        /// </summary>
        public const int VERSION = 3; 

        /// <summary>
        /// Shared by all queries and bodies; QueryBody reads it directly to find a data source's
        /// columns and their filters.
        /// </summary>
        private static DataSourceConfig datasourceConfig_;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary> 
        /// <param name="queryXmlString">Xml Representaion of Query</param>
        /// <exception cref="ArgumentNullException">query string is null</exception>
        /// <exception cref="XmlException">queryXmlString is not a valid XML document</exception>
        public Query(String queryXmlString)
            : this(XmlUtils.LoadXml(queryXmlString,false))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary> 
        /// <param name="queryXml">Query Xml Node</param>
        /// <exception cref="ArgumentNullException">query string is null</exception>
        /// <exception cref="XmlException">queryXmlString is not a valid XML document</exception>
        public Query(XmlNode queryXml)
        {
            if (queryXml == null)
            {
                throw new ArgumentNullException("queryXml");
            }
            else
            {
                // The XPath is absolute, so it finds the Query element at the document root even
                // when queryXml is a node inside the document; the Version property that ToXml
                // writes is not read here.
                XmlNode query = queryXml.SelectSingleNode("/Query");

                // Each property is found by its name attribute, converted by
                // QueryUtils.CreatePropertyObject and then cast; unboxing throws
                // InvalidCastException if the returned object is not of the cast type.
                this.Id = (long) QueryUtils.CreatePropertyObject(query.SelectSingleNode("./Property[@name='Id']"));
                this.Name = (string)QueryUtils.CreatePropertyObject(query.SelectSingleNode("./Property[@name='Name']"));
                this.Type = (DataSource.Types)QueryUtils.CreatePropertyObject(query.SelectSingleNode("./Property[@name='Type']"));
                this.CreatedBy = (string)QueryUtils.CreatePropertyObject(query.SelectSingleNode("./Property[@name='CreatedBy']"));
                this.LastModifiedDate = (DateTime)QueryUtils.CreatePropertyObject(query.SelectSingleNode("./Property[@name='LastModifiedDate']"));
                this.LastViewedDate = (DateTime)QueryUtils.CreatePropertyObject(query.SelectSingleNode("./Property[@name='LastViewedDate']"));
                this.Description = (string)QueryUtils.CreatePropertyObject(query.SelectSingleNode("./Property[@name='Description']"));
                this.Mutable = (bool)QueryUtils.CreatePropertyObject(query.SelectSingleNode("./Property[@name='Mutable']"));
                // The Body element is turned back into a string and parsed again as a document of
                // its own, which is where the body version check and filter parsing take place.
                this.Body = new QueryBody(query.SelectSingleNode("./Body").OuterXml);
                this.Default = (bool)QueryUtils.CreatePropertyObject(query.SelectSingleNode("./Property[@name='Default']"));
            }
        }

        /// <summary>
        /// Starts an offline query with Id -1, default dates (DateTime.MinValue) and a body holding
        /// the data source's column filters, so DatasourceConfig must already be set.
        /// </summary>
        private Query(DataSource.Types datasourceType)
        {
            this.Id = OfflineQueryId;
            this.Type = datasourceType;
            this.Name = null;
            this.CreatedBy = null;
            this.LastModifiedDate = new DateTime();
            this.LastViewedDate = new DateTime();
            this.Description = null;
            this.Mutable = true;
            this.Default = false; //is Not a Default Query
            this.Body = new QueryBody(datasourceType);
        }

        /// <summary>
        /// Applies the same defaults as the offline constructor, then replaces the Id.
        /// </summary>
        private Query(DataSource.Types datasourceType, long id)
            : this(datasourceType)
        {
            this.Id = id;
        }

        /// <summary>
        /// Constructor called during deserialization-
        /// Deserialize the object
        /// </summary>
        /// <param name="info">serializtion info</param>
        /// <param name="context">streaming context</param>
        public Query(SerializationInfo info, StreamingContext context)
            : this(info.GetString("QueryXmlString"))
        {
        }

        #endregion
        #region Properties
        public static DataSourceConfig DatasourceConfig
        {
            get { return datasourceConfig_; }
            set { datasourceConfig_ = value; }
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see StreamingContext) for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stores the whole query as its XML string; the deserialization constructor passes
            // that string to the string constructor, so serialization follows the same path as
            // ToXml and the XmlNode constructor.
            info.AddValue("QueryXmlString", this.ToXml().OuterXml);
        }

        #endregion

        public long Id { get; set; }

        /// <summary>
        /// Set only by the constructors, so a query's data source type cannot change afterwards.
        /// </summary>
        public DataSource.Types Type { get; private set; }

        public string Name { get; set; }

        public string CreatedBy { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public DateTime LastViewedDate { get; set; }

        public string Description { get; set; }


        public QueryBody Body { get; set; }

        public int Version
        {
            get { return VERSION; }
        }

        /// <summary>
        /// True for both the offline Id (-1) and the dynamic Id (-2); for example, a query from
        /// CreateOffline has Id -1 and stays offline until another Id is assigned.
        /// </summary>
        public bool IsOffline
        {
            get { return ((this.Id==OfflineQueryId) || (this.Id==DynamicQueryId)); }
        }

        /// <summary>
        /// Comes from the body, not from the Default property; a body read from XML has it false,
        /// and Copy carries over the source body's value.
        /// </summary>
        public bool IsDefault
        {
            get { return ((Body != null) && (Body.IsDefault)); }
        }

        public bool Mutable { get; set; }

        public bool Default { get; set; }

        public static Query CreateOffline(DataSource.Types datasourceType)
        {
            return new Query(datasourceType);
        }

        public static Query Create(DataSource.Types datasourceType, long id)
        {
            return new Query(datasourceType, id);
        }

        /// <summary>
        /// Resets Id to -1, LastModifiedDate to DateTime.MinValue and CreatedBy to null; name,
        /// description, body and the other fields keep their values.
        /// </summary>
        public void MakeOffline()
        {
            this.Id = OfflineQueryId;
            this.LastModifiedDate = new DateTime();
            this.CreatedBy = null;
        }

        public Query Copy()
        {
            // The private constructor first builds a body from DatasourceConfig, which the
            // initializer then replaces with this body's Copy, so DatasourceConfig must be set.
            return new Query(this.Type)
            {
                CreatedBy = this.CreatedBy,
                Description = this.Description,
                Id = this.Id,
                LastModifiedDate = this.LastModifiedDate,
                LastViewedDate = this.LastViewedDate,
                Mutable = this.Mutable,
                Name = this.Name,
                Default = this.Default,
                Body = this.Body.Copy()
            };
        }

        public XmlDocument ToXml()
        {
            XmlDocument queryDocument = new XmlDocument();
            XmlNode query = queryDocument.AppendChild(queryDocument.CreateElement("Query"));

            query.AppendChild(QueryUtils.CreatePropertyNode(queryDocument, "Version", VERSION));

            query.AppendChild(QueryUtils.CreatePropertyNode(queryDocument, "Id", this.Id));

            query.AppendChild(QueryUtils.CreatePropertyNode(queryDocument, "Type", this.Type));

            //Parameters
            query.AppendChild(QueryUtils.CreatePropertyNode(queryDocument, "Name", this.Name));


            query.AppendChild(QueryUtils.CreatePropertyNode(queryDocument, "Mutable", this.Mutable));
            query.AppendChild(QueryUtils.CreatePropertyNode(queryDocument, "CreatedBy", this.CreatedBy));
            query.AppendChild(QueryUtils.CreatePropertyNode(queryDocument, "LastModifiedDate", this.LastModifiedDate));
            query.AppendChild(QueryUtils.CreatePropertyNode(queryDocument, "LastViewedDate", this.LastViewedDate));

            query.AppendChild(QueryUtils.CreatePropertyNode(queryDocument, "Description", Description));
            query.AppendChild(QueryUtils.CreatePropertyNode(queryDocument, "Default", Default));

            XmlNode body = query.AppendChild(queryDocument.CreateElement("Body"));
            // Only the children of the body document's Body element are copied in, so the stored
            // Body holds the Version, Type and filter XML that QueryBody reads back.
            body.InnerXml = this.Body.ToXml().SelectSingleNode("/Body").InnerXml;
            return queryDocument;

        }

        public IPredicate ToPredicate(IQueryBuilder queryBuilder)
        {
            return this.Body.ToPredicate(queryBuilder);
        }

        #region NestedClasses

        [Serializable]
        public class QueryBody : ISerializable, IEnumerable<IQueryFilter>
        {

            /// <summary>
            /// Keyed by column name, so there is at most one filter per column.
            /// </summary>
            private Dictionary<string, IQueryFilter> filters_;

            private readonly DataSource.Types type_;

            #region Constructors

            /// <summary>
            /// Fills the body with the Filter object of each column in the config for this type
            /// that has one.
            /// </summary>
            public QueryBody(DataSource.Types datasourceType)
            {
                // Throws NullReferenceException with a message when the shared config is unset,
                // before doing any other work.
                if (datasourceConfig_ == null)
                {
                    throw new NullReferenceException("DatasourceConfig is not initialized");
                }

                filters_ = new Dictionary<string, IQueryFilter>();
                type_ = datasourceType;

                foreach (DataSourceColumn datasourceColumn in datasourceConfig_[datasourceType])
                {
                    if (datasourceColumn.HasFilter)
                    {
                        filters_.Add(datasourceColumn.Name, datasourceColumn.Filter);
                    }
                }
            }

            public QueryBody(String queryBodyXmlString) : this(XmlUtils.LoadXml(queryBodyXmlString,false)) { }

            public QueryBody(XmlDocument queryBodyXml)
            {
                if (datasourceConfig_ == null)
                {
                    throw new NullReferenceException("DatasourceConfig is not initialized");
                }
                if (queryBodyXml == null)
                {
                    throw new ArgumentNullException("queryBodyXml");
                }

                this.filters_ = new Dictionary<string, IQueryFilter>();


                
                // A missing Version element counts as version 0, and any version up to VERSION is
                // accepted; for example, 2 and 3 load, while 4 raises ArgumentException.
                XmlElement version = XmlUtils.GetFirstMatchingChildXmlElement(queryBodyXml.DocumentElement,"Version",false);
                Int32 vesionId = (version == null) ? 0 : Convert.ToInt32(version.InnerText);

                if (vesionId > VERSION)
                    throw new ArgumentException(
                        String.Format("Incompatible query version {0}", vesionId.ToString()));


                XmlElement typeElem = XmlUtils.GetFirstMatchingChildXmlElement(queryBodyXml.DocumentElement,"Type",true);
                // Enum.Parse throws if the Type text is not a DataSource.Types name.
                type_ = (DataSource.Types)Enum.Parse(typeof (DataSource.Types), typeElem.InnerText);

                // The path starts at the document root, which here is the Body element of this
                // document.
                XmlNodeList filtersXmlList = queryBodyXml.SelectNodes("/Body/filter");

                foreach (XmlNode xmlNode in filtersXmlList)
                {
                    string columnName = xmlNode.Attributes["column"].Value;
                    // Filters for columns that the config does not know for this type are skipped
                    // without error; two filters for the same known column make Add throw.
                    if (datasourceConfig_[type_].HasColumn(columnName))
                    {
                        DataSourceColumn column = datasourceConfig_[type_][columnName];
                        filters_.Add(
                          columnName,
                          QueryFilterFactory.FromXml(columnName, column.TypeName, column.Assembly, xmlNode, column.Filter));
                    }
                }
                // A body read from XML starts with IsDefault false.
                this.IsDefault = false;
            }

            /// <summary>
            /// Constructor called during deserialization-
            /// Deserialize the object
            /// </summary>
            /// <param name="info">serializtion info</param>
            /// <param name="context">streaming context</param>
            public QueryBody(SerializationInfo info, StreamingContext context)
                : this(info.GetString("QueryBodyXmlString"))
            {
            }

            #endregion


            #region ISerializable Members

            /// <summary>
            /// Populates a SerializationInfo with the data needed to serialize the target object.
            /// </summary>
            /// <param name="info">The SerializationInfo to populate with data.</param>
            /// <param name="context">The destination (see StreamingContext) for this serialization.</param>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // Uses the same XML as ToXml, which the string constructor reads back during
                // deserialization.
                info.AddValue("QueryBodyXmlString", this.ToXml().OuterXml);
            }
            #endregion

            public bool IsDefault { get; private set; }

            public IQueryFilter this[string columnName]
            {
                // Throws KeyNotFoundException for a column with no filter, so call HasFilter
                // first.
                get { return filters_[columnName]; }
            }


            public bool HasFilter(string columnName)
            {
                // A null or empty name gives false instead of the exception ContainsKey would
                // raise for null.
                return !string.IsNullOrEmpty(columnName) && filters_.ContainsKey(columnName);
            }

            public XmlDocument ToXml()
            {
                XmlDocument bodyDocument = new XmlDocument();
                XmlNode body = bodyDocument.AppendChild(bodyDocument.CreateElement("Body"));

                XmlElement versionElement = bodyDocument.CreateElement("Version");
                versionElement.InnerText = VERSION.ToString();
                body.AppendChild(versionElement);

                XmlElement typeElement = bodyDocument.CreateElement("Type");
                typeElement.InnerText = type_.ToString();
                body.AppendChild(typeElement);

                // Each filter writes its own XML under the Body element, after the Version and
                // Type elements.
                foreach (KeyValuePair<string, IQueryFilter> pair in this.filters_)
                {
                    pair.Value.ToXml(body);
                }
                return bodyDocument;

            }

            public IPredicate ToPredicate(IQueryBuilder queryBuilder)
            {
                // With no filters at all the result is null. Otherwise only enabled filters count,
                // and any whose own predicate is null are dropped before the rest are combined
                // with AND.
                if (this.filters_.Count == 0) return null;
                List<IPredicate> preds = new List<IPredicate>(this.filters_.Count);

                foreach (KeyValuePair<string, IQueryFilter> pair in this.filters_)
                {
                    if (pair.Value.Enabled)
                    {
                        IPredicate p = pair.Value.ToPredicate(queryBuilder);
                        if (p != null) preds.Add(p);
                    }

                }
                return PredicateUtils.CombinePredicates(queryBuilder, preds, BinOperators.AND);
            }

            public QueryBody Copy()
            {
                // The constructor fills in filters from DatasourceConfig, which are discarded and
                // replaced by copies of this body's filters, each made by that filter's own Copy.
                QueryBody copy = new QueryBody(this.type_);
                copy.IsDefault = this.IsDefault;

                copy.filters_ = new Dictionary<string, IQueryFilter>(this.filters_.Count);
                foreach (KeyValuePair<string, IQueryFilter> pair in this.filters_)
                {
                    copy.filters_.Add(pair.Key, pair.Value.Copy());
                }
                return copy;
            }


            public IEnumerator<IQueryFilter> GetEnumerator()
            {
                // Enumerates the filter objects in the dictionary's order, without their column
                // names.
                return this.filters_.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
        #endregion

    }
}
