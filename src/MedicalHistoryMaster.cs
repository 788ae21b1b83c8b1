using System.Data;
using System.Data.OleDb;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.VMGold.MI;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Summary description for MedicalHistoryMaster.
	/// </summary>
	public class MedicalHistoryMaster : IDEMasterDetailDALExtended, IDEMasterDetailDAL
	{
		#region Class Private Members

		/// <summary>
		/// Stays null if the parameterless constructor is used, and every method passes it on as it
		/// stands.
		/// </summary>
		private DataLib dataLib;

		#endregion
	
		#region Constructors
		public MedicalHistoryMaster()
		{
		}

		public MedicalHistoryMaster(Bralerio.Shared.DataAccess.DataLib dataLibrary)
		{
			dataLib = dataLibrary;
		}
		#endregion
	
		#region IDEMasterDetailDALExtended Members

		/// <summary>
		/// Medical history has no lookup view here; the result is always null.
		/// </summary>
		public System.Data.DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
		{
			return null;
		}

		#endregion

		#region IDEMasterDetailDAL Members

		/// <summary>
		/// Checks if this Medical History data is valid in DB
		/// </summary>
		/// <param name="masterDetail">
		/// Has data for Master Table as a DataRow
		/// </param>
		/// <returns>True if valid, Otherwise false</returns>
		public bool ValidateMasterDetail(DataRow masterDetail)
		{
			try
			{
				MasterDetailValidate medicalHistoryValidate = new MasterDetailValidate(dataLib);
				// The validation key is MIDEMasterDetail.MedicalHistoryMaster.
				return medicalHistoryValidate.CheckUniqueValidation(masterDetail, MIDEMasterDetail.MedicalHistoryMaster);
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
				MedicalHistory medicalHistory = new MedicalHistory(dataLib);
				return medicalHistory.GetMasterRow(histKey);
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// The row and set are the medical history record, passed on unchanged.
		/// </summary>
		public bool SaveMasterDetail(DataRow medicalHistRow, DataSet medicalHistData)
		{
			try
			{
				MedicalHistory medicalHistory = new MedicalHistory(dataLib);
				return medicalHistory.SaveMasterDetail(medicalHistRow, medicalHistData);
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
				MedicalHistory medicalHistory = new MedicalHistory(dataLib);
				return medicalHistory.GetMasterKeyData(sortColumn);
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// MedicalHistory.GetDetailData always returns null, so this method does too.
		/// </summary>
		public DataSet GetDetailData(object histKey)
		{
			try
			{
				MedicalHistory medicalHistory = new MedicalHistory(dataLib);
				return medicalHistory.GetDetailData(histKey);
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
				MedicalHistory medicalHistory = new MedicalHistory(dataLib);
				return medicalHistory.DeleteMasterDetail(histKey);
			}
			catch
			{
				throw;
			}
		}
		#endregion
	}
}
