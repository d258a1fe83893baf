/*
 * Describes the fields of one saved query, emitting one row per output field and per input field.
 * After ReadFields, output fields are read into records first, and each name is mapped to its list
 * position. Each input whose field name is already mapped is merged into that output record, and
 * any other input becomes its own record. The list is then written out in order, outputs first,
 * skipping records without a name. Errors take the same coded-error or EngineException path as
 * listing, and sapQuery is closed in every case.
 */
using System;
using MelmeTro;
using WELRERIO.Common;
namespace App.Collections
{
	internal class QueryInfoOperation: SapOperationBase , IOperation
	{
		public string GetDescription()
		{
			// Returns the metadata text; unlike listing, it marks UserGroup and Query as required
			// and declares no wildcard default for them.
			return "<rsb:info desc='Get columns and data from a table.'>" + InfoText.NewLine + "<input name=internalconfig#     desc='Sets a configuration setting on component.'/><input name='UserGroup' desc='The user group to return queries for.' required='true' /><input name='Query' desc='The name of the query.' required='true'/><input name='Workspace' desc='The workspace to use when executing the query.' values='Global,Local' default='Global'/><output name='FieldClass' desc='The class of the query field.'/><output name='FieldName' desc='The name of the query field.'/><output name='FieldApiName' desc='The api name of the query field.'/><output name='FieldDescription' desc='The description of the query field.'/><output name='FieldType' desc='The type of the query field.'/><output name='FieldInputIndex' desc='The index of the input for the query. When executing a query, the field index, not name, is used to specify an input.'/><output name='FieldDecimals' desc='The decimals response value of the query field.'/><output name='FieldLength' desc='The length of the query field.'/></rsb:info>";
		}
		public void ExecuteQueryInfo(IOperationContext input)
		{
			try
			{
				this.CreateQuery(input);
				// UserGroup and Query are passed on as given, with no default and no empty check
				// here.
				string userGroup = input.GetInput("UserGroup");
				// The workspace mapping matches listing: empty or 'global' gives 1, 'local' gives
				// 0, and anything else sets nothing.
				if (StringHelpers.IsNullOrEmpty(input.GetInput("Workspace")))
				{
					this.sapQuery.SetWorkspace(1);
				}
				else
				{
					if (input.GetInput("Workspace").ToLower().Equals("global"))
					{
						this.sapQuery.SetWorkspace(1);
					}
					else
					{
						if (input.GetInput("Workspace").ToLower().Equals("local"))
						{
							this.sapQuery.SetWorkspace(0);
						}
					}
				}
				// Query and user group must be set before ReadFields() runs, since the field lists read
				// below come from that call.
				this.sapQuery.SetQuery(input.GetInput("Query"));
				this.sapQuery.SetUserGroup(userGroup);
				this.sapQuery.ReadFields();
				// create vector of structs...
				ItemVector<QueryFieldRecord> fields = new ItemVector<QueryFieldRecord>();
				// Create hash of names and their index in the vector
				NamedValues fieldLookups = new NamedValues();
				// parse the results
				int j = 0;
				while (j < this.sapQuery.GetOutputCount())
				{
					string nameType = this.GetTypeName(this.sapQuery.GetOutputType(j));
					QueryFieldRecord fi = new QueryFieldRecord();
					fi.FieldName = this.sapQuery.GetOutputName(j).Trim();
					fi.FieldType = nameType;
					fi.FieldDescription = this.sapQuery.GetOutputDescription(j).Trim();
					fi.FieldDecimals = this.sapQuery.GetOutputDecimals(j);
					// Output records start with an empty input index and API name; a merged input
					// below may fill in the index.
					fi.FieldInputIndex = "";
					fi.FieldLength = this.sapQuery.GetOutputLength(j);
					fi.FieldClass = "output";
					// The lookup stores position j, which equals the record's index in fields
					// because outputs are added in the same order; for example, the third output
					// maps to 2.
					fieldLookups.Set(fi.FieldName, j);
					fields.Add(fi);
					j++;
				}
				// Processes the inputs.
				j = 0;
				while (j < this.sapQuery.GetInputCount())
				{
					QueryFieldRecord fi = new QueryFieldRecord();
					// SelectInput makes input j current, and the Get calls below that take no
					// index read from it.
					this.sapQuery.SelectInput(j);
					if (fieldLookups.ContainsKey(this.sapQuery.GetInputFieldName()))
					{
						// The stored position is read back through a string and parsed to an int
						// to fetch the matching output record.
						int index = StringHelpers.ParseInt(fieldLookups.Get(this.sapQuery.GetInputFieldName()) + "");
						// QueryFieldRecord is a class, so changes to fi here update the record
						// already held in fields, and nothing is added again.
						fi = fields.GetItem(index);
						fi.FieldInputIndex = this.sapQuery.GetInputIndex() + "";
						if (!StringHelpers.IsNullOrEmpty(this.sapQuery.GetInputText()))
						{
							// The input text fills the description only when the output had none,
							// so an output's own description is kept.
							if (StringHelpers.IsNullOrEmpty(fi.FieldDescription))
							{
								fi.FieldDescription = this.sapQuery.GetInputText();
							}
						}
					}
					else
					{
						string nameType = this.GetTypeName(this.sapQuery.GetInputType());
						fi.FieldName = this.sapQuery.GetInputFieldName().Trim();
						fi.FieldApiName = this.sapQuery.GetInputApiName().Trim();
						fi.FieldDescription = this.sapQuery.GetInputText().Trim();
						fi.FieldType = nameType;
						fi.FieldInputIndex = this.sapQuery.GetInputIndex() + "";
						fi.FieldLength = this.sapQuery.GetInputLength();
						fi.FieldClass = "input";
						// Inputs with no matching output are appended after all outputs, so they
						// are emitted last, in input order.
						fields.Add(fi);
					}
					j++;
				}
				for (int k = 0; k < fields.GetCount(); k++)
				{
					QueryFieldRecord fi = fields.GetItem(k);
					// Records with an empty field name produce no row; this includes an output
					// whose name trimmed to empty.
					if (!StringHelpers.IsNullOrEmpty(fi.FieldName))
					{
						input.SetRowValue("FieldClass", fi.FieldClass);
						input.SetRowValue("FieldName", fi.FieldName);
						input.SetRowValue("FieldApiName", fi.FieldApiName);
						input.SetRowValue("FieldDescription", fi.FieldDescription);
						input.SetRowValue("FieldType", fi.FieldType);
						input.SetRowValue("FieldInputIndex", fi.FieldInputIndex);
						input.SetRowValue("FieldDecimals", fi.FieldDecimals + "");
						input.SetRowValue("FieldLength", fi.FieldLength + "");
						input.EndRow();
					}
				}
			}
			catch (System.Exception e)
			{
				string message = e.Message;
				// The coded error is used only when CodedError is set and an RFCUrl was given; otherwise
				// the original message is rethrown as EngineException.
				if (this.CodedError && !StringHelpers.IsNullOrEmpty(input.GetInput("RFCUrl")))
				{
					object[] args = new object[]
					{
						this.ErrorCode,
						this.ErrorMessage
					};
					throw Messages.CreateError("Get Query Info", "ERROR: {0}. Message: {1}", args);
				}
				throw new EngineException(message);
			}
			finally
			{
				this.sapQuery.Close();
			}
		}
		/// <summary>
		/// Holds the collected metadata of one field; strings start empty and numbers start at 0,
		/// so unset values are written as empty text or 0.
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
