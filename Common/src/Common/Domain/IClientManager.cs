/*
 * Contract for per-client records keyed by a client id string. It covers a sequence-number
 * exchange, uninstall, update and single-column lookup, and it raises an event on uninstall.
 */
using System;

using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Async;
using Caltavex.Common.Policy;

namespace Caltavex.Common.Domain
{
    public delegate void ClientUninstalled(string clientId);

    public interface IClientManager : IDisposable
    {
        /// <summary>
        /// Both the new and the expected sequence number come in with the client id. The Throws
        /// attribute declares ClientIdInv for a bad id.
        /// </summary>
        [Throws(Errors.ClientIdInv, "Input client id is invalid")]
        uint GetAndSetLastSequenceNumber(string clientId, uint sequenceNumber, uint expectedSequenceNumber);

        [Throws(Errors.ClientIdInv, "Invalid client id")]
        void UninstallClient(string clientId);

        [Throws(Errors.ClientIdInv, "Invalid client id")]
        void UpdateClient(ClientInformation client);

        /// <summary>
        /// Returns object, so the caller must cast the named column's value.
        /// </summary>
        object GetClientInformation(string columnName, string clientId);

        /// <summary>
        /// Handlers receive only the uninstalled client's id string.
        /// </summary>
        event ClientUninstalled ClientUninstalled;
    }
}
