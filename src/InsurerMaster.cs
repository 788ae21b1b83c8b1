using System.Data;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Summary description for InsurerMaster.
	/// </summary>
	public class InsurerMaster : IDEMasterDetailDALExtended, IDEMasterDetailDAL
	{
		#region << Class Private Members >>
			/// <summary>
			/// Holds DataLib object.
			/// </summary>
			private DataLib dataLibrary = null;
		#endregion

		#region << Constructors >>
			/// <summary>
			/// With this constructor the DataLib stays null.
			/// </summary>
			public InsurerMaster()
			{
				
			}

			public InsurerMaster(Bralerio.Shared.DataAccess.DataLib dataLib)
			{
				dataLibrary = dataLib;
			}
		#endregion

		#region IDEMasterDetailDALExtended Members
		/// <summary>
		/// Checks if this Insurer data is valid in DB
		/// </summary>
		/// <param name="insurerRow">
		/// Has data for Master Table as a DataRow
		/// </param>
		/// <returns>True if valid, Otherwise false</returns>
		public bool ValidateMasterDetail(DataRow insurerRow)
		{
			try
			{
				MasterDetailValidate insurerValidate = new MasterDetailValidate(dataLibrary);
				// The uniqueness check is keyed by MIDEMasterDetail.Insurer.
				return insurerValidate.CheckUniqueValidation(insurerRow, Bralerio.Shared.VMGold.MI.MIDEMasterDetail.Insurer);
			}
			catch
			{
				throw;
			}
		}
		#endregion

		#region IDEMasterDetailDAL Members

		/// <summary>
		/// Retrieves a set of Data with detail information of an insurer
		/// </summary>
		/// <param name="insuID">
		/// InsuID to retrieve
		/// </param>
		/// <returns>Dataset having data</returns>
		public DataSet GetDetailData(object insuID)
		{
			try
			{
				Insurer insurer = new Insurer(dataLibrary);
				return insurer.GetDetailData(insuID);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Returns the Master Row for a given insuID
		/// </summary>
		/// <param name="insuID">
		/// insuID for the Master-Detail record
		/// </param>
		/// <returns>DataRow for Master data</returns>
		public DataRow GetMasterRow(object insuID)
		{
			try
			{
				Insurer insurer = new Insurer(dataLibrary);
				return insurer.GetMasterRow(insuID);
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// Saves Insurer Information to Database
		/// </summary>
		/// <param name="insurerRow">
		/// DataRow to Save as Master
		/// </param>
		/// <param name="branchContactData">
		/// DataSet to save as Details
		/// </param>
		/// <returns>True if successfully saved, Otherwise false</returns>
		public bool SaveMasterDetail(DataRow insurerRow, DataSet branchContactData)
		{
			try
			{
				Insurer insurer = new Insurer(dataLibrary);
				// The detail DataSet is passed on to Insurer, which saves it as branch contact
				// data.
				return insurer.SaveMasterDetail(insurerRow, branchContactData);
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// Retrieves all the key fields in Master Table gives a Sorted Data in a DataTable
		/// </summary>
		/// <param name="sortColumn">
		/// The column to sort on
		/// </param>
		/// <returns>DataTable of Key Fields</returns>
		public DataTable GetMasterKeyData(string sortColumn)
		{
			try
			{
				Insurer insurer = new Insurer(dataLibrary);
				return insurer.GetMasterKeyData(sortColumn);
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// Deletes an Insurer from database with details
		/// </summary>
		/// <param name="insuID">
		/// Identification of an Insurer
		/// </param>
		/// <returns>true, if successfully deleted, otherwise false</returns>
		public bool DeleteMasterDetail(object insuID)
		{
			try
			{
				Insurer insurer = new Insurer(dataLibrary);
				return insurer.DeleteMasterDetail(insuID);
			}
			catch
			{
				throw;
			}
		}
		#endregion
		#region IDEMasterDetailDALExtended Members

		/// <summary>
		/// Insurers have no lookup view here; the result is always null.
		/// </summary>
		public System.Data.DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
		{
			return null;
		}

		#endregion
	}
}
