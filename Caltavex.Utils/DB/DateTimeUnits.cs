namespace Caltavex.Utils.DB
{
    /// <summary>The unit of IQueryBuilder.FuncSubDate.</summary>
    public enum DateTimeUnits
    {
        minutes,
        Hour,
        Day,
        Month,
    }
}
