/*
 * Builds WinForms controls for message-center windows from XML template nodes, filling in text
 * from a list of UserMessage objects. GenerateControl dispatches on the node's element name, and
 * for input nodes on their type attribute, to private Create*_ helpers. GetNodeValue reads
 * attributes, and GetNodeText expands message parameters and the message-count placeholder. Icons
 * are decoded once from branding images in the static constructor and kept in static fields;
 * GetIcon hands out clones of them. Most text comes from the first message only, while the whole
 * list is used for counts and subject tooltips.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Messaging.Controls;

using Caltavex.Utils.Resources;

namespace Caltavex.UI.Common.Messaging
{
    public static class MessageCenterUtils
    {
        /// <summary>
        /// Shared decoded icons, one large and one small per icon type, except the hide and show
        /// file-message icons, which have a single size each. Callers never receive these instances
        /// directly, because GetIcon clones them.
        /// </summary>
        private static readonly Image allowLargeIcon_;
        private static readonly Image allowSmallIcon_;
        private static readonly Image blockLargeIcon_;
        private static readonly Image blockSmallIcon_;
        private static readonly Image encryptionLargeIcon_;
        private static readonly Image encryptionSmallIcon_;
        private static readonly Image exclamationLargeIcon_;
        private static readonly Image exclamationSmallIcon_;
        private static readonly Image questionLargeIcon_;
        private static readonly Image questionSmallIcon_;
        private static readonly Image readOnlyLargeIcon_;
        private static readonly Image readOnlySmallIcon_;
        private static readonly Image scanAVLargeIcon_;
        private static readonly Image scanAVSmallIcon_;
        private static readonly Image classifyLargeIcon_;
        private static readonly Image classifySmallIcon_;
        private static readonly Image HideFileMessagelIcon_;
        private static readonly Image ShowFileMessagesIcon_;
        private static readonly Image uatpLargeIcon_;
        private static readonly Image uatpSmallIcon_;        

        /// <summary>
        /// Runs once, before the class is first used. Each icon is decoded from the byte array
        /// BrandingUtils returns for its constant. If any lookup or decode throws, the type
        /// initializer fails and every later use of MessageCenterUtils throws
        /// TypeInitializationException. The MemoryStreams are left open; a GDI+ image loaded from a
        /// stream needs that stream for as long as the image lives.
        /// </summary>
        static MessageCenterUtils()
        {
            allowLargeIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_ALLOW_LARGE_ICON)));
            allowSmallIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_ALLOW_SMALL_ICON)));
            blockLargeIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_BLOCK_LARGE_ICON)));
            blockSmallIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_BLOCK_SMALL_ICON)));
            encryptionLargeIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_ENCRYPTION_LARGE_ICON)));
            encryptionSmallIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_ENCRYPTION_SMALL_ICON)));
            exclamationLargeIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_EXCLAMATION_LARGE_ICON)));
            exclamationSmallIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_EXCLAMATION_SMALL_ICON)));
            questionLargeIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_QUESTION_LARGE_ICON)));
            questionSmallIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_QUESTION_SMALL_ICON)));
            readOnlyLargeIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_READ_ONLY_LARGE_ICON)));
            readOnlySmallIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_READ_ONLY_SMALL_ICON)));
            scanAVLargeIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_SCAN_AV_LARGE_ICON)));
            scanAVSmallIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_SCAN_AV_SMALL_ICON)));
            classifyLargeIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_CLASSIFY_LARGE_ICON)));
            classifySmallIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_CLASSIFY_SMALL_ICON)));
            uatpLargeIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_UATP_LARGE_ICON)));
            uatpSmallIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_UATP_SMALL_ICON)));
            HideFileMessagelIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_HIDE_FILE_MESSAGE_ICON)));
            ShowFileMessagesIcon_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_SHOW_FILE_MESSAGE_ICON)));            
        }

        /// <summary>
        /// Maps an icon type and size to one of the cached images. A type with no case keeps the
        /// allow-large default set below, so an unknown value still yields an image. The
        /// HideFileMessages and ShowFileMessages cases ignore large.
        /// </summary>
        public static Image GetIcon(WindowTemplate.IconTypes type, bool large)
        {
            Image image = allowLargeIcon_;
            switch (type)
            {
                case WindowTemplate.IconTypes.Allow:
                    image = large ? allowLargeIcon_ : allowSmallIcon_;
                    break;
                case WindowTemplate.IconTypes.Block:
                    image = large ? blockLargeIcon_ : blockSmallIcon_;
                    break;
                case WindowTemplate.IconTypes.Encryption:
                    image = large ? encryptionLargeIcon_ : encryptionSmallIcon_;
                    break;
                case WindowTemplate.IconTypes.Exclamation:
                    image = large ? exclamationLargeIcon_ : exclamationSmallIcon_;
                    break;
                case WindowTemplate.IconTypes.Question:
                    image = large ? questionLargeIcon_ : questionSmallIcon_;
                    break;
                case WindowTemplate.IconTypes.ReadOnly:
                    image = large ? readOnlyLargeIcon_ : readOnlySmallIcon_;
                    break;
                case WindowTemplate.IconTypes.AntiVirus:
                    image = large ? scanAVLargeIcon_ : scanAVSmallIcon_;
                    break;
                case WindowTemplate.IconTypes.Classify:
                    image = large ? classifyLargeIcon_ : classifySmallIcon_;
                    break;
                case WindowTemplate.IconTypes.HideFileMessages:
                    image = HideFileMessagelIcon_;
                    break;
                case WindowTemplate.IconTypes.ShowFileMessages:
                    image = ShowFileMessagesIcon_;
                    break;
                case WindowTemplate.IconTypes.UATP:
                    image = large ? uatpLargeIcon_ : uatpSmallIcon_;
                    break;
            }
            // Returns a clone, so a caller may dispose of or change its image without touching the
            // shared cached one; each call allocates a new Image that the caller owns.
            return (Image)image.Clone();
        }

        /// <summary>
        /// Creates one control for a template element. Read-only input nodes become plain labels
        /// that show a message value. Editable inputs, action links, subjects, line spaces and
        /// labels each get a dedicated control. Every branch that reads messages[0] needs at least
        /// one message in the list.
        /// </summary>
        public static Control GenerateControl(XmlNode config, IList<UserMessage> messages, bool readOnly)
        {
            if (config.Name == WindowTemplate.Xml.Input)
            {
                if (readOnly)
                {
                    // The ctlId attribute names the message item the label shows; for example,
                    // ctlId="comment" displays messages[0]["comment"].ToString().
                    var ctlId = GetNodeValue(config, WindowTemplate.Xml.ctlId);

                    // Only the first message is checked. A missing item fails at once with an
                    // ArgumentException that names the id.
                    if (!messages[0].ContainsItem(ctlId))
                    {
                        throw new ArgumentException(string.Format("item {0} doesn't exist in the message context", ctlId));
                    }

                    var readonlyLabel = new LayoutLabel
                        {
                            TextAlign = ContentAlignment.MiddleLeft,
                            BackColor = Color.Transparent,
                            AutoSize = true,
                            Text= messages[0][ctlId].ToString()
                        };
                    return readonlyLabel;
                }

                // The type attribute is parsed case-insensitively, so "dropdown" and "Dropdown"
                // both select Dropdown. A missing attribute throws NullReferenceException, and an
                // unknown name throws ArgumentException from Enum.Parse.
                TemplateControlTypes controlType = (TemplateControlTypes)Enum.Parse(typeof(TemplateControlTypes), config.Attributes[WindowTemplate.Xml.type].Value, true);
                switch (controlType)
                {
                    case TemplateControlTypes.Dropdown:
                        return CreateDropDown_(config, messages);
                    case TemplateControlTypes.Password:
                        return CreatePasswordControl_(config);
                    case TemplateControlTypes.Text:
                        return CreateTextBox_(config);
                    case TemplateControlTypes.AssistanceInfo:
                        return CreateAssistanceInfoControl_(config);
                    case TemplateControlTypes.CheckList:
                        return CreateCheckListControl_(config, messages);
                }
            }
            else if (config.Name == WindowTemplate.Xml.ActionLink)
            {
                return CreateActionLinkControl_(config);
            }
            else if (config.Name == WindowTemplate.Xml.Subject)
            {
                // largeIcon and iconType are required, since bool.Parse and Enum.Parse throw on a
                // null value. Unlike the input type, iconType is matched case-sensitively.
                bool largeIcon = bool.Parse(GetNodeValue(config, WindowTemplate.Xml.largeIcon));
                string stringValue = GetNodeValue(config, WindowTemplate.Xml.iconType);            
                WindowTemplate.IconTypes iconType = (WindowTemplate.IconTypes)Enum.Parse(typeof(WindowTemplate.IconTypes), stringValue);            
                Image icon = GetIcon(iconType, largeIcon);
            
                // Label and Link are optional child elements; when one is missing, subject or link
                // stays null and is passed as null to McSubjectControl.
                XmlNode labelNode = config.SelectSingleNode(string.Format("./{0}", WindowTemplate.Xml.Label));
            
                string subject = labelNode != null ? GetNodeText(labelNode, messages) : null;
                XmlNode linkNode = config.SelectSingleNode(string.Format("./{0}", WindowTemplate.Xml.Link));
                string link = linkNode != null ? GetNodeText(linkNode, messages) : null;
                string tooltipValue = null;
                string tooltipDescription = null;
                string tooltipText = null;
                // The tooltip holds one line per message: the value of the item named by the
                // link's tooltipSource attribute. With three messages holding a, b and c, the text
                // is a, b and c separated by newline characters; the first value is appended
                // without a leading newline.
                if (linkNode != null)
                {
                    tooltipValue = GetNodeValue(linkNode, WindowTemplate.Xml.tooltipSource);
                    tooltipDescription = GetNodeValue(linkNode, WindowTemplate.Xml.tooltipSourceDescription);
                    var builder = new StringBuilder();
                    foreach (UserMessage message in messages)
                    {
                        if (builder.Length == 0)
                        {
                            builder.Append(message[tooltipValue].ToString());
                        }
                        else
                        {
                            builder.AppendFormat("\n{0}", message[tooltipValue]);
                        }
                    }
                    tooltipText = builder.ToString();
                }                
                // autoHeight is optional: an absent attribute means false, while a present value
                // must parse as a boolean.
                string autoHeight = GetNodeValue(config, WindowTemplate.Xml.autoHeight);
                bool subjectAutoHeight = autoHeight != null && bool.Parse(autoHeight);
                var mcSubject = new McSubjectControl(icon, subject,
                                                                link, 
                                                                tooltipText, 
                                                                tooltipValue, 
                                                                tooltipDescription, 
                                                                subjectAutoHeight);                    
                return mcSubject;
            }
            else if (config.Name == WindowTemplate.Xml.LineSpace)
            {
                var ctrl = new McLineSpaceControl();
                // Height is applied only when the attribute exists, so otherwise the control keeps
                // its own default height. A value that is present but not numeric throws from
                // int.Parse.
                if (config.Attributes.GetNamedItem(WindowTemplate.Xml.height) != null)
                {
                    int height = int.Parse(GetNodeValue(config, WindowTemplate.Xml.height));
                    ctrl.Height = height;
                }

                return ctrl;
            }
            else if (config.Name == WindowTemplate.Xml.Label)
            {
                string width = GetNodeValue(config, WindowTemplate.Xml.width);
                string autoHeight = GetNodeValue(config, WindowTemplate.Xml.autoHeight);
                bool isAutoHeight = autoHeight != null && bool.Parse(autoHeight);
                // With autoHeight true, the label keeps AutoSize off and takes the template width
                // when one is given. Otherwise a self-sizing LayoutLabel is used, and the width
                // attribute is not read.
                if (isAutoHeight)
                {
                    var autoHeightlabel = new AutoHeightLabel();
                    if (width != null)
                    {
                        autoHeightlabel.Width = int.Parse(width);
                    }
                    autoHeightlabel.AutoSize = false;                                   
                    autoHeightlabel.Text = GetNodeText(config, messages);
                    
                    autoHeightlabel.BackColor = Color.Transparent;
                    return autoHeightlabel;
                }
                else
                {
                    var label = new LayoutLabel
                            {
                                AutoSize = true,
                                TextAlign = ContentAlignment.MiddleLeft,
                                BackColor = Color.Transparent,                            
                                Text= GetNodeText(config, messages),
                            };              
                    return label;
                }
            }

            // Fallback for unrecognised elements and for input types with no case: an empty
            // control, so callers get a non-null result.
            return new Control();
        }

        /// <summary>
        /// Returns null for an absent attribute instead of throwing, which lets callers treat
        /// attributes such as autoHeight or height as optional. Callers that pass the result
        /// straight to int.Parse or bool.Parse still fail on null.
        /// </summary>
        public static string GetNodeValue(XmlNode node, string attribute)
        {
            if (node.Attributes[attribute] == null)
                return null;

            return node.Attributes[attribute].Value;
        }

        /// <summary>
        /// Expands the node's text attribute in two steps. First, message parameters are filled in
        /// from the first message only through MessageParameterProcessor. Then every
        /// MessageCountPlaceholder occurrence becomes the number of messages, for example 5 for
        /// five messages.
        /// </summary>
        public static string GetNodeText(XmlNode node, IList<UserMessage> messages)
        {
            string text = GetNodeValue(node, WindowTemplate.Xml.text);
            var formatter = new MessageParameterProcessor(messages[0]);
            text = formatter.Process(text);
            text = text.Replace(MessageCenterConstants.MessageCountPlaceholder, messages.Count.ToString());
            return text;
        }

        #region Create control types

        /// <summary>
        /// Starts from the CheckListEntry sequence stored under the contextItem key of the first
        /// message. That sequence is copied into a new list, so adding template options leaves the
        /// stored sequence unchanged. The template's Option children are then added to the copy.
        /// </summary>
        private static Control CreateCheckListControl_(XmlNode config, IList<UserMessage> messages)
        {
            string contextItem = config.Attributes[WindowTemplate.Xml.contextItem].Value;
            var entries = new List<CheckListEntry>((IEnumerable<CheckListEntry>)messages[0][contextItem]);
            XmlNodeList optionNodes = config.SelectNodes(string.Format("./{0}", WindowTemplate.Xml.Option));
            // Template options get ids -1, -2, -3 and so on, which keeps them apart from message
            // entries, assuming those use non-negative ids.
            int id = -1;
            foreach (XmlNode optionNode in optionNodes)
            {
                // A missing selected attribute leaves the option unchecked, because
                // Convert.ToBoolean of a null string returns false. Template options always get an
                // empty tooltip.
                var entry = new CheckListEntry(id--,
                                               GetNodeValue(optionNode, WindowTemplate.Xml.text),
                                               string.Empty,
                                               Convert.ToBoolean(GetNodeValue(optionNode, WindowTemplate.Xml.selected)));

                // An option whose type is 0 goes after the message entries; a missing type also
                // counts as 0, since Convert.ToInt32 of a null string returns 0. Any other value
                // puts the option first. Because each such option is inserted at index 0, several
                // of them end up in reverse template order.
                if (Convert.ToInt32(GetNodeValue(optionNode, WindowTemplate.Xml.type)) == 0)
                    entries.Add(entry);
                else
                    entries.Insert(0, entry);

            }
            var ctrl = new McCheckListControl(entries);
            ctrl.Font = LocalizationUtils.NormalFont;
            // Font and width are both assigned before AdjustHeight is called, so it runs against
            // their final values.
            ctrl.Width = int.Parse(GetNodeValue(config, WindowTemplate.Xml.width));
            ctrl.AdjustHeight();

            ctrl.Id = GetNodeValue(config, WindowTemplate.Xml.ctlId);
            return ctrl;
        }

        private static Control CreateAssistanceInfoControl_(XmlNode config)
        {
            // AssistanceInfo.Parse receives the whole element, so config must be an XmlElement;
            // the cast throws InvalidCastException for other node kinds.
            var ctrl = new McAssistanceInfoControl(AssistanceInfo.Parse((XmlElement)config));
            ctrl.Width = int.Parse(GetNodeValue(config, WindowTemplate.Xml.width));
            ctrl.Id = GetNodeValue(config, WindowTemplate.Xml.ctlId);
            return ctrl;
        }

        private static Control CreateActionLinkControl_(XmlNode config)
        {
            // As with assistance info, the node is cast to XmlElement and passed whole. The ctlId
            // goes to the constructor here rather than to an Id property.
            ActionLinkConfig actionLinkConfig = new ActionLinkConfig((XmlElement)config);
            MCActionLinkControl ctrl = new MCActionLinkControl(actionLinkConfig, GetNodeValue(config, WindowTemplate.Xml.ctlId));

            ctrl.Width = int.Parse(GetNodeValue(config, WindowTemplate.Xml.width));
            ctrl.BackColor = Color.Transparent;
            return ctrl;
        }

        /// <summary>
        /// Text inputs are always multi-line, take Enter as a newline and scroll vertically. Height
        /// and width are required numeric attributes, while ctlId and defaultValue are read through
        /// GetNodeValue and may be null.
        /// </summary>
        private static Control CreateTextBox_(XmlNode config)
        {
            var ctrl = new McTextBoxControl();
            ctrl.TextBoxArea.Multiline = true;
            ctrl.TextBoxArea.AcceptsReturn = true;
            ctrl.Height = int.Parse(GetNodeValue(config, WindowTemplate.Xml.height));
            ctrl.TextBoxArea.ScrollBars = ScrollBars.Vertical;
            ctrl.Id = GetNodeValue(config, WindowTemplate.Xml.ctlId);
            ctrl.DefaultValue = GetNodeValue(config, WindowTemplate.Xml.defaultValue);
            ctrl.Width = int.Parse(GetNodeValue(config, WindowTemplate.Xml.width));
            return ctrl;
        }

        /// <summary>
        /// The password caption comes from the raw text attribute, without the parameter expansion
        /// that GetNodeText applies.
        /// </summary>
        private static Control CreatePasswordControl_(XmlNode config)
        {
            var ctrl = new McPasswordControl();
            ctrl.Id = GetNodeValue(config, WindowTemplate.Xml.ctlId);
            ctrl.DefaultValue = GetNodeValue(config, WindowTemplate.Xml.defaultValue);
            ctrl.Width = int.Parse(GetNodeValue(config, WindowTemplate.Xml.width));
            ctrl.Label = GetNodeValue(config, WindowTemplate.Xml.text);
            return ctrl;
        }

        /// <summary>
        /// Drop-downs reject free text and show at most four rows at a time. The text of each
        /// Option child is expanded against the messages before it is added.
        /// </summary>
        private static Control CreateDropDown_(XmlNode config, IList<UserMessage> messages)
        {
            var ctrl = new McDropDownControl
                           {
                               Width = int.Parse(GetNodeValue(config, WindowTemplate.Xml.width)),
                               Font = LocalizationUtils.NormalFont,
                               AllowFreeText = false,
                               AutosizeColumn = 0,
                               MaxDropDownItems = 4,
                               DropDownResizable = true,
                               Id = GetNodeValue(config, WindowTemplate.Xml.ctlId),
                               DefaultValue = GetNodeValue(config, WindowTemplate.Xml.defaultValue)
                           };
            // The drop-down part is sized after the initializer, so it matches the width parsed
            // from the template.
            ctrl.DropDownControl.Width = ctrl.Width;

            XmlNodeList optionNodes = config.SelectNodes(string.Format("./{0}", WindowTemplate.Xml.Option));
            foreach (XmlNode optionNode in optionNodes)
            {
                ctrl.Items.Add(GetNodeText(optionNode, messages));
            }
            // Value is set from DefaultValue last, once every option has been added to Items.
            ctrl.Value = ctrl.DefaultValue;
            return ctrl;
        }
        #endregion

    }
}
