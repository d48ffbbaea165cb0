/*
 * A Tags predicate that wraps one ClassificationRule, held as the "classrule" child of its def
 * item. Loading builds the rule from that child, and any failure becomes an
 * SOperationAbortedException with InternalError. Committing rebuilds the children from the current
 * rule and sets the item's Value from ToString(). The Rule setter calls ToDefItem after each
 * change.
 */
using System;

using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy.Inspector {
  public class TagPredicate : BasePredicate {

    #region Version

    public static readonly int Version = 1;

    #endregion

    #region Members

    private ClassificationRule cRule_;

    #endregion

    #region Constructors

    public TagPredicate(
        Caltavex.Common.Policy.Inspector.DefItem item)
      : base(item) {
    }

    public TagPredicate(
        Caltavex.Common.Policy.Inspector.PolicyDefinition def)
      : base(def) {
    }

    protected TagPredicate(
        TagPredicate copyObject,
        bool keepId)
      : base(copyObject, keepId) {
    }

    #endregion

    #region Overrides

    public override object Clone(
        bool keepId) {
      // keepId is passed through the protected copy constructor to the base copy logic.
      return new TagPredicate(this, keepId);
    }

    #endregion

    #region Members

    public override PredicateTypes Type {
      get {
        return PredicateTypes.Tags;
      }
    }

    public ClassificationRule Rule {
      get {
        return cRule_;
      }
      set {
        cRule_ = value;
        ToDefItem();
      }
    }

    #endregion

    #region Streamable members

    protected override void FillChildrenFromDefItem_() {
      try {
        // Exceptions from this lookup or from the ClassificationRule constructor are caught below
        // and wrapped together with the original exception.
        DefItem dItem = this.defItem_.Children["classrule"] as DefItem;
        this.cRule_ = new ClassificationRule(dItem);
      }
      catch (Exception e) {
        throw SOperationAbortedException.FromException(
            e,
            Errors.InternalError,
            "The DefItem doesn't contain the proper child elements. TagPredicate initialization failed");
      }
    }

    protected override void CommitToDefItem_() {
      // Clearing first means a null rule leaves the item with no children, and no earlier child is
      // kept.
      this.defItem_.Children.Clear();

      if (this.cRule_ != null) {
        this.defItem_.Children["classrule"] = cRule_.ToDefItem();
      }

      // Value is set after the children, so it is written once the rule child is in place.
      this.defItem_.Value = this.ToString();
    }

    protected override int Version_ {
      get {
        return Version;
      }
    }

    #endregion

  }
}
