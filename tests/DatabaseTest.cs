/*
 * Builds the schema in a new database file by running each semicolon-separated statement of the
 * SQL script through DataLib. Helpers then run text SQL with positional values, count rows, add a
 * row from column and value pairs and read a column back; Dispose deletes the file.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using Bralerio.Shared.DataAccess;

namespace VMGold.Tests
{
    /// <summary>Each test gets a fresh database file made from VMGold.sql, under the en-IN culture.</summary>
    public abstract class DatabaseTest : IDisposable
    {
        /// <summary>
        /// A GUID name gives each test instance its own file in the temp directory.
        /// </summary>
        protected readonly string DatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");
        protected readonly DataLib DataLib;

        protected DatabaseTest()
        {
            // DefaultThreadCurrentCulture carries the culture to threads started later; tests that
            // need another culture set CurrentCulture themselves.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-IN");
            DataLib = new DataLib("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DatabasePath);
            foreach (string statement in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "VMGold.sql")).Split(';'))
            {
                if (statement.Trim().Length > 0)
                    DataLib.ExecuteNonQuery(CommandType.Text, statement);
            }
        }

        protected object Scalar(string sql, params object[] values)
        {
            return DataLib.ExecuteScalar(CommandType.Text, sql, Parameters(values));
        }

        protected int Count(string tableAndWhere, params object[] values)
        {
            // Callers pass a table and any WHERE clause, which follow SELECT Count(*) FROM.
            return Convert.ToInt32(Scalar("SELECT Count(*) FROM " + tableAndWhere, values));
        }

        protected void Run(string sql, params object[] values)
        {
            DataLib.ExecuteNonQuery(CommandType.Text, sql, Parameters(values));
        }

        private static IDbDataParameter[] Parameters(object[] values)
        {
            // All parameters share one name, so values bind by position to the ? marks. The type
            // follows the value (DateTime, double, int, bool, else VarChar), and null goes as
            // DBNull.
            return values.Select(value => (IDbDataParameter)new OleDbParameter("@value",
                value is DateTime ? OleDbType.Date : value is double ? OleDbType.Double : value is int ? OleDbType.Integer
                : value is bool ? OleDbType.Boolean : OleDbType.VarChar) { Value = value ?? DBNull.Value }).ToArray();
        }

        protected static DataRow AddRow(DataTable table, params object[] columnsAndValues)
        {
            DataRow row = table.NewRow();
            // Names and values alternate, so the arguments must come in pairs.
            for (int i = 0; i < columnsAndValues.Length; i += 2)
                row[(string)columnsAndValues[i]] = columnsAndValues[i + 1];
            table.Rows.Add(row);
            return row;
        }

        protected static object[] Column(DataTable table, string column)
        {
            object[] values = new object[table.Rows.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = table.Rows[i][column];
            return values;
        }

        public void Dispose()
        {
            File.Delete(DatabasePath);
        }
    }
}
