/*
 * At Start, looks up the configured purchase named by PurchaseId and, if there is none, takes the
 * first Locked-type purchase; Open passes that purchase's link to Marketplace. If the
 * configuration fails to load or nothing matches, Open does nothing.
 */
using System;
using AssetsCore;
using UnityEngine;

namespace AssetsCore {
    public class PaidLink : MonoBehaviour {
        public String PurchaseId = "paid";
        BuildConfigCollection.PurchaseInfo _purchase = null;

        void Start() {
            BuildConfigCollection.BuildConfiguration config = BuildConfigLoader.LoadConfiguration();
            if (config == null) {
                return;
            }

            _purchase = config.GetPurchase(PurchaseId);
            if (_purchase == null) {
                // Find returns null when no purchase is Locked, which leaves Open inert.
                _purchase = config.Purchases.Find((BuildConfigCollection.PurchaseInfo it) => {
                        return it.Type == BuildConfigCollection.PurchaseType.Locked;
                    });
            }
        }

        public void Open() {
            if (_purchase != null) {
                Marketplace.Open(_purchase.Link, null);
            }
        }
    }
}
