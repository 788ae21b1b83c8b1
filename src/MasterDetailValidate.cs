/*
 * Builds one Count(*) query per record type that looks for stored rows sharing the master row's
 * unique columns under a different key, and reports the row unique when the count is 0.
 * CheckUniqueValidation picks the table, the key columns and the WHERE text. IsUnique binds the
 * row's values in the order of the ? markers, then the row's own key. It runs the query through
 * DataLib without a transaction, so the query joins any pending one, as DataLib does for such
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.MI;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Checks that a master row does not repeat the unique key of another stored record.
	/// </summary>
	internal class MasterDetailValidate
	{
		private static readonly string[] CommissionBounds =
		{
			"TermFrom", "TermTo", "PPTFrom", "PPTTo", "SumFrom", "SumTo", "AnnuPremFrom", "AnnuPremTo", "AgeFrom", "AgeTo"
		};

		private readonly DataLib dataLibrary;

		internal MasterDetailValidate(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		/// <summary>
		/// False when another stored record (another ID; a new row's ID is DBNull) has the row's
		/// unique key.
		/// </summary>
		internal bool CheckUniqueValidation(DataRow masterRow, MIDEMasterDetail masterDetail)
		{
			switch (masterDetail)
			{
				case MIDEMasterDetail.Insurer:
					return IsUnique(masterRow, "UXInsuMast", "InsuID", "InsuID", "(InsuName = ? OR InsuShorName = ?)", "InsuName", "InsuShorName");
				case MIDEMasterDetail.Commission:
					// A null bound matches only a null bound.
					StringBuilder where = new StringBuilder("ProdID = ? AND wefDate = ?");
					List<string> columns = new List<string> { "ProdID", "wefDate" };
					foreach (string bound in CommissionBounds)
					{
						where.Append(" AND (" + bound + " = ? OR (" + bound + " IS NULL AND ? IS NULL))");
						// Each bound is tested twice, once by value and once for both being null,
						// so it has two markers and is listed twice in columns.
						columns.Add(bound);
						columns.Add(bound);
					}
					return IsUnique(masterRow, "UXcommRateMast", "CommID", "CommID", where.ToString(), columns.ToArray());
				case MIDEMasterDetail.FamilyHistoryMaster:
					return IsUnique(masterRow, "UCGrouFamiHist", "FamiHistID", "FamiHistID", "MembID = ? AND HistDate = ?", "MembID", "HistDate");
				case MIDEMasterDetail.MedicalHistoryMaster:
					return IsUnique(masterRow, "UCGrouMediHist", "MediHistID", "MediHistID", "MembID = ? AND HistDate = ?", "MembID", "HistDate");
				case MIDEMasterDetail.ImportTransactionFileStructure:
					return IsUnique(masterRow, "UXImpoTranStru", "StruID", "StruID", "StruName = ?", "StruName");
				// ProductCashFlow and any other value land here; the row carries its key in PKCol,
				// while the table's key column is CashFlowRuleId.
				default:
					return IsUnique(masterRow, "SXProdCashFlowMast", "CashFlowRuleId", "PKCol", "CashFlowRuleName = ?", "CashFlowRuleName");
			}
		}

		/// <summary>
		/// Example: an insurer row with InsuName 'A', InsuShorName 'B' and InsuID DBNull runs
		/// SELECT Count(*) FROM UXInsuMast WHERE (InsuName = ? OR InsuShorName = ?) AND InsuID
		/// &lt;&gt; ? with 'A', 'B', 0, and is unique when no stored insurer has either name. A
		/// null value in a plain '= ?' test matches no row, so it never counts as a repeat.
		/// </summary>
		private bool IsUnique(DataRow masterRow, string tableName, string keyColumn, string rowKeyColumn, string where, params string[] columns)
		{
			List<IDbDataParameter> parameters = new List<IDbDataParameter>();
			foreach (string column in columns)
				parameters.Add(Parameter(masterRow[column]));
			// Stored keys start at 1, so 0 stands for the key of a row not yet stored.
			parameters.Add(Parameter(masterRow[rowKeyColumn] == DBNull.Value ? 0 : masterRow[rowKeyColumn]));
			object count = dataLibrary.ExecuteScalar(CommandType.Text,
				"SELECT Count(*) FROM " + tableName + " WHERE " + where + " AND " + keyColumn + " <> ?", parameters.ToArray());
			return Convert.ToInt32(count) == 0;
		}

		private static IDbDataParameter Parameter(object value)
		{
			// Whole numbers go as BigInt, other numbers as Double, dates as Date, and everything
			// else, DBNull included, as VarChar.
			OleDbType type = value is DateTime ? OleDbType.Date
				: value is double || value is float || value is decimal ? OleDbType.Double
				: value is int || value is long || value is short || value is byte ? OleDbType.BigInt
				: OleDbType.VarChar;
			return new OleDbParameter("@value", type) { Value = value };
		}
	}
}
