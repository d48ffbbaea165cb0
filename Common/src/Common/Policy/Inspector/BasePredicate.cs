/*
 * Predicates are stored as def items and carry a free-text tag, written as the "tag" attribute of
 * a "pred" root element. The XML hooks keep to a fixed pattern: ValidateXml_ rejects any other
 * root, InitFromXml_ reads the tag, WriteToXml_ writes it back, and InitDefaults_ resets it to
 * empty. Derived predicates give their Type and their own children, and call these base hooks
 * before their own.
 */
using System;
using System.Xml;

using Caltavex.Utils.Xml;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy.Inspector {

  /// <summary>
  /// Abstract class for Predicates that manipulate <see cref="DefItemStorable"/> items.
  /// </summary>
  public abstract class BasePredicate : Caltavex.Common.Policy.Inspector.BaseDefItemStorable {
    /// <summary>
    /// ValidateXml_ compares the document's root name with this value through RootXmlTag_.
    /// </summary>
    private const string PredicateXmlTag = "pred";

    #region TAG attribute

    private const string ATTR_TAG = "tag";
    protected string tag_;

    #endregion

    #region Abstract properties

    public abstract PredicateTypes Type {
      get;
    }

    #endregion

    #region Constructors

    protected BasePredicate(
        Caltavex.Common.Policy.Inspector.DefItem item)
      : base(item) {
    }

    protected BasePredicate(
        Caltavex.Common.Policy.Inspector.PolicyDefinition definition)
      : base(definition) {
    }

    protected BasePredicate(
        BasePredicate copyObject,
        bool keepId)
      : base(copyObject, keepId) {
    }

    #endregion

    #region Operations

    #region XML

    protected override void ValidateXml_(
        XmlDocument baseXml) {
      // Only the root element's name is checked here; its attributes and children are not.
      if (baseXml.DocumentElement.Name != this.RootXmlTag_) {
        throw new ArgumentException("input XML document is not a proper Predicate XML");
      }
    }

    protected override string RootXmlTag_ {
      get {
        return PredicateXmlTag;
      }
    }

    protected override void InitFromXml_(
        XmlDocument baseXml) {
      // A missing attribute gives an empty string, the same value InitDefaults_ sets.
      tag_ = XmlUtils.GetAttributeValue(baseXml.DocumentElement, ATTR_TAG, string.Empty);
    }

    protected override void WriteToXml_(
        XmlDocument baseXml) {
      XmlUtils.SetAttributeValue(baseXml.DocumentElement, ATTR_TAG, tag_);
    }

    #endregion XML

    protected override void InitDefaults_() {
      tag_ = string.Empty;
    }

    #endregion CONCRETE OPERATIONS

    #region Public interface

    #region TAG properties

    /// <summary>
    /// Every assignment is followed by a ToDefItem call, even one that sets the same value again.
    /// </summary>
    public virtual string Tag {
      get { return tag_; }
      set {
        tag_ = value;
        ToDefItem();
      }
    }

    #endregion

    #endregion PUBLIC INTERFACE

  }
}
