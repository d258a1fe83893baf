using System;
using System.Text;

namespace App.Collections
{
	// Text helpers of the operations.
	internal static class StringHelpers
	{
		// Null or empty.
		public static bool es(string s)
		{
			return string.IsNullOrEmpty(s);
		}

		public static int et(string s)
		{
			return int.Parse(s.Trim());
		}

		// A parameter value as text.
		public static string ey(object value)
		{
			return value == null || value is DBNull ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		// A boolean setting; empty or unreadable text gives the default.
		public static bool o(string s, bool bDefault)
		{
			bool value;

			return s != null && bool.TryParse(s.Trim(), out value) ? value : bDefault;
		}

		// Never null.
		public static string pb(string s)
		{
			return s == null ? "" : s;
		}

		// A number without its padding.
		public static string pR(string s)
		{
			string value = pb(s).Trim().TrimStart('0');

			return value.Length == 0 && pb(s).Trim().Length > 0 ? "0" : value;
		}

		public static string[] SG(string s, string separator)
		{
			return s.Split(new string[] { separator }, StringSplitOptions.None);
		}

		// Text read as SAP sent it.
		public static string em(string s)
		{
			return pb(s);
		}

		// Text as the given charset holds it.
		public static string SD(string s, string charset)
		{
			Encoding encoding = Encoding.GetEncoding(charset);

			return encoding.GetString(encoding.GetBytes(pb(s)));
		}

		// Part of a line.
		public static string M(string s, int offset, int length)
		{
			return s.Substring(offset, length);
		}

		// Part of a line whose offsets count bytes in the given charset.
		public static string R(string s, int offset, int length, string charset)
		{
			Encoding encoding = Encoding.GetEncoding(charset);
			byte[] bytes = encoding.GetBytes(s);

			if (offset >= bytes.Length)
				return "";

			return encoding.GetString(bytes, offset, Math.Min(length, bytes.Length - offset));
		}
	}
}
