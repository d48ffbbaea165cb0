namespace Caltavex.Utils.DB
{
    /// <summary>
    /// The operators of IQueryBuilder.BinaryPred. Callers spell the same operator in several
    /// ways; each spelling is an alias of one operator.
    /// </summary>
    public enum BinOperators
    {
        And,
        AND = And,
        and = And,
        AndLogical = And,
        LogicalAnd = And,
        AND_NAME = And,

        Or,
        LogicalOr = Or,

        Equals,
        Eq = Equals,
        EQ = Equals,
        Eql = Equals,
        Equal = Equals,
        EqualTo = Equals,
        equal = Equals,

        NotEquals,
        NotEqualTo = NotEquals,

        Greater,
        GreaterThan = Greater,
        GT = Greater,
        Gt = Greater,
        greater = Greater,

        GreaterThanOrEquals,
        GreaterThenOrEq = GreaterThanOrEquals,
        GREATER_THAN_EQ_NAME = GreaterThanOrEquals,

        Less,
        LT = Less,

        LessThanOrEquals,
        LessEq = LessThanOrEquals,
        LessEqual = LessThanOrEquals,
        LessThenOrEq = LessThanOrEquals,
        lesserOrEqual = LessThanOrEquals,
        LESS_THAN_EQ_NAME = LessThanOrEquals,

        /// <summary>The left operand is one of the right operand's set or sub-select.</summary>
        In,
        InList = In,
        InSet = In,
        InValues = In,
        Set = In,
        Is = In,

        Like,
    }
}
