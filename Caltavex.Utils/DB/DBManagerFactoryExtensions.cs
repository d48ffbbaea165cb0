using System;

namespace Caltavex.Utils.DB
{
    /// <summary>Runs a piece of work on a manager borrowed from a factory.</summary>
    public static class DBManagerFactoryExtensions
    {
        public static T ExecuteDBMethod<T>(this IDBManagerFactory factory, Func<DBManager, IQueryBuilder, T> method)
        {
            DBManager dbManager = factory.AcquireConnectedDBManager();
            try
            {
                return method(dbManager, dbManager.QueryBuilder);
            }
            finally
            {
                factory.ReleaseDBManager(dbManager);
            }
        }

        public static void ExecuteDBMethod(this IDBManagerFactory factory, Action<DBManager, IQueryBuilder> method)
        {
            ExecuteDBMethod<object>(factory, (dbManager, builder) => { method(dbManager, builder); return null; });
        }
    }
}
