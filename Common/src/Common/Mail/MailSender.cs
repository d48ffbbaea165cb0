/*
 * Wraps one mailSender XML element and keeps every mail setting (from, SMTP server and port,
 * authenticate flag, user, password, reference count) as attribute text on it rather than in
 * fields. Instances come from the static GetSender factories, which either wrap an existing
 * document, parse a string, or build a new skeleton and fill it through the property setters. The
 * document and its cached root element are the only state, and _rootElement must point at the
 * document element before any property is used. Serialization writes the XML text under the key
 * "xml", and the serialization constructor reloads it from that key.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Mail
{
    /// <summary>
    /// A class to encapsulate a sender of an email
    /// </summary>
    [Serializable]
    public class MailSender : ISerializable
    {
        /// <summary>
        /// Backing document, returned as is by ToXml, so callers and this object share and edit the
        /// same instance.
        /// </summary>
        private XmlDocument _senderXml;
        /// <summary>
        /// Every property getter and setter reads or writes attributes on this node; it is set by
        /// _InitXmlElements or _CreateXmlSkeleton.
        /// </summary>
        private XmlElement _rootElement; //mailSender element

        #region XML elements / attributes
        /// <summary>
        /// Attribute values are always strings, so Authenticate and RefCount convert to and from
        /// text when they read or write these names.
        /// </summary>
        public abstract class XmlAttributes
        {
            public const string TAG_MAIL_SENDER = "mailSender";
            public const string ATTR_FROM = "from";
            public const string ATTR_SMTP_SERVER = "smtpServer";
            public const string ATTR_SMTP_PORT = "smtpServerPort";
            public const string ATTR_AUTHENTICATE = "authenticate";
            public const string ATTR_USER_NAME = "user";
            public const string ATTR_PASSWORD = "password";
            public const string ATTR_REF_COUNT = "refCount";
        }
        #endregion XML elements / attributes

        #region Serializable implementation methods

        /// <summary>
        /// Serialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public MailSender(SerializationInfo info, StreamingContext ctxt)
        {
            // The key must match the one written by GetObjectData.
            String xml = (String)info.GetValue("xml", typeof(String));
            _senderXml = new XmlDocument();
            // With a null resolver, the load does not fetch external resources that the XML text
            // refers to.
            _senderXml.XmlResolver = null;
            _senderXml.PreserveWhitespace = true;
            // This path does not check the root name, unlike the constructor that takes an
            // XmlDocument.
            _senderXml.LoadXml(xml);

            _InitXmlElements();
        }

        #endregion Serializable implementation methods

        /// <summary>
        /// Constructor from Policy Alert Sender XML
        /// </summary>
        /// <param name="senderXml">Policy Alert Sender XML</param>
        private MailSender(XmlDocument senderXml)
        {
            if (senderXml == null)
            {
                throw new ArgumentNullException( "senderXml" );
            }

            // The caller's document is kept by reference, so setters here change the caller's
            // document, and the caller's own edits show through the properties.
            _senderXml = senderXml;
            _senderXml.PreserveWhitespace = true;
            // Only the root name is checked; missing attributes surface later, when a getter such
            // as Authenticate or RefCount tries to parse them.
            if (_senderXml.DocumentElement.Name != XmlAttributes.TAG_MAIL_SENDER)
            {
                throw new ArgumentException("input XML document is not a Mail Sender XML");
            }
            _InitXmlElements();
        }

        /// <summary>
        /// C'tor for Mail Sender
        /// </summary>
        private MailSender( string from, string smtpServer, string smtpServerPort, bool auth,
                            string user, string password)
        {
            // The skeleton must exist first, because every setter below writes into _rootElement.
            _CreateXmlSkeleton();

            // The From, SmtpServer and SmtpServerPort setters throw ArgumentNullException on null,
            // so those arguments must be non-null; user and password have no such check.
            From = from;
            SmtpServer = smtpServer;
            SmtpServerPort = smtpServerPort;
            Authenticate = auth;
            UserName = user;
            UserPassword = password;
            // Writing "0" here lets the RefCount getter parse successfully on any newly built
            // sender.
            RefCount = 0;
        }

        /// <summary>
        /// Produces a sender whose string attributes are empty, with authenticate "False" and
        /// refCount "0".
        /// </summary>
        private MailSender()
            : this( string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Returns <c>MailSender</c> object from XML
        /// </summary>
        /// <param name="senderXml">Policy Alert Sender XML</param>
        /// <returns><c>MailSender</c> object</returns>
        public static MailSender GetSender(XmlDocument senderXml)
        {
            return new MailSender(senderXml);
        }

        /// <summary>
        /// Returns <c>MailSender</c> object from Policy Alert Sender XML string
        /// </summary>
        /// <param name="senderXmlFragment">string that contains <c>mailSender</c> element</param>
        /// <returns><c>MailSender</c> object</returns>
        public static MailSender GetSender(string senderXmlFragment)
        {
            // Only an exactly empty string takes this shortcut and yields the default sender
            // instead of a parse.
            if (senderXmlFragment == String.Empty) //empty sender
            {
                return new MailSender();
            }
            // The parsed document then goes through the XmlDocument overload, which enforces the
            // mailSender root name.
            XmlDocument senderDoc = XmlUtils.LoadXml(senderXmlFragment, true);

            return GetSender(senderDoc);
        }

        public static MailSender GetSender(string from, string smtpServer, string smtpServerPort, bool auth
			, string user, string password)
        {
            return new MailSender( from, smtpServer, smtpServerPort, auth, user, password);
        }

        public static MailSender GetSender(string from, string smtpServer, string smtpServerPort, bool auth)
        {
            // User name and password are stored as empty strings, so their getters still find the
            // attributes.
            return new MailSender(from, smtpServer, smtpServerPort, auth, String.Empty, String.Empty);
        }

        public static MailSender GetSender()
        {
            return new MailSender();
        }

        /// <summary>
        /// Get the Mail Sender XML
        /// </summary>
        /// <returns>Mail Sender XML</returns>
        public XmlDocument ToXml()
        {
            // No copy is made, so changes to the returned document change this sender.
            return _senderXml;
        }

        /// <summary>
        /// Get the Mail Sender XML element
        /// </summary>
        /// <returns>Mail Sender XML element</returns>
        public XmlElement ToXmlElement()
        {
            return _senderXml.DocumentElement;
        }

        #region Serializable implementation methods

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stores the indented XML of the root element, which the serialization constructor
            // parses back.
            info.AddValue("xml", ToString(true));
        }

        #endregion Serializable implementation methods

        #region Object overrides
        /// <summary>
        /// Return a string representation of the sender XML.
        /// </summary>
        /// <param name="indent">Indicates if to indent the XML</param>
        /// <returns></returns>
        public virtual string ToString( bool indent)
        {
            // Serializes only the document element, so the text holds just the mailSender element
            // and its attributes.
            return XmlUtils.ToString(ToXml().DocumentElement, indent);
        }

        /// <summary>
        /// Return a string representation of the sender XML, indented
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(true);
        }
        #endregion Object overrides

        #region
        public string From
        {
            get
            {
                return XmlUtils.GetAttributeValue(_rootElement, XmlAttributes.ATTR_FROM, true);
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                XmlUtils.SetAttributeValue(_rootElement, XmlAttributes.ATTR_FROM, value);
            }
        }

        public string SmtpServer
        {
            get
            {
                return XmlUtils.GetAttributeValue(_rootElement, XmlAttributes.ATTR_SMTP_SERVER, true);
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                XmlUtils.SetAttributeValue(_rootElement, XmlAttributes.ATTR_SMTP_SERVER, value);
            }
        }

        public string SmtpServerPort
        {
            get
            {
                return XmlUtils.GetAttributeValue(_rootElement, XmlAttributes.ATTR_SMTP_PORT, true);
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                XmlUtils.SetAttributeValue(_rootElement, XmlAttributes.ATTR_SMTP_PORT, value);
            }
        }

        public bool Authenticate
        {
            get
            {
                // The setter writes bool.ToString text ("True" or "False"), which Boolean.Parse
                // accepts; any other text in loaded XML makes this getter throw.
                return Boolean.Parse(XmlUtils.GetAttributeValue(_rootElement, XmlAttributes.ATTR_AUTHENTICATE, true));
            }
            set
            {
                XmlUtils.SetAttributeValue(_rootElement, XmlAttributes.ATTR_AUTHENTICATE, value.ToString());
            }
        }

        public string UserName
        {
            get
            {
                return XmlUtils.GetAttributeValue(_rootElement, XmlAttributes.ATTR_USER_NAME, true);
            }
            set
            {
                XmlUtils.SetAttributeValue(_rootElement, XmlAttributes.ATTR_USER_NAME, value);
            }
        }

        public string UserPassword
        {
            get
            {
                // The password is kept as plain attribute text, so it appears in ToString output
                // and in serialized data.
                return XmlUtils.GetAttributeValue(_rootElement, XmlAttributes.ATTR_PASSWORD, true);
            }
            set
            {
                XmlUtils.SetAttributeValue(_rootElement, XmlAttributes.ATTR_PASSWORD, value);
            }
        }

        public Int32 RefCount
        {
            get
            {
                // Parsing succeeds for senders built here, which start at "0"; loaded XML needs
                // integer text in refCount.
                return Int32.Parse(XmlUtils.GetAttributeValue(_rootElement, XmlAttributes.ATTR_REF_COUNT, true));
            }
            set
            {
                // This setter only stores the number; nothing in this class increments or
                // decrements it.
                XmlUtils.SetAttributeValue(_rootElement, XmlAttributes.ATTR_REF_COUNT, value.ToString());
            }
        }

        #endregion

        #region Private methods

        private void _InitXmlElements()
        {
            // The constructors that wrap or reload a document rely on this call to point the
            // properties at its root.
            _rootElement = _senderXml.DocumentElement;

        }

        /// <summary>
        /// Create XML skeleton for policy alert sender
        /// </summary>
        private void _CreateXmlSkeleton()
        {
            _senderXml = new XmlDocument();
            // Whitespace is preserved here as in the other constructors.
            _senderXml.PreserveWhitespace = true;

            _rootElement = _senderXml.CreateElement(XmlAttributes.TAG_MAIL_SENDER);
            // The appended element becomes DocumentElement, so ToXmlElement and _rootElement refer
            // to the same node.
            _senderXml.AppendChild(_rootElement);
        }

        #endregion

    }
}
