/*
 * Disposable store of string data keyed by string, with a force flag on writes and a validate flag
 * on reads.
 */
using System;

using System.Data.Common;

namespace Caltavex
{
    public interface IDataRepository : IDisposable
    {
        void StoreData(string key, string data, bool force);
        string GetData(string key, bool validate);
        void DeleteData(string key);
    }
}
