using System;
using System.Collections.Generic;
using WELRERIO.Common;

namespace App.Collections
{
	// One item: a set of named attributes, which can also hold a positional row.
	internal class ColumnDescriptor
	{
		private KeyValueMap<string, string> attributes = new KeyValueMap<string, string>(StringComparer.OrdinalIgnoreCase);
		private List<string> names = new List<string>();

		// Read an attribute, or null.
		public string GetAttribute(string name)
		{
			string value = this.attributes.Get(name);

			if (value == null && this.positions != null && this.values != null)
			{
				object position = this.positions.Get(name);

				if (position != null && (int)position < this.values.Count)
					value = (string)this.values[(int)position];
			}

			return value;
		}

		// Set an attribute.
		public void SetAttribute(string name, string value)
		{
			if (!this.attributes.ContainsKey(name))
				this.names.Add(name);

			this.attributes.Set(name, value);
		}

		// The attribute names, in the order they were first set.
		public List<string> Names
		{
			get { return this.names; }
		}

		// Holds a positional row.
		public void SetPositional(bool bPositional)
		{
			this.positional = bPositional;
		}

		// Names to positions of the positional row.
		public void SetPositions(NamedValues positions)
		{
			this.positions = positions;
		}

		// Values of the positional row.
		public void SetValues(ValueList values)
		{
			this.values = values;
		}

		public bool IsPositional
		{
			get { return this.positional; }
		}

		public NamedValues Positions
		{
			get { return this.positions; }
		}

		public ValueList Values
		{
			get { return this.values; }
		}

		// A copy that keeps the values this item has now.
		public ColumnDescriptor Copy()
		{
			ColumnDescriptor copy = new ColumnDescriptor();

			foreach (string name in this.names)
				copy.SetAttribute(name, this.attributes.Get(name));

			copy.positional = this.positional;
			copy.positions = this.positions;
			copy.values = this.values;

			return copy;
		}

		// Forget the named attributes; the positional names stay.
		public void ClearAttributes()
		{
			this.attributes.Clear();
			this.names.Clear();
			this.values = null;
		}

		private bool positional = false;
		private NamedValues positions = null;
		private ValueList values = null;
	}
}
