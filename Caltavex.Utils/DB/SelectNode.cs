using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Caltavex.Utils.DB
{
    /// <summary>SELECT columns FROM sources [WHERE] [GROUP BY] [ORDER BY], limited or not.</summary>
    internal sealed class SelectNode : SqlNode, ISelect
    {
        private readonly IEnumerable columns_;
        private readonly List<object> from_;
        private readonly IPredicate where_;
        private readonly IEnumerable orderBy_;
        private readonly IEnumerable groupBy_;
        private readonly int limit_;
        private readonly DBHint hint_;

        public SelectNode(IEnumerable columns, IEnumerable from, IPredicate where, IEnumerable orderBy, IEnumerable groupBy, int limit, DBHint hint)
        {
            columns_ = columns;
            from_ = new List<object>(from.Cast<object>());
            where_ = where;
            orderBy_ = orderBy;
            groupBy_ = groupBy;
            limit_ = limit;
            hint_ = hint;
        }

        public IList From
        {
            get { return from_; }
        }

        internal override string ToSql(SqlWriter writer)
        {
            string sql = "SELECT " + List(columns_, writer) + " FROM " + List(from_, writer);
            if (where_ != null)
                sql += " WHERE " + writer.Render(where_);
            if (groupBy_ != null && groupBy_.Cast<object>().Any())
                sql += " GROUP BY " + List(groupBy_, writer);
            if (orderBy_ != null && orderBy_.Cast<object>().Any())
                sql += " ORDER BY " + List(orderBy_, writer);
            return limit_ > 0 ? writer.Dialect.Limit(sql, writer.Parameter(limit_)) : sql;
        }
    }
}
