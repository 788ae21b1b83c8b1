/*
 * Tests CommissionMaster, whose saves and deletes are expected to recompute the receivables of the
 * policies a master covers. Policy writes a policy, its premium schedule, member, deposit and a
 * receivable of 7 marked reconciled straight into the tables, and SaveMaster stores a master
 * through the class. A receivable still at 7 after a save was left alone. Any other value is the
 * covering band's rate times the premium, such as 10% of 1000 giving 100. Other tests check
 * EndDate, tolerance on IsReco and key-row order.
 */
using System;
using System.Data;
using System.Globalization;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.VMGold;
using Xunit;

namespace VMGold.Tests
{
    public class CommissionTests : DatabaseTest
    {
        /// <summary>
        /// Once both are stored, First is expected to end on 2011-12-31, the day before Second.
        /// </summary>
        private static readonly DateTime First = new DateTime(2010, 4, 1), Second = new DateTime(2012, 1, 1);
        private readonly CommissionMaster commissions;

        public CommissionTests()
        {
            commissions = new CommissionMaster(DataLib);
        }

        /// <summary>A master of product 1, term 10 to 20, age 18 to 60, modes M and Q, top-up at 2%,
        /// with years 1-3 at the low rate and 4 onward (left empty) at the high rate; a band of 99% for
        /// every year is marked deleted before it was stored.</summary>
        private int SaveMaster(DateTime wefDate, double lowRate, double highRate)
        {
            DataRow master = commissions.GetMasterRow(0);
            foreach (object[] value in new[] { new object[] { "ProdID", 1 }, new object[] { "InsuID", 1 }, new object[] { "wefDate", wefDate },
                new object[] { "TermFrom", 10 }, new object[] { "TermTo", 20 }, new object[] { "AgeFrom", 18 }, new object[] { "AgeTo", 60 },
                new object[] { "PaymMode", "M|Q" }, new object[] { "TopUpRate", 2.0 }, new object[] { "ModiBy", 1 } })
                master[(string)value[0]] = value[1];
            DataSet details = commissions.GetDetailData(0);
            // This band is RowDeleted before any save; no receivable below comes out at 99% of its
            // premium, so it must be neither stored nor applied.
            AddRow(details.Tables["CommissionTable"], "PoliYearFrom", 1, "PoliYearTo", 100, "CommRate", 99.0, "RowStatus", (byte)RowStatus.RowDeleted);
            AddRow(details.Tables["CommissionTable"], "PoliYearFrom", 1, "PoliYearTo", 3, "CommRate", lowRate, "RowStatus", (byte)RowStatus.NewRow);
            // Left empty, PoliYearTo is expected to be stored as 100, which opens the band to
            // every later year.
            AddRow(details.Tables["CommissionTable"], "PoliYearFrom", 4, "CommRate", highRate, "RowStatus", (byte)RowStatus.NewRow);
            Assert.True(commissions.SaveMasterDetail(master, details));
            return Convert.ToInt32(Scalar("SELECT MAX(CommID) FROM UXcommRateMast"));
        }

        /// <summary>A policy of a member born in 1980 with one receivable of 7, not yet reconciled away.</summary>
        private void Policy(int key, DateTime commDate, int year, double premium, string mode = "M", int product = 1, int term = 15,
            string tranType = "P", int insurer = 1, object received = null)
        {
            Run("INSERT INTO UXPolicy (PoliKey, ProdId, InsuId, MembId, CommDate, DueDate, Term, PremTerm, SumAssu, PaymMode) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                key, product, insurer, key, commDate, commDate, term, term, 100000.0, mode);
            Run("INSERT INTO UXPoliPremSche (PoliKey, DueDate, AnnuPrem) VALUES (?, ?, ?)", key, commDate, premium);
            // Born mid-1980, the member is 31 by calendar years in 2011, inside the ages 18 to 60.
            Run("INSERT INTO UCGrouDeta (MembId, BirtDate) VALUES (?, ?)", key, new DateTime(1980, 6, 1));
            Run("INSERT INTO UXPremDepo (PremDepoKey, PoliKey, TranType) VALUES (?, ?, ?)", key, key, tranType);
            Run("INSERT INTO UXCommReceivable (ReceivableID, PremDepoKey, PoliYear, Premium, CommReceivable, IsReco) VALUES (?, ?, ?, ?, 7, TRUE)", key, key, year, premium);
            if (received != null)
                Run("INSERT INTO UXCommReceived (ReceivableID, CommReceived) VALUES (?, ?)", key, received);
        }

        private double Receivable(int key)
        {
            return Convert.ToDouble(Scalar("SELECT CommReceivable FROM UXCommReceivable WHERE ReceivableID = ?", key));
        }

        private bool IsReco(int key)
        {
            return Convert.ToBoolean(Scalar("SELECT IsReco FROM UXCommReceivable WHERE ReceivableID = ?", key));
        }

        [Fact]
        public void NewMasterIsStoredAndRecalculatesTheReceivablesItCovers()
        {
            DateTime date = new DateTime(2011, 1, 1);
            // Year 2 falls in the 1–3 band: 1000 × 10% = 100; year 5 falls in the open band: 1000
            // × 5% = 50.
            Policy(1, date, 2, 1000);
            Policy(2, date, 5, 1000);
            // A T deposit is charged at the 2% top-up rate: 2000 × 2% = 40.
            Policy(3, date, 1, 2000, tranType: "T");
            // These four miss the master: mode Y is neither M nor Q, product 2 differs, term 25
            // exceeds 20, and a 2009 start precedes the 2010 wefDate; each keeps 7.
            Policy(4, date, 1, 1000, mode: "Y");
            Policy(5, date, 1, 1000, product: 2);
            Policy(6, date, 1, 1000, term: 25);
            Policy(7, new DateTime(2009, 1, 1), 1, 1000);

            int id = SaveMaster(First, 10, 5);

            Assert.Equal(new DateTime(2099, 12, 31), commissions.GetMasterRow(id)["EndDate"]);
            Assert.Equal(1, Count("UXcommRateDeta WHERE CommID = ? AND PoliYearFrom = 4 AND PoliYearTo = 100 AND CommRate = 5", id));
            Assert.Equal(1, Count("UXcommRateDeta WHERE CommID = ? AND PoliYearFrom = 1 AND PoliYearTo = 3 AND CommRate = 10", id));
            Assert.Equal(new[] { 100.0, 50.0, 40.0, 7, 7, 7, 7 }, new[] { Receivable(1), Receivable(2), Receivable(3), Receivable(4), Receivable(5), Receivable(6), Receivable(7) });
        }

        /// <summary>A month-first culture, and one that writes a decimal comma.</summary>
        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        public void SavingWorksUnderAnotherCulture(string culture)
        {
            // Month-first dates and a decimal comma must not change the result: 1001 × 10% still
            // gives 100.1, and the end date is still 2099-12-31.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            Policy(1, new DateTime(2011, 1, 1), 2, 1001);

            int id = SaveMaster(First, 10, 5);

            Assert.Equal(new DateTime(2099, 12, 31), commissions.GetMasterRow(id)["EndDate"]);
            Assert.Equal(100.1, Receivable(1), 6);
        }

        [Fact]
        public void ToleranceDecidesWhichReceivablesStayReconciled()
        {
            // Insurer 1 allows receipts up to 5 over the receivable and none under.
            Run("INSERT INTO UXCommTolerance (InsuId, CommToleAmou, IsPlusTole, IsMinuTole) VALUES (1, 5, TRUE, FALSE)");
            DateTime date = new DateTime(2011, 1, 1);
            // Against the recomputed 100, 104 is within the 5 over and stays reconciled. 96 is
            // under and 110 is 10 over, so both lose IsReco, and 96's receivable still becomes
            // 100.
            Policy(1, date, 1, 1000, received: 104.0);
            Policy(2, date, 1, 1000, received: 96.0);
            Policy(3, date, 1, 1000, received: 110.0);
            // Insurer 2 has no tolerance row, so only the exact 100 stays reconciled.
            Policy(4, date, 1, 1000, insurer: 2, received: 100.0);
            Policy(5, date, 1, 1000, insurer: 2, received: 101.0);

            SaveMaster(First, 10, 5);

            Assert.True(IsReco(1));
            Assert.False(IsReco(2));
            Assert.False(IsReco(3));
            Assert.True(IsReco(4));
            Assert.False(IsReco(5));
            Assert.Equal(100.0, Receivable(2));
        }

        /// <summary>Saved in either order, the earlier master ends before the later one, and each
        /// save recalculates only the receivables in the saved master's own window.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EachMasterTakesItsOwnWindow(bool backDated)
        {
            Policy(1, new DateTime(2011, 6, 1), 1, 1000);
            Policy(2, new DateTime(2012, 6, 1), 1, 1000);
            // Masters numbered past 32767, as a long-used database has them.
            Run("INSERT INTO UXcommRateMast (CommID, ProdID, wefDate) VALUES (40000, 9, ?)", First);
            // SaveMaster returns MAX(CommID), so new ids must come after 40000; the product-9
            // master on First's date must not take part.
            int second = backDated ? SaveMaster(Second, 20, 15) : 0;
            int first = SaveMaster(First, 10, 5);

            if (!backDated)
                second = SaveMaster(Second, 20, 15);

            // However the saves were ordered, policy 1 (June 2011) gets 10% of 1000 under the
            // first master and policy 2 (June 2012) gets 20% under the second.
            Assert.Equal(new DateTime(2011, 12, 31), commissions.GetMasterRow(first)["EndDate"]);
            Assert.Equal(new DateTime(2099, 12, 31), commissions.GetMasterRow(second)["EndDate"]);
            Assert.Equal(100.0, Receivable(1));
            Assert.Equal(200.0, Receivable(2));
        }

        [Fact]
        public void KeyRowsMasterRowAndBandsReadBack()
        {
            int first = SaveMaster(First, 10, 5);
            // On product 2 the first master sorts after the second by ProdID, though before it by
            // wefDate.
            Run("UPDATE UXcommRateMast SET ProdID = 2 WHERE CommID = ?", first);
            int second = SaveMaster(Second, 20, 15);

            DataTable byDate = commissions.GetMasterKeyData("wefDate");
            Assert.Equal(new object[] { first, second }, Column(byDate, "CommID"));
            Assert.Equal(new object[] { second, first }, Column(commissions.GetMasterKeyData("ProdID"), "CommID"));
            Assert.Equal("M|Q", commissions.GetMasterRow(second)["PaymMode"]);
            // Only the two stored bands come back; the 99% band marked deleted is absent.
            Assert.Equal(new object[] { 20.0, 15.0 }, Column(commissions.GetDetailData(second).Tables["CommissionTable"], "CommRate"));
            Assert.Equal(DBNull.Value, commissions.GetMasterRow(99)["CommID"]);
        }

        [Fact]
        public void DeletingTheLaterMasterReopensTheEarlierAndRecalculatesFromIt()
        {
            Policy(1, new DateTime(2012, 6, 1), 5, 1000);
            Policy(2, new DateTime(2012, 6, 1), 1, 2000, tranType: "T");
            int first = SaveMaster(First, 10, 5);
            // The stored top-up of 3%, not the 2% it was saved with, must drive the recalculation
            // after the delete.
            Run("UPDATE UXcommRateMast SET TopUpRate = 3 WHERE CommID = ?", first);
            int second = SaveMaster(Second, 20, 15);
            // Year 5 under the second master: 1000 × 15% = 150.
            Assert.Equal(150.0, Receivable(1));

            Assert.True(commissions.DeleteMasterDetail(second));

            Assert.Equal(0, Count("UXcommRateMast WHERE CommID = ?", second));
            Assert.Equal(0, Count("UXcommRateDeta WHERE CommID = ?", second));
            // The earlier master is open again to 2099-12-31 and its rates return: 1000 × 5% = 50,
            // and the top-up 2000 × 3% = 60.
            Assert.Equal(new DateTime(2099, 12, 31), commissions.GetMasterRow(first)["EndDate"]);
            Assert.Equal(50.0, Receivable(1));
            Assert.Equal(60.0, Receivable(2));
        }

        [Fact]
        public void ValidationRefusesASecondMasterWithTheSameProductDateAndBounds()
        {
            SaveMaster(First, 10, 5);
            DataRow master = commissions.GetMasterRow(1);
            // With CommID cleared, the stored master looks new and clashes with itself on product,
            // date and bounds; clearing AgeTo changes the bounds, so it passes.
            master["CommID"] = DBNull.Value;
            Assert.False(commissions.ValidateMasterDetail(master));
            master["AgeTo"] = DBNull.Value;
            Assert.True(commissions.ValidateMasterDetail(master));
            Assert.True(commissions.ValidateMasterDetail(commissions.GetMasterRow(1)));
        }
    }
}
