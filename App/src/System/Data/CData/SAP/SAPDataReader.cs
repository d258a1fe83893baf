/*
 * Presents results as a forward-only reader in one of two modes. Built around another IDataReader,
 * with an optional RowCache, it forwards every member to that reader, and Close also deletes the
 * cache. Built from statements and an ExecutionContext, it runs the statements through the context
 * in order. ProcessNextQuery totals affected-row counts over statements that return no rows and
 * stops at the next row-returning one. That statement's ResultSet backs Read and GetValue, and its
 * columns are described by either a built schema table or a script schema table. All typed getters
 * go through IsDBNull and GetValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using App.Collections;
namespace System.Data.CData.SAP {
	///<summary>
	///Represents a data reader used to read a forward-only stream of rows from a SAP database.
	///<seealso
	///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.aspx</seealso>
	///</summary>
	public class SAPDataReader : DbDataReader {
		///<summary>
		///Executes when the reader is either closed or disposed.
		///</summary>
		public event EventHandler Closed;
		///<summary>
		///Represents the depth.
		///</summary>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.depth.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.depth.aspx</seealso>
		public override int Depth {
			get {
				return GetDepth();
			}
		}
		///<summary>
		///Represents the number of columns in the row.
		///</summary>
		///<returns>Gets the count of the number of columns in the row.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.fieldcount.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.fieldcount.aspx</seealso>
		public override int FieldCount {
			get {
				return GetFieldCount();
			}
		}
		///<summary>
		///Represents whether or not the reader has rows available.
		///</summary>
		///<returns>True if there are rows in the result set; otherwise, false.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.hasrows.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.hasrows.aspx</seealso>
		public override bool HasRows {
			get {
				return GetHasRows();
			}
		}
		///<summary>
		///Represents whether or not the reader is closed.
		///</summary>
		///<returns>True if the reader is closed; otherwise, false.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.isclosed.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.isclosed.aspx</seealso>
		public override bool IsClosed {
			get {
				return GetIsClosed();
			}
		}
		///<summary>
		///Represents the number of rows changed, inserted, or deleted.
		///</summary>
		///<returns>Gets the number of rows changed, inserted, or deleted.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.recordsaffected.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.recordsaffected.aspx</seealso>
		public override int RecordsAffected {
			get {
				return GetRecordsAffected();
			}
		}
		///<summary>
		///Represents a column within a row.
		///</summary>
		///<param name="name">The column name by which to access the column. This string is not case-sensitive.</param>
		///<param name="value">An object with information about the column data.</param>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.item.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.item.aspx</seealso>
		public override object this[string name] {
			get {
				return this[GetOrdinal(name)];
			}
		}
		///<summary>
		///Represents a column within a row.
		///</summary>
		///<param name="ordinal">
		///The zero-based column ordinal. 
		///</param>
		///<value>An object with information about the column data.</value>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.item.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.item.aspx</seealso>
		public override object this[int ordinal] {
			get {
				return GetValue(ordinal);
			}
		}
		private StringComparer comparer = StringComparer.CurrentCultureIgnoreCase;
		private SchemaTableView schemaTable;
		/// <summary>
		/// Describes columns whenever schemaTable is null, which is the case for results other than
		/// stored procedures and scripts.
		/// </summary>
		private DataTable scriptSchema;
		private bool hasAtLeastOneRow = false;
		/// <summary>
		/// Set when Read finds no more rows and cleared for each new result; while set, Read
		/// returns false and value access throws.
		/// </summary>
		private bool eofReached = false;
		private Statement[] queries = null;
		/// <summary>
		/// The current statement's result set. Null means the reader is closed, which is exactly
		/// what IsClosed reports.
		/// </summary>
		private ResultSet results = null;
		private ExecutionContext context = null;
		/// <summary>
		/// Running total of rows affected; ProcessNextQuery decides how each statement's count
		/// combines into it.
		/// </summary>
		private int recordsAffected = 0;
		/// <summary>
		/// True when the most recently executed statement returned rows, signalled by a negative
		/// affected count.
		/// </summary>
		private bool foundQuery = false;
		// Used when we are wrapping a backing store
		private IDataReader internalReader = null;
		// Used when cacheing data - let's us dispose of it conveniently
		private RowCache cache = null;
		/// <summary>
		/// Wrapping mode: every member forwards to internalReader, and the cache is touched only by
		/// Close.
		/// </summary>
		internal SAPDataReader(RowCache cache, IDataReader internalReader) {
			this.cache = cache;
			this.internalReader = internalReader;
		}
		internal SAPDataReader(Statement[] statements, ExecutionContext context) {
			this.context = context;
			this.queries = statements;
			// Starts at -1 so the first ProcessNextQuery call moves to index 0.
			this.currentResultSet = -1;
			this.context.Results.NativeResults = false;
			// When the first statement has a limit clause and others follow, it is executed at
			// once through the context and dropped from the list. Its result is not kept, e.g.
			// three statements leave two, shifted down by one.
			if (this.queries[0].GetLimitClause() != null && this.queries.Length > 1) {
				this.queries = new Statement[this.queries.Length - 1];
				for (int i = 0; i < this.queries.Length; i++)
					this.queries[i] = statements[i + 1];
				context.AddQuery(statements[0]);
			}
			// Positions the reader on the first row-returning statement, running any leading
			// statements that return no rows.
			ProcessNextQuery();
		}
		~SAPDataReader() {
			// Only a reader that was never closed gets here: Close suppresses finalization
			this.Close();
		}
		public override void Close() {
			// Finalization is suppressed first, so a reader closed explicitly is not closed again
			// by the finalizer.
			GC.SuppressFinalize(this);
			// Fire closed event
			if (Closed != null) {
				Closed(this, System.EventArgs.Empty);
				// Handlers are cleared after firing, so Closed is raised at most once even if
				// Close is called repeatedly.
				this.Closed = null;
			}
			if (this.internalReader != null)
				this.internalReader.Close();
			// Dispose of any cache
			if (this.cache != null)
				this.cache.Delete();
			if (this.results != null) {
				this.results.Close();
				// Nulling results is what makes IsClosed true and makes later Read or value access
				// throw.
				this.results = null;
			}
		}
		public override bool NextResult() {
			if (this.internalReader != null) {
				// We are wrapping a backing store - just pass it on
				return this.internalReader.NextResult();
			} else {
				return ProcessNextQuery();
			}
		}
		public override bool Read() {
			if (this.internalReader != null) {
				// We are wrapping a backing store - just pass it on
				return this.internalReader.Read();
			} else {
				if (this.results == null)
					throw ErrorFactory.Get(MessageFormatter.DataReader);
				// Once the end is reached, this keeps Read returning false without advancing the
				// result set again.
				if (this.eofReached)
					return false;
				eofReached = !this.results.MoveNext();
				return !eofReached;
			}
		}
		///<summary>
		///In this implementation, the enumerator is the reader itself.
		///</summary> 
		///<returns>Returns an enumerator the reader can use to enumerate the reader.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getenumerator.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getenumerator.aspx</seealso>
		public override IEnumerator GetEnumerator() {
			return new DbEnumerator(this);
		}
		///<summary>
		///Represents the name of the specified column ordinal.
		///</summary>
		///<param name="ordinal">The zero-based column ordinal.</param>
		///<returns>Gets the name of the specified column ordinal.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getname.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getname.aspx</seealso>
		public override string GetName(int ordinal) {
			if (this.internalReader != null) {
				// We are wrapping a backing store - just pass it on
				return this.internalReader.GetName(ordinal);
			}
			string value;
			if (this.schemaTable != null) {
				// A built schema table supplies the name from its ColumnName column; otherwise the
				// script schema row's "ColumnName" value is used, giving null if that value is not
				// a string.
				DataRow column = this.schemaTable.GetRow(ordinal);
				value = (string)column[SchemaTableView.ColumnName];
			} else {
				if (ordinal < 0 || ordinal > this.scriptSchema.Rows.Count)
					throw new IndexOutOfRangeException();
				DataRow column = this.scriptSchema.Rows[ordinal];
				value = column["ColumnName"] as string;
			}
			return value;
		}
		///<summary>
		///Represents the zero-based column ordinal.
		///</summary>
		///<param name="name">The column name.</param>
		///<returns>Gets the zero-based column ordinal.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getordinal.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getordinal.aspx</seealso>
		public override int GetOrdinal(string name) {
			if (this.internalReader != null) {
				// We are wrapping a backing store - just pass it on
				return this.internalReader.GetOrdinal(name);
			} else {
				// Assign -1 default
				int ordinal = -1;
				if (this.schemaTable != null) {
					ordinal = this.schemaTable.GetOrdinal(name);
				} else {
					// Rows.Find searches by the script schema table's primary key, so the name is
					// matched against that key column. A match yields its stored "ColumnOrdinal".
					DataRow column = this.scriptSchema.Rows.Find(name);
					if (column == null)
						ordinal = -1;
					else
						ordinal = (int)column["ColumnOrdinal"];
				}
				// An unknown name throws rather than returning -1, so the string indexer also
				// throws for missing columns instead of returning DBNull.
				if (ordinal < 0) {
					throw MessageFormatter.CreateException("DataException", "The column [{0}] does not exist", new object[] { name });
				} else
					return ordinal;
			}
		}
		///<summary>
		///Returns a Data Table that describes the column metadata of the reader.
		///</summary>
		///<returns>
		///A DataTable that describes the column metadata; otherwise a null value if no metadta exists.</returns>
		public override DataTable GetSchemaTable() {
			if (this.internalReader != null)
				return this.internalReader.GetSchemaTable();
			else {
				if (this.schemaTable != null)
					return this.schemaTable;
				else
					return scriptSchema;
			}
		}
		///<summary>
		///Represents the value of the specified column.
		///</summary>
		///<param name="ordinal">The zero-based column ordinal.</param>
		///<returns>Gets the value of the specified column.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getvalue.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getvalue.aspx</seealso>
		public override object GetValue(int ordinal) {
			if (this.internalReader != null)
				return this.internalReader.GetValue(ordinal);
			else {
				// The access checks still throw when there is no result set, when rows are
				// exhausted or before the first Read. Only failures inside the result set's own
				// GetValue become DBNull.
				ValidateCanAccess();
				object value = null;
				try {
					value = this.results.GetValue(ordinal);
				} catch {
					// Whether it is due to an index out of bounds or an iterator
					// state problem the best thing to do is not throw an exception
					// but to just return null
				}
				// If the value is null, we return DBNull
				return value == null ? DBNull.Value : value;
			}
		}
		///<summary>
		///Gets all attribute columns in the collection for the current row.
		///</summary>
		///<param name="values">An array of Object into which to copy the attribute columns.</param>
		///<returns>The number of instances of Object in the array.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getvalues.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getvalues.aspx</seealso>
		public override int GetValues(object[] values) {
			if (this.internalReader != null)
				return this.internalReader.GetValues(values);
			if (values == null) {
				throw new ArgumentNullException(MessageFormatter.Format("DataReader values are null."));
			}
			ValidateCanAccess();
			// Copies only as many values as both the array and the row hold. For example, a
			// 5-element array on a 3-column row fills 3 slots, leaves the last two untouched and
			// returns 3.
			int count = Math.Min(values.Length, this.FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}
		///<summary>
		///Returns true if the specified ordinal is set to null; otherwise false.
		///</summary>
		///<param name="ordinal">The zero-based column ordinal.</param>
		///<returns>Returns true if the specified ordinal is set to null; otherwise false.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.isdbnull.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.isdbnull.aspx</seealso>
		public override bool IsDBNull(int ordinal) {
			if (this.internalReader != null)
				return this.internalReader.IsDBNull(ordinal);
			else
				return GetValue(ordinal) is DBNull;
		}
		///<summary>
		///Represents the data type of the specified column.
		///</summary>
		///<param name="ordinal">The zero-based column ordinal.</param>
		///<returns>Gets the data type of the specified column.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getfieldtype.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getfieldtype.aspx</seealso>
		public override Type GetFieldType(int ordinal) {
			if (this.internalReader != null)
				return this.internalReader.GetFieldType(ordinal);
			if (this.schemaTable != null) {
				DataRow column = this.schemaTable.GetRow(ordinal);
				return (Type)column[SchemaTableView.DataType];
			} else {
				if (ordinal < 0 || ordinal > this.scriptSchema.Rows.Count)
					throw new IndexOutOfRangeException();
				// Script results have no DataType column, so FieldTypeResolver infers the type
				// from the schema row.
				DataRow column = this.scriptSchema.Rows[ordinal];
				// If this is from a script, we try to do our best to determine the type from the
				// column description
				return FieldTypeResolver.Resolve(column);
			}
		}
		///<summary>
		///Represents the data type name of the specified column.
		///</summary>
		///<param name="ordinal">The zero-based column ordinal.</param>
		///<returns>Gets the data type name of the specified column.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getdatatypename.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getdatatypename.aspx</seealso>
		public override string GetDataTypeName(int ordinal) {
			if (this.internalReader != null)
				return this.internalReader.GetDataTypeName(ordinal);
			// Returns the column's assembly-qualified .NET type name rather than a source-specific
			// type name, or null if no type is resolved.
			Type fieldType = GetFieldType(ordinal);
			if (fieldType != null)
				return fieldType.AssemblyQualifiedName;
			else
				return null;
		}
		/// <summary>
		/// Each typed getter throws when the column is DBNull, then coerces through Convert, e.g. a
		/// string "1" from GetValue becomes 1 in GetInt32.
		/// </summary>
		public override bool GetBoolean(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return Convert.ToBoolean(this.GetValue(ordinal));
		}
		public override byte GetByte(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return Convert.ToByte(this.GetValue(ordinal));
		}
		public override char GetChar(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return Convert.ToChar(this.GetValue(ordinal));
		}
		///<summary>
		///Returns the value of the specified column as a DateTime object.
		///</summary>
		///<param name="ordinal">The zero-based column ordinal.</param>
		///<returns>Returns the value of the specified column as a DateTime object.</returns>
		public override DateTime GetDateTime(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return Convert.ToDateTime(this.GetValue(ordinal));
		}
		public override decimal GetDecimal(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return Convert.ToDecimal(this.GetValue(ordinal));
		}
		public override double GetDouble(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return Convert.ToDouble(this.GetValue(ordinal));
		}
		public override float GetFloat(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return Convert.ToSingle(this.GetValue(ordinal));
		}
		public override Guid GetGuid(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			// Guid and string values are cast rather than converted, so a value of any other type
			// throws InvalidCastException.
			return (Guid)this.GetValue(ordinal);
		}
		public override Int16 GetInt16(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return Convert.ToInt16(this.GetValue(ordinal));
		}
		///<summary>
		///Represents the value of the specified column as a 32-bit signed integer.
		///</summary>
		///<param name="ordinal">The zero-based column ordinal.</param>
		///<returns>Gets the value of the specified column as a 32-bit signed integer.</returns>
		///<seealso
		///href="http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getint32.aspx">http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getint32.aspx</seealso>
		public override Int32 GetInt32(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return Convert.ToInt32(this.GetValue(ordinal));
		}
		public override Int64 GetInt64(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return Convert.ToInt64(this.GetValue(ordinal));
		}
		public override String GetString(int ordinal) {
			if (IsDBNull(ordinal))
				ThrowIfNull();
			return (string)this.GetValue(ordinal);
		}
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) {
			if (this.internalReader != null) {
				// We are wrapping a backing store - just pass it on
				return this.internalReader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
			}
			// Byte reads work only in wrapping mode.
			throw new NotSupportedException();
		}
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) {
			if (this.internalReader != null) {
				// We are wrapping a backing store - just pass it on
				return this.internalReader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
			}
			if (buffer == null) {
				throw new ArgumentNullException(MessageFormatter.Format("DataReader buffer is null."));
			}
			// A DBNull column throws through GetString; a null or empty string copies nothing and
			// returns 0.
			String value = this.GetString(ordinal);
			if (string.IsNullOrEmpty(value))
				return 0;
			int valueLeft = value.Length;
			// The count is the smallest of the characters left after dataOffset, the buffer space
			// after bufferOffset, and length. For example, "hello" with dataOffset 1, a 10-char
			// buffer, bufferOffset 0 and length 3 gives min(4, 10, 3) = 3 and copies "ell".
			int count = Math.Min(valueLeft - (int)dataOffset, buffer.Length - bufferOffset);
			count = Math.Min(count, length);
			// Copy the string to the char buffer
			for (int i = 0; i < count; i++)
				buffer[i + bufferOffset] = value[i + (int)dataOffset];
			return count;
		}
		// Throws an exception if the internal reader is not 'loaded'
		private void ValidateCanAccess() {
			// Each check maps to its own error: closed or unloaded reader, rows exhausted, and a
			// result set not yet positioned on a row.
			if (this.results == null)
				throw ErrorFactory.Get(MessageFormatter.DataReader);
			if (this.eofReached)
				throw ErrorFactory.Get(MessageFormatter.DataReaderNoRows);
			if (!this.results.HasValidState())
				throw ErrorFactory.Get(MessageFormatter.DataReaderReadMustBeCalled);
		}
		private int GetFieldCount() {
			if (this.internalReader != null) {
				// We are wrapping a backing store - just pass it on
				return this.internalReader.FieldCount;
			}
			// The count comes from whichever schema the current statement produced.
			if (this.schemaTable != null) {
				return this.schemaTable.Rows.Count;
			} else {
				return this.scriptSchema.Rows.Count;
			}
		}
		private int GetRecordsAffected() {
			if (this.internalReader != null) {
				// We are wrapping a backing store - just pass it on
				return this.internalReader.RecordsAffected;
			}
			return this.recordsAffected;
		}
		private int GetDepth() {
			if (this.internalReader != null) {
				// We are wrapping a backing store - just pass it on
				return this.internalReader.Depth;
			}
			// Statement mode reports depth 0 in every state.
			return 0;
		}
		private bool GetHasRows() {
			if (this.internalReader != null) {
				// We are wrapping a backing store
				throw new InvalidOperationException(MessageFormatter.Format("HasRows is not supported at this time."));
			}
			// This could have side effects because iterators may need to be
			// loaded to determine if they have any elements.
			return this.results.HasRows();
		}
		private bool GetIsClosed() {
			if (this.internalReader != null) {
				// We are wrapping a backing store - just pass it on
				return this.internalReader.IsClosed;
			}
			return this.results == null;
		}
		private void ThrowIfNull() {
			throw ErrorFactory.Get(MessageFormatter.ConvertNullToNotNullType);
		}
		private void CreateSchemaTable(StatementMetadata stmt) {
			try {
				// Stored procedure and script results get a schema table built from their column
				// descriptors; every other result supplies its own script schema table. Any
				// failure is rethrown as a schema-table error carrying only the original message.
				if (this.results is StoredProcedureResult || this.results is ScriptResult) {
					List<ColumnDescriptor> columns = this.results.GetSchema();
					this.schemaTable = SchemaMetadataReader.BuildTable(columns);
				} else {
					this.scriptSchema = this.results.GetScriptSchema();
					this.schemaTable = null; // we will use scriptSchema in its absence
				}
			} catch (Exception e) {
				throw ErrorFactory.Get(MessageFormatter.SchemaTable, e.Message);
			}
		}
		private int currentResultSet;
		private bool ProcessNextQuery() {
			// Advances before the bounds check, so once past the last statement every further call
			// returns false.
			currentResultSet++;
			if (this.currentResultSet >= queries.Length)
				return false;
			// A previous row-returning statement closes the running total, so counting restarts at
			// 0 for this result.
			if (foundQuery)
				this.recordsAffected = 0;
			Statement query = this.queries[this.currentResultSet];
			this.results = this.context.AddQuery(query);
			int recordsAffected = this.results.GetRecordsAffected();
			// A negative count marks a row-returning statement. For example, insert (2), update
			// (3), select (-1) gives 2, then 5, and the select keeps 5 because the total is
			// positive. A lone select sets the total to -1.
			foundQuery = recordsAffected < 0;
			if (foundQuery && this.recordsAffected <= 0)
				this.recordsAffected = recordsAffected;
			else if (!foundQuery)
				this.recordsAffected += recordsAffected;
			this.hasAtLeastOneRow = false;
			this.eofReached = false;
			CreateSchemaTable(query.GetSelectStatement());
			// Statements that return no rows are skipped by recursion. NextResult therefore lands
			// on the next row-returning statement, or returns false with results left on the last
			// statement run.
			if (!foundQuery)
				return ProcessNextQuery();
			else
				return true;
		}
	}
}
