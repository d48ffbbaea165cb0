/*
 * Wraps a report's XML document. A metadata element holds the report settings as attributes and a
 * filterXML element holds its filter. Each setting is exposed as a typed property that reads and
 * writes the XML directly, so the document plus an optional ID is all the instance state. Factory
 * methods build the wrapper from a document, an XML string, another report (deep-copied) or a
 * fresh skeleton, and each path ends with the root, metadata and filter element references set,
 * which every property relies on. Dates go through one shared, culture-independent format, and
 * ISerializable support stores the XML string plus the ID when there is one.
 */
using System;
using System.Xml;

using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Globalization;

using Caltavex.Utils.Xml;
using Caltavex.Utils;


namespace Caltavex.Common.Reporting
{
	/// <summary>
	/// Encapsulates the reporting XML  
	/// </summary>
	[Serializable]
	public class ProtectorReport : ISerializable
	{ 
		/// <summary>
		/// Written into the root element's version attribute when a new skeleton is created.
		/// </summary>
		public const int Version = 1;

        // Date formats
        public const string DateFormat = "yyyy/MM/dd";
        /// <summary>
        /// Set as the short date and short time patterns of the shared format info that all stored
        /// dates go through.
        /// </summary>
        public const string TimeFormat = "HH:mm:ss";
        
        /// <summary>
        /// Element and attribute names of the report XML: the root, its metadata and filterXML
        /// children, and the metadata attributes behind each property.
        /// </summary>
        public abstract class XmlAttributes
		{
			public const string TAG_PROTECTOR_REPORT = "protectorReport";
			public const string TAG_FILTER = "filterXML";
			public const string TAG_METADATA = "metadata";

			public const string ATTR_REPORT_ID = "reportId";
			public const string ATTR_REPORT_NAME = "reportName";
			public const string ATTR_GENERATOR_ID = "generatorId";
			public const string ATTR_DESCRIPTION = "description";
			public const string ATTR_XML_VERSION = "version";
            public const string ATTR_CONTROLS = "controls";
			public const string ATTR_LAST_SAVED = "lastSaved";
			public const string ATTR_LAST_VIEWED = "lastViewed";
			public const string ATTR_LAST_SAVED_BY = "lastSavedBy";
            public const string ATTR_IS_MUTABLE = "mutable";
            public const string ATTR_IS_RESET = "reset";
            public const string ATTR_SCHEDULE = "schedule";
            public const string ATTR_HELP_TOPIC = "helpTopic";
            public const string ATTR_EXPORT_FORMATS = "exportFormats";
        }
    
        /// <summary>
        /// Names of specific/common filter XML elements
        /// </summary>
        public abstract class FilterXmlElements
        {
            // Sections
            public const string Specific = "specific";
            public const string Common = "common";
            public const string Settings = "settings";

            // Common filter sections
            public const string TimeFrame = "timeFrame";
            public const string Containers = "containers";

            public const string Users = "users";
            public const string Computers = "computers";
            public const string Groups = "groups";
            public const string OUs = "ous";
            public const string Domains = "domains";
            public const string Organizations = "organizations";

            public const string Last = "last";
            public const string From = "from";
            public const string To = "to";
            public const string BetweenStart = "betweenStart";
            public const string BetweenEnd = "betweenEnd";


            // Common attributes
            public const string Type = "type";
            public const string Between = "between";

            // Common separators
            public const char SubTreeSeparator = ';';
            public const char LeftOutSeparator = '_';
            public const char DNsSeparator = ',';
        }

        /// <summary>
        /// These numbers appear in the filter's timeFrame 'type' attribute; DefaultFilter uses 0,
        /// which is Last.
        /// </summary>
        public enum TimeFrameTypes
        {
            Last = 0,
            FromTo = 1,
        }
        
        // time type for Last/To/From
        public enum TimeUnits
        {
            Hour = 0,
            Day = 1,
            Week = 2,
            Month = 3,
        }

        /// <summary>
        /// Returned by HelpTopic when the metadata yields no help topic.
        /// </summary>
        const  string DefaultLegacyReportHelp = "HelpTopics_ReportsWorld_DefaultLegacyReportHelp";

        /// <summary>
        /// Joins and splits the export format names, which are stored together in one metadata
        /// attribute.
        /// </summary>
        const char FormatSeparator = ',';

        #region data members
        // The raw XML
        XmlDocument reportXml_;
		/// <summary>
		/// Cached references into reportXml_. Every property accessor goes through them, so
		/// InitXmlElements_ or CreateXmlSkeleton_ must set them before any property is touched.
		/// </summary>
		XmlElement rootElement_;
		XmlElement metadataElement_;
		XmlElement filterElement_;

		// Serialization
		readonly object id_;
		
		// Metadata values caching & default values
		public static readonly string DefaultLastSavedBy;
		/// <summary>
		/// Assigned in the static constructor; the skeleton constructor applies them, and the
		/// LastSavedBy setter uses DefaultLastSavedBy in place of null.
		/// </summary>
		public static readonly string DefaultName;

		// Date formatting
		static DateTimeFormatInfo dateTimeFormat_;

	    /// <summary>
	    /// Holds DefaultFilter and is assigned to Filter on every newly created skeleton report.
	    /// </summary>
	    static string defaultFilter_;
        #endregion

		#region  constructors
		/// <summary>
		/// Create a report object from a serialized row info (used during de-serialization)
		/// </summary>
		public ProtectorReport(SerializationInfo info, StreamingContext ctxt)
		{
			// Stays null when the serialized data has no ID entries, which is what GetObjectData
			// writes when id_ is null.
			id_ = null;
			try
			{
				// The ID type is stored as a full type name; Type.GetType returns null for types
				// outside this assembly and mscorlib, in which case the ID is read as object.
				id_ = info.GetValue("_id", System.Type.GetType((string)info.GetValue("_idType", typeof(string))) ?? typeof(object));
			}
			catch (SerializationException)
			{
				// Row does not have an ID
			}

			// The report is rebuilt only from the unindented XML string written by GetObjectData.
			string xml = (string)info.GetValue("xml", typeof(string));
            reportXml_ = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            reportXml_.XmlResolver = null;
            // Set before loading, so whitespace in the serialized text is kept rather than dropped
            // at load time.
            reportXml_.PreserveWhitespace = true;
            reportXml_.LoadXml(xml);
            InitXmlElements_();
        }
        
		/// <summary>
		/// Connects the wrapper to an existing report XML document.
		/// </summary>
		private ProtectorReport(XmlDocument reportXml, object id)
		{
			if (reportXml == null)
			    throw new ArgumentNullException("reportXml");

			// The caller's document is wrapped without copying, so edits through this report
			// change that document and the reverse. CreateReport(ProtectorReport, object) clones
			// the document before reaching here.
			reportXml_ = reportXml;
			reportXml_.PreserveWhitespace = true;

            // Only the root name is checked here; InitXmlElements_ then looks up the metadata and
            // filterXML children.
            if (reportXml_.DocumentElement.Name != XmlAttributes.TAG_PROTECTOR_REPORT)
                throw new ArgumentException("input XML document is not a Protector Report XML");

			id_ = id;

			InitXmlElements_();
		}


		private ProtectorReport(string generatorId, ReportCommonControls controls, object id, bool isMutable)
		{            
            // Must run first: it creates the elements that each property setter below writes into.
            CreateXmlSkeleton_();

			id_ = id;

            // Every metadata attribute is written, so the parsing getters (IsMutable,
            // IsAfterReset, Controls and the dates) find a value on a new report.
            Name = DefaultName;
            Description = string.Empty;
            GeneratorId = generatorId;
            Controls = controls;
            LastSaved = TimingUtils.DateTimeNullValue;
            LastViewed = TimingUtils.DateTimeNullValue;
            LastSavedBy = DefaultLastSavedBy;
            IsMutable = isMutable;
            IsAfterReset = false;
            // The setter parses defaultFilter_ and copies its inner XML into the empty filterXML
            // element.
            Filter = defaultFilter_;
            HelpTopic = string.Empty;
		}

		/// <summary>
		/// Clone makes a deep copy, so the new report and its source are independent; the copy
		/// still goes through the root-name check and InitXmlElements_.
		/// </summary>
		private ProtectorReport(ProtectorReport report, object id): this((XmlDocument)(report.reportXml_.Clone()), id)
		{
		}
		#endregion

		#region Factory methods
		/// <summary>
		/// Create a report object from existing XML document
		/// </summary>
		public static ProtectorReport CreateReport(XmlDocument reportXml, object id)
		{
			return new ProtectorReport(reportXml, id);
		}

		///<summary>Creates a report from an XML fragment.</summary>
		public static ProtectorReport CreateReport(string reportXmlFragment, object id)
		{            
            // The string is parsed into a document and then wrapped, so the same root-name check
            // applies.
            XmlDocument reportXml = XmlUtils.LoadXml(reportXmlFragment, true);
            return CreateReport(reportXml, id);
		}

        public static ProtectorReport CreateReport(ProtectorReport report, object id)
        {
            return new ProtectorReport(report, id);
        }

		/// <summary>
		/// Create a new report object which simply wraps this 'skeleton' XML
		/// </summary>
        public static ProtectorReport CreateReport(string generatorId, ReportCommonControls controls, object id, bool isMutable)
		{
            return new ProtectorReport(generatorId, controls, id, isMutable);
		}

        /// <summary>
        /// Creates an offline resource - one which is not part of the
        /// application's resources. This type of report cannot be persisted by the
        /// framework.
        /// </summary>
        public static ProtectorReport CreateOfflineReport(string generatorId, ReportCommonControls controls)
        {
            // Offline reports get a null ID and are always mutable.
            return new ProtectorReport(generatorId, controls, null, true);
        }

        ///<summary>Creates a report from an XML fragment.</summary>
        public static ProtectorReport CreateOfflineReport(string reportXmlFragment)
        {
            XmlDocument reportXml = new XmlDocument();
            reportXml.XmlResolver = null;
            reportXml.LoadXml(reportXmlFragment);
            return CreateOfflineReport(reportXml);
        }


        public static ProtectorReport CreateOfflineReport(XmlDocument reportXml)
        {
            return new ProtectorReport(reportXml, null);
        }
        #endregion

        #region XML access
        public XmlDocument ToXml()
        {
            // Returns the live document, not a copy, so any change to it shows up in every
            // property of this report.
            return reportXml_;
        }
        #endregion

        #region ISerializable implementation
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The XML is stored unindented; whitespace is preserved on load, so indenting here
			// would change the restored document.
			info.AddValue("xml", ToString(false));

			// The ID and its type name are written together, and both are left out when there is
			// no ID; the deserialization constructor catches the resulting missing-entry
			// exception.
			if (id_ != null)
			{
				info.AddValue("_id", id_);
				info.AddValue("_idType", id_.GetType().FullName);
			}
		}
		#endregion
        
		/// <summary>
		/// Returns the XML of the report as a string
		/// </summary>
		public virtual string ToString(bool indent)
		{
            return XmlUtils.ToString(ToXml().DocumentElement, indent);
		}

		/// <summary>
		/// Returns the string representation of the report (without indent)
		/// </summary>
		public override string ToString()
		{
			return this.ToString(false);
		}

		#region properties
        /// <summary>
        /// This represents the report's identification in its generator for the
        /// framework.
        /// </summary>
        public object ID
        {
            get
            {
                return id_;
            }
        }

		/// <summary>
		/// The name of the report.
		/// </summary>
		public string Name
		{
		    get
		    {
                return XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_REPORT_NAME, true);
		    }

		    set
		    {
                // Name is required, so null is rejected here, whereas the Description setter
                // ignores null.
                if (value == null)
                    throw new ArgumentNullException("value");

                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_REPORT_NAME, value, false);
		    }
		}

        /// <summary>
        /// A collection of exportable formats in which this report can be exported to
        /// </summary>
        public IEnumerable<string> ExportFormats {
            get
            {
                string formatsString = XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_EXPORT_FORMATS, false);
                if (string.IsNullOrEmpty(formatsString))
                {
                    // A missing or empty attribute means every ReportExportFormats name is
                    // allowed.
                    return Enum.GetNames(typeof(ReportExportFormats));
                }
                else
                {
                    // For example, "A,B" yields {"A", "B"}.
                    return formatsString.Split(FormatSeparator);
                }
            }
            set 
            {
                string formatsString = string.Empty;

                // Null leaves formatsString empty, which the getter reads back as all formats.
                if (value != null) {
                    StringBuilder formatBuilder = new StringBuilder();

                    foreach (string format in value) {
                        formatBuilder.Append(format);
                        formatBuilder.Append(FormatSeparator);
                    }

                    // Each name is followed by a separator and trailing separators are then
                    // trimmed, so {"A", "B"} becomes "A,B".
                    formatsString = formatBuilder.ToString().TrimEnd(FormatSeparator);
                }

                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_EXPORT_FORMATS, formatsString, false);
            }
        }

		/// <summary>
		/// The ID of the generator which was used to generate the report.
		/// </summary>
		public string GeneratorId
		{
		    get
		    {
                return XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_GENERATOR_ID, true);
		    }
            
		    set
		    {
                if (value == null)
                    throw new ArgumentNullException("value");

                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_GENERATOR_ID, value, false);
		    }
		}

		/// <summary>
		/// The optional description of the report.
		/// </summary>
        public string Description
        {
		    get
		    {
                return XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_DESCRIPTION, false);
		    }
            
		    set
		    {
                // Null is ignored and keeps the current description, while an empty string clears
                // it.
                if (value == null)
                    return;

                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_DESCRIPTION, value, false);
		    }
        }

		/// <summary>
		/// The filter of the report.
		/// </summary>
        public string Filter 
        {
			get
            {
                // Includes the filterXML element itself, so the value can be assigned back to
                // Filter.
                return filterElement_.OuterXml;
			}

			set
            {
				if (value == null)
					throw new ArgumentNullException("value");

                try
				{
					// Only the inner XML of the parsed root is copied. The root's name and
					// attributes are dropped, and the existing filterXML element keeps its own
					// attributes.
					XmlDocument filterDoc = XmlUtils.LoadXml(value, true);
					filterElement_.InnerXml = filterDoc.DocumentElement.InnerXml;
				}
				catch (Exception ex)
				{
					// Parse errors and any other failure are reported as ArgumentException, with
					// the original exception as inner exception.
					throw new ArgumentException("Invalid report filter", "value", ex);
				}
			}
        }

		/// <summary>
		/// The filter of the report, in XML form
		/// </summary>
		public XmlElement FilterXml
		{
			get
			{
				// Returns the live element, so edits to it change the report directly.
				return filterElement_;
			}

			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				// Copies the children only; the passed element is not inserted and its attributes
				// are not taken over.
				filterElement_.InnerXml = value.InnerXml;
			}
		}

		/// <summary>
		/// The common controls which are applicable for this report.
		/// </summary>
        public ReportCommonControls Controls
        {
		    get
		    {
                // ignoreCase is true, and Enum.Parse also accepts the numeric text the setter
                // writes, so "6" parses back to the value 6.
                return (ReportCommonControls)Enum.Parse(typeof(ReportCommonControls), XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_CONTROLS, true), true);
		    }
            
		    set
		    {
                // Stored as a number rather than a name, so a value of 6 is written as "6".
                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_CONTROLS, Convert.ToInt64(value).ToString(), false);
		    }
        }

		/// <summary>
		/// The name of the last user who saved the report.
		/// </summary>
        public string LastSavedBy
        {
		    get
		    {
                return XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_LAST_SAVED_BY, true);
		    }
            
		    set
		    {
                string who = value;
                // Null falls back to DefaultLastSavedBy, which is the empty string.
                if (value == null)
                    who = DefaultLastSavedBy;

                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_LAST_SAVED_BY, who, false);
		    }
        }

		/// <summary>
		/// The UTC time the report was last saved.
		/// </summary>
        public DateTime LastSaved
        {
		    get
		    {
				string dateStr = XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_LAST_SAVED, true);
				// An empty attribute maps to TimingUtils.DateTimeNullValue, which is also the
				// value new reports are given.
				if (dateStr.Length == 0)
					return TimingUtils.DateTimeNullValue;

				// Parsed with the shared format info, so the result does not depend on the current
				// thread's culture.
				return Convert.ToDateTime(dateStr, dateTimeFormat_);
		    }
            
		    set
		    {
				// Formatted with the same format info the getter parses with, so the two stay
				// consistent.
				XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_LAST_SAVED,
				    value.ToString(dateTimeFormat_), false);
		    }
        }

        /// <summary>
        /// The UTC time the report was last viewed.
        /// </summary>
        public DateTime LastViewed
        {
            get
            {
                // Same storage rules as LastSaved: empty means DateTimeNullValue, and anything
                // else is parsed with the shared format.
                string dateStr = XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_LAST_VIEWED, true);
                if (dateStr.Length == 0)
                    return TimingUtils.DateTimeNullValue;

                return Convert.ToDateTime(dateStr, dateTimeFormat_);
            }

            set
            {
                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_LAST_VIEWED,
                    value.ToString(dateTimeFormat_), false);
            }
        }

		/// <summary>
		/// Determines whether the report can be deleted/edited.
		/// </summary>
        public bool IsMutable
        {
		    get
		    {
                // Boolean.Parse ignores letter case, so the "True"/"False" written by the setter
                // round-trips; any other text throws FormatException.
                return Boolean.Parse(XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_IS_MUTABLE, true));
		    }
            
		    set
		    {
                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_IS_MUTABLE, value.ToString(), false);
		    }
        }

		/// <summary>
		/// Determines whether the report was reset upon saving.
		/// </summary>
        public bool IsAfterReset
        {
		    get
		    {
                // Read the same way as IsMutable; the skeleton constructor sets it to false.
                return Boolean.Parse(XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_IS_RESET, true));
		    }

            set
            {
                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_IS_RESET, value.ToString(), false);
            }
        }

        /// <summary>
        /// The report's schedule
        /// </summary>
        public string Schedule
        {
            get
            {
                return XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_SCHEDULE, true);
            }

            set
            {
                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_SCHEDULE, value, false);
            }
        }

        /// <summary>
        /// The topic within the context help file outlining the report problems.
        /// </summary>
        public string HelpTopic
        {
            get
            {
                string helpTopic = XmlUtils.GetAttributeValue(metadataElement_, XmlAttributes.ATTR_HELP_TOPIC, false);
                // A null result is treated as a legacy report; new reports store an empty string,
                // which is returned unchanged.
                if (helpTopic == null)
                {
                    // Legacy report
                    helpTopic = DefaultLegacyReportHelp;
                }
                return helpTopic;
            }
            set
            {
                XmlUtils.SetAttributeValue(metadataElement_, XmlAttributes.ATTR_HELP_TOPIC, value, false);
            }
        }

        #endregion
		#region static methods
		/// <summary>
		/// Converts a date-time value to its string representation.
		/// </summary>
		public static string DateTimeToString(DateTime date)
		{
			// Uses the same format info as the stored dates, so callers produce and parse strings
			// that match the XML.
			return date.ToString(dateTimeFormat_);
		}

		/// <summary>
		/// Converts a string representation of a date to its DateTime value.
		/// </summary>
		public static DateTime StringToDateTime(string date)
		{
			return Convert.ToDateTime(date, dateTimeFormat_);
		}
		#endregion

		#region static members
		/// <summary>
		/// Minimal filter for new reports: empty containers and specific sections, and a timeFrame
		/// of type 0 (TimeFrameTypes.Last) with between set to false.
		/// </summary>
		const string DefaultFilter = @"<filterXML><common><containers /><timeFrame type=""0"" between=""false""><last>1,1</last></timeFrame></common><specific /></filterXML>";

        /// <summary>
        /// Declared static readonly rather than const, so other assemblies read these values at run
        /// time instead of compiling copies in.
        /// </summary>
        public static readonly string CancelReportGeneration = "CancelReportGeneration";
        public static readonly string SpecificControlPrefix = "rep";
        public static readonly string SidebarControlsIdSeparator = "_D_Z_";

        public static readonly string ReportsFrameName = "ReportsFrame";
        public static readonly string SpecificControlsFrameName = "SpecificControlsFrame";

        public static readonly string DrillDownDataSeperator = "!@9^";
        public static readonly string RefreshLinkDataSeperator = "!@R^";
        public static readonly string DrillDownNodesSeperator = "!@FD^";
        public static readonly string ClientLogsLinkDataSeperator = "!@8^";
        public static readonly string FileLogsLinkDataSeperator = "!@7^";
        public static readonly string ServerLogsLinkDataSeperator = "!@6^";
        public static readonly string InspectorLogsLinkDataSeperator = "!@A^";
        public static readonly string ReportFilterMetadataControlId = "ReportFilter";
        public static readonly string ReportLinkByNameId = "$LBN$";
        public static readonly string QueryBodyMetadataControlId = "QB^C";

        public static readonly string HtmlValueAttribute = "value";
        public static readonly string ReportTextPrefix = "ReportsText_";
        public static readonly string ShortFormPrefix = "ShortForm_";

        public static readonly string SideBarComboMinWidth = "SideBarComboMinWidth";
        #endregion

        #region static constructor
        /// <summary>
        /// Runs before any instance is built or any static member is used, so the defaults and the
        /// date format are ready for every constructor.
        /// </summary>
        static ProtectorReport()
		{
			DefaultLastSavedBy = string.Empty;
			DefaultName = "Untitled";
   
			// A new DateTimeFormatInfo starts from invariant-culture settings, which keeps stored
			// dates independent of the machine's culture.
			dateTimeFormat_ = new DateTimeFormatInfo();
			dateTimeFormat_.ShortDatePattern = DateFormat;
			dateTimeFormat_.ShortTimePattern = TimeFormat;

            defaultFilter_ = DefaultFilter; 
        }
		#endregion

		#region helper methods
		private void InitXmlElements_()
		{
			rootElement_ = reportXml_.DocumentElement;
			// Both children are looked up under the root and cast to XmlElement; every property
			// accessor uses these references.
			metadataElement_ = (XmlElement)XmlUtils.GetNode(rootElement_, XmlAttributes.TAG_METADATA, true);
			filterElement_ = (XmlElement)XmlUtils.GetNode(rootElement_, XmlAttributes.TAG_FILTER, true);

            // Format dates, so they will always have a canonical format
            LastSaved = this.LastSaved;
            // Rewriting each date changes the wrapped document, including a document the caller
            // passed in. A stored date that Convert.ToDateTime cannot parse makes construction
            // fail with its exception.
            LastViewed = this.LastViewed;
        }

		private void CreateXmlSkeleton_()
		{
			// Builds the protectorReport root with metadata and then filterXML children, plus a
			// version attribute; the constructor fills in the metadata afterwards.
			reportXml_ = new XmlDocument();
			reportXml_.PreserveWhitespace = true;

			rootElement_ = reportXml_.CreateElement(XmlAttributes.TAG_PROTECTOR_REPORT);
			metadataElement_ = reportXml_.CreateElement(XmlAttributes.TAG_METADATA);
			filterElement_ = reportXml_.CreateElement(XmlAttributes.TAG_FILTER);

			reportXml_.AppendChild(rootElement_);
			rootElement_.AppendChild(metadataElement_);
			rootElement_.AppendChild(filterElement_);

			// Stamps the document with the current Version value.
			XmlUtils.SetAttributeValue(rootElement_, XmlAttributes.ATTR_XML_VERSION, ProtectorReport.Version.ToString(), false);          
        }
		#endregion
    }

}
