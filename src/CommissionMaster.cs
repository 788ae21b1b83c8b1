using System.Data;
using System.Data.OleDb;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Summary description for CommissionMaster.
	/// </summary>
	public class CommissionMaster : IDEMasterDetailDALExtended, IDEMasterDetailDAL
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
			public CommissionMaster()
			{
				
			}

			public CommissionMaster(Bralerio.Shared.DataAccess.DataLib dataLib)
			{
				dataLibrary = dataLib;
			}
		#endregion

		#region IDEMasterDetailDALExtended Members
		/// <summary>
		/// Checks if this Commission code and Name Valid in DB
		/// </summary>
		/// <param name="masterDetail">
		/// Has data for Master Table as a DataRow
		/// </param>
		/// <returns>True if valid, Otherwise false</returns>
		public bool ValidateMasterDetail(DataRow masterDetail)
		{
			try
			{
				MasterDetailValidate commissionValidate = new MasterDetailValidate(dataLibrary);
				// The uniqueness check is keyed by MIDEMasterDetail.Commission.
				return commissionValidate.CheckUniqueValidation(masterDetail, Bralerio.Shared.VMGold.MI.MIDEMasterDetail.Commission);
			}
			catch (OleDbException)
			{
				// The OleDbException catch only rethrows, the same as the general catch below it.
				throw;
			}
			catch
			{
				throw;
			}
		}
		#endregion

		#region IDEMasterDetailDAL Members

		/// <summary>
		/// Returns the Master Row for a given commissionID
		/// </summary>
		/// <param name="commissionID">
		/// commissionID for the Master-Detail record
		/// </param>
		/// <returns>DataRow for Master data</returns>
		public DataRow GetMasterRow(object commissionID)
		{
			try
			{
				Commission commission = new Commission(dataLibrary);
				return commission.GetMasterRow(commissionID);
			}
			catch (OleDbException)
			{
				throw;
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// Saves a Commission with it's details to database
		/// </summary>
		/// <param name="commissionRow">DataRow to Save as Master</param>
		/// <param name="commissionData">DataSet to save as Details</param>
		/// <returns>True if successfully saved, Otherwise false</returns>
		public bool SaveMasterDetail(DataRow commissionRow, DataSet commissionData)
		{
			try
			{
				Commission commission = new Commission(dataLibrary);
				// The save logic and any transaction belong to Commission.
				return commission.SaveMasterDetail(commissionRow, commissionData);
			}
			catch(OleDbException)
			{
				throw;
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
				Commission commission = new Commission(dataLibrary);
				return commission.GetMasterKeyData(sortColumn);
			}
			catch(OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Gets Details of a Master Commission
		/// </summary>
		/// <param name="commissionID">
		/// Specific commission's details to retrieve
		/// </param>
		/// <returns>DataSet of Details</returns>
		public DataSet GetDetailData(object commissionID)
		{
			try
			{
				Commission commission = new Commission(dataLibrary);
				return commission.GetDetailData(commissionID);
			}
			catch (OleDbException)
			{
				throw;
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// Deletes a specific Commission with all its details
		/// from database
		/// </summary>
		/// <param name="commissionID">
		/// Commission to delete
		/// </param>
		/// <returns>true, if successfully deleted, otherwise false</returns>
		public bool DeleteMasterDetail(object commissionID)
		{
			try
			{
				Commission commission = new Commission(dataLibrary);
				return commission.DeleteMasterDetail(commissionID);
			}
			catch (OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
		}
		#endregion
		#region IDEMasterDetailDALExtended Members

		/// <summary>
		/// Commissions have no lookup view here; the result is always null.
		/// </summary>
		public System.Data.DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
		{
			return null;
		}

		#endregion
	}
}
