namespace Caltavex.Utils.Tasks
{
    /// <summary>The progress of a long operation, as handed back to whoever started it.</summary>
    public interface IProgressSampler
    {
    }
}
