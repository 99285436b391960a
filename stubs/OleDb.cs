// Stand-in for the OLE DB provider (Microsoft.Jet.OLEDB.4.0), which exists only on Windows.
// It holds just what DBHelper calls and hands all the work on to SQLite (Mono.Data.Sqlite):
// the database is the file the connection string names, created with its folder on first use.
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite = new SqliteConnection();
        private string connectionString;

        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                var given = new Common.DbConnectionStringBuilder { ConnectionString = value };
                string file = ((string)given["Data Source"]).Replace('\\', Path.DirectorySeparatorChar);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                Sqlite.ConnectionString = new SqliteConnectionStringBuilder { DataSource = file }.ConnectionString;
            }
        }

        public void Open() { Sqlite.Open(); }

        public void Close() { Sqlite.Close(); }

        public void Dispose() { Sqlite.Dispose(); }

        public OleDbTransaction BeginTransaction() { return new OleDbTransaction(Sqlite.BeginTransaction()); }
    }

    public class OleDbTransaction : IDisposable
    {
        internal readonly SqliteTransaction Sqlite;

        internal OleDbTransaction(SqliteTransaction sqlite) { Sqlite = sqlite; }

        public void Commit() { Sqlite.Commit(); }

        public void Rollback() { Sqlite.Rollback(); }

        public void Dispose() { Sqlite.Dispose(); }
    }

    public class OleDbCommand : IDisposable
    {
        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbTransaction Transaction { get; set; }

        // A transaction that has ended is no longer the command's, as with OLE DB.
        internal SqliteCommand ToSqlite()
        {
            var active = Transaction != null && Transaction.Sqlite.Connection != null ? Transaction.Sqlite : null;
            return new SqliteCommand(CommandText, Connection.Sqlite, active);
        }

        public int ExecuteNonQuery()
        {
            using (var command = ToSqlite()) return command.ExecuteNonQuery();
        }

        public void Dispose() { }
    }

    public class OleDbDataAdapter : IDisposable
    {
        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable)
        {
            using (var adapter = new SqliteDataAdapter(SelectCommand.ToSqlite())) return adapter.Fill(dataTable);
        }

        public void Dispose() { }
    }
}
