using System;
using System.Collections.Generic;
using System.Globalization;
using MelmeTro;
namespace WELRERIO.Common
{
	/// <summary>
	/// A translator of message texts.
	/// </summary>
	internal interface ITranslator
	{
		string Translate(string language, string text);
	}
	/// <summary>
	/// Formats messages through a translator for the current UI language.
	/// </summary>
	internal static class LocalizedMessages
	{
		// The language that Messages translates into.
		public static readonly string TranslatedLanguage = "ja";
		public static string Format(ITranslator translator, string format, object[] args)
		{
			string text = translator.Translate(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, format);
			if (args == null || args.Length == 0)
			{
				return text;
			}
			return string.Format(text, args);
		}
		public static OperationException CreateError(ITranslator translator, string operation, string format, object[] args)
		{
			return new OperationException(operation, LocalizedMessages.Format(translator, format, args));
		}
	}
	/// <summary>
	/// An error of the engine, carrying the message of what failed.
	/// </summary>
	internal class EngineException: Exception
	{
		public EngineException(string message): base(message)
		{
		}
	}
	internal class ItemVector<T>: List<T>
	{
		public T GetItem(int index)
		{
			return this[index];
		}
		public int GetCount()
		{
			return this.Count;
		}
	}
	/// <summary>
	/// Values by name.
	/// </summary>
	internal class NamedValues: Dictionary<string, object>
	{
		public void Set(string key, object value)
		{
			this[key] = value;
		}
		public object Get(string key)
		{
			object value;
			return this.TryGetValue(key, out value) ? value : null;
		}
	}
	internal class ValueList: List<object>
	{
		public ValueList()
		{
		}
		public ValueList(int capacity): base(capacity)
		{
		}
		public object GetItem(int index)
		{
			return this[index];
		}
		public int GetCount()
		{
			return this.Count;
		}
		public string GetString(int index)
		{
			return (string)this[index];
		}
	}
	internal static class SubstringHelpers
	{
		// The text from begin up to, not including, end.
		public static string SubstringBetween(string s, int begin, int end)
		{
			return s.Substring(begin, end - begin);
		}
		public static string SubstringFrom(string s, int begin)
		{
			return s.Substring(begin);
		}
	}
}
