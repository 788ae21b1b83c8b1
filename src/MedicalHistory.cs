/*
 * Reads, saves and deletes medical history records through the shared DataLib, one row per record
 * in UCGrouMediHist keyed by MediHistID, with no detail table. A save deletes any existing record
 * with spMediHistDelete and then writes the full row with spMembMediHistSave, both in one
 * transaction that is rolled back and the error rethrown on failure. Deletion runs a single
 * statement with no transaction.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Summary description for MedicalHistory.
	/// </summary>
	public class MedicalHistory
	{
		#region Class Private Members

		/// <summary>
		/// Set only by the DataLib constructor; left null by the parameterless one.
		/// </summary>
		private DataLib dataLib;

		#endregion
	
		#region Constructors
		public MedicalHistory()
		{
		}

		public MedicalHistory(DataLib dataLibrary)
		{
			dataLib = dataLibrary;
		}
		#endregion
	
		#region Internal Methods

		internal bool DeleteMasterDetail(object keyParams)
		{
			bool isSuccessful = false;
			int mediHistID = 0;
			try
			{
				// A null key skips the delete but still returns true; a non-numeric key throws
				// FormatException.
				if (keyParams != null)
				{
					mediHistID = Convert.ToInt32(keyParams.ToString());
					DeleteMedicalHistory(mediHistID);
				}
					
				isSuccessful = true;

				return isSuccessful;
			}
			catch 
			{
				throw;
			}
		}

		internal DataTable GetMasterKeyData(string orderByColumn)
		{
			try
			{
				DataTable keyTable  = null;
				// The sort column is sent as one quoted text, its quotes doubled; a blank one sends
				// ''. A null argument throws on Trim.
				string sqlQuery = "'" + orderByColumn.Trim().Replace("'", "''") + "'";
				 keyTable = dataLib.GetDataTable("EXEC spMedHistGetKeyRows " + sqlQuery);
				
				return keyTable;
			}
			catch 
			{
				throw;
			}
		}
		
		internal DataRow GetMasterRow(object keyParams)
		{
			DataTable masterDetailTable = null;
			DataRow masterRow = null;
			string mediHistID = "0";

			try
			{
				if (keyParams != null)
				{
					mediHistID	=	keyParams.ToString();
				}

				int mediHistKey = 0;
				// TryParse turns a null or non-numeric key into 0 instead of throwing, so the
				// lookup then runs with 0; a key of "15" gives 15.
				int.TryParse(mediHistID, out mediHistKey);

				masterDetailTable = dataLib.GetDataTable("EXEC spMediHistGetRow " + mediHistKey.ToString());
				// No match returns a new detached row with the result's columns, so callers never
				// get null.
				masterRow = (masterDetailTable.Rows.Count > 0 ? masterDetailTable.Rows[0] : masterDetailTable.NewRow());

				return masterRow;
			}
			catch 
			{
				throw;
			}
		}

		internal DataSet GetDetailData(object keyParams)
		{
			return null;
		}

		internal bool SaveMasterDetail(DataRow medicalHistRow, DataSet medicalHistData)
		{
			bool isSuccessful		= false;
			IDbTransaction	trans	= null;
			IDbConnection	conn	= null;
			int mediHistID = 0;
			string sqlCommand = "";
			
			try
			{
				conn	= dataLib.GetConnection();
				trans	= conn.BeginTransaction();

				// DataRow column lookup falls back to a case-insensitive match, so MediHistID and
				// mediHistID read the same column. An existing ID is deleted first, inside the
				// transaction, and the row is then written again under that ID by
				// SaveMemberMedicalHistory.
				if (medicalHistRow["MediHistID"] != System.DBNull.Value)
				{
					mediHistID = Convert.ToInt32(medicalHistRow["mediHistID"]);
					sqlCommand = "Execute spMediHistDelete " + mediHistID.ToString();
					dataLib.ExecuteNonQuery(trans,CommandType.Text, sqlCommand);
				}
					
				// Must run after the delete and inside the same transaction; if it fails, the
				// rollback restores the deleted row.
				SaveMemberMedicalHistory(medicalHistRow, trans);

				trans.Commit();
				isSuccessful = true;
			}
			catch
			{
				if(trans != null)
					trans.Rollback();
				throw;
			}
			finally
			{
				// Clean up
				if(trans != null)
					trans.Dispose();
			}
			return isSuccessful;
		}

		private void SaveMemberMedicalHistory(DataRow medicalHistRow, IDbTransaction trans)
		{
			string spName = "";
			IDbDataParameter[] parameters = new IDbDataParameter[21];
			int mediHistID = 0;
			
			try
			{
				spName = "spMembMediHistSave";

				// A new record takes MAX(MediHistID)+1, or 1 when the table is empty, so with IDs
				// 1 to 4 present it gets 5. The query runs inside the caller's transaction.
				if (medicalHistRow["MediHistID"] == System.DBNull.Value)
					mediHistID = Convert.ToInt32(dataLib.ExecuteScalar(trans, CommandType.Text, "SELECT IIf( IsNull(MAX(MediHistID)+1)=true,1, (Max(MediHistID)+1)) AS MediHistID FROM UCGrouMediHist"  ));
				else
					mediHistID = Convert.ToInt32(medicalHistRow["MediHistID"]);

				// OleDb binds these 21 parameters by position, so their order, not their names,
				// must match spMembMediHistSave. Values pass as stored, DBNull included, except
				// MembId and the ID, which are converted to integers; a DBNull MembId throws
				// there.
				parameters[0] = new OleDbParameter("@IdenMark", OleDbType.VarChar, 80);
				parameters[0].Value		= medicalHistRow["IdenMark"];
				parameters[1] = new OleDbParameter("@MajoIlln", OleDbType.VarChar, 80);
				parameters[1].Value		= medicalHistRow["MajoIlln"];
				parameters[2] = new OleDbParameter("@Operation", OleDbType.VarChar, 80);
				parameters[2].Value		= medicalHistRow["Operation"];
				parameters[3] = new OleDbParameter("@SpecRepo", OleDbType.VarChar, 80);
				parameters[3].Value		= medicalHistRow["SpecRepo"];
				parameters[4] = new OleDbParameter("@Spectacles", OleDbType.VarChar, 20);
				parameters[4].Value		= medicalHistRow["Spectacles"];
				parameters[5] = new OleDbParameter("@Dental", OleDbType.VarChar, 20);
				parameters[5].Value		= medicalHistRow["Dental"];
				parameters[6] = new OleDbParameter("@Height", OleDbType.VarChar, 6);
				parameters[6].Value		= medicalHistRow["Height"];
				parameters[7] = new OleDbParameter("@Weight", OleDbType.VarChar, 6);
				parameters[7].Value		= medicalHistRow["Weight"];
				parameters[8] = new OleDbParameter("@Chest", OleDbType.VarChar, 7);
				parameters[8].Value		= medicalHistRow["Chest"];
				parameters[9] = new OleDbParameter("@Abdomen", OleDbType.VarChar, 3);
				parameters[9].Value		= medicalHistRow["Abdomen"];
				parameters[10] = new OleDbParameter("@Pulse", OleDbType.VarChar, 3);
				parameters[10].Value	= medicalHistRow["Pulse"];
				parameters[11] = new OleDbParameter("@BlooPres", OleDbType.VarChar, 7);
				parameters[11].Value	= medicalHistRow["BlooPres"];
				parameters[12] = new OleDbParameter("@BlooGrou", OleDbType.VarChar, 3);
				parameters[12].Value	= medicalHistRow["BlooGrou"];
				parameters[13] = new OleDbParameter("@MensDate", OleDbType.DBDate);
				parameters[13].Value	= medicalHistRow["MensDate"];
				parameters[14] = new OleDbParameter("@DeliDate", OleDbType.DBDate);
				parameters[14].Value	= medicalHistRow["DeliDate"];
				parameters[15] = new OleDbParameter("@Doctor", OleDbType.VarChar, 30);
				parameters[15].Value	= medicalHistRow["Doctor"];
				parameters[16] = new OleDbParameter("@ExamDate", OleDbType.DBDate);
				parameters[16].Value	= medicalHistRow["ExamDate"];
				parameters[17] = new OleDbParameter("@MembID", OleDbType.Integer);
				parameters[17].Value	= Convert.ToInt32(medicalHistRow["MembId"]);
				parameters[18] = new OleDbParameter("@MediHistDate", OleDbType.DBDate);
				parameters[18].Value	= medicalHistRow["HistDate"];
				parameters[19] = new OleDbParameter("@ModiBy", OleDbType.Integer);
				parameters[19].Value	= medicalHistRow["ModiBy"];
				parameters[20] = new OleDbParameter("@MediHistID", OleDbType.Integer);
				parameters[20].Value	= mediHistID;

				dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, spName, parameters);
			}
			catch 
			{
				throw;
			}
		}

		/// <summary>
		/// Runs through the DataLib overload that takes no transaction, so this delete stands alone
		/// with nothing grouped with it.
		/// </summary>
		private void DeleteMedicalHistory(int mediHistID)
		{
			string sqlCommand = "";
			
			try
			{
				
				sqlCommand = "Execute spMediHistDelete " + mediHistID.ToString();
				dataLib.ExecuteNonQuery(CommandType.Text, sqlCommand);
			}
			catch
			{
				throw;
			}
		}
		#endregion
	}
}
