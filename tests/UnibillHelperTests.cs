/*
 * Drives UnibillHelper through Unibill's callbacks and checks the message, unlock and koin state
 * it leaves in GUIAbout. All of that state lives in static fields, so the tests run one at a time
 * and the constructor resets every field before each test. One LicenceServer, started once on a
 * free loopback port, answers every post, and WWW_HOST sends the helper's requests to it. A
 * purchase or a restore only finishes once the helper's coroutines have been stepped, which Frames
 * does.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Unibill;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the engine's part: it starts a UnibillHelper, raises the store's callbacks as Unibill would, and runs frames.
public class UnibillHelperTests
{
	/// <summary>
	/// Has userId, receiptId and sku; BadReceiptsAreRefusedBeforeAnyPost shows that the same JSON
	/// without sku counts as invalid.
	/// </summary>
	private const string AmazonReceipt = "{\"userId\":\"user\",\"receiptId\":\"receipt\",\"sku\":\"blast.fullversion\"}";
	/// <summary>
	/// A static initialiser, so one server serves every test in the class; each constructor then
	/// points WWW_HOST back at it.
	/// </summary>
	private static string licenceServer = StartLicenceServer();
	private UnibillHelper helper = new UnibillHelper();

	/// <summary>
	/// Clearing the Unibiller callbacks drops the handlers an earlier test's helper installed, so
	/// only those from this test's Start fire.
	/// </summary>
	public UnibillHelperTests()
	{
		GUIAbout.unibill = true;
		GUIAbout.unlocked = false;
		GUIAbout.koins = 0;
		GUIAbout.showOK = false;
		GUIAbout.messageString = string.Empty;
		GUIAbout.appStore = AppStore.Amazon;
		UnibillHelper.IAPready = false;
		UnibillHelper.items = null;
		UnibillHelper.doDeactivate = false;
		UnibillHelper.purchaseInitiated = false;
		Unibiller.onBillerReady = null;
		Unibiller.onTransactionsRestored = null;
		Unibiller.onPurchaseFailed = null;
		Unibiller.onPurchaseCompleteEvent = null;
		Unibiller.onPurchaseDeferred = null;
		Application.loadedLevelName = string.Empty;
		// Set again for each test, because UnreachableServerShowsAnError points it at a port where
		// nothing listens.
		Environment.SetEnvironmentVariable("WWW_HOST", licenceServer);
	}

	private static string StartLicenceServer()
	{
		string host = "http://127.0.0.1:" + FreeLoopbackPort();
		LicenceServer.Start(host + "/");
		return host;
	}

	/// <summary>
	/// Port 0 lets the system pick a free port; stopping the listener frees it for the licence
	/// server or, in UnreachableServerShowsAnError, leaves it with no listener.
	/// </summary>
	private static int FreeLoopbackPort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>
	/// Three passes with no sleeping, so a coroutine waiting on WaitForSeconds would not resume
	/// here; the tests count on the helper's work finishing within these passes.
	/// </summary>
	private static void Frames()
	{
		for (int frame = 0; frame < 3; frame++)
		{
			MonoBehaviour.RunCoroutines();
		}
	}

	/// <summary>
	/// Sets purchaseInitiated first, because without it the completion event changes nothing (see
	/// PurchaseNotInitiatedHereChangesNothing); items[0] is blast.fullversion, and the message is
	/// cleared so that only this purchase's answer is returned.
	/// </summary>
	private string Purchase(string receipt)
	{
		GUIAbout.messageString = string.Empty;
		UnibillHelper.purchaseInitiated = true;
		Unibiller.onPurchaseCompleteEvent(new PurchaseEvent { PurchasedItem = UnibillHelper.items[0], Receipt = receipt });
		Frames();
		return GUIAbout.messageString;
	}

	/// <summary>
	/// A PKCS#7 container over three bytes, signed by a self-signed certificate whose subject is
	/// CN=Apple Inc. and which is valid from yesterday to tomorrow, so neither the name nor the
	/// dates explain why the helper still answers IAPReceiptInvalid.
	/// </summary>
	private static string SelfSignedAppleReceipt()
	{
		using (RSA key = RSA.Create(2048))
		{
			CertificateRequest request = new CertificateRequest("CN=Apple Inc.", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
			{
				SignedCms cms = new SignedCms(new ContentInfo(new byte[] { 1, 2, 3 }));
				cms.ComputeSignature(new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, certificate));
				return Convert.ToBase64String(cms.Encode());
			}
		}
	}

	[Fact]
	public void StartReadsTheInventory()
	{
		helper.Start();
		Assert.True(UnibillHelper.IAPready);
		// This order follows the inventory file that Unibiller.Initialise reads.
		Assert.Equal(new[] { "blast.fullversion", "blast.koins", "blast.subscription", "blast.subscription.google" }, Array.ConvertAll(UnibillHelper.items, item => item.LocalId));
	}

	[Fact]
	public void StoreIsNotReadyWithoutUnibillOrAfterACriticalError()
	{
		GUIAbout.unibill = false;
		helper.Start();
		Assert.False(helper.enabled);
		Assert.False(UnibillHelper.IAPready);
		GUIAbout.unibill = true;
		new UnibillHelper().Start();
		// Start's Initialise has already reported SUCCESS, so IAPready is cleared to check that
		// CRITICAL_ERROR does not set it again.
		UnibillHelper.IAPready = false;
		Unibiller.onBillerReady(UnibillState.CRITICAL_ERROR);
		Assert.False(UnibillHelper.IAPready);
	}

	[Fact]
	public void FailedAndDeferredPurchasesShowTheirTexts()
	{
		helper.Start();
		Unibiller.onPurchaseFailed(new PurchaseFailedEvent { Reason = PurchaseFailureReason.PAYMENT_DECLINED });
		Assert.True(GUIAbout.showOK);
		Assert.Equal(LanguageManager.GetText("IAPPaymentDeclined"), GUIAbout.messageString);
		Unibiller.onPurchaseDeferred(UnibillHelper.items[0]);
		Assert.Equal(LanguageManager.GetText("IAPDeferred"), GUIAbout.messageString);
	}

	[Fact]
	public void UpdateDeactivatesOutsideTheSplashLevel()
	{
		helper.Start();
		GUIAbout.unlocked = true;
		GUIAbout.koins = 5;
		UnibillHelper.doDeactivate = true;
		// In Splash, Update leaves the unlock alone; any other level clears unlocked, koins and
		// doDeactivate.
		Application.loadedLevelName = "Splash";
		helper.Update();
		Assert.True(GUIAbout.unlocked);
		Application.loadedLevelName = "Menu";
		helper.Update();
		Assert.False(GUIAbout.unlocked);
		Assert.Equal(0, GUIAbout.koins);
		Assert.False(UnibillHelper.doDeactivate);
	}

	[Fact]
	public void MacReceiptRefreshedThatIsNotApplesDeactivates()
	{
		GUIAbout.appStore = AppStore.MacAppStore;
		helper.Start();
		// These three bytes are not a PKCS#7 container at all.
		helper.onAppReceiptRefreshed(Convert.ToBase64String(new byte[] { 1, 2, 3 }));
		Assert.True(UnibillHelper.doDeactivate);
	}

	[Fact]
	public void BadReceiptsAreRefusedBeforeAnyPost()
	{
		helper.Start();
		Assert.Equal(LanguageManager.GetText("IAPReceiptEmpty"), Purchase(string.Empty));
		Assert.Equal(LanguageManager.GetText("IAPReceiptInvalid"), Purchase("{\"userId\":\"user\",\"receiptId\":\"receipt\"}"));
		GUIAbout.appStore = AppStore.iOSAppStore;
		Assert.Equal(LanguageManager.GetText("IAPReceiptInvalid"), Purchase(SelfSignedAppleReceipt()));
		Assert.False(GUIAbout.unlocked);
	}

	[Fact]
	public void PurchaseNotInitiatedHereChangesNothing()
	{
		helper.Start();
		// purchaseInitiated is left false, so no message and no OK dialog follow.
		Unibiller.onPurchaseCompleteEvent(new PurchaseEvent { PurchasedItem = UnibillHelper.items[0], Receipt = AmazonReceipt });
		Frames();
		Assert.Equal(string.Empty, GUIAbout.messageString);
		Assert.False(GUIAbout.showOK);
	}

	[Fact]
	public void RestoreWhileUnlockedIsNotNecessary()
	{
		helper.Start();
		GUIAbout.unlocked = true;
		Unibiller.onTransactionsRestored(true);
		Assert.Equal(LanguageManager.GetText("IAPRestoreNotNecessary"), GUIAbout.messageString);
	}

	[Fact]
	public void LicenceServerRefusesAPurchase()
	{
		helper.Start();
		Assert.Equal(LanguageManager.GetText("IAPReceiptRejected"), Purchase(AmazonReceipt));
		Assert.False(GUIAbout.unlocked);
	}

	[Fact]
	public void LicenceServerRefusesARestore()
	{
		helper.Start();
		// No item has a receipt yet, so the restore ends with IAPDisclaimer; after a receipt is
		// given to items[0], GetPurchaseCount gives 1, the receipt is posted, and the server's
		// "Invalid" answer yields IAPReceiptRejected.
		Unibiller.onTransactionsRestored(true);
		Frames();
		Assert.Equal(LanguageManager.GetText("IAPDisclaimer"), GUIAbout.messageString);
		UnibillHelper.items[0].receipt = AmazonReceipt;
		Unibiller.onTransactionsRestored(true);
		Frames();
		Assert.Equal(LanguageManager.GetText("IAPReceiptRejected"), GUIAbout.messageString);
		Assert.False(GUIAbout.unlocked);
	}

	[Fact]
	public void UnreachableServerShowsAnError()
	{
		// Nothing listens on this port, so the post fails with a connection error, and the message
		// begins with "Error. ".
		Environment.SetEnvironmentVariable("WWW_HOST", "http://127.0.0.1:" + FreeLoopbackPort());
		helper.Start();
		Assert.StartsWith("Error. ", Purchase(AmazonReceipt));
		Unibiller.onTransactionsRestored(true);
		Frames();
		Assert.Equal(LanguageManager.GetText("AboutInternetVerify"), GUIAbout.messageString);
		Assert.False(GUIAbout.unlocked);
	}
}
