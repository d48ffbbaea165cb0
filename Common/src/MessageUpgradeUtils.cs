using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Common.Messaging;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Utils;
using Caltavex.Utils.DB;
using Caltavex.Utils.Xml;

namespace Caltavex
{
    public static class MessageUpgradeUtils
    {
        /// <summary>
        /// Returns false and leaves the item untouched when the layout is already at the current
        /// version. Otherwise every older step is applied in order, from version 1 upward, so a
        /// version 0 layout goes through both steps.
        /// </summary>
        public static bool UpgradeEndUserMessage(DefItem item, DBManager dbManager, IPolicyDataSource policyDataSource)
        {            
            ArgumentGuard.NotNull(item);
                
            MessageCenterLayout layout = new MessageCenterLayout(item);
            if ( layout.Version == MessageCenterLayout.CurrentVersion )
            {
                return false;
            }

            // Each step checks the version read at the start, not a version updated by the
            // previous step; the steps themselves do not change layout.Version.
            if ( layout.Version < 1 )
            {
                UpgradeEndUserMessageToVer1_(layout);
            }
            if ( layout.Version < 2 )
            {
                UpgradeEndUserMessageToVer2_(layout, dbManager, policyDataSource);
            }

            // update the item, always set to the latest version (in case only the version 
            // was updated without other messages aspects )
            item.PublicInfo = layout.Layout;
            // The version is always written here, even when no step changed the layout, so an
            // already-upgraded item returns false on the next call.
            item.Value = SetVersionToCurrent_( layout.Metadata );

            // Called after PublicInfo and Value are set, so the item is rebuilt from the upgraded
            // values.
            item.ToDefItem();

            return true;
        }

        #region Upgrade to version 2

        private static void UpgradeEndUserMessageToVer2_(MessageCenterLayout layout, DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            // We only need to upgrade global user messages, those are defined in 
            // the 'event based policy' and 'blocked devices' feature. Those messages are
            // user message with a 'security action' of 'AskUser' and will present a layout
            // template with a 'Proceed' window
            if ( layout.LayoutType != MessageCenterLayoutTypes.Inspector || !layout.Global )
            {                
                return;
            }
            
            // Enum.Parse throws when the securityAction attribute is missing or is not a
            // SecurityActions name, so the upgrade then fails for the whole item.
            SecurityActions action = (SecurityActions) Enum.Parse(typeof(SecurityActions), layout["securityAction"]);
            if ( action != SecurityActions.AskUser )
            {
                return;
            }

            // Same as above for the channel attribute: an unknown name throws.
            Caltavex.Common.Policy.Inspector.Channels channel = (Common.Policy.Inspector.Channels) Enum.Parse(typeof(Common.Policy.Inspector.Channels), layout["channel"]);

            WindowTemplate proceedTemplate;
            // Leaves the message unchanged when no global, shown Proceed layout with justification
            // exists for this channel.
            if ( !CheckIfProceedExists_(channel, dbManager, policyDataSource, out proceedTemplate) )
            {                
                return;
            }

            // The proceed window with justification exists - add its justification controls to this message
            // Get the new layout siblings first
            Dictionary<string, XmlElement> components = GetLayoutComponents_(dbManager, policyDataSource);
            
            UpdateEndUserMessage_(layout, components, proceedTemplate);
                
        }

        /// <summary>
        /// proceedTemplate is assigned for every global, shown layout checked, so on a false result
        /// it may hold the last one checked rather than null.
        /// </summary>
        private static bool CheckIfProceedExists_(Common.Policy.Inspector.Channels channel, DBManager dbManager, IPolicyDataSource policyDataSource, out WindowTemplate proceedTemplate)
        {
            proceedTemplate = null;

            // check if 'Proceed' window with justification exists
            string proceedWindowTitleKey = string.Format("ID_ASK_USER_PROCEED_{0}", channel.ToString().ToUpper());

            IList<object> proceedMessageList = policyDataSource.CheckNameExistsInDef( dbManager, 
                                                                                      ReservedDefinitions.EndUserMessagesLayouts,                                                                                      
                                                                                      proceedWindowTitleKey,
                                                                                      CompareModes.Equals );

            // Both null and an empty result mean that no such layout exists.
            if ( proceedMessageList == null || proceedMessageList.Count == 0 )
            {                                
                return false;
            }

            IList<DefItem> proceedMessages = policyDataSource.GetDefItems( dbManager, 
                                                            ReservedDefinitions.EndUserMessagesLayouts, 
                                                            proceedMessageList, default(UInt32?), false, false, false);
            

            foreach ( DefItem proceedMessage in proceedMessages)
            {
                MessageCenterLayout proceedLayout = new MessageCenterLayout(proceedMessage);
                if ( proceedLayout.Global && proceedLayout.ShowMessage )
                {                    
                    proceedTemplate = new WindowTemplate( proceedLayout.Layout );
                    // if it's global we shouldn't have more than one, use the first one we find
                    if ( proceedTemplate.JustificationFreeTextPresent || 
                         proceedTemplate.JustificationMultiSelectionPresent)
                    {                        
                        return true; // yes, we have one with justification
                    }
                }
            }

            return false; // apparently, we didn't find any with justification

        }

        /// <summary>
        /// Adds only the justification controls that the Proceed window has. The components
        /// dictionary must contain the matching ids, or the indexer throws KeyNotFoundException.
        /// </summary>
        private static void UpdateEndUserMessage_(MessageCenterLayout layout, Dictionary<string, XmlElement> components, 
                                                                        WindowTemplate proceedTemplate )
        {
            WindowTemplate wt = new WindowTemplate( layout.Layout );
            if ( proceedTemplate.JustificationMultiSelectionPresent )
            {
                wt.SetJustificationMultiSelection( 
                    components[MessageContextItems.JustificationMultiSelectionControlId], 
                    components[MessageContextItems.JustificationMultiSelectionExplanationLabelControlId] );
            }
            if ( proceedTemplate.JustificationFreeTextPresent )
            {
                wt.SetJustificationFreeText( 
                    components[MessageContextItems.JustificationFreeTextControlId], 
                    components[MessageContextItems.JustificationFreeTextExplanationLabelControlId]);
            }

            layout.Layout = wt.ToString();
        }

        /// <summary>
        /// Keyed by each component's Value. Dictionary.Add throws on a duplicate value, and LoadXml
        /// throws when PublicInfo is not well-formed XML.
        /// </summary>
        private static Dictionary<string, XmlElement> GetLayoutComponents_(DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            Dictionary<string, XmlElement> componets = new Dictionary<string, XmlElement>();
            bool more;
            UInt32 itemsTotal;
            IEnumerable<DefItem> allMessageLayoutComponents =
                        policyDataSource.GetAllDefItems(dbManager, ReservedDefinitions.EndUserMessagesComponents, 1000, 0, null,
                                                                       false, true, false, null, out more, out itemsTotal);
            string defValue;
            XmlDocument xmlDoc;
            foreach (DefItem item in allMessageLayoutComponents)
            {
                defValue = item.Value;
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(item.PublicInfo);

                componets.Add(defValue, xmlDoc.DocumentElement);

            }


            return componets;
        }

        #endregion

        #region Upgrade to version 1

        /// <summary>
        /// Overwrites the version attribute on the metadata root with CurrentVersion and returns
        /// the root's XML.
        /// </summary>
        private static string SetVersionToCurrent_(string metadata)
        {
            XmlDocument xmlMessage = new XmlDocument();
            xmlMessage.LoadXml( metadata );

            XmlUtils.SetAttributeValue(xmlMessage.DocumentElement, "version", 
                MessageCenterLayout.CurrentVersion.ToString(), false);

            return xmlMessage.DocumentElement.OuterXml;
        }

        private static void UpgradeEndUserMessageToVer1_(MessageCenterLayout layout)
        {
            // Before version 4.1, only a single layout type existed. This meant that when
            // a window had more controls that will fit the screen, a vertical scrollbar was displayed.
            // Now, with multiple layout types, in order to support layouts with merged window (that
            // should be all in one line) a vertical scrollbar will not be displayed however the 
            // horizontal scroll bar will. This already handled by the agent and server upon display.
            // The only fix that needs to be done when upgrading templates is:
            // 1. If the window doesn't support merged display (is a popup), reset the auto-height flag to be true
            // 2. If the window supports a merged display, the icon type attribute for the 'merged' layout
            //    should be the same as the icon type in the 'normal' layout
            WindowTemplate wt = new WindowTemplate(layout.Layout);
            // The two fixes are independent; one template can get both.
            if ( wt.WindowType == WindowTemplate.MessageWindowType.Popup )
            {
                UpgradeAutoHeightInPopUpTemplates_(layout);
            }
            if ( wt.SupportsMerge )
            {
                FixMergedTemplates_(layout);
            }
        }

        private static void FixMergedTemplates_(MessageCenterLayout layout)
        {
            XmlDocument xmlLayout = new XmlDocument();
            xmlLayout.LoadXml(layout.Layout);

            // Selects the subject under the layout whose type attribute is Normal; the icon type
            // is copied from it to the Merged layout's subject.
            XmlElement normalSubject = (XmlElement)
                xmlLayout.DocumentElement.SelectSingleNode(
                    string.Format( "/{0}/{1}[@{2}='{3}']/{4}/{5}",
                            WindowTemplate.Xml.WindowTemplate, WindowTemplate.Xml.Layout,
                            WindowTemplate.Xml.type, WindowTemplate.LayoutType.Normal.ToString(), 
                            WindowTemplate.Xml.Components, WindowTemplate.Xml.Subject ));

            // Throws when the Normal subject is missing (null node) or its iconType is not an
            // IconTypes name.
            WindowTemplate.IconTypes iconType = (WindowTemplate.IconTypes)Enum.Parse(typeof(WindowTemplate.IconTypes), 
                                                        XmlUtils.GetAttributeValue(normalSubject,
                                                        WindowTemplate.Xml.iconType, false));

            XmlElement mergedSubject = (XmlElement)
                        xmlLayout.DocumentElement.SelectSingleNode(
                            string.Format("/{0}/{1}[@{2}='{3}']/{4}/{5}",
                                    WindowTemplate.Xml.WindowTemplate, WindowTemplate.Xml.Layout,
                                    WindowTemplate.Xml.type, WindowTemplate.LayoutType.Merged.ToString(),
                                    WindowTemplate.Xml.Components, WindowTemplate.Xml.Subject));


            XmlUtils.SetAttributeValue(mergedSubject, WindowTemplate.Xml.iconType,
                iconType.ToString(), false);

            layout.Layout = xmlLayout.DocumentElement.OuterXml;
        }

        private static void UpgradeAutoHeightInPopUpTemplates_(MessageCenterLayout layout)
        {
            XmlDocument xmlLayout = new XmlDocument();
            xmlLayout.LoadXml(layout.Layout);

            // Applies to the subject in every layout element, whatever its type.
            XmlNodeList subjects = xmlLayout.DocumentElement.SelectNodes(
                            string.Format( "/{0}/{1}/{2}/{3}",
                                    WindowTemplate.Xml.WindowTemplate, WindowTemplate.Xml.Layout,
                                    WindowTemplate.Xml.Components, WindowTemplate.Xml.Subject));
            foreach (XmlNode subjectNode in subjects)
            {
                // Written as True, the text bool.ToString gives.
                XmlUtils.SetAttributeValue((XmlElement)subjectNode, WindowTemplate.Xml.autoHeight,
                    true.ToString(), false);
            }
            layout.Layout = xmlLayout.DocumentElement.OuterXml;
        }

        #endregion
    }
}
