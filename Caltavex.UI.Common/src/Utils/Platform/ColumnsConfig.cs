namespace Caltavex.UI.Common.Utils.Platform
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Xml;

    using Caltavex.Common.Queries;

    /// <summary>
    /// A config file for columns (incidents/devices/events)
    /// </summary>
    public class ColumnsConfig
    {
        #region Consts

        /// <summary>
        /// Columns config file name
        /// </summary>
        public const string STORAGE_FILE_NAME = "ColumnsConfigStorage";

        #endregion

        #region Members

        string _config_name;
        XmlDocument _config_xml;
        string _configPath_fullPath;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the default XML from the data source, listing only its visible columns that lack
        /// the "IncidentView_Hidden" label, with orders 0, 1, 2 and so on.
        /// </summary>
        public ColumnsConfig(string configPath, string configName, DataSource dataSource)
            : this(configPath, configName, ToConfigXml(configName, dataSource))
        {
            // We're reading all other stuff from the config file itself, so its ok not to copy any thing else here.
        }

        /// <summary>
        /// Constructs a new columns config
        /// </summary>
        /// <param name="configPath">Path to the config file (dircteory struct.)</param>
        /// <param name="configName">Config's name (Incidents/Devices..) for distinguishing between the heads</param>
        /// <param name="defaultXml">Default XML (based on the structure of Xml)</param>
        public ColumnsConfig(string configPath, string configName, string defaultXml)
        {
            if (string.IsNullOrEmpty(configPath))
            {
                throw new ArgumentException("configPath");
            }

            if (string.IsNullOrEmpty(configName))
            {
                throw new ArgumentException("configName");
            }

            _config_name = configName;
            
            // store config path.
            _configPath_fullPath = configPath;

            #region read config

            // Start from the default, so a failed or unreadable storage file still leaves valid
            // XML to parse.
            string fileRead = defaultXml;

            // Opening with OpenOrCreate makes an empty file on first use; any storage error is
            // swallowed and the default is kept.
            try
            {
                using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream(configPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        fileRead = sr.ReadToEnd();
                    }
                }
            }
            catch
            {
            }

            // A new or empty file reads as "", which LoadXml would reject, so fall back to the
            // default.
            if (fileRead == string.Empty)
            {
                fileRead = defaultXml;
            }

            // parse XML
            _config_xml = new XmlDocument();
            _config_xml.LoadXml(fileRead);

            // The shared file holds one columnsConfig per view; when this view has no entry yet,
            // the default for this view is used instead.
            if (_config_xml.SelectSingleNode(string.Format("//{0}[@name='{1}']", Xml.ColumnsConfig, configName)) == null)
            {
                // if the config file is empty, fill it with default values.
                _config_xml.LoadXml(defaultXml);
                return;
            }

            // Narrow the document to this view's node only, so Count and GetColumns never see
            // other views' columns. The document element then becomes the columnsConfig node
            // itself.
            _config_xml.LoadXml(_config_xml.SelectSingleNode(string.Format("//{0}[@name='{1}']", Xml.ColumnsConfig, configName)).OuterXml);

            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// Number of column elements currently held for this view.
        /// </summary>
        public int Count
        {
            get { return _config_xml.GetElementsByTagName(Xml.Column).Count; }
        }

        #endregion

        #region Public Methods
      
        /// <summary>
        /// Sets all the columns in a given columns configuration
        /// </summary>
        /// <param name="configName">The configuration name</param>
        /// <param name="columnsList">A list of columns to be added</param>
        public void SetColumns(string configName, ColumnConfig[] columnsList)
        {
            XmlElement columnXmlElement;
            XmlAttribute xmlAttribute;
            // Assumes configName matches a node already in the document, otherwise currentCol is
            // null and RemoveAll throws.
            XmlNode currentCol = _config_xml.SelectSingleNode(string.Format("//{0}[@name='{1}']", Xml.ColumnsConfig, configName));
            // RemoveAll drops attributes as well as children, so the name attribute is appended
            // again after the loop.
            currentCol.RemoveAll();

            foreach (ColumnConfig columnConfig in columnsList)
            {
                // Create the node
                columnXmlElement = _config_xml.CreateElement(Xml.Column);

                // Build the attributes
                // name
                xmlAttribute = _config_xml.CreateAttribute(Xml.name);
                xmlAttribute.Value = columnConfig.ColumnName;
                columnXmlElement.Attributes.Append(xmlAttribute);

                // order
                xmlAttribute = _config_xml.CreateAttribute(Xml.order);
                xmlAttribute.Value = columnConfig.Order.ToString();
                columnXmlElement.Attributes.Append(xmlAttribute);
                                
                // visible
                xmlAttribute = _config_xml.CreateAttribute(Xml.visible);
                // Every stored column is written as visible, whatever the caller passed.
                xmlAttribute.Value =  true.ToString();
                columnXmlElement.Attributes.Append(xmlAttribute);

                currentCol.AppendChild(columnXmlElement);
            }
            
            // config name
            xmlAttribute = _config_xml.CreateAttribute(Xml.name);
            xmlAttribute.Value = configName;
            currentCol.Attributes.Append(xmlAttribute);

            // Saves straight away, unlike SetOrder, which changes only memory.
            StoreChanges();
        }

        /// <summary>
        /// Gets all columns
        /// </summary>
        /// <returns></returns>
        public ColumnConfig[] GetColumns()
        {
            XmlNodeList list = _config_xml.GetElementsByTagName(Xml.Column);
            IDictionary<string, ColumnConfig> lstCols = new Dictionary<string, ColumnConfig>();

            for (int i = 0; i < list.Count; i++)
            {
                // Two columns with the same name make Add throw; a non-numeric order makes ToInt32
                // throw.
                lstCols.Add(list[i].Attributes[Xml.name].Value, new ColumnConfig(list[i].Attributes[Xml.name].Value, System.Convert.ToInt32(list[i].Attributes[Xml.order].Value)));
            }

            // The dictionary is emptied during sorting; it is local, so nothing else sees that.
            return SortColumnsWithOrder(lstCols);
        }

        /// <summary>
        /// Gets a given column
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public ColumnConfig GetColumn(string columnName)
        {
            XmlNodeList list = _config_xml.GetElementsByTagName(Xml.Column);

            for (int i = 0; i < list.Count; i++)
            {
                // Returns the first match by exact, case-sensitive name, or null when none
                // matches.
                if (list[i].Attributes[Xml.name].Value == columnName)
                {
                    return new ColumnConfig(list[i].Attributes[Xml.name].Value, System.Convert.ToInt32(list[i].Attributes[Xml.order].Value));
                }
            }

            return null;
        }
        
        /// <summary>
        /// Sorts the given incidents list by order
        /// </summary>
        /// <param name="columnList">Takes in the previously built list</param>
        /// <returns>an array of columns by order</returns>
        private ColumnConfig[] SortColumnsWithOrder(IDictionary<string, ColumnConfig> columnList)
        {
            ColumnConfig[] arrSortedColumns = new ColumnConfig[columnList.Count];

            for (int i = 0; i < arrSortedColumns.Length; i++)
            {
                int min = int.MaxValue;
                string minStr = string.Empty;

                foreach (string curval in columnList.Keys)
                {
                    // Strict comparison: among equal orders, whichever key the dictionary
                    // enumerates first wins.
                    if (min > columnList[curval].Order)
                    {
                        min = columnList[curval].Order;
                        minStr = columnList[curval].ColumnName;
                    }
                }

                arrSortedColumns[i] = columnList[minStr];
                columnList.Remove(minStr);
            }

            return arrSortedColumns;
        }

        /// <summary>
        /// Sets an order for a given column
        /// </summary>
        /// <param name="columnName">Column name to change</param>
        /// <param name="order">New order</param>
        public void SetOrder(string columnName, int order)
        {
            // XPath for the wanted column.
            _config_xml.SelectSingleNode(string.Format("//column[@name='{0}']", columnName)).Attributes[Xml.order].Value = order.ToString();
        }
      
        /// <summary>
        /// Updates the file with the new configuration
        /// </summary>
        public void StoreChanges()
        {
            // The file is read again so the other views saved in it are kept, and only this view's
            // node is replaced.
            string fileRead = string.Empty;

            #region Read from file

            try
            {
                using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream(_configPath_fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        // read all config file and save result.
                        fileRead = sr.ReadToEnd();
                    }
                }
            }
            catch
            {
            }
            #endregion

            XmlDocument docToWrite = new XmlDocument();
            // This view's columnsConfig node, whether the document was narrowed or is the default.
            XmlNode srcNode = _config_xml.SelectSingleNode(string.Format("//{0}[@name='{1}']", Xml.ColumnsConfig, _config_name)) ?? _config_xml.DocumentElement;

            // No file yet: wrap this view's node in a new columnsConfigXml root.
            if (fileRead == string.Empty)
            {
                // create empty structure.
                docToWrite.LoadXml(string.Format("<{0}>" + srcNode.OuterXml + "</{0}>", Xml.ColumnsConfigXml));
            }
            else
            {
                // continue using the original structure.
                docToWrite.LoadXml(fileRead);

                // select the relevant node.
                XmlNode destNode = docToWrite.SelectSingleNode(string.Format("//{0}[@name='{1}']", Xml.ColumnsConfig, _config_name));
                // The file exists but has no entry for this view, so one is added. Its attributes,
                // including name, are copied from this view's root node.
                if (destNode == null)
                {
                    // config preset, in destination, is lacking - add a column config file.
                    destNode = docToWrite.CreateElement(Xml.ColumnsConfig);
                    docToWrite.DocumentElement.AppendChild(destNode);
                    foreach(XmlAttribute theAttr in srcNode.Attributes)
                    {
                        XmlAttribute toenterAttribute = docToWrite.CreateAttribute(theAttr.Name);
                        toenterAttribute.Value = theAttr.Value;
                        destNode.Attributes.Append(toenterAttribute);
                    }
                }
                 

                // The inner column elements of this view's columnsConfig node become the stored
                // content.
                destNode.InnerXml = srcNode.InnerXml;
            }

            #region Write to file

            // Truncate needs the file to exist; the read above used OpenOrCreate, so on the normal
            // path it does. An error here is not caught.
            using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream(_configPath_fullPath, FileMode.Truncate, FileAccess.ReadWrite))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.Write(docToWrite.OuterXml);
                }
            }

            #endregion
        }

        #endregion

        #region Private Methods
              

        private static string ToConfigXml(string configName, DataSource dataSource)
        {
            if (string.IsNullOrEmpty(configName))
            {
                throw new ArgumentException("configName");
            }

            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            XmlDocument configDoc = new XmlDocument();
            XmlNode rootNode = configDoc.CreateElement(Xml.ColumnsConfigXml);

            configDoc.AppendChild(rootNode);

            XmlNode columnsConfigNode = configDoc.CreateElement(Xml.ColumnsConfig);
            rootNode.AppendChild(columnsConfigNode);

            XmlAttribute att = configDoc.CreateAttribute(Xml.name);
            att.Value = configName;
            columnsConfigNode.Attributes.Append(att);

            int currentOrder = 0;
            foreach (DataSourceColumn column in dataSource)
            {
                // Columns hidden by label are left out of the default, so they get no order slot
                // and the numbers stay contiguous.
                if (column.Visible && !column.IsAnnotatedWithLabel("IncidentView_Hidden"))
                {
                    XmlNode cNode = configDoc.CreateElement(Xml.Column);
                    columnsConfigNode.AppendChild(cNode);

                    att = configDoc.CreateAttribute(Xml.name);
                    att.Value = column.Name;
                    cNode.Attributes.Append(att);

                    att = configDoc.CreateAttribute(Xml.order);
                    att.Value = currentOrder.ToString();
                    cNode.Attributes.Append(att);
                    currentOrder++;

                    att = configDoc.CreateAttribute(Xml.visible);
                    att.Value = column.Visible.ToString();
                    cNode.Attributes.Append(att);
                }
            }

            return configDoc.OuterXml;
        }       

        #endregion

        /// <summary>
        /// constant list for the Xml parsing.
        /// </summary>
        public abstract class Xml
        {
            // attributes
            public const string name = "name";
            public const string order = "order";
            public const string visible = "visible";

            // Xml nodes
            public const string ColumnsConfigXml = "columnsConfigXml";
            public const string ColumnsConfig = "columnsConfig";
            public const string Column = "column";
        }
    }
}
