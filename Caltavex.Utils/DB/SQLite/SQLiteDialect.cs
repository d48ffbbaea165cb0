using System.Collections.Generic;
using System.Data;

namespace Caltavex.Utils.DB.SQLite
{
    /// <summary>SQLite's spelling of the query builder's clauses.</summary>
    internal sealed class SQLiteDialect : SqlDialect
    {
        public override string Concat(IList<string> operands)
        {
            return "(" + string.Join(" || ", operands) + ")";
        }

        public override string Left(string operand, string count)
        {
            return "SUBSTR(" + operand + ", 1, " + count + ")";
        }

        public override string Right(string operand, string count)
        {
            // SUBSTR from a negative start counts from the end; a count of 0 yields "".
            return "(CASE WHEN " + count + " > 0 THEN SUBSTR(" + operand + ", -(" + count + ")) ELSE '' END)";
        }

        public override string Now()
        {
            return "DATETIME('now', 'localtime')";
        }

        public override string NowGMT()
        {
            return "DATETIME('now')";
        }

        public override string Time(string operand)
        {
            return "TIME(" + operand + ")";
        }

        public override string SubDate(string date, string count, DateTimeUnits units)
        {
            string unit;
            switch (units)
            {
                case DateTimeUnits.minutes: unit = "minutes"; break;
                case DateTimeUnits.Hour: unit = "hours"; break;
                case DateTimeUnits.Day: unit = "days"; break;
                default: unit = "months"; break;
            }
            return "DATETIME(" + date + ", '-' || " + count + " || ' " + unit + "')";
        }

        public override string TruncateTable(string table)
        {
            return "DELETE FROM " + table;
        }

        public override string CountTables(string tableNameParameter)
        {
            return "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = " + tableNameParameter + " COLLATE NOCASE";
        }

        public override IsolationLevel Isolation(IsolationLevel requested)
        {
            // SQLite runs two levels: a write lock from the start (Serializable), or one taken
            // at the first write (ReadCommitted).
            switch (requested)
            {
                case IsolationLevel.Serializable:
                case IsolationLevel.RepeatableRead:
                case IsolationLevel.Snapshot:
                    return IsolationLevel.Serializable;
                default:
                    return IsolationLevel.ReadCommitted;
            }
        }
    }
}
