using System.Collections;
using System.Collections.Generic;

namespace Caltavex.Utils.DB
{
    /// <summary>The base of every clause the query builder makes.</summary>
    internal abstract class SqlNode : IExpression
    {
        internal abstract string ToSql(SqlWriter writer);

        /// <summary>The items of a list rendered and joined by ", ".</summary>
        internal static string List(IEnumerable items, SqlWriter writer)
        {
            List<string> parts = new List<string>();
            foreach (object item in items)
                parts.Add(writer.Operand(item));
            return string.Join(", ", parts);
        }
    }
}
