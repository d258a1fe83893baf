/*
 * Lists the saved queries whose name and user group match the given patterns, writing one row per
 * match with its name, user group and variant. CreateQuery prepares sapQuery. The filters and
 * workspace are then set on it, and ListQueries fills the result set that the loop reads by index.
 * Failures are rethrown as either a coded error or an EngineException, and sapQuery is closed
 * whether or not the call succeeds.
 */
using System;
using MelmeTro;
using WELRERIO.Common;
namespace App.Collections
{
	internal class ListQueriesOperation: SapOperationBase , IOperation
	{
		public string GetDescription()
		{
			// Returns the metadata text that declares the inputs and outputs; the '*' and Global
			// defaults it states are the values ExecuteListQueries falls back to.
			return "<rsb:info desc='Get columns and data from a table.'>" + InfoText.NewLine + "<input name=internalconfig#     desc='Sets a configuration setting on component.'/><input name='Query' desc='The name of the query to return results for. The wildcard * character may be used.' default='*' /><input name='UserGroup' desc='The user group to return queries for. The wildcard * character may be used.' default='*' /><input name='Workspace' desc='The workspace to use when executing the query.' values='Global,Local' default='Global'/><output name='QueryName' desc='The name of the query.'/><output name='UserGroup' desc='The user group the query is associated with.'/><output name='Variant' desc='The variant associated with the query.'/></rsb:info>";
		}
		public void ExecuteListQueries(IOperationContext input)
		{
			try
			{
				this.CreateQuery(input);
				// Both filters start as the match-all pattern and are replaced only by a non-empty
				// input, so a missing or empty Query lists every query.
				string userGroup = "*";
				string query = "*";
				if (!StringHelpers.IsNullOrEmpty(input.GetInput("UserGroup")))
				{
					userGroup = input.GetInput("UserGroup");
				}
				if (!StringHelpers.IsNullOrEmpty(input.GetInput("Query")))
				{
					query = input.GetInput("Query");
				}
				// The workspace is 1 when the input is empty or 'global' in any case, and 0 for
				// 'local'; any other text leaves the workspace unset.
				if (StringHelpers.IsNullOrEmpty(input.GetInput("Workspace")))
				{
					this.sapQuery.SetWorkspace(1);
				}
				else
				{
					if (input.GetInput("workspace").ToLower().Equals("global"))
					{
						this.sapQuery.SetWorkspace(1);
					}
					else
					{
						if (input.GetInput("workspace").ToLower().Equals("local"))
						{
							this.sapQuery.SetWorkspace(0);
						}
					}
				}
				this.sapQuery.SetUserGroup(userGroup);
				this.sapQuery.SetQuery(query);
				// The filters must be set before ListQueries() runs; the loop then emits one row per result
				// with name, group and variant.
				this.sapQuery.ListQueries();
				for (int i = 0; i < this.sapQuery.GetQueryCount(); i++)
				{
					input.SetRowValue("QueryName", this.sapQuery.GetQueryName(i));
					input.SetRowValue("UserGroup", this.sapQuery.GetQueryUserGroup(i));
					input.SetRowValue("Variant", this.sapQuery.GetQueryVariant(i));
					input.EndRow();
				}
			}
			catch (System.Exception e)
			{
				string message = e.Message;
				if (this.CodedError && !StringHelpers.IsNullOrEmpty(input.GetInput("RFCUrl")))
				{
					object[] args = new object[]
					{
						this.ErrorCode,
						this.ErrorMessage
					};
					throw Messages.CreateError("ListQueries", "ERROR: {0}. Message: {1}", args);
				}
				throw new EngineException(message);
			}
			finally
			{
				this.sapQuery.Close();
			}
		}

	}
}
