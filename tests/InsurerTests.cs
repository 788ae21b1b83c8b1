/*
 * Drives the insurer master through a full cycle against the test database: insert with branches
 * and contacts, load, resave by RowStatus, delete, validate clashes and undo a failing save.
 * SaveNew is the common setup. It fills two branches and two contacts and links each contact to
 * its branch through matching BranchIndex and BranchContactIndex values. It then returns the
 * highest stored InsuID. A new insurer also gets rows in three setting tables, which the insert
 * and delete tests check alongside the branch tables.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.VMGold;
using Xunit;

namespace VMGold.Tests
{
    public class InsurerTests : DatabaseTest
    {
        private readonly InsurerMaster insurers;

        public InsurerTests()
        {
            insurers = new InsurerMaster(DataLib);
        }

        /// <summary>
        /// Key 0 gives a blank insurer and empty detail tables. Contact index i points at branch
        /// index i, so Branch1 gets firstContact and Branch2 gets the second contact. A null
        /// firstContact lets the last test force a failing insert.
        /// </summary>
        private int SaveNew(string name, string shortName, string firstContact = "Asha")
        {
            DataRow insurer = insurers.GetMasterRow(0);
            insurer["InsuName"] = name;
            insurer["InsuShorName"] = shortName;
            insurer["InsuWebSiteURL"] = "www." + shortName + ".in";
            DataSet details = insurers.GetDetailData(0);
            for (int index = 1; index <= 2; index++)
            {
                // Only the first branch is flagged as default, while both contacts are.
                AddRow(details.Tables["branchTable"], "BranName", "Branch" + index, "City", "Pune", "IsDefault", index == 1,
                    "RowStatus", (byte)RowStatus.NewRow, "BranchIndex", index);
                AddRow(details.Tables["branchContactTable"], "ContName", index == 1 ? firstContact : "Ravi", "Designation", "Manager",
                    "EmaiID", "c" + index + "@x.in", "IsDefault", true, "RowStatus", (byte)RowStatus.NewRow, "BranchContactIndex", index);
            }
            Assert.True(insurers.SaveMasterDetail(insurer, details));
            return Convert.ToInt32(Scalar("SELECT MAX(InsuID) FROM UXInsuMast"));
        }

        [Fact]
        public void NewInsurerIsStoredWithBranchesContactsAndItsSettingRows()
        {
            // Key 42 is absent: a blank master row and no branches, yet the contact table already
            // carries the BranchContactIndex column that SaveNew fills.
            DataRow empty = insurers.GetMasterRow(42);
            DataSet emptyDetails = insurers.GetDetailData(42);
            Assert.Equal(DBNull.Value, empty["InsuID"]);
            Assert.Empty(emptyDetails.Tables["branchTable"].Rows);
            Assert.True(emptyDetails.Tables["branchContactTable"].Columns.Contains("BranchContactIndex"));

            int id = SaveNew("Life Insurance Corporation", "LIC");

            Assert.Equal(1, id);
            Assert.Equal(2, Count("UXInsuBranMast WHERE InsuID = 1"));
            // The join checks that each contact was stored under the BranID generated for its own
            // branch, and that the contact row carries the insurer ID too.
            Assert.Equal(1, Count("UXInsuBranContMast C INNER JOIN UXInsuBranMast B ON C.BranID = B.BranID WHERE B.BranName = 'Branch1' AND C.ContName = 'Asha' AND C.InsuID = 1"));
            Assert.Equal(1, Count("UXInsuBranContMast C INNER JOIN UXInsuBranMast B ON C.BranID = B.BranID WHERE B.BranName = 'Branch2' AND C.ContName = 'Ravi'"));
            // Saving a new insurer also adds one row each to the import rule, import log and
            // default selection tables.
            Assert.Equal(1, Count("SXNAVDateImpoRule WHERE InsuId = 1"));
            Assert.Equal(1, Count("SXNAVDataImpoLog WHERE InsuId = 1"));
            Assert.Equal(1, Count("UXInsuDefaSeleSett WHERE InsuId = 1 AND UserId = 0 AND InsuInde = 1"));
        }

        [Fact]
        public void KeyRowsFollowTheSortColumnAndOneInsurerLoadsBack()
        {
            SaveNew("Bajaj Allianz", "ZB");
            int id = SaveNew("Aviva Life", "ZZ");
            SaveNew("Canara HSBC", "AA");

            // A blank sort string gives the same order as InsuName. Sorting on the short name
            // reverses it here, because the short names were chosen in the opposite order to the
            // names.
            Assert.Equal(new object[] { "Aviva Life", "Bajaj Allianz", "Canara HSBC" }, Column(insurers.GetMasterKeyData(" "), "InsuName"));
            Assert.Equal(new object[] { "Aviva Life", "Bajaj Allianz", "Canara HSBC" }, Column(insurers.GetMasterKeyData("InsuName"), "InsuName"));
            Assert.Equal(new object[] { "Canara HSBC", "Bajaj Allianz", "Aviva Life" }, Column(insurers.GetMasterKeyData("InsuShorName"), "InsuName"));

            Assert.Equal("ZZ", insurers.GetMasterRow(id)["InsuShorName"]);
            DataSet details = insurers.GetDetailData(id);
            Assert.Equal(2, details.Tables["branchTable"].Rows.Count);
            DataRow contact = details.Tables["branchContactTable"].Rows[0];
            // After loading, BranchContactIndex holds the contact's stored BranID, and contacts of
            // the kept branch are matched through it on the next save.
            Assert.Equal(contact["BranID"], contact["BranchContactIndex"]);
            Assert.Equal("Asha", contact["ContName"]);
            Assert.True((bool)contact["IsDefault"]);
        }

        [Fact]
        public void SavingAgainAppliesEachRowStatus()
        {
            // An insurer and a branch numbered past 127, as a long-used database has them.
            Run("INSERT INTO UXInsuMast (InsuID, InsuName, InsuShorName) VALUES (200, 'Seed', 'SEED')");
            Run("INSERT INTO UXInsuBranMast (BranID, InsuID, BranName) VALUES (300, 200, 'Seed')");
            int id = SaveNew("HDFC Life", "HDFC");
            // A second insurer, whose first contact has the same name, lets the later counts show
            // the edits stayed within this insurer.
            SaveNew("Other", "OTH");
            DataRow insurer = insurers.GetMasterRow(id);
            DataSet details = insurers.GetDetailData(id);
            // The first branch is edited and the second deleted; the final count shows the deleted
            // branch's contact goes with it.
            DataRow kept = details.Tables["branchTable"].Rows[0], dropped = details.Tables["branchTable"].Rows[1];
            DataTable contacts = details.Tables["branchContactTable"];
            insurer["InsuName"] = "HDFC Standard Life";
            kept["City"] = "Mumbai";
            kept["RowStatus"] = (byte)RowStatus.ModifiedRow;
            dropped["RowStatus"] = (byte)RowStatus.DeletedRow;
            contacts.Rows[0]["Designation"] = "Head";
            contacts.Rows[0]["RowStatus"] = (byte)RowStatus.ModifiedRow;
            // Both new contacts point at the kept branch through the BranchIndex it was loaded
            // with.
            AddRow(contacts, "ContName", "Meera", "RowStatus", (byte)RowStatus.NewRow, "BranchContactIndex", kept["BranchIndex"]);
            AddRow(contacts, "ContName", "Gone", "RowStatus", (byte)RowStatus.NewRow, "BranchContactIndex", kept["BranchIndex"]);
            Assert.True(insurers.SaveMasterDetail(insurer, details));

            details = insurers.GetDetailData(id);
            contacts = details.Tables["branchContactTable"];
            // After the reload the contacts are the edited one and the two added ones, because the
            // dropped branch's contact is gone, so row 2 is the last one added.
            contacts.Rows[2]["RowStatus"] = (byte)RowStatus.DeletedRow;
            details.Tables["branchTable"].Rows[0]["RowStatus"] = (byte)RowStatus.ModifiedRow;
            Assert.True(insurers.SaveMasterDetail(insurers.GetMasterRow(id), details));

            Assert.Equal("HDFC Standard Life", insurers.GetMasterRow(id)["InsuName"]);
            Assert.Equal(1, Count("UXInsuBranMast WHERE InsuID = ? AND City = 'Mumbai'", id));
            // One branch is left with two contacts: the edited first contact and the one added
            // contact that was not deleted.
            Assert.Equal(1, Count("UXInsuBranMast WHERE InsuID = ?", id));
            Assert.Equal(2, Count("UXInsuBranContMast WHERE InsuID = ?", id));
            Assert.Equal(1, Count("UXInsuBranContMast WHERE ContName = 'Asha' AND Designation = 'Head'"));
            Assert.Equal(1, Count("UXInsuBranContMast WHERE ContName = 'Meera' AND BranID = ?", kept["BranID"]));
            Assert.Equal(0, Count("UXInsuBranContMast WHERE ContName = 'Gone' OR BranID = ?", dropped["BranID"]));
        }

        [Fact]
        public void DeleteRemovesTheInsurerAndAllItsRows()
        {
            int id = SaveNew("Tata AIA", "TATA");
            int other = SaveNew("Max Life", "MAX");

            Assert.True(insurers.DeleteMasterDetail(id));

            foreach (string table in new[] { "UXInsuMast", "UXInsuBranMast", "UXInsuBranContMast", "UXInsuDefaSeleSett", "SXNAVDateImpoRule", "SXNAVDataImpoLog" })
            {
                // Each table SaveNew touched must lose this insurer's rows while the other insurer
                // keeps its own.
                Assert.Equal(0, Count(table + " WHERE InsuID = ?", id));
                Assert.NotEqual(0, Count(table + " WHERE InsuID = ?", other));
            }
        }

        [Fact]
        public void ValidationRefusesAnotherInsurerWithTheSameNameOrShortName()
        {
            int id = SaveNew("SBI Life", "SBI");
            DataRow fresh = insurers.GetMasterRow(0);
            fresh["InsuName"] = "Kotak Life";
            fresh["InsuShorName"] = "KOTAK";
            // A new row is refused if either the name or the short name matches a stored insurer;
            // the stored insurer itself still validates.
            Assert.True(insurers.ValidateMasterDetail(fresh));
            fresh["InsuShorName"] = "SBI";
            Assert.False(insurers.ValidateMasterDetail(fresh));
            fresh["InsuName"] = "SBI Life";
            fresh["InsuShorName"] = "KOTAK";
            Assert.False(insurers.ValidateMasterDetail(fresh));
            Assert.True(insurers.ValidateMasterDetail(insurers.GetMasterRow(id)));
        }

        [Fact]
        public void AFailingStepLeavesNothingStored()
        {
            // The null contact name makes an insert fail partway through the save. The empty
            // tables afterwards show that the inserts made earlier in the same save were undone as
            // well.
            Assert.Throws<OleDbException>(() => SaveNew("Broken", "BRK", firstContact: null));

            foreach (string table in new[] { "UXInsuMast", "UXInsuBranMast", "UXInsuBranContMast", "UXInsuDefaSeleSett", "SXNAVDateImpoRule" })
                Assert.Equal(0, Count(table));
        }
    }
}
