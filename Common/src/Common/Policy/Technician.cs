/*
 * Describes a technician either as a local account, with a name and an empty SID, or as a domain
 * account, with a name and a SID, and gives value equality over name, local flag and SID.
 * Instances come only from the static factories LocalTechnician and DomainTechnician, which check
 * their arguments, or from FromXml, which reads a technician element with name, isLocal and sid
 * attributes. ToXml writes that same element and those three attributes, so its output has the
 * shape FromXml expects.
 */
using System;
using System.Xml;

using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy {
    public class Technician {

        public class Lexems {
            public const string TAG_TECHNICIAN = "technician";
            public const string ATTR_NAME ="name";
            public const string ATTR_IS_LOCAL = "isLocal";
            public const string ATTR_SID = "sid";
        }

        #region Class Members

        /// <summary>
        /// Empty for local technicians; set only through the private constructor chain.
        /// </summary>
        private string _sid;
        private string _name;
        private bool _isLocal;

        #endregion

        #region Constructors
        /// <summary>
        /// The local form stores an empty string for the SID rather than null, so GetHashCode and
        /// the sid attribute never meet a null SID from this path.
        /// </summary>
        private Technician(string name) :
            this(name, true /*Is Local technician*/, string.Empty) {
        }
        private Technician(string name, string sid) :
            this(name, false /*Not a Local technician*/, sid) {
        }
        private Technician(string name, bool isLocal, string sid) {
            _name = name;
            _isLocal = isLocal;
            _sid = sid;
        }
        #endregion

        #region Class Methods
        /// <summary>
        /// Combines the same three fields that Equals compares, using XOR, so equal technicians
        /// hash alike; it needs _name and _sid to be non-null.
        /// </summary>
        public override int GetHashCode() {
            return _name.GetHashCode() ^ _isLocal.GetHashCode() ^ _sid.GetHashCode();
        }

        public override bool Equals(object obj) {
            if (obj == null)
                return false;

            // Requires exactly the same runtime type, so an instance of a derived class never
            // equals a plain Technician.
            if (this.GetType() != obj.GetType())
                return false;

            Technician technicianObj = (Technician)obj;

            if (technicianObj.IsLocal != this.IsLocal ||
                technicianObj.Name != this.Name ||
                technicianObj.Sid != this.Sid)
                return false;

            return true;

        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Create a new Technician object according to given technician xml fragment.
        /// </summary>
        /// <param name="technicianXmlFragment">Technician xml fragment</param>
        /// <returns>Technician object</returns>
        public static Technician FromXml(string technicianXmlFragment) {
            XmlDocument doc = new XmlDocument();
            // With XmlResolver set to null, LoadXml does not fetch external DTDs or entities that
            // the fragment refers to.
            doc.XmlResolver = null;
            doc.LoadXml(technicianXmlFragment);
            return FromXml(doc.DocumentElement);
        }
        /// <summary>
        /// Create a new Technician according to given technician xml element
        /// </summary>
        /// <param name="technicianElement">Technician xml element</param>
        /// <returns>Technician object</returns>
        public static Technician FromXml(XmlElement technicianElement) {
            // Compares LocalName, so a namespace prefix on the tag is accepted; any other tag name
            // raises FormatException.
            if (technicianElement.LocalName != Lexems.TAG_TECHNICIAN) {
                throw new FormatException(String.Format("Expected tag name is {0}", Lexems.TAG_TECHNICIAN));
            }
            string name = XmlUtils.GetAttributeValue(technicianElement, Lexems.ATTR_NAME, true);
            string sid = XmlUtils.GetAttributeValue(technicianElement, Lexems.ATTR_SID, true);
            // Boolean.Parse accepts True or False in any letter case and throws FormatException
            // otherwise; ToXml writes the flag with bool.ToString, which gives True or False, so
            // its output parses here.
            bool isLocal = Boolean.Parse(XmlUtils.GetAttributeValue(technicianElement, Lexems.ATTR_IS_LOCAL, true));

            // The three values are passed through as read, and the isLocal attribute alone decides
            // which kind of technician this is.
            return new Technician(name, isLocal, sid);
        }
        /// <summary>
        /// Create new Technician object which represents Local technician.
        /// </summary>
        /// <param name="name">Name of technician</param>
        /// <returns>Local technician</returns>
        public static Technician LocalTechnician(string name) {
            // A null or empty name raises ArgumentException, whose message is the parameter name.
            if (name == null || name == String.Empty) {
                throw new ArgumentException("name");
            }
            return new Technician(name);
        }
        /// <summary>
        /// Create new Technician which represents local domain technician
        /// </summary>
        /// <param name="name">Name of technician</param>
        /// <param name="sid">SID of technician</param>
        /// <returns>Local domain technician</returns>
        public static Technician DomainTechnician(string name, string sid) {
            if (name == null || name == String.Empty) {
                throw new ArgumentException("name");
            }

            // A domain technician needs both a name and a SID; a null or empty value for either
            // raises ArgumentException.
            if (sid == null || sid == String.Empty) {
                throw new ArgumentException("sid");
            }

            return new Technician(name, sid);
        }

        #endregion
        #region Properties
        public string Name {
            get {
                return _name;
            }
        }
        public bool IsLocal {
            get {
                return _isLocal;
            }
        }
        public string Sid {
            get {
                return _sid;
            }
        }

        #region Overrides

        public override string ToString() {
            return _name;
        }
        #endregion
        #endregion Properties

        #region Xml

        /// <summary>
        /// Return xml string representation of technician object
        /// </summary>
        /// <returns>xml string representation</returns>
        public string ToXml(bool indent) {
            // The element is created by the new document and appended as its root, so
            // XmlUtils.ToString serialises just that one technician element.
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(ToXml(doc));
            return XmlUtils.ToString(doc.DocumentElement, indent);
        }
        
        /// <summary>
        /// Append this technician object into xml element representation
        /// </summary>
        /// <param name="document">Container xml document</param>
        /// <returns>Technician xml element</returns>
        public XmlElement ToXml(XmlDocument document) {
            // Creates the element in the given document but does not append it; the caller decides
            // where it goes.
            XmlElement technicianElement = document.CreateElement(Lexems.TAG_TECHNICIAN);
            _AddAttribute(technicianElement, Lexems.ATTR_NAME, _name);
            _AddAttribute(technicianElement, Lexems.ATTR_IS_LOCAL, _isLocal.ToString());
            _AddAttribute(technicianElement, Lexems.ATTR_SID, _sid);
            return technicianElement;
        }


        private void _AddAttribute(XmlElement technicianElement, string attrName, string attrValue) {
            // Creates the attribute through the element's owner document, so the element must
            // belong to a document, as every element made by ToXml does.
            XmlAttribute attr = technicianElement.OwnerDocument.CreateAttribute(attrName);
            attr.Value = attrValue;
            technicianElement.Attributes.Append(attr);
        }

        #endregion // xml
    }
}
