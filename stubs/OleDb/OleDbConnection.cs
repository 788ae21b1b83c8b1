// Stand-in for System.Data.OleDb (Windows-only) and the Access engine: the connection opens the file
// named by Data Source as a SQLite database (the Provider part is ignored) and registers the Jet
// functions that SQLite lacks.
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDbConnection
    {
        private SqliteConnection engine;

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }
        /// <summary>
        /// Fixed at 0 in this stub; the real OleDbConnection takes the timeout from the connection
        /// string and defaults to 15 seconds.
        /// </summary>
        public int ConnectionTimeout => 0;
        /// <summary>
        /// Always empty in this stub, while the real class reports the name of the open database.
        /// </summary>
        public string Database => "";
        public ConnectionState State => engine == null ? ConnectionState.Closed : engine.State;

        /// <summary>The transaction begun on this connection and not yet committed or rolled back.</summary>
        internal OleDbTransaction Pending { get; set; }

        internal SqliteConnection Engine => engine;

        public void Open()
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder
            {
                DataSource = Convert.ToString(given["Data Source"]),
                ForeignKeys = true,
                Pooling = false
            };
            engine = new SqliteConnection(builder.ConnectionString);
            try
            {
                engine.Open();
            }
            catch (SqliteException ex)
            {
                engine = null;
                throw new OleDbException(ex.Message, ex);
            }
            engine.CreateFunction("JetIsNull", (object value) => value == null || value == DBNull.Value);
            engine.CreateFunction("Now", () => JetSql.DateText(DateTime.Now), false);
            engine.CreateFunction("DateDiff", (string interval, object from, object to) => YearsBetween(interval, from, to));
        }

        /// <summary>DateDiff('yyyy', a, b): the calendar-year boundaries crossed from a to b.</summary>
        private static object YearsBetween(string interval, object from, object to)
        {
            if (!string.Equals(interval, "yyyy", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("DateDiff interval '" + interval + "' is not supported.");
            if (from == null || from == DBNull.Value || to == null || to == DBNull.Value)
                return DBNull.Value;
            return (long)(JetSql.ParseDate(Convert.ToString(to, CultureInfo.InvariantCulture)).Year
                - JetSql.ParseDate(Convert.ToString(from, CultureInfo.InvariantCulture)).Year);
        }

        public IDbTransaction BeginTransaction()
        {
            return BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// The isolation level is ignored here and every transaction reports ReadCommitted, whereas
        /// the real class starts the transaction at the level asked for.
        /// </summary>
        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            if (Pending != null)
                throw new InvalidOperationException("OleDbConnection does not support parallel transactions.");
            Pending = new OleDbTransaction(this, engine.BeginTransaction());
            return Pending;
        }

        void IDbConnection.ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws in this stub, whereas the real OleDbConnection.CreateCommand returns a new
        /// command bound to the connection.
        /// </summary>
        IDbCommand IDbConnection.CreateCommand()
        {
            throw new NotSupportedException("Use new OleDbCommand(text, connection, transaction).");
        }

        public void Close()
        {
            Pending?.Dispose();
            engine?.Dispose();
            engine = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public sealed class OleDbTransaction : IDbTransaction
    {
        private OleDbConnection connection;

        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction engine)
        {
            this.connection = connection;
            Engine = engine;
        }

        internal SqliteTransaction Engine { get; }

        /// <summary>Null once the transaction is committed or rolled back.</summary>
        public IDbConnection Connection => connection;
        public IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;

        public void Commit()
        {
            Finish(true);
        }

        public void Rollback()
        {
            Finish(false);
        }

        private void Finish(bool commit)
        {
            if (connection == null)
                throw new InvalidOperationException("This OleDbTransaction has completed; it is no longer usable.");
            try
            {
                if (commit) Engine.Commit(); else Engine.Rollback();
            }
            catch (SqliteException ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
            finally
            {
                connection.Pending = null;
                connection = null;
                Engine.Dispose();
            }
        }

        /// <summary>Disposing a transaction that is still pending rolls it back.</summary>
        public void Dispose()
        {
            if (connection != null)
                Rollback();
        }
    }
}
