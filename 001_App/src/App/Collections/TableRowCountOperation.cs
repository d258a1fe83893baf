using System;
using MelmeTro;
using WELRERIO.Common;
namespace App.Collections
{
	/// <summary>
	/// Counts the rows of a table by calling the read-table function, by default RFC_READ_TABLE,
	/// and reading its TABLE_ROWS result.
	/// </summary>
	internal class TableRowCountOperation: SapConnectionOperationBase , IOperation
	{
		public string GetDescription()
		{
			string n = "<rsb:info desc='Get columns and data from a table.'>" + gym.h + "<input name=internalconfig#     desc='Sets a configuration setting on component.'/><input name='Table' desc='The table to retrieve from SAP.' required='true'/><input name='RowCount' desc='The number of rows to return.'/><input name='RowIndex' desc='The index of the row to start returning data.'/><input name='NoData' desc='Return only the column schema of the table.' values='true, false' default='false'/><input name='Cols' desc='The columns that will constitute the result. These can be comma separated. Default (*) includes all columns.' default='*' required=true/><input name='Query' desc='The query string used to filter rows.'/><input name='ReadTableFunction' desc='The get table function to use in case the user wants to replace RFC_READ_TABLE.' default='RFC_READ_TABLE'/><input name='ConnectionGuid' desc='Optional guid that can be passed in to preserve the connection.'/><output name='Count' desc='The number of rows.'/></rsb:info>";
			return n;
		}
		public void ExecuteRowCount(IOperationContext input)
		{
			bool noData = false;
			try
			{
				// A known ConnectionGuid reuses the cached connection with its parameters already
				// set; only its "data" table is cleared before the call runs again.
				bool reuseConnection = !StringHelpers.es(input.cA("ConnectionGuid")) && SapConnectionOperationBase.H.ContainsKey(input.cA("ConnectionGuid"));
				if (reuseConnection)
				{
					this.x = (SapConnection)SapConnectionOperationBase.H.a(input.cA("ConnectionGuid"));
					if (!this.x.W())
					{
						this.x.Y();
					}
					for (int i = 0; i < this.x.b(); i++)
					{
						this.x.Cy(i);
						if (this.x.t().ToLower().Equals("data"))
						{
							this.x.P(0);
							break;
						}
					}
				}
				else
				{
					this.q(input);
					string grt = "RFC_READ_TABLE";
					bool targetMethodDefinedInRegistry = !StringHelpers.es(input.cA("ReadTableFunction"));
					if (targetMethodDefinedInRegistry)
					{
						grt = input.cA("ReadTableFunction");
					}
					this.x.q(grt);
					// c is false around the set-up call so a failure here does not take the
					// coded-error path.
					this.c = false;
					this.x.k();
					this.c = false;
					// The lower-case "cols" key differs from "Cols" in the row-reading operation;
					// whether this matters depends on how cA matches keys.
					string[] validColumns = this.ParseColumnList(input, "cols");
					// A single "*" means all columns, so no FIELDS rows are sent.
					bool colsAllSelected = validColumns != null && validColumns.Length == 1 && validColumns[0].Equals("*");
					if (colsAllSelected)
					{
						validColumns = null;
					}
					string query = input.cA("Query");
					for (int paramIndex = 0; paramIndex < this.x.b(); paramIndex++)
					{
						this.x.Cy(paramIndex);
						if (this.x.t().ToLower().Equals("fields"))
						{
							// Adds one FIELDS row per requested column and writes the name into
							// its "fieldname" column.
							if (validColumns != null && validColumns.Length > 0)
							{
								this.x.P(validColumns.Length);
								for (int tableIndex = 0; tableIndex < validColumns.Length; tableIndex++)
								{
									this.x.W(tableIndex);
									for (int rowIndex = 0; rowIndex < this.x.P(); rowIndex++)
									{
										if (this.x.M(rowIndex).ToLower().Equals("fieldname"))
										{
											this.x.i(rowIndex, validColumns[tableIndex]);
										}
									}
								}
							}
						}
						else
						{
							if (this.x.t().ToLower().Equals("options"))
							{
								if (query != null && query.Length > 0)
								{
									// Splits the filter after each space, so every piece keeps its
									// trailing space: "A = 1" becomes "A ", "= ", "1". Each piece
									// fills one OPTIONS row.
									bool more = true;
									vj conditionsList = new vj();
									while (more)
									{
										string condition = query.ToUpper();
										int indexOfAND = condition.IndexOf(" ");
										if (indexOfAND > 0)
										{
											conditionsList.Add(ss.J(query, 0, indexOfAND + 1));
											query = ss.v(query, indexOfAND + 1);
										}
										else
										{
											more = false;
										}
									}
									conditionsList.Add(query);
									this.x.P(conditionsList.i());
									for (int conditionsIndex = 0; conditionsIndex < conditionsList.i(); conditionsIndex++)
									{
										this.x.W(conditionsIndex);
										for (int rowIndex = 0; rowIndex < this.x.P(); rowIndex++)
										{
											if (this.x.M(rowIndex).ToLower().Equals("text"))
											{
												// c is true only while a condition is written, so a
												// failure on an over-long condition is reported
												// through the coded error that holds this message
												// and 500.
												this.c = true;
												this.M = string.Concat(new object[]
												{
													"Failed on condition \"",
													conditionsList.P(conditionsIndex),
													"\". The entered condition exceeds the maximum length allowed by SAP. Please enter a shorter condition. The allowed length is: ",
													this.x.C(0),
													", the entered length is: ",
													StringHelpers.pb((string)conditionsList.P(conditionsIndex)).Length,
													"."
												});
												this.bcp = 500;
												this.x.i(rowIndex, (string)conditionsList.P(conditionsIndex));
												this.c = false;
											}
										}
									}
								}
							}
						}
					}
					this.x.j("QUERY_TABLE", input.cA("Table"));
					noData = StringHelpers.o(input.cA("NoData"), false);
					if (noData)
					{
						this.x.j("NO_DATA", "X");
					}
					if (!StringHelpers.es(input.cA("ConnectionGuid")))
					{
						// Caches the fully prepared connection under the guid so later calls skip
						// the set-up above.
						SapConnectionOperationBase.H.a(input.cA("ConnectionGuid"), this.x);
					}
				}
				// Row count and row skip are applied on every call, including reused connections.
				bool buffer = !StringHelpers.es(input.cA("RowCount"));
				if (buffer)
				{
					this.x.j("ROWCOUNT", input.cA("RowCount"));
				}
				if (!StringHelpers.es(input.cA("RowIndex")))
				{
					this.x.j("ROWSKIPS", input.cA("RowIndex"));
				}
				this.c = false;
				this.x.G();
				this.c = false;
			}
			catch (System.Exception e)
			{
				string message = e.Message;
				// A buffer overflow reported by the call gets extra advice added to its message.
				if (message.IndexOf("DATA_BUFFER_EXCEEDED") != -1)
				{
					message += Messages.Format("{0} SAP row buffer exceeded. Fewer columns must be selected.", new object[0]);
				}
				if (this.c && !StringHelpers.es(input.cA("RFCUrl")))
				{
					string q = "Get Row Count";
					string r = "ERROR: {0}. Message: {1}";
					object[] args = new object[]
					{
						this.bcp,
						this.M
					};
					throw Messages.CreateError(q, r, args);
				}
				throw new jE(message);
			}
			finally
			{
				this.x.U();
			}
			bool availableRows = false;
			// Only the first TABLE_ROWS result is output; if none is found, the call fails with an
			// error.
			for (int i = 0; i < this.x.s(); i++)
			{
				string field = this.x.i(i).ToUpper();
				if (field.Equals("TABLE_ROWS"))
				{
					input.cT("Count", StringHelpers.pR(this.x.N(i)));
					input.BK();
					availableRows = true;
					break;
				}
			}
			if (!availableRows)
			{
				throw Messages.CreateError("Get Row Count", "The row count could not be determined. Make sure the custom RFC_READ_TABLE has been added.", new object[0]);
			}
		}
		/// <summary>
		/// Null or empty input gives an empty array, and each comma-separated name is trimmed: " A,
		/// B" becomes {"A","B"}.
		/// </summary>
		protected internal string[] ParseColumnList(IOperationContext pInput, string pProp)
		{
			string s = pInput.cA(pProp);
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
					string[] cols = StringHelpers.SG(s, ",");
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
