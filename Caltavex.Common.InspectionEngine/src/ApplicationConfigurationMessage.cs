/*
 * Collects channels, file-permission XML nodes and a launch-inspection flag through the Add and
 * Set methods, then turns them into one XML string rooted at DataAccessChannelsMessage when
 * ToString is called. Nothing is checked when items are added; a malformed permission node fails
 * only at serialization time. Launch inspection is on unless SetLaunchInspection turns it off.
 */
namespace Caltavex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;

    using Caltavex.Common.Policy.Inspector;
    using Caltavex.Utils.Xml;

    /// <summary>
    /// Represents the configuration data that should be transmitted to the Agent. This class allows constructing this data
    /// properly and could return it as a string.
    /// </summary>
    public class ApplicationConfigurationMessage
    {
        private const string MESSAGE_TAG = "DataAccessChannelsMessage";
        private const string CHANNEL_TAG = "channel";
        private const string CHANNELS_TAG = "channels";
        private const string APPLICATION_LAUNCH_TAG = "ApplicationLaunch";
        private const string APPLICATION_LAUNCH_INSPECT_ATTR = "inspect";
        private const string FILE_PERMISSIONS_TAG = "FilePermissions";
        private const string FILE_PERMISSIONS_INSPECT_ATTR = "inspect";

        /// <summary>
        /// Serialized in insertion order, one channel element each, with the channel's ToString
        /// text as content.
        /// </summary>
        private IList<ApplicationControlChannels> channels_ = new List<ApplicationControlChannels>();
        /// <summary>
        /// Each node must be an XmlElement with an inspect attribute that Boolean.Parse accepts, or
        /// ToString throws.
        /// </summary>
        private List<XmlNode> filePermissions_ = new List<XmlNode>();
        private bool launchInspection_ = true;


        public void AddChannel(ApplicationControlChannels channel)
        {
            channels_.Add(channel);
        }

        public void AddFilePermissions(XmlNode filePermissions)
        {
            filePermissions_.Add(filePermissions);
        }

        /// <summary>
        /// Appends the whole list in order; a null list makes AddRange throw.
        /// </summary>
        public void AddFilePermissions(List<XmlNode> filePermissions)
        {
            filePermissions_.AddRange(filePermissions);
        }

        public void SetLaunchInspection(bool enabled)
        {
            launchInspection_ = enabled;
        }


        #region Serialization Methods

        /// <summary>
        /// Output order is fixed: channels, then the inspect=False FilePermissions group, then the
        /// inspect=True group, then ApplicationLaunch. Both permission groups are emitted even when
        /// no nodes were added.
        /// </summary>
        public override String ToString()
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = false;
            XmlElement accContMsgElm = doc.CreateElement(MESSAGE_TAG);

            doc.AppendChild(accContMsgElm);

            XmlElement channelsElm = doc.CreateElement(CHANNELS_TAG);
            foreach (ApplicationControlChannels channel in channels_)
            {
                XmlUtils.AddChildElement(channelsElm, doc, CHANNEL_TAG, channel.ToString());
            }

            accContMsgElm.AppendChild(channelsElm);

            //Notice: non-inspectable XmlFilePermissions are sorted as they come
            XmlElement filePermissionsNonInspected = doc.CreateElement(FILE_PERMISSIONS_TAG);
            // bool.ToString yields "False" or "True", which Boolean.Parse reads back without
            // regard to case.
            filePermissionsNonInspected.SetAttribute(FILE_PERMISSIONS_INSPECT_ATTR, false.ToString());

            XmlElement filePermissionsInspected = doc.CreateElement(FILE_PERMISSIONS_TAG);
            filePermissionsInspected.SetAttribute(FILE_PERMISSIONS_INSPECT_ATTR, true.ToString());

            foreach(XmlNode filePermission in filePermissions_)
            {
                // Only the children of each added node are copied, never the node itself; a
                // missing or non-boolean attribute makes Boolean.Parse throw FormatException here.
                if (Boolean.Parse(((XmlElement)filePermission).GetAttribute(FILE_PERMISSIONS_INSPECT_ATTR)))
                {
                    // Appending to InnerXml keeps the earlier content, so children build up in the
                    // order the nodes were added.
                    filePermissionsInspected.InnerXml += filePermission.InnerXml;
                }
                else
                {
                    filePermissionsNonInspected.InnerXml += filePermission.InnerXml;
                }
            }

            accContMsgElm.AppendChild(filePermissionsNonInspected);
            accContMsgElm.AppendChild(filePermissionsInspected);

            XmlElement launchInspectionElm = doc.CreateElement(APPLICATION_LAUNCH_TAG);
            launchInspectionElm.SetAttribute(APPLICATION_LAUNCH_INSPECT_ATTR, launchInspection_.ToString());
            accContMsgElm.AppendChild(launchInspectionElm);

            return doc.OuterXml;
        }

        #endregion
    }
}
