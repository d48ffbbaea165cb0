using System;

namespace Caltavex.Utils.DB
{
    /// <summary>A function or condition of the query builder, spelled when it is rendered.</summary>
    internal sealed class FunctionNode : SqlNode, IFuncMax, IFuncCount, IPredicate
    {
        private readonly Func<SqlWriter, string> render_;

        public FunctionNode(Func<SqlWriter, string> render)
        {
            render_ = render;
        }

        internal override string ToSql(SqlWriter writer)
        {
            return render_(writer);
        }
    }
}
