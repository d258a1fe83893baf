using System;
using System.Collections.Generic;
using System.Text;

namespace App.Collections
{
	// A list of rows (or of the columns of a row).
	internal class RowList : List<object>
	{
		// Add an item.
		public void AddItem(object oItem)
		{
			this.Add(oItem);
		}

		// Get the item count.
		public int GetCount()
		{
			return this.Count;
		}

		// Keep only the first nCount items.
		public void Truncate(int nCount)
		{
			if ( nCount < this.Count )
				this.RemoveRange(nCount, this.Count - nCount);
		}

		// Get an item.
		public object GetItem(int nIndex)
		{
			return this[nIndex];
		}
	}

	// A list of column values: texts or numbers.
	internal class ValueBuffer
	{
		private List<object> values = new List<object>();

		// Remove all values.
		public void Clear()
		{
			this.values.Clear();
		}

		// Add a text.
		public void AddText(string sValue)
		{
			this.values.Add(sValue);
		}

		// Add a number.
		public void AddNumber(int nValue)
		{
			this.values.Add(nValue);
		}

		// Get a text.
		public string GetText(int nIndex)
		{
			return (string)this.values[nIndex];
		}

		// Get a number.
		public int GetNumber(int nIndex)
		{
			return (int)this.values[nIndex];
		}

		// Get the length of a text.
		public int GetTextLength(int nIndex)
		{
			string sValue = this.GetText(nIndex);

			return sValue == null ? 0 : sValue.Length;
		}

		// Get the value count.
		public int GetCount()
		{
			return this.values.Count;
		}
	}

	// A growing byte buffer.
	internal class ByteBuffer
	{
		private List<byte> bytes = new List<byte>();

		// Get the length.
		public int GetLength()
		{
			return this.bytes.Count;
		}

		// Append a byte.
		public void AppendByte(byte nValue)
		{
			this.bytes.Add(nValue);
		}

		// Append bytes.
		public void AppendBytes(byte[] vBuffer)
		{
			this.bytes.AddRange(vBuffer);
		}

		// Replace the content.
		public void SetBytes(byte[] vBuffer)
		{
			this.bytes.Clear();
			this.bytes.AddRange(vBuffer);
		}

		// Get the content.
		public byte[] GetBytes()
		{
			return this.bytes.ToArray();
		}
	}

	// A byte buffer that also reads and writes its content as (UTF-8) text.
	internal class Utf8Buffer
	{
		private List<byte> bytes = new List<byte>();

		// Replace the content.
		public void SetBytes(byte[] vBuffer)
		{
			this.bytes.Clear();
			if ( vBuffer != null )
				this.bytes.AddRange(vBuffer);
		}

		// Replace the content with the first nLength bytes of vBuffer.
		public void SetBytes(byte[] vBuffer, int nLength)
		{
			this.bytes.Clear();
			for ( int i = 0; i < nLength; ++i )
				this.bytes.Add(vBuffer[i]);
		}

		// Get the length.
		public int GetLength()
		{
			return this.bytes.Count;
		}

		// Get the bytes from nBegin on.
		public byte[] GetBytesFrom(int nBegin)
		{
			return this.bytes.GetRange(nBegin, this.bytes.Count - nBegin).ToArray();
		}

		// Remove all bytes.
		public void Clear()
		{
			this.bytes.Clear();
		}

		// Get the content.
		public byte[] GetBytes()
		{
			return this.bytes.ToArray();
		}

		// Get the content as text.
		public string GetText()
		{
			return Encoding.UTF8.GetString(this.bytes.ToArray());
		}

		// Get the text as a number; text that is not a number gives 0.
		public int GetNumber()
		{
			int nValue;

			return int.TryParse(this.GetText().Trim(), out nValue) ? nValue : 0;
		}

		// Replace the content with a text.
		public void SetText(string sText)
		{
			this.SetBytes(Encoding.UTF8.GetBytes(sText));
		}

		// Replace the content with the text of a text builder.
		public void SetText(TextBuilder strText)
		{
			this.SetText(strText.GetText());
		}

		// Keep only the first nLength bytes.
		public void Truncate(int nLength)
		{
			this.bytes.RemoveRange(nLength, this.bytes.Count - nLength);
		}

		// Append bytes.
		public void AppendBytes(byte[] vBuffer)
		{
			this.bytes.AddRange(vBuffer);
		}

		// Append a character.
		public void AppendChar(char cValue)
		{
			this.bytes.AddRange(Encoding.UTF8.GetBytes(cValue.ToString()));
		}
	}

	// A text buffer.
	internal class TextBuilder
	{
		private StringBuilder text = new StringBuilder();

		// Append a text.
		public void Append(string sText)
		{
			this.text.Append(sText);
		}

		// Append a character.
		public void AppendChar(char cValue)
		{
			this.text.Append(cValue);
		}

		// Append a number.
		public void AppendNumber(int nValue)
		{
			this.text.Append(nValue);
		}

		// Append nCount times a character.
		public void AppendRepeated(int nCount, char cValue)
		{
			this.text.Append(cValue, nCount);
		}

		// Append (UTF-8) bytes as text, and give 0.
		public int AppendUtf8(byte[] vBuffer)
		{
			this.text.Append(Encoding.UTF8.GetString(vBuffer));

			return 0;
		}

		// Append a text with the XML special characters escaped.
		public void AppendXmlEscaped(string sText)
		{
			this.text.Append(System.Security.SecurityElement.Escape(sText));
		}

		// Replace the text.
		public void SetText(string sText)
		{
			this.text.Clear();
			this.text.Append(sText);
		}

		// Replace the text with the text of another builder.
		public void CopyFrom(TextBuilder strText)
		{
			this.SetText(strText.GetText());
		}

		// Replace the text with the base64 form of nLength bytes (the XML form of a byte value).
		public void SetBase64(byte[] vBuffer, int nLength)
		{
			this.SetText(Convert.ToBase64String(vBuffer, 0, nLength));
		}

		// Turn base64 text (the XML form of a byte value) into hex text (the cell form).
		public void ConvertBase64ToHex()
		{
			this.SetText(BitConverter.ToString(Convert.FromBase64String(this.GetText().Trim())).Replace("-", ""));
		}

		// Keep only the first nLength characters.
		public void Truncate(int nLength)
		{
			this.text.Length = nLength;
		}

		// Get a character.
		public char GetChar(int nIndex)
		{
			return this.text[nIndex];
		}

		// Get the length.
		public int GetLength()
		{
			return this.text.Length;
		}

		// Tell whether the text equals sText.
		public bool TextEquals(string sText)
		{
			return this.text.ToString() == (sText == null ? "" : sText);
		}

		// Get the text.
		public string GetText()
		{
			return this.text.ToString();
		}
	}
}
