/*
 * Tests the product master against the test database. A product's master and feature columns,
 * premium limits by mode, rider and fund mappings, group, brochure and additional-info rows are
 * saved together and then read back. SaveNew builds all of these and writes a temporary brochure
 * file. The save leaves a copy of that file under Brochures, named after BrocName, and the
 * temporary file gone. SaveNew returns the highest ProdID. The remaining tests cover sort
 * checking, partial resaves, clashing short names or codes, and deletion from every detail table.
 */
using System;
using System.Data;
using System.IO;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.VMGold;
using Xunit;

namespace VMGold.Tests
{
    public class ProductTests : DatabaseTest
    {
        /// <summary>
        /// Start and End bound the rider and fund mappings and also serve as the effective date and
        /// brochure date.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2015, 4, 1), End = new DateTime(2030, 3, 31);
        private readonly Product products;

        public ProductTests()
        {
            products = new Product(DataLib);
            // Saved brochures are read back from this relative folder; CreateDirectory does
            // nothing when the folder already exists.
            Directory.CreateDirectory("Brochures");
        }

        /// <summary>A product of insurer 1 with two premium limits, a rider, a fund, and, unless the
        /// brochure is null, a group, a brochure file and two additional-info rows, the second of type YesNo.</summary>
        private int SaveNew(string shortName, string code, string brochure = "endowment.pdf")
        {
            DataRow product = products.GetMasterRow(0);
            // Sets the master and feature columns from name/value pairs; DeatBene and Loan are
            // later checked in the feature table.
            foreach (object[] value in new[] { new object[] { "InsuID", 1 }, new object[] { "ProdCode", code }, new object[] { "ProdName", shortName + " plan" },
                new object[] { "ProdShorName", shortName }, new object[] { "MiniSum", 50000.0 }, new object[] { "MiniTerm", 10 },
                new object[] { "ALB", true }, new object[] { "EffeDate", Start }, new object[] { "PlanDesc", "A with-profit plan" },
                new object[] { "DeatBene", "Sum assured plus bonus" }, new object[] { "Loan", "After 3 years" } })
                product[(string)value[0]] = value[1];
            DataSet details = products.GetDetailData(0);
            AddRow(details.Tables["ModePremium"], "Mode", "M", "MiniPrem", 500.0, "MaxiPrem", 5000.0);
            AddRow(details.Tables["ModePremium"], "Mode", "Y", "MiniPrem", 6000.0, "MaxiPrem", 60000.0);
            AddRow(details.Tables["Riders"], "RideID", 3, "StartDate", Start, "EndDate", End);
            AddRow(details.Tables["Funds"], "FundID", 4, "StartDate", Start, "EndDate", End);
            // A fresh GUID name keeps the temporary files of several saves apart.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            if (brochure != null)
            {
                AddRow(details.Tables["ProductGroup"], "ProdGrouID", 2);
                File.WriteAllText(file, "brochure of " + shortName);
                AddRow(details.Tables["Broucher"], "BrocName", brochure, "BrocDate", Start, "FilePath", file);
                AddRow(details.Tables["AdditionalInfo"], "ColuName", "Vesting age", "DataType", 1, "MaxValu", "99", "RowStatus", (byte)RowStatus.NewRow);
                // Though given a MaxValu of 10, this DataType 3 row is stored with MaxValu NULL,
                // as the first test asserts.
                AddRow(details.Tables["AdditionalInfo"], "ColuName", "Smoker", "DataType", 3, "MaxValu", "10", "RowStatus", (byte)RowStatus.NewRow);
            }
            Assert.True(products.SaveMasterDetail(product, details));
            // The temporary file must be gone once the save has copied it.
            Assert.False(File.Exists(file));
            return Convert.ToInt32(Scalar("SELECT MAX(ProdID) FROM UXProdMast"));
        }

        [Fact]
        public void NewProductIsStoredWithEveryDetailAndItsBrochureCopied()
        {
            // Key 8 is absent: a blank row, with every detail table present but empty.
            Assert.Equal(DBNull.Value, products.GetMasterRow(8)["ProdID"]);
            DataSet empty = products.GetDetailData(8);
            foreach (string table in new[] { "ModePremium", "Riders", "Funds", "Broucher", "AdditionalInfo", "ProductGroup" })
                Assert.Empty(empty.Tables[table].Rows);

            Assert.Equal(1, SaveNew("Endow", "END1"));

            Assert.Equal(1, Count("UXProdFeat WHERE ProdID = 1 AND DeatBene = 'Sum assured plus bonus'"));
            Assert.Equal(2, Count("UXProdPremLimi WHERE ProdID = 1"));
            Assert.Equal(1, Count("UXProdRideMapp WHERE ProdID = 1 AND RideID = 3 AND EndDate = ?", End));
            Assert.Equal(1, Count("UXProdFundMapp WHERE ProdID = 1 AND FundID = 4"));
            Assert.Equal(1, Count("UXProdGrouNameMapp WHERE ProdID = 1 AND ProdGrouID = 2"));
            Assert.Equal(1, Count("UXProdBroc WHERE ProdID = 1 AND BrocName = 'endowment.pdf'"));
            Assert.Equal(1, Count("UXProdAddiInfo WHERE ProdID = 1 AND ColuName = 'Vesting age' AND MaxValu = '99'"));
            Assert.Equal(1, Count("UXProdAddiInfo WHERE ProdID = 1 AND ColuName = 'Smoker' AND MaxValu IS NULL"));
            // The copy under Brochures carries the BrocName and the temporary file's text.
            Assert.Equal("brochure of Endow", File.ReadAllText(Path.Combine("Brochures", "endowment.pdf")));
        }

        [Fact]
        public void KeyRowsFollowAValidSortAndTheProductLoadsBack()
        {
            int b = SaveNew("Bravo", "AAA", "b.pdf");
            int a = SaveNew("Alpha", "ZZZ", "a.pdf");

            // Bravo is saved first. A null sort puts Alpha first, while ProdCode puts AAA first. A
            // quoted column name is accepted, and a string holding more than a column name is
            // refused with the application's exception.
            Assert.Equal(new object[] { a, b }, Column(products.GetMasterKeyData(null), "ProdID"));
            Assert.Equal(new object[] { b, a }, Column(products.GetMasterKeyData("ProdCode"), "ProdID"));
            Assert.Equal(new object[] { b, a }, Column(products.GetMasterKeyData("'ProdID'"), "ProdID"));
            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => products.GetMasterKeyData("ProdName; DROP TABLE UXProdMast"));

            DataRow product = products.GetMasterRow(a);
            // ALB reads back as a boolean and EffeDate as the saved date.
            Assert.Equal(new object[] { "Alpha plan", true, Start, "After 3 years" }, new[] { product["ProdName"], product["ALB"], product["EffeDate"], product["Loan"] });
            DataSet details = products.GetDetailData(a);
            Assert.Equal(new object[] { "M", "Y" }, Column(details.Tables["ModePremium"], "Mode"));
            Assert.Equal(new object[] { "a.pdf" }, Column(details.Tables["Broucher"], "BrocName"));
            Assert.Equal(new object[] { "Vesting age", "Smoker" }, Column(details.Tables["AdditionalInfo"], "ColuName"));
        }

        [Fact]
        public void SavingAgainStoresExactlyTheChanges()
        {
            int id = SaveNew("Endow", "END1");
            DataRow product = products.GetMasterRow(id);
            DataSet details = products.GetDetailData(id);
            product["ProdName"] = "Endowment Plus";
            product["DeatBene"] = "Double sum assured";
            // This premium limit is changed without setting any RowStatus, yet the new maximum is
            // stored.
            details.Tables["ModePremium"].Rows[0]["MaxiPrem"] = 7000.0;
            DataTable info = details.Tables["AdditionalInfo"];
            info.Rows[0]["MaxValu"] = "75";
            info.Rows[0]["RowStatus"] = (byte)RowStatus.ModifiedRow;
            // The second info row is marked Deleted, which leaves only the edited first row, with
            // MaxValu 75.
            info.Rows[1]["RowStatus"] = (byte)RowStatus.Deleted;

            Assert.True(products.SaveMasterDetail(product, details));

            Assert.Equal("Endowment Plus", products.GetMasterRow(id)["ProdName"]);
            Assert.Equal(1, Count("UXProdFeat WHERE ProdID = ? AND DeatBene = 'Double sum assured' AND Loan = 'After 3 years'", id));
            Assert.Equal(new object[] { 7000.0, 60000.0 }, Column(products.GetDetailData(id).Tables["ModePremium"], "MaxiPrem"));
            Assert.Equal(new object[] { "75" }, Column(products.GetDetailData(id).Tables["AdditionalInfo"], "MaxValu"));
        }

        [Fact]
        public void AClashingShortNameOrCodeIsRefusedAndNothingIsStored()
        {
            SaveNew("Endow", "END1");

            // Same short name under the same insurer with a new code; the second call clashes on
            // the code alone.
            var name = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => SaveNew("Endow", "END2"));
            Assert.Equal("A Product with this Short Name already exists under this Insurer.", name.Message);
            var code = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => SaveNew("Other", "END1"));
            Assert.Equal("A Product with this Product Code already exists under this Insurer.", code.Message);

            // Only the first product and its two premium limits remain, so the refused saves wrote
            // no detail rows either.
            Assert.Equal(1, Count("UXProdMast"));
            Assert.Equal(2, Count("UXProdPremLimi"));
        }

        [Fact]
        public void DeleteRemovesTheProductAndItsDetails()
        {
            int id = SaveNew("Endow", "END1");
            int other = SaveNew("Other", "OTH1", "other.pdf");

            // The later product is deleted, so its ID was the table maximum, which the reuse check
            // below depends on.
            Assert.True(products.DeleteMasterDetail(other));

            foreach (string table in new[] { "UXProdMast", "UXProdFeat", "UXProdPremLimi", "UXProdRideMapp", "UXProdFundMapp", "UXProdGrouNameMapp", "UXProdBroc", "UXProdAddiInfo" })
            {
                // Every table SaveNew fills is checked: the deleted product has no rows left and
                // the kept one still has some.
                Assert.Equal(0, Count(table + " WHERE ProdID = ?", other));
                Assert.NotEqual(0, Count(table + " WHERE ProdID = ?", id));
            }
            // The next new product takes the deleted ProdID and starts with none of its details.
            Assert.Equal(other, SaveNew("Third", "THR1", null));
            // With a null brochure SaveNew added no brochure, group or info rows, so any rows
            // found here would have to be left over from the deleted product.
            DataSet details = products.GetDetailData(other);
            foreach (string table in new[] { "Broucher", "ProductGroup", "AdditionalInfo" })
                Assert.Empty(details.Tables[table].Rows);
        }
    }
}
