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
			string n = "<rsb:info desc='Get columns and data from a table.'>" + gym.h + "<input name=internalconfig#     desc='Sets a configuration setting on component.'/><input name='Table' desc='The table to retrieve from SAP.' required='true'/><input name='RowCount' desc='The number of rows to return.'/><input name='RowIndex' desc='The index of the row to start returning data.'/><input name='NoData' desc='Return only the column schema of the table.' values='true, false' default='false'/><input name='Cols' desc='The columns that will constitute the result. These can be comma separated. Default (*) includes all columns.' default='*' required=true/><input name='Query' desc='The query string used to filter rows.'/><input name='ReadTableFunction' desc='The get table function to use in case the user wants to replace RFC_READ_TABLE.' default='RFC_READ_TABLE'/><input name='ConnectionGuid' desc='Optional guid that can be passed in to preserve the connection.'/></rsb:info>";
			return n;
		}
		public void FetchTableRows(IOperationContext input)
		{
			bool noData = false;
			try
			{
				if (!StringHelpers.es(input.cA("ConnectionGuid")) && SapConnectionOperationBase.H.ContainsKey(input.cA("ConnectionGuid")))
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
					if (!StringHelpers.es(input.cA("ReadTableFunction")))
					{
						grt = input.cA("ReadTableFunction");
					}
					this.x.q(grt);
					this.c = false;
					this.x.k();
					this.c = false;
					string[] validColumns = this.ParseColumnList(input, "Cols");
					if (validColumns != null && validColumns.Length == 1 && validColumns[0].Equals("*"))
					{
						validColumns = null;
					}
					string query = input.cA("Query");
					for (int paramIndex = 0; paramIndex < this.x.b(); paramIndex++)
					{
						this.x.Cy(paramIndex);
						if (this.x.t().ToLower().Equals("fields"))
						{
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
					// The table name is upper-cased here, unlike in the row-count operation.
					this.x.j("QUERY_TABLE", input.cA("Table").ToUpper());
					noData = StringHelpers.o(input.cA("NoData"), false);
					if (noData)
					{
						this.x.j("NO_DATA", "X");
					}
					if (!StringHelpers.es(input.cA("ConnectionGuid")))
					{
						SapConnectionOperationBase.H.a(input.cA("ConnectionGuid"), this.x);
					}
				}
				bool buffer = !StringHelpers.es(input.cA("RowCount"));
				if (buffer)
				{
					this.x.j("ROWCOUNT", input.cA("RowCount"));
				}
				if (!StringHelpers.es(input.cA("RowIndex")))
				{
					this.x.j("ROWSKIPS", input.cA("RowIndex"));
				}
				// As in set-up, c stays false around the main call so only condition-writing
				// failures use the coded error.
				this.c = false;
				this.x.G();
				this.c = false;
			}
			catch (System.Exception e)
			{
				string message = e.Message;
				if(message.IndexOf("DATA_BUFFER_EXCEEDED") != -1)
				{
					message += " You may only select limited columns at a time to avoid exceeding the SAP row buffer. Please select fewer columns and try again.";
				}
				if (this.c && !StringHelpers.es(input.cA("RFCUrl")))
				{
					string q = "GetTable";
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
			// Builds the column layout from the FIELDS table: name, offset and length for each
			// row, decoded with bcq when it is set.
			vj fields = new vj();
			int[] fieldOffsets = new int[0];
			int[] lengths = new int[0];
			string fieldName = "";
			for (int i = 0; i < this.x.b(); i++)
			{
				this.x.Cy(i);
				if (this.x.t().ToLower().Equals("fields"))
				{
					fieldOffsets = new int[this.x.a()];
					lengths = new int[this.x.a()];
					for (int j = 0; j < this.x.a(); j++)
					{
						this.x.W(j);
						for (int k = 0; k < this.x.P(); k++)
						{
							fieldName = this.x.M(k).ToLower();
							if (fieldName.Equals("fieldname"))
							{
								if (!StringHelpers.es(this.bcq))
								{
									fields.Add(StringHelpers.SD(this.x.j(k), this.bcq).Trim());
								}
								else
								{
									fields.Add(StringHelpers.em(this.x.j(k)).Trim());
								}
							}
							else
							{
								if (fieldName.Equals("length"))
								{
									if (!StringHelpers.es(this.bcq))
									{
										// int.Parse throws on a length or offset that is not
										// numeric; this happens after the connection is released
										// and outside the catch.
										lengths[j] = int.Parse(StringHelpers.SD(this.x.j(k), this.bcq).Trim());
									}
									else
									{
										lengths[j] = int.Parse(StringHelpers.em(this.x.j(k)).Trim());
									}
								}
								else
								{
									if (fieldName.Equals("offset"))
									{
										if (!StringHelpers.es(this.bcq))
										{
											fieldOffsets[j] = int.Parse(StringHelpers.SD(this.x.j(k), this.bcq).Trim());
										}
										else
										{
											fieldOffsets[j] = int.Parse(StringHelpers.em(this.x.j(k)).Trim());
										}
									}
								}
							}
						}
					}
				}
			}
			ColumnDescriptor actualoutput = input.BO();
			sU fieldCache = new sU();
			// The name-to-position cache is filled from the fields, so the column schema is there
			// also with NoData or when no row comes back.
			for (int k = 0; k < fields.i(); k++)
			{
				fieldCache.a(fields.s(k), k);
			}
			actualoutput.By(true);
			actualoutput.Bd(fieldCache);
			if (!noData)
			{
				for (int i = 0; i < this.x.b(); i++)
				{
					this.x.Cy(i);
					if (this.x.t().ToLower().Equals("data"))
					{
						for (int j = 0; j < this.x.a(); j++)
						{
							vj row = new vj(fields.i());
							this.x.W(j);
							for (int k = 0; k < fields.i(); k++)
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
								if (this.x.j(0).Length > offset + currentLength)
								{
									if (!StringHelpers.es(this.bcq))
									{
										value = StringHelpers.R(this.x.j(0), offset, currentLength, this.bcq);
									}
									else
									{
										value = StringHelpers.M(this.x.j(0), offset, currentLength);
									}
								}
								else
								{
									if (this.x.j(0).Length > offset)
									{
										if (!StringHelpers.es(this.bcq))
										{
											value = StringHelpers.R(this.x.j(0), offset, -offset + this.x.j(0).Length, this.bcq);
										}
										else
										{
											value = StringHelpers.M(this.x.j(0), offset, -offset + this.x.j(0).Length);
										}
									}
								}
								row.Add(value);
							}
							actualoutput.BI(row);
							input.BK();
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
