namespace Caltavex.Utils.DependencyInjection
{
    /// <summary>Handles the errors reported under the id it is registered for.</summary>
    public interface IErrorReportingHandler<T>
    {
        void HandleError(ErrorReportingArgs<T> errorArgs);
    }
}
