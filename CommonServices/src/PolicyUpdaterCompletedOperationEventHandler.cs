/*
 * Completion callback for IPolicyUpdater, passing the session context and the updated bodies.
 */
using System.Collections.Generic;


namespace Caltavex {
    public delegate void PolicyUpdaterCompletedOperationEventHandler(PolicyUpdaterSessionContext sessionContext, ICollection<string> updatedBodies);
}
