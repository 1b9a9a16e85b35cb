// Stand-in for Microsoft.Data.SqlClient.SqlConnection. No SQL Server can be had on this machine (and
// the package's net462 build needs a Windows native library), so the connection opens a local SQLite
// database file through Mono's provider (Mono.Data.Sqlite, on Debian's libsqlite3). The connection
// string is SQLite's, e.g. "Data Source=/path/contacts.db".
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Microsoft.Data.SqlClient
{
    public sealed class SqlConnection : DbConnection
    {
        private readonly SqliteConnection connection;

        public SqlConnection(string connectionString)
        {
            connection = new SqliteConnection(connectionString);
        }

        public override string ConnectionString
        {
            get => connection.ConnectionString;
            set => connection.ConnectionString = value;
        }

        public override string Database => connection.Database;

        public override string DataSource => connection.DataSource;

        public override string ServerVersion => connection.ServerVersion;

        public override ConnectionState State => connection.State;

        public override void ChangeDatabase(string databaseName) => connection.ChangeDatabase(databaseName);

        public override void Open() => connection.Open();

        public override void Close() => connection.Close();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => connection.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => connection.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                connection.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
