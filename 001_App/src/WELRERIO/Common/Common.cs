using System;
using System.Collections.Generic;
using System.Globalization;
using MelmeTro;
namespace WELRERIO.Common
{
	/// <summary>
	/// A translator of message texts.
	/// </summary>
	internal interface yT
	{
		string Translate(string language, string text);
	}
	/// <summary>
	/// Formats messages through a translator for the current UI language.
	/// </summary>
	internal static class js
	{
		// The language that Messages translates into.
		public static readonly string R = "ja";
		public static string N(yT translator, string format, object[] args)
		{
			string text = translator.Translate(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, format);
			if (args == null || args.Length == 0)
			{
				return text;
			}
			return string.Format(text, args);
		}
		public static pK P(yT translator, string operation, string format, object[] args)
		{
			return new pK(operation, js.N(translator, format, args));
		}
	}
	/// <summary>
	/// An error of the engine, carrying the message of what failed.
	/// </summary>
	internal class jE: Exception
	{
		public jE(string message): base(message)
		{
		}
	}
	internal class vc<T>: List<T>
	{
		public T x(int index)
		{
			return this[index];
		}
		public int j()
		{
			return this.Count;
		}
	}
	/// <summary>
	/// Values by name.
	/// </summary>
	internal class sU: Dictionary<string, object>
	{
		public void a(string key, object value)
		{
			this[key] = value;
		}
		public object a(string key)
		{
			object value;
			return this.TryGetValue(key, out value) ? value : null;
		}
	}
	internal class vj: List<object>
	{
		public vj()
		{
		}
		public vj(int capacity): base(capacity)
		{
		}
		public object P(int index)
		{
			return this[index];
		}
		public int i()
		{
			return this.Count;
		}
		public string s(int index)
		{
			return (string)this[index];
		}
	}
	internal static class ss
	{
		// The text from begin up to, not including, end.
		public static string J(string s, int begin, int end)
		{
			return s.Substring(begin, end - begin);
		}
		public static string v(string s, int begin)
		{
			return s.Substring(begin);
		}
	}
}
