using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Caltavex.Utils.DB
{
    /// <summary>
    /// How one database engine spells what the query builder's clauses mean. Each IDBProvider
    /// hands one to DBManager, which renders every statement with it.
    /// </summary>
    public abstract class SqlDialect
    {
        private static readonly Regex SimpleIdentifier_ = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");

        /// <summary>
        /// A table or column name: each part of a dotted name is quoted when it is a plain
        /// identifier; "*" and anything else are written as they are.
        /// </summary>
        public virtual string Identifier(string name)
        {
            string[] parts = name.Split('.');
            for (int i = 0; i < parts.Length; ++i)
            {
                if (SimpleIdentifier_.IsMatch(parts[i]))
                    parts[i] = "\"" + parts[i] + "\"";
            }
            return string.Join(".", parts);
        }

        /// <summary>The name of the statement's index'th parameter.</summary>
        public virtual string ParameterName(int index)
        {
            return "@p" + index;
        }

        /// <summary>The value a parameter carries for a builder value.</summary>
        public virtual object ParameterValue(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is Enum)
                return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            return value;
        }

        /// <summary>Gives the command's parameter its value (converted by ParameterValue).</summary>
        public virtual void SetParameter(IDbDataParameter parameter, object value)
        {
            parameter.Value = value;
        }

        /// <summary>A select limited to its first rows, as many as the parameter named limit says.</summary>
        public virtual string Limit(string select, string limit)
        {
            return select + " LIMIT " + limit;
        }

        public abstract string Concat(IList<string> operands);

        public abstract string Left(string operand, string count);

        public abstract string Right(string operand, string count);

        public virtual string Length(string operand)
        {
            return "LENGTH(" + operand + ")";
        }

        public abstract string Now();

        public abstract string NowGMT();

        public abstract string Time(string operand);

        /// <summary>date less count units; count names the parameter that holds the number.</summary>
        public abstract string SubDate(string date, string count, DateTimeUnits units);

        public virtual string TruncateTable(string table)
        {
            return "TRUNCATE TABLE " + table;
        }

        /// <summary>A query whose first column counts the tables named by the given parameter.</summary>
        public abstract string CountTables(string tableNameParameter);

        /// <summary>The isolation level the engine runs for the one asked.</summary>
        public virtual IsolationLevel Isolation(IsolationLevel requested)
        {
            return requested;
        }
    }
}
