using System.Collections;
using System.Collections.Generic;

namespace Caltavex.Common.Events
{
    /// <summary>
    /// Incharge of choosing a repository for write and for deletion
    /// </summary>
    public interface IFileShadowingRepositoryChooser
    {
        /// <summary>
        /// Initializes the repository chooser
        /// </summary>
        /// <param name="repositories">The list of repositories to choose from</param>
        void Init(List<IFileShadowingRepository> repositories);

        /// <summary>
        /// Returns a repository where a file should be written at this time.
        /// </summary>
        /// <param name="context">When an event is stored, it is statically passed to GetRepositoryForWrite to get context, then
        /// when after the event is stored, GetRepositoryForWrite is invoked, but this time
        /// the context object is returned and can be changed by the chooser. Every time a new event is stored, the old context returns, so
        /// any context information which is NOT passed in this way may be lost(statics variables may provide a quick substitution if all threads
        /// are considered). This way the context is maintained throughout the "Save All Repositories", and the state can change.
        /// </param>
        IFileShadowingRepository GetRepositoryForWrite(ref object context);

        /// <summary>
        /// Returns a collection of repositories available for deletion
        /// </summary>
        ICollection<IFileShadowingRepository> GetRepositoriesForDelete();
    }
}
