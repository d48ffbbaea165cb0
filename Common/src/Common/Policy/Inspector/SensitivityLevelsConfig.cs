/*
 * Loads and saves the sensitivity-level settings as one XML document. The constructor reads a mode
 * attribute, two text tokens, two characters stored as integer codes, a required basic
 * DataLabelTemplate and an optional list of levels, and ToXml writes the same elements back. Each
 * level has its own template, and the mode decides how those templates relate to the basic one.
 * SetMode clears them when switching to Basic and copies the basic template into each of them when
 * switching to Advanced.
 */
using System;
using System.Xml;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy.Inspector
{
    public class SensitivityLevelsConfig
    {
        private readonly SensitivityLevelsCollection levels_;
        private DataLabelTemplate basicTemplate_;
        private Modes mode_;
        private string classificationNameToken_;
        private string sensitivityLevelToken_;
        private char openingAscii_;
        private char closingAscii_;

        public SensitivityLevelsConfig(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            XmlElement root = doc.DocumentElement;
            // A root with another name is rejected before any field is read.
            if ((null == root) || (root.Name != Lexems.ROOT))
            {
               throw new System.IO.InvalidDataException("Root node is not SensitivityLevelsConfig");
            }

            // The mode attribute is required and must name a Modes value, e.g. "Advanced".
            // Enum.Parse is case-sensitive here, so "advanced" throws ArgumentException.
            this.mode_ = (Modes)Enum.Parse(typeof(Modes), root.GetAttributeValue("mode", true));

            // A bare name in SelectSingleNode searches only direct children of the root, so nested
            // token elements are not found.
            XmlNode ele = root.SelectSingleNode(Lexems.CLASSIFICATION_NAME_TOKEN);
            if (null == ele) { throw new System.IO.InvalidDataException("Classification name token not found"); }
            this.classificationNameToken_ = ele.InnerText;

            ele = root.SelectSingleNode(Lexems.SENSITIVITY_LEVEL_TOKEN);
            if (null == ele) { throw new System.IO.InvalidDataException("Sensitivity level token not found"); }
            this.sensitivityLevelToken_ = ele.InnerText;
            
            ele = root.SelectSingleNode(Lexems.OPENING_ASCII_CHARACTER);
            if (null == ele) { throw new System.IO.InvalidDataException("Opening ascii character not found"); }
            // The character is stored as its decimal code, e.g. 91 gives '['. ToXml writes the
            // code back the same way, so the value round-trips.
            this.openingAscii_= (char)int.Parse(ele.InnerText);

            ele = root.SelectSingleNode(Lexems.CLOSING_ASCII_CHARACTER);
            if (null == ele) { throw new System.IO.InvalidDataException("Closing ascii character not found"); }
            this.closingAscii_ = (char) int.Parse(ele.InnerText);

            ele = root.SelectSingleNode(Lexems.BASIC_TEMPLATE);
            if ((null == ele) || (ele.ChildNodes.Count == 0))
            {
                throw new System.IO.InvalidDataException("Basic template could not be found");
            }
            // Only the first child of BasicTemplate is read; it must be a DataLabelTemplate
            // element, or the template constructor throws.
            basicTemplate_ = new DataLabelTemplate(ele.FirstChild);
            
            // A missing or empty SensitivityLevels element is not an error. The constructor
            // returns with an empty collection and skips Sort.
            levels_ = new SensitivityLevelsCollection();
            ele = root.SelectSingleNode(Lexems.LEVELS);
            if ((null == ele) || (ele.ChildNodes.Count == 0))
            {
                return;
            }

            foreach (XmlElement xmlLevel in ele.ChildNodes)
            {
                levels_.Add(new SensitivityLevel(xmlLevel));
            }
            // Sorted once after loading; levels added later through Levels are not re-sorted here.
            this.levels_.Sort();
        }

        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(Lexems.ROOT);
            doc.AppendChild(root);
            root.SetAttributeValue("mode", mode_.ToString());

            XmlElement classificationToken = doc.CreateElement(Lexems.CLASSIFICATION_NAME_TOKEN);
            classificationToken.InnerText = classificationNameToken_;
            root.AppendChild(classificationToken);

            XmlElement levelToken = doc.CreateElement(Lexems.SENSITIVITY_LEVEL_TOKEN);
            levelToken.InnerText = sensitivityLevelToken_;
            root.AppendChild(levelToken);
            
            XmlElement openingCharacter = doc.CreateElement(Lexems.OPENING_ASCII_CHARACTER);
            openingCharacter.InnerText = ((int)openingAscii_).ToString();
            root.AppendChild(openingCharacter);

            XmlElement closingCharacter = doc.CreateElement(Lexems.CLOSING_ASCII_CHARACTER);
            closingCharacter.InnerText = ((int)closingAscii_).ToString();
            root.AppendChild(closingCharacter);

            XmlElement basicTemplate = doc.CreateElement(Lexems.BASIC_TEMPLATE);
            // The template is nested one level below BasicTemplate, which matches the
            // constructor's FirstChild read.
            basicTemplate.AppendChild(basicTemplate_.ToXml(doc));
            XmlElement levels = doc.CreateElement(Lexems.LEVELS);
            foreach (SensitivityLevel level in this.levels_)
            {
                levels.AppendChild(level.ToXml(doc));
            }
            root.AppendChild(basicTemplate);
            root.AppendChild(levels);

            return root.ToString(true);
        }

        public DataLabelTemplate BasicTemplate
        {
            get { return basicTemplate_; }
            // Assigning null installs a fresh template with one label per type, so BasicTemplate
            // is never null after a set.
            set { basicTemplate_ = value ?? new DataLabelTemplate(); }
        }

        public Modes GetMode()
        {
            return mode_;
        }

        public void SetMode(Modes mode)
        {
            // Setting the current mode returns early, so level templates are neither cleared nor
            // recopied.
            if (mode_ == mode)
            {
                return;
            }

            mode_ = mode;
            if (mode == Modes.Basic) 
            {
                foreach (SensitivityLevel level in levels_)
                {
                    level.Template.Clear();
                }
            }
            else 
            {
                foreach (SensitivityLevel level in levels_)
                {
                    // CopyFrom overwrites each level label with a Clone of the matching basic
                    // label.
                    level.Template.CopyFrom(basicTemplate_);
                }
            }
        }

        public string ClassificationNameToken
        {
            get {return classificationNameToken_;}
            set {classificationNameToken_ = value;}
        }

        public string SensitivityLevelToken
        {
            get { return sensitivityLevelToken_; }
            set { sensitivityLevelToken_ = value; }
        }

        public char OpeningAscii
        {
            get { return openingAscii_; }
        }

        public char ClosingAscii
        {
            get { return closingAscii_; }
        }

        public SensitivityLevelsCollection Levels
        {
            get { return levels_; }
        }

        private static class Lexems
        {
            public const string ROOT = "SensitivityLevelsConfig";
            public const string BASIC_TEMPLATE = "BasicTemplate";
            public const string LEVELS = "SensitivityLevels";
            public const string MODE = "mode";
            public const string CLASSIFICATION_NAME_TOKEN = "ClassificationNameToken";
            public const string SENSITIVITY_LEVEL_TOKEN = "SensitivityLevelToken";
            public const string OPENING_ASCII_CHARACTER = "OpeningAsciiCharacter";
            public const string CLOSING_ASCII_CHARACTER = "ClosingAsciiCharacter";
        }

        public enum Modes {Basic, Advanced};
    }
}
