namespace Caltavex.Utils
{
    /// <summary>The units a time-span setting is given in.</summary>
    public enum TimeUnits
    {
        Seconds,
        Minutes,
        Hours,
        Days
    }
}
