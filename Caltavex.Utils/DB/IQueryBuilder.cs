using System.Collections;

namespace Caltavex.Utils.DB
{
    /// <summary>
    /// Builds statements as trees of clauses; DBManager turns them into the SQL of its provider,
    /// every value becoming a parameter of the command. Lists are lists of the clause types named
    /// (arrays, ArrayList, List&lt;T&gt; or IList&lt;T&gt;); a null list is an omitted clause.
    /// </summary>
    public interface IQueryBuilder
    {
        /// <summary>The single column "*".</summary>
        IList AllColumns { get; }

        IColumnName ColumnName(string name);

        /// <summary>name AS alias.</summary>
        IColumnName ColumnName(string name, string alias);

        /// <summary>expression AS name.</summary>
        IColumnName ColumnExpression(IExpression expression, string name);

        ITableName TableName(string name);

        IValue Value(object value);

        IValue Value(object value, DBHint hint);

        /// <summary>A parenthesised list of expressions (or plain values), the right operand of In.</summary>
        IExpression Set(IEnumerable values);

        IBinaryPred BinaryPred(BinOperators op, IExpression left, IExpression right);

        IPredicate UnaryPred(UnOperators op, IExpression operand);

        IFromTable FromClause(string tableName);

        /// <summary>A table as a source of rows, named alias.</summary>
        IFromTable FromClause(string tableName, string alias);

        /// <summary>A sub-select as a source of rows, named alias.</summary>
        IFromClause FromClause(ISelect select, string alias);

        /// <summary>left JOIN right ON leftColumn = rightColumn; left may itself be a join.</summary>
        IFromJoin FromClause(JoinTypes type, IFromClause left, ITableName right, IColumnName leftColumn, IColumnName rightColumn);

        ISelect Select(IEnumerable columns, IEnumerable from);

        ISelect Select(IEnumerable columns, IEnumerable from, IPredicate where);

        /// <param name="orderBy">IOrderBy items (a plain expression sorts ascending).</param>
        /// <param name="groupBy">expressions to group by.</param>
        ISelect Select(IEnumerable columns, IEnumerable from, IPredicate where, IEnumerable orderBy, IEnumerable groupBy);

        /// <param name="limit">the most rows to return.</param>
        ISelect Select(IEnumerable columns, IEnumerable from, IPredicate where, IEnumerable orderBy, IEnumerable groupBy, int limit);

        ISelect Select(IEnumerable columns, IEnumerable from, IPredicate where, IEnumerable orderBy, IEnumerable groupBy, DBHint hint);

        ISelect UnionAll(ISelect first, ISelect second);

        IOrderBy OrderBy(IExpression expression, SortTypes sort);

        IColumnAssignment ColumnAssignment(string column, IExpression value);

        IInsertFromValues InsertFromValues(string table, IEnumerable columns, IEnumerable values);

        IUpdateFromValues UpdateFromValues(string table, IEnumerable assignments, IPredicate where);

        IDeleteWhere DeleteWhere(string table, IPredicate where);

        IBulkInsert BulkInsert(IEnumerable inserts);

        IBulkUpdate BulkUpdate(IEnumerable updates);

        IBulkDelete BulkDelete(IEnumerable deletes);

        ITruncateTable TruncateTable(ITableName table);

        IFuncMax FuncMax(IExpression expression);

        IExpression FuncMin(IExpression expression);

        IFuncCount FuncCount(IExpression expression);

        /// <summary>DISTINCT expression, in a column list.</summary>
        IExpression FuncDistinct(IExpression expression);

        IExpression FuncConcat(IEnumerable expressions);

        /// <summary>The first count characters of expression.</summary>
        IExpression FuncLeft(IExpression expression, IExpression count);

        /// <summary>The last count characters of expression.</summary>
        IExpression FuncRight(IExpression expression, IExpression count);

        IExpression FuncLength(IExpression expression);

        /// <summary>The database's local date and time.</summary>
        IExpression FuncNow();

        /// <summary>The database's date and time in UTC.</summary>
        IExpression FuncNowGMT();

        /// <summary>The time of day of a date and time.</summary>
        IExpression FuncTime(IExpression expression);

        /// <summary>A date and time less count units.</summary>
        IExpression FuncSubDate(IExpression date, uint count, DateTimeUnits units);
    }
}
