using System;
using MelmeTro;
using WELRERIO.Common;
namespace App.Collections
{
	/// <summary>
	/// Lists saved queries that match a query name and user group; both default to "*" when empty.
	/// </summary>
	internal class ListQueriesOperation: SapOperationBase , IOperation
	{
		public string GetDescription()
		{
			string n = "<rsb:info desc='Get columns and data from a table.'>" + gym.h + "<input name=internalconfig#     desc='Sets a configuration setting on component.'/><input name='Query' desc='The name of the query to return results for. The wildcard * character may be used.' default='*' /><input name='UserGroup' desc='The user group to return queries for. The wildcard * character may be used.' default='*' /><input name='Workspace' desc='The workspace to use when executing the query.' values='Global,Local' default='Global'/><output name='QueryName' desc='The name of the query.'/><output name='UserGroup' desc='The user group the query is associated with.'/><output name='Variant' desc='The variant associated with the query.'/></rsb:info>";
			return n;
		}
		public void ExecuteListQueries(IOperationContext input)
		{
			try
			{
				this.N(input);
				string userGroup = "*";
				string query = "*";
				if (!StringHelpers.es(input.cA("UserGroup")))
				{
					userGroup = input.cA("UserGroup");
				}
				if (!StringHelpers.es(input.cA("Query")))
				{
					query = input.cA("Query");
				}
				bool buffer = !StringHelpers.es(input.cA("Workspace"));
				if (!buffer)
				{
					this.j.KU(1);
				}
				else
				{
					// The lower-case "workspace" key is used here after the check on "Workspace";
					// empty or "global" selects 1, "local" selects 0, and anything else leaves the
					// setting unchanged.
					buffer = !input.cA("workspace").ToLower().Equals("global");
					if (!buffer)
					{
						this.j.KU(1);
					}
					else
					{
						buffer = !input.cA("workspace").ToLower().Equals("local");
						if (!buffer)
						{
							this.j.KU(0);
						}
					}
				}
				this.j.KD(userGroup);
				this.j.D(query);
				// The filters must be set before QX() runs; the loop then emits one row per result
				// with name, group and variant.
				this.j.QX();
				for (int i = 0; i < this.j.H(); i++)
				{
					input.cT("QueryName", this.j.s(i));
					input.cT("UserGroup", this.j.M(i));
					input.cT("Variant", this.j.E(i));
					input.BK();
				}
			}
			catch (System.Exception e)
			{
				string message = e.Message;
				if (this.Y && !StringHelpers.es(input.cA("RFCUrl")))
				{
					string q = "ListQueries";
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

	}
}
