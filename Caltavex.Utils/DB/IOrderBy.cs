namespace Caltavex.Utils.DB
{
    /// <summary>An expression and the direction to sort by it.</summary>
    public interface IOrderBy
    {
    }
}
