/*
 * Holds an explanation text and three contact entries (email, phone and URL), each with an
 * optional label, plus a display width, and moves them to and from XML. Parse reads each contact
 * from the value and label attributes of a child element. ToXml builds a template input element of
 * the AssistanceInfo control type that carries the same parts. Equals and GetHashCode look only at
 * the four text values, and ToString renders them as newline-separated text.
 */
using System.Xml;

namespace  Caltavex.UI.Common.Messaging
{
    [System.Serializable]
    public class AssistanceInfo
    {
        /// <summary>
        /// Abstract only so it cannot be instantiated; it just groups the tag and attribute names
        /// that Parse uses to read the element.
        /// </summary>
        public abstract class Xml
        {
            public const string ROOT_TAG = "asistanceInfo";   
         
            public const string EXPLANATION_TEXT_TAG = "explanationText";

            public const string EMAIL_TAG = "email";

            public const string PHONE_TAG = "phone";

            public const string URL_TAG = "url";

            public const string LABEL_TAG = "label";

            public const string VALUE_TAG = "value";

        }

        private string explanationText_;
        private string email_;
        private string emailLabel_;
        private string phone_;
        private string phoneLabel_;
        private string url_;
        private string urlLabel_;

        /// <summary>
        /// Kept for instances made by the constructor. Parse replaces it with the element's width
        /// attribute, and ToXml writes it back out.
        /// </summary>
        private int width_ = 400;

        public AssistanceInfo(string explanationText, string email, string phone, string url)
        {
            explanationText_ = explanationText;
            email_ = email;
            phone_ = phone;
            url_ = url;
        }

        /// <summary>
        /// Requires an explanationText child and a width attribute that parses as an integer;
        /// otherwise this throws. Missing phone, email or url values become empty strings, while
        /// missing labels stay exactly as GetAttributeValue returns them.
        /// </summary>
        public static AssistanceInfo Parse(XmlElement xEle)
        {            
            string expalnationText = xEle[AssistanceInfo.Xml.EXPLANATION_TEXT_TAG].InnerText;
            if(expalnationText == null)
            {
                expalnationText = string.Empty;
            }

            // The same steps repeat for phone, email and url: the child element's value attribute
            // gives the contact and its label attribute gives the caption.
            XmlElement xPhone = xEle[AssistanceInfo.Xml.PHONE_TAG];
            string phone = Caltavex.Utils.Xml.XmlUtils.GetAttributeValue(xPhone, AssistanceInfo.Xml.VALUE_TAG, false);
            if(phone == null)
            {
                phone = string.Empty;
            }
            string phoneLabel = Caltavex.Utils.Xml.XmlUtils.GetAttributeValue(xPhone, AssistanceInfo.Xml.LABEL_TAG, false);

            XmlElement xEmail = xEle[AssistanceInfo.Xml.EMAIL_TAG];
            string email = Caltavex.Utils.Xml.XmlUtils.GetAttributeValue(xEmail, AssistanceInfo.Xml.VALUE_TAG, false);
            if(email == null)
            {
                email = string.Empty;
            }
            string emailLabel = Caltavex.Utils.Xml.XmlUtils.GetAttributeValue(xEmail, AssistanceInfo.Xml.LABEL_TAG, false);

            XmlElement xUrl = xEle[AssistanceInfo.Xml.URL_TAG];
            string url = Caltavex.Utils.Xml.XmlUtils.GetAttributeValue(xUrl, AssistanceInfo.Xml.VALUE_TAG, false);
            if(url == null)
            {
                url = string.Empty;
            }
            string urlLabel = Caltavex.Utils.Xml.XmlUtils.GetAttributeValue(xUrl, AssistanceInfo.Xml.LABEL_TAG, false);

            AssistanceInfo info = new AssistanceInfo(expalnationText, email, phone, url);
            // Width is set on the field directly because no property exposes it.
            info.width_ = System.Convert.ToInt32(xEle.Attributes[Caltavex.WindowTemplate.Xml.width].Value);
            info.PhoneLabel = phoneLabel;
            info.EmailLabel = emailLabel;
            info.UrlLabel = urlLabel;

            return info;
        }

        /// <summary>
        /// Labels and width take no part in equality, so two instances that differ only in captions
        /// or width compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AssistanceInfo)
            {
                AssistanceInfo asistanceInfo = (AssistanceInfo)obj;
                if (email_ == asistanceInfo.email_ &&
                    explanationText_ == asistanceInfo.explanationText_ &&
                    phone_ == asistanceInfo.phone_ &&
                    url_ == asistanceInfo.url_)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Sums the hash codes of the same four fields that Equals compares, so equal instances get
        /// equal hashes. All four fields must be non-null here.
        /// </summary>
        public override int GetHashCode()
        {
            return email_.GetHashCode() + explanationText_.GetHashCode() + phone_.GetHashCode() + url_.GetHashCode();
        }

        /// <summary>
        /// Builds the element in a new XmlDocument of its own, so a caller that adds it to another
        /// document must import it first. The result is an Input element with type, control id and
        /// width attributes, followed by explanationText, phone, email and url children in that
        /// order.
        /// </summary>
        public XmlElement ToXml()
        {
            XmlDocument xDom = new XmlDocument();
            XmlElement xEle = xDom.CreateElement(Caltavex.WindowTemplate.Xml.Input);
            Caltavex.Utils.Xml.XmlUtils.SetAttributeValue(xEle, Caltavex.WindowTemplate.Xml.type, Caltavex.UI.Common.Messaging.TemplateControlTypes.AssistanceInfo.ToString(), false);
            Caltavex.Utils.Xml.XmlUtils.SetAttributeValue(xEle, Caltavex.WindowTemplate.Xml.ctlId, Caltavex.Common.Agent.Interfaces.MessageContextItems.AssistanceInfoControlId, false);
            Caltavex.Utils.Xml.XmlUtils.SetAttributeValue(xEle, Caltavex.WindowTemplate.Xml.width, width_.ToString(), false);
            
            Caltavex.Utils.Xml.XmlUtils.AddChildElement(xEle, xDom, AssistanceInfo.Xml.EXPLANATION_TEXT_TAG, explanationText_);
            xEle.AppendChild(CreateAssistanceElement_(xDom, AssistanceInfo.Xml.PHONE_TAG, phoneLabel_, phone_));
            xEle.AppendChild(CreateAssistanceElement_(xDom, AssistanceInfo.Xml.EMAIL_TAG, emailLabel_, email_));
            xEle.AppendChild(CreateAssistanceElement_(xDom, AssistanceInfo.Xml.URL_TAG, urlLabel_, url_));

            return xEle;
        }

        /// <summary>
        /// Creates the child in the given document so it can be appended to an element of that same
        /// document.
        /// </summary>
        private XmlElement CreateAssistanceElement_(XmlDocument xDoc, string tag, string label, string value)
        {
            XmlElement xEle = xDoc.CreateElement(tag);
            Caltavex.Utils.Xml.XmlUtils.SetAttributeValue(xEle, Caltavex.WindowTemplate.Xml.Label, label, false);
            Caltavex.Utils.Xml.XmlUtils.SetAttributeValue(xEle, Caltavex.WindowTemplate.Xml.value, value, false);
            
            return xEle;
        }
        
        public string ExplanationText
        {
            get { return explanationText_; }
            set { explanationText_ = value; }
        }

        public string Email
        {
            get { return email_; }
            set { email_ = value; }
        }

        public string EmailLabel
        {
            get { return emailLabel_; }
            set { emailLabel_ = value; }
        }

        public string Phone
        {
            get { return phone_; }
            set { phone_ = value; }
        }

        public string PhoneLabel
        {
            get { return phoneLabel_; }
            set { phoneLabel_ = value; }
        }

        public string Url
        {
            get { return url_; }
            set { url_ = value; }
        }

        public string UrlLabel
        {
            get { return urlLabel_; }
            set { urlLabel_ = value; }
        }

        /// <summary>
        /// Lists each non-empty email, phone and url on its own line, then puts the explanation
        /// text first only if at least one contact was listed. For example, explanation X, email E,
        /// an empty phone and url U give "X\nE\nU\n". With all three contacts empty the result is
        /// empty, even if an explanation is set.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder  str = new System.Text.StringBuilder();
            if(!string.IsNullOrEmpty(email_))
            {
                str.AppendFormat("{0}\n", email_);
            }
            if (!string.IsNullOrEmpty(phone_))
            {
                str.AppendFormat("{0}\n", phone_);
            }
            if (!string.IsNullOrEmpty(url_))
            {
                str.AppendFormat("{0}\n", url_);
            }

            if (str.Length > 0)
            {
                str.Insert(0, string.Format("{0}\n", explanationText_));
            }
            if(str.Length <= 0)
            {
                return string.Empty;
            }
            
            return str.ToString();
        }

    }
}
