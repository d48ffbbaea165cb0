/*
 * Read contract for event data and saved queries. Three begin methods start an asynchronous fetch
 * by organizational units, by name, or by user and host lists. Each fetch takes a Query filter, an
 * offset and count window, per-source maximum event ids and a cursor id. GetMaxEventIds returns a
 * dictionary of the same type as that maxEventIds argument, and CloseCursor takes the same cursor
 * id. Queries are stored and listed, and shadowed files are read back chunk by chunk.
 */
using System;
using System.Collections.Generic;

using Caltavex.Utils;
using Caltavex.Utils.Async;
using Caltavex.Utils.Exceptions;
using Caltavex.Common.Queries;

namespace Caltavex.Common.Events
{
    public interface IEventReader : IDisposable
    {
        /// <summary>
        /// The results arrive through the returned IAsyncOperation, not as a direct return value.
        /// </summary>
        IAsyncOperation BeginFetchByOU(
            Domain.DirectoryObject.ObjectType type, List<uint> organizationalUnits, Query filter,
            ulong offset, ulong count, Dictionary<DataSource.Types, ulong?> maxEventIds,
            object cursorId);

        IAsyncOperation BeginFetchByName(
            Domain.DirectoryObject.ObjectType type, string name, bool exactMatch,
            bool enableMultipleValues, Query filter,
            ulong offset, ulong count, Dictionary<DataSource.Types, ulong?> maxEventIds,
            object cursorId);
        
        IAsyncOperation BeginFetch(
            string hostTextFilter, string userTextFilter,
            bool textFilterExactMatch, bool textFilterEnableMultipleValues,
            List<uint> users, List<uint> userOrgUnits,
            List<uint> hosts, List<uint> hostOrgUnits,
            Query filter, ulong offset, ulong count, Dictionary<DataSource.Types, ulong?> maxEventIds,
            object cursorId);


        /// <summary>
        /// Gives per-source ids in the shape the fetch methods accept as maxEventIds; a null entry
        /// is allowed by the ulong? type.
        /// </summary>
        Dictionary<DataSource.Types, ulong?> GetMaxEventIds(Query query);

        void CloseCursor(object cursorId);

        Query[] GetAllQueries(bool getBody);

        Query GetQuery(long queryId, bool getBody);

        /// <summary>
        /// SaveQuery and CreateQuery both take a force flag and return a Query rather than void.
        /// </summary>
        Query SaveQuery(Query query, bool force);

        Query CreateQuery(Query query, bool force);

        void DeleteQuery(long queryId);

        /// <summary>
        /// The caller asks for a chunk by number and gets the byte count and an end flag through
        /// out parameters.
        /// </summary>
        byte[] GetShadowedFile(Guid repositoryId, string filePath, string hostName, int chunkNumber, out int totalBytes, out bool isEof);

        /// <summary>
        /// This variant identifies the file by a uid string instead, and also returns its
        /// repository, path and EncryptionData.
        /// </summary>
        byte[] GetShadowedFileByUid(string shadowUid, int chunkNumber,
            out int totalBytes, out Guid repositoryId, out string filePath,
            out Caltavex.Common.InspectorEntities.EncryptionData encryptionData,
            out bool isEof);
        
        IAsyncOperation ReadEvent(long id, DataSource.Types type);
    }
}
