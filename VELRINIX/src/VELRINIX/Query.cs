/*
 * Runs SELECT statements through a Connection or a ConnMgr and returns the results as DataTables,
 * retrying when the database connection fails. Each query keeps an ordered list of names, and Run
 * maps them to the result sets the server returns, so statement order and name order must match.
 * Static Extract helpers read typed values from a DataRow and fall back to defaults on null or
 * mismatched types. Static QuickQuery and QuickUpdate helpers build a single-record statement from
 * a table, a field and a PrimaryKey, run it, and close the query in a finally block.
 */
using Devart.Data.MySql;
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace VELRINIX
{
	/// <summary>
	/// Extends QueryBase, which owns the command (mCmd), the connection (mConn), Reset, Close and
	/// the parameter methods used here.
	/// </summary>
	public class Query : QueryBase
	{
		//============================================ Constructors ============================================

		public Query(Connection inConn) : base(inConn)
		{
			// Without SQL there is no table name yet, so "unknown" takes slot 0. A later AddTable
			// appends after it. Example: new Query(conn) followed by AddTable("users") gives
			// ["unknown", "users"], and the first result set is named "unknown".
			AddTable("unknown");
		}

		public Query(Connection inConn, string inSQL, string inTable) : base(inConn, inSQL)
		{
			AddTable(inTable);
		}

		public Query(Connection inConn, string inSQL, string[] inTables) : base(inConn, inSQL)
		{
			AddTables(inTables);
		}

		public Query(ConnMgr inConnMgr, bool inRequiresWriteAccess = false) : base(inConnMgr, inRequiresWriteAccess)
		{
			AddTable("unknown");
		}

		public Query(ConnMgr inMgr, string inSQL, string inTable, bool inRequiresWriteAccess = false) : base(inMgr, inSQL, inRequiresWriteAccess)
		{
			AddTable(inTable);
		}

		/// <summary>
		/// This overload always asks the manager for a connection without write access.
		/// </summary>
		public Query(ConnMgr inMgr, string inSQL, string[] inTables) : base(inMgr, inSQL, false)
		{
			AddTables(inTables);
		}

		//============================================ Internal ============================================

		protected override string VerifySQL(string inSQL)
		{
			// Returns the SQL unchanged. No rewriting is done for this query type.
			return inSQL;
		}

		public void AddTable(string inTable)
		{
			// Names are appended, so the call order fixes which result set each name labels.
			mTables.Add(inTable);
		}

		public void AddTables(string[] inTables)
		{
			foreach (string t in inTables) {
				mTables.Add(t);
			}
		}

		//======================================= DataSet Accessors ========================================

		public DataSet DataSet {
			get { return (mDataSet); }
		}

		public DataTable DataTable(string inTable)
		{
			// Looks up one of the named result sets from the last Run. It returns null if that
			// name was not mapped, and it throws if Run has not filled a DataSet yet.
			return (mDataSet.Tables[inTable]);
		}

		public int ExecScalar()
		{
			// The unbox through long needs the scalar to arrive as a boxed Int64, as a MySQL COUNT
			// result does. The narrowing to int is unchecked, so a value above int.MaxValue wraps.
			return ((int)(long)(mCmd.ExecuteScalar()));
		}

		public bool ReportAllErrors
		{
			get
			{
				return mReportAllErrors;
			}
			set
			{
				mReportAllErrors = value;
			}
		}

		/// <summary>
		///	Execute a query on the database
		/// </summary>
		public DataTable Run()
		{
			// Only the first name is used for the empty table returned when there is no
			// connection.
			if (mConn == null || !mConn.Connected) {
				//In some cases we return DataTable objects to the UI and create controls from them.  
				//When the UI drops the object, it does not close or dispose the object, so we need do cleanup here.
				return (new DataTable(mTables[0] as string));
			}

			// firstError keeps the first failure's message. The final exception reports it rather
			// than the last retry's error.
			string firstError = null;
			int retry;
			// Up to four attempts are made. Each attempt builds a fresh adapter and DataSet, so a
			// failed attempt leaves no partial tables behind.
			for (retry = 0; retry < 4; retry++) { 
				try {
					DbDataAdapter adapter = mConn.GetDataAdapter(mCmd);
					mDataSet = new DataSet();
					//This is dynamic to accommodate multiple result sets being returned by the server
					//Data comes back in the order that the statements execute.
					for (int i = 0; i < mTables.Count; i++) {
						// One Fill runs the SQL once and names its result sets Table, Table1, ...;
						// mTables must list the names in the same order as the statements.
						adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, (string)mTables[i]);
					}
					// Fills every mapped result set into mDataSet. The caller gets only the first
					// table directly and reads the others through DataSet or DataTable(name).
					adapter.Fill(mDataSet);
					return (mDataSet.Tables[0]);
				}
				catch(Exception e) {
					// With ReportAllErrors set, the first failure is rethrown unchanged and no
					// retry happens.
					if (ReportAllErrors) {
						throw;
					}
					if (firstError == null) {
						firstError = e.Message;
					}
					// Only MySQL driver errors reset the connection before the next attempt. Other
					// exceptions are retried on the same connection.
					if (e is MySqlException) {
						Reset();
					}
				}
			}

			if (firstError == null) {
				throw (new Exception("Query::Run - Too many errors trying to reconnect to database."));
			}
			else {
				throw (new Exception("Query::Run - " + firstError));
			}
		}

		public Task<DataTable> RunAsync()
		{
			// Logs the command text, then runs Run on a new task. Its exceptions surface when the
			// task is awaited.
			System.Diagnostics.Trace.WriteLine("Starting Async Query: " + mCmd.CommandText);
			Task<DataTable> task = new Task<DataTable>(() =>
															{
																return (Run());
															});
																     
			task.Start();
			return (task);
		}

		public DataTable GetSchema()
		{
			// FillSchema with SchemaType.Source returns the column definitions without rows and
			// replaces the DataSet left by any earlier Run.
			DbDataAdapter adapter = mConn.GetDataAdapter(mCmd);
			mDataSet = new DataSet();
			adapter.FillSchema(mDataSet, SchemaType.Source);
			return (mDataSet.Tables[0]);
		}

		public static string ExtractString(DataRow inRow, string inField)
		{
			try {
				// DBNull, a missing column or a non-string value all make the cast throw and
				// return "". The null check covers a null stored in the row.
				string ret = (string)(inRow[inField]);
				if (ret == null) {
					ret = "";
				}
				return (ret);
			}
			catch {
				return ("");
			}
		}

		public static char ExtractChar(DataRow inRow, string inField)
		{
			try {
				// Returns the first character, or char 0 for an empty, null or unreadable value.
				string ret = (string)(inRow[inField]);
				if (ret == null || ret.Length == 0) {
					return ((char)0);
				}
				return (ret[0]);
			}
			catch {
				return ((char)0);
			}
		}

		public static Int64 ExtractInt64(DataRow inRow, string inField)
		{
			try {
				if (inRow.IsNull(inField)) {
					return (0L);
				}
				// The unbox needs the value boxed exactly as Int64. A column that arrives as
				// Int32, or a missing column, reaches the catch and yields 0.
				return ((Int64)(inRow[inField]));
			}
			catch {
				return (0L);
			}
		}

		public static UInt64 ExtractUInt64(DataRow inRow, string inField)
		{
			try {
				if (inRow.IsNull(inField)) {
					return (0UL);
				}
				return ((UInt64)(inRow[inField]));
			}
			catch {
				return (0UL);
			}
		}

		public static DateTime ExtractDateTime(DataRow inRow, string inField, DateTime inDefDate, out bool outValid)
		{
			try {
				// outValid is true only for a non-null value that is really a DateTime. Otherwise
				// the caller's default is returned.
				if (!inRow.IsNull(inField) && inRow[inField] is DateTime)
				{
					DateTime dt = (DateTime) (inRow[inField]);
					outValid = true;
					return (dt);
				}
			}
			catch {
			}
			outValid = false;
			return (inDefDate);
		}

		public static bool ExtractBool(DataRow inRow, string inField, bool inValueForNull = false)
		{
			// Unlike the other Extract helpers there is no try block, so an unknown column name
			// throws.
			if (inRow.IsNull(inField)) {
				return (inValueForNull);
			}
			int value = 0;
			object obj = inRow[inField];
			// Covers the types a MySQL boolean or bit column may arrive as. Any other type counts
			// as false.
			if (obj is bool) {
				value = (bool)obj ? 1 : 0;
			}
			else if (obj is SByte || obj is UInt16 || obj is UInt32 || obj is UInt64) {
				// These four types are compared through decimal, which holds all of their ranges.
				value = Convert.ToDecimal(obj) != 0 ? 1 : 0;
			}
			else if (obj is Byte) {
				value = (Byte)obj;
			}
			else if (obj is Int32) {
				value = (Int32)obj;
			}
			else if (obj is Int64) {
				// Int64 is compared with zero instead of being narrowed. Example: 4294967296
				// narrowed to int would become 0 and read as false, but this branch gives true.
				value = (Int64)obj != 0 ? 1 : 0;
			}
			else if (obj is Int16) {
				value = (Int16)obj;
			}
			return (value != 0);
		}

		public static T ExtractForEnum<T>(DataRow inRow, string inField) where T: Enum
		{
			object obj = inRow[inField];
			if (obj is Int64) {
				// Only Int64 and Int32 storage are handled. Any other boxed type throws
				// InvalidCastException on the int unbox below.
				return ((T)Enum.ToObject(typeof(T), (long)obj));
			}
			return ((T)Enum.ToObject(typeof(T), (int)obj));
		}

		public static Int64 ExtractForEnum(DataRow inRow, string inField)
		{
			object obj = inRow[inField];
			if (obj is Int64) {
				return ((long)obj);
			}
			// Non-generic form. It returns the raw number, widened to Int64 when stored as Int32.
			return ((int)obj);
		}

		public static void AddParm_Int(QueryBase inQuery, string inField, string inText)
		{
			try { 
				// Example: "12" binds 12. Text that is empty, non-numeric or out of range binds
				// the parameter through the PrimaryKey overload with a null value.
				inQuery.AddInputParameter(inField, int.Parse(inText)); 
			} 
			catch { 
				inQuery.AddInputParameter(inField, (PrimaryKey)null); 
			}
		}

		public static void AddParm_Float(QueryBase inQuery, string inField, string inText)
		{
			try { 
				// Same rule as AddParm_Int, parsing a float with the current culture.
				inQuery.AddInputParameter(inField, float.Parse(inText)); 
			} 
			catch { 
				inQuery.AddInputParameter(inField, (PrimaryKey)null); 
			}
		}

		public static DataRow QuickQuery(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField)
		{
			if (inKey == null) {
				return (null);
			}
			// PrimaryKey.WhereClause supplies the key condition, and AddWhereParms adds the
			// matching parameter values. Table and field names go into the SQL text as given.
			string sql = "SELECT " + inField + " FROM " + inTable + " WHERE " + PrimaryKey.WhereClause;
			Query qry = new Query(inConnMgr, sql, inTable, false);
			inKey.AddWhereParms(qry);
			DataTable tbl;
			try {
				tbl = qry.Run();
			}
			finally {
				// Close runs even when Run throws, and the exception still reaches the caller.
				qry.Close();
			}
			// Only the first row is returned. An empty result gives null, the same as a null key.
			if (tbl.Rows.Count == 0) {
				return (null);
			}
			return (tbl.Rows[0]);
		}



		private static Query CreateQueryForAsync(ConnMgr inConnMgr, string sql, string inTable)
		{
			return new Query(inConnMgr, sql, inTable, false);
		}


		public static async Task<DataRow> QuickQueryAsync(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField)
		{
			if (inKey == null)
			{
				return (null);
			}

			string sql = $"SELECT {inField} FROM {inTable} WHERE {PrimaryKey.WhereClause}";

			// The Query is built on a separate task, and Wait blocks the calling thread until it
			// exists. Only the Run step is awaited.
			Task<Query> taskQry = new Task<Query>(() => CreateQueryForAsync(inConnMgr, sql, inTable) );
			taskQry.Start();
			taskQry.Wait();
			var qry = taskQry.Result;
			inKey.AddWhereParms(qry);

			DataTable tbl;
			try
			{
				// Awaiting RunAsync rethrows any exception from Run before the finally block
				// closes the query.
				tbl = await qry.RunAsync();
			}
			finally
			{
				qry.Close();
			}

			if (tbl.Rows.Count == 0)
			{
				return (null);
			}
			return (tbl.Rows[0]);
		}

		public static DataRow QuickQuery(ConnMgr inConnMgr, string inKeyField, PrimaryKey inKey, string inTable, string inField)
		{
			if (inKey == null) {
				return (null);
			}
			// Matches on a single named column bound to @Key instead of the PrimaryKey's own where
			// clause.
			string sql = "SELECT " + inField + " FROM " + inTable + " WHERE " + inKeyField + "=@Key";
			Query qry = new Query(inConnMgr, sql, inTable, false);
			qry.AddInputParameter("@Key", inKey);
			DataTable tbl;
			try {
				tbl = qry.Run();
			}
			finally {
				qry.Close();
			}
			if (tbl.Rows.Count == 0) {
				return (null);
			}
			return (tbl.Rows[0]);
		}

		public static async Task<DataRow> QuickQueryAsync(ConnMgr inConnMgr, string inKeyField, PrimaryKey inKey, string inTable, string inField)
		{
			if (inKey == null) {
				return (null);
			}
			string sql = $"SELECT {inField} FROM {inTable} WHERE {inKeyField}=@Key";
			Query qry = new Query(inConnMgr, sql, inTable, false);
			qry.AddInputParameter("@Key", inKey);
			DataTable tbl;
			try {
				tbl = await qry.RunAsync();
			}
			finally {
				qry.Close();
			}
			if (tbl.Rows.Count == 0) {
				return (null);
			}
			return (tbl.Rows[0]);
		}

		public static PrimaryKey QuickQuery(ConnMgr inConnMgr, string inKeyField, PrimaryKey inKey, string inTable, string inField, PrimaryKey inDefault)
		{
			DataRow row = QuickQuery(inConnMgr, inKeyField, inKey, inTable, inField);
			if (row == null) {
				return (inDefault);
			}
			// The new key is built from column 0 of the row, which is the single selected field.
			return (new PrimaryKey(row[0], PrimaryKey.EOwner.eUnknown));
		}

		public static async Task<PrimaryKey> QuickQueryAsync(ConnMgr inConnMgr, string inKeyField, PrimaryKey inKey, string inTable, string inField, PrimaryKey inDefault)
		{
			DataRow row = await QuickQueryAsync(inConnMgr, inKeyField, inKey, inTable, inField);
			if (row == null)
			{
				return (inDefault);
			}
			return (new PrimaryKey(row[0], PrimaryKey.EOwner.eUnknown));
		}

		public static PrimaryKey QuickQuery(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField, PrimaryKey inDefault)
		{
			DataRow row = QuickQuery(inConnMgr, inKey, inTable, inField);
			// A null field value also returns the default here, unlike the string, byte and int
			// overloads.
			if (row == null || row.IsNull(inField)) {
				return (inDefault);
			}
			return (new PrimaryKey(row, inField, PrimaryKey.EOwner.eUnknown));
		}

		public static async Task<PrimaryKey> QuickQueryAsync(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField, PrimaryKey inDefault)
		{
			DataRow row = await QuickQueryAsync(inConnMgr, inKey, inTable, inField);
			if (row == null || row.IsNull(inField))
			{
				return (inDefault);
			}
			return (new PrimaryKey(row, inField, PrimaryKey.EOwner.eUnknown));
		}

		public static string QuickQuery(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField, string inDefault)
		{
			DataRow row = QuickQuery(inConnMgr, inKey, inTable, inField);
			if (row == null) {
				return (inDefault);
			}
			// The as cast returns null for DBNull or a non-string value rather than the default.
			return (row[inField] as string);
		}

		public static string QuickQuery(ConnMgr inConnMgr, string inKeyField, PrimaryKey inKey, string inTable, string inField, string inDefault)
		{
			DataRow row = QuickQuery(inConnMgr, inKeyField, inKey, inTable, inField);
			if (row == null)
			{
				return (inDefault);
			}
			return (row[inField] as string);
		}

		public static byte QuickQuery(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField, byte inDefault)
		{
			DataRow row = QuickQuery(inConnMgr, inKey, inTable, inField);
			if (row == null) {
				return (inDefault);
			}
			// A direct unbox, so DBNull or a column stored as another numeric type throws
			// InvalidCastException.
			return ((byte)row[inField]);
		}

		public static int QuickQuery(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField, int inDefault)
		{
			DataRow row = QuickQuery(inConnMgr, inKey, inTable, inField);
			if (row == null) {
				return (inDefault);
			}
			return ((int)row[inField]);
		}

		public static Int64 QuickQuery(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField, Int64 inDefault)
		{
			DataRow row = QuickQuery(inConnMgr, inKey, inTable, inField);
			if (row == null) {
				return (inDefault);
			}
			// Goes through ExtractInt64, so a null field gives 0 rather than inDefault.
			return (ExtractInt64(row, inField));
		}

		public static bool QuickQuery(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField, bool inDefault)
		{
			DataRow row = QuickQuery(inConnMgr, inKey, inTable, inField);
			if (row == null) {
				return (inDefault);
			}
			// A null field gives false from ExtractBool, not inDefault.
			return (ExtractBool(row, inField));
		}

		public static DateTime QuickQuery(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField, DateTime inDefault)
		{
			DataRow row = QuickQuery(inConnMgr, inKey, inTable, inField);
			if (row == null) {
				return (inDefault);
			}
			bool valid;
			// inDefault is used twice: when the row is missing and when the field is not a valid
			// DateTime.
			return (ExtractDateTime(row, inField, inDefault, out valid));
		}

		/// <summary>
		///	Execute a quick update on the database.  The record update must be based on the primary key
		/// </summary>
		public static void QuickUpdate(ConnMgr inConnMgr, PrimaryKey inKey, string inTable, string inField, object inValue)
		{
			// The new value is bound as @Field next to the key's where parameters. Table and field
			// names go into the SQL text as given.
			string sql = "UPDATE " + inTable + " SET " + inField + "=@Field WHERE " + PrimaryKey.WhereClause;
			NonQuery qry = new NonQuery(inConnMgr, sql);
			inKey.AddWhereParms(qry);
			qry.AddInputParameter("@Field", inValue);
			try {
				qry.Run();
			}
			finally {
				qry.Close();
			}
		}

		public static void Touch(ConnMgr inConnMgr, PrimaryKey inKey, string inTable)
		{
			// The key's Index is formatted straight into the statement. Example: table "orders"
			// and Index 42 give "UPDATE orders SET PK_Modified=NULL WHERE PK_Index=42".
			string sql = string.Format("UPDATE {0} SET PK_Modified=NULL WHERE PK_Index={1}", inTable, inKey.Index);
			NonQuery qry = new NonQuery(inConnMgr, sql);
			try {
				qry.Exec();
			}
			finally {
				qry.Close();
			}
		}

		/// <summary>
		/// Replaced on every Run and GetSchema, so tables returned earlier still belong to the
		/// earlier DataSet.
		/// </summary>
		protected System.Data.DataSet    mDataSet;
		/// <summary>
		/// Ordered result-set names. Index i labels the adapter's "Table" + i, with index 0
		/// labelling "Table".
		/// </summary>
		protected ArrayList    mTables = new ArrayList();
		protected bool         mReportAllErrors;
	
	};

}
