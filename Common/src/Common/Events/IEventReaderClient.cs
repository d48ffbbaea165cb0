/*
 * Paging client over an IEventReader. Callers set a filter, object types, organizational units and
 * text options, then move through pages. Results are exposed as a DataTable, and events report
 * data changes, page additions and removals, and clears. A factory builds these clients and
 * exposes the shared reader.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Caltavex.Common.Queries;

namespace Caltavex.Common.Events
{
    public interface IEventReaderClient : IDisposable
    {
        event EventHandler OnDataChanged;
        event EventHandler OnPageAdded;
        event EventHandler OnPageRemoved;
        event EventHandler OnClear;

        IEventReader Reader { get; }

        Query Filter { get; set; }

        /// <summary>
        /// Data is a DataTable, unlike IEventReader, whose fetches return IAsyncOperation.
        /// </summary>
        DataTable Data { get; }

        bool SearchByText { get; set; }

        Domain.DirectoryObject.ObjectType ObjectTypes { get; set; }

        List<uint> OrganizationalUnits { get; set; }

        string Text { get; set; }

        bool TextFilterExactMatch { get; set; }

        bool TextFilterEnableMultipleValues { get; set; }

        bool HasNextPage { get; }

        bool HasPrevPage { get; }

        int FirstPageIndex { get; }

        int PageCount { get; }

        int CurrentPageIndex { get; }

        void Reset();

        void GetFirstPage();

        void GetNextPage();

        void GetPrevPage();

        /// <summary>
        /// Page positions are int indexes, alongside FirstPageIndex and PageCount.
        /// </summary>
        void GetPage(int pageIndex);

        /// <summary>
        /// It takes the id as object, while IEventReader.ReadEvent takes a long.
        /// </summary>
        DataTable ReadEvent(object id, DataSource.Types type);
    }

    /// <summary>
    /// The factory builds clients and also exposes the IEventReader itself.
    /// </summary>
    public interface IEventReaderClientFactory
    {
        IEventReaderClient CreateEventReaderClient();

        IEventReader EventReader { get; }
    }
}
