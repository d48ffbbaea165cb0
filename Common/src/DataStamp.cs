/*
 * Holds an on/off flag and a tag string as a def item with no children. Both values are written as
 * attributes on a "stamp" root element. Defaults are false and null. Reading uses bool.TryParse,
 * so unreadable flag text becomes false. A missing tag attribute reads back as an empty string
 * rather than null. Each setter calls ToDefItem, and committing only sets the item's Value from
 * ToString().
 */
using System;
using System.Xml;
using Caltavex.Utils.Xml;

namespace Caltavex {
  public class DataStamp : Caltavex.Common.Policy.Inspector.BaseDefItemStorable {
    // DataStamp Xml tags
    private const string DataStampXmlTag = "stamp";
    private const string DataStampEnabledXmlTag = "satmpEnaled";
    private const string DataStampTagXmlTag = "satmpTag";

    private bool enableDataStamp_;
    private string dataStampTag_;

    public static readonly int Version = 1;

    public DataStamp(
        Caltavex.Common.Policy.Inspector.DefItem item)
      : base(item) {
    }

    public DataStamp(
        Caltavex.Common.Policy.Inspector.PolicyDefinition def)
      : base(def) {
    }

    public DataStamp(
        Caltavex.Common.Policy.Inspector.PolicyDefinition def,
        bool enableDataStamp,
        string dataStampTag)
      : base(def) {
      // Both values are assigned after the base constructor has run with def.
      this.enableDataStamp_ = enableDataStamp;
      this.dataStampTag_ = dataStampTag;
    }

    protected DataStamp(
        DataStamp copyObject,
        bool keepId)
      : base(copyObject, keepId) {
    }

    #region Public interface

    public bool EnableDataStamp {
      get {
        return enableDataStamp_;
      }
      set {
        enableDataStamp_ = value;
        ToDefItem();
      }
    }

    public string DataStampTag {
      get {
        return dataStampTag_;
      }
      set {
        dataStampTag_ = value;
        ToDefItem();
      }
    }

    #endregion

    #region Implementation

    protected override void InitDefaults_() {
      enableDataStamp_ = false;
      dataStampTag_ = null;
    }

    protected override void InitFromXml_(
        XmlDocument baseXml) {
      // TryParse ignores case. On unreadable text such as "yes" it sets the flag to false, and the
      // fallback "False" also gives false.
      bool.TryParse(XmlUtils.GetAttributeValue(
          baseXml.DocumentElement,
          DataStampEnabledXmlTag,
          false.ToString()), out enableDataStamp_);
      // With no attribute this gives "", so a stamp that started with a null tag does not read
      // back as null.
      dataStampTag_ = XmlUtils.GetAttributeValue(
          baseXml.DocumentElement,
          DataStampTagXmlTag,
          string.Empty);
    }

    protected override void WriteToXml_(
        XmlDocument baseXml) {
      // bool.ToString writes "True" or "False", which InitFromXml_ parses back.
      XmlUtils.SetAttributeValue(
          baseXml.DocumentElement,
          DataStampEnabledXmlTag,
          enableDataStamp_.ToString());
      XmlUtils.SetAttributeValue(
          baseXml.DocumentElement,
          DataStampTagXmlTag,
          dataStampTag_);
    }

    protected override void ValidateXml_(
        XmlDocument baseXml) {
      // Only a root named "stamp" passes this check.
      if (baseXml.DocumentElement.Name != this.RootXmlTag_) {
        throw new ArgumentException("input XML document is not a proper Predicate XML");
      }
    }

    /// <summary>
    /// A stamp has no child items, so there is nothing to load.
    /// </summary>
    protected override void FillChildrenFromDefItem_() {

    }

    protected override string RootXmlTag_ {
      get {
        return DataStampXmlTag;
      }
    }

    protected override void CommitToDefItem_() {
      // Only Value is written, and no children are added.
      defItem_.Value = ToString();
    }

    public override object Clone(
        bool keepId) {
      return new DataStamp(this, keepId);
    }

    protected override int Version_ {
      get {
        return Version;
      }
    }

    #endregion


  }
}
