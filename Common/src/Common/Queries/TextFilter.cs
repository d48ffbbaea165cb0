/*
 * Filters a query column by text, either by equality or by substring match. Initialize_ reads the
 * settings from XML attributes, and ToXml_ writes them back with the same attribute names and enum
 * spelling, so the two round-trip. ToPredicate turns the settings into a database predicate
 * through the IQueryBuilder it is given.
 */
using System;
using System.Xml;
using Caltavex.Utils.DB;

namespace Caltavex.Common.Queries
{
  /// <summary>
  /// Query filter (for TextQueryEditor).
  /// </summary>
  [Serializable]
  public class TextFilter : BaseQueryFilter
  {
    #region Enums

    public enum Modifiers
    {
      Equals,
      Contains
    };

    #endregion Enums

    #region Constructors
    /// <summary>
    /// Used by Copy_, which sets Modifier and Text directly instead of reading XML.
    /// </summary>
    private TextFilter()
    {
    }

    public TextFilter(
      string columnName,
      string columnTypeName,
      string columnTypeAssembly,
      XmlNode xmlConfig,
      IQueryFilter filterTemplate)
      : base(
        columnName,
        columnTypeName,
        columnTypeAssembly,
        xmlConfig,
        filterTemplate)
    {
      // The base constructor has already run with this argument before this check.
      if (xmlConfig == null)
      {
        throw new ArgumentNullException("xmlConfig");
      }

      type_ = QueryFilters.Text;

      Initialize_(xmlConfig);
    }
    #endregion Constructors

    #region Public Properties
    public string Text
    {
      get;
      set;
    }

    public Modifiers Modifier
    {
      get;
      set;
    }

    private static class Xml
    {
      public const string MODIFIER = "modifier";
      public const string TEXT = "text";
    }

    public override IPredicate ToPredicate(IQueryBuilder queryBuilder)
    {
      if (queryBuilder == null)
      {
        throw new ArgumentNullException("queryBuilder");
      }

      IPredicate pred = null;
      // A Modifier value outside the two named members matches no case, so null is returned.
      switch (Modifier)
      {
        case Modifiers.Contains:
          // Wraps Text in % wildcards for LIKE. For example, "abc" becomes "%abc%", which matches
          // any value that contains abc.
          pred = queryBuilder.BinaryPred(
            BinOperators.Like,
            queryBuilder.ColumnName(ColumnName),
            queryBuilder.Value(
              string.Format(
              "%{0}%",
              Text)));
          break;
        case Modifiers.Equals:
          pred = queryBuilder.BinaryPred(
            BinOperators.Equal,
            queryBuilder.ColumnName(ColumnName),
            queryBuilder.Value(Text));
          break;
      }

      return pred;
    }
    #endregion Public Properties

    #region Protected Methods
    protected override void ToXml_(XmlNode filterNode)
    {
      XmlAttribute attr;

      attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(Xml.MODIFIER));
      attr.Value = Modifier.ToString();

      attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(Xml.TEXT));
      attr.Value = Text;
    }

    protected override IQueryFilter Copy_()
    {
      TextFilter copy = new TextFilter();
      copy.Modifier = Modifier;
      copy.Text = Text;

      return copy;
    }

    protected override void Initialize_(XmlNode xmlConfig)
    {
      if (xmlConfig == null)
      {
        throw new ArgumentNullException("xmlConfig");
      }

      // The modifier attribute is required: if it is absent, reading Value throws
      // NullReferenceException. Enum.Parse compares case-sensitively and throws on any name other
      // than Equals or Contains.
      Modifier = (Modifiers)Enum.Parse(
        typeof(Modifiers),
        xmlConfig.Attributes[Xml.MODIFIER].Value);

      // A missing text attribute leaves Text empty rather than null.
      Text = string.Empty;
      if (xmlConfig.Attributes[Xml.TEXT] != null) Text = xmlConfig.Attributes[Xml.TEXT].Value;
    }
    #endregion Protected Methods
  }
}
