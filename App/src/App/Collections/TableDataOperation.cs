/*
 * Fetches rows of an SAP table through a read-table function module, RFC_READ_TABLE unless
 * ReadTableFunction names another. A first call sets up the connection: it fills FIELDS with the
 * requested columns and OPTIONS with the Query text, sets the imports and caches the connection
 * under ConnectionGuid when one is given. A later call with that guid reuses the cached connection
 * without that set-up and only empties DATA and applies paging. After Execute and Close, it reads
 * the names, offsets and lengths from FIELDS, makes the context's current row positional by name,
 * and cuts each DATA line into one emitted row.
 */
using System;
using MelmeTro;
using WELRERIO.Common;

namespace App.Collections
{
	/// <summary>
	/// Reads table rows through the read-table function and cuts each fixed-width data line into
	/// columns by the returned offsets and lengths.
	/// </summary>
	internal class TableDataOperation: SapConnectionOperationBase , IOperation
	{
		public string GetDescription()
		{
			return "<rsb:info desc='Get columns and data from a table.'>" + InfoText.NewLine + "<input name=internalconfig#     desc='Sets a configuration setting on component.'/><input name='Table' desc='The table to retrieve from SAP.' required='true'/><input name='RowCount' desc='The number of rows to return.'/><input name='RowIndex' desc='The index of the row to start returning data.'/><input name='NoData' desc='Return only the column schema of the table.' values='true, false' default='false'/><input name='Cols' desc='The columns that will constitute the result. These can be comma separated. Default (*) includes all columns.' default='*' required=true/><input name='Query' desc='The query string used to filter rows.'/><input name='ReadTableFunction' desc='The get table function to use in case the user wants to replace RFC_READ_TABLE.' default='RFC_READ_TABLE'/><input name='ConnectionGuid' desc='Optional guid that can be passed in to preserve the connection.'/></rsb:info>";
		}
		public void FetchTableRows(IOperationContext input)
		{
			// The cached branch never reads NoData, so a reused connection always parses DATA
			// rows.
			bool noData = false;
			try
			{
				if (!StringHelpers.IsNullOrEmpty(input.GetInput("ConnectionGuid")) && SapConnectionOperationBase.CachedConnections.ContainsKey(input.GetInput("ConnectionGuid")))
				{
					this.connection = (SapConnection)SapConnectionOperationBase.CachedConnections.Get(input.GetInput("ConnectionGuid"));
					// Every call closes the connection in finally, so a reused connection is
					// normally reopened here.
					if (!this.connection.IsOpen())
					{
						this.connection.Open();
					}
					for (int i = 0; i < this.connection.GetTableCount(); i++)
					{
						this.connection.SelectTable(i);
						if (this.connection.GetTableName().ToLower().Equals("data"))
						{
							// Gives DATA zero rows, so the coming Execute starts from an empty
							// DATA table.
							this.connection.SetRowCount(0);
							break;
						}
					}
				}
				else
				{
					this.CreateConnection(input);
					string readTableFunction = "RFC_READ_TABLE";
					if (!StringHelpers.IsNullOrEmpty(input.GetInput("ReadTableFunction")))
					{
						readTableFunction = input.GetInput("ReadTableFunction");
					}
					this.connection.SetFunction(readTableFunction);
					this.CodedError = false;
					this.connection.LoadInterface();
					this.CodedError = false;
					string[] validColumns = this.ParseColumnList(input, "Cols");
					// A lone "*" becomes null, and an empty Cols input gives a zero-length array.
					// Both leave FIELDS unfilled, so the function module chooses the columns.
					if (validColumns != null && validColumns.Length == 1 && validColumns[0].Equals("*"))
					{
						validColumns = null;
					}
					string query = input.GetInput("Query");
					for (int paramIndex = 0; paramIndex < this.connection.GetTableCount(); paramIndex++)
					{
						this.connection.SelectTable(paramIndex);
						if (this.connection.GetTableName().ToLower().Equals("fields"))
						{
							if (validColumns != null && validColumns.Length > 0)
							{
								// Writes one FIELDS row per requested column, in the given order,
								// with only its FIELDNAME cell set.
								this.connection.SetRowCount(validColumns.Length);
								for (int tableIndex = 0; tableIndex < validColumns.Length; tableIndex++)
								{
									this.connection.SelectRow(tableIndex);
									for (int rowIndex = 0; rowIndex < this.connection.GetColumnCount(); rowIndex++)
									{
										if (this.connection.GetColumnName(rowIndex).ToLower().Equals("fieldname"))
										{
											this.connection.SetCellValue(rowIndex, validColumns[tableIndex]);
										}
									}
								}
							}
						}
						else
						{
							if (this.connection.GetTableName().ToLower().Equals("options"))
							{
								if (query != null && query.Length > 0)
								{
									// Cuts the query after each space and keeps the space with the
									// piece before it. For example, "A = 1 AND B = 2" gives the
									// OPTIONS rows "A ", "= ", "1 ", "AND ", "B ", "= ", "2". A
									// space at position 0 stops the cutting, so the rest goes into
									// one row.
									bool more = true;
									ValueList conditionsList = new ValueList();
									while (more)
									{
										string condition = query.ToUpper();
										int indexOfAND = condition.IndexOf(" ");
										if (indexOfAND > 0)
										{
											conditionsList.Add(SubstringHelpers.SubstringBetween(query, 0, indexOfAND + 1));
											query = SubstringHelpers.SubstringFrom(query, indexOfAND + 1);
										}
										else
										{
											more = false;
										}
									}
									// The text left after the last cut becomes the final row; it
									// is the whole query when no cut was made.
									conditionsList.Add(query);
									this.connection.SetRowCount(conditionsList.GetCount());
									for (int conditionsIndex = 0; conditionsIndex < conditionsList.GetCount(); conditionsIndex++)
									{
										this.connection.SelectRow(conditionsIndex);
										for (int rowIndex = 0; rowIndex < this.connection.GetColumnCount(); rowIndex++)
										{
											if (this.connection.GetColumnName(rowIndex).ToLower().Equals("text"))
											{
												// CodedError is true only across SetCellValue. If
												// that call throws, the catch still sees it set and
												// can report the prepared message with code 500.
												this.CodedError = true;
												this.ErrorMessage = "Failed on condition \"" + conditionsList.GetItem(conditionsIndex) + "\". The entered condition exceeds the maximum length allowed by SAP. Please enter a shorter condition. The allowed length is: " + this.connection.GetColumnLength(0) + ", the entered length is: " + StringHelpers.EmptyIfNull(conditionsList.GetString(conditionsIndex)).Length + ".";
												this.ErrorCode = 500;
												this.connection.SetCellValue(rowIndex, conditionsList.GetString(conditionsIndex));
												this.CodedError = false;
											}
										}
									}
								}
							}
						}
					}
					// The table name is upper-cased here, unlike in the row-count operation.
					this.connection.SetImport("QUERY_TABLE", input.GetInput("Table").ToUpper());
					// NoData is only read on this set-up path; "X" asks the module for no data
					// rows.
					noData = StringHelpers.ParseBool(input.GetInput("NoData"), false);
					if (noData)
					{
						this.connection.SetImport("NO_DATA", "X");
					}
					if (!StringHelpers.IsNullOrEmpty(input.GetInput("ConnectionGuid")))
					{
						// The connection is cached before Execute. Later calls with this guid run
						// with the FIELDS, OPTIONS and imports this call set, changing only the
						// paging below.
						SapConnectionOperationBase.CachedConnections.Set(input.GetInput("ConnectionGuid"), this.connection);
					}
				}
				if (!StringHelpers.IsNullOrEmpty(input.GetInput("RowCount")))
				{
					// RowCount and RowIndex are passed as text, unchecked, on both paths, so a
					// reused connection can page; for example, RowIndex 100 with RowCount 50 asks
					// for the next 50 lines after skipping 100.
					this.connection.SetImport("ROWCOUNT", input.GetInput("RowCount"));
				}
				if (!StringHelpers.IsNullOrEmpty(input.GetInput("RowIndex")))
				{
					this.connection.SetImport("ROWSKIPS", input.GetInput("RowIndex"));
				}
				// As in set-up, CodedError stays false around the main call so only condition-writing
				// failures use the coded error.
				this.CodedError = false;
				this.connection.Execute();
				this.CodedError = false;
			}
			catch (System.Exception e)
			{
				string message = e.Message;
				// The hint is added only when the SAP message names DATA_BUFFER_EXCEEDED.
				if(message.IndexOf("DATA_BUFFER_EXCEEDED") != -1)
				{
					message += " You may only select limited columns at a time to avoid exceeding the SAP row buffer. Please select fewer columns and try again.";
				}
				// The coded error is used only when CodedError is still true and an RFCUrl input
				// is present. It carries ErrorCode and ErrorMessage. Every other failure becomes
				// an EngineException carrying just the message text.
				if (this.CodedError && !StringHelpers.IsNullOrEmpty(input.GetInput("RFCUrl")))
				{
					object[] args = new object[]
					{
						this.ErrorCode,
						this.ErrorMessage
					};
					throw Messages.CreateError("GetTable", "ERROR: {0}. Message: {1}", args);
				}
				throw new EngineException(message);
			}
			finally
			{
				// Runs on success and on failure, and also for cached connections; the results
				// below are read from the connection object after this.
				this.connection.Close();
			}
			// Builds the column layout from the FIELDS table: name, offset and length for each
			// row, decoded with charset when it is set.
			ValueList fields = new ValueList();
			// With no FIELDS table, both arrays and the field list stay empty, so each DATA line
			// gives an empty row.
			int[] fieldOffsets = new int[0];
			int[] lengths = new int[0];
			string fieldName = "";
			for (int i = 0; i < this.connection.GetTableCount(); i++)
			{
				this.connection.SelectTable(i);
				if (this.connection.GetTableName().ToLower().Equals("fields"))
				{
					// Offsets and lengths are indexed by FIELDS row, while names are appended to
					// fields. They line up as long as every FIELDS row has exactly one FIELDNAME
					// cell.
					fieldOffsets = new int[this.connection.GetRowCount()];
					lengths = new int[this.connection.GetRowCount()];
					for (int j = 0; j < this.connection.GetRowCount(); j++)
					{
						this.connection.SelectRow(j);
						for (int k = 0; k < this.connection.GetColumnCount(); k++)
						{
							fieldName = this.connection.GetColumnName(k).ToLower();
							if (fieldName.Equals("fieldname"))
							{
								if (!StringHelpers.IsNullOrEmpty(this.charset))
								{
									fields.Add(StringHelpers.ReadTextInCharset(this.connection.GetCellValue(k), this.charset).Trim());
								}
								else
								{
									fields.Add(StringHelpers.EmptyIfNull(this.connection.GetCellValue(k)).Trim());
								}
							}
							else
							{
								if (fieldName.Equals("length"))
								{
									if (!StringHelpers.IsNullOrEmpty(this.charset))
									{
										// int.Parse throws on a length or offset that is not
										// numeric; this happens after the connection is released
										// and outside the catch.
										lengths[j] = int.Parse(StringHelpers.ReadTextInCharset(this.connection.GetCellValue(k), this.charset).Trim());
									}
									else
									{
										lengths[j] = int.Parse(StringHelpers.EmptyIfNull(this.connection.GetCellValue(k)).Trim());
									}
								}
								else
								{
									if (fieldName.Equals("offset"))
									{
										if (!StringHelpers.IsNullOrEmpty(this.charset))
										{
											fieldOffsets[j] = int.Parse(StringHelpers.ReadTextInCharset(this.connection.GetCellValue(k), this.charset).Trim());
										}
										else
										{
											fieldOffsets[j] = int.Parse(StringHelpers.EmptyIfNull(this.connection.GetCellValue(k)).Trim());
										}
									}
								}
							}
						}
					}
				}
			}
			// This is the context's current row, the same object EndRow later copies and clears.
			ColumnDescriptor actualoutput = input.GetCurrentRow();
			NamedValues fieldCache = new NamedValues();
			// The name-to-position cache is filled from the fields, so the column schema is there
			// also with NoData or when no row comes back.
			for (int k = 0; k < fields.GetCount(); k++)
			{
				fieldCache.Set(fields.GetString(k), k);
			}
			actualoutput.SetPositional(true);
			actualoutput.SetPositions(fieldCache);
			if (!noData)
			{
				for (int i = 0; i < this.connection.GetTableCount(); i++)
				{
					this.connection.SelectTable(i);
					if (this.connection.GetTableName().ToLower().Equals("data"))
					{
						for (int j = 0; j < this.connection.GetRowCount(); j++)
						{
							// Values are added in field order, matching the name-to-position map
							// set above.
							ValueList row = new ValueList(fields.GetCount());
							this.connection.SelectRow(j);
							for (int k = 0; k < fields.GetCount(); k++)
							{
								// Each value is cut from the data line at the field's offset. A
								// line long enough for offset+length gives the full slice; a
								// shorter line gives what is left after the offset; a line ending
								// at or before the offset gives "". For example, offset 10 and
								// length 5 on a 12-character line gives 2 characters.
								int offset = fieldOffsets[k];
								int currentLength = lengths[k];
								string value = "";
								// This uses a strict greater-than, so a line exactly offset+length
								// long falls to the second branch, which returns the same full
								// slice.
								if (this.connection.GetCellValue(0).Length > offset + currentLength)
								{
									if (!StringHelpers.IsNullOrEmpty(this.charset))
									{
										value = StringHelpers.SliceBytes(this.connection.GetCellValue(0), offset, currentLength, this.charset);
									}
									else
									{
										value = StringHelpers.Slice(this.connection.GetCellValue(0), offset, currentLength);
									}
								}
								else
								{
									if (this.connection.GetCellValue(0).Length > offset)
									{
										if (!StringHelpers.IsNullOrEmpty(this.charset))
										{
											value = StringHelpers.SliceBytes(this.connection.GetCellValue(0), offset, -offset + this.connection.GetCellValue(0).Length, this.charset);
										}
										else
										{
											value = StringHelpers.Slice(this.connection.GetCellValue(0), offset, -offset + this.connection.GetCellValue(0).Length);
										}
									}
								}
								row.Add(value);
							}
							// EndRow stores a copy of the current row and clears it, so every DATA
							// line becomes one emitted row.
							actualoutput.SetValues(row);
							input.EndRow();
						}
					}
				}
			}
		}
		/// <summary>
		/// Same parsing as in the row-count operation: null or empty gives an empty array,
		/// otherwise names are split on commas and trimmed.
		/// </summary>
		protected internal string[] ParseColumnList(IOperationContext pInput, string pProp)
		{
			string s = pInput.GetInput(pProp);
			string[] result;
			// Null and "" both give an empty array; " A , B " gives ["A", "B"].
			if (s == null)
			{
				result = new string[0];
			}
			else
			{
				if ("".Equals(s))
				{
					result = new string[0];
				}
				else
				{
					string[] cols = StringHelpers.Split(s, ",");
					string[] newCols = new string[cols.Length];
					for (int i = 0; i < cols.Length; i++)
					{
						newCols[i] = cols[i].Trim();
					}
					result = newCols;
				}
			}
			return result;
		}
	}
}
