// Stand-in for SQL Server: the provider factory and connection. One SQLite file holds the four
// databases; a new file is built from the schema script named by the connection string.
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection() => new SqlServerConnection();

        public override DbCommand CreateCommand() => new SqlServerCommand(null, new SqliteCommand());
    }

    /// <summary>Connection string: "Data Source=file.db;Schema=schema.sql".</summary>
    public sealed class SqlServerConnection : DbConnection
    {
        private static readonly object BuildLock = new object();
        private string _connectionString = string.Empty;
        private string _schema;
        internal readonly SqliteConnection Inner = new SqliteConnection();

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value ?? string.Empty;
                var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
                _schema = builder.TryGetValue("Schema", out object schema) ? schema.ToString() : null;
                builder.Remove("Schema");
                Inner.ConnectionString = builder.ConnectionString;
            }
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        /// <summary>
        /// This does nothing, unlike SqlConnection, which switches to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { }
        public override void Close() => Inner.Close();

        public override void Open()
        {
            lock (BuildLock)
            {
                string file = new SqliteConnectionStringBuilder(Inner.ConnectionString).DataSource;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                Inner.Open();
                Register(Inner);
                using var check = Inner.CreateCommand();
                check.CommandText = "select count(1) from sqlite_master where name = '__procedures'";
                if (Convert.ToInt64(check.ExecuteScalar()) == 0 && !string.IsNullOrEmpty(_schema))
                {
                    SchemaBuilder.Build(Inner, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, _schema)));
                }
            }
        }

        private static void Register(SqliteConnection con)
        {
            // This compares by ordinal, ignoring case, not by the culture order that SQL Server's
            // Chinese_PRC collation uses.
            con.CreateCollation("Chinese_PRC_CI_AS", (a, b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
            con.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // This returns text, while SQL Server's newid() returns a uniqueidentifier value.
            con.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
            con.CreateFunction("convert_bit", (object x) => x == null ? (long?)null : (SqlText.ToBool(x) ? 1L : 0L));
            Func<object, long?> toInteger = x => x == null ? null : Convert.ToInt64(x is string s ? s.Trim() : x);
            con.CreateFunction("convert_int", toInteger);
            con.CreateFunction("convert_bigint", toInteger);
        }

        /// <summary>
        /// The isolation level is ignored here, while SqlConnection starts the transaction at the
        /// level asked for.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction();

        protected override DbCommand CreateDbCommand() => new SqlServerCommand(this, Inner.CreateCommand());

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Runs the schema script: batches split by GO; procedures are kept for exec.</summary>
    internal static class SchemaBuilder
    {
        public static void Build(SqliteConnection con, string script)
        {
            Run(con, "PRAGMA journal_mode=WAL");
            using var tran = con.BeginTransaction();
            Run(con, "create table __procedures (name varchar(128) primary key, params varchar(1000), body text)");
            foreach (string raw in System.Text.RegularExpressions.Regex.Split(script, @"^\s*go\s*$",
                System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                string batch = System.Text.RegularExpressions.Regex.Replace(raw, @"^\s*((use|create\s+database)\s+\w+\s*;?|--.*)\s*$", string.Empty,
                    System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase).Trim();
                if (batch.Length == 0)
                {
                    continue;
                }
                var proc = System.Text.RegularExpressions.Regex.Match(batch, @"^create\s+proc(?:edure)?\s+([\w.\[\]]+)(.*?)\bas\b(.*)$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
                if (proc.Success)
                {
                    using var cmd = con.CreateCommand();
                    cmd.CommandText = "insert into __procedures values (@n, @p, @b)";
                    cmd.Parameters.AddWithValue("@n", SqlText.ProcName(proc.Groups[1].Value));
                    cmd.Parameters.AddWithValue("@p", string.Join(",", System.Text.RegularExpressions.Regex.Matches(proc.Groups[2].Value, @"@\w+").Select(m => m.Value)));
                    cmd.Parameters.AddWithValue("@b", proc.Groups[3].Value);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    Run(con, SqlText.Translate(batch));
                }
            }
            tran.Commit();
        }

        private static void Run(SqliteConnection con, string sql)
        {
            using var cmd = con.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }
    }
}
