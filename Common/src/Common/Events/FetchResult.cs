/*
 * Carries one page of fetched rows, the cursor id to pass on to get the next page, and whether
 * more rows remain, all set only by the constructor.
 */
using System;
using System.Data;

namespace Caltavex.Common.Events
{
    [Serializable]
    public class FetchResult
    {
        public FetchResult(object nextCursorId, bool hasMoreRows, DataTable data)
        {
            this.NextCursorId = nextCursorId;
            this.HasMoreRows = hasMoreRows;
            this.Data = data;
        }

        public object NextCursorId { get; private set; }
        public bool HasMoreRows { get; private set; }
        public DataTable Data { get; private set; }
    }
}
