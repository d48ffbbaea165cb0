using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    /// <summary>
    /// Public interface of the new inspection engine
    /// </summary>
    public interface IDataInspector
    {
        /// <summary>
        /// blocking call: will return once all the initialization operations are DONE.
        /// trigger an inspection job.
        /// non-blocking call: will return immediately otherwise.
        /// </summary>
        /// <param name="iij">ij - inspection job</param>
        void BeginInspect (IInspectionJob iij);

        /// <summary>
        /// terminate all running inspections. thread safe.
        /// </summary>
        void TerminateAllInspections();

        /// <summary>
        /// toggle suspension state of the inspection engine
        /// </summary>
        /// <param name="suspend">bool</param>
        void ToggleSuspension (bool suspend);

        /// <summary>
        /// trigger an inspection job and waits for its completion
        /// </summary>
        /// <param name="iij">ij - inspection job</param>
        /// <returns>IInspectionStatus of the completed inspection</returns>
        IInspectionStatus Inspect(IInspectionJob iij);
    }
}
