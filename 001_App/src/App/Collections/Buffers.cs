using System;
using System.Collections.Generic;
using System.Text;

namespace App.Collections
{
	// A list of rows (or of the columns of a row).
	internal class RowList : List<object>
	{
		// Add an item.
		public void q(object oItem)
		{
			this.Add(oItem);
		}

		// Get the item count.
		public int E()
		{
			return this.Count;
		}

		// Keep only the first nCount items.
		public void i(int nCount)
		{
			if ( nCount < this.Count )
				this.RemoveRange(nCount, this.Count - nCount);
		}

		// Get an item.
		public object Y(int nIndex)
		{
			return this[nIndex];
		}

		// Get an item.
		public object H(int nIndex)
		{
			return this[nIndex];
		}
	}

	// A list of column values: texts or numbers.
	internal class ValueBuffer
	{
		private List<object> values = new List<object>();

		// Remove all values.
		public void o()
		{
			this.values.Clear();
		}

		// Add a text.
		public void C(string sValue)
		{
			this.values.Add(sValue);
		}

		// Add a number.
		public void o(int nValue)
		{
			this.values.Add(nValue);
		}

		// Get a text.
		public string a(int nIndex)
		{
			return (string)this.values[nIndex];
		}

		// Get a number.
		public int W(int nIndex)
		{
			return (int)this.values[nIndex];
		}

		// Get the length of a text.
		public int M(int nIndex)
		{
			string sValue = this.a(nIndex);

			return sValue == null ? 0 : sValue.Length;
		}

		// Get the value count.
		public int a()
		{
			return this.values.Count;
		}
	}

	// A growing byte buffer.
	internal class ByteBuffer
	{
		private List<byte> bytes = new List<byte>();

		// Get the length.
		public int j()
		{
			return this.bytes.Count;
		}

		// Append a byte.
		public void P(byte nValue)
		{
			this.bytes.Add(nValue);
		}

		// Append bytes.
		public void t(byte[] vBuffer)
		{
			this.bytes.AddRange(vBuffer);
		}

		// Replace the content.
		public void C(byte[] vBuffer)
		{
			this.bytes.Clear();
			this.bytes.AddRange(vBuffer);
		}

		// Get the content.
		public byte[] W()
		{
			return this.bytes.ToArray();
		}
	}

	// A byte buffer that also reads and writes its content as (UTF-8) text.
	internal class gdy
	{
		private List<byte> bytes = new List<byte>();

		// Replace the content.
		public void W(byte[] vBuffer)
		{
			this.bytes.Clear();
			if ( vBuffer != null )
				this.bytes.AddRange(vBuffer);
		}

		// Replace the content with the first nLength bytes of vBuffer.
		public void b(byte[] vBuffer, int nLength)
		{
			this.bytes.Clear();
			for ( int i = 0; i < nLength; ++i )
				this.bytes.Add(vBuffer[i]);
		}

		// Get the length.
		public int N()
		{
			return this.bytes.Count;
		}

		// Get the bytes from nBegin on.
		public byte[] Y(int nBegin)
		{
			return this.bytes.GetRange(nBegin, this.bytes.Count - nBegin).ToArray();
		}

		// Remove all bytes.
		public void q()
		{
			this.bytes.Clear();
		}

		// Get the content.
		public byte[] b()
		{
			return this.bytes.ToArray();
		}

		// Get the content as text.
		public string a()
		{
			return Encoding.UTF8.GetString(this.bytes.ToArray());
		}

		// Get the text as a number; text that is not a number gives 0.
		public int j()
		{
			int nValue;

			return int.TryParse(this.a().Trim(), out nValue) ? nValue : 0;
		}

		// Replace the content with a text.
		public void C(string sText)
		{
			this.W(Encoding.UTF8.GetBytes(sText));
		}

		// Replace the content with the text of a text builder.
		public void s(TextBuilder strText)
		{
			this.C(strText.R());
		}

		// Keep only the first nLength bytes.
		public void D(int nLength)
		{
			this.bytes.RemoveRange(nLength, this.bytes.Count - nLength);
		}

		// Append bytes.
		public void a(byte[] vBuffer)
		{
			this.bytes.AddRange(vBuffer);
		}

		// Append a character.
		public void M(char cValue)
		{
			this.bytes.AddRange(Encoding.UTF8.GetBytes(cValue.ToString()));
		}
	}

	// A text buffer.
	internal class TextBuilder
	{
		private StringBuilder text = new StringBuilder();

		// Append a text.
		public void a(string sText)
		{
			this.text.Append(sText);
		}

		// Append a character.
		public void b(char cValue)
		{
			this.text.Append(cValue);
		}

		// Append a number.
		public void C(int nValue)
		{
			this.text.Append(nValue);
		}

		// Append nCount times a character.
		public void H(int nCount, char cValue)
		{
			this.text.Append(cValue, nCount);
		}

		// Append (UTF-8) bytes as text.
		public void o(byte[] vBuffer)
		{
			this.text.Append(Encoding.UTF8.GetString(vBuffer));
		}

		// Append (UTF-8) bytes as text, and give 0.
		public int G(byte[] vBuffer)
		{
			this.o(vBuffer);

			return 0;
		}

		// Append a text with the XML special characters escaped.
		public void oC(string sText)
		{
			this.text.Append(System.Security.SecurityElement.Escape(sText));
		}

		// Replace the text.
		public void E(string sText)
		{
			this.text.Clear();
			this.text.Append(sText);
		}

		// Replace the text with the text of another builder.
		public void D(TextBuilder strText)
		{
			this.E(strText.R());
		}

		// Replace the text with the base64 form of nLength bytes (the XML form of a byte value).
		public void i(byte[] vBuffer, int nLength)
		{
			this.E(Convert.ToBase64String(vBuffer, 0, nLength));
		}

		// Turn base64 text (the XML form of a byte value) into hex text (the cell form).
		public void i()
		{
			this.E(BitConverter.ToString(Convert.FromBase64String(this.R().Trim())).Replace("-", ""));
		}

		// Keep only the first nLength characters.
		public void oo(int nLength)
		{
			this.text.Length = nLength;
		}

		// Get a character.
		public char oa(int nIndex)
		{
			return this.text[nIndex];
		}

		// Get the length.
		public int s()
		{
			return this.text.Length;
		}

		// Tell whether the text equals sText.
		public bool s(string sText)
		{
			return this.text.ToString() == (sText == null ? "" : sText);
		}

		// Get the text.
		public string R()
		{
			return this.text.ToString();
		}

		// Get the text.
		public string N()
		{
			return this.text.ToString();
		}
	}
}
