using System;
using System.Data;
using System.Data.OleDb;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.VMGold.MI;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Summary description for ImportTransactionFileStructure.
	/// </summary>
	public class ImportTransactionFileStructureMaster : IDEMasterDetailDALExtended, IDEMasterDetailDAL
	{
		#region << Class Private Members >>

		/// <summary>
		/// Stays null if the parameterless constructor is used.
		/// </summary>
		private DataLib dataLibrary = null;

		#endregion

		#region << Constructors >>

		/// <summary>
		/// Inistialize a new instance of 
		/// Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ImportTransactionFileStructureMaster
		/// Class without any parameter
		/// </summary>
		public ImportTransactionFileStructureMaster()
		{
		}

		/// <summary>
		/// Inistializes a new instance of 
		/// Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ImportTransactionFileStructureMaster
		/// Class with a DataLib as parameter
		/// </summary>
		/// <param name="dataLib">
		/// DataLib instance retrieved from InstanceFactory
		/// </param>
		public ImportTransactionFileStructureMaster(Bralerio.Shared.DataAccess.DataLib dataLib)
		{
			dataLibrary = dataLib;
		}
		#endregion

		#region << Public Methods >>


		#region IDEMasterDetailDALExtended Members

		/// <summary>
		/// Checks if this Import Tansaction File Structure data row is valid
		/// by checking unique constraint of Master Table
		/// </summary>
		/// <param name="structureRow">
		/// Has data for Master Table as a DataRow
		/// </param>
		/// <returns>True if valid, Otherwise false</returns>
		public bool ValidateMasterDetail(DataRow structureRow)
		{
			// Exception.Exception is the project's own type, written with its qualifier because it
			// would clash with System.Exception. Project exceptions are rethrown with "throw EX",
			// which resets their stack trace. Anything else is wrapped with the method name and
			// its message.
			try
			{
				MasterDetailValidate importTransactionFileStructureValidate = new MasterDetailValidate(dataLibrary);
				return importTransactionFileStructureValidate.CheckUniqueValidation(structureRow, MIDEMasterDetail.ImportTransactionFileStructure);
			}
			catch(Exception.Exception EX)
			{
				// Exception.EXception was here for ambiguous reference of System.Exception.
                throw EX;

			}
            catch (System.Exception ex)
			{
				// The original exception is kept as InnerException, so the first cause can still
				// be traced.
				throw new Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ImportTransactionFileStructureMaster.ValidateMasterDetail() " + ex.Message, ex);
			}
		}

		#endregion

		#region IDEMasterDetailDAL Members

		/// <summary>
		/// Same two-stage handling as ValidateMasterDetail: project exceptions pass through and
		/// system exceptions are wrapped with the method name.
		/// </summary>
		public System.Data.DataSet GetDetailData(object struID)
		{
			try
			{
				ImportTransactionFileStructure structure = new ImportTransactionFileStructure(dataLibrary);
				return structure.GetDetailData(struID);
			}
			catch(Exception.Exception EX)
			{
				// Exception.EXception was here for ambiguous reference of System.Exception.
                throw EX;

			}
            catch(System.Exception ex)
			{
				throw new Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ImportTransactionFileStructureMaster.GetDetailData() " + ex.Message, ex);
			}
		}

		public System.Data.DataRow GetMasterRow(object struID)
		{
			try
			{
				ImportTransactionFileStructure structure = new ImportTransactionFileStructure(dataLibrary);
				return structure.GetMasterRow(struID);
			}
            catch (Exception.Exception EX)
			{
				// Exception.EXception was here for ambiguous reference of System.Exception.
                throw EX;

			}
			catch(System.Exception ex)
			{
				throw new Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ImportTransactionFileStructureMaster.GetMasterRow() " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Only the wrapping is done here. Transactions, if any, belong to
		/// ImportTransactionFileStructure.
		/// </summary>
		public bool SaveMasterDetail(DataRow structureRow, DataSet structureData)
		{
			
			try
			{
				ImportTransactionFileStructure structure = new ImportTransactionFileStructure(dataLibrary);
				 return structure.SaveMasterDetail(structureRow, structureData);
			}
			catch(Exception.Exception EX)
			{
				// Exception.EXception was here for ambiguous reference of System.Exception.
                throw EX;

			}
            catch(System.Exception ex)
			{
				throw new Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ImportTransactionFileStructureMaster.SaveMasterDetail() " + ex.Message, ex);
			}

		}

		public DataTable GetMasterKeyData(string sortColumn)
		{
			try
			{
				ImportTransactionFileStructure structure = new ImportTransactionFileStructure(dataLibrary);
				return structure.GetMasterKeyData(sortColumn);
			}
			catch(Exception.Exception EX)
			{
				// Exception.EXception was here for ambiguous reference of System.Exception.
                throw EX;

			}
            catch(System.Exception ex)
			{
				throw new Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ImportTransactionFileStructureMaster.GetMasterKeyData() " + ex.Message, ex);
			}
		}

		public bool DeleteMasterDetail(object struID)
		{
			try
			{
				ImportTransactionFileStructure structure = new ImportTransactionFileStructure(dataLibrary);
				return structure.DeleteMasterDetail(struID);
			}
            catch (Exception.Exception EX)
			{
				// Exception.EXception was here for ambiguous reference of System.Exception.
                throw EX;

			}
            catch (System.Exception ex)
			{
				throw new Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ImportTransactionFileStructureMaster.DeleteMasterDetail() " + ex.Message, ex);
			}
		}
		#endregion
		#region IDEMasterDetailDALExtended Members

		/// <summary>
		/// This is the only master class here that serves a lookup view. Its exceptions are
		/// rethrown unwrapped, unlike the other methods in this class.
		/// </summary>
		public System.Data.DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
		{
			try
			{
				ImportTransactionFileStructure structure = new ImportTransactionFileStructure(dataLibrary);
				return structure.GetLookUpViewData(parameters);
			}
			catch
			{
				throw;
			}
		}

		#endregion
		#endregion
		
	}
}
