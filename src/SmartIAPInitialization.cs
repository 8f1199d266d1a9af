/*
 * Builds and configures the SmartIAPAgent from the build config, adds a SmartIAPListener object,
 * then destroys its own object.
 */
using System;
using System.Linq;
using UnityEngine;

public class SmartIAPInitialization : MonoBehaviour
{
	protected void Start()
	{
		var config = BuildConfigLoader.LoadConfiguration();

		var go1 = new GameObject("SmartIAPAgent");

		// The object stays inactive while fields are set, so the agent's Awake and OnEnable see
		// the configured values.
		go1.SetActive(false);

		var smartIAPAgent = go1.AddComponent<SmartIAPAgent>();
		smartIAPAgent.googlePlayPublicKey = config.StorePublicKey;
		smartIAPAgent.samsungGroupId = config.SamsungGroupId;

		switch (config.Store)
		{
			case StoreType.Google:
				smartIAPAgent.store = SmartIAPStoreSelection.GooglePlay;
				break;
			case StoreType.Amazon:
				smartIAPAgent.store = SmartIAPStoreSelection.Amazon;
				break;
			case StoreType.Samsung:
				smartIAPAgent.store = SmartIAPStoreSelection.Samsung;
				break;
			// Any store other than Google, Amazon or Samsung throws here.
			default:
				throw new ArgumentOutOfRangeException(); 
		}

		smartIAPAgent.nonconsumableProductSkus = config.Purchases.Select(purchase => purchase.Sku).ToArray();
		// Each entry pairs the two ids as "samsungSku:sku".
		smartIAPAgent.samsungSkusMap = config.Purchases.Select(purchase => purchase.SamsungSku + ":" + purchase.Sku).ToArray();

		if (config.Store == StoreType.Samsung)
		{
			smartIAPAgent.testMode = config.SamsungTestPurchase;
		}

		go1.SetActive(true);

		var go3 = new GameObject("SmartIAPListener");
		go3.AddComponent<SmartIAPListener>();

		Destroy(gameObject);
	}
}
