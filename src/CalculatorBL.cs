using System;
using System.Data;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.BusinessLogic.VMGold.MI
{
	/// <summary>
	/// Finds the commission rate that the stored rate masters give a policy.
	/// </summary>
	public class CalculatorBL
	{
		private readonly DataLib dataLibrary;

		public CalculatorBL(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		/// <summary>
		/// The rate in percent from the newest master of the policy's product that covers its
		/// commencement date, bounds, age and payment mode: its TopUpRate for top-ups ("T"),
		/// otherwise the CommRate of its band covering the policy year. 0 when none covers it.
		/// </summary>
		public double GetCommissionRate(DataRow policy, string tranType)
		{
			DateTime commDate = Convert.ToDateTime(policy["CommDate"]);
			DataTable masters = dataLibrary.GetDataTable(
				"SELECT CommID, TermFrom, TermTo, PPTFrom, PPTTo, SumFrom, SumTo, AnnuPremFrom, AnnuPremTo, AgeFrom, AgeTo, PaymMode, TopUpRate" +
				" FROM UXcommRateMast WHERE ProdID = ? AND wefDate <= ? AND EndDate >= ? ORDER BY wefDate DESC",
				Parameter(OleDbType.Integer, policy["ProdId"]), Parameter(OleDbType.Date, commDate), Parameter(OleDbType.Date, commDate));
			// Age counts calendar-year boundaries, as DateDiff('yyyy') does.
			int age = commDate.Year - Convert.ToDateTime(policy["MembBirtDate"]).Year;

			foreach (DataRow master in masters.Rows)
			{
				string modes = Convert.ToString(master["PaymMode"]).Trim();
				if (!Within(master, "TermFrom", "TermTo", policy["Term"]) || !Within(master, "PPTFrom", "PPTTo", policy["PremTerm"])
					|| !Within(master, "SumFrom", "SumTo", policy["SumAssu"]) || !Within(master, "AnnuPremFrom", "AnnuPremTo", policy["AnnuPrem"])
					|| !Within(master, "AgeFrom", "AgeTo", age)
					|| (modes != "" && Array.IndexOf(modes.Split('|'), Convert.ToString(policy["PaymMode"])) < 0))
					continue;

				object rate = tranType == "T" ? master["TopUpRate"] : dataLibrary.ExecuteScalar(CommandType.Text,
					"SELECT CommRate FROM UXcommRateDeta WHERE CommID = ? AND PoliYearFrom <= ? AND PoliYearTo >= ?",
					Parameter(OleDbType.Integer, master["CommID"]), Parameter(OleDbType.Integer, policy["PoliYear"]), Parameter(OleDbType.Integer, policy["PoliYear"]));
				return rate == null || rate == DBNull.Value ? 0 : Convert.ToDouble(rate);
			}
			return 0;
		}

		/// <summary>
		/// Whether the value lies within the master's bounds; a null bound is open.
		/// </summary>
		private static bool Within(DataRow master, string from, string to, object value)
		{
			return (master[from] == DBNull.Value || (value != DBNull.Value && Convert.ToDouble(value) >= Convert.ToDouble(master[from])))
				&& (master[to] == DBNull.Value || (value != DBNull.Value && Convert.ToDouble(value) <= Convert.ToDouble(master[to])));
		}

		private static IDbDataParameter Parameter(OleDbType type, object value)
		{
			return new OleDbParameter("@value", type) { Value = value };
		}
	}
}
