// Stand-in for an SAP system (not SAP): the function modules it serves, their interfaces and structures.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SapStandIn
{
	/// <summary>
	/// One parameter of a function module. TypeName is the structure of a table or structured
	/// parameter, otherwise a data element.
	/// </summary>
	public class Parameter
	{
		public string ParamClass;
		public string Name;
		public string TypeName;
		public string Exid = "";
		public int Length;
		public bool Optional;
	}

	public class StructureField
	{
		public string Name;
		public string Exid;
		public int Length;
		public int Decimals;
	}

	public class FunctionInterface
	{
		public string Name;
		public List<Parameter> Parameters = new List<Parameter>();

		public Parameter Find(string name)
		{
			foreach (Parameter parameter in this.Parameters)
			{
				if (string.Equals(parameter.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return parameter;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Runs the served function modules; every answer is computed from the call and the data files.
	/// </summary>
	public class FunctionModules
	{
		// Function name, then one entry per parameter: class (I import, E export, T table), name,
		// type (a letter and a length for elementary ones, the structure for tables), "opt" when optional.
		static readonly string[][] InterfaceDefinitions =
		{
			new[] { "RFC_PING" },
			new[] { "RFC_GET_FUNCTION_INTERFACE", "I FUNCNAME C30", "T PARAMS RFC_FUNINT" },
			new[] { "RFC_GET_STRUCTURE_DEFINITION", "I TABNAME C30", "E TABLENGTH I", "T FIELDS RFC_FIELDS" },
			new[] { "RFC_READ_TABLE", "I QUERY_TABLE C30", "I DELIMITER C1 opt", "I NO_DATA C1 opt", "I ROWSKIPS I opt", "I ROWCOUNT I opt",
				"T OPTIONS RFC_DB_OPT opt", "T FIELDS RFC_DB_FLD opt", "T DATA TAB512" },
			new[] { "Z_CUSTOM_READ_TABLE", "I QUERY_TABLE C30", "I DELIMITER C1 opt", "I NO_DATA C1 opt", "I ROWSKIPS I opt", "I ROWCOUNT I opt",
				"E TABLE_ROWS I", "T OPTIONS RFC_DB_OPT opt", "T FIELDS RFC_DB_FLD opt", "T DATA TAB2048" },
			new[] { "RSAQ_REMOTE_QUERY_CATALOG", "I WORKSPACE C1 opt", "I GENERIC_QUERYNAME C20 opt", "I GENERIC_USERGROUP C12 opt",
				"T QUERYCATALOG AQQCAT" },
			new[] { "RSAQ_REMOTE_QUERY_FIELDLIST", "I WORKSPACE C1 opt", "I QUERY C20", "I USERGROUP C12",
				"T FIELDS AQQFLD", "T SEL_FIELDS AQQSEL" },
		};

		// Structure name, then its fields: name and type (a letter, then the length; I is 4 bytes).
		static readonly string[][] StructureDefinitions =
		{
			new[] { "RFC_FUNINT", "PARAMCLASS C1", "PARAMETER C30", "TABNAME C30", "FIELDNAME C30", "EXID C1", "POSITION I", "OFFSET I",
				"INTLENGTH I", "DECIMALS I", "DEFAULT C21", "PARAMTEXT C79", "OPTIONAL C1" },
			new[] { "RFC_FIELDS", "TABNAME C30", "FIELDNAME C30", "POSITION I", "OFFSET I", "INTLENGTH I", "DECIMALS I", "EXID C1" },
			new[] { "RFC_DB_OPT", "TEXT C72" },
			new[] { "RFC_DB_FLD", "FIELDNAME C30", "OFFSET N6", "LENGTH N6", "TYPE C1", "FIELDTEXT C60" },
			new[] { "TAB512", "WA C512" },
			new[] { "TAB2048", "WA C2048" },
			new[] { "AQQCAT", "QUERY C20", "NUM C12", "QTEXT C60", "VARIANT C14" },
			new[] { "AQQFLD", "FNAME C30", "FDESC C60", "FTYPE C1", "FLENGTH I", "FDECIMALS I" },
			new[] { "AQQSEL", "FNAME C30", "SPNAME C8", "SPTEXT C60", "FTYPE C1", "FLENGTH I", "SPINDEX I" },
		};

		readonly Dictionary<string, FunctionInterface> interfaces = new Dictionary<string, FunctionInterface>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, List<StructureField>> structures = new Dictionary<string, List<StructureField>>(StringComparer.OrdinalIgnoreCase);
		readonly TableStore store;
		readonly DataFile queries;
		readonly DataFile queryFields;

		public FunctionModules(string dataDirectory)
		{
			this.store = new TableStore(dataDirectory);
			this.queries = DataFile.Load(System.IO.Path.Combine(dataDirectory, "queries.tsv"));
			this.queryFields = DataFile.Load(System.IO.Path.Combine(dataDirectory, "queryfields.tsv"));
			foreach (string[] definition in StructureDefinitions)
			{
				List<StructureField> fields = new List<StructureField>();
				for (int i = 1; i < definition.Length; i++)
				{
					string[] parts = definition[i].Split(' ');
					StructureField field = new StructureField();
					field.Name = parts[0];
					field.Exid = parts[1].Substring(0, 1);
					field.Length = TypeLength(parts[1]);
					fields.Add(field);
				}
				this.structures[definition[0]] = fields;
			}
			foreach (string[] definition in InterfaceDefinitions)
			{
				FunctionInterface function = new FunctionInterface();
				function.Name = definition[0];
				for (int i = 1; i < definition.Length; i++)
				{
					string[] parts = definition[i].Split(' ');
					Parameter parameter = new Parameter();
					parameter.ParamClass = parts[0];
					parameter.Name = parts[1];
					parameter.Optional = parts.Length > 3 && parts[3] == "opt";
					if (parameter.ParamClass == "T")
					{
						parameter.TypeName = parts[2];
						parameter.Length = StructureLength(this.structures[parts[2]]);
					}
					else
					{
						parameter.Exid = parts[2].Substring(0, 1);
						parameter.Length = TypeLength(parts[2]);
						parameter.TypeName = parameter.Exid == "I" ? "INT4" : parameter.Exid == "N" ? "NUMC" + parameter.Length : "CHAR" + parameter.Length;
					}
					function.Parameters.Add(parameter);
				}
				this.interfaces[function.Name] = function;
			}
		}

		public FunctionInterface Find(string name)
		{
			FunctionInterface function;
			return this.interfaces.TryGetValue(name, out function) ? function : null;
		}

		public List<StructureField> Structure(string name)
		{
			List<StructureField> fields;
			return this.structures.TryGetValue(name, out fields) ? fields : null;
		}

		public void Run(RfcCall call)
		{
			switch (call.Name.ToUpperInvariant())
			{
				case "RFC_PING":
					break;
				case "RFC_GET_FUNCTION_INTERFACE":
					this.GetFunctionInterface(call);
					break;
				case "RFC_GET_STRUCTURE_DEFINITION":
					this.GetStructureDefinition(call);
					break;
				case "RFC_READ_TABLE":
					ReadTable.Run(call, this.store, 512, false);
					break;
				case "Z_CUSTOM_READ_TABLE":
					ReadTable.Run(call, this.store, 2048, true);
					break;
				case "RSAQ_REMOTE_QUERY_CATALOG":
					this.QueryCatalog(call);
					break;
				case "RSAQ_REMOTE_QUERY_FIELDLIST":
					this.QueryFieldList(call);
					break;
				// Only the seven modules in InterfaceDefinitions are answered here. Any other name
				// throws FU_NOT_FOUND, while an SAP system runs every module it has.
				default:
					throw new RfcException("FU_NOT_FOUND");
			}
		}

		void GetFunctionInterface(RfcCall call)
		{
			FunctionInterface function = this.Find(call.Import("FUNCNAME").Trim());
			if (function == null)
			{
				throw new RfcException("FU_NOT_FOUND");
			}
			List<Dictionary<string, string>> rows = call.Table("PARAMS");
			rows.Clear();
			int position = 0;
			foreach (Parameter parameter in function.Parameters)
			{
				position++;
				Dictionary<string, string> row = new Dictionary<string, string>();
				row["PARAMCLASS"] = parameter.ParamClass;
				row["PARAMETER"] = parameter.Name;
				row["TABNAME"] = parameter.TypeName;
				row["EXID"] = parameter.Exid;
				row["POSITION"] = Text(position);
				row["OFFSET"] = "0";
				row["INTLENGTH"] = Text(parameter.Length);
				row["DECIMALS"] = "0";
				row["OPTIONAL"] = parameter.Optional ? "X" : "";
				rows.Add(row);
			}
		}

		void GetStructureDefinition(RfcCall call)
		{
			string name = call.Import("TABNAME").Trim();
			List<StructureField> fields = this.Structure(name);
			if (fields == null)
			{
				// a table of the dictionary is a structure too
				fields = this.store.Exists(name) ? this.store.Fields(name) : null;
			}
			if (fields == null)
			{
				throw new RfcException("NOT_FOUND");
			}
			List<Dictionary<string, string>> rows = call.Table("FIELDS");
			rows.Clear();
			int offset = 0;
			for (int i = 0; i < fields.Count; i++)
			{
				Dictionary<string, string> row = new Dictionary<string, string>();
				row["TABNAME"] = name.ToUpperInvariant();
				row["FIELDNAME"] = fields[i].Name;
				row["POSITION"] = Text(i + 1);
				row["OFFSET"] = Text(offset);
				row["INTLENGTH"] = Text(fields[i].Length);
				row["DECIMALS"] = Text(fields[i].Decimals);
				row["EXID"] = fields[i].Exid;
				rows.Add(row);
				offset += fields[i].Length;
			}
			call.Exports["TABLENGTH"] = Text(offset);
		}

		void QueryCatalog(RfcCall call)
		{
			bool global = IsGlobal(call);
			Regex queryPattern = Wildcard(call.Import("GENERIC_QUERYNAME"));
			Regex groupPattern = Wildcard(call.Import("GENERIC_USERGROUP"));
			List<Dictionary<string, string>> rows = call.Table("QUERYCATALOG");
			rows.Clear();
			foreach (string[] query in this.queries.Rows)
			{
				if ((this.queries.Get(query, "WORKSPACE") == "GLOBAL") != global
					|| !queryPattern.IsMatch(this.queries.Get(query, "QUERY"))
					|| !groupPattern.IsMatch(this.queries.Get(query, "USERGROUP")))
				{
					continue;
				}
				List<string> variants = new List<string>();
				foreach (string variant in this.queries.Get(query, "VARIANTS").Split(','))
				{
					if (variant.Trim().Length > 0)
					{
						variants.Add(variant.Trim());
					}
				}
				if (variants.Count == 0)
				{
					variants.Add("");
				}
				foreach (string variant in variants)
				{
					Dictionary<string, string> row = new Dictionary<string, string>();
					row["QUERY"] = this.queries.Get(query, "QUERY");
					row["NUM"] = this.queries.Get(query, "USERGROUP");
					row["QTEXT"] = this.queries.Get(query, "QTEXT");
					row["VARIANT"] = variant;
					rows.Add(row);
				}
			}
		}

		void QueryFieldList(RfcCall call)
		{
			string workspace = IsGlobal(call) ? "GLOBAL" : "LOCAL";
			string queryName = call.Import("QUERY").Trim();
			string userGroup = call.Import("USERGROUP").Trim();
			bool found = false;
			foreach (string[] query in this.queries.Rows)
			{
				found |= this.queries.Get(query, "WORKSPACE") == workspace
					&& string.Equals(this.queries.Get(query, "QUERY"), queryName, StringComparison.OrdinalIgnoreCase)
					&& string.Equals(this.queries.Get(query, "USERGROUP"), userGroup, StringComparison.OrdinalIgnoreCase);
			}
			if (!found)
			{
				throw new RfcException("QUERY_NOT_FOUND");
			}
			List<Dictionary<string, string>> outputs = call.Table("FIELDS");
			List<Dictionary<string, string>> selections = call.Table("SEL_FIELDS");
			outputs.Clear();
			selections.Clear();
			foreach (string[] field in this.queryFields.Rows)
			{
				if (this.queryFields.Get(field, "WORKSPACE") != workspace
					|| !string.Equals(this.queryFields.Get(field, "QUERY"), queryName, StringComparison.OrdinalIgnoreCase)
					|| !string.Equals(this.queryFields.Get(field, "USERGROUP"), userGroup, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				Dictionary<string, string> row = new Dictionary<string, string>();
				row["FNAME"] = this.queryFields.Get(field, "FNAME");
				row["FTYPE"] = this.queryFields.Get(field, "FTYPE");
				row["FLENGTH"] = this.queryFields.Get(field, "FLENGTH");
				if (this.queryFields.Get(field, "KIND") == "SEL")
				{
					row["SPNAME"] = this.queryFields.Get(field, "SPNAME");
					row["SPTEXT"] = this.queryFields.Get(field, "TEXT");
					row["SPINDEX"] = this.queryFields.Get(field, "SPINDEX");
					selections.Add(row);
				}
				else
				{
					row["FDESC"] = this.queryFields.Get(field, "TEXT");
					row["FDECIMALS"] = this.queryFields.Get(field, "FDECIMALS");
					outputs.Add(row);
				}
			}
		}

		// WORKSPACE 'X' is the global area; ' ' or empty the local one.
		static bool IsGlobal(RfcCall call)
		{
			return call.Import("WORKSPACE").Trim().ToUpperInvariant() == "X";
		}

		// A name pattern with * wildcards; empty matches every name.
		static Regex Wildcard(string pattern)
		{
			pattern = pattern.Trim();
			if (pattern.Length == 0)
			{
				pattern = "*";
			}
			StringBuilder regex = new StringBuilder("^");
			foreach (char c in pattern)
			{
				regex.Append(c == '*' ? ".*" : Regex.Escape(c.ToString()));
			}
			return new Regex(regex.Append('$').ToString(), RegexOptions.IgnoreCase);
		}

		static int TypeLength(string type)
		{
			return type == "I" ? 4 : int.Parse(type.Substring(1), CultureInfo.InvariantCulture);
		}

		static int StructureLength(List<StructureField> fields)
		{
			int length = 0;
			foreach (StructureField field in fields)
			{
				length += field.Length;
			}
			return length;
		}

		static string Text(int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
