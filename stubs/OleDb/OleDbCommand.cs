// Stand-in for System.Data.OleDb (Windows-only) and the Access engine: runs Jet SQL on SQLite, with
// saved queries (CREATE PROCEDURE, then EXEC or CommandType.StoredProcedure) kept in the database and
// parameters bound by position.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : IDisposable
    {
        private static readonly Regex ExecCall = new Regex(@"^EXEC(?:UTE)?\s+(\w+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ProcedureCall = new Regex(@"^(\w+)\s*(.*)$", RegexOptions.Singleline);
        private static readonly Regex CreateProcedure = new Regex(
            @"^CREATE\s+PROC(?:EDURE)?\s+(\w+)\s*(?:\(((?:[^()]|\([^()]*\))*)\))?\s*AS\s+(.*)$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction)
        {
            CommandText = cmdText;
            this.connection = connection;
            Transaction = transaction;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OleDbTransaction Transaction { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            return Run(command => command.ExecuteNonQuery());
        }

        public object ExecuteScalar()
        {
            DataTable table = new DataTable();
            Fill(table);
            return table.Rows.Count > 0 ? table.Rows[0][0] : null;
        }

        internal int Fill(DataTable table)
        {
            return Run(command =>
            {
                using (SqliteDataReader reader = command.ExecuteReader())
                    JetSql.Load(reader, table);
                return table.Rows.Count;
            });
        }

        private T Run<T>(Func<SqliteCommand, T> run)
        {
            if (connection == null || connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command requires an open and available Connection.");
            if (Transaction != connection.Pending)
                throw new InvalidOperationException(Transaction == null
                    ? "Execute requires the command to have a transaction when the connection assigned to the command is in a pending local transaction."
                    : "The transaction is either not associated with the current connection or has been completed.");
            try
            {
                using (SqliteCommand command = connection.Engine.CreateCommand())
                {
                    command.Transaction = Transaction?.Engine;
                    Prepare(command);
                    return run(command);
                }
            }
            catch (Exception ex) when (!(ex is OleDbException))
            {
                throw new OleDbException(ex.Message, ex);
            }
        }

        /// <summary>Sets the SQLite text and parameters of this command: a saved query's body with its
        /// parameters bound by position, a saved query to store, or a Jet statement.</summary>
        private void Prepare(SqliteCommand command)
        {
            string text = CommandText.Trim();
            List<object> values = new List<object>();
            foreach (IDbDataParameter parameter in Parameters)
                values.Add(((OleDbParameter)parameter).EngineValue());

            Match call = (CommandType == CommandType.StoredProcedure ? ProcedureCall : ExecCall).Match(text);
            Match create = CreateProcedure.Match(text);
            if (call.Success)
            {
                values.InsertRange(0, JetSql.ParseLiterals(call.Groups[2].Value));
                string[] names = LoadProcedure(command, call.Groups[1].Value);
                if (values.Count > names.Length)
                    throw new OleDbException("Too many parameters for the saved query '" + call.Groups[1].Value + "'.", null);
                for (int i = 0; i < names.Length; i++)
                    command.Parameters.AddWithValue(names[i], i < values.Count ? values[i] : DBNull.Value);
            }
            else if (create.Success)
            {
                List<string> names = new List<string>();
                foreach (string declaration in create.Groups[2].Value.Split(','))
                {
                    if (declaration.Trim().Length > 0)
                        names.Add(declaration.Trim().Split(' ', '\t', '\r', '\n')[0]);
                }
                command.CommandText = "CREATE TABLE IF NOT EXISTS MSysProcedures (Name TEXT PRIMARY KEY COLLATE NOCASE, Params TEXT, Body TEXT)";
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO MSysProcedures (Name, Params, Body) VALUES (@name, @params, @body)";
                command.Parameters.AddWithValue("@name", create.Groups[1].Value);
                command.Parameters.AddWithValue("@params", string.Join(",", names));
                command.Parameters.AddWithValue("@body", create.Groups[3].Value.Trim());
            }
            else
            {
                command.CommandText = JetSql.Translate(text);
                for (int i = 0; i < values.Count; i++)
                    command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
            }
        }

        /// <summary>Puts the saved query's body into the command and returns its parameter names in order.</summary>
        private static string[] LoadProcedure(SqliteCommand command, string name)
        {
            command.CommandText = "SELECT Params, Body FROM MSysProcedures WHERE Name = @name";
            command.Parameters.AddWithValue("@name", name);
            string parameters = null, body = null;
            try
            {
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        parameters = reader.GetString(0);
                        body = reader.GetString(1);
                    }
                }
            }
            catch (SqliteException)
            {
                // No saved query was ever stored in this database.
            }
            if (body == null)
                throw new OleDbException("The engine cannot find the saved query '" + name + "'.", null);
            command.Parameters.Clear();
            command.CommandText = JetSql.Translate(body);
            return parameters.Length == 0 ? new string[0] : parameters.Split(',');
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike OleDbCommand, whose Dispose releases the
        /// command.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class OleDbDataAdapter
    {
        private readonly OleDbCommand selectCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        /// <summary>
        /// Fill throws here when the connection is closed, unlike the library's data adapter, which
        /// opens a closed connection for the fill and closes it again.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            return selectCommand.Fill(dataTable);
        }
    }
}
