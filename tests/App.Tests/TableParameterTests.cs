/*
 * Checks how TableParameter stores column definitions and rows of text cells, and how a row turns
 * into a fixed-width byte line, packed decimals and XML. The helpers Table, Set and Cells work
 * together. Table builds a table from flat column groups. Set fills one row's cells by column
 * index. Cells flattens every cell into one string, with "|" between columns and ";" after each
 * row, so a test can compare a whole table with a single literal. The tests always define columns
 * before they add rows.
 */
using System;
using System.Text;
using App.Collections;
using Xunit;

namespace App.Tests
{
	public class TableParameterTests
	{
		static TableParameter Table(string name, params object[] columns)
		{
			// columns: name, offset, length, type, decimals
			TableParameter t = new TableParameter();
			t.SetTableName(name);
			// The loop takes five values per column. AddColumnWithType wants decimals before the
			// type character, so index 4 is passed ahead of index 3, and the group name is empty.
			for (int i = 0; i < columns.Length; i += 5)
				t.AddColumnWithType((string)columns[i], (int)columns[i + 1], (int)columns[i + 2], (int)columns[i + 4], (char)columns[i + 3], "");
			return t;
		}

		/// <summary>
		/// Writes values into the cells from column 0 upward and leaves later cells unchanged. The
		/// row must already exist.
		/// </summary>
		static void Set(TableParameter t, int row, params string[] values)
		{
			for (int c = 0; c < values.Length; c++)
				((TableColumn)t.GetRow(row).GetCells().GetItem(c)).SetText(values[c], 0, values[c].Length);
		}

		static string Cells(TableParameter t)
		{
			StringBuilder s = new StringBuilder();
			for (int r = 0; r < t.GetRowCount(); r++)
				for (int c = 0; c < t.GetColumnCount(); c++)
					s.Append(((TableColumn)t.GetRow(r).GetCells().GetItem(c)).GetText()).Append(c + 1 < t.GetColumnCount() ? "|" : ";");
			return s.ToString();
		}

		[Fact]
		public void RowsGetACellForEveryColumnAndFollowTheRowCount()
		{
			// Column A covers bytes 0–2 and column B covers bytes 3–6, so column 1 reports offset
			// 3 and length 4.
			TableParameter t = Table("T", "A", 0, 3, 'C', 0, "B", 3, 4, 'N', 0);
			t.AddRow();
			Assert.Equal(1, t.GetRowCount());
			Assert.Equal(2, t.GetRow(0).GetCellCount());
			Assert.Equal(3, t.GetColumnOffset(1));
			Assert.Equal(4, t.GetColumnLength(1));

			t.EnsureRowCount(3);
			Assert.Equal(3, t.GetRowCount());
			// EnsureRowCount also shrinks the table: asking for 1 after 3 leaves one row.
			t.EnsureRowCount(1);
			Assert.Equal(1, t.GetRowCount());
		}

		/// <summary>
		/// With rows 0 and 1 present, an unbuffered table gives code 432 for index -1 or 2. A
		/// buffered table gives 508 for index 2.
		/// </summary>
		[Theory]
		[InlineData(false, -1, 432)]
		[InlineData(false, 2, 432)]
		[InlineData(true, 2, 508)]
		public void ABadRowIndexIsAnError(bool buffered, int row, int code)
		{
			TableParameter t = Table("T", "A", 0, 3, 'C', 0);
			t.SetBufferedMode(buffered);
			t.EnsureRowCount(2);
			Assert.Equal(code, Assert.Throws<DbException>(() => t.GetRowData(row, new CallContext())).ErrorCode);
		}

		[Fact]
		public void BufferedRowsKeepTheirLines()
		{
			TableParameter t = Table("T", "A", 0, 3, 'C', 0);
			t.SetBufferedMode(true);
			t.EnsureRowCount(2);
			// In buffered mode, row 1 returns the bytes it was given, and row 0, which was never
			// set, returns an empty array.
			t.SetRowData(1, new byte[] { 1, 2, 3 }, new CallContext(), false);
			Assert.Equal(2, t.GetRowCount());
			Assert.Equal(new byte[] { 1, 2, 3 }, t.GetRowData(1, new CallContext()));
			Assert.Empty(t.GetRowData(0, new CallContext()));
		}

		[Fact]
		public void ARowBecomesAFixedWidthLineAndBack()
		{
			// NAME uses bytes 0–4, NUM 5–8, AMT 9–11, DAT 12–19 and CNT 20–23. A line length of 26
			// leaves two spare bytes at the end.
			object[] columns = { "NAME", 0, 5, 'C', 0, "NUM", 5, 4, 'N', 0, "AMT", 9, 3, 'P', 2, "DAT", 12, 8, 'D', 0, "CNT", 20, 4, 'I', 0 };
			TableParameter t = Table("T", columns);
			t.SetLineLength(26);
			t.EnsureRowCount(1);
			Set(t, 0, "AB", "12", "-12.34", "20240131", "7");

			byte[] line = t.GetRowData(0, new CallContext());
			byte[] expected = new byte[26];
			// "AB" is padded with spaces to five bytes, and "12" is filled with leading zeros to
			// four digits.
			Encoding.ASCII.GetBytes("AB   0012").CopyTo(expected, 0);
			// -12.34 with two decimals packs into three bytes as the digits 0,1,2,3,4 followed by
			// the sign nibble D.
			new byte[] { 0x01, 0x23, 0x4D }.CopyTo(expected, 9);
			Encoding.ASCII.GetBytes("20240131").CopyTo(expected, 12);
			// CNT 7 is written as four bytes, low byte first. The two spare bytes become spaces.
			new byte[] { 7, 0, 0, 0, 0x20, 0x20 }.CopyTo(expected, 20);
			Assert.Equal(expected, line);

			TableParameter back = Table("T", columns);
			// Reading the line back keeps NAME's padding and NUM's zeros and turns AMT back into
			// -12.34.
			back.ReadRows(line, new CallContext());
			Assert.Equal("AB   |0012|-12.34|20240131|7;", Cells(back));
		}

		[Fact]
		public void TheUnicodeLineHasTwoBytesACharacter()
		{
			// Lengths count bytes, so the 6-byte NAME holds three characters and the 8-byte NUM
			// holds four digits.
			object[] columns = { "NAME", 0, 6, 'C', 0, "NUM", 6, 8, 'N', 0 };
			TableParameter t = Table("T", columns);
			t.SetCenterPadding(true);
			t.EnsureRowCount(1);
			Set(t, 0, "Aé", "12");

			byte[] line = t.GetRowData(0, new CallContext());
			// The whole line is UTF-16 little-endian: "Aé" padded to three characters, then
			// "0012".
			Assert.Equal(Encoding.Unicode.GetBytes("Aé 0012"), line);

			TableParameter back = Table("T", columns);
			back.SetCenterPadding(true);
			back.ReadRows(line, new CallContext());
			Assert.Equal("Aé |0012;", Cells(back));
		}

		[Theory]
		[InlineData("-12.34", 2, "01234D")]
		[InlineData("12.345", 2, "01235C")]
		[InlineData("999", 0, "00999C")]
		public void DecimalTextIsPacked(string text, int decimals, string nibbles)
		{
			// Three bytes hold five digits plus a sign nibble. For example, 12.345 with two
			// decimals rounds to 01235C, and 999 becomes 00999C.
			byte[] packed = new byte[3];
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			new CallContext().Pack(bytes, bytes.Length, ref decimals, packed, packed.Length);
			Assert.Equal(nibbles, BitConverter.ToString(packed).Replace("-", ""));
		}

		[Fact]
		public void ANumberTooLongForItsPackedFieldIsAnError()
		{
			int decimals = 0;
			byte[] bytes = Encoding.UTF8.GetBytes("123456");
			// Six digits don't fit in the five digit nibbles of three bytes, so Pack throws.
			Assert.Throws<DbException>(() => new CallContext().Pack(bytes, bytes.Length, ref decimals, new byte[3], 3));
		}

		[Fact]
		public void ResetForgetsTheColumnsFlagsAndGroups()
		{
			TableParameter t = new TableParameter();
			// The precision of 2 and group "G" given here would appear on column 0 if Reset kept
			// the old definitions.
			t.AddColumnWithType("OLD", 0, 3, 2, 'P', "G");
			t.Reset();
			t.AddColumn("NEW", 0, 3, 'C');
			Assert.Equal(1, t.GetColumnCount());
			Assert.Equal(0, t.GetColumnPrecision(0));
			Assert.Equal("", t.GetColumnTableName(0));
		}

		[Fact]
		public void ASecondLevelGroupEndingTheRowIsClosedInTheXml()
		{
			TableParameter t = new TableParameter();
			t.SetTableName("T");
			t.AddColumn("A", 0, 1, 'C');
			// B belongs to group G, so its element is wrapped in G, and G is closed before item.
			t.AddColumnWithType("B", 1, 1, 0, 'C', "G");
			t.EnsureRowCount(1);
			Set(t, 0, "1", "2");

			TextBuilder xml = new TextBuilder();
			t.WriteXml(xml, null);
			Assert.Equal("<T><item><A>1</A><G><B>2</B></G></item></T>", xml.GetText());
		}

		[Fact]
		public void ATableIsWrittenAsXmlAndReadBackFromSoapAndPlainXml()
		{
			object[] columns = { "WA", 0, 512, 'C', 0, "DAT", 512, 8, 'D', 0, "TIM", 520, 6, 'T', 0 };
			TableParameter t = Table("DATA", columns);
			t.EnsureRowCount(2);
			Set(t, 0, "A&B <x>", "20240131", "123456");
			Set(t, 1, "  two  ", "20231201", "000000");

			TextBuilder xml = new TextBuilder();
			t.WriteXml(xml, null);
			// The ampersand and angle brackets are escaped. The spaces around "two" are kept.
			Assert.Equal("<DATA><item><WA>A&amp;B &lt;x&gt;</WA><DAT>20240131</DAT><TIM>123456</TIM></item>"
				+ "<item><WA>  two  </WA><DAT>20231201</DAT><TIM>000000</TIM></item></DATA>", xml.GetText());

			// SAP sends dates and times with dashes and colons; an item without a field leaves it empty.
			string data = xml.GetText().Replace("20240131", "2024-01-31").Replace("123456", "12:34:56").Replace("<TIM>000000</TIM>", "");
			// The table data sits inside a response element next to a ROWS element, and the reader
			// still finds DATA there.
			string soap = "<soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap-env:Header/><soap-env:Body>"
				+ "<rfc:RFC_READ_TABLE.Response xmlns:rfc=\"urn:sap-com:document:sap:rfc:functions\"><ROWS>1</ROWS>" + data
				+ "</rfc:RFC_READ_TABLE.Response></soap-env:Body></soap-env:Envelope>";
			// Dates and times come back in compact form, escapes are decoded, and row 2's missing
			// TIM reads as empty.
			string expected = "A&B <x>|20240131|123456;  two  |20231201|;";

			TableParameter fromSoap = Table("DATA", columns);
			fromSoap.ReadSoapDocument(new XmlReaderCursor(soap));
			Assert.Equal(expected, Cells(fromSoap));

			TableParameter fromXml = Table("DATA", columns);
			TextBuilder plain = new TextBuilder();
			plain.Append(data);
			// The same data without the envelope, read as plain XML, gives the same cells.
			fromXml.ReadXmlText(plain);
			Assert.Equal(expected, Cells(fromXml));
		}
	}
}
