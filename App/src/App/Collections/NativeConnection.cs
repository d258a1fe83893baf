/*
 * Wraps the NetWeaver RFC library through P/Invoke and keeps the one connection handle the
 * function calls run on. Open fills ConnectionHandle; FunctionDescription, Parameters and
 * CreateFunction prepare a call. The setters fill its fields and Invoke runs it over the handle.
 * The getters and the table cursor read the results, and DestroyFunction and Close release what
 * was made. Describe turns a type description into a TableParameter of columns, and AddSubTable
 * keeps such tables in a list addressed by index. Describe, Parameters and Open throw on failure;
 * most other wrappers hand the library's status and error detail back without throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace App.Collections
{
	// The calls of SAP's NetWeaver RFC library (sapnwrfc) that table parameters and SapConnection's
	// NetWeaver transport make, and the sub-tables found in their rows. The api and parameter names only name the call in errors.
	internal class NativeConnection
	{
		// The RFC connection handle.
		public IntPtr ConnectionHandle = IntPtr.Zero;

		// Sub-tables (nested tables and structures of rows), by index.
		private List<TableParameter> subTables = new List<TableParameter>();

		// An error with the library's error text.
		public DbException CreateError(int nCode, string sMessage, ref ErrorStructs.ErrorDetail tError)
		{
			// The detail is appended after one space: "Can't get a parameter." followed by the
			// library's text. A null or empty detail leaves the message as given; the ref detail
			// is only read.
			if ( tError.Message != null && tError.Message.Length > 0 )
				sMessage += " " + tError.Message;

			return new DbException(nCode, sMessage);
		}

		// Get a sub-table.
		public TableParameter GetSubTable(int nIndex)
		{
			// Indexes follow the order of AddSubTable calls, from 0 to GetSubTableCount() - 1; any
			// other index makes the list throw ArgumentOutOfRangeException.
			return this.subTables[nIndex];
		}

		// Get the sub-table count.
		public int GetSubTableCount()
		{
			return this.subTables.Count;
		}

		// Register a sub-table (or, bIsTable false, a structure: a table of one row) of a type.
		public void AddSubTable(string sName, int nLineLength, IntPtr pTypeDesc, bool bIsTable)
		{
			// Sub-tables are always described with Unicode offsets and lengths.
			TableParameter tTable = this.Describe(sName, pTypeDesc, true);

			tTable.SetLineLength(nLineLength);

			// Only a structure gets its one row here; a table is left with the rows TableParameter
			// starts with.
			if ( bIsTable == false )
				tTable.EnsureRowCount(1);

			this.subTables.Add(tTable);
		}

		// A table of a type, its fields as columns: at their Unicode offsets and lengths, or (bUnicode
		// false) at their offsets and lengths in characters, as a function's interface gives them.
		public TableParameter Describe(string sName, IntPtr pTypeDesc, bool bUnicode)
		{
			ErrorStructs.ErrorDetail tError = new ErrorStructs.ErrorDetail();
			TableParameter tTable = new TableParameter();
			uint nFieldCount = 0;

			tTable.SetTableName(sName);

			// Any status other than 0 is a failure and throws with the detail attached; a failing
			// field aborts the whole description, so no partial table is returned.
			if ( RfcGetFieldCount(pTypeDesc, out nFieldCount, ref tError) != 0 )
				throw this.CreateError(802, "Can't get the field count of " + sName + ".", ref tError);

			for ( uint i = 0; i < nFieldCount; ++i )
			{
				FieldDescription tField;

				if ( RfcGetFieldDescByIndex(pTypeDesc, i, out tField, ref tError) != 0 )
					throw this.CreateError(802, "Can't get a field of " + sName + ".", ref tError);

				// For a field with UcOffset 20, UcLength 8, NucOffset 10 and NucLength 4, bUnicode
				// true adds the column at offset 20 with length 8, false at offset 10 with length
				// 4. Decimals and the library's type code pass through, cast to int.
				tTable.AddColumnDefinition(tField.Name, (int)(bUnicode ? tField.UcOffset : tField.NucOffset), (int)(bUnicode ? tField.UcLength : tField.NucLength), (int)tField.Decimals, tField.Type, "");
			}

			return tTable;
		}

		//--------------------------------------------------------------------------------
		//
		// The connection and the calls of function modules.
		//
		//--------------------------------------------------------------------------------

		// Open the connection with the RFC parameters (ASHOST, SYSNR, USER, ...); its handle is kept in ConnectionHandle.
		public void Open(KeyValueMap<string, string> tParameters)
		{
			ErrorStructs.ErrorDetail tError = new ErrorStructs.ErrorDetail();
			// One slot per entry; ConnectionParameter is a struct, so the loop writes the fields
			// of each array element in place, and i advances only after Value is set.
			ConnectionParameter[] vParameters = new ConnectionParameter[tParameters.Count];
			int i = 0;

			foreach ( KeyValuePair<string, string> tParameter in tParameters )
			{
				vParameters[i].Name = tParameter.Key;
				vParameters[i++].Value = tParameter.Value;
			}

			// The array length is the count given, so the library reads every entry, in the map's
			// enumeration order.
			this.ConnectionHandle = RfcOpenConnection(vParameters, (uint)vParameters.Length, ref tError);

			// A zero handle is the only failure sign checked; the library's message goes into an
			// OperationException, not a DbException.
			if ( this.ConnectionHandle == IntPtr.Zero )
				throw new MelmeTro.OperationException("Connection", tError.Message);
		}

		// Close the connection.
		public void Close()
		{
			ErrorStructs.ErrorDetail tError = new ErrorStructs.ErrorDetail();

			// The close status is not examined, and the handle is zeroed in any case, so a second
			// Close makes no library call.
			if ( this.ConnectionHandle != IntPtr.Zero )
				RfcCloseConnection(this.ConnectionHandle, ref tError);

			this.ConnectionHandle = IntPtr.Zero;
		}

		// The description of a function module.
		public IntPtr FunctionDescription(string sName, ref ErrorStructs.ErrorDetail tError)
		{
			// The pointer and the error detail are handed back as the library returns them, for
			// the caller to check.
			return RfcGetFunctionDesc(this.ConnectionHandle, sName, ref tError);
		}

		// The parameters of a function module's description.
		public List<ParameterDescription> Parameters(IntPtr pFunctionDesc)
		{
			ErrorStructs.ErrorDetail tError = new ErrorStructs.ErrorDetail();
			List<ParameterDescription> tParameters = new List<ParameterDescription>();
			uint nCount = 0;

			// As in Describe, a non-zero status throws; the list keeps the library's parameter
			// index order.
			if ( RfcGetParameterCount(pFunctionDesc, out nCount, ref tError) != 0 )
				throw this.CreateError(802, "Can't get the parameter count.", ref tError);

			for ( uint i = 0; i < nCount; ++i )
			{
				ParameterDescription tParameter;

				if ( RfcGetParameterDescByIndex(pFunctionDesc, i, out tParameter, ref tError) != 0 )
					throw this.CreateError(802, "Can't get a parameter.", ref tError);

				tParameters.Add(tParameter);
			}

			return tParameters;
		}

		/// <summary>
		/// Makes the container for one invocation of the described module, the pContainer its
		/// parameters are set on and read from; DestroyFunction releases it.
		/// </summary>
		public IntPtr CreateFunction(IntPtr pFunctionDesc, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcCreateFunction(pFunctionDesc, ref tError);
		}

		public void DestroyFunction(IntPtr pFunction)
		{
			// A local error detail is used and the status is not returned.
			ErrorStructs.ErrorDetail tError = new ErrorStructs.ErrorDetail();

			RfcDestroyFunction(pFunction, ref tError);
		}

		// Run a function module: ReturnStatus 5 is an ABAP exception, its key in the error's Key.
		public CallContext.ReturnStatus Invoke(IntPtr pFunction, ref ErrorStructs.ErrorDetail tError)
		{
			// The status is returned, not thrown, with the detail left in tError.
			return RfcInvoke(this.ConnectionHandle, pFunction, ref tError);
		}

				/// <summary>
				/// These accessors pass only the container, field name and handles to the library;
				/// the name strings go no further. Each ref handle receives the library's out
				/// value, replacing what it held.
				/// </summary>
				public CallContext.ReturnStatus GetTable(string sApiName, string sParamName, string sTypeName, IntPtr pContainer, string sName, ref IntPtr pTable, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcGetTable(pContainer, sName, out pTable, ref tError);
		}

		public CallContext.ReturnStatus GetStructure(string sApiName, string sParamName, string sTypeName, IntPtr pContainer, string sName, ref IntPtr pStruct, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcGetStructure(pContainer, sName, out pStruct, ref tError);
		}

		public IntPtr GetTypeDesc(string sApiName, IntPtr pConnection, string sTypeName, ref ErrorStructs.ErrorDetail tError)
		{
			// Takes the connection handle as an argument instead of reading ConnectionHandle.
			return RfcGetTypeDesc(pConnection, sTypeName, ref tError);
		}

		public IntPtr CreateTable(IntPtr pTypeDesc, ref ErrorStructs.ErrorDetail tError)
		{
			// CreateTable and CreateStructure make a new, empty data container of the given type
			// description.
			return RfcCreateTable(pTypeDesc, ref tError);
		}

		public IntPtr CreateStructure(IntPtr pTypeDesc, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcCreateStructure(pTypeDesc, ref tError);
		}

		public CallContext.ReturnStatus SetTable(string sApiName, string sParamName, string sTypeName, IntPtr pContainer, string sName, IntPtr pTable, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcSetTable(pContainer, sName, pTable, ref tError);
		}

		public CallContext.ReturnStatus SetStructure(string sApiName, string sParamName, string sTypeName, IntPtr pContainer, string sName, IntPtr pStruct, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcSetStructure(pContainer, sName, pStruct, ref tError);
		}

		public CallContext.ReturnStatus DeleteAllRows(string sApiName, string sTableName, IntPtr pTable, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcDeleteAllRows(pTable, ref tError);
		}

		public IntPtr AppendNewRow(string sApiName, string sTableName, IntPtr pTable, ref ErrorStructs.ErrorDetail tError)
		{
			// Returns the handle of the appended row, which the field setters take as their
			// container.
			return RfcAppendNewRow(pTable, ref tError);
		}

		public CallContext.ReturnStatus GetRowCount(string sApiName, string sTableName, IntPtr pTable, ref uint nRowCount, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcGetRowCount(pTable, out nRowCount, ref tError);
		}

		public CallContext.ReturnStatus MoveToFirstRow(string sApiName, string sTableName, IntPtr pTable, ref ErrorStructs.ErrorDetail tError)
		{
			// MoveToFirstRow, GetCurrentRow and MoveToNextRow walk a table's cursor: GetCurrentRow
			// returns the row the last move reached, and the caller reads each move's status.
			return RfcMoveToFirstRow(pTable, ref tError);
		}

		public IntPtr GetCurrentRow(IntPtr pTable, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcGetCurrentRow(pTable, ref tError);
		}

		public CallContext.ReturnStatus MoveToNextRow(IntPtr pTable, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcMoveToNextRow(pTable, ref tError);
		}

		public IntPtr DescribeType(string sApiName, string sParamName, IntPtr pContainer, ref ErrorStructs.ErrorDetail tError)
		{
			// Returns the type description of a container, the input Describe and GetTypeLength
			// take.
			return RfcDescribeType(pContainer, ref tError);
		}

		public CallContext.ReturnStatus GetTypeLength(string sApiName, string sParamName, IntPtr pTypeDesc, ref uint nNucLength, ref uint nUcLength, ref ErrorStructs.ErrorDetail tError)
		{
			// Returns both lengths at once, the same pair Describe chooses between by bUnicode.
			return RfcGetTypeLength(pTypeDesc, out nNucLength, out nUcLength, ref tError);
		}

		// Field setters.

		public CallContext.ReturnStatus SetInt2(string sApiName, string sParamName, IntPtr pContainer, string sName, short nValue, ref ErrorStructs.ErrorDetail tError)
		{
			// Each setter writes the field named sName in a function, structure or row container
			// and returns the library status.
			return RfcSetInt2(pContainer, sName, nValue, ref tError);
		}

		public CallContext.ReturnStatus SetInt1(string sApiName, string sParamName, IntPtr pContainer, string sName, byte nValue, ref ErrorStructs.ErrorDetail tError)
		{
			// INT1 values travel as an unsigned byte, 0 to 255.
			return RfcSetInt1(pContainer, sName, nValue, ref tError);
		}

		public CallContext.ReturnStatus SetInt(string sApiName, string sParamName, IntPtr pContainer, string sName, int nValue, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcSetInt(pContainer, sName, nValue, ref tError);
		}

		public CallContext.ReturnStatus SetFloat(string sApiName, string sParamName, IntPtr pContainer, string sName, double dValue, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcSetFloat(pContainer, sName, dValue, ref tError);
		}

		public CallContext.ReturnStatus SetDecF16(string sApiName, string sParamName, IntPtr pContainer, string sName, byte[] vValue, ref ErrorStructs.ErrorDetail tError)
		{
			// Only the first 8 bytes of vValue are read, as a long in the machine's byte order;
			// fewer than 8 bytes make BitConverter throw ArgumentException before the library is
			// called.
			return RfcSetDecF16(pContainer, sName, BitConverter.ToInt64(vValue, 0), ref tError);
		}

		public CallContext.ReturnStatus SetDecF34(string sApiName, string sParamName, IntPtr pContainer, string sName, byte[] vValue, ref ErrorStructs.ErrorDetail tError)
		{
			DecF34 tValue = new DecF34();
			// Bytes 0 to 7 become Low and 8 to 15 High, each in machine byte order, matching
			// DecF34's field order; vValue needs 16 bytes.
			tValue.Low = BitConverter.ToInt64(vValue, 0);
			tValue.High = BitConverter.ToInt64(vValue, 8);

			return RfcSetDecF34(pContainer, sName, tValue, ref tError);
		}

		public CallContext.ReturnStatus SetChars(string sApiName, string sParamName, IntPtr pContainer, string sName, char[] cValue, uint nLength, ref ErrorStructs.ErrorDetail tError)
		{
			// nLength says how many characters of cValue the library takes.
			return RfcSetChars(pContainer, sName, cValue, nLength, ref tError);
		}

		public CallContext.ReturnStatus SetBytes(string sApiName, string sParamName, IntPtr pContainer, string sName, byte[] vValue, uint nLength, ref ErrorStructs.ErrorDetail tError)
		{
			// As SetChars, for bytes: nLength says how many bytes of vValue are taken.
			return RfcSetBytes(pContainer, sName, vValue, nLength, ref tError);
		}

		// Field getters.

		public CallContext.ReturnStatus GetInt2(string sApiName, string sParamName, IntPtr pContainer, string sName, ref short nValue, ref ErrorStructs.ErrorDetail tError)
		{
			// Each getter reads one field into its ref argument, which is always assigned from the
			// native out value; the status is returned for the caller to check.
			return RfcGetInt2(pContainer, sName, out nValue, ref tError);
		}

		public CallContext.ReturnStatus GetInt1(string sApiName, string sParamName, IntPtr pContainer, string sName, ref byte nValue, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcGetInt1(pContainer, sName, out nValue, ref tError);
		}

		public CallContext.ReturnStatus GetInt(string sApiName, string sParamName, IntPtr pContainer, string sName, ref int nValue, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcGetInt(pContainer, sName, out nValue, ref tError);
		}

		public CallContext.ReturnStatus GetFloat(string sApiName, string sParamName, IntPtr pContainer, string sName, ref double dValue, ref ErrorStructs.ErrorDetail tError)
		{
			return RfcGetFloat(pContainer, sName, out dValue, ref tError);
		}

		public CallContext.ReturnStatus GetDecF16(string sApiName, string sParamName, IntPtr pContainer, string sName, byte[] vValue, ref ErrorStructs.ErrorDetail tError)
		{
			long nValue;
			CallContext.ReturnStatus sqlRet = RfcGetDecF16(pContainer, sName, out nValue, ref tError);

			// The long goes back as 8 bytes in machine byte order into vValue[0..7], the layout
			// SetDecF16 reads, so vValue must hold at least 8 bytes.
			Array.Copy(BitConverter.GetBytes(nValue), vValue, 8);

			return sqlRet;
		}

		public CallContext.ReturnStatus GetDecF34(string sApiName, string sParamName, IntPtr pContainer, string sName, byte[] vValue, ref ErrorStructs.ErrorDetail tError)
		{
			DecF34 tValue;
			CallContext.ReturnStatus sqlRet = RfcGetDecF34(pContainer, sName, out tValue, ref tError);

			// Low fills bytes 0 to 7 and High bytes 8 to 15, mirroring SetDecF34; vValue must hold
			// 16 bytes.
			Array.Copy(BitConverter.GetBytes(tValue.Low), 0, vValue, 0, 8);
			Array.Copy(BitConverter.GetBytes(tValue.High), 0, vValue, 8, 8);

			return sqlRet;
		}

		// The library writes the text into sBuffer itself (the string is pinned, not copied).
		public CallContext.ReturnStatus GetString(string sApiName, string sParamName, IntPtr pContainer, string sName, string sBuffer, uint nBufferLength, ref uint nLength, ref ErrorStructs.ErrorDetail tError)
		{
			// nBufferLength is the buffer's size in characters, and nLength receives the length of
			// the value.
			return RfcGetString(pContainer, sName, sBuffer, nBufferLength, out nLength, ref tError);
		}

		public CallContext.ReturnStatus GetXString(string sApiName, string sParamName, IntPtr pContainer, string sName, byte[] vBuffer, uint nBufferLength, ref uint nLength, ref ErrorStructs.ErrorDetail tError)
		{
			// As GetString, for raw bytes: the library writes into vBuffer up to nBufferLength and
			// reports the value's length in nLength.
			return RfcGetXString(pContainer, sName, vBuffer, nBufferLength, out nLength, ref tError);
		}

		//--------------------------------------------------------------------------------
		//
		// The library.
		//
		//--------------------------------------------------------------------------------

		private const string Library = "sapnwrfc";

		// RFC_DECF34.
		[StructLayout(LayoutKind.Sequential)]
		private struct DecF34
		{
			/// <summary>
			/// Low comes first in memory, so the struct is the value's 16 bytes in order.
			/// </summary>
			public long Low;
			public long High;
		}

		// RFC_FIELD_DESC.
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct FieldDescription
		{
			/// <summary>
			/// The fields keep the native struct's order through the sequential layout. ByValTStr
			/// with SizeConst 31 makes Name an inline array of 31 UTF-16 characters, the terminator
			/// included, so names hold at most 30.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
			public string Name;
			public int Type;
			public uint NucLength;
			public uint NucOffset;
			public uint UcLength;
			public uint UcOffset;
			public uint Decimals;
			/// <summary>
			/// TypeDescHandle belongs to a nested structure or table field and is not read by
			/// Describe.
			/// </summary>
			public IntPtr TypeDescHandle;
			public IntPtr ExtendedDescription;
		}

		// RFC_PARAMETER_DESC. Direction: 1 import, 2 export, 3 changing, 7 tables.
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct ParameterDescription
		{
			/// <summary>
			/// Same inline-name layout as FieldDescription; DefaultValue has 31 and ParameterText
			/// 80 inline characters, terminator included.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
			public string Name;
			public int Type;
			public int Direction;
			public uint NucLength;
			public uint UcLength;
			public uint Decimals;
			public IntPtr TypeDescHandle;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
			public string DefaultValue;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string ParameterText;
			/// <summary>
			/// Optional is a one-byte flag, kept as a byte rather than a bool.
			/// </summary>
			public byte Optional;
			public IntPtr ExtendedDescription;
		}

		// RFC_CONNECTION_PARAMETER.
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct ConnectionParameter
		{
			/// <summary>
			/// Both strings are marshalled as pointers to UTF-16 text because of CharSet.Unicode;
			/// RfcOpenConnection takes the whole array with its count.
			/// </summary>
			public string Name;
			public string Value;
		}

		/// <summary>
		/// Every import uses CharSet.Unicode, so string arguments reach the library as UTF-16.
		/// Functions returning IntPtr signal failure by a zero handle with tError filled; the
		/// others signal it by their status.
		/// </summary>
		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern IntPtr RfcOpenConnection(ConnectionParameter[] vParameters, uint nCount, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcCloseConnection(IntPtr pConnection, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern IntPtr RfcGetFunctionDesc(IntPtr pConnection, string sName, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetParameterCount(IntPtr pFunctionDesc, out uint nCount, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetParameterDescByIndex(IntPtr pFunctionDesc, uint nIndex, out ParameterDescription tParameter, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern IntPtr RfcCreateFunction(IntPtr pFunctionDesc, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcDestroyFunction(IntPtr pFunction, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcInvoke(IntPtr pConnection, IntPtr pFunction, ref ErrorStructs.ErrorDetail tError);

		/// <summary>
		/// Handles come back through out parameters, which the wrappers expose as ref.
		/// </summary>
		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetTable(IntPtr pContainer, string sName, out IntPtr pTable, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetStructure(IntPtr pContainer, string sName, out IntPtr pStruct, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern IntPtr RfcGetTypeDesc(IntPtr pConnection, string sTypeName, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern IntPtr RfcCreateTable(IntPtr pTypeDesc, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern IntPtr RfcCreateStructure(IntPtr pTypeDesc, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcSetTable(IntPtr pContainer, string sName, IntPtr pTable, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcSetStructure(IntPtr pContainer, string sName, IntPtr pStruct, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcDeleteAllRows(IntPtr pTable, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern IntPtr RfcAppendNewRow(IntPtr pTable, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetRowCount(IntPtr pTable, out uint nRowCount, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcMoveToFirstRow(IntPtr pTable, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern IntPtr RfcGetCurrentRow(IntPtr pTable, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcMoveToNextRow(IntPtr pTable, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern IntPtr RfcDescribeType(IntPtr pContainer, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetTypeLength(IntPtr pTypeDesc, out uint nNucLength, out uint nUcLength, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetFieldCount(IntPtr pTypeDesc, out uint nCount, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetFieldDescByIndex(IntPtr pTypeDesc, uint nIndex, out FieldDescription tField, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcSetInt2(IntPtr pContainer, string sName, short nValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcSetInt1(IntPtr pContainer, string sName, byte nValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcSetInt(IntPtr pContainer, string sName, int nValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcSetFloat(IntPtr pContainer, string sName, double dValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcSetDecF16(IntPtr pContainer, string sName, long nValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcSetDecF34(IntPtr pContainer, string sName, DecF34 tValue, ref ErrorStructs.ErrorDetail tError);

		/// <summary>
		/// The char and byte arrays go in as buffers of which the library reads nLength elements.
		/// </summary>
		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcSetChars(IntPtr pContainer, string sName, char[] cValue, uint nLength, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcSetBytes(IntPtr pContainer, string sName, byte[] vValue, uint nLength, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetInt2(IntPtr pContainer, string sName, out short nValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetInt1(IntPtr pContainer, string sName, out byte nValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetInt(IntPtr pContainer, string sName, out int nValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetFloat(IntPtr pContainer, string sName, out double dValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetDecF16(IntPtr pContainer, string sName, out long nValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetDecF34(IntPtr pContainer, string sName, out DecF34 tValue, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetString(IntPtr pContainer, string sName, string sBuffer, uint nBufferLength, out uint nLength, ref ErrorStructs.ErrorDetail tError);

		[DllImport(Library, CharSet = CharSet.Unicode)]
		private static extern CallContext.ReturnStatus RfcGetXString(IntPtr pContainer, string sName, byte[] vBuffer, uint nBufferLength, out uint nLength, ref ErrorStructs.ErrorDetail tError);
	}
}
