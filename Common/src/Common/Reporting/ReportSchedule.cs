/*
 * Represents a report's delivery schedule as an XML document. Its reportSchedule root holds
 * metadata, schedule, mail and archive child elements. Every property reads or writes an attribute
 * on one of these children, so the document is the only state. Instances come from the static
 * GetSchedule overloads: from an existing document or XML string, from individual values (which
 * builds a fresh skeleton and then assigns each property), or as a copy of another schedule.
 * Whenever existing XML is loaded, _InitXmlElements caches the child elements and
 * _PerformVersionUpgrade then fills attributes missing from version 1 and stamps the current
 * version. Binary serialization stores the indented XML text under the key "xml", and the
 * serialization constructor reloads it through the same two steps.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Caltavex.Utils.Xml;
using Caltavex.Common.Mail;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Caltavex.Common.Policy;
using System.Globalization;
using Caltavex.Utils;

namespace Caltavex.Common.Reporting
{
	[Serializable()]
	public class ReportSchedule : ISerializable
	{
		#region Constants

		/// <summary>
		/// This schema version is stamped into the root's version attribute. _PerformVersionUpgrade
		/// rewrites any other value to this one.
		/// </summary>
		public const int Version = 2;
		public const string DateFormat = "yyyy/MM/dd";
		public const string TimeFormat = "HH:mm:ss";
		public static readonly string DefaultSubject = string.Empty;
		public const uint DefaultTimeInterval = 1;
		public const ScheduledReportsTimeUnits DefaultTimeUnit = ScheduledReportsTimeUnits.Days;

		#endregion

		#region XML Members

		public abstract class XmlAttributes
		{
			public const string TAG_REPORT_SCHEDULE = "reportSchedule";
			public const string TAG_METADATA = "metadata";
			public const string TAG_SCHEDULE = "schedule";
			public const string TAG_MAIL = "mail";
			public const string TAG_ARCHIVE = "archive";
			public const string TAG_SEND_TO = "to";

			public const string ATTR_XML_VERSION = "version";
			public const string ATTR_REPORT_ID = "reportId";
			public const string ATTR_ACTIVATED = "activated";
			public const string ATTR_START = "start";
			public const string ATTR_TIME_INTERVAL = "timeInterval";
			public const string ATTR_TIME_UNIT = "timeUnit";
			public const string ATTR_SUBJECT = "subject";
			public const string ATTR_FORMAT = "format";
			public const string ATTR_ADDRESS = "address";
			public const string ATTR_MAIL_SENDER = "mailSender";
			public const string ATTR_ARCHIVE_PATH = "path";
			public const string ATTR_ADD_LINK = "addLink";
			public const string ATTR_ONLY_LINK = "onlyLink";
			public const string ATTR_SEND_EMPTY_EMAIL = "sendEmptyEmail";
		}

		/// <summary>
		/// _schedXml is the single store of all settings. The element fields are cached references
		/// into it and must belong to this document; _InitXmlElements or _CreateXmlSkeleton sets
		/// them.
		/// </summary>
		private XmlDocument _schedXml;
		private XmlElement _rootElement, _metadataElement, _scheduleElement, _mailElement, _archiveElement;

		/// <summary>
		/// Shared by all instances for formatting and parsing Starting. It is only configured in
		/// the static constructor.
		/// </summary>
		static DateTimeFormatInfo _dateTimeFormat;
		#endregion

		#region Static Methods

		static ReportSchedule()
		{
			// A new DateTimeFormatInfo starts from invariant-culture settings, so reading and
			// writing Starting does not depend on the machine's culture. DateTime's default format
			// pairs the short-date pattern set here with the long-time pattern.
			ReportSchedule._dateTimeFormat = new DateTimeFormatInfo();
			ReportSchedule._dateTimeFormat.ShortDatePattern = ReportSchedule.DateFormat;
			ReportSchedule._dateTimeFormat.ShortTimePattern = ReportSchedule.TimeFormat;
		}
		#endregion

		#region Serialization Constructor

		/// <summary>
		/// Reverses GetObjectData by reloading the XML text saved under "xml". XmlResolver is set
		/// to null so the load does not resolve external resources.
		/// </summary>
		public ReportSchedule(SerializationInfo info, StreamingContext ctxt)
		{
			// Get the values from info and assign them to the appropriate properties.
			string schedXmlSTR = (string)info.GetValue("xml", typeof(string));
			this._schedXml = new XmlDocument();
			this._schedXml.XmlResolver = null;
			_schedXml.PreserveWhitespace = true;
			this._schedXml.LoadXml(schedXmlSTR);
			this._InitXmlElements();
			this._PerformVersionUpgrade();
		}
		#endregion

		#region Constructors

		private ReportSchedule(XmlDocument schedXml)
		{
			if (schedXml == null)
			{
				throw new ArgumentNullException("schedXml");
			}

			this._schedXml = schedXml;
			_schedXml.PreserveWhitespace = true;
			// Rejects a document whose root is not reportSchedule before any section is looked up.
			if (this._schedXml.DocumentElement.Name != XmlAttributes.TAG_REPORT_SCHEDULE)
			{
				throw new ArgumentException("input XML document is not a report schedule XML");
			}

			// The elements must be cached before the upgrade, because the upgrade reads and writes
			// through _rootElement and _mailElement.
			this._InitXmlElements();
			this._PerformVersionUpgrade();
		}

		private ReportSchedule(object reportId, bool scheduleActivated, DateTime start, uint timeInterval, ScheduledReportsTimeUnits timeUnit, string subject,
			MailSender sender, ReportExportFormats mailFormat, bool enableMail, string[] to, string archivePath, ReportExportFormats archiveFormat, bool enableArchive,
			bool addLink, bool linkOnly, bool sendEmptyEmail)
		{
			// The empty document is built first so that each setter below has an element to write
			// to. The setters then throw on a null reportId, sender, subject or archivePath.
			this._CreateXmlSkeleton();

			this.ReportId = reportId;
			this.ScheduleActivated = scheduleActivated;
			this.Starting = start;
			this.TimeInterval = timeInterval;
			this.TimeUnit = timeUnit;

			this.Sender = sender;
			this.MailSubject = subject;
			this.MailFormat = mailFormat;
			this.MailingActivated = enableMail;
			// A null to array leaves the mail element with no addressees.
			this.SetAddressees(to);

			this.ArchivePath = archivePath;
			this.ArchiveFormat = archiveFormat;
			this.ArchivingActivated = enableArchive;

			this.AddLink = addLink;
			this.SendLinkOnly = linkOnly;
			this.SendEmptyEmail = sendEmptyEmail;
		}

		/// <summary>
		/// XmlDocument.Clone copies the whole tree, so the copy and the source share no nodes and
		/// editing one leaves the other unchanged.
		/// </summary>
		private ReportSchedule(ReportSchedule sched)
			: this((XmlDocument)sched._schedXml.Clone())
		{
		}
		#endregion

		#region Properties

		public object ReportId
		{
			get
			{
				// Returns the stored text, not the object originally assigned, since the setter
				// keeps only value.ToString().
				return XmlUtils.GetAttributeValue(this._metadataElement, XmlAttributes.ATTR_REPORT_ID, true);
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				XmlUtils.SetAttributeValue(this._metadataElement, ReportSchedule.XmlAttributes.ATTR_REPORT_ID, value.ToString(), false);
			}
		}

		public bool ScheduleActivated
		{
			get
			{
				return bool.Parse(XmlUtils.GetAttributeValue(this._metadataElement, XmlAttributes.ATTR_ACTIVATED, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(this._metadataElement, ReportSchedule.XmlAttributes.ATTR_ACTIVATED, value.ToString(), false);
			}
		}

		public DateTime Starting
		{
			get
			{
				// Read back with the same format object the setter writes with.
				return Convert.ToDateTime(XmlUtils.GetAttributeValue(this._scheduleElement, XmlAttributes.ATTR_START, true), _dateTimeFormat);
			}
			set
			{
				XmlUtils.SetAttributeValue(this._scheduleElement, ReportSchedule.XmlAttributes.ATTR_START,
					value.ToString(_dateTimeFormat), false);
			}
		}

		public uint TimeInterval
		{
			get
			{
				// uint.Parse throws on text that is not a non-negative whole number within the
				// uint range.
				return uint.Parse(XmlUtils.GetAttributeValue(this._scheduleElement, XmlAttributes.ATTR_TIME_INTERVAL, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(this._scheduleElement, ReportSchedule.XmlAttributes.ATTR_TIME_INTERVAL, value.ToString(), false);
			}
		}

		public ScheduledReportsTimeUnits TimeUnit
		{
			get
			{
				return (ScheduledReportsTimeUnits)Enum.Parse(typeof(ScheduledReportsTimeUnits), XmlUtils.GetAttributeValue(this._scheduleElement, XmlAttributes.ATTR_TIME_UNIT, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(this._scheduleElement, ReportSchedule.XmlAttributes.ATTR_TIME_UNIT, value.ToString(), false);
			}
		}

		public MailSender Sender
		{
			get
			{
				// An absent or empty mailSender attribute falls back to MailSender.GetSender()
				// with no argument. Otherwise the stored name is passed to GetSender(string).
				string senderName = XmlUtils.GetAttributeValue(this._mailElement, XmlAttributes.ATTR_MAIL_SENDER, true);
				if (senderName == null || senderName == string.Empty)
				{
					return MailSender.GetSender();
				}
				return MailSender.GetSender(senderName);
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// Stores value.ToString(), which the getter later hands to
				// MailSender.GetSender(string). The two must agree for a sender to round-trip.
				XmlUtils.SetAttributeValue(this._mailElement, XmlAttributes.ATTR_MAIL_SENDER, value.ToString(), false);
			}
		}

		public string MailSubject
		{
			get
			{
				return XmlUtils.GetAttributeValue(this._mailElement, XmlAttributes.ATTR_SUBJECT, true);
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				XmlUtils.SetAttributeValue(this._mailElement, ReportSchedule.XmlAttributes.ATTR_SUBJECT, value, false);
			}
		}

		public ReportExportFormats MailFormat
		{
			get
			{
				return (ReportExportFormats)Enum.Parse(typeof(ReportExportFormats), XmlUtils.GetAttributeValue(this._mailElement, XmlAttributes.ATTR_FORMAT, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(this._mailElement, ReportSchedule.XmlAttributes.ATTR_FORMAT, value.ToString(), false);
			}
		}

		public bool AddLink
		{
			get
			{
				return bool.Parse(XmlUtils.GetAttributeValue(this._mailElement, XmlAttributes.ATTR_ADD_LINK, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(this._mailElement, ReportSchedule.XmlAttributes.ATTR_ADD_LINK, value.ToString(), false);
			}
		}

		public bool SendLinkOnly
		{
			get
			{
				return bool.Parse(XmlUtils.GetAttributeValue(this._mailElement, XmlAttributes.ATTR_ONLY_LINK, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(this._mailElement, ReportSchedule.XmlAttributes.ATTR_ONLY_LINK, value.ToString(), false);
			}
		}

		public bool SendEmptyEmail
		{
			get
			{
				return bool.Parse(XmlUtils.GetAttributeValue(this._mailElement, XmlAttributes.ATTR_SEND_EMPTY_EMAIL, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(this._mailElement, ReportSchedule.XmlAttributes.ATTR_SEND_EMPTY_EMAIL, value.ToString(), false);
			}
		}

		public bool MailingActivated
		{
			get
			{
				// Mail and archive activation both use the attribute name activated, but on
				// different elements. ScheduleActivated uses the same name on the metadata
				// element.
				return bool.Parse(XmlUtils.GetAttributeValue(this._mailElement, XmlAttributes.ATTR_ACTIVATED, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(this._mailElement, ReportSchedule.XmlAttributes.ATTR_ACTIVATED, value.ToString(), false);
			}
		}

		public string ArchivePath
		{
			get
			{
				return XmlUtils.GetAttributeValue(this._archiveElement, XmlAttributes.ATTR_ARCHIVE_PATH, true);
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				XmlUtils.SetAttributeValue(this._archiveElement, ReportSchedule.XmlAttributes.ATTR_ARCHIVE_PATH, value, false);
			}
		}

		public ReportExportFormats ArchiveFormat
		{
			get
			{
				return (ReportExportFormats)Enum.Parse(typeof(ReportExportFormats), XmlUtils.GetAttributeValue(this._archiveElement, XmlAttributes.ATTR_FORMAT, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(this._archiveElement, ReportSchedule.XmlAttributes.ATTR_FORMAT, value.ToString(), false);
			}
		}

		public bool ArchivingActivated
		{
			get
			{
				return bool.Parse(XmlUtils.GetAttributeValue(this._archiveElement, XmlAttributes.ATTR_ACTIVATED, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(this._archiveElement, ReportSchedule.XmlAttributes.ATTR_ACTIVATED, value.ToString(), false);
			}
		}
		#endregion

		#region Static Methods

		public static ReportSchedule GetSchedule(XmlDocument schedXml)
		{
			return new ReportSchedule(schedXml);
		}

		public static ReportSchedule GetSchedule(string schedXmlFragment)
		{
			// An empty string gives null rather than an exception. A null string is passed on to
			// XmlUtils.LoadXml.
			if (schedXmlFragment == string.Empty)
			{
				return null;
			}
			XmlDocument schedXml = XmlUtils.LoadXml(schedXmlFragment, true);
			return ReportSchedule.GetSchedule(schedXml);
		}

		public static ReportSchedule GetSchedule(object reportId, bool scheduleActivated, DateTime start, uint timeInterval, ScheduledReportsTimeUnits timeUnit,
			string subject, MailSender sender, ReportExportFormats mailFormat, bool enableMail, string[] to, string archivePath, ReportExportFormats archiveFormat, bool enableArchive,
			bool addLink, bool linkOnly, bool sendEmptyEmail)
		{
			return new ReportSchedule(reportId, scheduleActivated, start, timeInterval, timeUnit, subject, sender, mailFormat, enableMail, to, archivePath, archiveFormat, enableArchive,
				addLink, linkOnly, sendEmptyEmail);
		}

		public static ReportSchedule GetSchedule(ReportSchedule sched)
		{
			return new ReportSchedule(sched);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Every address is followed by the separator, including the last. For example, addresses a
		/// and b with ';' give "a;b;", and no addressees give an empty string.
		/// </summary>
		public string GetAddressees(char separator)
		{
			// GetElementsByTagName matches 'to' elements at any depth below mail, not only direct
			// children.
			XmlNodeList addresseeNodes = this._mailElement.GetElementsByTagName(XmlAttributes.TAG_SEND_TO);
			StringBuilder addressees = new StringBuilder(string.Empty);
			foreach (XmlNode addresseeNode in addresseeNodes)
			{
				// A 'to' element without an address attribute makes the indexer return null, and
				// the .Value access then throws.
				addressees.Append(addresseeNode.Attributes[XmlAttributes.ATTR_ADDRESS].Value);
				addressees.Append(separator);
			}
			return addressees.ToString();
		}

		public string[] GetAddressees()
		{
			XmlNodeList addresseeNodes = this._mailElement.GetElementsByTagName(XmlAttributes.TAG_SEND_TO);
			// The array is sized from the node count, so it holds exactly one entry per 'to'
			// element, in document order.
			string[] addressees = new string[addresseeNodes.Count];
			int i = 0;
			foreach (XmlNode addresseeNode in addresseeNodes)
			{
				addressees[i++] = addresseeNode.Attributes[XmlAttributes.ATTR_ADDRESS].Value;
			}
			return addressees;
		}

		public void SetAddressees(string[] to)
		{
			//remove existing addressees
			try
			{
				// After each removal the node list is fetched again and its first entry removed,
				// until none remain. RemoveChild throws for a match that is not a direct child of
				// mail, and the catch then ends the removal quietly.
				XmlNodeList existingAddressees = this._mailElement.GetElementsByTagName(XmlAttributes.TAG_SEND_TO);
				while (existingAddressees.Count > 0)
				{
					this._mailElement.RemoveChild(existingAddressees[0]);
					existingAddressees = this._mailElement.GetElementsByTagName(XmlAttributes.TAG_SEND_TO); ;
				}
			}
			catch
			{
			}

			// Old addressees are cleared before the null check, so SetAddressees(null) empties the
			// list.
			if (to == null)
			{
				return;
			}

			//fill the to array
			for (int i = 0; i < to.Length; i++)
			{
				// Each entry goes through AddAddressee, which throws on a null entry. Addressees
				// appended before that entry remain.
				this.AddAddressee(to[i]);
			}
		}

		public void SetAddressees(string to, char separator)
		{
			if (to == null)
			{
				return;
			}

			// Empty entries are dropped, so a trailing separator as written by GetAddressees adds
			// no addressee.
			string[] addr = to.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
			this.SetAddressees(addr);
		}

		public void AddAddressee(string to)
		{
			if (to == null)
			{
				throw new ArgumentNullException("to");
			}

			//add new addressees
			XmlElement toAdd = this._schedXml.CreateElement(XmlAttributes.TAG_SEND_TO);
			// The element is created by the owning document and appended at the end of mail, so
			// addresses keep the order in which they were added.
			XmlUtils.SetAttributeValue(toAdd, XmlAttributes.ATTR_ADDRESS, to, false);
			this._mailElement.AppendChild(toAdd);
		}

		public XmlDocument ToXml()
		{
			// Returns the live document, not a copy. Edits to it change this schedule, and the
			// cached element fields stay bound to its nodes.
			return this._schedXml;
		}

		public virtual string ToString(bool indent)
		{
			return XmlUtils.ToString(this.ToXml().DocumentElement, indent);
		}

		public override string ToString()
		{
			return this.ToString(true);
		}
		#endregion

		#region Serialization

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Stored as indented text. The serialization constructor keeps whitespace on reload,
			// so that indentation becomes part of the reloaded document.
			info.AddValue("xml", this.ToString(true));
		}

		#endregion

		#region Helper Methods

		private void _InitXmlElements()
		{
			this._rootElement = this._schedXml.DocumentElement;
			// The four sections are looked up once and cached, so properties avoid repeated
			// searches. The casts expect each section node to be an XmlElement.
			this._metadataElement = (XmlElement)XmlUtils.GetNode(this._rootElement, XmlAttributes.TAG_METADATA, true);
			this._scheduleElement = (XmlElement)XmlUtils.GetNode(this._rootElement, XmlAttributes.TAG_SCHEDULE, true);
			this._mailElement = (XmlElement)XmlUtils.GetNode(this._rootElement, XmlAttributes.TAG_MAIL, true);
			this._archiveElement = (XmlElement)XmlUtils.GetNode(this._rootElement, XmlAttributes.TAG_ARCHIVE, true);
		}

		private void _PerformVersionUpgrade()
		{
			string verSTR = XmlUtils.GetAttributeValue(this._rootElement, XmlAttributes.ATTR_XML_VERSION, true);
			// Convert.ToInt32 turns a null string into 0. In that case the version-1 additions are
			// skipped, but the document is still stamped with the current version.
			Int32 ver = Convert.ToInt32(verSTR);

			// Version 1 documents can lack the link and empty-mail attributes. They are filled
			// with addLink True, onlyLink False and sendEmptyEmail True so that their getters can
			// parse, and any values already present are kept.
			if (ver == 1)
			{
				//add missing 'ADD_LINK' & 'ONLY_LINK' elements ("true","false" on upgrade)
				if (!XmlUtils.AttributeExists(this._mailElement, ReportSchedule.XmlAttributes.ATTR_ADD_LINK))
				{
					//add attribute

					XmlUtils.SetAttributeValue(this._mailElement, ReportSchedule.XmlAttributes.ATTR_ADD_LINK, bool.TrueString, false);
				}
				if (!XmlUtils.AttributeExists(this._mailElement, ReportSchedule.XmlAttributes.ATTR_ONLY_LINK))
				{
					//add attribute
					XmlUtils.SetAttributeValue(this._mailElement, ReportSchedule.XmlAttributes.ATTR_ONLY_LINK, bool.FalseString, false);
				}

				if (!XmlUtils.AttributeExists(this._mailElement, ReportSchedule.XmlAttributes.ATTR_SEND_EMPTY_EMAIL))
				{
					//add attribute
					XmlUtils.SetAttributeValue(this._mailElement, ReportSchedule.XmlAttributes.ATTR_SEND_EMPTY_EMAIL, bool.TrueString, false);
				}
			}

			// Any other version, including one above Version, is overwritten with the current
			// number.
			if (ver != ReportSchedule.Version)
			{
				XmlUtils.SetAttributeValue(this._rootElement, ReportSchedule.XmlAttributes.ATTR_XML_VERSION, ReportSchedule.Version.ToString(), true);
			}

		}

		private void _CreateXmlSkeleton()
		{
			// Starts a new document. The element fields are set directly here, so this path does
			// not need _InitXmlElements or the upgrade.
			this._schedXml = new XmlDocument();
			_schedXml.PreserveWhitespace = true;
			this._rootElement = this._schedXml.CreateElement(XmlAttributes.TAG_REPORT_SCHEDULE);
			this._metadataElement = this._schedXml.CreateElement(XmlAttributes.TAG_METADATA);
			this._scheduleElement = this._schedXml.CreateElement(XmlAttributes.TAG_SCHEDULE);
			this._mailElement = this._schedXml.CreateElement(XmlAttributes.TAG_MAIL);
			this._archiveElement = this._schedXml.CreateElement(XmlAttributes.TAG_ARCHIVE);

			//append the child elements to the document
			this._schedXml.AppendChild(this._rootElement);
			this._rootElement.AppendChild(this._metadataElement);
			this._rootElement.AppendChild(this._scheduleElement);
			this._rootElement.AppendChild(this._mailElement);
			this._rootElement.AppendChild(this._archiveElement);

			// Only the version attribute is written here. The other attributes appear only once
			// the constructor's setters run.
			XmlUtils.SetAttributeValue(_rootElement, XmlAttributes.ATTR_XML_VERSION, ReportSchedule.Version.ToString(), false);
		}
		#endregion

	}
}
