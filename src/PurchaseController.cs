/*
 * Keeps all purchase logic in one static class, built on the build configuration that is loaded
 * when the class first initialises. Purchase dispatches on the purchase type. Ownership is kept in
 * PlayerPrefs: purchased_ plus the name for InApp items, ForParentsSubscribed for subscriptions,
 * and ads_timer_ plus the ID for adverts. PurchaseStatus reads these keys. The SmartIAP callbacks,
 * wired by SmartIAPEventAgent, map a store SKU back to every configured name that uses it. They
 * then write the keys and raise OnSuccessfulPurchase, which the locker components listen to.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using AssetsCore;

public static class PurchaseController {
	public delegate void PurchaseFailedHandler(string purchaseId);
	public delegate void PurchaseSuccessfulHandler(string purchaseId);
	public delegate void OnRestorHandler();

	/// <summary>
	/// Methods use this without null checks, so the configuration must load.
	/// </summary>
	static BuildConfigCollection.BuildConfiguration config = BuildConfigLoader.LoadConfiguration();
	public static event PurchaseFailedHandler OnFailedPurchase;
	public static PurchaseSuccessfulHandler OnSuccessfulPurchase;
	public static event OnRestorHandler OnRestore;
	/// <summary>
	/// The empty default delegate lets OnItemDataReady raise this without a null check.
	/// </summary>
	public static event Action OnPriceChanged = delegate {};
	public static Action<string> OnPurchaseCanceled;

	public static string[] GetOptions()
	{
		List<string> list = new List<string>();
		// Yields names in configuration order; the SKU callbacks scan this list to map SKUs back
		// to names.
		list.AddRange(config.Purchases.Select(item => item.Name));
		string[] temp = list.ToArray();
		return temp;
	}

	public static void Refresh(List<string> purchases, List<string> subscriptions = null)
    {
        SmartIAP.Instance().RefreshItems(null, purchases.ToArray(), subscriptions == null ? null : subscriptions.ToArray(), purchases.ToArray());
	}

	public static void CheckPrice(Action action)
	{
		CoroutineUtil.Start(DoCheckPrice(action));
	}
	static IEnumerator DoCheckPrice(Action callback)
	{
		// Polls every 0.1 s until at least one price exists; if prices never arrive, the callback
		// never runs.
		while(PriceData.Count == 0)
		{
			yield return new WaitForSeconds(0.1f);
		}
		callback();
	}

	/// <summary>
	/// Filled by OnItemDataReady with store SKUs as keys. Price returns an empty string for any key
	/// not present, for example before item data is ready.
	/// </summary>
	static Dictionary<string, string> PriceData = new Dictionary<string, string>();
	public static string Price(string purchaseId)
	{
		return PriceData.ContainsKey(purchaseId)? PriceData[purchaseId] : string.Empty;
	}
	public static void Purchase(string purchaseId)
	{
	    BuildConfigCollection.PurchaseInfo purchase = GetPurchaseInfo(purchaseId);
		if (purchase == null) {
			Debug.LogError("Purchase id incorrect!");
			return;
		}
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.Append ("Locked Action: " + purchaseId + " -> ");
		// Free and Advert raise success at once and return before logging; the InApp, Subscribe
		// and Locked branches end by writing the log line.
		switch (purchase.Type) {
		case BuildConfigCollection.PurchaseType.Free:
			SuccessfulPurchase (purchaseId);
			return;
		case BuildConfigCollection.PurchaseType.InApp:
			// With FreePurchases set, the store is skipped. SmartIAPAgent's private static
			// completion delegate is read by reflection and invoked with a receipt that carries
			// only the SKU, so the normal completion path runs as if the store had confirmed. If
			// the field or delegate is missing, nothing happens.
			if (!config.FreePurchases) {
					SmartIAP.Instance().Purchase(purchase.Sku);
			} else {
					var onPurchaseCompletedHandler = typeof (SmartIAPAgent).GetField("OnPurchaseCompleted_Handler", 
						System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

					if (onPurchaseCompletedHandler != null) {
						SmartIAPAgent.OnPurchaseCompleted_Delegate handler = onPurchaseCompletedHandler.GetValue (null) as SmartIAPAgent.OnPurchaseCompleted_Delegate;
						if (handler != null) {
							handler (new SmartIAPReceipt { sku = purchase.Sku });
					    }
				    }
			}
				sb.Append("Send PurchaseInfo Query");
				break;
			case BuildConfigCollection.PurchaseType.Subscribe:
				sb.Append("Open Subscribe");
				if (Subscriber) {
					Subscriber.SetActive(true);
				}
				break;
			case BuildConfigCollection.PurchaseType.Locked:
				Application.OpenURL(purchase.Link);
				sb.Append("Open Url");
				break;
		    case BuildConfigCollection.PurchaseType.Advert:
                // Stores the current local time in seconds as a string; PurchaseStatus compares
                // against it.
                PlayerPrefs.SetString("ads_timer_" + purchaseId, TimeSpan.FromTicks(DateTime.Now.Ticks).TotalSeconds.ToString());
                SuccessfulPurchase(purchaseId);
                return;
		}
		EventTracker.Log (sb.ToString());
	}

    public static BuildConfigCollection.PurchaseInfo GetPurchaseInfo(string purchaseId)
    {
        return config.GetPurchase(purchaseId);
    }

	private static void SuccessfulPurchase(string purchaseId)
	{
		if (OnSuccessfulPurchase != null)
		{
			OnSuccessfulPurchase(purchaseId);
		}
	}
	private static void FailedPurchase(string purchaseId)
	{
		if (OnFailedPurchase != null)
		{
			OnFailedPurchase(purchaseId);
		}
	}

	public static bool PurchaseStatus(string purchaseId)
	{
        var purchase = GetPurchaseInfo(purchaseId);
        if (purchase == null)
        {
            Debug.LogError("Purchase id incorrect: " + purchaseId);
            return false;
        }

        switch (purchase.Type)
        {
            case BuildConfigCollection.PurchaseType.Free: return true;
            case BuildConfigCollection.PurchaseType.InApp: 
                // Only a stored 1 counts as owned; the -1 default covers items never bought or
                // removed by a store cancellation.
                if (PlayerPrefs.GetInt("purchased_" + purchaseId, -1) == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case BuildConfigCollection.PurchaseType.Subscribe: return PlayerPrefs.GetInt("ForParentsSubscribed", -1) == 1;
            case BuildConfigCollection.PurchaseType.Locked: return false;
            case BuildConfigCollection.PurchaseType.Advert:
                // A missing key reads as 0, so the elapsed time is huge and the advert counts as
                // not watched.
                var timestring = PlayerPrefs.GetString("ads_timer_" + purchaseId, "0");
                var time = double.Parse(timestring,
                    System.Globalization.NumberStyles.Any);
                // AdvertTime is in minutes. With AdvertTime 5 and a stored 1000, a time of 1250
                // gives 250, which is not above 300, so the item is unlocked. At 1301 the result
                // is 301 and the item is locked.
                if (TimeSpan.FromTicks(DateTime.Now.Ticks).TotalSeconds - time > 60 * purchase.AdvertTime)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            default:
                return false;
        }
	}

	public static void Restore()
	{
        SmartIAP.Instance().RestoreCompletedTransactions();
		// OnRestore is raised right after the restore request, before any restored item is
		// reported. Items that arrive later unlock through the owned-item callbacks.
		if (OnRestore != null)
		{
			OnRestore();
		}
	}
    public static void OnItemDataReady()
    {
        PriceData.Clear();

        List<BuildConfigCollection.PurchaseInfo> list = config.Purchases;
        List<string> idList = list.Select(item => item.Sku).ToList();
        foreach (var id in idList)
        {
            SmartIAPItem item = SmartIAP.Instance().GetItemInfo(id);
            if (item == null)
            {
                continue;
            }
            // Price and currency are joined with no separator. Entries whose SKU the store doesn't
            // know are skipped, and listeners are told only if at least one price was found.
            var valueTemp = item.formattedPrice + item.currency;
            PriceData[id] = valueTemp;
        }
        if (PriceData.Count > 0)
        {
            OnPriceChanged();
        }
    }

    public static void OnPurchaseFailed(string sku, string err)
    {
        string option = string.Empty;
        Debug.Log("OnPurchaseFailed: " + err);
        foreach (string name in GetOptions())
        {
            // When several names share the SKU, the last one in configuration order is reported;
            // with no match, an empty name is passed on.
            if (config.GetPurchase(name).Sku == sku)
                option = name;
        }
        FailedPurchase(option);
        EventTracker.Log("Locked Action: " + option + " -> Purchase Failed");
    }

    public static void OnPurchaseCompleted(SmartIAPReceipt receipt)
    {
        foreach (string name in GetOptions())
        {
            // Every configured name with this SKU is flagged and announced, so names that share a
            // SKU unlock together.
            if (config.GetPurchase(name).Sku == receipt.sku)
            {
                PlayerPrefs.SetInt("purchased_" + name, 1);
                SuccessfulPurchase(name);
                EventTracker.Log("Locked Action: " + name + " -> PurchaseCompleted and unlock");
            }
        }
    }
    public static void OnItemAlreadyOwned(string sku)
    {
        foreach (string name in GetOptions())
        {
            if (config.GetPurchase(name).Sku == sku)
            {
                PlayerPrefs.SetInt("purchased_" + name, 1);
                SuccessfulPurchase(name);
                EventTracker.Log("Locked Action: " + name + " -> Already purchased");
            }
        }
    }
    public static void OnOwnedItemReported(string sku)
    {
        foreach (string name in GetOptions())
        {
            if (config.GetPurchase(name).Sku == sku)
            {
                PlayerPrefs.SetInt("purchased_" + name, 1);
                SuccessfulPurchase(name);
                EventTracker.Log("Locked Action: " + name + " -> OnOwnedItemReported and unlock");
            }
        }
    }
    public static void OnPurchaseCancelledByStore(string sku)
    {
        foreach (string name in GetOptions())
        {
            if (config.GetPurchase(name).Sku == sku)
            {
                // Deleting the flag makes PurchaseStatus report the item as not owned from now on.
                PlayerPrefs.DeleteKey("purchased_" + name);
                if (OnPurchaseCanceled != null)
                {
                    OnPurchaseCanceled(name);
                }
                EventTracker.Log("Locked Action: " + name + " -> PurchaseCancelledByStore");
            }
        }
    }

	///////
	/// SUBSCRIBE
	///////
	public static GameObject Subscriber;
	/// <summary>
	/// Checks a different key from the ForParentsSubscribed key that PurchaseStatus uses for
	/// Subscribe items.
	/// </summary>
	public static bool IsSubscribed()
	{
		return PlayerPrefs.HasKey("Subscription");
	}
}
