namespace Caltavex.Utils.DB
{
    /// <summary>first UNION ALL second.</summary>
    internal sealed class UnionNode : SqlNode, ISelect
    {
        private readonly ISelect first_;
        private readonly ISelect second_;

        public UnionNode(ISelect first, ISelect second)
        {
            first_ = first;
            second_ = second;
        }

        public System.Collections.IList From
        {
            get { return first_.From; }
        }

        internal override string ToSql(SqlWriter writer)
        {
            return writer.Render(first_) + " UNION ALL " + writer.Render(second_);
        }
    }
}
