using System;
using System.Text;
using MelmeTro;
using WELRERIO.Common;

namespace App.Collections
{
	// Base of the operations that call one function module through a SapConnection.
	internal class SapConnectionOperationBase
	{
		// Calls kept for later calls with the same ConnectionGuid.
		protected internal static sU H = new sU();

		// The function module call.
		protected internal SapConnection x = null;

		// The charset that SAP's text is read in, or null.
		protected internal string bcq = null;

		// Whether a failure is reported as the coded error, with its code and message.
		protected internal bool c
		{
			get { return this.x != null && this.x.CodedError; }
			set { this.x.CodedError = value; }
		}

		protected internal int bcp
		{
			get { return this.x.ErrorCode; }
			set { this.x.ErrorCode = value; }
		}

		protected internal string M
		{
			get { return this.x.ErrorMessage; }
			set { this.x.ErrorMessage = value; }
		}

		// Starts the call on the connection properties.
		protected internal void q(IOperationContext input)
		{
			this.x = new SapConnection(input);
			string charset = input.cA("Charset");

			if (!StringHelpers.es(charset))
				this.bcq = charset.Equals("DEFAULT", StringComparison.OrdinalIgnoreCase) ? Encoding.Default.WebName : charset;
		}
	}

	// Base of the operations that work on SAP queries.
	internal class SapOperationBase
	{
		// The query object.
		protected internal SapQuery j = null;

		// Whether a failure is reported as the coded error, with its code and message.
		protected internal bool Y
		{
			get { return this.j != null && this.j.Connection.CodedError; }
		}

		protected internal int i
		{
			get { return this.j.Connection.ErrorCode; }
		}

		protected internal string n
		{
			get { return this.j.Connection.ErrorMessage; }
		}

		// Starts the query object on the connection properties.
		protected internal void N(IOperationContext input)
		{
			this.j = new SapQuery(input);
		}

		// The type name of an SAP type letter.
		protected internal string f(string type)
		{
			switch (type == null ? "" : type.Trim())
			{
				case "D":
					return "date";
				case "T":
					return "time";
				case "I":
				case "s":
				case "b":
					return "int";
				case "P":
					return "decimal";
				case "F":
					return "double";
				case "X":
				case "y":
					return "binary";
				default:
					return "string";
			}
		}
	}
}
