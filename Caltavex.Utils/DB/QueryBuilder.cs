using System.Collections;
using System.Collections.Generic;

namespace Caltavex.Utils.DB
{
    /// <summary>Makes the clause trees; they are spelled for an engine only when DBManager runs them.</summary>
    internal sealed class QueryBuilder : IQueryBuilder
    {
        public static readonly QueryBuilder Instance = new QueryBuilder();

        public IList AllColumns
        {
            get { return new IColumnName[] { ColumnName("*") }; }
        }

        public IColumnName ColumnName(string name)
        {
            return new ColumnNode(name, null);
        }

        public IColumnName ColumnName(string name, string alias)
        {
            return new ColumnNode(alias, new ColumnNode(name, null));
        }

        public IColumnName ColumnExpression(IExpression expression, string name)
        {
            return new ColumnNode(name, expression);
        }

        public ITableName TableName(string name)
        {
            return new TableNode(name);
        }

        public IValue Value(object value)
        {
            return new ValueNode(value, null);
        }

        public IValue Value(object value, DBHint hint)
        {
            return new ValueNode(value, hint);
        }

        public IExpression Set(IEnumerable values)
        {
            return new SetNode(values);
        }

        public IBinaryPred BinaryPred(BinOperators op, IExpression left, IExpression right)
        {
            return new BinaryPredNode(op, left, right);
        }

        public IPredicate UnaryPred(UnOperators op, IExpression operand)
        {
            return new UnaryPredNode(op, operand);
        }

        public IFromTable FromClause(string tableName)
        {
            return new TableNode(tableName);
        }

        public IFromTable FromClause(string tableName, string alias)
        {
            return new TableNode(tableName, alias);
        }

        public IFromClause FromClause(ISelect select, string alias)
        {
            return new SubSelectNode(select, alias);
        }

        public IFromJoin FromClause(JoinTypes type, IFromClause left, ITableName right, IColumnName leftColumn, IColumnName rightColumn)
        {
            return new JoinNode(type, left, right, leftColumn, rightColumn);
        }

        public ISelect Select(IEnumerable columns, IEnumerable from)
        {
            return new SelectNode(columns, from, null, null, null, 0, null);
        }

        public ISelect Select(IEnumerable columns, IEnumerable from, IPredicate where)
        {
            return new SelectNode(columns, from, where, null, null, 0, null);
        }

        public ISelect Select(IEnumerable columns, IEnumerable from, IPredicate where, IEnumerable orderBy, IEnumerable groupBy)
        {
            return new SelectNode(columns, from, where, orderBy, groupBy, 0, null);
        }

        public ISelect Select(IEnumerable columns, IEnumerable from, IPredicate where, IEnumerable orderBy, IEnumerable groupBy, int limit)
        {
            return new SelectNode(columns, from, where, orderBy, groupBy, limit, null);
        }

        public ISelect Select(IEnumerable columns, IEnumerable from, IPredicate where, IEnumerable orderBy, IEnumerable groupBy, DBHint hint)
        {
            return new SelectNode(columns, from, where, orderBy, groupBy, 0, hint);
        }

        public ISelect UnionAll(ISelect first, ISelect second)
        {
            return new UnionNode(first, second);
        }

        public IOrderBy OrderBy(IExpression expression, SortTypes sort)
        {
            return new OrderByNode(expression, sort);
        }

        public IColumnAssignment ColumnAssignment(string column, IExpression value)
        {
            return new AssignmentNode(column, value);
        }

        public IInsertFromValues InsertFromValues(string table, IEnumerable columns, IEnumerable values)
        {
            return new InsertNode(table, columns, values);
        }

        public IUpdateFromValues UpdateFromValues(string table, IEnumerable assignments, IPredicate where)
        {
            return new UpdateNode(new TableNode(table), assignments, where);
        }

        public IDeleteWhere DeleteWhere(string table, IPredicate where)
        {
            return new DeleteNode(table, where);
        }

        public IBulkInsert BulkInsert(IEnumerable inserts)
        {
            return new BulkNode(inserts);
        }

        public IBulkUpdate BulkUpdate(IEnumerable updates)
        {
            return new BulkNode(updates);
        }

        public IBulkDelete BulkDelete(IEnumerable deletes)
        {
            return new BulkNode(deletes);
        }

        public ITruncateTable TruncateTable(ITableName table)
        {
            return new TruncateNode(table);
        }

        public IFuncMax FuncMax(IExpression expression)
        {
            return new FunctionNode(w => "MAX(" + w.Operand(expression) + ")");
        }

        public IExpression FuncMin(IExpression expression)
        {
            return new FunctionNode(w => "MIN(" + w.Operand(expression) + ")");
        }

        public IFuncCount FuncCount(IExpression expression)
        {
            return new FunctionNode(w => "COUNT(" + w.Operand(expression) + ")");
        }

        public IExpression FuncDistinct(IExpression expression)
        {
            return new FunctionNode(w => "DISTINCT " + w.Operand(expression));
        }

        public IExpression FuncConcat(IEnumerable expressions)
        {
            return new FunctionNode(w =>
            {
                List<string> operands = new List<string>();
                foreach (object e in expressions)
                    operands.Add(w.Operand(e));
                return w.Dialect.Concat(operands);
            });
        }

        public IExpression FuncLeft(IExpression expression, IExpression count)
        {
            return new FunctionNode(w => w.Dialect.Left(w.Operand(expression), w.Operand(count)));
        }

        public IExpression FuncRight(IExpression expression, IExpression count)
        {
            return new FunctionNode(w => w.Dialect.Right(w.Operand(expression), w.Operand(count)));
        }

        public IExpression FuncLength(IExpression expression)
        {
            return new FunctionNode(w => w.Dialect.Length(w.Operand(expression)));
        }

        public IExpression FuncNow()
        {
            return new FunctionNode(w => w.Dialect.Now());
        }

        public IExpression FuncNowGMT()
        {
            return new FunctionNode(w => w.Dialect.NowGMT());
        }

        public IExpression FuncTime(IExpression expression)
        {
            return new FunctionNode(w => w.Dialect.Time(w.Operand(expression)));
        }

        public IExpression FuncSubDate(IExpression date, uint count, DateTimeUnits units)
        {
            return new FunctionNode(w => w.Dialect.SubDate(w.Operand(date), w.Parameter(count), units));
        }
    }
}
