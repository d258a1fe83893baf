/*
 * Checks that Messages translates a known message template only under a Japanese UI culture, and
 * still fills in arguments for text it does not know. It also checks that CreateError returns an
 * OperationException carrying the formatted text and the operation name. InCulture switches the
 * current thread's UI culture around one call and always restores it. A last test checks that the
 * resource license context finds no saved key in this assembly.
 */
using System;
using System.Globalization;
using System.Threading;
using App.Collections;
using Xunit;

namespace App.Tests
{
	public class MessagesTests
	{
		static T InCulture<T>(string culture, Func<T> action)
		{
			CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
			// Only the UI culture is changed, and that alone is enough to switch the messages.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
			try
			{
				return action();
			}
			finally
			{
				// Restored in finally so a failing call cannot leave later tests in another
				// culture.
				Thread.CurrentThread.CurrentUICulture = saved;
			}
		}

		[Theory]
		[InlineData("ja-JP", "エラー: 404. メッセージ: Not Found")]
		[InlineData("en-US", "ERROR: 404. Message: Not Found")]
		[InlineData("de-DE", "ERROR: 404. Message: Not Found")]
		public void MessagesAreJapaneseOnlyInAJapaneseCulture(string culture, string expected)
		{
			Assert.Equal(expected, InCulture(culture, () => Messages.Format("ERROR: {0}. Message: {1}", 404, "Not Found")));
			MelmeTro.OperationException error = InCulture(culture, () => Messages.CreateError("Test Connection", "ERROR: {0}. Message: {1}", 404, "Not Found"));
			Assert.Equal(expected, error.Message);
			Assert.Equal("Test Connection", error.Operation);
		}

		[Fact]
		public void ATextNotInTheTablePassesUnchanged()
		{
			// A template without a translation still has its arguments filled in.
			Assert.Equal("No table 7.", InCulture("ja-JP", () => Messages.Format("No table {0}.", 7)));
		}

		[Fact]
		public void NoSavedLicenseKeyWithoutALicenceResource()
		{
			ResourceLicenseContext context = new ResourceLicenseContext();
			// TableParameter's assembly carries no licence resource, so no key is found.
			Assert.Null(context.GetSavedLicenseKey(typeof(TableParameter), typeof(TableParameter).Assembly));
		}
	}
}
