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
				MasterDetailValidate CommissionValidate = new MasterDetailValidate(dataLibrary);
				// The uniqueness check is keyed by MIDEMasterDetail.Commission.
				return CommissionValidate.CheckUniqueValidation(masterDetail, Bralerio.Shared.VMGold.MI.MIDEMasterDetail.Commission);
			}
			catch (OleDbException oleEx)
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
				Commission Commission = new Commission(dataLibrary);
				return Commission.GetMasterRow(commissionID);
			}
			catch (OleDbException oleEx)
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
		/// <param name="CommissionRow">DataRow to Save as Master</param>
		/// <param name="commissionData">DataSet to save as Details</param>
		/// <returns>True if successfully saved, Otherwise false</returns>
		public bool SaveMasterDetail(DataRow CommissionRow, DataSet commissionData)
		{
			try
			{
				Commission Commission = new Commission(dataLibrary);
				// The Commission instance is named the same as its type. The save logic and any
				// transaction belong to Commission.
				return Commission.SaveMasterDetail(CommissionRow, commissionData);
			}
			catch(OleDbException oleEx)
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
				Commission Commission = new Commission(dataLibrary);
				return Commission.GetMasterKeyData(sortColumn);
			}
			catch(OleDbException oleEx)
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
				Commission Commission = new Commission(dataLibrary);
				return Commission.GetDetailData(commissionID);
			}
			catch (OleDbException oleEx)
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
				Commission Commission = new Commission(dataLibrary);
				return Commission.DeleteMasterDetail(commissionID);
			}
			catch (OleDbException oleEx)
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
