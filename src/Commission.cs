/*
 * Reads and writes commission rate masters and their detail bands through the DataLib held by the
 * instance, then recomputes commission receivables for the policies a master covers.
 * SaveMasterDetail and DeleteMasterDetail each start one transaction on a connection from DataLib
 * and pass it down through every write. The master is saved or deleted, the detail rows are
 * replaced, ResetEndDate rechains the end dates of masters with the same band values, and
 * VerifyCommissionReceivable rewrites UXCommReceivable rows. Any exception rolls that transaction
 * back and is rethrown, and commit happens only after every step has run. The read methods run
 * stored procedures without a transaction and return tables or a row for display and editing.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;

using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.BusinessLogic.VMGold.MI;


namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    /// <summary>
    /// The only state is the DataLib; the parameterless constructor leaves it null, so every data
    /// method needs an instance built with the DataLib constructor.
    /// </summary>
    internal class Commission
    {
        DataLib dataLibrary = null;
        #region Constructors
        public Commission()
        {
        }

        internal Commission(DataLib datalib)
        {
            dataLibrary = datalib;
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Passes the column name to spCommissionGetKeyRows as one quoted string literal, doubling
        /// any single quote inside it; for example O'Rank becomes 'O''Rank'. A null orderByColumn
        /// throws on Trim before any query runs.
        /// </summary>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable dtMasterKeyData = null;
            string strOrderByColumn = "'" + orderByColumn.Trim().Replace("'", "''") + "'";
            try
            {
                dtMasterKeyData = dataLibrary.GetDataTable("EXEC spCommissionGetKeyRows " + strOrderByColumn);
            }
            catch (System.Data.OleDb.OleDbException)
            {
                // Both catch blocks rethrow unchanged, so the caller receives the original
                // exception and stack.
                throw;
            }
            catch (System.Exception)
            {
                throw;
            }


            return dtMasterKeyData;

        }

        /// <summary>
        /// commissionID goes through Convert.ToInt32, so it must be numeric: a null becomes 0 and a
        /// non-numeric string throws FormatException. When no row comes back, a fresh row with the
        /// result's schema is returned instead of null, so callers can fill it in as a new master.
        /// </summary>
        internal DataRow GetMasterRow(object commissionID)
        {
            DataTable dtMaster = null;
            DataRow drMaster = null;
            try
            {
                dtMaster = dataLibrary.GetDataTable("EXEC spCommissionGetRow " + Convert.ToInt32(commissionID));
                // NewRow does not add the row to dtMaster; it stays detached, and its CommID is
                // DBNull unless the schema gives a default, which SaveCommissionMaster reads as a
                // new master.
                drMaster = dtMaster.Rows.Count >= 1 ? dtMaster.Rows[0] : dtMaster.NewRow();

            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch (System.Exception)
            {
                throw;
            }
            return drMaster;

        }

        /// <summary>
        /// Wraps the detail rows in a new DataSet under the name CommissionTable, the shape
        /// SaveMasterDetail expects back when saving.
        /// </summary>
        internal DataSet GetDetailData(object commissionID)
        {

            DataTable dtCommissionTable = null;
            DataSet dsCommissionData = new DataSet();
            
            try
            {

                dtCommissionTable = dataLibrary.GetDataTable("Exec spCommissionGetDetailRows " + Convert.ToInt32(commissionID));
                // SaveMasterDetail looks this table up as commissionTable; the DataSet table
                // lookup falls back to a case-insensitive match when only one table fits, so the
                // differing case still finds it.
                dtCommissionTable.TableName="CommissionTable";
                dsCommissionData.Tables.Add(dtCommissionTable);

            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch (System.Exception)
            {
                throw;
            }
            return dsCommissionData;
            
        }

        /// <summary>
        /// The master is saved first because a new master only receives its CommID there, and the
        /// detail rows and the end-date lookup both need that id. Returns true only after commit;
        /// on any failure it rolls back and rethrows rather than returning false.
        /// </summary>
        internal bool SaveMasterDetail(DataRow CommissionRow, DataSet CommissionData)
        {
            bool isSaved = false;
            int commissionID=0;
            IDbTransaction trans = null;
            IDbConnection conn = null;


            try
            {
                conn = dataLibrary.GetConnection();
                trans = conn.BeginTransaction();

                commissionID = SaveCommissionMaster(CommissionRow,trans);
                DataTable commissionDetails=CommissionData.Tables["commissionTable"];
                SaveCommissionDetail(commissionID,commissionDetails,trans);
                // OLE DB binds the ? placeholder by position, so the parameter name is only a
                // label.
                IDbDataParameter commIDParam = new System.Data.OleDb.OleDbParameter("@CommID", System.Data.OleDb.OleDbType.Integer);
                commIDParam.Value = commissionID;
                // EndDate is read back after the master save because ResetEndDate may have closed
                // this master one day before a later master's wefDate; VerifyCommissionReceivable
                // then uses wefDate to this EndDate as its commission-date window.
                CommissionRow["EndDate"] = dataLibrary.ExecuteScalar(trans, CommandType.Text, "SELECT EndDate FROM UXCommRateMast WHERE CommID = ?", commIDParam);
                // Action "A" recalculates with the rates in commissionDetails; as a side effect,
                // blank policy-year bounds in that table are filled in.
                VerifyCommissionReceivable(CommissionRow, commissionDetails, "A", trans);

                        
                trans.Commit();
                isSaved= true;


            }
            catch
            {
                // Rollback runs only when BeginTransaction succeeded; the original exception is
                // rethrown after it.
                if (trans != null) trans.Rollback();
                throw;
            }
            finally
            {
                if (trans != null) trans.Dispose();
            }

            return isSaved;

        }

        /// <summary>
        /// A DBNull CommID marks a new master: spCommissionSaveMast runs with CommID 0 and the
        /// open-ended far-future end date, and the real id is fetched afterwards. Otherwise
        /// spCommissionUpdateMast runs with the row's own CommID and EndDate. Before the master
        /// write, every stored detail of this CommID is deleted, so SaveCommissionDetail must
        /// re-insert all bands that are kept.
        /// </summary>
        private int SaveCommissionMaster(DataRow CommissionRow,IDbTransaction trans)
        {
            DateTime endDate;
            string procedureName = "";

            int commissionID = 0;
            IDbDataParameter[] paramArray = null;

            try
            {
                if (CommissionRow["CommID"] != System.DBNull.Value)
                {
                    procedureName = "spCommissionUpdateMast";
                    commissionID = Convert.ToInt32(CommissionRow["CommID"]);
                    // For an update EndDate must hold a date; DBNull makes Convert.ToDateTime
                    // throw InvalidCastException and the whole save rolls back.
                    endDate = Convert.ToDateTime(CommissionRow["EndDate"]);
                   
                }
                else
                {
                    procedureName = "spCommissionSaveMast";
                    commissionID = 0;
                    // New masters start open-ended; ResetEndDate then closes them if another
                    // master with the same bands has a later wefDate.
                    endDate = new DateTime(2099, 12, 31);
                   
                }

                //intialize each member in paramArray with an Array of each parameter objects
                paramArray = new IDbDataParameter[19];
                // OLE DB binds stored-procedure parameters by position, not by name, so this index
                // order must stay the order the procedure declares.
                paramArray[0] = new System.Data.OleDb.OleDbParameter("@ProdID", System.Data.OleDb.OleDbType.Integer);
                paramArray[1] = new System.Data.OleDb.OleDbParameter("@InsuID", System.Data.OleDb.OleDbType.Integer);
                paramArray[2] = new System.Data.OleDb.OleDbParameter("@wefDate", System.Data.OleDb.OleDbType.Date);
                paramArray[3] = new System.Data.OleDb.OleDbParameter("@endDate", System.Data.OleDb.OleDbType.Date);
                paramArray[4] = new System.Data.OleDb.OleDbParameter("@TermFrom", System.Data.OleDb.OleDbType.SmallInt);
                paramArray[5] = new System.Data.OleDb.OleDbParameter("@TermTo", System.Data.OleDb.OleDbType.SmallInt);
                paramArray[6] = new System.Data.OleDb.OleDbParameter("@PPTFrom", System.Data.OleDb.OleDbType.SmallInt);
                paramArray[7] = new System.Data.OleDb.OleDbParameter("@PPTTo", System.Data.OleDb.OleDbType.SmallInt);
                paramArray[8] = new System.Data.OleDb.OleDbParameter("@SumFrom", System.Data.OleDb.OleDbType.BigInt);
                paramArray[9] = new System.Data.OleDb.OleDbParameter("@SumTo", System.Data.OleDb.OleDbType.BigInt);
                paramArray[10] = new System.Data.OleDb.OleDbParameter("@AnnPremFrom", System.Data.OleDb.OleDbType.BigInt);
                paramArray[11] = new System.Data.OleDb.OleDbParameter("@AnnPremTo", System.Data.OleDb.OleDbType.BigInt);
                paramArray[12] = new System.Data.OleDb.OleDbParameter("@AgeFrom", System.Data.OleDb.OleDbType.BigInt);
                paramArray[13] = new System.Data.OleDb.OleDbParameter("@AgeTo", System.Data.OleDb.OleDbType.BigInt);
                // The payment-mode value can hold several modes joined by '|', which
                // GetRateApplicablePolicies splits into an IN list.
                paramArray[14] = new System.Data.OleDb.OleDbParameter("@PaymMode", System.Data.OleDb.OleDbType.Char, 15);
                paramArray[15] = new System.Data.OleDb.OleDbParameter("@BonuCommRate", System.Data.OleDb.OleDbType.Single);
                paramArray[16] = new System.Data.OleDb.OleDbParameter("@TopUpRate", System.Data.OleDb.OleDbType.Single);
                paramArray[17] = new System.Data.OleDb.OleDbParameter("@ModiBy", System.Data.OleDb.OleDbType.Integer);
                paramArray[18] = new System.Data.OleDb.OleDbParameter("@CommID", System.Data.OleDb.OleDbType.Integer);

                // assign values to parameters
                paramArray[0].Value = CommissionRow["ProdID"];
                paramArray[1].Value = CommissionRow["InsuID"];
                paramArray[2].Value = CommissionRow["wefDate"];
                paramArray[3].Value = endDate;
                paramArray[4].Value = CommissionRow["TermFrom"];
                paramArray[5].Value = CommissionRow["TermTo"];
                paramArray[6].Value = CommissionRow["PPTFrom"];
                paramArray[7].Value = CommissionRow["PPTTo"];
                paramArray[8].Value = CommissionRow["SumFrom"];
                paramArray[9].Value = CommissionRow["SumTo"];
                // Row columns AnnuPremFrom and AnnuPremTo feed parameters labelled AnnPremFrom and
                // AnnPremTo; only the position matters.
                paramArray[10].Value = CommissionRow["AnnuPremFrom"];
                paramArray[11].Value = CommissionRow["AnnuPremTo"];
                paramArray[12].Value = CommissionRow["AgeFrom"];
                paramArray[13].Value = CommissionRow["AgeTo"];
                paramArray[14].Value = CommissionRow["PaymMode"];
                paramArray[15].Value = CommissionRow["BonuCommRate"];
                paramArray[16].Value = CommissionRow["TopUpRate"];
                paramArray[17].Value = CommissionRow["ModiBy"];
                // Still 0 for a new master here; the detail delete above therefore ran with 0 as
                // well.
                paramArray[18].Value = commissionID;

                //delete the previously saved details
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "EXECUTE spCommissionDetailDelete " + commissionID);
                //Save Master
                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, procedureName, paramArray);
                //Reset the EndDate of older Masters
                ResetEndDate(trans, CommissionRow);
                // get the new Commission PK for a new master
                if (commissionID == 0)
                {
                    // Fetches the id for the new master through CommonLib on the same transaction,
                    // after the insert and the end-date reset; the detail rows saved next are
                    // keyed by this value.
                    CommonLib commonLib = new CommonLib(dataLibrary);
                    commissionID = commonLib.GetNewID(trans);
                }
                //end of get Commission PK

            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                paramArray = null;
            }
            return commissionID;
            
        }

        /// <summary>
        /// Finds every master with the same ProdID and the same ten band values as CommissionRow,
        /// sorts them by wefDate newest first and rewrites their end dates as a chain. With
        /// wefDates D3 later than D2 later than D1, D3 gets the far-future end, D2 ends the day
        /// before D3 and D1 ends the day before D2. InsuID and PaymMode are not part of the match.
        /// </summary>
        private void ResetEndDate(IDbTransaction trans,DataRow CommissionRow)
        {
            DataTable dtAllSimilarMasters = new DataTable();
            StringBuilder sb = new StringBuilder();
            StringBuilder sbWhere = new StringBuilder();
            try
            {
                #region "Build Statement to Query Matching Commission Masters"
                // Values are appended with their default string form; a DBNull bound is matched
                // only by IsNull, because an equality test never matches NULL.
                if (CommissionRow["TermFrom"] != System.DBNull.Value)
                {
                    sbWhere.Append(" And TermFrom = " + CommissionRow["TermFrom"]);
                }
                else
                {
                    sbWhere.Append(" And IsNull(TermFrom)");
                }

                if (CommissionRow["TermTo"] != System.DBNull.Value)
                {
                    sbWhere.Append(" And TermTo = " + CommissionRow["TermTo"]);
                }
                else
                {
                    sbWhere.Append(" And IsNull(TermTo)");
                }

                if (CommissionRow["PPTFrom"] != System.DBNull.Value)
                {
                    sbWhere.Append(" And PPTFrom = " + CommissionRow["PPTFrom"]);
                }
                else
                {
                    sbWhere.Append(" And IsNull(PPTFrom)");
                }

                if (CommissionRow["PPTTo"] != System.DBNull.Value)
                {
                    sbWhere.Append(" And PPTTo = " + CommissionRow["PPTTo"]);
                }
                else
                {
                    sbWhere.Append(" And IsNull(PPTTo)");
                }

                if (CommissionRow["SumFrom"] != System.DBNull.Value)
                {
                    sbWhere.Append(" And SumFrom = " + CommissionRow["SumFrom"]);
                }
                else
                {
                    sbWhere.Append(" And IsNull(SumFrom)");
                }

                if (CommissionRow["SumTo"] != System.DBNull.Value)
                {
                    sbWhere.Append(" And SumTo = " + CommissionRow["SumTo"]);
                }
                else
                {
                    sbWhere.Append(" And IsNull(SumTo)");
                }

                if (CommissionRow["AnnuPremFrom"] != System.DBNull.Value)
                {
                    sbWhere.Append(" And AnnuPremFrom = " + CommissionRow["AnnuPremFrom"]);
                }
                else
                {
                    sbWhere.Append(" And IsNull(AnnuPremFrom)");
                }

                if (CommissionRow["AnnuPremTo"] != System.DBNull.Value)
                {
                    sbWhere.Append(" And AnnuPremTo = " + CommissionRow["AnnuPremTo"]);
                }
                else
                {
                    sbWhere.Append(" And IsNull(AnnuPremTo)");
                }

                if (CommissionRow["AgeFrom"] != System.DBNull.Value)
                {
                    sbWhere.Append(" And AgeFrom = " + CommissionRow["AgeFrom"]);
                }
                else
                {
                    sbWhere.Append(" And IsNull(AgeFrom)");
                }

                if (CommissionRow["AgeTo"] != System.DBNull.Value)
                {
                    sbWhere.Append(" And AgeTo = " + CommissionRow["AgeTo"]);
                }
                else
                {
                    sbWhere.Append(" And IsNull(AgeTo)");
                }
                // ProdID is always part of the filter, so masters of other products are never
                // touched.
                sb.Append("Select CommID,ProdId,wefDate,EndDate From UXcommRateMast Where ProdID ="+Convert.ToString(CommissionRow["ProdID"]));
                sb.Append(sbWhere.ToString());
                sb.Append(" order by wefDate Desc");
                #endregion
                // Runs inside the caller's transaction, so it sees the master just inserted or
                // updated, and no longer sees one just deleted.
                dtAllSimilarMasters = dataLibrary.GetDataTable(trans, sb.ToString());
                if (dtAllSimilarMasters.Rows.Count > 0)
                {
                    // wefDate carries the newer row's start into the next iteration, where it sets
                    // the older row's end.
                    DateTime wefDate = DateTime.Today;
                    DateTime endDate = DateTime.Today;
                    int intCommId = 0;
                    for (int i = 0; i < dtAllSimilarMasters.Rows.Count; i++)
                    {
                        intCommId = Convert.ToInt32(dtAllSimilarMasters.Rows[i]["CommID"]);
                        if (i == 0)
                        {
                            // The newest matching master is always reopened, even if it held an
                            // earlier end date.
                            endDate = new DateTime(2099, 12, 31);
                            wefDate = Convert.ToDateTime(dtAllSimilarMasters.Rows[i]["wefDate"]);
                        }
                        else
                        {
                            // Example: if the newer master starts on the 10th of a month, this
                            // older one ends on the 9th, so the two ranges touch without
                            // overlapping.
                            endDate = wefDate.AddDays(-1);
                            wefDate = Convert.ToDateTime(dtAllSimilarMasters.Rows[i]["wefDate"]);
                        }
                        // only update if endDate does not want to be Changed
                        dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "Update UXCommRateMast Set endDate=#" +
                                endDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "# Where CommID= " + intCommId);
                    }//End For

                }

            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch (System.Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Inserts one row per kept band through spCommissionSaveDeta, reusing the same four
        /// parameter objects and only changing their values. Rows whose RowStatus equals RowDeleted
        /// are skipped, and since every stored detail of this master was already deleted, skipping
        /// a row is what removes it. RowStatus must be filled on every row, because DBNull makes
        /// Convert.ToSByte throw InvalidCastException.
        /// </summary>
        private void SaveCommissionDetail(int commissionID,DataTable commissionData,IDbTransaction trans)
        {
           
            string procedureName = "spCommissionSaveDeta";
            
            IDbDataParameter[] paramArray =new IDbDataParameter[4];
            try
            {
                // Positional like the master parameters, with @CommID last.
                paramArray[0] = new System.Data.OleDb.OleDbParameter("@PoliYearFrom", System.Data.OleDb.OleDbType.TinyInt);
                paramArray[1] = new System.Data.OleDb.OleDbParameter("@PoliYearTo", System.Data.OleDb.OleDbType.TinyInt);
                paramArray[2] = new System.Data.OleDb.OleDbParameter("@CommRate", System.Data.OleDb.OleDbType.Single);
                paramArray[3] = new System.Data.OleDb.OleDbParameter("@CommID", System.Data.OleDb.OleDbType.Integer);

                foreach (DataRow commissionDetailRow in commissionData.Rows)
                {
                    // Save detail only if row is not deleted.

                    if (Convert.ToSByte(commissionDetailRow["RowStatus"]) != Convert.ToByte(RowStatus.RowDeleted))
                    {
                        // A blank PoliYearFrom is stored as 1 and a blank PoliYearTo as 100, the
                        // same defaults VerifyCommissionReceivable fills in before its range
                        // match.
                        paramArray[0].Value = commissionDetailRow["PoliYearFrom"] == System.DBNull.Value ? (object)1 : commissionDetailRow["PoliYearFrom"];
                        paramArray[1].Value = commissionDetailRow["PoliYearTo"] == System.DBNull.Value ? (object)100 : commissionDetailRow["PoliYearTo"];
                        paramArray[2].Value = commissionDetailRow["CommRate"];
                        paramArray[3].Value = commissionID;

                        dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, procedureName, paramArray);
                    }

                }
            }
           
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                paramArray = null;
            }
            return;
        }

        /// <summary>
        /// The master row is read before it is deleted because ResetEndDate and
        /// VerifyCommissionReceivable still need its band values, wefDate and EndDate. After the
        /// delete, ResetEndDate rechains the remaining masters with the same bands, and the "D"
        /// pass recalculates the receivables of the policies that master covered.
        /// </summary>
        internal bool DeleteMasterDetail(object commissionID)
        {
            IDbTransaction trans = null;
            IDbConnection conn = null;
            bool isDeleted = false;
            DataRow drMaster = null;
            try
            {
                conn = dataLibrary.GetConnection();
                // This read runs before BeginTransaction, so it does not take part in the
                // transaction.
                drMaster = GetMasterRow(commissionID);
                trans = conn.BeginTransaction();
                
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "EXECUTE spCommissionDetailDelete " + Convert.ToInt32(commissionID));
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "EXECUTE spCommissionMasterDelete " + Convert.ToInt32(commissionID));
                ResetEndDate(trans, drMaster);
                // No details table is passed; the "D" branch takes its rates from CalculatorBL
                // instead.
                VerifyCommissionReceivable(drMaster, null, "D", trans);
                trans.Commit();
                isDeleted = true;


            }
            catch
            {
                if (trans != null) trans.Rollback();
                throw;
            }
            finally
            {
                if (trans != null) trans.Dispose();
                
            }

            return isDeleted;

        }
        #endregion Public methods

        #region Private methods
        #region Commission Receivable

        /// <summary>
        /// For each policy row that the master's criteria select, recomputes CommReceivable as
        /// Premium times a percentage rate and writes it for that PremDepoKey and PoliYear. For any
        /// action other than "D", TranType "T" uses the master's TopUpRate and every other TranType
        /// uses the CommRate of the detail band covering the policy year. For "D", the rate comes
        /// from CalculatorBL, and detailsTable is not read.
        /// </summary>
        private void VerifyCommissionReceivable(DataRow masterRow, DataTable detailsTable, string actionType, IDbTransaction trans)
        {
            StringBuilder query = new StringBuilder();
            DataRow[] drDetails;
            DataTable dtApplicablePolicies;
            double calcCommission = 0;
            double commRate = 0;
            bool isTolerable;
            CalculatorBL calcBL = null;
            try
            {

                dtApplicablePolicies = GetRateApplicablePolicies(masterRow, trans);

                if (actionType != "D")
                {
                    foreach (DataRow drDetail in detailsTable.Rows)
                    {
                        // Fills blank bounds in the caller's table so the range Select below can
                        // compare them; 1 and 100 match the values SaveCommissionDetail stored.
                        if (drDetail["PoliYearFrom"] == System.DBNull.Value)
                            drDetail["PoliYearFrom"] = 1;
                        if (drDetail["PoliYearTo"] == System.DBNull.Value)
                            drDetail["PoliYearTo"] = 100;
                    }

                    foreach (DataRow drCommApplPolicy in dtApplicablePolicies.Rows)
                    {
                        if (Convert.ToString(drCommApplPolicy["TranType"]) == "T")
                        {
                            // Example: Premium 5000 with TopUpRate 2 gives 5000 × 0.02 = 100.
                            calcCommission = Convert.ToDouble(drCommApplPolicy["Premium"]) * (Convert.ToDouble(masterRow["TopUpRate"]) / 100);
                        }
                        else
                        {
                            // Bands marked RowDeleted were not saved and are passed over. A policy
                            // year that no other detail range covers leaves drDetails empty.
                            // drDetails[0] then throws and the whole save is rolled back.
                            drDetails = detailsTable.Select("PoliYearFrom<=" + drCommApplPolicy["PoliYear"] + " AND PoliYearTo>=" + drCommApplPolicy["PoliYear"]
                                + " AND RowStatus <> " + Convert.ToByte(RowStatus.RowDeleted));
                            // If several bands cover the year, the first row Select returns
                            // supplies the rate; for example Premium 2000 at CommRate 5 gives 100.
                            calcCommission = Convert.ToDouble(drCommApplPolicy["Premium"]) * (Convert.ToDouble(drDetails[0]["CommRate"]) / 100);
                        }

                        // Check if difference b/n commission received (if any) and receivable is within tolerance limit                        
                        // if it exceeds the limit the receivable is also marked as not reconciled.
                        isTolerable = IsCommissionTolerable(calcCommission, Convert.ToDouble(drCommApplPolicy["CommReceived"]), Convert.ToDouble(drCommApplPolicy["CommToleAmou"]),
                                                            Convert.ToBoolean(drCommApplPolicy["IsPlusTole"]), Convert.ToBoolean(drCommApplPolicy["IsMinuTole"]));

                        // Within tolerance only the amount changes; outside it IsReco is also set
                        // to false. Nothing in this method sets IsReco back to true.
                        if (isTolerable)
                        {
                            // InvariantCulture keeps a period as the decimal separator whatever
                            // the server's locale.
                            query.Append("UPDATE UXCommReceivable SET CommReceivable=" + calcCommission.ToString(CultureInfo.InvariantCulture));
                            query.Append(" WHERE PremDepoKey=" + drCommApplPolicy["PremDepoKey"] + " AND PoliYear = " + drCommApplPolicy["PoliYear"]);
                        }
                        else
                        {
                            query.Append("UPDATE UXCommReceivable SET CommReceivable=" + calcCommission.ToString(CultureInfo.InvariantCulture) + ",IsReco=false");
                            query.Append(" WHERE PremDepoKey=" + drCommApplPolicy["PremDepoKey"] + " AND PoliYear = " + drCommApplPolicy["PoliYear"]);
                        }

                        //Update CommReceivable
                        dataLibrary.ExecuteNonQuery(trans, CommandType.Text, query.ToString());
                        // Clears the builder for the next policy; without it each statement would
                        // be appended to the one before.
                        query.Length = 0;
                    }
                }
                else
                {
                    // The calculator is built once per call and reused for every policy row.
                    if (calcBL == null)
                        calcBL = new CalculatorBL(dataLibrary);
                    foreach (DataRow drCommApplPolicy in dtApplicablePolicies.Rows)
                    {
                        // The whole policy row and its TranType go to CalculatorBL, which returns
                        // the percentage used below.
                        commRate = calcBL.GetCommissionRate(drCommApplPolicy, drCommApplPolicy["TranType"].ToString());
                        calcCommission = Convert.ToDouble(drCommApplPolicy["Premium"]) * (commRate / 100);

                        // Check if difference b/n commission received (if any) and receivable is within tolerance limit                        
                        // if it exceeds the limit the receivable is also marked as not reconciled.
                        isTolerable = IsCommissionTolerable(calcCommission, Convert.ToDouble(drCommApplPolicy["CommReceived"]), Convert.ToDouble(drCommApplPolicy["CommToleAmou"]),
                                                            Convert.ToBoolean(drCommApplPolicy["IsPlusTole"]), Convert.ToBoolean(drCommApplPolicy["IsMinuTole"]));

                        if (isTolerable)
                        {
                            query.Append("UPDATE UXCommReceivable SET CommReceivable="+calcCommission.ToString(CultureInfo.InvariantCulture));
                            query.Append(" WHERE PremDepoKey=" + drCommApplPolicy["PremDepoKey"] + " AND PoliYear = " + drCommApplPolicy["PoliYear"]);
                        }
                        else
                        {
                            query.Append("UPDATE UXCommReceivable SET CommReceivable=" + calcCommission.ToString(CultureInfo.InvariantCulture)+",IsReco=false");
                            query.Append(" WHERE PremDepoKey=" + drCommApplPolicy["PremDepoKey"] + " AND PoliYear = " + drCommApplPolicy["PoliYear"]);
                        }

                        //Update CommReceivable
                        dataLibrary.ExecuteNonQuery(trans, CommandType.Text, query.ToString());
                        query.Length = 0;

                    }                    
                }

            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                query = null;
            }
        }

        /// <summary>
        /// Builds an Access-style SQL query that joins the listed tables and returns the policy
        /// rows this master's criteria apply to. Missing CommReceived and CommToleAmou come back as
        /// 0, and when no tolerance row exists both tolerance flags come back true. Filters by
        /// product, by CommDate between wefDate and EndDate inclusive, and by each band bound that
        /// is not DBNull; a DBNull bound leaves that side open.
        /// </summary>
        private DataTable GetRateApplicablePolicies(DataRow masterRow, IDbTransaction trans)
        {
            StringBuilder query = new StringBuilder();
            string strPaymentMode = "";

            try
            {
                //get PaymModeQuery
                if (masterRow["PaymMode"].ToString() != "")
                {
                    // Quotes are doubled first, then each '|' splits the value into separate
                    // literals; for example A|B becomes 'A','B' for the IN list below.
                    strPaymentMode = "'" + masterRow["PaymMode"].ToString().Replace("'", "''") + "'";
                    strPaymentMode = strPaymentMode.Replace("|", "','");
                }

                // Writes the far-future end date into the caller's row when EndDate is empty, so
                // the BETWEEN below has an upper bound.
                if (masterRow["EndDate"] == System.DBNull.Value)
                {
                    masterRow["EndDate"] = new DateTime(2099, 12, 31);
                }
                     
                

                query.Append("SELECT P.PoliKey,D.PremDepoKey,P.ProdId,P.InsuId,P.CommDate,P.Term,P.PremTerm,P.SumAssu,S.AnnuPrem,P.PaymMode,");
                query.Append("M.BirtDate AS MembBirtDate,D.TranType,R.Premium,R.PoliYear,R.CommReceivable,IIf(IsNull(CR.CommReceived),0,CR.CommReceived) AS CommReceived,");
                query.Append("IIf(IsNull(T.CommToleAmou),0,T.CommToleAmou) AS CommToleAmou,IIf(IsNull(T.CommToleAmou),true,T.IsPlusTole) AS IsPlusTole,IIf(IsNull(T.CommToleAmou),true,T.IsMinuTole) AS IsMinuTole");                                         
                query.Append(" FROM (((((UXPolicy P INNER JOIN UXPoliPremSche S ON (P.PoliKey=S.PoliKey AND P.DueDate=S.DueDate))");
                query.Append(" INNER JOIN UCGrouDeta M ON M.MembId=P.MembId)");
                query.Append(" INNER JOIN UXPremDepo D ON P.PoliKey=D.PoliKey)");
                query.Append(" INNER JOIN UXCommReceivable R ON R.PremDepoKey=D.PremDepoKey)");
                query.Append(" LEFT JOIN UXCommReceived CR ON CR.ReceivableID=R.ReceivableID)");
                query.Append(" LEFT JOIN UXCommTolerance T ON P.InsuId=T.InsuId");
                query.Append(" WHERE P.ProdId=" + masterRow["ProdId"]);
                // Dates are written with invariant month abbreviations inside # delimiters, so the
                // text does not depend on the locale.
                query.Append(" AND P.CommDate BETWEEN #" + Convert.ToDateTime(masterRow["wefDate"]).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "# AND #" + Convert.ToDateTime(masterRow["EndDate"]).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "#");

                if (masterRow["TermFrom"] != System.DBNull.Value)
                {
                    query.Append(" AND P.Term >= " + masterRow["TermFrom"]);
                }

                if (masterRow["TermTo"] != System.DBNull.Value)
                {
                    query.Append(" AND P.Term <= " + masterRow["TermTo"]);
                }

                if (masterRow["PPTFrom"] != System.DBNull.Value)
                {
                    query.Append(" AND P.PremTerm >= " + masterRow["PPTFrom"]);
                }

                if (masterRow["PPTTo"] != System.DBNull.Value)
                {
                    query.Append(" AND P.PremTerm <= " + masterRow["PPTTo"]);
                }

                if (masterRow["SumFrom"] != System.DBNull.Value)
                {
                    query.Append(" AND P.SumAssu >= " + masterRow["SumFrom"]);
                }

                if (masterRow["SumTo"] != System.DBNull.Value)
                {
                    query.Append(" AND P.SumAssu <= " + masterRow["SumTo"]);
                }

                if (masterRow["AnnuPremFrom"] != System.DBNull.Value)
                {
                    query.Append(" AND S.AnnuPrem >= " + masterRow["AnnuPremFrom"]);
                }

                if (masterRow["AnnuPremTo"] != System.DBNull.Value)
                {
                    query.Append(" AND S.AnnuPrem <= " + masterRow["AnnuPremTo"]);
                }

                if (masterRow["AgeFrom"] != System.DBNull.Value)
                {
                    // DateDiff with 'YYYY' counts calendar-year boundaries between birth date and
                    // CommDate, not completed years.
                    query.Append(" AND DateDiff('YYYY',M.BirtDate,P.CommDate) >= " + masterRow["AgeFrom"]);
                }

                if (masterRow["AgeTo"] != System.DBNull.Value)
                {
                    query.Append(" AND DateDiff('YYYY',M.BirtDate,P.CommDate) <= " + masterRow["AgeTo"]);
                }

                // An empty PaymMode adds no payment-mode filter, so all modes match.
                if (strPaymentMode != "")
                    query.Append(" AND P.PaymMode IN (" + strPaymentMode + ")");

                return dataLibrary.GetDataTable(trans, query.ToString());

            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                query = null;
            }
        }

        /// <summary>
        /// Compares received minus receivable: an excess needs isPlusTole and a shortfall needs
        /// isMinuTole, each within tolerance inclusive, and an exact match is always tolerable.
        /// Example: receivable 100, received 103, tolerance 5 gives a difference of 3, tolerable
        /// only if isPlusTole is true. With no received row the query supplies 0, so receivable 100
        /// with tolerance 0 is not tolerable.
        /// </summary>
        private bool IsCommissionTolerable(double commReceivable, double commReceived, double tolerance, bool isPlusTole, bool isMinuTole)
        {

            bool isTolerable = true;
            double diffCommRsvNRcvd;

            diffCommRsvNRcvd = commReceived - commReceivable;
            

            if (diffCommRsvNRcvd > 0)
            {
                if (isPlusTole && Math.Abs(diffCommRsvNRcvd) <= tolerance)
                {
                    isTolerable = true;
                }
                else
                {
                    isTolerable = false;
                }
            }
            else
            {
                if (diffCommRsvNRcvd < 0)
                {
                    if (isMinuTole && Math.Abs(diffCommRsvNRcvd) <= tolerance)
                    {
                        isTolerable = true;
                    }
                    else
                    {
                        isTolerable = false;
                    }
                }
            }

            return isTolerable;
        }

        #endregion

        #endregion Private methods
    }
}
