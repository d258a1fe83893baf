/*
 * Maps a fixed set of English messages, including format templates with numbered placeholders, to
 * Japanese text. Translate looks text up in the table only when the requested language equals
 * LocalizedMessages.TranslatedLanguage, and otherwise returns the input unchanged. The static
 * Format and CreateError pass the shared Instance to LocalizedMessages along with the format and
 * its arguments. SapStaticHelpers has only a private constructor, so it cannot be created from
 * outside.
 */
using System;
using MelmeTro;
using WELRERIO.Common;
namespace App.Collections
{
	/// <summary>
	/// Supplies Japanese text for known English messages; text that is not in the table is returned
	/// unchanged.
	/// </summary>
	internal class Messages: ITranslator
	{
		/// <summary>
		/// Lookup table keyed by the exact English text, filled once in the constructor and only
		/// read afterwards.
		/// </summary>
		private KeyValueMap<string, string> translations = null;
		protected internal Messages(): base()
		{
			this.translations = new KeyValueMap<string, string>();
			// The keys must match the format strings passed to Format and CreateError exactly, or
			// no translation is found.
			this.translations.Set("Only single characters are supported as a column separator at this time.", "現時点では、一文字の列区切りだけがサポートされています。");
			// Placeholders stay inside the key and the Japanese value, so the translated template
			// can still take the same arguments.
			this.translations.Set("ERROR: {0}. Message: {1}", "エラー: {0}. メッセージ: {1}");
			this.translations.Set("An error occurred while reading the selection criteria.", "選択基準の読み取り中にエラーが発生しました。");
			this.translations.Set("The specified parameter {0} is not recognized as a valid selection criteria.", "指定されたパラメーター{0}は、有効な選択基準として認識されません。");
			this.translations.Set("An equal number of input values for the table names, table columns, table values, and table rows must be specified.", "テーブル名、テーブル列、テーブル値、およびテーブル行には、同じ数の入力値を指定する必要があります。");
			this.translations.Set("The row count could not be determined. Make sure the custom RFC_READ_TABLE has been added.", "行数を特定できませんでした。カスタムRFC_READ_TABLEが追加されていることを確認してください。");
			this.translations.Set("The connection type {0} is invalid. Valid values are Netweaver, Classic, Classic_Unicode, Soap, or Jco", "接続タイプ{0}は無効です。有効な値は、Netweaver、Classic、Classic_Unicode、Soap、またはJcoです");
			this.translations.Set("The Host, MessageServer, or RFCURL must be specified.", "Host、MessageServer、またはRFCURLを指定する必要があります。");
			this.translations.Set("The Location connection property must be specified. The Location is the folder where schema files are created.", "Location接続プロパティを指定する必要があります。Locationは、スキーマファイルが作成されるフォルダーです。");
			this.translations.Set("The query cannot contain a '*' when creating a schema for the query.", "クエリーのスキーマを作成する場合、クエリーに'*'を含めることはできません。");
			this.translations.Set("A variant cannot not be specified for this query. There are no variants available for the query.", "このクエリーにバリアントは指定できません。このクエリーで使用できるバリアントはありません。");
			this.translations.Set("The specified variant is not available for this query. The available variants are the following: {0}.", "指定されたバリアントは、このクエリーで使用できません。使用できるバリアントは次のとおりです: {0}。");
			// The Japanese sentence reorders the wording but keeps {0}, {1} and {2} numbered as in
			// the key, so each argument still lands in the right slot.
			this.translations.Set("Error returned from SAP when retrieving data from {0}. {1} = {2}", "{0}からデータを取得するときにSAPからエラーが返されました。{1} = {2}");
			// A key this long matches only if the caller's format string is identical character
			// for character, including the 512 figure.
			this.translations.Set("You have selected to return {0} bytes worth of data per row. However, SAP only allows 512 bytes to be returned. Select fewer columns to avoid this error. If you need to select more than 512 bytes of data, you can install the Z_CUSTOM_READ_TABLE function to SAP and update the connection to refer to it.", "1行あたり{0}バイトのデータを返すように選択されていますが、SAPは512バイトまでしか返すことができません。このエラーを避けるには、選択する列の数を減らしてください。512バイトを超えるデータを選択する必要がある場合は、Z_CUSTOM_READ_TABLE関数をSAPにインストールし、それを参照するように接続を更新します。");
			this.translations.Set("{0} SAP row buffer exceeded. Fewer columns must be selected.", "{0} SAP行バッファを超えました。選択する列の数を減らしてください。");
		}
		public string Translate(string language, string text)
		{
			// Starts as the input so unknown text, or any other language, falls through unchanged;
			// language must not be null because Equals is called on it.
			string translation = text;
			// Translates only when language equals LocalizedMessages.TranslatedLanguage; every other language gets the original
			// text.
			if (language.Equals(LocalizedMessages.TranslatedLanguage))
			{
				// A null result means no entry, and the original text is kept.
				string translated = this.translations.Get(text);
				if (translated != null)
				{
					translation = translated;
				}
			}
			return translation;
		}
		/// <summary>
		/// Uses the shared Instance as the translator, so callers never create a Messages object.
		/// </summary>
		public static string Format(string format, params object[] args)
		{
			return LocalizedMessages.Format(Messages.Instance, format, args);
		}
		/// <summary>
		/// Builds the error for the named operation with the same shared Instance as Format.
		/// </summary>
		public static OperationException CreateError(string operation, string format, params object[] args)
		{
			return LocalizedMessages.CreateError(Messages.Instance, operation, format, args);
		}
		/// <summary>
		/// Shared instance used by the static helpers; it is built when the class is first used.
		/// </summary>
		public static Messages Instance = new Messages();
	}
	internal class SapStaticHelpers
	{
		/// <summary>
		/// Private and empty, so no instance can be made from outside the class.
		/// </summary>
		private SapStaticHelpers()
		{
		}
	}
}
