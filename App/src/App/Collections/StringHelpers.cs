using System;
using System.Text;

namespace App.Collections
{
	// Text helpers of the operations.
	internal static class StringHelpers
	{
		// Null or empty.
		public static bool IsNullOrEmpty(string s)
		{
			return string.IsNullOrEmpty(s);
		}

		public static int ParseInt(string s)
		{
			return int.Parse(s.Trim());
		}

		// A parameter value as text.
		public static string ToText(object value)
		{
			return value == null || value is DBNull ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		// A boolean setting; empty or unreadable text gives the default.
		public static bool ParseBool(string s, bool bDefault)
		{
			bool value;

			return s != null && bool.TryParse(s.Trim(), out value) ? value : bDefault;
		}

		// Never null.
		public static string EmptyIfNull(string s)
		{
			return s == null ? "" : s;
		}

		// A number without its padding.
		public static string TrimLeadingZeros(string s)
		{
			string value = EmptyIfNull(s).Trim().TrimStart('0');

			return value.Length == 0 && EmptyIfNull(s).Trim().Length > 0 ? "0" : value;
		}

		public static string[] Split(string s, string separator)
		{
			return s.Split(new string[] { separator }, StringSplitOptions.None);
		}

		// Text as the given charset holds it.
		public static string ReadTextInCharset(string s, string charset)
		{
			Encoding encoding = Encoding.GetEncoding(charset);

			return encoding.GetString(encoding.GetBytes(EmptyIfNull(s)));
		}

		// Part of a line.
		public static string Slice(string s, int offset, int length)
		{
			return s.Substring(offset, length);
		}

		// Part of a line whose offsets count bytes in the given charset.
		public static string SliceBytes(string s, int offset, int length, string charset)
		{
			Encoding encoding = Encoding.GetEncoding(charset);
			byte[] bytes = encoding.GetBytes(s);

			if (offset >= bytes.Length)
				return "";

			return encoding.GetString(bytes, offset, Math.Min(length, bytes.Length - offset));
		}
	}
}
