/*
 * Static helpers that copy message center layouts and build or read the XML elements describing
 * input and label controls in a window template. The readers check the element name, and for
 * drop-downs also the type attribute, before extracting values, and they return the control id
 * through a ref parameter. Each builder creates a fresh XmlDocument and returns an element owned
 * by it but not attached to it. A caller must therefore import the element into its own document
 * before inserting it. Feature strings map onto the two layout types.
 */
using System;
using System.Xml;
using Caltavex.Utils.Xml;
using Caltavex.Common.Messaging;

namespace Caltavex.UI.Common.Messaging
{
    public static class MessageCenterLayoutUtils
    {
        // --------------------------------------------------------------------
        #region Private consts

        const string DROP_DOWN_ = "dropdown";
        const string TEXT_ = "text";
        const int DEFAULT_WIDTH_ = 400;
        const int DEFAULT_HEIGHT_ = 50;

        #endregion //Private parts
        // --------------------------------------------------------------------
        #region Public methods

        /// <summary>
        /// Clone a given layout to a new exact identical instance.
        /// </summary>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static MessageCenterLayout CloneLayout(MessageCenterLayout layout)
        {
            // Builds a new instance from only the source's Layout and Metadata; no other property
            // of the source is copied here.
            return new MessageCenterLayout(layout.Layout, layout.Metadata);
        }

        /// <summary>
        /// Clone a given layout to a new specific instance.
        /// </summary>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static MessageCenterLayout CloneLayoutToSpecific(MessageCenterLayout layout)
        {
            // The flag passed to CloneToSpecific is true only for inspector layouts.
            IMessageTemplate cloneTemplate = layout.GetTemplate().CloneToSpecific(layout.LayoutType==MessageCenterLayoutTypes.Inspector);
            MessageCenterLayout cloneLayout = new MessageCenterLayout(cloneTemplate.ToString(), layout.Metadata);
            // The specific copy is always marked non-global, whatever the source was.
            cloneLayout.Global = false;
            return cloneLayout;
        }

        /// <summary>
        /// Will perform the given data from dropdown and set it.
        /// </summary>
        /// <param name="eleControl"></param>
        public static string[] GetDataFromDropDown(System.Xml.XmlElement eleControl, ref string controlId)
        { 
            // Both checks throw XmlException, so a caller gets the same exception type for a wrong
            // element and for a wrong input type.
            if (eleControl.Name != WindowTemplate.Xml.Input)
                throw new XmlException("Given element isn't an input control!");

            string sType = XmlUtils.GetAttributeValue(eleControl, WindowTemplate.Xml.type, true);
            if (sType != DROP_DOWN_)
                throw new XmlException("Input type isn't '" + DROP_DOWN_ + "'");

            controlId = XmlUtils.GetAttributeValue(eleControl, WindowTemplate.Xml.ctlId, false);

            // The array is sized by the child node count and filled in document order, each entry
            // being that option's text attribute; every child is read as an XmlElement.
            string[] options = new string[eleControl.ChildNodes.Count];
            int i=0;
            foreach(XmlElement eleOption in eleControl.ChildNodes)
            {
                options[i] = XmlUtils.GetAttributeValue(eleOption, WindowTemplate.Xml.text, true);
                i++;
            }

            return options;
        }

        public static XmlElement CreateXmlForDropDownControl(string controlId, string[] options)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement eleControl = doc.CreateElement(WindowTemplate.Xml.Input);
            XmlUtils.SetAttributeValue(eleControl, WindowTemplate.Xml.type, DROP_DOWN_, false);
            XmlUtils.SetAttributeValue(eleControl, WindowTemplate.Xml.ctlId, controlId, false);
            XmlUtils.SetAttributeValue(eleControl, WindowTemplate.Xml.width, DEFAULT_WIDTH_.ToString(), false);
            // The first option becomes the default value, so options needs at least one entry; an
            // empty array throws IndexOutOfRangeException here.
            XmlUtils.SetAttributeValue(eleControl, WindowTemplate.Xml.defaultValue, options[0], false);
            foreach (string sText in options)
            {
                XmlElement eleOption = doc.CreateElement(WindowTemplate.Xml.Option);
                XmlUtils.SetAttributeValue(eleOption, WindowTemplate.Xml.text, sText, false);
                eleControl.AppendChild(eleOption);
            }
            return eleControl;
        }

        /// <summary>
        /// Will perform the given data from label and return it.
        /// </summary>
        /// <param name="eleLabel"></param>
        public static string GetDataFromLabel(System.Xml.XmlElement eleLabel, ref string controlId)
        {
            if (eleLabel.Name != WindowTemplate.Xml.Label)
                throw new XmlException("Given element isn't a label control!");
            controlId = XmlUtils.GetAttributeValue(eleLabel, WindowTemplate.Xml.ctlId, false);
            return XmlUtils.GetAttributeValue(eleLabel, WindowTemplate.Xml.text, false);
        }

        public static XmlElement CreateXmlForLabel(string controlId, string text)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement eleLabel = doc.CreateElement(WindowTemplate.Xml.Label);
            XmlUtils.SetAttributeValue(eleLabel, WindowTemplate.Xml.ctlId, controlId, false);
            XmlUtils.SetAttributeValue(eleLabel, WindowTemplate.Xml.text, text, false);

            return eleLabel;
        }

        /// <summary>
        /// Create an xml control for textbox
        /// </summary>
        public static XmlElement CreateXmlForTextBox(string controlId, string initialText)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement eleControl = doc.CreateElement(WindowTemplate.Xml.Input);

            XmlUtils.SetAttributeValue(eleControl, WindowTemplate.Xml.type, TEXT_, false);
            XmlUtils.SetAttributeValue(eleControl, WindowTemplate.Xml.ctlId, controlId, false);
            XmlUtils.SetAttributeValue(eleControl, WindowTemplate.Xml.width, DEFAULT_WIDTH_.ToString(), false);
            // Text boxes get both the default width of 400 and a height of 50, while drop-downs
            // get only the width.
            XmlUtils.SetAttributeValue(eleControl, WindowTemplate.Xml.height, DEFAULT_HEIGHT_.ToString(), false);
            XmlUtils.SetAttributeValue(eleControl, WindowTemplate.Xml.defaultValue, initialText, false);

            return eleControl;
        }

        public static MessageCenterLayoutTypes ConvertFeatureToLayoutType(string feature)
        {
            // Only the exact inspector and mobile strings are recognised; anything else, including
            // null, throws NotImplementedException carrying the feature string.
            switch (feature)
            {
                    case "$$$inspector":
                        return MessageCenterLayoutTypes.Inspector;

                    case "$$$mobile":
                        return MessageCenterLayoutTypes.Mobile;

                    default:
                        throw new System.NotImplementedException(feature);
            }
        }

        #endregion
    }
}
