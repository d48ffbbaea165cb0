namespace Caltavex.Utils.DependencyInjection
{
    /// <summary>
    /// Lets any part of the process report an error of a kind (its id) to the handler that a
    /// service registered for that kind.
    /// </summary>
    public interface IErrorReportingService<T>
    {
        void RegisterErrorHandler(T errorId, IErrorReportingHandler<T> handler);

        /// <summary>Hands the error to the handler of its id; an error nobody handles is only traced.</summary>
        void ReportError(ErrorReportingArgs<T> errorArgs);
    }
}
