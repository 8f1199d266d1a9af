using AssetsCore;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The parent gate and the buy window: kept across scenes, so built once, as root objects of the first scene.
	/// Buttons are the `call`s on their public methods.
	/// </summary>
	private static void BuildPurchaseWindows()
	{
		var gate = Obj("MathUnlocker");
		var gateWindow = Obj("Window", gate);
		Add<Text>("Task", gateWindow, 0, 1);
		Program.Set(gate.AddComponent<MathUnlocker>(), "_window", gateWindow);

		var buy = Obj("BuyWindow");
		var window = Obj("Window", buy);
		var control = buy.AddComponent<PurchaseControl>();
		Program.Set(control, "_buy", Add<Text>("Buy", window, 0, 1));
		Program.Set(control, "_buyAll", Add<Text>("BuyAll", window, 0, -1));
		var mega = buy.AddComponent<MegaWindow>();
		mega.Actor = window;
		var locker = buy.AddComponent<PurchaseLocker>();
		locker.purchaseID = "All";
		locker.action = PurchaseLocker.Action.UnityEvent;
		locker.OnPurchased.AddListener(mega.Close);
		buy.AddComponent<PurchaseWindow>().Actor = window;
		window.SetActive(false);
	}

	/// <summary>
	/// The map's purchase parts: the parents' button and the subscription form.
	/// </summary>
	private static void BuildMapPurchases(GameObject root)
	{
		Obj("Parents", root, 4, -3).AddComponent<ParentsButtonController>();

		var form = Obj("Form", Obj("Subscribe", root));
		Add<Text>("Title", form, 0, 1).text = "Подпишитесь на новости";
		Add<Text>("Email", form);
		form.transform.parent.gameObject.AddComponent<SubscribeControl>().Actor = form;
	}
}
