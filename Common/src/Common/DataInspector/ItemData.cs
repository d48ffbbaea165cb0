/*
 * Represents one inspected item: its own id and its parent's id, a RawInfo carrying the raw bytes,
 * context and signature, a data id, and a flag for items that carry only context. Instances are
 * built from bytes or from a RawInfo, round-tripped through binary serialization via the
 * ISerializable constructor and GetObjectData, or written to and read from a dataItem XML element.
 * ToXML stores the bytes' Id under shadowInfo. Parse reads that value back into DataId without
 * rebuilding the bytes, so a parsed item exposes the reference through DataId rather than Data.
 */
using System;

using System.Xml;
using System.Runtime.Serialization;

using Caltavex.Utils;
using Caltavex.Utils.Xml;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex.Common.DataInspector
{
  /// <summary>
  /// Code chunk to represent an itemData instance.
  /// </summary>
  [Serializable()]
  public class ItemData : ISerializable
  {

    /// <summary>
    /// Constructor
    /// </summary>
    public ItemData(int iid, int piid, RawBytes data, Context context)
    {
      iid_ = iid;
      piid_ = piid;
      rawInfo_ = new Common.InspectorEntities.RawInfo();
      this.rawInfo_.Bytes = data;
      this.rawInfo_.Context = context;

      // An item is context-only exactly when no bytes were supplied; the ContextOnly setter can
      // change this later.
      contextOnly_ = rawInfo_.Bytes == null;
    }

    public ItemData(int iid, int piid, Common.InspectorEntities.RawInfo rawInfo)
    {
      iid_ = iid;
      piid_ = piid;
      rawInfo_ = rawInfo;

      contextOnly_ = rawInfo_.Bytes == null;
    }
    
    /// <summary>
    /// Used by Parse, which then fills every field itself.
    /// </summary>
    private ItemData() { }
    
    /// ISerializable deserialization constructor
    public ItemData(SerializationInfo info, StreamingContext ctxt)
    {
      // These keys must match the names written in GetObjectData; a missing key makes GetValue
      // throw SerializationException.
      iid_ = (int) info.GetValue("iid", typeof(int));
      piid_ = (int) info.GetValue("piid", typeof(int));
      rawInfo_ = (Common.InspectorEntities.RawInfo) info.GetValue("RawInfo", typeof(Common.InspectorEntities.RawInfo));
      dataId_ = (string) info.GetValue("dataId", typeof(string));
      contextOnly_ = (bool)info.GetValue("contextOnly", typeof(bool));
    }

    /// <summary>
    /// ISerializable method
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
      info.AddValue("iid", iid_);
      info.AddValue("piid", piid_);
      info.AddValue("RawInfo", rawInfo_);
      info.AddValue("dataId", dataId_);
      info.AddValue("contextOnly", contextOnly_);
    }
    
    #region XML

    /// <summary>
    /// Creates an XmlElement for this ItemData
    /// </summary>
    public XmlElement ToXML(XmlDocument xDoc)
    {
      XmlElement root = xDoc.CreateElement(Xml.ROOT_TAG);
      XmlUtils.SetAttributeValue(root, Xml.IID_ATTR, this.iid_.ToString());
      XmlUtils.SetAttributeValue(root, Xml.PIID_ATTR, this.piid_.ToString());

      // bool.ToString writes True or False, which Boolean.Parse in Parse reads back.
      XmlUtils.SetAttributeValue(root, Xml.CONTEXT_ONLY_ATTR, this.contextOnly_.ToString());

      String sig = this.rawInfo_.Signature;
          
      //Signature
      XmlUtils.AddChildElement(root, xDoc, Xml.SIGNATURE_TAG, sig);
          
      // Add the context, if it exists.
      if (this.rawInfo_ != null && this.rawInfo_.Context != null)
      {
        XmlElement contextXML = this.rawInfo_.Context.ToXml(xDoc);
        root.AppendChild(contextXML);
      }

      //Add shadow uid, if it exists
      if (this.rawInfo_ != null && this.rawInfo_.Bytes != null)
      {
        // Only the Id of the bytes is written, not their content.
        XmlElement shadowInfoXML = xDoc.CreateElement(Xml.SHADOW_INFO_TAG);
        XmlUtils.AddChildElement(shadowInfoXML, xDoc, Xml.SHADOW_UID_TAG, this.rawInfo_.Bytes.Id);
        root.AppendChild(shadowInfoXML);
      }

      return root;
    }

    /// <summary>
    /// Creates an instance from an XmlElement
    /// </summary>
    public static ItemData Parse(XmlElement xmlEle)
    {
      ItemData item = new ItemData();
      
      String iid = XmlUtils.GetAttributeValue(xmlEle, Xml.IID_ATTR, true);
      // int.Parse throws FormatException for a non-numeric attribute, so one malformed id aborts
      // the whole parse.
      item.iid_ = int.Parse(iid);

      String piid = XmlUtils.GetAttributeValue(xmlEle, Xml.PIID_ATTR, true);
      item.piid_ = int.Parse(piid);

      if (xmlEle.HasAttribute(Xml.CONTEXT_ONLY_ATTR))
      {
        item.ContextOnly = Boolean.Parse(XmlUtils.GetAttributeValue(xmlEle, Xml.CONTEXT_ONLY_ATTR, true));
      } 
      else
      {
        // When the attribute is absent, an item with iid 0 is treated as context-only; iid="0"
        // yields true and iid="5" yields false.
        item.ContextOnly = item.IID == 0;
      }
      
      // A fresh RawInfo is created so that Context and Signature can be assigned below even when
      // the element has neither.
      item.rawInfo_ = new Common.InspectorEntities.RawInfo();

      //Context
      XmlElement contextXml = xmlEle["context"];
      if (contextXml != null)
      {
        item.rawInfo_.Context = Context.Parse(contextXml);
        // The parsed context's ids are overwritten with the item's iid and piid, so the two agree
        // after parsing whatever the context element held.
        item.rawInfo_.Context.Id = item.iid_;
        item.RawInfo.Context.ParentId = item.PIID;
      }
      
      // Shadow
      XmlElement shadowInfo = xmlEle[ItemData.Xml.SHADOW_INFO_TAG];
      if (shadowInfo != null)
      {
        XmlElement shadowId = shadowInfo[ItemData.Xml.SHADOW_UID_TAG];
        if (shadowId != null)
        {
          // The shadow uid that ToXML took from the bytes' Id comes back here as DataId; the bytes
          // themselves are not restored.
          item.dataId_ = shadowId.InnerText;
        }
      }

      //Signature
      XmlElement sigXml = xmlEle[Xml.SIGNATURE_TAG];
      if (sigXml != null)
        item.RawInfo.Signature = sigXml.InnerText;
      
      return item;
    }
    #endregion

    /// <summary>
    /// Returns false when the context has no DataFormat value; otherwise the value must name a
    /// FileFormats member, because Enum.Parse here is case-sensitive and throws ArgumentException
    /// for an unknown name.
    /// </summary>
    public bool IsFolderItem()
    {
      if (!Context.Contains("DataFormat"))
        return false;
      string fileFormatStr = Context.GetSingleValue("DataFormat");
      Common.InspectorEntities.FileFormats fileFormat = (Common.InspectorEntities.FileFormats) Enum.Parse(typeof(Common.InspectorEntities.FileFormats), fileFormatStr);
      return (fileFormat == Common.InspectorEntities.FileFormats.Folder);
    }
    
    public RawBytes Data
    {
      get { return rawInfo_.Bytes; }
    }
    public Context Context
    {
      get { return rawInfo_.Context; }
    }
    public Common.InspectorEntities.RawInfo RawInfo
    {
      get { return rawInfo_; }
    }
    public int IID
    {
      get { return iid_; }
      set { iid_ = value; }
    }
    public int PIID
    {
      get { return piid_; }
      set { piid_ = value; }
    }
    public string DataId
    {
      get { return dataId_; }
      set { dataId_ = value; }
    }

    public bool ContextOnly 
    {
      get { return contextOnly_; }
      set { contextOnly_ = value; }
    }
  
    /// <summary>
    /// dataId_ is not set by either public data constructor, only by Parse, deserialization or the
    /// DataId setter.
    /// </summary>
    int iid_;
    int piid_;
    Common.InspectorEntities.RawInfo rawInfo_;
    string dataId_;
    bool contextOnly_;

    /// <summary>
    /// Names shared by ToXML and Parse; renaming one changes both the written and the expected XML.
    /// </summary>
    public static class Xml
    {
      public const string ROOT_TAG = "dataItem";
      
      public const string IID_ATTR = "iid";

      public const string PIID_ATTR = "piid";
      
      public const string SHADOW_INFO_TAG = "shadowInfo";
      
      public const string SHADOW_UID_TAG = "shadowUid";

      public const string SIGNATURE_TAG = "signature";

      public const string CONTEXT_ONLY_ATTR = "contextOnly";
      
    }
  }
}
