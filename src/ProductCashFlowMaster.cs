using System.Data;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.VMGold.MI;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Data-access facade for product cash flows. Every call builds a fresh ProductCashFlow or
	/// MasterDetailValidate over the same DataLib and returns its result unchanged.
	/// </summary>
	public class ProductCashFlowMaster : IDEMasterDetailDALExtended, IDEMasterDetailDAL
	{
		#region << Class Private Members >>
			/// <summary>
			/// Holds DataLib object.
			/// </summary>
			private DataLib dataLibrary = null;
		#endregion

		#region << Constructors >>
			public ProductCashFlowMaster()
			{
				
			}

			/// <summary>
			/// The DataLib passed here is shared by every helper this class creates. With the
			/// parameterless constructor it stays null.
			/// </summary>
			public ProductCashFlowMaster(Bralerio.Shared.DataAccess.DataLib dataLib)
			{
				dataLibrary = dataLib;
			}
		#endregion

		#region IDEMasterDetailDALExtended Members
		/// <summary>
		/// Checks if this Product Cash Flow data is valid in DB
		/// </summary>
		/// <param name="masterDetail">
		/// Has data for Master Table as a DataRow
		/// </param>
		/// <returns>True if valid, Otherwise false</returns>
		public bool ValidateMasterDetail(DataRow masterDetail)
		{
			try
			{
				// The uniqueness rules are chosen by the MIDEMasterDetail.ProductCashFlow key, not
				// by this class.
				MasterDetailValidate productCashFlowValidate = new MasterDetailValidate(dataLibrary);
				return productCashFlowValidate.CheckUniqueValidation(masterDetail, MIDEMasterDetail.ProductCashFlow);
			}
			catch
			{
				// Rethrows with the original stack trace, so callers see the inner exception as
				// raised.
				throw;
			}
		}
		#endregion

		#region IDEMasterDetailDAL Members

		/// <summary>
		/// Returns the Master Row for a given ProductID
		/// </summary>
		/// <param name="ProductID">
		/// ProductID for the Master-Detail record
		/// </param>
		/// <returns>DataRow for Master data</returns>
		public DataRow GetMasterRow(object ProductID)
		{
			try
			{
				ProductCashFlow productCashFlow = new ProductCashFlow(dataLibrary);
				return productCashFlow.GetMasterRow(ProductID);
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// Saves a Product with it's cash flow records to database
		/// </summary>
		/// <param name="productRow">DataRow to Save as Master</param>
		/// <param name="productCashFlowData">DataSet to save as Details</param>
		/// <returns>True if successfully saved, Otherwise false</returns>
		public bool SaveMasterDetail(DataRow productRow, DataSet productCashFlowData)
		{
			try
			{
				ProductCashFlow productCashFlow = new ProductCashFlow(dataLibrary);
				return productCashFlow.SaveMasterDetail(productRow, productCashFlowData);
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
				ProductCashFlow productCashFlow = new ProductCashFlow(dataLibrary);
				return productCashFlow.GetMasterKeyData(sortColumn);
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// Gets Details of a Master Product Cash Flow
		/// </summary>
		/// <param name="ProductID">
		/// Specific product's cash flow details to retrieve
		/// </param>
		/// <returns>DataSet of Details</returns>
		public DataSet GetDetailData(object ProductID)
		{
			try
			{
				ProductCashFlow productCashFlow = new ProductCashFlow(dataLibrary);
				return productCashFlow.GetDetailData(ProductID);
			}
			catch
			{
				throw ;
			}
		}

		/// <summary>
		/// Deletes a specific Product with all its cash flow details
		/// from database
		/// </summary>
		/// <param name="productID">
		/// Product to delete
		/// </param>
		/// <returns>true, if successfully deleted, otherwise false</returns>
		public bool DeleteMasterDetail(object productID)
		{
			try
			{
				ProductCashFlow productCashFlow = new ProductCashFlow(dataLibrary);
				return productCashFlow.DeleteMasterDetail(productID);
			}
			catch
			{
				throw;
			}
		}
		#endregion
		#region IDEMasterDetailDALExtended Members

		/// <summary>
		/// This lookup is not served for product cash flows; callers get null, not an empty
		/// DataSet.
		/// </summary>
		public System.Data.DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
		{
			return null;
		}

		#endregion

		
	}
}
