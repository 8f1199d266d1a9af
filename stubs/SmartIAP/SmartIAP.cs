// Stands in for SmartIAP (store billing plug-in): a store that answers "unpaid" to every purchase.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum SmartIAPStoreSelection { Google, GooglePlay = Google, Amazon, Samsung }

public class SmartIAPItem
{
	public string formattedPrice;
	public string currency;
}

public class SmartIAPReceipt
{
	public string sku;
}

public class SmartIAPListener : MonoBehaviour
{
}

/// <summary>
/// The agent's static events carry the store's answers; they arrive on the frame after the request.
/// A completed purchase is reported only by invoking the private OnPurchaseCompleted_Handler (as a test or the
/// free-purchase path of the game does through reflection); the store itself never reports one.
/// </summary>
public class SmartIAPAgent : MonoBehaviour
{
	public delegate void OnPurchaseCompleted_Delegate(SmartIAPReceipt receipt);
	public delegate void OnItemAlreadyOwned_Delegate(string sku);
	public delegate void OnPurchaseFailed_Delegate(string sku, string error);
	public delegate void OnOwnedItemReported_Delegate(string sku);
	public delegate void OnItemDataReady_Delegate();
	public delegate void OnPurchaseCancelledByStore_Delegate(string sku);

	static OnPurchaseCompleted_Delegate OnPurchaseCompleted_Handler;

	public static event OnPurchaseCompleted_Delegate OnPurchaseCompleted
	{
		add { OnPurchaseCompleted_Handler += value; }
		remove { OnPurchaseCompleted_Handler -= value; }
	}

	public static event OnItemAlreadyOwned_Delegate OnItemAlreadyOwned;
	public static event OnPurchaseFailed_Delegate OnPurchaseFailed;
	public static event OnOwnedItemReported_Delegate OnOwnedItemReported;
	public static event OnItemDataReady_Delegate OnItemDataReady;
	public static event OnPurchaseCancelledByStore_Delegate OnPurchaseCancelledByStore;

	public string googlePlayPublicKey;
	public string samsungGroupId;
	public SmartIAPStoreSelection store;
	public string[] nonconsumableProductSkus;
	public string[] subscriptionProductSkus;
	public string[] samsungSkusMap;
	public bool testMode;

	static readonly List<Action> _pending = new List<Action>();

	internal static void ReportItemData()
	{
		_pending.Add(() => OnItemDataReady?.Invoke());
	}

	internal static void ReportFailed(string sku, string error)
	{
		_pending.Add(() => OnPurchaseFailed?.Invoke(sku, error));
	}

	static void HostUpdateStep()
	{
		var due = _pending.ToArray();
		_pending.Clear();
		foreach (var report in due)
			report();
	}

	static void HostReset()
	{
		_pending.Clear();
		OnPurchaseCompleted_Handler = null;
		OnItemAlreadyOwned = null;
		OnPurchaseFailed = null;
		OnOwnedItemReported = null;
		OnItemDataReady = null;
		OnPurchaseCancelledByStore = null;
		SmartIAP.HostItems.Clear();
	}
}

/// <summary>The store: knows only the items a test put in HostItems (none by default); nothing is ever paid or owned.</summary>
public class SmartIAP
{
	static readonly SmartIAP _instance = new SmartIAP();

	/// <summary>Item data the store reports, by sku; set by tests.</summary>
	public static readonly Dictionary<string, SmartIAPItem> HostItems = new Dictionary<string, SmartIAPItem>();

	public static SmartIAP Instance()
	{
		return _instance;
	}

	public void RefreshItems(string[] consumableSkus, string[] nonconsumableSkus, string[] subscriptionSkus, string[] samsungSkus)
	{
		SmartIAPAgent.ReportItemData();
	}

	public SmartIAPItem GetItemInfo(string sku)
	{
		SmartIAPItem item;
		return sku != null && HostItems.TryGetValue(sku, out item) ? item : null;
	}

	public void Purchase(string sku)
	{
		SmartIAPAgent.ReportFailed(sku, "unpaid");
	}

	/// <summary>Nothing is owned, so there is no OnOwnedItemReported to send.</summary>
	public void RestoreCompletedTransactions()
	{
	}
}
