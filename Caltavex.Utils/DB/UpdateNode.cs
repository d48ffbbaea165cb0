using System.Collections;

namespace Caltavex.Utils.DB
{
    /// <summary>UPDATE table SET assignments [WHERE predicate]; the table and the predicate may be changed before each run.</summary>
    internal sealed class UpdateNode : SqlNode, IUpdateFromValues
    {
        private readonly IEnumerable assignments_;

        public UpdateNode(ITableName table, IEnumerable assignments, IPredicate where)
        {
            Table = table;
            assignments_ = assignments;
            Where = where;
        }

        public ITableName Table { get; set; }

        public IPredicate Where { get; set; }

        internal override string ToSql(SqlWriter writer)
        {
            string sql = "UPDATE " + writer.Render(Table) + " SET " + List(assignments_, writer);
            return Where == null ? sql : sql + " WHERE " + writer.Render(Where);
        }
    }
}
