/*
 * Lists event sessions in sorted order and returns repository errors through an out collection; it
 * also creates, deletes and finds sessions.
 */
using System.Collections.Generic;

using Caltavex.Common.Events;

namespace Caltavex {
    public interface IEventSessionRepository {
        EventSession[] GetSortedSessions(out ICollection<EventRepositoryException> errors);

        EventSession CreateNewEventSession(EventSessionStores store, Event.Types type);

        void DeleteSession(string id);

        EventSession GetSessionByPath(string path);

        bool IsSessionExists(string tag);
    }
}
