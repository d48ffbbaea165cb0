/*
 * Begins a policy update for a user and returns a session context, which Abort takes; completion
 * and failure are reported through events.
 */
using System;

namespace Caltavex {
    public interface IPolicyUpdater : IDisposable {
        PolicyUpdaterSessionContext BeginUpdatePolicy(string userName, string userSID, string userAuthToken, bool purgeStoredData);
        void Abort(PolicyUpdaterSessionContext sessionContext);
        event PolicyUpdaterCompletedOperationEventHandler UpdateCompleted;
        event PolicyUpdaterFailedOperationEventHandler UpdateFailed;
    }
}
