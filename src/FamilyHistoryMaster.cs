/*
 * Exposes family history data through the master-detail DAL interfaces by handing each call to a
 * new FamilyHistory built on the same DataLib, and sends validation to MasterDetailValidate.
 * Exceptions pass up unchanged.
 */
using System.Data;
using System.Data.OleDb;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Summary description for FamilyHistoryMaster.
	/// </summary>
	public class FamilyHistoryMaster : IDEMasterDetailDALExtended, IDEMasterDetailDAL
	{
		#region Class Private Members

		/// <summary>
		/// Passed to every FamilyHistory and MasterDetailValidate this class creates; the
		/// parameterless constructor leaves it null.
		/// </summary>
		private DataLib dataLib;

		#endregion
	
		#region Constructors
		public FamilyHistoryMaster()
		{
		}

		public FamilyHistoryMaster(Bralerio.Shared.DataAccess.DataLib dataLibrary)
		{
			dataLib = dataLibrary;
		}
		#endregion
	
		#region IDEMasterDetailDALExtended Members

		public System.Data.DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
		{
			return null;
		}

		#endregion

		#region IDEMasterDetailDAL Members

		public bool ValidateMasterDetail(DataRow masterDetail)
		{
			try
			{
				MasterDetailValidate familyHistoryValidate = new MasterDetailValidate(dataLib);
				// Which columns must be unique is decided inside MasterDetailValidate by the
				// MIDEMasterDetail.FamilyHistoryMaster key.
				return familyHistoryValidate.CheckUniqueValidation(masterDetail, Bralerio.Shared.VMGold.MI.MIDEMasterDetail.FamilyHistoryMaster);
			}
			catch
			{
				throw;
			}
		}

		public DataRow GetMasterRow(object histKey)
		{
			try
			{
				FamilyHistory familyHistory = new FamilyHistory(dataLib);
				// A missing record still yields a blank new row, never null.
				return familyHistory.GetMasterRow(histKey);
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// The set must hold a "memberTable" table, which FamilyHistory.SaveMasterDetail reads.
		/// </summary>
		public bool SaveMasterDetail(DataRow familyHistRow, DataSet familyHistData)
		{
			try
			{
				FamilyHistory familyHistory = new FamilyHistory(dataLib);
				return familyHistory.SaveMasterDetail(familyHistRow, familyHistData);
			}
			catch
			{
				throw ;
			}
		}

		public DataTable GetMasterKeyData(string sortColumn)
		{
			try
			{
				FamilyHistory familyHistory = new FamilyHistory(dataLib);
				// The sort column goes to FamilyHistory, which quotes it and throws on null.
				return familyHistory.GetMasterKeyData(sortColumn);
			}
			catch
			{
				throw ;
			}
		}

		public DataSet GetDetailData(object histKey)
		{
			try
			{
				FamilyHistory familyHistory = new FamilyHistory(dataLib);
				return familyHistory.GetDetailData(histKey);
			}
			catch
			{
				throw ;
			}
		}

		public bool DeleteMasterDetail(object histKey)
		{
			try
			{
				FamilyHistory familyHistory = new FamilyHistory(dataLib);
				// Returns true only after both the master and the member deletes commit; failures
				// surface as exceptions, not as false.
				return familyHistory.DeleteMasterDetail(histKey);
			}
			catch
			{
				throw;
			}
		}
		#endregion
	}
}
