/*
 * Exercises the family and medical history masters against the database that DatabaseTest
 * provides. Each test builds rows through the masters' own Get methods, saves them, and checks the
 * result with raw table counts or by reading the rows back. SaveFamily and SaveMedical are the
 * shared setup steps. Both return the highest stored ID, which the tests treat as the ID just
 * saved, so they rely on IDs growing with each insert. The tests cover key-list sorting, resaving,
 * deletion, duplicate validation and a failed save leaving stored data unchanged.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.VMGold;
using Xunit;

namespace VMGold.Tests
{
    public class HistoryTests : DatabaseTest
    {
        /// <summary>
        /// Shared history date; the validation test saves on it and then checks new rows against
        /// the same value.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2020, 1, 15);
        /// <summary>
        /// Both masters are created for each test from the base class's DataLib.
        /// </summary>
        private readonly FamilyHistoryMaster families;
        private readonly MedicalHistoryMaster medicals;

        public HistoryTests()
        {
            families = new FamilyHistoryMaster(DataLib);
            medicals = new MedicalHistoryMaster(DataLib);
        }

        /// <summary>
        /// Saves a history for the member and date with three relatives. Two are marked NewRow and
        /// one is marked Deleted, and the first test shows the Deleted one is never written. The
        /// null keys give a blank master row and an empty memberTable to fill. The return value is
        /// MAX(FamiHistID), so it is the new ID only while IDs increase with each save.
        /// </summary>
        private int SaveFamily(int member, DateTime date)
        {
            DataRow history = families.GetMasterRow(null);
            history["MembID"] = member;
            history["HistDate"] = date;
            history["ModiBy"] = 1;
            DataSet details = families.GetDetailData(null);
            DataTable relatives = details.Tables["memberTable"];
            AddRow(relatives, "RelaCode", 1, "PresAge", 60, "Health", "Good", "RowStatus", (byte)RowStatus.NewRow);
            AddRow(relatives, "RelaCode", 2, "DeatAge", 70, "DeatCase", "Heart", "RowStatus", (byte)RowStatus.NewRow);
            // Marked Deleted, so only the two rows above should reach the detail table.
            AddRow(relatives, "RelaCode", 3, "PresAge", 30, "RowStatus", (byte)RowStatus.Deleted);
            Assert.True(families.SaveMasterDetail(history, details));
            return Convert.ToInt32(Scalar("SELECT MAX(FamiHistID) FROM UCGrouFamiHist"));
        }

        private int SaveMedical(int member, DateTime date, string doctor)
        {
            // A string key still yields a blank row, as the assertion requires, so the save below
            // inserts instead of updating.
            DataRow history = medicals.GetMasterRow("7");
            Assert.Equal(DBNull.Value, history["MediHistID"]);
            history["MembId"] = member;
            history["HistDate"] = date;
            history["Doctor"] = doctor;
            history["BlooGrou"] = "O+";
            history["Height"] = "170";
            // An exam date three days earlier lets the read-back test tell the two date columns
            // apart.
            history["ExamDate"] = date.AddDays(-3);
            // The medical master has no detail set, so null is passed for it.
            Assert.True(medicals.SaveMasterDetail(history, null));
            return Convert.ToInt32(Scalar("SELECT MAX(MediHistID) FROM UCGrouMediHist"));
        }

        [Fact]
        public void FamilyHistoryIsStoredWithItsRelativesButNotTheDeletedOne()
        {
            // Key 5 is not stored yet, so a blank row and an empty relative table come back
            // instead of a failure.
            Assert.Equal(DBNull.Value, families.GetMasterRow(5)["FamiHistID"]);
            Assert.Empty(families.GetDetailData(5).Tables["memberTable"].Rows);

            // The database starts empty, so the first two saves get IDs 1 and 2.
            Assert.Equal(1, SaveFamily(7, Day));
            Assert.Equal(2, SaveFamily(8, Day));

            // Three relatives were added but one was marked Deleted, which leaves two rows for
            // history 1, and RelaCode 3 never appears.
            Assert.Equal(2, Count("UCGrouFamiHistDeta WHERE FamiHistID = 1"));
            Assert.Equal(0, Count("UCGrouFamiHistDeta WHERE RelaCode = 3"));
        }

        [Fact]
        public void FamilyKeyRowsFollowTheSortColumnAndTheHistoryLoadsBack()
        {
            int later = SaveFamily(3, new DateTime(2021, 5, 1));
            int earlier = SaveFamily(9, new DateTime(2019, 5, 1));

            // The history saved first carries the later date. With an empty sort the keys come in
            // save order, while sorting on HistDate puts the older date first and reverses it.
            Assert.Equal(new object[] { later, earlier }, Column(families.GetMasterKeyData(""), "FamiHistID"));
            Assert.Equal(new object[] { earlier, later }, Column(families.GetMasterKeyData("HistDate"), "FamiHistID"));
            Assert.Equal(new DateTime(2019, 5, 1), families.GetMasterRow(earlier)["HistDate"]);
            DataTable relatives = families.GetDetailData(earlier).Tables["memberTable"];
            // Relatives load back in saved order; the second one had only death details, so its
            // Health is DBNull.
            Assert.Equal(new object[] { "Good", DBNull.Value }, Column(relatives, "Health"));
            Assert.Equal("Heart", relatives.Rows[1]["DeatCase"]);
        }

        [Fact]
        public void SavingAFamilyHistoryAgainReplacesItsRelatives()
        {
            int id = SaveFamily(7, Day);
            DataRow history = families.GetMasterRow(id);
            DataSet details = families.GetDetailData(id);
            // The loaded rows keep their loaded RowStatus, yet the asserts below show that the
            // edit and the added fourth relative both end up stored under the same ID.
            details.Tables["memberTable"].Rows[0]["Health"] = "Diabetic";
            AddRow(details.Tables["memberTable"], "RelaCode", 4, "PresAge", 35, "RowStatus", (byte)RowStatus.NewRow);

            Assert.True(families.SaveMasterDetail(history, details));

            // Still one master row, so the second save updated the history instead of inserting
            // another.
            Assert.Equal(1, Count("UCGrouFamiHist"));
            Assert.Equal(new object[] { "Diabetic", DBNull.Value, DBNull.Value }, Column(families.GetDetailData(id).Tables["memberTable"], "Health"));
            Assert.Equal(1, Count("UCGrouFamiHistDeta WHERE FamiHistID = ? AND RelaCode = 4", id));
        }

        [Fact]
        public void DeletingAFamilyHistoryRemovesItsRelatives()
        {
            int id = SaveFamily(7, Day);
            int other = SaveFamily(8, Day);

            // A second history exists so that the checks below show only the given ID's master and
            // detail rows go.
            Assert.True(families.DeleteMasterDetail(id));

            Assert.Equal(0, Count("UCGrouFamiHist WHERE FamiHistID = ?", id));
            Assert.Equal(0, Count("UCGrouFamiHistDeta WHERE FamiHistID = ?", id));
            Assert.Equal(2, Count("UCGrouFamiHistDeta WHERE FamiHistID = ?", other));
        }

        [Fact]
        public void MedicalHistoryIsStoredAndReadBackFieldForField()
        {
            // A non-numeric key also returns a blank row, and the medical master returns no detail
            // data at all.
            Assert.Equal(DBNull.Value, medicals.GetMasterRow("abc")["MediHistID"]);
            Assert.Null(medicals.GetDetailData(1));

            Assert.Equal(1, SaveMedical(7, Day, "Dr Rao"));
            int id = SaveMedical(8, Day, "Dr Iyer");

            DataRow stored = medicals.GetMasterRow(id);
            Assert.Equal(2, id);
            Assert.Equal(8, stored["MembID"]);
            Assert.Equal(Day, stored["HistDate"]);
            Assert.Equal(Day.AddDays(-3), stored["ExamDate"]);
            // MensDate was never set, so it reads back as DBNull.
            Assert.Equal(new object[] { "Dr Iyer", "O+", "170", DBNull.Value }, new[] { stored["Doctor"], stored["BlooGrou"], stored["Height"], stored["MensDate"] });
        }

        [Fact]
        public void MedicalKeyRowsFollowTheSortColumn()
        {
            int first = SaveMedical(9, Day, "Dr Bose");
            int second = SaveMedical(3, Day, "Dr Anand");
            SaveMedical(5, Day, "Dr Chawla");

            // The empty sort orders by MembID, giving 3, 5, 9 against save order 9, 3, 5. Sorting
            // on Doctor puts the second save first. first + 2 assumes the three saves took
            // consecutive IDs.
            Assert.Equal(new object[] { 3, 5, 9 }, Column(medicals.GetMasterKeyData(""), "MembID"));
            Assert.Equal(new object[] { second, first, first + 2 }, Column(medicals.GetMasterKeyData("Doctor"), "MediHistID"));
        }

        [Fact]
        public void SavingAMedicalHistoryAgainKeepsItsID()
        {
            int id = SaveMedical(7, Day, "Dr Rao");
            DataRow history = medicals.GetMasterRow(id);
            history["Doctor"] = "Dr Sen";
            history["Pulse"] = "72";

            Assert.True(medicals.SaveMasterDetail(history, null));

            // One row in the table shows the resave updated in place; the filtered count checks
            // both the new values and the untouched blood group.
            Assert.Equal(1, Count("UCGrouMediHist"));
            Assert.Equal(1, Count("UCGrouMediHist WHERE MediHistID = ? AND Doctor = 'Dr Sen' AND Pulse = '72' AND BlooGrou = 'O+'", id));
        }

        [Fact]
        public void DeletingAMedicalHistoryRemovesItAndANullKeyDeletesNothing()
        {
            int id = SaveMedical(7, Day, "Dr Rao");
            SaveMedical(8, Day, "Dr Sen");

            // A null key reports success but removes nothing, so both rows remain.
            Assert.True(medicals.DeleteMasterDetail(null));
            Assert.Equal(2, Count("UCGrouMediHist"));
            Assert.True(medicals.DeleteMasterDetail(id));
            Assert.Equal(0, Count("UCGrouMediHist WHERE MediHistID = ?", id));
            Assert.Equal(1, Count("UCGrouMediHist"));
        }

        [Fact]
        public void ValidationRefusesANewHistoryOfTheSameMemberAndDate()
        {
            // One stored family and one medical history for member 7 on Day; fresh rows with the
            // same member and date must then be refused by each master.
            SaveFamily(7, Day);
            SaveMedical(7, Day, "Dr Rao");
            DataRow family = families.GetMasterRow(null), medical = medicals.GetMasterRow(null);
            foreach (DataRow row in new[] { family, medical })
            {
                row["MembID"] = 7;
                row["HistDate"] = Day;
            }
            Assert.False(families.ValidateMasterDetail(family));
            Assert.False(medicals.ValidateMasterDetail(medical));

            // One day later the rows no longer clash, and a stored row validated as it is also
            // passes instead of clashing with itself.
            family["HistDate"] = medical["HistDate"] = Day.AddDays(1);
            Assert.True(families.ValidateMasterDetail(family));
            Assert.True(medicals.ValidateMasterDetail(medical));
            Assert.True(families.ValidateMasterDetail(families.GetMasterRow(1)));
        }

        [Fact]
        public void AFailedMedicalSaveLeavesTheStoredRecordAsItWas()
        {
            int id = SaveMedical(7, Day, "Dr Rao");
            DataRow history = medicals.GetMasterRow(id);
            history["Doctor"] = "Dr Sen";
            // Clearing the member makes the save throw; the stored row must still hold the earlier
            // doctor and member.
            history["MembId"] = DBNull.Value;

            Assert.ThrowsAny<Exception>(() => medicals.SaveMasterDetail(history, null));

            Assert.Equal(1, Count("UCGrouMediHist WHERE MediHistID = ? AND Doctor = 'Dr Rao' AND MembID = 7", id));
        }
    }
}
