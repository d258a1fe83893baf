/*
 * Counts the rows of an SAP table by calling a table-reading function and returning its TABLE_ROWS
 * export as one Count row. A first call builds the connection, loads the function's interface,
 * fills the FIELDS and OPTIONS tables from the column list and filter, and sets the table name;
 * with a ConnectionGuid it then caches the connection. A later call with that guid reuses the
 * connection and only clears its DATA table. In both cases RowCount and RowIndex are applied, the
 * function runs, and the connection is closed before exports are read.
 */
using System;
using MelmeTro;
using WELRERIO.Common;
namespace App.Collections
{
	internal class TableRowCountOperation: SapConnectionOperationBase , IOperation
	{
		public string GetDescription()
		{
			return "<rsb:info desc='Get columns and data from a table.'>" + InfoText.NewLine + "<input name=internalconfig#     desc='Sets a configuration setting on component.'/><input name='Table' desc='The table to retrieve from SAP.' required='true'/><input name='RowCount' desc='The number of rows to return.'/><input name='RowIndex' desc='The index of the row to start returning data.'/><input name='NoData' desc='Return only the column schema of the table.' values='true, false' default='false'/><input name='Cols' desc='The columns that will constitute the result. These can be comma separated. Default (*) includes all columns.' default='*' required=true/><input name='Query' desc='The query string used to filter rows.'/><input name='ReadTableFunction' desc='The get table function to use in case the user wants to replace RFC_READ_TABLE.' default='RFC_READ_TABLE'/><input name='ConnectionGuid' desc='Optional guid that can be passed in to preserve the connection.'/><output name='Count' desc='The number of rows.'/></rsb:info>";
		}
		public void ExecuteRowCount(IOperationContext input)
		{
			bool noData = false;
			try
			{
				// Reuse needs both a non-empty ConnectionGuid and an existing cache entry; a guid
				// that is not yet cached takes the set-up path and is cached at its end.
				bool reuseConnection = !StringHelpers.IsNullOrEmpty(input.GetInput("ConnectionGuid")) && SapConnectionOperationBase.CachedConnections.ContainsKey(input.GetInput("ConnectionGuid"));
				if (reuseConnection)
				{
					this.connection = (SapConnection)SapConnectionOperationBase.CachedConnections.Get(input.GetInput("ConnectionGuid"));
					if (!this.connection.IsOpen())
					{
						this.connection.Open();
					}
					// On reuse, only the DATA table is reset to zero rows; columns, filter and
					// table name stay as the earlier call set them.
					for (int i = 0; i < this.connection.GetTableCount(); i++)
					{
						this.connection.SelectTable(i);
						if (this.connection.GetTableName().ToLower().Equals("data"))
						{
							this.connection.SetRowCount(0);
							break;
						}
					}
				}
				else
				{
					this.CreateConnection(input);
					// The function name falls back to RFC_READ_TABLE when ReadTableFunction is
					// empty.
					string readTableFunction = "RFC_READ_TABLE";
					bool targetMethodDefinedInRegistry = !StringHelpers.IsNullOrEmpty(input.GetInput("ReadTableFunction"));
					if (targetMethodDefinedInRegistry)
					{
						readTableFunction = input.GetInput("ReadTableFunction");
					}
					this.connection.SetFunction(readTableFunction);
					// CodedError is false around the set-up call so a failure here does not take the
					// coded-error path.
					this.CodedError = false;
					this.connection.LoadInterface();
					this.CodedError = false;
					// The lower-case "cols" key differs from "Cols" in the row-reading operation;
					// whether this matters depends on how GetInput matches keys.
					string[] validColumns = this.ParseColumnList(input, "cols");
					// A column list of exactly '*' becomes null, and an empty list stays empty; in
					// both cases the FIELDS table is left untouched. For 'A, B' the FIELDS table
					// gets 2 rows, with the fieldname column set to A and B.
					bool colsAllSelected = validColumns != null && validColumns.Length == 1 && validColumns[0].Equals("*");
					if (colsAllSelected)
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
								// An empty or missing Query leaves the OPTIONS table untouched, so
								// no filter is sent.
								if (query != null && query.Length > 0)
								{
									bool more = true;
									ValueList conditionsList = new ValueList();
									// The filter is cut at each space into separate OPTIONS rows.
									// The space is found in an upper-cased copy, but each piece is
									// taken from the original text. For 'A EQ 1' the loop takes
									// pieces ending at 'A' and 'EQ' and stops at '1', which is
									// added after the loop as the third row. A space at position 0
									// ends the loop early and leaves the rest as one row.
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
									conditionsList.Add(query);
									this.connection.SetRowCount(conditionsList.GetCount());
									for (int conditionsIndex = 0; conditionsIndex < conditionsList.GetCount(); conditionsIndex++)
									{
										this.connection.SelectRow(conditionsIndex);
										for (int rowIndex = 0; rowIndex < this.connection.GetColumnCount(); rowIndex++)
										{
											if (this.connection.GetColumnName(rowIndex).ToLower().Equals("text"))
											{
												// CodedError is true only while a condition is written, so a
												// failure on an over-long condition is reported
												// through the coded error that holds this message
												// and 500.
												this.CodedError = true;
												// The message gives the length of column 0 of the
												// selected table as the allowed length, and the
												// condition's length with null counted as 0.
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
					// QUERY_TABLE, and NO_DATA (set to X only when NoData parses true, default
					// false), are set only on the set-up path; a reused connection keeps the
					// values from the call that cached it.
					this.connection.SetImport("QUERY_TABLE", input.GetInput("Table"));
					noData = StringHelpers.ParseBool(input.GetInput("NoData"), false);
					if (noData)
					{
						this.connection.SetImport("NO_DATA", "X");
					}
					if (!StringHelpers.IsNullOrEmpty(input.GetInput("ConnectionGuid")))
					{
						SapConnectionOperationBase.CachedConnections.Set(input.GetInput("ConnectionGuid"), this.connection);
					}
				}
				// RowCount and RowIndex go to ROWCOUNT and ROWSKIPS on both paths, so a reused
				// connection takes the new values on each call.
				if (!StringHelpers.IsNullOrEmpty(input.GetInput("RowCount")))
				{
					this.connection.SetImport("ROWCOUNT", input.GetInput("RowCount"));
				}
				if (!StringHelpers.IsNullOrEmpty(input.GetInput("RowIndex")))
				{
					this.connection.SetImport("ROWSKIPS", input.GetInput("RowIndex"));
				}
				this.CodedError = false;
				this.connection.Execute();
				this.CodedError = false;
			}
			catch (System.Exception e)
			{
				string message = e.Message;
				// A DATA_BUFFER_EXCEEDED failure gets a hint appended telling the caller to select
				// fewer columns.
				if (message.IndexOf("DATA_BUFFER_EXCEEDED") != -1)
				{
					message += Messages.Format("{0} SAP row buffer exceeded. Fewer columns must be selected.", new object[0]);
				}
				if (this.CodedError && !StringHelpers.IsNullOrEmpty(input.GetInput("RFCUrl")))
				{
					object[] args = new object[]
					{
						this.ErrorCode,
						this.ErrorMessage
					};
					throw Messages.CreateError("Get Row Count", "ERROR: {0}. Message: {1}", args);
				}
				throw new EngineException(message);
			}
			finally
			{
				this.connection.Close();
			}
			// Exports are read after the finally block has closed the connection. The first export
			// named TABLE_ROWS in any case is written with its leading zeros trimmed, so
			// 0000000042 becomes 42.
			bool availableRows = false;
			for (int i = 0; i < this.connection.GetExportCount(); i++)
			{
				string field = this.connection.GetExportName(i).ToUpper();
				if (field.Equals("TABLE_ROWS"))
				{
					input.SetRowValue("Count", StringHelpers.TrimLeadingZeros(this.connection.GetExportValue(i)));
					input.EndRow();
					availableRows = true;
					break;
				}
			}
			// With no TABLE_ROWS export, no row is written and an error is thrown instead.
			if (!availableRows)
			{
				throw Messages.CreateError("Get Row Count", "The row count could not be determined. Make sure the custom RFC_READ_TABLE has been added.", new object[0]);
			}
		}
		/// <summary>
		/// Reads one input as a comma-separated list: null or empty gives an empty array, and
		/// otherwise each item is trimmed, so ' A , B' gives A and B.
		/// </summary>
		protected internal string[] ParseColumnList(IOperationContext pInput, string pProp)
		{
			string s = pInput.GetInput(pProp);
			string[] result;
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
