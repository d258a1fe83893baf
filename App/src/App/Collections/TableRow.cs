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
		public void SetCenterPadding(bool bMode)
		{
			this.centerPadding = bMode;
		}

		// Set the integer byte order (see ValueConverter).
		public void SetPrecision(int nPrecision)
		{
			this.precision = nPrecision;
		}

		// Add an empty cell.
		public void AddCell(string sName, int nLength, int nType, int nDecimals, int nOffset)
		{
			this.columns.AddItem(new TableColumn(sName, nLength, nType, nDecimals, nOffset));
		}

		// Add a cell whose value comes from its part of a row line.
		public void AddCellFromLine(string sName, int nLength, int nType, int nDecimals, int nOffset, byte[] vLine, CallContext tContext, bool bIncomplete)
		{
			TableColumn tColumn = new TableColumn(sName, nLength, nType, nDecimals, nOffset);
			tColumn.data = ValueConverter.FromLine(vLine, nType, nDecimals, this.precision, this.centerPadding, tContext);

			this.columns.AddItem(tColumn);
		}

		// Unset the value of every cell.
		public void ClearValues()
		{
			for ( int i = 0; i < this.columns.GetCount(); ++i )
			{
				((TableColumn)this.columns.GetItem(i)).data = new byte[0];
			}
		}

		// Remove all cells.
		public void ClearCells()
		{
			this.columns.Clear();
		}

		// Get the cells.
		public RowList GetCells()
		{
			return this.columns;
		}

		// Get the cell count.
		public int GetCellCount()
		{
			return this.columns.GetCount();
		}

		// Get a cell's column name.
		public string GetCellName(int nIndex)
		{
			return this.Cell(nIndex).GetName();
		}

		// Get a cell's type code.
		public int GetCellTypeCode(int nIndex)
		{
			return this.Cell(nIndex).GetTypeCode();
		}

		// Get a cell's value.
		public byte[] GetCellData(int nIndex)
		{
			return this.Cell(nIndex).data;
		}

		// Get the index of a cell's sub-table (-1: none).
		public int GetSubTableIndex(int nIndex)
		{
			return this.Cell(nIndex).GetSubTableIndex();
		}

		// Set the index of a cell's sub-table.
		public void SetSubTableIndex(int nIndex, int nSubTable)
		{
			this.Cell(nIndex).SubTableIndex = nSubTable;
		}

		private TableColumn Cell(int nIndex)
		{
			return (TableColumn)this.columns.GetItem(nIndex);
		}
	}

	// One cell of a row. Its value is text bytes (UTF-8); byte columns hold the raw bytes.
	internal class TableColumn
	{
		// Value.
		public byte[] data = new byte[0];

		// Length in bytes.
		public int length;

		// Decimals.
		public int decimals;

		private string name;
		private int type;
		private int offset;

		// Index of the sub-table (TypeTable, TypeStructure) at the native connection, -1: none.
		internal int SubTableIndex = -1;

		public TableColumn(string sName, int nLength, int nType, int nDecimals, int nOffset)
		{
			this.name = sName;
			this.length = nLength;
			this.type = nType;
			this.decimals = nDecimals;
			this.offset = nOffset;
		}

		// Get the column name.
		public string GetName()
		{
			return this.name;
		}

		// Get the length of the column name.
		public int GetNameLength()
		{
			return this.name == null ? 0 : this.name.Length;
		}

		// Get the type code.
		public int GetTypeCode()
		{
			return this.type;
		}

		// Get the offset in the row line.
		public int GetOffset()
		{
			return this.offset;
		}

		// Get the length in bytes.
		public int GetLength()
		{
			return this.length;
		}

		// Get the sub-table index.
		public int GetSubTableIndex()
		{
			return this.SubTableIndex;
		}

		// Get the value.
		public byte[] GetData()
		{
			return this.data;
		}

		// Get the value as text (hex text for a byte column).
		public string GetText()
		{
			if ( this.type == TableParameter.TypeByte )
				return BitConverter.ToString(this.data).Replace("-", "");

			return Encoding.UTF8.GetString(this.data);
		}

		// Set the value from nLength characters of sText at nStart (hex text for a byte column).
		public void SetText(string sText, int nStart, int nLength)
		{
			string sValue = sText.Substring(nStart, nLength);

			if ( this.type != TableParameter.TypeByte )
			{
				this.data = Encoding.UTF8.GetBytes(sValue);

				return;
			}

			this.data = new byte[sValue.Length / 2];
			for ( int i = 0; i < this.data.Length; ++i )
			{
				this.data[i] = Convert.ToByte(sValue.Substring(i * 2, 2), 16);
			}
		}
	}
}
