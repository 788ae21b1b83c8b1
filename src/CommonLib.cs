using System;
using System.Data;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// New keys for the records the data-access layer inserts.
	/// </summary>
	internal class CommonLib
	{
		private readonly DataLib dataLibrary;

		internal CommonLib(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		/// <summary>
		/// The AutoNumber given by the last insert on the transaction's connection.
		/// </summary>
		internal int GetNewID(IDbTransaction trans)
		{
			return Convert.ToInt32(dataLibrary.ExecuteScalar(trans, CommandType.Text, "SELECT @@IDENTITY"));
		}

		/// <summary>
		/// The next key of a table: MAX(column)+1, or 1 on an empty table.
		/// </summary>
		internal int GetMasterNewID(string tableName, string columnName, IDbTransaction trans)
		{
			return Convert.ToInt32(dataLibrary.ExecuteScalar(trans, CommandType.Text,
				"SELECT IIf(IsNull(MAX(" + columnName + ")), 1, MAX(" + columnName + ") + 1) FROM " + tableName));
		}
	}
}
