using System.Collections.Generic;

namespace Caltavex.Utils.DB
{
    /// <summary>
    /// Renders one statement: the dialect spells the clauses, and every value becomes a
    /// parameter collected here.
    /// </summary>
    internal sealed class SqlWriter
    {
        private readonly List<KeyValuePair<string, object>> parameters_ = new List<KeyValuePair<string, object>>();

        public SqlWriter(SqlDialect dialect)
        {
            Dialect = dialect;
        }

        public SqlDialect Dialect { get; private set; }

        public IList<KeyValuePair<string, object>> Parameters
        {
            get { return parameters_; }
        }

        /// <summary>Adds a parameter carrying value and returns its name.</summary>
        public string Parameter(object value)
        {
            string name = Dialect.ParameterName(parameters_.Count);
            parameters_.Add(new KeyValuePair<string, object>(name, Dialect.ParameterValue(value)));
            return name;
        }

        /// <summary>The SQL of a clause; anything that is no clause is a value.</summary>
        public string Render(object item)
        {
            SqlNode node = item as SqlNode;
            return node != null ? node.ToSql(this) : Parameter(item);
        }

        /// <summary>The SQL of an operand: a sub-select is parenthesised.</summary>
        public string Operand(object item)
        {
            string sql = Render(item);
            return item is ISelect ? "(" + sql + ")" : sql;
        }
    }
}
