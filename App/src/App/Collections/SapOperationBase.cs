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
		protected internal static NamedValues CachedConnections = new NamedValues();

		// The function module call.
		protected internal SapConnection connection = null;

		// The charset that SAP's text is read in, or null.
		protected internal string charset = null;

		// Whether a failure is reported as the coded error, with its code and message.
		protected internal bool CodedError
		{
			get { return this.connection != null && this.connection.CodedError; }
			set { this.connection.CodedError = value; }
		}

		protected internal int ErrorCode
		{
			get { return this.connection.ErrorCode; }
			set { this.connection.ErrorCode = value; }
		}

		protected internal string ErrorMessage
		{
			get { return this.connection.ErrorMessage; }
			set { this.connection.ErrorMessage = value; }
		}

		// Starts the call on the connection properties.
		protected internal void CreateConnection(IOperationContext input)
		{
			this.connection = new SapConnection(input);
			string charset = input.GetInput("Charset");

			if (!StringHelpers.IsNullOrEmpty(charset))
				this.charset = charset.Equals("DEFAULT", StringComparison.OrdinalIgnoreCase) ? Encoding.Default.WebName : charset;
		}
	}

	// Base of the operations that work on SAP queries.
	internal class SapOperationBase
	{
		// The query object.
		protected internal SapQuery sapQuery = null;

		// Whether a failure is reported as the coded error, with its code and message.
		protected internal bool CodedError
		{
			get { return this.sapQuery != null && this.sapQuery.Connection.CodedError; }
		}

		protected internal int ErrorCode
		{
			get { return this.sapQuery.Connection.ErrorCode; }
		}

		protected internal string ErrorMessage
		{
			get { return this.sapQuery.Connection.ErrorMessage; }
		}

		// Starts the query object on the connection properties.
		protected internal void CreateQuery(IOperationContext input)
		{
			this.sapQuery = new SapQuery(input);
		}

		// The type name of an SAP type letter.
		protected internal string GetTypeName(string type)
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
