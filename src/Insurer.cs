/*
 * Loads and saves an insurer with its branches and branch contacts through the DataLib given to
 * the constructor. GetDetailData returns a DataSet with tables branchTable and branchContactTable,
 * and SaveMasterDetail reads those same names back. SaveMasterDetail runs in one transaction:
 * SaveInsurer or UpdateInsurer writes the master, then the table overload of
 * SaveInsurerBranchContact walks the changed branch rows. It calls SaveInsurerBranch,
 * UpdateInsurerBranch, the row overload of SaveInsurerBranchContact and
 * UpdateInsurerBranchContact, matching contacts to branches by BranchIndex and BranchContactIndex.
 * New IDs come from MAX+1 queries run on that transaction just before each insert.
 * DeleteMasterDetail issues its deletes one by one without a transaction.
 */
using Bralerio.Shared.DataAccess;
using Bralerio.Shared;
using Bralerio.Shared.VMGold;
using System.Data;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    /// <summary>
    /// This is Data Access class for Insurer module
    /// (Master Detail)
    /// </summary>
    class Insurer
    {
        #region Variables
        /// <summary>
        /// Shared by every method. It is only set by the DataLib constructor, so after the
        /// parameterless one any data call throws NullReferenceException.
        /// </summary>
        private DataLib dataLibrary = null;
        #endregion

        #region Constructors
        // default, parameterless constructor
        internal Insurer()
        {
        }

        // DataLibrary as an argument to Constructor
        internal Insurer(DataLib datalib)
        {
            dataLibrary = datalib;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns the key rows for the insurer list from spInsuGetKeyRow. The procedure always
        /// gets the sort column as one quoted text argument, quotes doubled, which is empty when
        /// orderByColumn is blank or all spaces.
        /// A null orderByColumn throws before any database call.
        /// </summary>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable theDataTable = null;
            // For example, "Name " is sent as 'Name' and a'b as 'a''b'; a value of only spaces
            // gives ''.
            string orderBy = "'" + orderByColumn.Trim().Replace("'", "''") + "'";
            try
            {
                theDataTable = dataLibrary.GetDataTable("EXEC spInsuGetKeyRow " + orderBy);
            }
            catch
            {
                throw;
            }
            return theDataTable;
        }

        internal DataRow GetMasterRow(object insuID)
        {
            DataTable theDataTable = null;
            DataRow theDataRow = null;
            try
            {
                // A null insuID converts to 0, and non-numeric text throws FormatException before
                // the query runs.
                theDataTable = dataLibrary.GetDataTable("EXEC spInsuGetRow " + System.Convert.ToInt32(insuID));
                // Without a match, a detached new row with the result's columns is returned, so
                // callers always get a row. An insuID left as DBNull there sends SaveMasterDetail
                // down its insert path.
                theDataRow = (theDataTable.Rows.Count >= 1) ? theDataTable.Rows[0] : theDataTable.NewRow();
            }
            catch
            {
                throw;
            }
            return theDataRow;
        }

        internal DataSet GetDetailData(object insuID)
        {
            DataTable  theDataTable= null;
            DataTable  branchContactTable= null;
            DataSet insurerBranchAndContactData = new DataSet();
            try
            {
                // Both queries take the same insurer ID. When saving, contact rows are tied to
                // branch rows in memory by BranchContactIndex matching BranchIndex, not by stored
                // IDs.
                theDataTable = dataLibrary.GetDataTable("Exec spInsuBranchGet " + System.Convert.ToInt32(insuID));
                branchContactTable = dataLibrary.GetDataTable("Exec spInsuBranchContactGet " + System.Convert.ToInt32(insuID));

                // These names are the keys SaveMasterDetail uses to find the two tables again; a
                // DataSet without them makes the save throw and roll back.
                theDataTable.TableName = "branchTable";
                branchContactTable.TableName = "branchContactTable";

                insurerBranchAndContactData.Tables.Add(theDataTable);
                insurerBranchAndContactData.Tables.Add(branchContactTable);
            }
            catch
            {
                throw;
            }
            return insurerBranchAndContactData;
        }

        /// <summary>
        /// Returns true only after Commit. On any exception the transaction is rolled back and the
        /// exception rethrown, so a caller never sees false.
        /// </summary>
        internal bool SaveMasterDetail(DataRow insurerRow, DataSet insurerBranchContactData)
        {
            bool isSavedSuccessfully= false;
            int insurerID= 0;
            IDbTransaction trans= null;
            IDbConnection conn= null;
            try
            {
                conn = dataLibrary.GetConnection();
                // The master write and every branch and contact change below share this
                // transaction, including the MAX+1 ID queries.
                trans = conn.BeginTransaction();

                // A DBNull insuID marks a new insurer, for example the blank row GetMasterRow
                // returns when no insurer matches.
                if (insurerRow["insuID"] == System.DBNull.Value) // Add to the database
                {
                    insurerID = SaveInsurer(insurerRow, trans);
                }
                else
                {
                    UpdateInsurer(insurerRow, trans);
                    // On update the ID is taken from the row, so branches and contacts are saved
                    // under the existing insurer.
                    insurerID = System.Convert.ToInt32(insurerRow["insuID"]);
                }

                DataTable insurerBranchData = insurerBranchContactData.Tables["branchTable"];
                DataTable branchContactData = insurerBranchContactData.Tables["branchContactTable"];
                // This runs after the master write, so a new insurer's ID returned by SaveInsurer
                // is already known to the branch inserts.
                SaveInsurerBranchContact(insurerID, insurerBranchData, branchContactData, trans);

                trans.Commit();
                isSavedSuccessfully = true;
            }
            catch
            {
                if (trans != null)
                {
                    // Rollback runs before the rethrow, and the finally block disposes the
                    // transaction whether the save committed or not.
                    trans.Rollback();
                }
                throw;
            }
            finally
            {
                if (trans != null)
                {
                    trans.Dispose();
                }
            }
            return isSavedSuccessfully;
        }

        /// <summary>
        /// Inserts a new insurer and returns its ID. The ID is picked first and the master is
        /// inserted with it; then two tables each get a row holding only InsuId, and a
        /// UXInsuDefaSeleSett row is added. All steps run on the caller's transaction.
        /// </summary>
        internal int SaveInsurer(DataRow insurerRow, IDbTransaction trans)
        {
            int insurerID = 0;
            try
            {
                IDbDataParameter[] prmtr;
                // MAX(InsuID)+1 is null for an empty table, so IIf yields 1; with a largest InsuID
                // of 12, the new insurer gets 13.
                insurerID = System.Convert.ToInt32(dataLibrary.ExecuteScalar(trans, CommandType.Text, "SELECT IIf( IsNull(MAX(InsuID)+1)=true,1, (Max(InsuID)+1)) AS insuID FROM UXInsuMast"));
                
                prmtr = new IDbDataParameter[4];
                prmtr[0] = new System.Data.OleDb.OleDbParameter("@insuID", System.Data.OleDb.OleDbType.Integer);
                prmtr[0].Value = insurerID;

                prmtr[1] = new System.Data.OleDb.OleDbParameter("@insuName", System.Data.OleDb.OleDbType.VarChar,75);
                prmtr[1].Value = insurerRow["insuName"];

                prmtr[2] = new System.Data.OleDb.OleDbParameter("@insuShorName", System.Data.OleDb.OleDbType.VarChar, 10);
                prmtr[2].Value = insurerRow["insuShorName"];

                prmtr[3] = new System.Data.OleDb.OleDbParameter("@insuWebSiteURL", System.Data.OleDb.OleDbType.VarChar, 100);
                prmtr[3].Value = insurerRow["insuWebSiteURL"];

                // OLE DB binds parameters by position, so this array order, with the ID first,
                // must follow spInsurerSave's parameter list.
                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, "spInsurerSave", prmtr);
                
                // These two rows carry only InsuId; DeleteMasterDetail removes them by the same
                // InsuId.
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text,
                    "INSERT INTO SXNAVDateImpoRule (InsuId) VALUES (" + insurerID + ")");
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text,
                    "INSERT INTO SXNAVDataImpoLog (InsuId) VALUES (" + insurerID + ")");

                prmtr = new IDbDataParameter[4];
                prmtr[0] = new System.Data.OleDb.OleDbParameter("@DefaSettID", System.Data.OleDb.OleDbType.Integer);
                // DefaSettID is MAX+1 over the whole table, or 1 when it is empty; for example, a
                // largest DefaSettID of 30 gives 31.
                prmtr[0].Value = dataLibrary.ExecuteScalar(trans, CommandType.Text,
                    "SELECT IIf(IsNull(MAX(DefaSettID)+1),1,(Max(DefaSettID)+1)) FROM UXInsuDefaSeleSett");

                prmtr[1] = new System.Data.OleDb.OleDbParameter("@InsuId", System.Data.OleDb.OleDbType.VarChar, 75);
                prmtr[1].Value = insurerID;

                prmtr[2] = new System.Data.OleDb.OleDbParameter("@UserId", System.Data.OleDb.OleDbType.VarChar, 10);
                // The setting row is stored for UserId 0.
                prmtr[2].Value = 0;

                prmtr[3] = new System.Data.OleDb.OleDbParameter("@InsuInde", System.Data.OleDb.OleDbType.VarChar, 100);
                // InsuInde is MAX+1 only over rows with UserId 0, so the new insurer is placed
                // after the existing ones for that user. With a largest InsuInde of 4 it gets 5,
                // and 1 when there are none.
                prmtr[3].Value = dataLibrary.ExecuteScalar(trans, CommandType.Text,
                    "SELECT IIf(IsNull(MAX(InsuInde)+1),1,(Max(InsuInde)+1)) FROM UXInsuDefaSeleSett WHERE UserId=0");

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, "spInsuDefaSeleSettSave", prmtr);
            }
            catch
            {
                throw;
            }
            return insurerID;
        }

        /// <summary>
        /// Updates the insurer's name, short name and web site URL by insuID on the caller's
        /// transaction; the ID comes from the row itself.
        /// </summary>
        internal void UpdateInsurer(DataRow insurerRow, IDbTransaction trans)
        {
            try
            {
                IDbDataParameter[] prmtr;
                prmtr = new IDbDataParameter[4];

                prmtr[0] = new System.Data.OleDb.OleDbParameter("@insuName", System.Data.OleDb.OleDbType.VarChar,75);
                prmtr[0].Value = insurerRow["insuName"];

                prmtr[1] = new System.Data.OleDb.OleDbParameter("@insuShorName", System.Data.OleDb.OleDbType.VarChar, 10);
                prmtr[1].Value = insurerRow["insuShorName"];

                prmtr[2] = new System.Data.OleDb.OleDbParameter("@insuWebSiteURL", System.Data.OleDb.OleDbType.VarChar,100);
                prmtr[2].Value = insurerRow["insuWebSiteURL"];

                // The ID is bound last here, unlike in SaveInsurer, because OLE DB matches these
                // parameters by position to spInsurerUpdate's list.
                prmtr[3] = new System.Data.OleDb.OleDbParameter("@insuID", System.Data.OleDb.OleDbType.Integer);
                prmtr[3].Value = insurerRow["insuID"];

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, "spInsurerUpdate", prmtr);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes branch and contact changes for one insurer. Only branch rows whose RowStatus is
        /// not ExistingRow are visited, so a contact change is saved only while walking a branch
        /// that is itself new, modified or deleted. For a new branch, only new contacts are
        /// inserted. For a modified branch, contacts can be inserted, updated or deleted. A deleted
        /// branch removes all of its stored contacts by BranID.
        /// </summary>
        internal void SaveInsurerBranchContact(int insurerID, DataTable branchData,
            DataTable branchContactData, IDbTransaction trans)
        {
            // Convert.ToByte writes the enum's numeric value into the filter text. Select also
            // skips rows marked Deleted in the DataTable; the status that drives this method is
            // the RowStatus column, not the DataRow state.
            DataRow[] branchRows = branchData.Select("RowStatus <> " +
                       (System.Convert.ToByte(RowStatus.ExistingRow)));

            DataRow[] branchContactRows = branchContactData.Select("RowStatus <> " +
                      (System.Convert.ToByte(RowStatus.ExistingRow)));

            int branchId = 0;

            try
            {

                foreach (DataRow eachRow in branchRows)
                {
                    #region Save the branch
                    // A fresh BranID is read on every pass, although only the new-branch path uses
                    // it. Since each new branch is inserted before the next pass, a largest BranID
                    // of 20 gives 21 to the first new branch and 22 to the second.
                    branchId = System.Convert.ToInt32(dataLibrary.ExecuteScalar(trans, CommandType.Text,
                        "SELECT IIf( IsNull(MAX(BranID)+1)=true,1, (MAX(BranID)+1)) AS branchId FROM UXInsuBranMast"));

                    // RowStatus is read with Convert.ToSByte, so a stored value outside -128 to
                    // 127 throws OverflowException and rolls the save back.
                    if (System.Convert.ToSByte(eachRow["RowStatus"]) == System.Convert.ToByte(RowStatus.NewRow))
                    {
                        // A new branch has no stored BranID yet, so its contacts are found by
                        // BranchIndex rather than by ID.
                        int branchIndex = System.Convert.ToInt32(eachRow["BranchIndex"]);
                        SaveInsurerBranch(eachRow, insurerID, branchId, branchData, trans);

                        foreach (DataRow eachContactRow in branchContactRows)
                        {
                            // Under a new branch, only contacts with status NewRow are written;
                            // contacts with other statuses on that branch are not acted on here.
                            if (branchIndex == System.Convert.ToInt32(eachContactRow["BranchContactIndex"]) &&
                                System.Convert.ToSByte(eachContactRow["RowStatus"]) == System.Convert.ToByte(RowStatus.NewRow))
                            {
                                // The row overload picks its own ContID and stores the contact
                                // under the BranID just inserted.
                                SaveInsurerBranchContact(eachContactRow, branchId, trans);
                            }
                        }
                    }
                    #endregion

                    #region Update the branch
                    if (System.Convert.ToSByte(eachRow["RowStatus"]) == System.Convert.ToByte(RowStatus.ModifiedRow))
                    {
                        // A modified branch keeps its stored BranID, replacing the MAX+1 value
                        // read above.
                        branchId = System.Convert.ToInt32(eachRow["BranID"]);
                        int branchIndex = System.Convert.ToInt32(eachRow["BranchIndex"]);

                        UpdateInsurerBranch(eachRow, insurerID, branchId, branchData, trans);

                        foreach (DataRow eachContactRow in branchContactRows)
                        {
                            branchId = System.Convert.ToInt32(eachRow["BranID"]);

                            if (System.Convert.ToSByte(eachContactRow["RowStatus"]) == System.Convert.ToByte(RowStatus.NewRow) &&
                                branchIndex == System.Convert.ToInt32(eachContactRow["BranchContactIndex"]))
                            {
                                SaveInsurerBranchContact(eachContactRow, branchId, trans);
                            }

                            if (System.Convert.ToSByte(eachContactRow["RowStatus"]) == System.Convert.ToByte(RowStatus.ModifiedRow) &&
                                branchIndex == System.Convert.ToInt32(eachContactRow["BranchContactIndex"]))
                            {
                                // ContId must hold a value here; Convert.ToInt32 throws
                                // InvalidCastException on DBNull.
                                int contId = System.Convert.ToInt32(eachContactRow["ContId"]);
                                UpdateInsurerBranchContact(eachContactRow, contId, branchId, trans);
                            }

                            if (System.Convert.ToSByte(eachContactRow["RowStatus"]) == System.Convert.ToByte(RowStatus.DeletedRow) &&
                                branchIndex == System.Convert.ToInt32(eachContactRow["BranchContactIndex"]))
                            {
                                // A deleted contact with a DBNull or 0 ContID was never stored, so
                                // no delete is sent for it.
                                if (eachContactRow["ContID"] != System.DBNull.Value &&
                                    System.Convert.ToInt32(eachContactRow["ContID"]) != 0) // Exisitng records
                                {
                                    dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "Exec spInsuContDelete " +
                                        System.Convert.ToInt32(eachContactRow["ContID"]));
                                }
                            }
                        }
                    }
                    #endregion

                    #region Delete the branch

                    if (System.Convert.ToSByte(eachRow["RowStatus"]) == System.Convert.ToByte(RowStatus.DeletedRow))
                    {
                        // The branch and then its stored contacts are removed by BranID; the
                        // contact rows in the DataTable are not consulted for a deleted branch.
                        dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "Exec spInsuBranDelete " +
                            System.Convert.ToInt32(eachRow["BranID"]));

                        dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "Exec spInsuBranContDelete " +
                            System.Convert.ToInt32(eachRow["BranID"]));
                    }
                    #endregion
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts one branch under the given BranID and insurer ID on the caller's transaction.
        /// The 14 values are bound by position in the order spInsuBranSave takes them, with BranID
        /// first.
        /// </summary>
        internal void SaveInsurerBranch(DataRow eachRow, int insurerID, int branchId, DataTable branchData, IDbTransaction trans)
        {
            IDbDataParameter[] prmtr = new IDbDataParameter[14];

            try
            {
                /* Column Details :
                INTEGER INSUID IS NOT NULL
                INTEGER BRANID IS NOT NULL,
                CHAR(20) BRANCHNAME IS NOT NULL,
                CHAR(50) BRANCHADDR1 IS NOT NULL
                CHAR(25) BRANCHADDR2 IS NOT NULL
                CHAR(25) BRANCHADDR3 IS NOT NULL
                CHAR(25) BRANCHADDR4 IS NOT NULL
                CHAR(25) CITYNAME IS NOT NULL
                CHAR(10) PINCODE IS NOT NULL
                CHAR(100) TELENUM IS NOT NULL
                CHAR(75) EMAIL
                BIT ISDEFAULT
                DATETIME MODIFD DEFVAL -0.0 IS NULL
                INTEGER MOIDBY DEFVAL 0 IS NULL
                 */
                prmtr[0] = new System.Data.OleDb.OleDbParameter("@branID", System.Data.OleDb.OleDbType.Integer);
                prmtr[0].Value = branchId;

                prmtr[1] = new System.Data.OleDb.OleDbParameter("@insuID", System.Data.OleDb.OleDbType.Integer);
                prmtr[1].Value = insurerID;

                prmtr[2] = new System.Data.OleDb.OleDbParameter("@branName", System.Data.OleDb.OleDbType.VarChar, 20);
                prmtr[2].Value = eachRow["BranName"];

                prmtr[3] = new System.Data.OleDb.OleDbParameter("@branFullName", System.Data.OleDb.OleDbType.VarChar, 50);
                prmtr[3].Value = eachRow["BranFullName"];

                prmtr[4] = new System.Data.OleDb.OleDbParameter("@address1", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[4].Value = eachRow["Address1"];

                prmtr[5] = new System.Data.OleDb.OleDbParameter("@address2", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[5].Value = eachRow["Address2"];

                prmtr[6] = new System.Data.OleDb.OleDbParameter("@address3", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[6].Value = eachRow["Address3"];

                prmtr[7] = new System.Data.OleDb.OleDbParameter("@address4", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[7].Value = eachRow["Address4"];

                prmtr[8] = new System.Data.OleDb.OleDbParameter("@city", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[8].Value = eachRow["City"];

                prmtr[9] = new System.Data.OleDb.OleDbParameter("@pinCode", System.Data.OleDb.OleDbType.VarChar, 10);
                prmtr[9].Value = eachRow["PinCode"];

                prmtr[10] = new System.Data.OleDb.OleDbParameter("@TeleNums", System.Data.OleDb.OleDbType.VarChar, 100);
                prmtr[10].Value = eachRow["TeleNums"];

                prmtr[11] = new System.Data.OleDb.OleDbParameter("@eMailID", System.Data.OleDb.OleDbType.VarChar, 75);
                prmtr[11].Value = eachRow["EMailID"];

                prmtr[12] = new System.Data.OleDb.OleDbParameter("@IsDefault", System.Data.OleDb.OleDbType.Boolean);
                prmtr[12].Value = eachRow["IsDefault"];

                prmtr[13] = new System.Data.OleDb.OleDbParameter("@modiBy", System.Data.OleDb.OleDbType.Integer);
                // modiBy is always sent as DBNull.
                prmtr[13].Value = System.DBNull.Value;

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, "spInsuBranSave", prmtr);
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

        /// <summary>
        /// Updates a branch by BranID with the same row and insurer values as SaveInsurerBranch.
        /// The BranID moves to the last position, because OLE DB binds by position.
        /// </summary>
        internal void UpdateInsurerBranch(DataRow eachRow, int insurerID, int branchID, DataTable branchData, IDbTransaction trans)
        {
            IDbDataParameter[] prmtr = new IDbDataParameter[14];

            try
            {
                /* Column Details :
                INTEGER INSUID IS NOT NULL
                INTEGER BRANID IS NOT NULL,
                CHAR(20) BRANCHNAME IS NOT NULL,
                CHAR(50) BRANCHADDR1 IS NOT NULL
                CHAR(25) BRANCHADDR2 IS NOT NULL
                CHAR(25) BRANCHADDR3 IS NOT NULL
                CHAR(25) BRANCHADDR4 IS NOT NULL
                CHAR(25) CITYNAME IS NOT NULL
                CHAR(10) PINCODE IS NOT NULL
                CHAR(100) TELENUM IS NOT NULL
                CHAR(75) EMAIL
                BIT ISDEFAULT
                DATETIME MODIFD DEFVAL -0.0 IS NULL
                INTEGER MOIDBY DEFVAL 0 IS NULL
                 */

                prmtr[0] = new System.Data.OleDb.OleDbParameter("@insuID", System.Data.OleDb.OleDbType.Integer);
                prmtr[0].Value = insurerID;

                prmtr[1] = new System.Data.OleDb.OleDbParameter("@branName", System.Data.OleDb.OleDbType.VarChar, 20);
                prmtr[1].Value = eachRow["BranName"];

                prmtr[2] = new System.Data.OleDb.OleDbParameter("@branFullName", System.Data.OleDb.OleDbType.VarChar, 50);
                prmtr[2].Value = eachRow["BranFullName"];

                prmtr[3] = new System.Data.OleDb.OleDbParameter("@address1", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[3].Value = eachRow["Address1"];

                prmtr[4] = new System.Data.OleDb.OleDbParameter("@address2", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[4].Value = eachRow["Address2"];

                prmtr[5] = new System.Data.OleDb.OleDbParameter("@address3", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[5].Value = eachRow["Address3"];

                prmtr[6] = new System.Data.OleDb.OleDbParameter("@address4", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[6].Value = eachRow["Address4"];

                prmtr[7] = new System.Data.OleDb.OleDbParameter("@city", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[7].Value = eachRow["City"];

                prmtr[8] = new System.Data.OleDb.OleDbParameter("@pinCode", System.Data.OleDb.OleDbType.VarChar, 10);
                prmtr[8].Value = eachRow["PinCode"];

                prmtr[9] = new System.Data.OleDb.OleDbParameter("@TeleNums", System.Data.OleDb.OleDbType.VarChar, 100);
                prmtr[9].Value = eachRow["TeleNums"];

                prmtr[10] = new System.Data.OleDb.OleDbParameter("@EMailID", System.Data.OleDb.OleDbType.VarChar, 75);
                prmtr[10].Value = eachRow["EMailID"];

                prmtr[11] = new System.Data.OleDb.OleDbParameter("@IsDefault", System.Data.OleDb.OleDbType.Boolean);
                prmtr[11].Value = eachRow["IsDefault"];

                prmtr[12] = new System.Data.OleDb.OleDbParameter("@modiBy", System.Data.OleDb.OleDbType.Integer);
                prmtr[12].Value = System.DBNull.Value;

                prmtr[13] = new System.Data.OleDb.OleDbParameter("@branID", System.Data.OleDb.OleDbType.Integer);
                prmtr[13].Value = branchID;

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, "spInsuBranUpdate", prmtr);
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

        /// <summary>
        /// Inserts one contact under branchID. Its ContID is MAX(ContID)+1 over UXInsuBranContMast,
        /// or 1 when the table is empty, read on the same transaction. Two new contacts in one save
        /// get consecutive IDs because each is inserted before the next read.
        /// </summary>
        internal void SaveInsurerBranchContact(DataRow eachContactRow, int branchID,  IDbTransaction trans)
        {
            int contactId = 0;
            contactId = System.Convert.ToInt32(dataLibrary.ExecuteScalar(trans, CommandType.Text, 
                "SELECT IIf( IsNull(MAX(ContID)+1)=true,1, (MAX(ContID)+1)) AS contactId FROM UXInsuBranContMast"));
            IDbDataParameter[] prmtr = new IDbDataParameter[7];

            try
            {
                /* Column Details: 
                CONTID INT NOT NULL,
                BRANID INT NOT NULL,
                CHAR(25) CONTNAME IS NOT NULL,
                CHAR(25) DESGNTN IS NOT NULL,
                CHAR(100) TELNUM IS NOT NULL,
                CHAR(75) EMAIL,
                BIT ISDEFAULT,
                DATETIME MODIFD DEFVAL -0.0 IS NULL,
                INTEGER MOIDBY DEFVAL 0 IS NULL
                 */

                prmtr[0] = new System.Data.OleDb.OleDbParameter("@contID", System.Data.OleDb.OleDbType.Integer);
                prmtr[0].Value = contactId;

                prmtr[1] = new System.Data.OleDb.OleDbParameter("@branID",System.Data.OleDb.OleDbType.Integer);
                prmtr[1].Value = branchID;

                prmtr[2] = new System.Data.OleDb.OleDbParameter("@contName", System.Data.OleDb.OleDbType.Char, 25);
                prmtr[2].Value = eachContactRow["ContName"];

                prmtr[3] = new System.Data.OleDb.OleDbParameter("@designation", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[3].Value = eachContactRow["Designation"];

                prmtr[4] = new System.Data.OleDb.OleDbParameter("@TeleNums", System.Data.OleDb.OleDbType.VarChar, 100);
                prmtr[4].Value = eachContactRow["TeleNums"];

                prmtr[5] = new System.Data.OleDb.OleDbParameter("@eMailId", System.Data.OleDb.OleDbType.VarChar, 75);
                // The e-mail value comes from the column named EmaiID, the same name
                // UpdateInsurerBranchContact reads.
                prmtr[5].Value = eachContactRow["EmaiID"];

                prmtr[6] = new System.Data.OleDb.OleDbParameter("@IsDefault", System.Data.OleDb.OleDbType.Boolean);
                prmtr[6].Value = eachContactRow["IsDefault"];

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, "spInsuBranContSave", prmtr);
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

        /// <summary>
        /// Updates one contact by contId, also setting its BranID; contId is bound last to match
        /// spInsuBranContUpdate's positional parameters.
        /// </summary>
        internal void UpdateInsurerBranchContact(DataRow eachContactRow, int contId, int branchID, IDbTransaction trans)
        {
            IDbDataParameter[] prmtr = new IDbDataParameter[7];

            try
            {
                /* Column Details: 
                INTEGER INSUID INT NOT NULL //Its not updated.
                INTEGER BRANID INT NOT NULL,
                CHAR(25) CONTNAME IS NOT NULL,
                CHAR(25) DESGNTN IS NOT NULL,
                CHAR(100) TELNUM IS NOT NULL,
                CHAR(75) EMAIL,
                BIT ISDEFAULT,
                DATETIME MODIFD DEFVAL - 0.0 IS NULL,// server var
                INTEGER MOIDBY DEFVAL 0 IS NULL // server var
                 */

                prmtr[0] = new System.Data.OleDb.OleDbParameter("@branID", System.Data.OleDb.OleDbType.Integer);
                prmtr[0].Value = branchID;

                prmtr[1] = new System.Data.OleDb.OleDbParameter("@contName", System.Data.OleDb.OleDbType.Char, 25);
                prmtr[1].Value = eachContactRow["ContName"];

                prmtr[2] = new System.Data.OleDb.OleDbParameter("@designation", System.Data.OleDb.OleDbType.VarChar, 25);
                prmtr[2].Value = eachContactRow["Designation"];

                prmtr[3] = new System.Data.OleDb.OleDbParameter("@TeleNums", System.Data.OleDb.OleDbType.VarChar, 100);
                prmtr[3].Value = eachContactRow["TeleNums"];

                prmtr[4] = new System.Data.OleDb.OleDbParameter("@eMailId", System.Data.OleDb.OleDbType.VarChar, 75);
                prmtr[4].Value = eachContactRow["EmaiID"];

                prmtr[5] = new System.Data.OleDb.OleDbParameter("@IsDefault", System.Data.OleDb.OleDbType.Boolean);
                prmtr[5].Value = eachContactRow["IsDefault"];

                prmtr[6] = new System.Data.OleDb.OleDbParameter("@ContId", System.Data.OleDb.OleDbType.Integer);
                prmtr[6].Value = contId;

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, 
                    "spInsuBranContUpdate", prmtr);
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

        /// <summary>
        /// Removes the insurer, its rows in the three extra tables SaveInsurer fills, and then its
        /// branches and contacts. The six statements run in order with no IDbTransaction argument.
        /// An exception ends the sequence and is rethrown, so true is returned only when all six
        /// ran.
        /// </summary>
        internal bool DeleteMasterDetail(object insuID)
        {
            bool isDeletedSuccessfully = false;
            try
            {
                dataLibrary.ExecuteNonQuery(CommandType.Text, "Exec spInsurerDelete " +
                    System.Convert.ToInt32(insuID));

                // This and the next two deletes clear the UXInsuDefaSeleSett, SXNAVDateImpoRule
                // and SXNAVDataImpoLog rows that SaveInsurer added for this InsuId.
                dataLibrary.ExecuteNonQuery(CommandType.Text, "DELETE FROM UXInsuDefaSeleSett WHERE InsuId=" +
                    System.Convert.ToInt32(insuID));
                dataLibrary.ExecuteNonQuery(CommandType.Text, "DELETE FROM SXNAVDateImpoRule WHERE InsuId=" +
                    System.Convert.ToInt32(insuID));
                dataLibrary.ExecuteNonQuery(CommandType.Text, "DELETE FROM SXNAVDataImpoLog WHERE InsuId=" +
                    System.Convert.ToInt32(insuID));

                // Branches and then contacts are removed by the insurer ID, not by BranID as in
                // SaveInsurerBranchContact.
                dataLibrary.ExecuteNonQuery(CommandType.Text, "Exec spInsurerBranDelete " +
                    System.Convert.ToInt32(insuID));

                dataLibrary.ExecuteNonQuery(CommandType.Text, "Exec spInsurerContDelete " +
                    System.Convert.ToInt32(insuID));

                isDeletedSuccessfully = true;
            }
            catch
            {
                throw;
            }
            return isDeletedSuccessfully;
        }
        #endregion

    }

}
