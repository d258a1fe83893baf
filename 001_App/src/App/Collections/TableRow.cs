using System;
using System.Text;

namespace App.Collections
{
	// One row of a table parameter: its cells.
	internal class TableRow
	{
		// Cells (TableColumn).
		private RowList columns = new RowList();

		// Integer byte order and center padding mode of the row line.
		private int precision = 0;
		private bool centerPadding = false;

		// Set center padding mode.
		public void U(bool bMode)
		{
			this.centerPadding = bMode;
		}

		// Set the integer byte order (see ValueConverter).
		public void E(int nPrecision)
		{
			this.precision = nPrecision;
		}

		// Add an empty cell.
		public void H(string sName, int nLength, int nType, int nDecimals, int nOffset)
		{
			this.columns.q(new TableColumn(sName, nLength, nType, nDecimals, nOffset));
		}

		// Add a cell whose value comes from its part of a row line.
		public void K(string sName, int nLength, int nType, int nDecimals, int nOffset, byte[] vLine, CallContext tContext, bool bIncomplete)
		{
			TableColumn tColumn = new TableColumn(sName, nLength, nType, nDecimals, nOffset);
			tColumn.bwe = ValueConverter.FromLine(vLine, nType, nDecimals, this.precision, this.centerPadding, tContext);

			this.columns.q(tColumn);
		}

		// Unset the value of every cell.
		public void U()
		{
			for ( int i = 0; i < this.columns.E(); ++i )
			{
				((TableColumn)this.columns.Y(i)).bwe = new byte[0];
			}
		}

		// Remove all cells.
		public void j()
		{
			this.columns.Clear();
		}

		// Get the cells.
		public RowList R()
		{
			return this.columns;
		}

		// Get the cell count.
		public int b()
		{
			return this.columns.E();
		}

		// Get a cell's column name.
		public string j(int nIndex)
		{
			return this.Cell(nIndex).U();
		}

		// Get a cell's type code.
		public int R(int nIndex)
		{
			return this.Cell(nIndex).i();
		}

		// Get a cell's value.
		public byte[] b(int nIndex)
		{
			return this.Cell(nIndex).bwe;
		}

		// Get the index of a cell's sub-table (-1: none).
		public int q(int nIndex)
		{
			return this.Cell(nIndex).E();
		}

		// Set the index of a cell's sub-table.
		public void G(int nIndex, int nSubTable)
		{
			this.Cell(nIndex).SubTableIndex = nSubTable;
		}

		private TableColumn Cell(int nIndex)
		{
			return (TableColumn)this.columns.Y(nIndex);
		}
	}

	// One cell of a row. Its value is text bytes (UTF-8); byte columns hold the raw bytes.
	internal class TableColumn
	{
		// Value.
		public byte[] bwe = new byte[0];

		// Length in bytes.
		public int w;

		// Decimals.
		public int y;

		private string name;
		private int type;
		private int offset;

		// Index of the sub-table (TypeTable, TypeStructure) at the native connection, -1: none.
		internal int SubTableIndex = -1;

		private const int TypeByte = 4;

		public TableColumn(string sName, int nLength, int nType, int nDecimals, int nOffset)
		{
			this.name = sName;
			this.w = nLength;
			this.type = nType;
			this.y = nDecimals;
			this.offset = nOffset;
		}

		// Get the column name.
		public string U()
		{
			return this.name;
		}

		// Get the length of the column name.
		public int N()
		{
			return this.name == null ? 0 : this.name.Length;
		}

		// Get the type code.
		public int i()
		{
			return this.type;
		}

		// Get the offset in the row line.
		public int v()
		{
			return this.offset;
		}

		// Get the length in bytes.
		public int o()
		{
			return this.w;
		}

		// Get the sub-table index.
		public int E()
		{
			return this.SubTableIndex;
		}

		// Get the value.
		public byte[] R()
		{
			return this.bwe;
		}

		// Get the value as text (hex text for a byte column).
		public string j()
		{
			if ( this.type == TypeByte )
				return BitConverter.ToString(this.bwe).Replace("-", "");

			return Encoding.UTF8.GetString(this.bwe);
		}

		// Set the value from nLength characters of sText at nStart (hex text for a byte column).
		public void x(string sText, int nStart, int nLength)
		{
			string sValue = sText.Substring(nStart, nLength);

			if ( this.type != TypeByte )
			{
				this.bwe = Encoding.UTF8.GetBytes(sValue);

				return;
			}

			this.bwe = new byte[sValue.Length / 2];
			for ( int i = 0; i < this.bwe.Length; ++i )
			{
				this.bwe[i] = Convert.ToByte(sValue.Substring(i * 2, 2), 16);
			}
		}
	}
}
