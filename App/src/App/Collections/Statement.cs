using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace App.Collections
{
	// One statement of a command text: a SELECT, an EXEC of a procedure, or an INSERT, UPDATE or
	// DELETE, of which only the verb and the table are kept (they are refused when run).
	internal class Statement
	{
		public string Verb;
		public string TableName;
		public string ProcedureName;
		// The name = value inputs of an EXEC; null when the command's parameters are the inputs.
		public List<NamedParameter> ProcedureInputs;
		private StatementMetadata select;

		// Parses one statement.
		public static Statement Parse(string sql)
		{
			Statement[] statements = Statement.ParseAll(sql);

			if (statements.Length != 1)
				throw StatementParser.Error("Exactly one statement was expected.");

			return statements[0];
		}

		// Parses the statements of a command text, separated by ';'.
		public static Statement[] ParseAll(string sql)
		{
			return new StatementParser(sql).ParseStatements();
		}

		// A call of a procedure whose inputs are the command's parameters.
		public static Statement Procedure(string name)
		{
			Statement statement = new Statement();
			statement.Verb = "EXEC";
			statement.ProcedureName = name.Trim();

			return statement;
		}

		public bool IsProcedure
		{
			get { return this.Verb == "EXEC"; }
		}

		// The SELECT, or null.
		public StatementMetadata GetSelectStatement()
		{
			return this.select;
		}

		// The LIMIT clause of a SELECT, or null.
		public string GetLimitClause()
		{
			return this.select != null && this.select.Limit >= 0 ? "LIMIT " + this.select.Limit : null;
		}

		internal void SetSelect(StatementMetadata select)
		{
			this.select = select;
			this.Verb = "SELECT";
			this.TableName = select.TableName;
		}
	}

	// A query with the parameters it runs with.
	internal class QueryBase
	{
		public ItemList<QueryParameter> Parameters;
	}

	// A SELECT: TableName the table, Where the WHERE condition (or null).
	internal class StatementMetadata : QueryBase
	{
		public string TableName;
		public Condition Where;
		// The selected columns; null for *.
		public List<SelectColumn> Columns;
		// The LIMIT, or -1.
		public int Limit = -1;
	}

	// One selected column.
	internal class SelectColumn
	{
		public string Name;
		public string Alias;
		public bool Quoted;

		// The name of the result column.
		public string OutputName
		{
			get { return this.Alias != null ? this.Alias : this.Name; }
		}

		// The SAP field: unquoted names are case-insensitive and SAP's are upper case.
		public string FieldName
		{
			get { return this.Quoted ? this.Name : this.Name.ToUpperInvariant(); }
		}
	}

	// Where a condition reads its column and parameter values.
	internal class RowSource
	{
		public virtual bool TryGetColumn(string name, out string value)
		{
			value = null;
			return false;
		}

		public virtual bool TryGetParameter(string name, out string value)
		{
			value = null;
			return false;
		}
	}

	// A WHERE condition: AND, OR, or a comparison of a column with a literal or @parameter.
	internal class Condition
	{
		public string Kind;
		public Condition Left;
		public Condition Right;
		public string Column;
		public bool ColumnQuoted;
		public string Value;
		public bool IsParameter;

		// Evaluates the condition; a comparison whose column or parameter the source does not
		// know may match, so it counts as true.
		public object Matches(RowSource source)
		{
			return this.Evaluate(source);
		}

		private bool Evaluate(RowSource source)
		{
			if (this.Kind == "AND")
				return this.Left.Evaluate(source) && this.Right.Evaluate(source);

			if (this.Kind == "OR")
				return this.Left.Evaluate(source) || this.Right.Evaluate(source);

			string columnValue;
			string value = this.Value;

			if (!source.TryGetColumn(this.Column, out columnValue))
				return true;

			if (this.IsParameter && !source.TryGetParameter(this.Value, out value))
				return true;

			// As in SQL, a comparison with null is not true.
			if (columnValue == null || value == null)
				return false;

			if (this.Kind == "LIKE")
				return Regex.IsMatch(columnValue, ToRegex(value), RegexOptions.IgnoreCase | RegexOptions.Singleline);

			bool equal = string.Equals(columnValue, value, StringComparison.OrdinalIgnoreCase);

			return this.Kind == "=" ? equal : !equal;
		}

		private static string ToRegex(string pattern)
		{
			StringBuilder regex = new StringBuilder("^");

			foreach (char c in pattern)
			{
				if (c == '%')
					regex.Append(".*");
				else if (c == '_')
					regex.Append('.');
				else
					regex.Append(Regex.Escape(c.ToString()));
			}

			return regex.Append('$').ToString();
		}

		// The condition in SAP's Open SQL form: upper-case field names, values as quoted literals.
		public string ToOpenSql(ItemList<QueryParameter> parameters)
		{
			if (this.Kind == "AND" || this.Kind == "OR")
				return this.OpenSqlOperand(this.Left, parameters) + " " + this.Kind + " " + this.OpenSqlOperand(this.Right, parameters);

			string value = this.Value;

			if (this.IsParameter)
				value = ParameterHelpers.ValueOf(parameters, this.Value);

			string field = this.ColumnQuoted ? this.Column : this.Column.ToUpperInvariant();

			return field + " " + this.Kind + " '" + StringHelpers.EmptyIfNull(value).Replace("'", "''") + "'";
		}

		// An OR inside an AND keeps its parentheses.
		private string OpenSqlOperand(Condition operand, ItemList<QueryParameter> parameters)
		{
			string text = operand.ToOpenSql(parameters);

			return this.Kind == "AND" && operand.Kind == "OR" ? "( " + text + " )" : text;
		}
	}

	// A name = value pair: a condition of a WHERE or an input of an EXEC.
	internal class NamedParameter
	{
		public string Name;
		// The value, or the @parameter's name when IsParameter() is true.
		public string Value;
		private bool isParameter;

		public NamedParameter(string name, string value, bool isParameter)
		{
			this.Name = name;
			this.Value = value;
			this.isParameter = isParameter;
		}

		// The value names a parameter.
		public bool IsParameter()
		{
			return this.isParameter;
		}
	}

	// A parameter of a command.
	internal class QueryParameter
	{
		public string Name;
		public object Value;

		public QueryParameter(string name, object value)
		{
			this.Name = name;
			this.Value = value;
		}
	}

	internal static class ParameterHelpers
	{
		// The name = value condition on a column, among the conditions that must all hold.
		public static NamedParameter FindEquality(Condition condition, string name)
		{
			if (condition == null || condition.Kind == "OR")
				return null;

			if (condition.Kind == "AND")
			{
				NamedParameter found = ParameterHelpers.FindEquality(condition.Left, name);

				return found != null ? found : ParameterHelpers.FindEquality(condition.Right, name);
			}

			if (condition.Kind == "=" && string.Equals(condition.Column, name, StringComparison.OrdinalIgnoreCase))
				return new NamedParameter(condition.Column, condition.Value, condition.IsParameter);

			return null;
		}

		// A parameter by name; the leading @ and the case do not matter.
		public static QueryParameter FindParameter(ItemList<QueryParameter> parameters, string name)
		{
			if (parameters == null)
				return null;

			foreach (QueryParameter parameter in parameters)
			{
				if (string.Equals(parameter.Name.TrimStart('@'), name.TrimStart('@'), StringComparison.OrdinalIgnoreCase))
					return parameter;
			}

			return null;
		}

		// A parameter's value as text; a missing parameter is a 400 error.
		public static string ValueOf(ItemList<QueryParameter> parameters, string name)
		{
			QueryParameter parameter = ParameterHelpers.FindParameter(parameters, name);

			if (parameter == null)
				throw MetadataException.Create(400, MessageFormatter.Format("Parameter {0} was not found in the parameter collection.", new object[]{name}));

			return StringHelpers.ToText(parameter.Value);
		}

		// A data type name as the schema tables show it.
		public static string NormalizeTypeName(string typeName)
		{
			return typeName.Trim().ToLowerInvariant() == "bool" ? "boolean" : typeName.Trim();
		}
	}

	// Reads statements from a command text.
	internal class StatementParser
	{
		private class Token
		{
			// W word, Q quoted name, S string, N number, P @parameter, Y symbol, E end.
			public char Kind;
			public string Text;
		}

		private static readonly string[] Reserved = { "SELECT", "FROM", "WHERE", "LIMIT", "AS", "AND", "OR", "LIKE" };
		private List<Token> tokens = new List<Token>();
		private int position = 0;

		public StatementParser(string sql)
		{
			this.Tokenize(sql == null ? "" : sql);
		}

		public static Exception Error(string message, params object[] args)
		{
			return MetadataException.Create(400, MessageFormatter.Format(message, args));
		}

		private void Tokenize(string sql)
		{
			int i = 0;

			while (i < sql.Length)
			{
				char c = sql[i];
				int start = i;

				if (char.IsWhiteSpace(c))
				{
					i++;
					continue;
				}

				if (c == '\'')
				{
					StringBuilder text = new StringBuilder();

					for (i++; ; i++)
					{
						if (i >= sql.Length)
							throw Error("Unterminated string literal at position {0}.", start);

						if (sql[i] == '\'')
						{
							if (i + 1 < sql.Length && sql[i + 1] == '\'')
								i++;
							else
								break;
						}

						text.Append(sql[i]);
					}

					this.Add('S', text.ToString());
					i++;
				}
				else if (c == '[' || c == '"' || c == '`')
				{
					int end = sql.IndexOf(c == '[' ? ']' : c, i + 1);

					if (end < 0)
						throw Error("Unterminated quoted name at position {0}.", start);

					this.Add('Q', sql.Substring(i + 1, end - i - 1));
					i = end + 1;
				}
				else if (c == '@' || char.IsLetterOrDigit(c) || c == '_')
				{
					for (i++; i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#' || (char.IsDigit(c) && sql[i] == '.')); i++)
					{
					}

					string text = sql.Substring(start, i - start);

					if (c == '@' && text.Length == 1)
						throw Error("A parameter name is missing at position {0}.", start);

					this.Add(c == '@' ? 'P' : char.IsDigit(c) ? 'N' : 'W', text);
				}
				else if ((c == '<' || c == '!') && i + 1 < sql.Length && sql[i + 1] == (c == '<' ? '>' : '='))
				{
					this.Add('Y', "<>");
					i += 2;
				}
				else if ("=(),;*".IndexOf(c) >= 0)
				{
					this.Add('Y', c.ToString());
					i++;
				}
				else
				{
					throw Error("Unexpected character '{0}' at position {1}.", c, i);
				}
			}

			this.Add('E', "");
		}

		private void Add(char kind, string text)
		{
			Token token = new Token();
			token.Kind = kind;
			token.Text = text;
			this.tokens.Add(token);
		}

		private Token Peek
		{
			get { return this.tokens[this.position]; }
		}

		private Token Next()
		{
			Token token = this.tokens[this.position];

			if (token.Kind != 'E')
				this.position++;

			return token;
		}

		private bool IsWord(string word)
		{
			return this.Peek.Kind == 'W' && string.Equals(this.Peek.Text, word, StringComparison.OrdinalIgnoreCase);
		}

		private bool IsSymbol(string symbol)
		{
			return this.Peek.Kind == 'Y' && this.Peek.Text == symbol;
		}

		private Exception Unexpected(string expected)
		{
			string found = this.Peek.Kind == 'E' ? "the end of the statement" : "'" + this.Peek.Text + "'";

			return Error("Syntax error: {0} expected, found {1}.", expected, found);
		}

		private void Expect(string symbol)
		{
			if (!this.IsSymbol(symbol))
				throw this.Unexpected("'" + symbol + "'");

			this.Next();
		}

		private void ExpectWord(string word)
		{
			if (!this.IsWord(word))
				throw this.Unexpected(word);

			this.Next();
		}

		// A name: a word or a quoted name.
		private string Name(string what, out bool quoted)
		{
			quoted = this.Peek.Kind == 'Q';

			if (!quoted && (this.Peek.Kind != 'W' || Array.IndexOf(Reserved, this.Peek.Text.ToUpperInvariant()) >= 0))
				throw this.Unexpected(what);

			return this.Next().Text;
		}

		public Statement[] ParseStatements()
		{
			List<Statement> statements = new List<Statement>();

			while (this.Peek.Kind != 'E')
			{
				if (this.IsSymbol(";"))
				{
					this.Next();
					continue;
				}

				statements.Add(this.ParseStatement());

				if (this.Peek.Kind != 'E')
					this.Expect(";");
			}

			if (statements.Count == 0)
				throw Error("The command text holds no statement.");

			return statements.ToArray();
		}

		private Statement ParseStatement()
		{
			Statement statement = new Statement();
			bool quoted;

			if (this.IsWord("SELECT"))
			{
				statement.SetSelect(this.ParseSelect());
			}
			else if (this.IsWord("EXEC") || this.IsWord("EXECUTE"))
			{
				this.Next();
				statement.Verb = "EXEC";
				statement.ProcedureName = this.Name("a procedure name", out quoted);
				statement.ProcedureInputs = this.ParseInputs();
			}
			else if (this.IsWord("INSERT") || this.IsWord("UPDATE") || this.IsWord("DELETE"))
			{
				statement.Verb = this.Next().Text.ToUpperInvariant();

				if (statement.Verb != "UPDATE")
					this.ExpectWord(statement.Verb == "INSERT" ? "INTO" : "FROM");

				statement.TableName = this.Name("a table name", out quoted);

				// The rest is not read: only SELECT and EXEC statements are run.
				while (this.Peek.Kind != 'E' && !this.IsSymbol(";"))
					this.Next();
			}
			else
			{
				throw this.Unexpected("SELECT or EXEC");
			}

			return statement;
		}

		private StatementMetadata ParseSelect()
		{
			StatementMetadata select = new StatementMetadata();
			bool quoted;

			this.ExpectWord("SELECT");

			if (this.IsSymbol("*"))
			{
				this.Next();
			}
			else
			{
				select.Columns = new List<SelectColumn>();

				do
				{
					if (select.Columns.Count > 0)
						this.Next();

					SelectColumn column = new SelectColumn();
					column.Name = this.Name("a column name", out column.Quoted);

					if (this.IsWord("AS"))
					{
						this.Next();
						column.Alias = this.Name("an alias", out quoted);
					}

					select.Columns.Add(column);
				}
				while (this.IsSymbol(","));
			}

			this.ExpectWord("FROM");
			select.TableName = this.Name("a table name", out quoted);

			if (this.IsWord("WHERE"))
			{
				this.Next();
				select.Where = this.ParseOr();
			}

			if (this.IsWord("LIMIT"))
			{
				this.Next();

				if (this.Peek.Kind != 'N' || !int.TryParse(this.Peek.Text, out select.Limit))
					throw this.Unexpected("a row count");

				this.Next();
			}

			return select;
		}

		private Condition ParseOr()
		{
			Condition condition = this.ParseAnd();

			while (this.IsWord("OR"))
			{
				this.Next();
				condition = Combine("OR", condition, this.ParseAnd());
			}

			return condition;
		}

		private Condition ParseAnd()
		{
			Condition condition = this.ParseComparison();

			while (this.IsWord("AND"))
			{
				this.Next();
				condition = Combine("AND", condition, this.ParseComparison());
			}

			return condition;
		}

		private static Condition Combine(string kind, Condition left, Condition right)
		{
			Condition condition = new Condition();
			condition.Kind = kind;
			condition.Left = left;
			condition.Right = right;

			return condition;
		}

		private Condition ParseComparison()
		{
			if (this.IsSymbol("("))
			{
				this.Next();
				Condition inner = this.ParseOr();
				this.Expect(")");

				return inner;
			}

			Condition condition = new Condition();
			condition.Column = this.Name("a column name", out condition.ColumnQuoted);

			if (this.IsSymbol("=") || this.IsSymbol("<>") || this.IsWord("LIKE"))
				condition.Kind = this.Next().Text.ToUpperInvariant();
			else
				throw this.Unexpected("=, <> or LIKE");

			if (this.Peek.Kind != 'S' && this.Peek.Kind != 'N' && this.Peek.Kind != 'P')
				throw this.Unexpected("a value or @parameter");

			condition.IsParameter = this.Peek.Kind == 'P';
			condition.Value = this.Next().Text;

			return condition;
		}

		// The name = value inputs of an EXEC; names may start with @.
		private List<NamedParameter> ParseInputs()
		{
			List<NamedParameter> inputs = new List<NamedParameter>();
			bool quoted;

			while (this.Peek.Kind != 'E' && !this.IsSymbol(";"))
			{
				if (inputs.Count > 0)
					this.Expect(",");

				string name = this.Peek.Kind == 'P' ? this.Next().Text.Substring(1) : this.Name("an input name", out quoted);
				this.Expect("=");

				if (this.Peek.Kind != 'S' && this.Peek.Kind != 'N' && this.Peek.Kind != 'P' && this.Peek.Kind != 'W')
					throw this.Unexpected("a value or @parameter");

				bool isParameter = this.Peek.Kind == 'P';
				inputs.Add(new NamedParameter(name, this.Next().Text, isParameter));
			}

			return inputs;
		}
	}
}
