using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace App.Collections
{
	// Base of the parameters of a function call.
	internal abstract class ParameterBase
	{
	}

	// An error of a parameter or of the RFC library; ErrorCode holds the code.
	internal class DbException : System.Data.Common.DbException
	{
		public DbException(int nCode, string sMessage) : base(sMessage, nCode)
		{
		}
	}

	// Values of a row line: text, binary numbers. Integers are little-endian unless a non-zero
	// byte order (the table's precision) asks for big-endian.
	internal static class ValueConverter
	{
		// A 4 byte integer.
		public static byte[] EncodeInt4(int nValue, int nByteOrder, bool bCenterPadding)
		{
			return ToBytes(nValue, 4, nByteOrder);
		}

		// A 2 byte integer.
		public static byte[] EncodeInt2(short nValue, int nByteOrder, bool bCenterPadding)
		{
			return ToBytes(nValue, 2, nByteOrder);
		}

		// A float (IEEE double).
		public static byte[] EncodeFloat(double dValue)
		{
			return BitConverter.GetBytes(dValue);
		}

		// Text as UTF-16LE (center padding: Unicode line) or as plain UTF-8 bytes.
		public static byte[] EncodeText(string sText, bool bCenterPadding)
		{
			return bCenterPadding ? Encoding.Unicode.GetBytes(sText) : Encoding.UTF8.GetBytes(sText);
		}

		// The cell value (text bytes) of a column's part of a row line; the reverse of
		// TableParameter.GetRowData.
		public static byte[] FromLine(byte[] vLine, int nType, int nDecimals, int nByteOrder, bool bCenterPadding, CallContext tContext)
		{
			if ( vLine.Length == 0 )
				return vLine;

			switch ( nType )
			{
				case TableParameter.TypeInt4:
					return NumberFormatter.FromText(FromBytes(vLine, 4, nByteOrder).ToString(CultureInfo.InvariantCulture));

				case TableParameter.TypeInt2:
					return NumberFormatter.FromText(((short)FromBytes(vLine, 2, nByteOrder)).ToString(CultureInfo.InvariantCulture));

				case TableParameter.TypeInt1:
					return NumberFormatter.FromText(vLine[0].ToString(CultureInfo.InvariantCulture));

				case TableParameter.TypeFloat:
					byte[] vFloat = new byte[8];
					Array.Copy(vLine, vFloat, Math.Min(8, vLine.Length));

					return NumberFormatter.FromText(BitConverter.ToDouble(vFloat, 0).ToString("R"));

				case TableParameter.TypePacked:
					return NumberFormatter.FromText(tContext.Unpack(vLine, nDecimals));

				case TableParameter.TypeChar:
				case TableParameter.TypeDate:
				case TableParameter.TypeTime:
				case TableParameter.TypeNumChar:
				case TableParameter.TypeXml:
				case TableParameter.TypeString:
					return bCenterPadding ? Encoding.UTF8.GetBytes(Encoding.Unicode.GetString(vLine)) : vLine;

				default:
					return vLine;
			}
		}

		private static byte[] ToBytes(int nValue, int nSize, int nByteOrder)
		{
			byte[] vBytes = new byte[nSize];

			for ( int i = 0; i < nSize; ++i )
			{
				vBytes[nByteOrder == 0 ? i : nSize - 1 - i] = (byte)(nValue >> (8 * i));
			}

			return vBytes;
		}

		private static int FromBytes(byte[] vBytes, int nSize, int nByteOrder)
		{
			int nValue = 0;

			for ( int i = 0; i < nSize && i < vBytes.Length; ++i )
			{
				nValue |= vBytes[nByteOrder == 0 ? i : nSize - 1 - i] << (8 * i);
			}

			return nValue;
		}
	}

	// Cell text <-> cell value bytes (UTF-8).
	internal static class NumberFormatter
	{
		// The text of a cell value.
		public static string ToText(byte[] vValue)
		{
			return Encoding.UTF8.GetString(vValue);
		}

		// The cell value of a number's text.
		public static byte[] FromText(string sText)
		{
			return Encoding.UTF8.GetBytes(sText);
		}
	}

	// The call that a table parameter's rows belong to: packed number conversion.
	internal class CallContext
	{
		// Return code of an RFC library call (RFC_RC).
		internal enum ReturnStatus
		{
			Ok = 0
		}

		// Pack decimal text (UTF-8 or UTF-16LE bytes) with nDecimals decimals into the packed
		// (BCD) field vPacked: one digit a nibble, the last nibble the sign (C plus, D minus).
		public void Pack(byte[] vText, int nTextLength, ref int nDecimals, byte[] vPacked, int nPackedLength)
		{
			StringBuilder strText = new StringBuilder();

			// NUL bytes are the high bytes of UTF-16LE text.
			for ( int i = 0; i < nTextLength; ++i )
			{
				if ( vText[i] != 0 )
					strText.Append((char)vText[i]);
			}

			decimal dValue;

			if ( !decimal.TryParse(strText.ToString().Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out dValue) )
				throw (new DbException(-1, "Invalid packed number: " + strText + "."));

			for ( int i = 0; i < nDecimals; ++i )
				dValue *= 10;

			dValue = Math.Round(dValue, 0, MidpointRounding.AwayFromZero);
			string sDigits = Math.Abs(dValue).ToString("0", CultureInfo.InvariantCulture);

			if ( sDigits.Length > nPackedLength * 2 - 1 )
				throw (new DbException(-1, "Packed number too long for its field: " + strText + "."));

			string sNibbles = sDigits.PadLeft(nPackedLength * 2 - 1, '0') + (dValue < 0 ? "D" : "C");

			for ( int i = 0; i < nPackedLength; ++i )
			{
				vPacked[i] = Convert.ToByte(sNibbles.Substring(i * 2, 2), 16);
			}
		}

		// The decimal text of a packed (BCD) field with nDecimals decimals.
		internal string Unpack(byte[] vPacked, int nDecimals)
		{
			string sNibbles = BitConverter.ToString(vPacked).Replace("-", "");
			string sDigits = sNibbles.Substring(0, sNibbles.Length - 1);
			char cSign = sNibbles[sNibbles.Length - 1];

			foreach ( char c in sDigits )
			{
				if ( c < '0' || c > '9' )
					throw (new DbException(-1, "Invalid packed number."));
			}

			sDigits = sDigits.TrimStart('0').PadLeft(nDecimals + 1, '0');

			if ( nDecimals > 0 )
				sDigits = sDigits.Insert(sDigits.Length - nDecimals, ".");

			bool bNegative = (cSign == 'D' || cSign == 'B') && sDigits.Trim('0', '.').Length > 0;

			return (bNegative ? "-" : "") + sDigits;
		}
	}

	// Structures of the RFC library.
	internal static class ErrorStructs
	{
		// RFC_ERROR_INFO: f is the return code (0: no error).
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct ErrorDetail
		{
			public int Code;
			public int Group;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string Key;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
			public string Message;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
			public string AbapMsgClass;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
			public string AbapMsgType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
			public string AbapMsgNumber;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
			public string AbapMsgV1;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
			public string AbapMsgV2;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
			public string AbapMsgV3;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
			public string AbapMsgV4;
		}
	}
}
