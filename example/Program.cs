/*
 * Creates the schema from VMGold.sql next to the program when the database file is new. It then
 * uses both facades the same way: it asks each for the master row and detail set of key 0, fills
 * them as a new record and passes both to SaveMasterDetail. The save here returns only a bool, so
 * the stored key is found again through GetMasterKeyData. The insurer key found that way becomes
 * the product's InsuID and part of the brochure's file name.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

// Saves an insurer with a branch and a contact, and a product of that insurer with a brochure, in
// the database file named on the command line, then prints what the data-access layer reads back.
CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-IN");
string path = args.Length > 0 ? args[0] : "vmgold.mdb";
// Checked before any command runs, so only a file that did not exist yet gets the schema script;
// an existing file is used as it is.
bool isNew = !File.Exists(path);
DataLib dataLib = new DataLib("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
if (isNew)
{
	// The script is cut at every ';', so no statement in it may hold a ';' inside a literal.
	foreach (string statement in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "VMGold.sql")).Split(';'))
	{
		// Skips the blank pieces, such as the one after the last ';'.
		if (statement.Trim().Length > 0)
			dataLib.ExecuteNonQuery(CommandType.Text, statement);
	}
}

InsurerMaster insurers = new InsurerMaster(dataLib);
DataRow insurer = insurers.GetMasterRow(0);
DataSet details = insurers.GetDetailData(0);
// The time suffix gives each run a new name and short name, the two columns MasterDetailValidate
// compares for insurers.
insurer["InsuName"] = "Example Life Insurance " + DateTime.Now.ToString("HHmmss");
insurer["InsuShorName"] = "EX" + DateTime.Now.ToString("HHmmss");
insurer["InsuWebSiteURL"] = "www.example.in";
DataRow branch = details.Tables["branchTable"].NewRow();
branch["BranName"] = "Pune";
branch["City"] = "Pune";
branch["IsDefault"] = true;
branch["BranchIndex"] = 1;
// NewRow (1) marks the row as one to insert; the contact row below is marked the same way.
branch["RowStatus"] = (byte)RowStatus.NewRow;
details.Tables["branchTable"].Rows.Add(branch);
DataRow contact = details.Tables["branchContactTable"].NewRow();
contact["ContName"] = "Asha Rao";
contact["Designation"] = "Manager";
contact["EmaiID"] = "asha@example.in";
contact["IsDefault"] = true;
contact["BranchContactIndex"] = 1;
contact["RowStatus"] = (byte)RowStatus.NewRow;
details.Tables["branchContactTable"].Rows.Add(contact);
insurers.SaveMasterDetail(insurer, details);

Console.WriteLine("Insurers by name:");
DataTable keys = insurers.GetMasterKeyData("InsuName");
Print(keys);
// The name is new on each run, so the first match of a filter such as InsuName = 'Example Life
// Insurance 142530' is this run's insurer.
object id = keys.Select("InsuName = '" + insurer["InsuName"] + "'")[0]["InsuID"];
DataSet stored = insurers.GetDetailData(id);
Console.WriteLine("Branches of insurer " + id + ":");
Print(stored.Tables["branchTable"]);
Console.WriteLine("Contacts of insurer " + id + ":");
Print(stored.Tables["branchContactTable"]);

Product products = new Product(dataLib);
DataRow product = products.GetMasterRow(0);
DataSet productDetails = products.GetDetailData(0);
product["InsuID"] = id;
product["ProdCode"] = "END";
product["ProdName"] = "Endowment Plan";
product["ProdShorName"] = "Endowment";
product["EffeDate"] = DateTime.Today;
product["DeatBene"] = "Sum assured with bonus";
// Values go by column position; the first column is left null.
productDetails.Tables["ModePremium"].Rows.Add(DBNull.Value, "Y", 6000.0, 60000.0);
string brochure = Path.GetTempFileName();
File.WriteAllText(brochure, "Endowment Plan brochure");
productDetails.Tables["Broucher"].Rows.Add(DBNull.Value, "endowment-" + id + ".txt", DateTime.Today, brochure);
// The ProductBrouchrePath setting must be present, because a null path makes CreateDirectory
// throw; a folder that already exists is left as it is.
Directory.CreateDirectory(ConfigurationManager.AppSettings["ProductBrouchrePath"]);
products.SaveMasterDetail(product, productDetails);

Console.WriteLine("Products by code:");
Print(products.GetMasterKeyData("ProdCode"));
// Indexing [0] throws when no product of this insurer is listed.
object productId = products.GetMasterKeyData("ProdCode").Select("InsuID = " + id)[0]["ProdID"];
foreach (DataTable table in products.GetDetailData(productId).Tables)
{
	Console.WriteLine(table.TableName + " of product " + productId + ":");
	Print(table);
}
Console.WriteLine("Brochure copied to " + Path.GetFullPath(Path.Combine(ConfigurationManager.AppSettings["ProductBrouchrePath"], "endowment-" + id + ".txt")));

// DBNull fields print as empty text between the separators.
static void Print(DataTable table)
{
	foreach (DataRow row in table.Rows)
		Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
}
