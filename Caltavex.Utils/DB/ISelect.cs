using System.Collections;

namespace Caltavex.Utils.DB
{
    /// <summary>A SELECT statement; used in an expression it is a sub-select.</summary>
    public interface ISelect : IExpression
    {
        /// <summary>Its sources of rows (IFromClause items).</summary>
        IList From { get; }
    }
}
