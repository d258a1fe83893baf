/*
 * Holds the inputs and the collected output rows of one operation run. The constructor copies both
 * dictionaries into maps that ignore key case, so keys that differ only in case collapse to the
 * last one copied, and a null dictionary gives an empty map. Rows are built in one reusable
 * current row, written through SetRowValue or through the object GetCurrentRow returns; EndRow
 * stores a copy of it and then clears it.
 */
using System;
using System.Collections.Generic;
using MelmeTro;

namespace App.Collections
{
	// Runs an operation: its inputs are the call's own inputs and the connection properties, and
	// the rows it emits are collected.
	internal class OperationContext : IOperationContext
	{
		private IDictionary<string, string> properties;
		private IDictionary<string, string> inputs;
		private ColumnDescriptor current = new ColumnDescriptor();
		private ItemList<ColumnDescriptor> rows = new ItemList<ColumnDescriptor>();

		public OperationContext(IDictionary<string, string> properties, IDictionary<string, string> inputs)
		{
			this.properties = new KeyValueMap<string, string>(StringComparer.OrdinalIgnoreCase);
			this.inputs = new KeyValueMap<string, string>(StringComparer.OrdinalIgnoreCase);

			if (properties != null)
				foreach (KeyValuePair<string, string> property in properties)
					this.properties[property.Key] = property.Value;

			if (inputs != null)
				foreach (KeyValuePair<string, string> input in inputs)
					this.inputs[input.Key] = input.Value;
		}

		// The rows emitted so far.
		public ItemList<ColumnDescriptor> Rows
		{
			get { return this.rows; }
		}

		public string GetInput(string name)
		{
			string value;

			// Call inputs win over connection properties of the same name, so an input named Table
			// hides a property named Table. The name matches in any case, and the result is null
			// when neither map has it.
			if (this.inputs.TryGetValue(name, out value) || this.properties.TryGetValue(name, out value))
				return value;

			return null;
		}

		public void SetRowValue(string name, string value)
		{
			this.current.SetAttribute(name, value);
		}

		public void EndRow()
		{
			this.rows.Add(this.current.Copy());
			this.current.ClearAttributes();
		}

		public ColumnDescriptor GetCurrentRow()
		{
			return this.current;
		}
	}
}
