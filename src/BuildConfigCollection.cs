using System.Collections.Generic;

/// <summary>
/// The shapes of the build config (BuildConfig.json, read by BuildConfigLoader).
/// </summary>
public class BuildConfigCollection
{
	public enum PurchaseType
	{
		Free,
		InApp,
		Subscribe,
		Locked,
		Advert
	}

	public class PurchaseInfo
	{
		public string Name;
		public string Sku;
		public string SamsungSku;
		public PurchaseType Type;
		public string Link;
		/// <summary>Minutes an Advert purchase stays unlocked.</summary>
		public int AdvertTime;
		/// <summary>Added at run time per chapter, not from the file.</summary>
		public bool Dynamic;

		public PurchaseInfo(string name)
		{
			Name = name;
		}
	}

	public class BuildConfiguration
	{
		public string Name;
		public string Version;
		public int VersionCode;
		public string MainScene;
		public StoreType Store;
		public string StorePublicKey;
		public string SamsungGroupId;
		public bool SamsungTestPurchase;
		public bool FreePurchases;
		public List<PurchaseInfo> Purchases = new List<PurchaseInfo>();
		public Dictionary<string, string> Parameters = new Dictionary<string, string>();

		/// <summary>Null when the key is absent.</summary>
		public string this[string key]
		{
			get
			{
				string value;
				return Parameters.TryGetValue(key, out value) ? value : null;
			}
		}

		/// <summary>Null when no purchase has that name.</summary>
		public PurchaseInfo GetPurchase(string name)
		{
			return Purchases.Find(it => it.Name == name);
		}
	}
}
