/*
 * Tests ProductCashFlowMaster, whose rules are addressed by a text key of id, bar and source
 * letter: D for default rows and U for user rows. SaveNew builds each rule through the class
 * itself, and the tests read results back through it or count stored rows with the base helpers.
 * On a later save, the RowStatus byte on each detail row steers what happens to that row.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.VMGold;
using Xunit;

namespace VMGold.Tests
{
    public class CashFlowTests : DatabaseTest
    {
        private readonly ProductCashFlowMaster cashFlows;

        public CashFlowTests()
        {
            cashFlows = new ProductCashFlowMaster(DataLib);
        }

        /// <summary>
        /// Every flow has the same product, years 1 to 10 and 5 percent, so only the description
        /// and the source tell rows apart, which is why assertions compare CashFlowDesc.
        /// </summary>
        private static DataRow AddFlow(DataTable rows, string source, string description, RowStatus status = RowStatus.NewRow)
        {
            return AddRow(rows, "ProdId", 1, "CashFlowFreq", 1, "AmouReceFromYear", 1, "AmouReceUptoYear", 10, "AmtExpePer", 5.0,
                "IsComp", false, "IsDefa", true, "CashFlowType", "P", "CashFlowDesc", description, "ModiBy", 1, "Source", source,
                "RowStatus", (byte)status);
        }

        /// <summary>A new rule of product 1 with default rows D1, D2 and D3, and user rows U1 and U2.</summary>
        private int SaveNew(string name, int defaults = 3, int users = 0)
        {
            // Key 0|D names no stored rule, so the row comes back blank, with PKCol DBNull as the
            // first test checks.
            DataRow rule = cashFlows.GetMasterRow("0|D");
            rule["CashFlowRuleName"] = name;
            rule["ProdId"] = 1;
            DataSet rows = cashFlows.GetDetailData("0|D");
            for (int i = 1; i <= defaults; i++)
                AddFlow(rows.Tables["productCashFlowTable"], "D", "D" + i);
            for (int i = 1; i <= users; i++)
                AddFlow(rows.Tables["productCashFlowTable"], "U", "U" + i);
            Assert.True(cashFlows.SaveMasterDetail(rule, rows));
            // The largest stored id is taken as the new rule's, which holds only while ids grow
            // with each save: on a fresh database 1, then 2.
            return Convert.ToInt32(Scalar("SELECT MAX(CashFlowRuleId) FROM SXProdCashFlowMast"));
        }

        [Fact]
        public void NewRuleIsStoredWithItsDefaultRowsStamped()
        {
            Assert.Equal(DBNull.Value, cashFlows.GetMasterRow("0|D")["PKCol"]);

            Assert.Equal(1, SaveNew("Endowment", defaults: 2));
            Assert.Equal(2, SaveNew("Money back", defaults: 2));

            Assert.Equal(new object[] { 1, 2 }, Column(cashFlows.GetDetailData("1|D").Tables["productCashFlowTable"], "CashFlowKey"));
            Assert.Equal(4, Count("UXProdCashFlowMast WHERE UpdaActi = 'U' AND ActiDateTime IS NOT NULL"));
        }

        [Fact]
        public void KeyRowsRowAndDetailsReadBackForEitherSource()
        {
            int money = SaveNew("Money back", defaults: 1);
            int endowment = SaveNew("Endowment", defaults: 2, users: 1);

            // Key rows come one per rule and source, by rule name when no sort column is given:
            // Endowment twice (D and U), then Money back once.
            Assert.Equal(new object[] { "Endowment", "Endowment", "Money back" }, Column(cashFlows.GetMasterKeyData(""), "CashFlowRuleName"));
            Assert.Equal(new object[] { "D", "U", "D" }, Column(cashFlows.GetMasterKeyData("CashFlowRuleName"), "Source"));
            Assert.Equal(new object[] { money, endowment, endowment }, Column(cashFlows.GetMasterKeyData("PKCol"), "PKCol"));
            // A sort name containing a quote is expected to give the same three rows, not an
            // error.
            Assert.Equal(3, cashFlows.GetMasterKeyData("Rule's name").Rows.Count);
            Assert.Equal("Endowment", cashFlows.GetMasterRow(endowment + "|U")["CashFlowRuleName"]);
            Assert.Equal(new object[] { "D1", "D2" }, Column(cashFlows.GetDetailData(endowment + "|D").Tables["productCashFlowTable"], "CashFlowDesc"));
            Assert.Equal(new object[] { "U1" }, Column(cashFlows.GetDetailData(endowment + "|U").Tables["productCashFlowTable"], "CashFlowDesc"));
        }

        [Fact]
        public void SavingAgainAppliesEachRowStatus()
        {
            int id = SaveNew("Endowment");
            DataRow rule = cashFlows.GetMasterRow(id + "|D");
            DataSet details = cashFlows.GetDetailData(id + "|D");
            DataTable rows = details.Tables["productCashFlowTable"];
            rows.Rows[0]["CashFlowDesc"] = "D1 changed";
            rows.Rows[0]["RowStatus"] = (byte)RowStatus.ModifiedRow;
            // An OtherSource row leaves the default rows; the asserts below find D2 in neither
            // list.
            rows.Rows[1]["RowStatus"] = (byte)RowStatus.OtherSource;
            rows.Rows[2]["CashFlowDesc"] = "D3 changed";
            // A System row is expected to keep its stored text, so D3 reads back unchanged.
            rows.Rows[2]["RowStatus"] = (byte)RowStatus.System;
            // Although it is added to the D detail set, a row with source U is still stored among
            // the user rows.
            AddFlow(rows, "U", "U1");

            Assert.True(cashFlows.SaveMasterDetail(rule, details));

            Assert.Equal(new object[] { "D1 changed", "D3" }, Column(cashFlows.GetDetailData(id + "|D").Tables["productCashFlowTable"], "CashFlowDesc"));
            Assert.Equal(new object[] { "U1" }, Column(cashFlows.GetDetailData(id + "|U").Tables["productCashFlowTable"], "CashFlowDesc"));
        }

        [Fact]
        public void SavingWithEveryRowDeletedPurgesTheUserRows()
        {
            int id = SaveNew("Endowment", defaults: 2, users: 2);
            int other = SaveNew("Money back", defaults: 1, users: 1);
            DataSet details = cashFlows.GetDetailData(id + "|D");
            // Only default rows were loaded, yet marking all of them Deleted is expected to clear
            // the rule's user rows too, while the other rule keeps its one.
            foreach (DataRow row in details.Tables["productCashFlowTable"].Rows)
                row["RowStatus"] = (byte)RowStatus.Deleted;

            Assert.True(cashFlows.SaveMasterDetail(cashFlows.GetMasterRow(id + "|D"), details));

            Assert.Equal(0, Count("UXProdCashFlowUser WHERE CashFlowRuleId = ?", id));
            Assert.Equal(1, Count("UXProdCashFlowUser WHERE CashFlowRuleId = ?", other));
        }

        [Fact]
        public void DeleteBySourceRemovesTheUserRowsOrTheWholeRule()
        {
            int id = SaveNew("Endowment", defaults: 2, users: 2);
            int other = SaveNew("Money back", defaults: 1, users: 1);

            // An unknown source letter returns false and removes nothing; U then removes only the
            // user rows, and D the whole rule from all three tables.
            Assert.False(cashFlows.DeleteMasterDetail(id + "|X"));
            Assert.Equal(2, Count("UXProdCashFlowUser WHERE CashFlowRuleId = ?", id));
            Assert.True(cashFlows.DeleteMasterDetail(id + "|U"));
            Assert.Equal(0, Count("UXProdCashFlowUser WHERE CashFlowRuleId = ?", id));
            Assert.Equal(2, Count("UXProdCashFlowMast WHERE CashFlowRuleId = ?", id));
            Assert.True(cashFlows.DeleteMasterDetail(other + "|D"));
            Assert.Equal(0, Count("SXProdCashFlowMast WHERE CashFlowRuleId = ?", other));
            Assert.Equal(0, Count("UXProdCashFlowMast WHERE CashFlowRuleId = ?", other) + Count("UXProdCashFlowUser WHERE CashFlowRuleId = ?", other));
        }

        [Fact]
        public void ValidationRefusesAStoredRuleName()
        {
            int id = SaveNew("Endowment");
            // A blank rule named like a stored one is refused, while the stored rule passes, so
            // its own name is no clash.
            DataRow rule = cashFlows.GetMasterRow("0|D");
            rule["CashFlowRuleName"] = "Endowment";
            Assert.False(cashFlows.ValidateMasterDetail(rule));
            rule["CashFlowRuleName"] = "Pension";
            Assert.True(cashFlows.ValidateMasterDetail(rule));
            Assert.True(cashFlows.ValidateMasterDetail(cashFlows.GetMasterRow(id + "|D")));
        }

        [Fact]
        public void AConnectionThatFailsSurfacesItsOwnError()
        {
            int id = SaveNew("Endowment");
            // The data source lies in a directory that does not exist, so no file can be opened
            // there.
            ProductCashFlowMaster unreachable = new ProductCashFlowMaster(
                new Bralerio.Shared.DataAccess.DataLib("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DatabasePath + ".missing/x.mdb"));

            // Both arguments are read through the working cashFlows first; only the save meets the
            // failing connection, and its error must reach the caller as OleDbException.
            Assert.Throws<System.Data.OleDb.OleDbException>(() => unreachable.SaveMasterDetail(cashFlows.GetMasterRow(id + "|D"), cashFlows.GetDetailData(id + "|D")));
        }
    }
}
