// Stand-in for an SAP system (not SAP): its tables (data files) and the read-table function modules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SapStandIn
{
	/// <summary>
	/// A tab-separated data file: lines starting with '#' are skipped, the first other line names the columns.
	/// </summary>
	public class DataFile
	{
		public List<string> Columns = new List<string>();
		public List<string[]> Rows = new List<string[]>();

		public static DataFile Load(string path)
		{
			DataFile file = new DataFile();
			bool header = true;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				if (line.StartsWith("#") || line.Length == 0)
				{
					continue;
				}
				if (header)
				{
					file.Columns.AddRange(line.Split('\t'));
					header = false;
				}
				else
				{
					file.Rows.Add(line.Split('\t'));
				}
			}
			return file;
		}

		public int ColumnIndex(string column)
		{
			return this.Columns.FindIndex(c => string.Equals(c, column, StringComparison.OrdinalIgnoreCase));
		}

		public string Get(string[] row, string column)
		{
			int index = this.ColumnIndex(column);
			return index >= 0 && index < row.Length ? row[index] : "";
		}
	}

	/// <summary>
	/// The tables named in DD02L: transparent tables from their data files, views from their
	/// definition files (view field, base table, base field) over one base table.
	/// </summary>
	public class TableStore
	{
		readonly DataFile dd03l;
		readonly Dictionary<string, DataFile> tables = new Dictionary<string, DataFile>(StringComparer.Ordinal);

		public TableStore(string directory)
		{
			DataFile dd02l = DataFile.Load(Path.Combine(directory, "DD02L.tsv"));
			this.dd03l = DataFile.Load(Path.Combine(directory, "DD03L.tsv"));
			foreach (string[] row in dd02l.Rows)
			{
				if (dd02l.Get(row, "TABCLASS") == "TRANSP")
				{
					this.tables[row[0]] = DataFile.Load(Path.Combine(directory, row[0] + ".tsv"));
				}
			}
			foreach (string[] row in dd02l.Rows)
			{
				if (dd02l.Get(row, "TABCLASS") == "VIEW")
				{
					DataFile definition = DataFile.Load(Path.Combine(directory, row[0] + ".tsv"));
					DataFile view = new DataFile();
					DataFile baseTable = this.tables[definition.Get(definition.Rows[0], "BASETABLE")];
					foreach (string[] field in definition.Rows)
					{
						view.Columns.Add(definition.Get(field, "VIEWFIELD"));
					}
					foreach (string[] baseRow in baseTable.Rows)
					{
						string[] viewRow = new string[view.Columns.Count];
						for (int i = 0; i < viewRow.Length; i++)
						{
							viewRow[i] = baseTable.Get(baseRow, definition.Get(definition.Rows[i], "BASEFIELD"));
						}
						view.Rows.Add(viewRow);
					}
					this.tables[row[0]] = view;
				}
			}
		}

		/// <summary>
		/// The data folder next to the assembly (its original place, not a shadow copy), else next to the program.
		/// </summary>
		public static string DataDirectory()
		{
			string nextToAssembly = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TableStore).Assembly.CodeBase).LocalPath), "data");
			if (File.Exists(Path.Combine(nextToAssembly, "DD02L.tsv")))
			{
				return nextToAssembly;
			}
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
		}

		// Table names are matched exactly, as the dictionary holds them (upper case).
		public bool Exists(string name)
		{
			return this.tables.ContainsKey(name);
		}

		public DataFile Rows(string name)
		{
			return this.tables[name];
		}

		/// <summary>
		/// The fields of a table from DD03L, in POSITION order; Length is LENG (characters).
		/// </summary>
		public List<StructureField> Fields(string name)
		{
			List<KeyValuePair<int, StructureField>> found = new List<KeyValuePair<int, StructureField>>();
			foreach (string[] row in this.dd03l.Rows)
			{
				if (this.dd03l.Get(row, "TABNAME") == name)
				{
					StructureField field = new StructureField();
					field.Name = this.dd03l.Get(row, "FIELDNAME");
					field.Exid = this.dd03l.Get(row, "INTTYPE");
					field.Length = int.Parse(this.dd03l.Get(row, "LENG"), CultureInfo.InvariantCulture);
					field.Decimals = int.Parse(this.dd03l.Get(row, "DECIMALS"), CultureInfo.InvariantCulture);
					found.Add(new KeyValuePair<int, StructureField>(int.Parse(this.dd03l.Get(row, "POSITION"), CultureInfo.InvariantCulture), field));
				}
			}
			found.Sort((a, b) => a.Key.CompareTo(b.Key));
			return found.ConvertAll(pair => pair.Value);
		}
	}

	/// <summary>
	/// RFC_READ_TABLE and Z_CUSTOM_READ_TABLE: the chosen fields of the rows that match OPTIONS,
	/// each row one work area with the fields at their offsets, padded to their lengths.
	/// </summary>
	public static class ReadTable
	{
		public static void Run(RfcCall call, TableStore store, int workAreaLength, bool exportRowCount)
		{
			string tableName = call.Import("QUERY_TABLE").Trim();
			if (!store.Exists(tableName))
			{
				throw new RfcException("TABLE_NOT_AVAILABLE");
			}
			DataFile table = store.Rows(tableName);
			List<StructureField> allFields = store.Fields(tableName);
			List<StructureField> fields = new List<StructureField>();
			foreach (Dictionary<string, string> wanted in call.Table("FIELDS"))
			{
				string name = RfcCall.Cell(wanted, "FIELDNAME").Trim();
				if (name.Length == 0)
				{
					continue;
				}
				StructureField field = allFields.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
				if (field == null)
				{
					throw new RfcException("FIELD_NOT_VALID");
				}
				fields.Add(field);
			}
			if (fields.Count == 0)
			{
				fields = allFields;
			}
			// DELIMITER ' ' is the initial value: no delimiter
			string delimiter = call.Import("DELIMITER");
			delimiter = delimiter.Trim().Length == 0 ? "" : delimiter.Substring(0, 1);
			int[] offsets = new int[fields.Count];
			int width = 0;
			for (int i = 0; i < fields.Count; i++)
			{
				offsets[i] = width;
				width += fields[i].Length + (i < fields.Count - 1 ? delimiter.Length : 0);
			}
			if (width > workAreaLength)
			{
				throw new RfcException("DATA_BUFFER_EXCEEDED");
			}
			StringBuilder options = new StringBuilder();
			foreach (Dictionary<string, string> option in call.Table("OPTIONS"))
			{
				options.Append(RfcCall.Cell(option, "TEXT"));
			}
			Func<string[], bool> condition = new Condition(options.ToString(), table).Parse();
			List<string[]> matches = table.Rows.FindAll(row => condition(row));

			List<Dictionary<string, string>> fieldRows = call.Table("FIELDS");
			fieldRows.Clear();
			for (int i = 0; i < fields.Count; i++)
			{
				Dictionary<string, string> row = new Dictionary<string, string>();
				row["FIELDNAME"] = fields[i].Name;
				row["OFFSET"] = offsets[i].ToString("D6", CultureInfo.InvariantCulture);
				row["LENGTH"] = fields[i].Length.ToString("D6", CultureInfo.InvariantCulture);
				row["TYPE"] = fields[i].Exid;
				// FIELDTEXT is always left empty in this stub, whereas the real RFC_READ_TABLE
				// fills it with the field's description text.
				row["FIELDTEXT"] = "";
				fieldRows.Add(row);
			}
			List<Dictionary<string, string>> data = call.Table("DATA");
			data.Clear();
			int skip = Math.Max(0, Number(call.Import("ROWSKIPS")));
			int count = Math.Max(0, Number(call.Import("ROWCOUNT")));
			bool noData = call.Import("NO_DATA").Trim().Length > 0;
			for (int r = skip; !noData && r < matches.Count && (count == 0 || r < skip + count); r++)
			{
				StringBuilder workArea = new StringBuilder();
				for (int i = 0; i < fields.Count; i++)
				{
					if (i > 0)
					{
						workArea.Append(delimiter);
					}
					string value = table.Get(matches[r], fields[i].Name);
					workArea.Append(value.Length > fields[i].Length ? value.Substring(0, fields[i].Length) : value.PadRight(fields[i].Length));
				}
				Dictionary<string, string> row = new Dictionary<string, string>();
				row["WA"] = workArea.ToString();
				data.Add(row);
			}
			if (exportRowCount)
			{
				call.Exports["TABLE_ROWS"] = matches.Count.ToString(CultureInfo.InvariantCulture);
			}
		}

		static int Number(string text)
		{
			int value;
			return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
		}
	}

	/// <summary>
	/// An Open SQL condition: FIELD = 'v', FIELD &lt;&gt; 'v', FIELD LIKE 'p' (% any text, _ one character),
	/// AND, OR and parentheses. Field names and keywords are case-insensitive; '' is a quote inside a literal.
	/// Anything else raises OPTION_NOT_VALID. An empty condition matches every row.
	/// </summary>
	class Condition
	{
		readonly List<string> tokens = new List<string>();
		readonly DataFile table;
		int next;

		public Condition(string text, DataFile table)
		{
			this.table = table;
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (char.IsWhiteSpace(c))
				{
					i++;
				}
				else if (c == '(' || c == ')' || c == '=')
				{
					this.tokens.Add(c.ToString());
					i++;
				}
				else if (c == '<' && i + 1 < text.Length && text[i + 1] == '>')
				{
					this.tokens.Add("<>");
					i += 2;
				}
				else if (c == '\'')
				{
					// a literal keeps its opening quote as a marker
					StringBuilder literal = new StringBuilder("'");
					i++;
					while (true)
					{
						if (i >= text.Length)
						{
							throw new RfcException("OPTION_NOT_VALID");
						}
						if (text[i] == '\'' && i + 1 < text.Length && text[i + 1] == '\'')
						{
							literal.Append('\'');
							i += 2;
						}
						else if (text[i] == '\'')
						{
							i++;
							break;
						}
						else
						{
							literal.Append(text[i++]);
						}
					}
					this.tokens.Add(literal.ToString());
				}
				else if (char.IsLetterOrDigit(c) || c == '_' || c == '/')
				{
					int start = i;
					while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '/'))
					{
						i++;
					}
					this.tokens.Add(text.Substring(start, i - start));
				}
				else
				{
					throw new RfcException("OPTION_NOT_VALID");
				}
			}
		}

		public Func<string[], bool> Parse()
		{
			if (this.tokens.Count == 0)
			{
				return row => true;
			}
			Func<string[], bool> condition = this.Or();
			if (this.next != this.tokens.Count)
			{
				throw new RfcException("OPTION_NOT_VALID");
			}
			return condition;
		}

		Func<string[], bool> Or()
		{
			Func<string[], bool> left = this.And();
			while (this.IsKeyword("OR"))
			{
				this.next++;
				Func<string[], bool> first = left;
				Func<string[], bool> second = this.And();
				left = row => first(row) || second(row);
			}
			return left;
		}

		Func<string[], bool> And()
		{
			Func<string[], bool> left = this.Comparison();
			while (this.IsKeyword("AND"))
			{
				this.next++;
				Func<string[], bool> first = left;
				Func<string[], bool> second = this.Comparison();
				left = row => first(row) && second(row);
			}
			return left;
		}

		Func<string[], bool> Comparison()
		{
			string token = this.Take();
			if (token == "(")
			{
				Func<string[], bool> inner = this.Or();
				if (this.Take() != ")")
				{
					throw new RfcException("OPTION_NOT_VALID");
				}
				return inner;
			}
			int column = this.table.ColumnIndex(token);
			if (token.StartsWith("'") || column < 0)
			{
				throw new RfcException("OPTION_NOT_VALID");
			}
			string op = this.Take().ToUpperInvariant();
			string literal = this.Take();
			if (!literal.StartsWith("'"))
			{
				throw new RfcException("OPTION_NOT_VALID");
			}
			// character comparisons ignore trailing spaces
			string value = literal.Substring(1).TrimEnd(' ');
			Func<string[], string> cell = row => column < row.Length ? row[column].TrimEnd(' ') : "";
			// Only =, <> and LIKE are handled, joined by AND, OR and parentheses; NOT and other
			// operators such as >, <=, BETWEEN or IN, which the real RFC_READ_TABLE accepts in
			// OPTIONS, raise OPTION_NOT_VALID in this stub.
			switch (op)
			{
				case "=":
					return row => cell(row) == value;
				case "<>":
					return row => cell(row) != value;
				case "LIKE":
					StringBuilder pattern = new StringBuilder("^");
					foreach (char c in value)
					{
						pattern.Append(c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()));
					}
					Regex like = new Regex(pattern.Append('$').ToString(), RegexOptions.Singleline);
					return row => like.IsMatch(cell(row));
				default:
					throw new RfcException("OPTION_NOT_VALID");
			}
		}

		bool IsKeyword(string keyword)
		{
			return this.next < this.tokens.Count && string.Equals(this.tokens[this.next], keyword, StringComparison.OrdinalIgnoreCase);
		}

		string Take()
		{
			if (this.next >= this.tokens.Count)
			{
				throw new RfcException("OPTION_NOT_VALID");
			}
			return this.tokens[this.next++];
		}
	}
}
