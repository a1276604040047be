// Stand-in for SQL Server Compact 4.0, which cannot run here: the types LINQ to SQL asks for on
// its SQL CE path, handing the work on to SQLite through Mono.Data.Sqlite. LINQ to SQL's SQL is
// passed on as it is, apart from the few rewrites SQLite needs. See the README.
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        /// <summary>
        /// Only CreateConnection is given here; CreateCommand, CreateParameter and the other
        /// factory methods fall to DbProviderFactory, which returns null for them, unlike SQL
        /// Server Compact's factory, which creates all of them.
        /// </summary>
        public override DbConnection CreateConnection() => new SqlCeConnection();
    }

    /// <summary>Creates the database file that a SQL CE connection string names.</summary>
    public sealed class SqlCeEngine
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void CreateDatabase()
        {
            var path = SqlCeConnection.DataSourceOf(_connectionString);
            // An existing file raises an IOException here, whereas SQL Server Compact throws a
            // SqlCeException.
            if (File.Exists(path))
                throw new IOException("The database file already exists: " + path);
            using (var connection = new SqliteConnection("Data Source=" + path))
                connection.Open();
        }
    }

    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString;

        internal SqliteConnection Inner { get; private set; } = new SqliteConnection();

        internal static string DataSourceOf(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return (string)builder["Data Source"];
        }

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value;
                // Only Data Source is passed on to SQLite; other keywords, such as a password or a
                // maximum database size, are dropped here, while SQL Server Compact applies them.
                Inner.ConnectionString = "Data Source=" + DataSourceOf(value);
            }
        }

        public override string Database => string.Empty;
        public override string DataSource => DataSourceOf(_connectionString);
        public override string ServerVersion => "4.0.8876.1";
        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
            => new SqlCeTransaction(this, Inner.BeginTransaction(isolationLevel));

        protected override DbCommand CreateDbCommand() => new SqlCeCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        protected override DbConnection DbConnection => _connection;

        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
    }

    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;
        private string _commandText;

        public override string CommandText
        {
            get => _commandText;
            set
            {
                _commandText = value;
                _inner.CommandText = ToSqlite(value);
            }
        }

        /// <summary>The rewrites SQLite needs of what LINQ to SQL writes for SQL CE.</summary>
        internal static string ToSqlite(string sql)
        {
            if (sql == null)
                return null;
            // SQL Server Compact runs the SQL as given, but here it is rewritten: a leading TOP
            // becomes a trailing LIMIT, so SELECT TOP (1) [t0].[Id] FROM [T] AS [t0] becomes
            // SELECT [t0].[Id] FROM [T] AS [t0] LIMIT 1.
            sql = Regex.Replace(sql, @"^\s*SELECT TOP \((\d+)\) (.*)$", "SELECT $2 LIMIT $1", RegexOptions.Singleline);
            sql = sql.Replace("CONVERT(Int,@@IDENTITY)", "last_insert_rowid()");
            sql = sql.Replace("Int NOT NULL IDENTITY", "INTEGER PRIMARY KEY AUTOINCREMENT");
            // The identity column has just become SQLite's INTEGER PRIMARY KEY AUTOINCREMENT, so
            // the table-level PRIMARY KEY constraint is removed, because SQLite refuses a table
            // with two primary keys.
            return Regex.Replace(sql, @",\s*CONSTRAINT \[[^\]]*\] PRIMARY KEY \([^)]*\)", string.Empty);
        }

        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbConnection DbConnection
        {
            get => _connection;
            set
            {
                _connection = (SqlCeConnection)value;
                _inner.Connection = _connection?.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set
            {
                _transaction = (SqlCeTransaction)value;
                _inner.Transaction = _transaction?.Inner;
            }
        }

        public override void Cancel() => _inner.Cancel();
        public override void Prepare() => _inner.Prepare();
        public override int ExecuteNonQuery() => _inner.ExecuteNonQuery();
        public override object ExecuteScalar() => _inner.ExecuteScalar();
        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new SqlCeDataReader(_inner.ExecuteReader(behavior));

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>LINQ to SQL compiles its readers against this type, so every query returns it.</summary>
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly DbDataReader _inner;

        internal SqlCeDataReader(DbDataReader inner)
        {
            _inner = inner;
        }

        public override int Depth => _inner.Depth;
        public override int FieldCount => _inner.FieldCount;
        public override bool HasRows => _inner.HasRows;
        public override bool IsClosed => _inner.IsClosed;
        public override int RecordsAffected => _inner.RecordsAffected;
        public override object this[int ordinal] => _inner[ordinal];
        public override object this[string name] => _inner[name];

        public override bool GetBoolean(int ordinal) => _inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => _inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => _inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => _inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => _inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => _inner.GetDouble(ordinal);
        public override Type GetFieldType(int ordinal) => _inner.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => _inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => _inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => _inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => _inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => _inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => _inner.GetName(ordinal);
        public override int GetOrdinal(string name) => _inner.GetOrdinal(name);
        public override string GetString(int ordinal) => _inner.GetString(ordinal);
        public override object GetValue(int ordinal) => _inner.GetValue(ordinal);
        public override int GetValues(object[] values) => _inner.GetValues(values);
        public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);
        public override bool NextResult() => _inner.NextResult();
        public override bool Read() => _inner.Read();
        public override IEnumerator GetEnumerator() => ((IEnumerable)_inner).GetEnumerator();
        public override DataTable GetSchemaTable() => _inner.GetSchemaTable();
        public override void Close() => _inner.Close();
    }
}
