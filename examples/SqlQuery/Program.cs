// Runs the SQL given on the command line through the provider and prints the rows, tab-separated:
//   mono SqlQuery.exe "<connection string>" "<sql>"
using System;
using System.Data.CData.SAP;

namespace SqlQuery
{
	static class Program
	{
		static int Main(string[] args)
		{
			// A wrong number of arguments prints the usage line and exits with 2.
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: SqlQuery.exe \"<connection string>\" \"<sql>\"");
				return 2;
			}

			try
			{
				using (SAPConnection connection = new SAPConnection(args[0]))
				{
					connection.Open();
					SAPCommand command = new SAPCommand(args[1], connection);

					using (SAPDataReader reader = command.ExecuteReader())
					{
						// Runs at least once, so every result set prints its header line even when
						// it has no rows.
						do
						{
							string[] names = new string[reader.FieldCount];

							for (int i = 0; i < names.Length; i++)
								names[i] = reader.GetName(i);

							Console.WriteLine(string.Join("\t", names));

							while (reader.Read())
							{
								string[] values = new string[reader.FieldCount];

								for (int i = 0; i < values.Length; i++)
									values[i] = Convert.ToString(reader.GetValue(i));

								Console.WriteLine(string.Join("\t", values));
							}
						}
						while (reader.NextResult());
					}
				}

				return 0;
			}
			catch (Exception e)
			{
				// Any failure prints only the message and exits with 1.
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}
	}
}
