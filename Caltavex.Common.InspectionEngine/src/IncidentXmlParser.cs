/*
 * Turns an inspector XML message into a list of DataItemBag objects, each pairing a per-item
 * Context with the item's raw bytes. ParseMessage loads the XML, retrying once with control
 * characters stripped, and checks the version and channel attributes. It then merges the shared
 * context element into the caller's initialContext and parses every dataItem element. Each item
 * starts from a clone of that context, so message-level values reach every item while item-level
 * values stay separate. ParseContext reads only the context element, and CreateDataItem wraps one
 * file path in a synthetic element and sends it down the same item path.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Common;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Xml;
using System.IO;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public class IncidentXmlParser
    {
        /// <summary>
        /// Caches the two enum Type objects once, so the Enum.IsDefined and Enum.Parse calls in
        /// ParseMessage and ParseDataItem_ reuse them.
        /// </summary>
        static IncidentXmlParser()
        {
            channelsType_ = typeof(Channels);
            dataEncodingsType_ = typeof(DataEncodings);
        }

        /// <summary>
        /// The root element's version attribute must equal this string exactly; any other value,
        /// such as "2", makes ParseMessage throw FormatException before anything else is parsed.
        /// </summary>
        private const string FORMAT_VERSION = "1";

        static Type channelsType_;

        static Type dataEncodingsType_;

        /// <summary>
        /// Changes initialContext: the channel and every entry of the context element are added to
        /// it before items are cloned from it, so the caller sees those values afterwards. Items
        /// whose data element is empty yield no bag, and a message without dataItem elements
        /// returns an empty list.
        /// </summary>
        public static List<DataItemBag> ParseMessage(string xmlString, Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository repos, Tracer tracer)
        {
            List<DataItemBag> dataItemBags = new List<DataItemBag>();

            XmlElement rootEle = GetXmlDocumentElement_(xmlString);
            string formatVer = XmlUtils.GetAttributeValue(rootEle, Xml.VERSION_ATTR, true);
            if (string.Compare(formatVer, FORMAT_VERSION) != 0)
            {
                throw new FormatException(string.Format("Message's format ({0} is not as expected: {1}", formatVer, FORMAT_VERSION));
            }

            string channelString = XmlUtils.GetAttributeValue(rootEle, Xml.CHANNEL_ATTR, true);
            // Enum.IsDefined with a string matches member names only, case-sensitively, so the
            // channel must be written as a Channels name; a numeric text such as "3" is rejected
            // here.
            if (!Enum.IsDefined(channelsType_, channelString))
            {
                throw new FormatException(string.Format("Channel isn't defined: {0}", channelString));
            }

            Channels channel = (Channels)Enum.Parse(channelsType_, channelString);
            // The context stores the channel text; the parsed enum value is only passed down to
            // choose how file paths are opened.
            initialContext.AddInfo("Channel", channelString, true);

            tracer.Info("ParseMessage:calling Parsecontext.xmlString={0}", xmlString);
            // The message must contain a context element: the indexer picks the first child with
            // that name, and ParseContext_ iterates its children.
            ParseContext_(rootEle[Xml.CONTEXT_TAG], initialContext, tracer);

            XmlNodeList dataItems = rootEle.SelectNodes(Xml.DATA_ITEM_TAG);
            if (dataItems != null)
            {
                DataItemBag bag;
                foreach (XmlElement dataItemEle in dataItems)
                {
                    bag = ParseDataItem_(initialContext, idGenerator, dataItemEle, repos, channel, tracer);
                    if (bag != null)
                    {
                        dataItemBags.Add(bag);
                    }
                }
            }

            return dataItemBags;
        }

        /// <summary>
        /// Builds a fresh Context from the context element alone; the version and channel
        /// attributes and any dataItem elements are neither read nor checked.
        /// </summary>
        public static Context ParseContext(string xmlString, Tracer tracer)
        {
            XmlElement rootEle = GetXmlDocumentElement_(xmlString);

            Context context = new Context();
            tracer.Info("ParseContext: calling ParseContext_ with xmlString={0}", xmlString);
            ParseContext_(rootEle[Xml.CONTEXT_TAG], context, tracer);

            return context;
        }

        /// <summary>
        /// Builds an in-memory element holding a filePath encoding and the given location, so a
        /// file on disk goes through the same ParseDataItem_ code as a message item; an empty
        /// location yields null.
        /// </summary>
        public static DataItemBag CreateDataItem(Context initialContext, Context.IDGenerator idGenerator, string dataItemLocation, IRawBytesRepository repos, Channels channel, Tracer tracer)
        {            
            XmlDocument doc = new XmlDocument();
            XmlElement itemEle = doc.CreateElement(Xml.CONTEXT_ITEM_TAG);
            XmlUtils.AddChildElement(itemEle, doc, Xml.DATA_ENCODING_TAG, DataEncodings.filePath.ToString());
            XmlUtils.AddChildElement(itemEle, doc, Xml.DATA_TAG, dataItemLocation);

            DataItemBag bag = ParseDataItem_(initialContext, idGenerator, itemEle, repos, channel, tracer);
            if (bag == null)
            {
                return null;
            }

            // DeleteFileOnDisposal is set to false for the caller-supplied file at
            // dataItemLocation.
            bag.Bytes.DeleteFileOnDisposal = false;
            return bag;
        }

        /// <summary>
        /// Loads the XML in two attempts: a plain LoadXml and, on an XmlException, a second load
        /// after TextUtils.RemoveControlChars. Every failure is rethrown as FormatException with
        /// the original as the inner exception, so callers handle one exception type for bad input.
        /// </summary>
        private static XmlElement GetXmlDocumentElement_(string xmlString)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xmlString);
            }
            catch (XmlException)
            {
                try
                {
                    doc.LoadXml(TextUtils.RemoveControlChars(xmlString));
                }
                catch (Exception e)
                {
                    throw new FormatException("After remove control chars - given message is an invalid XML!", e);
                }
            }
            catch (Exception e)
            {
                throw new FormatException("Given message is an invalid XML!", e);
            }

            return doc.DocumentElement;
        }

        /// <summary>
        /// Each child must carry name and value attributes, and values are XML-decoded first. Names
        /// ending in "Int32", plus ProcessId and WindowHandle, are stored as integers through
        /// AddNonString; all other names are stored as strings.
        /// </summary>
        private static void ParseContext_(XmlElement contextElement, Context context, Tracer tracer)
        {
            string propName;
            string propValue;
            int intPropValue;

            foreach (XmlElement contextItem in contextElement.ChildNodes)
            {
                propName = XmlUtils.GetAttributeValue(contextItem, Xml.NAME_ATTR, true);
                propValue = XmlUtils.XmlDecodeValue(XmlUtils.GetAttributeValue(contextItem, Xml.VALUE_ATTR, true));
                tracer.Info("ParseContext:param={0},val={1}", propName, propValue);

                // Example: name="ProcessId" value="4312" is stored as the integer 4312 under
                // "ProcessIdInt32", while name="TimeoutInt32" keeps its own name. A value
                // Convert.ToInt32 rejects, such as "12a", throws FormatException naming the
                // parameter.
                if (propName.EndsWith("Int32") || propName.Equals("ProcessId") || propName.Equals("WindowHandle"))
                {
                    try
                    {
                        intPropValue = Convert.ToInt32(propValue);
                    }
                    catch
                    {
                        throw new FormatException(string.Format("Given context paramter ({0}) isn't Int32 valid value: {1}", propName, propValue));
                    }

                    if (propName.Equals("ProcessId"))
                    {
                        context.AddNonString("ProcessIdInt32", intPropValue);
                        tracer.Info("ParseContext:.processId=.{0}.", context["ProcessIdInt32"][0]);
                    }
                    else if (propName.Equals("WindowHandle"))
                    {
                        context.AddNonString("WindowHandleInt32", intPropValue);
                    }
                    else
                    {
                        context.AddNonString(propName, intPropValue);
                    }
                }
                else
                {
                    context.AddInfo(propName, propValue, false);
                }
            }
        }

        /// <summary>
        /// Returns the element's name attribute and hands back its XML-decoded value attribute
        /// through val.
        /// </summary>
        private static string ParseContextParameter_(XmlElement ele, out string val)
        {
            string name = XmlUtils.GetAttributeValue(ele, Xml.NAME_ATTR, true);
            val = XmlUtils.XmlDecodeValue(XmlUtils.GetAttributeValue(ele, Xml.VALUE_ATTR, true));

            return name;
        }

        /// <summary>
        /// Clones initialContext with idGenerator so each item gets its own Context, then adds the
        /// item's contextItem entries to it. It fills bag.Bytes according to the dataEncoding
        /// element and records size keys in the context. The dataEncoding and data child elements
        /// must both be present.
        /// </summary>
        private static DataItemBag ParseDataItem_(Context initialContext, Context.IDGenerator idGenerator, XmlElement dataItemEle, IRawBytesRepository repos, Channels channel, Tracer tracer)
        {
            DataItemBag bag = new DataItemBag();
            Context context = initialContext.Clone(idGenerator);
            bag.Context = context;

            XmlNodeList contextItemEles = dataItemEle.SelectNodes(Xml.CONTEXT_ITEM_TAG);
            string val;
            string name;
            foreach (XmlElement ele in contextItemEles)
            {
                name = ParseContextParameter_(ele, out val);
                context.AddInfo(name, val, true);
            }

            // The encoding text must name a DataEncodings member exactly, e.g. "base64" or
            // "filePath"; "Base64" fails IsDefined.
            string dataEncodingStr = dataItemEle[Xml.DATA_ENCODING_TAG].InnerText;
            if (!Enum.IsDefined(dataEncodingsType_, dataEncodingStr))
            {
                throw new FormatException(string.Format("DataEncoding isn't defined: {0}", dataEncodingStr));
            }
            DataEncodings encoding = (DataEncodings)Enum.Parse(dataEncodingsType_, dataEncodingStr);

            string dataStr =
                XmlUtils.XmlDecodeValue(dataItemEle[Xml.DATA_TAG].InnerText);

            // An empty data element ends the item here with null, before any RawBytes is created;
            // ParseMessage drops null bags.
            if (dataStr == string.Empty)
            {
                return null;
            }
            switch (encoding)
            {
                case DataEncodings.base64:
                    // DataSize and FileSize both get the RawBytes size of the decoded array, and
                    // TextualDataItem is set to "True", the text of true.ToString().
                    byte[] bytes1 = Convert.FromBase64String(dataStr);
                    bag.Bytes = new RawBytes(bytes1, repos);
                    context.AddInfo("DataSize", bag.Bytes.Size.ToString(), true);
                    context.AddInfo("FileSize", bag.Bytes.Size.ToString(), true); // also set the file size for parsers such as zip
                    context.AddInfo("TextualDataItem", true.ToString(), true);
                    tracer.Info("ParseDataItem_: base64:bag.Bytes.FileSize={0}", bag.Bytes.Size.ToString());
                    break;
                case DataEncodings.filePath:
                    // For an unrecognized channel the path is opened with the two extra RawBytes flags;
                    // every other channel uses the default constructor.
                    if (channel == Channels.Unrecognized)
                    {
                        bag.Bytes = new RawBytes(dataStr, repos, false, true);
                    }
                    else 
                    {
                        bag.Bytes = new RawBytes(dataStr, repos);
                    }
                    context.AddInfo("DataFormat", FileFormats.Unknown_Fmt.ToString(), true);
                    // get file size
                    long size = 0;
                    // When FileInfo reports a positive length, that length becomes FileSize and
                    // DataSize and the path becomes FileName. A zero-length file or a null
                    // FilePath falls back to bag.Bytes.Size and sets no FileName.
                    if (bag.Bytes.FilePath != null)
                    {
                        FileInfo fi = new FileInfo(bag.Bytes.FilePath);
                        size = fi.Length;
                    }
                    tracer.Info("ParseDataItem_: REAL ADDING TO CONTEXT:realsize={0},bag.Bytes.FilePath-{1}",
                        size.ToString(), bag.Bytes.FilePath);
                    if (size > 0)
                    {
                        context.AddInfo("FileSize", size.ToString(), true);
                        context.AddInfo("DataSize", size.ToString(), true);
                        context.AddInfo("FileName", bag.Bytes.FilePath, true);
                    }
                    else
                    {
                        tracer.Info("ParseDataItem_: ADDING GARBAGE TO CONTEXT:realsize={0},bag.Bytes.Size={1}",
                            size.ToString(), bag.Bytes.Size.ToString());
                        context.AddInfo("FileSize", bag.Bytes.Size.ToString(), true);
                        context.AddInfo("DataSize", bag.Bytes.Size.ToString(), true);

                    }
                    break;
                case DataEncodings.folderPath:
                    // Folder paths are wrapped without the repository, and no size or format keys
                    // are added to the context.
                    bag.Bytes = new RawBytes(dataStr);
                    break;
                case DataEncodings.text:
                    XmlElement textFormatEle;
                    textFormatEle = dataItemEle[Xml.TEXTFORMAT_TAG];
                    // Without a textFormat element the text becomes the UTF-16LE byte-order mark
                    // followed by its UTF-16LE bytes, e.g. "ab" gives 2 + 4 = 6 bytes. This branch
                    // adds no DataSize, FileSize or TextualDataItem keys.
                    if (textFormatEle == null)
                    {
                        byte[] bytes2 = ListUtils.MergeBytes(new byte[][] { System.Text.Encoding.Unicode.GetPreamble(), System.Text.Encoding.Unicode.GetBytes(dataStr) });
                        bag.Bytes = new RawBytes(bytes2, repos);
                    }
                    else
                    {
                        string textFormat = textFormatEle.InnerText;
                        switch (textFormat)
                        {
                            case TextFormatConsts.ClearText:
                                // Replace makes one left-to-right pass, so "\r\n\r\n\r\n" becomes
                                // "\r\n\r\n" in dataStr, and the second Replace for bag.Text turns
                                // that into "\r\n"; the bytes below are built from dataStr.
                                dataStr = dataStr.Replace("\r\n\r\n", "\r\n");
                                bag.Text = dataStr.Replace("\r\n\r\n", "\r\n");
                                break;
                            default:
                                break;
                        }
                        // Any textFormat value, recognised or not, ends with BOM-prefixed UTF-16LE
                        // bytes plus the size and TextualDataItem keys.
                        byte[] bytes3 = ListUtils.MergeBytes(new byte[][] { System.Text.Encoding.Unicode.GetPreamble(), System.Text.Encoding.Unicode.GetBytes(dataStr) });
                        bag.Bytes = new RawBytes(bytes3, repos);
                        tracer.Info("ParseDataItem_: TEXT:ADDING TO CONTEXT: bagsize={0},filepath={1}", bag.Bytes.Size.ToString(), bag.Bytes.FilePath);
                        context.AddInfo("DataSize", bag.Bytes.Size.ToString(), true);
                        context.AddInfo("FileSize", bag.Bytes.Size.ToString(), true);
                        context.AddInfo("TextualDataItem", true.ToString(), true);
                    }
                    break;
            }

            return bag;
        }

        private abstract class TextFormatConsts
        {
            public const string ClearText = "clearText";
        }

        /// <summary>
        /// Element and attribute names read by the parser; contextItem children of a dataItem carry
        /// the same name and value attributes as the children of the context element.
        /// </summary>
        public abstract class Xml
        {
            public const string ROOT_TAG = "inspectorMessage";
            public const string VERSION_ATTR = "version";
            public const string CHANNEL_ATTR = "channel";
            public const string CONTEXT_TAG = "context";
            public const string CONTEXT_ITEM_TAG = "contextItem";
            public const string ITEM_TAG = "item";
            public const string NAME_ATTR = "name";
            public const string VALUE_ATTR = "value";
            public const string DATA_ITEM_TAG = "dataItem";
            public const string DATA_ENCODING_TAG = "dataEncoding";
            public const string DATA_TAG = "data";
            public const string TEXTFORMAT_TAG = "textFormat";
        }

        /// <summary>
        /// Member names are matched against the dataEncoding element text, so renaming a member
        /// changes which messages are accepted.
        /// </summary>
        public enum DataEncodings
        {
            text,
            base64,
            filePath,
            folderPath
        }
    }
}
