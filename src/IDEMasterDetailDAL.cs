/*
 * Declares what each master-detail facade offers: keys, one master row and its detail set, save
 * and delete by master key, plus an extra contract for validation and lookups from positional
 * DBParameters.
 */
using System.Data;
using Bralerio.Shared;

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold
{
	/// <summary>
	/// What the business layer asks of each master-detail facade.
	/// </summary>
	public interface IDEMasterDetailDAL
	{
		DataTable GetMasterKeyData(string sortColumn);
		DataRow GetMasterRow(object masterKey);
		DataSet GetDetailData(object masterKey);
		bool SaveMasterDetail(DataRow masterRow, DataSet detailData);
		bool DeleteMasterDetail(object masterKey);
	}

	public interface IDEMasterDetailDALExtended
	{
		bool ValidateMasterDetail(DataRow masterRow);
		DataSet GetLookUpViewData(DBParameters parameters);
	}
}
