/*
 * Hooks Unibill purchase, restore and failure events at start, then checks each purchase or
 * restore receipt locally per store before posting it to that store's validation endpoint. Apple
 * receipts get a PKCS#7 signature check, Google receipts an RSA check, and Amazon receipts a field
 * check. On a "Valid" reply it grants the item through GUIAbout and stores the device ID and a
 * generated key in PlayerPrefs. When a restore brings back no usable receipt, DirectRestore asks
 * the server by device ID and grants only if the returned hash matches a locally generated key.
 * The static items array, filled by onBillerReady, is indexed by position throughout: 0 is the
 * full game, 1 is pay-per-play tokens and 2 is a subscription, with 3 also a subscription on
 * Google.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unibill;
using Unibill.Impl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.Xml;
using System.Text;
using Boo.Lang.Runtime;
using UnityScript.Lang;
using System.Linq;

[Serializable]
public class UnibillHelper : MonoBehaviour
{
	/// <summary>
	/// Null until onBillerReady runs with a non-critical state, so the restore and validation paths
	/// that index it depend on the biller having become ready first.
	/// </summary>
	[NonSerialized]
	public static PurchasableItem[] items;

	/// <summary>
	/// Set true only by onBillerReady; DelayedUnibillCheck reads it to decide whether to retry
	/// initialisation.
	/// </summary>
	[NonSerialized]
	public static bool IAPready;
	private List<string> iapurchases = new List<string>();
	private List<string> timestamps = new List<string>();
	/// <summary>
	/// Shared by both the Mac App Store and iOS App Store branches of DoubleValidate.
	/// </summary>
	private string macvaladdress = "https://licensing.example/iap/ValidateReceipt.php";
	private string googvaladdress = "https://licensing.example/iap/PlayValidation.php";
	private string amazvaladdress = "https://licensing.example/iap/AmazonValidator.php";
	private string checkdirectaddress = "https://licensing.example/iap/SQLCheckDirect.php";

	/// <summary>
	/// Sent as the purchase name for item 0 and as the Game field in DirectRestore; it also salts
	/// the key from generatePassword for item 0.
	/// </summary>
	[NonSerialized]
	public static string gameName = "Blast";

	/// <summary>
	/// Raised when a refreshed Mac receipt fails AppleValidate and consumed once by Update.
	/// </summary>
	[NonSerialized]
	public static bool doDeactivate;

	private int savedKoins;
	/// <summary>
	/// Modulus and Exponent are spliced into an RSAKeyValue XML block in GoogleValidate, so both
	/// must be base64 values in the form FromXmlString accepts.
	/// </summary>
	private string Modulus = "YOUR_GOOGLE_PLAY_LICENSE_KEY_MODULUS";
	private string Exponent = "AQAB";

	/// <summary>
	/// onPurchased validates only while this is true and clears it afterwards, so at most one
	/// validation starts per set.
	/// </summary>
	[NonSerialized]
	public static bool purchaseInitiated;

	/// <summary>
	/// When GUIAbout.unibill is false the component disables itself, so Update never runs and
	/// doDeactivate is not consumed by this instance.
	/// </summary>
	public virtual void Start()
	{
		if (GUIAbout.unibill)
		{
			// Without the inventory resource, the whole GameObject is deactivated before any
			// handler is attached.
			if (Resources.Load("unibillInventory.json") == null)
			{
				Debug.LogError("You must define your purchasable inventory within the inventory editor!");
				gameObject.SetActive(false);
				return;
			}
			// Handlers are attached before Initialise so any callback it raises finds them.
			Unibiller.onBillerReady += onBillerReady;
			Unibiller.onTransactionsRestored += onTransactionsRestored;
			Unibiller.onPurchaseFailed += onFailed;
			Unibiller.onPurchaseCompleteEvent += onPurchased;
			Unibiller.onPurchaseDeferred += onDeferred;
			Unibiller.Initialise();
			// Runs alongside initialisation as a retry and timeout check.
			StartCoroutine(DelayedUnibillCheck());
			// Apple extensions exist only on the Mac and iPhone players, so the receipt-refresh
			// handlers are attached only there.
			if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				IAppleExtensions appleExtensions = Unibiller.getAppleExtensions();
				appleExtensions.onAppReceiptRefreshed += onAppReceiptRefreshed;
				appleExtensions.onAppReceiptRefreshFailed += onAppReceiptRefreshFailed;
			}
		}
		else
		{
			enabled = false;
		}
	}

	public virtual IEnumerator DelayedUnibillCheck()
	{
		// WaitForSeconds counts scaled time, so scaling by timeScale keeps the wait near five real
		// seconds: at timeScale 0.5 it waits 2.5 scaled seconds, which is 5 real ones; at
		// timeScale 0 it ends on the next frame.
		yield return new WaitForSeconds(5 * Time.timeScale);
		if (!IAPready)
		{
			Unibiller.Initialise();
		}
		yield return new WaitForSeconds(5 * Time.timeScale);
		if (!IAPready)
		{
			Debug.Log("Unibill Unable to Initialize");
		}
	}

	public virtual void Update()
	{
		// Deactivation is held back while the Splash scene is loaded. It then clears unlocked and
		// koins once and resets the flag.
		if (doDeactivate && Application.loadedLevelName != "Splash")
		{
			Debug.Log("Invalid Receipt. Full version deactivated.");
			GUIAbout.unlocked = false;
			GUIAbout.koins = 0;
			doDeactivate = false;
		}
	}

	public virtual void onAppReceiptRefreshed(string refReceipt)
	{
		Debug.Log("App receipt refreshed");
		// Only a Mac App Store receipt is checked here; a refresh on other stores just logs.
		if (GUIAbout.appStore == AppStore.MacAppStore && !AppleValidate(refReceipt))
		{
			doDeactivate = true;
		}
	}

	public virtual void onAppReceiptRefreshFailed()
	{
	}

	public virtual void onBillerReady(UnibillState state)
	{
		Debug.Log("onBillerReady: " + state);
		// Any state other than CRITICAL_ERROR counts as ready.
		if (state != UnibillState.CRITICAL_ERROR)
		{
			IAPready = true;
			items = Unibiller.AllPurchasableItems;
		}
		else
		{
			Debug.Log("UnibillState CRITICAL_ERROR");
		}
	}

	public virtual void onTransactionsRestored(bool success)
	{
		Debug.Log("Transactions restored. " + success);
		// Users already unlocked or holding koins get a message instead of a restore. Otherwise, a
		// successful restore with a receipt on item 0 is validated as a restore. Every other case
		// falls back to the server lookup in DirectRestore.
		if (GUIAbout.unlocked || GUIAbout.koins > 0)
		{
			GUIAbout.showOK = true;
			GUIAbout.messageString = LanguageManager.GetText("IAPRestoreNotNecessary");
		}
		else if (success && Unibiller.GetPurchaseCount(items[0]) > 0 && items[0].receipt != string.Empty && items[0].receipt != null)
		{
			StartCoroutine(DoubleValidate(items[0].receipt, items[0].LocalId, true));
		}
		else
		{
			StartCoroutine(DirectRestore());
		}
	}

	public virtual void onPurchased(PurchaseEvent e)
	{
		Debug.Log("Purchase OK: " + e.PurchasedItem.LocalId + "  " + purchaseInitiated);
		// Purchase events that arrive while purchaseInitiated is false are only logged, with no
		// validation or grant.
		if (purchaseInitiated)
		{
			StartCoroutine(DoubleValidate(e.Receipt, e.PurchasedItem.LocalId, false));
			purchaseInitiated = false;
		}
	}

	public virtual void onCancelled(PurchasableItem item)
	{
		GUIAbout.messageString = LanguageManager.GetText("IAPPurchaseCancelled");
		GUIAbout.showOK = true;
	}

	public virtual void onDeferred(PurchasableItem item)
	{
		GUIAbout.messageString = LanguageManager.GetText("IAPDeferred");
		GUIAbout.showOK = true;
	}

	/// <summary>
	/// Each matching reason overwrites messageString. An unmatched reason leaves it as it was, so
	/// the dialog shows earlier text, or nothing if it was empty.
	/// </summary>
	public virtual void onFailed(PurchaseFailedEvent e)
	{
		Debug.Log("Purchase failed: " + e.Reason);
		if (e.Reason == PurchaseFailureReason.SYSTEM_NOT_READY)
		{
			GUIAbout.messageString = LanguageManager.GetText("IAPSystemNotReady");
		}
		if (e.Reason == PurchaseFailureReason.SYSTEM_NOT_AVAILABLE)
		{
			GUIAbout.messageString = LanguageManager.GetText("IAPSystemNotAvailable");
		}
		if (e.Reason == PurchaseFailureReason.ALREADY_OWNED)
		{
			GUIAbout.messageString = LanguageManager.GetText("IAPPressRestore");
		}
		if (e.Reason == PurchaseFailureReason.ITEM_NOT_AVAILABLE)
		{
			GUIAbout.messageString = LanguageManager.GetText("IAPItemNotAvailable");
		}
		if (e.Reason == PurchaseFailureReason.INVALID_RECEIPT)
		{
			GUIAbout.messageString = LanguageManager.GetText("IAPInvalidReceipt");
		}
		if (e.Reason == PurchaseFailureReason.CANCELLED)
		{
			GUIAbout.messageString = LanguageManager.GetText("IAPPurchaseCancelled");
		}
		if (e.Reason == PurchaseFailureReason.PAYMENT_DECLINED)
		{
			GUIAbout.messageString = LanguageManager.GetText("IAPPaymentDeclined");
		}
		if (e.Reason == PurchaseFailureReason.UNKNOWN)
		{
			GUIAbout.messageString = LanguageManager.GetText("IAPUnknownError");
		}
		if (GUIAbout.messageString != string.Empty)
		{
			GUIAbout.showOK = true;
		}
	}

	/// <summary>
	/// Runs the local check for the current store, then the server check. A store outside Apple,
	/// Google and Amazon does nothing after the first frame. A null or empty receipt only shows the
	/// IAPReceiptEmpty message.
	/// </summary>
	public virtual IEnumerator DoubleValidate(string preReceipt, string theItem, bool restore)
	{
		if (preReceipt != string.Empty && preReceipt != null)
		{
			// Defers the work by one frame before validating.
			yield return null;
			if (GUIAbout.appStore == AppStore.MacAppStore || GUIAbout.appStore == AppStore.iOSAppStore)
			{
				if (AppleValidate(preReceipt))
				{
					Debug.Log("Receipt validated locally");
					GUIAbout.messageString = LanguageManager.GetText("IAPValidReceipt");
					// The purchase kind defaults to gameName for item 0. It is the purchase field
					// sent to the server and the second argument to generatePassword.
					var thePurch = gameName;
					if (theItem == items[1].LocalId)
					{
						thePurch = "PayPerPlay";
					}
					if (theItem == items[2].LocalId)
					{
						thePurch = "Subscription";
					}
					// Line breaks are stripped only from Apple receipts before posting; Google and
					// Amazon receipts are sent unchanged.
					string tempReceipt = preReceipt.Replace("\n", string.Empty);
					tempReceipt = tempReceipt.Replace("\r", string.Empty);
					var myform = new WWWForm();
					myform.AddField("restore", restore.ToString());
					myform.AddField("purchase", thePurch);
					myform.AddField("purchaseid", theItem);
					myform.AddField("deviceid", SystemInfo.deviceUniqueIdentifier);
					if (GUIAbout.appStore == AppStore.MacAppStore)
					{
						myform.AddField("store", "Mac AppStore");
					}
					else
					{
						myform.AddField("store", "iOS AppStore");
					}
					myform.AddField("receipt", tempReceipt);
					// MD5 of the device ID with a fixed suffix, sent beside the plain deviceid
					// field.
					myform.AddField("hash", Md5.Md5Sum(SystemInfo.deviceUniqueIdentifier + "YOUR_RECEIPT_HASH_SALT"));
					WWW val_post = new WWW(macvaladdress, myform);
					// On a transport error the coroutine ends after showing the error, leaving
					// unlocked and koins untouched.
					yield return val_post;
					if (!string.IsNullOrEmpty(val_post.error))
					{
						GUIAbout.showOK = true;
						GUIAbout.messageString = "Error. " + val_post.error;
						yield break;
					}
					// The reply must start with the line "Valid". The second line is the payload:
					// the koin count for item 1, or the expiration for a subscription. For
					// example, "Valid\n25" for item 1 sets koins to 25.
					var lines = val_post.text.Split('\n');
					if (lines[0] == "Valid")
					{
						Debug.Log("Receipt validated remotely");
						if (theItem == items[0].LocalId)
						{
							GUIAbout.unlocked = true;
						}
						if (theItem == items[1].LocalId)
						{
							GUIAbout.koins = UnityBuiltins.parseInt(lines[1]);
						}
						if (theItem == items[2].LocalId)
						{
							GUIAbout.unlocked = true;
							GUIAbout.expiration = lines[1];
						}
						// Persists the device ID under Email and the generated key under KeyCode.
						// It then clears the IAPValidReceipt text set earlier, so no dialog
						// follows a success.
						var doubleKey = SystemInfo.deviceUniqueIdentifier;
						PlayerPrefs.SetString("Email", doubleKey);
						PlayerPrefs.SetString("KeyCode", GUIAbout.generatePassword(doubleKey, thePurch));
						PlayerPrefs.Save();
						GUIAbout.messageString = string.Empty;
					}
					else
					{
						GUIAbout.showOK = true;
						GUIAbout.messageString = LanguageManager.GetText("IAPReceiptRejected");
					}
				}
				else
				{
					GUIAbout.showOK = true;
					GUIAbout.messageString = LanguageManager.GetText("IAPReceiptInvalid");
				}
			}
			if (GUIAbout.appStore == AppStore.Google)
			{
				if (GoogleValidate(preReceipt))
				{
					Debug.Log("Receipt validated locally");
					GUIAbout.messageString = LanguageManager.GetText("IAPValidReceipt");
					var thePurch = gameName;
					if (theItem == items[1].LocalId)
					{
						thePurch = "PayPerPlay";
					}
					if (theItem == items[2].LocalId)
					{
						thePurch = "Subscription";
					}
					// Google alone maps a fourth item, and it also counts as a subscription.
					if (theItem == items[3].LocalId)
					{
						thePurch = "Subscription";
					}
					var myform = new WWWForm();
					myform.AddField("restore", restore.ToString());
					myform.AddField("purchase", thePurch);
					myform.AddField("purchaseid", theItem);
					myform.AddField("deviceid", SystemInfo.deviceUniqueIdentifier);
					myform.AddField("store", "GooglePlay");
					myform.AddField("receipt", preReceipt);
					myform.AddField("hash", Md5.Md5Sum(SystemInfo.deviceUniqueIdentifier + "YOUR_RECEIPT_HASH_SALT"));
					WWW val_post = new WWW(googvaladdress, myform);
					yield return val_post;
					if (!string.IsNullOrEmpty(val_post.error))
					{
						GUIAbout.showOK = true;
						GUIAbout.messageString = "Error. " + val_post.error;
						yield break;
					}
					// Same reply layout as the Apple branch.
					var lines = val_post.text.Split('\n');
					if (lines[0] == "Valid")
					{
						Debug.Log("Receipt validated remotely");
						if (theItem == items[0].LocalId)
						{
							GUIAbout.unlocked = true;
						}
						if (theItem == items[1].LocalId)
						{
							GUIAbout.koins = UnityBuiltins.parseInt(lines[1]);
						}
						if (theItem == items[2].LocalId || theItem == items[3].LocalId)
						{
							GUIAbout.unlocked = true;
							GUIAbout.expiration = lines[1];
						}
						var doubleKey = SystemInfo.deviceUniqueIdentifier;
						PlayerPrefs.SetString("Email", doubleKey);
						PlayerPrefs.SetString("KeyCode", GUIAbout.generatePassword(doubleKey, thePurch));
						PlayerPrefs.Save();
						GUIAbout.messageString = string.Empty;
					}
					else
					{
						GUIAbout.showOK = true;
						GUIAbout.messageString = LanguageManager.GetText("IAPReceiptRejected");
					}
				}
				else
				{
					GUIAbout.showOK = true;
					GUIAbout.messageString = LanguageManager.GetText("IAPReceiptInvalid");
				}
			}
			if (GUIAbout.appStore == AppStore.Amazon)
			{
				if (AmazonValidate(preReceipt))
				{
					Debug.Log("Receipt validated locally");
					GUIAbout.messageString = LanguageManager.GetText("IAPValidReceipt");
					var thePurch = gameName;
					if (theItem == items[1].LocalId)
					{
						thePurch = "PayPerPlay";
					}
					if (theItem == items[2].LocalId)
					{
						thePurch = "Subscription";
					}
					var myform = new WWWForm();
					myform.AddField("restore", restore.ToString());
					myform.AddField("purchase", thePurch);
					myform.AddField("purchaseid", theItem);
					myform.AddField("deviceid", SystemInfo.deviceUniqueIdentifier);
					myform.AddField("store", "Amazon");
					myform.AddField("receipt", preReceipt);
					myform.AddField("hash", Md5.Md5Sum(SystemInfo.deviceUniqueIdentifier + "YOUR_RECEIPT_HASH_SALT"));
					WWW val_post = new WWW(amazvaladdress, myform);
					yield return val_post;
					if (!string.IsNullOrEmpty(val_post.error))
					{
						GUIAbout.showOK = true;
						GUIAbout.messageString = "Error. " + val_post.error;
						yield break;
					}
					// Same reply layout as the Apple branch.
					var lines = val_post.text.Split('\n');
					if (lines[0] == "Valid")
					{
						Debug.Log("Receipt validated remotely");
						if (theItem == items[0].LocalId)
						{
							GUIAbout.unlocked = true;
						}
						if (theItem == items[1].LocalId)
						{
							GUIAbout.koins = UnityBuiltins.parseInt(lines[1]);
						}
						if (theItem == items[2].LocalId)
						{
							GUIAbout.unlocked = true;
							GUIAbout.expiration = lines[1];
						}
						var doubleKey = SystemInfo.deviceUniqueIdentifier;
						PlayerPrefs.SetString("Email", doubleKey);
						PlayerPrefs.SetString("KeyCode", GUIAbout.generatePassword(doubleKey, thePurch));
						PlayerPrefs.Save();
						GUIAbout.messageString = string.Empty;
					}
					else
					{
						GUIAbout.showOK = true;
						GUIAbout.messageString = LanguageManager.GetText("IAPReceiptRejected");
					}
				}
				else
				{
					GUIAbout.showOK = true;
					GUIAbout.messageString = LanguageManager.GetText("IAPReceiptInvalid");
				}
			}
		}
		else
		{
			GUIAbout.showOK = true;
			GUIAbout.messageString = LanguageManager.GetText("IAPReceiptEmpty");
		}
	}

	/// <summary>
	/// Checks only structure, not a signature. The decoded object needs more than two keys, and
	/// userId and receiptId must both be truthy under Boo's ToBool. {"userId":"u","receiptId":"r"}
	/// has two keys and fails. A missing key throws from the dictionary indexer.
	/// </summary>
	public virtual bool AmazonValidate(string encReceipt)
	{
		var receiptData = (Dictionary<string, object>)MiniJSON.jsonDecode(encReceipt);
		return receiptData.Count > 2 && RuntimeServices.ToBool(receiptData["userId"]) && RuntimeServices.ToBool(receiptData["receiptId"]);
	}

	/// <summary>
	/// Verifies the "signature" field as an RSA PKCS#1 signature over the UTF-8 bytes of the "json"
	/// field, using SHA-1 and the key from Modulus and Exponent. A malformed base64 signature
	/// throws FormatException, which is not caught here and ends the calling coroutine.
	/// </summary>
	public virtual bool GoogleValidate(string encReceipt)
	{
		var receiptData = (Dictionary<string, object>)MiniJSON.jsonDecode(encReceipt);
		var originalJson = (string)RuntimeServices.Coerce(receiptData["json"], typeof(string));
		var signature = (string)RuntimeServices.Coerce(receiptData["signature"], typeof(string));
		RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
		RSA.FromXmlString("<RSAKeyValue><Modulus>" + Modulus + "</Modulus><Exponent>" + Exponent + "</Exponent></RSAKeyValue>");
		byte[] signbytye = System.Convert.FromBase64String(signature);
		SHA1Managed SHhash = new SHA1Managed();
		byte[] tobytes = Encoding.UTF8.GetBytes(originalJson);
		return RSA.VerifyData(tobytes, SHhash, signbytye);
	}

	public virtual bool AppleValidate(string encReceipt)
	{
		// Each stage (base64 decode, CMS decode, signature check) logs and returns false on
		// failure, so callers see only true or false.
		if (encReceipt == string.Empty || encReceipt == null)
		{
			return false;
		}
		else
		{
			byte[] data;
			try
			{
				data = System.Convert.FromBase64String(encReceipt);
			}
			catch (Exception ex)
			{
				Debug.Log("ERROR: " + ex.Message);
				return false;
			}
			SignedCms cms = new SignedCms();
			try
			{
				cms.Decode(data);
			}
			catch (Exception ex)
			{
				Debug.Log("ERROR: " + ex.Message);
				return false;
			}
			try
			{
				// Passing false makes CheckSignature validate the signer certificates as well as
				// the signature bytes.
				cms.CheckSignature(false);
			}
			catch (Exception ex)
			{
				Debug.Log("ERROR: " + ex.Message);
				return false;
			}
			// Only the first signer is inspected. It is accepted when its issuer distinguished
			// name contains "Apple".
			X509IssuerSerial xIssuerSerial = (X509IssuerSerial)cms.SignerInfos[0].SignerIdentifier.Value;
			var issuer = xIssuerSerial.IssuerName;
			if (issuer.Contains("Apple"))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Server-side restore keyed by device ID, used when no receipt can be validated. A transport
	/// error asks the user to check the connection. A reply containing "Error." shows the expired
	/// or disclaimer text. Otherwise the reply is split on '|' and matched by keyword.
	/// </summary>
	public virtual IEnumerator DirectRestore()
	{
		var newform = new WWWForm();
		newform.AddField("id", "null");
		newform.AddField("Game", gameName);
		newform.AddField("Email", SystemInfo.deviceUniqueIdentifier);
		newform.AddField("Hash", Md5.Md5Sum(SystemInfo.deviceUniqueIdentifier + "YOUR_RESTORE_HASH_SALT"));
		WWW check_post = new WWW(checkdirectaddress, newform);
		yield return check_post;
		if (!string.IsNullOrEmpty(check_post.error))
		{
			GUIAbout.showOK = true;
			GUIAbout.messageString = LanguageManager.GetText("AboutInternetVerify");
		}
		else if (check_post.text.Contains("Error."))
		{
			if (check_post.text.Contains("subscription has expired"))
			{
				GUIAbout.showOK = true;
				GUIAbout.messageString = LanguageManager.GetText("IntroExpired");
			}
			else
			{
				GUIAbout.showOK = true;
				GUIAbout.messageString = LanguageManager.GetText("IAPDisclaimer");
			}
		}
		else
		{
			// Field positions differ by case: a license hash is at index 1, while a subscription
			// or token hash is at index 2 with the expiration or koin count at index 0.
			var subslines = check_post.text.Split('|');
			if (check_post.text.Contains("License Verified."))
			{
				// The key is rebuilt locally and accepted only if its salted MD5 equals the hash
				// the server returned.
				var keytemp = GUIAbout.generatePassword(SystemInfo.deviceUniqueIdentifier, GUIAbout.gameNameKEY);
				if (subslines[1] == Md5.Md5Sum(keytemp + "YOUR_KEY_HASH_SALT"))
				{
					GUIAbout.unlocked = true;
					PlayerPrefs.SetString("Email", SystemInfo.deviceUniqueIdentifier);
					PlayerPrefs.SetString("KeyCode", keytemp);
				}
			}
			else if (check_post.text.Contains("Subscription Verified."))
			{
				var keytemp = GUIAbout.generatePassword(SystemInfo.deviceUniqueIdentifier, "Subscription");
				if (subslines[2] == Md5.Md5Sum(keytemp + "YOUR_KEY_HASH_SALT"))
				{
					GUIAbout.unlocked = true;
					PlayerPrefs.SetString("Email", SystemInfo.deviceUniqueIdentifier);
					PlayerPrefs.SetString("KeyCode", keytemp);
					GUIAbout.expiration = subslines[0];
				}
			}
			else if (check_post.text.Contains("Tokens Verified."))
			{
				var keytemp = GUIAbout.generatePassword(SystemInfo.deviceUniqueIdentifier, "PayPerPlay");
				if (subslines[2] == Md5.Md5Sum(keytemp + "YOUR_KEY_HASH_SALT"))
				{
					PlayerPrefs.SetString("Email", SystemInfo.deviceUniqueIdentifier);
					PlayerPrefs.SetString("KeyCode", keytemp);
					GUIAbout.koins = UnityBuiltins.parseInt(subslines[0]);
					// The key is still stored when the count is below one; the user is only told
					// the koins are finished.
					if (GUIAbout.koins < 1)
					{
						GUIAbout.showOK = true;
						GUIAbout.messageString = LanguageManager.GetText("AboutCoinsFinished");
					}
				}
			}
			else
			{
				GUIAbout.showOK = true;
				GUIAbout.messageString = LanguageManager.GetText("IAPDisclaimer");
			}
		}
	}

	/// <summary>
	/// Runs ifconfig on en0 and reads the 17 characters after "ether " (the offset 6 covers "ether"
	/// plus a space). It then parses six colon-separated hex pairs, so "ether 0a:1b:2c:3d:4e:5f"
	/// yields 10, 27, 44, 61, 78, 95. If "ether" is absent, IndexOf returns -1 and parsing starts
	/// at index 5 of unrelated text.
	/// </summary>
	public virtual byte[] getMacAddress()
	{
		var address = Shell.shell("/sbin/ifconfig", "en0");
		address = address.Substring(address.IndexOf("ether") + 6, 17);
		var items = address.Split(':');
		byte[] data = new byte[6];
		for (int i = 0; i < 6; i++)
		{
			int value = int.Parse(items[i], System.Globalization.NumberStyles.HexNumber);
			// Masking keeps the low byte; two hex digits never exceed 255.
			data[i] = (byte)(value & 255);
		}
		return data;
	}
}
