/*
 * Tests ImportTransactionFileStructureMaster, which stores a StruFiel text for each chosen field
 * of a transaction type, per structure. The constructor seeds five fields. Lookup asks for the
 * fields of one type as a blank mapping set, and SaveNew fills two of its rows and saves them
 * under a new structure. The tests read back, re-save, delete and validate through the same class.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared;
using Xunit;

namespace VMGold.Tests
{
    public class FileStructureTests : DatabaseTest
    {
        private readonly ImportTransactionFileStructureMaster structures;

        public FileStructureTests()
        {
            structures = new ImportTransactionFileStructureMaster(DataLib);
            // Field 2 is type P at Sequence 1, field 5 is P at 2, field 1 is PR at 2, field 3 is
            // C, and field 4 is P with no FullDesc; the first test fixes which of them a P lookup
            // lists.
            Run("INSERT INTO SXDWTFiel (DWTFielID, Description, FullDesc, IsMandatory, DataType, TranType, Sequence) VALUES (1, 'Policy No', 'Policy Number', TRUE, 'Text', 'PR', 2)");
            Run("INSERT INTO SXDWTFiel (DWTFielID, Description, FullDesc, IsMandatory, DataType, TranType, Sequence) VALUES (2, 'Amount', 'Premium Amount', TRUE, 'Number', 'P', 1)");
            Run("INSERT INTO SXDWTFiel (DWTFielID, Description, FullDesc, IsMandatory, DataType, TranType, Sequence) VALUES (3, 'Agent', 'Agent Code', FALSE, 'Text', 'C', 1)");
            Run("INSERT INTO SXDWTFiel (DWTFielID, Description, FullDesc, IsMandatory, DataType, TranType, Sequence) VALUES (4, 'Date', NULL, FALSE, 'Date', 'P', 3)");
            Run("INSERT INTO SXDWTFiel (DWTFielID, Description, FullDesc, IsMandatory, DataType, TranType, Sequence) VALUES (5, 'Branch', 'Branch Code', FALSE, 'Text', 'P', 2)");
        }

        private DataSet Lookup(string tranType)
        {
            DBParameters parameters = new DBParameters();
            // The type goes in as a parameter value, never into the SQL text.
            parameters.Add(new OleDbParameter("@TranType", OleDbType.VarChar, 1) { Value = tranType });
            return structures.GetLookUpViewData(parameters);
        }

        /// <summary>A new structure mapping Amount to AMT and Policy No to POLNO; Branch is left unmapped.</summary>
        private int SaveNew(string name)
        {
            DataRow structure = structures.GetMasterRow(0);
            structure["StruName"] = name;
            structure["InsuID"] = 1;
            structure["TranType"] = "P";
            DataSet fields = Lookup("P");
            // Lookup rows come as fields 2, 5, 1, so row 0 is Amount, row 2 is Policy No, and row
            // 1, Branch, stays blank.
            fields.Tables["FileStructureDetailData"].Rows[0]["StruFiel"] = "AMT";
            fields.Tables["FileStructureDetailData"].Rows[2]["StruFiel"] = "POLNO";
            Assert.True(structures.SaveMasterDetail(structure, fields));
            // The largest StruID is the new one while ids grow: 1 on a fresh database.
            return Convert.ToInt32(Scalar("SELECT MAX(StruID) FROM UXImpoTranStru"));
        }

        [Fact]
        public void LookupListsTheFieldsOfATransactionType()
        {
            DataTable fields = Lookup("P").Tables["FileStructureDetailData"];

            // Amount (Sequence 1) leads, then Branch and Policy No (Sequence 2); fields 3 and 4
            // are absent, and every mapping starts as an empty string.
            Assert.Equal(new object[] { 2, 5, 1 }, Column(fields, "DWTFielID"));
            Assert.Equal(new object[] { "", "", "" }, Column(fields, "StruFiel"));
            // A quote in the type is expected to match nothing rather than break the query.
            Assert.Empty(Lookup("P'").Tables["FileStructureDetailData"].Rows);
        }

        [Fact]
        public void NewStructureStoresOnlyTheFilledMappings()
        {
            Assert.Equal(1, SaveNew("LIC premium file"));

            // Of three lookup rows, only the two filled ones are stored.
            Assert.Equal(2, Count("UXImpoTranStruDeta WHERE StruID = 1"));
            Assert.Equal(1, Count("UXImpoTranStruDeta WHERE DWTFielID = 2 AND StruFiel = 'AMT'"));
            Assert.Equal(1, Count("UXImpoTranStruDeta WHERE DWTFielID = 1 AND StruFiel = 'POLNO'"));
        }

        [Fact]
        public void KeyRowsFollowTheSortColumnAndTheStructureLoadsBack()
        {
            int b = SaveNew("B file");
            int a = SaveNew("A file");
            // With a moved to type C: with no sort column a comes first, by TranType C precedes P,
            // and by StruID b, saved first, precedes a.
            Run("UPDATE UXImpoTranStru SET TranType = 'C' WHERE StruID = ?", a);

            Assert.Equal(new object[] { a, b }, Column(structures.GetMasterKeyData(""), "StruID"));
            Assert.Equal(new object[] { a, b }, Column(structures.GetMasterKeyData("TranType"), "StruID"));
            Assert.Equal(new object[] { b, a }, Column(structures.GetMasterKeyData("StruID"), "StruID"));
            Assert.Equal("B file", structures.GetMasterRow(b)["StruName"]);
            // The detail set read back holds only the stored mappings, in the lookup's field
            // order.
            Assert.Equal(new object[] { "AMT", "POLNO" }, Column(structures.GetDetailData(b).Tables["FileStructureDetailData"], "StruFiel"));
        }

        [Fact]
        public void SavingAgainKeepsExactlyTheFilledMappings()
        {
            int id = SaveNew("LIC premium file");
            DataRow structure = structures.GetMasterRow(id);
            DataSet mappings = structures.GetDetailData(id);
            structure["StruName"] = "LIC premium file v2";
            mappings.Tables["FileStructureDetailData"].Rows[0]["StruFiel"] = "PREMIUM";
            // Blanking Policy No's mapping is expected to delete it, leaving only PREMIUM.
            mappings.Tables["FileStructureDetailData"].Rows[1]["StruFiel"] = "";

            Assert.True(structures.SaveMasterDetail(structure, mappings));

            Assert.Equal("LIC premium file v2", structures.GetMasterRow(id)["StruName"]);
            Assert.Equal(new object[] { "PREMIUM" }, Column(structures.GetDetailData(id).Tables["FileStructureDetailData"], "StruFiel"));
        }

        [Fact]
        public void DeleteRemovesTheStructureAndItsMappings()
        {
            int id = SaveNew("LIC premium file");
            int other = SaveNew("Other file");

            Assert.True(structures.DeleteMasterDetail(id));

            Assert.Equal(0, Count("UXImpoTranStru WHERE StruID = ?", id));
            Assert.Equal(0, Count("UXImpoTranStruDeta WHERE StruID = ?", id));
            // The other structure keeps both its mappings.
            Assert.Equal(2, Count("UXImpoTranStruDeta WHERE StruID = ?", other));
        }

        [Fact]
        public void ValidationRefusesAStoredNameAndErrorsNameTheMethod()
        {
            int id = SaveNew("LIC premium file");
            DataRow structure = structures.GetMasterRow(0);
            structure["StruName"] = "LIC premium file";
            // A new structure with a stored name is refused; the stored structure passes with its
            // own name.
            Assert.False(structures.ValidateMasterDetail(structure));
            structure["StruName"] = "SBI premium file";
            Assert.True(structures.ValidateMasterDetail(structure));
            Assert.True(structures.ValidateMasterDetail(structures.GetMasterRow(id)));

            // A key that is not a number throws the application's exception, which names the
            // method and holds the FormatException as its inner exception.
            var error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => structures.GetMasterRow("abc"));
            Assert.Contains("ImportTransactionFileStructureMaster.GetMasterRow()", error.Message);
            Assert.IsType<FormatException>(error.InnerException);
        }
    }
}
