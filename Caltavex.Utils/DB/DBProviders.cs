namespace Caltavex.Utils.DB
{
    /// <summary>The database engine a DBInfo names.</summary>
    public enum DBProviders
    {
        /// <summary>Microsoft SQL Server (the management server's database).</summary>
        SQL,
        SqlServer = SQL,

        /// <summary>SQLite (the agent's local databases).</summary>
        SQLLite,
        SQLite = SQLLite,

        /// <summary>Microsoft SQL Server Compact.</summary>
        SqlCeDB,

        /// <summary>PostgreSQL (the management server's database on this platform).</summary>
        PostgreSQL,
    }
}
