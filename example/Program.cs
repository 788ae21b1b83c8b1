using System;
using System.Data;
using System.Globalization;
using System.IO;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

// Saves an insurer with a branch and a contact in the database file named on the command line,
// then prints what the data-access layer reads back.
CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-IN");
string path = args.Length > 0 ? args[0] : "vmgold.mdb";
bool isNew = !File.Exists(path);
DataLib dataLib = new DataLib("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
if (isNew)
{
	foreach (string statement in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "VMGold.sql")).Split(';'))
	{
		if (statement.Trim().Length > 0)
			dataLib.ExecuteNonQuery(CommandType.Text, statement);
	}
}

InsurerMaster insurers = new InsurerMaster(dataLib);
DataRow insurer = insurers.GetMasterRow(0);
DataSet details = insurers.GetDetailData(0);
insurer["InsuName"] = "Example Life Insurance " + DateTime.Now.ToString("HHmmss");
insurer["InsuShorName"] = "EX" + DateTime.Now.ToString("HHmmss");
insurer["InsuWebSiteURL"] = "www.example.in";
DataRow branch = details.Tables["branchTable"].NewRow();
branch["BranName"] = "Pune";
branch["City"] = "Pune";
branch["IsDefault"] = true;
branch["BranchIndex"] = 1;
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
object id = keys.Select("InsuName = '" + insurer["InsuName"] + "'")[0]["InsuID"];
DataSet stored = insurers.GetDetailData(id);
Console.WriteLine("Branches of insurer " + id + ":");
Print(stored.Tables["branchTable"]);
Console.WriteLine("Contacts of insurer " + id + ":");
Print(stored.Tables["branchContactTable"]);

static void Print(DataTable table)
{
	foreach (DataRow row in table.Rows)
		Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
}
