using System;
using App.Collections;
namespace MelmeTro
{
	/// <summary>
	/// Text shared by the operations' rsb:info descriptions.
	/// </summary>
	internal static class InfoText
	{
		public const string NewLine = "\n";
	}
	/// <summary>
	/// An operation's own error, raised with a message that Messages has already translated.
	/// </summary>
	internal class OperationException: Exception
	{
		public OperationException(string operation, string message): base(message)
		{
			this.Operation = operation;
		}
		public string Operation;
	}
	/// <summary>
	/// An operation (stored procedure) of the provider.
	/// </summary>
	internal interface IOperation
	{
		string GetDescription();
	}
	/// <summary>
	/// What an operation reads its inputs from and writes its result rows to.
	/// </summary>
	internal interface IOperationContext
	{
		// An input or connection property, or null.
		string GetInput(string name);
		// Sets a value of the row being built.
		void SetRowValue(string name, string value);
		// Ends the row being built.
		void EndRow();
		// The row being built.
		ColumnDescriptor GetCurrentRow();
	}
}
