/*
 * Reads and writes insurance product records through a DataLib helper, joining integer IDs into
 * command text for the reads and deletes and passing OleDb parameter arrays for most writes.
 * GetMasterKeyData, GetMasterRow and GetDetailData load the product list, one master row, and a
 * DataSet of six named child tables. SaveMasterDetail takes that same row and DataSet back. It
 * first runs two duplicate checks, then opens one transaction in which SaveProduct yields the
 * product ID that every child save is keyed by, and commits once all of them have run.
 * DeleteMasterDetail removes child rows and then the product in its own transaction, and failures
 * throughout are rethrown wrapped in the application's Exception type with the method name and the
 * inner error.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold.MI;
using Bralerio.Shared.DataAccess;
using System.Configuration;
using Bralerio.AppServices.BusinessLogic.VMGold.MI;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI ;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Description : This class fetches,saves and delete the Product Data
	/// </summary>
	public class Product
	{
		#region Constants
		// YesNo = 3 & TrueFalse = 4 are data types defined in Additional Info Grid
		private const byte YesNo=3;
		private const byte TrueFalse=4;
		#endregion

		#region Members
		/// <summary>
		/// Shared by every method for queries, commands, connections and new-ID lookups. Only the
		/// DataLib constructor sets it, so on an instance built with the parameterless constructor
		/// every data method fails with a null reference, which surfaces wrapped as a system
		/// exception.
		/// </summary>
		private DataLib dataLibrary = null;
		#endregion

		#region Constructors
		/// <summary>
		/// Leaves dataLibrary null; use the DataLib overload for any instance that will touch the
		/// database.
		/// </summary>
		public Product()
		{
		}

		public Product(DataLib datalib)
		{
			this.dataLibrary =datalib;
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Description:This method is used to Get Product Keys Data based on Dynamic Sorting
		/// </summary>
		/// <returns>Product Keys.</returns>
		public DataTable GetMasterKeyData(string sortColumn)
		{
			DataTable dt =null;
			try
			{
				string sortArgument = "";
				// A null sortColumn skips validation and runs the procedure with no argument at
				// all.
				if(sortColumn != null)
				{
					// Accepts only optional spaces around either a single-quoted run or a bare run
					// of letters, digits, underscores, spaces, commas, dots and square brackets.
					// Anything else, such as a semicolon or a lone quote, is rejected, and the
					// ArgumentException is caught below and rethrown wrapped as a system
					// exception.
					if(!System.Text.RegularExpressions.Regex.IsMatch(sortColumn, @"^\s*('[\w\s,\.\[\]]*'|[\w\s,\.\[\]]*)\s*$"))
						throw new ArgumentException("Invalid sort column.", "sortColumn");
					string sortValue = sortColumn.Trim();
					// A quoted value can only have matched the quoted alternative, so it is at
					// least two characters long and the Substring that strips both quotes stays in
					// range.
					bool quoted = sortValue.StartsWith("'");
					if(quoted)
						sortValue = sortValue.Substring(1, sortValue.Length - 2);
					// Traces: " ProdName " becomes 'ProdName'; "'ProdName, ProdCode'" becomes
					// 'ProdName, ProdCode'; "''" becomes '' so an empty string is passed; ""
					// leaves sortArgument empty so no argument is sent. Doubling inner quotes
					// keeps the value a single SQL string literal.
					if(quoted || sortValue.Length > 0)
						sortArgument = "'" + sortValue.Replace("'", "''") + "'";
				}
				dt = dataLibrary.GetDataTable("EXEC spProductGetKeyRows "+ sortArgument);
			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.GetMasterKeyData() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.GetMasterKeyData() " + generalEx.Message,generalEx );
			}

			return dt;
		
		}

		/// <summary>
		/// Description:This method is used to Get Product Data.
		/// </summary>
		/// <returns>Product Master Row.</returns>
		public DataRow GetMasterRow(object prodID)
		{
			DataTable dt =null; 
			DataRow row = null;
			try
			{
				// Convert.ToInt32 forces the ID to an integer before it is joined into the command
				// text; a null prodID converts to 0.
				dt = dataLibrary.GetDataTable("EXEC spProductGetRow "+Convert.ToInt32(prodID));
				// When no product matches, a new detached row with the result's columns is
				// returned instead of null, so callers always get a row to bind. A DBNull ProdID
				// on such a row is what SaveProduct treats as an insert.
				row= (dt.Rows.Count >=1) ?   dt.Rows [0] : dt.NewRow();
			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("Oledb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.GetMasterRow() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.GetMasterRow() " + generalEx.Message,generalEx );
			}

			return row;
		
		}

		/// <summary>
		/// Description:This method is used to Get Product Detail Data.
		/// </summary>
		/// <returns>Product Detail DataSet.</returns>
		public DataSet GetDetailData(object prodID)
		{
			DataTable dtModePrem =null; 
			DataTable dtRiders =null;
			DataTable dtFunds =null;
			DataTable dtBroucher=null;
			DataTable dtAddiInfo =null;
			DataTable dtProductGroup =null;
			DataSet ds = new DataSet();
		
			try
			{
				// All six queries use the same integer product ID; if any one fails the whole load
				// is abandoned and no partial DataSet is returned.
				dtModePrem = dataLibrary.GetDataTable("Exec spProductPremLimiGet "+ Convert.ToInt32(prodID));
				dtRiders   = dataLibrary.GetDataTable("Exec spProductRideMappGet "+ Convert.ToInt32(prodID));
				dtFunds    = dataLibrary.GetDataTable("Exec spProductFundMappGet "+ Convert.ToInt32(prodID));
				dtBroucher = dataLibrary.GetDataTable("Exec spProductBroucherGet "+ Convert.ToInt32(prodID));
				dtAddiInfo = dataLibrary.GetDataTable("Exec spProductAdditionalInfoGet "+ Convert.ToInt32(prodID));
				dtProductGroup = dataLibrary.GetDataTable("Exec spProductGroupNameMappGet "+ Convert.ToInt32(prodID));
				
				// These names are the keys SaveMasterDetail uses to find each table, so the two
				// methods must stay in step. Setting them before Add also gives each table a
				// distinct name, which a DataSet requires.
				dtModePrem.TableName="ModePremium";
				dtRiders.TableName="Riders";
				dtFunds.TableName="Funds";
				dtBroucher.TableName ="Broucher";
				dtAddiInfo.TableName ="AdditionalInfo";
				dtProductGroup.TableName = "ProductGroup";
				ds.Tables.Add(dtModePrem);
				ds.Tables.Add(dtRiders);
				ds.Tables.Add(dtFunds);
				ds.Tables.Add(dtBroucher);
				ds.Tables.Add(dtAddiInfo); 
				ds.Tables.Add(dtProductGroup);
			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.GetDetailData() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.GetDetailData() " + generalEx.Message,generalEx );
			}

			return ds;
		}

		/// <summary>
		/// Description:This method is Save/Update Product Master and Details.
		/// </summary>
		/// <returns>TRUE if Save or False.</returns>
		public bool SaveMasterDetail(DataRow productRow,DataSet productData)
		{
			bool result = false;
			int productId =0;
			IDbTransaction trans =null;
			IDbConnection cnn = null;
			try 
			{
				// Both duplicate checks run before the connection and transaction are opened. A
				// clash raises a validation exception that the first catch passes on unchanged,
				// and nothing has been written yet.
				ProductNameExist(productRow);
				ProductCodeExist(productRow);
				cnn = dataLibrary.GetConnection ();
				// Every write below receives this one transaction, so the product and its child
				// rows are committed together by the single Commit further down.
				trans = cnn.BeginTransaction();
				// SaveProduct returns either a newly allocated ID or the existing one, and every
				// child save is keyed by it, which is why it has to run first.
				productId=SaveProduct(productRow,trans);
				SaveProductFeature(productId,productRow,trans);
				// These four tables are always processed, and each save deletes the product's
				// stored rows before inserting the table's rows, so an empty table clears that
				// mapping. productData must contain tables with these exact names, as
				// GetDetailData builds them.
				SaveProductPremiumLimit(productId,productData.Tables["ModePremium"],trans);
				SaveProductRiderMapp(productId,productData.Tables["Riders"],trans);
				SaveProductFundMapp(productId,productData.Tables["Funds"],trans);
				SaveProductGroupNameMapp(productId,productData.Tables["ProductGroup"],trans);
				// Brochure and additional-info saves run only when their tables have rows; with an
				// empty table nothing is sent for them, so their stored data is left as it is.
				if(productData.Tables["Broucher"].Rows.Count>0)
					SaveProductBroucher(productId,productData.Tables["Broucher"],trans);
				if(productData.Tables["AdditionalInfo"].Rows.Count>0)
					SaveAdditionalInfo(productId,productData.Tables["AdditionalInfo"],trans);
				trans.Commit();
				result=true;
			}
			catch (Bralerio.AppServices.Exception.Exception ex)
			{
				// Caught first so application exceptions, such as the duplicate-name validation,
				// reach the caller as they are instead of being wrapped a second time.
				throw ex;
			}
			catch(OleDbException oleDbEx)
			{
				// trans is still null when the failure came before BeginTransaction, in which case
				// there is nothing to roll back.
				if (trans != null) 
				{
					trans.Rollback ();
				}
				throw new Exception.Exception("Oledb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveMasterDetail() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx) 
			{
				if (trans != null) trans.Rollback();
				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveMasterDetail() " + generalEx.Message, generalEx);
			}
			finally 
			{
				// Disposes the transaction on every path, whether it was committed or rolled back.
				if (trans != null) trans.Dispose();
			}
			return result;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Description:This method is used to Check ProductName Exist.
		/// </summary>
		private void ProductNameExist(DataRow productRow)
		{
			int productId=0;
			string storedProcName="";
			int count=0;
			IDbDataParameter[] parameters = new IDbDataParameter[3];
			try
			{
				storedProcName="spProductSaveNameExist ";
				// A product not yet saved has a DBNull ProdID and is sent as 0; a saved one sends
				// its own ID along with the insurer and short name.
				if(productRow["ProdID"]==System.DBNull.Value)
				{
					productId=0;
				}
				else 
				{
					productId=System.Convert.ToInt32(productRow["ProdID"]);
				}
				parameters[0] = new OleDbParameter("@InsuID",OleDbType.Integer);
				parameters[0].Value = productRow["InsuID"];
				parameters[1] = new OleDbParameter("@ProdShorName",OleDbType.VarChar,20);
				parameters[1].Value = productRow["ProdShorName"];
				parameters[2] = new OleDbParameter("@ProdID",OleDbType.Integer);
				parameters[2].Value = productId;
				// The direct (int) cast needs the procedure's scalar to come back as a boxed
				// Int32; a null or any other type throws, and that error is wrapped as a system
				// exception.
				count=(int)dataLibrary.ExecuteScalar (CommandType.StoredProcedure,storedProcName,parameters);

				// Any positive count is a clash. It is reported as a single validation entry
				// thrown in the application's exception type, which the first catch below rethrows
				// unchanged so the caller sees the validation message.
				if (count > 0)
				{
					ErrorCollection errorCol = new ErrorCollection();

					errorCol.Add(new Bralerio.AppServices.Exception.Error
						(
						Bralerio.AppServices.Exception.ErrorTypes.Validation,
						Bralerio.AppServices.Exception.SeverityTypes.Error,
						0,
						"ProductNameExists",
						"A Product with this Short Name already exists under this Insurer."
						)
						);
					throw new Bralerio.AppServices.Exception.Exception(errorCol);  
				}
			}
			catch (Bralerio.AppServices.Exception.Exception ex)
			{
				throw ex;
			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.ProductNameExist() " + oleDbEx.Message, oleDbEx);
			}
			catch(System.Exception generalEx) 
			{
				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.ProductNameExist() " + generalEx.Message, generalEx);
			}
		}
		
		/// <summary>
		/// Description:This method is used to Check ProductCode Exist.
		/// </summary>
		private void ProductCodeExist(DataRow productRow)
		{
			int productId=0;
			string storedProcName="";
			int count=0;
			IDbDataParameter[] parameters = new IDbDataParameter[3];
			try
			{
				// Same flow as ProductNameExist, checking ProdCode under the insurer instead of
				// the short name, with a DBNull ProdID again sent as 0.
				storedProcName="spProductSaveCodeExist ";
				if(productRow["ProdID"]==System.DBNull.Value)
				{
					productId=0;
				}
				else 
				{
					productId=Convert.ToInt32(productRow["ProdID"]);
				}
				parameters[0] = new OleDbParameter("@InsuID",OleDbType.Integer);
				parameters[0].Value = productRow["InsuID"];
				parameters[1] = new OleDbParameter("@ProdCode",OleDbType.VarChar,20);
				parameters[1].Value = productRow["ProdCode"];
				parameters[2] = new OleDbParameter("@ProdID",OleDbType.Integer);
				parameters[2].Value = productId;
				// Same (int) cast rule as in ProductNameExist: the scalar must be a boxed Int32.
				count=(int)dataLibrary.ExecuteScalar (CommandType.StoredProcedure,storedProcName,parameters);
				if(count>0) 
				{
					ErrorCollection errorCol =new ErrorCollection();
					errorCol.Add(new Bralerio.AppServices.Exception.Error(ErrorTypes.Validation,SeverityTypes.Error,0,"ProductCodeExists",
						"A Product with this Product Code already exists under this Insurer."));
					throw new Exception.Exception(errorCol);
				}
			}
			catch (Bralerio.AppServices.Exception.Exception ex)
			{
				throw ex;
			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.ProductCodeExist() " + oleDbEx.Message, oleDbEx);
			}
			catch(System.Exception generalEx) 
			{
				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.ProductCodeExist() " + generalEx.Message, generalEx);
			}

		}

		/// <summary>
		/// Description:This method is used to Save Product Master.
		/// </summary> 
		/// <returns>Product id.</returns>
		private int SaveProduct(DataRow productRow,IDbTransaction trans)
		{
			int productId =0;
			string storedProcName = "";
			IDbDataParameter[] parameters = new IDbDataParameter[28];
			try 
			{
				// A DBNull ProdID marks a new product: a fresh ID is taken from UXProdMast through
				// CommonLib inside the same transaction, and the insert procedure is chosen.
				// Otherwise the row's own ID is kept and the update procedure is chosen.
				if(productRow["ProdID"]==System.DBNull.Value)
				{
					storedProcName="spProductSave";
					CommonLib commonLib = new CommonLib(dataLibrary);
					productId = commonLib.GetMasterNewID("UXProdMast", "ProdID", trans);

				}
				else
				{
					storedProcName="spProductUpdate";
					productId=System.Convert.ToInt32(productRow["ProdID"]);
				}

				// Both procedures receive the same 28 parameters, with ProdID last. These are
				// OleDbParameter objects, which the OLE DB provider matches by position, so the
				// array order must follow the procedure's parameter list, not only the names.
				parameters[0] = new OleDbParameter("@InsuID",OleDbType.Integer);
				parameters[0].Value = productRow["InsuID"];
				parameters[1] = new OleDbParameter("@ProdCode",OleDbType.VarChar,5);
				parameters[1].Value = productRow["ProdCode"];
				parameters[2] = new OleDbParameter("@ProdName",OleDbType.VarChar,50);
				parameters[2].Value = productRow["ProdName"];
				parameters[3] = new OleDbParameter("@ProdShorName",OleDbType.VarChar,20);
				parameters[3].Value = productRow["ProdShorName"];
				parameters[4] = new OleDbParameter("@ProdGrouName",OleDbType.VarChar,50);
				parameters[4].Value = productRow["ProdGrouName"];
				parameters[5] = new OleDbParameter("@ProdTypeCode",OleDbType.Char,1);
				parameters[5].Value = productRow["ProdTypeCode"];
				parameters[6] = new OleDbParameter("@MiniSum",OleDbType.Double );
				parameters[6].Value = productRow["MiniSum"];
				parameters[7] = new OleDbParameter("@MaxiSum",OleDbType.Double );
				parameters[7].Value = productRow["MaxiSum"];
				parameters[8] = new OleDbParameter("@MiniTerm",OleDbType.TinyInt);
				parameters[8].Value = productRow["MiniTerm"];
				parameters[9] = new OleDbParameter("@MaxiTerm",OleDbType.TinyInt);
				parameters[9].Value = productRow["MaxiTerm"];
				parameters[10] = new OleDbParameter("@MiniAge",OleDbType.TinyInt);
				parameters[10].Value = productRow["MiniAge"];
				parameters[11] = new OleDbParameter("@MaxiAge",OleDbType.TinyInt);
				parameters[11].Value = productRow["MaxiAge"];
				parameters[12] = new OleDbParameter("@PremCeasAge",OleDbType.TinyInt);
				parameters[12].Value = productRow["PremCeasAge"];
				parameters[13] = new OleDbParameter("@MiniMatuAge",OleDbType.TinyInt);
				parameters[13].Value = productRow["MiniMatuAge"];
				parameters[14] = new OleDbParameter("@MaxiMatuAge",OleDbType.TinyInt);
				parameters[14].Value = productRow["MaxiMatuAge"];
				parameters[15] = new OleDbParameter("@ModeAllo",OleDbType.VarChar,10);
				parameters[15].Value = productRow["ModeAllo"];
				parameters[16] = new OleDbParameter("@ALB",OleDbType.Boolean);
				parameters[16].Value = productRow["ALB"];
				parameters[17] = new OleDbParameter("@JoinLifeAvai",OleDbType.Boolean);
				parameters[17].Value = productRow["JoinLifeAvai"];
				parameters[18] = new OleDbParameter("@UnitLink",OleDbType.Boolean);
				parameters[18].Value = productRow["UnitLink"];
				parameters[19] = new OleDbParameter("@TermPTSame",OleDbType.Boolean);
				parameters[19].Value = productRow["TermPTSame"];
				parameters[20] = new OleDbParameter("@InForce",OleDbType.Boolean);
				parameters[20].Value = productRow["InForce"];
				parameters[21] = new OleDbParameter("@EffeDate",OleDbType.Date);
				parameters[21].Value = productRow["EffeDate"];
				parameters[22] = new OleDbParameter("@PlanDesc",OleDbType.Variant);
				parameters[22].Value = productRow["PlanDesc"];
				parameters[23] = new OleDbParameter("@UndeNote",OleDbType.Variant);
				parameters[23].Value = productRow["UndeNote"];
				parameters[24] = new OleDbParameter("@BrocFileName",OleDbType.VarChar,50);
				parameters[24].Value = productRow["BrocFileName"];
				parameters[25] = new OleDbParameter("@InceDate",OleDbType.Date);
				parameters[25].Value = productRow["InceDate"];
				parameters[26] = new OleDbParameter("@ModiBy",OleDbType.Integer);
				// ModiBy is always sent as 0.
				parameters[26].Value = 0 ;	
				parameters[27] = new OleDbParameter("@ProdID",OleDbType.Integer);
				parameters[27].Value = productId;
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName,parameters);
			}
			catch(OleDbException oleDbEx)
			{
				
				throw new Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProduct() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx)
			{
				
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProduct() " + generalEx.Message,generalEx );
			}
			// For an insert this is the newly allocated ID; for an update it is the row's own ID.
			return productId;
		}
		
		/// <summary>
		/// Description:This method is used to Save Product Feature.
		/// </summary>
		private void SaveProductFeature(int productId,DataRow productRow,IDbTransaction trans)
		{
			string storedProcName   = "";
			IDbDataParameter[] parameters = new IDbDataParameter[13];
			try
			{
				// Runs inside the transaction, so it sees writes already made in it. A count of 0
				// chooses the insert procedure and any other count chooses the update procedure;
				// the (int) cast again needs a boxed Int32.
				int count = (int)dataLibrary.ExecuteScalar (trans, CommandType.Text,
					"Select Count(ProdID) From UXProdFeat Where ProdID = " + productId);
				if(count==0)
					storedProcName="spProductFeatureSave";
				else 
				{	
					storedProcName="spProductFeatureUpdate";
					// On update the ID is read again from productRow. For an existing product this
					// equals the value SaveProduct returned, because that method took it from the
					// same column.
					productId=Convert.ToInt32 (productRow["ProdID"]);
				}
				
				// VarChar parameters created without a size have their length inferred from the
				// value. The twelve feature texts come straight from productRow, and ProdID goes
				// last.
				parameters[0] = new OleDbParameter("@DeatBene",OleDbType.VarChar);
				parameters[0].Value = productRow["DeatBene"];
				parameters[1] = new OleDbParameter("@MatuBene",OleDbType.VarChar);
				parameters[1].Value = productRow["MatuBene"];
				parameters[2] = new OleDbParameter("@BonusGA",OleDbType.VarChar,250);
				parameters[2].Value = productRow["BonusGA"];
				parameters[3] = new OleDbParameter("@Surrender",OleDbType.VarChar);
				parameters[3].Value = productRow["Surrender"];
				parameters[4] = new OleDbParameter("@PartWith",OleDbType.VarChar);
				parameters[4].Value = productRow["PartWith"];
				parameters[5] = new OleDbParameter("@TaxBene",OleDbType.VarChar,250);
				parameters[5].Value = productRow["TaxBene"];
				parameters[6] = new OleDbParameter("@Loan",OleDbType.VarChar,250);
				parameters[6].Value = productRow["Loan"];
				parameters[7] = new OleDbParameter("@LapsRule",OleDbType.VarChar);
				parameters[7].Value = productRow["LapsRule"];
				parameters[8] = new OleDbParameter("@GracPeri",OleDbType.VarChar,250);
				parameters[8].Value = productRow["GracPeri"];
				parameters[9] = new OleDbParameter("@Exclusion",OleDbType.VarChar);
				parameters[9].Value = productRow["Exclusion"];
				parameters[10] = new OleDbParameter("@MediRequ",OleDbType.VarChar);
				parameters[10].Value = productRow["MediRequ"];
				parameters[11] = new OleDbParameter("@Others",OleDbType.VarChar);
				parameters[11].Value = productRow["Others"];
				parameters[12] = new OleDbParameter("@ProdID",OleDbType.Integer);
				parameters[12].Value = productId;
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName,parameters);
			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductFeature() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductFeature() " + generalEx.Message,generalEx );
			}
		}
		
		/// <summary>
		/// Description:This method is used to Save Product Premium Limit Details.
		/// </summary>
		private void SaveProductPremiumLimit(int productID,DataTable dtPremLimit,IDbTransaction trans)
		{
			string storedProcName   = "";
			IDbDataParameter[] parameters = new IDbDataParameter[4];
			try
			{
				// The product ID is appended to the procedure text instead of being sent as a
				// parameter. This delete clears every stored premium limit for the product before
				// the rows below are inserted.
				storedProcName="spProductPremLimiDelete "+productID;
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName);

				storedProcName="spProductPremLimiSave";
				// Every row in the table is inserted, so the table must hold the complete set of
				// limits to keep, not just the changes. Fresh parameter objects are built for each
				// row, always keyed by the method's product ID and not by any ID in the row.
				foreach(DataRow row in dtPremLimit.Rows)
				{
					parameters[0] = new OleDbParameter("@ProdID",OleDbType.Integer);
					parameters[0].Value = productID;
					parameters[1] = new OleDbParameter("@Mode",OleDbType.Char,1);
					parameters[1].Value = row["Mode"];
					parameters[2] = new OleDbParameter("@MiniPrem",OleDbType.Double);
					parameters[2].Value = row["MiniPrem"];
					parameters[3] = new OleDbParameter("@MaxiPrem",OleDbType.Double);
					parameters[3].Value = row["MaxiPrem"];
					dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName,parameters);

				}
			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductPremiumLimit() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductPremiumLimit() " + generalEx.Message,generalEx );
			}
		}
		
		/// <summary>
		/// Description:This method is used to Save Product Rider Mapping.
		/// </summary>
		private void SaveProductRiderMapp(int productID,DataTable dtRider,IDbTransaction trans)
		{
			string storedProcName   = "";
			IDbDataParameter[] parameters = new IDbDataParameter[4];
			try
			{
				// Same delete-then-insert replacement as the premium limits: all rider mappings
				// for the product are removed, then one is inserted per row.
				storedProcName="spProductRiderMappDelete "+productID;
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName);

				storedProcName="spProductRideMappSave";
				foreach(DataRow row in dtRider.Rows)
				{
					parameters[0] = new OleDbParameter("@ProdID",OleDbType.Integer);
					parameters[0].Value = productID;
					parameters[1] = new OleDbParameter("@RideID",OleDbType.Integer);
					parameters[1].Value = row["RideID"];
					// Start and end dates are sent as DBDate, which carries a date without a time
					// of day.
					parameters[2] = new OleDbParameter("@StartDate",OleDbType.DBDate);
					parameters[2].Value = row["StartDate"];
					parameters[3] = new OleDbParameter("@EndDate",OleDbType.DBDate);
					parameters[3].Value = row["EndDate"];
					dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName,parameters);

				}
			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductRiderMapp() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductRiderMapp() " + generalEx.Message,generalEx );
			}
		}

		/// <summary>
		/// Description:This method is used to Save Product Group Mapping.
		/// </summary>
		private void SaveProductGroupNameMapp(int productID,DataTable dtProductGroup,IDbTransaction trans)
		{
			string storedProcName   = "";
			IDbDataParameter[] parameters = new IDbDataParameter[2];
			try
			{
				// Replaces the product's group mappings: all are deleted, then one mapping is
				// inserted per ProdGrouID row, so a product can end up in several groups.
				storedProcName="spProductGroupNameMappDelete "+productID;
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName);

				storedProcName="spProductGroupNameMappSave";
				foreach(DataRow row in dtProductGroup.Rows)
				{
					parameters[0] = new OleDbParameter("@ProdID",OleDbType.Integer);
					parameters[0].Value = productID;
					parameters[1] = new OleDbParameter("@ProdGrouID",OleDbType.Integer);
					parameters[1].Value = row["ProdGrouID"];
					dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName,parameters);
				}
			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductFundMapp() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductFundMapp() " + generalEx.Message,generalEx );
			}
		}

		/// <summary>
		/// Description:This method is used to Save Product Fund Mapping.
		/// </summary>
		private void SaveProductFundMapp(int productID,DataTable dtFund,IDbTransaction trans)
		{
			string storedProcName   = "";
			IDbDataParameter[] parameters = new IDbDataParameter[4];
			try
			{
				// Replaces all fund mappings for the product the same way, inserting each row's
				// FundID with DBDate start and end dates.
				storedProcName="spProductFundMappDelete "+productID;
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName);

				storedProcName="spProductFundMappSave";
				foreach(DataRow row in dtFund.Rows)
				{
					parameters[0] = new OleDbParameter("@ProdID",OleDbType.Integer);
					parameters[0].Value = productID;
					parameters[1] = new OleDbParameter("@FundID",OleDbType.Integer);
					parameters[1].Value = row["FundID"];
					parameters[2] = new OleDbParameter("@StartDate",OleDbType.DBDate);
					parameters[2].Value = row["StartDate"];
					parameters[3] = new OleDbParameter("@EndDate",OleDbType.DBDate);
					parameters[3].Value = row["EndDate"];
					dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName,parameters);

				}
			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductFundMapp() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductFundMapp() " + generalEx.Message,generalEx );
			}
		}

		/// <summary>
		/// Description:This method is used to Save Product Broucher.
		/// </summary>
		private void SaveProductBroucher(int productID,DataTable dtBroucher,IDbTransaction trans)
		{
			string applicationFolderPath=""; 
			string serverFolderPath="";
			string brochureFolderPath = "";
			string storedProcName   = "";
			int count=0;
			IDbDataParameter[] parameters = new IDbDataParameter[3];
			try
			{
				storedProcName   = "spProductBroucherExist "+productID;
				// Convert.ToInt32 accepts any numeric scalar, and a null result counts as 0. A
				// positive count means a brochure record already exists and selects the update
				// procedure.
				count = Convert.ToInt32(dataLibrary.ExecuteScalar (trans,CommandType.StoredProcedure,storedProcName));
				if(count>0) 
				{
					storedProcName="spProductBroucherUpdate";
				}
				else 
				{ 
					storedProcName="spProductBroucherSave";
				}
				// Only the first row is used; SaveMasterDetail calls this method only when the
				// table has at least one row.
				DataRow row=dtBroucher.Rows[0];
				// Convert.ToString turns DBNull into an empty string, so the brochure record is
				// written only when a name is present.
				if(Convert.ToString(row["BrocName"]).Length>0) 
				{
					parameters[0] = new OleDbParameter("@BrocName",OleDbType.VarChar,100);
					parameters[0].Value = row["BrocName"];
					parameters[1] = new OleDbParameter("@BrocDate",OleDbType.Date);
					parameters[1].Value = row["BrocDate"];
					parameters[2] = new OleDbParameter("@ProdID",OleDbType.Integer);
					parameters[2].Value = productID;
					dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName,parameters);
				}
				// A missing ApplicationFolder, ServerFolder or ProductBrouchrePath setting makes
				// ToString throw, and that error is wrapped as a system exception. Each non-blank
				// folder value gets a trailing backslash.
				applicationFolderPath=ConfigurationManager.AppSettings["ApplicationFolder"].ToString(); 
				if(applicationFolderPath.Trim()!="" && !(applicationFolderPath.EndsWith("\\")))
					applicationFolderPath+="\\";
				serverFolderPath=ConfigurationManager.AppSettings["ServerFolder"].ToString();
				if(serverFolderPath.Trim()!="" && !(serverFolderPath.EndsWith("\\")))
					serverFolderPath+="\\";
				
				// ServerFolder wins whenever it is non-blank. Trace: with ServerFolder blank,
				// ApplicationFolder Site and ProductBrouchrePath Docs, the result is Site\Docs\;
				// with ServerFolder Share it is Share\Docs\, whatever ApplicationFolder holds.
				if(serverFolderPath.Trim()=="")
				{
					brochureFolderPath=applicationFolderPath+ConfigurationManager.AppSettings["ProductBrouchrePath"].ToString();
				}
				else
				{
					brochureFolderPath=serverFolderPath+ConfigurationManager.AppSettings["ProductBrouchrePath"].ToString();
				}
				if(brochureFolderPath.Trim()!="" && !(brochureFolderPath.EndsWith("\\")))
					brochureFolderPath+="\\";
	
				// When a source file path is given, the file is copied into the brochure folder
				// under BrocName, overwriting any file of that name, and then the source is
				// deleted, which amounts to a move. Backslashes are turned into the platform
				// separator for the target only. These file steps run outside the database
				// transaction, so a later rollback does not undo them.
				if(row["FilePath"].ToString()!="") 
				{
					System.IO.File.Copy(row["FilePath"].ToString(),(brochureFolderPath+row["BrocName"].ToString()).Replace('\\',Path.DirectorySeparatorChar),true);
					System.IO.File.Delete(row["FilePath"].ToString());	
				}

			}
			catch(OleDbException oleDbEx)
			{
				throw new Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductBroucher() " + oleDbEx.Message,oleDbEx );
			}
			catch(IOException ioEx)
			{
				// File copy and delete failures get their own message, apart from database errors.
				throw new Exception.Exception("IO EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductBroucher() " + ioEx.Message,ioEx );
			}
			catch(System.Exception generalEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveProductBroucher() " + generalEx.Message,generalEx );
			}
		}

		/// <summary>
		/// Description:This method is used to Delete Product Master and Details.
		/// </summary>
		/// <returns>TRUE if Deleted or False.</returns>
		public bool DeleteMasterDetail(object prodID)
		{
			bool result = false;
			string storedProcName   = "";
			IDbTransaction trans =null;
			IDbConnection cnn = null;
			try 
			{
				cnn = dataLibrary.GetConnection ();
				// All five deletes share this transaction, so either every one commits or, once a
				// catch below runs, all are rolled back.
				trans = cnn.BeginTransaction();
				
				// Premium limits, rider and fund mappings and features are deleted before the
				// product row itself. Each call joins the integer ID into the procedure text.
				storedProcName="spProductPremLimiDelete "+Convert.ToInt32(prodID);
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName);
				
				storedProcName="spProductRiderMappDelete "+Convert.ToInt32(prodID);
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName);

				storedProcName="spProductFundMappDelete "+Convert.ToInt32(prodID);
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName);

				storedProcName="spProductFeatDelete "+Convert.ToInt32(prodID);
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName);

				storedProcName="spProductDelete "+Convert.ToInt32(prodID);
				dataLibrary.ExecuteNonQuery (trans,CommandType.StoredProcedure,storedProcName);

				trans.Commit();
				result=true;
			}
			catch(OleDbException oleDbEx)
			{
				if (trans != null) 
				{
					trans.Rollback ();
				}
				throw new Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.GetMasterKeyData() " + oleDbEx.Message,oleDbEx );
			}
			catch(System.Exception generalEx)
			{
				if (trans != null)  trans.Rollback ();

				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.DeleteMasterDetails() " + generalEx.Message, generalEx);
			}
			finally 
			{
				if (trans != null) trans.Dispose();
			}
			return result;
		}
		
		/// <summary>
		/// Applies the grid's pending changes to UXProdAddiInfo inside the caller's transaction.
		/// Rows marked for save are inserted or updated, rows marked deleted are removed, and rows
		/// with no pending action are skipped. ProductID is passed as given to every write.
		/// </summary>
		private void SaveAdditionalInfo(object ProductID,DataTable dtAdditionalInfo,IDbTransaction trans)
		{	 	
			string storedProcName   ="spProductAdditionalInfoSave";
			string spProductAdditionalInfoDelete="";
			int masterId=0;
			IDbDataParameter[] parameters = new IDbDataParameter[5];
			// The filter compares RowStatus with the numeric value of RowStatus.NoAction, so only
			// rows with a pending change are visited.
			DataRow [] rows=dtAdditionalInfo.Select("RowStatus <> "+Convert.ToByte(RowStatus.NoAction));
			CommonLib commonLib =new CommonLib(dataLibrary);
			try																						 			
			{
				// The five parameter objects are created once and only their values change per
				// row, so each write sends the current row's values in this fixed order.
				parameters [0]=new OleDbParameter("@ProductID",OleDbType.Integer);
				parameters [1]=new OleDbParameter("@ColumnName",OleDbType.VarChar,20);
				parameters [2]=new OleDbParameter("@DataType",OleDbType.TinyInt);
				parameters [3]=new OleDbParameter("@MaxValue",OleDbType.VarChar,10);
				parameters [4]=new OleDbParameter("@AddiInfoID",OleDbType.Integer);
				foreach(DataRow row in rows)
				{
					
					// Any status other than Deleted is treated as a save. The two sides are
					// compared as numbers.
					if(Convert.ToSByte(row ["RowStatus"]) != Convert.ToByte( RowStatus.Deleted))
					{
						// A missing or zero AddiInfoID marks a new entry: a new ID is taken from
						// UXProdAddiInfo in the same transaction and the insert procedure is
						// chosen. Otherwise the row's ID is kept and the update procedure is
						// chosen. storedProcName is set on each pass because its value would
						// otherwise carry over from the previous row.
						if(row ["AddiInfoID"] == System.DBNull.Value || Convert.ToInt32(row ["AddiInfoID"]) == 0)
						{
							// New id from master table
							masterId =commonLib.GetMasterNewID("UXProdAddiInfo","AddiInfoID",trans);
							storedProcName="spProductAdditionalInfoSave";

						}
						else 
						{	
							masterId =Convert.ToInt32(row ["AddiInfoID"]);
							storedProcName="spProductAdditionalInfoUpdate";
						}
						
						parameters [0].Value =ProductID;
						parameters [1].Value =row ["ColuName"];
						parameters [2].Value =	row ["DataType"];
						// Yes/No and True/False entries have no maximum, so MaxValue is sent as
						// NULL. For example, a row with DataType 3 and MaxValu 100 stores NULL,
						// while any other DataType with MaxValu 100 sends 100.
						if(Convert.ToByte( parameters [2].Value)==YesNo || Convert.ToByte( parameters [2].Value)==TrueFalse)
						{
							
							parameters [3].Value =System.DBNull.Value;
						}
						else
						{
							parameters [3].Value =row ["MaxValu"] ;
						}

						parameters [4].Value =masterId;

						dataLibrary.ExecuteNonQuery(trans,CommandType.StoredProcedure,storedProcName,parameters);
					}
					else
					{
						
						// A deleted row that was never saved, with an ID that is missing or 0,
						// needs no database work and is skipped. A saved one is removed with a
						// direct DELETE by its integer ID.
						if(row ["AddiInfoID"] != System.DBNull.Value  && Convert.ToInt32(row ["AddiInfoID"]) != 0 )
						{
							spProductAdditionalInfoDelete=" DELETE FROM UXProdAddiInfo WHERE AddiInfoID = "+ 
								Convert.ToInt32(row ["AddiInfoID"]);
							dataLibrary.ExecuteNonQuery(trans,CommandType.Text ,spProductAdditionalInfoDelete);
						}	
					}
				}
			}
			catch(OleDbException oleDbEx)
			{	
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveAdditionalInfo() " + oleDbEx.Message ,oleDbEx);

			}
			catch(System.Exception generalEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.Product.SaveAdditionalInfo() " + generalEx.Message,generalEx);
			}
			finally
			{
				parameters=null;
			}
		}
		#endregion
	}
}
