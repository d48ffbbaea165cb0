using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using NpgsqlTypes;

namespace Caltavex.Utils.DB.PostgreSQL
{
    /// <summary>
    /// PostgreSQL's spelling of the query builder's clauses. The code names tables and columns in
    /// any case (as SQL Server and SQLite take them), so every name is folded to lower case and
    /// quoted; the schema's names are lower case. Values go as parameters; a string goes untyped,
    /// so that the server takes it as the type of the column it meets, as SQL Server converts it.
    /// </summary>
    internal sealed class PostgreSQLDialect : SqlDialect
    {
        public override string Identifier(string name)
        {
            return base.Identifier(name.ToLowerInvariant());
        }

        public override object ParameterValue(object value)
        {
            value = base.ParameterValue(value);
            // The engine has no unsigned or one-byte integers; flags are stored as small integers.
            if (value is bool)
                return (bool)value ? 1 : 0;
            if (value is byte || value is sbyte || value is ushort)
                return Convert.ToInt32(value);
            if (value is uint)
                return (long)(uint)value;
            if (value is ulong)
                return (ulong)value <= long.MaxValue ? (object)(long)(ulong)value : (decimal)(ulong)value;
            if (value is char || value is Guid)
                return value.ToString();
            return value;
        }

        public override void SetParameter(IDbDataParameter parameter, object value)
        {
            parameter.Value = value;
            if (value is string)
                ((NpgsqlParameter)parameter).NpgsqlDbType = NpgsqlDbType.Unknown;
        }

        public override string Concat(IList<string> operands)
        {
            List<string> texts = new List<string>();
            foreach (string operand in operands)
                texts.Add("CAST(" + operand + " AS text)");
            return "(" + string.Join(" || ", texts) + ")";
        }

        public override string Left(string operand, string count)
        {
            return "LEFT(CAST(" + operand + " AS text), CAST(" + count + " AS integer))";
        }

        public override string Right(string operand, string count)
        {
            return "RIGHT(CAST(" + operand + " AS text), CAST(" + count + " AS integer))";
        }

        public override string Now()
        {
            return "LOCALTIMESTAMP";
        }

        public override string NowGMT()
        {
            return "(NOW() AT TIME ZONE 'UTC')";
        }

        public override string Time(string operand)
        {
            return "CAST(" + operand + " AS time)";
        }

        public override string SubDate(string date, string count, DateTimeUnits units)
        {
            string unit;
            switch (units)
            {
                case DateTimeUnits.minutes: unit = "minute"; break;
                case DateTimeUnits.Hour: unit = "hour"; break;
                case DateTimeUnits.Day: unit = "day"; break;
                default: unit = "month"; break;
            }
            return "(" + date + " - CAST(" + count + " AS integer) * INTERVAL '1 " + unit + "')";
        }

        public override string CountTables(string tableNameParameter)
        {
            return "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = current_schema() AND table_name = LOWER(" + tableNameParameter + ")";
        }
    }
}
