/*
 * Reads, saves and deletes family history records through the shared DataLib: a master row in
 * UCGrouFamiHist keyed by FamiHistID, plus member rows in UCGrouFamiHistDeta. Saves and deletes
 * run in one transaction on the DataLib connection, which is rolled back and the error rethrown on
 * failure. A save replaces rather than updates: an existing record is deleted and written again
 * under the same ID, and all of its member rows are removed and reinserted.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Summary description for FamilyHistory.
	/// </summary>
	public class FamilyHistory
	{
		#region Class Private Members

		/// <summary>
		/// Set only by the DataLib constructor; the parameterless one leaves it null, so every
		/// method then fails on its first DataLib call.
		/// </summary>
		private DataLib dataLib;

		#endregion
	
		#region Constructors
		public FamilyHistory()
		{
		}

		public FamilyHistory(Bralerio.Shared.DataAccess.DataLib dataLibrary)
		{
			dataLib = dataLibrary;
		}
		#endregion
	
		#region Internal Methods

		internal bool DeleteMasterDetail(object keyParams)
		{
			bool isSuccessful = false;
			string sqlCommand = "";			
			int famiHistID = 0;
			IDbTransaction	trans	= null;
			IDbConnection	conn	= null;

			try
			{
				// A null key falls back to ID 0 and both deletes still run. A non-numeric key
				// throws FormatException here, before any transaction exists, so the catch has
				// nothing to roll back.
				if (keyParams != null)
					famiHistID = Convert.ToInt32(keyParams.ToString());

				conn	= dataLib.GetConnection();
				trans	= conn.BeginTransaction();

				// The stored procedure runs first and the member rows are then removed explicitly,
				// both in the same transaction, so a failure in either undoes both.
				sqlCommand = "Execute spFamiHistDelete " + famiHistID.ToString();
				dataLib.ExecuteNonQuery(trans,CommandType.Text, sqlCommand);
				
				sqlCommand = "DELETE FROM UCGrouFamiHistDeta Where FamiHistID = " + famiHistID.ToString();
				dataLib.ExecuteNonQuery(trans,CommandType.Text, sqlCommand);

				trans.Commit();
				isSuccessful = true;
	
				return isSuccessful;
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
		}

		internal DataTable GetMasterKeyData(string orderByColumn)
		{
			try
			{
				DataTable keyTable  = null;
				// The sort column is sent as one quoted text, its quotes doubled. A null argument
				// throws on Trim.
				string sqlQuery = "'" + orderByColumn.Trim().Replace("'", "''") + "'";
				keyTable = dataLib.GetDataTable("EXEC spFamiHistGetKeyRows " + sqlQuery);
				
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
			int famiHistID = 0;

			try
			{
				if (keyParams != null)
				{
					famiHistID = Convert.ToInt32(keyParams.ToString());
				}

				masterDetailTable = dataLib.GetDataTable("EXEC spFamiHistGetRow " + famiHistID);
				// When no row matches, a new detached row with the result's columns is returned
				// instead of null; for key 12 with no record, its fields hold the column defaults.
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
			DataTable masterDetailTable = null;
			DataSet detailSet = new DataSet();
			int famiHistID = 0;

			try
			{
				if (keyParams != null)
					famiHistID = Convert.ToInt32(keyParams.ToString());

				masterDetailTable = dataLib.GetDataTable("Exec spFamiHistMembGet " + famiHistID.ToString());
				// The name memberTable must match the table that SaveMasterDetail looks up in the
				// set it is given.
				masterDetailTable.TableName = "memberTable";
				
				detailSet.Tables.Add(masterDetailTable);
				
				return detailSet;
			}
			catch 
			{
				throw;
			}
		}

		internal bool SaveMasterDetail(DataRow familyHistRow, DataSet familyHistData)
		{
			bool isSuccessful		= false;
			IDbTransaction	trans	= null;
			IDbConnection	conn	= null;
			string spName = "spFamilyHistSave";
			string sqlCommand = "";
			int famiHistID = 0;

			try
			{
				conn	= dataLib.GetConnection();
				trans	= conn.BeginTransaction();

				// An existing ID means an edit: the old record is deleted inside the transaction
				// and rewritten under the same ID. Without one, the next ID is MAX(FamiHistID)+1,
				// or 1 when the table is empty, so with IDs up to 7 the new record gets 8.
				if (familyHistRow["famiHistID"] != System.DBNull.Value)
				{
					famiHistID = Convert.ToInt32(familyHistRow["famiHistID"].ToString()) ;
					sqlCommand = "Execute spFamiHistDelete " + famiHistID.ToString();
					dataLib.ExecuteNonQuery(trans,CommandType.Text, sqlCommand);
				}
				else
					famiHistID = Convert.ToInt32(dataLib.ExecuteScalar(trans, CommandType.Text, "SELECT IIf( IsNull(MAX(FamiHistID)+1)=true,1, (Max(FamiHistID)+1)) AS FamiHistID FROM UCGrouFamiHist"  ));
					
				
				IDbDataParameter[] parameters = new IDbDataParameter[4];

				parameters[0] = new OleDbParameter("@MembID", OleDbType.Integer);
				parameters[0].Value = Convert.ToInt32(familyHistRow["MembID"].ToString());
				parameters[1] = new OleDbParameter("@FamiHistDate", OleDbType.DBDate);
				parameters[1].Value = familyHistRow["HistDate"];		
				parameters[2] = new OleDbParameter("@ModiBy", OleDbType.Integer);
				parameters[2].Value = familyHistRow["ModiBy"];
				parameters[3] = new OleDbParameter("@famiHistID", OleDbType.Integer);
				parameters[3].Value = famiHistID;

				dataLib.ExecuteNonQuery(trans,CommandType.StoredProcedure,spName, parameters);

				DataTable memberTable = familyHistData.Tables["memberTable"];

				// Member rows are written in the same transaction, so a failure there also undoes
				// the master save and the earlier delete.
				SaveMemberHistDetails(famiHistID, memberTable ,trans);

				trans.Commit();
				isSuccessful	= true;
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
		
		private void SaveMemberHistDetails(int famiHistID, DataTable memberTable, IDbTransaction trans)
		{
			string spName = "spFamiHistDetaSave";
			string sqlCommand = "";
			IDbDataParameter[] parameters = new IDbDataParameter[6];
			
			try
			{

				// All member rows for the ID are removed first, then each row not marked
				// RowStatus.Deleted is inserted again, so the stored rows end up matching the
				// DataTable. A null memberTable throws at the loop, after this delete, and the
				// caller's rollback restores the removed rows.
				sqlCommand = "DELETE FROM UCGrouFamiHistDeta Where FamiHistID = " + famiHistID.ToString();
				dataLib.ExecuteNonQuery(trans,CommandType.Text, sqlCommand);

				foreach( DataRow memberRow in memberTable.Rows )
				{
					if (Convert.ToSByte(memberRow["RowStatus"]) != Convert.ToByte(RowStatus.Deleted ))
					{
						parameters[0] = new OleDbParameter("@RelaCode", OleDbType.TinyInt);
						parameters[0].Value = Convert.ToInt16(memberRow["RelaCode"].ToString());
						parameters[1] = new OleDbParameter("@PresAge", OleDbType.TinyInt);
						parameters[1].Value = memberRow["PresAge"];		
						parameters[2] = new OleDbParameter("@Health", OleDbType.VarChar, 50);
						parameters[2].Value = memberRow["Health"];
						parameters[3] = new OleDbParameter("@DeatAge", OleDbType.TinyInt);
						parameters[3].Value = memberRow["DeatAge"];
						parameters[4] = new OleDbParameter("@DeatCase", OleDbType.VarChar, 20);
						parameters[4].Value = memberRow["DeatCase"];
						parameters[5] = new OleDbParameter("@famiHistID", OleDbType.Integer);
						parameters[5].Value = famiHistID;

						dataLib.ExecuteNonQuery(trans,CommandType.StoredProcedure,spName, parameters);
					}
				}
			}
			
			catch 
			{
				throw;
			}
		}


		#endregion


		
	}
}
