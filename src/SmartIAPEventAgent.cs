/*
 * Connects SmartIAPAgent's store callbacks to PurchaseController's static handlers while the
 * singleton is enabled, so store results update the PlayerPrefs flags, prices and events. The
 * lockers create it through GetOrCreateInstance when they are enabled.
 */
using UnityEngine;

public class SmartIAPEventAgent : Singleton<SmartIAPEventAgent>
{
    void OnEnable()
    {
        SmartIAPAgent.OnPurchaseCompleted += PurchaseController.OnPurchaseCompleted;
        SmartIAPAgent.OnItemAlreadyOwned += PurchaseController.OnItemAlreadyOwned;
        SmartIAPAgent.OnPurchaseFailed += PurchaseController.OnPurchaseFailed;
        SmartIAPAgent.OnOwnedItemReported += PurchaseController.OnOwnedItemReported;
        SmartIAPAgent.OnItemDataReady += PurchaseController.OnItemDataReady;
        SmartIAPAgent.OnPurchaseCancelledByStore += PurchaseController.OnPurchaseCancelledByStore;
    }

    void OnDisable()
    {
        // Removes the same handlers that OnEnable added, so re-enabling the agent does not attach
        // them twice.
        SmartIAPAgent.OnPurchaseCompleted -= PurchaseController.OnPurchaseCompleted;
        SmartIAPAgent.OnItemAlreadyOwned -= PurchaseController.OnItemAlreadyOwned;
        SmartIAPAgent.OnPurchaseFailed -= PurchaseController.OnPurchaseFailed;
        SmartIAPAgent.OnOwnedItemReported -= PurchaseController.OnOwnedItemReported;
        SmartIAPAgent.OnItemDataReady -= PurchaseController.OnItemDataReady;
        SmartIAPAgent.OnPurchaseCancelledByStore -= PurchaseController.OnPurchaseCancelledByStore;
    }
}
