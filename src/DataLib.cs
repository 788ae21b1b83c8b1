using System;
using System.Data;
using System.Data.OleDb;

namespace Bralerio.Shared.DataAccess
{
	/// <summary>
	/// Runs the data-access layer's statements on one OleDb connection, opened on first use.
	/// </summary>
	public class DataLib
	{
		private readonly string connectionString;
		private OleDbConnection connection;
		// The last transaction handed to this DataLib. While it is pending, calls without a
		// transaction run inside it, as the connection refuses commands outside it.
		private IDbTransaction lastTransaction;

		public DataLib(string connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Returns the connection, open. Callers begin their transactions on it and leave it open.
		/// </summary>
		public IDbConnection GetConnection()
		{
			if (connection == null)
				connection = new OleDbConnection(connectionString);
			if (connection.State != ConnectionState.Open)
				connection.Open();
			return connection;
		}

		public DataTable GetDataTable(string sql, params IDbDataParameter[] parameters)
		{
			return GetDataTable(null, sql, parameters);
		}

		public DataTable GetDataTable(string sql, string tableName)
		{
			DataTable table = GetDataTable(sql);
			table.TableName = tableName;
			return table;
		}

		public DataTable GetDataTable(IDbTransaction trans, string sql, params IDbDataParameter[] parameters)
		{
			DataTable table = new DataTable();
			Run(trans, CommandType.Text, sql, parameters, command => new OleDbDataAdapter(command).Fill(table));
			return table;
		}

		public object ExecuteScalar(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
		{
			return ExecuteScalar(null, commandType, commandText, parameters);
		}

		public object ExecuteScalar(IDbTransaction trans, CommandType commandType, string commandText, params IDbDataParameter[] parameters)
		{
			return Run(trans, commandType, commandText, parameters, command => command.ExecuteScalar());
		}

		public int ExecuteNonQuery(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
		{
			return ExecuteNonQuery(null, commandType, commandText, parameters);
		}

		public int ExecuteNonQuery(IDbTransaction trans, CommandType commandType, string commandText, params IDbDataParameter[] parameters)
		{
			return Run(trans, commandType, commandText, parameters, command => command.ExecuteNonQuery());
		}

		/// <summary>
		/// Runs one command and then lets go of its parameters, which callers reuse across calls.
		/// </summary>
		private T Run<T>(IDbTransaction trans, CommandType commandType, string commandText, IDbDataParameter[] parameters, Func<OleDbCommand, T> run)
		{
			using (OleDbCommand command = CreateCommand(trans, commandType, commandText, parameters))
			{
				try
				{
					return run(command);
				}
				finally
				{
					command.Parameters.Clear();
				}
			}
		}

		private OleDbCommand CreateCommand(IDbTransaction trans, CommandType commandType, string commandText, IDbDataParameter[] parameters)
		{
			if (trans != null)
				lastTransaction = trans;
			else if (lastTransaction != null && lastTransaction.Connection != null)
				trans = lastTransaction;
			OleDbCommand command = new OleDbCommand(commandText, (OleDbConnection)GetConnection(), (OleDbTransaction)trans);
			command.CommandType = commandType;
			if (parameters != null)
			{
				foreach (IDbDataParameter parameter in parameters)
					command.Parameters.Add(parameter);
			}
			return command;
		}
	}
}
