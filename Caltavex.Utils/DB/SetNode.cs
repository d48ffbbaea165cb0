using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Caltavex.Utils.DB
{
    /// <summary>A parenthesised list of expressions or values.</summary>
    internal sealed class SetNode : SqlNode
    {
        private readonly List<object> items_;

        public SetNode(IEnumerable items)
        {
            items_ = items == null ? new List<object>() : new List<object>(items.Cast<object>());
        }

        public bool IsEmpty
        {
            get { return items_.Count == 0; }
        }

        internal override string ToSql(SqlWriter writer)
        {
            return "(" + List(items_, writer) + ")";
        }
    }
}
