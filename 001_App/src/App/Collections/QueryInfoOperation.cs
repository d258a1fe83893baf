using System;
using MelmeTro;
using WELRERIO.Common;
namespace App.Collections
{
	/// <summary>
	/// Describes the fields of one saved query: first the output fields, then its inputs, merged by
	/// field name so a field that is both appears once.
	/// </summary>
	internal class QueryInfoOperation: SapOperationBase , IOperation
	{
		public string GetDescription()
		{
			string n = "<rsb:info desc='Get columns and data from a table.'>" + gym.h + "<input name=internalconfig#     desc='Sets a configuration setting on component.'/><input name='UserGroup' desc='The user group to return queries for.' required='true' /><input name='Query' desc='The name of the query.' required='true'/><input name='Workspace' desc='The workspace to use when executing the query.' values='Global,Local' default='Global'/><output name='FieldClass' desc='The class of the query field.'/><output name='FieldName' desc='The name of the query field.'/><output name='FieldApiName' desc='The api name of the query field.'/><output name='FieldDescription' desc='The description of the query field.'/><output name='FieldType' desc='The type of the query field.'/><output name='FieldInputIndex' desc='The index of the input for the query. When executing a query, the field index, not name, is used to specify an input.'/><output name='FieldDecimals' desc='The decimals response value of the query field.'/><output name='FieldLength' desc='The length of the query field.'/></rsb:info>";
			return n;
		}
		/// <summary>
		/// Emits one row per field with a non-empty name; the connection is released in the finally
		/// block even when reading fails.
		/// </summary>
		public void ExecuteQueryInfo(IOperationContext input)
		{
			try
			{
				this.N(input);
				string userGroup = input.cA("UserGroup");
				// An empty Workspace or "global" selects 1 and "local" selects 0; any other value
				// leaves the workspace as it was.
				bool buffer = !StringHelpers.es(input.cA("Workspace"));
				if (!buffer)
				{
					this.j.KU(1);
				}
				else
				{
					buffer = !input.cA("Workspace").ToLower().Equals("global");
					if (!buffer)
					{
						this.j.KU(1);
					}
					else
					{
						buffer = !input.cA("Workspace").ToLower().Equals("local");
						if (!buffer)
						{
							this.j.KU(0);
						}
					}
				}
				// Query and user group must be set before Z() runs, since the field lists read
				// below come from that call.
				this.j.D(input.cA("Query"));
				this.j.KD(userGroup);
				this.j.Z();
				// create vector of structs...
				vc<QueryFieldRecord> fields = new vc<QueryFieldRecord>();
				// Create hash of names and their index in the vector
				sU fieldLookups = new sU();
				// parse the results
				int j = 0;
				while (j < this.j.o())
				{
					string nameType = this.f(this.j.P(j));
					QueryFieldRecord fi = new QueryFieldRecord();
					fi.FieldName = this.j.o(j).Trim();
					fi.FieldType = nameType;
					fi.FieldDescription = this.j.W(j).Trim();
					fi.FieldDecimals = this.j.L(j);
					fi.FieldInputIndex = "";
					fi.FieldLength = this.j.a(j);
					fi.FieldClass = "output";
					// Records each output field's position so an input of the same name can update
					// that entry instead of adding a duplicate.
					fieldLookups.a(fi.FieldName, j);
					fields.Add(fi);
					j++;
				}
				// Processes the inputs.
				j = 0;
				while (j < this.j.P())
				{
					QueryFieldRecord fi = new QueryFieldRecord();
					this.j.KM(j);
					if (fieldLookups.ContainsKey(this.j.C()))
					{
						// The stored index goes through a string round trip to become an int.
						int index = StringHelpers.et(string.Concat(new object[]
						{
							fieldLookups.a(this.j.C()),
							""
						}));
						// An input that matches an output field keeps class "output" and only
						// gains its input index, plus the input text when the output description
						// is empty.
						fi = fields.x(index);
						fi.FieldInputIndex = string.Concat(new object[]
						{
							this.j.j(),
							""
						});
						if (!StringHelpers.es(this.j.k()))
						{
							if (StringHelpers.es(fi.FieldDescription))
							{
								fi.FieldDescription = this.j.k();
							}
						}
					}
					else
					{
						// An input with no matching output field becomes its own "input" entry
						// appended after all output fields.
						string nameType2 = this.f(this.j.D());
						fi.FieldName = this.j.C().Trim();
						fi.FieldApiName = this.j.t().Trim();
						fi.FieldDescription = this.j.k().Trim();
						fi.FieldType = nameType2;
						fi.FieldInputIndex = string.Concat(new object[]
						{
							this.j.j(),
							""
						});
						fi.FieldLength = this.j.Y();
						fi.FieldClass = "input";
						fields.Add(fi);
					}
					j++;
				}
				for (int k = 0; k < fields.j(); k++)
				{
					QueryFieldRecord fi = fields.x(k);
					// Entries with an empty name are skipped, so nameless fields never produce a
					// row.
					if (!StringHelpers.es(fi.FieldName))
					{
						input.cT("FieldClass", fi.FieldClass);
						input.cT("FieldName", fi.FieldName);
						input.cT("FieldApiName", fi.FieldApiName);
						input.cT("FieldDescription", fi.FieldDescription);
						input.cT("FieldType", fi.FieldType);
						input.cT("FieldInputIndex", fi.FieldInputIndex);
						input.cT("FieldDecimals", string.Concat(new object[]
						{
							fi.FieldDecimals,
							""
						}));
						input.cT("FieldLength", string.Concat(new object[]
						{
							fi.FieldLength,
							""
						}));
						input.BK();
					}
				}
			}
			catch (System.Exception e)
			{
				string message = e.Message;
				// The coded error is used only when Y is set and an RFCUrl was given; otherwise
				// the original message is rethrown as jE.
				if (this.Y && !StringHelpers.es(input.cA("RFCUrl")))
				{
					string q = "Get Query Info";
					string r = "ERROR: {0}. Message: {1}";
					object[] args = new object[]
					{
						this.i,
						this.n
					};
					throw Messages.CreateError(q, r, args);
				}
				throw new jE(message);
			}
			finally
			{
				this.j.G();
			}
		}
		/// <summary>
		/// Holds one field row; strings default to "" and numbers to 0 so unset values are output
		/// as empty or zero rather than null.
		/// </summary>
		internal sealed class QueryFieldRecord
		{
			public string FieldType = "";
			public string FieldDescription = "";
			public string FieldApiName = "";
			public string FieldName = "";
			public string FieldClass = "";
			public string FieldInputIndex = "";
			public int FieldLength = 0;
			public int FieldDecimals = 0;
			public QueryFieldRecord()
			{
			}
		}
	}
}
