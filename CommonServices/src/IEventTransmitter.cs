/*
 * Init supplies a raw bytes repository and the two callbacks that receive the outcomes for
 * sessions and shadows; SendEvents takes collections of sessions and files, while
 * SendPersistantEvents takes sequences of strings.
 */
using System;
using System.Collections.Generic;

using Caltavex.Utils;
using Caltavex.Utils.Files;

namespace Caltavex {
    public interface IEventTransmitter : IDisposable {
        void Init(IRawBytesRepository rawBytesRepos, TransmittedEventSession eventSessionTransmitCallback, TransmittedShadow shadowTransmitCallback);

        void SendEvents(ICollection<EventSession> eventSessions, ICollection<IFileRepositoryFile> shadowedData);
        void SendPersistantEvents(IEnumerable<string> eventSessions, IEnumerable<string> shadowedData);

        bool Persistant { get; }
    }
}
