/*
 * Reads and writes product cash flow rules: a master record keyed by a rule id, plus a table of
 * detail rows. Each row carries a Source of "D" or "U", which picks between two sets of stored
 * procedures. The read and delete methods take a key string of the form "id|source", e.g. "12|U",
 * split on '|'. GetDetailData names its table "productCashFlowTable", the name SaveMasterDetail
 * looks up, so an edited DataSet can be passed back as is. SaveMasterDetail opens one transaction
 * and hands it to the private master and detail savers so their writes commit together.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// This AccessDAL class is for the Product Cash Flow UI
	/// </summary>
	internal class ProductCashFlow
	{

		#region Private variableSection

		/// <summary>
		/// Supplies connections, transactions and query execution; the parameterless constructor
		/// leaves it null, so instances need the DataLib constructor before any data method is
		/// called.
		/// </summary>
		private DataLib dataLibrary = null;

		#endregion

		#region defaultConstructor
		/// <summary>
		/// This is a default constructor
		/// </summary>
		public ProductCashFlow()
		{
		}
		#endregion

		#region Selected Constructor
		/// <summary>
		/// This is a parameterized Constructor
		/// </summary>
		internal ProductCashFlow(DataLib datalib)
		{
			this.dataLibrary = datalib;
		}
		#endregion

		#region Public methods
		#region GetMasterKeyData
		/// <summary>
		/// This function will return the master DataTable for specified selection criteria
		/// </summary>
		/// <param name="orderByColumn">Order by column or selection criteria</param>
		/// <returns>DataTable</returns>
		internal DataTable GetMasterKeyData(string orderByColumn)
		{
			System.Data.DataTable dtMaster=null;

			// Trims the value, doubles any embedded single quote and wraps it in quotes so it
			// forms one SQL string literal, e.g. " Prod'Name " becomes 'Prod''Name'. A null
			// argument throws here before any query runs.
			string strOrderByColumn = "'" + orderByColumn.Trim().Replace("'", "''") + "'";
	
			try
			{
				dtMaster = dataLibrary.GetDataTable("EXEC spCashFlowRuleGetKeyRows " + strOrderByColumn);
		
			}
			catch
			{
				// Rethrows the original exception with its stack trace; each data method below
				// uses the same pattern.
				throw;
			}
			return dtMaster;
		}
		#endregion GetMasterKeyData

		#region GetMasterRow
		/// <summary>
		/// This function will return the master record for specified key
		/// </summary>
		/// <param name="primaryKey">Key for selection criteria</param>
		/// <returns>DataRow</returns>
		internal DataRow GetMasterRow(object primaryKey)
		{
	
			System.Data.DataTable dtProductCashFlowRowData = null;
			System.Data.DataRow drProductCashFlowRow = null;
			string productCashFlowId = "0";
			string source = "D";
			// With no key the id defaults to "0" and the source to "D", so the default procedure
			// is asked for rule 0. A key without a '|' throws IndexOutOfRangeException on the
			// second part.
			if(primaryKey!=null)
			{
				productCashFlowId =Convert.ToString(primaryKey.ToString().Split('|').GetValue(0));
				source =primaryKey.ToString().Split('|').GetValue(1).ToString();
			}
			try
			{
				// Only "U" selects the user procedure; "D" and any other source read the default
				// rules.
				if(source=="U")
				{
					// The id passes through Convert.ToInt32 before being appended, so a
					// non-numeric id throws FormatException and only digits reach the SQL text.
					dtProductCashFlowRowData = dataLibrary.GetDataTable("EXEC spCashFlowRuleUserGetRow " + Convert.ToInt32(productCashFlowId));
					// When no row matches, a new detached row with the result's columns is
					// returned instead of null.
					drProductCashFlowRow = dtProductCashFlowRowData.Rows.Count >= 1 ? dtProductCashFlowRowData.Rows[0] : dtProductCashFlowRowData.NewRow();
				}
				else
				{
					dtProductCashFlowRowData = dataLibrary.GetDataTable("EXEC spCashFlowRuleGetRow " + Convert.ToInt32(productCashFlowId));
					drProductCashFlowRow = dtProductCashFlowRowData.Rows.Count >= 1 ? dtProductCashFlowRowData.Rows[0] : dtProductCashFlowRowData.NewRow();
				}
			}
			catch
			{
				throw;
			}
			return drProductCashFlowRow;
		}
		#endregion GetMasterRow

		#region GetDetailData
		/// <summary>
		/// This function will return the detail DataSet record for specified key
		/// </summary>
		/// <param name="primaryKey">Key for selection criteria</param>
		/// <returns>DataSet</returns>
		internal DataSet GetDetailData(object primaryKey)
		{
			System.Data.DataTable dtProductCashFlowdata = null;
			System.Data.DataSet dsProductCashFlow = new System.Data.DataSet();		
			string productCashFlowId = "0";
			string source = "D";
			if(primaryKey!=null)
			{
				productCashFlowId =primaryKey.ToString().Split('|').GetValue(0).ToString();
				source =primaryKey.ToString().Split('|').GetValue(1).ToString();
			}
			try
			{
				if(source=="U")
				{
					dtProductCashFlowdata = dataLibrary.GetDataTable("Exec spCashFlowRulesUserRows " + Convert.ToInt32(productCashFlowId));
				
				}
				else
				{
					dtProductCashFlowdata = dataLibrary.GetDataTable("Exec spCashFlowRulesRows " + Convert.ToInt32(productCashFlowId));
				}
				// SaveMasterDetail finds the detail rows by this exact table name, so changing it
				// here breaks saving.
				dtProductCashFlowdata.TableName="productCashFlowTable";
				dsProductCashFlow.Tables.Add(dtProductCashFlowdata);
			}
			catch
			{
				throw;
			}

			return dsProductCashFlow;
		}
		#endregion GetDetailData

		#region SaveMasterDetail
		/// <summary>
		/// This function will save the product cash flow master record and its detail record(s)
		/// </summary>
		/// <param name="ProductCashFlowRow">Product cash flow master record that needs to be saved</param>
		/// <param name="ProductCashFlowData">DataSet holding product cash flow detail information.</param>
		/// <returns>Bool</returns>
		internal bool SaveMasterDetail(System.Data.DataRow ProductCashFlowRow,System.Data.DataSet ProductCashFlowData)
		{
			bool retValue = false;
			int prodCashFlowId=0;
			IDbTransaction trans = null;
			IDbConnection conn = null;
			string stSource="";
			try
			{
				conn = dataLibrary.GetConnection();
				// One transaction covers the master save, the optional bulk delete and every
				// detail write. If any step throws, Commit is skipped and the finally block
				// disposes the uncommitted transaction.
				trans = conn.BeginTransaction();
				DataTable dtProductCashFlow=ProductCashFlowData.Tables["productCashFlowTable"];
				// Must run before the details are saved, because it returns the rule id, newly
				// generated for a new master, that each detail row is written against.
				prodCashFlowId=SaveProductCashFlowRuleMaster(ProductCashFlowRow,trans);
				System.Data.DataRow[] drSelectRows=dtProductCashFlow.Select("RowStatus = "+Convert.ToByte(RowStatus.Deleted));
				// Runs spCashFlowRulesUserDelete for the whole rule only when every detail row is
				// marked Deleted, there is at least one row, and the first row's Source is "D". An
				// empty table skips this, and a mix of deleted and kept rows is left entirely to
				// the per-row save.
				if(drSelectRows.Length>0 && drSelectRows.Length==dtProductCashFlow.Rows.Count)
				{
					stSource=Convert.ToString(dtProductCashFlow.Rows[0]["Source"]);
					if(stSource=="D")
						dataLibrary.ExecuteNonQuery(trans,CommandType.Text,"Exec spCashFlowRulesUserDelete " + prodCashFlowId);
				}
				SaveProductCashFlowRuleDetails(prodCashFlowId,dtProductCashFlow,trans);
				trans.Commit();
				retValue = true;
			}
			catch
			{
				throw;
			}
			finally
			{
				// trans is null if GetConnection or BeginTransaction threw, and that error goes on.
				if (trans != null)
					trans.Dispose();
			}
			return retValue;
		}
		#endregion SaveMasterDetail

		#region SaveProductCashFlowMaster
		/// <summary>
		/// This function will Save the ProductCashFlowMaster
		/// </summary>
		private int SaveProductCashFlowRuleMaster(DataRow masterRow,IDbTransaction trans)
		{
			// A DBNull, zero or negative PKCol means a new rule; a positive one is updated under
			// the same id. For example, PKCol 5 calls spCashFlowRuleMasterUpdate with id 5 and
			// returns 5.
			int cashFlowRuleId = (masterRow["PKCol"] == System.DBNull.Value ? 0 : Convert.ToInt32(masterRow["PKCol"]));
			string sql = "";
			IDbDataParameter[] parameters = new IDbDataParameter[3];
			try
			{
				if(cashFlowRuleId > 0)
				{
					sql = "spCashFlowRuleMasterUpdate";
				}
				else
				{
					// The new id is the largest CashFlowRuleId in SXProdCashFlowMast plus one, or
					// 1 when the table is empty and MAX is Null; e.g. a max of 7 gives 8. It is
					// read inside the caller's transaction.
					cashFlowRuleId = Convert.ToInt32(dataLibrary.ExecuteScalar(trans,CommandType.Text,"SELECT IIf(IsNull(MAX(CashFlowRuleId)+1), 1, (Max(CashFlowRuleId)+1)) FROM SXProdCashFlowMast"));
					sql = "spCashFlowRuleMasterSave";
				}
			
				// OleDb binds parameters by position, not by name, so this order must match the
				// order the stored procedures expect.
				parameters[0] = new OleDbParameter("@CashFlowRuleName",System.Data.OleDb.OleDbType.VarChar,100);
				parameters[1] = new System.Data.OleDb.OleDbParameter("@ProdId",System.Data.OleDb.OleDbType.Integer);
				parameters[2] = new System.Data.OleDb.OleDbParameter("@CashFlowRuleId",System.Data.OleDb.OleDbType.Integer);
			
				parameters[0].Value = masterRow["CashFlowRuleName"];
				parameters[1].Value = masterRow["ProdId"];
				parameters[2].Value = cashFlowRuleId;

				dataLibrary.ExecuteNonQuery(trans,CommandType.StoredProcedure,sql,parameters);
	
			}
			catch
			{
				throw;
			}
			finally
			{
				parameters = null;
			}
			return cashFlowRuleId;
		}
		#endregion

		#region SaveProductCashFlowDetail
		/// <summary>
		/// This function will Save the ProductCashFlowDetail for each row in the given datatable
		/// </summary>
		private void SaveProductCashFlowRuleDetails(int ruleID,DataTable productCashFlowData,IDbTransaction trans)
		{
			string sql="spCashFlowRuleSave";
			// The twenty parameters are created once and reused for every row, with only their
			// values changing. Their order must match the procedures' positional parameters.
			IDbDataParameter[] parameters = new IDbDataParameter[20];
			int cashFlowKey = 0;
			System.Data.DataRow[] drSelectRows;
			// Rows with RowStatus System are neither written nor deleted.
			drSelectRows = productCashFlowData.Select("RowStatus <> "+Convert.ToByte(RowStatus.System));
			try
			{
				parameters[0] = new System.Data.OleDb.OleDbParameter("@ProdID",System.Data.OleDb.OleDbType.Integer);
				parameters[1] = new System.Data.OleDb.OleDbParameter("@CashFlowFreq",System.Data.OleDb.OleDbType.TinyInt);
				parameters[2] = new System.Data.OleDb.OleDbParameter("@AmouReceFromYear",System.Data.OleDb.OleDbType.TinyInt);
				parameters[3] = new System.Data.OleDb.OleDbParameter("@AmouReceFromYearOf",System.Data.OleDb.OleDbType.TinyInt);
				parameters[4] = new System.Data.OleDb.OleDbParameter("@AmouReceUptoYear",System.Data.OleDb.OleDbType.TinyInt);
				parameters[5] = new System.Data.OleDb.OleDbParameter("@AmouReceUptoYearOf",System.Data.OleDb.OleDbType.TinyInt);
				parameters[6] = new System.Data.OleDb.OleDbParameter("@Intervals",System.Data.OleDb.OleDbType.TinyInt);
				parameters[7] = new System.Data.OleDb.OleDbParameter("@AmtExpePer",System.Data.OleDb.OleDbType.Single);
				parameters[8] = new System.Data.OleDb.OleDbParameter("@AmtExpePerof",System.Data.OleDb.OleDbType.Integer);
				parameters[9] = new System.Data.OleDb.OleDbParameter("@IsComp",System.Data.OleDb.OleDbType.Boolean);
				parameters[10] = new System.Data.OleDb.OleDbParameter("@CashFlowType",System.Data.OleDb.OleDbType.Char,1);
				parameters[11] = new System.Data.OleDb.OleDbParameter("@FromTerm",System.Data.OleDb.OleDbType.TinyInt);
				parameters[12] = new System.Data.OleDb.OleDbParameter("@ToTerm",System.Data.OleDb.OleDbType.TinyInt);
				parameters[13] = new System.Data.OleDb.OleDbParameter("@CashFlowDesc",System.Data.OleDb.OleDbType.VarChar,25);
				parameters[14] = new System.Data.OleDb.OleDbParameter("@Remarks",System.Data.OleDb.OleDbType.VarChar,255);
				parameters[15] = new System.Data.OleDb.OleDbParameter("@ModiBy",System.Data.OleDb.OleDbType.Integer);
				parameters[16] = new System.Data.OleDb.OleDbParameter("@Source",System.Data.OleDb.OleDbType.VarChar);
				parameters[17] = new System.Data.OleDb.OleDbParameter("@IsDefa",System.Data.OleDb.OleDbType.Boolean);
				parameters[18] = new System.Data.OleDb.OleDbParameter("@CashFlowKey",System.Data.OleDb.OleDbType.Integer);
				parameters[19] = new System.Data.OleDb.OleDbParameter("@CashFlowRuleId",System.Data.OleDb.OleDbType.Integer);

				foreach(DataRow rule in drSelectRows)
				{
					// Rows whose RowStatus is OtherSource go to the delete branch below; every
					// other selected row is written.
					if(Convert.ToSByte(rule["RowStatus"]) != Convert.ToByte(RowStatus.OtherSource))
					{
                        // A missing or zero CashFlowKey means a new detail row. Source "D" takes a
                        // new key for UXProdCashFlowMast and inserts with spCashFlowRuleSave,
                        // while "U" takes one for UXProdCashFlowUser and inserts with
                        // spCashFlowRuleUserSave; both keys are fetched within the transaction.
                        if (rule["CashFlowKey"] == System.DBNull.Value || Convert.ToInt32(rule["CashFlowKey"]) == 0)
						{
							CommonLib commonLib = new CommonLib(dataLibrary);
							if(rule["Source"].ToString()=="D")
							{
								cashFlowKey = commonLib.GetMasterNewID("UXProdCashFlowMast","CashFlowKey",trans);
								sql="spCashFlowRuleSave";
							}
							else if(rule["Source"].ToString()=="U")
							{
								cashFlowKey = commonLib.GetMasterNewID("UXProdCashFlowUser","CashFlowKey",trans);
								sql="spCashFlowRuleUserSave";
							}
						}
						else
						{
							// An existing key is kept, and Source picks the default or user update
							// procedure.
							if(rule["Source"].ToString()=="D")
							{
								cashFlowKey =Convert.ToInt32(rule["CashFlowKey"]);
								sql = "spCashFlowRuleUpdate";
							}
							else if(rule["Source"].ToString()=="U")
							{
								cashFlowKey =Convert.ToInt32(rule["CashFlowKey"]);
								sql = "spCashFlowRuleUserUpdate";
							}
						}
						
						parameters[0].Value  = rule["ProdId"];
						parameters[1].Value  = rule["CashFlowFreq"];
						parameters[2].Value  = rule["AmouReceFromYear"];
						parameters[3].Value  = rule["AmouReceFromYearOf"];
						// Only this field is converted explicitly, so a DBNull or a value outside
						// 0 to 255 throws here and the whole save is left uncommitted.
						parameters[4].Value  = Convert.ToByte(rule["AmouReceUptoYear"]);
						parameters[5].Value  = rule["AmouReceUptoYearOf"];
						parameters[6].Value  = rule["Intervals"];
						parameters[7].Value  = rule["AmtExpePer"];
						parameters[8].Value  = rule["AmtExpePerof"];
						parameters[9].Value  = rule["IsComp"];
						parameters[10].Value = rule["CashFlowType"];
						parameters[11].Value = rule["FromTerm"];
						parameters[12].Value = rule["ToTerm"];
						parameters[13].Value = rule["CashFlowDesc"];
						parameters[14].Value = rule["Remarks"];
						parameters[15].Value = rule["ModiBy"];
						parameters[16].Value = rule["Source"];
						parameters[17].Value = rule["IsDefa"];
						parameters[18].Value = cashFlowKey;
						parameters[19].Value = ruleID;
						this.dataLibrary.ExecuteNonQuery(trans,CommandType.StoredProcedure,sql,parameters);
					}
					else
					{
                        // A row with no key or key 0 is skipped; otherwise Source picks the
                        // default or user delete procedure.
                        if (rule["CashFlowKey"] != System.DBNull.Value && Convert.ToInt32(rule["CashFlowKey"]) != 0)
						{
							if(rule["Source"].ToString()=="D")
							{
								this.dataLibrary.ExecuteNonQuery(trans,CommandType.Text,"Exec spCashFlowDelete " + Convert.ToInt32(rule["CashFlowKey"]));
							}
							else if(rule["Source"].ToString()=="U")
							{
								this.dataLibrary.ExecuteNonQuery(trans,CommandType.Text,"Exec spCashFlowUserDelete " + Convert.ToInt32(rule["CashFlowKey"]));
							}
						}
					}
				}
				// Runs after the loop even when no rows were written, stamping the rule's rows in
				// UXProdCashFlowMast with action 'U' and the current time.
				dataLibrary.ExecuteNonQuery(trans,CommandType.Text,"UPDATE UXProdCashFlowMast SET UpdaActi = 'U', ActiDateTime = Now() WHERE CashFlowRuleId = " + ruleID);
			}
			catch
			{
				throw;
			}
		}
		#endregion

		#region DeleteMasterDetail
		/// <summary>
		/// This function will delete the master and detail record(s) for specified key
		/// </summary>
		/// <param name="primaryKey">Key for selection criteria for delete records</param>
		/// <returns>Bool</returns>
		internal bool DeleteMasterDetail(object primaryKey)
		{
			bool retValue = false;
			// Unlike the read methods, this has no default for a null key, so ToString throws; a
			// key without '|' throws IndexOutOfRangeException.
			string productCashFlowId = primaryKey.ToString().Split('|').GetValue(0).ToString();
			string source = primaryKey.ToString().Split('|').GetValue(1).ToString();
			
			try
			{
				// A source other than "D" or "U" deletes nothing and returns false. These deletes
				// run without a transaction.
				if(source=="D")
				{
					this.dataLibrary.ExecuteNonQuery(CommandType.Text,"Exec spCashFlowRulesDelete " + Convert.ToInt32(productCashFlowId));
					retValue = true;	
				}
				else if(source=="U")
				{
					this.dataLibrary.ExecuteNonQuery(CommandType.Text,"Exec spCashFlowRulesUserDelete " + Convert.ToInt32(productCashFlowId));
					retValue = true;	
				}
			}
			catch
			{
				throw;
			}
			return retValue;
		}
		#endregion DeleteMasterDetail

		#endregion Public methods		

		
	}
}
