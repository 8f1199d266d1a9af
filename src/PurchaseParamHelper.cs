/*
 * Hands purchase IDs from a MultiplePurchaseLocker to single PurchaseLocker components by matching
 * labels. SetParamsFromLocker keeps a reference to that locker's array in a static field shared by
 * all instances. In their Start, Populate-mode instances assign each matching ID, so
 * SetParamsFromLocker must have run before then.
 */
using UnityEngine;
using System;

public class PurchaseParamHelper : MonoBehaviour {
    [Serializable]
    public enum Label {Advert, Buy, BuyAll, Rate}

    [Serializable]
    public enum Mode {Populate, Store}

    [Serializable]
    public struct PopulateItem {
        public PurchaseParamHelper.Label label;
        public PurchaseLocker purchaseLocker;
    }

    public PopulateItem[] populateData;
    public Mode mode = Mode.Populate;

    /// <summary>
    /// Static, so whatever array was set last serves every instance, even across scenes.
    /// </summary>
    static MultiplePurchaseLocker.PurchaseItem[] _purchases = null;

    void Start() {
        if (mode == Mode.Populate) {
            if (populateData != null && _purchases != null) {
                foreach (PopulateItem item in populateData) {
                    foreach (MultiplePurchaseLocker.PurchaseItem purchase in _purchases) {
                        
                        // When several purchases carry the same label, SetPurchase runs for each,
                        // and the last match in the array is the one kept.
                        if (purchase.label == item.label) {
                            item.purchaseLocker.SetPurchase(purchase.purchaseID);
                        }
                    }
                }
            }
        }
    }

    public void SetParamsFromLocker(MultiplePurchaseLocker purchaseLocker) {
        _purchases = purchaseLocker.purchases;
    }
}
