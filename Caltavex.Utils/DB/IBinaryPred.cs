namespace Caltavex.Utils.DB
{
    /// <summary>Two operands joined by a BinOperators operator.</summary>
    public interface IBinaryPred : IPredicate
    {
    }
}
