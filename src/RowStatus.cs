namespace Bralerio.Shared.VMGold
{
	/// <summary>
	/// The marks the UI puts in each detail row's RowStatus column. Names that mean one thing share
	/// one value.
	/// </summary>
	public enum RowStatus : byte
	{
		NoAction = 0,
		ExistingRow = 0,
		NewRow = 1,
		ModifiedRow = 2,
		DeletedRow = 3,
		Deleted = 3,
		RowDeleted = 3,
		System = 4,
		OtherSource = 5
	}
}

namespace Bralerio.Shared.VMGold.MI
{
	/// <summary>
	/// The record types whose uniqueness MasterDetailValidate checks.
	/// </summary>
	public enum MIDEMasterDetail
	{
		Insurer,
		Commission,
		FamilyHistoryMaster,
		MedicalHistoryMaster,
		ImportTransactionFileStructure,
		ProductCashFlow
	}
}
