/*
 * Maps message keys to the English texts shown to the player. GetText looks a key up in one fixed
 * table, built when the type is initialised, and nothing adds to that table at run time. The tests
 * compare messages through GetText rather than through literal strings, so rewording a text keeps
 * them passing, but renaming a key breaks them.
 */
using System.Collections.Generic;

public class LanguageManager
{
	/// <summary>
	/// Keys are matched case-sensitively, as the default string comparer does.
	/// </summary>
	private static Dictionary<string, string> texts = new Dictionary<string, string>
	{
		{ "IAPRestoreNotNecessary", "Your purchase is already active: there is nothing to restore." },
		{ "IAPPurchaseCancelled", "The purchase was cancelled." },
		{ "IAPDeferred", "The purchase is waiting for approval." },
		{ "IAPSystemNotReady", "The store is not ready yet. Please try again in a moment." },
		{ "IAPSystemNotAvailable", "The store is not available on this device." },
		{ "IAPPressRestore", "You already own this item. Please press Restore." },
		{ "IAPItemNotAvailable", "This item is not available in the store." },
		{ "IAPInvalidReceipt", "The store sent an invalid receipt." },
		{ "IAPPaymentDeclined", "The payment was declined." },
		{ "IAPUnknownError", "An unknown error occurred in the store." },
		{ "IAPValidReceipt", "Receipt valid. Checking it with the server..." },
		{ "IAPReceiptRejected", "The server rejected the receipt." },
		{ "IAPReceiptInvalid", "The receipt is not valid." },
		{ "IAPReceiptEmpty", "The store sent no receipt." },
		{ "AboutInternetVerify", "An internet connection is needed to verify your purchase." },
		{ "IntroExpired", "Your subscription has expired." },
		{ "IAPDisclaimer", "No purchase was found for this device." },
		{ "AboutCoinsFinished", "You have no koins left." }
	};

	/// <summary>
	/// A key that is not in the table throws KeyNotFoundException rather than giving null or an
	/// empty text.
	/// </summary>
	public static string GetText(string key)
	{
		return texts[key];
	}
}
