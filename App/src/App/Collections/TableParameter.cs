using System;

namespace App.Collections
{
	// Internal table object
	
    sealed internal class TableParameter : ParameterBase
	{
        //--------------------------------------------------------------------------------
		// 
		// Initalize.
		// 
        //--------------------------------------------------------------------------------
       
		// Default constructor.
		public TableParameter()
		{
			this.Reset();
		}

		// Translate a type character to the column type code.
		public static int ToTypeCode(char cType)
		{
			// An unknown type character gives -1.
			int nType = -1;

			switch ( cType )
			{
				case 'C':
					nType = TypeChar;
					break;

				case 'D':
					nType = TypeDate;
					break;

				case 'P':
					nType = TypePacked;
					break;

				case 'T':
					nType = TypeTime;
					break;

				case 'X':
					nType = TypeByte;
					break;

				case 'h':
					nType = TypeTable;
					break;

				case 'N':
					nType = TypeNumChar;
					break;

				case 'F':
					nType = TypeFloat;
					break;

				case 'I':
					nType = TypeInt4;
					break;

				case 's':
					nType = TypeInt2;
					break;

				case 'b':
					nType = TypeInt1;
					break;

				// Both 'u' and 'v' map to a structure.
				case 'u':
				case 'v':
					nType = TypeStructure;
					break;

				case 'g':
					nType = TypeString;
					break;

				case 'y':
					nType = TypeXString;
					break;

				default:
					nType = -1;
					break;
			}

			return nType;
		}
        
        //--------------------------------------------------------------------------------
		// 
		// Table operator functions.
		// 
        //--------------------------------------------------------------------------------

		// Reset.
		public int Reset()
		{
			this.lineLength = 0;
			this.rows.Clear();
			this.columnNames.Clear();
			this.columnOffsets.Clear();
			this.columnLengths.Clear();
			this.columnTypes.Clear();
			this.columnPrecisions.Clear();
			this.columnTableNames.Clear();
			this.precision = 0;
			this.centerPadding = false;
			this.bufferedRows.Clear();
			this.tableName = "";
			this.typeName = "";

			return 0;
		}

		// Set buffered row mode.
		public int SetBufferedMode(bool bIsBuffered)
		{
			this.isBuffered = bIsBuffered;

			return 0;
		}

		// Set table line length.
		public int SetLineLength(int nLineLength)
		{
			// Zero is allowed, and a line length of zero adds no trailing padding in GetRowData.
			if ( nLineLength < 0 )
				throw (new DbException(-1, "Invalid table line length."));

			this.lineLength = nLineLength;

			return 0;
		}

		// Set the table name.
		public int SetTableName(string TableName)
		{
			this.tableName = TableName;

			return 0;
		}

		// Get the table line length.
		public int GetLineLength()
		{
			return this.lineLength;
		}

		// Get the table name.
		public string GetTableName()
		{
			return this.tableName;
		}

		// Get the table type name.
		public string GetTypeName()
		{
			return this.typeName;
		}

		// Set the table type name.
		public int SetTypeName(string TableTypeName)
		{
			this.typeName = TableTypeName;

			return 0;
		}

		// Get the table handler.
		public IntPtr GetTableHandle()
		{
			return this.pTableHandle;
		}

		// Set the table handler.
		public int SetTableHandle(IntPtr TableHandle)
		{
			this.pTableHandle = TableHandle;

			return 0;
		}

		// Preset table column information.
		public int AddColumn(string ColumnName, int nColumnLength, int Scale, char Type)
		{
			// Plain columns have precision 0 and no internal table name.
			return this.AddColumnWithType(ColumnName, nColumnLength, Scale, 0, Type, "");
		}

		// Preset table column information.
		public int AddColumnWithType(string ColumnName, int nColumnLength, int Scale, int nPrecision, char Type, string IntTableName)
		{
			return this.AddColumnDefinition(ColumnName, nColumnLength, Scale, nPrecision, ToTypeCode(Type), IntTableName);
		}

		// Preset table column information.
		public int AddColumnDefinition(string ColumnName, int nColumnLength, int Scale, int nPrecision, int Type, string IntTableName)
		{
			int iRet = 0;

			// All column lists are appended together, so index n refers to the same column in each
			// list.
			this.columnNames.AddText(ColumnName);
			this.columnOffsets.AddNumber(nColumnLength);
			this.columnLengths.AddNumber(Scale);
			this.columnTypes.AddNumber(Type);
			this.columnPrecisions.AddNumber(nPrecision);
			this.columnTableNames.AddText(IntTableName);

			return iRet;
		}

		// Get column name.
		public string GetColumnName(int nIndex)
		{
			return this.columnNames.GetText(nIndex);
		}

		// Get column offset.
		public int GetColumnOffset(int nIndex)
		{
			return this.columnOffsets.GetNumber(nIndex);
		}

		// Get column length.
		public int GetColumnLength(int nIndex)
		{
			return this.columnLengths.GetNumber(nIndex);
		}

		// Get column type.
		public int GetColumnTypeCode(int nIndex)
		{
			return this.columnTypes.GetNumber(nIndex);
		}

		// Get column precision.
		public int GetColumnPrecision(int nIndex)
		{
			return this.columnPrecisions.GetNumber(nIndex);
		}

		// Get second level table name.
		public string GetColumnTableName(int nIndex)
		{
			return this.columnTableNames.GetText(nIndex);
		}

		// Get the length of the second level table name.
		public int GetColumnTableNameLength(int nIndex)
		{
			return this.columnTableNames.GetTextLength(nIndex);
		}

		// Get the column count.
		public int GetColumnCount()
		{
			return this.columnNames.GetCount();
		}

		// Start a new row.
		public int AddRow()
		{
			int iRet = 0;

			// In buffered mode a row is just an empty byte buffer, and no column cells are
			// created.
			if ( this.isBuffered == true )
			{
				this.bufferedRows.Add(new ByteBuffer());

				return iRet;
			}

			// Add row data.
			TableRow Row = new TableRow();
			Row.SetCenterPadding(this.centerPadding);
			Row.SetPrecision(this.precision);

			// Each new row gets one cell for every defined column, so columns must be added before
			// rows.
			for ( int nColIndex = 0; nColIndex < this.GetColumnCount(); ++nColIndex )
			{
				Row.AddCell(this.GetColumnName(nColIndex), this.GetColumnLength(nColIndex), this.GetColumnTypeCode(nColIndex), this.GetColumnPrecision(nColIndex), this.GetColumnOffset(nColIndex));
			}

			this.rows.AddItem(Row);

			return iRet;
		}
		
		// Set row data for parameter from input row buffer.
		public int ReadRows(byte[] vBuffer, CallContext tSqlLibrary)
		{
			return this.ReadRowsInternal(vBuffer, tSqlLibrary, true);
		}

		// Set row data for parameter from input row buffer.
		public int ReadRowsInternal(byte[] vBuffer, CallContext tSqlLibrary, bool bIncomplete)
		{
			int iRet = 0;

			// Start new row.
			this.AddRow();

			// Set data.
			this.SetRowData(this.GetRowCount() - 1, vBuffer, tSqlLibrary, bIncomplete);

			return iRet;
		}

		// Get rows count in this table.
		internal int GetRowCount()
		{
			int Count = 0;

			if ( this.isBuffered == true )
			{
				Count = this.bufferedRows.GetCount();
			}
			else
			{
				Count = this.rows.GetCount();
			}

			return Count;
		}

		// Set row count of this table.
		internal int EnsureRowCount(int RowCount)
		{
			int iRet = 0;

			if ( this.isBuffered == false )
			{
				// Shrinks the row list to RowCount, or appends rows until it reaches RowCount. The
				// list that changes is the one matching the current mode.
				if ( RowCount <= this.rows.GetCount() )
				{
					this.rows.Truncate(RowCount);
				}
				else
				{
					while ( this.rows.GetCount() < RowCount )
					{
						this.AddRow();
					}
				}
			}
			else
			{
				if ( RowCount <= this.bufferedRows.GetCount() )
				{
					this.bufferedRows.Truncate(RowCount);
				}
				else
				{
					while ( this.bufferedRows.GetCount() < RowCount )
					{
						this.AddRow();
					}
				}
			}

			return iRet;
		}

		// Set precision.
		internal int SetPrecision(int RowLine)
		{
			this.precision = RowLine;

			return 0;
		}

		// Set center padding mode.
		internal int SetCenterPadding(bool bMode)
		{
			this.centerPadding = bMode;

			return 0;
		}

		// Check row index.
		internal int ValidateRowIndex(int RowIndex)
		{
			// Valid indices run from 0 to GetRowCount() - 1 in the current mode.
			if ( RowIndex < 0 || RowIndex >= this.GetRowCount() )
				throw new DbException(432, "Invalid Row Index.");

			return 0;
		}

		// Set row data from input row buffer.
		public int SetRowData(int nRowIndex, byte[] vBuffer, CallContext tSqlLibrary, bool bIncomplete)
		{
			int iRet = 0;
			
			if ( this.isBuffered == true )
			{
				iRet = this.SetBufferedRowData(nRowIndex, vBuffer);
			}
			else
			{
				// Static buffer.
				Utf8Buffer bufTemp = new Utf8Buffer();
	
				// Move to row insert position.
				this.ValidateRowIndex(nRowIndex);

				// Set buffer.
				bufTemp.SetBytes(vBuffer);

				// Begin row.
				TableRow Row = (TableRow)this.rows.GetItem(nRowIndex);

				// An empty input buffer resets the row and leaves its columns unset.
				if ( bufTemp.GetLength() == 0 )
				{
					Row.ClearValues();

					return 0;
				}

				Row.ClearCells();

				// A non-empty buffer cannot be split without column definitions, so this throws.
				if ( this.GetColumnCount() == 0 )
					throw (new DbException(508, "Internal error: Missing column information."));

				// Get buffer for every columns.
				for ( int nColIndex = 0; nColIndex < this.GetColumnCount(); ++nColIndex )
				{
					// Static buffer.
					Utf8Buffer bufCol = new Utf8Buffer();

					// Get column cell value from row total buffer.
					int nBegin = this.GetColumnOffset(nColIndex);
					int nLen = this.GetColumnLength(nColIndex);

					// Get column total buffer.
					if ( bufTemp.GetLength() >= nBegin + nLen )
					{
						bufCol.SetBytes(bufTemp.GetBytesFrom(nBegin), nLen);
					}
					else
					{
						if ( bufTemp.GetLength() > nBegin )
						{
							bufCol.SetBytes(bufTemp.GetBytesFrom(nBegin), bufTemp.GetLength() - nBegin);
						}
						else
						{
							bufCol.Clear();
						}
					}

					// Set into row.
					Row.AddCellFromLine(this.GetColumnName(nColIndex), nLen, this.GetColumnTypeCode(nColIndex), this.GetColumnPrecision(nColIndex), this.GetColumnOffset(nColIndex), bufCol.GetBytes(), tSqlLibrary, bIncomplete);
				}

				iRet = 0;
			}

			return iRet;
		}

		// Get row data line buffer.
		public int AppendRowTo(int nRowIndex, TextBuilder strText, CallContext tSqlLibrary)
		{
			return strText.AppendUtf8(this.GetRowData(nRowIndex, tSqlLibrary));
		}

		// Get row data from record.
		public byte[] GetRowData(int nRowIndex, CallContext tSqlLibrary)
		{
			if ( this.isBuffered == true )
			{
				return (this.GetBufferedRowData(nRowIndex));
			}

			// Static buffer.
			ByteBuffer bufRow = new ByteBuffer();

			// Move to row insert position.
			this.ValidateRowIndex(nRowIndex);

			// Get row buffer for columns
			TableRow Row = (TableRow)this.rows.GetItem(nRowIndex);

			if ( Row == null )
				throw (new DbException(508, "Error indexing row in GetRowData."));

			// Static buffer.
			Utf8Buffer bufTemp = new Utf8Buffer();

			// Set row buffer.
			for ( int nColIndex = 0; nColIndex < this.GetColumnCount(); ++nColIndex )
			{
				// Get column
				TableColumn Col = (TableColumn)Row.GetCells().GetItem(nColIndex);

				if ( Col == null )
					throw (new DbException(508, "Error building row from column data."));

				// Set column value.
				bufTemp.SetBytes(Col.data);

				// Pad the row buffer up to the column offset.
				while ( bufRow.GetLength() < Col.GetOffset() )
				{
					bufRow.AppendByte(0);
				}

				// Set column data.
				switch ( this.GetColumnTypeCode(nColIndex) )
				{
					case TypeInt4:		// 4 byte int
						bufRow.AppendBytes(ValueConverter.EncodeInt4(bufTemp.GetNumber(), this.precision, this.centerPadding));

						break;

					case TypeInt2:		// 2 byte int
						bufRow.AppendBytes(ValueConverter.EncodeInt2((short)bufTemp.GetNumber(), this.precision, this.centerPadding));

						break;

					case TypeInt1:		// 1 byte int
						byte[] vInt1 = new byte[1];
						vInt1[0] = (byte)(bufTemp.GetNumber());

						bufRow.AppendBytes(vInt1);

						break;

					case TypeFloat:		// float
						double dFloat = 0.0;
						
						try
						{
							// Text that does not parse as a number is written as 0.0.
							dFloat = double.Parse(bufTemp.GetText());
						}
						catch (System.Exception)
						{
						}

						bufRow.AppendBytes(ValueConverter.EncodeFloat(dFloat));

						break;

					case TypeDate:		// date
					case TypeTime:		// time
						// Convert in center padding mode.
						if ( this.centerPadding == true )
						{
							bufTemp.SetText(NumberFormatter.ToText(bufTemp.GetBytes()));
							bufTemp.SetBytes(ValueConverter.EncodeText(bufTemp.GetText(), true));
						}

						// Trim buffer length if it is too long.
						if ( bufTemp.GetLength() > this.GetColumnLength(nColIndex) )
						{
							bufTemp.Truncate(this.GetColumnLength(nColIndex));
						}

						// Padded with zeros.
						while ( bufTemp.GetLength() < this.GetColumnLength(nColIndex) )
						{
							bufTemp.AppendBytes(ValueConverter.EncodeText("0", this.centerPadding));
						}

						bufRow.AppendBytes(bufTemp.GetBytes());

						break;
				
					case TypeNumChar:		// Num char
						// Convert in center padding mode.
						if ( this.centerPadding == true )
						{
							bufTemp.SetText(NumberFormatter.ToText(bufTemp.GetBytes()));
							bufTemp.SetBytes(ValueConverter.EncodeText(bufTemp.GetText(), true));
						}

						// Check data length.
						if ( bufTemp.GetLength() > this.GetColumnLength(nColIndex) )
						{
							// Trim if it is too longer.
							bufTemp.Truncate(this.GetColumnLength(nColIndex));
						}

						// Align to right.
						if ( bufTemp.GetLength() < this.GetColumnLength(nColIndex) )
						{
							// Numeric text is right-aligned. Without center padding, the gap is
							// filled with '0'. With center padding, half the gap is filled, for
							// example length 10 and text length 4 gives 3 padded zeros.
							TextBuilder strAlign = new TextBuilder();

							if ( this.centerPadding == false )
							{
								strAlign.AppendRepeated(this.GetColumnLength(nColIndex) - bufTemp.GetLength(), '0');
							}
							else
							{
								int nAlignBlankCount = (this.GetColumnLength(nColIndex) - bufTemp.GetLength()) / 2;

								for ( int i = 0; i < nAlignBlankCount; ++i )
								{
									strAlign.AppendUtf8(ValueConverter.EncodeText("0", true));
								}
							}

							strAlign.Append(bufTemp.GetText());

							bufTemp.SetText(strAlign);
						}
									
						bufRow.AppendBytes(bufTemp.GetBytes());

						break;

					case TypeChar:		// char
					case TypeXml:		// xml data
					case TypeString:	// string
						// Convert in center padding mode.
						if ( this.centerPadding == true )
						{
							bufTemp.SetText(NumberFormatter.ToText(bufTemp.GetBytes()));
							bufTemp.SetBytes(ValueConverter.EncodeText(bufTemp.GetText(), true));
						}

						// Check data length.
						if ( bufTemp.GetLength() > this.GetColumnLength(nColIndex) )
						{
							// Trim if it is too longer.
							bufTemp.Truncate(this.GetColumnLength(nColIndex));
						}

						// Paded by space
						while ( bufTemp.GetLength() < this.GetColumnLength(nColIndex) )
						{
							bufTemp.AppendBytes(ValueConverter.EncodeText(" ", this.centerPadding));
						}

						bufRow.AppendBytes(bufTemp.GetBytes());
						
						break;

					case TypePacked:		// Packed num.
						// Set '0' if it is empty.
						if ( bufTemp.GetLength() == 0 )
							(bufTemp).SetText("0");
						
						// Convert in center padding mode.
						if ( this.centerPadding == true )
						{
							bufTemp.SetBytes(ValueConverter.EncodeText(bufTemp.GetText(), true));
						}

						// The packed output is sized from the column. tSqlLibrary.Pack converts the
						// text into exactly that many bytes.
						byte[] bufPack = new byte[Col.GetLength()];
						tSqlLibrary.Pack(bufTemp.GetBytes(), bufTemp.GetLength(), ref Col.decimals, bufPack, bufPack.Length);
						bufRow.AppendBytes(bufPack);

						break;

					default:
						// Other types are padded with NUL characters to the column length.
						while ( bufTemp.GetLength() < this.GetColumnLength(nColIndex) )
						{
							bufTemp.AppendChar((char)(0));
						}


						bufRow.AppendBytes(bufTemp.GetBytes());
						
						break;
				}
			}

			// Align end boundary of row.
			while ( bufRow.GetLength() < this.GetLineLength() )
			{
				bufRow.AppendByte(0x20);
			}

			return (bufRow.GetBytes());
		}

		// Get buffered row data.
		public byte[] GetBufferedRowData(int nRowIndex)
		{
			// Check row count.
			if ( nRowIndex >= this.bufferedRows.GetCount() )
				throw (new DbException(508, "Error indexing row in GetRowData."));

			// Move to insert row.
			ByteBuffer bufRowTemp = (ByteBuffer)this.bufferedRows.GetItem(nRowIndex);

			// Get row buffer.
			byte[] vBufferRow = bufRowTemp.GetBytes();

			// Build buffer array.
			return (vBufferRow);
		}

		// Set buffered row data.
		public int SetBufferedRowData(int nRowIndex, byte[] vBufferRow)
		{
			// Check row count.
			if ( nRowIndex >= this.bufferedRows.GetCount() )
				throw (new DbException(508, "Error indexing row in GetRowData."));

			// Move to insert row.
			ByteBuffer bufRowTemp = (ByteBuffer)this.bufferedRows.GetItem(nRowIndex);

			// Set row buffer.
			bufRowTemp.SetBytes(vBufferRow);

			return 0;
		}


		
		// Set parameter value with type pcTable.
		public void BindTableParameter(string sApiName, string sApiParamName, NativeConnection tDataAccess, IntPtr nTableType, bool bUseDefaultBind, string sTableName, bool bIsInParam)
		{
			// Table handle.
			IntPtr pTable = System.IntPtr.Zero;
			CallContext.ReturnStatus sqlRet = 0;
			ErrorStructs.ErrorDetail sqlErrorInfo = new ErrorStructs.ErrorDetail();

			// Get table handle.
			if ( bUseDefaultBind == false )
			{
				if ( bIsInParam == true )
				{
					// Get table handle from specific api.
					sqlRet = tDataAccess.GetTable(sApiName, sApiParamName, this.typeName, nTableType, this.tableName, ref pTable, ref sqlErrorInfo);

					// A non-zero return, error detail set, or a null handle each count as failure.
					if ( sqlRet != 0 || sqlErrorInfo.Code != 0 || pTable == System.IntPtr.Zero )
					{
						throw (tDataAccess.CreateError(808, "Can't get table parameter handle, table name: " + this.tableName + ".", ref sqlErrorInfo));
					}
				}
				else
				{
					// Get table handle from specific api.
					sqlRet = tDataAccess.GetStructure(sApiName, sApiParamName, this.typeName, nTableType, this.tableName, ref pTable, ref sqlErrorInfo);

					if ( sqlRet != 0 || sqlErrorInfo.Code != 0 || pTable == System.IntPtr.Zero )
					{
						throw (tDataAccess.CreateError(808, "Can't get structure parameter handle, structure name: " + this.tableName + ".", ref sqlErrorInfo));
					}
				}

				// Set table handle as cell member.
				this.pTableHandle = pTable;
			}
			else
			{
				// Get table name from registered struct.
				if ( sTableName == null || sTableName.Length == 0 )
					throw (new DbException(802, "Please set table name so that the table could be set as a table cell value or a parameter value, table type: " + this.typeName + "."));

				// Set table name.
				this.tableName = sTableName;

				// Get table parameter type.
				IntPtr pDataType = tDataAccess.GetTypeDesc(sApiName, tDataAccess.ConnectionHandle, this.typeName, ref sqlErrorInfo);

				if ( sqlErrorInfo.Code != 0 || pDataType == System.IntPtr.Zero )
				{
					throw (tDataAccess.CreateError(808, "Can't get table parameter type, data type: " + this.typeName + ".", ref sqlErrorInfo));
				}

				// Check bind method.
				if ( bIsInParam == true )
				{
					// Create table handler.
					this.pTableHandle = tDataAccess.CreateTable(pDataType, ref sqlErrorInfo);

					if ( sqlErrorInfo.Code != 0 || this.pTableHandle == System.IntPtr.Zero )
					{
						throw (tDataAccess.CreateError(808, "Can't create table handler, table type: " + this.typeName + ".", ref sqlErrorInfo));
					}

					// The new handle is attached to the parameter before rows are written into it.
					pTable = this.pTableHandle;
					sqlRet = tDataAccess.SetTable(sApiName, sApiParamName, this.typeName, nTableType, this.tableName, pTable, ref sqlErrorInfo);

					if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
					{
						throw (tDataAccess.CreateError(802, "Error when setting table handler, table name: " + this.tableName + ".", ref sqlErrorInfo));
					}
				}
				else
				{
					// Create structure handler.
					this.pTableHandle = tDataAccess.CreateStructure(pDataType, ref sqlErrorInfo);

					if ( sqlErrorInfo.Code != 0 || this.pTableHandle == System.IntPtr.Zero )
					{
						throw (tDataAccess.CreateError(808, "Can't create structure handler, data type: " + this.typeName + ".", ref sqlErrorInfo));
					}

					// Set structure handler.
					pTable = this.pTableHandle;
					sqlRet = tDataAccess.SetStructure(sApiName, sApiParamName, this.typeName, nTableType, this.tableName, pTable, ref sqlErrorInfo);

					if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
					{
						throw (tDataAccess.CreateError(802, "Error when setting structure handle, table name: " + this.tableName + ".", ref sqlErrorInfo));
					}
				}
			}

			// Check bind method.
			if ( bIsInParam == true )
			{
				// Delete all.
				sqlRet = tDataAccess.DeleteAllRows(sApiName, this.tableName, pTable, ref sqlErrorInfo);

				if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
				{
					throw (tDataAccess.CreateError(802, "Error when deleting data in table parameter, table name: " + this.tableName + ".", ref sqlErrorInfo));
				}

				// Exactly one native row is created for each local row, in the same order.
				for ( int i = 0; i < this.rows.GetCount(); ++i )
				{
					// Create new row data.
					IntPtr pRowOfTable = tDataAccess.AppendNewRow(sApiName, this.tableName, pTable, ref sqlErrorInfo);

					if ( pRowOfTable == System.IntPtr.Zero || sqlErrorInfo.Code != 0 )
					{
						throw (tDataAccess.CreateError(808, "Error creating row in table type parameter, table name: " + this.tableName + ".", ref sqlErrorInfo));
					}

					TableRow tRow = (TableRow)this.rows.GetItem(i);

					this.SetStructureValues(sApiName, i, tDataAccess, tRow, pRowOfTable);
				}
			}
			else
			{
				// Move to first row.
				TableRow tRow = (TableRow)this.rows.GetItem(0);

				this.SetStructureValues(sApiName, 0, tDataAccess, tRow, this.pTableHandle);
			}
		}

		// Set parameter value with type pcStructure.
		private void SetStructureValues(string sApiName, int iRowIndex, NativeConnection tDataAccess, TableRow tRow, IntPtr pStruct)
		{
			CallContext.ReturnStatus sqlRet = 0;
			ErrorStructs.ErrorDetail sqlErrorInfo = new ErrorStructs.ErrorDetail();

			// Set column parameter value.
			string sParamName = this.tableName + "_" + iRowIndex;

			for ( int j = 0; j < tRow.GetCellCount(); ++j )
			{
				string sColumnName = tRow.GetCellName(j);
				int nColumnTypeNum = tRow.GetCellTypeCode(j);
				Utf8Buffer bufCell = new Utf8Buffer();
				bufCell.SetBytes(tRow.GetCellData(j));

				switch ( nColumnTypeNum )
				{
					case TypeInt2:
						sqlRet = tDataAccess.SetInt2(sApiName, sParamName, pStruct, sColumnName, (short)bufCell.GetNumber(), ref sqlErrorInfo);

						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Error setting row data in table type parameter, table name: " + this.tableName + ", row name: " + sColumnName + ".", ref sqlErrorInfo));
						}

						break;

					case TypeInt1:
						sqlRet = tDataAccess.SetInt1(sApiName, sParamName, pStruct, sColumnName, (byte)bufCell.GetNumber(), ref sqlErrorInfo);
						
						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Error setting row data in table type parameter, table name: " + this.tableName + ", row name: " + sColumnName + ".", ref sqlErrorInfo));
						}

						break;

					case TypeInt4:
						sqlRet = tDataAccess.SetInt(sApiName, sParamName, pStruct, sColumnName, bufCell.GetNumber(), ref sqlErrorInfo);
						
						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Error setting row data in table type parameter, table name: " + this.tableName + ", row name: " + sColumnName + ".", ref sqlErrorInfo));
						}

						break;

					case TypePacked:
					case TypeFloat:
						double dVal = 0.0;
						
						try
						{
							// Text that does not parse as a number is sent as 0.0 instead of
							// failing the call.
							dVal = double.Parse(bufCell.GetText());
						}
						catch (System.Exception)
						{
							dVal = 0.0;
						}

						sqlRet = tDataAccess.SetFloat(sApiName, sParamName, pStruct, sColumnName, dVal, ref sqlErrorInfo);
						
						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Error setting row data in table type parameter, table name: " + this.tableName + ", row name: " + sColumnName + ".", ref sqlErrorInfo));
						}

						break;
					
					case TypeDecF16:
						sqlRet = tDataAccess.SetDecF16(sApiName, sParamName, pStruct, sColumnName, bufCell.GetBytes(), ref sqlErrorInfo);
						
						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Fill type ptDecF16 parameter value error, table name: " + this.tableName + ".", ref sqlErrorInfo));
						}

						break;

					case TypeDecF34:
						sqlRet = tDataAccess.SetDecF34(sApiName, sParamName, pStruct, sColumnName, bufCell.GetBytes(), ref sqlErrorInfo);
						
						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Fill type ptDecF34 parameter value error, table name: " + this.tableName + ".", ref sqlErrorInfo));
						}

						break;

					case TypeTable:
						// -1 means no sub-table is registered for this cell, so the cell is
						// skipped rather than bound.
						if ( tRow.GetSubTableIndex(j) != -1 )
						{
							TableParameter tTable = tDataAccess.GetSubTable(tRow.GetSubTableIndex(j));
							tTable.BindTableParameter(sApiName, sParamName, tDataAccess, pStruct, true, sColumnName, true);
						}

						break;

					case TypeStructure:
						if ( tRow.GetSubTableIndex(j) != -1 )
						{
							TableParameter tTable = tDataAccess.GetSubTable(tRow.GetSubTableIndex(j));
							tTable.BindTableParameter(sApiName, sParamName, tDataAccess, pStruct, true, sColumnName, false);
						}

						break;

					case TypeNull:
						break;

					case TypeChar:
					case TypeDate:
					case TypeTime:
					case TypeNumChar:
					case TypeString:
					case TypeXString:
						// Set character value.
						char[] cBuffer = bufCell.GetText().ToCharArray();

						sqlRet = tDataAccess.SetChars(sApiName, sParamName, pStruct, sColumnName, cBuffer, (uint)cBuffer.Length, ref sqlErrorInfo);

						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Error setting row data in table type parameter, table name: " + this.tableName + ", row name: " + sColumnName + ".", ref sqlErrorInfo));
						}

						break;

					default:
						// Set raw byte value.
						sqlRet = tDataAccess.SetBytes(sApiName, sParamName, pStruct, sColumnName, bufCell.GetBytes(), (uint)bufCell.GetLength(), ref sqlErrorInfo);

						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Error setting row data in table type parameter, table name: " + this.tableName + ", row name: " + sColumnName + ".", ref sqlErrorInfo));
						}

						break;
				}
			}
		}
		

		// Get parameter value with type ptTable.
		public void BindTableRows(string sApiName, string sApiParamName, NativeConnection tDataAccess, IntPtr nTableType, bool bUseDefaultBind, bool bIsOutParam)
		{
			// Table handle.
			IntPtr pTable = System.IntPtr.Zero;
			CallContext.ReturnStatus sqlRet = 0;
			ErrorStructs.ErrorDetail sqlErrorInfo = new ErrorStructs.ErrorDetail();

			// Get table handle.
			if ( bUseDefaultBind == false )
			{
				if ( bIsOutParam == true )
				{
					// Get table handle from specific api.
					sqlRet = tDataAccess.GetTable(sApiName, sApiParamName, this.typeName, nTableType, this.tableName, ref pTable, ref sqlErrorInfo);

					if ( sqlRet != 0 || sqlErrorInfo.Code != 0 || pTable == System.IntPtr.Zero )
					{
						throw (tDataAccess.CreateError(808, "Can't get table parameter handle, table name: " + this.tableName + ".", ref sqlErrorInfo));
					}
				}
				else
				{
					// Get table handle from specific api.
					sqlRet = tDataAccess.GetStructure(sApiName, sApiParamName, this.typeName, nTableType, this.tableName, ref pTable, ref sqlErrorInfo);

					if ( sqlRet != 0 || sqlErrorInfo.Code != 0 || pTable == System.IntPtr.Zero )
					{
						throw (tDataAccess.CreateError(808, "Can't get structure parameter handle, structure name: " + this.tableName + ".", ref sqlErrorInfo));
					}
				}

				// Set table handle as cell member.
				this.pTableHandle = pTable;
			}
			else
			{
				// Use registered table struct.
				pTable = this.pTableHandle;
			}

			// Check operato mode.
			if ( bIsOutParam == true )
			{
				// Delete all table.
				this.EnsureRowCount(0);
                
				// Get table rows in output table handle.
				uint iRowCnt = 0;
				sqlRet = tDataAccess.GetRowCount(sApiName, this.tableName, pTable, ref iRowCnt, ref sqlErrorInfo);

				if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
				{
					throw (tDataAccess.CreateError(802, "Can't get table parameter row count, table name: " + this.tableName + ".", ref sqlErrorInfo));
				}

				// The table is moved to its first row only when there are rows. For an empty
				// output table the loop below never runs.
				if ( iRowCnt != 0 )
				{
					// Move the first row.
					sqlRet = tDataAccess.MoveToFirstRow(sApiName, this.tableName, pTable, ref sqlErrorInfo);

					if ( sqlRet != 0 || sqlErrorInfo.Code != 0 || pTable == System.IntPtr.Zero )
					{
						throw (tDataAccess.CreateError(802, "Can't move table parameter to first row, table name: " + this.tableName + ".", ref sqlErrorInfo));
					}
				}

				for ( uint i = 0; i < iRowCnt; ++i )
				{
					IntPtr pRowOfTable = tDataAccess.GetCurrentRow(pTable, ref sqlErrorInfo);

					if ( sqlErrorInfo.Code != 0 || pRowOfTable == System.IntPtr.Zero )
					{
						throw (tDataAccess.CreateError(808, "Can't get table parameter row handle, table name: " + this.tableName + ", row index: " + i + ".", ref sqlErrorInfo));
					}

					// Create new row.
					this.AddRow();

					// Get row data.
					TableRow tRow = (TableRow)this.rows.GetItem((int)i);

					// Set row data from data handle.
					this.GetStructureValues(sApiName, (int)i, tDataAccess, tRow, pRowOfTable);

					// Move to next row.
					if ( i != iRowCnt - 1 )
					{
						// Move to next record of outputed table.
						sqlRet = tDataAccess.MoveToNextRow(pTable, ref sqlErrorInfo);

						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 || pTable == System.IntPtr.Zero )
						{
							throw (tDataAccess.CreateError(802, "Can't move table parameter to next row, table name: " + this.tableName + ".", ref sqlErrorInfo));
						}
					}
				}
			}
			else
			{
				// Move to first row.
				TableRow tRowData = (TableRow)this.rows.GetItem(0);

				this.GetStructureValues(sApiName, 0, tDataAccess, tRowData, this.pTableHandle);
			}
		}

		// Get parameter value with type ptStructure.
		private void GetStructureValues(string sApiName, int iRowIndex, NativeConnection tDataAccess, TableRow tRow, IntPtr pStruct)
		{
			CallContext.ReturnStatus sqlRet = 0;
			ErrorStructs.ErrorDetail sqlErrorInfo = new ErrorStructs.ErrorDetail();

			// Set column parameter value.
			string sParamName = this.tableName + "_" + iRowIndex;

			for ( int j = 0; j < tRow.GetCellCount(); ++j )
			{
				string sColumnName = tRow.GetCellName(j);
				int nColumnType = tRow.GetCellTypeCode(j);
				TableColumn tColumn = (TableColumn)tRow.GetCells().GetItem(j);

				switch ( nColumnType )
				{
					case TypeInt2:
					{
						short nValue = 0;

						sqlRet = tDataAccess.GetInt2(sApiName, sParamName, pStruct, sColumnName, ref nValue, ref sqlErrorInfo);

						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Get type ptInt2 table column value error, table name: " + this.tableName + ", column name: " + sColumnName + ".", ref sqlErrorInfo));
						}
					
						tColumn.data = NumberFormatter.FromText(nValue + "");
						break;
					}
				
					case TypeInt1:
					{
						byte nValue = 0;
					
						sqlRet = tDataAccess.GetInt1(sApiName, sParamName, pStruct, sColumnName, ref nValue, ref sqlErrorInfo);
					
						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Get type ptInt1 table column value error, table name: " + this.tableName + ", column name: " + sColumnName + ".", ref sqlErrorInfo));
						}

						tColumn.data = NumberFormatter.FromText(nValue + "");
						break;
					}
				
					case TypeInt4:
					{
						int nValue = 0;
					
						sqlRet = tDataAccess.GetInt(sApiName, sParamName, pStruct, sColumnName, ref nValue, ref sqlErrorInfo);

						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Get type ptInt table column value error, table name: " + this.tableName + ", column name: " + sColumnName + ".", ref sqlErrorInfo));
						}
					
						tColumn.data = NumberFormatter.FromText(nValue + "");
						break;
					}
				
					case TypePacked:
					case TypeFloat:
					{
						double dValue = 0.0;
					
						sqlRet = tDataAccess.GetFloat(sApiName, sParamName, pStruct, sColumnName, ref dValue, ref sqlErrorInfo);
					
						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Get table column value error, table name: " + this.tableName + ", column name: " + sColumnName + ".", ref sqlErrorInfo));
						}

						tColumn.data = NumberFormatter.FromText(dValue + "");
						break;
					}
				
					case TypeDecF16:
					{
						// The two decimal float types come back as raw bytes, 8 bytes for the
						// 16-digit type and 16 bytes for the 34-digit type.
						byte[] vBuffer = new byte[8];

						sqlRet = tDataAccess.GetDecF16(sApiName, sParamName, pStruct, sColumnName, vBuffer, ref sqlErrorInfo);

						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Get table column value error, table name: " + this.tableName + ", column name: " + sColumnName + ".", ref sqlErrorInfo));
						}

						tColumn.data = vBuffer;
						break;
					}
				
					case TypeDecF34:
					{
						byte[] vBuffer = new byte[16];

						sqlRet = tDataAccess.GetDecF34(sApiName, sParamName, pStruct, sColumnName, vBuffer, ref sqlErrorInfo);

						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Get table column value error, table name: " + this.tableName + ", column name: " + sColumnName + ".", ref sqlErrorInfo));
						}

						tColumn.data = vBuffer;
						break;
					}
				
					case TypeTable:
						if ( tRow.GetSubTableIndex(j) != -1 )
						{
							TableParameter tTable = tDataAccess.GetSubTable(tRow.GetSubTableIndex(j));
							tTable.BindTableRows(sApiName, sParamName, tDataAccess, pStruct, true, true);
						}
						else
						{
							// Get second level table handle, and create this sub table.
							IntPtr pTableOfStruct = System.IntPtr.Zero;
							sqlRet = tDataAccess.GetTable(sApiName, sParamName, "", pStruct, sColumnName, ref pTableOfStruct, ref sqlErrorInfo);

							if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
							{
								throw (tDataAccess.CreateError(802, "Get table column value error, table name: " + this.tableName + ", column name: " + sColumnName + ".", ref sqlErrorInfo));
							}
							
							if ( pTableOfStruct != System.IntPtr.Zero )
							{
								IntPtr pRowType = tDataAccess.DescribeType(sApiName, sParamName, pTableOfStruct, ref sqlErrorInfo);

								if ( sqlErrorInfo.Code != 0 || pRowType == System.IntPtr.Zero )
								{
									throw (tDataAccess.CreateError(808, "Can't get table type column failed, column name: " + sColumnName + ".", ref sqlErrorInfo));
								}

								uint iRowLineLength = 0;
								uint iDataLineLength = 0;

								sqlRet = tDataAccess.GetTypeLength(sApiName, sParamName, pRowType, ref iRowLineLength, ref iDataLineLength, ref sqlErrorInfo);

								if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
								{
									throw (tDataAccess.CreateError(802, "Error getting table line length.", ref sqlErrorInfo));
								}

								tDataAccess.AddSubTable(sColumnName, (int)iRowLineLength, pRowType, true);
								// The sub-table just registered by AddSubTable() is taken to be the last
								// entry, at index GetSubTableCount() - 1. That index is then stored in the row,
								// so later passes reuse this sub-table instead of looking it up
								// again.
								int iSubCount = tDataAccess.GetSubTableCount() - 1;

								tRow.SetSubTableIndex(j, iSubCount);

								TableParameter tTable = tDataAccess.GetSubTable(iSubCount);
								tTable.SetTableHandle(pTableOfStruct);
								// The nested table reads its own rows through the handle set just
								// above. Because the default bind is used, no new native lookup is
								// made here.
								tTable.BindTableRows(sApiName, this.tableName, tDataAccess, pStruct, true, true);
							}
						}
						break;

					case TypeStructure:
						if ( tRow.GetSubTableIndex(j) != -1 )
						{
							TableParameter tTable = tDataAccess.GetSubTable(tRow.GetSubTableIndex(j));
							tTable.BindTableRows(sApiName, sParamName, tDataAccess, pStruct, true, false);
						}
						else
						{
							// Get second level sub table handle.
							IntPtr pStructOfStruct = System.IntPtr.Zero;
							sqlRet = tDataAccess.GetStructure(sApiName, sParamName, "", pStruct, sColumnName, ref pStructOfStruct, ref sqlErrorInfo);

							if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
							{
								throw (tDataAccess.CreateError(802, "Get table column value error, table name: " + this.tableName + ", column name: " + sColumnName + ".", ref sqlErrorInfo));
							}
							
							if ( pStructOfStruct != System.IntPtr.Zero )
							{
								IntPtr pStructType = tDataAccess.DescribeType(sApiName, sParamName, pStructOfStruct, ref sqlErrorInfo);

								if ( sqlErrorInfo.Code != 0 || pStructType == System.IntPtr.Zero )
								{
									throw (tDataAccess.CreateError(808, "Can't get structure type column failed, column name: " + sColumnName + ".", ref sqlErrorInfo));
								}

								uint iRowLineLength = 0;
								uint iDataLineLength = 0;

								sqlRet = tDataAccess.GetTypeLength(sApiName, sParamName, pStructType, ref iRowLineLength, ref iDataLineLength, ref sqlErrorInfo);

								if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
								{
									throw (tDataAccess.CreateError(802, "Error getting structure line length.", ref sqlErrorInfo));
								}

								tDataAccess.AddSubTable(sColumnName, (int)iRowLineLength, pStructType, false);
								int iSubStructCount = tDataAccess.GetSubTableCount() - 1;

								tRow.SetSubTableIndex(j, iSubStructCount);

								TableParameter tTable = tDataAccess.GetSubTable(iSubStructCount);
								tTable.SetTableHandle(pStructOfStruct);
								tTable.BindTableRows(sApiName, sParamName, tDataAccess, pStruct, true, false);
							}
						}
						break;

					case TypeNull:
						break;
					
					case TypeChar:
					case TypeDate:
					case TypeTime:
					case TypeNumChar:
					case TypeString:
					case TypeXString:
					{
						// The buffer holds twice the column's w value plus one character, so the
						// native call has room for wide text and a terminator. Only the first
						// nOutDataLength characters are kept afterwards.
						string strBuffer = new string(new char[tColumn.length * 2 + 1]);
						uint nOutDataLength = 0;
						
						sqlRet = tDataAccess.GetString(sApiName, sParamName, pStruct, sColumnName, strBuffer, (uint)strBuffer.Length, ref nOutDataLength, ref sqlErrorInfo);

						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Get table column value error, table name: " + this.tableName + ", row name: " + sColumnName + ".", ref sqlErrorInfo));
						}
						
						string strVal = strBuffer.Substring(0, (int)nOutDataLength);

						// Strip leading '0' of numeric text.
						if ( nColumnType == TypeNumChar )
						{
							// Leading zeros are removed, but one character always stays, so "000"
							// becomes "0" and never the empty string. This only applies to numeric
							// text columns.
							while ( strVal.Length > 1 && strVal[0] == '0' )
							{
								strVal = strVal.Substring(1);
							}
						}

						// Build output.
						tColumn.data = NumberFormatter.FromText(strVal);

						break;
					}

					default:
					{
						byte[] vBufferRow = new byte[tColumn.length];
						uint nOutDataLength = 0;
						
						sqlRet = tDataAccess.GetXString(sApiName, sParamName, pStruct, sColumnName, vBufferRow, (uint)tColumn.length, ref nOutDataLength, ref sqlErrorInfo);

						if ( sqlRet != 0 || sqlErrorInfo.Code != 0 )
						{
							throw (tDataAccess.CreateError(802, "Get table column value error, table name: " + this.tableName + ", row name: " + sColumnName + ".", ref sqlErrorInfo));
						}
						
						// Only the bytes the native call reports are copied, so the stored value
						// can be shorter than the column's w value.
						tColumn.data = new byte[nOutDataLength];
						System.Array.Copy(vBufferRow, 0, tColumn.data, 0, (int)nOutDataLength);

						break;
					}
				}
			}
		}

		//--------------------------------------------------------------------------------
		//
		// Export
		//
		//--------------------------------------------------------------------------------
	
		public TableRow GetRow(int nIndex)
		{
			return (TableRow)this.rows.GetItem(nIndex);
		}
		
		// Output as XML
		public int WriteXml(TextBuilder strText, NativeConnection tSqlLib)
		{
			int iRet = 0;
			
			strText.AppendChar('<');
			strText.Append(this.GetTableName());
			strText.AppendChar('>');

			this.WriteXmlRows(strText, tSqlLib);
	
			strText.Append("</");
			strText.Append(this.GetTableName());
			strText.AppendChar('>');

			return iRet;
		}
		
		// Output the table content
		public int WriteXmlRows(TextBuilder strXmlText, NativeConnection tSqlLib)
		{
			return this.WriteRows(strXmlText, false, tSqlLib);
		}

		// Output the table content
		public int WriteRows(TextBuilder strXmlText, bool bOneRow, NativeConnection tSqlLib)
		{
			int iRet = 0;

			if ( bOneRow == false )
			{
				for ( int iRowIndex = 0; iRowIndex < this.rows.GetCount(); ++iRowIndex )
				{
					TableRow iRow = (TableRow)this.rows.GetItem(iRowIndex);
					strXmlText.Append("<item>");
					WriteRow(strXmlText, iRow, tSqlLib);
					strXmlText.Append("</item>");
				}
			}
			else
			{
				// One-row mode writes row 0 only, without an item tag.
				TableRow iRow = (TableRow)this.rows.GetItem(0);
				WriteRow(strXmlText, iRow, tSqlLib);
			}

			return iRet;
		}

		// Output row content
		private int WriteRow(TextBuilder strXmlText, TableRow tRow, NativeConnection tSqlLib)
		{
			int iRet = 0;

			// Get output buffer.
			TextBuilder strRowBuffer = new TextBuilder();
			TextBuilder strTableTag = new TextBuilder();

			for ( int nColumnIndex = 0; nColumnIndex < this.GetColumnCount(); ++nColumnIndex )
			{
				TableColumn tColumn = (TableColumn)(tRow.GetCells()).GetItem(nColumnIndex);

				// Set xml tag for a new table.
				if ( !(strTableTag.TextEquals(this.GetColumnTableName(nColumnIndex))) )
				{
					// End of previous second level table tag
					if ( strTableTag.GetLength() > 0 )
					{
						strXmlText.Append("</");
						strXmlText.Append(strTableTag.GetText());
						strXmlText.AppendChar('>');
					}

					// Set new Table tag.
					strTableTag.SetText(this.GetColumnTableName(nColumnIndex));

					// Set XML tag of second level table.
					if ( strTableTag.GetLength() > 0 )
					{
						strXmlText.AppendChar('<');
						strXmlText.Append(strTableTag.GetText());
						strXmlText.AppendChar('>');
					}
				}
    
				if ( tColumn.GetTypeCode() == TypeByte )
				{
					// Set byte buffer.
					strRowBuffer.SetBase64(tColumn.GetData(), tColumn.GetData().Length);
				}
				else if ( tColumn.GetTypeCode() == TypeTable )
				{
					// Set output row data.
					strRowBuffer.SetText(tColumn.GetText());

					// The sub-table is written only when the cell text is empty and a registered
					// index exists.
					if ( tSqlLib != null && strRowBuffer.GetLength() <= 0 && tColumn.GetSubTableIndex() >= 0 )
					{
						this.WriteSubTable(strRowBuffer, tColumn.GetSubTableIndex(), tSqlLib);
					}
				}
				else
				{
					// Set output row data.
					strRowBuffer.SetText(tColumn.GetText());
					
					NormalizeText(strRowBuffer);
				}

				// Set begin xml tag for second level table,
				if ( tColumn.GetNameLength() > 0 )
				{
					// Add xml tag for sub table.
					strXmlText.AppendChar('<');
					strXmlText.Append(tColumn.GetName());
					strXmlText.AppendChar('>');
				}

				// Overwrite external buffer.
				strXmlText.Append(strRowBuffer.GetText());

				// Set end xml tag for second level table.
				if ( tColumn.GetNameLength() > 0 )
				{
					// Add xml tag for sub table.
					strXmlText.Append("</");
					strXmlText.Append(tColumn.GetName());
					strXmlText.AppendChar('>');
				}
			}

			// End of the last second level table tag.
			if ( strTableTag.GetLength() > 0 )
			{
				strXmlText.Append("</");
				strXmlText.Append(strTableTag.GetText());
				strXmlText.AppendChar('>');
			}

			return iRet;
		}

		// Output table.
		private void WriteSubTable(TextBuilder tBuffer, int nHandleIndex, NativeConnection tSqlLib)
		{
			if ( nHandleIndex < 0 )
			{
				// Not table type.
				return;
			}
			else
			{
				// Get sub-table value.
				TableParameter tTable = tSqlLib.GetSubTable(nHandleIndex);

				// Set table value.
				tTable.WriteXmlRows(tBuffer, tSqlLib);
			}
		}

		// Set cell values from XML text
		public int ReadXmlText(TextBuilder strPath)
		{
			int iRet = 0;

			ParamNavigator tXmlReader = new ParamNavigator(null, new Object());
			tXmlReader.SetUseLocalNames(true);

			tXmlReader.LoadXml(strPath.GetText());

			this.ReadXmlDocument(tXmlReader);

			return iRet;
		}

		// Set specific cell path value from XML Input
		public int ReadXmlDocument(ParamNavigator tXmlReader)
		{
			return this.ReadXmlPath(tXmlReader, false);
		}

		// Set row content from XML input
		public int ReadXmlPath(ParamNavigator tXmlReader, bool bOneRow)
		{
			int iRet = 0;

			// XML tag buffer
			TextBuilder strTag = new TextBuilder();
			// The table is looked up at the top level as "/" followed by the table name.
			strTag.SetText("/");
			strTag.Append(this.GetTableName());

			if ( tXmlReader.PathExists(strTag.GetText()) == false )
			{
				// Bad input XML: Can't find the output table.
				return iRet;
			}

			// Get value item of this table.
			tXmlReader.SelectPath(strTag.GetText());

			// Set table column value from XML Input

			if ( bOneRow == true )
			{
				// Single row.
				this.EnsureRowCount(1);

				// Set table row value.
				TableRow iRow = (TableRow)this.rows.GetItem(0);

				// Set xml tag
				strTag.Append("/");

				// Set table line
				this.ReadXmlRow(strTag, tXmlReader, iRow);
			}
			else
			{
				// One row for every item.
                this.EnsureRowCount(tXmlReader.GetChildCount());

				// Save previous XML tag.
				int iPos = strTag.GetLength();

				for ( int iRowIndex = 0; iRowIndex < this.GetRowCount(); iRowIndex++ )
				{
					// Set table row value.
					TableRow iRow = (TableRow)this.rows.GetItem(iRowIndex);

					// Set XML tag for every row.
					strTag.Truncate(iPos);
					// Row paths use 1-based indices, for example the first row is "/T/[1]/".
					strTag.Append("/[");
					strTag.AppendNumber((iRowIndex + 1));
					strTag.Append("]/");

					// Set row data from XML Input.
					this.ReadXmlRow(strTag, tXmlReader, iRow);
				}
			}

			return iRet;
		}

		// Set row data from row item from input XML
		private int ReadXmlRow(TextBuilder strXmlNodePath, ParamNavigator tXmlReader, TableRow tRow)
		{
			int iRet = 0;

			int nOriPos = strXmlNodePath.GetLength();
			TextBuilder strNodeText = new TextBuilder();

			// Move the first element.
			tRow.ClearValues();

			// Read the columns value from XML Input.
			for ( int j = 0; j < this.GetColumnCount(); ++j )
			{
				// Get column info.
				TableColumn tColumn = (TableColumn)tRow.GetCells().GetItem(j);

				// Build column tag.
				strXmlNodePath.Truncate(nOriPos);

				// Columns that belong to a group are read from a path nested under the group name.
				if ( this.GetColumnTableNameLength(j) > 0 )
				{
					strXmlNodePath.Append(this.GetColumnTableName(j));
					strXmlNodePath.AppendChar('/');
				}

				strXmlNodePath.Append(tColumn.GetName());

				if ( tXmlReader.PathExists(strXmlNodePath.GetText()) == true )
				{
					// Get column value buffer.
					tXmlReader.SelectPath(strXmlNodePath.GetText());
					strNodeText.SetText(tXmlReader.GetSelectedText());

					// Set into table column.
					if ( tColumn.GetTypeCode() == TypeByte )
					{
						// Normalize the byte value.
						strNodeText.ConvertBase64ToHex();
					}
					else if ( tColumn.GetTypeCode() == TypeDate )
					{
						// Normalize the date format.
						StripDashes(strNodeText);
					}
					else if ( tColumn.GetTypeCode() == TypeTime )
					{
						// Normalize the time format.
						StripColons(strNodeText);
					}
					else if ( tColumn.GetTypeCode() == TypeTable )
					{
						// Get the table content.
						strNodeText.SetText(tXmlReader.GetInnerXml());
					}

					// Set the column value.
					tColumn.SetText(strNodeText.GetText(), 0, strNodeText.GetLength());
				}
			}

			return iRet;
		}

		// Set specific cell path value from SOAP Input
		public int ReadSoapDocument(XmlReaderCursor tSoapReader)
		{
			return this.ReadSoapPath(tSoapReader, false);
		}

		// Set row content from SOAP input
		public int ReadSoapPath(XmlReaderCursor tSoapReader, bool bOneRow)
		{
			int iRet = 0;

			// XML tag buffer
			TextBuilder strTag = new TextBuilder();
			// The table is looked up in the first element of the SOAP Body.
			strTag.SetText("/Envelope/Body/[1]/");
			strTag.Append(this.GetTableName());

			if ( tSoapReader.HasPath(strTag.GetText()) == false )
			{
				// Bad input XML: Can't find the output table.
				return iRet;
			}

			// Get value item of this table.
			tSoapReader.Select(strTag.GetText());

			// Set table column value from XML Input

			if ( bOneRow == true )
			{
				// Single row.
				this.EnsureRowCount(1);

				// Set table row value.
				TableRow iRow = (TableRow)this.rows.GetItem(0);

				// Set xml tag
				strTag.Append("/");

				// Set table line
				this.ReadSoapRow(strTag, tSoapReader, iRow);
			}
			else
			{
				// One row for every item.
                this.EnsureRowCount(tSoapReader.CountChildElements());

				// Save previous XML tag.
				int iPos = strTag.GetLength();

				for ( int iRowIndex = 0; iRowIndex < this.GetRowCount(); iRowIndex++ )
				{
					// Set table row value.
					TableRow iRow = (TableRow)this.rows.GetItem(iRowIndex);

					// Set XML tag for every row.
					strTag.Truncate(iPos);
					strTag.Append("/[");
					strTag.AppendNumber((iRowIndex + 1));
					strTag.Append("]/");

					// Set row data from XML Input.
					this.ReadSoapRow(strTag, tSoapReader, iRow);
				}
			}

			return iRet;
		}

		// Set row data from row item from input XML
		private int ReadSoapRow(TextBuilder strXmlNodePath, XmlReaderCursor tSoapReader, TableRow tRow)
		{
			int iRet = 0;

			int nOriPos = strXmlNodePath.GetLength();
			TextBuilder strNodeText = new TextBuilder();

			// Move the first element.
			tRow.ClearValues();

			// Read the columns value from XML Input.
			for ( int j = 0; j < this.GetColumnCount(); ++j )
			{
				// Get column info.
				TableColumn tColumn = (TableColumn)tRow.GetCells().GetItem(j);

				// Build column tag.
				strXmlNodePath.Truncate(nOriPos);

				if ( this.GetColumnTableNameLength(j) > 0 )
				{
					strXmlNodePath.Append(this.GetColumnTableName(j));
					strXmlNodePath.AppendChar('/');
				}

				strXmlNodePath.Append(tColumn.GetName());

				if ( tSoapReader.HasPath(strXmlNodePath.GetText()) == true )
				{
					// Get column value buffer.
					tSoapReader.Select(strXmlNodePath.GetText());
					strNodeText.SetText(tSoapReader.GetText());

					// Set into table column.
					if ( tColumn.GetTypeCode() == TypeByte )
					{
						// Normalize the byte value.
						strNodeText.ConvertBase64ToHex();
					}
					else if ( tColumn.GetTypeCode() == TypeDate )
					{
						// Normalize the date format.
						StripDashes(strNodeText);
					}
					else if ( tColumn.GetTypeCode() == TypeTime )
					{
						// Normalize the time format.
						StripColons(strNodeText);
					}

					// Set the column value.
					tColumn.SetText(strNodeText.GetText(), 0, strNodeText.GetLength());
				}
			}

			return iRet;
		}

		// Normalize the date format
		static public void StripDashes(TextBuilder strNodeValue)
		{
			TextBuilder strTemp = new TextBuilder();

			for ( int i = 0; i < strNodeValue.GetLength(); ++i )
			{
		        // Removes every dash, for example "12-34" becomes "1234".
		        if ( strNodeValue.GetChar(i) != '-' )
					strTemp.AppendChar(strNodeValue.GetChar(i));
			}

			strNodeValue.SetText(strTemp.GetText());
		}

		// Normalize the time format
		static public void StripColons(TextBuilder strNodeValue)
		{
			TextBuilder strTemp = new TextBuilder();

			for ( int i = 0; i < strNodeValue.GetLength(); ++i )
			{
				// Removes every colon, for example "12:34" becomes "1234".
				if ( strNodeValue.GetChar(i) != ':' )
					strTemp.AppendChar(strNodeValue.GetChar(i));
			}

			strNodeValue.SetText(strTemp.GetText());
		}

		// Normalize the node text
		static public void NormalizeText(TextBuilder strNodeValue)
		{
			TextBuilder strOutput = new TextBuilder();

			strOutput.AppendXmlEscaped(strNodeValue.GetText());
			// The normalized text replaces the original value.
			strNodeValue.CopyFrom(strOutput);
		}

		/*--------------------------------------------------------------------------------
		'
		' Private member's variable.
		'
		--------------------------------------------------------------------------------*/

		// Column type codes.
		internal const int TypeChar = 0;
		internal const int TypeDate = 1;
		internal const int TypePacked = 2;
		internal const int TypeTime = 3;
		internal const int TypeByte = 4;
		internal const int TypeTable = 5;
		internal const int TypeNumChar = 6;
		internal const int TypeFloat = 7;
		internal const int TypeInt4 = 8;
		internal const int TypeInt2 = 9;
		internal const int TypeInt1 = 10;
		internal const int TypeNull = 14;
		internal const int TypeStructure = 17;
		internal const int TypeDecF16 = 23;
		internal const int TypeDecF34 = 24;
		internal const int TypeXml = 28;
		internal const int TypeString = 29;
		internal const int TypeXString = 30;
	
		// Table name.
		private string tableName = "";

		// Rows.
		private RowList rows = new RowList();
		/// <summary>
		/// Used instead of rows when buffered mode is on. The two lists are never combined.
		/// </summary>
		private RowList bufferedRows = new RowList();

		// Specific table structure name in sql client.
		private string typeName = "";
	
		// The handler of table operator.
		private IntPtr pTableHandle = IntPtr.Zero;

		// Column names.
		private ValueBuffer columnNames = new ValueBuffer();

		// Column offset.
		private ValueBuffer columnOffsets = new ValueBuffer();

		// Column length.
		private ValueBuffer columnLengths = new ValueBuffer();

		// Column bind type.
		private ValueBuffer columnTypes = new ValueBuffer();
		
		// Column absolute precision.
		private ValueBuffer columnPrecisions = new ValueBuffer();
		
		// Column internal table name.
		private ValueBuffer columnTableNames = new ValueBuffer();
		
		// Table line length.
		private int lineLength = 0;

		// Precision and center padding mode.
		private int precision = 0;
		private bool centerPadding = false;

		// Buffered row mode.
		private bool isBuffered = false;
	}
}
