using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Exceptions;
using System.Threading;
using Caltavex.Utils.Trace;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// A store of named value lists for one inspected item, shared across processes by reference
    /// through remoting and serialized by value; only List&lt;string&gt; entries survive
    /// serialization and XML output, while entries added through AddNonString are dropped.
    /// </summary>
    [Serializable]
    public class Context : MarshalByRefObject, System.Runtime.Serialization.ISerializable
    {
        #region Inner Classes

        /// <summary>
        /// Describes the XML format for the <see cref="Context"/> class
        /// </summary>
        /// <example>
        /// On the device channel:
        /// <code>
        /// <![CDATA[<context>
        ///    <item name="fileName">
        ///      <v>c:\b.txt</v>
        ///    </item>
        ///    <item name="fileSize">
        ///      <v>100</v>
        ///    </item>
        ///    <item name="proc">
        ///      <v>notepad.exe</v>
        ///      <v>Outlook.exe</v>
        ///    </item>
        ///  </context>
        /// ]]>
        /// </code>
        /// In the exception context:
        /// <code>
        /// <![CDATA[ExceptionContext{
        ///  <context>
        ///    <item name="serverGeneratedDeviceId">
        ///      <v>Device100</v>
        ///    </item>
        ///    <item name="reportDate">
        ///      <v>2005-01-11T00:00:00Z</v>
        ///    </item>
        ///    <item name="reporter">
        ///      <v></v>
        ///    </item>
        ///    <item name="fileName_0">
        ///      <v>c:\b.txt</v>
        ///    </item>
        ///    <item name="fileSize_0">
        ///      <v>100</v>
        ///    </item>
        ///    <item name="proc_0">
        ///      <v>notepad.exe</v>
        ///      <v>Outlook.exe</v>
        ///    </item>
        ///    <item name="fileSize_1">
        ///      <v>300</v>
        ///    </item>
        ///    <item name="proc_1">
        ///      <v>explorer.exe</v>
        ///      <v>Outlook.exe</v>
        ///    </item>
        ///    <item name="fileName_1"> // as device and group differ, it's added to context
        ///      <v>c:\a.txt</v>
        ///    </item>
        ///  </context>
        ///}
        /// ]]>
        /// </code>
        /// </example>
        public abstract class Xml
        {
            /// <summary>
            /// Name of the root element ("context")
            /// </summary>
            public const string ROOT_TAG = "context";
            /// <summary>
            /// Name of the child element ("item")
            /// </summary>
            public const string ITEM_TAG = "item";
            /// <summary>
            /// Name of the parameter attribute ("name")
            /// </summary>
            public const string CONTEXTPRM_ATTRIBUTE = "name";
            /// <summary>
            /// Name of the value child element ("v")
            /// </summary>
            public const string VALUE_TAG = "v";
        }

        /// <summary>
        /// Generates a sequence of unique IDs
        /// </summary>
        [Serializable]
        public class IDGenerator : MarshalByRefObject
        {
            private int nextID_;

            public IDGenerator()
            {
                nextID_ = 0;
            }

            public int Get()
            {
                // Interlocked makes concurrent calls return distinct ids; the first call returns
                // 1, so 0 stays free for a context built with the public constructor.
                return Interlocked.Increment(ref nextID_);
            }

            /// <summary>
            /// The lease lets a remote client use the generator for 60 minutes, and each call
            /// extends it to at least 30 seconds; lease values can only be set while the lease is
            /// still in its Initial state.
            /// </summary>
            public override System.Object InitializeLifetimeService()
            {
                System.Runtime.Remoting.Lifetime.ILease lease =
                   (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();

                if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
                {
                    lease.InitialLeaseTime = TimeSpan.FromMinutes(60);
                    lease.SponsorshipTimeout  = TimeSpan.FromMinutes(60);
                    lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
                }
                return lease;
            }
        }
        #endregion

        protected Dictionary<string, object> contextData_; // map credentials key -> values
        private int id_;
        private int parentId_; // Id of context's parent
        protected Object lock_;

        /// <summary>
        /// Constructor
        /// </summary>
        public Context()                        
        {
            contextData_ = new Dictionary<string, object>();
            id_ = 0;
            // A parent id of -1 marks a root context; a clone records the id of the context it was
            // copied from instead.
            parentId_ = -1;
            lock_ = new object();
        }

        /// <summary>
        /// Used only by Clone, so every clone gets a fresh id from the shared generator.
        /// </summary>
        private Context( IDGenerator idGenerator, int parentId )
        {
            contextData_ = new Dictionary<string, object>();
            id_ = idGenerator.Get();
            parentId_ = parentId;
            lock_ = new object();
        }

        /// <summary>
        /// Rebuilds the entries written by GetObjectData in their numbered order; a duplicate
        /// Param_ name would make Add throw.
        /// </summary>
        public Context(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            lock_ = new Object();
            contextData_ = new Dictionary<string, object>();
            id_ = (int)info.GetValue("id", typeof(int));
            parentId_ = (int)info.GetValue("parentId", typeof(int));
            int numOfElem = (int)info.GetValue("NumOfElem", typeof(int));
            for (int i = 0; i < numOfElem; i++)
            {
                string param = (string)info.GetValue("Param_" + i, typeof(string));
                List<string> data = (List<string>)info.GetValue("Data_" + i, typeof(List<string>));
                contextData_.Add(param, data);
            }
        }

        /// <summary>
        /// Non-list entries are skipped and the counter i advances only for entries that are
        /// written, so the Param_/Data_ indices run from 0 to NumOfElem - 1 with no gaps.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            info.AddValue("id", id_);
            info.AddValue("parentId", parentId_);
            int i = 0;
            foreach (KeyValuePair<string, object> contextParam in contextData_)
            {
                if (contextParam.Value.GetType() == typeof(List<String>))
                {
                    info.AddValue("Param_" + i, contextParam.Key);
                    info.AddValue("Data_" + i, contextParam.Value);
                    i++;
                }
            }
            info.AddValue("NumOfElem", i);
        }

        public void PrintContextToTrace(Tracer tracer)
        {
            tracer.Debug("Context values for Context Id {0}, Parent Id {1}", id_, parentId_);

            foreach (KeyValuePair<string, object> contextParam in contextData_)
            {
                string contextValue;
                // List values are joined with ';'; for example, notepad.exe and Outlook.exe trace
                // as "notepad.exe;Outlook.exe".
                if (contextParam.Value.GetType() == typeof(List<String>))
                {
                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                    List<string> contextNameList = (List<string>)contextParam.Value;

                    foreach (string value in contextNameList)
                    {
                        if (strBuilder.Length > 0)
                        {
                            strBuilder.Append(';');
                        }
                        strBuilder.Append(value);
                    }

                    contextValue = strBuilder.ToString();
                }
                else
                {
                    contextValue = contextParam.Value.ToString();
                }

                tracer.Debug("{0}    =   {1}", contextParam.Key, contextValue);
            }
        }

        /// <summary>
        /// Adds the given credentials value to the list of
        /// values with the given parameter key.		
        /// </summary>
        /// <param name="param">The key for the values list</param>
        /// <param name="info">The string to append to the values list</param>
        /// <param name="overwrite">True to replace the existing values, false to append.</param>
        [Throws( Errors.CONTEXT_FIELD_ALREADY_EXISTS, "Thrown when the given context parameter type already exist." )]
        public virtual void AddInfo(string param, string info, bool overwrite)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            lock (lock_)
            {
                // Appending assumes the stored value is a List<string>; a key set through
                // AddNonString makes this cast throw.
                if (contextData_.ContainsKey(param) && (!overwrite))
                    {
                    List<string> contextNameList = (List<string>)contextData_[param];
                    contextNameList.Add(info);
                    }
                else
                {
                    List<string> contextNameList = new List<string>();
                    contextNameList.Add(info);
                    // Replaces any earlier value, including a non-list one, with a one-element
                    // list.
                    contextData_[param] = contextNameList;
                }
            }
        }

        /// <summary>
        /// Gets a string value.
        /// </summary>
        /// <param name="param">The data string to find</param>
        /// <returns>First string value in the values list with the given key. null if not found.</returns>
        public string GetSingleValue(string param)
        {
            string val;

            lock (lock_)
            {
                if (!contextData_.ContainsKey(param))
                {
                    val = null;
                }
                else
                {
                    // The 'as' cast returns null for a non-list value rather than throwing.
                    List<string> valueList = contextData_[param] as List<string>;
                    if (valueList == null || valueList.Count == 0)
                    {
                        val = null;
                    }
                    else
                    {
                        val = valueList[0];
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Gets the value at valueIndex index.
        /// </summary>
        /// <param name="param">The data string to find</param>
        /// <param name="valueIndex">index of the value in the list</param>
        /// <returns>The string value in the values list with the given key. null if not found.</returns>
        public string GetSingleValue(string param, int valueIndex)
        {
            string val;

            lock (lock_)
            {
                if ( !contextData_.ContainsKey( param ) )
                {
                    val = null;
                }
                else
                {
                    // A direct cast throws for a non-list value, unlike the single-argument
                    // overload; a negative index also throws.
                    List<string> valueList = ( List<string> )contextData_[param];
                    if ( valueIndex >= valueList.Count )
                    {
                        val = null;
                    }
                    else
                    {
                        val = valueList[valueIndex];
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// The clone's parent is this context's id, and its lists are fresh copies made by
        /// MergeInfo with overwrite set, so changes to one do not show in the other.
        /// </summary>
        public Context Clone( IDGenerator idGenerator )
        {
            Context clone = new Context( idGenerator, id_ );
            clone.MergeInfo( this, true );
            return clone;
        }

        /// <summary>
        /// Removes the values with the given parameter key.
        /// </summary>
        /// <param name="param">The list key.</param>
        /// <returns>True if values were removed, false otherwise</returns>
        public bool RemoveInfo(string param)
        {
            lock (lock_)
            {
                return contextData_.Remove(param);
            }
        }

        /// <summary>
        /// Checks if the context contains the given context key.
        /// </summary>
        /// <param name="param">The context key</param>
        /// <returns>True if the context contains the key</returns>
        public bool Contains(string param)
        {
            lock (lock_)
            {
                return contextData_.ContainsKey(param);
            }
        }

        /// <summary>
        /// Merges the given credentials context into this credentials context.
        /// </summary>
        /// <param name="info">The new context values.</param>
        /// <param name="overwrite">True if to overwrite values, false to append.</param>
        public virtual void MergeInfo(Context info, bool overwrite)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Takes this context's lock, then the source's lock; two threads merging two contexts
            // into each other in opposite directions would take the locks in opposite order.
            lock (lock_)
            {
                lock (info.lock_)
                {
                    foreach (KeyValuePair<string, object> kvPair in info.contextData_)
                    {
                        if (contextData_.ContainsKey(kvPair.Key))
                        {
                            if (kvPair.Value.GetType() == typeof(List<String>))
                            {
                                List<string> dataValueList = (List<string>)kvPair.Value;
                                if (overwrite)
                                {
                                    // Copies the list so the two contexts never share the same
                                    // list instance.
                                    contextData_[kvPair.Key] = new List<string>( dataValueList );
                                }
                                else
                                {
                                    List<string> existedValueList = (List<string>)contextData_[kvPair.Key];
                                    // Appends with duplicates kept; for example, [a] merged with
                                    // [a, b] gives [a, a, b].
                                    existedValueList.AddRange(dataValueList);
                                }
                            }
                            else if (overwrite)
                            {
                                contextData_[kvPair.Key] = kvPair.Value;
                            }
                        }
                        else if (kvPair.Value.GetType() == typeof(List<String>))
                        {
                            List<string> dataValueList = (List<string>)kvPair.Value;
                            contextData_[kvPair.Key] = new List<string>(dataValueList);
                        }
                        else
                        {
                            contextData_[kvPair.Key] = kvPair.Value;
                        }
                    }
                }
            }
        }        

        /// <summary>
        /// Returns an ItemRef reference of the context's data at a certain context param and value index. 
        /// The itemRef has an ItemId of the current context's id, the valueIndex and the contextParam given to this method.
        /// </summary>
        /// <param name="param">The context param name.</param>
        /// <param name="valueIndex">The context data value index.</param>
        /// <returns>ItemRef reference of the given context data</returns>
        public virtual ItemRef[] GetItemReference(string param, int valueIndex)
        {
            // The base context always returns exactly one reference, and it points at itself.
            return new ItemRef[] { new ItemRef(id_, valueIndex, param) };
        }

        /// <summary>
        /// This methods translates the context data into Xml, by iterating over the context fields and values.
        /// </summary>
        /// <param name="xDoc">input XmlDocument object</param>
        /// <returns>An xml {@link Element} of the data.</returns>
        public virtual XmlElement ToXml(XmlDocument xDoc)
        {
            XmlElement xRoot = xDoc.CreateElement(Xml.ROOT_TAG);

            lock (lock_)
            {
                foreach (KeyValuePair<string, object> kvPair in contextData_)
                {
                    // Only list entries are written, giving one item element per key and one v
                    // element per value, in the order they are stored.
                    if (kvPair.Value.GetType() == typeof(List<String>))
                    {
                        XmlElement xItem = xDoc.CreateElement(Xml.ITEM_TAG);

                        XmlUtils.SetAttributeValue(xItem, Xml.CONTEXTPRM_ATTRIBUTE, kvPair.Key, false);

                        List<string> nameList = (List<string>)kvPair.Value;
                        foreach (string name in nameList)
                        {
                            XmlUtils.AddChildElement(xItem, xDoc, Xml.VALUE_TAG, name);
                        }

                        xRoot.AppendChild(xItem);
                    }
                }
            }

            return xRoot;
        }

        public override string ToString()
        {
            return string.Format( "Id: {0} pId: {1}", id_, parentId_ );
        }

        /// Parses the input data string and returns a {@link Context} object
        /// representing its content.
        /// @param data The data string to parse
        /// @return A Context object with all the data string data.
        /// @throws SOperationAbortedException Thrown if the string is not in the expected format
        [Throws( Errors.XML_OPERATION, "Thrown if the string is not in the expected format" )]
        public static Context Parse( string data, string rootXPath )
        {
            if ( data == null )
            {
                throw new ArgumentNullException( "data" );
            }

            if ( data.Equals( string.Empty ) )
            {
                throw new ArgumentException( "Given string is empty!", "data" );
            }

            // The input is XML-decoded before parsing, so callers pass the escaped form.
            string decodedStr = XmlUtils.XmlDecodeValue( data );

            XmlDocument xmlData = new XmlDocument();
            // With no resolver, external entities and DTDs are not fetched while loading.
            xmlData.XmlResolver = null;
            try
            {
                xmlData.LoadXml( decodedStr );
            }
            catch ( Exception e )
            {
                throw new SOperationAbortedException( Errors.XML_OPERATION, "The given data is an invalid xml: " + e.Message );
            }

            // If the root path is null, the search looks for a context element directly under the
            // document; otherwise it searches below rootXPath. Only the first match is parsed.
            string contextXPath = ( rootXPath != null ) ? rootXPath + "/" + Context.Xml.ROOT_TAG : Context.Xml.ROOT_TAG;
            XmlNodeList contextNodes = xmlData.SelectNodes( contextXPath );

            if ( contextNodes == null || contextNodes.Count == 0 )
            {
                throw new SOperationAbortedException( Errors.XML_OPERATION,
                                             "The given data is an invalid xml!" );
            }

            return Parse( contextNodes[0] );
        }

        [Throws(typeof(FormatException), "Thrown if the string is not in the expected format")]
        public static Context Parse( XmlNode element )
        {
            Context context = new Context();

            try
            {
                foreach ( XmlElement itemElement in element.SelectNodes( Xml.ITEM_TAG ) )
                {
                    List<string> list = new List<string>();
                    foreach ( XmlElement vElement in itemElement.SelectNodes( Xml.VALUE_TAG ) )
                    {
                        list.Add( vElement.InnerText );
                    }

                    string paramName = XmlUtils.GetAttributeValue( itemElement, Xml.CONTEXTPRM_ATTRIBUTE, true );
                    // A repeated item name makes Add throw, and this becomes a FormatException; an
                    // item with no v children is stored as an empty list.
                    context.contextData_.Add( paramName, list );
                }
            }
            catch ( Exception e )
            {
                throw new FormatException( "Given data format is invalid!", e );
            }

            return context;
        }

        /// <summary>
        /// Sets the value without taking lock_. The object is kept outside the string lists, so it
        /// is left out of serialization and XML output.
        /// </summary>
        public void AddNonString(string param, object obj)
        {
            contextData_[param] = obj;
        }

        /// <summary>
        /// Reads without taking lock_.
        /// </summary>
        public object GetNonString(string param)
        {
            if (contextData_.ContainsKey(param))
            {
                return contextData_[param];
            }

            return null;
        }

        public override Object InitializeLifetimeService()
        {
            System.Runtime.Remoting.Lifetime.ILease lease =
               (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();

            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromMinutes(60);
                lease.SponsorshipTimeout = TimeSpan.FromMinutes(60);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
            }
            return lease;
        }

        public string[] this[string param]
        {
            get
            {
                string[] res;
                lock (lock_)
                {
                    if (! contextData_.ContainsKey(param))
                    {
                        res = null;
                    }
                    else
                    {
                        object obj = contextData_[param];
                        if (obj.GetType() == typeof(List<string>))
                        {
                            List<string> strList = (List<string>)obj;
                            res = strList.ToArray();
                        }
                        else
                        {
                            // A non-list value comes back as a one-element array holding its
                            // ToString() text.
                            res = new string[] { obj.ToString() };
                        }
                    }
                }

                return res;
            }
        }

        public System.Collections.Generic.IEnumerable<string> Keys
        {
            get
            {
                System.Collections.Generic.IEnumerable<string> par;
                lock (lock_)
                {
                    // Copies the keys under the lock so the caller can enumerate them while other
                    // threads change the context.
                    par = new System.Collections.Generic.List<string>(contextData_.Keys);
                }

                return par;
            }
        }

        public int Id
        {
            get { return id_; }
            set { id_ = value; }
        }

        public int ParentId
        {
            get { return parentId_; }
            set { parentId_ = value; }
        }
    }


    /// <summary>
    /// Collects values from many contexts into one incident and records, for each value, which
    /// source contexts and indexes it came from. A value is stored only once per key, except for
    /// aggregated keys.
    /// </summary>
    public class IncidentContext : Context
    {
        private Dictionary<string, Dictionary<int, List<ItemRef>>> itemsValuesMappings_;

        public IncidentContext()
        {
            itemsValuesMappings_ = new Dictionary<string, Dictionary<int, List<ItemRef>>>();
        }

        /// <summary>
        /// Returns an empty array, never null, when the key or value index has no references.
        /// </summary>
        public override ItemRef[] GetItemReference(string param, int valueIndex)
        {
            if (!itemsValuesMappings_.ContainsKey(param))
            {
                return new ItemRef[0];
            }

            Dictionary<int, List<ItemRef>> valuesDic = itemsValuesMappings_[param];
            if (!valuesDic.ContainsKey(valueIndex))
            {
                return new ItemRef[0];
            }

            return valuesDic[valueIndex].ToArray();
        }

        /// <summary>
        /// This override ignores overwrite and takes no lock. It appends a value to the stored list
        /// only when that value is not already there, then records where the value came from.
        /// </summary>
        public override void MergeInfo( Context ctx, bool overwrite)
        {
            foreach (string creditialKey in ctx.Keys)
            {
                // This indexer returns null for a missing key, but every key here comes from
                // ctx.Keys.
                string[] credientialsValueArr = ctx[creditialKey];
                int size = credientialsValueArr.Length;

                for (int credentialIndex = 0; credentialIndex < size; credentialIndex++)
                {
                    string credentialValueStr = credientialsValueArr[credentialIndex];

                    if ( contextData_.ContainsKey( creditialKey ) )
                    {
                        // DataSize is summed only for sources whose ParentId is 0, and no item
                        // reference is added for them. Other sources store DataSize like any other
                        // key.
                        if ( ShouldBeAggregated_(creditialKey) && ctx.ParentId == 0)
                        {
                            AggregateValue_( creditialKey, credentialValueStr );
                        }
                        else
                        {
                            // This cast throws if the key already holds a non-list value.
                            List<string> valuesList = ( List<string> )contextData_[creditialKey];
                            // Find index of the value in the list, -1 if doesn't exist
                            int valueIndex = valuesList.IndexOf( credentialValueStr );
                            if ( valueIndex < 0 )
                            {
                                // value doesn't exist: add value
                                valuesList.Add( credentialValueStr );
                                valueIndex = valuesList.Count - 1;
                            }

                            AddItemRef_( creditialKey, valueIndex, ctx.Id, credentialIndex );
                        }
                    }
                    else
                    {
                        // create new param, add value
                        List<string> valuesList = new List<string>();
                        valuesList.Add( credentialValueStr );
                        contextData_.Add( creditialKey, valuesList );

                        // The first DataSize value is recorded against item id 0 rather than the
                        // source context's id.
                        AddItemRef_( creditialKey, 0, ShouldBeAggregated_( creditialKey ) ? 0 : ctx.Id, credentialIndex );
                    }
                }
            }
        }

        private void AddItemRef_(string param, int valueIndex, int itemId, int itemValueIndex)
        {
            // get values dictionary of the parameter
            Dictionary<int, List<ItemRef>> valuesDic;
            if ( itemsValuesMappings_.ContainsKey( param ) )
            {
                valuesDic = itemsValuesMappings_[param];
            }
            else
            {
                // new param
                valuesDic = new Dictionary<int, List<ItemRef>>();
                itemsValuesMappings_.Add( param, valuesDic );
            }

            // get all item references of the given value
            List<ItemRef> valueItemRefs;
            if ( valuesDic.ContainsKey( valueIndex ) )
            {
                valueItemRefs = valuesDic[valueIndex];
            }
            else
            {
                // new listvalue
                valueItemRefs = new List<ItemRef>();
                valuesDic.Add( valueIndex, valueItemRefs );
            }

            // add item reference
            valueItemRefs.Add( new ItemRef( itemId, itemValueIndex, param ) );
        }

        /// <summary>
        /// Only DataSize is summed; every other key is collected as separate values.
        /// </summary>
        private static bool ShouldBeAggregated_(string param)
        {
            switch ( param )
            {
                case "DataSize":
                    return true;
                default:
                    return false;
            }
        }

        private void AggregateValue_(string param, string value)
        {
            switch ( param )
            {
                case "DataSize":
                    List<string> valuesList = ( List<string> )contextData_["DataSize"];
                    // Parses the running total from the first list element; for example, "100"
                    // merged with "300" becomes "400". Text that is not a number throws
                    // FormatException.
                    long valueLong = long.Parse( valuesList[0] );
                    valueLong += long.Parse( value );
                    valuesList[0] = valueLong.ToString();
                    break;
            }
        }
    }

    /// <summary>
    /// Holds a reference for a context item using a context data parameter and the context id containing the param.
    /// </summary>
    public class ItemRef
    {
        private int itemId_;
        private int valueIndex_;
        private string contextParam_;

        public ItemRef(int itemId, int valueIndex, string contextParam)
        {
            itemId_ = itemId;
            valueIndex_ = valueIndex;
            contextParam_ = contextParam; // should be Credential name or Violation name
        }

        /// <summary>
        /// A reference to a whole item: value index -1 and an empty parameter name.
        /// </summary>
        public ItemRef(int itemId)
            : this(itemId, -1, string.Empty)
        {
        }

        public int ItemId
        {
            get { return itemId_; }
            set { itemId_ = value; }
        }

        public int ValueIndex
        {
            get { return valueIndex_; }
            set { valueIndex_ = value; }
        }

        public string ContextParameter
        {
            get { return contextParam_; }
            set { contextParam_ = value; }
        }
    }
}
