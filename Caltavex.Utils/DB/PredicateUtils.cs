using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Caltavex.Utils.DB
{
    /// <summary>Common conditions on a column, and conditions joined into one.</summary>
    public static class PredicateUtils
    {
        /// <summary>The predicates joined by op (And or Or); null ones are left out, and none gives null.</summary>
        public static IPredicate CombinePredicates(IQueryBuilder builder, IEnumerable predicates, BinOperators op)
        {
            IPredicate result = null;
            if (predicates == null)
                return null;
            foreach (IPredicate predicate in predicates)
            {
                if (predicate == null)
                    continue;
                result = result == null ? predicate : builder.BinaryPred(op, result, predicate);
            }
            return result;
        }

        public static IPredicate CombinePredicates(IQueryBuilder builder, IPredicate first, IPredicate second, BinOperators op)
        {
            return CombinePredicates(builder, new IPredicate[] { first, second }, op);
        }

        public static IPredicate CombinePredicates(IQueryBuilder builder, BinOperators op, params IPredicate[] predicates)
        {
            return CombinePredicates(builder, (IEnumerable)predicates, op);
        }

        /// <summary>column = value.</summary>
        public static IPredicate CreateEqualsPredicate(IQueryBuilder builder, string column, object value)
        {
            return builder.BinaryPred(BinOperators.Equals, builder.ColumnName(column), builder.Value(value));
        }

        /// <summary>column IN (values); the values may be plain or builder values.</summary>
        public static IPredicate CreateInSetPredicate(IQueryBuilder builder, string column, IEnumerable values)
        {
            List<IExpression> set = new List<IExpression>();
            foreach (object value in values)
                set.Add(value as IExpression ?? builder.Value(value));
            return builder.BinaryPred(BinOperators.In, builder.ColumnName(column), builder.Set(set));
        }

        public static IPredicate CreateIsNotNullPredicate(IQueryBuilder builder, string column)
        {
            return builder.UnaryPred(UnOperators.Not, builder.UnaryPred(UnOperators.IsNull, builder.ColumnName(column)));
        }

        /// <summary>column contains value (LIKE %value%); LIKE wildcards in value stay wildcards.</summary>
        public static IPredicate CreateLikePredicate(IQueryBuilder builder, string column, object value)
        {
            return builder.BinaryPred(BinOperators.Like, builder.ColumnName(column), builder.Value("%" + Convert.ToString(value, CultureInfo.InvariantCulture) + "%"));
        }

        /// <summary>column starts with prefix (LIKE prefix%).</summary>
        public static IPredicate CreateLikePredicateWithFreeSuffix(IQueryBuilder builder, string column, object prefix)
        {
            return builder.BinaryPred(BinOperators.Like, builder.ColumnName(column), builder.Value(Convert.ToString(prefix, CultureInfo.InvariantCulture) + "%"));
        }

        /// <summary>column contains any of the values.</summary>
        public static IPredicate CreateLikeArrayPredicate(IQueryBuilder builder, string column, IEnumerable values)
        {
            List<IPredicate> likes = new List<IPredicate>();
            foreach (object value in values)
                likes.Add(CreateLikePredicate(builder, column, value));
            return likes.Count == 0 ? builder.BinaryPred(BinOperators.In, builder.ColumnName(column), builder.Set(likes))
                                    : CombinePredicates(builder, likes, BinOperators.Or);
        }

        /// <summary>column has any bit of mask set.</summary>
        public static IPredicate CreateMaskPredicate(IQueryBuilder builder, string column, ulong mask)
        {
            IColumnName name = builder.ColumnName(column);
            IValue value = builder.Value(unchecked((long)mask));
            return new FunctionNode(w => "(" + w.Operand(name) + " & " + w.Operand(value) + ") <> 0");
        }
    }
}
