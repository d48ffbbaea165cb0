using System;
using System.IO;
using System.Xml;

namespace Caltavex.Utils.DB
{
    /// <summary>
    /// Where a database is and how to open it. Read from code or from a dbinfo.xml element:
    /// &lt;dbinfo provider="SQLite" dbName="policy.db" password=""/&gt;. A relative dbName of a file
    /// database is taken from the folder of the XML file it was loaded from. A database server is
    /// named with host, port and user as well:
    /// &lt;dbinfo provider="PostgreSQL" host="127.0.0.1" port="5432" user="caltavex" password="…" dbName="caltavex"/&gt;.
    /// </summary>
    public class DBInfo : IDisposable
    {
        public DBInfo(string password, string dbName, DBProviders provider)
        {
            Password = password;
            DBName = dbName;
            DBProvider = provider;
        }

        public DBInfo(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            string provider = element.GetAttribute("provider");
            if (provider.Length == 0)
                throw new ArgumentException("The DB info has no provider attribute", "element");
            DBProvider = (DBProviders)Enum.Parse(typeof(DBProviders), provider, true);

            DBName = element.GetAttribute("dbName");
            if (DBName.Length == 0)
                throw new ArgumentException("The DB info has no dbName attribute", "element");
            Password = element.GetAttribute("password");
            Host = element.GetAttribute("host");
            User = element.GetAttribute("user");
            string port = element.GetAttribute("port");
            if (port.Length != 0)
                Port = int.Parse(port, System.Globalization.CultureInfo.InvariantCulture);

            if (DBProvider == DBProviders.SQLLite && !Path.IsPathRooted(DBName) && !string.IsNullOrEmpty(element.BaseURI))
            {
                Uri uri = new Uri(element.BaseURI);
                if (uri.IsFile)
                    DBName = Path.Combine(Path.GetDirectoryName(uri.LocalPath), DBName);
            }
        }

        public string Password { get; private set; }

        /// <summary>The database's name; for a file database, the file's path.</summary>
        public string DBName { get; private set; }

        public DBProviders DBProvider { get; private set; }

        /// <summary>The database server's host (none for a file database).</summary>
        public string Host { get; set; }

        /// <summary>The database server's port; 0 for the engine's default.</summary>
        public int Port { get; set; }

        /// <summary>The user the database server is logged on as.</summary>
        public string User { get; set; }

        /// <summary>The database belongs to another program: it is opened as it is, never created.</summary>
        public bool External { get; set; }

        public void Dispose()
        {
            Password = null;
        }
    }
}
