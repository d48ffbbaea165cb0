/*
 * Each method receives the query builder and returns one query part: a table name, a left column
 * and a right column, a predicate, and the expressions to select.
 */
using Caltavex.Utils.DB;

namespace Caltavex
{
    public interface IComputersSelectExtender
    {
        ITableName GetTableName(IQueryBuilder builder);
        
        IColumnName GetLeftColumn(IQueryBuilder builder);
        IColumnName GetRightColumn(IQueryBuilder builder);
        
        IPredicate GetPredicate(IQueryBuilder builder);

        IExpression[] GetColumnsToSelect(IQueryBuilder builder);
    }
}
