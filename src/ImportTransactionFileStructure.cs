/*
 * Reads and saves a file structure record: a master row plus detail rows that pair a DWTFielID
 * with a StruFiel value, all through the DataLib passed to the constructor. GetMasterKeyData,
 * GetMasterRow, GetDetailData and GetLookUpViewData only read. GetDetailData names its table
 * FileStructureDetailData, and GetLookUpViewData passes that same name to GetDataTable.
 * SaveMasterDetail opens one transaction, inserts or updates the master, and on update clears the
 * old details. It then hands the detail table to SaveFileStructureDetailData, which calls
 * SaveFileStructureDetail once per row with a non-empty StruFiel, and commits only after all of
 * them. DeleteMasterDetail removes the details and then the master in one transaction.
 */
using Bralerio.Shared.DataAccess;
using Bralerio.Shared;
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    /// <summary>
    /// This is Data Access class for Import Transaction File Structure module
    /// (Master Detail)
    /// </summary>
    class ImportTransactionFileStructure
    {
        // Variable declaration
        private DataLib dataLibrary = null;

        #region Constructors
        // default, parameterless constructor
        internal ImportTransactionFileStructure()
        {

        }

        // DataLibrary as an argument to Constructor
        internal ImportTransactionFileStructure(DataLib datalib)
        {
            // Every method sends its SQL through this DataLib. After the parameterless constructor
            // it stays null, so any data call throws NullReferenceException.
            this.dataLibrary = datalib;
        }
        #endregion

        #region Public methods

        #region Master Methods
        /// <summary>
        /// Returns the key rows for the file structure list. The procedure always gets the sort
        /// column as one quoted text argument, quotes doubled, which is empty when orderByColumn is
        /// blank. A null orderByColumn throws.
        /// </summary>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable theDataTable = null;
            // For example, an orderByColumn of " a'b " is trimmed to a'b and sent as 'a''b', so
            // the inner quote stays part of the text argument.
            string orderBy = "'" + orderByColumn.Trim().Replace("'", "''") + "'";
            try
            {
                theDataTable = dataLibrary.GetDataTable("EXEC spFileStructGetKeyRows " + orderBy);
            }
            catch
            {
                // A bare throw rethrows the same exception with its stack trace; this catch, like
                // the others below, adds no handling.
                throw;
            }
            return theDataTable;
        }

        internal DataRow GetMasterRow(object structID)
        {
            DataTable theDataTable = null;
            DataRow theDataRow = null;
            try
            {
                // Convert.ToInt32 turns a null structID into 0, and throws FormatException on
                // non-numeric text before any query runs.
                theDataTable = dataLibrary.GetDataTable
                    ("EXEC spFileStructGetRow " + System.Convert.ToInt32(structID));
                // With no match, a new detached row with the result's columns and their defaults
                // is returned, so callers always get a row. A StruID left as DBNull is what makes
                // SaveMasterDetail take its insert path.
                theDataRow = (theDataTable.Rows.Count >= 1) ? theDataTable.Rows[0] : theDataTable.NewRow();
            }
            catch
            {
                throw;
            }
            return theDataRow;
        }

        internal DataSet GetDetailData(object structID)
        {
            DataTable theDataTable = null;
            DataSet fileStructureData = new DataSet();
            try
            {
                theDataTable = dataLibrary.GetDataTable
                    ("Exec spFileStructGetDetail " + System.Convert.ToInt32(structID));
                // SaveMasterDetail finds the detail rows by this table name, so both places must
                // use the same string.
                theDataTable.TableName = "FileStructureDetailData";
                fileStructureData.Tables.Add(theDataTable);
            }
            catch
            {
                throw;
            }
            return fileStructureData;
        }

        internal DataSet GetLookUpViewData(DBParameters parameters)
        {
            StringBuilder cmdText = new StringBuilder();
            DataTable dt = null;
            DataSet dtset = new DataSet();

            try
            {
                // Lookup rows are shaped like detail rows, with StruDetaID 0 and StruID and
                // StruFiel empty, so they can fill the details of a new structure. Rows whose
                // StruFiel stays empty are later skipped by SaveFileStructureDetailData.
                cmdText.Append("SELECT DWTFielID, Description, FullDesc, IsMandatory, 0 AS StruDetaID,");
                cmdText.Append("'' AS StruID, '' AS StruFiel, DataType FROM SXDWTFiel ");
                // The first parameter's value is matched anywhere inside TranType, with quotes
                // doubled; for example, a value X gives LIKE '%X%'. Rows with a null FullDesc are
                // left out.
                cmdText.Append("WHERE TranType LIKE '%" + parameters.Item(0).Value.ToString().Replace("'", "''") + "%' AND FullDesc IS NOT NULL");
                cmdText.Append(" ORDER BY Sequence , Description");
                dt = dataLibrary.GetDataTable(cmdText.ToString(), "FileStructureDetailData");
                dtset.Tables.Add(dt);
            }
            catch
            {
                throw;
            }
            finally
            {
                cmdText = null;
            }

            return dtset;
        }

        /// <summary>
        /// Returns true only after Commit. Every failure rolls back and rethrows, so a caller never
        /// receives false.
        /// </summary>
        internal bool SaveMasterDetail(DataRow structureRow, DataSet structureData)
        {
            bool isSavedSuccessfully = false;
            int structureID = 0;
            string procName = "";

            IDbDataParameter[] prmtr = null;
            IDbTransaction trans = null;
            IDbConnection conn = null;

            bool isErrorOccured = false;
            DataTable fileStructureDetailData = null;

            try
            {
                conn = dataLibrary.GetConnection();
                // Every statement of the save, including each detail insert, runs on this
                // transaction, so the master and its details are committed or rolled back
                // together.
                trans = conn.BeginTransaction();

                if (structureRow["StruID"] == System.DBNull.Value) // Add to the database
                {
                    prmtr = new IDbDataParameter[3];
                    procName = "spFileStructSaveMaster ";

                    prmtr[0] = new System.Data.OleDb.OleDbParameter("@StructTitle", System.Data.OleDb.OleDbType.VarChar, 50);
                    prmtr[1] = new System.Data.OleDb.OleDbParameter("@InsuID", System.Data.OleDb.OleDbType.Integer);
                    prmtr[2] = new System.Data.OleDb.OleDbParameter("@TranType", System.Data.OleDb.OleDbType.VarChar, 1);
                    // pass parameter here for save

                    prmtr[0].Value = structureRow["StruName"];
                    prmtr[1].Value = structureRow["InsuID"];
                    prmtr[2].Value = structureRow["TranType"];

                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, procName, prmtr);

                    // The ID for the details is read back as the largest StruID, on the same
                    // transaction right after the insert, so it depends on the new row holding the
                    // highest StruID. IIf yields 0 for an empty table.
                    structureID = System.Convert.ToInt32(dataLibrary.ExecuteScalar(trans, CommandType.Text,
                        "SELECT IIf(IsNull(MAX(StruID))=true,0, Max(StruID)) AS StructureID FROM UXImpoTranStru"));
                }
                else // Update the existing record
                {
                    prmtr = new IDbDataParameter[4];
                    procName = "spFileStructUpdateMaster ";
                    structureID = System.Convert.ToInt32(structureRow["StruID"]);

                    prmtr[0] = new System.Data.OleDb.OleDbParameter("@StructTitle", System.Data.OleDb.OleDbType.VarChar, 50);
                    prmtr[1] = new System.Data.OleDb.OleDbParameter("@InsuID", System.Data.OleDb.OleDbType.Integer);
                    prmtr[2] = new System.Data.OleDb.OleDbParameter("@TranType", System.Data.OleDb.OleDbType.VarChar, 1);
                    prmtr[3] = new System.Data.OleDb.OleDbParameter("@StruId", System.Data.OleDb.OleDbType.Integer);

                    prmtr[0].Value = structureRow["StruName"];
                    prmtr[1].Value = structureRow["InsuID"];
                    prmtr[2].Value = structureRow["TranType"];
                    prmtr[3].Value = structureID;

                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, procName, prmtr);
                    // On update, all stored details of this structure are deleted first and the
                    // loop below inserts the full current set, so detail rows missing from the
                    // table end up removed.
                    dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "EXECUTE spFileStructDeleteDetail " + structureID);
                }

                // If the DataSet has no table with this name, the indexer returns null and the
                // Select in SaveFileStructureDetailData throws, which rolls the whole save back.
                fileStructureDetailData = structureData.Tables["FileStructureDetailData"];
                SaveFileStructureDetailData(structureID, fileStructureDetailData, trans);

                trans.Commit();
                isSavedSuccessfully = true;
            }
            catch (OleDbException) // Check for Isert/ Update errors.
            {
                isErrorOccured = true;
                throw;
            }
            catch
            {
                isErrorOccured = true;
                throw;
            }
            finally
            {
                // The flag is set only by the catch blocks, so the rollback runs just on failure
                // and before the exception reaches the caller.
                if (isErrorOccured && trans != null)
                    trans.Rollback();

                prmtr = null;
                fileStructureDetailData = null;
            }
            return isSavedSuccessfully;
        }

        internal bool DeleteMasterDetail(object structID)
        {
            bool isDeletedSuccessfully = false;
            IDbTransaction trans = null;
            IDbConnection conn = null;
            bool isErrorOccured = false;

            try
            {
                conn = dataLibrary.GetConnection();
                trans = conn.BeginTransaction();

                // Details are removed before the master; if either call throws, the finally block
                // rolls both back.
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "EXECUTE spFileStructDeleteDetail " + System.Convert.ToInt32(structID));
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "EXECUTE spFileStructDeleteMaster " + System.Convert.ToInt32(structID));

                trans.Commit();
                isDeletedSuccessfully = true;
            }
            catch (OleDbException)
            {
                isErrorOccured = true;
                throw;
            }
            catch
            {
                isErrorOccured = true;
                throw;
            }
            finally
            {
                if (isErrorOccured && trans != null)
                    trans.Rollback();
            }
            return isDeletedSuccessfully;
        }
        #endregion

        #region Detail Methods

        /// <summary>
        /// Select looks at current rows only, so rows marked Deleted in the DataTable are skipped.
        /// A DBNull StruFiel fails the &lt;&gt; '' test just as an empty one does.
        /// </summary>
        private void SaveFileStructureDetailData(int structureID, DataTable fileStructureDetail, IDbTransaction trans)
        {
            try
            {
                // For example, of three rows with StruFiel values A, empty and B, only A and B are
                // inserted, in table order.
                DataRow[] theActualDataRow = fileStructureDetail.Select("StruFiel <> ''");
                foreach (DataRow eachDetailRow in theActualDataRow)
                {
                    SaveFileStructureDetail(structureID, eachDetailRow, trans);
                }
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts one detail row linking structureID to the row's DWTFielID and StruFiel through
        /// spFileStructSaveDetail on the caller's transaction. OLE DB binds these parameters by
        /// position, so their order must follow the procedure's.
        /// </summary>
        private void SaveFileStructureDetail(int structureID, DataRow eachDetailRow, IDbTransaction trans)
        {
            IDbDataParameter[] prmtr = null;
            string procName = "";
            try
            {

                // pass parameter here for save
                procName = "spFileStructSaveDetail ";
                prmtr = new IDbDataParameter[3];

                prmtr[0] = new System.Data.OleDb.OleDbParameter("@StruID", System.Data.OleDb.OleDbType.Integer);
                prmtr[1] = new System.Data.OleDb.OleDbParameter("@DWTFielID", System.Data.OleDb.OleDbType.Integer);
                prmtr[2] = new System.Data.OleDb.OleDbParameter("@StruFiel", System.Data.OleDb.OleDbType.VarChar, 255);

                prmtr[0].Value = structureID;
                prmtr[1].Value = eachDetailRow["DWTFielID"];
                prmtr[2].Value = eachDetailRow["StruFiel"];

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, procName, prmtr);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                prmtr = null;
            }
        }
        #endregion

        #endregion
    }
}
