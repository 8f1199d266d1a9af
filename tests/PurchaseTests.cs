/*
 * Covers the purchase path: a PurchaseLocker that goes through the parent gate to the store, a
 * purchase the store reports, the status rule of each purchase type, prices taken from the store's
 * item data, and the gate itself. Each test starts from Support.NewWorld. Entries added to the
 * shared build config and static event handlers are removed in finally blocks. Store answers
 * arrive through the SmartIAP host items and the agent's private completion handler.
 */
using System;
using System.Collections.Generic;
using AssetsCore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PurchaseTests
{
	/// <summary>
	/// Used as the chapter's googleSKU and, in the price test, as the name and Sku of a dynamic
	/// InApp entry.
	/// </summary>
	const string ChapterSku = "com.example.kids.season2";

	/// <summary>A lock image hidden once its purchase is bought, as the scenes' lockers are set.</summary>
	static PurchaseLocker Locker(string id)
	{
		var go = new GameObject("Lock");
		// The object stays inactive while purchaseID and action are set, so the locker's start-up
		// code sees them once it is activated.
		go.SetActive(false);
		go.AddComponent<Image>();
		var locker = go.AddComponent<PurchaseLocker>();
		locker.purchaseID = id;
		locker.action = PurchaseLocker.Action.ShowOrHide;
		go.SetActive(true);
		return locker;
	}

	[Fact]
	public void PurchaseThroughGateIsRefusedByStoreAndStaysLocked()
	{
		Support.NewWorld();
		var locker = Locker("All");
		locker.Purchase();
		// After the gate is solved, the store refuses with "unpaid"; the extra frame lets the
		// locker refresh, and its image stays enabled.
		Support.Answer();
		Host.Frame();

		Assert.Contains(Host.Log, l => l.Contains("OnPurchaseFailed: unpaid"));
		Assert.False(PurchaseController.PurchaseStatus("All"));
		Assert.True(locker.GetComponent<Image>().enabled);
	}

	[Fact]
	public void PurchaseReportedByStoreUnlocksLockerAndAllUnlocksEveryChapter()
	{
		Support.NewWorld();
		new GameObject("Managers").AddComponent<ChapterManager>();
		var chapter = new Chapter { id = "season2", googleSKU = ChapterSku };
		var locker = Locker("All");
		Assert.False(ChapterManager.IsPurchased(chapter));

		// Calls SmartIAPAgent's private static completion handler by reflection with a receipt for
		// the "all" SKU. This sets purchased_All, hides the locker, and marks the chapter
		// purchased even though its own SKU was never bought.
		Support.StoreReports("com.example.kids.all");

		Assert.Equal(1, PlayerPrefs.GetInt("purchased_All", 0));
		Assert.False(locker.GetComponent<Image>().enabled);
		Assert.True(ChapterManager.IsPurchased(chapter));
	}

	[Fact]
	public void PurchaseStatusFollowsEachType()
	{
		Support.NewWorld();
		var config = BuildConfigLoader.LoadConfiguration();
		// A dynamic Free entry is added here and removed in finally so later tests don't see it.
		config.Purchases.Add(new BuildConfigCollection.PurchaseInfo("free") { Type = BuildConfigCollection.PurchaseType.Free, Dynamic = true });
		try
		{
			Assert.True(PurchaseController.PurchaseStatus("free"));
			Assert.False(PurchaseController.PurchaseStatus("All"));
			// "All" follows the purchased_All pref, "Subscribe" follows ForParentsSubscribed, and
			// "paid" stays false while nothing records it.
			PlayerPrefs.SetInt("purchased_All", 1);
			Assert.True(PurchaseController.PurchaseStatus("All"));
			Assert.False(PurchaseController.PurchaseStatus("Subscribe"));
			PlayerPrefs.SetInt("ForParentsSubscribed", 1);
			Assert.True(PurchaseController.PurchaseStatus("Subscribe"));
			Assert.False(PurchaseController.PurchaseStatus("paid"));

			Assert.False(PurchaseController.PurchaseStatus("Advert"));
			PurchaseController.Purchase("Advert");
			Assert.True(PurchaseController.PurchaseStatus("Advert"));
			// Backdates the advert timer by AdvertTime minutes plus one second, counted in seconds
			// since year 1. For an AdvertTime of 30, that is now minus 1801 seconds, so the advert
			// purchase has just expired.
			var started = TimeSpan.FromTicks(DateTime.Now.Ticks).TotalSeconds - 60 * config.GetPurchase("Advert").AdvertTime - 1;
			PlayerPrefs.SetString("ads_timer_Advert", started.ToString());
			Assert.False(PurchaseController.PurchaseStatus("Advert"));
		}
		finally
		{
			config.Purchases.RemoveAll(it => it.Name == "free");
		}
	}

	[Fact]
	public void PricesComeFromTheStoreItemData()
	{
		Support.NewWorld();
		new GameObject("Managers").AddComponent<ChapterManager>();
		var config = BuildConfigLoader.LoadConfiguration();
		// Removes any entry with this name first, so the added one is the only match.
		config.Purchases.RemoveAll(it => it.Name == ChapterSku);
		config.Purchases.Add(new BuildConfigCollection.PurchaseInfo(ChapterSku) { Type = BuildConfigCollection.PurchaseType.InApp, Sku = ChapterSku, Dynamic = true });
		// The shown price is formattedPrice followed by currency: "149" + " RUB" gives "149 RUB".
		SmartIAP.HostItems[ChapterSku] = new SmartIAPItem { formattedPrice = "149", currency = " RUB" };
		SmartIAP.HostItems["com.example.kids.all"] = new SmartIAPItem { formattedPrice = "299", currency = " RUB" };
		var chapter = new Chapter { id = "season2", map = "map2", googleSKU = ChapterSku };

		var window = new GameObject("BuyWindow");
		var control = window.AddComponent<PurchaseControl>();
		Text buy = new GameObject("Buy").AddComponent<Text>(), buyAll = new GameObject("BuyAll").AddComponent<Text>();
		Support.Set(control, "_buy", buy, "_buyAll", buyAll);
		window.AddComponent<MegaWindow>();
		window.AddComponent<PurchaseLocker>();
		var priceObject = new GameObject("Price");
		var label = new GameObject("Label").AddComponent<TextMesh>();
		label.transform.parent = priceObject.transform;
		var price = priceObject.AddComponent<ChapterPrice>();

		PurchaseControl.Show(chapter);
		price.Set(chapter);
		// Before Refresh, the button uses the control's ChapterPrice and the price label stays
		// hidden.
		Assert.Equal(string.Format(control.BuyChapterText, control.ChapterPrice), buy.text);
		Assert.False(label.gameObject.activeSelf);

		PurchaseController.Refresh(new List<string> { ChapterSku, "com.example.kids.all" });
		// Prices arrive after Refresh; 0.3 seconds of frames lets the window text and the label
		// update.
		Host.Run(0.3f);
		Assert.Equal(string.Format(control.BuyChapterText, "149 RUB"), buy.text);
		Assert.Equal(string.Format(control.BuyAllText, "299 RUB"), buyAll.text);
		Assert.Equal("149 RUB", label.text);
		Assert.True(label.gameObject.activeSelf);
	}

	[Fact]
	public void GateGivesNewTaskOnWrongAnswerAndCompletesOnRightOne()
	{
		Support.NewWorld();
		// Records the order in which the gate's callback and the static OnComplete event run.
		var calls = new List<string>();
		Action completed = () => calls.Add("OnComplete");
		MathUnlocker.OnComplete += completed;
		try
		{
			MathUnlocker.ShowGlobal(() => calls.Add("callback"));
			var gate = UnityEngine.Object.FindObjectOfType<MathUnlocker>();
			// An answer off by one calls neither callback and keeps the gate active.
			Support.Answer(1);
			Assert.Empty(calls);
			Assert.True(gate.gameObject.activeSelf);

			Support.Answer();
			Assert.Equal(new[] { "callback", "OnComplete" }, calls);
			Assert.False(gate.gameObject.activeSelf);
		}
		finally
		{
			// OnComplete is static, so the handler is removed even when an assertion fails.
			MathUnlocker.OnComplete -= completed;
		}
	}
}
