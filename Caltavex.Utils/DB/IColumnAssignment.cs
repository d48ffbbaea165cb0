namespace Caltavex.Utils.DB
{
    /// <summary>column = value, in an UPDATE.</summary>
    public interface IColumnAssignment
    {
    }
}
