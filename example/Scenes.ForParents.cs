/*
 * Builds the parents' scene. Two root helper objects are created first. A ForParentsController
 * then gets its private fields through Program.Set: star sprites, checkbox sprites, an email field
 * and a hidden subscribe form. RateUs gets its own list of five stars. MoreGames gets a root, a
 * hidden title and an app button prefab. BuildUnlock then wires an ad-unlock locker to a timer, a
 * store helper and a hidden choice popup. Pressing "More" copies the locker's purchases into the
 * store helper and then shows the popup. The sprites come from ParentsSprite as blank named
 * sprites.
 */
using System.Collections.Generic;
using AssetsCore;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// "ForParents": the parents' controller (stars, links, restore, subscribe form), RateUs and MoreGames fed by
	/// ForParentsHelper, the store's setup, the ad-unlock locker with its timer and choice popup, and the paid link.
	/// </summary>
	private static void BuildForParents()
	{
		// These two are root objects, not children of "ForParents".
		Obj("ForParentsHelper").AddComponent<ForParentsHelper>();
		Obj("SmartIAPInitialization").AddComponent<SmartIAPInitialization>();

		var root = Obj("ForParents");
		var controller = root.AddComponent<ForParentsController>();
		// All five stars share these two sprite instances.
		Sprite gray = ParentsSprite("gray"), gold = ParentsSprite("gold");
		Program.Set(controller, "grayStar", gray);
		Program.Set(controller, "goldStar", gold);
		for (var i = 1; i <= 5; i++)
		{
			// Stars sit at x -2 to 2. Only the first one starts gold.
			var star = Add<Image>("Star" + i, root, i - 3, 2);
			star.sprite = i == 1 ? gold : gray;
			star.gameObject.tag = "Stars";
		}
		var form = Obj("SubscribeForm", root);
		var checkbox = Add<Image>("Checkbox", form, -1, 0);
		Program.Set(controller, "checkbox", checkbox.gameObject);
		checkbox.sprite = ParentsSprite("off");
		Program.Set(controller, "checkboxOn", ParentsSprite("on"));
		// "checkboxOff" gets the very sprite the checkbox already shows, while "checkboxOn" gets a
		// separate "on" sprite.
		Program.Set(controller, "checkboxOff", checkbox.sprite);
		Program.Set(controller, "emailText", Add<Text>("Email", form, 1, 0).gameObject);
		Program.Set(controller, "_subscribeFormPanel", form);
		// The form is hidden only after every reference into it has been set.
		form.SetActive(false);

		var rate = Obj("RateUs", root, 0, 1);
		var rateStars = new List<GameObject>();
		for (var i = 1; i <= 5; i++)
		{
			rateStars.Add(Add<Image>("Star" + i, rate, i - 3, 0).gameObject);
		}
		// RateUs gets its own five star objects, not the controller's tagged stars.
		Program.Set(rate.AddComponent<RateUs>(), "_stars", rateStars);

		var more = Obj("MoreGames", root, 0, -1);
		var title = Add<Text>("Title", more);
		title.text = "Наши игры";
		title.gameObject.SetActive(false);
		var app = Obj("AppButton");
		app.AddComponent<Image>();
		app.AddComponent<DelegateProxy>();
		// The app button becomes a prefab before MoreGames receives it as "_appButtonPrefab".
		Host.MakePrefab(app);
		var games = more.AddComponent<MoreGames>();
		Program.Set(games, "_root", Obj("Apps", more));
		Program.Set(games, "_title", title.gameObject);
		Program.Set(games, "_appButtonPrefab", app);

		BuildUnlock(root);
		Obj("PaidLink", root, 3, -3).AddComponent<PaidLink>();
	}

	/// <summary>
	/// The ad unlock: a lock shown until "Advert" or "All" is bought, the remaining ad time under it, and "More", whose
	/// press hands the locker's purchases to the choice popup (its lockers get them by label) and opens it.
	/// </summary>
	private static void BuildUnlock(GameObject root)
	{
		var unlock = Add<Image>("Unlock", root, -3, -3).gameObject;
		var locker = unlock.AddComponent<MultiplePurchaseLocker>();
		// The unlock object is shown or hidden by this locker according to the purchases listed
		// below.
		locker.action = MultiplePurchaseLocker.Action.ShowOrHide;
		locker.purchases = new[]
		{
			new MultiplePurchaseLocker.PurchaseItem { purchaseID = "Advert", label = PurchaseParamHelper.Label.Advert },
			new MultiplePurchaseLocker.PurchaseItem { purchaseID = "All", label = PurchaseParamHelper.Label.BuyAll }
		};
		var time = Add<Text>("Time", unlock, 0, -0.5f);
		var timer = unlock.AddComponent<UnlockTimer>();
		// Each timer tick writes its string into "Time".
		timer.OnTime.AddListener(s => time.text = s);
		timer.OnTimeIsUp.AddListener(locker.CheckPurchases);
		// When time is up, the locker rechecks its purchases first and the time text is cleared
		// second, in the order the listeners were added.
		timer.OnTimeIsUp.AddListener(() => time.text = "");
		var store = unlock.AddComponent<PurchaseParamHelper>();
		store.mode = PurchaseParamHelper.Mode.Store;

		var choice = Obj("Choice", root, 0, -3);
		var items = new List<PurchaseParamHelper.PopulateItem>();
		foreach (var label in new[] { PurchaseParamHelper.Label.Advert, PurchaseParamHelper.Label.BuyAll })
		{
			// The choice items are laid out by their index: Advert at x -1 and BuyAll at x 1.
			var item = Add<Image>(label.ToString(), choice, items.Count * 2 - 1, 0).gameObject.AddComponent<PurchaseLocker>();
			item.purchaseID = "";
			item.action = PurchaseLocker.Action.ShowOrHide;
			var price = Add<Text>("Price", item.gameObject, 0, -0.5f);
			// Each choice item shows its own price from OnPrice.
			item.OnPrice.AddListener(s => price.text = s);
			items.Add(new PurchaseParamHelper.PopulateItem { label = label, purchaseLocker = item });
		}
		// populateData pairs each label with its locker, and that pairing lets the popup match
		// them to the locker's purchases.
		choice.AddComponent<PurchaseParamHelper>().populateData = items.ToArray();
		choice.SetActive(false);

		Press(Obj("More", unlock, 1, 0), () =>
		{
			// The store helper is filled from the locker before the popup is activated.
			store.SetParamsFromLocker(locker);
			choice.SetActive(true);
		});
	}

	private static Sprite ParentsSprite(string name)
	{
		// Every sprite is built from its own blank 1x1 texture with a zero pivot. Only the name
		// tells them apart.
		var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		sprite.name = name;
		return sprite;
	}
}
