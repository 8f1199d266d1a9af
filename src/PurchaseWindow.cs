/*
 * Keeps the last awakened window as a static Instance that survives scene loads. Both static
 * checks return false when no instance exists.
 */
using AssetsCore;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

public class PurchaseWindow : AbstractWindow
{
    public static PurchaseWindow Instance;
    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(this);
    }

    public static bool IsShow()
    {
        return Instance && Instance.Actor.activeSelf;
    }

    public static bool IsPurchase()
    {
        return Instance && Instance.GetComponent<PurchaseLocker>().GetPurchaseStatus();
    }

}
