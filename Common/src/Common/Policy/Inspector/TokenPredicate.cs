/*
 * A Tokens predicate that holds a TokenizationRule and a minimum weight. The rule is kept as the
 * "tokenrule" child of the def item. The weight is kept as the "min" XML attribute, next to the
 * tag that the base class handles. Each XML hook calls its base version first, so the tag is
 * always read, written or defaulted before the weight. New predicates start with an empty tag and
 * a weight of 1. On every commit the item is marked AllowOnlyDirectDeletion.
 */
using System;
using System.Xml;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy.Inspector {
  /// <summary>
  /// Implementation of a predicate that holds a list of tokens.
  /// This predicate can be matched to text data.
  /// </summary>
  public class TokenPredicate : BasePredicate {

    #region Version

    public static readonly int Version = 1;

    #endregion

    #region Xml consts

    public abstract class XmlAttributes {
      /// <summary>
      /// Name of the root attribute that holds minWeight_.
      /// </summary>
      public const string ATTR_MIN_WEIGHT = "min";
    }

    #endregion

    #region Members

    private TokenizationRule tokRule_;

    /// <summary>
    /// Set to 1 by InitDefaults_. The setter takes any int, including zero and negative values.
    /// </summary>
    private int minWeight_;

    #endregion

    #region Constructors

    public TokenPredicate(
        Caltavex.Common.Policy.Inspector.DefItem item)
      : base(item) {
    }

    public TokenPredicate(
        Caltavex.Common.Policy.Inspector.PolicyDefinition def)
      : base(def) {
    }

    protected TokenPredicate(
        TokenPredicate copyObject,
        bool keepId)
      : base(copyObject, keepId) {
    }

    #endregion

    #region Overrides

    public override object Clone(
        bool keepId) {
      return new TokenPredicate(this, keepId);
    }

    #endregion

    #region BasePredicate members

    public override PredicateTypes Type {
      get {
        return PredicateTypes.Tokens;
      }
    }

    public TokenizationRule TokenRule {
      get {
        return tokRule_;
      }
      set {
        tokRule_ = value;
        ToDefItem();
      }
    }



    public int MinWeight {
      get {
        return minWeight_;
      }
      set {
        minWeight_ = value;
        ToDefItem();
      }
    }

    #endregion

    #region Streamable members

    protected override void FillChildrenFromDefItem_() {
      try {
        // Exceptions from this lookup or from the TokenizationRule constructor are caught below.
        DefItem dItem = this.defItem_.Children["tokenrule"] as DefItem;
        this.tokRule_ = new TokenizationRule(dItem);
      }
      catch (Exception e) {
        throw SOperationAbortedException.FromException(
            e,
            Errors.InternalError,
            "The DefItem doesn't contain the proper child elements. TokenPredicate initialization failed");
      }
    }

    protected override void CommitToDefItem_() {
      // A null rule leaves the item with no children, because clearing comes first.
      this.defItem_.Children.Clear();

      if (this.tokRule_ != null) {
        this.defItem_.Children["tokenrule"] = tokRule_.ToDefItem();
      }

      this.defItem_.Value = this.ToString();
      // This flag is set again on every commit, and nothing here ever resets it to false.
      this.defItem_.AllowOnlyDirectDeletion = true;
    }

    protected override void InitFromXml_(
        XmlDocument baseXml) {
      base.InitFromXml_(baseXml);

      // Convert.ToInt32 throws FormatException for non-numeric text such as "abc" and
      // OverflowException for values outside int range such as "3000000000".
      this.minWeight_ = Convert.ToInt32(
          XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_MIN_WEIGHT, true));
    }

    protected override void WriteToXml_(
        XmlDocument baseXml) {
      base.WriteToXml_(baseXml);

      // The weight is written as decimal text (5 becomes "5"), which InitFromXml_ parses back.
      XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_MIN_WEIGHT, minWeight_.ToString());

    }

    protected override void InitDefaults_() {
      // The base call runs first so the tag is reset to empty, and then the weight is set to 1.
      base.InitDefaults_();
      minWeight_ = 1;
    }

    protected override int Version_ {
      get {
        return Version;
      }
    }

    #endregion

  }
}
